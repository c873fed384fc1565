/*
 * Requests one channel's configuration and decodes the 15-byte reply. The constructor sends a
 * single payload byte holding the channel number masked to 0 to 7. Each getter reads
 * ResponsePacket and returns 0, an empty string or false unless the payload is exactly 15 bytes.
 * The layout matches the set message: index, 8 name bytes, config bits, delay and extend as whole
 * and tenths bytes, then maximum duration.
 */
using System;

namespace QUATEVOProtocol
{
	public class SR1_GetChannelConfigMsg : SS200Msg
	{
		//request/response packet constants
		public const int RESPONSE_LENGTH = 15;
		/// <summary>
		/// A byte with this bit set had 128 added so that it would not equal 13, and getters
		/// subtract it back.
		/// </summary>
		private const byte BINARY_FLAG = 128;
		private const byte MSG_TERMINATOR = 13;
		private const byte CHANNEL_MASK = 7;

		//channel index constants
		private const int INDEX_BYTE = 0;

		//channel info constants
		private const int NAME_START_BYTE = 1;
		private const int NAME_LENGTH = 8;
		private const int CONFIG_BYTE = 9;
		private const int DELAY_IP_BYTE = 10;
		private const int DELAY_FP_BYTE = 11;
		private const int EXTEND_IP_BYTE = 12;
		private const int EXTEND_FP_BYTE = 13;
		private const byte CHANNEL_ENABLE_BIT = 0x01;
		private const byte CHANNEL_TYPE_BIT = 0x02;
		private const byte MD_ENABLE_BIT = 0x04;
		private const byte NORMAL_CHANNEL_TYPE_BIT = 0x08;
		private const byte PRIORITY_CHANNEL_TYPE = 0x0A;
		private const byte COUNT_CHANNEL_TYPE_BIT = 0x10;
		private const byte MAX_DURATION_BYTE = 14;
		private const byte DURATION_MIN = 1;
		private const byte DURATION_MAX = 120;

		public SR1_GetChannelConfigMsg(int channel) : base()
		{
			Z0Packet packet = this.RequestPacket;
			packet.Header = "SR1";
			// Keeps only the low three bits, so channel 9 becomes 1.
			int index = (CHANNEL_MASK & (byte)channel);
			if( index == MSG_TERMINATOR )
			{
				index += BINARY_FLAG;
			}
			packet.Payload = new byte[1] { (byte)index };
			this.RequestPacket = packet;
		}

