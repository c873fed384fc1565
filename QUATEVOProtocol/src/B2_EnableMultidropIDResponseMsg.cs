/*
 * Builds a B2 request with an empty payload and sets IgnoreTimeout on the message.
 */
using System;
using System.IO.Ports;
using System.Net.Sockets;

namespace QUATEVOProtocol
{
	public class B2_EnableMultidropIDResponseMsg : SS200Msg
	{
		public B2_EnableMultidropIDResponseMsg() 
		{
			Z0Packet p = this.RequestPacket;
			p.Header = "B2";
			p.Payload = new Byte[] {};
			this.RequestPacket = p;
			this.IgnoreTimeout = true;
		}
    }
}
