/*
 * Sends SN5 with no payload and an AddedTimeout of 500, then decodes a 192-byte reply as six
 * consecutive 32-byte blocks of eight four-character hex values. The blocks hold group
 * definitions, logic, minimum speed, maximum speed, minimum ETA and maximum ETA. Each getter
 * returns null if the length differs from 192 or if anything inside its try block throws, so one
 * malformed field loses its whole block. Group is a separate holder whose setters turn raw
 * integers into one group's settings: zone flags with a count, a logic code, speeds and ETAs.
 */
using QUATEVOProtocol;
using System;

namespace QUATEVOProtocol
{
    public class SN5_GetGroupDefinitionMsg : SS200Msg
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SN5_GetGroupDefinitionMsg()
            : base()
        {
            // Same request setup as SN0: the header and empty payload are set on a local and
            // written back through RequestPacket.
            Z0Packet rpi = RequestPacket;
            rpi.Header = "SN5";
            rpi.Payload = new byte[0];
            RequestPacket = rpi;

            AddedTimeout = 500;
        }

        /// <summary>
        /// Get Group Zones
        /// </summary>
        public int[] GroupDefinition
        {
            get
            {
                // The catch turns any exception in this block, such as a FormatException from a
                // non-hex field, into a null result.
                try
                {
                    byte[] payload = ResponsePacket.Payload;
                    int[] gd = new int[8];
                    // The first block occupies bytes 0-31, and value i comes from bytes 4i to
                    // 4i+3.
                    if (payload.Length == 192)
                    {
                        int zoneCmd = 4;
                        for (int i = 0; i < 8; i++)
                        {
                            string str = "0" + (char)payload[i * zoneCmd];
                            str += (char)payload[i * zoneCmd + 1];
                            str += (char)payload[i * zoneCmd + 2];
                            str += (char)payload[i * zoneCmd + 3];
                            str = str.Trim().Trim((Char)0);
                            gd[i] = int.Parse(str, System.Globalization.NumberStyles.HexNumber);
                        }
                        return gd;
                    }
                }
                catch
                {
                    return null;
                }
                return null;
            }
        }

        public int[] GroupLogic
        {
            get
            {
                try
                {
                    byte[] payload = ResponsePacket.Payload;
                    int[] gl = new int[8];
                    // second set of 8 zones logic, third 8 zones min, etc
                    if (payload.Length == 192)
                    {
                        int zoneCmd = 4;
                        // GroupLogic reads bytes 32-63, with value i at 32 + 4i; for example, i =
                        // 7 reads bytes 60-63.
                        int zone2Cmd = 8 * zoneCmd; // length of zone1 payload = 8 * zoneCmd
                        for (int i = 0; i < 8; i++)
                        {
                            string str = "0" + (char)payload[zone2Cmd + i * zoneCmd];
                            str += (char)payload[zone2Cmd + i * zoneCmd + 1];
                            str += (char)payload[zone2Cmd + i * zoneCmd + 2];
                            str += (char)payload[zone2Cmd + i * zoneCmd + 3];
                            str = str.Trim().Trim((Char)0);
                            gl[i] = int.Parse(str, System.Globalization.NumberStyles.HexNumber);
                        }
                        return gl;
                    }
                }
                catch
                {
                    return null;
                }
                return null;
            }
        }

        public int[] GroupMinSpeed
        {
            get
            {
                try
                {
                    byte[] payload = ResponsePacket.Payload;
                    int[] gms = new int[8];
                    // second set of 8 zones logic, third 8 zones min, etc
                    if (payload.Length == 192)
                    {
                        int zoneCmd = 4;
                        // 16 × 4 = 64, so the third block spans bytes 64-95.
                        int zone3Cmd = 16 * zoneCmd;
                        for (int i = 0; i < 8; i++)
                        {
                            string str = "0" + (char)payload[zone3Cmd + i * zoneCmd];
                            str += (char)payload[zone3Cmd + i * zoneCmd + 1];
                            str += (char)payload[zone3Cmd + i * zoneCmd + 2];
                            str += (char)payload[zone3Cmd + i * zoneCmd + 3];
                            str = str.Trim().Trim((Char)0);
                            gms[i] = int.Parse(str, System.Globalization.NumberStyles.HexNumber);
                        }
                        return gms;
                    }
                }
                catch
                {
                    return null;
                }
                return null;
            }
        }

        public int[] GroupMaxSpeed
        {
            get
            {
                try
                {
                    byte[] payload = ResponsePacket.Payload;
                    int[] gmxs = new int[8];
                    // second set of 8 zones logic, third 8 zones min, etc
                    if (payload.Length == 192)
                    {
                        int zoneCmd = 4;
                        // 24 × 4 = 96, so the fourth block spans bytes 96-127.
                        int zone4Cmd = 24 * zoneCmd;
                        for (int i = 0; i < 8; i++)
                        {
                            string str = "0" + (char)payload[zone4Cmd + i * zoneCmd];
                            str += (char)payload[zone4Cmd + i * zoneCmd + 1];
                            str += (char)payload[zone4Cmd + i * zoneCmd + 2];
                            str += (char)payload[zone4Cmd + i * zoneCmd + 3];
                            str = str.Trim().Trim((Char)0);
                            gmxs[i] = int.Parse(str, System.Globalization.NumberStyles.HexNumber);
                        }
                        return gmxs;
                    }
                }
                catch
                {
                    return null;
                }
                return null;
            }
        }

