/*
 * Builds the F1 request, an empty-payload command sent before the FPGA packets during upload.
 */
namespace QUATEVOProtocol
{
	public class F1_FPGAReadyDownloadMsg : SS200Msg
	{
		public F1_FPGAReadyDownloadMsg() : base()
		{
			Z0Packet packet = this.RequestPacket;
			packet.Header = "F1";
			packet.Payload = new byte[0];
			this.RequestPacket = packet;
		}	
	}
}
