using System.Drawing;
using System.Windows.Forms;
using QUATEVOProtocol;
using QUATEVOLanguage;
using LorvoRa;

namespace QUATEVOJobs
{
    /// <summary>
    /// Summary description for BasicFiltersPopup.
    /// </summary>
    public class BasicFiltersPopup : BaseDlgBox
    {
        /// <summary>
        /// The zone being edited.
        /// </summary>
        private Zone _zone;

        /// <summary>
        /// The number of the zone in the array that holds it.
        /// </summary>
        private int _zoneNumber;

        /// <summary>
        /// Whether the mouse has been pressed.
        /// </summary>
        private bool _mouseDown;

        /// <summary>
        /// Box for the speed.
        /// </summary>
        private IncDecBox _speedBox;

        /// <summary>
        /// Minimum ETA box.
        /// </summary>
        private IncDecBox _etaMinBox;

        /// <summary>
        /// Maximum ETA box.
        /// </summary>
        private IncDecBox _etaMaxBox;

        /// <summary>
        /// Label containing the - symbol.
        /// </summary>
        private LabelINF _labelINF;

        /// <summary>
        /// zonenumber is 0-based; the title shows it 1-based.
        /// </summary>
        public BasicFiltersPopup(Zone zone, int zonenumber)
        {
            _zoneNumber = zonenumber;
            Title = QUATEVOLanguage.QUATEVOStrings.STR("Edit Basic Filters - Zone") + (zonenumber + 1).ToString();
            ShowTitleBar = true;


            if (QUATEVODriver.MetricUnits)
            {
                // The pattern string sets the box width for the widest value, and the input string
                // fills the min and max fields, whose upper limit is 161 kph or 100 mph.
                _speedBox = new IncDecBox("161 - 161 ");
                _speedBox.InputString = "1 - 161";
            }
            else
            {
                _speedBox = new IncDecBox("100 - 100 ");
                _speedBox.InputString = "1 - 100";
            }
            _speedBox.FieldMinValues = new double[2] { 1, 1 };
            _speedBox.IncDecBoxChanged += new IncDecBox.IncDecBoxEvent(SpeedBoxChanged);
            _speedBox.Location = BaseGlobals.MultiAdjust(new Point(105, 35), true, true, false);

            _etaMinBox = new IncDecBox("25");
            // One decimal place, so ETA steps by tenths of a second.
            _etaMinBox.PrecisionFields = new int[1] { 1 }; //first one is the 1/10ths place
            // 25.5 is the top ETA value and is shown as INF through the overlay label.
            _etaMinBox.FieldMaxValues = new double[1] { 25.5f };
            _etaMinBox.FieldMinValues = new double[1] { 0.1 };
            _etaMinBox.IncDecBoxChanged += new IncDecBox.IncDecBoxEvent(ETAMinBoxChanged);
            // These starting values are overwritten by PopulateInputBoxes once the zone is known.
            _etaMinBox.InputString = "0";
            _etaMinBox.Location = BaseGlobals.MultiAdjust(new Point(100, 79), true, true, false);

            _etaMaxBox = new IncDecBox("25");
            _etaMaxBox.PrecisionFields = new int[1] { 1 };
            _etaMaxBox.FieldMaxValues = new double[1] { 25.5f };
            _etaMaxBox.FieldMinValues = new double[1] { 0.1 };
            _etaMaxBox.IncDecBoxChanged += new IncDecBox.IncDecBoxEvent(ETAMaxBoxChanged);
            _etaMaxBox.InputString = "25.5";
            _etaMaxBox.Location = BaseGlobals.MultiAdjust(new Point(150, 79), true, true, false);

            Controls.Add(_speedBox);
            Controls.Add(_etaMinBox);
            Controls.Add(_etaMaxBox);

            // Init our special INF overlay label			
            this._labelINF = new LabelINF(BaseGlobals.FullFramework);
            this._labelINF.Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), true, true);
            this._labelINF.Text = QUATEVOLanguage.QUATEVOStrings.STR("INF");
            int gx = 7;
            int width = 25;
            // Without the full framework the label is moved one pixel left and made one wider to
            // cover the same digits.
            if (!BaseGlobals.FullFramework)
            {
                gx -= 1;
                width += 1;
            }
            this._labelINF.Bounds = BaseGlobals.MultiAdjust(new Rectangle(gx, 3, width, 15), true, true, false);
            this._labelINF.BackColor = Color.White;
            // The INF label is a child of the max ETA box so it overlays that box's digits when
            // shown.
            this._etaMaxBox.Controls.Add(this._labelINF);
            this._labelINF.Visible = false;
            this._labelINF.BringToFront();

