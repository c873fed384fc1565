
namespace QUATEVOProtocol
{
	public class SR0_SetChannelConfigMsg : SS200Msg
	{
		//request/response packet constants
		private const int REQUEST_LENGTH =  15;
		/// <summary>
		/// A payload byte that would equal MSG_TERMINATOR (13) is sent with this flag added, as
		/// 141. Getters and setters subtract the flag before using the byte, and setters add it
		/// back only when the new value is 13.
		/// </summary>
		private const byte BINARY_FLAG = 128;
		private const byte MSG_TERMINATOR = 13;
		/// <summary>
		/// Keeps the low three bits of the index byte, so channels run from 0 to 7.
		/// </summary>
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
		/// <summary>
		/// Clears the three index bits and keeps bits 3 to 7.
		/// </summary>
		private const byte CHANNEL_MASK_INVERT = 0xF8;
		private const byte CHANNEL_ENABLE_BIT = 0x01;
		private const byte CHANNEL_TYPE_BIT = 0x02;
		private const byte MD_ENABLE_BIT = 0x04;
		private const byte NORMAL_CHANNEL_TYPE_BIT = 0x08;
		/// <summary>
		/// Combines 0x02 and 0x08, so type 3 sets both bits, and the getter tests it before testing
		/// either bit alone.
		/// </summary>
		private const byte PRIORITY_CHANNEL_TYPE = 0x0A;
		private const byte COUNT_CHANNEL_TYPE_BIT = 0x10;
		/// <summary>
		/// Setters ignore values outside these ranges and leave the stored bytes as they were.
		/// </summary>
		private const byte DELAY_MIN = 0;
		private const byte DELAY_MAX = 25;
		private const byte EXTEND_MIN = 0;
		private const byte EXTEND_MAX = 25;
		private const byte MAX_DURATION_BYTE = 14;
		private const byte DURATION_MIN = 1;
		private const byte DURATION_MAX = 120;

		/// <summary>
		/// Starts with 15 zero bytes: byte 0 is the channel index, bytes 1 to 8 the name, 9 the
		/// config bits, 10 and 11 the delay whole and tenths, 12 and 13 the extend likewise, and 14
		/// the maximum duration. Every accessor does nothing, or returns a default, unless the
		/// payload is exactly 15 bytes.
		/// </summary>
		public SR0_SetChannelConfigMsg() : base()
		{
			Z0Packet packet = this.RequestPacket;
			packet.Header = "SR0";
			packet.Payload = new byte[REQUEST_LENGTH];
			this.RequestPacket = packet;
		}

