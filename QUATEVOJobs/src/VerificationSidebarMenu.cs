/*
 * Draws a fixed-width sidebar list of menu rows and lets the user choose one with the left mouse
 * button, either by clicking a row or by dragging across rows. The constructor fills _menuStrings
 * and sizes the control: the left side gets three fixed rows, the right side gets a Hidden row, an
 * All Channels row and one row per enabled channel. OnPaint renders every row into _bitmap and
 * highlights the row in _curWindow. The mouse handlers share _mouseDown, _prevWindow and
 * _newWindow to track a drag, and SelectMenuItem repaints the highlight straight onto the screen.
 * Only the mouse-up commits _newWindow into _curWindow and raises SidebarWindowChanged with the
 * new row index.
 */
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using LorvoRa.Strings;

namespace QUATEVOJobs
{
	/// <summary>
	/// Which side the menu is for is decided in the constructor, since that is where the row labels
	/// are built; each row index doubles as the window number reported through
	/// SidebarWindowChanged.
	/// </summary>
	public class VerificationSidebarMenu : BaseDlgBox
	{
		// the sidebar menu's public event delegate
		public delegate void SidebarMenuEvent(object sender, int window);

		// the events
		public event SidebarMenuEvent SidebarWindowChanged;

		// the member variables
		int _prevWindow;
		/// <summary>
		/// During a drag this is the row under the pointer, and _prevWindow is the row that was
		/// highlighted just before it, so SelectMenuItem knows which row to clear.
		/// </summary>
		int _newWindow;
		/// <summary>
		/// The committed selection: it only changes in OnMouseUp or through CurrentWindow, never
		/// while a drag is still in progress.
		/// </summary>
		int _curWindow;
		bool _leftSide;
		/// <summary>
		/// Set by a valid left-button press and cleared on any mouse-up; OnMouseMove only tracks
		/// the pointer while it is true.
		/// </summary>
		bool _mouseDown;
		/// <summary>
		/// Count of enabled channels listed on the right side; stays 0 for the left menu, where
		/// nothing assigns it.
		/// </summary>
		int _numChannels;
		/// <summary>
		/// Row labels in display order; row i is drawn at y = 17 + i * 16.
		/// </summary>
		string[] _menuStrings;

		// the properties
		public int CurrentWindow
		{ 
			// Only stores the value: it neither repaints nor raises SidebarWindowChanged, so the
			// caller must invalidate the control if the highlight should move.
			set 
			{ 
				_curWindow = value;
			} 

			get 
			{ 
				return _curWindow; 
			} 
		}

		public bool LeftSide
		{ 
			// Only the flag changes; the labels built in the constructor stay as they are, while
			// OnPaint's size check and the mouse range checks follow the new value.
			set 
			{ 
				_leftSide = value;
			} 

			get 
			{ 
				return _leftSide; 
			} 
		}

		/// <summary>
		/// The Setup methods run first and touch only _menuStrings, _numChannels and the size, so
		/// they don't depend on the fields assigned afterwards.
		/// </summary>
		public VerificationSidebarMenu(Channel[] channels, int curWnd, bool leftSide)
		{
			if (leftSide)
				SetupLeftMenu();
			else
				SetupRightMenu(channels);

			// All three window indices start equal so that no drag appears to be pending before
			// the first click.
			_prevWindow = _newWindow = _curWindow = curWnd;
			_leftSide = leftSide;
			_mouseDown = false;
		}

		/// <summary>
		/// Three fixed rows, with indices 0 to 2, which OnMouseDown and OnMouseMove enforce as the
		/// left side's valid range.
		/// </summary>
		private void SetupLeftMenu()
		{
			_menuStrings = new string[3];

			_menuStrings[0] = QUATEVOLanguage.QUATEVOStrings.STR("(>>) Hidden");
			_menuStrings[1] = QUATEVOLanguage.QUATEVOStrings.STR("Scale");
			_menuStrings[2] = QUATEVOLanguage.QUATEVOStrings.STR("Tracker Logging");

			// Both sizes go through MultiAdjust, the same scaling GetMenuItem applies to its row
			// bounds.
			Width = BaseGlobals.MultiAdjust(132, true, true);
			Height = BaseGlobals.MultiAdjust(84, true, true);
		}

