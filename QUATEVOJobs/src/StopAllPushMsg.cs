/*
 * Builds a Z4 request with message ID 5 and a two-byte payload, which Duration sets and reads high
 * byte first: 300 is stored as 0x01, 0x2C.
 */
using QUATEVOProtocol;

namespace QUATEVOJobs
{
	/// <summary>
	/// StopAllPushMsg is used to stop all Push service,such as statistics,raw weights,etc.
	/// </summary>
	public class StopAllPushMsg : SSXMsg
	{
		public StopAllPushMsg() : base(Protocol.Z4)
		{
			RequestPacket.Payload.MsgID = 5;
			RequestPacket.Payload.Data = new byte[2];
		}

		public int Duration
		{
			set
			{
				byte[] tmp = new byte[2];
				// Only the low 16 bits of value are kept.
				tmp = StoreBytesToBuffer(tmp, 0, 2, value);
				RequestPacket.Payload.Data[0] = tmp[0];
				RequestPacket.Payload.Data[1] = tmp[1];
			}
			get
			{
				if (RequestPacket.Payload == null)
					return -1;
				byte[] tmp = new byte[2] { RequestPacket.Payload.Data[0], RequestPacket.Payload.Data[1] };
				return this.CreateInt(tmp, 0, 2);
			}
		}
	}
}
