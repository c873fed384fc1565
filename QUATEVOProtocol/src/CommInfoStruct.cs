/*
 * Holds connection status and request counters; QUATEVODriver.SendRequest updates the counts after
 * each request.
 */
using System.Drawing;
using LorvoRa;
using LorvoRa.Time;

namespace QUATEVOProtocol
{
	/// <summary>
	/// Connection state and request statistics for display. QUATEVODriver keeps one shared instance.
	/// </summary>
	public class CommInfoStruct
	{
		public bool			_newInfo;
		public Icon			_statusIcon;
		public CommStatus	_status;
		public string		_deviceId;
		public string		_speed;
		public string		_duration;
		public int			_totalCnt;
		public int			_failCnt;
		/// <summary>
		/// SendRequest computes _failCnt / _totalCnt after incrementing the total, so this is a
		/// fraction: 2 fails of 8 gives 0.25.
		/// </summary>
		public float		_failRate;
		public Timestamp	_connectedTimestamp;

		public CommInfoStruct()
		{
			_status = CommStatus.Disconnected;
			_deviceId = "----";
			_speed = "----- bps";
			_duration = "00:00:00";
			_failCnt = 0;
			_failRate = 0.0f;
			_totalCnt = 0;
			_newInfo = true;
			_connectedTimestamp = new Timestamp();
		}
	}
}
