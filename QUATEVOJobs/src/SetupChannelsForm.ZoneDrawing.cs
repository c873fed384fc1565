/*
 * Custom-paints the channel and zone setup editor and restores the user's last selections from the
 * registry. The drawing methods read the same selection fields (_selectedChannel, _selectedAlert,
 * _selectedZone) and the CurrentChannel, CurrentAlert and CurrentZone objects, paint
 * fixed-coordinate shapes through BaseGlobals, and set the matching check boxes so they agree with
 * the model while painting. The tab drawers rebuild _channelTabRect and _zoneTabRect on every
 * paint, so those arrays only hold a tab's rectangle after that tab's draw method has run.
 * FetchPrefsFromRegistry needs _channels to hold eight channels before it runs. The popup handlers
 * only enable _closePopupsTimer when a popup is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;

using LorvoRa;
using QUATEVOJobs;
using QUATEVOProtocol;
using QUATEVOLanguage;
using WxCommunication;
using LorvoRa.Strings;

namespace QUATEVOJobs
{
    /// <summary>
    /// The setup channels/setup zone editor
    /// </summary>
    public partial class SetupChannelsForm : BaseForm
    {
        #region drawing & GUI

        /// <summary>
        /// Paints the priority-channel view: three alert tabs (Level 1, Level 2, Q) above a panel
        /// with unit-aware labels, then a simple roadway picture on the right. It also sets check
        /// boxes from the model and calls LoadPriorityChannelZoneControls on each paint, so it
        /// changes control state as well as pixels. _selectedAlert indexes CurrentChannel.Alerts
        /// directly, so it must lie within the alerts array; only 0, 1 and 2 have a tab layout in
        /// the switch.
        /// </summary>
        private void DrawPriorityChannel(System.Drawing.Graphics g)
        {
            // Pale yellow marks an enabled alert; mid gray (128,128,128) marks a disabled one
            // throughout this method.
            System.Drawing.Color _yellow = System.Drawing.Color.FromArgb(239, 233, 186);
            System.Drawing.Font _aFont = new System.Drawing.Font("Tahoma", 8, System.Drawing.FontStyle.Bold);
            // Two outlined panels: the left one (x 7, y 110) holds labels and fields, the right
            // one (x 127, y 22) holds the roadway picture.
            BaseGlobals.DrawRectangle(g, System.Drawing.Color.Black, 7, 110, 123, 158);
            BaseGlobals.DrawRectangle(g, System.Drawing.Color.Black, 127, 22, 101, 246);

            // Panel text is black by default and turns white when the selected alert is disabled,
            // so it stays readable on the gray fill.
            System.Drawing.Color _textColor = System.Drawing.Color.Black;
            if (CurrentChannel.Alerts[_selectedAlert].Enabled == false)
            {
                BaseGlobals.FillRectangle(g, System.Drawing.Color.FromArgb(128, 128, 128), 8, 111, 121, 156);
                BaseGlobals.FillRectangle(g, System.Drawing.Color.FromArgb(128, 128, 128), 128, 23, 99, 244);
                _textColor = System.Drawing.Color.White;
            }
            else
            {
                BaseGlobals.FillRectangle(g, _yellow, 8, 111, 121, 156);
                BaseGlobals.FillRectangle(g, _yellow, 128, 23, 99, 244);
            }

            // Each case draws the selected alert's tab taller and in the panel color so it merges
            // with the panel below; the other two tabs are drawn 13 pixels high in white (enabled)
            // or gray (disabled) with a black outline.
            switch (_selectedAlert)
            {
                // Level 1 selected: its tab is filled 20 pixels tall starting at y 97, which runs
                // past the panel's top edge at y 110 and hides the border between tab and panel.
                case 0:
                    BaseGlobals.DrawRectangle(g, System.Drawing.Color.Black, 7, 96, 47, 14);
                    if (CurrentChannel.Alerts[0].Enabled == true)
                    {
                        BaseGlobals.FillRectangle(g, _yellow, 8, 97, 45, 20);
                        BaseGlobals.DrawString(g, QUATEVOStrings.STR("Level 1"), _aFont, System.Drawing.Color.Black, 10, 98);
                    }
                    else
                    {
                        BaseGlobals.FillRectangle(g, System.Drawing.Color.FromArgb(128, 128, 128), 8, 97, 45, 20);
                        BaseGlobals.DrawString(g, QUATEVOStrings.STR("Level 1"), _aFont, System.Drawing.Color.White, 10, 98);
                    }

                    // Unselected tabs always get their black outline redrawn after the fill,
                    // because the fill covers the border pixels.
                    if (CurrentChannel.Alerts[1].Enabled == true)
                    {
                        BaseGlobals.FillRectangle(g, System.Drawing.Color.White, 56, 96, 47, 13);
                        BaseGlobals.DrawString(g, QUATEVOStrings.STR("Level 2"), _aFont, System.Drawing.Color.Black, 59, 96);
                    }
                    else
                    {
                        BaseGlobals.FillRectangle(g, System.Drawing.Color.FromArgb(128, 128, 128), 56, 96, 47, 13);
                        BaseGlobals.DrawString(g, QUATEVOStrings.STR("Level 2"), _aFont, System.Drawing.Color.White, 59, 96);
                    }
                    BaseGlobals.DrawRectangle(g, System.Drawing.Color.Black, 56, 96, 47, 13);

                    if (CurrentChannel.Alerts[2].Enabled == true)
                    {
                        BaseGlobals.FillRectangle(g, System.Drawing.Color.White, 105, 96, 19, 13);
                        BaseGlobals.DrawString(g, QUATEVOStrings.STR("Q"), _aFont, System.Drawing.Color.Black, 108, 96);
                    }
                    else
                    {
                        BaseGlobals.FillRectangle(g, System.Drawing.Color.FromArgb(128, 128, 128), 105, 96, 19, 13);
                        BaseGlobals.DrawString(g, QUATEVOStrings.STR("Q"), _aFont, System.Drawing.Color.White, 108, 96);
                    }
                    BaseGlobals.DrawRectangle(g, System.Drawing.Color.Black, 105, 96, 19, 13);
                    break;
                // Level 2 selected: Level 1 and Q are drawn as flat tabs and the Level 2 tab is
                // the tall one at x 56.
                case 1: //Level2
                    if (CurrentChannel.Alerts[0].Enabled == true)
                    {
                        BaseGlobals.FillRectangle(g, System.Drawing.Color.White, 7, 96, 47, 13);
                        BaseGlobals.DrawString(g, QUATEVOStrings.STR("Level 1"), _aFont, System.Drawing.Color.Black, 10, 96);
                    }
                    else
                    {
                        BaseGlobals.FillRectangle(g, System.Drawing.Color.FromArgb(128, 128, 128), 7, 96, 47, 13);
                        BaseGlobals.DrawString(g, QUATEVOStrings.STR("Level 1"), _aFont, System.Drawing.Color.White, 10, 96);
                    }
                    BaseGlobals.DrawRectangle(g, System.Drawing.Color.Black, 7, 96, 47, 13);

                    // The outline goes down before the fill here; the fill starts one pixel inside
                    // (57, 97) so the left, top and right edges of the outline survive.
                    BaseGlobals.DrawRectangle(g, System.Drawing.Color.Black, 56, 96, 47, 14);
                    if (CurrentChannel.Alerts[1].Enabled == true)
                    {
                        BaseGlobals.FillRectangle(g, _yellow, 57, 97, 45, 20);
                        BaseGlobals.DrawString(g, QUATEVOStrings.STR("Level 2"), _aFont, System.Drawing.Color.Black, 59, 98);
                    }
                    else
                    {
                        BaseGlobals.FillRectangle(g, System.Drawing.Color.FromArgb(128, 128, 128), 57, 97, 45, 20);
                        BaseGlobals.DrawString(g, QUATEVOStrings.STR("Level 2"), _aFont, System.Drawing.Color.White, 59, 98);
                    }

                    if (CurrentChannel.Alerts[2].Enabled == true)
                    {
                        BaseGlobals.FillRectangle(g, System.Drawing.Color.White, 105, 96, 19, 13);
                        BaseGlobals.DrawString(g, QUATEVOStrings.STR("Q"), _aFont, System.Drawing.Color.Black, 108, 96);
                    }
                    else
                    {
                        BaseGlobals.FillRectangle(g, System.Drawing.Color.FromArgb(128, 128, 128), 105, 96, 19, 13);
                        BaseGlobals.DrawString(g, QUATEVOStrings.STR("Q"), _aFont, System.Drawing.Color.White, 108, 96);
                    }
                    BaseGlobals.DrawRectangle(g, System.Drawing.Color.Black, 105, 96, 19, 13);
                    break;
                // Q (queue clearance) selected: its tab label uses _textColor, which is already
                // white if this alert is disabled, instead of picking a color per branch.
                case 2: //Q
                    if (CurrentChannel.Alerts[0].Enabled == true)
                    {
                        BaseGlobals.FillRectangle(g, System.Drawing.Color.White, 7, 96, 47, 13);
                        BaseGlobals.DrawString(g, QUATEVOStrings.STR("Level 1"), _aFont, System.Drawing.Color.Black, 10, 96);
                    }
                    else
                    {
                        BaseGlobals.FillRectangle(g, System.Drawing.Color.FromArgb(128, 128, 128), 7, 96, 47, 13);
                        BaseGlobals.DrawString(g, QUATEVOStrings.STR("Level 1"), _aFont, System.Drawing.Color.Black, 10, 96);
                    }
                    BaseGlobals.DrawRectangle(g, System.Drawing.Color.Black, 7, 96, 47, 13);

                    if (CurrentChannel.Alerts[1].Enabled == true)
                    {
                        BaseGlobals.FillRectangle(g, System.Drawing.Color.White, 56, 96, 47, 13);
                        BaseGlobals.DrawString(g, QUATEVOStrings.STR("Level 2"), _aFont, System.Drawing.Color.Black, 59, 96);
                    }
                    else
                    {
                        BaseGlobals.FillRectangle(g, System.Drawing.Color.FromArgb(128, 128, 128), 56, 96, 47, 13);
                        BaseGlobals.DrawString(g, QUATEVOStrings.STR("Level 2"), _aFont, System.Drawing.Color.Black, 59, 96);
                    }
                    BaseGlobals.DrawRectangle(g, System.Drawing.Color.Black, 56, 96, 47, 13);

                    // Narrow Q tab outline, 19 wide, drawn before the fill like the other selected
                    // tabs.
                    BaseGlobals.DrawRectangle(g, System.Drawing.Color.Black, 105, 96, 19, 14);

                    if (CurrentChannel.Alerts[2].Enabled == true)
                    {
                        BaseGlobals.FillRectangle(g, _yellow, 106, 97, 17, 20);
                    }
                    else
                    {
                        BaseGlobals.FillRectangle(g, System.Drawing.Color.FromArgb(128, 128, 128), 106, 97, 17, 20);
                    }
                    BaseGlobals.DrawString(g, QUATEVOStrings.STR("Q"), _aFont, _textColor, 108, 98);
                    break;
            }

            // Unit labels follow the global QUATEVODriver.MetricUnits flag: metres and km/h when
            // set, feet and mph otherwise.
            if (QUATEVODriver.MetricUnits)
            {
                // The discovery-range heading is shown only for Level 1 and Level 2 (alerts 0 and
                // 1); the Q alert has its own heading drawn further down.
                if (_selectedAlert <= 1)
                {
                    BaseGlobals.DrawString(g, QUATEVOStrings.STR("Discovery Range (m):"), _aFont, System.Drawing.Color.Black, 12, 112);
                }

                BaseGlobals.DrawString(g, QUATEVOStrings.STR("Range (m):"), _aFont, _textColor, 39, 151);
                BaseGlobals.DrawString(g, QUATEVOStrings.STR("Speed (kph):"), _aFont, _textColor, 39, 191);
            }
            else
            {
                if (_selectedAlert <= 1)
                {
                    BaseGlobals.DrawString(g, QUATEVOStrings.STR("Discovery Range(feet):"), _aFont, System.Drawing.Color.Black, 12, 112);
                }

                BaseGlobals.DrawString(g, QUATEVOStrings.STR("Range (feet):"), _aFont, _textColor, 39, 151);
                BaseGlobals.DrawString(g, QUATEVOStrings.STR("Speed (mph):"), _aFont, _textColor, 39, 191);
            }

            BaseGlobals.DrawString(g, QUATEVOStrings.STR("ETA (seconds):"), _aFont, _textColor, 39, 231);

            // For Q the panel shows an enabled check box in place of the range comparison; for
            // Level 1 and Level 2 it hides that box and uses _rangeCheck to show the alert's
            // enabled state.
            if (_selectedAlert == 2)
            {
                BaseGlobals.DrawString(g, QUATEVOStrings.STR("Queue Clearance"), _aFont, _textColor, 17, 115);
                BaseGlobals.DrawString(g, QUATEVOStrings.STR("Enabled"), _aFont, _textColor, 39, 133);

                // Visibility is switched on each paint, so moving between alerts shows or hides
                // the box without any separate handler.
                _alertEnabledCheck.Visible = true;
                if (CurrentChannel.Alerts[2].Enabled == true)
                {
                    _alertEnabledCheck.Checked = true;
                }
                else
                {
                    _alertEnabledCheck.Checked = false;
                }
            }
            else
            {
                // Comparison sign for the discovery range: Level 2 shows "<", Level 1 shows ">=".
                if (_selectedAlert == 1)
                {
                    BaseGlobals.DrawString(g, "<", _aFont, System.Drawing.Color.Black, 16, 129);
                }
                else
                {
                    BaseGlobals.DrawString(g, ">=", _aFont, System.Drawing.Color.Black, 16, 129);
                }

                _alertEnabledCheck.Visible = false;
                if (CurrentChannel.Alerts[_selectedAlert].Enabled == true)
                {
                    _rangeCheck.Checked = true;
                }
                else
                {
                    _rangeCheck.Checked = false;
                }
            }

            // Speed and ETA check boxes follow the current zone's flags whichever alert is
            // selected.
            if (CurrentZone.SpeedEnabled == true)
            {
                _speedCheck.Checked = true;
            }
            else
            {
                _speedCheck.Checked = false;
            }

            if (CurrentZone.ETAEnabled == true)
            {
                _etaCheck.Checked = true;
            }
            else
            {
                _etaCheck.Checked = false;
            }

            // Runs after the check states above are set, so the zone controls load against check
            // boxes that already match the model.
            LoadPriorityChannelZoneControls();

            //Simple roadway drawing
            BaseGlobals.FillRectangle(g, System.Drawing.Color.Black, _simpleRoadwayRect.X, _simpleRoadwayRect.Y, _simpleRoadwayRect.Width, _simpleRoadwayRect.Height, false);
            // Two 2-pixel white lane lines at x 154 and x 201 split the black roadway rectangle
            // into lanes.
            BaseGlobals.FillRectangle(g, System.Drawing.Color.White, 154, 22, 2, 246);
            BaseGlobals.FillRectangle(g, System.Drawing.Color.White, 201, 22, 2, 246);
            // Order matters: beam and stop bar go first, then the zone, sensor and labels, so the
            // later items paint over the earlier ones.
            DrawBeam(ref g);
            DrawStopbar(ref g);

            // Discovery-range labels belong to Level 1 only and are left off for Level 2 and Q.
            if (_selectedAlert == 0)
            {
                DrawDiscoveryRangeLabels(ref g);
            }

            DrawSimpleZone(ref g);
            DrawSensor(ref g);
            DrawSimpleZoneLabels(ref g);
        }

        /// <summary>
        /// Paints the channel frame and a row of eight channel tabs along its top, with the
        /// selected tab wide (about 80 pixels, showing number and name) and the others 20 pixels
        /// wide showing only the number. A running x cursor places each tab, so one tab's width
        /// moves every tab to its right.
        /// </summary>
        private void DrawChannelTabs(System.Drawing.Graphics g)
        {
            // The frame takes gold when the current channel is enabled and light gray otherwise;
            // these fields are then reused per tab inside the loop.
            _channelBackColor = System.Drawing.Color.LightGray;
            _channelTextColor = System.Drawing.Color.Black;
            // A new array on each paint, filled with one rectangle per tab as the loop places it.
            _channelTabRect = new System.Drawing.Rectangle[8];

            if (CurrentChannel.Enabled == true)
            {
                _channelBackColor = System.Drawing.Color.FromArgb(213, 196, 98);
            }

            BaseGlobals.FillRectangle(g, _channelBackColor, 2, 18, 229, 253);
            BaseGlobals.DrawRectangle(g, System.Drawing.Color.Gray, 2, 18, 229, 253);
            BaseGlobals.DrawRectangle(g, System.Drawing.Color.White, 3, 19, 227, 251);

            // _cursor is the left x of the next tab; _finalPoint remembers the right edge of the
            // selected tab so the frame's top border can resume from there.
            int _cursor = 3,
                 _finalPoint = _cursor;
            string _chanName = "C";
            for (int j = 0; j < 8; j++)
            {
                _channelBackColor = System.Drawing.Color.LightGray;
                _channelTextColor = System.Drawing.Color.Black;

                // A tab is gold when its working channel is enabled or when there is no working
                // channel for that slot; only a present, disabled channel gets light gray.
                if ((_workingChannels[j] == null) || (_workingChannels[j].Enabled == true))
                {
                    _channelBackColor = System.Drawing.Color.FromArgb(213, 196, 98);
                }

                // Worked layout with channel 3 selected (index 2): tabs 0 and 1 start at 3 and 23,
                // the cursor reaches 43, gets +2 to 45 for the selected tab, which then advances
                // it by 83 to 128; tabs 3 to 7 add 20 each, ending at 228.
                if (_selectedChannel == j)
                {
                    // Two extra pixels of room so the selected tab's raised border does not touch
                    // the neighbour on its left.
                    _cursor = _cursor + 2;

                    BaseGlobals.FillRectangle(g, _channelBackColor, _cursor + 1, 4, 80, 16);
                    // The stored rectangle goes through BaseGlobals.MultiAdjust, so what is saved
                    // may differ from the drawing coordinates.
                    _channelTabRect[j] = BaseGlobals.MultiAdjust(new System.Drawing.Rectangle(_cursor + 1, 4, 80, 16));

                    //erase section of bottom horizontal border
                    BaseGlobals.DrawLine(g, System.Drawing.Color.Gray, 3, 18, _cursor, 18);

                    //left side
                    BaseGlobals.DrawLine(g, System.Drawing.Color.Gray, _cursor, 18, _cursor, 6);
                    // Gray outer outline of the raised tab with 2-pixel diagonal corners at top
                    // left and top right.
                    BaseGlobals.DrawLine(g, System.Drawing.Color.Gray, _cursor, 5, _cursor + 2, 3);
                    BaseGlobals.DrawLine(g, System.Drawing.Color.Gray, _cursor + 2, 3, _cursor + 79, 3);
                    BaseGlobals.DrawLine(g, System.Drawing.Color.Gray, _cursor + 79, 3, _cursor + 81, 5);
                    BaseGlobals.DrawLine(g, System.Drawing.Color.Gray, _cursor + 81, 6, _cursor + 81, 18);

                    // White inner highlight, one pixel inside the gray outline, drawn along the
                    // bottom-left and around the tab for a raised look.
                    BaseGlobals.DrawLine(g, System.Drawing.Color.White, 3, 19, _cursor + 1, 19);

                    BaseGlobals.DrawLine(g, System.Drawing.Color.White, _cursor + 1, 19, _cursor + 1, 5);
                    BaseGlobals.DrawLine(g, System.Drawing.Color.White, _cursor + 1, 6, _cursor + 3, 4);
                    BaseGlobals.DrawLine(g, System.Drawing.Color.White, _cursor + 2, 4, _cursor + 79, 4);
                    BaseGlobals.DrawLine(g, System.Drawing.Color.White, _cursor + 78, 4, _cursor + 80, 6);
                    BaseGlobals.DrawLine(g, System.Drawing.Color.White, _cursor + 80, 5, _cursor + 80, 19);

                    // The selected tab shows "number-name", numbering from 1, and always uses the
                    // current channel's name.
                    _chanName = $"{j+1}-{CurrentChannel.Name}";
                    // Names wider than 70 pixels in Tahoma 8 bold keep their first six characters
                    // plus "...", e.g. "3-Main Street Left" becomes "3-Main...".
                    if (StringMethods.MeasureTahoma8Bold(_chanName) > 70)
                    {
                        _chanName = _chanName.Remove(6, _chanName.Length - 6);
                        _chanName = _chanName + "...";
                    }
                    BaseGlobals.DrawString(g, _chanName, _channelFont, _channelTextColor, _cursor + 6, 7);
                    // 83 = the 81-pixel tab body plus a small gap before the next tab.
                    _cursor = _cursor + 83;
                    _finalPoint = _cursor;
                }
                else
                {
                    // Unselected tabs are filled 19 by 13 starting one pixel right of the cursor,
                    // leaving room for the border lines drawn on the cursor column.
                    BaseGlobals.FillRectangle(g, _channelBackColor, _cursor + 1, 5, 19, 13);
                    _channelTabRect[j] = BaseGlobals.MultiAdjust(new System.Drawing.Rectangle(_cursor + 1, 5, 19, 13));

                    //left side
                    if ((j != 0) && (_selectedChannel + 1 != j))
                    {
                        // A black divider is drawn on the tab's left edge except for the first tab
                        // and the tab right after the selected one, whose raised border already
                        // closes that side.
                        BaseGlobals.DrawLine(g, System.Drawing.Color.Black, _cursor + 1, 17, _cursor + 1, 6);
                    }

                    // White outline on the left, top and right of a small tab, with 2-pixel
                    // diagonal corners like the selected tab.
                    BaseGlobals.DrawLine(g, System.Drawing.Color.White, _cursor, 18, _cursor, 6);
                    BaseGlobals.DrawLine(g, System.Drawing.Color.White, _cursor, 6, _cursor + 2, 4);
                    BaseGlobals.DrawLine(g, System.Drawing.Color.White, _cursor + 2, 4, _cursor + 18, 4);
                    BaseGlobals.DrawLine(g, System.Drawing.Color.White, _cursor + 18, 4, _cursor + 20, 6);
                    BaseGlobals.DrawLine(g, System.Drawing.Color.White, _cursor + 20, 6, _cursor + 20, 18);

                    //count
                    _chanName = $"{j+1}";
                    // Small tabs show only the 1-based channel number.
                    BaseGlobals.DrawString(g, _chanName, _channelFont, _channelTextColor, _cursor + 6, 5);

                    _cursor = _cursor + 20;
                }
            }

            BaseGlobals.DrawLine(g, System.Drawing.Color.White, _cursor + 79, 5, _cursor + 79, 19);
            // Gray top border of the frame from the selected tab's right edge to x 230, so the
            // selected tab appears open into the frame below it.
            BaseGlobals.DrawLine(g, System.Drawing.Color.Gray, _finalPoint, 18, 230, 18);
        }

        /// <summary>
        /// Paints the zone settings panel: it sets the zone, speed, ETA, dynamic-density and
        /// qualified-count check boxes from CurrentZone, draws unit-aware labels and seven white
        /// value boxes, highlights the box for the selected filter, and hands each filter's text
        /// color to CenterFilterStrings.
        /// </summary>
        private void DrawZoneControls(System.Drawing.Graphics g)
        {
            // Light gray background means the zone is disabled; pale yellow (set below) means
            // enabled.
            _zoneTextColor = System.Drawing.Color.Black;
            _zoneBackColor = System.Drawing.Color.LightGray;

            if (CurrentZone.Enabled == true)
            {
                _zoneEnabledCheck.Checked = true;
                _zoneTextColor = System.Drawing.Color.Black;
                _zoneBackColor = System.Drawing.Color.FromArgb(239, 233, 186);
            }
            else
            {
                _zoneEnabledCheck.Checked = false;
            }

            if (CurrentZone.SpeedEnabled == true)
            {
                _speedCheck.Checked = true;
            }
            else
            {
                _speedCheck.Checked = false;
            }

            if (CurrentZone.ETAEnabled == true)
            {
                _etaCheck.Checked = true;
            }
            else
            {
                _etaCheck.Checked = false;
            }

            // Dynamic density and qualified count are exclusive choices: the code always checks
            // exactly one, qualified count whenever dynamic density is off.
            if (CurrentZone.DynamicDensityEnabled == true)
            {
                _dynamicDensityCheck.Checked = true;
                _qualCntCheck.Checked = false;
            }
            else
            {
                _dynamicDensityCheck.Checked = false;
                _qualCntCheck.Checked = true;
            }

            // The check boxes take the panel's background color so they blend into an enabled or
            // disabled zone panel.
            _dynamicDensityCheck.BackColor = _qualCntCheck.BackColor = _etaCheck.BackColor = _rangeCheck.BackColor = _speedCheck.BackColor = _zoneEnabledCheck.BackColor = _zoneBackColor;

            // Metric labels are the default; only Units.english switches to feet and mph.
            string _rangeType = QUATEVOStrings.STR("(m)"),
                    _speedType = QUATEVOStrings.STR("(kph)");
            if (_units == Units.english)
            {
                _rangeType = QUATEVOStrings.STR("(ft)");
                _speedType = QUATEVOStrings.STR("(mph)");
            }

            // Gray separators at y 177 and y 213 split the range row, the speed/ETA rows and the
            // count rows.
            BaseGlobals.DrawString(g, QUATEVOStrings.STR("Range ") + _rangeType + ":", _zoneFont, _zoneTextColor, 65, 161);
            BaseGlobals.DrawLine(g, System.Drawing.Color.FromArgb(128, 128, 128), 60, 177, 219, 177);
            BaseGlobals.DrawString(g, QUATEVOStrings.STR("Speed ") + _speedType + ":", _zoneFont, _zoneTextColor, 76, 181);
            BaseGlobals.DrawString(g, QUATEVOStrings.STR("ETA (s):"), _zoneFont, _zoneTextColor, 76, 197);
            BaseGlobals.DrawString(g, QUATEVOStrings.STR("Qualified Count:"), _zoneFont, _zoneTextColor, 76, 216);
            BaseGlobals.DrawLine(g, System.Drawing.Color.FromArgb(128, 128, 128), 60, 213, 219, 213);
            BaseGlobals.DrawString(g, QUATEVOStrings.STR("Dynamic Density: "), _zoneFont, _zoneTextColor, 76, 231);

            // White value boxes; the coordinates here must match the cases in the filter switch
            // below, which repaint the same box in dark blue when it is selected.
            BaseGlobals.FillRectangle(g, System.Drawing.Color.White, 135, 161, 85, 13); //range border
            BaseGlobals.FillRectangle(g, System.Drawing.Color.White, 154, 181, 66, 13); //speed border
            BaseGlobals.FillRectangle(g, System.Drawing.Color.White, 154, 197, 66, 13); //eta border
            BaseGlobals.FillRectangle(g, System.Drawing.Color.White, 166, 216, 54, 13); //Qual cnt border

            // The bottom row at y 247 holds three 40-wide boxes for headway, utilization and
            // tuning, spaced 46 pixels apart.
            BaseGlobals.FillRectangle(g, System.Drawing.Color.White, 84, 247, 40, 13); //headway border
            BaseGlobals.FillRectangle(g, System.Drawing.Color.White, 130, 247, 40, 13); //utilization border
            BaseGlobals.FillRectangle(g, System.Drawing.Color.White, 176, 247, 40, 13); //tuning border

            // Every filter's text starts black; only the selected filter switches to white so it
            // reads on the dark blue highlight.
            System.Drawing.Color _rangeColor = System.Drawing.Color.Black,
                                _speedColor = System.Drawing.Color.Black,
                                _etaColor = System.Drawing.Color.Black,
                                _qualColor = System.Drawing.Color.Black,
                                _headwayColor = System.Drawing.Color.Black,
                                _utilizationColor = System.Drawing.Color.Black,
                                _tuningColor = System.Drawing.Color.Black;

            // With no filter selected all boxes stay white with black text.
            if (_zoneFilterSelected != ZoneFilter.none)
            {
                // If the selected filter matches none of the cases, these stay 0 and the highlight
                // fill below has zero size.
                int _x = 0,
                    _y = 0,
                    _w = 0,
                    _h = 0;

                switch (_zoneFilterSelected)
                {
                    case ZoneFilter.range:
                        _x = 135;
                        _y = 161;
                        _w = 85;
                        _h = 13;
                        _rangeColor = System.Drawing.Color.White;
                        break;
                    case ZoneFilter.speed:
                        _x = 154;
                        _y = 181;
                        _w = 66;
                        _h = 13;
                        _speedColor = System.Drawing.Color.White;
                        break;
                    case ZoneFilter.eta:
                        _x = 154;
                        _y = 197;
                        _w = 66;
                        _h = 13;
                        _etaColor = System.Drawing.Color.White;
                        break;
                    case ZoneFilter.qualcnt:
                        _x = 166;
                        _y = 216;
                        _w = 54;
                        _h = 13;
                        _qualColor = System.Drawing.Color.White;
                        break;
                    case ZoneFilter.headway:
                        _x = 84;
                        _y = 247;
                        _w = 40;
                        _h = 13;
                        _headwayColor = System.Drawing.Color.White;
                        break;
                    case ZoneFilter.utilization:
                        _x = 130;
                        _y = 247;
                        _w = 40;
                        _h = 13;
                        _utilizationColor = System.Drawing.Color.White;
                        break;
                    case ZoneFilter.tuning:
                        _x = 176;
                        _y = 247;
                        _w = 40;
                        _h = 13;
                        _tuningColor = System.Drawing.Color.White;
                        break;
                }

                // The selected box is repainted dark blue over its white fill, e.g. speed selected
                // fills (154, 181, 66, 13).
                BaseGlobals.FillRectangle(g, System.Drawing.Color.DarkBlue, _x, _y, _w, _h);
            }

            // Each filter's value text is drawn after the boxes so it sits on top of the white or
            // dark blue fill.
            CenterFilterStrings(g, ZoneFilter.range, _rangeColor);
            CenterFilterStrings(g, ZoneFilter.speed, _speedColor);
            CenterFilterStrings(g, ZoneFilter.eta, _etaColor);
            CenterFilterStrings(g, ZoneFilter.qualcnt, _qualColor);

            CenterFilterStrings(g, ZoneFilter.headway, _headwayColor);
            CenterFilterStrings(g, ZoneFilter.utilization, _utilizationColor);
            CenterFilterStrings(g, ZoneFilter.tuning, _tuningColor);
        }

        /// <summary>
        /// Paints four vertical zone tabs down the left side starting at (11, 158), each enabled or
        /// disabled according to CurrentAlert's Zone1 to Zone4, with the selected tab wider and
        /// taller and joined to a content panel to its right. Tab positions accumulate, so a taller
        /// selected tab pushes the tabs below it down.
        /// </summary>
        private void DrawZoneTabs(System.Drawing.Graphics g)
        {
            _zoneBackColor = System.Drawing.Color.FromArgb(239, 233, 186);
            _zoneTextColor = System.Drawing.Color.Black;
            _zoneBorderColor = System.Drawing.Color.Black;

            // Selected tabs are 45 by 24, unselected 40 by 18; _zoneYOffset is the running top of
            // the next tab.
            int _zoneXOffset1 = 11,
                _zoneYOffset = 158,
                _highlightZoneWidth = 45,
                _highlightZoneWidth2 = 40,
                _highlightZoneHeight = 18,
                _highlightZoneHeight2 = 24;

            bool _zoneEnabled = true;
            // The zones come from the currently selected alert, so switching alerts can change
            // which tabs are shown as disabled.
            Alert _displayAlert = CurrentAlert;

            // Rebuilt each paint with one rectangle per zone tab.
            _zoneTabRect = new System.Drawing.Rectangle[4];

            for (int i = 0; i < 4; i++)
            {
                switch (i)
                {
                    case 0:
                        _zoneEnabled = _displayAlert.Zone1.Enabled;
                        break;
                    case 1:
                        _zoneEnabled = _displayAlert.Zone2.Enabled;
                        break;
                    case 2:
                        _zoneEnabled = _displayAlert.Zone3.Enabled;
                        break;
                    case 3:
                        _zoneEnabled = _displayAlert.Zone4.Enabled;
                        break;
                }

                // Colors are reset for each tab so one disabled zone does not tint the tabs after
                // it.
                _zoneBackColor = System.Drawing.Color.FromArgb(239, 233, 186);
                _zoneTextColor = System.Drawing.Color.Black;
                if (_zoneEnabled == false)
                {
                    _zoneTextColor = System.Drawing.Color.Black;
                    _zoneBackColor = System.Drawing.Color.LightGray;
                }

                // Worked layout with zone 2 selected (index 1): zone 1 at y 158 (18 tall, next
                // 184), zone 2 at 184 (24 tall, next 216), zone 3 at 216 (next 242), zone 4 at
                // 242.
                if (i == _selectedZone)
                {
                    //selected
                    BaseGlobals.FillRectangle(g, _zoneBackColor, _zoneXOffset1, _zoneYOffset, _highlightZoneWidth, _highlightZoneHeight2); //left tab
                    BaseGlobals.DrawRectangle(g, _zoneBorderColor, _zoneXOffset1, _zoneYOffset, _highlightZoneWidth + 1, _highlightZoneHeight2 + 1); //outside border
                    BaseGlobals.DrawString(g, QUATEVOStrings.STR("Zone") + (i + 1).ToString(), _zoneFont, _zoneTextColor, _zoneXOffset1 + 6, _zoneYOffset + 5);

                    // The content panel starts at x 56, just right of the selected tab, and spans
                    // 167 by 106, ending near x 223 and y 264.
                    BaseGlobals.FillRectangle(g, _zoneBackColor, _zoneXOffset1 + _highlightZoneWidth, 158, 167, 106);

                    // Panel border drawn as separate lines so the stretch of the left edge covered
                    // by the selected tab is left open, joining tab and panel.
                    BaseGlobals.DrawLine(g, _zoneBorderColor, 55, _zoneYOffset + _highlightZoneHeight2, 55, 263);
                    BaseGlobals.DrawLine(g, _zoneBorderColor, 55, 263, 223, 263);
                    BaseGlobals.DrawLine(g, _zoneBorderColor, 223, 263, 223, 158);
                    BaseGlobals.DrawLine(g, _zoneBorderColor, 223, 158, 55, 158);
                    // Upper part of the left edge, from the panel top down to the tab's top; when
                    // zone 1 is selected this is a single point.
                    BaseGlobals.DrawLine(g, _zoneBorderColor, 55, 158, 55, _zoneYOffset);

                    // Stored tab rectangles go through BaseGlobals.MultiAdjust like the channel
                    // tabs.
                    _zoneTabRect[i] = BaseGlobals.MultiAdjust(new System.Drawing.Rectangle(_zoneXOffset1, _zoneYOffset, _highlightZoneWidth, _highlightZoneHeight2));

                    // The selected tab advances the offset by its taller 24-pixel height.
                    _zoneYOffset = _zoneYOffset + _highlightZoneHeight2;
                }
                else
                {
                    // Unselected tabs are the narrower 40 by 18 size, outlined in black one pixel
                    // larger than the fill.
                    BaseGlobals.FillRectangle(g, _zoneBackColor, _zoneXOffset1, _zoneYOffset, _highlightZoneWidth2, _highlightZoneHeight);
                    BaseGlobals.DrawRectangle(g, System.Drawing.Color.Black, _zoneXOffset1, _zoneYOffset, _highlightZoneWidth2 + 1, _highlightZoneHeight + 1);

                    // Text inset is 1 pixel on the full framework and 3 otherwise.
                    int m = 1;
                    if (!BaseGlobals.FullFramework)
                    {
                        m = 3;
                    }
                    BaseGlobals.DrawString(g, QUATEVOStrings.STR("Zone") + (i + 1).ToString(), _zoneFont, _zoneTextColor, _zoneXOffset1 + m, _zoneYOffset + 2);
                    _zoneTabRect[i] = BaseGlobals.MultiAdjust(new System.Drawing.Rectangle(_zoneXOffset1, _zoneYOffset, _highlightZoneWidth2, _highlightZoneHeight));
                    _zoneYOffset = _zoneYOffset + _highlightZoneHeight;
                }

                // An 8-pixel gap separates consecutive tabs.
                _zoneYOffset = _zoneYOffset + 8;
            }
        }

        /// <summary>
        /// Outlines the simple zone rectangle twice: a black copy shifted by one pixel right and
        /// down under a light-yellow one, giving a drop-shadow outline.
        /// </summary>
        private void DrawSimpleZone(ref System.Drawing.Graphics g)
        {
            BaseGlobals.DrawRectangle(g, System.Drawing.Color.Black, _simpleZoneBounds.X + 1, _simpleZoneBounds.Y + 1, _simpleZoneBounds.Width, _simpleZoneBounds.Height, false);
            BaseGlobals.DrawRectangle(g, System.Drawing.Color.FromArgb(255, 255, 128), _simpleZoneBounds.X, _simpleZoneBounds.Y, _simpleZoneBounds.Width, _simpleZoneBounds.Height, false);
        }

        #endregion
        #region worker methods

        /// <summary>
        /// Restores the last channel, alert and zone selection, plus each channel's own alert and
        /// zone choice, from the current user's registry key, bringing each value into range before
        /// it is used. Reads _channels[0] to _channels[7], so all eight channels must exist before
        /// this runs.
        /// </summary>
        private void FetchPrefsFromRegistry()
        {
            const uint HKEY_CURRENT_USER = 0x80000001;
            BaseRegistry _br = new BaseRegistry(BaseGlobals.FullFramework);

            //get data from registry
            _selectedChannel = _br.GetInt(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS200\\ChannelsSetup", "ChannelSelected");
            // The three overall selections are read together here, then validated below as one
            // group.
            _selectedAlert = _br.GetInt(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS200\\ChannelsSetup", "AlertSelected");
            _selectedZone = _br.GetInt(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS200\\ChannelsSetup", "ZoneSelected");

            //validate data
            if ((_selectedChannel < 0) || (_selectedChannel > 7))
            {
                // Checks cascade with else-if: a bad channel resets channel, alert and zone; a bad
                // alert resets alert and zone; a bad zone resets only the zone, so the lower
                // levels never keep a value chosen under a discarded parent.
                _selectedChannel = 0;
                _selectedAlert = 0;
                _selectedZone = 0;
            }
            else if ((_selectedAlert < 0) || (_selectedAlert > 3))
            {
                // Alert values 0 to 3 are accepted here.
                _selectedAlert = 0;
                _selectedZone = 0;
            }
            else if ((_selectedZone < 0) || (_selectedZone > 3))
            {
                _selectedZone = 0;
            }

            //selected alerts
            int _alertSelect = 0,
                 _zoneSelect = 0;
            // Per-channel value names are built as "Channel" + index + "Alert" or "Zone", with
            // indexes 0 to 7.
            string _keyName = "",
                    _keyName2 = "";

            // Each channel's saved alert and zone are read and stored on the channel, whichever
            // channel is currently selected.
            for (int j = 0; j < 8; j++)
            {
                _keyName = "Channel" + j.ToString() + "Alert";
                _keyName2 = "Channel" + j.ToString() + "Zone";
                _alertSelect = _br.GetInt(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS200\\ChannelsSetup", _keyName);
                _zoneSelect = _br.GetInt(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS200\\ChannelsSetup", _keyName2);

                ChannelType _ct = _channels[j].Type;
                // The alert limit depends on channel type: normal channels accept 0 to 3, latched
                // ones 0 to 1, and other types are only checked for negatives; e.g. a latched
                // channel with 2 stored falls back to 0.
                if ((_alertSelect < 0) || (_ct == ChannelType.normal && _alertSelect >= 4) || (_ct == ChannelType.latched && _alertSelect >= 2))
                {
                    _alertSelect = 0;
                }

                // Zone selections accept 0 to 3 for every channel type.
                if ((_zoneSelect < 0) || (_zoneSelect >= 4))
                {
                    _zoneSelect = 0;
                }

                // The alert's SelectedZone is set on a local variable and then stored back with
                // SetAlert, so the channel holds the updated alert.
                _channels[j].SelectedAlert = _alertSelect;
                Alert _a = _channels[j].Alerts[_alertSelect];
                _a.SelectedZone = _zoneSelect;
                _channels[j].SetAlert(_alertSelect, _a);
            }
        }

        #endregion
        #region events

        /// <summary>
        /// Called when a filters popup or the qualified-count filter popup returns a result. On
        /// Cancel it enables _closePopupsTimer and closes nothing here; every other result is
        /// ignored by this handler.
        /// </summary>
        private void FiltersPopupEventNotice(object sender, BaseDlgBox.DlgBoxResult result)
        {
            if (_filtersPopup != null)
            {
                if (result == BaseDlgBox.DlgBoxResult.Cancel)
                {
                    _closePopupsTimer.Enabled = true;
                }
            }

            // Checked separately from the filters popup; when both popups exist, a Cancel enables
            // the same timer twice, which has no extra effect.
            if (_qCountFilterPopup != null)
            {
                if (result == BaseDlgBox.DlgBoxResult.Cancel)
                {
                    _closePopupsTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Same pattern for the dynamic-density popup: a Cancel only enables _closePopupsTimer, and
        /// every other result is ignored here.
        /// </summary>
        private void DynamicDensityPopupEventNotice(object sender, BaseDlgBox.DlgBoxResult result)
        {
            if (_dynamicDensityPopup != null)
            {
                if (result == BaseDlgBox.DlgBoxResult.Cancel)
                {
                    _closePopupsTimer.Enabled = true;
                }
            }
        }

        #endregion
    }
}