        public int[] GroupMinETA
        {
            get
            {
                try
                {
                    byte[] payload = ResponsePacket.Payload;
                    int[] gmes = new int[8];
                    // second set of 8 zones logic, third 8 zones min, etc
                    if (payload.Length == 192)
                    {
                        int zoneCmd = 4;
                        // 32 × 4 = 128, so the fifth block spans bytes 128-159. The values come
                        // back as plain integers, not as the float ETAs that Group stores.
                        int zone5Cmd = 32 * zoneCmd;
                        for (int i = 0; i < 8; i++)
                        {
                            string str = "0" + (char)payload[zone5Cmd + i * zoneCmd];
                            str += (char)payload[zone5Cmd + i * zoneCmd + 1];
                            str += (char)payload[zone5Cmd + i * zoneCmd + 2];
                            str += (char)payload[zone5Cmd + i * zoneCmd + 3];
                            str = str.Trim().Trim((Char)0);
                            gmes[i] = int.Parse(str, System.Globalization.NumberStyles.HexNumber);
                        }
                        return gmes;
                    }
                }
                catch
                {
                    return null;
                }
                return null;
            }
        }

        public int[] GroupMaxETA
        {
            get
            {
                try
                {
                    byte[] payload = ResponsePacket.Payload;
                    int[] gmxes = new int[8];
                    // second set of 8 zones logic, third 8 zones min, etc
                    if (payload.Length == 192)
                    {
                        int zoneCmd = 4;
                        // 40 × 4 = 160, so the last block spans bytes 160-191, ending exactly at
                        // the 192-byte payload length.
                        int zone6Cmd = 40 * zoneCmd;
                        for (int i = 0; i < 8; i++)
                        {
                            string str = "0" + (char)payload[zone6Cmd + i * zoneCmd];
                            str += (char)payload[zone6Cmd + i * zoneCmd + 1];
                            str += (char)payload[zone6Cmd + i * zoneCmd + 2];
                            str += (char)payload[zone6Cmd + i * zoneCmd + 3];
                            str = str.Trim().Trim((Char)0);
                            gmxes[i] = int.Parse(str, System.Globalization.NumberStyles.HexNumber);
                        }
                        return gmxes;
                    }
                }
                catch
                {
                    return null;
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Holds one group's settings. The constructor's values stand until a setter replaces them.
    /// </summary>
    public class Group
    {
        public bool[] _zones;
        public int _logic;
        public int _minSpeed;
        public int _maxSpeed;
        public float _minETA;
        public float _maxETA;
        public bool _enabled;
        public int _enabledZones;

        public Group()
        {
            // _zones always has eight entries, one for each of bits 0-7 that SetZones examines.
            _zones = new bool[8];
            _enabledZones = 0;
            _logic = 0;
            _minSpeed = 1;
            _maxSpeed = 100;
            _minETA = 0.1f;
            _maxETA = 25.5f;
            _enabled = false;
        }
        /// <summary>
        /// Tests bits 0-7 of the mask, and higher bits are ignored. Each set bit turns on the
        /// matching zone and adds one to _enabledZones; for example, 0x05 enables zones 0 and 2
        /// with a count of 2. Nothing is ever cleared, so a second call adds to the existing count
        /// even for zones already on, and _enabled stays true once set.
        /// </summary>
        public void SetZones(int zones)
        {
            if ((zones & (1 << 0)) == (1 << 0))
            {
                _zones[0] = true;
                _enabledZones++;
            }

            if ((zones & (1 << 1)) == (1 << 1))
            {
                _zones[1] = true;
                _enabledZones++;
            }
            if ((zones & (1 << 2)) == (1 << 2))
            {
                _zones[2] = true;
                _enabledZones++;
            }
            if ((zones & (1 << 3)) == (1 << 3))
            {
                _zones[3] = true;
                _enabledZones++;
            }
            if ((zones & (1 << 4)) == (1 << 4))
            {
                _zones[4] = true;
                _enabledZones++;
            }
            if ((zones & (1 << 5)) == (1 << 5))
            {
                _zones[5] = true;
                _enabledZones++;
            }
            if ((zones & (1 << 6)) == (1 << 6))
            {
                _zones[6] = true;
                _enabledZones++;
            }
            if ((zones & (1 << 7)) == (1 << 7))
            {
                _zones[7] = true;
                _enabledZones++;
            }

            if (_enabledZones > 0)
            {
                _enabled = true;
            }
        }
        /// <summary>
        /// Maps logic 1 to 0 and any value above 1 to 1. An input of 0 or a negative value leaves
        /// _logic unchanged.
        /// </summary>
        public void SetLogic(int logic)
        {
            if (logic == 1)
            {
                _logic = 0;
            }
            else if (logic > 1)
            {
                _logic = 1;
            }
        }
        /// <summary>
        /// Stores the value as given; nothing checks it against _maxSpeed or a range.
        /// </summary>
        public void SetMinSpeed(int speed)
        {
            _minSpeed = speed;
        }

        public void SetMaxSpeed(int speed)
        {
            _maxSpeed = speed;
        }

        /// <summary>
        /// Takes an int, so an ETA set here is always a whole number. Fractional values such as the
        /// 0.1 default can only come from the constructor.
        /// </summary>
        public void SetMinETA(int eta)
        {
            _minETA = eta;
        }

        public void SetMaxETA(int eta)
        {
            _maxETA = eta;
        }
    }
}
