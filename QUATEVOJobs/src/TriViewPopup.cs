/*
 * Shows a small popup grid where the user picks which tracker data type each of three columns
 * displays, with one check box per data type per column. The constructor lays out twenty-one check
 * boxes in seven rows of three and wires them all to CheckBoxChanged. It then stores the three
 * starting types and calls UpdateCheckBoxes so the boxes match them. A click rewrites the three
 * column fields, rebuilds every box from them through UpdateCheckBoxes, and raises ViewChanged
 * with the new columns. The last two rows, and 36 pixels of height, apply only when
 * QUATEVODriver._sensorEdition is "Extended"; OnPaint draws grid lines and row labels to match.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QUATEVOLanguage;
using QUATEVOProtocol;
using LorvoRa;

namespace QUATEVOJobs
{
	/// <summary>
	/// Dialog holding the three-column selection. _column1 to _column3 are the model, and the check
	/// boxes are only its view, rebuilt from the model after each change.
	/// </summary>
	public class TriViewPopup : BaseDlgBox
	{
		/// <summary>
		/// Receives the new types of columns 1, 2 and 3 in that order; any of them may be
		/// TrackerDataType.none when the user has cleared that column.
		/// </summary>
		public delegate void TriViewPopupEvent(TrackerDataType type1, TrackerDataType type2, TrackerDataType type3);

		/// <summary>
		/// Raised only from CheckBoxChanged, and only when at least one column differs from its
		/// value before the click. It is null-checked, so the popup works with no subscriber.
		/// </summary>
		public event TriViewPopupEvent ViewChanged;

		/// <summary>
		/// Check boxes are named by row and column: the row word picks the data type, and the digit
		/// picks column 1, 2 or 3, matching the same digit in _column1 to _column3.
		/// </summary>
		private CALDAVIOBaseCheckBox _rbRange1;

		private CALDAVIOBaseCheckBox _rbRange2;

		private CALDAVIOBaseCheckBox _rbRange3;

		private CALDAVIOBaseCheckBox _rbSpeed1;

		private CALDAVIOBaseCheckBox _rbSpeed2;

		private CALDAVIOBaseCheckBox _rbSpeed3;

		private CALDAVIOBaseCheckBox _rbETA1;

		private CALDAVIOBaseCheckBox _rbETA2;

		private CALDAVIOBaseCheckBox _rbETA3;

		private CALDAVIOBaseCheckBox _rbID1;

		private CALDAVIOBaseCheckBox _rbID2;

		private CALDAVIOBaseCheckBox _rbID3;

		private CALDAVIOBaseCheckBox _rbCount1;

		private CALDAVIOBaseCheckBox _rbCount2;

		private CALDAVIOBaseCheckBox _rbCount3;

		/// <summary>
		/// The Discovery and Priority rows exist in every edition but are hidden unless the sensor
		/// edition is "Extended".
		/// </summary>
		private CALDAVIOBaseCheckBox _rbDiscovery1;

		private CALDAVIOBaseCheckBox _rbDiscovery2;

		private CALDAVIOBaseCheckBox _rbDiscovery3;

		private CALDAVIOBaseCheckBox _rbPriority1;

		private CALDAVIOBaseCheckBox _rbPriority2;

		private CALDAVIOBaseCheckBox _rbPriority3;

		/// <summary>
		/// Current data type of column 1; TrackerDataType.none means the column is empty. The
		/// constructor does not remove duplicates between the three columns, so the same type may
		/// start in two columns until a click on that type's row clears the others.
		/// </summary>
		private TrackerDataType _column1;

		private TrackerDataType _column2;

		private TrackerDataType _column3;

		/// <summary>
		/// Takes the starting type of each column. The checked states set on some boxes below are
		/// overwritten by UpdateCheckBoxes near the end whenever a column holds one of the types
		/// its switches handle.
		/// </summary>
		public TriViewPopup(TrackerDataType type1, TrackerDataType type2, TrackerDataType type3)
		{
			// The title text goes through QUATEVOStrings.STR, as do the row labels drawn in
			// OnPaint.
			base.Title = QUATEVOStrings.STR("Tri-view Trackers");
			base.ShowTitleBar = true;
			BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), true, true);
			// num and num2 shift every box one pixel left and one pixel up when
			// BaseGlobals.FullFramework is false, and leave them in place otherwise.
			int num = 0;
			int num2 = 0;
			if (!BaseGlobals.FullFramework)
			{
				num = -1;
				num2 = -1;
			}
			// Layout grid: columns sit at x = 66, 89 and 111 and rows at y = 37, 55, 73, 91, 109,
			// 127 and 145, eighteen pixels apart, with each box 13 by 13. Bounds go through
			// BaseGlobals.MultiAdjust, while TextBounds keeps the unadjusted rectangle. The number
			// passed to each constructor runs from 1 to 21 in row order.
			_rbRange1 = new CALDAVIOBaseCheckBox(1);
			_rbRange1.Bounds = BaseGlobals.MultiAdjust(new Rectangle(66 + num, 37 + num2, 13, 13), true, true, false);
			_rbRange1.TextBounds = new Rectangle(66 + num, 37 + num2, 13, 13);
			_rbRange2 = new CALDAVIOBaseCheckBox(2);
			_rbRange2.Bounds = BaseGlobals.MultiAdjust(new Rectangle(89 + num, 37 + num2, 13, 13), true, true, false);
			_rbRange2.TextBounds = new Rectangle(89 + num, 37 + num2, 13, 13);
			_rbRange3 = new CALDAVIOBaseCheckBox(3);
			_rbRange3.Bounds = BaseGlobals.MultiAdjust(new Rectangle(111 + num, 37 + num2, 13, 13), true, true, false);
			_rbRange3.TextBounds = new Rectangle(111 + num, 37 + num2, 13, 13);
			_rbSpeed1 = new CALDAVIOBaseCheckBox(4);
			_rbSpeed1.Bounds = BaseGlobals.MultiAdjust(new Rectangle(66 + num, 55 + num2, 13, 13), true, true, false);
			_rbSpeed1.TextBounds = new Rectangle(66 + num, 55 + num2, 13, 13);
			_rbSpeed2 = new CALDAVIOBaseCheckBox(5);
			_rbSpeed2.Bounds = BaseGlobals.MultiAdjust(new Rectangle(89 + num, 55 + num2, 13, 13), true, true, false);
			_rbSpeed2.TextBounds = new Rectangle(89 + num, 55 + num2, 13, 13);
			_rbSpeed3 = new CALDAVIOBaseCheckBox(6);
			_rbSpeed3.Bounds = BaseGlobals.MultiAdjust(new Rectangle(111 + num, 55 + num2, 13, 13), true, true, false);
			_rbSpeed3.TextBounds = new Rectangle(111 + num, 55 + num2, 13, 13);
			// Set checked here, but UpdateCheckBoxes later rewrites this box from _column3 when
			// that holds one of the types it switches on.
			_rbSpeed3.Checked = true;
			_rbETA1 = new CALDAVIOBaseCheckBox(7);
			_rbETA1.Bounds = BaseGlobals.MultiAdjust(new Rectangle(66 + num, 73 + num2, 13, 13), true, true, false);
			_rbETA1.TextBounds = new Rectangle(66 + num, 73 + num2, 13, 13);
			_rbETA2 = new CALDAVIOBaseCheckBox(8);
			_rbETA2.Bounds = BaseGlobals.MultiAdjust(new Rectangle(89 + num, 73 + num2, 13, 13), true, true, false);
			_rbETA2.TextBounds = new Rectangle(89 + num, 73 + num2, 13, 13);
			_rbETA3 = new CALDAVIOBaseCheckBox(9);
			_rbETA3.Bounds = BaseGlobals.MultiAdjust(new Rectangle(111 + num, 73 + num2, 13, 13), true, true, false);
			_rbETA3.TextBounds = new Rectangle(111 + num, 73 + num2, 13, 13);
			_rbETA3.Checked = true;
			_rbID1 = new CALDAVIOBaseCheckBox(10);
			_rbID1.Bounds = BaseGlobals.MultiAdjust(new Rectangle(66 + num, 91 + num2, 13, 13), true, true, false);
			_rbID1.TextBounds = new Rectangle(66 + num, 91 + num2, 13, 13);
			_rbID2 = new CALDAVIOBaseCheckBox(11);
			_rbID2.Bounds = BaseGlobals.MultiAdjust(new Rectangle(89 + num, 91 + num2, 13, 13), true, true, false);
			_rbID2.TextBounds = new Rectangle(89 + num, 91 + num2, 13, 13);
			_rbID3 = new CALDAVIOBaseCheckBox(12);
			_rbID3.Bounds = BaseGlobals.MultiAdjust(new Rectangle(111 + num, 91 + num2, 13, 13), true, true, false);
			_rbID3.TextBounds = new Rectangle(111 + num, 91 + num2, 13, 13);
			_rbID3.Checked = true;
			_rbCount1 = new CALDAVIOBaseCheckBox(13);
			_rbCount1.Bounds = BaseGlobals.MultiAdjust(new Rectangle(66 + num, 109 + num2, 13, 13), true, true, false);
			_rbCount1.TextBounds = new Rectangle(66 + num, 109 + num2, 13, 13);
			_rbCount2 = new CALDAVIOBaseCheckBox(14);
			_rbCount2.Bounds = BaseGlobals.MultiAdjust(new Rectangle(89 + num, 109 + num2, 13, 13), true, true, false);
			_rbCount2.TextBounds = new Rectangle(89 + num, 109 + num2, 13, 13);
			_rbCount3 = new CALDAVIOBaseCheckBox(15);
			_rbCount3.Bounds = BaseGlobals.MultiAdjust(new Rectangle(111 + num, 109 + num2, 13, 13), true, true, false);
			_rbCount3.TextBounds = new Rectangle(111 + num, 109 + num2, 13, 13);
			_rbDiscovery1 = new CALDAVIOBaseCheckBox(16);
			_rbDiscovery1.Bounds = BaseGlobals.MultiAdjust(new Rectangle(66 + num, 127 + num2, 13, 13), true, true, false);
			_rbDiscovery1.TextBounds = new Rectangle(66 + num, 127 + num2, 13, 13);
			_rbDiscovery2 = new CALDAVIOBaseCheckBox(17);
			_rbDiscovery2.Bounds = BaseGlobals.MultiAdjust(new Rectangle(89 + num, 127 + num2, 13, 13), true, true, false);
			_rbDiscovery2.TextBounds = new Rectangle(89 + num, 127 + num2, 13, 13);
			_rbDiscovery3 = new CALDAVIOBaseCheckBox(18);
			_rbDiscovery3.Bounds = BaseGlobals.MultiAdjust(new Rectangle(111 + num, 127 + num2, 13, 13), true, true, false);
			_rbDiscovery3.TextBounds = new Rectangle(111 + num, 127 + num2, 13, 13);
			_rbPriority1 = new CALDAVIOBaseCheckBox(19);
			_rbPriority1.Bounds = BaseGlobals.MultiAdjust(new Rectangle(66 + num, 145 + num2, 13, 13), true, true, false);
			_rbPriority1.TextBounds = new Rectangle(66 + num, 145 + num2, 13, 13);
			_rbPriority2 = new CALDAVIOBaseCheckBox(20);
			_rbPriority2.Bounds = BaseGlobals.MultiAdjust(new Rectangle(89 + num, 145 + num2, 13, 13), true, true, false);
			_rbPriority2.TextBounds = new Rectangle(89 + num, 145 + num2, 13, 13);
			_rbPriority3 = new CALDAVIOBaseCheckBox(21);
			_rbPriority3.Bounds = BaseGlobals.MultiAdjust(new Rectangle(111 + num, 145 + num2, 13, 13), true, true, false);
			_rbPriority3.TextBounds = new Rectangle(111 + num, 145 + num2, 13, 13);
			// Every box shares one handler, which tells them apart by comparing the sender against
			// each field in turn.
			_rbRange1.Click += CheckBoxChanged;
			_rbRange2.Click += CheckBoxChanged;
			_rbRange3.Click += CheckBoxChanged;
			_rbSpeed1.Click += CheckBoxChanged;
			_rbSpeed2.Click += CheckBoxChanged;
			_rbSpeed3.Click += CheckBoxChanged;
			_rbETA1.Click += CheckBoxChanged;
			_rbETA2.Click += CheckBoxChanged;
			_rbETA3.Click += CheckBoxChanged;
			_rbID1.Click += CheckBoxChanged;
			_rbID2.Click += CheckBoxChanged;
			_rbID3.Click += CheckBoxChanged;
			_rbCount1.Click += CheckBoxChanged;
			_rbCount2.Click += CheckBoxChanged;
			_rbCount3.Click += CheckBoxChanged;
			_rbDiscovery1.Click += CheckBoxChanged;
			_rbDiscovery2.Click += CheckBoxChanged;
			_rbDiscovery3.Click += CheckBoxChanged;
			_rbPriority1.Click += CheckBoxChanged;
			_rbPriority2.Click += CheckBoxChanged;
			_rbPriority3.Click += CheckBoxChanged;
			// The Discovery and Priority rows are added to Controls even in editions where they
			// are hidden further down.
			base.Controls.Add(_rbRange1);
			base.Controls.Add(_rbRange2);
			base.Controls.Add(_rbRange3);
			base.Controls.Add(_rbSpeed1);
			base.Controls.Add(_rbSpeed2);
			base.Controls.Add(_rbSpeed3);
			base.Controls.Add(_rbETA1);
			base.Controls.Add(_rbETA2);
			base.Controls.Add(_rbETA3);
			base.Controls.Add(_rbID1);
			base.Controls.Add(_rbID2);
			base.Controls.Add(_rbID3);
			base.Controls.Add(_rbCount1);
			base.Controls.Add(_rbCount2);
			base.Controls.Add(_rbCount3);
			base.Controls.Add(_rbDiscovery1);
			base.Controls.Add(_rbDiscovery2);
			base.Controls.Add(_rbDiscovery3);
			base.Controls.Add(_rbPriority1);
			base.Controls.Add(_rbPriority2);
			base.Controls.Add(_rbPriority3);
			// The columns must be stored before UpdateCheckBoxes runs, because that method reads
			// only these fields to decide each box's state.
			_column1 = type1;
			_column2 = type2;
			_column3 = type3;
			UpdateCheckBoxes();
			// Width 138 and height 168 fit seven rows. Without the Extended edition the height
			// drops by 36, exactly the two hidden 18-pixel rows, to 132.
			base.Width = BaseGlobals.MultiAdjust(138, true, true);
			base.Height = BaseGlobals.MultiAdjust(168, true, true);
			// The edition is compared as a plain string against "Extended"; any other value,
			// including null, takes the reduced layout.
			if (QUATEVODriver._sensorEdition != "Extended")
			{
				base.Height = BaseGlobals.MultiAdjust(132, true, true);
				// Hidden boxes keep their handlers and are still set by UpdateCheckBoxes, so an
				// incoming discoveryrange or priority column stays in the model even though its
				// box cannot be clicked while hidden.
				_rbDiscovery1.Visible = (_rbDiscovery2.Visible = (_rbDiscovery3.Visible = false));
				_rbPriority1.Visible = (_rbPriority2.Visible = (_rbPriority3.Visible = false));
			}
		}

		/// <summary>
		/// Re-applies the constructor's size, with the same edition check, before every background
		/// paint. This keeps the popup at 138 by 168, or 138 by 132, even if its size was changed
		/// elsewhere.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.Width = BaseGlobals.MultiAdjust(138, true, true);
			base.Height = BaseGlobals.MultiAdjust(168, true, true);
			if (QUATEVODriver._sensorEdition != "Extended")
			{
				base.Height = BaseGlobals.MultiAdjust(132, true, true);
			}
			base.OnPaintBackground(e);
		}

		/// <summary>
		/// Draws the grid lines and row labels onto the inherited _bitmap, then calls base.OnPaint.
		/// The Graphics made from the bitmap is disposed only after base.OnPaint returns.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics graphics = Graphics.FromImage(_bitmap);
			Font font = new Font("Tahoma", 8f, FontStyle.Bold);
			Color color = Color.FromArgb(128, 128, 128);
			Color color2 = Color.Black;
			// In the Extended layout the outer frame at y 34 is 126 high, seven rows of 18.
			// Vertical frames spanning x 60 to 129 and 83 to 106 split it into three 23-pixel
			// columns, which hold the boxes at 66, 89 and 111. Horizontal bands at y 52, 88 and
			// 124, each 18 high, outline every other row.
			if (QUATEVODriver._sensorEdition == "Extended")
			{
				BaseGlobals.DrawRectangle(graphics, color, 8, 34, 121, 126, false);
				BaseGlobals.DrawRectangle(graphics, color, 60, 21, 69, 139, false);
				BaseGlobals.DrawRectangle(graphics, color, 83, 21, 23, 139, false);
				BaseGlobals.DrawRectangle(graphics, color, 8, 52, 121, 18, false);
				BaseGlobals.DrawRectangle(graphics, color, 8, 88, 121, 18, false);
				BaseGlobals.DrawRectangle(graphics, color, 8, 124, 121, 18, false);
			}
			else
			{
				// Same grid cut to five rows: the frames are 90 and 103 high instead of 126 and
				// 139, and the band at y 124 is left out.
				BaseGlobals.DrawRectangle(graphics, color, 8, 34, 121, 90, false);
				BaseGlobals.DrawRectangle(graphics, color, 60, 21, 69, 103, false);
				BaseGlobals.DrawRectangle(graphics, color, 83, 21, 23, 103, false);
				BaseGlobals.DrawRectangle(graphics, color, 8, 52, 121, 18, false);
				BaseGlobals.DrawRectangle(graphics, color, 8, 88, 121, 18, false);
			}
			// Text shifts one pixel right when BaseGlobals.FullFramework is false, the opposite
			// direction to the one-pixel box offset in the constructor.
			int num = 0;
			if (!BaseGlobals.FullFramework)
			{
				num = 1;
			}
			// The column headings are one literal string spaced to fall over the three box
			// columns. Unlike the row labels, it is not passed through QUATEVOStrings.STR.
			BaseGlobals.DrawString(graphics, "1     2     3", font, color2, 68 + num, 21, false);
			// Row labels use y values within a pixel of the check box rows (36 for 37, 55 for 55,
			// 108 for 109 and so on), so each label lines up with its row.
			BaseGlobals.DrawString(graphics, QUATEVOStrings.STR("Range"), font, color2, 15 + num, 36, false);
			BaseGlobals.DrawString(graphics, QUATEVOStrings.STR("Speed"), font, color2, 14 + num, 55, false);
			BaseGlobals.DrawString(graphics, QUATEVOStrings.STR("ETA"), font, color2, 20 + num, 73, false);
			BaseGlobals.DrawString(graphics, QUATEVOStrings.STR("ID"), font, color2, 24 + num, 91, false);
			BaseGlobals.DrawString(graphics, QUATEVOStrings.STR("Q. Count"), font, color2, 10 + num, 108, false);
			if (QUATEVODriver._sensorEdition == "Extended")
			{
				// These two labels match the rows hidden in the constructor for editions other
				// than Extended.
				BaseGlobals.DrawString(graphics, QUATEVOStrings.STR("D. Range"), font, color2, 9 + num, 126, false);
				BaseGlobals.DrawString(graphics, QUATEVOStrings.STR("P. Level"), font, color2, 13 + num, 144, false);
			}
			base.OnPaint(e);
			graphics.Dispose();
		}

		/// <summary>
		/// Handles a click on any of the 21 boxes. It first snapshots the three columns. The branch
		/// for the sender then sets that box's column to the row's type, or to none if the column
		/// already held that type, so a second click clears it. It also clears that type from the
		/// other two columns, so after a click the clicked type occupies at most one column.
		/// Example: columns (speed, eta, id) and a click on _rbSpeed2 give (none, speed, id);
		/// clicking _rbSpeed2 again gives (none, none, id).
		/// </summary>
		private void CheckBoxChanged(object sender, EventArgs e)
		{
			// The snapshot is needed for the toggle test, because the column is overwritten just
			// before it is checked, and for the change test at the end.
			TrackerDataType trackerDataType = _column1;
			TrackerDataType trackerDataType2 = _column2;
			TrackerDataType trackerDataType3 = _column3;
			if (sender == _rbRange1)
			{
				// The type is set first and reverted to none just below when the snapshot shows
				// column 1 already had it.
				_column1 = TrackerDataType.range;
				if (trackerDataType == TrackerDataType.range)
				{
					_column1 = TrackerDataType.none;
				}
				// The other columns are tested in their current values, which equal the snapshot,
				// since only _column1 has changed so far in this branch.
				if (_column2 == TrackerDataType.range)
				{
					_column2 = TrackerDataType.none;
				}
				if (_column3 == TrackerDataType.range)
				{
					_column3 = TrackerDataType.none;
				}
			}
			else if (sender == _rbRange2)
			{
				_column2 = TrackerDataType.range;
				if (trackerDataType2 == TrackerDataType.range)
				{
					_column2 = TrackerDataType.none;
				}
				if (_column1 == TrackerDataType.range)
				{
					_column1 = TrackerDataType.none;
				}
				if (_column3 == TrackerDataType.range)
				{
					_column3 = TrackerDataType.none;
				}
			}
			else if (sender == _rbRange3)
			{
				_column3 = TrackerDataType.range;
				if (trackerDataType3 == TrackerDataType.range)
				{
					_column3 = TrackerDataType.none;
				}
				if (_column1 == TrackerDataType.range)
				{
					_column1 = TrackerDataType.none;
				}
				if (_column2 == TrackerDataType.range)
				{
					_column2 = TrackerDataType.none;
				}
			}
			else if (sender == _rbSpeed1)
			{
				_column1 = TrackerDataType.speed;
				if (trackerDataType == TrackerDataType.speed)
				{
					_column1 = TrackerDataType.none;
				}
				if (_column2 == TrackerDataType.speed)
				{
					_column2 = TrackerDataType.none;
				}
				if (_column3 == TrackerDataType.speed)
				{
					_column3 = TrackerDataType.none;
				}
			}
			else if (sender == _rbSpeed2)
			{
				_column2 = TrackerDataType.speed;
				if (trackerDataType2 == TrackerDataType.speed)
				{
					_column2 = TrackerDataType.none;
				}
				if (_column1 == TrackerDataType.speed)
				{
					_column1 = TrackerDataType.none;
				}
				if (_column3 == TrackerDataType.speed)
				{
					_column3 = TrackerDataType.none;
				}
			}
			else if (sender == _rbSpeed3)
			{
				_column3 = TrackerDataType.speed;
				if (trackerDataType3 == TrackerDataType.speed)
				{
					_column3 = TrackerDataType.none;
				}
				if (_column1 == TrackerDataType.speed)
				{
					_column1 = TrackerDataType.none;
				}
				if (_column2 == TrackerDataType.speed)
				{
					_column2 = TrackerDataType.none;
				}
			}
			else if (sender == _rbETA1)
			{
				_column1 = TrackerDataType.eta;
				if (trackerDataType == TrackerDataType.eta)
				{
					_column1 = TrackerDataType.none;
				}
				if (_column2 == TrackerDataType.eta)
				{
					_column2 = TrackerDataType.none;
				}
				if (_column3 == TrackerDataType.eta)
				{
					_column3 = TrackerDataType.none;
				}
			}
			else if (sender == _rbETA2)
			{
				_column2 = TrackerDataType.eta;
				if (trackerDataType2 == TrackerDataType.eta)
				{
					_column2 = TrackerDataType.none;
				}
				if (_column1 == TrackerDataType.eta)
				{
					_column1 = TrackerDataType.none;
				}
				if (_column3 == TrackerDataType.eta)
				{
					_column3 = TrackerDataType.none;
				}
			}
			else if (sender == _rbETA3)
			{
				_column3 = TrackerDataType.eta;
				if (trackerDataType3 == TrackerDataType.eta)
				{
					_column3 = TrackerDataType.none;
				}
				if (_column1 == TrackerDataType.eta)
				{
					_column1 = TrackerDataType.none;
				}
				if (_column2 == TrackerDataType.eta)
				{
					_column2 = TrackerDataType.none;
				}
			}
			else if (sender == _rbID1)
			{
				_column1 = TrackerDataType.id;
				if (trackerDataType == TrackerDataType.id)
				{
					_column1 = TrackerDataType.none;
				}
				if (_column2 == TrackerDataType.id)
				{
					_column2 = TrackerDataType.none;
				}
				if (_column3 == TrackerDataType.id)
				{
					_column3 = TrackerDataType.none;
				}
			}
			else if (sender == _rbID2)
			{
				_column2 = TrackerDataType.id;
				if (trackerDataType2 == TrackerDataType.id)
				{
					_column2 = TrackerDataType.none;
				}
				if (_column1 == TrackerDataType.id)
				{
					_column1 = TrackerDataType.none;
				}
				if (_column3 == TrackerDataType.id)
				{
					_column3 = TrackerDataType.none;
				}
			}
			else if (sender == _rbID3)
			{
				_column3 = TrackerDataType.id;
				if (trackerDataType3 == TrackerDataType.id)
				{
					_column3 = TrackerDataType.none;
				}
				if (_column1 == TrackerDataType.id)
				{
					_column1 = TrackerDataType.none;
				}
				if (_column2 == TrackerDataType.id)
				{
					_column2 = TrackerDataType.none;
				}
			}
			else if (sender == _rbCount1)
			{
				_column1 = TrackerDataType.qcount;
				if (trackerDataType == TrackerDataType.qcount)
				{
					_column1 = TrackerDataType.none;
				}
				if (_column2 == TrackerDataType.qcount)
				{
					_column2 = TrackerDataType.none;
				}
				if (_column3 == TrackerDataType.qcount)
				{
					_column3 = TrackerDataType.none;
				}
			}
			else if (sender == _rbCount2)
			{
				_column2 = TrackerDataType.qcount;
				if (trackerDataType2 == TrackerDataType.qcount)
				{
					_column2 = TrackerDataType.none;
				}
				if (_column1 == TrackerDataType.qcount)
				{
					_column1 = TrackerDataType.none;
				}
				if (_column3 == TrackerDataType.qcount)
				{
					_column3 = TrackerDataType.none;
				}
			}
			else if (sender == _rbCount3)
			{
				_column3 = TrackerDataType.qcount;
				if (trackerDataType3 == TrackerDataType.qcount)
				{
					_column3 = TrackerDataType.none;
				}
				if (_column1 == TrackerDataType.qcount)
				{
					_column1 = TrackerDataType.none;
				}
				if (_column2 == TrackerDataType.qcount)
				{
					_column2 = TrackerDataType.none;
				}
			}
			else if (sender == _rbDiscovery1)
			{
				// The Discovery and Priority branches work the same way, and can be reached by
				// clicks only while their boxes are visible in the Extended edition.
				_column1 = TrackerDataType.discoveryrange;
				if (trackerDataType == TrackerDataType.discoveryrange)
				{
					_column1 = TrackerDataType.none;
				}
				if (_column2 == TrackerDataType.discoveryrange)
				{
					_column2 = TrackerDataType.none;
				}
				if (_column3 == TrackerDataType.discoveryrange)
				{
					_column3 = TrackerDataType.none;
				}
			}
			else if (sender == _rbDiscovery2)
			{
				_column2 = TrackerDataType.discoveryrange;
				if (trackerDataType2 == TrackerDataType.discoveryrange)
				{
					_column2 = TrackerDataType.none;
				}
				if (_column1 == TrackerDataType.discoveryrange)
				{
					_column1 = TrackerDataType.none;
				}
				if (_column3 == TrackerDataType.discoveryrange)
				{
					_column3 = TrackerDataType.none;
				}
			}
			else if (sender == _rbDiscovery3)
			{
				_column3 = TrackerDataType.discoveryrange;
				if (trackerDataType3 == TrackerDataType.discoveryrange)
				{
					_column3 = TrackerDataType.none;
				}
				if (_column1 == TrackerDataType.discoveryrange)
				{
					_column1 = TrackerDataType.none;
				}
				if (_column2 == TrackerDataType.discoveryrange)
				{
					_column2 = TrackerDataType.none;
				}
			}
			else if (sender == _rbPriority1)
			{
				_column1 = TrackerDataType.priority;
				if (trackerDataType == TrackerDataType.priority)
				{
					_column1 = TrackerDataType.none;
				}
				if (_column2 == TrackerDataType.priority)
				{
					_column2 = TrackerDataType.none;
				}
				if (_column3 == TrackerDataType.priority)
				{
					_column3 = TrackerDataType.none;
				}
			}
			else if (sender == _rbPriority2)
			{
				_column2 = TrackerDataType.priority;
				if (trackerDataType2 == TrackerDataType.priority)
				{
					_column2 = TrackerDataType.none;
				}
				if (_column1 == TrackerDataType.priority)
				{
					_column1 = TrackerDataType.none;
				}
				if (_column3 == TrackerDataType.priority)
				{
					_column3 = TrackerDataType.none;
				}
			}
			else if (sender == _rbPriority3)
			{
				_column3 = TrackerDataType.priority;
				if (trackerDataType3 == TrackerDataType.priority)
				{
					_column3 = TrackerDataType.none;
				}
				if (_column1 == TrackerDataType.priority)
				{
					_column1 = TrackerDataType.none;
				}
				if (_column2 == TrackerDataType.priority)
				{
					_column2 = TrackerDataType.none;
				}
			}
			// Rebuilds every box from the new columns, so the model replaces whatever checked
			// state the clicked box holds. This is also what unchecks the box of a type that was
			// moved out of another column.
			UpdateCheckBoxes();
			// Each branch always changes the clicked column, either to its type or to none, so
			// this test passes for any of the 21 boxes; it only filters out a sender that matches
			// none of them.
			if ((_column1 != trackerDataType) || (_column2 != trackerDataType2) || (_column3 != trackerDataType3))
			{
				if (ViewChanged != null)
				{
					ViewChanged(_column1, _column2, _column3);
				}
			}
		}

		/// <summary>
		/// Makes each column's boxes show its current type. For each of the three columns a switch
		/// checks the one box of that type and unchecks the other six; none unchecks all seven. A
		/// column value not listed in a switch leaves that column's boxes as they were. Called from
		/// the constructor and after every click.
		/// </summary>
		private void UpdateCheckBoxes()
		{
			switch (_column1)
			{
			case TrackerDataType.range:
				_rbRange1.Checked = true;
				_rbSpeed1.Checked = (_rbETA1.Checked = (_rbID1.Checked = (_rbCount1.Checked = (_rbDiscovery1.Checked = (_rbPriority1.Checked = false)))));
				break;
			case TrackerDataType.speed:
				_rbSpeed1.Checked = true;
				_rbRange1.Checked = (_rbETA1.Checked = (_rbID1.Checked = (_rbCount1.Checked = (_rbDiscovery1.Checked = (_rbPriority1.Checked = false)))));
				break;
			case TrackerDataType.eta:
				_rbETA1.Checked = true;
				_rbRange1.Checked = (_rbSpeed1.Checked = (_rbID1.Checked = (_rbCount1.Checked = (_rbDiscovery1.Checked = (_rbPriority1.Checked = false)))));
				break;
			case TrackerDataType.id:
				_rbID1.Checked = true;
				_rbRange1.Checked = (_rbSpeed1.Checked = (_rbETA1.Checked = (_rbCount1.Checked = (_rbDiscovery1.Checked = (_rbPriority1.Checked = false)))));
				break;
			case TrackerDataType.qcount:
				_rbCount1.Checked = true;
				_rbRange1.Checked = (_rbSpeed1.Checked = (_rbETA1.Checked = (_rbID1.Checked = (_rbDiscovery1.Checked = (_rbPriority1.Checked = false)))));
				break;
			case TrackerDataType.discoveryrange:
				_rbDiscovery1.Checked = true;
				_rbRange1.Checked = (_rbSpeed1.Checked = (_rbETA1.Checked = (_rbID1.Checked = (_rbCount1.Checked = (_rbPriority1.Checked = false)))));
				break;
			case TrackerDataType.priority:
				_rbPriority1.Checked = true;
				_rbRange1.Checked = (_rbSpeed1.Checked = (_rbETA1.Checked = (_rbID1.Checked = (_rbCount1.Checked = (_rbDiscovery1.Checked = false)))));
				break;
			// none leaves column 1 empty on screen, with all seven of its boxes unchecked.
			case TrackerDataType.none:
				_rbRange1.Checked = (_rbSpeed1.Checked = (_rbETA1.Checked = (_rbID1.Checked = (_rbCount1.Checked = (_rbDiscovery1.Checked = (_rbPriority1.Checked = false))))));
				break;
			}
			// Column 2 follows the same pattern, using the boxes ending in 2.
			switch (_column2)
			{
			case TrackerDataType.range:
				_rbRange2.Checked = true;
				_rbSpeed2.Checked = (_rbETA2.Checked = (_rbID2.Checked = (_rbCount2.Checked = (_rbDiscovery2.Checked = (_rbPriority2.Checked = false)))));
				break;
			case TrackerDataType.speed:
				_rbSpeed2.Checked = true;
				_rbRange2.Checked = (_rbETA2.Checked = (_rbID2.Checked = (_rbCount2.Checked = (_rbDiscovery2.Checked = (_rbPriority2.Checked = false)))));
				break;
			case TrackerDataType.eta:
				_rbETA2.Checked = true;
				_rbRange2.Checked = (_rbSpeed2.Checked = (_rbID2.Checked = (_rbCount2.Checked = (_rbDiscovery2.Checked = (_rbPriority2.Checked = false)))));
				break;
			case TrackerDataType.id:
				_rbID2.Checked = true;
				_rbRange2.Checked = (_rbSpeed2.Checked = (_rbETA2.Checked = (_rbCount2.Checked = (_rbDiscovery2.Checked = (_rbPriority2.Checked = false)))));
				break;
			case TrackerDataType.qcount:
				_rbCount2.Checked = true;
				_rbRange2.Checked = (_rbSpeed2.Checked = (_rbETA2.Checked = (_rbID2.Checked = (_rbDiscovery2.Checked = (_rbPriority2.Checked = false)))));
				break;
			case TrackerDataType.discoveryrange:
				_rbDiscovery2.Checked = true;
				_rbRange2.Checked = (_rbSpeed2.Checked = (_rbETA2.Checked = (_rbID2.Checked = (_rbCount2.Checked = (_rbPriority2.Checked = false)))));
				break;
			case TrackerDataType.priority:
				_rbPriority2.Checked = true;
				_rbRange2.Checked = (_rbSpeed2.Checked = (_rbETA2.Checked = (_rbID2.Checked = (_rbCount2.Checked = (_rbDiscovery2.Checked = false)))));
				break;
			case TrackerDataType.none:
				_rbRange2.Checked = (_rbSpeed2.Checked = (_rbETA2.Checked = (_rbID2.Checked = (_rbCount2.Checked = (_rbDiscovery2.Checked = (_rbPriority2.Checked = false))))));
				break;
			}
			// Column 3 uses the boxes ending in 3; this switch gives the boxes checked in the
			// constructor their final state.
			switch (_column3)
			{
			case TrackerDataType.range:
				_rbRange3.Checked = true;
				_rbSpeed3.Checked = (_rbETA3.Checked = (_rbID3.Checked = (_rbCount3.Checked = (_rbDiscovery3.Checked = (_rbPriority3.Checked = false)))));
				break;
			case TrackerDataType.speed:
				_rbSpeed3.Checked = true;
				_rbRange3.Checked = (_rbETA3.Checked = (_rbID3.Checked = (_rbCount3.Checked = (_rbDiscovery3.Checked = (_rbPriority3.Checked = false)))));
				break;
			case TrackerDataType.eta:
				_rbETA3.Checked = true;
				_rbRange3.Checked = (_rbSpeed3.Checked = (_rbID3.Checked = (_rbCount3.Checked = (_rbDiscovery3.Checked = (_rbPriority3.Checked = false)))));
				break;
			case TrackerDataType.id:
				_rbID3.Checked = true;
				_rbRange3.Checked = (_rbSpeed3.Checked = (_rbETA3.Checked = (_rbCount3.Checked = (_rbDiscovery3.Checked = (_rbPriority3.Checked = false)))));
				break;
			case TrackerDataType.qcount:
				_rbCount3.Checked = true;
				_rbRange3.Checked = (_rbSpeed3.Checked = (_rbETA3.Checked = (_rbID3.Checked = (_rbDiscovery3.Checked = (_rbPriority3.Checked = false)))));
				break;
			case TrackerDataType.discoveryrange:
				_rbDiscovery3.Checked = true;
				_rbRange3.Checked = (_rbSpeed3.Checked = (_rbETA3.Checked = (_rbID3.Checked = (_rbCount3.Checked = (_rbPriority3.Checked = false)))));
				break;
			case TrackerDataType.priority:
				_rbPriority3.Checked = true;
				_rbRange3.Checked = (_rbSpeed3.Checked = (_rbETA3.Checked = (_rbID3.Checked = (_rbCount3.Checked = (_rbDiscovery3.Checked = false)))));
				break;
			case TrackerDataType.none:
				_rbRange3.Checked = (_rbSpeed3.Checked = (_rbETA3.Checked = (_rbID3.Checked = (_rbCount3.Checked = (_rbDiscovery3.Checked = (_rbPriority3.Checked = false))))));
				break;
			}
		}
	}
}
