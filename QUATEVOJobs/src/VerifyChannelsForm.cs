/*
 * Shows live sensor tracker data on a roadway control for one selected channel, alert and zone,
 * beside a left sidebar for scale and logging and a right sidebar of per-channel windows. The
 * constructor restores selection and layout from the current-user registry, builds the sidebars,
 * then starts a background thread that polls the sensor and a 40 ms UI timer that consumes its
 * latest reply. Thread and timer share four message fields and the per-channel counts under
 * _trackerMutex. The selection is held by the setup hyperlink control and changed through the
 * three Selected properties. Closing saves preferences, then blocks until the thread acknowledges
 * a kill flag.
 */
#region Directives
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Reflection;
using LorvoRa;
using QUATEVOProtocol;
using QUATEVOLanguage;
using Timer = System.Windows.Forms.Timer;
#endregion ////////////////////////////////////////////////////////////////////

namespace QUATEVOJobs {
    /// <summary>
    /// The constructor expects a channel array with at least eight entries, because channels[0] is
    /// read directly and FetchPrefsFromRegistry indexes channels 0 to 7. It also expects the
    /// driver's static setup info to be filled in, since the roadway, the colour coding and the
    /// priority levels read its stop-bar distance, virtual length and traffic direction.
    /// </summary>
    public class VerifyChannelsForm : BaseGroupForm {
        /// <summary>
        /// The Windows predefined handle value for the current-user hive, passed as the root of
        /// every BaseRegistry read and write in this form.
        /// </summary>
        private const uint HKEY_CURRENT_USER = 0x80000001;

        #region Constructor
        /// <summary>
        /// The order of the steps below matters. SortPriorityChannels needs _channels.
        /// FetchPrefsFromRegistry needs both _roadway and _setupHyperlink, because the selection
        /// setters store into the hyperlink and call UpdateRoadway. LoadSidebars needs the window
        /// numbers, states and per-window selections that FetchPrefsFromRegistry reads. The data
        /// thread starts only after the sidebars exist, and the timer that reads its replies is
        /// enabled last.
        /// </summary>
        public VerifyChannelsForm(Channel[] channels, ref Form parent,
                                Point pos, bool startIcon, bool taskbar, bool sip)
            : base(ref parent, pos, startIcon, taskbar, sip)
        {
            #region Init Variables
            _channels = channels;
            SortPriorityChannels();
            // The third roadway argument is 1.24 for the "Extended" sensor edition and 1.8
            // otherwise; the same edition test switches the bin multiplier in GetTrackerHLMode and
            // the menu layout in TrackerMenuChanged.
            double distMult = 1.8;
            if (QUATEVODriver._sensorEdition == "Extended")
                distMult = 1.24;
            _roadway = new RoadwayCtrl(QUATEVODriver._sensorSetupInfo._distanceToStopBar, true, distMult);
            // Provisional zones taken from channel 0's currently selected alert; UpdateRoadway
            // replaces them once the stored selection is restored, or clears them when no alert is
            // selected.
            _roadway.ZonesArr = channels[0].Alerts[channels[0].SelectedAlert].Zones;
            #endregion

            #region Init Icon
            // Two streams are requested for the same icon resource because the first has already
            // been read by the 32x32 Icon; the second, 16x16 copy becomes IconCE, which OnClosing
            // hands to its confirmation dialog.
            Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            Stream file = thisExe.GetManifestResourceStream(
                "QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.channels.ico");
            Icon icon = new Icon(file, 32, 32);
            this.Icon = icon;

            file = thisExe.GetManifestResourceStream(
                "QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.channels.ico");
            this.IconCE = new Icon(file, 16, 16);
            #endregion

            #region Init Form
            Text = QUATEVOStrings.STR("Verify Channels-Alerts-Zones");
            ShowTitleBar = true;
            BackColor = Color.FromArgb(213,196,98);
            #endregion

            // Every layout rectangle and point in this form is given in fixed design units and
            // passed through BaseGlobals.MultiAdjust before use, so new controls should follow the
            // same pattern.
            _roadway.Bounds = BaseGlobals.MultiAdjust(new Rectangle(0, 0, 233, 295), true, true, true);
            _roadway.ShowTrackerHighlighting = true;
            // A roadway click opens or closes the roadway view popup, and the two selector events
            // open the tri-view editor and the tracker data menu; both selector handlers, and the
            // opening branch of RoadwayClicked, call ClosePopups first so only one popup is shown.
            _roadway.RoadwayClicked += new RoadwayCtrl.RoadwayMouseEvent(RoadwayClicked);
            _roadway.OpenTriViewEditor += new RoadwayCtrl.RoadwaySelectorEvent(OpenTriViewPopup);
            _roadway.OpenDataSelectorMenu += new RoadwayCtrl.RoadwaySelectorEvent(OpenTrackerMenu);

            // The hyperlink control is the single store of the current channel, alert and zone
            // numbers, so it must exist before FetchPrefsFromRegistry, whose property assignments
            // write into it. Its HyperlinkToSetup event closes the form.
            _setupHyperlink = new RoadwayDataHyperlink();
            _setupHyperlink.Location = BaseGlobals.MultiAdjust(new Point(84, 1), true, true, true);
            _setupHyperlink.HyperlinkToSetup += new RoadwayDataHyperlink.RoadwayDataHyperlinkEvent(HyperlinkToSetup);
            this.Controls.Add(_setupHyperlink);
            // Stays false unless HyperlinkToSetup runs; SavePrefsToRegistry reads it to decide
            // whether the selection is also written under the setup key.
            _hyperlinkToSetup = false;

            // Priority and discovery filtering on the roadway is switched on only outside the
            // "Extended" edition, while the queue-count selector is turned off after the
            // preferences are read, whatever the edition.
            if (QUATEVODriver._sensorEdition != "Extended") {
                _roadway.FilterPrioritySelector = true;
                _roadway.FilterDiscoverySelector = true;
            }
            FetchPrefsFromRegistry();
            _roadway.FilterQCountSelector = false;

            // All four zones are highlighted unless a full selection with a zone from 0 to 3
            // exists, in which case only that zone is; for example ZoneSelected 2 gives {false,
            // false, true, false}. GetTrackerHLMode ignores zones whose flag is false, so this
            // array also limits which zones can colour a tracker. The same rule is repeated in
            // RoadwayPopupChanged and both right sidebar handlers.
            bool[] zonesTrue = new bool[] { true, true, true, true };
            if (ChannelSelected >= 0 && AlertSelected >= 0 && ZoneSelected >= 0 && ZoneSelected <= 3) {
                zonesTrue = new bool[] { false, false, false, false };
                zonesTrue[ZoneSelected] = true;
            }
            _roadway.ZonesHighlighted = zonesTrue;
            this.Controls.Add(_roadway);
            _roadway.Visible = true;
            _roadway.BringToFront();

            // Called explicitly because the selection setters call UpdateRoadway only when a
            // number changes; a restored selection equal to the hyperlink's initial numbers would
            // otherwise leave the provisional zones and discovery range in place.
            UpdateRoadway();

            // Makes the next RightSidebarChanged call keep the selection restored from the
            // registry instead of copying the right sidebar's; that call clears the flag, so later
            // window changes copy normally.
            _skipRoadwayChanges = true;
            LoadSidebars();

            _setupHyperlink.Visible = true;
            _setupHyperlink.BringToFront();
            // _trackerMutex guards the message fields and the channel counts shared with
            // DataTimerTick; _killThreadMutex guards only the kill request and the stopped
            // acknowledgement.
            _trackerMutex = new Mutex();
            _killThreadMutex = new Mutex();
            // The thread polls the sensor about every 10 ms plus the time of each exchange and
            // keeps only its latest successful reply. The 40 ms timer consumes at most one reply
            // per tick on the UI thread, so replies that arrive between ticks are overwritten
            // rather than queued.
            _dataThread = new Thread(new ThreadStart(DataThread));
            _dataThreadKilled = false;
            _dataThread.Start();
            _dataTimer = new Timer();
            _dataTimer.Interval = 40;
            _dataTimer.Tick += new EventHandler(DataTimerTick);
            // A one-shot delay: RoadwayPopupClosed enables it, and its tick disables it before
            // disposing the roadway popup, so disposal happens 100 ms later, outside the popup's
            // own close notification.
            _closePopupTimer = new Timer();
            _closePopupTimer.Interval = 100;
            _closePopupTimer.Tick += new EventHandler(ClosePopupTimerTick);
            _dataTimer.Enabled = true;
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Turns logging off, saves the preferences again and then blocks, sleeping 100 ms at a
        /// time, until the data thread sets _dataThreadKilled. When OnClosing has already stopped
        /// the thread the flag is set and the loop ends on its first pass. The sidebars used here
        /// always exist after construction because LoadSidebars always builds them.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (_leftSidebar.LoggingOn)
                _leftSidebar.LoggingOn = false;
            SavePrefsToRegistry(_hyperlinkToSetup);
            _killThreadMutex.WaitOne();
            _killDataThread = true;
            _killThreadMutex.ReleaseMutex();
            // Disabling the timer before the wait keeps further ticks from touching the sidebars
            // and message fields while the form is torn down.
            _dataTimer.Enabled = false;
            while (true) {
                _killThreadMutex.WaitOne();
                if (_dataThreadKilled) {
                    _killThreadMutex.ReleaseMutex();
                    break;
                } else {
                    _killThreadMutex.ReleaseMutex();
                    Thread.Sleep(100);
                }
            }
            _dataThread = null;
            base.Dispose(disposing);
        }
        #endregion

        #region Properties

        #region Channel Properties
        /// <summary>
        /// The setter never replaces the array: it copies each entry with the Channel copy
        /// constructor into the existing one, so anything holding this array sees the new entries.
        /// Copying stops at the shorter length; a three-element value replaces entries 0 to 2 and
        /// leaves 3 to 7 unchanged. A null value is ignored, and an eight-entry array is created
        /// only when none exists yet.
        /// </summary>
        public Channel[] Channels {
            get { return _channels; }
            set {
                if (value != null) {
                    if (_channels == null) {
                        _channels = new Channel[8];
                    }
                    for (int i = 0; i < value.Length && i < _channels.Length; i++) {
                        _channels[i] = new Channel(value[i]);
                    }
                }
            }
        }
        #endregion

        #region Hyperlink
        /// <summary>
        /// True only after the setup hyperlink closed the form, letting the caller tell a hyperlink
        /// exit from an ordinary close.
        /// </summary>
        public bool Hyperlink {
            get { return _hyperlinkToSetup; }
        }
        #endregion

        #region Channel/Zone Selection
        /// <summary>
        /// The channel number of the channel selected on the past setup parent
        /// form.
        /// </summary>
        public int ChannelSelected {
            get { return _setupHyperlink.ChannelNumber; }
            set {
                // Both numbers are recorded before the assignment and compared with what the
                // hyperlink reports afterwards, so the roadway is refreshed when either the
                // channel or the alert number changed as a result.
                int currentAlert = _setupHyperlink.AlertNumber;
                int currentChannel = _setupHyperlink.ChannelNumber;
                _setupHyperlink.ChannelNumber = value;
                if (currentAlert != _setupHyperlink.AlertNumber ||
                    currentChannel != _setupHyperlink.ChannelNumber)
                {
                    UpdateRoadway();
                }
            }
        }

        /// <summary>
        /// The alert number of the alert selected on the past setup parent
        /// form.
        /// </summary>
        public int AlertSelected {
            get { return _setupHyperlink.AlertNumber; }
            set {
                // With no channel selected the alert is forced to -1. Otherwise the alert the
                // hyperlink accepted, not the raw value, is remembered in _channelPrefsArr as this
                // channel's last alert, which needs that array already allocated and a channel
                // index below 8.
                if (ChannelSelected < 0) {
                    _setupHyperlink.AlertNumber = -1;
                    return;
                }
                int currentAlert = _setupHyperlink.AlertNumber;
                _setupHyperlink.AlertNumber = value;
                _channelPrefsArr[ChannelSelected, 0] = _setupHyperlink.AlertNumber;
                if (currentAlert != _setupHyperlink.AlertNumber) {
                    UpdateRoadway();
                }
            }
        }

