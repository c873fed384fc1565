/*
 * Builds the F4 status query and decodes its reply as text, one character per payload byte.
 */
namespace QUATEVOProtocol
{
	public class F4_FPGAGetDownloadStatusMsg : SS200Msg
	{
		public F4_FPGAGetDownloadStatusMsg() : base()
		{
			Z0Packet packet = this.RequestPacket;
			packet.Header = "F4";
			packet.Payload = new byte[0];
			this.RequestPacket = packet;
		}
		public string Status
		{
			get
			{
				// An empty response payload yields an empty string, which never matches "Success".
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
