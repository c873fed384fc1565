/*
 * Builds the F5 request: header F5, an empty payload and the default retry count.
 */
namespace QUATEVOProtocol
{
	public class F5_FPGAReloadMsg : SS200Msg
	{
		public F5_FPGAReloadMsg() : base()
		{
			Z0Packet packet = this.RequestPacket;
			packet.Header = "F5";
			packet.Payload = new byte[0];
			this.RequestPacket = packet;
		}
	}
}
