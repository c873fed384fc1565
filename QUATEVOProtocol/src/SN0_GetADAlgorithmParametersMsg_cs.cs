/*
 * Builds the SN0 request, which carries no payload, and decodes the response payload on demand
 * into sensor-setup and tracker parameters. Each property getter re-reads ResponsePacket.Payload
 * and decodes one or more four-character fields at fixed offsets: it prefixes "0", strips
 * whitespace and NUL padding, and parses the result as hexadecimal. Every getter checks the
 * payload length first and falls back to 0, null or a fixed default when the payload is too short.
 * Several tracker getters also replace out-of-range values with defaults. GetSensorSetupInfo
 * gathers six of these decoded values from the current response into a SensorSetupInfo.
 */
using QUATEVOProtocol;
using System;

namespace QUATEVOProtocol
{
    public class SN0_GetADAlgorithmParametersMsg : SS200Msg
    {
        public SN0_GetADAlgorithmParametersMsg()
            : base()
        {
            // The header and empty payload are set on a local and then written back through
            // RequestPacket, so the request goes out with the SN0 header and no data bytes.
            // AddedTimeout is set to 500 here, as in SN5, while SN1 and SN2 leave it unset.
            Z0Packet rpi = RequestPacket;
            rpi.Header = "SN0";
            rpi.Payload = new byte[0];
            RequestPacket = rpi;
            AddedTimeout = 500;
        }

        /// <summary>
        /// Specifies the number of zones to shift old counts in the beginning of the actuation
        /// </summary>
        public int NumberofOldZones
        {
            get
            {
                // The field occupies bytes 0-3. The leading "0" keeps a field of only spaces or
                // NULs parseable. For example, bytes '0','0','1','4' give "00014" = 20, and four
                // NULs trim down to "0" = 0.
                byte[] payload = ResponsePacket.Payload;

                // Reads only when the payload has at least five bytes; anything shorter returns 0.
                if (payload.Length > 4)
                {
                    string str = "0" + (char)payload[0];
                    str += (char)payload[1];
                    str += (char)payload[2];
                    str += (char)payload[3];
                    str = str.Trim().Trim((Char)0);
                    // Non-hex characters left after trimming make int.Parse throw FormatException,
                    // and nothing in this getter catches it.
                    return (int.Parse(str, System.Globalization.NumberStyles.HexNumber));
                }
                else
                    return 0;
            }
        }
        /// <summary>
        /// Specifies 16 ZoneStart and ZoneStop bins
        /// </summary>
        public int[] ZoneStartStopBins
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                // Sixteen four-character fields follow the first one, so the array is filled from
                // bytes 4 to 67.
                int[] ZoneStartStopBins = new int[16];

