// Stand-in for the WxCommunication library's setting types (SerialComm, ModemComm, NetworkComm),
// written from their callers in BrabeRex, QUATEVOJobs and QUATEVOProtocol.
namespace WxCommunication
{
	public static class SerialComm
	{
		/// <summary>
		/// Each value is the bit rate and has one name: screens show the name without its "bps"
		/// prefix. bpsAuto means "try every rate", bpsNone "rate unknown".
		/// </summary>
		public enum Baud
		{
			bpsAuto = 0,
			bps9600 = 9600,
			bps19200 = 19200,
			bps38400 = 38400,
			bps57600 = 57600,
			bps115200 = 115200,
			bps230400 = 230400,
			bps460800 = 460800,
			bps921600 = 921600,
			bpsNone = 999999
		}

		/// <summary>
		/// In the order of SerialSettingsForm's parity list, which casts the list index.
		/// </summary>
		public enum Parity
		{
			None = 0,
			Even,
			Odd,
			Mark,
			Space
		}

		/// <summary>
		/// In the order of SerialSettingsForm's stop-bits list ("1", "1.5", "2").
		/// </summary>
		public enum StopBits
		{
			One = 0,
			OnePointFive,
			Two
		}

		/// <summary>
		/// The flow controls the settings screens offer; the port maps them by name.
		/// </summary>
		public enum Handshake
		{
			None = 0,
			RequestToSend
		}

		public enum ByteSize
		{
			SIZE8 = 8
		}
	}

	public static class ModemComm
	{
		/// <summary>
		/// Automatic: the port dials the phone number. Manual: the user dials, then the modem is
		/// told to go on line.
		/// </summary>
		public enum Dial
		{
			Automatic = 0,
			Manual
		}

		public class PhoneNumber
		{
			public string Number { get; set; } = "";
		}
	}

	public static class NetworkComm
	{
		public class IPAddress
		{
			public string AddressString { get; set; } = "";
		}

		public class PortNumber
		{
			public int Port { get; set; }
		}
	}
}
