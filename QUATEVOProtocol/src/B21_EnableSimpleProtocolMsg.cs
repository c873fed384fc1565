/*
 * Builds a B21 request with an empty payload and sets IgnoreTimeout on the message.
 */
using System;
using System.IO.Ports;
using System.Net.Sockets;

namespace QUATEVOProtocol
{
	public class B21_EnableSimpleProtocolMsg : SS200Msg
	{
		public B21_EnableSimpleProtocolMsg() 
		{
			Z0Packet p = this.RequestPacket;
			p.Header = "B21";
			p.Payload = new Byte[] {};
			this.RequestPacket = p;
			this.IgnoreTimeout = true;
		}
    }
}
