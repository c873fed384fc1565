/*
 * Builds the SM0 request and exposes its 200-byte payload as named numeric settings, each kept as
 * four ASCII hex characters at a fixed offset. The constructor sizes the payload and copies the
 * caller's bytes in. Each getter reads its four bytes and parses them as hex, and several then
 * range-check, rescale or sign-adjust the number. Each setter formats its value as four uppercase
 * hex digits and writes them back. Every accessor goes through RequestPacket, and each setter
 * touches only its own four bytes, so properties can be set in any order.
 */
using System;

namespace QUATEVOProtocol
{
    /// <summary>
    /// Payload layout used below: bytes 0–31 hold eight tracker settings, 68–95 seven sensor and
    /// detection settings, 104–107 the event code, and 136–163 seven actuation, time-threshold,
    /// virtual-length and WWDI settings. Bytes between these ranges are never read or written here
    /// and keep whatever the constructor copied in.
    /// </summary>
    public class SM0_SetADAlgorithmParametersMsg : SS200Msg
    {
        /// <summary>
        /// The payload is always a new 200-byte array. A null argument leaves it all zero, a
        /// shorter one fills only its leading bytes, and one longer than 200 bytes makes CopyTo
        /// throw.
        /// </summary>
        public SM0_SetADAlgorithmParametersMsg(byte[] payload)
        {
            #region General Packet
            // The packet is read into a local, changed, and assigned back to RequestPacket at the
            // end; every setter below repeats this read-change-assign pattern.
            Z0Packet reqPkt = RequestPacket;
            reqPkt.Header = "SM0";
            reqPkt.Payload = new byte[200];
            if (payload != null)
            {
                payload.CopyTo(reqPkt.Payload, 0);
            }
            RequestPacket = reqPkt;
            #endregion
        }
        /// <summary>
        /// Unsigned on read: any four digits come back as 0–65535. A negative value written here
        /// therefore reads back as its 16-bit two's complement, e.g. -1 as 65535.
        /// </summary>
        public int TrafficDirection
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                // Reads bytes 68–71 only when the payload is longer than 72 bytes; otherwise it
                // returns 0.
                if (payload.Length > 68 + 4)
                {
                    // The leading "0" keeps the string parseable when all four bytes are still
                    // zero: "0" plus four null characters trims to "0" and parses as 0, where an
                    // empty string would make Int32.Parse throw. A non-hex character in these
                    // bytes still makes the parse throw FormatException.
                    string off = "0" + ((char)payload[68]).ToString() +
                                 ((char)payload[69]).ToString() +
                                 ((char)payload[70]).ToString() +
                                 ((char)payload[71]).ToString();
                    // Trim() strips surrounding whitespace and Trim('\0') strips trailing null
                    // characters, so a zero-filled field reduces to the prefixed "0".
                    return Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                }
                return 0;
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                // ToString("X") gives unpadded uppercase hex; the zeros pad it and Substring keeps
                // the last four characters. For example, 300 becomes "12C", then "000012C", then
                // "012C". Values above 0xFFFF lose their high digits (0x12345 is stored as
                // "2345"), and a negative value keeps the low 16 bits of its two's-complement form
                // (-1 is stored as "FFFF").
                string vhex = "0000" + (value).ToString("X");
                vhex = vhex.Substring(vhex.Length - 4);
                // Each hex character is written as its ASCII byte. The setter does no length
                // check, so the payload must reach byte 71 or the indexing throws
                // IndexOutOfRangeException.
                reqPkt.Payload[68] = (byte)vhex[0];
                reqPkt.Payload[69] = (byte)vhex[1];
                reqPkt.Payload[70] = (byte)vhex[2];
                reqPkt.Payload[71] = (byte)vhex[3];
                RequestPacket = reqPkt;
            }
        }
        public SensorSetupInfo.BeamDirection BeamDirection
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                SensorSetupInfo.BeamDirection beamDirection;
                // Reads bytes 72–75 when the payload is longer than 76 bytes; a shorter payload
                // yields up.
                if (payload.Length > 72 + 4)
                {
                    string off = "0" + ((char)payload[72]).ToString() +
                                 ((char)payload[73]).ToString() +
                                 ((char)payload[74]).ToString() +
                                 ((char)payload[75]).ToString();
                    int iOff = Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                    try
                    {
                        // The parsed number is cast directly to BeamDirection, so the enum's
                        // numeric values are what travel on the wire.
                        beamDirection = (SensorSetupInfo.BeamDirection)iOff;
                    }
                    catch
                    {
                        beamDirection = SensorSetupInfo.BeamDirection.up;
                    }
                    return beamDirection;
                }
                return SensorSetupInfo.BeamDirection.up;
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                // Writes the enum's underlying integer in the same four-hex-digit form as the
                // numeric fields.
                int iDDir = (int)value;
                string dirhex = "0000" + (iDDir).ToString("X");
                dirhex = dirhex.Substring(dirhex.Length - 4);
                reqPkt.Payload[72] = (byte)dirhex[0];
                reqPkt.Payload[73] = (byte)dirhex[1];
                reqPkt.Payload[74] = (byte)dirhex[2];
                reqPkt.Payload[75] = (byte)dirhex[3];
                RequestPacket = reqPkt;
            }
        }
        public int StopbarRange
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                if (payload.Length > 76 + 4)
                {
                    string off = "0" + ((char)payload[76]).ToString() +
                                 ((char)payload[77]).ToString() +
                                 ((char)payload[78]).ToString() +
                                 ((char)payload[79]).ToString();
                    int iOff = Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                    // Decodes a signed field. Raw values above 0xEFFF are shifted down by 0x10000,
                    // so "FFFF" reads as -1 and "F000" as -4096, while "EFFF" stays 61439. The
                    // readable range is therefore -4096 to 61439.
                    if (iOff > 0xEFFF)
                    {
                        // Subtracting 0xFFFF and then 1 is the same as subtracting 0x10000,
                        // undoing the setter's 16-bit two's-complement output. -4097, however, is
                        // written as "EFFF" and reads back as 61439.
                        iOff = iOff - 0xFFFF - 1;
                    }
                    return iOff;
                }
                return 0;
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                // Negative ranges are written through the same padding and truncation as the other
                // fields, e.g. -20 becomes "FFEC", which the getter turns back into -20.
                string hex = "0000" + (value).ToString("X");
                hex = hex.Substring(hex.Length - 4);
                reqPkt.Payload[76] = (byte)hex[0];
                reqPkt.Payload[77] = (byte)hex[1];
                reqPkt.Payload[78] = (byte)hex[2];
                reqPkt.Payload[79] = (byte)hex[3];
                RequestPacket = reqPkt;
            }
        }
        public int SensorOffset
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                if (payload.Length > 80 + 4)
                {
                    string off = "0" + ((char)payload[80]).ToString() +
                                 ((char)payload[81]).ToString() +
                                 ((char)payload[82]).ToString() +
                                 ((char)payload[83]).ToString();
                    int iOff = Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                    // Same signed decoding as StopbarRange: "FFFF" reads as -1 and the readable
                    // range is -4096 to 61439.
                    if (iOff > 0xEFFF)
                    {
                        iOff = iOff - 0xFFFF - 1;
                    }
                    return iOff;
                }
                return 0;
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                string hex = "0000" + (value).ToString("X");
                hex = hex.Substring(hex.Length - 4);
                reqPkt.Payload[80] = (byte)hex[0];
                reqPkt.Payload[81] = (byte)hex[1];
                reqPkt.Payload[82] = (byte)hex[2];
                reqPkt.Payload[83] = (byte)hex[3];
                RequestPacket = reqPkt;
            }
        }
        public int SensorHeight
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                if (payload.Length > 84 + 4)
                {
                    string off = "0" + ((char)payload[84]).ToString() +
                                 ((char)payload[85]).ToString() +
                                 ((char)payload[86]).ToString() +
                                 ((char)payload[87]).ToString();
                    // Parsed as Int16 rather than Int32, so with HexNumber the raw values
                    // 0x8000–0xFFFF come back negative ("FFFF" gives -1). This is a different
                    // signed cut-off from the 0xEFFF used by StopbarRange and SensorOffset.
                    return Int16.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                }
                return 0;
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                string hex = "0000" + (value).ToString("X");
                hex = hex.Substring(hex.Length - 4);
                reqPkt.Payload[84] = (byte)hex[0];
                reqPkt.Payload[85] = (byte)hex[1];
                reqPkt.Payload[86] = (byte)hex[2];
                reqPkt.Payload[87] = (byte)hex[3];
                RequestPacket = reqPkt;
            }
        }
        public int ApproachSpeed
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                // Returns the raw 0–65535 value with no range check or scaling; the same holds for
                // the getters up to EventCode.
                if (payload.Length > 88 + 4)
                {
                    string off = "0" + ((char)payload[88]).ToString() +
                                 ((char)payload[89]).ToString() +
                                 ((char)payload[90]).ToString() +
                                 ((char)payload[91]).ToString();
                    return Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                }
                return 0;
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                string hex = "0000" + (value).ToString("X");
                hex = hex.Substring(hex.Length - 4);
                reqPkt.Payload[88] = (byte)hex[0];
                reqPkt.Payload[89] = (byte)hex[1];
                reqPkt.Payload[90] = (byte)hex[2];
                reqPkt.Payload[91] = (byte)hex[3];
                RequestPacket = reqPkt;
            }
        }
        public int ActuationMinDuration
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                // The guard 136 + 4 - 1 means at least 140 bytes, exactly enough for bytes
                // 136–139.
                if (payload.Length > 136 + 4 - 1)
                {
                    string off = "0" + ((char)payload[136]).ToString() +
                                 ((char)payload[137]).ToString() +
                                 ((char)payload[138]).ToString() +
                                 ((char)payload[139]).ToString();
                    return Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                }
                return 0;
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                string hex = "0000" + (value).ToString("X");
                hex = hex.Substring(hex.Length - 4);
                reqPkt.Payload[136] = (byte)hex[0];
                reqPkt.Payload[137] = (byte)hex[1];
                reqPkt.Payload[138] = (byte)hex[2];
                reqPkt.Payload[139] = (byte)hex[3];
                RequestPacket = reqPkt;
            }
        }
        public int ActuationPushFrequency
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                // At least 144 bytes are needed, exactly covering bytes 140–143.
                if (payload.Length > 140 + 4 - 1)
                {
                    string off = "0" + ((char)payload[140]).ToString() +
                                 ((char)payload[141]).ToString() +
                                 ((char)payload[142]).ToString() +
                                 ((char)payload[143]).ToString();
                    return Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                }
                return 0;
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                string hex = "0000" + (value).ToString("X");
                hex = hex.Substring(hex.Length - 4);
                reqPkt.Payload[140] = (byte)hex[0];
                reqPkt.Payload[141] = (byte)hex[1];
                reqPkt.Payload[142] = (byte)hex[2];
                reqPkt.Payload[143] = (byte)hex[3];
                RequestPacket = reqPkt;
            }
        }
        public int MinTimeThreshold
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                // Requires more than 148 bytes, one more than bytes 144–147 need; the 200-byte
                // payload from the constructor passes either way.
                if (payload.Length > 144 + 4)
                {
                    string off = "0" + ((char)payload[144]).ToString() +
                                 ((char)payload[145]).ToString() +
                                 ((char)payload[146]).ToString() +
                                 ((char)payload[147]).ToString();
                    return Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                }
                return 0;
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                string hex = "0000" + (value).ToString("X");
                hex = hex.Substring(hex.Length - 4);
                reqPkt.Payload[144] = (byte)hex[0];
                reqPkt.Payload[145] = (byte)hex[1];
                reqPkt.Payload[146] = (byte)hex[2];
                reqPkt.Payload[147] = (byte)hex[3];
                RequestPacket = reqPkt;
            }
        }
        public int MaxTimeThreshold
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                // Requires more than 152 bytes for bytes 148–151.
                if (payload.Length > 148 + 4)
                {
                    string off = "0" + ((char)payload[148]).ToString() +
                                 ((char)payload[149]).ToString() +
                                 ((char)payload[150]).ToString() +
                                 ((char)payload[151]).ToString();
                    return Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                }
                return 0;
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                string hex = "0000" + (value).ToString("X");
                hex = hex.Substring(hex.Length - 4);
                reqPkt.Payload[148] = (byte)hex[0];
                reqPkt.Payload[149] = (byte)hex[1];
                reqPkt.Payload[150] = (byte)hex[2];
                reqPkt.Payload[151] = (byte)hex[3];
                RequestPacket = reqPkt;
            }
        }
        public int VirtualLength
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                // ">=" here makes 156 bytes exactly enough for bytes 152–155.
                if (payload.Length >= 152 + 4)
                {
                    string off = "0" + ((char)payload[152]).ToString() +
                                 ((char)payload[153]).ToString() +
                                 ((char)payload[154]).ToString() +
                                 ((char)payload[155]).ToString();
                    return Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                }
                return 0;
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                string hex = "0000" + (value).ToString("X");
                hex = hex.Substring(hex.Length - 4);
                reqPkt.Payload[152] = (byte)hex[0];
                reqPkt.Payload[153] = (byte)hex[1];
                reqPkt.Payload[154] = (byte)hex[2];
                reqPkt.Payload[155] = (byte)hex[3];
                RequestPacket = reqPkt;
            }
        }
        public int WWDIOnThreshold
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                // At least 160 bytes, exactly covering bytes 156–159.
                if (payload.Length > 156 + 4 - 1)
                {
                    string off = "0" + ((char)payload[156]).ToString() +
                                 ((char)payload[157]).ToString() +
                                 ((char)payload[158]).ToString() +
                                 ((char)payload[159]).ToString();
                    return Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                }
                return 0;
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                string hex = "0000" + (value).ToString("X");
                hex = hex.Substring(hex.Length - 4);
                reqPkt.Payload[156] = (byte)hex[0];
                reqPkt.Payload[157] = (byte)hex[1];
                reqPkt.Payload[158] = (byte)hex[2];
                reqPkt.Payload[159] = (byte)hex[3];
                RequestPacket = reqPkt;
            }
        }
        public int WWDIOffThreshold
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                // At least 164 bytes, exactly covering bytes 160–163.
                if (payload.Length > 160 + 4 - 1)
                {
                    string off = "0" + ((char)payload[160]).ToString() +
                                 ((char)payload[161]).ToString() +
                                 ((char)payload[162]).ToString() +
                                 ((char)payload[163]).ToString();
                    return Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                }
                return 0;
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                string hex = "0000" + (value).ToString("X");
                hex = hex.Substring(hex.Length - 4);
                reqPkt.Payload[160] = (byte)hex[0];
                reqPkt.Payload[161] = (byte)hex[1];
                reqPkt.Payload[162] = (byte)hex[2];
                reqPkt.Payload[163] = (byte)hex[3];
                RequestPacket = reqPkt;
            }
        }
        /// <summary>
        /// Stored at bytes 92–95, next to ApproachSpeed in the 68–95 block rather than beside the
        /// WWDI thresholds at 156–163.
        /// </summary>
        public int WWDITimer
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                if (payload.Length > 92 + 4 - 1)
                {
                    string off = "0" + ((char)payload[92]).ToString() +
                                 ((char)payload[93]).ToString() +
                                 ((char)payload[94]).ToString() +
                                 ((char)payload[95]).ToString();
                    return Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                }
                return 0;
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                string hex = "0000" + (value).ToString("X");
                hex = hex.Substring(hex.Length - 4);
                reqPkt.Payload[92] = (byte)hex[0];
                reqPkt.Payload[93] = (byte)hex[1];
                reqPkt.Payload[94] = (byte)hex[2];
                reqPkt.Payload[95] = (byte)hex[3];
                RequestPacket = reqPkt;
            }
        }
        public int EventCode
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                // Uses the 108-byte check shared by every getter from here on; bytes 104–107 fit
                // inside it.
                if (payload.Length > 108)
                {
                    string off = "0" + ((char)payload[104]).ToString() +
                                 ((char)payload[105]).ToString() +
                                 ((char)payload[106]).ToString() +
                                 ((char)payload[107]).ToString();
                    return Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                }
                return 0;
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                string hex = "0000" + (value).ToString("X");
                hex = hex.Substring(hex.Length - 4);
                reqPkt.Payload[104] = (byte)hex[0];
                reqPkt.Payload[105] = (byte)hex[1];
                reqPkt.Payload[106] = (byte)hex[2];
                reqPkt.Payload[107] = (byte)hex[3];
                RequestPacket = reqPkt;
            }
        }
        public double TrackerDiscoveryTime
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                if (payload.Length > 108)
                {
                    string off = "0" + ((char)payload[0]).ToString() +
                                 ((char)payload[1]).ToString() +
                                 ((char)payload[2]).ToString() +
                                 ((char)payload[3]).ToString();
                    // The raw count is read from bytes 0–3 and later scaled by 1/201.
                    double tmp = Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                    // Counts outside 2–2008 are replaced by 60 before scaling, so a zero-filled
                    // payload reads as 60 / 201 ≈ 0.2985.
                    if ((tmp < 2) || (tmp > 2008))
                    {
                        tmp = (60);
                    }
                    // Otherwise the count is divided by 201, e.g. "00C9" (201) reads as 1.0 and
                    // "0192" (402) as 2.0.
                    tmp = tmp / 201.0;
                    return tmp;
                }
                else
                {
                    // A payload of 108 bytes or less gives the same default as an out-of-range
                    // count.
                    return (60 / 201.0);
                }
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                // Inverse of the getter. The value is multiplied by 201 and rounded with
                // Math.Round's default round-half-to-even: 1.5 gives 301.5, rounded to 302
                // ("012E"), which reads back as about 1.5025. Results outside 2–2008 are still
                // written, but they read back as the default.
                int toffc = (int)Math.Round(value * 201);
                string hex = "0000" + (toffc).ToString("X");
                hex = hex.Substring(hex.Length - 4);
                reqPkt.Payload[0] = (byte)hex[0];
                reqPkt.Payload[1] = (byte)hex[1];
                reqPkt.Payload[2] = (byte)hex[2];
                reqPkt.Payload[3] = (byte)hex[3];
                RequestPacket = reqPkt;

            }
        }
        public int TrackPointVitality
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                if (payload.Length > 108)
                {
                    string off = "0" + ((char)payload[4]).ToString() +
                                 ((char)payload[5]).ToString() +
                                 ((char)payload[6]).ToString() +
                                 ((char)payload[7]).ToString();
                    double toffc = Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                    // Raw counts 1–32 are accepted; anything else, including the 0 of a
                    // zero-filled payload, becomes 20.
                    if ((toffc < 1) || (toffc > 32))
                    {
                        toffc = (20);
                    }
                    // Turns the count into a percentage of 32, rounded half up: 20 gives 62.5 +
                    // 0.5, truncated to 63, and 32 gives 100.
                    return (int)((toffc / 32.0) * 100.0 + 0.5);
                }
                else
                {
                    // A short payload returns the default count of 20 expressed as 63 percent.
                    return (int)((20 / 32.0) * 100.0 + 0.5);
                }
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                // Overwrites value with the count, converting percent back to a 0–32 count rounded
                // half up. 63 gives 20.16 + 0.5, truncated to 20, which reads back as 63. 1 gives
                // 0.82, truncated to 0, which the getter replaces with 20.
                value = (int)(value / 100.0 * 32 + 0.5);
                string hex = "0000" + (value).ToString("X");
                hex = hex.Substring(hex.Length - 4);
                reqPkt.Payload[4] = (byte)hex[0];
                reqPkt.Payload[5] = (byte)hex[1];
                reqPkt.Payload[6] = (byte)hex[2];
                reqPkt.Payload[7] = (byte)hex[3];
                RequestPacket = reqPkt;
            }
        }

        public int TrackerMergeProximity
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                if (payload.Length > 108)
                {
                    string off = "0" + ((char)payload[8]).ToString() +
                                 ((char)payload[9]).ToString() +
                                 ((char)payload[10]).ToString() +
                                 ((char)payload[11]).ToString();
                    int val = Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                    // Accepts 1–100; zero (as in a fresh payload) or anything larger reads as 20.
                    // The setter writes any value without this check.
                    if ((val < 1) || (val > 100))
                    {
                        val = 20;
                    }
                    return val;
                }
                else
                {
                    // Default for a payload of 108 bytes or less, matching the out-of-range
                    // result.
                    return 20;
                }
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                string hex = "0000" + (value).ToString("X");
                hex = hex.Substring(hex.Length - 4);
                reqPkt.Payload[8] = (byte)hex[0];
                reqPkt.Payload[9] = (byte)hex[1];
                reqPkt.Payload[10] = (byte)hex[2];
                reqPkt.Payload[11] = (byte)hex[3];
                RequestPacket = reqPkt;
            }
        }
        public int TrackerMatchProximity
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                if (payload.Length > 108)
                {
                    string off = "0" + ((char)payload[12]).ToString() +
                                 ((char)payload[13]).ToString() +
                                 ((char)payload[14]).ToString() +
                                 ((char)payload[15]).ToString();
                    int val = Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                    // Same 1–100 window and default of 20 as TrackerMergeProximity, applied to
                    // bytes 12–15.
                    if ((val < 1) || (val > 100))
                    {
                        val = 20;
                    }
                    return val;
                }
                else
                {
                    return 20;
                }
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                string hex = "0000" + (value).ToString("X");
                hex = hex.Substring(hex.Length - 4);
                reqPkt.Payload[12] = (byte)hex[0];
                reqPkt.Payload[13] = (byte)hex[1];
                reqPkt.Payload[14] = (byte)hex[2];
                reqPkt.Payload[15] = (byte)hex[3];
                RequestPacket = reqPkt;
            }
        }
        public double TrackerMinExtension
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                if (payload.Length > 108)
                {
                    string off = "0" + ((char)payload[16]).ToString() +
                                 ((char)payload[17]).ToString() +
                                 ((char)payload[18]).ToString() +
                                 ((char)payload[19]).ToString();
                    var val = Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                    // The count is divided by 201 and rounded to two decimals before the range
                    // check. A raw 1 (≈0.005, rounded to 0.0) falls below 0.01 and reads as 0.25,
                    // while a raw 2 (≈0.00995) rounds to 0.01 and is accepted.
                    var dVal = Math.Round((val / 201.0), 2);
                    if ((dVal < (0.01)) || (dVal > 2))
                    {
                        dVal = 0.25;
                    }
                    return dVal;
                }
                else
                {
                    // The fallback 0.25 corresponds to a raw count of about 50, since 50 / 201 ≈
                    // 0.2488 rounds to 0.25.
                    return 0.25;
                }
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                // 0.25 × 201 = 50.25 rounds to 50 and is written as "0032".
                int iToffc = (int)Math.Round(value * 201, 0);
                string hex = "0000" + (iToffc).ToString("X");
                hex = hex.Substring(hex.Length - 4);
                reqPkt.Payload[16] = (byte)hex[0];
                reqPkt.Payload[17] = (byte)hex[1];
                reqPkt.Payload[18] = (byte)hex[2];
                reqPkt.Payload[19] = (byte)hex[3];
                RequestPacket = reqPkt;
            }
        }
        public double TrackerMaxExtension
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                if (payload.Length > 108)
                {
                    string off = "0" + ((char)payload[20]).ToString() +
                                 ((char)payload[21]).ToString() +
                                 ((char)payload[22]).ToString() +
                                 ((char)payload[23]).ToString();
                    var val = Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                    // Same scaling as TrackerMinExtension, but with a 0.01–6 window and a default
                    // of 1; e.g. raw 1206 ("04B6") reads as 6.0.
                    var dVal = Math.Round((val / 201.0), 2);
                    if ((dVal < (0.01)) || (dVal > 6))
                    {
                        dVal = 1;
                    }
                    return dVal;
                }
                else
                {
                    return 1;
                }
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                // 6 × 201 = 1206 becomes "04B6", the largest count this getter accepts without
                // falling back.
                int iToffc = (int)Math.Round(value * 201, 0);
                string hex = "0000" + (iToffc).ToString("X");
                hex = hex.Substring(hex.Length - 4);
                reqPkt.Payload[20] = (byte)hex[0];
                reqPkt.Payload[21] = (byte)hex[1];
                reqPkt.Payload[22] = (byte)hex[2];
                reqPkt.Payload[23] = (byte)hex[3];
                RequestPacket = reqPkt;
            }
        }
        public int TrackerPassingSpeed
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                if (payload.Length > 108)
                {
                    string off = "0" + ((char)payload[24]).ToString() +
                                 ((char)payload[25]).ToString() +
                                 ((char)payload[26]).ToString() +
                                 ((char)payload[27]).ToString();
                    int val = Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                    // Values 1–100 are passed through; anything else, including 0 from a fresh
                    // payload, reads as 35.
                    if ((val < 1) || (val > 100))
                    {
                        val = 35;
                    }
                    return val;
                }
                else
                {
                    return 35;
                }
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                string hex = "0000" + (value).ToString("X");
                hex = hex.Substring(hex.Length - 4);
                reqPkt.Payload[24] = (byte)hex[0];
                reqPkt.Payload[25] = (byte)hex[1];
                reqPkt.Payload[26] = (byte)hex[2];
                reqPkt.Payload[27] = (byte)hex[3];
                RequestPacket = reqPkt;
            }
        }
        public int TriggerSpeedChannel
        {
            get
            {
                byte[] payload = RequestPacket.Payload;
                if (payload.Length > 108)
                {
                    string off = "0" + ((char)payload[28]).ToString() +
                                 ((char)payload[29]).ToString() +
                                 ((char)payload[30]).ToString() +
                                 ((char)payload[31]).ToString();
                    int val = Int32.Parse(off.Trim().Trim('\0'), System.Globalization.NumberStyles.HexNumber);
                    // Only channels 0–7 are passed through; any other raw value reads as 0, the
                    // same as a short payload.
                    if ((val < 0) || (val > 7))
                    {
                        val = 0;
                    }
                    return val;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                Z0Packet reqPkt = RequestPacket;
                string hex = "0000" + (value).ToString("X");
                hex = hex.Substring(hex.Length - 4);
                reqPkt.Payload[28] = (byte)hex[0];
                reqPkt.Payload[29] = (byte)hex[1];
                reqPkt.Payload[30] = (byte)hex[2];
                reqPkt.Payload[31] = (byte)hex[3];
                RequestPacket = reqPkt;
            }
        }
    }
}
