/*
 * Keeps one sensor configuration in memory as nested Channel, Alert and Zone objects plus flat
 * fields per backup category, and moves it to and from a key=value file. The default constructor
 * builds defaults. The file constructor starts from those defaults and, with _reading set, runs
 * the chosen categories through Transfer, then rebuilds the priority order and the zone range
 * counts. SaveConfigToFile writes a few header keys and then sends each category selected in
 * Categories through the same Transfer method. Every typed Value overload turns its value into
 * text and passes through the string overload, which reads or writes depending on _reading, so one
 * key list serves both load and save.
 */
using System;
using System.Drawing;
using System.Globalization;
using QUATEVOLanguage;

namespace QUATEVOProtocol
{
	/// <summary>
	/// One complete sensor configuration: 8 channels of 4 alerts of 4 zones, the general,
	/// communication, radar, position and push settings, the motion thresholds and the mode.
	/// It is the virtual sensor's memory (its .vsf file is the flash) and the content of a .ssc
	/// backup. The file is a key=value list read and written through LoadSaveLog; the keys of each
	/// backup category are written only when that category is chosen in Categories.
	/// </summary>
	public class SS200SensorConfig
	{
		public const int NUM_CHANNELS	= 8;
		public const int NUM_ALERTS		= 4;
		public const int NUM_ZONES		= 4;
		public const int NUM_CATEGORIES	= 5;	// General, Position, Radar, Channels, Rack-card push
		/// <summary>
		/// Sizes both motion threshold arrays; a file entry with a different number of
		/// comma-separated values clears the category's present flag.
		/// </summary>
		public const int NUM_THRESHOLDS	= 60;
		public const int NUM_PUSH		= 4;
		/// <summary>
		/// The value ResetMotionThresholds puts in every entry of both arrays.
		/// </summary>
		private const int DEFAULT_THRESHOLD = 200;

		/// <summary>
		/// Stored in the file as its number under ChannelN.Type, so these explicit values fix what
		/// existing files mean.
		/// </summary>
		public enum ChannelType
		{
			delayActOnly	= 0,
			latched			= 1,
			simple			= 2,
			priority		= 3,
			count			= 4
		}

		/// <summary>
		/// Stored as its number under the alert's Logic key.
		/// </summary>
		public enum OutputLogic
		{
			or			= 0,
			and			= 1,
			EXCLUSIVE	= 2
		}

		#region Zone, Alert, Channel
		public class Zone
		{
			public bool		Enabled					= false;
			public int		NearRange				= 10;	// 5-ft bins
			public int		FarRange				= 20;
			public bool		SpeedEnabled			= false;
			public int		MinSpeed				= 1;
			public int		MaxSpeed				= 100;
			public bool		ETAEnabled				= false;
			// The least the setup and template screens take (0.1 s, 0.1 s, 0.1, 1 %, 1).
			public float	MinETA					= 0.1f;
			public float	MaxETA					= 25.5f;
			public bool		DynamicDensityEnabled	= false;
			public int		DDHeadway				= 1;
			public int		DDScaleFactor			= 1;
			public int		DDCapacity				= 1;
			/// <summary>
			/// The defaults are the widest allowed count range.
			/// </summary>
			public int		MinQualifiedCount		= 1;
			public int		MaxQualifiedCount		= 25;
			public int		DiscoveryRange			= 0;	// feet

			/// <summary>
			/// The zone's bins as a 5 wide rectangle at X 0, computed on each read because SP0
			/// changes the ranges.
			/// </summary>
			public Rectangle Rect
			{
				get
				{
					// Swapped ranges give the same rectangle: Near 20 and Far 10 give Rectangle(0,
					// 10, 5, 10), and Near 20 and Far 20 give a rectangle of height 0.
					return new Rectangle(0, Math.Min(NearRange, FarRange), 5, Math.Abs(FarRange - NearRange));
				}
			}
		}

