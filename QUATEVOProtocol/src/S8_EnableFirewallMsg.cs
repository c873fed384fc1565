/*
 * Builds an "S8" request whose payload is a different fixed 15-character string copied byte by
 * byte, and returns the response as text through Result, one character per byte.
 */
namespace QUATEVOProtocol
{
	/// <summary>
	/// Summary description for S8_EnableFirewallMsg.
	/// </summary>
	public class S8_EnableFirewallMsg : SS200Msg
	{
		public S8_EnableFirewallMsg()
		{
			Z0Packet rp = this.RequestPacket;
			rp.Header = "S8";
			string s = "122333444455555";
			rp.Payload = new byte[15];
			for(int i=0;i<rp.Payload.Length;i++)
			{	
				rp.Payload[i] = (byte)s[i];
			}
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
