/*
 * Builds a Z4 write request with message ID 1 and one data byte.
 */
using LorvoRa;
using QUATEVOProtocol;

namespace QUATEVOJobs
{
	public class Z4IdentifyRackCardsMsg : SSXMsg
	{
		public Z4IdentifyRackCardsMsg() : base(Protocol.Z4)
		{
			RequestPacket.Payload.MsgID = 1;
			RequestPacket.Payload.Access = AccessType.write;
			RequestPacket.Payload.Data = new byte[1];
		}

		public int Duration
		{
			set{
				// Keeps only the low byte: 300 becomes 44.
				RequestPacket.Payload.Data[0] = (byte) value;
			}
			get
			{
				return RequestPacket.Payload.Data[0];
			}
		}
	}
}
