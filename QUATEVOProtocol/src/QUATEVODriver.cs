using System;
using System.Threading;
using QUATEVOLanguage;
using LorvoRa;
using WxCommunication;


namespace QUATEVOProtocol
{
	/// <summary>
	/// A static-only gateway to the sensor link. Port open, port close, baud change and each
	/// request are serialised through one shared mutex.
	/// </summary>
	public class QUATEVODriver
	{
		private static QUATEVOSimulator			_simulator;
		private static Execution.CommandExecution	_execution;
		private static Z0Packet					_requestPacket, _responsePacket;
		private static int						_rxUserDelay;
		private static bool						_monitorFlag; // Indicates whether communication has occurred.
		private static bool						_statusFlag;  // Indicates error free communications occurring.
		private static CommErrors				_commErrors;  
		private static ErrorLog					_errorLog;		
		private static bool						_isOpen;
		private static bool						_cancelUpload;
		private static Mutex					_mutex;
		private static string					_multidropID;
		private static string					_serial;
		private static string					_location;
		private static string					_description;
		private static bool						_useMultidrop;
		private static bool						_suspendPing;
		private static bool						_backdoorEnabled;
		private static int						_autoUpgrade;
		private static bool						_metricUnits;

		public static Object[]					_channelCfg; // Access Triax channel config (only)
		public static CommInfoStruct			_commInfoStruct;
		public static SensorSetupInfo			_sensorSetupInfo;
		private static System.Drawing.Icon		_200Icon;
		public static string					_protocolVersion;
		public static string[]					_compatibleVersions;
		public static string					_firmwareVersion;
		public static string					_sensorEdition;
		public static string					_manufactureBuild;
		public static int[]						_chDiscoveryRanges; // Access Triax RadHw channel discovery ranges (only)

		private QUATEVODriver()
		{
		}

		/// <summary>
		/// The icon is loaded from an embedded resource here. If that resource name does not match,
		/// the type initializer fails and all of QUATEVODriver becomes unusable.
		/// </summary>
		static QUATEVODriver()
		{
			_channelCfg = new Object[8];
			_protocolVersion = "SSMAv3.2";
			// Protocol versions this driver accepts, listed oldest first.
			_compatibleVersions = new string[4] {"SSMAv2.0", "SSMAv3.0", "SSMAv3.1", "SSMAv3.2"};
			_sensorEdition = "Standard";
			_manufactureBuild = "";
			_chDiscoveryRanges = new int[3]; // Access Triax RadHw channel selection (only)
			_simulator = new QUATEVOSimulator("default");
			_execution = new Execution.CommandExecution();
			_requestPacket = new Z0Packet(PacketMode.request);
			_responsePacket = new Z0Packet(PacketMode.response);
			_monitorFlag = false;
			_statusFlag = false;
			_commErrors = new CommErrors();
			_commErrors.LastError = 0;
			// ErrorLog is built with 125 as its only argument.
			_errorLog = new ErrorLog(125);
			_isOpen = false;
			_cancelUpload = false;
			_mutex = new Mutex();
			_commInfoStruct = new CommInfoStruct();
			System.IO.Stream strm = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("QUATEVOProtocol.quatevo.ico");
			_200Icon = new System.Drawing.Icon(strm, 16, 16);
		}

		/// <summary>
		/// Returns a 16 x 16 Ico for SmartSensor tools.
		/// </summary>
		public static System.Drawing.Icon SSM200Icon
		{
			get
			{
				return (_200Icon);
			}
		}

		/// <summary>
		/// Indicates whether it is ok to ping the device.
		/// </summary>
		public static bool SuspendPing
		{
			get
			{
				return (_suspendPing);
			}
			set
			{
				_suspendPing = value;
			}
		}

		/// <summary>
		/// Indicates whether toolbox could use sensor backdoor command
		/// </summary>
		public static bool BackdoorEnabled
		{
			get
			{
				return (_backdoorEnabled);
			}
			set
			{
				_backdoorEnabled = value;
			}
		}
        
