/*
 * Builds an "SD" request with a one-byte payload and two retries. Mode stores the chosen
 * SensorMode in that byte as an ASCII digit and parses it back.
 */
namespace QUATEVOProtocol
{
	/// <summary>
	/// Summary description for SD_SetModeMsg.
	/// </summary>
	public class SD_SetModeMsg : SS200Msg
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
			Idle					= auto_config_complete,
			OFF_LINE_CONFIG			= auto_config_complete,
			Pause					= auto_config_paused,
			PauseResume				= auto_config_resume,
		}

		public SD_SetModeMsg()
		{
			Z0Packet rp = this.RequestPacket;
			rp.Header = "SD";
			rp.Payload = new byte[1];
			rp.Retries = 2;
			this.RequestPacket = rp;
		}
		

		public SensorMode Mode
		{
			get
			{
				byte[] p = RequestPacket.Payload;
				if(p.Length >= 1)
				{
					return (SensorMode)int.Parse(((char)p[0]).ToString());
				}
				return SensorMode.auto_config_complete;
			}
		
			set
			{
				byte[] p = RequestPacket.Payload;
				if(p.Length >= 1)
				{
					// Only the first character of the decimal value is kept. Every defined mode
					// (0, 1, 2, 8, 9) is a single digit, so Pause is written as '8'.
					string tmp = ((int)value).ToString();
					p[0] = (byte)tmp[0];
				}
			}
		}
	}
}