		public class Alert
		{
			public bool			Enabled			= false;
			public OutputLogic	Logic			= OutputLogic.or;
			public Zone[]		Zones			= new Zone[NUM_ZONES];
			/// <summary>
			/// Parallel to Zones by index; it is stored under the alert's key as InvertZoneK, not
			/// under the zone's key.
			/// </summary>
			public bool[]		ZonesInverted	= new bool[NUM_ZONES];

			public Alert()
			{
				// Every slot gets its own Zone, so a new Alert never holds null zones.
				for (int i = 0; i < Zones.Length; i++)
				{
					Zones[i] = new Zone();
				}
			}

			public Zone Zone1
			{
				get { return Zones[0]; }
			}
		}

		public class Channel
		{
			public bool			Enabled		= false;
			public string		Name		= "";
			public ChannelType	Type		= ChannelType.delayActOnly;
			/// <summary>
			/// Delay and Extend are saved through the double overload.
			/// </summary>
			public float		Delay		= 3.0f;
			public float		Extend		= 5.0f;
			public int			MaxLatched	= 1;
			public bool			MDEnabled	= false;
			public Alert[]		Alerts		= new Alert[NUM_ALERTS];

			public Channel()
			{
				// Every slot gets its own Alert.
				for (int i = 0; i < Alerts.Length; i++)
				{
					Alerts[i] = new Alert();
				}
			}

			public Alert Alert1
			{
				get { return Alerts[0]; }
			}

			public Alert Alert2
			{
				get { return Alerts[1]; }
			}
		}
		#endregion

		// Channels (category 3)
		public Channel[]		_channels;
		public int				_comboChannels;			// bit 0: channel 0 is a combo channel
		/// <summary>
		/// Written only by SortPriorityChannels; it is either empty or one longer than the number
		/// of priority channels.
		/// </summary>
		public int[]			_sortedPriorityChannels;

		// General (category 0): S0, S01 units, S02
		public string			_serialNum			= "";
		public string			_description		= "";
		public string			_location			= "";
		public string			_orientation		= "";
		public string			_multidropID		= "0000";
		public string			_triggerSpeedTag	= "";
		public int				_rs232Baud			= 9600;
		public int				_rs485Baud			= 9600;
		public string			_units				= "English";
		public int				_rfChannel			= 0;
		public string			_rs232Delay			= "0002";	// ms; the settings screen takes 2 at least
		public string			_rs485Delay			= "0002";
		public int				_sourceMode			= 0;

		// Position (category 1)
		public int				_trafficDirection	= 1;	// 1 toward, 2 away
		public SensorSetupInfo.BeamDirection _beamDirection = SensorSetupInfo.BeamDirection.up;
		public int				_distanceToStopbar	= 100;
		public int				_sensorHeight		= 20;
		public int				_sensorOffset		= 10;

		// Radar (category 2)
		public int				_pga				= 0;
		public int				_virtualLength		= 20;
		public int				_WWDITimer			= 0;
		public int				_WWDIOnThreshold	= 0;
		public int				_WWDIOffThreshold	= 0;
		/// <summary>
		/// Saved with the "R" format, so the double reads back as the same value.
		/// </summary>
		public double			_trackerDiscoveryTime	= 60 / 201.0;
		public int				_trackPointVitality		= 63;
		public int				_trackerMatchProximity	= 20;
		public int				_trackerMergeProximity	= 20;
		public double			_trackerMinExtension	= 0.25;
		public double			_trackerMaxExtension	= 1;
		public int				_trackerPassingSpeed	= 35;
		public int				_eventCode				= 0;
		public int				_actuationMinDuation	= 40;
		public int				_actuationPushFrequency	= 0;
		public int				_triggerSpeedChannel	= 0;
		public int[]			_motionThresholds1;
		public int[]			_motionThresholds2;
		public int				_currentMode		= 2;	// S6/SD mode digit; 2 = configuration complete

		// Rack-card push (category 4)
		public PushSettings[]	_pushSettings;

		// Virtual sensor only
		public string			_currentPort		= "RS-232";
		public string			_trackerLogFile		= "";	// "" replays the embedded default log