		/// <summary>
		/// 1 if able to communicate to device. Otherwise, 0.
		/// </summary>
		public static int AutoUpgrade
		{
			get
			{
				return (_autoUpgrade);
			}
			set
			{
				_autoUpgrade = value;
			}
		}

		/// <summary>
		/// 1 the driver and all window stuff will be in metric units.  
		/// Otherwise, driver (and windows will appear in English units)
		/// </summary>
		public static bool MetricUnits
		{
			get
			{
				return (_metricUnits);
			}
			set
			{
				_metricUnits = value;
			}
		}

		/// <summary>
		/// Indicates whether the driver is being used for a multidropped situation.
		/// </summary>
		public static bool UseMultidrop
		{
			get
			{
				return (_useMultidrop);
			}
			set
			{
				_useMultidrop = value;
			}
		}
		
		/// <summary>
		/// Change the current _multidropID
		/// </summary>
		public static string MultidropID
		{
			get
			{
				return (_multidropID);
			}
			set
			{
				// IDs are forced to exactly four characters. Longer values keep their first four,
				// so "123456" becomes "1234". Shorter ones are left-padded with '0', so "12"
				// becomes "0012", and an empty string becomes "0000".
				int len = value.Length;
				if (len == 4)
				{
					_multidropID = value;
				}
				else if (len > 4)
				{
					_multidropID = (string)value;
					_multidropID = _multidropID.Remove(4, len - 4);
				}
				else if (len < 4)
				{
					switch (len)
					{
						case 0:
							_multidropID = "0000";
							break;
						case 1:
							_multidropID = "000";
							_multidropID += (string)value;
							break;
						case 2:
							_multidropID = "00";
							_multidropID += (string)value;
							break;
						case 3:
							_multidropID = "0";
							_multidropID += (string)value;
							break;
					}
				}
                // The new ID goes straight to the executor so the next command is addressed to it.
                _execution._newSensorID = _multidropID;
			}
		}

		/// <summary>
		/// Change the target network
		/// </summary>
		public static WxCommunication.TargetNetwork TargetNet
		{
			get
			{
				return (_execution._wxComm.TargetNet);
			}
			set
			{
				_execution._wxComm.TargetNet = value;
			}
		}

		/// <summary>
		/// Get/Set the current _serial number.
		/// </summary>
		public static string Serial
		{
			get
			{
				return (_serial);
			}
			set
			{
				_serial = value;
			}
		}

		/// <summary>
		/// Get/Set the current _location.
		/// </summary>
		public static string Location
		{
			get
			{
				return (_location);
			}
			set
			{
				_location = value;
			}
		}

		/// <summary>
		/// Get/Set the current _description.
		/// </summary>
		public static string Description
		{
			get
			{
				return (_description);
			}
			set
			{
				_description = value;
			}
		}


		/// <summary>
		/// Gets and sets the _port, _baudRate, _dataBits, _parity,
		/// _stopBits, and _flowControl based on the user's input via
		/// WxCommSettingsInfo.
		/// </summary>
		public static WxCommPort.WxCommSettingsStruct SettingsStruct
		{
			get
			{
				return(_execution._wxComm.SettingsStruct);
			}
			set
			{
				if (value._portType == CommType.Virtual)
				{
					_execution._wxComm.SettingsStruct = value;
				}
				else
				{
					_execution._wxComm.SettingsStruct = value;
				}
			}
		}

		/// <summary>
		/// Set the c_rxTerminator as terminating character
		/// </summary>
		public static byte ChangeRxTerminator
		{
			set
			{
				// The terminator is applied only while the port is open. A value set while closed
				// is dropped.
				if (_execution._wxComm.IsOpen)
				{
					_execution._wxComm.RxTerminator = value;
				}
			}
		}

