/*
 * Builds a B20 request with an empty payload and sets IgnoreTimeout on the message.
 */
using System;
using System.IO.Ports;
using System.Net.Sockets;

namespace QUATEVOProtocol
{
	public class B20_DisableSimpleProtocolMsg : SS200Msg
	{
		public B20_DisableSimpleProtocolMsg() 
		{
			Z0Packet p = this.RequestPacket;
			p.Header = "B20";
			p.Payload = new Byte[] {}; 
			this.RequestPacket = p;
			this.IgnoreTimeout = true;
		}
    }
}
