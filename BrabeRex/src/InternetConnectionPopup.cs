/*
 * Shows a popup that connects to a device over the network on a worker thread while a second
 * thread animates an icon, then reports "Connected", "Failed" or "Cancelled". The constructor
 * copies the settings, loads the icon frames and starts both threads. The animation thread ticks
 * every 100 ms and uses Invoke to run UpdateHandler on the UI thread, which repaints the icon area
 * and sometimes calls UpdateInfo to refresh the text. The connection thread and the Cancel button
 * both write _statusStr and _animationPosition, which OnPaint reads. The connection thread
 * finishes by invoking ConnectionEventHandler, which stops the animation and raises
 * NotifyConnectionPopupEvent.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using WxCommunication;
using LorvoRa;
using QUATEVOProtocol;
using QUATEVOLanguage;

namespace BrabeRex
{
	/// <summary>
	/// Summary description for InternetConnectionPopup.
	/// </summary>
	public class InternetConnectionPopup : BaseDlgBox
	{
        #region Private Member Variables

        /// <summary>
        /// Localized status text. It is written by the connection thread and by CancelButtonClick,
        /// and read on the UI thread. Paint and UpdateInfo compare it with QUATEVOStrings.STR
        /// values, so it must only be set from STR.
        /// </summary>
        private string _statusStr;
        /// <summary>
        /// Last _statusStr that UpdateInfo acted on. UpdateInfo compares against it so that it only
        /// invalidates regions when something changed.
        /// </summary>
        private string _prevStatusStr;
        /// <summary>
        /// Either "Connecting" or "Cancelling" plus 0 to 3 trailing dots, rebuilt by UpdateInfo on
        /// each info tick.
        /// </summary>
        private string _connectingStr;
        private string _addressStr;
        private string _prevAddressStr;
        private string _portStr;
        private string _prevPortStr;
        private bool _stopAnimation;
        private bool _cancelConnection;
        private Thread _animationThread;
        private Thread _connectionThread;
        private Mutex _animationMutex;
        private Button _cancelButton;

        /// <summary>
        /// Current animation frame. It is 0 before the first tick, then cycles 1 to 7 (or 8 to 13
        /// if it is already above 7). The connection thread and Cancel set it to 6 so that the next
        /// tick reaches 7 and triggers a text refresh.
        /// </summary>
        private int _animationPosition;
        /// <summary>
        /// Dot count for _connectingStr. UpdateInfo cycles it 0, 1, 2, 3, 0.
        /// </summary>
        private int _ellipsisPosition;
        private Icon _pos1Icon;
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
        private Icon _failureIcon;
        /// <summary>
        /// Cleared once the device accepts the stop-push and SA messages, or once a final status is
        /// shown. OnPaint then hides the Cancel button.
        /// </summary>
        private bool _showCancelBtn;
        private WxCommPort.WxCommSettingsStruct _settings;
        /// <summary>
        /// Always this popup. The worker threads call Invoke through it so that the delegates run
        /// on the UI thread.
        /// </summary>
        private BaseDlgBox _parentPopup;
        public ConnectionEventDelegate _connectionEventDelegate;
        public UpdateDelegate _updateDelegate;

        /// <summary>
        /// Copy of the XC stop-push reply's PushStopped value. A value of 1 adds the "(push was
        /// disabled)" line to the connected display.
        /// </summary>
        private int _pushStopped;

        #endregion Private Member Variables

        #region Public Properties

        #region string PortString

        public string PortString
        {
            get { return _portStr; }
        }

        #endregion string PortString

        #region string StatusString

        public string StatusString
        {
            get { return _statusStr; }
        }

        #endregion string StatusString

        #endregion Public Properties

        #region Constructors and Destructor

        #region ConnectionPopup(WxCommPort.WxCommSettingsStruct setting)

        public InternetConnectionPopup(WxCommPort.WxCommSettingsStruct settings)
        {
            Width = 151;
            Height = 136;
            PaintBackgroundFirst = false;

            // Builds a fresh Network-type settings struct field by field instead of storing the
            // caller's struct, then forces both terminators to 13, the ASCII carriage return.
            _settings = new WxCommPort.WxCommSettingsStruct(CommType.Network);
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
            _settings._netAddress = settings._netAddress;
            _settings._portNum = settings._portNum;
            _settings._rxTerminator = 13;
            _settings._txTerminator = 13;

            _bitmap = new Bitmap(151, 136);
            _statusStr = QUATEVOStrings.STR("Connecting");
            _connectingStr = QUATEVOStrings.STR("Connecting");
            // The address and port labels are built once here. The connection thread later blanks
            // them, and OnPaint skips drawing empty labels.
            _addressStr = QUATEVOStrings.STR("Address") + ": " + _settings._netAddress.AddressString;
            _portStr = QUATEVOStrings.STR("Port") + ": " + _settings._portNum.Port.ToString();

            _prevStatusStr = "";
            _prevAddressStr = "";
            _prevPortStr = "";

            _showCancelBtn = true;

            Assembly assembly = Assembly.GetExecutingAssembly();

            Stream iconStream;
            iconStream = assembly.GetManifestResourceStream("BrabeRex.graphics.internetAnim.internetAnim1.ico");
            // Each frame is loaded from an embedded .ico at a requested size of 42×38. The failure
            // overlay uses 54×54.
            _pos1Icon = new Icon(iconStream, 42, 38);

            iconStream = assembly.GetManifestResourceStream("BrabeRex.graphics.internetAnim.internetAnim2.ico");
            _pos2Icon = new Icon(iconStream, 42, 38);

            iconStream = assembly.GetManifestResourceStream("BrabeRex.graphics.internetAnim.internetAnim3.ico");
            _pos3Icon = new Icon(iconStream, 42, 38);

            iconStream = assembly.GetManifestResourceStream("BrabeRex.graphics.internetAnim.internetAnim4.ico");
            _pos4Icon = new Icon(iconStream, 42, 38);

            iconStream = assembly.GetManifestResourceStream("BrabeRex.graphics.internetAnim.internetAnim5.ico");
            _pos5Icon = new Icon(iconStream, 42, 38);

            iconStream = assembly.GetManifestResourceStream("BrabeRex.graphics.internetAnim.internetAnim6.ico");
            _pos6Icon = new Icon(iconStream, 42, 38);

            iconStream = assembly.GetManifestResourceStream("BrabeRex.graphics.internetAnim.internetAnim7.ico");
            _pos7Icon = new Icon(iconStream, 42, 38);

            iconStream = assembly.GetManifestResourceStream("BrabeRex.graphics.internetAnim.internetAnim8.ico");
            _pos8Icon = new Icon(iconStream, 42, 38);

            iconStream = assembly.GetManifestResourceStream("BrabeRex.graphics.internetAnim.internetAnim9.ico");
            _pos9Icon = new Icon(iconStream, 42, 38);

            iconStream = assembly.GetManifestResourceStream("BrabeRex.graphics.internetAnim.internetAnim10.ico");
            _pos10Icon = new Icon(iconStream, 42, 38);

            iconStream = assembly.GetManifestResourceStream("BrabeRex.graphics.internetAnim.internetAnim11.ico");
            _pos11Icon = new Icon(iconStream, 42, 38);

            iconStream = assembly.GetManifestResourceStream("BrabeRex.graphics.internetAnim.internetAnim12.ico");
            _pos12Icon = new Icon(iconStream, 42, 38);

            iconStream = assembly.GetManifestResourceStream("BrabeRex.graphics.internetAnim.internetAnim13.ico");
            _pos13Icon = new Icon(iconStream, 42, 38);

            iconStream = assembly.GetManifestResourceStream("BrabeRex.graphics.failed.ico");
            _failureIcon = new Icon(iconStream, 54, 54);

            _cancelButton = new Button();
            // Bounds and font go through BaseGlobals.MultiAdjust, the same helper every
            // invalidated rectangle in this class uses, so the button lines up with the painted
            // content.
            _cancelButton.Bounds = BaseGlobals.MultiAdjust(new Rectangle(94, 111, 50, 18), true, true, false);
            _cancelButton.Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8F, FontStyle.Bold));
            _cancelButton.Text = QUATEVOStrings.STR("Cancel");
            _cancelButton.BackColor = Color.FromArgb(192, 192, 192);
            _cancelButton.Click += new EventHandler(CancelButtonClick);

            _parentPopup = this;
            _connectionEventDelegate = new ConnectionEventDelegate(ConnectionEventHandler);
            _updateDelegate = new UpdateDelegate(UpdateHandler);

            _animationPosition = 0;
            _ellipsisPosition = 0;
            _stopAnimation = false;
            _animationMutex = new Mutex();

            // The animation thread starts before the connection thread. Both run as soon as the
            // constructor reaches these lines.
            _animationThread = new Thread(new ThreadStart(AnimationThread));
            _animationThread.Start();

            _cancelConnection = false;
            _connectionThread = new Thread(new ThreadStart(ConnectionThread));
            _connectionThread.Start();

            Controls.Add(_cancelButton);

            UseCloseBtn = false;
        }

        #endregion ConnectionPopup(WxCommPort.WxCommSettingsStruct setting)

        #endregion Constructors and Destructor

        #region Change Notification Events

        #region ConnectionPopupEvent NotifyConnectionPopupEvent

        public delegate void ConnectionPopupEvent(string result);

        /// <summary>
        /// Raised at most once per connection attempt, on the UI thread, with the localized
        /// "Connected", "Failed" or "Cancelled". Nothing happens if there are no subscribers.
        /// </summary>
        public event ConnectionPopupEvent NotifyConnectionPopupEvent;

        #endregion ConnectionPopupEvent NotifyConnectionPopupEvent

        #endregion Change Notification Events

        #region Thread Functions

        #region void AnimationThread()

        private void AnimationThread()
        {
            // The mutex is held for the whole life of the loop and released only after
            // _stopAnimation ends it.
            _animationMutex.WaitOne();
            do
            {
                if (_stopAnimation)
                    break;

                Thread.Sleep(100);

                // The arguments (50, 53, 60, 58) are the icon rectangle passed to UpdateHandler.
                // args[4] chooses whether UpdateInfo also runs.
                object[] args = new object[5];
                args[0] = 50;
                args[1] = 53;
                args[2] = 60;
                args[3] = 58;
                bool needFullBitmapUpdate = true;

                // The next frame is computed from the current one. Starting from 0 the sequence is
                // 1, 2, …, 7, 1, 2, …, so frames 7 and 1 come on consecutive ticks and both
                // refresh the text.
                int animationPosition = _animationPosition + 1;

                if (_animationPosition <= 7)
                {
                    if (animationPosition > 7)
                        animationPosition = 1;

                    if (animationPosition == 1 ||
                        animationPosition == 7)
                    {
                        // special case, need larger update region;
                        args[4] = true;
                        // Invoke blocks this thread until UpdateHandler has finished on the UI
                        // thread. Each tick therefore takes at least 100 ms plus the paint time.
                        _parentPopup.Invoke(((InternetConnectionPopup)_parentPopup)._updateDelegate, args);
                        needFullBitmapUpdate = false;
                    }
                }
                else
                {
                    // The 8 to 13 cycle is used only when _animationPosition is already above 7.
                    // It wraps 13 back to 8, and frames 8 and 13 trigger the text refresh in the
                    // same way.
                    if (animationPosition > 13)
                        animationPosition = 8;

                    if (animationPosition == 8 ||
                        animationPosition == 13)
                    {
                        // special case, need larger update region;
                        args[4] = true;
                        _parentPopup.Invoke(((InternetConnectionPopup)_parentPopup)._updateDelegate, args);
                        needFullBitmapUpdate = false;
                    }
                }

                _animationPosition = animationPosition;

                // Ordinary frames repaint only the icon rectangle. Frames that already invoked
                // with updateInfo=true skip this second repaint.
                if (needFullBitmapUpdate)
                {
                    args[4] = false;
                    _parentPopup.Invoke(((InternetConnectionPopup)_parentPopup)._updateDelegate, args);
                }

            } while (!_stopAnimation);

            _animationMutex.ReleaseMutex();
        }

        #endregion void AnimationThread()

        #region void ConnectionThread()

        private void ConnectionThread()
        {
            // Reset so that the flag ends up true only when the S01 reply reports "Metric" later
            // in this thread.
            QUATEVODriver.MetricUnits = false;

            object[] args = new object[1];

            if (QUATEVODriver.IsOpen == false)
                QUATEVODriver.OpenPort(_settings);

            // If the port still cannot be opened, a pending cancel wins over failure. Each outcome
            // waits 2 to 2.5 s before reporting, which leaves the final text and icon on screen.
            if (QUATEVODriver.IsOpen == false)
            {
                if (_cancelConnection)
                {
                    Thread.Sleep(2000);

                    args[0] = QUATEVOStrings.STR("Cancelled");
                    _parentPopup.Invoke(((InternetConnectionPopup)_parentPopup)._connectionEventDelegate, args);
                    return;
                }

                _statusStr = QUATEVOStrings.STR("Connection failed!");
                // Frame 6 makes the next animation tick land on 7, which runs UpdateInfo and
                // redraws the failure state.
                _animationPosition = 6;

                Thread.Sleep(2500);

                args[0] = QUATEVOStrings.STR("Failed");
                _parentPopup.Invoke(((InternetConnectionPopup)_parentPopup)._connectionEventDelegate, args);
                return;
            }

            Thread.Sleep(1500);

            if (_cancelConnection)
            {
                Thread.Sleep(2000);

                args[0] = QUATEVOStrings.STR("Cancelled");
                _parentPopup.Invoke(((InternetConnectionPopup)_parentPopup)._connectionEventDelegate, args);
                return;
            }

            if (_cancelConnection)
            {
                Thread.Sleep(2000);

                args[0] = QUATEVOStrings.STR("Cancelled");
                _parentPopup.Invoke(((InternetConnectionPopup)_parentPopup)._connectionEventDelegate, args);
                return;
            }


            // Blanking the address and port makes UpdateInfo invalidate those areas on its next
            // run, so they disappear from the popup.
            _statusStr = QUATEVOStrings.STR("Connecting");
            _addressStr = "";
            _portStr = "";


			
			// Go ahead with all the standard initialization messages...
            B2_EnableMultidropIDResponseMsg b2Msg = new B2_EnableMultidropIDResponseMsg();
            // The B2 and B0 pair is sent three times and the replies are ignored. This loop does
            // not check for cancellation.
            B0_BroadcastRequestMultidropIDMsg b0Msg = new B0_BroadcastRequestMultidropIDMsg(B0_BroadcastRequestMultidropIDMsg.IDType.ID,
				B0_BroadcastRequestMultidropIDMsg.SlotSelect.SlotA);
            for (int i = 0; i < 3; i++)
            {

                b2Msg.Communicate();
                b0Msg.Communicate();

            }

            B20_DisableSimpleProtocolMsg b20Msg = new B20_DisableSimpleProtocolMsg();
            // Up to three B20 sends, 200 ms apart, that stop early if Cancel was pressed.
            for (int i = 0; i < 3; i++)
            {
                if (_cancelConnection)
                    break;

                b20Msg.Communicate();
                Thread.Sleep(200);
            }

            // On a private target network the B0 reply supplies the multidrop ID, and the driver
            // is then switched to the Primary target.
            if (_settings._targetNet == TargetNetwork.Private)
            {
                B0_BroadcastRequestMultidropIDMsg b0MsgNet = new B0_BroadcastRequestMultidropIDMsg(B0_BroadcastRequestMultidropIDMsg.IDType.ID,
                    B0_BroadcastRequestMultidropIDMsg.SlotSelect.SlotA);
                if (b0MsgNet.Communicate() == true)
                {
                    QUATEVODriver.MultidropID = b0MsgNet.MultidropID;
                    QUATEVODriver.TargetNet = TargetNetwork.Primary;
                }
            }

            X5_StopPushMsg x5Msg = new X5_StopPushMsg();
            XC_StopPushMsg xcMsg = new XC_StopPushMsg();
            SA_ConfigReservedMsg saMsg = new SA_ConfigReservedMsg();
            // SA gets two retries. Whether it succeeds decides between the connected path and the
            // restore-and-fail path below.
            saMsg.RequestPacket.Retries = 2;

            if (!_cancelConnection)
            {
                // The || short-circuits, so X5 is sent only when XC gets no reply.
                if (xcMsg.Communicate() == true ||
                    x5Msg.Communicate() == true)
                {
                    if (saMsg.Communicate() == true)
                    {
                        _showCancelBtn = false;
                        // The value is read from the XC message even when it was X5 that
                        // succeeded.
                        _pushStopped = xcMsg.PushStopped;

                        // A cancel arriving after SA succeeded still falls through to the restore
                        // block and reports "Cancelled", although the Cancel button is now hidden.
                        if (!_cancelConnection)
                        {
                            S8_DisableFirewallMsg s8Msg = new S8_DisableFirewallMsg();
                            // The firewall and unlock replies are ignored. The configuration
                            // queries below run whatever their results.
                            s8Msg.Communicate();

                            S8_UnlockMsg u1Msg = new S8_UnlockMsg();
                            u1Msg.RequestPacket.Retries = 3;
                            u1Msg.Communicate();

                            S0_GetConfigSettingsMsg s0Msg = new S0_GetConfigSettingsMsg();
                            // Each query updates the driver only when it gets a reply. Otherwise
                            // the driver keeps its earlier values.
                            if (s0Msg.Communicate() == true)
                            {
                                QUATEVODriver.MultidropID = s0Msg.MultiDropID;
                                QUATEVODriver.Serial = s0Msg.SerialNumber;
                                QUATEVODriver.Location = s0Msg.Location;
                                QUATEVODriver.Description = s0Msg.Description;
                            }

                            // Check for metric units
                            S01_GetConfigSettingsMsg s01Msg = new S01_GetConfigSettingsMsg();
                            if (s01Msg.Communicate() == true)
                            {
                                if (s01Msg.Units == "Metric")
                                    QUATEVODriver.MetricUnits = true;
                            }

                            SN0_GetADAlgorithmParametersMsg sn0Msg = new SN0_GetADAlgorithmParametersMsg();
                            if (sn0Msg.Communicate() == true)
                            {
                                QUATEVODriver._sensorSetupInfo = sn0Msg.GetSensorSetupInfo();
                            }

                            // The success text is set before the 2.5 s pause, so the animation
                            // thread shows it before the result is reported.
                            _statusStr = QUATEVOStrings.STR("You are connected!");
                            _animationPosition = 6;

                            Thread.Sleep(2500);

                            args[0] = QUATEVOStrings.STR("Connected");
                            _parentPopup.Invoke(((InternetConnectionPopup)_parentPopup)._connectionEventDelegate, args);
                            return;
                        }
                    }
                }
            }

            // Reached when the connection was cancelled, when stop-push or SA failed, or when a
            // cancel arrived after SA. Simple protocol and global push are re-enabled three times
            // each, 16 ms apart, before Cancelled or Failed is reported.
            B21_EnableSimpleProtocolMsg b21Msg = new B21_EnableSimpleProtocolMsg();
            for (int i = 0; i < 3; i++)
            {
                b21Msg.Communicate();
                Thread.Sleep(16);
            }

            B3_EnableGlobalPushMsg b3Msg = new B3_EnableGlobalPushMsg();
            for (int i = 0; i < 3; i++)
            {
                b3Msg.Communicate();
                Thread.Sleep(16);
            }

            // A cancel is still reported as "Cancelled" even though the device setup was
            // attempted. Only the absence of a cancel leads to "Failed".
            if (_cancelConnection)
            {
                Thread.Sleep(2000);

                args[0] = QUATEVOStrings.STR("Cancelled");
                _parentPopup.Invoke(((InternetConnectionPopup)_parentPopup)._connectionEventDelegate, args);
                return;
            }

            if (_cancelConnection)
            {
                Thread.Sleep(2000);

                args[0] = QUATEVOStrings.STR("Cancelled");
                _parentPopup.Invoke(((InternetConnectionPopup)_parentPopup)._connectionEventDelegate, args);
                return;
            }

            _statusStr = QUATEVOStrings.STR("Connection failed!");
            _animationPosition = 6;

            Thread.Sleep(2500);

            args[0] = QUATEVOStrings.STR("Failed");
            _parentPopup.Invoke(((InternetConnectionPopup)_parentPopup)._connectionEventDelegate, args);
        }


        #endregion void ConnectionThread()

        #endregion Thread Functions

        #region Private Member Functions

        #region void CancelButtonClick(Object sender, EventArgs e)

        /// <summary>
        /// Runs on the UI thread. It only sets a flag, which the connection thread polls between
        /// steps, so the result can arrive several seconds later. Setting frame 6 and resetting the
        /// dots makes the next tick show "Cancelling" from zero dots, and Refresh repaints at once.
        /// </summary>
        private void CancelButtonClick(Object sender, EventArgs e)
        {
            _cancelConnection = true;
            _cancelButton.Visible = false;
            _connectingStr = _statusStr = QUATEVOStrings.STR("Cancelling");
            _ellipsisPosition = 0;
            _animationPosition = 6;
            Refresh();
        }

        #endregion void CancelButtonClick(Object sender, EventArgs e)

        #region void ConnectionEventHandler(string result)

        public delegate void ConnectionEventDelegate(string result);

        /// <summary>
        /// Runs on the UI thread through Invoke. Setting _stopAnimation ends the animation loop at
        /// its next check. The 500 ms sleep blocks the UI thread before subscribers are notified.
        /// </summary>
        private void ConnectionEventHandler(string result)
        {
            _stopAnimation = true;
            Thread.Sleep(500);

            if (NotifyConnectionPopupEvent != null)
                NotifyConnectionPopupEvent(result);
        }

        #endregion void ConnectionEventHandler(string result)

        #region Update Functions



        private void UpdateInfo()
        {
            bool updateConnecting = false;
            bool updateCancelling = false;
            bool updateFailure = false;
            bool updateConnected = false;
            bool updateAddress = false;
            bool updatePort = false;
            // Each call advances the dots. For example, a value of 2 turns "Connecting" into
            // "Connecting..".
            _ellipsisPosition++;
            if (_ellipsisPosition > 3)
                _ellipsisPosition = 0;

            // The old text is saved before the rebuild so that a change in dots can be detected.
            // When the status is neither Connecting nor Cancelling, _connectingStr keeps its
            // dotted value and gets no further dots.
            string prevConnectingString = _connectingStr;
            if (_statusStr == QUATEVOStrings.STR("Connecting"))
                _connectingStr = QUATEVOStrings.STR("Connecting");
            if (_statusStr == QUATEVOStrings.STR("Cancelling"))
                _connectingStr = QUATEVOStrings.STR("Cancelling");

            if (_connectingStr == QUATEVOStrings.STR("Connecting") ||
                _connectingStr == QUATEVOStrings.STR("Cancelling"))
            {
                for (int i = 0; i < _ellipsisPosition; i++)
                    _connectingStr += ".";
            }

            // Regions are flagged only when the status changed, or when the dotted text changed
            // during Connecting or Cancelling.
            if (_prevStatusStr != _statusStr ||
                ((_statusStr == QUATEVOStrings.STR("Connecting") || _statusStr == QUATEVOStrings.STR("Cancelling")) && prevConnectingString != _connectingStr))
            {
                _prevStatusStr = _statusStr;

                if (_connectingStr != prevConnectingString)
                    updateConnecting = true;

                if (_statusStr == QUATEVOStrings.STR("Cancelling"))
                    updateCancelling = true;

                // This substring test matches only when "not available" appears after the first
                // character of the status.
                if (_statusStr == QUATEVOStrings.STR("Connection failed!") ||
                    _statusStr.IndexOf(QUATEVOStrings.STR("not available")) > 0)
                {
                    updateFailure = true;
                }
                if (_statusStr == QUATEVOStrings.STR("You are connected!"))
                    updateConnected = true;
            }
            // Final statuses flag the large regions on every info tick, not just on change, and
            // stop the Cancel button from being shown again.
            if (_statusStr == QUATEVOStrings.STR("Connection failed!") ||
                _statusStr == QUATEVOStrings.STR("You are connected!") ||
                _statusStr == QUATEVOStrings.STR("not available"))
            {
                updateFailure = true;
                _showCancelBtn = false;
            }

            if (_prevAddressStr != _addressStr)
            {
                updateAddress = true;
                _prevAddressStr = _addressStr;
            }

            if (_prevPortStr != _portStr)
            {
                updatePort = true;
                _prevPortStr = _portStr;
            }

            if (updateConnecting)
            {
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(40, 12, 78, 14), true, true, false));
            }

            if (updateCancelling || updateFailure || updateConnected)
            {
                // These three rectangles cover the status text lines and the icon area used by the
                // Cancelling, failed and connected displays.
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(10, 12, 178, 46), true, true, false));
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(10, 32, 178, 14), true, true, false));
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(50, 53, 60, 58), true, true, false));

                // The extra region holds the "(push was disabled)" line that OnPaint draws when
                // _pushStopped is 1.
                if (updateConnected && _pushStopped == 1)
                {
                    Invalidate(BaseGlobals.MultiAdjust(new Rectangle(10, 44, 70, 20), true, true, false));
                }
            }

            if (updateAddress)
            {
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(10, 27, 131, 14), true, true, false));
            }

            if (updatePort)
            {
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(29, 40, 67, 14), true, true, false));
            }

            // Update forces a synchronous paint, and only when at least one region was
            // invalidated.
            if (updateConnecting || updateCancelling || updateFailure || updateConnected || updateAddress || updatePort)
            {
                Update();
            }
        }

        public delegate void UpdateDelegate(int x, int y, int w, int h, bool updateInfo);

        /// <summary>
        /// The rectangle is scaled the same way as the others before invalidation. Update paints
        /// the icon immediately, before the text logic runs.
        /// </summary>
        private void UpdateHandler(int x, int y, int w, int h, bool updateInfo)
        {
            Invalidate(BaseGlobals.MultiAdjust(new Rectangle(x, y, w, h), true, true, false));
            Update();
            if (updateInfo)
                UpdateInfo();
        }

        #endregion Update Functions

        #endregion Private Member Functions

        #region Protected Member Functions

        #region void OnPaint(PaintEventArgs e)

        protected override void OnPaint(PaintEventArgs e)
        {
            // Everything is drawn onto the member bitmap, which is copied to the screen at the
            // end. The bitmap is kept between paints and is not cleared here.
            Graphics gc = Graphics.FromImage(_bitmap);
            Font boldFont = new Font("Tahoma", 8, FontStyle.Bold);
            Font regFont = new Font("Tahoma", 8, FontStyle.Regular);

            if (_statusStr == QUATEVOStrings.STR("Connecting"))
            {
                if (_statusStr == QUATEVOStrings.STR("You are connected!"))
                    _statusStr = QUATEVOStrings.STR("You are connected!");

                // Frames 1 to 13 pick the matching icon. Position 0, before the first tick, draws
                // no icon.
                switch (_animationPosition)
                {
                    case 1:
                        BaseGlobals.DrawIcon(gc, _pos1Icon, 60, 60, false);
                        break;

                    case 2:
                        BaseGlobals.DrawIcon(gc, _pos2Icon, 60, 60, false);
                        break;

                    case 3:
                        BaseGlobals.DrawIcon(gc, _pos3Icon, 60, 60, false);
                        break;

                    case 4:
                        BaseGlobals.DrawIcon(gc, _pos4Icon, 60, 60, false);
                        break;

                    case 5:
                        BaseGlobals.DrawIcon(gc, _pos5Icon, 60, 60, false);
                        break;

                    case 6:
                        BaseGlobals.DrawIcon(gc, _pos6Icon, 60, 60, false);
                        break;

                    case 7:
                        BaseGlobals.DrawIcon(gc, _pos7Icon, 60, 60, false);
                        break;

                    case 8:
                        BaseGlobals.DrawIcon(gc, _pos8Icon, 60, 60, false);
                        break;

                    case 9:
                        BaseGlobals.DrawIcon(gc, _pos9Icon, 60, 60, false);
                        break;

                    case 10:
                        BaseGlobals.DrawIcon(gc, _pos10Icon, 60, 60, false);
                        break;

                    case 11:
                        BaseGlobals.DrawIcon(gc, _pos11Icon, 60, 60, false);
                        break;

                    case 12:
                        BaseGlobals.DrawIcon(gc, _pos12Icon, 60, 60, false);
                        break;

                    case 13:
                        BaseGlobals.DrawIcon(gc, _pos13Icon, 60, 60, false);
                        break;
                }
                // Drawn at (40, 12), the origin of the rectangle UpdateInfo invalidates when the
                // dotted text changes.
                BaseGlobals.DrawString(gc, _connectingStr, boldFont, Color.Black, 40, 12, false);
            }
            else
            {
                // Cancelling is matched by substring, so the dotted form produced by
                // CancelButtonClick also lands here.
                if (_statusStr.IndexOf(QUATEVOStrings.STR("Cancelling"), 0) >= 0 ||
                    _statusStr == QUATEVOStrings.STR("Connection failed!") ||
                    _statusStr == QUATEVOStrings.STR("You are connected!"))
                {

                    if (_statusStr != QUATEVOStrings.STR("You are connected!"))
                    {
                        if (_statusStr == QUATEVOStrings.STR("Cancelling"))
                            BaseGlobals.DrawString(gc, _connectingStr, boldFont, Color.Black, 44, 30, false);
                        else
                            BaseGlobals.DrawString(gc, QUATEVOStrings.STR("Connection failed!"), boldFont, Color.Black, 24, 30, false);

                        if (_statusStr != QUATEVOStrings.STR("You are connected"))
                        {
                            // Cancelled and failed states draw frame 1 with the failure icon
                            // overlaid, slightly offset from the usual (60, 60).
                            BaseGlobals.DrawIcon(gc, _pos1Icon, 57, 60, false);
                            BaseGlobals.DrawIcon(gc, _failureIcon, 49, 53, false);
                        }
                    }
                    else
                    {
                        // The connected display adds the push-disabled note when the XC reply
                        // reported 1, then shows the last frame.
                        if (_pushStopped == 1)
                        {
                            BaseGlobals.DrawString(gc, QUATEVOStrings.STR("You are connected!"), boldFont, Color.Black, 18, 32, false);
                            BaseGlobals.DrawString(gc, QUATEVOStrings.STR("(push was disabled)"), regFont, Color.Black, 25, 44, false);
                        }
                        else
                        {
                            BaseGlobals.DrawString(gc, QUATEVOStrings.STR("You are connected!"), boldFont, Color.Black, 18, 32, false);
                        }
                        BaseGlobals.DrawIcon(gc, _pos13Icon, 60, 60, false);
                    }

                    // Clearing the labels while painting is what makes UpdateInfo detect an
                    // address or port change on its next run.
                    _addressStr = _portStr = "";

                    // The button is hidden here instead of in the connection thread, because this
                    // code runs on the UI thread.
                    if (!_showCancelBtn)
                        _cancelButton.Visible = false;
                }
            }

            if (_addressStr != "")
            {
                BaseGlobals.DrawString(gc, _addressStr, regFont, Color.Black, 10, 27, false);
            }

            if (_portStr != "")
            {
                BaseGlobals.DrawString(gc, _portStr, regFont, Color.Black, 29, 40, false);
            }

            // Copies the region of the bitmap equal to the client rectangle onto the screen at the
            // origin.
            e.Graphics.DrawImage(_bitmap,
                0,
                0,
                ClientRectangle,
                GraphicsUnit.Pixel);

            gc.Dispose();
        }

        #endregion void OnPaint(PaintEventArgs e)

        #endregion Protected Member Functions
    }
}
