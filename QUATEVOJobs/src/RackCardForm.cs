/*
 * Drives a rack card tool window: the user opens a serial or network port from stored settings,
 * searches for rack cards, and then identifies a card or drives its sixteen channel outputs.
 * Opening the port sends repeated stop-push messages and starts a 30 s timer that renews them;
 * closing sends one last stop before releasing the port. A search runs on a worker thread that
 * fills parallel lists of IDs, versions and failsafe text, and reports to the UI thread through
 * _searchDelegate. In every list, index 0 is the broadcast entry and each later index matches a
 * device view row. While the output switch is on, a 1 s timer sends the checked channels to the
 * selected card as a two-byte mask.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Resources;
using LorvoRa;
using WxCommunication;
using QUATEVOProtocol;
using QUATEVOLanguage;
using Timer = System.Windows.Forms.Timer;

namespace QUATEVOJobs
{
	/// <summary>
	/// All UI work runs on the UI thread, except what SearchDataThread does directly to the column
	/// and list data.
	/// </summary>
	public class RackCardForm : BaseGroupForm
	{
		
		/// <summary>
		/// Fires once per second while the output switch is on. TimerTick disables it on entry and
		/// restarts it only while the port is open.
		/// </summary>
		private Timer           _timer;
		/// <summary>
		/// Created only when EnableMessaging opens the port; every 30 s it resends a stop-push
		/// message with Duration 60. OpenCloseBtnClick and SearchBtnClick both use it, so they may
		/// only run after a successful open, which is when their buttons are enabled.
		/// </summary>
		private Timer           _pushTimer;
		private OnOffSwitch     _signalSwitch;
		private OnOffSwitch     _outputSwitch;
		/// <summary>
		/// Checkboxes for channels 1–16. In TimerTick, channels 1–8 set bits 0–7 of the low byte
		/// and channels 9–16 set bits 0–7 of the high byte. A change resends at once while the
		/// output switch is on.
		/// </summary>
		private CALDAVIOBaseCheckBox _chan1Checkbox;
		private CALDAVIOBaseCheckBox _chan2Checkbox;
		private CALDAVIOBaseCheckBox _chan3Checkbox;
		private CALDAVIOBaseCheckBox _chan4Checkbox;
		private CALDAVIOBaseCheckBox _chan5Checkbox;
		private CALDAVIOBaseCheckBox _chan6Checkbox;
		private CALDAVIOBaseCheckBox _chan7Checkbox;
		private CALDAVIOBaseCheckBox _chan8Checkbox;
		private CALDAVIOBaseCheckBox _chan9Checkbox;
		private CALDAVIOBaseCheckBox _chan10Checkbox;
		private CALDAVIOBaseCheckBox _chan11Checkbox;
		private CALDAVIOBaseCheckBox _chan12Checkbox;
		private CALDAVIOBaseCheckBox _chan13Checkbox;
		private CALDAVIOBaseCheckBox _chan14Checkbox;
		private CALDAVIOBaseCheckBox _chan15Checkbox;
		private CALDAVIOBaseCheckBox _chan16Checkbox;
		private SSMBaseButton   _closeBtn;
		private SSMBaseButton   _searchBtn;
		private SSMBaseButton   _refreshFailsafeBtn;
		private SSMBaseButton   _refreshVersionBtn;
		/// <summary>
		/// Rebuilt by FetchPrefsFromRegistry on each load and passed to SSXDriver.OpenPort when the
		/// port is opened.
		/// </summary>
		private WxCommPort.WxCommSettingsStruct _settings;
		/// <summary>
		/// Card IDs, one per device view row, with 16777215 at index 0 for the 'All Rack Cards'
		/// broadcast row. _versionList and _failsafeList are kept the same length and order, so one
		/// row index addresses all three lists.
		/// </summary>
		private ArrayList       _idList;
		private ArrayList       _versionList;
		private ArrayList       _failsafeList;
		private DeviceView      _deviceView;
		private StatusView      _statusView;
		/// <summary>
		/// Non-null while a search runs. The worker clears it as its final step, and SearchBtnClick
		/// starts no new search until it is null.
		/// </summary>
		private Thread          _searchThread;
		/// <summary>
		/// Set by the UI to ask the worker to stop, or by the worker itself after a non-timeout
		/// port error. The worker checks it before each request and after each reply.
		/// </summary>
		private bool            _killSearchThread;
		/// <summary>
		/// Set by the worker once its closing messages are sent; OnClosing waits on it before
		/// closing the port.
		/// </summary>
		private bool            _searchThreadKilled;
		private DeviceView.ColumnStruct[] _columns;
		/// <summary>
		/// Identify request started by SignalSwitchedOn. Setting ExitDataThread and dropping the
		/// reference ends it.
		/// </summary>
		private FetchSensorData _identifyFetch;
		/// <summary>
		/// Row whose card received the identify request, so SignalSwitchedOff stops that same card
		/// even after the selection has moved. Starts at 0, the broadcast row.
		/// </summary>
		private int             _lastRowSelected;
		/// <summary>
		/// Group rectangles in reference coordinates. _rectOutput is also repainted, after
		/// MultiAdjust, whenever the selection changes.
		/// </summary>
		private Rectangle       _rectSignal   = new Rectangle(4, 202, 93, 36);
		private Rectangle       _rectOutput   = new Rectangle(101, 202, 128,  91);
		private Button          _openCloseBtn;
		private Button          _settingsBtn;
		/// <summary>
		/// Non-null only while the settings popup is shown. HideSettingsPopup copies its values
		/// back before disposing it.
		/// </summary>
		private SettingsPopupRC _settingsPopup = null;
		/// <summary>
		/// Strings as stored in the registry, for example 'COM1' and '19200 bps'. OnPaint shows
		/// them in the info label when the type is serial.
		/// </summary>
		private string     _comport;
		private string     _baud;
		private string     _type;
		private string     _ipAddress;
		private int        _port;
		private int        _timeout;
		/// <summary>
		/// Called from the search worker through Control.Invoke, so that UI updates run on the UI
		/// thread. The argument false means rows changed; true means the search finished.
		/// </summary>
		public SearchEvent _searchDelegate = null;
		/// <summary>
		/// Set in OnClosing so the search worker skips its final completion call.
		/// </summary>
		public bool        _closing = false;
		public delegate void SearchEvent(bool complete);
		/// <summary>
		/// Text of a non-timeout error from the last search, or empty when there was none.
		/// SearchHandler shows it in a dialog.
		/// </summary>
		private string     _communcationError;
		private CALDAVIOBaseLabel _statusLbl;
		private CALDAVIOBaseLabel _status1Lbl;
		private CALDAVIOBaseLabel _status2Lbl;
		private CALDAVIOBaseLabel _versionLbl;
		private CALDAVIOBaseLabel _version2Lbl;
		private CALDAVIOBaseLabel _infoLbl;
		


		/// <summary>
		/// Builds every control, scaled with BaseGlobals.MultiAdjust. Port-dependent controls start
		/// disabled, and only OpenCloseBtnClick enables them once the port is open.
		/// </summary>
		public RackCardForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip) : base(ref parent, pos, startIcon, taskbar, sip)
		{
			// Loads the 32x32 form icon and the 16x16 IconCE icon from resources embedded in this
			// assembly.
			Assembly myAssembly = Assembly.GetExecutingAssembly();
			Stream st = myAssembly.GetManifestResourceStream("QUATEVOJobs.ToolsJob.Graphics.rackCardT.ico");
			Icon icon  = new Icon(st, 32, 32);
			Icon = icon;
			st = myAssembly.GetManifestResourceStream("QUATEVOJobs.ToolsJob.Graphics.rackCard.ico");
			IconCE = new Icon(st, 16, 16);

			Text             = QUATEVOStrings.STR("Rack Card Tools");
			BackColor      = SSMColors._FormBackground;
			Width            = 240;
			Height           = 320;
			ShowTitleBar     = true;
			ActualLocation   = pos;

			// Created disabled; OutputSwitchedOn starts it.
			_timer          = new Timer();
			_timer.Interval = 1000;
			_timer.Tick    += new EventHandler(TimerTick);
			_timer.Enabled  = false;

			Color colorGroup = SSMColors._DefaultGroupBox;

			// Seeds the three parallel lists with the broadcast entry, so that index 0 matches the
			// first device view row added below.
			_idList          = new ArrayList();
			_idList.Add(16777215);
			_versionList     = new ArrayList();
			_versionList.Add(QUATEVOStrings.STR("NA"));
			_failsafeList     = new ArrayList();
			_failsafeList.Add(QUATEVOStrings.STR("NA"));

			Font btnFont = new Font("Tahoma", 8, FontStyle.Bold);
			btnFont      = BaseGlobals.MultiAdjust(btnFont, true, false);
			
			Font lblFont = new Font("Tahoma", 8, FontStyle.Regular);
			lblFont      = BaseGlobals.MultiAdjust(lblFont, true, false);
			
			Font btn2Font = new Font("Tahoma", 7.5f, FontStyle.Regular);
			btn2Font      = BaseGlobals.MultiAdjust(btn2Font, true, false);

			_openCloseBtn           = new Button();
			_openCloseBtn.BackColor = SSMColors._ButtonBackColor;
			_openCloseBtn.Font      = BaseGlobals.MultiAdjust(new Font("Tahoma",  7f, FontStyle.Bold), true, false);
			_openCloseBtn.Bounds    = BaseGlobals.MultiAdjust(new Rectangle(5, 4, 44, 18), true, true, true);
			_openCloseBtn.Text      = QUATEVOStrings.STR("Open");
			_openCloseBtn.Click    += new EventHandler(OpenCloseBtnClick);
			Controls.Add(_openCloseBtn);

			_settingsBtn           = new Button();
			_settingsBtn.BackColor = SSMColors._ButtonBackColor;
			_settingsBtn.Font      = BaseGlobals.MultiAdjust(new Font("Tahoma",  7f, FontStyle.Bold), true, false);
			_settingsBtn.Bounds    = BaseGlobals.MultiAdjust(new Rectangle(170, 4, 59, 18), true, true, true);
			_settingsBtn.Text      = QUATEVOStrings.STR("Settings");
			_settingsBtn.Click    += new EventHandler(SettingsButtonClick);
			Controls.Add(_settingsBtn);

			// Two framed sections: signal cards around the identify switch, and channel outputs
			// around the output switch and the checkboxes.
			GroupBoxes    = new Rectangle[]{_rectSignal, _rectOutput};
			GroupColors   = new Color[]{colorGroup, colorGroup};
			GroupHeadings = new string[]{QUATEVOStrings.STR("Signal Cards"), QUATEVOStrings.STR("Channel Outputs")};
			
			// Four columns, each with a _strings list holding one entry per row. Each column gets
			// the broadcast row's text here, matching index 0 of the three lists.
			_columns         = new DeviceView.ColumnStruct[4];
			_columns[0]      = new DeviceView.ColumnStruct(30);
			_columns[0]._draggable  = false;;
			_columns[0]._hasHeader  = true;
			_columns[0]._scrollable = false;
			_columns[0]._title      = QUATEVOStrings.STR("ID");
			_columns[0]._selectable = true;
			_columns[0]._strings.Add("----");
			_columns[1]      = new DeviceView.ColumnStruct(70);
			_columns[1]._draggable  = true;;
			_columns[1]._hasHeader  = true;
			_columns[1]._scrollable = true;
			_columns[1]._title      = QUATEVOStrings.STR("Device");
			_columns[1]._selectable = true;
			_columns[1]._strings.Add(QUATEVOStrings.STR("All Rack Cards"));
			_columns[2]      = new DeviceView.ColumnStruct(60);
			_columns[2]._draggable  = true;;
			_columns[2]._hasHeader  = true;
			_columns[2]._scrollable = true;
			_columns[2]._title      = QUATEVOStrings.STR("Description");
			_columns[2]._selectable = true;
			_columns[2]._strings.Add(QUATEVOStrings.STR("Broadcast to all rack cards"));
			_columns[3]      = new DeviceView.ColumnStruct(60);
			_columns[3]._draggable  = false;;
			_columns[3]._hasHeader  = true;
			_columns[3]._scrollable = true;
			_columns[3]._title      = QUATEVOStrings.STR("Location");
			_columns[3]._selectable = true;
			_columns[3]._strings.Add("");
			_deviceView            = new DeviceView(_columns);
			_deviceView.RowFont    = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Regular), true, false);
			_deviceView.TitleFont  = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), true, false);
			_deviceView.Bounds     = BaseGlobals.MultiAdjust(new Rectangle(6, 24, 221, 82), true, true, true);
			_deviceView.VScrollLargeChange = 5;
			// Every selection change goes through DeviceViewRowSelectedChange, which updates the
			// status and the refresh buttons for the new row.
			_deviceView.RowSelectedChange += new DeviceView.DeviceViewClickEvent(DeviceViewRowSelectedChange);
			_deviceView.AllowScrollBar     = true;
			Controls.Add(_deviceView);

			// Other methods address these messages by index: 0 search prompt, 1 searching, 2
			// select, 3 communicate, 4 open port, 5 broadcast, 6 failsafe, 7 firmware. Changing
			// the order breaks every StatusIndex and Messages[n] use in this class.
			ArrayList strings = new ArrayList();
			strings.Add(QUATEVOStrings.STR("Click to find rack cards"));
			strings.Add(QUATEVOStrings.STR("Searching"));
			strings.Add(QUATEVOStrings.STR("Select a rack card"));
			strings.Add(QUATEVOStrings.STR("Communicate with card"));
			strings.Add(QUATEVOStrings.STR("Open a communication port"));
			strings.Add(QUATEVOStrings.STR("Broadcast to all cards"));
			strings.Add(QUATEVOStrings.STR("Getting Failsafe Status"));
			strings.Add(QUATEVOStrings.STR("Getting Firmware Version"));
			_statusView             = new StatusView();
			_statusView.Bounds      = BaseGlobals.MultiAdjust(new Rectangle(6, 105, 221, 18), true, true, true);
			_statusView.MessageFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), true, false);
			_statusView.Messages    = strings;
			_statusView.StatusIndex =  0;
			// The form starts by asking the user to open a port, which is message 4.
			_statusView.Message     = (string)strings[4];
			Controls.Add(_statusView);

			_searchBtn				= new SSMBaseButton();
			_searchBtn.Text			= QUATEVOStrings.STR("Search");
			_searchBtn.Font			= btnFont;
			_searchBtn.Bounds		= BaseGlobals.MultiAdjust(new Rectangle(7, 124, 54, 17), true, true, true);
			_searchBtn.BackColor	= SSMColors._ButtonBackColor;
			_searchBtn.Click		+= new EventHandler(SearchBtnClick);
			_searchBtn.GrowDirection= SSMBaseButton.Grow.Both;
			_searchBtn.MaxWidth		= 200;
			Controls.Add(_searchBtn);

			_refreshFailsafeBtn				= new SSMBaseButton();
			_refreshFailsafeBtn.Text		= QUATEVOStrings.STR("Refresh");
			_refreshFailsafeBtn.Font		= btn2Font;
			_refreshFailsafeBtn.Bounds		= BaseGlobals.MultiAdjust(new Rectangle(175, 142, 54, 17), true, true, true);
			_refreshFailsafeBtn.BackColor	= SSMColors._ButtonBackColor;
			_refreshFailsafeBtn.Click		+= new EventHandler(RefreshFailsafeBtnClick);
			// Both refresh buttons stay disabled until a card row above index 0 is selected.
			_refreshFailsafeBtn.Enabled		= false;
			_refreshFailsafeBtn.GrowDirection= SSMBaseButton.Grow.Left;
			_refreshFailsafeBtn.MaxWidth	= 80;
			Controls.Add(_refreshFailsafeBtn);

			_refreshVersionBtn				= new SSMBaseButton();
			_refreshVersionBtn.Text			= QUATEVOStrings.STR("Refresh");
			_refreshVersionBtn.Font			= btn2Font;
			_refreshVersionBtn.Bounds		= BaseGlobals.MultiAdjust(new Rectangle(175, 167, 54, 17), true, true, true);
			_refreshVersionBtn.BackColor	= SSMColors._ButtonBackColor;
			_refreshVersionBtn.Click		+= new EventHandler(RefreshVersionBtnClick);
			_refreshVersionBtn.Enabled		= false;
			_refreshVersionBtn.GrowDirection= SSMBaseButton.Grow.Left;
			_refreshVersionBtn.MaxWidth		= 80;
			Controls.Add(_refreshVersionBtn);

			// Identify switch: its on and off events start and stop the identify request for the
			// selected row.
			_signalSwitch            = new OnOffSwitch(1);
			_signalSwitch.Location   = BaseGlobals.MultiAdjust(new Point(33, 210), true, true, true);
			// The label bounds are offset by ReferencePt instead of being passed through
			// MultiAdjust.
			_signalSwitch.TextBounds = new Rectangle(33  + BaseGlobals.ReferencePt.X, 242 + BaseGlobals.ReferencePt.Y, 50, 20);
			_signalSwitch.BackColor  = colorGroup;
			_signalSwitch.SwitchedOn    += new OnOffSwitch.SwitchEvent(    SignalSwitchedOn);
			_signalSwitch.SwitchedOff   += new OnOffSwitch.SwitchEvent(    SignalSwitchedOff);
			_signalSwitch.Visible    = true;
			_signalSwitch.LabelMouseDown += new OnOffSwitch.SwitchLabelEvent(LabelMouseDown);
			_signalSwitch.LabelMouseUp   += new OnOffSwitch.SwitchLabelEvent(LabelMouseUp);
			AddLabel(_signalSwitch.Label);
       		Controls.Add(_signalSwitch);

			// Output switch: on starts the 1 s output timer, and off stops it.
			_outputSwitch            = new OnOffSwitch(2);
			_outputSwitch.Location   = BaseGlobals.MultiAdjust(new Point(145, 208), true, true, true);
			_outputSwitch.TextBounds = new Rectangle(145 + BaseGlobals.ReferencePt.X, 206 + BaseGlobals.ReferencePt.Y, 50, 20);
			_outputSwitch.BackColor  = colorGroup;
			_outputSwitch.SwitchedOn    += new OnOffSwitch.SwitchEvent(    OutputSwitchedOn);
			_outputSwitch.SwitchedOff   += new OnOffSwitch.SwitchEvent(    OutputSwitchedOff);
			_outputSwitch.Visible    = true;
			_outputSwitch.LabelMouseDown += new OnOffSwitch.SwitchLabelEvent(LabelMouseDown);
			_outputSwitch.LabelMouseUp   += new OnOffSwitch.SwitchLabelEvent(LabelMouseUp);
			AddLabel(_outputSwitch.Label);
       		Controls.Add(_outputSwitch);

			// The sixteen checkboxes form a 4x4 grid. The columns at x 115, 143, 177 and 210 hold
			// channels 1–4, 5–8, 9–12 and 13–16, and the rows sit at y 229, 244, 259 and 274.
			// DrawControls paints the channel numbers beside them.
			_chan1Checkbox              = new CALDAVIOBaseCheckBox(3);
			_chan1Checkbox.BackColor    = colorGroup;
			_chan1Checkbox.Bounds       = BaseGlobals.MultiAdjust(new Rectangle(115, 229, 15, 15), true, true, true);
			_chan1Checkbox.CheckStateChanged    += new CALDAVIOBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
			Controls.Add(_chan1Checkbox);

			_chan2Checkbox              = new CALDAVIOBaseCheckBox(3);
			_chan2Checkbox.BackColor    = colorGroup;
			_chan2Checkbox.Bounds       = BaseGlobals.MultiAdjust(new Rectangle(115, 244, 15, 15), true, true, true);
			_chan2Checkbox.CheckStateChanged    += new CALDAVIOBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
			Controls.Add(_chan2Checkbox);

			_chan3Checkbox              = new CALDAVIOBaseCheckBox(3);
			_chan3Checkbox.BackColor    = colorGroup;
			_chan3Checkbox.Bounds       = BaseGlobals.MultiAdjust(new Rectangle(115, 259, 15, 15), true, true, true);
			_chan3Checkbox.CheckStateChanged    += new CALDAVIOBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
			Controls.Add(_chan3Checkbox);

			_chan4Checkbox              = new CALDAVIOBaseCheckBox(3);
			_chan4Checkbox.BackColor    = colorGroup;
			_chan4Checkbox.Bounds       = BaseGlobals.MultiAdjust(new Rectangle(115, 274, 15, 15), true, true, true);
			_chan4Checkbox.CheckStateChanged    += new CALDAVIOBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
			Controls.Add(_chan4Checkbox);

			_chan5Checkbox              = new CALDAVIOBaseCheckBox(4);
			_chan5Checkbox.BackColor    = colorGroup;
			_chan5Checkbox.Bounds       = BaseGlobals.MultiAdjust(new Rectangle(143, 229, 15, 15), true, true, true);
			_chan5Checkbox.CheckStateChanged    += new CALDAVIOBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
			Controls.Add(_chan5Checkbox);

			_chan6Checkbox              = new CALDAVIOBaseCheckBox(4);
			_chan6Checkbox.BackColor    = colorGroup;
			_chan6Checkbox.Bounds       = BaseGlobals.MultiAdjust(new Rectangle(143, 244, 15, 15), true, true, true);
			_chan6Checkbox.CheckStateChanged    += new CALDAVIOBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
			Controls.Add(_chan6Checkbox);

			_chan7Checkbox              = new CALDAVIOBaseCheckBox(4);
			_chan7Checkbox.BackColor    = colorGroup;
			_chan7Checkbox.Bounds       = BaseGlobals.MultiAdjust(new Rectangle(143, 259, 15, 15), true, true, true);
			_chan7Checkbox.CheckStateChanged    += new CALDAVIOBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
			Controls.Add(_chan7Checkbox);

			_chan8Checkbox              = new CALDAVIOBaseCheckBox(4);
			_chan8Checkbox.BackColor    = colorGroup;
			_chan8Checkbox.Bounds       = BaseGlobals.MultiAdjust(new Rectangle(143, 274, 15, 15), true, true, true);
			_chan8Checkbox.CheckStateChanged    += new CALDAVIOBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
			Controls.Add(_chan8Checkbox);

			_chan9Checkbox              = new CALDAVIOBaseCheckBox(5);
			_chan9Checkbox.BackColor    = colorGroup;
			_chan9Checkbox.Bounds       = BaseGlobals.MultiAdjust(new Rectangle(177, 229, 15, 15), true, true, true);
			_chan9Checkbox.CheckStateChanged    += new CALDAVIOBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
			Controls.Add(_chan9Checkbox);

			_chan10Checkbox              = new CALDAVIOBaseCheckBox(5);
			_chan10Checkbox.BackColor    = colorGroup;
			_chan10Checkbox.Bounds       = BaseGlobals.MultiAdjust(new Rectangle(177, 244, 15, 15), true, true, true);
			_chan10Checkbox.CheckStateChanged    += new CALDAVIOBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
			Controls.Add(_chan10Checkbox);

			_chan11Checkbox              = new CALDAVIOBaseCheckBox(5);
			_chan11Checkbox.BackColor    = colorGroup;
			_chan11Checkbox.Bounds       = BaseGlobals.MultiAdjust(new Rectangle(177, 259, 15, 15), true, true, true);
			_chan11Checkbox.CheckStateChanged    += new CALDAVIOBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
			Controls.Add(_chan11Checkbox);

			_chan12Checkbox              = new CALDAVIOBaseCheckBox(5);
			_chan12Checkbox.BackColor    = colorGroup;
			_chan12Checkbox.Bounds       = BaseGlobals.MultiAdjust(new Rectangle(177, 274, 15, 15), true, true, true);
			_chan12Checkbox.CheckStateChanged    += new CALDAVIOBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
			Controls.Add(_chan12Checkbox);

			_chan13Checkbox              = new CALDAVIOBaseCheckBox(6);
			_chan13Checkbox.BackColor    = colorGroup;
			_chan13Checkbox.Bounds       = BaseGlobals.MultiAdjust(new Rectangle(210, 229, 15, 15), true, true, true);
			_chan13Checkbox.CheckStateChanged    += new CALDAVIOBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
			Controls.Add(_chan13Checkbox);

			_chan14Checkbox              = new CALDAVIOBaseCheckBox(6);
			_chan14Checkbox.BackColor    = colorGroup;
			_chan14Checkbox.Bounds       = BaseGlobals.MultiAdjust(new Rectangle(210, 244, 15, 15), true, true, true);
			_chan14Checkbox.CheckStateChanged    += new CALDAVIOBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
			Controls.Add(_chan14Checkbox);

			_chan15Checkbox              = new CALDAVIOBaseCheckBox(6);
			_chan15Checkbox.BackColor    = colorGroup;
			_chan15Checkbox.Bounds       = BaseGlobals.MultiAdjust(new Rectangle(210, 259, 15, 15), true, true, true);
			_chan15Checkbox.CheckStateChanged    += new CALDAVIOBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
			Controls.Add(_chan15Checkbox);

			_chan16Checkbox              = new CALDAVIOBaseCheckBox(6);
			_chan16Checkbox.BackColor    = colorGroup;
			_chan16Checkbox.Bounds       = BaseGlobals.MultiAdjust(new Rectangle(210, 274, 15, 15), true, true, true);
			_chan16Checkbox.CheckStateChanged   += new CALDAVIOBaseCheckBox.CheckBoxEvent(ChanCheckboxCheckStateChanged);
			Controls.Add(_chan16Checkbox);

			_closeBtn				= new SSMBaseButton();
			_closeBtn.Text			= QUATEVOStrings.STR("Close");
			_closeBtn.Font			= btnFont;
			_closeBtn.Bounds		= BaseGlobals.MultiAdjust(new Rectangle(3, 276, 54, 17), true, true, true);
			_closeBtn.BackColor		= SSMColors._ButtonBackColor;
			_closeBtn.Click			+= new EventHandler(CloseBtnClick);
			_closeBtn.GrowDirection	= SSMBaseButton.Grow.Both;
			_closeBtn.MaxWidth		= 80;
			Controls.Add(_closeBtn);

			Font font = new Font("Tahoma", 8, FontStyle.Regular);

			// These labels are painted through their OnDraw calls in DrawControls and OnPaint, not
			// as hosted controls.
			_statusLbl           = new CALDAVIOBaseLabel(new Rectangle(  8, 143, 47, 14), false);
			_statusLbl.TextFont  = font;
			_statusLbl.TextColor = Color.White;
			_statusLbl.Text      = QUATEVOStrings.STR("Status:");
			_statusLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterLeft;
			AddLabel(_statusLbl);

			_status1Lbl           = new CALDAVIOBaseLabel(new Rectangle(54, 143, 110, 14), false);
			_status1Lbl.TextFont  = font;
			_status1Lbl.TextColor = Color.White;
			// Placeholder text; DrawControls replaces it from _failsafeList once a row is
			// selected.
			_status1Lbl.Text      = QUATEVOStrings.STR("Washout Time");
			_status1Lbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterLeft;
			AddLabel(_status1Lbl);

			_status2Lbl           = new CALDAVIOBaseLabel(new Rectangle(54, 154, 110, 14), false);
			_status2Lbl.TextFont  = font;
			_status2Lbl.TextColor = Color.White;
			_status2Lbl.Text      = QUATEVOStrings.STR("Washout Time");
			_status2Lbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterLeft;;
			AddLabel(_status2Lbl);

			_versionLbl           = new CALDAVIOBaseLabel(new Rectangle(  8, 168, 128, 14), false);
			_versionLbl.TextFont  = font;
			_versionLbl.TextColor = Color.White;
			_versionLbl.Text      = QUATEVOStrings.STR("Firmware Version:");
			_versionLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterLeft;
			AddLabel(_versionLbl);

			_version2Lbl           = new CALDAVIOBaseLabel(new Rectangle(54, 180, 110, 14), false);
			_version2Lbl.TextFont  = font;
			_version2Lbl.TextColor = Color.White;
			_version2Lbl.Text      = "";
			_version2Lbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterLeft;;
			AddLabel(_version2Lbl);

			// Shows the port settings. OnPaint resets its text on every paint.
			_infoLbl           = new CALDAVIOBaseLabel(new Rectangle(52, 5, 113, 14), false);
			_infoLbl.TextFont  = new Font("Tahoma", 7, FontStyle.Regular);
			_infoLbl.TextColor = Color.Black;
			_infoLbl.BackColor = SSMColors._ControlBackColor;
			_infoLbl.RectColor = SSMColors._DefaultGroupBox;
			_infoLbl.ShowRect  = true;
			_infoLbl.Text      = "";
			_infoLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterRight;
			AddLabel(_infoLbl);

			// Loads the stored settings with validate false, so no port dialog appears while the
			// form is being built.
			FetchPrefsFromRegistry(false);
			_deviceView.Enabled     = false;
			_searchBtn.Enabled      = false;
			_signalSwitch.Enabled   = false;
			_outputSwitch.Enabled   = false;
			_searchDelegate         = new SearchEvent(SearchHandler);
		}
		

		/// <summary>
		/// Opens the port from the current registry settings and, on success, silences push
		/// messages from the cards. If validation fails it returns early without a dialog of its
		/// own, because ValidateCommPort has already shown one.
		/// </summary>
		private void EnableMessaging()
		{
			if (!FetchPrefsFromRegistry(true)) 
			{
				return;
			}
			// Default addressing for messages that set no header: the destination is the broadcast
			// ID used by the 'All Rack Cards' row, and the source is 0.
			SSXDriver.DestID   = 16777215;
			SSXDriver.SourceID = 0;
			// OpenPort returns 1 on success; any other value leads to the 'Unable to open port'
			// dialog.
			if  (SSXDriver.OpenPort(_settings) == 1) 
			{
				// Sends the same stop-push message four times, pausing 200, 100 and 50 ms before
				// the second, third and fourth sends.
				StopAllPushMsg msg = new StopAllPushMsg();
				msg.Duration       = 60;
				msg.Mode           = SSXMsg.MsgMode.send;
				msg.Communicate();
				Thread.Sleep(200);
				msg.Communicate();
				Thread.Sleep(100);
				msg.Communicate();
				Thread.Sleep( 50);
				msg.Communicate();
				
				// A new push timer is created on each successful open, and it renews the stop
				// every 30 s while the port stays open.
				_pushTimer          = new Timer();
				_pushTimer.Interval = 30000;
				_pushTimer.Tick    += new EventHandler(PushTimerTick);
				_pushTimer.Enabled  = true;
			}
			else
			{
				Rectangle rect = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
				MessageDlg messageDlg = new MessageDlg(QUATEVOStrings.STR("Unable to open port"), MessageDlg.Mode.OK, true, 
					rect, 0, 150, 100);
				messageDlg.Text = QUATEVOStrings.STR("Port Error");
				messageDlg.Icon = Icon;
				messageDlg.ShowDialog();
			}
		}


		/// <summary>
		/// Resets _settings to fixed serial defaults: 8 data bits, no parity, one stop bit, no
		/// handshake, 1024-byte buffers, no escape or terminator bytes, and receive and send
		/// timeouts of 300 and 1000. FetchPrefsFromRegistry calls it first and then overrides the
		/// port type and stored values. _portName and the network fields are not touched here.
		/// </summary>
		private void GetPortSettings()
		{
			_settings._portType    = CommType.Serial;
			_settings._rxBufSize   = 1024;
			_settings._rxEscapeChar= 0;
			_settings._rxTerminator= 0;
			_settings._rxTimeout   = 300;

			_settings._portFlow    = SerialComm.Handshake.None;
			_settings._portParity  = SerialComm.Parity.None;
			_settings._portByteSize= (uint)SerialComm.ByteSize.SIZE8;
			_settings._portStopBits= SerialComm.StopBits.One;
			
			_settings._txBufSize   = 1024;
			_settings._txEscapeChar= 0;
			_settings._txTerminator= 0;
			_settings._txTimeout   = 1000;
		}


		/// <summary>
		/// Does nothing when no popup is open. Otherwise it copies the popup's values into the
		/// fields and the registry before disposing it, so edits are kept whether the popup closes
		/// through OK or through the Settings button.
		/// </summary>
		private void HideSettingsPopup()
		{
			if (_settingsPopup != null) 
			{
				UpdateSerialSettings();
				_settingsPopup.Dispose();
				_settingsPopup = null;
			}
		}

					
		/// <summary>
		/// SearchBtnClick also calls this directly to send one stop-push at once. Nothing is sent
		/// while the port is closed.
		/// </summary>
		private void PushTimerTick(object sender, EventArgs e)
		{
			if (SSXDriver.IsOpen) 
			{
				StopAllPushMsg msg = new StopAllPushMsg();
				msg.Duration       = 60;
				msg.Mode           = SSXMsg.MsgMode.send;
				msg.Communicate();
			}
		}


		/// <summary>
		/// Builds a two-byte channel mask from the checkboxes and sends it to the selected row's
		/// ID; it is also called directly when a checkbox changes while output is on. For example,
		/// channels 1, 3 and 16 give byte0 0x01+0x04 = 0x05 and byte1 0x80, sent as Output {0x80,
		/// 0x05}, high byte first.
		/// </summary>
		private void TimerTick(object sender, EventArgs e)
		{
			// Stopped first and restarted only after the send and failsafe read, so the next tick
			// comes a full interval after this one finishes. Closing the port ends the cycle,
			// because the restart requires IsOpen.
			_timer.Enabled    = false;
			ContactClosureOutputMsg msg = new ContactClosureOutputMsg();
			msg.RequestPacket.Header.PayloadSz = 3;
			
			byte byte0 = 0x00;
			if (_chan1Checkbox.Checked)  byte0 += 0x01;
			if (_chan2Checkbox.Checked)  byte0 += 0x02;
			if (_chan3Checkbox.Checked)  byte0 += 0x04;
			if (_chan4Checkbox.Checked)  byte0 += 0x08;
			if (_chan5Checkbox.Checked)  byte0 += 0x10;
			if (_chan6Checkbox.Checked)  byte0 += 0x20;
			if (_chan7Checkbox.Checked)  byte0 += 0x40;
			if (_chan8Checkbox.Checked)  byte0 += 0x80;

			byte byte1 = 0x00;
			if (_chan9Checkbox.Checked)  byte1 += 0x01;
			if (_chan10Checkbox.Checked) byte1 += 0x02;
			if (_chan11Checkbox.Checked) byte1 += 0x04;
			if (_chan12Checkbox.Checked) byte1 += 0x08;
			if (_chan13Checkbox.Checked) byte1 += 0x10;
			if (_chan14Checkbox.Checked) byte1 += 0x20;
			if (_chan15Checkbox.Checked) byte1 += 0x40;
			if (_chan16Checkbox.Checked) byte1 += 0x80;

			if (SSXDriver.IsOpen) 
			{
				int theID;
				// With no valid row nothing is sent, but the timer still restarts below while the
				// port is open.
				if (_deviceView.RowSelected >= 0  &&  _deviceView.RowSelected < _idList.Count) 
				{
					theID = (int)_idList[_deviceView.RowSelected];
					msg.RequestPacket.Header.DestID = theID;
					// Row 0 sends to the broadcast ID, so every card gets the same mask.
					// RefreshFailsafe then does nothing for that row.
					msg.Output = new byte[]{byte1, byte0};
					msg.Mode = SSXMsg.MsgMode.send;
					msg.Communicate();
					// Passes false so that the status bar and cursor stay unchanged on every tick.
					RefreshFailsafe(false);
				}
				_timer.Enabled = true;
			}
		}


		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}


		/// <summary>
		/// Sends the new mask at once instead of waiting for the next tick, but only while the
		/// output switch is on. TimerTick then restarts the timer.
		/// </summary>
		private void ChanCheckboxCheckStateChanged(object sender, EventArgs e)
		{
			if (_outputSwitch.SwitchState == true) 
			{
				TimerTick(null, null);
				Invalidate();
				Update();
			}
		}


		private void CloseBtnClick(object sender, EventArgs e)
		{
			Close();
		}


		/// <summary>
		/// Resets the refresh buttons and status, then sets them for the new row. A negative row
		/// leaves status 2 ('Select a rack card'); row 0 shows status 5 ('Broadcast'); any higher
		/// row shows status 3, reads that card's failsafe and enables both refresh buttons.
		/// </summary>
		private void DeviceViewRowSelectedChange(object sender, int column, int row, ArrayList details)
		{
			_refreshFailsafeBtn.Enabled = false;
			_refreshVersionBtn.Enabled  = false;
			_statusView.StatusIndex     = 2;
			_deviceView.Refresh();
			if (row >= 0) 
			{
				// If identify is running, it is switched off for the previous card
				// (_lastRowSelected) and on for the new row, so only the selected card is
				// identified.
				if (_signalSwitch.SwitchState == true) 
				{
					SignalSwitchedOff();
					SignalSwitchedOn();
				}
				_statusView.StatusIndex = 5;
				if (row > 0) 
				{
		   			_statusView.StatusIndex     = 3;
					RefreshFailsafe(true);
					_refreshFailsafeBtn.Enabled = true;
					_refreshVersionBtn.Enabled  = true;
				}
			}
			// Repaints the status and version area and the output group, so DrawControls shows the
			// new row's values.
			Invalidate(BaseGlobals.MultiAdjust(new Rectangle(6, 130, 173, 100), true, true, true));//Identify and Version
			Invalidate(BaseGlobals.MultiAdjust(_rectOutput, true, true, true));
			_statusView.Refresh();
		}


		/// <summary>
		/// Paints the owner-drawn labels and the channel numbers onto the off-screen bitmap
		/// graphics passed in by OnPaint. It reads _failsafeList and _versionList at the selected
		/// row, so those lists must hold an entry for every row the view can select.
		/// </summary>
		private void DrawControls(Graphics g)
		{
			Font font = new Font("Tahoma", 8, FontStyle.Regular);
			 
			_statusLbl.OnDraw(g, true);
			_versionLbl.OnDraw(g, true);
			if (_deviceView.RowSelected >= 0) 
			{
				string failsafe = (string)_failsafeList[_deviceView.RowSelected];
				// Failsafe text that starts with the translated 'OK' or 'NA' is shown on one line.
				// Any other text, such as the text stored after a failed read, goes on a second
				// line under a 'Failsafe:' heading.
				if (failsafe.StartsWith(QUATEVOStrings.STR("OK")) || failsafe.StartsWith(QUATEVOStrings.STR("NA"))) 
				{
					_status1Lbl.Text = failsafe;
					_status1Lbl.OnDraw(g, true);
				}
				else 
				{
					_status1Lbl.Text = QUATEVOStrings.STR("Failsafe:");
					_status1Lbl.OnDraw(g, true);
					_status2Lbl.Text = failsafe;
					_status2Lbl.OnDraw(g, true);
				}
				_version2Lbl.Text = (string)_versionList[_deviceView.RowSelected];
				_version2Lbl.OnDraw(g, true);
			}

			// Channel numbers sit to the left of each checkbox row. Number 9 is drawn at x 166,
			// while 10–12 start at 159 to leave room for two digits.
			BaseGlobals.DrawString(g, "1",  font.Size, Color.White, 105, 228, true);
			BaseGlobals.DrawString(g, "2",  font.Size, Color.White, 105, 243, true);
			BaseGlobals.DrawString(g, "3",  font.Size, Color.White, 105, 258, true);
			BaseGlobals.DrawString(g, "4",  font.Size, Color.White, 105, 273, true);
			BaseGlobals.DrawString(g, "5",  font.Size, Color.White, 132, 228, true);
			BaseGlobals.DrawString(g, "6",  font.Size, Color.White, 132, 243, true);
			BaseGlobals.DrawString(g, "7",  font.Size, Color.White, 132, 258, true);
			BaseGlobals.DrawString(g, "8",  font.Size, Color.White, 132, 273, true);
			BaseGlobals.DrawString(g, "9",  font.Size, Color.White, 166, 228, true);
			BaseGlobals.DrawString(g, "10", font.Size, Color.White, 159, 243, true);
			BaseGlobals.DrawString(g, "11", font.Size, Color.White, 159, 258, true);
			BaseGlobals.DrawString(g, "12", font.Size, Color.White, 159, 273, true);
			BaseGlobals.DrawString(g, "13", font.Size, Color.White, 192, 228, true);
			BaseGlobals.DrawString(g, "14", font.Size, Color.White, 192, 243, true);
			BaseGlobals.DrawString(g, "15", font.Size, Color.White, 192, 258, true);
			BaseGlobals.DrawString(g, "16", font.Size, Color.White, 192, 273, true);

		}


		/// <summary>
		/// Loads the RackCard registry values into the fields and into _settings. It returns false
		/// only when validate is true, the type is serial, and the COM port name fails
		/// ValidateCommPort. A missing stored type, or any type other than 'Serial' or 'Network',
		/// becomes 'Serial'.
		/// </summary>
		private bool FetchPrefsFromRegistry(bool validate)
		{
			BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
			_type   = registry.GetString(2147483649u, "Software\\OBDELIN\\SSMAdvance\\Tools\\RackCard", "Type");
			if (_type == null || (_type != "Serial" && _type != "Network") )
			{
				_type   = "Serial";
			}
			GetPortSettings();

			if (_type == "Serial")
			{
				_settings._portType    = CommType.Serial;
			}
			else
			{
				_settings._portType    = CommType.Network;
			}

			_comport           = "";
			_baud              = "";		
			_ipAddress         = "";
			_port              = 0;
			_timeout           = 0;
			_comport           = registry.GetString(2147483649u, "Software\\OBDELIN\\SSMAdvance\\Tools\\RackCard", "Port");
			_baud              = registry.GetString(2147483649u, "Software\\OBDELIN\\SSMAdvance\\Tools\\RackCard", "Baud");
			_ipAddress         = registry.GetString(2147483649u, "Software\\OBDELIN\\SSMAdvance\\Tools\\RackCard", "IP_Address");
			_port              = registry.GetInt   (2147483649u, "Software\\OBDELIN\\SSMAdvance\\Tools\\RackCard", "IP_Port");
			_timeout           = registry.GetInt   (2147483649u, "Software\\OBDELIN\\SSMAdvance\\Tools\\RackCard", "Timeout");

			// The stored timeout becomes the receive user timeout for both port types.
			_settings._rxUserTimeout= _timeout;
			// A one-element char array holds the NUL character, so TrimEnd strips trailing NUL
			// characters from the registry strings.
			char[] toTrim   = new char[1];
			// An empty port name defaults to 'COM1'.
			if (_comport == "") 
			{
				_comport = "COM1";
			}
			_comport  = _comport.TrimEnd(toTrim);

			if (_type == "Serial")
			{
				// _portName is set only when validating, with a colon appended (for example
				// 'COM3:'). With validate false it keeps whatever _settings already held.
				if (validate) 
				{
					if (ValidateCommPort() == true) 
					{
						_settings._portName = _comport + ":";
					}
					else 
					{
						return false;
					}
				} 
			}
			
			_baud             = _baud.TrimEnd(toTrim);
			// Maps the stored label to the baud enum. For example, '38400 bps' gives bps38400,
			// while any unlisted text, including an empty string, falls back to bps9600.
			switch (_baud)
			{
				case "9600 bps":
					_settings._portBaud = SerialComm.Baud.bps9600;
					break;
				case "19200 bps":
					_settings._portBaud = SerialComm.Baud.bps19200;
					break;
				case "38400 bps":
					_settings._portBaud = SerialComm.Baud.bps38400;
					break;
				case "57600 bps":
					_settings._portBaud = SerialComm.Baud.bps57600;
					break;
				case "115200 bps":
					_settings._portBaud = SerialComm.Baud.bps115200;
					break;
				default:
					_settings._portBaud = SerialComm.Baud.bps9600;
					break;
			}
			
			// The network address and port are filled in only when an IP address is stored;
			// otherwise they keep their previous values.
			if (_ipAddress != null  &&  _ipAddress != "") 
			{
				_settings._netAddress = new NetworkComm.IPAddress();
				_settings._netAddress.AddressString = _ipAddress;
				_settings._portNum    = new NetworkComm.PortNumber();
				_settings._portNum.Port = _port;
			}
			return true;
		}


		/// <summary>
		/// Accepts a name that, after upper-casing, is 'COM' followed by text that int.Parse
		/// accepts. For example, 'com3' becomes 'COM3' and passes, while 'COM' or 'COMA' fail and
		/// show an 'Invalid COM port!' dialog. The upper-cased name is stored back into _comport
		/// either way.
		/// </summary>
		public bool ValidateCommPort()
		{	
			bool valid = true;

			_comport = _comport.ToUpper();
			if (!_comport.StartsWith("COM")) 
			{
				valid = false;
			}
			else if (_comport.StartsWith("COM")) 
			{
				try 
				{
					int.Parse(_comport.Substring(3));
				}
				catch 
				{
					valid = false;
				}
			}

			if (!valid) 
			{
				Rectangle rect = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
				MessageDlg messageDlg = new MessageDlg(QUATEVOStrings.STR("Invalid COM port!"), MessageDlg.Mode.OK, true, rect);
				messageDlg.Text = QUATEVOStrings.STR("Invalid port");
				messageDlg.Icon = Icon;
				messageDlg.ShowDialog();
			}
			return valid;
		}


		/// <summary>
		/// Toggles the port. Closing turns off identify and output, stops both timers, sends a
		/// stop-push with Duration 1 and releases the port; the UI returns to its closed state only
		/// if ClosePort returns 1. Opening resets the rows to the broadcast entry, and enables the
		/// controls only if EnableMessaging leaves the port open.
		/// </summary>
		private void OpenCloseBtnClick(object sender, EventArgs e)
		{
			// Closes the settings popup first, so its values are saved before the open reads them
			// back from the registry.
			HideSettingsPopup();
			Cursor.Current = Cursors.WaitCursor;
			if (SSXDriver.IsOpen) 
			{   
				_pushTimer.Enabled   = false;
				_timer.Enabled       = false;
				// SignalSwitchedOff sends its Duration 0 identify message while the port is still
				// open.
				if (_signalSwitch.SwitchState) 
				{
					_signalSwitch.SwitchState  = false;
					SignalSwitchedOff();
					_signalSwitch.Refresh();
				}
				if (_outputSwitch.SwitchState) 
				{
					_outputSwitch.SwitchState = false;
					OutputSwitchedOff();
					_outputSwitch.Refresh();
				}
				StopAllPushMsg msg = new StopAllPushMsg();
				msg.Duration       = 1;
				msg.Mode           = SSXMsg.MsgMode.send;
				msg.Communicate();
				if  (SSXDriver.ClosePort() == 1) 
				{
					_openCloseBtn.Text   = QUATEVOStrings.STR("Open");
					_settingsBtn.Enabled = true;
					_deviceView.Enabled  = false;
					_searchBtn.Enabled   = false;
					_signalSwitch.Enabled= false;
					_outputSwitch.Enabled= false;
					_statusView.Message  = (string)_statusView.Messages[4];
				}
			}
			else 
			{
				// Rebuilds the broadcast row in the lists and in the columns, so index 0 matches
				// again after ClearAll.
				_deviceView.ClearAll();
				_idList.Clear();
				_versionList.Clear();
				_failsafeList.Clear();
				_idList.Add(16777215);
				_versionList.Add(QUATEVOStrings.STR("NA"));
				_failsafeList.Add(QUATEVOStrings.STR("NA"));
				_columns[0]._strings.Add("----");
				_columns[1]._strings.Add(QUATEVOStrings.STR("All Rack Cards"));
				_columns[2]._strings.Add(QUATEVOStrings.STR("Broadcast to all rack cards"));
				_columns[3]._strings.Add("");
				_deviceView.Refresh();
				EnableMessaging();
				if (SSXDriver.IsOpen) 
				{
					_statusView.Message  = (string)_statusView.Messages[0];
					_openCloseBtn.Text   = QUATEVOStrings.STR("Close");
					// Settings stay locked while the port is open; any change takes effect only at
					// the next open.
					_settingsBtn.Enabled = false;
					_deviceView.Enabled  = true;
					_searchBtn.Enabled   = true;
					_signalSwitch.Enabled= true;
					_outputSwitch.Enabled= true;
				}
			}
			Cursor.Current = Cursors.Default;
		}

	
		/// <summary>
		/// Shuts down in order: stop identify, hide the form, stop any running search and wait for
		/// it, close the port if it is open, stop both timers, and save the settings.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			_closing = true;
			if (_identifyFetch  != null) 
			{
				_identifyFetch.ExitDataThread = true;
				_identifyFetch                = null;
			}
			Hide();
			// The button reads 'Stop' only while a search is running.
			if (_searchBtn.Text == QUATEVOStrings.STR("Stop")) 
			{	
				SearchBtnClick(null, null);//clicking does the same as closing
				// DoEvents keeps the UI thread processing the worker's Invoke calls. Without it,
				// the worker would block inside Invoke and never set _searchThreadKilled.
				while (!_searchThreadKilled) 
				{
					System.Windows.Forms.Application.DoEvents();
					Thread.Sleep(300);
				}
			}

			// Reusing the button handler sends the final stop-push and closes the port.
			if (SSXDriver.IsOpen) 
			{
				OpenCloseBtnClick(null, null);
			}
			if (_timer     != null) _timer.Enabled     = false;
			if (_pushTimer != null) _pushTimer.Enabled = false;
			SavePrefsToRegistry();
			base.OnClosing(e);
		}


		protected override void OnMouseDown(MouseEventArgs e) 
		{
			base.OnMouseDown(e);
		}


		/// <summary>
		/// Draws the background, the base content, the owner-drawn labels and the info label into
		/// _bitmap, then copies only the clip rectangle to the screen. _bitmap is created in
		/// OnPaintBackground the first time it is needed.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) 
		{	
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs pe = new PaintEventArgs(g, e.ClipRectangle);
			g.Clear(BackColor);
			base.OnPaintBackground(pe);
			base.OnPaint(pe);
			DrawControls(g);
			// The info label shows 'port - baud' for serial, for example 'COM1 - 9600 bps', or
			// 'address - port' for network.
			string theString = _comport + " - " + _baud;
			if (_type == "Network") 
			{
				theString = _ipAddress + " - " + _port.ToString();
			}
			_infoLbl.Text  = theString;
			_infoLbl.OnDraw(g, true);
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			g.Dispose();
		}


		/// <summary>
		/// On first use, creates the off-screen bitmap at the form's current size, then paints the
		/// base background into it instead of onto the screen.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e) 
		{
			if (_bitmap == null)
				_bitmap = new System.Drawing.Bitmap(Width, Height);
			Graphics newGraphics = Graphics.FromImage(_bitmap);
			PaintEventArgs newPaintArgs = new PaintEventArgs(newGraphics, e.ClipRectangle);
			base.OnPaintBackground(newPaintArgs);
			newGraphics.Dispose();
		}


		/// <summary>
		/// Starts identify for the selected row through a FetchSensorData built from a Duration 16
		/// identify message in interval mode with 10000; for row 0 that message goes to the
		/// broadcast ID. With no valid row, it turns the switch back off and asks the user to pick
		/// a device.
		/// </summary>
		public void SignalSwitchedOn()
		{
			if (_deviceView.RowSelected >= 0  &&  _deviceView.RowSelected < _idList.Count) 
			{
				Z4IdentifyRackCardsMsg msg = new Z4IdentifyRackCardsMsg();
				msg.Duration               = 16;
				msg.RequestPacket.Header.DestID = (int)_idList[_deviceView.RowSelected];
				msg.Mode                   = SSXMsg.MsgMode.send;
				// Remembered so that the matching stop in SignalSwitchedOff goes to the same ID.
				_lastRowSelected           = _deviceView.RowSelected;
				_identifyFetch             = new FetchSensorData(msg, FetchSensorData.FetchType.interval, 10000);
			}
			else 
			{
				_signalSwitch.SwitchState = false;
				_signalSwitch.Refresh();
				Rectangle rect = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
				MessageDlg messageDlg = new MessageDlg(QUATEVOStrings.STR("Please select a device"), MessageDlg.Mode.OK, true, 
					rect, 0, 150, 100);
				messageDlg.Text = QUATEVOStrings.STR("No Device");
				messageDlg.Icon = Icon;
				messageDlg.ShowDialog();
			}
		}


		/// <summary>
		/// Opens the popup filled with the current values, placed inside the form above the other
		/// controls. SettingsPopupEventNotice closes it on OK.
		/// </summary>
		private void ShowSettingsPopup()
		{
			_settingsPopup = new SettingsPopupRC(_type, _comport, _baud, _ipAddress, _port, _timeout);
			_settingsPopup.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(SettingsPopupEventNotice);
			_settingsPopup.Location = BaseGlobals.MultiAdjust(new Point(22, 20), true, true, true);
			Controls.Add(_settingsPopup);
			_settingsPopup.BringToFront();
			_settingsPopup.Show();
		}


		/// <summary>
		/// Ends the identify fetcher, then sends an identify message with Duration 0 to the ID at
		/// _lastRowSelected. That row must still index _idList, which holds because the callers run
		/// this before any list reset.
		/// </summary>
		public void SignalSwitchedOff()
		{
			if (_identifyFetch  != null) 
			{
				_identifyFetch.ExitDataThread = true;
				_identifyFetch                = null;
			}
			Z4IdentifyRackCardsMsg msg = new Z4IdentifyRackCardsMsg();
			msg.Duration               = 0;
			msg.RequestPacket.Header.DestID = (int)_idList[_lastRowSelected];
			msg.Mode                   = SSXMsg.MsgMode.send;
			msg.Communicate();
		}


		/// <summary>
		/// Starts the 1 s output timer when a valid row is selected; otherwise it resets the switch
		/// and shows 'Please select a device'. The first mask goes out on the first tick, one
		/// interval later, unless a checkbox changes sooner.
		/// </summary>
		public void OutputSwitchedOn()
		{
			if (_deviceView.RowSelected >= 0  &&  _deviceView.RowSelected < _idList.Count) 
			{
				_timer.Enabled = true;
			}
			else 
			{
				_outputSwitch.SwitchState = false;
				_outputSwitch.Refresh();
				Rectangle rect = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
				MessageDlg messageDlg = new MessageDlg(QUATEVOStrings.STR("Please select a device"), MessageDlg.Mode.OK, true, 
					rect, 0, 150, 100);
				messageDlg.Text = QUATEVOStrings.STR("No Device");
				messageDlg.Icon = Icon;
				messageDlg.ShowDialog();
			}
		}


		/// <summary>
		/// No message is sent here; only the repeating sends stop.
		/// </summary>
		public void OutputSwitchedOff()
		{
			_timer.Enabled = false;
		}


		private void RefreshFailsafeBtnClick(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			RefreshFailsafe(true);
			Cursor.Current = Cursors.Default;
		}


		/// <summary>
		/// Reads the selected card's failsafe text into _failsafeList at that row, or stores
		/// 'Failed to retrieve!' if the request fails, then repaints the status area. The broadcast
		/// row 0 and an empty selection are skipped. With showStatus true, status 6 is shown during
		/// the request and status 3 afterwards.
		/// </summary>
		private void RefreshFailsafe(bool showStatus)
		{
			if (_deviceView.RowSelected > 0) 
			{
				if (showStatus) 
				{
					_statusView.StatusIndex     = 6;
					_statusView.Refresh();
					Cursor.Current = Cursors.WaitCursor;
				}
				ClickFailsafeGetMsg msg = new ClickFailsafeGetMsg();
				msg.AddedTimeout = 300;
				msg.RequestPacket.Header.DestID = (int)_idList[_deviceView.RowSelected];
				if (msg.Communicate()) 
				{
					_failsafeList[_deviceView.RowSelected] = msg.Failsafe;
				}
				else 
				{
					_failsafeList[_deviceView.RowSelected] = QUATEVOStrings.STR("Failed to retrieve!");
				}
				if (showStatus) 
				{
					Cursor.Current = Cursors.Default;
					_statusView.StatusIndex     = 3;
					_statusView.Refresh();
				}
				Invalidate(BaseGlobals.MultiAdjust(new Rectangle(6, 142, 173, 70), true, true, true));//Washout time and Firmware Version
			}
		}

				
		/// <summary>
		/// Follows the same pattern as RefreshFailsafe for the firmware version, showing status 7
		/// during the request and status 3 afterwards.
		/// </summary>
		private void RefreshVersionBtnClick(object sender, EventArgs e)
		{
			if (_deviceView.RowSelected > 0) 
			{
				_statusView.StatusIndex     = 7;
				_statusView.Refresh();
				Cursor.Current = Cursors.WaitCursor;
				ClickVersionGetMsg msg = new ClickVersionGetMsg();
				msg.AddedTimeout = 300;
				msg.RequestPacket.Header.DestID = (int)_idList[_deviceView.RowSelected];
				if (msg.Communicate()) 
				{
					_versionList[_deviceView.RowSelected] = msg.Version;
				}
				else 
				{
					_versionList[_deviceView.RowSelected] = QUATEVOStrings.STR("Failed to retrieve!");
				}
				Cursor.Current = Cursors.Default;
				_statusView.StatusIndex     = 3;
				_statusView.Refresh();
				Invalidate(BaseGlobals.MultiAdjust(new Rectangle(6, 142, 173, 70), true, true, true));//Washout time and Firmware Version
			}
		}
		

		/// <summary>
		/// Writes the current fields back under the RackCard key. An empty port becomes 'COM1' in
		/// both the field and the registry. An empty baud is stored as '9600', which
		/// FetchPrefsFromRegistry later maps to its bps9600 default.
		/// </summary>
		private void SavePrefsToRegistry()
		{
			BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
			registry.SetString(2147483649u, "Software\\OBDELIN\\SSMAdvance\\Tools\\RackCard", "Type",   _type);
			if (_comport == "") 
			{
				_comport = "COM1";
			}
			registry.SetString(2147483649u, "Software\\OBDELIN\\SSMAdvance\\Tools\\RackCard", "Port",  _comport);
			if (_baud == "") 
			{
				_baud    = "9600";
				registry.SetString(2147483649u, "Software\\OBDELIN\\SSMAdvance\\Tools\\RackCard", "Baud", _baud  );
			}
			registry.SetString(2147483649u, "Software\\OBDELIN\\SSMAdvance\\Tools\\RackCard", "Baud", _baud);
			registry.SetString(2147483649u, "Software\\OBDELIN\\SSMAdvance\\Tools\\RackCard", "IP_Address",  _ipAddress);
			registry.SetInt(2147483649u, "Software\\OBDELIN\\SSMAdvance\\Tools\\RackCard", "IP_Port",  _port);
			registry.SetInt(2147483649u, "Software\\OBDELIN\\SSMAdvance\\Tools\\RackCard", "Timeout", _timeout);
		}


		/// <summary>
		/// Acts as Search or Stop depending on the button text. Starting needs the text 'Search'
		/// and no worker thread; stopping only sets _killSearchThread, and the button stays
		/// disabled until SearchHandler receives the completion call.
		/// </summary>
		private void SearchBtnClick(object sender, EventArgs e)
		{
			if (_searchBtn.Text == QUATEVOStrings.STR("Search") &&  _searchThread == null) 
			{//start search
				_searchBtn.Enabled = false;
				// Identify and output are switched off first, so no identify or output traffic
				// runs during the search.
				if (_signalSwitch.SwitchState) 
				{
					_signalSwitch.SwitchState  = false;
					SignalSwitchedOff();
					_signalSwitch.Refresh();
				}
				if (_outputSwitch.SwitchState) 
				{
					_outputSwitch.SwitchState = false;
					OutputSwitchedOff();
					_outputSwitch.Refresh();
				}

				//used to be in broadcast mode at this point.  This kills broadcasts
				_pushTimer.Enabled = false;
				// Sends one stop-push now. Disabling and re-enabling the timer restarts its 30 s
				// count from this point.
				PushTimerTick(null, null);
				_pushTimer.Enabled = true;
				// Pauses 400 ms on the UI thread before the worker starts.
				Thread.Sleep(400);
				
				_searchBtn.Text                 = QUATEVOStrings.STR("Stop");
				_searchBtn.Refresh();
				_statusView.StatusIndex         = 1;
                _deviceView.Enabled             = false;
				_statusView.Enabled             = false;
				_deviceView.ClearAll();
				_deviceView.Refresh();
				_refreshFailsafeBtn.Enabled     = false;
				_refreshVersionBtn.Enabled      = false;
				Invalidate(BaseGlobals.MultiAdjust(new Rectangle(6, 142, 173, 70), true, true, true));//Washout time and Firmware Version

				// Resets the parallel lists to the broadcast entry; the worker adds the matching
				// column row itself.
				_idList.Clear();
				_versionList.Clear();
				_failsafeList.Clear();
				_idList.Add(16777215);
				_versionList.Add(QUATEVOStrings.STR("NA"));
				_failsafeList.Add(QUATEVOStrings.STR("NA"));
				_searchThread                   = new Thread(new ThreadStart(SearchDataThread));
				// The flags are reset before Start, so the new worker never sees a stop request
				// left over from the previous search.
				_killSearchThread               = false;
				_searchThreadKilled             = false;
				// Open/Close is locked during the search so the port cannot be closed under the
				// worker; SearchHandler re-enables it.
				_openCloseBtn.Enabled           = false;
				_searchThread.Start();
				_searchBtn.Enabled              = true;
			}
			else if (_searchBtn.Text == QUATEVOStrings.STR("Stop")) //stop search
			{
				_searchBtn.Enabled = false;
				_killSearchThread = true;
			}
		}

		
		/// <summary>
		/// Runs on the UI thread through Invoke. A false call only refreshes the device view. A
		/// true call restores the idle UI, shows status 2 if at least one card beyond the broadcast
		/// row was found (status 0 otherwise), and shows any stored communication error.
		/// </summary>
		private void SearchHandler(bool complete) //Safe for GUI interaction
		{
			if (complete) 
			{
				_openCloseBtn.Enabled       = true;
				_searchBtn.Text             = QUATEVOStrings.STR("Search");
				_searchBtn.Enabled          = true;
				_statusView.StatusIndex     = 0;
                _deviceView.Enabled         = true;
				_statusView.Enabled         = true;
				if (_idList.Count > 1) 
				{
					_statusView.StatusIndex = 2;
				}
				if (_communcationError.Length > 0) 
				{
					Rectangle rect = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
					MessageDlg messageDlg = new MessageDlg(_communcationError, MessageDlg.Mode.OK, true, 
						rect, 0, 150, 100);
					messageDlg.Text = QUATEVOStrings.STR("Port Error");
					messageDlg.Icon = Icon;
					messageDlg.ShowDialog();
				}
			}
			_deviceView.Refresh();
		}
		

		/// <summary>
		/// Search worker: it wakes the cards with repeated broadcast-on messages, queries IDs by
		/// device type, keeps the devices whose module type marks them as rack cards, and ends with
		/// broadcast-on and AdvanceFixMsg sends. It changes _columns and the three lists directly,
		/// but reaches the UI only through _searchDelegate.
		/// </summary>
		private void SearchDataThread()
		{
			ClickTurnOnBroadcastMsg bcOnMsg = new ClickTurnOnBroadcastMsg(0);
			bcOnMsg.Mode = SSXMsg.MsgMode.send;
			bcOnMsg.Communicate();//easier to move machines - wakes up sleeping machines
			Thread.Sleep(150);
			bcOnMsg.Communicate();
			Thread.Sleep(150);
			bcOnMsg.Communicate();
			Thread.Sleep(300);
			bcOnMsg.Communicate();//1000ms seems to be particularly difficult to wake up
			Thread.Sleep(50);
			bcOnMsg.Communicate();

			// Re-adds the broadcast row to the columns; the lists already hold its entry from
			// SearchBtnClick.
			_columns[0]._strings.Add("----");
			_columns[1]._strings.Add(QUATEVOStrings.STR("All Rack Cards"));
			_columns[2]._strings.Add(QUATEVOStrings.STR("Broadcast to all rack cards"));
			_columns[3]._strings.Add("");
			Invoke(_searchDelegate, new object[]{false});

			// big holds every source ID seen during this search, keyed by ID, so a card that
			// answers in several passes is listed only once.
			Hashtable big = new Hashtable();
			_communcationError                 = "";
			// The eight passes map i to device types 0, 1, 2, 3, 2, 2, 3, 3: values above 3 are
			// halved with integer division, so 4 and 5 give 2, and 6 and 7 give 3.
			for (int i=0; i < 8; i++) 
			{
				int deviceType = i;
				if (deviceType > 3) deviceType /= 2;
				if (_killSearchThread) break;
				ClickRequestIDMsg msg   = new ClickRequestIDMsg((byte)deviceType);
				msg.Mode                = SSXMsg.MsgMode.send;
				msg.AddedTimeout        = 400;
				ArrayList array         = new ArrayList();
				// The first Communicate sends the request; later ones, in recv mode, only listen
				// for further replies. The loop ends on the first call that returns false, such as
				// a timeout.
				while (msg.Communicate()) 
				{
					if (_killSearchThread) break;
					if (!big.ContainsKey(msg.ResponsePacket.Header.SourceID)) 
					{
						array.Add( msg.ResponsePacket.Header.SourceID);
						big.Add(   msg.ResponsePacket.Header.SourceID, msg.ResponsePacket.Header.SourceID);
					}
					msg.Mode = SSXMsg.MsgMode.recv;
					// The shared driver sequence number is stepped back by one after each reply,
					// before listening again.
					SSXDriver.SequenceNum -= 1;
				}
				// A WXERROR whose text contains neither 'timeout' nor 'Timeout' ends the whole
				// search and is reported. A timeout only means there are no more replies in this
				// pass.
				if  (msg.LastErrorString.StartsWith("WXERROR") && 
					 msg.LastErrorString.IndexOf(QUATEVOStrings.STR("timeout")) == -1 && 
					 msg.LastErrorString.IndexOf(QUATEVOStrings.STR("Timeout")) == -1) 
				{
					_communcationError = msg.LastErrorString;
					_killSearchThread  = true;
					break;
				}
				else 
				{
					// Each ID first seen in this pass is asked for its configuration.
					for (int n=0; n < array.Count; n++)
					{
						if (_killSearchThread) break;
						ClickConfigGetMsg configMsg   = new ClickConfigGetMsg();
						configMsg.AddedTimeout        = 650;
						configMsg.RequestPacket.Header.DestID = (int)array[n];
						if  (configMsg.Communicate()) 
						{
							// Only module types that start with one of the three listed prefixes,
							// or that contain 'Rack Card', become rows. Each match appends to all
							// four columns and all three lists together, which keeps the row
							// indexes aligned.
							if (configMsg.ModuleType.StartsWith("Click! 114") || configMsg.ModuleType.StartsWith("Click! 112") || configMsg.ModuleType.StartsWith("Click! 104")
								|| configMsg.ModuleType.IndexOf("Rack Card") >= 0) 
							{
								_columns[0]._strings.Add(configMsg.ResponsePacket.Header.SourceID.ToString());
								_idList.Add(configMsg.ResponsePacket.Header.SourceID);
								_columns[1]._strings.Add(configMsg.ModuleType);
								_columns[2]._strings.Add(configMsg.Description);
								_columns[3]._strings.Add(configMsg.Location);
								// Handing the columns to the view and invoking with false shows
								// the new row while the version and failsafe reads continue.
								_deviceView.Columns = _columns;
								Invoke(_searchDelegate, new object[]{false});
								
								//Turn off broadcasting - so we don't get everybody else's stuff too
								ClickTurnOffBroadcastMsg bcOffMsg = new ClickTurnOffBroadcastMsg();
								bcOffMsg.RequestPacket.Header.DestID = configMsg.ResponsePacket.Header.SourceID;
								bcOffMsg.Mode                        = SSXMsg.MsgMode.send;
								bcOffMsg.Communicate();

								ClickVersionGetMsg versionMsg = new ClickVersionGetMsg();
								versionMsg.AddedTimeout = 300;
								versionMsg.RequestPacket.Header.DestID = configMsg.ResponsePacket.Header.SourceID;
								if (versionMsg.Communicate()) 
								{
									_versionList.Add(versionMsg.Version);
								}
								else 
								{
									_versionList.Add(QUATEVOStrings.STR("Failed to retrieve!"));
								}
								ClickFailsafeGetMsg failsafeMsg = new ClickFailsafeGetMsg();
								failsafeMsg.AddedTimeout = 300;
								failsafeMsg.RequestPacket.Header.DestID = configMsg.ResponsePacket.Header.SourceID;
								if (failsafeMsg.Communicate()) 
								{
									_failsafeList.Add(failsafeMsg.Failsafe);
								}
								else 
								{
									_failsafeList.Add(QUATEVOStrings.STR("Failed to retrieve!"));
								}
							}
							else // Stop recieving broadcasts from non - relevant devices
							{
								// Devices that do not match are also told to stop broadcasting.
								ClickTurnOffBroadcastMsg bcOffMsg = new ClickTurnOffBroadcastMsg();
								bcOffMsg.RequestPacket.Header.DestID = configMsg.ResponsePacket.Header.SourceID;
								bcOffMsg.Mode                        = SSXMsg.MsgMode.send;
								bcOffMsg.Communicate();
							}
						}
						else 
						{
							// A failed config read forgets the ID, so a later pass can find it and
							// query it again.
							big.Remove(array[n]);
						}
					}

				}
				array.Clear();
			}

			//Turn on the broadcast so we can take care of some relevant business
			bcOnMsg.Communicate();//easier to move machines - wakes up sleeping machines
			Thread.Sleep(150);
			bcOnMsg.Communicate();

			//Miscellaneous tidy up - just in case TAB reset while the rack card was broadcasting
			AdvanceFixMsg advanceFixMsg = new AdvanceFixMsg();
			advanceFixMsg.Communicate();
			advanceFixMsg.Communicate();

			// Set before the completion call, so OnClosing's wait loop can end even when that call
			// is skipped.
			_searchThreadKilled = true;
            // While closing, the form is being torn down after _searchThreadKilled is seen, so the
            // completion callback is skipped.
            if (!_closing) 
			{
				Invoke(_searchDelegate, new object[]{true});
			}
			// Cleared last, because SearchBtnClick requires it to be null before another search
			// can start.
			_searchThread = null;
		}


		/// <summary>
		/// Toggles the popup; closing it this way also saves its values.
		/// </summary>
		private void SettingsButtonClick(object sender, EventArgs e)
		{
			if (_settingsPopup == null) 
			{
				ShowSettingsPopup();
			}
			else 
			{
				HideSettingsPopup();
			}
		}


		/// <summary>
		/// Only an OK result closes the popup; any other result leaves it open.
		/// </summary>
		private void SettingsPopupEventNotice(object sender, BaseDlgBox.DlgBoxResult result)
		{
			if (result == BaseDlgBox.DlgBoxResult.OK) 
			{
				HideSettingsPopup();
			}
		}


		/// <summary>
		/// Copies the popup's values into the fields when the popup is open, then always saves to
		/// the registry and repaints the info label. The new values reach _settings only when
		/// FetchPrefsFromRegistry next runs, at the next open.
		/// </summary>
		private void UpdateSerialSettings()
		{
			if (_settingsPopup != null) 
			{
				_comport    = _settingsPopup.COMPortStr;
				_baud       = _settingsPopup.SpeedStr;
				_port       = _settingsPopup.IPPort;
				_ipAddress  = _settingsPopup.IPAddress;
				_timeout    = _settingsPopup.Timeout;
				_type       = _settingsPopup.Type;
			}
			SavePrefsToRegistry();
			Invalidate(BaseGlobals.MultiAdjust(new Rectangle(52, 4, 113, 14), true, true, true));//port settings
			Update();
		}

		/// <summary>
		/// Shared by both switches' label events; passes the event and the label's uID on
		/// unchanged.
		/// </summary>
		private void LabelMouseDown(MouseEventArgs e, int uID)
		{
			b.LabelMouseDown(e, uID);
		}

		private void LabelMouseUp(MouseEventArgs e, int uID)
		{
			b.LabelMouseUp(e, uID);
		}
	}
}
