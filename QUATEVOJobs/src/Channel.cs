/*
 * Holds one channel's settings: its type, enable flag, name, timing values, latch limit and an
 * array of four alert slots, each alert holding zones. The typed constructor fills the alert slots
 * according to the type. The accessors and SetZone create the array or a missing alert on demand,
 * so callers can write into a partly built channel. The Alerts setter and SetAlert store new Alert
 * objects built from the ones passed in. Compare reports which parts differ from another channel
 * as a flat array of flags.
 */
using System;

namespace QUATEVOJobs
{
	public class Channel
	{
		/// <summary>
		/// Leaves the name null and every alert slot empty; the lazy-creating setters and SetZone
		/// fill them later.
		/// </summary>
		public Channel()
		{
			_selectedAlert = 0;
			_alerts = new Alert[4];
		}

		/// <summary>
		/// Every type gets four normal alerts except latched, which puts a latch-on alert in slot 0
		/// and a latch-off alert in slot 1.
		/// </summary>
		public Channel(ChannelType type)
		{
			Type = type;
			Enabled = false;
			Name = "CHANNELX";
			Extend = 5.0f;
			Delay = 3.0f;
			MaxLatched = 0;
			MDEnabled = false;
			ComboChannel = false;
			_selectedAlert = 0;
			_alerts = new Alert[4];
			switch (type)
			{
				case ChannelType.simple:
					_alerts[0] = new Alert(AlertType.norm);
					_alerts[1] = new Alert(AlertType.norm);
					_alerts[2] = new Alert(AlertType.norm);
					_alerts[3] = new Alert(AlertType.norm);
					break;
				case ChannelType.normal:
					_alerts[0] = new Alert(AlertType.norm);
					_alerts[1] = new Alert(AlertType.norm);
					_alerts[2] = new Alert(AlertType.norm);
					_alerts[3] = new Alert(AlertType.norm);
					break;
				case ChannelType.latched:
					_alerts[0] = new Alert(AlertType.latchOn);
					_alerts[1] = new Alert(AlertType.latchOff);
					_alerts[2] = new Alert(AlertType.norm);
					_alerts[3] = new Alert(AlertType.norm);
					break;
				case ChannelType.priority:
					_alerts[0] = new Alert(AlertType.norm);
					_alerts[1] = new Alert(AlertType.norm);
					_alerts[2] = new Alert(AlertType.norm);
					_alerts[3] = new Alert(AlertType.norm);
					break;
				case ChannelType.count:
					_alerts[0] = new Alert(AlertType.norm);
					_alerts[1] = new Alert(AlertType.norm);
					_alerts[2] = new Alert(AlertType.norm);
					_alerts[3] = new Alert(AlertType.norm);
					break;
			}
		}

		/// <summary>
		/// _alerts is still null here, so the Alerts setter allocates four slots and fills them
		/// with new Alert objects built from the source's alerts. The selected alert is reset to 0,
		/// not copied.
		/// </summary>
		public Channel(Channel channel)
		{
			Type = channel.Type;
			Enabled = channel.Enabled;
			Name = channel.Name;
			Extend = channel.Extend;
			Delay = channel.Delay;
			_selectedAlert = 0;
			Alerts = channel.Alerts;
			MaxLatched = channel.MaxLatched;
			MDEnabled = channel.MDEnabled;
			ComboChannel = channel.ComboChannel;
		}

		#region Field Attributes
		bool _enabled;
		string _name;
		ChannelType _type;
		float _extend;
		float _delay;
		Alert[] _alerts;
		int _selectedAlert;
		int _duration;
		bool _mdEnabled;
		bool _comboChannel = false;
		#endregion

		#region Properties
		public ChannelType Type
		{
			get {return _type;}
			set {_type = value;}
		}

		public bool ComboChannel
		{
			get { return _comboChannel; }
			set { _comboChannel = value; }
		}

		public bool Enabled
		{
			get {return _enabled;}
			set {_enabled = value;}	
		}

		public float Delay
		{
			get {return _delay;}
			set {_delay = value;}	
		}

		public float Extend
		{
			get {return _extend;} 
			set {_extend= value;}
		}

		public int MaxLatched
		{
			get {return _duration;}
			set {_duration = value;}
		}

		public bool MDEnabled
		{
			get {return _mdEnabled;}
			set {_mdEnabled = value;}
		}

		public string Name
		{
			get {return _name;}
			set 
			{
				// A longer name is cut to its first eight characters, so "CHANNEL12" becomes
				// "CHANNEL1".
				_name = value;
				//name is a max of 8 characters in length
				if (_name.Length > 8)
					_name = _name.Remove(8, _name.Length-8);
			}
		}

		public Alert Alert1
		{
			get
			{
				if ((_alerts != null) && (_alerts.Length >= 1))
					return _alerts[0];
				return null;
			}
			// A null value is ignored. A missing array is created with two slots for latched
			// channels and four otherwise, and the alert is stored as given.
			set
			{
				if (value != null)
				{
					if(_alerts == null)
					{
						if(_type == ChannelType.latched)
							_alerts = new Alert[2];
						else
							_alerts = new Alert[4];
					}
					_alerts[0] = value;
				}
			}
		}

