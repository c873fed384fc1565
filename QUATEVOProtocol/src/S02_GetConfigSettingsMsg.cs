/*
 * Builds an S02 request with an empty payload and extra timeout, then reads 4-character ASCII
 * fields at fixed offsets of the response payload. Most getters parse their field as hex and need
 * at least 217 bytes, returning 0 or "0000" otherwise. RFChannel needs 197 bytes and RS232Delay
 * needs 221. ClassDefinition is a separate holder for a start and stop length.
 */
using System;

namespace QUATEVOProtocol
{
    /// <summary>
    /// Config Info
    /// </summary>
	public class S02_GetConfigSettingsMsg : SS200Msg
	{
		public S02_GetConfigSettingsMsg() // DC Packet (noData) : S02_GetConfigSettings
		{
			Z0Packet p = this.RequestPacket;
			p.Header = "S02";
			p.Payload = new Byte[] {};
			this.RequestPacket = p;
			this.AddedTimeout = 3000;
		}
		public int DiscoveryRangeCh1
		{
			get
			{
				Byte[] b = this.ResponsePacket.Payload; // ASCII hex 4 bytes
				// msg
				if (b.Length > (217-1))
				{
					// Bytes 0-3 are read as hex, so "00C8" gives 200; channels 2 and 3 use bytes
					// 4-7 and 8-11 the same way.
					return Int32.Parse(((char)b[0]).ToString() + 
						((char)b[1]).ToString() + 
						((char)b[2]).ToString() + 
						((char)b[3]).ToString(),
						System.Globalization.NumberStyles.HexNumber);
				}
				return 0;
			}
		}
		public int DiscoveryRangeCh2
		{
			get
			{
				Byte[] b = this.ResponsePacket.Payload; // ASCII hex 4 bytes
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
		}
		public int DiscoveryRangeCh3
		{
			get
			{
				Byte[] b = this.ResponsePacket.Payload; // ASCII hex 4 bytes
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
		}
		/// <summary>
		/// Reads bytes 32-35 as hex, with the same 217-byte minimum as the discovery ranges.
		/// </summary>
		public int ComboChannel
		{
			get
			{
				Byte[] b = this.ResponsePacket.Payload; // ASCII hex 4 bytes
				// msg
				if (b.Length > (217 - 1))
				{
					return Int32.Parse(((char)b[32]).ToString() + 
						((char)b[33]).ToString() + 
						((char)b[34]).ToString() + 
						((char)b[35]).ToString(),
						System.Globalization.NumberStyles.HexNumber);
				}
				return 0;
			}
		}
		public int RFChannel
		{
			get
			{
				Byte[] b = this.ResponsePacket.Payload; // ASCII hex 4 bytes
				// msg
				if (b.Length > (197 - 1))
				{
					return Int32.Parse(((char)b[192]).ToString() + 
						((char)b[193]).ToString() + 
						((char)b[194]).ToString() + 
						((char)b[195]).ToString(), 
						System.Globalization.NumberStyles.HexNumber);
				}
				// Returns -1 rather than 0 when the payload is short, so a missing value differs
				// from channel 0.
				return -1;
			}
		}
		public string RS485Delay
		{
			get
			{
				Byte[] b = this.ResponsePacket.Payload; // ASCII hex 4 bytes
				// msg
				if (b.Length > (217 - 1))
				{
					int i = Int32.Parse(((char)b[212]).ToString() + 
						((char)b[213]).ToString() + 
						((char)b[214]).ToString() + 
						((char)b[215]).ToString(),
						System.Globalization.NumberStyles.HexNumber);
					// Re-formats the hex value as four decimal digits, so "00FF" becomes 255 and
					// then "0255".
					return string.Format("{0:0000}",i);
				}
				return "0000";
			}
		}
		public string RS232Delay
		{
			get
			{
				Byte[] b = this.ResponsePacket.Payload; // ASCII hex 4 bytes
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
		}
		public int SourceMode
		{
			get
			{
				Byte[] b = this.ResponsePacket.Payload; // ASCII ints

				// msg
				if (b.Length > (233 - 1))
				{
					// These four characters are parsed as decimal, not hex, and a non-digit makes
					// Int32.Parse throw.
					int n = Int32.Parse(((char)b[228]).ToString() +
					  ((char)b[229]).ToString() +
					  ((char)b[230]).ToString() +
					  ((char)b[231]).ToString());
					// Only modes 0 to 4 are returned as read; "0007" gives 7, which falls back to
					// 0, the same result as a short payload.
					if (n == 0 || n == 1 || n == 2 || n == 3 || n == 4)
						return n;
					else
						return 0;
				}
				return 0;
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
					// Byte 211 holds the flag, and only the character '1' counts as enabled.
					if (data[256 - 45] == '1')
						b = true;
				}
				return b;
			}
		}
    }

	/// <summary>
	/// A plain pair of start and stop lengths, both 0 until set.
	/// </summary>
	public class ClassDefinition
	{
		private int _startLength ;
		private int _stopLength ;
		public ClassDefinition()
		{
			_startLength = 0;
			_stopLength = 0;
		}

		public int StartLength
		{
			get{return _startLength;}
			set{_startLength = value;}
		}
		public int StopLength
		{
			get{return _stopLength;}
			set{_stopLength = value;}
		}


	}
}
