/*
 * Builds an S12 request carrying a 240-byte config payload laid out like the S02 response. Each
 * property reads or writes one field of the request payload in place, so any field left unset
 * keeps the bytes passed to the constructor. Numeric fields are stored as four ASCII hex digits,
 * except SourceMode, which uses four decimal digits, and the simple-protocol flag, which is one
 * character at byte 211.
 */
using System;

namespace QUATEVOProtocol
{
    /// <summary>
    /// Set Config Info
    /// </summary>
	public class S12_SetConfigSettingsMsg : SS200Msg
	{
		public S12_SetConfigSettingsMsg(byte[] payload)
		{
			Z0Packet p = this.RequestPacket;
			p.Header = "S12"; // Command
			//--- 240 length
			p.Payload = new Byte[240]; // Length
			// A null payload leaves all 240 bytes zero, and an array longer than 240 makes CopyTo
			// throw.
			if (payload != null)
				payload.CopyTo(p.Payload,0); 
			this.RequestPacket = p;
			this.AddedTimeout = 3000;
		
		}

		/// <summary>
		/// Returns 0 when the payload is shorter than 217 bytes; a non-hex character makes
		/// Int32.Parse throw.
		/// </summary>
		public int DiscoveryRangeCh1 // ascii hex 4 bytes padded zeros
		{
			get
			{
				Byte[] b = this.RequestPacket.Payload; // ASCII hex 4 bytes
				// msg
				if (b.Length > (217-1))
				{
					return Int32.Parse(((char)b[0]).ToString() + 
						((char)b[1]).ToString() + 
						((char)b[2]).ToString() + 
						((char)b[3]).ToString(),
						System.Globalization.NumberStyles.HexNumber);
				}
				return 0;
			}
			set
			{
				Z0Packet p = this.RequestPacket;
				int i = value;
				// Pads the hex form to four digits, so 200 gives "0000C8" and then "00C8"; a value
				// above 0xFFFF keeps only its last four hex digits.
				string str = "0000" + i.ToString("X");
				str = str.Substring(str.Length - 4,4);
				p.Payload[0] = (byte)str[0];
				p.Payload[1] = (byte)str[1];
				p.Payload[2] = (byte)str[2];
				p.Payload[3] = (byte)str[3];

				this.RequestPacket = p;
			}
		}
		public int DiscoveryRangeCh2 // ascii hex 4 bytes padded zeros
		{
			get
			{
				Byte[] b = this.RequestPacket.Payload; // ASCII hex 4 bytes
				// msg
				if (b.Length > (217-1))
				{
					return Int32.Parse(((char)b[4]).ToString() + 
						((char)b[5]).ToString() + 
						((char)b[6]).ToString() + 
						((char)b[7]).ToString(),
						System.Globalization.NumberStyles.HexNumber);
				}
				return 0;
			}
			set
			{
				Z0Packet p = this.RequestPacket;
				int i = value;
				// Uses the same encoding as channel 1, written to bytes 4-7.
				string str = "0000" + i.ToString("X");
				str = str.Substring(str.Length - 4,4);
				p.Payload[4] = (byte)str[0];
				p.Payload[5] = (byte)str[1];
				p.Payload[6] = (byte)str[2];
				p.Payload[7] = (byte)str[3];

				this.RequestPacket = p;
			}
		}
		public int DiscoveryRangeCh3 // ascii hex 4 bytes padded zeros
		{
			get
			{
				Byte[] b = this.RequestPacket.Payload; // ASCII hex 4 bytes
				// msg
				if (b.Length > (217 - 1))
				{
					return Int32.Parse(((char)b[8]).ToString() +
						((char)b[9]).ToString() +
						((char)b[10]).ToString() +
						((char)b[11]).ToString(),
						System.Globalization.NumberStyles.HexNumber);
				}
				return 0;
			}
			set
			{
				Z0Packet p = this.RequestPacket;
				int i = value;
				// Uses the same encoding, written to bytes 8-11.
				string str = "0000" + i.ToString("X");
				str = str.Substring(str.Length - 4, 4);
				p.Payload[8] = (byte)str[0];
				p.Payload[9] = (byte)str[1];
				p.Payload[10] = (byte)str[2];
				p.Payload[11] = (byte)str[3];

				this.RequestPacket = p;
			}
		}