		// Load results
		public bool[]			_restoreCategories	= new bool[NUM_CATEGORIES];
		/// <summary>
		/// False when the file's FileVersion is not in QUATEVODriver._compatibleVersions; the load
		/// still goes on.
		/// </summary>
		public bool				_supportedVersion;
		public string			_loadedVersion;			// "Extended" or "Standard"
		/// <summary>
		/// These three are set by CountInvalidZones after a file load; the default constructor
		/// leaves them unset.
		/// </summary>
		public bool				_invalidChannel;
		public int				_invalidZones;
		public int				_enabledZones;

		/// <summary>
		/// All true by default; the file constructor replaces it with the caller's array itself, so
		/// a later save writes the same categories.
		/// </summary>
		private bool[]			_categories;
		private bool			_reading;				// Transfer reads the file instead of writing it

		/// <summary>
		/// A complete default configuration of the current protocol version.
		/// </summary>
		public SS200SensorConfig()
		{
			_channels = new Channel[NUM_CHANNELS];
			for (int i = 0; i < _channels.Length; i++)
			{
				_channels[i] = new Channel();
				// Names run CHANNEL1 to CHANNEL8 for indexes 0 to 7.
				_channels[i].Name = "CHANNEL" + (i + 1);
			}
			_pushSettings = new PushSettings[NUM_PUSH];
			for (int i = 0; i < _pushSettings.Length; i++)
			{
				_pushSettings[i] = new PushSettings();
			}
			// The output push ('X','A') the output communication screen sets, off until set.
			_pushSettings[0] = new PushSettings('X', 'A', PushSettings.PushPort.port1, false, false);
			ResetMotionThresholds();
			_categories = new bool[NUM_CATEGORIES] { true, true, true, true, true };
			_supportedVersion = true;
			// Follows the driver's firmware version string, not any file.
			_loadedVersion = Edition(QUATEVODriver._firmwareVersion);
			// With default channels (none enabled, none priority) this leaves an empty array.
			SortPriorityChannels();
		}

		/// <summary>
		/// Loads every category from a file; _restoreCategories tells which ones the file holds.
		/// Throws when the file is missing or is no configuration file.
		/// </summary>
		public SS200SensorConfig(string file) : this(file, new bool[NUM_CATEGORIES] { true, true, true, true, true })
		{
		}

		/// <summary>
		/// Loads the chosen categories from a file; the others keep their defaults.
		/// </summary>
		public SS200SensorConfig(string file, bool[] categories) : this()
		{
			// FileVersion is the only key whose absence stops the load.
			LoadSaveLog f = new LoadSaveLog(file, "read");
			bool valid = true;
			string fileVersion = f.GetStringData("FileVersion", ref valid);
			if (!valid)
			{
				// The defaults built by this() are discarded with the object.
				throw new Exception(QUATEVOStrings.STR("Invalid Sensor Config file"));
			}
			bool unused = true;
			_supportedVersion = Array.IndexOf(QUATEVODriver._compatibleVersions, fileVersion) > -1;
			// Any value other than "Extended", empty text included, counts as Standard.
			_loadedVersion = f.GetStringData("SensorEdition", ref unused) == "Extended" ? "Extended" : "Standard";
			_currentPort = f.GetStringData("Simulator.CurrentPort", ref unused);
			_trackerLogFile = f.GetStringData("Simulator.TrackerLogFile", ref unused);
			// An empty port falls back to the default port name.
			if (_currentPort == "")
			{
				_currentPort = "RS-232";
			}

			// The discovery ranges of channels 0-2 (General) are applied after the channels.
			_reading = true;
			// The walk goes from category 4 down to 0, so category 3 is read before 0.
			// General.DiscoveryRange0 therefore overwrites the value
			// Channel0.Alert0.Zone0.DiscoveryRange just set for channel 0's first zone.
			for (int k = NUM_CATEGORIES - 1; k >= 0; k--)
			{
				// Starts as chosen; Transfer clears it when any key of the category is missing or
				// unparsable. Categories not chosen stay false.
				_restoreCategories[k] = categories[k];
				if (categories[k])
				{
					Transfer(f, k, ref _restoreCategories[k]);
				}
			}
			_reading = false;
			_categories = categories;
			// Both follow the loaded channels: the priority order uses their discovery ranges, and
			// the counts use their zone ranges.
			SortPriorityChannels();
			CountInvalidZones();
		}

