/*
 * Holds a rectangle as left, top, right and bottom edges in sequential layout for Win32 calls, and
 * can build one from a System.Drawing Rectangle's edges.
 */
using System.Drawing;
using System.Runtime.InteropServices;

namespace LorvoRa
{
  [StructLayout( LayoutKind.Sequential)]
	public struct RECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;

    public static RECT FromRectangle(Rectangle r)
    {
      RECT rect;

      rect.left = r.Left;
      rect.top = r.Top;
      rect.right = r.Right;
      rect.bottom = r.Bottom;

      return rect;
    }

    public void ToRectangle(Rectangle r)
    {
      r.X = left;
      r.Y = top;
      r.Width = right - left;
      r.Height = bottom - top;
    }   
	}
}