		/// <summary>
		/// Set by IOMethods to indicate communication with 200
		/// occurred. It is up to client to clear flag after reading 
		/// _monitorFlag.
		/// </summary>
		public static bool MonitorFlag
		{
			get
			{
				return _monitorFlag;
			}
			set
			{
				_monitorFlag = value;
			}
		}
			
		/// <summary>
		/// Get information about current error state.
		/// </summary>
		public static bool StatusFlag
		{
			get
			{
				return _statusFlag;
			}
			set
			{
				_statusFlag = value;
			}
		}

		public static ErrorLog DriverErrorLog
		{
			get
			{
				return (_errorLog);
			}
		}

		public static int LastError
		{
			get
			{
				return (_commErrors.LastError);
			}
			set
			{
				_commErrors.LastError = value;
			}
		}

		public static CommErrors Errors
		{
			get
			{
				return (_commErrors);
			}
		}
			
		/// <summary>
		/// Returns the extra delay between communication attempts.  
		/// User specified.
		/// </summary>
		public static int RxUserDelay
		{
			get
			{
				// The getter re-reads the value from the port each time, so a change made on
				// _wxComm directly shows up here.
				_rxUserDelay = _execution._wxComm.RxUserDelay;
				return _rxUserDelay;
			}
			set
			{
				_rxUserDelay = value;
				_execution._wxComm.RxUserDelay = _rxUserDelay;
			}
		}

		/// <summary>
		/// Set/Get whether the port is open.  Don't allow the client to
		/// set this variable, as it should be set within this driver
		/// only.
		/// </summary>
		public static bool IsOpen
		{
			get
			{
				return (_isOpen);
			}
		}

		/// <summary>
		/// Set/Get whether an upload is to be cancelled.
		/// </summary>
		public static bool CancelUpload
		{
			get
			{
				return (_cancelUpload);
			}
			set
			{
				_cancelUpload = value;
			}
		}

		/// <summary>
		/// Open the port with the settings provided.
		/// </summary>
		/// <returns>int 1: port successfully opened, 0: failure</returns>
		public static int OpenPort(WxCommPort.WxCommSettingsStruct settings)
		{
			int		res;

			// OpenPort, ClosePort, SendRequest and AdjustSerialBaudrate all hold this mutex, so a
			// request never runs while the port is reopening.
			_mutex.WaitOne();

			// The settings are stored on the port object first, because OpenPort below opens the
			// port using them.
			SettingsStruct = settings;
			SettingsStruct._netAddress.AddressString = SettingsStruct._netAddress.AddressString.Trim();

			res = 0;
			if (settings._portType == CommType.Virtual)
			{
				// When the simulator is already running, res stays 0, so the call reports failure
				// and _isOpen is cleared.
				if (!_simulator.IsRunning)
				{
					res = _simulator.Start(settings._portName);
					_commErrors.LastError = _simulator._lastError;
				}
			}
			else
			{
				if (_execution._wxComm.OpenPort() == 1)
				{
					res = 1;
				}

				_commErrors.LastError = (int)_execution._wxComm.LastError;
			}
			_isOpen = false;
			if (res == 1) 
			{
				_isOpen = true;
			}
			else
			{
				Errors.LastError = LastError;
				// Open failures are logged with "--" because no command header exists yet.
				_errorLog.AddEntry(_commErrors.LastError, "--", _commErrors.LastErrorString, null);
			}
			
			_mutex.ReleaseMutex();
			return(res);
		}

		/// <summary>
		/// Closes the current serial port.
		/// </summary>
		/// <returns>int 1: successfully, 0: failed</returns>
		public static int ClosePort()
		{
			int		res;

			_mutex.WaitOne();

			res = 0;
			// The branch follows the port type currently in use, not the settings passed to the
			// last OpenPort.
			if (_execution._wxComm.PortType == CommType.Virtual)
			{
				if (_simulator.IsRunning)
				{
					res = _simulator.Stop();
				}
			}
			else
			{
				res = _execution._wxComm.ClosePort();
			}

			// _isOpen is cleared whatever the close returned.
			_isOpen = false;
			_mutex.ReleaseMutex();

			return(res);
		}

