using System;
using QUATEVOProtocol;

namespace QUATEVOJobs
{
	/// <summary>
	/// Class containing zone information.
	/// </summary>
	public class Zone
	{
		// Member variables ***************************************************
		private bool _enabled;
		/// <summary>
		/// Units can only be read here, through SpeedRangeUnits; no member of this class changes
		/// it.
		/// </summary>
		private Units _units;
		private int _nearRange;
		private int _farRange;
		private bool _speedEnabled;
		private int _minSpeed;
		private int _maxSpeed;
		private bool _ETAEnabled;
		private float _minETA;
		private float _maxETA;
		/// <summary>
		/// Dynamic density and qualified count are exclusive modes stored in this one flag; see
		/// QualifiedCountEnabled.
		/// </summary>
		private bool _ddEnabled;		// dynamic density enabled
		private int _ddHeadway;			// minimum headway in 1/10's of a second
		private int _ddScaleFactor;		// scaling factor for tuning dynamic density
		private int _ddCapacity;		// % capacity factor
		private int _minQualCnt;
		private int _maxQualCnt;
		private int _discoveryRange;

		// Construction/Destruction *******************************************
		public Zone()
		{
			// Member variables.
			_enabled = false;
			_units = Units.english;
			_nearRange = 0;
			// Defaults bypass the setters, so near range 0 and the zero density values lie outside
			// the limits the setters enforce.
			_farRange = 100;
			_speedEnabled = false;
			_minSpeed = 1;
			_maxSpeed = 100;
			_ETAEnabled = false;
			_minETA = 0;
			_maxETA = 25.5f;
			_ddEnabled = false;
			_ddHeadway = 0;
			_ddScaleFactor = 0;
			_ddCapacity = 0;
			_minQualCnt = 1;
			_maxQualCnt = 25;
		}

		public Zone(Zone zone)
		{
			// Member variables.
			_enabled = zone._enabled;
			_units = zone._units;
			_nearRange = zone._nearRange;
			_farRange = zone._farRange;
			_speedEnabled = zone._speedEnabled;
			_minSpeed = zone._minSpeed;
			_maxSpeed = zone._maxSpeed;
			_ETAEnabled = zone._ETAEnabled;
			_minETA = zone._minETA;
			_maxETA = zone._maxETA;
			// Copies every field, so the copy compares equal under Compare.
			_ddEnabled = zone.DynamicDensityEnabled;
			_ddHeadway = zone._ddHeadway;
			_ddScaleFactor = zone._ddScaleFactor;
			_ddCapacity = zone._ddCapacity;
			_minQualCnt = zone._minQualCnt;
			_maxQualCnt = zone._maxQualCnt;
			_discoveryRange = zone._discoveryRange;
		}

		// Properties *********************************************************
		public bool Enabled
		{
			set
			{
				_enabled = value;
			}
			get
			{
				return _enabled;
			}
		}

		public bool SpeedEnabled
		{
			set
			{
				_speedEnabled = value;
			}
			get
			{
				return _speedEnabled;
			}
		}

		public bool ETAEnabled
		{
			set
			{
				_ETAEnabled = value;
			}
			get
			{
				return _ETAEnabled;
			}
		}
		public bool DynamicDensityEnabled
		{
			set
			{
				_ddEnabled = value;
			}
			get
			{
				return _ddEnabled;
			}
		}
		/// <summary>
		/// Inverse view of _ddEnabled: enabling qualified count turns dynamic density off, and
		/// disabling it turns dynamic density on.
		/// </summary>
		public bool QualifiedCountEnabled
		{
			set
			{
				_ddEnabled = !value;
			}
			get
			{
				return !_ddEnabled;
			}
		}
		/// <summary>
		/// Near-Range value in 5 foot increments.
		/// Minimum value  = 10, Maximum value = 180(extended)/120(standard).
		/// </summary>
		public int NearRange
		{
			set
			{
				// Near range is not checked against far range, so near can end up greater than
				// far.
				_nearRange = value;
				if(_nearRange < 10)
					_nearRange = 10;
				// The upper limit depends on the sensor edition when the value is set; values set
				// earlier are not clamped again if the edition changes.
				if(QUATEVODriver._sensorEdition=="Extended")
				{
					if(_nearRange > 180)
						_nearRange = 180;
				}
				else
				{
					if(_nearRange > 120)
						_nearRange = 120;
				}
			}
			get
			{
				return _nearRange;
			}
		}

		/// <summary>
		/// Far-Range value in 5 foot increments.
		/// Minimum value  = 10, Maximum value = 180(extended)/120(standard).
		/// </summary>
		public int FarRange
		{
			set
			{
				_farRange = value;
				if(QUATEVODriver._sensorEdition=="Extended")
				{
					if(_farRange < 10)
						_farRange = 10;
					if(_farRange > 180)
						_farRange = 180;
				}
				else
				{
					if(_farRange < 10)
						_farRange = 10;
					if(_farRange > 120)
						_farRange = 120;
				}
			}
			get
			{
				return _farRange;
			}
		}

