using System;

namespace QUATEVOProtocol
{
	/// <summary>
	/// Summary description for FileTracker.
	/// </summary>
	public class FileTracker
	{
		private DateTime _time;
		private float _speed ;
		private float _distance ;
		private int _id;
		private byte _status ;
		private int _index ;
		private float _discoveryRange;
		public int[] _channelPulseRecorded ;

		public FileTracker(DateTime time, float speed, float distance, int id, byte status, int index, float discovery)
		{
			_time = time;
			_speed = speed;
			_distance = distance;
			_id = id;
			_status = status;
			_index = index;
			_discoveryRange = discovery;
			// Pulse counts for the 8 channels start at zero.
			_channelPulseRecorded = new int[8];

			// initialize array
			for(int i=0; i<8; i++)
			{
				_channelPulseRecorded[i] = 0 ;
			}

		} // end constructor

		// constructor for reading from history file
		public FileTracker(string line, SensorSetupInfo.BeamDirection beamDirection, int distanceToStopBar, bool metric)
		{

			if (line != null)
				line = line.Trim();
			// A null or blank line marks the record invalid with ID -1. All other fields keep
			// their defaults.
			if(line == null || line == "")
			{
				_id = -1 ;
				return ;
			}

			// -1 means the record has no index in a list yet.
			_index = -1 ;
			string[] lineSegments;
			// Runs of spaces produce empty segments, which are skipped. The first six non-empty
			// fields are date, time, id, speed, distance and discovery range; any extra fields are
			// ignored.
			lineSegments = line.Split(' ');
			int timeIndex = -1;
			int dateIndex = -1;
			int idIndex = -1;
			int speedIndex = -1;
			int distanceIndex = -1;
			int discoveryRangeIndex = -1;
	
			int count = 0;
			for(int i=0; i <lineSegments.Length; i++)
			{
				if(lineSegments[i] != "")
				{			
					switch(count)
					{
						case 0 :
							dateIndex = i;
							count++;
							break;
						case 1: 
							timeIndex = i;
							count++;
							break;
						case 2: 
							idIndex = i;
							count++;
							break;
						case 3: 
							speedIndex = i;
							count++;
							break;
						case 4: 
							distanceIndex = i;
							count++;
							break;
						case 5: 
							discoveryRangeIndex = i;
							count++;
							break;
					}
				}
			}

			// set time
			if(dateIndex > -1 && timeIndex > -1)
				_time = new DateTime(
					int.Parse(lineSegments[dateIndex].Substring(0,4)),
					int.Parse(lineSegments[dateIndex].Substring(5,2)),
					int.Parse(lineSegments[dateIndex].Substring(8,2)),
					int.Parse(lineSegments[timeIndex].Substring(0,2)),
					int.Parse(lineSegments[timeIndex].Substring(3,2)),
					int.Parse(lineSegments[timeIndex].Substring(6,2)),
					int.Parse(lineSegments[timeIndex].Substring(9,3))) ;
			

			// set id
			if(idIndex > -1)
				_id = int.Parse(lineSegments[idIndex]);

			// set speed
			if(speedIndex > -1)
			{
				_speed = float.Parse(lineSegments[speedIndex]) ;
				// Metric speed is converted by 0.6214, so 100 becomes 62.14.
				if (metric)
					_speed = _speed *.6214F ;
			}
			// set distance
			if(distanceIndex > -1)
			{
				_distance =  float.Parse(lineSegments[distanceIndex]);
				// Metric distance is scaled by 3.2803, so 10 becomes 32.803. The stop-bar distance
				// is then applied unscaled.
				if (metric)
					_distance = _distance * 3.2803F ;
				// Outbound (up) adds the stop-bar distance and inbound subtracts it. For example, 50
				// with a stop bar of 20 gives 70 outbound and 30 inbound.
				if(beamDirection == SensorSetupInfo.BeamDirection.up)
					_distance = distanceToStopBar + _distance ;
				else
					_distance = _distance - distanceToStopBar  ;
			}

			// discoveryRange
			if(discoveryRangeIndex > -1)
			{
				_discoveryRange =  float.Parse(lineSegments[discoveryRangeIndex]);
				if (metric)
					_discoveryRange = _discoveryRange * 3.2803F ;
			}


			_channelPulseRecorded = new int[8];

			// initialize array
			for(int i=0; i<8; i++)
			{
				_channelPulseRecorded[i] = 0 ;
			}

		} // end constructor


		/// <summary>
		/// Gets and Sets the time of the reading
		/// </summary>
		public DateTime Time
		{
			get{ return _time; }
			set{ _time = value; }
		}
		/// <summary>
		/// Gets an ID;
		/// </summary>
		public int ID
		{
			get{ return _id; }
		}
		/// <summary>
		/// Gets the Speed
		/// </summary>
		public float Speed
		{
			get{ return _speed; }
		}
		/// <summary>
		/// Gets and Sets the Distance
		/// </summary>
		public float Distance
		{
			get{ return _distance; }
			set{ _distance = value ; }
		}
		/// <summary>
		/// Gets and Sets the Status byte
		/// </summary>
		public byte Status
		{
			get{ return _status; }
			set{ _status = value; }
		}
		/// <summary>
		/// gets and sets the Index.
		/// </summary>
		public int Index
		{
			get{ return _index; }
			set{ _index = value ; }
		}
		/// <summary>
		/// Gets and sets the DiscoveryRange
		/// </summary>
		public float DiscoveryRange
		{
			get{ return _discoveryRange; }
			set{ _discoveryRange = value ; }
		}

	}
}
