/*
 * Dialog for choosing a link type and its settings. The type combo switches between serial
 * controls (port list and speed) and network controls (IP address and port), which sit in the same
 * places, while the timeout box is shown for both. Labels are not child controls: OnPaint draws
 * into the inherited _bitmap only the labels that match the current type. The port list comes from
 * SerialPort.GetPortNames, is sorted with shorter names first, and is reloaded whenever the port
 * combo gets focus. Values come in through the constructor and are read back through the
 * properties.
 */
using System;
using System.IO.Ports;
using System.Drawing;
using System.Windows.Forms;


using LorvoRa;
using QUATEVOLanguage;

namespace QUATEVOJobs
{
	public class SettingsPopupRC : BaseDlgBox
	{
        private CALDAVIOBaseComboBox _portCombo;
        private ComboBox _speedCombo;
        private ComboBox _typeCombo;

        private CALDAVIOBaseTextBox _ipAddrBox;
        private IncDecBox _portBox;

        private IncDecBox _timeoutBox;
        private CALDAVIOBaseLabel _typeLbl;
        private CALDAVIOBaseLabel _portLbl;
        private CALDAVIOBaseLabel _speedLbl;

        private CALDAVIOBaseLabel _ipAddrLbl;
        private CALDAVIOBaseLabel _ipPortLbl;

        private CALDAVIOBaseLabel _timeoutLbl;

