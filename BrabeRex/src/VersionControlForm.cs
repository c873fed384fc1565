/*
 * Compares the firmware a connected sensor reports with firmware files embedded in the assembly as
 * resources, shows the result, and uploads DSP and FPGA images when they differ.
 * CheckCompatibility fills two four-field arrays, one from the sensor and one from the resource
 * names, and sets the upload flags. The Install button leads to BeginInstall, which starts
 * FirmwareInstallThread and a 30 ms UI timer. The worker thread and the timer share _status and
 * _installProgress under _installMutex. TimerTick then moves the form through reset, baud-rate
 * recovery, an optional group-to-channel conversion and a final recheck, and PanelPaint turns each
 * status into label text, icons and button visibility.
 */
using System;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;

namespace BrabeRex
{
	#region Version Control Form
	/// <summary>
	/// Form that checks the sensor firmware against the embedded firmware and installs upgrades.
	/// </summary>
	public class VersionControlForm : LorvoRa.BaseForm
	{
		#region Enums
		/// <summary>
		/// Version Control Panel Compatibility options.
		/// </summary>
		public enum CompatibilityStatus
		{
			/// <summary>
			/// Versions do not match
			/// </summary>
			incompatible = 0,
			/// <summary>
			/// Versions do match
			/// </summary>
			compatible = 1,
			/// <summary>
			/// Upgrading the DSP
			/// </summary>
			upgradeDsp = 2,
			/// <summary>
			/// Upgrading the FPGA
			/// </summary>
			upgradeFpga = 3,
			/// <summary>
			/// Upgrading the FPAA
			/// </summary>
			upgradeFpaa = 4,
			/// <summary>
			/// Resetting the device
			/// </summary>
			reset = 5,
			/// <summary>
			/// Querying the sensor
			/// </summary>
			query = 6,
			/// <summary>
			/// DSP upgrade success state
			/// </summary>
			dspSuccess = 7,
			/// <summary>
			/// FPGA upgrade success state
			/// </summary>
			fpgaSuccess = 8,
			/// <summary>
			/// FPAA upgrade success state
			/// </summary>
			fpaaSucess = 9,
			/// <summary>
			/// Upgrade success state
			/// </summary>
			upgradeSuccess = 10,
			/// <summary>
			/// Upgrade failure
			/// </summary>
			failure = 11,
			/// <summary>
			/// DSP file read error
			/// </summary>
			dspFileError = 12,
			/// <summary>
			/// FPAA file read error
			/// </summary>
			fpaaFileError = 13,
			/// <summary>
			/// FPGA file read error
			/// </summary>
			fpgaFileError = 14,
			/// <summary>
			/// Channel conversion pending
			/// </summary>
			upgradeChannels = 15,
			/// <summary>
			/// Converting channels
			/// </summary>
			upgradingChannels = 16,
			/// <summary>
			/// Communication to the sensor was lost
			/// </summary>
			noCommunication = 17
		}
		#endregion

		#region Controls and components
		private System.Windows.Forms.Button _recheckBtn;
		private System.Windows.Forms.Button _detailsBtn;
		private System.Windows.Forms.Button _installBtn;
		private System.Windows.Forms.Button _cancelBtn, _closeBtn;
		private System.Windows.Forms.Panel _panel;
		private System.Windows.Forms.Label _messageLbl;
		private LorvoRa.ProgressCtrl _progressCtrl;
		#endregion

		#region Private vars
		/// <summary>
		/// Upload percentage. UploadProgressHandler writes it on the install thread and
		/// RefreshGraphics reads it on the UI thread, both while holding _installMutex;
		/// FirmwareInstallThread sets it back to 0 between phases.
		/// </summary>
		private int _installProgress;
		/// <summary>
		/// _status is what PanelPaint draws and what TimerTick acts on. _prevStatus is the last
		/// status RefreshGraphics saw, so a change causes one panel invalidation rather than one
		/// per tick.
		/// </summary>
		private CompatibilityStatus _status, _prevStatus;
		private System.Drawing.Icon _sensorPdaIcon, _redXIcon, _questionIcon, _uploadSwishIcon;
		/// <summary>
		/// The install thread is started by BeginInstall. TerminateInstall waits for it through the
		/// two flags below, not through Join.
		/// </summary>
		private Thread _firmwareInstallThread = null;
		private Mutex _installMutex = null;
		/// <summary>
		/// TerminateInstall sets _killInstallThread. The install thread reads it only after the DSP
		/// phase and again before the reset step. The thread sets _installThreadKilled as its last
		/// action under the mutex.
		/// </summary>
		private bool _killInstallThread, _installThreadKilled;
		/// <summary>
		/// CheckCompatibility sets these from the fields that differ. FirmwareInstallThread reads
		/// them to decide which phases run; if neither is set, the thread goes straight to the
		/// sensor reset.
		/// </summary>
		private bool _doDspUpload, _doFpgaUpload;
		private string[] _ssmceFieldsArr; // 0=mainVer, 1=DD.MM.YR, 2=FPGA_version, 3=DSP "S" or "P"
		private string[] _sensorFieldsArr; //0=mainVer, 1=DD.MM.YR, 2=FPGA_version, 3=DSP "S" or "P"
		private bool _showDetails;
		private System.Windows.Forms.Timer _resetTimer = null;
		/// <summary>
		/// Created on the first BeginInstall and reused afterwards. TimerTick switches its interval
		/// between 30 ms and 4000 ms.
		/// </summary>
		private System.Windows.Forms.Timer _timer = null;
		private System.Windows.Forms.Timer _autoUpgradeTimer = null;
		/// <summary>
		/// True when the sensor's firmware compares newer than the embedded one, so InstallBtnClick
		/// asks before what would be a downgrade.
		/// </summary>
		bool _ssmceVersionOlder;
		/// <summary>
		/// Manifest resource names chosen by QuerySSMCEVersion and opened by FirmwareInstallThread.
		/// CheckCompatibility does not clear them, so a match from an earlier check remains when a
		/// later query finds none.
		/// </summary>
		private string _dspFile, _fpgaFile;
		/// <summary>
		/// Set by the date comparison in CheckCompatibility. When set, the old group configuration
		/// is read before the upload and a channel conversion is offered after the reset.
		/// </summary>
		private bool _cazUpgradeCandidate;
		/// <summary>
		/// Channel configuration converted from the sensor's groups. FetchOldSensorConfig builds it
		/// only when both the group query and the parameter query succeed; otherwise it stays null.
		/// </summary>
		private QUATEVOProtocol.SS200SensorConfig _sensorConfig = null;
		private bool _convertConflict;
		/// <summary>
		/// Text the panel label shows during the conversion states. The Save* methods write it on
		/// the save thread.
		/// </summary>
		private string _saveStatus;
		private Thread _saveDataThread, _resetThread;
		/// <summary>
		/// Completion flags set by the worker threads. TimerTick and SaveToFlash poll them instead
		/// of joining the threads.
		/// </summary>
		private bool _saveDataThreadKilled, _saveToFlashFailed, _saveThreadKilled;
		private Thread _saveFlashThread;
		private bool _killResetThread;
		private bool _resetThreadKilled;
		/// <summary>
		/// Parameter response saved by GetEventCode and written back by SetEventCode. It is null
		/// when the query failed, and SetEventCode then does nothing.
		/// </summary>
		private QUATEVOProtocol.SN0_GetADAlgorithmParametersMsg _sn0Msg;
		/// <summary>
		/// Seconds since the reset began, counted by ResetTimerTick on the UI thread. ResetThread
		/// reads it to start the baud-rate search once it reaches 20.
		/// </summary>
		private int _resetCount;
		#endregion
		#region Constructor, Destructor

		/// <summary>
		/// Constructor
		/// </summary>
		public VersionControlForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip) : base(ref parent, pos, startIcon, taskbar, sip)
		{
			// The font and every bounds rectangle below go through MultiAdjust, so the coordinates
			// written here are the unadjusted layout that PanelPaint and OnPaint also use.
			Font smallBold = LorvoRa.BaseGlobals.MultiAdjust(
				new Font("Tahoma", 8, FontStyle.Bold), true, true);

			this.Text = QUATEVOLanguage.QUATEVOStrings.STR("Version Control");
			
			Assembly asm = Assembly.GetExecutingAssembly();

			// Form icon
			Stream s = asm.GetManifestResourceStream("BrabeRex.graphics.versionCtrl.ico");
			// Each icon is loaded from an embedded resource stream by its full manifest name, so
			// the names must match the project's namespace and folder.
			System.Drawing.Icon icon = new System.Drawing.Icon(s, 32, 32);
			this.Icon = icon;

			s = asm.GetManifestResourceStream("BrabeRex.graphics.versionCtrlT.ico");
			this.IconCE = new System.Drawing.Icon(s, 16, 16);

			// Ask the form to show/not show a title bar (only used on PC)
			this.ShowTitleBar = true;

			// Compatibility icon.
			s = asm.GetManifestResourceStream("BrabeRex.graphics.compatibility.ico");
			_sensorPdaIcon = new System.Drawing.Icon(s, 48, 48);

			// Upload Swish icon.
			s = asm.GetManifestResourceStream("BrabeRex.graphics.uploadSwish.ico");
			_uploadSwishIcon = new System.Drawing.Icon(s, 32, 32);

			// Red X icon.
			s = asm.GetManifestResourceStream("BrabeRex.graphics.redX.ico");
			_redXIcon = new System.Drawing.Icon(s, 32, 32);

			// Question mark icon.
			s = asm.GetManifestResourceStream("BrabeRex.graphics.question.ico");
			_questionIcon = new System.Drawing.Icon(s, 32, 32);

			this.MouseDown += new MouseEventHandler(FormMouseDown);

			// Set background color.
			this.BackColor = LorvoRa.SSMColors._FormBackground;

			// Containing panel
			_panel = new System.Windows.Forms.Panel();
			_panel.BackColor = Color.White;
			_panel.Enabled = true;
			_panel.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(11, 11, 212, 125), true, true, true);
			_panel.Visible = true;
			_panel.Paint += new PaintEventHandler(PanelPaint);

