/*
 * Holds one push-output entry, read from or written to config payloads: a message type character,
 * an index character, an output port, and enabled and ready flags.
 */
namespace QUATEVOProtocol
{
	public class PushSettings
	{
		/// <summary>
		/// Each port's value is the character code of its letter, so a payload byte casts straight
		/// to this enum; for example 'S' gives port2. PortA and PortB are aliases of port1 and
		/// port2.
		/// </summary>
		public enum PushPort
		{
			port1 = (int)'F',
			ExpA = (int) 'A',
			port2 = (int) 'S',
			ExpB = (int) 'B',
			PortA = port1,	// "Port 1" in the settings screen
			PortB = port2	// "Port 2"
		}

		private char _msgType ;
		private char _msgIndex ;
		private PushPort _outputPort ;
		private bool _enabled ;
		private bool _ready ;
		public PushSettings()
		{
			_msgType = ' ';
			_msgIndex = ' ';
			_outputPort = PushPort.port1;
			_enabled = false ;
			_ready = false ;
		}
		public PushSettings(char type, char index, PushPort outputPort, bool enabled, bool ready)
		{
			_msgType = type ;
			_msgIndex = index;
			_outputPort = outputPort;
			_enabled = enabled;
			_ready = ready ;
		}
		public char MessageType
		{
			get{return _msgType;}
			set{_msgType = value;}
		}
		public char MessageIndex
		{
			get{return _msgIndex;}
			set{_msgIndex = value;}
		}
		public PushPort OutputPort
		{
			get{return _outputPort;}
			set{_outputPort = value;}
		}
		public bool Enabled
		{
			get{return _enabled;}
			set{_enabled = value;}
		}
		public bool Ready
		{
			get{return _ready;}
			set{_ready = value;}
		}
	}
}
