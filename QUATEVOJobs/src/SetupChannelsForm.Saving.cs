/*
 * Pushes the channel, alert and zone settings edited on this form to the sensor, and keeps the
 * form's display and saved preferences in step. SaveChannelsToSensor first forces fixed values
 * onto simple, count and priority channels, then checks that every enabled channel has an enabled
 * alert with an enabled zone, then starts SaveDataThread on a worker thread. That thread compares
 * each _channels entry with its _workingChannels copy and sends only the parts that differ, one
 * message per channel, alert or zone. It copies each value into _channels once the sensor accepts
 * it, and ends with a read-modify-write of the config settings that carries the discovery ranges
 * and the combo flag. The other methods repaint parts of the form, handle clicks on the zone
 * filter rows, open the filter popups and write the current selections to the registry.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Threading;
using System.Windows.Forms;

using QUATEVOProtocol;
using LorvoRa;
using QUATEVOLanguage;


namespace QUATEVOJobs
{
    /// <summary>Form for setting up detection channels.</summary>
    public partial class SetupChannelsForm : BaseForm
    {

        /// <summary>Method to update the channel tab.</summary>
        private void RefreshChannelTabName()
        {
            // Only the x offset depends on the channel. The value named right is passed as the
            // rectangle width, so top, width and height stay the same for every tab.
            int selectedChannelTab = 0, top = 8, right = 76, height = 15;

            // Tabs are 20 units apart starting at x 8, so channel n maps to 20 * n + 8; channel 3
            // gives 68. A value outside 0 to 7 leaves the offset at 0.
            switch (_selectedChannel)
            {
                case 0:
                selectedChannelTab = 0 + 8;
                break;
                case 1:
                selectedChannelTab = 20 + 8;
                break;
                case 2:
                selectedChannelTab = 40 + 8;
                break;
                case 3:
                selectedChannelTab = 60 + 8;
                break;
                case 4:
                selectedChannelTab = 80 + 8;
                break;
                case 5:
                selectedChannelTab = 100 + 8;
                break;
                case 6:
                selectedChannelTab = 120 + 8;
                break;
                case 7:
                selectedChannelTab = 140 + 8;
                break;
            }

            // The rectangle goes through MultiAdjust with the same three true flags the form uses
            // for every drawn area. Update then paints the invalidated area at once instead of
            // waiting for the next paint message.
            Invalidate(BaseGlobals.MultiAdjust(
                      new Rectangle(selectedChannelTab, top, right, height), true, true, true));
            Update();
        }

        /// <summary>Method to update the selected zone.</summary>
        private void RefreshZones()
        {
            // Marks the fixed zone area for repaint. There is no Update call here, so the redraw
            // happens on the form's next paint cycle.
            Invalidate(BaseGlobals.MultiAdjust(
                      new Rectangle(11, 142, 215, 124), true, true, true));
        }


        /// <summary>Method to initiate the channel setup save process.</summary>
        /// <returns><c>true</c> - If the save process has been initiated
        /// <c>false</c> - If the data is not valid</returns>
        private bool SaveChannelsToSensor()
        {
            // The forced values must be set before validation. They enable Alert1 and its Zone1 on
            // simple and count channels, which lets those channels pass the checks below.
            AdjustSimpleChannels();
            if (!ValidateBeforeSave())
            {
                // ValidateBeforeSave has already moved the channel, alert and zone selection to
                // the failing item. The type-combo handler is run with null arguments after that
                // move.
                TypeComboChanged(null, null);
                return false;
            }

            // The status dialog is set up before the thread starts because SaveDataThread calls
            // the status delegate on the first changed item it meets.
            InitSaveStatusDialog();
            _saveDataThread = new Thread(SaveDataThread);
            // Cleared before Start. SaveDataThread sets it back to true when it ends, whether it
            // finished or the user cancelled, so the flag marks the worker as done rather than
            // only as cancelled.
            _saveDataThreadKilled = false;
            _saveDataThread.Start();
            return true;
        }

        /// <summary>Method to adjust the simple channels.</summary>
        private void AdjustSimpleChannels()
        {
            // Rewrites the working copies only; nothing is sent here. Channels of any type other
            // than these three keep the values the user set.
            for (int i = 0; i < _workingChannels.Length; i++)
            {
                // A simple channel gets no delay or extend and uses only Alert1 with Zone1, with a
                // qualified count window of 1 to 25 and dynamic density off. Its other alerts and
                // zones are disabled.
                if (_workingChannels[i].Type == ChannelType.simple)
                {
                    _workingChannels[i].Delay = 0.0F;
                    _workingChannels[i].Extend = 0.0F;
                    _workingChannels[i].Alert1.Enabled = true;
                    _workingChannels[i].Alert2.Enabled = false;
                    _workingChannels[i].Alert3.Enabled = false;
                    _workingChannels[i].Alert4.Enabled = false;
                    _workingChannels[i].Alert1.Zone1.Enabled = true;
                    _workingChannels[i].Alert1.Zone1.QualifiedCountEnabled = true;
                    _workingChannels[i].Alert1.Zone1.MinQualifiedCount = 1;
                    _workingChannels[i].Alert1.Zone1.MaxQualifiedCount = 25;
                    _workingChannels[i].Alert1.Zone1.DynamicDensityEnabled = false;
                    _workingChannels[i].Alert1.Zone2.Enabled = false;
                    _workingChannels[i].Alert1.Zone3.Enabled = false;
                    _workingChannels[i].Alert1.Zone4.Enabled = false;
                    // The zone invert flags are read as an array, entry 0 is cleared, and the
                    // array is assigned back through the property.
                    bool[] inv = _workingChannels[i].Alert1.ZonesInverted;
                    inv[0] = false;
                    _workingChannels[i].Alert1.ZonesInverted = inv;
                }
                else if (_workingChannels[i].Type == ChannelType.count)
                {
                    _workingChannels[i].Delay = 0.0F;
                    _workingChannels[i].Extend = 0.0F;
                    _workingChannels[i].Alert1.Enabled = true;
                    _workingChannels[i].Alert2.Enabled = false;
                    _workingChannels[i].Alert3.Enabled = false;
                    _workingChannels[i].Alert4.Enabled = false;
                    _workingChannels[i].Alert1.Zone1.Enabled = true;
                    _workingChannels[i].Alert1.Zone1.QualifiedCountEnabled = true;
                    _workingChannels[i].Alert1.Zone1.ETAEnabled = false;
                    _workingChannels[i].Alert1.Zone1.MinQualifiedCount = 1;
                    _workingChannels[i].Alert1.Zone1.MaxQualifiedCount = 25;
                    _workingChannels[i].Alert1.Zone1.DynamicDensityEnabled = false;
                    _workingChannels[i].Alert1.Zone2.Enabled = false;
                    _workingChannels[i].Alert1.Zone3.Enabled = false;
                    _workingChannels[i].Alert1.Zone4.Enabled = false;
                    bool[] inv = _workingChannels[i].Alert1.ZonesInverted;
                    inv[0] = false;
                    _workingChannels[i].Alert1.ZonesInverted = inv;
                }
                else if (_workingChannels[i].Type == ChannelType.priority)
                {
                    _workingChannels[i].Delay = 0.0F;
                    _workingChannels[i].Extend = 0.0F;
                    _workingChannels[i].Alert4.Enabled = false;
                    for (int j = 0; j < 3; j++)
                    {
                        // Only the lower qualified count is forced here. The upper bound and
                        // Zone1's enabled flag keep the user's values.
                        _workingChannels[i].Alerts[j].Zone1.QualifiedCountEnabled = true;
                        _workingChannels[i].Alerts[j].Zone1.MinQualifiedCount = 1;
                        _workingChannels[i].Alerts[j].Zone1.DynamicDensityEnabled = false;
                        _workingChannels[i].Alerts[j].Zone2.Enabled = false;
                        _workingChannels[i].Alerts[j].Zone3.Enabled = false;
                        _workingChannels[i].Alerts[j].Zone4.Enabled = false;
                        bool[] inv = _workingChannels[i].Alerts[j].ZonesInverted;
                        inv[0] = false;
                        _workingChannels[i].Alerts[j].ZonesInverted = inv;
                    }
                }
            }
        }

        /// <summary>Method validate the data before saving.</summary>
        /// <returns><c>true</c> - If the data is valid and save process can be completed
        /// <c>false</c> - If the data is not valid and the entire save process must be aborted</returns>
        private bool ValidateBeforeSave()
        {
            // Only enabled channels are checked, so a disabled channel may have no alerts or zones
            // enabled. The first problem found stops the scan, so the user fixes one item at a
            // time.
            for (int i = 0; i < _workingChannels.Length; i++)
            {
                if (_workingChannels[i].Enabled)
                {
                    bool foundEnabledAlert = false;
                    for (int j = 0; j < _workingChannels[i].Alerts.Length; j++)
                    {
                        if (_workingChannels[i].Alerts[j].Enabled)
                        {
                            foundEnabledAlert = true;
                            bool foundEnabledZone = false;
                            // An enabled alert passes as soon as any one of its zones is enabled.
                            for (int k = 0; k < _workingChannels[i].Alerts[j].Zones.Length; k++)
                            {
                                if (_workingChannels[i].Alerts[j].Zones[k].Enabled)
                                {
                                    foundEnabledZone = true;
                                    break;
                                }
                            }
                            // This check runs inside the alert loop, so an enabled alert with no
                            // zones is reported before the channel-level check. For example,
                            // channel index 2 with alert index 1 enabled and all its zones off
                            // selects channel 2, alert 1, zone 0.
                            if (!foundEnabledZone)
                            {
                                MessageDlg msgDlgCE = new MessageDlg(QUATEVOStrings.STR("Please setup at least one zone for each enabled alert."), (int)MessageDlg.DlgType.okay, true,
                                                 this.ActualBounds, 0, 190, 100);
                                msgDlgCE.Text = QUATEVOStrings.STR("Enable zones...");
                                msgDlgCE.Icon = this.IconCE;
                                msgDlgCE.ShowDialog();
                                // Keeps the form open and points the selection at the offending
                                // item. Refresh then repaints it, so the user lands on what must
                                // be fixed.
                                _closeMe = false;
                                _selectedChannel = i;
                                _selectedAlert = j;
                                _selectedZone = 0;
                                Refresh();
                                return false;
                            }
                        }
                    }
                    // Reached only when no enabled alert was found for this enabled channel. The
                    // selection then moves to the channel's first alert.
                    if (!foundEnabledAlert)
                    {
                        MessageDlg msgDlgCE = new MessageDlg(QUATEVOStrings.STR("Please enable at least one alert for each enabled channel."), (int)MessageDlg.DlgType.okay, true,
                                                 this.ActualBounds, 0, 200, 100);
                        msgDlgCE.Text = QUATEVOStrings.STR("Enable alerts...");
                        msgDlgCE.Icon = this.IconCE;
                        msgDlgCE.ShowDialog();
                        _closeMe = false;
                        _selectedChannel = i;
                        _selectedAlert = 0;
                        Refresh();
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>Method check if there is anything to save.</summary>
        /// <returns><c>true</c> - if there is something to save
        /// <c>false</c> - if there isnt something to save</returns>
        private bool AnythingToSave()
        {
            // Uses the same flag layout as SaveDataThread. diff[0] is the channel itself, diff[j *
            // 5 + 1] is alert j, and diff[j * 5 + k + 2] is zone k of alert j; for alert 1 zone 2
            // that gives index 6 for the alert and 9 for the zone. The stride of five leaves room
            // for one alert flag and four zone flags. Returns true at the first difference found.
            for (int i = 0; i < _channels.Length; i++)
            {
                bool[] diff = _channels[i].Compare(_workingChannels[i]);

                if (diff[0]) return true;

                for (int j = 0; j < _workingChannels[i].Alerts.Length; j++)
                {
                    if (diff[j * 5 + 1]) return true;
                    for (int k = 0; k < _workingChannels[i].Alerts[j].Zones.Length; k++)
                    {
                        if (diff[j * 5 + k + 2]) return true;
                    }
                }
            }
            return false;
        }

        /// <summary>Method to save the data.</summary>
        private void SaveDataThread()
        {

            // The single-element array carries the bool argument for the status delegate and is
            // reused for every Invoke. Control.Invoke waits until the delegate has run on the UI
            // thread, so changing the element afterwards cannot affect a call still pending.
            object[] objArr = new object[1];
            // retry becomes true when the current item is done, either saved or skipped, and that
            // ends the item's loop.
            bool retry;
            objArr[0] = true;

            // Items are sent in order: the channel, then each of its alerts, then each zone of
            // that alert. Only items whose diff flag is set are sent, so unchanged settings cause
            // no traffic.
            for (int i = 0; i < _channels.Length; i++)
            {
                bool[] diff = _channels[i].Compare(_workingChannels[i]);

                if (diff[0])
                {
                    objArr[0] = true;
                    // The status delegate is marshalled to the UI thread through the parent form,
                    // with true passed before each send.
                    _parentForm.Invoke(((SetupChannelsForm)_parentForm)._showStatusDlgDelegate, objArr);
                    retry = false;
                    int retries = 0;
                    // Each failed attempt waits 50 ms, and after the third failure in a row the
                    // user is asked what to do. Cancel ends the whole save. Ignore skips this item
                    // and leaves its _channels entry unchanged, so it still counts as different.
                    // Any other answer resets the counter for three more attempts.
                    while (!retry)
                    {
                        retry = SaveUpdatedChannel(i);
                        retries++;
                        if (!retry)
                        {
                            Thread.Sleep(50);
                            if (retries == 3)
                            {
                                retries = 0;
                                SaveCfgDlg saveCfgDlg = new SaveCfgDlg(QUATEVOStrings.STR("Failed to save...\r\nChannel") + (i + 1).ToString(), ActualBounds);
                                objArr[0] = false;
                                // The status delegate gets false while the failure dialog is open
                                // and true again once it closes.
                                _parentForm.Invoke(((SetupChannelsForm)_parentForm)._showStatusDlgDelegate, objArr);
                                saveCfgDlg.ShowDialog();
                                objArr[0] = true;
                                _parentForm.Invoke(((SetupChannelsForm)_parentForm)._showStatusDlgDelegate, objArr);
                                if (saveCfgDlg.Result == DialogResult.Cancel)
                                {
                                    // Set before leaving so the form sees the worker as ended.
                                    // Later items and the config settings message are not sent.
                                    _saveDataThreadKilled = true;
                                    return;
                                }
                                if (saveCfgDlg.Result == DialogResult.Ignore) retry = true;

                            }
                        }
                    }
                }

                // Alerts are handled even when the channel-level item above was skipped with
                // Ignore.
                for (int j = 0; j < _workingChannels[i].Alerts.Length; j++)
                {
                    // Alert j's flag sits at j * 5 + 1, so alert 0 uses index 1 and alert 2 uses
                    // index 11.
                    if (diff[j * 5 + 1])
                    {
                        objArr[0] = true;
                        _parentForm.Invoke(((SetupChannelsForm)_parentForm)._showStatusDlgDelegate, objArr);
                        retry = false;
                        int retries = 0;
                        // Same retry scheme as the channel item: 50 ms between failed attempts, a
                        // prompt after every third failure, Cancel aborts and Ignore skips.
                        while (!retry)
                        {
                            retry = SaveUpdatedAlert(i, j);
                            retries++;
                            if (!retry)
                            {
                                Thread.Sleep(50);
                                if (retries == 3)
                                {
                                    retries = 0;
                                    SaveCfgDlg saveCfgDlg = new SaveCfgDlg(QUATEVOStrings.STR("Failed to save...\r\nChannel") + (i + 1).ToString() + "-" + QUATEVOStrings.STR("Alert") + (j + 1).ToString(), ActualBounds);
                                    objArr[0] = false;
                                    _parentForm.Invoke(((SetupChannelsForm)_parentForm)._showStatusDlgDelegate, objArr);
                                    saveCfgDlg.ShowDialog();
                                    objArr[0] = true;
                                    _parentForm.Invoke(((SetupChannelsForm)_parentForm)._showStatusDlgDelegate, objArr);
                                    if (saveCfgDlg.Result == DialogResult.Cancel)
                                    {
                                        _saveDataThreadKilled = true;
                                        return;
                                    }
                                    if (saveCfgDlg.Result == DialogResult.Ignore) retry = true;
                                }
                            }
                        }
                    }

                    // Zone k of alert j uses index j * 5 + k + 2, right after its alert's flag.
                    // Zone 3 of alert 0 is index 5, the last slot before alert 1 at index 6.
                    for (int k = 0; k < _workingChannels[i].Alerts[j].Zones.Length; k++)
                    {
                        if (diff[j * 5 + k + 2])
                        {
                            objArr[0] = true;
                            _parentForm.Invoke(((SetupChannelsForm)_parentForm)._showStatusDlgDelegate, objArr);
                            retry = false;
                            int retries = 0;
                            // Same retry scheme again, with the failure text naming channel, alert
                            // and zone as one-based numbers.
                            while (!retry)
                            {
                                retry = SaveUpdatedZone(i, j, k);
                                retries++;
                                if (!retry)
                                {
                                    Thread.Sleep(50);
                                    if (retries == 3)
                                    {
                                        retries = 0;
                                        SaveCfgDlg saveCfgDlg = new SaveCfgDlg(QUATEVOStrings.STR("Failed to save...\r\nChannel") + (i + 1).ToString() + "-" + QUATEVOStrings.STR("Alert") + (j + 1).ToString() + "-" + QUATEVOStrings.STR("Zone") + (k + 1).ToString(), ActualBounds);
                                        objArr[0] = false;
                                        _parentForm.Invoke(((SetupChannelsForm)_parentForm)._showStatusDlgDelegate, objArr);
                                        saveCfgDlg.ShowDialog();
                                        objArr[0] = true;
                                        _parentForm.Invoke(((SetupChannelsForm)_parentForm)._showStatusDlgDelegate, objArr);
                                        if (saveCfgDlg.Result == DialogResult.Cancel)
                                        {
                                            _saveDataThreadKilled = true;
                                            return;
                                        }
                                        if (saveCfgDlg.Result == DialogResult.Ignore) retry = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // This step runs on every save, even when no item differed, and also after any items
            // skipped with Ignore. Only a Cancel above skips it.
            S02_GetConfigSettingsMsg s02 = new S02_GetConfigSettingsMsg();
            retry = false;
            while (!retry)
            {
                // The current settings are fetched first and the set message is built from their
                // payload, so every field not assigned below is sent back unchanged.
                if (s02.Communicate())
                {
                    S12_SetConfigSettingsMsg s12 = new S12_SetConfigSettingsMsg(s02.ResponsePacket.Payload);
                    // Only the write message is given a retry count of 3.
                    s12.RequestPacket.Retries = 3;
                    // Discovery ranges for the first three channels come from Alert1 Zone1 of each
                    // working channel. SaveUpdatedZone does not send this field, so this message
                    // is the only path that sends it.
                    s12.DiscoveryRangeCh1 = _workingChannels[0].Alert1.Zone1.DiscoveryRange;
                    s12.DiscoveryRangeCh2 = _workingChannels[1].Alert1.Zone1.DiscoveryRange;
                    s12.DiscoveryRangeCh3 = _workingChannels[2].Alert1.Zone1.DiscoveryRange;
                    // The combo setting is taken from the first channel only and sent as 1 or 0.
                    s12.ComboChannel = 0;
                    if (_workingChannels[0].ComboChannel) s12.ComboChannel = 1;
                    if (s12.Communicate())
                    {
                        // The ranges are copied into _channels and into the driver's shared range
                        // array only after the sensor accepts the message; the combo flag goes
                        // into channel 0 at the same point. A failed send therefore leaves them
                        // holding the previous values.
                        _channels[0].Alerts[0].Zones[0].DiscoveryRange = _workingChannels[0].Alert1.Zone1.DiscoveryRange;
                        _channels[1].Alerts[0].Zones[0].DiscoveryRange = _workingChannels[1].Alert1.Zone1.DiscoveryRange;
                        _channels[2].Alerts[0].Zones[0].DiscoveryRange = _workingChannels[2].Alert1.Zone1.DiscoveryRange;
                        QUATEVODriver._chDiscoveryRanges[0] = _channels[0].Alerts[0].Zones[0].DiscoveryRange;
                        QUATEVODriver._chDiscoveryRanges[1] = _channels[1].Alerts[0].Zones[0].DiscoveryRange;
                        QUATEVODriver._chDiscoveryRanges[2] = _channels[2].Alerts[0].Zones[0].DiscoveryRange;
                        _channels[0].ComboChannel = _workingChannels[0].ComboChannel;
                        retry = true;
                    }
                }
                // Unlike the per-item loops, there is no pause or attempt counter here. A failure
                // of either the read or the write prompts the user at once, and any answer other
                // than Cancel or Ignore repeats both messages.
                if (!retry)
                {
                    SaveCfgDlg saveCfgDlg = new SaveCfgDlg(QUATEVOStrings.STR("Failed to save levels"), ActualBounds);
                    objArr[0] = false;
                    _parentForm.Invoke(((SetupChannelsForm)_parentForm)._showStatusDlgDelegate, objArr);
                    saveCfgDlg.ShowDialog();
                    objArr[0] = true;
                    _parentForm.Invoke(((SetupChannelsForm)_parentForm)._showStatusDlgDelegate, objArr);
                    if (saveCfgDlg.Result == DialogResult.Cancel)
                    {
                        _saveDataThreadKilled = true;
                        return;
                    }
                    if (saveCfgDlg.Result == DialogResult.Ignore) retry = true;
                }
            }

            // Reached after a normal finish. It sets the same flag as the Cancel paths, marking
            // the worker as ended.
            _saveDataThreadKilled = true;
        }

        /// <summary>Method to save the preferences in registry.</summary>
        private void SavePrefsToRegistry()
        {
            // All values are written as integers under one key path, with the same hive constant
            // for each.
            BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);

            // The three form-level selections are stored as zero-based indices.
            reg.SetInt(0x80000001,
                       "Software\\OBDELIN\\SS200\\ChannelsSetup",
                       "ChannelSelected", _selectedChannel);

            reg.SetInt(0x80000001,
                       "Software\\OBDELIN\\SS200\\ChannelsSetup",
                       "AlertSelected", _selectedAlert);

            reg.SetInt(0x80000001,
                       "Software\\OBDELIN\\SS200\\ChannelsSetup",
                       "ZoneSelected", _selectedZone);

            int chAlert = 0, chZone = 0;
            string strChAlert = "", strChZone = "";


            // The fixed count of 8 matches the eight working channels built in SetWorkingChannels.
            // The stored values come from _channels, which this file updates only when the sensor
            // accepts a save, not from the working copies.
            for (int i = 0; i < 8; i++)
            {
                chAlert = _channels[i].SelectedAlert;
                // The zone stored is the one selected within the channel's currently selected
                // alert.
                chZone = _channels[i].Alerts[chAlert].SelectedZone;
                // Value names use the zero-based index, so the third channel writes Channel2Alert
                // and Channel2Zone.
                strChAlert = "Channel" + i.ToString() + "Alert";
                strChZone = "Channel" + i.ToString() + "Zone";

                reg.SetInt(0x80000001,
                           "Software\\OBDELIN\\SS200\\ChannelsSetup",
                           strChAlert, chAlert);

                reg.SetInt(0x80000001,
                           "Software\\OBDELIN\\SS200\\ChannelsSetup",
                           strChZone, chZone);
            }
        }



        /// <summary>Method to save updated channel.</summary>
        /// <param name="channelIndex">The index of the channel that has to be saved</param>
        /// <returns><c>true</c> - if the saving is successfull
        /// <c>false</c> - if the saving failed</returns>
        private bool SaveUpdatedChannel(int channelIndex)
        {
            // The one-based label is left in _saveStatus while this message is sent.
            _saveStatus = QUATEVOStrings.STR("Channel") + (channelIndex + 1).ToString();
            bool ret;

            // Carries only channel-level fields; alerts and zones go in their own messages.
            SR0_SetChannelConfigMsg sr0msg = new SR0_SetChannelConfigMsg();
            sr0msg.ChannelIndex = channelIndex;
            sr0msg.ChannelEnable = _workingChannels[channelIndex].Enabled;
            sr0msg.ChannelName = _workingChannels[channelIndex].Name;
            sr0msg.ChannelType = (int)_workingChannels[channelIndex].Type;
            sr0msg.Delay = _workingChannels[channelIndex].Delay;
            sr0msg.Extend = _workingChannels[channelIndex].Extend;
            sr0msg.MaxLatched = _workingChannels[channelIndex].MaxLatched;
            sr0msg.MDEnable = _workingChannels[channelIndex].MDEnabled;

            ret = sr0msg.Communicate();

            // Copying into _channels only on success is what lets the next Compare treat this
            // channel as saved. On failure the difference remains and the caller's loop tries
            // again.
            if (ret)
            {
                _channels[channelIndex].Enabled = _workingChannels[channelIndex].Enabled;
                _channels[channelIndex].Name = _workingChannels[channelIndex].Name;
                _channels[channelIndex].Type = _workingChannels[channelIndex].Type;
                _channels[channelIndex].Delay = _workingChannels[channelIndex].Delay;
                _channels[channelIndex].Extend = _workingChannels[channelIndex].Extend;
                _channels[channelIndex].MaxLatched = _workingChannels[channelIndex].MaxLatched;
                _channels[channelIndex].MDEnabled = _workingChannels[channelIndex].MDEnabled;
            }
            return ret;
        }

        /// <summary>Method to save updated alert.</summary>
        /// <param name="channelIndex">The index of the channel</param>
        /// <param name="alertIndex">The index of the alert that has to be saved</param>
        /// <returns><c>true</c> - if the saving is successfull
        /// <c>false</c> - if the saving failed</returns>
        private bool SaveUpdatedAlert(int channelIndex, int alertIndex)
        {
            // Same status labelling as SaveUpdatedChannel, with the one-based alert number
            // appended.
            _saveStatus = QUATEVOStrings.STR("Channel") + (channelIndex + 1).ToString() + "-" + QUATEVOStrings.STR("Alert") + (alertIndex + 1).ToString();
            bool ret;

            SQ0_SetAlertConfigMsg s53msg = new SQ0_SetAlertConfigMsg();
            s53msg.ChannelIndex = channelIndex;
            s53msg.AlertIndex = alertIndex;
            // Sends the alert's enable flag, its zone logic and all four zone invert flags. The
            // zone settings themselves go through SaveUpdatedZone.
            Alert ws = _workingChannels[channelIndex].Alerts[alertIndex];
            s53msg.AlertEnable = ws.Enabled;
            s53msg.ZoneLogic = (int)ws.Logic;
            s53msg.InvertZone1 = ws.ZonesInverted[0];
            s53msg.InvertZone2 = ws.ZonesInverted[1];
            s53msg.InvertZone3 = ws.ZonesInverted[2];
            s53msg.InvertZone4 = ws.ZonesInverted[3];

            ret = s53msg.Communicate();

            // As with channels, the confirmed values are copied into _channels only after the
            // sensor accepts them.
            if (ret)
            {
                _channels[channelIndex].Alerts[alertIndex].Enabled = ws.Enabled;
                _channels[channelIndex].Alerts[alertIndex].Logic = ws.Logic;
                _channels[channelIndex].Alerts[alertIndex].ZonesInverted[0] = ws.ZonesInverted[0];
                _channels[channelIndex].Alerts[alertIndex].ZonesInverted[1] = ws.ZonesInverted[1];
                _channels[channelIndex].Alerts[alertIndex].ZonesInverted[2] = ws.ZonesInverted[2];
                _channels[channelIndex].Alerts[alertIndex].ZonesInverted[3] = ws.ZonesInverted[3];
            }

            return ret;
        }

        /// <summary>Method to save updated zone.</summary>
        /// <param name="channelIndex">The index of the channel</param>
        /// <param name="alertIndex">The index of the alert</param>
        /// <param name="zoneIndex">The zone of the alert</param>
        /// <returns><c>true</c> - if the saving is successfull
        /// <c>false</c> - if the saving failed</returns>
        private bool SaveUpdatedZone(int channelIndex, int alertIndex, int zoneIndex)
        {
            // The label carries one-based channel, alert and zone numbers.
            _saveStatus = QUATEVOStrings.STR("Channel") + (channelIndex + 1).ToString() + "-" + QUATEVOStrings.STR("Alert") + (alertIndex + 1).ToString() + "-" + QUATEVOStrings.STR("Zone") + (zoneIndex + 1).ToString();
            bool ret;

            SP0_SetZoneConfigMsg s54msg = new SP0_SetZoneConfigMsg();
            s54msg.ChannelIndex = channelIndex;
            s54msg.AlertIndex = alertIndex;
            s54msg.ZoneIndex = zoneIndex;
            // All filter settings of the zone go in one message: range, speed, ETA, dynamic
            // density and qualified count, each as an enable flag with its limits. The discovery
            // range is not part of it.
            Zone z = _workingChannels[channelIndex].Alerts[alertIndex].Zones[zoneIndex];
            s54msg.ZoneEnable = z.Enabled;
            s54msg.RangeMin = z.NearRange;
            s54msg.RangeMax = z.FarRange;
            s54msg.SpeedEnable = z.SpeedEnabled;
            s54msg.SpeedMin = z.MinSpeed;
            s54msg.SpeedMax = z.MaxSpeed;
            s54msg.EtaEnable = z.ETAEnabled;
            s54msg.EtaMin = z.MinETA;
            s54msg.EtaMax = z.MaxETA;
            s54msg.DynamicDensityEnable = z.DynamicDensityEnabled;
            s54msg.DDHeadway = z.DDHeadway;
            s54msg.DDScaleFactor = z.DDScaleFactor;
            s54msg.DDCapacity = z.DDCapacity;
            s54msg.QCountMin = z.MinQualifiedCount;
            s54msg.QCountMax = z.MaxQualifiedCount;

            ret = s54msg.Communicate();

            // On success the sent fields are copied into the matching _channels zone, so later
            // comparisons see no difference.
            if (ret)
            {
                _channels[channelIndex].Alerts[alertIndex].Zones[zoneIndex].Enabled = z.Enabled;
                _channels[channelIndex].Alerts[alertIndex].Zones[zoneIndex].NearRange = z.NearRange;
                _channels[channelIndex].Alerts[alertIndex].Zones[zoneIndex].FarRange = z.FarRange;
                _channels[channelIndex].Alerts[alertIndex].Zones[zoneIndex].SpeedEnabled = z.SpeedEnabled;
                _channels[channelIndex].Alerts[alertIndex].Zones[zoneIndex].MinSpeed = z.MinSpeed;
                _channels[channelIndex].Alerts[alertIndex].Zones[zoneIndex].MaxSpeed = z.MaxSpeed;
                _channels[channelIndex].Alerts[alertIndex].Zones[zoneIndex].ETAEnabled = z.ETAEnabled;
                _channels[channelIndex].Alerts[alertIndex].Zones[zoneIndex].MinETA = z.MinETA;
                _channels[channelIndex].Alerts[alertIndex].Zones[zoneIndex].MaxETA = z.MaxETA;
                _channels[channelIndex].Alerts[alertIndex].Zones[zoneIndex].DynamicDensityEnabled = z.DynamicDensityEnabled;
                _channels[channelIndex].Alerts[alertIndex].Zones[zoneIndex].DDHeadway = z.DDHeadway;
                _channels[channelIndex].Alerts[alertIndex].Zones[zoneIndex].DDScaleFactor = z.DDScaleFactor;
                _channels[channelIndex].Alerts[alertIndex].Zones[zoneIndex].DDCapacity = z.DDCapacity;
                _channels[channelIndex].Alerts[alertIndex].Zones[zoneIndex].MinQualifiedCount = z.MinQualifiedCount;
                _channels[channelIndex].Alerts[alertIndex].Zones[zoneIndex].MaxQualifiedCount = z.MaxQualifiedCount;
            }
            return ret;
        }


        // clones all the channels and add them to the working channels
        /// <summary>Method to set the working channels.</summary>
        /// <param name="channels">The temporary channels that will be modified by the user</param>
        private void SetWorkingChannels(Channel[] channels)
        {
            // Always builds eight entries, so the caller must pass at least eight channels. Each
            // working channel is a new Channel object built from the source, so _channels and
            // _workingChannels hold separate objects for the comparisons done when saving.
            _workingChannels = new Channel[8];

            // clone the channels and adding them to the working channels
            for (int i = 0; i < 8; i++)
            {
                _workingChannels[i] = new Channel(channels[i]);
            }
        }

        /// <summary>Method to set the zone filter.</summary>
        /// <param name="pt">The point in which the mouse was clicked</param>
        private void SetZoneFilter(Point pt)
        {
            // Filter rows react only when the channel type is neither simple nor priority.
            if (CurrentChannel.Type == ChannelType.simple ||
                CurrentChannel.Type == ChannelType.priority) return;

            Rectangle rect = new Rectangle(0, 0, 0, 0);

            // The previous filter is kept so its highlight can be repainted once a new one is
            // chosen.
            ZoneFilter tempZoneFilter = _zoneFilterSelected;
            _zoneFilterSelected = ZoneFilter.none;

            // The point is tested against each row's hit area in turn: range, speed, ETA,
            // qualified count, then the headway, utilization and tuning buttons; the first match
            // wins. Hit areas for the first four rows start further left than their highlight
            // areas, so a click on the row label also selects the row. For range, the hit area
            // starts at x 64 while the highlight starts at 135.
            Rectangle temp = BaseGlobals.MultiAdjust(64, 161, 153, 15, true, true, true);
            if (temp.Contains(pt))
            {
                if (_zoneFilterSelected != ZoneFilter.range)
                {
                    // Each highlight rectangle goes through MultiAdjust before Invalidate, the
                    // same way the hit areas do.
                    rect = BaseGlobals.MultiAdjust(new Rectangle(135, 161, 85, 13), true, true, true);
                    _zoneFilterSelected = ZoneFilter.range;
                    Invalidate(rect);
                }
            }
            else
            {
                temp = BaseGlobals.MultiAdjust(76, 180, 145, 15, true, true, true);
                if (temp.Contains(pt))
                {
                    if (_zoneFilterSelected != ZoneFilter.speed)
                    {
                        rect = BaseGlobals.MultiAdjust(new Rectangle(154, 181, 66, 13), true, true, true);
                        _zoneFilterSelected = ZoneFilter.speed;
                        Invalidate(rect);
                    }
                }
                else
                {
                    temp = BaseGlobals.MultiAdjust(76, 196, 145, 15, true, true, true);
                    if (temp.Contains(pt))
                    {
                        if (_zoneFilterSelected != ZoneFilter.eta)
                        {
                            rect = BaseGlobals.MultiAdjust(new Rectangle(154, 197, 66, 13), true, true, true);
                            _zoneFilterSelected = ZoneFilter.eta;
                            Invalidate(rect);
                        }
                    }
                    else
                    {
                        temp = BaseGlobals.MultiAdjust(76, 212, 145, 15, true, true, true);
                        if (temp.Contains(pt))
                        {
                            if (_zoneFilterSelected != ZoneFilter.qualcnt)
                            {
                                rect = BaseGlobals.MultiAdjust(new Rectangle(166, 216, 54, 13), true, true, true);
                                _zoneFilterSelected = ZoneFilter.qualcnt;
                                Invalidate(rect);
                            }
                        }
                        else
                        {
                            temp = BaseGlobals.MultiAdjust(84, 247, 40, 13, true, true, true);
                            if (temp.Contains(pt))
                            {
                                if (_zoneFilterSelected != ZoneFilter.headway)
                                {
                                    rect = BaseGlobals.MultiAdjust(new Rectangle(84, 247, 40, 13), true, true, true);
                                    _zoneFilterSelected = ZoneFilter.headway;
                                    Invalidate(rect);
                                }
                            }
                            else
                            {
                                temp = BaseGlobals.MultiAdjust(130, 247, 40, 13, true, true, true);
                                if (temp.Contains(pt))
                                {
                                    if (_zoneFilterSelected != ZoneFilter.utilization)
                                    {
                                        rect = BaseGlobals.MultiAdjust(new Rectangle(130, 247, 40, 13), true, true, true);
                                        _zoneFilterSelected = ZoneFilter.utilization;
                                        Invalidate(rect);
                                    }
                                }
                                else
                                {
                                    temp = BaseGlobals.MultiAdjust(176, 247, 40, 13, true, true, true);
                                    if (temp.Contains(pt))
                                    {
                                        if (_zoneFilterSelected != ZoneFilter.tuning)
                                        {
                                            rect = BaseGlobals.MultiAdjust(new Rectangle(176, 247, 40, 13), true, true, true);
                                            _zoneFilterSelected = ZoneFilter.tuning;
                                            Invalidate(rect);
                                        }
                                    }
                                    else
                                    {
                                        // A click outside every row clears the selection.
                                        switch (_zoneFilterSelected)
                                        {
                                            case ZoneFilter.range:
                                            rect = new Rectangle(135, 161, 85, 15);
                                            break;
                                            case ZoneFilter.speed:
                                            rect = new Rectangle(154, 181, 66, 13);
                                            break;
                                            case ZoneFilter.eta:
                                            rect = new Rectangle(154, 197, 66, 13);
                                            break;
                                            case ZoneFilter.qualcnt:
                                            rect = new Rectangle(166, 216, 54, 13);
                                            break;
                                            case ZoneFilter.headway:
                                            rect = new Rectangle(84, 247, 40, 13);
                                            break;
                                            case ZoneFilter.utilization:
                                            rect = new Rectangle(130, 247, 40, 13);
                                            break;
                                            case ZoneFilter.tuning:
                                            rect = new Rectangle(176, 247, 40, 13);
                                            break;
                                        }

                                        Invalidate(BaseGlobals.MultiAdjust(rect, true, true, true));
                                        _zoneFilterSelected = ZoneFilter.none;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // When the selection changed, the old filter's highlight area is repainted so it is
            // drawn unselected. Update then paints every invalidated area at once.
            if (tempZoneFilter != _zoneFilterSelected)
            {
                switch (tempZoneFilter)
                {
                    case ZoneFilter.range:
                    rect = new Rectangle(135, 161, 85, 15);
                    break;
                    case ZoneFilter.speed:
                    rect = new Rectangle(154, 181, 66, 13);
                    break;
                    case ZoneFilter.eta:
                    rect = new Rectangle(154, 197, 66, 13);
                    break;
                    case ZoneFilter.qualcnt:
                    rect = new Rectangle(166, 216, 54, 13);
                    break;
                    case ZoneFilter.headway:
                    rect = new Rectangle(84, 247, 40, 13);
                    break;
                    case ZoneFilter.utilization:
                    rect = new Rectangle(130, 247, 40, 13);
                    break;
                    case ZoneFilter.tuning:
                    rect = new Rectangle(176, 247, 40, 13);
                    break;
                }

                Invalidate(BaseGlobals.MultiAdjust(rect, true, true, true));
            }

            Update();
        }





        /// <summary>Method to display the dynamic density popup.</summary>
        private void ShowDynamicDensityPopup()
        {
            // Each popup closes any open filter popup first, so only one is shown at a time.
            CloseFilterPopups(false);

            // Gets the current zone and its zero-based index; the title shows the index as a
            // one-based number.
            _dynamicDensityPopup = new DynamicDensityPopup(CurrentZone, _selectedZone);
            _dynamicDensityPopup.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(DynamicDensityPopupEventNotice);
            _dynamicDensityPopup.Location = BaseGlobals.MultiAdjust(new Point(13, 101), true, true, true);
            CreatePopup(_dynamicDensityPopup, QUATEVOStrings.STR("Edit Dynamic Density - Zone") + (_selectedZone + 1).ToString(), true);
        }

        /// <summary>Method to display the range popup.</summary>
        private void ShowRangePopup()
        {
            CloseFilterPopups(false);
            // Unlike the other popups, the range popup receives the whole current alert, together
            // with the distance to the stop bar from the driver's setup info. Its title carries no
            // zone number.
            _rangePopup = new RangeFilterPopup(CurrentAlert, _selectedZone,
                                               QUATEVODriver._sensorSetupInfo._distanceToStopBar, false);
            _rangePopup.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(RangePopupEventNotice);
            _rangePopup.Location = BaseGlobals.MultiAdjust(new Point(22, 8), true, true, true);
            CreatePopup(_rangePopup, QUATEVOStrings.STR("Edit Range"), true);
        }

        /// <summary>Method to display the filters popup.</summary>
        private void ShowBasicFiltersPopup()
        {
            CloseFilterPopups(false);

            // Opens at the same point as the dynamic density and qualified count popups.
            _filtersPopup = new BasicFiltersPopup(CurrentZone, _selectedZone);
            _filtersPopup.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(FiltersPopupEventNotice);
            _filtersPopup.Location = BaseGlobals.MultiAdjust(new Point(13, 101), true, true, true);
            CreatePopup(_filtersPopup, QUATEVOStrings.STR("Edit Basic Filters - Zone") + (_selectedZone + 1).ToString(), true);
        }

        /// <summary>Method to display the qcount popup.</summary>
        private void ShowQCountFilterPopup()
        {
            CloseFilterPopups(false);

            _qCountFilterPopup = new QCountFilterPopup(CurrentZone, _selectedZone);
            // Uses the same event handler as the basic filters popup.
            _qCountFilterPopup.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(FiltersPopupEventNotice);

            _qCountFilterPopup.Location = BaseGlobals.MultiAdjust(new Point(13, 101), true, true, true);
            CreatePopup(_qCountFilterPopup, QUATEVOStrings.STR("Edit Qualified Count - Zone") + (_selectedZone + 1).ToString(), true);
        }


        /// <summary>Method to close the status dialog.</summary>
        /// <param name="sender">Object that raises the event</param>
        /// <param name="result">The dialog result</param>
        private void StatusDlgClose(object sender, BaseDlgBox.DlgBoxResult result)
        {

        }

    }
}
