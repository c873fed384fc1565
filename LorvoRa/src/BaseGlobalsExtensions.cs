using System.Drawing;
using LorvoRa.Strings;

namespace LorvoRa
{
	/// <summary>
	/// BaseGlobals and StringMethods helpers written as calls on the value itself,
	/// e.g. rect.MultiAdjust(true, true, false) or 6.MultiAdjust(true, true).
	/// </summary>
	public static class BaseGlobalsExtensions
	{
		public static Rectangle MultiAdjust(this Rectangle rect, bool zoom, bool dpi, bool refpt)
		{
			return BaseGlobals.MultiAdjust(rect, zoom, dpi, refpt);
		}

		public static int MultiAdjust(this int val, bool zoom, bool dpi)
		{
			return BaseGlobals.MultiAdjust(val, zoom, dpi);
		}

		public static int MeasureTahoma7Bold(this string str)
		{
			return StringMethods.MeasureTahoma7Bold(str);
		}
	}
}
