using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using LorvoRa;
using QUATEVOLanguage;
using QUATEVOProtocol;

namespace QUATEVOJobs
{
	/// <summary>
	/// Side bar of the Verify Channels-Alerts-Zones screen. The left one (windows Hidden, Scale,
	/// Logging) shows a distance scale beside the roadway and logs the visible trackers to an
	/// Advance tracker log, the file the virtual sensor replays. The right one (windows Hidden,
	/// All, then one per enabled channel) shows the channel, alert and zone lamps and counts. A
	/// tap on a row selects it, a long press on a row asks for its properties, and a long press
	/// anywhere else opens the sidebar menu.
	/// </summary>
	public class VerificationSidebar : SideBarCtrl
	{
		public delegate void SidebarEvent(object sender, int windowNum);
		public delegate void RightSidebarEvent(RightSidebarObject obj);

		public event SidebarEvent OpenMenu;
		public event SidebarEvent RightSidebarObjectSelected;
		public event SidebarEvent RightSidebarWindowChanged;
		public event RightSidebarEvent ShowProperties;

		/// <summary>
		/// Activation counts per channel, handed in by the form on every tick.
		/// </summary>
		public int[] _channelCount = new int[8];

		// Rows are 14 units tall on a 16-unit pitch, in the sidebar's unscaled units.
		private const int ROW_TOP = 4;
		private const int ROW_PITCH = 16;
		private const int ROW_HEIGHT = 14;

		private class Row
		{
			public RightSidebarObject Object;
			public int Channel, Alert, Zone, Indent, Count = -1;
			public string Label;
			public bool Enabled = true;
			public Color Lamp;
		}

		private Channel[] _channels;
		private RightSidebarState[] _states;
		private int[,] _windowObjects;
		private byte _channelsSignaled, _alertsSignaled, _zonesSignaled, _wrongWay;
		private Point _downPoint;
		private StreamWriter _log, _countLog;
		private int[] _loggedCounts;
		private int _linesLogged;
		private string _logName = "";
		private Font _font = new Font("Tahoma", 7, FontStyle.Bold);

		public VerificationSidebar(ref Channel[] channels, int numWindows, string[] titlesArr)
			: base(numWindows, titlesArr)
		{
			_channels = channels;
			_states = new RightSidebarState[8];
			_windowObjects = new int[10, 3];
			for (int i = 0; i < 10; i++)
				_windowObjects[i, 0] = _windowObjects[i, 1] = _windowObjects[i, 2] = -1;
			SideBarWindowChanged += new SideBarEvent(SelectorWindowChanged);
			OpenSidebarMenu += new SideBarEvent(LongPress);
		}

		protected override void Dispose(bool disposing)
		{
			LoggingOn = false;
			base.Dispose(disposing);
		}

		#region Properties
		private int Window
		{
			get { return Math.Max(0, Math.Min(_currentWindow, 9)); }
		}

		public int ChannelSelected
		{
			get { return _windowObjects[Window, 0]; }
		}

		public int AlertSelected
		{
			get { return _windowObjects[Window, 1]; }
		}

		public int ZoneSelected
		{
			get { return _windowObjects[Window, 2]; }
		}

		public RightSidebarState[] RightSidebarStates
		{
			get { return _states; }
			set { _states = value; }
		}

		/// <summary>
		/// Per window, the (channel, alert, zone) picked in it.
		/// </summary>
		public int[,] WindowObjectsSelected
		{
			get { return _windowObjects; }
			set { _windowObjects = value; }
		}

		public byte ChannelsSignaled
		{
			get { return _channelsSignaled; }
			set { if (_channelsSignaled != value) { _channelsSignaled = value; RedrawLamps(); } }
		}

		/// <summary>
		/// Alert lamps (bit 0 is alert 1) of the channel the form polls.
		/// </summary>
		public byte AlertsSignaled
		{
			get { return _alertsSignaled; }
			set { if (_alertsSignaled != value) { _alertsSignaled = value; RedrawLamps(); } }
		}