            // The zone is set before the boxes are filled because PopulateInputBoxes reads it.
            CurrentZone = zone;
            PopulateInputBoxes();

            this.Width = (int)BaseGlobals.MultiAdjust(208, true, true);
            this.Height = (int)BaseGlobals.MultiAdjust(120, true, true);

        }

        /// <summary>
        /// The zone being edited.
        /// </summary>
        public Zone CurrentZone
        {
            get
            {
                return _zone;
            }
            set
            {
                _zone = value;
            }
        }

        /// <summary>
        /// The zone number being edited.
        /// </summary>
        public int ZoneNumber
        {
            get
            {
                return _zoneNumber;
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // The size is reapplied on every background paint, so outside changes to the size do
            // not stay.
            this.Width = (int)BaseGlobals.MultiAdjust(208, true, true);
            this.Height = (int)BaseGlobals.MultiAdjust(120, true, true);
            base.OnPaintBackground(e);
        }

        /// <summary>
        /// Draw the form
        /// </summary>
        /// <param name="e">Paint event arguments.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Graphics.FromImage(_bitmap);

            Font fontTahomaFnt = new Font("Tahoma", 8, FontStyle.Bold);
            Font smallTahomaFnt = new Font("Tahoma", 7, FontStyle.Bold);

            Color fontColor = Color.Black;
            Color whiteColor = Color.White;
            Color lightGrayColor = Color.LightGray;

            string win = QUATEVOLanguage.QUATEVOStrings.STR("Speed (mph):");
            if (QUATEVODriver.MetricUnits)
            {
                win = QUATEVOLanguage.QUATEVOStrings.STR("Speed (kph):");
            }
            BaseGlobals.DrawString(g, win, fontTahomaFnt, fontColor, 19, 38, false);
            win = QUATEVOLanguage.QUATEVOStrings.STR("min  -  max");
            BaseGlobals.DrawString(g, win, smallTahomaFnt, fontColor, 113, 22, false);

            BaseGlobals.DrawLine(g, lightGrayColor, 6, 62, 201, 62, false);

            BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("ETA (seconds):"), fontTahomaFnt, fontColor, 10, 82, false);
            win = QUATEVOLanguage.QUATEVOStrings.STR("min    -    max");
            BaseGlobals.DrawString(g, win, smallTahomaFnt, fontColor, 110, 66, false);

            base.OnPaint(e);

            g.Dispose();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
        }

        // OnMouseUp - process a mouse up event
        // Parms:	e - Mouse event arguments
        // Returns: None
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            _mouseDown = false;
        }

        /// <summary>
        /// Callback when the speed box is changed.
        /// </summary>
        /// <param name="field">Which field was changed.</param>
        /// <param name="val">The integer version of the box.</param>
        /// <param name="fval">The float version of the box.</param>
        private void SpeedBoxChanged(int field, int val, double fval)
        {
            // A min above the max, or a max below the min, sets both fields to the value just
            // entered, keeping min no greater than max.
            if ((field == 0) && (val > _speedBox.FieldValues[1]))
            {
                string tempStr = _speedBox.FieldStrings[0];
                // InputString takes the fields back to back, so repeating one field's string
                // writes it into both.
                _speedBox.InputString = tempStr + tempStr;
            }
            else
                if ((field == 1) && (val < _speedBox.FieldValues[0]))
                {
                    string tempStr = _speedBox.FieldStrings[1];
                    _speedBox.InputString = tempStr + tempStr;
                }

            if (QUATEVODriver.MetricUnits)
            {
                // The zone holds mph; kph is converted back with 0.6214 and rounded, e.g. 48 kph
                // gives 30 mph.
                _zone.MinSpeed = (int)((_speedBox.FieldValues[0] * (double)0.6214f) + 0.5);
                _zone.MaxSpeed = (int)((_speedBox.FieldValues[1] * (double)0.6214f) + 0.5);
            }
            else
            {
                _zone.MinSpeed = _speedBox.FieldValues[0];
                _zone.MaxSpeed = _speedBox.FieldValues[1];
            }
        }

        /// <summary>
        /// Callback if the ETA min box is changed.
        /// </summary>
        /// <param name="field">Which field was changed.</param>
        /// <param name="val">The integer version of the value in the box.</param>
        /// <param name="fval">The float version of the value in the box.</param>
        private void ETAMinBoxChanged(int field, int val, double fval)
        {
            // A min above the max is replaced with the max value, so min never exceeds max.
            if (fval > _etaMaxBox.FieldFloatValues[0])
            {
                string tempStr = _etaMaxBox.FieldStrings[0];
                _etaMinBox.InputString = (tempStr + tempStr);
            }
            _zone.MinETA = (float)_etaMinBox.FieldFloatValues[0];
            _zone.MaxETA = (float)_etaMaxBox.FieldFloatValues[0];

            _labelINF.Visible = false;
            // Exact float compare against 25.5; the value comes from a one-decimal box capped at
            // 25.5, so the top value matches.
            if (_zone.MaxETA == 25.5f)
            {
                _labelINF.Visible = true;
            }
        }

        /// <summary>
        /// Callback if the etaMax box is changed.
        /// </summary>
        /// <param name="field">Field changed.</param>
        /// <param name="val">Integer value of the field.</param>
        /// <param name="fval">Floating point value of the field.</param>
        private void ETAMaxBoxChanged(int field, int val, double fval)
        {
            // A max below the min is replaced with the min value.
            if (fval < _etaMinBox.FieldFloatValues[0])
            {
                string tempStr = _etaMinBox.FieldStrings[0];
                _etaMaxBox.InputString = (tempStr + tempStr);
            }
            _zone.MinETA = (float)_etaMinBox.FieldFloatValues[0];
            _zone.MaxETA = (float)_etaMaxBox.FieldFloatValues[0];

            _labelINF.Visible = false;
            if (_zone.MaxETA == 25.5f)
            {
                _labelINF.Visible = true;
            }
        }

        /// <summary>
        /// Populate the input boxes.
        /// </summary>
        private void PopulateInputBoxes()
        {
            int minSpeed = 0;
            int maxSpeed = 0;
            float minETA = 0;
            float maxETA = 0;

            // A null zone fills the boxes with zeros.
            if (_zone != null)
            {
                minSpeed = _zone.MinSpeed;
                maxSpeed = _zone.MaxSpeed;
                if (QUATEVODriver.MetricUnits)
                {
                    minSpeed = (int)((minSpeed * (float)1.6093) + 0.5);
                    maxSpeed = (int)((maxSpeed * (float)1.6093) + 0.5);
                }

                minETA = _zone.MinETA;
                maxETA = _zone.MaxETA;
            }

            // Each speed is padded to three digits because the box reads the fields by position,
            // e.g. 30 and 65 give "030065".
            _speedBox.InputString = minSpeed.ToString().PadLeft(3, '0') + maxSpeed.ToString().PadLeft(3, '0');

            // ETA is padded to four characters, e.g. 2.5 gives "02.5".
            string tempStr = minETA.ToString("0.0").PadLeft(4, '0');
            _etaMinBox.InputString = tempStr;
            tempStr = maxETA.ToString("0.0").PadLeft(4, '0');
            _etaMaxBox.InputString = tempStr;
            _labelINF.Visible = false;
            // The string check matches only 25.5, the top ETA value.
            if (tempStr == "25.5") //is infinity
            {
                _labelINF.Visible = true;
            }

        }
    }
}