        /// <summary>
        /// The zone number of the zone selected on the past setup parent
        /// form.
        /// </summary>
        public int ZoneSelected {
            get { return _setupHyperlink.ZoneNumber; }
            set {
                // The zone is forced to -1 unless both a channel and an alert are selected; the
                // accepted zone is remembered per channel in the second column of
                // _channelPrefsArr. No roadway update is made because the roadway's zones array
                // depends only on the channel and alert.
                if (ChannelSelected < 0 || AlertSelected < 0) {
                    _setupHyperlink.ZoneNumber = -1;
                    return;
                }
                _setupHyperlink.ZoneNumber = value;
                _channelPrefsArr[ChannelSelected, 1] = _setupHyperlink.ZoneNumber;
            }
        }
        #endregion

        #region Number of Active Channels
        /// <summary>
        /// The number of enabled channels.
        /// </summary>
        public int NumActiveChannels {
            // Counts entries that are present and enabled, giving 0 when there is no channel
            // array; LoadSidebars uses it to size the right sidebar's option list.
            get {
                int index = 0;
                if (_channels != null) {
                    for (int i = 0; i < _channels.Length; i++) {
                        if (_channels[i] != null && _channels[i].Enabled) {
                            index++;
                        }
                    }
                }
                return index;
            }
        }
        #endregion

        #region Number of Active Alerts
        /// <summary>
        /// The number of enabled alerts.
        /// </summary>
        public int NumActiveAlerts {
            get {
                int index = 0;
                // Gives 0 unless the selected channel is a valid index with an alerts array;
                // otherwise every enabled alert of that channel is counted.
                if (_channels != null && ChannelSelected >= 0 && ChannelSelected < _channels.Length &&
                    _channels[ChannelSelected] != null && _channels[ChannelSelected].Alerts != null)
                {
                    for (int i = 0; i < _channels[ChannelSelected].Alerts.Length; i++) {
                        if (_channels[ChannelSelected].Alerts[i].Enabled) {
                            index++;
                        }
                    }
                }
                return index;
            }
        }
        #endregion

        #region Number of Active Zones
        /// <summary>
        /// The number of enabled zones.
        /// </summary>
        public int NumActiveZones {
            get {
                int index = 0;
                // Gives 0 unless channel and alert both index existing objects and the alert has a
                // zones array; then the enabled zones of that alert are counted.
                if (_channels != null && ChannelSelected >= 0 && ChannelSelected < _channels.Length &&
                   _channels[ChannelSelected] != null &&
                    AlertSelected >= 0 && AlertSelected < _channels[ChannelSelected].Alerts.Length &&
                    _channels[ChannelSelected].Alerts[AlertSelected] != null &&
                    _channels[ChannelSelected].Alerts[AlertSelected].Zones != null)
                {
                    for (int i = 0; i < _channels[ChannelSelected].Alerts[AlertSelected].Zones.Length; i++) {
                        if (_channels[ChannelSelected].Alerts[AlertSelected].Zones[i].Enabled) {
                            index++;
                        }
                    }
                }
                return index;
            }
        }
        #endregion
        #endregion

        #region Events and Methods

        #region Data handling
        /// <summary>
        /// The thread that gets tracker data from the sensor and declares it in the driver.
        /// </summary>
        private void DataThread() {
            // Runs on its own thread until _killDataThread is set. Each pass reads the current
            // selection, asks the sensor for the most specific data it allows, and stores a
            // successful reply in the matching message field under _trackerMutex for
            // DataTimerTick. It also counts, per channel, each rise of that channel's state bit
            // from 0 to 1 between consecutive successful replies.
            byte chStates = 0;
            // Channel state bits of the previous successful reply, compared with each new reply to
            // find rising edges.
            byte previttlnChannelsSignaled = 0;
            // Allocated on this thread before any reply is stored, so the timer never meets a null
            // counts array once a message field is set.
            _channelCounts = new int[8] { 0, 0, 0, 0, 0, 0, 0, 0 };

            // Both flags start false so a stale kill request or acknowledgement cannot end this
            // run early.
            _killThreadMutex.WaitOne();
            _killDataThread = false;
            _dataThreadKilled = false;
            _killThreadMutex.ReleaseMutex();

            int chSel = ChannelSelected;
            int altSel = AlertSelected;
            int znSel = ZoneSelected;
            XU3_TrackFileMsg getClear = new XU3_TrackFileMsg(chSel, altSel, znSel);
            getClear.Communicate(); //get clear counts message
            getClear.Communicate(); //send again for the new clears
            getClear.Communicate(); //and we need it a third time (for one-time channels)

            while (true) {
                _killThreadMutex.WaitOne();
                if (_killDataThread) {
                    _killThreadMutex.ReleaseMutex();
                    break;
                }
                _killThreadMutex.ReleaseMutex();

                // The selection is reread on every pass, so a change made on the UI thread takes
                // effect on the next poll without restarting the thread.
                chSel = ChannelSelected;
                altSel = AlertSelected;
                znSel = ZoneSelected;

                // The request depends on tracker data type and selection depth: with tracking
                // disabled an output message; otherwise a zone message when a zone is selected, an
                // alert message when only an alert is, and a channel message otherwise. For
                // example, channel 3, alert 1 and no zone sends XU1 with arguments (3, 1, 2).
                if (_roadway.CurrentTrackerDataType != TrackerDataType.disabled) {
                    if (znSel >= 0) {
                        XU2_TrackFileMsg znMsg = new XU2_TrackFileMsg(chSel, altSel, znSel);
                        // Only a successful exchange replaces the shared field, and it replaces
                        // any reply the timer has not yet taken.
                        if (znMsg.Communicate()) {
                            _trackerMutex.WaitOne();
                            _zoneTrackerMsg = znMsg;
                            chStates = znMsg.ChannelStates;
                            // With previous states 0b0101 and new states 0b0110, bit 1 rises and
                            // channel 1's count goes up by one; bit 2 stays set and bit 0 falls,
                            // so neither of those counts changes.
                            for (int i = 0; i < 8; i++) {
                                if (((chStates >> i) & 1) == 1 && ((previttlnChannelsSignaled >> i) & 1) == 0)
                                    _channelCounts[i]++;
                            }
                            previttlnChannelsSignaled = znMsg.ChannelStates;
                            _trackerMutex.ReleaseMutex();
                        }
                    } else if (altSel >= 0) {
                        XU1_TrackFileMsg altMsg = new XU1_TrackFileMsg(chSel, altSel, 2);
                        if (altMsg.Communicate()) {
                            _trackerMutex.WaitOne();
                            _alertTrackerMsg = altMsg;
                            chStates = altMsg.ChannelStates;
                            for (int i = 0; i < 8; i++) {
                                if (((chStates >> i) & 1) == 1 && ((previttlnChannelsSignaled >> i) & 1) == 0)
                                    _channelCounts[i]++;
                            }
                            previttlnChannelsSignaled = altMsg.ChannelStates;
                            _trackerMutex.ReleaseMutex();
                        }
                    } else {
                        // With no channel selected, the channel request falls back to channel 0.
                        if (chSel < 0) chSel = 0;
                        XU0_TrackFileMsg chMsg = new XU0_TrackFileMsg(chSel, 0, 0);
                        if (chMsg.Communicate()) {
                            _trackerMutex.WaitOne();
                            _channelTrackerMsg = chMsg;
                            chStates = chMsg.ChannelStates;
                            for (int i = 0; i < 8; i++) {
                                if (((chStates >> i) & 1) == 1 && ((previttlnChannelsSignaled >> i) & 1) == 0)
                                    _channelCounts[i]++;
                            }
                            previttlnChannelsSignaled = chMsg.ChannelStates;
                            _trackerMutex.ReleaseMutex();
                        }
                    }
                } else {
                    // The output request is always sent with indices of 0 or more, so any
                    // unselected level is sent as 0.
                    if (chSel < 0) chSel = 0;
                    if (altSel < 0) altSel = 0;
                    if (znSel < 0) znSel = 0;
                    XJ_ChannelAlertZoneOutputMsg outputMsg = new XJ_ChannelAlertZoneOutputMsg(chSel, altSel, znSel);
                    if (outputMsg.Communicate()) {
                        _trackerMutex.WaitOne();
                        _outputMsg = outputMsg;
                        chStates = outputMsg.ChannelStates;
                        for (int i = 0; i < 8; i++) {
                            if (((chStates >> i) & 1) == 1 && ((previttlnChannelsSignaled >> i) & 1) == 0)
                                _channelCounts[i]++;
                        }
                        previttlnChannelsSignaled = outputMsg.ChannelStates;
                        _trackerMutex.ReleaseMutex();
                    }
                }
                // The kill flag is only checked at the top of the loop, so stopping takes up to
                // one exchange plus this 10 ms pause.
                Thread.Sleep(10);
            }
            // This acknowledgement is what OnClosing and Dispose wait for.
            _killThreadMutex.WaitOne();
            _dataThreadKilled = true;
            _killThreadMutex.ReleaseMutex();
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Double-buffered paint: the background and the base paint are drawn into _bitmap, which
        /// is then copied to the screen in one step. The bitmap is created in OnPaintBackground, so
        /// painting relies on that having run first, and it keeps the size the form had at that
        /// first call.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {
            Graphics g2 = Graphics.FromImage(_bitmap);
            PaintEventArgs e2 = new PaintEventArgs(g2, e.ClipRectangle);

            g2.Clear(BackColor);
            base.OnPaintBackground(e2);
            base.OnPaint(e2);

            e.Graphics.DrawImage(_bitmap, 0, 0);

            g2.Dispose();
        }

        /// <summary>
        /// Paints the background into the off-screen bitmap rather than onto the screen, so the
        /// screen changes only through the single copy in OnPaint.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e) {
            if (_bitmap == null)
                _bitmap = new Bitmap(Width, Height);
            Graphics g2 = Graphics.FromImage(_bitmap);
            PaintEventArgs e2 = new PaintEventArgs(g2, e.ClipRectangle);
            base.OnPaintBackground(e2);

            g2.Dispose();
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Before closing, asks whether logging may be turned off, saves the
        /// preferences and waits for the data thread to stop.
        /// </summary>
        /// <param name="e">The CancelEventArgs object that tells us if we should
        /// continue with closing the form or not.</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            // If logging is on, the user must confirm turning it off; cancelling returns before
            // anything is saved or stopped, leaving the form fully running. Otherwise the
            // preferences are saved, the timer is stopped and the close blocks until the data
            // thread acknowledges the kill request. Dispose later repeats the save and the wait,
            // which then finishes at once.
            if (_leftSidebar.LoggingOn) {
                MessageDlg dlg = new MessageDlg(QUATEVOStrings.STR("Logging will be turned off. Continue?"),
                    MessageDlg.DlgType.OKCANCEL, true, this.ActualBounds,
                    0, 180, 100);
                dlg.Text = QUATEVOStrings.STR("Turn off?");
                dlg.Icon = this.IconCE;
                dlg.ShowDialog();
                if (!dlg.Result) {
                    e.Cancel = true;
                    return;
                }
                _leftSidebar.LoggingOn = false;
            }
            SavePrefsToRegistry(_hyperlinkToSetup);
            _dataTimer.Enabled = false;
            _killThreadMutex.WaitOne();
            // The kill request is raised only while the thread has not already stopped.
            if (!_dataThreadKilled) {
                _killDataThread = true;
            }
            _killThreadMutex.ReleaseMutex();
            while (true) {
                _killThreadMutex.WaitOne();
                if (_dataThreadKilled) {
                    _killThreadMutex.ReleaseMutex();
                    break;
                } else {
                    _killThreadMutex.ReleaseMutex();
                    Thread.Sleep(100);
                }
            }
            base.OnClosing(e);
        }
        #endregion

