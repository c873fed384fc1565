using System;

namespace QUATEVOProtocol
{
    /// <summary>
    /// Builds the SP0 request: a fixed 15-byte payload where each setter edits its own byte in
    /// place and re-flags it so it never equals the CR terminator.
    /// </summary>
    public class SP0_SetZoneConfigMsg : SS200Msg
    {
        /// <summary>
        /// Bytes in the SP0 request msg.
        /// </summary>
        const int REQUEST_LENGTH = 15;

        /// <summary>
        /// Flag to indicate the payload contains a binary value.
        /// </summary>
        const byte BINARY_FLAG = 0x80;

        /// <summary>
        /// TCP msg terminator byte.
        /// </summary>
        const byte MSG_TERMINATOR = 13; // 0x0d - carriage return (CR)

        /// <summary>
        /// Bytes already defined.
        /// </summary>
        const byte CHANNEL_MASK = 0x07;
        /// <summary>
        /// Bit fields of the index byte: channel in bits 0-2 (0-7), alert in bits 3-4 (0-3), zone
        /// in bits 5-6 (0-3); bit 7 is left for BINARY_FLAG.
        /// </summary>
        const byte ALERT_MASK = 0x18;
        const byte ZONE_MASK = 0x60;
        /// <summary>
        /// Range bytes are flagged with 0xC0 instead of 0x80, so a range of 13 goes out as 0xCD and
        /// the getters undo exactly that.
        /// </summary>
        const byte BINARY_RANGE_FLAG = 0xC0;

        /// <summary>
        /// Index of the different bytes in the payload.
        /// </summary>
        const int INDEX_BYTE = 0;
        /// <summary>
        /// Each constant is a byte offset into the 15-byte payload; the SP1 response uses the same
        /// layout, so the two lists must stay in step.
        /// </summary>
        const int CONFIG_BYTE = 1;
        const int RANGE_MIN_BYTE = 2;
        const int RANGE_MAX_BYTE = 3;
        const int SPEED_MIN_BYTE = 4;
        const int SPEED_MAX_BYTE = 5;
        /// <summary>
        /// ETA is split into an integer-part byte (IP) and a tenths byte (FP).
        /// </summary>
        const int ETA_MIN_IP_BYTE = 6;
        const int ETA_MIN_FP_BYTE = 7;
        const int ETA_MAX_IP_BYTE = 8;
        const int ETA_MAX_FP_BYTE = 9;
        const int DD_HEADWAY_BYTE = 10;
        const int DD_CAPACITY_UTILIZATION_BYTE = 11;
        const int DD_SCALE_FACTOR_BYTE = 12;
        const int QCOUNT_MIN_BYTE = 13;
        const int QCOUNT_MAX_BYTE = 14;

        /// <summary>
        /// Byte masks that will contain the desired change.
        /// </summary>
        const byte CHANNEL_MASK_INVERT = 0xf8;
        /// <summary>
        /// Each inverse is the complement of its mask within the low 7 bits plus bit 7, e.g. 0xe7 =
        /// ~0x18, so clearing one field keeps the others and the flag.
        /// </summary>
        const byte ALERT_MASK_INVERT = 0xe7;
        const byte ZONE_MASK_INVERT = 0x9f;

        /// <summary>
        /// Bits for each configuration item for the CONFIG_BYTE.
        /// </summary>
        const byte ZONE_ENABLE_BIT = 0x01;
        /// <summary>
        /// Enable bits share CONFIG_BYTE; only bits 0-3 are used, which keeps bit 7 free for
        /// BINARY_FLAG.
        /// </summary>
        const byte SPEED_ENABLE_BIT = 0x02;
        const byte ETA_ENABLE_BIT = 0x04;
        const byte DD_ENABLE_BIT = 0x08;

        /// <summary>
        /// Range MIN/MAX values.
        /// </summary>
        const int RANGE_MIN = 10;
        /// <summary>
        /// Setters silently ignore values outside these bounds and leave the byte unchanged.
        /// </summary>
        const int RANGE_MAX = 180;

        /// <summary>
        /// Speed MIN/MAX values.
        /// </summary>
        const int SPEED_MIN = 1;
        const int SPEED_MAX = 100;