		public int ChannelIndex
		{
			get
			{				
				byte[] payload = this.RequestPacket.Payload;

				if (payload.Length == REQUEST_LENGTH)
				{
					return (int)(payload[INDEX_BYTE] & CHANNEL_MASK);
				}
				return 0;
			}
			set
			{
				byte[] payload = this.RequestPacket.Payload;

				if (payload.Length == REQUEST_LENGTH)
				{
					// Removes the flag first so that the bit tests and the terminator check see
					// the plain value.
					if( (payload[INDEX_BYTE] & BINARY_FLAG) == BINARY_FLAG )
					{
						payload[INDEX_BYTE] -= BINARY_FLAG;					
					}
					// Replaces only the low three bits; channel 5 written to a byte of 0x00 gives
					// 0x05.
					if( (payload[INDEX_BYTE] & CHANNEL_MASK) != value )
					{
						payload[INDEX_BYTE] &= CHANNEL_MASK_INVERT;
						payload[INDEX_BYTE] += (byte)value;
					}
					// Runs after the change, so the check sees the final byte.
					if( payload[INDEX_BYTE] == MSG_TERMINATOR )
					{
						payload[INDEX_BYTE] += BINARY_FLAG;
					}
				}
			}
		}
		public string ChannelName
		{
			get
			{
				byte[] payload = this.RequestPacket.Payload;
				string name = "";

				if (payload.Length == REQUEST_LENGTH)
				{
					// Returns all 8 bytes as characters, padding spaces included, with no
					// trimming.
					for (int i = NAME_START_BYTE; i < (NAME_START_BYTE + NAME_LENGTH); i++)
					{
						name = name + ((char)payload[i]).ToString();
					}
				}
				return name;
			}
			set
			{
				byte[] payload = this.RequestPacket.Payload;

				if (payload.Length == REQUEST_LENGTH && value != null)
				{
					int payloadidx = NAME_START_BYTE;
					int nameidx = 0;

					// Writes exactly 8 bytes: longer names are cut and shorter ones are padded
					// with spaces, so "Gate" is stored as "Gate" plus four spaces.
					while( payloadidx < (NAME_START_BYTE + NAME_LENGTH) )
					{
						if( nameidx < value.Length )
						{
							payload[payloadidx] = (byte)value[nameidx];
						}
						else
						{
							payload[payloadidx] = (byte)' ';
						}
						payloadidx++;
						nameidx++;
					}
				}
			}
		}
		public bool ChannelEnable
		{
			get
			{
				byte[] payload = this.RequestPacket.Payload;

				if (payload.Length == REQUEST_LENGTH && (payload[CONFIG_BYTE] & CHANNEL_ENABLE_BIT ) == CHANNEL_ENABLE_BIT )
				{
					return true;
				}
				return false;
			}
			set
			{
				byte[] payload = this.RequestPacket.Payload;

				if (payload.Length == REQUEST_LENGTH)
				{
					if( (payload[CONFIG_BYTE] & BINARY_FLAG) == BINARY_FLAG )
					{
						payload[CONFIG_BYTE] -= BINARY_FLAG;					
					}
					// Adds or removes the bit only when its state differs, so the other config
					// bits stay as they are.
					if( value == true && (payload[CONFIG_BYTE] & CHANNEL_ENABLE_BIT ) != CHANNEL_ENABLE_BIT )
					{
						payload[CONFIG_BYTE] += CHANNEL_ENABLE_BIT;
					}
					if( value == false && (payload[CONFIG_BYTE] & CHANNEL_ENABLE_BIT ) == CHANNEL_ENABLE_BIT )
					{
						payload[CONFIG_BYTE] -= CHANNEL_ENABLE_BIT;
					}
					// Enable 0x01, MD 0x04 and normal type 0x08 together make 13, which is sent as
					// 141.
					if( payload[CONFIG_BYTE] == MSG_TERMINATOR )
					{
						payload[CONFIG_BYTE] += BINARY_FLAG;
					}
				}
			}
		}

