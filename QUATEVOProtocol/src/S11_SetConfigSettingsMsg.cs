/*
 * Builds an S11 request carrying an 87-byte config payload laid out like the S01 response: the
 * units letter at 0, eight channel names at 1-64, PGA digits at 65-66 and four push blocks at
 * 67-86. The getters read and the setters write the request payload in place, so any field not set
 * keeps the bytes passed to the constructor.
 */
using System;

namespace QUATEVOProtocol
{
    /// <summary>
    /// Set Config Info
    /// </summary>
	public class S11_SetConfigSettingsMsg : SS200Msg
	{
		public S11_SetConfigSettingsMsg(byte[] payload)
		{
			Z0Packet p = this.RequestPacket;
			p.Header = "S11"; // Command
			
			p.Payload = new Byte[87]; // Length
			// A null payload leaves all 87 bytes zero. A shorter one fills only its own length,
			// and one longer than 87 makes CopyTo throw.
			if (payload != null)
				payload.CopyTo(p.Payload,0); 
			this.RequestPacket = p;
			this.AddedTimeout = 3000;
		
		}
		public string Units // Metric : English ; 1ascii
		{
			get
			{
				Byte[] b = this.RequestPacket.Payload; // ASCII 2 bytes
				// msg
				if (b.Length > (2-1))
				{
					if (b[0] == (byte)'M')
						return "Metric";
					if (b[0] == (byte)'E')
						return "English";
				}
				return "unknown";
			}
			set
			{
				// "English"/"english" and "Metric"/"metric" become "E" and "M"; any other string
				// is written character by character starting at byte 0.
				if(value == "English" || value == "english")
					value = "E";
				if(value == "Metric" || value == "metric")
					value = "M";
				
				Z0Packet p = this.RequestPacket;
				for (int i = 0; i < value.Length; i++)
				{
					p.Payload[i] = (byte)value[i];
				}
				this.RequestPacket = p;
			}
		}
		public string[] ChannelNames // 64 ascii padded with space
		{
			get
			{
				Byte[] b = this.RequestPacket.Payload; // ASCII 8*8 = 64 bytes
				string[] s = new string[8];
				// msg
				if (b.Length > (66-1))
				{
					for (int i = 0; i < 8; ++i)
					{
						for (int k = i * 8; k < (i * 8) + 8; ++k)
						{
							s[i] += ((char)b[k +1]).ToString();
						}
					}
				}
				return s;
			}
			set
			{
				Z0Packet p = this.RequestPacket;
				for (int i = 0; i < 8; ++i)
				{
					string str = value[i];
					// Each of the eight names must have at least eight characters; only the first
					// eight are written, to bytes 8i+1 through 8i+8.
					for (int k = 0; k < 8; ++k)
					{
						p.Payload[((i * 8)+k)+1] = (byte)str[k];
					}
				}
				this.RequestPacket = p;
			}
		}
		public int PGAControl // ascii 2 bytes padded zeros
		{
			get
			{
				Byte[] b = this.RequestPacket.Payload; // ASCII number 2 bytes
				int i = 0;
				// msg
				if (b.Length > (68-1))
				{
					i = int.Parse(((char)b[65]).ToString() + ((char)b[66]).ToString());
				}
			
				return i;
			}
			set
			{
				Z0Packet p = this.RequestPacket;

				// Prefixing "0" and keeping the last two characters pads the value to two digits,
				// so 7 gives "07" and 123 gives "23".
				string str = "0" + ((int)value ).ToString();
				str = str.Substring(str.Length - 2,2);
				p.Payload[65] = (byte)str[0];
				p.Payload[66] = (byte)str[1];
			   
				this.RequestPacket = p;
			}
		}
		public PushSettings[] PushSettingsControl
		{
			get
			{
				PushSettings[] ps = new PushSettings[4];
				Byte[] b = this.RequestPacket.Payload; // ASCII 5*4 = 20

				// msg
				if (b.Length == (87))
				{
					for (int i = 0; i < ps.Length; i++)
					{
						ps[i] = new PushSettings();
						ps[i].MessageType = (char)b[(i*5)+67 ];
						ps[i].MessageIndex = (char)b[(i * 5) + 68];
						ps[i].OutputPort = (PushSettings.PushPort)b[(i * 5) + 69];
						if (b[(i * 5) + 70] == (byte)'Y')
							ps[i].Enabled = true;
						else
							ps[i].Enabled = false;
						if (b[(i * 5) +71] == (byte)'Y')
							ps[i].Ready = true;
						else
							ps[i].Ready = false;
					}
				}
				return ps;
			}
			set
			{
				Z0Packet p = this.RequestPacket;

				// Each entry fills one 5-byte block starting at 67+5i, so at most four entries fit
				// the 87-byte payload.
				for (int i = 0; i < value.Length; i++)
				{
					p.Payload[((i * 5) + 67)] = (byte)value[i].MessageType;
					p.Payload[((i * 5) + 68)] = (byte)value[i].MessageIndex;
					// The port is written as its character code, so port2 becomes 'S', and each
					// flag becomes 'Y' or 'N'.
					p.Payload[((i * 5) + 69)] = (byte)value[i].OutputPort  ;

					if (value[i].Enabled)
						p.Payload[(i * 5) + 70] = (byte)'Y';
					else
						p.Payload[(i * 5) + 70] = (byte)'N';

					if (value[i].Ready)
						p.Payload[(i * 5) + 71] = (byte)'Y';
					else
						p.Payload[(i * 5) + 71] = (byte)'N';
				}
				this.RequestPacket = p;
			}

		
		}

    }
}
