using System;
using System.Drawing;
using System.Windows.Forms;
namespace LorvoRa
{
  public class DeviceView : Control
  {
    #region lists
    public enum ClickType
    {
      /// <summary>
      /// Undefined Click
      /// </summary>
      undefined=0,
      /// <summary>
      /// Click in header above column (mouseover to view applicable columns)
      /// </summary>
      header=1,
      /// <summary>
      /// Click on left scroll arrow in header
      /// </summary>
      scrollLeft=2,
      /// <summary>
      /// Click on right scroll arrow in header
      /// </summary>
      scrollRight=3,
      /// <summary>
      /// Click on scroll drag
      /// </summary>
      drag=4,
      /// <summary>
      /// Click on row
      /// </summary>
      row=5
    }
    #endregion lists
    #region structs
    /// <summary>
    /// Column Definition
    /// </summary>
    public struct ColumnStruct
    {
      /// <summary>
      /// list of strings in column, for lack of better term
      /// </summary>
      public System.Collections.ArrayList _strings;
      /// <summary>
      /// true= draggable, set on column width drag,
      /// </summary>
      public bool _draggable;
      /// <summary>
      /// true= enabled, default=true
      /// </summary>
      public bool _enabled;
      /// <summary>
      /// true= has header, up to columns definition
      /// </summary>
      public bool _hasHeader;
      /// <summary>
      /// true= scrollable, set on extendable string lengths for particular column
      /// </summary>
      public bool _scrollable;
      /// <summary>
      /// true= row selectable
      /// </summary>
      public bool _selectable;
      /// <summary>
      /// true= scrolling right
      /// </summary>
      public bool _rScrollPress;
      /// <summary>
      /// true= scrolling left
      /// </summary>
      public bool _lScrollPress;
      /// <summary>
      /// true= dragging this column
      /// </summary>
      public bool _dragPress;
      /// <summary>
      /// scroll position on extended string
      /// </summary>
      public int _scrollPosition;
      /// <summary>
      /// width of column
      /// </summary>
      public int _width;
      /// <summary>
      /// string of column header
      /// </summary>
      public string _title;
      /// <summary>
      /// constructs new column
      /// </summary>
      /// <param name="width">width of column</param>
      public ColumnStruct(int width) 
      {
        // Each column gets its own list. A default(ColumnStruct) leaves _strings null, which later
        // calls to Count would not survive.
        _strings = new System.Collections.ArrayList();
        _draggable = false;
        _enabled = true;
        _hasHeader = false;
        _scrollable = false;
        _selectable = false;
        _rScrollPress = false;
        _lScrollPress = false;
        _dragPress = false;
        _width = width;
        _title = "Column";
        _scrollPosition = 0;
      }
    }
    /// <summary>
    /// Mouse Click data
    /// </summary>
    public struct ClickStruct
    {
      /// <summary>
      /// mouse click point
      /// </summary>
      public Point _point;
      /// <summary>
      /// column clicked on
      /// </summary>
      public int _column;
      /// <summary>
      /// row clicked on
      /// </summary>
      public int _row;
      /// <summary>
      /// type of click (eg: header, scrollright)
      /// </summary>
      public ClickType _type;
      /// <summary>
      /// creates a new ClickStruct
      /// </summary>
      /// <param name="pt">point of click</param>
      public ClickStruct(Point pt)
      {
        _point = pt;
        _column = -1;
        _row = -1;
        _type = ClickType.undefined;
      }
    }
    #endregion struct
		#region delegates
		public delegate void DeviceViewClickEvent(object sender, int column,int row, System.Collections.ArrayList details);
		#endregion delegates
		#region PrivateMembers
    /// <summary>
    /// bitmap containing paint information, so that less painting calls are made
    /// </summary>
    private Bitmap _bitmap;
    /// <summary>
    /// column holder
    /// </summary>
    private ColumnStruct[] _columns;
    /// <summary>
    /// current popup menu
    /// </summary>
    private ContextMenu _popupMenu;
    /// <summary>
    /// font of column row strings
    /// </summary>
    private Font _rowFont;
    /// <summary>
    /// font of column header titles
    /// </summary>
    private Font _titleFont;
    /// <summary>
    /// size of draggable column handle in far right of header portion
    /// </summary>
    private int _dragWidth;
    /// <summary>
    /// size of column header size
    /// </summary>
    private int _headerHeight;
    /// <summary>
    /// size of column row size
    /// </summary>
    private int _rowHeight;
    /// <summary>
    /// currently selected row
    /// </summary>
    private int _rowSelected;
    /// <summary>
    /// size of header scroll size
    /// </summary>
    private int _scrollArrowWidth;
    /// <summary>
    /// scrolling timer for long left/right scroll bar clicks
    /// </summary>
    private Timer _scrollTimer;
    /// <summary>
    /// vertical scrollbar
    /// </summary>
    private System.Windows.Forms.VScrollBar _vScroll;
		#endregion privatemembers

