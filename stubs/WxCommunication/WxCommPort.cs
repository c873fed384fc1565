// Stand-in for the WxCommunication library's port class, WxCommPort, written from its callers
// (QUATEVODriver with its CommandExecution, SSXDriver, TerminalForm). By the settings' port type:
//   Serial  - System.IO.Ports.SerialPort, read synchronously (Mono on Linux never raises
//             DataReceived);
//   Modem   - the same serial port, set up and dialled with AT commands;
//   Network - a TCP socket to the address and port of the settings;
//   Virtual - no I/O: QUATEVODriver runs the virtual sensor in process, the port only holds the
//             settings.
// Port names: the forms accept only "COM<n>" (written "COM3", "COM3:" or "//./COM3"). COM<n> opens
// the device named by the environment variable WXCOMM_COM<n> when it is set (for example
// WXCOMM_COM1=/dev/pts/5, one end of a socat pseudo-terminal pair), else /dev/ttyS<n-1> (COM<n>
// itself on Windows). Any other name is opened as given. Mono 6.8 cannot open a pseudo-terminal
// with SerialPort on newer kernels (its DTR ioctl fails there), so a /dev/pts/<n> device that
// SerialPort refuses is read and written as a plain file descriptor (make it with "pty,raw,echo=0").
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Ports = System.IO.Ports;

namespace WxCommunication
{
	public class WxCommPort : IDisposable
	{
		public struct WxCommSettingsStruct
		{
			public CommType _portType;
			public string _portName;
			public SerialComm.Baud _portBaud;
			public uint _portByteSize;			// data bits; 0 = 8
			public SerialComm.Parity _portParity;
			public SerialComm.StopBits _portStopBits;
			public SerialComm.Handshake _portFlow;
			public TargetNetwork _targetNet;
			public NetworkComm.IPAddress _netAddress;
			public NetworkComm.PortNumber _portNum;
			public ModemComm.PhoneNumber _phoneNum;
			public ModemComm.Dial _dialMethod;
			public string _initString;			// modem AT commands, "AT" optional
			public uint _rxBufSize;
			public int _rxTimeout;				// ms for a whole Receive; 0 = the default
			public int _rxUserTimeout;			// ms the callers add to their waits ("AddedDelay")
			public byte _rxTerminator;			// ends a Receive; 0 = none
			public byte _rxEscapeChar;			// the byte after it is never a terminator; 0 = none
			public uint _txBufSize;
			public int _txTimeout;				// ms; 0 = the default
			public byte _txTerminator;
			public byte _txEscapeChar;

			public WxCommSettingsStruct(CommType type)
			{
				_portType = type;
				_portName = "";
				_initString = "";
				_netAddress = new NetworkComm.IPAddress();
				_portNum = new NetworkComm.PortNumber();
				_phoneNum = new ModemComm.PhoneNumber();
			}
		}

		private const int DefaultRxTimeout = 1000;
		private const int DefaultTxTimeout = 1000;
		private const int DefaultRxBufSize = 1024;
		private const int ConnectTimeout = 5000;
		private const int ModemReplyTimeout = 3000;

		// Final modem result codes, verbose and by number (V0).
		private static readonly string[] VerboseResults = { "OK", "CONNECT", "NO CARRIER", "ERROR", "NO DIALTONE", "BUSY", "NO ANSWER" };
		private static readonly string[] NumericResults = { "OK", "CONNECT", "", "NO CARRIER", "ERROR", "CONNECT", "NO DIALTONE", "BUSY", "NO ANSWER" };

		private WxCommSettingsStruct _settings;
		private PortState _portStatus;
		private WxError _lastError;
		private int _numBytesRecvd;
		private Ports.SerialPort _serial;
		private TcpClient _tcp;
		private int _tty = -1;				// descriptor of a pseudo-terminal, -1 = none
		// Bytes read from the device and not yet handed out by Receive.
		private readonly Queue<byte> _rxQueue = new Queue<byte>();
		private readonly StringBuilder _modemLine = new StringBuilder();
		private bool _dialOnNextPoll;
		private readonly object _lock = new object();

		public WxCommPort()
		{
			_settings = new WxCommSettingsStruct(CommType.NotDefined);
			_portStatus = PortState.UNINITIALIZED;
			_lastError = WxError.NO_ERROR;
		}