		public Alert Alert2
		{
			get
			{
				if ((_alerts != null) && (_alerts.Length >= 2))
					return _alerts[1];
				return null;
			}
			set
			{
				if (value != null)
				{
					if(_alerts == null)
					{
						if(_type == ChannelType.latched)
							_alerts = new Alert[2];
						else
							_alerts = new Alert[4];
					}
					_alerts[1] = value;
				}
			}
		}

		public Alert Alert3
		{
			// Latched channels get null for slots 2 and 3 here, even when the array holds alerts
			// there.
			get
			{
				if (_type == ChannelType.normal || _type == ChannelType.simple || _type == ChannelType.priority || _type == ChannelType.count)
				{
					if ((_alerts != null) && (_alerts.Length >= 3))
						return _alerts[2];
				}
				return null;
			}
			set
			{
				if (_type == ChannelType.normal || _type == ChannelType.simple || _type == ChannelType.priority || _type == ChannelType.count)
				{
					if (value != null)
					{
						if(_alerts == null)
							_alerts = new Alert[4];
						_alerts[2] = value;
					}
				}
			}
		}

		public Alert Alert4
		{
			get
			{
				if (_type == ChannelType.normal || _type == ChannelType.simple || _type == ChannelType.priority || _type == ChannelType.count)
				{
					if ((_alerts != null) && (_alerts.Length == 4))
						return _alerts[3];
				}
				return null;
			}
			set
			{
				if (_type == ChannelType.normal || _type == ChannelType.simple || _type == ChannelType.priority || _type == ChannelType.count)
				{
					if (value != null)
					{
						if(_alerts == null)
							_alerts = new Alert[4];
						_alerts[3] = value;
					}
				}
			}
		}

		public Alert[] Alerts
		{
			get {return _alerts;}
			// Copies into the existing array up to the shorter of the two lengths, wrapping each
			// element in a new Alert. Extra source elements are dropped, and null leaves the array
			// untouched.
			set
			{
				if (value != null)
				{
					if (_alerts == null)
						_alerts = new Alert[4];
					for (int i = 0; i < value.Length && i < _alerts.Length; i++)
						_alerts[i] = new Alert(value[i]); 
				}
			}
		}

		public int SelectedAlert
		{
			get {return _selectedAlert;}
			set
			{
				// Values outside the range for the type are ignored silently.
				if (((_type == ChannelType.normal) || (_type == ChannelType.simple) || (_type == ChannelType.priority) || (_type == ChannelType.count)) && (value >= 0) && (value < 4))
					_selectedAlert = value;
				else if ((_type == ChannelType.latched) && (value >= 0) && (value < 2))
					_selectedAlert = value;
			}
		}
		#endregion

		/// <summary>
		/// Index 0 flags any channel-level difference. Each alert's flags are copied in at offset
		/// i*5+1, so alert 0 starts at index 1 and alert 3 at index 16; four five-flag results fill
		/// indices 1 to 20. A null channel yields all false.
		/// </summary>
		public bool[] Compare(Channel channel)
		{
			bool[] retVal = new bool[21];

			if (channel == null)
				return retVal;
			//first compare channel settings
			if ((_enabled != channel.Enabled) ||
				(_type != channel.Type) ||
				(_name.CompareTo(channel.Name) != 0) ||
				(_delay != channel.Delay) ||
				(_extend != channel.Extend) ||
				(_duration != channel.MaxLatched) ||
				(_mdEnabled != channel.MDEnabled) ||
				(_comboChannel != channel.ComboChannel))
				retVal[0] = true;
			for (int i = 0; i < channel.Alerts.Length; i++)
			{
				bool [] temp = _alerts[i].Compare(channel.Alerts[i]);
				temp.CopyTo(retVal,(i * 5) + 1);
			}
			return retVal;
		}

		public Alert GetAlert(int alertNum)
		{
			// alertNum must be a valid index; only a missing array or an empty slot gives null.
			if ((_alerts != null) && (_alerts[alertNum] != null))
				return _alerts[alertNum];
			return null;
		}

		public void SetAlert(int alertNum, Alert alert)
		{
			// Indices outside 0 to 3 and null alerts are ignored.
			if ((alertNum < 0) || (alertNum > 3) || (alert == null))
				return;
			if(_alerts == null)
				_alerts = new Alert[4];
			_alerts[alertNum] = new Alert(alert);
		}

		public Zone GetZone(int alertNum, int zoneNum)
		{
			if ((_alerts != null) && (_alerts[alertNum] != null))
				return _alerts[alertNum].Zones[zoneNum];
			return null;
		}

		public void SetZone(int alertNum, int zoneNum, Zone zone)
		{
			if(_alerts == null)
				_alerts = new Alert[4];
			// A missing alert is created first. Normal, simple and count channels get a normal
			// alert; any other type gets latch-on for slots 0 and 1 and latch-off above.
			if (_alerts[alertNum] == null)
			{
				if((_type == ChannelType.normal) || (_type == ChannelType.simple) || (_type == ChannelType.count))
					_alerts[alertNum] = new Alert(AlertType.norm);
				else if(alertNum <= 1)
					_alerts[alertNum] = new Alert(AlertType.latchOn);
				else
					_alerts[alertNum] = new Alert(AlertType.latchOff);
			}
			_alerts[alertNum].SetZone(zoneNum,zone);
		}
	}
}