                // Needs at least 69 bytes; a shorter payload returns null instead of a partly
                // filled array.
                if (payload.Length > 68)
                {
                    int start = 4; // position start of first (here second since first is NumberOfOldZones) zone boundary
                    string str;
                    for (int i = 0; i < ZoneStartStopBins.Length; i++)
                    {
                        // The offset start + i*start uses the field width 4 as both base and
                        // stride, giving 4 + 4i. So i = 0 reads bytes 4-7 and i = 15 reads bytes
                        // 64-67.
                        str = "0" + (char)payload[(start) + (i * start)];
                        str += (char)payload[(start) + (i * start) + 1];
                        str += (char)payload[(start) + (i * start) + 2];
                        str += (char)payload[(start) + (i * start) + 3];
                        str = str.Trim().Trim((Char)0);
                        ZoneStartStopBins[i] = int.Parse(str, System.Globalization.NumberStyles.HexNumber);
                    }
                    return ZoneStartStopBins;
                }
                else
                    return null;
            }
        }
        /// <summary>
        /// Specifies the traffic flow direction relative to the placement of the DAC sensor
        /// </summary>
        public int TrafficDirection
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                // Reads bytes 68-71 once the payload has at least 73 bytes. GetSensorSetupInfo
                // casts the result to SensorSetupInfo.TrafficDirection, where 1 is approaching and
                // 2 departing.
                if (payload.Length > 72)
                {
                    // position 68 = 4 + 8 * 8;
                    string str = "0" + (char)payload[68];
                    str += (char)payload[69];
                    str += (char)payload[70];
                    str += (char)payload[71];
                    str = str.Trim().Trim((Char)0);
                    return (int.Parse(str, System.Globalization.NumberStyles.HexNumber));
                }
                else
                    return 0;
            }
        }
        public SensorSetupInfo.BeamDirection BeamDirection
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                // Bytes 72-75, read when at least 77 bytes are present. A parsed 1 corresponds to
                // up and 0 to down, and a shorter payload yields up.
                if (payload.Length > 76)
                {
                    string str = "0" + (char)payload[72];
                    str += (char)payload[73];
                    str += (char)payload[74];
                    str += (char)payload[75];
                    int temp = int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber);

                    try
                    {
                        return (SensorSetupInfo.BeamDirection)temp;
                    }
                    catch
                    {
                        return SensorSetupInfo.BeamDirection.up;
                    }
                }
                else
                    return SensorSetupInfo.BeamDirection.up;
            }
        }
        public int StopbarRange
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                // Bytes 76-79, read when the payload has at least 81 bytes.
                if (payload.Length > 80)
                {
                    string str = "0" + (char)payload[76];
                    str += (char)payload[77];
                    str += (char)payload[78];
                    str += (char)payload[79];
                    int temp = int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber);
                    // Converts the 16-bit field to a signed value. Raw values above 61439 (hex
                    // EFFF) have 65536 subtracted, so "FFFE" = 65534 becomes -2 and "F000" = 61440
                    // becomes -4096, while 0 to 61439 stay positive.
                    if (temp > 61439)
                        temp = temp - 65535 - 1;
                    return temp;
                }
                else
                    return 0;
            }
        }
        public int SensorOffset
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                if (payload.Length > 84)
                {
                    string str = "0" + (char)payload[80];
                    str += (char)payload[81];
                    str += (char)payload[82];
                    str += (char)payload[83];
                    int temp = int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber);
                    // Same signed conversion as StopbarRange, applied to bytes 80-83, so the
                    // offset can be negative; "FFFF" gives -1.
                    if (temp > 61439)
                        temp = temp - 65535 - 1;
                    return temp;
                }
                else
                    return 0;
            }
        }
        public int SensorHeight
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                // Bytes 84-87, taken as unsigned; the result is 0 when fewer than 89 bytes are
                // present.
                if (payload.Length > 88)
                {
                    string str = "0" + (char)payload[84];
                    str += (char)payload[85];
                    str += (char)payload[86];
                    str += (char)payload[87];
                    return (int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber));
                }
                else
                    return 0;
            }
        }
        public int ApproachSpeed
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                // Bytes 88-91, unsigned, read when at least 93 bytes are present.
                if (payload.Length > 92)
                {
                    string str = "0" + (char)payload[88];
                    str += (char)payload[89];
                    str += (char)payload[90];
                    str += (char)payload[91];
                    return (int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber));
                }
                else
                    return 0;
            }
        }
        public int ActuationMinDuration
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                // Bytes 136-139, read once the payload has at least 140 bytes.
                if (payload.Length > 139)
                {
                    string str = "0" + (char)payload[136];
                    str += (char)payload[137];
                    str += (char)payload[138];
                    str += (char)payload[139];
                    return (int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber));
                }
                else
                    return 0;
            }
        }
        public int ActuationPushFrequency
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                // Bytes 140-143. From here through WWDIOffThreshold, each getter reads the next
                // four bytes and requires the payload to reach that field's last byte, ending with
                // bytes 160-163.
                if (payload.Length > 143)
                {
                    string str = "0" + (char)payload[140];
                    str += (char)payload[141];
                    str += (char)payload[142];
                    str += (char)payload[143];
                    return (int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber));
                }
                else
                    return 0;
            }
        }
        public int MinTimeThreshold
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                if (payload.Length > 147)
                {
                    string str = "0" + (char)payload[144];
                    str += (char)payload[145];
                    str += (char)payload[146];
                    str += (char)payload[147];
                    return (int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber));
                }
                else
                    return 0;
            }
        }
        public int MaxTimeThreshold
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                if (payload.Length > 151)
                {
                    string str = "0" + (char)payload[148];
                    str += (char)payload[149];
                    str += (char)payload[150];
                    str += (char)payload[151];
                    return (int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber));
                }
                else
                    return 0;
            }
        }
        public int VirtualLength
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                if (payload.Length > 155)
                {
                    string str = "0" + (char)payload[152];
                    str += (char)payload[153];
                    str += (char)payload[154];
                    str += (char)payload[155];
                    return (int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber));
                }
                else
                    return 0;
            }
        }
        public int WWDIOnThreshold
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                if (payload.Length > 159)
                {
                    string str = "0" + (char)payload[156];
                    str += (char)payload[157];
                    str += (char)payload[158];
                    str += (char)payload[159];
                    return (int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber));
                }
                else
                    return 0;
            }
        }
        public int WWDIOffThreshold
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                if (payload.Length > 163)
                {
                    string str = "0" + (char)payload[160];
                    str += (char)payload[161];
                    str += (char)payload[162];
                    str += (char)payload[163];
                    return (int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber));
                }
                else
                    return 0;
            }
        }
        public int WWDITimer
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                // Bytes 92-95, which sit between ApproachSpeed and EventCode in the payload even
                // though this getter is declared among the later ones.
                if (payload.Length > 95)
                {
                    // position 92 = 4 + 8 * 11;
                    string str = "0" + (char)payload[92];
                    str += (char)payload[93];
                    str += (char)payload[94];
                    str += (char)payload[95];
                    return (int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber));
                }
                else
                    return 0;
            }
        }
        public int EventCode
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                // Bytes 104-107, read when the payload has at least 109 bytes.
                if (payload.Length > 108)
                {
                    string str = "0" + (char)payload[104];
                    str += (char)payload[105];
                    str += (char)payload[106];
                    str += (char)payload[107];
                    return (int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber));
                }
                else
                    return 0;
            }
        }
        /// <summary>
        /// Specifies tracker discovery time
        /// </summary>
        public double TrackerDiscoveryTime
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                // Reads bytes 0-3. Like every tracker getter below, it decodes only when the
                // payload exceeds 108 bytes.
                if (payload.Length > 108)
                {
                    string str = "0" + (char)payload[0];
                    str += (char)payload[1];
                    str += (char)payload[2];
                    str += (char)payload[3];

                    double discoveryTime = int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber);
                    // Raw values outside 2..2008 become 60 before scaling, and the result is the
                    // raw count divided by 201. Raw 201 gives 1.0, the default 60 gives about
                    // 0.299, and 2008 gives about 9.99.
                    if (discoveryTime < 2 || discoveryTime > 2008)
                        discoveryTime = 60;
                    return discoveryTime / 201.0;
                }
                else
                    return 60 / 201.0;
            }
        }
        public int TrackPointVitality
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                if (payload.Length > 108)
                {
                    string str = "0" + (char)payload[4];
                    str += (char)payload[5];
                    str += (char)payload[6];
                    str += (char)payload[7];

                    int vitality = int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber);
                    // Raw values outside 1..32 become 20. The result is the value as a percentage
                    // of 32, rounded half up by adding 0.5 before the int cast, so 20 gives 63, 32
                    // gives 100 and 1 gives 3.
                    if (vitality < 1 || vitality > 32)
                        vitality = 20;
                    return (int)(vitality / 32.0 * 100 + 0.5);
                }
                else
                    return (int)(20 / 32.0 * 100 + 0.5);
            }
        }
        public int TrackerMergeProximity
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                if (payload.Length > 108)
                {
                    string str = "0" + (char)payload[8];
                    str += (char)payload[9];
                    str += (char)payload[10];
                    str += (char)payload[11];

                    int proximity = int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber);
                    // Bytes 8-11. Only 1..100 is kept, and anything else, including a zero or
                    // blank field, becomes 20.
                    if (proximity < 1 || proximity > 100)
                        proximity = 20;
                    return proximity;
                }
                else
                    return 20;
            }
        }
        public int TrackerMatchProximity
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                if (payload.Length > 108)
                {
                    string str = "0" + (char)payload[12];
                    str += (char)payload[13];
                    str += (char)payload[14];
                    str += (char)payload[15];

                    int proximity = int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber);
                    // Same 1..100 check and default of 20 as TrackerMergeProximity, applied to
                    // bytes 12-15.
                    if (proximity < 1 || proximity > 100)
                        proximity = 20;
                    return proximity;
                }
                else
                    return 20;
            }
        }
        public double TrackerMinExtension
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                if (payload.Length > 108)
                {
                    string str = "0" + (char)payload[16];
                    str += (char)payload[17];
                    str += (char)payload[18];
                    str += (char)payload[19];

                    double length = int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber);
                    // Scales by 1/201 and rounds to two decimals before the range check. Raw 2
                    // (0.00995) rounds to 0.01 and is kept, raw 1 rounds to 0.0 and becomes 0.25,
                    // and anything over 2.0 also becomes 0.25.
                    length = Math.Round((length / 201.0), 2);
                    if ((length < 0.01) || (length > 2.0))
                        length = 0.25;
                    return length;
                }
                else
                    return 0.25;
            }
        }
        public double TrackerMaxExtension
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                if (payload.Length > 108)
                {
                    string str = "0" + (char)payload[20];
                    str += (char)payload[21];
                    str += (char)payload[22];
                    str += (char)payload[23];

                    double length = int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber);
                    length = Math.Round((length / 201.0), 2);
                    // Bytes 20-23. Because rounding happens before the check, raw 1207 (about
                    // 6.005) rounds to 6.0 and passes, while raw 1208 rounds to 6.01 and is
                    // replaced by 1.0.
                    if (length < 0.01 || length > 6.0)
                        length = 1.0;
                    return length;
                }
                else
                    return 1.0;
            }
        }
        public int TrackerPassingSpeed
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                if (payload.Length > 108)
                {
                    string str = "0" + (char)payload[24];
                    str += (char)payload[25];
                    str += (char)payload[26];
                    str += (char)payload[27];

                    int speed = int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber);
                    // Bytes 24-27. Values outside 1..100 fall back to 35, which is also the result
                    // for a short payload.
                    if (speed < 1 || speed > 100)
                        speed = 35;
                    return speed;
                }
                else
                    return 35;
            }
        }
        public int TriggerSpeedChannel
        {
            get
            {
                byte[] payload = ResponsePacket.Payload;
                if (payload.Length > 108)
                {
                    string str = "0" + (char)payload[28];
                    str += (char)payload[29];
                    str += (char)payload[30];
                    str += (char)payload[31];

                    int trigger = int.Parse(str.Trim().Trim((Char)0), System.Globalization.NumberStyles.HexNumber);
                    // Bytes 28-31. Only 0 to 7 are kept, and anything larger becomes 0.
                    if (trigger < 0 || trigger > 7)
                        trigger = 0;
                    return trigger;
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Get a Sensor setup object using response
        /// </summary>
        public SensorSetupInfo GetSensorSetupInfo()
        {
            // Each property read below parses the payload again on its own, so a FormatException
            // from any one field aborts the whole call. The traffic-direction int is cast to the
            // enum without a range check, so a short payload's 0 yields a value that matches no
            // named member.
            SensorSetupInfo setup = new SensorSetupInfo();

            // Traffic direction
            setup._trafficDirection = (SensorSetupInfo.TrafficDirection)TrafficDirection;

            // Beam direction
            setup._beamDirection = BeamDirection;

            // Distance to stopbar
            setup._distanceToStopBar = StopbarRange;

            // Distance to lane center
            setup._distanceToLaneCenter = SensorOffset;

            // Distance above road
            setup._distanceAboveRoad = SensorHeight;

            // Virtual length
            setup._virtualLength = VirtualLength;

            return setup;
        }
    }

    /// <summary>
    /// Plain holder whose public fields are filled one by one by GetSensorSetupInfo, with no
    /// validation of their values.
    /// </summary>
    public class SensorSetupInfo
    {
        // LeftRight, twoway and traveldebug are display cases no sensor reports.
        public enum TrafficDirection { approaching = 1, departing, LeftRight, twoway, traveldebug };
        // up: the beam points away from the intersection, so ranges add the stop-bar distance.
        // The names after down are the ones the job screens use.
        public enum BeamDirection { up = 1, down = 0,
            /// <summary>
            /// Each alias shares the underlying value of up (1) or down (0). A parsed 1 therefore
            /// compares equal to up and to every alias on this line.
            /// </summary>
            callMeAwayFromTheIntersection = up, opposed = up, Ltbeam = up, Traveling = up, Upstream = up,
            Downwards = down };

        public TrafficDirection _trafficDirection;
        public BeamDirection _beamDirection;
        /// <summary>
        /// Distances copied from StopbarRange and SensorOffset may be negative after their signed
        /// conversion.
        /// </summary>
        public int _distanceToStopBar;
        public int _distanceToLaneCenter;
        public int _distanceAboveRoad;
        public int _virtualLength;
    }
}