		/// <summary>
		/// The categories SaveConfigToFile writes.
		/// </summary>
		public bool[] Categories
		{
			get { return _categories; }
			set { _categories = value; }
		}

		/// <summary>
		/// Writes the chosen categories to a file. Returns true; an I/O failure throws.
		/// </summary>
		public bool SaveConfigToFile(string file)
		{
			LoadSaveLog f = new LoadSaveLog(file, "write");
			// Keys are written in this order: the header keys, categories 0 to 4 as selected, then
			// the tracker log key.
			f.SetStringData("FileVersion", QUATEVODriver._protocolVersion);
			f.SetStringData("FirmwareVersion", QUATEVODriver._firmwareVersion == null ? "" : QUATEVODriver._firmwareVersion);
			f.SetStringData("SensorEdition", Edition(QUATEVODriver._firmwareVersion));
			f.SetStringData("Simulator.CurrentPort", _currentPort);
			// Writing never needs the present flag, so its result is ignored.
			bool unused = true;
			for (int k = 0; k < NUM_CATEGORIES; k++)
			{
				if (_categories[k])
				{
					Transfer(f, k, ref unused);
				}
			}
			f.SetStringData("Simulator.TrackerLogFile", _trackerLogFile);
			return f.SaveFile();
		}

		/// <summary>
		/// Back to the default motion thresholds.
		/// </summary>
		public void ResetMotionThresholds()
		{
			// New arrays are created instead of refilling the old ones, so a caller holding the
			// old arrays keeps the old values.
			_motionThresholds1 = new int[NUM_THRESHOLDS];
			_motionThresholds2 = new int[NUM_THRESHOLDS];
			for (int i = 0; i < NUM_THRESHOLDS; i++)
			{
				_motionThresholds1[i] = DEFAULT_THRESHOLD;
				_motionThresholds2[i] = DEFAULT_THRESHOLD;
			}
		}

		/// <summary>
		/// Fills _sortedPriorityChannels with the enabled priority channels, ordered by alert-1
		/// discovery range from largest to smallest, plus one slot that repeats the last one.
		/// </summary>
		public void SortPriorityChannels()
		{
			int[] channelOrder = new int[NUM_CHANNELS];
			int count = 0;
			for (int i = 0; i < _channels.Length; i++)
			{
				if (_channels[i].Type == ChannelType.priority && _channels[i].Enabled)
				{
					// Insertion by discovery range, largest first; equal ranges keep channel order.
					int pos = count;
					// The sort key is the discovery range of alert 0, zone 0. Example: priority
					// channels 1 (range 50), 3 (80) and 5 (50) give [1], then [3, 1], then [3, 1,
					// 5], because 50 is not below 50.
					while (pos > 0 && _channels[channelOrder[pos - 1]].Alert1.Zone1.DiscoveryRange < _channels[i].Alert1.Zone1.DiscoveryRange)
					{
						channelOrder[pos] = channelOrder[pos - 1];
						pos--;
					}
					channelOrder[pos] = i;
					count++;
				}
			}
			// Three sorted channels give a four-slot array: [3, 1, 5, 5].
			_sortedPriorityChannels = new int[count == 0 ? 0 : count + 1];
			Array.Copy(channelOrder, _sortedPriorityChannels, count);
			if (count > 0)
			{
				_sortedPriorityChannels[count] = channelOrder[count - 1];
			}
		}