		/// <summary>
		/// Sends and processes a request via serial port.
		/// </summary>
		/// <param name="request">Valid Smart200 request</param>
		/// <param name="code">Return code: 0=no error</param>
		/// <returns>Z0Packet: reference to rply.</returns>
		public static Z0Packet SendRequest(Z0Packet request, ref int code)
		{
			_mutex.WaitOne();
			// The error is reset on each request so an earlier failure does not carry over into
			// this result.
			_commErrors.LastError = (int)WxError.NO_ERROR;
			Z0Packet rply = new Z0Packet(PacketMode.response);
			byte[] rgwch_rply = new byte[256];
			WxError wx_err = WxError.NO_ERROR;

			if (_execution._wxComm.PortType == CommType.Virtual)
			{
				wx_err = _simulator.ProcessRequest(request, ref rgwch_rply);
			}
			else
			{
				wx_err = _execution.SSCmd(request.Header, request.Payload, ref rgwch_rply, request.Retries, false, request.AddedDelay, request.DetectLatency, null, request.Access);
			}
			
			string str = "";
			for (int n = 0; n < rgwch_rply.Length; n++)
			{
				str += ((char)rgwch_rply[n]).ToString();
			}

			// A closed connection yields a null reply even when bytes came back. Callers must
			// check for null before reading the payload.
			if (rgwch_rply.Length == 0 ||
				wx_err == WxError.CONNECTION_CLOSED || 
				wx_err == WxError.UNEXPECTED_CONNECTION_CLOSING)
			{
				rply = null;
			}
			else
			{
				if (rgwch_rply.Length > 0)
				{
					rply.Payload = new byte[rgwch_rply.Length];
					rgwch_rply.CopyTo(rply.Payload, 0);
				}
				rply.Header = request.Header;
			}

			// Every request is counted, failed or not, so _failRate is the fraction of all
			// requests sent. For example, 3 failures out of 12 requests gives 0.25.
			_commInfoStruct._totalCnt++;
			_monitorFlag = true;

			code = (int)(_commErrors.LastError = (int)wx_err);

			if (_commErrors.LastError != (int)WxError.NO_ERROR)
			{
				// The error log records the failing command by the first two header characters.
				string aa = new string(request.Header[0], 1);
				string bb = new string(request.Header[1], 1);
				DriverErrorLog.AddEntry(_commErrors.LastError, aa + bb, _commErrors.LastErrorString, null);
				_commErrors.ErrorCount++;
				_statusFlag = false;
			}
			else
			{
				_statusFlag = true;
			}

			_commInfoStruct._failCnt = _commErrors.ErrorCount;
			_commInfoStruct._failRate = (float)_commInfoStruct._failCnt / (float)_commInfoStruct._totalCnt;

			_mutex.ReleaseMutex();

			return (rply);
		}

		/// <summary>
		/// Adjust SerialPort baudrate.  
		/// </summary>
		/// <param name="newRate"></param>
		public static void AdjustSerialBaudrate(SerialComm.Baud newRate)
		{
			_mutex.WaitOne();
			_execution._wxComm.PortBaud = newRate;
			_mutex.ReleaseMutex();
		}

		/// <summary>
		/// Connect a dial modem
		/// </summary>
		/// <returns></returns>
		public static bool ConnectModem()
		{
			// This call does not take the mutex, unlike the port methods above.
			return (_execution._wxComm.ConnectModem());
		}

		/// <summary>
		/// Check if the modem is connected
		/// </summary>
		/// <returns></returns>
		public static bool ModemConnectionComplete()
		{
			bool b = _execution._wxComm.ModemConnectionComplete();
			Errors.LastError = (int)_execution._wxComm.LastError;
			return (b);
		}
	}
}
