/*
 * Builds the Setup Channels form's controls and draws the text summaries of the current zone's
 * filters. AddControls creates each control and gives it a rectangle or point passed through
 * BaseGlobals.MultiAdjust. It hooks the control's change and focus events to the form's handlers
 * and adds it to the form's Controls, except for the overlay label, which goes inside the max box.
 * Limits and starting values for the discovery and range boxes come from the sensor's distance to
 * the stop bar and its beam direction, in feet or converted to meters. CenterFilterStrings reads
 * CurrentZone and draws one filter's value centered in a fixed horizontal span.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using LorvoRa;

using QUATEVOProtocol;

using QUATEVOLanguage;

namespace QUATEVOJobs
{
    /// <summary>
    /// QUATEVO Setup Channels form.
    /// </summary>
    public partial class SetupChannelsForm : BaseForm
    {
        private void AddControls()
        {

            // The OK/Undo/Cancel bar sits at (25, 275) on this form, and its clicks go to
            // OKUndoCancelClick.
            _okUndoCancel = new OKUndoCancel(new Point(25, 275), this);
            _okUndoCancel.OKUndoCancelClick +=
                new OKUndoCancel.OKUndoCancelEvent(OKUndoCancelClick);

            _channelEnabledCheck = new CALDAVIOBaseCheckBox(1);
            _channelEnabledCheck.Font = _channelFont;
            _channelEnabledCheck.Text = QUATEVOStrings.STR("Enabled");
            // Bounds is passed through MultiAdjust, but TextBounds gets the same rectangle
            // unadjusted. Every check box in this method follows this pattern.
            _channelEnabledCheck.Bounds = BaseGlobals.MultiAdjust(
                new Rectangle(16, 75, 68, 15), true, true, true);
            _channelEnabledCheck.TextBounds = new Rectangle(16, 75, 68, 15);
            _channelEnabledCheck.ForeColor = Color.Black;
            // Every check box in this method reports to the one CheckStateChanged handler, and
            // every control reports focus to FocusChanged.
            _channelEnabledCheck.CheckStateChanged +=
                new CALDAVIOBaseCheckBox.CheckBoxEvent(CheckStateChanged);
            _channelEnabledCheck.GotFocus += new EventHandler(FocusChanged);
            Controls.Add(_channelEnabledCheck);

            _maxLatchedCheck = new CALDAVIOBaseCheckBox(2);
            // The latched check box starts at x 116, or x 112 when BaseGlobals.FullFramework is
            // false.
            int xloc = 116;
            if (!BaseGlobals.FullFramework)
            {
                xloc -= 4;
            }
            _maxLatchedCheck.Bounds = BaseGlobals.MultiAdjust(
                 new Rectangle(xloc, 75, 15, 15), true, true, true);
            _maxLatchedCheck.TextBounds = new Rectangle(xloc, 75, 15, 15);
            _maxLatchedCheck.ForeColor = Color.Black;
            _maxLatchedCheck.CheckStateChanged +=
                new CALDAVIOBaseCheckBox.CheckBoxEvent(CheckStateChanged);
            _maxLatchedCheck.GotFocus += new EventHandler(FocusChanged);
            Controls.Add(_maxLatchedCheck);

            // sp moves the delay, extend and max boxes 2 pixels to the right when running on the
            // full framework, so the delay box goes from 177 to 179.
            int sp = 0;
            if (BaseGlobals.FullFramework)
            {
                sp = 2;
            }
            // The delay box is built from the template "25" and has one field, with precision 1
            // and wrapping on. The extend box below is set up the same way, one row lower.
            _delayIncDec = new IncDecBox("25");
            _delayIncDec.PrecisionFields = new int[] { 1 };
            _delayIncDec.WrapFields = new bool[] { true };
            _delayIncDec.Location = BaseGlobals.MultiAdjust(
                 new Point(177 + sp, 26), true, true, true);
            _delayIncDec.Visible = true;
            _delayIncDec.IncDecBoxChanged +=
                new IncDecBox.IncDecBoxEvent(DelayIncDecChanged);
            _delayIncDec.GotFocus += new EventHandler(FocusChanged);
            Controls.Add(_delayIncDec);

            _extendIncDec = new IncDecBox("25");
            _extendIncDec.PrecisionFields = new int[] { 1 };
            _extendIncDec.WrapFields = new bool[] { true };
            _extendIncDec.Location = BaseGlobals.MultiAdjust(
                new Point(177 + sp, 49), true, true, true);
            _extendIncDec.Visible = true;
            _extendIncDec.IncDecBoxChanged +=
                new IncDecBox.IncDecBoxEvent(ExtendIncDecChanged);
            _extendIncDec.GotFocus += new EventHandler(FocusChanged);
            Controls.Add(_extendIncDec);

            // The max box has no PrecisionFields. It starts at "001 " and its first field's
            // minimum is set to 1.
            _maxIncDec = new IncDecBox("120 ");
            _maxIncDec.WrapFields = new bool[] { true };
            _maxIncDec.Location = BaseGlobals.MultiAdjust(
                new Point(175 + sp, 72), true, true, true);

            _maxIncDec.InputString = "001 ";
            // This indexes an existing FieldMinValues array rather than assigning a new one, so
            // the IncDecBox constructor must already have sized it for the template's fields.
            _maxIncDec.FieldMinValues[0] = 1;
            _maxIncDec.IncDecBoxChanged +=
                new IncDecBox.IncDecBoxEvent(MaxIncDecChanged);
            _maxIncDec.GotFocus += new EventHandler(FocusChanged);
            Controls.Add(_maxIncDec);

            // Finds location of overlay on "Latched mode extension" Inc/Dec box and blocks underlying chars.
            _label = new LabelINF(BaseGlobals.FullFramework);
            _label.Font = _channelFont;
            _label.Text = "0";

            // The overlay label is placed at x 28 with width 8 on the full framework, and at x 26
            // with width 9 otherwise.
            xloc = 28;
            int width = 8;
            if (!BaseGlobals.FullFramework)
            {
                xloc -= 2;
                width += 1;
            }
            // Unlike the other MultiAdjust calls here, the third flag is false.
            _label.Bounds = BaseGlobals.MultiAdjust(new Rectangle(xloc, 3, width, 15), true, true, false);
            _label.BackColor = Color.White;

            // The label is a child of _maxIncDec, not of the form, so its bounds are measured from
            // the box's own corner. BringToFront keeps it above the box's other contents.
            _maxIncDec.Controls.Add(_label);
            _label.BringToFront();

            // The channel name box allows at most 8 characters and starts with the localized
            // default name.
            _nameText = new CALDAVIOBaseTextBox();
            _nameText.DisplaySIP = true;
            _nameText.Bounds = BaseGlobals.MultiAdjust(
                new Rectangle(40, 26, 84, 21), true, true, true);
            _nameText.Visible = true;
            _nameText.Font = BaseGlobals.MultiAdjust(_channelFont, true, true);
            _nameText.Text = QUATEVOStrings.STR("CHANNEL1");
            _nameText.MaxLength = 8;
            _nameText.TextChanged += new EventHandler(NameTextChanged);
            _nameText.GotFocus += new EventHandler(FocusChanged);
            Controls.Add(_nameText);

            // The item order sets the meaning of each index: Simple 0, Normal 1, Latched 2, Pulse
            // 3. Priority (4) and Priority+ (5) exist only when _sensorEdition is "Extended".
            _typeCombo = new ComboBox();
            _typeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            _typeCombo.Items.Add(QUATEVOStrings.STR("Simple")); //Simple
            _typeCombo.Items.Add(QUATEVOStrings.STR("Normal")); //Normal
            _typeCombo.Items.Add(QUATEVOStrings.STR("Latched")); //Latched
            _typeCombo.Items.Add(QUATEVOStrings.STR("Pulse")); //Pulse
            if (QUATEVODriver._sensorEdition == "Extended")
            {
                _typeCombo.Items.Add(QUATEVOStrings.STR("Priority")); //Priority
                // Priority+ is offered when the backdoor is enabled, or when the first channel is
                // already a priority combo channel. Because of the short-circuit, _channels[0] is
                // read only when BackdoorEnabled is false, and then _channels must hold at least
                // one entry.
                if (QUATEVODriver.BackdoorEnabled ||
                    (_channels[0].Type == ChannelType.priority && _channels[0].ComboChannel))
                {
                    _typeCombo.Items.Add(QUATEVOStrings.STR("Priority+"));
                }
            }
            // The initial selection is made before SelectedIndexChanged is hooked, so
            // TypeComboChanged does not run for it. The logic combo below follows the same order.
            _typeCombo.SelectedIndex = 0;
            _typeCombo.Font = BaseGlobals.MultiAdjust(_channelFont, true, true);
            _typeCombo.Bounds = BaseGlobals.MultiAdjust(
                new Rectangle(40, 49, 76, 21), true, true, true);
            _typeCombo.Visible = true;
            _typeCombo.SelectedIndexChanged +=
                new EventHandler(TypeComboChanged);
            _typeCombo.GotFocus += new EventHandler(FocusChanged);
            Controls.Add(_typeCombo);

            // The alert enable box has empty text.
            _alertEnabledCheck = new CALDAVIOBaseCheckBox(3);
            _alertEnabledCheck.Font = _alertFont;
            _alertEnabledCheck.Text = "";
            _alertEnabledCheck.Bounds = BaseGlobals.MultiAdjust(
                new Rectangle(26, 137, 15, 15), true, true, true);
            _alertEnabledCheck.TextBounds = new Rectangle(26, 137, 15, 15);
            _alertEnabledCheck.ForeColor = Color.Black;
            _alertEnabledCheck.CheckStateChanged +=
                new CALDAVIOBaseCheckBox.CheckBoxEvent(CheckStateChanged);
            _alertEnabledCheck.GotFocus += new EventHandler(FocusChanged);
            Controls.Add(_alertEnabledCheck);

            // OR is index 0 and AND is index 1, and OR is selected first.
            _logicCombo = new ComboBox();
            _logicCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            _logicCombo.Items.Add(QUATEVOStrings.STR("OR"));
            _logicCombo.Items.Add(QUATEVOStrings.STR("AND"));
            _logicCombo.SelectedIndex = 0;
            _logicCombo.Font = BaseGlobals.MultiAdjust(_alertFont, true, true);
            _logicCombo.Bounds = BaseGlobals.MultiAdjust(
                new Rectangle(69, 134, 49, 18), true, true, true);
            _logicCombo.Visible = true;
            _logicCombo.SelectedIndexChanged +=
                new EventHandler(LogicComboChanged);
            _logicCombo.GotFocus += new EventHandler(FocusChanged);
            Controls.Add(_logicCombo);

            // When BaseGlobals.FullFramework is false, offset and yOffset move the alert and zone
            // check boxes one pixel left and one pixel up.
            int offset = 0;
            int yOffset = 0;
            if (!BaseGlobals.FullFramework)
            {
                offset = -1;
                yOffset = -1;
            }

            // The four invert boxes sit 24 pixels apart, at x 136, 160, 184 and 208 before the
            // offset is applied.
            _z1InvertCheck = new CALDAVIOBaseCheckBox(4);
            _z1InvertCheck.Font = _alertFont;
            _z1InvertCheck.Text = "";
            _z1InvertCheck.Bounds = BaseGlobals.MultiAdjust(
                new Rectangle(136 + offset, 137 + yOffset, 15, 15), true, true, true);
            _z1InvertCheck.TextBounds = new Rectangle(136 + offset, 137 + yOffset, 15, 15);
            _z1InvertCheck.ForeColor = Color.Black;
            _z1InvertCheck.CheckStateChanged +=
                new CALDAVIOBaseCheckBox.CheckBoxEvent(CheckStateChanged);
            _z1InvertCheck.GotFocus += new EventHandler(FocusChanged);
            Controls.Add(_z1InvertCheck);

            _z2InvertCheck = new CALDAVIOBaseCheckBox(5);
            _z2InvertCheck.Font = _alertFont;
            _z2InvertCheck.Text = "";
            _z2InvertCheck.Bounds = BaseGlobals.MultiAdjust(
                new Rectangle(160 + offset, 137 + yOffset, 15, 15), true, true, true);
            _z2InvertCheck.TextBounds = new Rectangle(160 + offset, 137 + yOffset, 15, 15);
            _z2InvertCheck.ForeColor = Color.Black;
            _z2InvertCheck.CheckStateChanged +=
                new CALDAVIOBaseCheckBox.CheckBoxEvent(CheckStateChanged);
            _z2InvertCheck.GotFocus += new EventHandler(FocusChanged);
            Controls.Add(_z2InvertCheck);

            _z3InvertCheck = new CALDAVIOBaseCheckBox(6);
            _z3InvertCheck.Font = _alertFont;
            _z3InvertCheck.Text = "";
            _z3InvertCheck.Bounds = BaseGlobals.MultiAdjust(
                new Rectangle(184 + offset, 137 + yOffset, 15, 15), true, true, true);
            _z3InvertCheck.TextBounds = new Rectangle(184 + offset, 137 + yOffset, 15, 15);
            _z3InvertCheck.ForeColor = Color.Black;
            _z3InvertCheck.CheckStateChanged +=
                new CALDAVIOBaseCheckBox.CheckBoxEvent(CheckStateChanged);
            _z3InvertCheck.GotFocus += new EventHandler(FocusChanged);
            Controls.Add(_z3InvertCheck);

            _z4InvertCheck = new CALDAVIOBaseCheckBox(7);
            _z4InvertCheck.Font = _alertFont;
            _z4InvertCheck.Text = "";
            _z4InvertCheck.Bounds = BaseGlobals.MultiAdjust(
                new Rectangle(208 + offset, 137 + yOffset, 15, 15), true, true, true);
            _z4InvertCheck.TextBounds = new Rectangle(208 + offset, 137 + yOffset, 15, 15);
            _z4InvertCheck.ForeColor = Color.Black;
            _z4InvertCheck.CheckStateChanged +=
                new CALDAVIOBaseCheckBox.CheckBoxEvent(CheckStateChanged);
            _z4InvertCheck.GotFocus += new EventHandler(FocusChanged);
            Controls.Add(_z4InvertCheck);


            // The zone enable box is created and wired here, but this method does not add it to
            // Controls.
            _zoneEnabledCheck = new CALDAVIOBaseCheckBox(8);
            _zoneEnabledCheck.Font = _zoneFont;
            _zoneEnabledCheck.Text = QUATEVOStrings.STR("Enabled");
            _zoneEnabledCheck.Bounds = BaseGlobals.MultiAdjust(
                new Rectangle(102, 162, 68, 15), true, true, true);
            _zoneEnabledCheck.TextBounds = new Rectangle(102, 162, 68, 15);
            _zoneEnabledCheck.ForeColor = Color.Black;
            _zoneEnabledCheck.CheckStateChanged +=
                new CALDAVIOBaseCheckBox.CheckBoxEvent(CheckStateChanged);
            _zoneEnabledCheck.GotFocus += new EventHandler(FocusChanged);

            // The range check starts hidden. Its TextBounds are the same as the speed check's
            // bounds, not its own.
            _rangeCheck = new CALDAVIOBaseCheckBox(9);
            _rangeCheck.Font = _zoneFont;
            _rangeCheck.Bounds = BaseGlobals.MultiAdjust(
                new Rectangle(23 + offset, 120 + yOffset, 15, 15), true, true, true);
            _rangeCheck.TextBounds = new Rectangle(60 + offset, 182 + yOffset, 15, 15);
            _rangeCheck.ForeColor = Color.Black;
            _rangeCheck.CheckStateChanged +=
                new CALDAVIOBaseCheckBox.CheckBoxEvent(CheckStateChanged);
            _rangeCheck.GotFocus += new EventHandler(FocusChanged);
            _rangeCheck.Visible = false;
            Controls.Add(_rangeCheck);

            _speedCheck = new CALDAVIOBaseCheckBox(9);
            _speedCheck.Font = _zoneFont;
            _speedCheck.Bounds = BaseGlobals.MultiAdjust(
                new Rectangle(60 + offset, 182 + yOffset, 15, 15), true, true, true);
            _speedCheck.TextBounds = new Rectangle(60 + offset, 182 + yOffset, 15, 15);
            _speedCheck.ForeColor = Color.Black;
            _speedCheck.CheckStateChanged +=
                new CALDAVIOBaseCheckBox.CheckBoxEvent(CheckStateChanged);
            _speedCheck.GotFocus += new EventHandler(FocusChanged);
            Controls.Add(_speedCheck);

            // Distance to the stop bar is the base for every limit below. It is kept in
            // _sensorDistance for the rest of the form.
            _sensorDistance = QUATEVODriver._sensorSetupInfo._distanceToStopBar;
            SensorSetupInfo.BeamDirection bd =
                QUATEVODriver._sensorSetupInfo._beamDirection;
            SensorSetupInfo.TrafficDirection td =
                QUATEVODriver._sensorSetupInfo._trafficDirection;
            int discoveryStart = 0, discoveryEnd = 0;
            int rbDistance = 0, lbDistance = 0;

            // rangeNeg holds one flag for each field of the range box, and speedNeg holds the
            // single flag for the discovery box.
            float feetToMeters = 0, metersToFeet = 0;
            bool[] rangeNeg = new bool[2];
            bool[] speedNeg = new bool[1];
            speedNeg[0] = false;
            //only lt speed can be negative
            if (bd == SensorSetupInfo.BeamDirection.Ltbeam)
            {
                // Example: with a distance of -60, -60 + 50 = -10 is below 0, so the first range
                // flag and the discovery flag are set. Then -60 + 55 = -5 is also below 0, so the
                // second range flag is set too. With -52, only the first test passes, because -52
                // + 55 = 3.
                if ((_sensorDistance + 50) < 0)
                {
                    rangeNeg[0] = true;
                    speedNeg[0] = true;
                    if ((_sensorDistance + 55) < 0)
                    {
                        //we'll only display up to 45 feet before stop bar
                        rangeNeg[1] = true;
                    }
                }
                // For the left beam, the limits grow away from the stop bar. With a distance of
                // -60: discoveryStart -10, discoveryEnd 40, rbDistance 540 and lbDistance 840. On
                // the Extended edition, rbDistance becomes 840 as well.
                discoveryStart = _sensorDistance + 50;
                discoveryEnd = _sensorDistance + 100;
                rbDistance = _sensorDistance + 600;
                lbDistance = _sensorDistance + 900;
                if (QUATEVODriver._sensorEdition == "Extended")
                {
                    rbDistance = _sensorDistance + 900;
                }
            }
            else
            {
                // For the other beam, the limits run the other way. With a distance of 100:
                // rbDistance 50, lbDistance 0, discoveryStart -500 and discoveryEnd -800, or a
                // discoveryStart of -800 on the Extended edition. Here discoveryEnd is below
                // discoveryStart.
                rbDistance = _sensorDistance - 50;
                lbDistance = _sensorDistance - 100;
                discoveryStart = _sensorDistance - 600;
                discoveryEnd = _sensorDistance - 900;
                if (QUATEVODriver._sensorEdition == "Extended")
                {
                    discoveryStart = _sensorDistance - 900;
                }
            }

            if (QUATEVODriver.MetricUnits)
            {
                // In metric mode, the discovery box's maximum is lbDistance in meters plus one,
                // and its minimum is discoveryEnd in meters. The template is that maximum in the "
                // 000" format, and the starting value is 750 feet converted.
                float mlb = FeetToMeters(lbDistance) + 1;
                string max = mlb.ToString("      000");
                feetToMeters = FeetToMeters(discoveryEnd);
                _discoveryBox = new IncDecBox(max);
                _discoveryBox.NegativeFields = speedNeg;
                _discoveryBox.PrecisionFields = new int[] { 1 };
                _discoveryBox.FieldMaxValues = new double[] { mlb };
                _discoveryBox.FieldMinValues = new double[] { feetToMeters };
                _discoveryBox.InputString = FeetToMeters(750).ToString();
            }
            else
            {
                // In feet mode, the template comes from the absolute value of 900 plus the
                // distance, so it never has a minus sign. For example, a distance of -950 gives
                // 50, shown as "      050". The limits are lbDistance and discoveryEnd, wrapping
                // is off, and the box starts at 750.
                int converted = Math.Abs(900 + _sensorDistance);
                _discoveryBox = new IncDecBox(converted.ToString("      000"));
                _discoveryBox.NegativeFields = speedNeg;
                _discoveryBox.WrapFields = new bool[1] { false };
                _discoveryBox.FieldMaxValues = new double[] { lbDistance };
                _discoveryBox.FieldMinValues = new double[] { discoveryEnd };
                _discoveryBox.InputString = 750.ToString();
            }
            // Increments and decrements both go to one handler, and typing is turned off for this
            // box.
            _discoveryBox.Incremented +=
                new IncDecBox.IncDecBoxEvent(DiscoveryBoxIncrementDecrement);
            _discoveryBox.Decremented +=
                new IncDecBox.IncDecBoxEvent(DiscoveryBoxIncrementDecrement);
            _discoveryBox.AllowKeyInput = false;
            _discoveryBox.Location = BaseGlobals.MultiAdjust(
                new Point(23, 141), true, true, true);
            // The discovery box starts hidden at (23, 141), the same point where the range box is
            // placed below.
            _discoveryBox.Visible = false;
            Controls.Add(_discoveryBox);

            if (QUATEVODriver.MetricUnits)
            {
                // Despite its name, metersToFeet holds rbDistance converted to meters plus one.
                // feetToMeters now holds discoveryStart in meters. The maximum of each field is
                // metersToFeet - 1.
                feetToMeters = FeetToMeters(discoveryStart);
                metersToFeet = FeetToMeters(rbDistance) + 1;

                string range = metersToFeet.ToString("000") +
                    QUATEVOStrings.STR(" to ") +
                    metersToFeet.ToString("000");
                // The minus signs are removed from the template string only. Sign is set through
                // NegativeFields.
                range = range.Replace("-", "");

                _rangeBox = new IncDecBox(range);

                _rangeBox.NegativeFields = rangeNeg;
                _rangeBox.PrecisionFields = new int[] { 1, 1 };
                _rangeBox.FieldMaxValues = new double[] { metersToFeet - 1, metersToFeet - 1 };
                _rangeBox.FieldMinValues = new double[] { feetToMeters, feetToMeters };
                _rangeBox.InputString =
                    feetToMeters.ToString("0.0") + " - " + metersToFeet.ToString("0.0");
            }
            else
            {
                // In feet mode, the template is rbDistance in "000" form twice, joined by the
                // localized " to ". For example, -50 gives "-050 to -050", which becomes "050 to
                // 050" once the minus signs are removed. Both fields range from discoveryStart to
                // rbDistance and start at those two ends.
                string range = rbDistance.ToString("000") +
                    QUATEVOStrings.STR(" to ") +
                    rbDistance.ToString("000");
                range = range.Replace("-", "");

                _rangeBox = new IncDecBox(range);

                _rangeBox.NegativeFields = rangeNeg;
                _rangeBox.WrapFields = new bool[] { false, false };
                _rangeBox.FieldMaxValues = new double[] { rbDistance, rbDistance };
                _rangeBox.FieldMinValues = new double[] { discoveryStart, discoveryStart };
                _rangeBox.InputString =
                    discoveryStart.ToString() + " - " + rbDistance.ToString();
            }

            _rangeBox.Incremented +=
                new IncDecBox.IncDecBoxEvent(RangeBoxIncrementDecrement);
            _rangeBox.Decremented +=
                new IncDecBox.IncDecBoxEvent(RangeBoxIncrementDecrement);
            _rangeBox.AllowKeyInput = false;
            _rangeBox.Location = BaseGlobals.MultiAdjust(
                new Point(23, 141), true, true, true);
            Controls.Add(_rangeBox);

            // The metric top speed of 161 matches the 100 of the feet mode, since 100 × 1.6093 +
            // 0.5 truncates to 161, the same rounding CenterFilterStrings uses. Both fields have a
            // minimum of 1.
            if (QUATEVODriver.MetricUnits)
            {
                _speedBox = new IncDecBox("161 - 161 ");
                _speedBox.InputString = "1 - 161";
            }
            else
            {
                _speedBox = new IncDecBox("100 - 100 ");
                _speedBox.InputString = "1 - 100";
            }
            _speedBox.FieldMinValues = new double[] { 1, 1 };
            _speedBox.IncDecBoxChanged +=
                new IncDecBox.IncDecBoxEvent(SpeedBoxChanged);
            _speedBox.Location = BaseGlobals.MultiAdjust(
                new Point(37, 190), true, true, true);
            Controls.Add(_speedBox);

            _etaCheck = new CALDAVIOBaseCheckBox(10);
            _etaCheck.Font = _zoneFont;
            _etaCheck.Bounds = BaseGlobals.MultiAdjust(
                new Rectangle(60 + offset, 198 + yOffset, 15, 15), true, true, true);
            _etaCheck.TextBounds = new Rectangle(60 + offset, 198 + yOffset, 15, 15);
            _etaCheck.ForeColor = Color.Black;
            _etaCheck.CheckStateChanged +=
                new CALDAVIOBaseCheckBox.CheckBoxEvent(CheckStateChanged);
            _etaCheck.GotFocus += new EventHandler(FocusChanged);
            Controls.Add(_etaCheck);

            // The ETA box has two fields with one decimal each. It starts at 1.0 to 24.0, and each
            // field has a minimum of 0.1.
            _etaBox = new IncDecBox("25 - 25 ");
            _etaBox.PrecisionFields = new int[] { 1, 1 };
            _etaBox.InputString = "1.0 - 24.0";
            _etaBox.FieldMinValues = new double[] { .1, .1 };
            _etaBox.IncDecBoxChanged +=
                new IncDecBox.IncDecBoxEvent(ETABoxChanged);
            _etaBox.Location = BaseGlobals.MultiAdjust(
                new Point(37, 237), true, true, true);
            Controls.Add(_etaBox);

            // The dynamic density (y 231) and qualified count (y 216) radio buttons both report to
            // RadioCheckedChanged.
            _dynamicDensityCheck = new CALDAVIOBaseRadioButton(1);
            _dynamicDensityCheck.Font = _zoneFont;
            _dynamicDensityCheck.Bounds = BaseGlobals.MultiAdjust(
                new Rectangle(60 + offset, 231 + yOffset, 15, 15), true, true, true);
            _dynamicDensityCheck.TextBounds = new Rectangle(60 + offset, 231 + yOffset, 15, 15);
            _dynamicDensityCheck.ForeColor = Color.Black;
            _dynamicDensityCheck.CheckedChanged +=
                new CALDAVIOBaseRadioButton.RadioEventHandler(RadioCheckedChanged);
            _dynamicDensityCheck.GotFocus += new EventHandler(FocusChanged);
            Controls.Add(_dynamicDensityCheck);

            _qualCntCheck = new CALDAVIOBaseRadioButton(2);
            _qualCntCheck.Font = _zoneFont;
            _qualCntCheck.Bounds = BaseGlobals.MultiAdjust(
                new Rectangle(60 + offset, 216 + yOffset, 15, 15), true, true, true);
            _qualCntCheck.TextBounds = new Rectangle(60 + offset, 216 + yOffset, 15, 15);
            _qualCntCheck.ForeColor = Color.Black;
            _qualCntCheck.CheckedChanged +=
                new CALDAVIOBaseRadioButton.RadioEventHandler(RadioCheckedChanged);
            _qualCntCheck.GotFocus += new EventHandler(FocusChanged);
            Controls.Add(_qualCntCheck);
        }

        /// <summary>
        /// Builds the display text for one zone filter from CurrentZone, picks that filter's left
        /// edge, top and span width, and draws the text centered within the span in _zoneFont. A
        /// filter value with no matching case leaves the text empty and left and span at 0.
        /// </summary>
        private void CenterFilterStrings(Graphics g, ZoneFilter filter, Color color)
        {
            int left = 0;
            int top = 0;
            int span = 0;
            string range = "";

            switch (filter)
            {
                case ZoneFilter.range:
                    // A disabled zone shows the localized "Disabled" in place of its range.
                    if (!CurrentZone.Enabled)
                    {
                        range = QUATEVOStrings.STR("Disabled");
                    }
                    else if (QUATEVODriver.MetricUnits)
                    {
                        // FarRange gets 1 added so that the far edge covers its whole block.
                        // Example: near 2, far 5, stop bar 10 gives 2 × 5 + 10 = 20 feet and 6 × 5
                        // + 10 = 40 feet.
                        int nr = CurrentZone.NearRange;
                        int fr = CurrentZone.FarRange + 1;

                        nr *= 5; //convert blocks to feet
                        fr *= 5;

                        nr += QUATEVODriver._sensorSetupInfo._distanceToStopBar;
                        fr += QUATEVODriver._sensorSetupInfo._distanceToStopBar;
                        // Feet are turned into tenths of a meter, rounded half up, and then
                        // divided by ten. For example, 20 feet becomes 60.96 + 0.5, which
                        // truncates to 61 and shows as 6.1. Likewise, 40 feet shows as 12.2.
                        nr = (int)((nr * 0.3048 * 10) + 0.5);
                        fr = (int)((fr * 0.3048 * 10) + 0.5);
                        float mnr = nr / 10.0f;
                        float mfr = fr / 10.0f;

                        if (QUATEVODriver._sensorSetupInfo._trafficDirection ==
                            SensorSetupInfo.TrafficDirection.LeftRight)
                        {
                            range = mnr.ToString() +
                                QUATEVOStrings.STR(" to ") + mfr.ToString();
                        }
                        else
                        {
                            range = mnr.ToString() +
                                QUATEVOStrings.STR(" to ") + mfr.ToString();
                        }
                    }
                    else
                    {
                        int nr = CurrentZone.NearRange;
                        int fr = CurrentZone.FarRange + 1;

                        nr *= 5; //convert blocks to feet
                        fr *= 5;

                        nr += QUATEVODriver._sensorSetupInfo._distanceToStopBar;
                        fr += QUATEVODriver._sensorSetupInfo._distanceToStopBar;
                        if (QUATEVODriver._sensorSetupInfo._trafficDirection ==
                            SensorSetupInfo.TrafficDirection.LeftRight)
                        {
                            range = nr.ToString() +
                                QUATEVOStrings.STR(" to ") + fr.ToString();
                        }
                        else
                        {
                            range = nr.ToString() +
                                QUATEVOStrings.STR(" to ") + fr.ToString();
                        }
                    }
                    // The range text is centered in the 85-pixel span that starts at x 135, at y
                    // 161.
                    left = 135;
                    top = 161;
                    span = 85;
                    break;
                case ZoneFilter.speed:
                    int minSpeed = CurrentZone.MinSpeed;
                    int maxSpeed = CurrentZone.MaxSpeed;
                    if (QUATEVODriver.MetricUnits)
                    {
                        // Speeds are converted with the factor 1.6093 and rounded half up. For
                        // example, 30 becomes 48.279 + 0.5, which truncates to 48.
                        minSpeed = (int)((minSpeed * 1.6093) + 0.5);
                        maxSpeed = (int)((maxSpeed * 1.6093) + 0.5);
                    }
                    range = minSpeed.ToString() + " - " + maxSpeed.ToString();
                    left = 154;
                    top = 181;
                    span = 66;
                    break;
                case ZoneFilter.eta:
                    // A MaxETA exactly equal to 25.5 shows as "INF". For example, 1.0 and 25.5
                    // display as "1.0 - INF".
                    range = CurrentZone.MinETA.ToString("0.0") + " - " +
                        (CurrentZone.MaxETA == 25.5 ? "INF" : CurrentZone.MaxETA.ToString("0.0"));
                    left = 154;
                    top = 197;
                    span = 66;
                    break;
                case ZoneFilter.qualcnt:
                    range = CurrentZone.MinQualifiedCount.ToString() + " - " +
                        CurrentZone.MaxQualifiedCount.ToString();
                    left = 166;
                    top = 216;
                    span = 54;
                    break;
                case ZoneFilter.headway:
                    // The headway value is divided by ten and shown with one decimal and an "s"
                    // suffix, so 25 shows as "2.5s".
                    float dd = (CurrentZone.DDHeadway / 10.0f);
                    range = dd.ToString("0.0") + "s";
                    left = 84;
                    top = 247;
                    span = 40;
                    break;
                case ZoneFilter.utilization:
                    // Utilization is shown as a whole number followed by a percent sign.
                    range = CurrentZone.DDCapacity.ToString() + "%";
                    left = 130;
                    top = 247;
                    span = 40;
                    break;
                case ZoneFilter.tuning:
                    // The scale factor is divided by ten, so 15 shows as "1.5".
                    float tuning = (CurrentZone.DDScaleFactor / 10.0f);
                    range = tuning.ToString("0.0");
                    left = 176;
                    top = 247;
                    span = 40;
                    break;
            }

            // Centering uses integer math. For a range of width 45 in the 85-pixel span at x 135,
            // left becomes 135 + (85 - 45) / 2 = 155. Text wider than its span gets a negative
            // shift and starts left of the span.
            int width = (int)(g.MeasureString(range, _zoneFont)).Width;
            left += (span - width) / 2;
            BaseGlobals.DrawString(g, range, _zoneFont, color, left, top, true);
        }
    }
}
