/*
 * Shows a dialog of six combo boxes for choosing a serial port and its line settings. The
 * constructor fills each box, then applies the caller's strings through the matching properties,
 * so each setter finds its item list already filled. A value not in the list falls back to the
 * first item. The string properties read the chosen text back, and OnPaint draws the row labels
 * beside the boxes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using QUATEVOLanguage;

namespace QUATEVOJobs
{
	public class SettingsPopup : BaseDlgBox
	{
		private ComboBox _portCombo;
		private ComboBox _speedCombo;
		private ComboBox _flowCombo;
		private ComboBox _parityCombo;
		private ComboBox _stopBitsCombo;
		private ComboBox _dataBitsCombo;

		public SettingsPopup(string comport,
			string speed, string flow, string parity,
			string dataBits, string stopBits)
		{
			// Scaled once and shared by all six boxes; the labels drawn in OnPaint use their own
			// unscaled font.
			Font DlgFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), true, true);

			Title = QUATEVOStrings.STR(" Serial Settings");
			DragAbility = DragState.Off;
			ShowTitleBar = true;

			_portCombo = new ComboBox();
			_portCombo.Bounds = BaseGlobals.MultiAdjust(new Rectangle(89, 32, 88, 20), true, true, false);
			_portCombo.Font = DlgFont;
			// Fills the port list before the default selection below; with no ports found the box
			// stays empty and unselected.
			RetrieveCOMPortsFromRegistry();
			// Select the first port by default
			if (_portCombo.Items.Count > 0)
				_portCombo.SelectedIndex = 0;

			_speedCombo = new ComboBox();
			_speedCombo.Bounds = BaseGlobals.MultiAdjust(new Rectangle(89, 58, 88, 20), true, true, false);
			// Speed, flow and parity items pass through QUATEVOStrings.STR, so their setters must be
			// given the translated text. Stop and data bits are not translated.
			_speedCombo.Items.Add(QUATEVOStrings.STR("9600 bps"));
			_speedCombo.Items.Add(QUATEVOStrings.STR("19200 bps"));
			_speedCombo.Items.Add(QUATEVOStrings.STR("38400 bps"));
			_speedCombo.Items.Add(QUATEVOStrings.STR("57600 bps"));
			_speedCombo.Items.Add(QUATEVOStrings.STR("115200 bps"));

			_speedCombo.Font = DlgFont;
			// DropDownList limits speed to the listed entries, unlike the port box, which stays
			// editable.
			_speedCombo.DropDownStyle = ComboBoxStyle.DropDownList;

			_flowCombo = new ComboBox();
			_flowCombo.Bounds = BaseGlobals.MultiAdjust(new Rectangle(89, 84, 88, 20), true, true, false);
			_flowCombo.Items.Add(QUATEVOStrings.STR("None"));
			_flowCombo.Items.Add(QUATEVOStrings.STR("Hardware"));
			_flowCombo.Font = DlgFont;
			_flowCombo.DropDownStyle = ComboBoxStyle.DropDownList;

			_parityCombo = new ComboBox();
			_parityCombo.Bounds = BaseGlobals.MultiAdjust(new Rectangle(89, 110, 88, 20), true, true, false);
			_parityCombo.Items.Add(QUATEVOStrings.STR("None"));
			_parityCombo.Items.Add(QUATEVOStrings.STR("Even"));
			_parityCombo.Items.Add(QUATEVOStrings.STR("Odd"));
			_parityCombo.Items.Add(QUATEVOStrings.STR("Mark"));
			_parityCombo.Items.Add(QUATEVOStrings.STR("Space"));

			_parityCombo.Font = DlgFont;
			_parityCombo.DropDownStyle = ComboBoxStyle.DropDownList;

			_stopBitsCombo = new ComboBox();
			_stopBitsCombo.Bounds = BaseGlobals.MultiAdjust(new Rectangle(89, 136, 88, 20), true, true, false);
			// Stored as plain strings, so StopBitsStr must be given "1", "1.5" or "2" exactly.
			_stopBitsCombo.Items.Add("1");
			_stopBitsCombo.Items.Add("1.5");
			_stopBitsCombo.Items.Add("2");
			_stopBitsCombo.Font = DlgFont;
			_stopBitsCombo.DropDownStyle = ComboBoxStyle.DropDownList;

			_dataBitsCombo = new ComboBox();
			_dataBitsCombo.Bounds = BaseGlobals.MultiAdjust(new Rectangle(89, 162, 88, 20), true, true, false);
			_dataBitsCombo.Items.Add("8");
			_dataBitsCombo.Items.Add("7");
			_dataBitsCombo.Items.Add("6");
			_dataBitsCombo.Items.Add("5");
			_dataBitsCombo.Font = DlgFont;
			_dataBitsCombo.DropDownStyle = ComboBoxStyle.DropDownList;

			Controls.Add(_portCombo);
			Controls.Add(_speedCombo);
			Controls.Add(_flowCombo);
			Controls.Add(_parityCombo);
			Controls.Add(_stopBitsCombo);
			Controls.Add(_dataBitsCombo);

			// Applied only after every list is filled, since each setter looks its value up in
			// that list.
			COMPortStr = comport;
			SpeedStr = speed;
			ParityStr = parity;
			FlowStr = flow;
			DataBitsStr = dataBits;
			StopBitsStr = stopBits;

			Width = 190;
			Height= 206;
		}

		public string COMPortStr
		{
			get{
				// The port box takes typed names too (a port the system does not list, such as
				// COM1 mapped to a pseudo-terminal), so its text is read; it is empty when no
				// port exists.
				return _portCombo.Text;
			}
			set{
				// If the name is not listed, the first port is chosen; with no ports at all, index
				// 0 fails the count check and nothing is selected.
				int index = _portCombo.Items.IndexOf(value);
				if(index < 0)
					index = 0;
				if(index < _portCombo.Items.Count)
					_portCombo.SelectedIndex = index;
			}
		}
		public string SpeedStr
		{
			get{
				// Returns the displayed text of the selected item, the same form the setter
				// accepts.
				return _speedCombo.GetItemText(_speedCombo.SelectedItem);
			}
			set{
				// Exact, case-sensitive match on the translated item text; for example "4800 bps"
				// is not listed and selects 9600 bps.
				int index = _speedCombo.Items.IndexOf(value);
				if(index < 0)
					index = 0;
				_speedCombo.SelectedIndex = index;
			}
		}
		public string FlowStr
		{
			get{
				return _flowCombo.GetItemText(_flowCombo.SelectedItem);
			}
			set{
				int index = _flowCombo.Items.IndexOf(value);
				if(index < 0)
					index = 0;
				_flowCombo.SelectedIndex = index;
			}
		}
		public string ParityStr
		{
			get{
				return _parityCombo.GetItemText(_parityCombo.SelectedItem);
			}
			set{
				int index = _parityCombo.Items.IndexOf(value);
				if(index < 0)
					index = 0;
				_parityCombo.SelectedIndex = index;
			}
		}
		public string DataBitsStr
		{
			get{
				return _dataBitsCombo.GetItemText(_dataBitsCombo.SelectedItem);
			}
			set{
				int index = _dataBitsCombo.Items.IndexOf(value);
				if(index < 0)
					index = 0;
				_dataBitsCombo.SelectedIndex = index;
			}
		}
		public string StopBitsStr
		{
			get{
				return _stopBitsCombo.GetItemText(_stopBitsCombo.SelectedItem);
			}
			set{
				int index = _stopBitsCombo.Items.IndexOf(value);
				if(index < 0)
					index = 0;
				_stopBitsCombo.SelectedIndex = index;
			}
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			// Labels go into the inherited off-screen bitmap before base.OnPaint runs, each a few
			// pixels below the top of its box row.
			Graphics offScr = Graphics.FromImage(_bitmap);
            Font fDlgFont = new Font("Tahoma", 8, FontStyle.Bold);
            Color textColor = Color.Black;

			BaseGlobals.DrawString(offScr, QUATEVOStrings.STR("Port"), fDlgFont, textColor, 58, 35, false);
			BaseGlobals.DrawString(offScr, QUATEVOStrings.STR("Speed"), fDlgFont, textColor, 47, 61, false);
			BaseGlobals.DrawString(offScr, QUATEVOStrings.STR("Flow Control"), fDlgFont, textColor, 13, 87, false);
			BaseGlobals.DrawString(offScr, QUATEVOStrings.STR("Parity"), fDlgFont, textColor, 48, 113, false);
			BaseGlobals.DrawString(offScr, QUATEVOStrings.STR("Stop Bits"), fDlgFont, textColor, 32, 139, false);
			BaseGlobals.DrawString(offScr, QUATEVOStrings.STR("Data Bits"), fDlgFont, textColor, 31, 167, false);
			base.OnPaint(e);
			offScr.Dispose();
		}


		/// <summary>
		/// Orders port names shorter first, then by string comparison within one length, so COM2
		/// comes before COM10. Example: COM10, COM3, COM1 arrive; COM10 is added, COM3 is shorter
		/// and goes in front, COM1 ties on length, compares lower than COM3 and goes to the front,
		/// giving COM1, COM3, COM10.
		/// </summary>
		private void RetrieveCOMPortsFromRegistry()
		{
			_portCombo.Items.Clear();
			String[] ports = System.IO.Ports.SerialPort.GetPortNames();
			for (int i=0; i<ports.Length; i++)
			{
				Boolean inserted = false;
				for (int j=0; j<_portCombo.Items.Count; j++)
				{
					// Equal length: insert before the first item that compares greater; an equal
					// name passes on, so duplicates end up next to each other.
					if (ports[i].Length == ((String)_portCombo.Items[j]).Length)
					{
						if (ports[i].CompareTo(_portCombo.Items[j]) < 0)
						{
							_portCombo.Items.Insert(j, ports[i]);
							inserted = true;
							break;
						}
					}
					else if (ports[i].Length < ((String)_portCombo.Items[j]).Length)
					{
						_portCombo.Items.Insert(j, ports[i]);
						inserted = true;
						break;
					}
				}
				// No longer or greater item was found, so the name belongs at the end.
				if (!inserted)
				{
					_portCombo.Items.Add(ports[i]);
				}
			}
		}
	}
}