		/// <summary>
		/// Builds the right-side rows as Hidden, All Channels, then the enabled channels in their
		/// original order, so channel rows start at index 2.
		/// </summary>
		private void SetupRightMenu(Channel[] channels)
		{
			_numChannels = 0;

			// Sized for eight only when channels is null; then _numChannels stays 0 and just the
			// two fixed rows are made.
			string[] tempChannelStrings = new string[8];

			if (channels != null)
			{
				tempChannelStrings = new string[channels.Length];

				for (int i = 0; i < channels.Length; i++)
				{
					// Null or disabled slots are skipped but the label keeps the slot's own
					// number: an enabled fifth slot named Pump becomes "(Ch" + "5) Pump" even if
					// earlier slots were skipped.
					if ((channels[i] != null) && (channels[i].Enabled))
						tempChannelStrings[_numChannels++] = QUATEVOLanguage.QUATEVOStrings.STR("(Ch") + (i + 1).ToString() + ") " + channels[i].Name;
				}
			}

			// Two fixed rows plus one per enabled channel; three enabled channels give five rows,
			// indices 0 to 4.
			_menuStrings = new string[_numChannels + 2];

			_menuStrings[0] = QUATEVOLanguage.QUATEVOStrings.STR("(<<) Hidden");
			_menuStrings[1] = QUATEVOLanguage.QUATEVOStrings.STR("(All) Channels");

			string tempString = "";
			int ct = 2;

			for (int i = 0; i < _numChannels; i++)
			{
				tempString = tempChannelStrings[i];

				// Labels wider than 100 by the Tahoma 8 bold measure are cut to their first 11
				// characters and given "..." so they fit the 132-wide menu.
				if (StringMethods.MeasureTahoma8Bold(tempString) > 100)
				{
					tempString = tempString.Remove(11, tempString.Length - 11);
					tempString += "...";
				}

				_menuStrings[ct++] = tempString;
			}

			Width = BaseGlobals.MultiAdjust(132, true, true);
			// Grows by 16 per channel row: with 3 channels, 195 - (8 - 3) * 16 = 115 before
			// scaling.
			Height = BaseGlobals.MultiAdjust(195 - (8 - _numChannels) * 16, true, true);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
            // Drawing goes into the base class's _bitmap rather than onto e.Graphics, and
            // base.OnPaint is called only after the bitmap is complete.
            System.Drawing.Graphics g = Graphics.FromImage(_bitmap);

			Point[] polyPoints = new Point[1];

			// The size is reapplied on every paint for the left side; for the right side it is
			// reset only when the current size differs from the compared value.
			if (_leftSide)
			{
				Width = BaseGlobals.MultiAdjust(132, true, true);
				Height = BaseGlobals.MultiAdjust(84, true, true);
			}
			else if ((Width != BaseGlobals.MultiAdjust(132, true, true)) || (Height != BaseGlobals.MultiAdjust(95 - (8 - _numChannels) * 16, true, true)))
			{
				Width = BaseGlobals.MultiAdjust(132, true, true);
				Height = BaseGlobals.MultiAdjust(195 - (8 - _numChannels) * 16, true, true);
			}

			Font tempFont = new Font("Tahoma", 8f, System.Drawing.FontStyle.Bold);
			System.Drawing.Color menuTextColor = Color.Black;
			System.Drawing.Color btmTextColor = Color.White;
			System.Drawing.Color btmFillColor = Color.DarkBlue;

			// draw the menu names (or names of channels)

			for (int i = 0; i < _menuStrings.Length; i++)
				BaseGlobals.DrawString(g, _menuStrings[i], tempFont, menuTextColor, 21, 17 + i * 16, false);

			// draw the small '>' currently-selected-menu indicator

			if (_curWindow == 0)
			{
				// '>' point for the Hidden menu item
				polyPoints = new Point[6];
				// Every arrow is the same six-point chevron; each branch shifts it down 16 pixels,
				// the row pitch, from the row-0 shape, whose points span y 19 to 28 inside the row
				// that starts at 17.
				polyPoints[0] = new Point(9, 22);
				polyPoints[1] = new Point(9, 25);
				polyPoints[2] = new Point(12, 28);
				polyPoints[3] = new Point(18, 22);
				polyPoints[4] = new Point(18, 19);
				polyPoints[5] = new Point(12, 25);
			}
			else if (_curWindow == 1)
			{
				// '>' point for menu item 1
				polyPoints = new Point[6];
				polyPoints[0] = new Point(9, 38);
				polyPoints[1] = new Point(9, 41);
				polyPoints[2] = new Point(12, 44);
				polyPoints[3] = new Point(18, 38);
				polyPoints[4] = new Point(18, 35);
				polyPoints[5] = new Point(12, 41);
			}
			else if (_curWindow == 2)
			{
				// '>' point for menu item 2
				polyPoints = new Point[6];
				polyPoints[0] = new Point(9, 54);
				polyPoints[1] = new Point(9, 57);
				polyPoints[2] = new Point(12, 60);
				polyPoints[3] = new Point(18, 54);
				polyPoints[4] = new Point(18, 51);
				polyPoints[5] = new Point(12, 57);

			}
			else if (_curWindow == 3)
			{
				// '>' point for menu item 3
				polyPoints = new Point[6];
				polyPoints[0] = new Point(9, 70);
				polyPoints[1] = new Point(9, 73);
				polyPoints[2] = new Point(12, 76);
				polyPoints[3] = new Point(18, 70);
				polyPoints[4] = new Point(18, 67);
				polyPoints[5] = new Point(12, 73);
			}
			else if (_curWindow == 4)
			{
				// '>' point for menu item 4
				polyPoints = new Point[6];
				polyPoints[0] = new Point(9, 86);
				polyPoints[1] = new Point(9, 89);
				polyPoints[2] = new Point(12, 92);
				polyPoints[3] = new Point(18, 86);
				polyPoints[4] = new Point(18, 83);
				polyPoints[5] = new Point(12, 89);
			}
			else if (_curWindow == 5)
			{
				// '>' point for menu item 5
				polyPoints = new Point[6];
				polyPoints[0] = new Point(9, 102);
				polyPoints[1] = new Point(9, 105);
				polyPoints[2] = new Point(12, 108);
				polyPoints[3] = new Point(18, 102);
				polyPoints[4] = new Point(18, 99);
				polyPoints[5] = new Point(12, 105);
			}
			else if (_curWindow == 6)
			{
				// '>' point for menu item 6
				polyPoints = new Point[6];
				polyPoints[0] = new Point(9, 118);
				polyPoints[1] = new Point(9, 121);
				polyPoints[2] = new Point(12, 124);
				polyPoints[3] = new Point(18, 118);
				polyPoints[4] = new Point(18, 115);
				polyPoints[5] = new Point(12, 121);
			}
			else if (_curWindow == 7)
			{
				// '>' point for menu item 7
				polyPoints = new Point[6];
				polyPoints[0] = new Point(9, 134);
				polyPoints[1] = new Point(9, 137);
				polyPoints[2] = new Point(12, 140);
				polyPoints[3] = new Point(18, 134);
				polyPoints[4] = new Point(18, 131);
				polyPoints[5] = new Point(12, 137);
			}
			else if (_curWindow == 8)
			{
				// '>' point for menu item 8
				polyPoints = new Point[6];
				polyPoints[0] = new Point(9, 150);
				polyPoints[1] = new Point(9, 153);
				polyPoints[2] = new Point(12, 156);
				polyPoints[3] = new Point(18, 150);
				polyPoints[4] = new Point(18, 147);
				polyPoints[5] = new Point(12, 153);
			}
			else if (_curWindow == 9)
			{
				// '>' point for menu item 9
				polyPoints = new Point[6];
				polyPoints[0] = new Point(9, 166);
				polyPoints[1] = new Point(9, 169);
				polyPoints[2] = new Point(12, 172);
				polyPoints[3] = new Point(18, 166);
				polyPoints[4] = new Point(18, 163);
				polyPoints[5] = new Point(12, 169);
			}
			else if (_curWindow == 10)
			{
				// '>' point for menu item 10
				polyPoints = new Point[6];
				polyPoints[0] = new Point(9, 182);
				polyPoints[1] = new Point(9, 185);
				polyPoints[2] = new Point(12, 188);
				polyPoints[3] = new Point(18, 182);
				polyPoints[4] = new Point(18, 179);
				polyPoints[5] = new Point(12, 185);
			}

			// Indices outside the list get no highlight, so a _curWindow of -1 leaves every row
			// drawn plain.
			if ((_curWindow >= 0) && (_curWindow < _menuStrings.Length))
			{
				// fill in the current menu window background
				BaseGlobals.FillRectangle(g, btmFillColor, 6, 17 + _curWindow * 16, 120, 14, false);

				// draw in the current menu window name and '>' point
				BaseGlobals.DrawString(g, _menuStrings[_curWindow], tempFont, btmTextColor, 21, 17 + _curWindow * 16, false);
				BaseGlobals.FillPolygon(g, btmTextColor, polyPoints, false);
			}

			// The base handler runs after _bitmap holds the finished menu, and the Graphics over
			// the bitmap is released only after that.
			base.OnPaint(e);
            g.Dispose();
        }

