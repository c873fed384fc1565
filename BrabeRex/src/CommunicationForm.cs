/*
 * Lets the user choose how to reach a sensor (serial port, network address, modem or virtual
 * sensor file) and whether it stands alone or sits on a multi-drop line, then opens, watches and
 * closes that link through the static QUATEVODriver. The form paints its own tabs and toolbar into
 * a bitmap and turns mouse down/up pairs on those painted areas into selections; choices persist
 * under the current user's registry key and are read back at start. Connect validates the controls
 * and copies them into a WxCommSettingsStruct. It then runs a connection popup that reports back
 * as a string, connects a virtual sensor synchronously, or starts auto discovery. A 300 ms UI
 * timer applies popup results and the states posted by a background monitor thread that pings the
 * sensor while connected, and it animates the status icon.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using WxCommunication;
using Microsoft.Win32;
using QUATEVOLanguage;
using LorvoRa;
using LorvoRa.Time;
using QUATEVOProtocol;

namespace BrabeRex
{
	/// <summary>
	/// Form for selecting and establishing the sensor communication connection.
	/// </summary>
	public class CommunicationForm : BaseGroupForm
	{
		/// <summary>
		/// Hive handle passed to every BaseRegistry read and write here, so all connection settings
		/// are stored per user.
		/// </summary>
		private const uint	HKEY_CURRENT_USER = 0x80000001;

		/// <summary>
		/// Holds the text returned by QUATEVOStrings.STR for "Serial", "Internet", "Modem" or
		/// "Simulator". Every branch compares it with STR results, never with plain literals, so
		/// any value stored here must also come from STR.
		/// </summary>
		private string		_type;
		private string		_prevType;
		/// <summary>
		/// Plain literal "Isolated" or "Multi-drop", not passed through STR. It holds "null" only
		/// until RetrieveSettingsFromRegistry runs; any other value gives GetConfigTabRect an empty
		/// rectangle and selects no tab.
		/// </summary>
		private string		_sensorConfig;

		private CALDAVIOBaseComboBox _portCombo;
		public ComboBox		_baudCombo;

		private CALDAVIOBaseTextBox _ipAddrBox;
		private IncDecBox		_ipPortBox;

		private CALDAVIOBaseTextBox	_phoneText;
		private CALDAVIOBaseComboBox	_phonePortCombo;
		private ComboBox	_phoneBaudCombo;

		/// <summary>
		/// Working connection settings. GetCommFormSettings fills them from the controls,
		/// DrawConnectionTypeTabs changes _portType while painting, and auto discovery writes port
		/// and baud. They are then handed to the popups and to QUATEVODriver.OpenPort.
		/// </summary>
		private WxCommPort.WxCommSettingsStruct  _settings;
		private IncDecBox	_idBox;

		private CALDAVIOBaseRadioButton				_autoDetectRadioBtn;
		private CALDAVIOBaseRadioButton				_useIdRadioBtn;
		private Button		_advancedBtn;
		private Button		_connectBtn;
		
		private string		_deviceID;
		
		private Icon		_homeIcon;
		private Icon		_errorLogIcon;
		private Icon		_disconnectedIcon;
		private Icon		_noresponseIcon;

		private Icon		_addressBookIcon;
		private Icon		_addressBookOpenIcon;
		private Icon		_addressBookDisabled;

		private Icon		_stage1Icon;
		private Icon		_stage2Icon;
		private Icon		_stage3Icon;

		private Icon		_rxStage1Icon;
		private Icon		_rxStage2Icon;
		private Icon		_rxStage3Icon;

		private Icon		_connectionSerialIcon;
		private Icon		_connectionModemIcon;
		private Icon		_connectionInternetIcon;
		private Icon		_connectionVirtualIcon;
		private Icon		_connectionSerialIconDisabled;
		private Icon		_connectionInternetIconDisabled;
		private Icon		_connectionVirtualIconDisabled;

		private Icon		_isolatedIconDisabled;
		private Icon		_multiDropIconDisabled;

		private Icon		_isolatedIcon;
		private Icon		_multiDropIcon;

		/// <summary>
		/// The pressed flags are set in OnMouseDown and consumed in OnMouseUp, so a tab, icon or
		/// button only acts when the press and the release land on the same area.
		/// </summary>
		private bool		_serialPressed;
		private bool		_modemPressed;
		private bool		_internetPressed;
		private bool		_virtualPressed;
		private bool		_isolatedPressed;
		private bool		_multidropPressed;
		private bool		_homePressed;
		private bool		_shortcutPressed;
		private bool		_addressBookClick;

		/// <summary>
		/// Written by the monitor thread and read, then cleared, by StatusTimerTick on the UI
		/// thread. The thread never touches controls itself.
		/// </summary>
		private bool		_monitorUpdate;

		/// <summary>
		/// Animation frame 1 to 3 for the status icon. It is 0 only until the first timer tick in
		/// an active state, and _prevStage starts at -1 so the first comparison always differs.
		/// </summary>
		private int			_statusStage;
		private int			_prevStage;
		private System.Windows.Forms.Timer		_statusTimer;
		private SerialSettingsForm	_advancedSettingsForm;
		private AddressBookForm		_addressBookForm;
		private AutoDiscoveryDlg	_autoDetectionDlg;
		public	CommStatusDlg		_commStatusDlg;

		/// <summary>
		/// Last status drawn by UpdateConnectionStatus. Starting at Unknown guarantees that the
		/// first call redraws.
		/// </summary>
		private CommStatus	_prevCommStatus;
		private CommStatus	_monitorState;

		// Error Log Activity
		private bool		_showErrorLog;
		private bool		_errorlogClicked;

		private BrowseCtrl	_browseSimulation;

		private Form		_parent;
		private int			_monitorCycles;

		private SerialConnectionPopup	_serialPopup;
		/// <summary>
		/// Result string posted by a connection popup and polled by the timer. An empty string
		/// means nothing is pending.
		/// </summary>
		private string		_connPopupResult;

		private ModemConnectionPopup	_modemPopup;
		private InternetConnectionPopup	_internetPopup;

		/// <summary>
		/// _stopStatusMonitor asks the thread to leave its loop, and _statusMonitorStopped reports
		/// that it has. The second starts true, so StopMonitor returns at once when no thread has
		/// run.
		/// </summary>
		private bool		_stopStatusMonitor;
		private bool		_statusMonitorStopped;

		/// <summary>
		/// Non-null only while a monitor thread runs. The thread clears it on exit so the next
		/// switch to Connected can start a new one.
		/// </summary>
		private Thread		_commMonitorThread;

		/// <summary>
		/// Builds every control hidden, loads icons from embedded resources, lists the ports,
		/// restores saved settings and starts the status timer. Nothing connects here.
		/// </summary>
		public CommunicationForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip)
			: base(ref parent, pos, startIcon, taskbar, sip)
		{
			Text = QUATEVOStrings.STR("Loading...");
			Visible = false;

			BackColor = SSMColors._FormBackground;
			Width = 240;
			Height = 320;
			ShowTitleBar = true;
			Title = QUATEVOStrings.STR("Communication");

			Assembly			assembly		= Assembly.GetExecutingAssembly();
			// Resource names are the assembly's "BrabeRex.graphics." path plus the file name. A
			// renamed or moved .ico makes GetManifestResourceStream return null, so each name must
			// match the embedded file exactly.
			Stream				stream			= assembly.GetManifestResourceStream("BrabeRex.graphics.connect.ico");
			Icon				icon			= new Icon(stream, 32, 32);

			Icon = icon;
			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.connect.ico");
			IconCE						= new Icon(stream, 16, 16) ;
			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.disconnected.ico");
			icon						= new Icon(stream, 20, 20);
			_disconnectedIcon			= icon;
			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.connectionSerial.ico");
			_connectionSerialIcon		= new Icon(stream, 32, 18);
			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.connectionModem.ico");
			_connectionModemIcon		= new Icon(stream, 24, 24);
			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.connectionInternet.ico");
			_connectionInternetIcon		= new Icon(stream, 24, 24);
			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.connectionVirtual.ico");
			_connectionVirtualIcon		= new Icon(stream, 33, 25);
			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.connectionSerialDisabled.ico");
			_connectionSerialIconDisabled= new Icon(stream, 32, 18);
			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.connectionInternetDisabled.ico");
			_connectionInternetIconDisabled= new Icon(stream, 24, 24);
			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.connectionVirtualDisabled.ico");
			_connectionVirtualIconDisabled= new Icon(stream, 33, 25);
			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.isolated.ico");
			_isolatedIcon				= new Icon(stream, 65, 29);
			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.multidrop.ico");
			_multiDropIcon				= new Icon(stream, 103, 29);

			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.isolatedDisabled.ico");
			_isolatedIconDisabled		= new Icon(stream, 65, 29);
			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.multidropDisabled.ico");
			_multiDropIconDisabled		= new Icon(stream, 103, 29);

			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.noresponse.ico");
			_noresponseIcon				= new Icon(stream, 20, 20);

			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.arrows1.ico");
			_stage1Icon					= new Icon(stream, 20, 20);
			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.arrows2.ico");
			_stage2Icon					= new Icon(stream, 20, 20);
			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.arrows3.ico");
			_stage3Icon					= new Icon(stream, 20, 20);

			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.arrows1.ico");
			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.rxArrow1.ico");
			_rxStage1Icon				= new Icon(stream, 20, 20);
			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.rxArrow2.ico");
			_rxStage2Icon				= new Icon(stream, 20, 20);
			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.rxArrow3.ico");
			_rxStage3Icon				= new Icon(stream, 20, 20);

			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.Back.ico");
			_homeIcon					= new Icon(stream, 19, 16);

			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.AddressBook.ico");
			_addressBookIcon			= new Icon(stream, 35, 23);
			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.AddressBookOpen.ico");
			_addressBookOpenIcon		= new Icon(stream, 35, 23);
			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.AddressBookDisabled.ico");
			_addressBookDisabled		= new Icon(stream, 35, 23);

			stream						= assembly.GetManifestResourceStream("BrabeRex.graphics.errorlog.ico");
			icon						= new Icon(stream, 20, 20);
			_errorLogIcon				= icon;

			_portCombo = new CALDAVIOBaseComboBox();
			_baudCombo = new ComboBox();
			_phonePortCombo = new CALDAVIOBaseComboBox();
			_phoneBaudCombo = new ComboBox();

			_advancedBtn = new Button();
			_connectBtn = new Button();

			Font modFont;

			modFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold));

			// All input controls start invisible; UpdateConnectionBoxControls, run after each
			// paint, shows the set that belongs to _type.
			_portCombo.Visible = false;
			// The serial port list is rebuilt from the system each time the combo gains focus, so
			// devices plugged in later appear. The modem port list is only copied once, in this
			// constructor.
			_portCombo.ComboBoxFocused+= new CALDAVIOBaseComboBox.CALDAVIOBaseComboEvent(PortComboFocused);
			_phonePortCombo.Visible = false;

			// Entry 0 is AutoDetect, which EstablishConnection and ValidateCommPort test by its
			// text. GetCommFormSettings maps each text back to a SerialComm.Baud value, and the
			// modem list below has no AutoDetect entry.
			_baudCombo.Items.Add(QUATEVOStrings.STR("AutoDetect"));
			_baudCombo.Items.Add(QUATEVOStrings.STR("9600 bps"));
			_baudCombo.Items.Add(QUATEVOStrings.STR("19200 bps"));
			_baudCombo.Items.Add(QUATEVOStrings.STR("38400 bps"));
			_baudCombo.Items.Add(QUATEVOStrings.STR("57600 bps"));
			_baudCombo.Items.Add(QUATEVOStrings.STR("115200 bps"));

			_baudCombo.SelectedIndex = 0;
			_baudCombo.DropDownStyle = ComboBoxStyle.DropDownList;

			_baudCombo.Visible = false;

			_phoneBaudCombo.Items.Add(QUATEVOStrings.STR("9600 bps"));
			_phoneBaudCombo.Items.Add(QUATEVOStrings.STR("19200 bps"));
			_phoneBaudCombo.Items.Add(QUATEVOStrings.STR("38400 bps"));
			_phoneBaudCombo.Items.Add(QUATEVOStrings.STR("57600 bps"));
			_phoneBaudCombo.Items.Add(QUATEVOStrings.STR("115200 bps"));

			_phoneBaudCombo.SelectedIndex = 0;
			_phoneBaudCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			_phoneBaudCombo.Visible = false;

			_idBox = new IncDecBox("9999");
			_idBox.ReadOnly = false;
			_idBox.InputString = "0000";
			_idBox.Visible = false;

			_autoDetectRadioBtn = new CALDAVIOBaseRadioButton(1);
			_autoDetectRadioBtn.ForeColor = SSMColors._ActiveGroupText;
			_autoDetectRadioBtn.BackColor = SSMColors._DefaultGroupBox;
			_autoDetectRadioBtn.Text = QUATEVOStrings.STR("Automatically detect sensors");
			_autoDetectRadioBtn.Visible = false;
			_autoDetectRadioBtn.Enabled = true;
			_autoDetectRadioBtn.CheckedChanged += new CALDAVIOBaseRadioButton.RadioEventHandler(RadioButtonsChanged);
			_useIdRadioBtn = new CALDAVIOBaseRadioButton(2);			
			_useIdRadioBtn.ForeColor = SSMColors._ActiveGroupText;
			_useIdRadioBtn.BackColor = SSMColors._DefaultGroupBox;
			_useIdRadioBtn.Text = QUATEVOStrings.STR("Enter sensor ID");
			_useIdRadioBtn.Visible = false;
			_useIdRadioBtn.Enabled = true;
			_useIdRadioBtn.CheckedChanged += new CALDAVIOBaseRadioButton.RadioEventHandler(RadioButtonsChanged);
			
			_advancedBtn.BackColor = Color.LightGray;
			_advancedBtn.Visible = false;
			_advancedBtn.Text = QUATEVOStrings.STR("Advanced...");
			_advancedBtn.Click += new EventHandler(AdvancedBtnClick);

			_connectBtn.BackColor = Color.LightGray;
			_connectBtn.Text = QUATEVOStrings.STR("Connect");
			_connectBtn.Click += new EventHandler(ConnectBtnClick);
			_connectBtn.Visible = false;

			_ipAddrBox = new CALDAVIOBaseTextBox();
			_ipAddrBox.ReadOnly = false;
			_ipAddrBox.Text = "";
			_ipAddrBox.Visible = false;
			_ipAddrBox.DisplaySIP = true;

			_ipPortBox = new IncDecBox("65535");
			_ipPortBox.ReadOnly = false;
			_ipPortBox.InputString = "10001";
			_ipPortBox.BackColor =  Color.FromArgb(5,95,135);
			_ipPortBox.Visible = false;
			_ipPortBox.DisplaySIP = true;

			_phoneText = new CALDAVIOBaseTextBox();
			_phoneText.Visible = false;
			_phoneText.DisplaySIP = true;

			_browseSimulation = new BrowseCtrl(false);
			_browseSimulation.ReadOnly = true;
			_browseSimulation.SaveFile = true;
			_browseSimulation.Filter = QUATEVOStrings.STR("SS200 Virtual Files (*.vsf)|*.vsf");
			_browseSimulation.Visible = false;
			_browseSimulation.Title = QUATEVOStrings.STR("Select Virtual Sensor File");
			_browseSimulation.BrowseDialogResults+= new BrowseCtrl.BrowseCtrlEvent(SimulationBrowseResults);
			_browseSimulation.Parent = this;

			LayoutControls();

			// Placeholder that RetrieveSettingsFromRegistry replaces with "Isolated" or
			// "Multi-drop".
			_sensorConfig = "null";
			_serialPressed = 
				_modemPressed = 
				_internetPressed =
				_virtualPressed = false;
			_homePressed = false;
			_addressBookClick = false;

			// Writes the driver status directly instead of going through CommState, so no redraw
			// and no monitor thread start happen while the form is still being built.
			QUATEVODriver._commInfoStruct._status = CommStatus.Disconnected;
			_prevCommStatus = CommStatus.Unknown;
			_monitorState = CommStatus.Unknown;
			_monitorUpdate = false;
			_settings = new WxCommPort.WxCommSettingsStruct(CommType.Serial);

			// Ports must be listed before settings are read, because the saved port is chosen by
			// matching its text against the combo items.
			RetrieveCOMPortsFromRegistry();
			// A modem dials out on one of the same ports; AutoDetect (entry 0) does not apply to it.
			for (int i = 1; i < _portCombo.Items.Count; i++)
				_phonePortCombo.Items.Add(_portCombo.Items[i]);
			RetrieveSettingsFromRegistry();

			_portCombo.Font = modFont;
			_phonePortCombo.Font = modFont;

			//Establishes the status Timer to check connection stage and status
			_statusStage = 0;
			_prevStage = -1;
			// Every 300 ms the timer handles popup results, applies monitor findings, refreshes
			// any status dialog and advances the icon animation.
			_statusTimer = new System.Windows.Forms.Timer();
			_statusTimer.Tick += new EventHandler(StatusTimerTick);
			_statusTimer.Interval = 300;
			_statusTimer.Enabled = true;

			QUATEVODriver.SuspendPing = false;

			_connPopupResult = "";
			_portCombo.Focus();

			_errorlogClicked = false;
			_showErrorLog = false;
			_statusMonitorStopped = true;
		}

		/// <summary>
		/// Disposes the advanced settings and auto detection dialogs, which are created only on
		/// demand; the address book is disposed in OnClosed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(_advancedSettingsForm != null)
			{
				_advancedSettingsForm.Dispose();
				_advancedSettingsForm = null;
			}

			if(_autoDetectionDlg != null)
			{
				_autoDetectionDlg.Dispose();
				_autoDetectionDlg = null;
			}
			
			base.Dispose (disposing);
		}
		#region Public Properties, Variables, and Event Handlers

		/// <summary>
		/// Raised after a connect through a popup or the simulator and after every disconnect, with
		/// a device name string and the driver status at that moment.
		/// </summary>
		public event CommunicationEvent CommEvent;
		public delegate void CommunicationEvent(string device, CommStatus status);
		
		/// <summary>
		/// Reads and writes the status shared through QUATEVODriver. The setter redraws the status
		/// icon and, when the value is Connected and no monitor thread exists, starts one; setting
		/// Connected again while it runs starts no second thread.
		/// </summary>
		public CommStatus	CommState
		{
			get	{return (QUATEVODriver._commInfoStruct._status); }
			set
			{
				QUATEVODriver._commInfoStruct._status = value;
				UpdateConnectionStatus();

				if(_commMonitorThread == null && value == CommStatus.Connected)
				{
					_stopStatusMonitor = false;
					_commMonitorThread = new Thread(MonitorCommStatusThread);
					_commMonitorThread.Start();
				}
			}
		}
		
		public Form			ParentForm
		{
			set { _parent = value; }
		}

		#endregion

		#region Private and Protected Methods
		
		/// <summary>
		/// Layout the controls health form
		/// </summary>
		public void LayoutControls()
		{
			Font modFont;

			modFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold));

			_portCombo.Bounds = BaseGlobals.MultiAdjust(new Rectangle(12, 73, 90, 20));
			_portCombo.Font = modFont;

			_phonePortCombo.Bounds = BaseGlobals.MultiAdjust(new Rectangle(37, 64, 63, 20));

			_phonePortCombo.Visible = false;

			_baudCombo.Font = modFont;
			_baudCombo.Bounds = BaseGlobals.MultiAdjust(new Rectangle(110, 73,92, 20));
			_phoneBaudCombo.Font = modFont;
			_phoneBaudCombo.Bounds = BaseGlobals.MultiAdjust(new Rectangle(137, 64,87, 20));

			_idBox.Font = modFont;
			_idBox.Location = BaseGlobals.MultiAdjust(132, 206, true, true, true);
			_idBox.Magnify();

			_autoDetectRadioBtn.Font = new Font("Tahoma", 8, FontStyle.Bold);
			_autoDetectRadioBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(17, 189, 200, 16));
			_autoDetectRadioBtn.TextBounds = new Rectangle(17, 189, 200, 16);
			_useIdRadioBtn.Font = new Font("Tahoma", 8, FontStyle.Bold);
			_useIdRadioBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(17, 211,114, 16));
			_useIdRadioBtn.TextBounds = new Rectangle(17, 211, 114, 16);
			_advancedBtn.Font = modFont;
			_advancedBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(147, 98, 77, 19));
			_connectBtn.Font = modFont;
			_connectBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(62, 242, 106, 22));
			_ipAddrBox.Font = modFont;
			_ipAddrBox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(12, 73, 150, 20));
			_ipPortBox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(163, 73,59, 20));
			_ipPortBox.Font = modFont;
			_ipPortBox.Magnify();
			_phoneText.Font = modFont;
			_phoneText.Bounds = BaseGlobals.MultiAdjust(new Rectangle(37, 93, 104, 20));
			_browseSimulation.Font = modFont;
			_browseSimulation.Bounds = BaseGlobals.MultiAdjust(new Rectangle(18, 75, 197, 19));

			Controls.Add(_browseSimulation);
			Controls.Add(_portCombo);
			Controls.Add(_baudCombo);
			Controls.Add(_advancedBtn);
			Controls.Add(_connectBtn);
			Controls.Add(_autoDetectRadioBtn);
			Controls.Add(_useIdRadioBtn);
			Controls.Add(_idBox);
			Controls.Add(_ipAddrBox);
			Controls.Add(_ipPortBox);
			Controls.Add(_phoneText);
			Controls.Add(_phonePortCombo);
			Controls.Add(_phoneBaudCombo);


		}

		/* ***************
		 * Event Handlers
		 * ***************/

		/// <summary>
		/// Handles button states for auto detect and use ID buttons
		/// </summary>
		/// <param name="sender">button that was clicked</param>
		/// <param name="e">event parameters</param>
		private void RadioButtonsChanged(object sender, EventArgs e)
		{
			if (sender == (object)_autoDetectRadioBtn )
			{
				_useIdRadioBtn.Checked = false;
				if(_autoDetectRadioBtn.Checked)
				{
					_idBox.Enabled = false;
				}
			}
			else if (sender == (object)_useIdRadioBtn )
			{
				_autoDetectRadioBtn.Checked = false;
				if(_useIdRadioBtn.Checked)
				{
					_idBox.Enabled = true;
				}
			}
		}
		
		/// <summary>
		/// Cancelling the close keeps the same settings form alive and only hides it.
		/// GetCommFormSettings can still read its values when Connect is pressed, provided its
		/// ConnectionType matches the chosen line.
		/// </summary>
		private void AdvancedSettingsFormClosing(object sender, CancelEventArgs e)
		{
			e.Cancel = true;
			_advancedSettingsForm.Hide();
		}
		/// <summary>
		/// Handles advanced button to open advanced settings forms.
		/// </summary>
		/// <param name="sender">button that was pressed</param>
		/// <param name="e">event parameters</param>
		private void AdvancedBtnClick(object sender, EventArgs e)
		{
			// Any _type not matched below keeps Serial as the settings form type.
			CommType type = CommType.Serial;

			if(_type == QUATEVOStrings.STR("Serial")) 
				type = CommType.Serial;
			if(_type == QUATEVOStrings.STR("Internet"))
				type = CommType.Network;
			if(_type == QUATEVOStrings.STR("Modem"))
				type = CommType.Modem;

			// Simulator opens a modal options dialog for the current virtual file. Every other
			// type builds a new non-modal SerialSettingsForm on each click and keeps only the
			// latest in _advancedSettingsForm.
			if(_type == QUATEVOStrings.STR("Simulator"))
			{
				Form parent1 = this;
				SimulatorOptionsForm simOptionsForm = new SimulatorOptionsForm(ref parent1, ActualLocation, false, false, false, _browseSimulation.FilePath);
				simOptionsForm.ShowDialog();
			}
			else
			{
				Form parent = this;
				_advancedSettingsForm = new SerialSettingsForm(ref parent, ActualLocation, false, false, false, type);
				_advancedSettingsForm.Closing += new CancelEventHandler(AdvancedSettingsFormClosing);
				_advancedSettingsForm.Show();
				_advancedSettingsForm.BringToFront();
			}
		}
		/// <summary>
		/// Event triggered from automatic discovery form.
		/// </summary>
		/// <param name="sender">automatic discovery dialog box class</param>
		/// <param name="result">the result from the dialog box, true = OK, false = cancel</param>
		private void AutoDetectionFormClosed(object sender, bool result)
		{
			string[]		tokens;
			ArrayList		blindConnSettings;

			if (BaseGlobals.FullFramework)
			{
				BringToFront();
				BaseFormPopup.Dispose();
			}
			_autoDetectionDlg.Hide();

			if (result)
			{
				// Each selected row holds the sensor ID at index 0 and, at index 3,
				// comma-separated text in which token 1 is the port name and token 2 the baud.
				blindConnSettings = _autoDetectionDlg.SelectedItem;
				_deviceID = _idBox.Text = (string)blindConnSettings[0];
				tokens = ((string)blindConnSettings[3]).Split(',');
				_portCombo.Text = _settings._portName = tokens[1];
				if (tokens[2] == "bpsAuto")
				{
					_settings._portBaud = SerialComm.Baud.bpsAuto;
				}
				else
				{
					// Trim strips spaces and the letters b, p and s from both ends, so " 19200
					// bps" becomes "19200". That number is cast to SerialComm.Baud, and the next
					// line turns it back into "19200 bps" for the combo.
					_settings._portBaud = (SerialComm.Baud)(uint)int.Parse(tokens[2].Trim(' ','b','p','s'));
				}
				_baudCombo.Text = ((uint)_settings._portBaud).ToString() + " " + QUATEVOStrings.STR("bps");

				_autoDetectionDlg.Dispose();
				// The found ID becomes the driver's multidrop ID and is saved before reconnecting.
				// CommState is still Connecting at this point, so EstablishConnection skips the
				// auto-detect branch and takes the branch for _type, for example the serial popup
				// on the port just found.
				QUATEVODriver.MultidropID = _deviceID; 
				SaveSettingsToRegistry();
				EstablishConnection();
			}
			else
			{
				CommState = CommStatus.Disconnected;
				QUATEVODriver.ClosePort();
				Cursor.Current = Cursors.Default;
				_autoDetectionDlg.Dispose();
			}
			_autoDetectionDlg = null;
			if(!BaseGlobals.FullFramework)
				Controls.Remove(_autoDetectionDlg);
		}

		/// <summary>
		/// On the full framework the dialog runs through CreatePopup, and the close handler is
		/// called afterwards only if ButtonClicked has not already run it and cleared
		/// _autoDetectionDlg. On other platforms the dialog is added as a child control, and the
		/// ButtonClicked event alone finishes the discovery.
		/// </summary>
		private void AutomaticDetection()
		{
			_autoDetectionDlg = new AutoDiscoveryDlg(_settings, _portCombo.Items, _baudCombo.Items);
			_autoDetectionDlg.Location = BaseGlobals.MultiAdjust(4, 62, true, true, true);
			_autoDetectionDlg.ButtonClicked += new AutoDiscoveryDlg.OkCancelEvent(AutoDetectionFormClosed);
			_autoDetectionDlg.Parent = this;
			_autoDetectionDlg.MessageBounds = ActualBounds;
			if(BaseGlobals.FullFramework)
			{
				CreatePopup(_autoDetectionDlg, QUATEVOStrings.STR("Auto Detect"), true);
				if(_autoDetectionDlg != null)
					AutoDetectionFormClosed(_autoDetectionDlg, _autoDetectionDlg.Result);
			}
			else
			{
				HideTaskbar();
				Controls.Add(_autoDetectionDlg);
				_autoDetectionDlg.BringToFront();
				_autoDetectionDlg.Show();
				ShowTaskbar();
			}

		}
		/// <summary>
		/// Changes the connection topology type for the communication to be established.
		/// To go into effect the Connection button must be pressed.
		/// </summary>
		/// <param name="type">new type of communication connection</param>
		private void ChangeConnectionType(string type)
		{
			Invalidate(GetConnectionTabRect(_type));					// Invalidate previous tab
			Invalidate(GetConnectionTabRect(type));						// Invalidate new tab
			Invalidate(BaseGlobals.MultiAdjust(new Rectangle(10, 58, 214, 59)));	// Invalidate previous content
			// The address book icon is hidden for Simulator, so the toolbar area holding it must
			// repaint whenever the type moves into or out of Simulator.
			if ((_type == QUATEVOStrings.STR("Simulator") && type != QUATEVOStrings.STR("Simulator")) ||
				(type == QUATEVOStrings.STR("Simulator") && _type != QUATEVOStrings.STR("Simulator")))
			{
				Invalidate(BaseGlobals.MultiAdjust(new Rectangle(30, 270, 40, 24)));
			}

			_type = type;
			_browseSimulation.ScrollToEnd();
		}
		/// <summary>
		/// Changes the sensor configuration to be used for communication. To go into effect
		/// the Connection button must be pressed.
		/// </summary>
		/// <param name="config">new type of sensor config</param>
		private void ChangeSensorConfig(string config)
		{

			Invalidate(GetConfigTabRect(_sensorConfig));	// Invalidate the previous tab
			Invalidate(GetConfigTabRect(config));			// Invalidate the new tab


			_sensorConfig = config;
			Invalidate(BaseGlobals.MultiAdjust(new Rectangle(32, 188, 170, 45)));	// Invalidate previous content

		}
		/// <summary>
		/// Sets connection type to match the hardware that is plugged in
		/// </summary>
		public void UpdateSettings()
		{
			RetrieveSettingsFromRegistry();
		}

		/// <summary>
		/// When form is closed dispose of form dialogs
		/// </summary>
		/// <param name="e">event parameters</param>
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			if(_advancedSettingsForm != null)
			{
				_advancedSettingsForm.Dispose();
				_advancedSettingsForm = null;
			}

			if(_addressBookForm != null)
			{
				_addressBookForm.Dispose();
				_addressBookForm = null;
			}

		}
		/// <summary>
		/// When form gets closed hide child windows
		/// </summary>
		/// <param name="e">event parameters</param>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing (e);
			if(_advancedSettingsForm != null)
				_advancedSettingsForm.Hide();

			if(_addressBookForm != null)
				_addressBookForm.Hide();
		}

		/// <summary>
		/// handles mouse down events
		/// </summary>
		/// <param name="e">event parameters</param>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			Rectangle upperLeft;

			base.OnMouseDown(e);

			if(CommState == CommStatus.Connecting ||
				CommState == CommStatus.Disconnecting)
			{
				return;
			}
			else if(CommState == CommStatus.Connected || 
				CommState == CommStatus.NoResponse ||
				CommState == CommStatus.Disconnected)
			{
				if (!_homePressed)
				{
					// Hit rectangles use the same design coordinates as DrawIconToolBar, scaled by
					// MultiAdjust, so the clickable area follows the drawn icon on every screen
					// size.
					upperLeft = BaseGlobals.MultiAdjust(new Rectangle(7, 276, 20, 16));
					if (upperLeft.Contains(new Point(e.X,e.Y)))
					{
						_homePressed = true;
						Invalidate(BaseGlobals.MultiAdjust(new Rectangle(6, 272, 21, 21)));
					}
				}
				if (!_shortcutPressed)
				{
					upperLeft = BaseGlobals.MultiAdjust(new Rectangle(210, 272, 20, 22));
					if (upperLeft.Contains(new Point(e.X,e.Y)))
					{
						_shortcutPressed = true;
						Invalidate(BaseGlobals.MultiAdjust(new Rectangle(210, 272, 21, 21)));
					}
				}
				if (_type != QUATEVOStrings.STR("Simulator"))
				{
					if (BaseGlobals.MultiAdjust(new Rectangle(29, 271, 35, 23)).Contains(new Point(e.X,e.Y)))
					{
						_addressBookClick = true;
						Invalidate(BaseGlobals.MultiAdjust(new Rectangle(29, 271, 35, 23)));
					}
				}
				// The error log icon is clickable only while the log has entries, which is also
				// the only time it is drawn.
				if(QUATEVODriver.DriverErrorLog.NumEntries > 0)
				{
					if (BaseGlobals.MultiAdjust(new Rectangle(170, 271, 25, 23)).Contains(new Point(e.X,e.Y)))
					{
						_errorlogClicked = true;
						Invalidate(BaseGlobals.MultiAdjust(new Rectangle(170, 271, 24, 25)));
					}
				}

				if(CommState != CommStatus.Disconnected)
				{
					return;
				}
			}

			// A miss returns an empty string from either helper, which clears all pressed flags of
			// that group. Pressing the tab that is already selected records nothing.
			string connectionType = GetConnectionTypeSelected(new Point(e.X,e.Y));
			string sensorConfig = GetSensorConfigSelected(new Point(e.X,e.Y));
			
			if (_type != connectionType)
			{
				_serialPressed = 
				_modemPressed = 
				_internetPressed = 
				_virtualPressed = false;

				if (connectionType == QUATEVOStrings.STR("Serial")) _serialPressed = true;
				if (connectionType == QUATEVOStrings.STR("Modem")) _modemPressed = true;
				if (connectionType == QUATEVOStrings.STR("Internet")) _internetPressed = true;
				if (connectionType == QUATEVOStrings.STR("Simulator")) _virtualPressed = true;
			}

			if (_sensorConfig != sensorConfig)
			{
				_isolatedPressed = 
				_multidropPressed = false;

				if (sensorConfig == "Isolated") _isolatedPressed = true;
				if (sensorConfig == "Multi-drop") _multidropPressed = true;
				return;
			}
		}
			
		/// <summary>
		/// handles mouse up events. 
		/// </summary>
		/// <param name="e">event parameters</param>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (_serialPressed && GetConnectionTypeSelected(new Point(e.X, e.Y)) == QUATEVOStrings.STR("Serial"))
			{
				_serialPressed = false;
				ChangeConnectionType(QUATEVOStrings.STR("Serial"));
			}
			if (_modemPressed && GetConnectionTypeSelected(new Point(e.X, e.Y)) == QUATEVOStrings.STR("Modem"))
			{
				_modemPressed = false;
				ChangeConnectionType(QUATEVOStrings.STR("Modem"));
			}
			if (_internetPressed && GetConnectionTypeSelected(new Point(e.X, e.Y)) == QUATEVOStrings.STR("Internet"))
			{
				_internetPressed = false;
				ChangeConnectionType(QUATEVOStrings.STR("Internet"));
			}
			if (_virtualPressed && GetConnectionTypeSelected(new Point(e.X, e.Y)) == QUATEVOStrings.STR("Simulator"))
			{
				_virtualPressed = false;
				ChangeConnectionType(QUATEVOStrings.STR("Simulator"));
			}
			if (_isolatedPressed && GetSensorConfigSelected(new Point(e.X, e.Y)) == "Isolated")
			{
				_isolatedPressed = false;
				ChangeSensorConfig("Isolated");
			}
			if (_multidropPressed && GetSensorConfigSelected(new Point(e.X, e.Y)) == "Multi-drop")
			{
				_multidropPressed = false;
				ChangeSensorConfig("Multi-drop");
			}
			if (_homePressed)
			{
				_homePressed = false;
				Invalidate(BaseGlobals.MultiAdjust(new Rectangle(6, 272, 21, 21)));
				if (BaseGlobals.MultiAdjust(new Rectangle(7, 276, 20, 16)).Contains(new Point(e.X,e.Y)))
				{
					Close();
				}
			}
			if (_shortcutPressed)
			{
				_shortcutPressed = false;
				if (BaseGlobals.MultiAdjust(new Rectangle(210, 272, 20, 22)).Contains(new Point(e.X,e.Y)))
				{
					
					Invalidate(BaseGlobals.MultiAdjust(new Rectangle(210, 272, 21, 21)));
					Update();
					// When disconnected, a 2-second message says so. Otherwise any open status
					// dialog is closed and a fresh one created, which StatusTimerTick then
					// refreshes on every tick.
					if (QUATEVODriver._commInfoStruct._status == CommStatus.Disconnected)
					{								
						
						MessageDlg statusDlg = 
							new MessageDlg(QUATEVOStrings.STR("You are disconnected"), 2, true, this.ActualBounds,2000,120,85);
						statusDlg.Icon = this.IconCE;
						statusDlg.Text = QUATEVOStrings.STR("Disconnected...");
					
						statusDlg.ShowDialog();
						statusDlg.Dispose();

					}
					else
					{

						if (_commStatusDlg != null)
						{
							_commStatusDlg.Close();
							_commStatusDlg = null;
						}
					
						if (_commStatusDlg == null)
						{
							_commStatusDlg = new CommStatusDlg(BaseGlobals.MultiAdjust(169, true),BaseGlobals.MultiAdjust(169, true), this);
							_commStatusDlg.Location = BaseGlobals.MultiAdjust(new Point(33,97), true);
							CreatePopup(_commStatusDlg, QUATEVOStrings.STR("Connection Info"), true);
						}

					}
				}
			}

			if (_addressBookClick && BaseGlobals.MultiAdjust(new Rectangle(29, 271, 35, 23)).Contains(new Point(e.X,e.Y)))
			{
				// The address book opens once and later clicks only bring it forward. FormClosed
				// clears the reference when it closes, so the next click builds a new one seeded
				// from the current controls.
				if (_addressBookForm == null)
				{
					AddressBookItem item = new AddressBookItem();
			
					item.Device = "SS200";
					item.Type = _type;
					
					item.SensorID = _idBox.Text;
					item.Baud = _baudCombo.Text;
					item.COM_Port = _portCombo.Text;
						
					// If connected, set based on connection instead of selections
					if ( QUATEVODriver._commInfoStruct._status == CommStatus.Connected )
					{
						string strTmp;

						WxCommPort.WxCommSettingsStruct ss = QUATEVODriver.SettingsStruct;
						strTmp = ss._portBaud.ToString();
						// The enum name such as "bps9600" loses its first three letters, giving
						// "9600 bps" to match the combo text.
						item.Baud = strTmp.Substring(3) + " " + QUATEVOStrings.STR("bps");
						strTmp = QUATEVODriver.SettingsStruct._portName;
						// A device path such as "//./COM12:" becomes "COM12", the form used in the
						// port list.
						if ( strTmp.StartsWith("//./"))
						{
							strTmp = strTmp.Substring(4);
						}

						if (strTmp.EndsWith(":"))
						{
							strTmp = strTmp.Substring(0, strTmp.Length - 1);
						}

						item.COM_Port = strTmp;
					}

					item.IP_Address =  _ipAddrBox.Text;
					item.IP_Port = _ipPortBox.InputString;  
					item.PhoneNumber = _phoneText.Text;

					Form parentForm = this;
					_addressBookForm = new AddressBookForm(ref parentForm, item, ActualLocation, false, false, false);
					_addressBookForm.Closed += new EventHandler(FormClosed);

					_addressBookForm.ComPorts = _portCombo.Items;
					_addressBookForm.BaudRates = _baudCombo.Items;
					// The address book offers only Serial and Internet as connection types.
					_addressBookForm.ConnectionTypes = new String[] {QUATEVOStrings.STR("Serial"), QUATEVOStrings.STR("Internet")};

					_addressBookForm.Visible = false;
					_addressBookForm.Show();
					_addressBookForm.BringToFront();
				}
				else
				{
					_addressBookForm.BringToFront();
				}

				// While connected, each click re-reads the sensor's description, serial number and
				// ID into the open book. Those fields are left as they were if the query gets no
				// reply.
				if ( QUATEVODriver._commInfoStruct._status == CommStatus.Connected )
				{
					S0_GetConfigSettingsMsg s0Msg = new S0_GetConfigSettingsMsg();
				
					if ( s0Msg.Communicate() == true )
					{
						_addressBookForm.Description = s0Msg.Description;
						_addressBookForm.SerialNumber = s0Msg.SerialNumber;
						_addressBookForm.SensorID = s0Msg.MultiDropID;
					}
				

					_addressBookForm.Connected = true;
									
				}
			}
			else if (_addressBookClick)
			{
				_addressBookClick = false;
				Invalidate(BaseGlobals.MultiAdjust(new Rectangle(29, 271, 35, 23)));
			}
			else if (_errorlogClicked)
			{
				_errorlogClicked = false;
				Invalidate(BaseGlobals.MultiAdjust(new Rectangle(170, 271, 24, 25)));

				if (BaseGlobals.MultiAdjust(new Rectangle(170, 271, 25, 23)).Contains(new Point(e.X,e.Y)))
				{					
					
					// The error log dialog is built, shown through DisplayErrorLog and disposed in
					// one step, so nothing refers to it afterwards.
					CommStatusDlg errorDlg = new CommStatusDlg(BaseGlobals.MultiAdjust(169, true), BaseGlobals.MultiAdjust(169, true), this);
					
					errorDlg.BuildErrorLog();
					errorDlg.DisplayErrorLog();
					
					errorDlg.Dispose();

					
				}
			}


			_addressBookClick = false;				
			Update();
		}

		/// <summary>
		/// Callback from every connection popup. It only stores the result, which StatusTimerTick
		/// handles on its next tick, and it saves the sensor's ID right away.
		/// </summary>
		private void ConnectionPopupEvent(string result)
		{
			_connPopupResult = result;

			// Display the connected sensor dev ID
			string idstr = "0000" + QUATEVODriver.MultidropID;
			// The ID is padded to four digits by keeping the last four characters: "12" becomes
			// "000012" and then "0012"; "12345" becomes "2345".
			_deviceID = _idBox.Text = idstr.Substring(idstr.Length - 4);
			BaseRegistry baseReg = new BaseRegistry(BaseGlobals.FullFramework);
			baseReg.SetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM", "DeviceID", _deviceID);
			Invalidate(BaseGlobals.MultiAdjust(new Rectangle(0, 0, 5, 5), true, true, false));
			Update();
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Handles the connect button. Connects when disconnected, otherwise disconnects.
		/// </summary>
		/// <param name="sender">the connect button</param>
		/// <param name="e">event parameters</param>
		public void ConnectBtnClick(object sender, EventArgs e)
		{
			if (_advancedSettingsForm != null)
			{
				try
				{
					_advancedSettingsForm.Hide();
				}
				catch 
				{
					//this form should exist
				}
			}


			if (CommState == CommStatus.Disconnected)
			{
				int iCounter;

				for (iCounter = 0; iCounter < QUATEVODriver._channelCfg.Length; iCounter++)
				{
					QUATEVODriver._channelCfg[iCounter] = null;
				}

				// Reset the discovery range values
				QUATEVODriver._chDiscoveryRanges[0] = 0;
				QUATEVODriver._chDiscoveryRanges[1] = 0;
				QUATEVODriver._chDiscoveryRanges[2] = 0;

				if (_settings._portType == CommType.Serial || _settings._portType == CommType.Modem)
				{
					if (ValidateCommPort() == false)
					{
						return;
					}
				}
				
				if (GetCommFormSettings() == false)
				{
					return;
				}

				// Saving before the attempt keeps the user's choices even when the connection then
				// fails.
				SaveSettingsToRegistry();
	
				EstablishConnection();
			}
			else
			{
				TerminateConnection();
				this.Refresh();
			}
		}

		/// <summary>
		/// Handles the painting of the connection box graphics.
		/// </summary>
		/// <param name="g">graphics objects of box</param>
		private void DrawConnectionTypeBox(Graphics g)
		{
			bool	releaseGraphics = false;
			if (g == null)
			{
				g = CreateGraphics();
				releaseGraphics = true;
			}

			Color border = SSMColors._InnerBevelMedium;
			Color fill = SSMColors._DefaultGroupBox; 
			Color highlight = Color.White; 
			Color text = SSMColors._ActiveGroupText; 
			Color inactiveText = SSMColors._InactiveGroupText;
			
			if (CommState != CommStatus.Disconnected)
			{
				text = border; 
				inactiveText = SSMColors._DisabledText;
			} 

			Font	font	= new Font("Tahoma", 8, FontStyle.Bold);

			BaseGlobals.FillRectangle(g, fill, 5, 54, 224, 68, true);
			BaseGlobals.DrawRectangle(g, highlight, 6, 55, 221, 65, true);
			BaseGlobals.DrawRectangle(g, border, 7, 56, 219, 63, true);

			if (_type == QUATEVOStrings.STR("Serial"))
			{
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Port"), font, text, 10, 59, true);
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Speed"), font, text, 109, 59, true);
			}
			if (_type == QUATEVOStrings.STR("Internet"))
			{
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Address"), font, text, 11, 59, true);
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Port"), font, text, 162, 59, true);
			}
			if (_type == QUATEVOStrings.STR("Modem"))
			{
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Ph#"), font, text, 10, 97, true);
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Port"), font, text, 10, 67, true);
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Speed"), font, text, 101, 67, true);
			}

			if (_type == QUATEVOStrings.STR("Simulator"))
			{
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Virtual Sensor File"), font, text, 15, 60, true);
			}
			

			if (releaseGraphics)
			{
				g.Dispose();
			}
		}
		/// <summary>
		/// Handles the drawing of the graphics for the tabs that select
		/// the connection type.
		/// </summary>
		/// <param name="g">graphics object used to draw the tabs</param>
		private void DrawConnectionTypeTabs(Graphics g)
		{
			int extraOffset = 0;

			// Captions shift 2 pixels right when not running on the full framework.
			if(!BaseGlobals.FullFramework)
			{
				extraOffset = 2;
			}
			bool	releaseGraphics = false;
			if (g == null)
			{
				g = CreateGraphics();
				releaseGraphics = true;
			}

			Color border = SSMColors._InnerBevelMedium;
			Color fillBlue = SSMColors._DefaultGroupBox; 
			Color highlight = Color.White; 
			Color text = SSMColors._ActiveGroupText; 
			Color inactiveText = SSMColors._InactiveGroupText;

			Icon tmpIcon;
			Icon tmpIcon2;
			Icon tmpIcon3;

			tmpIcon = _connectionSerialIcon;
			tmpIcon2 = _connectionInternetIcon;
			tmpIcon3 = _connectionVirtualIcon;

			if (CommState != CommStatus.Disconnected)
			{
				tmpIcon = _connectionSerialIconDisabled;
				tmpIcon2 = _connectionInternetIconDisabled;
				tmpIcon3 = _connectionVirtualIconDisabled;
				text = border; 
				inactiveText = SSMColors._DisabledText;
			} 

			Font	font	= new Font("Tahoma", 8, FontStyle.Bold);


			if (_type == QUATEVOStrings.STR("Serial"))
			{
				BaseGlobals.FillRectangle(g, fillBlue, 5, 4, 54, 51, true);
				BaseGlobals.DrawRectangle(g, highlight, 6, 5, 52, 51, true);
				BaseGlobals.DrawRectangle(g, border, 7, 6, 50, 51, true);

				BaseGlobals.DrawLine(g, fillBlue, 8, 55, 55, 55, true);
				BaseGlobals.DrawLine(g, fillBlue, 8, 56, 55, 56, true);
				

				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Serial"), font, text, 14+extraOffset, 36, true);
				BaseGlobals.DrawIcon(g, tmpIcon, 16, 14, true);

				// Painting the selected tab also sets _settings._portType, so the port type
				// follows _type after every repaint, before GetCommFormSettings runs.
				_settings._portType = CommType.Serial;
			}
			else
			{
				BaseGlobals.DrawRectangle(g, border, 5, 4, 54, 48, true);
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Serial"), font, inactiveText, 14+extraOffset, 33, true);
				BaseGlobals.DrawIcon(g, tmpIcon, 16, 11, true);
			}

			if (_type == QUATEVOStrings.STR("Internet"))
			{
				BaseGlobals.FillRectangle(g, fillBlue, 61, 4, 55, 51, true);
				BaseGlobals.DrawRectangle(g, highlight, 62, 5, 53, 51, true);
				BaseGlobals.DrawRectangle(g, border, 63, 6, 51, 51, true);

				BaseGlobals.DrawLine(g, fillBlue, 64, 55, 112, 55, true);
				BaseGlobals.DrawLine(g, fillBlue, 64, 56, 112, 56, true);

				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Internet"), font, text, 63+extraOffset, 36, true);
				BaseGlobals.DrawIcon(g, tmpIcon2, 76, 10, true);
				_settings._portType = CommType.Network;
			}
			else
			{
				BaseGlobals.DrawRectangle(g, border, 61, 4, 55, 48, true);
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Internet"), font, inactiveText, 63+extraOffset, 33, true);
				BaseGlobals.DrawIcon(g, tmpIcon2, 76, 7, true);
			}

			if (_type == QUATEVOStrings.STR("Simulator"))
			{
				BaseGlobals.FillRectangle(g, fillBlue, 118, 4, 55, 51, true);
				BaseGlobals.DrawRectangle(g, highlight, 119, 5, 53, 51, true);
				BaseGlobals.DrawRectangle(g, border, 120, 6, 51, 51, true);

				BaseGlobals.DrawLine(g, fillBlue, 121, 55, 169, 55, true);
				BaseGlobals.DrawLine(g, fillBlue, 121, 56, 169, 56, true);

				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Virtual"), font, text, 125+extraOffset, 36, true);
				BaseGlobals.DrawIcon(g, tmpIcon3, 130, 11, true);
				_settings._portType = CommType.Virtual;

			}
			else
			{
				BaseGlobals.DrawRectangle(g, border, 118, 4, 55, 48, true);
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Virtual"), font, inactiveText, 125+extraOffset, 33, true);
				BaseGlobals.DrawIcon(g, tmpIcon3, 130, 8, true);
			}

			if (_type == QUATEVOStrings.STR("Modem"))
			{
				BaseGlobals.FillRectangle(g, fillBlue, 175, 4, 55, 51, true);
				BaseGlobals.DrawRectangle(g, highlight, 176, 5, 53, 51, true);
				BaseGlobals.DrawRectangle(g, border, 177, 6, 51, 51, true);
				BaseGlobals.DrawLine(g, fillBlue, 178, 55, 226, 55, true);
				BaseGlobals.DrawLine(g, fillBlue, 178, 56, 226, 56, true);
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Modem"), font, text, 180+extraOffset, 36, true);
				BaseGlobals.DrawIcon(g, _connectionModemIcon, 190, 10, true);
				_settings._portType = CommType.Modem;
			}
			else
			{
				BaseGlobals.DrawRectangle(g, border, 175, 4, 55, 48, true);
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Modem"), font, inactiveText, 180+extraOffset, 33, true);
				BaseGlobals.DrawIcon(g, _connectionModemIcon, 190, 7, true);
			}

			font.Dispose();
			if (releaseGraphics)
			{
				g.Dispose();
			}
		}

		/// <summary>
		/// Paints the small graphic icons on the bottom of the window.
		/// </summary>
		/// <param name="g">the graphics object used to paint the icons</param>
		private void DrawIconToolBar(Graphics g)
		{
			BaseGlobals.FillRectangle(g, Color.White, 0, 270, 234, 25, true);
			if (_homePressed)
			{
				BaseGlobals.FillRectangle(g, Color.LightBlue, 6, 275, 21, 18, true);
			}
			BaseGlobals.DrawIcon(g, _homeIcon, 7, 276, true);

			if (_type != QUATEVOStrings.STR("Simulator"))
			{
				if (_addressBookForm == null && _addressBookClick == true)
				{
					BaseGlobals.DrawIcon(g, _addressBookOpenIcon, 29, 271, true);
				}
				else
				{
					BaseGlobals.DrawIcon(g, _addressBookIcon, 29, 271, true);
				}
		
			}

			if(QUATEVODriver.DriverErrorLog.NumEntries > 0)
			{
				if(_errorlogClicked)
				{
					BaseGlobals.FillRectangle(g, Color.Khaki, 169, 269, _errorLogIcon.Width + 2, _errorLogIcon.Height + 1, true);
				}	
				BaseGlobals.DrawIcon(g, _errorLogIcon, 170, 271, true);
			}


			if (_shortcutPressed)
			{
				BaseGlobals.FillRectangle(g, Color.Khaki, 210, 272, QUATEVODriver._commInfoStruct._statusIcon.Width, QUATEVODriver._commInfoStruct._statusIcon.Height, true);
			}
			BaseGlobals.DrawIcon(g, QUATEVODriver._commInfoStruct._statusIcon, 210, 272, true);
		}
		/// <summary>
		/// Handles the painting of the Sensor Config box on the communication form.
		/// </summary>
		/// <param name="g">graphics object to paint the box</param>
		private void DrawSensorConfigBox(Graphics g)
		{
			bool	releaseGraphics = false;
			if (g == null)
			{
				g = CreateGraphics();
				releaseGraphics = true;
			}

			Color border = SSMColors._InnerBevelMedium;
			Color fillBlue = SSMColors._DefaultGroupBox; 
			Color highlight = Color.White; 
			Color text = SSMColors._ActiveGroupText; 
			
			if (CommState != CommStatus.Disconnected)
			{
				text = border; 
			} 


			Font	font	= new Font("Tahoma", 8, FontStyle.Bold);

			BaseGlobals.FillRectangle(g, fillBlue, 5, 180, 224, 58, true);
			BaseGlobals.DrawRectangle(g, highlight, 6, 181, 222, 56, true);
			BaseGlobals.DrawRectangle(g, border, 7, 182, 220, 54, true);

			if (_sensorConfig == "Isolated")
			{
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Select this tab ONLY when a\nsingle sensor is connected\nto the communication line."), font, text, 37, 189, true);
			}

			if (_sensorConfig == "Multi-drop")
			{
				_autoDetectRadioBtn.Visible = true;
				_useIdRadioBtn.Visible = true;
				_idBox.Visible = true;
			}
			else
			{
				_autoDetectRadioBtn.Visible = false;
				_useIdRadioBtn.Visible = false;
				_idBox.Visible = false;

			}

			if(CommState == CommStatus.Disconnected)
			{
				_autoDetectRadioBtn.Enabled = true;
				_useIdRadioBtn.Enabled = true;
				// The ID box is re-enabled only for "Enter sensor ID"; it is never disabled here
				// while disconnected, which RadioButtonsChanged handles.
				if( _useIdRadioBtn.Checked)
				{
					_idBox.Enabled = true;
				}
			}
			else
			{
				_autoDetectRadioBtn.Enabled = false;
				_useIdRadioBtn.Enabled = false;
				_idBox.Enabled = false;
			}

			font.Dispose();
			if (releaseGraphics)
			{
				g.Dispose();
			}
		}
		/// <summary>
		/// Handles the draw methods for the sensor config tabs.
		/// </summary>
		/// <param name="g">graphics object to draw tabs</param>
		private void DrawSensorConfigTabs(Graphics g)
		{
			int extraOffset = 0;

			if(!BaseGlobals.FullFramework)
			{
				extraOffset = 2;
			}

			bool	releaseGraphics = false;
			if (g == null)
			{
				g = CreateGraphics() ;
				releaseGraphics = true;
			}

			Color border = SSMColors._InnerBevelMedium;
			Color fillBlue = SSMColors._DefaultGroupBox; 
			Color highlight = Color.White; 
			Color text = SSMColors._ActiveGroupText; 
			Color inactiveText = SSMColors._InactiveGroupText;

			Icon tmpIcon;
			Icon tmpIcon2;

			tmpIcon = _isolatedIcon;
			tmpIcon2 = _multiDropIcon;
			if (CommState != CommStatus.Disconnected)
			{
				tmpIcon = _isolatedIconDisabled;
				tmpIcon2 = _multiDropIconDisabled;
				text = border; 
				inactiveText = SSMColors._DisabledText;
			} 

			Font	font	= new Font("Tahoma", 8, FontStyle.Bold);

			if (_sensorConfig == "Isolated")
			{
				BaseGlobals.FillRectangle(g, fillBlue, 5, 127, 101, 54, true);
				BaseGlobals.DrawRectangle(g, highlight, 6, 128, 99, 54, true);
				BaseGlobals.DrawRectangle(g, border, 7, 129, 97, 54, true);
				BaseGlobals.DrawLine(g, fillBlue, 8, 181, 102, 181, true);
				BaseGlobals.DrawLine(g, fillBlue, 8, 182, 102, 182, true);
				
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Isolated Sensor"), font, text, 9+extraOffset, 164, true);
				BaseGlobals.DrawIcon(g, tmpIcon, 23, 134, true);
			}
			else
			{
				BaseGlobals.DrawRectangle(g, border, 5, 127, 101, 51, true);
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("IsolatedSensor"), font, inactiveText, 8+extraOffset, 161, true);
				BaseGlobals.DrawIcon(g, tmpIcon, 23, 131, true);
			}

			if (_sensorConfig == "Multi-drop")
			{
				BaseGlobals.FillRectangle(g, fillBlue, 108, 127, 121, 54, true);
				BaseGlobals.DrawRectangle(g, highlight, 109, 128, 119, 54, true);
				BaseGlobals.DrawRectangle(g, border, 110, 129, 117, 54, true);

				BaseGlobals.DrawLine(g, fillBlue, 111, 181, 225, 181, true);
				BaseGlobals.DrawLine(g, fillBlue, 111, 182, 225, 182, true);

				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Multi-drop Network"), font, text, 112+extraOffset, 164, true);
				BaseGlobals.DrawIcon(g, tmpIcon2, 117, 134, true);
			} 
			else
			{
				BaseGlobals.DrawRectangle(g, border, 108, 127, 121, 51, true);
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Multi-drop Network"), font, inactiveText, 112+extraOffset, 161, true);
				BaseGlobals.DrawIcon(g, tmpIcon2, 117, 131, true);
			}

			font.Dispose();
			if (releaseGraphics)
			{
				g.Dispose();
			}
		}
		
		/// <summary>
		/// call this function to connect to the sensor indicated by the values in the
		/// range controls. It does NOT determine if the range controls contain valid values.
		/// </summary>
		/// <returns>nothing</returns>
		private void EstablishConnection()
		{
			// Auto discovery takes priority for multi-drop with auto detect on any real line. The
			// Connecting guard lets AutoDetectionFormClosed call back in and fall through to the
			// branch for the line type.
			if (_type != QUATEVOStrings.STR("Simulator") && _sensorConfig == "Multi-drop" && _autoDetectRadioBtn.Checked == true &&
				CommState != CommStatus.Connecting)
			{
				CommState = CommStatus.Connecting;
				AutomaticDetection();
			}
			else if (_type == QUATEVOStrings.STR("Serial"))
			{
				CommState = CommStatus.Connecting;

				// With AutoDetect selected, every real port (entries 1..Count-1) is handed to the
				// popup to try. With a named port the popup gets null and uses
				// _settings._portName. For example [AutoDetect, COM1, COM3] gives {COM1, COM3}.
				// The shown text decides, as ValidateCommPort reads it: a typed port keeps the index.
				if(_portCombo.Text == QUATEVOStrings.STR("AutoDetect"))
				{
					string[] items = new string[_portCombo.Items.Count - 1];

					for(int i = 1; i < _portCombo.Items.Count; i++)
					{
						items[i-1] = _portCombo.Items[i].ToString();
					}

					_serialPopup = new SerialConnectionPopup(_settings, items);
				}
				else
					_serialPopup = new SerialConnectionPopup(_settings, null);

				// The popup reports through ConnectionPopupEvent; the connection completes on a
				// later timer tick, not in this method.
				_serialPopup.NotifyConnectionPopupEvent += new SerialConnectionPopup.ConnectionPopupEvent(ConnectionPopupEvent);
				_serialPopup.Location = BaseGlobals.MultiAdjust(new Point(56, 79), true, true, false);
				_serialPopup.Width = BaseGlobals.MultiAdjust(123, true);
				_serialPopup.Height = BaseGlobals.MultiAdjust(136, true);
				Controls.Add(_serialPopup);
				HideTaskbar();
				_serialPopup.Show();
				_serialPopup.BringToFront();
				ShowTaskbar();
			}
			else if (_type == QUATEVOStrings.STR("Internet"))
			{
				CommState = CommStatus.Connecting;
								
				_internetPopup = new InternetConnectionPopup(_settings);
				_internetPopup.Width = BaseGlobals.MultiAdjust(151, true);
				_internetPopup.Height = BaseGlobals.MultiAdjust(136, true);
				_internetPopup.NotifyConnectionPopupEvent += new InternetConnectionPopup.ConnectionPopupEvent(ConnectionPopupEvent);
				_internetPopup.Location = BaseGlobals.MultiAdjust(new Point(42, 79), true, true, false);
				Controls.Add(_internetPopup);
				_internetPopup.Show();
				_internetPopup.BringToFront();
			}
			else if (_type == QUATEVOStrings.STR("Modem"))
			{
				CommState = CommStatus.Connecting;

				_modemPopup = new ModemConnectionPopup(_settings, this);
				_modemPopup.NotifyConnectionPopupEvent += new ModemConnectionPopup.ConnectionPopupEvent(ConnectionPopupEvent);
				_modemPopup.Location = BaseGlobals.MultiAdjust(new Point(56, 79), true, true, false);
				_modemPopup.Show();
				_modemPopup.BringToFront();
			}
			else if (_type == QUATEVOStrings.STR("Simulator"))
			{
					// verify the file exists if not ask to create one
				if (SimulationFileExists() == false)
				{
					return;
				}


				Cursor.Current = Cursors.WaitCursor;
				
				// Only a return value of 1 counts as an open port; any other result goes to the
				// failure path below.
				if (QUATEVODriver.OpenPort(_settings) == 1)
				{
					Thread.Sleep(500);

					// Enable multidrop if use it's not set
					B2_EnableMultidropIDResponseMsg enableMsg = new B2_EnableMultidropIDResponseMsg();
					enableMsg.Communicate();

					X5_StopPushMsg s0Msg = new X5_StopPushMsg();
					
					
					// Only the reply to the stop-push message decides success; the reply to the
					// enable message is not checked.
					if ( s0Msg.Communicate() == true )
					{

						Cursor.Current = Cursors.Default;
						MessageDlg connectedDlg = new MessageDlg(QUATEVOStrings.STR("You are connected"), 6, true, this.ActualBounds,2000, 150, 62);
						connectedDlg.Text = QUATEVOStrings.STR("Connected") + "...";
						connectedDlg.Icon = this.IconCE;
						
						connectedDlg.ShowDialog();

						this.Update();
						

						// The configuration reads after the connected message are best effort. A
						// query with no reply leaves the driver's previous values, and MetricUnits
						// is only ever set to true here.
						S0_GetConfigSettingsMsg s01Msg = new S0_GetConfigSettingsMsg();
					
						if ( s01Msg.Communicate() == true )
						{
							QUATEVODriver.MultidropID = s01Msg.MultiDropID;
							QUATEVODriver.Serial = s01Msg.SerialNumber;
							QUATEVODriver.Location = s01Msg.Location;
							QUATEVODriver.Description = s01Msg.Description;
						}

						S01_GetConfigSettingsMsg s02Msg = new S01_GetConfigSettingsMsg();

						if ( s02Msg.Communicate() == true )
						{
							if ( s02Msg.Units == "Metric" )
							{
								QUATEVODriver.MetricUnits = true;
							}
						}

						SN0_GetADAlgorithmParametersMsg p0Msg = new SN0_GetADAlgorithmParametersMsg();
						if(p0Msg.Communicate() == true)
						{
							QUATEVODriver._sensorSetupInfo = p0Msg.GetSensorSetupInfo();
						}
						QUATEVODriver.SuspendPing = false;


						// new connected so we need the new timestamp
						QUATEVODriver._commInfoStruct._connectedTimestamp = new Timestamp();
						QUATEVODriver.DriverErrorLog.AddEntry(400, "--", QUATEVODriver.Errors.ErrorToString(400), QUATEVODriver._commInfoStruct._connectedTimestamp);

						// Setting Connected starts the monitor thread through the CommState
						// setter.
						CommState = CommStatus.Connected;
						
						if (this.CommEvent != null)
						{
							this.CommEvent("SS200", QUATEVODriver._commInfoStruct._status);
						}
						
						Cursor.Current = Cursors.Default;
						return;
					}
				}
				// Reached when OpenPort fails or the stop-push message gets no reply: the port is
				// closed, a 2-second failure message is shown and the status returns to
				// Disconnected.
				QUATEVODriver.ClosePort();
				Cursor.Current = Cursors.Default;

				MessageDlg statusDlg = new MessageDlg(QUATEVOStrings.STR("Connection failed!"), 
					6, true, this.ActualBounds, 2000, 100, 75);
				statusDlg.Text = QUATEVOStrings.STR("Connection failed!");
				statusDlg.Icon = this.IconCE;
				statusDlg.ShowDialog();
				CommState = CommStatus.Disconnected;

			}
		}

		/// <summary>
		/// On OK the chosen address book entry is copied into the controls and forces Multi-drop
		/// with "Enter sensor ID". A port or baud text not in the lists gives IndexOf -1, which
		/// clears that combo's selection. The type is taken verbatim, so the entry must hold the
		/// same STR text.
		/// </summary>
		private void FormClosed(object sender, EventArgs e)
		{
			if(sender == (object)_addressBookForm)
			{
				if(_addressBookForm.DialogResult == DialogResult.OK)
				{
					_idBox.Text = _addressBookForm.FormItem.SensorID;
					_type = _addressBookForm.FormItem.Type;
					_sensorConfig = "Multi-drop";

					_useIdRadioBtn.Checked = true;
					_autoDetectRadioBtn.Checked = false;

					_portCombo.SelectedIndex = _portCombo.Items.IndexOf(_addressBookForm.FormItem.COM_Port);
					_baudCombo.SelectedIndex = _baudCombo.Items.IndexOf(_addressBookForm.FormItem.Baud);

					_ipAddrBox.Text = _addressBookForm.FormItem.IP_Address;
					_ipPortBox.InputString = _addressBookForm.FormItem.IP_Port;

					_phoneText.Text = _addressBookForm.FormItem.PhoneNumber;
				}

				_addressBookForm = null;
				Refresh();
			}
			
		}
		/// <summary>
		/// This function gets the settings on this form in to usable values for
		/// the communication engine.
		/// </summary>
		/// <returns>true = succeeded, false = failed</returns>
		public bool GetCommFormSettings()
		{
			// get the settings on the form in to the settings for the 
			// communication engine
			if (_type == QUATEVOStrings.STR("Serial"))
			{
				_settings._portType = CommType.Serial;
			}
			else if (_type == QUATEVOStrings.STR("Internet"))
			{
				_settings._portType = CommType.Network;
			}
			else if (_type == QUATEVOStrings.STR("Modem"))
			{
				_settings._portType = CommType.Modem;
			}
			else if (_type == QUATEVOStrings.STR("Simulator"))
			{
				_settings._portType = CommType.Virtual;

			}
			else
			{
				_settings._portType = CommType.Serial; // error condition
			}

			// Isolated sensors target ChannelA and multi-drop targets Multidrop. The typed ID
			// becomes the driver's multidrop ID only with "Enter sensor ID" checked; otherwise it
			// is left for discovery.
			_settings._targetNet = TargetNetwork.ChannelA; //Hack to default 200A


			if (_sensorConfig == "Multi-drop") 
			{
				_settings._targetNet = TargetNetwork.Multidrop;
				if (_useIdRadioBtn.Checked == true)
				{
					QUATEVODriver.MultidropID = _idBox.Text;
				}

			}


			_settings._portName = _portCombo.Text;
			
			// Text that matches none of these branches leaves _portBaud at its previous value.
			if (_baudCombo.Text == QUATEVOStrings.STR("9600 bps")) 
			{
				_settings._portBaud = SerialComm.Baud.bps9600;
			}
			else if (_baudCombo.Text == QUATEVOStrings.STR("19200 bps"))  
			{
				_settings._portBaud = SerialComm.Baud.bps19200;
			}
			else if (_baudCombo.Text == QUATEVOStrings.STR("38400 bps"))
			{
				_settings._portBaud = SerialComm.Baud.bps38400;
			}
			else if (_baudCombo.Text == QUATEVOStrings.STR("57600 bps"))
			{
				_settings._portBaud = SerialComm.Baud.bps57600;
			}
			else if (_baudCombo.Text == QUATEVOStrings.STR("115200 bps"))
			{
				_settings._portBaud = SerialComm.Baud.bps115200;
			}
			else if (_baudCombo.Text == QUATEVOStrings.STR("230400 bps"))
			{
				_settings._portBaud = SerialComm.Baud.bps230400;
			}
			else if (_baudCombo.Text == QUATEVOStrings.STR("460800 bps"))
			{
				_settings._portBaud = SerialComm.Baud.bps460800;
			}
			else if (_baudCombo.Text == QUATEVOStrings.STR("921600 bps"))
			{
				_settings._portBaud = SerialComm.Baud.bps921600;
			}
			else if (_baudCombo.Text == QUATEVOStrings.STR("AutoDetect"))
			{
				_settings._portBaud = SerialComm.Baud.bpsAuto;
			}

			// Avanced Setting Hack
			_settings._dialMethod = ModemComm.Dial.Automatic;
			
			// A still-open advanced form of this line overrides the stored values. Without one, the
			// registry values for the current port type are used.
			if(_advancedSettingsForm != null && _advancedSettingsForm.ConnectionType == _settings._portType)
			{
				_settings._rxUserTimeout = _advancedSettingsForm.AddedDelay;
				_settings._rxBufSize = _advancedSettingsForm.RxBufferSize;
				_settings._portByteSize = _advancedSettingsForm.DataBits;
				_settings._portFlow  = _advancedSettingsForm.FlowControl;
				_settings._portParity = _advancedSettingsForm.PortParity;
				_settings._portStopBits = _advancedSettingsForm.PortStopBits;

				if(_advancedSettingsForm.ManualDial)
				{
					_settings._dialMethod = ModemComm.Dial.Manual;
				}
			}
			else 
			{
				RetrieveAdvancedSettingsFromRegistry();

			}
			//Hack end

			_settings._netAddress.AddressString = _ipAddrBox.Text;
			// Only the first field of the port box is used as the network port number.
			_settings._portNum.Port = _ipPortBox.FieldValues[0];
			_settings._phoneNum.Number = _phoneText.Text;
 
			if (CommType.Virtual == _settings._portType)
			{
				if (_browseSimulation.FilePath == "")
				{
					MessageDlg selectValidFile = new MessageDlg(QUATEVOStrings.STR("Please provide a virtual sensor file."), 4, true, this.ActualBounds);
					selectValidFile.ShowDialog();
					selectValidFile.Dispose();
					return false;
				}

				// Everything from the first dot of the whole path is replaced: "run.txt" becomes
				// "run.vsf" and "a.b.txt" becomes "a.vsf". The resulting path is used as the port
				// name.
				if (!_browseSimulation.FilePath.EndsWith(".vsf"))
				{
					_browseSimulation.FilePath = _browseSimulation.FilePath.Substring(0, _browseSimulation.FilePath.IndexOf(".")) + ".vsf";
				}

				_settings._portName = _browseSimulation.FilePath;

			}
			if (_settings._portType == CommType.Modem)
			{
				BaseRegistry baseReg = new BaseRegistry(BaseGlobals.FullFramework);
				
				// Get modem string
				_settings._phoneNum.Number = _phoneText.Text;
				_settings._initString = baseReg.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Modem", "InitString");
				_settings._portName = _phonePortCombo.Text;

				if (_phoneBaudCombo.Text == QUATEVOStrings.STR("9600 bps")) 
				{
					_settings._portBaud = SerialComm.Baud.bps9600;
				}
				else if (_phoneBaudCombo.Text == QUATEVOStrings.STR("19200 bps"))  
				{
					_settings._portBaud = SerialComm.Baud.bps19200;
				}
				else if (_phoneBaudCombo.Text == QUATEVOStrings.STR("38400 bps"))
				{
					_settings._portBaud = SerialComm.Baud.bps38400;
				}
				else if (_phoneBaudCombo.Text == QUATEVOStrings.STR("57600 bps"))
				{
					_settings._portBaud = SerialComm.Baud.bps57600;
				}
				else if (_phoneBaudCombo.Text == QUATEVOStrings.STR("115200 bps"))
				{
					_settings._portBaud = SerialComm.Baud.bps115200;
				}
				else if (_phoneBaudCombo.Text == QUATEVOStrings.STR("230400 bps"))
				{
					_settings._portBaud = SerialComm.Baud.bps230400;
				}
				else if (_phoneBaudCombo.Text == QUATEVOStrings.STR("460800 bps"))
				{
					_settings._portBaud = SerialComm.Baud.bps460800;
				}
				else if (_phoneBaudCombo.Text == QUATEVOStrings.STR("921600 bps"))
				{
					_settings._portBaud = SerialComm.Baud.bps921600;
				}
				else if (_phoneBaudCombo.Text == QUATEVOStrings.STR("AutoDetect"))
				{
					_settings._portBaud = SerialComm.Baud.bpsAuto;
				}

				// An "L" plus the stored Speaker value is appended when the trimmed init string
				// has no "L" after its first character. For example "ATZ" with no Speaker value
				// becomes "ATZL0", because GetRegInt falls back to 0.
				if (_settings._initString.Trim().IndexOf("L") <= 0) 
				{
					_settings._initString += "L" +  GetRegInt(baseReg.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Modem", "Speaker"), 0);
				}
			}
			return true;
		}
		/// <summary>
		/// Gets the config tab rectangle based on the type being passed in.
		/// </summary>
		/// <param name="config">type of config tab: Isolated or Multi-drop</param>
		private Rectangle GetConfigTabRect(string config)
		{
			int				x = 0;
			int				y = 0;
			int				width = 0;
			int				height = 0;

			if (config == "Isolated")
			{
				x += 5;
				y += 127;
				width = 101;
				height = 59;

			}
			else if (config == "Multi-drop")
			{
				x += 108;
				y += 127;
				width = 121;
				height = 59;
			}

			return BaseGlobals.MultiAdjust(new Rectangle(x, y, width, height));
		}
		/// <summary>
		/// Gets the tab rectangle of the connection supplied
		/// </summary>
		/// <param name="type">connection type to get tab rectangle</param>
		/// <returns>Rectangle object of tab</returns>
		private Rectangle GetConnectionTabRect(string type)
		{
			int				x = 0;
			int				y = 0;
			int				width = 0;
			int				height = 0;

			if (type == QUATEVOStrings.STR("Serial"))
			{
				x += 5;
				y += 4;
				width = 54;
				height = 56;
			}
			else if (type == QUATEVOStrings.STR("Modem"))
			{
				x += 175;
				y += 4;
				width = 55;
				height = 56;
			}
			else if (type == QUATEVOStrings.STR("Internet"))
			{
				x += 61;
				y += 4;
				width = 55;
				height = 56;
			}
			else if (type == QUATEVOStrings.STR("Simulator"))
			{
				x += 118;
				y += 4;
				width = 55;
				height = 56;
			}

			return BaseGlobals.MultiAdjust(new Rectangle(x, y, width, height));			
		}
		/// <summary>
		/// returns the connection type selected on which tab has mouse down
		/// was pressed over
		/// </summary>
		/// <param name="pt">The point of the mouse down</param>
		/// <returns>string of connction type selected</returns>
		private string GetConnectionTypeSelected(Point pt)
		{
			if (BaseGlobals.MultiAdjust(new Rectangle(5, 4, 53, 47)).Contains(pt))
			{
				return QUATEVOStrings.STR("Serial");
			}
			else if (BaseGlobals.MultiAdjust(new Rectangle(61, 4, 54, 47)).Contains(pt))
			{
				return QUATEVOStrings.STR("Internet");
			}
			else if (BaseGlobals.MultiAdjust(new Rectangle(118, 4, 54, 47)).Contains(pt))
			{
				return QUATEVOStrings.STR("Simulator");
			}
			else if (BaseGlobals.MultiAdjust(new Rectangle(175, 4, 54, 47)).Contains(pt))
			{
				return QUATEVOStrings.STR("Modem");
			}

			return "";
		}
		/// <summary>
		/// gets a value from string. Returns deafult value
		/// if it can not parse the string.
		/// </summary>
		/// <param name="regStr">string to parse</param>
		/// <param name="defVal">default value if it can not setup string</param>
		/// <returns>the parsed value, or the default value if parsing failed</returns>
		private int GetRegInt(string regStr, int defVal)
		{
			int iTmp = 0;

			try
			{
				iTmp = int.Parse(regStr);
			} 
			catch 
			{
				iTmp = defVal;
			}


			return iTmp;
		}
		/// <summary>
		/// Returns the sensor type selected by the position on which
		/// the mouse as pressed
		/// </summary>
		/// <param name="pt">point of mouse down event</param>
		/// <returns>string of sensor type selected</returns>
		private string GetSensorConfigSelected(Point pt)
		{
			if (BaseGlobals.MultiAdjust(new Rectangle(5, 127, 100, 51)).Contains(pt))
			{
				return "Isolated";
			}
			else if (BaseGlobals.MultiAdjust(new Rectangle(109, 127, 120, 51)).Contains(pt))
			{
				return "Multi-drop";
			}
		
			return "";
		}

		/// <summary>
		/// Handles the result returned from the communication connection popup form.
		/// </summary>
		private void HandleConnectionPopupResult()
		{
	
			if (_connPopupResult == QUATEVOStrings.STR("Connection failing"))
			{
				_connPopupResult = "";
				CommState = CommStatus.Disconnected;
			}

			if(_connPopupResult == QUATEVOStrings.STR("Cancelled") || _connPopupResult == QUATEVOStrings.STR("Failed"))
			{
				_connPopupResult = "";
				// A short pause comes before the port is closed.
				Thread.Sleep(100);
				QUATEVODriver.ClosePort();
				CommState = CommStatus.Disconnected;
				if(_serialPopup != null)
				{
					_serialPopup.Hide();
					_serialPopup.Dispose();
					_serialPopup = null;
				}
				if(_modemPopup != null)
				{
					_modemPopup.Hide();
					_modemPopup.Dispose();
					_modemPopup = null;

				}
				if(_internetPopup != null)
				{
					_internetPopup.Hide();
					_internetPopup.Dispose();
					_internetPopup = null;
				}
				Refresh();
			}
			else if(_connPopupResult == QUATEVOStrings.STR("Connected"))
			{
				_connPopupResult = "";
				if(_serialPopup != null)
				{
					_serialPopup.Hide();
					_serialPopup.Dispose();
					_serialPopup = null;
				}
				if(_modemPopup != null)
				{
					_modemPopup.Hide();
					_modemPopup.Dispose();
					_modemPopup = null;

				}
				if(_internetPopup != null)
				{
					_internetPopup.Hide();
					_internetPopup.Dispose();
					_internetPopup = null;
				}

				QUATEVODriver.SuspendPing = false;
				CommState = CommStatus.Connected;

				// new connected so we need the new timestamp
				QUATEVODriver._commInfoStruct._connectedTimestamp = new Timestamp();
				QUATEVODriver.DriverErrorLog.AddEntry(400, "--", QUATEVODriver.Errors.ErrorToString(400), QUATEVODriver._commInfoStruct._connectedTimestamp);

				Cursor.Current = Cursors.Default;
				VerifyCompatibility();
				GetSensorEdition();
				
				if (this.CommEvent != null)
				{
					this.CommEvent("SS200", QUATEVODriver._commInfoStruct._status);
				}
			}
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Monitors the connection status of the current sensor connection.
		/// </summary>
		private void MonitorCommStatusThread()
		{
			_statusMonitorStopped = false;
			while(true)
			{
				_monitorCycles++;

				// Force the cached TimeZone to refresh
				if(_monitorCycles == 5 ||
					_monitorCycles == 10 ||
					_monitorCycles == 15)
				{
					typeof(TimeZone).GetField("currentTimeZone", BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic).SetValue(null, null);

				}

				// Checked before any ping, so TerminateConnection's switch to Disconnecting ends
				// the loop within one cycle plus any message in flight.
				if(CommState == CommStatus.Disconnected || CommState == CommStatus.Disconnecting)
				{
					break;
				}
					
				// Ping the device every 15 cycles
				if(QUATEVODriver.SuspendPing == false)
				{
					// The check runs at most once every 15 cycles, about 1.5 s plus message time.
					// While pinging is suspended the counter is never reset, so it keeps growing
					// and the time-zone refresh at 5, 10 and 15 stops until the counter is reset
					// again.
					if(_monitorCycles >= 15)
					{  
						_monitorCycles = 0;

						// Verify the Com
						if(QUATEVODriver.StatusFlag == false)
						{
							if(QUATEVODriver.MonitorFlag == false)
							{
								// Verify its communicating
								XC_StopPushMsg stopPushMsg = new XC_StopPushMsg();
						
								if(stopPushMsg.Communicate() == true)
								{
									_monitorState = CommStatus.Connected;
									_monitorUpdate = true;
								}
								else
								{
									_monitorState = CommStatus.NoResponse;
									_monitorUpdate = true;

								}
							}
						}
						else
						{
							_monitorState = CommStatus.Connected;
							_monitorUpdate = true;
							QUATEVODriver.StatusFlag = false;
						}
	
						QUATEVODriver.MonitorFlag = false;

					}
				}


				// Monitor Timestamp
				QUATEVODriver._commInfoStruct._newInfo = true;

				if(_stopStatusMonitor == true)
				{
					break;
				}
				Thread.Sleep(100); // Monitor activity few times per second
			}
			// Reports stopped first so StopMonitor can return, then clears the thread reference so
			// the CommState setter may start a new monitor.
			_statusMonitorStopped = true;
			_commMonitorThread = null;
		}
		/// <summary>
		/// handle the background paint event. Don't paint background in this function, because
		/// double buffering is used.
		/// </summary>
		/// <param name="e">graphics that we are painting on</param>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
		
		/// <summary>
		/// this fucntion controls how the window is painted.
		/// double buffering is used. This means that the painting in actually done into
		/// a bitmap, and then the graphics are slammed onto the screen directly rather than
		/// painting each individual graphic.
		/// </summary>
		/// <param name="e">graphics to paint on</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs pe = new PaintEventArgs(g, e.ClipRectangle);
			g.Clear(BackColor);

			base.OnPaintBackground(pe);
			base.OnPaint(pe);

			DrawConnectionTypeBox(g);
			DrawConnectionTypeTabs(g);
			DrawSensorConfigBox(g);
			DrawSensorConfigTabs(g);

			DrawIconToolBar(g);

			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			g.Dispose();

			UpdateConnectionBoxControls();
		}

		/// <summary>
		/// Rebuilds the serial port list whenever the combo gets focus.
		/// </summary>
		private void PortComboFocused(object sender, EventArgs e)
		{
			RetrieveCOMPortsFromRegistry();
		}

		/// <summary>
		/// Retreieves settings from the registry that pertain to advanced settings.
		/// </summary>
		private void RetrieveAdvancedSettingsFromRegistry()
		{
			BaseRegistry baseReg = new BaseRegistry(BaseGlobals.FullFramework);
			string sTmp;

			sTmp = "0";
			string rxBuf = "0";
			
			_settings._rxUserTimeout = 0;
			_settings._rxBufSize = 0;
			switch (_settings._portType)
			{
				case CommType.Serial:
					sTmp = baseReg.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Serial", "AddedDelay");
					rxBuf = baseReg.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Serial", "BufferSize");
					break;
				case CommType.Modem:
					sTmp = baseReg.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Modem", "AddedDelay");
					rxBuf = baseReg.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Modem", "BufferSize");
					if(baseReg.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Modem", "DialMode") == "Manual")
						_settings._dialMethod = ModemComm.Dial.Manual;
					break;
				case CommType.Network:
					sTmp = baseReg.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Network", "AddedDelay");
					rxBuf = baseReg.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Network", "BufferSize");
					break;
			}

			if(sTmp == null || sTmp == "")
				sTmp = "1000";

			if(rxBuf == null || rxBuf == "")
				rxBuf = "1024";

			if(sTmp != null || sTmp == "")
				_settings._rxUserTimeout = Convert.ToInt32(sTmp, 10);

			if(rxBuf != null || sTmp == "")
				_settings._rxBufSize = (UInt32)Convert.ToInt32(rxBuf, 10);

			
			string strTmp = "";
			// A modem line keeps its own flow, parity, stop and data bits, as the Modem tab of the
			// advanced settings saves them.
			string lineKey = "Software\\OBDELIN\\SSMAdvance\\COMM\\" + (_settings._portType == CommType.Modem ? "Modem" : "Serial");

			// Each value starts at its default (no flow control, no parity, one stop bit, 8 data
			// bits), and only the exact texts tested below change it; for example Parity "Odd"
			// gives Odd, any other text keeps None.
			_settings._portFlow = SerialComm.Handshake.None;
			strTmp = "";
			strTmp = baseReg.GetString(HKEY_CURRENT_USER, lineKey, "FlowControl");
			if (strTmp != "")
			{
				if (strTmp == "Hardware")
				{
					_settings._portFlow = SerialComm.Handshake.RequestToSend;
				}
			}
																  
			_settings._portParity = SerialComm.Parity.None;
			strTmp = "";
			strTmp = baseReg.GetString(HKEY_CURRENT_USER, lineKey, "Parity");
			if (strTmp != "")
			{
				if (strTmp == "Even")
				{
					_settings._portParity = SerialComm.Parity.Even;
				}
				else if (strTmp == "Odd")
				{
					_settings._portParity = SerialComm.Parity.Odd;
				}
				else if (strTmp == "Mark")
				{
					_settings._portParity = SerialComm.Parity.Mark;
				}
				else if (strTmp == "Space")
				{
					_settings._portParity = SerialComm.Parity.Space;
				}

			}

			_settings._portStopBits = SerialComm.StopBits.One;
			strTmp = "";
			strTmp = baseReg.GetString(HKEY_CURRENT_USER, lineKey, "StopBits");
			if (strTmp != "")
			{
				if (strTmp == "1.5")
				{
					_settings._portStopBits = SerialComm.StopBits.OnePointFive;
				}
				else if (strTmp == "2")
				{
					_settings._portStopBits = SerialComm.StopBits.Two;
				}
			}


			_settings._portByteSize = (byte)GetRegInt(baseReg.GetString(HKEY_CURRENT_USER, lineKey, "DataBits"), 8);

		}
		/// <summary>
		/// Populates the COM ports with the serial port names of the system.
		/// </summary>
		private void RetrieveCOMPortsFromRegistry()
		{
			_portCombo.Items.Clear();

			string[] portNames = System.IO.Ports.SerialPort.GetPortNames();
			for (int n=0; n<portNames.Length; n++)
			{
				bool itemInserted = false;
				for (int i=0; i<_portCombo.Items.Count; i++)
				{
					if (portNames[n].Length == ((string)_portCombo.Items[i]).Length)
					{
						if (portNames[n].CompareTo(_portCombo.Items[i]) >= 0) 
						{
							continue;
						}
						_portCombo.Items.Insert(i, portNames[n]);
						itemInserted = true;
						break;
					} 
					else if (portNames[n].Length < ((string)_portCombo.Items[i]).Length) 
					{
						_portCombo.Items.Insert(i, portNames[n]);
						itemInserted = true;
						break;
					}
				}
				if (!itemInserted)
				{
					_portCombo.Items.Add(portNames[n]);
				}
			}
			_portCombo.Items.Insert(0, QUATEVOStrings.STR("AutoDetect"));
		}
		/// <summary>
		/// Retreives settings from the windows registry regarding communication settings and
		/// best communication method based on last attempts.
		/// </summary>
		private void RetrieveSettingsFromRegistry()
		{
			BaseRegistry baseReg = new BaseRegistry(BaseGlobals.FullFramework);
			
			_prevType = _type = baseReg.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM", "ConnectionType");
			if (_type.CompareTo(QUATEVOStrings.STR("Modem")) != 0 && 
				_type.CompareTo(QUATEVOStrings.STR("Internet")) != 0 &&
				_type.CompareTo(QUATEVOStrings.STR("Simulator")) != 0)
			{
				_prevType = _type = QUATEVOStrings.STR("Serial"); // default
			}


			_deviceID = baseReg.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM", "DeviceID");


			if (_deviceID == "")
			{
				_idBox.Text = "0000";
			}
			else
			{
				_idBox.Text = _deviceID;
			}

			_sensorConfig = baseReg.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM", "SensorConfig");
			// "AutoDetect" and "UseID" are how SaveSettingsToRegistry stores the two multi-drop
			// modes. Both become "Multi-drop" in memory, with the matching radio button checked.
			if (_sensorConfig == "AutoDetect")
			{
				_sensorConfig = "Multi-drop";
				_autoDetectRadioBtn.Checked = true;
				_useIdRadioBtn.Checked = false;
				_idBox.Enabled = false;

			}
			else if (_sensorConfig == "UseID")
			{
				_sensorConfig = "Multi-drop";
				QUATEVODriver._commInfoStruct._deviceId = _deviceID;
				_autoDetectRadioBtn.Checked = false;
				_useIdRadioBtn.Checked = true;
				_idBox.Enabled = true;
			}
			else
			{
				_sensorConfig = "Isolated";
				_deviceID = "0000";
				QUATEVODriver._commInfoStruct._deviceId = _deviceID;
				_autoDetectRadioBtn.Checked = true;
				_useIdRadioBtn.Checked = false;
				_idBox.Enabled = false;
			}
			
			string comTmp = baseReg.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Serial", "Port");
			// An empty saved port selects AutoDetect at index 0. A saved port that is no longer
			// listed leaves the current selection unchanged.
			if (comTmp == "")
			{
				_portCombo.SelectedIndex = 0;
			}
			else
			{
				ComboBox.ObjectCollection comCBItems;
		
				comCBItems = _portCombo.Items;

				for (int i = 0; i < comCBItems.Count; i++)
				{
					if (comTmp == _portCombo.GetItemText(comCBItems[i]))
					{
						_portCombo.SelectedIndex = i;
						break;
					}
				}
			}

			QUATEVODriver._commInfoStruct._speed = baseReg.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Serial", "Baud");

			if (QUATEVODriver._commInfoStruct._speed == "")
			{
				_baudCombo.SelectedIndex = 0;
			}
			else
			{
				ComboBox.ObjectCollection comCBItems;
		
				comCBItems = _baudCombo.Items;

				for (int i = 0; i < comCBItems.Count; i++)
				{
					if (QUATEVODriver._commInfoStruct._speed == _baudCombo.GetItemText(comCBItems[i]))
					{
						_baudCombo.SelectedIndex = i;
						break;
					}
				}
			}

			_ipAddrBox.Text = baseReg.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Network", "IPAddress");
			_ipPortBox.Text = baseReg.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Network", "PortNumber");
			
			_phoneText.Text = baseReg.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Modem", "PhoneNumber");
			string comTmp2 = baseReg.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Modem", "Port");
			if (comTmp2 == "")
			{
				// Index 0 of the modem list is the first real port, since that list has no
				// AutoDetect entry.
				_phonePortCombo.SelectedIndex = 0;
			}
			else
			{
				ComboBox.ObjectCollection comCBItems;
		
				comCBItems = _phonePortCombo.Items;

				for (int i = 0; i < comCBItems.Count; i++)
				{
					if (comTmp2 == _phonePortCombo.GetItemText(comCBItems[i]))
					{
						_phonePortCombo.SelectedIndex = i;
						break;
					}
				}
			}

			string baudTmp = baseReg.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Modem", "Baud");

			if (baudTmp == "")
			{
				_phoneBaudCombo.SelectedIndex = 0;
			}
			else
			{
				ComboBox.ObjectCollection comCBItems;
		
				comCBItems = _phoneBaudCombo.Items;

				for (int i = 0; i < comCBItems.Count; i++)
				{
					if (baudTmp == _phoneBaudCombo.GetItemText(comCBItems[i]))
					{
						_phoneBaudCombo.SelectedIndex = i;
						break;
					}
				}
			}

			_browseSimulation.FilePath = baseReg.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\Simulator", "RecentSimulation");
			_browseSimulation.ScrollToEnd();

			//The Service reads this information everytime it starts up, meaning that CommForm will never save this.
			//It is read by SGConfiguration as well when the user presses Start.
			//So instead of writing the value in installation, we save it when are applicationed is first executed
			//to ensure that it will never be erased, even if registry values get changed.
			baseReg.SetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\Auto-Config","Time","0");
		}
		/// <summary>
		/// Saves the settings to the registry for use later.
		/// </summary>
		private void SaveSettingsToRegistry()
		{
			BaseRegistry baseReg = new BaseRegistry(BaseGlobals.FullFramework);
			baseReg.SetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM", "ConnectionType", _type);

			_deviceID = _idBox.Text;
			baseReg.SetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM", "DeviceID", _deviceID);

			if (_sensorConfig == "Multi-drop")
			{
				if (_autoDetectRadioBtn.Checked == true)
				{
					baseReg.SetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM", "SensorConfig", "AutoDetect");
				}
				else if (_useIdRadioBtn.Checked == true)
				{
					baseReg.SetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM", "SensorConfig", "UseID");
				}
			}
			else
			{
				baseReg.SetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM", "SensorConfig", _sensorConfig);
			}

			switch (_settings._portType)
			{
				case CommType.Serial:
					baseReg.SetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Serial", "Port", _portCombo.Text);
					baseReg.SetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Serial", "Baud", _baudCombo.Text);
					break;
				case CommType.Network:
					baseReg.SetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Network", "IPAddress", _ipAddrBox.Text);
					baseReg.SetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Network", "PortNumber", _ipPortBox.Text);
					break;
				case CommType.Modem:
					baseReg.SetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Modem", "PhoneNumber", _phoneText.Text);
					baseReg.SetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Modem", "Port", _phonePortCombo.Text);
					baseReg.SetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\COMM\\Modem", "Baud", _phoneBaudCombo.Text);
					break;
				case CommType.Virtual:
					baseReg.SetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\Simulator", "RecentSimulation", _browseSimulation.FilePath);
					break;
			}
		}			

		/// <summary>
		/// Handles the status of the communication status monitor timer.
		/// </summary>
		/// <param name="sender">the timer object</param>
		/// <param name="e">event parameters</param>
		private void StatusTimerTick(object sender, EventArgs e)
		{
			_statusTimer.Enabled = false;

			if(_monitorUpdate == true)
			{
				if(CommState != _monitorState)
				{
					_monitorUpdate = false;
					if(CommState != CommStatus.Disconnected && CommState != CommStatus.Disconnecting)
					{		
						CommState = _monitorState;
					}
				}
			}

			if(_commStatusDlg != null)
			{
				_commStatusDlg.RefreshStatusDlg();
			}

			if (_connPopupResult != "")
			{
				HandleConnectionPopupResult();
			}

			if (CommState == CommStatus.Connecting || 
				CommState == CommStatus.Connected ||
				CommState == CommStatus.NoResponse ||
				CommState == CommStatus.Responding)
			{
				// The animation advances only in active states and wraps from 3 back to 1: 3
				// becomes 4, then 1.
				_statusStage++;
			}
            if (_statusStage > 3)
            {
                _statusStage = 1;
            }

			UpdateConnectionStatus();
			_statusTimer.Enabled = true;
		}

		/// <summary>
		/// Stops the monitoring status thread.
		/// </summary>
		public void StopMonitor()
		{
			_stopStatusMonitor = true;
			while(_statusMonitorStopped == false)
			{
				Thread.Sleep(30);
			}
		}

		/// <summary>
		/// Sets Disconnecting first, which ends the monitor loop and disables the controls. It then
		/// sends the closing message sequence, each multi-send repeated three times 16 ms apart,
		/// closes the port, reports Disconnected through CommEvent and suspends pinging.
		/// </summary>
		private void TerminateConnection()
		{
			CommState = CommStatus.Disconnecting;

			if(QUATEVODriver._commInfoStruct._status == CommStatus.Connected ||
				QUATEVODriver._commInfoStruct._status == CommStatus.Disconnecting)
			{

				// Failsafe
				S8_EnableFirewallMsg x2Msg = new S8_EnableFirewallMsg();
				x2Msg.Communicate();

				B21_EnableSimpleProtocolMsg x21Msg = 
					new B21_EnableSimpleProtocolMsg();

				// Send multiple times to force 200 back in to firmware protocol
				for(int i = 0; i < 3; i++)
				{
					x21Msg.Communicate();
					Thread.Sleep(16);
				}


				// Stop Global Push
				B3_EnableGlobalPushMsg globalPushMsg = new B3_EnableGlobalPushMsg();

				for(int i = 0; i < 3; i++)
				{
					globalPushMsg.Communicate();
					Thread.Sleep(16);
				}


			}
			QUATEVODriver.ClosePort();
			CommState = CommStatus.Disconnected;
			if (this.CommEvent != null)
			{
				this.CommEvent("SS200", QUATEVODriver._commInfoStruct._status);
			}
			QUATEVODriver.SuspendPing = true;
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Updates the communication status with graphics and status message.
		/// </summary>
		private void UpdateConnectionStatus()
		{
			if(_prevCommStatus != CommState || _statusStage != _prevStage)
			{
				_prevCommStatus = CommState;
				_prevStage = _statusStage;
				Graphics g;

				switch (QUATEVODriver._commInfoStruct._status)
				{
					case CommStatus.Disconnected :
						QUATEVODriver._commInfoStruct._statusIcon = _disconnectedIcon;
					
						break;
					case CommStatus.Connecting :
						g = CreateGraphics();
						switch (_statusStage)
						{
							case 1:
								BaseGlobals.DrawIcon(g, _rxStage1Icon, 210, 272, true);
								QUATEVODriver._commInfoStruct._statusIcon = _rxStage1Icon;
								break;
							case 2:
								BaseGlobals.DrawIcon(g, _rxStage2Icon, 210, 272, true);
								QUATEVODriver._commInfoStruct._statusIcon = _rxStage2Icon;
								break;
							case 3:
								BaseGlobals.DrawIcon(g, _rxStage3Icon, 210, 272, true);
								QUATEVODriver._commInfoStruct._statusIcon = _rxStage3Icon;
								break;
						}
						g.Dispose();
						break;
					case CommStatus.Connected :
						switch (_statusStage)
						{
							case 1:
								QUATEVODriver._commInfoStruct._statusIcon = _stage1Icon;
								break;
							case 2:
								QUATEVODriver._commInfoStruct._statusIcon = _stage2Icon;
								break;
							case 3:
								QUATEVODriver._commInfoStruct._statusIcon = _stage3Icon;
								break;
						}
					
						break;
					case CommStatus.NoResponse :
						switch (_statusStage)
						{
							case 1:
								QUATEVODriver._commInfoStruct._statusIcon = _rxStage1Icon;
								break;
							case 2:
								QUATEVODriver._commInfoStruct._statusIcon = _rxStage2Icon;
								break;
							case 3:
								QUATEVODriver._commInfoStruct._statusIcon = _rxStage3Icon;
								break;
						}
						break;
				}
				QUATEVODriver._commInfoStruct._newInfo = true;
				Invalidate(BaseGlobals.MultiAdjust(new Rectangle(210, 272, 20, 20)));
				Update();
			}

			// While the error log has entries, its icon area is repainted on every call so it
			// appears as soon as the first entry is logged.
			if(QUATEVODriver.DriverErrorLog.NumEntries > 0 && !_showErrorLog)
			{
				Invalidate(BaseGlobals.MultiAdjust(new Rectangle(170, 271, 24, 25)));
				Update();
			}
		}
		/// <summary>
		/// Handles the dynamic drawing of the controls in the connection box.
		/// </summary>
		private void UpdateConnectionBoxControls()
		{
			_advancedBtn.Visible = true;
			if (_type == QUATEVOStrings.STR("Serial"))
			{
				_baudCombo.Visible = true;
				_portCombo.Visible = true;

				_advancedBtn.Text = QUATEVOStrings.STR("Advanced...");
				if(CommState == CommStatus.Disconnected)
				{
					_connectBtn.Text = QUATEVOStrings.STR("Connect");
					_connectBtn.Enabled = true;
					_portCombo.Enabled = true;
					_baudCombo.Enabled = true;
					_advancedBtn.Enabled = true;
				}
				else
				{
					if(CommState == CommStatus.Connected || CommState == CommStatus.NoResponse)
					{
						_connectBtn.Text = QUATEVOStrings.STR("Disconnect");
						_connectBtn.Enabled = true;
					}
					else
					{
						_connectBtn.Enabled = false;
					}
					_portCombo.Enabled = false;
					_baudCombo.Enabled = false;
					_advancedBtn.Enabled = false;
				}
			}
			else
			{
				_baudCombo.Visible = false;
				_portCombo.Visible = false;
			}

			if (_type == QUATEVOStrings.STR("Modem"))
			{
				_phoneText.Visible = true;
				_phonePortCombo.Visible = true;
				_phoneBaudCombo.Visible = true;

				_advancedBtn.Text = QUATEVOStrings.STR("Advanced...");
				if(CommState == CommStatus.Disconnected)
				{
					_connectBtn.Text = QUATEVOStrings.STR("Dial");
					_connectBtn.Enabled = true;
					_phoneText.Enabled = true;
					_phonePortCombo.Enabled = true;
					_phoneBaudCombo.Enabled = true;
					_advancedBtn.Enabled = true;
				}
				else
				{
					if(CommState == CommStatus.Connected || CommState == CommStatus.NoResponse)
					{
						_connectBtn.Text = QUATEVOStrings.STR("Disconnect");
						_connectBtn.Enabled = true;
					}
					else
					{
						_connectBtn.Enabled = false;
					}
					_phoneText.Enabled = false;
					_phonePortCombo.Enabled = false;
					_phoneBaudCombo.Enabled = false;
					_advancedBtn.Enabled = false;
				}
			}
			else
			{
				_phoneText.Visible = false;
				_phonePortCombo.Visible = false;

				_phoneBaudCombo.Visible = false;
			}

			if (_type == QUATEVOStrings.STR("Internet"))
			{
				_ipAddrBox.Visible = true;
				_ipPortBox.Visible = true;

				_advancedBtn.Text = QUATEVOStrings.STR("Advanced...");
				if(CommState == CommStatus.Disconnected)
				{
					_connectBtn.Text = QUATEVOStrings.STR("Connect");
					_connectBtn.Enabled = true;
					_ipAddrBox.Enabled = true;
					_ipPortBox.Enabled = true;
					_advancedBtn.Enabled = true;
				}
				else
				{
					if(CommState == CommStatus.Connected || CommState == CommStatus.NoResponse)
					{
						_connectBtn.Text = QUATEVOStrings.STR("Disconnect");
						_connectBtn.Enabled = true;
					}
					else
					{
						_connectBtn.Enabled = false;
					}
					_ipAddrBox.Enabled = false;
					_ipPortBox.Enabled = false;
					_advancedBtn.Enabled = false;
				}
			}
			else
			{
				_ipAddrBox.Visible = false;
				_ipPortBox.Visible = false;
			}

			if (_type == QUATEVOStrings.STR("Simulator"))
			{
				_browseSimulation.Visible = true;

				_advancedBtn.Text = QUATEVOStrings.STR("Options") + "...";
				if(CommState == CommStatus.Disconnected)
				{
					_connectBtn.Text = QUATEVOStrings.STR("Connect");
					_connectBtn.Enabled = true;
					_browseSimulation.Enabled = true;
					_advancedBtn.Enabled = true;
				}
				else
				{
					if(CommState == CommStatus.Connected || CommState == CommStatus.NoResponse)
					{
						_connectBtn.Text = QUATEVOStrings.STR("Disconnect");
						_connectBtn.Enabled = true;
					}
					else
					{
						_connectBtn.Enabled = false;
					}
					_browseSimulation.Enabled = false;
					_advancedBtn.Enabled = false;
				}
				if (_addressBookForm != null)
				{
					_addressBookForm.Close();
				}
			}
			else
			{
				_browseSimulation.Visible = false;
			}
			_connectBtn.Visible = true;
		}
		
		/// <summary>
		/// Verifies that the selected port is a valid COM port. Shows a warning if it is not.
		/// </summary>
		public bool ValidateCommPort()
		{
			bool commValid = true;
			// A modem dials out on the port of its own combo.
			CALDAVIOBaseComboBox portCombo = (_settings._portType == CommType.Modem) ? _phonePortCombo : _portCombo;
			
			// If Autodetect skip the validation
			if( portCombo.Text == QUATEVOStrings.STR("AutoDetect"))
				return commValid;


			// Upper-cases the combo text in place, so a typed "com3" is also saved and used as
			// "COM3".
			portCombo.Text = portCombo.Text.ToUpper();
			if (!portCombo.Text.StartsWith("COM"))
			{
				commValid = false;
			}
			else if (portCombo.Text.StartsWith("COM"))
			{
				try
				{
					int.Parse(portCombo.Text.Substring(3));
				}
				catch
				{
					commValid = false;
				}
			}

			if (!commValid)
			{
				MessageDlg invalidDlg = new MessageDlg(QUATEVOStrings.STR("Invalid COM port!"), 4, true, this.ActualBounds);
				invalidDlg.Text = QUATEVOStrings.STR("Invalid port...");
				invalidDlg.Icon = this.IconCE;
				invalidDlg.ShowDialog();
			}

			return commValid;

		}
		/// <summary>
		/// Determines if the current driver for the sensor 200 is compatible. If not prompt
		/// the user to update now with the new driver.
		/// </summary>
		public void VerifyCompatibility()
		{
			if (_type == QUATEVOStrings.STR("Simulator")) return;
			Form visibleParent = this;
			VersionControlForm versionForm = new VersionControlForm(ref visibleParent, this.ActualLocation, false, false, false);
			if (versionForm.Status == VersionControlForm.CompatibilityStatus.incompatible)
			{
				
				versionForm.ShowDialog();
				QUATEVODriver.SuspendPing = false;
				Refresh();
			}
			else
			{
				if(QUATEVODriver.AutoUpgrade == 1)
					QUATEVODriver.AutoUpgrade = 3;
			}
			versionForm.Dispose();
		}
		/// <summary>
		/// Determines if the sensor is an extended range sensor or standard range.
		/// </summary>
		private void GetSensorEdition()
		{
			int length = QUATEVODriver._firmwareVersion.Length;
			string last2Chars = QUATEVODriver._firmwareVersion.Substring(length-2,1);
			if(last2Chars  == "E")
			{
				QUATEVODriver._sensorEdition = "Extended";
			}
			else
			{
				QUATEVODriver._sensorEdition = "Standard";
			}
		}

		/*
				 * Event Handlers for Simulator Tab
				 */
		private void SimulationBrowseResults(DialogResult result, string curFilename)
		{
			SimulationFileExists();
		}
		/// <summary>
		/// Verifies if the simulation file exists on the file system. If not
		/// prompt the user to overwrite with a new file.
		/// </summary>
		/// <returns>true if the file exists, false if it does not.</returns>
		private bool SimulationFileExists()
		{
			if (!File.Exists(_browseSimulation.FilePath))
			{
				MessageDlg okToCreate = new MessageDlg(QUATEVOStrings.STR("File does not exist. Open new file?"), 3, true, this.ActualBounds);
				okToCreate.Text = QUATEVOStrings.STR("Create file?");
				okToCreate.Icon = this.IconCE;
				okToCreate.ShowDialog();

				if (!okToCreate.Result)
				{
					return false;
				}

				MessageDlg extendedSimulation = new MessageDlg(QUATEVOStrings.STR("Would you like to create an Extended Range Virtual Sensor?"), 3, 
					true, this.ActualBounds, 0, 200, 100);
				extendedSimulation.Text = QUATEVOStrings.STR("Extended Range?");
				extendedSimulation.Icon = this.IconCE;
				extendedSimulation.ShowDialog();

				if (extendedSimulation.Result == true)
				{
					QUATEVODriver._firmwareVersion = "SimulatorEx";
				}
				else
				{
					QUATEVODriver._firmwareVersion = "Simulator";
				}
				SS200SensorConfig sensorConfig = new SS200SensorConfig();
				try
				{
					sensorConfig.SaveConfigToFile(_browseSimulation.FilePath);
				}
				catch
				{
					MessageDlg errorCreatingFile = new MessageDlg(QUATEVOStrings.STR("Cannot open file due to access violation!"), 
						4, true, this.ActualBounds);
					errorCreatingFile.Text = QUATEVOStrings.STR("Access violation...");
					errorCreatingFile.Icon = this.IconCE;
					errorCreatingFile.ShowDialog();
					return false;
				}
			}
			return true;
		}
		#endregion
	}
}
