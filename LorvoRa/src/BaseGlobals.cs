using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

namespace LorvoRa
{
	/// <summary>
	/// Global Variables for the SSM/HD
	/// </summary>
	public class BaseGlobals
	{
		private static double _zoom;
		private static Point _referencePt = new Point(3, 22);
		private static double _autoScaleFactor;
		private static string _currentDirectory;
		private static bool _taskbarVisible = true;
		
		/// <summary>
		/// Whether the .Net full framework is used or the .Net Compact framework.
		/// </summary>
		public static bool FullFramework
		{
			get
			{
				// Windows CE is the only platform treated as the Compact Framework. Zoom is forced
				// to 1.0 there.
				if (Environment.OSVersion.Platform == PlatformID.WinCE)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the CurrentDirectory the program is running from.  
		/// </summary>
		public static string CurrentDirectory
		{
			get
			{
				// The registry value is read again on every get, so the field only caches the most
				// recent read.
				BaseRegistry reg = new BaseRegistry(FullFramework);
				// 0x80000001 is the standard HKEY_CURRENT_USER root handle, so the path is kept
				// per user.
				_currentDirectory = 
					reg.GetString(0x80000001u,
					@"Software\OBDELIN\SSMHD\Paths", "CurrentDirectory");

				// An empty or missing registry value falls back to the folder of the running
				// assembly.
				if(_currentDirectory == null || _currentDirectory == "")
				{
					_currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				}
				return _currentDirectory;
			}
			set
			{
				BaseRegistry reg = new BaseRegistry(FullFramework);
				DirectoryInfo dir = new DirectoryInfo(value);
				// Only an existing directory is written to the registry. Otherwise the field falls
				// back to the assembly folder, which is not stored.
				if(dir.Exists)
				{
					_currentDirectory = value; 
					reg.SetString(0x80000001u, 
						@"Software\OBDELIN\SSMHD\Paths", "CurrentDirectory", _currentDirectory);

				}
				else
				{
					_currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				}

			}
		}

		/// <summary>
		/// Returns a floating point value that can be used to compute the
		/// correct size of objects according to the Scaling factor in "Display Properties."
		/// </summary>
		public static double DpiFactor
		{
			get
			{
				// Values below 1.0, including the uninitialised 0, are raised to 1.0, so the
				// scaling never shrinks coordinates.
				if (_autoScaleFactor < 1.0)
				{
					_autoScaleFactor = 1.0;
				}
				return _autoScaleFactor;
			}
		}

		public static bool TaskbarVisible
		{
			get
			{
				return _taskbarVisible;
			}
		}
		public static double ZoomFactor
		{
			get
			{
				if (FullFramework)
				{
					// Only the five steps 1.0, 1.5, 2.0, 2.5 and 3.0 are accepted. Any other
					// value, including the initial 0, falls back to 1.0 the first time it is read.
					if (_zoom != 1.0 && _zoom != 1.5 && _zoom != 2.0 && _zoom != 2.5 && _zoom != 3.0)
					{
						_zoom = 1.0;
					}
					return _zoom;
				}
				else
				{
					return 1.0;
				}
			}
			set
			{
				if (FullFramework)
				{
					// Values outside the five allowed steps are ignored and the current zoom is
					// kept. Exact double comparison means a computed value such as 1.4999 is
					// rejected.
					if ((value == 1.0 || value == 1.5 || value == 2.0 || value == 2.5 || value == 3.0) && value != _zoom)
					{
						_zoom = value;
					}
				}
				else
				{
					_zoom = 1.0;
				}
			}
		}


		public static Point ReferencePt
		{
			get
			{
				// Defaults to (3, 22) until the setter stores another offset.
				return _referencePt;
			}
			set
			{
				_referencePt = value;
			}
		}


		/// <summary>
		/// Used to initilize "_autoScaleFactor" will "DpiFactor" == correct.  Please call this function
		/// in the constructor of "other Globals" class, this class will inherier from this class and
		/// "DpiFactor" will == correct.  
		/// </summary>
		public static void InitBaseGlobals()
		{
			Form AutoScaleFactorForm = new Form();
			if(AutoScaleFactorForm.AutoScaleMode != AutoScaleMode.Dpi)
				AutoScaleFactorForm.AutoScaleMode = AutoScaleMode.Dpi;
			// The factor is the form's DPI height over 96. For example, 144 DPI gives 1.5.
			// DpiFactor stays 1.0 until this runs.
			_autoScaleFactor = AutoScaleFactorForm.CurrentAutoScaleDimensions.Height / 96.0f;
			AutoScaleFactorForm.Dispose();
		}

		#region Reference Point Adjust Functions

		/// <summary>
		/// Adjusts the point according to the ReferencePoint.
		/// </summary>
		/// <param name="pt">Point to adjust.</param>
		/// <returns>Point adjusted according to ReferencePoint.</returns>
		public static FPoint RefPtAdjust(FPoint pt)
		{
			// The FPoint goes through the double overload, so fractional coordinates are kept.
			return  RefPtAdjust(pt.X, pt.Y);
		}

		/// <summary>
		/// Adjusts the point according to the ReferencePoint.
		/// </summary>
		/// <param name="pt">Point to adjust.</param>
		/// <returns>Point adjusted according to ReferencePoint.</returns>
		public static Point RefPtAdjust(Point pt)
		{
			return RefPtAdjust(pt.X, pt.Y);
		}

		/// <summary>
		/// Adjusts the point according to the ReferencePoint.
		/// </summary>
		/// <param name="x">X-Coordinate to adjust with ReferencePoint.</param>
		/// <param name="y">Y-Coordinate to adjust with ReferencePoint.</param>
		/// <returns>Point adjusted according to ReferencePoint.</returns>
		public static Point RefPtAdjust(int x, int y)
		{
			x += ReferencePt.X;
			y += ReferencePt.Y;
			return new Point(x, y);
		}


		/// <summary>
		/// Adjusts the point according to the ReferencePoint.
		/// </summary>
		/// <param name="x">X-Coordinate to adjust with ReferencePoint.</param>
		/// <param name="y">Y-Coordinate to adjust with ReferencePoint.</param>
		/// <returns>Point adjusted according to ReferencePoint.</returns>
		public static FPoint RefPtAdjust(double x, double y)
		{
			x += ReferencePt.X;
			y += ReferencePt.Y;
			return new FPoint(x, y);
		}

		/// <summary>
		/// Adjusts the point according to the ReferencePoint.
		/// </summary>
		/// <param name="rect">Rectangle to adjust according to ReferencePoint.</param>
		/// <returns>Rectangle adjusted according to ReferencePoint.</returns>
		public static Rectangle RefPtAdjust(Rectangle rect)
		{
			// Only the location moves. Width and height stay the same.
			return RefPtAdjust(rect.X, rect.Y, rect.Width, rect.Height);
		}

		/// <summary>
		/// Adjusts the Rectangle according to the ReferencePoint.
		/// </summary>
		/// <param name="x">X-Coordinate for the Start of the Rectangle.</param>
		/// <param name="y">Y-Coordinate for the top of the Rectangle.</param>
		/// <param name="w">Width of the Rectangle</param>
		/// <param name="h">Height of the Rectangle.</param>
		/// <returns>Rectangle adjusted for the ReferencePoint.</returns>
		public static Rectangle RefPtAdjust(int x, int y, int w, int h)
		{
			Point pt = RefPtAdjust(x, y);
			return new Rectangle(pt.X, pt.Y, w, h);
		}

		/// <summary>
		/// Adjusts the points in the Polygon according to the ReferencePoint.
		/// </summary>
		/// <param name="poly">Vertices of the polygon.</param>
		/// <returns>Vertices of the polygon adjusted by the ReferencePoint.</returns>
		public static Polygon RefPtAdjust(Polygon poly)
		{
			return RefPtAdjust(poly.FPoints);
		}

		/// <summary>
		/// Adjusts the points in the Polygon according to the ReferencePoint.
		/// </summary>
		/// <param name="poly">Vertices of the polygon.</param>
		/// <returns>Vertices of the polygon adjusted by the ReferencePoint.</returns>
		public static Polygon RefPtAdjust(FPoint[] poly)
		{
			// The caller's array is changed in place, not copied. Arrays with fewer than three
			// points, or null, give null.
			FPoint[] adjPoly = poly;
			if (adjPoly != null && adjPoly.Length > 2)
			{
				for (int i = 0; i < adjPoly.Length; i++)
				{
					adjPoly[i] = RefPtAdjust(adjPoly[i]);
				}
				return new Polygon(adjPoly);
			}
			else
			{
				return null;
			}
		}

		#endregion

		#region DPI Adjust Functions

		/// <summary>
		/// Adjust Polygon according to DPI Scaling Factor
		/// </summary>
		/// <param name="poly">Polygon to adjust</param>
		/// <returns>Polygon adjusted for the DpiFactor</returns>
		public static Polygon DpiAdjust(Polygon poly)
		{
			return DpiAdjust(poly.FPoints);
		}

		/// <summary>
		/// Adjust Polygon according to DPI Scaling Factor
		/// </summary>
		/// <param name="poly">Polygon to adjust</param>
		/// <returns>Polygon adjusted for the DpiFactor</returns>
		public static Polygon DpiAdjust(FPoint[] poly)
		{
			// Changes the caller's array in place. Null or fewer than three points give null,
			// which makes the Polygon overloads fail when chained.
			FPoint[] adjPoly = poly;
			if (adjPoly != null && adjPoly.Length > 2)
			{
				for (int i = 0; i < adjPoly.Length; i++)
				{
					adjPoly[i] = DpiAdjust(adjPoly[i]);
				}
				return new Polygon(adjPoly);
			}
			else
			{
				return null;
			}

		}

		/// <summary>
		/// Adjusts the font size according to DPI Scaling Factor
		/// </summary>
		/// <param name="name">The name of the font.</param>
		/// <param name="size">The font size.</param>
		/// <param name="style">The font style.</param>
		/// <returns>A font with an adjusted font size.</returns>
		public static Font DpiAdjust(string name, float size, FontStyle style)
		{
			// Font size is divided by DpiFactor, while coordinates are multiplied by it. At factor
			// 1.5 a 12-point font becomes 8 points, which offsets the system's own DPI enlargement
			// of text.
			return new Font(name, size / (float)DpiFactor, style);
		}

		/// <summary>
		/// Adjusts the font size according to DPI Scaling Factor.
		/// </summary>
		/// <param name="f">Font to adjust.</param>
		/// <returns>A font with an adjusted size.</returns>
		public static Font DpiAdjust(Font f)
		{
			return new Font(f.Name, f.Size / (float)DpiFactor, f.Style);
		}


		/// <summary>
		/// Adjusts the value according to the Scaling Factor.
		/// </summary>
		/// <param name="val">Value to compute to adults for 96 Dpi.</param>
		/// <returns>Value adjusted for the DpiFactor.</returns>
		public static int DpiAdjust(int val)
		{
			if (val < 0)
			{
				// Rounds half away from zero. The cast truncates toward zero, so negatives
				// subtract 0.5. For example, -3 × 1.25 = -3.75 gives -4, and 3 × 1.25 = 3.75 gives
				// 4.
				return (int)(((double)val * DpiFactor) - 0.5);
			}
			else
			{
				return (int)(((double)val * DpiFactor) + 0.5);
			}
		}

		/// <summary>
		/// Adjusts the value according to the Scaling Factor.
		/// </summary>
		/// <param name="val">Value to compute to adults for 96 Dpi.</param>
		/// <returns>Value adjusted for the DpiFactor.</returns>
		public static double DpiAdjust(double val)
		{
			// No rounding is done, so the result keeps its fractional part.
			return (double)val * DpiFactor;
		}

		/// <summary>
		/// Adust Point according to Dpi Scaling Factor.
		/// </summary>
		/// <param name="pt">Point to adjust.</param>
		/// <returns>Point adjusted for the DpiFactor.</returns>
		public static FPoint DpiAdjust(FPoint pt)
		{
			return new FPoint(DpiAdjust(pt.X), DpiAdjust(pt.Y));
		}


		/// <summary>
		/// Adust Point according to Dpi Scaling Factor.
		/// </summary>
		/// <param name="pt">Point to adjust.</param>
		/// <returns>Point adjusted for the DpiFactor.</returns>
		public static Point DpiAdjust(Point pt)
		{
			return new Point(DpiAdjust(pt.X), DpiAdjust(pt.Y));
		}

		/// <summary>
		/// Adjust Point according to Dpi Scaling Factor.
		/// </summary>
		/// <param name="x">X-Coordinate.</param>
		/// <param name="y">Y-Coordinate.</param>
		/// <returns>Point adjusted for the DpiFactor.</returns>
		public static Point DpiAdjust(int x, int y)
		{
			return new Point(DpiAdjust(x), DpiAdjust(y));
		}

		/// <summary>
		/// Adjust Rectangle according to Dpi Scaling Factor.
		/// </summary>
		/// <param name="rect">Rectangle to adjust.</param>
		/// <returns>Rectangle adjusted for the DpiFactor.</returns>
		public static Rectangle DpiAdjust(Rectangle rect)
		{
			return new Rectangle(DpiAdjust(rect.X), DpiAdjust(rect.Y), DpiAdjust(rect.Width), DpiAdjust(rect.Height));
			
		}

		/// <summary>
		/// Adjust Rectangle according to Dpi Scaling Factor.
		/// </summary>
		/// <param name="x">X-Coordinate.</param>
		/// <param name="y">Y-Coordinate.</param>
		/// <param name="w">Width.</param>
		/// <param name="h">Height.</param>
		/// <returns>Rectangle adjusted for the DpiFactor.</returns>
		public static Rectangle DpiAdjust(int x, int y, int w, int h)
		{
			return new Rectangle(DpiAdjust(x), DpiAdjust(y), DpiAdjust(w), DpiAdjust(h));
		}


		#endregion

		#region Compact Framework Zoom Functions

		/// <summary>
		/// Computes the font size according to the Zoom Factor.
		/// </summary>
		/// <param name="name">String representation of the font name.</param>
		/// <param name="size">FontSize before the computation.</param>
		/// <param name="style">The style of font.</param>
		/// <returns>Font with an adjusted size.</returns>
		public static Font Zoom(string name, float size, FontStyle style)
		{
			return new Font(name, size * (float)ZoomFactor, style);
		}

		/// <summary>
		/// Computes the font size according to the Zoom Factor.
		/// </summary>
		/// <param name="f">Font font size to adjust.</param>
		/// <returns>Font with an adjusted size.</returns>
		public static Font Zoom(Font f)
		{
			return new Font(f.Name, f.Size * (float)ZoomFactor, f.Style);
		}

		/// <summary>
		/// Adjusts the value according to the Zoom Factor.
		/// </summary>
		/// <param name="val">Results of computations according to the zoom factor.</param>
		/// <returns>Value adjusted to the zoom factor.</returns>
		public static int Zoom(int val)
		{
			if (val < 0)
			{
				return (int)(((double)val * ZoomFactor) - 0.5);
			}
			else
			{
				return (int)(((double)val * ZoomFactor) + 0.5);
			}
		}


		/// <summary>
		/// Adjusts the value according to the Zoom Factor.
		/// </summary>
		/// <param name="val">Results of computations according to the zoom factor.</param>
		/// <returns>Value adjusted to the zoom factor.</returns>
		public static double Zoom(double val)
		{
			return (double)val * ZoomFactor;
		}

		/// <summary>
		/// Adjust Point according to the Zoom Factor.
		/// </summary>
		/// <param name="pt">Point to adjust to the zoom factor.</param>
		/// <returns>Point adjusted to the current zoom.</returns>
		public static Point Zoom(Point pt)
		{
			// The sign test uses the original coordinate, so a negative value rounds away from
			// zero. For example, -3 at zoom 1.5 gives -5.
			int x = pt.X;
			int y = pt.Y;
			if (x < 0)
			{
				x = (int)(((double)pt.X * ZoomFactor) - 0.5);
			}
			else
			{
				x = (int)(((double)pt.X * ZoomFactor) + 0.5);
			}
			if (y < 0)
			{
				y = (int)(((double)pt.Y * ZoomFactor) - 0.5);
			}
			else
			{
				y = (int)(((double)pt.Y * ZoomFactor) + 0.5);
			}

			return new Point(x, y);
		}

		/// <summary>
		/// Adjust Point according to the Zoom Factor.
		/// </summary>
		/// <param name="pt">Point to adjust to the zoom factor.</param>
		/// <returns>Point adjusted to the current zoom.</returns>
		public static FPoint Zoom(FPoint pt)
		{
			// FPoint coordinates are scaled without rounding.
			return new FPoint(pt.X * ZoomFactor, pt.Y * ZoomFactor);
		}

		/// <summary>
		/// Adjust Point according to the Zoom Factor.
		/// </summary>
		/// <param name="x">X-Coordinate.</param>
		/// <param name="y">Y-Coordinate.</param>
		/// <returns>Point adjusted to the current zoom.</returns>
		public static FPoint Zoom(double x, double y)
		{
			return new FPoint(x * ZoomFactor, y * ZoomFactor);
		}

		/// <summary>
		/// Adjust Point according to the Zoom Factor.
		/// </summary>
		/// <param name="x">X-Coordinate.</param>
		/// <param name="y">Y-Coordinate.</param>
		/// <returns>Point adjusted to the current zoom.</returns>
		public static Point Zoom(int x, int y)
		{
			if (x < 0)
			{
				x = (int)(((double)x * ZoomFactor) - 0.5); 
			}
			else
			{
				x = (int)(((double)x * ZoomFactor) + 0.5);  
			}
			if (y < 0)
			{
				y = (int)(((double)y * ZoomFactor) - 0.5); 
			}
			else
			{
				y = (int)(((double)y * ZoomFactor) + 0.5);  
			}
			return new Point(x, y);
		}

		/// <summary>
		/// Adjust Point according to the Zoom Factor.
		/// </summary>
		/// <param name="pt">Point to adjust to the zoom factor.</param>
		/// <returns>Point adjusted to the current zoom.</returns>
		public static void Zoom(ref Point pt)
		{
			// The original values are copied before pt is changed, so the Y test still sees the
			// original point.
			double x = pt.X;
			double y = pt.Y;
			if (pt.X < 0)
			{
				pt.X = (int)(x * ZoomFactor - 0.5);
			}
			else
			{
				pt.X = (int)(x * ZoomFactor + 0.5);
			}
			if (pt.Y < 0)
			{
				pt.Y = (int)(y * ZoomFactor - 0.5);
			}
			else
			{
				pt.Y = (int)(y * ZoomFactor + 0.5);
			}
		}

		/// <summary>
		/// Adjust Point according to the Zoom Factor.
		/// </summary>
		/// <param name="pt">Point to adjust to the zoom factor.</param>
		/// <returns>Point adjusted to the current zoom.</returns>
		public static void Zoom(ref FPoint pt)
		{
			double x = pt.X;
			double y = pt.Y;
			pt.X = x * ZoomFactor;
			pt.Y = y * ZoomFactor;
		}

		/// <summary>
		/// Adjust Point according to the Zoom Factor.
		/// </summary>
		/// <param name="x">X-Coordinate.</param>
		/// <param name="y">Y-Coordinate.</param>
		/// <returns>Point adjusted to the current zoom.</returns>
		public static void Zoom(ref int x, ref int y)
		{
			double newX = (double)x;
			double newY = (double)y;
			if (x < 0)
			{
				x = (int)(newX * ZoomFactor - 0.5);
			}
			else
			{
				x =(int)(newX * ZoomFactor + 0.5);
			}
			if (y < 0)
			{
				y = (int)(newY * ZoomFactor - 0.5);
			}
			else
			{
				y =(int)(newY * ZoomFactor + 0.5);
			}
		}

		/// <summary>
		/// Adjust Rectangle for the current Zoom.
		/// </summary>
		/// <param name="x">X-Coordinate.</param>
		/// <param name="y">Y-Coordinate.</param>
		/// <param name="w">Width.</param>
		/// <param name="h">Height.</param>
		/// <returns>Rectangle adjusted to the current zoom.</returns>
		public static Rectangle Zoom(int x, int y, int w, int h)
		{
			double newX = (double)x;
			double newY = (double)y;
			double newW = (double)w;
			double newH = (double)h;
			if (x < 0)
			{
				x = (int)(newX * ZoomFactor - 0.5);
			}
			else
			{
				x = (int)(newX * ZoomFactor + 0.5);
			}
			if (y < 0)
			{
				y = (int)(newY * ZoomFactor - 0.5);
			}
			else
			{
				y = (int)(newY * ZoomFactor + 0.5);
			}
			// Unlike the Rectangle overloads, negative width and height here round away from zero.
			if (w < 0)
			{
				w = (int)(newW * ZoomFactor - 0.5);
			}
			else
			{
				w = (int)(newW * ZoomFactor + 0.5);
			}
			if (h < 0)
			{
				h = (int)(newH * ZoomFactor - 0.5);
			}
			else
			{
				h = (int)(newH * ZoomFactor + 0.5);
			}
			return new Rectangle(x, y, w, h);
		}


		/// <summary>
		/// Adjust Rectangle for the current Zoom.
		/// </summary>
		/// <param name="rect">Rectangle to adjust.</param>
		/// <returns>Rectangle adjusted to the current zoom.</returns>
		public static Rectangle Zoom(Rectangle rect)
		{
			double newX = (double)rect.X;
			double newY = (double)rect.Y;
			double newW = (double)rect.Width;
			double newH = (double)rect.Height;
			
			if (newX < 0)
			{
				rect.X = (int)(newX * ZoomFactor - 0.5);
			}
			else
			{
				rect.X = (int)(newX * ZoomFactor + 0.5);
			}
			if (newY < 0)
			{
				rect.Y = (int)(newY * ZoomFactor - 0.5);
			}
			else
			{
				rect.Y = (int)(newY * ZoomFactor + 0.5);
			}
			// Width and height always add 0.5, so a negative size truncates toward zero. For
			// example, -3 × 1.5 = -4.5 becomes -4.
			rect.Width = (int)(newW * ZoomFactor + 0.5);
			rect.Height = (int)(newH * ZoomFactor + 0.5);
			return rect;
		}


		/// <summary>
		/// Adjust Rectangle for the current Zoom.
		/// </summary>
		/// <param name="rect">Rectangle to adjust.</param>
		/// <returns>Rectangle adjusted to the current zoom.</returns>
		public static void Zoom(ref Rectangle rect)
		{
			double newX = (double)rect.X;
			double newY = (double)rect.Y;
			double newW = (double)rect.Width;
			double newH = (double)rect.Height;
			if (newX < 0)
			{
				rect.X = (int)(newX * ZoomFactor - 0.5);
			}
			else
			{
				rect.X = (int)(newX * ZoomFactor + 0.5);
			}
			if (newY < 0)
			{
				rect.Y = (int)(newY * ZoomFactor - 0.5);
			}
			else
			{
				rect.Y = (int)(newY * ZoomFactor + 0.5);
			}
			// As in the non-ref overload, width and height always round with +0.5, whatever their
			// sign.
			rect.Width = (int)(newW * ZoomFactor + 0.5);
			rect.Height = (int)(newH * ZoomFactor + 0.5);
		}

		/// <summary>
		/// Adjust Line for the current Zoom.
		/// </summary>
		/// <param name="line">Line to ajdust.</param>
		/// <returns>Line adjusted to the current zoom.</returns>
		public static Line Zoom(Line line)
		{
			// The end points are read into locals before being replaced. The Line instance itself
			// is changed and returned.
			double aX = (double)line.PointA.X;
			double aY = (double)line.PointA.Y;
			double bX = (double)line.PointB.X;
			double bY = (double)line.PointB.Y;
			line.PointA = new FPoint(aX * ZoomFactor, aY * ZoomFactor);
			line.PointB = new FPoint(bX * ZoomFactor, bY * ZoomFactor);
			return line;
		}

		/// <summary>
		/// Adjust Line for the current Zoom.
		/// </summary>
		/// <param name="line">Line to ajdust.</param>
		/// <returns>Line adjusted to the current zoom.</returns>
		public static void Zoom(ref Line line)
		{
			// Changes the referenced Line's end points directly.
			double aX = (double)line.PointA.X;
			double aY = (double)line.PointA.Y;
			double bX = (double)line.PointB.X;
			double bY = (double)line.PointB.Y;
			line.PointA = new FPoint(aX * ZoomFactor, aY * ZoomFactor);
			line.PointB = new FPoint(bX * ZoomFactor, bY * ZoomFactor);
		}


		/// <summary>
		/// Adjust Polygon for the current Zoom.
		/// </summary>
		/// <param name="polygon">Polygon to adjust.</param>		
		/// <returns>Polygon adjusted to the current zoom.</returns>
		public static Point[] Zoom(Point[] polygon)
		{
			// Each point is replaced in the caller's array, and the same array is returned. Null
			// or fewer than three points give null.
			if (polygon != null && polygon.Length > 2)
			{
				for (int i = 0; i < polygon.Length; i++)
				{
					(polygon[i]) = Zoom(polygon[i]);
				}
				return polygon;

			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Adjust Polygon for the current Zoom.
		/// </summary>
		/// <param name="polygon">Polygon to adjust.</param>		
		/// <returns>Polygon adjusted to the current zoom.</returns>
		public static void Zoom(ref Point[] polygon)
		{
			// Null or arrays with fewer than three points are left as they are.
			if (polygon != null && polygon.Length > 2)
			{
				for (int i = 0; i < polygon.Length; i++)
				{
					(polygon[i]) = Zoom(polygon[i]);
				}
			}
		}

		/// <summary>
		/// Adjust Polygon for the current Zoom.
		/// </summary>
		/// <param name="polygon">Polygon to adjust.</param>		
		/// <returns>Polygon adjusted to the current zoom.</returns>
		public static Polygon Zoom(Polygon polygon)
		{
			// Builds a new point array, so the source polygon is left unchanged. Null or fewer
			// than three points give null.
			if (polygon != null && polygon.Points.Length > 2)
			{
				FPoint[] pPolygon = new FPoint[polygon.Points.Length];
				for (int i = 0; i < polygon.Points.Length; i++)
				{
					pPolygon[i] = Zoom(polygon.FPoints[i]);
				}
				return new Polygon(pPolygon);

			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Adjust Polygon for the current Zoom.
		/// </summary>
		/// <param name="polygon">Polygon to adjust.</param>		
		/// <returns>Polygon adjusted to the current zoom.</returns>
		public static void Zoom(ref Polygon polygon)
		{
			if (polygon != null && polygon.Points.Length > 2)
			{
				// A new Polygon is assigned through the ref parameter, and the old instance is
				// left unchanged.
				FPoint[] pPolygon = new FPoint[polygon.Points.Length];
				for (int i = 0; i < polygon.Points.Length; i++)
				{
					pPolygon[i] = Zoom(polygon.FPoints[i]);
				}
				polygon = new Polygon(pPolygon);

			}
		}
		#endregion

		#region GDI Draw
		#region DrawImage Functions

		/// <summary>
		/// Draws the Icon with applicable zoom factor.
		/// </summary>
		/// <param name="g">Graphics object to draw to.</param>
		/// <param name="icon">Icon to zoom.</param>
		/// <param name="x">X coordinate where to put icon.</param>
		/// <param name="y">Y coordinate where to put icon.</param>
		/// <param name="useRefPt">If to adjust the location as relative to the current page.</param>
		public static void DrawIcon(Graphics g, Icon icon, int ix, int iy, Boolean useRefPt = true)
		{
			int x = ix, y = iy;			
			int imgWidth = icon.Width, imgHeight = icon.Height;
			if (useRefPt)
			{
				x += ReferencePt.X;
				y += ReferencePt.Y;
			}
			// The order is reference point, then DPI, then zoom, with rounding after each scale.
			// For example, x=10 at DPI 1.25 and zoom 1.5 gives 13, then 20.
			x = Zoom(DpiAdjust(x));
			y = Zoom(DpiAdjust(y));
			imgWidth = Zoom(DpiAdjust(imgWidth));
			imgHeight = Zoom(DpiAdjust(imgHeight));
			// The icon is rendered onto a bitmap at its native size, then stretched into the
			// scaled rectangle. Pixels of exactly the key colour RGB(128,0,0) are drawn
			// transparent.
			Bitmap backBmp = new Bitmap(icon.Width, icon.Height);
			Graphics gI = Graphics.FromImage(backBmp);
			System.Drawing.Imaging.ImageAttributes imgAtt = new System.Drawing.Imaging.ImageAttributes();

			gI.DrawIcon(icon, 0, 0);
			imgAtt.SetColorKey(Color.FromArgb(128, 0, 0), Color.FromArgb(128, 0, 0));
			g.DrawImage(backBmp, 
				new Rectangle(x, y, imgWidth, imgHeight),
				0, 0,
				icon.Width, icon.Height,
				GraphicsUnit.Pixel,
				imgAtt
				);
			gI.Dispose();
			backBmp.Dispose();
		}

		/// <summary>
		/// Draws the image with applicable zoom factor.
		/// </summary>
		/// <param name="g">Graphics object to draw to.</param>
		/// <param name="image">Image to zoom.</param>
		/// <param name="x">X coordinate where to put image.</param>
		/// <param name="y">Y coordinate where to put image.</param>
		/// <param name="useRefPt">If to adjust the location as relative to the current page.</param>
		public static void DrawImage(Graphics g, Image image, int ix, int iy, Boolean useRefPt)
		{
			int x = ix, y = iy;
			int imgWidth = image.Width, imgHeight = image.Height;
			if (useRefPt)
			{
				x += ReferencePt.X;
				y += ReferencePt.Y;
			}
			x = Zoom(DpiAdjust(x));
			y = Zoom(DpiAdjust(y));
			imgWidth = Zoom(DpiAdjust(imgWidth));
			imgHeight = Zoom(DpiAdjust(imgHeight));
			System.Drawing.Imaging.ImageAttributes imgAtt = new System.Drawing.Imaging.ImageAttributes();
			// Pixels of exactly RGB(128,0,0) in the source image are treated as transparent.
			imgAtt.SetColorKey(Color.FromArgb(128, 0, 0), Color.FromArgb(128, 0, 0));
			g.DrawImage(image,
				new Rectangle(x, y, imgWidth, imgHeight),
				0, 0,
				image.Width, image.Height,
				GraphicsUnit.Pixel,
				imgAtt
				);
		}
		#endregion

		#region DrawRectangle Functions

		/// <summary>
		/// Draws a rectangle which is zoomed according to the zoom factor.
		/// </summary>
		/// <param name="g">Graphics Object where to draw.</param>
		/// <param name="color">Color of rectangle.</param>
		/// <param name="rx">X coordinate of where to start drawing.</param>
		/// <param name="ry">Y coordinate of where to start drawing.</param>
		/// <param name="rw">Width of Rectangle.</param>
		/// <param name="rh">Height of Rectangle.</param>
		/// <param name="useRefPt">If to adjust the location as relative to the current page.</param>
		public static void DrawRectangle(Graphics g, Color color, int rx, int ry, int rw, int rh, Boolean useRefPt = true)
		{
			int x = rx, y = ry, w = rw, h = rh;
			// Edges are inclusive, so the far side is at x + w - 1. A 10-wide rectangle at x=0 has
			// edges at 0 and 9. Each edge goes through DrawLine, so it gets the same zoom
			// thickening.
			int xW = x + w - 1;
			int yH = y + h - 1;
			BaseGlobals.DrawLine(g, color, x, y, x, yH, useRefPt);
			BaseGlobals.DrawLine(g, color, xW, y, xW, yH, useRefPt);
			BaseGlobals.DrawLine(g, color, x, y, xW, y, useRefPt);
			BaseGlobals.DrawLine(g, color, x, yH, xW, yH, useRefPt);
		}

		/// <summary>
		/// Draws a rectangle which is zoomed according to the zoom factor.
		/// </summary>
		/// <param name="aG">Graphics Object where to draw.</param>
		/// <param name="color">Color of rectangle.</param>
		/// <param name="rect">Rectangle to draw.</param>
		/// <param name="useRefPt">If to adjust the location as relative to the current page.</param>
		public static void DrawRectangle(Graphics g, Color color, Rectangle rect, Boolean useRefPt)
		{
			int x = rect.X;
			int y = rect.Y;
			int w = rect.Width;
			int h = rect.Height;
			BaseGlobals.DrawRectangle(g, color, x, y, w, h, useRefPt);
		}

		#endregion

		#region DrawEllipse Functions

		/// <summary>
		/// Draws an ellipse which is zoomed according to the zoom factor.
		/// </summary>
		/// <param name="g">Graphics Object where to draw.</param>
		/// <param name="color">Color of ellipse.</param>
		/// <param name="rx">X coordinate of where to start drawing.</param>
		/// <param name="ry">Y coordinate of where to start drawing.</param>
		/// <param name="rw">Width of ellipse.</param>
		/// <param name="rh">Height of ellipse.</param>
		/// <param name="useRefPt">If to adjust the location as relative to the current page.</param>
		public static void DrawEllipse(Graphics g, Color color, int rx, int ry, int rw, int rh, Boolean useRefPt)
		{
			int x = rx, y = ry, w = rw, h = rh;
			if (useRefPt)
			{
				x += ReferencePt.X;
				y += ReferencePt.Y;
			}
			x = Zoom(DpiAdjust(x));
			y = Zoom(DpiAdjust(y));
			w = Zoom(DpiAdjust(w));
			h = Zoom(DpiAdjust(h));
			Pen p = new Pen(color);
			g.DrawEllipse(p, x, y, w, h);
			p.Dispose();
		}

		/// <summary>
		/// Draws an ellipse which is zoomed according to the zoom factor.
		/// </summary>
		/// <param name="g">Graphics Object where to draw.</param>
		/// <param name="color">Color of ellipse.</param>
		/// <param name="rect">Rectangle to house an ellipse.</param>
		/// <param name="useRefPt">If to adjust the location as relative to the current page.</param>
		public static void DrawEllipse(Graphics g, Color color, Rectangle rect, Boolean useRefPt)
		{
			int x = rect.X;
			int y = rect.Y;
			int w = rect.Width;
			int h = rect.Height;
			BaseGlobals.DrawEllipse(g, color, x, y, w, h, useRefPt);
		}

		#endregion

		#region DrawPolygon Functions

		/// <summary>
		/// Draws a polygon which is zoomed according to the zoom factor.
		/// </summary>
		/// <param name="g">Graphics Object where to draw.</param>
		/// <param name="color">Color of ellipse.</param>
		/// <param name="points">Vertices of the polygon</param>
		/// <param name="useRefPt">If to adjust the location as relative to the current page.</param>
		public static void DrawPolygon(Graphics g, Color color, FPoint[] points, Boolean useRefPt)
		{
			Point[] newP = new Point[points.Length];
			for (int i = 0; i < newP.Length; i++)
			{
				// Coordinates are taken from FPoint.Point first, so fractional parts are lost
				// before offsetting and scaling.
				newP[i] = points[i].Point;

				int x = newP[i].X, y = newP[i].Y;
				if (useRefPt)
				{
					x += ReferencePt.X;
					y += ReferencePt.Y;
				}
				x = Zoom(DpiAdjust(x));
				y = Zoom(DpiAdjust(y));
				newP[i] = new Point(x, y);

			}
			// The pen width is DpiFactor times zoom, so the outline thickens with both scalings.
			Pen p = new Pen(color, (float)Zoom(DpiFactor));
			g.DrawPolygon(p, newP);
			p.Dispose();
		}

		#endregion

		#region FillRectangle Functions

		/// <summary>
		/// Draws a rectangle which is zoomed according to the zoom factor.
		/// </summary>
		/// <param name="g">Graphics Object where to draw.</param>
		/// <param name="color">Color of rectangle.</param>
		/// <param name="rx">X coordinate of where to start drawing.</param>
		/// <param name="ry">Y coordinate of where to start drawing.</param>
		/// <param name="rw">Width of Rectangle.</param>
		/// <param name="rh">Height of Rectangle.</param>
		/// <param name="useRefPt">If to adjust the location as relative to the current page.</param>
		public static void FillRectangle(Graphics g, Color color, int rx, int ry, int rw, int rh, Boolean useRefPt = true)
		{
			int x = rx, y = ry, w = rw, h = rh;
			if (useRefPt)
			{
				x += ReferencePt.X;
				y += ReferencePt.Y;
			}
			x = Zoom(DpiAdjust(x));
			y = Zoom(DpiAdjust(y));
			w = Zoom(DpiAdjust(w));
			h = Zoom(DpiAdjust(h));
			Brush b = new SolidBrush(color);
			g.FillRectangle(b, x, y, w, h);
			b.Dispose();
		}

		/// <summary>
		/// Draws a rectangle which is zoomed according to the zoom factor.
		/// </summary>
		/// <param name="g">Graphics Object where to draw.</param>
		/// <param name="color">Color of rectangle.</param>
		/// <param name="rect">Rectangle to draw.</param>
		/// <param name="useRefPt">If to adjust the location as relative to the current page.</param>
		public static void FillRectangle(Graphics g, Color color, Rectangle rect, Boolean useRefPt)
		{
			int x = rect.X;
			int y = rect.Y;
			int w = rect.Width;
			int h = rect.Height;
			BaseGlobals.FillRectangle(g, color, x, y, w, h, useRefPt);
		}
		#endregion

		#region FillPolygon Functions

		/// <summary>
		/// Draws a polygon which is zoomed according to the zoom factor.
		/// </summary>
		/// <param name="g">Graphics Object where to draw.</param>
		/// <param name="color">Color of ellipse.</param>
		/// <param name="points">Vertices of the polygon</param>
		/// <param name="useRefPt">If to adjust the location as relative to the current page.</param>
		public static void FillPolygon(Graphics g, Color color, FPoint[] points, Boolean useRefPt)
		{
			Point[] newP = new Point[points.Length];
			for (int i = 0; i < newP.Length; i++)
			{
				newP[i] = points[i].Point;

				int x = newP[i].X, y = newP[i].Y;
				if (useRefPt)
				{
					x += ReferencePt.X;
					y += ReferencePt.Y;
				}
				x = Zoom(DpiAdjust(x));
				y = Zoom(DpiAdjust(y));
				newP[i] = new Point(x, y);

			}
			Brush b = new SolidBrush(color);
			g.FillPolygon(b, newP);
			b.Dispose();
		}

		/// <summary>
		/// Draws a polygon which is zoomed according to the zoom factor.
		/// </summary>
		/// <param name="g">Graphics Object where to draw.</param>
		/// <param name="color">Color of ellipse.</param>
		/// <param name="points">Vertices of the polygon</param>
		/// <param name="useRefPt">If to adjust the location as relative to the current page.</param>
		public static void FillPolygon(Graphics g, Color color, Point[] points, Boolean useRefPt)
		{
			Point[] newP = new Point[points.Length];
			for (int i = 0; i < newP.Length; i++)
			{
				newP[i] = points[i];

				int x = newP[i].X, y = newP[i].Y;
				if (useRefPt)
				{
					x += ReferencePt.X;
					y += ReferencePt.Y;
				}
				x = Zoom(DpiAdjust(x));
				y = Zoom(DpiAdjust(y));
				newP[i] = new Point(x, y);

			}
			Brush b = new SolidBrush(color);
			g.FillPolygon(b, newP);
			b.Dispose();
		}

		#endregion

		#region FillEllipse Functions

		/// <summary>
		/// Draws an ellipse which is zoomed according to the zoom factor.
		/// </summary>
		/// <param name="g">Graphics Object where to draw.</param>
		/// <param name="color">Color of ellipse.</param>
		/// <param name="rx">X coordinate of where to start drawing.</param>
		/// <param name="ry">Y coordinate of where to start drawing.</param>
		/// <param name="rw">Width of ellipse.</param>
		/// <param name="rh">Height of ellipse.</param>
		/// <param name="useRefPt">If to adjust the location as relative to the current page.</param>
		public static void FillEllipse(Graphics g, Color color, int rx, int ry, int rw, int rh, Boolean useRefPt)
		{
			int x = rx, y = ry, w = rw, h = rh;
			if (useRefPt)
			{
				x += ReferencePt.X;
				y += ReferencePt.Y;
			}
			x = Zoom(DpiAdjust(x));
			y = Zoom(DpiAdjust(y));
			w = Zoom(DpiAdjust(w));
			h = Zoom(DpiAdjust(h));
			Brush b = new SolidBrush(color);
			g.FillEllipse(b, x, y, w, h);
			b.Dispose();
		}

		/// <summary>
		/// Draws an ellipse which is zoomed according to the zoom factor.
		/// </summary>
		/// <param name="g">Graphics Object where to draw.</param>
		/// <param name="color">Color of ellipse.</param>
		/// <param name="rect">Rectangle to house an ellipse.</param>
		/// <param name="useRefPt">If to adjust the location as relative to the current page.</param>
		public static void FillEllipse(Graphics g, Color color, Rectangle rect, Boolean useRefPt)
		{
			int x = rect.X;
			int y = rect.Y;
			int w = rect.Width;
			int h = rect.Height;
			BaseGlobals.FillEllipse(g, color, x, y, w, h, useRefPt);
		}
		#endregion

		#region DrawString Functions

		/// <summary>
		/// Draws a string which is zoomed according to the zoom factor.
		/// </summary>
		/// <param name="g">Graphics Object where to draw.</param>
		/// <param name="str">The string to draw.</param>
		/// <param name="fontSz">FontSize of string.</param>
		/// <param name="color">Color of string.</param>
		/// <param name="x">X coordinate of where to start drawing.</param>
		/// <param name="y">Y coordinate of where to start drawing.</param>
		/// <param name="useRefPt">If to adjust the location as relative to the current page.</param>
		public static void DrawString(Graphics g, string str, float fontSz, Color color, int x, int y, Boolean useRefPt)
		{
			// A new bold Tahoma font is created on each call and is not disposed here.
			BaseGlobals.DrawString(g, str, new Font("Tahoma", fontSz, FontStyle.Bold), color, x, y, useRefPt);
		}

		/// <summary>
		/// Draws a string which is zoomed according to the zoom factor.
		/// </summary>
		/// <param name="g">Graphics Object where to draw.</param>
		/// <param name="str">The string to draw.</param>
		/// <param name="font">Font of string.</param>
		/// <param name="color">Color of string.</param>
		/// <param name="x">X coordinate of where to start drawing.</param>
		/// <param name="y">Y coordinate of where to start drawing.</param>
		/// <param name="useRefPt">If to adjust the location as relative to the current page.</param>
		public static void DrawString(Graphics g, string str, Font font, Color color, int sx, int sy, Boolean useRefPt = true)
		{
			int x = sx, y = sy;
			if (useRefPt)
			{
				x += ReferencePt.X;
				y += ReferencePt.Y;
			}
			// Coordinates are DPI-scaled and rounded before zooming, the same order the shape
			// helpers use.
			x = DpiAdjust(x);
			y = DpiAdjust(y);
			// Zoom returns a new Font. The font passed in is only scaled by zoom and not by DPI,
			// unlike the coordinates.
			font = BaseGlobals.Zoom(font);
			x = BaseGlobals.Zoom(x);
			y = BaseGlobals.Zoom(y);
			Brush b = new SolidBrush(color);
			g.DrawString(str, font, b, (float)x, (float)y);
			b.Dispose();
		}
		/// <summary>
		/// Draws a string which is zoomed according to the zoom factor.
		/// </summary>
		/// <param name="g">Graphics Object where to draw.</param>
		/// <param name="str">The string to draw.</param>
		/// <param name="font">Font of string.</param>
		/// <param name="color">Color of string.</param>
		/// <param name="sx">X coordinate of where to start drawing.</param>
		/// <param name="sy">Y coordinate of where to start drawing.</param>
		/// <param name="format">String format.</param>
		/// <param name="useRefPt">If to adjust the location as relative to the current page.</param>
		public static void DrawString(Graphics g, string str, Font font, Color color, int sx, int sy, StringFormat format, Boolean useRefPt)
		{
			int x = sx, y = sy;
			if (useRefPt)
			{
				x += ReferencePt.X;
				y += ReferencePt.Y;
			}
			x = DpiAdjust(x);
			y = DpiAdjust(y);
			font = BaseGlobals.Zoom(font);
			x = BaseGlobals.Zoom(x);
			y = BaseGlobals.Zoom(y);
			Brush b = new SolidBrush(color);
			g.DrawString(str, font, b, (float)x, (float)y, format);
			b.Dispose();
		}

		/// <summary>
		/// Draws a string which is zoomed according to the zoom factor.
		/// </summary>
		/// <param name="g">Graphics Object where to draw.</param>
		/// <param name="str">The string to draw.</param>
		/// <param name="font">Font of string.</param>
		/// <param name="color">Color of string.</param>
		/// <param name="rect">Rectangle indicating the location of the string.</param>
		/// <param name="format">String format.</param>
		/// <param name="useRefPt">If to adjust the location as relative to the current page.</param>
		public static void DrawString(Graphics g, string str, Font font, Color color, Rectangle rect, StringFormat format, Boolean useRefPt)
		{
			// The rectangle gets the reference point, DPI and zoom. The font gets zoom only.
			rect = BaseGlobals.MultiAdjust(rect, true, true, useRefPt);
			font = BaseGlobals.Zoom(font);
			Brush b = new SolidBrush(color);
			g.DrawString(str, font, b, rect, format);
			b.Dispose();
		}

		#endregion

		#region DrawLine Functions

		/// <summary>
		/// Draws a line which is zoomed according to the zoom factor.
		/// </summary>
		/// <param name="g">Graphics Object where to draw.</param>
		/// <param name="color">Color of line.</param>
		/// <param name="x1">Starting X coordinate.</param>
		/// <param name="y1">Starting Y coordinate.</param>
		/// <param name="x2">Ending X coordinate.</param>
		/// <param name="y2">Ending Y coordinate.</param>
		/// <param name="useRefPt">If to adjust the location as relative to the current page.</param>
		/// <param name="zoom">If to adjust for the zoom factor.</param>
		/// <param name="dpiAdjust">If to ajdust the line for 96 Dpi.</param>
		public static void DrawLine(Graphics g, Color color, int lx1, int ly1, int lx2, int ly2, Boolean useRefPt = true, bool zoom = true, bool dpiAdjust = true)
		{
			int x1 = lx1, x2 = lx2, y1 = ly1, y2 = ly2;
			if (useRefPt)
			{
				x1 += ReferencePt.X;
				y1 += ReferencePt.Y;
				x2 += ReferencePt.X;
				y2 += ReferencePt.Y;
			}
			x1 = MultiAdjust(x1, zoom, dpiAdjust);
			y1 = MultiAdjust(y1, zoom, dpiAdjust);
			x2 = MultiAdjust(x2, zoom, dpiAdjust);
			y2 = MultiAdjust(y2, zoom, dpiAdjust);
			// Widen the end of a horizontal or vertical line by the integer zoom minus one, so the
			// band of repeated strokes drawn below covers the full zoomed thickness. At zoom 2.5
			// this adds 1 pixel, because (int)2.5 is 2.
			if (zoom && ZoomFactor > 1.0)
			{
				if (x1 == x2) 
				{
					y2 += (int)ZoomFactor - 1;
				}
				else if (y1 == y2)
				{
					x2 += (int)ZoomFactor - 1;
				}
			}
			Pen p = new Pen(color);
			// A line is drawn (int)ZoomFactor times, each copy shifted one pixel, to make it
			// thicker. Vertical lines shift right, horizontal lines shift down, and diagonal lines
			// shift right. At zoom 1.5, or without zoom, only one stroke is drawn.
			for (int i = 0; i < (zoom ? (int)ZoomFactor : 1); i++)
			{
				g.DrawLine(p, x1, y1, x2, y2);
				if (x1 == x2)
				{
					x1++;
					x2++;
				}
				else if (y1 == y2)
				{
					y1++;
					y2++;
				}
				else
				{
					x1++;
					x2++;
				}
			}
			p.Dispose();
		}

		/// <summary>
		/// Draws a line which is zoomed according to the zoom factor.
		/// </summary>
		/// <param name="g">Graphics Object where to draw.</param>
		/// <param name="color">Color of line.</param>
		/// <param name="linen">Line to draw.</param>
		/// <param name="zoom">If to adjust for the zoom factor.</param>
		/// <param name="dpiAdjust">If to ajdust the line for 96 Dpi.</param>
		/// <param name="useRefPt">If to adjust the location as relative to the current page.</param>
		public static void DrawLine(Graphics g, Color color, Line line, bool zoom, bool dpiAdjust, Boolean useRefPt)
		{
			// The line end points are rounded through FPoint.Point.
			int x1,x2,y1,y2;
			x1 = line.PointA.Point.X;
			x2 = line.PointB.Point.X;
			y1 = line.PointA.Point.Y;
			y2 = line.PointB.Point.Y;
			
			BaseGlobals.DrawLine(g, color, x1, y1, x2, y2, useRefPt, zoom, dpiAdjust);
		}

		#endregion

		/// <summary>
		/// Adjusts the paramaters according to the Zoom Factor, refpoint and Dpi Factor.
		/// </summary>
		/// <param name="name">Name of Font.</param>
		/// <param name="size">Size of Font.</param>
		/// <param name="style">Style of Font.</param>
		/// <param name="zoom">If to adjust for the zoom factor.</param>
		/// <param name="dpi">If to ajdust the line for 96 Dpi.</param>
		/// <returns>Font which has been adjusted according to the zoom factor.</returns>
		public static Font MultiAdjust(string name, double size, FontStyle style, bool zoom, bool dpi)
		{
			Font f = new Font(name, (float)size, style);
			return MultiAdjust(f, zoom, dpi);
		}

		/// <summary>
		/// Adjusts the paramaters according to the Zoom Factor, refpoint and Dpi Factor.
		/// </summary>
		/// <param name="f">Font to adjust.</param>
		/// <param name="zoom">If to adjust for the zoom factor.</param>
		/// <param name="dpi">If to ajdust the line for 96 Dpi.</param>
		/// <returns>Font which has been adjusted according to the zoom factor.</returns>
		public static Font MultiAdjust(Font f, bool zoom = true, bool dpi = true)
		{
			// Always a fresh Font copy, so callers own the result and must dispose it separately
			// from the input.
			Font fontSize = new Font(f.Name, f.Size, f.Style);
			if (dpi)
			{
				fontSize = DpiAdjust(fontSize);
			}
			if (zoom)
			{
				fontSize = Zoom(fontSize);
			}
			return fontSize;
		}

		/// <summary>
		/// Adjusts the paramaters according to the Zoom Factor, refpoint and Dpi Factor.
		/// </summary>
		/// <param name="val">Integer value to adjust.</param>
		/// <param name="zoom">If to adjust for the zoom factor.</param>
		/// <param name="dpi">If to ajdust the line for 96 Dpi.</param>
		/// <returns>Integer which has been adjusted according to the zoom factor.</returns>
		public static int MultiAdjust(int val, bool zoom = true, bool dpi = true)
		{
			// DPI is applied before zoom, and each step rounds, to match the drawing helpers.
			if (dpi)
			{
				val = DpiAdjust(val);
			}
			if (zoom)
			{
				val = Zoom(val);
			}
			return val;
		}

		/// <summary>
		/// Adjusts the paramaters according to the Zoom Factor, refpoint and Dpi Factor.
		/// </summary>
		/// <param name="val">Double value to adjust.</param>
		/// <param name="zoom">If to adjust for the zoom factor.</param>
		/// <param name="dpi">If to ajdust the line for 96 Dpi.</param>
		/// <returns>Double which has been adjusted according to the zoom factor.</returns>
		public static double MultiAdjust(double val, bool zoom, bool dpi)
		{
			if (dpi)
			{
				val  = DpiAdjust(val);
			}
			if (zoom)
			{
				val = Zoom(val);
			}
			return val;
		}

		/// <summary>
		/// Adjusts the paramaters according to the Zoom Factor, refpoint and Dpi Factor.
		/// </summary>
		/// <param name="pt">Point to adjust.</param>
		/// <param name="zoom">If to adjust for the zoom factor.</param>
		/// <param name="dpi">If to ajdust the line for 96 Dpi.</param>
		/// <param name="refpt">If to adjust for the reference point.</param>
		/// <returns>Point which has been adjusted according to the zoom factor.</returns>
		public static FPoint MultiAdjust(FPoint pt, bool zoom, bool dpi, bool refpt)
		{
			// The order is reference point, then DPI, then zoom. The offset is scaled along with
			// the coordinates.
			if (refpt)
			{
				pt = RefPtAdjust(pt);
			}
			if (dpi)
			{
				pt = DpiAdjust(pt);
			}
			if (zoom)
			{
				pt = Zoom(pt);
			}
			return pt;
		}

		/// <summary>
		/// Adjusts the paramaters according to the Zoom Factor, refpoint and Dpi Factor.
		/// </summary>
		/// <param name="pt">Point to adjust.</param>
		/// <param name="zoom">If to adjust for the zoom factor.</param>
		/// <param name="dpi">If to ajdust the line for 96 Dpi.</param>
		/// <param name="refpt">If to adjust for the reference point.</param>
		/// <returns>Point which has been adjusted according to the zoom factor.</returns>
		public static Point MultiAdjust(Point pt, bool zoom = true, bool dpi = true, bool refpt = true)
		{
			if (refpt)
			{
				pt = RefPtAdjust(pt);
			}
			if (dpi)
			{
				pt = DpiAdjust(pt);
			}
			if (zoom)
			{
				pt = Zoom(pt);
			}
			return pt;
		}

		/// <summary>
		/// Adjusts the paramaters according to the Zoom Factor, refpoint and Dpi Factor.
		/// </summary>
		/// <param name="x">X-Coordinate to adjust.</param>
		/// <param name="y">Y-Coordinate to adjust.</param>
		/// <param name="zoom">If to adjust for the zoom factor.</param>
		/// <param name="dpi">If to ajdust the line for 96 Dpi.</param>
		/// <param name="refpt">If to adjust for the reference point.</param>
		/// <returns>Point which has been adjusted according to the zoom factor.</returns>
		public static Point MultiAdjust(int x, int y, bool zoom, bool dpi, bool refpt)
		{
			Point pt = new Point(x, y);
			return MultiAdjust(pt, zoom, dpi, refpt);
		}

		/// <summary>
		/// Adjusts the paramaters according to the Zoom Factor, refpoint and Dpi Factor.
		/// </summary>
		/// <param name="pt">Point to adjust.</param>
		/// <param name="zoom">If to adjust for the zoom factor.</param>
		/// <param name="dpi">If to ajdust the line for 96 Dpi.</param>
		/// <param name="refpt">If to adjust for the reference point.</param>
		/// <returns>Point which has been adjusted according to the zoom factor.</returns>
		public static void MultiAdjust(ref Point pt, bool zoom, bool dpi, bool refpt)
		{
			pt = MultiAdjust(pt, zoom, dpi, refpt);
		}

		/// <summary>
		/// Adjusts the paramaters according to the Zoom Factor, refpoint and Dpi Factor.
		/// </summary>
		/// <param name="x">X-Coordinate to adjust.</param>
		/// <param name="y">Y-Coordinate to adjust.</param>
		/// <param name="zoom">If to adjust for the zoom factor.</param>
		/// <param name="dpi">If to ajdust the line for 96 Dpi.</param>
		/// <param name="refpt">If to adjust for the reference point.</param>
		/// <returns>Point which has been adjusted according to the zoom factor.</returns>
		public static void MultiAdjust(ref int x, ref int y, bool zoom, bool dpi, bool refpt)
		{
			Point pt = MultiAdjust(new Point(x, y), zoom, dpi, refpt);
			x = pt.X;
			y = pt.Y;
		}

		/// <summary>
		/// Adjusts the paramaters according to the Zoom Factor, refpoint and Dpi Factor.
		/// </summary>
		/// <param name="x">X-Coordinate to adjust.</param>
		/// <param name="y">Y-Coordinate to adjust.</param>
		/// <param name="w">Width of Rectangle.</param>
		/// <param name="h">Height of Rectangle.</param>
		/// <param name="zoom">If to adjust for the zoom factor.</param>
		/// <param name="dpi">If to ajdust the line for 96 Dpi.</param>
		/// <param name="refpt">If to adjust for the reference point.</param>
		/// <returns>Rectangle which has been adjusted according to the zoom factor.</returns>
		public static Rectangle MultiAdjust(int x, int y, int w, int h, bool zoom, bool dpi, bool refpt)
		{
			Rectangle rect = new Rectangle(x, y, w, h);
			return MultiAdjust(rect, zoom, dpi, refpt);
		}

		/// <summary>
		/// Adjusts the paramaters according to the Zoom Factor, refpoint and Dpi Factor.
		/// </summary>
		/// <param name="rect">Rectangle to adjust.</param>
		/// <param name="zoom">If to adjust for the zoom factor.</param>
		/// <param name="dpi">If to ajdust the line for 96 Dpi.</param>
		/// <param name="refpt">If to adjust for the reference point.</param>
		/// <returns>Rectangle which has been adjusted according to the zoom factor.</returns>
		public static Rectangle MultiAdjust(Rectangle rect, bool zoom = true, bool dpi = true, bool refpt = true)
		{
			// The reference offset is added before scaling, so it is also multiplied by DpiFactor
			// and ZoomFactor. For example, ReferencePt.X=3 at 1.5 × 2.0 moves x by 9.
			if (refpt)
			{
				rect = RefPtAdjust(rect);
			}
			if (dpi)
			{
				rect = DpiAdjust(rect);
			}
			if (zoom)
			{
				rect = Zoom(rect);
			}
			return rect;
		}

		/// <summary>
		/// Scales a rectangle that is already relative to its control: no reference point. The flags
		/// left out of the other forms are true.
		/// </summary>
		public static Rectangle MultiAdjust(Rectangle rect, bool zoom, bool dpi)
		{
			return MultiAdjust(rect, zoom, dpi, false);
		}

		/// <summary>
		/// Adjusts the paramaters according to the Zoom Factor, refpoint and Dpi Factor.
		/// </summary>
		/// <param name="rect">Rectangle to adjust.</param>
		/// <param name="zoom">If to adjust for the zoom factor.</param>
		/// <param name="dpi">If to ajdust the line for 96 Dpi.</param>
		/// <param name="refpt">If to adjust for the reference point.</param>
		/// <returns>Rectangle which has been adjusted according to the zoom factor.</returns>
		public static void MultiAdjust(ref Rectangle rect, bool zoom, bool dpi, bool refpt)
		{
			rect = MultiAdjust(rect, zoom, dpi, refpt);
		}

		/// <summary>
		/// Adjusts the paramaters according to the Zoom Factor, refpoint and Dpi Factor.
		/// </summary>
		/// <param name="line">Line to adjust.</param>
		/// <param name="zoom">If to adjust for the zoom factor.</param>
		/// <param name="dpi">If to ajdust the line for 96 Dpi.</param>
		/// <param name="refpt">If to adjust for the reference point.</param>
		/// <returns>Line which has been adjusted according to the zoom factor.</returns>
		public static Line MultiAdjust(Line line, bool zoom, bool dpi, bool refpt)
		{
			// Each step creates a new Line, so the passed Line is left unchanged until the Zoom
			// step. Zoom then sets end points on the current instance, and when refpt and dpi are
			// both false that instance is the caller's.
			if (refpt)
			{
				line = new Line(RefPtAdjust(line.PointA), RefPtAdjust(line.PointB));
			}
			if (dpi)
			{
				line = new Line(DpiAdjust(line.PointA), DpiAdjust(line.PointB));
			}
			if (zoom)
			{
				line = Zoom(line);
			}
			return line;
		}

		/// <summary>
		/// Adjusts the paramaters according to the Zoom Factor, refpoint and Dpi Factor.
		/// </summary>
		/// <param name="line">Line to adjust.</param>
		/// <param name="zoom">If to adjust for the zoom factor.</param>
		/// <param name="dpi">If to ajdust the line for 96 Dpi.</param>
		/// <param name="refpt">If to adjust for the reference point.</param>
		/// <returns>Line which has been adjusted according to the zoom factor.</returns>
		public static void MultiAdjust(ref Line line, bool zoom, bool dpi, bool refpt)
		{
			line = MultiAdjust(line, zoom, dpi, refpt);
		}

		/// <summary>
		/// Adjusts the paramaters according to the Zoom Factor, refpoint and Dpi Factor.
		/// </summary>
		/// <param name="Polygon">Polygon to adjust.</param>
		/// <param name="zoom">If to adjust for the zoom factor.</param>
		/// <param name="dpi">If to ajdust the line for 96 Dpi.</param>
		/// <param name="refpt">If to adjust for the reference point.</param>
		/// <returns>Polygon which has been adjusted according to the zoom factor.</returns>
		public static FPoint[] MultiAdjust(FPoint[] polygon, bool zoom, bool dpi, bool refpt)
		{
			// RefPtAdjust and DpiAdjust change the array inside the Polygon in place. A polygon
			// with fewer than three points turns null, and reading FPoints on it then throws.
			Polygon poly = new Polygon(polygon);
			if (refpt)
			{
				poly = RefPtAdjust(poly);
			}
			if (dpi)
			{
				poly = DpiAdjust(poly);
			}
			if (zoom)
			{
				poly = Zoom(poly);
			}
			return poly.FPoints;
		}
		#endregion
	}
}
