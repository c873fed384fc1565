/*
 * Builds an S0 request with an empty payload and extra timeout, then reads the response payload by
 * fixed offsets. Each text field is copied byte by byte into a string, but only when the payload
 * reaches at least one byte past the field's end; otherwise the field is empty. Byte 150 is a
 * control byte of bit flags that the IDBC properties decode, most of them only when bit 7 is set.
 * Bytes 152 and 154 hold baud-rate codes.
 */
using System;
using WxCommunication;

namespace QUATEVOProtocol
{
	/// <summary>
	/// Get Config Settings 0
	/// </summary>
	public class S0_GetConfigSettingsMsg : SS200Msg
	{
		public S0_GetConfigSettingsMsg() // DC Packet (noData) : S0_GetConfigSettings
		{
			Z0Packet p = this.RequestPacket;
			p.Header = "S0";
			p.Payload = new Byte[] {};
			this.RequestPacket = p;
			this.AddedTimeout = 3000;
		}
        public string SerialNumber  // unit serial number 
        {
            get
            {
				string s = "";
				Byte[] b = this.ResponsePacket.Payload; // ASCII string 16 bytes

				// msg
				if (b.Length > (17-1))
				{
					// Reads bytes 0-15 and needs at least 17 bytes.
					for (int i=0; i < 16; i++)
						s += ((char)b[i]).ToString();
				}
				return s;
            }
        }

		public string RTMSID // ASCII 4 Chars AB00-FF00
		{
			get
			{
				string s = "" ;
				Byte[] b = this.ResponsePacket.Payload;

				// msg
				if (b.Length > (67 - 1))
				{
					// Reads bytes 62-65. The fields after it follow in order: MultiDropID at
					// 66-69, SpeedTag at 70-75, Orientation at 76-77, Location at 78-109,
					// Description at 110-141 and TimeInterval at 142-149.
					for (int i = 62; i < 66; i++)
					{
						s += ((char)b[i]).ToString();
					}
				}
				return s;
			}

		}

		public string MultiDropID // ASCII 4 Chars AB00-FF00
		{
			get
			{
				string s = "" ;
				Byte[] b = this.ResponsePacket.Payload;

				// msg
				if (b.Length > (71 - 1))
				{
					for (int i = 66; i < 70; i++)
					{
						s += ((char)b[i]).ToString();
					}
				}
				return s;
			}

		}
		public string SpeedTag // speed tag name
		{
			get
			{
				string s = "" ;
				Byte[] b = this.ResponsePacket.Payload;

				// msg
				if (b.Length > (77 - 1))
				{
					for (int i = 70; i < 76; i++)
					{
						s += ((char)b[i]).ToString();
					}
				}
				return s;
			}

		}
		public string Orientation // ASCII 2 chars 
		{
			get
			{
				string s = "" ;
				Byte[] b = this.ResponsePacket.Payload;

				// msg
				if (b.Length > (79 - 1))
				{
					for (int i = 76; i < 78; i++)
					{
						s += ((char)b[i]).ToString();
					}
				}
				return s;
			}

		}
		public string Location // ASCII 32 chars 
		{
			get
			{
				string s = "" ;
				Byte[] b = this.ResponsePacket.Payload;

				// msg
				if (b.Length > (111-1))
				{
					for (int i = 78; i < 110; i++)
					{
						s += ((char)b[i]).ToString();
					}
				}
				return s;
			}
		}
		public string Description // ASCII 32 chars 
		{
			get
			{
				string s = "" ;
				Byte[] b = this.ResponsePacket.Payload;

				// msg
				if (b.Length > (143-1))
				{
					for (int i = 110; i < 142; i++)
					{
						s += ((char)b[i]).ToString();
					}
				}
				return s;
			}
		}
		public string TimeInterval //ASCII 8 chars 'TTTT.TTT'
		{
			get
			{
				string s = "" ;
				Byte[] b = this.ResponsePacket.Payload;

				// msg
				if (b.Length > (151-1))
				{
					for (int i = 142; i < 150; i++)
					{
						s += ((char)b[i]).ToString();
					}
				}
				return s;
			}

		}
		/// <summary>
		/// Returns the raw control byte at offset 150, or 0 for a short payload, which the IDBC
		/// properties below read as every flag clear.
		/// </summary>
		public byte IntervalDataBufferControl
		{
			get
			{
				Byte[] b = this.ResponsePacket.Payload;
				// msg
				if (b.Length > (151 - 1))
				{
					return (b[150]);
				}
				else // error
					return (0);}
		}
		/// <summary>
		/// Bit 7 set means binary encoding. When it is clear, MemoryOverwrite and DataRecovery
		/// report false, and DataRetrieval and XDRetrieval report "n/a".
		/// </summary>
		public bool IDBC_BinaryEncoding   // bit 7
		{
			get
			{
				byte b = IntervalDataBufferControl;
				if (b == 0)
					return (false);
				else
				{
					if (((b >> 7) & 1) == 1)
						return (true);
				}
				return (false);
			}
		}
		public bool IDBC_FlashBuffering     // bit 0
		{
			get
			{
				byte b = IntervalDataBufferControl;
				if (b == 0)
					return (false);
				else
				{
					// Unlike bits 1-3, bit 0 is read whether or not bit 7 is set, so 0x01 gives
					// true.
					if ((b & 1) == 1)
						return (true);
				}
				return (false);
			}
		}
		public bool IDBC_MemoryOverwrite  // bit 1
		{
			get
			{
				byte b = IntervalDataBufferControl;
				// Bit 1 is read only when bit 7 is set, so 0x82 gives true and 0x02 gives false.
				if (IDBC_BinaryEncoding == false)
					return (false);
				else
				{
					if (((b >> 1) & 1) == 1)
						return (true);
				}
				return (false);
			}
		}
		public bool IDBC_DataRecovery  // bit 2
		{
			get
			{
				byte b = IntervalDataBufferControl;
				if (IDBC_BinaryEncoding == false)
					return (false);
				else
				{
					if (((b >> 2) & 1) == 1)
						return (true);
				}
				return (false);
			}
		}
		public string IDBC_DataRetrieval // bit 3
		{
			get
			{
				byte b = IntervalDataBufferControl;
				if (IDBC_BinaryEncoding == true)
				{
					// With bit 7 set, bit 3 picks the order: 0x88 gives "oldest" and 0x80 gives
					// "newest".
					if (((b >> 3) & 1) == 1)
						return ("oldest");
					else
						return ("newest");
				}
				return ("n/a");
			}
		}
		public string IDBC_XDRetrieval // bits 4, 5 
		{
			get
			{
				byte b = IntervalDataBufferControl;
				if (IDBC_BinaryEncoding == true)
				{
					// Masks bits 4 and 5. For example 0x90 keeps 0x10 and gives "FLASH only",
					// while 0x00 and 0x30 both give "FLASH and SRAM".
					if ((b & 48) == 0x00) // 48=110000 : bits (0)4,(0)5
						return ("FLASH and SRAM");
					if ((b & 48) == 0x10) // 48=110000 : bits (1)4,(0)5
						return ("FLASH only");
					if ((b & 48) == 0x20) // 48=110000 : bits (0)4,(1)5
						return ("SRAM only");
					if ((b & 48) == 0x30) // 48=110000 : bits (1)4,(1)5
						return ("FLASH and SRAM");
				}
				else
					return ("n/a");
				return ("unknown");
			}
		}

