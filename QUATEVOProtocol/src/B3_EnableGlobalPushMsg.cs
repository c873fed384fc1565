/*
 * Builds a B3 request with an empty payload and sets IgnoreTimeout on the message.
 */
using System;
using System.IO.Ports;
using System.Net.Sockets;

namespace QUATEVOProtocol
{
	public class B3_EnableGlobalPushMsg : SS200Msg
	{
		public B3_EnableGlobalPushMsg() 
		{
			Z0Packet p = this.RequestPacket;
			p.Header = "B3";
			p.Payload = new Byte[] {};
			this.RequestPacket = p;
			this.IgnoreTimeout = true;
		}
    }
}
