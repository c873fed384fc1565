/*
 * Shows a tabbed dialog that reads a sensor's configuration over the driver link, lets a
 * technician edit it, and writes back only the groups that differ. The constructor builds every
 * tab and control, then QueryCurrentSettings fills them from four get-messages and a
 * connection-port query. The cached replies are the baseline for ChangesMade and Undo, and their
 * payloads seed the matching set-messages. OK runs SaveCurrentSettings, which sends each changed
 * group, may switch the local serial baud rate, and then commits to flash on a worker thread
 * behind a wait dialog. Unit changes rebuild the tracking boxes, and the step handlers snap values
 * to whole feet, whole mph or 1/32 vitality steps.
 */
using LorvoRa;
using QUATEVOLanguage;
using QUATEVOProtocol;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WxCommunication;

namespace QUATEVOJobs
{
	/// <summary>
	/// Callers should read LoadFailure after construction, because a failed query leaves the form
	/// built but filled only with defaults.
	/// </summary>
	public class SettingsForm : BaseForm
	{
		/// <summary>
		/// The advanced and tracking tabs are attached only under the driver conditions checked
		/// near the end of the constructor.
		/// </summary>
		private TabControl _settingsTabCtrl;
		private TabPage _generalTab;
		private TabPage _commTab;
		private TabPage _advancedTab;
		private TabPage _trackingTab;

		private OKUndoCancel _buttons;
		private Panel _tabCtrlPanel;

		/// <summary>
		/// General-tab inputs, loaded from the S0, S01 and S02 replies and compared against them
		/// both in ChangesMade and in SaveCurrentSettings.
		/// </summary>
		private CALDAVIOBaseTextBox _serNumBox;
		private IncDecBox _idBox;
		private CALDAVIOBaseTextBox _descriptionBox;
		private CALDAVIOBaseTextBox _locationBox;
		private ComboBox _unitsCombo;
		private ComboBox _rfChannelCombo;
		private ComboBox _replayCombo;

		/// <summary>
		/// Communication-tab inputs. The push checkbox and push combo are never made visible, but
		/// they are still loaded from and saved to the push entry of the S01 reply.
		/// </summary>
		private ComboBox _rs232BaudCombo;
		private ComboBox _rs485BaudCombo;
		private IncDecBox _rs232DelayBox;
		private IncDecBox _rs485DelayBox;
		private ComboBox _pushCombo;
		private CheckBox _pushCheckbox;
		private OnOffSwitch _simpleSwitch;

		/// <summary>
		/// Tracking-tab boxes and captions, loaded from SN0 and saved through SM0. _matchBox,
		/// _mergeBox and _passingBox are replaced by new instances whenever the units combo
		/// changes, so no code should keep its own reference to them.
		/// </summary>
		private IncDecBox _discoveryBox;
		private IncDecBox _vitalityBox;
		private IncDecBox _matchBox;
		private IncDecBox _mergeBox;
		private IncDecBox _minTimeBox;
		private IncDecBox _maxTimeBox;
		private IncDecBox _passingBox;
		private CALDAVIOBaseLabel _discoveryLbl;
		private CALDAVIOBaseLabel _discoveryTimeLbl;
		private CALDAVIOBaseLabel _trackPointLbl;
		private CALDAVIOBaseLabel _vitalityLbl;
		private CALDAVIOBaseLabel _matchLbl;
		private CALDAVIOBaseLabel _mergeLbl;
		private CALDAVIOBaseLabel _extensionLbl;
		private CALDAVIOBaseLabel _minTimeLbl;
		private CALDAVIOBaseLabel _maxTimeLbl;
		private CALDAVIOBaseLabel _passingLbl;

		/// <summary>
		/// Only one virtual-length box is visible at a time. The metric box's step handlers also
		/// write the feet box, and the feet box is the one compared and saved.
		/// </summary>
		private IncDecBox _virtualLengthBox;
		private IncDecBox _virtualLengthBoxMetric;
		private IncDecBox _WWDITimerBox;
		private IncDecBox _WWDIOnThresholdBox;
		private IncDecBox _WWDIOffThresholdBox;

		/// <summary>
		/// Last replies from the sensor, each null until its query succeeds. They serve as the
		/// baseline for change detection and Undo, and their response payloads are passed to the
		/// set-messages built in SaveCurrentSettings.
		/// </summary>
		private S0_GetConfigSettingsMsg _config0Msg;
		private S01_GetConfigSettingsMsg _config1Msg;
		private S02_GetConfigSettingsMsg _config2Msg;
		private SN0_GetADAlgorithmParametersMsg _sn0Msg;
		/// <summary>
		/// Port the sensor reports it is answering on, for example "RS-232" or "RS-485". While it
		/// keeps the localized "Unknown", no arrow is drawn and no local baud switch happens.
		/// </summary>
		private string _curPort;

		/// <summary>
		/// Baud combo indexes, from 0 for 9600 up to 4 for 115200, with -1 meaning not known. The
		/// orig pair is set once at load, the cur pair is refreshed on each S1 save attempt, and a
		/// difference on the active port triggers the local rate switch.
		/// </summary>
		private int _origRS485Baud;
		private int _origRS232Baud;
		private int _curRS485Baud;
		private int _curRS232Baud;
		/// <summary>
		/// Arrow drawn beside the baud row of the port the sensor is answering on.
		/// </summary>
		private Icon _iconCurPort;

		/// <summary>
		/// Flash-save worker and its flags. SaveFlashThread writes _saveToFlashFailed before it
		/// sets _saveThreadKilled, so once SaveToFlash sees the second flag, the first holds the
		/// final result.
		/// </summary>
		private Thread _saveFlashThread;
		private bool _saveThreadKilled;
		private bool _saveToFlashFailed;
		/// <summary>
		/// Push combo index captured after the S01 load. It is used to detect a port change and to
		/// restore the selection on Undo.
		/// </summary>
		private int _pushPort;

		/// <summary>
		/// Set only on paths that really close the form. While it is false, OnClosing cancels every
		/// close.
		/// </summary>
		private bool _closeMe;
		private bool _loadFailure;

		/// <summary>
		/// Builds every tab and control with default values, then queries the sensor. Positions and
		/// sizes go through BaseGlobals.MultiAdjust, so one layout serves both screen modes. When
		/// the query fails, the form keeps its defaults and LoadFailure becomes true; the error
		/// dialog has already been shown by then.
		/// </summary>
		public SettingsForm(ref Form parent, System.Drawing.Point pos, bool startIcon, bool taskbar, bool sip) : base(ref parent, pos, startIcon, taskbar, sip)
		{
			Cursor.Current = Cursors.WaitCursor;

			//----Base Form Init----//
			Assembly assembly = Assembly.GetExecutingAssembly();
			// The same embedded icon is loaded twice: at 32x32 for the form and at 16x16 for
			// IconCE, which every message dialog here uses.
			Stream str = assembly.GetManifestResourceStream("QUATEVOJobs.SettingsJob.Graphics.settings.ico");
			Icon scIcon = new Icon(str, 32, 32);
			base.Icon = scIcon;

			str = assembly.GetManifestResourceStream("QUATEVOJobs.SettingsJob.Graphics.settings.ico");
			base.IconCE = new Icon(str, 16, 16);

			str = assembly.GetManifestResourceStream("QUATEVOJobs.SettingsJob.Graphics.arrow.ico");
			_iconCurPort = new Icon(str, 16, 16);


			// Adjusted font for the input controls. The tracking captions later use an unadjusted
			// font of the same face.
			Font mFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), true, true);

			Text = QUATEVOStrings.STR("Sensor Settings");
			base.ShowTitleBar = true;
			this.BackColor = SSMColors._FormBackground;

			_tabCtrlPanel = new Panel();
			_tabCtrlPanel.BackColor = Color.Red;
			_tabCtrlPanel.Size = new Size(BaseGlobals.MultiAdjust(234, true, true), BaseGlobals.MultiAdjust(265, true, true));
			_tabCtrlPanel.Location = BaseGlobals.MultiAdjust(new Point(0, 0), true, true, true);

			_settingsTabCtrl = new TabControl();
			_settingsTabCtrl.Font = mFont;

			//General Tab
			_generalTab = new TabPage();
			_generalTab.Paint += new PaintEventHandler(GeneralTabPaint);
			_generalTab.Enabled = true;
			_generalTab.Location = BaseGlobals.MultiAdjust(new Point(4, 4), true, true, true);
			_generalTab.Size = new Size(BaseGlobals.MultiAdjust(224, true, true), BaseGlobals.MultiAdjust(265, true, true));
			_generalTab.Text = QUATEVOStrings.STR("General");
			_generalTab.MouseDown += new MouseEventHandler(TabControlMouseDown);