		/// <summary>
		/// Zone lamps (bit 0 is zone 1) of the alert the form polls.
		/// </summary>
		public byte ZonesSignaled
		{
			get { return _zonesSignaled; }
			set { if (_zonesSignaled != value) { _zonesSignaled = value; RedrawLamps(); } }
		}

		public byte WrongWayStatus
		{
			get { return _wrongWay; }
			set { if (_wrongWay != value) { _wrongWay = value; RedrawLamps(); } }
		}

		/// <summary>
		/// Turning logging on starts a new tracker log (and a counts file beside it) in the
		/// current directory; turning it off closes them.
		/// </summary>
		public bool LoggingOn
		{
			get { return _log != null; }
			set
			{
				if (value == (_log != null))
					return;
				if (value)
					StartLog();
				else
					StopLog();
				Invalidate();
			}
		}
		#endregion

		#region Windows
		/// <summary>
		/// Shows the window, sizes the bar for it (a window outside 1..NumWindows-1 is Hidden) and
		/// raises RightSidebarWindowChanged. Hidden keeps the selection of the window left.
		/// </summary>
		public void ChangeWindow(int window)
		{
			int last = _currentWindow;
			_currentWindow = window;
			DrawSideBar();
			if (_currentWindow == 0 && last > 0 && last < 10)
				for (int i = 0; i < 3; i++)
					_windowObjects[0, i] = _windowObjects[last, i];
			int channel = GetCurrentWindowChannel();
			if (channel >= 0 && _windowObjects[_currentWindow, 0] != channel)
			{
				_windowObjects[_currentWindow, 0] = channel;
				_windowObjects[_currentWindow, 1] = _windowObjects[_currentWindow, 2] = -1;
			}
			Invalidate();
			if (RightSidebarWindowChanged != null)
				RightSidebarWindowChanged(this, _currentWindow);
		}

		/// <summary>
		/// Window 2 shows the first enabled channel, window 3 the next, and so on; a channel that
		/// has no window of its own goes to "All" (1).
		/// </summary>
		public int GetChannelWindow(int channel)
		{
			if (_channels == null || channel < 0 || channel >= _channels.Length ||
				_channels[channel] == null || !_channels[channel].Enabled)
				return 1;
			int window = 2;
			for (int i = 0; i < channel; i++)
				if (_channels[i] != null && _channels[i].Enabled)
					window++;
			return window;
		}

		/// <summary>
		/// The channel of the current window, or -1 for Hidden and All.
		/// </summary>
		public int GetCurrentWindowChannel()
		{
			if (_channels == null || _currentWindow < 2)
				return -1;
			int window = 2;
			for (int i = 0; i < _channels.Length; i++)
				if (_channels[i] != null && _channels[i].Enabled && window++ == _currentWindow)
					return i;
			return -1;
		}

		private void SelectorWindowChanged(object sender, int windowNum)
		{
			ChangeWindow(_currentWindow);
		}
		#endregion

		#region Logging
		private void StartLog()
		{
			SensorSetupInfo setup = QUATEVODriver._sensorSetupInfo;
			bool metric = QUATEVODriver.MetricUnits;
			string name = Path.Combine(BaseGlobals.CurrentDirectory,
				"TrackerLog" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture));
			try
			{
				_log = new StreamWriter(name + ".txt", false);
				_countLog = new StreamWriter(name + ".cnt", false);
			}
			catch (Exception)
			{
				StopLog();
				_logName = QUATEVOStrings.STR("Cannot open the log file!");
				return;
			}
			_logName = Path.GetFileName(name + ".txt");
			_linesLogged = 0;
			_loggedCounts = null;