        #region Timer Event Handlers
        /// <summary>
        /// Consumes at most one pending reply per tick, preferring zone over alert over channel
        /// over output replies. Each field is tested outside the lock and read under it; the data
        /// thread only replaces a field with another non-null reply, so the test stays valid.
        /// Colours, queue counts, priority levels and the right sidebar are updated under
        /// _trackerMutex, while drawing and logging happen after release so they do not hold up the
        /// data thread.
        /// </summary>
        private void DataTimerTick(object sender, EventArgs e) {
            if (_zoneTrackerMsg != null) {
                _trackerMutex.WaitOne();
                Tracker[] trackers = _zoneTrackerMsg.Trackers;

                // A reply without trackers is discarded and nothing else is updated on this tick.
                if (trackers == null) {
                    _zoneTrackerMsg = null;
                    _trackerMutex.ReleaseMutex();
                    return;
                }

                // All highlights are reset first so a tracker that no longer matches does not keep
                // its previous colour.
                for (int i = 0; i < trackers.Length; i++) {
                    trackers[i].HighlightMode = TrackerHLMode.none;
                }

                // Two passes are needed: SetTrackerQCountInfo counts every tracker sharing a
                // highlight mode, so all modes must be set before any count is computed.
                if (ChannelSelected >= 0 && AlertSelected >= 0 && ZoneSelected >= 0) {
                    for (int i = 0; i < trackers.Length; i++) {
                        trackers[i].HighlightMode = GetTrackerHLMode(trackers[i]);
                    }
                    for (int i = 0; i < trackers.Length; i++) {
                        SetTrackerQCountInfo(i, ref trackers);
                        SetTrackerPriorityLevel(i, ref trackers);
                    }
                }

                if (_rightSidebar != null) {
                    // The right sidebar receives the counts array itself, not a copy, so it sees
                    // later increments made by the data thread.
                    _rightSidebar._channelCount = _channelCounts;
                    _rightSidebar.ChannelsSignaled = _zoneTrackerMsg.ChannelStates;
                    _rightSidebar.AlertsSignaled = _zoneTrackerMsg.AlertStates;
                    _rightSidebar.ZonesSignaled = _zoneTrackerMsg.ZoneStates;
                    _rightSidebar.WrongWayStatus = _zoneTrackerMsg.WWDIStatus;
                }
                // Clearing the field marks the reply as consumed; the next tick skips this branch
                // until the thread stores a new one.
                _zoneTrackerMsg = null;
                _trackerMutex.ReleaseMutex();

                // The roadway returns the trackers it shows, and only those are logged.
                Tracker[] visTrackers = _roadway.UpdateTrackers(trackers);
                _leftSidebar.LogTrackerData(visTrackers);

                int[] counts = _channelCounts;
                _leftSidebar.LogCountData(counts);
            } else if (_alertTrackerMsg != null) {
                _trackerMutex.WaitOne();
                Tracker[] trackers = _alertTrackerMsg.Trackers;

                if (trackers == null) {
                    _alertTrackerMsg = null;
                    _trackerMutex.ReleaseMutex();
                    return;
                }

                for (int i = 0; i < trackers.Length; i++) {
                    trackers[i].HighlightMode = TrackerHLMode.none;
                }

                // Same steps as the zone case, but a channel and alert selection is enough for
                // colour coding.
                if (ChannelSelected >= 0 && AlertSelected >= 0) {
                    for (int i = 0; i < trackers.Length; i++) {
                        trackers[i].HighlightMode = GetTrackerHLMode(trackers[i]);
                    }
                    for (int i = 0; i < trackers.Length; i++) {
                        SetTrackerQCountInfo(i, ref trackers);
                        SetTrackerPriorityLevel(i, ref trackers);
                    }
                }

                if (_rightSidebar != null) {
                    _rightSidebar._channelCount = _channelCounts;
                    _rightSidebar.ChannelsSignaled = _alertTrackerMsg.ChannelStates;
                    _rightSidebar.AlertsSignaled = _alertTrackerMsg.AlertStates;
                    _rightSidebar.ZonesSignaled = _alertTrackerMsg.ZoneStates;
                    _rightSidebar.WrongWayStatus = _alertTrackerMsg.WWDIStatus;
                }
                _alertTrackerMsg = null;
                _trackerMutex.ReleaseMutex();

                Tracker[] visTrackers = _roadway.UpdateTrackers(trackers);
                _leftSidebar.LogTrackerData(visTrackers);

                int[] counts = _channelCounts;
                _leftSidebar.LogCountData(counts);
            } else if (_channelTrackerMsg != null) {
                _trackerMutex.WaitOne();
                Tracker[] trackers = _channelTrackerMsg.Trackers;
                
                if (trackers == null) {
                    _channelTrackerMsg = null;
                    _trackerMutex.ReleaseMutex();
                    return;
                }

                for (int i = 0; i < trackers.Length; i++) {
                    trackers[i].HighlightMode = TrackerHLMode.none;
                }

                // In channel-only mode no zone comparison is made: a tracker the reply flags gets
                // mode a, since the switch has only a default case, and no queue count is
                // computed, which SetTrackerQCountInfo would skip for mode a anyway.
                if (ChannelSelected >= 0) {
                    for (int i = 0; i < trackers.Length; i++) {
                        if (trackers[i].Highlight) {
                            switch (ZoneSelected) {
                                default:
                                    trackers[i].HighlightMode = TrackerHLMode.a;
                                    break;
                            }
                        }
                        SetTrackerPriorityLevel(i, ref trackers);
                    }
                }

                if (_rightSidebar != null) {
                    _rightSidebar._channelCount = _channelCounts;
                    _rightSidebar.ChannelsSignaled = _channelTrackerMsg.ChannelStates;
                    _rightSidebar.AlertsSignaled = _channelTrackerMsg.AlertStates;
                    _rightSidebar.ZonesSignaled = _channelTrackerMsg.ZoneStates;
                    _rightSidebar.WrongWayStatus = _channelTrackerMsg.WWDIStatus;
                }
                _channelTrackerMsg = null;
                _trackerMutex.ReleaseMutex();

                Tracker[] visTrackers = _roadway.UpdateTrackers(trackers);
                _leftSidebar.LogTrackerData(visTrackers);

                int[] counts = _channelCounts;
                _leftSidebar.LogCountData(counts);
            } else if (_outputMsg != null) {
                _trackerMutex.WaitOne();

                if (_rightSidebar != null) {
                    _rightSidebar._channelCount = _channelCounts;
                    _rightSidebar.ChannelsSignaled = _outputMsg.ChannelStates;
                    _rightSidebar.AlertsSignaled = _outputMsg.AlertStates;
                    _rightSidebar.ZonesSignaled = _outputMsg.ZoneStates;
                }
                _outputMsg = null;
                _trackerMutex.ReleaseMutex();

                int[] counts = _channelCounts;
                _leftSidebar.LogCountData(counts);
            }

        }

        /// <summary>
        /// Disposes both the roadway popup and the popup host form, then drops the reference so a
        /// later click can build a new popup.
        /// </summary>
        private void ClosePopupTimerTick(object sender, EventArgs e) {
            _closePopupTimer.Enabled = false;
            if (_roadwayPopup != null) {
                _roadwayPopup.Dispose();
                _roadwayPopup = null;
                BaseFormPopup.Dispose();//the popup form
            }
        }
        #endregion

        #region Prefs
        /// <summary>
        /// Allows this form to read in the preferences from the registry file.
        /// </summary>
        private void FetchPrefsFromRegistry() {
            // Reads every preference from the verify key and repairs values outside the ranges
            // this form can show: the left window must lie in 0 to 2 and the tracker data type in
            // 0 to 9, otherwise 0 is used. The selection is then restored through the properties
            // and checked against the channel configuration, followed by the right sidebar window,
            // per-channel choices, sidebar states, per-window selections and tri-view types.
            BaseRegistry myReg = new BaseRegistry(BaseGlobals.FullFramework);
            _leftSidebarWindow = myReg.GetInt(HKEY_CURRENT_USER,
                "Software\\OBDELIN\\SS200\\ChannelsVerify",
                "LeftSidebarWindow");
            if (_leftSidebarWindow < 0 || _leftSidebarWindow > 2) _leftSidebarWindow = 0;

            int dataType = myReg.GetInt(HKEY_CURRENT_USER,
                "Software\\OBDELIN\\SS200\\ChannelsVerify",
                "TrackerDataType");
            if (dataType < 0 || dataType > 9) dataType = 0;
            _roadway.CurrentTrackerDataType = (TrackerDataType)dataType;
            // Allocated before the selection setters run, because AlertSelected and ZoneSelected
            // write into it.
            _channelPrefsArr = new int[8, 2];
            // Order matters: the alert setter forces -1 without a channel and the zone setter
            // forces -1 without both, so reading the channel first lets the later values survive.
            ChannelSelected = myReg.GetInt(HKEY_CURRENT_USER,
                "Software\\OBDELIN\\SS200\\ChannelsVerify",
                "ChannelSelected");
            AlertSelected = myReg.GetInt(HKEY_CURRENT_USER,
                "Software\\OBDELIN\\SS200\\ChannelsVerify",
                "AlertSelected");
            ZoneSelected = myReg.GetInt(HKEY_CURRENT_USER,
                "Software\\OBDELIN\\SS200\\ChannelsVerify",
                "ZoneSelected");
            // A channel outside 0 to 7 is left as read, and a disabled channel clears all three
            // levels. A normal channel allows alerts 0 to 3 and a latched one alerts 0 and 1, and
            // the alert and then the zone must be enabled. The checks form a chain, so once one
            // level is cleared the deeper ones are not examined; for example a latched channel
            // with stored alert 2 gets alert -1.
            if (ChannelSelected < 0 || ChannelSelected >= 8) {
                //do nothing
            } else if (!_channels[ChannelSelected].Enabled) {
                ChannelSelected = -1;
                AlertSelected = -1;
                ZoneSelected = -1;
            } else {
                ChannelType chtype = _channels[ChannelSelected].Type;
                if ((chtype == ChannelType.normal && AlertSelected > 3) ||
                    (chtype == ChannelType.latched && AlertSelected > 1)) {
                    AlertSelected = -1;
                } else if (AlertSelected >= 0 && !_channels[ChannelSelected].Alerts[AlertSelected].Enabled) {
                    AlertSelected = -1;
                } else if (ZoneSelected < 0 || ZoneSelected > 3) {
                    ZoneSelected = -1;
                } else if (!_channels[ChannelSelected].Alerts[AlertSelected].Zones[ZoneSelected].Enabled) {
                    ZoneSelected = -1;
                }
            }
            // A window of 0 or below is kept as read; any other window is kept only if window
            // minus 2 plus the disabled channels below the selected one equals the selected
            // channel, otherwise window 1 is used. With channels 0 and 2 enabled, 1 disabled and
            // channel 2 selected, stored window 3 gives 3 - 2 + 1 = 2 and is kept, while stored
            // window 2 gives 1 and becomes 1.
            string windowString = "RightSidebarWindow";
            _rightSidebarWindow = myReg.GetInt(HKEY_CURRENT_USER,
                "Software\\OBDELIN\\SS200\\ChannelsVerify",
                windowString);
            int skippedChannels = 0;
            for (int i = 0; i < ChannelSelected; i++) {
                if (!_channels[i].Enabled)
                    skippedChannels++;
            }
            if (_rightSidebarWindow > 0 &&
                ChannelSelected != _rightSidebarWindow - 2 + skippedChannels) {
                _rightSidebarWindow = 1;
            }
            int alert = 0, zone = 0;
            string alertString = "", zoneString = "";
            // Each channel's last alert and zone, which AlertSelected and ZoneSelected keep
            // current while the form runs. Alerts are checked against the channel type as above
            // and become -1 when out of range; zones are stored as read.
            for (int i = 0; i < 8; i++) {
                alertString = "Channel" + i.ToString() + "Alert";
                zoneString = "Channel" + i.ToString() + "Zone";
                alert = myReg.GetInt(HKEY_CURRENT_USER,
                    "Software\\OBDELIN\\SS200\\ChannelsVerify",
                    alertString);
                zone = myReg.GetInt(HKEY_CURRENT_USER,
                    "Software\\OBDELIN\\SS200\\ChannelsVerify",
                    zoneString);
                ChannelType chtype = _channels[i].Type;
                if (alert < 0 ||
                    (chtype == ChannelType.normal && alert > 3) ||
                    (chtype == ChannelType.latched && alert > 1)) {
                    alert = -1;
                }
                _channelPrefsArr[i, 0] = alert;
                _channelPrefsArr[i, 1] = zone;
            }
            // One expansion state per channel; negative values become 0, larger ones are cast
            // unchanged.
            _rightSidebarStates = new RightSidebarState[8];
            for (int i = 0; i < 8; i++) {
                string stateString = "Sidebar" + i.ToString() + "State";
                int state = myReg.GetInt(HKEY_CURRENT_USER,
                    "Software\\OBDELIN\\SS200\\ChannelsVerify",
                    stateString);
                if (state < 0) state = 0;
                _rightSidebarStates[i] = (RightSidebarState)state;
            }
            // Ten right sidebar windows, each with its own channel, alert and zone. The window at
            // ChannelSelected plus 2 takes the restored selection instead of its stored values:
            // channel 3 overrides row 5, and no selection (-1) overrides row 1.
            _rightSidebarPrefs = new int[10, 3];
            for (int i = 0; i < 10; i++) {
                string channelString = "Sidebar" + i.ToString() + "ChannelSel";
                alertString = "Sidebar" + i.ToString() + "AlertSel";
                zoneString = "Sidebar" + i.ToString() + "ZoneSel";
                int channel = myReg.GetInt(HKEY_CURRENT_USER,
                    "Software\\OBDELIN\\SS200\\ChannelsVerify",
                    channelString);
                alert = myReg.GetInt(HKEY_CURRENT_USER,
                    "Software\\OBDELIN\\SS200\\ChannelsVerify",
                    alertString);
                zone = myReg.GetInt(HKEY_CURRENT_USER,
                    "Software\\OBDELIN\\SS200\\ChannelsVerify",
                    zoneString);
                if (i == ChannelSelected + 2) {
                    _rightSidebarPrefs[i, 0] = ChannelSelected;
                    _rightSidebarPrefs[i, 1] = AlertSelected;
                    _rightSidebarPrefs[i, 2] = ZoneSelected;
                } else {
                    _rightSidebarPrefs[i, 0] = channel;
                    _rightSidebarPrefs[i, 1] = alert;
                    _rightSidebarPrefs[i, 2] = zone;
                }
            }
            // Each tri-view type is applied only when the stored value is not negative, leaving
            // the roadway's own value otherwise.
            dataType = myReg.GetInt(HKEY_CURRENT_USER,
                "Software\\OBDELIN\\SS200\\ChannelsVerify",
                "TriViewType1");
            if (dataType >= 0)
                _roadway.TriViewType1 = (TrackerDataType)dataType;

            dataType = myReg.GetInt(HKEY_CURRENT_USER,
                "Software\\OBDELIN\\SS200\\ChannelsVerify",
                "TriViewType2");
            if (dataType >= 0)
                _roadway.TriViewType2 = (TrackerDataType)dataType;

            dataType = myReg.GetInt(HKEY_CURRENT_USER,
                "Software\\OBDELIN\\SS200\\ChannelsVerify",
                "TriViewType3");
            if (dataType >= 0)
                _roadway.TriViewType3 = (TrackerDataType)dataType;
        }