		private static string Edition(string firmwareVersion)
		{
			// Only the second-to-last character is checked; a null version or one shorter than two
			// characters gives Standard.
			if (firmwareVersion != null && firmwareVersion.Length >= 2 && firmwareVersion[firmwareVersion.Length - 2] == 'E')
			{
				return "Extended";
			}
			return "Standard";
		}

		private void CountInvalidZones()
		{
			// The limit follows the driver's current edition rather than the loaded file's
			// _loadedVersion. Valid bins run from 10 to this value, both inclusive.
			int farthest = QUATEVODriver._sensorEdition == "Extended" ? 180 : 120;
			_enabledZones = 0;
			_invalidZones = 0;
			foreach (Channel c in _channels)
			{
				foreach (Alert a in c.Alerts)
				{
					foreach (Zone z in a.Zones)
					{
						if (z.Enabled)
						{
							_enabledZones++;
							// Disabled zones are neither counted nor checked. An enabled zone with
							// NearRange 8, or with FarRange 130 on Standard, counts as invalid.
							if (z.NearRange < 10 || z.NearRange > farthest || z.FarRange < 10 || z.FarRange > farthest)
							{
								_invalidZones++;
							}
						}
					}
				}
			}
			// Any single out-of-range enabled zone marks the configuration.
			_invalidChannel = _invalidZones > 0;
		}

		#region Reading and writing
		// One method per category serves both directions: a LoadSaveLog opened for "write" takes
		// each value, one opened for "read" gives it back (the current value is the fallback) and
		// clears present when a key is missing.

