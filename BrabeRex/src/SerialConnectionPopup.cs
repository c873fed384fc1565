using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;

using LorvoRa;
using QUATEVOProtocol;
using QUATEVOLanguage;
using WxCommunication;

namespace BrabeRex
{
	public class SerialConnectionPopup : LorvoRa.BaseDlgBox
	{
		// ================================
		// Instance attributes methods
		private bool _stopAnimation;
		private bool _cancelConnection;
		private Thread _animationThread;
		private Thread _connectionThread;
		private Mutex _animationMutex;	
		
		private Button _cancelButton;
		private int _animationPosition;
		private int _ellipsisPosition;
		
		private Icon _pos1Icon;		// Icon for position 1 in the animation
		private Icon _pos2Icon;
		private Icon _pos3Icon;
		private Icon _pos4Icon;
		private Icon _pos5Icon;
		private Icon _pos6Icon;
		private Icon _pos7Icon;
		private Icon _pos8Icon;
		private Icon _pos9Icon;
		private Icon _pos10Icon;
		private Icon _pos11Icon;
		private Icon _pos12Icon;
		private Icon _pos13Icon;
		private Icon _pos14Icon;
		private Icon _failureIcon;		// Icon for when the connection test fails

		private bool _showCancelBtn;
		WxCommPort.WxCommSettingsStruct _settings;

		private string _statusStr, _prevStatusStr, _connectingStr;
		private string _portStr, _prevPortStr;
		private string _baudStr, _prevBaudStr;
		
		private string[] _comPortsArr;
		WxCommunication.SerialComm.Baud[] _baudRatesArr;

		private LorvoRa.BaseDlgBox _parentPopup;

		public ConnectionEventDelegate _connectionEventDelegate;
		public UpdateDelegate _updateDelegate;

		private int _pushStopped;

		public delegate void ConnectionEventDelegate(string result);
		public delegate void ConnectionPopupEvent(string result);
		public delegate void UpdateDelegate(int x, int y, int w, int h, bool updateInfo);

		public event ConnectionPopupEvent NotifyConnectionPopupEvent;

