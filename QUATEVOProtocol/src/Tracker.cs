using System;
using System.Drawing;

namespace QUATEVOProtocol
{
	#region TrackerHLMode
	///<summary>
	/// TrackerHLMode
	///<para />
	/// Highlight Mode specifies behaivior of highlight on any given
	/// Tracker display
	///</summary>
	public enum TrackerHLMode
	{
		///<summary>
		/// Off.  Never show highlight.
		///</summary>
		off,
		///<summary>
		/// Highlight will evaluate normally, either on or off.
		///</summary>
		discrete,
		///<summary>
		/// Highlight remain "on" once tripped until reset.
		///</summary>
		latch,
		///<summary>
		/// The highlights the verification screens and the roadway draw: alert (a), alert in
		/// priority (ap), per zone 0-3 by filter, violations, wrong way, and the tracker points.
		///</summary>
		none = off,
		a = latch + 1, ap,
		azone0, azone1, azone2, azone3,
		apZone0, apZone1, apZone2, apZone3,
		allZone0, allZone1, allZone2, allZone3,
		etaZone0, etaZone1, etaZone2, etaZone3,
		speedZone0, speedZone1, speedZone2, speedZone3,
		etaSpeedZone0, etaSpeedZone1, etaSpeedZone2, etaSpeedZone3,
		alertEtaZone0, alertEtaZone1, alertEtaZone2, alertEtaZone3,
		alertSpeedZone0, alertSpeedZone1, alertSpeedZone2, alertSpeedZone3,
		qualifyViolation, etaViolation, speedViolation, wrongWayDown,
		tp10, tp10Down, tp10Up, tp10till4,
		tpV, tpVDown, tpVUp, tpVtill4,
		tentpV10, tentpV10Down, tentpV10Up, tentpV10till4,
		tpS, tpSDown, tpSUp, tpStill4,
		tentpVS, tentpVSDown, tentpVSUp, tentpVStill4,
		t10, t10Down, t10Up, t10till4,
		tentpV, tentpVSDir, tentpVSDir2, tentpVSDir3, tentpVSDir4,
		detection
	};
	#endregion
	#region Tracker
	/// <summary>
	/// Tracker class
	/// Provides a standard tracker object that SS200 messages can 
	/// generate to track vehicles through their data collection area.
	/// </summary>
	public class Tracker
	{
		#region constants - bits for the status byte we received from the sensor
		/// <summary>
		/// Bits 6-7 of the status byte hold a discovery index, not flags; see
		/// TRACKER_STATUS_DISCOVERY.
		/// </summary>
		public const int TRACKER_STATUS_HIGHLIGHT		= 0x20; // 00100000; // this will only get returned for XJ command
		public const int TRACKER_STATUS_APPROACHING    = 0x10; // 00010000;
		public const int TRACKER_STATUS_DIRECTION		= 0x08; // 00001000;
		public const int TRACKER_STATUS_ESTABLISHED    = 0x04; // 00000100;
		public const int TRACKER_STATUS_NEWLY_ESTABLISHED = 0x02; // 00000010;
		public const int TRACKER_STATUS_ACTIVE         = 0x01; // 00000001;
		public const int TRACKER_STATUS_DISCOVERY = 0xC0; // 11000000
		#endregion