        /// <summary>
        /// Allows this form to save its preferences to the registry file.
        /// </summary>
        /// <param name="hyperlinking">Tells us if we are leaving this form via
        /// the hyperlink or not. If we are, we want to change the selected
        /// channel to the setup jobs, but we want to save the channel that
        /// was selected before for this job.</param>
        private void SavePrefsToRegistry(bool hyperlinking) {
            // Writes the selection, per-channel choices, tracker data type, sidebar states,
            // per-window selections, window numbers and tri-view types under the verify key. It
            // reads both sidebars and the roadway, so it can only run after LoadSidebars.
            BaseRegistry myReg = new BaseRegistry(BaseGlobals.FullFramework);
            _leftSidebarWindow = _leftSidebar.CurrentWindow;
            myReg.SetInt(HKEY_CURRENT_USER,
                "Software\\OBDELIN\\SS200\\ChannelsVerify",
                "LeftSidebarWindow",
                _leftSidebarWindow);
            if (_leftSidebarWindow < 0 || _leftSidebarWindow > 2)  _leftSidebarWindow = 0;
            myReg.SetInt(HKEY_CURRENT_USER,
                "Software\\OBDELIN\\SS200\\ChannelsVerify",
                "ChannelSelected",
                ChannelSelected);
            myReg.SetInt(HKEY_CURRENT_USER,
                "Software\\OBDELIN\\SS200\\ChannelsVerify",
                "AlertSelected",
                AlertSelected);
            myReg.SetInt(HKEY_CURRENT_USER,
                "Software\\OBDELIN\\SS200\\ChannelsVerify",
                "ZoneSelected",
                ZoneSelected);
            int ch = ChannelSelected;
            int al = AlertSelected;
            int zn = ZoneSelected;
            // When leaving through the hyperlink, the selection is also written under the setup
            // key, with an unselected alert or zone written as 0; alert -1, for example, is stored
            // there as 0.
            if (hyperlinking) {
                if (ch < 0) ch = 0;
                if (al < 0) al = 0;
                if (zn < 0) zn = 0;
                myReg.SetInt(HKEY_CURRENT_USER,
                    "Software\\OBDELIN\\SS200\\ChannelsSetup",
                    "ChannelSelected",
                    ChannelSelected);
                myReg.SetInt(HKEY_CURRENT_USER,
                    "Software\\OBDELIN\\SS200\\ChannelsSetup",
                    "AlertSelected",
                    al);
                myReg.SetInt(HKEY_CURRENT_USER,
                    "Software\\OBDELIN\\SS200\\ChannelsSetup",
                    "ZoneSelected",
                    zn);
            }
            al = 0;
            zn = 0;
            string alertString = "", zoneString = "";
            // Writes back the per-channel rows that FetchPrefsFromRegistry loaded and the
            // selection setters kept current.
            for (int i = 0; i < 8; i++) {
                al = _channelPrefsArr[i, 0];
                zn = _channelPrefsArr[i, 1];
                alertString = "Channel" + i.ToString() + "Alert";
                zoneString = "Channel" + i.ToString() + "Zone";
                myReg.SetInt(HKEY_CURRENT_USER,
                    "Software\\OBDELIN\\SS200\\ChannelsVerify",
                    alertString,
                    al);
                myReg.SetInt(HKEY_CURRENT_USER,
                    "Software\\OBDELIN\\SS200\\ChannelsVerify",
                    zoneString,
                    zn);
            }
            myReg.SetInt(HKEY_CURRENT_USER,
                "Software\\OBDELIN\\SS200\\ChannelsVerify",
                "TrackerDataType",
                (int)_roadway.CurrentTrackerDataType);
            // The field is refreshed from the sidebar before writing, so the saved states are the
            // ones on screen.
            if (_rightSidebar != null && _rightSidebar.RightSidebarStates != null) {
                _rightSidebarStates = _rightSidebar.RightSidebarStates;
                for (int i = 0; i < _rightSidebar.RightSidebarStates.Length; i++) {
                    string stateString = "Sidebar" + i.ToString() + "State";
                    int state = (int)_rightSidebarStates[i];
                    myReg.SetInt(HKEY_CURRENT_USER,
                        "Software\\OBDELIN\\SS200\\ChannelsVerify",
                        stateString,
                        state);
                }
            }
            // Ten rows are written, matching the ten rows FetchPrefsFromRegistry reads back.
            if (_rightSidebar != null && _rightSidebar.WindowObjectsSelected != null) {
                _rightSidebarPrefs = _rightSidebar.WindowObjectsSelected;
                for (int i = 0; i < 10; i++) {
                    string channelString = "Sidebar" + i.ToString() + "ChannelSel";
                    alertString = "Sidebar" + i.ToString() + "AlertSel";
                    zoneString = "Sidebar" + i.ToString() + "ZoneSel";
                    ch = _rightSidebarPrefs[i, 0];
                    al = _rightSidebarPrefs[i, 1];
                    zn = _rightSidebarPrefs[i, 2];
                    myReg.SetInt(HKEY_CURRENT_USER,
                        "Software\\OBDELIN\\SS200\\ChannelsVerify",
                        channelString,
                        ch);
                    myReg.SetInt(HKEY_CURRENT_USER,
                        "Software\\OBDELIN\\SS200\\ChannelsVerify",
                        alertString,
                        al);
                    myReg.SetInt(HKEY_CURRENT_USER,
                        "Software\\OBDELIN\\SS200\\ChannelsVerify",
                        zoneString,
                        zn);
                }
            }
            if (_rightSidebar != null) {
                string windowString = "RightSidebarWindow";
                int window = _rightSidebar.CurrentWindow;
                myReg.SetInt(HKEY_CURRENT_USER,
                    "Software\\OBDELIN\\SS200\\ChannelsVerify",
                    windowString,
                    window);
            }
            myReg.SetInt(HKEY_CURRENT_USER,
                "Software\\OBDELIN\\SS200\\ChannelsVerify",
                "TriViewType1",
                (int)_roadway.TriViewType1);
            myReg.SetInt(HKEY_CURRENT_USER,
                "Software\\OBDELIN\\SS200\\ChannelsVerify",
                "TriViewType2",
                (int)_roadway.TriViewType2);
            myReg.SetInt(HKEY_CURRENT_USER,
                "Software\\OBDELIN\\SS200\\ChannelsVerify",
                "TriViewType3",
                (int)_roadway.TriViewType3);
        }
        #endregion

        #region Hyperlink To Setup
        /// <summary>
        /// Closes this form because the roadway label has been clicked.
        /// </summary>
        /// <param name="channel">The channel number we hyperlinked to (0-7).</param>
        /// <param name="alert">The alert number related to the channel (0-3).</param>
        /// <param name="zone">The zone number related to the alert (0-3).</param>
        private void HyperlinkToSetup(int channel, int alert, int zone) {
            // The flag is set before Close so that OnClosing and Dispose also save the selection
            // under the setup key. The channel, alert and zone arguments are not used; the form's
            // own selection is what gets saved.
            _hyperlinkToSetup = true;
            this.Close();
        }

        /// <summary>
        /// Points the roadway at the zones of the selected alert, or clears them when no alert is
        /// selected. The discovery range is set to -65535 and replaced only for a priority channel
        /// with alert 0 or 1, both of which take the channel's Alert1.Zone1 discovery range.
        /// </summary>
        private void UpdateRoadway() {
            if (ChannelSelected < 0 || AlertSelected < 0) {
                if (_roadway != null) {
                    _roadway.ZonesArr = null;
                }
            } else {
                _roadway.ZonesArr = _channels[ChannelSelected].Alerts[AlertSelected].Zones;
            }
            _roadway.DiscoveryRange = -65535;
            if (ChannelSelected != -1 && _channels[ChannelSelected].Type == ChannelType.priority) {
                if (AlertSelected == 0 ||
                    AlertSelected == 1) {
                    _roadway.DiscoveryRange = _channels[ChannelSelected].Alert1.Zone1.DiscoveryRange;
                }
            }
        }
        #endregion