		/// <summary>
		/// Only the left button starts a selection; GetMenuItem turns the pointer position into a
		/// row index or -1.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);

			if (e.Button == MouseButtons.Left)
			{
				// find out which sidebar menu item has been 'clicked'

                int tempNewWnd = GetMenuItem(e.X, e.Y);

				if (_leftSide)
				{
					// The left menu has rows 0 to 2 only; a press anywhere else is ignored and no
					// drag begins.
					if ((tempNewWnd < 0) || (tempNewWnd > 2))
						return;
				}
				else
				{
					// Valid right-side rows are 0 through 1 + _numChannels; with 3 channels that
					// is 0 to 4.
					if ((tempNewWnd < 0) || (tempNewWnd > 1 + _numChannels))
						return;
				}

				// The drag starts even when the pressed row is already current, so dragging off it
				// later still moves the highlight.
				_mouseDown = true;
				_prevWindow = _curWindow;
				_newWindow = tempNewWnd;

				if (_prevWindow == _newWindow)
					return;

				// select the chosen menu item

				SelectMenuItem(_prevWindow, _newWindow);
			}
		}

		/// <summary>
		/// Reacts only while a drag started by OnMouseDown is active; positions in gaps or past the
		/// last row leave the highlight where it is.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);

			if (_mouseDown)
			{
				// find out which sidebar menu item has been 'dragged through'

				int tempNewWnd = GetMenuItem(e.X, e.Y);

				if (_leftSide)
				{
					if ((tempNewWnd < 0) || (tempNewWnd > 2))
						return;
				}
				else
				{
					if ((tempNewWnd < 0) || (tempNewWnd > 1 + _numChannels))
						return;
				}

				// Moving on from the last highlighted row instead of _curWindow lets
				// SelectMenuItem clear exactly the row it painted before.
				_prevWindow = _newWindow;
				_newWindow = tempNewWnd;

				if (_prevWindow == _newWindow)
					return;

				// select the chosen menu item

				SelectMenuItem(_prevWindow, _newWindow);
			}
		}

		/// <summary>
		/// Ends the drag and commits the row under the last valid pointer position, raising
		/// SidebarWindowChanged only when that row differs from _curWindow.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);

			if (e.Button == MouseButtons.Left)
			{
				// Releasing on the row that was already current raises no event, even after
				// dragging away and back.
				if ((_mouseDown) && (_newWindow != _curWindow))
				{
					// register the current sidebar window change
					_curWindow = _newWindow;

					if (SidebarWindowChanged != null)
						SidebarWindowChanged(this, _curWindow);
				}
			}

			// stop the dragging
			_mouseDown = false;
		}

		/// <summary>
		/// Hit-tests against scaled bounds: x must lie within 4 of each edge, and each row band is
		/// 14 high on a 16 pitch, so the gaps between rows return -1; it can return up to 11, and
		/// callers cut that down to the rows that exist.
		/// </summary>
		private int GetMenuItem(int x, int y)
		{
			// Points near the left or right border never count as a row.
			if ((x < BaseGlobals.MultiAdjust(4, true, true)) || (x > Width - BaseGlobals.MultiAdjust(4, true, true)))
				return -1;

			// Row 0 spans y 18 to 30 before scaling, matching the 17 + 0 * 16 row drawn 14 high;
			// row 3, for instance, lies between 65 and 79.
			if ((y > BaseGlobals.MultiAdjust(17, true, true)) && (y < BaseGlobals.MultiAdjust(31, true, true)))
				return 0;

			if ((y > BaseGlobals.MultiAdjust(33, true, true)) && (y < BaseGlobals.MultiAdjust(47, true, true)))
				return 1;

			if ((y > BaseGlobals.MultiAdjust(49, true, true)) && (y < BaseGlobals.MultiAdjust(63, true, true)))
				return 2;

			if ((y > BaseGlobals.MultiAdjust(65, true, true)) && (y < BaseGlobals.MultiAdjust(79, true, true)))
				return 3;

			if ((y > BaseGlobals.MultiAdjust(81, true, true)) && (y < BaseGlobals.MultiAdjust(93, true, true)))
				return 4;

			if ((y > BaseGlobals.MultiAdjust(95, true, true)) && (y < BaseGlobals.MultiAdjust(109, true, true)))
				return 5;

			if ((y > BaseGlobals.MultiAdjust(111, true, true)) && (y < BaseGlobals.MultiAdjust(125, true, true)))
				return 6;

			if ((y > BaseGlobals.MultiAdjust(127, true, true)) && (y < BaseGlobals.MultiAdjust(141, true, true)))
				return 7;

			if ((y > BaseGlobals.MultiAdjust(143, true, true)) && (y < BaseGlobals.MultiAdjust(157, true, true)))
				return 8;

			if ((y > BaseGlobals.MultiAdjust(159, true, true)) && (y < BaseGlobals.MultiAdjust(173, true, true)))
				return 9;

			if ((y > BaseGlobals.MultiAdjust(175, true, true)) && (y < BaseGlobals.MultiAdjust(189, true, true)))
				return 10;

			if ((y > BaseGlobals.MultiAdjust(191, true, true)) && (y < BaseGlobals.MultiAdjust(205, true, true)))
				return 11;

			// Anything below row 11 or inside a gap yields -1, which both mouse handlers treat as
			// not a row.
			return -1;
		}

		/// <summary>
		/// Moves the highlight from prevWnd to newWnd by drawing straight onto the control, without
		/// going through OnPaint or changing _curWindow.
		/// </summary>
		private void SelectMenuItem(int prevWnd, int newWnd)
		{
			if (prevWnd == newWnd)
				return;

			// un-highlight the previous window and highlight the new window

			Font tempFont = new Font("Tahoma", 8f, System.Drawing.FontStyle.Bold);
			System.Drawing.Color textColor = Color.Black;
			System.Drawing.Color selectTextColor = Color.White;
			System.Drawing.Color selectFillColor = Color.DarkBlue;
			Point[] polyPoints = new Point[1];

			// Because this draws on the screen and not into _bitmap, a repaint mid-drag redraws
			// from _curWindow and briefly shows the committed row again.
			Graphics g = CreateGraphics();

			// Blanks the old row in white before redrawing its label in black, removing both the
			// blue fill and the arrow.
			BaseGlobals.FillRectangle(g, selectTextColor, 6, 17 + prevWnd * 16, 120, 14, false);

			if ((prevWnd >= 0) && (prevWnd < _menuStrings.Length))
				BaseGlobals.DrawString(g, _menuStrings[prevWnd], tempFont, textColor, 21, 17 + prevWnd * 16, false);

			// Arrow shapes here cover rows 0 to 11, each shifted by 16 from the row above.
			switch (newWnd)
			{
				case 0:
					// '>' point for the Hidden menu item
					polyPoints = new Point[6];
					polyPoints[0] = new Point(9, 22);
					polyPoints[1] = new Point(9, 25);
					polyPoints[2] = new Point(12, 28);
					polyPoints[3] = new Point(18, 22);
					polyPoints[4] = new Point(18, 19);
					polyPoints[5] = new Point(12, 25);
					break;
				case 1:
					// '>' point for menu item 1
					polyPoints = new Point[6];
					polyPoints[0] = new Point(9, 38);
					polyPoints[1] = new Point(9, 41);
					polyPoints[2] = new Point(12, 44);
					polyPoints[3] = new Point(18, 38);
					polyPoints[4] = new Point(18, 35);
					polyPoints[5] = new Point(12, 41);
					break;
				case 2:
					// '>' point for menu item 2
					polyPoints = new Point[6];
					polyPoints[0] = new Point(9, 54);
					polyPoints[1] = new Point(9, 57);
					polyPoints[2] = new Point(12, 60);
					polyPoints[3] = new Point(18, 54);
					polyPoints[4] = new Point(18, 51);
					polyPoints[5] = new Point(12, 57);
					break;
				case 3:
					// '>' point for menu item 3
					polyPoints = new Point[6];
					polyPoints[0] = new Point(9, 70);
					polyPoints[1] = new Point(9, 73);
					polyPoints[2] = new Point(12, 76);
					polyPoints[3] = new Point(18, 70);
					polyPoints[4] = new Point(18, 67);
					polyPoints[5] = new Point(12, 73);
					break;
				case 4:
					// '>' point for menu item 4
					polyPoints = new Point[6];
					polyPoints[0] = new Point(9, 86);
					polyPoints[1] = new Point(9, 89);
					polyPoints[2] = new Point(12, 92);
					polyPoints[3] = new Point(18, 86);
					polyPoints[4] = new Point(18, 83);
					polyPoints[5] = new Point(12, 89);
					break;
				case 5:
					// '>' point for menu item 5
					polyPoints = new Point[6];
					polyPoints[0] = new Point(9, 102);
					polyPoints[1] = new Point(9, 105);
					polyPoints[2] = new Point(12, 108);
					polyPoints[3] = new Point(18, 102);
					polyPoints[4] = new Point(18, 99);
					polyPoints[5] = new Point(12, 105);
					break;
				case 6:
					// '>' point for menu item 6
					polyPoints = new Point[6];
					polyPoints[0] = new Point(9, 118);
					polyPoints[1] = new Point(9, 121);
					polyPoints[2] = new Point(12, 124);
					polyPoints[3] = new Point(18, 118);
					polyPoints[4] = new Point(18, 115);
					polyPoints[5] = new Point(12, 121);
					break;
				case 7:
					// '>' point for menu item 7
					polyPoints = new Point[6];
					polyPoints[0] = new Point(9, 134);
					polyPoints[1] = new Point(9, 137);
					polyPoints[2] = new Point(12, 140);
					polyPoints[3] = new Point(18, 134);
					polyPoints[4] = new Point(18, 131);
					polyPoints[5] = new Point(12, 137);
					break;
				case 8:
					// '>' point for menu item 8
					polyPoints = new Point[6];
					polyPoints[0] = new Point(9, 150);
					polyPoints[1] = new Point(9, 153);
					polyPoints[2] = new Point(12, 156);
					polyPoints[3] = new Point(18, 150);
					polyPoints[4] = new Point(18, 147);
					polyPoints[5] = new Point(12, 153);
					break;
				case 9:
					// '>' point for menu item 9
					polyPoints = new Point[6];
					polyPoints[0] = new Point(9, 166);
					polyPoints[1] = new Point(9, 169);
					polyPoints[2] = new Point(12, 172);
					polyPoints[3] = new Point(18, 166);
					polyPoints[4] = new Point(18, 163);
					polyPoints[5] = new Point(12, 169);
					break;
				case 10:
					// '>' point for menu item 10
					polyPoints = new Point[6];
					polyPoints[0] = new Point(9, 182);
					polyPoints[1] = new Point(9, 185);
					polyPoints[2] = new Point(12, 188);
					polyPoints[3] = new Point(18, 182);
					polyPoints[4] = new Point(18, 179);
					polyPoints[5] = new Point(12, 185);
					break;
				case 11:
					// '>' point for menu item 11
					polyPoints = new Point[6];
					polyPoints[0] = new Point(9, 198);
					polyPoints[1] = new Point(9, 201);
					polyPoints[2] = new Point(12, 204);
					polyPoints[3] = new Point(18, 198);
					polyPoints[4] = new Point(18, 195);
					polyPoints[5] = new Point(12, 201);
					break;
			}

			// The new row gets the same fill, white label and arrow that OnPaint uses for
			// _curWindow, so the two look alike.
			BaseGlobals.FillRectangle(g, selectFillColor, 6, 17 + newWnd * 16, 120, 14, false);

			if ((newWnd >= 0) && (newWnd < _menuStrings.Length))
				BaseGlobals.DrawString(g, _menuStrings[newWnd], tempFont, selectTextColor, 21, 17 + newWnd * 16, false);

			BaseGlobals.FillPolygon(g, selectTextColor, polyPoints, false);
		}
	}
}
