/*
 * Runs the two-phase automatic radar configuration screen. A background thread polls the sensor
 * for tracker data and its mode, and sends mode changes. A 40 ms UI timer applies confirmed mode
 * changes, hands new tracker snapshots to the roadway control and shows errors. Button presses
 * only store a pending request in _newUserMode under _modeMutex; the thread sends it and copies it
 * into _sensorMode, and the timer then calls PlaySensor, PauseSensor or StopSensor to move
 * _userMode. Elapsed calibration time lives in _countDown and is saved to the registry on pause
 * and close, and painting goes through an offscreen bitmap.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using QUATEVOProtocol;
using QUATEVOLanguage;
using LorvoRa;
using Bitmap = System.Drawing.Bitmap;
using Font = System.Drawing.Font;
using Graphics = System.Drawing.Graphics;
using Icon = System.Drawing.Icon;
using Timer = System.Windows.Forms.Timer;

namespace QUATEVOJobs
{
	public class AutoRadarCfgForm : BaseForm 
	{
		// Private constants
		private const String ResourcePath = "QUATEVOJobs.SensorConfigJob.Graphics.";
		/// <summary>
		/// Holds ShowScale, HideDetails and Time under HKEY_CURRENT_USER. Time is "0",
		/// minutes:seconds written on pause, or a yyyy-MM-dd-HH-mm-ss start time written on close,
		/// and SetupTimerVars reads all three forms.
		/// </summary>
		private const String RegistryPath = @"Software\OBDELIN\SSMAdvance\Auto-Config";
		// Controls
		private Button _closeBtn;
		/// <summary>
		/// Each button has a normal and an active icon. A pressed button is drawn with its normal
		/// icon shifted one pixel down and right.
		/// </summary>
		private Icon _barIcon;
		private Icon _playIcon;
		private Icon _playingIcon;
		private Icon _stopIcon;
		private Icon _stoppedIcon;
		private Icon _pauseIcon;
		private Icon _pausedIcon;
		/// <summary>
		/// Mode last read from the sensor, or the mode the data thread last tried to set, with -1
		/// until known. The data thread writes it and the timer compares against it.
		/// </summary>
		private int _sensorMode;
		/// <summary>
		/// Mode the screen shows and the buttons act on. It changes in the constructor and on the
		/// timer tick, either directly or through PlaySensor, PauseSensor and StopSensor.
		/// </summary>
		private int _userMode;
		/// <summary>
		/// Pending mode request, with -1 meaning none. Every write after construction holds
		/// _modeMutex, because both the UI and the data thread change it.
		/// </summary>
		private int _newUserMode;
		/// <summary>
		/// Set when either initial query fails. The constructor then returns before creating the
		/// timer, the roadway and the thread.
		/// </summary>
		private Boolean _loadFailure;
		private Boolean _hideDetails;
		private Boolean _showScale;
		/// <summary>
		/// Press flags: each is set on mouse down inside its hit area, and its action runs only if
		/// the mouse is released inside the same area.
		/// </summary>
		private Boolean _showHideClick;
		private Boolean _showHideScaleClick;
		private Boolean _playClicked;
		private Boolean _pauseClicked;
		private Boolean _stopClicked;
		/// <summary>
		/// Set by the data thread when a mode change fails, then shown and cleared by the timer
		/// tick. While it is set, the thread stops requesting tracker data.
		/// </summary>
		private Boolean _error;
		private String _errorString;
		// Data collection
		private Thread _dataThread;
		/// <summary>
		/// Stop handshake: Dispose and FormClosing set _killDataThread, and the thread checks it
		/// between steps and sets _dataThreadKilled as its last action.
		/// </summary>
		private Boolean _dataThreadKilled;
		private Boolean _killDataThread;
		private Timer _dataTimer;
		/// <summary>
		/// Elapsed calibration time, counting up from _oldTime, rather than time remaining.
		/// </summary>
		private TimeSpan _countDown;
		private DateTime _oldTime;
		private DateTime _newTime;
		private Boolean _userStoppedIt;
		private Boolean _changesMade;
		/// <summary>
		/// _trackers is the newest snapshot from the data thread, which the timer takes and nulls
		/// under _trackerMutex. _paintTrackers is the snapshot handed to the roadway.
		/// </summary>
		private Tracker[] _trackers;
		private Tracker[] _paintTrackers;
		private Mutex _trackerMutex;
		private Mutex _modeMutex;
		private DataSelectorMenu _trackerMenu;
		private AutoRoadwayCtrl _roadway;
		private Double _pixels;
		/// <summary>
		/// Keeps the response from the initial settings query, whose payload becomes the template
		/// for the settings write at the start of phase 1.
		/// </summary>
		private S01_GetConfigSettingsMsg _pgaMsg;
		private S02_GetConfigSettingsMsg _config2Msg;
		private Mutex _pgaMutex;
		private Mutex _config2Mutex;

		// Constructors
		public AutoRadarCfgForm(ref Form parent, Point pos, Boolean startIcon, Boolean taskbar, Boolean sip) : base(ref parent, pos, startIcon, taskbar, sip) 
		{
			var assembly = System.Reflection.Assembly.GetExecutingAssembly();

			// Load icons
			var stream = assembly.GetManifestResourceStream(ResourcePath + "config.ico");
			// The same resource is opened twice because each Icon is built from its own stream:
			// 32x32 for the form and 16x16 for IconCE.
			var icon = new Icon(stream, 32, 32);
		    Icon = icon;
			stream = assembly.GetManifestResourceStream(ResourcePath + "config.ico");
			IconCE = new Icon(stream, 16, 16);
			this.Text = QUATEVOStrings.STR("2. Automatic Radar Configuration");

			// Set up main form
			ShowTitleBar = true;
			// Passed to the roadway control; the Extended edition uses a smaller value.
			_pixels = 2.0;
			if (QUATEVODriver._sensorEdition == "Extended")
				_pixels = 1.36;
			// Create variables
			stream = assembly.GetManifestResourceStream(ResourcePath + "indent.ico");
			_barIcon = new Icon(stream, 234, 27);
			stream = assembly.GetManifestResourceStream(ResourcePath + "play.ico");
			_playIcon = new Icon(stream, 23, 23);
			stream = assembly.GetManifestResourceStream(ResourcePath + "playing.ico");
			_playingIcon = new Icon(stream, 23, 23);
			stream = assembly.GetManifestResourceStream(ResourcePath + "stop.ico");
			_stopIcon = new Icon(stream, 23, 23);
			stream = assembly.GetManifestResourceStream(ResourcePath + "stopped.ico");
			_stoppedIcon = new Icon(stream, 23, 23);
			stream = assembly.GetManifestResourceStream(ResourcePath + "pause.ico");
			_pauseIcon = new Icon(stream, 23, 23);
			stream = assembly.GetManifestResourceStream(ResourcePath + "paused.ico");
			_pausedIcon = new Icon(stream, 23, 23);

			// Grab some user settings
			var reg = new BaseRegistry(BaseGlobals.FullFramework);
			// Only the exact string "true" turns the scale on; any other stored value leaves it
			// off.
			if (reg.GetString(BaseRegistry.HKEY_CURRENT_USER, RegistryPath, "ShowScale") == "true")
				_showScale = true;

			// Set up buttons
			var font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8.0F, FontStyle.Bold), true, true);
			_closeBtn = new Button();
			_closeBtn.Text = QUATEVOStrings.STR("Close");
			_closeBtn.Font = font;
			_closeBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(3, 276, 54, 17), true, true, true);
			_closeBtn.BackColor = Color.LightGray;
			_closeBtn.Click += new EventHandler(CloseBtnClick);
			Controls.Add(_closeBtn);
			// This color is also the fill DrawStopbarScale uses for labels crossing the details
			// box's bottom edge, so the two must match.
			this.BackColor = Color.FromArgb(213, 196, 98);

			_trackerMutex = new Mutex();
			_modeMutex = new Mutex();

			// Set up form and get mode
            this.Closing += new System.ComponentModel.CancelEventHandler(FormClosing);
			// -1 means no mode known or requested. Both the data thread and the timer test for
			// values below zero.
			_newUserMode = -1;
			_userMode = -1;
			_sensorMode = -1;
			_userStoppedIt = false;
			Cursor.Current = Cursors.WaitCursor;
			_loadFailure = false;
			_pgaMsg = new S01_GetConfigSettingsMsg();
			_pgaMsg.RequestPacket.Retries = 0;
			_pgaMutex = new Mutex();
			_config2Mutex = new Mutex();
			// Both initial queries must succeed. The settings response is later reused as a write
			// template, and the mode seeds both _sensorMode and _userMode.
			if (_pgaMsg.Communicate() == false) {
				_loadFailure = true;
			}
			var mode = new S6_GetModeMsg();
			if (mode.Communicate() == true) {
				_sensorMode = (int)mode.Mode;
				_userMode = _sensorMode;
			}
			else {
				_loadFailure = true;
			}
			// On failure a dialog is shown and construction stops, so callers should check
			// LoadFailure. Dispose skips its thread wait in this case, since no thread was started
			// and the wait on _dataThreadKilled would never end.
			if (_loadFailure == true) {
				Cursor.Current = Cursors.Default;
				Cursor.Current = Cursors.Default;
				var md = new MessageDlg(QUATEVOStrings.STR("Failed to query current configuration status!"), 4, true, ActualBounds, 0, 175, 100) {
				    Text = QUATEVOStrings.STR("Query failed..."),
				    Icon = IconCE
				};
				md.ShowDialog();
				return;
			}
			Cursor.Current = Cursors.Default;
			// Each tick disables the timer first and re-enables it last, so 40 ms is the gap
			// between ticks rather than a fixed rate, and ticks never overlap while a modal dialog
			// pumps messages.
			_dataTimer = new Timer();
			_dataTimer.Interval = 40;
			_dataTimer.Tick += new EventHandler(DataTimerTick);
			// Restores elapsed time from the registry before the first tick.
			SetupTimerVars();

			// Set up controls
			_roadway = new AutoRoadwayCtrl(QUATEVODriver._sensorSetupInfo._distanceToStopBar, false, _pixels);
			_roadway.Bounds = BaseGlobals.MultiAdjust(new Rectangle(73, 1, 75, 267), true, true, true);
			_roadway.OpenDataSelectorMenu += new RoadwayCtrl.RoadwaySelectorEvent(OpenTrackerMenu);
			_roadway.FilterMultiSelector = true;
			_roadway.FilterQCountSelector = true;
			_roadway.FilterPrioritySelector = true;
			if (QUATEVODriver._sensorEdition != "Extended")
				_roadway.FilterDiscoverySelector = true;
			_roadway.MouseDown += new MouseEventHandler(RoadwayMouseDown);
			if (_hideDetails == false) {
				// Marks the details box rows (y 44, height 94, as drawn in OnPaint) on the
				// roadway. At construction _hideDetails still holds its default of false.
				_roadway.AreaSelected = new Rectangle(0, 44, _roadway.Width + 2, 94);
			}
			Controls.Add(_roadway);

			// Do first query, then spin
			_config2Msg = null;
			// The thread is started before the timer is enabled, and the thread clears the kill
			// flags itself on entry.
			_dataThread = new Thread(new ThreadStart(DataThread));
			_dataThreadKilled = false;
			_dataThread.Start();
			_dataTimer.Enabled = true;
		}

	    // Destructor
        protected override void Dispose(bool disposing) 
		{
			// Signals the thread, stops the timer and polls every 100 ms until the thread reports
			// it has exited.
			if (_loadFailure == false) {
				_killDataThread = true;
				_dataTimer.Enabled = false;
				while (_dataThreadKilled == false)
					Thread.Sleep(100);
				_dataThread = null;
			}
			base.Dispose(disposing);
		}

		// Public
		public Boolean ChangesMade 
		{
			get {
				// True only when the thread has completed a successful switch to Idle and the
				// screen currently shows Idle.
				return (_changesMade && (_userMode == (int)S6_GetModeMsg.SensorMode.Idle) && (_changesMade == true));
			}
		}

		public Boolean LoadFailure 
		{
			get {
				return _loadFailure;
			}
		}

		// Private
		private void DataTimerTick(Object sender, EventArgs e) 
		{
			// Disable timer but allow the rest of this function to execute
			_dataTimer.Enabled = false;

			// Update countdown timer
			if ((_userMode == (int)S6_GetModeMsg.SensorMode.Calibrating_Phase1) || (_userMode == (int)S6_GetModeMsg.SensorMode.Calibrating_Phase2)) {
				// Elapsed time advances only while calibrating. The invalidated rectangle covers
				// the time text drawn at (2, 20).
				AdjustCountDown();
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(2, 20, 62, 30), true, true, true));
			}

			// Update mode
			if ((_newUserMode >= 0) && (_newUserMode != _userMode) && (_newUserMode == _sensorMode)) {
                // A request is shown only after the data thread has sent it and copied it into
                // _sensorMode, so the screen follows the sensor. For example, pause in phase 1
                // sets _newUserMode to Pause; once the thread sends it and sets _sensorMode to
                // Pause, this tick calls PauseSensor, which shows Pause and clears the request.
                if ((_newUserMode == (int) S6_GetModeMsg.SensorMode.Calibrating_Phase1) ||
                    (_newUserMode == (int) S6_GetModeMsg.SensorMode.Calibrating_Phase2)) {
					// For phase 2, _userMode is set first so PlaySensor takes its phase-2 branch
					// and restarts the count. For phase 1, PlaySensor resumes from _countDown when
					// coming out of Pause, or starts from zero when coming from Idle.
					if (_newUserMode == (int)S6_GetModeMsg.SensorMode.Calibrating_Phase2)
						_userMode = (int)S6_GetModeMsg.SensorMode.Calibrating_Phase2;
					PlaySensor();
				}
				if (_newUserMode == (int)S6_GetModeMsg.SensorMode.Pause)
					PauseSensor();
				if (_newUserMode == (int)S6_GetModeMsg.SensorMode.Idle)
					StopSensor();
			}

			// Update tracker data on display
			if (_trackers != null) {
				// The array is taken and nulled under _trackerMutex, so each snapshot reaches the
				// roadway once and the thread's next write starts a new one.
				_trackerMutex.WaitOne();
				_paintTrackers = _trackers;
				_trackers = null;
				_trackerMutex.ReleaseMutex();
				_roadway.UpdateTrackers(_paintTrackers);
			}

			// Display error messages
			if (_error == true) {
				// The flag is cleared before the modal dialog opens, so the data thread may resume
				// tracker requests while the dialog is shown. An empty message falls back to the
				// mode-query text.
				_error = false;
				if ((_errorString == "") || (_errorString == null)) {
					_errorString = QUATEVOStrings.STR("Failure to query sensor's mode.");
				}
				Cursor.Current = Cursors.Default;
				var md = new MessageDlg(_errorString, 4, true, ActualBounds) {
				    Text = QUATEVOStrings.STR("Error..."),
				    Icon = IconCE
				};
				md.ShowDialog();
				_errorString = "";
				// Repaints the button strip once the dialog has closed.
				Invalidate(BaseGlobals.MultiAdjust(new Rectangle(135, 270, 100, 25), true, true, true));
			}

			// Paint changes in data area
			Update();

			_dataTimer.Enabled = true;
		}

		/// <summary>
		/// Loops until _killDataThread is set. Each pass fetches tracker data unless disabled or an
		/// error is pending, queries the mode once every 25 passes, then sends any pending mode
		/// request.
		/// </summary>
		private void DataThread() 
		{
			try {
				_killDataThread = false;
				_dataThreadKilled = false;
				// counter gates the mode query. It is 0 on the first pass, climbs to 25 and wraps,
				// and is reset to 0 after every send so the next pass re-reads the sensor's mode.
				var counter = 0;
				var uMode = -1;
				for ( ; ; ) {
					// Check for kill command
					if (_killDataThread == true)
						break;

					// Tracker data
					Boolean commFailure = false;
					// Tracker requests are skipped while the roadway's data type is disabled or an
					// error is waiting to be shown.
					if ((_roadway.CurrentTrackerDataType != TrackerDataType.disabled) && (_error == false)) {
						var msg = new XU0_TrackFileMsg(0, 0, 0);
						if (msg.Communicate() == true) {
							_trackerMutex.WaitOne();
							_trackers = msg.Trackers;
							_trackerMutex.ReleaseMutex();
						}
						else {
							// Only this error code counts as a communication failure. It also
							// suppresses this pass's mode query and makes any mode send on this
							// pass be treated as failed.
							if (msg.LastError == 1004) {
								commFailure = true;
							}
						}
					}

					// Check for kill command
					if (_killDataThread == true)
						break;

					// Get mode
					if ((counter == 0) && (commFailure == false)) {
						var msg = new S6_GetModeMsg();
						if (msg.Communicate() == true) {
							_sensorMode = (int)msg.Mode;
							_modeMutex.WaitOne();
							uMode = _newUserMode;
							_modeMutex.ReleaseMutex();

							// Update sensor mode if a resume was requested or we just connected to a
							// sensor that restarted its mode
							if ((uMode == (int)S6_GetModeMsg.SensorMode.PauseResume) || (_userMode <= 0 && _sensorMode > 0)) {
								_modeMutex.WaitOne();
								uMode = _newUserMode = _sensorMode;
								_modeMutex.ReleaseMutex();
							}
						}
						else {
							commFailure = true;
						}
					}

					// Check for kill command
					if (_killDataThread == true)
						break;

					// Update modes
					counter++;
					// Re-reads the request, because the UI may have changed it since the mode
					// query.
					_modeMutex.WaitOne();
					uMode = _newUserMode;
					_modeMutex.ReleaseMutex();
                    // A non-negative request that differs from _sensorMode is sent; a phase 1
                    // request first adjusts the radio settings.
                    if ((uMode != _sensorMode) && (uMode >= 0)) {
						SD_SetModeMsg.SensorMode newMode = SD_SetModeMsg.SensorMode.Idle;
						switch (uMode) {
							case (int)S6_GetModeMsg.SensorMode.Calibrating_Phase1:
								// Phase 1 start reads the second settings block and derives a PGA
								// value from RFChannel. Channels up to 7 map to Deg and 8–15 to
								// E_F; 16–23 leave the PGA unwritten, and anything above 23 fails
								// the start. For example, RFChannel 10 writes E_F, then requests
								// phase 1.
								_config2Msg = new S02_GetConfigSettingsMsg();
								Cursor.Current = Cursors.WaitCursor;
								_config2Mutex.WaitOne();
								var status = _config2Msg.Communicate();
								_config2Mutex.ReleaseMutex();
								Cursor.Current = Cursors.Default;
								var pga = -1;
								if (status == true) {
									if (_config2Msg.RFChannel <= 23) {
										if (_config2Msg.RFChannel <= 7) {
											pga = (int)S01_GetConfigSettingsMsg.PGA_Control_type.Deg;
										}
										else if (_config2Msg.RFChannel <= 15) {
											pga = (int)S01_GetConfigSettingsMsg.PGA_Control_type.E_F;
										}
										else {
											pga = -1;
										}
									}
									else {
										status = false;
									}
								}
								if ((status == true) && (pga != -1)) {
									// The write reuses the payload of the constructor's settings
									// query, changing PGAControl.
									var pgaMsg = new S11_SetConfigSettingsMsg(_pgaMsg.ResponsePacket.Payload);
									pgaMsg.PGAControl = pga;
									Cursor.Current = Cursors.WaitCursor;
									_pgaMutex.WaitOne();
									status = pgaMsg.Communicate();
									_pgaMutex.ReleaseMutex();
									Cursor.Current = Cursors.Default;
								}
								// A failed settings read or write marks the pass as failed, so the
								// mode send below is skipped and the request reverted.
								if (status == false) {
									commFailure = true;
								}
								// The message is set before the send, so the timer has the right
								// text if this attempt fails.
								_errorString = QUATEVOStrings.STR("Unable to restart auto configuration.");
								newMode = SD_SetModeMsg.SensorMode.Calibrating_Phase1;
								// If the sensor reports Pause, the phase 1 request is sent as
								// PauseResume instead.
								if (_sensorMode == (int)S6_GetModeMsg.SensorMode.Pause) {
									newMode = SD_SetModeMsg.SensorMode.PauseResume;
									_errorString = QUATEVOStrings.STR("Unable to resume auto configuration.");
								}
								break;
							case (int)S6_GetModeMsg.SensorMode.Idle:
								newMode = SD_SetModeMsg.SensorMode.Idle;
								_errorString = QUATEVOStrings.STR("Unable to stop auto configuration.");
								break;
							case (int)S6_GetModeMsg.SensorMode.Pause:
								newMode = SD_SetModeMsg.SensorMode.Pause;
								_errorString = QUATEVOStrings.STR("Unable to pause auto configuration.");
								break;
							case (int)S6_GetModeMsg.SensorMode.PauseResume:
								newMode = SD_SetModeMsg.SensorMode.PauseResume;
								_errorString = QUATEVOStrings.STR("Unable to resume auto configuration.");
								break;
						}
						// newMode stays Idle for any request value the switch does not list.
						var msg = new SD_SetModeMsg();
						msg.Mode = newMode;
						// On failure the request is rolled back to the shown mode and _error
						// raises the dialog. A successful stop sets _changesMade for ChangesMade.
						if ((commFailure == true) || (msg.Communicate() == false)) {
							_error = true;
							_modeMutex.WaitOne();
							uMode = _newUserMode = _userMode;
							_modeMutex.ReleaseMutex();
						}
						else if (uMode == (int)S6_GetModeMsg.SensorMode.Idle) {
							_changesMade = true;
						}
						// _sensorMode takes the sent or rolled-back mode so the timer can match
						// it, and counter 0 forces a fresh mode query on the next pass.
						_sensorMode = uMode;
						counter = 0;
					}
					else if (uMode < 0) {
						// With no request pending, the request is set to the sensor's mode. The
						// timer can then bring the screen in line when that mode differs from
						// _userMode.
						_modeMutex.WaitOne();
						uMode = _newUserMode = _sensorMode;
						_modeMutex.ReleaseMutex();
					}

					// Check for kill command
					if (_killDataThread == true)
						break;

					// Sleep then update counter
					Thread.Sleep(10);
					// Wraps after 25 passes. Each pass sleeps 10 ms on top of its message round
					// trips.
					if (counter == 25)
						counter = 0;
				}
			}
            catch {
            }
			// Any exception ends the loop silently and still reaches this flag, so the wait in
			// Dispose finishes.
			_dataThreadKilled = true;
		}

		/// <summary>
		/// Draws the distance scale beside the roadway: the stop-bar distance at baseline y 243,
		/// and labelled ticks every 50 units above it with half-ticks between. Parts inside the
		/// shown details box are drawn in a faded color.
		/// </summary>
		private void DrawStopbarScale(ref Graphics g)
		{
			var font = new Font("Tahoma", 8.0F, FontStyle.Bold);

			// Set up display clip area
			var clip = new Rectangle(3, 44, 227, 94);

			// Set up vars
			var cnt = QUATEVODriver._sensorSetupInfo._distanceToStopBar;
			var unit = 0;
			// Labels show absolute distances. In metric mode the value is multiplied by 0.3048
			// (feet to meters) and shown with one decimal.
			var val = (Math.Abs(cnt)).ToString();
			if(QUATEVODriver.MetricUnits)
				val = (String.Format("{0:0.0}", (Math.Abs(cnt) * .3048F)));
			var x = 155;
			if (BaseGlobals.FullFramework == false)
				x += 3;
            var y = 243;

			// Display zero
			BaseGlobals.DrawLine(g, Color.Black, 148, y, 152, 243, true);
			BaseGlobals.DrawString(g, val, font, Color.Black, x, (y - 7), true);

			// Calculate first tick pt
			var til = Math.Abs(QUATEVODriver._sensorSetupInfo._distanceToStopBar) % 50;
			var perPixel = 2.5;
			if (QUATEVODriver._sensorEdition == "Extended")
				perPixel = 3.7;
            // These branches set cnt one step before the first labelled tick and move y up to that
            // tick. Traveling counts by +50: with a distance of -120, til is 20, cnt becomes -150
            // and y moves up 20/2.5 = 8 px to 235, so the first label, 100, sits 8 px above the
            // baseline.
            if (QUATEVODriver._sensorSetupInfo._beamDirection == SensorSetupInfo.BeamDirection.Traveling) {
				unit = 50;
				if (QUATEVODriver._sensorSetupInfo._distanceToStopBar < 0) {
					cnt = (-1 * (50 - til)) + (QUATEVODriver._sensorSetupInfo._distanceToStopBar);
					if (cnt < QUATEVODriver._sensorSetupInfo._distanceToStopBar)
                        y = (int)(y - (til / perPixel));
					// A distance on a multiple of 50 already sits on a tick, so the start moves a
					// full step up and the first label is the next multiple.
					if (til == 0) {
						cnt += unit;
						if (QUATEVODriver._sensorEdition == "Extended")
							y -= 13;
						else
							y -= 20;
					}
				}
				else {
					// With a distance of 120: til is 20 and cnt is 100, y moves up 30/2.5 = 12 px
					// to 231, and the first label, 150, is drawn there.
					cnt = (QUATEVODriver._sensorSetupInfo._distanceToStopBar - til);
					if (cnt < QUATEVODriver._sensorSetupInfo._distanceToStopBar)
                        y -= (int)((50 - til) / perPixel);
					if (til == 0)
                        y = (int)(y - (unit / perPixel));
				}
			}
			else {
				// Other beam directions count by -50. For example, a distance of 120 gives cnt 150
				// and y 235, so the first label is 100, 8 px above the baseline.
				unit = -50;
				if (QUATEVODriver._sensorSetupInfo._distanceToStopBar < 0) {
					cnt = (QUATEVODriver._sensorSetupInfo._distanceToStopBar + til);
					if (cnt > QUATEVODriver._sensorSetupInfo._distanceToStopBar)
                        y -= (int)((50 - til) / perPixel);
					if (til == 0) {
						if (QUATEVODriver._sensorEdition == "Extended")
							y -= 13;
						else
							y -= 20;
					}
				}
				else {
					cnt = (QUATEVODriver._sensorSetupInfo._distanceToStopBar + (50 - til));
					if (cnt > QUATEVODriver._sensorSetupInfo._distanceToStopBar)
                        y -= (int)(til / perPixel);
					if (til == 0) {
						cnt += unit;
						if (QUATEVODriver._sensorEdition == "Extended")
							y -= 13;
						else
							y -= 20;
					}
				}
			}
			// Extended draws more ticks at its smaller spacing.
			var numTicks = 12;
			if (QUATEVODriver._sensorEdition == "Extended")
				numTicks = 18;
			var prevNext = 243;
			for (var i = 0; i < numTicks; i++) {
				cnt += unit;
				val = (Math.Abs(cnt)).ToString();
                if (QUATEVODriver.MetricUnits)
					val = (String.Format("{0:0.0}", (Math.Abs(cnt) * .3048F)));
				var wid = (Int32)(g.MeasureString(val, font)).Width;
				var hgt = (Int32)(g.MeasureString(val, font)).Height;
                // Tick i sits 20 px (13.34 px for Extended) above the previous one. y1 is the
                // label top, 7 px above its tick.
                var y1 = (y - 7 - (i * 20));
                var y2 = y - (i * 20);
                if (QUATEVODriver._sensorEdition == "Extended") {
                    y1 = (int)(y - 7 - (i * 13) - (.34 * i));
                    y2 = (int)(y - (i * 13) - (.34 * i));
                }
                // diff is the rounded midpoint between this tick and the previous one (the
                // baseline for the first), where the half-tick goes. For y2 = 235 after 243, diff
                // is 239.
                var diff = y2 + (int)(((prevNext - y2) / 2.0) + .5);
				prevNext = y2;
				// Labels are clamped here so the topmost ones stay partly visible.
				if (y1 < -2)
					y1 = -2;
				// A label inside the shown details box is drawn faded, and its ticks are redrawn
				// black wherever they fall outside the box.
				if ((_hideDetails == false) && (clip.Contains(155, y1))) {
					BaseGlobals.DrawLine(g, Color.FromArgb(176, 174, 132), 148, y2, 152, y2, true);
					BaseGlobals.DrawLine(g, Color.FromArgb(176, 174, 132), 148, diff, 149, diff, true);
					if (!clip.Contains(148, diff))
						BaseGlobals.DrawLine(g, Color.Black, 148, diff, 149, diff, true);
					if (!clip.Contains(148, y2))
						BaseGlobals.DrawLine(g, Color.Black, 148, y2, 152, y2, true);
					BaseGlobals.DrawString(g, val, font, Color.FromArgb(176, 174, 132), x, y1, true);
					// A label straddling the box's bottom edge is redrawn into a bitmap filled
					// with the form background and placed at the box bottom, so its lower part
					// shows black. It is skipped when the label top is 10 px or more above that
					// edge.
					if ((clip.IntersectsWith(new Rectangle(155, y1, wid, hgt))) && !clip.Contains(new Rectangle(155, y1, wid, hgt))) {
						var tempBit = new Bitmap(BaseGlobals.MultiAdjust(wid, true, true), BaseGlobals.MultiAdjust(hgt, true, true));
						var tempG = Graphics.FromImage(tempBit);
						BaseGlobals.FillRectangle(tempG, Color.FromArgb(213, 196, 98), new Rectangle(0, -7, wid, hgt), false);
						BaseGlobals.DrawString(tempG, val, font, Color.Black, 0, (y1 - clip.Y - clip.Height), false);
						if ((y1 - clip.Y - clip.Height) > -10)
							g.DrawImage(tempBit, BaseGlobals.MultiAdjust(BaseGlobals.ReferencePt.X + x, true, true), BaseGlobals.MultiAdjust(BaseGlobals.ReferencePt.Y + clip.Y + clip.Height, true, true));
						tempG.Dispose();
					}
				}
				else {
					// Outside the box, or with details hidden, ticks are black, then overdrawn
					// faded where a tick still falls inside a shown box.
					BaseGlobals.DrawLine(g, Color.Black, 148, y2, 152, y2, true);
					if ((_hideDetails == false) && (clip.Contains(148, y2)))
						BaseGlobals.DrawLine(g, Color.FromArgb(176, 174, 132), 148, y2, 152, y2, true);
					// Labels are drawn only while y1 is at most 226. Below that, near the
					// baseline, only a zero label gets a small pointer mark, and only when the
					// stop bar is more than 2 units away.
					if (y1 <= 226) {
						BaseGlobals.DrawLine(g, Color.Black, 148, diff, 149, diff, true);
						if ((_hideDetails == false) && (clip.Contains(148, diff)))
							BaseGlobals.DrawLine(g, Color.FromArgb(176, 174, 132), 148, diff, 149, diff, true);
						BaseGlobals.DrawString(g, val, font, Color.Black, x, y1, true);
					}
					else {
						if ((val == "0") || (val == "0.0")) {
							if (Math.Abs(QUATEVODriver._sensorSetupInfo._distanceToStopBar) > 2) {
								BaseGlobals.DrawLine(g, Color.Black, 153, (y2 - 1), 153, (y2 - 3), true);
								BaseGlobals.DrawLine(g, Color.Black, 153, (y2 - 1), 159, (y2 - 7), true);
								BaseGlobals.DrawLine(g, Color.Black, 153, (y2 - 1), 155, (y2 - 1), true);
								BaseGlobals.DrawString(g, val, font, Color.Black, (x + 4), (y1 - 8), true);
							}
						}
					}
					// A label straddling the box's top edge is drawn faded into a bitmap filled
					// with the box color and placed at the box top, so the part inside matches the
					// box shading.
					if ((_hideDetails == false) && (clip.IntersectsWith(new Rectangle(155, y1, wid, (hgt - 4)))) && !clip.Contains(new Rectangle(155, y1, wid, (hgt - 4)))) {
						var tempBit = new Bitmap(BaseGlobals.MultiAdjust(wid, true, true), BaseGlobals.MultiAdjust(hgt, true, true));
						var tempG = Graphics.FromImage(tempBit);
						BaseGlobals.FillRectangle(tempG, Color.FromArgb(255, 255, 128), new Rectangle(0, -7, wid, hgt), false);
						BaseGlobals.DrawString(tempG, val, font, Color.FromArgb(176, 174, 132), 0, y1 - clip.Y, false);
						g.DrawImage(tempBit, BaseGlobals.MultiAdjust(BaseGlobals.ReferencePt.X + x, true, true), BaseGlobals.MultiAdjust(BaseGlobals.ReferencePt.Y + clip.Y, true, true));
						tempG.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Any click closes an open tracker menu. The press flags then record which area was hit:
		/// play is ignored while calibrating or resuming, pause while paused or idle, and stop
		/// while idle.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) 
		{
			// Close tracker menu if opened
			if (_trackerMenu != null) {
				_trackerMenu.Hide();
				_trackerMenu.Dispose();
				_trackerMenu = null;
				BaseFormPopup.Dispose();
			}

			// Check hide/show
			var rect1 = BaseGlobals.MultiAdjust(new Rectangle(15, 124, 52, 14), true, true, true);
			if (rect1.Contains(e.X, e.Y) == true)
				_showHideClick = true;

			// Check hide/show scale
			var rect2 = BaseGlobals.MultiAdjust(new Rectangle(167, 251, 50, 15), true, true, true);
			if (rect2.Contains(e.X, e.Y) == true)
				_showHideScaleClick = true;
			var rect4 = BaseGlobals.MultiAdjust(new Rectangle(136, 271, 23, 23), true, true, true);
			var rect5 = BaseGlobals.MultiAdjust(new Rectangle(167, 271, 23, 23), true, true, true);
			var rect6 = BaseGlobals.MultiAdjust(new Rectangle(198, 271, 23, 23), true, true, true);
			if ((rect4.Contains(e.X, e.Y) == true) && (_userMode != (int)S6_GetModeMsg.SensorMode.Calibrating_Phase1) && (_userMode != (int)S6_GetModeMsg.SensorMode.Calibrating_Phase2) && (_userMode != (int)S6_GetModeMsg.SensorMode.PauseResume)) {
				_playClicked = true;
                // Only the pressed button's rectangle is invalidated, so it repaints in its
                // pressed position.
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(135, 270, 25, 25), true, true, true));
			}
            if ((rect5.Contains(e.X, e.Y) == true) && (_userMode != (int)S6_GetModeMsg.SensorMode.Pause) && (_userMode != (int)S6_GetModeMsg.SensorMode.Idle)) {
				_pauseClicked = true;
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(166, 270, 25, 25), true, true, true));
			}
            if ((rect6.Contains(e.X, e.Y) == true) && (_userMode != (int)S6_GetModeMsg.SensorMode.Idle)) {
				_stopClicked = true;
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(197, 270, 25, 25), true, true, true));
			}
			base.OnMouseDown(e);
		}

		/// <summary>
		/// A button acts only if released in the area where it was pressed. The action is just a
		/// request in _newUserMode, which the data thread sends.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e) 
		{
			// Check hide/show
			var rect1 = BaseGlobals.MultiAdjust(new Rectangle(15, 124, 52, 14), true, true, true);
			if ((rect1.Contains(e.X, e.Y) == true) && (_showHideClick == true)) {
				// Hiding clears the roadway's selected area. Showing restores it one pixel taller
				// than the constructor's.
				_hideDetails = !_hideDetails;
				if (_hideDetails == false)
					_roadway.AreaSelected = new Rectangle(0, 43, _roadway.Width + 2, 95);
				else
					_roadway.AreaSelected = new Rectangle(0, 0, 0, 0);
				Invalidate(BaseGlobals.MultiAdjust(new Rectangle(3, 44, 228, 95), true, true, true));
			}

			// Check hide/show scale
			var rect2 = BaseGlobals.MultiAdjust(new Rectangle(167, 251, 50, 15), true, true, true);
			if ((rect2.Contains(e.X, e.Y) == true) && (_showHideScaleClick == true)) {
				_showScale = !_showScale;
				Invalidate(BaseGlobals.MultiAdjust(new Rectangle(167, 251, 50, 15), true, true, true));
				Invalidate(BaseGlobals.MultiAdjust(new Rectangle(147, 0, 42, 250), true, true, true));
			}
			var rect4 = BaseGlobals.MultiAdjust(new Rectangle(136, 271, 23, 23), true, true, true);
			var rect5 = BaseGlobals.MultiAdjust(new Rectangle(167, 271, 23, 23), true, true, true);
			var rect6 = BaseGlobals.MultiAdjust(new Rectangle(198, 271, 23, 23), true, true, true);
			if (_playClicked == true) {
				if (rect4.Contains(e.X, e.Y) == true) {
                    // Play from Idle requests phase 1. From Pause it requests PauseResume, which
                    // the thread turns into the sensor's resumed mode.
                    if (_userMode == (int) S6_GetModeMsg.SensorMode.Idle) {
						_modeMutex.WaitOne();
                        _newUserMode = (int) S6_GetModeMsg.SensorMode.Calibrating_Phase1;
						_modeMutex.ReleaseMutex();
						Cursor.Current = Cursors.WaitCursor;
					}
                    else if (_userMode == (int) S6_GetModeMsg.SensorMode.Pause) {
						_modeMutex.WaitOne();
                        _newUserMode = (int) S6_GetModeMsg.SensorMode.PauseResume;
						_modeMutex.ReleaseMutex();
						Cursor.Current = Cursors.WaitCursor;
					}
                    else if ((_userMode == (int) S6_GetModeMsg.SensorMode.Calibrating_Phase2) ||
                             (_userMode == (int) S6_GetModeMsg.SensorMode.Idle)) {
						_modeMutex.WaitOne();
						_newUserMode = -1;
						_modeMutex.ReleaseMutex();
					}
				}
				_playClicked = false;
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(135, 270, 25, 25), true, true, true));
			}
			if (_pauseClicked == true) {
				if (rect5.Contains(e.X, e.Y) == true) {
                    // Requests Pause unless the screen already shows it, in which case any pending
                    // request is cancelled.
                    if (_userMode != (int) S6_GetModeMsg.SensorMode.Pause) {
						_modeMutex.WaitOne();
                        _newUserMode = (int) S6_GetModeMsg.SensorMode.Pause;
						_modeMutex.ReleaseMutex();
					}
					else {
						_modeMutex.WaitOne();
						_newUserMode = -1;
						_modeMutex.ReleaseMutex();
					}
				}
				_pauseClicked = false;
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(166, 270, 25, 25), true, true, true));
			}
			if (_stopClicked == true) {
				if (rect6.Contains(e.X, e.Y) == true) {
                    if (_userMode != (int) S6_GetModeMsg.SensorMode.Idle) {
						_modeMutex.WaitOne();
                        _newUserMode = (int) S6_GetModeMsg.SensorMode.Idle;
						_modeMutex.ReleaseMutex();
					}
					else {
						_modeMutex.WaitOne();
						_newUserMode = -1;
						_modeMutex.ReleaseMutex();
					}
				}
				_stopClicked = false;
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(197, 270, 25, 25), true, true, true));
			}
			// The toggle press flags are cleared on every release, whether or not it lands inside
			// the area.
			_showHideClick = false;
			_showHideScaleClick = false;
			Update();
			base.OnMouseUp(e);
		}

		/// <summary>
		/// Everything is drawn into the inherited _bitmap and copied to the screen in one step; the
		/// roadway is updated first.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) 
		{
			_roadway.Update();
			var g = Graphics.FromImage(_bitmap);
			var newE = new PaintEventArgs(g, e.ClipRectangle);
			BaseGlobals.FillRectangle(g, BackColor, 0, 0, (237 - BaseGlobals.ReferencePt.X), (291 - BaseGlobals.ReferencePt.Y), true);
			base.OnPaint(newE);
			var hiddenShowScale = new Font("Tahoma", 7.0F, FontStyle.Bold);
			var timeFontSmall = new Font("Tahoma", 9.0F, FontStyle.Bold);
			var timeFont = new Font("Tahoma", 12.0F, FontStyle.Bold);
			var getReadyFont = new Font("Tahoma", 12.0F, FontStyle.Regular);

			// Show scale button
			BaseGlobals.FillRectangle(g, Color.FromArgb(255, 255, 128), 167, 251, 50, 15, true);
			BaseGlobals.DrawRectangle(g, Color.Gray, 167, 251, 51, 16, true);
			// The details box is filled before the scale, so faded scale marks sit on the box
			// color.
			if (_hideDetails == false)
				BaseGlobals.FillRectangle(g, Color.FromArgb(255, 255, 128), 3, 44, 227, 94, true);
			if (_showScale == true) {
				BaseGlobals.DrawLine(g, Color.Black, 172, 254, 174, 259, true);
				BaseGlobals.DrawLine(g, Color.Black, 175, 259, 177, 254, true);
				BaseGlobals.DrawLine(g, Color.Black, 172, 259, 174, 264, true);
				BaseGlobals.DrawLine(g, Color.Black, 175, 264, 177, 259, true);
				if (QUATEVODriver.MetricUnits)
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("meters"), hiddenShowScale, Color.Black, 179, 253, true);
				else
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("feet"), hiddenShowScale, Color.Black, 185, 253, true);
				DrawStopbarScale(ref g);
			}
			else {
				BaseGlobals.DrawLine(g, Color.Black, 174, 254, 172, 259, true);
				BaseGlobals.DrawLine(g, Color.Black, 175, 254, 177, 259, true);
				BaseGlobals.DrawLine(g, Color.Black, 174, 259, 172, 264, true);
				BaseGlobals.DrawLine(g, Color.Black, 175, 259, 177, 264, true);
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("scale"), hiddenShowScale, Color.Black, 183, 253, true);
			}

			// Show hide button
			if (_hideDetails == true) {
				BaseGlobals.FillRectangle(g, Color.FromArgb(255, 255, 128), 15, 124, 52, 14, true);
				BaseGlobals.DrawRectangle(g, Color.Gray, 15, 124, 53, 15, true);
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Show >>"), hiddenShowScale, Color.Black, 19, 126, true);
			}
			else {
				BaseGlobals.DrawRectangle(g, Color.Gray, 3, 44, 228, 95, true);
				BaseGlobals.DrawRectangle(g, Color.FromArgb(255, 255, 128), 4, 45, 226, 93, true);
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("<< Hide"), hiddenShowScale, Color.Black, 21, 126, true);
			}

			// Draw time near GET READY sign
			Font font;
			// The full framework uses the bold 12 pt font for the time and the mode title, and the
			// regular one otherwise.
			if (BaseGlobals.FullFramework)
				font = timeFont;
			else
				font = getReadyFont;
			// Shows the minutes and seconds of elapsed time without hours, so 1 h 2 min 5 s shows
			// as 02:05.
			var countDownString = String.Format("{0:00}:{1:00}", _countDown.Minutes, _countDown.Seconds);
		    // Time stays hidden until a mode is known, and while Idle unless this screen did the
		    // stopping.
		    if (_userMode >= 0) {
				// Don't show time if it's stopped and we didn't stop it ourselves
				if ((_userMode != (int)S6_GetModeMsg.SensorMode.Idle) || (_userStoppedIt == true))
					BaseGlobals.DrawString(g, countDownString, font, Color.Black, 2, 20, true);
			}

			// Play button
			var val = 0;
			// Pressed buttons are drawn one pixel down and right; otherwise the active icon marks
			// the current mode.
			if (_playClicked == true)
				BaseGlobals.DrawIcon(g, _playIcon, 137, 272, true);
			else if ((_userMode == (int)S6_GetModeMsg.SensorMode.Calibrating_Phase1) || (_userMode == (int)S6_GetModeMsg.SensorMode.Calibrating_Phase2) || (_userMode == (int)S6_GetModeMsg.SensorMode.PauseResume))
				BaseGlobals.DrawIcon(g, _playingIcon, 136, 271, true);
			else
				BaseGlobals.DrawIcon(g, _playIcon, 136, 271, true);

			// Pause button
			if (_pauseClicked == true)
				BaseGlobals.DrawIcon(g, _pauseIcon, 168, 272, true);
			else if (_userMode == (int)S6_GetModeMsg.SensorMode.Pause) 
				BaseGlobals.DrawIcon(g, _pausedIcon, 167, 271, true);
			else
				BaseGlobals.DrawIcon(g, _pauseIcon, 167, 271, true);

			// Stop button
			if (_stopClicked == true) 
				BaseGlobals.DrawIcon(g, _stopIcon, 199, 272, true);
			else if (_userMode == (int)S6_GetModeMsg.SensorMode.Idle)
				BaseGlobals.DrawIcon(g, _stoppedIcon, 198, 271, true);
			else
				BaseGlobals.DrawIcon(g, _stopIcon, 198, 271, true);

			// Draw text for each mode
            if (_userMode == (int)S6_GetModeMsg.SensorMode.Idle && _userStoppedIt == true) {
				// val records which help-text layout was drawn, 0 for none and 1–5 per mode, for
				// the roadway below.
				if (_hideDetails == false) {
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("Press PLAY to begin the"), timeFontSmall, Color.Black, 41, 72, true);
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("auto-configuration process..."), timeFontSmall, Color.Black, 26, 86, true);
					val = 1;
				}
				if (BaseGlobals.FullFramework)
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("STOP"), timeFont, Color.Black, 2, 0, true);
				else
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("STOP"), getReadyFont, Color.Black, 2, 0, true);
			}
			else if (_userMode == (int)S6_GetModeMsg.SensorMode.Idle) {
				if (_hideDetails == false) {
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("This sensor has been configured."), timeFontSmall, Color.Black, 15, 58, true);
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("Press PLAY to restart the"), timeFontSmall, Color.Black, 38, 87, true);
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("auto-configuration process..."), timeFontSmall, Color.Black, 27, 101, true);
					val = 2;
				}
			}
			else if (_userMode == (int)S6_GetModeMsg.SensorMode.Calibrating_Phase2) {
				if (_hideDetails == false) {
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("Step 2 - Adjusting Thresholds"), timeFontSmall, Color.Black, 22, 67, true);
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("Press STOP to save configuration"), timeFontSmall, Color.Black, 13, 99, true);
					val = 3;
				}
				if (BaseGlobals.FullFramework)
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("PLAY"), timeFont, Color.Black, 2, 0, true);
				else
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("PLAY"), getReadyFont, Color.Black, 2, 0, true);
			}
			else if (_userMode == (int)S6_GetModeMsg.SensorMode.Calibrating_Phase1) {
				if (_hideDetails == false) {
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("Step 1 - Initializing Thresholds"), timeFontSmall, Color.Black, 20, 67, true);
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("Allow 4 minutes..."), timeFontSmall, Color.Black, 60, 99, true);
					val = 4;
				}
				if (BaseGlobals.FullFramework)
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("PLAY"), timeFont, Color.Black, 2, 0, true);
				else
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("PLAY"), getReadyFont, Color.Black, 2, 0, true);
			}
			else if (_userMode == (int)S6_GetModeMsg.SensorMode.PauseResume) {
				if (BaseGlobals.FullFramework)
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("PLAY"), timeFont, Color.Black, 2, 0, true);
				else
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("PLAY"), getReadyFont, Color.Black, 2, 0, true);
				val = 0;
			}
			else if (_userMode == (int)S6_GetModeMsg.SensorMode.Pause) {
				if (_hideDetails == false) {
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("Auto-configuration is paused."), timeFontSmall, Color.Black, 20, 67, true);
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("Press play to resume..."), timeFontSmall, Color.Black, 46, 99, true);
					val = 5;
				}
				if (BaseGlobals.FullFramework)
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("PAUSE"), timeFont, Color.Black, 2, 0, true);
				else
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("PAUSE"), getReadyFont, Color.Black, 2, 0, true);
			}
			// The composed bitmap reaches the screen before the roadway's strings are set.
			e.Graphics.DrawImage(_bitmap, 0, 0);

			// Display rectangle area in stop-bar scale *after* drawing scale
			var yOff = (23 - BaseGlobals.ReferencePt.Y);
			// AreaSelectedStrings gets the layout number followed by the x, y pairs of each text
			// line drawn above, shifted by xOff and yOff. For layout 1 with ReferencePt at 0, the
			// first pair is (41 - 76, 72 - 23) = (-35, 49).
			var xOff = 76;
			switch (val) {
				case 0:
					_roadway.AreaSelectedStrings = null;
					break;
				case 1:
					_roadway.AreaSelectedStrings = new[] {val, (BaseGlobals.ReferencePt.X + 41 - xOff), (72 - yOff), (BaseGlobals.ReferencePt.X + 26 - xOff), (86 - yOff)};
					break;
				case 2:
					_roadway.AreaSelectedStrings = new[] {val, (BaseGlobals.ReferencePt.X + 15 - xOff), (58 - yOff), (BaseGlobals.ReferencePt.X + 38 - xOff), (87 - yOff), (BaseGlobals.ReferencePt.X + 27 - xOff), (101 - yOff)};
					break;
				case 3:
					_roadway.AreaSelectedStrings = new[] {val, (BaseGlobals.ReferencePt.X + 22 - xOff), (67 - yOff), (BaseGlobals.ReferencePt.X + 13 - xOff), (99 - yOff)};
					break;
				case 4:
					_roadway.AreaSelectedStrings = new[] {val, (BaseGlobals.ReferencePt.X + 20 - xOff), (67 - yOff), (BaseGlobals.ReferencePt.X + 60 - xOff), (99 - yOff)};
					break;
				case 5:
					_roadway.AreaSelectedStrings = new[] {val, (BaseGlobals.ReferencePt.X + 20 - xOff), (67 - yOff), (BaseGlobals.ReferencePt.X + 46 - xOff), (99 - yOff)};
					break;
			}

			g.Dispose();
		}

		/// <summary>
		/// Creates the offscreen bitmap at the form's size on first use, then draws the bottom bar
		/// icon into it.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e) 
		{
			if (_bitmap == null)
				_bitmap = new Bitmap(Width, Height);
			var g = Graphics.FromImage(_bitmap);
			var newE = new PaintEventArgs(g, e.ClipRectangle);
			base.OnPaintBackground(newE);
			BaseGlobals.DrawIcon(g, _barIcon, 0, 268, true);
			g.Dispose();
		}

		private void CloseBtnClick(Object sender, EventArgs e) 
		{
			Close();
		}

		private void FormClosed(Object sender, EventArgs e) 
		{}

		/// <summary>
		/// Stops the timer and signals the thread without waiting for it; Dispose does the wait.
		/// </summary>
		private void FormClosing(Object sender, System.ComponentModel.CancelEventArgs e) 
		{
			// Stop data thread
			_dataTimer.Enabled = false;
			_killDataThread = true;

			// Write info to registry
			var reg = new BaseRegistry(BaseGlobals.FullFramework);
			var val = "false";
			if (_showScale == true)
				val = "true";
			reg.SetString(BaseRegistry.HKEY_CURRENT_USER, RegistryPath, "ShowScale", val);
			val = "false";
			if (_hideDetails == true)
				val = "true";
			reg.SetString(BaseRegistry.HKEY_CURRENT_USER, RegistryPath, "HideDetails", val);

			// Save the start time when closing while the sensor is calibrating
            if ((_userMode == (int) S6_GetModeMsg.SensorMode.Calibrating_Phase1) ||
                (_userMode == (int) S6_GetModeMsg.SensorMode.Calibrating_Phase2)) {
				// While calibrating, the start time (now minus elapsed) is stored so reopening
				// continues the count. For example, 3 min elapsed at 10:30:00 stores a start of
				// 10:27:00.
				var tm = DateTime.Now;
				tm = tm.Subtract(_countDown);
				SaveDataToRegistry(tm.ToString("yyyy-MM-dd-HH-mm-ss"));
			}
		}

		private void SaveDataToRegistry(String data) 
		{
			var reg = new BaseRegistry(BaseGlobals.FullFramework);
			reg.SetString(BaseRegistry.HKEY_CURRENT_USER, RegistryPath, "Time", data);
		}

		/// <summary>
		/// Maps the roadway's current data type to a menu index. Extended inserts discoveryrange at
		/// 4, shifting none and disabled up by one, and unlisted types fall back to 0.
		/// TrackerMenuChanged applies the inverse mapping, so the two switches must change
		/// together.
		/// </summary>
		private void OpenTrackerMenu(TrackerDataType type1, TrackerDataType type2, TrackerDataType type3) 
		{
			var val = 0;
			if (QUATEVODriver._sensorEdition == "Extended") {
				switch (_roadway.CurrentTrackerDataType) {
					case TrackerDataType.range:
						val = 0;
						break;
					case TrackerDataType.speed:
						val = 1;
						break;
					case TrackerDataType.eta:
						val = 2;
						break;
					case TrackerDataType.id:
						val = 3;
						break;
					case TrackerDataType.discoveryrange:
						val = 4;
						break;
					case TrackerDataType.none:
						val = 5;
						break;
					case TrackerDataType.disabled:
						val = 6;
						break;
				}
			}
			else {
				switch (_roadway.CurrentTrackerDataType) {
					case TrackerDataType.range:
						val = 0;
						break;
					case TrackerDataType.speed:
						val = 1;
						break;
					case TrackerDataType.eta:
						val = 2;
						break;
					case TrackerDataType.id:
						val = 3;
						break;
					case TrackerDataType.none:
						val = 4;
						break;
					case TrackerDataType.disabled:
						val = 5;
						break;
				}
			}
			// Kept in _trackerMenu so the next click on the form or roadway can close and dispose
			// it.
			_trackerMenu = new DataSelectorMenu(val, false);
			_trackerMenu.Location = BaseGlobals.MultiAdjust(new Point(58, 105), true, true, true);
			_trackerMenu.DataSelectorChanged += new DataSelectorMenu.DataSelectorMenuEvent(TrackerMenuChanged);
			CreatePopup(_trackerMenu, QUATEVOStrings.STR("Tracker Menu"), false);
		}

		private void TrackerMenuChanged(Object sender, Int32 window) 
		{
			// Close menu if opened
			_trackerMenu.Hide();
			// The menu is hidden here but not nulled; the next mouse down disposes it.
			BaseFormPopup.Dispose();

			// Change tracker display type
			if (QUATEVODriver._sensorEdition == "Extended") {
				switch (window) {
					case 0:
						_roadway.CurrentTrackerDataType = TrackerDataType.range;
						break;
					case 1:
						_roadway.CurrentTrackerDataType = TrackerDataType.speed;
						break;
					case 2:
						_roadway.CurrentTrackerDataType = TrackerDataType.eta;
						break;
					case 3:
						_roadway.CurrentTrackerDataType = TrackerDataType.id;
						break;
					case 4:
						_roadway.CurrentTrackerDataType = TrackerDataType.discoveryrange;
						break;
					case 5:
						_roadway.CurrentTrackerDataType = TrackerDataType.none;
						break;
					case 6:
						_roadway.CurrentTrackerDataType = TrackerDataType.disabled;
						break;
				}
			}
			else {
				switch (window) {
					case 0:
						_roadway.CurrentTrackerDataType = TrackerDataType.range;
						break;
					case 1:
						_roadway.CurrentTrackerDataType = TrackerDataType.speed;
						break;
					case 2:
						_roadway.CurrentTrackerDataType = TrackerDataType.eta;
						break;
					case 3:
						_roadway.CurrentTrackerDataType = TrackerDataType.id;
						break;
					case 4:
						_roadway.CurrentTrackerDataType = TrackerDataType.none;
						break;
					case 5:
						_roadway.CurrentTrackerDataType = TrackerDataType.disabled;
						break;
				}
			}
		}

		private void RoadwayMouseDown(Object sender, MouseEventArgs e) 
		{
			// Close tracker menu if opened
			if (_trackerMenu != null) {
				_trackerMenu.Hide();
				_trackerMenu.Dispose();
				_trackerMenu = null;
				BaseFormPopup.Dispose();
			}
			// Calls the base class handler directly, so this form's button hit tests do not run on
			// roadway clicks, whose coordinates are relative to the roadway.
			base.OnMouseDown(e);
		}

		/// <summary>
		/// Restores elapsed time from the Time value. "0" gives zero; "m:s" saved on pause gives
		/// that many minutes and seconds, so "3:25" is 3 min 25 s. Six dash-separated fields saved
		/// on close are a start time, and elapsed is now minus it; anything else gives zero.
		/// </summary>
		private void SetupTimerVars() 
		{
			// Set up countdown timer
			_oldTime = DateTime.Now;
			_newTime = DateTime.Now;

			// Figure out old start time
			var reg = new BaseRegistry(BaseGlobals.FullFramework);
			var data = reg.GetString(BaseRegistry.HKEY_CURRENT_USER, RegistryPath, "Time");
			if (data == "0") {
				_countDown = new TimeSpan(0, 0, 0, 0, 0);
				return;
			}
			if (data.IndexOf(":") > 0) {
				var parsed = data.Split(':');
				_countDown = new TimeSpan(0, 0, Int32.Parse(parsed[0]), Int32.Parse(parsed[1]));
			}
			else {
				var parsed = data.Split('-');
				if (parsed.Length == 6) {
					_oldTime = new DateTime(Int32.Parse(parsed[0]), Int32.Parse(parsed[1]), Int32.Parse(parsed[2]), Int32.Parse(parsed[3]), Int32.Parse(parsed[4]), Int32.Parse(parsed[5]));
					_countDown = _newTime.Subtract(_oldTime);
				}
				else {
					_countDown = new TimeSpan(0, 0, 0, 0, 0);
				}
			}
		}

		private void StopSensor() 
		{
            // Acts only when not already Idle. _userStoppedIt makes OnPaint show STOP, the time
            // and the begin prompt, and "0" clears the saved time.
            if (_userMode != (int) S6_GetModeMsg.SensorMode.Idle) {
				_userStoppedIt = true;
                _userMode = (int) S6_GetModeMsg.SensorMode.Idle;
				_modeMutex.WaitOne();
				_newUserMode = -1;
				_modeMutex.ReleaseMutex();
				Cursor.Current = Cursors.Default;
				SaveDataToRegistry("0");
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(2, 20, 62, 30), true, true, true));
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(2, 0, 59, 18), true, true, true));
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(3, 44, 230, 97), true, true, true));
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(135, 270, 87, 25), true, true, true));
			}
		}

		private void PlaySensor() 
		{
            // When not already running: from Pause, _oldTime is moved back by _countDown so the
            // count continues, so pausing at 2:10 resumes at 2:10. Otherwise the count restarts at
            // zero and the saved time is cleared.
            if ((_userMode != (int) S6_GetModeMsg.SensorMode.Calibrating_Phase1) &&
                (_userMode != (int) S6_GetModeMsg.SensorMode.Calibrating_Phase2) &&
                (_userMode != (int) S6_GetModeMsg.SensorMode.PauseResume)) {
                if (_userMode == (int) S6_GetModeMsg.SensorMode.Pause) {
					_modeMutex.WaitOne();
					_userMode = _newUserMode;
					_newUserMode = -1;
					_modeMutex.ReleaseMutex();
					_oldTime = DateTime.Now;
					_oldTime = _oldTime.Subtract(_countDown);
					Cursor.Current = Cursors.Default;
				}
				else {
					_modeMutex.WaitOne();
					_userMode = _newUserMode;
					_newUserMode = -1;
					_modeMutex.ReleaseMutex();
					_oldTime = DateTime.Now;
					_newTime = DateTime.Now;
					SaveDataToRegistry("0");
                    // Whatever mode was requested, this branch shows phase 1.
                    _userMode = (int) S6_GetModeMsg.SensorMode.Calibrating_Phase1;
					Cursor.Current = Cursors.Default;
				}
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(2, 20, 62, 30), true, true, true));
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(2, 0, 59, 18), true, true, true));
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(3, 44, 230, 97), true, true, true));
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(135, 270, 87, 25), true, true, true));
			}
            else if (_userMode == (int) S6_GetModeMsg.SensorMode.Calibrating_Phase2) {
				// Entering phase 2 restarts the elapsed count and clears the saved time.
				_oldTime = DateTime.Now;
				_newTime = DateTime.Now;
				SaveDataToRegistry("0");
				Invalidate(BaseGlobals.MultiAdjust(new Rectangle(3, 44, 230, 97), true, true, true));
			}
		}

		private void PauseSensor() 
		{
            // Pausing is honoured only from phase 1 or 2. The elapsed time is saved as
            // minutes:seconds, which SetupTimerVars reads back.
            if ((_userMode == (int) S6_GetModeMsg.SensorMode.Calibrating_Phase1) ||
                (_userMode == (int) S6_GetModeMsg.SensorMode.Calibrating_Phase2)) {
                _userMode = (int) S6_GetModeMsg.SensorMode.Pause;
				_modeMutex.WaitOne();
				_newUserMode = -1;
				_modeMutex.ReleaseMutex();
				Cursor.Current = Cursors.Default;
				// Only the Minutes and Seconds components are saved, so whole hours are dropped.
				SaveDataToRegistry(_countDown.Minutes.ToString() + ":" + _countDown.Seconds.ToString());
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(2, 20, 62, 30), true, true, true));
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(2, 0, 59, 18), true, true, true));
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(3, 44, 230, 97), true, true, true));
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(135, 270, 87, 25), true, true, true));
			}
		}

		private void AdjustCountDown() 
		{
            if ((_userMode == (int) S6_GetModeMsg.SensorMode.Calibrating_Phase1) ||
                (_userMode == (int) S6_GetModeMsg.SensorMode.Calibrating_Phase2)) {
				_newTime = DateTime.Now;
				// Elapsed time is measured from _oldTime, which PlaySensor and SetupTimerVars set.
				_countDown = _newTime - _oldTime;
			}
		}
	}
}