        #region Roadway Event Handler
        /// <summary>
        /// Opens the roadway view popup when none exists and the click was outside every zone (zone
        /// below 0), or when the existing popup is hidden; otherwise the visible popup and its host
        /// form are disposed. The popup gets the channel array by reference and the current
        /// selection, and reports changes through RoadwayPopupChanged and its closing through
        /// RoadwayPopupClosed.
        /// </summary>
        private void RoadwayClicked(Point point, int zone) {
            if ((zone < 0 && _roadwayPopup == null) || !_roadwayPopup.Visible) {
                ClosePopups();
                _roadwayPopup = new RoadwayPopup(ref _channels,
                    ChannelSelected, AlertSelected, ZoneSelected);
                _roadwayPopup.ViewChanged += new RoadwayPopup.RoadwayPopupEvent(RoadwayPopupChanged);
                _roadwayPopup.Location = BaseGlobals.MultiAdjust(new Point(23, 70), true, true, true);
                _roadwayPopup.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(RoadwayPopupClosed);
                CreatePopup(_roadwayPopup, QUATEVOStrings.STR("Select Roadway View"), false);
            } else {
                if (_roadwayPopup != null) {
                    _roadwayPopup.Visible = false;
                    _roadwayPopup.Dispose();
                    _roadwayPopup = null;
                    BaseFormPopup.Dispose();//the popup form
                }
            }
        }

        /// <summary>
        /// Applies a selection chosen in the roadway popup and refreshes the highlighting. If the
        /// right sidebar's current window is above 0, the channel's state is set and the sidebar
        /// moves to that channel's window: channel 2, alert 1, zone 0 sets a1Expanded and stores
        /// (2, 1, 0) in that window's row; an alert without a zone gives expanded, and no alert
        /// gives collapsed.
        /// </summary>
        private void RoadwayPopupChanged(int channel, int alert, int zone) {
            ChannelSelected = channel;
            AlertSelected = alert;
            ZoneSelected = zone;
            bool[] zonesTrue = new bool[] { true, true, true, true };
            if (_roadway != null && channel >= 0 && alert >= 0) {
                if (zone >= 0 && zone <= 3) {
                    zonesTrue = new bool[]{ false, false, false, false };
                    zonesTrue[zone] = true;
                }
            }
            _roadway.ZonesHighlighted = zonesTrue;
            _setupHyperlink.Refresh();
            _roadway.Refresh();

            // The sidebar's own arrays are fetched, changed and set back, so the stored states and
            // rows stay in step with what the sidebar shows.
            if (_rightSidebar != null && _rightSidebar.CurrentWindow > 0) {
                int changeToIndex = _rightSidebar.GetChannelWindow(channel);
                _rightSidebarStates = _rightSidebar.RightSidebarStates;
                _rightSidebarPrefs = _rightSidebar.WindowObjectsSelected;
                if (channel >= 0) {
                    if (alert >= 0) {
                        if (zone >= 0) {
                            switch (alert) {
                                case 0:
                                    _rightSidebarStates[channel] = RightSidebarState.a0Expanded;
                                    break;
                                case 1:
                                    _rightSidebarStates[channel] = RightSidebarState.a1Expanded;
                                    break;
                                case 2:
                                    _rightSidebarStates[channel] = RightSidebarState.a2Expanded;
                                    break;
                                case 3:
                                    _rightSidebarStates[channel] = RightSidebarState.a3Expanded;
                                    break;
                            }
                        } else {
                            _rightSidebarStates[channel] = RightSidebarState.expanded;
                        }
                    } else {
                        _rightSidebarStates[channel] = RightSidebarState.collapsed;
                    }
                }
                _rightSidebarPrefs[changeToIndex, 0] = channel;
                _rightSidebarPrefs[changeToIndex, 1] = alert;
                _rightSidebarPrefs[changeToIndex, 2] = zone;
                _rightSidebar.WindowObjectsSelected = _rightSidebarPrefs;
                _rightSidebar.RightSidebarStates = _rightSidebarStates;
                _rightSidebar.ChangeWindow(changeToIndex);
            }

        }

        /// <summary>
        /// Only a plain close starts the delayed disposal in ClosePopupTimerTick; other results
        /// leave the popup alone.
        /// </summary>
        private void RoadwayPopupClosed(Object sender, BaseDlgBox.DlgBoxResult result) {
            if (result == BaseDlgBox.DlgBoxResult.CLOSED) {
                _closePopupTimer.Enabled = true;
            }
        }

        #endregion

        #region Sidebars
        /// <summary>
        /// NumActiveChannels is never negative, so both sidebars are always built. The left sidebar
        /// gets 3 and the scale and logging options; the right one gets two more than the enabled
        /// channel count, with option 0 "All", then "Ch" plus the one-based number of each enabled
        /// channel, the last slot left null. With channels 0, 2 and 5 enabled the options are All,
        /// Ch1, Ch3, Ch6 and null.
        /// </summary>
        private void LoadSidebars() {
            if (NumActiveChannels >= 0) {
                string[] selectableOptions = new string[]{ QUATEVOStrings.STR("Scale"),
                    QUATEVOStrings.STR("Logging"), null }; //scale, logging

                _leftSidebar = new VerificationSidebar(ref _channels, 3,
                    selectableOptions);
                _leftSidebar.BackColor = this.BackColor;
                _leftSidebar.SideBarWidth = BaseGlobals.MultiAdjust(56, true, true);
                _leftSidebar.SideBarHeight = BaseGlobals.MultiAdjust(276, true, true);
                _leftSidebar.SideBarLocation = BaseGlobals.MultiAdjust(new Point(0, 0), true, true, true);

                _leftSidebar.CurrentWindow = _leftSidebarWindow;
                _leftSidebar.SideBarWindowChanged += new SideBarCtrl.SideBarEvent(MenuWindowChanged);
                _leftSidebar.OpenMenu += new VerificationSidebar.SidebarEvent(OpenLeftSidebarMenu);
                _leftSidebar.Parent = this;

                selectableOptions = new string[2 + NumActiveChannels];
                selectableOptions[0] = QUATEVOStrings.STR("All");
                int index = 1;
                for (int i = 0; i < _channels.Length; i++) {
                    if (_channels[i].Enabled) {
                        string item = QUATEVOStrings.STR("Ch") + (i + 1).ToString();
                        selectableOptions[index++] = item;
                    }
                }

                _rightSidebar = new VerificationSidebar(ref _channels, 2 + NumActiveChannels,
                    selectableOptions);
                _rightSidebar.BackColor = this.BackColor;
                _rightSidebar.LeftSide = false;
                _rightSidebar.SideBarWidth = BaseGlobals.MultiAdjust(58, true, true);
                _rightSidebar.SideBarHeight = BaseGlobals.MultiAdjust(276, true, true);
                _rightSidebar.SideBarLocation = BaseGlobals.MultiAdjust(new Point(176, 0), true, true, true);
                _rightSidebar.RightSidebarObjectSelected += new VerificationSidebar.SidebarEvent(RightSidebarObjectChanged);
                _rightSidebar.RightSidebarWindowChanged += new VerificationSidebar.SidebarEvent(RightSidebarChanged);
                _rightSidebar.ShowProperties += new VerificationSidebar.RightSidebarEvent(ShowSidebarObjectProperties);
                _rightSidebar.OpenMenu += new VerificationSidebar.SidebarEvent(OpenRightSidebarMenu);
                // Restored states and per-window selections are applied before ChangeWindow so the
                // restored window opens with them.
                if (_rightSidebarStates != null) {
                    _rightSidebar.RightSidebarStates = _rightSidebarStates;
                }
                if (_rightSidebarPrefs != null) {
                    _rightSidebar.WindowObjectsSelected = _rightSidebarPrefs;
                }
                _rightSidebar.ChangeWindow(_rightSidebarWindow);

                // Added after the roadway and brought to the front, so both sidebars draw above
                // it.
                this.Controls.Add(_leftSidebar);
                _leftSidebar.BringToFront();

                this.Controls.Add(_rightSidebar);
                _rightSidebar.BringToFront();
            }
        }
        #endregion

        #region Right Sidebar Event Handlers
        /// <summary>
        /// Copies the right sidebar's selection into the form, redraws the highlighting and, when
        /// the roadway popup is visible, moves its combo boxes to the same selection.
        /// </summary>
        private void RightSidebarObjectChanged(Object sender, int windowNum) {
            ClosePopups();
            ChannelSelected = _rightSidebar.ChannelSelected;
            AlertSelected = _rightSidebar.AlertSelected;
            ZoneSelected = _rightSidebar.ZoneSelected;
            bool[] zonesTrue = new bool[] { true, true, true, true };
            if (_roadway != null && ChannelSelected >= 0 &&
                AlertSelected >= 0 && ZoneSelected >= 0 && ZoneSelected <= 3) {
                zonesTrue = new bool[] { false, false, false, false };
                zonesTrue[ZoneSelected] = true;
            }
            _roadway.ZonesHighlighted = zonesTrue;
            _setupHyperlink.Refresh();
            _roadway.Refresh();

            if (_roadwayPopup != null && _roadwayPopup.Visible) {
                _roadwayPopup.CurrentChannel = ChannelSelected;
                _roadwayPopup.CurrentAlert = AlertSelected;
                _roadwayPopup.CurrentZone = ZoneSelected;
                _roadwayPopup.RepopulateComboBoxes();
            }
        }

        /// <summary>
        /// Like RightSidebarObjectChanged, except that the sidebar's selection is ignored once
        /// after construction so the restored selection survives the first window change.
        /// </summary>
        private void RightSidebarChanged(Object sender, int windowNum) {
            ClosePopups();
            if (!_skipRoadwayChanges) {
                ChannelSelected = _rightSidebar.ChannelSelected;
                AlertSelected = _rightSidebar.AlertSelected;
                ZoneSelected = _rightSidebar.ZoneSelected;
            }
            _skipRoadwayChanges = false;
            bool[] zonesTrue = new bool[] { true, true, true, true };
            if (_roadway != null && ChannelSelected >= 0 &&
                AlertSelected >= 0 && ZoneSelected >= 0 && ZoneSelected <= 3) {
                zonesTrue = new bool[] { false, false, false, false };
                zonesTrue[ZoneSelected] = true;
            }
            _roadway.ZonesHighlighted = zonesTrue;
            _setupHyperlink.Refresh();
            _roadway.Refresh();
        }

