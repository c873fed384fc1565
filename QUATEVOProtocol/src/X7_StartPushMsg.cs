/*
 * Builds the X7 request: header X7, an empty payload and the default retry count.
 */
namespace QUATEVOProtocol
{
	public class X7_StartPushMsg : SS200Msg
	{
		public X7_StartPushMsg() : base()
		{
			Z0Packet packet = this.RequestPacket;
			packet.Header = "X7";
			packet.Payload = new byte[0];
			this.RequestPacket = packet;
		}
	}
}
