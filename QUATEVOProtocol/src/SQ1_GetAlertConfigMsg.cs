using System;

namespace QUATEVOProtocol
{
    /// <summary>
    /// Builds the one-byte SQ1 request and decodes the 2-byte response with the SQ0 layout.
    /// </summary>
    public class SQ1_GetAlertConfigMsg : SS200Msg
    {
        /// <summary>
        /// Bytes in the SQ1 response msg.
        /// </summary>
        public const int RESPONSE_LENGTH = 2;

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
        const byte ALERT_MASK = 0x18;

        /// <summary>
        /// Index of the different bytes in the payload.
        /// </summary>
        const int INDEX_BYTE = 0;
        const int CONFIG_BYTE = 1;

        /// <summary>
        /// Bits for each configuration item.
        /// </summary>
        const byte ALERT_ENABLE_BIT = 0x01;
        const byte ZONE_LOGIC_BIT = 0x02;
        const byte INVERT_ZONE1_BIT = 0x04;
        const byte INVERT_ZONE2_BIT = 0x08;
        const byte INVERT_ZONE3_BIT = 0x10;
        const byte INVERT_ZONE4_BIT = 0x20;

        /// <summary>
        /// SQ1_GetAlertConfigMsg
        /// </summary>
        public SQ1_GetAlertConfigMsg(int channel, int alert)
        {
            Z0Packet req = RequestPacket;
            req.Header = "SQ1"; // GetAlertConfig request header

            // Masking after the shift keeps out-of-range channel or alert values inside their
            // fields.
            int tmpValue = (ALERT_MASK & (byte)(alert << 3))    // shift 3 to align to bit-field
                            + (CHANNEL_MASK & (byte)(channel));

            // Only an index byte of exactly 13 is flagged; channel 5 with alert 1 becomes 0x8D.
            if (tmpValue == 0x0d)   // if 13, indicate binary
            { tmpValue += 0x80; }

            // Set up the payload.
            req.Payload = new byte[] { (byte)tmpValue };

            // Push back onto requestPacket.
            RequestPacket = req;
        }

        #region msgPayload_members
        /// <summary>
        /// The index of the channel that was configured (eventually maps to the LE relay segment).
        /// </summary>
        public int ChannelIndex
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;  // don't use array property over and over...

                if (tmpPayload.Length == RESPONSE_LENGTH)
                {
                    // Masks drop bit 7, so the flag does not affect the decoded indices.
                    return tmpPayload[INDEX_BYTE]
                        & CHANNEL_MASK;
                }

                return 0;
            }
        }

        public int AlertIndex
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                if (tmpPayload.Length == RESPONSE_LENGTH)
                {
                    return (tmpPayload[INDEX_BYTE]
                        & ALERT_MASK)
                        >> 3;
                }

                return 0;
            }
        }

        public bool AlertEnable
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                // Config bits are tested directly; the flag in bit 7 overlaps no config bit.
                if ((tmpPayload.Length == RESPONSE_LENGTH) &&
                    ((tmpPayload[CONFIG_BYTE] & ALERT_ENABLE_BIT) == ALERT_ENABLE_BIT))
                {
                    return true;
                }

                return false;
            }
        }

        public int ZoneLogic
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                // Returns 1 for OR and 0 for AND, matching what the SQ0 setter accepts.
                if ((tmpPayload.Length == RESPONSE_LENGTH) &&
                    ((tmpPayload[CONFIG_BYTE] & ZONE_LOGIC_BIT) == ZONE_LOGIC_BIT))
                {
                    return 1; // zone logic OR
                }

                return 0; // zone logic AND
            }
        }

        public bool InvertZone1
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                if ((tmpPayload.Length == RESPONSE_LENGTH) &&
                    ((tmpPayload[CONFIG_BYTE] & INVERT_ZONE1_BIT) == INVERT_ZONE1_BIT))
                {
                    return true;
                }

                return false;
            }
        }

        public bool InvertZone2
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                if ((tmpPayload.Length == RESPONSE_LENGTH) &&
                    ((tmpPayload[CONFIG_BYTE] & INVERT_ZONE2_BIT) == INVERT_ZONE2_BIT))
                {
                    return true;
                }

                return false;
            }
        }

        public bool InvertZone3
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                if ((tmpPayload.Length == RESPONSE_LENGTH) &&
                    ((tmpPayload[CONFIG_BYTE] & INVERT_ZONE3_BIT) == INVERT_ZONE3_BIT))
                {
                    return true;
                }

                return false;
            }
        }

        public bool InvertZone4
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = ResponsePacket.Payload;

                if ((tmpPayload.Length == RESPONSE_LENGTH) &&
                    ((tmpPayload[CONFIG_BYTE] & INVERT_ZONE4_BIT) == INVERT_ZONE4_BIT))
                {
                    return true;
                }

                return false;
            }
        }
        #endregion
    }
}