		/// <summary>
		/// reading baud rate
		/// </summary>
		public SerialComm.Baud RS232_BaudRate
		{
			get
			{
				// The value 999999 stays when the payload is shorter than 156 bytes or byte 152 is
				// not a character from '0' to '7'.
				SerialComm.Baud baud = (SerialComm.Baud)999999;
				Byte[] b = this.ResponsePacket.Payload;
				// msg
				if (b.Length > (156-1))
				{
					char c = ((char)b[152]);
					// Codes '0' to '7' map in order to 9600 through 921600, so '4' gives 115200.
					if (c == '0')
						baud = (SerialComm.Baud)9600;
					if (c == '1')
						baud = (SerialComm.Baud)19200;
					if (c == '2')
						baud = (SerialComm.Baud)38400;
					if (c == '3')
						baud = (SerialComm.Baud)57600;
					if (c == '4')
						baud = (SerialComm.Baud)115200;
					if (c == '5')
						baud = (SerialComm.Baud)230400;
					if (c == '6')
						baud = (SerialComm.Baud)460800;
					if (c == '7')
						baud = (SerialComm.Baud)921600;
				}
				return (baud);
			}
		}
		public SerialComm.Baud RS485_BaudRate
		{
			get
			{
				SerialComm.Baud baud = (SerialComm.Baud)999999;
				Byte[] b = this.ResponsePacket.Payload;
				// msg
				if (b.Length > (156-1))
				{
					// Uses the same code table as RS232_BaudRate, read from byte 154.
					char c = ((char)b[154]);
					if (c == '0')
						baud = (SerialComm.Baud)9600;
					if (c == '1')
						baud = (SerialComm.Baud)19200;
					if (c == '2')
						baud = (SerialComm.Baud)38400;
					if (c == '3')
						baud = (SerialComm.Baud)57600;
					if (c == '4')
						baud = (SerialComm.Baud)115200;
					if (c == '5')
						baud = (SerialComm.Baud)230400;
					if (c == '6')
						baud = (SerialComm.Baud)460800;
					if (c == '7')
						baud = (SerialComm.Baud)921600;
				}
				return (baud);
			}
		}
		public String LaneDirection // lane chars
		{
			get
			{
				string s = "" ;
				Byte[] b = this.ResponsePacket.Payload;

				// msg
				if (b.Length == 168-1)
				{
					// Only a payload of exactly 167 bytes is decoded, and bytes 159-166 give eight
					// lane characters.
					for (int i = 159; i < 167; i++)
					{
						s += ((char)b[i]).ToString();
					}
				}
				return s;
			}
		}
    }
}
