/*
 * Groups the settings for sending one command and reading its reply, and builds the text to
 * transmit from the payload bytes.
 */
using System.Timers;
using System.Resources;

namespace QUATEVOProtocol.Execution
{
	public struct SSCMDSTRUCT
	{
		public string header;
		public string responseHdr;
		public byte[] payload;
		public string description;
		public int addedDelay;
		public int retries;
		public int responseLen;
		public int specialDelay;
		public bool showInfo;
		public bool reconnect;
		public bool txChecksum;
		public bool rxChecksum;
		public bool isProtected;
		public uint responseMask;
		public char txTerminator;
		public SS200Msg.AccessType access;
		public string Payload
		{
			// Each byte becomes one char and is added to a sum; with txChecksum, the sum is
			// written in hex, padded and cut to four digits, so 0x41 and 0x42 give "AB0083". A
			// non-NUL terminator is appended last.
			get {
				string temp = "";
				long l = 0;
				for(int i = 0; i < payload.Length; i++)
				{
					l = l + payload[i];
					temp += ((char) payload[i]).ToString();
				}
				if(txChecksum)
				{
					string tString = "0000" + l.ToString("X");
					temp += tString.Substring(tString.Length - 4);
				}
				if(txTerminator != '\0')
					temp += txTerminator.ToString();
				return temp;
			}
		}
	}
}