		#region private variables for holders of incoming information
		private TrackerHLMode _hlMode;
		private bool _highlight;
		private bool _approaching;
		private bool _correctDirection;
		private bool _established;
		private bool _newlyEstablished;
		private bool _active;
		private int _distance;
		private int _distanceToStopbar;
		private int _speed;
		private int _id;
		private Color _color;
		private string _qualCountStr;
		private int _qualifiedCount;
		private bool _usingDynamicDensity;
		private int _discoveryRange;
		private string _priorityLevelStr;
		private int _priorityLevel;
		#endregion

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="status">Status byte 'A' in all track file data sets with format:<para />
		///    Bit 0 (128): status_generic (for internal use only - maintained for all trackers) OR Qual Count (reported in extended tracker status - ignore) <para />
		///    Bit 1 (64): status_generic (for internal use only - maintained for all trackers) OR Qual Count 		(reported in extended tracker status - ignore) <para />
		///    Bit 2 (32): Tracker Highlights  								(reported in extended tracker status - ignore) <para />
		///    Bit 3 (16): Tracker is approaching sensor (on true, leaving false) (reported in extended tracker status - ignore) <para />
		///    Bit 4 (8): Correct Direction (true = going toward sensor, false = going away from sensor) <para />
		///    Bit 5 (4): Tracker established (by target zones, applies to both tracks and zone calls) <para />
		///    Bit 6 (2): Tracker newly established (applies to both tracks and zone calls)<para />
		///    Bit 7 (1): Tracker active (false indicates new tracker, or invalid tracked location = 255) <para />
		///    </param>
		/// <param name="distance">
		/// Distance Byte 'B' in the 3-byte track movement from the track file.
		/// Each bin is 5 feet, which gives a max tracking range of 1275 feet.
		/// <para />
		/// Note that each bin will report approximately 5' worth of measurements.
		/// There is a control in the data unit to tailor the bin size to suit different traffic environments.  The 
		/// factory default is to have 256 measurement bins at a resolution of 5' per bin.  An optional gating box
		/// is normally used by the sensor to remove objects outside of the traffic's path.  All objects detected
		/// outside of this gating box are ignored for all tracking and measurement calculations.
		/// </param>
		/// <param name="speed">speed Byte 'C' in the 3-byte track movement from the track file</param>
		public Tracker(byte status, byte distance, byte speed)
		{
			// Starts with no id. The track file message assigns the real id only when it has the
			// extended reply.
			_id = -1;
			_highlight = false;
			_hlMode = TrackerHLMode.off;
			if ((status & TRACKER_STATUS_HIGHLIGHT) == TRACKER_STATUS_HIGHLIGHT)
				_highlight = true;
			_color = Color.Cyan;

			_approaching = false;
			if ((status & TRACKER_STATUS_APPROACHING) == TRACKER_STATUS_APPROACHING)
				_approaching = true;

			_correctDirection = false;
			if ((status & TRACKER_STATUS_DIRECTION) == TRACKER_STATUS_DIRECTION)
				_correctDirection = true;

			_established = false;
			if ((status & TRACKER_STATUS_ESTABLISHED) == TRACKER_STATUS_ESTABLISHED)
				_established = true;

			_newlyEstablished = false;
			if ((status & TRACKER_STATUS_NEWLY_ESTABLISHED) == TRACKER_STATUS_NEWLY_ESTABLISHED)
				_newlyEstablished = true;

			_active = false;
			if ((status & TRACKER_STATUS_ACTIVE) == TRACKER_STATUS_ACTIVE)
				_active = true;

			// A distance byte of 0 stays 0. Otherwise bins are 5 feet, so bin 40 is 200 feet.
			_distance = 0;
			// distance is not valid if tracker is not active
			if (distance != 0)
				_distance = distance * 5;

			_speed = speed;

			// Uses the stop-bar offset from the shared driver setup as it is at construction time.
			// Later setup changes do not update existing trackers.
			_distanceToStopbar = _distance + QUATEVODriver._sensorSetupInfo._distanceToStopBar;

			_qualCountStr = "- - -";
			_qualifiedCount = 0;

			// THIS IS CURRENTLY NOT WORKING SO KEEPING DEFAULT TO FALSE BY NOT STORING ANYTHING AND NEVER INITIALIZING
			// THE VARIABLE TO TRUE.
			_usingDynamicDensity = false;

			_priorityLevelStr = "- - -";
			_priorityLevel = 0;

			// bits 6 and 7
			int discoveryIndex = (status & TRACKER_STATUS_DISCOVERY) >> 6;
			// This field is always 0 here, since nothing has set it yet. The block therefore
			// always runs, and it may be overwritten later through the DiscoveryRange setter.
			if (_discoveryRange == 0)
			{
				if (_active)
					_discoveryRange = _distance + QUATEVODriver._sensorSetupInfo._distanceToStopBar;
				// Raises the range to at least the configured range plus the stop-bar offset.
				if ((discoveryIndex > 0) && _discoveryRange < QUATEVODriver._chDiscoveryRanges[discoveryIndex-1] + QUATEVODriver._sensorSetupInfo._distanceToStopBar)
				{
					_discoveryRange = QUATEVODriver._chDiscoveryRanges[discoveryIndex-1] + QUATEVODriver._sensorSetupInfo._distanceToStopBar;
				}
			}


		}

		#region Properties for class variables

		/// <summary>
		/// Is Track Active
		/// </summary>
		public bool Active{get{return _active;}}		
		
		/// <summary>
		/// Is Track Approaching Stopbar
		/// </summary>
		public bool AproachingSensor{get{return _approaching;}}		
		
		/// <summary>
		/// whether the target is moving in the correct direction
		/// as defined by the sensor setup info
		/// </summary>
		public bool CorrectDirection {get {return _correctDirection;}}

		/// <summary>
		/// Whether the target is established
		/// </summary>
		public bool Established{get{return _established;}}		
		
