/*
 * Builds the "S1" request packet with a 167-byte payload and exposes each configuration setting as
 * a property that reads or writes a fixed slice of that payload. Text settings take one byte per
 * character: the low byte on write, and the byte widened back to a char on read. Most text setters
 * pad short values with spaces. Offset 150 holds a bit field, which the IDBC_ properties read and
 * change one bit or bit pair at a time through IntervalDataBufferControl. Each baud rate is a
 * single ASCII digit. Getters check the payload length before reading, while setters index the
 * payload directly.
 */
using System;
using System.Collections.Generic;

namespace QUATEVOProtocol
{
	/// <summary>
	/// Summary description for S1_SetConfigSettings.
	/// </summary>
	public class S1_SetConfigSettingsMsg : SS200Msg
	{
		/// <summary>
		/// A null payload leaves all 167 bytes zero. A shorter array fills the front and leaves the
		/// rest zero. Array.CopyTo throws if the array is longer than 167 bytes. The packet is
		/// changed through a local and then assigned back to RequestPacket, the same pattern every
		/// setter below uses.
		/// </summary>
		public S1_SetConfigSettingsMsg(byte[] payload)
		{
			Z0Packet rp = this.RequestPacket;
			rp.Header = "S1";
			rp.Payload = new byte[167];
			if(payload != null)
				payload.CopyTo(rp.Payload,0);
			this.RequestPacket = rp;
		}

		/// <summary>
		/// Payload bytes 0 to 15. The getter returns all 16 characters, padding included, or an
		/// empty string if the payload has 16 bytes or fewer. The setter drops characters past 16
		/// and pads with 0x20, so "AB" is stored as "AB" followed by 14 spaces.
		/// </summary>
		public string SerialNumber
		{
			get
			{
				string s = "";
				byte[] p = RequestPacket.Payload;
				if(p.Length > 16)
				{
					for(int i=0;i<16;i++)
					{
						s += ((char)p[i]).ToString();
					}
				}
				return s;
			}
			set
			{
				Z0Packet rp = this.RequestPacket;
				for(int i=0;i<16;i++)
				{
					if(i<value.Length)
					{
						rp.Payload[i] = (byte)value[i];
					}
					else
					{
						rp.Payload[i] = 0x20;
					}
				}
				RequestPacket = rp;
			}
		}

		/// <summary>
		/// Same read, truncate and space-pad rules as SerialNumber, for the 4 bytes at offsets 62
		/// to 65.
		/// </summary>
		public string RTMSID
		{
			get
			{
				string s = "";
				byte[] p = RequestPacket.Payload;
				if(p.Length > 66)
				{
					for(int i=0+62;i<4+62;i++)
					{
						s += ((char)p[i]).ToString();
					}
				}
				return s;
			}
			set
			{
				Z0Packet rp = this.RequestPacket;
				for(int i=0;i<4;i++)
				{
					if(i<value.Length)
					{
						rp.Payload[i+62] = (byte)value[i];
					}
					else
					{
						rp.Payload[i+62] = 0x20;
					}
				}
				RequestPacket = rp;
			}
		}
		
		/// <summary>
		/// Four bytes at offsets 66 to 69, space-padded on write.
		/// </summary>
		public string MultiDropID
		{
			get
			{
				string s = "";
				byte[] p = RequestPacket.Payload;
				if(p.Length > 70)
				{
					for(int i=0+66;i<4+66;i++)
					{
						s += ((char)p[i]).ToString();
					}
				}
				return s;
			}
			set
			{
				Z0Packet rp = this.RequestPacket;
				for(int i=0;i<4;i++)
				{
					if(i<value.Length)
					{
						rp.Payload[i+66] = (byte)value[i];
					}
					else
					{
						rp.Payload[i+66] = 0x20;
					}
				}
				RequestPacket = rp;
			}
		}
		
		/// <summary>
		/// Six bytes at offsets 70 to 75, space-padded on write.
		/// </summary>
		public string SpeedTag
		{
			get
			{
				string s = "";
				byte[] p = RequestPacket.Payload;
				if(p.Length > 76)
				{
					for(int i=0+70;i<6+70;i++)
					{
						s += ((char)p[i]).ToString();
					}
				}
				return s;
			}
			set
			{
				Z0Packet rp = this.RequestPacket;
				for(int i=0;i<6;i++)
				{
					if(i<value.Length)
					{
						rp.Payload[i+70] = (byte)value[i];
					}
					else
					{
						rp.Payload[i+70] = 0x20;
					}
				}
				RequestPacket = rp;
			}
		}

