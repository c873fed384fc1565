/*
 * Builds the D6 status query with 3000 added to AddedTimeout and decodes the reply as text.
 */
namespace QUATEVOProtocol
{
	public class D6_DSPGetDownloadStatusMsg : SS200Msg
	{
		public D6_DSPGetDownloadStatusMsg() : base()
		{
			Z0Packet packet = this.RequestPacket;
			packet.Header = "D6";
			packet.Payload = new byte[0];
			this.RequestPacket = packet;
			this.AddedTimeout = 3000;
		}
		public string Status
		{
			get
			{
				// Turns each response byte into one character; an empty payload gives an empty
				// string.
				byte[] payload = this.ResponsePacket.Payload;
				string status = "";
				if( payload.Length >= 1 )
				{
					for( int i = 0; i < payload.Length; i++ )
					{
						status = status + ((char)payload[i]).ToString();
					}
				}
				return status;
			}
		}
	}
}
