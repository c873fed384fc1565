/*
 * Shows a titled, read-only summary of one zone of one alert on a channel: its range, speed and
 * ETA limits, and either its qualified-count limits or its dynamic-density settings. The
 * constructor builds the title, shortening it if it is too wide, and picks the height. The height
 * is taller when dynamic density will be shown. OnPaint reads the zone from the channel on every
 * paint and draws text into the base class's _bitmap before calling base.OnPaint. Stored range
 * steps become feet shifted by the stop-bar distance, then meters when metric units are on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using QUATEVOProtocol;
using QUATEVOLanguage;
using LorvoRa.Strings;

namespace QUATEVOJobs
{
	public class ZonePropsPopup : LorvoRa.BaseDlgBox
	{
		private Channel _channel;
		private int _alert;
		private int _zone;

		// Construction/Destruction *******************************************
		public ZonePropsPopup(Channel channel, int alert, int zone)
		{
			_channel = channel;

			// The title shows one-based numbers, so alert 0 and zone 1 appear as "Alert1-Zone2".
			string title = " " + _channel.Name + "-" + QUATEVOStrings.STR("Alert") +
				(alert+1).ToString() + "-" + QUATEVOStrings.STR("Zone") +
				(zone+1).ToString();
			// If the title is wider than 156 pixels in Tahoma 8 bold, "Alert" is shortened to "A".
			if (StringMethods.MeasureTahoma8Bold(title) > 156)
				title =
					" "+ _channel.Name + "-" + QUATEVOStrings.STR("A") +
				(alert + 1) + "-" + QUATEVOStrings.STR("Zone") +
				(zone + 1);
			Title = title;

			ShowTitleBar = true;
			Width = BaseGlobals.MultiAdjust(189);

			// The height is fixed here from the dynamic-density flag. It allows four text rows for
			// dynamic density, against one row for the qualified count.
			if(_channel.Alerts[alert].Zones[zone].DynamicDensityEnabled)
				Height = BaseGlobals.MultiAdjust(156);
			else
				Height = BaseGlobals.MultiAdjust(112);

			_alert = alert;
			_zone = zone;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics grfx = Graphics.FromImage(_bitmap);
			Font dlgFont = new Font("Tahoma", 8, FontStyle.Bold);
			Color black = Color.Black;
			Color lightYellow = Color.FromArgb(255,255,170);
			Color lineColor = Color.FromArgb(108,108,108);

			// Draw horizontal lines.
			BaseGlobals.DrawLine(grfx, lineColor, 7, 41, 181, 41, false);
			// Each divider is a gray line with a light-yellow line one pixel below it.
			BaseGlobals.DrawLine(grfx, lightYellow, 7, 42, 181, 42, false);
			BaseGlobals.DrawLine(grfx, lineColor, 7, 80, 181, 80, false);
			BaseGlobals.DrawLine(grfx, lightYellow, 7, 81, 181, 81, false);

			string units = QUATEVOStrings.STR("(ft):");
			// The metric check further down compares against this label string.
			if(QUATEVODriver.MetricUnits)
				units = QUATEVOStrings.STR("(m):");

			// Draw 'Range' data.
			BaseGlobals.DrawString(grfx, QUATEVOStrings.STR("Range ")+units, dlgFont,
				black, 21, 23, false);

			// Ranges are stored in 5-foot steps, and the far bound uses FarRange + 1 to include
			// its whole step; near 10 and far 20 give 50 to 105 feet.
			int lower = _channel.Alerts[_alert].Zones[_zone].NearRange * 5;
			int upper = (_channel.Alerts[_alert].Zones[_zone].FarRange + 1) * 5;

			// An opposed beam adds the stop-bar distance. Otherwise a negative distance adds its
			// magnitude and a positive one is subtracted; a distance of 30 turns 50 to 105 into 20
			// to 75.
			if (QUATEVODriver._sensorSetupInfo._beamDirection == SensorSetupInfo.BeamDirection.opposed)
			{
				lower += QUATEVODriver._sensorSetupInfo._distanceToStopBar;
				upper += QUATEVODriver._sensorSetupInfo._distanceToStopBar;
			}
			else if (QUATEVODriver._sensorSetupInfo._distanceToStopBar < 0)
			{
				lower += Math.Abs(QUATEVODriver._sensorSetupInfo._distanceToStopBar);
				upper += Math.Abs(QUATEVODriver._sensorSetupInfo._distanceToStopBar);
			}
			else
			{
				lower -= QUATEVODriver._sensorSetupInfo._distanceToStopBar;
				upper -= QUATEVODriver._sensorSetupInfo._distanceToStopBar;
			}

			if(units == QUATEVOStrings.STR("(ft):"))
			{
				BaseGlobals.DrawString(grfx, lower.ToString() + " -> " +
					upper.ToString(), dlgFont,
					black, 92, 24, false);
			}
			else
			{
				// Feet times 3.048, rounded, gives tenths of a meter, which are then divided by
				// ten: 75 feet gives 229, shown as 22.9.
				lower = (int)((float)lower * 3.048f + .5f);
				upper = (int)((float)upper * 3.048f + .5f);

				float convertedLower = (float)lower / 10;
				float convertedUpper = (float)upper / 10;

				BaseGlobals.DrawString(grfx, convertedLower.ToString() + " -> " +
					convertedUpper.ToString(), dlgFont,
					black, 92, 24, false);
			}

			units = QUATEVOStrings.STR("(mph):");
			int speedLower = _channel.Alerts[_alert].Zones[_zone].MinSpeed;
			int speedUpper = _channel.Alerts[_alert].Zones[_zone].MaxSpeed;
			int spdOffset = 0;

			if(QUATEVODriver.MetricUnits)
			{
				units = QUATEVOStrings.STR("(kph):");
				// Converts mph to kph with rounding, so 100 becomes 161. The label is shifted 4
				// pixels to line it up with the kph text.
				speedLower = (int)((float)speedLower * 1.6093 + .5);
				speedUpper = (int)((float)speedUpper * 1.6093 + .5);
				spdOffset = 4;
			}

			BaseGlobals.DrawString(grfx, QUATEVOStrings.STR("Speed ")+units, dlgFont,
				black, 23+spdOffset, 45, false);
			if(_channel.Alerts[_alert].Zones[_zone].SpeedEnabled == false)
				BaseGlobals.DrawString(grfx, QUATEVOStrings.STR("(disabled)"), dlgFont,
					black, 110, 45, false);
			else
				BaseGlobals.DrawString(grfx, speedLower.ToString() + " -> " +
					speedUpper.ToString(), dlgFont, black, 110, 45, false);

			float etaLower = _channel.Alerts[_alert].Zones[_zone].MinETA;
			float etaUpper = _channel.Alerts[_alert].Zones[_zone].MaxETA;

			BaseGlobals.DrawString(grfx, QUATEVOStrings.STR("ETA (s):"), dlgFont,
				black, 56, 61, false);
			if (_channel.Alerts[_alert].Zones[_zone].ETAEnabled == false)
				BaseGlobals.DrawString(grfx, QUATEVOStrings.STR("(disabled)"), dlgFont,
					black, 110, 63, false);
			else
				BaseGlobals.DrawString(grfx, etaLower.ToString() + " -> " +
					etaUpper.ToString(), dlgFont, black, 110, 63, false);

			int cntLower = _channel.Alerts[_alert].Zones[_zone].MinQualifiedCount;
			int cntUpper = _channel.Alerts[_alert].Zones[_zone].MaxQualifiedCount;
			// The qualified count and dynamic density share one flag, so exactly one of the two
			// blocks is drawn.
			if (_channel.Alerts[_alert].Zones[_zone].DynamicDensityEnabled == false)
			{
				BaseGlobals.DrawString(grfx, QUATEVOStrings.STR("Qualified Count:"), dlgFont,
					black, 22, 88, false);
				BaseGlobals.DrawString(grfx, cntLower.ToString() + " -> " +
					cntUpper.ToString(), dlgFont, black, 116, 88, false);
			}
			else
			{
				BaseGlobals.DrawString(grfx, QUATEVOStrings.STR("Dynamic Density-"), dlgFont,
					black, 12, 82, false);
				BaseGlobals.DrawString(grfx, QUATEVOStrings.STR("Headway (s):"), dlgFont,
					black, 49, 98, false);
				BaseGlobals.DrawString(grfx, QUATEVOStrings.STR("% Utilization:"), dlgFont,
					black, 47, 115, false);
				BaseGlobals.DrawString(grfx, QUATEVOStrings.STR("Tuning Factor:"), dlgFont,
					black, 43, 131, false);
				// Headway is stored in tenths of a second, so 25 shows as 2.5; the tuning factor
				// is also divided by ten.
				float value = _channel.Alerts[_alert].Zones[_zone].DDHeadway / 10f;
				BaseGlobals.DrawString(grfx, value.ToString(), dlgFont,
					black, 140, 98, false);
				int pct = _channel.Alerts[_alert].Zones[_zone].DDCapacity;
				BaseGlobals.DrawString(grfx, pct.ToString(), dlgFont,
					black, 140, 115, false);
				value = _channel.Alerts[_alert].Zones[_zone].DDScaleFactor / 10f;
				BaseGlobals.DrawString(grfx, value.ToString(), dlgFont,
					black, 140, 131, false);
			}

			// The font is disposed before the base paint, and the graphics object after it.
			dlgFont.Dispose();
			base.OnPaint(e);

			grfx.Dispose();
		}
	}
}
