/*
 * Shows a summary of one channel in a titled dialog: its type, timing or discovery range, latch
 * limit and which alerts are enabled. The constructor sizes the box from the channel type, and
 * OnPaint draws each line into the inherited bitmap before calling the base paint. Latched
 * channels get 19 extra units, which also shift the lower separator and the alert list down to
 * make room for the Max Latch row.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using LorvoRa;
using QUATEVOProtocol;
using QUATEVOLanguage;

namespace QUATEVOJobs
{
	public class ChannelPropsPopup : BaseDlgBox
	{
		#region Field Attributes
		Channel _channel;
		#endregion

		public ChannelPropsPopup(Channel channel)
		{
			_channel = channel;
			this.Title = " " + _channel.Name;
			ShowTitleBar = true;
			this.Width = BaseGlobals.MultiAdjust(189, true, true);
			// Height is 139 units, or 158 for latched channels, scaled by MultiAdjust like the
			// width.
			int addition = 0;
			if (channel.Type == ChannelType.latched)
				addition = 19;

			this.Height = BaseGlobals.MultiAdjust(139 + addition, true, true);
		}

		#region Events

		protected override void OnPaint(PaintEventArgs e)
		{
			int addition = 0;
			if (_channel.Type == ChannelType.latched)
				addition = 19;

			Graphics g = Graphics.FromImage(_bitmap);
			Font font = new Font("Tahoma", 8, FontStyle.Bold);
			Color textcolor = Color.Black;
			Color headerlight = Color.FromArgb(255, 255, 170);
			Color headerdark = Color.FromArgb(108, 108, 108);

			BaseGlobals.DrawLine(g, headerdark, 7, 49, 181, 49, false);
			BaseGlobals.DrawLine(g, headerlight, 7, 50, 181, 50, false);
			

			BaseGlobals.DrawLine(g, headerdark, 7, 100 + addition, 181, 100 + addition, false);
			BaseGlobals.DrawLine(g, headerlight, 7, 101 + addition, 181, 101 + addition, false);

			BaseGlobals.DrawString(g, QUATEVOStrings.STR("Type:"), font, textcolor, 48, 27, false);

			// Count channels are labelled Pulse, and a combo channel gets a plus sign, so it reads
			// e.g. Latched+.
			string tstring = QUATEVOStrings.STR("Unknown");
			if (_channel.Type == ChannelType.simple)
				tstring = QUATEVOStrings.STR("Simple");
			else if (_channel.Type == ChannelType.normal)
				tstring = QUATEVOStrings.STR("Normal");
			else if (_channel.Type == ChannelType.priority)
				tstring = QUATEVOStrings.STR("Priority");
			else if (_channel.Type == ChannelType.latched)
				tstring = QUATEVOStrings.STR("Latched");
			else if (_channel.Type == ChannelType.count)
				tstring = QUATEVOStrings.STR("Pulse");

			if (_channel.ComboChannel)
				tstring += "+";

			BaseGlobals.DrawString(g, tstring, font, textcolor, 85, 27, false);

			// Delay and Extend appear only for normal, latched and count channels.
			if ((_channel.Type != ChannelType.simple) && (_channel.Type != ChannelType.priority))
			{
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Delay:"), font, textcolor, 58, 59, false);
				BaseGlobals.DrawString(g, (_channel.Delay).ToString() + " " + QUATEVOStrings.STR("seconds"), font, textcolor, 99, 59, false);

				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Extend:"), font, textcolor, 51, 77, false);
				BaseGlobals.DrawString(g, (_channel.Extend).ToString() + " " + QUATEVOStrings.STR("seconds"), font, textcolor, 99, 77, false);
			}

			if (_channel.Type == ChannelType.priority)
			{
				// Adds the stop-bar distance to the first alert's first zone range. In metric mode
				// the sum is multiplied by 0.3048 and shown to one decimal, so 100 ft shows as
				// 30.5 m.
				string disRange = (_channel.Alerts[0].Zone1.DiscoveryRange + QUATEVODriver._sensorSetupInfo._distanceToStopBar).ToString() + QUATEVOStrings.STR(" ft");
				if (QUATEVODriver.MetricUnits)
				{
					disRange = ((double)(_channel.Alerts[0].Zone1.DiscoveryRange + QUATEVODriver._sensorSetupInfo._distanceToStopBar) * 0.3048).ToString("0.0");
					disRange += QUATEVOStrings.STR(" m");
				}
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Discovery Range: ") + disRange, font, textcolor, 24, 59, false);
			}

			if (_channel.Type == ChannelType.latched)
			{
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Max Latch:"), font, textcolor, 24, 96, false);
				// A literal zero is appended to MaxLatched, so a stored 3 reads as 30 seconds.
				if (_channel.MDEnabled)
					BaseGlobals.DrawString(g, (_channel.MaxLatched).ToString() + "0 " + QUATEVOStrings.STR("seconds"), font, textcolor, 99, 96, false);
				else
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("off"), font, textcolor, 99, 96, false);

			}

			if (_channel.Type != ChannelType.simple)
			{
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Enabled Alerts:"), font, Color.Black, 11, 110 + addition, false);
				// Each label moves xpos on by 15 and each comma by 5, so xpos stays 101 only while
				// nothing has been drawn. This decides both whether a comma is needed and whether
				// "none" is shown.
				int xpos = 101;

				if(_channel.Alert1.Enabled)
				{
					string astring = QUATEVOStrings.STR("A1");
					// Priority channels label the first three alerts L1, L2 and Q.
					if (_channel.Type == ChannelType.priority)
						astring = QUATEVOStrings.STR("L1");
					BaseGlobals.DrawString(g, astring, font, Color.Black, xpos, 110 + addition, false);
					xpos += 15;
				}

				if(_channel.Alert2.Enabled)
				{
					if (xpos != 101)
					{
						BaseGlobals.DrawString(g, ",", font, Color.Black, xpos, 110 + addition, false);
						xpos += 5;
					}
					string astring = QUATEVOStrings.STR("A2");
					if (_channel.Type == ChannelType.priority)
						astring = QUATEVOStrings.STR("L2");

					BaseGlobals.DrawString(g, astring, font, Color.Black, xpos, 110 + addition, false);
					xpos += 15;
				}

				// Alert3 and Alert4 return null for latched channels, so those entries are
				// skipped.
				if((_channel.Alert3 != null) && (_channel.Alert3.Enabled))
				{
					if (xpos != 101)
					{
						BaseGlobals.DrawString(g, ",", font, Color.Black, xpos, 110 + addition, false);
						xpos += 5;
					}
					string astring = QUATEVOStrings.STR("A3");
					if (_channel.Type == ChannelType.priority)
						astring = QUATEVOStrings.STR("Q");
					BaseGlobals.DrawString(g, astring, font, Color.Black, xpos, 110 + addition, false);
					xpos += 15;
				}

				if((_channel.Alert4 != null) && (_channel.Alert4.Enabled))
				{
					if (xpos != 101)
					{
						BaseGlobals.DrawString(g, ",", font, Color.Black, xpos, 110 + addition, false);
						xpos += 5;
					}
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("A4"), font, Color.Black, xpos, 110 + addition, false);
					xpos += 15;
				}

				if (xpos == 101)
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("none"), font, Color.Black, xpos, 110 + addition, false);
			}

			// The graphics object is disposed only after the base paint has run.
			font.Dispose();

			base.OnPaint(e);
			g.Dispose();
		}
		#endregion
	}
}
