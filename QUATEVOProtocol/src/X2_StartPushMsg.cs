/*
 * Builds the X2 request: header X2, an empty payload and the default retry count.
 */
namespace QUATEVOProtocol
{
	public class X2_StartPushMsg : SS200Msg
	{
		public X2_StartPushMsg() : base()
		{
			Z0Packet packet = this.RequestPacket;
			packet.Header = "X2";
			packet.Payload = new byte[0];
			this.RequestPacket = packet;
		}
	}
}
