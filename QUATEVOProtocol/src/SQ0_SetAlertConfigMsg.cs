using System;

namespace QUATEVOProtocol
{
    /// <summary>
    /// Builds the SQ0 request: a 2-byte payload of index byte and alert config byte, each kept from
    /// equalling CR.
    /// </summary>
    public class SQ0_SetAlertConfigMsg : SS200Msg
    {
        /// <summary>
        /// Bytes in the SQ0 request msg.
        /// </summary>
        const int REQUEST_LENGTH = 2;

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
        /// Alert config carries no zone index, so only channel (bits 0-2) and alert (bits 3-4) are
        /// in the index byte.
        /// </summary>
        const byte ALERT_MASK = 0x18;

        /// <summary>
        /// Index of the different bytes in the payload.
        /// </summary>
        const int INDEX_BYTE = 0;
        const int CONFIG_BYTE = 1;

        /// <summary>
        /// Byte masks that will contain the desired change.
        /// </summary>
        const byte CHANNEL_MASK_INVERT = 0xf8;
        /// <summary>
        /// Each clears its own field while keeping the other field and bit 7.
        /// </summary>
        const byte ALERT_MASK_INVERT = 0xe7;

        /// <summary>
        /// Bits for each configuration item.
        /// </summary>
        const byte ALERT_ENABLE_BIT = 0x01;
        /// <summary>
        /// Config bits 0-5 are used; bit 7 stays free for BINARY_FLAG.
        /// </summary>
        const byte ZONE_LOGIC_BIT = 0x02;
        const byte INVERT_ZONE1_BIT = 0x04;
        const byte INVERT_ZONE2_BIT = 0x08;
        const byte INVERT_ZONE3_BIT = 0x10;
        /// <summary>
        /// Bit 5 is the highest used, so setting all config bits gives 0x3F and never reaches the
        /// flag.
        /// </summary>
        const byte INVERT_ZONE4_BIT = 0x20;

        /// <summary>
        /// SQ0_SetAlertConfigMsg
        /// </summary>
        public SQ0_SetAlertConfigMsg()
        {
            Z0Packet req = RequestPacket;
            req.Header = "SQ0"; // SetAlertConfig request header

            // Set up the payload.
            req.Payload = new byte[REQUEST_LENGTH];

            // Push back onto requestPacket.
            RequestPacket = req;
        }

        #region msgPayload_members
        /// <summary>
        /// The index of the channel to configure (eventually maps to the LE relay segment).
        /// </summary>
        public int ChannelIndex
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;  // don't use array property over and over...

                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    return tmpPayload[INDEX_BYTE]
                        & CHANNEL_MASK;
                }