		/// <summary>
		/// A fresh settings struct is built, and only the listed fields are copied from the caller.
		/// The terminators and escape character are always set to these fixed values, whatever the
		/// caller passed.
		/// </summary>
		public SerialConnectionPopup(WxCommunication.WxCommPort.WxCommSettingsStruct settings, string[] ports):base()
		{
						// Set to default values
			this.Width = 123;
			this.Height = 136;
			base.PaintBackgroundFirst = false;
			
			_settings = new WxCommPort.WxCommSettingsStruct(CommType.Serial);
			_settings._portBaud = settings._portBaud;
			_settings._portByteSize = settings._portByteSize;
			_settings._portFlow = settings._portFlow;
			_settings._portName = settings._portName;
			_settings._portNum = settings._portNum;
			_settings._portParity = settings._portParity;
			_settings._portStopBits = settings._portStopBits;
			_settings._targetNet = settings._targetNet;
			_settings._rxBufSize = settings._rxBufSize;
			_settings._rxTimeout = settings._rxTimeout;
			_settings._rxUserTimeout = settings._rxUserTimeout;
			_settings._rxTerminator = 13;
			_settings._rxEscapeChar = 126;
			_settings._txTerminator = 13;
						
			// A null or empty list leaves the lazy default in place, which is COM1 or the
			// configured port name.
			if(ports!=null)
				this.AvailableCOMPorts = ports;
			
			// The bitmap size matches the Width and Height set above.
			_bitmap = new Bitmap(123, 136);
			_statusStr = QUATEVOStrings.STR("Connecting");
			_connectingStr = QUATEVOStrings.STR("Connecting");
			_portStr = QUATEVOStrings.STR("Port") + ": " + _settings._portName;
			if(_settings._portName == QUATEVOStrings.STR("AutoDetect"))
				_portStr = QUATEVOStrings.STR("AutoPort");

			// A baud value of 0 means auto-detect. Otherwise, the first three characters of the
			// enum member name are dropped before the name is shown.
			if(_settings._portBaud == (WxCommunication.SerialComm.Baud)0)
				_baudStr = QUATEVOStrings.STR("Baud: auto-detect");
			else
				_baudStr = QUATEVOStrings.STR("Baud") + ": " + _settings._portBaud.ToString().Remove(0, 3) + " " + QUATEVOStrings.STR("bps");
			
			// The previous-value strings start empty, so the first UpdateInfo call redraws the
			// port and baud lines.
			_prevStatusStr = _prevPortStr = _prevBaudStr = "";
			_showCancelBtn = true;

			// Load animation icons
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			Stream strm = executingAssembly.GetManifestResourceStream("BrabeRex.graphics.serialAnim.serialAnim1.ico");
			_pos1Icon = new Icon(strm, 42, 38);
			strm = executingAssembly.GetManifestResourceStream("BrabeRex.graphics.serialAnim.serialAnim2.ico");
			_pos2Icon = new Icon(strm, 42, 38);
			strm = executingAssembly.GetManifestResourceStream("BrabeRex.graphics.serialAnim.serialAnim3.ico");
			_pos3Icon = new Icon(strm, 42, 38);
			strm = executingAssembly.GetManifestResourceStream("BrabeRex.graphics.serialAnim.serialAnim4.ico");
			_pos4Icon = new Icon(strm, 42, 38);
			strm = executingAssembly.GetManifestResourceStream("BrabeRex.graphics.serialAnim.serialAnim5.ico");
			_pos5Icon = new Icon(strm, 42, 38);
			strm = executingAssembly.GetManifestResourceStream("BrabeRex.graphics.serialAnim.serialAnim6.ico");
			_pos6Icon = new Icon(strm, 42, 38);
			strm = executingAssembly.GetManifestResourceStream("BrabeRex.graphics.serialAnim.serialAnim7.ico");
			_pos7Icon = new Icon(strm, 42, 38);
			strm = executingAssembly.GetManifestResourceStream("BrabeRex.graphics.serialAnim.serialAnim8.ico");
			_pos8Icon = new Icon(strm, 42, 38);
			strm = executingAssembly.GetManifestResourceStream("BrabeRex.graphics.serialAnim.serialAnim9.ico");
			_pos9Icon = new Icon(strm, 42, 38);
			strm = executingAssembly.GetManifestResourceStream("BrabeRex.graphics.serialAnim.serialAnim10.ico");
			_pos10Icon = new Icon(strm, 42, 38);
			strm = executingAssembly.GetManifestResourceStream("BrabeRex.graphics.serialAnim.serialAnim11.ico");
			_pos11Icon = new Icon(strm, 42, 38);
			strm = executingAssembly.GetManifestResourceStream("BrabeRex.graphics.serialAnim.serialAnim12.ico");
			_pos12Icon = new Icon(strm, 42, 38);
			strm = executingAssembly.GetManifestResourceStream("BrabeRex.graphics.serialAnim.serialAnim13.ico");
			_pos13Icon = new Icon(strm, 42, 38);
			strm = executingAssembly.GetManifestResourceStream("BrabeRex.graphics.serialAnim.serialAnim14.ico");
			_pos14Icon = new Icon(strm, 42, 38);
			strm = executingAssembly.GetManifestResourceStream("BrabeRex.graphics.failed.ico");
			_failureIcon = new Icon(strm, 54, 54);

			// Add the cancel button to the form 
			_cancelButton = new Button();
			_cancelButton.Bounds = BaseGlobals.MultiAdjust(new Rectangle(66,111,50,18), true, true);
			_cancelButton.Font = BaseGlobals.MultiAdjust(new Font("Tahoma",8.0f,FontStyle.Bold), true, true);
			_cancelButton.Text = QUATEVOStrings.STR("Cancel");
			_cancelButton.BackColor = Color.FromArgb(192,192,192);
			_cancelButton.Click += new EventHandler(this.CancelButtonClick);

			// Create a delegate for this
			_parentPopup = this;
			this._connectionEventDelegate = new ConnectionEventDelegate(this.ConnectionEventHandler);
			this._updateDelegate = new UpdateDelegate(this.UpdateHandler);
			
			// Put up the initial animation
			_animationPosition = 1;
			_ellipsisPosition = 0;
			_stopAnimation = false;

			_animationMutex = new Mutex();
			_animationThread = new Thread(new ThreadStart(this.AnimationThread));
			_animationThread.Start();

			// Start up the thread that will try to connect to the SmartSensor
			// The object for performing the connection
			_cancelConnection = false;
			// Both threads start before the cancel button is added and before the constructor
			// returns.
			_connectionThread = new Thread(new ThreadStart(this.ConnectionThread));
			_connectionThread.Start();

			base.Controls.Add(_cancelButton);
			base.UseCloseBtn = false;
					}

		// ================================
		// Instance properties methods

