/*
 * Shows a pop-up list of data choices, lets the user pick one with the left mouse button, and
 * reports the chosen row index through DataSelectorChanged. SetupMenu fills _menuStrings and sizes
 * the box from the sensor edition, the unit setting and the full/short flag. Every other member
 * relies on that array and on one row layout: row i starts at y = 17 + 16·i and is 14 units tall.
 * OnPaint draws the whole list into the inherited _bitmap, while SelectMenuItem repaints only the
 * two changed rows during a press or drag. A press starts tracking, moves follow the pointer, and
 * only the release commits the row to _curWindow and raises the event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using LorvoRa;

using WxCommunication;

using QUATEVOLanguage;
using QUATEVOProtocol;

namespace QUATEVOJobs
{
	public class DataSelectorMenu : BaseDlgBox
	{
		/// <summary>
		/// The window argument is the row index in _menuStrings, not a fixed data kind: the same
		/// choice sits at different indexes by edition and list length, e.g. Discovery Range is row
		/// 5 in the Extended full list and row 4 in the Extended short list.
		/// </summary>
		public delegate void DataSelectorMenuEvent (object sender, int window);
		public event DataSelectorMenuEvent DataSelectorChanged;

		/// <summary>
		/// Row highlighted before the latest press or move step; SelectMenuItem clears its
		/// highlight.
		/// </summary>
		private int _prevWindow;
		/// <summary>
		/// Row highlighted under the pointer during a drag; it becomes the selection only on
		/// release.
		/// </summary>
		private int _newWindow;
		/// <summary>
		/// Committed selection, drawn highlighted by OnPaint and passed to DataSelectorChanged.
		/// </summary>
		private int _curWindow;
		/// <summary>
		/// True from a left press on a valid row until the next release; only then does OnMouseMove
		/// track the pointer.
		/// </summary>
		private bool _mouseDown;
		private string[] _menuStrings;
		private bool _fullMenu;  // determines if the full list or the short list is shown

		public DataSelectorMenu (int curWnd, bool fullMenu)
		{
			// The flag must be set before SetupMenu, which reads it to choose the list and size.
			_fullMenu = fullMenu;
			SetupMenu ();

			_prevWindow = _newWindow = _curWindow = curWnd;
			_mouseDown = false;
		}

		public int CurrentWindow 
		{
			get { return _curWindow; }
			// Only stores the index; nothing here redraws, so the highlight changes on the next
			// paint.
			set { _curWindow = value; }
		}

		public bool FullMenu
		{
			get { return _fullMenu; }
			set
			{
				// Rebuilds the list, and with it the width and height, only when the flag actually
				// changes.
				if (value != _fullMenu)
				{
					_fullMenu = value;
					SetupMenu ();
				}
			}
		}

		private void SetupMenu ()
		{
			// Four lists: the Extended edition adds Discovery Range, and in the full list also
			// Priority Level; the full list adds Qualified Count and Tri-view. Every list starts
			// with Range, Speed, ETA, ID and ends with (blank) and (disabled).
			if ((QUATEVODriver._sensorEdition == "Extended"))
			{
				if (_fullMenu)
				{
					_menuStrings = new string [10];
					_menuStrings[0] = QUATEVOStrings.STR("Range (ft)");
					_menuStrings[1] = QUATEVOStrings.STR("Speed (mph)");
					// Metric units overwrite the first two labels after the imperial ones are set,
					// so rows 0 and 1 hold the same choices in both unit systems.
					if (QUATEVODriver.MetricUnits)
					{
						_menuStrings[0] = QUATEVOStrings.STR(QUATEVOStrings.STR("Range (m)"));
						_menuStrings[1] = QUATEVOStrings.STR("Speed (kph)");
					}
					_menuStrings[2] = QUATEVOStrings.STR("ETA (s)");
					_menuStrings[3] = QUATEVOStrings.STR("ID");
					_menuStrings[4] = QUATEVOStrings.STR("Qualified Count");
					_menuStrings[5] = QUATEVOStrings.STR("Discovery Range");
					_menuStrings[6] = QUATEVOStrings.STR("Priority Level");
					_menuStrings[7] = QUATEVOStrings.STR("Tri-view");
					_menuStrings[8] = QUATEVOStrings.STR("(blank)");
					_menuStrings[9] = QUATEVOStrings.STR("(disabled)");
					
					// Sizes are in the same unscaled units as the drawing coordinates and go
					// through MultiAdjust like the hit-test limits in GetMenuItem.
					Width = BaseGlobals.MultiAdjust (132, true, true);
					Height = BaseGlobals.MultiAdjust (194, true, true);
				}
				else
				{
					_menuStrings = new string [8];
					_menuStrings[0] = QUATEVOStrings.STR("Range (ft)");
					_menuStrings[1] = QUATEVOStrings.STR("Speed (mph)");
					if (QUATEVODriver.MetricUnits)
					{
						_menuStrings[0] = QUATEVOStrings.STR("Range (m)");
						_menuStrings[1] = QUATEVOStrings.STR("Speed (kph)");
					}
					_menuStrings[2] = QUATEVOStrings.STR("ETA (s)");
					_menuStrings[3] = QUATEVOStrings.STR("ID");
					_menuStrings[4] = QUATEVOStrings.STR("Discovery Range");
					_menuStrings[5] = QUATEVOStrings.STR("(blank)");
					_menuStrings[6] = QUATEVOStrings.STR("(disabled)");
					
					Width = BaseGlobals.MultiAdjust (116, true, true);
					Height = BaseGlobals.MultiAdjust (150, true, true);
				}
			}
			else
			{
				if (_fullMenu)
				{
					_menuStrings = new string [10];
					_menuStrings[0] = QUATEVOStrings.STR("Range (ft)");
					_menuStrings[1] = QUATEVOStrings.STR("Speed (mph)");
					if (QUATEVODriver.MetricUnits)
					{
						_menuStrings[0] = QUATEVOStrings.STR(QUATEVOStrings.STR("Range (m)"));
						_menuStrings[1] = QUATEVOStrings.STR("Speed (kph)");
					}
					_menuStrings[2] = QUATEVOStrings.STR("ETA (s)");
					_menuStrings[3] = QUATEVOStrings.STR("ID");
					_menuStrings[4] = QUATEVOStrings.STR("Qualified Count");
					_menuStrings[5] = QUATEVOStrings.STR("Tri-view");
					_menuStrings[6] = QUATEVOStrings.STR("(blank)");
					_menuStrings[7] = QUATEVOStrings.STR("(disabled)");
					
					Width = BaseGlobals.MultiAdjust (132, true, true);
					Height = BaseGlobals.MultiAdjust (158, true, true);
				}
				else
				{
					_menuStrings = new string [8];
					_menuStrings[0] = QUATEVOStrings.STR("Range (ft)");
					_menuStrings[1] = QUATEVOStrings.STR("Speed (mph)");
					if (QUATEVODriver.MetricUnits)
					{
						_menuStrings[0] = QUATEVOStrings.STR("Range (m)");
						_menuStrings[1] = QUATEVOStrings.STR("Speed (kph)");
					}
					_menuStrings[2] = QUATEVOStrings.STR("ETA (s)");
					_menuStrings[3] = QUATEVOStrings.STR("ID");
					_menuStrings[4] = QUATEVOStrings.STR("(blank)");
					_menuStrings[5] = QUATEVOStrings.STR("(disabled)");
					
					Width = BaseGlobals.MultiAdjust (116, true, true);
					Height = BaseGlobals.MultiAdjust (126, true, true);
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Draws into the inherited off-screen _bitmap; base.OnPaint runs only after the whole
			// list is drawn.
			Graphics g = Graphics.FromImage (_bitmap);

			Point[] polypoints = new Point [1];
			Font font = new Font ("Tahoma", 8.0f, FontStyle.Bold);
			Color dBlack = Color.Black;
			Color dWhite = Color.White;
			Color highlight = Color.DarkBlue;

			// adjust for zoom (must use unzoomed width)
			int adjWidth = (int)(Width / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));

			int i;
			// Every label is first drawn in black at x 21, y 17 + 16·i; the selected row is then
			// overdrawn in white on its bar.
			for (i = 0; i < _menuStrings.Length; i++)
			{
				BaseGlobals.DrawString (g, _menuStrings[i], font, dBlack, 21, 17 + (i * 16), false);
			}

			// Picks the tick-shaped marker for the selected row: each set is the row-0 shape moved
			// down 16 units per row, e.g. row 2 adds 32 to every y (22 → 54). A selection outside
			// 0–10 keeps the one-point placeholder.
			if (_curWindow == 0)
			{
				polypoints = new Point[] {new Point(9,22), new Point(9,25), new Point(12,28),
										  new Point(18,22), new Point(18,19), new Point(12,25)};
			}
			else if (_curWindow == 1)
			{
				polypoints = new Point[] {new Point(9,38), new Point(9,41), new Point(12,44),
										  new Point(18,38), new Point(18,35), new Point(12,41)};
			}
			else if (_curWindow == 2)
			{
				polypoints = new Point[] {new Point(9,54), new Point(9,57), new Point(12,60),
										  new Point(18,54), new Point(18,51), new Point(12,57)};
			}
			else if (_curWindow == 3)
			{
				polypoints = new Point[] {new Point(9,70), new Point(9,73), new Point(12,76),
										  new Point(18,70), new Point(18,67), new Point(12,73)};
			}
			else if (_curWindow == 4)
			{
				polypoints = new Point[] {new Point(9,86), new Point(9,89), new Point(12,92),
										  new Point(18,86), new Point(18,83), new Point(12,89)};
			}
			else if (_curWindow == 5)
			{
				polypoints = new Point[] {new Point(9,102), new Point(9,105), new Point(12,108),
										  new Point(18,102), new Point(18,99), new Point(12,105)};
			}
			else if (_curWindow == 6)
			{
				polypoints = new Point[] {new Point(9,118), new Point(9,121), new Point(12,124),
										  new Point(18,118), new Point(18,115), new Point(12,121)};
			}
			else if (_curWindow == 7)
			{
				polypoints = new Point[] {new Point(9,134), new Point(9,137), new Point(12,140),
										  new Point(18,134), new Point(18,131), new Point(12,137)};
			}
			else if (_curWindow == 8)
			{
				polypoints = new Point[] {new Point(9,150), new Point(9,153), new Point(12,156),
										  new Point(18,150), new Point(18,147), new Point(12,153)};
			}
			else if (_curWindow == 9)
			{
				polypoints = new Point[] {new Point(9,166), new Point(9,169), new Point(12,172),
										  new Point(18,166), new Point(18,163), new Point(12,169)};
			}
			else if (_curWindow == 10)
			{
				polypoints = new Point[] {new Point(9,182), new Point(9,185), new Point(12,188),
										  new Point(18,182), new Point(18,179), new Point(12,185)};
			}

			// The bar starts at x 6 and is adjWidth − 12 wide, e.g. Width 264 at a zoom·DPI
			// product of 2 gives adjWidth 132 and a 120-unit bar, 6 units in from each side.
			if (_curWindow >= 0 && _curWindow < _menuStrings.Length) // highlight the selected item
			{
				BaseGlobals.FillRectangle(g, highlight, 6, 17 + (_curWindow*16), adjWidth - 12, 14, false);
				BaseGlobals.DrawString (g, _menuStrings[_curWindow], font, dWhite, 21, 17 + (_curWindow * 16), false);
				BaseGlobals.FillPolygon(g, dWhite, polypoints, false);
			}

			base.OnPaint (e);
			g.Dispose();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			if (e.Button == MouseButtons.Left)
			{
				int menuItem = GetMenuItem (e.X, e.Y);

				if (QUATEVODriver._sensorEdition == "Extended")
				{
					if (_fullMenu)
					{
						// Upper limits equal the last index SetupMenu fills for each edition and
						// list (9, 6, 7, 5), so a hit below the last label, or -1 from
						// GetMenuItem, is ignored.
						if (menuItem < 0 || menuItem > 9)
							return;
					}
					else
					{
						if (menuItem < 0 || menuItem > 6)
							return;
					}
				}
				else 
				{
					if (_fullMenu)
					{
						if (menuItem < 0 || menuItem > 7)
							return;
					}
					else
					{
						if (menuItem < 0 || menuItem > 5)
							return;
					}
				}

				// Tracking starts even when the pressed row is already selected, so the user can
				// still drag to another row before releasing.
				_mouseDown = true;
				// The committed row is the starting point, so the first SelectMenuItem call clears
				// its highlight.
				_prevWindow = _curWindow;
				_newWindow = menuItem;

				if (_prevWindow == _newWindow) // if currently selected window was selected again, do nothing
					return;

				SelectMenuItem (_prevWindow, _newWindow);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (_mouseDown)
			{
				int menuItem = GetMenuItem (e.X, e.Y);

				// Same limits as OnMouseDown; a pointer over a gap, outside the side margins or
				// past the last label leaves the last valid row highlighted, and a release commits
				// that row.
				if (QUATEVODriver._sensorEdition == "Extended")
				{
					if (_fullMenu)
					{
						if (menuItem < 0 || menuItem > 9)
							return;
					}
					else
					{
						if (menuItem < 0 || menuItem > 6)
							return;
					}
				}
				else 
				{
					if (_fullMenu)
					{
						if (menuItem < 0 || menuItem > 7)
							return;
					}
					else
					{
						if (menuItem < 0 || menuItem > 5)
							return;
					}
				}

				// The row highlighted on the previous step becomes the one to clear, so moving
				// within one row causes no redraw. Example: current 0, press on row 2 (0→2
				// redrawn), drag to row 3 (2→3 redrawn), release commits 3.
				_prevWindow = _newWindow;
				_newWindow = menuItem;

				if (_prevWindow == _newWindow) // if currently selected window was selected again, do nothing
					return;

				SelectMenuItem (_prevWindow, _newWindow);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{		
			base.OnMouseUp(e);

			// Commits only when the tracked row differs from the committed one, so releasing on
			// the current row, or after dragging back to it, raises no event.
			if (e.Button == MouseButtons.Left && _mouseDown && (_newWindow != _curWindow))
			{
				_curWindow = _newWindow;

				if (DataSelectorChanged != null)
					DataSelectorChanged (this, _curWindow);
			}

			// Reset on every release, whatever the button, so moves are ignored until a new valid
			// press.
			_mouseDown = false;
		}

		/// <summary>
		/// Maps a point to a row by fixed bands scaled with MultiAdjust: x must lie more than 4
		/// units inside both side edges, and each band excludes its ends, so the gaps between rows
		/// return -1. Example at unit scale: y = 40 lies between 33 and 47 and gives row 1; y = 32
		/// gives -1. Rows 10 and 11 can be returned for any list length; callers filter them.
		/// </summary>
		private int GetMenuItem (int x, int y)
		{
			if (x < BaseGlobals.MultiAdjust (4, true, true) || x > Width - BaseGlobals.MultiAdjust (4, true, true))
				return -1;

			if (y > BaseGlobals.MultiAdjust (17, true, true) && y < BaseGlobals.MultiAdjust (31, true, true))
				return 0;
			else if (y > BaseGlobals.MultiAdjust (33, true, true) && y < BaseGlobals.MultiAdjust (47, true, true))
				return 1;
			else if (y > BaseGlobals.MultiAdjust (49, true, true) && y < BaseGlobals.MultiAdjust (63, true, true))
				return 2;
			else if (y > BaseGlobals.MultiAdjust (65, true, true) && y < BaseGlobals.MultiAdjust (79, true, true))
				return 3;
			else if (y > BaseGlobals.MultiAdjust (81, true, true) && y < BaseGlobals.MultiAdjust (93, true, true))
				return 4;
			else if (y > BaseGlobals.MultiAdjust (95, true, true) && y < BaseGlobals.MultiAdjust (109, true, true))
				return 5;
			else if (y > BaseGlobals.MultiAdjust (111, true, true) && y < BaseGlobals.MultiAdjust (125, true, true))
				return 6;
			else if (y > BaseGlobals.MultiAdjust (127, true, true) && y < BaseGlobals.MultiAdjust (141, true, true))
				return 7;
			else if (y > BaseGlobals.MultiAdjust (143, true, true) && y < BaseGlobals.MultiAdjust (157, true, true))
				return 8;
			else if (y > BaseGlobals.MultiAdjust (159, true, true) && y < BaseGlobals.MultiAdjust (173, true, true))
				return 9;
			else if (y > BaseGlobals.MultiAdjust (175, true, true) && y < BaseGlobals.MultiAdjust (189, true, true))
				return 10;
			else if (y > BaseGlobals.MultiAdjust (191, true, true) && y < BaseGlobals.MultiAdjust (205, true, true))
				return 11;
			else return -1;
		}

		/// <summary>
		/// Draws directly on the control through CreateGraphics rather than into _bitmap, so the
		/// change shows during a drag without a full paint. The old row is cleared to white and its
		/// label redrawn in black, then the new row gets the dark blue bar, white label and tick
		/// marker, with the same geometry as OnPaint.
		/// </summary>
		private void SelectMenuItem (int prevWnd, int newWnd)
		{
			if (prevWnd == newWnd) // if currently selected window was selected again, do nothing
				return;

			Font f = new Font ("Tahoma", 8.0f, System.Drawing.FontStyle.Bold);
			Color black = Color.Black;
			Color white = Color.White;
			Color highlight = Color.DarkBlue;
			Point[] polypoints = new Point [1];
			Graphics g = CreateGraphics();

			// adjust for zoom (must use unzoomed width)
			int adjWidth = (int)(Width / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));

			BaseGlobals.FillRectangle(g, white, 6, 17 + (prevWnd*16), adjWidth - 12, 14, false);
			if (prevWnd >= 0 && prevWnd < _menuStrings.Length)
				BaseGlobals.DrawString (g, _menuStrings[prevWnd], f, black, 21, 17 + (prevWnd * 16), false);

			switch (newWnd)
			{
				case 0: // range
					polypoints = new Point[] {new Point(9,22), new Point(9,25), new Point(12,28),
											  new Point(18,22), new Point(18,19), new Point(12,25)};
					break;
				case 1: // speed
					polypoints = new Point[] {new Point(9,38), new Point(9,41), new Point(12,44),
											  new Point(18,38), new Point(18,35), new Point(12,41)};
					break;
				case 2: // eta
					polypoints = new Point[] {new Point(9,54), new Point(9,57), new Point(12,60),
											  new Point(18,54), new Point(18,51), new Point(12,57)};
					break;
				case 3: // id
					polypoints = new Point[] {new Point(9,70), new Point(9,73), new Point(12,76),
											  new Point(18,70), new Point(18,67), new Point(12,73)};
					break;
				case 4:
					polypoints = new Point[] {new Point(9,86), new Point(9,89), new Point(12,92),
											  new Point(18,86), new Point(18,83), new Point(12,89)};
					break;
				case 5:
					polypoints = new Point[] {new Point(9,102), new Point(9,105), new Point(12,108),
											  new Point(18,102), new Point(18,99), new Point(12,105)};
					break;
				case 6:
					polypoints = new Point[] {new Point(9,118), new Point(9,121), new Point(12,124),
						new Point(18,118), new Point(18,115), new Point(12,121)};
					break;
				case 7:
					polypoints = new Point[] {new Point(9,134), new Point(9,137), new Point(12,140),
											  new Point(18,134), new Point(18,131), new Point(12,137)};
					break;
				case 8:
					polypoints = new Point[] {new Point(9,150), new Point(9,153), new Point(12,156),
											  new Point(18,150), new Point(18,147), new Point(12,153)};
					break;
				case 9:
					polypoints = new Point[] {new Point(9,166), new Point(9,169), new Point(12,172),
											  new Point(18,166), new Point(18,163), new Point(12,169)};
					break;
				case 10:
					polypoints = new Point[] {new Point(9,182), new Point(9,185), new Point(12,188),
											  new Point(18,182), new Point(18,179), new Point(12,185)};
					break;
				case 11:
					polypoints = new Point[] {new Point(9,198), new Point(9,201), new Point(12,204),
											  new Point(18,198), new Point(18,195), new Point(12,201)};
					break;
			}
			BaseGlobals.FillRectangle(g, highlight, 6, 17 + (newWnd*16), adjWidth - 12, 14, false);
			if (newWnd >= 0 && newWnd < _menuStrings.Length)
				BaseGlobals.DrawString (g, _menuStrings[newWnd], f, white, 21, 17 + (newWnd * 16), false);
			BaseGlobals.FillPolygon(g, white, polypoints, false);
		}
	}
}