		private void Transfer(LoadSaveLog f, int category, ref bool present)
		{
			switch (category)
			{
				case 0:
					Value(f, "General.SerialNumber", ref _serialNum, ref present);
					Value(f, "General.Description", ref _description, ref present);
					Value(f, "General.Location", ref _location, ref present);
					Value(f, "General.Orientation", ref _orientation, ref present);
					Value(f, "General.MultidropID", ref _multidropID, ref present);
					Value(f, "General.SpeedTag", ref _triggerSpeedTag, ref present);
					Value(f, "General.RS232Baud", ref _rs232Baud, ref present);
					Value(f, "General.RS485Baud", ref _rs485Baud, ref present);
					Value(f, "General.Units", ref _units, ref present);
					Value(f, "General.RFChannel", ref _rfChannel, ref present);
					Value(f, "General.RS232Delay", ref _rs232Delay, ref present);
					Value(f, "General.RS485Delay", ref _rs485Delay, ref present);
					Value(f, "General.SourceMode", ref _sourceMode, ref present);
					Value(f, "General.ComboChannels", ref _comboChannels, ref present);
					// Only channels 0 to 2 have General discovery range keys, and they share the
					// field with each channel's first zone.
					for (int i = 0; i < 3; i++)
					{
						Value(f, "General.DiscoveryRange" + i, ref _channels[i].Alert1.Zone1.DiscoveryRange, ref present);
					}
					break;
				case 1:
					// Enums go through int locals because Value takes ref int. The number read is
					// cast back without a range check.
					int beam = (int)_beamDirection;
					Value(f, "Position.TrafficDirection", ref _trafficDirection, ref present);
					Value(f, "Position.BeamDirection", ref beam, ref present);
					Value(f, "Position.StopbarDistance", ref _distanceToStopbar, ref present);
					Value(f, "Position.SensorHeight", ref _sensorHeight, ref present);
					Value(f, "Position.SensorOffset", ref _sensorOffset, ref present);
					_beamDirection = (SensorSetupInfo.BeamDirection)beam;
					break;
				case 2:
					Value(f, "Radar.PGA", ref _pga, ref present);
					Value(f, "Radar.VirtualLength", ref _virtualLength, ref present);
					Value(f, "Radar.WWDITimer", ref _WWDITimer, ref present);
					Value(f, "Radar.WWDIOnThreshold", ref _WWDIOnThreshold, ref present);
					Value(f, "Radar.WWDIOffThreshold", ref _WWDIOffThreshold, ref present);
					Value(f, "Radar.TrackerDiscoveryTime", ref _trackerDiscoveryTime, ref present);
					Value(f, "Radar.TrackPointVitality", ref _trackPointVitality, ref present);
					Value(f, "Radar.TrackerMatchProximity", ref _trackerMatchProximity, ref present);
					Value(f, "Radar.TrackerMergeProximity", ref _trackerMergeProximity, ref present);
					Value(f, "Radar.TrackerMinExtension", ref _trackerMinExtension, ref present);
					Value(f, "Radar.TrackerMaxExtension", ref _trackerMaxExtension, ref present);
					Value(f, "Radar.TrackerPassingSpeed", ref _trackerPassingSpeed, ref present);
					Value(f, "Radar.EventCode", ref _eventCode, ref present);
					Value(f, "Radar.ActuationMinDuration", ref _actuationMinDuation, ref present);
					Value(f, "Radar.ActuationPushFrequency", ref _actuationPushFrequency, ref present);
					Value(f, "Radar.TriggerSpeedChannel", ref _triggerSpeedChannel, ref present);
					// The array overload fills the existing arrays in place instead of replacing
					// them.
					Value(f, "Radar.MotionThresholds1", _motionThresholds1, ref present);
					Value(f, "Radar.MotionThresholds2", _motionThresholds2, ref present);
					Value(f, "Radar.Mode", ref _currentMode, ref present);
					break;
				case 3:
					for (int i = 0; i < _channels.Length; i++)
					{
						Channel c = _channels[i];
						// Keys nest by index, for example Channel2.Alert1.Zone3.NearRange.
						string key = "Channel" + i + ".";
						int type = (int)c.Type;
						Value(f, key + "Enabled", ref c.Enabled, ref present);
						Value(f, key + "Name", ref c.Name, ref present);
						Value(f, key + "Type", ref type, ref present);
						Value(f, key + "Delay", ref c.Delay, ref present);
						Value(f, key + "Extend", ref c.Extend, ref present);
						Value(f, key + "MaxLatched", ref c.MaxLatched, ref present);
						Value(f, key + "MaxLatchedEnabled", ref c.MDEnabled, ref present);
						c.Type = (ChannelType)type;
						for (int j = 0; j < c.Alerts.Length; j++)
						{
							Alert a = c.Alerts[j];
							string aKey = key + "Alert" + j + ".";
							int logic = (int)a.Logic;
							Value(f, aKey + "Enabled", ref a.Enabled, ref present);
							Value(f, aKey + "Logic", ref logic, ref present);
							a.Logic = (OutputLogic)logic;
							for (int k = 0; k < a.Zones.Length; k++)
							{
								Zone z = a.Zones[k];
								string zKey = aKey + "Zone" + k + ".";
								Value(f, aKey + "InvertZone" + k, ref a.ZonesInverted[k], ref present);
								Value(f, zKey + "Enabled", ref z.Enabled, ref present);
								Value(f, zKey + "NearRange", ref z.NearRange, ref present);
								Value(f, zKey + "FarRange", ref z.FarRange, ref present);
								Value(f, zKey + "SpeedEnabled", ref z.SpeedEnabled, ref present);
								Value(f, zKey + "MinSpeed", ref z.MinSpeed, ref present);
								Value(f, zKey + "MaxSpeed", ref z.MaxSpeed, ref present);
								Value(f, zKey + "ETAEnabled", ref z.ETAEnabled, ref present);
								Value(f, zKey + "MinETA", ref z.MinETA, ref present);
								Value(f, zKey + "MaxETA", ref z.MaxETA, ref present);
								Value(f, zKey + "DynamicDensityEnabled", ref z.DynamicDensityEnabled, ref present);
								Value(f, zKey + "DDHeadway", ref z.DDHeadway, ref present);
								Value(f, zKey + "DDScaleFactor", ref z.DDScaleFactor, ref present);
								Value(f, zKey + "DDCapacity", ref z.DDCapacity, ref present);
								Value(f, zKey + "MinQualifiedCount", ref z.MinQualifiedCount, ref present);
								Value(f, zKey + "MaxQualifiedCount", ref z.MaxQualifiedCount, ref present);
								Value(f, zKey + "DiscoveryRange", ref z.DiscoveryRange, ref present);
							}
						}
					}
					break;
				case 4:
					for (int i = 0; i < _pushSettings.Length; i++)
					{
						// type,index,port letter,enabled Y/N,ready Y/N
						PushSettings p = _pushSettings[i] == null ? new PushSettings() : _pushSettings[i];
						// Five single characters at positions 0, 2, 4, 6 and 8, with commas
						// between them, make the nine-character text the check below expects.
						string s = "" + p.MessageType + ',' + p.MessageIndex + ',' + (char)p.OutputPort + ',' +
							(p.Enabled ? 'Y' : 'N') + ',' + (p.Ready ? 'Y' : 'N');
						Value(f, "Click.Push" + i, ref s, ref present);
						// Text of any other length, from the file or when writing, clears present
						// and leaves the slot as it was.
						if (s.Length == 9)
						{
							// When writing, the slot is rebuilt from the text just written, so a
							// null slot becomes a PushSettings made from that text.
							_pushSettings[i] = new PushSettings(s[0], s[2], (PushSettings.PushPort)s[4], s[6] == 'Y', s[8] == 'Y');
						}
						else
						{
							present = false;
						}
					}
					break;
			}
		}

