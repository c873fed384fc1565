/*
 * Backs up a sensor's configuration to a file, restores it from a file, or resets the sensor to
 * factory defaults, each by sending protocol messages whose Communicate call reports success.
 * Backup and restore run in two passes: a click opens a category popup and disables both buttons,
 * and the popup's close handler calls the click handler again, which then does the work. The
 * chosen categories, held in _backupRestoreCategories, steer the restore loaders; most of them
 * read the sensor's current settings and write back a modified copy. The restore chain ends with a
 * flash save on a worker thread while the caller polls flags the two threads share.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using QUATEVOProtocol;
using LorvoRa;
using System.IO;
using WxCommunication;

namespace QUATEVOJobs
{
    /// <summary>
    /// A tools form with three framed sections (back-up, restore, factory defaults). It keeps the
    /// last file paths in the registry between visits and updates several static fields of
    /// QUATEVODriver after a restore or reset.
    /// </summary>
    public class BackupRestoreForm : BaseGroupForm
    {
        /// <summary>
        /// Closes the form, which runs OnClosing and saves both file paths.
        /// </summary>
        private SSMBaseButton _closeBtn;
        /// <summary>
        /// Its Enabled state is the switch between the two passes of BackupBtnClick: enabled means
        /// "open the popup", disabled means "do the backup".
        /// </summary>
        private SSMBaseButton _backupBtn;
        /// <summary>
        /// Plays the same two-pass role for RestoreBtnClick. Both buttons are always disabled and
        /// enabled together, so either one's state tells which pass is running.
        /// </summary>
        private SSMBaseButton _restoreBtn;
        /// <summary>
        /// Starts the factory reset. FactoryBtnClick never reads or changes any button's Enabled
        /// state.
        /// </summary>
        private SSMBaseButton _factoryBtn;
        /// <summary>
        /// One scaled bold font shared by every button and browse control on the form.
        /// </summary>
        private Font _font;
        private int[] _dRange = new int[3];
        /// <summary>
        /// Save-style file picker for the backup target. Its path is loaded from and saved to the
        /// registry value BackupFile.
        /// </summary>
        private BrowseCtrl _browseBackup;
        /// <summary>
        /// Open-style file picker for the restore source, limited to existing files. Its path
        /// persists in the registry value RestoreFile.
        /// </summary>
        private BrowseCtrl _browseRestore;
        /// <summary>
        /// Set in the constructor from the client origin through SSMCEClientToPt.
        /// </summary>
        private Point _referencePt;
        /// <summary>
        /// Local channel, alert and zone tree rebuilt by LoadChannelConfig during a restore of
        /// category 3. LoadConfigSettings2 fills in the discovery ranges of its first three
        /// channels. After a fully successful restore it becomes QUATEVODriver._channelCfg. It
        /// stays null until the first channel restore on this form.
        /// </summary>
        Channel[] _channels;
        /// <summary>
        /// Worker that sends the save-to-flash request so SaveToFlash can show its progress dialog
        /// meanwhile.
        /// </summary>
        Thread _saveFlashThread;
        /// <summary>
        /// Completion flag shared with the worker. SaveToFlash clears it before starting the thread
        /// and then polls it. SaveFlashThread sets it as its last step.
        /// </summary>
        bool _saveThreadKilled;
        /// <summary>
        /// Result of the last flash save. It is written only by SaveFlashThread and read by
        /// SaveToFlash after the completion flag is seen.
        /// </summary>
        bool _saveToFlashFailed;
        /// <summary>
        /// Five flags copied from the popup when it closes. From the loaders: 0 is identity, units,
        /// RF and baud settings; 1 is traffic geometry; 2 is PGA, algorithm tuning and motion
        /// thresholds; 3 is channels, alerts and zones; 4 is push settings. Every index is read
        /// without a bounds check, so the array must hold at least five entries.
        /// </summary>
        bool[] _backupRestoreCategories;

        /// <summary>
        /// Builds every control in base coordinates, scales each position, size and font through
        /// BaseGlobals.MultiAdjust, and finally restores the last used file paths from the
        /// registry.
        /// </summary>
        public BackupRestoreForm( ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip )
            : base( ref parent, pos, startIcon, taskbar, sip )
        {	
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // The icon comes from a resource embedded in the executing assembly, so it needs no
            // file on disk.
            System.IO.Stream stream = assembly.GetManifestResourceStream("QUATEVOJobs.ToolsJob.Graphics.backup_restore.ico");
            // The 32x32 icon becomes the form icon. The browse controls and the factory dialogs
            // reuse it.
            Icon formIcon = new Icon(stream,32,32);
            Icon = formIcon;
            // A fresh stream is opened for the 16x16 icon because the first one was consumed by
            // the 32x32 icon.
            stream = assembly.GetManifestResourceStream("QUATEVOJobs.ToolsJob.Graphics.backup_restore.ico");
            // IconCE, the 16x16 version, is the icon given to most message dialogs on this form.
            IconCE = new Icon(stream,16,16);

            // Every user-visible string goes through QUATEVOStrings.STR, which takes the English
            // text as its lookup key.
            Text = QUATEVOLanguage.QUATEVOStrings.STR("Backup/Restore");
            ShowTitleBar = true;
            BackColor = SSMColors._FormBackground;
            DefaultColor = SSMColors._DefaultGroupBox;

            // An 8-point bold Tahoma font, passed through MultiAdjust like every other size on the
            // form.
            _font = BaseGlobals.MultiAdjust( new Font("Tahoma", Convert.ToSingle(8), 
                FontStyle.Bold ), true, true );

            _referencePt = new Point (0,0);
            // Converts the client origin (0,0) with SSMCEClientToPt and stores the result.
            _referencePt = SSMCEClientToPt(_referencePt);

            _closeBtn = new SSMBaseButton();
            _closeBtn.Text = QUATEVOLanguage.QUATEVOStrings.STR("Close");
            _closeBtn.Font = _font;
            // Bounds are given in base coordinates and scaled by MultiAdjust, like every control
            // placed below.
            _closeBtn.Bounds = BaseGlobals.MultiAdjust( new Rectangle(3,276,54,17), true, true, true );
            _closeBtn.BackColor = Color.LightGray;
            _closeBtn.GrowDirection = SSMBaseButton.Grow.Left;
            _closeBtn.MaxWidth = 200;
            _closeBtn.Click +=new EventHandler(CloseBtnClick);
            Controls.Add( _closeBtn );

            // Three frames, matched by position with the three headings below. Each section's
            // controls fall inside its frame: the back-up controls at y 43 and 73 sit within 25 to
            // 100, the restore controls at 132 and 162 within 115 to 190, and the factory button
            // at 224 within 205 to 260.
            GroupBoxes = new Rectangle[3]{
	                                          new Rectangle(11,25,211,75),
	                                          new Rectangle(11,115,211,75),
	                                          new Rectangle(11,205,211,55)
                                          };

            // The headings are in the same order as the frames: back-up, restore, factory
            // defaults.
            GroupHeadings = new string[]{QUATEVOLanguage.QUATEVOStrings.STR("Back-up File"), QUATEVOLanguage.QUATEVOStrings.STR("Restore File"), QUATEVOLanguage.QUATEVOStrings.STR("Factory Defaults")};

            _browseBackup = new BrowseCtrl(false);
            _browseBackup.ReadOnly = true;
            // A save dialog lets the user name a file that does not exist yet. The overwrite
            // question for an existing file is asked later by BackupBtnClick, not here.
            _browseBackup.SaveFile = true;
            _browseBackup.OpenSaveIcon = Icon;
            _browseBackup.OpenSaveIconCE = IconCE;
            _browseBackup.Font = _font;
			// Both pickers use the same localized filter, so only .ssc files are offered.
			_browseBackup.Filter = QUATEVOLanguage.QUATEVOStrings.STR("SSMCE Configuration Files (*.ssc)|*.ssc");
            _browseBackup.Title = QUATEVOLanguage.QUATEVOStrings.STR("Select Backup File");
            _browseBackup.Bounds = BaseGlobals.MultiAdjust(new Rectangle(18, 43, 197, 19), true, true, true);
            Controls.Add(_browseBackup);

            _browseRestore = new BrowseCtrl(false);
            _browseRestore.ReadOnly = true;
            _browseRestore.SaveFile = false;
            _browseRestore.OpenSaveIcon = Icon;
            _browseRestore.OpenSaveIconCE = IconCE;
            _browseRestore.Font = _font;
			_browseRestore.Filter = QUATEVOLanguage.QUATEVOStrings.STR("SSMCE Configuration Files (*.ssc)|*.ssc");
            _browseRestore.Title = QUATEVOLanguage.QUATEVOStrings.STR("Select Restore File");
            // The restore picker is placed with Location and Width instead of Bounds, so its
            // height is the control's own.
            _browseRestore.Location = BaseGlobals.MultiAdjust(18, 132, true, true, true);
            _browseRestore.Width = BaseGlobals.MultiAdjust(197, true, true);
            // Restricts the picker to existing files. RestoreBtnClick still handles a missing file
            // through its exception text check.
            _browseRestore.FileMustExist = true;
            Controls.Add(_browseRestore);

            _backupBtn = new SSMBaseButton();
            _backupBtn.Text = QUATEVOLanguage.QUATEVOStrings.STR("Back-up Sensor Setup");
            _backupBtn.Font = _font;
            // The three action buttons share x 45 and a base size of 140 by 20 and differ only in
            // their y position.
            _backupBtn.Bounds = BaseGlobals.MultiAdjust(45,73,140,20, true, true, true);
            _backupBtn.BackColor = Color.LightGray;
            _backupBtn.GrowDirection = SSMBaseButton.Grow.Up;
            _backupBtn.MaxWidth = 200;
            _backupBtn.Click +=new EventHandler(BackupBtnClick);
            Controls.Add( _backupBtn );

            _restoreBtn = new SSMBaseButton();
            _restoreBtn.Text = QUATEVOLanguage.QUATEVOStrings.STR("Restore Sensor Setup");
            _restoreBtn.Font = _font;
            _restoreBtn.Bounds = BaseGlobals.MultiAdjust(45,162,140,20, true, true, true);
            _restoreBtn.BackColor = Color.LightGray;
            _restoreBtn.GrowDirection = SSMBaseButton.Grow.Up;
            _restoreBtn.MaxWidth = 200;
            _restoreBtn.Click +=new EventHandler(RestoreBtnClick);
            Controls.Add( _restoreBtn );

            _factoryBtn = new SSMBaseButton();
            _factoryBtn.Text = QUATEVOLanguage.QUATEVOStrings.STR("Restore Factory Setup");
            _factoryBtn.Font = _font;
            _factoryBtn.Bounds = BaseGlobals.MultiAdjust(45,224,140,20, true, true, true);
            _factoryBtn.BackColor = Color.LightGray;
            // The factory button is wired like the others but takes no part in the two-pass flow.
            _factoryBtn.Click +=new EventHandler(FactoryBtnClick);
            _factoryBtn.GrowDirection = SSMBaseButton.Grow.Up;
            _factoryBtn.MaxWidth = 200;
            Controls.Add( _factoryBtn );

            // Restore the last paths used; they are saved again in OnClosing.
            BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
            // Reads the last backup path from the same registry key and value name that OnClosing
            // writes.
            _browseBackup.FilePath = reg.GetString( 0x80000001,
                @"Software\OBDELIN\SSMAdvance\Tools","BackupFile");
            _browseRestore.FilePath = reg.GetString( 0x80000001,
                @"Software\OBDELIN\SSMAdvance\Tools","RestoreFile");
            _browseBackup.ScrollToEnd();
            _browseRestore.ScrollToEnd();
        }

        /// <summary>
        /// Close triggers OnClosing, so the paths are saved whether the form is closed here or in
        /// any other way.
        /// </summary>
        private void CloseBtnClick(object sender, EventArgs e)
        {
            Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Lift ping suspension in case the form closes with it still set, then save both file
            // paths for the next visit.
            QUATEVODriver.SuspendPing = false;
            // The registry helper is created with the same FullFramework flag as in the
            // constructor, so the read and write use the same backend.
            BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
            reg.SetString(0x80000001,
                @"Software\OBDELIN\SSMAdvance\Tools", "BackupFile", _browseBackup.FilePath);
            reg.SetString(0x80000001,
                @"Software\OBDELIN\SSMAdvance\Tools", "RestoreFile", _browseRestore.FilePath);
            base.OnClosing (e);
        }

        /// <summary>
        /// Subscribed to both the DlgBoxEventNotice and the EventNotice of each popup, so sender is
        /// always the BackupRestorePopup that just closed. Its Type string, "backup" or "restore",
        /// decides which handler is called again.
        /// </summary>
        private void PopupDlgBoxEventNotice(object sender, BaseDlgBox.DlgBoxResult result)
        {
            // The categories must be copied before the popup is disposed, because both Backup and
            // Restore read them from _backupRestoreCategories in their second pass.
            _backupRestoreCategories = ((BackupRestorePopup)sender).Categories;

            ((BackupRestorePopup)sender).Hide();
            ((BackupRestorePopup)sender).Dispose();

            // Repaint the area the popup covered (its bounds, 200 by 150 from point 17,50) before
            // any dialog or long operation starts.
            Invalidate(new Rectangle(17,50,200,150));
            Refresh();

            // Any result other than OK counts as cancel and goes to the else branch, which only
            // turns the buttons back on.
            if (result == BaseDlgBox.DlgBoxResult.OK)
            {
                // All five categories unchecked counts as a refusal. The buttons are turned back
                // on here because no second pass will run to do it.
                if( !_backupRestoreCategories[0] &&
                    !_backupRestoreCategories[1] &&
                    !_backupRestoreCategories[2] &&
                    !_backupRestoreCategories[3] &&
                    !_backupRestoreCategories[4] )
                {
                    // The popup's Type text is added to the sentence, giving for example "Nothing
                    // was selected to backup!" for a backup popup.
                    MessageDlg msgD = new MessageDlg( QUATEVOLanguage.QUATEVOStrings.STR("Nothing was selected to ") +
                        ((BackupRestorePopup)sender).Type + "!", 
                        (int)BaseDlgBox.DlgBoxType.OK, true, ActualBounds);
                    msgD.Text = QUATEVOLanguage.QUATEVOStrings.STR("Nothing selected...");
                    msgD.Icon = IconCE;
                    msgD.ShowDialog();

                    _backupBtn.Enabled = true;
                    _restoreBtn.Enabled = true;
                    return;
                }
                // The handlers are called again with the buttons still disabled; that is what
                // sends them into their work branch instead of reopening the popup.
                if( ((BackupRestorePopup)sender).Type == "backup")
                {
                    // The sender and null arguments are not used by the handlers; only the
                    // disabled buttons matter for routing.
                    BackupBtnClick( sender, null );
                }
                else if( ((BackupRestorePopup)sender).Type == "restore")
                {
                    RestoreBtnClick( sender, null );
                }
            }
            else
            {
                // Cancel ends the flow here, so the buttons are turned back on here as well.
                _backupBtn.Enabled = true;
                _restoreBtn.Enabled = true;
            }
        }

        /// <summary>
        /// First pass (buttons enabled): optionally confirms an overwrite, then opens the category
        /// popup. Second pass (buttons disabled, reached from PopupDlgBoxEventNotice): reads every
        /// section from the sensor into a new SS200SensorConfig and writes it to the chosen file.
        /// </summary>
        private void BackupBtnClick(object sender, EventArgs e)
        {
            SS200SensorConfig sensorConfig = null;
            StreamWriter sw = null;
            // Starts true and turns false on a failed read or any exception. Only then is the
            // success notice skipped.
            bool success = true;

            // An empty path skips everything and only asks the user to choose a file.
            if( _browseBackup.FilePath.Length > 0)
            {
                // Each button works in two passes. While the button is enabled, a click only opens
                // the category popup and disables both buttons. When the popup closes with OK,
                // PopupDlgBoxEventNotice calls this handler again while the buttons are disabled,
                // and the code below does the actual backup.
                if( _backupBtn.Enabled == true )
                {
                    // Declining the overwrite returns before the popup opens, so the buttons stay
                    // enabled and nothing else changes.
                    if( File.Exists(_browseBackup.FilePath) )
                    {
                        MessageDlg m = new MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("The selected file already exists. Overwrite?"),
                            (int)BaseDlgBox.DlgBoxType.YesNo,
                            true, 
                            ActualBounds,
                            0,
                            200,
                            100);
                        m.Icon = IconCE;
                        m.Text = QUATEVOLanguage.QUATEVOStrings.STR("Overwrite?");
                        m.ShowDialog();
                        if (!m.Result)
                            return;
                    }

                    // The popup is a child control at 200 by 150 from point 17,50, the same
                    // rectangle PopupDlgBoxEventNotice later invalidates.
                    BackupRestorePopup popup = new BackupRestorePopup("backup");
                    popup.Width = BaseGlobals.MultiAdjust(200, true, true);
                    popup.Height = BaseGlobals.MultiAdjust(150, true, true);
                    popup.Location = BaseGlobals.MultiAdjust(new Point(17,50), true, true, false );
                    Controls.Add(popup);
                    popup.DlgBoxEventNotice +=new BaseDlgBox.DlgBoxEvent(PopupDlgBoxEventNotice);
                    // Both of the popup's events go to the same handler, so either kind of close
                    // ends the first pass.
                    popup.EventNotice +=new BackupRestorePopup.PopupEvent(PopupDlgBoxEventNotice);
                    popup.BringToFront();
                    popup.Show();
                    // Disabling both buttons is what makes the next call of this handler run the
                    // second pass.
                    _backupBtn.Enabled = false;
                    _restoreBtn.Enabled = false;
                    return;
                }

                // Second pass: the popup has already closed, so the buttons are turned back on
                // before the long operation and stay usable whatever its result.
                _backupBtn.Enabled = true;
                _restoreBtn.Enabled = true;

                // Turned back to Default before every message below, so dialogs never show the
                // wait cursor.
                Cursor.Current = Cursors.WaitCursor;
                // Ping is suspended while the long exchange runs, and is resumed afterwards
                // whatever the outcome.
                QUATEVODriver.SuspendPing = true;

                try
                {
                    // SaveChannelConfig loops over sc._channels as this constructor sizes it, and
                    // SaveConfigSettings2 expects at least three channels in it.
                    sensorConfig = new SS200SensorConfig();
                    // The categories are stored in the file. On restore, the first pass reads them
                    // back as _restoreCategories to preset the popup.
                    sensorConfig.Categories = _backupRestoreCategories;
                    // The short-circuit chain stops at the first read that fails, so the file is
                    // written only when every read succeeded. SaveChannelConfig must run before
                    // SaveConfigSettings2: it replaces the entries of sc._channels, and
                    // SaveConfigSettings2 then writes the discovery ranges into channels 0 to 2.
                    // In the other order those ranges would be lost. A backup always reads every
                    // section; the chosen categories travel in sensorConfig.Categories.
                    if( !SaveConfigSettings0( ref sensorConfig ) ||
                        !SaveConfigSettings1( ref sensorConfig ) ||
                        !SaveChannelConfig( ref sensorConfig ) ||
                        !SaveConfigSettings2( ref sensorConfig )  ||
                        !SaveADAlgorithmParameters( ref sensorConfig )  ||
                        !SaveADMotionThresholds1( ref sensorConfig )  ||
                        !SaveADMotionThresholds2( ref sensorConfig ) )
                    {
                        Cursor.Current = Cursors.Default;
                        MessageDlg m = new MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Failed to Backup Configuration to file"),
                            (int)BaseDlgBox.DlgBoxType.OK,
                            true, 
                            ActualBounds);
                        m.Icon = IconCE;
                        m.Text = QUATEVOLanguage.QUATEVOStrings.STR("Backup failed...");
                        m.ShowDialog();
                        success = false;
                    }
                    else
                    {		
                        // A write failure throws and goes to the catch below, where success turns
                        // false and a file error is shown.
                        sensorConfig.SaveConfigToFile(_browseBackup.FilePath);
                    }
                }
                catch (Exception backupEx)
                {
                    // The catch handles both file errors and any exception thrown while reading
                    // from the sensor, and reports them all as file errors.
                    Cursor.Current = Cursors.Default;
                    string message = QUATEVOLanguage.QUATEVOStrings.STR("Error writing to file!");
                    // The message text is checked both translated and in English, to catch a
                    // missing directory in either language.
                    if( backupEx.Message.IndexOf( QUATEVOLanguage.QUATEVOStrings.STR("Could not find a part of the path") ) > -1 ||
                        backupEx.Message.IndexOf("Could not find a part of the path") > -1 )
                        message = QUATEVOLanguage.QUATEVOStrings.STR("Path not found!");


                    MessageDlg m = new MessageDlg(message,
                        (int)BaseDlgBox.DlgBoxType.OK,
                        true, 
                        ActualBounds);
                    m.Icon = IconCE;
                    m.Text = QUATEVOLanguage.QUATEVOStrings.STR("File error...");
                    m.ShowDialog();
                    success = false;
                }
                finally
                {
                    try{ sw.Close(); }catch{}
                }

                QUATEVODriver.SuspendPing = false;
                Cursor.Current = Cursors.Default;	
                if(success)
                {
                    // The success notice is a Wait-type dialog, called with the same 2500, 170, 62
                    // arguments as the restore success notice.
                    MessageDlg m = new MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Backup successful!"),
                        (int)BaseDlgBox.DlgBoxType.Wait, true, ActualBounds, 2500,
                        170, 62);
                    m.Text = QUATEVOLanguage.QUATEVOStrings.STR("Success...");
                    m.Icon = IconCE;
                    m.Text = QUATEVOLanguage.QUATEVOStrings.STR("Success...");
                    m.Icon = IconCE;
                    m.ShowDialog();
                }
            }
            else
            {
                // With no path, neither pass runs and the buttons keep their current state.
                Cursor.Current = Cursors.Default;

                MessageDlg success_message = new MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Select a file to save the configuration to."),
                    (int)BaseDlgBox.DlgBoxType.OK, true, ActualBounds );
                success_message.Text = QUATEVOLanguage.QUATEVOStrings.STR("Select file...");
                success_message.Icon = IconCE;
                success_message.ShowDialog();
            }
        }

        /// <summary>
        /// Same two-pass shape as BackupBtnClick. The first pass reads the file to find which
        /// categories it holds and presets the popup with them. The second pass reloads the file
        /// with the chosen categories, checks edition, zone range and version, writes each chosen
        /// section to the sensor and saves to flash.
        /// </summary>
        private void RestoreBtnClick(object sender, EventArgs e)
        {	
            if( _browseRestore.FilePath.Length > 0)
            {
                // First pass of the two-pass flow, as in BackupBtnClick: read the file's
                // categories, offer them in the popup, and disable both buttons until the popup
                // answers.
                if( _restoreBtn.Enabled == true )
                {
                    // The file's categories replace these defaults, or the catch returns. The
                    // popup therefore never opens with these all-true values.
                    bool[] restoreCategories = new bool[5]{true,true,true,true,true};
                    try
                    {
                        // The file is parsed here only to read its category flags. The object is
                        // dropped, and the full load happens again in the second pass.
                        restoreCategories = (new SS200SensorConfig(_browseRestore.FilePath))._restoreCategories;

                        // A file with all five flags false has nothing to offer. The method
                        // returns with the buttons still enabled, so no popup opens.
                        if( !restoreCategories[0] &&
                            !restoreCategories[1] &&
                            !restoreCategories[2] &&
                            !restoreCategories[3] &&
                            !restoreCategories[4] )
                        {
                            MessageDlg msgD = new MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Selected file contains no data to restore."),
                                (int)BaseDlgBox.DlgBoxType.OK, true, ActualBounds );
                            msgD.Text = QUATEVOLanguage.QUATEVOStrings.STR("No data...");
                            msgD.Icon = IconCE;
                            msgD.ShowDialog();
                            return;
                        }

                    }
                    catch(Exception ex)
                    {
                        Cursor.Current = Cursors.Default;
                        string message = QUATEVOLanguage.QUATEVOStrings.STR("Invalid Sensor Config file");
                        // Matches a missing file in either the translated or the English exception
                        // text.
                        if( ex.Message.IndexOf("Could not find") > -1 ||
                            ex.Message.IndexOf(QUATEVOLanguage.QUATEVOStrings.STR("Could not find")) > -1 )
                            message = QUATEVOLanguage.QUATEVOStrings.STR("Cannot find the specified file.");

                        MessageDlg msgD = new MessageDlg(message,
                            (int)BaseDlgBox.DlgBoxType.OK, true, ActualBounds );
                        msgD.Text = QUATEVOLanguage.QUATEVOStrings.STR("Exception...");
                        msgD.Icon = IconCE;
                        msgD.ShowDialog();
                        return;
                    }

                    BackupRestorePopup popup = new BackupRestorePopup("restore");
                    popup.Width = BaseGlobals.MultiAdjust(200, true, true);
                    popup.Height = BaseGlobals.MultiAdjust(150, true, true);
                    popup.Location = BaseGlobals.MultiAdjust(new Point(17,50), true, true, false );
                    Controls.Add(popup);
                    popup.DlgBoxEventNotice +=new BaseDlgBox.DlgBoxEvent(PopupDlgBoxEventNotice);
                    popup.EventNotice+=new BackupRestorePopup.PopupEvent(PopupDlgBoxEventNotice);
                    // The popup's checkboxes start from the categories the file holds. Whatever
                    // the user leaves checked comes back through PopupDlgBoxEventNotice into
                    // _backupRestoreCategories.
                    popup.Categories = restoreCategories;
                    popup.BringToFront();
                    popup.Show();
                    _backupBtn.Enabled = false;
                    _restoreBtn.Enabled = false;
                    return;
                }
                // Second pass. The popup is gone, so the buttons are usable again whatever the
                // outcome.
                _backupBtn.Enabled = true;
                _restoreBtn.Enabled = true;

                Cursor.Current = Cursors.WaitCursor;
                QUATEVODriver.SuspendPing = true;

                try
                {
                    // The second load is given the chosen categories, and the fields it sets
                    // (_loadedVersion, _invalidChannel, _supportedVersion, _units) drive the
                    // checks below.
                    SS200SensorConfig sensorConfig = new SS200SensorConfig(_browseRestore.FilePath, _backupRestoreCategories);

                    // Check the edition before anything is written, so a mismatched file never
                    // changes the sensor.
                    if( sensorConfig._loadedVersion != QUATEVODriver._sensorEdition )
                    {
                        // For example, a file with _loadedVersion "Extended" on a sensor whose
                        // edition is something else builds "Cannot restore a SmartSensor Advance
                        // Extended Range file to a SmartSensor Advance device." STR then looks up
                        // that whole sentence.
                        string message = "Cannot restore a";
                        if( sensorConfig._loadedVersion == "Extended" )
                            message += " SmartSensor Advance Extended Range";
                        else
                            message += " SmartSensor Advance";
                        message += " file to a";
                        if( QUATEVODriver._sensorEdition == "Extended" )
                            message += " SmartSensor Advance Extended Range";
                        else
                            message += " SmartSensor Advance";
                        message += " device.";

                        MessageDlg msgD = new MessageDlg( QUATEVOLanguage.QUATEVOStrings.STR(message),
                            (int)BaseDlgBox.DlgBoxType.OK, true, ActualBounds, 0, 180, 140 );
                        msgD.Text = QUATEVOLanguage.QUATEVOStrings.STR("Unable to restore");
                        msgD.Icon = IconCE;
                        msgD.ShowDialog();
                        return;
                    }

                    // Out-of-range zones matter only when channels are being restored (category
                    // 3), so the prompt appears only then. Answering No aborts before any write.
                    if( sensorConfig._invalidChannel && _backupRestoreCategories[3] )
                    {
                        // The counts come from the file load. For example, 3 invalid zones out of
                        // 10 enabled read "3 of 10 zones in the backup file are out of the
                        // sensor's range, restore anyway?".
                        MessageDlg msgD = new MessageDlg( sensorConfig._invalidZones + 
                            QUATEVOLanguage.QUATEVOStrings.STR(" of ") + sensorConfig._enabledZones + 
                            QUATEVOLanguage.QUATEVOStrings.STR(" zones in the backup file are out of the sensor's range, restore anyway?"),
                            (int)BaseDlgBox.DlgBoxType.YesNo, true, ActualBounds, 0, 150, 140 );
                        msgD.Text = QUATEVOLanguage.QUATEVOStrings.STR("Success...");
                        msgD.Icon = IconCE;
                        msgD.ShowDialog();
                        // Repaints the area the dialog covered before the long writes begin.
                        Refresh();

                        if( msgD.Result == false )
                            return;
                    }
	
                    // Throwing here lands in the catch below, which reports the file as invalid.
                    if (!sensorConfig._supportedVersion)
                        throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("File version not supported!"));
	
                    Cursor.Current = Cursors.WaitCursor;
	
                    // LoadChannelConfig runs before LoadConfigSettings2 because
                    // LoadConfigSettings2 copies the discovery ranges into _channels[0..2], which
                    // LoadChannelConfig has just rebuilt. Each loader returns true without talking
                    // to the sensor when its categories are not selected. The chain stops at the
                    // first failure, so later sections stay as they were. The changes are kept
                    // only after the flash save that ends it.
                    if (!LoadConfigSettings0(sensorConfig) ||
                        !LoadConfigSettings1(sensorConfig) ||
                        !LoadChannelConfig(sensorConfig) ||
                        !LoadConfigSettings2(sensorConfig) ||
                        !LoadADAlgorithmParameters(sensorConfig)  ||		                   
                        !LoadADMotionThresholds1(sensorConfig)  ||	                   
                        !LoadADMotionThresholds2(sensorConfig) ||
                        !SaveToFlash() )
                    {
                        Cursor.Current = Cursors.Default;

                        // Some sections may already be applied but not saved to flash. The offered
                        // reboot lets the sensor fall back to the settings stored in flash.
                        MessageDlg msgD = new MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Failed to restore configuration to sensor.  Reboot to revert to previous settings?"),
                            (int)BaseDlgBox.DlgBoxType.YesNo, true, ActualBounds, 0, 160, 145 );
                        msgD.Text = QUATEVOLanguage.QUATEVOStrings.STR("Failed...");
                        msgD.Icon = IconCE;
                        msgD.ShowDialog();

                        // Rebooting makes the sensor start again from what flash holds, which
                        // drops the sections already written in this attempt.
                        if( msgD.Result == true )
                            RebootSensor();
                    }
                    else
                    {
                        Cursor.Current = Cursors.Default;

                        // The driver's channel cache is replaced only when channels were restored,
                        // so it matches what the sensor now holds.
                        if( _backupRestoreCategories[3] )
                        {
                            // Only the local tree rebuilt by LoadChannelConfig is copied, and only
                            // when it exists.
                            if( _channels != null )
                                QUATEVODriver._channelCfg = _channels;
                        }

                        // Keep the application's unit display in step with the units just
                        // restored.
                        if (sensorConfig._units == "Metric")
                        {
                            QUATEVODriver.MetricUnits = true;
                        }
                        else
                        {
                            QUATEVODriver.MetricUnits = false;
                        }

                        MessageDlg msgD = new MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Restore successful!"),
                            (int)BaseDlgBox.DlgBoxType.Wait, true, ActualBounds, 2500, 170, 62 );
                        msgD.Text = QUATEVOLanguage.QUATEVOStrings.STR("Success...");
                        msgD.Icon = IconCE;
                        msgD.ShowDialog();
                    }
                }
                catch
                {
                    Cursor.Current = Cursors.Default;
                    MessageDlg msgD = new MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Invalid sensor configuration file."),
                        (int)BaseDlgBox.DlgBoxType.OK, true, ActualBounds );
                    msgD.Text = QUATEVOLanguage.QUATEVOStrings.STR("Invalid file...");
                    msgD.Icon = IconCE;
                    msgD.ShowDialog();
                }

                // Reached after the success and failure branches and after the catch, so ping
                // resumes in all three cases.
                QUATEVODriver.SuspendPing = false;
                Cursor.Current = Cursors.Default;
            }
            else
            {
                Cursor.Current = Cursors.Default;
                MessageDlg msgD = new MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Please select a sensor configuration file."),
                    (int)BaseDlgBox.DlgBoxType.OK, true, ActualBounds );
                msgD.Text = QUATEVOLanguage.QUATEVOStrings.STR("Select file...");
                msgD.Icon = IconCE;
                msgD.ShowDialog();
            }
        }

        /// <summary>
        /// Asks for confirmation, sends the reset request, and only if the sensor confirms it runs
        /// the reconnection sequence. It then refreshes identity, units and setup info in
        /// QUATEVODriver and clears its channel cache.
        /// </summary>
        private void FactoryBtnClick(object sender, EventArgs e)
        {
            // Dialogs in this method are placed against a rectangle built from ActualLocation and
            // the form size, not ActualBounds. It is rebuilt before each later dialog.
            Rectangle parentLoc = new Rectangle(ActualLocation.X, ActualLocation.Y,
                Width, Height);

            MessageDlg msgBO = new MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Restore sensor to factory defaults?"), 
                (int)BaseDlgBox.DlgBoxType.YesNo, true, parentLoc);
            msgBO.Text = QUATEVOLanguage.QUATEVOStrings.STR("Restore defaults");
            msgBO.Icon = Icon;
            // Only an explicit No cancels; any other dialog result goes ahead with the reset.
            if(msgBO.ShowDialog() == DialogResult.No)
                return;
            
            // Repaints the area the confirmation dialog covered before the reset starts.
            Invalidate(msgBO.Bounds);
            Refresh();

            D0_ResetDefaultsMsg resetDef = new D0_ResetDefaultsMsg();
            // Retries on the reset request, since a lost reset would leave the rest of the setup
            // running on old settings.
            resetDef.RequestPacket.Retries = 2;
	
            Cursor.Current = Cursors.WaitCursor;

            // The rest of the setup runs only after a confirmed reset. It mirrors what a fresh
            // connection does: re-enable multidrop ID replies, turn off the simple protocol and
            // push, then unlock.
            if (resetDef.Communicate() )
            {
                // The broadcast asks for the multidrop ID by serial number with the sensor slot
                // selected.
                B0_BroadcastRequestMultidropIDMsg broadcast = new
                    B0_BroadcastRequestMultidropIDMsg(B0_BroadcastRequestMultidropIDMsg.IDType.SerialNumber,
                    B0_BroadcastRequestMultidropIDMsg.SlotSelect.SensorSelect);
                B2_EnableMultidropIDResponseMsg responseMsg = new
                    B2_EnableMultidropIDResponseMsg();

                // Sent three times to raise the chance that one exchange gets through right after
                // the reset.
                for (int i=0; i<3; i++)
                {					
                    // The enable-response message goes before the broadcast in each round, so
                    // every broadcast follows an enable.
                    responseMsg.Communicate();
                    broadcast.Communicate();
                }

                B20_DisableSimpleProtocolMsg simpleMsg = new
                    B20_DisableSimpleProtocolMsg();
                // Three tries with 200 ms between them; no result is checked.
                for(int i = 0; i < 3; i++)
                {
                    simpleMsg.Communicate();
                    System.Threading.Thread.Sleep(200);
                }

                // The results of the stop-push, reserved-config, firewall and unlock messages are
                // not checked. The sequence goes on after any of them fails.
                XC_StopPushMsg stopMsg = new XC_StopPushMsg();
                stopMsg.Communicate();

                SA_ConfigReservedMsg configReserved = new SA_ConfigReservedMsg();
                configReserved.RequestPacket.Retries = 2;
                configReserved.Communicate();

                S8_DisableFirewallMsg firewall = new S8_DisableFirewallMsg();
                firewall.Communicate();

                S8_UnlockMsg unlockMsg = new S8_UnlockMsg();
                unlockMsg.RequestPacket.Retries = 3;
                unlockMsg.Communicate();

                // Identity and location may have changed with the defaults, so the driver's copies
                // are read again.
                S0_GetConfigSettingsMsg config0Msg = new S0_GetConfigSettingsMsg();
                if(config0Msg.Communicate())
                {
                    // These four driver fields are replaced only on a successful read, so a
                    // timeout leaves them unchanged.
                    QUATEVODriver.MultidropID = config0Msg.MultiDropID;
                    QUATEVODriver.Serial = config0Msg.SerialNumber;
                    QUATEVODriver.Location = config0Msg.Location;
                    QUATEVODriver.Description = config0Msg.Description;
                }

                S01_GetConfigSettingsMsg config1Msg = new S01_GetConfigSettingsMsg();
                if(config1Msg.Communicate())
                {
                    // Only switches to metric. Imperial defaults leave the driver flag as it was.
                    if(config1Msg.Units == "Metric")
                        QUATEVODriver.MetricUnits = true;
                }

                SN0_GetADAlgorithmParametersMsg eloop = new
                    SN0_GetADAlgorithmParametersMsg();
                if(eloop.Communicate())
                {
                    // The algorithm parameters are read back and written again unchanged, using
                    // the sensor's own payload.
                    QUATEVODriver._sensorSetupInfo = eloop.GetSensorSetupInfo();
                    SM0_SetADAlgorithmParametersMsg sa0Msg = new
                        SM0_SetADAlgorithmParametersMsg(eloop.ResponsePacket.Payload);
                    sa0Msg.Communicate();
                }

                // Clearing the cached channel configs forces them to be read fresh from the sensor
                // later.
                for (int channel=0; channel < QUATEVODriver._channelCfg.Length; channel++)
                {
                    QUATEVODriver._channelCfg[channel] = null;
                }

                Cursor.Current = Cursors.Default;
	
                parentLoc = new Rectangle(ActualLocation.X, ActualLocation.Y,
                    Width, Height);

                // Success is reported even if some follow-up messages failed. Only the reset
                // request itself decides between the two branches.
                MessageDlg msgD = new MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Restored defaults successfully!"),
                    (int)BaseDlgBox.DlgBoxType.Wait, true, parentLoc, 2500, 170, 80 );
                msgD.Text = QUATEVOLanguage.QUATEVOStrings.STR("Success");
                msgD.Icon = Icon;
                msgD.ShowDialog();
            }
            else
            {		
                Cursor.Current = Cursors.Default;

                parentLoc = new Rectangle(ActualLocation.X, ActualLocation.Y,
                    Width, Height);

                // Reached only when the reset request is not confirmed, in which case none of the
                // follow-up messages are sent.
                MessageDlg msgD = new MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Failed to restore defaults"),
                    (int)BaseDlgBox.DlgBoxType.OK, true, parentLoc );
                msgD.Text = QUATEVOLanguage.QUATEVOStrings.STR("Defaults_failed");
                msgD.Icon = Icon;
                msgD.ShowDialog();
            }

        }

        /// <summary>
        /// Category 0: identity, location, orientation, multidrop ID, baud rates and speed tag.
        /// Returns true without contacting the sensor when the category is not selected.
        /// </summary>
        private bool LoadConfigSettings0(SS200SensorConfig sc)
        {
            if( _backupRestoreCategories[0] )
            {
                S0_GetConfigSettingsMsg configSet0Msg = new S0_GetConfigSettingsMsg();
                // The identity read gets one retry and 1000 extra for its timeout, the only added
                // timeout among the restore reads.
                configSet0Msg.RequestPacket.Retries = 1;
                configSet0Msg.AddedTimeout = 1000;
                if( configSet0Msg.Communicate() )
                {
                    // The set message is built from the payload just read, so every field not
                    // assigned below keeps the sensor's current value. The other Load methods
                    // follow the same read-then-modify pattern.
                    S1_SetConfigSettingsMsg setConfig0Msg = new S1_SetConfigSettingsMsg(configSet0Msg.ResponsePacket.Payload);
                    setConfig0Msg.RequestPacket.Retries = 1;

                    setConfig0Msg.Description = sc._description;
                    setConfig0Msg.Location = sc._location;
                    setConfig0Msg.Orientation = sc._orientation;
                    setConfig0Msg.MultiDropID = sc._multidropID;
                    // The file holds baud rates as ints, from SaveConfigSettings0's cast, and they
                    // are cast back to the enum here.
                    setConfig0Msg.RS232_BaudRate = (SerialComm.Baud)sc._rs232Baud;
                    setConfig0Msg.RS485_BaudRate = (SerialComm.Baud)sc._rs485Baud;
                    setConfig0Msg.SpeedTag = sc._triggerSpeedTag;

                    // -1 means "no local change". comBaud keeps 9600 unless the rate switch below
                    // picks another rate.
                    int newBaud = -1;
                    SerialComm.Baud comBaud = (SerialComm.Baud)9600;

                    // If the port query fails, no prompt appears, newBaud stays -1, and the set
                    // message still carries the file's baud rates.
                    SH_GetConnectionPortMsg commPort = new SH_GetConnectionPortMsg();
                    commPort.RequestPacket.Retries = 2;
                    if( commPort.Communicate() )
                    {
                        string port = commPort.Port;
                        // Only the baud of the port this session is connected through needs a
                        // prompt. Changing it cuts the link unless the local port follows. If the
                        // user declines, the sensor's current baud is written back into the set
                        // message, and newBaud returns to -1 so the local port is left alone.
                        switch( port )
                        {
                            case "RS-485":
                                if( configSet0Msg.RS485_BaudRate != setConfig0Msg.RS485_BaudRate )
                                {
                                    // Drops the first three characters of the enum name to show
                                    // only the rate, which should give text such as "19200 bps".
                                    string orig = configSet0Msg.RS485_BaudRate.ToString().Substring(3) + " bps";
                                    string restore = setConfig0Msg.RS485_BaudRate.ToString().Substring(3) + " bps";
                                    MessageDlg msgD = new MessageDlg( QUATEVOLanguage.QUATEVOStrings.STR("You are connected at ") 
                                        + orig + QUATEVOLanguage.QUATEVOStrings.STR(". Restore to ") + 
                                        restore + "?", (int)BaseDlgBox.DlgBoxType.YesNo, true, ActualBounds );
                                    msgD.Text = QUATEVOLanguage.QUATEVOStrings.STR("Connected...");
                                    msgD.Icon = IconCE;
                                    msgD.ShowDialog();
                                    // The enum value cast to int is the rate itself, as the
                                    // numeric cases of the switch below rely on. For example, a
                                    // restore to 38400 on the RS-232 port gives newBaud 38400.
                                    newBaud = (int)setConfig0Msg.RS485_BaudRate;
                                    if( msgD.Result != true )
                                    {
                                        newBaud = -1;
                                        setConfig0Msg.RS485_BaudRate = configSet0Msg.RS485_BaudRate;
                                    }
                                }
                                break;

                            case "RS-232":
                                if( configSet0Msg.RS232_BaudRate != setConfig0Msg.RS232_BaudRate )
                                {
                                    string orig = configSet0Msg.RS232_BaudRate.ToString().Substring(3) + " bps";
                                    string restore = setConfig0Msg.RS232_BaudRate.ToString().Substring(3) + " bps";
                                    MessageDlg msgD = new MessageDlg( QUATEVOLanguage.QUATEVOStrings.STR("You are connected at ") + orig + 
                                        QUATEVOLanguage.QUATEVOStrings.STR(". Restore to ") + restore + "?", 
                                        (int)BaseDlgBox.DlgBoxType.YesNo, true, ActualBounds );
                                    msgD.Text = QUATEVOLanguage.QUATEVOStrings.STR("Connected...");
                                    msgD.Icon = IconCE;
                                    msgD.ShowDialog();
                                    newBaud = (int)setConfig0Msg.RS232_BaudRate;
                                    if( msgD.Result != true )
                                    {
                                        newBaud = -1;
                                        setConfig0Msg.RS232_BaudRate = configSet0Msg.RS232_BaudRate;
                                    }
                                }
                                break;
                        }
                    }

                    // Repaints after the baud prompt, if one appeared, before the wait cursor
                    // returns.
                    Refresh();

                    Cursor.Current = Cursors.WaitCursor;

                    // The new rate is stored in the registry before the sensor is told to change.
                    // The local port is switched only after the set message succeeds. Until then
                    // the old rate is still the one in use on the wire.
                    if( newBaud != -1 )
                    {
                        string newBaudStr = "9600 bps";
                        // Rates outside this list leave comBaud at 9600 and the stored text at
                        // "9600 bps".
                        switch( newBaud )
                        {
                            case 9600:
                                comBaud = (SerialComm.Baud)9600;
                                newBaudStr = "9600 bps"; 
                                break;

                            case 19200:
                                comBaud = (SerialComm.Baud)19200;
                                newBaudStr = "19200 bps"; 
                                break;

                            case 38400:
                                comBaud = (SerialComm.Baud)38400;
                                newBaudStr = "38400 bps"; 
                                break;

                            case 57600:
                                comBaud = (SerialComm.Baud)57600;
                                newBaudStr = "57600 bps"; 
                                break;

                            case 115200:
                                comBaud = (SerialComm.Baud)115200;
                                newBaudStr = "115200 bps"; 
                                break;
                        }
                        // The text goes to the Baud value under the COMM\Serial key, in the same
                        // "N bps" format built above.
                        BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
                        reg.SetString( 0x80000001,
                            @"Software\OBDELIN\SSMAdvance\COMM\Serial", 
                            "Baud", 
                            newBaudStr );
                    }

                    // The set carries every field of category 0 at once. A failed send returns
                    // false through the code below.
                    if(setConfig0Msg.Communicate())
                    {
                        // Switch the local serial rate only once the sensor has accepted the new
                        // one; from that point the old rate no longer reaches it.
                        if(newBaud > -1)
                            QUATEVODriver.AdjustSerialBaudrate(comBaud);
                        return true;
                    }
                }
                // Reached when either the read or the set fails.
                return false;
            }
            // An unselected category counts as success, so the restore chain moves on.
            return true;
        }
        
        /// <summary>
        /// Category 0 supplies units, 2 supplies PGA, and 4 supplies push settings. One read and
        /// one write serve all three.
        /// </summary>
        private bool LoadConfigSettings1(SS200SensorConfig sc)
        {
            // The get message is built before the category check but sent only when at least one
            // of the three categories is selected.
            S01_GetConfigSettingsMsg config1Msg = new S01_GetConfigSettingsMsg();
            config1Msg.RequestPacket.Retries = 1;
            // One get/set pair serves three categories: units (0), PGA (2) and push settings (4).
            // Fields of unchecked categories keep the values the sensor reported.
            if( _backupRestoreCategories[0] || _backupRestoreCategories[2] || _backupRestoreCategories[4])
            {
                if( config1Msg.Communicate() )
                {
                    S11_SetConfigSettingsMsg setConfig1Msg = new S11_SetConfigSettingsMsg(config1Msg.ResponsePacket.Payload);
                    setConfig1Msg.RequestPacket.Retries = 1;

                    // Each field is replaced only for its own category. For example, with only
                    // category 4 chosen, units and PGA stay as the sensor reported them.
                    if(_backupRestoreCategories[0])
                        setConfig1Msg.Units = sc._units;
                    if(_backupRestoreCategories[2])
                        setConfig1Msg.PGAControl = sc._pga;
                    if(_backupRestoreCategories[4])
                        setConfig1Msg.PushSettingsControl = sc._pushSettings;

                    if( setConfig1Msg.Communicate() )
                        return true;
                }
                // Reached when the read or the write fails. With none of the three categories
                // chosen, the method returns true without sending anything.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes RF channel, serial delays, discovery ranges and the combo mask for category 0.
        /// sc._channels must hold at least three entries. When category 3 is also chosen, _channels
        /// must too, which LoadChannelConfig guarantees by running first.
        /// </summary>
        private bool LoadConfigSettings2(SS200SensorConfig sc)
        {
            if( _backupRestoreCategories[0] )
            {
                S02_GetConfigSettingsMsg config2Msg = new S02_GetConfigSettingsMsg();
                config2Msg.RequestPacket.Retries = 1;
                if( config2Msg.Communicate() )
                {
                    S12_SetConfigSettingsMsg setConfig2Msg = new
                        S12_SetConfigSettingsMsg(config2Msg.ResponsePacket.Payload);

                    setConfig2Msg.RequestPacket.Retries = 1;
                    setConfig2Msg.RFChannel = sc._rfChannel;
                    setConfig2Msg.RS232Delay = sc._rs232Delay;
                    setConfig2Msg.RS485Delay = sc._rs485Delay;
                    // Each discovery range goes to the sensor and, when channels are restored, into
                    // the freshly rebuilt _channels, so the driver cache later gets the restored value.
                    setConfig2Msg.DiscoveryRangeCh1 = sc._channels[0].Alert1.Zone1.DiscoveryRange;
                    setConfig2Msg.DiscoveryRangeCh2 = sc._channels[1].Alert1.Zone1.DiscoveryRange;
                    setConfig2Msg.DiscoveryRangeCh3 = sc._channels[2].Alert1.Zone1.DiscoveryRange;
                    // The category check is part of the loop condition, so without a channel
                    // restore the loop body never runs and _channels is not touched.
                    for (int i = 0; _backupRestoreCategories[3] && i < 3; i++)
                        _channels[i].Alert1.Zone1.DiscoveryRange = sc._channels[i].Alert1.Zone1.DiscoveryRange;
                    // The combo mask is written as a whole. LoadChannelConfig reads only its bit 0
                    // for the local tree.
                    setConfig2Msg.ComboChannel = sc._comboChannels;

                    // Source mode is restored only in backdoor mode. Otherwise the sensor's
                    // current value from the payload is kept.
                    if( QUATEVODriver.BackdoorEnabled )
                        setConfig2Msg.SourceMode = sc._sourceMode;
	
                    if( setConfig2Msg.Communicate() )
                        return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Category 1 writes the traffic geometry. Category 2 writes event code, actuation and
        /// trigger speed, plus the tracker and WWDI tuning in backdoor mode. Fields of unselected
        /// categories keep the sensor's values from the read.
        /// </summary>
        private bool LoadADAlgorithmParameters(SS200SensorConfig sc)
        {
            // Built before the category check but sent only when category 1 or 2 is chosen.
            SN0_GetADAlgorithmParametersMsg getADAlgorithmMsg = new
                SN0_GetADAlgorithmParametersMsg();
            getADAlgorithmMsg.RequestPacket.Retries = 1;
            // Traffic geometry belongs to category 1; the tracker, WWDI and actuation settings
            // belong to category 2. Both share one set message.
            if( _backupRestoreCategories[1] || _backupRestoreCategories[2] )
            {
                if( getADAlgorithmMsg.Communicate() )
                {
                    SM0_SetADAlgorithmParametersMsg setADAlgorithmMsg = 
                        new SM0_SetADAlgorithmParametersMsg(getADAlgorithmMsg.ResponsePacket.Payload);
                    setADAlgorithmMsg.RequestPacket.Retries = 1;

                    if( _backupRestoreCategories[1] )
                    {
                        setADAlgorithmMsg.TrafficDirection = sc._trafficDirection;
                        setADAlgorithmMsg.BeamDirection = sc._beamDirection;
                        setADAlgorithmMsg.StopbarRange = sc._distanceToStopbar;
                        setADAlgorithmMsg.SensorHeight = sc._sensorHeight;
                        setADAlgorithmMsg.SensorOffset = sc._sensorOffset;
                    }

                    if(_backupRestoreCategories[2])
                    {
                        // Tracker and WWDI tuning are written only in backdoor mode; otherwise
                        // they keep the sensor's values.
                        if( QUATEVODriver.BackdoorEnabled )
                        {
                            setADAlgorithmMsg.VirtualLength = sc._virtualLength;
                            setADAlgorithmMsg.WWDITimer = sc._WWDITimer;
                            setADAlgorithmMsg.WWDIOnThreshold = sc._WWDIOnThreshold;
                            setADAlgorithmMsg.WWDIOffThreshold = sc._WWDIOffThreshold;
                            setADAlgorithmMsg.TrackerDiscoveryTime = sc._trackerDiscoveryTime;
                            setADAlgorithmMsg.TrackPointVitality = sc._trackPointVitality;
                            setADAlgorithmMsg.TrackerMatchProximity = sc._trackerMatchProximity;
                            setADAlgorithmMsg.TrackerMergeProximity = sc._trackerMergeProximity;
                            setADAlgorithmMsg.TrackerMinExtension = sc._trackerMinExtension;
                            setADAlgorithmMsg.TrackerMaxExtension = sc._trackerMaxExtension;
                            setADAlgorithmMsg.TrackerPassingSpeed = sc._trackerPassingSpeed;
                        }

                        // These four fields are written for category 2 whether or not backdoor
                        // mode is on.
                        setADAlgorithmMsg.EventCode = sc._eventCode;
                        setADAlgorithmMsg.ActuationMinDuration = sc._actuationMinDuation;
                        setADAlgorithmMsg.ActuationPushFrequency = sc._actuationPushFrequency;
                        setADAlgorithmMsg.TriggerSpeedChannel = sc._triggerSpeedChannel;
                    }

                    if( setADAlgorithmMsg.Communicate() )
                    {
                        // Mirror the geometry into the driver's cached setup info so other screens
                        // show it without reading the sensor again.
                        QUATEVODriver._sensorSetupInfo._distanceToStopBar = sc._distanceToStopbar;
                        QUATEVODriver._sensorSetupInfo._beamDirection = sc._beamDirection;
                        QUATEVODriver._sensorSetupInfo._distanceAboveRoad = sc._sensorHeight;
                        QUATEVODriver._sensorSetupInfo._distanceToLaneCenter = sc._sensorOffset;
                        // The file holds the traffic direction as a value that is cast into the
                        // driver's enum.
                        QUATEVODriver._sensorSetupInfo._trafficDirection = (SensorSetupInfo.TrafficDirection)sc._trafficDirection;
                        QUATEVODriver._sensorSetupInfo._virtualLength = sc._virtualLength;
                        return true;
                    }
                }
                // Reached when the read or the write fails.
                return false;
            }
            return true;
        }

        /// <summary>
        /// For category 2, sends the mode stored in the file. The read has to succeed first, but
        /// its reply is not used to build the set message.
        /// </summary>
        private bool LoadMode(SS200SensorConfig sc)
        {
            if( _backupRestoreCategories[2] )
            {
                S6_GetModeMsg getModeMsg = new S6_GetModeMsg();
                getModeMsg.RequestPacket.Retries = 1;
                
                if( getModeMsg.Communicate() )
                {
                    SD_SetModeMsg sdMsg = new SD_SetModeMsg();
                    sdMsg.RequestPacket.Retries = 1;

                    // The mode is stored as an int in the file and cast back to the set message's
                    // enum here.
                    sdMsg.Mode = (SD_SetModeMsg.SensorMode)sc._currentMode;

                    if( sdMsg.Communicate() )
                        return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Category 2 replaces the first block of motion thresholds, 1 to 60, in one write. The
        /// rest of the read payload stays as the sensor sent it.
        /// </summary>
        private bool LoadADMotionThresholds1(SS200SensorConfig sc)
        {
            if( _backupRestoreCategories[2] )
            {
                SN1_GetADMotionThresholdsMsg getMotionThresholds1Msg = new
                    SN1_GetADMotionThresholdsMsg();
                getMotionThresholds1Msg.RequestPacket.Retries = 1;
                if( getMotionThresholds1Msg.Communicate() )
                {
                    SM1_SetADMotionThresholdsMsg setMotionThresholds1Msg = new
                        SM1_SetADMotionThresholdsMsg(getMotionThresholds1Msg.ResponsePacket.Payload);
                    setMotionThresholds1Msg.RequestPacket.Retries = 1;

                    // The whole block is replaced at once with the file's array; no single
                    // threshold is merged.
                    setMotionThresholds1Msg.Thresholds1to60 = sc._motionThresholds1;

                    if( setMotionThresholds1Msg.Communicate() )
                        return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same pattern for the second block, thresholds 61 to 120. The restore chain runs it right
        /// after the first block.
        /// </summary>
        private bool LoadADMotionThresholds2(SS200SensorConfig sc)
        {
            if( _backupRestoreCategories[2] )
            {
                SN2_GetADMotionThresholdsMsg getMotionThresholds2Msg = new
                    SN2_GetADMotionThresholdsMsg();
                getMotionThresholds2Msg.RequestPacket.Retries = 1;
                if( getMotionThresholds2Msg.Communicate() )
                {
                    SM2_SetADMotionThresholdsMsg setMotionThresholds2Msg = new
                        SM2_SetADMotionThresholdsMsg(getMotionThresholds2Msg.ResponsePacket.Payload);
                    setMotionThresholds2Msg.RequestPacket.Retries = 1;

                    // Like the first block, the second block is replaced as a whole.
                    setMotionThresholds2Msg.Thresholds61to120 = sc._motionThresholds2;

                    if( setMotionThresholds2Msg.Communicate() )
                        return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Category 3 only. For each channel, the channel settings are sent, then each alert, then
        /// each zone, while the local tree _channels mirrors what was sent. Without category 3 it
        /// sends nothing and returns true.
        /// </summary>
        private bool LoadChannelConfig(SS200SensorConfig sc)
        {
            if( _backupRestoreCategories[3])
            {
                // A restore of channels rebuilds the local copy from scratch. The file's channel,
                // alert and zone counts define the sizes.
                _channels = new Channel[sc._channels.Length];

                for (int i = 0; i < sc._channels.Length; i++)
                {
                    SS200SensorConfig.Channel channel = sc._channels[i];
                    // A new Channel must come with Alerts sized for the file's alerts, and each
                    // new Alert with Zones sized for the file's zones. The loops below index them
                    // without checks.
                    _channels[i] = new Channel();

                    SR0_SetChannelConfigMsg setChannelMsg = new SR0_SetChannelConfigMsg();
                    setChannelMsg.RequestPacket.Retries = 1;

                    setChannelMsg.ChannelIndex = i;

                    setChannelMsg.ChannelEnable = channel.Enabled;
                    setChannelMsg.ChannelName = channel.Name;
                    setChannelMsg.ChannelType = (int)channel.Type;
                    setChannelMsg.Delay = channel.Delay;
                    setChannelMsg.Extend = channel.Extend;
                    setChannelMsg.MaxLatched = channel.MaxLatched;
                    setChannelMsg.MDEnable = channel.MDEnabled;

                    // Any failed channel, alert or zone write stops at once and returns false.
                    // Earlier writes are already applied.
                    if (!setChannelMsg.Communicate())
                        return false;
                    // The channel's local copy is filled only after the sensor accepts it. Alert
                    // and zone copies below are filled before their send.
                    _channels[i].Enabled = channel.Enabled;
                    _channels[i].Name = channel.Name;
                    _channels[i].Type = (ChannelType)channel.Type;
                    _channels[i].Delay = channel.Delay;
                    _channels[i].Extend = channel.Extend;
                    _channels[i].MaxLatched = channel.MaxLatched;
                    _channels[i].MDEnabled = channel.MDEnabled;
		
                    // Only channel 0 reads the combo mask here. For example, a mask of 5 has bit 0
                    // set, so channel 0 becomes a combo channel and the other bits are ignored.
                    if( i == 0 )
                    {
                        // Bit 0 of the combo mask marks channel 0 as a combo channel.
                        if( (sc._comboChannels & 1) == 1 )
                        {	_channels[i].ComboChannel = true;}
                    }

                    for (int j = 0; j < channel.Alerts.Length; j++)
                    {
                        SS200SensorConfig.Alert alert = channel.Alerts[j];
                        _channels[i].Alerts[j] = new Alert();

                        SQ0_SetAlertConfigMsg setAlertMsg = new SQ0_SetAlertConfigMsg();
                        setAlertMsg.RequestPacket.Retries = 1;

                        setAlertMsg.ChannelIndex = i;
                        setAlertMsg.AlertIndex = j;
                        setAlertMsg.AlertEnable = alert.Enabled;
                        setAlertMsg.ZoneLogic = (int)alert.Logic;
                        // Each alert has exactly four zone-invert flags, sent and mirrored one by
                        // one.
                        setAlertMsg.InvertZone1 = alert.ZonesInverted[0];
                        setAlertMsg.InvertZone2 = alert.ZonesInverted[1];
                        setAlertMsg.InvertZone3 = alert.ZonesInverted[2];
                        setAlertMsg.InvertZone4 = alert.ZonesInverted[3];

                        _channels[i].Alerts[j].Enabled = alert.Enabled;
                        _channels[i].Alerts[j].Logic = (OutputLogic)alert.Logic;
                        _channels[i].Alerts[j].ZonesInverted[0] = alert.ZonesInverted[0];
                        _channels[i].Alerts[j].ZonesInverted[1] = alert.ZonesInverted[1];
                        _channels[i].Alerts[j].ZonesInverted[2] = alert.ZonesInverted[2];
                        _channels[i].Alerts[j].ZonesInverted[3] = alert.ZonesInverted[3];

                        if (!setAlertMsg.Communicate())
                            return false;

                        for (int k = 0; k < alert.Zones.Length; k++)
                        {
                            SS200SensorConfig.Zone zone = alert.Zones[k];
                            _channels[i].Alerts[j].Zones[k] = new Zone();

                            SP0_SetZoneConfigMsg setZoneMsg = new SP0_SetZoneConfigMsg();
                            setZoneMsg.RequestPacket.Retries = 1;

                            // Each zone write is addressed by its channel, alert and zone index.
                            // For example, 1,0,2 is the third zone of the first alert of the
                            // second channel.
                            setZoneMsg.ChannelIndex = i;
                            setZoneMsg.AlertIndex = j;
                            setZoneMsg.ZoneIndex = k;
                            setZoneMsg.ZoneEnable = zone.Enabled;
                            setZoneMsg.RangeMin = zone.NearRange;
                            setZoneMsg.RangeMax = zone.FarRange;
                            setZoneMsg.SpeedEnable = zone.SpeedEnabled;
                            setZoneMsg.SpeedMin = zone.MinSpeed;
                            setZoneMsg.SpeedMax = zone.MaxSpeed;
                            setZoneMsg.EtaEnable = zone.ETAEnabled;
                            setZoneMsg.EtaMin = zone.MinETA;
                            setZoneMsg.EtaMax = zone.MaxETA;
                            setZoneMsg.DynamicDensityEnable = zone.DynamicDensityEnabled;
                            setZoneMsg.DDHeadway = zone.DDHeadway;
                            setZoneMsg.DDScaleFactor = zone.DDScaleFactor;
                            setZoneMsg.DDCapacity = zone.DDCapacity;
                            setZoneMsg.QCountMin = zone.MinQualifiedCount;
                            setZoneMsg.QCountMax = zone.MaxQualifiedCount;

                            _channels[i].Alerts[j].Zones[k].Enabled = zone.Enabled;
                            _channels[i].Alerts[j].Zones[k].NearRange = zone.NearRange;
                            _channels[i].Alerts[j].Zones[k].FarRange = zone.FarRange;
                            _channels[i].Alerts[j].Zones[k].SpeedEnabled = zone.SpeedEnabled;
                            _channels[i].Alerts[j].Zones[k].MinSpeed = zone.MinSpeed;
                            _channels[i].Alerts[j].Zones[k].MaxSpeed = zone.MaxSpeed;
                            _channels[i].Alerts[j].Zones[k].ETAEnabled = zone.ETAEnabled;
                            _channels[i].Alerts[j].Zones[k].MinETA = zone.MinETA;
                            _channels[i].Alerts[j].Zones[k].MaxETA = zone.MaxETA;
                            _channels[i].Alerts[j].Zones[k].DynamicDensityEnabled = zone.DynamicDensityEnabled;
                            _channels[i].Alerts[j].Zones[k].DDHeadway = zone.DDHeadway;
                            _channels[i].Alerts[j].Zones[k].DDScaleFactor = zone.DDScaleFactor;
                            _channels[i].Alerts[j].Zones[k].DDCapacity = zone.DDCapacity;
                            _channels[i].Alerts[j].Zones[k].MinQualifiedCount = zone.MinQualifiedCount;
                            _channels[i].Alerts[j].Zones[k].MaxQualifiedCount = zone.MaxQualifiedCount;

                            if (!setZoneMsg.Communicate())
                                return false;
                        }
                    }
                }
            }
            // Reached after every channel, alert and zone was accepted, or at once when category 3
            // is not chosen.
            return true;
        }

        /// <summary>
        /// Backup readers fill sc from the sensor and return false on the first failed read.
        /// </summary>
        private bool SaveConfigSettings0(ref SS200SensorConfig sc)
        {
            // One retry, like every backup read in this file.
            S0_GetConfigSettingsMsg configSet0Msg = new S0_GetConfigSettingsMsg();
            configSet0Msg.RequestPacket.Retries = 1;
            if( configSet0Msg.Communicate() )
            {
                sc._serialNum = configSet0Msg.SerialNumber;
                sc._description = configSet0Msg.Description;
                sc._location = configSet0Msg.Location;
                sc._orientation = configSet0Msg.Orientation;
                sc._multidropID = configSet0Msg.MultiDropID;
                // Baud rates are stored as ints so the file does not depend on the enum type.
                // LoadConfigSettings0 casts them back.
                sc._rs232Baud = (int)configSet0Msg.RS232_BaudRate;
                sc._rs485Baud = (int)configSet0Msg.RS485_BaudRate;
                sc._triggerSpeedTag = configSet0Msg.SpeedTag;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads units, PGA and push settings together, whatever categories were chosen. The
        /// restore side splits them by category.
        /// </summary>
        private bool SaveConfigSettings1(ref SS200SensorConfig sc)
        {
            S01_GetConfigSettingsMsg configSet1Msg = new S01_GetConfigSettingsMsg();
            configSet1Msg.RequestPacket.Retries = 1;
            if( configSet1Msg.Communicate() )
            {
                sc._units = configSet1Msg.Units;
                sc._pga = configSet1Msg.PGAControl;
                sc._pushSettings = configSet1Msg.PushSettingsControl;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads RF channel, serial delays, source mode, the three discovery ranges and the combo
        /// mask. sc._channels must already hold the objects from SaveChannelConfig.
        /// </summary>
        private bool SaveConfigSettings2(ref SS200SensorConfig sc)
        {
            S02_GetConfigSettingsMsg configSet2Msg = new S02_GetConfigSettingsMsg();		
            configSet2Msg.RequestPacket.Retries = 1;
            if( configSet2Msg.Communicate() )
            {
                sc._rfChannel = configSet2Msg.RFChannel;
                sc._rs232Delay = configSet2Msg.RS232Delay;
                sc._rs485Delay = configSet2Msg.RS485Delay;
                // Source mode is always backed up, even though a restore writes it back only in
                // backdoor mode.
                sc._sourceMode = configSet2Msg.SourceMode;
                // Discovery ranges are stored on zone 1 of alert 1 of channels 0 to 2. This must
                // run after SaveChannelConfig, which replaces those channel objects.
                sc._channels[0].Alert1.Zone1.DiscoveryRange = 
                    _dRange[0] = configSet2Msg.DiscoveryRangeCh1;
                sc._channels[1].Alert1.Zone1.DiscoveryRange = 
                    _dRange[0] = configSet2Msg.DiscoveryRangeCh2;
                sc._channels[2].Alert1.Zone1.DiscoveryRange = 
                    _dRange[0] = configSet2Msg.DiscoveryRangeCh3;
                // The combo mask is kept whole. On restore it is sent as is and its bit 0 marks
                // channel 0.
                sc._comboChannels = configSet2Msg.ComboChannel;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads geometry and every tuning value, including those a restore writes only in backdoor
        /// mode, so the file is complete whatever mode the restoring session uses.
        /// </summary>
        private bool SaveADAlgorithmParameters(ref SS200SensorConfig sc)
        {
            SN0_GetADAlgorithmParametersMsg getADAlgorithmMsg = 
                new SN0_GetADAlgorithmParametersMsg();
            getADAlgorithmMsg.RequestPacket.Retries = 1;
            if( getADAlgorithmMsg.Communicate() )
            {
                sc._trafficDirection = getADAlgorithmMsg.TrafficDirection;
                sc._beamDirection = getADAlgorithmMsg.BeamDirection;
                sc._distanceToStopbar = getADAlgorithmMsg.StopbarRange;
                sc._sensorHeight = getADAlgorithmMsg.SensorHeight;
                sc._sensorOffset = getADAlgorithmMsg.SensorOffset;
                sc._virtualLength = getADAlgorithmMsg.VirtualLength;

                sc._WWDITimer = getADAlgorithmMsg.WWDITimer;
                sc._WWDIOnThreshold = getADAlgorithmMsg.WWDIOnThreshold;
                sc._WWDIOffThreshold = getADAlgorithmMsg.WWDIOffThreshold;
                sc._trackerDiscoveryTime = getADAlgorithmMsg.TrackerDiscoveryTime;
                sc._trackPointVitality = getADAlgorithmMsg.TrackPointVitality;
                sc._trackerMatchProximity = getADAlgorithmMsg.TrackerMatchProximity;
                sc._trackerMergeProximity = getADAlgorithmMsg.TrackerMergeProximity;
                sc._trackerMinExtension = getADAlgorithmMsg.TrackerMinExtension;
                sc._trackerMaxExtension = getADAlgorithmMsg.TrackerMaxExtension;
                sc._trackerPassingSpeed = getADAlgorithmMsg.TrackerPassingSpeed;

                sc._actuationMinDuation = getADAlgorithmMsg.ActuationMinDuration;
                sc._actuationPushFrequency = getADAlgorithmMsg.ActuationPushFrequency;
                sc._triggerSpeedChannel = getADAlgorithmMsg.TriggerSpeedChannel;
                sc._eventCode = getADAlgorithmMsg.EventCode;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Stores the sensor mode as an int for LoadMode to cast back.
        /// </summary>
        private bool SaveMode(ref SS200SensorConfig sc)
        {
            S6_GetModeMsg getModeMsg = new S6_GetModeMsg();
            getModeMsg.RequestPacket.Retries = 1;
            if( getModeMsg.Communicate() )
            {
                sc._currentMode = (int)getModeMsg.Mode;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The first block holds thresholds 1 to 60 and is stored as the array the message returns.
        /// </summary>
        private bool SaveADMotionThresholds1(ref SS200SensorConfig sc)
        {
            SN1_GetADMotionThresholdsMsg getMotionThresholds1Msg = new
                SN1_GetADMotionThresholdsMsg();
            getMotionThresholds1Msg.RequestPacket.Retries = 1;
            if( getMotionThresholds1Msg.Communicate() )
            {
                sc._motionThresholds1 = getMotionThresholds1Msg.Thresholds1to60;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The second block holds thresholds 61 to 120, stored the same way.
        /// </summary>
        private bool SaveADMotionThresholds2(ref SS200SensorConfig sc)
        {
            SN2_GetADMotionThresholdsMsg getMotionThresholds2Msg = new
                SN2_GetADMotionThresholdsMsg();
            getMotionThresholds2Msg.RequestPacket.Retries = 1;
            if( getMotionThresholds2Msg.Communicate() )
            {
                sc._motionThresholds2 = getMotionThresholds2Msg.Thresholds61to120;
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Replaces every channel, alert and zone object in sc with new ones filled from the
        /// sensor, using channel, alert and zone indexes that match the restore messages in
        /// LoadChannelConfig.
        /// </summary>
        private bool SaveChannelConfig(ref SS200SensorConfig sc)
        {
            // The sizes of sc._channels, each channel's Alerts and each alert's Zones set how many
            // get messages are sent. A single failed read ends the backup with false.
            for (int i = 0; i < sc._channels.Length; i++)
            {
                // The alert and zone counts come from the new objects' own arrays, set by the
                // SS200SensorConfig constructors.
                SS200SensorConfig.Channel channel = new SS200SensorConfig.Channel();

                SR1_GetChannelConfigMsg getChannelMsg = new SR1_GetChannelConfigMsg(i);
                getChannelMsg.RequestPacket.Retries = 1;
                if (getChannelMsg.Communicate())
                {
                    channel.Enabled = getChannelMsg.ChannelEnable;
                    channel.Name = getChannelMsg.ChannelName;
                    channel.Type = (SS200SensorConfig.ChannelType)getChannelMsg.ChannelType;
                    channel.Delay = getChannelMsg.Delay;
                    channel.Extend = getChannelMsg.Extend;
                    channel.MaxLatched = getChannelMsg.MaxLatched;
                    channel.MDEnabled = getChannelMsg.MDEnable;
                    // Channel i is replaced only after a successful read. On a failed read the
                    // method returns before any later channel changes.
                    sc._channels[i] = channel;
                }
                else
                    return false;

                for (int j = 0; j < channel.Alerts.Length; j++)
                {
                    SS200SensorConfig.Alert alert = new SS200SensorConfig.Alert();

                    SQ1_GetAlertConfigMsg getAlertMsg = new SQ1_GetAlertConfigMsg(i, j);
                    getAlertMsg.RequestPacket.Retries = 1;
                    if (getAlertMsg.Communicate())
                    {
                        alert.Enabled = getAlertMsg.AlertEnable;
                        alert.Logic = (SS200SensorConfig.OutputLogic)getAlertMsg.ZoneLogic;
                        alert.ZonesInverted[0] = getAlertMsg.InvertZone1;
                        alert.ZonesInverted[1] = getAlertMsg.InvertZone2;
                        alert.ZonesInverted[2] = getAlertMsg.InvertZone3;
                        alert.ZonesInverted[3] = getAlertMsg.InvertZone4;
                        // Each alert is stored into its channel's array before its zones are read,
                        // and each zone fills that alert's array in place.
                        channel.Alerts[j] = alert;
                    }
                    else
                        return false;

                    for (int k = 0; k < alert.Zones.Length; k++)
                    {
                        SS200SensorConfig.Zone zone = new SS200SensorConfig.Zone();

                        SP1_GetZoneConfigMsg getZoneMsg = new SP1_GetZoneConfigMsg(i, j, k);
                        getZoneMsg.RequestPacket.Retries = 1;
                        if (getZoneMsg.Communicate())
                        {
                            zone.Enabled = getZoneMsg.ZoneEnable;
                            zone.NearRange = getZoneMsg.RangeMin;
                            zone.FarRange = getZoneMsg.RangeMax;
                            zone.SpeedEnabled = getZoneMsg.SpeedEnable;
                            zone.MinSpeed = getZoneMsg.SpeedMin;
                            zone.MaxSpeed = getZoneMsg.SpeedMax;
                            zone.ETAEnabled = getZoneMsg.EtaEnable;
                            zone.MinETA = getZoneMsg.EtaMin;
                            zone.MaxETA = getZoneMsg.EtaMax;
                            zone.DynamicDensityEnabled = getZoneMsg.DynamicDensityEnable;
                            zone.DDHeadway = getZoneMsg.DDHeadway;
                            zone.DDScaleFactor = getZoneMsg.DDScaleFactor;
                            zone.DDCapacity = getZoneMsg.DDCapacity;
                            zone.MinQualifiedCount = getZoneMsg.QCountMin;
                            zone.MaxQualifiedCount = getZoneMsg.QCountMax;
                            alert.Zones[k] = zone;
                        }
                        else
                            return false;
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Resets the sensor so that it discards unsaved changes, then waits for it to answer and
        /// unlocks it again.
        /// </summary>
        private void RebootSensor()
		{
            // The wait cursor stays up for the whole reset and poll, which can take about 15
            // seconds.
            Cursor.Current = Cursors.WaitCursor;
			
			// The sensor drops the link while it resets, so the timeout is ignored here.
			D0_ResetMsg resetMsg = new D0_ResetMsg();
			// Runs the reset request without checking whether it succeeded. The poll below is what
			// shows the sensor is back.
			resetMsg.IgnoreTimeout = true;
			resetMsg.Communicate();

			// The firewall message serves as the poll because it needs only an answer, and the
			// sensor has to have it sent again after a reset anyway.
			S8_DisableFirewallMsg firewall = new S8_DisableFirewallMsg();
			bool done = false;
			int count = 0;
			// Polls every 100 ms until the sensor answers again, giving up after 150 tries (about
			// 15 s). The unlock below is sent in either case.
			while( !done )
			{				
				done = firewall.Communicate();
				count++;
				// For example, if the sensor answers on the fifth try, done becomes true, one more
				// 100 ms sleep follows, and the loop ends. With no answer it stops after the 150th
				// try.
				if( count >= 150 )
					break;
				System.Threading.Thread.Sleep( 100 );
			}

			S8_UnlockMsg msgUnlock = new S8_UnlockMsg();
			// Three retries on the unlock because it is the last step and its result is not
			// checked.
			msgUnlock.RequestPacket.Retries = 3;
			msgUnlock.Communicate();

			Cursor.Current = Cursors.Default;
		}

        /// <summary>
        /// Blocks the caller until the flash write ends. Returns false when the sensor did not
        /// confirm the save.
        /// </summary>
        private bool SaveToFlash()
        {
            // The flash write runs on its own thread so that the modal progress dialog can be
            // shown while the sensor is busy.
            _saveFlashThread = new Thread(new ThreadStart(this.SaveFlashThread));
            // Cleared before the worker starts, so a true left from an earlier save cannot end the
            // wait below early.
            _saveThreadKilled = false;
            _saveFlashThread.Start();

            // The Progress dialog runs modally on the form's thread while the worker waits for the
            // sensor.
            MessageDlg msgD = new MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Saving changes to flash\nmemory, please wait..."),
                (int)BaseDlgBox.DlgBoxType.Progress, true, ActualBounds, 4000, 180, 80 );
            msgD.Text = QUATEVOLanguage.QUATEVOStrings.STR("Saving...");
            msgD.Icon = IconCE;
            msgD.ShowDialog();

            Cursor.Current = Cursors.WaitCursor;
            // Repaints the area the progress dialog covered before the polling wait.
            this.Refresh();

            // Wait here until the worker thread sets _saveThreadKilled. The worker sets it last,
            // after _saveToFlashFailed, so the failure flag is final by the time this loop ends.
            // The progress dialog above only covers the first 4000 ms; the wait can run longer.
            while(!_saveThreadKilled)
            {
                Thread.Sleep( 50 );
            }

            // Read only after the completion flag is seen, so it holds the worker's final result.
            if(_saveToFlashFailed)
                return false;
            return true;	
        }

        /// <summary>
        /// Runs on _saveFlashThread. It sends the save request and then records the result in the
        /// two shared flags, the failure flag first and the completion flag last.
        /// </summary>
        private void SaveFlashThread()
        {
            // Start from failed so that a Communicate call that throws or returns false both leave
            // the result at failure. Only a confirmed save clears it.
            _saveToFlashFailed = true;
            SE_SaveToFlashMsg saveFlash = new SE_SaveToFlashMsg();
            // Adds 4000 to the normal timeout of the save request, four times the extra time given
            // to the identity read in LoadConfigSettings0.
            saveFlash.AddedTimeout = 4000;
            if( saveFlash.Communicate() )
            {
                _saveToFlashFailed = false;
            }
            _saveThreadKilled = true;
        }
    }
}
