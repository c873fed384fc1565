/*
 * Builds the SM2 request, whose 240-byte payload carries 60 threshold values as consecutive
 * four-character ASCII hex fields, exposed through one int array. The constructor sizes the
 * payload and fills it from the caller's bytes. The property then parses or writes every field in
 * index order through RequestPacket.
 */
using System;

namespace QUATEVOProtocol
{
    public class SM2_SetADMotionThresholdsMsg : SS200Msg
    {
        /// <summary>
        /// A payload longer than 240 bytes makes CopyTo throw; a null or shorter one leaves the
        /// remaining bytes zero.
        /// </summary>
        public SM2_SetADMotionThresholdsMsg(byte[] payload)
		{
			#region General Packet
			Z0Packet reqPkt = RequestPacket;
            reqPkt.Header = "SM2";
            reqPkt.Payload = new byte[240];
			if (payload != null)
			{
				payload.CopyTo(reqPkt.Payload, 0);
			}
			RequestPacket = reqPkt;
			#endregion
		}
        /// <summary>
        /// Array index i maps to bytes 4i to 4i+3 of this payload. A payload of any length but 240
        /// reads as null. Writing more than 60 entries runs past the payload and throws, while
        /// fewer leave the remaining fields unchanged.
        /// </summary>
        public int[] Thresholds61to120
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