        /// <summary>
        /// Minimum estimated time of arrival (ETA) value.
        /// </summary>
        const int ETA_MIN = 0;
        /// <summary>
        /// 25.5 is the largest value whose integer part and tenths each fit the two-byte encoding
        /// used here.
        /// </summary>
        const float ETA_MAX = 25.5f;

        /// <summary>
        /// Min/Max of particular configuration byte values.
        /// </summary>
        const int HEADWAY_MIN = 0;
        const int HEADWAY_MAX = 100;
        const int SCALE_FACTOR_MIN = 0;
        const int SCALE_FACTOR_MAX = 100;
        const int CAPACITY_MIN = 0;
        const int CAPACITY_MAX = 100;
        const int QCOUNT_MIN = 0;
        /// <summary>
        /// Out-of-range queue counts are dropped without error, so a caller cannot tell a rejected
        /// write from an accepted one.
        /// </summary>
        const int QCOUNT_MAX = 25;

        /// <summary>
        /// SP0_SetZoneConfigMsg
        /// </summary>
        public SP0_SetZoneConfigMsg()
        {
            // The packet is read, changed and written back, so the header and payload edits only
            // take effect through the final assignment.
            Z0Packet req = RequestPacket;
            req.Header = "SP0"; // SetZoneConfig request header

            // Set up the payload.
            req.Payload = new byte[REQUEST_LENGTH];

            // Push back onto requestPacket.
            RequestPacket = req;
        }

        #region msgPayload_members
        /// <summary>
        /// The index of the channel to configure (maps in LE to the relay segment).
        /// </summary>
        public int ChannelIndex
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;  // don't use array property over and over...

                // Every accessor checks the length first; a payload of any other size reads as 0
                // or false and writes are dropped.
                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    // The channel is read with a mask, so a set BINARY_FLAG in bit 7 does not
                    // affect the result.
                    return tmpPayload[INDEX_BYTE]
                        & CHANNEL_MASK;
                }

