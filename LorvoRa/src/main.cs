/*
 * Provides 2D geometry on double coordinates and a small up/down spin button control for Windows
 * Forms. FPoint keeps raw coordinates with per-axis empty flags and gives rounded views of them,
 * either to three decimals or to an integer Point. Line computes slope, intercept, length and
 * midpoint from the raw FX/FY values, and does containment, intersection, overlap and
 * point-finding on the rounded X/Y values. Overlap calls IntersectsWith, which calls Intersection
 * with endpoint limits on, and then Contains. SpinCtrl keeps a pressed flag for each half; its
 * mouse handlers set the flag, repaint that half and raise paired pressed/released events, and
 * OnPaint draws into a cached bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace LorvoRa;

/// <summary>
/// Point whose raw doubles are kept as given, while X, Y and Point return rounded copies; the raw
/// values stay reachable through FX and FY.
/// </summary>
public class FPoint
{
	private double _fx;

	private double _fy;

	/// <summary>
	/// Set only by the parameterless constructor and cleared by the X setter, so an axis counts as
	/// empty until it has been assigned once.
	/// </summary>
	private bool _isEmptyX;

	private bool _isEmptyY;

	/// <summary>
	/// True while either axis has never been assigned, so a point with only X set still counts as
	/// empty.
	/// </summary>
	public bool IsEmpty
	{
		get
		{
			if (_isEmptyX || _isEmptyY)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Rounds each rounded coordinate half away from zero to an int, so X = -2.5 gives -3 and 2.5
	/// gives 3; an empty point yields (0,0).
	/// </summary>
	public Point Point
	{
		get
		{
			int num = 0;
			if (!_isEmptyX)
			{
				if (X > 0.0)
				{
					num = (int)(X + 0.5);
				}
				else if (X < 0.0)
				{
					num = (int)(X - 0.5);
				}
			}
			int num2 = 0;
			if (!_isEmptyY)
			{
				if (_fy > 0.0)
				{
					num2 = (int)(Y + 0.5);
				}
				else if (Y < 0.0)
				{
					num2 = (int)(Y - 0.5);
				}
			}
			if (_isEmptyX || _isEmptyY)
			{
				return default(Point);
			}
			return new Point(num, num2);
		}
	}

	/// <summary>
	/// Rounds the stored value to three decimals, half away from zero, by adding or subtracting
	/// about half a thousandth before truncating: 1.2346 becomes (1.2351 * 1000) = 1235.1, then
	/// 1235, then 1.235, and -1.2346 becomes -1.235. The int cast limits magnitudes to about
	/// int.MaxValue / 1000.
	/// </summary>
	public double X
	{
		get
		{
			int num = 0;
			if (_fx >= 0.0)
			{
				num = (int)((_fx + 0.0005000000237487257) * 1000.0);
			}
			else
			{
				num = (int)((_fx - 0.0005000000237487257) * 1000.0);
			}
			return (double)num / 1000.0;
		}
		set
		{
			_fx = value;
			_isEmptyX = false;
		}
	}

	public double Y
	{
		get
		{
			int num = 0;
			if (_fy >= 0.0)
			{
				num = (int)((_fy + 0.0005000000237487257) * 1000.0);
			}
			else
			{
				num = (int)((_fy - 0.0005000000237487257) * 1000.0);
			}
			return (double)num / 1000.0;
		}
		set
		{
			_fy = value;
			_isEmptyY = false;
		}
	}

	/// <summary>
	/// Raw unrounded coordinate, used by Line for slope, intercept, length and midpoint.
	/// </summary>
	public double FX => (double)_fx;

	public double FY => (double)_fy;

	public FPoint()
	{
		_isEmptyX = (_isEmptyY = true);
	}

	public FPoint(double fx, double fy)
	{
		_fx = fx;
		_fy = fy;
		_isEmptyX = (_isEmptyY = false);
	}

	/// <summary>
	/// Compares the rounded coordinates, so points whose raw values differ by less than the
	/// rounding step can be equal.
	/// </summary>
	public bool Equals(FPoint point)
	{
		if (X == point.X && Y == point.Y && IsEmpty == point.IsEmpty)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Adds to the rounded value and stores the sum, so raw precision is lost: _fx = 1.2346
	/// followed by Offset(1, 0) stores 2.235.
	/// </summary>
	public void Offset(double x, double y)
	{
		X += x;
		Y += y;
	}

	public override string ToString()
	{
		return "(" + X + ", " + Y + ")";
	}

	/// <summary>
	/// Euclidean distance between the rounded coordinates.
	/// </summary>
	public double Distance(FPoint p)
	{
		return Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y));
	}
}

/// <summary>
/// Segment between two FPoint references; the setters and the constructor store the references as
/// given, so moving a shared FPoint also moves the line.
/// </summary>
public class Line
{
	private FPoint _ptA;

	private FPoint _ptB;

	public FPoint PointA
	{
		get
		{
			return _ptA;
		}
		set
		{
			_ptA = value;
		}
	}

	public FPoint PointB
	{
		get
		{
			return _ptB;
		}
		set
		{
			_ptB = value;
		}
	}

	/// <summary>
	/// A vertical line divides by zero and gives infinity, and two identical points give NaN (0/0).
	/// </summary>
	public double FSlope => (_ptA.FY - _ptB.FY) / (_ptA.FX - _ptB.FX);

	public double FY_Intercept => _ptA.FY - FSlope * _ptA.FX;

	/// <summary>
	/// Euclidean length computed on the raw coordinates.
	/// </summary>
	public double FLength
	{
		get
		{
			double num = _ptA.FX - _ptB.FX;
			if (num < 0.0)
			{
				num = 0.0 - num;
			}
			num *= num;
			double num2 = _ptA.FY - _ptB.FY;
			if (num2 < 0.0)
			{
				num2 = 0.0 - num2;
			}
			num2 *= num2;
			double num3 = Math.Sqrt(num + num2);
			return num3;
		}
	}

	/// <summary>
	/// Shallow lines (|slope| &lt; 1) take x halfway and derive y from the line equation, while
	/// steep ones take y halfway and derive x. For A(0,0) and B(4,2) the slope is 0.5, so x = 2 and
	/// y = 0.5 * 2 + 0 = 1. Horizontal and vertical lines take the other coordinate from PointB.
	/// </summary>
	public FPoint Midpoint
	{
		get
		{
			double num = PointB.FX;
			double num2 = PointB.FY;
			if (FSlope == 0.0)
			{
				double num3 = (num = (PointB.FX - PointA.FX) / 2.0);
				return new FPoint(PointA.FX + num, num2);
			}
			if (double.IsInfinity(FSlope))
			{
				double num4 = (num2 = (PointB.FY - PointA.FY) / 2.0);
				return new FPoint(num, PointA.FY + num2);
			}
			if (FSlope > -1.0 && FSlope < 1.0)
			{
				num = (PointB.FX - PointA.FX) / 2.0;
				num = PointA.FX + num;
				num2 = num * FSlope + FY_Intercept;
			}
			else
			{
				double num5 = (PointB.FY - PointA.FY) / 2.0;
				num2 = PointA.FY + num5;
				num = (num2 - FY_Intercept) / FSlope;
			}
			return new FPoint(num, num2);
		}
	}

	/// <summary>
	/// Same three-decimal rounding as FPoint.X. Infinity is returned before the int cast so that
	/// vertical lines keep an infinite slope.
	/// </summary>
	public double Slope
	{
		get
		{
			int num = 0;
			double fSlope = FSlope;
			if (double.IsInfinity(fSlope))
			{
				return fSlope;
			}
			if (fSlope >= 0.0)
			{
				num = (int)((fSlope + 0.0005000000237487257) * 1000.0);
			}
			else
			{
				num = (int)((fSlope - 0.0005000000237487257) * 1000.0);
			}
			return (double)num / 1000.0;
		}
	}

	public double Y_Intercept
	{
		get
		{
			int num = 0;
			double fY_Intercept = FY_Intercept;
			if (fY_Intercept >= 0.0)
			{
				num = (int)((fY_Intercept + 0.0005000000237487257) * 1000.0);
			}
			else
			{
				num = (int)((fY_Intercept - 0.0005000000237487257) * 1000.0);
			}
			return (double)num / 1000.0;
		}
	}

	public double Length
	{
		get
		{
			int num = 0;
			double fLength = FLength;
			if (fLength >= 0.0)
			{
				num = (int)((fLength + 0.0005000000237487257) * 1000.0);
			}
			else
			{
				num = (int)((fLength - 0.0005000000237487257) * 1000.0);
			}
			return (double)num / 1000.0;
		}
	}

	public Line(FPoint A, FPoint B)
	{
		_ptA = A;
		_ptB = B;
	}

	/// <summary>
	/// Matching either endpoint returns true at once. Otherwise the slope from pt to PointA must
	/// match this slope within 0.001, and pt's distances to both ends must not exceed the length,
	/// which keeps pt between them. For A(0,0), B(4,2): pt (2,1) has slope 0.5 and distances of
	/// about 2.236, both at most 4.472, so it is contained; (6,3) has the same slope but lies 6.708
	/// from A, so it is not.
	/// </summary>
	public bool Contains(FPoint pt)
	{
		if (pt.X == PointA.X && pt.Y == PointA.Y)
		{
			return true;
		}
		if (pt.X == PointB.X && pt.FY == PointB.Y)
		{
			return true;
		}
		Line line = new Line(pt, PointA);
		Line line2 = new Line(pt, PointB);
		double num = line.Slope - Slope;
		if (num < 0.0)
		{
			num = 0.0 - num;
		}
		if (num > 0.001)
		{
			return false;
		}
		if (!(line.Length <= Length) || !(line2.Length <= Length))
		{
			return false;
		}
		return true;
	}

	public bool Contains(Line line)
	{
		if (Contains(line.PointA) && Contains(line.PointB))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Steps distance from PointA toward PointB, with the signs chosen by the side on which B lies
	/// on each axis. Axis-aligned lines truncate the moved coordinate to an integer. Otherwise dx =
	/// d / sqrt(1 + m^2) and dy = m * dx are taken as magnitudes: A(0,0), B(3,4), d = 5 and a
	/// rounded slope of 1.333 give about (3.0006, 3.9998).
	/// </summary>
	public FPoint FindPointOnLine(double distance)
	{
		FPoint result = new FPoint();
		int num = -1;
		int num2 = -1;
		if (PointA.X <= PointB.X)
		{
			num = 1;
		}
		if (PointA.Y <= PointB.Y)
		{
			num2 = 1;
		}
		if (double.IsInfinity(Slope))
		{
			result = new FPoint(PointA.X, (double)((int)(PointA.Y + distance * (double)num2)));
		}
		else if (Slope == 0.0)
		{
			result = new FPoint((double)((int)(PointA.X + distance * (double)num)), PointA.Y);
		}
		else
		{
			double num3 = distance * Math.Sqrt(1.0 / (1.0 + Math.Pow(Slope, 2.0)));
			double num4 = Slope * num3;
			num3 = Math.Abs(num3);
			num4 = Math.Abs(num4);
			result = new FPoint(PointA.X + num3 * (double)num, PointA.Y + num4 * (double)num2);
		}
		return result;
	}

	/// <summary>
	/// Only lines that do not cross at a single point, as judged by IntersectsWith, are examined; a
	/// crossing returns false. The shared part goes into overlap only when true is returned.
	/// </summary>
	public bool Overlap(Line line, ref Line overlap)
	{
		if (!IntersectsWith(line))
		{
			if (!Contains(line.PointA) && !Contains(line.PointB))
			{
				return false;
			}
			if (Contains(line))
			{
				overlap = new Line(line.PointA, line.PointB);
				return true;
			}
			if (line.Contains(PointA) && line.Contains(PointB))
			{
				overlap = new Line(PointA, PointB);
				return true;
			}
			// flag marks that a first shared endpoint has been found and flag2 marks a second one;
			// both are needed to form the overlap segment.
			bool flag = false;
			bool flag2 = false;
			FPoint point = new FPoint(-999.0, -999.0);
			FPoint point2 = new FPoint(-999.0, -999.0);
			if (Contains(line.PointA))
			{
				flag = true;
				point = line.PointA;
			}
			else if (Contains(line.PointB))
			{
				if (!flag)
				{
					flag = true;
					point = new FPoint(line.PointB.X, line.PointB.Y);
				}
				else
				{
					flag2 = true;
					point2 = new FPoint(line.PointB.X, line.PointB.Y);
				}
			}
			if (line.Contains(PointA))
			{
				if (!flag)
				{
					flag = true;
					point = new FPoint(PointA.X, PointA.Y);
				}
				else
				{
					flag2 = true;
					point2 = new FPoint(PointA.X, PointA.Y);
				}
			}
			else if (line.Contains(PointB))
			{
				if (!flag)
				{
					flag = true;
					point = new FPoint(PointB.X, PointB.Y);
				}
				else
				{
					flag2 = true;
					point2 = new FPoint(PointB.X, PointB.Y);
				}
			}
			if (flag && flag2)
			{
				overlap = new Line(point, point2);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Finds where two lines meet, using the rounded endpoints. With withinEndpoints set, the point
	/// must lie on both segments. The point goes into intersection; some false paths set it to
	/// (0,0) and others leave it unchanged.
	/// </summary>
	public bool Intersection(Line lineB, ref FPoint intersection, bool withinEndpoints)
	{
		// FPoint declares no == operator, so this compares references; separate objects with the
		// same coordinates pass.
		if (this.PointA == this.PointB || lineB.PointA == lineB.PointB)
		{
			return false;
		}
		double num = _ptA.X;
		double num2 = _ptA.Y;
		double x = _ptB.X;
		double y = _ptB.Y;
		double num3 = lineB._ptA.X;
		double num4 = lineB._ptA.Y;
		double x2 = lineB._ptB.X;
		double y2 = lineB._ptB.Y;
		double num5 = -1.0;
		double num6 = -1.0;
		// A vertical segment gives an infinite slope, which selects one of the two special
		// branches below.
		double num7 = (num2 - y) / (num - x);
		double num8 = (num4 - y2) / (num3 - x2);
		// This line is vertical, so num10 is the fraction along lineB at which x equals this
		// line's x; a value outside [0,1] means lineB does not reach that x. The resulting y must
		// then fall between this line's end y values.
		if (double.IsInfinity(num7))
		{
			if (!double.IsInfinity(num8))
			{
				double num9 = num;
				double num10 = (num9 - num3) / (x2 - num3);
				if (withinEndpoints && (num10 < 0.0 || num10 > 1.0))
				{
					return false;
				}
				double num11 = num4 + num10 * (y2 - num4);
				if ((num11 >= num2 && num11 <= y) || (num11 >= y && num11 <= num2) || !withinEndpoints)
				{
					num5 = num9;
					num6 = num11;
					if (double.IsInfinity(num9) || double.IsInfinity(num11))
					{
						intersection = new FPoint(0.0, 0.0);
						return false;
					}
					intersection = new FPoint(num5, num6);
					return true;
				}
			}
			intersection = new FPoint(0.0, 0.0);
			return false;
		}
		// Mirror case in which lineB is vertical, so the parameter is taken along this line
		// instead.
		if (double.IsInfinity(num8))
		{
			if (!double.IsInfinity(num7))
			{
				double num12 = num3;
				double num13 = (num12 - num) / (x - num);
				if (withinEndpoints && (num13 < 0.0 || num13 > 1.0))
				{
					return false;
				}
				double num14 = num2 + num13 * (y - num2);
				if ((num14 >= num4 && num14 <= y2) || (num14 >= y2 && num14 <= num4) || !withinEndpoints)
				{
					num5 = num12;
					num6 = num14;
					if (double.IsInfinity(num12) || double.IsInfinity(num14))
					{
						intersection = new FPoint(0.0, 0.0);
						return false;
					}
					intersection = new FPoint(num5, num6);
					return true;
				}
			}
			intersection = new FPoint(0.0, 0.0);
			return false;
		}
		// Equal slopes mean parallel or collinear lines, which return false without setting
		// intersection.
		if (num7 == num8)
		{
			return false;
		}
		// Solves m1*x + b1 = m2*x + b2; for y = x and y = -x + 2, b1 = 0 and b2 = 2, so x = (0 -
		// 2) / (-1 - 1) = 1 and y = 1.
		double num15 = num2 - num7 * num;
		double num16 = num4 - num8 * num3;
		num5 = (num15 - num16) / (num8 - num7);
		num6 = num7 * num5 + num15;
		intersection = new FPoint(num5, num6);
		if (!withinEndpoints)
		{
			return true;
		}
		// Tests the point against this segment's bounding box; the four branches cover each
		// ordering of the endpoints, and equal coordinates fall into the else branches.
		bool flag = false;
		if (num < x)
		{
			if (num2 < y)
			{
				if (num5 >= num && num5 <= x && num6 >= num2 && num6 <= y)
				{
					flag = true;
				}
			}
			else if (num5 >= num && num5 <= x && num6 >= y && num6 <= num2)
			{
				flag = true;
			}
		}
		else if (num2 < y)
		{
			if (num5 >= x && num5 <= num && num6 >= num2 && num6 <= y)
			{
				flag = true;
			}
		}
		else if (num5 >= x && num5 <= num && num6 >= y && num6 <= num2)
		{
			flag = true;
		}
		if (!flag)
		{
			intersection = new FPoint(0.0, 0.0);
			return false;
		}
		// Same bounding-box test for lineB. The extra checks accept a horizontal lineB by its x
		// range alone, without testing y.
		if (num3 < x2)
		{
			if (num4 < y2)
			{
				if (num5 >= num3 && num5 <= x2 && num6 >= num4 && num6 <= y2)
				{
					return true;
				}
			}
			else
			{
				if (num5 >= num3 && num5 <= x2 && num6 >= y2 && num6 <= num4)
				{
					return true;
				}
				if (num5 >= num3 && num5 <= x2 && y2 == num4)
				{
					return true;
				}
			}
		}
		else if (num4 < y2)
		{
			if (num5 >= x2 && num5 <= num3 && num6 >= num4 && num6 <= y2)
			{
				return true;
			}
		}
		else
		{
			if (num5 >= x2 && num5 <= num3 && num6 >= y2 && num6 <= num4)
			{
				return true;
			}
			if (num5 >= x2 && num5 <= num3 && y2 == num4)
			{
				return true;
			}
		}
		intersection = new FPoint(0.0, 0.0);
		return false;
	}

	public bool IntersectsWith(Line lineB)
	{
		FPoint intersection = new FPoint(0.0, 0.0);
		return Intersection(lineB, ref intersection, withinEndpoints: true);
	}

	/// <summary>
	/// The perpendicular angle is Atan(-1 / slope). Slope 0 gives -infinity and an angle of -pi/2,
	/// so the result is vertical. The returned segment is 2 * length long and centred on PointA;
	/// slope 1 gives PointA plus or minus length * (0.707, -0.707).
	/// </summary>
	public Line GetPointAPerpLine(double length)
	{
		double num = Math.Atan(-1.0 / Slope);
		double x = _ptA.X - length * Math.Cos(num);
		double y = _ptA.Y - length * Math.Sin(num);
		FPoint ptA = new FPoint(x, y);
		x = _ptA.X + length * Math.Cos(num);
		y = _ptA.Y + length * Math.Sin(num);
		FPoint ptB = new FPoint(x, y);
		return new Line(ptA, ptB);
	}

	public Line GetPointBPerpLine(double length)
	{
		double num = Math.Atan(-1.0 / Slope);
		double x = _ptB.X - length * Math.Cos(num);
		double y = _ptB.Y - length * Math.Sin(num);
		FPoint ptA = new FPoint(x, y);
		x = _ptB.X + length * Math.Cos(num);
		y = _ptB.Y + length * Math.Sin(num);
		FPoint ptB = new FPoint(x, y);
		return new Line(ptA, ptB);
	}

	/// <summary>
	/// Returns 1 or 2 from the positions of one and two relative to mid's y value and from their x
	/// order, and 0 when no case matches; mid.X is not used. For mid (0,0), one (1,5) and two
	/// (-1,-5), one lies above and two below, so the result is 1.
	/// </summary>
	public int WhichIsClockwise(Point mid, Point one, Point two)
	{
		_ = mid.X;
		int y = mid.Y;
		int x = one.X;
		int y2 = one.Y;
		int x2 = two.X;
		int y3 = two.Y;
		if (y2 > y && y3 < y)
		{
			return 1;
		}
		if (y3 > y && y2 < y)
		{
			return 2;
		}
		if (y2 >= y && y3 >= y)
		{
			if (x2 < x && y3 >= y2)
			{
				return 2;
			}
			if (x < x2 && y2 >= y3)
			{
				return 1;
			}
			if (x2 < x && y3 < y2)
			{
				return 2;
			}
			if (x < x2 && y3 < y2)
			{
				return 1;
			}
			if (x2 < x && y3 < y2)
			{
				return 2;
			}
		}
		else if (y2 <= y && y3 <= y)
		{
			if (x2 < x && y3 >= y2)
			{
				return 2;
			}
			if (x < x2 && y2 < y3)
			{
				return 1;
			}
			if (x2 < x && y3 < y2)
			{
				return 2;
			}
			if (x < x2 && y3 < y2)
			{
				return 1;
			}
			if (x2 < x && y3 < y2)
			{
				return 2;
			}
		}
		return 0;
	}
}

/// <summary>
/// Two-button spin control: the upper half is "up" and the lower half is "down"; the host learns of
/// each press and release through events.
/// </summary>
public class SpinCtrl : Control
{
	public delegate void SpinEvent();

	/// <summary>
	/// Off-screen buffer reused between paints and recreated only when the control's size changes.
	/// </summary>
	private Bitmap _bitmap;

	private bool _upPressed;

	private bool _downPressed;

	private SpinEvent _upSpinPressed;

	private SpinEvent _upSpinReleased;

	private SpinEvent _downSpinPressed;

	private SpinEvent _downSpinReleased;

	public event SpinEvent UpSpinPressed
	{
		// Synchronized locks the instance while a handler is combined or removed.
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			_upSpinPressed = (SpinEvent)Delegate.Combine(_upSpinPressed, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			_upSpinPressed = (SpinEvent)Delegate.Remove(_upSpinPressed, value);
		}
	}

	public event SpinEvent UpSpinReleased
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			_upSpinReleased = (SpinEvent)Delegate.Combine(_upSpinReleased, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			_upSpinReleased = (SpinEvent)Delegate.Remove(_upSpinReleased, value);
		}
	}

	public event SpinEvent DownSpinPressed
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			_downSpinPressed = (SpinEvent)Delegate.Combine(_downSpinPressed, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			_downSpinPressed = (SpinEvent)Delegate.Remove(_downSpinPressed, value);
		}
	}

	public event SpinEvent DownSpinReleased
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			_downSpinReleased = (SpinEvent)Delegate.Combine(_downSpinReleased, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			_downSpinReleased = (SpinEvent)Delegate.Remove(_downSpinReleased, value);
		}
	}

	/// <summary>
	/// Not selectable, so clicking it does not take focus. The size is set to 17x20 and then the
	/// width is replaced with the adjusted value, while the height stays 20.
	/// </summary>
	public SpinCtrl()
	{
		_upPressed = false;
		_downPressed = false;
		SetStyle(ControlStyles.Selectable, false);
		base.Visible = true;
		base.MouseDown += SpinMouseDown;
		base.MouseUp += SpinMouseUp;
		base.Size = new Size(17, 20);
		base.Width = BaseGlobals.DpiAdjust(17);
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		int width = base.Width;
		int height = base.Height;
		if (_bitmap == null || _bitmap.Width != width || _bitmap.Height != height)
		{
			_bitmap = new Bitmap(width, height);
		}
		Graphics graphics = Graphics.FromImage(_bitmap);
		if (BaseGlobals.FullFramework)
		{
			graphics.Clear(SystemColors.Control);
		}
		else
		{
			graphics.Clear(Color.White);
		}
		Point[] array = null;
		Point[] array2 = null;
		// Offset that shifts the arrows one pixel lower when FullFramework is not set.
		int num = 1;
		if (BaseGlobals.FullFramework)
		{
			num = 0;
		}
		// A pressed arrow is drawn one pixel right and down from its resting position.
		if (_upPressed)
		{
			array = new Point[3]
			{
				new Point(9, base.Height / 4 - 2 + num),
				new Point(6, base.Height / 4 + 1 + num),
				new Point(12, base.Height / 4 + 1 + num)
			};
		}
		else
		{
			array = new Point[3]
			{
				new Point(8, base.Height / 4 - 3 + num),
				new Point(5, base.Height / 4 + num),
				new Point(11, base.Height / 4 + num)
			};
		}
		if (_downPressed)
		{
			array2 = new Point[3]
			{
				new Point(9, base.Height - base.Height / 4 + 1 + num),
				new Point(6, base.Height - base.Height / 4 - 2 + num),
				new Point(12, base.Height - base.Height / 4 - 2 + num)
			};
		}
		else
		{
			array2 = new Point[3]
			{
				new Point(8, base.Height - base.Height / 4 + num),
				new Point(5, base.Height - base.Height / 4 - 3 + num),
				new Point(11, base.Height - base.Height / 4 - 3 + num)
			};
		}
		Pen pen = new Pen(SystemColors.ControlDark);
		if (BaseGlobals.FullFramework)
		{
			if (!_upPressed)
			{
				graphics.DrawLine(pen, 0, 0, 16, 0);
				graphics.DrawLine(pen, 15, 0, 15, base.Height / 2 - 2);
				graphics.DrawLine(pen, 1, base.Height / 2 - 2, 15, base.Height / 2 - 2);
			}
			else
			{
				graphics.DrawRectangle(pen, 1, 0, base.Width - 3, base.Height / 2 - 1);
				graphics.FillRectangle(new SolidBrush(Color.PaleGoldenrod), 2, 1, base.Width - 4, base.Height / 2 - 2);
			}
			if (!_downPressed)
			{
				graphics.DrawLine(pen, 15, base.Height / 2, 15, base.Height - 3);
				graphics.DrawLine(pen, 1, base.Height - 3, 15, base.Height - 3);
			}
			else
			{
				graphics.DrawRectangle(pen, 1, base.Height / 2, 15, base.Height / 2 - 2);
				graphics.FillRectangle(new SolidBrush(Color.PaleGoldenrod), 2, base.Height / 2 + 1, 14, base.Height / 2 - 3);
			}
			pen = new Pen(SystemColors.ControlLightLight);
			graphics.DrawLine(pen, 17, 0, 17, base.Height - 1);
			graphics.DrawLine(pen, 0, base.Height - 1, 17, base.Height - 1);
			if (!_upPressed)
			{
				graphics.DrawLine(pen, 1, 1, 14, 1);
				graphics.DrawLine(pen, 1, 1, 1, base.Height / 2 - 3);
			}
			if (!_downPressed)
			{
				graphics.DrawLine(pen, 1, base.Height / 2, 14, base.Height / 2);
				graphics.DrawLine(pen, 1, base.Height / 2, 1, base.Height - 4);
			}
		}
		else
		{
			graphics.DrawRectangle(pen, new Rectangle(0, 0, base.Width - 1, base.Height - 1));
		}
		pen = new Pen(SystemColors.ControlDarkDark);
		SolidBrush solidBrush = new SolidBrush(SystemColors.ControlDarkDark);
		if (!_upPressed)
		{
			if (BaseGlobals.FullFramework)
			{
				graphics.DrawLine(pen, 0, base.Height / 2 - 1, 16, base.Height / 2 - 1);
				graphics.DrawLine(pen, 16, 1, 16, base.Height / 2 - 1);
			}
		}
		else if (!BaseGlobals.FullFramework)
		{
			graphics.FillRectangle(new SolidBrush(Color.Black), 0, 0, base.Width, base.Height / 2 + 1);
		}
		if (!_downPressed)
		{
			if (BaseGlobals.FullFramework)
			{
				graphics.DrawLine(pen, 0, base.Height - 2, 16, base.Height - 2);
				graphics.DrawLine(pen, 16, base.Height / 2, 16, base.Height - 2);
			}
		}
		else if (!BaseGlobals.FullFramework)
		{
			graphics.FillRectangle(new SolidBrush(Color.Black), 0, base.Height / 2, base.Width, base.Height / 2);
		}
		pen = new Pen(SystemColors.ControlText);
		solidBrush = new SolidBrush(SystemColors.ControlText);
		if (!base.Enabled)
		{
			pen = new Pen(SystemColors.GrayText);
			solidBrush = new SolidBrush(SystemColors.GrayText);
		}
		// Without FullFramework, the arrays above are replaced by triangles centred at a quarter
		// and three quarters of the height; at 17x20 the centre x is (int)(8.5 + 0.5) = 9, the up
		// tip row is based on 5 and the down one on 15.
		if (!BaseGlobals.FullFramework)
		{
			int num2 = (int)((float)base.Width / 2f + 0.5f);
			int num3 = (int)((float)base.Height * 0.25f + 0.5f);
			int num4 = (int)((float)base.Height * 0.75f + 0.5f);
			int val = BaseGlobals.MultiAdjust(3, true, true);
			int num5 = (int)BaseGlobals.MultiAdjust(1.5, true, true);
			int num6 = num2 - val;
			int num7 = num2 + val;
			array = new Point[3]
			{
				new Point(num2, num3 - num5 - 1),
				new Point(num6, num3 + num5),
				new Point(num7, num3 + num5)
			};
			array2 = new Point[3]
			{
				new Point(num2, num4 + num5 + 1),
				new Point(num6, num4 - num5),
				new Point(num7, num4 - num5)
			};
		}
		// A pressed arrow switches the pen and brush to white so it stands out against the black
		// fill drawn for that half.
		if (!_upPressed)
		{
			graphics.DrawPolygon(pen, array);
			graphics.FillPolygon(solidBrush, array);
		}
		else
		{
			pen = new Pen(Color.White);
			solidBrush = new SolidBrush(Color.White);
			graphics.DrawPolygon(pen, array);
			graphics.FillPolygon(solidBrush, array);
		}
		if (!_downPressed)
		{
			graphics.DrawPolygon(pen, array2);
			graphics.FillPolygon(solidBrush, array2);
		}
		else
		{
			pen = new Pen(Color.White);
			solidBrush = new SolidBrush(Color.White);
			graphics.DrawPolygon(pen, array2);
			graphics.FillPolygon(solidBrush, array2);
		}
		// The finished bitmap is copied to the screen in one draw, and only then is its Graphics
		// disposed.
		e.Graphics.DrawImage(_bitmap, 0, 0);
		graphics.Dispose();
	}

	/// <summary>
	/// Clicks below the midpoint press down and all others press up, clearing the other flag.
	/// Update repaints synchronously before the event fires, so the pressed look shows while
	/// handlers run.
	/// </summary>
	private void SpinMouseDown(object sender, MouseEventArgs e)
	{
		if (e.Button.Equals(MouseButtons.Left))
		{
			if (e.Y > base.Height / 2)
			{
				_upPressed = false;
				_downPressed = true;
				Invalidate(new Rectangle(0, base.Height / 2, base.Width, base.Height / 2));
				Update();
				if (_downSpinPressed != null)
				{
					_downSpinPressed();
				}
			}
			else
			{
				_upPressed = true;
				_downPressed = false;
				Invalidate(new Rectangle(0, 0, base.Width, base.Height / 2));
				Update();
				if (_upSpinPressed != null)
				{
					_upSpinPressed();
				}
			}
		}
	}

	/// <summary>
	/// Any button release ends the current press, with up checked first; the matching released
	/// event fires after the repaint.
	/// </summary>
	private void SpinMouseUp(object sender, MouseEventArgs e)
	{
		if (_upPressed)
		{
			_upPressed = false;
			Invalidate(new Rectangle(0, 0, base.Width, base.Height / 2));
			Update();
			if (_upSpinReleased != null)
			{
				_upSpinReleased();
			}
		}
		else if (_downPressed)
		{
			_downPressed = false;
			Invalidate(new Rectangle(0, base.Height / 2, base.Width, base.Height / 2));
			Update();
			if (_downSpinReleased != null)
			{
				_downSpinReleased();
			}
		}
	}
}
