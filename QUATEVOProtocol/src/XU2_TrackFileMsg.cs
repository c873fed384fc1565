namespace QUATEVOProtocol
{
	/// <summary>
	/// Summary description for XU2_TrackFileMsg.
	/// </summary>
	public class XU2_TrackFileMsg : XU0_TrackFileMsg
	{
		public XU2_TrackFileMsg(int channelHighlight, int alertHighlight, int zoneHighlight)
		{
            // Same packing as XU0; only the header differs.
            Z0Packet temp = RequestPacket;  // temporary change
			temp.Header = "XU2";
			
            // zone in bits 5-6, alert in bits 3-4, channel in bits 0-2.
            int commandByte = ((ZONE_MASK & (byte)((byte)zoneHighlight << 5)) +		// 01100000 mask & left shifted
				(ALERT_MASK & (byte)((byte)alertHighlight << 3)) +	// 00011000 mask & left shifted
				(CHANNEL_MASK & (byte)channelHighlight));			// 00000111 mask

			// The default 0x0D also gets bit 7 set, to highlight all channels.
			if (commandByte == 0x0D) // if they're the default, highlight all channels
				commandByte = 0x8D; // 1000 1101
        
            temp.Payload = new byte[] {(byte)commandByte};
			RequestPacket = temp; // replace original request packetv
		}
	}
}