                return 0;
            }
            set
            {
                byte[] tmpPayload = RequestPacket.Payload;

                // The flag must be removed before editing, otherwise the masked compare and the
                // add would carry it into the new byte value.
                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    // Clear the BINARY_FLAG so it doesn't skew the value of the data.
                    if ((tmpPayload[INDEX_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { tmpPayload[INDEX_BYTE] -= BINARY_FLAG; }

                    // Update the channelIndex if it has changed.
                    if ((tmpPayload[INDEX_BYTE] & CHANNEL_MASK) != value)
                    {
                        // First, clear the channelIndex bits to zero...
                        tmpPayload[INDEX_BYTE] &= CHANNEL_MASK_INVERT;

                        // ... then add the new channelIndex value.
                        tmpPayload[INDEX_BYTE] += (byte)value;
                    }

                    // Check for 0x0d (13).
                    if (tmpPayload[INDEX_BYTE] == 0x0d)
                    { tmpPayload[INDEX_BYTE] += BINARY_FLAG; }
                }
            }
        }

        /// <summary>
        /// The index of the alert to configure.
        /// </summary>
        public int AlertIndex
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    // Shift right 3 moves bits 3-4 down, e.g. 0x18 -> 3.
                    return (tmpPayload[INDEX_BYTE]
                        & ALERT_MASK)
                        >> 3;
                }

                return 0;
            }
            set
            {
                byte[] tmpPayload = RequestPacket.Payload;

                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    // Clear the BINARY_FLAG so it doesn't skew the value of the data.
                    if ((tmpPayload[INDEX_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { tmpPayload[INDEX_BYTE] -= BINARY_FLAG; }

                    // value is not masked; an alert above 3 would overflow into the zone bits.
                    int tmpValue = value << 3;  // shift to proper position in bit-field.

                    // Update the alertIndex if it has changed.
                    if ((tmpPayload[INDEX_BYTE] & ALERT_MASK) != tmpValue)
                    {
                        // First, clear the alertIndex bits to zero...
                        tmpPayload[INDEX_BYTE] &= ALERT_MASK_INVERT;

                        // ... then add the new alertIndex value.
                        tmpPayload[INDEX_BYTE] += (byte)tmpValue;
                    }

                    // Check for 0x0d (13).
                    if (tmpPayload[INDEX_BYTE] == 0x0d)
                    { tmpPayload[INDEX_BYTE] += BINARY_FLAG; }
                }
            }
        }

        /// <summary>
        /// The index of the zone to configure.
        /// </summary>
        public int ZoneIndex
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    // Shift right 5 moves bits 5-6 down, e.g. 0x60 -> 3.
                    return (tmpPayload[INDEX_BYTE]
                        & ZONE_MASK)
                        >> 5;
                }

                return 0;
            }
            set
            {
                byte[] tmpPayload = RequestPacket.Payload;

                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    // Clear the BINARY_FLAG so it doesn't skew the value of the data.
                    if ((tmpPayload[INDEX_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { tmpPayload[INDEX_BYTE] -= BINARY_FLAG; }

                    // value is not masked; a zone above 3 would reach bit 7 and look like
                    // BINARY_FLAG.
                    int tmpValue = value << 5;  // shift to proper position in bit-field.

                    // Update the zoneIndex if it has changed.
                    if ((tmpPayload[INDEX_BYTE] & ZONE_MASK) != tmpValue)
                    {
                        // First, clear the zoneIndex bits to zero...
                        tmpPayload[INDEX_BYTE] &= ZONE_MASK_INVERT;

                        // ... then add the new zoneIndex value.
                        tmpPayload[INDEX_BYTE] += (byte)tmpValue;
                    }

                    // Check for 0x0d (13).
                    if (tmpPayload[INDEX_BYTE] == 0x0d)
                    { tmpPayload[INDEX_BYTE] += BINARY_FLAG; }
                }
            }
        }

        public bool ZoneEnable
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                // Enable bits are read without removing the flag, which is safe because the flag
                // sits in bit 7 only.
                if ((tmpPayload.Length == REQUEST_LENGTH) &&
                    ((tmpPayload[CONFIG_BYTE] & ZONE_ENABLE_BIT) == ZONE_ENABLE_BIT))
                {
                    return true;
                }

                return false;
            }
            set
            {
                byte[] tmpPayload = RequestPacket.Payload;

                // Add and subtract are used as set and clear, so each is guarded by the current
                // bit state to keep them from carrying into other bits.
                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    // Clear the BINARY_FLAG so it doesn't skew the value of the data.
                    if ((tmpPayload[CONFIG_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { tmpPayload[CONFIG_BYTE] -= BINARY_FLAG; }

                    // Set the ZONE_ENABLE_BIT if the parameter is true and the bit isn't already set....
                    if ((value) &&
                        ((tmpPayload[CONFIG_BYTE] & ZONE_ENABLE_BIT) != ZONE_ENABLE_BIT))
                    { tmpPayload[CONFIG_BYTE] += ZONE_ENABLE_BIT; }

                    // ... otherwise, if the parameter is false and the bit is set, clear it.
                    if ((!(value)) &&
                        ((tmpPayload[CONFIG_BYTE] & ZONE_ENABLE_BIT) == ZONE_ENABLE_BIT))
                    { tmpPayload[CONFIG_BYTE] -= ZONE_ENABLE_BIT; }

                    // Check for 0x0d (13).
                    if (tmpPayload[CONFIG_BYTE] == 0x0d)
                    { tmpPayload[CONFIG_BYTE] += BINARY_FLAG; }
                }
            }
        }

        public bool SpeedEnable
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if ((tmpPayload.Length == REQUEST_LENGTH) &&
                    ((tmpPayload[CONFIG_BYTE] & SPEED_ENABLE_BIT) == SPEED_ENABLE_BIT))
                {
                    return true;
                }

                return false;
            }
            set
            {
                byte[] tmpPayload = RequestPacket.Payload;

                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    // Clear the BINARY_FLAG so it doesn't skew the value of the data.
                    if ((tmpPayload[CONFIG_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { tmpPayload[CONFIG_BYTE] -= BINARY_FLAG; }

                    // Set the SPEED_ENABLE_BIT if the parameter is true and the bit isn't already set....
                    if ((value) &&
                        ((tmpPayload[CONFIG_BYTE] & SPEED_ENABLE_BIT) != SPEED_ENABLE_BIT))
                    { tmpPayload[CONFIG_BYTE] += SPEED_ENABLE_BIT; }

                    // ... otherwise, if the parameter is false and the bit is set, clear it.
                    if ((!(value)) &&
                        ((tmpPayload[CONFIG_BYTE] & SPEED_ENABLE_BIT) == SPEED_ENABLE_BIT))
                    { tmpPayload[CONFIG_BYTE] -= SPEED_ENABLE_BIT; }

                    // Check for 0x0d (13).
                    if (tmpPayload[CONFIG_BYTE] == 0x0d)
                    { tmpPayload[CONFIG_BYTE] += BINARY_FLAG; }
                }
            }
        }

        public bool EtaEnable
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if ((tmpPayload.Length == REQUEST_LENGTH) &&
                    ((tmpPayload[CONFIG_BYTE] & ETA_ENABLE_BIT) == ETA_ENABLE_BIT))
                {
                    return true;
                }

                return false;
            }
            set
            {
                byte[] tmpPayload = RequestPacket.Payload;

                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    // Clear the BINARY_FLAG so it doesn't skew the value of the data.
                    if ((tmpPayload[CONFIG_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { tmpPayload[CONFIG_BYTE] -= BINARY_FLAG; }

                    // Set the ETA_ENABLE_BIT if the parameter is true and the bit isn't already set....
                    if ((value) &&
                        ((tmpPayload[CONFIG_BYTE] & ETA_ENABLE_BIT) != ETA_ENABLE_BIT))
                    { tmpPayload[CONFIG_BYTE] += ETA_ENABLE_BIT; }

                    // ... otherwise, if the parameter is false and the bit is set, clear it.
                    if ((!(value)) &&
                        ((tmpPayload[CONFIG_BYTE] & ETA_ENABLE_BIT) == ETA_ENABLE_BIT))
                    { tmpPayload[CONFIG_BYTE] -= ETA_ENABLE_BIT; }

                    // Check for 0x0d (13).
                    if (tmpPayload[CONFIG_BYTE] == 0x0d)
                    { tmpPayload[CONFIG_BYTE] += BINARY_FLAG; }
                }
            }
        }

        public bool DynamicDensityEnable
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if ((tmpPayload.Length == REQUEST_LENGTH) &&
                    ((tmpPayload[CONFIG_BYTE] & DD_ENABLE_BIT) == DD_ENABLE_BIT))
                {
                    return true;
                }

                return false;
            }
            set
            {
                byte[] tmpPayload = RequestPacket.Payload;

                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    // Clear the BINARY_FLAG so it doesn't skew the value of the data.
                    if ((tmpPayload[CONFIG_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { tmpPayload[CONFIG_BYTE] -= BINARY_FLAG; }

                    // Set the DD_ENABLE_BIT if the parameter is true and the bit isn't already set....
                    if ((value) &&
                        ((tmpPayload[CONFIG_BYTE] & DD_ENABLE_BIT) != DD_ENABLE_BIT))
                    { tmpPayload[CONFIG_BYTE] += DD_ENABLE_BIT; }

                    // ... otherwise, if the parameter is false and the bit is set, clear it.
                    if ((!(value)) &&
                        ((tmpPayload[CONFIG_BYTE] & DD_ENABLE_BIT) == DD_ENABLE_BIT))
                    { tmpPayload[CONFIG_BYTE] -= DD_ENABLE_BIT; }

                    // Check for 0x0d (13).
                    if (tmpPayload[CONFIG_BYTE] == 0x0d)
                    { tmpPayload[CONFIG_BYTE] += BINARY_FLAG; }
                }
            }
        }

        public int RangeMin
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    // Only the flagged form of 13 (0xCD) is decoded; any other byte is returned as
                    // is.
                    if (tmpPayload[RANGE_MIN_BYTE] - BINARY_RANGE_FLAG == 0x0d)
                    { return (tmpPayload[RANGE_MIN_BYTE] - BINARY_RANGE_FLAG); }

                    return tmpPayload[RANGE_MIN_BYTE];
                }

                return 0;
            }
            set
            {
                byte[] tmpPayload = RequestPacket.Payload;

                // The range 10-180 includes 13; values up to 180 already use bit 7, so a plain
                // 0x80 flag could not be told apart from real data here.
                if ((tmpPayload.Length == REQUEST_LENGTH) &&
                    (value >= RANGE_MIN) && (value <= RANGE_MAX))
                {
                    // Every write replaces the whole byte, so no earlier flag needs clearing.
                    tmpPayload[RANGE_MIN_BYTE] = (byte)value;

                    // Check for 0x0d (13).
                    if (tmpPayload[RANGE_MIN_BYTE] == 0x0d)
                    { tmpPayload[RANGE_MIN_BYTE] += BINARY_RANGE_FLAG; }
                }
            }
        }

        public int RangeMax
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    if (tmpPayload[RANGE_MAX_BYTE] - BINARY_RANGE_FLAG == 0x0d)
                    { return (tmpPayload[RANGE_MAX_BYTE] - BINARY_RANGE_FLAG); }

                    return tmpPayload[RANGE_MAX_BYTE];
                }

                return 0;
            }
            set
            {
                byte[] tmpPayload = RequestPacket.Payload;

                if ((tmpPayload.Length == REQUEST_LENGTH) &&
                    (value >= RANGE_MIN) && (value <= RANGE_MAX))
                {
                    tmpPayload[RANGE_MAX_BYTE] = (byte)value;

                    // Check for 0x0d (13).
                    if (tmpPayload[RANGE_MAX_BYTE] == 0x0d)
                    { tmpPayload[RANGE_MAX_BYTE] += BINARY_RANGE_FLAG; }
                }
            }
        }

        public int SpeedMin
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    // Speeds are at most 100, so bit 7 set can only mean the flag.
                    if ((tmpPayload[SPEED_MIN_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { return (tmpPayload[SPEED_MIN_BYTE] - BINARY_FLAG); }

                    return tmpPayload[SPEED_MIN_BYTE];
                }

                return 0;
            }
            set
            {
                byte[] tmpPayload = RequestPacket.Payload;

                if ((tmpPayload.Length == REQUEST_LENGTH) &&
                    (value >= SPEED_MIN) && (value <= SPEED_MAX))
                {
                    // The 1-100 limit keeps bit 7 clear, which the getter relies on to strip the
                    // flag.
                    tmpPayload[SPEED_MIN_BYTE] = (byte)value;

                    // Check for 0x0d (13).
                    if (tmpPayload[SPEED_MIN_BYTE] == 0x0d)
                    { tmpPayload[SPEED_MIN_BYTE] += BINARY_FLAG; }
                }
            }
        }

        public int SpeedMax
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    if ((tmpPayload[SPEED_MAX_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { return (tmpPayload[SPEED_MAX_BYTE] - BINARY_FLAG); }

                    return tmpPayload[SPEED_MAX_BYTE];
                }

                return 0;
            }
            set
            {
                byte[] tmpPayload = RequestPacket.Payload;

                if ((tmpPayload.Length == REQUEST_LENGTH) &&
                    (value >= SPEED_MIN) && (value <= SPEED_MAX))
                {
                    tmpPayload[SPEED_MAX_BYTE] = (byte)value;

                    // Check for 0x0d (13).
                    if (tmpPayload[SPEED_MAX_BYTE] == 0x0d)
                    { tmpPayload[SPEED_MAX_BYTE] += BINARY_FLAG; }
                }
            }
        }

        public float EtaMin
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    float tmpPeriod = 0.0f;

                    // Each ETA byte is unflagged on its own, since either part can be 13
                    // independently.
                    if ((tmpPayload[ETA_MIN_IP_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { tmpPeriod = tmpPayload[ETA_MIN_IP_BYTE] - BINARY_FLAG; }
                    else
                    { tmpPeriod = tmpPayload[ETA_MIN_IP_BYTE]; }

                    if ((tmpPayload[ETA_MIN_FP_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { tmpPeriod += (tmpPayload[ETA_MIN_FP_BYTE] - BINARY_FLAG) / 10.0f; }
                    else
                    { tmpPeriod += tmpPayload[ETA_MIN_FP_BYTE] / 10.0f; }

                    return tmpPeriod;
                }

                return 0.0f;
            }
            set
            {
                byte[] tmpPayload = RequestPacket.Payload;

                if ((tmpPayload.Length == REQUEST_LENGTH) &&
                    (value >= ETA_MIN) && (value <= ETA_MAX))
                {
                    // Parameter is float - separate into two byte values *10 (5.4 = ip:05 fp:04).
                    tmpPayload[ETA_MIN_IP_BYTE] = (byte)value;
                    // Adding 0.05 before the truncating multiply offsets float error, e.g. 5.4
                    // holds 0.3999... and gives (0.3999 + 0.05) * 10 = 4 instead of 3.
                    int tmpValue = (int)(((value - (int)value + 0.05) * 10));  // rounding
                    tmpPayload[ETA_MIN_FP_BYTE] = (byte)tmpValue;

                    // Check for 0x0d (13).
                    if (tmpPayload[ETA_MIN_IP_BYTE] == 0x0d)
                    { tmpPayload[ETA_MIN_IP_BYTE] += BINARY_FLAG; }

                    // Tenths are 0-9 here, so the fraction byte itself can never be 13; only the
                    // integer byte can (ETA 13.x).
                    if (tmpPayload[ETA_MIN_FP_BYTE] == 0x0d)
                    { tmpPayload[ETA_MIN_FP_BYTE] += BINARY_FLAG; }
                }
            }
        }

        public float EtaMax
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    float tmpPeriod = 0.0f;

                    if ((tmpPayload[ETA_MAX_IP_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { tmpPeriod = tmpPayload[ETA_MAX_IP_BYTE] - BINARY_FLAG; }
                    else
                    { tmpPeriod = tmpPayload[ETA_MAX_IP_BYTE]; }

                    if ((tmpPayload[ETA_MAX_FP_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { tmpPeriod += (tmpPayload[ETA_MAX_FP_BYTE] - BINARY_FLAG) / 10.0f; }
                    else
                    { tmpPeriod += tmpPayload[ETA_MAX_FP_BYTE] / 10.0f; }

                    return tmpPeriod;
                }

                return 0.0f;
            }
            set
            {
                byte[] tmpPayload = RequestPacket.Payload;

                if ((tmpPayload.Length == REQUEST_LENGTH) &&
                    (value >= ETA_MIN) && (value <= ETA_MAX))
                {
                    // Parameter is float - separate into two byte values *10 (5.4 = ip:05 fp:04).
                    tmpPayload[ETA_MAX_IP_BYTE] = (byte)value;
                    int tmpValue = (int)(((value - (int)value + 0.05) * 10));  // rounding
                    tmpPayload[ETA_MAX_FP_BYTE] = (byte)tmpValue;

                    // Check for 0x0d (13).
                    if (tmpPayload[ETA_MAX_IP_BYTE] == 0x0d)
                    { tmpPayload[ETA_MAX_IP_BYTE] += BINARY_FLAG; }

                    if (tmpPayload[ETA_MAX_FP_BYTE] == 0x0d)
                    { tmpPayload[ETA_MAX_FP_BYTE] += BINARY_FLAG; }
                }
            }
        }

        /// <summary>
        /// Dynamic-density headway, 0-100, one byte, flagged only when it equals 13.
        /// </summary>
        public int DDHeadway
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    if ((tmpPayload[DD_HEADWAY_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { return (tmpPayload[DD_HEADWAY_BYTE] - BINARY_FLAG); }

                    return tmpPayload[DD_HEADWAY_BYTE];
                }

                return 0;
            }
            set
            {
                byte[] tmpPayload = RequestPacket.Payload;

                // The 0-100 limit keeps bit 7 clear, so the getter can treat bit 7 as the flag
                // alone.
                if ((tmpPayload.Length == REQUEST_LENGTH) &&
                    (value >= HEADWAY_MIN) && (value <= HEADWAY_MAX))
                {
                    tmpPayload[DD_HEADWAY_BYTE] = (byte)value;

                    // Check for 0x0d (13).
                    if (tmpPayload[DD_HEADWAY_BYTE] == 0x0d)
                    { tmpPayload[DD_HEADWAY_BYTE] += BINARY_FLAG; }
                }
            }
        }

        public int DDScaleFactor
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    if ((tmpPayload[DD_SCALE_FACTOR_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { return (tmpPayload[DD_SCALE_FACTOR_BYTE] - BINARY_FLAG); }

                    return tmpPayload[DD_SCALE_FACTOR_BYTE];
                }

                return 0;
            }
            set
            {
                byte[] tmpPayload = RequestPacket.Payload;

                if ((tmpPayload.Length == REQUEST_LENGTH) &&
                    (value >= SCALE_FACTOR_MIN) && (value <= SCALE_FACTOR_MAX))
                {
                    tmpPayload[DD_SCALE_FACTOR_BYTE] = (byte)value;

                    // Check for 0x0d (13).
                    if (tmpPayload[DD_SCALE_FACTOR_BYTE] == 0x0d)
                    { tmpPayload[DD_SCALE_FACTOR_BYTE] += BINARY_FLAG; }
                }
            }
        }

        /// <summary>
        /// Capacity sits at offset 11 and scale factor at 12, which is the reverse of the order the
        /// properties appear in.
        /// </summary>
        public int DDCapacity
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    if ((tmpPayload[DD_CAPACITY_UTILIZATION_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { return (tmpPayload[DD_CAPACITY_UTILIZATION_BYTE] - BINARY_FLAG); }

                    return tmpPayload[DD_CAPACITY_UTILIZATION_BYTE];
                }

                return 0;
            }
            set
            {
                byte[] tmpPayload = RequestPacket.Payload;

                if ((tmpPayload.Length == REQUEST_LENGTH) &&
                    (value >= CAPACITY_MIN) && (value <= CAPACITY_MAX))
                {
                    tmpPayload[DD_CAPACITY_UTILIZATION_BYTE] = (byte)value;

                    // Check for 0x0d (13).
                    if (tmpPayload[DD_CAPACITY_UTILIZATION_BYTE] == 0x0d)
                    { tmpPayload[DD_CAPACITY_UTILIZATION_BYTE] += BINARY_FLAG; }
                }
            }
        }

        /// <summary>
        /// Queue-count limits are 0-25 and one byte each; 13 is sent as 0x8D.
        /// </summary>
        public int QCountMin
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    if ((tmpPayload[QCOUNT_MIN_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { return (tmpPayload[QCOUNT_MIN_BYTE] - BINARY_FLAG); }

                    return tmpPayload[QCOUNT_MIN_BYTE];
                }

                return 0;
            }
            set
            {
                byte[] tmpPayload = RequestPacket.Payload;

                if ((tmpPayload.Length == REQUEST_LENGTH) &&
                    (value >= QCOUNT_MIN) && (value <= QCOUNT_MAX))
                {
                    tmpPayload[QCOUNT_MIN_BYTE] = (byte)value;

                    // Check for 0x0d (13).
                    if (tmpPayload[QCOUNT_MIN_BYTE] == 0x0d)
                    { tmpPayload[QCOUNT_MIN_BYTE] += BINARY_FLAG; }
                }
            }
        }

        public int QCountMax
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    if ((tmpPayload[QCOUNT_MAX_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { return (tmpPayload[QCOUNT_MAX_BYTE] - BINARY_FLAG); }

                    return tmpPayload[QCOUNT_MAX_BYTE];
                }

                return 0;
            }
            set
            {
                byte[] tmpPayload = RequestPacket.Payload;

                if ((tmpPayload.Length == REQUEST_LENGTH) &&
                    (value >= QCOUNT_MIN) && (value <= QCOUNT_MAX))
                {
                    tmpPayload[QCOUNT_MAX_BYTE] = (byte)value;

                    // Check for 0x0d (13).
                    if (tmpPayload[QCOUNT_MAX_BYTE] == 0x0d)
                    { tmpPayload[QCOUNT_MAX_BYTE] += BINARY_FLAG; }
                }
            }
        }
        #endregion
    }
}
