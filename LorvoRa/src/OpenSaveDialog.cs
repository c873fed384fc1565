/*
 * Shows a file or folder chooser inside a form: a combo box holds the current folder path, a list
 * shows that folder's subfolders (image 0) followed by its files that match the filter (image 1),
 * and a text box holds the chosen name. Navigate is the centre of the class. The constructor, the
 * FileName setter, both combo handlers, the up-folder icon and folder clicks in the list all go
 * through it, and it rewrites the combo text, clears the name when the folder changes and refills
 * the list. The two toolbar icons are drawn into an off-screen bitmap and hit-tested by hand on
 * mouse down and up. OK validates the input and appends the filter's extension before closing, and
 * the caller then reads Result and FileName.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using LorvoRa.Language;

namespace LorvoRa 
{
    /// <summary>
    /// Folder and file items share one list and are told apart only by ImageIndex (0 for folder, 1
    /// for file), so any code that adds items must keep that convention.
    /// </summary>
    public class OpenSaveDialog:BaseForm
    {
        [DllImport ("msvcrt.dll", EntryPoint="_spawnl")]
        static extern int SpawnApp(int mode, string cmdname, string app, string arg1, string none);

		[DllImport ("kernel32.dll", SetLastError=true)]
		static extern int GetWindowsDirectory(System.Text.StringBuilder sb, int maxSize);

		[DllImport ("kernel32.dll", SetLastError=true)]
		static extern int GetLogicalDriveStringsA(int nBufferLength, System.Text.StringBuilder lpBuffer);
		 
        public enum Action { open, save};
        /// <summary>
        /// current reloads the folder in the combo, parent moves up one level, and child appends
        /// the folder argument to the current path.
        /// </summary>
        public enum Navigation { current, parent, child};

        /// <summary>
        /// Exposed through Result. CancelBtnClick sets it false and OkBtnClick sets it true on
        /// entry.
        /// </summary>
        private bool _result; // dialog result

        private SSMBaseButton _okBtn;
        private SSMBaseButton _cancelBtn;

        private ListCtrl _fileView; // for viewing files

        private Action _action; // open or save file
        private string _filter; // filter
        private CALDAVIOBaseComboBox _folderCombo; // for folder navigation
        private CALDAVIOBaseTextBox _fileName; //  filename text box

        private CALDAVIOBaseTextBox _newFolder; // new folder text entry
        private BaseDlgBox _newFolderDlg; // new folder dialog box

        private Icon _upFolderIcon; // icon on the up folder button
        /// <summary>
        /// While true, OnPaint draws the icon one pixel right and down as a pressed look, and
        /// OnMouseUp acts on the release.
        /// </summary>
        private bool _upFolderClick; // is up folder button clicked
        /// <summary>
        /// Kept in unadjusted form. MultiAdjust is applied to it at every hit test, while OnPaint
        /// draws the icon at fixed offsets one pixel inside it.
        /// </summary>
        private Rectangle _upFolderRect; // rectangle for up folder button

        private Icon _newFolderIcon; // icon for creating new folder
        private bool _newFolderClick; // is new folder button clicked
        private Rectangle _newFolderRect; // rectangle for new folder button

        private bool _fileMustExist; // does file need to exist
        /// <summary>
        /// When true, Navigate skips its early return for an unchanged folder and relists it. The
        /// FileName setter sets it so an assigned path is always reloaded.
        /// </summary>
        private bool _reset; // reset flag for navigate function

        /// <summary>
        /// Changes how FileName is composed, lets OK accept an empty name without adding an
        /// extension, and decides whether clicks on folder or file items copy into the name box.
        /// </summary>
        private bool _folderSelection; // just select a folder

        private CALDAVIOBaseLabel _lookInLbl;
        private CALDAVIOBaseLabel _fileLbl;

        /// <summary>
        /// Builds the controls in an order that Navigate depends on. _fileName and the combo must
        /// both exist before the combo text is assigned and Navigate runs, because Navigate reads
        /// the combo and writes the name box.
        /// </summary>
        public OpenSaveDialog(ref Form parent, Point pos, bool startIcon, bool taskbar,
            bool sip, string filter):base(ref parent, pos, startIcon, taskbar, sip)
		{
            _action = Action.open;
            _filter = filter;

            // Bold font used for the OK and Cancel buttons. The label and text fonts are built
            // separately below.
            Font tempFont = new Font("Tahoma", 8, FontStyle.Bold);
            if (BaseGlobals.FullFramework)
            {
                tempFont = BaseGlobals.MultiAdjust(tempFont);
            }

            this.Text = BaseStrings.STR("Select File");

            Assembly asm = Assembly.GetExecutingAssembly();

            Stream iconStream = null;
            iconStream = asm.GetManifestResourceStream("LorvoRa.graphics.logFile.ico");
            Icon testIcon = new Icon(iconStream, 16, 16);
            // This icon is also added as image 1 of the list, so it is the picture for every file
            // entry.
            base.Icon = testIcon;

            IconCE = new Icon(
                asm.GetManifestResourceStream("LorvoRa.graphics.ssmceT.ico"), 
                16, 16);
            ShowTitleBar = true;

            iconStream = asm.GetManifestResourceStream
                ("LorvoRa.graphics.upFolder.ico");
            _upFolderIcon = new Icon(iconStream, 16, 16);
            // The up-folder button is an 18 by 18 area drawn by OnPaint, not a control, so clicks
            // on it are detected in OnMouseDown and OnMouseUp.
            _upFolderRect = new Rectangle(181, 4, 18, 18);

            iconStream = asm.GetManifestResourceStream
                ("LorvoRa.graphics.newFolder.ico");
            _newFolderIcon = new Icon(iconStream, 16, 16);
            _newFolderRect = new Rectangle(204, 4, 18, 18);

            this.BackColor = Color.LightGray;

            _fileView = new ListCtrl(false);
            _fileView.Font = new Font("Tahoma", 10, FontStyle.Regular);
            _fileView.ItemClick += 
                new ListCtrl.ListPopupEvent(FileViewItemClick);
            _fileView.BackColor = Color.White;
            _fileView.Location = BaseGlobals.MultiAdjust
                (new Point(4, 50));
            _fileView.ColumnSizing = ListCtrl.colSizing.header;
            _fileView.ShowHorizontalScrollbar = true;

            // The full framework shows one more row. SetRowCount's returned value, less 7, becomes
            // the unadjusted list height.
            int numRows = 12;
            if (BaseGlobals.FullFramework)
            {
                numRows = 13;
            }
            int viewRect = _fileView.SetRowCount(numRows) - 7;

            _fileView.Size = new Size(BaseGlobals.MultiAdjust
                (225), BaseGlobals.MultiAdjust(viewRect));
            _fileView.Columns.Add
                (BaseStrings.STR("Name"), 206, HorizontalAlignment.Left);
            _fileView.Sorting = true;
            _fileView.UserToggleLock = false;
            _fileView.LockColumn = false;
            _fileView.ExpandingColumns = true;

            ImageList fileImages = new ImageList();
            fileImages.ImageSize = new Size(16, 16);
            iconStream = asm.GetManifestResourceStream
                ("LorvoRa.graphics.folder.ico");
            // Index 0 marks a folder. Navigate, FileViewItemClick and NewFolderOKClick all depend
            // on this number.
            fileImages.Images.Add(new Icon(iconStream, 16, 16)); // 0
            fileImages.Images.Add(base.Icon); //1
            _fileView.Image_List = fileImages;
            _fileView.ImageColumn = 0;

            this.Controls.Add(_fileView);

            _okBtn = new SSMBaseButton();
            _okBtn.MaxWidth = BaseGlobals.MultiAdjust(100);
            _okBtn.GrowDirection = SSMBaseButton.Grow.left;
            _okBtn.Text = BaseStrings.STR("OK");
            _okBtn.Font = tempFont;
            _okBtn.Bounds = BaseGlobals.MultiAdjust(
                new Rectangle(50, 275, 64, 17));
            _okBtn.BackColor = SystemColors.Control;
            _okBtn.Click += new System.EventHandler(OkBtnClick);

            _cancelBtn = new SSMBaseButton();
            _cancelBtn.MaxWidth = BaseGlobals.MultiAdjust(100);
            _cancelBtn.GrowDirection = SSMBaseButton.Grow.right;
            _cancelBtn.Text = BaseStrings.STR("Cancel");
            _cancelBtn.Font = tempFont;
            _cancelBtn.Bounds = 
                BaseGlobals.MultiAdjust(new Rectangle(126, 275, 64, 17));
            _cancelBtn.BackColor = SystemColors.Control;
            _cancelBtn.Click += new System.EventHandler(CancelBtnClick);

            this.Controls.Add(_okBtn);
            this.Controls.Add(_cancelBtn);

            Font labelFont = new Font("Tahoma", 8, FontStyle.Regular);
            if (BaseGlobals.FullFramework)
            {
                labelFont = BaseGlobals.MultiAdjust(labelFont);
            }

            Font boldFont = new Font("Tahoma", 8, FontStyle.Regular);

            _lookInLbl = new CALDAVIOBaseLabel(
                new Rectangle(0, 7, 43, 14));
            _lookInLbl.TextFont = boldFont;
            _lookInLbl.TextColor = Color.Black;
            _lookInLbl.Text = BaseStrings.STR("Look in:");
            _lookInLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.ComboBox;
            _lookInLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterRight;
            this.AddLabel(_lookInLbl);

            _fileLbl = new CALDAVIOBaseLabel(new Rectangle(0, 30, 55, 14));
            _fileLbl.TextFont = boldFont;
            _fileLbl.TextColor = Color.Black;
            _fileLbl.Text = BaseStrings.STR("File name:");
            _fileLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.TextBox;
            _fileLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterRight;
            this.AddLabel(_fileLbl);

            _folderCombo = new CALDAVIOBaseComboBox();
            _folderCombo.Font = labelFont;
            _folderCombo.Location = 
                BaseGlobals.MultiAdjust(44, 3, true, true, true);
            _folderCombo.Width = BaseGlobals.MultiAdjust(134);
            _folderCombo.DisplayedTextChanged += 
                new CALDAVIOBaseComboBox.CALDAVIOBaseComboEvent(FolderTextChanged);
            _folderCombo.SelectedIndexChanged +=
                new CALDAVIOBaseComboBox.CALDAVIOBaseComboEvent(FolderSelectedIndexChanged);
            this.Controls.Add(_folderCombo);

            // Fills the drop-down with the special folders and drive roots that exist before any
            // initial folder is chosen.
            FillDriveCombo();

            _fileName = new CALDAVIOBaseTextBox();
            _fileName.Font = labelFont;
            _fileName.Text = "";
            _fileName.Bounds = 
                BaseGlobals.MultiAdjust(new Rectangle(56, 27, 172, 20));
            _fileName.DisplaySIP = true;
            this.Controls.Add(_fileName);

            // Picks the start folder. Off the full framework the fixed text "\My Documents" goes
            // through Navigate's backslash trim and ends up in the combo as "My Documents" if that
            // folder exists.
            if (BaseGlobals.FullFramework)
            {
                _folderCombo.Text = BaseGlobals.CurrentDirectory;
            }
            else
            {
                _folderCombo.Text = @"\My Documents";
            }

            // First listing of the start folder, using the filter passed to the constructor. A
            // later Filter assignment only takes effect on the next relisting.
            this.Navigate(Navigation.current, _folderCombo.Text);
            _fileMustExist = false;
        }

        public Action DialogAction
        {
            get
            {
                return _action;
            }
            set
            {
                _action = value;
            }
        }

        public bool Result
        {
            get
            {
                return _result;
            }
        }

        public string FileName
        {
            get
            {
                // In folder mode the name box holds an optional subfolder of the combo's folder,
                // and an empty box means the combo folder itself.
                if (_folderSelection)
                {
                    if (_fileName.Text.Trim() != "")
                    {
                        // In folder mode, the chosen subfolder name is joined with one separator
                        // whether or not the folder text already ends in one. For example, "C:\"
                        // plus "Data" gives "C:\\Data".
                        return _folderCombo.Text + Path.DirectorySeparatorChar.ToString() + _fileName.Text;
                    }
                    else
                    {
                        return _folderCombo.Text;
                    }
                }

                // In file mode a separator is added only when the folder text lacks one. For
                // example "My Documents" plus "a.txt" gives "My Documents\a.txt", and "C:\" plus
                // "a.txt" gives "C:\a.txt". An empty name returns "" rather than the bare folder.
                if (_fileName.Text != "")
                {
                    if (!_folderCombo.Text.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        return _folderCombo.Text + Path.DirectorySeparatorChar.ToString() + _fileName.Text;
                    }
                    else
                    {
                        return _folderCombo.Text + _fileName.Text;
                    }
                }
                else
                {
                    return "";
                }
            }
            set
            {
                string fileName = value;
                // In folder mode the whole value is taken as the folder and the name box is left
                // as it was.
                if (_folderSelection)
                {
                    _folderCombo.Text = value;
                }
                else if (fileName.IndexOf(Path.DirectorySeparatorChar.ToString()) >= 0)
                {
                    _folderCombo.Text = fileName.Substring(0,
                        fileName.LastIndexOf(Path.DirectorySeparatorChar.ToString()));
                    // A split that leaves just a drive such as "C:" gets a separator appended,
                    // making "C:\", so the combo names the drive root.
                    if (_folderCombo.Text.Length > 0)
                    {
                        int pos = _folderCombo.Text.Length - 1;
                        if (_folderCombo.Text[pos] == ':')
                        {
                            _folderCombo.Text += Path.DirectorySeparatorChar.ToString();
                        }
                    }
                    _fileName.Text = fileName.Substring
                        (fileName.LastIndexOf(Path.DirectorySeparatorChar.ToString()) + 1);
                }
                else
                {
                    // A bare name with no separator keeps the current folder. On the full
                    // framework the combo is first reset to BaseGlobals.CurrentDirectory.
                    if (BaseGlobals.FullFramework)
                    {
                        _folderCombo.Text = BaseGlobals.CurrentDirectory;
                    }
                    _fileName.Text = fileName;
                }
                // Forces Navigate to relist even if the folder is unchanged, so the list reflects
                // the assigned path.
                _reset = true;
                this.Navigate(Navigation.current, _folderCombo.Text);
            }
        }

        public string Filter
        {
            set
            {
                _filter = value;
            }
        }

        /// <summary>
        /// Also makes the name box read-only, so the name can then come only from clicking a file
        /// in the list or from the FileName setter.
        /// </summary>
        public bool FileMustExist
        {
            set
            {
                _fileMustExist = value;
                _fileName.ReadOnly = value;
            }
        }

        public bool FolderSelection
        {
            set
            {
                _folderSelection = value;

                // Resets to the file label first, so switching folder mode off restores it.
                _fileLbl.Text = BaseStrings.STR("File name:");
                if (_folderSelection)
                {
                    _fileLbl.Text = BaseStrings.STR("Folder:");
                }
            }
        }

        /// <summary>
        /// Double-buffered paint. Everything is drawn into _bitmap and then copied to the screen in
        /// one DrawImage. It relies on OnPaintBackground having created _bitmap first.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics comp = Graphics.FromImage(_bitmap);
            PaintEventArgs comp_e = new PaintEventArgs(comp, e.ClipRectangle);

            comp.Clear(this.BackColor);

            base.OnPaintBackground(comp_e);

            // The icons and labels are drawn after the base paint so they sit on top of whatever
            // the base form draws.
            base.OnPaint(comp_e);

            if (_upFolderClick)
            {
                BaseGlobals.DrawIcon(comp, _upFolderIcon, 183, 6);
            }
            else
            {
                BaseGlobals.DrawIcon(comp, _upFolderIcon, 182, 5);
            }

            if (_newFolderClick)
            {
                BaseGlobals.DrawIcon(comp, _newFolderIcon, 206, 6);
            }
            else
            {
                BaseGlobals.DrawIcon(comp, _newFolderIcon, 205, 5);
            }

            // The labels are drawn here rather than as child controls, so they appear only through
            // this paint.
            _lookInLbl.OnDraw(comp, true);
            _fileLbl.OnDraw(comp, true);

            e.Graphics.DrawImage(_bitmap, 0, 0);
            comp.Dispose();
        }

        /// <summary>
        /// Creates the off-screen bitmap on first use at the form's size at that moment, then
        /// paints the background into the bitmap instead of onto the screen.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (_bitmap == null)
            {
                _bitmap = new Bitmap(Width, Height);
            }

            Graphics comp = Graphics.FromImage(_bitmap);
            PaintEventArgs comp_e = new PaintEventArgs(comp, e.ClipRectangle);

            base.OnPaintBackground(comp_e);

            comp.Dispose();
        }

        /// <summary>
        /// Each press clears both pressed flags and sets again only the one whose adjusted
        /// rectangle contains the point. Only that rectangle is invalidated, so just the icon is
        /// redrawn in its pressed state.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.ContextMenu = null;

            _upFolderClick = false;
            _newFolderClick = false;

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                Rectangle rectHit = BaseGlobals.MultiAdjust(_upFolderRect);

                if (rectHit.Contains(e.X, e.Y) == true)
                {
                    _upFolderClick = true;
                    this.Invalidate(rectHit);
                }

                rectHit = BaseGlobals.MultiAdjust(_newFolderRect);

                if (rectHit.Contains(e.X, e.Y) == true)
                {
                    _newFolderClick = true;
                    this.Invalidate(rectHit);
                }
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// An icon's action runs only if the left button is released inside the same rectangle
        /// where it was pressed, so dragging off the icon cancels it. Its flag is cleared and the
        /// icon redrawn either way.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (_upFolderClick)
                {
                    Rectangle oldRect = BaseGlobals.MultiAdjust(_upFolderRect);

                    if (oldRect.Contains(e.X, e.Y) == true)
                    {
                        // Goes up one level from the current folder, then updates the list's
                        // scrollbars for the new item count.
                        this.Navigate(Navigation.parent, _folderCombo.Text);
                        _fileView.AdjustScrollbars();
                    }

                    _upFolderClick = false;
                    this.Invalidate(oldRect);
                }

                if (_newFolderClick)
                {
                    Rectangle newRect = BaseGlobals.MultiAdjust(_newFolderRect);

                    if (newRect.Contains(e.X, e.Y) == true)
                    {
                        this.CreateNewFolder();
                    }

                    _newFolderClick = false;
                    this.Invalidate(newRect);
                }
            }

            base.OnMouseUp(e);
        }

        private void CancelBtnClick(object sender, System.EventArgs e)
        {
            _result = false;
            this.Close();
        }

        /// <summary>
        /// Validates in a fixed order, showing a message and returning on the first failure. The
        /// order is: a missing file name (file mode only), the bare root "\", and a folder that
        /// does not exist.
        /// </summary>
        private void OkBtnClick(object sender, System.EventArgs e)
        {
            _result = true;

            Rectangle msgRect;
            // The message box is given the dialog's own screen rectangle.
            Point showLoc = this.ActualLocation;
            msgRect = new Rectangle(showLoc.X, this.ActualLocation.Y,
                this.Width, this.Height);

            if (_fileName.Text == "" && !_folderSelection)
            {
                MessageDlg msgInfo = new MessageDlg
                    (BaseStrings.STR("Please select or enter a filename."),
                    4, true, msgRect);
                msgInfo.Icon = this.Icon;
                msgInfo.Text = BaseStrings.STR("Input Error");
                msgInfo.ShowDialog();
                return;
            }

            if (_folderCombo.Text == Path.DirectorySeparatorChar.ToString())
            {
                MessageDlg msgInfo = new MessageDlg
                    (BaseStrings.STR("The current directory is not writable."),
                    4, true, msgRect);
                msgInfo.Icon = this.Icon;
                msgInfo.Text = BaseStrings.STR("Input Error");
                msgInfo.ShowDialog();
                return;
            }

            if (!Directory.Exists(_folderCombo.Text))
            {
                MessageDlg msgInfo = new MessageDlg
                    (BaseStrings.STR("The current path is invalid."),
                    4, true, msgRect);
                msgInfo.Icon = this.Icon;
                msgInfo.Text = BaseStrings.STR("Input Error");
                msgInfo.ShowDialog();
                return;
            }

            // The extension is the filter text after its last '*'. For example "Log files|*.log",
            // or "*.log" once Navigate has reduced it, gives ".log", and a name "data" becomes
            // "data.log". A null filter gives "", and since every string ends with "" nothing is
            // appended.
            string ext = "";
            if (_filter != null)
            {
                ext = _filter.Substring(_filter.LastIndexOf("*") + 1);
            }
            if (!_fileName.Text.EndsWith(ext) && !_folderSelection)
            {
                _fileName.Text += ext;
            }

            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Works out a target folder from nav, lists its subfolders and then its matching files,
        /// and moves the combo and BaseGlobals.CurrentDirectory to it. It returns false only when
        /// reading the folder throws. A target that does not exist leaves everything unchanged and
        /// still returns true.
        /// </summary>
        private bool Navigate(Navigation nav, string folder)
        {
            // newFolder starts as the combo text, so the current case keeps it as is. On the full
            // framework, parent and child are worked out from BaseGlobals.CurrentDirectory
            // instead.
            string path = _folderCombo.Text;
            string newFolder = path;

            if (BaseGlobals.FullFramework)
            {
                path = BaseGlobals.CurrentDirectory;
            }

            string[] dirs = null;

            switch(nav)
            {
                case (Navigation.parent):
                    DirectoryInfo di = null;
                    // At a drive root Parent is null, so newFolder stays on the current folder.
                    if (Directory.Exists(path))
                    {
                        di = new DirectoryInfo(path);
                    }

                    if (di != null && di.Parent != null)
                    {
                        try
                        {
                            newFolder = di.Parent.FullName;
                        }
                        catch
                        {
                            // Falls back to the bare parent name if FullName throws.
                            newFolder = di.Parent.Name;
                        }
                    }
                    break;
                case (Navigation.child):
                    // The folder is joined with the system's separator. Off the full framework, the
                    // trim below drops the outer backslashes of every result except the root.
                    newFolder = Path.Combine(path, folder);
                    break;
                case (Navigation.current):
                    break;
                default:
                    break;
            }

            // Off the full framework, outer backslashes are removed from every result except "\"
            // itself. For example "\My Documents\" becomes "My Documents".
            if (!BaseGlobals.FullFramework && newFolder != @"\")
            {
                newFolder = newFolder.Trim(new char[]{'\\'});
            }

            // A text made only of backslashes, such as "\\", trims to "" and falls back to the
            // starting path.
            if (newFolder == "")
            {
                newFolder = path;
            }

            if (Directory.Exists(newFolder))
            {
                // Skips relisting when nothing would change: no reset, the same folder as before,
                // and a list that already has items.
                if (!_reset && path == newFolder && _fileView.Items.Count != 0 && dirs == null)
                {
                    return true;
                }

                try
                {
                    if (dirs == null)
                    {
                        // The current directory is moved before reading. If reading throws, it is
                        // set back to the combo text, which still holds the previous folder
                        // because the combo is updated only after success.
                        BaseGlobals.CurrentDirectory = newFolder;

                        dirs = Directory.GetDirectories(newFolder);
                    }
                }
                catch
                {
                    BaseGlobals.CurrentDirectory = _folderCombo.Text;

                    Point showLoc = this.ActualLocation;
                    Rectangle msgRect = new Rectangle(showLoc.X, 
                        this.ActualLocation.Y, this.Width, this.Height);
                    MessageDlg msgDlg = new MessageDlg
                        (BaseStrings.STR("Access violation!"),
                        4, true,
                        msgRect);
                    msgDlg.Text = BaseStrings.STR("Access violation!");
                    msgDlg.Icon = this.Icon;
                    msgDlg.ShowDialog();
                    return false;
                }

                // The name box is cleared only when the folder text actually changes, so relisting
                // the same folder keeps a typed name.
                string oldPath = _folderCombo.Text;
                _folderCombo.Text = newFolder;
                if (oldPath != _folderCombo.Text)
                {
                    _fileName.Text = "";
                }

                _fileView.SelectedIndex = -1;
                _fileView.Items.Clear();

                // Shows only the last path segment. For example "C:\data\logs" shows as "logs".
                for(int i = 0; i < dirs.Length; i++)
                {
                    ListViewItem item = new ListViewItem
                        (dirs[i].Substring(dirs[i].LastIndexOf(Path.DirectorySeparatorChar.ToString()) + 1));
                    item.ImageIndex = 0;
                        
                    _fileView.Items.Add(item);
                }

                string[] files = null;
                if (_filter != null && _filter != "")
                {
                    // Reduces the filter to its pattern after the last '|' and stores it back. For
                    // example "Log files|*.log" becomes "*.log", and later calls leave a bare
                    // pattern unchanged.
                    _filter = _filter.Substring(_filter.LastIndexOf("|") + 1);
                    // Files are read from the combo text, which now holds the new folder.
                    files = Directory.GetFiles(_folderCombo.Text, _filter);
                }
                else
                {
                    files = Directory.GetFiles(_folderCombo.Text);
                }

                for(int i = 0; i < files.Length; i++)
                {
                    ListViewItem item = new ListViewItem
                        (files[i].Substring(files[i].LastIndexOf(Path.DirectorySeparatorChar.ToString()) + 1));
                    item.ImageIndex = 1;
                        
                    _fileView.Items.Add(item);
                }
            }

            _folderCombo.ScrollToEnd();
            return true;
        }

        /// <summary>
        /// Navigates only once the typed text ends with a separator. For example "C:\data\"
        /// triggers it, while a partly typed "C:\da" does not.
        /// </summary>
        private void FolderTextChanged(object sender, System.EventArgs e)
        {
            if (_folderCombo.Text.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                this.Navigate(Navigation.current, _folderCombo.Text);
                _fileView.AdjustScrollbars();
            }
        }

        /// <summary>
        /// The test is the inverse of FolderTextChanged's, so any given text is navigated by only
        /// one of the two handlers. Entries without a trailing separator, such as "My Documents",
        /// are handled here.
        /// </summary>
        private void FolderSelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (!_folderCombo.Text.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                this.Navigate(Navigation.current, _folderCombo.Text);
                _fileView.AdjustScrollbars();
            }
        }

        /// <summary>
        /// Only an item with ImageIndex 0 counts as a folder. A checked folder item is opened. An
        /// unchecked folder item fills the name box only in folder mode, and a file item fills it
        /// only in file mode.
        /// </summary>
        private void FileViewItemClick(ListViewItem item, Point loc, bool show)
        {
            if (item != null)
            {
                if (item.ImageIndex == 0)
                {
                    if (item.Checked)
                    {
                        this.Navigate(Navigation.child, item.Text);
                        _fileView.AdjustScrollbars();
                    }
                    else if (_folderSelection)
                    {
                        _fileName.Text = item.Text;
                    }
                }
                else if (!_folderSelection)
                {
                    _fileName.Text = item.Text;
                }
            }
        }

        /// <summary>
        /// Builds a new in-form panel on every call, holding a name box preset to "New Folder" and
        /// OK and Cancel buttons, and adds it to this form's controls. NewFolderOKClick or
        /// NewFolderCancelClick removes it again. The default text is selected so typing replaces
        /// it.
        /// </summary>
        private void CreateNewFolder()
        {
            Font tempFont = _fileView.Font;
            if (BaseGlobals.FullFramework)
            {
                tempFont = BaseGlobals.MultiAdjust(tempFont);
            }

            _newFolder = new CALDAVIOBaseTextBox();
            _newFolder.Bounds = 
                BaseGlobals.MultiAdjust(new Rectangle(10, 25, 130, 20), 
                    true, true, false);
            _newFolder.Font = tempFont;
            _newFolder.Text = BaseStrings.STR("New Folder");
            // Enter in the name box is routed to the same handler as the OK button.
            _newFolder.KeyUp += new System.Windows.Forms.KeyEventHandler(this.NewFolderKeyUp);
            _newFolder.DisplaySIP = true;


            _newFolderDlg = new BaseDlgBox();
            _newFolderDlg.BackColor = Color.White;
            _newFolderDlg.Title = BaseStrings.STR("Add Folder:");
            _newFolderDlg.ShowTitleBar = true;
            _newFolderDlg.Bounds = BaseGlobals.MultiAdjust(
                new Rectangle(50, 50, 150, 100), true, true, true);
            _newFolderDlg.Width = BaseGlobals.MultiAdjust(150);
            _newFolderDlg.Height = BaseGlobals.MultiAdjust(100);
            this.Controls.Add(_newFolderDlg);

            _newFolderDlg.Controls.Add(_newFolder);

            tempFont = new Font("Tahoma", 8, FontStyle.Bold);
            if (BaseGlobals.FullFramework)
            {
                tempFont = BaseGlobals.MultiAdjust(tempFont);
            }
            Button okBtn = new Button();
            okBtn.Text = BaseStrings.STR("OK");
            okBtn.Bounds = BaseGlobals.MultiAdjust(
                new Rectangle(20, 70, 50, 20), 
                true, true, false);
            okBtn.Font = tempFont;
            okBtn.BackColor = SystemColors.Control;
            okBtn.Click +=  new System.EventHandler(NewFolderOKClick);
            _newFolderDlg.Controls.Add(okBtn);

            Button cancelBtn = new Button();
            cancelBtn.Text = BaseStrings.STR("Cancel");
            cancelBtn.Bounds = BaseGlobals.MultiAdjust(
                new Rectangle(80, 70, 50, 20), 
                true, true, false);
            cancelBtn.Font = tempFont;
            cancelBtn.BackColor = SystemColors.Control;
            cancelBtn.Click +=  new System.EventHandler(NewFolderCancelClick);
            _newFolderDlg.Controls.Add(cancelBtn);

            _newFolderDlg.BringToFront();
            _newFolder.Focus();
            _newFolder.SelectAll();
        }

        /// <summary>
        /// Only removes the panel from the form, so no folder is created.
        /// </summary>
        private void NewFolderCancelClick(object sender, System.EventArgs e)
        {
            this.Controls.Remove(_newFolderDlg);
        }

        /// <summary>
        /// Rejects a name that exactly matches, case included, any list entry's text, whether
        /// folder or file, and keeps the panel open. Otherwise it adds and selects a folder item
        /// and then creates the folder on disk.
        /// </summary>
        private void NewFolderOKClick(object sender, System.EventArgs e)
        {

            string newFolder = _newFolder.Text;

            for (int i = 0; i < _fileView.Items.Count; i++)
            {
                if (newFolder 
                    == 
                    ((ListViewItem)_fileView.Items[i]).Text)
                {
                    Point showLoc = this.ActualLocation;
                    Rectangle msgRect = new Rectangle(showLoc.X, 
                        this.ActualLocation.Y, this.Width, this.Height);
                    MessageDlg msgInfo = new MessageDlg
                        (BaseStrings.STR("Folder already exists"),
                        4, true, msgRect);
                    msgInfo.Icon = this.Icon;
                    msgInfo.Text = BaseStrings.STR("Input Error");
                    msgInfo.ShowDialog();
                    _newFolder.Focus();
                    _newFolder.SelectAll();
                    return;
                }
            }

            ListViewItem item = new ListViewItem(newFolder);
            item.ImageIndex = 0;
            _fileView.SelectedIndex = _fileView.Items.Add(item);
            _fileView.EnsureVisible(_fileView.SelectedIndex);

            // At the root "\" the folder part is left empty, so "Data" becomes "\Data". Otherwise
            // "My Documents" plus "Data" becomes "My Documents\Data".
            string folder = "";
            if (_folderCombo.Text != Path.DirectorySeparatorChar.ToString())
            {
                folder = _folderCombo.Text;
            }
            Directory.CreateDirectory
                (folder + Path.DirectorySeparatorChar.ToString() + newFolder);

            this.Controls.Remove(_newFolderDlg);
            _fileView.AdjustScrollbars();
        }

        /// <summary>
        /// Adds the special folder names first, then drive roots in letter order, but only those
        /// for which Directory.Exists returns true. The special names are relative paths, so they
        /// are checked against the process's current directory. The drive letters probed are A and
        /// C through Z.
        /// </summary>
        private void FillDriveCombo()
        {
            if (Directory.Exists(@"My Device"))
            {
                _folderCombo.Items.Add(@"My Device");
            }

            if (Directory.Exists(@"Desktop"))
            {
                _folderCombo.Items.Add(@"Desktop");
            }

            if (Directory.Exists(@"My Documents"))
            {
                _folderCombo.Items.Add(@"My Documents");
            }

            if (Directory.Exists(@"My Computer"))
            {
                _folderCombo.Items.Add(@"My Computer");
            }

            if (Directory.Exists(@"A:\"))
            {
                _folderCombo.Items.Add(@"A:\");
            }

            if (Directory.Exists(@"C:\"))
            {
                _folderCombo.Items.Add(@"C:\");
            }

            if (Directory.Exists(@"D:\"))
            {
                _folderCombo.Items.Add(@"D:\");
            }

            if (Directory.Exists(@"E:\"))
            {
                _folderCombo.Items.Add(@"E:\");
            }

            if (Directory.Exists(@"F:\"))
            {
                _folderCombo.Items.Add(@"F:\");
            }

            if (Directory.Exists(@"G:\"))
            {
                _folderCombo.Items.Add(@"G:\");
            }

            if (Directory.Exists(@"H:\"))
            {
                _folderCombo.Items.Add(@"H:\");
            }

            if (Directory.Exists(@"I:\"))
            {
                _folderCombo.Items.Add(@"I:\");
            }

            if (Directory.Exists(@"J:\"))
            {
                _folderCombo.Items.Add(@"J:\");
            }

            if (Directory.Exists(@"K:\"))
            {
                _folderCombo.Items.Add(@"K:\");
            }

            if (Directory.Exists(@"L:\"))
            {
                _folderCombo.Items.Add(@"L:\");
            }

            if (Directory.Exists(@"M:\"))
            {
                _folderCombo.Items.Add(@"M:\");
            }

            if (Directory.Exists(@"N:\"))
            {
                _folderCombo.Items.Add(@"N:\");
            }

            if (Directory.Exists(@"O:\"))
            {
                _folderCombo.Items.Add(@"O:\");
            }

            if (Directory.Exists(@"P:\"))
            {
                _folderCombo.Items.Add(@"P:\");
            }

            if (Directory.Exists(@"Q:\"))
            {
                _folderCombo.Items.Add(@"Q:\");
            }

            if (Directory.Exists(@"R:\"))
            {
                _folderCombo.Items.Add(@"R:\");
            }

            if (Directory.Exists(@"S:\"))
            {
                _folderCombo.Items.Add(@"S:\");
            }

            if (Directory.Exists(@"T:\"))
            {
                _folderCombo.Items.Add(@"T:\");
            }

            if (Directory.Exists(@"U:\"))
            {
                _folderCombo.Items.Add(@"U:\");
            }

            if (Directory.Exists(@"V:\"))
            {
                _folderCombo.Items.Add(@"V:\");
            }

            if (Directory.Exists(@"W:\"))
            {
                _folderCombo.Items.Add(@"W:\");
            }

            if (Directory.Exists(@"X:\"))
            {
                _folderCombo.Items.Add(@"X:\");
            }

            if (Directory.Exists(@"Y:\"))
            {
                _folderCombo.Items.Add(@"Y:\");
            }

            if (Directory.Exists(@"Z:\"))
            {
                _folderCombo.Items.Add(@"Z:\");
            }
        }

        /// <summary>
        /// Enter submits the new folder name as if OK had been clicked.
        /// </summary>
        private void NewFolderKeyUp(object sender, 
            System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyValue == (int)Keys.Enter)
            {
                NewFolderOKClick(sender, e);
            }
        }
    }
}