		public WxCommunication.SerialComm.Baud[] AvailableBaudRates
		{
			get
			{
				// Construct the appropriate comm port search list
				if(_baudRatesArr==null)
				{
					// Only this exact value selects the default list. The value 0 also gives the
					// full list of five, and any other value is tried alone.
					if(_settings._portBaud != (WxCommunication.SerialComm.Baud)999999)
					{
									// User specified port and baud rate
						if(_settings._portBaud == (WxCommunication.SerialComm.Baud)0)
						{
							_baudRatesArr = new WxCommunication.SerialComm.Baud[] {(WxCommunication.SerialComm.Baud)9600, 
										(WxCommunication.SerialComm.Baud)19200, (WxCommunication.SerialComm.Baud)38400, (WxCommunication.SerialComm.Baud)57600, (WxCommunication.SerialComm.Baud)115200};
						}
						else
						{
							_baudRatesArr = new WxCommunication.SerialComm.Baud[1];
							_baudRatesArr[0] = _settings._portBaud;
						}
											}
					else
					{
						// Use default baud rates
						_baudRatesArr = new WxCommunication.SerialComm.Baud[] {(WxCommunication.SerialComm.Baud)9600, 
										(WxCommunication.SerialComm.Baud)19200, (WxCommunication.SerialComm.Baud)38400, (WxCommunication.SerialComm.Baud)57600, (WxCommunication.SerialComm.Baud)115200};
					}
				}
				
				return _baudRatesArr;
			}

			set
			{
				// Null or empty input is ignored and the current list is kept. Other input is
				// copied element by element, so later changes to the caller's array have no effect
				// here.
				if(value!=null && value.Length>0)
				{
					_baudRatesArr = new WxCommunication.SerialComm.Baud[value.Length];
					
					for(int i=0;i<_baudRatesArr.Length;i++)
					{
						_baudRatesArr[i] = value[i];
					}
				}
			}
		}

		public string[] AvailableCOMPorts
		{
			get
			{
				// Construct the appropriate comm port search list
				if(_comPortsArr==null)
				{
					_comPortsArr = new string[] {"COM1"};

					// An empty or auto-detect port name falls back to COM1.
					if(_settings._portName!="" && _settings._portName!=QUATEVOStrings.STR("AutoDetect"))
						_comPortsArr[0] = _settings._portName;
				}
				
				return _comPortsArr;
			}

			set
			{
				if(value!=null && value.Length>0)
				{
					// The setter copies its input, and it ignores null or empty input.
					_comPortsArr = new string[value.Length];
					for(int i=0;i<_comPortsArr.Length;i++)
					{
						_comPortsArr[i] = value[i];
					}
				}
			}
		}

		public string BaudString
		{
			get{return _baudStr;}
		}

		public string PortString
		{
			get{return _portStr;}
		}

		public string StatusString
		{
			get{return _statusStr;}
		}

		// ================================
		// Instance methods

		private void AnimationThread()
		{
			// The animation thread holds this mutex for its whole life. The mutex is released only
			// after the loop ends through _stopAnimation or the break.
			_animationMutex.WaitOne();

			while(!_stopAnimation)
			{
				// The sleep interval determines the animation time
				Thread.Sleep(100);

				// Update the animation position
				int position = _animationPosition;
				bool updatePoint4 = true;
				object[] updateValues = new object[5] {34, 57, 54, 54, false};
				// Frames 1, 7, 8 and 13 also run UpdateInfo, so the status text, the ellipsis, the
				// port and the baud lines only refresh on those frames. The other frames just
				// repaint the icon rectangle.
				if((position == 1) || (position == 7) || (position == 8) || (position == 13))
				{
					updateValues[4] = true;			// Updating the font requires clearing a larger area
					// Invoke runs the delegate on the UI thread and blocks this thread until it
					// returns. Painting therefore never overlaps with the next position change.
					_parentPopup.Invoke(((SerialConnectionPopup)_parentPopup)._updateDelegate, updateValues);
					updatePoint4 = false;			// Avoid updating unnecessarily
				}
				position++;
				
				// While connecting, the position cycles 1..7. Once connected, it jumps to 8 and
				// runs up to 14. OnPaint maps positions 1..7 to icons 8..14 and positions 8..13 to
				// icons 1..6, so the connected sequence plays icons 1..6 and then the final icon.
				if(_statusStr == QUATEVOStrings.STR("You are connected!"))
				{
					if(position <= 7)
					{
						// This skips the waiting time for cancelling the device push
						position = 8;
					}
					else if(position > 14)
					{
						// Hold the cursor at position 14
						updateValues[4] = true;			// Updating the font requires clearing a larger area
						_parentPopup.Invoke(((SerialConnectionPopup)_parentPopup)._updateDelegate, updateValues);
						updatePoint4 = false;			// Avoid updating unnecessarily
						// On break, position is 15 but it is never stored, so _animationPosition
						// stays at 14. OnPaint relies on that value to draw the final "connected"
						// layout.
						break;
					}
				}
				else
				{
					// When not connected, 7 wraps back to 1, so only the first half of the
					// sequence repeats.
					if(position > 7)
						position = 1;
				}

				if(updatePoint4)
				{
					updateValues[4] = false;
					_parentPopup.Invoke(((SerialConnectionPopup)_parentPopup)._updateDelegate, updateValues);
				}

				_animationPosition = position;
			}

			_animationMutex.ReleaseMutex();
		}

