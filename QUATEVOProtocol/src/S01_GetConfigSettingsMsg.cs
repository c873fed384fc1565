/*
 * Builds an S01 request with an empty payload and extra timeout, then reads fields at fixed
 * offsets of the response payload. Byte 0 holds the units letter, bytes 1-64 hold eight
 * 8-character channel names, bytes 65-66 a decimal PGA value, and bytes 67-86 four 5-byte
 * push-setting blocks. Each getter returns a default when the payload is too short.
 */
using System;
using WxCommunication;

namespace QUATEVOProtocol
{
	/// <summary>
	/// Get Config Settings 1
	/// </summary>
	public class S01_GetConfigSettingsMsg : SS200Msg
	{
		/// <summary>
		/// PGAControl values the radar auto-configuration writes, chosen by RF channel.
		/// </summary>
		public enum PGA_Control_type { Deg = 0, E_F = 1 }

		public S01_GetConfigSettingsMsg() // DC Packet (noData) : S01_GetConfigSettings
		{
			Z0Packet p = this.RequestPacket;
			p.Header = "S01";
			p.Payload = new Byte[] { };
			this.RequestPacket = p;
			this.AddedTimeout = 3000;
		}
		public string Units
		{
			get
			{
				Byte[] b = this.ResponsePacket.Payload; // ASCII 2 bytes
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
		}
		public string[] ChannelNames
		{
			get
			{
				Byte[] b = this.ResponsePacket.Payload; // ASCII 8*8 = 64 bytes
				string[] s = new string[8];
				// msg
				if (b.Length > (66-1))
				{
					for (int i = 0; i < 8; ++i)
					{
						// Name i takes bytes 8i+1 through 8i+8, so name 2 comes from bytes 17-24.
						for (int k = i * 8; k < (i * 8) + 8; ++k)
						{
							s[i] += ((char)b[k +1]).ToString();
						}
					}
				}
				return s;
			}
		}
		public int PGAControl
		{
			get
			{
				Byte[] b = this.ResponsePacket.Payload; // ASCII number 2 bytes
				int i = 0;
				// msg
				if (b.Length > (68-1))
				{
					// The two bytes are decimal digits, so "07" gives 7; int.Parse throws on a
					// non-digit.
					i = int.Parse(((char)b[65]).ToString() + ((char)b[66]).ToString());
				}
			
				return i;
			}
		}
		public PushSettings[] PushSettingsControl
		{
			get
			{
				PushSettings[] ps = new PushSettings[4];
				Byte[] b = this.ResponsePacket.Payload; // ASCII 5*4 = 20

				// msg
				if (b.Length == (87))
				{
					// Only an 87-byte payload is decoded; otherwise the array holds four null
					// entries.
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
		}
	}
}
