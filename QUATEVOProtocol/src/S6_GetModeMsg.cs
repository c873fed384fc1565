/*
 * Sends an "S6" request with an empty payload and reads the sensor mode from the first byte of the
 * response.
 */
namespace QUATEVOProtocol
{
	/// <summary>
	/// Summary description for S6_GetModeMsg.
	/// </summary>
	public class S6_GetModeMsg : SS200Msg
	{
		public enum SensorMode 
		{
			auto_configuring		= 0,
			auto_config_thresholds	= 1, 
			auto_config_complete	= 2, 
			auto_config_paused		= 8,
			auto_config_resume		= 9,
			// The names the auto-configuration and channel screens use.
			Calibrating_Phase1		= auto_configuring,
			Calibrating_Phase2		= auto_config_thresholds,
			Idle					= auto_config_complete,
			OFF_LINE_CONFIG			= auto_config_complete,
			Pause					= auto_config_paused,
			PauseResume				= auto_config_resume,
		}

		public S6_GetModeMsg()
		{
			Z0Packet rp = this.RequestPacket;
			rp.Header = "S6";
			rp.Payload = new byte[0];
			this.RequestPacket = rp;
		}
		

		public SensorMode Mode
		{
			get
			{
				byte[] p = this.ResponsePacket.Payload;
				if(p.Length >= 1)
				{
					try
					{
						// The first response byte is read as an ASCII digit, so '8' casts to
						// auto_config_paused. A digit with no named member, such as '5', casts to
						// an unnamed SensorMode 5. A non-digit, or an empty payload, yields
						// auto_config_complete.
						return (SensorMode)int.Parse(((char)p[0]).ToString());
					}
					catch
					{
						return SensorMode.auto_config_complete;
					}
				}
				return SensorMode.auto_config_complete;
			}
		}
	}
}