			// Message label.
			_messageLbl = new Label();
			_messageLbl.Enabled = true;
			_messageLbl.Font = smallBold;
			_messageLbl.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(64, 10, 140, 68), true, true, false);
			_messageLbl.Text = "";
			_messageLbl.TextAlign = ContentAlignment.TopCenter;
			_messageLbl.Visible = true;

			// Recheck and Install share the row at y=100. PanelPaint moves Recheck to the centre
			// when Install is hidden in the compatible state.
			_recheckBtn = new Button();
			_recheckBtn.Text = QUATEVOLanguage.QUATEVOStrings.STR("Recheck");
			_recheckBtn.Font = smallBold;
			_recheckBtn.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(6, 100, 62, 20), true, true, false);
			_recheckBtn.BackColor = Color.LightGray;
			_recheckBtn.Click += new EventHandler(RecheckBtnClick);

			_installBtn = new Button();
			_installBtn.Text = QUATEVOLanguage.QUATEVOStrings.STR("Install Upgrade");
			_installBtn.Font = smallBold;
			_installBtn.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(74, 100, 132, 20), true, true, false);
			_installBtn.BackColor = Color.LightGray;
			_installBtn.Click += new EventHandler(InstallBtnClick);

			_detailsBtn = new Button();
			_detailsBtn.Text = QUATEVOLanguage.QUATEVOStrings.STR("Details >>");
			_detailsBtn.Font = smallBold;
			_detailsBtn.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(147, 146, 78, 20), true, true, true);
			_detailsBtn.BackColor = Color.LightGray;
			_detailsBtn.Click += new EventHandler(DetailsBtnClick);

			// Cancel sits in the same row and stays hidden until an upload status makes PanelPaint
			// show it.
			_cancelBtn = new Button();
			_cancelBtn.Text = QUATEVOLanguage.QUATEVOStrings.STR("Cancel");
			_cancelBtn.Font = smallBold;
			_cancelBtn.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(70, 100, 70, 20), true, true, false);
			_cancelBtn.BackColor = Color.LightGray;
			_cancelBtn.Click += new EventHandler(CancelBtnClick);
			_cancelBtn.Visible = false;

			_closeBtn = new Button();
			_closeBtn.Text = QUATEVOLanguage.QUATEVOStrings.STR("Close");
			_closeBtn.Font = smallBold;
			_closeBtn.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(3, 276, 52, 17), true, true, true);
			_closeBtn.BackColor = Color.LightGray;
			_closeBtn.Click += new EventHandler(CloseBtnClick);

			// Progress bar
			_progressCtrl = new LorvoRa.ProgressCtrl();
			// The starting value only shows until RefreshGraphics sees the first status change,
			// which resets the percentage to 0.
			_progressCtrl.Percentage = 50;
			_progressCtrl.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(9, 142, 216, 30), true, true, true);
			_progressCtrl.Visible = false;

			// Add controls to main panel
			_panel.Controls.Add(_messageLbl);
			_panel.Controls.Add(_recheckBtn);
			_panel.Controls.Add(_installBtn);
			_panel.Controls.Add(_cancelBtn);

			// Add controls to the form
			this.Controls.Add(_panel);
			// The progress bar, Details and Close are children of the form, not of the panel. They
			// sit outside the panel area, yet PanelPaint still sets their visibility.
			this.Controls.Add(_progressCtrl);
			this.Controls.Add(_detailsBtn);
			this.Controls.Add(_closeBtn);

			// Add this to closing the form
			this.Closing += new CancelEventHandler(FormClosing);

			_showDetails = false;
			_ssmceFieldsArr = new string[4];
			_sensorFieldsArr = new string[4];
			_prevStatus = CompatibilityStatus.compatible;

			// CheckCompatibility talks to the sensor, so building the form blocks until those
			// messages return. It writes into the two arrays, so they must be allocated before
			// this call.
			_status = CheckCompatibility();
			// Both flags start true, meaning no install thread is running. A TerminateInstall call
			// at this point skips its wait loop.
			_killInstallThread = true;
			_installThreadKilled = true;
			_installProgress = 0;
			_installMutex = new Mutex();

			// This timer is used to initiate an Upgrade
			_autoUpgradeTimer = new System.Windows.Forms.Timer();
			// The timer keeps polling the shared AutoUpgrade value once a second for the whole
			// life of the form.
			_autoUpgradeTimer.Tick += new EventHandler(AutoUpgradeTimerTick);    // Every time timer ticks, AutoUpgradeTimerTick will be called
			_autoUpgradeTimer.Interval = 1000;              // Timer will tick not more than once per 1 second
			_autoUpgradeTimer.Enabled = true;               // Enable the timer
		}

		protected override void Dispose(bool disposing)
		{
			// Timers are stopped only on managed disposal. StopTimer accepts null because _timer
			// and _resetTimer are created later, or never.
			if(disposing)
			{
				StopTimer(_autoUpgradeTimer);
				StopTimer(_timer);
				StopTimer(_resetTimer);
			}
			base.Dispose(disposing);
		}

		private static void StopTimer(System.Windows.Forms.Timer timer)
		{
			if(timer != null)
			{
				timer.Enabled = false;
				timer.Dispose();
			}
		}
		#endregion
		#region Properties
		/// <summary>
		/// Current compatibility status.
		/// </summary>
		public CompatibilityStatus Status {get{return _status;}}
		#endregion
		#region Helpers
		/// <summary>
		/// Returns compatible only when the sensor answers and every compared field matches. As
		/// side effects it sets the upload flags, the downgrade flag and possibly the conversion
		/// candidate.
		/// </summary>
		private CompatibilityStatus CheckCompatibility()
		{
			CompatibilityStatus retValue = CompatibilityStatus.compatible;

			// Clears both arrays so that a failed sensor query leaves empty fields, not values
			// from an earlier check, for the details grid.
			for(int t=0; t<4; t++)
			{
				_sensorFieldsArr[t] = _ssmceFieldsArr[t] = "";
			}

			_ssmceVersionOlder = false;
			_doDspUpload = false;
			_doFpgaUpload = false;

			// If the sensor does not answer, the result is incompatible and the embedded fields
			// stay empty, since QuerySSMCEVersion needs the sensor's DSP type.
			if(FetchSensorVersion() == true)
			{
				// Query embedded firmware resources for the firmware file versions.
				QuerySSMCEVersion();

				// A build that carries no firmware file has no version to hold the sensor to.
				for(int i=0;
					i<4 && (_dspFile != null || _fpgaFile != null);
					i++)
				{
					// Any mismatch makes the sensor incompatible. Indices 0 and 1 request a DSP
					// upload and index 2 an FPGA upload; a mismatch at index 3 alone requests
					// neither.
					if(_sensorFieldsArr[i] != _ssmceFieldsArr[i])
					{
						retValue = CompatibilityStatus.incompatible;

						// index 0 = DSP main byte
						// index 1 = DSP date
						// index 2 = FGPA
						// index 3 = type of DSP, "S" or "P"
						switch(i)
						{
							case 0:
								_doDspUpload = true;
								break;

							case 1:
								_doDspUpload = true;
								break;

							case 2:
								_doFpgaUpload = true;
								break;
						}

						// This second switch only decides the direction of a mismatch, so
						// InstallBtnClick can warn about a downgrade.
						switch(i)
						{
							case 0:
								break;

							// Both date strings need two-digit numbers at offsets 0, 3 and 6;
							// otherwise Substring or int.Parse throws. Example: "05.12.07" parses
							// to MVer=5, Yr=12, Mo=7.
							case 1:
								// xx.yy.zz
								int ssmceMVer = int.Parse(_ssmceFieldsArr[i].Substring(0, 2));
								int ssmceYr = int.Parse(_ssmceFieldsArr[i].Substring(3, 2));
								int ssmceMo = int.Parse(_ssmceFieldsArr[i].Substring(6, 2));

								int sensorMVer = int.Parse(_sensorFieldsArr[i].Substring(0, 2));
								int sensorYr = int.Parse(_sensorFieldsArr[i].Substring(3, 2));
								int sensorMo = int.Parse(_sensorFieldsArr[i].Substring(6, 2));

								// Example: a sensor with Mo=6 is a conversion candidate. With Mo=7
								// it is a candidate only if MVer is below 10, so MVer=9 qualifies
								// and MVer=10 does not.
								if(sensorMo < 7 || (sensorMo == 7 && sensorMVer < 10))
								{
									_cazUpgradeCandidate = true;
								}

								// Compares Mo first, then MVer, then Yr. Example: sensor
								// "03.15.08" against embedded "03.10.08" has equal Mo (8) and
								// equal MVer (3), and Yr 15>10 marks the embedded version older.
								if(sensorMo > ssmceMo)
								{
									_ssmceVersionOlder = true;
									break;
								}

								if(sensorMo == ssmceMo)
								{
									if(sensorMVer > ssmceMVer)
									{
										_ssmceVersionOlder = true;
										break;
									}
									if(sensorMVer == ssmceMVer)
									{
										if(sensorYr > ssmceYr)
										{
											_ssmceVersionOlder = true;
										}
									}
								}

								break;

							case 2:
								// Both FPGA strings are compared with string.CompareTo. Example:
								// embedded "0009" against sensor "0012" compares below zero, so
								// the embedded version counts as older.
								if(_ssmceFieldsArr[i].CompareTo(_sensorFieldsArr[i]) < 0)
								{
									_ssmceVersionOlder = true;
								}
								break;
						}
					}
				}
			}
			else
			{
				retValue = CompatibilityStatus.incompatible;
			}

			// The old group configuration and the parameter message are read here, before any
			// upload starts. FetchOldSensorConfig clears the flag if its queries fail.
			if(_cazUpgradeCandidate == true)
			{
				FetchOldSensorConfig();
				GetEventCode();
			}

			return retValue;
		}

		/// <summary>
		/// Finds the embedded DSP and FPGA resources that suit the sensor's DSP type and takes
		/// their version fields from fixed character offsets in the resource names. If several
		/// names match, the last one in the list wins.
		/// </summary>
		private void QuerySSMCEVersion()
		{
			string dspVersion = "";
			string dspDate = "";
			string versionFPGA = "";
			string dspType = "";

			// Query embedded firmware resources for firmware version
			string[] manifestResources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
			for(int i=0; i<manifestResources.Length; i++)
			{
				// Look for DSP file with our DSP type.
				if(manifestResources[i].StartsWith("BrabeRex.SS200_Firmware.fw_v") == true &&
					manifestResources[i].EndsWith(_sensorFieldsArr[3] + ".hex") == true)
				{
					// A DSP resource matches only if its name ends with the sensor's type letter
					// followed by ".hex". dspType is then the character just before the final dot,
					// which is that same letter.
					_dspFile = manifestResources[i];
					string tmpStr = manifestResources[i].Substring(42, 9);
					// Builds an eight-character date from a nine-character slice: characters 4 to
					// 8, a dot, then characters 0 and 1. This gives the same dotted shape that the
					// parsing in CheckCompatibility expects.
					dspDate = tmpStr.Substring(4) + "." + tmpStr.Substring(0, 2);
					string mainVersion = manifestResources[i].Substring(37, 1);
					dspType = manifestResources[i].Substring(manifestResources[i].LastIndexOf(".") - 1, 1);
					if(dspType == _sensorFieldsArr[3])
					{
						dspVersion = mainVersion;
					}
				}
				if(manifestResources[i].StartsWith("BrabeRex.SS200_Firmware.fp_v") == true &&
					manifestResources[i].EndsWith(".hex") == true)
				{
					// For type "E" the name must contain ".E". For type "S" it must not. A sensor
					// of any other type never gets an FPGA file from this method.
					if((_sensorFieldsArr[3] == "E" && manifestResources[i].Contains("." + _sensorFieldsArr[3])) ||
						(_sensorFieldsArr[3] == "S" && !manifestResources[i].Contains(".E")))
					{
						// FPGA file matching the DSP type.
						_fpgaFile = manifestResources[i];
						// Pads the two-character slice to four characters. Example: "12" becomes
						// "000012", and the last four characters are "0012".
						string str = "0000" + manifestResources[i].Substring(39, 2);
						str = str.Substring(str.Length - 4);
						// The version is kept only when its third character equals the third
						// character of the sensor's FPGA field. This needs the sensor field to be
						// at least three characters long.
						if(str.Substring(2, 1) == _sensorFieldsArr[2].Substring(2, 1)) 
						{
							versionFPGA = str;
						}
					}
				}
			}

			// Build array to hold version and data fields.
			_ssmceFieldsArr[0] = dspVersion;	// DSP main byte version.
			// A field left empty because no resource matched compares unequal to any non-empty
			// sensor field, which makes the result incompatible.
			_ssmceFieldsArr[1] = dspDate;		// DSP date.
			_ssmceFieldsArr[2] = versionFPGA;	// FPGA version. 4 bytes.
			_ssmceFieldsArr[3] = dspType;		// DSP type, "P" or "S".
		}

		/// <summary>
		/// Rebuilds the sensor's group and zone configuration as channel configuration. Each
		/// enabled group becomes a channel: its first four enabled zones go to Alert1 and the rest
		/// go to Alert2. If either query fails, the conversion candidate is cleared.
		/// </summary>
		private void FetchOldSensorConfig()
		{
			QUATEVOProtocol.SN5_GetGroupDefinitionMsg s5 = new QUATEVOProtocol.SN5_GetGroupDefinitionMsg();
			s5.RequestPacket.Retries = 2;
			if(s5.Communicate() == true)
			{
				// Decode payload
				int[] def = s5.GroupDefinition;
				int[] log = s5.GroupLogic;
				int[] min = s5.GroupMinSpeed;
				int[] max = s5.GroupMaxSpeed;
				int[] mineta = s5.GroupMinETA;
				int[] maxeta = s5.GroupMaxETA;

				// Build old sensor groups
				QUATEVOProtocol.Group[] _groups = new QUATEVOProtocol.Group[def.Length];
				// One group is built per entry of the definition array. The parallel arrays
				// (logic, speed, ETA) are assumed to be at least as long.
				for(int i=0; i<_groups.Length; i++)
				{
					_groups[i] = new QUATEVOProtocol.Group();
					_groups[i].SetZones(def[i]);
					_groups[i].SetLogic(log[i]);
					_groups[i].SetMinSpeed(min[i]);
					_groups[i].SetMaxSpeed(max[i]);
					_groups[i].SetMinETA(mineta[i]);
					_groups[i].SetMaxETA(maxeta[i]);
				}

				// We need the zone definition which is in the Event Config Message
				QUATEVOProtocol.SN0_GetADAlgorithmParametersMsg s0 = new QUATEVOProtocol.SN0_GetADAlgorithmParametersMsg();
				s0.RequestPacket.Retries = 2;
				if(s0.Communicate() == true)
				{
					_sensorConfig = new QUATEVOProtocol.SS200SensorConfig();
					// Decode payload
					int[] bins = s0.ZoneStartStopBins;
					// Channels and groups share the same index, so there must be at least as many
					// groups as the config has channels.
					for(int i=0; i<_sensorConfig._channels.Length; i++)
					{
						// Look for groups that are enabled and convert into channel.
						if(_groups[i]._enabled == true)
						{
							_sensorConfig._channels[i].Enabled = true;
							_sensorConfig._channels[i].Alert1.Enabled = true;
							_sensorConfig._channels[i].Alert1.Logic = (QUATEVOProtocol.SS200SensorConfig.OutputLogic)(_groups[i]._logic);
							_sensorConfig._channels[i].Name = "Group " + (i+1);

							// Alert2 is used only when the group has more than four zones. An
							// EXCLUSIVE logic on it sets a flag that TimerTick reports as a
							// conflict before saving.
							if(_groups[i]._enabledZones > 4)
							{
								_sensorConfig._channels[i].Alert2.Enabled = true;
								_sensorConfig._channels[i].Alert2.Logic = (QUATEVOProtocol.SS200SensorConfig.OutputLogic)(_groups[i]._logic);
								if(_sensorConfig._channels[i].Alert2.Logic == QUATEVOProtocol.SS200SensorConfig.OutputLogic.EXCLUSIVE)
								{
									_convertConflict = true;
								}
							}
							int zoneCnt = 0;
							int enabledCount = 0;
							for(int j=0; j<_groups[i]._zones.Length; j++)
							{
								bool fixRanges = false;
								if(_groups[i]._zones[j] == true)
								{
									// Each zone has two bins, near and far. For zone j they are
									// bins[2j] and bins[2j+1].
									int nearRange = bins[j*2];
									int farRange = bins[j*2+1];
									// Example: near=far=0 is outside 10..100, so it becomes
									// 20..100 with default speed and ETA. far++ then gives 101,
									// which is clamped back to 100, so the zone ends as 20..100.
									if(farRange == nearRange)
									{
										if(nearRange < 10 || nearRange > 100)
										{
											if(farRange < 10 || farRange > 100)
											{
												// WORKAROUND: near and far = 0. Sensor graphics will not even show the zone.
												// This seems to be a bug in the sensor firmware.
												nearRange = 20;
												farRange = 100;
												_groups[i]._minSpeed = 35;
												_groups[i]._maxSpeed = 100;
												_groups[i]._minETA = 25;
												_groups[i]._maxETA = 55;
												fixRanges = true;
											}
										}
										// Equal ends are made one bin apart. Example: near=far=50
										// becomes 50..51.
										farRange++;
									}

									// Example: near=far=100 stays, since 100 is within 10..100.
									// far++ gives 101, which is clamped to 100 and equals near
									// again, so near becomes 99.
									if(farRange > 100)
									{
										// WORKAROUND: near and far can never be more than 100.
										farRange = 100;
										if(farRange == nearRange)
										{
											// Prevent both near and far from being 100.
											nearRange--;
										}
									}

									// The first four enabled zones fill Alert1 slots 0 to 3. Zones
									// that got the default ranges keep speed and ETA filtering
									// switched off.
									if(enabledCount < 4)
									{
										_sensorConfig._channels[i].Alert1.Zones[zoneCnt].Enabled = true;
										_sensorConfig._channels[i].Alert1.Zones[zoneCnt].NearRange = nearRange;
										_sensorConfig._channels[i].Alert1.Zones[zoneCnt].FarRange = farRange;
										if(fixRanges == false)
										{
											_sensorConfig._channels[i].Alert1.Zones[zoneCnt].SpeedEnabled = true;
										}
										_sensorConfig._channels[i].Alert1.Zones[zoneCnt].MinSpeed = _groups[i]._minSpeed;
										_sensorConfig._channels[i].Alert1.Zones[zoneCnt].MaxSpeed = _groups[i]._maxSpeed;
										// ETA filtering is switched on only when the group's raw
										// maximum ETA value is below 256.
										if(maxeta[i] < 256 && fixRanges == false)
										{
											_sensorConfig._channels[i].Alert1.Zones[zoneCnt].ETAEnabled = true;
										}
										// Raw ETA values are divided by ten. Example: _minETA 25
										// becomes 2.5.
										_sensorConfig._channels[i].Alert1.Zones[zoneCnt].MinETA = _groups[i]._minETA/10F;
										_sensorConfig._channels[i].Alert1.Zones[zoneCnt].MaxETA = _groups[i]._maxETA/10F;
										_sensorConfig._channels[i].Alert1.Zones[zoneCnt].DDHeadway = 2;
										_sensorConfig._channels[i].Alert1.Zones[zoneCnt].DDCapacity = 80;
										_sensorConfig._channels[i].Alert1.Zones[zoneCnt].DDScaleFactor = 2;
									}
									else
									{
										// The counter returns to slot 0 for Alert2. The fifth
										// enabled zone fills Alert2 slot 0, the sixth slot 1, and
										// so on.
										if(zoneCnt >= 4)
										{
											zoneCnt = 0;
										}
										_sensorConfig._channels[i].Alert2.Zones[zoneCnt].Enabled = true;
										_sensorConfig._channels[i].Alert2.Zones[zoneCnt].NearRange = nearRange;
										_sensorConfig._channels[i].Alert2.Zones[zoneCnt].FarRange = farRange;
										_sensorConfig._channels[i].Alert2.Zones[zoneCnt].SpeedEnabled = true;
										_sensorConfig._channels[i].Alert2.Zones[zoneCnt].MinSpeed = _groups[i]._minSpeed;
										_sensorConfig._channels[i].Alert2.Zones[zoneCnt].MaxSpeed = _groups[i]._maxSpeed;
										if(maxeta[i] < 256)
										{
											_sensorConfig._channels[i].Alert2.Zones[zoneCnt].ETAEnabled = true;
										}
										_sensorConfig._channels[i].Alert2.Zones[zoneCnt].MinETA = _groups[i]._minETA/10F;
										_sensorConfig._channels[i].Alert2.Zones[zoneCnt].MaxETA = _groups[i]._maxETA/10F;
									}
									zoneCnt++;
									enabledCount++;
								}
							}
						}
					}
				}
				else
				{
					// Without the parameter reply there are no ranges to convert, so no conversion
					// is offered after the reset.
					_cazUpgradeCandidate = false;
				}
			}
			else
			{
				_cazUpgradeCandidate = false;
			}

		}

		private void GetEventCode()
		{
			// One attempt with a single retry. The saved response keeps the full payload, so
			// SetEventCode can send it back with only one field changed.
			Cursor.Current = Cursors.WaitCursor;

			_sn0Msg = new QUATEVOProtocol.SN0_GetADAlgorithmParametersMsg();
			_sn0Msg.RequestPacket.Retries = 1;
			if(_sn0Msg.Communicate() == false)
			{
				_sn0Msg = null;
			}

			Cursor.Current = Cursors.Default;
		}

		private void SetEventCode()
		{
			// If GetEventCode failed, nothing is sent.
			if(_sn0Msg == null)
			{
				return;
			}
			Cursor.Current = Cursors.WaitCursor;

			// Copies the saved payload and overrides only EventCode. The reply is not checked, and
			// TimerTick calls this on every tick it spends in upgradeSuccess.
			QUATEVOProtocol.SM0_SetADAlgorithmParametersMsg msg = new QUATEVOProtocol.SM0_SetADAlgorithmParametersMsg(_sn0Msg.ResponsePacket.Payload);
			msg.EventCode = 10343;
			msg.RequestPacket.Retries = 1;
			msg.Communicate();

			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Reads the sensor's version fields into _sensorFieldsArr, with the date as
		/// month.day.year. It also publishes the first three fields joined by commas in the
		/// driver's global firmware string. Returns false, and changes nothing, when the sensor
		/// does not answer.
		/// </summary>
		private bool FetchSensorVersion()
		{
			bool retValue = false;
			QUATEVOProtocol.SA_ConfigReservedMsg msg = new QUATEVOProtocol.SA_ConfigReservedMsg();
			if(msg.Communicate() == true)
			{
				_sensorFieldsArr[0] = msg.DSPMainVer;
				_sensorFieldsArr[1] = msg.DSPMonth + "." + msg.DSPDay + "." + msg.DSPYear;
				_sensorFieldsArr[2] = msg.FPGAVersion;
				_sensorFieldsArr[3] = msg.DSPType;
				QUATEVOProtocol.QUATEVODriver._firmwareVersion = _sensorFieldsArr[0] + "," + _sensorFieldsArr[1] + "," + _sensorFieldsArr[2];
				retValue = true;
			}

			return retValue;
		}
		#endregion
		#region Event Handling

		/// <summary>
		/// Paints the form and the version details through the off-screen bitmap.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Everything is drawn into the off-screen bitmap and copied to the screen once at the
			// end. The bitmap must already exist; OnPaintBackground creates it.
			Graphics ssmGfx = Graphics.FromImage(_bitmap);
			PaintEventArgs ssmE = new PaintEventArgs(ssmGfx, e.ClipRectangle);
			ssmGfx.Clear(this.BackColor);
			base.OnPaintBackground(ssmE);
			base.OnPaint(ssmE);

			Font smallBold = new Font("Tahoma", 8, FontStyle.Bold);

			// Clear Panel
			LorvoRa.BaseGlobals.FillRectangle(ssmGfx, Color.FromArgb(192,192,192), 9, 9, 216, 129, true);
			// Fills the grey frame behind the panel. Update lets the panel repaint itself before
			// the rest is drawn.
			_panel.Update();

			if(_progressCtrl.Visible == true)
			{
				// Show progress value in percent.
				LorvoRa.BaseGlobals.DrawString(ssmGfx, _progressCtrl.Percentage.ToString() + "%", smallBold, Color.White, 108, 160, true);
			}

			// The details grid has three rows, Version, Date and FPGA, at y=190, 206 and 222 (16
			// apart). The SSM column is at x=81 and the Sensor column at x=153; the DSP type field
			// is not shown.
			if(_showDetails == true)
			{
				Color lightGrey = Color.FromArgb(211, 211, 211);

				LorvoRa.BaseGlobals.FillRectangle(ssmGfx, lightGrey, 11, 190, 69, 15, true);
				LorvoRa.BaseGlobals.FillRectangle(ssmGfx, lightGrey, 11, 206, 69, 15, true);
				LorvoRa.BaseGlobals.FillRectangle(ssmGfx, lightGrey, 11, 222, 69, 15, true);
				LorvoRa.BaseGlobals.FillRectangle(ssmGfx, lightGrey, 81, 174, 71, 15, true);
				LorvoRa.BaseGlobals.FillRectangle(ssmGfx, lightGrey, 153, 174, 71, 15, true);

				LorvoRa.BaseGlobals.DrawString(ssmGfx, QUATEVOLanguage.QUATEVOStrings.STR("Version"), smallBold, Color.Black, 22, 191, true);
				LorvoRa.BaseGlobals.DrawString(ssmGfx, QUATEVOLanguage.QUATEVOStrings.STR("Date"), smallBold, Color.Black, 30, 207, true);
				LorvoRa.BaseGlobals.DrawString(ssmGfx, QUATEVOLanguage.QUATEVOStrings.STR("FPGA"), smallBold, Color.Black, 30, 223, true);
				LorvoRa.BaseGlobals.DrawString(ssmGfx, QUATEVOLanguage.QUATEVOStrings.STR("SSM"), smallBold, Color.Black, 96, 175, true);
				LorvoRa.BaseGlobals.DrawString(ssmGfx, QUATEVOLanguage.QUATEVOStrings.STR("Sensor"), smallBold, Color.Black, 168, 175, true);

				for(int fieldsCnt=0; fieldsCnt<3; fieldsCnt++)
				{
					Color foreColor = Color.Black;
					Color backColor = Color.White;
					string ssmStr = _ssmceFieldsArr[fieldsCnt];
					string sensorStr = _sensorFieldsArr[fieldsCnt];

					// Differing fields are drawn white on red. Two fields that are both empty
					// after a failed query count as matching.
					if(ssmStr != sensorStr)
					{
						foreColor = Color.White;
						backColor = Color.Red;
					}
					LorvoRa.BaseGlobals.FillRectangle(ssmGfx, backColor, 81, 190+(fieldsCnt*16), 71, 15, true);
					LorvoRa.BaseGlobals.FillRectangle(ssmGfx, backColor, 153, 190+(fieldsCnt*16), 71, 15, true);

					LorvoRa.BaseGlobals.DrawString(ssmGfx, ssmStr, smallBold, foreColor, 87, 190+(fieldsCnt*16), true);
					LorvoRa.BaseGlobals.DrawString(ssmGfx, sensorStr, smallBold, foreColor, 159, 190+(fieldsCnt*16), true);

				}
			}

			e.Graphics.DrawImage(_bitmap, 0, 0);
			ssmGfx.Dispose();
		}

		/// <summary>
		/// Double buffering the PaintBackground event.  For more information
		/// on double buffering, see 
		/// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dnwxp/html/cxdoublebuff.asp
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// The bitmap is created once, at the form's size when it first paints.
			if(_bitmap == null)
			{
				_bitmap = new Bitmap(this.Width, this.Height);
			}
			Graphics ssmGfx = Graphics.FromImage(_bitmap);
			PaintEventArgs ssmE = new PaintEventArgs(ssmGfx, e.ClipRectangle);
			base.OnPaintBackground(ssmE);
			ssmGfx.Dispose();
		}

		/// <summary>
		/// Sets button and label state as a side effect of painting. A new status therefore shows
		/// only after the panel is invalidated, which RefreshGraphics does when the status changes.
		/// </summary>
		private void PanelPaint(Object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Sensor PDA icon.
			LorvoRa.BaseGlobals.DrawIcon(e.Graphics, _sensorPdaIcon, 5, 10, false);

			CompatibilityStatus statusToDraw = _status;

			// This allows us to re-use the incompatible control for
			// the DSP upgrade.
			if(_status == CompatibilityStatus.dspFileError)
			{
				statusToDraw = CompatibilityStatus.upgradeDsp;
			}
			// This allows us to re-use the incompatible control for
			// the FPGA upgrade.
			if(_status == CompatibilityStatus.fpgaFileError)
			{
				statusToDraw = CompatibilityStatus.upgradeFpga;
			}
			// This allows us to re-use the incompatible control for
			// the FPAA upgrade.
			if(_status == CompatibilityStatus.fpaaFileError)
			{
				statusToDraw = CompatibilityStatus.upgradeFpaa;
			}
			// Status.
			switch(statusToDraw)
			{
				// The incompatible state offers Install and Recheck. Layout and enabled state are
				// restored here, since query and the success states disable controls.
				case CompatibilityStatus.incompatible:
					_messageLbl.Text = QUATEVOLanguage.QUATEVOStrings.STR("The sensor’s embedded software may not be compatible with this version of SmartSensor Manager Advance");
					LorvoRa.BaseGlobals.DrawString(e.Graphics, QUATEVOLanguage.QUATEVOStrings.STR("(Please back up sensor before upgrading.)"), 
						this.Font, Color.Black, 6, 81, false);
					LorvoRa.BaseGlobals.DrawIcon(e.Graphics, _redXIcon, 15, 20, false);
					_installBtn.Visible = true;
					_recheckBtn.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(6, 100, 62, 20), true, true, false);
					_recheckBtn.Visible = true;
					_cancelBtn.Visible = false;
					_closeBtn.Visible = true;
					_detailsBtn.Visible = true;
					_progressCtrl.Visible = false;

					_installBtn.Enabled = true;
					_recheckBtn.Enabled = true;
					_detailsBtn.Enabled = true;
					_closeBtn.Enabled = true;

					break;

				// Recheck moves to x=70, taking the centre of the row while Install is hidden.
				case CompatibilityStatus.compatible:
					_messageLbl.Text = QUATEVOLanguage.QUATEVOStrings.STR("The sensor's embedded software is compatible with this version of SmartSensor Manager.");
					_installBtn.Visible = false;
					_recheckBtn.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(70, 100, 62, 20), true, true, false);
					_recheckBtn.Visible = true;
					_cancelBtn.Visible = false;
					_closeBtn.Visible = true;
					_detailsBtn.Visible = true;
					_progressCtrl.Visible = false;

					_installBtn.Enabled = true;
					_recheckBtn.Enabled = true;
					_detailsBtn.Enabled = true;
					_closeBtn.Enabled = true;

					break;

                case CompatibilityStatus.upgradeDsp:
					_messageLbl.Text = QUATEVOLanguage.QUATEVOStrings.STR("\n\nInstalling digital and algorithm software...");
					LorvoRa.BaseGlobals.DrawIcon(e.Graphics, _uploadSwishIcon, 12, 22, false);
					_installBtn.Visible = false;
					_recheckBtn.Visible = false;
					_cancelBtn.Visible = true;
					_closeBtn.Visible = false;
					_detailsBtn.Visible = false;
					_progressCtrl.Visible = true;
					break;

				case CompatibilityStatus.upgradeFpga:
					_messageLbl.Text = QUATEVOLanguage.QUATEVOStrings.STR("\n\nInstalling FPGA software...");
					LorvoRa.BaseGlobals.DrawIcon(e.Graphics, _uploadSwishIcon, 12, 22, false);
					_installBtn.Visible = false;
					_recheckBtn.Visible = false;
					_cancelBtn.Visible = true;
					_closeBtn.Visible = false;
					_detailsBtn.Visible = false;
					_progressCtrl.Visible = true;
					break;

				case CompatibilityStatus.upgradeFpaa:
					_messageLbl.Text = QUATEVOLanguage.QUATEVOStrings.STR("\n\nInstalling FPAA software...");
					LorvoRa.BaseGlobals.DrawIcon(e.Graphics, _uploadSwishIcon, 12, 22, false);
					_installBtn.Visible = false;
					_recheckBtn.Visible = false;
					_cancelBtn.Visible = true;
					_closeBtn.Visible = false;
					_detailsBtn.Visible = false;
					_progressCtrl.Visible = true;
					break;

				case CompatibilityStatus.reset:
					_messageLbl.Text = QUATEVOLanguage.QUATEVOStrings.STR("\n\nResetting sensor...");
					_installBtn.Visible = false;
					_recheckBtn.Visible = false;
					_cancelBtn.Visible = false;
					_closeBtn.Visible = false;
					_detailsBtn.Visible = false;
					_progressCtrl.Visible = false;
					break;

				case CompatibilityStatus.noCommunication:
					_messageLbl.Text = QUATEVOLanguage.QUATEVOStrings.STR("Communication to the sensor was lost.\r\nClose connection and then re-connect.");
					_installBtn.Visible = false;
					_recheckBtn.Visible = false;
					_cancelBtn.Visible = false;
					_closeBtn.Visible = true;
					_detailsBtn.Visible = false;
					_progressCtrl.Visible = false;
					break;

				// Query, fpgaSuccess and upgradeSuccess change only the enabled state. Visibility
				// is left as the previous status set it.
				case CompatibilityStatus.query:
					_messageLbl.Text = QUATEVOLanguage.QUATEVOStrings.STR("\n\nQuerying sensor version information...");
					LorvoRa.BaseGlobals.DrawIcon(e.Graphics, _questionIcon, 15, 20, false);
					_cancelBtn.Visible = false;
					_progressCtrl.Visible = false;

					_installBtn.Enabled = false;
					_recheckBtn.Enabled = false;
					_detailsBtn.Enabled = false;
					_closeBtn.Enabled = false;

					break;

				case CompatibilityStatus.dspSuccess:
					_messageLbl.Text = QUATEVOLanguage.QUATEVOStrings.STR("\n\nDigital and algorithm software installed!");
					_installBtn.Visible = false;
					_recheckBtn.Visible = false;
					_cancelBtn.Visible = false;
					_closeBtn.Visible = false;
					_detailsBtn.Visible = false;
					_progressCtrl.Visible = false;
					break;

				case CompatibilityStatus.fpgaSuccess:
					_messageLbl.Text = QUATEVOLanguage.QUATEVOStrings.STR("\n\nFPGA software installed!");
					_cancelBtn.Visible = false;
					_progressCtrl.Visible = false;

					_installBtn.Enabled = false;
					_recheckBtn.Enabled = false;
					_detailsBtn.Enabled = false;
					_closeBtn.Enabled = false;

					break;

				case CompatibilityStatus.upgradeSuccess:
					_messageLbl.Text = QUATEVOLanguage.QUATEVOStrings.STR("\n\nUpgrade completed successfully...");
					_cancelBtn.Visible = false;
					_progressCtrl.Visible = false;

					_installBtn.Enabled = false;
					_recheckBtn.Enabled = false;
					_detailsBtn.Enabled = false;
					_closeBtn.Enabled = true;

					break;

				// Both conversion states show whatever _saveStatus holds at paint time.
				case CompatibilityStatus.upgradeChannels:
				case CompatibilityStatus.upgradingChannels:
					_messageLbl.Text = _saveStatus;
					_installBtn.Visible = false;
					_recheckBtn.Visible = false;
					_cancelBtn.Visible = false;
					_closeBtn.Visible = false;
					_detailsBtn.Visible = false;
					_progressCtrl.Visible = false;
					break;
			}

			// Invalidates the area where OnPaint draws the percentage, so old text disappears once
			// the bar is hidden.
			if(_progressCtrl.Visible == false)
			{
				// Clear the percentage value in the progress control/
				this.Invalidate(LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(108, 160, 40, 16), true, true, true));
			}
		}


		private void FormMouseDown(object sender, MouseEventArgs e)
		{
		}

		private void CancelBtnClick(object sender, EventArgs e)
		{
			// Close runs FormClosing synchronously, so the CancelUpload flag checked below already
			// reflects the user's answer.
			this.Close();
			// The FormClosing confirmation sets CancelUpload on Yes; on No the upload goes on.
			if(QUATEVOProtocol.QUATEVODriver.CancelUpload)
				_timer.Enabled = false;
		}


		private void FormClosing(Object sender, System.ComponentModel.CancelEventArgs e)
		{
			// During an upload or channel conversion, closing needs confirmation. Yes marks the
			// driver upload as cancelled and waits for the install thread before the close goes
			// ahead.
			if(_status == CompatibilityStatus.upgradeDsp || _status == CompatibilityStatus.upgradeFpga || _status == CompatibilityStatus.upgradeFpaa || _status == CompatibilityStatus.upgradingChannels)
			{
				LorvoRa.MessageDlg dlg = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Do you really want to cancel upgrade?"), LorvoRa.MessageDlg.MessageType.Query, true, this.ActualBounds);
				dlg.Icon = this.IconCE;
				dlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Cancel?");
				if(dlg.ShowDialog() == DialogResult.Yes)
				{
					this.Update();
					Cursor.Current = Cursors.WaitCursor;
					// The flag is set before the wait. FirmwareInstallThread clears it again when
					// an install starts.
					QUATEVOProtocol.QUATEVODriver.CancelUpload = true;
					TerminateInstall();
					Cursor.Current = Cursors.Default;
					return;
				}
				else
				{
					e.Cancel = true;
				}
			}
			// Reset and query cannot be interrupted: the form refuses to close in these states
			// even after a confirmed cancel.
			if(_status == CompatibilityStatus.reset || _status == CompatibilityStatus.query)
			{
				e.Cancel = true;
			}
		}

		private void CloseBtnClick(object sender, EventArgs e)
		{
			this.Close();
		}


		private void InstallBtnClick(object sender, EventArgs e)
		{
			// The button text is compared with the localized string to tell whether details are
			// open; the details grid is hidden before installing.
			if(_detailsBtn.Text == QUATEVOLanguage.QUATEVOStrings.STR("<< Hide"))
			{
				// Go ahead and hide the details if open
				DetailsBtnClick(null, null);
			}

			// Hack for CAZ upgrader
			if(_ssmceVersionOlder == true)
			{
				// Shown only when CheckCompatibility found the embedded firmware older. The
				// install starts only if the dialog's Result is true.
				LorvoRa.MessageDlg dlg = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("You are about to downgrade to an older version of sensor firmware. Continue with downgrade?"),
					LorvoRa.MessageDlg.MessageType.Warning, true, this.ActualBounds, 0, 160, 150);
				dlg.Icon = this.IconCE;
				dlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Continue?");
				dlg.ShowDialog();
				this.Invalidate(dlg.Bounds);
				Update();
				if(dlg.Result == true)
				{
					BeginInstall();
				}
			}
			else
			{
				BeginInstall();
			}
		}

		/// <summary>
		/// Checks that the firmware family matches the sensor's serial number, then starts the
		/// install thread and the 30 ms polling timer. A failed serial query counts as a mismatch.
		/// </summary>
		private void BeginInstall()
		{
			// Make sure the firmware type matches the sensor's serial number.
			QUATEVOProtocol.S0_GetConfigSettingsMsg msg0 = new QUATEVOProtocol.S0_GetConfigSettingsMsg();
			msg0.RequestPacket.Retries = 2;
			bool upgradeWasValid = false;
			if(msg0.Communicate() == true)
			{
				// Reads the seventh character of the serial number, so it must be at least seven
				// characters long. Example: type "E" with 'E' there is valid; type "S" with 'E'
				// there is refused.
				if(_sensorFieldsArr[3] == "E" && msg0.SerialNumber[6] == 'E')
				{
					upgradeWasValid = true;
				}
				else if(_sensorFieldsArr[3] != "E" && msg0.SerialNumber[6] != 'E')
				{
					upgradeWasValid = true;
				}
			}
			if(upgradeWasValid == false)
			{
				LorvoRa.MessageDlg dlg = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Upgrade Failed!"), LorvoRa.MessageDlg.MessageType.Error, true, this.ActualBounds);
				dlg.Icon = this.IconCE;
				dlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Error...");
				dlg.ShowDialog();
				return;
			}
			else
			{
				_installProgress = 0;
				_detailsBtn.Text = QUATEVOLanguage.QUATEVOStrings.STR("Details >>");
				_showDetails = false;
				// The status is set before the thread starts, so RefreshGraphics shows the upload
				// layout straight away.
				_status = CompatibilityStatus.upgradeDsp;
				RefreshGraphics();
				_firmwareInstallThread = new Thread(new ThreadStart(FirmwareInstallThread));
				// The flags are cleared before Start, so the thread does not see a kill request
				// left over from an earlier cancel.
				_killInstallThread = false;
				_installThreadKilled = false;
				_firmwareInstallThread.Start();

				if(_timer == null)
				{
					_timer = new System.Windows.Forms.Timer();
					// The handler is attached only on creation. Each later install just resets the
					// interval and enables the timer.
					_timer.Tick += new EventHandler(TimerTick);    // Every time timer ticks, TimerTick will be called
				}
				_timer.Interval = 30;              // Timer will tick every 0.03 seconds
				_timer.Enabled = true;               // Enable the timer
			}
		}

		/// <summary>
		/// Blocks the UI thread, taking and releasing the mutex in a loop, until the install thread
		/// sets _installThreadKilled. The first pass raises the kill flag; after the wait both
		/// flags return to false.
		/// </summary>
		private void TerminateInstall()
		{
			while(_installThreadKilled == false)
			{
				_installMutex.WaitOne();
				if(_killInstallThread == false)
				{
					_killInstallThread = true;
				}
				else if(_installThreadKilled == true)
				{
					_installMutex.ReleaseMutex();
					break;
				}
				_installMutex.ReleaseMutex();
			}
	
			_killInstallThread = false;
			_installThreadKilled = false;
		}

		/// <summary>
		/// Polls the shared state every 30 ms (4000 ms after success) and acts on it. The status is
		/// copied under the mutex, while later assignments go directly to _status for the next
		/// tick.
		/// </summary>
		private void TimerTick(Object sender, System.EventArgs e)
		{
			// The timer is disabled first, so modal dialogs and long calls in this handler cannot
			// trigger another tick. It is enabled again at the end only if doTimer stays true.
			_timer.Enabled = false;
			bool doTimer = true;

			_installMutex.WaitOne();
			CompatibilityStatus status = _status;
			_installMutex.ReleaseMutex();
			// Query is reached four seconds after success. Recheck runs and the timer stays off
			// until the next install.
			if(status == CompatibilityStatus.query)
			{
				RecheckBtnClick(null, null);
				_timer.Enabled = false;
				doTimer = false;
			}
			// The first tick in the reset state starts a one-second counter and ResetThread. Later
			// ticks wait for the thread's done flag.
			if(status == CompatibilityStatus.reset)
			{
				// Start a timer that counts to 20 and then figures out what the probable baudrate is
				// based on the shennagins below.
				if(_resetTimer == null)
				{
					_resetTimer = new System.Windows.Forms.Timer();
					_resetTimer.Tick += new EventHandler(ResetTimerTick);    // Every time timer ticks, ResetTimerTick will be called
					_resetTimer.Interval = 1000;              // Timer will tick not more than once per 1 second
					_resetCount = 0;
					_resetTimer.Enabled = true;               // Enable the timer

					// Start a thread that listens on various baud rates to see if the sensor reset and came back
					// on another baud rate.
					_resetThread = new Thread(new ThreadStart(ResetThread));
					_killResetThread = false;
					_resetThreadKilled = false;
					_resetThread.Start();
				}
				if(_resetThreadKilled == true)
				{
					// Once the sensor answers, the next state is the conversion offer for
					// candidates, or success otherwise.
					if(_cazUpgradeCandidate == true && status == CompatibilityStatus.reset)
					{
						_status = CompatibilityStatus.upgradeChannels;
					}
					else
					{
						_status = CompatibilityStatus.upgradeSuccess;
					}
				}
			}
			else
			{
				// Leaving the reset state disposes the counter, so a later reset starts counting
				// from zero.
				if(_resetTimer != null)
				{
					_resetTimer.Enabled = false;
					_resetTimer.Dispose();
					_resetTimer = null;
				}
			}
			// A failure after a confirmed cancel is not reported, since FormClosing has already
			// closed the form.
			if(status == CompatibilityStatus.failure && QUATEVOProtocol.QUATEVODriver.CancelUpload == false)
			{
				doTimer = false;
				LorvoRa.MessageDlg dlg = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Upgrade failed!\n  Begin again?"), LorvoRa.MessageDlg.MessageType.Query, true, this.ActualBounds);
				dlg.Icon = this.IconCE;
				dlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Failed...");

				if(dlg.ShowDialog() == DialogResult.Yes)
				{
					BeginInstall();
				}
				else
				{
					this.Close();
				}
			}
			if(status == CompatibilityStatus.dspFileError && QUATEVOProtocol.QUATEVODriver.CancelUpload == false)
			{
				doTimer = false;
				_panel.Refresh();
				LorvoRa.MessageDlg dlg = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("DSP file error"), LorvoRa.MessageDlg.MessageType.Error, true, this.ActualBounds);
				dlg.Icon = this.IconCE;
				dlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Error...");
				dlg.ShowDialog();
				this.Close();
			}
			if(status == CompatibilityStatus.fpgaFileError && QUATEVOProtocol.QUATEVODriver.CancelUpload == false)
			{
				doTimer = false;
				_panel.Refresh();
				LorvoRa.MessageDlg dlg = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("FPGA file error"), LorvoRa.MessageDlg.MessageType.Error, true, this.ActualBounds);
				dlg.Icon = this.IconCE;
				dlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Error...");
				dlg.ShowDialog();
				this.Close();
			}
			if(status == CompatibilityStatus.fpaaFileError && QUATEVOProtocol.QUATEVODriver.CancelUpload == false)
			{
				doTimer = false;
				_panel.Refresh();
				LorvoRa.MessageDlg dlg = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("FPAA file error"), LorvoRa.MessageDlg.MessageType.Error, true, this.ActualBounds);
				dlg.Icon = this.IconCE;
				dlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Error...");
				dlg.ShowDialog();
				this.Close();
			}
			// Only in this state does progress advance by one per tick, capped at 100.
			if(status == CompatibilityStatus.upgradeFpaa)
			{
				_installMutex.WaitOne();
				if(_installProgress < 100)
				{
					_installProgress++;
					if(_installProgress > 100)
					{
						_installProgress = 100;
					}
				}
				_installMutex.ReleaseMutex();
			}

			if(status == CompatibilityStatus.upgradeSuccess)
			{
				SetEventCode();
				// Under automatic upgrade, success closes the form and moves the shared
				// AutoUpgrade value from 2 to 3.
				if(QUATEVOProtocol.QUATEVODriver.AutoUpgrade == 2)
				{
					// We're headed off to reacquire the sensor. This is the last little closer.
					QUATEVOProtocol.QUATEVODriver.AutoUpgrade = 3;
					this.Close();
				}
				// Example: the first success tick stretches the interval to 4000 ms. The next
				// tick, four seconds later, sets query, and the tick after that runs the recheck.
				if(_timer.Interval != 4000)
				{
					_timer.Interval = 4000;
				}
				else
				{
					_status = CompatibilityStatus.query;
				}
			}

			// Yes starts the save thread and moves to upgradingChannels; No goes straight to
			// success. Either way the candidate flag is cleared and fast polling resumes.
			if(_cazUpgradeCandidate == true && status == CompatibilityStatus.upgradeChannels)
			{
				LorvoRa.MessageDlg dlg = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Convert Group/Zone config to new Channel config?"), LorvoRa.MessageDlg.MessageType.Query, true, this.ActualBounds);
				dlg.Icon = this.IconCE;
				dlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Convert?");
				dlg.ShowDialog();
				if(dlg.Result == true)
				{
					_status = CompatibilityStatus.upgradingChannels;
					_saveStatus = QUATEVOLanguage.QUATEVOStrings.STR("Converting Channels...");
					this.Refresh();
					if(_convertConflict == true)
					{
						LorvoRa.MessageDlg dlg1 = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Conversion conflicts found. Check new channel configuration"),
							LorvoRa.MessageDlg.MessageType.Error, true, this.ActualBounds);
						dlg1.Icon = this.IconCE;
						dlg1.Text = QUATEVOLanguage.QUATEVOStrings.STR("Conflicts...");
						dlg1.ShowDialog();
					}
					SaveChannelData();
				}
				else
				{
					_cazUpgradeCandidate = false;
					_status = CompatibilityStatus.upgradeSuccess;
				}
				_cazUpgradeCandidate = false;
				_timer.Interval = 30;
			}

			// Repaints the panel each tick so the label follows _saveStatus. When the save thread
			// finishes, the data is written to flash before success.
			if(status == CompatibilityStatus.upgradingChannels)
			{
				_panel.Refresh();
				if(_saveDataThreadKilled == true)
				{
					_saveStatus = QUATEVOLanguage.QUATEVOStrings.STR("Flashing Channel Data...");
					_panel.Refresh();
					SaveToFlash();
					_cazUpgradeCandidate = false;
					_status = CompatibilityStatus.upgradeSuccess;
				}
			}
			RefreshGraphics();

			if(doTimer == true)
			{
				_timer.Enabled = true;
			}
		}

		/// <summary>
		/// Runs the flash write on its own thread but waits for it on the calling thread. After a
		/// failure it asks the user and repeats until the dialog returns No. It returns true on
		/// every path.
		/// </summary>
		private bool SaveToFlash()
		{
			LorvoRa.MessageDlg dlg;
			do
			{
				_saveFlashThread = new Thread(new ThreadStart(SaveFlashThread));
				_saveThreadKilled = false;
				_saveFlashThread.Start();
				// Checks every 50 ms. The UI does not repaint during the wait.
				while(_saveThreadKilled == false)
				{
					Thread.Sleep(50);
				}
				if(_saveToFlashFailed == false)
				{
					// This is the only way out that reports success.
					break;
				}
				dlg = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Failed to save changes to flash memory!"), LorvoRa.MessageDlg.MessageType.Confirm, true, this.ActualBounds, 0, 180, 100);
				dlg.Icon = this.IconCE;
				dlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Failed...");
				dlg.ShowDialog();
			}while(dlg.DialogResult != DialogResult.No);
			return true;
		}

		private void SaveFlashThread()
		{
			// Starts as failed, so the result reads as a failure unless Communicate returns true.
			// The message is given 4000 ms of extra timeout.
			_saveToFlashFailed = true;
			QUATEVOProtocol.SE_SaveToFlashMsg saveFlash = new QUATEVOProtocol.SE_SaveToFlashMsg();
			saveFlash.AddedTimeout = 4000;
			if(saveFlash.Communicate() == true)
			{
				_saveToFlashFailed = false;
			}
			_saveThreadKilled = true;
		}

		/// <summary>
		/// Repeats StopPush until the sensor answers, then disables the firewall and unlocks the
		/// sensor. After 20 counted seconds, each failed attempt switches to the next baud rate and
		/// saves it in the registry.
		/// </summary>
		private void ResetThread()
		{
			QUATEVOProtocol.XC_StopPushMsg xc = new QUATEVOProtocol.XC_StopPushMsg();
			xc.RequestPacket.Retries = 2;
			int baudListId = 0;
			// We use the base registry to write the current baud rate.
			LorvoRa.BaseRegistry baseReg = new LorvoRa.BaseRegistry(LorvoRa.BaseGlobals.FullFramework);

			while(true)
			{
				// A kill request ends the loop and still sets the done flag that TimerTick waits
				// for.
				if(_killResetThread == true)
				{
					_resetThreadKilled = true;
					return;
				}
				if(xc.Communicate() == true)
				{
					_resetThreadKilled = true;

					QUATEVOProtocol.S8_DisableFirewallMsg s8 = new QUATEVOProtocol.S8_DisableFirewallMsg();
					s8.Communicate();

					// Unlock sensor for upgrades
					QUATEVOProtocol.S8_UnlockMsg cmd = new QUATEVOProtocol.S8_UnlockMsg();
					cmd.RequestPacket.Retries = 3;
					cmd.Communicate();

					return;
				}
				else if(_resetCount >= 20)
				{
					// Example: attempts after the 20-second mark try 9600, 19200, 38400, 57600 and
					// 115200 bps in turn. The sixth sets noCommunication, and the counter then
					// reaches 6 and ends the loop.
					switch(baudListId)
					{
						case 0:
							QUATEVOProtocol.QUATEVODriver.AdjustSerialBaudrate(WxCommunication.SerialComm.Baud.bps9600);
							baseReg.SetString(LorvoRa.BaseRegistry.mainKey.HKEY_CURRENT_USER, 
								"Software\\OBDELIN\\SSMAdvance\\COMM\\Serial", "Baud", "9600 bps");
							break;
						case 1:
							QUATEVOProtocol.QUATEVODriver.AdjustSerialBaudrate(WxCommunication.SerialComm.Baud.bps19200);
							baseReg.SetString(LorvoRa.BaseRegistry.mainKey.HKEY_CURRENT_USER, 
								"Software\\OBDELIN\\SSMAdvance\\COMM\\Serial", "Baud", "19200 bps");
							break;
						case 2:
							QUATEVOProtocol.QUATEVODriver.AdjustSerialBaudrate(WxCommunication.SerialComm.Baud.bps38400);
							baseReg.SetString(LorvoRa.BaseRegistry.mainKey.HKEY_CURRENT_USER, 
								"Software\\OBDELIN\\SSMAdvance\\COMM\\Serial", "Baud", "38400 bps");
							break;
						case 3:
							QUATEVOProtocol.QUATEVODriver.AdjustSerialBaudrate(WxCommunication.SerialComm.Baud.bps57600);
							baseReg.SetString(LorvoRa.BaseRegistry.mainKey.HKEY_CURRENT_USER, 
								"Software\\OBDELIN\\SSMAdvance\\COMM\\Serial", "Baud", "57600 bps");
							break;
						case 4:
							QUATEVOProtocol.QUATEVODriver.AdjustSerialBaudrate(WxCommunication.SerialComm.Baud.bps115200);
							baseReg.SetString(LorvoRa.BaseRegistry.mainKey.HKEY_CURRENT_USER, 
								"Software\\OBDELIN\\SSMAdvance\\COMM\\Serial", "Baud", "115200 bps");
							break;
						case 5:
							_status = CompatibilityStatus.noCommunication;
							break;
					}
					if(++baudListId > 5)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Runs once a second during reset. For the first 19 ticks the label shows the count; from
		/// 20 on it shows the baud-detection message.
		/// </summary>
		private void ResetTimerTick(Object sender, System.EventArgs e)
		{
			_resetCount++;
			if(_resetCount >= 20)
			{
				// The dots cycle from zero to three. Example: count 20 gives 0 dots, 23 gives 3,
				// 24 gives 0 again.
				int dotCnt = (_resetCount - 20)% 4;
				string dots = "";
				dots = dots.PadLeft(dotCnt, '.');
				_messageLbl.Text = QUATEVOLanguage.QUATEVOStrings.STR("The sensor's baudrate\r\nmay have changed.\r\r\nDetecting baudrate" ) + dots;
				_messageLbl.Update();
			}
			else
			{
				_messageLbl.Text = QUATEVOLanguage.QUATEVOStrings.STR("\n\nResetting sensor\n(allow 20 seconds..." ) + _resetCount + ")";
				_messageLbl.Update();
			}
		}

		/// <summary>
		/// Copies status and progress under the mutex and repaints only what changed. A status
		/// change resets the bar and invalidates the panel, so PanelPaint can lay out the controls
		/// again.
		/// </summary>
		private void RefreshGraphics()
		{
			_installMutex.WaitOne();
			CompatibilityStatus status = _status;
			int progress = _installProgress;
			_installMutex.ReleaseMutex();
			if(_prevStatus != status)
			{
                _progressCtrl.Percentage = 0;
				_prevStatus = _status;
				_panel.Invalidate();
				this.Update();
			}

			if(_progressCtrl.Percentage != progress)
			{
				_progressCtrl.Percentage = progress;
				_progressCtrl.Invalidate();
				_progressCtrl.Update();
				this.Invalidate(LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(108, 160, 40, 12), true, true, true));
				this.Update();
			}
		}

		/// <summary>
		/// Writes every enabled channel, every enabled alert and every enabled zone to the sensor.
		/// Each item is retried until it succeeds, and every third failed attempt asks the user.
		/// Answering No stops the thread and marks it done.
		/// </summary>
		private void SaveDataThread()
		{
			// Save changes to sensor memory
			for(int ch=0; ch<_sensorConfig._channels.Length; ch++)
			{
				if(_sensorConfig._channels[ch].Enabled == true)
				{
					bool success = false;
					// QuerySSMCEVersion takes the embedded firmware fields from the manifest
					// resource names, using fixed character offsets. It depends on the exact
					// length of the "BrabeRex.SS200_Firmware." prefix. Renaming the
					// namespace or folder moves every offset.
					int tryCnt = 0;
					while(success == false)
					{
						// Save channel.
						success = SaveUpdatedChannel(ch);
						tryCnt++;
						if(success == false)
						{
							System.Threading.Thread.Sleep(50);
							if(tryCnt == 3)
							{
								tryCnt = 0;
								LorvoRa.MessageDlg dlg = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Convert Error\r\nChannel") + (ch+1), 
									LorvoRa.MessageDlg.MessageType.Confirm, true, this.ActualBounds);
								dlg.Icon = this.IconCE;
								dlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Error...");
								dlg.ShowDialog();
								if(dlg.Result == false)
								{
									_saveDataThreadKilled = true;
									return;
								}
							}
						}
					}
				}
				// Alerts and their zones are written whether or not the channel itself is enabled.
				for(int al=0; al<_sensorConfig._channels[ch].Alerts.Length; al++)
				{
					if(_sensorConfig._channels[ch].Alerts[al].Enabled == true)
					{
						bool success = false;
						int tryCnt = 0;
						while(success == false)
						{
							// Save alert config.
							success = SaveUpdatedAlert(ch, al);
							tryCnt++;
							if(success == false)
							{
								System.Threading.Thread.Sleep(50);
								if(tryCnt == 3)
								{
									tryCnt = 0;
									LorvoRa.MessageDlg dlg = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Convert Error\r\nChannel") + (ch+1) + 
										"-" + QUATEVOLanguage.QUATEVOStrings.STR("Alert") + (al+1), LorvoRa.MessageDlg.MessageType.Confirm, true, this.ActualBounds);
									dlg.Icon = this.IconCE;
									dlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Error...");
									dlg.ShowDialog();
									if(dlg.Result == false)
									{
										_saveDataThreadKilled = true;
										return;
									}
								}
							}
						}
					}
					for(int zn=0; zn<_sensorConfig._channels[ch].Alerts[al].Zones.Length; zn++)
					{
						if(_sensorConfig._channels[ch].Alerts[al].Zones[zn].Enabled == true)
						{
							bool success = false;
							int tryCnt = 0;
							while(success == false)
							{
								// Save zone config.
								success = SaveUpdatedZone(ch, al, zn);
								tryCnt++;
								if(success == false)
								{
									System.Threading.Thread.Sleep(50);
									if(tryCnt == 3)
									{
										tryCnt = 0;
										LorvoRa.MessageDlg dlg = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Convert Error\r\nChannel") + (ch+1) + 
											"-" + QUATEVOLanguage.QUATEVOStrings.STR("Alert") + (al+1) + "-Zone" + (zn+1), LorvoRa.MessageDlg.MessageType.Confirm, true, this.ActualBounds);
										dlg.Icon = this.IconCE;
										dlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Error...");
										dlg.ShowDialog();
										if(dlg.Result == false)
										{
											_saveDataThreadKilled = true;
											return;
										}
									}
								}
							}
						}
					}

				}
			}
			_saveDataThreadKilled = true;
		}

		private void SaveChannelData()
		{
			// The done flag is cleared before Start, so TimerTick does not read a stale true from
			// an earlier conversion.
			_saveDataThread = new Thread(new ThreadStart(SaveDataThread));
			_saveDataThreadKilled = false;
			_saveDataThread.Start();
		}

		/// <summary>
		/// Each Save* call also sets _saveStatus, which the panel label shows while that item is
		/// being written. Each message gets 500 ms of extra timeout.
		/// </summary>
		private bool SaveUpdatedChannel(int channelIndex)
		{
			// Write Channel Info
			_saveStatus = QUATEVOLanguage.QUATEVOStrings.STR("Converting: Channel") + (channelIndex+1);
			QUATEVOProtocol.SR0_SetChannelConfigMsg r0 = new QUATEVOProtocol.SR0_SetChannelConfigMsg();
			r0.AddedTimeout += 500;
			r0.ChannelIndex = channelIndex;
			r0.ChannelEnable = _sensorConfig._channels[channelIndex].Enabled;
			r0.ChannelName = _sensorConfig._channels[channelIndex].Name;
			r0.ChannelType = (int)_sensorConfig._channels[channelIndex].Type;
			r0.Delay = _sensorConfig._channels[channelIndex].Delay;
			r0.Extend = _sensorConfig._channels[channelIndex].Extend;
			r0.MaxLatched = _sensorConfig._channels[channelIndex].MaxLatched;
			r0.MDEnable = _sensorConfig._channels[channelIndex].MDEnabled;
			return r0.Communicate();
		}

		private bool SaveUpdatedAlert(int channelIndex, int alertIndex)
		{
			// Write Alert Configuration
			_saveStatus = QUATEVOLanguage.QUATEVOStrings.STR("Converting: Channel") + (channelIndex+1) + "-" + QUATEVOLanguage.QUATEVOStrings.STR("Alert") + (alertIndex+1);
			QUATEVOProtocol.SQ0_SetAlertConfigMsg q0 = new QUATEVOProtocol.SQ0_SetAlertConfigMsg();
			q0.AddedTimeout += 500;
			q0.ChannelIndex = channelIndex;
			q0.AlertIndex = alertIndex;
			// Get Data
			QUATEVOProtocol.SS200SensorConfig.Alert alert = _sensorConfig._channels[channelIndex].Alerts[alertIndex];
			q0.AlertEnable = alert.Enabled;
			q0.ZoneLogic = (int)alert.Logic;
			q0.InvertZone1 = alert.ZonesInverted[0];
			q0.InvertZone2 = alert.ZonesInverted[1];
			q0.InvertZone3 = alert.ZonesInverted[2];
			q0.InvertZone4 = alert.ZonesInverted[3];
			return q0.Communicate();
		}

		private bool SaveUpdatedZone(int channelIndex, int alertIndex, int zoneIndex)
		{
			// Write Zone Configuration
			_saveStatus = QUATEVOLanguage.QUATEVOStrings.STR("Converting: Channel") + (channelIndex+1) + "-" + QUATEVOLanguage.QUATEVOStrings.STR("Alert") + (alertIndex+1)+"-"+QUATEVOLanguage.QUATEVOStrings.STR("Zone")+(zoneIndex+1);
			QUATEVOProtocol.SP0_SetZoneConfigMsg p0 = new QUATEVOProtocol.SP0_SetZoneConfigMsg();
			p0.AddedTimeout += 500;
			p0.ChannelIndex = channelIndex;
			p0.AlertIndex = alertIndex;
			p0.ZoneIndex = zoneIndex;
			// Get Data
			QUATEVOProtocol.SS200SensorConfig.Zone zone = _sensorConfig._channels[channelIndex].Alerts[alertIndex].Zones[zoneIndex];
			p0.ZoneEnable = zone.Enabled;
			p0.RangeMin = zone.NearRange;
			p0.RangeMax = zone.FarRange;
			p0.SpeedEnable = zone.SpeedEnabled;
			p0.SpeedMin = zone.MinSpeed;
			p0.SpeedMax = zone.MaxSpeed;
			p0.EtaEnable = zone.ETAEnabled;
			p0.EtaMin = zone.MinETA;
			p0.EtaMax = zone.MaxETA;
			p0.DynamicDensityEnable = zone.DynamicDensityEnabled;
			p0.DDHeadway = zone.DDHeadway;
			p0.DDScaleFactor = zone.DDScaleFactor;
			p0.DDCapacity = zone.DDCapacity;
			p0.QCountMin = zone.MinQualifiedCount;
			p0.QCountMax = zone.MaxQualifiedCount;
			return p0.Communicate();
		}

		/// <summary>
		/// Toggles the grid that OnPaint draws below the panel, using the button text as the state,
		/// and repaints that area at once.
		/// </summary>
		private void DetailsBtnClick(Object sender, System.EventArgs e)
		{
			if(_detailsBtn.Text == QUATEVOLanguage.QUATEVOStrings.STR("Details >>"))
			{
				_detailsBtn.Text = QUATEVOLanguage.QUATEVOStrings.STR("<< Hide");
				_showDetails = true;
				this.Invalidate(LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(8, 126, 220, 140), true, true, true));
			}
			else
			{
				_detailsBtn.Text = QUATEVOLanguage.QUATEVOStrings.STR("Details >>");
				_showDetails = false;
				this.Invalidate(LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(8, 126, 220, 140), true, true, true));
			}
			this.Update();
		}

		/// <summary>
		/// Shows the query screen during the sensor query and for 1.5 seconds after it, then
		/// redraws the icon area and the sensor column with the new result.
		/// </summary>
		private void RecheckBtnClick(Object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			_status = CompatibilityStatus.query;
			for(int t=0; t<4; t++)
			{
				_sensorFieldsArr[t] = _ssmceFieldsArr[t] = "";
			}
			_panel.Invalidate(LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(5, 11, 52, 52), true, true, false));
			this.Invalidate(LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(81, 190, 144, 64), true, true, true));
			// Forces a repaint before the blocking query, so the question-mark state is visible
			// while CheckCompatibility runs on the UI thread.
			this.Update();
			_status = CheckCompatibility();
			System.Threading.Thread.Sleep(1500);

			Cursor.Current = Cursors.Default;
			_panel.Invalidate(LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(5, 11, 52, 52), true, true, false));
			this.Invalidate(LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(81, 190, 144, 64), true, true, true));
			this.Update();
		}
		private void FirmwareInstallThread()
		{
			bool success = true;

			// Ping is held off for the whole install and released only at the very end.
			// CancelUpload is cleared so an earlier cancel does not affect this run.
			QUATEVOProtocol.QUATEVODriver.SuspendPing = true;
			QUATEVOProtocol.QUATEVODriver.CancelUpload = false;

			Assembly asm = Assembly.GetExecutingAssembly();
			if(_doDspUpload == true || _doFpgaUpload == true)
			{
				// Only "E" sensors are unlocked here. ResetThread unlocks again after the reset.
				if(_sensorFieldsArr[3] == "E")
				{
					// Unlock sensor for upgrades
					QUATEVOProtocol.S8_UnlockMsg cmd = new QUATEVOProtocol.S8_UnlockMsg();
					cmd.RequestPacket.Retries = 3;
					cmd.Communicate();
				}
			}

			if(_doDspUpload == true)
			{
				_installMutex.WaitOne();
				_status = CompatibilityStatus.upgradeDsp;
				_installMutex.ReleaseMutex();

				// Download a DSP upgrade packet.
				QUATEVOProtocol.D1_DSPUpgradePacketMsg dspUpload = new QUATEVOProtocol.D1_DSPUpgradePacketMsg(asm.GetManifestResourceStream(_dspFile));
				// If the resource data cannot be read, the DSP phase ends as a failure without
				// uploading.
				if(dspUpload.IsDataReady == false)
				{
					_status = CompatibilityStatus.dspFileError;
					success = false;
				}
				else
				{
					dspUpload.UploadProgress += new QUATEVOProtocol.BaseUpgradeMsg.UploadEvent(UploadProgressHandler);

					// Upload DSP.
					success = dspUpload.DoUpload();
				}
				// After each phase's success, the success status stays visible for four seconds
				// before the next step.
				if(success == true)
				{
					_installMutex.WaitOne();
					_status = CompatibilityStatus.dspSuccess;
					_installProgress = 0;
					_installMutex.ReleaseMutex();

					// Allow time for user to see message.
					System.Threading.Thread.Sleep(4000);
				}
				else
				{
					_installMutex.WaitOne();
					_status = CompatibilityStatus.failure;
					_installMutex.ReleaseMutex();
				}
			}
			// Dirty little hack for cancel during DSP installation.
			_installMutex.WaitOne();
			if(_killInstallThread == true)
			{
				success = false;
			}
			_installMutex.ReleaseMutex();

			// The FPGA phase runs only if the DSP phase succeeded or was skipped, and no kill was
			// requested.
			if(success == true && _doFpgaUpload == true)
			{
				_installMutex.WaitOne();
				_installProgress = 0;
				_status = CompatibilityStatus.upgradeFpga;
				_installMutex.ReleaseMutex();

				// Download a FPGA upgrade packet.
				QUATEVOProtocol.F0_FPGAUpgradePacketMsg fpgaUpload = new QUATEVOProtocol.F0_FPGAUpgradePacketMsg(asm.GetManifestResourceStream(_fpgaFile));
				if(fpgaUpload.IsDataReady == false)
				{
					_status = CompatibilityStatus.fpgaFileError;
					success = false;
				}
				else
				{
					fpgaUpload.UploadProgress += new QUATEVOProtocol.BaseUpgradeMsg.UploadEvent(UploadProgressHandler);
					success = fpgaUpload.DoUpload();
				}
				if(success == true)
				{
					_installMutex.WaitOne();
					_status = CompatibilityStatus.fpgaSuccess;
					_installProgress = 0;
					_installMutex.ReleaseMutex();

					// Allow time for user to see message.
					System.Threading.Thread.Sleep(4000);
				}
			}
			// The mutex is held through the reset message and the final status. TerminateInstall
			// therefore sees _installThreadKilled only after the status is settled.
			_installMutex.WaitOne();
			if(_killInstallThread == true)
			{
				success = false;
			}

			if(success == true)
			{
				// Reset sensor.
				QUATEVOProtocol.D0_ResetMsg msg = new QUATEVOProtocol.D0_ResetMsg();
				msg.Communicate();
				_status = CompatibilityStatus.reset;
			}
			else
			{
				_status = CompatibilityStatus.failure;
			}

			_installThreadKilled = true;
			_installMutex.ReleaseMutex();
			QUATEVOProtocol.QUATEVODriver.SuspendPing = false;
		}


		/// <summary>
		/// Called from within DoUpload on the install thread. It only stores the value;
		/// RefreshGraphics picks it up on the next timer tick.
		/// </summary>
		private void UploadProgressHandler(int progress)
		{
			_installMutex.WaitOne();
			_installProgress = progress;
			_installMutex.ReleaseMutex();
		}


		/// <summary>
		/// When another part of the program sets AutoUpgrade to 1, this acts like a click on
		/// Install and moves the value to 2, so it fires only once.
		/// </summary>
		private void AutoUpgradeTimerTick(Object sender, System.EventArgs e)
		{
			if(QUATEVOProtocol.QUATEVODriver.AutoUpgrade == 1)
			{
				QUATEVOProtocol.QUATEVODriver.AutoUpgrade = 2;
				this.InstallBtnClick(0, EventArgs.Empty);
			}
		}
		#endregion
	}
	#endregion
}
