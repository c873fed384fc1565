/*
 * Lays out the channel setup form for each channel type. It converts ranges between feet, meters
 * and 5-foot bins, and keeps the range, discovery, speed and ETA boxes in step with the selected
 * zone. A type change in the combo resets the channel's first two alerts and calls SetupControls,
 * which for some types reloads the zone boxes and rebuilds the roadway drawing. The increment
 * handlers snap entries to 5-foot steps and clamp them. They write the snapped text back, remember
 * it in the _prev* fields for the next step, and store the zone's ranges relative to
 * _sensorDistance before redrawing. A status timer closes the form once the save thread reports
 * that it has finished.
 */
using LorvoRa;
using QUATEVOProtocol;
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace QUATEVOJobs
{
    public partial class SetupChannelsForm : BaseForm
    {
        #region Event Handlers
        /// <summary>
        /// Runs on every status timer tick. It copies the current save status into the label. Once
        /// _saveDataThreadKilled is set, it closes the status dialog, raises UpdateChannels and
        /// closes the form. The elapsed time is estimated as Interval × _tickCount, so with a 100
        /// ms interval a finish on tick 5 (500 ms) still sleeps the full 1500 ms before closing.
        /// </summary>
        private void StatusTimerTick(object sender, System.EventArgs e)
        {
            // The status string is read once, so the label gets a single value even if it is
            // replaced during this tick.
            string saveString = _saveStatus;
            _tickCount += 1;
            _statusLabel.Text = saveString;
            _statusLabel.Refresh();
            if (_saveDataThreadKilled)
            {
                if (_statusDlg.Visible && _statusTimer.Interval * _tickCount < 1500)
                {
                    Thread.Sleep(1500);   //show status for a sec and a half
                }
                // The timer is stopped before _statusDlg is set to null, so no later tick reaches
                // the dialog after it has been released.
                _statusTimer.Enabled = false;
                _statusDlg.Hide();
                _statusDlg = null;

                if (UpdateChannels != null)
                    UpdateChannels();
                Close();
            }
        }
        #endregion

        /// <summary>
        /// Shows, hides and places the type-specific controls. Simple, priority and count first
        /// reload their zone boxes and rebuild the roadway through SetupSimpleRoadway, which also
        /// resets the selected alert and zone to 0. Normal and latched only toggle visibility and
        /// check-box bounds; latched differs from normal only by showing the max and max-latched
        /// controls. Positions are given in base coordinates and scaled by BaseGlobals.MultiAdjust.
        /// </summary>
        private void SetupControls(ChannelType type)
        {
            // When FullFramework is false, the check boxes are shifted one pixel up and left
            // before scaling, e.g. (20, 172) becomes (19, 171).
            int non_FF = 0;
            if (!BaseGlobals.FullFramework)
            {
                non_FF = -1;
            }

            switch (type)
            {
                case ChannelType.simple:
                    LoadSimpleChannelZoneControls();
                    SetupSimpleRoadway();

                    // Simple and count use one zone tab hit area.
                    _zoneTabRect = new Rectangle[] { 
                    BaseGlobals.MultiAdjust(new Rectangle(8, 97,95, 16)) };

                    _alertEnabledCheck.Bounds =  BaseGlobals.MultiAdjust(new Rectangle(26, 137, 15, 15));
                    _rangeBox.Visible = true;
                    _speedCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(20 + non_FF, 172 + non_FF, 13, 13));
                    _speedBox.Visible = true;
                    _etaCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(20 + non_FF, 219 + non_FF, 13, 13));
                    _etaCheck.Visible = true;
                    _etaBox.Visible = true;
                    _delayIncDec.Visible = false;
                    _extendIncDec.Visible = false;
                    _maxIncDec.Visible = false;
                    _maxLatchedCheck.Visible = false;
                    _alertEnabledCheck.Visible = false;
                    _logicCombo.Visible = false;
                    _z1InvertCheck.Visible = false;
                    _z2InvertCheck.Visible = false;
                    _z3InvertCheck.Visible = false;
                    _z4InvertCheck.Visible = false;
                    _qualCntCheck.Visible = false;
                    _dynamicDensityCheck.Visible = false;
                    _rangeCheck.Visible = false;
                    _discoveryBox.Visible = false;
                    _etaBox.Location =  BaseGlobals.MultiAdjust(new Point(37, 237)); 
                    _speedBox.Location = BaseGlobals.MultiAdjust(new Point(37, 190));
                    _rangeBox.Location = BaseGlobals.MultiAdjust(new Point(23, 141));
                    break;

                case ChannelType.normal:
                    _rangeBox.Visible = false;
                    _speedCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(60 + non_FF, 182 + non_FF, 15, 15));
                    _alertEnabledCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(26, 137, 15, 15)); 
                    _speedBox.Visible = false;
                    _etaCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(60 + non_FF, 198 + non_FF, 15, 15));
                    _etaCheck.Visible = true;
                    _etaBox.Visible = false;
                    _delayIncDec.Visible = true;
                    _extendIncDec.Visible = true;
                    _maxIncDec.Visible = false;
                    _maxLatchedCheck.Visible = false;
                    _alertEnabledCheck.Visible = true;
                    _logicCombo.Visible = true;
                    _z1InvertCheck.Visible = true;
                    _z2InvertCheck.Visible = true;
                    _z3InvertCheck.Visible = true;
                    _z4InvertCheck.Visible = true;
                    _qualCntCheck.Visible = true;
                    _dynamicDensityCheck.Visible = true;
                    _rangeCheck.Visible = false;
                    _discoveryBox.Visible = false;
                    break;

                case ChannelType.latched:
                    _rangeBox.Visible = false;
                    _speedCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(60 + non_FF, 182 + non_FF, 15, 15));
                    _alertEnabledCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(26, 137, 15, 15));
                    _speedBox.Visible = false;
                    _etaCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(60 + non_FF, 198 + non_FF, 15, 15));
                    _etaCheck.Visible = true;
                    _etaBox.Visible = false;
                    _delayIncDec.Visible = true;
                    _extendIncDec.Visible = true;
                    _maxIncDec.Visible = true;
                    _maxLatchedCheck.Visible = true;
                    _alertEnabledCheck.Visible = true;
                    _logicCombo.Visible = true;
                    _z1InvertCheck.Visible = true;
                    _z2InvertCheck.Visible = true;
                    _z3InvertCheck.Visible = true;
                    _z4InvertCheck.Visible = true;
                    _qualCntCheck.Visible = true;
                    _dynamicDensityCheck.Visible = true;
                    _rangeCheck.Visible = false;
                    _discoveryBox.Visible = false;
                    break;

                case ChannelType.priority:
                    LoadPriorityChannelZoneControls();
                    SetupSimpleRoadway();

                    // Priority gets a zero-size zone tab and instead uses three alert tab areas
                    // side by side.
                    _zoneTabRect = new Rectangle[]{ 
                    BaseGlobals.MultiAdjust(new Rectangle(0, 0, 0, 0), false, false, false)};

                    _alertTabRect = new Rectangle[]{
                    BaseGlobals.MultiAdjust(new Rectangle( 7, 96, 47, 14)),  
                    BaseGlobals.MultiAdjust(new Rectangle( 56, 96, 47, 13)), 
                    BaseGlobals.MultiAdjust(new Rectangle( 105, 96, 19, 13))};

                    _rangeCheck.Visible = true;
                    _discoveryBox.Visible = true;
                    _rangeBox.Visible = true;
                    _discoveryBox.Location = BaseGlobals.MultiAdjust(new Point(37, 126));
                    _rangeBox.Location = BaseGlobals.MultiAdjust(new Point(37, 165));
                    _speedBox.Location = BaseGlobals.MultiAdjust(new Point(37, 205));
                    _etaBox.Location = BaseGlobals.MultiAdjust(new Point(37, 245));
                    _rangeCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(20 + non_FF, 151 + non_FF, 13, 13));
                    _speedCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(20 + non_FF, 191 + non_FF, 13, 13));
                    _alertEnabledCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(20, 133, 13, 13)); 
                    _speedBox.Visible = true;
                    _etaCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(20 + non_FF, 231 + non_FF, 13, 13));
                    _etaCheck.Visible = true;
                    _etaBox.Visible = true;
                    _delayIncDec.Visible = false;
                    _extendIncDec.Visible = false;
                    _maxIncDec.Visible = false;
                    _maxLatchedCheck.Visible = false;
                    _alertEnabledCheck.Visible = false;
                    _logicCombo.Visible = false;
                    _z1InvertCheck.Visible = false;
                    _z2InvertCheck.Visible = false;
                    _z3InvertCheck.Visible = false;
                    _z4InvertCheck.Visible = false;
                    _qualCntCheck.Visible = false;
                    _dynamicDensityCheck.Visible = false;
                    break;

                case ChannelType.count:
                    LoadCountingChannelZoneControls();
                    SetupSimpleRoadway();

                    _zoneTabRect = new Rectangle[]{ 
                    BaseGlobals.MultiAdjust(new Rectangle(8, 97, 95, 16))};

                    _alertEnabledCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(26, 137, 15, 15));
                    _rangeBox.Visible = true;
                    _speedCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(20 + non_FF, 172 + non_FF, 13, 13));
                    _speedBox.Visible = true;
                    _etaCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(20 + non_FF, 219 + non_FF, 13, 13));
                    _etaCheck.Visible = false;
                    _etaBox.Visible = false;
                    _delayIncDec.Visible = false;
                    _extendIncDec.Visible = false;
                    _maxIncDec.Visible = false;
                    _maxLatchedCheck.Visible = false;
                    _alertEnabledCheck.Visible = false;
                    _logicCombo.Visible = false;
                    _z1InvertCheck.Visible = false;
                    _z2InvertCheck.Visible = false;
                    _z3InvertCheck.Visible = false;
                    _z4InvertCheck.Visible = false;
                    _qualCntCheck.Visible = false;
                    _dynamicDensityCheck.Visible = false;
                    _rangeCheck.Visible = false;
                    _discoveryBox.Visible = false;
                    _etaBox.Location = BaseGlobals.MultiAdjust(new Point(37, 237));
                    _speedBox.Location = BaseGlobals.MultiAdjust(new Point(37, 190));
                    _rangeBox.Location = BaseGlobals.MultiAdjust(new Point(23, 141));
                    break;
            }
            
            // Only this fixed header area is repainted here; TypeComboChanged repaints the whole
            // form afterwards.
            Invalidate(BaseGlobals.MultiAdjust(new Rectangle(120, 26, 64, 40)));
        }

        /// <summary>
        /// Maps the combo index to a channel type and resets alerts 0 and 1 to match. Each branch
        /// runs only when the type actually changes, so reselecting the current type keeps the
        /// existing alert settings. Indexes 4 and 5 share the priority branch. Switching between
        /// them therefore changes only ComboChannel and leaves the layout and alerts as they are.
        /// </summary>
        private void TypeComboChanged(object sender, EventArgs e)
        {
            CloseFilterPopups(false);
            Channel channel = CurrentChannel;

            // ComboChannel is set on every selection, before the type check below, so moving
            // between indexes 4 and 5 still updates it.
            if (_typeCombo.SelectedIndex == 5)
            {
                channel.ComboChannel = true;
            }
            else
            {
                channel.ComboChannel = false;
            }

            switch (_typeCombo.SelectedIndex)
            {
                // Alert Classification
                case 0:
                    if (channel.Type != ChannelType.simple)
                    {
                        channel.Type = ChannelType.simple;
                        // The layout is rebuilt before the alerts are changed. Each alert is read,
                        // edited and stored back with SetAlert, and the channel is then assigned
                        // back through CurrentChannel before RefreshAlerts runs.
                        SetupControls(channel.Type);
                        Alert cAlert = channel.GetAlert(0);
                        cAlert.Type = AlertType.norm;
                        channel.SetAlert(0, cAlert);
                        cAlert = channel.GetAlert(1);
                        cAlert.Type = AlertType.norm;
                        channel.SetAlert(1, cAlert);
                        _alertEnabledCheck.Enabled = true;
                        CurrentChannel = channel;
                        RefreshAlerts();
                    }
                    break;

                // Normal Classification
                case 1:
                    if (channel.Type != ChannelType.normal)
                    {
                        channel.Type = ChannelType.normal;               

                        SetupControls(channel.Type);
                        Alert cAlert = channel.GetAlert(0);
                        cAlert.Type = AlertType.norm;
                        channel.SetAlert(0, cAlert);
                        cAlert = channel.GetAlert(1);
                        cAlert.Type = AlertType.norm;
                        channel.SetAlert(1, cAlert);
                        _alertEnabledCheck.Enabled = true;
                        CurrentChannel = channel;
                        RefreshAlerts();
                    }
                    break;

                // Latched Classification
                case 2:
                    if (channel.Type != ChannelType.latched)
                    {
                        // A latched channel uses only alerts 0 and 1, so a form selection beyond
                        // them is pulled back first.
                        if (_selectedAlert > 1)
                        {
                            _selectedAlert = 0;
                        }

                        channel.Type = ChannelType.latched;

                        SetupControls(channel.Type);
                        Alert alert = channel.GetAlert(0);
                        // Alert 0 becomes latch-on and alert 1 latch-off. Both are forced on, so
                        // the enabled check is disabled for this type.
                        alert.Type = AlertType.latchOn;
                        alert.Enabled = true;
                        channel.SetAlert(0, alert);
                        alert = channel.GetAlert(1);
                        alert.Type = AlertType.latchOff;
                        alert.Enabled = true;
                        channel.SetAlert(1, alert);
                        _alertEnabledCheck.Enabled = false;

                        // Verify that alert 3 & 4 not enabled
                        alert = channel.GetAlert(2);
                        alert.Enabled = false;
                        channel.SetAlert(2, alert);
                        alert = channel.GetAlert(3);
                        alert.Enabled = false;
                        channel.SetAlert(3, alert);
                        if (channel.SelectedAlert > 1)
                        {
                            // The chained assignment sets both the channel's and the form's
                            // selection to 1. For example, a channel selection of 3 ends as 1 here
                            // even though _selectedAlert was set to 0 above.
                            _selectedAlert = (channel.SelectedAlert = 1);
                        }
                        CurrentChannel = channel;
                        RefreshAlerts();
                    }
                    break;

                // Counting Classification
                case 3:
                    if (channel.Type != ChannelType.count)
                    {
                        channel.Type = ChannelType.count;
                        SetupControls(channel.Type);
                        Alert cAlert = channel.GetAlert(0);
                        cAlert.Type = AlertType.norm;
                        channel.SetAlert(0, cAlert);
                        cAlert = channel.GetAlert(1);
                        cAlert.Type = AlertType.norm;
                        channel.SetAlert(1, cAlert);
                        _alertEnabledCheck.Enabled = true;
                        CurrentChannel = channel;
                        RefreshAlerts();
                    }
                    break;

                // Fall through to priority classifications ... cases four and five
                case 4: // Priority Classification
                case 5: // Combing Classification
                    if (channel.Type != ChannelType.priority)
                    {
                        channel.Type = ChannelType.priority;
                        SetupControls(channel.Type);
                        Alert cAlert = channel.GetAlert(0);
                        cAlert.Type = AlertType.norm;
                        channel.SetAlert(0, cAlert);
                        cAlert = channel.GetAlert(1);
                        cAlert.Type = AlertType.norm;
                        channel.SetAlert(1, cAlert);
                        _alertEnabledCheck.Enabled = true;
                        CurrentChannel = channel;
                        RefreshAlerts();
                    }
                    break;
            }
            Invalidate();
        }

        /// <summary>
        /// Rewrites the delay box only when its text, stripped of leading zeros and spaces, differs
        /// from the channel's Delay. The value is padded to two integer digits and given a ".0"
        /// when it has no fraction. For example, 5 becomes "05.0" and 12.5 stays "12.5".
        /// </summary>
        private void UpdateDelayIncDec()
        {
            string newDec = _delayIncDec.Text.TrimStart(new char[] { '0', ' ' });
            string chDec = CurrentChannel.Delay.ToString();

            if (newDec != chDec)
            {
                if (CurrentChannel.Delay < 10)
                {
                    chDec = chDec.Insert(0, "0");
                }
                if (chDec.IndexOf(".") < 0)
                {    // fix doesn't show '.0' if fraction is zero
                    chDec += ".0";
                }
                _delayIncDec.InputString = chDec;
            }

        }

        /// <summary>
        /// Same padding rule as UpdateDelayIncDec, applied to the channel's Extend value in the
        /// extend box.
        /// </summary>
        private void UpdateExtendIncDec()
        {
            string newInc = _extendIncDec.Text.TrimStart(new char[] { '0', ' ' });
            string chInc = CurrentChannel.Extend.ToString();
            if (newInc != chInc)
            {
                if (CurrentChannel.Extend < 10)
                {
                    chInc = chInc.Insert(0, "0");
                }
                if (chInc.IndexOf(".") < 0)
                {    // fix doesn't show '.0' if fraction is zero
                    chInc += ".0";
                }
                _extendIncDec.InputString = chInc;
            }
        }

        /// <summary>
        /// Shows MaxLatched as three zero-padded digits by prefixing "000" and keeping the last
        /// three characters, so 7 becomes "007". Any value below 1 is shown as "001".
        /// </summary>
        private void UpdateMaxIncDec()
        {
            string newInc = _maxIncDec.Text.TrimStart(new char[] { '0', ' ' }).Trim();
            string chInc = CurrentChannel.MaxLatched.ToString();
            if (newInc != chInc)
            {
                if (CurrentChannel.MaxLatched < 1)
                {
                    chInc = "001";
                }
                else
                {
                    chInc = "000" + chInc;
                    chInc = chInc.Substring(chInc.Length - 3);
                }
                _maxIncDec.InputString = chInc;
            }
        }

        private void ShowStatusDlgEventHandler(bool show)
        {
            if (show)
            {
                _statusDlg.Visible = true;
            }
            else
            {
                _statusDlg.Visible = false;
            }
        }

        /// <summary>
        /// Moves the discovery range in 5-foot steps. The new value is snapped down to a multiple
        /// of 5. If it is still in the same step as the previous value, it moves one full step in
        /// the direction of the change. For example, previous 50 and new 51 give step 10 for both,
        /// so the result is 55; new 49 gives step 9 and stays at 45. The range is stored in feet
        /// after subtracting _sensorDistance, and the drawing is refreshed afterwards.
        /// </summary>
        private void DiscoveryBoxIncrementDecrement(int field, int val, double fval)
        {
            // metric or english, that was the question
            double prevRange = 0;
            int prevj = 0;
            int i = 0;
            int newi = 0;
            int j = 0;
            int incrVal = 5;

            if (QUATEVODriver.MetricUnits)
            {
                prevRange = _prevDiscoveryRangeF;
                // In metric, both values are compared in whole feet. For example, 15.2 m and 15.3
                // m both round to 50 ft, so stepping up gives 55 ft, which is bin 11 and is shown
                // as "16.8".
                prevj = MetersToFeet(_prevDiscoveryRangeF);
                newi = MetersToFeet(fval);
                prevj = prevj / incrVal;
                i = newi / incrVal;
                newi = i * incrVal;
                if (i == prevj)
                {
                    if (fval < prevRange)
                    {
                        newi -= incrVal;
                    }
                    else if (fval > prevRange)
                    {
                        newi += incrVal;
                    }
                }
                // In metric, the sensor offset is subtracted when the value is stored, so
                // DiscoveryRange is stored relative to the sensor.
                j = FeetToBins(newi);        // calc new discovery range in-bin
                fval = BinsToMeters(j);       // convert it back to (rounded) meters
                _discoveryBox.InputString = fval.ToString("0.0");

                // The previous value is taken back from the parsed box after writing, so the next
                // step is compared against what is displayed.
                _prevDiscoveryRangeF = _discoveryBox.FieldFloatValues[0];
                CurrentZone.DiscoveryRange = MetersToFeet(_discoveryBox.FieldFloatValues[0]) - _sensorDistance;
            }
            else
            {
                newi = val;
                prevRange = _prevDiscoveryRange;
                prevj = (int)prevRange / incrVal;
                i = newi / incrVal;
                newi = i * incrVal;
                if (i == prevj)
                {
                    if (val < prevRange)
                    {
                        newi -= incrVal;
                    }
                    else if (val > prevRange)
                    {
                        newi += incrVal;
                    }
                }
                _discoveryBox.InputString = newi.ToString();

                _prevDiscoveryRange = _discoveryBox.FieldValues[0];
                CurrentZone.DiscoveryRange = _discoveryBox.FieldValues[0] - _sensorDistance;
            }
            UpdateSimpleZone();

        }

        /// <summary>
        /// Steps the near (field 0) or far (field 1) edge of the range box in 5-foot steps, using
        /// the same rule as the discovery box. Near is clamped to at most one step below far. Far
        /// is clamped to at least near, and in metric also to a top bin of 180 for the "Extended"
        /// edition or 120 otherwise. The zone stores near as a bin index and far as the index of
        /// its last bin, both relative to the sensor. The handler then recomputes the zone
        /// rectangle from those bins.
        /// </summary>
        private void RangeBoxIncrementDecrement(int field, int val, double fval)
        {
            double prevRange = 0;
            int i = 0;
            int newi = 0;
            int newu = 0;
            int j = 0;
            int minj = 0;
            int maxj = 0;
            int incrVal = 5;

            if (QUATEVODriver.MetricUnits)
            {
                if (field == 0)
                {
                    prevRange = _prevNearRangeF;
                    i = MetersToFeet(_prevNearRangeF);
                }
                else
                {
                    prevRange = _prevFarRangeF;
                    i = MetersToFeet(_prevFarRangeF);
                }

                newi = MetersToFeet(fval);
                j = i / incrVal;
                newu = newi / incrVal;
                newi = newu * incrVal;
                if (newu == j)
                {
                    if (fval < prevRange)
                    {
                        newi -= incrVal;
                    }
                    else if (fval > prevRange)
                    {
                        newi += incrVal;
                    }
                }
                if (field == 0)
                {
                    j = FeetToBins(newi);        // calc new near range in-bin
                    // The near edge may go no further than the bin just below the far edge, e.g.
                    // far 30.5 m → 100 ft → bin 19.
                    newi = MetersToFeet(_rangeBox.FieldFloatValues[1]) - incrVal; // get end point and max number in-bin
                    maxj = FeetToBins(newi);
                    if (j > maxj)
                    {
                        j = maxj;
                    }
                    fval = BinsToMeters(j);       // convert it back to (rounded) meters
                    _rangeBox.InputString = fval.ToString("0.0") + " - " +
                        _rangeBox.FieldStrings[1];
                }
                if (field == 1)
                {
                    // The far edge marks the end of its last bin, so the bin index is taken one
                    // step back; a far edge of 100 ft is bin 19.
                    maxj = FeetToBins(newi - incrVal);      // calc new far range in-bin (rounding DOWN)
                    minj = MetersToBins((float)_rangeBox.FieldFloatValues[0]);   // get start point
                    j = minj;

                    if (maxj < minj)
                    {
                        maxj = minj;
                    }

                    if (QUATEVODriver._sensorEdition == "Extended")
                    {
                        if (maxj > 180)
                        {
                            maxj = 180;
                        }
                    }
                    else
                    {
                        if (maxj > 120)
                        {
                            maxj = 120;
                        }
                    }

                    fval = BinsToMeters(maxj);    // convert it back to (rounded) meters
                    _rangeBox.InputString = _rangeBox.FieldStrings[0] + " - " +
                        fval.ToString("0.0");
                }

                _prevNearRangeF = _rangeBox.FieldFloatValues[0];
                _prevFarRangeF = _rangeBox.FieldFloatValues[1];

                // In metric, the sensor offset is subtracted in bins; the imperial branch
                // subtracts it in feet before converting.
                CurrentZone.NearRange = j - FeetToBins(_sensorDistance);
                CurrentZone.FarRange = maxj - FeetToBins(_sensorDistance);
            }
            else
            {
                newi = val;
                if (field == 0)
                {
                    i = _prevNearRange;
                }
                else
                {
                    i = _prevFarRange;
                }

                j = (int)i / incrVal;
                newu = (int)newi / incrVal;
                newi = newu * incrVal;
                if (newu == j)
                {
                    if (val < i)
                    {
                        newi -= incrVal;
                    }
                    else if (val > i)
                    {
                        newi += incrVal;
                    }
                    else
                    {
                        // An unchanged value in the same step needs no update, so the handler
                        // returns without touching the zone or the drawing.
                        return;
                    }
                }
                if (field == 0)
                {
                    j = FeetToBins(newi);        // calc new near range in-bin
                    maxj = FeetToBins(_rangeBox.FieldValues[1] - incrVal); // get end point and max number in-bin

                    if (j > maxj)
                    {
                        j = maxj;
                        // When clamped, the displayed near value is rebuilt from the bin, e.g. bin
                        // 19 shows as 95.
                        newi = BinsToFeet(j);  // convert it back to (rounded) feet
                    }

                    _rangeBox.InputString = newi.ToString() + " - " +
                        _rangeBox.FieldStrings[1];
                }
                if (field == 1)
                {
                    j = FeetToBins(_rangeBox.FieldValues[0]);   // get start point
                    maxj = FeetToBins(newi - incrVal);      // calc new far range in-bin (rounding DOWN)

                    if (maxj < j)
                    {
                        maxj = j;
                        // A far edge clamped to the near bin is shown as that bin's end, e.g. near
                        // bin 10 gives a far value of 55.
                        newi = BinsToFeet(maxj) + incrVal;    // convert it back to (rounded) feet
                    }

                    _rangeBox.InputString = _rangeBox.FieldStrings[0] + " - " +
                        newi.ToString();
                }

                _prevNearRange = _rangeBox.FieldValues[0];
                _prevFarRange = _rangeBox.FieldValues[1];

                CurrentZone.NearRange = FeetToBins(_rangeBox.FieldValues[0] - _sensorDistance);
                // Imperial storage: near 50 and far 100 with a sensor distance of 0 give NearRange
                // 10 and FarRange 19.
                CurrentZone.FarRange = FeetToBins(_rangeBox.FieldValues[1] - _sensorDistance - incrVal);
            }
            UpdateSimpleZone();
            // The drawn zone is Alert1's first zone, except on priority channels, where it is the
            // selected zone.
            Zone zone = CurrentAlert.Zone1;
            if (CurrentChannel.Type == ChannelType.priority)
            {
                zone = CurrentZone;
            }
            int z_X = _simpleZoneBounds.X;
            // The top sits FarRange × _pixels above the sensor, and the height spans the bins plus
            // 2. With _sensorY 258, _pixels 2, far 19 and near 10, that gives Y 220 and a height
            // of 20.
            int z_Y = (int)(_sensorY - _pixels * zone.FarRange);
            int z_Width = _simpleZoneBounds.Width;
            int z_Height = (int)(((double)zone.FarRange - (double)zone.NearRange) * _pixels + 2);
            _simpleZoneBounds = new Rectangle(z_X, z_Y + BaseGlobals.ReferencePt.Y, z_Width, z_Height);
            UpdateSimpleZone();
        }

        /// <summary>
        /// When min is raised past max (field 0) or max is lowered below min (field 1), the box
        /// input is rebuilt from the edited field's text repeated twice. The zone then takes both
        /// values. In metric the box holds km/h and the zone gets mph, rounded to the nearest whole
        /// number: 100 km/h → 62.14 + 0.5 → 62.
        /// </summary>
        private void SpeedBoxChanged(int field, int val, double fval)
        {
            if (field == 0 && val > _speedBox.FieldValues[1])
            {
                string newstr = _speedBox.FieldStrings[0];
                _speedBox.InputString = newstr + newstr;
            }
            else if (field == 1 && val < _speedBox.FieldValues[0])
            {
                string newstr = _speedBox.FieldStrings[1];
                _speedBox.InputString = newstr + newstr;
            }

            if (QUATEVODriver.MetricUnits)
            {
                CurrentZone.MinSpeed = (int)((double)_speedBox.FieldValues[0] * 0.6213999986648560 + 0.5);
                CurrentZone.MaxSpeed = (int)((double)_speedBox.FieldValues[1] * 0.6213999986648560 + 0.5);
            }
            else
            {
                CurrentZone.MinSpeed = _speedBox.FieldValues[0];
                CurrentZone.MaxSpeed = _speedBox.FieldValues[1];
            }
        }

        /// <summary>
        /// Works like SpeedBoxChanged but on fractional ETA values without unit conversion. Either
        /// field's edit stores both MinETA and MaxETA; any other field number leaves the zone
        /// unchanged.
        /// </summary>
        private void ETABoxChanged(int field, int val, double fval)
        {
            if (field == 0)
            {
                if (fval > _etaBox.FieldFloatValues[1])
                {
                    string newstr = _etaBox.FieldStrings[0];
                    _etaBox.InputString = newstr + newstr;
                }

                CurrentZone.MinETA = (float)_etaBox.FieldFloatValues[0];
                CurrentZone.MaxETA = (float)_etaBox.FieldFloatValues[1];
            }

            if (field == 1)
            {
                if (fval < _etaBox.FieldFloatValues[0])
                {
                    string newstr = _etaBox.FieldStrings[1];
                    _etaBox.InputString = newstr + newstr;
                }

                CurrentZone.MinETA = (float)_etaBox.FieldFloatValues[0];
                CurrentZone.MaxETA = (float)_etaBox.FieldFloatValues[1];
            }
        }

        /// <summary>
        /// Each bin is 5 feet.
        /// </summary>
        public Int32 BinsToFeet(int bins)
        {
            return (bins * 5);
        }

        /// <summary>
        /// Converts bins to feet and then to meters, rounded half away from zero to one decimal: 11
        /// bins → 16.764 → 16.8, and -3 bins → -4.572 → -4.6.
        /// </summary>
        public float BinsToMeters(int bins)
        {
            float tempm = 0;
            int tempi = 0;

            tempm = (float)(bins * 5 * 0.3048);
            if (tempm < 0)
            {
                tempi = (int)((tempm * 10) - 0.5);
            }
            else
            {
                tempi = (int)((tempm * 10) + 0.5);
            }
            return tempm = tempi / 10F;
        }

        /// <summary>
        /// feet / 5 is integer division, so the ±0.5 is added to a whole number and dropped by the
        /// cast. The result truncates toward zero: 57 → 11 and -7 → -1.
        /// </summary>
        public int FeetToBins(int feet)
        {
            int tempb = 0;
            if (feet < 0)
            {
                tempb = (int)((feet / 5) - 0.5);
            }
            else
            {
                tempb = (int)((feet / 5) + 0.5);
            }
            return tempb;
        }

        /// <summary>
        /// Unlike FeetToBins, this divides as floating point, so it does round to the nearest bin:
        /// 15.2 m → 49.87 ft → 9.97 → 10.
        /// </summary>
        public int MetersToBins(float meters)
        {
            if (meters < 0)
            {
                return (int)(((meters * 3.28083990) / 5) - 0.5);
            }
            return (int)(((meters * 3.28083990) / 5) + 0.5);
        }

        /// <summary>
        /// Rounds half away from zero to whole feet: 15.2 m → 49.87 → 50.
        /// </summary>
        public int MetersToFeet(double meters)
        {
            if (meters < 0)
            {
                return (int)((meters * 3.28083990) - 0.5);
            }
            return (int)((meters * 3.28083990) + 0.5);
        }

        /// <summary>
        /// Rounds to one decimal meter, half away from zero: 50 ft → 15.24 → 15.2.
        /// </summary>
        public float FeetToMeters(float feet)
        {
            float tempm = (float)(feet * 0.3048);
            int tempi = 0;
            if (tempm < 0)
            {
                tempi = (int)(tempm * 10 - 0.5);
            }
            else
            {
                tempi = (int)(tempm * 10 + 0.5);
            }
            return tempm = (float)(tempi / 10F);
        }

        #region Setup Simple Roadway
        /// <summary>
        /// Resets the selected alert and zone and places the sensor line on the roadway drawing. A
        /// negative sensor distance puts it at 258, a distance over 75 at 236, and otherwise it
        /// sits distance / 5 bins up from 258. With distance 40 and _pixels 2, that is 258 - 16 =
        /// 242.
        /// </summary>
        private void SetupSimpleRoadway()
        {
            _simpleRoadwayRect = new Rectangle(BaseGlobals.ReferencePt.X + 152, 22 + BaseGlobals.ReferencePt.Y, 53, 246);
            _selectedAlert = 0;
            _selectedZone = 0;
            if (_sensorDistance >= 0)
            {

                if (_sensorDistance > 75)
                {
                    _sensorY = 236;
                }
                else
                {
                    _sensorY = (258 - (int)(_sensorDistance / 5 * _pixels));
                }
            }
            else
            {
                _sensorY = 258;
            }
            // The near limit is 10 bins above the sensor. The far limit is 120 bins, or 180 for
            // the "Extended" edition, the same bin caps the metric far-range step applies.
            _minRangeY = (int)(_sensorY - (10 * _pixels) + BaseGlobals.ReferencePt.Y) + 1;
            int feet = (int)(120 * _pixels);
            if (QUATEVODriver._sensorEdition == "Extended")
            {
                feet = (int)(180 * _pixels);
            }
            _maxRangeY = _sensorY - feet + BaseGlobals.ReferencePt.Y;
            // r_Height first holds the far edge's offset (FarRange + 1 bins) and r_Y the near
            // offset; their difference becomes the zone height. r_Height is then reused as the top
            // Y. With far 19, near 10 and _pixels 2, that gives 40 - 20 = 20 pixels tall, with the
            // top at _sensorY - 40.
            int r_Height = (int)((CurrentChannel.Alert1.Zone1.FarRange + 1) * _pixels);
            int r_Y = (int)(CurrentChannel.Alert1.Zone1.NearRange * _pixels);
            int r_Width = r_Height - r_Y;
            r_Height = _sensorY - r_Height;
            _simpleZoneBounds = new Rectangle(158 + BaseGlobals.ReferencePt.X, r_Height + BaseGlobals.ReferencePt.Y, 41, r_Width);
        }
        #endregion

        /// <summary>
        /// Fills the range, speed and ETA boxes from Alert1's first zone. Bins are turned back into
        /// displayed distances by adding the sensor offset, and the far edge gets one extra 5-foot
        /// step for the end of its last bin. For example, near 10, far 19 and a sensor distance of
        /// 0 show "50 to 100".
        /// </summary>
        private void LoadCountingChannelZoneControls()
        {
            Zone zone = CurrentChannel.Alert1.Zone1;
            int counting_inc = 5;
            int inFeet = this.BinsToFeet(zone.NearRange) + _sensorDistance;
            int outFeet = this.BinsToFeet(zone.FarRange) + _sensorDistance + counting_inc;
            float inMeters = 0;
            float outMeters = 0;
            if (QUATEVODriver.MetricUnits)
            {
                // The previous-value fields are taken from the box before its new text is written.
                _prevNearRangeF = _rangeBox.FieldFloatValues[0];
                _prevFarRangeF = _rangeBox.FieldFloatValues[1];
                inMeters = this.FeetToMeters(inFeet);
                outMeters = this.FeetToMeters(outFeet);
                _rangeBox.InputString = inMeters.ToString("0.0") + QUATEVOLanguage.QUATEVOStrings.STR(" to ") + outMeters.ToString("0.0");
            }
            else
            {
                _prevNearRange = _rangeBox.FieldValues[0];
                _prevFarRange = _rangeBox.FieldValues[1];
                _rangeBox.InputString = inFeet.ToString() + QUATEVOLanguage.QUATEVOStrings.STR(" to ") + outFeet.ToString();
            }

            if (QUATEVODriver.MetricUnits)
            {
                // The same locals are reused for speed. In metric, mph is shown as km/h: 62 mph →
                // 99.78 + 0.5 → 100, which reverses the conversion in SpeedBoxChanged.
                inFeet = (int)(zone.MinSpeed * 1.6093f + 0.5f);
                outFeet = (int)(zone.MaxSpeed * 1.6093f + 0.5f);
            }
            else
            {
                inFeet = (int)zone.MinSpeed;
                outFeet = (int)zone.MaxSpeed;
            }
            _speedBox.InputString = inFeet.ToString() + " - " + outFeet.ToString();
            _etaBox.InputString = zone.MinETA.ToString("0.0") + " - " + zone.MaxETA.ToString("0.0");
        }
    }
}
