using System;
namespace QUATEVOProtocol
{
	/// <summary>
	/// TrackFile Message
	/// </summary>
	public class XU0_TrackFileMsg : SS200Msg
	{
		#region  PAYLOAD CONSTANTS - hardcode the constants that will be converted into structs
		/// <summary>
		/// 25 trackers of 3 bytes each (75 bytes), then WWDI, channel and alert/zone status at
		/// 75-77.
		/// </summary>
		public const int RESPONSE_LENGTH = 78;  // No discovery range - 3*MAX_TRACKERS + 3
		/// <summary>
		/// Extended reply: 78 bytes, then 25 two-byte ids (78-127), then 25 discovery-range bytes
		/// (128-152).
		/// </summary>
		public const int VIRTUAL_RESPONSE = 153; // discovery range - RESPONSE_LENGTH + 2*MAX_TRACKERS + MAX_TRACKERS
		/// <summary>
		/// Short status-only reply: WWDI, channel, alert/zone in bytes 0-2.
		/// </summary>
		public const int XJ_RESPONSE_LENGTH = 3;
		protected const int MAX_TRACKERS = 25;    // max number of trackers per sensors tracking algorithm
		protected const byte BINARY_FLAG = 128; // 10000000
		#endregion

		// channel defines
		public const byte CHANNEL_MASK = 0x07;  // 00000111
		protected const byte ZONE1_BIT = 0x01;  // 00000001
		protected const byte ZONE2_BIT = 0x02;  // 00000010
		protected const byte ZONE3_BIT = 0x04;  // 00000100
		protected const byte ZONE4_BIT = 0x08;  // 00001000

		// alert defines
		public const byte ALERT_MASK = 0x18;  //00011000
		protected const byte ALERT1_BIT = 0x10; //00010000
		protected const byte ALERT2_BIT = 0x20; //00100000
		protected const byte ALERT3_BIT = 0x40; //01000000
		protected const byte ALERT4_BIT = 0x80; //10000000

