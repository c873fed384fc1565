/*
 * Edits and stores advanced connection settings for three connection kinds: Serial, Modem and
 * Network. The constructor builds one set of controls per kind, uses ConnectionType to choose
 * which set is visible, loads stored values with RetrieveSettingsFromRegistry, and then takes a
 * snapshot with InitializePrevVals so ChangesMade can compare against it later. The public
 * accessors read and write whichever control set matches _portType, and the registry loader relies
 * on that routing to fill the line settings. OK saves only the current kind's values, Undo reloads
 * every kind, and both Cancel and a window close go through ButtonsClick, which may ask before
 * discarding edits.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Reflection;

using LorvoRa;
using WxCommunication;
using QUATEVOLanguage;

namespace BrabeRex
{
	/// <summary>
	/// Modal-style settings form that disables its parent while open and keeps one control set per
	/// connection kind, with _portType deciding which set every accessor and the save routine
	/// touch.
	/// </summary>
	public class SerialSettingsForm : BaseForm
	{
		private const uint RegRoot = 0x80000001;
		
		/// <summary>
		/// Serial control set; these sit directly on the form and stay hidden until ConnectionType
		/// is set to Serial.
		/// </summary>
		private IncDecBox _delayTextBoxComm;
		private IncDecBox _bufSzTextBoxComm;
		private ComboBox _flowComboComm;
		private ComboBox _parityComboComm;

		private OKUndoCancel _buttons;
		
		/// <summary>
		/// Routes every accessor, the save routine and the painting code; Network has no flow,
		/// parity, stop-bit or data-bit controls, so those accessors fall back to defaults for it.
		/// </summary>
		private WxCommunication.CommType _portType;
		/// <summary>
		/// Set to true just before Close is called so that OnClosing lets the close go ahead
		/// instead of treating it as an outside close request.
		/// </summary>
		private bool _closeMe;
		/// <summary>
		/// When false, a Cancel passed to ButtonsClick checks ChangesMade and asks for
		/// confirmation; when true, it reloads and closes without asking.
		/// </summary>
		private bool _cancel;

		/// <summary>
		/// Modem control set; the line controls are placed on the port tab inside the tab panel,
		/// which is only on the form in Modem mode.
		/// </summary>
		private IncDecBox _delayTextBoxModem;
		private IncDecBox _bufSzTextBoxModem;
		private ComboBox _flowComboModem;
		private ComboBox _parityComboModem;
		/// <summary>
		/// Network boxes sit at the same positions as the Serial delay and buffer boxes, so
		/// ConnectionType must show only one of the two pairs at a time.
		/// </summary>
		private IncDecBox _delayTextBoxNetwork;
		private IncDecBox _bufSzTextBoxNetwork;
		//for serial
		private ComboBox _stopBitsComboComm;
		private ComboBox _dataBitsComboComm;
		//for serial modem
		private ComboBox _stopBitsComboModem;
		private ComboBox _dataBitsComboModem;

		private TabControl _settingsTabCtrl;
		private TabPage  _portTab;
		private TabPage  _modemTab;

		private Panel    _tabCtrlPanel;

		private CALDAVIOBaseTextBox _initStringText;
		private ComboBox _speakerCombo;
		private ComboBox _listedCommands;
		public CheckBox _manualDialCheck;

		/// <summary>
		/// Values captured by InitializePrevVals; ChangesMade compares the live accessors against
		/// them.
		/// </summary>
		private int _prevTimeout;
		private uint _prevBufSz;
		private WxCommunication.SerialComm.Handshake _prevFlow;
		private WxCommunication.SerialComm.Parity _prevParity;
		private byte _prevDataBits;
		private WxCommunication.SerialComm.StopBits _prevStopBits;
		
		//CONSTRUTORS/DESTRUCTORS
		public SerialSettingsForm(ref Form parent,Point pos,
		                          bool startIcon,bool taskbar,bool sip,
		                          WxCommunication.CommType portType) : 
			base(ref parent,pos,startIcon,taskbar,sip)
		{

			Icon icon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("BrabeRex.graphics.connect.ico"),28,28);

			this.Text = QUATEVOStrings.STR("Advanced Settings");
			this.Icon = icon;

			_tabCtrlPanel = new Panel();
			_tabCtrlPanel.BackColor = Color.Red;
			_tabCtrlPanel.Size = new Size(BaseGlobals.MultiAdjust(234,true,true),BaseGlobals.MultiAdjust(230,true,true));
			_tabCtrlPanel.Location = BaseGlobals.MultiAdjust(new Point(0, 0),true, true, true); 

			_settingsTabCtrl = new TabControl();
			_settingsTabCtrl.BackColor = SSMColors._FormBackground;
			// Form and tab control share one background color so the tab panel blends into the
			// form.
			this.BackColor = _settingsTabCtrl.BackColor;

			base.ShowTitleBar = true;

			_portTab = new TabPage();
			_portTab.Paint+=new PaintEventHandler(this.PortTabPaint);
			_portTab.Enabled = true;
			_portTab.Location = new System.Drawing.Point(4, 4);
			_portTab.Size = new System.Drawing.Size(BaseGlobals.MultiAdjust(224,true,true),BaseGlobals.MultiAdjust(230,true,true));
			_portTab.Text = QUATEVOStrings.STR("COM Port");
			_portTab.MouseDown += new MouseEventHandler(this.TabControlMouseDown);

			_modemTab = new TabPage();
			_modemTab.Paint+=new PaintEventHandler(this.ModemTabPaint);
			_modemTab.Enabled = true;
			_modemTab.Location = new System.Drawing.Point(4, 4);
			_modemTab.Size = new System.Drawing.Size(BaseGlobals.MultiAdjust(224,true,true),BaseGlobals.MultiAdjust(230,true,true));
			_modemTab.Text = QUATEVOStrings.STR("Modem");
			_modemTab.MouseDown += new MouseEventHandler(this.TabControlMouseDown);


			
			_flowComboComm = new ComboBox();
			_parityComboComm = new ComboBox();
			_stopBitsComboComm = new ComboBox();
			_dataBitsComboComm = new ComboBox();
			
			_flowComboModem = new ComboBox();
			_parityComboModem = new ComboBox();
			_stopBitsComboModem = new ComboBox();
			_dataBitsComboModem = new ComboBox();

			// One scaled font shared by every input control on both tabs.
			Font smallBoldFont = BaseGlobals.MultiAdjust(new Font("Tahoma",8,FontStyle.Bold),true,true);

			//comm
			
			_delayTextBoxComm = new IncDecBox("    9999     ");
			_delayTextBoxComm.InputString = "0000";
			_delayTextBoxComm.Location = BaseGlobals.MultiAdjust(new Point(110,20),true,true,true);
			_delayTextBoxComm.Font = smallBoldFont;
			_delayTextBoxComm.Visible = false;
			_delayTextBoxComm.DisplaySIP = true;

			_bufSzTextBoxComm = new IncDecBox("    99999   ");
			_bufSzTextBoxComm.InputString = "00000";
			_bufSzTextBoxComm.Location = BaseGlobals.MultiAdjust(new Point(110,52),true,true,true);
			_bufSzTextBoxComm.Font = smallBoldFont;
			_bufSzTextBoxComm.Visible = false;
			_bufSzTextBoxComm.DisplaySIP = true;
      
			_flowComboComm.Bounds = BaseGlobals.MultiAdjust(new Rectangle(110,84,96,20),true,true,true);
			_flowComboComm.Items.Add(QUATEVOStrings.STR("None"));
			_flowComboComm.Items.Add(QUATEVOStrings.STR("Hardware"));
			_flowComboComm.Font = smallBoldFont;
			// Each combo starts on index 0, which is the default the registry loader falls back to
			// when nothing is stored.
			_flowComboComm.SelectedIndex = 0;
			_flowComboComm.DropDownStyle = ComboBoxStyle.DropDownList;
			_flowComboComm.Visible = false;

			_parityComboComm.Bounds = BaseGlobals.MultiAdjust(new Rectangle(110,116,96,20),true,true,true);
			_parityComboComm.Items.Add(QUATEVOStrings.STR("None"));
			_parityComboComm.Items.Add(QUATEVOStrings.STR("Even"));
			_parityComboComm.Items.Add(QUATEVOStrings.STR("Odd"));
			_parityComboComm.Items.Add(QUATEVOStrings.STR("Mark"));
			_parityComboComm.Items.Add(QUATEVOStrings.STR("Space"));
			_parityComboComm.Font = smallBoldFont;
			_parityComboComm.SelectedIndex = 0;
			_parityComboComm.DropDownStyle = ComboBoxStyle.DropDownList;
			_parityComboComm.Visible = false;

			_stopBitsComboComm.Bounds = BaseGlobals.MultiAdjust(new Rectangle(110,148,96,20),true,true,true);
			// The order of the stop-bit items matters because PortStopBits casts SelectedIndex
			// straight to the StopBits enum and back.
			_stopBitsComboComm.Items.Add("1");
			_stopBitsComboComm.Items.Add("1.5");
			_stopBitsComboComm.Items.Add("2");
			_stopBitsComboComm.Font = smallBoldFont;
			_stopBitsComboComm.SelectedIndex = 0;
			_stopBitsComboComm.DropDownStyle = ComboBoxStyle.DropDownList;
			_stopBitsComboComm.Visible = false;

			_dataBitsComboComm.Bounds = BaseGlobals.MultiAdjust(new Rectangle(110,179,96,20),true,true,true);
			// The items run 8, 7, 6, 5 so that the DataBits setter can map 8→0, 7→1, 6→2 and 5→3.
			_dataBitsComboComm.Items.Add("8");
			_dataBitsComboComm.Items.Add("7");
			_dataBitsComboComm.Items.Add("6");
			_dataBitsComboComm.Items.Add("5");
			_dataBitsComboComm.Font = smallBoldFont;
			_dataBitsComboComm.SelectedIndex = 0;
			_dataBitsComboComm.DropDownStyle = ComboBoxStyle.DropDownList;
			_dataBitsComboComm.Visible = false;

			//modem
			
			_delayTextBoxModem = new IncDecBox("    9999    ");
			_delayTextBoxModem.InputString = "0000";
			_delayTextBoxModem.Location = BaseGlobals.MultiAdjust(new Point(110,10),true,true,true);
			_delayTextBoxModem.Font = smallBoldFont;
			_delayTextBoxModem.DisplaySIP = true;

			_bufSzTextBoxModem = new IncDecBox("   99999    ");
			_bufSzTextBoxModem.InputString = "00000";
			_bufSzTextBoxModem.Location = BaseGlobals.MultiAdjust(new Point(110,42),true,true,true);
			_bufSzTextBoxModem.Font = smallBoldFont;
			_bufSzTextBoxModem.DisplaySIP = true;

			_flowComboModem.Bounds = BaseGlobals.MultiAdjust(new Rectangle(110,74,96,20),true,true,true);
			_flowComboModem.Items.Add(QUATEVOStrings.STR("None"));
			_flowComboModem.Items.Add(QUATEVOStrings.STR("Hardware"));
			_flowComboModem.Font = smallBoldFont;
			_flowComboModem.SelectedIndex = 0;
			_flowComboModem.DropDownStyle = ComboBoxStyle.DropDownList;

			_parityComboModem.Bounds = BaseGlobals.MultiAdjust(new Rectangle(110,106,96,20),true,true,true);
			_parityComboModem.Items.Add(QUATEVOStrings.STR("None"));
			_parityComboModem.Items.Add(QUATEVOStrings.STR("Even"));
			_parityComboModem.Items.Add(QUATEVOStrings.STR("Odd"));
			_parityComboModem.Items.Add(QUATEVOStrings.STR("Mark"));
			_parityComboModem.Items.Add(QUATEVOStrings.STR("Space"));
			_parityComboModem.Font = smallBoldFont;
			_parityComboModem.SelectedIndex = 0;
			_parityComboModem.DropDownStyle = ComboBoxStyle.DropDownList;

			_stopBitsComboModem.Bounds = BaseGlobals.MultiAdjust(new Rectangle(110,138,96,20),true,true,true);
			_stopBitsComboModem.Items.Add("1");
			_stopBitsComboModem.Items.Add("1.5");
			_stopBitsComboModem.Items.Add("2");
			_stopBitsComboModem.Font = smallBoldFont;
			_stopBitsComboModem.SelectedIndex = 0;
			_stopBitsComboModem.DropDownStyle = ComboBoxStyle.DropDownList;

			_dataBitsComboModem.Bounds = BaseGlobals.MultiAdjust(new Rectangle(110,169,96,20),true,true,true);
			_dataBitsComboModem.Items.Add("8");
			_dataBitsComboModem.Items.Add("7");
			_dataBitsComboModem.Items.Add("6");
			_dataBitsComboModem.Items.Add("5");
			_dataBitsComboModem.Font = smallBoldFont;
			_dataBitsComboModem.SelectedIndex = 0;
			_dataBitsComboModem.DropDownStyle = ComboBoxStyle.DropDownList;			

			//network
			
			_delayTextBoxNetwork = new IncDecBox("      9999     ");
			_delayTextBoxNetwork.InputString = "0000";
			_delayTextBoxNetwork.Location = BaseGlobals.MultiAdjust(new Point(110,20),true,true,true);
			_delayTextBoxNetwork.Font = smallBoldFont;
			_delayTextBoxNetwork.Visible = false;
			_delayTextBoxNetwork.DisplaySIP = true;

			_bufSzTextBoxNetwork = new IncDecBox("     99999    ");
			_bufSzTextBoxNetwork.InputString = "00000";
			_bufSzTextBoxNetwork.Location = BaseGlobals.MultiAdjust(new Point(110,52),true,true,true);
			_bufSzTextBoxNetwork.Font = smallBoldFont;
			_bufSzTextBoxNetwork.Visible = false;
			_bufSzTextBoxNetwork.DisplaySIP = true;

			// Modem line controls go on the port tab, so in Modem mode the first tab shows the
			// modem's own timeout, buffer and line settings, laid out 10 units higher than the
			// Serial set.
			_portTab.Controls.Add(_delayTextBoxModem);
			_portTab.Controls.Add(_bufSzTextBoxModem);
			_portTab.Controls.Add(_flowComboModem);
			_portTab.Controls.Add(_parityComboModem);
			_portTab.Controls.Add(_stopBitsComboModem);
			_portTab.Controls.Add(_dataBitsComboModem);
            
			// Serial and Network controls belong to the form itself, outside the tab panel, and
			// only their Visible flags change when the kind changes.
			this.Controls.Add(_delayTextBoxComm);
			this.Controls.Add(_bufSzTextBoxComm);
			this.Controls.Add(_flowComboComm);
			this.Controls.Add(_parityComboComm);
			this.Controls.Add(_stopBitsComboComm);
			this.Controls.Add(_dataBitsComboComm);
      
			this.Controls.Add(_delayTextBoxNetwork);
			this.Controls.Add(_bufSzTextBoxNetwork);

			_initStringText = new CALDAVIOBaseTextBox();
			_initStringText.Location = BaseGlobals.MultiAdjust(new Point(15, 25),true,true,true);
			_initStringText.Width = BaseGlobals.MultiAdjust(160,true,true);
			_initStringText.Font = smallBoldFont;
			_initStringText.DisplaySIP = true;

			_listedCommands = new ComboBox();
			_listedCommands.Location = BaseGlobals.MultiAdjust(new Point(15, 67),true,true,true);
			_listedCommands.Width = BaseGlobals.MultiAdjust(130,true,true);
			_listedCommands.Font = smallBoldFont;
			_listedCommands.Items.Add(QUATEVOStrings.STR("Echo Off (E0)"));
			_listedCommands.Items.Add(QUATEVOStrings.STR("Echo On (E1)"));
			_listedCommands.Items.Add(QUATEVOStrings.STR("Verbose Off (V0)"));
			_listedCommands.Items.Add(QUATEVOStrings.STR("Verbose On (V1)"));
			_listedCommands.Items.Add(QUATEVOStrings.STR("Enable Responses (Q0)"));
			_listedCommands.Items.Add(QUATEVOStrings.STR("Limit Result Codes (X3)"));
			_listedCommands.Items.Add(QUATEVOStrings.STR("Flow Control Off (&K0)"));
			_listedCommands.Items.Add(QUATEVOStrings.STR("Tone Dialing (T)"));
			_listedCommands.Items.Add(QUATEVOStrings.STR("Pulse Dialing (P)"));
			_listedCommands.Items.Add(QUATEVOStrings.STR("List Modem Baud Rate (W2)"));
			_listedCommands.Items.Add(QUATEVOStrings.STR("Set Async Mode (&Q0)"));
			_listedCommands.Items.Add(QUATEVOStrings.STR("Set Default Mode (&Q5)"));
			_listedCommands.Items.Add(QUATEVOStrings.STR("V.42 Error Correction Off (S48=0)"));
			_listedCommands.Items.Add(QUATEVOStrings.STR("Line Signal Detect (&C1)"));
			_listedCommands.DropDownStyle = ComboBoxStyle.DropDownList;
			// Picking a listed command merges its code into the init string text box rather than
			// storing the selection.
			_listedCommands.SelectedIndexChanged += new EventHandler(this.ListedCommands_SelectedIndexChanged);

			_speakerCombo = new ComboBox();
			_speakerCombo.Location = BaseGlobals.MultiAdjust(new Point(70, 110),true,true,true);
			_speakerCombo.Width = BaseGlobals.MultiAdjust(80,true,true);
			_speakerCombo.Font = smallBoldFont;
			_speakerCombo.Items.Add(QUATEVOStrings.STR("Off"));
			_speakerCombo.Items.Add(QUATEVOStrings.STR("Low"));
			_speakerCombo.Items.Add(QUATEVOStrings.STR("Med"));
			_speakerCombo.Items.Add(QUATEVOStrings.STR("High"));
			_speakerCombo.DropDownStyle = ComboBoxStyle.DropDownList;

			_manualDialCheck = new CheckBox();
			_manualDialCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(15, 140, 100, 20),true,true,true);
			_manualDialCheck.Text = QUATEVOStrings.STR("Manual Dial");
			_manualDialCheck.Font = smallBoldFont;
  
			_modemTab.Controls.Add(_initStringText);
			_modemTab.Controls.Add(_listedCommands);
			_modemTab.Controls.Add(_speakerCombo);
			_modemTab.Controls.Add(_manualDialCheck);

			// The buttons sit slightly lower on the full framework (253 against 245).
			Point _buttonsPos = BaseGlobals.RefPtAdjust(21,(BaseGlobals.FullFramework)?253:245);
			_buttons = new OKUndoCancel(_buttonsPos, this);
			_buttons.OKUndoCancelClick +=new OKUndoCancel.OKUndoCancelEvent(this.ButtonsClick);


			_settingsTabCtrl.Size = new Size(BaseGlobals.MultiAdjust(234,true,true),BaseGlobals.MultiAdjust(230,true,true));
			// Off the full framework the tab panel is moved down to (3, 21), presumably to clear
			// the title bar drawn by the base form.
			if (!BaseGlobals.FullFramework)
			{
			    _tabCtrlPanel.Location = BaseGlobals.MultiAdjust(new Point(3, 21),true, true, false); 
			}
			_settingsTabCtrl.Size = new Size(BaseGlobals.MultiAdjust(234,true,true),BaseGlobals.MultiAdjust(230,true,true));
			_settingsTabCtrl.Font = new System.Drawing.Font("Tahoma", 8.75F, System.Drawing.FontStyle.Bold);
			_settingsTabCtrl.Controls.Add(_portTab);
			_settingsTabCtrl.Controls.Add(_modemTab);
            
			_tabCtrlPanel.Controls.Add(_settingsTabCtrl);

			_closeMe = false;
			this._cancel = true;
			// Must run before RetrieveSettingsFromRegistry, because the line-setting setters used
			// while loading route by _portType; it also adds or removes the tab panel.
			this.ConnectionType = portType;
			// The parent stays disabled while this form is shown; nothing in this class enables it
			// again.
			if (this.Parent != null)
				this.Parent.Enabled = false;

			// Loading must come before the snapshot; otherwise ChangesMade would compare the
			// stored values against the constructor defaults and report changes straight after
			// opening.
			RetrieveSettingsFromRegistry();
			InitializePrevVals();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region Accessors
		public int AddedDelay
		{
			get
			{ 
				// Reads the first field of the current kind's delay box; an unhandled kind returns
				// 0.
				int delay = 0;
				switch (_portType)
				{
					case WxCommunication.CommType.Serial:
						delay = _delayTextBoxComm.FieldValues[0];
						break;
					case WxCommunication.CommType.Modem:
						delay = _delayTextBoxModem.FieldValues[0];
						break;
					case WxCommunication.CommType.Network:
						delay = _delayTextBoxNetwork.FieldValues[0];
						break;
				}
				return delay;
			}
		}

		public bool ChangesMade
		{
			get
			{
				bool madeChanges = false;

				// Delay and buffer size are compared for every kind, but the line settings only
				// for Serial; for Modem, edits to flow, parity, bits, init string, speaker or dial
				// mode do not count as changes.
				if(_prevTimeout != this.AddedDelay || _prevBufSz != this.RxBufferSize)
					madeChanges = true;
				if(_portType == WxCommunication.CommType.Serial)
				{
					if(_prevFlow != this.FlowControl || _prevParity != this.PortParity || 
						_prevDataBits != this.DataBits || _prevStopBits != this.PortStopBits)
						madeChanges = true;
				}
				return madeChanges;
			} 
		}

		public uint RxBufferSize
		{
			get
			{
				// Same routing as AddedDelay, with the field value cast to uint; an unhandled kind
				// gives 0.
				uint bufSz = 0;
				switch (_portType)
				{
					case WxCommunication.CommType.Serial:
						bufSz = (uint)_bufSzTextBoxComm.FieldValues[0];
						break;
					case WxCommunication.CommType.Modem:
						bufSz = (uint)_bufSzTextBoxModem.FieldValues[0];
						break;
					case WxCommunication.CommType.Network:
						bufSz = (uint)_bufSzTextBoxNetwork.FieldValues[0];
						break;
				}
				return bufSz;
			}
		}

		public WxCommunication.SerialComm.Handshake FlowControl
		{
			get
			{
				// Starts from the translated "None" so that Network, which has no flow combo, maps
				// to Handshake.None.
				string handshake = QUATEVOStrings.STR("None");
				switch (_portType)
				{
					case WxCommunication.CommType.Serial:
						handshake = _flowComboComm.Text;
						break;
					case WxCommunication.CommType.Modem:
						handshake = _flowComboModem.Text;
						break;
				}

				// Compares against the translated item texts, so this must use the same
				// QUATEVOStrings lookups that filled the combo; any other text falls through to
				// None.
				if (handshake == QUATEVOStrings.STR("None"))
					return SerialComm.Handshake.None;
				if (handshake == QUATEVOStrings.STR("Hardware"))
					return SerialComm.Handshake.RequestToSend;

				return SerialComm.Handshake.None;
			}
			set
			{
				int selectionNum = 0;
				// Only RequestToSend selects "Hardware" (index 1); every other handshake value
				// shows as "None". Network is ignored.
				switch (value)
				{
					case SerialComm.Handshake.None:
						selectionNum = 0;
						break;
					case SerialComm.Handshake.RequestToSend:
						selectionNum = 1;
						break;
					default:
						selectionNum = 0;
						break;
				}
				
				switch (_portType)
				{
					case WxCommunication.CommType.Serial:
						_flowComboComm.SelectedIndex = selectionNum;
						break;
					case WxCommunication.CommType.Modem:
						_flowComboModem.SelectedIndex = selectionNum;
						break;
				}
			}
		}

		public WxCommunication.SerialComm.Parity PortParity
		{
			get
			{ 
				switch (_portType)
				{
					case WxCommunication.CommType.Serial:
						// Relies on the combo order None, Even, Odd, Mark, Space lining up with
						// the numeric values of the Parity enum; the setter depends on the same
						// match in reverse.
						return (WxCommunication.SerialComm.Parity)_parityComboComm.SelectedIndex;
					case WxCommunication.CommType.Modem:
						return (WxCommunication.SerialComm.Parity)_parityComboModem.SelectedIndex;
				}
				return SerialComm.Parity.None;
			}
			set
			{
				switch (_portType)
				{
					case WxCommunication.CommType.Serial:
						_parityComboComm.SelectedIndex = (int)value;
						break;
					case WxCommunication.CommType.Modem:
						_parityComboModem.SelectedIndex = (int)value;
						break;
				}
			}
		}

		public WxCommunication.SerialComm.StopBits PortStopBits
		{
			get
			{ 
				switch (_portType)
				{
					case WxCommunication.CommType.Serial:
						// Index 0, 1, 2 ("1", "1.5", "2") is cast directly to StopBits; Network
						// returns One.
						return (WxCommunication.SerialComm.StopBits)_stopBitsComboComm.SelectedIndex;
					case WxCommunication.CommType.Modem:
						return (WxCommunication.SerialComm.StopBits)_stopBitsComboModem.SelectedIndex;
				}
				return SerialComm.StopBits.One;
			}
			set
			{
				switch (_portType)
				{
					case WxCommunication.CommType.Serial:
						_stopBitsComboComm.SelectedIndex = (int)value;
						break;
					case WxCommunication.CommType.Modem:
						_stopBitsComboModem.SelectedIndex = (int)value;
						break;
				}
			}
		}
		
		public byte DataBits
		{
			get
			{ 
				switch (_portType)
				{
					case WxCommunication.CommType.Serial:
						// Parses the visible item text, so "7" gives 7; Network returns 0, which
						// is also what the snapshot holds for that kind.
						return Byte.Parse(_dataBitsComboComm.Text);
					case WxCommunication.CommType.Modem:
						return Byte.Parse(_dataBitsComboModem.Text);
				}
				return 0;
			}
			set
			{
				int selectionNum = 0;
				// An unsupported width such as 9 falls to index 0, so the combo shows 8.
				switch (value)
				{
					case 8:
						selectionNum = 0;
						break;
					case 7:
						selectionNum = 1;
						break;
					case 6:
						selectionNum = 2;
						break;
					case 5:
						selectionNum = 3;
						break;
					default:
						selectionNum = 0;
						break;
				}

				switch (_portType)
				{
					case WxCommunication.CommType.Serial:
						_dataBitsComboComm.SelectedIndex = selectionNum;
						break;
					case WxCommunication.CommType.Modem:
						_dataBitsComboModem.SelectedIndex = selectionNum;
						break;
				}
			}
		}

		
		public WxCommunication.CommType ConnectionType
		{
			get { return _portType; }
			set
			{
				_portType = value;
				// Modem hides both the Serial and Network sets and shows the tab panel, which
				// carries its own controls; the other kinds remove the panel and show exactly one
				// of the two form-level sets.
				if (value == WxCommunication.CommType.Modem)
				{
					_delayTextBoxComm.Visible = false;
					_bufSzTextBoxComm.Visible = false;
					_flowComboComm.Visible = false;
					_parityComboComm.Visible = false;
					_stopBitsComboComm.Visible = false;
					_dataBitsComboComm.Visible = false;

					_delayTextBoxNetwork.Visible = false;
					_bufSzTextBoxNetwork.Visible = false;
					
					this.Controls.Add(_tabCtrlPanel);
				}
				else
				{
					this.Controls.Remove(_tabCtrlPanel);
					if (value == WxCommunication.CommType.Network)
					{
						_delayTextBoxComm.Visible = false;
						_bufSzTextBoxComm.Visible = false;
						_flowComboComm.Visible = false;
						_parityComboComm.Visible = false;
						_stopBitsComboComm.Visible = false;
						_dataBitsComboComm.Visible = false;

						_delayTextBoxNetwork.Visible = true;
						_bufSzTextBoxNetwork.Visible = true;
					}
					else if (value == WxCommunication.CommType.Serial)
					{
						_delayTextBoxComm.Visible = true;
						_bufSzTextBoxComm.Visible = true;
						_flowComboComm.Visible = true;
						_parityComboComm.Visible = true;
						_stopBitsComboComm.Visible = true;
						_dataBitsComboComm.Visible = true;

						_delayTextBoxNetwork.Visible = false;
						_bufSzTextBoxNetwork.Visible = false;
					}
				}
			}
		}
		public string InitString
		{
			get
			{
				// A non-blank text box wins and is returned as typed, untrimmed. Otherwise only
				// the speaker level is encoded: index 2 gives "L2", and index 0 or no selection
				// gives "".
				if (_initStringText.Text.Trim().Length > 0)
					return _initStringText.Text;
				//Not perfectly correct but good enough
				string initString = "";
				if (_speakerCombo.SelectedIndex > 0)
					initString += "L" + _speakerCombo.SelectedIndex.ToString();
				return initString;
			}
			set
			{
				// A value starting with "AT" goes only to the text box and leaves the speaker
				// untouched. Otherwise the first of L0..L3 found picks the speaker level; for
				// example "X3L2" selects index 2, and a value with no level resets to Off.
				if (value.StartsWith("AT"))
					_initStringText.Text = value;
				else if (value.IndexOf("L0") > -1)
					_speakerCombo.SelectedIndex = 0;
				else if (value.IndexOf("L1") > -1)
					_speakerCombo.SelectedIndex = 1;
				else if (value.IndexOf("L2") > -1)
					_speakerCombo.SelectedIndex = 2;
				else if (value.IndexOf("L3") > -1)
					_speakerCombo.SelectedIndex = 3;
				else
					_speakerCombo.SelectedIndex = 0;
			}
		}

		public bool ManualDial
		{
			get
			{
				return _manualDialCheck.Checked;
			}
			set
			{
				_manualDialCheck.Checked = value;
			}
		}
#endregion

		#region Drawing
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics cmdGraphics;
			// Paints into the off-screen _bitmap that OnPaintBackground creates, so
			// OnPaintBackground must have run at least once before this.
			cmdGraphics = Graphics.FromImage(_bitmap);

			PaintEventArgs paintArgs = new PaintEventArgs(cmdGraphics,e.ClipRectangle);
			cmdGraphics.Clear(this.BackColor);
			base.OnPaintBackground(paintArgs);
			base.OnPaint(paintArgs);

			Font boldFont = new Font("Tahoma",8,FontStyle.Bold);
			// Modem draws no labels on the form because its controls live on the tab pages, which
			// paint their own labels; each label here sits about 3 units below its control's top
			// (control at 20, label at 23).
			if (_portType != WxCommunication.CommType.Modem)
			{
				BaseGlobals.DrawString(cmdGraphics,QUATEVOStrings.STR("Timeout (ms)"),boldFont,Color.Black,22,23,true);
				BaseGlobals.DrawString(cmdGraphics,QUATEVOStrings.STR("Buffer (bytes)"),boldFont,Color.Black,20,55,true);
				if (_portType == WxCommunication.CommType.Serial)
				{
					BaseGlobals.DrawString(cmdGraphics,QUATEVOStrings.STR("Flow Control"),boldFont,Color.Black,30,88,true);
					BaseGlobals.DrawString(cmdGraphics,QUATEVOStrings.STR("Parity"),boldFont,Color.Black,65,120,true);
					BaseGlobals.DrawString(cmdGraphics,QUATEVOStrings.STR("Stop Bits"),boldFont,Color.Black,49,152,true);
					BaseGlobals.DrawString(cmdGraphics,QUATEVOStrings.STR("Data Bits"),boldFont,Color.Black,48,184,true);
				}
			}

			// Copies only the clip rectangle from the bitmap to the screen, at the same position.
			e.Graphics.DrawImage(_bitmap,e.ClipRectangle.X,e.ClipRectangle.Y,e.ClipRectangle,GraphicsUnit.Pixel);
			cmdGraphics.Dispose();
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			Graphics cmdGraphics;
			// The bitmap is created once at the form's size at that moment; later resizes do not
			// replace it.
			if (_bitmap == null)
				_bitmap = new System.Drawing.Bitmap(this.Width, this.Height);
			cmdGraphics = Graphics.FromImage(_bitmap);
			PaintEventArgs paintArgs = new PaintEventArgs(cmdGraphics,e.ClipRectangle);
			base.OnPaintBackground(paintArgs);

			cmdGraphics.Dispose();
		}

		private void PortTabPaint(object sender,System.Windows.Forms.PaintEventArgs e)
		{
			Font boldFont = new Font("Tahoma",8,FontStyle.Bold);
			// Port-tab labels line up with the Modem controls placed on this tab (control at 10,
			// label at 13); the line-setting labels are skipped for Network.
			BaseGlobals.DrawString(e.Graphics,QUATEVOStrings.STR("Timeout (ms)"),boldFont,Color.Black,22,13,true);
			BaseGlobals.DrawString(e.Graphics,QUATEVOStrings.STR("Buffer (bytes)"),boldFont,Color.Black,20,45,true);
			if (_portType != WxCommunication.CommType.Network)
			{
				BaseGlobals.DrawString(e.Graphics,QUATEVOStrings.STR("Flow Control"),boldFont,Color.Black,30,78,true);
				BaseGlobals.DrawString(e.Graphics,QUATEVOStrings.STR("Parity"),boldFont,Color.Black,65,110,true);
				BaseGlobals.DrawString(e.Graphics,QUATEVOStrings.STR("Stop Bits"),boldFont,Color.Black,49,142,true);
				BaseGlobals.DrawString(e.Graphics,QUATEVOStrings.STR("Data Bits"),boldFont,Color.Black,48,174,true);
			}
		}

		private void ModemTabPaint(object sender,System.Windows.Forms.PaintEventArgs e)
		{
			Font boldFont = new Font("Tahoma",8,FontStyle.Bold);
			// Labels sit above the init text box (25) and the command list (67); the speaker label
			// sits level with its combo at x 70.
			BaseGlobals.DrawString(e.Graphics,QUATEVOStrings.STR("Initialization String"),boldFont,Color.Black,15,10,true);
			BaseGlobals.DrawString(e.Graphics,QUATEVOStrings.STR("Include Commands"),boldFont,Color.Black,15,52,true);
			BaseGlobals.DrawString(e.Graphics,QUATEVOStrings.STR("Speaker"),boldFont,Color.Black,15,114,true);
		}
		#endregion

		protected override void OnClosing(CancelEventArgs e)
		{
			// An outside close (title bar or Close without _closeMe) is turned into a confirmed
			// Cancel: _cancel is cleared so ButtonsClick checks ChangesMade and can ask before
			// discarding.
			if (_closeMe == false)
			{
				this._cancel = false;
				ButtonsClick(OKUndoCancel.OKUndoCancelResult.Cancel);
			}
			// Closing only goes ahead when _closeMe is true at this point, and the flags are reset
			// for the next time the form is shown; in every other case the close is cancelled,
			// including when the user answers No.
			if (_closeMe == true)
			{
				_cancel = true;
				_closeMe = false;
				base.OnClosing(e);
			}
			else
				e.Cancel = true;
		}

		private void ButtonsClick(OKUndoCancel.OKUndoCancelResult result)
		{
			// Saves the current kind's values before closing with an OK result; the registry is
			// written even if nothing changed.
			if (result == OKUndoCancel.OKUndoCancelResult.OK)
			{
				this.SaveSettingsToRegistry();
				this.DialogResult = DialogResult.OK;
				this._closeMe = true;
				this.Close();
			}
			else if (result == OKUndoCancel.OKUndoCancelResult.Undo)
			{
				// Undo reloads every kind from storage but does not update the snapshot, so
				// ChangesMade keeps comparing against the values taken at construction.
				this.RetrieveSettingsFromRegistry();
			}
			else if (result == OKUndoCancel.OKUndoCancelResult.Cancel)
			{
				// The prompt only appears when _cancel was cleared first, which OnClosing does; a
				// direct Cancel press with _cancel still true discards edits without asking.
				// Answering No returns here and leaves the form open.
				if (_cancel == false)
				{
					_cancel = true;
					if (ChangesMade == true)
					{  
						MessageDlg msg = new MessageDlg(QUATEVOStrings.STR("Close without saving changes?"), MessageDlg.Buttons.YesNo, true, this.ActualBounds);
						msg.Text = QUATEVOStrings.STR("Close?");
						msg.Icon = this.IconCE;
						msg.ShowDialog();
						if (msg.Result == false)
							return;
					}
				}
				// Reloading before closing makes the controls match storage again, so a later read
				// of the accessors does not see abandoned edits.
				RetrieveSettingsFromRegistry();
				this._cancel = true;
				this._closeMe = true;
				this.Close();
			}
		}
    
		private void RetrieveSettingsFromRegistry()
		{
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			string delay = "1000";
			string BufSz = "02048";

			CommType portType = CommType.Serial;
			
			// Visits Serial, Modem and Network in turn so every control set is filled whatever the
			// current kind; the Network case returns, which ends the last pass.
			for(int i=0;i<3;i++)
			{

				switch (i)
				{
					case 0:
						portType = CommType.Serial;
						break;
					case 1:
						portType = CommType.Modem;
						break;
					case 2:
						portType = CommType.Network;
						break;
				}



			  
				switch (portType)
				{
					case WxCommunication.CommType.Serial:
						delay = reg.GetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Serial", "AddedDelay");
						BufSz = reg.GetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Serial", "BufferSize");

						// An empty stored value means "not saved yet", so the defaults of 1000 ms
						// and "02048" bytes are used.
						if (delay == "")
							delay = "1000";
						if (BufSz == "")
							BufSz = "02048";

						_delayTextBoxComm.InputString = delay;
						_bufSzTextBoxComm.InputString = BufSz;

						//flow control
						string dataRet = "";
						// The setters below fill the tab of this form's own type, so its own line settings are read.
						string lineKey = @"Software\OBDELIN\SSMAdvance\COMM\" + (_portType == CommType.Modem ? "Modem" : "Serial");
						// Each line setting is first reset to its default and then overridden, so
						// a missing or unrecognised stored value (for example "Xon") resets the
						// combo instead of keeping an earlier choice.
						FlowControl = SerialComm.Handshake.None; //set to none then change it if not the case
						dataRet = "";
						// Reads from the key of the form's own kind, and the setters write to that
						// kind's combos; when the kind is Network the setters do nothing, so these
						// reads have no effect.
						dataRet = reg.GetString(RegRoot, lineKey, "FlowControl");
						if (dataRet != "")
						{
							if (dataRet == "None")
							{
								//do nothing, default
							}
							else if (dataRet == "Hardware")
							{
								FlowControl = SerialComm.Handshake.RequestToSend;						
							}
						}
						//parity
						PortParity = SerialComm.Parity.None;
						dataRet = "";
						dataRet = reg.GetString(RegRoot, lineKey, "Parity");
						if (dataRet != "")
						{
							if (dataRet == "None")
							{
								//do nothing, default
							}
							else if (dataRet == "Even")
							{
								PortParity = SerialComm.Parity.Even;						
							}
							else if (dataRet == "Odd")
							{
								PortParity = SerialComm.Parity.Odd;						
							}
							else if (dataRet == "Mark")
							{
								PortParity = SerialComm.Parity.Mark;						
							}
							else if (dataRet == "Space")
							{
								PortParity = SerialComm.Parity.Space;						
							}
						}
						//stop bits
						PortStopBits = SerialComm.StopBits.One;
						dataRet = "";
						dataRet = reg.GetString(RegRoot, lineKey, "StopBits");
						if (dataRet != "")
						{
							if (dataRet == "1")
							{
								//do nothing, default
							}
							else if (dataRet == "1.5")
							{
								PortStopBits = SerialComm.StopBits.OnePointFive;						
							}
							else if (dataRet == "2")
							{
								PortStopBits = SerialComm.StopBits.Two;						
							}
						}
						//data bits
						DataBits = 8;
						dataRet = "";
						dataRet = reg.GetString(RegRoot, lineKey, "DataBits");
						if (dataRet != "")
						{
							if (dataRet == "8")
							{
								DataBits = 8;
							}
							else if (dataRet == "7")
							{
								DataBits = 7;						
							}
							else if (dataRet == "6")
							{
								DataBits = 6;						
							}
							else if (dataRet == "5")
							{
								DataBits = 5;						
							}
						}
						break;
					case WxCommunication.CommType.Modem:
						delay = reg.GetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Modem", "AddedDelay");
						BufSz = reg.GetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Modem", "BufferSize");
						// Only the exact value "Manual" ticks the box; any other stored value
						// leaves the check box as it already is.
						string ManDial = reg.GetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Modem", "DialMode");

						if (delay == "")
							delay = "1000";
						if (BufSz == "")
							BufSz = "02048";
						if (ManDial == "Manual")
							_manualDialCheck.Checked = true;

						_delayTextBoxModem.InputString = delay;
						_bufSzTextBoxModem.InputString = BufSz;
						
						//init string
						_initStringText.Text = reg.GetString(RegRoot , @"Software\OBDELIN\SSMAdvance\COMM\Modem", "InitString");
						//speaker combo
						_speakerCombo.SelectedIndex = GetRegInt(reg.GetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Modem", "Speaker" ),0);
						break;
					case WxCommunication.CommType.Network:
						delay = reg.GetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Network", "AddedDelay");
						BufSz = reg.GetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Network", "BufferSize");

						if (delay == "")
							delay = "1000";
						if (BufSz == "")
							BufSz = "02048";

						_delayTextBoxNetwork.InputString = delay;
						_bufSzTextBoxNetwork.InputString = BufSz;
						return;
				}
			}
		}

		private int GetRegInt(string regStr, int defVal)
		{
			// Any parse failure, whether empty, null, non-numeric or out of range, returns defVal,
			// so "3" gives 3 and "" gives the default.
			int retVal = 0;

			try
			{
				retVal = Int32.Parse(regStr);
			}
			catch
			{
				retVal = defVal;
			}
			return retVal;
		}
    
		private void SaveSettingsToRegistry()
		{
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			// Writes only the current kind's key; values are stored as the control texts, so a
			// stop-bit choice is saved as "1.5", not as an enum number.
			switch (_portType)
			{
				case WxCommunication.CommType.Serial:
					reg.SetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Serial", "AddedDelay", _delayTextBoxComm.FieldStrings[0]);
					reg.SetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Serial", "BufferSize", _bufSzTextBoxComm.FieldStrings[0]);
					reg.SetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Serial", "FlowControl", this._flowComboComm.Text);
					reg.SetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Serial", "Parity", this._parityComboComm.Text);
					reg.SetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Serial", "StopBits", this._stopBitsComboComm.Text);
					reg.SetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Serial", "DataBits", this._dataBitsComboComm.Text);
					break;
				case WxCommunication.CommType.Modem:
					reg.SetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Modem", "AddedDelay", _delayTextBoxModem.FieldStrings[0]);
					reg.SetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Modem", "BufferSize", _bufSzTextBoxModem.FieldStrings[0]);
					reg.SetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Modem", "FlowControl", this._flowComboModem.Text);
					reg.SetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Modem", "Parity", this._parityComboModem.Text);
					reg.SetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Modem", "StopBits", this._stopBitsComboModem.Text);
					reg.SetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Modem", "DataBits", this._dataBitsComboModem.Text);
					// Dial mode is stored as "Manual" or "Auto"; the loader only acts on "Manual".
					string manualOrNot = "Manual";
					if (!_manualDialCheck.Checked)
						manualOrNot = "Auto";
					reg.SetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Modem", "DialMode", manualOrNot);
					reg.SetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Modem", "InitString", _initStringText.Text);
					// The speaker is stored as its index, for example "3" for High, which
					// GetRegInt reads back on load.
					reg.SetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Modem", "Speaker", _speakerCombo.SelectedIndex.ToString());
					break;
				case WxCommunication.CommType.Network:
					reg.SetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Network", "AddedDelay", _delayTextBoxNetwork.FieldStrings[0]);
					reg.SetString(RegRoot, @"Software\OBDELIN\SSMAdvance\COMM\Network", "BufferSize", _bufSzTextBoxNetwork.FieldStrings[0]);
					break;
			}
		}

		private void ListedCommands_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Takes the text between the first "(" and the first ")", so "Flow Control Off (&K0)"
			// gives "&K0"; every listed item must contain both brackets.
			string cmd = (string)_listedCommands.Items[_listedCommands.SelectedIndex];
			int startIndex = cmd.IndexOf("(");
			int endIndex = cmd.IndexOf(")");
			cmd = cmd.Substring(startIndex + 1, endIndex - (startIndex + 1));
			if (_initStringText.Text == "")
				_initStringText.Text = "AT " + cmd;
			else
			{
				string searchStr = "";
				// Builds the key for a command of the same family: "&" commands match on their
				// first two characters (" &K"), "S48" on " S48", Tone and Pulse look for each
				// other so one replaces the other, and the rest match on their first letter (" E"
				// for E0/E1).
				if (cmd.StartsWith("&"))
					searchStr = " " + cmd.Substring(0, 2);
				else if (cmd.StartsWith("S48"))
					searchStr = " " + "S48";
				else if (cmd.Equals("T"))
					searchStr = " P";
				else if (cmd.Equals("P"))
					searchStr = " T";
				else
					searchStr = " " + cmd.Substring(0, 1);
 
				cmd = " " + cmd;
				
				// If the key is found, the slice of the command's length starting there is swapped
				// for the new command: "AT E0" plus "E1" becomes "AT E1", and "AT P" plus "T"
				// becomes "AT T". Replace swaps every copy of that slice. Otherwise a space and
				// the space-prefixed command are appended.
				if (_initStringText.Text.IndexOf(searchStr) > -1)
					_initStringText.Text = _initStringText.Text.Replace(_initStringText.Text.Substring(_initStringText.Text.IndexOf(searchStr), cmd.Length), cmd);
				else
					_initStringText.Text = _initStringText.Text + " " + cmd;
			}
		}
    
		private void TabControlMouseDown(object sender, MouseEventArgs e)
		{
			// Forwards mouse presses on the tab pages to the form's own mouse handling, so clicks
			// there behave like clicks on the form.
			OnMouseDown(e);
		}

		public void InitializePrevVals()
		{
			// Public so a caller can take a new baseline after applying the values; any kind
			// works, since unhandled kinds give fixed defaults.
			_prevTimeout = this.AddedDelay;
			_prevBufSz = this.RxBufferSize;
			_prevParity = this.PortParity;
			_prevFlow = this.FlowControl;
			_prevStopBits = this.PortStopBits;
			_prevDataBits = this.DataBits;
		}
	}
}