                return 0;
            }
            set
            {
                byte[] tmpPayload = RequestPacket.Payload;

                // A payload of any other length makes the getters read 0 or false and the setters
                // do nothing.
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

                    // value is not masked; an alert above 3 would reach bits 5 and up.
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

        public bool AlertEnable
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if ((tmpPayload.Length == REQUEST_LENGTH) &&
                    ((tmpPayload[CONFIG_BYTE] & ALERT_ENABLE_BIT) == ALERT_ENABLE_BIT))
                {
                    return true;
                }

                return false;
            }
            set
            {
                byte[] tmpPayload = RequestPacket.Payload;

                // Add and subtract act as set and clear only because each is guarded by the
                // current bit state.
                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    // Clear the BINARY_FLAG so it doesn't skew the value of the data.
                    if ((tmpPayload[CONFIG_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { tmpPayload[CONFIG_BYTE] -= BINARY_FLAG; }

                    // Set the ALERT_ENABLE_BIT if the parameter is true and the bit isn't already set....
                    if ((value) &&
                        ((tmpPayload[CONFIG_BYTE] & ALERT_ENABLE_BIT) != ALERT_ENABLE_BIT))
                    { tmpPayload[CONFIG_BYTE] += ALERT_ENABLE_BIT; }

                    // ... otherwise, if the parameter is false and the bit is set, clear it.
                    if ((!(value)) &&
                        ((tmpPayload[CONFIG_BYTE] & ALERT_ENABLE_BIT) == ALERT_ENABLE_BIT))
                    { tmpPayload[CONFIG_BYTE] -= ALERT_ENABLE_BIT; }

                    // Check for 0x0d (13).
                    if (tmpPayload[CONFIG_BYTE] == 0x0d)
                    { tmpPayload[CONFIG_BYTE] += BINARY_FLAG; }
                }
            }
        }

        /// <summary>
        /// Encoded as an int: 1 selects OR, anything else selects AND.
        /// </summary>
        public int ZoneLogic
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if ((tmpPayload.Length == REQUEST_LENGTH) &&
                    ((tmpPayload[CONFIG_BYTE] & ZONE_LOGIC_BIT) == ZONE_LOGIC_BIT))
                {
                    return 1; // zone logic OR
                }

                return 0; // zone logic AND
            }
            set
            {
                byte[] tmpPayload = RequestPacket.Payload;

                if (tmpPayload.Length == REQUEST_LENGTH)
                {
                    // Clear the BINARY_FLAG so it doesn't skew the value of the data.
                    if ((tmpPayload[CONFIG_BYTE] & BINARY_FLAG) == BINARY_FLAG)
                    { tmpPayload[CONFIG_BYTE] -= BINARY_FLAG; }

                    // First, clear the bit and then set it if the parameter is zone logic OR 
                    tmpPayload[CONFIG_BYTE] &= 0xfd;
                    // Only exactly 1 sets OR; 2 or -1 silently mean AND.
                    if (value == 1)
                    { tmpPayload[CONFIG_BYTE] += ZONE_LOGIC_BIT; }

                    // Check for 0x0d (13).
                    if (tmpPayload[CONFIG_BYTE] == 0x0d)
                    { tmpPayload[CONFIG_BYTE] += BINARY_FLAG; }
                }
            }
        }

        /// <summary>
        /// Zones 1-4 map to bits 2-5 in turn.
        /// </summary>
        public bool InvertZone1
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if ((tmpPayload.Length == REQUEST_LENGTH) &&
                    ((tmpPayload[CONFIG_BYTE] & INVERT_ZONE1_BIT) == INVERT_ZONE1_BIT))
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

                    // Set the INVERT_ZONE1_BIT if the parameter is true and the bit isn't already set....
                    if ((value) &&
                        ((tmpPayload[CONFIG_BYTE] & INVERT_ZONE1_BIT) != INVERT_ZONE1_BIT))
                    { tmpPayload[CONFIG_BYTE] += INVERT_ZONE1_BIT; }

                    // ... otherwise, if the parameter is false and the bit is set, clear it.
                    if ((!(value)) &&
                        ((tmpPayload[CONFIG_BYTE] & INVERT_ZONE1_BIT) == INVERT_ZONE1_BIT))
                    { tmpPayload[CONFIG_BYTE] -= INVERT_ZONE1_BIT; }

                    // Check for 0x0d (13).
                    if (tmpPayload[CONFIG_BYTE] == 0x0d)
                    { tmpPayload[CONFIG_BYTE] += BINARY_FLAG; }
                }
            }
        }

        public bool InvertZone2
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if ((tmpPayload.Length == REQUEST_LENGTH) &&
                    ((tmpPayload[CONFIG_BYTE] & INVERT_ZONE2_BIT) == INVERT_ZONE2_BIT))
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

                    // Set the INVERT_ZONE2_BIT if the parameter is true and the bit isn't already set....
                    if ((value) &&
                        ((tmpPayload[CONFIG_BYTE] & INVERT_ZONE2_BIT) != INVERT_ZONE2_BIT))
                    { tmpPayload[CONFIG_BYTE] += INVERT_ZONE2_BIT; }

                    // ... otherwise, if the parameter is false and the bit is set, clear it.
                    if ((!(value)) &&
                        ((tmpPayload[CONFIG_BYTE] & INVERT_ZONE2_BIT) == INVERT_ZONE2_BIT))
                    { tmpPayload[CONFIG_BYTE] -= INVERT_ZONE2_BIT; }

                    // Check for 0x0d (13).
                    if (tmpPayload[CONFIG_BYTE] == 0x0d)
                    { tmpPayload[CONFIG_BYTE] += BINARY_FLAG; }
                }
            }
        }

        public bool InvertZone3
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if ((tmpPayload.Length == REQUEST_LENGTH) &&
                    ((tmpPayload[CONFIG_BYTE] & INVERT_ZONE3_BIT) == INVERT_ZONE3_BIT))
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

                    // Set the INVERT_ZONE3_BIT if the parameter is true and the bit isn't already set....
                    if ((value) &&
                        ((tmpPayload[CONFIG_BYTE] & INVERT_ZONE3_BIT) != INVERT_ZONE3_BIT))
                    { tmpPayload[CONFIG_BYTE] += INVERT_ZONE3_BIT; }

                    // ... otherwise, if the parameter is false and the bit is set, clear it.
                    if ((!(value)) &&
                        ((tmpPayload[CONFIG_BYTE] & INVERT_ZONE3_BIT) == INVERT_ZONE3_BIT))
                    { tmpPayload[CONFIG_BYTE] -= INVERT_ZONE3_BIT; }

                    // Check for 0x0d (13).
                    if (tmpPayload[CONFIG_BYTE] == 0x0d)
                    { tmpPayload[CONFIG_BYTE] += BINARY_FLAG; }
                }
            }
        }

        public bool InvertZone4
        {
            get
            {
                // Get the payload from the packet.
                byte[] tmpPayload = RequestPacket.Payload;

                if ((tmpPayload.Length == REQUEST_LENGTH) &&
                    ((tmpPayload[CONFIG_BYTE] & INVERT_ZONE4_BIT) == INVERT_ZONE4_BIT))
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

                    // Set the INVERT_ZONE4_BIT if the parameter is true and the bit isn't already set....
                    if ((value) &&
                        ((tmpPayload[CONFIG_BYTE] & INVERT_ZONE4_BIT) != INVERT_ZONE4_BIT))
                    { tmpPayload[CONFIG_BYTE] += INVERT_ZONE4_BIT; }

                    // ... otherwise, if the parameter is false and the bit is set, clear it.
                    if ((!(value)) &&
                        ((tmpPayload[CONFIG_BYTE] & INVERT_ZONE4_BIT) == INVERT_ZONE4_BIT))
                    { tmpPayload[CONFIG_BYTE] -= INVERT_ZONE4_BIT; }

                    // Check for 0x0d (13).
                    if (tmpPayload[CONFIG_BYTE] == 0x0d)
                    { tmpPayload[CONFIG_BYTE] += BINARY_FLAG; }
                }
            }
        }
        #endregion
    }
}