		private void Value(LoadSaveLog f, string key, ref string value, ref bool present)
		{
			if (_reading)
			{
				// found starts true and is updated by GetStringData. A missing key leaves the
				// current value as the fallback.
				bool found = true;
				string s = f.GetStringData(key, ref found);
				if (found)
				{
					value = s;
				}
				// The flag only accumulates: once a key is missing, it stays false for the rest of
				// the category.
				present &= found;
			}
			else
			{
				f.SetStringData(key, value);
			}
		}

		private void Value(LoadSaveLog f, string key, ref int value, ref bool present)
		{
			// Written with the invariant culture so that the parse below reads it back the same
			// way on any system locale.
			string s = value.ToString(CultureInfo.InvariantCulture);
			Value(f, key, ref s, ref present);
			int parsed;
			// Text that is not an integer, such as "12a", keeps the old value and clears present.
			if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed)) value = parsed;
			else present = false;
		}

		private void Value(LoadSaveLog f, string key, ref bool value, ref bool present)
		{
			string s = value ? "true" : "false";
			Value(f, key, ref s, ref present);
			// Only exactly "true" reads as true; "True" or any other text gives false and still
			// counts as present.
			value = s == "true";
		}

		private void Value(LoadSaveLog f, string key, ref float value, ref bool present)
		{
			// The float goes through double, and "R" then writes the widened value: 0.1f is stored
			// as 0.10000000149011612, which the cast back turns into 0.1f again.
			double d = value;
			Value(f, key, ref d, ref present);
			value = (float)d;
		}

		private void Value(LoadSaveLog f, string key, ref double value, ref bool present)
		{
			string s = value.ToString("R", CultureInfo.InvariantCulture);
			Value(f, key, ref s, ref present);
			double parsed;
			if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed)) value = parsed;
			else present = false;
		}

		private void Value(LoadSaveLog f, string key, int[] values, ref bool present)
		{
			string[] parts = new string[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				parts[i] = values[i].ToString(CultureInfo.InvariantCulture);
			}
			string s = string.Join(",", parts);
			Value(f, key, ref s, ref present);
			parts = s.Split(',');
			// A count mismatch clears present, but the entries that are there are still used. With
			// 59 values, the first 59 thresholds are replaced and the last keeps its old value.
			present &= parts.Length == values.Length;
			for (int i = 0; i < values.Length && i < parts.Length; i++)
			{
				int parsed;
				if (int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed)) values[i] = parsed;
				else present = false;
			}
		}
		#endregion
	}
}