		/// <summary>
		/// Minimum speed in miles per hour.
		/// Valid values are 1..100.
		/// </summary>
		public int MinSpeed
		{
			set
			{
				// Min and max speed are clamped each on its own, so min may exceed max.
				_minSpeed = value;
				if(_minSpeed < 1)
					_minSpeed = 1;
				if(_minSpeed > 100)
					_minSpeed = 100;
			}
			get
			{
				return _minSpeed;
			}
		}

		/// <summary>
		/// Minimum eta in seconds.
		/// Valid values are 0..25.5
		/// </summary>
		public float MinETA
		{
			set
			{
				_minETA = value;
				if(_minETA < 0f)
					_minETA = 0f;
				if(_minETA > 25.5f)
					_minETA = 25.5f;
			}
			get
			{
				return _minETA;
			}
		}

		/// <summary>
		/// Dynamic Density minimum headway in tenths of a second.
		/// Valid values are 0..100.
		/// </summary>
		public int DDHeadway
		{
		    set { _ddHeadway = value;
		          if (_ddHeadway < 0)
			          _ddHeadway = 0;
		          if (_ddHeadway > 100)
			          _ddHeadway = 100;
			}
		    get { return _ddHeadway; }
		}

		/// <summary>
		/// Dynamic Density tuning scaling factor.
		/// Valid values are 1..100.
		/// </summary>
		public int DDScaleFactor
		{
		    set { _ddScaleFactor = value;
		          if (_ddScaleFactor < 1)
			          _ddScaleFactor = 1;
		          if (_ddScaleFactor > 100)
			          _ddScaleFactor = 100;
			}
		    get { return _ddScaleFactor; }
		}

		/// <summary>
		/// Dynamic Density capacity percentage.
		/// Valid values are 1..100.
		/// </summary>
		public int DDCapacity
		{
		    set { _ddCapacity = value;
		          if (_ddCapacity < 1)
			          _ddCapacity = 1;
		          if (_ddCapacity > 100)
			          _ddCapacity = 100;
			}
		    get { return _ddCapacity; }
		}

		/// <summary>
		/// Maximum speed in miles per hour.
		/// Valid values are 1..100.
		/// </summary>
		public int MaxSpeed
		{
			set
			{
				_maxSpeed = value;
				if(_maxSpeed < 1)
					_maxSpeed = 1;
				if(_maxSpeed > 100)
					_maxSpeed = 100;
			}
			get
			{
				return _maxSpeed;
			}
		}
		public float MaxETA
		{
			set
			{
				// The 0..25.5 limit matches MinETA; neither ETA bound is checked against the
				// other.
				_maxETA = value;
				if(_maxETA < 0f)
					_maxETA = 0f;
				if(_maxETA > 25.5f)
					_maxETA = 25.5f;
			}
			get
			{
				return _maxETA;
			}
		}
		/// <summary>
		/// Minimum qualified count value.
		/// Valid values are 0..25.
		/// </summary>
		public int MinQualifiedCount
		{
			set
			{
				_minQualCnt = value;
				if(_minQualCnt < 0)
					_minQualCnt = 0;
				if(_minQualCnt > 25)
					_minQualCnt = 25;
			}
			get
			{
				return _minQualCnt;
			}
		}

		/// <summary>
		/// Maximum qualified count value.
		/// Valid values are 0..25.
		/// </summary>
		public int MaxQualifiedCount
		{
			set
			{
				_maxQualCnt = value;
				if(_maxQualCnt < 0)
					_maxQualCnt = 0;
				if(_maxQualCnt > 25)
					_maxQualCnt = 25;
			}
			get
			{
				return _maxQualCnt;
			}
		}

		public Units SpeedRangeUnits
		{
			get
			{
				return _units;
			}
		}

		public int DiscoveryRange
		{
			set
			{
				// Clamped to 0..900; the constructor leaves it at 0.
				_discoveryRange = value;
				if (_discoveryRange < 0)
					_discoveryRange = 0;
				if(_discoveryRange > 900)
					_discoveryRange = 900;
			}
			get
			{
				return _discoveryRange;
			}
		}

		// Public Methods *****************************************************
		/// <summary>
		/// Compares two zones to determine if they are the same.
		/// </summary>
		/// <returns>True if the zones contain different data, false otherwise.</returns>
		public bool Compare(Zone zone)
		{
			// Returns true when any field differs, the opposite of an equality test; units are not
			// compared.
			bool diff = false;

			if(_enabled != zone.Enabled ||
				_nearRange != zone.NearRange ||
				_farRange != zone.FarRange ||
				_speedEnabled != zone.SpeedEnabled ||
				_minSpeed != zone.MinSpeed ||
				_maxSpeed != zone.MaxSpeed ||
				_ETAEnabled != zone.ETAEnabled ||
				_minETA != zone.MinETA ||
				_maxETA != zone.MaxETA ||
				_ddEnabled != zone.DynamicDensityEnabled ||
				_ddHeadway != zone.DDHeadway ||
				_ddScaleFactor != zone.DDScaleFactor ||
				_ddCapacity != zone.DDCapacity ||
				_minQualCnt != zone.MinQualifiedCount ||
				_maxQualCnt != zone.MaxQualifiedCount ||
				_discoveryRange != zone.DiscoveryRange)
				diff = true;

			return diff;
		}
	}
}