			// The header the virtual sensor and the simulator options look for: version and
			// number of header lines, direction, the dashed identification block and the units.
			string dashes = new string('-', 61);
			_log.WriteLine("FileVersion=" + QUATEVODriver._protocolVersion + ", 12");
			_log.WriteLine("Traffic=" + (setup._trafficDirection == SensorSetupInfo.TrafficDirection.departing ? "Away" : "Toward"));
			_log.WriteLine("FirmwareVersion=" + QUATEVODriver._firmwareVersion);
			_log.WriteLine(dashes);
			_log.WriteLine();
			_log.WriteLine("        Serial Number:       " + QUATEVODriver.Serial);
			_log.WriteLine("        Location:            " + QUATEVODriver.Location);
			_log.WriteLine("        Description:         " + QUATEVODriver.Description);
			_log.WriteLine();
			_log.WriteLine(dashes);
			_log.WriteLine("     DATE          TIME       ID    SPEED   DISTANCE  DISCOVERY");
			if (metric)
				_log.WriteLine(" (yyyy-mm-dd) (hh:mm:ss.ms)   (#)  (km/h)     (m)     RANGE(m)");
			else
				_log.WriteLine(" (yyyy-mm-dd) (hh:mm:ss.ms)   (#)   (mph)     (ft)    RANGE(ft)");
			_log.WriteLine(dashes);
			_countLog.WriteLine("     DATE          TIME        CH1   CH2   CH3   CH4   CH5   CH6   CH7   CH8");
		}

		private void StopLog()
		{
			if (_log != null)
				_log.Close();
			if (_countLog != null)
				_countLog.Close();
			_log = _countLog = null;
		}

		/// <summary>
		/// Appends one line per visible tracker, all with this tick's time. The distance is
		/// written so that the replay (FileTracker) gets back the distance to the sensor: it
		/// adds the stop bar distance for a beam pointing up and takes it off otherwise.
		/// </summary>
		public void LogTrackerData(Tracker[] visible)
		{
			if (_log == null || visible == null)
				return;
			SensorSetupInfo setup = QUATEVODriver._sensorSetupInfo;
			bool metric = QUATEVODriver.MetricUnits;
			string time = DateTime.Now.ToString("  yyyy-MM-dd   HH:mm:ss.fff", CultureInfo.InvariantCulture);
			foreach (Tracker t in visible)
			{
				if (t == null || t.ID < 0)
					continue;
				float distance = t.DistanceToSensor + (setup._beamDirection == SensorSetupInfo.BeamDirection.up ?
					-setup._distanceToStopBar : setup._distanceToStopBar);
				if (metric)
					_log.WriteLine(String.Format("{0} {1,5} {2,7:0.0} {3,8:0.0} {4,8:0.0}", time, t.ID,
						t.MetricSpeed, distance * .3048f, t.MetricDiscoveryRange));
				else
					_log.WriteLine(String.Format("{0} {1,5} {2,7:0.0} {3,8:0.0} {4,8}", time, t.ID,
						(float)t.Speed, distance, t.DiscoveryRange));
				_linesLogged++;
			}
			if (_currentWindow == 2)
				Invalidate();
		}

		/// <summary>
		/// Counts go to their own file (.cnt), one line each time they change, so the tracker
		/// log stays replayable.
		/// </summary>
		public void LogCountData(int[] counts)
		{
			if (_countLog == null || counts == null)
				return;
			if (_loggedCounts != null && _loggedCounts.Length == counts.Length)
			{
				int i = 0;
				while (i < counts.Length && counts[i] == _loggedCounts[i])
					i++;
				if (i == counts.Length)
					return;
			}
			_loggedCounts = (int[])counts.Clone();
			string line = DateTime.Now.ToString("  yyyy-MM-dd   HH:mm:ss.fff", CultureInfo.InvariantCulture);
			foreach (int count in counts)
				line += String.Format(" {0,5}", count);
			_countLog.WriteLine(line);
		}
		#endregion

