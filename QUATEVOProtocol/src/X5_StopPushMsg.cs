/*
 * Builds the X5 request: header X5, an empty payload and Retries set to 1.
 */
namespace QUATEVOProtocol
{
	public class X5_StopPushMsg : SS200Msg
	{
		public X5_StopPushMsg() : base()
		{
			Z0Packet packet = this.RequestPacket;
			packet.Header = "X5";
			packet.Payload = new byte[0];
			packet.Retries = 1;
			this.RequestPacket = packet;
		}
	}
}
