/*
 * Builds the SM1 request, whose 240-byte payload carries 60 threshold values as consecutive
 * four-character ASCII hex fields, and exposes them as one int array. The constructor sizes the
 * payload and fills it from the caller's bytes. The property then parses or writes the fields in
 * index order through RequestPacket.
 */
using System;

namespace QUATEVOProtocol
{
    public class SM1_SetADMotionThresholdsMsg : SS200Msg
    {
        /// <summary>
        /// A payload longer than 240 bytes makes CopyTo throw; a null or shorter one leaves the
        /// remaining bytes zero.
        /// </summary>
        public SM1_SetADMotionThresholdsMsg(byte[] payload)
		{
			#region General Packet
			Z0Packet reqPkt = RequestPacket;
            reqPkt.Header = "SM1";
            reqPkt.Payload = new byte[240];
			if (payload != null)
			{
				payload.CopyTo(reqPkt.Payload, 0);
			}
			RequestPacket = reqPkt;
			#endregion
		}
        /// <summary>
        /// Entry i occupies bytes 4i to 4i+3, so entry 59 ends at byte 239. The getter returns null
        /// for any payload not exactly 240 bytes. The setter writes value.Length entries from index
        /// 0, leaves later ones unchanged, and throws if given more than 60.
        /// </summary>
        public int[] Thresholds1to60
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                int[] val = new int[60];
                if (payload.Length == 240)
                {
                    for (int i = 0; i < 60; i++)
                    {
                        string off = "0" + ((char)payload[i * 4]).ToString() +
                                     ((char)payload[i * 4 + 1]).ToString() +
                                     ((char)payload[i * 4 + 2]).ToString() +
                                     ((char)payload[i * 4 + 3]).ToString();
                        off = off.Trim().Trim('\0');
                        val[i] = Int32.Parse(off, System.Globalization.NumberStyles.HexNumber);
                    }
                    return val;
                }
                return null;
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                for (int i = 0; i < value.Length; i++)
                {
                    string hex = "0000" + (value[i]).ToString("X");
                    hex = hex.Substring(hex.Length - 4);
                    reqPkt.Payload[i * 4] = (byte)hex[0];
                    reqPkt.Payload[i * 4 + 1] = (byte)hex[1];
                    reqPkt.Payload[i * 4 + 2] = (byte)hex[2];
                    reqPkt.Payload[i * 4 + 3] = (byte)hex[3];
                }
                RequestPacket = reqPkt;
            }
        }

    }
}