		#region Drawing
		private static int Unscaled(int val)
		{
			return (int)(val / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
		}

		private void RedrawLamps()
		{
			if (!_leftSide && _currentWindow > 0)
				Invalidate();
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			// A tap on the selector past the last window lands here before the window wraps.
			if (_currentWindow < 0 || _currentWindow >= _numWindows)
				DrawSideBar();
			if (_currentWindow > 0)
			{
				if (_contentBmp == null || _contentBmp.Width != _sidebarWidth || _contentBmp.Height != _sidebarHeight)
				{
					if (_contentBmp != null)
						_contentBmp.Dispose();
					_contentBmp = new Bitmap(_sidebarWidth, _sidebarHeight);
				}
				Graphics g = Graphics.FromImage(_contentBmp);
				g.Clear(Color.White);
				if (!_leftSide)
					DrawRows(g);
				else if (_currentWindow == 1)
					DrawScale(g);
				else
					DrawLogging(g);
				g.Dispose();
			}
			base.OnPaint(pe);
		}

		/// <summary>
		/// A ruler level with the roadway beside it (the sensor at y 243, bins of 5 ft at the
		/// roadway's pixels per bin), marked every 50 ft with the distance to the stop bar, as
		/// the stop bar scale of the auto configuration is.
		/// </summary>
		private void DrawScale(Graphics g)
		{
			double pixels = QUATEVODriver._sensorEdition == "Extended" ? 1.24 : 1.8;
			int stopbar = QUATEVODriver._sensorSetupInfo._distanceToStopBar;
			int unit = QUATEVODriver._sensorSetupInfo._beamDirection == SensorSetupInfo.BeamDirection.up ? 50 : -50;
			int labelEvery = pixels * 10 < 14 ? 2 : 1;
			int x = Unscaled(_sidebarWidth) - 7;

			BaseGlobals.DrawLine(g, Color.Black, x, 2, x, 242, false);
			for (int k = 0; 242 - (int)(k * 10 * pixels + .5) >= 2; k++)
			{
				int y = 242 - (int)(k * 10 * pixels + .5);
				bool label = k % labelEvery == 0;
				BaseGlobals.DrawLine(g, Color.Black, x - (label ? 5 : 2), y, x, y, false);
				if (!label || y < 8)
					continue;
				int dist = Math.Abs(stopbar + k * unit);
				string val = QUATEVODriver.MetricUnits ? String.Format("{0:0.0}", dist * .3048F) : dist.ToString();
				BaseGlobals.DrawString(g, val, _font, Color.Black, x - 7 - val.MeasureTahoma7Bold(), y - 6, false);
			}
			BaseGlobals.DrawString(g, QUATEVODriver.MetricUnits ? "(m)" : "(ft)", _font, Color.Black, 4, 248, false);
		}

		private Rectangle LoggingButton
		{
			get { return new Rectangle(4, 8, Unscaled(_sidebarWidth) - 12, 18); }
		}

		private void DrawLogging(Graphics g)
		{
			Rectangle button = LoggingButton;
			BaseGlobals.FillRectangle(g, Color.FromArgb(255, 255, 128), button, false);
			BaseGlobals.DrawRectangle(g, Color.Gray, button, false);
			string text = LoggingOn ? QUATEVOStrings.STR("Stop") : QUATEVOStrings.STR("Start");
			BaseGlobals.DrawString(g, text, _font, Color.Black,
				button.X + (button.Width - text.MeasureTahoma7Bold()) / 2, button.Y + 3, false);
			BaseGlobals.DrawString(g, LoggingOn ? QUATEVOStrings.STR("ON") : QUATEVOStrings.STR("OFF"), _font,
				LoggingOn ? Color.Red : Color.Black, 4, 34, false);
			BaseGlobals.DrawString(g, QUATEVOStrings.STR("Lines:"), _font, Color.Black, 4, 52, false);
			BaseGlobals.DrawString(g, _linesLogged.ToString(), _font, Color.Black, 4, 64, false);
			BaseGlobals.DrawString(g, _logName, _font, Color.Black, new Rectangle(4, 82, button.Width + 4, 120),
				new StringFormat(), false);
		}

		private void DrawRows(Graphics g)
		{
			Row[] rows = GetRows();
			int width = Unscaled(_sidebarWidth) - 2;
			for (int i = 0; i < rows.Length; i++)
			{
				Row row = rows[i];
				int y = ROW_TOP + i * ROW_PITCH;
				bool selected = IsSelected(row);
				if (selected)
					BaseGlobals.FillRectangle(g, Color.DarkBlue, 1, y - 1, width - 4, ROW_HEIGHT, false);
				Color text = !row.Enabled ? Color.Gray : (selected ? Color.White : Color.Black);
				BaseGlobals.FillEllipse(g, row.Lamp, 3 + row.Indent, y + 2, 8, 8, false);
				BaseGlobals.DrawEllipse(g, Color.Black, 3 + row.Indent, y + 2, 8, 8, false);
				BaseGlobals.DrawString(g, row.Label, _font, text, 14 + row.Indent, y, false);
				if (row.Count >= 0)
				{
					string count = row.Count.ToString();
					BaseGlobals.DrawString(g, count, _font, text, width - 5 - count.MeasureTahoma7Bold(), y, false);
				}
			}
		}
		#endregion

		#region Rows
		private static Color Lamp(bool on)
		{
			return on ? Color.Lime : Color.DarkGray;
		}

		private static bool Bit(byte bits, int index)
		{
			return ((bits >> index) & 1) == 1;
		}

		/// <summary>
		/// "All" lists the 8 channels. A channel window lists the channel, then (expanded) its
		/// alerts, with the zones of the expanded alert under it. The wrong way lamp comes last
		/// while it is on.
		/// </summary>
		private Row[] GetRows()
		{
			System.Collections.ArrayList rows = new System.Collections.ArrayList();
			int count = _channelCount == null ? 0 : _channelCount.Length;
			if (_currentWindow == 1 && _channels != null)
			{
				for (int i = 0; i < 8 && i < _channels.Length; i++)
				{
					Row row = new Row();
					row.Object = RightSidebarObject.channel0 + i;
					row.Channel = i;
					row.Alert = row.Zone = -1;
					row.Label = QUATEVOStrings.STR("Ch") + (i + 1).ToString();
					row.Lamp = Lamp(Bit(_channelsSignaled, i));
					row.Count = i < count ? _channelCount[i] : 0;
					row.Enabled = _channels[i] != null && _channels[i].Enabled;
					rows.Add(row);
				}
			}
			int c = GetCurrentWindowChannel();
			if (c >= 0)
			{
				Row row = new Row();
				row.Object = RightSidebarObject.channel;
				row.Channel = c;
				row.Alert = row.Zone = -1;
				row.Label = QUATEVOStrings.STR("Ch") + (c + 1).ToString();
				row.Lamp = Lamp(Bit(_channelsSignaled, c));
				row.Count = c < count ? _channelCount[c] : 0;
				rows.Add(row);
				RightSidebarState state = _states[c];
				int numAlerts = _channels[c].Type == ChannelType.latched ? 2 : 4;
				for (int a = 0; state != RightSidebarState.collapsed && a < numAlerts; a++)
				{
					Alert alert = _channels[c].Alerts[a];
					if (alert == null)
						continue;
					row = new Row();
					row.Object = RightSidebarObject.alert0 + a;
					row.Channel = c;
					row.Alert = a;
					row.Zone = -1;
					row.Indent = 4;
					row.Label = QUATEVOStrings.STR("A") + (a + 1).ToString();
					row.Lamp = Lamp(Bit(_alertsSignaled, a));
					row.Enabled = alert.Enabled;
					rows.Add(row);
					if (state != RightSidebarState.a0Expanded + a || alert.Zones == null)
						continue;
					for (int z = 0; z < 4 && z < alert.Zones.Length; z++)
					{
						row = new Row();
						row.Object = RightSidebarObject.zone0 + z;
						row.Channel = c;
						row.Alert = a;
						row.Zone = z;
						row.Indent = 8;
						row.Label = QUATEVOStrings.STR("Z") + (z + 1).ToString();
						row.Lamp = Lamp(AlertSelected == a && Bit(_zonesSignaled, z));
						row.Enabled = alert.Zones[z] != null && alert.Zones[z].Enabled;
						rows.Add(row);
					}
				}
			}
			if (_wrongWay != 0 && _currentWindow > 0)
			{
				Row row = new Row();
				row.Object = RightSidebarObject.none;
				row.Label = QUATEVOStrings.STR("WWDI");
				row.Lamp = Color.Red;
				rows.Add(row);
			}
			return (Row[])rows.ToArray(typeof(Row));
		}

		private bool IsSelected(Row row)
		{
			return row.Object != RightSidebarObject.none && row.Channel == ChannelSelected &&
				row.Alert == AlertSelected && row.Zone == ZoneSelected;
		}

		/// <summary>
		/// The selectable row under a point of the control, or null.
		/// </summary>
		private Row RowAt(Point p)
		{
			if (_leftSide || _currentWindow <= 0 || p.Y > _sidebarHeight)
				return null;
			int y = Unscaled(p.Y) - 1 - ROW_TOP;
			Row[] rows = GetRows();
			int index = y < 0 ? -1 : y / ROW_PITCH;
			if (index < 0 || index >= rows.Length || y % ROW_PITCH >= ROW_HEIGHT ||
				!rows[index].Enabled || rows[index].Object == RightSidebarObject.none)
				return null;
			return rows[index];
		}

		/// <summary>
		/// Selects the row in the current window: a channel row collapses or expands its alerts,
		/// an alert row expands its zones.
		/// </summary>
		private void SelectRow(Row row)
		{
			int w = Window;
			if (row.Alert < 0 && _currentWindow >= 2)
				_states[row.Channel] = _states[row.Channel] == RightSidebarState.collapsed ?
					RightSidebarState.expanded : RightSidebarState.collapsed;
			else if (row.Alert >= 0 && row.Zone < 0)
				_states[row.Channel] = RightSidebarState.a0Expanded + row.Alert;
			_windowObjects[w, 0] = row.Channel;
			_windowObjects[w, 1] = row.Alert;
			_windowObjects[w, 2] = row.Zone;
			Invalidate();
			if (RightSidebarObjectSelected != null)
				RightSidebarObjectSelected(this, _currentWindow);
		}
		#endregion

		#region Mouse
		protected override void SideBarCtrlMouseDown(object sender, MouseEventArgs e)
		{
			_downPoint = new Point(e.X, e.Y);
			base.SideBarCtrlMouseDown(sender, e);
		}

		/// <summary>
		/// A tap above the selector box acts on the window's content; the selector itself is
		/// left to the base bar.
		/// </summary>
		protected override void SideBarCtrlClick(object sender, MouseEventArgs e)
		{
			if (_skipMouseUp || e.Button != MouseButtons.Left || _currentWindow <= 0 || e.Y > _sidebarHeight)
			{
				base.SideBarCtrlClick(sender, e);
				return;
			}
			_timerTicks = 0;
			_mouseDownTimer.Enabled = false;
			if (_leftSide)
			{
				Rectangle button = BaseGlobals.MultiAdjust(LoggingButton, true, true, false);
				button.Offset(0, 1);
				if (_currentWindow == 2 && button.Contains(e.X, e.Y))
					LoggingOn = !LoggingOn;
				return;
			}
			Row row = RowAt(new Point(e.X, e.Y));
			if (row != null)
				SelectRow(row);
		}

		protected override void DrawRings()
		{
			if (RowAt(_downPoint) == null)
				base.DrawRings();
		}

		private void LongPress(object sender, int window)
		{
			Row row = RowAt(_downPoint);
			if (row == null)
			{
				if (OpenMenu != null)
					OpenMenu(this, _currentWindow);
				return;
			}
			if (!IsSelected(row))
				SelectRow(row);
			if (ShowProperties != null)
				ShowProperties(row.Object);
		}
		#endregion
	}
}
