/*
 * Builds an S8 request whose 15-byte payload is a fixed ASCII string, copied one character per
 * byte.
 */
using System.IO.Ports;
using System.Net.Sockets;

namespace QUATEVOProtocol
{
	public class S8_UnlockMsg : SS200Msg
	{
		public S8_UnlockMsg()
		{
			Z0Packet p = this.RequestPacket;
			p.Header = "S8";
			string str = "1F2E3D4C5B6A768";
			p.Payload = new byte[15] ;
			for (int i = 0; i < p.Payload.Length; i++)
			{
				p.Payload[i] = (byte)str[i];
			}
			
			this.RequestPacket = p;
		}
	}
}