		private void CancelButtonClick(object sender, EventArgs e)
		{
			_cancelConnection = true;
			_cancelButton.Visible = false;
			_connectingStr = _statusStr = QUATEVOStrings.STR("Cancelling");
			_ellipsisPosition = 0;
			// Position 6 moves the connecting cycle next to its wrap point at 7.
			_animationPosition = 6;
			this.Refresh();
																		
			// Create a 10 second timer that stops the animation
			System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
			t.Interval = 10000;
			// The handler is attached to a local timer, and TimerTick stops that timer through the
			// sender.
			t.Tick += new EventHandler(this.TimerTick);
			t.Enabled = true;
		}

		/// <summary>
		/// This method runs on its own thread. Every path ends by invoking _connectionEventDelegate
		/// with "Cancelled", "Failed" or "Connected" and then returns. Port and baud loops run
		/// port-major, so every rate is tried on one port before moving to the next.
		/// </summary>
		private void ConnectionThread()
		{
			// This is reset on every attempt. Only a successful units read further down sets it to
			// true.
			QUATEVODriver.MetricUnits = false;		// Assume imperial units unless otherwise indicated
	
			object[] connParams = new object[1];

			// Loop for all ports to try and connect to
			for(int i=0;i<AvailableCOMPorts.Length;i++)
			{
				// Setup the correct port name for this loop
				_settings._portName = "";
				// The full framework gets the "//./" prefix and other builds get a trailing colon.
				// For COM3 this gives "//./COM3" or "COM3:".
				if(BaseGlobals.FullFramework)
					_settings._portName += "//./";
				_settings._portName += AvailableCOMPorts[i];
				if(!BaseGlobals.FullFramework)
					_settings._portName += ":";

				// Loop for all baud rates to try with that port
				for(int j=0;j<AvailableBaudRates.Length;j++)
				{
								// Setup the correct baud rate for this loop; no changes to other parameters
					_settings._portBaud = AvailableBaudRates[j];
								// Close any previously opened port before opening it again
					QUATEVODriver.ClosePort();
								// Open the port and test for connection
					if(QUATEVODriver.OpenPort(_settings) == 1)
					{
						// Give the SmartSensor time to power up
						Thread.Sleep(1000);

						#region --- Unit is powered up and port is open ---
						// Open port for communication has succeeded; meanwhile check if we need to cancel
						if(_cancelConnection)
						{
							Thread.Sleep(2000);		// Allow animation to finish last image
							connParams[0] = QUATEVOStrings.STR("Cancelled");
							_parentPopup.Invoke(_connectionEventDelegate, connParams);
							return;
						}

						// OK, we are here to at least attempt to make a connection
						if(_cancelConnection)
						{
							Thread.Sleep(2000);		// Allow animation to finish last image
							connParams[0] = QUATEVOStrings.STR("Cancelled");
							_parentPopup.Invoke(_connectionEventDelegate, connParams);
							return;
						}
						
						_statusStr = QUATEVOStrings.STR("Connecting");
						_portStr = QUATEVOStrings.STR("Port") + ": " + AvailableCOMPorts[i];
						_baudStr = QUATEVOStrings.STR("Baud") + ": ";
						_baudStr += _settings._portBaud.ToString().Remove(0, 3);
						_baudStr += " " + QUATEVOStrings.STR("bps");
						
						// Send multidrop enable and disable simple protocol messages
						B0_BroadcastRequestMultidropIDMsg idReq = new B0_BroadcastRequestMultidropIDMsg();
						B2_EnableMultidropIDResponseMsg idEnReq = new B2_EnableMultidropIDResponseMsg();
						// Each pass sends both messages, three times in all, before simple
						// protocol is disabled.
						for(int k=0;k<3;k++)
						{
							idEnReq.Communicate();
							idReq.Communicate();
						}
						B20_DisableSimpleProtocolMsg simpleOffReq = new B20_DisableSimpleProtocolMsg();
						for(int k=0;k<3 && !_cancelConnection;k++)
						{
							simpleOffReq.Communicate();
							Thread.Sleep(200);		// Wait while the transmissions are ignored
						}

						// Reacquire the multidrop ID if we are switching to the external network
						if(_settings._targetNet == TargetNetwork.ExternalSerialNetwork)
						{
							B0_BroadcastRequestMultidropIDMsg idReq2 = new B0_BroadcastRequestMultidropIDMsg();
							if(idReq2.Communicate() == true)
							{
								QUATEVODriver.MultidropID = idReq2.MultidropID;
								QUATEVODriver.TargetNet = TargetNetwork.InternalSerialNetwork;
							}
						}

						// Stop the continuous push operation from a previous connection if any
						// If we can't find the push, then try to wake up the sleeping sensor
						// Even if the push is stopped, the sensor may be sleeping
						XC_StopPushMsg xcPush = new XC_StopPushMsg();
						// With no retries, each of the three attempts stays short. A sensor that
						// is asleep or pushing does not stall the loop.
						xcPush.RequestPacket.Retries = 0;		// Need to cutdown on retries
						// -1 means no stop-push reply. A value of 0 or more counts as a connected
						// sensor. OnPaint shows "(push was disabled)" only when the value is 1.
						_pushStopped = -1;
						for(int k=0;k<3 && !_cancelConnection;k++)
						{
							if(xcPush.Communicate() == true)
							{
								_pushStopped = xcPush.PushStopped;	// We connected to it so indicate 
								Thread.Sleep(200);					// Wait while the transmissions are ignored
								break;
							}
						}
						// This second attempt runs only if all three stop-push tries got no reply
						// and the user has not cancelled.
						if((_pushStopped < 0) && (_cancelConnection == false))
						{
							// Either it was sleeping or it had an X6 poll style push operation in progress
							X5_StopPushMsg x6Push = new X5_StopPushMsg();
							if(x6Push.Communicate() == true)
							{
								// A reply here counts as connected, but the value 0 keeps the
								// push-disabled note hidden.
								_pushStopped = 0;	// The old one was stopped and now we connected to it
							}
						}
						
						// Determine if we are connected to a SmartSensor
						if(_pushStopped >= 0)
						{
							// The cancel button is hidden once a sensor answered. After this
							// point, the only exits are connected or wrong sensor type.
							_showCancelBtn = false;

							// Now read out the configuration settings to share with the calling application
							SA_ConfigReservedMsg configMsg = new SA_ConfigReservedMsg();		
							configMsg.RequestPacket.Retries = 2;
							if((_cancelConnection == false) && (configMsg.Communicate() == true))
							{
								// For a non-empty build name, a DSP type of "E" must pair with
								// "Ext. Range" and any other type must pair with "Standard". A
								// mismatch fails the whole search at once, and no other port or
								// baud rate is tried.
								if(QUATEVODriver._manufactureBuild != "")	// It is set if this is an OEM/custom build
								{
									if(((configMsg.DSPType == "E") && (QUATEVODriver._manufactureBuild != "Ext. Range")) ||
										((configMsg.DSPType != "E") && (QUATEVODriver._manufactureBuild != "Standard")))
									{
														// Sensor isn't what we expected
										_statusStr = QUATEVOStrings.STR("Wrong sensor type!");
										Thread.Sleep(2500);
										connParams[0] = QUATEVOStrings.STR("Failed");
										_parentPopup.Invoke(_connectionEventDelegate, connParams);
										return;
									}
								}
								
								if(_cancelConnection == false)
								{
									S8_DisableFirewallMsg fwOffMsg = new S8_DisableFirewallMsg();
									fwOffMsg.Communicate();
									S8_UnlockMsg unlockMsg = new S8_UnlockMsg();
									unlockMsg.RequestPacket.Retries = 3;
									unlockMsg.Communicate();

									// Get the serial number for compatibility with earlier SSM Firmware versions that didn't implement
									// the B7 message - this would be for versions prior to 3.1.x
									S0_GetConfigSettingsMsg s0Msg = new S0_GetConfigSettingsMsg();
									// This fills MultidropID, Serial, Location and Description
									// only when the message succeeds. On failure, the values from
									// earlier remain.
									if(s0Msg.Communicate()==true)
									{
										QUATEVODriver.MultidropID = s0Msg.MultiDropID;
										QUATEVODriver.Serial = s0Msg.SerialNumber;
										QUATEVODriver.Location = s0Msg.Location;
										QUATEVODriver.Description = s0Msg.Description;
									}

									// Use a broadcast ID request message to check if multidrop is enabled or not, and to get the ID
									B0_BroadcastRequestMultidropIDMsg idReq3 = new B0_BroadcastRequestMultidropIDMsg();
									idReq3.Communicate();

									// Check if the measurement units are set to Metric or Imperial and update the flag
									S01_GetConfigSettingsMsg configMsg2 = new S01_GetConfigSettingsMsg();
									if(configMsg2.Communicate() == true)
									{
										if(configMsg2.Units == "Metric")
											QUATEVODriver.MetricUnits = true;
									}

									SN0_GetADAlgorithmParametersMsg sn0Msg = new SN0_GetADAlgorithmParametersMsg();
									if(sn0Msg.Communicate() == true)
									{
										// Note: some of the items returned here may be missing if the sensor doesn't support
										// the command.  The SETUP_INFO object doesn't know if the fields have been set or not
										// set.  This is a matter of user interface for candidate items to know, but not for 
										// SetupInfo
										QUATEVODriver._sensorSetupInfo = sn0Msg.GetSensorSetupInfo();
									}

									// Setting this status makes the animation thread jump to the
									// connected sequence. The 2500 ms sleep gives it time to reach
									// its final frame before the result is reported.
									_statusStr = QUATEVOStrings.STR("You are connected!");
									Thread.Sleep(2500);		// Let user see completion message
									connParams[0] = QUATEVOStrings.STR("Connected");		// We have connected to something
									_parentPopup.Invoke(_connectionEventDelegate, connParams);
									return;
								}
							}
						}

						#endregion
						
						// If this point was reached then the sensor was something, but it is not a SmartSensor 
						// or is not responding to protocol message or is in Simple Protocol mode
						// Therefore turn back on simple protocol mode and close the port

						// Re-enable Simple Protocol operation
						B21_EnableSimpleProtocolMsg simpleReq = new B21_EnableSimpleProtocolMsg();
						for(int k=0;k<3;k++)
						{
							simpleReq.Communicate();  // Wake up Simple Protocol Pull
							Thread.Sleep(16);
						}
						// Re-enable Push pulls
						B3_EnableGlobalPushMsg pushOnReq = new B3_EnableGlobalPushMsg();
						for(int k=0;k<3;k++)
						{
							pushOnReq.Communicate();
							Thread.Sleep(16);
						}

						// Here, we need to check if we have to exit early due to cancellation
						if(_cancelConnection == true)
						{
							Thread.Sleep(2000);		// Allow animation to finish last image
							connParams[0] = QUATEVOStrings.STR("Cancelled");
							_parentPopup.Invoke(_connectionEventDelegate, connParams);
							return;
						}
					}	// End if we are able to open port
					else
					{
						// When this is the only port, display "COM? not available" message
						if(AvailableCOMPorts.Length == 1)		// We reach here if the port doesn't exist as well
						{										// including if it is locked by another app
							_statusStr = QUATEVOStrings.STR("not available");
							// _connectingStr holds the port name here, and OnPaint draws it above
							// "not available".
							_connectingStr = AvailableCOMPorts[i];
							Thread.Sleep(2500);		// Let user see completion message
							connParams[0] = QUATEVOStrings.STR("Failed");
							_parentPopup.Invoke(_connectionEventDelegate, connParams);
							return;
						}
					}
				}	// End baud rate loop
				// Here, we would have exhausted all baud rates to try on this port so try the 
				// next port now if that's possible
			}	// End com ports loop
			
			// Come here only if we exhausted our list of available com ports and all baud rates
			// to try on those ports and have never found a Smart Sensor.  Indicate the connection 
			// failed, and return out the failure value to class SerialConnection
			_connectingStr = _statusStr = QUATEVOStrings.STR("Connection failed!");
			
			Thread.Sleep(2500);		// Let user see completion message
			connParams[0] = QUATEVOStrings.STR("Failed");
			_parentPopup.Invoke(_connectionEventDelegate, connParams);
		}

		
		/// <summary>
		/// This runs on the UI thread through Invoke. The 500 ms sleep blocks the UI, giving the
		/// animation thread time to see _stopAnimation before subscribers are told.
		/// </summary>
		private void ConnectionEventHandler(string result)
		{
			_stopAnimation = true;
			Thread.Sleep(500);

			if(NotifyConnectionPopupEvent!= null)
				NotifyConnectionPopupEvent(result);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Drawing goes into the persistent _bitmap, which is then copied to the screen. Areas
			// that are not redrawn keep their previous content, so stale text only goes away where
			// a branch draws over it or clears _portStr and _baudStr.
			Graphics g = Graphics.FromImage(_bitmap);
			Font font1 = new Font("Tahoma",8.0f,FontStyle.Bold);
			Font font2 = new Font("Tahoma",8.0f,FontStyle.Regular);

			// Connected frames below 14 still use the animation branch. Frame 14 switches to the
			// final layout further down.
			if( (_statusStr == QUATEVOStrings.STR("Connecting")) ||
				((_statusStr == QUATEVOStrings.STR("You are connected!")) && (_animationPosition < 14)))
			{
				// Animation positions
				switch(_animationPosition)
				{
					#region --- Animation
					case 1:
						BaseGlobals.DrawIcon(g, _pos8Icon, 44, 60, false);			
						break;
					case 2:
						BaseGlobals.DrawIcon(g, _pos9Icon, 44, 60, false);
						break;
					case 3:
						BaseGlobals.DrawIcon(g, _pos10Icon, 44, 60, false);
						break;
					case 4:
						BaseGlobals.DrawIcon(g, _pos11Icon, 44, 60, false);
						break;
					case 5:
						BaseGlobals.DrawIcon(g, _pos12Icon, 44, 60, false);
						break;
					case 6:
						BaseGlobals.DrawIcon(g, _pos13Icon, 44, 60, false);
						break;
					case 7:
						BaseGlobals.DrawIcon(g, _pos14Icon, 44, 60, false);
						break;
					case 8:
						BaseGlobals.DrawIcon(g, _pos1Icon, 44, 60, false);
						break;
					case 9:
						BaseGlobals.DrawIcon(g, _pos2Icon, 44, 60, false);
						break;
					case 10:
						BaseGlobals.DrawIcon(g, _pos3Icon, 44, 60, false);
						break;
					case 11:
						BaseGlobals.DrawIcon(g, _pos4Icon, 44, 60, false);
						break;
					case 12:
						BaseGlobals.DrawIcon(g, _pos5Icon, 44, 60, false);
						break;
					case 13:
						BaseGlobals.DrawIcon(g, _pos6Icon, 44, 60, false);
						break;
					#endregion
				}

				// Text for connecting
				BaseGlobals.DrawString(g, _connectingStr, font1, Color.Black, 11, 12, false);
			}
			else
				if(_statusStr == QUATEVOStrings.STR("Wrong sensor type!"))
				{
					// Animation
					BaseGlobals.DrawString(g, _statusStr, font1, Color.Black, 9, 30, false);
					BaseGlobals.DrawIcon(g, _pos1Icon, 44, 60, false);
					BaseGlobals.DrawIcon(g, _failureIcon, 34, 57, false);
					// Emptying these strings stops the port and baud lines from being drawn below,
					// both in this paint and in later paints.
					_portStr = _baudStr = "";		// Get rid of the strings					
				}
				else
					if((_statusStr == QUATEVOStrings.STR("Cancelling")) ||
						(_statusStr == QUATEVOStrings.STR("Connection failed!")) ||
						(_statusStr == QUATEVOStrings.STR("not available")) ||
						((_statusStr == QUATEVOStrings.STR("You are connected!")) && (_animationPosition == 14)))
				{
					if(_statusStr == QUATEVOStrings.STR("You are connected!"))
					{
						if(_pushStopped == 1)	// We disabled the device push
						{
							BaseGlobals.DrawString(g, QUATEVOStrings.STR("You are"), font1, Color.Black, 38, 15, false);
							BaseGlobals.DrawString(g, QUATEVOStrings.STR("connected!"), font1, Color.Black, 29, 28, false);
							BaseGlobals.DrawString(g, QUATEVOStrings.STR("(push was disabled)"), font2, Color.Black, 13, 44, false);
						}
						else
						{
							BaseGlobals.DrawString(g, QUATEVOStrings.STR("You are"), font1, Color.Black, 38, 25, false);
							BaseGlobals.DrawString(g, QUATEVOStrings.STR("connected!"), font1, Color.Black, 29, 38, false);
						}
						BaseGlobals.DrawIcon(g, _pos14Icon, 44, 60, false);					
					}
					else
					{
						if(_statusStr == QUATEVOStrings.STR("Cancelling"))
							BaseGlobals.DrawString(g, _connectingStr, font1, Color.Black, 30, 30, false);
						else
							if(_statusStr == QUATEVOStrings.STR("not available"))
						{
							BaseGlobals.DrawString(g, _connectingStr, font1, Color.Black, 45, 20, false);
							BaseGlobals.DrawString(g, QUATEVOStrings.STR("not available"), font1, Color.Black, 24, 34, false);
						}
						else
							BaseGlobals.DrawString(g, QUATEVOStrings.STR("Connection failed!"), font1, Color.Black, 10, 30, false);
							
						BaseGlobals.DrawIcon(g, _pos1Icon, 44, 60, false);
						BaseGlobals.DrawIcon(g, _failureIcon, 34, 57, false);
					}

					_portStr = _baudStr = "";		// Get rid of the strings

					// The cancel button is hidden here only after UpdateInfo has cleared
					// _showCancelBtn for a final state.
					if(_showCancelBtn == false)
						_cancelButton.Visible = false;
				}

			// Port
			if(_portStr != "")
				BaseGlobals.DrawString(g, _portStr, font2, Color.Black, 25, 27, false);
			// Baud
			if(_baudStr != "")
				BaseGlobals.DrawString(g, _baudStr, font2, Color.Black, 21, 40, false);

			// The bitmap is 123 by 136 and is copied at the client rectangle.
			e.Graphics.DrawImage(_bitmap, 0, 0, base.ClientRectangle, GraphicsUnit.Pixel);
			g.Dispose();
		}

