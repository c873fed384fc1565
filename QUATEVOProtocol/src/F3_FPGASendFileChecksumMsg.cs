/*
 * Builds the F3 request, which carries the 8-character file checksum.
 */
using System;

namespace QUATEVOProtocol
{
	public class F3_FPGASendFileChecksumMsg : SS200Msg
	{
		public F3_FPGASendFileChecksumMsg() : base()
		{
			Z0Packet packet = this.RequestPacket;
			packet.Header = "F3";
			packet.Payload = new byte[8];
			this.RequestPacket = packet;
		}

		public byte[] Checksum
		{
			set
			{
				// Copies only when both arrays hold exactly 8 bytes; otherwise the zeroed payload
				// is kept.
				byte[] payload = this.RequestPacket.Payload;
				if( payload.Length == 8 && value.Length == 8 )
				{
					value.CopyTo(payload, 0);
				}
			}
		}
	}
}
