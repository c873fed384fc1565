/*
 * Defines two reset requests: one with header D0Default that keeps the payload the base packet
 * supplies, and one with header D0 and an empty payload.
 */
using System.IO.Ports;
using System.Net.Sockets;

namespace QUATEVOProtocol
{
	#region D0_ResetDefaultsMsg
	public class D0_ResetDefaultsMsg : SS200Msg
	{
		public D0_ResetDefaultsMsg()
		{
			Z0Packet p = this.RequestPacket;
			p.Header = "D0Default";
			this.RequestPacket = p;
      
		}

	}
	#endregion

	#region D0_ResetMsg
	public class D0_ResetMsg : SS200Msg
	{
		public D0_ResetMsg()
		{
			Z0Packet p = this.RequestPacket;
			p.Header = "D0";
			p.Payload = new byte[] {};
			this.RequestPacket = p;
      
		}

	}
	#endregion
}