		/// <summary>
		/// Two bytes at offsets 76 and 77, space-padded on write.
		/// </summary>
		public string Orientation
		{
			get
			{
				string s = "";
				byte[] p = RequestPacket.Payload;
				if(p.Length > 78)
				{
					for(int i=0+76;i<2+76;i++)
					{
						s += ((char)p[i]).ToString();
					}
				}
				return s;
			}
			set
			{
				Z0Packet rp = this.RequestPacket;
				for(int i=0;i<2;i++)
				{
					if(i<value.Length)
					{
						rp.Payload[i+76] = (byte)value[i];
					}
					else
					{
						rp.Payload[i+76] = 0x20;
					}
				}
				RequestPacket = rp;
			}
		}

		/// <summary>
		/// Thirty-two bytes at offsets 78 to 109, space-padded on write.
		/// </summary>
		public string Location
		{
			get
			{
				string s = "";
				byte[] p = RequestPacket.Payload;
				if(p.Length > 110)
				{
					for(int i=0+78;i<32+78;i++)
					{
						s += ((char)p[i]).ToString();
					}
				}
				return s;
			}
			set
			{
				Z0Packet rp = this.RequestPacket;
				for(int i=0;i<32;i++)
				{
					if(i<value.Length)
					{
						rp.Payload[i+78] = (byte)value[i];
					}
					else
					{
						rp.Payload[i+78] = 0x20;
					}
				}
				RequestPacket = rp;
			}
		}
		
		/// <summary>
		/// Thirty-two bytes at offsets 110 to 141, space-padded on write.
		/// </summary>
		public string Description
		{
			get
			{
				string s = "";
				byte[] p = RequestPacket.Payload;
				if(p.Length > 142)
				{
					for(int i=0+110;i<32+110;i++)
					{
						s += ((char)p[i]).ToString();
					}			
				}
				return s;
			}
			set
			{
				Z0Packet rp = this.RequestPacket;
				for(int i=0;i<32;i++)
				{
					if(i<value.Length)
					{
						rp.Payload[i+110] = (byte)value[i];
					}
					else
					{
						rp.Payload[i+110] = 0x20;
					}
				}
				RequestPacket = rp;
			}
		}
		
		/// <summary>
		/// Eight bytes at offsets 142 to 149.
		/// </summary>
		public string TimeInterval
		{
			get
			{
				string s = "";
				byte[] p = RequestPacket.Payload;
				if(p.Length > 150)
				{
					for(int i=0+142;i<8+142;i++)
					{
						s += ((char)p[i]).ToString();
					}			
				}
				return s;
			}
			set
			{
				Z0Packet rp = this.RequestPacket;
				// No space padding here. Writing "12" over "00000060" leaves "12000060", so a
				// shorter value has to be padded by the caller.
				for(int i=0;i<value.Length && i<8;i++)
				{
					rp.Payload[i+142] = (byte)value[i];
				}
				RequestPacket= rp;
			}
		}
		
		/// <summary>
		/// Raw byte at offset 150, or 0 when the payload has 150 bytes or fewer. Each IDBC_ setter
		/// reads this byte, masks out only its own bits, adds the new ones and writes it back, so
		/// the other flags survive.
		/// </summary>
		public byte IntervalDataBufferControl
		{
			get
			{
				byte[] p = RequestPacket.Payload;
				if(p.Length > 150)
				{
					return p[150];
				}
				return 0;
			}
			set
			{
				Z0Packet rp = this.RequestPacket;
				rp.Payload[150] = value;
				RequestPacket = rp;
			}
		}
		
		/// <summary>
		/// Bit 7 (0x80). The setter keeps bits 0 to 6 with mask 127 and adds 128 when true, so 0x0B
		/// set to true becomes 0x8B.
		/// </summary>
		public bool IDBC_BinaryEncoding
		{
			get
			{
				byte idbc = this.IntervalDataBufferControl;
				if(idbc > 0 && (idbc >> 7) == 1)
				{
					return true;
				}
				return false;
			}
			set
			{
				byte byte_128 = 0;
				if(value)
				{
					byte_128 = 128;
				}
				byte byte_127 = (byte)(this.IntervalDataBufferControl & 127);
				this.IntervalDataBufferControl = (byte)(byte_127 + byte_128);
			}
		}

		/// <summary>
		/// Bit 0. The setter clears it with mask 254 and adds 1 when true, so 0x83 set to false
		/// becomes 0x82.
		/// </summary>
		public bool IDBC_FlashBuffering
		{
			get
			{
				byte idbc = this.IntervalDataBufferControl;
				if(idbc > 0 && (idbc & 0x01) == 0x01)
				{
					return true;
				}
				return false;
			}
			set
			{
				byte byte_1 = 0;
				if(value)
				{
					byte_1 = 0x01;
				}
				byte byte_254 = (byte)(this.IntervalDataBufferControl & 254);
				this.IntervalDataBufferControl = (byte)(byte_254 + byte_1);
			}
		}
		