		public const byte ZONE_MASK = 0x60;  // 01100000 mask for XU0
		public const byte WWDISTATUS = 75;
		public const byte CHANNELSTATUS = 76;
		/// <summary>
		/// Alert and zone share byte 77: alerts use the high nibble and zones the low nibble.
		/// </summary>
		public const byte ALERTSTATUS = 77;
		public const byte ZONESTATUS = 77;
		public const byte XJ_WWDISTATUS = 0;
		public const byte XJ_CHANNELSTATUS = 1;
		public const byte XJ_ALERTSTATUS = 2;
		public const byte XJ_ZONESTATUS = 2;
		protected const byte CHANNEL1_BIT = 0x01;  // channel 1 maps to bit 0 (a1) channel 8 maps to bit 7 (a8)
		protected const byte CHANNEL2_BIT = 0x02;
		protected const byte CHANNEL3_BIT = 0x04;
		protected const byte CHANNEL4_BIT = 0x08;
		protected const byte CHANNEL5_BIT = 0x10;
		protected const byte CHANNEL6_BIT = 0x20;
		protected const byte CHANNEL7_BIT = 0x40;
		protected const byte CHANNEL8_BIT = 0x80;

		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="channelHighlight">8 bit value to signify channels to highlight</param>
		/// <param name="alertHighlight">high nimble of byte signifies alerts 1,2,3 & 4 to highlight</param>
		public XU0_TrackFileMsg(int channelHighlight, int alertHighlight, int zoneHighlight) 
		{
            // Same packing as the XJ message; only the header differs.
            Z0Packet temp = RequestPacket;  // temporary change
            temp.Header = "XU0";
			
            // zone in bits 5-6, alert in bits 3-4, channel in bits 0-2.
            int commandByte = ((ZONE_MASK & (byte)((byte)zoneHighlight << 5)) +		// 01100000 mask & left shifted
				(ALERT_MASK & (byte)((byte)alertHighlight << 3)) +	// 00011000 mask & left shifted
				(CHANNEL_MASK & (byte)channelHighlight));			// 00000111 mask

			// 0x0D is the default selection, so bit 7 is also set to highlight all channels.
			if (commandByte == 0x0D) // if they're the default, highlight all channels
				commandByte = 0x8D; // 1000 1101
        
            temp.Payload = new byte[] {(byte)commandByte};
			RequestPacket = temp; // replace original request packetv
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public XU0_TrackFileMsg() 
		{
		}
		#endregion

		#region Properties - for accessing the results of executing this command
		/// <summary>
		/// Trackers structures array - 25 Trackers Max.
		/// </summary>
		public Tracker[] Trackers
		{
			// Returns null for any payload shorter than 78 bytes, including the 3-byte XJ reply.
			// Callers must check for null.
			get
			{
				byte[] payload = ResponsePacket.Payload;
				if (payload.Length >= XU0_TrackFileMsg.RESPONSE_LENGTH)	 // make sure response is as big as expected - avoid exceptions
				{
					Tracker[] trackerArr = new Tracker[XU0_TrackFileMsg.MAX_TRACKERS];
					for (int i = 0; i < XU0_TrackFileMsg.MAX_TRACKERS; i++)
					{
						// Each tracker takes three bytes: status, distance bin, speed.
						int j = i * 3;
						trackerArr[i] = new Tracker(payload[j], payload[j+1], payload[j+2]); 
						// check for new response and update id if necessary
						if (payload.Length == VIRTUAL_RESPONSE)
						{
							// Only an exact 153-byte payload supplies ids and discovery ranges.
							// Ids are big-endian 16-bit values, for example bytes 0x01,0x02 give
							// 258. Discovery bytes are bins of 5 feet, so 20 gives 100.
							trackerArr[i].ID = (payload[RESPONSE_LENGTH + (i*2)] << 8) + payload[RESPONSE_LENGTH + (i*2)+1];
							trackerArr[i].DiscoveryRange = payload[128 + i] * 5;
						}
						else
							trackerArr[i].ID = -1;
					}
					return (trackerArr);
				}
				return (null);
			}
		}

		/// <summary>
		/// WWDIStatus
		/// Payload byte 75 for XU0 messages and XSV messages
		/// XJ messages use the entire payload for three bytes - first byte holds WWDI
		/// </summary>
		public byte WWDIStatus 
		{
			// Each status getter picks its offset from the payload length: 78 or more uses the
			// full-reply layout, exactly 3 uses the short layout, and anything else reads as 0 or
			// false.
			get
			{
				byte[] payload = ResponsePacket.Payload;
				if (payload.Length >= RESPONSE_LENGTH)
					return payload[WWDISTATUS];
				else if (payload.Length == XJ_RESPONSE_LENGTH)
					return payload[XJ_WWDISTATUS];

				// payload unrecognized length
				return 0;  
			}
		}

		/// <summary>
		/// ChannelStates
		/// Byte XU0_TrackFileMsg.CHANNELSTATUS in payload for XU0 messages
		/// Byte XJ_CHANNELSTATUS in payload for XJ messages
		/// </summary>
		public byte ChannelStates 
		{
			get
			{
				byte[] payload = ResponsePacket.Payload;
				if (payload.Length >= RESPONSE_LENGTH)
					return payload[CHANNELSTATUS];
				else if (payload.Length == XJ_RESPONSE_LENGTH)
					return payload[XJ_CHANNELSTATUS];

				// payload unrecognized length
				return 0;  
			}
		}

		/// <summary>
		/// Channel1Status
		/// bit 0 of ChannelStates
		/// channel 1 maps to z1
		/// </summary>
		public bool Channel1Status 
		{
			// The ChannelN getters test bits 0-7 of the channel byte, with channel 1 in bit 0.
			get
			{
				byte[] payload = ResponsePacket.Payload;
				if (payload.Length >= RESPONSE_LENGTH)
				{
					if ((payload[CHANNELSTATUS] & CHANNEL1_BIT) == CHANNEL1_BIT)
						return true;
				}
				else if (payload.Length == XJ_RESPONSE_LENGTH)
				{
					if ((payload[XJ_CHANNELSTATUS] & CHANNEL1_BIT) == CHANNEL1_BIT)
						return true;
				}

				// payload unrecognized length or state was 0
				return false; 
			}
		}

		/// <summary>
		/// Channel2Status
		/// bit 1 of ChannelStates
		/// channel 2 maps to z2
		/// </summary>
		public bool Channel2Status 
		{
			get
			{
				byte[] payload = ResponsePacket.Payload;
				if (payload.Length >= RESPONSE_LENGTH)
				{
					if ((payload[CHANNELSTATUS] & CHANNEL2_BIT) == CHANNEL2_BIT) 
						return true;
				}
				else if (payload.Length == XJ_RESPONSE_LENGTH)
				{
					if ((payload[XJ_CHANNELSTATUS] & CHANNEL2_BIT) == CHANNEL2_BIT)
					 return true;
					
				}
				// payload unrecognized length or state was 0
				return false; 
			}
		}

		/// <summary>
		/// Channel3Status
		/// bit 2 of ChannelStates
		/// channel 3 maps to z3
		/// </summary>
		public bool Channel3Status 
		{
			get
			{
				byte[] payload = ResponsePacket.Payload;
				if (payload.Length >= RESPONSE_LENGTH)
				{
					if ((payload[CHANNELSTATUS] & CHANNEL3_BIT) == CHANNEL3_BIT) 
						return true;
				}
				else if (payload.Length == XJ_RESPONSE_LENGTH)
				{
					if ((payload[XJ_CHANNELSTATUS] & CHANNEL3_BIT) == CHANNEL3_BIT)
						return true;
				}
				// payload unrecognized length or state was 0
				return false; 
			}
		}

		/// <summary>
		/// Channel4Status
		/// bit 3 of ChannelStates
		/// channel 4 maps to z4
		/// </summary>
		public bool Channel4Status 
		{
			get
			{
				byte[] payload = ResponsePacket.Payload;
				if (payload.Length >= RESPONSE_LENGTH)
				{
					if ((payload[CHANNELSTATUS] & CHANNEL4_BIT) == CHANNEL4_BIT) 
						return true;
				}
				else if (payload.Length == XJ_RESPONSE_LENGTH)
				{
					if ((payload[XJ_CHANNELSTATUS] & CHANNEL4_BIT) == CHANNEL4_BIT)
						return true;
				}
				// payload unrecognized length or state was 0
				return false;
			}
		}

		/// <summary>
		/// Channel5Status
		/// bit 4 of ChannelStates
		/// </summary>
		public bool Channel5Status 
		{
			get
			{
				byte[] payload = ResponsePacket.Payload;
				if (payload.Length >= RESPONSE_LENGTH)
				{
					if ((payload[CHANNELSTATUS] & CHANNEL5_BIT) == CHANNEL5_BIT) 
						return true;
				}
				else if (payload.Length == XJ_RESPONSE_LENGTH)
				{
					if ((payload[XJ_CHANNELSTATUS] & CHANNEL5_BIT) == CHANNEL5_BIT)
						return true;
				}
				// payload unrecognized length or state was 0
				return false; // payload unrecognized length or state was 0
			}
		}

		/// <summary>
		/// Channel6Status
		/// bit 5 of ChannelStates
		/// </summary>
		public bool Channel6Status 
		{
			get
			{
				byte[] payload = ResponsePacket.Payload;
				if (payload.Length >= RESPONSE_LENGTH)
				{
					if ((payload[CHANNELSTATUS] & CHANNEL6_BIT) == CHANNEL6_BIT) 
						return true;
				}
				else if (payload.Length == XJ_RESPONSE_LENGTH)
				{
					if ((payload[XJ_CHANNELSTATUS] & CHANNEL6_BIT) == CHANNEL6_BIT)
						return true;
				}
				// payload unrecognized length or state was 0
				return false; // payload unrecognized length or state was 0
			}
		}

		/// <summary>
		/// Channel7Status
		/// bit 6 of ChannelStates
		/// </summary>
		public bool Channel7Status 
		{
			get
			{
				byte[] payload = ResponsePacket.Payload;
				if (payload.Length >= RESPONSE_LENGTH)
				{
					if ((payload[CHANNELSTATUS] & CHANNEL7_BIT) == CHANNEL7_BIT) 
						return true;
				}
				else if (payload.Length == XJ_RESPONSE_LENGTH)
				{
					if ((payload[XJ_CHANNELSTATUS] & CHANNEL7_BIT) == CHANNEL7_BIT)
						return true;
				}
				// payload unrecognized length or state was 0
				return false; // payload unrecognized length or state was 0
			}
		}

		/// <summary>
		/// Channel8Status
		/// bit 7 of ChannelStates
		/// </summary>
		public bool Channel8Status 
		{
			get
			{
				byte[] payload = ResponsePacket.Payload;
				if (payload.Length >= RESPONSE_LENGTH)
				{
					if ((payload[CHANNELSTATUS] & CHANNEL8_BIT) == CHANNEL8_BIT) 
						return true;
				}
				else if (payload.Length == XJ_RESPONSE_LENGTH)
				{
					if ((payload[XJ_CHANNELSTATUS] & CHANNEL8_BIT) == CHANNEL8_BIT)
						return true;
				}
				// payload unrecognized length or state was 0
				return false; // payload unrecognized length or state was 0
			}
		}


		/// <summary>
		/// AlertStates
		/// Byte XU0_TrackFileMsg.ALERTSTATUS in payload for XU0 messages
		/// Byte XJ_ALERTSTATUS in payload for XJ messages
		/// </summary>
		public byte AlertStates 
		{
			// Returns the alert nibble shifted down, so alert 1 becomes bit 0. Example: 0x5A gives
			// 0x05, meaning alerts 1 and 3.
			get
			{
				byte[] payload = ResponsePacket.Payload;
				if (payload.Length >= RESPONSE_LENGTH)
					return (byte)(payload[ALERTSTATUS] >> 4);
				else if (payload.Length == XJ_RESPONSE_LENGTH)
					return (byte)(payload[XJ_ALERTSTATUS] >> 4);

				// payload unrecognized length
				return 0;
			}
		}

		/// <summary>
		/// Alert1Status
		/// Payload byte 77 for XU0 messages = alertstatus
		/// Payload byte 2 for XJ messages = alertstatus
		/// bit 4 (alert9)signifies alert 1 (P1) on
		/// </summary>
		public bool Alert1Status 
		{
			// Alert N reads bit N+3 of the shared byte, unlike the request packing, where alerts
			// sit in bits 3-4.
			get
			{
				byte[] payload = ResponsePacket.Payload;
				if (payload.Length >= RESPONSE_LENGTH)
				{
					if ((payload[ALERTSTATUS] & 0x10) == 0x10)  // alert9
						return true;
				}
				else if (payload.Length == XJ_RESPONSE_LENGTH)
				{
					if ((payload[XJ_ALERTSTATUS] & 0x10) == 0x10)  // alert9
						return true;
				}
				// payload unrecognized length or state was 0
				return false;
			}
		}

		/// <summary>
		/// Alert2Status
		/// Payload byte 77 for XU0 messages = alertstatus
		/// Payload byte 2 for XJ messages = alertstatus
		/// bit 5 (alert10)signifies alert 2 (P2) on
		/// </summary>
		public bool Alert2Status 
		{
			get
			{
				byte[] payload = ResponsePacket.Payload;
				if (payload.Length >= RESPONSE_LENGTH)
				{
					if ((payload[ALERTSTATUS] & 0x20) == 0x20)  // alert10
						return true;
				}
				else if (payload.Length == XJ_RESPONSE_LENGTH)
				{
					if ((payload[XJ_ALERTSTATUS] & 0x20) == 0x20)  // alert10
						return true;
				}
				// payload unrecognized length or state was 0
				return false;
			}
		}

		/// <summary>
		/// Alert3Status
		/// Payload byte 77 for XU0 messages = alertstatus
		/// Payload byte 2 for XJ messages = alertstatus
		/// bit 6 (alert 11) signifies alert 3 (P3) on
		/// </summary>
		public bool Alert3Status 
		{
			get
			{
				byte[] payload = ResponsePacket.Payload;
				if (payload.Length >= RESPONSE_LENGTH)
				{
					if ((payload[ALERTSTATUS] & 0x40) == 0x40)  // alert11
						return true;
				}
				else if (payload.Length == XJ_RESPONSE_LENGTH)
				{
					if ((payload[XJ_ALERTSTATUS] & 0x40) == 0x40)  // alert11
						return true;
				}
				// payload unrecognized length or state was 0
				return false;
			}
		}

		/// <summary>
		/// Alert4Status
		/// Payload byte 77 for XU0 messages = alertstatus
		/// Payload byte 2 for XJ messages = alertstatus
		/// bit 7 (alert 12) signifies alert 4 (P4) on
		/// </summary>
		public bool Alert4Status 
		{
			get
			{
				byte[] payload = ResponsePacket.Payload;
				if (payload.Length >= RESPONSE_LENGTH)
				{
					if ((payload[ALERTSTATUS] & 0x80) == 0x80)  // alert12
						return true;
				}
				else if (payload.Length == XJ_RESPONSE_LENGTH)
				{
					if ((payload[XJ_ALERTSTATUS] & 0x80) == 0x80)  // alert12
						return true;
				}
				// payload unrecognized length or state was 0
				return false;
			}
		}

		/// <summary>
		/// ZoneStates
		/// Byte XU0_TrackFileMsg.ZONESTATUS in payload for XU0 messages
		/// Byte XJ_ZONESTATUS in payload for XJ messages
		/// </summary>
		public byte ZoneStates 
		{
			// Keeps only the low nibble, because the high nibble of the same byte holds alerts.
			get
			{
				byte[] payload = ResponsePacket.Payload;
				if (payload.Length >= RESPONSE_LENGTH)
					return (byte)(0x0f & payload[ZONESTATUS]);
				else if (payload.Length == XJ_RESPONSE_LENGTH)
					return (byte)(0x0f & payload[XJ_ZONESTATUS]);

				// payload unrecognized length
				return 0;
			}
		}

		/// <summary>
		/// Zone1Status
		/// bit 0 (zone9)
		/// z1
		/// </summary>
		public bool Zone1Status 
		{
			get
			{
				byte[] payload = ResponsePacket.Payload;
				if (payload.Length >= RESPONSE_LENGTH)
				{
					if ((payload[ZONESTATUS] & ZONE1_BIT) == ZONE1_BIT)  //0x01 zone9
						return true;
				}
				else if (payload.Length == XJ_RESPONSE_LENGTH)
				{
					if ((payload[XJ_ZONESTATUS] & ZONE1_BIT) == ZONE1_BIT)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Zone2Status
		/// bit 1(zone10)
		/// z2
		/// </summary>
		public bool Zone2Status 
		{
			get
			{
				byte[] payload = ResponsePacket.Payload;
				if (payload.Length >= RESPONSE_LENGTH)
				{
					if ((payload[ZONESTATUS] & ZONE2_BIT) == ZONE2_BIT)  //0x02 zone 10
						return true;
				}
				else if (payload.Length == XJ_RESPONSE_LENGTH)
				{
					if ((payload[XJ_ZONESTATUS] & ZONE2_BIT) == ZONE2_BIT)
						return true;
				}
				// payload unrecognized length or state was 0
				return false;
			}
		}

		/// <summary>
		/// Zone3Status
		/// bit 2(zone11)
		/// z3
		/// </summary>
		public bool Zone3Status 
		{
			get
			{
				byte[] payload = ResponsePacket.Payload;
				if (payload.Length >= RESPONSE_LENGTH)
				{
					if ((payload[ZONESTATUS] & ZONE3_BIT) == ZONE3_BIT)  //0x04 zone 11
						return true;
				}
				else if (payload.Length == XJ_RESPONSE_LENGTH)
				{
					if ((payload[XJ_ZONESTATUS] & ZONE3_BIT) == ZONE3_BIT)
						return true;
				}
				// payload unrecognized length or state was 0
				return false;
			}
		}

		/// <summary>
		/// Zone4Status
		/// bit 3 (zone12)
		/// z4
		/// </summary>
		public bool Zone4Status 
		{
			get
			{
				byte[] payload = ResponsePacket.Payload;
				if (payload.Length >= RESPONSE_LENGTH)
				{
					if ((payload[ZONESTATUS] & ZONE4_BIT) == ZONE4_BIT)  //0x08 zone 12
						return true;
				}
				else if (payload.Length == XJ_RESPONSE_LENGTH)
				{
					if ((payload[XJ_ZONESTATUS] & ZONE4_BIT) == ZONE4_BIT)
						return true;
				}
				// payload unrecognized length or state was 0
				return false;
			}
		}
		#endregion
		/// <summary>
		/// Communicate
		/// We override the base methods to make sure that the RxTerminator is set to 0
		/// during this call.  This is so the SS200(if supported) will gather more bytes
		/// and transmit a full 78 byte response version or a full 153 byte virtual bin
		/// response.
		/// </summary>
        /// <returns>Irregardless of the return, you can see if the communications completed 
        /// successfully by examining the HasSent and HasReceived properties of the request 
        /// and response packets.  True indicates the communications completed with no problems, 
        /// false indicates the communications were a problem.  Use the ErrorCount property of
        /// the respective packet to determine the type of problem error encountered.</returns> 
		public override bool Communicate()
		{
			// Force sensor to pad msg - set RxTerminator to 0  will only be changed for this call
            WxCommunication.WxCommPort.WxCommSettingsStruct settingsStruct = QUATEVODriver.SettingsStruct;
            // Saves the terminator before zeroing it, so the reply is read to its full 78 or 153
            // bytes rather than stopping at the first terminator byte.
            byte storedRxTerminator = settingsStruct._rxTerminator;
			QUATEVODriver.ChangeRxTerminator = 0;
        
			// The terminator is restored only on a normal return. If the base call throws, the
			// zero setting stays in place.
			bool returnVal = base.Communicate();

			// now set RxTerminator back so SS200-A's not on WX command sets can function
            QUATEVODriver.ChangeRxTerminator = storedRxTerminator;
    
			// return normal status
			return returnVal;
		}

	}
}
