/*
 * Builds the F6 request with an 8-byte payload, where Port fills bytes 0 to 3 and Value fills
 * bytes 4 to 7.
 */
namespace QUATEVOProtocol
{
	public class F6_FPGAWriteToPortMsg : SS200Msg
	{
		public F6_FPGAWriteToPortMsg() : base()
		{
			Z0Packet packet = this.RequestPacket;
			packet.Header = "F6";
			packet.Payload = new byte[8];
			this.RequestPacket = packet;
		}

		public string Port
		{
			set
			{
				Z0Packet packet = this.RequestPacket;
				// Each setter writes at most 4 characters as bytes; shorter strings leave the
				// remaining bytes unchanged, and those start at zero.
				for( int i = 0; i < value.Length && i < 4; i++ )
				{
					packet.Payload[i] = (byte)value[i];
				}
				this.RequestPacket = packet;
			}
		}

		public string Value
		{
			set
			{
				Z0Packet packet = this.RequestPacket;
				for( int i = 0; i < value.Length && i < 4; i++ )
				{
					packet.Payload[i + 4] = (byte)value[i];
				}
				this.RequestPacket = packet;
			}
		}
	}
}