		/// <summary>
		/// The settings the next OpenPort uses. Setting them does not touch an open port.
		/// </summary>
		public WxCommSettingsStruct SettingsStruct
		{
			get { return _settings; }
			set { _settings = value; }
		}

		public CommType PortType
		{
			get { return _settings._portType; }
			set { _settings._portType = value; }
		}

		public TargetNetwork TargetNet
		{
			get { return _settings._targetNet; }
			set { _settings._targetNet = value; }
		}

		public string PortName
		{
			get { return _settings._portName; }
			set { _settings._portName = value; }
		}

		/// <summary>
		/// Setting it also switches an open serial port to the new rate.
		/// </summary>
		public SerialComm.Baud PortBaud
		{
			get { return _settings._portBaud; }
			set
			{
				lock (_lock)
				{
					_settings._portBaud = value;
					if (_serial != null)
					{
						try
						{
							_serial.BaudRate = BitRate(value);
						}
						catch (Exception e)
						{
							Fail(e);
						}
					}
				}
			}
		}

		public SerialComm.Handshake PortFlow
		{
			get { return _settings._portFlow; }
			set { _settings._portFlow = value; }
		}

		public SerialComm.Parity PortParity
		{
			get { return _settings._portParity; }
			set { _settings._portParity = value; }
		}

		public SerialComm.StopBits PortStopBits
		{
			get { return _settings._portStopBits; }
			set { _settings._portStopBits = value; }
		}

		public uint PortByteSize
		{
			get { return _settings._portByteSize; }
			set { _settings._portByteSize = value; }
		}

		public uint RxBufSize
		{
			get { return _settings._rxBufSize; }
			set { _settings._rxBufSize = value; }
		}

		public int RxTimeout
		{
			get { return _settings._rxTimeout; }
			set { _settings._rxTimeout = value; }
		}

		/// <summary>
		/// The delay callers add to their waits; a missing registry value (-1) counts as 0.
		/// </summary>
		public int RxUserDelay
		{
			get { return Math.Max(_settings._rxUserTimeout, 0); }
			set { _settings._rxUserTimeout = value; }
		}

		public byte RxTerminator
		{
			get { return _settings._rxTerminator; }
			set { _settings._rxTerminator = value; }
		}

		public byte RxEscapeChar
		{
			get { return _settings._rxEscapeChar; }
			set { _settings._rxEscapeChar = value; }
		}

		/// <summary>
		/// Stored only: Send transmits exactly the bytes it is given.
		/// </summary>
		public byte TxTerminator
		{
			get { return _settings._txTerminator; }
			set { _settings._txTerminator = value; }
		}

		public bool IsOpen
		{
			get { return _portStatus == PortState.OPEN; }
		}

		public PortState PortStatus
		{
			get { return _portStatus; }
		}

		/// <summary>
		/// The result of the last call; each call resets it.
		/// </summary>
		public WxError LastError
		{
			get { return _lastError; }
		}

		public int NumBytesRecvd
		{
			get { return _numBytesRecvd; }
		}

		/// <summary>
		/// Opens the device of the current settings, closing it first if it is open.
		/// </summary>
		/// <returns>1: opened, 0: failed (see LastError)</returns>
		public int OpenPort()
		{
			lock (_lock)
			{
				CloseDevice();
				_lastError = WxError.NO_ERROR;

				bool opened = false;
				switch (_settings._portType)
				{
					case CommType.Serial:
					case CommType.Modem:
						opened = OpenSerial();
						break;
					case CommType.Network:
						opened = OpenNetwork();
						break;
					default:
						// NotDefined and Virtual have no device to open.
						_lastError = WxError.FAILURE;
						break;
				}

				_portStatus = opened ? PortState.OPEN : PortState.CLOSED;
				return opened ? 1 : 0;
			}
		}

		/// <returns>1, also for a port that is not open</returns>
		public int ClosePort()
		{
			lock (_lock)
			{
				CloseDevice();
				if (_portStatus == PortState.OPEN)
				{
					_portStatus = PortState.CLOSED;
				}
				_lastError = WxError.NO_ERROR;
				return 1;
			}
		}

		public void Dispose()
		{
			ClosePort();
		}

