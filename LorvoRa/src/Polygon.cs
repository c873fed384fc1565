/*
 * Polygon stores a ring of FPoint vertices and answers bounding, containment and overlap questions
 * about it. Sides is rebuilt from the vertex array on every read, and NumSides, the bounds and
 * every test read it, so each query reflects the current vertices. Contains(FPoint) does a
 * bounding-box check, then a boundary check, then a ray crossing count. The Line, Rectangle, array
 * and Polygon overloads are built on top of it. Intersection(Polygon) and IntersectionMX use those
 * tests to gather the segments lying inside both shapes and chain them into vertex lists.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
	public class Polygon
	{
		/// <summary>
		/// Counts the non-null entries first so the stored array has exactly that size, then fills
		/// it with new FPoint objects built from each entry's X and Y. An empty input leaves
		/// _polygon null, so FPoints and Points return null and NumSides is 0.
		/// </summary>
		public Polygon(FPoint[] polygon)
		{
			if (polygon.Length > 0)
			{
				int k, m;
				k = 0;
				for (m = 0; m < polygon.Length; m++)
				{
					if (polygon[m] != null)
						k++;
				}
				_polygon = new FPoint[k];
				k = 0;
				for (m = 0; m < polygon.Length; m++)
				{
					if (polygon[m] != null)
						_polygon[k++] = new FPoint(polygon[m].X, polygon[m].Y);
				}
			}
		}
		/// <summary>
		/// Smallest X over the vertices. The loop bound is NumSides, which equals the vertex count
		/// only when there are two or more vertices, so a single-vertex polygon reports 0 rather
		/// than its X.
		/// </summary>
		public double Left
		{
			get
			{
				double value;
				value = 0;
				if (NumSides > 0)
				{
					value = _polygon[0].X;
					for (int i = 1; i < NumSides; i++)
					{
						if (_polygon[i].X < value)
							value = _polygon[i].X;
					}
				}
				return value;
			}
		}
		/// <summary>
		/// Largest X, with the same 0 result when there are fewer than two vertices.
		/// </summary>
		public double Right
		{
			get
			{
				double value;
				value = 0;
				if (NumSides > 0)
				{
					value = _polygon[0].X;
					for (int i = 1; i < NumSides; i++)
					{
						if (_polygon[i].X > value)
							value = _polygon[i].X;
					}
				}
				return value;
			}
		}
		/// <summary>
		/// Top is the greatest Y, not the least. Contains relies on this when it rejects points
		/// with pt.Y &gt; Top.
		/// </summary>
		public double Top
		{
			get
			{
				double value;
				value = 0;
				if (NumSides > 0)
				{
					value = _polygon[0].Y;
					for (int i = 1; i < NumSides; i++)
					{
						if (_polygon[i].Y > value)
							value = _polygon[i].Y;
					}
				}
				return value;
			}
		}
		/// <summary>
		/// Bottom is the least Y, mirroring Top. It is 0 when there are fewer than two vertices.
		/// </summary>
		public double Bottom
		{
			get
			{
				double value;
				value = 0;
				if (_polygon != null && NumSides > 0)
				{
					value = _polygon[0].Y;
					for (int i = 1; i < NumSides; i++)
					{
						if (_polygon[i].Y < value)
							value = _polygon[i].Y;
					}
				}
				return value;
			}
		}
		/// <summary>
		/// Sides yields one side per vertex once there are at least two vertices, so a triangle
		/// gives 3. With zero or one vertex, Sides is null and this is 0. Each read builds a fresh
		/// Line array.
		/// </summary>
		public int NumSides
		{
			get
			{
				Line[] sides = Sides;
				return sides != null ? sides.Length : 0;
			}
		}
		/// <summary>
		/// The getter hands back new FPoint objects, so changing the returned points does not alter
		/// this polygon's vertices.
		/// </summary>
		public FPoint[] FPoints
		{
			get
			{
				if (_polygon != null)
				{
					FPoint[] fpoints;
					fpoints = new FPoint[_polygon.Length];
					for (int i = 0; i < _polygon.Length; i++)
					{
						fpoints[i] = new FPoint(_polygon[i].X, _polygon[i].Y);
					}
					return fpoints;
				}
				return null;
			}
			// Null entries are dropped, so the stored array can be shorter than the input.
			set
			{
				_polygon = new FPoint[value.Length];
				int m = 0;
				for (int k = 0; k < value.Length; k++)
				{
					if (value[k] != null)
						_polygon[m++] = new FPoint(value[k].X, value[k].Y);
				}
				// Trims the slots reserved for dropped nulls. For example, five inputs with two
				// nulls leave m at 3 and the array is cut to length 3.
				Array.Resize(ref _polygon, m);
			}
		}
		/// <summary>
		/// The getter maps each vertex through FPoint.Point. The setter widens each int coordinate
		/// to double; Point is a struct, so there are no nulls to skip.
		/// </summary>
		public Point[] Points
		{
			get
			{
				if (_polygon != null)
				{
					Point[] points;
					points = new Point[_polygon.Length];
					for (int i = 0; i < points.Length; i++)
						points[i] = _polygon[i].Point;
					return points;
				}
				return null;
			}
			set
			{
				_polygon = new FPoint[value.Length];
				int k = 0;
				for (int l = 0; l < value.Length; l++)
				{
					_polygon[k++] = new FPoint((double)value[l].X, (double)value[l].Y);
				}
			}
		}
		/// <summary>
		/// Side 0 joins the last vertex back to the first to close the ring, and side i joins
		/// vertex i-1 to vertex i. Vertices A, B, C give sides C-A, A-B, B-C. Two vertices give the
		/// same segment twice, in opposite directions.
		/// </summary>
		public Line[] Sides
		{
			get
			{
				if (_polygon != null && _polygon.Length > 1)
				{
					Line[] sides = new Line[_polygon.Length];
					sides[0] = new Line(_polygon[_polygon.Length - 1], _polygon[0]);
					for (int i = 1; i < _polygon.Length; i++)
					{
						sides[i] = new Line(_polygon[i - 1], _polygon[i]);
					}
					return sides;
				}
				return null;
			}
		}
		/// <summary>
		/// The bounding-box rejection comes first because it is cheap and guarantees that the rays
		/// built below start inside the box.
		/// </summary>
		public bool Contains(FPoint pt)
		{
			if (pt.X < Left || pt.X > Right || pt.Y > Top || pt.Y < Bottom)
				return false;

			// Fewer than three sides cannot enclose an area, so such a polygon contains no point.
			if (NumSides < 3)
				return false;

			int i;
			// A point lying on any side counts as inside, so the boundary is inclusive.
			for (i = 0; i < NumSides; i++)
			{
				if (Sides[i].Contains(pt))
					return true;
			}
			int intersections, endpts;
			intersections = endpts = 0;
			FPoint intersection = new FPoint(0, 0);
			// The ray runs horizontally from pt to 3 units past Right, so its far end is always
			// outside the polygon.
			Line line = new Line(pt, new FPoint(Right + 3, pt.Y));
			bool collinear = false;
			// Slope and intercept are compared with exact double equality to spot a side lying
			// along the ray. Such a side would give a run of hits rather than a single crossing.
			for (int k = 0; k < NumSides; k++)
			{
				Line checkline = Sides[k];
				if (checkline.Slope == line.Slope && checkline.Y_Intercept == line.Y_Intercept)
				{
					collinear = true;
					break;
				}
			}
			// When a side lies along the horizontal ray, this branch replaces the ray with sloped
			// lines from pt. The final value of collinear decides whether the crossing count below
			// runs; if it ends false, the method returns false.
			if (collinear)
			{
				collinear = false;
				double slp = -1.0;
				while (slp < 1.0)
				{
					FPoint p = new FPoint(pt.X, pt.Y);
					slp += .1f;
					double b = (slp * (double)p.X + (double)p.Y);
					double x = Right + 1;
					double y = (slp * x + b);
					line = new Line(p, new FPoint(x, y));
					collinear = true;
					for (int k = 0; k < NumSides && !collinear; k++)
					{
						Line checkline = Sides[k];
						if (checkline.Slope == line.Slope && checkline.Y_Intercept == line.Y_Intercept)
							collinear = false;
					}
					if (collinear)
						break;
				}
				if (!collinear)
				{
					collinear = true;
					slp = -10.0;
					while (slp < 1.0)
					{
						FPoint p = new FPoint(pt.X, pt.Y);
						slp += 1;
						double b = (slp * (double)p.X + (double)p.Y);
						double y = Top + 1;
						double x = (y - b) / slp;
						line = new Line(p, new FPoint(x, y));
						collinear = true;
						for (int k = 0; k < NumSides && !collinear; k++)
						{
							Line checkline = Sides[k];
							if (checkline.Slope == line.Slope && checkline.Y_Intercept == line.Y_Intercept)
								collinear = false;
						}
						break;
					}
				}
				if (!collinear)
				{
					collinear = false;
					slp = 10;
					while (slp > 1)
					{
						FPoint p = new FPoint(pt.X, pt.Y);
						slp -= 1;
						double b = (slp * p.X + p.Y);
						double y = Top + 1;
						double x = y - b / slp;
						line = new Line(p, new FPoint(x, y));
						collinear = false;
						for (int k = 0; k < NumSides && !collinear; k++)
						{
							Line checkline = Sides[k];
							if (checkline.Slope == line.Slope && checkline.Y_Intercept == line.Y_Intercept)
								collinear = true;
						}
						if (!collinear)
							break;
					}
				}
			}
			else
			{
				// No side overlaps the horizontal ray, so it is used as is and the count goes
				// ahead.
				collinear = true;
			}
			if (collinear)
			{
				for (int k = 0; k < NumSides; k++)
				{
					Line side = Sides[k];
					if (side.Intersection(line, ref intersection, true))
					{
						// A crossing exactly at pt puts the point on the boundary, which counts as
						// inside.
						if (pt.X == intersection.X && pt.Y == intersection.Y)
							return true;
						intersections++;
						// A ray passing through a vertex hits both sides that meet there, and each
						// of those hits is an endpoint. Such a vertex therefore adds 2 to
						// intersections and 2 to endpts.
						if (side.PointA.X == intersection.X &&
							side.PointA.Y == intersection.Y)
							endpts++;
						if (side.PointB.X == intersection.X &&
							side.PointB.Y == intersection.Y)
							endpts++;
					}
				}
				// Subtracting endpts / 2 counts each vertex hit once. For a point whose ray leaves
				// through one vertex: intersections is 2 and endpts is 2, so 2 - 1 = 1, which is
				// odd, and the point is inside.
				if ((intersections - endpts / 2) % 2 == 1)
					return true;
			}
			return false;
		}
		public bool Contains(int x, int y)
		{
			// Wraps the integer coordinates in an FPoint and defers to the point test.
			return Contains(new FPoint(x, y));
		}
		/// <summary>
		/// Both endpoints must be inside or on the boundary. After that, any crossing with a side
		/// that is not at a side endpoint or a segment endpoint means the segment passes out of the
		/// polygon, so the result is false.
		/// </summary>
		public bool Contains(Line line)
		{
			if (Contains(line.PointA) && Contains(line.PointB))
			{
				FPoint intersection = new FPoint(0, 0);
				for (int i = 0; i < NumSides; i++)
				{
					Line side = Sides[i];
					if (side.Intersection(line, ref intersection, true))
					{
						if (side.PointA.X == intersection.X && side.PointA.Y == intersection.Y)
							continue;
						if (side.PointB.X == intersection.X && side.PointB.Y == intersection.Y)
							continue;
						if (line.PointA.X == intersection.X && line.PointA.Y == intersection.Y)
							continue;
						if (line.PointB.X == intersection.X && line.PointB.Y == intersection.Y)
							continue;
						return false;
					}
				}
				return true;
			}
			return false;
		}
		public bool Contains(Rectangle rect)
		{
			// The four lines are, in order, the left, top, bottom and right edges of the
			// rectangle, whatever their variable names suggest. All four must pass Contains(Line)
			// for the rectangle to count as contained.
			double x = (double)rect.X;
			double y = (double)rect.Y;
			Line UpperLeft_LowerRight = new Line(new FPoint(x, y), new FPoint(x, y + rect.Height));
			Line UpperLeft_UpperRight = new Line(new FPoint(x, y), new FPoint(x + rect.Width, y));
			Line LowerLeft_LowerRight = new Line(new FPoint(x, y + rect.Height), new FPoint(x + rect.Width, y + rect.Height));
			Line LowerLeft_UpperRight = new Line(new FPoint(x + rect.Width, y), new FPoint(x + rect.Width, y + rect.Height));
			if (Contains(UpperLeft_LowerRight) && Contains(UpperLeft_UpperRight) &&
				Contains(LowerLeft_LowerRight) && Contains(LowerLeft_UpperRight))
				return true;

			return false;
		}
		public bool Contains(FPoint[] poly)
		{
			// Null or fewer than three points gives false. Otherwise only the listed points are
			// tested, each with the point test.
			if (poly == null || poly.Length < 3)
				return false;

			for (int i = 0; i < poly.Length; i++)
			{
				if (!Contains(poly[i]))
					return false;
			}
			return true;
		}
		public bool Contains(Polygon poly)
		{
			// Either polygon having fewer than two sides gives false. Otherwise every side of poly
			// must pass Contains(Line).
			if (NumSides < 2 || poly.NumSides < 2)
				return false;

			for (int i = 0; i < poly.NumSides; i++)
			{
				if (!Contains(poly.Sides[i]))
					return false;
			}
			return true;
		}
		public bool IntersectsWith(Polygon poly)
		{
			// Returns true on the first pair of sides for which Line.IntersectsWith is true. Both
			// polygons need at least two vertices, since Sides is null otherwise.
			for (int i = 0; i < Sides.Length; i++)
			{
				for (int j = 0; j < poly.Sides.Length; j++)
				{
					if (Sides[i].IntersectsWith(poly.Sides[j]))
						return true;
				}
			}
			return false;
		}
		public bool Intersects(Line line)
		{
			// Returns true as soon as Line.Intersection reports a hit with any side.
			FPoint intersection = new FPoint(0, 0);
			for (int i = 0; i < Sides.Length; i++)
			{
				if (Sides[i].Intersection(line, ref intersection, true))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Collects each distinct point where line meets a side, using exact X/Y equality. A line
		/// through a vertex hits the two sides that meet there at the same point, and that point is
		/// kept once. The intersections argument is only replaced when the count is above 0.
		/// </summary>
		public int Intersection(Line line, ref FPoint[] intersections)
		{
			FPoint pt = new FPoint(0, 0);
			ArrayList ptlist = new ArrayList();
			int ptcount = 0;
			for (int i = 0; i < Sides.Length; i++)
			{
				if (Sides[i].Intersection(line, ref pt, true))
				{
					bool valid = true;
					for (int k = 0; k < ptlist.Count; k++)
					{
						FPoint ptCmp = (FPoint)ptlist[k];
						if (ptCmp.X == pt.X && ptCmp.Y == pt.Y)
							valid = false;
					}
					if (valid)
					{
						ptlist.Add(pt);
						ptcount++;
					}
				}
			}
			if (ptcount > 0)
			{
				intersections = new FPoint[ptlist.Count];
				for (int i = 0; i < ptlist.Count; i++)
					intersections[i] = (FPoint)ptlist[i];
			}
			return ptcount;
		}
		/// <summary>
		/// Same as Intersection(Line, ref), but also drops hits equal to either endpoint of line. A
		/// segment that only touches the polygon at its own ends therefore reports 0.
		/// </summary>
		public int IntersectionsNoEndpoints(Line line, ref FPoint[] intersections)
		{
			FPoint pt = new FPoint(0, 0);
			ArrayList ptlist = new ArrayList();
			int ptcount = 0;
			for (int i = 0; i < Sides.Length; i++)
			{
				if (Sides[i].Intersection(line, ref pt, true))
				{
					bool valid = true;
					for (int k = 0; k < ptlist.Count; k++)
					{
						FPoint ptCmp = (FPoint)ptlist[k];
						if (ptCmp.X == pt.X && ptCmp.Y == pt.Y)
							valid = false;
					}
					if (pt.X == line.PointA.X && pt.Y == line.PointA.Y)
						valid = false;
					if (pt.X == line.PointB.X && pt.Y == line.PointB.Y)
						valid = false;
					if (valid)
					{
						ptlist.Add(pt);
						ptcount++;
					}
				}
			}
			if (ptcount > 0)
			{
				intersections = new FPoint[ptlist.Count];
				for (int i = 0; i < ptlist.Count; i++)
					intersections[i] = (FPoint)ptlist[i];
			}
			return ptcount;
		}
		/// <summary>
		/// Returns a list of FPoint[] vertex arrays, one for each overlap region that could be
		/// chained. It returns null when the shapes do not cross or when too few overlapping
		/// segments were found.
		/// </summary>
		public ArrayList Intersection(Polygon poly)
		{
			if (Contains(poly))
			{
				ArrayList al = new ArrayList();
				al.Add(poly.FPoints);
				return al;
			}
			// The containment test here checks only this polygon's vertices. The list receives the
			// _polygon array itself, so changes a caller makes to it change this polygon.
			if (poly.Contains(_polygon))
			{
				ArrayList al = new ArrayList();
				al.Add(_polygon);
				return al;
			}
			if (IsEquivalent(poly))
			{
				ArrayList al = new ArrayList();
				al.Add(_polygon);
				return al;
			}
			if (IntersectsWith(poly))
			{
				ArrayList intersections = new ArrayList();
				// For each side of this polygon, finds where poly's boundary crosses it, excluding
				// the side's own endpoints. The pieces of the side that lie inside poly are then
				// kept as segments.
				for (int i = 0; i < Sides.Length; i++)
				{
					FPoint[] pts = null;
					int num = poly.IntersectionsNoEndpoints(Sides[i], ref pts);
					// A lone hit at a vertex of poly that is not also a vertex of this polygon is
					// treated as a touch and ignored.
					if (num == 1)
					{
						FPoint p = pts[0];
						if (poly.IsVertex(p) && !IsVertex(p))
							num = 0;
					}
					if (num > 0 && pts != null)
					{
						// From an inside start point, a piece to each crossing is kept only if no
						// other crossing lies strictly within it and its midpoint is inside poly.
						// This keeps just the stretch before the side first leaves poly.
						if (poly.Contains(Sides[i].PointA))
						{
							FPoint s = Sides[i].PointA;
							for (int m = 0; m < pts.Length; m++)
							{
								Line l = new Line(s, pts[m]);
								bool valid = true;
								for (int k = 0; k < pts.Length; k++)
								{
									if (m == k)
										continue;
									if (l.Contains(pts[k]) &&
										!(l.PointA.X == pts[k].X &&
										l.PointA.Y == pts[k].Y) &&
										!(l.PointB.X == pts[k].X &&
										l.PointB.Y == pts[k].Y))
									{
										valid = false;
										break;
									}
								}
								if (valid && poly.Contains(l.Midpoint))
								{
									// Pieces whose two ends give the same Point would be
									// zero-length in integer form and are skipped.
									if (l.PointA.Point.X == l.PointB.Point.X)
									{
										if (l.PointA.Point.Y == l.PointB.Point.Y)
											continue;
									}
									intersections.Add(l);
								}
							}
						}
						else if (poly.Contains(Sides[i].PointB))
						{
							FPoint s = Sides[i].PointB;
							for (int m = 0; m < pts.Length; m++)
							{
								Line l = new Line(s, pts[m]);
								bool valid = true;
								for (int k = 0; k < pts.Length; k++)
								{
									if (m == k)
										continue;
									if (l.Contains(pts[k]))
									{
										valid = false;
										break;
									}
								}
								if (valid && poly.Contains(l.Midpoint))
								{
									if (l.PointA.Point.X == l.PointB.Point.X)
									{
										if (l.PointA.Point.Y == l.PointB.Point.Y)
											continue;
									}
									intersections.Add(l);
								}
							}
						}
						// Pieces running between two crossings are kept under the same rules: no
						// other crossing strictly inside the piece, and a midpoint inside poly.
						for (int m = 0; m < pts.Length - 1; m++)
						{
							for (int k = 0; k < pts.Length; k++)
							{
								if (m != k)
								{
									Line l = new Line(pts[m], pts[k]);
									bool valid = true;
									for (int n = 0; n < pts.Length; n++)
									{
										if (m == n)
											continue;
										if (l.Contains(pts[n]))
										{
											if (l.PointA.X == pts[n].X && l.PointA.Y == pts[n].Y)
												continue;
											if (l.PointB.X == pts[n].X && l.PointB.Y == pts[n].Y)
												continue;
											valid = false;
											break;
										}
									}
									if (valid && poly.Contains(l.Midpoint))
									{
										if (l.PointA.Point.X == l.PointB.Point.X)
										{
											if (l.PointA.Point.Y == l.PointB.Point.Y)
												continue;
										}
										intersections.Add(l);
									}
								}
							}
						}
					}
					else if (poly.Contains(Sides[i]) && poly.Contains(Sides[i].Midpoint))
						intersections.Add(Sides[i]);
				}
				// Repeats the clipping with the roles swapped, so sides of poly that lie inside
				// this polygon are collected as well.
				for (int i = 0; i < poly.Sides.Length; i++)
				{
					FPoint[] pts = null;
					int num = IntersectionsNoEndpoints(poly.Sides[i], ref pts);
					if (num == 1)
					{
						FPoint p = pts[0];
						if (IsVertex(p) && !poly.IsVertex(p))
							num = 0;
					}
					if (num > 0 && pts != null)
					{
						if (Contains(poly.Sides[i].PointA))
						{
							FPoint s = poly.Sides[i].PointA;
							for (int m = 0; m < pts.Length; m++)
							{
								Line l = new Line(s, pts[m]);
								bool valid = true;
								for (int k = 0; k < pts.Length; k++)
								{
									if (m == k)
										continue;
									if (l.Contains(pts[k]))
									{
										valid = false;
										break;
									}
								}
								if (valid && Contains(l.Midpoint))
								{
									intersections.Add(l);
								}
							}
						}
						else if (Contains(poly.Sides[i].PointB))
						{
							FPoint s = poly.Sides[i].PointB;
							for (int m = 0; m < pts.Length; m++)
							{
								Line l = new Line(s, pts[m]);
								bool valid = true;
								for (int k = 0; k < pts.Length; k++)
								{
									if (m == k)
										continue;
									if (l.Contains(pts[k]))
									{
										valid = false;
										break;
									}
								}
								if (valid && Contains(l.Midpoint))
								{
									intersections.Add(l);
								}
							}
						}
						for (int m = 0; m < pts.Length - 1; m++)
						{
							for (int k = 0; k < pts.Length; k++)
							{
								if (m != k)
								{
									Line l = new Line(pts[m], pts[k]);
									bool valid = true;
									for (int n = 0; n < pts.Length; n++)
									{
										if (m == n)
											continue;
										if (l.Contains(pts[n]))
										{
											if (l.PointA.X == pts[n].X && l.PointA.Y == pts[n].Y)
												continue;
											if (l.PointB.X == pts[n].X && l.PointB.Y == pts[n].Y)
												continue;
											valid = false;
											break;
										}
									}
									if (valid && Contains(l.Midpoint))
									{
										intersections.Add(l);
									}
								}
							}
						}
					}
					else if (Contains(poly.Sides[i]) && Contains(poly.Sides[i].Midpoint))
						intersections.Add(poly.Sides[i]);
				}
				// Fewer than three segments cannot close a shape.
				if (intersections.Count > 2)
				{
					ArrayList polies = new ArrayList();
					ArrayList polypts = new ArrayList();
					int maxfailed = 0;
					bool polyadded = false;
					// Chains segments into rings. Each pass attaches one segment that shares an
					// endpoint with the chain's last or first point and extends that end.
					// maxfailed counts passes without progress. On the third such pass, a chain of
					// more than two points is emitted and a new chain begins. The loop stops when
					// no segments remain or when maxfailed passes 3.
					while (maxfailed <= 3 && intersections.Count > 0)
					{
						if (polypts.Count == 0)
						{
							polypts.Add(((Line)intersections[0]).PointA);
							polypts.Add(((Line)intersections[0]).PointB);
							intersections.RemoveAt(0);
						}
						for (int i = 0; i < intersections.Count; i++)
						{
							FPoint a = ((Line)intersections[i]).PointA;
							FPoint b = ((Line)intersections[i]).PointB;
							FPoint last = (FPoint)polypts[polypts.Count - 1];
							FPoint first = (FPoint)polypts[0];
							if (a.X == last.X && a.Y == last.Y)
							{
								if (polypts.IndexOf(b) < 0)
								{
									bool unique = true;
									for (int j = 0; j < polypts.Count; j++)
									{
										if (b.X == ((FPoint)polypts[j]).X && b.Y == ((FPoint)polypts[j]).Y)
										{
											unique = false;
											break;
										}
									}
									if (unique)
										polypts.Add(b);
									intersections.RemoveAt(i);
									polyadded = true;
									break;
								}
							}
							else if (b.X == last.X && b.Y == last.Y)
							{
								if (polypts.IndexOf(a) < 0)
								{
									bool unique = true;
									for (int j = 0; j < polypts.Count; j++)
									{
										if (a.X == ((FPoint)polypts[j]).X && a.Y == ((FPoint)polypts[j]).Y)
										{
											unique = false;
											break;
										}
									}
									if (unique)
										polypts.Add(a);
									intersections.RemoveAt(i);
									polyadded = true;
									break;
								}
							}
							else if (a.X == first.X && a.Y == first.Y)
							{
								if (polypts.IndexOf(b) < 0)
								{
									bool unique = true;
									for (int j = 0; j < polypts.Count; j++)
									{
										if (b.X == ((FPoint)polypts[j]).X && b.Y == ((FPoint)polypts[j]).Y)
										{
											unique = false;
											break;
										}
									}
									if (unique)
										polypts.Insert(0, b);
									intersections.RemoveAt(i);
									polyadded = true;
									break;
								}
							}
							else if (b.X == first.X && b.Y == first.Y)
							{
								if (polypts.IndexOf(a) < 0)
								{
									bool unique = true;
									for (int j = 0; j < polypts.Count; j++)
									{
										if (a.X == ((FPoint)polypts[j]).X && a.Y == ((FPoint)polypts[j]).Y)
										{
											unique = false;
											break;
										}
									}
									if (unique)
										polypts.Insert(0, a);
									intersections.RemoveAt(i);
									polyadded = true;
									break;
								}
							}
						}
						// Progress resets the failure count. When the last segment has just been
						// used, Count is 0, so control falls into the emit branch and the final
						// chain is still saved.
						if (polyadded && intersections.Count > 0)
						{
							maxfailed = 0;
							polyadded = false;
							continue;
						}
						else if (maxfailed >= 3 || intersections.Count == 0)
						{
							maxfailed++;
							if (polypts.Count > 2)
							{
								FPoint[] newpts = new FPoint[polypts.Count];
								for (int k = 0; k < newpts.Length; k++)
									newpts[k] = (FPoint)polypts[k];
								polies.Add(newpts);
								maxfailed = 0;
								polypts.Clear();
							}
						}
						else
						{
							maxfailed++;
							continue;
						}
					}
					return polies;
				}
			}
			return null;
		}
		public ArrayList Intersection(Rectangle rect)
		{
			// A rectangle with zero width and zero height yields an empty list rather than null.
			if (rect.Width == 0 && rect.Height == 0)
				return new ArrayList();
			// The corners run from (X, Y) along the top edge, then down and back, so the four
			// sides of p follow the rectangle's outline.
			FPoint[] rectpoly = new FPoint[4];
			rectpoly[0] = new FPoint(rect.X, rect.Y);
			rectpoly[1] = new FPoint(rect.X + rect.Width, rect.Y);
			rectpoly[2] = new FPoint(rect.X + rect.Width, rect.Y + rect.Height);
			rectpoly[3] = new FPoint(rect.X, rect.Y + rect.Height);
			Polygon p = new Polygon(rectpoly);
			return Intersection(p);
		}
		/// <summary>
		/// Builds a single Polygon for the overlap. The one-point starting polygon, with NumSides
		/// 0, is what is returned when the shapes do not cross.
		/// </summary>
		public Polygon IntersectionMX(Polygon poly)
		{
			Polygon newpoly = new Polygon(new FPoint[1] { new FPoint() });
			if (IntersectsWith(poly))
			{
				ArrayList lines = new ArrayList();
				int numlines = 0;
				for (int i = 0; i < poly.Sides.Length; i++)
				{
					Line l = poly.Sides[i];
					// A side of poly whose two ends are both inside or vertices of this polygon is
					// kept whole and counted in numlines.
					if ((Contains(l.PointA) || IsVertex(l.PointA)) && (Contains(l.PointB) || IsVertex(l.PointB)))
					{
						lines.Add(l);
						numlines++;
						continue;
					}
					FPoint[] intersections = new FPoint[0];
					int numpts = this.Intersection(l, ref intersections);
					ArrayList pts = new ArrayList();
					if (numpts > 0)
					{
						pts.Add(intersections[0]);
						for (int j = 1; j < intersections.Length; j++)
						{
							bool addpt = true;
							for (int k = 0; k < pts.Count; k++)
							{
								// Hits within 1 unit in both X and Y are merged, so (10, 10) and
								// (10.6, 9.5) count as one point.
								if (Math.Abs(intersections[j].X - ((FPoint)pts[k]).X) <= 1 &&
									Math.Abs(intersections[j].Y - ((FPoint)pts[k]).Y) <= 1)
								{
									addpt = false;
									break;
								}
							}
							if (addpt)
								pts.Add(intersections[j]);
						}
					}
					// Two hits give the chord between them. A single hit gives the piece from
					// whichever end is inside to that hit, unless the hit is one of this polygon's
					// vertices.
					if (pts.Count == 2)
					{
						lines.Add(new Line((FPoint)pts[0], (FPoint)pts[1]));
					}
					else if (pts.Count == 1)
					{
						if (Contains(l.PointA) || IsVertex(l.PointA))
						{
							if (!IsVertex((FPoint)pts[0]))
								lines.Add(new Line(l.PointA, (FPoint)pts[0]));
						}
						else if (Contains(l.PointB) || IsVertex(l.PointB))
						{
							if (!IsVertex((FPoint)pts[0]))
								lines.Add(new Line((FPoint)pts[0], l.PointB));
						}
					}
				}
				// Every side of poly lay inside, so the same poly instance is returned.
				if (numlines == poly.Sides.Length)
					return poly;

				numlines = 0;
				for (int i = 0; i < Sides.Length; i++)
				{
					Line l = Sides[i];
					if ((poly.Contains(l.PointA) || poly.IsVertex(l.PointA)) && (poly.Contains(l.PointB) || poly.IsVertex(l.PointB)))
					{
						lines.Add(l);
						numlines++;
						continue;
					}
					FPoint[] intersections = new FPoint[0];
					int numpts = poly.Intersection(l, ref intersections);
					ArrayList pts = new ArrayList();
					if (numpts > 0)
					{
						pts.Add(intersections[0]);
						for (int j = 1; j < intersections.Length; j++)
						{
							bool addpt = true;
							for (int k = 0; k < pts.Count; k++)
							{
								if (Math.Abs(intersections[j].X - ((FPoint)pts[k]).X) <= 1 &&
									Math.Abs(intersections[j].Y - ((FPoint)pts[k]).Y) <= 1)
								{
									addpt = false;
									break;
								}
							}
							if (addpt)
								pts.Add(intersections[j]);
						}
					}
					if (pts.Count == 2)
					{
						lines.Add(new Line((FPoint)pts[0], (FPoint)pts[1]));
					}
					else if (pts.Count == 1)
					{
						if (poly.Contains(l.PointA) || poly.IsVertex(l.PointA))
						{
							if (!poly.IsVertex((FPoint)pts[0]))
								lines.Add(new Line(l.PointA, (FPoint)pts[0]));
						}
						else if (poly.Contains(l.PointB) || poly.IsVertex(l.PointB))
						{
							if (!poly.IsVertex((FPoint)pts[0]))
								lines.Add(new Line((FPoint)pts[0], l.PointB));
						}
					}
				}
				// Every side of this polygon lay inside poly, so a new polygon built from copies
				// of these vertices is returned.
				if (numlines == Sides.Length)
					return new Polygon(FPoints);

				ArrayList listofpts = new ArrayList();
				if (lines.Count > 0)
				{
					listofpts.Add((Line)lines[0]);
					lines.RemoveAt(0);
				}
				// Inserts each segment after a segment whose end is its start, or before a segment
				// whose start is its end. Setting i to -1 rescans the remaining segments after
				// every insertion. Segments that never match are left out of the result.
				for (int i = 0; i < lines.Count; i++)
				{
					Line newl = (Line)lines[i];
					for (int j = 0; j < listofpts.Count; j++)
					{
						Line thel = (Line)listofpts[j];
						if (newl.PointA.X == thel.PointB.X && newl.PointA.Y == thel.PointB.Y)
						{
							listofpts.Insert(j + 1, newl);
							lines.RemoveAt(i);
							i = -1;
							break;
						}
						else if (newl.PointB.X == thel.PointA.X && newl.PointB.Y == thel.PointA.Y)
						{
							listofpts.Insert(j, newl);
							lines.RemoveAt(i);
							i = -1;
							break;
						}
					}
				}
				// Each segment adds both of its endpoints, so shared corners appear twice in a
				// row: A-B then B-C gives A, B, B, C.
				FPoint[] newpts = new FPoint[listofpts.Count * 2];
				int ntpts = 0;
				for (int k = 0; k < listofpts.Count; k++)
				{
					newpts[ntpts++] = ((Line)listofpts[k]).PointA;
					newpts[ntpts++] = ((Line)listofpts[k]).PointB;
				}
				newpoly = new Polygon(newpts);
			}
			return newpoly;
		}
		/// <summary>
		/// Matches exact X and Y against the stored vertices.
		/// </summary>
		public bool IsVertex(FPoint pt)
		{
			for (int k = 0; k < _polygon.Length; k++)
			{
				if (pt.X == _polygon[k].X && pt.Y == _polygon[k].Y)
					return true;
			}
			return false;
		}
		/// <summary>
		/// Requires the same side count, then checks that each vertex of this polygon, compared
		/// through its integer Point, appears among poly's Points. Both Points arrays are rebuilt
		/// on every access inside the loop.
		/// </summary>
		public bool IsEquivalent(Polygon poly)
		{
			if (poly.NumSides != NumSides)
				return false;
			for (int i = 0; i < _polygon.Length; i++)
			{
				bool found = false;
				for (int j = 0; j < _polygon.Length; j++)
				{
					if (this.Points[i].X == poly.Points[j].X && this.Points[i].Y == poly.Points[j].Y)
						found = true;
				}
				if (!found)
					return false;
			}
			return true;
		}
		/// <summary>
		/// Vertex store. It is null until a non-empty array is given. The constructor and the
		/// FPoints setter skip nulls, and the Points setter builds every entry, so it holds no null
		/// entries.
		/// </summary>
		private FPoint[] _polygon;
	}
}
