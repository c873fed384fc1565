/*
 * Shows an alignment form with a black side panel holding four numeric boxes: roll, target X,
 * target Y and approach width. Next to the panel is a plot of the sensor's footprint on the road,
 * seen from above, which is redrawn whenever a box changes. The constructor fills the boxes from a
 * nearest-match table keyed on the sensor's height above the road and its offset to the lane
 * centre, converting feet to metres when QUATEVODriver.MetricUnits is set. Each change handler
 * stores its value and calls Invalidate. OnPaintBackground and OnPaint then draw into the
 * off-screen _bitmap, where DrawFootprint reads the boxes again, works out pan and tilt angles,
 * and projects three beam outlines onto the road. All plot drawing uses one fixed feet-to-pixel
 * mapping, shared by DrawTarget, DrawPlotLine and DrawPlotRectangle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using QUATEVOLanguage;
using LorvoRa;
using QUATEVOProtocol;
using System.Globalization;

namespace QUATEVOJobs
{
	/// <summary>
	/// The plot works in feet throughout. Metric box values are multiplied by 3.28 before drawing,
	/// and metric displays use 0.3048 to turn feet back into metres.
	/// </summary>
	public class CustomAlignment: BaseForm
	{
		private System.Drawing.Graphics _dialogPositionWorkAround;
		private System.Windows.Forms.Panel _positionPnl;
		
		//data labels & IDRB controls

		private System.Windows.Forms.Label _lblRoll;
		/// <summary>
		/// Roll entry in degrees, limited to -180..180 with wrapping turned on.
		/// </summary>
		private IncDecResBox _idrbRoll;

		private System.Windows.Forms.Label _lblPan;
		/// <summary>
		/// Sideways target box, labelled Target X: feet within ±100, or metres within ±30.48, which
		/// is the same ±100 feet.
		/// </summary>
		private IncDecResBox _idrbPan;

		private System.Windows.Forms.Label _lblTilt;
		/// <summary>
		/// Forward target box, labelled Target Y: feet 1..2000, or metres 0.3048..609.6, which
		/// covers the same 1 to 2000 feet.
		/// </summary>
		private IncDecResBox _idrbTilt;

		private System.Windows.Forms.Label _lblApproachWidth;
		private System.Windows.Forms.Label _lblApproachWidth1;
		/// <summary>
		/// Approach width box: feet 1..72, or metres 0.3048..21.9456, which equals 72 feet.
		/// </summary>
		private IncDecResBox _idrbApproachWidth;

		public System.Windows.Forms.Label _lblCenterlineX;
		/// <summary>
		/// Rewritten on every DrawFootprint with the pan angle, or with Inf once the target is 2000
		/// feet or more ahead.
		/// </summary>
		public System.Windows.Forms.Label _lblCenterlineXValue;
		public System.Windows.Forms.Label _lblCenterlineY;
		/// <summary>
		/// Rewritten on every DrawFootprint with the tilt angle, or with Inf under the same
		/// 2000-foot test.
		/// </summary>
		public System.Windows.Forms.Label _lblCenterlineYValue;

		/// <summary>
		/// Starting pan in the box's own units: the negated lane-centre offset.
		/// _Pan_IncDecResBoxChanged later stores the raw box value here.
		/// </summary>
		public double _fPan;
		/// <summary>
		/// Starting forward distance in box units, taken from the table. _Tilt_IncDecResBoxChanged
		/// later stores the negated box value here.
		/// </summary>
		public double _fTilt;
		/// <summary>
		/// Roll in degrees, with the sign opposite to the roll box. DrawFootprint converts it to
		/// radians to rotate the beam outlines.
		/// </summary>
		public double _fRoll;
		/// <summary>
		/// Target position in feet, written by DrawFootprint from the pan and tilt boxes. It drives
		/// the target marker, the aim line and the Inf test.
		/// </summary>
		public double _fX;
		public double _fY;
		/// <summary>
		/// Approach width in feet, starting at 24. Metric entries are turned back into whole feet
		/// in _Width_IncDecResBoxChanged.
		/// </summary>
		public double _fWidth;

		#region Form Initialization

		/// <summary>
		/// Builds every control in code. The table defaults must be read before the boxes are
		/// filled, and the change handlers are attached last.
		/// </summary>
		public CustomAlignment(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip): base (ref parent, pos, startIcon, taskbar, sip)
		{
			// Creates a Graphics for the form and releases it at once; only the side effect of the
			// CreateGraphics call is kept.
			_dialogPositionWorkAround = this.CreateGraphics();
			_dialogPositionWorkAround.Dispose();
			
			System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			Stream myStream;
			Icon myIcon;
			
			// The same embedded icon supplies a 32x32 Icon for Icon and a 16x16 one for IconCE.
			myStream = myAssembly.GetManifestResourceStream("QUATEVOJobs.ToolsJob.Graphics.beam_alignment.ico");
			myIcon = new Icon(myStream,32,32);
			this.Icon = myIcon;
						
			// A second stream is opened because the 32x32 Icon constructor has already read the
			// first one.
			myStream = myAssembly.GetManifestResourceStream("QUATEVOJobs.ToolsJob.Graphics.beam_alignment.ico");
			this.IconCE = new Icon(myStream,16,16);
			
			this.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            		
			this.Text = QUATEVOStrings.STR("Alignment Tool");
			base.ShowTitleBar = true;
					
			// init position panel
			_positionPnl = new System.Windows.Forms.Panel();
			_positionPnl.BackColor = System.Drawing.Color.Black;
			_positionPnl.Enabled = true;
			// Both layouts end the panel at row 295 before scaling; the non-full-framework layout
			// starts one row lower and is one row shorter.
			if (BaseGlobals.FullFramework)
			{
				_positionPnl.Location = BaseGlobals.MultiAdjust(new System.Drawing.Point(172, 0), true, true, true);
				_positionPnl.Size = new Size(BaseGlobals.MultiAdjust(62, true, true), BaseGlobals.MultiAdjust(295, true, true));
			}
			else
			{
				_positionPnl.Location = BaseGlobals.MultiAdjust(new System.Drawing.Point(172, 1), true, true, true);
				_positionPnl.Size = new Size(BaseGlobals.MultiAdjust(62, true, true), BaseGlobals.MultiAdjust(294, true, true));
			}
			_positionPnl.Text = "";
			_positionPnl.Visible = true;
			this.Controls.Add(_positionPnl);

			// These starting values never reach the controls, because GetDefaultsFromTable always
			// overwrites both of them from the table.
			int defaultY = 30;
			int defaultRoll = 0;
			GetDefaultsFromTable(ref defaultY, ref defaultRoll);
			// Left margin inside the panel; individual controls shift it by a few pixels so the
			// labels and boxes line up.
			int xDisplaceBase = 5;
			_lblRoll = new System.Windows.Forms.Label();
			_lblRoll.Location = BaseGlobals.MultiAdjust(new System.Drawing.Point(xDisplaceBase, 27), 
				true, true, false);
			_lblRoll.Font = BaseGlobals.MultiAdjust(new System.Drawing.Font("Tahoma", 9, FontStyle.Bold), 
				true, true);
			_lblRoll.Text = QUATEVOStrings.STR("Roll");
			_lblRoll.ForeColor = Color.White;
			_lblRoll.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			_lblRoll.Size = new Size(BaseGlobals.MultiAdjust(50, true, true), BaseGlobals.MultiAdjust(15, true, true));
			
			_positionPnl.Controls.Add(_lblRoll);
			
			// Every panel control's position, size and font pass through BaseGlobals.MultiAdjust.
			_idrbRoll = new IncDecResBox("180");
			_idrbRoll.Location = BaseGlobals.MultiAdjust(new System.Drawing.Point(xDisplaceBase, 42), 
				true, true, false);
			_idrbRoll.Visible = true;
			_idrbRoll.ReadOnly = false;
			_idrbRoll.BackColor = System.Drawing.Color.FromArgb(10, 36, 106);
			_idrbRoll.WrapFields = new bool[] { true };
			_idrbRoll.NegativeFields = new bool[] { true };
			_idrbRoll.DisplaySIP = true;
			// The box shows the table roll while _fRoll holds its negation, which is the same sign
			// flip the roll change handler applies.
			_fRoll = defaultRoll * -1;
			_idrbRoll.FieldMinValues = new double[1] { -180 };
			_idrbRoll.FieldMaxValues = new double[1] { 180 };
			_idrbRoll.InputString = _idrbRoll.ConvertToInputString(defaultRoll);
			_positionPnl.Controls.Add(_idrbRoll);
			
			// pan
			_lblPan = new System.Windows.Forms.Label();
			_lblPan.Location = BaseGlobals.MultiAdjust(new System.Drawing.Point(xDisplaceBase-5, 66), 
				true, true, false);
			_lblPan.Font = BaseGlobals.MultiAdjust(new System.Drawing.Font("Tahoma", 9, FontStyle.Bold), 
				true, true);
			_lblPan.Text = QUATEVOStrings.STR("Target X");
			_lblPan.ForeColor = Color.White;
			_lblPan.TextAlign = System.Drawing.ContentAlignment.TopCenter; 
			_lblPan.Size = new Size(BaseGlobals.MultiAdjust(60, true, true), BaseGlobals.MultiAdjust(15, true, true));

			_positionPnl.Controls.Add(_lblPan);
			
			// pan idrb
			// set defaults based on resolution
			if (!QUATEVOProtocol.QUATEVODriver.MetricUnits)
			{
				_idrbPan = new IncDecResBox("100");
				_idrbPan.FieldMinValues = new double[1] { -100.0 };
				_idrbPan.FieldMaxValues = new double[1] { 100.0 };
				_fPan = QUATEVODriver._sensorSetupInfo._distanceToLaneCenter * -1;
			}
			else
			{
				_idrbPan = new IncDecResBox("30");
				// Metric boxes use a _resolution of 0.3048, the metres-per-foot factor that
				// _Width_IncDecResBoxChanged also divides by, and show one decimal place.
				_idrbPan._resolution = 0.3048;
				_idrbPan.PrecisionFields = new int[1] { 1 };
				_idrbPan.FieldMinValues = new double[1] { -30.48 };
				_idrbPan.FieldMaxValues = new double[1] { 30.48 };
				_fPan = (QUATEVODriver._sensorSetupInfo._distanceToLaneCenter) * -0.3048;
			}
			
			_idrbPan.Visible = true;
			_idrbPan.ReadOnly = false;
			_idrbPan.Location = BaseGlobals.MultiAdjust(new System.Drawing.Point(xDisplaceBase, 81), 
				true, true, false);
			_idrbPan.BackColor = System.Drawing.Color.FromArgb(10, 36, 106);
			_idrbPan.WrapFields = new bool[1] { false };
			_idrbPan.NegativeFields = new bool[1] { true };
			_idrbPan.DisplaySIP = true;
			_idrbPan.InputString = _idrbPan.ConvertToInputString(_fPan);
			_positionPnl.Controls.Add(_idrbPan);

			// tilt
			_lblTilt = new System.Windows.Forms.Label();
			_lblTilt.Location = BaseGlobals.MultiAdjust(new System.Drawing.Point(xDisplaceBase-5, 105), 
				true, true, false);
			_lblTilt.Font = BaseGlobals.MultiAdjust(new System.Drawing.Font("Tahoma", 9, FontStyle.Bold), 
				true, true);
			_lblTilt.Text = QUATEVOStrings.STR("Target Y");
			_lblTilt.ForeColor = Color.White;
			_lblTilt.TextAlign = System.Drawing.ContentAlignment.TopCenter; 
			_lblTilt.Size = new Size(BaseGlobals.MultiAdjust(60, true, true), BaseGlobals.MultiAdjust(15, true, true));

			_positionPnl.Controls.Add(_lblTilt);
			
			// tilt idrb
			if (!QUATEVOProtocol.QUATEVODriver.MetricUnits)
			{
				_idrbTilt = new IncDecResBox("2000");
				_idrbTilt.Location = BaseGlobals.MultiAdjust(new System.Drawing.Point(xDisplaceBase-2, 120), 
					true, true, false);
				_idrbTilt.FieldMinValues = new double[1] { 1 };
				_idrbTilt.FieldMaxValues = new double[1] { 2000 };
				_fTilt = defaultY;
			}
			else
			{
				_idrbTilt = new IncDecResBox("609");
				_idrbTilt.Location = BaseGlobals.MultiAdjust(new System.Drawing.Point(xDisplaceBase-4, 120), 
					true, true, false);
				_idrbTilt._resolution = 0.3048;
				_idrbTilt.PrecisionFields = new int[1] { 1 };
				_idrbTilt.FieldMinValues = new double[1] { 0.3048 };
				_idrbTilt.FieldMaxValues = new double[1] { 609.6 };
				_fTilt = defaultY * 0.3048;
			}
			_idrbTilt.Visible = true;
			_idrbTilt.ReadOnly = false;
			_idrbTilt.BackColor = System.Drawing.Color.FromArgb(10, 36, 106);
			_idrbTilt.WrapFields = new bool[1] { false };
			_idrbTilt.NegativeFields = new bool[1] { true };
			_idrbTilt.DisplaySIP = true;
			_idrbTilt.InputString = _idrbTilt.ConvertToInputString(_fTilt);
			_positionPnl.Controls.Add(_idrbTilt);
			
			_lblApproachWidth1 = new System.Windows.Forms.Label();
			_lblApproachWidth1.Location = BaseGlobals.MultiAdjust(new System.Drawing.Point(0, 155), 
				true, true, false);
			_lblApproachWidth1.Font = BaseGlobals.MultiAdjust(new System.Drawing.Font("Tahoma", 9, FontStyle.Bold), 
				true, true);
			_lblApproachWidth1.Text = QUATEVOStrings.STR("Approach");
			_lblApproachWidth1.ForeColor = Color.White;
			_lblApproachWidth1.TextAlign = System.Drawing.ContentAlignment.TopCenter; 
			_lblApproachWidth1.Size = new Size(BaseGlobals.MultiAdjust(64, true, true), BaseGlobals.MultiAdjust(15, true, true));

			_positionPnl.Controls.Add(_lblApproachWidth1);
			
			_lblApproachWidth = new System.Windows.Forms.Label();
			_lblApproachWidth.Location = BaseGlobals.MultiAdjust(new System.Drawing.Point(xDisplaceBase, 170), 
				true, true, false);
			_lblApproachWidth.Font = BaseGlobals.MultiAdjust(new System.Drawing.Font("Tahoma", 9, FontStyle.Bold), 
				true, true);
			_lblApproachWidth.Text = QUATEVOStrings.STR("Width");
			_lblApproachWidth.ForeColor = Color.White;
			_lblApproachWidth.TextAlign = System.Drawing.ContentAlignment.TopCenter; 
			_lblApproachWidth.Size = new Size(BaseGlobals.MultiAdjust(50, true, true), BaseGlobals.MultiAdjust(15, true, true));

			_positionPnl.Controls.Add(_lblApproachWidth);
			
			//width idrb
			_idrbApproachWidth = new IncDecResBox("72");
			_idrbApproachWidth.Visible = true;
			_idrbApproachWidth.ReadOnly = false;
			_idrbApproachWidth.Location = BaseGlobals.MultiAdjust(new System.Drawing.Point(xDisplaceBase+5, 185), 
				true, true, false);
			_idrbApproachWidth.BackColor = System.Drawing.Color.FromArgb(10, 36, 106);
			_idrbApproachWidth.WrapFields = new bool[1] { false };
			_idrbApproachWidth.NegativeFields = new bool[1] { false };
			_idrbApproachWidth.DisplaySIP = true;
			// Width is stored in feet; the metric box shows it rounded to one decimal, so 24 feet
			// appears as 7.3 metres.
			_fWidth = 24;
			
			if (!QUATEVOProtocol.QUATEVODriver.MetricUnits)
			{
				_idrbApproachWidth._resolution = 1.0;
				_idrbApproachWidth.PrecisionFields = new int[1] { 0 };
				_idrbApproachWidth.FieldMinValues = new double[1] { 1.0 };
				_idrbApproachWidth.FieldMaxValues = new double[1] { 72 };
				_idrbApproachWidth.FieldMinValues = new double[1] { 1 };
				_idrbApproachWidth.InputString = _idrbApproachWidth.ConvertToInputString(_fWidth);
			}
			else
			{
				_idrbApproachWidth._resolution = 0.3048;
				_idrbApproachWidth.PrecisionFields = new int[1] { 1 };
				_idrbApproachWidth.FieldMinValues = new double[1] { 0.3048 };
				_idrbApproachWidth.FieldMaxValues = new double[1] { 21.9456 };
				_idrbApproachWidth.FieldMinValues = new double[1] { 0.3048 };
				_idrbApproachWidth.InputString = _idrbApproachWidth.ConvertToInputString(System.Math.Round(_fWidth * 0.3048, 1));
			}
			
			_positionPnl.Controls.Add(_idrbApproachWidth);

			/******************** DISPLAY LABELS **********************************************/
			_lblCenterlineXValue = new System.Windows.Forms.Label();
			_lblCenterlineXValue.Location = BaseGlobals.MultiAdjust(new System.Drawing.Point(xDisplaceBase-5, 225), 
				true, true, false);
			_lblCenterlineXValue.Font =BaseGlobals.MultiAdjust(new System.Drawing.Font("Tahoma", 9, FontStyle.Bold), 
				true, true);
			_lblCenterlineXValue.Text = "0";
			_lblCenterlineXValue.ForeColor = Color.LightBlue;
			_lblCenterlineXValue.TextAlign = System.Drawing.ContentAlignment.TopCenter; 
			_lblCenterlineXValue.Size = new Size(BaseGlobals.MultiAdjust(60, true, true), BaseGlobals.MultiAdjust(30, true, true));

			_positionPnl.Controls.Add(_lblCenterlineXValue);
			
			_lblCenterlineYValue = new System.Windows.Forms.Label();
			_lblCenterlineYValue.Location = BaseGlobals.MultiAdjust(new System.Drawing.Point(xDisplaceBase-5, 260), 
				true, true, false);
			_lblCenterlineYValue.Font =BaseGlobals.MultiAdjust(new System.Drawing.Font("Tahoma", 9, FontStyle.Bold), 
				true, true);
			_lblCenterlineYValue.Text = "0";
			_lblCenterlineYValue.ForeColor = Color.LightBlue;
			_lblCenterlineYValue.TextAlign = System.Drawing.ContentAlignment.TopCenter; 
			_lblCenterlineYValue.Size = new Size(BaseGlobals.MultiAdjust(60, true, true), BaseGlobals.MultiAdjust(30, true, true));

			_positionPnl.Controls.Add(_lblCenterlineYValue);
			
			// Handlers are attached only after every box has been given its starting value.
			_idrbPan._IncDecResBoxChanged += new IncDecResBox.IncDecResBoxEvent(this._Pan_IncDecResBoxChanged);
			_idrbTilt._IncDecResBoxChanged += new IncDecResBox.IncDecResBoxEvent(this._Tilt_IncDecResBoxChanged);
			_idrbRoll._IncDecResBoxChanged += new IncDecResBox.IncDecResBoxEvent(this._Roll_IncDecResBoxChanged);
			_idrbApproachWidth._IncDecResBoxChanged += new IncDecResBox.IncDecResBoxEvent(this._Width_IncDecResBoxChanged);
		}

		public void InitForm()
		{}
		
		/// <summary>
		/// Builds the frame off-screen in three steps. First the footprint is drawn into its own
		/// bitmap, sized to _bitmap minus the reference point and a 3-pixel inset (before scaling).
		/// Next it is copied onto _bitmap at the reference point, after base.OnPaint has drawn
		/// there. Finally the clip rectangle of _bitmap is copied to the screen. This method relies
		/// on OnPaintBackground having created _bitmap first.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{            
			int xReferencePt = BaseGlobals.MultiAdjust(BaseGlobals.ReferencePt.X, true, true);
			int yReferencePt = BaseGlobals.MultiAdjust(BaseGlobals.ReferencePt.Y, true, true);
			int iInsetWidth = BaseGlobals.MultiAdjust(3, true, true);
			
			Bitmap thirdBmp = new Bitmap(_bitmap.Width - xReferencePt - iInsetWidth,
				_bitmap.Height - yReferencePt - iInsetWidth);
			
			Graphics thirdGraphics = System.Drawing.Graphics.FromImage(
				(System.Drawing.Image)thirdBmp);
			
			Graphics secondGraphics = System.Drawing.Graphics.FromImage(
				(System.Drawing.Image)_bitmap);
			
			PaintEventArgs e2 = new PaintEventArgs(secondGraphics, e.ClipRectangle);
			
			// The plot bitmap is cleared to the form's white background on every paint, so no
			// earlier outlines remain.
			thirdGraphics.Clear(this.BackColor);
			
			DrawFootprint(thirdGraphics);
			
			// The base class paints into _bitmap before the plot is copied in, so the plot covers
			// anything the base draws in that area.
			base.OnPaint(e2);
			
			// Draw this final inner bitmap to members child bitmap
			secondGraphics.DrawImage((System.Drawing.Image)thirdBmp, 
				xReferencePt,
				yReferencePt);
			
			// Only the invalidated region is copied, using the same rectangle as both source and
			// destination.
			e.Graphics.DrawImage((System.Drawing.Image)_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y,
				e.ClipRectangle, System.Drawing.GraphicsUnit.Pixel);
			
			// The temporary Graphics objects and the plot bitmap are released each paint; _bitmap
			// is kept for the next one.
			thirdGraphics.Dispose();
			secondGraphics.Dispose();
			thirdBmp.Dispose();
		}
		
		/// <summary>
		/// Creates the form-sized _bitmap on first use and lets the base class paint its background
		/// into that bitmap instead of onto the screen.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (_bitmap == null)
			{
				_bitmap = new System.Drawing.Bitmap(this.Width, this.Height);
			}
			
			Graphics g = System.Drawing.Graphics.FromImage((System.Drawing.Image)_bitmap);
			PaintEventArgs e2 = new PaintEventArgs(g, e.ClipRectangle);
			base.OnPaintBackground(e2);
			g.Dispose();
		}
		
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		#endregion
		#region UserInterface

		/// <summary>
		/// Draws the whole plot into g and updates the pan and tilt labels. Everything is in feet:
		/// a is the forward target distance, b the sideways offset and x0 the height. The aim line
		/// starts at the plot origin; forward is up and 900 feet fills the plot height.
		/// </summary>
		public void DrawFootprint(Graphics g)
		{
			double xStart, yStart;
			int gridWidth = 170;
			int gridX = 0;
			int gridY = 267;
			int centerX = gridWidth / 2;
			
			double x0;
			
			// Height in feet from the setup info. It serves as the apex height both for the tilt
			// angle and for projecting the beams onto the road.
			x0 = System.Convert.ToDouble(QUATEVODriver._sensorSetupInfo._distanceAboveRoad);
			
			double a = _idrbTilt.FieldFloatValues[0];
			double b = _idrbPan.FieldFloatValues[0];
			// Metric box values are in metres; multiplying by 3.28 puts them in feet for the rest
			// of the method.
			if (QUATEVOProtocol.QUATEVODriver.MetricUnits)
			{
				b *= 3.28;
				a *= 3.28;
			}

			_fX = b;
			_fY = a;
			
			// Tilt is the negated angle atan(height / ground distance), in degrees. With height 20
			// and a target 30 feet ahead and no offset, atan(20/30) = 33.7, shown as -33.7. A
			// target at zero ground distance gives -90.
			double tilt = -(180 / Math.PI) * atan360(x0, Math.Sqrt(Math.Pow(b, 2) + Math.Pow(a, 2)));
            		// Pan is the bearing measured from straight ahead. With a=30 and b=0, atan360
            		// returns 90 degrees, so pan is 0. With a=30 and b=10 it returns 71.6, so pan
            		// is 18.4.
            		double pan = -((180 / Math.PI) * atan360(a, b) - 90.0);
			
			// Zero tilt happens only when the height is 0 and the target is away from the origin;
			// that case is shown as 0.1.
			if (tilt == 0)
			{
				tilt = .10;
			}				
			
			DrawTarget(g, _fX, _fY);
			
			// At 2000 feet or more, both labels read Inf instead of an angle.
			if (_fY < 2000)
			{
				string panString;
				string tiltString;
				
				if (!QUATEVOProtocol.QUATEVODriver.MetricUnits)
				{
					panString = Convert.ToString(System.Math.Round(_fX, 0)).PadLeft(5, ' ');
					tiltString = Convert.ToString(System.Math.Round(_fY, 0)).PadLeft(5, ' ');
				}
				else
				{
					NumberFormatInfo nfInfo = new CultureInfo(QUATEVOStrings.STR("en-US"), false).NumberFormat;
					nfInfo.NumberDecimalDigits = 1;
					panString = System.Math.Round(_fX * 0.3048, 1).ToString("F", nfInfo).PadLeft(5, ' ');
					tiltString = System.Math.Round(_fY * 0.3048, 1).ToString("F", nfInfo).PadLeft(5, ' ');
				}
				
				// Angles are shown with one decimal and a degree sign, after a translated prefix
				// and a line break.
				_lblCenterlineXValue.Text = QUATEVOStrings.STR("Pan:\n") + (pan).ToString("0.0") + "°";
				_lblCenterlineYValue.Text = QUATEVOStrings.STR("Tilt:\n") + (tilt).ToString("0.0") + "°";
			}
			else
			{
				_lblCenterlineXValue.Text = QUATEVOStrings.STR("Inf");
				_lblCenterlineYValue.Text = QUATEVOStrings.STR("Inf");
			}
			
			#region DrawingCode - Draw Scope Model
			float fontSize = 8.25F;
			Font drawFont = new Font("Tahoma", fontSize, FontStyle.Bold);
			Color color = Color.DarkGray;
			
			int imgHeight = 900;
			// Vertical scale in pixels per foot: 267 pixels span 900 feet, about 0.297.
			double ratio = (double)gridY / (double)imgHeight;
			
			// 287 feet either side of the centre fill half of the 170-pixel width; the helper
			// methods use the same figures.
			double inFeetHeight = 287f;
			
			string s;
			int inset;
			int laneInset = 15; //how many feet from vertical lines
			
			// Draws a label every 100 feet from 0 to 900, with short ticks at both side edges from
			// 272 to 287 feet out. Metric labels mark the same positions in metres, so 300 feet
			// shows as 91.
			for (int feet = 0; feet <= 9; feet++)
			{
				if (!QUATEVOProtocol.QUATEVODriver.MetricUnits)
				{
					s = (feet * 100).ToString();
				}
				else
				{
					s = Math.Round(feet * 100 * 0.3048, 0).ToString();
				}
				// Right-aligns each label by moving it 8 pixels left per extra character: "100" is
				// placed at 170 - 16 - 6 = 148.
				inset = gridWidth - ((s.Length-1) * 8) - 6;
				// Draw footprint label numbers
				BaseGlobals.DrawString(g, s, drawFont, color, inset, 
					(gridY - Convert.ToInt32(feet*100 * ratio)), false);
				
				// Draw longitudinal lines
				DrawPlotLine(g, (inFeetHeight) - laneInset, feet*100, inFeetHeight, feet*100, Color.DarkGray);
				DrawPlotLine(g, -((inFeetHeight) - laneInset), feet*100, -inFeetHeight, feet*100, Color.DarkGray);
			}

			// Draws full-width lines at 0 to -60 feet. These fall on pixel rows 267 to 285, so
			// together they paint a solid dark strip under the zero line.
			for (int feet = 0; feet > -61; feet--)
			{
				DrawPlotLine(g, -inFeetHeight, feet, inFeetHeight + 2, feet, Color.DarkGray);
			}

			// Draw footprint label numbers
			BaseGlobals.DrawString(g, "0", drawFont, Color.Black, gridWidth - 8,
				(gridY - Convert.ToInt32(ratio)), false);
			
			// The lane is drawn as two blue lines from -100 to 900 feet, half the width either
			// side of the negated lane-centre offset. An offset of 10 with a width of 24 puts them
			// at -22 and 2 feet.
			double x2 = System.Convert.ToDouble(QUATEVODriver._sensorSetupInfo._distanceToLaneCenter);
			double width = _fWidth;

			DrawPlotLine(g, -x2 - width / 2, -100, -x2 - width / 2, 
				900, Color.Blue);
			DrawPlotLine(g, -x2 + width / 2, -100, -x2 + width / 2, 
				900, Color.Blue);

			// Draws the aim line from the origin to the target. The box at the origin spans ±4 by
			// ±2 feet, which is only about 2 pixels each way.
			DrawPlotLine(g, 0, 0, _fX, _fY, Color.Black);
			DrawPlotRectangle(g, -4, -2, 4, 2, Color.Black);
			
			// alpha is how far the aim line leans away from straight down, i.e. 90 degrees minus
			// the depression angle.
			double alpha = (Math.PI / 2) - atan360(x0,
				Math.Pow(b * b + a * a, 0.5));
			
			// beta is the target bearing, from the same atan360 call that pan uses.
			double beta = atan360(a, b);

			// Draw beams at 3 distance thresholds
			double roll = _fRoll * Math.PI / 180;
			double scopeYawAngleDeg = 70.0;
			double scopePitchAngleDeg = 10.0;
			double beamRange = 3.0;
			double dirGainMax = 20.0;
			
			// Draws three outlines, for distances 3, 10 and 20. Both envelope angles grow linearly
			// with distance and double at 20. At distance 10 the factor is 1 + 7/17 = 1.41, giving
			// 98.8 by 14.1 degrees; at 20 they reach 140 by 20 degrees.
			for (int dirBeam = 0; dirBeam < 3; dirBeam++)
			{
				double thisDistance = beamRange;
				if (dirBeam == 1)
				{
					thisDistance = 10;
				}
				else if(dirBeam == 2)
				{
					thisDistance = dirGainMax;
				}
				
				double scopeYawAngleActual = scopeYawAngleDeg *
					(1 + (( (double)thisDistance - beamRange) / 
					(dirGainMax - beamRange)));
				
				double scopePitchAngleActual = scopePitchAngleDeg *
					(1 + (((double)thisDistance - beamRange) / 
					(dirGainMax - beamRange)));			
				
				double scopeYawAngleEnvelope = scopeYawAngleActual * Math.PI/ 180;
				double scopePitchAngleEnvelope = scopePitchAngleActual * Math.PI / 180;
							
				// The envelope is placed one unit below the apex. Since zStart = zEnd - 1, the
				// factor (zEnd - zStart) / zEnd cancels zEnd inside xMax and yMax. The result is
				// an ellipse at z = -1 with half-axes tan(yaw/2) and tan(pitch/2).
				double zEnd = x0;
				double xMax = zEnd * Math.Tan(scopeYawAngleEnvelope / 2.0);
				double yMax = zEnd * Math.Tan(scopePitchAngleEnvelope / 2.0);
				double zStart = zEnd - 1.0;

				double xStartLast = 0;
				double yStartLast = 0;
				
				// 361 points cover 0 to 360 degrees inclusive, so the last point repeats the first
				// and closes the outline.
				double[] xArr = new double[361];
				double[] yArr = new double[361];
				double[] zArr = new double[361];
				double[] x2Arr = new double[361];
				double[] y2Arr = new double[361];
				double[] z2Arr = new double[361];
				double[] x3Arr = new double[361];
				double[] y3Arr = new double[361];
				double[] z3Arr = new double[361];
				double[] x4Arr = new double[361];
				double[] y4Arr = new double[361];
				double[] z4Arr = new double[361];
				double[] x5Arr = new double[361];
				double[] y5Arr = new double[361];
				double[] z5Arr = new double[361];
				double[] x_plotArr = new double[361];
				double[] y_plotArr = new double[361];
				double[] z_plotArr = new double[361];
				
				double index = 0.0;
				int j = 0;
				
				while (index <= 360.0)
				{
					// Circular envelope at z_start
					xArr[j] = xMax * ((zEnd - zStart) / zEnd) * Math.Cos((index * Math.PI) / 180);
					yArr[j] = yMax * ((zEnd - zStart) / zEnd) * Math.Sin((index * Math.PI) / 180);
					zArr[j] = zStart - zEnd;
				
					// Roll beams by roll angle
					x2Arr[j] = (xArr[j] * System.Math.Cos(roll)) - (yArr[j] * Math.Sin(roll));
					y2Arr[j] = (yArr[j] * System.Math.Cos(roll)) + (xArr[j] * Math.Sin(roll));
					z2Arr[j] = zArr[j];
					
					// Pitch beams by beam angle
					x3Arr[j] = (x2Arr[j] * System.Math.Cos(alpha)) - (z2Arr[j] * Math.Sin(alpha));
					y3Arr[j] = y2Arr[j];
					z3Arr[j] = (z2Arr[j] * System.Math.Cos(alpha)) + (x2Arr[j] * Math.Sin(alpha));
					
					// Yaw beams by yaw angle
					x4Arr[j] = (x3Arr[j] * System.Math.Cos(beta)) - (y3Arr[j] * Math.Sin(beta));
					y4Arr[j] = (y3Arr[j] * System.Math.Cos(beta)) + (x3Arr[j] * Math.Sin(beta));
					z4Arr[j] = z3Arr[j];
					
					// Transform back from -X, +Y to +X, 0
					x5Arr[j] = x4Arr[j];
					y5Arr[j] = y4Arr[j];
					z5Arr[j] = z4Arr[j] + zEnd;

					// Projects the point onto the road: the ray from the apex is scaled by height
					// over depth, which here reduces to -zEnd / z4. With a positive height, points
					// level with or above the apex give a negative scale and become NaN.
					// DrawPlotLine then skips every segment touching such a point, leaving the
					// outline open where that edge never meets the road.
					double scale = -zEnd / (z5Arr[j] - zEnd);
					if (scale < 0)
					{
						scale = double.NaN;
					}
					x_plotArr[j] = x5Arr[j] * scale;
					y_plotArr[j] = y5Arr[j] * scale;
					z_plotArr[j] = 0;
				
					xStart = xStartLast;
					yStart = yStartLast;
					double xStop = x_plotArr[j];
					double yStop = y_plotArr[j];

					// No segment is drawn for the first point. Each later point joins the previous
					// one, in red, orange or yellow for distances 3, 10 and 20.
					if (index > 0.0)
					{
						if (dirBeam == 0)
						{
							DrawPlotLine(g, xStart, yStart, xStop, yStop, Color.Red);
						}
						else if (dirBeam == 1)
						{
							DrawPlotLine(g, xStart, yStart, xStop, yStop, Color.Orange);
						}
						else if (dirBeam == 2)
						{
							DrawPlotLine(g, xStart, yStart, xStop, yStop, Color.Yellow);								
						}
					}
					xStartLast = x_plotArr[j];
					yStartLast = y_plotArr[j];
					index += 1.0;
					j += 1;
				}
			}
			#endregion
			drawFont.Dispose();
		}

		/// <summary>
		/// Returns the angle of point (x, y) in radians, within -π/2 to 3π/2. For x &gt; 0 it is
		/// atan(y/x); for x &lt; 0 it adds π. On the y axis it is π/2 or 3π/2, and at the origin it
		/// is NaN. So (y=1, x=-1) gives 3π/4, while (y=-1, x=1) stays -π/4.
		/// </summary>
		public double atan360(double y, double x)
		{
			double val = double.NaN;
			if (x != 0)
			{
				val = Math.Atan(y / x);
				if (x < 0)
				{
					val += Math.PI;
				}
			}
			else if (x == 0)
			{
				if (y > 0)
				{
					val = Math.PI / 2;
				}
				else if (y < 0)
				{
					val = (3 * Math.PI) / 2;
				}
				else
				{
					val = double.NaN;
				}
			}
			return val;
		}

		/// <summary>
		/// Draws the target marker at a point given in feet, using the DrawPlotLine mapping. The
		/// marker is a white 24-pixel disc, a lime 12-pixel disc with black and green rings, and an
		/// 18-pixel crosshair. A target 30 feet ahead with no offset lands at pixel x 85, y 267 -
		/// round(8.9) = 258. NaN coordinates draw nothing.
		/// </summary>
		public void DrawTarget(Graphics g, double xStart, double yStart)
		{
			int gridWidth = 170;
			int gridX = 0;
			int gridY = 267;
			int centerX = gridWidth / 2;
			int activeGridY = gridY;
			int imgHeight = 900;
			
			double ratio = (double)gridY / (double)imgHeight;
			
			double inFeetHeight = 287;
			double widthRatio = ((gridWidth / 2) / (double)inFeetHeight);
			
			//int centerX will need to be added to for drawing points
			//int gridY will need to be subtracted from for drawing points
			//double widthRatio converts terrain positions to pixel positions

			if(!double.IsNaN(xStart) &&  !double.IsNaN(yStart))
			{
				int xStart_plot = Convert.ToInt32(Math.Round(xStart * widthRatio));
				int yStart_plot = Convert.ToInt32(Math.Round(yStart * ratio));

				int xStart_pixel = xStart_plot + centerX;
				yStart_plot = activeGridY - yStart_plot;

				int x_pixel = xStart_pixel;
				int y_pixel = yStart_plot;

				Color col = Color.Black;
				BaseGlobals.FillEllipse(g, Color.White, x_pixel - 12, y_pixel - 12, 24, 24, false);

				BaseGlobals.FillEllipse(g, Color.Lime, x_pixel - 6, y_pixel - 6, 12, 12, false);
				
				BaseGlobals.DrawEllipse(g, Color.Black, x_pixel - 5, y_pixel - 5, 10, 10, false);
				
				BaseGlobals.DrawEllipse(g, Color.LimeGreen, x_pixel - 6, y_pixel - 6, 12, 12, false);
				
				BaseGlobals.DrawLine(g, col, x_pixel - 9, y_pixel, x_pixel + 9, y_pixel, false);
				
				BaseGlobals.DrawLine(g, col, x_pixel, y_pixel + 9, x_pixel, y_pixel - 9, false);
			}
		}
		//lineStart_X, lineStart_Y, lineStop_X, lineStop_Y are actual(real world) measurements.
		public void DrawPlotLine(Graphics g, double xStart, double yStart, double xStop, double yStop, Color color)
		{
			// x is scaled by 85/287 and shifted to centre column 85; y is scaled by 267/900 and
			// flipped, so 0 feet is row 267 and 900 feet is row 0. For example, (287, 900) maps to
			// (170, 0), the top-right corner. Any NaN coordinate drops the line.
			int gridWidth = 170;
			int gridX = 0;
			int gridY = 267;
			int centerX = gridWidth / 2;
			int activeGridY = gridY;
			int imgHeight = 900;
			
			double ratio = (double)gridY / (double)imgHeight;
			
			double inFeetHeight = 287;
			double widthRatio = ((gridWidth / 2) / (double)inFeetHeight);
			
			//int centerX will need to be added to for drawing points
			//int gridY will need to be subtracted from for drawing points
			//double widthRatio converts terrain positions to pixel positions
			if(!double.IsNaN(xStart) &&  !double.IsNaN(yStart) &&  !double.IsNaN(xStop) &&  !double.IsNaN(yStop))
			{
				int xStart_plot = Convert.ToInt32(Math.Round(xStart * widthRatio));
				int yStart_plot = Convert.ToInt32(Math.Round(yStart * ratio));
				int xStop_plot = Convert.ToInt32(Math.Round(xStop * widthRatio));
				int yStop_plot = Convert.ToInt32(Math.Round(yStop * ratio));

				xStart_plot += centerX;
				
				yStart_plot = activeGridY - yStart_plot;
				xStop_plot += centerX;
				
				yStop_plot = activeGridY - yStop_plot;
				BaseGlobals.DrawLine(g, color, xStart_plot, yStart_plot, xStop_plot, yStop_plot, false);
			}
		}

		/// <summary>
		/// Fills the box between two corners given in feet, mapped as in DrawPlotLine. The smaller
		/// pixel x and y form the top-left corner and the absolute differences give the size, so
		/// the corners may be passed in either order.
		/// </summary>
		public void DrawPlotRectangle(Graphics g, double xStart, double yStart, double xStop, double yStop, Color color)
		{
			int gridWidth = 170;
			int gridX = 0;
			int gridY = 267;
			int centerX = gridWidth / 2;
			int activeGridY = gridY;
			int imgHeight = 900;
			
			double ratio = (double)gridY / (double)imgHeight;
			
			double inFeetHeight = 287;
			double widthRatio = ((gridWidth / 2) / (double)inFeetHeight);
			
			//int centerX will need to be added to for drawing points
			//int gridY will need to be subtracted from for drawing points
			//double widthRatio converts terrain positions to pixel positions
			if(!double.IsNaN(xStart) &&  !double.IsNaN(yStart) &&  !double.IsNaN(xStop) &&  !double.IsNaN(yStop))
			{
				int xStart_plot = Convert.ToInt32(Math.Round(xStart * widthRatio));
				int yStart_plot = Convert.ToInt32(Math.Round(yStart * ratio));
				int xStop_plot = Convert.ToInt32(Math.Round(xStop * widthRatio));
				int yStop_plot = Convert.ToInt32(Math.Round(yStop * ratio));

				xStart_plot += centerX;
				yStart_plot = activeGridY - yStart_plot;
				xStop_plot += centerX;
				yStop_plot = activeGridY - yStop_plot;
				int xFill;
				int yFill;
				if(xStart_plot < xStop_plot)
				{
					xFill = xStart_plot;
				}
				else
				{
					xFill = xStop_plot;
				}
				
				if(yStart_plot < yStop_plot)
				{
					yFill = yStart_plot;
				}
				else
				{
					yFill = yStop_plot;
				}

				int width = Math.Abs(xStart_plot - xStop_plot);
				int height = Math.Abs(yStart_plot - yStop_plot);

				BaseGlobals.FillRectangle(g, color, xFill, yFill, width, height, false);
			}
		}
        #endregion
        #region Events

        /// <summary>
        /// Stores the new value and schedules a repaint. DrawFootprint then reads the pan box
        /// itself when redrawing.
        /// </summary>
        private void _Pan_IncDecResBoxChanged(int field, int fieldint, double fieldfloat)
		{
			_fPan = fieldfloat;
			
			Invalidate();
		}

		/// <summary>
		/// Stores the negated value and schedules a repaint. The redraw reads the tilt box
		/// directly.
		/// </summary>
		private void _Tilt_IncDecResBoxChanged(int field, int fieldint, double fieldfloat)
		{
			_fTilt = -fieldfloat;
			
			Invalidate();
		}

		/// <summary>
		/// Keeps roll with the sign opposite to the box, as the constructor does, and repaints so
		/// the beam outlines rotate.
		/// </summary>
		private void _Roll_IncDecResBoxChanged(int field, int fieldint, double fieldfloat)
		{
			_fRoll = -fieldfloat;
			
			Invalidate();
		}

		/// <summary>
		/// Metric entries are divided by the 0.3048 resolution and rounded to whole feet: 7.3
		/// metres gives 23.95, which becomes 24.
		/// </summary>
		private void _Width_IncDecResBoxChanged(int field, int fieldint, double fieldfloat)
		{
			//turn width to feet from meters
			if (!QUATEVOProtocol.QUATEVODriver.MetricUnits)
			{
				_fWidth = fieldfloat;
			}
			else
			{
				_fWidth = System.Math.Round(fieldfloat / _idrbApproachWidth._resolution, 0);
			}
			Invalidate();
		}
        #endregion
        #region Graphical_Table_Lookup
        /// <summary>
        /// In this table, first index 0 holds default target distances and 1 holds default roll
        /// values. The second index selects an entry of _defaultOffsets and the third an entry of
        /// _defaultHeights.
        /// </summary>
        int[,,] _defaultGrid;
        int[] _defaultOffsets;
        int[] _defaultHeights;

        /// <summary>
        /// Fills the 2 x 11 x 6 table. GetDefaultsFromTable calls it the first time it finds the
        /// table missing.
        /// </summary>
        private void BuildDefaultTable()
        {
            _defaultGrid = new int[2, 11, 6];
            _defaultOffsets = new int[] { 0, 5, 10, 15, 20, 25, 30, 35, 40, 45, 50 };
            _defaultHeights = new int[] { 17, 20, 25, 30, 35, 40 };
            _defaultGrid[0, 0, 0] = 40;
            _defaultGrid[0, 0, 1] = 45;
            _defaultGrid[0, 0, 2] = 55;
            _defaultGrid[0, 0, 3] = 60;
            _defaultGrid[0, 0, 4] = 70;
            _defaultGrid[0, 0, 5] = 75;
            _defaultGrid[0, 1, 0] = 45;
            _defaultGrid[0, 1, 1] = 45;
            _defaultGrid[0, 1, 2] = 60;
            _defaultGrid[0, 1, 3] = 65;
            _defaultGrid[0, 1, 4] = 70;
            _defaultGrid[0, 1, 5] = 80;
            _defaultGrid[0, 2, 0] = 50;
            _defaultGrid[0, 2, 1] = 50;
            _defaultGrid[0, 2, 2] = 60;
            _defaultGrid[0, 2, 3] = 65;
            _defaultGrid[0, 2, 4] = 75;
            _defaultGrid[0, 2, 5] = 80;
            _defaultGrid[0, 3, 0] = 50;
            _defaultGrid[0, 3, 1] = 55;
            _defaultGrid[0, 3, 2] = 65;
            _defaultGrid[0, 3, 3] = 70;
            _defaultGrid[0, 3, 4] = 75;
            _defaultGrid[0, 3, 5] = 80;
            _defaultGrid[0, 4, 0] = 55;
            _defaultGrid[0, 4, 1] = 55;
            _defaultGrid[0, 4, 2] = 65;
            _defaultGrid[0, 4, 3] = 75;
            _defaultGrid[0, 4, 4] = 80;
            _defaultGrid[0, 4, 5] = 90;
            _defaultGrid[0, 5, 0] = 60;
            _defaultGrid[0, 5, 1] = 65;
            _defaultGrid[0, 5, 2] = 65;
            _defaultGrid[0, 5, 3] = 75;
            _defaultGrid[0, 5, 4] = 80;
            _defaultGrid[0, 5, 5] = 90;
            _defaultGrid[0, 6, 0] = 65;
            _defaultGrid[0, 6, 1] = 70;
            _defaultGrid[0, 6, 2] = 75;
            _defaultGrid[0, 6, 3] = 80;
            _defaultGrid[0, 6, 4] = 85;
            _defaultGrid[0, 6, 5] = 95;
            _defaultGrid[0, 7, 0] = 70;
            _defaultGrid[0, 7, 1] = 75;
            _defaultGrid[0, 7, 2] = 85;
            _defaultGrid[0, 7, 3] = 85;
            _defaultGrid[0, 7, 4] = 95;
            _defaultGrid[0, 7, 5] = 95;
            _defaultGrid[0, 8, 0] = 80;
            _defaultGrid[0, 8, 1] = 90;
            _defaultGrid[0, 8, 2] = 90;
            _defaultGrid[0, 8, 3] = 95;
            _defaultGrid[0, 8, 4] = 95;
            _defaultGrid[0, 8, 5] = 100;
            _defaultGrid[0, 9, 0] = 95;
            _defaultGrid[0, 9, 1] = 100;
            _defaultGrid[0, 9, 2] = 100;
            _defaultGrid[0, 9, 3] = 100;
            _defaultGrid[0, 9, 4] = 100;
            _defaultGrid[0, 9, 5] = 105;
            _defaultGrid[0, 10, 0] = 100;
            _defaultGrid[0, 10, 1] = 100;
            _defaultGrid[0, 10, 2] = 105;
            _defaultGrid[0, 10, 3] = 110;
            _defaultGrid[0, 10, 4] = 115;
            _defaultGrid[0, 10, 5] = 120;

            // Roll entries are zero for offset 0; in every other row they fall as height rises.
            _defaultGrid[1, 0, 0] = 0;
            _defaultGrid[1, 0, 1] = 0;
            _defaultGrid[1, 0, 2] = 0;
            _defaultGrid[1, 0, 3] = 0;
            _defaultGrid[1, 0, 4] = 0;
            _defaultGrid[1, 0, 5] = 0;
            _defaultGrid[1, 1, 0] = 19;
            _defaultGrid[1, 1, 1] = 16;
            _defaultGrid[1, 1, 2] = 13;
            _defaultGrid[1, 1, 3] = 12;
            _defaultGrid[1, 1, 4] = 10;
            _defaultGrid[1, 1, 5] = 9;
            _defaultGrid[1, 2, 0] = 35;
            _defaultGrid[1, 2, 1] = 31;
            _defaultGrid[1, 2, 2] = 25;
            _defaultGrid[1, 2, 3] = 22;
            _defaultGrid[1, 2, 4] = 19;
            _defaultGrid[1, 2, 5] = 17;
            _defaultGrid[1, 3, 0] = 47;
            _defaultGrid[1, 3, 1] = 42;
            _defaultGrid[1, 3, 2] = 36;
            _defaultGrid[1, 3, 3] = 32;
            _defaultGrid[1, 3, 4] = 28;
            _defaultGrid[1, 3, 5] = 24;
            _defaultGrid[1, 4, 0] = 56;
            _defaultGrid[1, 4, 1] = 51;
            _defaultGrid[1, 4, 2] = 44;
            _defaultGrid[1, 4, 3] = 39;
            _defaultGrid[1, 4, 4] = 35;
            _defaultGrid[1, 4, 5] = 32;
            _defaultGrid[1, 5, 0] = 62;
            _defaultGrid[1, 5, 1] = 57;
            _defaultGrid[1, 5, 2] = 51;
            _defaultGrid[1, 5, 3] = 46;
            _defaultGrid[1, 5, 4] = 41;
            _defaultGrid[1, 5, 5] = 38;
            _defaultGrid[1, 6, 0] = 67;
            _defaultGrid[1, 6, 1] = 63;
            _defaultGrid[1, 6, 2] = 56;
            _defaultGrid[1, 6, 3] = 51;
            _defaultGrid[1, 6, 4] = 47;
            _defaultGrid[1, 6, 5] = 43;
            _defaultGrid[1, 7, 0] = 71;
            _defaultGrid[1, 7, 1] = 67;
            _defaultGrid[1, 7, 2] = 61;
            _defaultGrid[1, 7, 3] = 56;
            _defaultGrid[1, 7, 4] = 52;
            _defaultGrid[1, 7, 5] = 48;
            _defaultGrid[1, 8, 0] = 74;
            _defaultGrid[1, 8, 1] = 71;
            _defaultGrid[1, 8, 2] = 65;
            _defaultGrid[1, 8, 3] = 60;
            _defaultGrid[1, 8, 4] = 57;
            _defaultGrid[1, 8, 5] = 52;
            _defaultGrid[1, 9, 0] = 76;
            _defaultGrid[1, 9, 1] = 73;
            _defaultGrid[1, 9, 2] = 68;
            _defaultGrid[1, 9, 3] = 64;
            _defaultGrid[1, 9, 4] = 59;
            _defaultGrid[1, 9, 5] = 56;
            _defaultGrid[1, 10, 0] = 78;
            _defaultGrid[1, 10, 1] = 76;
            _defaultGrid[1, 10, 2] = 71;
            _defaultGrid[1, 10, 3] = 66;
            _defaultGrid[1, 10, 4] = 62;
            _defaultGrid[1, 10, 5] = 59;
        }

        /// <summary>
        /// Finds the height column and offset row nearest to the absolute height and offset, then
        /// returns the stored distance and roll. Roll takes the sign of the offset. Values beyond
        /// either end use the last entry, so a height of 60 uses 40. For example, height 25 and
        /// offset -10 select indices 2 and 2, giving defaultY 60 and defaultRoll -25.
        /// </summary>
        private void GetDefaultsFromTable(ref int defaultY, ref int defaultRoll)
        {
            if (_defaultGrid == null)
            {
                BuildDefaultTable();
            }
            int height = QUATEVODriver._sensorSetupInfo._distanceAboveRoad;
            int offset = QUATEVODriver._sensorSetupInfo._distanceToLaneCenter;
            int heightIndex = 0;
            int offsetIndex = 0;
            int differenceVal = int.MaxValue;
            for (int i = 0; i < _defaultHeights.Length; i++)
            {
                // For example, a height of 22 is 2 from 20 and 3 from 25, so column 1 is chosen.
                if ((System.Math.Abs(System.Math.Abs(height) - _defaultHeights[i])) < differenceVal)
                {
                    differenceVal = System.Math.Abs(System.Math.Abs(height) - _defaultHeights[i]);
                    heightIndex = i;
                }
            }
            // Reset so the offset search does not compete with the smallest height difference left
            // over from the first loop.
            differenceVal = int.MaxValue;
            for (int i = 0; i < _defaultOffsets.Length; i++)
            {
                if ((System.Math.Abs(System.Math.Abs(offset) - _defaultOffsets[i])) < differenceVal)
                {
                    differenceVal = System.Math.Abs(System.Math.Abs(offset) - _defaultOffsets[i]);
                    offsetIndex = i;
                }
            }
            defaultY = _defaultGrid[0, offsetIndex, heightIndex];
            defaultRoll = _defaultGrid[1, offsetIndex, heightIndex];
            if (offset < 0)
            {
                defaultRoll = (defaultRoll * -1);
            }
        }
        #endregion
    }
}
