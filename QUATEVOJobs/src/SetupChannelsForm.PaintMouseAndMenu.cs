/*
 * Handles mouse hit testing, painting, the copy/paste context menu and the close flow for the
 * channel setup form. On mouse down, a point is mapped to a channel tab, alert tab, zone tab or
 * filter area. The result updates _selectedChannel, _selectedAlert and _selectedZone and the
 * selections stored on the working channels, and mouse up then opens the matching filter popup. A
 * right click opens a copy/paste menu; when FullFramework is false, a press on a tab first starts
 * a hold timer that draws rings. The menu item's text tells the handlers what to copy or paste.
 * Painting goes into an off-screen bitmap that OnPaintBackground creates, and OK/Undo/Cancel and
 * OnClosing share _closeMe to decide whether the form may close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WxCommunication;

namespace QUATEVOJobs
{
    public partial class SetupChannelsForm : LorvoRa.BaseForm
    {
        /// <summary>
        /// Maps a point to an alert tab index, or returns the current _selectedAlert when the point
        /// is outside the alert tab strip or falls in a gap between tabs. The strip is a horizontal
        /// band whose edges come from ReferencePt plus offsets passed through MultiAdjust. The tab
        /// count and widths depend on the channel type.
        /// </summary>
        private int GetAlertSelected(Point pt)
        {
            if (pt.Y > LorvoRa.BaseGlobals.MultiAdjust((LorvoRa.BaseGlobals.ReferencePt.Y + 0x62), true, true))
            {
                if (pt.Y < LorvoRa.BaseGlobals.MultiAdjust((LorvoRa.BaseGlobals.ReferencePt.Y + 0x71), true, true))
                {
                    // Tabs are laid out left to right from this start; `right` holds the start of
                    // the current tab's span and `left` its end. The names are reversed from what
                    // they hold.
                    int left = LorvoRa.BaseGlobals.MultiAdjust((LorvoRa.BaseGlobals.ReferencePt.X + 3), true, true);
                    int right = left;
                    int numAlerts = 4;
                    int btnWidth = LorvoRa.BaseGlobals.MultiAdjust(0x30, true, true);
                    int tabWidth = LorvoRa.BaseGlobals.MultiAdjust(9, true, true);
                    // Latched channels show two wider tabs and priority channels three tabs with
                    // narrower gaps. Example for latched, using the offsets before MultiAdjust:
                    // tab 0 spans 0..64 from the start and tab 1 spans 73..137. A point at 68
                    // falls in the gap and returns the current selection.
                    if (this.CurrentChannel.Type == ChannelType.latched)
                    {
                        btnWidth = LorvoRa.BaseGlobals.MultiAdjust(0x40, true, true);
                        numAlerts = 2;
                    }
                    else if (this.CurrentChannel.Type == ChannelType.priority)
                    {
                        numAlerts = 3;
                        tabWidth = LorvoRa.BaseGlobals.MultiAdjust(3, true, true);
                    }
                    for (int a = 0; a < numAlerts; a++)
                    {
                        right = left;
                        // The third priority tab is narrower than the others. It is the last one,
                        // so btnWidth only needs changing here.
                        if ((a == 2) && (this.CurrentChannel.Type == ChannelType.priority))
                        {
                            btnWidth = LorvoRa.BaseGlobals.MultiAdjust(0x13, true, true);
                        }
                        // The selected tab and the other tabs are measured with the same widths,
                        // so both branches give the same span.
                        if (a == this._selectedAlert)
                        {
                            left += btnWidth;
                            if ((pt.X >= right) && (pt.X <= left))
                            {
                                return a;
                            }
                            left += tabWidth;
                        }
                        else
                        {
                            left += btnWidth;
                            if ((pt.X >= right) && (pt.X <= left))
                            {
                                return a;
                            }
                            left += tabWidth;
                        }
                    }
                }
            }
            return this._selectedAlert;
        }

        /// <summary>
        /// Maps a point to one of eight channel tabs, or returns _selectedChannel when the point is
        /// outside the tab band or in an inset. The selected tab is drawn wide and the others
        /// narrow, so each span depends on which channel is selected.
        /// </summary>
        private int GetChannelSelected(Point pt)
        {
            if (pt.Y > LorvoRa.BaseGlobals.MultiAdjust((LorvoRa.BaseGlobals.ReferencePt.Y + 4), true, true))
            {
                if (pt.Y < LorvoRa.BaseGlobals.MultiAdjust((LorvoRa.BaseGlobals.ReferencePt.Y + 0x12), true, true))
                {
                    int left = LorvoRa.BaseGlobals.MultiAdjust((LorvoRa.BaseGlobals.ReferencePt.X + 4), true, true);
                    int right = left;
                    for (int a = 0; a < 8; a++)
                    {
                        right = left;
                        // The selected tab's hit area starts 2 in from its edge, is 82 wide and is
                        // followed by a gap of 2; unselected tabs are 20 wide with no gap. Example
                        // with channel 0 selected, using the offsets before MultiAdjust: tab 0
                        // hits at 2..82, tab 1 at 84..104, tab 2 at 104..124.
                        if (a == this._selectedChannel)
                        {
                            right += LorvoRa.BaseGlobals.MultiAdjust(2, true, true);
                            left += LorvoRa.BaseGlobals.MultiAdjust(0x52, true, true);
                            if ((pt.X >= right) && (pt.X <= left))
                            {
                                return a;
                            }
                            left += LorvoRa.BaseGlobals.MultiAdjust(2, true, true);
                        }
                        else
                        {
                            left += LorvoRa.BaseGlobals.MultiAdjust(20, true, true);
                            if ((pt.X >= right) && (pt.X <= left))
                            {
                                return a;
                            }
                        }
                    }
                }
            }
            return this._selectedChannel;
        }

        /// <summary>
        /// Returns which filter field of the zone panel contains the point, testing fixed
        /// rectangles in order so the first match wins. ZoneFilter.none means no field was hit.
        /// These rectangles are not offset by ReferencePt, unlike the tab hit tests.
        /// </summary>
        private ZoneFilter GetZoneFilter(Point pt)
        {
            Rectangle tempRec = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(0x40, 0xa1, 0x99, 13), true, true, true);
            if (tempRec.Contains(pt))
            {
                return ZoneFilter.range;
            }
            tempRec = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(0x4c, 0xb5, 0x91, 13), true, true, true);
            if (tempRec.Contains(pt))
            {
                return ZoneFilter.speed;
            }
            tempRec = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(0x4c, 0xc5, 0x91, 13), true, true, true);
            if (tempRec.Contains(pt))
            {
                return ZoneFilter.eta;
            }
            tempRec = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(0x42, 0xd8, 0x9b, 13), true, true, true);
            if (tempRec.Contains(pt))
            {
                return ZoneFilter.qualcnt;
            }
            tempRec = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(0x54, 0xf7, 40, 13), true, true, true);
            if (tempRec.Contains(pt))
            {
                return ZoneFilter.headway;
            }
            tempRec = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(130, 0xf7, 40, 13), true, true, true);
            if (tempRec.Contains(pt))
            {
                return ZoneFilter.utilization;
            }
            tempRec = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(0xb0, 0xf7, 40, 13), true, true, true);
            if (tempRec.Contains(pt))
            {
                return ZoneFilter.tuning;
            }
            // A second area also maps to headway, so two separate rectangles select the same
            // filter.
            tempRec = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(0x4d, 0xe9, 0x6f, 13), true, true, true);
            if (tempRec.Contains(pt))
            {
                return ZoneFilter.headway;
            }
            return ZoneFilter.none;
        }

        /// <summary>
        /// Maps a point to one of four zone tabs stacked vertically. Simple and priority channels
        /// always use zone 0, so for them the zone tabs are never hit tested. A point outside the
        /// column or in a gap returns _selectedZone unchanged.
        /// </summary>
        private int GetZoneSelected(Point pt)
        {
            if ((this.CurrentChannel.Type == ChannelType.simple) || (this.CurrentChannel.Type == ChannelType.priority))
            {
                return 0;
            }
            if (pt.X > LorvoRa.BaseGlobals.MultiAdjust((LorvoRa.BaseGlobals.ReferencePt.X + 11), true, true))
            {
                if (pt.X < LorvoRa.BaseGlobals.MultiAdjust((LorvoRa.BaseGlobals.ReferencePt.X + 0x34), true, true))
                {
                    int top = LorvoRa.BaseGlobals.MultiAdjust((LorvoRa.BaseGlobals.ReferencePt.Y + 0x9e), true, true);
                    int bottom = top;
                    for (int a = 0; a < 4; a++)
                    {
                        bottom = top;
                        // The selected zone tab is 25 tall and the others 19, each followed by a
                        // gap of 7. Example with zone 0 selected: tab 0 spans 0..25 below the
                        // start, tab 1 spans 32..51, tab 2 spans 58..77.
                        if (a == this._selectedZone)
                        {
                            top += LorvoRa.BaseGlobals.MultiAdjust(0x19, true, true);
                            if ((pt.Y >= bottom) && (pt.Y <= top))
                            {
                                return a;
                            }
                            top += LorvoRa.BaseGlobals.MultiAdjust(7, true, true);
                        }
                        else
                        {
                            top += LorvoRa.BaseGlobals.MultiAdjust(0x13, true, true);
                            if ((pt.Y >= bottom) && (pt.Y <= top))
                            {
                                return a;
                            }
                            top += LorvoRa.BaseGlobals.MultiAdjust(7, true, true);
                        }
                    }
                }
            }
            return this._selectedZone;
        }

        /// <summary>
        /// Copies the inc/dec control's floating value into the channel's Extend and assigns the
        /// channel back through CurrentChannel. Only fval is used.
        /// </summary>
        private void ExtendIncDecChanged(int field, int val, double fval)
        {
            Channel tempChannel = this.CurrentChannel;
            tempChannel.Extend = (float) fval;
            this.CurrentChannel = tempChannel;
        }

        /// <summary>
        /// Any change of focus closes the open filter popups.
        /// </summary>
        private void FocusChanged(object sender, EventArgs e)
        {
            this.CloseFilterPopups(false);
        }

        /// <summary>
        /// Builds the hidden status dialog shown while channels are saved. It has a fixed caption
        /// label and an empty status label, and the dialog is added to this form and brought to the
        /// front so it covers other controls once made visible. The 40 ms timer starts ticking
        /// straight away with _tickCount reset, and StatusTimerTick drives the dialog from then on.
        /// </summary>
        private void InitSaveStatusDialog()
        {
            this._statusDlg = new LorvoRa.BaseDlgBox();
            // Width and Height are assigned again after Bounds, each passed through MultiAdjust on
            // its own.
            this._statusDlg.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(0x11, 0x78, 200, 0x5f), true, true, false);
            this._statusDlg.Width = LorvoRa.BaseGlobals.MultiAdjust(200, true, true);
            this._statusDlg.Height = LorvoRa.BaseGlobals.MultiAdjust(0x5f, true, true);
            this._statusDlg.DlgBoxEventNotice += new LorvoRa.BaseDlgBox.DlgBoxEvent(this.StatusDlgClose);
            this._statusDlg.UseCloseBtn = false;
            Font tempFont = LorvoRa.BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), true, true);
            this._textLabel = new Label();
            this._textLabel.Text = QUATEVOLanguage.QUATEVOStrings.STR("Saving channel configuration...");
            this._textLabel.Font = tempFont;
            this._textLabel.TextAlign = ContentAlignment.TopCenter;
            this._textLabel.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(10, 20, 180, 20), true, true, false);
            this._statusDlg.Controls.Add(this._textLabel);
            this._statusLabel = new Label();
            this._statusLabel.Text = "";
            this._statusLabel.Font = tempFont;
            this._statusLabel.TextAlign = ContentAlignment.TopCenter;
            this._statusLabel.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(10, 50, 180, 20), true, true, false);
            this._statusDlg.Controls.Add(this._statusLabel);
            base.Controls.Add(this._statusDlg);
            this._statusDlg.Visible = false;
            this._statusDlg.BringToFront();
            this._statusTimer = new System.Windows.Forms.Timer();
            this._statusTimer.Interval = 40;
            this._statusTimer.Tick += new EventHandler(this.StatusTimerTick);
            this._tickCount = 0;
            this._statusTimer.Enabled = true;
        }

        /// <summary>
        /// Sets the selected alert's output logic from the combo: index 0 selects or, index 1
        /// selects and. Any other index leaves the logic unchanged. The alert is stored back with
        /// SetAlert and the channel reassigned in every case.
        /// </summary>
        private void LogicComboChanged(object sender, EventArgs e)
        {
            Channel tempChan = this.CurrentChannel;
            Alert tempAlert = tempChan.Alerts[this._selectedAlert];
            switch (this._logicCombo.SelectedIndex)
            {
                case 0:
                    if (tempAlert.Logic != OutputLogic.or)
                    {
                        tempAlert.Logic = OutputLogic.or;
                    }
                    break;

                case 1:
                    if (tempAlert.Logic != OutputLogic.and)
                    {
                        tempAlert.Logic = OutputLogic.and;
                    }
                    break;
            }
            tempChan.SetAlert(this._selectedAlert, tempAlert);
            this.CurrentChannel = tempChan;
        }

        /// <summary>
        /// Only the integer value is used, as the maximum latched count of the current channel.
        /// </summary>
        private void MaxIncDecChanged(int field, int val, double fval)
        {
            Channel tempChannel = this.CurrentChannel;
            tempChannel.MaxLatched = val;
            this.CurrentChannel = tempChannel;
        }

        /// <summary>
        /// Drives the press-and-hold menu used when FullFramework is false. OnMouseUp resets
        /// _timerTicks to 0 and stops this timer, so a short tap never reaches the menu.
        /// </summary>
        private void MouseDownTimerTick(object sender, EventArgs e)
        {
            // Ticks 1 to 3 draw growing rings. On tick 4 the count becomes -2, the rings are
            // erased by the invalidate, and the second test then resets the count, stops the timer
            // and shows the menu at the stored point.
            this._timerTicks++;
            this.DrawRings(this._mouseDownX, this._mouseDownY);
            if (this._timerTicks > 3)
            {
                this._timerTicks = -2;
                base.Invalidate();
            }
            if (this._timerTicks < 0)
            {
                this._timerTicks = 0;
                this._mouseDownTimer.Enabled = false;
                this._contextMenu = new ContextMenu();
                this.PopupContextMenu();
                // The menu is attached only while it is shown and then detached, so later clicks
                // do not open it by default.
                base.ContextMenu = this._contextMenu;
                this.ContextMenu.Show(this, new Point(this._mouseDownX, this._mouseDownY));
                base.ContextMenu = null;
            }
        }

        /// <summary>
        /// Draws directly on the form surface rather than into _bitmap, so the rings appear at once
        /// and the next repaint removes them. Tick 1 gives a red 13x11 ring, tick 2 a white 15x13
        /// ring and tick 3 a red 17x15 ring. Each ring moves up and left by one pixel per step so
        /// the rings stay centred. Any other tick draws a zero-width red line.
        /// </summary>
        private void DrawRings(int x, int y)
        {
            Graphics g = base.CreateGraphics();
            int width = 0;
            int height = 1;
            Color ringColor = Color.Red;
            switch (this._timerTicks)
            {
                case 1:
                    width = 13;
                    height = 11;
                    break;

                case 2:
                    x--;
                    y--;
                    width = 15;
                    height = 13;
                    ringColor = Color.White;
                    break;

                case 3:
                    x -= 2;
                    y -= 2;
                    width = 17;
                    height = 15;
                    break;
            }
            base.DrawRectangle(g, ringColor, x, y, width, height);
            g.Dispose();
        }

        /// <summary>
        /// Stores the new name and redraws the channel tab so the tab label follows the text box as
        /// it is typed.
        /// </summary>
        private void NameTextChanged(object sender, EventArgs e)
        {
            Channel tempChannel = this.CurrentChannel;
            tempChannel.Name = this._nameText.Text;
            this.CurrentChannel = tempChannel;
            this.RefreshChannelTabName();
        }

        /// <summary>
        /// If the form was not already allowed to close, the cancel path runs first. It may prompt
        /// about unsaved changes and set _closeMe. If _closeMe is still false afterwards, the user
        /// declined and the close is cancelled.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (!this._closeMe)
            {
                this.OKUndoCancelClick(LorvoRa.OKUndoCancel.OKUndoCancelResult.cancel);
            }
            if (this._closeMe)
            {
                base.OnClosing(e);
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Any of the three buttons first closes the open filter popups.
        /// </summary>
        private void OKUndoCancelClick(LorvoRa.OKUndoCancel.OKUndoCancelResult result)
        {
            this.CloseFilterPopups(false);
            switch (result)
            {
                case LorvoRa.OKUndoCancel.OKUndoCancelResult.ok:
                    // The first OK sets _closeMe and saves to the registry and the sensor without
                    // closing the form here. A second OK while _closeMe is already true does
                    // nothing.
                    if (!this._closeMe)
                    {
                        this._closeMe = true;
                        this.SavePrefsToRegistry();
                        this.SaveChannelsToSensor();
                        return;
                    }
                    break;

                case LorvoRa.OKUndoCancel.OKUndoCancelResult.undo:
                    // Undo reloads the working channels from _channels and rebuilds the controls
                    // for the current channel's type. The alert enable check box is disabled for
                    // latched channels, as on a channel change in OnMouseDown.
                    this.SetWorkingChannels(this._channels);
                    this.SetupControls(this.CurrentChannel.Type);
                    if (this.CurrentChannel.Type == ChannelType.latched)
                    {
                        this._alertEnabledCheck.Enabled = false;
                    }
                    else
                    {
                        this._alertEnabledCheck.Enabled = true;
                    }
                    this.Refresh();
                    break;

                default:
                    if ((result == LorvoRa.OKUndoCancel.OKUndoCancelResult.close) || (result == LorvoRa.OKUndoCancel.OKUndoCancelResult.cancel))
                    {
                        LorvoRa.MessageDlg dlg;
                        // The prompt appears only for cancel when AnythingToSave reports changes;
                        // close skips it. Declining leaves the form open with _changesMade still
                        // true. Otherwise preferences are saved, _closeMe is set so OnClosing lets
                        // the close proceed, and the form closes.
                        if (this._changesMade = (this.AnythingToSave() && (result == LorvoRa.OKUndoCancel.OKUndoCancelResult.cancel)))
                        {
                            dlg = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Close without saving changes?"), 3, true, base.ActualBounds);
                            dlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Close?");
                            dlg.Icon = base.IconCE;
                            dlg.ShowDialog();
                            if (!dlg.Result)
                            {
                                break;
                            }
                            this._changesMade = false;
                        }
                        this.SavePrefsToRegistry();
                        this._closeMe = true;
                        base.Close();
                    }
                    break;
            }
        }

        /// <summary>
        /// Left-button handling comes first and updates the selections. The tab menu section below
        /// runs for a right click, or for any button when FullFramework is false.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            this.CloseFilterPopups(false);
            if (e.Button == MouseButtons.Left)
            {
                int alert;
                int zone;
                bool channelChange = false;
                bool alertChange = false;
                bool zoneChange = false;
                Point pt = new Point(e.X, e.Y);
                // A press consumed by the simple-zone drag logic ends the handling here.
                if (this.SimpleZoneMouseDown(e))
                {
                    return;
                }
                // Stores the filter area under the press, which OnMouseUp compares against the
                // filter area under the release.
                this.SetZoneFilter(pt);
                int channel = this.GetChannelSelected(pt);
                alert = this.GetAlertSelected(pt);
                zone = this.GetZoneSelected(pt);
                // A channel change must be handled first. It replaces the hit-tested alert and
                // zone with the selections stored on the new channel, so the tests below compare
                // against that channel's values. Only latched channels show the max-latched
                // controls and have the alert enable box disabled.
                if (this._selectedChannel != channel)
                {
                    this._selectedChannel = channel;
                    this.SetupControls(this._workingChannels[this._selectedChannel].Type);
                    alert = this._workingChannels[this._selectedChannel].SelectedAlert;
                    zone = this._workingChannels[this._selectedChannel].Alerts[alert].SelectedZone;
                    if (this.CurrentChannel.Type == ChannelType.latched)
                    {
                        this._alertEnabledCheck.Enabled = false;
                        this._maxIncDec.Visible = true;
                        this._maxLatchedCheck.Visible = true;
                    }
                    else
                    {
                        this._alertEnabledCheck.Enabled = true;
                        this._maxIncDec.Visible = false;
                        this._maxLatchedCheck.Visible = false;
                    }
                    channelChange = true;
                }
                // A new alert takes its own stored zone selection, and the alert index is also
                // saved on the working channel.
                if (this._selectedAlert != alert)
                {
                    this._selectedAlert = alert;
                    this._workingChannels[this._selectedChannel].SelectedAlert = alert;
                    zone = this.CurrentAlert.SelectedZone;
                    alertChange = true;
                }
                // Zone changes are written back into the alert with SetAlert so the selection is
                // kept per alert.
                if (this._selectedZone != zone)
                {
                    this._selectedZone = zone;
                    Alert tempAlert = this._workingChannels[this._selectedChannel].Alerts[this._selectedAlert];
                    tempAlert.SelectedZone = this._selectedZone;
                    this._workingChannels[this._selectedChannel].SetAlert(this._selectedAlert, tempAlert);
                    zoneChange = true;
                }
                // The redraw covers the largest changed level: the whole form for a channel
                // change, otherwise only the alert or zone area.
                if (channelChange)
                {
                    this.Refresh();
                }
                else if (alertChange)
                {
                    this.RefreshAlerts();
                }
                else if (zoneChange)
                {
                    this.RefreshZones();
                }
            }
            if ((e.Button == MouseButtons.Right) || !LorvoRa.BaseGlobals.FullFramework)
            {
                bool menuTabHit = false;
                int tab = 0;
                // At each index, zone tabs are tested before alert tabs and alert tabs before
                // channel tabs, so the first hit decides _menuType and stops the search. Alert
                // tabs are tested only for simple, latched and priority channels.
                while (tab < this._channelTabRect.Length)
                {
                    if ((tab < this._zoneTabRect.Length) && this._zoneTabRect[tab].Contains(e.X, e.Y))
                    {
                        menuTabHit = true;
                        this._rightClickZone = tab;
                        this._menuType = 2;
                        break;
                    }
                    if (((this.CurrentChannel.Type == ChannelType.simple) || (this.CurrentChannel.Type == ChannelType.latched)) || (this.CurrentChannel.Type == ChannelType.priority))
                    {
                        if ((tab < this._alertTabRect.Length) && this._alertTabRect[tab].Contains(e.X, e.Y))
                        {
                            menuTabHit = true;
                            this._rightClickAlert = tab;
                            this._menuType = 1;
                            break;
                        }
                    }
                    if (this._channelTabRect[tab].Contains(e.X, e.Y))
                    {
                        menuTabHit = true;
                        this._rightClickChannel = tab;
                        this._menuType = 0;
                        break;
                    }
                    tab++;
                }
                if (menuTabHit)
                {
                    // When FullFramework is false the menu waits for a hold. The ring origin is
                    // moved 7 pixels up and left of the press so the rings surround it, and the
                    // timer then shows the menu. Otherwise the menu is shown at once.
                    if (!LorvoRa.BaseGlobals.FullFramework)
                    {
                        this._mouseDownX = e.X - 7;
                        this._mouseDownY = e.Y - 7;
                        this._mouseDownTimer.Enabled = true;
                        return;
                    }
                    else
                    {
                        this._contextMenu = new ContextMenu();
                        this.PopupContextMenu();
                        base.ContextMenu = this._contextMenu;
                        this.ContextMenu.Show(this, new Point(e.X, e.Y));
                        base.ContextMenu = null;
                    }
                }
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Stopping the hold timer on release cancels a pending menu.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            this._mouseDownTimer.Enabled = false;
            this._timerTicks = 0;
            if (e.Button == MouseButtons.Left)
            {
                // Filter popups open only if neither zone drag handler consumed the release and
                // the release is in the same filter area stored on mouse down. Example: a press on
                // range and a release on speed opens nothing. A press and release on none closes
                // the popups.
                if (!this.SimpleZoneMouseUp(e) && !this.PriorityZoneMouseUp(e))
                {
                    ZoneFilter zone = this.GetZoneFilter(new Point(e.X, e.Y));
                    if (zone == this._zoneFilterSelected)
                    {
                        switch (zone)
                        {
                            case ZoneFilter.range:
                            {
                                this.ShowRangePopup();
                                return;
                            }
                            case ZoneFilter.speed:
                            case ZoneFilter.eta:
                            {
                                this.ShowBasicFiltersPopup();
                                return;
                            }
                            case ZoneFilter.qualcnt:
                            {
                                this.ShowQCountFilterPopup();
                                return;
                            }
                            case ZoneFilter.headway:
                            case ZoneFilter.utilization:
                            case ZoneFilter.tuning:
                            {
                                this.ShowDynamicDensityPopup();
                                return;
                            }
                            default:
                            {
                                this.CloseFilterPopups(false);
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Everything is drawn into _bitmap and then copied to the screen in one DrawImage call.
        /// _bitmap must already exist; OnPaintBackground creates it.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics tempGraphics = Graphics.FromImage(this._bitmap);
            PaintEventArgs tempArgs = new PaintEventArgs(tempGraphics, e.ClipRectangle);
            tempGraphics.Clear(base.BackColor);
            base.OnPaintBackground(tempArgs);
            base.OnPaint(tempArgs);
            this.DrawChannelTabs(tempGraphics);
            this.DrawChannelControls(tempGraphics);
            e.Graphics.DrawImage(this._bitmap, 0, 0);
            tempGraphics.Dispose();
        }

        /// <summary>
        /// Creates the buffer on first use at the form's size at that moment. The background is
        /// drawn into the buffer rather than on the screen, so the screen is written only by
        /// OnPaint.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (this._bitmap == null)
            {
                this._bitmap = new Bitmap(base.Width, base.Height);
            }
            Graphics tempGraphics = Graphics.FromImage(this._bitmap);
            PaintEventArgs tempArgs = new PaintEventArgs(tempGraphics, e.ClipRectangle);
            base.OnPaintBackground(tempArgs);
            tempGraphics.Dispose();
        }

        /// <summary>
        /// The beam icon sits 36 pixels above the sensor, with its horizontal position shifted
        /// right by half the distance to the lane centre.
        /// </summary>
        private void DrawBeam(ref Graphics g)
        {
            int x = 0xa7 + (QUATEVOProtocol.QUATEVODriver._sensorSetupInfo._distanceToLaneCenter / 2);
            int y = this._sensorY - 0x24;
            LorvoRa.BaseGlobals.DrawIcon(g, this._beamIcon, x, y, true);
        }

        /// <summary>
        /// Draws the sensor marker and, to its right, a label with the sensor's distance. The
        /// distance goes through FeetToBins and is made non-negative, then converted to meters or
        /// whole feet depending on _units.
        /// </summary>
        private void DrawSensor(ref Graphics g)
        {
            int x = 0xa9 + (QUATEVOProtocol.QUATEVODriver._sensorSetupInfo._distanceToLaneCenter / 2);
            int y = this._sensorY;
            int width = 0x11;
            int height = 5;
            int tempDistance = 0;
            string tempString = "";
            float metric = 0f;
            int feet = 0;
            Font smallFont = new Font("Tahoma", 7f, FontStyle.Bold);
            LorvoRa.BaseGlobals.FillRectangle(g, Color.Black, x, y, width, height, true);
            LorvoRa.BaseGlobals.FillRectangle(g, Color.White, x + 2, y + 1, width - 4, height - 2, true);
            LorvoRa.BaseGlobals.DrawLine(g, Color.White, x + 1, y + 2, (x + width) - 2, y + 2, true);
            if (this._units == Units.metric)
            {
                tempDistance = FeetToBins(this._sensorDistance);
                if (tempDistance < 0)
                {
                    tempDistance = 0 - tempDistance;
                }
                metric = BinsToMeters(tempDistance);
                tempString = metric.ToString();
            }
            else
            {
                tempDistance = FeetToBins(this._sensorDistance);
                if (tempDistance < 0)
                {
                    tempDistance = 0 - tempDistance;
                }
                feet = BinsToFeet(tempDistance);
                tempString = feet.ToString();
            }
            x += 0x12;
            y = this._sensorY - 3;
            // The label gets a white background sized to the measured text. When FullFramework is
            // false the text is shifted one pixel right inside it.
            SizeF size = g.MeasureString(tempString, smallFont);
            LorvoRa.BaseGlobals.FillRectangle(g, Color.White, x, y, ((int) size.Width) + 3, ((int) size.Height) - 1, true);
            if (!LorvoRa.BaseGlobals.FullFramework)
            {
                x++;
            }
            LorvoRa.BaseGlobals.DrawString(g, tempString, smallFont, Color.Black, x, y, true);
        }

        /// <summary>
        /// Places the stop bar relative to the sensor. A distance above 75 puts it below the
        /// drawing, shown as a "Stop bar" label with a downward arrow near the bottom. A distance
        /// from 0 to 75 draws the bar at y 258. A distance below -585 puts it above the drawing,
        /// shown with an upward arrow at the top. Any other negative distance moves the bar up from
        /// 258.
        /// </summary>
        private void DrawStopbar(ref Graphics g)
        {
            Font smallFont = new Font("Tahoma", 7f, FontStyle.Bold);
            if (this._sensorDistance >= 0)
            {
                if (this._sensorDistance > 0x4b)
                {
                    LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Stop bar"), smallFont, Color.White, 0x9e, 0xf7, true);
                    string tempString = "";
                    int tabWidth = (int) g.MeasureString(tempString, smallFont).Width;
                    int stringPos = 0xae - tabWidth;
                    LorvoRa.BaseGlobals.DrawString(g, tempString, smallFont, Color.White, stringPos, 0xf3, true);
                    LorvoRa.BaseGlobals.FillPolygon(g, Color.White, new Point[] { new Point(0xb3, 0x10b), new Point(0xaf, 0x106), new Point(0xb2, 0x106), new Point(0xb2, 0x103), new Point(0xb5, 0x103), new Point(0xb5, 0x106), new Point(0xb8, 0x106), new Point(0xb3, 0x10b) }, true);
                }
                else
                {
                    this._stopbarY = 0x102;
                    LorvoRa.BaseGlobals.DrawRectangle(g, Color.Black, 0x98, this._stopbarY - 1, 0x35, 5, true);
                    LorvoRa.BaseGlobals.FillRectangle(g, Color.White, 0x99, this._stopbarY, 0x33, 3, true);
                }
            }
            else if (this._sensorDistance < -585)
            {
                LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Stop bar"), smallFont, Color.White, 0x9e, 0x1f, true);
                string tempString = "";
                int tabWidth = (int) g.MeasureString(tempString, smallFont).Width;
                int stringPos = 0xad - tabWidth;
                LorvoRa.BaseGlobals.DrawString(g, tempString, smallFont, Color.White, stringPos, 0x27, true);
                LorvoRa.BaseGlobals.FillPolygon(g, Color.White, new Point[] { new Point(0xb3, 0x16), new Point(0xae, 0x1c), new Point(0xb2, 0x1c), new Point(0xb2, 0x1f), new Point(0xb5, 0x1f), new Point(0xb5, 0x1c), new Point(0xb8, 0x1c), new Point(0xb3, 0x16) }, true);
            }
            else
            {
                // Example: a distance of -100 gives 258 + (-20 * _pixels), so with _pixels of 2
                // the bar is at y 218.
                this._stopbarY = 0x102 + ((int) (((this._sensorDistance / 5) * this._pixels)));
                LorvoRa.BaseGlobals.DrawRectangle(g, Color.Black, 0x98, this._stopbarY - 1, 0x35, 5, true);
                LorvoRa.BaseGlobals.FillRectangle(g, Color.White, 0x99, this._stopbarY, 0x33, 3, true);
            }
            smallFont.Dispose();
        }

        /// <summary>
        /// Builds the menu for the tab that was right-clicked, as chosen by _menuType: 0 for
        /// channel, 1 for alert, 2 for zone. Copy is always offered; Paste only when something of
        /// that kind has already been copied.
        /// </summary>
        private void PopupContextMenu()
        {
            string text = "";
            bool canPaste = false;
            switch (this._menuType)
            {
                case 0:
                    text = QUATEVOLanguage.QUATEVOStrings.STR("Channel");
                    if (this._copiedChannel != null)
                    {
                        canPaste = true;
                    }
                    break;

                case 1:
                    text = QUATEVOLanguage.QUATEVOStrings.STR("Alert");
                    if (this._copiedAlert != null)
                    {
                        canPaste = true;
                    }
                    break;

                case 2:
                    text = QUATEVOLanguage.QUATEVOStrings.STR("Zone");
                    if (this._copiedZone != null)
                    {
                        canPaste = true;
                    }
                    break;
            }
            this._contextMenu.MenuItems.Clear();
            this._cmenuItem1 = new MenuItem();
            // The item text carries the localized kind word after a prefix. The click handlers
            // search this text for that word, so the text decides what is copied or pasted.
            this._cmenuItem1.Text = "&" + QUATEVOLanguage.QUATEVOStrings.STR("Copy ") + text;
            this._cmenuItem1.Enabled = true;
            this._cmenuItem1.Click += new EventHandler(this.PopupMenuCopyClick);
            this._contextMenu.MenuItems.Add(this._cmenuItem1);
            if (canPaste)
            {
                this._cmenuItem2 = new MenuItem();
                this._cmenuItem2.Text = "&" + QUATEVOLanguage.QUATEVOStrings.STR("Paste ") + text;
                this._cmenuItem2.Enabled = true;
                this._cmenuItem2.Click += new EventHandler(this.PopupMenuPasteClick);
                this._contextMenu.MenuItems.Add(this._cmenuItem2);
            }
        }

        /// <summary>
        /// The kind word must appear after position 0, which the "&amp;" prefix and Copy text
        /// ensure. Zones and alerts come from the selected channel, and a zone also from the
        /// selected alert; the right-clicked index picks the item. A new instance is built from it
        /// so later edits to the working channel do not change the stored item.
        /// </summary>
        private void PopupMenuCopyClick(object sender, EventArgs e)
        {
            if (((MenuItem) sender).Text.IndexOf(QUATEVOLanguage.QUATEVOStrings.STR("Zone")) > 0)
            {
                this._copiedZone = new Zone(this._workingChannels[this._selectedChannel].Alerts[this._selectedAlert].Zones[this._rightClickZone]);
            }
            else if (((MenuItem) sender).Text.IndexOf(QUATEVOLanguage.QUATEVOStrings.STR("Alert")) > 0)
            {
                this._copiedAlert = new Alert(this._workingChannels[this._selectedChannel].Alerts[this._rightClickAlert]);
            }
            else if (((MenuItem) sender).Text.IndexOf(QUATEVOLanguage.QUATEVOStrings.STR("Channel")) > 0)
            {
                this._copiedChannel = new Channel(this._workingChannels[this._rightClickChannel]);
            }
        }

        /// <summary>
        /// Pastes the copied item at the right-clicked index, testing zone, then alert, then
        /// channel by the item text.
        /// </summary>
        private void PopupMenuPasteClick(object sender, EventArgs e)
        {
            if ((((MenuItem) sender).Text.IndexOf(QUATEVOLanguage.QUATEVOStrings.STR("Zone")) > 0) && (this._copiedZone != null))
            {
                // Each zone range is treated as a one-pixel-wide rectangle so IntersectsWith can
                // compare the range intervals. Example: an existing zone 10..50 and a pasted zone
                // 40..80 overlap. Ranges 10..50 and 50..90 only touch and are allowed. The first
                // overlap disables the stored copied zone itself, so later pastes of it are
                // disabled too.
                for (int a = 0; a < this._workingChannels[this._selectedChannel].Alerts[this._selectedAlert].Zones.Length; a++)
                {
                    if ((a != this._rightClickZone) && this._workingChannels[this._selectedChannel].Alerts[this._selectedAlert].Zones[a].Enabled)
                    {
                        int nearRange = this._workingChannels[this._selectedChannel].Alerts[this._selectedAlert].Zones[a].NearRange;
                        int farRange = this._workingChannels[this._selectedChannel].Alerts[this._selectedAlert].Zones[a].FarRange;
                        Rectangle tempRec = new Rectangle(0, nearRange, 1, farRange - nearRange);
                        Rectangle pasteRec = new Rectangle(0, this._copiedZone.NearRange, 1, this._copiedZone.FarRange - this._copiedZone.NearRange);
                        if (tempRec.IntersectsWith(pasteRec))
                        {
                            this._copiedZone.Enabled = false;
                            LorvoRa.MessageDlg dlg = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Pasted zone was disabled due to overlapping the range of an existing zone."), 4, true, base.ActualBounds, 0, 0xaf, 0x73);
                            dlg.ShowDialog();
                            break;
                        }
                    }
                }
                this._workingChannels[this._selectedChannel].Alerts[this._selectedAlert].Zones[this._rightClickZone] = new Zone(this._copiedZone);
                if (this._workingChannels[this._selectedChannel].Type == ChannelType.simple)
                {
                    this.SetupSimpleRoadway();
                }
                this.RefreshZones();
            }
            else if ((((MenuItem) sender).Text.IndexOf(QUATEVOLanguage.QUATEVOStrings.STR("Alert")) > 0) && (this._copiedAlert != null))
            {
                // For a priority channel, the pasted alert keeps only zone 1. Alert 0 gets a
                // discovery range of at least 100 and later alerts a discovery range of 0. Alerts
                // 0 and 1 are always enabled, and the roadway layout is then rebuilt.
                this._workingChannels[this._selectedChannel].Alerts[this._rightClickAlert] = new Alert(this._copiedAlert);
                if (this._workingChannels[this._selectedChannel].Type == ChannelType.priority)
                {
                    this._workingChannels[this._selectedChannel].Alerts[this._rightClickAlert].Zone2.Enabled = false;
                    this._workingChannels[this._selectedChannel].Alerts[this._rightClickAlert].Zone3.Enabled = false;
                    this._workingChannels[this._selectedChannel].Alerts[this._rightClickAlert].Zone4.Enabled = false;
                    if (this._rightClickAlert > 0)
                    {
                        this._workingChannels[this._selectedChannel].Alerts[this._rightClickAlert].Zone1.DiscoveryRange = 0;
                    }
                    if (this._rightClickAlert == 0)
                    {
                        if (this._workingChannels[this._selectedChannel].Alerts[this._rightClickAlert].Zone1.DiscoveryRange < 100)
                        {
                            this._workingChannels[this._selectedChannel].Alerts[this._rightClickAlert].Zone1.DiscoveryRange = 100;
                        }
                    }
                    if (this._rightClickAlert == 0)
                    {
                        this._workingChannels[this._selectedChannel].Alerts[this._rightClickAlert].Enabled = true;
                    }
                    if (this._rightClickAlert == 1)
                    {
                        this._workingChannels[this._selectedChannel].Alerts[this._rightClickAlert].Enabled = true;
                    }
                    this.SetupSimpleRoadway();
                }
                this.RefreshAlerts();
            }
            else if ((((MenuItem) sender).Text.IndexOf(QUATEVOLanguage.QUATEVOStrings.STR("Channel")) > 0) && (this._copiedChannel != null))
            {
                // A priority channel can be pasted only at indexes 0 to 2. The message calls these
                // channels 1, 2 or 3.
                if ((this._rightClickChannel >= 3) && (this._copiedChannel.Type == ChannelType.priority))
                {
                    LorvoRa.MessageDlg dlg2 = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("A priority channel can only be copied to channels 1, 2, or 3."), 4, true, base.ActualBounds, 0, 0xaf, 0x73);
                    dlg2.ShowDialog();
                    return;
                }
                this._workingChannels[this._rightClickChannel] = new Channel(this._copiedChannel);
                this.SetupControls(this.CurrentChannel.Type);
                this.Refresh();
            }
        }

        private void RangePopupEventNotice(object sender, LorvoRa.BaseDlgBox.DlgBoxResult result)
        {
            // The popups are closed from a timer and not straight away, so the popup is not torn
            // down while its own close event is still running. Its close box is its only way out.
            if ((this._rangePopup != null) && (result == LorvoRa.BaseDlgBox.DlgBoxResult.Cancel))
            {
                this._closePopupsTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Repaints the alert area. For a priority channel it also recomputes _simpleZoneBounds
        /// from zone 1's range and repaints the roadway. Example: near 10, far 29 and _pixels 2
        /// give a bottom offset of 60 and a top offset of 20. The zone is then 40 tall and starts
        /// 60 above _sensorY.
        /// </summary>
        private void RefreshAlerts()
        {
            base.Invalidate(LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(6, 0x60, 0xde, 0xac), true, true, true));
            if (this.CurrentChannel.Type == ChannelType.priority)
            {
                int height = (int) ((this.CurrentChannel.Alerts[this._selectedAlert].Zone1.FarRange + 1) * this._pixels);
                int y = (int) (this.CurrentChannel.Alerts[this._selectedAlert].Zone1.NearRange * this._pixels);
                int displayHeight = height - y;
                height = this._sensorY - height;
                this._simpleZoneBounds = new Rectangle(0x9e + LorvoRa.BaseGlobals.ReferencePt.X, height + LorvoRa.BaseGlobals.ReferencePt.Y, 0x29, displayHeight);
                base.Invalidate(LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(0x80, 0x17, 0x63, 0xf4), true, true, true));
            }
        }
    }
}
