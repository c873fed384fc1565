/*
 * A dialog whose constructor starts a background thread that scans each port and baud in turn
 * while the dialog stays responsive. The worker never touches controls itself: SetTitle and
 * AddSensor post each change to the UI thread with BeginInvoke. The UI thread sets _stopSearch and
 * joins the worker in StopSearch before ButtonClicked is raised or the dialog closes. The shared
 * flag therefore ends the scan between messages.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using LorvoRa;
using QUATEVOLanguage;
using QUATEVOProtocol;
using WxCommunication;

namespace BrabeRex
{
	/// <summary>
	/// Finds the sensors of a multi-drop line: on each port and baud it sends B2 and the B0
	/// broadcast, asks each sensor that answers for its description and serial number (S0, by
	/// its ID), mutes it (S8) so the next broadcast finds another, and lists them. OK hands back
	/// the one picked: ID, description, device, "type,port,baud" and serial number.
	/// </summary>
	public class AutoDiscoveryDlg : BaseDlgBox
	{
		public delegate void OkCancelEvent(object sender, bool result);
		public event OkCancelEvent ButtonClicked;

		/// <summary>
		/// Base settings forced to multidrop framing below; each port and baud pass starts from
		/// these values.
		/// </summary>
		private WxCommPort.WxCommSettingsStruct _settings;
		private ArrayList _ports;
		private ArrayList _bauds;
		private ListView _sensorList;
		private SSMBaseButton _okButton;
		private SSMBaseButton _cancelButton;
		private Thread _searchThread;
		/// <summary>
		/// Written by the UI thread in StopSearch and read by the worker loops, SetTitle and
		/// AddSensor.
		/// </summary>
		private bool _stopSearch;
		private ArrayList _selectedItem;
		private bool _result;
		private Rectangle _messageBounds;

		public AutoDiscoveryDlg(WxCommPort.WxCommSettingsStruct settings, ComboBox.ObjectCollection ports, ComboBox.ObjectCollection bauds)
		{
			Width = BaseGlobals.MultiAdjust(226, true, true);
			Height = BaseGlobals.MultiAdjust(180, true, true);
			ShowTitleBar = true;
			Title = QUATEVOStrings.STR("Auto Detect");
			DisposeOnClose = false;
			_settings = settings;
			_settings._targetNet = TargetNetwork.Multidrop;
			// Frames end with a carriage return, as the connection popups set them.
			_settings._rxTerminator = 13;
			_settings._rxEscapeChar = 126;
			_settings._txTerminator = 13;

			// Entry 0 of each list is AutoDetect: it stands for all the others.
			_ports = new ArrayList();
			// A network connection has a single address, so only that name is scanned; for
			// example, the port items "AutoDetect", "COM1", "COM2" give COM1 and COM2.
			if (settings._portType == CommType.Network)
				_ports.Add(settings._portName);
			else if (settings._portName == QUATEVOStrings.STR("AutoDetect"))
				for (int i = 1; i < ports.Count; i++) _ports.Add(ports[i].ToString());
			else
				_ports.Add(settings._portName);
			_bauds = new ArrayList();
			if (settings._portType == CommType.Network || settings._portBaud != SerialComm.Baud.bpsAuto)
				_bauds.Add(settings._portBaud);
			else
				for (int i = 1; i < bauds.Count; i++) _bauds.Add((SerialComm.Baud)int.Parse(bauds[i].ToString().Split(' ')[0]));

			Font font = BaseGlobals.MultiAdjust("Tahoma", 8, FontStyle.Bold, true, true);
			_sensorList = new ListView();
			_sensorList.View = View.Details;
			_sensorList.FullRowSelect = true;
			_sensorList.Font = font;
			_sensorList.Bounds = BaseGlobals.MultiAdjust(6, 22, 214, 126, true, true, false);
			foreach (string column in new string[] {"ID", "Description", "Device", "Connection", "Serial #"})
				_sensorList.Columns.Add(QUATEVOStrings.STR(column), BaseGlobals.MultiAdjust(60, true, true), HorizontalAlignment.Left);
			Controls.Add(_sensorList);

			_okButton = AddButton(QUATEVOStrings.STR("OK"), 40, font);
			_cancelButton = AddButton(QUATEVOStrings.STR("Cancel"), 122, font);

			// A background thread does not keep the process alive if the dialog is never closed.
			_searchThread = new Thread(new ThreadStart(SearchThread));
			_searchThread.IsBackground = true;
			_searchThread.Start();
		}

		/// <summary>
		/// The chosen row: [0] ID, [1] description, [2] device, [3] "type,port,baud enum name",
		/// [4] serial number.
		/// </summary>
		public ArrayList SelectedItem
		{
			get { return _selectedItem; }
		}

		public bool Result
		{
			get { return _result; }
		}

		/// <summary>
		/// Where this dialog shows its own messages.
		/// </summary>
		public Rectangle MessageBounds
		{
			set { _messageBounds = value; }
		}

		private SSMBaseButton AddButton(string text, int x, Font font)
		{
			SSMBaseButton button = new SSMBaseButton();
			button.Text = text;
			button.Font = font;
			button.BackColor = Color.LightGray;
			button.Bounds = BaseGlobals.MultiAdjust(x, 154, 64, 18, true, true, false);
			button.Click += new EventHandler(OkCancelBtnClick);
			Controls.Add(button);
			return button;
		}

		private void SearchThread()
		{
			// Shared by every pass, so a sensor seen on an earlier port or baud ends the current
			// pass instead of being listed twice.
			ArrayList found = new ArrayList();
			for (int p = 0; p < _ports.Count && !_stopSearch; p++)
			{
				for (int b = 0; b < _bauds.Count && !_stopSearch; b++)
				{
					WxCommPort.WxCommSettingsStruct settings = _settings;
					settings._portName = (string)_ports[p];
					if (settings._portType != CommType.Network)
						settings._portName = (BaseGlobals.FullFramework ? "//./" : "") + settings._portName + (BaseGlobals.FullFramework ? "" : ":");
					settings._portBaud = (SerialComm.Baud)_bauds[b];
					SetTitle(QUATEVOStrings.STR("Searching") + " " + _ports[p] + " " + ((int)settings._portBaud).ToString() + "...");

					QUATEVODriver.ClosePort();
					// A port that fails to open skips its remaining bauds and moves on to the next
					// port.
					if (QUATEVODriver.OpenPort(settings) != 1)
						break;
					new B2_EnableMultidropIDResponseMsg().Communicate();
					// A muted sensor stays silent, so each broadcast finds a new one until none is left.
					while (!_stopSearch)
					{
						B0_BroadcastRequestMultidropIDMsg idReq = new B0_BroadcastRequestMultidropIDMsg();
						// A failed broadcast, an empty ID or an ID already found ends this pass.
						if (!idReq.Communicate() || idReq.MultidropID == "" || found.Contains(idReq.MultidropID))
							break;
						found.Add(idReq.MultidropID);
						// The S0 and S8 messages that follow are addressed to this ID.
						QUATEVODriver.MultidropID = idReq.MultidropID;
						S0_GetConfigSettingsMsg s0Msg = new S0_GetConfigSettingsMsg();
						bool known = s0Msg.Communicate();
						// The unprefixed port name and the Baud enum name are stored, giving the
						// "type,port,baud" layout of SelectedItem.
						string connection = (settings._portType == CommType.Network ? "Internet" : "Serial") + "," + _ports[p] + "," + settings._portBaud.ToString();
						// The sensor is listed even when S0 fails, with its description and serial
						// number left blank.
						AddSensor(new string[] {idReq.MultidropID, known ? s0Msg.Description : "", "SS200", connection, known ? s0Msg.SerialNumber : ""});
						new S8_MuteMultidropIDResponseMsg().Communicate();
					}
					// Sent again after the pass so sensors muted by S8 answer later broadcasts.
					new B2_EnableMultidropIDResponseMsg().Communicate();
					QUATEVODriver.ClosePort();
				}
			}
			SetTitle(found.Count.ToString() + " " + QUATEVOStrings.STR("sensors found"));
		}

		private void SetTitle(string text)
		{
			// Updates are dropped once stopping has begun or before the window handle exists.
			if (!_stopSearch && IsHandleCreated)
				BeginInvoke(new MethodInvoker(delegate { Title = text; Invalidate(); }));
		}

		private void AddSensor(string[] row)
		{
			if (!_stopSearch && IsHandleCreated)
				BeginInvoke(new MethodInvoker(delegate { _sensorList.Items.Add(new ListViewItem(row)); }));
		}

		private void StopSearch()
		{
			_stopSearch = true;
			// The check stops the worker from joining itself. After Join returns, the worker has
			// left its loops, resent B2 and closed the port.
			if (_searchThread != null && _searchThread != Thread.CurrentThread)
				_searchThread.Join();
		}

		private void OkCancelBtnClick(object sender, EventArgs e)
		{
			if (sender == _okButton)
			{
				// The search keeps running while the user is told to pick a row.
				if (_sensorList.SelectedItems.Count == 0)
				{
					MessageDlg dlg = new MessageDlg(QUATEVOStrings.STR("Select a sensor"), 4, true, _messageBounds);
					dlg.ShowDialog();
					dlg.Dispose();
					return;
				}
				_selectedItem = new ArrayList();
				// The cells come in column order, which produces the index layout documented on
				// SelectedItem.
				foreach (ListViewItem.ListViewSubItem cell in _sensorList.SelectedItems[0].SubItems)
					_selectedItem.Add(cell.Text);
			}
			StopSearch();
			_result = (sender == _okButton);
			if (ButtonClicked != null)
				ButtonClicked(this, _result);
		}

		public override void Close()
		{
			// Calling StopSearch again after a button click does no harm, because Join returns at
			// once on a finished thread.
			StopSearch();
			base.Close();
		}
	}
}
