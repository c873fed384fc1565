/*
 * Builds the one-byte "SP1" request that names a channel, alert and zone, and decodes the 15-byte
 * reply into typed settings. The constructor fills RequestPacket, while every property reads only
 * ResponsePacket.Payload, so the properties return real values only after a reply has been stored
 * there. Each getter first checks that the reply is exactly RESPONSE_LENGTH bytes long and
 * otherwise returns 0, 0.0f or false. Bytes that would equal 13 carry an added high marker, and
 * the getters strip that marker before returning a value.
 */
using System;

namespace QUATEVOProtocol
{
    public class SP1_GetZoneConfigMsg : SS200Msg
    {
        /// <summary>
        /// Bytes in the SP1 response msg.
        /// </summary>
        public const int RESPONSE_LENGTH = 15;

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
        /// Index byte layout: channel in bits 0-2, alert in bits 3-4 and zone in bits 5-6. Bit 7 is
        /// left for BINARY_FLAG, so none of these masks ever picks it up.
        /// </summary>
        const byte ALERT_MASK = 0x18;
        const byte ZONE_MASK = 0x60;
        /// <summary>
        /// Range bytes use 0xC0 as their marker instead of 0x80. Only 0xCD is read back as 13; any
        /// other range byte is returned unchanged.
        /// </summary>
        const byte BINARY_RANGE_FLAG = 0xC0;

        /// <summary>
        /// Index of the different bytes in the payload.
        /// </summary>
        const int INDEX_BYTE = 0;
        const int CONFIG_BYTE = 1;
        const int RANGE_MIN_BYTE = 2;
        const int RANGE_MAX_BYTE = 3;
        const int SPEED_MIN_BYTE = 4;
        const int SPEED_MAX_BYTE = 5;
        const int ETA_MIN_IP_BYTE = 6;
        const int ETA_MIN_FP_BYTE = 7;
        const int ETA_MAX_IP_BYTE = 8;
        const int ETA_MAX_FP_BYTE = 9;
        const int DD_HEADWAY_BYTE = 10;
        const int DD_CAPACITY_UTILIZATION_BYTE = 11;
        const int DD_SCALE_FACTOR_BYTE = 12;
        const int QCOUNT_MIN_BYTE = 13;
        /// <summary>
        /// QCOUNT_MAX_BYTE is the highest index, 14, so a reply of RESPONSE_LENGTH, 15 bytes,
        /// covers every position the getters read.
        /// </summary>
        const int QCOUNT_MAX_BYTE = 14;

        /// <summary>
        /// Bits for each configuration item for the CONFIG_BYTE.
        /// </summary>
        const byte ZONE_ENABLE_BIT = 0x01;
        /// <summary>
        /// The enable flags are bits 0-3 of CONFIG_BYTE. Each getter tests only its own bit, so a
        /// 0x80 marker on that byte does not change the result.
        /// </summary>
        const byte SPEED_ENABLE_BIT = 0x02;
        const byte ETA_ENABLE_BIT = 0x04;
        const byte DD_ENABLE_BIT = 0x08;