		/// <summary>
		/// Drops every byte received and not yet read.
		/// </summary>
		public void FlushRxBuffer()
		{
			lock (_lock)
			{
				_rxQueue.Clear();
				try
				{
					if (_serial != null)
					{
						_serial.DiscardInBuffer();
					}
					else if (_tty >= 0)
					{
						while (TtyReady(0) && (int)read(_tty, new byte[256], (IntPtr)256) > 0)
						{
						}
					}
					else if (_tcp != null)
					{
						while (_tcp.Client.Available > 0)
						{
							_tcp.Client.Receive(new byte[_tcp.Client.Available]);
						}
					}
				}
				catch (Exception e)
				{
					Fail(e);
				}
			}
		}

		/// <summary>
		/// Transmits the first length bytes of buffer, adding nothing.
		/// </summary>
		/// <returns>the number of bytes sent, 0 on failure (see LastError)</returns>
		public int Send(byte[] buffer, int length)
		{
			lock (_lock)
			{
				_lastError = WxError.NO_ERROR;
				if (!DeviceOpen)
				{
					_lastError = ClosedError();
					return 0;
				}

				try
				{
					Write(buffer, length);
					return length;
				}
				catch (Exception e)
				{
					Fail(e);
					return 0;
				}
			}
		}

		/// <summary>
		/// Waits until count bytes have arrived, or RxTerminator has (it is kept in the buffer),
		/// or RxTimeout ms have passed for the whole call. A count below 0 takes whatever arrives
		/// within RxTimeout, up to RxBufSize bytes. buffer has count bytes; NumBytesRecvd and the
		/// return value give how many arrived. A short read sets LastError to the port's timeout
		/// code, unless a terminator ended it.
		/// </summary>
		public int Receive(out byte[] buffer, int count)
		{
			lock (_lock)
			{
				_lastError = WxError.NO_ERROR;
				_numBytesRecvd = 0;
				bool anyCount = (count < 0);
				if (anyCount)
				{
					count = (_settings._rxBufSize > 0) ? (int)_settings._rxBufSize : DefaultRxBufSize;
				}
				buffer = new byte[count];

				if (!DeviceOpen)
				{
					_lastError = ClosedError();
					return 0;
				}

				int timeout = (_settings._rxTimeout > 0) ? _settings._rxTimeout : DefaultRxTimeout;
				Stopwatch clock = Stopwatch.StartNew();
				bool escaped = false;
				bool terminated = false;
				int n = 0;

				while (n < count && !terminated)
				{
					if (_rxQueue.Count == 0)
					{
						// With a count below 0, the call returns once the line goes quiet.
						int wait = (anyCount && n > 0) ? 0 : timeout - (int)clock.ElapsedMilliseconds;
						if (!Fill(wait))
						{
							break;
						}
						continue;
					}

					byte b = _rxQueue.Dequeue();
					buffer[n++] = b;

					if (escaped)
					{
						escaped = false;
					}
					else if (b != 0 && b == _settings._rxEscapeChar)
					{
						escaped = true;
					}
					else if (b != 0 && b == _settings._rxTerminator)
					{
						terminated = true;
					}
				}

				_numBytesRecvd = n;
				if (n < count && !terminated && !(anyCount && n > 0) && _lastError == WxError.NO_ERROR)
				{
					_lastError = TimeoutError();
				}
				return n;
			}
		}

		/// <summary>
		/// Sets the modem up with the init string (speaker, tone or pulse, ...) and, for automatic
		/// dialling, dials the phone number. For manual dialling the user dials, and the first
		/// ModemConnectionComplete call takes the line.
		/// </summary>
		/// <returns>true once dialling has started</returns>
		public bool ConnectModem()
		{
			lock (_lock)
			{
				_lastError = WxError.NO_ERROR;
				if (_serial == null && _tty < 0)
				{
					_lastError = WxError.MODEMPORT_CLOSED;
					return false;
				}

				string init = (_settings._initString ?? "").Trim();
				if (!init.StartsWith("AT", StringComparison.OrdinalIgnoreCase))
				{
					init = "AT" + init;
				}

				_rxQueue.Clear();
				_modemLine.Length = 0;
				_dialOnNextPoll = false;
				if (!WriteModem(init))
				{
					return false;
				}

				string result = ReadModemResult(ModemReplyTimeout);
				if (result != "OK")
				{
					if (_lastError == WxError.NO_ERROR)
					{
						_lastError = (result == "") ? WxError.MODEM_NOT_FOUND : WxError.FAILURE;
					}
					return false;
				}

				if (_settings._dialMethod == ModemComm.Dial.Manual)
				{
					_dialOnNextPoll = true;
					return true;
				}

				string number = (_settings._phoneNum == null) ? "" : _settings._phoneNum.Number;
				return WriteModem("ATD" + (PulseDialing(init) ? "P" : "T") + number);
			}
		}

