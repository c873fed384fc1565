using System.Drawing;
using System.Windows.Forms;

using LorvoRa;

using QUATEVOLanguage;

namespace QUATEVOJobs
{
	/// <summary>
	/// Edits one zone's minimum and maximum qualified count, each 1 to 25 with the minimum no
	/// greater than the maximum. Like its siblings it writes to the zone on every change.
	/// </summary>
	public class QCountFilterPopup : BaseDlgBox
	{
		private Zone _zone;
		private IncDecBox _qCountBox;

		public QCountFilterPopup (Zone zone, int zonenumber)
		{
			// zonenumber counts from zero, so the title shows it plus one.
			Title = QUATEVOStrings.STR ("Edit Qualified Count - Zone") + (zonenumber + 1).ToString();
			ShowTitleBar = true;

			_qCountBox = new IncDecBox ("25 - 25");
			_qCountBox.FieldMinValues = new double [] { 1, 1 };
			_qCountBox.FieldMaxValues = new double [] { 25, 25 };
			_qCountBox.IncDecBoxChanged += new IncDecBox.IncDecBoxEvent (QCountBoxChanged);
			_qCountBox.Location = BaseGlobals.MultiAdjust (new Point (121, 35), true, true, false);
			Controls.Add (_qCountBox);

			Width = BaseGlobals.MultiAdjust (208, true, true);
			Height = BaseGlobals.MultiAdjust (70, true, true);

			// The zone must be set before PopulateInputBoxes, because that method reads from it.
			_zone = zone;

			PopulateInputBoxes ();
		}

		public Zone CurrentZone
		{
			get { return _zone; }
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			Width = BaseGlobals.MultiAdjust (208, true, true);
			Height = BaseGlobals.MultiAdjust (70, true, true);

			base.OnPaintBackground(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage (_bitmap);

			BaseGlobals.DrawString (g, QUATEVOStrings.STR ("Qualified Count:"), new Font ("Tahoma", 8.0f, FontStyle.Bold), Color.Black, 19, 38, false);
			BaseGlobals.DrawString (g, QUATEVOStrings.STR ("min  -  max"), new Font ("Tahoma", 7.0f, FontStyle.Bold), Color.Black, 127, 22, false);

			base.OnPaint (e);

			g.Dispose();
		}

		private void QCountBoxChanged (int field, int val, double fval)
		{
			// As the speed box of BasicFiltersPopup: a minimum above the maximum, or a maximum
			// below the minimum, sets both fields to the value just entered.
			if ((field == 0) && (val > _qCountBox.FieldValues[1]))
			{
				string tempStr = _qCountBox.FieldStrings[0];
				_qCountBox.InputString = tempStr + tempStr;
			}
			else if ((field == 1) && (val < _qCountBox.FieldValues[0]))
			{
				string tempStr = _qCountBox.FieldStrings[1];
				_qCountBox.InputString = tempStr + tempStr;
			}

			_zone.MinQualifiedCount = _qCountBox.FieldValues[0];
			_zone.MaxQualifiedCount = _qCountBox.FieldValues[1];
		}

		/// <summary>
		/// Each count is padded to two digits because the box reads the fields by position, e.g.
		/// 3 and 12 give "0312". When no zone is set, the box shows the full range.
		/// </summary>
		private void PopulateInputBoxes ()
		{
			int min = 1;
			int max = 25;

			if (_zone != null)
			{
				min = _zone.MinQualifiedCount;
				max = _zone.MaxQualifiedCount;
			}

			_qCountBox.InputString = min.ToString().PadLeft(2, '0') + max.ToString().PadLeft(2, '0');
		}
	}
}
