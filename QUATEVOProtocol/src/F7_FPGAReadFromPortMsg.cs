/*
 * Builds the F7 request with an empty payload and reads a 4-character port value from the reply.
 */
namespace QUATEVOProtocol
{
	public class F7_FPGAReadFromPortMsg : SS200Msg
	{
		public F7_FPGAReadFromPortMsg() : base()
		{
			Z0Packet packet = this.RequestPacket;
			packet.Header = "F7";
			packet.Payload = new byte[0];
			this.RequestPacket = packet;
		}
		public string Port
		{
			get
			{
				string port = "";
				byte[] payload = this.ResponsePacket.Payload;
				// A reply of any length other than 4 returns an empty string.
				if( payload.Length == 4 )
				{
					for( int i = 0; i < 4; i++ )
					{
						port = port + ((char)payload[i]).ToString();
					}
				}
				return port;
			}
		}
	}
}
