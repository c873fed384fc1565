/*
 * Builds request messages for the Click module on top of SSXMsg and decodes their replies. Each
 * constructor picks the framing protocol (Z2 or Z4) and fills the request payload's message ID and
 * data bytes. The read-only properties parse ResponsePacket.Payload.Data, so they only mean
 * something after the base class has exchanged the request and filled in the response.
 */
using System;

namespace QUATEVOJobs
{
	// Click get cfg msg
	public class ClickConfigGetMsg : SSXMsg
	{
		public ClickConfigGetMsg() : base(Protocol.Z2)
		{
			// Request data is four bytes with only the last one set to 'p'; bytes 0 to 2 stay
			// zero.
			RequestPacket.Payload.MsgID = Convert.ToByte('R');
			RequestPacket.Payload.Data = new byte[4];
			RequestPacket.Payload.Data[3] = Convert.ToByte('p');
		}

		public string ModuleType
		{
			get
			{
				string response = "";
				if(ResponsePacket.Payload.Data != null)
				{
					byte[] responseBytes = ResponsePacket.Payload.Data;
					// Bytes 0-31 of the reply hold the module type, so the reply must be at least
					// 32 bytes long or indexing throws. Trim drops NUL padding at both ends, so
					// "ABC" followed by 29 zero bytes yields "ABC".
					for(int i = 0; i < 32; i++)
					{
						response += Convert.ToChar(responseBytes[i]).ToString();
					}
				}	
				
				response = response.Trim('\0');

				return response;
			}
		}

		public string Description
		{
			get
			{
				string response = "";
				if(ResponsePacket.Payload.Data != null)
				{
					byte[] responseBytes = ResponsePacket.Payload.Data;
					// Description comes from bytes 64-95 and needs a reply of at least 96 bytes;
					// no property here reads bytes 32-63.
					for(int i = 64; i < 96; i++)
					{
						response += Convert.ToChar(responseBytes[i]).ToString();
					}
				}	
				
				response = response.Trim('\0');

				return response;
			}
		}

		public string Location
		{
			get
			{
				string response = "";
				if(ResponsePacket.Payload.Data != null)
				{
					byte[] responseBytes = ResponsePacket.Payload.Data;
					// Location is the 16 bytes 96-111, so the reply must be at least 112 bytes
					// long.
					for(int i = 96; i < 112; i++)
					{
						response += Convert.ToChar(responseBytes[i]).ToString();
					}
				}	
				
				response = response.Trim('\0');

				return response;
			}
		}
	}
	
	// Click get Failsafe msg
	public class ClickFailsafeGetMsg : SSXMsg
	{
		public ClickFailsafeGetMsg() : base(Protocol.Z4)
		{
			RequestPacket.Payload.MsgID = Convert.ToByte(0x04);
		}

		public string Failsafe
		{
			get
			{			
				// Only the first data byte carries the status, so a null or empty reply throws
				// here.
				byte[] data = ResponsePacket.Payload.Data;
				return GetFailsafeString(data[0]);
			}
		}

		public string GetFailsafeString(byte status)
		{
			string s = "";
			switch(status)
			{
				case 0:
					s = "OK";
					break;
				case 1:
					s = "Initializing";
					break;
				case 2:
					s = "Timeout (No data)";
					break;
				case 3:
					s = "No source data";
					break;
				case 4:
					s = "Hardware failure";
					break;
				default:
					s = "Invalid State";
					break;
			}

			return s;
		}
	}

	// Click request ID msg
	public class ClickRequestIDMsg : SSXMsg
	{
		public ClickRequestIDMsg(byte slot) : base(Protocol.Z2)
		{
			RequestPacket.Payload.MsgID = Convert.ToByte(0x22);
			RequestPacket.Payload.Data = new byte[1];
			RequestPacket.Payload.Data[0] = slot;
		}

		/// <summary>
		/// Reads and writes the same byte the constructor set, so one instance can be pointed at
		/// another slot before it is sent again.
		/// </summary>
		public byte Slot
		{
			set
			{
				RequestPacket.Payload.Data[0] = value;
			}
			get
			{
				return RequestPacket.Payload.Data[0];
			}
		}
	}
	
	// Click Turn Off Broadcast msg
	public class ClickTurnOffBroadcastMsg : SSXMsg
	{
		public ClickTurnOffBroadcastMsg() : base(Protocol.Z2)
		{
			RequestPacket.Payload.MsgID = Convert.ToByte(0x21);
		}
	}

	// Click Turn On Broadcast msg packet
	public class ClickTurnOnBroadcastMsg : SSXMsg
	{
		public ClickTurnOnBroadcastMsg(byte mode) : base (Protocol.Z2)
		{
			RequestPacket.Payload.MsgID = Convert.ToByte(0x20);
			RequestPacket.Payload.Data = new byte[1];
			RequestPacket.Payload.Data[0] = mode;
		}
	}

	// Click get version msg
	public class ClickVersionGetMsg : SSXMsg
	{
		public ClickVersionGetMsg() : base(Protocol.Z2)
		{				
			RequestPacket.Payload.MsgID = Convert.ToByte(0x04);
		}

		public string Version
		{
			get
			{
				byte[] data = ResponsePacket.Payload.Data;
				string ver = "";
				// Starts at index 1, so the first reply byte is left out. A one-byte reply gives
				// an empty string, and NUL bytes are kept.
				for(int i = 1; i < data.Length; i++)
				{
					ver += Convert.ToChar(data[i]).ToString();
				}
				return ver;
			}
		}
	}

	// Click contact closure output msg
	public class ContactClosureOutputMsg : SSXMsg
	{
		public ContactClosureOutputMsg() : base(Protocol.Z4)
		{
			RequestPacket.Payload.MsgID = Convert.ToByte(0x00);
			RequestPacket.Payload.Data = new byte[3] { 0x01, 0x00, 0x00 };	// S1 is default
		}

		//First byte, length; second byte, length of low..
		public byte[] Output
		{
			get
			{
				return new byte[2] { RequestPacket.Payload.Data[2], RequestPacket.Payload.Data[1] };
			}

			// Writes value[0] into Data[1] and value[1] into Data[2], leaving Data[0] as the
			// constructor set it; value needs at least two elements.
			set
			{
				RequestPacket.Payload.Data[1] = value[0];
				RequestPacket.Payload.Data[2] = value[1];
			}
		}
	}
	
	// Advanced Procedure
	public class AdvanceFixMsg : SSXMsg
	{
		public AdvanceFixMsg() : base(Protocol.Z4)
		{
			RequestPacket.Payload.MsgID = Convert.ToByte(0x03);
			RequestPacket.Payload.Data = new byte[2];
			RequestPacket.Payload.Data[0] = Convert.ToByte(0x00);	// payload size
			RequestPacket.Payload.Data[1] = Convert.ToByte(0x51);	// key
		}
	}
}
