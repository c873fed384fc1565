using System;
using System.Drawing;
using System.Windows.Forms;

using LorvoRa;

using QUATEVOLanguage;
using QUATEVOProtocol;

namespace QUATEVOJobs
{
	/// <summary>
	/// Reads the whole channel configuration from the sensor into QUATEVODriver's cache while
	/// showing progress: one channel (SR1, then SQ1 for its 4 alerts and SP1 for their 16 zones)
	/// per timer tick, then the discovery ranges and combo flag (S02). Raises DlgClosed when done
	/// or at the first failed read.
	/// </summary>
	public class LoadCfgDlg : BaseDlgBox
	{
		public delegate void DlgClosedEvent(object sender, int result);
		public event DlgClosedEvent DlgClosed;

		private Channel[] _channels;
		private int _nextChannel;
		private bool _dlgResult;
		private ProgressCtrl _progress;
		private Timer _loadTimer;

		public LoadCfgDlg()
		{
			Width = BaseGlobals.MultiAdjust(180, true, true);
			Height = BaseGlobals.MultiAdjust(60, true, true);

			_channels = new Channel[QUATEVODriver._channelCfg.Length];

			// One step per channel and one for the settings read last.
			_progress = new ProgressCtrl();
			_progress.UpperLimit = _channels.Length + 1;
			_progress.Bounds = BaseGlobals.MultiAdjust(new Rectangle(10, 35, 160, 10), true, true, false);
			Controls.Add(_progress);

			// The timer first ticks once the popup's message loop runs, so DlgClosed is never
			// raised before the popup is shown.
			_loadTimer = new Timer();
			_loadTimer.Interval = 50;
			_loadTimer.Tick += new EventHandler(LoadTimerTick);
			_loadTimer.Enabled = true;
		}

		/// <summary>
		/// True once every read succeeded.
		/// </summary>
		public bool DlgResult
		{
			get { return _dlgResult; }
		}

		public Channel[] ChannelCfg
		{
			get { return _channels; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(_bitmap);

			BaseGlobals.DrawString(g, QUATEVOStrings.STR("Loading channel configuration..."), new Font("Tahoma", 8.0f, FontStyle.Bold), Color.Black, 10, 12, false);

			base.OnPaint(e);

			g.Dispose();
		}

		private void LoadTimerTick(object sender, EventArgs e)
		{
			_loadTimer.Enabled = false;

			bool ok;
			if (_nextChannel < _channels.Length)
			{
				ok = LoadChannel(_nextChannel++);
				if (ok)
				{
					_progress.Percentage = _nextChannel;
					_progress.Refresh();
					_loadTimer.Enabled = true;
					return;
				}
			}
			else
			{
				ok = LoadDiscoveryRanges();
			}

			// The cache is replaced only by a complete configuration.
			_dlgResult = ok;
			if (ok)
			{
				QUATEVODriver._channelCfg = _channels;
			}
			if (DlgClosed != null)
			{
				DlgClosed(this, ok ? 1 : 0);
			}
		}

		/// <summary>
		/// Fields are mapped as SetupChannelsForm writes them with SR0, SQ0 and SP0. The channel is
		/// built for its type, so a latched channel gets its latch-on and latch-off alerts.
		/// </summary>
		private bool LoadChannel(int i)
		{
			SR1_GetChannelConfigMsg getChannelMsg = new SR1_GetChannelConfigMsg(i);
			getChannelMsg.RequestPacket.Retries = 1;
			if (!getChannelMsg.Communicate())
				return false;

			Channel channel = new Channel((ChannelType)getChannelMsg.ChannelType);
			channel.Enabled = getChannelMsg.ChannelEnable;
			channel.Name = getChannelMsg.ChannelName;
			channel.Delay = getChannelMsg.Delay;
			channel.Extend = getChannelMsg.Extend;
			channel.MaxLatched = getChannelMsg.MaxLatched;
			channel.MDEnabled = getChannelMsg.MDEnable;

			for (int j = 0; j < channel.Alerts.Length; j++)
			{
				SQ1_GetAlertConfigMsg getAlertMsg = new SQ1_GetAlertConfigMsg(i, j);
				getAlertMsg.RequestPacket.Retries = 1;
				if (!getAlertMsg.Communicate())
					return false;

				Alert alert = channel.Alerts[j];
				alert.Enabled = getAlertMsg.AlertEnable;
				alert.Logic = (OutputLogic)getAlertMsg.ZoneLogic;
				alert.ZonesInverted[0] = getAlertMsg.InvertZone1;
				alert.ZonesInverted[1] = getAlertMsg.InvertZone2;
				alert.ZonesInverted[2] = getAlertMsg.InvertZone3;
				alert.ZonesInverted[3] = getAlertMsg.InvertZone4;

				for (int k = 0; k < alert.Zones.Length; k++)
				{
					SP1_GetZoneConfigMsg getZoneMsg = new SP1_GetZoneConfigMsg(i, j, k);
					getZoneMsg.RequestPacket.Retries = 1;
					if (!getZoneMsg.Communicate())
						return false;

					Zone zone = alert.Zones[k];
					zone.Enabled = getZoneMsg.ZoneEnable;
					zone.NearRange = getZoneMsg.RangeMin;
					zone.FarRange = getZoneMsg.RangeMax;
					zone.SpeedEnabled = getZoneMsg.SpeedEnable;
					zone.MinSpeed = getZoneMsg.SpeedMin;
					zone.MaxSpeed = getZoneMsg.SpeedMax;
					zone.ETAEnabled = getZoneMsg.EtaEnable;
					zone.MinETA = getZoneMsg.EtaMin;
					zone.MaxETA = getZoneMsg.EtaMax;
					zone.DynamicDensityEnabled = getZoneMsg.DynamicDensityEnable;
					zone.DDHeadway = getZoneMsg.DDHeadway;
					zone.DDScaleFactor = getZoneMsg.DDScaleFactor;
					zone.DDCapacity = getZoneMsg.DDCapacity;
					zone.MinQualifiedCount = getZoneMsg.QCountMin;
					zone.MaxQualifiedCount = getZoneMsg.QCountMax;
				}
			}
			_channels[i] = channel;
			return true;
		}

		/// <summary>
		/// Discovery ranges belong to zone 1 of alert 1 of the first three channels and the combo
		/// flag to channel 1, where SetupChannelsForm sends them from with S12.
		/// </summary>
		private bool LoadDiscoveryRanges()
		{
			S02_GetConfigSettingsMsg s02 = new S02_GetConfigSettingsMsg();
			s02.RequestPacket.Retries = 1;
			if (!s02.Communicate())
				return false;

			_channels[0].Alert1.Zone1.DiscoveryRange = QUATEVODriver._chDiscoveryRanges[0] = s02.DiscoveryRangeCh1;
			_channels[1].Alert1.Zone1.DiscoveryRange = QUATEVODriver._chDiscoveryRanges[1] = s02.DiscoveryRangeCh2;
			_channels[2].Alert1.Zone1.DiscoveryRange = QUATEVODriver._chDiscoveryRanges[2] = s02.DiscoveryRangeCh3;
			_channels[0].ComboChannel = (s02.ComboChannel & 1) == 1;
			_progress.Percentage = _progress.UpperLimit;
			_progress.Refresh();
			return true;
		}
	}
}