		public int ComboChannel // ascii hex 4 bytes padded zeros
		{
			get
			{
				Byte[] b = this.RequestPacket.Payload; // ASCII hex 4 bytes
				// msg
				if (b.Length > (217-1))
				{
					return Int32.Parse(((char)b[32]).ToString() + 
						((char)b[33]).ToString() + 
						((char)b[34]).ToString() + 
						((char)b[35]).ToString(),
						System.Globalization.NumberStyles.HexNumber);
				}
				return 0;
			}
			set
			{
				Z0Packet p = this.RequestPacket;
				int i = value;
				string str = "0000" + i.ToString("X");
				str = str.Substring(str.Length - 4,4);
				// ComboChannel occupies bytes 32-35 in the same hex form.
				p.Payload[32] = (byte)str[0];
				p.Payload[33] = (byte)str[1];
				p.Payload[34] = (byte)str[2];
				p.Payload[35] = (byte)str[3];
			
				this.RequestPacket = p;
			}

		}
		public int RFChannel // ascii hex 4 bytes
		{
			get
			{
				Byte[] b = this.RequestPacket.Payload; // ASCII hex 4 bytes
				// msg
		   		if (b.Length > (197 - 1))
				{
					return Int32.Parse(((char)b[192]).ToString() +
						((char)b[193]).ToString() +
						((char)b[194]).ToString() +
						((char)b[195]).ToString(),
						System.Globalization.NumberStyles.HexNumber);
				}
				// A short payload gives 0 here, where the S02 getter gives -1.
				return 0;
			}
			set
			{
				Z0Packet p = this.RequestPacket;
				int i = value;
				// Written as hex at bytes 192-195, so 12 becomes "000C".
				string str = "0000" + i.ToString("X");
				str = str.Substring(str.Length - 4,4);
				p.Payload[192] = (byte)str[0];
				p.Payload[193] = (byte)str[1];
				p.Payload[194] = (byte)str[2];
				p.Payload[195] = (byte)str[3];

				this.RequestPacket = p;
			}
		}
		public string RS485Delay // ascii hex 4 bytes padded zeros
		{
			get
			{
				Byte[] b = this.RequestPacket.Payload; // ASCII hex 4 bytes
				// msg
				if (b.Length > (217 - 1))
				{
					int i = Int32.Parse(((char)b[212]).ToString() +
						((char)b[213]).ToString() +
						((char)b[214]).ToString() +
						((char)b[215]).ToString(),
						System.Globalization.NumberStyles.HexNumber);
					return string.Format("{0:0000}",i);
				}
				return "0000";
			}
			set 
			{
				Z0Packet p = this.RequestPacket;
				// The string is parsed as decimal but stored as hex, so "0255" becomes 255 and
				// then "00FF", and the getter turns it back into "0255". A non-numeric string
				// makes int.Parse throw.
				int i = int.Parse(value);
				string str = "0000" + i.ToString("X");
				str = str.Substring(str.Length - 4, 4);
				p.Payload[212] = (byte)str[0];
				p.Payload[213] = (byte)str[1];
				p.Payload[214] = (byte)str[2];
				p.Payload[215] = (byte)str[3];

				this.RequestPacket = p;
			}

		}
		public string RS232Delay // ascii hex 4 bytes padded zeros
		{
			get
			{
				Byte[] b = this.RequestPacket.Payload; // ASCII hex 4 bytes
				// msg
				if (b.Length > (221 - 1))
				{
					int i = Int32.Parse(((char)b[216]).ToString() +
						((char)b[217]).ToString() +
						((char)b[218]).ToString() +
						((char)b[219]).ToString(),
						System.Globalization.NumberStyles.HexNumber);
					return string.Format("{0:0000}",i);
				}
				return "0000";
			}
			set
			{
				Z0Packet p = this.RequestPacket;
				// Uses the same decimal-to-hex conversion as RS485Delay, written to bytes 216-219.
				int i = int.Parse(value);
				string str = "0000" + i.ToString("X");
				str = str.Substring(str.Length - 4, 4);
				p.Payload[216] = (byte)str[0];
				p.Payload[217] = (byte)str[1];
				p.Payload[218] = (byte)str[2];
				p.Payload[219] = (byte)str[3];

				this.RequestPacket = p;
			}
		}
		public int SourceMode
		{
			get
			{	
				Byte[] b = this.RequestPacket.Payload; // ASCII numbers 

				// msg
				if (b.Length > (233 - 1))
				{
					// Reads decimal digits, not hex; any value outside 0 to 4 reads back as 0.
					int n = Int32.Parse(((char)b[228]).ToString() +
					  ((char)b[229]).ToString() +
					  ((char)b[230]).ToString() +
					  ((char)b[231]).ToString());
					if (n == 0 || n == 1 || n == 2 || n == 3 || n == 4 )
						return n;
					else
						return 0;
				}
				return 0;
			}
			set
			{
				Z0Packet p = this.RequestPacket;
			
				// Writes four decimal digits with leading zeros, so 3 becomes "0003".
				string str = "0000" + value.ToString() ;
				str = str.Substring(str.Length-4,4);
				p.Payload[228] = (byte)str[0];
				p.Payload[229] = (byte)str[1];
				p.Payload[230] = (byte)str[2];
				p.Payload[231] = (byte)str[3];

			}

		}
		public bool SimpleProtocolEnabled
		{
			get
			{
				bool b = false;
				Byte[] data = this.ResponsePacket.Payload;
				if (data.Length >= (256 - 45))
				{
					if (data[256 - 45] == '1')
						b = true;
				}
				return b;
			}
			set
			{
				Z0Packet p = this.RequestPacket;
				if( p != null )
				if (p.Payload.Length >= (256 - 45))
				{
					// True writes '1' at byte 211 and false writes '3'; a payload shorter than 211
					// bytes is left unchanged.
					if (value)
					{
						p.Payload[256 - 45] = (byte)'1';
					}
					else
						p.Payload[256 - 45] = (byte)'3';
				}
			}
		}

    }
}
