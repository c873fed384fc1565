// Stand-in for the WxCommunication library's enums (port type, target network, error codes and
// port state), written from their callers in BrabeRex, QUATEVOJobs and QUATEVOProtocol.
namespace WxCommunication
{
	/// <summary>
	/// The kind of link a WxCommPort drives. Virtual is the built-in virtual sensor, which
	/// QUATEVODriver calls in process, so the port only holds its settings.
	/// </summary>
	public enum CommType
	{
		NotDefined = 0,
		Serial,
		Network,
		Modem,
		Virtual
	}

	/// <summary>
	/// Which sensor network a request is meant for. The port only stores the value.
	/// </summary>
	public enum TargetNetwork
	{
		ChannelA = 0,
		Multidrop,
		ExternalSerialNetwork,
		InternalSerialNetwork,
		Private,
		Primary
	}

	/// <summary>
	/// The error codes the callers and this library use. The data-link codes equal the WXERR_
	/// constants of QUATEVOProtocol's CommErrors, so that ErrorToString finds their text; the
	/// names after them reuse a code with the matching text.
	/// </summary>
	public enum WxError
	{
		NO_ERROR = 0,
		SERIALPORT_CLOSED = 1000,
		SERIALPORT_TIMEOUT = 1002,
		NO_RESPONSE = 1004,
		PARTIAL_PAYLOAD = 1008,
		FAILURE = 1015,
		NETWORKPORT_CLOSED = 1018,
		NETWORKPORT_TIMEOUT = 1019,
		MODEMPORT_CLOSED = 1020,
		MODEMPORT_TIMEOUT = 1021,
		MODEM_NOT_FOUND = 1022,
		MODEMPORT_NO_CARRIER = 1023,
		MODEMPORT_NO_DIALTONE = 1024,
		MODEMPORT_UNKNOWN = 1025,
		NETWORKPORT_ERROR = 1027,
		SERIALPORT_UNAVAILABLE = 1028,

		CONNECTION_CLOSED = NETWORKPORT_CLOSED,
		UNEXPECTED_CONNECTION_CLOSING = NETWORKPORT_ERROR,
		UNAVAILABLE = NO_RESPONSE,
		BAD_PACKET = 1009,			// payload error
		INVALID_SENSOR_STATE = FAILURE,
		FILE_VERSION_NOT_SUPPORTED = 1104
	}

	/// <summary>
	/// State of a WxCommPort: UNINITIALIZED until the first OpenPort, then OPEN or CLOSED.
	/// </summary>
	public enum PortState
	{
		UNINITIALIZED = 0,
		OPEN,
		CLOSED
	}
}
