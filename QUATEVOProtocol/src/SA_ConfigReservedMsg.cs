/*
 * Sends an "SA" request with an empty payload and adds 500 to the timeout, then parses the reply
 * as a fixed-layout version string. VersionData turns every response byte into one character. The
 * DSP properties cut fixed substrings from it only when it begins with "DSP". FPGAVersion reads
 * only when "FPGA" first appears at index 26. Otherwise each property returns an empty string.
 */
using System;

namespace QUATEVOProtocol
{
	/// <summary>
	/// Summary description for SA_ConfigReservedMsg.
	/// </summary>
	public class SA_ConfigReservedMsg : SS200Msg
	{
		public SA_ConfigReservedMsg()
		{
			Z0Packet rp = this.RequestPacket;
			rp.Header = "SA";
			rp.Payload = new byte[0];
			this.RequestPacket = rp;
			this.AddedTimeout = 500;
		}
		
		public string VersionData
		{
			get
			{
				string s = "";
				byte[] p = ResponsePacket.Payload;
				for(int i=0;i<p.Length;i++)
				{
					s += ((char)p[i]).ToString();
				}
				return s;
			}
		}

		public string DSPVersion
		{
			get
			{
				string s = "";
				string data = VersionData;
				int pos = data.IndexOf("DSP");  
				if(pos == 0)
				{
					// Characters 9 to 25 span the main version, year, mode, month, day and type
					// fields that the properties below read separately. A reply that starts with
					// "DSP" but has 26 characters or fewer makes Substring throw
					// ArgumentOutOfRangeException.
					s = data.Substring(9,17);
				}
				return s;
			}
		}

		public string FPGAVersion
		{
			get
			{
				string s = "";
				string data = VersionData;
				int pos = data.IndexOf("FPGA");  
				if(pos == 26)
				{
					// Characters 32 to 35: the four that follow "FPGA" plus two more, when "FPGA"
					// starts at index 26.
					s = data.Substring(32,4);
				}
				return s;
			}
		}

		public string DSPMainVer
		{
			get
			{  
				string s = "";
				string data = VersionData;
				int pos = data.IndexOf("DSP");  
				if(pos == 0)
				{
					s = data.Substring(9,1);
				}
				return s;
			}
		}

		public string DSPsFPGA
		{
			get
			{
				string s = "";
				string data = VersionData;
				int pos = data.IndexOf("DSP");  
				if(pos == 0)
				{
					// Characters 11 and 12, between the main version (9) and the year (14).
					s = data.Substring(11,2);
				}
				return s;
			}
		}

		public string DSPYear
		{
			get
			{
				string s = "";
				string data = VersionData;
				int pos = data.IndexOf("DSP");  
				if(pos == 0)
				{
					s = data.Substring(14,2);
				}
				return s;
			}
		}

		public string DSPMode
		{
			get
			{
				string s = "";
				string data = VersionData;
				int pos = data.IndexOf("DSP");  
				if(pos == 0)
				{
					s = data.Substring(17,1);
				}
				return s;
			}
		}

		public string DSPMonth
		{
			get
			{
				string s = "";
				string data = VersionData;
				int pos = data.IndexOf("DSP");  
				if(pos == 0)
				{
					s = data.Substring(18,2);
				}
				return s;
			}
		}

		public string DSPDay
		{
			get
			{
				string s = "";
				string data = VersionData;
				int pos = data.IndexOf("DSP");  
				if(pos == 0)
				{
					s = data.Substring(21,2);
				}
				return s;
			}
		}

		public string DSPType
		{
			get
			{
				string s = "";
				string data = VersionData;
				int pos = data.IndexOf("DSP");  
				if(pos == 0)
				{
					s = data.Substring(24,1);
				}
				return s;
			}
		}
		
	}
}
