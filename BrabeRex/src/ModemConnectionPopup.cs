/*
 * Shows a small popup while a modem link to a sensor is opened, dialed and checked, and reports
 * the outcome to its owner through an event. The constructor copies the caller's settings, loads
 * the animation icons and starts two worker threads. One thread advances an animation counter
 * every 200 ms and has the UI thread repaint through _updateDelegate. The other opens the port,
 * dials, waits for the carrier and then queries the sensor. Both threads share status strings and
 * counters with UpdateInfo and OnPaint, which compare those strings with localized texts to decide
 * what to draw; the connection thread ends by invoking ConnectionEventHandler, which stops the
 * animation loop and raises NotifyConnectionPopupEvent.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Reflection;
using WxCommunication;
using static WxCommunication.SerialComm;
using static WxCommunication.WxCommPort;
using static WxCommunication.ModemComm;
using QUATEVOLanguage;
using LorvoRa;
using QUATEVOProtocol;

namespace BrabeRex
{
	/// <summary>
	/// Everything is drawn into the off-screen _bitmap and copied to the window in OnPaint; the
	/// owner subscribes to NotifyConnectionPopupEvent to learn the result.
	/// </summary>
	public class ModemConnectionPopup : BaseDlgBox
	{
		/// <summary>
		/// Raised on the UI thread with the result text the connection thread passes on: the
		/// localized "Connected", "Failed" or "Cancelled".
		/// </summary>
		public event ConnectionPopupEvent NotifyConnectionPopupEvent;
		public delegate void ConnectionPopupEvent(string result);

		/// <summary>
		/// Used with Control.Invoke so the worker threads can run code on the UI thread.
		/// </summary>
		public delegate void ConnectionEventDelegate(string result);
		/// <summary>
		/// x, y, w and h give the rectangle to repaint before MultiAdjust is applied; updateInfo
		/// also runs UpdateInfo.
		/// </summary>
		public delegate void UpdateDelegate(int x, int y, int w, int h, bool updateInfo);
        
		/// <summary>
		/// _statusStr selects the drawing branch in OnPaint, and _connectingStr is the visible top
		/// line, which UpdateInfo extends with 0 to 3 dots. The _prev fields hold what was last
		/// invalidated, so only regions whose text changed are repainted.
		/// </summary>
		private string _statusStr, _prevStatusStr, _connectingStr;
		private string _portStr, _prevPortStr;
		private string _baudStr, _prevBaudStr;

        /// <summary>
        /// Filled by the property getters below on first read while still null.
        /// </summary>
        private string[] _comPortsArr;
        private Baud[] _baudRatesArr;

		/// <summary>
		/// Set on the UI thread and read by the worker threads without locking; the connection
		/// thread polls _cancelConnection between its waiting steps.
		/// </summary>
		private bool _stopAnimation, _cancelConnection;

		private Thread _animationThread, _connectionThread;
		/// <summary>
		/// Held by the animation thread for its whole loop and released when the loop ends.
		/// </summary>
		private Mutex _animationMutex;
        
        private Button _cancelButton;
        
        /// <summary>
        /// _animationPosition picks the frame in OnPaint and ranges 1 to 14; _ellipsisPosition
        /// picks the dot count in UpdateInfo and cycles 0 to 3.
        /// </summary>
        private int _animationPosition;
        private int _ellipsisPosition;

		/// <summary>
		/// _pos1Icon to _pos7Icon are the animation frames, each shown for two counter positions.
		/// </summary>
		private Icon _pos1Icon, _pos2Icon, _pos3Icon, _pos4Icon, _pos5Icon, _pos6Icon, _pos7Icon, _failureIcon;

		/// <summary>
		/// Cleared once a final status is reached, after which OnPaint hides the Cancel button.
		/// </summary>
		private bool _showCancelBtn;

		/// <summary>
		/// A separate instance, so edits made here, such as the platform prefix on the port name,
		/// stay out of the caller's settings.
		/// </summary>
		private WxCommSettingsStruct _settings;

		/// <summary>
		/// Set to this popup; the worker threads call Invoke on it.
		/// </summary>
		private BaseDlgBox _parentPopup;

		/// <summary>
		/// Public so the worker threads can reach them through the cast of _parentPopup.
		/// </summary>
		public UpdateDelegate _updateDelegate;
		public ConnectionEventDelegate _connectionEventDelegate;

        /// <summary>
        /// Settings, strings and icons are all set before the two threads start, because both
        /// threads read these fields as soon as they run.
        /// </summary>
        public ModemConnectionPopup(WxCommSettingsStruct settings, Form parent)
		{
			Width = 123;
			Height = 136;

			Parent = parent;
			PaintBackgroundFirst = false;

			// Each field is copied from the caller's settings into a new modem-type instance.
			_settings = new WxCommSettingsStruct(CommType.Modem);
			_settings._portByteSize = settings._portByteSize;
			_settings._portFlow = settings._portFlow;
			_settings._portName = settings._portName;
			_settings._portNum = settings._portNum;
			_settings._portBaud = settings._portBaud;
			_settings._portParity = settings._portParity;
			_settings._portStopBits = settings._portStopBits;
			_settings._targetNet = settings._targetNet;
			_settings._rxBufSize = settings._rxBufSize;
			_settings._rxTimeout = settings._rxTimeout;
            _settings._rxUserTimeout = settings._rxUserTimeout;
            _settings._dialMethod = settings._dialMethod;
			_settings._phoneNum = settings._phoneNum;
			_settings._initString = settings._initString;
			// Once the modems are connected the line carries the sensor protocol, as a serial
			// line does.
			_settings._rxTerminator = 13;
			_settings._rxEscapeChar = 126;
			_settings._txTerminator = 13;

            // Same size as the popup; OnPaint draws into it and then copies it to the screen.
            _bitmap = new Bitmap(123, 136);

			_statusStr = QUATEVOStrings.STR("WS_Connecting");
			_connectingStr = QUATEVOStrings.STR("Connecting");

			// An auto-detect port choice is recognised by comparing with the localized AutoDetect
			// text.
			if (_settings._portName == QUATEVOStrings.STR("AutoDetect"))
			{
				_portStr = QUATEVOStrings.STR("Port") + ": auto-detect";
			}
			else
			{
				_portStr = QUATEVOStrings.STR("Port") + ": " + _settings._portName;
			}

			if (_settings._portBaud == Baud.bpsAuto)
			{
				_baudStr = QUATEVOStrings.STR("Baud: auto-detect");
			}
			else
			{
				// Strips the "bps" prefix of the enum name, so bps9600 becomes "9600" and the
				// line reads "Baud: 9600 bps".
				_baudStr = QUATEVOStrings.STR("Baud") + ": " + _settings._portBaud.ToString().Remove(0, 3) + " " + QUATEVOStrings.STR("bps");
			}

			// Empty previous texts make the first UpdateInfo treat the port and baud lines as
			// changed and repaint them.
			_prevStatusStr = "";
			_prevPortStr = "";
			_prevBaudStr = "";

			_showCancelBtn = true;

			Assembly myAssembly = Assembly.GetExecutingAssembly();

			// Each icon is loaded from an embedded resource of this assembly at 42 by 38.
			Stream iconStream = myAssembly.GetManifestResourceStream("BrabeRex.graphics.modemAnim.modemAnim1.ico");
			_pos1Icon = new Icon(iconStream, 42, 38);

			iconStream = myAssembly.GetManifestResourceStream("BrabeRex.graphics.modemAnim.modemAnim2.ico");
			_pos2Icon = new Icon(iconStream, 42, 38);

			iconStream = myAssembly.GetManifestResourceStream("BrabeRex.graphics.modemAnim.modemAnim3.ico");
			_pos3Icon = new Icon(iconStream, 42, 38);

			iconStream = myAssembly.GetManifestResourceStream("BrabeRex.graphics.modemAnim.modemAnim4.ico");
			_pos4Icon = new Icon(iconStream, 42, 38);

			iconStream = myAssembly.GetManifestResourceStream("BrabeRex.graphics.modemAnim.modemAnim5.ico");
			_pos5Icon = new Icon(iconStream, 42, 38);

			iconStream = myAssembly.GetManifestResourceStream("BrabeRex.graphics.modemAnim.modemAnim6.ico");
			_pos6Icon = new Icon(iconStream, 42, 38);

			iconStream = myAssembly.GetManifestResourceStream("BrabeRex.graphics.modemAnim.modemAnim7.ico");
			_pos7Icon = new Icon(iconStream, 42, 38);

			iconStream = myAssembly.GetManifestResourceStream("BrabeRex.graphics.failed.ico");
			_failureIcon = new Icon(iconStream, 42, 38);

			_cancelButton = new Button();
            _cancelButton.Bounds = BaseGlobals.MultiAdjust(new Rectangle(66, 111, 50, 18), true, true, false);
			_cancelButton.Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8.0f, FontStyle.Bold), true, true);
            _cancelButton.Text = QUATEVOStrings.STR("Cancel");
            _cancelButton.BackColor = Color.FromArgb(192, 192, 192);
			_cancelButton.Click += new EventHandler(CancelButtonClick);

			_parentPopup = this;

			_connectionEventDelegate = new ConnectionEventDelegate(ConnectionEventHandler);
			_updateDelegate = new UpdateDelegate(UpdateHandler);

            _animationPosition = 0;
            _ellipsisPosition = 0;

			_stopAnimation = false;

			// The animation thread starts first and the connection thread right after, so both run
			// while the popup is shown.
			_animationMutex = new Mutex();
			_animationThread = new Thread(new ThreadStart(AnimationThread));
			_animationThread.Start();

			_cancelConnection = false;
			_connectionThread = new Thread(new ThreadStart(ConnectionThread));
			_connectionThread.Start();
			
			Controls.Add(_cancelButton);
			
			UseCloseBtn = false;
		}

		/// <summary>
		/// On first read with nothing assigned, holds one entry: the configured port name, or COM1
		/// when the name is empty or the auto-detect text. The setter copies the array and ignores
		/// null or empty input, keeping the previous list.
		/// </summary>
		public string[] AvailableCOMPorts
		{
			get
			{
				if (_comPortsArr == null)
				{
					_comPortsArr = new string[] { "COM1" };

					if (_settings._portName != "" &&
						_settings._portName != QUATEVOStrings.STR("AutoDetect"))
					{
						_comPortsArr[0] = _settings._portName;
					}
				}
				
				return _comPortsArr;
			}
			set
			{
				if (value != null &&
					value.Length != 0)
				{
					_comPortsArr = new string[value.Length];
					
					for (int i = 0; i < _comPortsArr.Length; i++)
					{
						_comPortsArr[i] = value[i];
					}
				}
			}
		}

		/// <summary>
		/// On first read, bpsNone or bpsAuto give the five rates from 9600 to 115200, and any other
		/// setting gives a one-element array with that rate. The setter behaves as the port setter
		/// does.
		/// </summary>
		public Baud[] AvailableBaudRates
		{
            get
            {
                if (_baudRatesArr == null)
                {
				if (_settings._portBaud != Baud.bpsNone)
				{
					if (_settings._portBaud == Baud.bpsAuto)
					{
                            _baudRatesArr = new Baud[]{ Baud.bps9600
                                                      , Baud.bps19200
                                                      , Baud.bps38400
                                                      , Baud.bps57600
                                                      , Baud.bps115200};
						}
						else
						{
                            _baudRatesArr = new Baud[1];
                            _baudRatesArr[0] = _settings._portBaud;
						}
					}
					else
					{
                        _baudRatesArr = new Baud[]{ Baud.bps9600
                                                  , Baud.bps19200
                                                  , Baud.bps38400
                                                  , Baud.bps57600
                                                  , Baud.bps115200};
					}
                }

                return _baudRatesArr;
            }
            set
            {
                if (value != null &&
                    value.Length != 0)
                {
                    _baudRatesArr = new Baud[value.Length];

                    for (int i = 0; i < _baudRatesArr.Length; i++)
                    {
                        _baudRatesArr[i] = value[i];
                    }
                }
            }
		}

		public string PortString
		{
			get
			{
				return _portStr;
			}
		}

		public string BaudString
		{
			get
			{
				return _baudStr;
			}
		}

		public string StatusString
		{
			get
			{
				return _statusStr;
			}
		}
        
		/// <summary>
		/// Runs on the UI thread and only sets the flag, which the connection thread sees at its
		/// next check; it then switches text and frame to the cancelling state and repaints at
		/// once.
		/// </summary>
		private void CancelButtonClick(object sender, EventArgs e)
		{
			_cancelConnection = true;
            _cancelButton.Visible = false;
			_connectingStr = _statusStr = QUATEVOStrings.STR("Cancelling");
            _ellipsisPosition = 0;
            _animationPosition = 1;
            Refresh();
        }

		/// <summary>
		/// Runs on the UI thread through UpdateHandler when the animation counter reaches 1, 7 or
		/// 14. Advances the ellipsis, rebuilds the top line, invalidates only the regions whose
		/// text changed and then paints them synchronously.
		/// </summary>
		private void UpdateInfo()
		{
			bool connectingStrChanged = false;
			bool cancelBtnNeedsUpdate = false;
			bool wasConnected = false;
			bool portStrChanged = false;
			bool baudStrChanged = false;

			// The dot count cycles 1, 2, 3, 0; at 2, "Connecting" becomes "Connecting..".
			_ellipsisPosition++;

			if (_ellipsisPosition > 3)
			{
				_ellipsisPosition = 0;
			}

			// Kept to detect whether the rebuilt line differs from the one last drawn.
			string tmpConnectStr = _connectingStr;

			// Resetting to the bare word before appending keeps dots from piling up across calls.
			if (_statusStr == QUATEVOStrings.STR("Connecting"))
			{
				_connectingStr = QUATEVOStrings.STR("Connecting");
			}

			if (_statusStr == QUATEVOStrings.STR("Dialing"))
			{
				_connectingStr = QUATEVOStrings.STR("Dialing");
			}

			if (_statusStr == QUATEVOStrings.STR("Cancelling"))
			{
				_connectingStr = QUATEVOStrings.STR("Cancelling");
			}

			// Only the three progress words get dots; an error text held in _connectingStr is left
			// as it is.
			if (_connectingStr == QUATEVOStrings.STR("Dialing") ||
				_connectingStr == QUATEVOStrings.STR("Connecting") ||
				_connectingStr == QUATEVOStrings.STR("Cancelling"))
			{
				for (int i = 0; i < _ellipsisPosition; i++)
				{
					_connectingStr += ".";
				}
			}

            // && binds tighter than ||, so this reads: the status changed, or the status is a
            // progress word and the top line changed.
            if (_prevStatusStr != _statusStr ||
                (_statusStr == QUATEVOStrings.STR("Connecting") ||
                _statusStr == QUATEVOStrings.STR("Cancelling") ||
                _statusStr == QUATEVOStrings.STR("Dialing")) &&
                tmpConnectStr != _connectingStr)
            {
				_prevStatusStr = _statusStr;

				if (_connectingStr != tmpConnectStr)
				{
					connectingStrChanged = true;
				}

				if (_statusStr == QUATEVOStrings.STR("Cancelling"))
				{
					cancelBtnNeedsUpdate = true;
				}
				
				// IndexOf greater than 0 matches texts such as "Port: COM1 not available", where
				// the phrase follows the port text.
				if (_statusStr == QUATEVOStrings.STR("Connection failed!") ||
					_statusStr.IndexOf(QUATEVOStrings.STR("not available")) > 0)
				{
					cancelBtnNeedsUpdate = true;
				}

				if (_statusStr == QUATEVOStrings.STR("You are connected!"))
				{
					wasConnected = true;
				}
			}

			// Checked on every call, not only on change, so _showCancelBtn stays false once a
			// final status is set.
			if (_statusStr == QUATEVOStrings.STR("Connection failed!") ||
				_statusStr == QUATEVOStrings.STR("You are connected!") ||
				_statusStr == QUATEVOStrings.STR("not available"))
			{
				cancelBtnNeedsUpdate = true;
                _showCancelBtn = false;
            }

			if (_prevPortStr != _portStr)
			{
				portStrChanged = true;
				_prevPortStr = _portStr;
			}

			if (_prevBaudStr != _baudStr)
			{
				baudStrChanged = true;
                _prevBaudStr = _baudStr;
			}
			
			// The rectangles match where OnPaint draws: top line at 11,12, port at 25,27, baud at
			// 21,40 and the icons at 34,57.
			if (connectingStrChanged)
			{
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(11, 12, 78, 14), true, true, false));
			}

			if (cancelBtnNeedsUpdate ||
				wasConnected)
			{
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(10, 10, 140, 50), true, true, false));
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(34, 57, 54, 54), true, true, false));
			}

			if (portStrChanged)
			{
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(25, 27, 107, 14), true, true, false));
			}

			if (baudStrChanged)
			{
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(21, 40, 101, 14), true, true, false));
			}
			
			if (connectingStrChanged ||
				cancelBtnNeedsUpdate ||
				wasConnected ||
				baudStrChanged ||
				portStrChanged)
			{
				// Update paints the invalidated regions now instead of waiting for the message
				// loop.
				Update();
			}
		}

		/// <summary>
		/// Runs on the UI thread, invoked by the animation thread; the synchronous repaint shows
		/// the new frame before the next tick.
		/// </summary>
		private void UpdateHandler(int x, int y, int w, int h, bool updateInfo)
		{
			Invalidate(BaseGlobals.MultiAdjust(new Rectangle(x, y, w, h), true, true, false));
			Update();

			if (updateInfo)
			{
				UpdateInfo();
			}
		}

		/// <summary>
		/// Every 200 ms advances the frame counter and invokes UpdateHandler for the 42 by 42 icon
		/// area at 44,60. Invoke blocks until the UI thread has painted, so frames do not queue up;
		/// the stop flag is checked after each tick, so at least one tick always runs.
		/// </summary>
		private void AnimationThread()
		{
            // Reused for every Invoke: x, y, width, height and the updateInfo flag.
            object[] objArr = new object[5];

			_animationMutex.WaitOne();           
            
			do
			{
				Thread.Sleep(200);

				objArr[0] = 44;
				objArr[1] = 60;
				objArr[2] = 42;
				objArr[3] = 42;
				_animationPosition++;
				
				// poor-man switch
				int curPosition = _animationPosition;
				bool needsUpdate = true;

				// One Invoke per tick: here with updateInfo true, or below with it false.
				if (curPosition == 1 ||
					curPosition == 7 ||
					curPosition == 14)
				{
					objArr[4] = true;
					_parentPopup.Invoke(((ModemConnectionPopup)_parentPopup)._updateDelegate, objArr);
					
					needsUpdate = false;
				}
				// end poor-man switch
				
				if (_animationPosition > 13)
				{
					// The wrap comes after 14 has been drawn, so the counter then runs 2 to 14; it
					// holds 1 only on the first tick or when cancel or failure sets it.
					_animationPosition = 1;
				}

                if (needsUpdate)
                {
                    objArr[4] = false;
                    _parentPopup.Invoke(((ModemConnectionPopup)_parentPopup)._updateDelegate, objArr);
                }
			}
			while (!_stopAnimation);

			_animationMutex.ReleaseMutex();
		}

		/// <summary>
		/// Runs the connection sequence off the UI thread: open the port, dial, wait for the
		/// carrier, then query the sensor. Each exit first sleeps so the last status stays
		/// readable, then invokes _connectionEventDelegate once with "Cancelled", "Failed" or
		/// "Connected".
		/// </summary>
		private void ConnectionThread()
		{
            object[] objArr = new object[1];

            if (BaseGlobals.FullFramework)
            {
                // Turns the port name into a device path for the platform: COM3 becomes //./COM3
                // on the full framework and COM3: otherwise.
                _settings._portName = "//./" + _settings._portName;
			}
            else if (!BaseGlobals.FullFramework)
            {
                _settings._portName += ":";
			}

			// Stays true only when the driver port was already open, in which case the modem is
			// taken as connected and dialing is skipped.
			bool connected = true;

			if (!QUATEVODriver.IsOpen)
			{
				// try to open the port
				QUATEVODriver.OpenPort(_settings);
				
				connected = false;
			}

			// Checked again because OpenPort may have left the port closed.
			if (QUATEVODriver.IsOpen)
			{
				// since we've got an open port, let's see about setting up
				// the modem to connect to another modem
				_connectingStr = _statusStr = QUATEVOStrings.STR("Dialing") + "...";
				
				// Leaves time to read the dialing text and press Cancel before ConnectModem is
				// called.
				Thread.Sleep(1500);
				
				// Cancellation is checked after each waiting step, and each cancel path waits 2 s
				// before reporting.
				if (_cancelConnection)
				{
					Thread.Sleep(2000);
					
					objArr[0] = QUATEVOStrings.STR("Cancelled");
					_parentPopup.Invoke(((ModemConnectionPopup)_parentPopup)._connectionEventDelegate, objArr);
					return;
				}

				bool isModemConnected = false;

				if (connected)
				{
					isModemConnected = true;
				}
				
				if (!isModemConnected)
				{
					// When ConnectModem returns false, isModemConnected stays false and the check
					// below reports "Failed".
					if (QUATEVODriver.ConnectModem())
					{
						if (_cancelConnection)
						{
							Thread.Sleep(2000);
							
							objArr[0] = QUATEVOStrings.STR("Cancelled");
							_parentPopup.Invoke(((ModemConnectionPopup)_parentPopup)._connectionEventDelegate, objArr);
							return;
						}
						
						// manual dial
						if (_settings._dialMethod == Dial.Manual)
						{
							// Invoke blocks this thread until the manual dial prompt is closed, so
							// the wait loop starts only after dialing.
							_parentPopup.Invoke(new EventHandler(ManualDialHandler));
                        }
                        
						// wait until we've connected
						for (int i = 0; i < 500; i++)
						{
							Thread.Sleep(100);

							if (_cancelConnection)
							{
								Thread.Sleep(2000);
								
								objArr[0] = QUATEVOStrings.STR("Cancelled");
								_parentPopup.Invoke(((ModemConnectionPopup)_parentPopup)._connectionEventDelegate, objArr);
								return;
							}
							
							if (QUATEVODriver.ModemConnectionComplete())
							{
								isModemConnected = true;
								break;
							}
							
							if (QUATEVODriver.Errors.LastError != 0 &&
								QUATEVODriver.Errors.LastError != 1025)
							{
								// The driver's error text replaces the top line, and the new
								// status moves OnPaint to the failure drawing.
								_statusStr  = QUATEVOStrings.STR("Connection failed!");
								_connectingStr = QUATEVODriver.Errors.LastErrorString;

								isModemConnected = false;
								break;
							}
						}
					}
				}

				// it's possible we've waited a while for a modem to answer, so make sure we didn't cancel in the meantime
				if (_cancelConnection)
				{
					Thread.Sleep(2000);
					
					objArr[0] = QUATEVOStrings.STR("Cancelled");
					_parentPopup.Invoke(((ModemConnectionPopup)_parentPopup)._connectionEventDelegate, objArr);
					return;
				}
				
				if (!isModemConnected)
				{
					Thread.Sleep(2000);
					
					objArr[0] = QUATEVOStrings.STR("Failed");
					_parentPopup.Invoke(((ModemConnectionPopup)_parentPopup)._connectionEventDelegate, objArr);
					return;
				}
				
                // we're connected
				_statusStr = QUATEVOStrings.STR("Connecting");

                // The port entry comes through AvailableCOMPorts, which by default holds the name
                // as edited above, e.g. //./COM3; the baud line strips the prefix as in the
                // constructor, so bps19200 gives "19200".
                _portStr = QUATEVOStrings.STR("Port") + ": " + AvailableCOMPorts[0];

                _baudStr = QUATEVOStrings.STR("Baud") + ": ";
                _baudStr += _settings._portBaud.ToString().Remove(0, 3);
                _baudStr += " " + QUATEVOStrings.STR("bps");
			}
			else
			{
				// the port isn't available, so just let the user know immediately
				_connectingStr = _statusStr = _portStr + " " + QUATEVOStrings.STR("not available");
				
				// The longer pause keeps the not-available message on screen before the result is
				// reported.
				Thread.Sleep(2500);
				
				objArr[0] = QUATEVOStrings.STR("Failed");
				_parentPopup.Invoke(((ModemConnectionPopup)_parentPopup)._connectionEventDelegate, objArr);
				return; 
			}

			// Reached only after the connected branch above: the sensor behind the modems must
			// answer a stop-push (or X5 when it was asleep) before the link counts as connected.
			QUATEVODriver.MetricUnits = false;
			if (new XC_StopPushMsg().Communicate() || new X5_StopPushMsg().Communicate())
			{
				// The configuration fields are copied into the driver only when S0 answers;
				// otherwise they are left unchanged here.
				S0_GetConfigSettingsMsg s0Msg = new S0_GetConfigSettingsMsg();
				if (s0Msg.Communicate())
				{
					QUATEVODriver.MultidropID = s0Msg.MultiDropID;
					QUATEVODriver.Serial = s0Msg.SerialNumber;
					QUATEVODriver.Location = s0Msg.Location;
					QUATEVODriver.Description = s0Msg.Description;
				}
				S01_GetConfigSettingsMsg s01Msg = new S01_GetConfigSettingsMsg();
				// Metric only when S01 answers and reports exactly "Metric"; a failed exchange
				// gives non-metric.
				QUATEVODriver.MetricUnits = s01Msg.Communicate() && s01Msg.Units == "Metric";
				SN0_GetADAlgorithmParametersMsg sn0Msg = new SN0_GetADAlgorithmParametersMsg();
				if (sn0Msg.Communicate())
				{
					QUATEVODriver._sensorSetupInfo = sn0Msg.GetSensorSetupInfo();
				}
				// Switches OnPaint to the connected drawing, and the 2.5 s sleep keeps it visible
				// before reporting.
				_statusStr = QUATEVOStrings.STR("You are connected!");
				Thread.Sleep(2500);
				objArr[0] = QUATEVOStrings.STR("Connected");
				_parentPopup.Invoke(((ModemConnectionPopup)_parentPopup)._connectionEventDelegate, objArr);
				return;
			}
			// Reached when neither stop-push message is answered.
			_connectingStr = _statusStr = QUATEVOStrings.STR("Connection failed!");
			_animationPosition = 1;

			Thread.Sleep(2500);

			objArr[0] = QUATEVOStrings.STR("Failed");
			_parentPopup.Invoke(((ModemConnectionPopup)_parentPopup)._connectionEventDelegate, objArr);
		}

		/// <summary>
		/// Runs on the UI thread. Shows the manual dial prompt and repaints the popup.
		/// </summary>
		private void ManualDialHandler(object sender, EventArgs e)
		{
			MessageDlg dlg = new MessageDlg(QUATEVOStrings.STR("Please dial now, then click OK"), 4, true, Parent.Bounds);
			dlg.ShowDialog();

			Refresh();
		}

		/// <summary>
		/// Runs on the UI thread through Invoke. Sets the flag that the animation loop checks at
		/// the end of its next tick, pauses 500 ms and then raises the event if anyone subscribed.
		/// </summary>
		private void ConnectionEventHandler(string result)
		{
			_stopAnimation = true;

			Thread.Sleep(500);

			if (NotifyConnectionPopupEvent != null)
			{
				NotifyConnectionPopupEvent(result);
			}
		}

		/// <summary>
		/// Draws the whole popup into _bitmap and copies it to the window, whatever region was
		/// invalidated. Progress words draw an animation frame plus the top line; cancelling and
		/// final states draw an outcome picture and clear the port and baud lines.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(_bitmap);
			Font f = new Font("Tahoma", 8.0f, FontStyle.Bold);
			Font f2 = new Font("Tahoma", 8.0f, FontStyle.Regular);
			
			if (_statusStr == QUATEVOStrings.STR("Connecting") ||
				_statusStr == QUATEVOStrings.STR("Dialing"))
			{
				// Each icon covers two positions: 1 and 2 show frame 1, 3 and 4 frame 2, up to 13
				// and 14 showing frame 7; any other value, such as 0, draws no icon.
				switch (_animationPosition)
				{
				case 1:
                    BaseGlobals.DrawIcon(g, _pos1Icon, 44, 60, false);
					break;
				case 2:
                    BaseGlobals.DrawIcon(g, _pos1Icon, 44, 60, false);
					break;
				case 3:
                    BaseGlobals.DrawIcon(g, _pos2Icon, 44, 60, false);
					break;
				case 4:
                    BaseGlobals.DrawIcon(g, _pos2Icon, 44, 60, false);
					break;
				case 5:
                    BaseGlobals.DrawIcon(g, _pos3Icon, 44, 60, false);
					break;
				case 6:
                    BaseGlobals.DrawIcon(g, _pos3Icon, 44, 60, false);
					break;
				case 7:
                    BaseGlobals.DrawIcon(g, _pos4Icon, 44, 60, false);
					break;
				case 8:
                    BaseGlobals.DrawIcon(g, _pos4Icon, 44, 60, false);
					break;
				case 9:
                    BaseGlobals.DrawIcon(g, _pos5Icon, 44, 60, false);
					break;
				case 10:
                    BaseGlobals.DrawIcon(g, _pos5Icon, 44, 60, false);
					break;
				case 11:
                    BaseGlobals.DrawIcon(g, _pos6Icon, 44, 60, false);
					break;
				case 12:
                    BaseGlobals.DrawIcon(g, _pos6Icon, 44, 60, false);
					break;
				case 13:
                    BaseGlobals.DrawIcon(g, _pos7Icon, 44, 60, false);
					break;
				case 14:
                    BaseGlobals.DrawIcon(g, _pos7Icon, 44, 60, false);
					break;
				}
                BaseGlobals.DrawString(g, _connectingStr, f, Color.Black, 11, 12, false);		
			}
			else if (_statusStr.IndexOf(QUATEVOStrings.STR("Cancelling"), 0) >= 0 ||
				_statusStr == QUATEVOStrings.STR("Connection failed!") ||
				_statusStr.IndexOf(QUATEVOStrings.STR("not available")) > 0 ||
				_statusStr == QUATEVOStrings.STR("You are connected!") ||
                _statusStr.StartsWith("WXERR"))
			{
				// Every state here except success draws the failure icon on top of the first
				// frame.
				if (_statusStr != QUATEVOStrings.STR("You are connected!"))
				{
					// red circle with white X
					if (_statusStr == QUATEVOStrings.STR("Cancelling"))
					{
                        BaseGlobals.DrawString(g, _connectingStr, f, Color.Black, 30, 30, false);
					}
					else if (_statusStr == QUATEVOStrings.STR("not available"))
					{
                        BaseGlobals.DrawString(g, _connectingStr, f, Color.Black, 45, 20, false);
                        BaseGlobals.DrawString(g, QUATEVOStrings.STR("not available"), f, Color.Black, 24, 34, false);
					}
					else
					{
                        BaseGlobals.DrawString(g, QUATEVOStrings.STR("Connection failed!"), f, Color.Black, 10, 30, false);
					}
					
					// Cleared here too, so the button hides in this same paint even if UpdateInfo
					// has not yet run.
					_showCancelBtn = false;
                    BaseGlobals.DrawIcon(g, _pos1Icon, 44, 60, false);
                    BaseGlobals.DrawIcon(g, _failureIcon, 34, 57, false);
				}
				else
				{
                    BaseGlobals.DrawString(g, QUATEVOStrings.STR("You are"), f, Color.Black, 38, 25, false);
                    BaseGlobals.DrawString(g, QUATEVOStrings.STR("Connected!"), f, Color.Black, 29, 38, false);
                    BaseGlobals.DrawIcon(g, _pos2Icon, 44, 60, false);
				}

				// erase these texts
				_portStr = _baudStr = "";

				if (!_showCancelBtn)
				{
					_cancelButton.Visible = false;
				}
			}
			
			// Empty strings are skipped, which is how clearing the port and baud texts removes
			// those lines.
			if (_portStr != "")
			{
                BaseGlobals.DrawString(g, _portStr, f2, Color.Black, 25, 27, false);
			}

			if (_baudStr != "")
			{
                BaseGlobals.DrawString(g, _baudStr, f2, Color.Black, 21, 40, false);
			}

			// The whole bitmap is copied, with ClientRectangle as the source area in pixels.
			e.Graphics.DrawImage(_bitmap, 0, 0, ClientRectangle, GraphicsUnit.Pixel);

			g.Dispose();
		}
	}
}
