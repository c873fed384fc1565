/*
 * Shows a text file's contents in a scrolling window. A background thread reads the file into a
 * shared line list, and a 200 ms UI timer fills the list view with the first screenful once 17
 * lines or the whole file are available, while keeping the scroll bar range equal to the line
 * count. The list view holds only the visible window of lines, and the scroll bar handler swaps
 * rows in and out of it from the shared list. A mutex guards the line list, the column width and
 * the stop/finished flags that the thread and the UI exchange. A font size combo and a bold toggle
 * icon change the font, the visible row count and the column width, and a load error is shown in a
 * dialog before the form closes.
 */
namespace LorvoRa {
    using System;
    using System.Drawing;
    using System.Collections;
    using System.Windows.Forms;
	using System.IO;
	using System.Reflection;
    using System.Threading;

    public class FileViewerForm : LorvoRa.BaseForm
    {
        private SSMBaseButton   _closeBtn;
        /// <summary>
        /// Origin for the bottom controls and the bold icon; OnPaint draws the icon and OnMouseDown
        /// hit-tests it at the same offsets (180, 276) from this point.
        /// </summary>
        private Point           _referencePt;
        /// <summary>
        /// Holds only the rows currently in view, at most LargeChange of them; the full text stays
        /// in _fileLines.
        /// </summary>
        private ListView        _fileText;
        /// <summary>
        /// Every line read so far, appended by the loader thread under _dataMutex.
        /// </summary>
        private ArrayList       _fileLines;
        private string          _file;
        private ComboBox        _size;
        private Icon            _boldOff;
        private Icon            _boldOn;
        /// <summary>
        /// Current font style, toggled between Regular and Bold by clicking the icon.
        /// </summary>
        private FontStyle       _style;
        /// <summary>
        /// Longest line length seen so far; it starts at 60, so shorter files still get a width
        /// based on 60 characters.
        /// </summary>
        private int             _maxLength;
        /// <summary>
        /// Column width computed by the loader at 7.2 pixels per character of _maxLength and
        /// applied by TimerTick on the UI thread.
        /// </summary>
        private int             _columnWidth;
        private System.Windows.Forms.Timer _timer;
        private Thread          _dataThread;
        private Mutex           _dataMutex;
        /// <summary>
        /// Set by the UI to ask the loader to stop; the loader checks it between attempts and
        /// between lines.
        /// </summary>
        private bool            _killDataThread;
        /// <summary>
        /// Set by the loader thread as its last act; TimerTick and CloseBtnClick poll it under the
        /// mutex.
        /// </summary>
        private bool            _dataThreadKilled;
        private VScrollBar      _vScroll;
        /// <summary>
        /// Scroll value from the previous change, used to tell a one-row move from a jump;
        /// SetRowCount sets it to -2 to force a full rebuild.
        /// </summary>
        private int             _oldScrollValue;
        /// <summary>
        /// Font size in points that was last applied.
        /// </summary>
        private int             _oldSize;
        /// <summary>
        /// Empty means no error; the loader writes it and TimerTick shows it once the thread has
        /// finished.
        /// </summary>
        private string          _fileError;