		/// <summary>
		/// Bit 1, reported only while IDBC_BinaryEncoding is true. So 0x02 reads false and 0x82
		/// reads true. The setter writes the bit whatever bit 7 holds.
		/// </summary>
		public bool IDBC_MemoryOverwrite
		{
			get
			{
				byte idbc = this.IntervalDataBufferControl;
				if(this.IDBC_BinaryEncoding)
				{
					if(((idbc & 0x02) >> 1) == 1)
					{
						return true;
					}
				}
				return false;
			}
			set
			{
				byte byte_2 = 0;
				if(value)
				{
					byte_2 = 2;
				}
				byte byte_253 = (byte)(this.IntervalDataBufferControl & 253);
				this.IntervalDataBufferControl= (byte)(byte_253 + byte_2);
			}
		}
		
		/// <summary>
		/// Bit 2, with the same rule as IDBC_MemoryOverwrite: it reads false unless bit 7 is also
		/// set. The setter clears it with mask 251.
		/// </summary>
		public bool IDBC_DataRecovery
		{
			get
			{
				byte idbc = this.IntervalDataBufferControl;
				if(this.IDBC_BinaryEncoding)
				{
					if(((idbc & 0x04) >> 2) == 1)
					{
						return true;
					}
				}
				return false;
			}
			set
			{
				byte byte_4 = 0;
				if(value)
				{
					byte_4 = 4;
				}
				byte byte_251 = (byte)(this.IntervalDataBufferControl & 251);
				this.IntervalDataBufferControl = (byte)(byte_251 + byte_4);
			}
		}
		
		/// <summary>
		/// Bit 3: set means "oldest", clear means "newest", and the getter returns "n/a" when bit 7
		/// is clear. Only the exact, case-sensitive string "oldest" sets the bit. Any other string,
		/// including "n/a", clears it. For example, 0x8A reads "oldest".
		/// </summary>
		public string IDBC_DataRetrieval
		{
			get
			{
				byte idbc = this.IntervalDataBufferControl;
				if(this.IDBC_BinaryEncoding)
				{
					if(((idbc & 0x08) >> 3) == 1)
					{
						return "oldest";
					}
					return "newest";
				}
				return "n/a";
			}
			set
			{
				byte byte_8 = 0;
				if(value == "oldest")
				{
					byte_8 = 8;
				}
				byte byte_247 = (byte)(this.IntervalDataBufferControl & 247);
				this.IntervalDataBufferControl = (byte)(byte_247 + byte_8);
			}
		}
		
		public string IDBC_XDRetrieval
		{
			get
			{
				byte idbc = this.IntervalDataBufferControl;
				if(this.IDBC_BinaryEncoding)
				{
					//bits 5 and 4
					if((idbc & 0x30) == 0x00)
						return "FLASH and SRAM";
					if((idbc & 0x30) == 0x10)
						return "FLASH only";
					if((idbc & 0x30) == 0x20)
						return "SRAM only";
					if((idbc & 0x30) == 0x30)
						return "FLASH and SRAM";
				}
				else
				{
					return "n/a";
				}
				return "unknown";
			}
			set
			{
				// "FLASH and SRAM" writes 0x30, "FLASH only" 0x10 and "SRAM only" 0x20. Any other
				// string writes 0x00, which the getter also reports as "FLASH and SRAM".
				byte x = 0;
				if(value == "FLASH and SRAM")
					x = 0x30;
				else if(value == "FLASH only")
					x = 0x10;
				else if(value == "SRAM only")
					x = 0x20;
				// Mask 207 (0xCF) clears bits 4 and 5 before the new pair is added. Without it,
				// switching from 0x10 to 0x20 would leave 0x30.
				byte tmp = (byte)(this.IntervalDataBufferControl & 207);
				this.IntervalDataBufferControl = (byte)(tmp + x);
			}
		}
		