		public int ChannelIndex
		{
			get
			{				
				byte[] payload = this.ResponsePacket.Payload;

				if (payload.Length == RESPONSE_LENGTH)
				{
					return (int)(payload[INDEX_BYTE] & CHANNEL_MASK);
				}
				return 0;
			}
		}
		public string ChannelName
		{
			get
			{
				byte[] payload = this.ResponsePacket.Payload;
				string name = "";

				if (payload.Length == RESPONSE_LENGTH)
				{
					for (int i = NAME_START_BYTE; i < (NAME_START_BYTE + NAME_LENGTH); i++)
					{
						name = name + ((char)payload[i]).ToString();
					}
				}
				// Strips whitespace, then NUL characters, from both ends of the 8 name bytes.
				name = name.Trim().Trim('\0');
				return name;
			}
		}
		public bool ChannelEnable
		{
			get
			{
				byte[] payload = this.ResponsePacket.Payload;

				// Tests bit 0x01 of the config byte; the 128 flag does not affect this test or the
				// MD test on bit 0x04.
				if (payload.Length == RESPONSE_LENGTH && (payload[CONFIG_BYTE] & CHANNEL_ENABLE_BIT ) == CHANNEL_ENABLE_BIT )
				{
					return true;
				}
				return false;
			}
		}
		public int ChannelType
		{
			get
			{
				byte[] payload = this.ResponsePacket.Payload;

				if (payload.Length == RESPONSE_LENGTH)
				{
					// Priority is tested first because 0x0A includes both 0x02 and 0x08, so a
					// config byte of 0x0B reads as 3, not 1.
					if( (payload[CONFIG_BYTE] & PRIORITY_CHANNEL_TYPE)  == PRIORITY_CHANNEL_TYPE)
					{
						return 3;
					}
					if( (payload[CONFIG_BYTE] & CHANNEL_TYPE_BIT) == CHANNEL_TYPE_BIT )
					{
						return 1;
					}
					if( (payload[CONFIG_BYTE] & NORMAL_CHANNEL_TYPE_BIT) == NORMAL_CHANNEL_TYPE_BIT )
					{
						return 2;
					}
					if( (payload[CONFIG_BYTE] & COUNT_CHANNEL_TYPE_BIT) == COUNT_CHANNEL_TYPE_BIT )
					{
						return 4;
					}
				}
				return 0;
			}
		}
		/// <summary>
		/// Adds the whole part and the tenths, so bytes 2 and 5 give 2.5, and an escaped 141 in the
		/// whole byte reads as 13.
		/// </summary>
		public float Delay
		{
			get
			{
				byte[] payload = this.ResponsePacket.Payload;

				if (payload.Length == RESPONSE_LENGTH)
				{
					float temp = 0;
					if( (payload[DELAY_IP_BYTE] & BINARY_FLAG) == BINARY_FLAG )
					{
						temp = (float)(payload[DELAY_IP_BYTE] - BINARY_FLAG);
					}
					else
					{
						temp = (float)(payload[DELAY_IP_BYTE]);
					}
					if( (payload[DELAY_FP_BYTE] & BINARY_FLAG) == BINARY_FLAG )
					{
						temp += ( (float)(payload[DELAY_FP_BYTE] - BINARY_FLAG) ) / 10.0f;
					}
					else
					{
						temp += ( (float)(payload[DELAY_FP_BYTE]) ) / 10.0f;
					}
					return temp;
				}
				return 0;
			}
		}
		public float Extend
		{
			get
			{
				byte[] payload = this.ResponsePacket.Payload;

				if (payload.Length == RESPONSE_LENGTH)
				{
					float temp = 0;
					if( (payload[EXTEND_IP_BYTE] & BINARY_FLAG) == BINARY_FLAG )
					{
						temp = (float)(payload[EXTEND_IP_BYTE] - BINARY_FLAG);
					}
					else
					{
						temp = (float)(payload[EXTEND_IP_BYTE]);
					}
					if( (payload[EXTEND_FP_BYTE] & BINARY_FLAG) == BINARY_FLAG )
					{
						temp += ( (float)(payload[EXTEND_FP_BYTE] - BINARY_FLAG) ) / 10.0f;
					}
					else
					{
						temp += ( (float)(payload[EXTEND_FP_BYTE]) ) / 10.0f;
					}
					return temp;
				}
				return 0;
			}
		}
		/// <summary>
		/// Returns the raw duration byte with the 128 flag removed, so 141 reads as 13.
		/// </summary>
		public int MaxLatched
		{
			get
			{
				byte[] payload = this.ResponsePacket.Payload;

				if (payload.Length == RESPONSE_LENGTH)
				{
					int temp = 0;
					if( (payload[MAX_DURATION_BYTE] & BINARY_FLAG) == BINARY_FLAG )
					{
						temp = payload[MAX_DURATION_BYTE] - BINARY_FLAG;
					}
					else
					{
						temp = payload[MAX_DURATION_BYTE];
					}
					return temp;
				}
				return 0;
			}
		}
		public bool MDEnable
		{
			get
			{
				byte[] payload = this.ResponsePacket.Payload;

				if (payload.Length == RESPONSE_LENGTH && (payload[CONFIG_BYTE] & MD_ENABLE_BIT) == MD_ENABLE_BIT)
				{
					return true;
				}
				return false;
			}
		}
	}
}
