/*
 * Edits the dynamic density settings of one zone through three increment/decrement boxes and
 * writes each change straight into the Zone object as it happens. The zone stores headway and
 * tuning factor as whole tenths and utilization as a plain integer. PopulateInputBoxes turns the
 * stored values into display strings, and the three change handlers convert box values back.
 */
using System.Drawing;
using System.Windows.Forms;

using LorvoRa;

using QUATEVOLanguage;

namespace QUATEVOJobs
{
	public class DynamicDensityPopup : BaseDlgBox
	{
		private Zone _zone;
		private int _zoneNumber;
		private bool _mouseDown;
		private IncDecBox _headwayBox;
		private IncDecBox _utilizationBox;
		private IncDecBox _tuningBox;

		public DynamicDensityPopup (Zone zone, int zonenumber)
		{
			_zoneNumber = zonenumber;

			// Zone numbers are zero-based here, so zone 0 is titled as zone 1.
			Title = QUATEVOStrings.STR ("Edit Dynamic Density - Zone") + (zonenumber + 1).ToString();
			ShowTitleBar = true;

			_headwayBox = new IncDecBox ("10");
			_headwayBox.PrecisionFields = new int [] { 1 };
			// Headway and tuning show one decimal place, matching the tenths stored in the zone;
			// their lowest value is 0.1, and utilization's is 1.
			_headwayBox.FieldMinValues = new double [] { 0.1 };
			_headwayBox.IncDecBoxChanged += new IncDecBox.IncDecBoxEvent (HeadwayBoxChanged);
			_headwayBox.Location = BaseGlobals.MultiAdjust (new Point (136, 31), true, true, false);

			_utilizationBox = new IncDecBox ("100");
			_utilizationBox.FieldMinValues = new double [] { 1 };
			_utilizationBox.IncDecBoxChanged += new IncDecBox.IncDecBoxEvent (UtilizationBoxChanged);
			_utilizationBox.Location = BaseGlobals.MultiAdjust (new Point (136, 75), true, true, false);

			_tuningBox = new IncDecBox ("10");
			_tuningBox.PrecisionFields = new int [] { 1 };
			_tuningBox.FieldMinValues = new double [] { .1 };
			_tuningBox.IncDecBoxChanged += new IncDecBox.IncDecBoxEvent (TuningBoxChanged);
			_tuningBox.Location = BaseGlobals.MultiAdjust (new Point (136, 119), true, true, false);

			Controls.Add (_headwayBox);
			Controls.Add (_utilizationBox);
			Controls.Add (_tuningBox);

			Width = BaseGlobals.MultiAdjust (208, true, true);
			Height = BaseGlobals.MultiAdjust (160, true, true);

			// The zone must be set before PopulateInputBoxes, which reads it.
			CurrentZone = zone;

			PopulateInputBoxes ();
		}

		public Zone CurrentZone
		{
			get { return _zone; }
			set { _zone = value; }
		}

		public int ZoneNumber
		{
			get { return _zoneNumber; }
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Forces the fixed size again before every background paint.
			Width = BaseGlobals.MultiAdjust (208, true, true);
			Height = BaseGlobals.MultiAdjust (160, true, true);

			base.OnPaintBackground(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage (_bitmap);

			Font font = new Font ("Tahoma", 8.0f, FontStyle.Bold);
			Color black = Color.Black;
			Color lGray = Color.LightGray;

			// Each label sits 3 units below the top of the box it names (31, 75, 119), with grey
			// separators between the rows.
			BaseGlobals.DrawString (g, QUATEVOStrings.STR ("Headway (seconds):"), font, black, 10, 34, false);
			BaseGlobals.DrawLine (g, lGray, 6, 62, 201, 62, false);
			
			BaseGlobals.DrawString (g, QUATEVOStrings.STR ("% Utilization:"), font, black, 48, 78, false);
			BaseGlobals.DrawLine (g, lGray, 6, 106, 201, 106, false);			
			
			BaseGlobals.DrawString (g, QUATEVOStrings.STR("Tuning Factor:"), font, black, 44, 122, false);

			base.OnPaint (e);

			g.Dispose();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			if (e.Button == MouseButtons.Left)
			{
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{		
			base.OnMouseUp(e);

			if (e.Button == MouseButtons.Left)
			{
				if (_mouseDown)
				{
				}
			}

			_mouseDown = false;
		}

		private void HeadwayBoxChanged (int field, int val, double fval)
		{
			// Stores tenths: 2.5 seconds becomes 25, and the cast drops any remainder.
			_zone.DDHeadway = ((int)(fval * 10));
		}

		private void UtilizationBoxChanged (int field, int val, double fval)
		{
			// Utilization uses the box's integer value directly.
			_zone.DDCapacity = val;
		}

		private void TuningBoxChanged (int field, int val, double fval)
		{
			_zone.DDScaleFactor = ((int)(fval * 10));
		}

		private void PopulateInputBoxes ()
		{
			float head = 0f;
			int cap = 0;
			float scale = 0f;

			if (_zone != null)
			{
				// Converts stored tenths back, e.g. 25 → 2.5; with no zone all three boxes show
				// zeros.
				head = (float)(_zone.DDHeadway)/10f;
				cap = _zone.DDCapacity;
				scale = (float)(_zone.DDScaleFactor)/10f;
			}

			// Left-pads with zeros to the box width, e.g. 2.5 → "02.5" and 50 → "050".
			_headwayBox.InputString = head.ToString().PadLeft(4, '0');
			_utilizationBox.InputString = cap.ToString().PadLeft(3, '0');
			_tuningBox.InputString = scale.ToString().PadLeft(4, '0');
		}
	}
}