		/// <summary>
		/// Whether track is highlighted (XJ command only)
		///  The sensor runs an algorithm to automatically match the highlighted tracker with
		///  the tracker for the direction appropriate for the channel.  A channel must be highlighted
		///  in order for its matching tracker to show as highlighted.
		/// </summary>
		public bool Highlight{get{return _highlight;}}	
			
		/// <summary>
		/// Highlight mode.
		/// </summary>
		public TrackerHLMode HighlightMode
		{
			get{return _hlMode;}
			set{_hlMode = value;}
		}

		/// <summary>
		/// Whether Tracker is newly established
		/// </summary>
		public bool NewlyEstablished{get{return _newlyEstablished;}}   		

		/// <summary>
		/// Tracker ID number
		/// </summary>
		public int ID
		{
			get{return _id;}
			// Values above 99999 wrap to 1, so displayed ids stay within five digits.
			set
			{
				_id = value;
				if (_id > 99999)
				{
					_id = 1;
				}
			}
		}

		//bin that the target is currently in
		public int Bin{get{return _distance/5;}}
	
		/// <summary>
		/// speed in mph
		/// </summary>
		public int Speed{get{return _speed;}}

		//convert the speed from miles per hour to kilometers per hour
		public float MetricSpeed
		{
			// Rounds to one decimal place: 30 mph gives 48.27 + 0.5 = 48.77, times 10 truncated to
			// 487, shown as 48.7. The extra 0.5 shifts the rounding by half a unit, not by half a
			// tenth.
			get{return (int)((_speed * 1.609f + 0.5)*10)/10f;}
		}
	
		/// <summary>
		/// Estimated Time to Arrival
		/// </summary>
		public float ETA
		{
			// The value is truncated to tenths. Example: 200 feet at 30 mph gives 200/30*0.682 =
			// 4.546, shown as 4.5. A stopped tracker (speed 0) has no ETA, -1, like any
			// negative value, except departing traffic past the stop bar, which gives 0.
			get
			{
				/*MPH / .682 = feet per second*/
				/*distanceToStopbar / feetPerSecond = second to stopbar*/
				if (_speed == 0)
					return (QUATEVODriver._sensorSetupInfo._trafficDirection == SensorSetupInfo.TrafficDirection.departing && _distanceToStopbar >= 0) ? 0 : -1f;
				int ret = (int)(((float)_distanceToStopbar / (float)_speed * .682f)*10);

				// For departing traffic, a positive stop-bar distance means an ETA of 0, and a
				// negative result is flipped to positive.
				if (QUATEVODriver._sensorSetupInfo._trafficDirection == SensorSetupInfo.TrafficDirection.departing)
				{
					if (_distanceToStopbar >= 0)
					{
						return 0;
					}

					if (ret < 0)
					{
						ret = 0 - ret;
					}
				}
				return ret / 10f;
			}
		}

		//distance to the sensor
		public int DistanceToSensor{get{return _distance;}}
		
		//distance to the stopbar
		public int DistanceToStopbar{get{return _distanceToStopbar;}}


		//distance from sensor in metric units
		public float MetricDistance
		{
			// Converts feet to metres at 0.3048, using the same one-decimal truncation as
			// MetricSpeed.
			get{return (int)((_distance * .3048f + 0.5)*10)/10f;}
		}

		//distance to the stopbar in metric units
		public float MetricDistanceToStopbar
		{
			get{return (int)((_distanceToStopbar * .3048f + 0.5)*10)/10f;}
		}

		/// <summary>
		/// Qualified Count String
		/// </summary>
		public string QualifiedCountString{get{return _qualCountStr;}set{_qualCountStr = value;}}

		/// <summary>
		/// Qualified Count Int
		/// </summary>
		public int QualifiedCount{get{return _qualifiedCount;}set{_qualifiedCount = value;}}

		/// <summary>
		/// UsingDynamicDensity
		/// </summary>
		public bool UsingDynamicDensity{get{return _usingDynamicDensity;}set{_usingDynamicDensity = value;}}

		/// <summary>
		/// DiscoveryRange
		/// </summary>
		public int DiscoveryRange{get{return _discoveryRange;}set{_discoveryRange = value;}}

		/// <summary>
		/// MetricDiscoveryRange
		/// </summary>
		public float MetricDiscoveryRange{get{return (int)((_discoveryRange * .3048f + 0.5)*10)/10f;}}

		/// <summary>
		/// PriorityLevelString
		/// </summary>
		public string PriorityLevelString{get{return _priorityLevelStr;}set{_priorityLevelStr = value;}}

		/// <summary>
		/// PriorityLevel
		/// </summary>
		public int PriorityLevel{get{return _priorityLevel;}set{_priorityLevel = value;}}
 
		#endregion
	}
	#endregion
}