        /// <summary>
        /// SP1_GetZoneConfigMsg
        /// </summary>
        public SP1_GetZoneConfigMsg(int channel, int alert, int zone)
        {
            Z0Packet req = RequestPacket;
            req.Header = "SP1"; // GetZoneConfig request header

            // Each argument is shifted into its field, cast to byte and masked, so out-of-range
            // bits are dropped rather than spilling into a neighbouring field. Channel 9 becomes 9
            // & 7 = 1, and alert 4 shifted to 0x20 is masked by 0x18 to 0. For example, zone 2,
            // alert 1 and channel 3 give 0x40 + 0x08 + 0x03 = 0x4B.
            int tmpValue = (ZONE_MASK & (byte)(zone << 5))    // shift 5 to align to bit-field
                            + (ALERT_MASK & (byte)(alert << 3))    // shift 3 to align to bit-field
                            + (CHANNEL_MASK & (byte)(channel));

            // 13 is the value named MSG_TERMINATOR, so a packed byte equal to 13 gets 0x80 added.
            // For example, zone 0, alert 1 and channel 5 give 0x08 + 0x05 = 13, which is sent as
            // 0x8D. Bit 7 lies outside all three masks, so the fields still decode to the same
            // values.
            if (tmpValue == 0x0d)   // if 13, indicate binary
            { tmpValue += 0x80; }

            // Set up the payload.
            req.Payload = new byte[] { (byte)tmpValue };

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
                byte[] tmpPayload = ResponsePacket.Payload;  // don't use array property over and over...

                // Length is the only check made on the reply. A shorter or longer reply makes this
                // return 0, which is also a valid channel number.
                if (tmpPayload.Length == RESPONSE_LENGTH)
                {
                    // No marker removal is needed here: 0x07 excludes bit 7, so a marked 0x8D
                    // still yields channel 5.
                    return tmpPayload[INDEX_BYTE]
                        & CHANNEL_MASK;
                }

                return 0;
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
                byte[] tmpPayload = ResponsePacket.Payload;

                if (tmpPayload.Length == RESPONSE_LENGTH)
                {
                    // For example, 0x8D & 0x18 = 0x08, and shifting right by 3 gives alert 1.
                    return (tmpPayload[INDEX_BYTE]
                        & ALERT_MASK)
                        >> 3;
                }

                return 0;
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
                byte[] tmpPayload = ResponsePacket.Payload;

                if (tmpPayload.Length == RESPONSE_LENGTH)
                {
                    // Bits 5-6 give zones 0 to 3. For example, 0x4B & 0x60 = 0x40, and shifting
                    // right by 5 gives zone 2.
                    return (tmpPayload[INDEX_BYTE]
                        & ZONE_MASK)
                        >> 5;
                }

                return 0;
            }
        }

        public bool ZoneEnable
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                // Both the length and the bit must hold, so a reply of the wrong length reads as
                // disabled rather than raising an error.
                if ((tmpPayload.Length == RESPONSE_LENGTH) &&
                    ((tmpPayload[CONFIG_BYTE] & ZONE_ENABLE_BIT) == ZONE_ENABLE_BIT))
                {
                    return true;
                }

