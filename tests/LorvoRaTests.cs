using System.Drawing;
using LorvoRa;
using QUATEVOLanguage;
using Xunit;

namespace QUATEVOTests
{
	/// <summary>
	/// LorvoRa rules the jobs rest on.
	/// </summary>
	public class LorvoRaTests : ProgramTest
	{
		[Fact]
		public void LanguageLoadsEnglishAndFallsBackToTheKey()
		{
			Assert.Contains("English", QUATEVOStrings.LanguageNames.ToArray());
			Assert.Equal("No such key", QUATEVOStrings.STR("No such key"));
		}

		[Fact]
		public void MultiAdjustAddsTheReferencePointThenScalesByZoom()
		{
			BaseGlobals.ZoomFactor = 1.0;
			// The reference point is added before zooming: 10+3 and 20+22 give (13, 42); at zoom 2
			// all four values double, including the size.
			Assert.Equal(new Rectangle(13, 42, 30, 40), BaseGlobals.MultiAdjust(new Rectangle(10, 20, 30, 40), true, true, true));
			BaseGlobals.ZoomFactor = 2.0;
			Assert.Equal(new Rectangle(26, 84, 60, 80), BaseGlobals.MultiAdjust(new Rectangle(10, 20, 30, 40), true, true, true));
		}

		[Fact]
		public void FPointRoundsHalfAwayFromZero()
		{
			// Halves go away from zero, so 2.5 gives 3 and -2.5 gives -3.
			Assert.Equal(new Point(3, -3), new FPoint(2.5, -2.5).Point);
			// X keeps three decimals: 1.2345 becomes 1.235.
			Assert.Equal(1.235, new FPoint(1.2345, 0).X);
		}
	}
}