        /// <summary>
        /// The channel defaults to the current window's channel; a channel object sets it directly,
        /// alert objects set the alert, and zone objects take the alert from the sidebar's
        /// selection. The index combination picks the channel, alert or zone properties popup,
        /// titled with the channel name and one-based numbers: zone2 with sidebar alert 1 opens
        /// alert 1, zone 2 under name-Alert2-Zone3. A negative channel, or a zone without an alert,
        /// opens nothing.
        /// </summary>
        private void ShowSidebarObjectProperties(RightSidebarObject obj) {
            int chIndex = _rightSidebar.GetCurrentWindowChannel();
            int alIndex = -1;
            int znIndex = -1;
            switch (obj) {
                case RightSidebarObject.channel0:
                    chIndex = 0;
                    break;
                case RightSidebarObject.channel1:
                    chIndex = 1;
                    break;
                case RightSidebarObject.channel2:
                    chIndex = 2;
                    break;
                case RightSidebarObject.channel3:
                    chIndex = 3;
                    break;
                case RightSidebarObject.channel4:
                    chIndex = 4;
                    break;
                case RightSidebarObject.channel5:
                    chIndex = 5;
                    break;
                case RightSidebarObject.channel6:
                    chIndex = 6;
                    break;
                case RightSidebarObject.channel7:
                    chIndex = 7;
                    break;
                case RightSidebarObject.channel:
                    alIndex = znIndex = -1;
                    //go with whichever channel is already selected ( > 0-7)
                    break;
                case RightSidebarObject.alert0:
                    alIndex = 0;
                    znIndex = -1;
                    break;
                case RightSidebarObject.alert1:
                    alIndex = 1;
                    znIndex = -1;
                    break;
                case RightSidebarObject.alert2:
                    alIndex = 2;
                    znIndex = -1;
                    break;
                case RightSidebarObject.alert3:
                    alIndex = 3;
                    znIndex = -1;
                    break;
                case RightSidebarObject.zone0:
                    alIndex = _rightSidebar.AlertSelected;
                    znIndex = 0;
                    break;
                case RightSidebarObject.zone1:
                    alIndex = _rightSidebar.AlertSelected;
                    znIndex = 1;
                    break;
                case RightSidebarObject.zone2:
                    alIndex = _rightSidebar.AlertSelected;
                    znIndex = 2;
                    break;
                case RightSidebarObject.zone3:
                    alIndex = _rightSidebar.AlertSelected;
                    znIndex = 3;
                    break;
            }

            if (chIndex >= 0 && alIndex == -1 && znIndex == -1) {
                ClosePopups();
                _channelPopup = new ChannelPropsPopup(_channels[chIndex]);
                _channelPopup.Location = BaseGlobals.MultiAdjust(new Point(23, 75), true, true, true);
                CreatePopup(_channelPopup, _channels[chIndex].Name, true);
            } else if (chIndex >= 0 && alIndex >= 0 && znIndex == -1) {
                ClosePopups();
                _alertPopup = new AlertPropsPopup(_channels[chIndex], alIndex);
                _alertPopup.Location = BaseGlobals.MultiAdjust(new Point(23, 75), true, true, true);
                CreatePopup(_alertPopup,
                    _channels[chIndex].Name + "-" + QUATEVOStrings.STR("Alert") + (alIndex + 1).ToString(), true);
            } else if (chIndex >= 0 && alIndex >= 0 && znIndex >= 0) {
                ClosePopups();
                _zonePopup = new ZonePropsPopup(_channels[chIndex], alIndex, znIndex);
                _zonePopup.Location = BaseGlobals.MultiAdjust(new Point(23, 55), true, true, true);
                CreatePopup(_zonePopup,
                    _channels[chIndex].Name + "-" + QUATEVOStrings.STR("Alert") + (alIndex + 1).ToString() +
                    "-" + QUATEVOStrings.STR("Zone") + (znIndex + 1).ToString(), true);
            }
        }
        #endregion

        #region Sidebar Menus
        /// <summary>
        /// The left menu gets no channel array and is marked left-sided, which MenuWindowChanged
        /// uses to route the chosen window back to the left sidebar.
        /// </summary>
        private void OpenLeftSidebarMenu(Object sender, int windowNum) {
            ClosePopups();
            _sidebarMenu = new VerificationSidebarMenu(null, windowNum, true);
            // The y position puts the menu's bottom edge at 272 design units; a menu 100 units
            // tall starts at y 172.
            _sidebarMenu.Location = BaseGlobals.MultiAdjust(new Point(51, 272 - _sidebarMenu.Height), true, true, true);
            _sidebarMenu.SidebarWindowChanged +=
                new VerificationSidebarMenu.SidebarMenuEvent(MenuWindowChanged);
            this.CreatePopup(_sidebarMenu, QUATEVOStrings.STR("Sidebar Menu"), true);
        }

        private void OpenRightSidebarMenu(Object sender, int windowNum) {
            ClosePopups();
            _sidebarMenu = new VerificationSidebarMenu(_channels, windowNum, false);
            _sidebarMenu.Location = BaseGlobals.MultiAdjust(new Point(51, 272 - _sidebarMenu.Height), true, true, true);
            _sidebarMenu.SidebarWindowChanged +=
                new VerificationSidebarMenu.SidebarMenuEvent(MenuWindowChanged);
            this.CreatePopup(_sidebarMenu, QUATEVOStrings.STR("Sidebar Menu"), true);
        }

        /// <summary>
        /// Shared by both sidebar menus and by the left sidebar's own window-change event. It acts
        /// only while a menu is open, sending the chosen window to the sidebar that opened the menu
        /// and then closing it; without an open menu the call does nothing.
        /// </summary>
        private void MenuWindowChanged(Object sender, int window) {
            if (_sidebarMenu != null) {
                if (_sidebarMenu.LeftSide) {
                    _leftSidebar.ChangeWindow(window);
                } else {
                    _rightSidebar.ChangeWindow(window);
                }
                ClosePopups();
            }
        }
        #endregion

        #region Roadway Labels
        private void OpenTriViewPopup(TrackerDataType type1, TrackerDataType type2,
            TrackerDataType type3)
        {
            ClosePopups();
            _triViewPopup = new TriViewPopup(type1, type2, type3);
            _triViewPopup.Location = BaseGlobals.MultiAdjust(new Point(47, 137), true, true, true);
            _triViewPopup.ViewChanged += new TriViewPopup.TriViewPopupEvent(TriViewPopupChanged);
            this.CreatePopup(_triViewPopup, QUATEVOStrings.STR("Tri-view Trackers"), false);
        }

        /// <summary>
        /// Converts the current tracker data type into the position the data selector menu opens
        /// on, in the ten-entry order range, speed, eta, id, qcount, discovery range, priority,
        /// multi, none, disabled. The three type arguments are not used.
        /// </summary>
        private void OpenTrackerMenu(TrackerDataType type1, TrackerDataType type2,
            TrackerDataType type3)
        {
            ClosePopups();
            int selection = 0;
            switch (_roadway.CurrentTrackerDataType) {
                case TrackerDataType.range:
                    selection = 0;
                    break;
                case TrackerDataType.speed:
                    selection = 1;
                    break;
                case TrackerDataType.eta:
                    selection = 2;
                    break;
                case TrackerDataType.id:
                    selection = 3;
                    break;
                case TrackerDataType.qcount:
                    selection = 4;
                    break;
                case TrackerDataType.discoveryrange:
                    selection = 5;
                    break;
                case TrackerDataType.priority:
                    selection = 6;
                    break;
                case TrackerDataType.multi:
                    selection = 7;
                    break;
                case TrackerDataType.none:
                    selection = 8;
                    break;
                case TrackerDataType.disabled:
                    selection = 9;
                    break;
            }
            // The chosen position comes back through TrackerMenuChanged.
            _trackerMenu = new DataSelectorMenu(selection, true);
            _trackerMenu.Location = BaseGlobals.MultiAdjust(new Point(50, 105), true, true, true);
            _trackerMenu.DataSelectorChanged +=
                new DataSelectorMenu.DataSelectorMenuEvent(TrackerMenuChanged);
            this.CreatePopup(_trackerMenu, QUATEVOStrings.STR("Tracker Menu"), true);
        }
        #endregion

        #region Popups
        private void TriViewPopupChanged(TrackerDataType type1, TrackerDataType type2,
            TrackerDataType type3)
        {
            // The roadway keeps these types, and SavePrefsToRegistry reads them back from it as
            // TriViewType1 to TriViewType3.
            _roadway.SetTriViewData(type1, type2, type3);
        }

        /// <summary>
        /// This method closes a bunch of popup dialog boxes that may be present when
        /// it is called.
        /// </summary>
        private void ClosePopups() {
            if (_sidebarMenu != null) {
                _sidebarMenu.Hide();
                _sidebarMenu.Dispose();
                _sidebarMenu = null;
            }
            if (_roadwayPopup != null && _roadwayPopup.Visible) {
                _roadwayPopup.Hide();
                if (BaseFormPopup != null)
                    BaseFormPopup.Hide();
            }
            if (_channelPopup != null) {
                _channelPopup.Hide();
                _channelPopup.Dispose();
                _channelPopup = null;
            }
            if (_alertPopup != null) {
                _alertPopup.Hide();
                _alertPopup.Dispose();
                _alertPopup = null;
            }
            if (_zonePopup != null) {
                _zonePopup.Hide();
                _zonePopup.Dispose();
                _zonePopup = null;
            }
            if (_triViewPopup != null) {
                _triViewPopup.Hide();
                _triViewPopup.Dispose();
                _triViewPopup = null;
            }
            if (_trackerMenu != null) {
                _trackerMenu.Hide();
                _trackerMenu.Dispose();
                _trackerMenu = null;
            }
            try {
                if (BaseFormPopup != null)
                    BaseFormPopup.Hide();
            } catch {
            }
        }
        #endregion

        #region Data Selector Menu Handler
        /// <summary>
        /// Decodes the menu position into a tracker data type. The "Extended" edition uses the ten
        /// positions of OpenTrackerMenu; other editions use eight, where 5 is multi, 6 none and 7
        /// disabled. Any other position leaves the type unchanged. Choosing disabled switches the
        /// data thread to output messages on its next pass.
        /// </summary>
        private void TrackerMenuChanged(Object sender, int window) {
            ClosePopups();
            if (QUATEVODriver._sensorEdition == "Extended") {
                switch (window) {
                    case 0: //range
                        _roadway.CurrentTrackerDataType = TrackerDataType.range;
                        break;
                    case 1: //speed
                        _roadway.CurrentTrackerDataType = TrackerDataType.speed;
                        break;
                    case 2: //eta
                        _roadway.CurrentTrackerDataType = TrackerDataType.eta;
                        break;
                    case 3: //id
                        _roadway.CurrentTrackerDataType = TrackerDataType.id;
                        break;
                    case 4: //qcount
                        _roadway.CurrentTrackerDataType = TrackerDataType.qcount;
                        break;
                    case 5: //discovery range
                        _roadway.CurrentTrackerDataType = TrackerDataType.discoveryrange;
                        break;
                    case 6: //priority
                        _roadway.CurrentTrackerDataType = TrackerDataType.priority;
                        break;
                    case 7: //multi
                        _roadway.CurrentTrackerDataType = TrackerDataType.multi;
                        break;
                    case 8:
                        _roadway.CurrentTrackerDataType = TrackerDataType.none;
                        break;
                    case 9:
                        _roadway.CurrentTrackerDataType = TrackerDataType.disabled;
                        break;
                }
            } else {
                switch (window) {
                    case 0: //range
                        _roadway.CurrentTrackerDataType = TrackerDataType.range;
                        break;
                    case 1: //speed
                        _roadway.CurrentTrackerDataType = TrackerDataType.speed;
                        break;
                    case 2: //eta
                        _roadway.CurrentTrackerDataType = TrackerDataType.eta;
                        break;
                    case 3: //id
                        _roadway.CurrentTrackerDataType = TrackerDataType.id;
                        break;
                    case 4: //qcount
                        _roadway.CurrentTrackerDataType = TrackerDataType.qcount;
                        break;
                    case 5: //multi
                        _roadway.CurrentTrackerDataType = TrackerDataType.multi;
                        break;
                    case 6:
                        _roadway.CurrentTrackerDataType = TrackerDataType.none;
                        break;
                    case 7:
                        _roadway.CurrentTrackerDataType = TrackerDataType.disabled;
                        break;
                }
            }
        }
        #endregion

