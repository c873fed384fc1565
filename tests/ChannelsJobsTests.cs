/*
 * Each test writes a sensor configuration to a temporary .vsf file, opens a Virtual port on it
 * through QUATEVODriver, and builds the hub with Hub; Hub's setup delegate changes the
 * configuration before it is saved. The tests then work the hub and its child screens through the
 * User helper, naming members as strings. They check the outcome by querying the sensor with
 * protocol messages (SP1, SR1, S6, S01, SN0) or by reading the .vsf file back. Tests of a sensor
 * that stops answering close the driver's port and reopen it with Network settings that name no
 * address and port 0.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LorvoRa;
using QUATEVOJobs;
using QUATEVOProtocol;
using WxCommunication;
using Xunit;

namespace QUATEVOTests
{
	/// <summary>
	/// The Channels-Alerts-Zones job from its hub, as the homepage opens it, on the virtual sensor.
	/// </summary>
	public class ChannelsJobsTests : ProgramTest
	{
		/// <summary>
		/// _vsf is the file the virtual sensor reads and the flash save writes. _template is the
		/// path Templates imports from, and also the create path in the first template test.
		/// </summary>
		private readonly string _vsf, _template;
		/// <summary>
		/// Hub puts the .vsf path in as the port name; the tests reopen the port with these
		/// settings when they need the sensor to answer again.
		/// </summary>
		private WxCommPort.WxCommSettingsStruct _settings = new WxCommPort.WxCommSettingsStruct(CommType.Virtual);
		/// <summary>
		/// Set by Hub so that Dispose can dispose it; Templates reads it right after calling Hub.
		/// </summary>
		private ChannelsAlertsZonesForm _hub;

		public ChannelsJobsTests()
		{
			_vsf = TempFile(".vsf");
			_template = TempFile(".ss200");
		}

		public override void Dispose()
		{
			// Null when the test never reached the end of Hub.
			if (_hub != null)
				_hub.Dispose();
			base.Dispose();
		}

		/// <summary>
		/// Connects to a virtual sensor whose channel 1 is a simple channel with one zone, bins 20
		/// to 30, changed by the caller, and opens the hub, which loads the configuration.
		/// </summary>
		private ChannelsAlertsZonesForm Hub(Action<SS200SensorConfig> setup)
		{
			// Index 0 is the channel the screens call channel 1, so SensorZone(0) and
			// SensorChannelName(0) read it back.
			SS200SensorConfig config = new SS200SensorConfig();
			SS200SensorConfig.Channel channel = config._channels[0];
			channel.Enabled = true;
			channel.Type = SS200SensorConfig.ChannelType.simple;
			channel.Delay = channel.Extend = 0;
			channel.Alerts[0].Enabled = channel.Alerts[0].Zones[0].Enabled = true;
			channel.Alerts[0].Zones[0].NearRange = 20;
			channel.Alerts[0].Zones[0].FarRange = 30;
			// The caller's changes run after these defaults, so they can override them; null keeps
			// the defaults.
			setup?.Invoke(config);
			// The file is written before the port opens, so the sensor starts from this
			// configuration.
			config.SaveConfigToFile(_vsf);
			_settings._portName = _vsf;
			Assert.Equal(1, QUATEVODriver.OpenPort(_settings));
			// As the connection does once the sensor answers.
			Array.Clear(QUATEVODriver._channelCfg, 0, QUATEVODriver._channelCfg.Length);
			// The SN0 reply supplies the setup info, which is stored on the driver before the hub
			// is built.
			SN0_GetADAlgorithmParametersMsg sn0 = new SN0_GetADAlgorithmParametersMsg();
			Assert.True(sn0.Communicate());
			QUATEVODriver._sensorSetupInfo = sn0.GetSensorSetupInfo();
			// A throwaway parent, because the constructor takes it by ref.
			Form parent = new Form();
			_hub = new ChannelsAlertsZonesForm(ref parent, Point.Empty, false, false, false);
			// False means the hub loaded the sensor's configuration.
			Assert.False(_hub.LoadFailure);
			_hub.Show();
			return _hub;
		}

		/// <summary>
		/// Fails the test when the message gets no answer, so callers can read RangeMin and
		/// RangeMax straight away.
		/// </summary>
		private static SP1_GetZoneConfigMsg SensorZone(int channel)
		{
			SP1_GetZoneConfigMsg zone = new SP1_GetZoneConfigMsg(channel, 0, 0);
			Assert.True(zone.Communicate());
			return zone;
		}

		/// <summary>
		/// The name is trimmed before it is compared.
		/// </summary>
		private static string SensorChannelName(int channel)
		{
			SR1_GetChannelConfigMsg msg = new SR1_GetChannelConfigMsg(channel);
			Assert.True(msg.Communicate());
			return msg.ChannelName.Trim();
		}

		[Fact]
		public void SetupSavesARangeFromItsPopupAndAPastedChannelAndFlashKeepsThem()
		{
			ChannelsAlertsZonesForm hub = Hub(c => c._channels[0].Type = SS200SensorConfig.ChannelType.delayActOnly);
			User.Call(hub, "SetupBtnClick", null, null);
			SetupChannelsForm setup = (SetupChannelsForm)User.Get(hub, "_setupChannelsForm");
			// Shown, as before the user taps its range.
			setup.Refresh();

			// The far edge pushed past the sensor's reach stops at its last bin; the popup's close
			// box keeps the range.
			User.Operating(delegate (Form f)
			{
				RangeFilterPopup popup = (f is PopupForm) ? ((PopupForm)f)._control as RangeFilterPopup : null;
				if (popup == null)
					return;
				// From bin 30, 89 presses reach bin 119; the surplus checks that the edge stops
				// there.
				for (int i = 0; i < 300; i++)
					User.Call(popup, "MoveFarUp");
				// Offset 2,2 lands just inside the top-left corner of the close box.
				User.Tap(popup, popup.XRect.X + 2, popup.XRect.Y + 2);
			}, () => User.Call(setup, "ShowRangePopup"));
			// The setup form clears _rangePopup once the popup has closed.
			Assert.True(User.Until(() => User.Get(setup, "_rangePopup") == null));
			Assert.Equal(119, setup.CurrentAlert.Zones[0].FarRange);

			// Copy channel 1 and paste it on channel 2, as the tab's menu does.
			User.Set(setup, "_rightClickChannel", 0);
			User.Call(setup, "PopupMenuCopyClick", new MenuItem("&Copy Channel"), EventArgs.Empty);
			User.Set(setup, "_rightClickChannel", 1);
			User.Call(setup, "PopupMenuPasteClick", new MenuItem("&Paste Channel"), EventArgs.Empty);
			// Channel 1's delay box set to 2.3 s.
			User.Call(setup, "DelayIncDecChanged", 0, 2, 2.3);

			// OK saves the working channels to the sensor and closes the form; the queries below
			// read back from the sensor, not from the form.
			User.Call(setup, "OKUndoCancelClick", OKUndoCancel.OKUndoCancelResult.ok);
			Assert.True(User.Until(() => setup.IsDisposed));
			Assert.Equal(119, SensorZone(0).RangeMax);
			// Channel 2 holds channel 1's range and name, so the paste copied both.
			Assert.Equal(119, SensorZone(1).RangeMax);
			Assert.Equal("CHANNEL1", SensorChannelName(1));
			SR1_GetChannelConfigMsg sr1 = new SR1_GetChannelConfigMsg(0);
			Assert.True(sr1.Communicate());
			// The delay is compared to 3 decimal places, because it comes back as a float.
			Assert.Equal(2.3f, sr1.Delay, 3);

			Assert.True(hub.ChangesMade);
			// User.Answering answers each box and returns its text, so the wait notice is the only
			// box the flash save shows.
			Assert.Equal(new[] { "Saving changes to flash\nmemory, please wait..." }, User.Answering(true, () => Assert.True((bool)User.Call(hub, "SaveToFlash"))));
			// Reading the .vsf again shows what the flash save wrote.
			SS200SensorConfig flashed = new SS200SensorConfig(_vsf);
			Assert.Equal(119, flashed._channels[1].Alerts[0].Zones[0].FarRange);
			Assert.True(flashed._channels[1].Enabled);
		}

		[Fact]
		public void SetupPastesAZoneEnabledWhenItsRangeOverlapsNoOtherZone()
		{
			ChannelsAlertsZonesForm hub = Hub(delegate (SS200SensorConfig c)
			{
				c._channels[0].Type = SS200SensorConfig.ChannelType.delayActOnly;
				c._channels[0].Alerts[0].Zones[0].NearRange = 0;
				c._channels[0].Alerts[0].Zones[0].FarRange = 50;
				c._channels[0].Alerts[0].Zones[1].Enabled = true;
				c._channels[0].Alerts[0].Zones[1].NearRange = 60;
				c._channels[0].Alerts[0].Zones[1].FarRange = 70;
			});
			User.Call(hub, "SetupBtnClick", null, null);
			SetupChannelsForm setup = (SetupChannelsForm)User.Get(hub, "_setupChannelsForm");

			// Zone 2 (bins 60 to 70) copied and pasted back on itself, as the tab's menu does:
			// zone 1 (bins 0 to 50) does not overlap it.
			User.Set(setup, "_rightClickZone", 1);
			User.Call(setup, "PopupMenuCopyClick", new MenuItem("&Copy Zone"), EventArgs.Empty);
			// No box is shown, so the paste raised no overlap question.
			Assert.Empty(User.Answering(true, () => User.Call(setup, "PopupMenuPasteClick", new MenuItem("&Paste Zone"), EventArgs.Empty)));
			Assert.True(setup.CurrentAlert.Zones[1].Enabled);
		}

		[Fact]
		public void SetupStepsAndDragsAPriorityZoneInMetresWhereTheUserPutsIt()
		{
			// In metric units the boxes step in tenths of a metre.
			QUATEVODriver.MetricUnits = true;
			ChannelsAlertsZonesForm hub = Hub(delegate (SS200SensorConfig c)
			{
				c._channels[0].Type = SS200SensorConfig.ChannelType.priority;
				c._channels[0].Alerts[0].Zones[0].DiscoveryRange = 300;
			});
			User.Call(hub, "SetupBtnClick", null, null);
			SetupChannelsForm setup = (SetupChannelsForm)User.Get(hub, "_setupChannelsForm");
			setup.Refresh();

			// The discovery line's right handle pressed and held where it is drawn.
			Rectangle handle = (Rectangle)User.Get(setup, "_rightDiscoveryRect");
			// The handle rectangle is passed through MultiAdjust before the mouse event is built
			// from it; the point lies 5,7 inside the handle.
			Point at = BaseGlobals.MultiAdjust(new Point(handle.X + 5, handle.Y + 7), true, true, false);
			MouseEventArgs press = new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0);
			User.Call(setup, "OnMouseDown", press);
			User.Call(setup, "OnMouseMove", press);
			// A press and a move at the same point leave the discovery range where it was.
			Assert.Equal(300, setup.CurrentZone.DiscoveryRange);

			// The discovery box and the range's far edge each stepped up by 0.1 m.
			IncDecBox discovery = (IncDecBox)User.Get(setup, "_discoveryBox"), range = (IncDecBox)User.Get(setup, "_rangeBox");
			User.Call(setup, "DiscoveryBoxIncrementDecrement", 0, 0, discovery.FieldFloatValues[0] + 0.1);
			// One 0.1 m step moved the discovery range from 300 to 305.
			Assert.Equal(305, setup.CurrentZone.DiscoveryRange);
			User.Call(setup, "RangeBoxIncrementDecrement", 1, 0, range.FieldFloatValues[1] + 0.1);
			// The same step on the far edge moved it from 30 to 31 and left the near edge at 20.
			Assert.Equal(new[] { 20, 31 }, new[] { setup.CurrentZone.NearRange, setup.CurrentZone.FarRange });
		}

		[Fact]
		public void AnItemTheSensorFailsToTakeIsAskedAboutAndRetried()
		{
			ChannelsAlertsZonesForm hub = Hub(null);
			User.Call(hub, "SetupBtnClick", null, null);
			SetupChannelsForm setup = (SetupChannelsForm)User.Get(hub, "_setupChannelsForm");
			((Channel[])User.Get(setup, "_workingChannels"))[0].Name = "RETRIED";

			// The sensor stops answering: after three tries the save asks what to do.
			QUATEVODriver.ClosePort();
			// These settings name no address and port 0, so the sensor cannot be reached.
			QUATEVODriver.OpenPort(new WxCommPort.WxCommSettingsStruct(CommType.Network));
			User.Call(setup, "OKUndoCancelClick", OKUndoCancel.OKUndoCancelResult.ok);
			SaveCfgDlg ask = null;
			Assert.True(User.Until(() => (ask = Application.OpenForms.OfType<SaveCfgDlg>().FirstOrDefault()) != null && ask.Visible));

			// It answers again and the user picks Retry.
			Assert.Equal(1, QUATEVODriver.OpenPort(_settings));
			object msg = User.Get(ask, "_msgDlg");
			// The click is run through Invoke on the dialog's own thread.
			ask.Invoke((MethodInvoker)delegate { User.Call(msg, "ButtonClick", User.Get(msg, "_retryBtn"), EventArgs.Empty); });
			Assert.True(User.Until(() => setup.IsDisposed));
			// The dialog records which button was chosen.
			Assert.Equal(DialogResult.Retry, ask.Result);
			Assert.Equal("RETRIED", SensorChannelName(0));
		}

		[Fact]
		public void VerifyLightsTheZoneCountsTheChannelAndColoursTheTrackersInTheZone()
		{
			// Zone 1 then spans bins 20 to 119.
			ChannelsAlertsZonesForm hub = Hub(c => c._channels[0].Alerts[0].Zones[0].FarRange = 119);
			User.Call(hub, "VerifyBtnClick", null, EventArgs.Empty);
			VerifyChannelsForm verify = (VerifyChannelsForm)User.Get(hub, "_verifyChannelsForm");
			VerificationSidebar right = (VerificationSidebar)User.Get(verify, "_rightSidebar");
			RoadwayCtrl roadway = (RoadwayCtrl)User.Get(verify, "_roadway");

			// The user opens the right sidebar with its arrow box, goes on to the Ch1 window with its
			// selector, then taps the channel, its alert 1 and zone 1.
			User.Tap(right, 28, 8);
			User.Tap(right, 28, right.SideBarHeight + 8);
			Assert.Equal(2, right.CurrentWindow);
			User.Tap(right, 20, 10);
			User.Tap(right, 20, 26);
			User.Tap(right, 20, 42);
			// The selections are zero-based: channel 1, alert 1 and zone 1 are all 0.
			Assert.Equal(new[] { 0, 0, 0 }, new[] { verify.ChannelSelected, verify.AlertSelected, verify.ZoneSelected });

			// The verify screen marks trackers with this colour when they are in zone 1.
			Color zone1 = roadway.ZoneBorderHighlightColors[0];
			// The test polls until three things hold: bit 0 of ZonesSignaled is set, channel 1's
			// count is above 0, and the first colour of some tracker row is zone 1's colour.
			Assert.True(User.Until(() => (right.ZonesSignaled & 1) == 1 && right._channelCount[0] > 0 && roadway.TrackerColors != null &&
				Enumerable.Range(0, roadway.TrackerColors.GetLength(0)).Any(i => roadway.TrackerColors[i, 0] == zone1)));
		}

		[Fact]
		public void VerifyAsksBeforeItStopsTheAutoConfigurationAndOnNoLeavesItRunning()
		{
			// The sensor starts in the paused auto-configuration mode, so Verify has to ask before
			// it goes on.
			ChannelsAlertsZonesForm hub = Hub(c => c._currentMode = (int)S6_GetModeMsg.SensorMode.auto_config_paused);
			// Answering with false picks No in every box.
			List<string> said = User.Answering(false, () => User.Call(hub, "VerifyBtnClick", null, EventArgs.Empty));
			Assert.EndsWith("Stop auto-configuration?", said.Single());
			Assert.Null(User.Get(hub, "_verifyChannelsForm"));
			S6_GetModeMsg s6 = new S6_GetModeMsg();
			Assert.True(s6.Communicate());
			// After No the sensor is still in the paused mode.
			Assert.Equal(S6_GetModeMsg.SensorMode.auto_config_paused, s6.Mode);
		}

		[Fact]
		public void VerifyAsksToRetryAQueryTheSensorFailsAndOnNoLeavesTheHub()
		{
			ChannelsAlertsZonesForm hub = Hub(c => c._currentMode = (int)S6_GetModeMsg.SensorMode.auto_config_paused);
			QUATEVODriver.ClosePort();
			// The sensor stops answering before Verify queries it.
			QUATEVODriver.OpenPort(new WxCommPort.WxCommSettingsStruct(CommType.Network));
			// A box asked again finds the sensor answering, so that the job cannot ask forever.
			List<string> said = new List<string>();
			User.Operating(delegate (Form f)
			{
				if (!(f is MessageDlg))
					return;
				if (said.Count > 0)
					QUATEVODriver.OpenPort(_settings);
				// Each box gets No, and its text is recorded.
				said.Add(User.Answer((MessageDlg)f, false));
			}, () => User.Call(hub, "VerifyBtnClick", null, EventArgs.Empty));
			// A single box proves that the job did not ask again after No.
			Assert.EndsWith("Retry?", Assert.Single(said));
			Assert.Null(User.Get(hub, "_verifyChannelsForm"));
		}

		[Fact]
		public void OutputCommunicationSendsThePortDurationAndFrequency()
		{
			ChannelsAlertsZonesForm hub = Hub(null);
			User.Call(hub, "OutputBtnClick", null, EventArgs.Empty);
			OutputCommunicationForm output = (OutputCommunicationForm)User.Get(hub, "_outputForm");
			((CheckBox)User.Get(output, "_pushCheckbox")).Checked = true;
			((ComboBox)User.Get(output, "_portCombo")).SelectedIndex = 1;
			((IncDecBox)User.Get(output, "_durationBox")).InputString = "00050";
			((IncDecBox)User.Get(output, "_frequencyBox")).InputString = "00007";
			User.Call(output, "OKUndoCancelClick", OKUndoCancel.OKUndoCancelResult.OK);

			Assert.True(output.ChangesMade);
			S01_GetConfigSettingsMsg s01 = new S01_GetConfigSettingsMsg();
			SN0_GetADAlgorithmParametersMsg sn0 = new SN0_GetADAlgorithmParametersMsg();
			Assert.True(s01.Communicate() && sn0.Communicate());
			// Exactly one push entry has this message type and index.
			PushSettings push = s01.PushSettingsControl.Single(p => p.MessageType == 'X' && p.MessageIndex == 'A');
			Assert.True(push.Enabled);
			Assert.Equal(PushSettings.PushPort.port2, push.OutputPort);
			Assert.Equal(new[] { 50, 7 }, new[] { sn0.ActuationMinDuration, sn0.ActuationPushFrequency });

			// A sensor that no longer answers: the screen says so and does not open.
			Assert.Null(User.Get(hub, "_outputForm"));
			QUATEVODriver.ClosePort();
			QUATEVODriver.OpenPort(new WxCommPort.WxCommSettingsStruct(CommType.Network));
			// The hub shows the failure and does not open the screen.
			Assert.Equal(new[] { "Failed to retrieve output communication settings!" }, User.Answering(true, () => User.Call(hub, "OutputBtnClick", null, EventArgs.Empty)));
			Assert.Null(User.Get(hub, "_outputForm"));
		}

		/// <summary>
		/// The templates screen from the hub, to create a template at the given path and to import
		/// the test's template file.
		/// </summary>
		private ChannelTemplatesForm Templates(string create)
		{
			// Hub stores the hub in _hub, which is read on the next line.
			User.Call(Hub(null), "TemplateBtnClick", null, EventArgs.Empty);
			ChannelTemplatesForm templates = (ChannelTemplatesForm)User.Get(_hub, "_templatesForm");
			((BrowseCtrl)User.Get(templates, "_createBrowser")).FilePath = create;
			((BrowseCtrl)User.Get(templates, "_importBrowser")).FilePath = _template;
			return templates;
		}

		[Fact]
		public void ATemplateCreatedFromAChannelImportsIntoAnother()
		{
			ChannelTemplatesForm templates = Templates(_template);
			((ComboBox)User.Get(templates, "_importCombo")).SelectedIndex = 3;

			Assert.Equal(new[] { "New template created." }, User.Answering(true, () => User.Call(templates, "CreateBtnClick", null, EventArgs.Empty)));
			Assert.Equal(new[] { "Successfully imported template file." }, User.Answering(true, delegate
			{
				User.Call(templates, "ImportBtnClick", null, EventArgs.Empty);
				// Waits until the import has applied its changes and the import button is enabled
				// again.
				User.Until(() => templates.ChangesMade && ((Button)User.Get(templates, "_importBtn")).Enabled);
			}));
			Assert.Equal("CHANNEL1", SensorChannelName(3));
			Assert.Equal(new[] { 20, 30 }, new[] { SensorZone(3).RangeMin, SensorZone(3).RangeMax });
		}

		[Fact]
		public void ATemplateWithNoFileNameOrThatDoesNotParseChangesNothing()
		{
			// The template file now holds a line that does not parse.
			File.WriteAllText(_template, "not a template\n");
			// An empty create path makes the create fail.
			ChannelTemplatesForm templates = Templates("");

			Assert.Equal(new[] { "Failed to create selected template file." }, User.Answering(true, () => User.Call(templates, "CreateBtnClick", null, EventArgs.Empty)));
			// The lines that do not parse are reported, then the file is refused.
			List<string> said = User.Answering(true, () => User.Call(templates, "ImportBtnClick", null, EventArgs.Empty));
			Assert.StartsWith("Error Reading File:", said[0]);
			Assert.Equal("Invalid File Version", said[1]);
			Assert.False(templates.ChangesMade);
			// Channel 1 keeps its name, so the refused import changed nothing.
			Assert.Equal("CHANNEL1", SensorChannelName(0));
		}
	}
}
