/*
 * Sends SN2 with no payload and decodes the reply as sixty thresholds. Each threshold is four
 * ASCII hex characters read in order, using the same "0"-prefix, trim and hex-parse steps as the
 * SN0 getters.
 */
using QUATEVOProtocol;
using System;

namespace QUATEVOProtocol
{
    public class SN2_GetADMotionThresholdsMsg : SS200Msg
    {
        public SN2_GetADMotionThresholdsMsg()
            : base()
        {
            Z0Packet rpi = RequestPacket;
            rpi.Header = "SN2";
            rpi.Payload = new byte[0];
            RequestPacket = rpi;
        }

        public int[] Thresholds61to120
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;

                // Only a payload of exactly 240 bytes (60 × 4) is decoded, and any other length
                // returns null. Element i comes from bytes 4i to 4i+3, so the last one uses bytes
                // 236-239.
                if (payload.Length == 240)
                {
                    int[] Thresholds61to120 = new int[60];

                    string str;
                    for (int i = 0; i < Thresholds61to120.Length; i++)
                    {
                        str = "0" + (char)payload[i * 4];
                        str += (char)payload[i * 4 + 1];
                        str += (char)payload[i * 4 + 2];
                        str += (char)payload[i * 4 + 3];
                        str = str.Trim().Trim((Char)0);
                        Thresholds61to120[i] = int.Parse(str, System.Globalization.NumberStyles.HexNumber);
                    }
                    return Thresholds61to120;
                }
                else
                    return null;
            }
        }
    }
}