      public SettingsPopupRC(string type, string comport, string speed, string ip_address, int port, int timeout)
		{
            // Scaled font for the input controls; the labels below use an unscaled font.
            Font tf = BaseGlobals.MultiAdjust( new Font("Tahoma", 8, FontStyle.Bold), true, false );

            Title = QUATEVOStrings.STR("Serial Settings");
            ShowTitleBar = true;


            // Item order matters: index 0 is read as serial everywhere else in this class.
            _typeCombo = new ComboBox();
            _typeCombo.Bounds = BaseGlobals.MultiAdjust( new Rectangle(89,32,88,20), true, true, false );
            _typeCombo.Items.Add(QUATEVOStrings.STR("Serial"));
            _typeCombo.Items.Add(QUATEVOStrings.STR("Network"));
            _typeCombo.SelectedIndexChanged += new EventHandler(TypeComboSelectedIndexChanged);
            _typeCombo.Font = tf;
            _typeCombo.DropDownStyle = ComboBoxStyle.DropDownList;

            _portCombo = new CALDAVIOBaseComboBox();
            _portCombo.Location = BaseGlobals.MultiAdjust( new Point(89,58), true, true, false );
            _portCombo.Width = BaseGlobals.MultiAdjust( 88, true, true );
            _portCombo.Font = tf;
            _portCombo.ComboBoxFocused += new CALDAVIOBaseComboBox.CALDAVIOBaseComboEvent(PortComboFocused);


            // Fills the list before COMPortStr is applied at the end of the constructor, so that
            // setter can find the requested port.
            RetrieveCOMPortsFromRegistry();
            _portCombo.SelectedIndex = 0;

            _speedCombo = new ComboBox();
            _speedCombo.Bounds = BaseGlobals.MultiAdjust( new Rectangle(89,84,88,20), true, true, false );
            _speedCombo.Items.Add(QUATEVOStrings.STR("9600 bps"));
            _speedCombo.Items.Add(QUATEVOStrings.STR("19200 bps"));
            _speedCombo.Items.Add(QUATEVOStrings.STR("38400 bps"));
            _speedCombo.Items.Add(QUATEVOStrings.STR("57600 bps"));
            _speedCombo.Items.Add(QUATEVOStrings.STR("115200 bps"));
            _speedCombo.Font = tf;
            _speedCombo.DropDownStyle = ComboBoxStyle.DropDownList;


            _ipAddrBox = new CALDAVIOBaseTextBox();
            _ipAddrBox.ReadOnly = false;
            _ipAddrBox.Bounds = BaseGlobals.MultiAdjust( 89, 58, 88, 22, true, true, false );
            _ipAddrBox.Text = ip_address;
            _ipAddrBox.Font = tf;
            _ipAddrBox.Visible = false;
            _ipAddrBox.DisplaySIP = true;

            _portBox = new IncDecBox("65535");
            _portBox.Font = tf;
            _portBox.ReadOnly = false;
            // Only a starting value; IPPort near the end of the constructor replaces it with the
            // passed port.
            _portBox.InputString = "10001";
            _portBox.Location = BaseGlobals.MultiAdjust( new Point(89,84), true, true, false );
            _portBox.Visible = false;
            _portBox.DisplaySIP = true;
            _portBox.WrapFields = new bool[] { true };
            
            _timeoutBox = new IncDecBox("0000");
            _timeoutBox.Font = tf;

			// Field 0 of the timeout box is given a range of 0 to 9999.
			_timeoutBox.FieldMinValues = new double[] { 0 };
			_timeoutBox.FieldMaxValues = new double[] { 9999 };
            _timeoutBox.Location = BaseGlobals.MultiAdjust( new Point(89,110), true, true, false );
            _timeoutBox.WrapFields = new bool[] { true };


			Controls.Add( _typeCombo );
			Controls.Add( _portCombo );
            Controls.Add( _speedCombo );
            Controls.Add(_ipAddrBox);
            Controls.Add(_portBox);
            Controls.Add( _timeoutBox );

            Font lf = new Font("Tahoma", 8, FontStyle.Bold);

            _typeLbl = new CALDAVIOBaseLabel(new Rectangle(6,36,82,14), false);
            _typeLbl.TextFont = lf;
            _typeLbl.TextColor = Color.Black;
            _typeLbl.Text = QUATEVOStrings.STR("Type");
            _typeLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Right;
            _typeLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.TypeObject;
            this.AddLabel( _typeLbl );

			_portLbl = new CALDAVIOBaseLabel(new Rectangle(6,62,82,14), false);
            _portLbl.TextFont = lf;
            _portLbl.TextColor = Color.Black;
			_portLbl.Text = QUATEVOStrings.STR("Port");
			_portLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Right;
            _portLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.TypeObject;
			this.AddLabel( _portLbl );

			_speedLbl = new CALDAVIOBaseLabel(new Rectangle(6,88,82,14), false);
            _speedLbl.TextFont = lf;
            _speedLbl.TextColor = Color.Black;
			_speedLbl.Text = QUATEVOStrings.STR("Speed");
			_speedLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Right;
            _speedLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.TypeObject;
			this.AddLabel( _speedLbl );

            // Occupies the same place as the serial port label; OnPaint draws only one of the two
            // sets.
            _ipAddrLbl = new CALDAVIOBaseLabel(new Rectangle(6,62,82,14), false);
            _ipAddrLbl.TextFont = lf;
            _ipAddrLbl.TextColor = Color.Black;
            _ipAddrLbl.Text = QUATEVOStrings.STR("IP Address");
            _ipAddrLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Right;
            _ipAddrLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.FieldZero;
            this.AddLabel(_ipAddrLbl);

            _ipPortLbl = new CALDAVIOBaseLabel(new Rectangle(6,87,82,14), false);
            _ipPortLbl.TextFont = lf;
            _ipPortLbl.TextColor = Color.Black;
            _ipPortLbl.Text = QUATEVOStrings.STR("Port");
            _ipPortLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Right;
            _ipPortLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.Field1;
            this.AddLabel(_ipPortLbl);

            _timeoutLbl = new CALDAVIOBaseLabel(new Rectangle(6,113,82,14), false);
            _timeoutLbl.TextFont = lf;
            _timeoutLbl.TextColor = Color.Black;
			_timeoutLbl.Text = QUATEVOStrings.STR("Timeout");
			_timeoutLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Right;
            _timeoutLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.Field1;
            this.AddLabel( _timeoutLbl );


            // Any type other than exactly "Serial" selects network. Setting the index raises
            // TypeComboSelectedIndexChanged, which shows the matching controls.
            if (type == "Serial")
            {
                _typeCombo.SelectedIndex = 0;
            }
            else
            {
                _typeCombo.SelectedIndex = 1;
            }


			// Port or speed strings not found in the lists fall back to the first item.
			COMPortStr = comport;
			SpeedStr = speed;
            IPAddress = ip_address;
            IPPort = port;
			Timeout = timeout;

            Width = BaseGlobals.MultiAdjust( 190, true, true );
            Height = BaseGlobals.MultiAdjust( 150, true, true );
		}

		public string COMPortStr
		{
			get { return _portCombo.Text; }
			set
			{
				// IndexOf needs an exact match with an item's text; anything else selects the
				// first port.
				int index = _portCombo.Items.IndexOf( value );
				if ( index < 0 )
					index = 0;

				_portCombo.SelectedIndex = index;
			}
		}

