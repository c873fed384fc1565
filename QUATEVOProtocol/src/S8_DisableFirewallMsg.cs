/*
 * Builds an "S8" request whose payload is a fixed 15-character string copied byte by byte, and
 * returns the response as text through Result, one character per byte.
 */
namespace QUATEVOProtocol
{
	/// <summary>
	/// Summary description for S8_DisableFirewallMsg.
	/// </summary>
	public class S8_DisableFirewallMsg : SS200Msg
	{
		public S8_DisableFirewallMsg()
		{
			Z0Packet rp = this.RequestPacket;
			rp.Header = "S8";
			string s = "1F2E3D4C5B6A798";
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
