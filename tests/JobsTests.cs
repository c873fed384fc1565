using System;
using System.Windows.Forms;
using LorvoRa;
using QUATEVOJobs;
using QUATEVOProtocol;
using WxCommunication;
using Xunit;

namespace QUATEVOTests
{
	/// <summary>
	/// The rules the job screens of QUATEVOJobs add.
	/// </summary>
	public class JobsTests : ProgramTest
	{
		[Fact]
		public void LoadCfgDlgFillsEveryChannelAlertAndZoneFromTheSensor()
		{
			// Every zone gets its own (far range, min speed) pair, so a zone read into the wrong
			// place shows.
			SS200SensorConfig config = new SS200SensorConfig();
			for (int i = 0; i < 8; i++)
				for (int j = 0; j < 4; j++)
				{
					config._channels[i].Alerts[j].Enabled = (i + j) % 2 == 0;
					for (int k = 0; k < 4; k++)
					{
						config._channels[i].Alerts[j].Zones[k].FarRange = 20 + i;
						config._channels[i].Alerts[j].Zones[k].MinSpeed = 1 + j * 4 + k;
					}
				}
			config._channels[2].Alert1.Zone1.DiscoveryRange = 300;
			config._comboChannels = 1;
			string file = TempFile(".vsf");
			config.SaveConfigToFile(file);
			WxCommPort.WxCommSettingsStruct settings = new WxCommPort.WxCommSettingsStruct(CommType.Virtual);
			settings._portName = file;
			Assert.Equal(1, QUATEVODriver.OpenPort(settings));
			// As ChannelsAlertsZonesForm shows it: the dialog loads once its window runs.
			LoadCfgDlg dlg = new LoadCfgDlg();
			Form host = new Form();
			host.Controls.Add(dlg);
			dlg.DlgClosed += delegate { host.Close(); };
			Application.Run(host);

			Assert.True(dlg.DlgResult);
			Assert.Same(dlg.ChannelCfg, QUATEVODriver._channelCfg);
			for (int i = 0; i < 8; i++)
			{
				Assert.Equal("CHANNEL" + (i + 1), dlg.ChannelCfg[i].Name.Trim());
				for (int j = 0; j < 4; j++)
				{
					Assert.Equal((i + j) % 2 == 0, dlg.ChannelCfg[i].Alerts[j].Enabled);
					for (int k = 0; k < 4; k++)
					{
						Assert.Equal(20 + i, dlg.ChannelCfg[i].Alerts[j].Zones[k].FarRange);
						Assert.Equal(1 + j * 4 + k, dlg.ChannelCfg[i].Alerts[j].Zones[k].MinSpeed);
					}
				}
			}
			Assert.Equal(300, dlg.ChannelCfg[2].Alert1.Zone1.DiscoveryRange);
			Assert.Equal(300, QUATEVODriver._chDiscoveryRanges[2]);
			Assert.True(dlg.ChannelCfg[0].ComboChannel);
		}

		[Fact]
		public void QCountFilterPopupKeepsTheMinimumAtMostTheMaximumWithin1To25()
		{
			Zone zone = new Zone();
			QCountFilterPopup popup = new QCountFilterPopup(zone, 0);
			IncDecBox box = (IncDecBox)User.Get(popup, "_qCountBox");

			// A minimum raised above the maximum takes the maximum with it.
			box.InputString = "2010";
			User.Call(popup, "QCountBoxChanged", 0, 20, 20.0);
			Assert.Equal(20, zone.MinQualifiedCount);
			Assert.Equal(20, zone.MaxQualifiedCount);

			// Counts outside 1..25 come back to the limits, and a maximum below the minimum takes
			// the minimum with it.
			box.InputString = "3000";
			User.Call(popup, "QCountBoxChanged", 1, 1, 1.0);
			Assert.Equal(1, zone.MinQualifiedCount);
			Assert.Equal(1, zone.MaxQualifiedCount);
		}

		[Fact]
		public void SpinnerArrowStepsTheDigitTheUserSelected()
		{
			// A zone's count is 01 - 25; the arrow must step the digit clicked, not the first field.
			Zone zone = new Zone();
			QCountFilterPopup popup = new QCountFilterPopup(zone, 0);
			PopupForm form = new PopupForm(popup);
			form.Show();
			try
			{
				IncDecBox box = (IncDecBox)User.Get(popup, "_qCountBox");
				Control input = (Control)User.Get(box, "_numInput"), spinner = (Control)User.Get(box, "_spinner");
				// The max's last digit, then the down arrow, pressed as the mouse does.
				Press(input, input.Width - 4, input.Height / 2);
				Press(spinner, spinner.Width / 2, spinner.Height * 3 / 4);
				Assert.Equal(1, zone.MinQualifiedCount);
				Assert.Equal(24, zone.MaxQualifiedCount);
			}
			finally
			{
				form.Dispose();
			}
		}

		/// <summary>
		/// A left-button press and release reaching the control as window messages.
		/// </summary>
		private static void Press(Control control, int x, int y)
		{
			foreach (int msg in new[] { 0x0201, 0x0202 })
			{
				Message m = Message.Create(control.Handle, msg, (IntPtr)(msg == 0x0201 ? 1 : 0), (IntPtr)((y << 16) | x));
				User.Call(control, "WndProc", m);
				Application.DoEvents();
			}
		}
	}
}