		/// <summary>
		/// Polled while the modem dials. LastError stays MODEMPORT_UNKNOWN while there is no
		/// result yet.
		/// </summary>
		/// <returns>true once the modem reports CONNECT</returns>
		public bool ModemConnectionComplete()
		{
			lock (_lock)
			{
				_lastError = WxError.NO_ERROR;
				if (_serial == null && _tty < 0)
				{
					_lastError = WxError.MODEMPORT_CLOSED;
					return false;
				}

				if (_dialOnNextPoll)
				{
					_dialOnNextPoll = false;
					if (!WriteModem("ATD"))
					{
						return false;
					}
				}

				string result = ReadModemResult(0);
				if (result == "CONNECT")
				{
					return true;
				}

				if (result == "NO CARRIER" || result == "BUSY" || result == "NO ANSWER")
				{
					_lastError = WxError.MODEMPORT_NO_CARRIER;
				}
				else if (result == "NO DIALTONE")
				{
					_lastError = WxError.MODEMPORT_NO_DIALTONE;
				}
				else if (result == "ERROR")
				{
					_lastError = WxError.FAILURE;
				}
				else if (_lastError == WxError.NO_ERROR)
				{
					_lastError = WxError.MODEMPORT_UNKNOWN;
				}
				return false;
			}
		}

		private bool OpenSerial()
		{
			string device = DeviceName(_settings._portName);
			Ports.SerialPort port = null;
			try
			{
				port = new Ports.SerialPort(device);
				port.BaudRate = BitRate(_settings._portBaud);
				port.DataBits = (_settings._portByteSize == 0) ? 8 : (int)_settings._portByteSize;
				// The enums differ in order from System.IO.Ports, so they are mapped by name.
				port.Parity = (Ports.Parity)Enum.Parse(typeof(Ports.Parity), _settings._portParity.ToString());
				port.StopBits = (Ports.StopBits)Enum.Parse(typeof(Ports.StopBits), _settings._portStopBits.ToString());
				port.Handshake = (Ports.Handshake)Enum.Parse(typeof(Ports.Handshake), _settings._portFlow.ToString());
				if (_settings._rxBufSize > 0)
				{
					port.ReadBufferSize = (int)_settings._rxBufSize;
				}
				port.WriteTimeout = (_settings._txTimeout > 0) ? _settings._txTimeout : DefaultTxTimeout;
				port.Open();
			}
			catch (Exception)
			{
				if (port != null)
				{
					port.Dispose();
				}
				if (device.StartsWith("/dev/pts/"))
				{
					_tty = open(device, O_RDWR | O_NOCTTY);
					if (_tty >= 0)
					{
						return true;
					}
				}
				_lastError = WxError.SERIALPORT_UNAVAILABLE;
				return false;
			}

			_serial = port;
			if (_settings._portType == CommType.Modem)
			{
				try
				{
					_serial.DtrEnable = true;
				}
				catch (Exception)
				{
					// A pseudo-terminal standing for the modem has no DTR line.
				}
			}
			return true;
		}

		private bool OpenNetwork()
		{
			string host = (_settings._netAddress == null) ? null : _settings._netAddress.AddressString;
			int port = (_settings._portNum == null) ? 0 : _settings._portNum.Port;
			if (string.IsNullOrWhiteSpace(host) || port < 1 || port > 65535)
			{
				_lastError = WxError.NETWORKPORT_ERROR;
				return false;
			}

			TcpClient client = new TcpClient();
			try
			{
				IAsyncResult connecting = client.BeginConnect(host.Trim(), port, null, null);
				if (!connecting.AsyncWaitHandle.WaitOne(ConnectTimeout))
				{
					throw new TimeoutException();
				}
				client.EndConnect(connecting);
				client.NoDelay = true;
				client.SendTimeout = (_settings._txTimeout > 0) ? _settings._txTimeout : DefaultTxTimeout;
			}
			catch (Exception)
			{
				client.Close();
				_lastError = WxError.NETWORKPORT_ERROR;
				return false;
			}

			_tcp = client;
			return true;
		}