    #region events
    /// <summary>
    /// Event fired when a row is clicked on
    /// </summary>
    public event DeviceViewClickEvent RowClick;
    /// <summary>
    /// Event fired when row selection is changed by clicking on a new row
    /// </summary>
    public event DeviceViewClickEvent RowSelectedChange;
    #endregion events

    #region _constructors
    /// <summary>
    /// constructs a DeviceView with default settings
    /// </summary>
    public DeviceView()
    {
      // Starts as a 10 by 10 placeholder. The Width and Height setters grow it.
      _bitmap = new Bitmap(10, 10);
      TitleFont = new Font("Tahoma", 8, FontStyle.Bold);
      RowFont = new Font("Tahoma", 8, FontStyle.Bold);
      _scrollTimer = new Timer();
      _scrollTimer.Tick += new EventHandler(ScrollTimerTick);
      _rowSelected = -1;
      _vScroll = new System.Windows.Forms.VScrollBar();
      _vScroll.Visible = false;
      // These positions are taken while the control is still at its default size, so the Width and
      // Height setters must run before the scrollbar sits correctly.
      _vScroll.Left = this.Right - _vScroll.Width - 1;
      _vScroll.Height = this.Height - (_headerHeight) - 2;
      _vScroll.Top = _headerHeight + (1);
      _vScroll.ValueChanged += new EventHandler(VScrollValueChanged);
      this.Controls.Add(_vScroll);
      this.EnabledChanged+=new EventHandler(DeviceViewEnabledChanged);
    }
    /// <summary>
    /// constructs a new DeviceView using column definition array as a property
    /// </summary>
    /// <param name="columns">column definitions</param>
    public DeviceView(ColumnStruct[] columns)
    {
      _vScroll = new System.Windows.Forms.VScrollBar();
      _vScroll.Visible = false;
      _vScroll.Left = this.Right - _vScroll.Width - 1;
      _vScroll.Height = this.Height - (_headerHeight) - 2;
      _vScroll.Top = _headerHeight + (1);
      _vScroll.ValueChanged += new EventHandler(VScrollValueChanged);
      this.Controls.Add(_vScroll);
      // Columns is set before the fonts, so the scrollbar maximum exists before any measuring
      // runs.
      this.Columns = columns;
      TitleFont = new Font("Tahoma", 8, FontStyle.Bold);
      RowFont = new Font("Tahoma", 8, FontStyle.Bold);
      _bitmap = new Bitmap(10, 10);
      _rowSelected = -1;
      _scrollTimer = new Timer();
      _scrollTimer.Tick += new EventHandler(ScrollTimerTick);
      this.EnabledChanged+=new EventHandler(DeviceViewEnabledChanged);

    }
    #endregion _constructors
    #region _properties
    /// <summary>
    /// get/set column definitions
    /// </summary>
    public ColumnStruct[] Columns
    {
      get { return _columns; }
      set 
      {
        if(value.Length>0)
        {
          // The array is copied, but the structs hold the same ArrayList references, so string
          // lists stay shared with the caller. An empty array is ignored and the old columns are
          // kept.
          _columns = new ColumnStruct[value.Length];
          for (int i=0; i<value.Length; i++)
          {
            _columns[i]=value[i];
          }
          try
          {
            // This setter can run from the constructor before the scrollbar has a usable state, so
            // any failure here is swallowed.
            _vScroll.Maximum = _columns[0]._strings.Count;
          }
          catch {}
        }
      }
    }
    new public int Width
    {
      get { return base.Width; }
      set 
      {
        // The buffer bitmap tracks the control size. OnPaint draws into it and copies the clip
        // region, so it must be at least as large as the control.
        if(_bitmap.Width != value)
        {
          _bitmap = new Bitmap((int)(value),_bitmap.Height);
        }
        base.Width = value;
        // Keeps the vertical scrollbar pinned to the right edge after a resize.
        _vScroll.Left = this.Right - _vScroll.Width - 1;
      }
    }
		new public int Height
		{
			get { return base.Height; }
			set 
			{
				if(_bitmap.Height != value)
				{
					_bitmap = new Bitmap(_bitmap.Width,(int)(value));
				}
				base.Height = value;
				// The scrollbar spans from just below the header to the bottom, leaving 1 pixel of
				// border at each end.
				_vScroll.Height = this.Height - (_headerHeight) - 2;
				_vScroll.Top = _headerHeight + (1);
			}
		}
    /// <summary>
    /// PopupMenu displayed when a row is selected
    /// </summary>
    public ContextMenu PopupMenu
    {
      get { return _popupMenu; }
      set { _popupMenu = value; }
    }
    new public Rectangle Bounds
    {
      get { return base.Bounds; }
      set 
      {
        // Routed through the new Width and Height so the buffer bitmap and scrollbar are resized
        // too.
        this.Width=value.Width;
        this.Height=value.Height;
        this.Location = new Point(value.X, value.Y);
      }
    }
    /// <summary>
    /// get/set: index of current row of selection
    /// </summary>
    public int RowSelected
    {
      get { return _rowSelected; }
      set { _rowSelected=value; }
    }
    /// <summary>
    /// get/set: font of row strings
    /// </summary>
    public Font RowFont
    {
      get { return _rowFont; }
      set
      {
        // Row height is only re-measured when the size changes. A font with the same size but
        // another face replaces nothing.
        if(_rowFont ==null || _rowFont.Size != value.Size)
        {
          _rowFont = value;
          Graphics g = this.CreateGraphics();
          // Row height comes from a sample string with tall and descending letters, minus one
          // scaled pixel, rounded to the nearest integer.
          _rowHeight = (int)((g.MeasureString("Wljpqgfy",_rowFont).Height - (BaseGlobals.MultiAdjust(1, true, true)))+.5);
        }
      }
    }
    /// <summary>
    /// get/set: font of column header title
    /// </summary>
    public Font TitleFont
    {
      get { return _titleFont; }
      set
      {
        if(_titleFont ==null || _titleFont.Size != value.Size)
        {
          _titleFont=value;
          Graphics g = this.CreateGraphics();
          // Header height is the measured height of a sample string plus 1 pixel for the border
          // line. DrawColumns recomputes it on every paint.
          _headerHeight = (int)g.MeasureString("Wljpqgfy",_titleFont).Height+1;
          _scrollArrowWidth = BaseGlobals.MultiAdjust(8, true, true);
          _dragWidth = BaseGlobals.MultiAdjust(2, true, true)+2;
        }
      }
    }
    /// <summary>
    /// set: vScroll bar's large change, determines scrollbar visibility
    /// </summary>
    public int VScrollLargeChange
    {
      set 
      {
        _vScroll.LargeChange = value;
        // The scrollbar is shown only when the first column has more rows than one page. This
        // setter never hides it.
        if(_columns[0]._strings.Count>value)
          _vScroll.Visible=true;
      }
    }
    /// <summary>
    /// set whether to allow scrollbar to appear
    /// </summary>
    public bool AllowScrollBar
    {
      set 
      {
        if(_vScroll!=null)
        {
          _vScroll.Visible=value;
        }
      }
    }
    #endregion _properties
		#region _methods_and_functions