		public string SpeedStr
		{
			get { return _speedCombo.GetItemText(_speedCombo.SelectedItem); }
			set
			{
				// Matching is against the translated item texts. The caller must pass the display
				// string, e.g. QUATEVOStrings.STR("9600 bps"), not a bare number.
				int index = _speedCombo.Items.IndexOf( value );
				if ( index < 0 )
					index = 0;

				_speedCombo.SelectedIndex = index;
			}
		}

        public string Type
        {
            // Index 0 reads as "Serial"; any other index, including -1 for no selection, reads as
            // "Network".
            get { return _typeCombo.SelectedIndex == 0 ? "Serial" : "Network"; }
            set
            {
                // Sets the shown text to the translated name; any value but "Serial" means
                // network.
                if (value == "Serial")
                {
                    _typeCombo.Text = QUATEVOStrings.STR("Serial");
                }
                else
                {
                    _typeCombo.Text = QUATEVOStrings.STR("Network");
                }
            }
        }

        public string IPAddress
        {
            get { return _ipAddrBox.Text; }
            set
            {
                _ipAddrBox.Text = value;
            }
        }

        public int IPPort
        {
            // Reads field 0 of the box as a number.
            get { return _portBox.FieldValues[0]; }
            set
            {
                // Right-aligned to five characters with spaces, so 80 becomes "   80".
                string port_str = value.ToString();
                port_str = port_str.PadLeft(5);
                _portBox.InputString = port_str;
            }
        }


		public int Timeout
		{
			get
			{
				return _timeoutBox.FieldValues[0];
			}
			set
			{
				// Padded to four characters, so 250 becomes " 250".
				string val = value.ToString();
				val = val.PadLeft( 4 );
				_timeoutBox.InputString = val;
			}
		}


        protected override void OnPaint(PaintEventArgs e)
        {
            // Labels are drawn into the inherited _bitmap before base.OnPaint, so they are already
            // there when the base class paints.
            Graphics g = Graphics.FromImage(_bitmap);

            _typeLbl.OnDraw(g, false);

            // Uses the same index test as TypeComboSelectedIndexChanged, so the drawn labels match
            // the visible controls.
            if (_typeCombo.SelectedIndex == 0)
            {
                _portLbl.OnDraw(g, false);
                _speedLbl.OnDraw(g, false);
            }
            else
            {
                _ipAddrLbl.OnDraw(g, false);
                _ipPortLbl.OnDraw(g, false);
            }

            _timeoutLbl.OnDraw(g, false);

            base.OnPaint(e);

            g.Dispose();
        }

        private void RetrieveCOMPortsFromRegistry()
        {
            // Rebuilds the list by insertion: a name goes before the first item that is longer, or
            // of equal length and sorting after it. COM10, COM2, COM1 ends as COM1, COM2, COM10;
            // duplicate names are kept.
            string[] strValues = SerialPort.GetPortNames();

                _portCombo.Items.Clear();

                for ( int i = 0; i < strValues.Length; i++ )
                {
                    bool added = false;
                    for (int j = 0; j < _portCombo.Items.Count; j++ )
                    {
                        if (strValues[i].Length == ((string)_portCombo.Items[j]).Length)
                        {
                            if (strValues[i].CompareTo(_portCombo.Items[j]) < 0)
                            {
                                _portCombo.Items.Insert(j, strValues[i]);
                                added = true;
                                break;
                            }
                        }
                        else if (strValues[i].Length < ((string)_portCombo.Items[j]).Length)
                        {
                            _portCombo.Items.Insert(j, strValues[i]);
                            added = true;
                            break;
                        }

                    }

                    if (!added)
                    {
                        _portCombo.Items.Add(strValues[i]);
                    }
                }
        }


        /// <summary>
        /// Swaps which input controls are visible, then repaints so OnPaint draws the matching
        /// labels.
        /// </summary>
        private void TypeComboSelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (_typeCombo.SelectedIndex == 0)
            {
                _portCombo.Visible = true;
                _speedCombo.Visible = true;
                _ipAddrBox.Visible = false;
                _portBox.Visible = false;
            }
            else
            {
                _portCombo.Visible = false;
                _speedCombo.Visible = false;
                _ipAddrBox.Visible = true;
                _portBox.Visible = true;
            }

            this.Refresh();
        }

        /// <summary>
        /// Rebuilds the port list each time the combo gains focus, picking up ports added or
        /// removed since the dialog opened.
        /// </summary>
        private void PortComboFocused(object sender, System.EventArgs e)
        {
            RetrieveCOMPortsFromRegistry();
        }
    }
}