		private void CloseDevice()
		{
			if (_serial != null)
			{
				try
				{
					_serial.Close();
				}
				catch (Exception)
				{
					// The device is gone already.
				}
				_serial = null;
			}
			if (_tcp != null)
			{
				_tcp.Close();
				_tcp = null;
			}
			if (_tty >= 0)
			{
				close(_tty);
				_tty = -1;
			}
			_rxQueue.Clear();
			_modemLine.Length = 0;
			_dialOnNextPoll = false;
		}

		/// <summary>
		/// Queues what the device has received within waitMs.
		/// </summary>
		/// <returns>false when nothing came, or on an error (LastError is set)</returns>
		private bool Fill(int waitMs)
		{
			byte[] chunk = new byte[4096];
			int got;
			try
			{
				if (_serial != null)
				{
					if (waitMs <= 0 && _serial.BytesToRead == 0)
					{
						return false;
					}
					_serial.ReadTimeout = Math.Max(waitMs, 1);
					got = _serial.Read(chunk, 0, chunk.Length);
				}
				else if (_tty >= 0)
				{
					if (!TtyReady(waitMs))
					{
						return false;
					}
					got = (int)read(_tty, chunk, (IntPtr)chunk.Length);
					if (got <= 0)
					{
						throw new IOException();
					}
				}
				else
				{
					if (!_tcp.Client.Poll(Math.Max(waitMs, 0) * 1000, SelectMode.SelectRead))
					{
						return false;
					}
					got = _tcp.Client.Receive(chunk);
					if (got == 0)
					{
						_lastError = WxError.CONNECTION_CLOSED;
						CloseDevice();
						_portStatus = PortState.CLOSED;
						return false;
					}
				}
			}
			catch (TimeoutException)
			{
				return false;
			}
			catch (Exception e)
			{
				Fail(e);
				return false;
			}

			for (int i = 0; i < got; i++)
			{
				_rxQueue.Enqueue(chunk[i]);
			}
			return got > 0;
		}

		/// <summary>
		/// Sets LastError for a failed device call. A broken network link is closed.
		/// </summary>
		private void Fail(Exception e)
		{
			SocketException socketError = e as SocketException;
			if (e is TimeoutException || (socketError != null && socketError.SocketErrorCode == SocketError.TimedOut))
			{
				_lastError = TimeoutError();
			}
			else if (_tcp != null)
			{
				_lastError = WxError.UNEXPECTED_CONNECTION_CLOSING;
				CloseDevice();
				_portStatus = PortState.CLOSED;
			}
			else
			{
				_lastError = ClosedError();
			}
		}

		private WxError ClosedError()
		{
			switch (_settings._portType)
			{
				case CommType.Network:
					return WxError.NETWORKPORT_CLOSED;
				case CommType.Modem:
					return WxError.MODEMPORT_CLOSED;
				default:
					return WxError.SERIALPORT_CLOSED;
			}
		}

		private WxError TimeoutError()
		{
			switch (_settings._portType)
			{
				case CommType.Network:
					return WxError.NETWORKPORT_TIMEOUT;
				case CommType.Modem:
					return WxError.MODEMPORT_TIMEOUT;
				default:
					return WxError.SERIALPORT_TIMEOUT;
			}
		}

		private bool DeviceOpen
		{
			get { return _serial != null || _tty >= 0 || _tcp != null; }
		}

		private void Write(byte[] buffer, int length)
		{
			if (_serial != null)
			{
				_serial.Write(buffer, 0, length);
			}
			else if (_tty >= 0)
			{
				if ((long)write(_tty, buffer, (IntPtr)length) < length)
				{
					throw new IOException();
				}
			}
			else
			{
				_tcp.Client.Send(buffer, 0, length, SocketFlags.None);
			}
		}

