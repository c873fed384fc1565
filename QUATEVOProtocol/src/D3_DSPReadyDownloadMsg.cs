/*
 * Builds the D3 request, an empty-payload command sent before the DSP packets during upload.
 */
namespace QUATEVOProtocol
{
	public class D3_DSPReadyDownloadMsg : SS200Msg
	{
		public D3_DSPReadyDownloadMsg() : base()
		{
			Z0Packet packet = this.RequestPacket;
			packet.Header = "D3";
			packet.Payload = new byte[0];
			this.RequestPacket = packet;
		}	
	}
}
