/*
 * Runs each tool of the Tools job as a click on its box does, by setting the Tools form's
 * selection and calling RunFeature, then drives the form that tool opened. Backup, restore and
 * factory defaults run on a virtual sensor. Alignment runs from a setup put in the driver's cache,
 * and the terminal runs over a pseudo-terminal that socat joins to a local TCP listener. The
 * rack-card tools run against a RackCardStandIn reached over the network. Settings the tools read,
 * such as ports and the rack connection, are written through BaseRegistry first, and Dispose quits
 * any job left open before disposing the parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LorvoRa;
using QUATEVOJobs;
using QUATEVOProtocol;
using StandIns;
using WxCommunication;
using Xunit;

namespace QUATEVOTests
{
	/// <summary>
	/// The Tools job: each tool opened from the Tools screen as its job opens it.
	/// </summary>
	public class ToolsJobsTests : ProgramTest
	{
		private Form _parent = new Form();
		private ToolsJob _job;

		/// <summary>
		/// QuitJob runs only when Tool started a job.
		/// </summary>
		public override void Dispose()
		{
			if (_job != null)
				_job.QuitJob();
			_parent.Dispose();
			base.Dispose();
		}

		/// <summary>
		/// Starts the Tools job and runs the tool of box <paramref name="selection"/> as a click on it does.
		/// </summary>
		private T Tool<T>(int selection, string field)
		{
			// selection is the tool's box as the tests here use it: 0 Backup/Restore, 1 Terminal,
			// 2 Alignment, 3 Rack Card; field names the form the tool opened.
			_job = new ToolsJob(ref _parent);
			_job.StartJob(Point.Empty);
			object tools = User.Get(_job, "_toolsForm");
			User.Set(tools, "_selection", selection);
			User.Call(tools, "RunFeature");
			return (T)User.Get(tools, field);
		}

		/// <summary>
		/// Opens the driver on a virtual sensor at Main St with channel 1 named NORTH.
		/// </summary>
		private void VirtualSensor()
		{
			// The driver's firmware and edition are static and would carry over from another test,
			// so both are reset before a Standard sensor is opened.
			QUATEVODriver._firmwareVersion = null;
			QUATEVODriver._sensorEdition = "Standard";
			SS200SensorConfig config = new SS200SensorConfig();
			config._location = "Main St";
			config._channels[0].Name = "NORTH";
			WxCommPort.WxCommSettingsStruct settings = new WxCommPort.WxCommSettingsStruct(CommType.Virtual);
			// A fresh temporary .vsf for each call, also used as the port name.
			settings._portName = TempFile(".vsf");
			config.SaveConfigToFile(settings._portName);
			Assert.Equal(1, QUATEVODriver.OpenPort(settings));
		}

		private static string SensorLocation()
		{
			S0_GetConfigSettingsMsg msg = new S0_GetConfigSettingsMsg();
			Assert.True(msg.Communicate());
			// Trimmed, since the location is compared without surrounding spaces.
			return msg.Location.Trim();
		}

		/// <summary>
		/// A click on Back-up or Restore, then OK in the category popup with only the given categories.
		/// </summary>
		private static List<string> BackupOrRestore(BackupRestoreForm form, string button, bool[] categories)
		{
			// Every question is answered No, so a confirmation such as the out-of-range warning
			// declines the restore. Single requires exactly one category popup to be open. Of the
			// five category flags, the first alone selects the general settings.
			return User.Answering(false, delegate
			{
				User.Call(form, button, null, null);
				BackupRestorePopup popup = form.Controls.OfType<BackupRestorePopup>().Single();
				popup.Categories = categories;
				User.Call(popup, "OkButtonClick", null, null);
			});
		}

		[Fact]
		public void BackupThenRestoreOfTheGeneralSettingsAloneLeavesTheChannels()
		{
			VirtualSensor();
			BackupRestoreForm form = Tool<BackupRestoreForm>(0, "_backupRestoreForm");
			string backup = TempFile(".ssc");
			((BrowseCtrl)User.Get(form, "_browseBackup")).FilePath = backup;
			Assert.Contains("Backup successful!", BackupOrRestore(form, "BackupBtnClick", new[] { true, true, true, true, true }));
			Assert.Contains("General.Location=Main St", File.ReadAllText(backup));

			string restore = TempFile(".ssc");
			// The restore file differs in location and in the first channel's name; with only the
			// first category chosen, the location becomes Elm St and the channel stays NORTH.
			File.WriteAllText(restore, File.ReadAllText(backup).Replace("Main St", "Elm St").Replace("=NORTH", "=SOUTH"));
			((BrowseCtrl)User.Get(form, "_browseRestore")).FilePath = restore;
			Assert.Contains("Restore successful!", BackupOrRestore(form, "RestoreBtnClick", new[] { true, false, false, false, false }));
			Assert.Equal("Elm St", SensorLocation());
			SR1_GetChannelConfigMsg channel = new SR1_GetChannelConfigMsg(0);
			Assert.True(channel.Communicate());
			Assert.Equal("NORTH", channel.ChannelName.Trim());

			// A restore the sensor can't save to its flash (a folder stands where its file goes) fails.
			string vsf = QUATEVODriver.SettingsStruct._portName;
			File.Delete(vsf);
			Directory.CreateDirectory(vsf);
			List<string> seen = BackupOrRestore(form, "RestoreBtnClick", new[] { true, false, false, false, false });
			// Removed before asserting, so a failed assert does not leave the folder behind.
			Directory.Delete(vsf);
			Assert.DoesNotContain("Restore successful!", seen);
			Assert.Contains("Failed to restore configuration to sensor.  Reboot to revert to previous settings?", seen);
		}

		[Fact]
		public void NoBackupFileIsAskedForAndAZoneBeyondTheSensorsReachIsRestoredOnlyIfConfirmed()
		{
			VirtualSensor();
			BackupRestoreForm form = Tool<BackupRestoreForm>(0, "_backupRestoreForm");
			// With no backup path set, Backup only asks for a file.
			Assert.Equal(new[] { "Select a file to save the configuration to." },
				User.Answering(false, () => User.Call(form, "BackupBtnClick", null, null)));

			SS200SensorConfig config = new SS200SensorConfig();
			config._location = "Elm St";
			config._channels[0].Alert1.Zone1.Enabled = true;
			// A far range of 200 is beyond the sensor's reach; the question is answered No, so
			// nothing is restored and the location stays Main St.
			config._channels[0].Alert1.Zone1.FarRange = 200;
			string restore = TempFile(".ssc");
			config.SaveConfigToFile(restore);
			((BrowseCtrl)User.Get(form, "_browseRestore")).FilePath = restore;
			List<string> seen = BackupOrRestore(form, "RestoreBtnClick", new[] { true, true, true, true, true });
			Assert.Contains("1 of 1 zones in the backup file are out of the sensor's range, restore anyway?", seen);
			Assert.Equal("Main St", SensorLocation());
		}

		[Fact]
		public void FactoryDefaultsResetTheSensorAndForgetTheCachedChannels()
		{
			VirtualSensor();
			// A cached channel is put in first, so the reset can be seen clearing every entry to
			// null.
			QUATEVODriver._channelCfg[0] = new Channel();
			BackupRestoreForm form = Tool<BackupRestoreForm>(0, "_backupRestoreForm");
			Assert.Contains("Restored defaults successfully!", User.Answering(true, () => User.Call(form, "FactoryBtnClick", null, null)));
			Assert.Equal("", SensorLocation());
			Assert.All(QUATEVODriver._channelCfg, Assert.Null);
		}

		[Fact]
		public void FactoryDefaultsAnsweredNoLeaveTheSensorAsItWas()
		{
			VirtualSensor();
			BackupRestoreForm form = Tool<BackupRestoreForm>(0, "_backupRestoreForm");
			Assert.Equal(new[] { "Restore sensor to factory defaults?" }, User.Answering(false, () => User.Call(form, "FactoryBtnClick", null, null)));
			Assert.Equal("Main St", SensorLocation());
		}

		[Fact]
		public void AlignmentStartsFromTheMountingTableAndAimsAtTheTarget()
		{
			// The alignment tool starts from the driver's cached setup: 20 above the road and 10
			// to the lane centre are expected to give roll 31, pan -10 and tilt 50 in its boxes.
			QUATEVODriver._sensorSetupInfo = new SensorSetupInfo();
			QUATEVODriver._sensorSetupInfo._distanceAboveRoad = 20;
			QUATEVODriver._sensorSetupInfo._distanceToLaneCenter = 10;
			CustomAlignment form = Tool<CustomAlignment>(2, "_alignmentForm");
			IncDecResBox roll = (IncDecResBox)User.Get(form, "_idrbRoll");
			IncDecResBox x = (IncDecResBox)User.Get(form, "_idrbPan");
			IncDecResBox y = (IncDecResBox)User.Get(form, "_idrbTilt");
			Assert.Equal(new[] { 31.0, -10, 50 }, new[] { roll, x, y }.Select(b => b.FieldFloatValues[0]));

			// Setting the target pan to -20 and redrawing updates the angle labels, which are
			// expected to read -21.8° and -20.4°.
			x.InputString = "-020";
			form.DrawFootprint(Graphics.FromImage(new Bitmap(240, 320)));
			Assert.Equal("Pan:\n-21.8°", form._lblCenterlineXValue.Text);
			Assert.Equal("Tilt:\n-20.4°", form._lblCenterlineYValue.Text);

			// A target beyond the box's reach is held at 2000 ft, where no angle is given.
			y.InputString = "2500";
			form.DrawFootprint(Graphics.FromImage(new Bitmap(240, 320)));
			Assert.Equal(2000, y.FieldFloatValues[0]);
			Assert.Equal("Inf", form._lblCenterlineXValue.Text);
		}

		[Fact]
		public void TerminalSendsTypedLinesAndShowsWhatComesBackOverAPseudoTerminal()
		{
			// Port 0 takes a free loopback port; socat joins a new pseudo-terminal to it, and the
			// test plays the device end of the TCP link.
			TcpListener peer = new TcpListener(IPAddress.Loopback, 0);
			peer.Start();
			Process socat = Process.Start(new ProcessStartInfo("socat", "-d -d pty,raw,echo=0 tcp:127.0.0.1:" + ((IPEndPoint)peer.LocalEndpoint).Port) { UseShellExecute = false, RedirectStandardError = true });
			string line;
			// With -d -d, socat reports the pty path on stderr in a line containing "PTY is "; the
			// loop reads lines until that one.
			while ((line = socat.StandardError.ReadLine()) != null && line.IndexOf("PTY is ") < 0)
			{
			}
			// 7 is the length of "PTY is ", so the rest of the line is the device path; the
			// terminal is expected to open COM1 there.
			Environment.SetEnvironmentVariable("WXCOMM_COM1", line.Substring(line.IndexOf("PTY is ") + 7));
			try
			{
				// Accept blocks until socat connects; reads then time out after 5 s.
				NetworkStream device = peer.AcceptTcpClient().GetStream();
				device.ReadTimeout = 5000;
				TerminalForm form = Tool<TerminalForm>(1, "_terminalForm");
				User.Call(form, "OpenCloseBtnClick", null, null);
				TextBox input = (TextBox)User.Get(form, "_input");
				input.Text = "S0";
				// A carriage-return keypress sends the typed line ending in \r, three bytes for
				// S0.
				User.Call(form, "InputKeyPress", input, new KeyPressEventArgs('\r'));
				byte[] sent = new byte[3];
				Assert.True(User.Until(() => device.DataAvailable));
				Assert.Equal(3, device.Read(sent, 0, 3));
				Assert.Equal("S0\r", Encoding.ASCII.GetString(sent));

				device.Write(Encoding.ASCII.GetBytes("OK\r"), 0, 3);
				TextBox terminal = (TextBox)User.Get(form, "_terminal");
				// The reply appears asynchronously with the prefix <-, and sent lines carry the
				// prefix ->.
				Assert.True(User.Until(() => terminal.Text.Contains("<-OK")));
				Assert.StartsWith("->S0", terminal.Text);
				User.Call(form, "OpenCloseBtnClick", null, null);
			}
			finally
			{
				// The variable, socat and the listener are cleaned up in every case, so a failure
				// leaves no process running or port open.
				Environment.SetEnvironmentVariable("WXCOMM_COM1", null);
				socat.Kill();
				peer.Stop();
			}
		}

		[Fact]
		public void TerminalOnAPortThatIsMissingSaysSo()
		{
			// The Terminal reads its port from this key, and COM97 is not present.
			new BaseRegistry(true).SetString(BaseRegistry.HKEY_CURRENT_USER, "Software\\OBDELIN\\SS200\\Serial", "Port", "COM97");
			TerminalForm form = Tool<TerminalForm>(1, "_terminalForm");
			Assert.Equal(new[] { "COM97 not available!" }, User.Answering(false, () => User.Call(form, "OpenCloseBtnClick", null, null)));
		}

		/// <summary>
		/// The registry key the Rack Card Tools read their connection from.
		/// </summary>
		private const string RACK = "Software\\OBDELIN\\SSMAdvance\\Tools\\RackCard";

		/// <summary>
		/// Rack Card Tools set to the stand-in bus on the network, and opened with its Open button.
		/// </summary>
		private RackCardForm OpenOnTheNetwork(RackCardStandIn bus)
		{
			BaseRegistry registry = new BaseRegistry(true);
			registry.SetString(BaseRegistry.HKEY_CURRENT_USER, RACK, "Type", "Network");
			registry.SetString(BaseRegistry.HKEY_CURRENT_USER, RACK, "IP_Address", "127.0.0.1");
			registry.SetInt(BaseRegistry.HKEY_CURRENT_USER, RACK, "IP_Port", bus.Port);
			RackCardForm form = Tool<RackCardForm>(3, "_rackCardForm");
			User.Call(form, "OpenCloseBtnClick", null, null);
			return form;
		}

		[Fact]
		public void RackCardToolsFindTheCardsAndDriveTheOutputsAndIdentifyOfOne()
		{
			RackCardStandIn bus = new RackCardStandIn(0);
			RackCardForm form = OpenOnTheNetwork(bus);
			Assert.True(SSXDriver.IsOpen);
			// Opening sets each card's push-stop to 60 s; closing sets it to 1.
			Assert.All(bus.Cards, c => Assert.Equal(60, c.PushStopSeconds));

			User.Call(form, "SearchBtnClick", null, null);
			Assert.True(User.Until(() => User.Get(form, "_searchThread") == null));
			// Search runs on a thread that clears _searchThread when it ends. The found IDs are
			// 0xFFFFFF, 101 and 102, and row 1's failsafe has had no data yet.
			Assert.Equal(new object[] { 0xFFFFFF, 101, 102 }, ((ArrayList)User.Get(form, "_idList")).ToArray());
			Assert.Equal("V1.0.2", ((ArrayList)User.Get(form, "_versionList"))[2]);
			Assert.Equal("Timeout (No data)", ((ArrayList)User.Get(form, "_failsafeList"))[1]);

			DeviceView view = (DeviceView)User.Get(form, "_deviceView");
			view.RowSelected = 1;
			User.Call(form, "DeviceViewRowSelectedChange", view, 0, 1, null);
			((OnOffSwitch)User.Get(form, "_outputSwitch")).SwitchState = true;
			form.OutputSwitchedOn();
			((CALDAVIOBaseCheckBox)User.Get(form, "_chan1Checkbox")).Checked = true;
			((CALDAVIOBaseCheckBox)User.Get(form, "_chan9Checkbox")).Checked = true;
			// The outputs go out every second, and the failsafe is read again after each.
			Assert.True(User.Until(() => "OK".Equals(((ArrayList)User.Get(form, "_failsafeList"))[1])));
			// Channels 1 and 9 set bits 0 and 8, giving 0x0101, and the other card is untouched.
			Assert.Equal(0x0101, bus.Cards[0].Outputs);
			Assert.Equal(0, bus.Cards[1].Outputs);

			((OnOffSwitch)User.Get(form, "_signalSwitch")).SwitchState = true;
			form.SignalSwitchedOn();
			// Identify is expected at 16 s; closing the form clears it to 0 and closes the driver.
			Assert.True(User.Until(() => bus.Cards[0].IdentifySeconds == 16));
			form.Close();
			Assert.False(SSXDriver.IsOpen);
			Assert.Equal(0, bus.Cards[0].IdentifySeconds);
			Assert.All(bus.Cards, c => Assert.Equal(1, c.PushStopSeconds));
		}

		[Fact]
		public void RackCardToolsCloseWhileASearchRuns()
		{
			RackCardStandIn bus = new RackCardStandIn(0);
			RackCardForm form = OpenOnTheNetwork(bus);
			User.Call(form, "SearchBtnClick", null, null);

			// Close waits for the search to end; a wait that never ends is woken after 30 s (the
			// screen's handler then ends in an exception, which goes to ThreadException).
			bool hung = false;
			// Close runs on this thread; if it has not returned after 30 s, the timer interrupts
			// it.
			Thread ui = Thread.CurrentThread;
			ThreadExceptionEventHandler woken = delegate { };
			// The empty handler is attached only while Close runs.
			Application.ThreadException += woken;
			try
			{
				using (new System.Threading.Timer(delegate { hung = true; ui.Interrupt(); }, null, 30000, Timeout.Infinite))
					form.Close();
			}
			finally
			{
				Application.ThreadException -= woken;
			}
			if (hung)	// the search is let end, for the test's end to close the form
				User.Until(() => User.Get(form, "_searchThread") == null);
			Assert.False(hung, "Close waited for ever on the search");
			Assert.False(SSXDriver.IsOpen);
		}

		[Fact]
		public void RackCardToolsRefuseASerialPortNotNamedCom()
		{
			// A serial port named ttyS0 rather than COMn is refused, so the driver stays closed.
			new BaseRegistry(true).SetString(BaseRegistry.HKEY_CURRENT_USER, RACK, "Port", "ttyS0");
			RackCardForm form = Tool<RackCardForm>(3, "_rackCardForm");
			Assert.Equal(new[] { "Invalid COM port!" }, User.Answering(false, () => User.Call(form, "OpenCloseBtnClick", null, null)));
			Assert.False(SSXDriver.IsOpen);
		}
	}
}