    /// <summary>
    /// clear all column data and unselects
    /// </summary>
    public void ClearAll()
    {
      RowSelected = -1;
      // Clears the strings only. The column definitions and widths stay in place.
      for(int col=0; col<_columns.Length;col++)
      {
        _columns[col]._strings.Clear();
      }
    }

    private void DeviceViewEnabledChanged(object sender, EventArgs e)
    {
      this.Refresh();
    }
    #region _paint_and_paint_support 

    /// <summary>
    /// paint eventhandler, painting handled in OnPaint
    /// </summary>
    /// <param name="e"></param>
    override protected void OnPaintBackground(PaintEventArgs e)
    {
    }
    /// <summary>
    /// Paint Event, draws columns into the buffer bitmap and copies it to the control
    /// </summary>
    /// <param name="e"></param>
    override protected void OnPaint(PaintEventArgs e)
    {
      Graphics g = Graphics.FromImage(_bitmap);
      PaintEventArgs np = new PaintEventArgs(g,e.ClipRectangle);
      if(Enabled)
        this.BackColor=SSMColors._ControlBackColor;
      else
        this.BackColor = SSMColors._ControlDisabledBackColor;
      g.Clear(this.BackColor);
      DrawColumns(g);
      Pen p = new Pen(Color.Black);
      g.DrawRectangle(p,new Rectangle(0,0,this.Width-1,this.Height-1));
      // Only the invalidated rectangle is copied from the buffer, at the same position.
      e.Graphics.DrawImage(_bitmap,e.ClipRectangle.X,e.ClipRectangle.Y,e.ClipRectangle,GraphicsUnit.Pixel);
      g.Dispose();
    }
    /// <summary>
    /// mouse down click event, used to determine which column was clicked on, fires off event in respective column
    /// </summary>
    /// <param name="e"></param>
    override protected void OnMouseDown(MouseEventArgs e)
    {
      if(Enabled==false)
        return;
      Focus();
      if(ContextMenu!=null)
        ContextMenu=null;
      ClickStruct cs;
      cs=MouseClick(new Point(e.X,e.Y));
      if(cs._type!=ClickType.header)
      {
        if(cs._type==ClickType.drag)
        {
          _columns[cs._column]._dragPress=true;
          Refresh();
        }
        else if(cs._type==ClickType.row)
        {
          if(_columns[cs._column]._selectable)
          {
            int oldindex = _rowSelected;
            _rowSelected=cs._row;
            System.Collections.ArrayList _details;
            _details = new System.Collections.ArrayList();
            for(int i=0; i<_columns.Length; i++)
            {
              string s="";
              // A column shorter than the selected row contributes nothing to the details.
              if(_columns[i]._strings.Count>_rowSelected)
              {
                s=(string)_columns[i]._strings[_rowSelected];
              }
              // Empty strings are left out of the details, so its positions need not line up with
              // column indices.
              if(s!="")
              {
                _details.Add(s);
              }
            }
            // A row with no text in any column is treated as no selection.
            if(_details.Count==0)
              _rowSelected=-1;
            if(RowClick!=null)
              RowClick(this, cs._column, _rowSelected,_details);
            // RowClick fires on every row click, but RowSelectedChange only fires when the index
            // actually changed.
            if(oldindex!=_rowSelected)
            {
              if(RowSelectedChange!=null)
                RowSelectedChange(this, cs._column, _rowSelected,_details);
            }
            Refresh();
            // The popup menu is attached only while a row is selected. It is detached at the start
            // of each mouse down.
            if(_rowSelected >-1)
              ContextMenu=PopupMenu;
          }
        }
        else if(cs._type==ClickType.scrollLeft)
        {
          _columns[cs._column]._lScrollPress=true;
          // Left scrolling only moves toward zero, and the position is clamped so it never becomes
          // positive.
          if(_columns[cs._column]._scrollPosition<0)
          {
            int pos = _columns[cs._column]._scrollPosition;
            pos += BaseGlobals.MultiAdjust(3, true, true);
            if(pos>0)
              pos=0;
            _columns[cs._column]._scrollPosition=pos;
          }
          Refresh();
          // The press itself steps once. The timer then repeats the step every 100 ms until mouse
          // up disables it.
          _scrollTimer.Interval=100;
          _scrollTimer.Enabled=true;
        }
        else if(cs._type==ClickType.scrollRight)
        {
          _columns[cs._column]._rScrollPress=true;
          // Right scrolling moves the text left by making the position more negative. The clamp
          // only bounds it at zero, not at the string's end.
          int pos = _columns[cs._column]._scrollPosition;
          pos-=BaseGlobals.MultiAdjust(3, true, true);
          if(pos>0)
            pos=0;
          _columns[cs._column]._scrollPosition=pos;
          Refresh();
          _scrollTimer.Interval=100;
          _scrollTimer.Enabled=true;
        }
      }
      base.OnMouseDown (e);
    }
    /// <summary>
    /// mouse move click event, used to capture draging event of draggable columns
    /// </summary>
    /// <param name="e"></param>
    override protected void OnMouseMove(MouseEventArgs e)
    {
      if(Enabled==false)
        return;
      for(int i=0; i<_columns.Length; i++)
      {
        if(_columns[i]._dragPress && this.Enabled)
        {
          int left=0;
          int j;
          // The column's left edge is the sum of the unscaled widths of all columns before it,
          // scaled afterwards.
          for(j=0;j<i;j++)
          {
            left+=_columns[j]._width;
          }
          int pos = LargestStringLength(_columns[i]._strings,_rowFont);
          left=BaseGlobals.MultiAdjust(left, true, true);
          // A drag is only accepted between the column's left edge and 3 pixels short of the
          // control's right edge.
          if(e.X>left && e.X<Width-3)
          {
            // Converts the pixel offset from the column's left edge back to an unscaled width by
            // dividing by zoom times DPI, rounded to the nearest unit. For example, an offset of
            // 150 at a combined factor of 1.5 stores a width of 100.
            int width = (int)(((float)(e.X-left)/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor))+.5);
            // Widths of 5 units or less are ignored, so a column can't be dragged to zero or
            // negative width.
            if(width>5)
            {
              // When the column is scrolled and the widened column would show past the end of its
              // longest string, the scroll position is pulled back so the text's right edge meets
              // the column's right edge.
              if(_columns[i]._scrollPosition<0 && BaseGlobals.MultiAdjust(_columns[i]._width, true, true) - _columns[i]._scrollPosition >= pos)
              {
                _columns[i]._scrollPosition = BaseGlobals.MultiAdjust(_columns[i]._width, true, true) - pos;
              }
              _columns[i]._width=width;
              Refresh();
              break;
            }
          }
        }
      }
      base.OnMouseMove (e);
    }
    /// <summary>
    /// on mouse up event, reduces left/rigth scroll header arrows to non-clicked state
    /// </summary>
    /// <param name="e"></param>
    override protected void OnMouseUp(MouseEventArgs e)
    {
      if(Enabled==false)
        return;
      // The repeat timer is stopped before clearing press flags, so no tick runs with a stale
      // press.
      _scrollTimer.Enabled=false;
      // Only the first pressed flag found is cleared, followed by a return. If none is set, the
      // control is refreshed once per column.
      for(int i=0; i<_columns.Length;i++)
      {
        if(_columns[i]._lScrollPress)
        {
          _columns[i]._lScrollPress=false;
          Refresh();
          return;
        }
        else if(_columns[i]._rScrollPress)
        {
          _columns[i]._rScrollPress=false;
          Refresh();
          return;
        }
        else if(_columns[i]._dragPress)
        {
          _columns[i]._dragPress=false;
          Refresh();
          return;
        }
        Refresh();
      }
    }
    /// <summary>
    /// finds which column was clicked
    /// </summary>
    /// <param name="pt"></param>
    /// <returns></returns>
    private ClickStruct MouseClick(Point pt)
    {
      ColumnStruct column = new ColumnStruct();
      ClickStruct cs = new ClickStruct(pt);
      int x =pt.X;
      int y = pt.Y;
      int w=0;
      int rx=0;
      int lx = 0;
      // Walks the columns left to right, summing scaled widths. The first column whose right edge
      // is at or past x is the one clicked. lx ends as that column's left edge.
      for(int j=0; j<_columns.Length; j++)
      {
        w=BaseGlobals.MultiAdjust(_columns[j]._width, true, true);
        rx+=w;
        if(x<=rx || j==_columns.Length-1)
        {
          cs._column=j;
          column=_columns[j];
          // The last column is drawn to fill the rest of the control, so its hit width is measured
          // the same way DrawColumns draws it.
          if(j==_columns.Length-1)
            w=Width-lx;
          break;
        }
        lx+=w;
      }
      if(cs._column>-1)
      {
        if(column._hasHeader && y<_headerHeight)
        {
          cs._type=ClickType.header;
          if(column._scrollable)
          {
            // The left arrow exists only while the text is scrolled left (negative position), and
            // covers one arrow width from the column's left edge.
            if(column._scrollPosition<0 && x<=lx+_scrollArrowWidth) 
              cs._type=ClickType.scrollLeft;
          }
          int strlen = LargestStringLength(column._strings, _rowFont);
          int pos = column._scrollPosition;
          if(cs._type==ClickType.header)
          {
            int handlewidth=0;
            if(column._draggable)
              handlewidth=_dragWidth;
            // xl is the left edge of the right arrow, which sits just before the drag handle when
            // the column is draggable.
            int xl=lx+w-_scrollArrowWidth-handlewidth;
            // The right arrow is hit only while the longest string, shifted by the scroll
            // position, still runs past the column width.
            if(strlen+pos>w && column._scrollable && x>xl  && x<=xl+_scrollArrowWidth)
            {
              cs._type=ClickType.scrollRight;
            }
            else if(column._draggable && x>xl+_scrollArrowWidth && x<=xl+_scrollArrowWidth+handlewidth)
            {
              cs._type=ClickType.drag;
            }
          }
        }
        else
        {
          int ry = 0;
          if(column._hasHeader)
            ry+=_headerHeight;
          if(_vScroll.Visible==true)
          {
            // Rows scrolled above the top are counted by starting ry negative, so the returned row
            // index is absolute, not relative to the view.
            ry-=_vScroll.Value*_rowHeight;
          }
          int i=0;
          // Stops once ry passes the control's height. A click below the last drawn row leaves the
          // type undefined. A zero row height never enters the loop.
          while(_rowHeight>0 && ry <Height) 
          {
            // The row index is not checked against the string count here, so it can point past the
            // end of the column's list.
            ry+=_rowHeight;
            if(y<=ry)
            {
              cs._type=ClickType.row;
              cs._row=i;
              break;
            }
            i++;
          }
        }
      }
      return cs;
    }
    /// <summary>
    /// draws column headers and column rows
    /// </summary>
    /// <param name="g"></param>
    private void DrawColumns(Graphics g)
    {
      if(_columns!=null)
      {
        bool lastcolumn=false;
        int lastx = 0;
        int pad2 = BaseGlobals.MultiAdjust(2, true, true);
        int pad3 = BaseGlobals.MultiAdjust(3, true, true);
        int pad8 = BaseGlobals.MultiAdjust(8, true, true);
        double line7 = BaseGlobals.MultiAdjust(.7, true, true);
        SizeF siz = g.MeasureString("lgypqWGM",_titleFont);
        // Uses a different sample string than TitleFont and overwrites the header height on every
        // paint.
        _headerHeight = (int)siz.Height+1;
        for(int i=0;i<_columns.Length;i++)
        {
          lastcolumn=false;
          if(i==_columns.Length-1)
            lastcolumn=true;
          string title="";
          int strlength = LargestStringLength(_columns[i]._strings,_rowFont);
          int width = BaseGlobals.MultiAdjust(_columns[i]._width, true, true);
          // The last column ignores its stored width and fills whatever remains of the control.
          if(lastcolumn)
            width=Width-lastx;
          int scrollarrowwidth=0;
          int sarrowright=0;
          int pos = _columns[i]._scrollPosition;
          int titleadjust=0;
          int titlestart = lastx;
          int titleend = lastx + width;
          int titlelength = titleend - titlestart;
          int colstrlen=0;
          int extraline=1;
          Point [] leftscroll = new Point[3];
          Point [] rightscroll = new Point[3];
          Brush myarrowbrush = new SolidBrush(Color.Black);
          Color bcolor = SSMColors._ControlBackColor;
          Color fcolor = SSMColors._ControlForeColor;
          if(Enabled==false)
            fcolor=SSMColors._ControlDisabledForeColor;
          if(_columns[i]._hasHeader)
          {
            title = _columns[i]._title;
            if(title!=null && title.Length>0)
            {
              siz = g.MeasureString(title,_titleFont);
              colstrlen=(int)siz.Width+1;
            }
            if(_columns[i]._draggable && !lastcolumn && Enabled==true)
            {
              titleadjust=_dragWidth;
              titleend-=titleadjust;
            }
            if(_columns[i]._scrollable && Enabled==true)
            {
              // A left arrow is reserved only when text is scrolled, and the title start moves
              // right by its width.
              if(pos<0)
              {
                scrollarrowwidth=pad8;
                titlestart+=scrollarrowwidth;
              }
              // A right arrow is reserved while the longest string, shifted by the scroll
              // position, overflows the column.
              if(strlength+pos>width)
              {              
                sarrowright=pad8;
                titleend-=sarrowright;
              }
              int lh = (int)((_headerHeight/2f)+.5);
              int hus = (lh-pad3);
              int hls = (lh+pad3);
              leftscroll = new Point[3]{new Point(lastx+pad2,lh),
                                         new Point(lastx+pad2+pad3,hus),
                                         new Point(lastx+pad2+pad3,hls)
                                       };
              rightscroll = new Point[3]{new Point(titleend+pad2+pad3,lh),
                                          new Point(titleend+pad2,hus),
                                          new Point(titleend+pad2,hls)
                                        };
            }
            using(Brush b = new SolidBrush(SSMColors._ControlHeader)) g.FillRectangle(b, new Rectangle(lastx,0,width, _headerHeight));
            extraline += _headerHeight; // for border lines and to adjust under column string
            using(Pen p = new Pen(fcolor)) g.DrawRectangle(p,new Rectangle(lastx,0,width, _headerHeight));
            Pen myarrowlinepen = new Pen(fcolor);
            myarrowbrush.Dispose();
            myarrowbrush = new SolidBrush(fcolor);
            // Arrows are drawn only if the column is wider than the space they need. Otherwise the
            // press flag is cleared so a hidden arrow can't stay pressed.
            if(scrollarrowwidth >0 && width > scrollarrowwidth+titleadjust  && Enabled==true)
            {
              if(_columns[i]._lScrollPress)
              {
                myarrowlinepen.Dispose();
                myarrowbrush.Dispose();
                myarrowlinepen=new Pen(Color.White);
                myarrowbrush=new SolidBrush(Color.White);
                using(Brush b = new SolidBrush(Color.Black)) g.FillRectangle(b, new Rectangle(lastx,0, scrollarrowwidth, _headerHeight));
              }
              g.DrawPolygon(myarrowlinepen, leftscroll);
              g.FillPolygon(myarrowbrush, leftscroll);
            }
            else 
            {
              _columns[i]._lScrollPress=false;
            }
            if(sarrowright >0 && width > scrollarrowwidth+sarrowright+titleadjust && Enabled==true)
            {
              myarrowlinepen.Dispose();
              myarrowbrush.Dispose();
              myarrowlinepen=new Pen(Color.Black);
              myarrowbrush=new SolidBrush(Color.Black);
              if(_columns[i]._rScrollPress && Enabled==true)
              {
                myarrowlinepen.Dispose();
                myarrowbrush.Dispose();
                myarrowlinepen=new Pen(Color.White);
                myarrowbrush=new SolidBrush(Color.White);
                using(Brush b = new SolidBrush(Color.Black)) g.FillRectangle(b, new Rectangle(titleend,0, sarrowright, _headerHeight));
              }
              g.DrawPolygon(myarrowlinepen, rightscroll);
              g.FillPolygon(myarrowbrush, rightscroll);
            }
            else
            {
              _columns[i]._rScrollPress=false;
            }
            if(titleadjust>0)
            {
              Color dragC = Color.White;
              if(_columns[i]._dragPress)
              {
                dragC = Color.FromArgb(128,255,255);
              }
              using(Brush b = new SolidBrush(dragC)) g.FillRectangle(b, new Rectangle(titleend+sarrowright, 0,titleadjust, _headerHeight));
              myarrowlinepen.Dispose();
              myarrowlinepen = new Pen(fcolor);
              g.DrawLine(myarrowlinepen,titleend+sarrowright,0,titleend+sarrowright,_headerHeight);
            }
            titlelength = titleend-titlestart;
            // A title that doesn't fit is rebuilt one character at a time in front of "..." until
            // the next character would overflow, keeping the last fitting version.
            if(colstrlen >= titlelength)
            {
              title="...";
              for(int j=0; j<_columns[i]._title.Length; j++)
              {
                string s = "";
                s+=_columns[i]._title[j];
                string n = title;
                title=title.Insert(j,s);
                colstrlen = (int)g.MeasureString(title,_titleFont).Width;
                if(colstrlen>=titlelength)
                {
                  title=n;
                  break;
                }
              }
            }
            siz = g.MeasureString(title,_titleFont);
            colstrlen = (int)siz.Width;
            // Centers the title. A negative offset is clamped to 0, and a title still too long is
            // not drawn at all.
            int titleAdj = (int)(((float)titlelength-(float)colstrlen)/2f);
            if(titleAdj<0)
              titleAdj=0;
            if(colstrlen <= titlelength)
            {
              int dpiAdjust=0;
              if (BaseGlobals.FullFramework==false)
                dpiAdjust = 1;
              using(Brush b = new SolidBrush(fcolor)) g.DrawString(title,_titleFont, b, titlestart+titleAdj+dpiAdjust,1);
            }
            myarrowlinepen.Dispose();
          }
          // A column with no width left ends drawing of all later columns too, because this
          // returns instead of continuing.
          if(width<=0)
          {
            myarrowbrush.Dispose();
            return;
          }
          // Each column's rows are drawn into their own bitmap, so text scrolled sideways is
          // clipped to the column.
          Bitmap cbmp = new Bitmap(width,Height-extraline);
          Graphics cg = Graphics.FromImage(cbmp);
          if(this.Enabled==false)
          {
            fcolor = SSMColors._ControlDisabledForeColor;
            bcolor = SSMColors._ControlDisabledBackColor;
          }
          int letterOffset = (int)line7;
          // Rows start slightly above the top of the bitmap, and the highlight is shifted back
          // down by the same offset to line up with the text.
          int rowstart = -letterOffset;
          if(_vScroll.Visible==true)
          {
            rowstart-=_vScroll.Value*_rowHeight;
          }
          cg.Clear(bcolor);
          for(int j=0; j<_columns[i]._strings.Count; j++)
          {
            myarrowbrush.Dispose();
            myarrowbrush = new SolidBrush(fcolor);
            if(j==_rowSelected)
            {
              Color rcolor= SystemColors.Highlight;
              if(Enabled==false)
                rcolor = SystemColors.ControlDark;
              using(Brush b = new SolidBrush(rcolor)) cg.FillRectangle(b, new Rectangle(0,rowstart+letterOffset,width-1,_rowHeight+1));
              myarrowbrush.Dispose();
              myarrowbrush = new SolidBrush(Color.White);
            }
            int os = 0;
            if (BaseGlobals.FullFramework==false)
              os = 1;
            cg.DrawString((string)_columns[i]._strings[j],_rowFont,myarrowbrush,_columns[i]._scrollPosition+os,rowstart);
            rowstart+=_rowHeight;
          }
          using(Pen p = new Pen(fcolor)) cg.DrawLine(p,width-1,0,width-1,Height-extraline);
          // The column bitmap sits below the header and one pixel to the right, so the left border
          // line stays fully visible.
          g.DrawImage(cbmp,lastx+1,extraline);  // '+1' for line left to stay full length
          cg.Dispose();
          cbmp.Dispose();
          myarrowbrush.Dispose();
          lastx+=width;
        }
      }
    }
    /// <summary>
    /// return longest string length of arraylist
    /// </summary>
    /// <param name="strings">arraylist of strings</param>
    /// <param name="font">font parameter of strings</param>
    /// <returns></returns>
    private int LargestStringLength(System.Collections.ArrayList strings, Font font)
    {
      Graphics g = this.CreateGraphics();
      float width=0;
      for(int i=0; i<strings.Count;i++)
      {
        SizeF dims = g.MeasureString((string)strings[i],font);
        if(dims.Width>width)
          width=dims.Width;
      }
      g.Dispose();
      return (int)(width+.5);
    }
    /// <summary>
    /// scroll timer event, 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ScrollTimerTick(object sender, EventArgs e)
    {
      // Applies the same step sizes and clamps as the first step in OnMouseDown for whichever
      // arrow is held.
      if(Columns.Length>0)
      {
        for(int i=0; i<Columns.Length; i++)
        {
          if(_columns[i]._lScrollPress)
          {
            if(_columns[i]._scrollPosition<0)
            {
              int pos = _columns[i]._scrollPosition;
              pos+=BaseGlobals.MultiAdjust(3, true, true);
              if(pos>0)
                pos=0;
              _columns[i]._scrollPosition=pos;
            
            }
            Refresh();
          }
          else if(_columns[i]._rScrollPress)
          {
            int pos = _columns[i]._scrollPosition;
            pos-=BaseGlobals.MultiAdjust(3, true, true);
            if(pos>0)
              pos=0;
            _columns[i]._scrollPosition=pos;
            Refresh();
          }
        }
      }
    }
    /// <summary>
    /// scrollbar value changed event, redraws column on scrollbar scroll
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void VScrollValueChanged(object sender, EventArgs e)
    {
      this.Refresh();
    }
    /// <summary>
    /// fixes scroll bar maximum and invalidates control
    /// </summary>
    override public void Refresh()
    {
      // Kept in step with the first column's row count on every refresh. This assumes at least one
      // column exists.
      _vScroll.Maximum = _columns[0]._strings.Count;
      base.Refresh ();
    }
    #endregion _paint_and_paint_support
    #endregion _methods_and_functions
	}
}
