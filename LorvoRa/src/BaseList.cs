using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace LorvoRa
{
	public delegate void DrawItemEventHandler(object sender, DrawItemEventArgs e);

  //<summary>
	// DrawItemEventArgs
	// This class is used to store the list item data that was passed to the application in the DrawItem EventHandler.
	//</summary>
	public class DrawItemEventArgs : EventArgs
	{
		//<summary>
		// _backColor
		//	Stores the background color of the rectangle being drawn.
		//</summary>
		private Color _backColor;

		//<summary>
		// _foreColor
		//	Stores the foreground color of the rectangle being drawn.
		//</summary>
		private Color _foreColor;

		//<summary>
		// _font
		//	Stores the font being used for the rectangle.
		//</summary>
		private Font _font;

		//<summary>
		// _index
		//	Stores the index of the item in question.
		//</summary>
		private int _index;

		//<summary>
		// _graphics
		//	Stores the graphics object being used when drawing.
		//</summary>
		private Graphics _graphics;

		//<summary>
		// _rect
		//	Stores the rectangle data that is being painted on.
		//</summary>
		private Rectangle _rect;
		
		//<summary>
		//	_state
		//	Stores the state of the item in question.
		//</summary>
		private DrawItemState _state;
    
		/// <summary> 
		///	<para>Initializes a new instance of the <see cref='DrawItemEventArgs'/> class.</para> 
		/// </summary>
		/// <param name='graphics'>Represents the graphics surface on which to paint.</param>
		/// <param name='font'>Represents the font used to draw the item.</param>
		/// <param name='rect'>Represents the area to paint on.</param>
		/// <param name='index'>Represents the zero based index of the item being requested to paint itself.</param>
		/// <param name='state'>Represents the state of the drawn item.</param>
		/// <param name='foreColor'>Represents the foreground color of the item being drawn.</param>
		/// <param name='backColor'>Represents the background color of the item being drawn.</param>
		public DrawItemEventArgs(Graphics graphics, Font font, Rectangle rect, int index, DrawItemState state, Color foreColor, Color backColor)
		{
			_graphics = graphics;
			_font = font;
			_rect = rect;
			_index = index;
			_state = state;
			_foreColor = foreColor;
			_backColor = backColor;
		}

		/// <summary> 
		/// <para>Initializes a new instance of the <see cref='DrawItemEventArgs'/> class.</para> 
		/// </summary>
		/// <param name='graphics'>Represents the graphics surface on which to paint.</param>
		/// <param name='font'>Represents the font used to draw the item.</param>
		/// <param name='rect'>Represents the area to paint on.</param>
		/// <param name='index'>Represents the zero based index of the item being requested to paint itself.</param>
		/// <param name='state'>Represents the state of the drawn item.</param>
		public DrawItemEventArgs(Graphics graphics, Font font, Rectangle rect, int index, DrawItemState state)
		{
			_graphics = graphics;
			_font = font;
			_rect = rect;
			_index = index;
			_state = state;
			_foreColor = SystemColors.ControlText;
			_backColor = SystemColors.Window;
		}

		//<summary>
		//	State
		//	Read-only property that retrevies the state of the item to be drawn.
		//</summary>
		public DrawItemState State
		{
			get
			{
				return _state;
			}
		}

		//<summary>
		// Graphics
		//	Read-only property that retrieves the graphics object used in drawing.
		//</summary>
		public Graphics Graphics
		{
			get
			{
				return _graphics;
			}
		}

		//<summary>
		// Index
		// Read-only property that retrieves the index of the item.
		//</summary>
		public int Index
		{
			get
			{
				return _index;
			}
		}

		//<summary>
		// Font
		// Read-only property that retrieves the font to use in drawing.
		//</summary>
		public Font Font
		{
			get
			{
				return _font;
			}
		}

		//<summary>
		// BackColor
		//	Read-only property that retrieves the background color to be used in drawing.
		//</summary>
		public Color BackColor
		{
			get
			{
				return _backColor;
			}
		}

		//<summary>
		// ForeColor
		//	Read-only property that retrieves the foreground color to use in drawing.
		//</summary>    
		public Color ForeColor
		{
			get
			{
				return _foreColor;
			}
		}

		//<summary>
		// Bounds
		//	Read-only property that retrieves the bounds within which to draw, as a rectangle.
		//</summary>
		public Rectangle Bounds
		{
			get
			{
				return _rect;
			}
		}

		//<summary>
		// DrawBackground
		//	According to the state of the item passed in, the method draws the background of the item.
		//</summary>
		public virtual void DrawBackground()
		{
			Color backBrush;
			// Only exactly Selected gets the highlight; combined state flags fall back to the item
			// back color.
			if (_state == DrawItemState.Selected)
			{
				backBrush = SystemColors.Highlight;
			}
			else
			{
				backBrush = _backColor;
			}
			// Background is shifted one pixel right and down to leave the row's top and left edge
			// unpainted.
			Rectangle backRect = new Rectangle(_rect.X + 1, _rect.Y, _rect.Width, _rect.Height - 1);
			backRect.Y = backRect.Y + 1;
			BaseGlobals.FillRectangle(_graphics, backBrush, backRect, false);
		}

		//<summary>
		// DrawBackground(color)
		//	Draws the background of the item in the given color.
		//</summary>
		public virtual void DrawBackground(Color color)
		{
			SolidBrush backBrush = new SolidBrush( color );
			Rectangle backRect = new Rectangle(_rect.X + 1, _rect.Y, _rect.Width, _rect.Height - 1);
			backRect.Y = backRect.Y + 1;
			BaseGlobals.FillRectangle(_graphics, color, backRect, false);
		}

		//<summary>
		//DrawFocusRectangle
		// This method draws a rectangle around the item passed in.
		//</summary>
		public virtual void DrawFocusRectangle()
		{
			// Focus frame is one pixel narrower and pulled in one pixel on each side.
			Rectangle focusRect = _rect;
			focusRect.Width = focusRect.Width - 1;
			focusRect.Inflate(-1, 0);
			BaseGlobals.DrawRectangle(_graphics, SystemColors.Highlight, focusRect, false);
		}
	}


	//<summary>
	// BaseList.cs
	// This class is the base for list controls that draw their own items.
	// This class is inherited from and not used directly.
	//</summary>
	public abstract class BaseList : Control
	{
		/// <summary>
		/// When true, painting goes to _bmpOffscreen and is copied in one step; that bitmap exists
		/// only after a resize with a nonzero client area.
		/// </summary>
		public bool DBL_BUFFER = true;
		private EventHandler _selectedIndexChanged;
		private DrawItemEventHandler _drawItem;

		//<summary>
		// Variables
		//<summary>
		private ArrayList _listItems;

		private int _itemHeight = 11;
		private int _itemWidth;

		protected int _selectedIndex = -1;
		protected int _topIndex;

		private Bitmap _bmpOffscreen;

		private int _VSCROLL_WIDTH = 16;
		private bool _showVScrollbar;
		private ScrollBar _vScroll;

		private bool _showHScrollbar;
    private int _HSCROLL_HEIGHT = 16;
		protected ScrollBar _hScroll;
		protected int _lockedColumnWidth;

		protected int _horizontalExtent;
		protected int _lastCount;

		//<summary>
		// Events
		//<summary>
		public event DrawItemEventHandler DrawItem
		{
			add
			{
				_drawItem = (DrawItemEventHandler)Delegate.Combine(_drawItem, value);
			}
			remove
			{
				_drawItem = (DrawItemEventHandler) Delegate.Remove(_drawItem, value);
			}
		}
		public event EventHandler SelectedIndexChanged
		{
			add
			{
				_selectedIndexChanged = (EventHandler)Delegate.Combine(_selectedIndexChanged, value);
			}
			remove
			{
				_selectedIndexChanged = (EventHandler)Delegate.Remove(_selectedIndexChanged, value);
			}
		}

    //<summary>
    // Constructor (public)
    //	Initialize all the vars.
    //	Sets up the horizontal and vertical scrollbars
    //</summary>
    public BaseList()
    {
      _listItems = new ArrayList();
      _vScroll = new VScrollBar();
      _hScroll = new HScrollBar();
      _vScroll.Hide();
      _hScroll.Hide();
      _vScroll.ValueChanged += new EventHandler(vScrollcroll_ValueChanged);
      _hScroll.ValueChanged += new EventHandler(hScrollcroll_ValueChanged);
      Controls.Add(_vScroll);
      Controls.Add(_hScroll);
      bool ok = BaseGlobals.FullFramework;
      // Scrollbar sizes are read from the real controls so layout follows the system metrics.
      _VSCROLL_WIDTH = _vScroll.Width;
      _HSCROLL_HEIGHT = _hScroll.Height;
      _itemWidth = Width;
    }

		//<summary>
		//ShowVScrollBar
		//	Property that when set turns the vertical scrollbar on/off for the list.
		//</summary>
		public bool ShowVScrollbar
		{
			get
			{
				return _showVScrollbar;
			}
			set
			{
				_showVScrollbar = value;
				_vScroll.Visible = _showVScrollbar;
			}
		}

		//<summary>
		//ShowHScrollBar
		//	Property that when set turns the Horizontal scrollbar on/off for the list.
		//</summary>
		public bool ShowHScrollbar
		{
			get
			{
				return _showHScrollbar;
			}
			set
			{
				_showHScrollbar = value;
				_hScroll.Visible = _showHScrollbar;
			}
		}


		//<summary>
		//ViewableExtent
		//	Retrieves the number of points that can be viewed in the area.
		//</summary>
		public int ViewableExtent
		{
			get
			{
				CreateGraphics();
				// Width left for scrolling content after the locked column and any vertical
				// scrollbar.
				int viewable = ClientSize.Width-_lockedColumnWidth;
				if (_vScroll.Visible)
				{
					viewable-= _VSCROLL_WIDTH;
				}
				return viewable;
			}
		}

		//<summary>
		// HScrollPos
		//	Returns the horizontal position of the scroll bar or zero if it is not visible
		//</summary>
		protected int HScrollPos
		{
			get
			{
				if(_hScroll.Visible)
				{
					return _hScroll.Value;
				}
				else
				{	
					return 0;
				}
			}
		}

    //<summary>
    //VisibleItemCount
    //	Read-only property that retrieves the number of items that can be displayed on the screen.
    //</summary>
    public int VisibleItemCount
    {
      get
      {
        // Row height used for hit tests and counts is passed through MultiAdjust, while PaintItem
        // places rows with the raw _itemHeight.
        int itemHeight = BaseGlobals.MultiAdjust(_itemHeight, true, true);
        if (_hScroll.Visible)
        {
          Size temp = ClientSize;
          // A visible horizontal scrollbar takes its height from the rows area; partial rows are
          // not counted.
          return (temp.Height - _hScroll.Height) / itemHeight;
        }
        else
        {
          return (ClientSize.Height) / itemHeight;
        }
      }
    }

    //<summary>
    //HSCROLLHEIGHT
    //	Read-only property that retrieves the height of the horizontal scrollbar.
    //</summary>
    public int HSCROLLHEIGHT
    {
      get
      {
        return _HSCROLL_HEIGHT;
      }
    }
		//<summary>
		//TopIndex property
		//	Integer property that when set will make views start at the set index.
		//</summary>
		public int TopIndex
		{
			get
			{
				return _topIndex;
			}
			set
			{
				_topIndex = value;
				Invalidate();
			}
		}

    //<summary>
    //Items property
    //	Read-only property that retrieves the list items.
    //</summary>
    public ArrayList Items
    {
      get
      {
        return _listItems;
      }
    }

		//<summary>
		// ItemHeight property
		//	Gets and sets the height of an item.
		//</summary>
		public int ItemHeight
		{
			get
			{
        return _itemHeight;
			}
			set
			{
				_itemHeight = value;

			}
		}

		//<summary>
		// SelectedIndex property
		//	Property that gets and sets the index of the item currently selected.
		//</summary>
		public int SelectedIndex
		{
			get
			{
				return _selectedIndex;
			}
			set
			{
				//unselect the row the user was hovering over
				if (_selectedIndex >= 0 )
					((ListViewItem)_listItems[_selectedIndex]).Checked=false;
				_selectedIndex = value;
				if (_selectedIndexChanged != null)
				{
					// Raised on every set, even when the index does not change.
					_selectedIndexChanged(this, EventArgs.Empty);
				}
				Invalidate();

			}
		}

    /// <summary>
    /// SelectItem
    ///  This property sets the checked state of the selected list item.
    /// </summary>
    public bool SelectItem
    { 
      set
      {
        if (_selectedIndex >= 0 )
        {
          ((ListViewItem)_listItems[_selectedIndex]).Checked = value;
        }
      }
    }
    //<summary>
		//	HorizontalScrollExtent
		// This is the number of pixels that you can scroll to view the items that are wider than the width.
		//</summary>
		public int HorizontalScrollExtent
		{
			get
			{
				return _hScroll.Maximum;
			}
			set
			{
				_hScroll.Maximum = value;
			}
		}

		protected int DrawCount
		{
			get
			{
				// Rows to draw from the current scroll position: a full page, or only what is left
				// at the end. With Maximum 19, Value 15 and LargeChange 10 this gives 5.
				if(_vScroll.Value+_vScroll.LargeChange >_vScroll.Maximum)
				{
					return (_vScroll.Maximum - _vScroll.Value)+1;
				}
				else
					return _vScroll.LargeChange;
			}
		}

		//<summary>
		// OnSelectedIndexChanged
		// Virtual function called when the user selects an index in the list.
		//</summary>
		protected virtual void OnSelectedIndexChanged(EventArgs e)
		{
			if (_selectedIndexChanged != null)
			{
				_selectedIndexChanged(this, e);
			}
		}

		//<summary>
		// OnDrawItem
		// This virtual function is called whenever an item has to be drawn.
		//<summary>
		protected virtual void OnDrawItem( object sender, DrawItemEventArgs e )
		{
			if (_drawItem != null)
				_drawItem(sender, e);
		}

		//<summary>
		// OnResize
		// 	This virtual function is called whenever this control is resized.
		//  It recreates the offscreen bitmap and adjusts the vertical and horizontal scrollbars.
		//<summary>
		protected override void OnResize(EventArgs e)
		{
			if ( ClientSize.Width > 0 && ClientSize.Height > 0 )
			{
				// Offscreen bitmap is rebuilt to the new client size; a zero-sized area keeps the
				// old one.
				if (_bmpOffscreen != null)
					_bmpOffscreen.Dispose();
				_bmpOffscreen = new Bitmap(ClientSize.Width, ClientSize.Height);
			}

			AdjustScrollbars(ClientSize.Width);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			//Do nothing here or the control will flicker
		}

		protected virtual void CompleteDrawing(Graphics g)
		{
		}

		//<summary>
		// OnMouseDown
		// This event is fired whenever the user clicks on the control.  If there is data in the list box
		// then it determines which item was selected and draws it as selected.
		//<summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (_listItems.Count == 0)
				return;
			int oldSelectedIndex = _selectedIndex;
			int itemHeight = BaseGlobals.MultiAdjust(_itemHeight, true, true);
			// Hit row is the top scroll row plus the click offset in whole rows; a click below the
			// last item clears the selection.
			_selectedIndex = _vScroll.Value+(e.Y / (itemHeight ));
			if (_selectedIndex > _listItems.Count - 1)
				_selectedIndex = -1;

			// If both selected indexes are the same then don't bother
			// raising the event
			if (oldSelectedIndex != _selectedIndex)
				OnSelectedIndexChanged(null);

			Graphics g = null;
			if(DBL_BUFFER)
			{
				g = Graphics.FromImage(_bmpOffscreen);
			}
			else
			{
				g = CreateGraphics();
			}

			// Repaints the old row first so its highlight is removed before the new row is drawn.
			if (oldSelectedIndex != -1)
				PaintItem(g, oldSelectedIndex);

			PaintItem(g, _selectedIndex);
			DrawBorder(g);
			CompleteDrawing(g);
			// Offscreen image is copied to the screen before its Graphics is released.
			if(DBL_BUFFER)
			{
				Graphics g2 = CreateGraphics();
				g2.DrawImage(_bmpOffscreen,0,0);
				g2.Dispose();
			}
			g.Dispose();
			Focus();
		}

    //<summary>
    // EnsureVisible
    //	Method that scrolls the control to make the item indicated by the index passed in displayed.
    //</summary>
    //<param name='index'> Integer that specifies the index of the item to be made visible on the screen.</param>
    public void EnsureVisible(int index)
    {
      // Guards against a scroll value of -1, where no scrolling is attempted.
      if (_vScroll.Value == -1)
      {
        Refresh();
        return;
      }
      if (index < (_vScroll.Value))
      {
        _vScroll.Value = index;
        Refresh();
        return;
      }
      if (index >= _vScroll.Value+this.DrawCount)
      {
        // Scrolls so the item becomes the last drawn row; values outside the scrollbar range leave
        // the position unchanged.
        int newValue = index - this.DrawCount + 1;
        if (newValue >= _vScroll.Minimum && newValue <= _vScroll.Maximum)
        {
          _vScroll.Value = newValue;
        }
        Refresh();
        return;
      }
    }

		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch(e.KeyCode)
			{
				case Keys.Down:
					// Maximum is the last item index, so this stops at the end of the list. The
					// selection changes here without raising SelectedIndexChanged.
					if(_selectedIndex < _vScroll.Maximum)
					{
						EnsureVisible(++_selectedIndex);
						Refresh();
					}
					break;
				case Keys.Up:
					if(_selectedIndex > _vScroll.Minimum)
					{
						EnsureVisible(--_selectedIndex);
						Refresh(); 
					}
					break;
				case Keys.PageDown:
					// Moves by one page and clamps to the scrollbar range.
					_selectedIndex = Math.Min(_vScroll.Maximum, _selectedIndex + DrawCount);
					EnsureVisible(_selectedIndex);
					Refresh();
					break;
				case Keys.PageUp:
					_selectedIndex = Math.Max(_vScroll.Minimum, _selectedIndex - DrawCount);
					EnsureVisible(_selectedIndex);
					Refresh();
					break;
				case Keys.Home:
					_selectedIndex=0;
					EnsureVisible(_selectedIndex);
					Refresh();
					break;
				case Keys.End:
					// On an empty list this sets -1, the no-selection value.
					_selectedIndex=_listItems.Count-1;
					EnsureVisible(_selectedIndex);
					Refresh();
					break;
			}
			base.OnKeyDown (e);
		}

		//<summary>
		// OnPaint
		//	Method for handling the painting of the items on the control.
		//</summary>
		//<param name='e'> PaintEventArgs that contains event info for PaintEvent.</param>
		protected override void OnPaint( PaintEventArgs e )
		{
			Graphics g = null;
			if(DBL_BUFFER)
			{
				g = Graphics.FromImage(_bmpOffscreen);
				g.Clear(BackColor);
			}			
			int itemCount = 0;
			// With the scrollbar shown, only the page starting at the scroll value is drawn;
			// otherwise every item is drawn from index 0.
			if (_showVScrollbar)
			{
				_topIndex = _vScroll.Value;
				itemCount = DrawCount;
			}
			else
			{
				_topIndex = 0;
				itemCount = _listItems.Count;
			}

			if (_vScroll.Visible)
			{
				// Row width leaves room for a visible vertical scrollbar.
				_itemWidth = Width - _vScroll.Width;
			}
			else
			{
				_itemWidth = Width;
			}
			for(int index = _topIndex; index < (itemCount+_topIndex); index++)
			{
				if(DBL_BUFFER)
				{
					PaintItem(g, index);
				}
				else
				{
					PaintItem(e.Graphics, index);
				}
			}
			if(DBL_BUFFER)
			{
				DrawBorder(g);
				e.Graphics.DrawImage(_bmpOffscreen,0,0);
				g.Dispose();
			}
			else
			{
				DrawBorder(e.Graphics);
			}
		}

		private void DrawBorder( Graphics gr)
		{
			Rectangle r = ClientRectangle;
			// Border size is divided by the zoom and DPI factors, since the fill and draw helpers
			// appear to scale it back up.
			double zoom = BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor;
			r.Width =(int)((float)r.Width/zoom);
			r.Height = (int)((float)r.Height/zoom);

			BaseGlobals.DrawRectangle(gr, Color.Black, r, false);

		}

    //<summary>
    // PaintItem
    //	Method that draws an item (line) on the screen.
    //</summary>
    //<param name='graphics'>Graphics object to draw items with.</param>
    //<param name='Index'>Integer specifying the zero-based index of the item to draw.</param>
    private void PaintItem(Graphics graphics, int Index)
    {
      // Row top is its offset from the first visible row times the row height; row 12 with top 10
      // and height 11 sits at y=22.
      Rectangle itemRect = new Rectangle(
        0,
        ((Index-_topIndex)*_itemHeight), // y-axis
        _itemWidth,
        _itemHeight
        );

      DrawItemState state;
      if (Index == _selectedIndex)
      {
        state = DrawItemState.Selected;
      }
      else
      {
        state = DrawItemState.None;
      }
      DrawItemEventArgs eventargs = new DrawItemEventArgs(graphics, this.Font,
        itemRect, Index, state);
      OnDrawItem( this, eventargs);
    }

		//<summary>
		// vScrollcroll_ValueChanged
		// 	Method for handling the actions taken when the vertical scroll bar is changed.
		//  Refreshes control accordingly.
		//<summary>
		//<param name='sender'>Object that is invoking the method.</param>
		//<param name='e'>EventArg that contains event data for ValueChanged event.</param>
		private void vScrollcroll_ValueChanged(object sender, EventArgs e)
		{
			Refresh();
		}

		//<summary>
		// hScrollcroll_ValueChanged
		// 	Method for handling the actions taken when the horizontal scroll bar is changed.
		//  Refreshes control accordingly.
		//<summary>
		//<param name='sender'>Object that is invoking the method.</param>
		//<param name='e'>EventArg that contains event data for ValueChanged event.</param>
		protected virtual void hScrollcroll_ValueChanged(object sender, EventArgs e)
		{
			Refresh();
		}


		//<summary>
		// OnParentChanged
		//  Overridden so that nothing is done when the parent changes.
		//</summary>
		//<param name='e'>EventArg that contains event data for ParentChanged event.</param>
		protected override void OnParentChanged(EventArgs e)
		{
		}

		//<summary>
		// IsVisibleItem
		// Method returns true if the index passed in is visible.
		//</summary>
		//<param name='Index'>Integer specifying the index to see if it is visible.</param>
		protected bool IsVisibleItem(int Index)
		{
			if ((Index >= _topIndex) && (Index < (_topIndex + VisibleItemCount)))
				return true;
			else
				return false;
		}

		//<summary>
		// AdjustScrollbars
		// Method adjust the horizontal and vertical scrollbars accordingly.
		//</summary>
		//<param name='extent'>Integer that specifies how wide the items are without clipping.</param>
		public void AdjustScrollbars(int extent)
		{
			// Skips the relayout when the item count and row width are unchanged and the
			// horizontal bar is at the bottom of the control.
			if (_listItems.Count == this._lastCount && (_hScroll.Bottom + _hScroll.Height + 5 >= this.Bottom) && _itemWidth == this.Width)
			{
				return;
			}
			_lastCount = this._listItems.Count;
			int viewWidth, viewHeight, displayedItems;
			// Client sizes under 20 pixels are treated as 40 so the scrollbars never get zero or
			// negative bounds.
			viewWidth = ClientSize.Width >= 20 ? ClientSize.Width : 40;
			viewHeight = ClientSize.Height >= 20 ? ClientSize.Height : 40;
			AdjustVScrollbar();
			AdjustHScrollbar(extent);
			displayedItems = VisibleItemCount > 0 ? VisibleItemCount : _listItems.Count;
			_vScroll.Bounds = new Rectangle(viewWidth - _VSCROLL_WIDTH, 1, _VSCROLL_WIDTH, viewHeight);
			_hScroll.Bounds = new Rectangle(_lockedColumnWidth, viewHeight - _HSCROLL_HEIGHT, viewWidth - _lockedColumnWidth, _HSCROLL_HEIGHT);

			if (_listItems.Count > displayedItems)
			{
				_vScroll.Visible = true;

				// One page of scrolling equals the number of whole rows that fit.
				_vScroll.LargeChange = displayedItems;
				// Resize the width to accomodate the scrollbar
				_itemWidth = this.Width - this._vScroll.Width;
			}
			else
			{
				_vScroll.Visible = false;

				if (_listItems.Count > 0)
				{
					// Resets to the top when every item fits, so no rows are left scrolled out of
					// view.
					_vScroll.Value = 0;
					_vScroll.LargeChange	= _listItems.Count;
					// Resize the width to accomodate the missing scrollbar
					_itemWidth = this.Width;
				}
			}

			if (_showHScrollbar && extent > ViewableExtent)
			{
				_hScroll.Visible = true;

				Graphics g = CreateGraphics();
				// LargeChange cannot be negative, so a negative viewable width leaves the old
				// value.
				if (ViewableExtent >= 0)
				{
					_hScroll.LargeChange = this.ViewableExtent;
				}
				// One small step is the width of a single character in the control font.
				_hScroll.SmallChange = (int)(g.MeasureString("A", this.Font).Width);
				g.Dispose();
			}
			else
			{
				_hScroll.Visible = false;
				_hScroll.Value = 0;
			}

			_vScroll.Height = Height;

			if (_hScroll.Visible)
				_vScroll.Height -= _hScroll.Height;

			if (_vScroll.Visible)
			{
				_hScroll.Width = viewWidth - (_lockedColumnWidth + _vScroll.Width);
			}
			else
			{
				_hScroll.Width = viewWidth - _lockedColumnWidth;
			}
			// Maximum is set last to the final item index, so it holds whatever the steps above
			// did; an empty list gives -1.
			_vScroll.Maximum = _listItems.Count - 1;
		}

    //<summary>
    // AdjustVScrollbar
    //	Method for adjusting the vertical scrollbar.
    //</summary>
    protected void AdjustVScrollbar()
    {
      int viewWidth, viewHeight, displayedItems;
      viewWidth = ClientSize.Width >= 20 ? ClientSize.Width : 40;
      viewHeight = ClientSize.Height >= 20 ? ClientSize.Height : 40;

      displayedItems = VisibleItemCount > 0 ? VisibleItemCount : _listItems.Count;

      _vScroll.Bounds = new Rectangle(viewWidth - _VSCROLL_WIDTH, 1, _VSCROLL_WIDTH, viewHeight);
      if (_listItems.Count > displayedItems)
      {
        _vScroll.Visible = true;
        _vScroll.LargeChange = displayedItems;
        _itemWidth = this.Width - this._vScroll.Width;
      }
      else
      {
        _vScroll.Visible = false;
        if (_listItems.Count > 0)
        {
          _vScroll.Minimum = 0;
          _vScroll.Value = 0;
          _vScroll.LargeChange = _listItems.Count;
          _itemWidth = this.Width;
        }
      }
      // Scrollbar height covers only the whole rows that fit, not the full client height.
      _vScroll.Height = BaseGlobals.MultiAdjust(_itemHeight, true, true) * VisibleItemCount;

      if (_hScroll.Visible)
      {
        _vScroll.Height -= _hScroll.Height;
      }
      _vScroll.Maximum = _listItems.Count - 1;
    }

    //<summary>
    // AdjustHScrollbar
    //	Method for adjusting the horizontal scrollbar.
    //</summary>
    //<param name='extent'>Integer that specifies the width of the extent to make the horizontal scrollbar.</param>
    protected void AdjustHScrollbar(int extent)
    {
      int viewWidth, viewHeight, displayedItems;
      viewWidth = ClientSize.Width >= 20 ? ClientSize.Width : 40;
      viewHeight = ClientSize.Height >= 20 ? ClientSize.Height : 40;

      displayedItems = VisibleItemCount > 0 ? VisibleItemCount : _listItems.Count;

      _hScroll.Bounds = new Rectangle(_lockedColumnWidth, viewHeight - _HSCROLL_HEIGHT, viewWidth - _lockedColumnWidth, _HSCROLL_HEIGHT);
      if (_showHScrollbar && extent > ViewableExtent)
      {
        _hScroll.Visible = true;

        Graphics g = CreateGraphics();

        // LargeChange must be at least 1 here, so a zero or negative viewable width uses 1.
        _hScroll.LargeChange = ViewableExtent > 0 ? ViewableExtent : 1;
        _hScroll.SmallChange = (int)(g.MeasureString("A", this.Font).Width);
        g.Dispose();
      }
      else
      {
        _hScroll.Visible = false;
        _hScroll.Value = 0;
      }

      if (_vScroll.Visible)
      {
        // Horizontal bar stops short of a visible vertical bar so the two do not overlap.
        _hScroll.Width = viewWidth - (_lockedColumnWidth + _vScroll.Width);
      }
      else
      {
        _hScroll.Width = viewWidth - _lockedColumnWidth;
      }
      _hScroll.Invalidate();
    }
	}

}