		/// <summary>
		/// Byte 152 holds an ASCII digit: '0' through '7' map to 9600 through 921600 in order. The
		/// getter returns (Baud)999999 for any other byte, or when the payload has 155 bytes or
		/// fewer.
		/// </summary>
		public WxCommunication.SerialComm.Baud RS232_BaudRate
		{
			get
			{	
				WxCommunication.SerialComm.Baud b = (WxCommunication.SerialComm.Baud)999999;
				byte[] p = RequestPacket.Payload;
				if(p.Length > 155)
				{
					switch((char)p[152])
					{
						case '0':
							b = WxCommunication.SerialComm.Baud.bps9600;
							break;
						case '1':
							b = WxCommunication.SerialComm.Baud.bps19200;
							break;
						case '2':
							b = WxCommunication.SerialComm.Baud.bps38400;
							break;
						case '3':
							b = WxCommunication.SerialComm.Baud.bps57600;
							break;
						case '4':
							b = WxCommunication.SerialComm.Baud.bps115200;
							break;
						case '5':
							b = WxCommunication.SerialComm.Baud.bps230400;
							break;
						case '6':
							b = WxCommunication.SerialComm.Baud.bps460800;
							break;
						case '7':
							b = WxCommunication.SerialComm.Baud.bps921600;
							break;
					}
				}
				return b;
			}

			set
			{	
				Z0Packet rp = this.RequestPacket;
				int newBaud = 0;
				switch(value)
				{
					case WxCommunication.SerialComm.Baud.bps9600:
						newBaud = 0;
						break;
					case WxCommunication.SerialComm.Baud.bps19200:
						newBaud = 1;
						break;
					case WxCommunication.SerialComm.Baud.bps38400:
						newBaud = 2;
						break;
					case WxCommunication.SerialComm.Baud.bps57600:
						newBaud = 3;
						break;
					case WxCommunication.SerialComm.Baud.bps115200:
						newBaud = 4;
						break;
					case WxCommunication.SerialComm.Baud.bps230400:
						newBaud = 5;
						break;
					case WxCommunication.SerialComm.Baud.bps460800:
						newBaud = 6;
						break;
					case WxCommunication.SerialComm.Baud.bps921600:
						newBaud = 7;
						break;
					// A value outside the eight listed rates keeps only the first digit of its
					// integer value. For example, (Baud)999999 stores '9', which the getter then
					// reads back as 999999.
					default:
						newBaud = (int)value;
						break;
				}
				// Only the first character of the formatted number is stored, so the field stays
				// one byte.
				rp.Payload[152] = (byte)string.Format("{0}",newBaud)[0];
				RequestPacket = rp;
			}
		}
		
		/// <summary>
		/// Same digit encoding and 999999 fallback as RS232_BaudRate, stored at byte 154.
		/// </summary>
		public WxCommunication.SerialComm.Baud RS485_BaudRate
		{
			get
			{	
				WxCommunication.SerialComm.Baud b = (WxCommunication.SerialComm.Baud)999999;
				byte[] p = RequestPacket.Payload;
				if(p.Length > 155)
				{
					switch((char)p[154])
					{
						case '0':
							b = WxCommunication.SerialComm.Baud.bps9600;
							break;
						case '1':
							b = WxCommunication.SerialComm.Baud.bps19200;
							break;
						case '2':
							b = WxCommunication.SerialComm.Baud.bps38400;
							break;
						case '3':
							b = WxCommunication.SerialComm.Baud.bps57600;
							break;
						case '4':
							b = WxCommunication.SerialComm.Baud.bps115200;
							break;
						case '5':
							b = WxCommunication.SerialComm.Baud.bps230400;
							break;
						case '6':
							b = WxCommunication.SerialComm.Baud.bps460800;
							break;
						case '7':
							b = WxCommunication.SerialComm.Baud.bps921600;
							break;
					}
				}
				return b;
			}

			set
			{	
				Z0Packet rp = this.RequestPacket;
				int newBaud = 0;
				switch(value)
				{
					case WxCommunication.SerialComm.Baud.bps9600:
						newBaud = 0;
						break;
					case WxCommunication.SerialComm.Baud.bps19200:
						newBaud = 1;
						break;
					case WxCommunication.SerialComm.Baud.bps38400:
						newBaud = 2;
						break;
					case WxCommunication.SerialComm.Baud.bps57600:
						newBaud = 3;
						break;
					case WxCommunication.SerialComm.Baud.bps115200:
						newBaud = 4;
						break;
					case WxCommunication.SerialComm.Baud.bps230400:
						newBaud = 5;
						break;
					case WxCommunication.SerialComm.Baud.bps460800:
						newBaud = 6;
						break;
					case WxCommunication.SerialComm.Baud.bps921600:
						newBaud = 7;
						break;
					default:
						newBaud = (int)value;
						break;
				}
				rp.Payload[154] = (byte)string.Format("{0}",newBaud)[0];
				RequestPacket = rp;
			}
		}
		
		/// <summary>
		/// Bytes 159 to 166. The getter reads them only when the payload is exactly 167 bytes long,
		/// and otherwise returns an empty string.
		/// </summary>
		public string LaneDirection
		{
			get
			{
				string s = "";
				byte[] p = RequestPacket.Payload;
				if(p.Length == 167)
				{
					for(int i=0+159;i<8+159;i++)
					{
						s += ((char)p[i]).ToString();
					}
				}
				return s;
			}
				
			set
			{
				Z0Packet rp = this.RequestPacket;
				// Writes every character from offset 159 with no padding and no length limit. A
				// shorter value leaves the old trailing bytes in place. More than 8 characters
				// runs past the 167-byte payload and throws IndexOutOfRangeException.
				for(int i=0;i<value.Length;i++)
				{
					rp.Payload[i+159] = (byte)value[i];
				}
				RequestPacket = rp;
			}
		}
	}
}