        #region Color Coding Calculation
        /// <summary>
        /// Colours one tracker against the zones of the selected alert; callers must ensure channel
        /// and alert are selected. A zone counts only if enabled and highlighted. A bin inside the
        /// zone's range places the tracker there and ends the search; otherwise the tracker may
        /// still touch a zone whose edge lies within its length, and the best such edge wins.
        /// Membership, ETA, speed and the alert match then choose the mode.
        /// </summary>
        private TrackerHLMode GetTrackerHLMode(Tracker tracker) {
            Alert currentAlert = _channels[ChannelSelected].Alerts[AlertSelected];
            int eval = 100; //set high because we want to find the minimum bin, which is closest to stopline
            int bestMatch = 100;
            bool binRangeGreater = true;
            int bestZone = -1;
            TrackerHLMode highlight = TrackerHLMode.none;
            bool alertMatch = false;

            // In traveldebug direction the tracker extends towards lower bins and the best edge is
            // the largest far range, so the search starts from 0 instead of 100.
            if (QUATEVODriver._sensorSetupInfo._trafficDirection
                == SensorSetupInfo.TrafficDirection.traveldebug)
            {
                binRangeGreater = false;
                eval = 0;
                bestMatch = 0;
            }
            for (int i = 0; i < 4; i++) {
                // eval holds the best edge found so far, so a later zone must beat it to replace
                // the highlight.
                eval = bestMatch;
                Zone zone = currentAlert.Zones[i];
                if (zone.Enabled && _roadway.ZonesHighlighted[i]) {
                    bool inZone = false;
                    if (tracker.Bin >= zone.NearRange && tracker.Bin <= zone.FarRange) {
                        inZone = true;
                        bestZone = i;
                    } else {
                        // The tracker's length in bins is the virtual length divided by 5, or 7.5
                        // for "Extended". With virtual length 20 the length is 4 bins, so a
                        // tracker at bin 10 spans 10 to 14; a zone from 12 to 20 has its near edge
                        // inside that span, and 12 below 100 makes it the best match so far
                        // without ending the search.
                        double binMult = 5;
                        if (QUATEVODriver._sensorEdition == "Extended")
                            binMult = 7.5;
                        int trackerLow = tracker.Bin;
                        int trackerHigh = trackerLow + (int)(QUATEVODriver._sensorSetupInfo._virtualLength / binMult);
                        if (!binRangeGreater) {
                            trackerHigh = tracker.Bin;
                            trackerLow = trackerHigh - (int)(QUATEVODriver._sensorSetupInfo._virtualLength / binMult);
                        }
                        if ((zone.NearRange >= trackerLow && zone.NearRange <= trackerHigh) ||
                            (zone.NearRange >= trackerHigh && zone.NearRange <= trackerLow) ||
                            (zone.FarRange >= trackerLow && zone.FarRange <= trackerHigh) ||
                            (zone.FarRange >= trackerHigh && zone.FarRange <= trackerLow))
                        {
                            if (binRangeGreater && zone.NearRange < eval) {
                                bestMatch = zone.NearRange;
                                inZone = true;
                            } else if (!binRangeGreater && zone.FarRange > eval) {
                                bestMatch = zone.FarRange;
                                inZone = true;
                            }
                        }
                    }
                    alertMatch = false;
                    // With channel 0 a priority combo channel, the tracker belongs to the first
                    // sorted priority channel whose Alert1.Zone1 discovery range it reaches, or to
                    // the last entry if none. With sorted channels 2, 0, 5 at 500, 300, 100 plus
                    // the repeated 5, a tracker at 350 belongs to channel 0 and matches alert 0
                    // only when channel 0 is selected; one at 50 falls to channel 5 and matches
                    // alert 1 when channel 5 is selected.
                    if (_channels[0].Type == ChannelType.priority && _channels[0].ComboChannel) {
                        int closestPriorityChannel = _sortedPriorityChannels[_sortedPriorityChannels.Length - 1];
                        bool priority1Found = false;
                        for (int j = _sortedPriorityChannels.Length - 2; j >= 0; j--) {
                            if (tracker.DiscoveryRange >= _channels[_sortedPriorityChannels[j]].Alert1.Zone1.DiscoveryRange) {
                                closestPriorityChannel = _sortedPriorityChannels[j];
                                priority1Found = true;
                            }
                        }
                        if (AlertSelected == 0) {
                            if (priority1Found && closestPriorityChannel == ChannelSelected) {
                                alertMatch = true;
                            }
                        }
                        if (AlertSelected == 1) {
                            if (!priority1Found && closestPriorityChannel == ChannelSelected) {
                                alertMatch = true;
                            }
                        }
                    } else if (_channels[ChannelSelected].Type == ChannelType.priority) {
                        if (AlertSelected == 0 && tracker.DiscoveryRange >= zone.DiscoveryRange) {
                            alertMatch = true;
                        } else if (AlertSelected == 1 && tracker.DiscoveryRange < _channels[ChannelSelected].Alert1.Zone1.DiscoveryRange) {
                            alertMatch = true;
                        } else if (AlertSelected == 2) {
                            alertMatch = true;
                        }
                    } else {
                        alertMatch = true;
                    }
                    // Plain zone membership is the fallback mode; the ETA, speed and alert checks
                    // below may replace it.
                    if (inZone) {
                        switch (i) {
                            case 0:
                                highlight = TrackerHLMode.azone0;
                                break;
                            case 1:
                                highlight = TrackerHLMode.azone1;
                                break;
                            case 2:
                                highlight = TrackerHLMode.azone2;
                                break;
                            case 3:
                                highlight = TrackerHLMode.azone3;
                                break;
                        }
                        // A disabled ETA or speed window always passes. A maximum ETA of exactly
                        // 25.5 is open-ended, so a tracker with ETA 30 still passes when it meets
                        // the minimum.
                        bool etaInRange = false;
                        if (!zone.ETAEnabled || (zone.ETAEnabled &&
                            tracker.ETA >= zone.MinETA &&
                            (tracker.ETA <= zone.MaxETA || (zone.MaxETA == 25.5 && tracker.ETA > zone.MaxETA)) ) )
                        {
                            etaInRange = true;
                        }
                        bool speedInRange = false;
                        if (!zone.SpeedEnabled || (zone.SpeedEnabled &&
                            tracker.Speed >= zone.MinSpeed &&
                            tracker.Speed <= zone.MaxSpeed) )
                        {
                            speedInRange = true;
                        }

                        // Modes rank from all criteria met, through ETA and speed without the
                        // alert, down to ETA or speed alone with or without the alert.
                        if (etaInRange && speedInRange && alertMatch) {
                            switch (i) {
                                case (0):
                                    highlight = TrackerHLMode.allZone0;
                                    break;
                                case (1):
                                    highlight = TrackerHLMode.allZone1;
                                    break;
                                case (2):
                                    highlight = TrackerHLMode.allZone2;
                                    break;
                                case (3):
                                    highlight = TrackerHLMode.allZone3;
                                    break;
                            }
                        } else if (etaInRange && speedInRange) {
                            switch (i) {
                                case (0):
                                    highlight = TrackerHLMode.etaSpeedZone0;
                                    break;
                                case (1):
                                    highlight = TrackerHLMode.etaSpeedZone1;
                                    break;
                                case (2):
                                    highlight = TrackerHLMode.etaSpeedZone2;
                                    break;
                                case (3):
                                    highlight = TrackerHLMode.etaSpeedZone3;
                                    break;
                            }
                        } else if (etaInRange) {
                            if (alertMatch) {
                                switch (i) {
                                    case (0):
                                        highlight = TrackerHLMode.alertEtaZone0;
                                        break;
                                    case (1):
                                        highlight = TrackerHLMode.alertEtaZone1;
                                        break;
                                    case (2):
                                        highlight = TrackerHLMode.alertEtaZone2;
                                        break;
                                    case (3):
                                        highlight = TrackerHLMode.alertEtaZone3;
                                        break;
                                }
                            } else {
                                switch (i) {
                                    case (0):
                                        highlight = TrackerHLMode.etaZone0;
                                        break;
                                    case (1):
                                        highlight = TrackerHLMode.etaZone1;
                                        break;
                                    case (2):
                                        highlight = TrackerHLMode.etaZone2;
                                        break;
                                    case (3):
                                        highlight = TrackerHLMode.etaZone3;
                                        break;
                                }
                            }
                        } else if (speedInRange) {
                            if (alertMatch) {
                                switch (i) {
                                    case (0):
                                        highlight = TrackerHLMode.alertSpeedZone0;
                                        break;
                                    case (1):
                                        highlight = TrackerHLMode.alertSpeedZone1;
                                        break;
                                    case (2):
                                        highlight = TrackerHLMode.alertSpeedZone2;
                                        break;
                                    case (3):
                                        highlight = TrackerHLMode.alertSpeedZone3;
                                        break;
                                }
                            } else {
                                switch (i) {
                                    case (0):
                                        highlight = TrackerHLMode.speedZone0;
                                        break;
                                    case (1):
                                        highlight = TrackerHLMode.speedZone1;
                                        break;
                                    case (2):
                                        highlight = TrackerHLMode.speedZone2;
                                        break;
                                    case (3):
                                        highlight = TrackerHLMode.speedZone3;
                                        break;
                                }
                            }
                        } else if (alertMatch && _channels[ChannelSelected].Type == ChannelType.priority
                            && AlertSelected < 2) {
                            switch (highlight) {
                                case (TrackerHLMode.azone0):
                                    highlight = TrackerHLMode.apZone0;
                                    break;
                                case (TrackerHLMode.azone1):
                                    highlight = TrackerHLMode.apZone1;
                                    break;
                                case (TrackerHLMode.azone2):
                                    highlight = TrackerHLMode.apZone2;
                                    break;
                                case (TrackerHLMode.azone3):
                                    highlight = TrackerHLMode.apZone3;
                                    break;
                                default:
                                    highlight = TrackerHLMode.ap;
                                    break;
                            }
                        }

                        // Only a bin inside a zone's range ends the loop; a zone reached only by
                        // overlap can still be replaced by a later zone with a better edge.
                        if (bestZone >= 0) {
                            break;
                        }
                    } else {
                        if (alertMatch && _channels[ChannelSelected].Type == ChannelType.priority
                            && AlertSelected < 2) {
                            highlight = TrackerHLMode.ap;
                        }
                    }
                }
            }
            return highlight;
        }

