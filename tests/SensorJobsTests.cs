/*
 * Drives the Sensor Settings and Sensor Configuration screens through their jobs against a virtual
 * sensor whose .vsf file, kept in a per-test temporary folder, serves as the sensor's flash. Each
 * test first calls Connect, which writes a configuration to that file, opens the driver on it and
 * caches the setup read by SN0. A job is then started and its form reached through User.Get and
 * driven with User.Call, Tap and Answering. Results are checked by reading the sensor with
 * protocol messages and by reloading the file with Flash. Deleting the folder makes later flash
 * saves fail, which several tests use to reach error messages.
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
using Timer = System.Windows.Forms.Timer;

namespace QUATEVOTests
{
	/// <summary>
	/// Sensor Settings and Sensor Configuration, opened as the homepage opens their
	/// jobs, on the virtual sensor. Its .vsf file is the sensor's flash.
	/// </summary>
	public class SensorJobsTests : ProgramTest
	{
		/// <summary>
		/// A new folder name per test instance, since xUnit builds one instance per test, so each
		/// test's sensor.vsf starts from its own configuration and deleting the folder touches no
		/// other test.
		/// </summary>
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "sensorjobs-" + Guid.NewGuid().ToString("N"));
		private string _file;
		/// <summary>
		/// Handed by ref to every job started here and disposed in Dispose.
		/// </summary>
		private Form _parent = new Form();
		/// <summary>
		/// Set by OpenConfig and by the flash-icon test so Dispose can close the Sensor
		/// Configuration menu along with whatever screen it still holds.
		/// </summary>
		private SensorConfigForm _menu;

		public SensorJobsTests()
		{
			Directory.CreateDirectory(_dir);
		}

		/// <summary>
		/// Closes the menu before its parent, then runs the base teardown and removes the folder
		/// last with its .vsf; the flash-icon test leaves the folder deleted, hence the existence
		/// check.
		/// </summary>
		public override void Dispose()
		{
			if (_menu != null)
				_menu.Dispose();
			_parent.Dispose();
			base.Dispose();
			if (Directory.Exists(_dir))
				Directory.Delete(_dir, true);
		}

		/// <summary>
		/// Connects to a virtual sensor whose flash holds the configuration setup changes (then the
		/// text replacements) and reads its setup, as the Communication screen does.
		/// </summary>
		private void Connect(Action<SS200SensorConfig> setup, params string[] replace)
		{
			SS200SensorConfig config = new SS200SensorConfig();
			setup(config);
			_file = Path.Combine(_dir, "sensor.vsf");
			config.SaveConfigToFile(_file);
			// Replacements come in old/new pairs applied in order to the saved text, so the count
			// must be even; for example the pair SensorEdition=Standard, SensorEdition=Extended
			// turns the saved sensor into an Extended one.
			for (int i = 0; i < replace.Length; i += 2)
				File.WriteAllText(_file, File.ReadAllText(_file).Replace(replace[i], replace[i + 1]));
			WxCommPort.WxCommSettingsStruct settings = new WxCommPort.WxCommSettingsStruct(CommType.Virtual);
			settings._portName = _file;
			// OpenPort gives 1 on success; for a Virtual port the port name is the .vsf path.
			Assert.Equal(1, QUATEVODriver.OpenPort(settings));
			SN0_GetADAlgorithmParametersMsg sn0 = new SN0_GetADAlgorithmParametersMsg();
			Assert.True(sn0.Communicate());
			// The driver's cached setup is filled as the Communication screen fills it on
			// connecting, before any job is started.
			QUATEVODriver._sensorSetupInfo = sn0.GetSensorSetupInfo();
		}

		/// <summary>
		/// Reloads the .vsf from disk on every call, so checks see only what the sensor has saved
		/// to flash, not what it merely holds in memory.
		/// </summary>
		private SS200SensorConfig Flash()
		{
			return new SS200SensorConfig(_file);
		}

		/// <summary>
		/// Reads the sensor's current mode with S6 as an int, for comparison with SensorMode
		/// values.
		/// </summary>
		private static int SensorMode()
		{
			S6_GetModeMsg mode = new S6_GetModeMsg();
			Assert.True(mode.Communicate());
			return (int)mode.Mode;
		}

		/// <summary>
		/// StartJob gives 1 when the job opened; its settings form is then taken from the job's
		/// private field.
		/// </summary>
		private SettingsForm StartSettings(SettingsJob job)
		{
			Assert.Equal(1, job.StartJob(Point.Empty));
			return (SettingsForm)User.Get(job, "_settingsForm");
		}

		[Fact]
		public void SettingsLoadOnEveryTabAndOkWritesThemToTheSensorsFlash()
		{
			// The backdoor flag and an Extended sensor are both set before the check that four
			// tabs, Tracking included, are shown.
			QUATEVODriver.BackdoorEnabled = true;
			Connect(delegate (SS200SensorConfig c)
			{
				c._serialNum = "S1-0001";
				c._trackerPassingSpeed = 40;
				c._virtualLength = 30;
			}, "SensorEdition=Standard", "SensorEdition=Extended");
			SettingsForm form = StartSettings(new SettingsJob(ref _parent));

			Assert.Equal(new[] { "General", "Communication", "Advanced", "Tracking" },
				((TabControl)User.Get(form, "_settingsTabCtrl")).TabPages.Cast<TabPage>().Select(t => t.Text));
			Assert.Equal("S1-0001", ((TextBox)User.Get(form, "_serNumBox")).Text);
			Assert.Equal("RS-232", User.Get(form, "_curPort"));
			Assert.Equal(40, ((IncDecBox)User.Get(form, "_passingBox")).FieldValues[0]);
			Assert.Equal(30, ((IncDecBox)User.Get(form, "_virtualLengthBox")).FieldValues[0]);

			((TextBox)User.Get(form, "_descriptionBox")).Text = "North approach";
			((IncDecBox)User.Get(form, "_rs485DelayBox")).InputString = "0010";
			((IncDecBox)User.Get(form, "_passingBox")).InputString = "45";
			((IncDecBox)User.Get(form, "_WWDITimerBox")).InputString = "120";
			// OK, with every question answered Yes, writes the edited fields to the sensor and
			// saves them to flash.
			User.Answering(true, () => User.Call(form, "OKUndoCancelClick", OKUndoCancel.OKUndoCancelResult.OK));

			// Closing may either dispose the form or only hide it; both pass.
			Assert.True(form.IsDisposed || !form.Visible);
			SS200SensorConfig flash = Flash();
			Assert.Equal("North approach", flash._description.Trim());
			Assert.Equal("0010", flash._rs485Delay);
			Assert.Equal(45, flash._trackerPassingSpeed);
			Assert.Equal(120, flash._WWDITimer);
			// Virtual length was never edited and still reads 30 after the write.
			Assert.Equal(30, flash._virtualLength);
		}

		[Fact]
		public void SettingsUndoRestoresTheSensorsValuesAndCancelAsksOnlyAboutChanges()
		{
			// No changes: a default configuration, whose empty location is what the Undo check
			// expects back.
			Connect(c => { });
			SettingsJob job = new SettingsJob(ref _parent);
			SettingsForm form = StartSettings(job);
			TextBox location = (TextBox)User.Get(form, "_locationBox");
			IncDecBox passing = (IncDecBox)User.Get(form, "_passingBox");
			OnOffSwitch prefix = (OnOffSwitch)User.Get(form, "_simpleSwitch");
			// The sensor's values before editing, kept for the Undo comparisons.
			int speed = passing.FieldValues[0];
			bool removed = prefix.SwitchState;
			// Answered No: the Undo raises no question, and the later Cancel with one change
			// pending asks exactly once and, refused, leaves the form open.
			Assert.Equal(new[] { "Close without saving changes?" }, User.Answering(false, delegate
			{
				location.Text = "Main St";
				passing.InputString = (speed + 5).ToString();
				prefix.SwitchState = !prefix.SwitchState;
				User.Call(form, "OKUndoCancelClick", OKUndoCancel.OKUndoCancelResult.Undo);
				Assert.Equal("", location.Text);
				Assert.Equal(speed, passing.FieldValues[0]);
				Assert.Equal(removed, prefix.SwitchState);
				// After Undo the form counts no changes, so only the location edit after it makes
				// Cancel ask.
				Assert.False(form.ChangesMade);

				location.Text = "Main St";
				User.Call(form, "OKUndoCancelClick", OKUndoCancel.OKUndoCancelResult.Cancel);
			}));
			Assert.True(form.Visible);

			// Undo then Cancel with nothing changed closes without any question, and the edited
			// location never reaches flash.
			Assert.Empty(User.Answering(false, delegate
			{
				User.Call(form, "OKUndoCancelClick", OKUndoCancel.OKUndoCancelResult.Undo);
				User.Call(form, "OKUndoCancelClick", OKUndoCancel.OKUndoCancelResult.Cancel);
			}));
			Assert.False(form.Visible);
			Assert.Equal("", Flash()._location);
		}

		[Fact]
		public void SettingsOfARateAbove115200ShowNoneAndKeepItAndAFailedFlashSaveSaysSoAndStaysOpen()
		{
			// 230400 is above 115200, the highest rate the test name allows the combo, so it
			// selects nothing and shows -1.
			Connect(c => c._rs485Baud = 230400);
			SettingsForm form = StartSettings(new SettingsJob(ref _parent));
			Assert.Equal(-1, ((ComboBox)User.Get(form, "_rs485BaudCombo")).SelectedIndex);
			((TextBox)User.Get(form, "_descriptionBox")).Text = "South approach";

			// Removing the folder makes the flash save fail; the form must stay open with the
			// message.
			Directory.Delete(_dir, true);
			Assert.Contains("Failed to save changes to flash memory!", User.Answering(true, () => User.Call(form, "OKUndoCancelClick", OKUndoCancel.OKUndoCancelResult.OK)));
			Assert.True(form.Visible);

			// With the folder back the same OK succeeds, and the unlisted baud rate is written
			// back unchanged.
			Directory.CreateDirectory(_dir);
			User.Answering(true, () => User.Call(form, "OKUndoCancelClick", OKUndoCancel.OKUndoCancelResult.OK));
			Assert.False(form.Visible);
			Assert.Equal("South approach", Flash()._description.Trim());
			Assert.Equal(230400, Flash()._rs485Baud);
		}

		[Fact]
		public void SettingsThatCannotBeReadShowWhyAndTheJobDoesNotStart()
		{
			// A serial port that is not there: no sensor answers.
			WxCommPort.WxCommSettingsStruct settings = new WxCommPort.WxCommSettingsStruct(CommType.Serial);
			// OpenPort gives 0 when the port cannot be opened; the job then shows the message and
			// StartJob gives 0.
			settings._portName = "COM99";
			Assert.Equal(0, QUATEVODriver.OpenPort(settings));
			Assert.Equal(new[] { "Failed to retrieve current sensor settings!" },
				User.Answering(true, () => Assert.Equal(0, new SettingsJob(ref _parent).StartJob(Point.Empty))));
		}

		/// <summary>
		/// Opens Sensor Configuration as the homepage does, presses button and gives the screen
		/// it opens; the test's end closes what is left.
		/// </summary>
		private T OpenConfig<T>(SensorConfigJob job, string button, string screen)
		{
			// The job must open before its menu form can be read; _menu is kept so Dispose closes
			// it.
			Assert.Equal(1, job.StartJob(Point.Empty));
			_menu = (SensorConfigForm)User.Get(job, "_sensorConfigForm");
			// Button handlers take a sender and EventArgs, passed here as null and
			// EventArgs.Empty.
			User.Call(_menu, button, null, EventArgs.Empty);
			return (T)User.Get(_menu, screen);
		}

		[Fact]
		public void InstallationDetailsAreWrittenWithAWarningAndSavedToFlashOnLeaving()
		{
			Connect(c => { });
			SensorConfigJob job = new SensorConfigJob(ref _parent);
			SensorPositionForm form = OpenConfig<SensorPositionForm>(job, "PositionBtnClick", "_positionForm");

			// Four stop-bar steps of 5 ft each take the default distance of 100 to 100 - 4 x 5 =
			// 80.
			for (int i = 0; i < 4; i++)
				User.Tap(form, new Rectangle(197, 78, 17, 17));	// stop bar up: 5 ft nearer each
			User.Tap(form, new Rectangle(184, 160, 17, 17));	// sensor left: 1 ft
			User.Tap(form, new Rectangle(188, 23, 36, 24));	// traffic the other way
			Assert.Equal(new[] { "New sensor location may affect channel configuration." },
				User.Answering(true, () => User.Call(form, "OKUndoCancelClick", OKUndoCancel.OKUndoCancelResult.OK)));
			// OK wrote to the sensor at once, so SN0 reads 80, 9 and 2, while flash still holds
			// 100 until the job is left.
			SN0_GetADAlgorithmParametersMsg sn0 = new SN0_GetADAlgorithmParametersMsg();
			Assert.True(sn0.Communicate());
			Assert.Equal(new[] { 80, 9, 2 }, new[] { sn0.StopbarRange, sn0.SensorOffset, sn0.TrafficDirection });
			Assert.Equal(100, Flash()._distanceToStopbar);

			// Quitting the job, with saving answered Yes, writes the new position to flash.
			Assert.Contains(User.Answering(true, job.QuitJob), m => m.StartsWith("The changes you have made"));
			SS200SensorConfig flash = Flash();
			Assert.Equal(new[] { 80, 9, 2 }, new[] { flash._distanceToStopbar, flash._sensorOffset, flash._trafficDirection });
		}

		[Fact]
		public void InstallationHeightOutOfRangeShowsTheLeastAndIsNoChange()
		{
			Connect(c => c._sensorHeight = 50);
			SensorPositionForm form = OpenConfig<SensorPositionForm>(new SensorConfigJob(ref _parent), "PositionBtnClick", "_positionForm");
			((Timer)User.Get(form, "_trafficTimer")).Dispose();
			// 50 is outside the box's range, so it shows 17, the least it takes, and that shown
			// value does not count as a change.
			Assert.Equal(17, ((IncDecBox)User.Get(form, "_heightBox")).FieldValues[0]);
			Assert.False(form.ChangesMade);
		}

		[Fact]
		public void InstallationHeightInFeetStepsDownOneFoot()
		{
			Connect(c => c._sensorHeight = 21);
			SensorPositionForm form = OpenConfig<SensorPositionForm>(new SensorConfigJob(ref _parent), "PositionBtnClick", "_positionForm");
			((Timer)User.Get(form, "_trafficTimer")).Dispose();
			IncDecBox box = (IncDecBox)User.Get(form, "_heightBox");
			// A press then a release, as one click on the down arrow; 21 becomes 20, a step of one
			// foot.
			User.Call(box, "SpinnerDownSpinPressed");	// the down arrow, as the box steps it
			User.Call(box, "SpinnerDownSpinReleased");
			Assert.Equal(20, box.FieldValues[0]);
		}

		[Fact]
		public void AutomaticConfigurationPlaysPausesResumesAndStopsTheSensor()
		{
			Connect(c => { });
			AutoRadarCfgForm form = OpenConfig<AutoRadarCfgForm>(new SensorConfigJob(ref _parent), "AutoCfgBtnClick", "_autoCfgForm");
			// Settled as a person sees it: shown, read back by the form's data thread and by us (a
			// resume pressed before that read is taken back by it).
			Func<int, bool> mode = m => (int)User.Get(form, "_userMode") == m && (int)User.Get(form, "_newUserMode") == m && SensorMode() == m;
			Assert.True(User.Until(() => mode((int)S6_GetModeMsg.SensorMode.Idle)));
			User.Tap(form, new Rectangle(136, 271, 23, 23));	// play
			Assert.True(User.Until(() => mode((int)S6_GetModeMsg.SensorMode.Calibrating_Phase1)));
			User.Tap(form, new Rectangle(167, 271, 23, 23));	// pause
			Assert.True(User.Until(() => mode((int)S6_GetModeMsg.SensorMode.Pause)));
			User.Tap(form, new Rectangle(136, 271, 23, 23));	// play again: resume
			Assert.True(User.Until(() => mode((int)S6_GetModeMsg.SensorMode.Calibrating_Phase1)));
			Assert.False(form.ChangesMade);
			User.Tap(form, new Rectangle(198, 271, 23, 23));	// stop
			Assert.True(User.Until(() => mode((int)S6_GetModeMsg.SensorMode.Idle)));
			// Only stopping marks a change; play, pause and resume do not.
			Assert.True(form.ChangesMade);
		}

		[Fact]
		public void AutomaticConfigurationDoesNotStartOnAnRfChannelBeyond23()
		{
			// RF channel 24 is above 23, so tapping play must not start the sensor.
			Connect(c => c._rfChannel = 24);
			AutoRadarCfgForm form = OpenConfig<AutoRadarCfgForm>(new SensorConfigJob(ref _parent), "AutoCfgBtnClick", "_autoCfgForm");
			List<string> said = new List<string>();
			// The message comes from the form later, so the action waits for it inside Answering;
			// said collects every message shown.
			User.Answering(true, delegate
			{
				User.Tap(form, new Rectangle(136, 271, 23, 23));
				Assert.True(User.Until(() => said.Count > 0));
			}, null, said);
			Assert.Equal(new[] { "Unable to restart auto configuration." }, said);
			Assert.Equal((int)S6_GetModeMsg.SensorMode.Idle, SensorMode());
		}

		/// <summary>
		/// Runs the action, handing each popup it shows to <paramref name="user"/> (and answering Yes).
		/// </summary>
		private static void Popups(Action<BaseDlgBox> user, Action action)
		{
			// Only PopupForm instances are passed on, as the control they host.
			User.Answering(true, action, f => { if (f is PopupForm) user(((PopupForm)f)._control); });
		}

		/// <summary>
		/// mode names both the radio and the box: "_value" checks _valueRdo and fills _valueBox,
		/// and "_plusminus" uses the relative pair; Select, Enter and Ok are then pressed in that
		/// order.
		/// </summary>
		private static void Thresholds(BaseDlgBox popup, string mode, string value)
		{
			User.Call(popup, "SelectBtnClick", null, EventArgs.Empty);
			((CALDAVIOBaseRadioButton)User.Get(popup, "_plusminusRdo")).Checked = mode == "_plusminus";
			((CALDAVIOBaseRadioButton)User.Get(popup, "_valueRdo")).Checked = mode == "_value";
			((IncDecBox)User.Get(popup, mode + "Box")).InputString = value;
			User.Call(popup, "EnterBtnClick", null, EventArgs.Empty);
			User.Call(popup, "OkBtnClick", null, EventArgs.Empty);
		}

		[Fact]
		public void ManualAdjustmentWritesThePgaAndEveryThreshold()
		{
			Connect(c => { });
			SensorConfigJob job = new SensorConfigJob(ref _parent);
			ManualRadarCfgForm form = OpenConfig<ManualRadarCfgForm>(job, "ManualCfgBtnClick", "_manualCfgForm");
			Popups(delegate (BaseDlgBox popup)
			{
				if (popup is PGAPopup)
				{
					((IncDecBox)User.Get(popup, "_pgaBox")).InputString = "5";
					User.Call(popup, "OkBtnClick", null, EventArgs.Empty);
				}
				else
					Thresholds(popup, "_value", "00150");
			}, delegate
			{
				User.Call(form, "PGABtnClick", null, EventArgs.Empty);
				User.Call(form, "SensitivityBtnClick", null, EventArgs.Empty);
			});
			Assert.True(form.ChangesMade);
			S01_GetConfigSettingsMsg s01 = new S01_GetConfigSettingsMsg();
			SN1_GetADMotionThresholdsMsg sn1 = new SN1_GetADMotionThresholdsMsg();
			SN2_GetADMotionThresholdsMsg sn2 = new SN2_GetADMotionThresholdsMsg();
			// SN1 and SN2 each give 60 thresholds, numbers 1 to 60 and 61 to 120, and every one of
			// the 120 must read 150 after the value 00150 was entered.
			Assert.True(s01.Communicate() && sn1.Communicate() && sn2.Communicate());
			Assert.Equal(5, s01.PGAControl);
			Assert.All(sn1.Thresholds1to60.Concat(sn2.Thresholds61to120), t => Assert.Equal(150, t));

			// Leaving with the adjustment still open offers to save it to flash.
			Assert.Contains(User.Answering(true, job.QuitJob), m => m.StartsWith("The changes you have made"));
			// Flash holds the PGA and thresholds only once the job has been quit.
			Assert.Equal(5, Flash()._pga);
			Assert.All(Flash()._motionThresholds1, t => Assert.Equal(150, t));
		}

		[Fact]
		public void ManualThresholdsLoweredPastZeroStopAtZero()
		{
			Connect(c => { });
			ManualRadarCfgForm form = OpenConfig<ManualRadarCfgForm>(new SensorConfigJob(ref _parent), "ManualCfgBtnClick", "_manualCfgForm");
			// A relative change of -65535 would take any stored threshold below zero; every
			// threshold must stop at 0.
			Popups(p => Thresholds(p, "_plusminus", "-65535"), () => User.Call(form, "SensitivityBtnClick", null, EventArgs.Empty));
			SN1_GetADMotionThresholdsMsg sn1 = new SN1_GetADMotionThresholdsMsg();
			Assert.True(sn1.Communicate());
			Assert.All(sn1.Thresholds1to60, t => Assert.Equal(0, t));
		}

		[Fact]
		public void FlashIconSavesTheSensorAndAFailedSaveOffersARetry()
		{
			Connect(c => { });
			SensorConfigJob job = new SensorConfigJob(ref _parent);
			Assert.Equal(1, job.StartJob(Point.Empty));
			_menu = (SensorConfigForm)User.Get(job, "_sensorConfigForm");
			// The sensor is put in Pause before the flash icon is tapped; flash then keeps that
			// mode, which reads back as 8.
			new SD_SetModeMsg { Mode = SD_SetModeMsg.SensorMode.Pause }.Communicate();
			User.Answering(true, () => User.Tap(_menu, new Rectangle(200, 267, 28, 28)));
			Assert.Equal(8, Flash()._currentMode);

			// With the folder gone the save fails; answering No to the retry leaves the failure
			// message as the last one shown.
			Directory.Delete(_dir, true);
			Assert.Equal("Failed to save changes to flash memory!", User.Answering(false, () => User.Tap(_menu, new Rectangle(200, 267, 28, 28))).Last());
		}
	}
}