                return false;
            }
        }

        public bool SpeedEnable
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                // Bit 0x02 of the config byte, with the same length fallback as ZoneEnable.
                if ((tmpPayload.Length == RESPONSE_LENGTH) &&
                    ((tmpPayload[CONFIG_BYTE] & SPEED_ENABLE_BIT) == SPEED_ENABLE_BIT))
                {
                    return true;
                }

                return false;
            }
        }

        public bool EtaEnable
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                if ((tmpPayload.Length == RESPONSE_LENGTH) &&
                    ((tmpPayload[CONFIG_BYTE] & ETA_ENABLE_BIT) == ETA_ENABLE_BIT))
                {
                    return true;
                }

                return false;
            }
        }

        public bool DynamicDensityEnable
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                // Bit 0x08 is the highest enable bit read from CONFIG_BYTE.
                if ((tmpPayload.Length == RESPONSE_LENGTH) &&
                    ((tmpPayload[CONFIG_BYTE] & DD_ENABLE_BIT) == DD_ENABLE_BIT))
                {
                    return true;
                }

                return false;
            }
        }

        public int RangeMin
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                if (tmpPayload.Length == RESPONSE_LENGTH)
                {
                    // The byte is promoted to int, so any value below 0xC0 gives a negative
                    // difference and falls through to the raw return. Only 0xCD maps back to 13,
                    // and other values from 128 up come back as they are.
                    if (tmpPayload[RANGE_MIN_BYTE] - BINARY_RANGE_FLAG == 0x0d)
                    { return (tmpPayload[RANGE_MIN_BYTE] - BINARY_RANGE_FLAG); }

                    return tmpPayload[RANGE_MIN_BYTE];
                }

                return 0;
            }
        }

        public int RangeMax
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                if (tmpPayload.Length == RESPONSE_LENGTH)
                {
                    // Same decoding as RangeMin, applied to RANGE_MAX_BYTE.
                    if (tmpPayload[RANGE_MAX_BYTE] - BINARY_RANGE_FLAG == 0x0d)
                    { return (tmpPayload[RANGE_MAX_BYTE] - BINARY_RANGE_FLAG); }

                    return tmpPayload[RANGE_MAX_BYTE];
                }

                return 0;
            }
        }

        public int SpeedMin
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                if (tmpPayload.Length == RESPONSE_LENGTH)
                {
                    // Here any byte with bit 7 set loses 0x80. So 0x8D reads as 13, and this field
                    // can only report values from 0 to 127.
                    if ((tmpPayload[SPEED_MIN_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { return (tmpPayload[SPEED_MIN_BYTE] - BINARY_FLAG); }

                    return tmpPayload[SPEED_MIN_BYTE];
                }

                return 0;
            }
        }

        public int SpeedMax
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                if (tmpPayload.Length == RESPONSE_LENGTH)
                {
                    if ((tmpPayload[SPEED_MAX_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { return (tmpPayload[SPEED_MAX_BYTE] - BINARY_FLAG); }

                    return tmpPayload[SPEED_MAX_BYTE];
                }

                return 0;
            }
        }

        public float EtaMin
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                if (tmpPayload.Length == RESPONSE_LENGTH)
                {
                    float tmpPeriod = 0.0f;

                    // The ETA arrives as two bytes, whole units and tenths, and each byte has its
                    // own 0x80 marker removed separately.
                    if ((tmpPayload[ETA_MIN_IP_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { tmpPeriod = tmpPayload[ETA_MIN_IP_BYTE] - BINARY_FLAG; }
                    else
                    { tmpPeriod = tmpPayload[ETA_MIN_IP_BYTE]; }

                    // For example, a whole-unit byte of 5 and a tenths byte of 4 give 5 + 4 / 10 =
                    // 5.4f. A whole-unit byte of 0x8D with tenths 2 gives 13.2f. The result is a
                    // float, so tenths are not always exact.
                    if ((tmpPayload[ETA_MIN_FP_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { tmpPeriod += (tmpPayload[ETA_MIN_FP_BYTE] - BINARY_FLAG) / 10.0f; }
                    else
                    { tmpPeriod += tmpPayload[ETA_MIN_FP_BYTE] / 10.0f; }

                    return tmpPeriod;
                }

                return 0.0f;
            }
        }

        public float EtaMax
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                if (tmpPayload.Length == RESPONSE_LENGTH)
                {
                    float tmpPeriod = 0.0f;

                    // Same two-byte decoding as EtaMin, reading bytes 8 and 9.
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
        }

        public int DDHeadway
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                if (tmpPayload.Length == RESPONSE_LENGTH)
                {
                    // Same 0x80 marker handling as SpeedMin, applied to byte 10.
                    if ((tmpPayload[DD_HEADWAY_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { return (tmpPayload[DD_HEADWAY_BYTE] - BINARY_FLAG); }

                    return tmpPayload[DD_HEADWAY_BYTE];
                }

                return 0;
            }
        }

        public int DDScaleFactor
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                if (tmpPayload.Length == RESPONSE_LENGTH)
                {
                    // The scale factor sits at index 12, after the capacity byte at index 11, even
                    // though this property is declared first.
                    if ((tmpPayload[DD_SCALE_FACTOR_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { return (tmpPayload[DD_SCALE_FACTOR_BYTE] - BINARY_FLAG); }

                    return tmpPayload[DD_SCALE_FACTOR_BYTE];
                }

                return 0;
            }
        }

        public int DDCapacity
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                if (tmpPayload.Length == RESPONSE_LENGTH)
                {
                    // Reads index 11, the capacity utilization byte, with the usual 0x80 marker
                    // removal.
                    if ((tmpPayload[DD_CAPACITY_UTILIZATION_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { return (tmpPayload[DD_CAPACITY_UTILIZATION_BYTE] - BINARY_FLAG); }

                    return tmpPayload[DD_CAPACITY_UTILIZATION_BYTE];
                }

                return 0;
            }
        }

        public int QCountMin
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                if (tmpPayload.Length == RESPONSE_LENGTH)
                {
                    // Queue counts use the same marker rule, so a stored 0x8D comes back as 13.
                    if ((tmpPayload[QCOUNT_MIN_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { return (tmpPayload[QCOUNT_MIN_BYTE] - BINARY_FLAG); }

                    return tmpPayload[QCOUNT_MIN_BYTE];
                }

                return 0;
            }
        }

        public int QCountMax
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                if (tmpPayload.Length == RESPONSE_LENGTH)
                {
                    // Byte 14 is the last byte of the reply, which the length check guarantees is
                    // present.
                    if ((tmpPayload[QCOUNT_MAX_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { return (tmpPayload[QCOUNT_MAX_BYTE] - BINARY_FLAG); }

                    return tmpPayload[QCOUNT_MAX_BYTE];
                }

                return 0;
            }
        }
        #endregion
    }
}