        public FileViewerForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip, string file) : base(ref parent, pos, startIcon, taskbar, sip)
        {
            _file = file;
            _style = FontStyle.Regular;
            Font           font = new Font("Tahoma", 8, FontStyle.Bold);
            // The title keeps only the part after the last backslash. Names longer than 27
            // characters are cut to 24 characters plus "...", so a 30-character name becomes 27
            // characters.
            string fileTitle = file;
            int    index     = fileTitle.LastIndexOf('\\');
            if (index >= 0) {
                fileTitle = fileTitle.Substring(index+1, fileTitle.Length-(index+1));
            }
            if (fileTitle.Length > 27) {
                fileTitle = fileTitle.Remove(24, fileTitle.Length-24);
                fileTitle += "...";
            }
            this.Text = fileTitle;
            

            this.ShowTitleBar = true;
            _dataMutex  = new Mutex();
            _fileLines  = new ArrayList();
            _referencePt = new Point(0, 0);
            _referencePt = SSMCEClientToPt(_referencePt);

            _closeBtn = new SSMBaseButton();
            _closeBtn.MaxWidth = BaseGlobals.MultiAdjust(130, true, true);
            _closeBtn.GrowDirection = SSMBaseButton.Grow.right;
            _closeBtn.Text = LorvoRa.Language.BaseStrings.STR("Close");
            _closeBtn.Font = font; 
            _closeBtn.Bounds = new Rectangle(_referencePt.X + 3, _referencePt.Y+276, 54, 17);
            _closeBtn.BackColor = System.Drawing.SystemColors.Control;
            _closeBtn.Click += new EventHandler(this.CloseBtnClick);
            this.Controls.Add(_closeBtn);

            _maxLength     = 60;
            _columnWidth   = 400;
            _fileText      = new ListView();
            _fileText.Font = new Font("Courier New", 6, FontStyle.Bold);
            // The list fills the form apart from the margins, the scroll bar column and the bottom
            // row of controls.
            _fileText.Bounds = new Rectangle(3, 23, this.Width-19, this.Height-47);
            _fileText.HeaderStyle = ColumnHeaderStyle.None;
            _fileText.FullRowSelect = true;
            _fileText.View = View.Details;
            _fileText.Columns.Add("1", _columnWidth, HorizontalAlignment.Left);
            this.Controls.Add(_fileText);

            _vScroll = new VScrollBar();
            _vScroll.Bounds = new Rectangle(this.Width-18, 23, 15, this.Height-60);
            _vScroll.Visible = true;
            _vScroll.Minimum = 0;
            // Maximum stays 0 until TimerTick sets it to the line count; LargeChange 17 is the row
            // count for the default 8 point size.
            _vScroll.Maximum = 0;
            _vScroll.SmallChange = 1;
            _vScroll.LargeChange = 17;
            _vScroll.ValueChanged += new EventHandler(this.vScrollcroll_ValueChanged);
            _oldScrollValue = 0;
            this.Controls.Add(_vScroll);

            Label fontSize = new Label();
            fontSize.Text = "Font Size:";
            fontSize.Bounds = new Rectangle(_referencePt.X+5, _referencePt.Y+276, 70, 15);

            _size = new ComboBox();
            _size.Bounds = new Rectangle(_referencePt.X+140, _referencePt.Y+274, 35, 14);
            _size.Items.Add("6");
            _size.Items.Add("8");
            _size.Items.Add("10");
            _size.Items.Add("12");
            _size.Items.Add("14");
            _size.SelectedIndexChanged += new EventHandler(this.size_SelectedIndexChanged);
            _size.BringToFront();
            // Setting the index raises size_SelectedIndexChanged at once, while _oldSize is still
            // 0. That call sizes the column to 60 × 7.0 = 420, rebuilds the still-empty window and
            // applies the 8 point font.
            _size.SelectedIndex = 1;
            this.Controls.Add(_size);
            this.Controls.Add(fontSize);
            _oldSize = 8;

            // Both icons come from embedded resources at 16×16, matching the click area tested in
            // OnMouseDown.
            Assembly assem = Assembly.GetExecutingAssembly();
            Stream stream  = assem.GetManifestResourceStream("LorvoRa.graphics.boldOff.ico");
            _boldOff       = new Icon(stream, 16, 16);
            stream         = assem.GetManifestResourceStream("LorvoRa.graphics.boldOn.ico");
            _boldOn        = new Icon(stream, 16, 16);            

            _timer = new System.Windows.Forms.Timer();
            _timer.Interval = 200;
            _timer.Tick += new EventHandler(this.TimerTick);
            _timer.Enabled  = true;
            _fileError = "";
            // The loader starts last, after every field it shares with the UI has been set.
            _dataThread     = new Thread(new ThreadStart(this.FetchDataThread));
            _killDataThread = false;
            _dataThreadKilled = false;
            _dataThread.Start();
        }

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
        }

		/// <summary>
		/// Draws the base form and the bold state icon into the off-screen _bitmap, then copies the
		/// whole bitmap to the screen in one call.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) {
			Graphics smallGraphics = Graphics.FromImage(_bitmap);
            PaintEventArgs args    = new PaintEventArgs(smallGraphics, e.ClipRectangle);
            base.OnPaint(args);
            if (_style == FontStyle.Bold) {
                smallGraphics.DrawIcon(_boldOn, _referencePt.X+180, _referencePt.Y+276);
            } else {
                smallGraphics.DrawIcon(_boldOff, _referencePt.X+180, _referencePt.Y+276);
            }
            e.Graphics.DrawImage(_bitmap, 0, 0);
            smallGraphics.Dispose();
		}

        protected override void OnPaintBackground(PaintEventArgs e) {
            // Creates the off-screen bitmap at the form's size on the first background paint;
            // OnPaint draws into the same bitmap.
            if (_bitmap == null) {
                _bitmap = new Bitmap(this.Width, this.Height);
            }
            Graphics smallGraphics = Graphics.FromImage(_bitmap);
            PaintEventArgs args    = new PaintEventArgs(smallGraphics, e.ClipRectangle);
            base.OnPaintBackground(args);
            smallGraphics.Dispose();
        }

        
        /// <summary>
        /// Handles the change events that raises when the user hits the vertical scroll bar
        /// 
        /// arrow keys. The logic in this function updates the elements to display in the viewable 
        /// area.
        /// </summary>
        /// <param name="sender">Source object</param>
        /// <param name="e">Parameter that might be of use</param>
        private void vScrollcroll_ValueChanged(object sender, EventArgs e) {
            // A one-step move down shifts the visible window by one row: the top row is dropped
            // and the new bottom row of the window is appended. With LargeChange 17 and a new value
            // of 5, line 21 is appended.
            if ((_oldScrollValue + 1) == _vScroll.Value) {
                if (_vScroll.LargeChange + _vScroll.Value - 1 < _fileLines.Count) {
                    ListViewItem item = new ListViewItem();
                    item.Text = (string) _fileLines[_vScroll.LargeChange + _vScroll.Value - 1];
                    _fileText.Items.RemoveAt(0);
                    _fileText.Items.Add(item);
                }
            } else if ((_oldScrollValue - 1) == _vScroll.Value) {
                ListViewItem item = new ListViewItem();
                item.Text = (string) _fileLines[_vScroll.Value];
                _fileText.Items.RemoveAt(_fileText.Items.Count-1);
                _fileText.Items.Insert(0, item);
            } else if (_oldScrollValue != _vScroll.Value) {
                // Removes every row except the first; that row is removed right after the first
                // new row is added.
                for (int i = _fileText.Items.Count - 1; i > 0; i--) {
                    _fileText.Items.RemoveAt(i);
                }
                // Stops after LargeChange rows or at the end of the file, whichever comes first.
                for (int i = 0; i < _vScroll.LargeChange && i + _vScroll.Value < _fileLines.Count; i++) {
                    ListViewItem item = new ListViewItem();
                    item.Text = (string) _fileLines[i+_vScroll.Value];
                    _fileText.Items.Add(item);
                    // Only the first pass triggers this removal: after it the count equals i+1, so
                    // the check fails on later passes.
                    if (_fileText.Items.Count > i+1) {
                        _fileText.Items.RemoveAt(0);
                    }
                }
                // Keeps the window at no more than LargeChange rows.
                if (_fileText.Items.Count > _vScroll.LargeChange) {
                    _fileText.Items.RemoveAt(0);
                }
            }
            _oldScrollValue = _vScroll.Value;
        }

        /// <summary>
        /// Updates the form every 200 ms. Basically checks the _fileLines object for new data to print.
        /// If _fileLines has more than 17 lines to print or the _dataThread has been killed. 
        /// </summary>
        /// <param name="sender">Source object</param>
        /// <param name="e">Parameter that might be of use</param>
        private void TimerTick(object sender, EventArgs e) {
            // Stays empty except on the single tick that fills the empty list view.
            ArrayList newData = new ArrayList();
            _dataMutex.WaitOne();
            // The first screenful is copied only once: when the list view is still empty and
            // either 17 lines are ready or loading has ended. The copy is taken under the mutex,
            // and its rows are added after the mutex is released.
            if (_fileLines.Count >= 17 || _dataThreadKilled) {
                if (_fileText.Items.Count == 0) {
                    newData = (ArrayList) _fileLines.Clone();
                    if (_fileText.Items.Count > 0) {
                        _fileText.Refresh();
                    }
                }
            }
            // Once the loader has finished, the timer stops for good. Two known error texts and
            // any message longer than 40 characters are replaced by localized text, and other
            // messages are shown as they are.
            if (_dataThreadKilled) {
                _timer.Enabled = false;
                if (_fileError != "") {
                    if (_fileError == "DirectoryNotFoundException") {
                        _fileError = LorvoRa.Language.BaseStrings.STR("Directory Not Found.");
                    } else if (_fileError == "FileNotFoundException") {
                        _fileError = LorvoRa.Language.BaseStrings.STR("File Not Found.");
                    } else if (_fileError.Length > 40) {
                        _fileError = LorvoRa.Language.BaseStrings.STR("Unable to open file.");
                    }
                    Point location  = this.ActualLocation;
                    Rectangle bounds = new Rectangle(location.X, this.ActualLocation.Y, this.Width, this.Height);
                    MessageDlg error = new MessageDlg(_fileError, 4, true, bounds, 0, 150, 100);
                    error.Text = LorvoRa.Language.BaseStrings.STR("File error...");
                    error.Icon = this.Icon;
                    error.ShowDialog();
                    // The form closes after the error dialog is dismissed.
                    this.Close();
                    return;
                }
            }
            // Each tick resets the column to the loader's width, so this replaces the width set by
            // SetHorizontalExtent while the timer runs.
            if (_columnWidth != _fileText.Columns[0].Width) {
                _fileText.Columns[0].Width = _columnWidth;
            }
            // The scroll range follows the growing line count.
            _vScroll.Maximum = _fileLines.Count;
            _dataMutex.ReleaseMutex();
            // The first fill adds at most 17 rows, whatever the current LargeChange is.
            for (int i = 0; i < newData.Count && i < 17; i++) {
                ListViewItem item = new ListViewItem();
                item.Text = (string) newData[i];
                _fileText.Items.Add(item);
            }
        }

        /// <summary>
        /// Raise when the user hits the Close button. Informs the _dataThread to stop when possible and
        /// then waits for it to end.
        /// </summary>
        /// <param name="sender">Source object</param>
        /// <param name="e">Parameter that might be of use</param>
        private void CloseBtnClick(object sender, EventArgs e) {
            // The timer is stopped first so no tick runs while the form waits for the loader.
            _timer.Enabled = false;
            _dataMutex.WaitOne();
            // A stop is requested only if the loader is still running.
            if (!_dataThreadKilled) {
                _killDataThread = true;
            }
            _dataMutex.ReleaseMutex();
            // Polls every 200 ms until the loader reports it has finished; this blocks the UI
            // thread until then.
            while (true) {
                Thread.Sleep(200);
                _dataMutex.WaitOne();
                if (_dataThreadKilled) {
                    _dataMutex.ReleaseMutex();
                    break;
                }
                _dataMutex.ReleaseMutex();
            }
            this.Close();
        }

        /// <summary>
        /// Opens and reads the content of a file. It does this one line at a time. Each line is 
        /// added to the _fileLines object.
        /// </summary>
        private void LoadFile() {
            StreamReader fileReader = null;
            // Opening is tried up to 5 times, 300 ms apart, and the stop flag is checked before
            // each try.
            int tryCount = 0;
            while (tryCount < 5) {
                _dataMutex.WaitOne();
                if (_killDataThread) {
                    _dataMutex.ReleaseMutex();
                    break;
                }
                _dataMutex.ReleaseMutex();
                try {
                    fileReader = new StreamReader(_file);
                    // Setting the count to 5 ends the retry loop after a successful open.
                    tryCount = 5;
                } catch (Exception e) {
                    tryCount++;
                    // Only the fifth failure records an error and leaves the reader null.
                    if (tryCount == 5) {
                        if (e.Message == "IOException") {
                            _fileError = LorvoRa.Language.BaseStrings.STR("Unable to open file while logging.");
                        } else {
                            _fileError = e.Message;
                        }
                        fileReader = null;
                    } else {
                        Thread.Sleep(300);
                    }
                }
            }
            // A null reader means the loader stopped or failed to open the file; no lines are then
            // added.
            if (fileReader != null) {
                try {
                    // The whole file is read at once; running out of memory is caught below and
                    // reported.
                    string allContent = fileReader.ReadToEnd();
                    int    lastLine   = 0;
                    int    currIndex  = 0;
                    // Lines end at "\n" or "\r\n", and the text after the last separator is the final
                    // line. Each pass starts searching just past the previous separator.
                    while (currIndex < allContent.Length) {
                        currIndex = allContent.IndexOf('\n', currIndex);
                        if (currIndex < 0) {
                            currIndex = allContent.Length;
                        }
                        // For "ab\r\ncd", the first pass finds '\n' at 3 and steps back over '\r'
                        // to 2, giving "ab". lastLine becomes 4, and the second pass runs to the
                        // end, giving "cd". A trailing "\n" adds no empty last line.
                        int lineEnd = currIndex;
                        if (lineEnd > lastLine && allContent[lineEnd - 1] == '\r') {
                            lineEnd--;
                        }
                        // NUL characters are shown as spaces.
                        string line = allContent.Substring(lastLine, lineEnd - lastLine).Replace("\0", " ");
                        _dataMutex.WaitOne();
                        _fileLines.Add(line);
                        _dataMutex.ReleaseMutex();
                        // Width grows at 7.2 pixels per character, so an 80-character line sets
                        // the column to 576.
                        if (line.Length > _maxLength) {
                            _maxLength = line.Length;
                            int temp = (int)(7.2*_maxLength);
                            _dataMutex.WaitOne();
                            _columnWidth = temp;
                            _dataMutex.ReleaseMutex();
                        }
                        // Skips the line feed so the next line starts after it.
                        lastLine = currIndex += 1;
                        // A stop request is honored after each line, leaving the lines read so far
                        // in the list.
                        _dataMutex.WaitOne();
                        if (_killDataThread) {
                            _dataMutex.ReleaseMutex();
                            break;
                        }
                        _dataMutex.ReleaseMutex();
                    }
                } catch (OutOfMemoryException) {
                    _fileError = LorvoRa.Language.BaseStrings.STR("File is to large to open. Use Pocket Word or PC.");
                } catch (Exception e) {
                    _fileError = e.Message;
                }
                // The reader is closed after a full read, a stop or a caught error.
                fileReader.Close();
            }
        }

        /// <summary>
        /// Handles the size change in the font and sets the size everywhere it is needed.
        /// </summary>
        /// <param name="sender">Source object</param>
        /// <param name="e">Parameter that might be of use</param>
        private void size_SelectedIndexChanged(object sender, EventArgs e) {
            // A smaller font is applied before the row window is rebuilt, and a larger one after
            // it.
            int fontSize = GetFontSize();
            if (fontSize < _oldSize) {
                _fileText.Font = new Font("Courier New", fontSize, _style);
            }

            SetRowCount();

            if (fontSize > _oldSize) {
                _fileText.Font = new Font("Courier New", fontSize, _style);
            }

            // Stores the new size so the next change can compare against it, then forces the list
            // to repaint at once.
            _oldSize = fontSize;
            _fileText.Invalidate();
            _fileText.Update();
        }

        /// <summary>
        /// Gets an appropriate and usable font size
        /// </summary>
        /// <returns>A font size</returns>
        private int GetFontSize() {
            // Index -1 (no selection) falls through to 6 points; the cases match the combo items
            // in order.
            int fontSize = 6;
            switch (this._size.SelectedIndex) {
                case 0:
                    fontSize = 6;
                    break;
                case 1:
                    fontSize = 8;
                    break;
                case 2:
                    fontSize = 10;
                    break;
                case 3:
                    fontSize = 12;
                    break;
                case 4:
                    fontSize = 14;
                    break;
            }
            return fontSize;
        }

        /// <summary>
        /// Sets the number of lines that can be viewed for a certain given font size. Also
        /// adjusts the viewable lines in the _fileText object.
        /// </summary>
        private void SetRowCount() {
            // Larger fonts show fewer rows, from 28 rows at 6 points down to 11 rows at 14 points.
            switch (_size.SelectedIndex) {
                case 0:
                    this._vScroll.LargeChange = 28;
                    break;
                case 1:
                    this._vScroll.LargeChange = 17;
                    break;
                case 2:
                    this._vScroll.LargeChange = 15;
                    break;
                case 3:
                    this._vScroll.LargeChange = 13;
                    break;
                case 4:
                    this._vScroll.LargeChange = 11;
                    break;
            }
            SetHorizontalExtent();
            // -2 is neither the scroll value nor one step from it, because the value is never
            // negative. The direct call below therefore always takes the full rebuild branch.
            this._oldScrollValue = -2;
            vScrollcroll_ValueChanged(null, null);
        }

        /// <summary>
        /// Increases the horizontal extent of the fileText object with regards to the maximal width of 
        /// the lines. 
        /// </summary>
        private void SetHorizontalExtent() {
            // _maxLength is read under the mutex because the loader thread updates it.
            _dataMutex.WaitOne();
            int length = _maxLength;
            _dataMutex.ReleaseMutex();
            double mod = 0;
            // Width is _maxLength times a per-character factor that depends on size and boldness;
            // for example, 60 characters in bold 10 point gives 540.
            if (_style == FontStyle.Bold) {
                switch (this._size.SelectedIndex) {
                    case 0:
                        mod = 4.5;
                        break;
                    case 1:
                        mod = 7.5;
                        break;
                    case 2:
                        mod = 9.0;
                        break;
                    case 3:
                        mod = 10.0;
                        break;
                    case 4:
                        mod = 12.0;
                        break;
                }
            } else {
                switch (this._size.SelectedIndex) {
                    case 0:
                        mod = 4.0;
                        break;
                    case 1:
                        mod = 7.0;
                        break;
                    case 2:
                        mod = 8.5;
                        break;
                    case 3:
                        mod = 9.5;
                        break;
                    case 4:
                        mod = 11.5;
                        break;
                }
            }
            _fileText.Columns[0].Width = (int) (((double) length)*mod);
        }

        /// <summary>
        /// Registers the mouse down for the switch between bold and regular
        /// </summary>
        /// <param name="e">Parameter that might be of use</param>
        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            // The click area is the 16×16 icon at offsets 180 and 276 from _referencePt, edges
            // included.
            if (e.X >= _referencePt.X+180 && e.X <= _referencePt.X+196 && e.Y >= _referencePt.Y+276 && e.Y <= _referencePt.Y+292) {
                if (_style == FontStyle.Bold) {
                    _style = FontStyle.Regular;
                } else {
                    _style = FontStyle.Bold;
                }
                // Column width and font are recomputed for the new style, and only the icon's area
                // is repainted.
                SetHorizontalExtent();
                Invalidate(new Rectangle(_referencePt.X+180, _referencePt.Y+276, 16, 16));
                _fileText.Font = new Font("Courier New", this.GetFontSize(), _style);
                _fileText.Invalidate();
                _fileText.Update();
                this.Update();
            }
        }

        /// <summary>
        /// Function that runs in another thread. Just loads the content of a file by calling another
        /// function. Then after the loading of the file is done, then informs that the thread is 
        /// ready to be killed. It also sets a flag to tell that it has been killed. 
        /// </summary>
        private void FetchDataThread() {
            // Runs on the loader thread; setting the done flag and clearing the thread reference
            // happen together under the mutex, after loading ends for any reason.
            LoadFile();
            _dataMutex.WaitOne();
            _dataThreadKilled = true;
            _dataThread = null;
            _dataMutex.ReleaseMutex();
        }
    }
}
