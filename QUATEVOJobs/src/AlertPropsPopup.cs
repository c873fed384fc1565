/*
 * Shows a read-only summary of one alert of a channel in a titled popup, drawing all text onto the
 * base dialog's bitmap in OnPaint. The constructor only builds the title and size and keeps the
 * channel and the 0-based alert index, so every paint reads the channel's alert data as it is at
 * that moment. Priority channels show range, speed and ETA in feet or metres and mph or kph,
 * shifted by the stop-bar distance from the sensor setup. Other channels show the logic and which
 * zones are enabled and inverted.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QUATEVOProtocol;
using QUATEVOLanguage;
using LorvoRa;

namespace QUATEVOJobs
{
    /// <summary>
    /// Summary description for AlertPropsPopup.
    /// </summary>
    public class AlertPropsPopup : BaseDlgBox
    {
        /// <summary>
        /// The channel we are popped up for.
        /// </summary>
        private Channel _channel;

        /// <summary>
        /// Which alert we're popped up for 0-based.
        /// </summary>
        private int _alert;

        /// <summary>
        /// The title numbers alerts from 1, so alert 0 reads as Alert1. On a priority channel,
        /// index 2 is labelled as the queue and the others as levels, so alert 1 gets Level2.
        /// </summary>
        public AlertPropsPopup(Channel channel, int alert)
        {
            _channel = channel;
            Title = " " + _channel.Name + "-" + QUATEVOLanguage.QUATEVOStrings.STR("Alert") + (alert + 1).ToString();

            if (channel.Type == ChannelType.priority)
            {
                if (alert == 2)
                {
                    Title += " (" + QUATEVOLanguage.QUATEVOStrings.STR("Queue") + ")";
                }
                else
                {
                    Title += " (" + QUATEVOLanguage.QUATEVOStrings.STR("Level") + (alert + 1).ToString() + ")";
                }
            }

            ShowTitleBar = true;
            Width = (int)BaseGlobals.MultiAdjust(189, true, true);
            Height = (int)BaseGlobals.MultiAdjust(139, true, true);

            _alert = alert;
        }

        /// <summary>
        /// Paint the form.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Lines and text go into the dialog's _bitmap rather than e.Graphics, and base.OnPaint
            // runs only after all drawing is done.
            Graphics g = Graphics.FromImage(_bitmap);

            Color fontColor = Color.Black;

            Font fnt = new Font("Tahoma", 8, FontStyle.Bold);

            Color whiteColor = Color.White;
            Color lightGrayColor = Color.LightGray;
            Color lightYellowColor = Color.FromArgb(255, 255, 170);

            Color darkGrayColor = Color.FromArgb(108, 108, 108);

            // This top divider is drawn for both channel kinds, while the second divider's
            // position depends on the branch below.
            BaseGlobals.DrawLine(g, darkGrayColor, 7, 49, 181, 49, false);
            BaseGlobals.DrawLine(g, lightYellowColor, 7, 50, 181, 50, false);

            if (_channel.Type == ChannelType.priority)
            {
                BaseGlobals.DrawLine(g, darkGrayColor, 7, 75, 181, 75, false);
                BaseGlobals.DrawLine(g, lightYellowColor, 7, 76, 181, 76, false);

                // Only the two level alerts show a discovery range, and the queue alert at index 2
                // skips it.
                if (_alert < 2)
                {
                    // Whichever alert is shown, the range always comes from the first alert's
                    // first zone plus the stop-bar distance. For example, 200 plus 20 gives "220
                    // ft", or 220 × 0.3048 = 67.056, shown as "67.1 m".
                    string drange = (_channel.Alerts[0].Zone1.DiscoveryRange + QUATEVODriver._sensorSetupInfo._distanceToStopBar).ToString() + QUATEVOLanguage.QUATEVOStrings.STR(" ft");
                    if (QUATEVODriver.MetricUnits)
                    {
                        drange =
                            ((float)(_channel.Alerts[0].Zone1.DiscoveryRange + QUATEVODriver._sensorSetupInfo._distanceToStopBar) *
                            0.3048).ToString("0.0");
                        drange += QUATEVOLanguage.QUATEVOStrings.STR(" m");
                    }

                    // Alert 1 is marked as below the discovery range and alert 0 as at or beyond
                    // it, giving "<220 ft" and ">=220 ft".
                    if (_alert == 1)
                    {
                        drange = "<" + drange;
                    }
                    else if (_alert == 0)
                    {
                        drange = ">=" + drange;
                    }

                    BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Discovery Range: ") + drange, fnt, fontColor, 24, 27, false);
                }

                string unitsStr = QUATEVOLanguage.QUATEVOStrings.STR("(ft):");
                if (QUATEVODriver.MetricUnits)
                {
                    unitsStr = QUATEVOLanguage.QUATEVOStrings.STR("(m):");
                }

                BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Range ") + unitsStr, fnt, fontColor, 21, 55, false);
                // Zone ranges are stored in five-foot steps, and the far value covers the whole of
                // its last step, so near 4 and far 9 give 20 -> 50.
                int nearRange = _channel.Alerts[_alert].Zones[0].NearRange * 5;
                int farRange = (_channel.Alerts[_alert].Zones[0].FarRange + 1) * 5;
                // Makes the range relative to the stop bar. The distance is added when the beam
                // points away from the intersection; otherwise a negative distance adds its
                // magnitude and a positive one is subtracted. With a distance of 10 in that last
                // case, 20 -> 50 becomes 10 -> 40.
                if (QUATEVODriver._sensorSetupInfo._beamDirection == SensorSetupInfo.BeamDirection.callMeAwayFromTheIntersection)
                {
                    nearRange += QUATEVODriver._sensorSetupInfo._distanceToStopBar;
                    farRange += QUATEVODriver._sensorSetupInfo._distanceToStopBar;
                }
                else
                {
                    if (QUATEVODriver._sensorSetupInfo._distanceToStopBar < 0)
                    {
                        nearRange += Math.Abs(QUATEVODriver._sensorSetupInfo._distanceToStopBar);
                        farRange += Math.Abs(QUATEVODriver._sensorSetupInfo._distanceToStopBar);
                    }
                    else
                    {
                        nearRange -= QUATEVODriver._sensorSetupInfo._distanceToStopBar;
                        farRange -= QUATEVODriver._sensorSetupInfo._distanceToStopBar;
                    }
                }

                // The branch depends on the units label set above, so it follows the same
                // MetricUnits test.
                if (unitsStr == QUATEVOLanguage.QUATEVOStrings.STR("(ft):"))
                {
                    BaseGlobals.DrawString(g, nearRange.ToString() + " -> " + farRange.ToString(), fnt, fontColor, 92, 55, false);
                }
                else
                {
                    // Converts feet to whole tenths of a metre and then divides by ten. For
                    // example, 50 ft gives 152.4 + 0.5, truncated to 152 and shown as 15.2.
                    nearRange = (int)((nearRange * 3.048f) + 0.5f);
                    farRange = (int)((farRange * 3.048f) + 0.5f);

                    float nearRangeScaled = nearRange / 10f;
                    float farRangeScaled = farRange / 10f;

                    BaseGlobals.DrawString(g, nearRangeScaled.ToString() + " -> " + farRangeScaled.ToString(), fnt, fontColor, 92, 55, false);
                }

                unitsStr = QUATEVOLanguage.QUATEVOStrings.STR("(mph):");
                int minSpeed = _channel.Alerts[_alert].Zones[0].MinSpeed;
                int maxSpeed = _channel.Alerts[_alert].Zones[0].MaxSpeed;
                int unitOffsetMod = 0;

                // Speeds are stored in mph and shown in kph rounded to the nearest whole number,
                // so 45 mph gives 72.42 + 0.5, truncated to 72. In kph the label also moves 4
                // pixels right.
                if (QUATEVODriver.MetricUnits)
                {
                    unitsStr = QUATEVOLanguage.QUATEVOStrings.STR("(kph):");
                    minSpeed = (int)((minSpeed * (float)1.6093) + 0.5);
                    maxSpeed = (int)((maxSpeed * (float)1.6093) + 0.5);
                    unitOffsetMod = 4;
                }

                BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Speed ") + unitsStr, fnt, fontColor, 21 + unitOffsetMod, 80, false);
                if (_channel.Alerts[_alert].Zones[0].SpeedEnabled == false)
                {
                    BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("(disabled)"), fnt, fontColor, 110, 80, false);
                }
                else
                {
                    BaseGlobals.DrawString(g, minSpeed.ToString() + " -> " + maxSpeed.ToString(), fnt, fontColor, 110, 80, false);
                }

                // ETA values are shown as stored, in seconds, with no conversion.
                float minETA = _channel.Alerts[_alert].Zones[0].MinETA;
                float maxETA = _channel.Alerts[_alert].Zones[0].MaxETA;
                BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("ETA (s):"), fnt, fontColor, 51, 100, false);
                if (_channel.Alerts[_alert].Zones[0].ETAEnabled == false)
                {
                    BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("(disabled)"), fnt, fontColor, 110, 100, false);
                }
                else
                {
                    BaseGlobals.DrawString(g, minETA.ToString() + " -> " + maxETA.ToString(), fnt, fontColor, 110, 100, false);
                }
            }
            else
            {
                BaseGlobals.DrawLine(g, darkGrayColor, 7, 100, 181, 100, false);
                BaseGlobals.DrawLine(g, lightYellowColor, 7, 101, 181, 101, false);

                BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Logic Applied:"), fnt, fontColor, 40, 27, false);
                // Any logic other than AND is displayed as OR.
                if (_channel.Alerts[_alert].Logic == OutputLogic.and)
                {
                    BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("AND"), fnt, fontColor, 123, 27, false);
                }
                else
                {
                    BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("OR"), fnt, fontColor, 123, 27, false);
                }

                BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Enabled Zones:"), fnt, fontColor, 12, 69, false);
                // xPos also tracks what has been drawn: each zone label advances it by 15 and each
                // comma by 5, and if it is still 101 afterwards, no zone was enabled. With zones 1
                // and 3 enabled, Z1 is drawn at 101, a comma at 116 and Z3 at 121, ending at 136.
                int xPos = 101;

                if (_channel.Alerts[_alert].Zone1.Enabled == true)
                {
                    BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Z1"), fnt, fontColor, xPos, 69, false); xPos += 15;
                }
                if (_channel.Alerts[_alert].Zone2.Enabled == true)
                {
                    if (xPos != 101)
                    {
                        BaseGlobals.DrawString(g, ",", fnt, fontColor, xPos, 69, false); xPos += 5;
                    }
                    BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Z2"), fnt, fontColor, xPos, 69, false); xPos += 15;
                }
                if (_channel.Alerts[_alert].Zone3.Enabled == true)
                {
                    if (xPos != 101)
                    {
                        BaseGlobals.DrawString(g, ",", fnt, fontColor, xPos, 69, false); xPos += 5;
                    }
                    BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Z3"), fnt, fontColor, xPos, 69, false); xPos += 15;
                }
                if (_channel.Alerts[_alert].Zone4.Enabled == true)
                {
                    if (xPos != 101)
                    {
                        BaseGlobals.DrawString(g, ",", fnt, fontColor, xPos, 69, false); xPos += 5;
                    }
                    BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Z4"), fnt, fontColor, xPos, 69, false); xPos += 15;
                }
                if (xPos == 101)
                {
                    BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("none"), fnt, fontColor, xPos, 69, false);
                }

                BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Inverted Zones:"), fnt, fontColor, 9, 110, false);
                // Inverted zones use the same placement scheme starting at 104, walking the four
                // flags in order.
                xPos = 104;
                for (int i = 0; i < 4; ++i)
                {
                    if (_channel.Alerts[_alert].ZonesInverted[i] == true)
                    {
                        if (xPos != 104)
                        {
                            BaseGlobals.DrawString(g, ",", fnt, fontColor, xPos, 110, false); xPos += 5;
                        }
                        BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Z") + (i + 1).ToString(), fnt, fontColor, xPos, 110, false); xPos += 15;
                    }
                }
                if (xPos == 104)
                {
                    BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("none"), fnt, fontColor, xPos, 110, false);
                }
            }

            // The bold font is created on every paint, so it is disposed once the drawing is done.
            fnt.Dispose();

            base.OnPaint(e);
            g.Dispose();
        }
    }
}
