/*
 * Opens the setup window for channels, alerts and zones. The constructor loads icons and fonts
 * from embedded resources and sets a drawing scale and units from the driver's settings. It stores
 * its own copies of the supplied channels, reads saved preferences, and builds the working set the
 * controls edit. It then creates and configures the controls for the selected channel's type. The
 * Current properties reach into the working channels through the selected channel, alert and zone
 * indices, so those indices must be valid before the properties are read.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using LorvoRa;
using QUATEVOProtocol;
using QUATEVOLanguage;

namespace QUATEVOJobs
{
	public partial class SetupChannelsForm : BaseForm
	{
		#region constants

		#endregion

		#region enumerated types

		#endregion

		#region private members
        private bool _changesMade;
        private bool _dragSimpleZone;
		/// <summary>
		/// Holds the channels passed to the constructor, filled by the Channels setter; the working
		/// set is built from it in the constructor.
		/// </summary>
		private Channel[] _channels;
		/// <summary>
		/// The copies the dialog edits; CurrentChannel, CurrentAlert and CurrentZone all read and
		/// write this array.
		/// </summary>
		private Channel[] _workingChannels;
		private CALDAVIOBaseCheckBox _channelEnabledCheck;
		private CALDAVIOBaseCheckBox _maxLatchedCheck;
		private CALDAVIOBaseCheckBox _alertEnabledCheck;
		private CALDAVIOBaseCheckBox _zoneEnabledCheck;
		private CALDAVIOBaseCheckBox _rangeCheck;
		private CALDAVIOBaseCheckBox _speedCheck;
		private CALDAVIOBaseCheckBox _etaCheck;
		private CALDAVIOBaseRadioButton _dynamicDensityCheck;
		private CALDAVIOBaseRadioButton _qualCntCheck;
		private CALDAVIOBaseCheckBox _z1InvertCheck;
		private CALDAVIOBaseCheckBox _z2InvertCheck;
		private CALDAVIOBaseCheckBox _z3InvertCheck;
		private CALDAVIOBaseCheckBox _z4InvertCheck;
		private Color _channelBackColor;
		private Color _alertBackColor;
		private Color _alertBorderColor;
		private Color _zoneBackColor;
		private Color _zoneBorderColor;
		private Color _channelTextColor;
		private Color _alertTextColor;
		private Color _zoneTextColor;
		private ComboBox _typeCombo;
		private ComboBox _logicCombo;
		private Font _alertFont;
		private Font _channelFont;
		private Font _zoneFont;
		private IncDecBox _extendIncDec;
		private IncDecBox _delayIncDec;
		private IncDecBox _maxIncDec;
		private IncDecBox _rangeBox;
		private IncDecBox _speedBox;
		private IncDecBox _etaBox;
		private IncDecBox _discoveryBox;
		/// <summary>
		/// Index into the working channels; CurrentChannel resets it to 0 when it is outside 0 to
		/// 7.
		/// </summary>
		private int _selectedChannel;
		private int _selectedAlert;
		private int _selectedZone;
		private int _sensorDistance;
		private int _sensorY;
		private int _stopbarY;
		private int _maxRangeY;
		private int _minRangeY;
		private int _prevNearRange;
		private int _prevFarRange;
		private int _prevDiscoveryRange;
		private double _prevNearRangeF;
		private double _prevFarRangeF;
		private double _prevDiscoveryRangeF;
		private OKUndoCancel _okUndoCancel;
		private CALDAVIOBaseTextBox _nameText;
		private Units _units;
		private ZoneFilter _zoneFilterSelected;

        private BaseDlgBox _statusDlg;
        private Label _statusLabel;
		private Label _textLabel;
        private System.Windows.Forms.Timer _statusTimer;
		private System.Windows.Forms.Timer _closePopupsTimer;
		private string _saveStatus;
		private Thread _saveDataThread;
		private bool _saveDataThreadKilled;
		private int _tickCount;
		
		private RangeFilterPopup _rangePopup;
		private BasicFiltersPopup _filtersPopup;
		private QCountFilterPopup _qCountFilterPopup;
		private DynamicDensityPopup _dynamicDensityPopup;

		private Rectangle _simpleZoneBounds;
		private Rectangle _simpleRoadwayRect;
		private Rectangle _rightHandleRect;
		private Rectangle _leftHandleRect;
		private Rectangle _farLabelRect;
		private Rectangle _nearLabelRect;
		private Rectangle _rightDiscoveryRect;
		private Rectangle _leftDiscoveryRect;

		private ContextMenu _contextMenu;
		private MenuItem _cmenuItem1;
		private MenuItem _cmenuItem2;

		private Rectangle[] _zoneTabRect;
		private Rectangle[] _alertTabRect;
		private Rectangle[] _channelTabRect;

		private Icon _beamIcon;
		private Icon _leftHandleIcon;
		private Icon _rightHandleIcon;

		private bool _dragNearBound;
		private bool _dragFarBound;
		private bool _dragNearX;
		private bool _dragFarX;
		private Point _clickPoint;
		private int _clickXOffset;
		private int _clickYOffset;

		private int _rightClickZone;
		private int _rightClickAlert;
		private int _rightClickChannel;

		private Zone _copiedZone;
		private Alert _copiedAlert;
		private Channel _copiedChannel;

		private System.Windows.Forms.Timer _mouseDownTimer;
		private int _timerTicks;
		private int _mouseDownX;
		private int _mouseDownY;

		private int _menuType;

		private bool _closeMe;

		/// <summary>
		/// Scale factor chosen in the constructor from the sensor edition: 1.69 by default, 1.13
		/// for "Extended".
		/// </summary>
		private double _pixels;

	    private LabelINF _label;
        private BaseForm _parentForm;
		#endregion

		public ShowStatusDlgDelegate _showStatusDlgDelegate;

		#region constructors and destructors

		/// <summary>
		/// Steps must run in this order. Channels is assigned before SetWorkingChannels(_channels)
		/// reads it, and the controls are created before SetupControls configures them for
		/// CurrentChannel's type.
		/// </summary>
		public SetupChannelsForm(Channel[] channels, ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip)
			:base(ref parent, pos, startIcon, taskbar, sip)
		{
			Assembly myAssembly=Assembly.GetExecutingAssembly();

			Stream myStream=myAssembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.channels.ico");
			Icon ic=new Icon(myStream,32,32);
			Icon=ic;
			// The first stream has already been read to build the 32x32 icon, so a fresh stream is
			// fetched for the 16x16 icon.
			myStream=myAssembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.channels.ico");
			IconCE=new Icon(myStream,16,16);
            Text = QUATEVOStrings.STR("Setup Channels-Alerts-Zones");
			ShowTitleBar=true;

			myStream=myAssembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.beam.ico");
			_beamIcon=new Icon(myStream,20,34);
			myStream=myAssembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.leftHandle.ico");
			_leftHandleIcon=new Icon(myStream,17,10);
			myStream=myAssembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.rightHandle.ico");
			_rightHandleIcon=new Icon(myStream,17,10);

			_alertFont=new Font("Tahoma",8,FontStyle.Bold);
			_channelFont=new Font("Tahoma",8,FontStyle.Bold);
			_zoneFont=new Font("Tahoma",8,FontStyle.Bold);

			_changesMade=false;
			_zoneFilterSelected=ZoneFilter.none;

			_pixels=1.69;
			// The exact string "Extended" selects the smaller scale; any other edition value keeps
			// 1.69.
			if (QUATEVODriver._sensorEdition=="Extended")
				_pixels=1.13;

			_units=Units.english;
			if (QUATEVODriver.MetricUnits)
				_units=Units.metric;
			this.Channels=channels;

			FetchPrefsFromRegistry();
	
			SetWorkingChannels(_channels);
	
			AddControls();

			SetupControls(CurrentChannel.Type);
	
			// some control setups that don't fit aswell in SetupControls()
			_maxIncDec.Visible=false;
			// The max controls start hidden and are shown only when the current channel is
			// latched; a latched channel also disables the alert-enabled check.
			_maxLatchedCheck.Visible=false;
			if (CurrentChannel.Type==ChannelType.latched)
			{
				_maxIncDec.Visible=true;
				_maxLatchedCheck.Visible=true;
			}
			if (CurrentChannel.Type==ChannelType.latched)
			{
				_alertEnabledCheck.Enabled=false;
			}
			// Both timers tick every 100 ms and start disabled, so their handlers do nothing until
			// something enables them.
			_closePopupsTimer=new System.Windows.Forms.Timer();
			_closePopupsTimer.Interval=100;
			_closePopupsTimer.Tick+=new EventHandler(ClosePopupsTimerTick);
			_closePopupsTimer.Enabled=false;

			_mouseDownTimer=new System.Windows.Forms.Timer();
			_mouseDownTimer.Interval=100;
			_mouseDownTimer.Tick+=new EventHandler(MouseDownTimerTick);
			_mouseDownTimer.Enabled=false;

			_parentForm = this;
            _showStatusDlgDelegate = new ShowStatusDlgDelegate(ShowStatusDlgEventHandler);
		}
		#endregion

		#region public methods
        public event UpdateChannelConfiguration UpdateChannels;
		#endregion
		#region protected methods
        /// <summary>
        /// Stops the status timer, if one exists, before the base class disposes the form.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			if (_statusTimer!=null)
				_statusTimer.Enabled=false;

			base.Dispose(disposing);
		}
		#endregion
		#region private methods

		#endregion

		#region properties
        public bool ChangesMade
		{
			get{return _changesMade;}
		}
		public Channel[] Channels
		{
			get{return _channels;}
			// Ignores a null value. The 8-slot array is allocated only on the first assignment and
			// is reused after that. Each slot gets a new Channel built from the matching input,
			// and input past index 7 is dropped. For example, a 10-element array fills slots 0 to
			// 7. A 3-element array fills slots 0 to 2 and leaves slots 3 to 7 as they were.
			set
			{
				if (value!=null)
				{
					if (_channels==null)
						_channels=new Channel[8];
					for (int i=0;i<value.Length;i++)
					{
						if (i<_channels.Length)
							_channels[i]=new Channel(value[i]);
					}
				}
			}
		}
		public Alert CurrentAlert
		{
			// Neither accessor checks the channel or alert index. Both act on the working copy,
			// not on the Channels array.
			get{return _workingChannels[_selectedChannel].Alerts[_selectedAlert];}
			set{_workingChannels[_selectedChannel].SetAlert(_selectedAlert,value);}
		}
		public Channel CurrentChannel
		{
			get
			{
				// A getter with a side effect: an out-of-range selection such as -1 or 8 is
				// written back as 0 before indexing. The setter has no such check.
				if (_selectedChannel<0 || _selectedChannel>7)
					_selectedChannel=0;
				return _workingChannels[_selectedChannel];
			}
			set{_workingChannels[_selectedChannel]=value;}
		}
		public Units CurrentUnits
		{
			get{return _units;}
			set{_units=value;}
		}
		public Zone CurrentZone
		{
			// Reads and writes go through the channel's GetZone and SetZone, using the selected
			// alert and zone indices. These are not range-checked here.
			get{return _workingChannels[_selectedChannel].GetZone(_selectedAlert,_selectedZone);}
			set{_workingChannels[_selectedChannel].SetZone(_selectedAlert,_selectedZone,value);}
		}
		#endregion
	}
}