		private void UpdateInfo()
		{
			bool updateMsg = false;
			bool updateIcon = false;
			bool updatePort = false;
			bool updateBaud = false;

			bool updateAll = false;

			// Now update the display area
			_ellipsisPosition++;
			if(_ellipsisPosition > 3)
				_ellipsisPosition = 0;
			// The text from before this call is kept so that only a real change in the text
			// invalidates the message area.
			string ddbStatus = _connectingStr;	// Temporary string to indicate if we need an update or not

			if(_statusStr == QUATEVOStrings.STR("Connecting"))
				_connectingStr = QUATEVOStrings.STR("Connecting");
			if(_statusStr == QUATEVOStrings.STR("Cancelling"))
				_connectingStr = QUATEVOStrings.STR("Cancelling");

			if((_connectingStr == QUATEVOStrings.STR("Connecting")) || (_connectingStr == QUATEVOStrings.STR("Cancelling")))
			{
				for(int i=0;i<_ellipsisPosition;i++)
					_connectingStr += ".";
			}

			// Flags are set only on a status change or on an ellipsis change while connecting or
			// cancelling.
			if((_prevStatusStr != _statusStr) || (((_statusStr == QUATEVOStrings.STR("Connecting"))||(_statusStr == QUATEVOStrings.STR("Cancelling"))) && (ddbStatus != _connectingStr)))
			{
				_prevStatusStr = _statusStr;
				if(_connectingStr != ddbStatus)
					updateMsg = true;
				if(_statusStr == QUATEVOStrings.STR("Cancelling"))
					updateIcon = true;
				if(_statusStr == QUATEVOStrings.STR("Wrong sensor type!"))
				{
					updateIcon = true;
					_showCancelBtn = false;
				}
				if(_statusStr == QUATEVOStrings.STR("Connection failed!") || _statusStr.IndexOf(QUATEVOStrings.STR("not available"))>0)
					updateIcon = true;
				if(_statusStr == QUATEVOStrings.STR("You are connected!"))
					updateAll = true;
			}

			// Final states always invalidate the icon area and mark the cancel button to be
			// hidden, whether or not the status changed.
			if(_statusStr == QUATEVOStrings.STR("Connection failed!") ||
				_statusStr == QUATEVOStrings.STR("You are connected!") ||
				_statusStr == QUATEVOStrings.STR("not available") ||
				_statusStr == QUATEVOStrings.STR("Wrong sensor type!"))
			{
				updateIcon = true;
				_showCancelBtn = false;
			}

			if(_prevPortStr != _portStr)
			{
				updatePort = true;
				_prevPortStr = _portStr;
			}

			if(_prevBaudStr != _baudStr)
			{
				updateBaud = true;
				_prevBaudStr = _baudStr;
			}
			
			if(updateMsg)		// Connecting (...)
				this.Invalidate(BaseGlobals.MultiAdjust(new Rectangle(11, 12, 78, 14), true, true));
			if(updateIcon | updateAll)			// Animation icon
			{
				// Clear the icon and the status message to prepare for update
				this.Invalidate(BaseGlobals.MultiAdjust(new Rectangle(10, 10, 140, 50), true, true));
				this.Invalidate(BaseGlobals.MultiAdjust(new Rectangle(34, 57, 54, 54), true, true));
				// The connected layout with the push note starts higher and adds a third line, so
				// that extra band has to be invalidated too.
				if(updateAll && (_pushStopped == 1))
				{
					this.Invalidate(BaseGlobals.MultiAdjust(new Rectangle(10, 44, 70, 20), true, true));
				}
			}
			if(updatePort)		// Port: 
				this.Invalidate(BaseGlobals.MultiAdjust(new Rectangle(25, 27, 107, 14), true, true));
			if(updateBaud)		// Baud:
				this.Invalidate(BaseGlobals.MultiAdjust(new Rectangle(21, 40, 101, 14), true, true));

			// Update forces the invalidated areas to paint now, while this thread is still inside
			// Invoke.
			if(updateMsg || updateIcon || updateAll || updatePort || updateBaud)
				this.Update();		// Update the changed area
		}
		
		/// <summary>
		/// The timer is disabled first, so this handler runs only once.
		/// </summary>
		private void TimerTick(object sender, EventArgs e)
		{
			// Stop updating the animation icons
			((System.Windows.Forms.Timer)sender).Enabled = false;
			_stopAnimation = true;
		}
			
		/// <summary>
		/// The rectangle is scaled by MultiAdjust and painted right away. UpdateInfo then handles
		/// the text areas when asked.
		/// </summary>
		private void UpdateHandler(int x, int y, int w, int h, bool updateInfo)
		{
			this.Invalidate(BaseGlobals.MultiAdjust(new Rectangle(x, y, w, h), true, true));
			this.Update();

			if(updateInfo)
				UpdateInfo();
		}
	}
}