		public int ChannelType
		{
			get
			{
				byte[] payload = this.RequestPacket.Payload;

				if (payload.Length == REQUEST_LENGTH)
				{
					// Priority is tested first because 0x0A contains both 0x02 and 0x08, which
					// would otherwise read as 1; with no type bits set the result is 0.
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
			set
			{
				byte[] payload = this.RequestPacket.Payload;

				if (payload.Length == REQUEST_LENGTH)
				{
					if ((payload[CONFIG_BYTE] & BINARY_FLAG) == BINARY_FLAG)
					{
						payload[CONFIG_BYTE] -= BINARY_FLAG;
					}
					// Bits 0x02, 0x08 and 0x10 are cleared, and a value outside 1 to 4 leaves
					// the type cleared.
					payload[CONFIG_BYTE] &= unchecked((byte)(~CHANNEL_TYPE_BIT));
					payload[CONFIG_BYTE] &= unchecked((byte)(~NORMAL_CHANNEL_TYPE_BIT));
					payload[CONFIG_BYTE] &= unchecked((byte)(~COUNT_CHANNEL_TYPE_BIT));
					if ( value == 1 )
					{
						payload[CONFIG_BYTE] += CHANNEL_TYPE_BIT;
					}
					else if ( value == 2 )
					{
						payload[CONFIG_BYTE] += NORMAL_CHANNEL_TYPE_BIT;
					}
					else if ( value == 3 )
					{
						// Sets both 0x02 and 0x08, which the getter reports as 3.
						payload[CONFIG_BYTE] |= PRIORITY_CHANNEL_TYPE;
					}
					else if ( value == 4 )
					{
						payload[CONFIG_BYTE] |= COUNT_CHANNEL_TYPE_BIT;
					}
					if (payload[CONFIG_BYTE] == MSG_TERMINATOR)
					{
						payload[CONFIG_BYTE] += BINARY_FLAG;
					}
				}
			}
		}
		public float Delay
		{
			get
			{
				byte[] payload = this.RequestPacket.Payload;

				if (payload.Length == REQUEST_LENGTH)
				{
					float temp = 0;
					// Subtracts the flag from each byte and then adds the tenths, so bytes 141 and
					// 5 read as 13.5.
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
			set
			{
				byte[] payload = this.RequestPacket.Payload;

				if (payload.Length == REQUEST_LENGTH && value >= DELAY_MIN && value <= DELAY_MAX )
				{
					// 13.0 gives 130 tenths, so the whole byte is 13 and gets escaped to 141,
					// while the tenths byte is 0.
					int tenths = (int)(value * 10.0f + 0.5f);
					payload[DELAY_IP_BYTE] = (byte)(tenths / 10);
					// Rounded to the nearest tenth. For example, 2.34 is stored as 2 and 3.
					payload[DELAY_FP_BYTE] = (byte)(tenths % 10);
					if( payload[DELAY_IP_BYTE] == MSG_TERMINATOR )
					{
						payload[DELAY_IP_BYTE] += BINARY_FLAG;
					}
					if( payload[DELAY_FP_BYTE] == MSG_TERMINATOR )
					{
						payload[DELAY_FP_BYTE] += BINARY_FLAG;
					}
				}
			}
		}
		public float Extend
		{
			get
			{
				byte[] payload = this.RequestPacket.Payload;

				if (payload.Length == REQUEST_LENGTH)
				{
					float temp = 0;
					// Decoded like Delay: the whole byte plus the tenths byte divided by 10, with
					// flags removed.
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
			set
			{
				byte[] payload = this.RequestPacket.Payload;

				if (payload.Length == REQUEST_LENGTH && value >= EXTEND_MIN && value <= EXTEND_MAX)
				{
					// Same conversion as Delay: 0.96 becomes 10 tenths and is stored as 1 and 0.
					int tenths = (int)(value * 10.0f + 0.5f);
					payload[EXTEND_IP_BYTE] = (byte)(tenths / 10);
					payload[EXTEND_FP_BYTE] = (byte)(tenths % 10);
					if( payload[EXTEND_IP_BYTE] == MSG_TERMINATOR )
					{
						payload[EXTEND_IP_BYTE] += BINARY_FLAG;
					}
					if( payload[EXTEND_FP_BYTE] == MSG_TERMINATOR )
					{
						payload[EXTEND_FP_BYTE] += BINARY_FLAG;
					}
				}
			}
		}
		public int MaxLatched
		{
			get
			{
				byte[] payload = this.RequestPacket.Payload;

				if (payload.Length == REQUEST_LENGTH)
				{
					int temp = 0;
					// Strips the flag, so a stored 141 reads as 13.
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
			set
			{
				byte[] payload = this.RequestPacket.Payload;

				// Accepts only 1 to 120; the value is stored as a single byte and 13 is escaped to
				// 141.
				if (payload.Length == REQUEST_LENGTH && value >= DURATION_MIN && value <= DURATION_MAX )
				{
					payload[MAX_DURATION_BYTE] = (byte)value;
					if( payload[MAX_DURATION_BYTE] == MSG_TERMINATOR )
					{
						payload[MAX_DURATION_BYTE] += BINARY_FLAG;
					}
				}
			}
		}
		public bool MDEnable
		{
			get
			{
				byte[] payload = this.RequestPacket.Payload;

				if (payload.Length == REQUEST_LENGTH && (payload[CONFIG_BYTE] & MD_ENABLE_BIT) == MD_ENABLE_BIT)
				{
					return true;
				}
				return false;
			}
			set
			{
				byte[] payload = this.RequestPacket.Payload;

				if (payload.Length == REQUEST_LENGTH)
				{
					if( (payload[CONFIG_BYTE] & BINARY_FLAG) == BINARY_FLAG )
					{
						payload[CONFIG_BYTE] -= BINARY_FLAG;					
					}
					// Changes bit 0x04 only when its state differs, leaving the type and enable
					// bits alone.
					if( value == true && (payload[CONFIG_BYTE] & MD_ENABLE_BIT) != MD_ENABLE_BIT )
					{
						payload[CONFIG_BYTE] += MD_ENABLE_BIT;
					}
					if( value == false && (payload[CONFIG_BYTE] & MD_ENABLE_BIT) == MD_ENABLE_BIT )
					{
						payload[CONFIG_BYTE] -= MD_ENABLE_BIT;
					}
					if( payload[CONFIG_BYTE] == MSG_TERMINATOR )
					{
						payload[CONFIG_BYTE] += BINARY_FLAG;
					}
				}
			}
		}
	}
}
