using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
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
	/// Sensor Settings (S1) and Sensor Configuration (K1 to K4), opened as the homepage opens their
	/// jobs, on the virtual sensor. Its .vsf file is the sensor's flash.
	/// </summary>
	public class SensorJobsTests : IDisposable
	{
		private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "sensorjobs-" + Guid.NewGuid().ToString("N"));
		private readonly string _registry = Environment.GetEnvironmentVariable("WIN32STUB_REGISTRY");
		private readonly bool _backdoor = QUATEVODriver.BackdoorEnabled;
		private readonly bool _metric = QUATEVODriver.MetricUnits;
		private readonly string _edition = QUATEVODriver._sensorEdition;
		private readonly string _firmware = QUATEVODriver._firmwareVersion;
		private readonly string _id = QUATEVODriver.MultidropID;
		private string _file;
		private Form _parent = new Form();
		private SensorConfigForm _menu;

		public SensorJobsTests()
		{
			Directory.CreateDirectory(_dir);
			Environment.SetEnvironmentVariable("WIN32STUB_REGISTRY", Path.Combine(_dir, "registry"));
		}

		public void Dispose()
		{
			if (_menu != null)
				_menu.Dispose();
			QUATEVODriver.ClosePort();
			QUATEVODriver.BackdoorEnabled = _backdoor;
			QUATEVODriver.MetricUnits = _metric;
			QUATEVODriver._sensorEdition = _edition;
			QUATEVODriver._firmwareVersion = _firmware;
			if (_id != null)
				QUATEVODriver.MultidropID = _id;
			Environment.SetEnvironmentVariable("WIN32STUB_REGISTRY", _registry);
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
			for (int i = 0; i < replace.Length; i += 2)
				File.WriteAllText(_file, File.ReadAllText(_file).Replace(replace[i], replace[i + 1]));
			WxCommPort.WxCommSettingsStruct settings = new WxCommPort.WxCommSettingsStruct(CommType.Virtual);
			settings._portName = _file;
			Assert.Equal(1, QUATEVODriver.OpenPort(settings));
			SN0_GetADAlgorithmParametersMsg sn0 = new SN0_GetADAlgorithmParametersMsg();
			Assert.True(sn0.Communicate());
			QUATEVODriver._sensorSetupInfo = sn0.GetSensorSetupInfo();
		}

		private SS200SensorConfig Flash()
		{
			return new SS200SensorConfig(_file);
		}

		private static object Get(object owner, string name)
		{
			return owner.GetType().GetField(name, Any).GetValue(owner);
		}

		private static object Call(object owner, string name, params object[] args)
		{
			return owner.GetType().GetMethod(name, Any).Invoke(owner, args);
		}

		/// <summary>
		/// A left click in the middle of a rectangle given in the form's layout coordinates.
		/// </summary>
		private static void Click(Form form, int x, int y, int width, int height)
		{
			Rectangle r = BaseGlobals.MultiAdjust(new Rectangle(x, y, width, height), true, true, true);
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0);
			Call(form, "OnMouseDown", e);
			Call(form, "OnMouseUp", e);
		}

		private static bool Until(Func<bool> done)
		{
			for (DateTime end = DateTime.Now.AddSeconds(30); !done(); Thread.Sleep(20))
			{
				if (DateTime.Now > end)
					return false;
				Application.DoEvents();
			}
			return true;
		}

		private static int SensorMode()
		{
			S6_GetModeMsg mode = new S6_GetModeMsg();
			Assert.True(mode.Communicate());
			return (int)mode.Mode;
		}

		/// <summary>
		/// The technician, while it lives: answers each message box the jobs open (Yes, or No when
		/// Yes is false) and keeps its text; hands each popup to Popup.
		/// </summary>
		private sealed class Operator : IDisposable
		{
			public bool Yes = true;
			public Action<BaseDlgBox> Popup;
			public readonly List<string> Messages = new List<string>();
			private readonly HashSet<Form> _seen = new HashSet<Form>();
			private readonly Timer _timer = new Timer();

			public Operator()
			{
				_timer.Interval = 50;
				_timer.Tick += Tick;
				_timer.Start();
			}

			private void Tick(object sender, EventArgs e)
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && _seen.Add(f)).ToArray())
				{
					if (form is MessageDlg)
					{
						Messages.Add(string.Join(" ", ((MessageDlg)form).Message));
						object box = Get(form, "_control");
						Call(box, "YesNoBtnClick", Get(box, Yes ? "_yesBtn" : "_noBtn"), EventArgs.Empty);
					}
					else if (form is PopupForm && Popup != null)
						Popup(((PopupForm)form)._control);
				}
			}

			public void Dispose()
			{
				_timer.Dispose();
			}
		}

		private SettingsForm StartSettings(SettingsJob job)
		{
			Assert.Equal(1, job.StartJob(Point.Empty));
			return (SettingsForm)Get(job, "_settingsForm");
		}

		[Fact]
		public void SettingsLoadOnEveryTabAndOkWritesThemToTheSensorsFlash()
		{
			QUATEVODriver.BackdoorEnabled = true;
			Connect(delegate (SS200SensorConfig c)
			{
				c._serialNum = "S1-0001";
				c._trackerPassingSpeed = 40;
				c._virtualLength = 30;
			}, "SensorEdition=Standard", "SensorEdition=Extended");
			SettingsForm form = StartSettings(new SettingsJob(ref _parent));

			Assert.Equal(new[] { "General", "Communication", "Advanced", "Tracking" },
				((TabControl)Get(form, "_settingsTabCtrl")).TabPages.Cast<TabPage>().Select(t => t.Text));
			Assert.Equal("S1-0001", ((TextBox)Get(form, "_serNumBox")).Text);
			Assert.Equal("RS-232", Get(form, "_curPort"));
			Assert.Equal(40, ((IncDecBox)Get(form, "_passingBox")).FieldValues[0]);
			Assert.Equal(30, ((IncDecBox)Get(form, "_virtualLengthBox")).FieldValues[0]);

			((TextBox)Get(form, "_descriptionBox")).Text = "North approach";
			((IncDecBox)Get(form, "_rs485DelayBox")).InputString = "0010";
			((IncDecBox)Get(form, "_passingBox")).InputString = "45";
			((IncDecBox)Get(form, "_WWDITimerBox")).InputString = "120";
			using (Operator op = new Operator())
				Call(form, "OKUndoCancelClick", OKUndoCancel.OKUndoCancelResult.OK);

			Assert.True(form.IsDisposed || !form.Visible);
			SS200SensorConfig flash = Flash();
			Assert.Equal("North approach", flash._description.Trim());
			Assert.Equal("0010", flash._rs485Delay);
			Assert.Equal(45, flash._trackerPassingSpeed);
			Assert.Equal(120, flash._WWDITimer);
			Assert.Equal(30, flash._virtualLength);
		}

		[Fact]
		public void SettingsUndoRestoresTheSensorsValuesAndCancelAsksOnlyAboutChanges()
		{
			Connect(c => { });
			SettingsJob job = new SettingsJob(ref _parent);
			SettingsForm form = StartSettings(job);
			TextBox location = (TextBox)Get(form, "_locationBox");
			using (Operator op = new Operator())
			{
				location.Text = "Main St";
				Call(form, "OKUndoCancelClick", OKUndoCancel.OKUndoCancelResult.Undo);
				Assert.Equal("", location.Text);
				Assert.False(form.ChangesMade);

				location.Text = "Main St";
				op.Yes = false;
				Call(form, "OKUndoCancelClick", OKUndoCancel.OKUndoCancelResult.Cancel);
				Assert.Equal(new[] { "Close without saving changes?" }, op.Messages);
				Assert.True(form.Visible);

				Call(form, "OKUndoCancelClick", OKUndoCancel.OKUndoCancelResult.Undo);
				Call(form, "OKUndoCancelClick", OKUndoCancel.OKUndoCancelResult.Cancel);
				Assert.Single(op.Messages);
				Assert.False(form.Visible);
			}
			Assert.Equal("", Flash()._location);
		}

		[Fact]
		public void SettingsThatCannotBeReadShowWhyAndTheJobDoesNotStart()
		{
			// A serial port that is not there: no sensor answers.
			WxCommPort.WxCommSettingsStruct settings = new WxCommPort.WxCommSettingsStruct(CommType.Serial);
			settings._portName = "COM99";
			Assert.Equal(0, QUATEVODriver.OpenPort(settings));
			using (Operator op = new Operator())
			{
				Assert.Equal(0, new SettingsJob(ref _parent).StartJob(Point.Empty));
				Assert.Equal(new[] { "Failed to retrieve current sensor settings!" }, op.Messages);
			}
		}

		/// <summary>
		/// Opens Sensor Configuration as the homepage does, presses button and gives the screen
		/// it opens; the test's end closes what is left.
		/// </summary>
		private T OpenConfig<T>(SensorConfigJob job, string button, string screen)
		{
			Assert.Equal(1, job.StartJob(Point.Empty));
			_menu = (SensorConfigForm)Get(job, "_sensorConfigForm");
			Call(_menu, button, null, EventArgs.Empty);
			return (T)Get(_menu, screen);
		}

		[Fact]
		public void InstallationDetailsAreWrittenWithAWarningAndSavedToFlashOnLeaving()
		{
			Connect(c => { });
			SensorConfigJob job = new SensorConfigJob(ref _parent);
			SensorPositionForm form = OpenConfig<SensorPositionForm>(job, "PositionBtnClick", "_positionForm");

			for (int i = 0; i < 4; i++)
				Click(form, 197, 78, 17, 17);		// stop bar up: 5 ft nearer each
			Click(form, 184, 160, 17, 17);			// sensor left: 1 ft
			Click(form, 188, 23, 36, 24);			// traffic the other way
			using (Operator op = new Operator())
			{
				Call(form, "OKUndoCancelClick", OKUndoCancel.OKUndoCancelResult.OK);
				Assert.Equal(new[] { "New sensor location may affect channel configuration." }, op.Messages);
				SN0_GetADAlgorithmParametersMsg sn0 = new SN0_GetADAlgorithmParametersMsg();
				Assert.True(sn0.Communicate());
				Assert.Equal(new[] { 80, 9, 2 }, new[] { sn0.StopbarRange, sn0.SensorOffset, sn0.TrafficDirection });
				Assert.Equal(100, Flash()._distanceToStopbar);

				job.QuitJob();
				Assert.Contains(op.Messages, m => m.StartsWith("The changes you have made"));
			}
			((Timer)Get(form, "_trafficTimer")).Dispose();	// its Dispose leaves it running
			SS200SensorConfig flash = Flash();
			Assert.Equal(new[] { 80, 9, 2 }, new[] { flash._distanceToStopbar, flash._sensorOffset, flash._trafficDirection });
		}

		[Fact]
		public void InstallationHeightOutOfRangeShowsTheLeastAndIsNoChange()
		{
			Connect(c => c._sensorHeight = 50);
			SensorPositionForm form = OpenConfig<SensorPositionForm>(new SensorConfigJob(ref _parent), "PositionBtnClick", "_positionForm");
			((Timer)Get(form, "_trafficTimer")).Dispose();
			Assert.Equal(17, ((IncDecBox)Get(form, "_heightBox")).FieldValues[0]);
			Assert.False(form.ChangesMade);
		}

		[Fact]
		public void AutomaticConfigurationPlaysPausesResumesAndStopsTheSensor()
		{
			Connect(c => { });
			AutoRadarCfgForm form = OpenConfig<AutoRadarCfgForm>(new SensorConfigJob(ref _parent), "AutoCfgBtnClick", "_autoCfgForm");
			// Settled as a person sees it: shown, read back by the form's data thread and by us (a
			// resume pressed before that read is taken back by it).
			Func<int, bool> mode = m => (int)Get(form, "_userMode") == m && (int)Get(form, "_newUserMode") == m && SensorMode() == m;
			Assert.True(Until(() => mode((int)S6_GetModeMsg.SensorMode.Idle)));
			Click(form, 136, 271, 23, 23);		// play
			Assert.True(Until(() => mode((int)S6_GetModeMsg.SensorMode.Calibrating_Phase1)));
			Click(form, 167, 271, 23, 23);		// pause
			Assert.True(Until(() => mode((int)S6_GetModeMsg.SensorMode.Pause)));
			Click(form, 136, 271, 23, 23);		// play again: resume
			Assert.True(Until(() => mode((int)S6_GetModeMsg.SensorMode.Calibrating_Phase1)));
			Assert.False(form.ChangesMade);
			Click(form, 198, 271, 23, 23);		// stop
			Assert.True(Until(() => mode((int)S6_GetModeMsg.SensorMode.Idle)));
			Assert.True(form.ChangesMade);
		}

		[Fact]
		public void AutomaticConfigurationDoesNotStartOnAnRfChannelBeyond23()
		{
			Connect(c => c._rfChannel = 24);
			AutoRadarCfgForm form = OpenConfig<AutoRadarCfgForm>(new SensorConfigJob(ref _parent), "AutoCfgBtnClick", "_autoCfgForm");
			using (Operator op = new Operator())
			{
				Click(form, 136, 271, 23, 23);
				Assert.True(Until(() => op.Messages.Count > 0));
				Assert.Equal(new[] { "Unable to restart auto configuration." }, op.Messages);
			}
			Assert.Equal((int)S6_GetModeMsg.SensorMode.Idle, SensorMode());
		}

		private static void Thresholds(BaseDlgBox popup, string mode, string value)
		{
			Call(popup, "SelectBtnClick", null, EventArgs.Empty);
			((CALDAVIOBaseRadioButton)Get(popup, "_plusminusRdo")).Checked = mode == "_plusminus";
			((CALDAVIOBaseRadioButton)Get(popup, "_valueRdo")).Checked = mode == "_value";
			((IncDecBox)Get(popup, mode + "Box")).InputString = value;
			Call(popup, "EnterBtnClick", null, EventArgs.Empty);
			Call(popup, "OkBtnClick", null, EventArgs.Empty);
		}

		[Fact]
		public void ManualAdjustmentWritesThePgaAndEveryThreshold()
		{
			Connect(c => { });
			ManualRadarCfgForm form = OpenConfig<ManualRadarCfgForm>(new SensorConfigJob(ref _parent), "ManualCfgBtnClick", "_manualCfgForm");
			using (Operator op = new Operator())
			{
				op.Popup = delegate (BaseDlgBox popup)
				{
					if (popup is PGAPopup)
					{
						((IncDecBox)Get(popup, "_pgaBox")).InputString = "5";
						Call(popup, "OkBtnClick", null, EventArgs.Empty);
					}
					else
						Thresholds(popup, "_value", "00150");
				};
				Call(form, "PGABtnClick", null, EventArgs.Empty);
				Call(form, "SensitivityBtnClick", null, EventArgs.Empty);
			}
			Assert.True(form.ChangesMade);
			S01_GetConfigSettingsMsg s01 = new S01_GetConfigSettingsMsg();
			SN1_GetADMotionThresholdsMsg sn1 = new SN1_GetADMotionThresholdsMsg();
			SN2_GetADMotionThresholdsMsg sn2 = new SN2_GetADMotionThresholdsMsg();
			Assert.True(s01.Communicate() && sn1.Communicate() && sn2.Communicate());
			Assert.Equal(5, s01.PGAControl);
			Assert.All(sn1.Thresholds1to60.Concat(sn2.Thresholds61to120), t => Assert.Equal(150, t));
		}

		[Fact]
		public void ManualThresholdsLoweredPastZeroStopAtZero()
		{
			Connect(c => { });
			ManualRadarCfgForm form = OpenConfig<ManualRadarCfgForm>(new SensorConfigJob(ref _parent), "ManualCfgBtnClick", "_manualCfgForm");
			using (Operator op = new Operator())
			{
				op.Popup = p => Thresholds(p, "_plusminus", "-65535");
				Call(form, "SensitivityBtnClick", null, EventArgs.Empty);
			}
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
			_menu = (SensorConfigForm)Get(job, "_sensorConfigForm");
			new SD_SetModeMsg { Mode = SD_SetModeMsg.SensorMode.Pause }.Communicate();
			using (Operator op = new Operator())
			{
				Click(_menu, 200, 267, 28, 28);
				Assert.Equal(8, Flash()._currentMode);

				op.Yes = false;
				Directory.Delete(_dir, true);
				Click(_menu, 200, 267, 28, 28);
				Assert.Equal("Failed to save changes to flash memory!", op.Messages.Last());
			}
		}
	}
}
