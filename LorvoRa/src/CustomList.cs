/*
 * Draws a scrollable grid of ListViewItem rows. The column widths come from a hidden ListView's
 * column collection. Rows can have alternating colors, column and row lines, per-row images, and a
 * first column that stays fixed while the rest scroll horizontally. OnDrawItem paints each row's
 * sub-items at the column offsets minus the scroll position, then repaints the locked column on
 * top and draws the separators. A held left button drives a timer: it raises ShowListPopup with
 * show false, draws a growing red circle on each tick, and raises it with show true once the tick
 * threshold is reached, while an early release cancels and erases the circle. Lock, resize and
 * sort requests arrive as ColumnEventArgs and update widths, scrollbars or item order before
 * repainting.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
 
 
namespace LorvoRa {
    /// <summary>
    /// Owner-drawn list with columns, an optional locked first column and
    /// press-and-hold popups.
    /// </summary>
    public class CustomList : BaseList
    {
        /// <summary>
        /// Pixels added to each row's left edge before its text and images are drawn.
        /// </summary>
        private const int _DRAW_OFFSET = 4;
        public delegate void CustomListEvent(int scrollPos);
        /// <summary>
        /// The item is null for a right press on empty space. The flag is false for the preliminary
        /// call on mouse down and true when the popup or menu should actually be shown.
        /// </summary>
        public delegate void CustomListPopupEvent(ListViewItem item, Point loc, bool show);
 
        /// <summary>
        /// Event sent when the user scrolls the list horizontally.
        /// </summary>
        public event CustomListEvent HorizontalScroll;
        public event CustomListPopupEvent ShowListPopup;
        public event CustomListPopupEvent ItemRightClick;
        public event CustomListPopupEvent ItemClick;
 
        /// <summary>
        /// Replaced by a new instance each time a row image is drawn; outside the full framework it
        /// gets a color key taken from the image's top-left pixel.
        /// </summary>
        private ImageAttributes _imageAttr = new ImageAttributes();
 
        /// <summary>
        /// Never made visible; it only owns the ColumnHeaderCollection exposed by Columns, so
        /// column widths are kept without showing a header control.
        /// </summary>
        private ListView _listView = new ListView();
 
        private ImageList _imageList;
 
        /// <summary>
        /// Returns or sets the index of the column to put the image in.  Default
        /// already is column 0.
        /// </summary>
        public int ImageColumn
        {
            get { return _imageColumn; }
            set
            {
                // Only stores the index, which rows read on their next paint. An index at or
                // beyond Columns.Count means no image is drawn, because the draw loop only visits
                // indices below the column count.
                _imageColumn = value;
            }
        }
 
        /// <summary>
        /// Even row color.
        /// </summary>
        public Color RowColorEven
        {
            get { return _rowColorEven; }
            set { _rowColorEven = value; }
        }
        /// <summary>
        /// Odd row color.
        /// </summary>
        public Color RowColorOdd
        {
            get { return _rowColorOdd; }
            set { _rowColorOdd = value; }
        }
        /// <summary>
        /// Sets up the number of columns and their widths.
        /// </summary>
        public ListView.ColumnHeaderCollection Columns
        {
            // These widths drive HorizontalExtent, every cell's left offset and the column line
            // positions.
            get { return _listView.Columns; }
        }
        public int LockedColumnWidth
        {
            set
            {
                // The width is copied into _lockedColumnWidth2, which sizes the area blanked under
                // the locked column, and into _lockedColumnWidth, the x below which column lines
                // are skipped. Scrollbars are recomputed only on a real change, so the repeated
                // sets of 0 from DrawColumnLines do nothing.
                if (_lockedColumnWidth2 != value)
                {
                    _lockedColumnWidth2 = value;
                    _lockedColumnWidth = value;
                    AdjustScrollbars(HorizontalExtent);
                }
            }
        }
        /// <summary>
        /// If true, the first column will not scroll when dragging horizontally.
        /// </summary>
        public bool LockColumn
        {
            get { return _lockColumn; }
            set
            {
                _lockColumn = value;
                // Locking copies the first column's current width; with no columns, or when
                // unlocking, a width of 0 means no area is held back.
                if (_lockColumn && Columns.Count > 0)
                {
                    LockedColumnWidth = Columns[0].Width;
                }
                else
                {
                    LockedColumnWidth = 0;
                }
            }
        }
        public int HorizontalExtent
        {
            get
            {
                // Scrollable width is the sum of all column widths, skipping column 0 when it is
                // locked because that column never scrolls. Example: widths 50, 80 and 60 give 190
                // unlocked and 140 locked.
                int i;
                int width = 0;
                for (i = 0; i < Columns.Count; ++i)
                {
                    if (i == 0 && _lockColumn)
                        continue;
                    width = width + Columns[i].Width;
                }
                return width;
            }
        }
        /// <summary>
        /// True if we want the lines between columns drawn.
        /// </summary>
        public bool ShowColumnLines
        {
            get { return _showColumnLines; }
            set { _showColumnLines = value; }
        }
        /// <summary>
        /// True if we want the lines between rows drawn.
        /// </summary>
        public bool ShowRowLines
        {
            get { return _showRowLines; }
            set { _showRowLines = value; }
        }
        /// <summary>
        /// Image list for the bmps to be shown with items
        /// </summary>
        public ImageList ImageList
        {
            get { return _imageList; }
            set { _imageList = value; }
        }
        /// <summary>
        /// True if the extender column is expanding.
        /// </summary>
        public bool ColumnExpanding
        {
            get { return _columnExpanding; }
            set
            {
                _columnExpanding = value;
                // Only setting true repaints; OnPaint then draws the resize guide once and clears
                // the flag, so each new guide needs another set.
                if (_columnExpanding == true)
                    Invalidate();
            }
        }
        /// <summary>
        /// Value between the index where the column resize extender box.
        /// </summary>
        public int ExpandLocation
        {
            // X coordinate, in client pixels, where OnPaint draws the black vertical guide while
            // ColumnExpanding is true.
            get { return _expandLocation; }
            set { _expandLocation = value; }
        }
        /// <summary>
        /// Font
        /// </summary>
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                Graphics g;
                g = CreateGraphics();
                // On the full framework the row height grows to the measured height of "A" minus 2
                // but never shrinks below its current value; otherwise it is fixed at 16. The
                // Graphics exists only for this measurement.
                if (BaseGlobals.FullFramework)
                    ItemHeight = Math.Max((int)(g.MeasureString("A", base.Font).Height) - 2, ItemHeight);
                else 
                    ItemHeight = 16;
 
                g.Dispose();
            }
        }
        /// <summary>
        /// Split the last column into sub columns of the same width.
        /// </summary>
        public bool SubSplitColumn
        {
            // When true and a row has more sub-items than there are columns, the last column draws
            // its own sub-item and every remaining one side by side, SubSplitWidth pixels apart,
            // without truncation.
            get { return _subSplitColumn; }
            set { _subSplitColumn = value; }
        }
        /// <summary>
        /// Set the width of the sub columns.
        /// </summary>
        public int SubSplitWidth
        {
            get { return _subSplitWidth; }
            set { _subSplitWidth = value; }
        }
        /// <summary>
        /// Number of timer ticks a mouse button must be held before the popup is shown.
        /// </summary>
        public int POPUPTIMER_TICKS
        {
            // With the default of 5 the first tick comes after 200 ms and each later one after 100
            // ms, so the popup appears about 700 ms after the press. With 0, the first tick shows
            // it at once, and OnMouseUp also shows it on release.
            get { return _TIMER_TICK; }
            set { _TIMER_TICK = value; }
        }
 
        private Timer _timer = new Timer();
        private bool _showRowLines;
        private bool _showColumnLines;
        private bool _lockColumn;
        private int _lockedColumnWidth2;
        private bool _columnExpanding;
        private int _expandLocation;
        /// <summary>
        /// Ticks counted since the current left press; reset on release.
        /// </summary>
        private int _timerTick;
        private int _TIMER_TICK = 5;
        /// <summary>
        /// Press position used as the corner of the progress circle and as the point passed to
        /// click events.
        /// </summary>
        private Point _mousePoint;
        /// <summary>
        /// Bounds of the last circle drawn; inflated and invalidated on release to erase it.
        /// </summary>
        private Rectangle _timerRect;
        private Color _rowColorEven;
        private Color _rowColorOdd;
        private bool _subSplitColumn;
        private int _subSplitWidth;
        private int _imageColumn;
        /// <summary>
        /// Row selected at mouse down; mouse up compares against it, so a click or a release popup
        /// happens only when the selection stayed on that row.
        /// </summary>
        private int _mouseClickedOn;
        private Rectangle _selectedItemBounds;
 
        public CustomList()
        {
            ShowVScrollbar = true;
            ShowHScrollbar = true;
            ForeColor = Color.Black;
            ItemHeight = 11;
            // Hooking the tick handler once here means a press only has to set the interval and
            // enable the timer.
            _timer.Tick += new EventHandler(this.timerTickExpired);
            _listView.Visible = false;
            _rowColorEven = Color.White;
            _rowColorOdd = Color.White;
            BackColor = Color.White;
        }
 
        protected override void OnPaint(PaintEventArgs e)
        {
            // Refreshing the scroll range from the current column widths before the base paint
            // keeps it in step with resizes and locking.
            HorizontalScrollExtent = HorizontalExtent;
            base.OnPaint(e);
            DrawColumnLines(e.Graphics);
            if (_columnExpanding)
            {
                Rectangle r;
                r = e.ClipRectangle;
                // The guide spans the clip rectangle and is drawn once; clearing the flag makes
                // the next paint drop it.
                BaseGlobals.DrawLine(e.Graphics, Color.Black, _expandLocation, r.Top, _expandLocation, r.Height, false);
                _columnExpanding = false;
            }
        }
 
        /// <summary>
        /// Finish drawing by drawing these stuff on top of the OnDrawItem stuff.
        /// </summary>
        /// <param name="g"></param>
        protected override void CompleteDrawing(Graphics g)
        {
            // Column lines go last, over the whole control, so row backgrounds painted in
            // OnDrawItem do not hide them.
            base.CompleteDrawing(g);
            DrawColumnLines(g);
        }
 
        /// <summary>
        /// Called when the user clicks the list.  Starts a timer if we are setting up a
        /// popup menu for editing.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // After the base handler runs, presses to the right of the horizontal scrollbar's end
            // are ignored.
            if (_hScroll != null && _hScroll.Visible == true && e.X >= _hScroll.Width + _hScroll.Left)
                return;
            // With no selected row, only a right press does anything: it raises ItemRightClick
            // with a null item and show false.
            if (_selectedIndex == -1)
            {
                if ((int)e.Button == (int)MouseButtons.Right)
                {
                    _mousePoint = new Point(e.X, e.Y);
                    ItemRightClick(null, _mousePoint, false);
                }
                return;
            }
            _mouseClickedOn = _selectedIndex;
            if ((int)e.Button == (int)MouseButtons.Left)
            {
                Point p = new Point();
                Point loc = Location;
                p = new Point(loc.X + 20, Location.Y);
                // Popup Y sits one row below the selected row when that row is in the upper half
                // of the control; otherwise it is placed higher. Example: ItemHeight 12, Height
                // 120: row 2 from the top gives 24 ≤ 60, so Y is 36; row 7 gives 84 > 60, so Y is
                // 96 − 72 = 24.
                if ((_selectedIndex - _topIndex) * ItemHeight > Height / 2)
                    p.Y = (_selectedIndex + 1 - _topIndex) * ItemHeight - (Height / 2 + ItemHeight);
                else
                    p.Y = (_selectedIndex - _topIndex) * ItemHeight + ItemHeight;
                // This first call passes show false so a listener can prepare for the row; the
                // timer then starts with a 200 ms first interval, and timerTickExpired shortens
                // later ones.
                if (ShowListPopup != null && _selectedIndex < Items.Count && _selectedIndex >= 0)
                    ShowListPopup((ListViewItem)Items[_selectedIndex], p, false);
                _mousePoint = new Point(e.X, e.Y);
                _timerTick = 0;
                _timer.Interval = 200;
                _timer.Enabled = true;
            }
            else if((int)e.Button == (int)MouseButtons.Right)
            {
                // A right press on a valid row raises ItemRightClick with show true at the press
                // position.
                if (_selectedIndex >= 0 && _selectedIndex < Items.Count)
                {
                    _mousePoint = new Point(e.X, e.Y);
                    ItemRightClick((ListViewItem)Items[_selectedIndex], _mousePoint, true);
                }
            }
        }
 
        /// <summary>
        /// Called when the user releases a mouse button over the list.  Stope and clear the
        /// timer.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // ItemClick fires only for a left release on the row that was selected at the press.
            // SelectItem is set afterwards only if the index is still in range, since the handler
            // may have changed the items.
            if ((int)e.Button == (int)MouseButtons.Left && Items.Count > 0 && _selectedIndex == _mouseClickedOn && ItemClick != null)
            {
                ItemClick((ListViewItem)Items[_selectedIndex], new Point(e.X, e.Y), true);
                if (Items.Count > _selectedIndex && _selectedIndex >= 0)
                    SelectItem = true;
            }
 
            // With POPUPTIMER_TICKS at 0, release shows the popup at the same position rule as
            // mouse down. Otherwise release cancels the hold: the timer stops, the count resets,
            // and the last circle's area, grown 2 pixels on each side to cover the pen, is
            // repainted.
            if (_TIMER_TICK == 0 && _selectedIndex == _mouseClickedOn)
            {
                _timer.Enabled = false;
                Point p = new Point();
                Point loc = Location;
                p = new Point(loc.X + 20, Location.Y);
                if ((_selectedIndex - _topIndex) * ItemHeight > Height / 2)
                    p.Y = (_selectedIndex + 1 - _topIndex) * ItemHeight - (Height / 2 + ItemHeight);
                else
                    p.Y = (_selectedIndex - _topIndex) * ItemHeight + ItemHeight;
                if (ShowListPopup != null)
                    ShowListPopup((ListViewItem)Items[_selectedIndex], p, true);
            }
            else
            {
                _timer.Enabled = false;
                _timerTick = 0;
                _timerRect.Inflate(2, 2);
                Invalidate(_timerRect);
            }
        }
 
        /// <summary>
        /// This is called when then control paints a line of text or column value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnDrawItem(object sender, DrawItemEventArgs e)
        {
            //Called for each item in the list.  Need to move left edge right by
            // _DRAW_OFFSET.
            if (Items.Count < e.Index || e.Index < 0)
                return;
            Color brush;
            Rectangle r;
            r = e.Bounds;
            // Text and images start _DRAW_OFFSET pixels in from the row's left edge.
            r.X += _DRAW_OFFSET;
            Color backColor;
            backColor = SystemColors.Highlight;
            // A selected row uses the system highlight and records its bounds in
            // _selectedItemBounds. Other rows use RowColorEven for even indices and RowColorOdd
            // for odd ones.
            if (e.State == DrawItemState.Selected)
            {
                e.DrawBackground();
                brush = SystemColors.HighlightText;
                _selectedItemBounds = e.Bounds;
            }
            else
            {
                if (e.Index % 2 == 0)
                    backColor = _rowColorEven;
                else
                    backColor = _rowColorOdd;
                e.DrawBackground(backColor);
                brush = ForeColor;
            }
            // An index equal to Items.Count gets a background but no content.
            if (e.Index >= Items.Count)
                return;
            // The bottom border is highlight for the selected row, light gray when row lines are
            // on, and otherwise the row's own background.
            if (e.State == DrawItemState.Selected)
                BaseGlobals.DrawLine(e.Graphics, SystemColors.Highlight, 1, e.Bounds.Bottom, e.Bounds.Width, e.Bounds.Bottom, false);
            else if(_showRowLines)
                BaseGlobals.DrawLine(e.Graphics, Color.LightGray, 1, e.Bounds.Bottom, e.Bounds.Width, e.Bounds.Bottom, false);
            else
                // Done this way so there is no redraw problem when the item is clicked.
                BaseGlobals.DrawLine(e.Graphics, backColor, 1, e.Bounds.Bottom, e.Bounds.Width, e.Bounds.Bottom, false);
            ListViewItem c = (ListViewItem)Items[e.Index];
            if (c.SubItems != null)
            {
                Rectangle cr;
                int width, height;
 
                int i;
                int left;
                int top, right;
                int index;
 
                Image img;
 
                left = r.X;
                top = r.Y;
                // On the full framework, rows under 12 pixels high draw their text one pixel
                // lower.
                if (BaseGlobals.FullFramework && r.Height < 12)
                    top = top + 1;
 
 
                height = r.Height;
                // Each cell gets its column width minus 4. The loop stops at whichever runs out
                // first, sub-items or columns, so extra sub-items show only through
                // SubSplitColumn.
                for (index = 0; index < c.SubItems.Count && index < Columns.Count; )
                {
                    width = Columns[index].Width - 4;
 
                    // Draw the icon for the row if the icon is showing.
                    if (c.ImageIndex > -1 && _imageColumn == index)
                    {
                        // _imageList is read without a check, so it must be set whenever an item
                        // has an ImageIndex above -1.
                        img = _imageList.Images[c.ImageIndex];
 
                        if (img != null)
                        {
                            _imageAttr = new ImageAttributes();
 
                            if (!BaseGlobals.FullFramework)
                                _imageAttr.SetColorKey(BackgroundImageColor(img), BackgroundImageColor(img));
                            // Centers the image vertically; a row of height 11 with a 9-pixel
                            // image puts it at top + 2.
                            int imageTop = (r.Height - img.Height) / 2 + top + 1;
                            Rectangle adjRect = new Rectangle(left - 2 - HScrollPos, imageTop, img.Width, img.Height);
                            right = img.Width;
                            if (right > width)
                            {
                                right = width;
                                adjRect.Width = right;
                            }
                            BaseGlobals.DrawImage(e.Graphics, img, adjRect.X, adjRect.Y, false);
                            // Text after the image starts img.Width further right and loses that
                            // much width.
                            left = left + img.Width;
                            width -= img.Width;
                        }
                    }
                    cr = new Rectangle(left, top, width, height);
                    // When locked, column 0 stays in place and every other cell shifts left by the
                    // scroll position.
                    if (index != 0 || !_lockColumn)
                        cr.X -= HScrollPos;
                    string adjText = AdjustViewableText(c.SubItems[index].Text, width, e.Graphics);
                    // Sub-splitting applies only in the last column and only when sub-items remain
                    // beyond it; those texts are drawn in full at SubSplitWidth steps.
                    if (_subSplitColumn && index + 1 == Columns.Count && index + 1 < c.SubItems.Count)
                    {
                        // Fit the sub items into this last column.
                        for (i = index; i < c.SubItems.Count; ++i)
                        {
                            BaseGlobals.DrawString(e.Graphics, c.SubItems[i].Text, e.Font, brush, cr.X, cr.Y, false);
                            cr.X += _subSplitWidth;
                        }
                    }
                    else
                    {
                        BaseGlobals.DrawString(e.Graphics, adjText, e.Font, brush, cr.X, cr.Y, false);
                    }
 
                    // The next cell starts the width plus the 4 reserved pixels further right,
                    // passed through BaseGlobals.MultiAdjust.
                    left = left + BaseGlobals.MultiAdjust(width+4, true, true);
                    ++index;
                }
            }
            // When locked and scrolled, scrolled cells may have slid under column 0. Its area is
            // filled with the row background, and its image and Text are redrawn unscrolled on
            // top.
            if (_lockColumn && HScrollPos > 0)
            {
                BaseGlobals.FillRectangle(e.Graphics, backColor, new Rectangle(e.Bounds.X, e.Bounds.Y + 1, _lockedColumnWidth2, e.Bounds.Height), false);
 
                int width;
                int height;
 
                int left;
                int top;
 
                Image img;
 
                width = Columns[0].Width - 4;
                left = r.X;
                top = r.Y;
                height = r.Height + 1;
                if (BaseGlobals.FullFramework && r.Height < 12)
                    top = top + 1;
 
                if (c.ImageIndex > -1 && _imageColumn == 0)
                {
                    img = _imageList.Images[c.ImageIndex];
                    if (img != null)
                    {
                        _imageAttr = new ImageAttributes();
                        if (!BaseGlobals.FullFramework)
                            _imageAttr.SetColorKey(BackgroundImageColor(img), BackgroundImageColor(img));
                        int imageTop = (r.Height - img.Height) / 2 + top + 1;
                        Rectangle adjRect = new Rectangle(left - 2, imageTop, img.Width, img.Height);
                        int right = img.Width;
                        if (right > width)
                        {
                            right = width;
                            adjRect.Width = right;
                        }
                        BaseGlobals.DrawImage(e.Graphics, img, adjRect.X, adjRect.Y, false);
                        // Unlike the scrolling pass, the image width here goes through MultiAdjust
                        // before moving the text start.
                        left = left + BaseGlobals.MultiAdjust(img.Width, true, true);
                        width = width - BaseGlobals.MultiAdjust(img.Width, true, true);
                    }
                }
 
                string adjText = AdjustViewableText(c.Text, width, e.Graphics);
                // r's top changes here for short rows, and the column-line call below reads r.Top,
                // so those lines shift with it.
                r.Width = _lockedColumnWidth2;
                if (r.Height < 12)
                    r.Y = r.Y + 1;
                Rectangle cr;
                cr = new Rectangle(left, top, width, height);
                BaseGlobals.DrawString(e.Graphics, adjText, e.Font, brush, cr.X, cr.Y, false);
            }
            // Redraws the column lines only over this row's strip, since the row background just
            // painted over them.
            DrawColumnLines(r.Top + 1, r.Height, e.Graphics);
 
            base.OnDrawItem(sender, e);
        }
 
        /// <summary>
        /// Raise the HorizontalScroll event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void hScrollcroll_ValueChanged(object sender, EventArgs e)
        {
            // Listeners get the new scroll position before the base handler processes the change.
            if (HorizontalScroll != null)
                HorizontalScroll(HScrollPos);
            base.hScrollcroll_ValueChanged(sender, e);
        }
 
        /// <summary>
        /// Sets the size of the list to fit the number of rows plus the space used by the 
        /// border.
        /// </summary>
        /// <param name="count"></param>
        public int SetRowCount(int count)
        {
            // Each row takes ItemHeight + 1 pixels, less 1 for the last separator, plus
            // HSCROLLHEIGHT + 1 when the horizontal bar shows. Example: 5 rows at 11 give 59
            // without the bar. The value returned is the new Height minus 2.
            Height = (count * (ItemHeight + 1)) - 1;
            if (ShowHScrollbar)
                Height += HSCROLLHEIGHT + 1;
            return Height - 2;
        }
        /// <summary>
        /// Method called when the timer delay expires; thus, meaning a mouse button
        /// was held down.
        /// </summary>
        public void timerTickExpired(object sender, EventArgs e)
        {
            // If we have not waited long enough.
            if (_timerTick < _TIMER_TICK)
            {
                // Below the threshold, each tick draws a red circle whose side grows by 2 per tick
                // before MultiAdjust, placed up and to the left of the press point. It then rearms
                // the timer at 100 ms.
                ++_timerTick;
                int size = BaseGlobals.MultiAdjust(_timerTick * 2, true, true);
                Graphics g;
                g = CreateGraphics();
                _timerRect = new Rectangle((int)(_mousePoint.X - size), (int)(_mousePoint.Y - size),
                    (int)(size), (int)(size));
                g.DrawEllipse(new Pen(Color.Red), _timerRect);
                g.Dispose();
                _timer.Interval = 100;
                _timer.Enabled = true;
            }
            else if (_selectedIndex >= 0 && _selectedIndex < Items.Count)
            {
                // Stop since we reached the threshold.
                _timer.Enabled = false;
                Point p = new Point();
                Point loc = Location;
                p = new Point(loc.X + 20, Location.Y);
                if ((_selectedIndex - _topIndex) * ItemHeight > Height / 2)
                    p.Y = (_selectedIndex + 1 - _topIndex) * ItemHeight - (Height / 2 + ItemHeight);
                else
                    p.Y = (_selectedIndex - _topIndex) * ItemHeight + ItemHeight;
                ShowListPopup((ListViewItem)Items[_selectedIndex], p, true);
            }
        }
 
        /// <summary>
        /// Copies the image into a temporary Bitmap and returns its top-left pixel, which is used
        /// as the transparent key color.
        /// </summary>
        private Color BackgroundImageColor(Image image)
        {
            Bitmap bitmap = new Bitmap(image);
            Color color = bitmap.GetPixel(0, 0);
            bitmap.Dispose();
            return color;
        }
 
        /// <summary>
        /// Draw the lines between columns to mimic a spreadsheet format.
        /// </summary>
        /// <param name="g"></param>
        private void DrawColumnLines(Graphics g)
        {
            int i;
            int width = 0;
            int position = 0;
            // Column i's separator x is the running sum of widths through i, minus the scroll
            // position unless it is the locked first column. Lines left of the locked width are
            // skipped, and the locked column gets a dark gray border one pixel inside its right
            // edge. Example: widths 50 and 80, locked, scroll 30: border at 49, the next line at
            // 100.
            for (i = 0; i < Columns.Count; ++i)
            {
                width = width + BaseGlobals.MultiAdjust(Columns[i].Width, true, true);
                position = width;
                if (i != 0 || !_lockColumn)
                    position -= HScrollPos;
                if (!_lockColumn)
                    LockedColumnWidth = 0;
                if (_showColumnLines && position >= _lockedColumnWidth)
                {
                    BaseGlobals.DrawLine(g, Color.LightGray, position, 1, position, Height - 2, false);
                }
                if (i == 0 && _lockColumn)
                    BaseGlobals.DrawLine(g, Color.DarkGray, position - 1, 1, position - 1, Height - 2, false);
            }
        }
 
        /// <summary>
        /// This is an optimization to draw the column lines for the row we are in instead
        /// of for the whole control.
        /// </summary>
        /// <param name="top"></param>
        /// <param name="height"></param>
        /// <param name="g"></param>
        private void DrawColumnLines(int top, int height, Graphics g)
        {
            int i;
            int width = 0;
            int position = 0;
            // Same positions and skipping rules as the whole-control version, limited to one row's
            // vertical range.
            for (i = 0; i < Columns.Count; ++i)
            {
                width = width + BaseGlobals.MultiAdjust(Columns[i].Width, true, true);
                position = width;
                if (i != 0 || !_lockColumn)
                    position -= HScrollPos;
                if (!_lockColumn)
                    LockedColumnWidth = 0;
                if (_showColumnLines && position >= _lockedColumnWidth)
                {
                    BaseGlobals.DrawLine(g, Color.LightGray, position, top, position, height, false);
                }
                if (i == 0 && _lockColumn)
                {
                    BaseGlobals.DrawLine(g, Color.DarkGray, position - 1, top, position - 1, height, false);
                }
            }
        }
        /// <summary>
        /// Adjust the passes text to fit in the pass width.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="width"></param>
        /// <param name="g"></param>
        /// <returns></returns>
        private string AdjustViewableText(string text, int width, Graphics g)
        {
            // An empty string is returned as is.
            if (text.Length == 0)
                return text;
            int i;
            SizeF size;
            size = g.MeasureString(text, Font);
            i = (int)size.Width;   // Calculate width past right boundary.
            // The first pass turns the last three characters into "..."; later passes drop one
            // real character each. The loop stops once the text fits or is 4 characters or fewer.
            // Example: "Example" goes to "Exam...", "Exa...", "Ex..." and then "E...". Text that
            // already ends in "..." is treated as truncated.
            while (i >= width)
            {
                if (text.EndsWith("..."))
                    text = text.Substring(0, text.Length - 4) + "...";
                else
                {
                    if (text.Length <= 4)
                        text = text.Substring(0, 1) + "...";
                    else
                        text = text.Substring(0, text.Length - 3) + "...";
                }
 
                i = (int)(g.MeasureString(text, Font).Width);
                if (text.Length <= 4)
                    break;
            }
            return text;
        }
        /// <summary>
        /// Calls when the user locks/unlocks a column.
        /// </summary>
        /// <param name="e"></param>
        public void ColumnLocked(ColumnEventArgs e)
        {
            // LockColumn already resets the locked width and scrollbars; the horizontal bar is
            // then refit and the control repainted.
            LockColumn = e.ColumnLocked;
            AdjustHScrollbar(HorizontalExtent);
            Invalidate();
        }
        /// <summary>
        /// Called when the user resizes any of the columns.
        /// </summary>
        /// <param name="e"></param>
        public void ColumnResized(ColumnEventArgs e)
        {
            // A new width for column 0 also becomes the locked width, even when unlocked; the next
            // paint of the column lines sets it back to 0 in that case.
            Columns[e.ColumnIndex].Width = e.ColumnWidth;
            if (e.ColumnIndex == 0)
            {
                LockedColumnWidth = e.ColumnWidth;
                AdjustHScrollbar(HorizontalExtent);
            }
            AdjustScrollbars(HorizontalExtent);
 
            Invalidate();
        }
        /// <summary>
        /// Called when a column is clicked.
        /// </summary>
        /// <param name="e"></param>
        public void ColumnSorted(ColumnEventArgs e)
        {
            int count;
            int index = 0;
            count = Items.Count;
 
            ArrayList list;
            list = new ArrayList();
            SortWrapper wrapper;
 
            // Each item is wrapped with the clicked column index. The wrappers are sorted on that
            // sub-item's text, and the items are re-added in order. Every item needs a sub-item at
            // that index, because the comparer reads it directly.
            for (index = 0; index < count; ++index)
            {
                list.Add(new SortWrapper((ListViewItem)Items[index], e.ColumnIndex));
            }
            list.Sort(0, list.Count, new SortWrapper.SortComparer(e.SortAscending));
            Items.Clear();
            for (index = 0; index < count; ++index)
            {
                wrapper = (SortWrapper)list[index];
                Items.Add(wrapper._sortItem);
            }
            Invalidate();
        }
 
    }
}