			// The serial number is shown read-only, yet it is still written back in the S1 save
			// together with the other identity fields.
			_serNumBox = new CALDAVIOBaseTextBox();
			_serNumBox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(94, 19, 127, 21), true, true, false);
			_serNumBox.MaxLength = 16;
			_serNumBox.Text = "0000000000000000";
			_serNumBox.Font = mFont;
			_serNumBox.DisplaySIP = true;
			_generalTab.Controls.Add(_serNumBox);
			_serNumBox.ReadOnly = true;

			// Four-digit multidrop ID that wraps and has a minimum of 0. It is saved as its value
			// padded to four digits, so 7 is sent as "0007".
			_idBox = new IncDecBox(" 9999 ");
			_idBox.ReadOnly = false;
			_idBox.Location = BaseGlobals.MultiAdjust(new Point(94, 47), true, true, false);
			_idBox.InputString = "0000";
			_idBox.BackColor = Color.White;
			_idBox.FieldMinValues[0] = 0;
			_idBox.WrapFields[0] = true;
			_idBox.DisplaySIP = true;
			_idBox.Font = mFont;
			_generalTab.Controls.Add(_idBox);

			_descriptionBox = new CALDAVIOBaseTextBox();
			_descriptionBox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(94, 77, 127, 21), true, true, false);
			_descriptionBox.MaxLength = 32;
			_descriptionBox.Text = QUATEVOStrings.STR("None");
			_descriptionBox.Font = mFont;
			_descriptionBox.DisplaySIP = true;
			_generalTab.Controls.Add(_descriptionBox);

			_locationBox = new CALDAVIOBaseTextBox();
			_locationBox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(94, 105, 127, 21), true, true, false);
			_locationBox.MaxLength = 32;
			_locationBox.Text = QUATEVOStrings.STR("None");
			_locationBox.Font = mFont;
			_locationBox.DisplaySIP = true;
			_generalTab.Controls.Add(_locationBox);

			// The 24 entries are channels 0 to 7 in three PGA variants, and the index itself is
			// the RFChannel value exchanged with the sensor. For example, index 10 is "2 (PGA init
			// 7)" and index 17 is "1 (PGA fixed)".
			_rfChannelCombo = new ComboBox();
			_rfChannelCombo.Bounds = BaseGlobals.MultiAdjust(new Rectangle(94, 133, 127, 21), true, true, false);
			_rfChannelCombo.Font = mFont;
			_rfChannelCombo.Items.Add("0");
			_rfChannelCombo.Items.Add("1");
			_rfChannelCombo.Items.Add("2");
			_rfChannelCombo.Items.Add("3");
			_rfChannelCombo.Items.Add("4");
			_rfChannelCombo.Items.Add("5");
			_rfChannelCombo.Items.Add("6");
			_rfChannelCombo.Items.Add("7");
			_rfChannelCombo.Items.Add("0 (PGA init 7)");
			_rfChannelCombo.Items.Add("1 (PGA init 7)");
			_rfChannelCombo.Items.Add("2 (PGA init 7)");
			_rfChannelCombo.Items.Add("3 (PGA init 7)");
			_rfChannelCombo.Items.Add("4 (PGA init 7)");
			_rfChannelCombo.Items.Add("5 (PGA init 7)");
			_rfChannelCombo.Items.Add("6 (PGA init 7)");
			_rfChannelCombo.Items.Add("7 (PGA init 7)");
			_rfChannelCombo.Items.Add("0 (PGA fixed)");
			_rfChannelCombo.Items.Add("1 (PGA fixed)");
			_rfChannelCombo.Items.Add("2 (PGA fixed)");
			_rfChannelCombo.Items.Add("3 (PGA fixed)");
			_rfChannelCombo.Items.Add("4 (PGA fixed)");
			_rfChannelCombo.Items.Add("5 (PGA fixed)");
			_rfChannelCombo.Items.Add("6 (PGA fixed)");
			_rfChannelCombo.Items.Add("7 (PGA fixed)");
			_rfChannelCombo.SelectedIndex = 0;
			_rfChannelCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			_generalTab.Controls.Add(_rfChannelCombo);

			_unitsCombo = new ComboBox();
			_unitsCombo.Bounds = BaseGlobals.MultiAdjust(new Rectangle(94, 162, 127, 21), true, true, false);
			_unitsCombo.Font = mFont;
			_unitsCombo.Items.Add(QUATEVOStrings.STR("English"));
			_unitsCombo.Items.Add(QUATEVOStrings.STR("Metric"));
			_unitsCombo.SelectedIndex = 0;
			_unitsCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			// The handler is attached after the default selection is set. Only later changes
			// rebuild the tracking boxes, and these include the index set from the S01 reply.
			_unitsCombo.SelectedIndexChanged += new EventHandler(UnitsComboSelectedIndexChanged);
			_generalTab.Controls.Add(_unitsCombo);
			_unitsCombo.Visible = true;

			_replayCombo = new ComboBox();
			_replayCombo.Bounds = BaseGlobals.MultiAdjust(new Rectangle(94, 191, 127, 21), true, true, false);
			_replayCombo.Font = mFont;
			_replayCombo.Items.Add(QUATEVOStrings.STR("Antenna"));
			_replayCombo.Items.Add(QUATEVOStrings.STR("Replay"));
			_replayCombo.Items.Add(QUATEVOStrings.STR("Diagnostic"));
			// The two extra source modes are listed only when BackdoorEnabled is true. At load, a
			// sensor SourceMode beyond the listed count leaves this combo with no selection.
			if (QUATEVODriver.BackdoorEnabled)
			{
				_replayCombo.Items.Add(QUATEVOStrings.STR("Replay+"));
				_replayCombo.Items.Add(QUATEVOStrings.STR("Diagnostic+"));
			}
			_replayCombo.SelectedIndex = -1;
			_replayCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			_replayCombo.Visible = true;
			_generalTab.Controls.Add(_replayCombo);

			//Communication Tab
			_commTab = new TabPage();
			_commTab.Paint += new PaintEventHandler(CommTabPaint);
			_commTab.Enabled = true;
			_commTab.Location = BaseGlobals.MultiAdjust(new Point(4, 4), true, true, true);
			_commTab.Size = new Size(BaseGlobals.MultiAdjust(234, true, true), BaseGlobals.MultiAdjust(265, true, true));
			_commTab.Text = QUATEVOStrings.STR("Communication");
			_commTab.MouseDown += new MouseEventHandler(TabControlMouseDown);

			// Item order must match both BaudIndex and the index-to-rate switch in
			// SaveCurrentSettings, from index 0 at 9600 to index 4 at 115200. This combo is the
			// port 1 row on the tab, which the arrow ties to RS-232.
			_rs232BaudCombo = new ComboBox();
			_rs232BaudCombo.Bounds = BaseGlobals.MultiAdjust(new Rectangle(92, 31, 92, 21), true, true, false);
			_rs232BaudCombo.Font = mFont;
			_rs232BaudCombo.Items.Add(QUATEVOStrings.STR("9600 bps"));
			_rs232BaudCombo.Items.Add(QUATEVOStrings.STR("19200 bps"));
			_rs232BaudCombo.Items.Add(QUATEVOStrings.STR("38400 bps"));
			_rs232BaudCombo.Items.Add(QUATEVOStrings.STR("57600 bps"));
			_rs232BaudCombo.Items.Add(QUATEVOStrings.STR("115200 bps"));
			_rs232BaudCombo.SelectedIndex = 0;
			_rs232BaudCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			_commTab.Controls.Add(_rs232BaudCombo);

			// The port 2 row, which the arrow ties to RS-485. It has the same item order as the
			// port 1 combo.
			_rs485BaudCombo = new ComboBox();
			_rs485BaudCombo.Bounds = BaseGlobals.MultiAdjust(new Rectangle(92, 56, 92, 21), true, true, false);
			_rs485BaudCombo.Font = mFont;
			_rs485BaudCombo.Items.Add(QUATEVOStrings.STR("9600 bps"));
			_rs485BaudCombo.Items.Add(QUATEVOStrings.STR("19200 bps"));
			_rs485BaudCombo.Items.Add(QUATEVOStrings.STR("38400 bps"));
			_rs485BaudCombo.Items.Add(QUATEVOStrings.STR("57600 bps"));
			_rs485BaudCombo.Items.Add(QUATEVOStrings.STR("115200 bps"));
			_rs485BaudCombo.SelectedIndex = 0;
			_rs485BaudCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			_commTab.Controls.Add(_rs485BaudCombo);

			// Response delays wrap and have a minimum of 2. They are exchanged with S02 as text,
			// not as numbers.
			_rs232DelayBox = new IncDecBox(" 9999 ");
			_rs232DelayBox.ReadOnly = false;
			_rs232DelayBox.Location = BaseGlobals.MultiAdjust(new Point(110, 129), true, true, false);
			_rs232DelayBox.InputString = "0002";
			_rs232DelayBox.BackColor = Color.White;
			_rs232DelayBox.FieldMinValues[0] = 2;
			_rs232DelayBox.WrapFields[0] = true;
			_rs232DelayBox.DisplaySIP = true;
			_commTab.Controls.Add(_rs232DelayBox);

			_rs485DelayBox = new IncDecBox(" 9999 ");
			_rs485DelayBox.ReadOnly = false;
			_rs485DelayBox.Location = BaseGlobals.MultiAdjust(new Point(110, 153), true, true, false);
			_rs485DelayBox.InputString = "0002";
			_rs485DelayBox.BackColor = Color.White;
			_rs485DelayBox.FieldMinValues[0] = 2;
			_rs485DelayBox.WrapFields[0] = true;
			_rs485DelayBox.DisplaySIP = true;
			_commTab.Controls.Add(_rs485DelayBox);

			// Hidden push controls. Their state is still loaded, compared and saved.
			_pushCheckbox = new CheckBox();
			_pushCheckbox.Text = QUATEVOStrings.STR("Enabled");
			_pushCheckbox.Font = mFont;
			_pushCheckbox.Visible = false;
			_pushCheckbox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(20, 208, 80, 21), true, true, false);
			_commTab.Controls.Add(_pushCheckbox);

			_pushCombo = new ComboBox();
			_pushCombo.Bounds = BaseGlobals.MultiAdjust(new Rectangle(142, 207, 68, 21), true, true, false);
			_pushCombo.Font = mFont;
			_pushCombo.Visible = false;
			_pushCombo.Items.Add(QUATEVOStrings.STR("Port 1"));
			_pushCombo.Items.Add(QUATEVOStrings.STR("Port 2"));
			_pushCombo.SelectedIndex = 0;
			_pushCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			_commTab.Controls.Add(_pushCombo);

			// Simple-protocol switch, loaded from and saved to SimpleProtocolEnabled in S02. Its
			// caption is drawn by CommTabPaint.
			_simpleSwitch = new OnOffSwitch(1);
			_simpleSwitch.SwitchState = false;
			_simpleSwitch.Bounds = BaseGlobals.MultiAdjust(160, 195, 80, 20, true, true, false);
			_simpleSwitch.TextBounds = new Rectangle(115, (160 + 35), 80, 20);
			_commTab.Controls.Add(_simpleSwitch);

			//Tracking Tab
			_trackingTab = new TabPage();
			_trackingTab.Paint += new PaintEventHandler(TrackingTabPaint);
			_trackingTab.Enabled = true;
			_trackingTab.Location = BaseGlobals.MultiAdjust(new Point(4, 4), true, true, true);
			_trackingTab.Size = new Size(BaseGlobals.MultiAdjust(224, true, true), BaseGlobals.MultiAdjust(265, true, true));
			_trackingTab.Text = QUATEVOStrings.STR("Tracking");
			_trackingTab.MouseDown += new MouseEventHandler(TabControlMouseDown);

			// Discovery time uses two decimals, has a minimum of 0.16 and does not wrap.
			_discoveryBox = new IncDecBox(" 9 s ");
			_discoveryBox.ReadOnly = false;
			_discoveryBox.Location = BaseGlobals.MultiAdjust(new Point(150, 34), true, true, false);
			_discoveryBox.PrecisionFields = new int[] { 2 };
			_discoveryBox.BackColor = Color.White;
			_discoveryBox.FieldMinValues[0] = 0.16;
			_discoveryBox.WrapFields[0] = false;
			_discoveryBox.InputString = "0.4";
			_discoveryBox.DisplaySIP = true;
			_discoveryBox.Font = mFont;
			_trackingTab.Controls.Add(_discoveryBox);

			// Vitality steps are snapped by the vitality handlers to multiples of 1/32 of 100. The
			// default of 63 is 20/32 × 100 = 62.5, rounded.
			_vitalityBox = new IncDecBox(" 100% ");
			_vitalityBox.ReadOnly = false;
			_vitalityBox.Location = BaseGlobals.MultiAdjust(new Point(150, 82), true, true, false);
			_vitalityBox.BackColor = Color.White;
			_vitalityBox.FieldMinValues[0] = 3;
			_vitalityBox.WrapFields[0] = false;
			_vitalityBox.InputString = "63";
			_vitalityBox.DisplaySIP = true;
			_vitalityBox.Font = mFont;
			_vitalityBox.Incremented += new IncDecBox.IncDecBoxEvent(PointVitalityIncremented);
			_vitalityBox.Decremented += new IncDecBox.IncDecBoxEvent(PointVitalityDecremented);
			_trackingTab.Controls.Add(_vitalityBox);

			// Built in the units the driver currently uses, not the units shown in the combo. Both
			// defaults describe the same distance: 20 ft × 0.3048 = 6.096, shown as 6.1 m. Only
			// the metric box gets step handlers, and they snap to whole feet.
			if (QUATEVODriver.MetricUnits)
			{
				_matchBox = new IncDecBox(" 30 m ");
				_matchBox.PrecisionFields = new int[] { 1 };
				_matchBox.FieldMinValues[0] = 0.3;
				_matchBox.InputString = "6.1";
				_matchBox.Incremented += new IncDecBox.IncDecBoxEvent(MatchProximityIncremented);
				_matchBox.Decremented += new IncDecBox.IncDecBoxEvent(MatchProximityDecremented);
			}
			else
			{
				_matchBox = new IncDecBox(" 100 ft ");
				_matchBox.FieldMinValues[0] = 1;
				_matchBox.InputString = "20";
			}
			_matchBox.ReadOnly = false;
			_matchBox.Location = BaseGlobals.MultiAdjust(new Point(150, 105), true, true, false);
			_matchBox.BackColor = Color.White;
			_matchBox.WrapFields[0] = false;
			_matchBox.DisplaySIP = true;
			_matchBox.Font = mFont;
			_trackingTab.Controls.Add(_matchBox);

			// Same construction as the match box, with the same defaults and limits in each unit
			// system.
			if (QUATEVODriver.MetricUnits)
			{
				_mergeBox = new IncDecBox(" 30 m ");
				_mergeBox.PrecisionFields = new int[] { 1 };
				_mergeBox.FieldMinValues[0] = 0.3;
				_mergeBox.InputString = "6.1";
				_mergeBox.Incremented += new IncDecBox.IncDecBoxEvent(MergeProximityIncremented);
				_mergeBox.Decremented += new IncDecBox.IncDecBoxEvent(MergeProximityDecremented);
			}
			else
			{
				_mergeBox = new IncDecBox(" 100 ft ");
				_mergeBox.FieldMinValues[0] = 1;
				_mergeBox.InputString = "20";
			}
			_mergeBox.ReadOnly = false;
			_mergeBox.Location = BaseGlobals.MultiAdjust(new Point(150, 128), true, true, false);
			_mergeBox.BackColor = Color.White;
			_mergeBox.WrapFields[0] = false;
			_mergeBox.DisplaySIP = true;
			_mergeBox.Font = mFont;
			_trackingTab.Controls.Add(_mergeBox);

			_minTimeBox = new IncDecBox(" 2 s ");
			_minTimeBox.ReadOnly = false;
			_minTimeBox.Location = BaseGlobals.MultiAdjust(new Point(150, 172), true, true, false);
			_minTimeBox.PrecisionFields = new int[] { 2 };
			_minTimeBox.BackColor = Color.White;
			_minTimeBox.FieldMinValues[0] = 0.01;
			_minTimeBox.WrapFields[0] = false;
			_minTimeBox.InputString = "0.25";
			_minTimeBox.DisplaySIP = true;
			_minTimeBox.Font = mFont;
			_trackingTab.Controls.Add(_minTimeBox);

			_maxTimeBox = new IncDecBox(" 6 s ");
			_maxTimeBox.ReadOnly = false;
			_maxTimeBox.Location = BaseGlobals.MultiAdjust(new Point(150, 195), true, true, false);
			_maxTimeBox.PrecisionFields = new int[] { 2 };
			_maxTimeBox.BackColor = Color.White;
			_maxTimeBox.FieldMinValues[0] = 0.01;
			_maxTimeBox.WrapFields[0] = false;
			_maxTimeBox.InputString = "1.00";
			_maxTimeBox.DisplaySIP = true;
			_maxTimeBox.Font = mFont;
			_trackingTab.Controls.Add(_maxTimeBox);

			// The default of 35 mph corresponds to 56.3 kph (35 × 1.609 = 56.315). The metric box
			// snaps its steps to whole mph.
			if (QUATEVODriver.MetricUnits)
			{
				_passingBox = new IncDecBox("160 kph");
				_passingBox.PrecisionFields = new int[] { 1 };
				_passingBox.FieldMinValues[0] = 1.6;
				_passingBox.InputString = "56.3";
				_passingBox.Incremented += new IncDecBox.IncDecBoxEvent(PassingSpeedIncremented);
				_passingBox.Decremented += new IncDecBox.IncDecBoxEvent(PassingSpeedDecremented);
			}
			else
			{
				_passingBox = new IncDecBox("100 mph");
				_passingBox.FieldMinValues[0] = 1;
				_passingBox.InputString = "35";
			}
			_passingBox.ReadOnly = false;
			_passingBox.Location = BaseGlobals.MultiAdjust(new Point(150, 218), true, true, false);
			_passingBox.BackColor = Color.White;
			_passingBox.WrapFields[0] = false;
			_passingBox.DisplaySIP = true;
			_passingBox.Font = mFont;
			_trackingTab.Controls.Add(_passingBox);

			// The tracking captions use this unscaled font, and their rectangles are not passed
			// through MultiAdjust. TrackingTabPaint draws them.
			Font mFontDefaultSize = new Font("Tahoma", 8, FontStyle.Bold);

			_discoveryLbl = new CALDAVIOBaseLabel(new Rectangle(8, 15, 208, 14), false);
			_discoveryLbl.TextFont = mFontDefaultSize;
			_discoveryLbl.TextColor = Color.Black;
			_discoveryLbl.Text = QUATEVOStrings.STR("Vehicle Discovery");
			_discoveryLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterCenter;
			base.AddLabel(_discoveryLbl);

			_discoveryTimeLbl = new CALDAVIOBaseLabel(new Rectangle(8, 37, 150, 14), false);
			_discoveryTimeLbl.TextFont = mFontDefaultSize;
			_discoveryTimeLbl.TextColor = Color.Black;
			_discoveryTimeLbl.Text = QUATEVOStrings.STR("Discovery Time");
			_discoveryTimeLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterRight;
			base.AddLabel(_discoveryTimeLbl);

			_trackPointLbl = new CALDAVIOBaseLabel(new Rectangle(8, 65, 208, 14), false);
			_trackPointLbl.TextFont = mFontDefaultSize;
			_trackPointLbl.TextColor = Color.Black;
			_trackPointLbl.Text = QUATEVOStrings.STR("Vehicle Track Point");
			_trackPointLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterCenter;
			base.AddLabel(_trackPointLbl);

			_vitalityLbl = new CALDAVIOBaseLabel(new Rectangle(8, 85, 150, 14), false);
			_vitalityLbl.TextFont = mFontDefaultSize;
			_vitalityLbl.TextColor = Color.Black;
			_vitalityLbl.Text = QUATEVOStrings.STR("Vitality Requirement");
			_vitalityLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterRight;
			base.AddLabel(_vitalityLbl);

			_matchLbl = new CALDAVIOBaseLabel(new Rectangle(8, 108, 150, 14), false);
			_matchLbl.TextFont = mFontDefaultSize;
			_matchLbl.TextColor = Color.Black;
			_matchLbl.Text = QUATEVOStrings.STR("Match Proximity (+ or -)");
			_matchLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterRight;
			base.AddLabel(_matchLbl);

			_mergeLbl = new CALDAVIOBaseLabel(new Rectangle(8, 131, 150, 14), false);
			_mergeLbl.TextFont = mFontDefaultSize;
			_mergeLbl.TextColor = Color.Black;
			_mergeLbl.Text = QUATEVOStrings.STR("Merge Proximity");
			_mergeLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterRight;
			base.AddLabel(_mergeLbl);

			_extensionLbl = new CALDAVIOBaseLabel(new Rectangle(8, 155, 208, 14), false);
			_extensionLbl.TextFont = mFontDefaultSize;
			_extensionLbl.TextColor = Color.Black;
			_extensionLbl.Text = QUATEVOStrings.STR("Vehicle Tracker Extension");
			_extensionLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterCenter;
			base.AddLabel(_extensionLbl);

			_minTimeLbl = new CALDAVIOBaseLabel(new Rectangle(8, 175, 150, 14), false);
			_minTimeLbl.TextFont = mFontDefaultSize;
			_minTimeLbl.TextColor = Color.Black;
			_minTimeLbl.Text = QUATEVOStrings.STR("Minimum Time");
			_minTimeLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterRight;
			base.AddLabel(_minTimeLbl);

			_maxTimeLbl = new CALDAVIOBaseLabel(new Rectangle(8, 198, 150, 14), false);
			_maxTimeLbl.TextFont = mFontDefaultSize;
			_maxTimeLbl.TextColor = Color.Black;
			_maxTimeLbl.Text = QUATEVOStrings.STR("Maximum Time");
			_maxTimeLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterRight;
			base.AddLabel(_maxTimeLbl);

			_passingLbl = new CALDAVIOBaseLabel(new Rectangle(8, 221, 150, 14), false);
			_passingLbl.TextFont = mFontDefaultSize;
			_passingLbl.TextColor = Color.Black;
			_passingLbl.Text = QUATEVOStrings.STR("Passing Speed >");
			_passingLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterRight;
			base.AddLabel(_passingLbl);

			//Advanced Tab
			_advancedTab = new TabPage();
			_advancedTab.Paint += new PaintEventHandler(AdvancedTabPaint);
			_advancedTab.Enabled = true;
			_advancedTab.Location = BaseGlobals.MultiAdjust(new Point(4, 4), true, true, true);
			_advancedTab.Size = new Size(BaseGlobals.MultiAdjust(234, true, true), BaseGlobals.MultiAdjust(265, true, true));
			_advancedTab.Text = QUATEVOStrings.STR("Advanced");
			_advancedTab.MouseDown += new MouseEventHandler(TabControlMouseDown);

			// The feet box ranges from 10 to 99 and wraps. The metric box ranges from 3 to 32.2
			// with one decimal, and its default of 7.6 is 25 ft × 0.3048 = 7.62.
			_virtualLengthBox = new IncDecBox(QUATEVOStrings.STR(" 99 ft "));
			_virtualLengthBox.ReadOnly = false;
			_virtualLengthBox.Location = BaseGlobals.MultiAdjust(new Point(147, 30), true, true, false);
			_virtualLengthBox.InputString = "25";
			_virtualLengthBox.FieldMinValues[0] = 10;
			_virtualLengthBox.FieldMaxValues[0] = 99;
			_virtualLengthBox.BackColor = Color.White;
			_virtualLengthBox.WrapFields[0] = true;
			_virtualLengthBox.DisplaySIP = true;
			_advancedTab.Controls.Add(_virtualLengthBox);

			_virtualLengthBoxMetric = new IncDecBox(QUATEVOStrings.STR(" 99m "));
			_virtualLengthBoxMetric.ReadOnly = false;
			_virtualLengthBoxMetric.Location = BaseGlobals.MultiAdjust(new Point(147, 30), true, true, false);
			_virtualLengthBoxMetric.PrecisionFields = new int[] { 1 };
			_virtualLengthBoxMetric.InputString = "07.6";
			_virtualLengthBoxMetric.FieldMinValues[0] = 3;
			_virtualLengthBoxMetric.FieldMaxValues[0] = 32.2;
			_virtualLengthBoxMetric.BackColor = Color.White;
			_virtualLengthBoxMetric.WrapFields[0] = true;
			_virtualLengthBoxMetric.DisplaySIP = true;
			_virtualLengthBoxMetric.Incremented += new IncDecBox.IncDecBoxEvent(VirtualLengthMetricIncremented);
			_virtualLengthBoxMetric.Decremented += new IncDecBox.IncDecBoxEvent(VirtualLengthMetricDecremented);
			_advancedTab.Controls.Add(_virtualLengthBoxMetric);

			// The driver's units decide which length box is shown first.
			// UnitsComboSelectedIndexChanged swaps them later.
			if (QUATEVODriver.MetricUnits)
			{
				_virtualLengthBoxMetric.Visible = true;
				_virtualLengthBox.Visible = false;
			}
			else
			{
				_virtualLengthBox.Visible = true;
				_virtualLengthBoxMetric.Visible = false;
			}

			// The WWDI timer has three digits, ranges from 0 to 600 and wraps.
			_WWDITimerBox = new IncDecBox(QUATEVOStrings.STR(" 999s "));
			_WWDITimerBox.ReadOnly = false;
			_WWDITimerBox.Location = BaseGlobals.MultiAdjust(new Point(147, 60), true, true, false);
			_WWDITimerBox.InputString = "000";
			_WWDITimerBox.BackColor = Color.White;
			_WWDITimerBox.FieldMinValues[0] = 0;
			_WWDITimerBox.FieldMaxValues[0] = 600;
			_WWDITimerBox.WrapFields[0] = true;
			_WWDITimerBox.DisplaySIP = true;
			_advancedTab.Controls.Add(_WWDITimerBox);

			// The On and Off thresholds limit each other. A step on either box, or focus entering
			// either box, resets the other box's limit so that Off stays below On. The defaults of
			// 1 and 0 are the smallest pair that meets this rule.
			_WWDIOnThresholdBox = new IncDecBox(" 9999 ");
			_WWDIOnThresholdBox.ReadOnly = false;
			_WWDIOnThresholdBox.Location = BaseGlobals.MultiAdjust(new Point(147, 90), true, true, false);
			_WWDIOnThresholdBox.InputString = "0001";
			_WWDIOnThresholdBox.BackColor = Color.White;
			_WWDIOnThresholdBox.WrapFields[0] = false;
			_WWDIOnThresholdBox.DisplaySIP = true;
			_WWDIOnThresholdBox.Incremented += new IncDecBox.IncDecBoxEvent(WWDIOnThresholdBoxNewValue);
			_WWDIOnThresholdBox.Decremented += new IncDecBox.IncDecBoxEvent(WWDIOnThresholdBoxNewValue);
			_WWDIOnThresholdBox.GotFocus += new EventHandler(WWDIThresholdBoxGotFocus);
			_advancedTab.Controls.Add(_WWDIOnThresholdBox);

			_WWDIOffThresholdBox = new IncDecBox(" 9999 ");
			_WWDIOffThresholdBox.ReadOnly = false;
			_WWDIOffThresholdBox.Location = BaseGlobals.MultiAdjust(new Point(147, 120), true, true, false);
			_WWDIOffThresholdBox.InputString = "0000";
			_WWDIOffThresholdBox.BackColor = Color.White;
			_WWDIOffThresholdBox.WrapFields[0] = false;
			_WWDIOffThresholdBox.DisplaySIP = true;
			_WWDIOffThresholdBox.Incremented += new IncDecBox.IncDecBoxEvent(WWDIOffThresholdBoxNewValue);
			_WWDIOffThresholdBox.Decremented += new IncDecBox.IncDecBoxEvent(WWDIOffThresholdBoxNewValue);
			_WWDIOffThresholdBox.GotFocus += new EventHandler(WWDIThresholdBoxGotFocus);
			_advancedTab.Controls.Add(_WWDIOffThresholdBox);

			//Add the tabs to the tab control
			_settingsTabCtrl.Size = new Size(BaseGlobals.MultiAdjust(234, true, true), BaseGlobals.MultiAdjust(265, true, true));

			if (!BaseGlobals.FullFramework)
			{
				_tabCtrlPanel.Location = BaseGlobals.MultiAdjust(new Point(0, 0), true, true, true);
			}

			_settingsTabCtrl.Font = mFont;
			_settingsTabCtrl.Controls.Add(_generalTab);
			_settingsTabCtrl.Controls.Add(_commTab);
			// The advanced tab is attached only when BackdoorEnabled is true. The tracking tab
			// also needs the "Extended" edition. The controls on hidden tabs are still loaded, and
			// their values still go into the SM0 comparison and save.
			if (QUATEVODriver.BackdoorEnabled)
			{
				_settingsTabCtrl.Controls.Add(_advancedTab);
				if (QUATEVODriver._sensorEdition == "Extended")
				{
					_settingsTabCtrl.Controls.Add(_trackingTab);
				}
			}
			_tabCtrlPanel.Controls.Add(_settingsTabCtrl);
			base.Controls.Add(_tabCtrlPanel);

			//Save | Undo | Cancel buttons
			Point mButtonPoint;
			// The button row sits at a different height on the full framework than on the other
			// platform.
			if (BaseGlobals.FullFramework)
			{
				mButtonPoint = new Point(24, 275);
			}
			else
			{
				mButtonPoint = new Point(24, 264 + 3);
			}
			_buttons = new OKUndoCancel(mButtonPoint, this);
			// Every button in the row, and the Cancel routed from OnClosing, is handled by
			// OKUndoCancelClick.
			_buttons.OKUndoCancelClick += new OKUndoCancel.OKUndoCancelEvent(OKUndoCancelClick);

			//Init variables
			_curPort = QUATEVOStrings.STR("Unknown");
			_config0Msg = null;
			_config1Msg = null;
			_config2Msg = null;
			_curRS485Baud = -1;
			_curRS232Baud = -1;
			_origRS485Baud = -1;
			_origRS232Baud = -1;
			_loadFailure = false;

			//Query the sensor and load combo/text boxes
			if (!QueryCurrentSettings())
			{
				_loadFailure = true;
				Cursor.Current = Cursors.Default;
				return;
			}

			Cursor.Current = Cursors.Default;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		public bool LoadFailure
		{
			get
			{
				return _loadFailure;
			}
		}

		/// <summary>
		/// True when any compared general, communication or advanced field differs from the cached
		/// replies. Cancel uses it to decide whether to ask before closing. It returns false
		/// whenever the S01 reply is missing, even if other replies are loaded.
		/// </summary>
		public bool ChangesMade
		{
			get
			{
				bool change = false;

				//Sensor response from last query is required to compare results
				//So, if query failed just return false
				if (_config1Msg == null)
				{
					return change;
				}

				// The push entry of interest is the first one with message type 'X' and index 'A'.
				// If the array is null or has no such entry, only the port index is compared.
				PushSettings[] myPushSettings = _config1Msg.PushSettingsControl;
				PushSettings pushAMsg = null;
				if (myPushSettings != null)
				{
					for (int i = 0; i < myPushSettings.Length; i++)
					{
						if (myPushSettings[i] != null && myPushSettings[i].MessageType == 'X' && myPushSettings[i].MessageIndex == 'A')
						{
							pushAMsg = myPushSettings[i];
							break;
						}
					}
				}

				// Units are compared as display text, using the same localized names the load step
				// matches against the reply.
				if (!_config1Msg.Units.Equals(_unitsCombo.Text) ||
					(pushAMsg != null && pushAMsg.Enabled != _pushCheckbox.Checked) || _pushPort != _pushCombo.SelectedIndex)
				{
					change = true;
				}

				if (_config0Msg != null)
				{
					// The ID is padded before comparing, so a value of 12 becomes "0012" and is
					// checked against the trimmed reply. The baud rates are compared as combo
					// indexes through BaudIndex.
					if (!_config0Msg.SerialNumber.Trim().Equals(_serNumBox.Text) ||
						!_config0Msg.Description.Trim().Equals(_descriptionBox.Text) || !_config0Msg.Location.Trim().Equals(_locationBox.Text) ||
						!_config0Msg.MultiDropID.Trim().Equals(_idBox.FieldValues[0].ToString().PadLeft(4, '0')) ||
						(BaudIndex(_config0Msg.RS232_BaudRate) != _rs232BaudCombo.SelectedIndex) ||
						(BaudIndex(_config0Msg.RS485_BaudRate) != _rs485BaudCombo.SelectedIndex))
					{
						change = true;
					}
				}

				if (_config2Msg != null)
				{
					// The delays are compared as text, so the box must show the reply's exact
					// characters to count as unchanged.
					if (_config2Msg.RFChannel != _rfChannelCombo.SelectedIndex || !_rs485DelayBox.InputString.Trim().Equals(_config2Msg.RS485Delay) || !_rs232DelayBox.InputString.Trim().Equals(_config2Msg.RS232Delay) || _replayCombo.SelectedIndex != _config2Msg.SourceMode)
					{
						change = true;
					}
				}

				if (_sn0Msg != null)
				{
					// Only the feet box is compared for the virtual length. The metric box reaches
					// it through its step handlers.
					if (_sn0Msg.VirtualLength != _virtualLengthBox.FieldValues[0] || _sn0Msg.WWDITimer != _WWDITimerBox.FieldValues[0] ||
						_sn0Msg.WWDIOnThreshold != _WWDIOnThresholdBox.FieldValues[0] || _sn0Msg.WWDIOffThreshold != _WWDIOffThresholdBox.FieldValues[0])
					{
						change = true;
					}
				}

				return change;
			}
		}

		/// <summary>
		/// Maps a baud rate to its position in the baud combos, which list 9600 to 115200 as 0 to
		/// 4. A faster or unknown rate gives -1, which clears the selection.
		/// </summary>
		private int BaudIndex(SerialComm.Baud baudRate)
		{
			// The combos stop at 115200, so the three faster rates fall through to -1 with unknown
			// values.
			switch (baudRate)
			{
				case SerialComm.Baud.bps9600:
					return 0;
				case SerialComm.Baud.bps19200:
					return 1;
				case SerialComm.Baud.bps38400:
					return 2;
				case SerialComm.Baud.bps57600:
					return 3;
				case SerialComm.Baud.bps115200:
					return 4;
				case SerialComm.Baud.bps230400:
				case SerialComm.Baud.bps460800:
				case SerialComm.Baud.bps921600:
				default:
					return -1;
			}
		}

		/// <summary>
		/// A close this form did not start, such as from the title bar, goes through the Cancel
		/// path first, and that path may ask whether to discard changes. When the technician
		/// agrees, that path sets _closeMe and calls Close; otherwise the close is cancelled here.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			if (!_closeMe)
			{
				OKUndoCancelClick(OKUndoCancel.OKUndoCancelResult.Cancel);
			}
			if (_closeMe)
			{
				base.OnClosing(e);
				return;
			}
			e.Cancel = true;
		}

		/// <summary>
		/// Double-buffered paint: the background and child controls are painted into _bitmap, and
		/// the bitmap is copied to the screen in one draw. OnPaintBackground allocates _bitmap at
		/// the form's size on first use, so it has to run before this method.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics gx = Graphics.FromImage(_bitmap);
			PaintEventArgs pevent = new PaintEventArgs(gx, e.ClipRectangle);

			gx.Clear(this.BackColor);
			base.OnPaintBackground(pevent);
			base.OnPaint(pevent);	//paint all the controls
			e.Graphics.DrawImage(_bitmap, 0, 0);

			gx.Dispose();
		}

		/// <summary>
		/// Paints the background only into the off-screen bitmap. The screen receives it when
		/// OnPaint copies the bitmap.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (_bitmap == null)
			{
				_bitmap = new Bitmap(Width, Height);
			}

			Graphics gx = Graphics.FromImage(_bitmap);
			PaintEventArgs pevent = new PaintEventArgs(gx, e.ClipRectangle);
			base.OnPaintBackground(pevent);
			gx.Dispose();
		}

		/// <summary>
		/// Fills the controls from four replies in a fixed order, S0, S01, S02 and then SN0,
		/// followed by the port query. A step runs only while its cached reply is null and every
		/// step before it succeeded, so the first failure skips the rest and resets that reply to
		/// null. On any failure it shows one error dialog and returns false.
		/// </summary>
		private bool QueryCurrentSettings()
		{
			bool success = true;
			int baudIndex;

			if (_config0Msg == null)
			{
				_config0Msg = new S0_GetConfigSettingsMsg();
				if (_config0Msg.Communicate())
				{
					_serNumBox.Text = _config0Msg.SerialNumber.Trim();
					// A reply ID of "7" becomes "0007", matching the padding used when comparing
					// and saving.
					_idBox.InputString = _config0Msg.MultiDropID.Trim().PadLeft(4, '0');
					_descriptionBox.Text = _config0Msg.Description.Trim();
					_locationBox.Text = _config0Msg.Location.Trim();
					// The cur and orig fields both hold combo indexes, so the comparison at save
					// time sees only a changed rate.
					_curRS232Baud = _rs232BaudCombo.SelectedIndex = (baudIndex = BaudIndex(_config0Msg.RS232_BaudRate));
					_curRS485Baud = _rs485BaudCombo.SelectedIndex = (baudIndex = BaudIndex(_config0Msg.RS485_BaudRate));
					_origRS485Baud = BaudIndex(_config0Msg.RS485_BaudRate);
					_origRS232Baud = BaudIndex(_config0Msg.RS232_BaudRate);
				}
				else
				{
					success = false;
					_config0Msg = null;
				}
			}

			if (_config1Msg == null)
			{
				if (success)
				{
					_config1Msg = new S01_GetConfigSettingsMsg();
					if (_config1Msg.Communicate())
					{
						// A units text that matches neither localized name leaves the combo with
						// no selection. Selecting Metric here fires
						// UnitsComboSelectedIndexChanged, which rebuilds the distance and speed
						// boxes before the SN0 step fills them.
						if (_config1Msg.Units == QUATEVOStrings.STR("English"))
						{
							_unitsCombo.SelectedIndex = 0;
						}
						else if (_config1Msg.Units == QUATEVOStrings.STR("Metric"))
						{
							_unitsCombo.SelectedIndex = 1;
						}
						else
						{
							_unitsCombo.SelectedIndex = -1;
						}

						PushSettings[] myPushSettings = _config1Msg.PushSettingsControl;
						if (myPushSettings != null)
						{
							// The first type 'X', index 'A' entry sets the push controls: port B
							// selects index 1, port A selects index 0, and any other port clears
							// the selection.
							for (int i = 0; i < myPushSettings.Length; i++)
							{
								if (myPushSettings[i] != null && myPushSettings[i].MessageType == 'X' && myPushSettings[i].MessageIndex == 'A')
								{
									if (myPushSettings[i].OutputPort == PushSettings.PushPort.PortB)
									{
										_pushCombo.SelectedIndex = 1;
									}
									else if (myPushSettings[i].OutputPort == PushSettings.PushPort.PortA)
									{
										_pushCombo.SelectedIndex = 0;
									}
									else
									{
										_pushCombo.SelectedIndex = -1;
									}

									_pushCheckbox.Checked = myPushSettings[i].Enabled;
									break;
								}
							}
						}

						//store off the original for change detection
						_pushPort = _pushCombo.SelectedIndex;
					}
					else
					{
						success = false;
						_config1Msg = null;
					}
				}
			}

			if (_config2Msg == null)
			{
				if (success)
				{
					_config2Msg = new S02_GetConfigSettingsMsg();
					if (_config2Msg.Communicate())
					{
						//Retrieve RF Channel setting
						if (_config2Msg.RFChannel < _rfChannelCombo.Items.Count)
						{
							_rfChannelCombo.SelectedIndex = _config2Msg.RFChannel;
						}
						else
						{
							_rfChannelCombo.SelectedIndex = -1;
						}

						//Retrieve RS485 and RS232 time delays
						_rs485DelayBox.InputString = _config2Msg.RS485Delay;
						_rs232DelayBox.InputString = _config2Msg.RS232Delay;

						//Replay setting
						if (_config2Msg.SourceMode < _replayCombo.Items.Count)
						{
							_replayCombo.SelectedIndex = _config2Msg.SourceMode;
						}

						if (_config2Msg.SimpleProtocolEnabled)
						{
							_simpleSwitch.SwitchState = true;
						}
						else
						{
							_simpleSwitch.SwitchState = false;
						}
					}
					else
					{
						success = false;
						_config2Msg = null;
					}
				}
			}

			if (_sn0Msg == null)
			{
				if (success)
				{
					_sn0Msg = new SN0_GetADAlgorithmParametersMsg();
					if (_sn0Msg.Communicate())
					{
						// Keeps the last two digits: 7 gives "007" and then "07", while 25 gives
						// "0025" and then "25". The metric box gets the same length in metres: 25
						// × 0.3048 = 7.62, shown as "07.6".
						string zeroPad = "00" + _sn0Msg.VirtualLength;
						_virtualLengthBox.InputString = zeroPad.Substring(zeroPad.Length - 2);
						_virtualLengthBoxMetric.InputString = (_sn0Msg.VirtualLength * 0.3048f).ToString("00.0");

						// The timer is padded to three digits and the thresholds to four, the same
						// way, so a value of 5 shows as "005" or "0005".
						string wwdiPad = "000" + _sn0Msg.WWDITimer;
						_WWDITimerBox.InputString = wwdiPad.Substring(wwdiPad.Length - 3);

						string wwdiOnPad = "0000" + _sn0Msg.WWDIOnThreshold;
						_WWDIOnThresholdBox.InputString = wwdiOnPad.Substring(wwdiOnPad.Length - 4);

						string wwdiOffPad = "0000" + _sn0Msg.WWDIOffThreshold;
						_WWDIOffThresholdBox.InputString = wwdiOffPad.Substring(wwdiOffPad.Length - 4);

						_discoveryBox.InputString = _sn0Msg.TrackerDiscoveryTime.ToString("0.00");
						_vitalityBox.InputString = _sn0Msg.TrackPointVitality.ToString();
						_minTimeBox.InputString = _sn0Msg.TrackerMinExtension.ToString("0.00");
						_maxTimeBox.InputString = _sn0Msg.TrackerMaxExtension.ToString("0.00");

						// Branches on the driver's units setting. Feet and mph are converted with
						// 0.3048 and 1.6093, and 0.05 is added before formatting. For example, 20
						// ft gives 6.096 + 0.05 = 6.146, and 35 mph gives 56.3255 + 0.05 =
						// 56.3755.
						if (QUATEVODriver.MetricUnits)
						{
							_matchBox.InputString = ((_sn0Msg.TrackerMatchProximity * 0.3048) + 0.05).ToString();
							_mergeBox.InputString = ((_sn0Msg.TrackerMergeProximity * 0.3048) + 0.05).ToString();
							_passingBox.InputString = ((_sn0Msg.TrackerPassingSpeed * 1.6093) + 0.05).ToString();
						}
						else
						{
							_matchBox.InputString = _sn0Msg.TrackerMatchProximity.ToString();
							_mergeBox.InputString = _sn0Msg.TrackerMergeProximity.ToString();
							_passingBox.InputString = _sn0Msg.TrackerPassingSpeed.ToString();
						}
					}
					else
					{
						success = false;
						_sn0Msg = null;
					}
				}
			}

			// The port query runs only after all four replies have arrived, and its failure
			// triggers the same error dialog.
			if (success)
			{
				success = QueryCurrentPort();
			}

			if (!success)
			{
				MessageDlg msgForm = new MessageDlg(QUATEVOStrings.STR("Failed to retrieve current sensor settings!"), MessageDlg.MessageDlgType.RESULT_OK, true, ActualBounds, 0, 180, 100);
				msgForm.Text = QUATEVOStrings.STR("Query failed...");
				msgForm.Icon = IconCE;
				Cursor.Current = Cursors.Default;
				msgForm.ShowDialog();
			}

			return success;
		}

		/// <summary>
		/// Asks which port the sensor is answering on, with Retries set to 2. On success, _curPort
		/// drives the arrow in CommTabPaint and the local baud switch in SaveCurrentSettings; on
		/// failure it keeps its previous value.
		/// </summary>
		private bool QueryCurrentPort()
		{
			SH_GetConnectionPortMsg getConnection = new SH_GetConnectionPortMsg();
			getConnection.RequestPacket.Retries = 2;
			if (getConnection.Communicate())
			{
				_curPort = getConnection.Port;
				return true;
			}
			return false;
		}

		/// <summary>
		/// UpdateUpgradeOS closes at once. Cancel asks first only when ChangesMade is true, and it
		/// stays open on No. OK closes only when SaveCurrentSettings returns true. Undo reloads
		/// every control from the cached replies without querying the sensor again.
		/// </summary>
		private void OKUndoCancelClick(OKUndoCancel.OKUndoCancelResult result)
		{
			if (result == OKUndoCancel.OKUndoCancelResult.UpdateUpgradeOS || result == OKUndoCancel.OKUndoCancelResult.Cancel)
			{
				if (ChangesMade && result == OKUndoCancel.OKUndoCancelResult.Cancel)
				{
					MessageDlg msgForm = new MessageDlg(QUATEVOStrings.STR("Close without saving changes?"), MessageDlg.MessageDlgType.YES_NO, true, ActualBounds);
					msgForm.Text = QUATEVOStrings.STR("Close?");
					msgForm.Icon = IconCE;
					msgForm.ShowDialog();
					if (!msgForm.Result)
					{
						return;
					}
				}
				// _closeMe is set before Close so that OnClosing lets this close through instead
				// of cancelling it.
				_closeMe = true;
				base.Close();
			}
			else if (result == OKUndoCancel.OKUndoCancelResult.OK)
			{//just close after saved
				if (SaveCurrentSettings())
				{
					_closeMe = true;
					base.Close();
				}
			}
			else if (result == OKUndoCancel.OKUndoCancelResult.Undo)
			{ //reset all contents back to sensor state
				if (_config0Msg != null)
				{
					_serNumBox.Text = _config0Msg.SerialNumber.Trim();
					_idBox.InputString = _config0Msg.MultiDropID.PadLeft(4, '0');
					_descriptionBox.Text = _config0Msg.Description.Trim();
					_locationBox.Text = _config0Msg.Location.Trim();
					_rs232BaudCombo.SelectedIndex = BaudIndex(_config0Msg.RS232_BaudRate);
					_rs485BaudCombo.SelectedIndex = BaudIndex(_config0Msg.RS485_BaudRate);
				}

				if (_config1Msg != null)
				{
					// Changing the units index here can fire the units handler, which rebuilds the
					// tracking boxes before the SN0 block refills them.
					if (_config1Msg.Units == QUATEVOStrings.STR("English"))
					{
						_unitsCombo.SelectedIndex = 0;
					}
					else if (_config1Msg.Units == QUATEVOStrings.STR("Metric"))
					{
						_unitsCombo.SelectedIndex = 1;
					}
					else
					{
						_unitsCombo.SelectedIndex = -1;
					}

					PushSettings[] myPushSettings = _config1Msg.PushSettingsControl;
					// Push controls are restored only when the type 'X', index 'A' entry exists.
					// The port comes from the index captured at load, not from the entry.
					for (int i = 0; i < myPushSettings.Length; i++)
					{
						if (myPushSettings[i] != null && myPushSettings[i].MessageType == 'X' && myPushSettings[i].MessageIndex == 'A')
						{
							_pushCombo.SelectedIndex = _pushPort;
							_pushCheckbox.Checked = myPushSettings[i].Enabled;
							break;
						}
					}
				}

				if (_config2Msg != null)
				{
					//Retrieve RF Channel setting
					if (_config2Msg.RFChannel < _rfChannelCombo.Items.Count)
					{
						_rfChannelCombo.SelectedIndex = _config2Msg.RFChannel;
					}
					else
					{
						_rfChannelCombo.SelectedIndex = -1;
					}

					//Retrieve RS485 and RS232 time delays
					_rs485DelayBox.InputString = _config2Msg.RS485Delay;
					_rs232DelayBox.InputString = _config2Msg.RS232Delay;

					//Replay setting
					if (_config2Msg.SourceMode < _replayCombo.Items.Count)
					{
						_replayCombo.SelectedIndex = _config2Msg.SourceMode;
					}
					else
					{
						_replayCombo.SelectedIndex = -1;
					}

					_simpleSwitch.SwitchState = _config2Msg.SimpleProtocolEnabled;
				}

				if (_sn0Msg != null)
				{
					string zeroPad = "00" + _sn0Msg.VirtualLength;
					_virtualLengthBox.InputString = zeroPad.Substring(zeroPad.Length - 2);
					_virtualLengthBoxMetric.InputString = (_sn0Msg.VirtualLength * 0.3048f).ToString("00.0");

					string wwdiPad = "000" + _sn0Msg.WWDITimer;
					_WWDITimerBox.InputString = wwdiPad.Substring(wwdiPad.Length - 3);

					// The threshold limits left by earlier edits are widened to 0–9999 before the
					// stored pair is written back. WWDIThresholdBoxGotFocus narrows them again
					// from the new pair.
					_WWDIOnThresholdBox.Adjust = false;
					_WWDIOffThresholdBox.Adjust = false;
					_WWDIOnThresholdBox.FieldMinValues[0] = 0;
					_WWDIOffThresholdBox.FieldMinValues[0] = 0;
					_WWDIOnThresholdBox.FieldMaxValues[0] = 9999;
					_WWDIOffThresholdBox.FieldMaxValues[0] = 9999;
					_WWDIOnThresholdBox.Adjust = true;
					_WWDIOffThresholdBox.Adjust = true;

					string wwdiOnPad = "0000" + _sn0Msg.WWDIOnThreshold;
					_WWDIOnThresholdBox.InputString = wwdiOnPad.Substring(wwdiOnPad.Length - 4);

					string wwdiOffPad = "0000" + _sn0Msg.WWDIOffThreshold;
					_WWDIOffThresholdBox.InputString = wwdiOffPad.Substring(wwdiOffPad.Length - 4);

					_discoveryBox.InputString = _sn0Msg.TrackerDiscoveryTime.ToString("0.00");
					_vitalityBox.InputString = _sn0Msg.TrackPointVitality.ToString();
					_minTimeBox.InputString = _sn0Msg.TrackerMinExtension.ToString("0.00");
					_maxTimeBox.InputString = _sn0Msg.TrackerMaxExtension.ToString("0.00");

					// As loaded, in the units of the boxes the restored units combo has built.
					if (_unitsCombo.SelectedIndex == 1)
					{
						_matchBox.InputString = ((_sn0Msg.TrackerMatchProximity * 0.3048) + 0.05).ToString();
						_mergeBox.InputString = ((_sn0Msg.TrackerMergeProximity * 0.3048) + 0.05).ToString();
						_passingBox.InputString = ((_sn0Msg.TrackerPassingSpeed * 1.6093) + 0.05).ToString();
					}
					else
					{
						_matchBox.InputString = _sn0Msg.TrackerMatchProximity.ToString();
						_mergeBox.InputString = _sn0Msg.TrackerMergeProximity.ToString();
						_passingBox.InputString = _sn0Msg.TrackerPassingSpeed.ToString();
					}
				}

				//redraw
				Invalidate();
			}
		}

		/// <summary>
		/// Draws the general-tab captions at fixed, unscaled positions. Each caption sits two or
		/// three pixels below the top of its control.
		/// </summary>
		private void GeneralTabPaint(object sender, PaintEventArgs e)
		{
			Color textColor = Color.Black;
			Font mFont = new Font("Tahoma", 8, FontStyle.Bold);

			//Serial Number
			BaseGlobals.DrawString(e.Graphics, QUATEVOStrings.STR("Serial Number"), mFont, textColor, 2, 21, false);
			//ID
			BaseGlobals.DrawString(e.Graphics, QUATEVOStrings.STR("Sensor ID"), mFont, textColor, 20, 50, false);
			//Description
			BaseGlobals.DrawString(e.Graphics, QUATEVOStrings.STR("Description"), mFont, textColor, 17, 79, false);
			//Location
			BaseGlobals.DrawString(e.Graphics, QUATEVOStrings.STR("Location"), mFont, textColor, 33, 107, false);
			//RF Channel
			BaseGlobals.DrawString(e.Graphics, QUATEVOStrings.STR("RF Channel"), mFont, textColor, 18, 136, false);
			//Units
			BaseGlobals.DrawString(e.Graphics, QUATEVOStrings.STR("Units"), mFont, textColor, 55, 165, false);
			//Source
			BaseGlobals.DrawString(e.Graphics, QUATEVOStrings.STR("Source"), mFont, textColor, 45, 194, false);
		}

		/// <summary>
		/// Draws two etched group frames by pairing a gray outline with a white one offset by one
		/// pixel. Each frame leaves a gap in its top edge where its title goes. It then draws the
		/// row captions, the arrow for the active port and the simple-protocol caption.
		/// </summary>
		private void CommTabPaint(object sender, PaintEventArgs e)
		{
			//Baud Rate group box
			Color textColor = Color.Black;
			Font mFont = new Font("Tahoma", 8, FontStyle.Bold);
			Color hilightColor = Color.FromArgb(128, 128, 128);
			BaseGlobals.DrawLine(e.Graphics, hilightColor, 7, 18, 7, 96, false); //left line
			BaseGlobals.DrawLine(e.Graphics, hilightColor, 7, 96, 215, 96, false); //bottom line
			BaseGlobals.DrawLine(e.Graphics, hilightColor, 215, 96, 215, 18, false); //right line
			BaseGlobals.DrawLine(e.Graphics, hilightColor, 7, 18, 14, 18, false); //label to corner
			BaseGlobals.DrawLine(e.Graphics, hilightColor, 80, 18, 215, 18, false); //corner to end

			hilightColor = Color.White;
			BaseGlobals.DrawLine(e.Graphics, hilightColor, 8, 19, 8, 95, false); //left line
			BaseGlobals.DrawLine(e.Graphics, hilightColor, 8, 95, 214, 95, false); //bottom line
			BaseGlobals.DrawLine(e.Graphics, hilightColor, 214, 95, 214, 19, false); //right line
			BaseGlobals.DrawLine(e.Graphics, hilightColor, 8, 19, 14, 19, false); //label to corner
			BaseGlobals.DrawLine(e.Graphics, hilightColor, 80, 19, 214, 19, false); //corner to end

			//Port 1
			BaseGlobals.DrawString(e.Graphics, QUATEVOStrings.STR("Baud Rate"), mFont, textColor, 17, 10, false);
			BaseGlobals.DrawString(e.Graphics, QUATEVOStrings.STR("Port") + "1", mFont, textColor, 42, 35, false);
			//Port 2
			BaseGlobals.DrawString(e.Graphics, QUATEVOStrings.STR("Port") + "2", mFont, textColor, 42, 60, false);

			//Response Delay group box
			hilightColor = Color.FromArgb(128, 128, 128);
			BaseGlobals.DrawLine(e.Graphics, hilightColor, 7, 114, 7, 189, false); //left line
			BaseGlobals.DrawLine(e.Graphics, hilightColor, 7, 189, 215, 189, false); //bottom line
			BaseGlobals.DrawLine(e.Graphics, hilightColor, 215, 189, 215, 114, false); //right line
			BaseGlobals.DrawLine(e.Graphics, hilightColor, 7, 114, 14, 114, false); //label to corner
			BaseGlobals.DrawLine(e.Graphics, hilightColor, 113, 114, 215, 114, false); //corner to end

			hilightColor = Color.White;
			BaseGlobals.DrawLine(e.Graphics, hilightColor, 8, 115, 8, 188, false); //left line
			BaseGlobals.DrawLine(e.Graphics, hilightColor, 8, 188, 214, 188, false); //bottom line
			BaseGlobals.DrawLine(e.Graphics, hilightColor, 214, 188, 214, 115, false); //right line
			BaseGlobals.DrawLine(e.Graphics, hilightColor, 8, 115, 14, 115, false); //label to corner
			BaseGlobals.DrawLine(e.Graphics, hilightColor, 113, 115, 214, 115, false); //corner to end

			//Port 1
			BaseGlobals.DrawString(e.Graphics, QUATEVOStrings.STR("Response Delay"), mFont, textColor, 17, 106, false);
			BaseGlobals.DrawString(e.Graphics, QUATEVOStrings.STR("Port") + "1 (ms)", mFont, textColor, 35, 132, false);
			//Port 2
			BaseGlobals.DrawString(e.Graphics, QUATEVOStrings.STR("Port") + "2 (ms)", mFont, textColor, 35, 156, false);

			//Active connection port
			switch (_curPort)
			{
				case "RS-485":
					BaseGlobals.DrawIcon(e.Graphics, _iconCurPort, 183, 33 + 25, false);
					break;
				case "RS-232":
					BaseGlobals.DrawIcon(e.Graphics, _iconCurPort, 183, 33, false);
					break;
			}

			BaseGlobals.DrawString(e.Graphics, QUATEVOStrings.STR("Remove Multi-drop Prefix"), mFont, textColor, 12, 200, false);
		}

		/// <summary>
		/// Draws the ten tracking captions created in the constructor onto the tracking tab's
		/// surface.
		/// </summary>
		private void TrackingTabPaint(object sender, PaintEventArgs e)
		{
			_discoveryLbl.OnDraw(e.Graphics, false);
			_discoveryTimeLbl.OnDraw(e.Graphics, false);
			_trackPointLbl.OnDraw(e.Graphics, false);
			_vitalityLbl.OnDraw(e.Graphics, false);
			_matchLbl.OnDraw(e.Graphics, false);
			_mergeLbl.OnDraw(e.Graphics, false);
			_extensionLbl.OnDraw(e.Graphics, false);
			_minTimeLbl.OnDraw(e.Graphics, false);
			_maxTimeLbl.OnDraw(e.Graphics, false);
			_passingLbl.OnDraw(e.Graphics, false);
		}

		private void AdvancedTabPaint(object sender, PaintEventArgs e)
		{
			Color textColor = Color.Black;
			Font mFont = new Font("Tahoma", 8, FontStyle.Bold);

			// Captions move 2 pixels right on the other platform.
			int xShift = 0;
			if (!BaseGlobals.FullFramework)
			{
				xShift = 2;
			}

			//Calibration Settings
			BaseGlobals.DrawString(e.Graphics, QUATEVOStrings.STR("Calibration Settings"), mFont, textColor, xShift + 50, 3, false);

			//Virtual Vehicle Length
			BaseGlobals.DrawString(e.Graphics, QUATEVOStrings.STR("Virtual Vehicle Length"), mFont, textColor, xShift, 33, false);
			//WWDI Timer
			BaseGlobals.DrawString(e.Graphics, QUATEVOStrings.STR("WWDI Timer"), mFont, textColor, xShift, 63, false);
			//WWDI On Threshold
			BaseGlobals.DrawString(e.Graphics, QUATEVOStrings.STR("WWDI On Threshold"), mFont, textColor, xShift, 93, false);
			//WWDI Off Threshold
			BaseGlobals.DrawString(e.Graphics, QUATEVOStrings.STR("WWDI Off Threshold"), mFont, textColor, xShift, 123, false);
		}

		/// <summary>
		/// Writes each changed group in a fixed order: units and push (S11), source settings (S12),
		/// algorithm and tracking parameters (SM0), then identity and baud rates (S1). The local
		/// serial link and the stored baud are switched only after all four groups, and the flash
		/// save comes last. Returns false, leaving the dialog open, when the delay check fails, the
		/// technician declines a retry or the flash save fails. Groups written before that point
		/// stay on the sensor but are not saved to flash.
		/// </summary>
		private bool SaveCurrentSettings()
		{
			bool change = false;
			// Combo index of the new rate for the local link. It stays -1 unless the active port's
			// rate changed in the S1 group.
			int newBaud = -1;
			SerialComm.Baud saveBaud = SerialComm.Baud.bps9600;     //default initialization only
			string baudKeyValue = QUATEVOStrings.STR("9600 bps");    //default initialization only

			// The boxes are read as integers. When the check fails, the Communication tab (index
			// 1) is selected and the first box that fails is focused before returning false.
			if (int.Parse(_rs232DelayBox.InputString) < 0 || int.Parse(_rs485DelayBox.InputString) < 2)
			{
				MessageDlg msgForm = new MessageDlg(QUATEVOStrings.STR("Minimum Response Delay settings are 10"), MessageDlg.MessageDlgType.RESULT_OK, true, ActualBounds);
				msgForm.Text = QUATEVOStrings.STR("Minimum...");
				msgForm.Icon = IconCE;
				msgForm.ShowDialog();
				_settingsTabCtrl.SelectedIndex = 1;
				if (int.Parse(_rs232DelayBox.InputString) < 0)
				{
					_rs232DelayBox.Focus();
				}
				else if (int.Parse(_rs485DelayBox.InputString) < 2)
				{
					_rs485DelayBox.Focus();
				}

				return false;
			}

			double discoveryTime;
			int vitality;
			double minTime;
			double maxTime;
			int match;
			int merge;
			int passing;

			// Units and push group. Its test matches the one in ChangesMade.
			if (_config1Msg != null)
			{
				PushSettings[] myPushSettings = _config1Msg.PushSettingsControl;
				PushSettings pushAMsg = null;
				for (int i = 0; i < myPushSettings.Length; i++)
				{
					if (myPushSettings[i] != null && myPushSettings[i].MessageType == 'X' && myPushSettings[i].MessageIndex == 'A')
					{
						pushAMsg = myPushSettings[i];
						break;
					}
				}

				if (!_config1Msg.Units.Equals(_unitsCombo.Text) ||
					(pushAMsg != null && pushAMsg.Enabled != _pushCheckbox.Checked) || _pushPort != _pushCombo.SelectedIndex)
				{
					//change setting here
					bool curState = true;
					// Retry loop used the same way by all four groups. Each pass builds the
					// set-message from the cached payload and sends it. The reply's ValidResponse
					// decides success; after an invalid reply, any answer other than Yes returns
					// false at once.
					while (curState)
					{
						Refresh();
						Cursor.Current = Cursors.WaitCursor;
						S11_SetConfigSettingsMsg configMsg = new S11_SetConfigSettingsMsg(_config1Msg.ResponsePacket.Payload);
						configMsg.Units = _unitsCombo.Text;
						if (pushAMsg != null)
						{
							pushAMsg.Enabled = _pushCheckbox.Checked;
							if (_pushCombo.SelectedIndex == 0)
							{
								pushAMsg.OutputPort = PushSettings.PushPort.PortA;
							}
							else if (_pushCombo.SelectedIndex == 1)
							{
								pushAMsg.OutputPort = PushSettings.PushPort.PortB;
							}
						}
						configMsg.Communicate();
						Cursor.Current = Cursors.Default;
						if (!configMsg.ValidResponse)
						{
							MessageDlg msgForm = new MessageDlg(QUATEVOStrings.STR("Failed to save!"), MessageDlg.MessageDlgType.RESULT_RETRY_CANCEL, true, ActualBounds);
							msgForm.Text = QUATEVOStrings.STR("Save failed...");
							msgForm.Icon = IconCE;
							if (msgForm.ShowDialog() != DialogResult.Yes)
							{
								curState = false;
								return curState;
							}
						}
						else
						{
							change = true;
							curState = false;

							// Updating the driver's units here decides, a few steps later, whether
							// the tracking boxes are read as metric and converted back to feet and
							// mph.
							if (_unitsCombo.Text == QUATEVOStrings.STR("Metric"))
							{
								QUATEVODriver.MetricUnits = true;
							}
							else
							{
								QUATEVODriver.MetricUnits = false;
							}
						}
					}
				}
			}

			if (_config2Msg != null)
			{
				// Unlike ChangesMade, the source group also compares the simple-protocol switch.
				if (_config2Msg.RFChannel != _rfChannelCombo.SelectedIndex || !_rs485DelayBox.InputString.Trim().Equals(_config2Msg.RS485Delay) || !_rs232DelayBox.InputString.Trim().Equals(_config2Msg.RS232Delay) || _replayCombo.SelectedIndex != _config2Msg.SourceMode
					|| _simpleSwitch.SwitchState != _config2Msg.SimpleProtocolEnabled)
				{
					//change setting here
					bool curState = true;
					while (curState)
					{
						Refresh();
						Cursor.Current = Cursors.WaitCursor;
						S12_SetConfigSettingsMsg configMsg = new S12_SetConfigSettingsMsg(_config2Msg.ResponsePacket.Payload);
						configMsg.RFChannel = _rfChannelCombo.SelectedIndex;
						configMsg.RS485Delay = _rs485DelayBox.InputString.Trim();
						configMsg.RS232Delay = _rs232DelayBox.InputString.Trim();
						// With no mode selected, SourceMode is not assigned on the message built
						// from the S02 payload.
						if (_replayCombo.SelectedIndex >= 0)
						{
							configMsg.SourceMode = _replayCombo.SelectedIndex;
						}
						configMsg.SimpleProtocolEnabled = _simpleSwitch.SwitchState;
						configMsg.Communicate();
						Cursor.Current = Cursors.Default;
						if (!configMsg.ValidResponse)
						{
							MessageDlg msgForm = new MessageDlg(QUATEVOStrings.STR("Failed to save!"), MessageDlg.MessageDlgType.RESULT_RETRY_CANCEL, true, ActualBounds);
							msgForm.Text = QUATEVOStrings.STR("Save failed...");
							msgForm.Icon = IconCE;
							if (msgForm.ShowDialog() != DialogResult.Yes)
							{
								curState = false;
								return curState;
							}
						}
						else
						{
							change = true;
							curState = false;
						}
					}
				}
			}

			discoveryTime = _discoveryBox.FieldFloatValues[0];
			vitality = _vitalityBox.FieldValues[0];
			minTime = _minTimeBox.FieldFloatValues[0];
			maxTime = _maxTimeBox.FieldFloatValues[0];
			match = _matchBox.FieldValues[0];
			merge = _mergeBox.FieldValues[0];
			passing = _passingBox.FieldValues[0];

			// Metric values are converted back to whole feet and mph by adding 0.5 before
			// truncating. For example, 6.1 m × 3.2803 = 20.01, which gives 20 ft, and 56.3 kph ×
			// 0.62137 = 34.98, which gives 35 mph.
			if (QUATEVODriver.MetricUnits)
			{
				match = (int)((_matchBox.FieldFloatValues[0] * 3.2803) + 0.5);
				merge = (int)((_mergeBox.FieldFloatValues[0] * 3.2803) + 0.5);
				passing = (int)((_passingBox.FieldFloatValues[0] * 0.62137) + 0.5);
			}

			if (_sn0Msg != null)
			{
				// The tracking values are compared in their saved units, with the distances and
				// speed in feet and mph. The virtual length comes from the feet box in either unit
				// system.
				if (_sn0Msg.VirtualLength != _virtualLengthBox.FieldValues[0] || _sn0Msg.WWDITimer != _WWDITimerBox.FieldValues[0] ||
					_sn0Msg.WWDIOnThreshold != _WWDIOnThresholdBox.FieldValues[0] || _sn0Msg.WWDIOffThreshold != _WWDIOffThresholdBox.FieldValues[0] ||
					_sn0Msg.TrackerDiscoveryTime != discoveryTime || _sn0Msg.TrackPointVitality != vitality || _sn0Msg.TrackerMinExtension != minTime ||
					_sn0Msg.TrackerMaxExtension != maxTime || _sn0Msg.TrackerMatchProximity != match || _sn0Msg.TrackerMergeProximity != merge ||
					_sn0Msg.TrackerPassingSpeed != passing)
				{
					//change setting here
					bool curState = true;
					while (curState)
					{
						Refresh();
						Cursor.Current = Cursors.WaitCursor;
						SM0_SetADAlgorithmParametersMsg configMsg = new SM0_SetADAlgorithmParametersMsg(_sn0Msg.ResponsePacket.Payload);
						configMsg.VirtualLength = _virtualLengthBox.FieldValues[0];
						configMsg.WWDITimer = _WWDITimerBox.FieldValues[0];
						configMsg.WWDIOnThreshold = _WWDIOnThresholdBox.FieldValues[0];
						configMsg.WWDIOffThreshold = _WWDIOffThresholdBox.FieldValues[0];

						configMsg.TrackerDiscoveryTime = discoveryTime;
						configMsg.TrackPointVitality = vitality;
						configMsg.TrackerMinExtension = minTime;
						configMsg.TrackerMaxExtension = maxTime;
						configMsg.TrackerMatchProximity = match;
						configMsg.TrackerMergeProximity = merge;
						configMsg.TrackerPassingSpeed = passing;

						configMsg.Communicate();
						Cursor.Current = Cursors.Default;
						if (!configMsg.ValidResponse)
						{
							MessageDlg msgForm = new MessageDlg(QUATEVOStrings.STR("Failed to save!"), MessageDlg.MessageDlgType.RESULT_RETRY_CANCEL, true, ActualBounds);
							msgForm.Text = QUATEVOStrings.STR("Save failed...");
							msgForm.Icon = IconCE;
							if (msgForm.ShowDialog() != DialogResult.Yes)
							{
								curState = false;
								return curState;
							}

						}
						else
						{
							// The driver's setup info takes the new virtual length only after the
							// sensor has accepted it.
							QUATEVODriver._sensorSetupInfo._virtualLength = configMsg.VirtualLength;

							change = true;
							curState = false;
						}
					}
				}
			}

			if (_config0Msg != null)
			{
				if (!_config0Msg.SerialNumber.Trim().Equals(_serNumBox.Text) ||
					!_config0Msg.Description.Trim().Equals(_descriptionBox.Text) || !_config0Msg.Location.Trim().Equals(_locationBox.Text) ||
					!_config0Msg.MultiDropID.Trim().Equals(_idBox.FieldValues[0].ToString().PadLeft(4, '0')) ||
					(BaudIndex(_config0Msg.RS232_BaudRate) != _rs232BaudCombo.SelectedIndex) ||
					(BaudIndex(_config0Msg.RS485_BaudRate) != _rs485BaudCombo.SelectedIndex))
				{
					//change setting here
					bool curState = true;
					while (curState)
					{
						Refresh();
						Cursor.Current = Cursors.WaitCursor;

						S1_SetConfigSettingsMsg configMsg = new S1_SetConfigSettingsMsg(_config0Msg.ResponsePacket.Payload);
						configMsg.SerialNumber = _serNumBox.Text;
						configMsg.Description = _descriptionBox.Text;
						configMsg.Location = _locationBox.Text;
						configMsg.MultiDropID = _idBox.FieldValues[0].ToString().PadLeft(4, '0');

						// The cur pair is refreshed on every pass, so a retry with different
						// selections uses the latest ones.
						_curRS232Baud = _rs232BaudCombo.SelectedIndex;
						_curRS485Baud = _rs485BaudCombo.SelectedIndex;

						// These casts use the combo index as the SerialComm.Baud value; the S1
						// setter writes a value that names no rate as its digit, which is the
						// index BaudIndex returns. With no rate selected, the rate stays as it is
						// in the payload.
						if (_rs232BaudCombo.SelectedIndex >= 0)
						{
							configMsg.RS232_BaudRate = (SerialComm.Baud)_rs232BaudCombo.SelectedIndex;
						}
						if (_rs485BaudCombo.SelectedIndex >= 0)
						{
							configMsg.RS485_BaudRate = (SerialComm.Baud)_rs485BaudCombo.SelectedIndex;
						}

						// Only a change on the port the sensor is answering through sets newBaud.
						// A change on the other port is written to the sensor but leaves the local
						// link alone. While the port is unknown, neither case matches.
						switch (_curPort)
						{
							case "RS-485":
								if (_origRS485Baud == _curRS485Baud)
								{
									break;
								}
								newBaud = _curRS485Baud;
								break;
							case "RS-232":
								if (_origRS232Baud == _curRS232Baud)
								{
									break;
								}
								newBaud = _curRS232Baud;
								break;
						}

						// Example: connected on RS-232, loaded at index 0 and saved at index 4,
						// newBaud is 4, saveBaud becomes 115200 and the registry value becomes
						// "115200 bps".
						if (newBaud != -1)
						{
							switch (newBaud)
							{
								case 0:
									saveBaud = SerialComm.Baud.bps9600;
									baudKeyValue = QUATEVOStrings.STR("9600 bps");
									break;
								case 1:
									saveBaud = SerialComm.Baud.bps19200;
									baudKeyValue = QUATEVOStrings.STR("19200 bps");
									break;
								case 2:
									saveBaud = SerialComm.Baud.bps38400;
									baudKeyValue = QUATEVOStrings.STR("38400 bps");
									break;
								case 3:
									saveBaud = SerialComm.Baud.bps57600;
									baudKeyValue = QUATEVOStrings.STR("57600 bps");
									break;
								case 4:
									saveBaud = SerialComm.Baud.bps115200;
									baudKeyValue = QUATEVOStrings.STR("115200 bps");
									break;
								default:
									break;
							}
						}

						configMsg.Communicate();
						Cursor.Current = Cursors.Default;
						if (!configMsg.ValidResponse)
						{
							MessageDlg msgForm = new MessageDlg(QUATEVOStrings.STR("Failed to save!"), MessageDlg.MessageDlgType.RESULT_RETRY_CANCEL, true, ActualBounds);
							msgForm.Text = QUATEVOStrings.STR("Save failed...");
							msgForm.Icon = IconCE;
							if (msgForm.ShowDialog() != DialogResult.Yes)
							{
								curState = false;
								return curState;
							}
						}
						else
						{
							change = true;
							curState = false;

							// The driver's copies of the identity fields follow the values the
							// sensor accepted.
							QUATEVODriver.MultidropID = configMsg.MultiDropID;
							QUATEVODriver.Serial = configMsg.SerialNumber;
							QUATEVODriver.Location = configMsg.Location;
							QUATEVODriver.Description = configMsg.Description;
						}
					}
				}
			}

			Cursor.Current = Cursors.WaitCursor;

			// When no group was sent, nothing is written to flash and the method returns true.
			// When the port rate does change, the flash command goes out after the switch, so it
			// travels at the new rate.
			if (change)
			{
				//Slow down the port
				if (newBaud > -1)
				{
					QUATEVODriver.AdjustSerialBaudrate(saveBaud);
					BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
					// The stored value is the same localized text as the matching combo item.
					registry.SetString(0x80000001u, "Software\\OBDELIN\\SSMAdvance\\COMM\\Serial", "Baud", baudKeyValue);	//HKEY_CURRENT_USER
				}
				if (!SaveToFlash())
				{
					MessageDlg msgForm = new MessageDlg(QUATEVOStrings.STR("Failed to save changes to flash memory!"), MessageDlg.MessageDlgType.RESULT_OK, true, ActualBounds, 0, 180, 100);
					msgForm.Text = QUATEVOStrings.STR("Save failed...");
					msgForm.Icon = IconCE;
					Cursor.Current = Cursors.Default;
					msgForm.ShowDialog();
					return false;
				}
			}

			Cursor.Current = Cursors.Default;
			return true;
		}

		/// <summary>
		/// Runs the flash save on a worker thread while a modal wait dialog is shown. It then polls
		/// every 50 ms until the worker sets _saveThreadKilled, so it returns only after the save
		/// message has finished, whatever closed the dialog. The flag is cleared before Start so
		/// that an earlier run cannot end this wait.
		/// </summary>
		private bool SaveToFlash()
		{
			_saveFlashThread = new Thread(new ThreadStart(SaveFlashThread));
			_saveThreadKilled = false;
			_saveFlashThread.Start();
			MessageDlg msgForm = new MessageDlg(QUATEVOStrings.STR("Saving changes to flash\nmemory, please wait..."), MessageDlg.MessageDlgType.CHECKING_OPTION, true, ActualBounds, 4000, 180, 80);
			msgForm.Text = QUATEVOStrings.STR("Saving...");
			msgForm.Icon = IconCE;
			// The dialog's 4000 argument matches the AddedTimeout that SaveFlashThread gives the
			// save message.
			msgForm.ShowDialog();
			Cursor.Current = Cursors.WaitCursor;
			Refresh();
			while (!_saveThreadKilled)
			{
				Thread.Sleep(50);
			}

			if (_saveToFlashFailed)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Assumes failure until the SE message succeeds. The result flag is written before the
		/// done flag that SaveToFlash polls.
		/// </summary>
		private void SaveFlashThread()
		{
			_saveToFlashFailed = true;
			SE_SaveToFlashMsg saveMsg = new SE_SaveToFlashMsg();
			saveMsg.AddedTimeout = 4000;
			if (saveMsg.Communicate())
			{
				_saveToFlashFailed = false;
			}
			_saveThreadKilled = true;
		}

		/// <summary>
		/// Maps true to 1 and false to 0.
		/// </summary>
		private int BoolToInt(bool state)
		{
			if (state)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// All four tab pages share this handler.
		/// </summary>
		private void TabControlMouseDown(object sender, MouseEventArgs e)
		{
			OnMouseDown(e);  //this is the form not the tab control...
		}

		/// <summary>
		/// After a step on the Off box, the On box's minimum rises to one above it. For example, an
		/// Off value of 0005 makes On at least 6.
		/// </summary>
		private void WWDIOffThresholdBoxNewValue(int field, int val, double fval)
		{
			_WWDIOnThresholdBox.Adjust = false;    //prevent recursive calls
			_WWDIOnThresholdBox.FieldMinValues = new double[] { val + 1 };
			_WWDIOnThresholdBox.Adjust = true;
		}

		/// <summary>
		/// After a step on the On box, the Off box's maximum drops to one below it. For example, an
		/// On value of 0010 caps Off at 9.
		/// </summary>
		private void WWDIOnThresholdBoxNewValue(int field, int val, double fval)
		{
			_WWDIOffThresholdBox.Adjust = false;    //prevent recursive calls
			_WWDIOffThresholdBox.FieldMaxValues = new double[] { val - 1 };
			_WWDIOffThresholdBox.Adjust = true;
		}

		/// <summary>
		/// Re-applies both limits from the current pair when either box gains focus. This also
		/// restores them after Undo has widened them.
		/// </summary>
		private void WWDIThresholdBoxGotFocus(object sender, EventArgs e)
		{
			_WWDIOffThresholdBox.Adjust = false;    //prevent recursive calls
			_WWDIOnThresholdBox.Adjust = false;    //prevent recursive calls
			_WWDIOffThresholdBox.FieldMaxValues = new double[] { _WWDIOnThresholdBox.FieldValues[0] - 1 };
			_WWDIOnThresholdBox.FieldMinValues = new double[] { _WWDIOffThresholdBox.FieldValues[0] + 1 };
			_WWDIOffThresholdBox.Adjust = true;
			_WWDIOnThresholdBox.Adjust = true;
		}

		/// <summary>
		/// Replaces the match, merge and passing boxes with new ones in the chosen units, carrying
		/// over each converted value, and swaps which virtual-length box is visible. The old boxes
		/// are removed from the tracking tab, and the new ones are added at the same positions with
		/// _discoveryBox's font.
		/// </summary>
		private void UnitsComboSelectedIndexChanged(object sender, EventArgs e)
		{
			_trackingTab.Controls.Remove(_matchBox);
			_trackingTab.Controls.Remove(_mergeBox);
			_trackingTab.Controls.Remove(_passingBox);

			if (_unitsCombo.SelectedIndex == 1)
			{
				//Metric
				_virtualLengthBoxMetric.Visible = true;
				_virtualLengthBox.Visible = false;

				// To metric, the old box's integer value is multiplied by 0.3048, so 20 ft gives
				// 6.096 and "06.1". The passing speed uses 1.609, so 35 mph gives 56.315 and
				// "056.3".
				string computedValue = (_mergeBox.FieldValues[0] * 0.3048).ToString("00.0");
				_mergeBox = new IncDecBox(" 30 m ");
				_mergeBox.PrecisionFields = new int[] { 1 };
				_mergeBox.FieldMinValues[0] = 0.3;
				_mergeBox.InputString = computedValue;
				_mergeBox.Incremented += new IncDecBox.IncDecBoxEvent(MergeProximityIncremented);
				_mergeBox.Decremented += new IncDecBox.IncDecBoxEvent(MergeProximityDecremented);

				computedValue = (_matchBox.FieldValues[0] * 0.3048).ToString("00.0");
				_matchBox = new IncDecBox(" 30 m ");
				_matchBox.PrecisionFields = new int[] { 1 };
				_matchBox.FieldMinValues[0] = 0.3;
				_matchBox.InputString = computedValue;
				_matchBox.Incremented += new IncDecBox.IncDecBoxEvent(MatchProximityIncremented);
				_matchBox.Decremented += new IncDecBox.IncDecBoxEvent(MatchProximityDecremented);

				computedValue = (_passingBox.FieldValues[0] * 1.609).ToString("000.0");
				_passingBox = new IncDecBox("160 kph");
				_passingBox.PrecisionFields = new int[] { 1 };
				_passingBox.FieldMinValues[0] = 1.6;
				_passingBox.InputString = computedValue;
				_passingBox.Incremented += new IncDecBox.IncDecBoxEvent(PassingSpeedIncremented);
				_passingBox.Decremented += new IncDecBox.IncDecBoxEvent(PassingSpeedDecremented);
			}
			else
			{
				//English
				_virtualLengthBoxMetric.Visible = false;
				_virtualLengthBox.Visible = true;

				// To English, the old box's decimal value is multiplied by 3.2808 or 0.62137 and
				// formatted with no decimals. For example, 6.1 m gives 20.01 and "20", and 56.3
				// kph gives 34.98 and "35".
				string computedValue = (_mergeBox.FieldFloatValues[0] * 3.2808).ToString("00");
				_mergeBox = new IncDecBox(" 100 ft ");
				_mergeBox.FieldMinValues[0] = 1;
				_mergeBox.InputString = computedValue;

				computedValue = (_matchBox.FieldFloatValues[0] * 3.2808).ToString("00");
				_matchBox = new IncDecBox(" 100 ft ");
				_matchBox.FieldMinValues[0] = 1;
				_matchBox.InputString = computedValue;

				computedValue = (_passingBox.FieldFloatValues[0] * 0.62137).ToString("00");
				_passingBox = new IncDecBox("100 mph");
				_passingBox.FieldMinValues[0] = 1;
				_passingBox.InputString = computedValue;
			}

			//set up the remaining properties and font for the new boxes
			_matchBox.ReadOnly = false;
			_matchBox.Location = BaseGlobals.MultiAdjust(new Point(150, 105), true, true, false);
			_matchBox.BackColor = Color.White;
			_matchBox.WrapFields[0] = false;
			_matchBox.DisplaySIP = true;
			_matchBox.Font = _discoveryBox.Font;

			_mergeBox.ReadOnly = false;
			_mergeBox.Location = BaseGlobals.MultiAdjust(new Point(150, 128), true, true, false);
			_mergeBox.BackColor = Color.White;
			_mergeBox.WrapFields[0] = false;
			_mergeBox.DisplaySIP = true;
			_mergeBox.Font = _discoveryBox.Font;

			_passingBox.ReadOnly = false;
			_passingBox.Location = BaseGlobals.MultiAdjust(new Point(150, 218), true, true, false);
			_passingBox.BackColor = Color.White;
			_passingBox.WrapFields[0] = false;
			_passingBox.DisplaySIP = true;
			_passingBox.Font = _discoveryBox.Font;

			this._trackingTab.Controls.Add(_matchBox);
			this._trackingTab.Controls.Add(_mergeBox);
			this._trackingTab.Controls.Add(_passingBox);
		}

		/// <summary>
		/// Snaps a metric step up to the next whole foot and mirrors it in the feet box, which is
		/// the one saved. If the box reports 7.7, 7.7 × 3.2808 + 0.5 truncates to 25. Since 25 ft
		/// is 7.62 m, below 7.7, it becomes 26 ft, shown as "07.9" and "26".
		/// </summary>
		private void VirtualLengthMetricIncremented(int field, int val, double fval)
		{
			//add one if conversion truncates
			int rounded = (int)((fval * 3.2808f) + 0.5f);
			if (rounded * 0.3048f < fval)
			{
				rounded++;
			}

			_virtualLengthBoxMetric.InputString = String.Format("{0:00.0}", rounded * 0.3048f);
			_virtualLengthBox.InputString = rounded.ToString("00");
		}

		/// <summary>
		/// Snaps a metric step down to a whole foot. If the box reports 7.5, the rounding gives 25
		/// ft, which is 7.62 m, above 7.5. It therefore becomes 24 ft, shown as "07.3" and "24".
		/// </summary>
		private void VirtualLengthMetricDecremented(int field, int val, double fval)
		{
			//subtract one if conversion truncates
			int rounded = (int)((fval * 3.2808f) + 0.5f);
			if (rounded * 0.3048f > fval)
			{
				rounded--;
			}

			_virtualLengthBoxMetric.InputString = String.Format("{0:00.0}", rounded * 0.3048f);
			_virtualLengthBox.InputString = rounded.ToString("00");
		}

		/// <summary>
		/// Snaps vitality up to the percentage of the next 1/32 step. If the box reports 64, 64/100
		/// × 32 + 0.5 truncates to 20. Since 20/32 × 100 + 0.5 = 63 is below 64, it becomes 21
		/// steps, and 65.625 is shown as "066".
		/// </summary>
		private void PointVitalityIncremented(int field, int val, double fval)
		{
			//Recompute A2A = (A3/MAX VITALITY)*32 
			int rounded = (int)((fval / 100.0f) * 32f + 0.5);

			//add one if conversion truncates
			if (((float)rounded / 32f) * 100f + 0.5 < fval)
			{
				rounded++;
			}

			//Cast computed value back to A3 = (A2A/32)*MAX VALUE
			_vitalityBox.InputString = String.Format("{0:000}", (int)(((float)rounded / 32f) * 100f + 0.5));
		}

		/// <summary>
		/// If the box reports 62, 19.84 + 0.5 truncates to 20, and 63 is above 62. It therefore
		/// becomes 19 steps, and 59.375 is shown as "059".
		/// </summary>
		private void PointVitalityDecremented(int field, int val, double fval)
		{
			//Recompute A2A = (A3/MAX VITALITY)*32 
			int rounded = (int)((fval / 100.0f) * 32f + 0.5);

			//subtract one if conversion truncates
			if (((float)rounded / 32f) * 100f + 0.5 > fval)
			{
				rounded--;
			}

			//Cast computed value back to A3 = (A2A/32)*MAX VALUE
			_vitalityBox.InputString = String.Format("{0:000}", (int)(((float)rounded / 32f) * 100f + 0.5));
		}

		/// <summary>
		/// Same whole-foot rule as the virtual length, applied to the metric match box. For 6.2 m,
		/// 20.34 + 0.5 truncates to 20. Since 20 ft is 6.096 m, below 6.2, it becomes 21 ft, shown
		/// as "06.4".
		/// </summary>
		private void MatchProximityIncremented(int field, int val, double fval)
		{
			//add one if conversion truncates
			int rounded = (int)((fval * 3.2808f) + 0.5f);
			if (rounded * 0.3048f < fval)
			{
				rounded++;
			}

			_matchBox.InputString = String.Format("{0:00.0}", rounded * 0.3048f);
		}

		/// <summary>
		/// For 6.0 m, 19.68 + 0.5 truncates to 20. Since 6.096 m is above 6.0, it becomes 19 ft,
		/// and 5.7912 is shown as "05.8".
		/// </summary>
		private void MatchProximityDecremented(int field, int val, double fval)
		{
			//subtract one if conversion truncates
			int rounded = (int)((fval * 3.2808f) + 0.5f);
			if (rounded * 0.3048f > fval)
			{
				rounded--;
			}

			_matchBox.InputString = String.Format("{0:00.0}", rounded * 0.3048f);
		}

		/// <summary>
		/// Same rounding rule as the match box's step-up handler, applied to the merge box.
		/// </summary>
		private void MergeProximityIncremented(int field, int val, double fval)
		{
			//add one if conversion truncates
			int rounded = (int)((fval * 3.2808f) + 0.5f);
			if (rounded * 0.3048f < fval)
			{
				rounded++;
			}

			_mergeBox.InputString = String.Format("{0:00.0}", rounded * 0.3048f);
		}

		/// <summary>
		/// Same rounding rule as the match box's step-down handler, applied to the merge box.
		/// </summary>
		private void MergeProximityDecremented(int field, int val, double fval)
		{
			//subtract one if conversion truncates
			int rounded = (int)((fval * 3.2808f) + 0.5f);
			if (rounded * 0.3048f > fval)
			{
				rounded--;
			}

			_mergeBox.InputString = String.Format("{0:00.0}", rounded * 0.3048f);
		}

		/// <summary>
		/// Snaps a metric speed up to the next whole mph. For 56.4 kph, 35.05 + 0.5 truncates to
		/// 35. Since 35 mph is 56.315 kph, below 56.4, it becomes 36 mph, shown as "057.9".
		/// </summary>
		private void PassingSpeedIncremented(int field, int val, double fval)
		{
			//add one if conversion truncates
			int rounded = (int)((fval * 0.62137001f) + 0.5f);
			if (rounded * 1.609f < fval)
			{
				rounded++;
			}

			_passingBox.InputString = String.Format("{0:000.0}", rounded * 1.609f);
		}

		/// <summary>
		/// For 56.2 kph, 34.92 + 0.5 truncates to 35. Since 56.315 kph is above 56.2, it becomes 34
		/// mph, and 54.706 is shown as "054.7".
		/// </summary>
		private void PassingSpeedDecremented(int field, int val, double fval)
		{
			//subtract one if conversion truncates
			int rounded = (int)((fval * 0.62137001f) + 0.5f);
			if (rounded * 1.609f > fval)
			{
				rounded--;
			}

			_passingBox.InputString = String.Format("{0:000.0}", rounded * 1.609f);
		}
	}
}
