namespace QUATEVOProtocol
{
	/// <summary>
	/// Stop request. It is given one retry and reports the result through PushStopped.
	/// </summary>
	public class XC_StopPushMsg : SS200Msg
	{
		public XC_StopPushMsg() : base()
		{
			Z0Packet packet = this.RequestPacket;
			packet.Header = "XC";
			packet.Payload = new byte[0];
			packet.Retries = 1;
			this.RequestPacket = packet;
		}
		public int PushStopped
		{
			get
			{
				// The reply must be exactly one ASCII digit. Anything else, or no response, gives
				// -1.
				if( this.ResponsePacket != null && this.ResponsePacket.Payload != null && this.ResponsePacket.Payload.Length == 1 )
				{
					if( this.ResponsePacket.Payload[0] == 0x31 ) //1
					{
						return 1; //push WAS running, and has been stopped
					}
					else if( this.ResponsePacket.Payload[0] == 0x30 ) //0
					{
						return 0; //push WAS NOT running, nothing stopped
					}
				}
				return -1; //error
			}
		}
	}
}
