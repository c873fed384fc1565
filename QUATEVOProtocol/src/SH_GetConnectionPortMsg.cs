/*
 * Sends an "SH" request with an empty payload and returns the response through Port as text, one
 * character per byte, or an empty string when the response payload is empty.
 */
namespace QUATEVOProtocol
{
	/// <summary>
	/// Summary description for SH_GetConnectionPortMsg.
	/// </summary>
	public class SH_GetConnectionPortMsg : SS200Msg
	{
		public SH_GetConnectionPortMsg()
		{
			Z0Packet rp = this.RequestPacket;
			rp.Header = "SH";
			rp.Payload = new byte[0];
			this.RequestPacket = rp;
		}
		
		public string Port
		{
			get
			{
				string s = "";
				byte[] p = ResponsePacket.Payload;
				for(int i=0;i<p.Length;i++)
				{
					s += ((char)p[i]).ToString();
				}
				return s;
			}
		}
	}
}
