/*
 * Builds an "S8" request with a fixed five-byte payload and returns the response through Result as
 * text, converting each byte to one character.
 */
namespace QUATEVOProtocol
{
	/// <summary>
	/// Summary description for S8_MuteMultidropIDResponseMsg.
	/// </summary>
	public class S8_MuteMultidropIDResponseMsg : SS200Msg
	{
		public S8_MuteMultidropIDResponseMsg()
		{
			Z0Packet rp = this.RequestPacket;
			rp.Header = "S8";
			rp.Payload = new byte[]{0x42,0x30,0x30,0x46,0x46};
			this.RequestPacket = rp;
		}

		public string Result
		{
			get
			{
				string s = "";
				byte[] p = this.ResponsePacket.Payload;
				for(int i=0;i<p.Length;i++)
				{
					s += ((char)p[i]).ToString();
				}
				return s;
			}
		}
	}
}
