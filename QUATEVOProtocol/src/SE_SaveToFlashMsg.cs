namespace QUATEVOProtocol
{
	/// <summary>
	/// Summary description for SE_SaveToFlashMsg.
	/// </summary>
	public class SE_SaveToFlashMsg : SS200Msg
	{
		/// <summary>
		/// Has an empty payload; the SE header alone makes up the request.
		/// </summary>
		public SE_SaveToFlashMsg()
		{
			Z0Packet rp = this.RequestPacket;
			rp.Header = "SE";
			rp.Payload = new byte[0];
			this.RequestPacket = rp;
		}
	}
}
