/*
 * Checks LorvoRa helpers that the jobs rely on: language lookup, rectangle adjustment, unscaled
 * drawing, decoding of timestamp fields and FPoint rounding. The zoom factor these tests set is
 * restored by the base class.
 */
using System;
using System.Drawing;
using LorvoRa;
using LorvoRa.Time;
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
			// At zoom 1 the reference point moves (10,20) to (13,42) and leaves the size as it is;
			// at zoom 2 every value doubles, giving (26,84,60,80).
			Assert.Equal(new Rectangle(13, 42, 30, 40), BaseGlobals.MultiAdjust(new Rectangle(10, 20, 30, 40), true, true, true));
			BaseGlobals.ZoomFactor = 2.0;
			Assert.Equal(new Rectangle(26, 84, 60, 80), BaseGlobals.MultiAdjust(new Rectangle(10, 20, 30, 40), true, true, true));
		}

		[Fact]
		public void LineDrawnWithoutZoomOrDpiStaysWhereItIsGiven()
		{
			BaseGlobals.ZoomFactor = 2.0;
			using (Bitmap bitmap = new Bitmap(20, 20))
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				// The three false flags turn off scaling, so the red line stays on row 1 even at
				// zoom 2 and row 2 stays transparent.
				BaseGlobals.DrawLine(g, Color.Red, new Line(new FPoint(1, 1), new FPoint(5, 1)), false, false, false);
				Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(3, 1).ToArgb());
				Assert.Equal(0, bitmap.GetPixel(3, 2).ToArgb());
			}
		}

		[Fact]
		public void TimestampSubSecondFieldCountsThousandTwentyFourthsOfASecond()
		{
			// 2010-03-04 05:06:07 and a raw sub-second field of 512.
			long packed = (2010L << 41) | (3L << 37) | (4L << 32) | (5L << 22) | (6L << 16) | (7L << 10) | 512;
			byte[] data = BitConverter.GetBytes(packed);
			// Reverses the bytes so the most significant byte comes first, which is the order
			// Timestamp reads them in here.
			Array.Reverse(data);
			Assert.Equal(500, new Timestamp(data).Millisecond);
		}

		[Fact]
		public void FPointRoundsHalfAwayFromZero()
		{
			// 2.5 rounds to 3 and -2.5 to -3, while X is rounded to three decimals: 1.2345 becomes
			// 1.235.
			Assert.Equal(new Point(3, -3), new FPoint(2.5, -2.5).Point);
			Assert.Equal(1.235, new FPoint(1.2345, 0).X);
		}
	}
}
