/*
 * Builds a B0 request whose two-byte payload is the ASCII digits of an ID type and a slot
 * selector, then reads the reply payload as an ID type and a four-character ID.
 */
using System;
using System.IO.Ports;
using System.Net.Sockets;


namespace QUATEVOProtocol
{
    /// <summary>
    /// Acknowledge Multidrop IDs
    /// </summary>
	public class B0_BroadcastRequestMultidropIDMsg : SS200Msg
	{
		public enum IDType {normal, temp, old_temp, ID = normal, SerialNumber = normal}   // 0, 1, 2
		public enum SlotSelect {last_char, third_char, second_char, first_char, SlotA = last_char, SensorSelect = last_char} // 0, 1, 2, 3
		/// <summary>
		/// Asks for the sensor's own ID.
		/// </summary>
		public B0_BroadcastRequestMultidropIDMsg() : this(IDType.normal, SlotSelect.last_char)
		{
		}
		public B0_BroadcastRequestMultidropIDMsg(IDType useID, SlotSelect slot) 
		{
			Z0Packet p = this.RequestPacket;
			p.Header = "B0";
			// Each enum value is a single digit, so the pair makes two characters: temp (1) with
			// third_char (1) gives "11", and the default gives "00".
			string sd = ((int)useID).ToString() + ((int)slot).ToString();
			p.Payload = new Byte[]{(byte)sd[0], (byte)sd[1]};
			this.RequestPacket = p;
			this.AddedTimeout = 350;
		}
		public IDType MultiedropIDType
		{
			get
			{
				Byte[] b = this.ResponsePacket.Payload; // ASCII hex 1 bytes
				// msg
				if (b.Length > (2-1))
				{
					return ((IDType)b[0]);
				}
				return IDType.normal;
			}
		}

		public string MultidropID
		{
			get
			{
				Byte[] b = this.ResponsePacket.Payload; // ASCII  4 bytes
				String s = "";
			
				// msg
				if (b.Length == 4)
				{
					// Only a payload of exactly four bytes yields an ID; any other length returns
					// an empty string.
					for (int i = 0; i < 4; i++)
					{
						s += ((char)b[i]).ToString();
					}

				}
			
				return s;
			}
		}
    }
}
