/*
 * Lets the user save one channel's configuration, with its alerts and zones, to a key/value
 * template file, or load such a file, check it and write it to the sensor for a chosen channel.
 * Creating runs on the UI thread. Importing parses the file into _importedChannel, then
 * SaveChannelsToSensor starts a worker thread that sends the channel, each alert and each zone. A
 * 40 ms UI timer mirrors the worker's progress text. When the worker sets _saveDataThreadKilled,
 * the timer closes the popup, copies the channel into the shared array if any write succeeded, and
 * re-enables both buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using System.IO;
namespace QUATEVOJobs
{
    /// <summary>
    /// Summary description for ChannelTemplatesForm.
    /// </summary>
    public class ChannelTemplatesForm : LorvoRa.BaseGroupForm
	{
        /// <summary>
        /// delegate to show or hide the save dialog.
        /// </summary>
        public delegate void ShowStatusDlgDelegate(bool show);

        private Button _closeBtn;
        /// <summary>
        /// Set when the sensor accepts any channel, alert or zone write, and cleared when the user
        /// cancels a failed save; the timer tick uses it to decide whether to copy the imported
        /// channel into _channelCfg.
        /// </summary>
        bool _changesMade;
        ComboBox _createCombo;
        ComboBox _importCombo;
        LorvoRa.BrowseCtrl _createBrowser;
        LorvoRa.BrowseCtrl _importBrowser;
        Button _createBtn;
        Button _importBtn;
        /// <summary>
        /// The caller's channel array, kept by reference; the import path replaces one element of
        /// this same array, so whoever holds the array sees the new channel without a copy back.
        /// </summary>
        Channel[] _channelCfg;
        /// <summary>
        /// Channel built from the last accepted template; the worker thread reads it for every
        /// message it sends.
        /// </summary>
        Channel _importedChannel;
        /// <summary>
        /// Status popup built anew by InitSaveStatusDialog for each import and set back to null
        /// when the timer tick closes it.
        /// </summary>
        LorvoRa.BaseDlgBox _statusDlg;
        Label _statusLabel;
        Label _textLabel;
        System.Windows.Forms.Timer _statusTimer;
        /// <summary>
        /// Progress text written by the worker thread before each message and copied to
        /// _statusLabel by the UI timer.
        /// </summary>
        string _saveStatus;
        Thread _saveDataThread;
        /// <summary>
        /// Completion signal from the worker to the UI timer; it is set on a normal finish and on
        /// Cancel, and reset before each worker starts.
        /// </summary>
        bool _saveDataThreadKilled;
        /// <summary>
        /// Timer ticks since the popup was set up; ticks times the 40 ms interval estimates how
        /// long the popup has been visible.
        /// </summary>
        int _tickCount;
        /// <summary>
        /// Set to this form in the constructor; the worker thread marshals the show/hide calls for
        /// the status popup through its Invoke.
        /// </summary>
        LorvoRa.BaseForm _parentForm;
        /// <summary>
        /// delegate to show or hide the save dialog.
        /// </summary>
        public ShowStatusDlgDelegate _showStatusDlgDelegate;
        /// <summary>
        /// Target channel index captured on the UI thread when saving starts, so the worker and the
        /// final copy into _channelCfg use the same slot even if the combo selection changes
        /// meanwhile.
        /// </summary>
        int _importCboSelectedIndex;

        /// <summary>
        /// form constructor
        /// </summary>
        /// <param name="parent">pointer to parent form</param>
        /// <param name="pos">initial window position</param>
        /// <param name="startIcon">show icon in task bar</param>
        /// <param name="taskbar">show window in task bar</param>
        /// <param name="sip">show software input panel</param>
        /// <param name="channels">reference to channel configuration from main form</param>
        public ChannelTemplatesForm(ref Form parent, 
                                    Point pos,
                                    bool startIcon,
                                    bool taskbar,
								    bool sip,
                                    ref Channel[] channels)
            : base(ref parent, pos, startIcon, taskbar, sip)
        {
            Assembly a= Assembly.GetExecutingAssembly();
            Stream icon = a.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.channels.ico");
            Icon ico = new Icon(icon, 32, 32);
            this.Icon = ico;
            // A second stream of the same embedded resource is opened for the 16x16 icon rather
            // than reusing the stream given to the 32x32 icon.
            icon = a.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.channels.ico");
            this.IconCE = new Icon(icon, 16, 16);

            Text = QUATEVOLanguage.QUATEVOStrings.STR("Import/Create a Template");
            ShowTitleBar = true;
            // Two frames stacked vertically: the upper one encloses the create controls (y 35 to
            // 129) and the lower one the import controls (y 170 to 263).
            GroupBoxes = new Rectangle[2] { new Rectangle(11, 9, 212, 124), new Rectangle(11, 143, 212, 124) };

            Font font = LorvoRa.BaseGlobals.MultiAdjust(new System.Drawing.Font("Tahoma", 8, FontStyle.Bold), true, true);
            _channelCfg = channels;
            _createCombo = new ComboBox();
            _createCombo.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(71, 35, 92, 20), true, true, true);
            _createCombo.Font = font;
            _createCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            _importCombo = new ComboBox();
            _importCombo.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(71, 170, 92, 20), true, true, true);
            _importCombo.Font = font;
            _importCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            // Needs _channelCfg assigned above, because it fills both combos from that array; both
            // start on the first channel.
            LoadComboItems(0, 0);

            _createBrowser = new LorvoRa.BrowseCtrl(false);
            _createBrowser.ReadOnly = true;
            // The create browser picks a file to write, and the import browser a file that must
            // already exist; both use the same template-file filter.
            _createBrowser.SaveFile = true;
            _createBrowser.Filter = QUATEVOLanguage.QUATEVOStrings.STR("SS200 Template Files (*.ss200)|*.ss200");
            _createBrowser.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new System.Drawing.Rectangle(21, 80, 198, 19), true, true, true);
            _createBrowser.Title = QUATEVOLanguage.QUATEVOStrings.STR("Create Template File");
            _createBrowser.Parent = this;
            _createBrowser.Font = font;

            _importBrowser = new LorvoRa.BrowseCtrl(false);
            _importBrowser.ReadOnly = true;
            _importBrowser.SaveFile = false;
            _importBrowser.FileMustExist = true;
            _importBrowser.Filter = QUATEVOLanguage.QUATEVOStrings.STR("SS200 Template Files (*.ss200)|*.ss200");
            _importBrowser.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new System.Drawing.Rectangle(21, 216, 198, 19), true, true, true);
            _importBrowser.Title = QUATEVOLanguage.QUATEVOStrings.STR("Select Template File");
            _importBrowser.Parent = this;
            _importBrowser.Font = font;

            // Restores the last path used for each operation; each button click stores its path
            // back under the same key before acting, so the path is kept even if the operation
            // then fails.
            LorvoRa.BaseRegistry reg = new LorvoRa.BaseRegistry(LorvoRa.BaseGlobals.FullFramework);
            _createBrowser.FilePath = reg.GetString(LorvoRa.BaseRegistry.HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\Tools", "CreateTemplatePath");
            _importBrowser.FilePath = reg.GetString(LorvoRa.BaseRegistry.HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\Tools", "ImportTemplatePath");
            // Called after FilePath is set so that it acts on the restored paths.
            _createBrowser.ScrollToEnd();
            _importBrowser.ScrollToEnd();

            _createBtn = new Button();
            _createBtn.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(48, 110, 142, 19), true, true, true);
            _createBtn.BackColor = Color.LightGray;
            _createBtn.Font = font;
            _createBtn.Text = QUATEVOLanguage.QUATEVOStrings.STR("Create Template");
            _createBtn.Click += new EventHandler(CreateBtnClick);

            _importBtn = new Button();
            _importBtn.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(48, 244, 142, 19), true, true, true);
            _importBtn.BackColor = Color.LightGray;
            _importBtn.Font = font;
            _importBtn.Text = QUATEVOLanguage.QUATEVOStrings.STR("Import Template");
            _importBtn.Click += new EventHandler(ImportBtnClick);

            // create the close button
            _closeBtn = new Button();
            _closeBtn.Text = QUATEVOLanguage.QUATEVOStrings.STR("Close");
            _closeBtn.Font = font;
            _closeBtn.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(3, 276, 54, 17), true, true, true);
            _closeBtn.BackColor = Color.LightGray;
            _closeBtn.Click += new EventHandler(CloseBtnClick);

            Controls.Add(_createCombo);
            Controls.Add(_createBrowser);
            Controls.Add(_createBtn);
            Controls.Add(_importCombo);
            Controls.Add(_importBrowser);
            Controls.Add(_importBtn);
            Controls.Add(_closeBtn);

            // The worker thread calls the show/hide delegate through _parentForm, so both must be
            // set before the first import starts.
            _parentForm = this;
            _showStatusDlgDelegate = new ChannelTemplatesForm.ShowStatusDlgDelegate(this.ShowStatusDlgEventHandler);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormClosing);
        }

        /// <summary>
        /// dispose - may need to dispose some stuff
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }


        /// <summary>
        /// True once any write of an import has been accepted by the sensor; a Cancel in the save
        /// worker sets it back to false.
        /// </summary>
        public bool ChangesMade
        {
            get
            {
                return _changesMade;
            }
        }


        /// <summary>
        /// Rebuilds both combos with identical entries, one per element of _channelCfg, and then
        /// restores the given selections, which must be valid indices for the rebuilt lists.
        /// </summary>
        void LoadComboItems(int createSelect, int importSelect)
        {
            _createCombo.Items.Clear();
            _importCombo.Items.Clear();
            for(int i=0;i<_channelCfg.Length;i++)
            {
                // Trimming means a name made only of spaces also gets the generated label; for
                // example, an unnamed third channel shows the localized word followed directly by
                // 3, with no space.
                string s = _channelCfg[i].Name.Trim();
                if(s == "")
                    s = QUATEVOLanguage.QUATEVOStrings.STR("CHANNEL")+ (i + 1).ToString();
                _createCombo.Items.Add(s);
                _importCombo.Items.Add(s);
            }
            _createCombo.SelectedIndex = createSelect;
            _importCombo.SelectedIndex = importSelect;
        }


        /// <summary>
        /// OnPaint
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // really a double buffer - don't draw directly to the form, pass bitmap and paint from base
            Graphics g = Graphics.FromImage(_bitmap);
            PaintEventArgs ee = new PaintEventArgs(g, e.ClipRectangle);          
            // The bitmap is cleared, then the base background and paint are drawn into it, so each
            // frame starts fresh before the captions go on top.
            g.Clear(BackColor);
            base.OnPaintBackground(ee); 
            base.OnPaint(ee);  			   

            // The captions are drawn, not placed as labels; their y positions 16, 63, 152 and 200
            // sit just above the combo and browser of each group (y 35, 80, 170 and 216).
            Font font = new System.Drawing.Font("Tahoma", 8, FontStyle.Bold);
            Color color = Color.White;
            LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Channel used to create template:"), font, color, 20, 16, true);
            LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("File that will contain template:"), font, color, 20, 63, true);
            LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Channel to import template into:"), font, color, 20, 152, true);
            LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Template file to be imported:"), font, color, 20, 200, true);

            // The screen receives only the finished frame, in a single copy of the bitmap.
            e.Graphics.DrawImage(_bitmap, 0, 0);
            g.Dispose();
        }

        /// <summary>
        /// OnPaintBackground
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Creates the shared back buffer lazily at the form's current size; the background
            // goes into it, and OnPaint later copies it out.
            if (_bitmap == null)
            {
                _bitmap = new Bitmap(Width, Height);
            }
            Graphics g = Graphics.FromImage(_bitmap);
            PaintEventArgs ee = new PaintEventArgs(g,e.ClipRectangle);
            base.OnPaintBackground(ee);
            g.Dispose();
        }

        void CloseBtnClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Writes the channel chosen in the create combo to the template file. The path goes to the
        /// registry first, and both buttons stay disabled until an exit re-enables them: a declined
        /// overwrite, an open failure, a finished save or an exception.
        /// </summary>
        void CreateBtnClick(object sender, EventArgs e)
        {
            LorvoRa.BaseRegistry reg = new LorvoRa.BaseRegistry(LorvoRa.BaseGlobals.FullFramework);
            reg.SetString(LorvoRa.BaseRegistry.HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\Tools", "CreateTemplatePath",_createBrowser.FilePath);
            _createBtn.Enabled = false;
            _importBtn.Enabled = false;
            //check for existence
            try
            {
                // An existing file needs confirmation; declining returns before the file is
                // opened, so the old file is left as it was.
                if(System.IO.File.Exists(_createBrowser.FilePath))
                {
                    LorvoRa.MessageDlg dlg = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("The selected file already exists. Overwrite?"), 3, true, ActualBounds, 0, 200, 100);
                    dlg.Icon = IconCE;
                    dlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Overwrite?");
                    dlg.ShowDialog();
                    if(!dlg.Result)
                    {
                        _createBtn.Enabled = true;
                        _importBtn.Enabled = true;
                        return;
                    }
                }
                int index = _createCombo.SelectedIndex;
				QUATEVOProtocol.LoadSaveLog ns;
				try
				{
					// Opening for write can throw; that case gets its own message and early return
					// instead of reaching the general catch below.
					ns = new QUATEVOProtocol.LoadSaveLog(_createBrowser.FilePath,"write");
				}
				catch
				{
                    LorvoRa.MessageDlg amssgd = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("The selected file already exists. Overwrite?"
                        + "Cannot open file due to access violation!"),4,true,ActualBounds);
                    amssgd.Text = QUATEVOLanguage.QUATEVOStrings.STR("The selected file already exists. Overwrite?"
                        + "Access violation...");
                    amssgd.Icon = IconCE;
					amssgd.ShowDialog();

					_createBtn.Enabled=true;
					_importBtn.Enabled=true;	
					return;
				}
				// The version keys come first; import rejects the file unless FileVersion equals
				// one of the driver's compatible versions.
				ns.SetStringData("FileVersion",QUATEVOProtocol.QUATEVODriver._protocolVersion);
				ns.SetStringData("FirmwareVersion",QUATEVOProtocol.QUATEVODriver._firmwareVersion);
                ns.SetStringData("Channel.Enabled", _channelCfg[index].Enabled);
                ns.SetStringData("Channel.Name", _channelCfg[index].Name);
                ns.SetStringData("Channel.Type", ((int)_channelCfg[index].Type).ToString());
                ns.SetStringData("Channel.Extend", _channelCfg[index].Extend.ToString());
                ns.SetStringData("Channel.Delay", _channelCfg[index].Delay.ToString());
                ns.SetStringData("Channel.MaxLatched", _channelCfg[index].MaxLatched.ToString());
                ns.SetStringData("Channel.MaxLatchedEnabled", _channelCfg[index].MDEnabled);
                // Channel.Combo is written for every channel, but import reads it back only for a
                // priority channel going into the first slot.
                ns.SetStringData("Channel.Combo", _channelCfg[index].ComboChannel);

                Alert[] alerts = _channelCfg[index].Alerts;
                // Keys are flat strings built from the indices; for example, alert 1 zone 2
                // enabled becomes Channel.Alert1.Zone2.Enabled. Import rebuilds the same names for
                // four alerts of four zones each.
                for(int i=0;i<alerts.Length;i++)
                {
                    ns.SetStringData("Channel.Alert" + i.ToString() + ".Enabled", alerts[i].Enabled);
                    ns.SetStringData("Channel.Alert" + i.ToString() + ".Logic", ((int)alerts[i].Logic).ToString());
                    for(int j=0;j<alerts[i].ZonesInverted.Length;j++)
                    {
                        ns.SetStringData("Channel.Alert" + i.ToString() + ".InvertZone" + j.ToString(), alerts[i].ZonesInverted[j]);
                    }
                    Zone[] zones = alerts[i].Zones;
                    for(int j=0;j<zones.Length;j++)
                    {
                        ns.SetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".Enabled", zones[j].Enabled);
                        // Ranges are stored shifted by the stop-bar distance through
                        // ZoneRangeToStopbar and shifted back on import by ZoneRangeToSensor; for
                        // example, range 20 with a distance of 30 is stored as (20*5 + 30)/5 = 26.
                        ns.SetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".NearRangeFFT", ZoneRangeToStopbar(zones[j].NearRange).ToString());
                        ns.SetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".FarRangeFFT", ZoneRangeToStopbar(zones[j].FarRange).ToString());
                        ns.SetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".SpeedEnabled", zones[j].SpeedEnabled);
                        ns.SetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".MinSpeed", zones[j].MinSpeed.ToString());
                        ns.SetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".MaxSpeed", zones[j].MaxSpeed.ToString());
                        ns.SetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".ETAEnabled", zones[j].ETAEnabled);
                        ns.SetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".MinETA", zones[j].MinETA.ToString());
                        ns.SetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".MaxETA", zones[j].MaxETA.ToString());
                        ns.SetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".DynamicDensityEnabled", zones[j].DynamicDensityEnabled);
                        // Headway and scale factor are held in tenths and written as real numbers,
                        // so 15 is written as 1.5; import multiplies by 10 and rounds back.
                        ns.SetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".DDHeadway", (zones[j].DDHeadway / 10.0f).ToString());
                        ns.SetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".DDScaleFactor", (zones[j].DDScaleFactor / 10.0f).ToString());
                        ns.SetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".DDCapacity", zones[j].DDCapacity.ToString());
                        ns.SetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".MinQualifiedCount", zones[j].MinQualifiedCount.ToString());
                        ns.SetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".MaxQualifiedCount", zones[j].MaxQualifiedCount.ToString());
                        ns.SetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".DiscoveryRange", zones[j].DiscoveryRange.ToString());
                    }
                }
                // Nothing is final until SaveFile; a false result is reported as a failed create
                // rather than thrown.
                if(!ns.SaveFile())
                {
                    LorvoRa.MessageDlg msgd = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Failed to create selected template file."),
                        4, true, ActualBounds, 0, 185, 100);
                    msgd.Icon = IconCE;
                    msgd.Text = QUATEVOLanguage.QUATEVOStrings.STR("Create failed...");
                    msgd.ShowDialog();
                }
                else
                {
                    LorvoRa.MessageDlg msgd = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("New template created."),
                        6, true, ActualBounds, 2500, 166, 65);
                    msgd.Icon = IconCE;
                    msgd.Text = QUATEVOLanguage.QUATEVOStrings.STR("Success...");
                    msgd.ShowDialog();
                }
            }
            catch(Exception se)
            {
                // Any other exception from the whole sequence, including the key writes, is shown
                // with its own message; execution then falls through to re-enable the buttons.
                LorvoRa.MessageDlg msgd = new LorvoRa.MessageDlg(se.Message,
                    4, true, ActualBounds);
                msgd.Icon = IconCE;
                msgd.Text = QUATEVOLanguage.QUATEVOStrings.STR("Exception...");
                msgd.ShowDialog();
            }
            _createBtn.Enabled = true;
            _importBtn.Enabled = true;
        }

        void FormClosed(object sender, EventArgs e)
        {
        }

        void FormClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Reads the template into a fresh Channel, checks version, channel and zone limits,
        /// repairs or disables what it can, and hands an accepted channel to SaveChannelsToSensor.
        /// A rejection either throws into the final catch, which shows the message and re-enables
        /// the buttons, or shows its own dialog and returns. After a successful hand-off the
        /// buttons stay disabled until the status timer sees the worker finish.
        /// </summary>
        void ImportBtnClick(object sender, EventArgs e)
        {
            LorvoRa.BaseRegistry reg = new LorvoRa.BaseRegistry(LorvoRa.BaseGlobals.FullFramework);
            reg.SetString(LorvoRa.BaseRegistry.HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\Tools", "ImportTemplatePath",_importBrowser.FilePath);
            _createBtn.Enabled = false;
            _importBtn.Enabled = false;

            try
            {
                // good collects read failures for the channel keys and is tested once, after the
                // channel limits; goodAlert is passed to every alert and zone read.
                bool good = true;
                bool goodAlert = true;
                // outOfRange records that at least one enabled zone was disabled because a
                // converted range fell outside 0 to 180; from then on, empty alerts and channels
                // are disabled instead of rejected. zonesW counts those zones and zonesC counts
                // every enabled zone read.
                bool outOfRange = false;
                int zonesW = 0;
                int zonesC = 0;
                QUATEVOProtocol.LoadSaveLog ss;
                try
                {
                    ss = new QUATEVOProtocol.LoadSaveLog(_importBrowser.FilePath,"read");
                }
                catch
                {
					
                    LorvoRa.MessageDlg amssgd = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Cannot open file due to access violation!"),4,true,ActualBounds);
                    amssgd.Text = QUATEVOLanguage.QUATEVOStrings.STR("Access violation...");
                    amssgd.Icon = IconCE;
					amssgd.ShowDialog();
					_createBtn.Enabled=true;
					_importBtn.Enabled=true;	
					return;
				}
                Channel channel = new Channel();
                string fileVersion = ss.GetStringData("FileVersion",ref good);
                bool gotIt = false;
                // The file version must equal one listed entry exactly; an unlisted version ends
                // the import through the exception below.
                for(int i=0;i<QUATEVOProtocol.QUATEVODriver._compatibleVersions.Length;i++)
                {
                    if(fileVersion == QUATEVOProtocol.QUATEVODriver._compatibleVersions[i])
                    {
                        gotIt = true;
                        break;
                    }
                }
                if(!gotIt)
                {
                    throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("Invalid File Version"));
                }

                //***************Read channel info
                channel.Enabled = ss.GetBoolData("Channel.Enabled",ref good);
                channel.Name = ss.GetStringData("Channel.Name",ref good);
                channel.Type = (ChannelType)ss.GetStringData("Channel.Type",0,ref good);
                float extend,delay;
                int latched;
                // Extend, delay and max latched are also kept in locals for the range checks,
                // which run only after the priority-channel checks.
                channel.Extend = extend = ss.GetStringData("Channel.Extend",0.0f,ref good);
                channel.Delay = delay = ss.GetStringData("Channel.Delay",0.0f,ref good);
                channel.MaxLatched = latched = ss.GetStringData("Channel.MaxLatched",1,ref good);
                channel.MDEnabled = ss.GetBoolData("Channel.MaxLatchedEnabled",ref good);

                // The combo flag uses its own flag variable, so a missing Channel.Combo key never
                // affects good; it is read only for a priority channel imported into the first
                // slot.
                if(channel.Type == ChannelType.priority && _importCombo.SelectedIndex == 0)
                {
                    bool cfgit = true;
                    channel.ComboChannel = ss.GetBoolData("Channel.Combo",ref cfgit);
                }

                // A priority channel is accepted only in slots 0 to 2 (channels 1 to 3) and only
                // when the driver reports the Extended edition; these cases show a dialog and
                // return instead of throwing.
                if(channel.Type == ChannelType.priority && _importCombo.SelectedIndex > 2)
                {
                    LorvoRa.MessageDlg ppsgd = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("A priority channel can only be loaded in channels 1, 2 or 3."),4,true,ActualBounds,0,160,130);
                    ppsgd.Icon = IconCE;
                    ppsgd.Text = QUATEVOLanguage.QUATEVOStrings.STR("Cannot Load");
                    ppsgd.ShowDialog();
                    Refresh();
                    _createBtn.Enabled = true;
                    _importBtn.Enabled = true;
                    return;
                }
                if(channel.Type == ChannelType.priority && QUATEVOProtocol.QUATEVODriver._sensorEdition != "Extended")
                {
                    LorvoRa.MessageDlg ppsgd = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("A priority channel can only be imported to a SmartSensor Advance Extended Range device."),4,true,ActualBounds,0,160,130);
                    ppsgd.Icon = IconCE;
                    ppsgd.Text = QUATEVOLanguage.QUATEVOStrings.STR("Cannot Load");
                    ppsgd.ShowDialog();
                    Refresh();
                    _createBtn.Enabled = true;
                    _importBtn.Enabled = true;
                    return;
                }

                // Limits are extend and delay 0 to 25 inclusive and max latched 1 to 120; any
                // failure aborts the whole import before alerts are read.
                if(extend > 25.0f || extend < 0.0f)
                {
                    throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("Invalid channel extend value. must be from 0 to 25."));
                }
                if(delay > 25.0f || delay < 0.0f)
                {
                    throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("Invalid channel delay value. must be from 0 to 25."));
                }
                if(latched > 120 || latched < 1)
                {
                    throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("Invalid channel Max Latched. must be from 1 to 120."));
                }

                // Tested after the limits, so a range error is reported ahead of a failed
                // channel-key read.
                if(!good)
                    throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("Not a valid channel config"));

                //***************Read alert info
                Alert[] alerts = new Alert[4];
                // Exactly four alerts of four zones each are read, whatever the target channel
                // holds; the key names match those written by CreateBtnClick.
                for(int i=0;i<4;i++)
                {
                    alerts[i] = new Alert();
                    alerts[i].Enabled = ss.GetBoolData("Channel.Alert" + i.ToString() + ".Enabled",ref goodAlert);
                    alerts[i].Logic = (OutputLogic)ss.GetStringData("Channel.Alert" + i.ToString() + ".Logic",0,ref goodAlert);
                    for(int j=0;j<alerts[i].ZonesInverted.Length;j++)
                    {
                        alerts[i].ZonesInverted[j] = ss.GetBoolData("Channel.Alert" + i.ToString() + ".InvertZone" + j.ToString(),ref goodAlert);
                    }
                    //***************Read zone info
                    Zone[] zones = new Zone[4];
                    for(int j=0;j<zones.Length;j++)
                    {
                        zones[j] = new Zone();
                        zones[j].Enabled = ss.GetBoolData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".Enabled",ref goodAlert);
                        // Stored ranges are converted back to sensor-relative units. With a
                        // stop-bar distance of 30, stored 20 gives (100-30)/5 = 14, while stored
                        // 10 falls short of the threshold and becomes -1, which the test below
                        // treats as out of range.
                        int nr = ZoneRangeToSensor(ss.GetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".NearRangeFFT",10,ref goodAlert));
                        int fr = ZoneRangeToSensor(ss.GetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".FarRangeFFT",10,ref goodAlert));
                        zones[j].NearRange = nr;
                        zones[j].FarRange = fr;
                        // Forces near below far: near 5 and far 3 make far 6, and near 12 and far
                        // 12 make near 11. The out-of-range test below uses the unadjusted nr and
                        // fr.
                        if(zones[j].NearRange >= zones[j].FarRange)
                        {
                            if(zones[j].NearRange < 10)
                                zones[j].FarRange = zones[j].NearRange + 1;
                            else
                                zones[j].NearRange--;
                        }
                        // Only enabled zones are counted and tested; an out-of-range zone is
                        // disabled rather than rejected, so the user can still load the rest after
                        // confirming.
                        if(zones[j].Enabled)
                        {
                            zonesC++;
                            if(nr < 0 || nr > 180 || fr < 0 || fr > 180)
                            {
                                zones[j].Enabled = false;
                                outOfRange = true;
                                zonesW++;
                            }
                        }
                        zones[j].SpeedEnabled = ss.GetBoolData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".SpeedEnabled",ref goodAlert);
                        int minSpd,maxSpd;
                        zones[j].MinSpeed = minSpd = ss.GetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".MinSpeed",1,ref goodAlert);
                        zones[j].MaxSpeed = maxSpd = ss.GetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".MaxSpeed",1,ref goodAlert);
                        zones[j].ETAEnabled = ss.GetBoolData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".ETAEnabled",ref goodAlert);
                        float minEta,maxEta;
                        // ETA values are rounded to one decimal by formatting and re-parsing, both
                        // in the current culture; for example, 2.46 becomes 2.5.
                        zones[j].MinETA = minEta = float.Parse(string.Format("{0:0.0}",ss.GetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".MinETA",0.0f,ref goodAlert)));
                        zones[j].MaxETA = maxEta = float.Parse(string.Format("{0:0.0}",ss.GetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".MaxETA",0.0f,ref goodAlert)));
                        zones[j].DynamicDensityEnabled = ss.GetBoolData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".DynamicDensityEnabled",ref goodAlert);
                        int hw,sf,cap;
                        // Headway and scale factor go back to tenths with rounding: 1.5 gives 15 +
                        // 0.5, truncated to 15, and 1.46 gives 14.6 + 0.5, truncated to 15.
                        zones[j].DDHeadway = hw = (int)((ss.GetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".DDHeadway",0.0f,ref goodAlert) * 10.0f) + 0.5);
                        zones[j].DDScaleFactor = sf = (int)((ss.GetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".DDScaleFactor",0.0f,ref goodAlert) * 10.0f) + 0.5);
                        zones[j].DDCapacity = cap = ss.GetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".DDCapacity",0,ref goodAlert);
                        int minQ, maxQ,discoveryRange;
                        zones[j].MinQualifiedCount = minQ = ss.GetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".MinQualifiedCount",0,ref goodAlert);
                        zones[j].MaxQualifiedCount = maxQ = ss.GetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".MaxQualifiedCount",0,ref goodAlert);
                        // The first zone of the first alert passes 750 as the reader's default for
                        // the discovery range and every other zone passes 0; SaveUpdatedZone sends
                        // this value only for that first zone.
                        if (i == 0 && j == 0)
                        {
                            zones[j].DiscoveryRange = discoveryRange = ss.GetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".DiscoveryRange", 750, ref goodAlert);
                        }
                        else
                        {
                            zones[j].DiscoveryRange = discoveryRange = ss.GetStringData("Channel.Alert" + i.ToString() + ".Zone" + j.ToString() + ".DiscoveryRange", 0, ref goodAlert);
                        }

                        // These checks ignore Enabled, so a bad value in a disabled zone also
                        // aborts the import. Headway and scale factor are compared in tenths:
                        // headway 1 to 100 means 0.1 to 10, and scale factor 0 to 100 means 0 to
                        // 10.
                        if(minSpd < 1 || minSpd > 100)
                            throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("The min Speed must be >= 1 and <= 100"));
                        if(maxSpd < 1 || maxSpd > 100)
                            throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("The max Speed must be >= 1 and <= 100"));
                        if(minSpd > maxSpd)
                            throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("The speed min must be <= max"));
                        if (minEta < 0.1f || minEta > 25.5f)
                            throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("The min ETA must be >= .1 and <= 25.5"));
                        if (maxEta < 0.1f || maxEta > 25.5f)
                            throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("The max ETA must be >= .1 and <= 25.5"));
                        if(minEta > maxEta)
                            throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("The ETA min must be <= ETA max"));
                        if(hw < 1 || hw > 100)
                            throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("Dynamic Density Headway must be >= .1 and <= 10"));
                        if(cap < 1 || cap > 100)
                            throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("Dynamic Density Capacity must be >= 1 and <= 100"));
                        if(sf < 0 || sf > 100)
                            throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("Dynamic Density Scale Factor must be >= 0 and <= 10"));
                        // The qualified counts must satisfy min <= max and both lie in 1 to 25;
                        // the order test runs first, so min 30 with max 20 reports the order
                        // message.
                        if(minQ > maxQ)
                            throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("The qualified count min should be <= max"));
                        if(minQ < 1 || minQ > 25)
                            throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("The qualified count min should be >= 1 and <= 25"));
                        if(maxQ < 1 || maxQ > 25)
                            throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("The qualified count max should be >= 1 and <= 25"));
                        if(discoveryRange < 0 || discoveryRange > 900)
                            throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("The discovery range should be >= 0 and <= 900"));
                    }
                    alerts[i].Zones = zones;
                    // An enabled alert whose four zones all ended up disabled is turned off if any
                    // out-of-range zone has been seen so far in the file; otherwise the import
                    // fails.
                    if(alerts[i].Enabled && !zones[0].Enabled && !zones[1].Enabled && !zones[2].Enabled && !zones[3].Enabled)
                    {
                        if(outOfRange)
                            alerts[i].Enabled = false;
                        else
                            throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("An enabled alert must have at least one enabled zone."));
                    }
                }

                channel.Alerts = alerts;
                // The same rule, one level up, applies only to normal channels: with all four
                // alerts disabled, the channel is either disabled or the import fails.
                if(channel.Enabled && channel.Type == ChannelType.normal && 
                    !alerts[0].Enabled && !alerts[1].Enabled && !alerts[2].Enabled && !alerts[3].Enabled)
                {
                    if(outOfRange)
                        channel.Enabled = false;
                    else
                        throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("An enabled channel, must have at least one enabled zone."));
                }

                // A latched channel needs alerts 0 and 1 enabled and alerts 2 and 3 disabled; when
                // out-of-range zones were found, the channel is disabled instead and alerts 0 and
                // 1 are forced on, leaving 2 and 3 as read.
                if(channel.Enabled && channel.Type == ChannelType.latched)
                {
                    if(!alerts[0].Enabled || !alerts[1].Enabled || alerts[2].Enabled || alerts[3].Enabled)
                    {
                        if(outOfRange)
                        {
                            channel.Enabled = false;
                            alerts[0].Enabled = true;
                            alerts[1].Enabled = true;
                            channel.Alerts = alerts;
                        }
                        else
                            throw new Exception(QUATEVOLanguage.QUATEVOStrings.STR("A latched channel always has only an On Alert and an Off Alert."));
                    }
                }
                // The prompt reads, for example, 2 of 7, meaning two of the seven enabled zones
                // read were disabled for range; declining returns with nothing sent to the sensor.
                if(outOfRange)
                {
                    LorvoRa.MessageDlg bdlg = new LorvoRa.MessageDlg(zonesW.ToString() + " "
                        + QUATEVOLanguage.QUATEVOStrings.STR("of")
                        + " "
                        + zonesC.ToString() + " "
                        + QUATEVOLanguage.QUATEVOStrings.STR("zones in this template are out of the sensor's range.\nLoad anyway?"),
                        3, true, ActualBounds, 0, 160, 130);
                    bdlg.Icon = IconCE;
                    bdlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Load?");
                    bdlg.ShowDialog();
                    Refresh();
                    if(!bdlg.Result)
                    {
                        _createBtn.Enabled = true;
                        _importBtn.Enabled = true;
                        return;
                    }
                }
                // Kept in a field because the worker thread reads it; the local array is updated
                // only later, by the timer tick.
                _importedChannel = channel;
                SaveChannelsToSensor();
			}
            catch(Exception ex)
            {
                LorvoRa.MessageDlg dlg = new LorvoRa.MessageDlg(ex.Message,4,true,ActualBounds);
                dlg.Icon = IconCE;
                dlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Exception...");
                dlg.ShowDialog();
                _createBtn.Enabled = true;
                _importBtn.Enabled = true;
            }
		}

        /// <summary>
        /// Builds a fresh status popup for each import, with a fixed caption and a progress label,
        /// and starts the 40 ms timer that drives it; _tickCount restarts at zero so the
        /// minimum-display check measures only this save.
        /// </summary>
        void InitSaveStatusDialog()
        {
            _statusDlg = new LorvoRa.BaseDlgBox();
            _statusDlg.Location = LorvoRa.BaseGlobals.MultiAdjust(new Point(17, 100),true, true, true);
            _statusDlg.Width = LorvoRa.BaseGlobals.MultiAdjust(200, true, true);
            _statusDlg.Height = LorvoRa.BaseGlobals.MultiAdjust(95, true, true);
            _statusDlg.UseCloseBtn = false;
            Font font = LorvoRa.BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), true, true);
            _textLabel = new Label();
            _textLabel.Text = QUATEVOLanguage.QUATEVOStrings.STR("Saving channel configuration...");
            _textLabel.Font = font;
            _textLabel.TextAlign = ContentAlignment.TopCenter;
            _textLabel.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(10, 20, 180, 20),true, true, false);
            _statusDlg.Controls.Add(_textLabel);
            _statusLabel = new Label();
            _statusLabel.Text = QUATEVOLanguage.QUATEVOStrings.STR("Saving...");
            _statusLabel.Font = font;
            _statusLabel.TextAlign = ContentAlignment.TopCenter;
            _statusLabel.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(10, 50, 180, 20),true, true, false);
            _statusDlg.Controls.Add(_statusLabel);
            _statusTimer = new System.Windows.Forms.Timer();
            _statusTimer.Interval = 40;
            _statusTimer.Tick += new EventHandler(this.StatusTimerTick);
            _tickCount = 0;
            _statusTimer.Enabled = true;

        }


        /// <summary>
        /// Shows the popup, captures the target index on the UI thread, resets the completion flag
        /// and starts the worker. It returns true at once; completion is observed only through
        /// StatusTimerTick.
        /// </summary>
        bool SaveChannelsToSensor()
        {
            InitSaveStatusDialog();
            CreatePopup(_statusDlg, 
				QUATEVOLanguage.QUATEVOStrings.STR("Saving Configuration"),
				false);
            _importCboSelectedIndex = _importCombo.SelectedIndex;
            _saveDataThread = new Thread(new ThreadStart(this.SaveDataThread));
            // Must be reset before this handler returns; otherwise the already enabled timer would
            // treat a flag left from an earlier import as completion on its first tick.
            _saveDataThreadKilled = false;
            _saveDataThread.Start();
            return true;
        }

        /// <summary>
        /// Runs on a worker thread and sends the imported channel in order: channel settings, then
        /// each alert's settings followed by that alert's zones. Each send repeats until it
        /// succeeds. After a failed attempt the status popup is hidden through Invoke and a dialog
        /// offers Cancel, which stops the whole save, Ignore, which skips that item, or any other
        /// result, which retries.
        /// </summary>
        void SaveDataThread()
        {
            object[] args = new object[1] {true};
            _parentForm.Invoke(_showStatusDlgDelegate,args);

            bool saved = false;
            // allowCnt is set back to 0 as soon as it reaches 1, so the failure dialog appears
            // after every failed attempt.
            int allowCnt = 0;
            int chanIndex = _importCboSelectedIndex;
            while(!saved)
            {
                saved = SaveUpdatedChannel(chanIndex);
                allowCnt++;
                if(!saved)
                {
                    // A 50 ms pause separates one attempt from the next.
                    Thread.Sleep(50);
                    if(allowCnt == 1)
                    {
                        allowCnt = 0;

                        SaveCfgDlg savedlg = new SaveCfgDlg(QUATEVOLanguage.QUATEVOStrings.STR("Failed to save...\r\nChannel")
                            + (chanIndex+1).ToString(),ActualBounds);
                        savedlg.Icon = this.Icon;
                        args[0] = false;
                        _parentForm.Invoke(_showStatusDlgDelegate,args);
                        savedlg.ShowDialog();
                        args[0] = true;
                        _parentForm.Invoke(_showStatusDlgDelegate,args);
                        if(savedlg.Result == System.Windows.Forms.DialogResult.Cancel)
                        {
                            _saveDataThreadKilled = true;
                            _changesMade = false;
                            return;
                        }
                        else if(savedlg.Result == System.Windows.Forms.DialogResult.Ignore)
                            saved = true;
                    }
                }
            }
            // The alert and zone counts come from the local target channel's arrays, while the
            // values sent come from _importedChannel.
            for(int j=0;j<_channelCfg[chanIndex].Alerts.Length;j++)
            {
                saved = false;
                allowCnt = 0;
                while(!saved)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    saved = SaveUpdatedAlert(chanIndex,j);
                    allowCnt++;
                    if(!saved)
                    {
                        Thread.Sleep(50);
                        if(allowCnt == 1)
                        {
                            allowCnt = 0;

                            SaveCfgDlg savedlg = new SaveCfgDlg(QUATEVOLanguage.QUATEVOStrings.STR("Failed to save...\r\nChannel")
                                + (chanIndex+1).ToString()
                                + "-"
                                + QUATEVOLanguage.QUATEVOStrings.STR("Alert")
                                + (j+1).ToString(),ActualBounds);
                            savedlg.Icon = this.Icon;
                            args[0] = false;
                            _parentForm.Invoke(_showStatusDlgDelegate,args);
                            savedlg.ShowDialog();
                            if(savedlg.Result == System.Windows.Forms.DialogResult.Cancel)
                            {
                                _saveDataThreadKilled = true;
                                _changesMade = false;
                                return;
                            }
                            else if(savedlg.Result == System.Windows.Forms.DialogResult.Ignore)
                                saved = true;
                            args[0] = true;
                            _parentForm.Invoke(_showStatusDlgDelegate,args);
                        }
                    }
                }
                for(int k=0;k<_channelCfg[chanIndex].Alerts[j].Zones.Length;k++)
                {
                    saved = false;
                    allowCnt = 0;
                    while(!saved)
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        saved = SaveUpdatedZone(chanIndex,j,k);
                        allowCnt++;
                        if(!saved)
                        {
                            Thread.Sleep(50);
                            if(allowCnt == 1)
                            {
                                allowCnt = 0;

                                Cursor.Current = Cursors.Default;
                                SaveCfgDlg savedlg = new SaveCfgDlg(QUATEVOLanguage.QUATEVOStrings.STR("Failed to save...\r\nChannel")
                                    + (chanIndex+1).ToString()
                                    + "-"
                                    + QUATEVOLanguage.QUATEVOStrings.STR("Alert")
                                    + (j+1).ToString()
                                    + "-"
                                    + QUATEVOLanguage.QUATEVOStrings.STR("Zone")
                                    + (k+1).ToString(),ActualBounds);
                                savedlg.Icon = this.Icon;
                                args[0] = false;
                                _parentForm.Invoke(_showStatusDlgDelegate,args);
                                savedlg.ShowDialog();
                                if(savedlg.Result == System.Windows.Forms.DialogResult.Cancel)
                                {
                                    _saveDataThreadKilled = true;
                                    _changesMade = false;
                                    return;
                                }
                                else if(savedlg.Result == System.Windows.Forms.DialogResult.Ignore)
                                    saved = true;
                                args[0] = true;
                                _parentForm.Invoke(_showStatusDlgDelegate,args);
                            }
                        }
                    }
                }
            }
            // The flag is set last, as the signal for the UI timer to close the popup and, if
            // _changesMade, to apply the import locally.
            Cursor.Current = Cursors.Default;
            _saveDataThreadKilled = true;
        }


        /// <summary>
        /// Sends the imported channel's top-level settings to the given slot. The status text is
        /// set first so the popup names the item being sent. Success sets _changesMade; failure
        /// leaves it unchanged.
        /// </summary>
        bool SaveUpdatedChannel(int channelIndex)
        {
            _saveStatus = QUATEVOLanguage.QUATEVOStrings.STR("Channel") + (channelIndex+1).ToString();
            QUATEVOProtocol.SR0_SetChannelConfigMsg msg = new QUATEVOProtocol.SR0_SetChannelConfigMsg();
            msg.ChannelIndex = channelIndex;
            msg.ChannelEnable = _importedChannel.Enabled;
            msg.ChannelName = _importedChannel.Name;
            msg.ChannelType = (int)_importedChannel.Type;
            msg.Delay = _importedChannel.Delay;
            msg.Extend = _importedChannel.Extend;
            msg.MaxLatched = _importedChannel.MaxLatched;
            msg.MDEnable = _importedChannel.MDEnabled;
            bool ret = msg.Communicate();
            if(ret)
                _changesMade = true;
            return ret;
        }


        bool SaveUpdatedAlert(int channelIndex, int alertIndex)
        {
            _saveStatus = QUATEVOLanguage.QUATEVOStrings.STR("Channel") 
                + (channelIndex+1).ToString() 
                + "-" 
                + QUATEVOLanguage.QUATEVOStrings.STR("Alert")
                + (alertIndex+1).ToString();
            QUATEVOProtocol.SQ0_SetAlertConfigMsg msg = new QUATEVOProtocol.SQ0_SetAlertConfigMsg();
            msg.ChannelIndex = channelIndex;
            msg.AlertIndex = alertIndex;
            Alert alert = _importedChannel.Alerts[alertIndex];
            msg.AlertEnable = alert.Enabled;
            msg.ZoneLogic = (int)alert.Logic;
            // Four invert flags are sent, taken from ZonesInverted indices 0 to 3.
            msg.InvertZone1 = alert.ZonesInverted[0];
            msg.InvertZone2 = alert.ZonesInverted[1];
            msg.InvertZone3 = alert.ZonesInverted[2];
            msg.InvertZone4 = alert.ZonesInverted[3];
            bool ret = msg.Communicate();
            if(ret)
                _changesMade = true;
            return ret;
        }


        /// <summary>
        /// Sends one zone's settings. On success for the first zone of the first alert of channels
        /// 1 to 3, it also updates that channel's discovery range through a read-modify-write: the
        /// current config settings are fetched, and the set message is built from the returned
        /// payload so only that one field changes.
        /// </summary>
        bool SaveUpdatedZone(int channelIndex, int alertIndex, int zoneIndex)
        {
            _saveStatus = QUATEVOLanguage.QUATEVOStrings.STR("Channel") 
                + (channelIndex+1).ToString() 
                + "-" 
                + QUATEVOLanguage.QUATEVOStrings.STR("Alert")
                + (alertIndex+1).ToString() 
                + "-" 
                + QUATEVOLanguage.QUATEVOStrings.STR("Zone")
                + (zoneIndex+1).ToString();
            QUATEVOProtocol.SP0_SetZoneConfigMsg msg = new QUATEVOProtocol.SP0_SetZoneConfigMsg();
            msg.ChannelIndex = channelIndex;
            msg.AlertIndex = alertIndex;
            msg.ZoneIndex = zoneIndex;
            Zone zone = _importedChannel.Alerts[alertIndex].Zones[zoneIndex];
            msg.ZoneEnable = zone.Enabled;
            msg.RangeMin = zone.NearRange;
            msg.RangeMax = zone.FarRange;
            msg.SpeedEnable = zone.SpeedEnabled;
            msg.SpeedMin = zone.MinSpeed;
            msg.SpeedMax = zone.MaxSpeed;
            msg.EtaEnable = zone.ETAEnabled;
            msg.EtaMin = zone.MinETA;
            msg.EtaMax = zone.MaxETA;
            msg.DynamicDensityEnable = zone.DynamicDensityEnabled;
            msg.DDHeadway = zone.DDHeadway;
            msg.DDScaleFactor = zone.DDScaleFactor;
            msg.DDCapacity = zone.DDCapacity;
            msg.QCountMin = zone.MinQualifiedCount;
            msg.QCountMax = zone.MaxQualifiedCount;
            bool ret = msg.Communicate();
            if (ret)
            {
                // do config settings here
                if (channelIndex <= 2 && alertIndex == 0 && zoneIndex == 0)
                {
                    QUATEVOProtocol.S02_GetConfigSettingsMsg s02m = new QUATEVOProtocol.S02_GetConfigSettingsMsg();
                    // A failed fetch or a failed set leaves the zone write counted as a success,
                    // because only the zone message's result is returned.
                    if (s02m.Communicate())
                    {
                        QUATEVOProtocol.S12_SetConfigSettingsMsg cfgm = new QUATEVOProtocol.S12_SetConfigSettingsMsg(s02m.ResponsePacket.Payload);
                        switch (channelIndex)
                        {
                            case 0:
                                cfgm.DiscoveryRangeCh1 = zone.DiscoveryRange;
                                cfgm.Communicate();
                                break;
                            case 1:
                                cfgm.DiscoveryRangeCh2 = zone.DiscoveryRange;
                                cfgm.Communicate();
                                break;
                            case 2:
                                cfgm.DiscoveryRangeCh3 = zone.DiscoveryRange;
                                cfgm.Communicate();
                                break;
                        }
                    }
                }
                _changesMade = true;
            }
            return ret;
        }

        /// <summary>
        /// Runs every 40 ms on the UI thread and mirrors the worker's status text. Once the worker
        /// signals completion, it stops itself, closes the popup, applies the import if anything
        /// was written and re-enables the buttons.
        /// </summary>
        void StatusTimerTick(object sender, EventArgs e)
        {
            string status = _saveStatus;
            _tickCount++;
            _statusLabel.Text = status;
            _statusLabel.Refresh();
            if(_saveDataThreadKilled)
            {
                if(_statusDlg != null && _statusDlg.Visible)
                {
                    // If the popup has been visible less than 1500 ms (for example, 10 ticks is
                    // 400 ms), the UI thread sleeps a full 1500 ms so a quick save still shows its
                    // last status.
                    if(_statusTimer.Interval * _tickCount < 1500)
                    {
                        Thread.Sleep(1500);
                    }
                }
                // The timer is disabled before the message dialog below runs, so this completion
                // branch runs only once per save.
                _statusTimer.Enabled = false;
                if(_statusDlg != null)
                {
                    _statusDlg.Hide();
                    BaseFormPopup.Close();
                    Update();
                    _statusDlg = null;
                }
                if(_changesMade)
                {
                    // The local configuration is replaced only after the sensor accepted at least
                    // one write. It uses the index captured when saving started.
                    _channelCfg[_importCboSelectedIndex] = _importedChannel;
                    // Rebuilding the combos shows the imported channel's name while keeping both
                    // current selections.
                    LoadComboItems(_createCombo.SelectedIndex,_importCombo.SelectedIndex);
                    LorvoRa.MessageDlg msgd = new LorvoRa.MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Successfully imported template file."),4, true, ActualBounds);
                    msgd.Icon = IconCE;
                    msgd.Text = QUATEVOLanguage.QUATEVOStrings.STR("Success...");
                    msgd.ShowDialog();
                }
                _createBtn.Enabled = true;
                _importBtn.Enabled = true;
            }
        }
        /// <summary>
        /// Convert zone distance from "distance to stop bar" to "distance to sensor"
        /// </summary>
        /// <param name="range">the zone range in ~feet</param>
        /// <returns>the adjusted zone range in ~feet</returns>
        public int ZoneRangeToStopbar(int range)
        {
            // Multiplies by 5, adds the stop-bar distance and divides by 5, truncating toward
            // zero: range 20 with distance 32 gives (100 + 32)/5 = 26, and with distance -20 it
            // gives 80/5 = 16.
            int sbDist = QUATEVOProtocol.QUATEVODriver._sensorSetupInfo._distanceToStopBar;
            int convertedRange = (range * 5) + sbDist;
            convertedRange = convertedRange / 5;
            return convertedRange;
        }
        /// <summary>
        /// Convert zone distance from "distance to sensor" to "distance to stop bar"
        /// </summary>
        /// <param name="range">the zone range in ~feet</param>
        /// <returns>the adjusted zone range in ~feet</returns>
        public int ZoneRangeToSensor(int range)
        {
            // Works in units five times finer. A value at least 50 past the stop-bar distance has
            // the distance subtracted; both branches do this, since adding the magnitude of a
            // negative distance subtracts it. A non-negative value short of that becomes -5, so -1
            // after division. With distance 30, 20 gives (100-30)/5 = 14 and 10 gives -1; with
            // distance -20, 4 gives -1.
            int sbDist = QUATEVOProtocol.QUATEVODriver._sensorSetupInfo._distanceToStopBar;
            int convertedRange = (range * 5);
            if (sbDist < 0)
            {
                if ((sbDist + 50) <= convertedRange)
                    convertedRange += Math.Abs(sbDist); // inverse 
                else if (convertedRange >= 0)
                    convertedRange = -5;
            }
            else
            {
                if ((sbDist + 50) <= convertedRange)
                    convertedRange -= sbDist;
                else if (convertedRange >= 0)
                    convertedRange = -5;
            }
            convertedRange = convertedRange / 5;
            return convertedRange;
        }

        /// <summary>
        /// The event that will be called by component requesting the showing or hiding of the save dialog.
        /// </summary>
        void ShowStatusDlgEventHandler(bool show)
        {
            // Called on the UI thread through _parentForm.Invoke from the worker. It relies on
            // _statusDlg existing, which holds because the popup is set to null only after the
            // worker signals completion, and each Invoke has returned by then.
            if(show)
            {
                _statusDlg.Visible = true;
            }
            else
            {
                _statusDlg.Visible = false;
            }
        }
	}
}