		private bool TtyReady(int waitMs)
		{
			PollFd poller = new PollFd();
			poller.Fd = _tty;
			poller.Events = POLLIN;
			return poll(ref poller, 1, Math.Max(waitMs, 0)) > 0;
		}

		private bool WriteModem(string command)
		{
			try
			{
				byte[] bytes = Encoding.ASCII.GetBytes(command + "\r");
				Write(bytes, bytes.Length);
				return true;
			}
			catch (Exception e)
			{
				Fail(e);
				return false;
			}
		}

		/// <summary>
		/// Reads modem lines until one is a final result code, or waitMs pass. Echoed commands
		/// are skipped; bytes after the result stay queued for Receive.
		/// </summary>
		/// <returns>the result ("OK", "CONNECT", ...), or "" if none came</returns>
		private string ReadModemResult(int waitMs)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (true)
			{
				if (_rxQueue.Count == 0 && !Fill(waitMs - (int)clock.ElapsedMilliseconds))
				{
					return "";
				}

				char c = (char)_rxQueue.Dequeue();
				if (c != '\r' && c != '\n')
				{
					_modemLine.Append(c);
					continue;
				}

				string line = _modemLine.ToString().Trim();
				_modemLine.Length = 0;

				string result = "";
				int code;
				if (int.TryParse(line, out code) && code >= 0)
				{
					// Codes above the table are CONNECT at a given speed.
					result = (code < NumericResults.Length) ? NumericResults[code] : "CONNECT";
				}
				foreach (string verbose in VerboseResults)
				{
					if (line.StartsWith(verbose))
					{
						result = verbose;
					}
				}
				if (result != "")
				{
					// The line feed after the result is not data.
					if (_rxQueue.Count > 0 && _rxQueue.Peek() == '\n')
					{
						_rxQueue.Dequeue();
					}
					return result;
				}
			}
		}

		/// <summary>
		/// The init string chooses tone ("T") or pulse ("P") dialling, as the Modem tab of the
		/// serial settings writes it (e.g. "AT E0 P L2"); the last choice counts, tone by default.
		/// </summary>
		private static bool PulseDialing(string init)
		{
			bool pulse = false;
			foreach (string word in init.ToUpper().Split(' '))
			{
				string command = word.StartsWith("AT") ? word.Substring(2) : word;
				if (command == "P" || command == "T")
				{
					pulse = (command == "P");
				}
			}
			return pulse;
		}

		/// <summary>
		/// bpsAuto and bpsNone name no rate; the port then runs at 9600.
		/// </summary>
		private static int BitRate(SerialComm.Baud baud)
		{
			if (baud == SerialComm.Baud.bpsAuto || baud == SerialComm.Baud.bpsNone)
			{
				return 9600;
			}
			return (int)baud;
		}

		/// <summary>
		/// Strips the "//./" or "\\.\" prefix and the ":" suffix the forms add, then maps COM<n>
		/// to a device of this machine (see the file header).
		/// </summary>
		private static string DeviceName(string portName)
		{
			string name = (portName ?? "").Trim();
			if (name.StartsWith("//./") || name.StartsWith("\\\\.\\"))
			{
				name = name.Substring(4);
			}
			name = name.TrimEnd(':');

			int number;
			if (name.StartsWith("COM", StringComparison.OrdinalIgnoreCase) && int.TryParse(name.Substring(3), out number) && number > 0)
			{
				string device = Environment.GetEnvironmentVariable("WXCOMM_COM" + number);
				if (!string.IsNullOrEmpty(device))
				{
					return device;
				}
				if (Path.DirectorySeparatorChar == '/')
				{
					return "/dev/ttyS" + (number - 1);
				}
			}
			return name;
		}

		private const int O_RDWR = 2;
		private const int O_NOCTTY = 0x100;
		private const short POLLIN = 1;

		[StructLayout(LayoutKind.Sequential)]
		private struct PollFd
		{
			public int Fd;
			public short Events;
			public short Revents;
		}

		[DllImport("libc")]
		private static extern int open(string path, int flags);
		[DllImport("libc")]
		private static extern int close(int fd);
		[DllImport("libc")]
		private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
		[DllImport("libc")]
		private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
		[DllImport("libc")]
		private static extern int poll(ref PollFd fds, uint count, int timeout);
	}
}
