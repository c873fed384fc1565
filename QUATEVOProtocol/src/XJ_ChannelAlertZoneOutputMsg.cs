namespace QUATEVOProtocol
{
	/// <summary>
	/// Summary description for XJ_ChannelAlertZoneOutput.
	/// </summary>
	public class XJ_ChannelAlertZoneOutputMsg : XU0_TrackFileMsg
	{
		 
		/// <summary>
		/// Constructor
		/// </summary>
		public XJ_ChannelAlertZoneOutputMsg(int channelHighlight, int alertHighlight, int zoneHighlight) 
		{
            // Changes the packet from the base constructor and stores it back afterwards. The
            // reassignment at the end is what makes the edit take effect if the packet is a value
            // type.
            Z0Packet temp = RequestPacket;  // temporary change
			temp.Header = "XJ";
			
            // Packs the request byte: zone in bits 5-6, alert in bits 3-4, channel in bits 0-2.
            // Bits above each field are masked off. Example: zone 0, alert 1, channel 5 gives 0x08
            // + 0x05 = 0x0D.
            int commandByte = ((ZONE_MASK & (byte)((byte)zoneHighlight << 5)) +		// 01100000 mask & left shifted
								(ALERT_MASK & (byte)((byte)alertHighlight << 3)) +	// 00011000 mask & left shifted
								(CHANNEL_MASK & (byte)channelHighlight));			// 00000111 mask

			// 0x0D is the default selection. Setting bit 7 as well turns on highlighting of all
			// channels.
			if (commandByte == 0x0D) // if they're the default, highlight all channels
				commandByte = 0x8D; // 1000 1101
        
            temp.Payload = new byte[] {(byte)commandByte};
			RequestPacket = temp; // replace original request packet
		}


	}
}