        /// <summary>
        /// Resets the tracker to level 0 and "- - -", then ranks it. With a priority combo channel
        /// the level is one plus the first sorted position whose raw discovery range the tracker
        /// reaches, or the sorted list's length if none. On a single priority channel the ranges of
        /// alerts 0 and 1, each plus the stop-bar distance, give levels 1 and 2.
        /// </summary>
        private void SetTrackerPriorityLevel(int index, ref Tracker[] trackers) {
            if (trackers != null && trackers[index] != null) {
                trackers[index].PriorityLevelString = "- - -";
                trackers[index].PriorityLevel = 0;
                // With sorted channels 2, 0, 5 at 500, 300, 100 and the repeated last entry, a
                // tracker at 350 is first reached at position 1 and gets level 2 shown as "+2",
                // while one at 50 keeps level 4, "+4".
                if (_channels[0].Type == ChannelType.priority && _channels[0].ComboChannel) {
                    int highestPriorityLevel = _sortedPriorityChannels.Length;
                    string highestPriorityLevelString = "+" + _sortedPriorityChannels.Length.ToString();
                    for (int i = _sortedPriorityChannels.Length - 2; i >= 0; i--) {
                        if (trackers[index].DiscoveryRange >= _channels[_sortedPriorityChannels[i]].Alert1.Zone1.DiscoveryRange) {
                            highestPriorityLevel = i + 1;
                            highestPriorityLevelString = "+" + (i + 1).ToString();
                        }
                    }
                    trackers[index].PriorityLevel = highestPriorityLevel;
                    trackers[index].PriorityLevelString = highestPriorityLevelString;
                } else if (_channels[ChannelSelected].Type == ChannelType.priority) {
                    // With stop-bar distance 50 and zone ranges 300 for alert 0 and 100 for alert
                    // 1, a tracker at 400 gets level 1, one at 200 level 2, and one at 120 stays
                    // at 0.
                    if (_channels[ChannelSelected].Alerts[0].Zone1.Enabled &&
                        _channels[ChannelSelected].Alerts[0].Zone1.DiscoveryRange
                        + QUATEVODriver._sensorSetupInfo._distanceToStopBar
                        <= trackers[index].DiscoveryRange)
                    {
                        trackers[index].PriorityLevel = 1;
                        trackers[index].PriorityLevelString = "1";
                    } else if (_channels[ChannelSelected].Alerts[1].Zone1.Enabled &&
                        _channels[ChannelSelected].Alerts[1].Zone1.DiscoveryRange
                        + QUATEVODriver._sensorSetupInfo._distanceToStopBar
                        <= trackers[index].DiscoveryRange &&
                        trackers[index].DiscoveryRange <
                        _channels[ChannelSelected].Alerts[0].Zone1.DiscoveryRange
                        + QUATEVODriver._sensorSetupInfo._distanceToStopBar)
                    {
                        trackers[index].PriorityLevel = 2;
                        trackers[index].PriorityLevelString = "2";
                    }
                }
            }
        }
        /// <summary>
        /// Resets the queue-count fields, then, for a tracker in a mode other than none and a,
        /// counts the trackers sharing its mode; only allZone modes are counted, so other modes
        /// report 0. The zone matching the mode supplies either fixed limits or dynamic density
        /// settings. The average speed is rounded: speeds 30 and 33 give 63 / 2 + 0.5 = 32 after
        /// truncation.
        /// </summary>
        private void SetTrackerQCountInfo(int index, ref Tracker[] trackers) {
            if (trackers != null && trackers[index] != null) {
                trackers[index].QualifiedCountString = "- - -";
                trackers[index].QualifiedCount = 0;
                trackers[index].UsingDynamicDensity = false;
                TrackerHLMode mode = trackers[index].HighlightMode;
                if (mode != TrackerHLMode.none && mode != TrackerHLMode.a) {
                    int qualifiedCount = 0;
                    int sumOfQualifiedSpeeds = 0;
                    for (int i = 0; i < trackers.Length; i++) {
                        if (trackers[i].HighlightMode == mode) {
                            if (mode == TrackerHLMode.allZone0 ||
                                mode == TrackerHLMode.allZone1 ||
                                mode == TrackerHLMode.allZone2 ||
                                mode == TrackerHLMode.allZone3)
                            {
                                qualifiedCount++;
                                sumOfQualifiedSpeeds += trackers[i].Speed;
                            }
                        }
                    }
                    if (qualifiedCount > 0) {
                        sumOfQualifiedSpeeds = (int)((float)sumOfQualifiedSpeeds / qualifiedCount + 0.5f);
                    }

                    // Modes not listed below, such as the alert and priority variants, leave this
                    // newly constructed Zone in use.
                    Zone zon = new Zone();
                    if (mode == TrackerHLMode.allZone0 || mode == TrackerHLMode.speedZone0 ||
                        mode == TrackerHLMode.etaZone0 || mode == TrackerHLMode.azone0)
                    {
                        zon = _channels[ChannelSelected].Alerts[AlertSelected].Zones[0];
                    } else if (
                        mode == TrackerHLMode.allZone1 || mode == TrackerHLMode.speedZone1 ||
                        mode == TrackerHLMode.etaZone1 || mode == TrackerHLMode.azone1)
                    {
                        zon = _channels[ChannelSelected].Alerts[AlertSelected].Zones[1];
                    } else if (
                        mode == TrackerHLMode.allZone2 || mode == TrackerHLMode.speedZone2 ||
                        mode == TrackerHLMode.etaZone2 || mode == TrackerHLMode.azone2)
                    {
                        zon = _channels[ChannelSelected].Alerts[AlertSelected].Zones[2];
                    } else if (
                        mode == TrackerHLMode.allZone3 || mode == TrackerHLMode.speedZone3 ||
                        mode == TrackerHLMode.etaZone3 || mode == TrackerHLMode.azone3)
                    {
                        zon = _channels[ChannelSelected].Alerts[AlertSelected].Zones[3];
                    }

                    string qString = "";
                    // Fixed limits: the count is shown with two digits, followed, except in multi
                    // view, by (00) inside the limits or the distance past the limit crossed.
                    // Count 3 with limits 5 to 10 gives "03(-02)", and count 12 gives "12(+02)".
                    // QualifiedCount keeps the raw count because it is stored before the
                    // adjustment.
                    if (!zon.DynamicDensityEnabled) {
                        trackers[index].UsingDynamicDensity = false;
                        trackers[index].QualifiedCount = qualifiedCount;
                        int minQ = zon.MinQualifiedCount;
                        int maxQ = zon.MaxQualifiedCount;
                        if (qualifiedCount < 10) {
                            qString += "0";
                        }
                        qString += qualifiedCount.ToString();
                        if (_roadway.CurrentTrackerDataType != TrackerDataType.multi) {
                            if (qualifiedCount >= minQ && qualifiedCount <= maxQ) {
                                qString += "(00)";
                            } else if (qualifiedCount < minQ) {
                                qualifiedCount = minQ - qualifiedCount;
                                qString += "(-";
                                if (qualifiedCount < 10) {
                                    qString += "0";
                                }
                                qString += qualifiedCount.ToString();
                                qString += ")";
                            } else if (qualifiedCount > maxQ) {
                                qualifiedCount -= maxQ;
                                qString += "(+";
                                if (qualifiedCount < 10) {
                                    qString += "0";
                                }
                                qString += qualifiedCount.ToString();
                                qString += ")";
                            }
                        }
                        trackers[index].QualifiedCountString = qString;
                    } else if (zon.DynamicDensityEnabled) {
                        // Dynamic density: capacity is the zone length times 5, scaled by the
                        // capacity percentage and the scale factor in tenths; the divisor is the
                        // average speed times 1.4667 times the headway in tenths, at least 1; qMax
                        // is their rounded quotient. Zone 10 to 30, capacity 80 and scale 10 give
                        // 80; speed 30 and headway 20 give 88; qMax is (80 + 44) / 88 = 1, so two
                        // trackers show "02 (200%)". QualifiedCount then holds qMax.
                        trackers[index].UsingDynamicDensity = true;
                        int triArea = (Math.Abs(zon.FarRange - zon.NearRange) * 5);
                        int qMax = 0;
                        if (qualifiedCount > 0) {
                            int cap = (int)(triArea * (zon.DDCapacity / 100f) * (zon.DDScaleFactor / 10f));
                            int arbMult = (int)(sumOfQualifiedSpeeds * 1.4667f * (zon.DDHeadway / 10f));//times 1.4667 because MPH is 1.4667 ft per sec
                            if (arbMult <= 0)
                                arbMult = 1;
                            qMax = (int)((cap + (arbMult >> 1)) / arbMult);
                        }

                        // With no qualified trackers qMax stays 0 and 1 is used as the divisor, so
                        // the percentage is 0.
                        if (_roadway.CurrentTrackerDataType != TrackerDataType.multi) {
                            trackers[index].QualifiedCountString = string.Format("{0:00} ({1:000}%)", 
                                qualifiedCount, (int)((qualifiedCount / (qMax > 0 ? qMax * 1.0f : 1.0f)) * 100.0f));
                        } else {
                            trackers[index].QualifiedCountString = 
                                ((int)((qualifiedCount / (qMax > 0 ? qMax * 1.0f : 1.0f)) * 100.0f)).ToString() + "%";
                        }
                        trackers[index].QualifiedCount = qMax;
                    }
                }
            }
        }

        /// <summary>
        /// Builds _sortedPriorityChannels: the enabled priority channels ordered by their
        /// Alert1.Zone1 discovery range, largest first, with the last entry repeated once at the
        /// end. The ranges are sorted first and then mapped back to a channel index by matching the
        /// range. Channel 0 at 300, channel 2 at 500 and channel 5 at 100 give 2, 0, 5, 5. With no
        /// enabled priority channel the field is not assigned.
        /// </summary>
        private void SortPriorityChannels() {
            int numPrInCombo = 0;
            for (int i = 0; i < _channels.Length; i++) {
                if ((_channels[i].Type == ChannelType.priority) && _channels[i].Enabled) {
                    numPrInCombo++;
                }
            }
            int[] channelOrder = new int[numPrInCombo];
            int ctr = 0;
            for (int i = 0; i < _channels.Length && ctr < channelOrder.Length; i++) {
                if ((_channels[i].Type == ChannelType.priority) && _channels[i].Enabled) {
                    channelOrder[ctr] = _channels[i].Alert1.Zone1.DiscoveryRange;
                    ctr++;
                }
            }
            // Every pair is compared and swapped whenever element i exceeds element j, which
            // leaves the ranges in descending order; 300, 500, 100 ends as 500, 300, 100.
            for (int i = 0; i < channelOrder.Length; i++) {
                for (int j = 0; j < channelOrder.Length; j++) {
                    if (channelOrder[i] > channelOrder[j]) {
                        int temp = channelOrder[i];
                        channelOrder[i] = channelOrder[j];
                        channelOrder[j] = temp;
                    }
                }
            }
            for (int i = 0; i < channelOrder.Length; i++) {
                for (int j = 0; j < _channels.Length; j++) {
                    if (_channels[j].Enabled && _channels[j].Type == ChannelType.priority) {
                        if (channelOrder[i] == _channels[j].Alert1.Zone1.DiscoveryRange) {
                            channelOrder[i] = j;
                            break;
                        }
                    }
                }
            }
            if (channelOrder.Length > 0) {
                _sortedPriorityChannels = new int[channelOrder.Length + 1];
                for (int i = 0; i < channelOrder.Length; i++) {
                    _sortedPriorityChannels[i] = channelOrder[i];
                }
                _sortedPriorityChannels[_sortedPriorityChannels.Length - 1] = channelOrder[channelOrder.Length - 1];
            }
        }
        #endregion
        #endregion

        #region Fields
        private RoadwayCtrl _roadway;
        private RoadwayPopup _roadwayPopup;
        /// <summary>
        /// Channel array passed by reference to the sidebars, popups and menus; the Channels setter
        /// copies into it in place.
        /// </summary>
        private Channel[] _channels;
        private Thread _dataThread;
        /// <summary>
        /// Set by the data thread when it leaves its loop and waited for by OnClosing and Dispose;
        /// read and written only under _killThreadMutex.
        /// </summary>
        private bool _dataThreadKilled;
        /// <summary>
        /// Request for the data thread to stop, checked once per pass under _killThreadMutex.
        /// </summary>
        private bool _killDataThread;
        private Timer _dataTimer;
        private Timer _closePopupTimer;
        private VerificationSidebar _leftSidebar;
        private VerificationSidebar _rightSidebar;
        private VerificationSidebarMenu _sidebarMenu;
        /// <summary>
        /// Latest unconsumed reply of each kind, written by the data thread and cleared by
        /// DataTimerTick, both under _trackerMutex.
        /// </summary>
        private XJ_ChannelAlertZoneOutputMsg _outputMsg;
        private XU0_TrackFileMsg _channelTrackerMsg;
        private XU1_TrackFileMsg _alertTrackerMsg;
        private XU2_TrackFileMsg _zoneTrackerMsg;
        private XU3_TrackFileMsg _getClearMsg;
        private Mutex _killThreadMutex;
        private Mutex _trackerMutex;
        private RoadwayDataHyperlink _setupHyperlink;
        private bool _hyperlinkToSetup;
        /// <summary>
        /// Per-channel last alert in column 0 and last zone in column 1, eight rows.
        /// </summary>
        private int[,] _channelPrefsArr;
        /// <summary>
        /// Channel, alert and zone for each of the ten right sidebar windows.
        /// </summary>
        private int[,] _rightSidebarPrefs;
        private RightSidebarState[] _rightSidebarStates;
        /// <summary>
        /// Right sidebar window restored from the registry and opened by LoadSidebars.
        /// </summary>
        private int _rightSidebarWindow;
        private ChannelPropsPopup _channelPopup;
        private AlertPropsPopup _alertPopup;
        private ZonePropsPopup _zonePopup;
        private TriViewPopup _triViewPopup;
        private DataSelectorMenu _trackerMenu;
        private int _leftSidebarWindow;
        /// <summary>
        /// Set during construction so the first RightSidebarChanged keeps the restored selection.
        /// </summary>
        private bool _skipRoadwayChanges;
        /// <summary>
        /// Enabled priority channel indices in descending discovery range with the last repeated;
        /// left unassigned when no enabled priority channel exists.
        /// </summary>
        private int[] _sortedPriorityChannels;
        /// <summary>
        /// Rising-edge counts per channel from the data thread, shared by reference with the right
        /// sidebar and passed to the left sidebar's count log.
        /// </summary>
        private int[] _channelCounts;
        #endregion
    }
}
