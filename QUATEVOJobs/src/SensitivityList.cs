/*
 * Owner-drawn, scrollable list control with drag selection; its rows are ListViewItems held in
 * ListItems, which keeps the shared vertical scroll bar's Maximum in step as rows are added.
 * Painting is double-buffered: OnPaintBackground clears an off-screen bitmap and draws a border,
 * then OnPaint draws the visible rows on it and copies it to the screen. OnResize rebuilds the
 * bitmap and recomputes how many rows fit. A press sets an anchor row and mouse moves extend the
 * selected range from it. Dragging past the top or bottom starts a timer that scrolls one row per
 * tick, while VScrollValueChanged grows the range to the newly exposed edge row.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using QUATEVOProtocol;
using QUATEVOLanguage;
using LorvoRa;

namespace QUATEVOJobs
{
	/// <summary>
	/// Summary description for ListItems.
	/// </summary>
	public class ListItems : System.Collections.ArrayList
	{
		#region Variables
		/// <summary>
		/// Set by the owning SensitivityList and must be assigned before the first Add.
		/// </summary>
		public VScrollBar _vScroll;
		#endregion Variables
      
		#region Constructors
		public ListItems()
		{}
		#endregion Constructors

		#region Public Methods: Add (1)
		public override int Add(object value)
		{
			// Maximum is set to the count before the add, so after n rows it is n-1;
			// SelectTimerTick relies on this when it stops at Maximum-(count-1).
			_vScroll.Maximum=this.Count;
			
			return base.Add(value);
		}

		// The rows are ListViewItems; SensitivityPopup reads their Selected and SubItems.
		public new System.Windows.Forms.ListViewItem this[int index]
		{
			// The cast throws if a row that is not a ListViewItem was added through the
			// object-typed Add.
			get { return (System.Windows.Forms.ListViewItem)base[index]; }
			set { base[index] = value; }
		}
		#endregion Public Methods
	}


	/// <summary>
	/// Summary description for SensitivityList.
	/// </summary>
	public class SensitivityList : System.Windows.Forms.Control
	{
		#region Variables
		/// <summary>
		/// Pixel layout metrics passed through MultiAdjust; rows start CLIENTTOP below the top and
		/// each is ITEMHEIGHT tall, and every pointer-to-row conversion uses both.
		/// </summary>
		private int CLIENTTOP  = LorvoRa.BaseGlobals.MultiAdjust(4,true,true);
		private int CLIENTLEFT = LorvoRa.BaseGlobals.MultiAdjust(4,true,true);
		private int ITEMHEIGHT = LorvoRa.BaseGlobals.MultiAdjust(14,true,true);

		private ListItems                    _items;
		/// <summary>
		/// Selection flags indexed like _items; OnPaint highlights a row only from this array, not
		/// from ListViewItem.Selected.
		/// </summary>
		private bool[]							_itemsSelectedArr;
		private System.Collections.ArrayList _columns;
		private System.Windows.Forms.VScrollBar _vScroll;
		private int                          _viewableItems;
		private bool                         _selecting;
		/// <summary>
		/// Anchor row of the current drag, set on mouse down and -1 before any click; range
		/// selections run between it and the pointer's row.
		/// </summary>
		private int                          _selectedItem;
		/// <summary>
		/// Drives auto-scroll while the pointer is dragged outside the rows, one step per 200 ms
		/// tick.
		/// </summary>
		private System.Windows.Forms.Timer   _selectTimer;
		/// <summary>
		/// Auto-scroll direction; OnMouseMove sets at most one of the pair true and OnMouseUp
		/// clears both.
		/// </summary>
		private bool                         _scrollDown;
		private bool                         _scrollUp;
		private System.Windows.Forms.View	 _view;
		/// <summary>
		/// Off-screen buffer that both paint methods draw into; it stays 1x1 until the first
		/// OnResize sizes it to the control.
		/// </summary>
		protected System.Drawing.Bitmap _bitmap;
		/// <summary>
		/// Set true when a press lands on a row, and exposed through SelectedItems.
		/// </summary>
		bool _selectedItems;
		#endregion Variables

		#region Constructors
      public SensitivityList()
		{
			_bitmap        = new System.Drawing.Bitmap(1, 1);
			_items         = new ListItems();
			_columns       = new System.Collections.ArrayList();
			this._view     = View.List;
			_viewableItems = 0;


			_vScroll = new System.Windows.Forms.VScrollBar();
			_vScroll.ValueChanged += new System.EventHandler(this.VScrollValueChanged);
			_vScroll.Visible       = false;
			_items._vScroll        = _vScroll;
			// The scroll bar is a child control and is shared with _items so that Add can update
			// its range.
			this.Controls.Add(this._vScroll);

			_selecting    = false;
			_selectedItem = -1;
			_scrollDown   = false;
			_scrollUp     = false;


			_selectTimer = new Timer();
			_selectTimer.Interval = 200;
			_selectTimer.Tick    += new EventHandler(SelectTimerTick);
			_selectTimer.Enabled  = false;
		}
		#endregion Constructors
      
		#region Public Properties: ItemsSelectedArr (1), Columns (1), Items (1), View (1), SelectedItems (1)
		public bool[] ItemsSelectedArr
		{
			get
			{
				// Created lazily, sized to the current rows or to one entry when there are none,
				// so the getter never returns null.
				if (_itemsSelectedArr == null)
				{
					if (_items.Count > 0)
						_itemsSelectedArr = new bool[_items.Count];
					else
						_itemsSelectedArr = new bool[1];
				}
				return _itemsSelectedArr;
			} //get
			set
			{
				_itemsSelectedArr = value;
			} //set
		}//ItemsSelectedArr
		  
		public ArrayList Columns
		{
			get{    return _columns;}
			set
			{
				_columns = value;
			}
		}
      
		public ListItems Items
      {
         get {return _items;}
         set
         {
            _items = value;
				// Replacing the rows resets the flags to all false, with one entry per new row.
				_itemsSelectedArr = new bool[_items.Count];
         }
      }
		
		public View View
		{
			get {return _view;}
			set
			{
				_view = value;
			}
		}
		   
		public bool SelectedItems
		{
			get {return _selectedItems;}
		}
		#endregion Public Properties
      
		#region Public Methods: KeyPressed (1)
		public void KeyPressed(KeyEventArgs e)
		{
			// Arrow keys scroll only when the selection already reaches the first row (Up) or the
			// last row (Down); _itemsSelectedArr must be non-null here.
			if (e.KeyCode == System.Windows.Forms.Keys.Up
				&& _vScroll.Value > _vScroll.Minimum
				&& _itemsSelectedArr[0])
				_vScroll.Value--;
			else
				if (e.KeyCode == System.Windows.Forms.Keys.Down
					&& _vScroll.Value < _vScroll.Maximum
					&& _itemsSelectedArr[_items.Count-1])
				_vScroll.Value++;
		}
		#endregion Public Methods

		#region Protected Methods: OnMouseDown, OnMouseMove, OnMouseUp, OnPaint, OnPaintBackground, OnResize (6)
		protected override void OnMouseDown(MouseEventArgs e)
		{
			this.Focus();
			base.OnMouseDown (e);
			// Clears the previous selection first, leaving each Selected flag false and each
			// visited array entry false before the new anchor is set.
			for (int i = 0; i < _items.Count; i++)
			{
				((ListViewItem)_items[i]).Selected =false;
				if (_itemsSelectedArr == null)
                {
					_itemsSelectedArr = new bool[_items.Count];
                }

				if (!_itemsSelectedArr[i])
                {
					_itemsSelectedArr = new bool[_items.Count];
                }

				_itemsSelectedArr[i] = false;
			}
			// Integer division maps pointer Y to a row: with CLIENTTOP 4, ITEMHEIGHT 14 and the
			// scroll bar at 5, Y=33 gives 29/14=2, so row 7. Division truncates toward zero, so Y
			// just above CLIENTTOP still maps to the top visible row.
			_selectedItem = ((e.Y-CLIENTTOP)/ITEMHEIGHT)+_vScroll.Value;
            // A click below the last row leaves _selecting false, so moves do nothing until the
            // next press lands on a row.
            if ((_selectedItem < _items.Count) && (_selectedItem >= 0))
            {
                _selecting = true;
                _selectedItems = true;
                ((ListViewItem)_items[_selectedItem]).Selected = true;
                _itemsSelectedArr[_selectedItem] = false;
                Invalidate();
            }
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			int itemNum;

			if (_selecting)
			{
				// While auto-scroll runs, a move only decides whether to stop it: the timer is
				// stopped when the pointer is back over an already selected visible row, or over a
				// selected row below the top edge while scrolling up; otherwise the move is
				// ignored.
				if (_selectTimer.Enabled)
				{
					int tempItemNum = ((e.Y - CLIENTTOP) / ITEMHEIGHT)+_vScroll.Value;
					if(tempItemNum < 0 || tempItemNum >= _items.Count) return;

					if (((e.Y - CLIENTTOP) / ITEMHEIGHT) < _viewableItems
					    && _itemsSelectedArr[tempItemNum])
					{
						_selectTimer.Enabled = false;
					}
					else
					{
						if (_scrollUp
							&& e.Y > CLIENTTOP
							&& _itemsSelectedArr[((e.Y - CLIENTTOP) / ITEMHEIGHT)+_vScroll.Value])
							_selectTimer.Enabled = false;
						else
							return;
					}
				}

				// Leaving the rows above CLIENTTOP or below the last visible row starts
				// auto-scroll in that direction, but only when there are more rows than fit in the
				// view.
				if (_items.Count > _viewableItems)
				{
					if (e.Y > CLIENTTOP + (_viewableItems * ITEMHEIGHT)
						|| e.Y < CLIENTTOP)
					{
						_selectTimer.Enabled = true;
						if (e.Y < CLIENTTOP)
						{
							_scrollDown = false;
							_scrollUp = true;
                            return;
						}
						else
						{
							_scrollDown = true;
							_scrollUp = false;
                            return;
						}
					}
				}


				itemNum = ((e.Y-CLIENTTOP)/ITEMHEIGHT)+_vScroll.Value;
				if(itemNum >= _items.Count || itemNum < 0) return;

				// Back on the anchor: rows from anchor-3 to anchor+2 are cleared and only the
				// anchor stays selected.
				if (itemNum == _selectedItem)
				{
					for (int i = itemNum-3; i < itemNum+3; i++)
					{
						if (i >= 0 && i < _items.Count)
						{
							((ListViewItem)_items[i]).Selected = false;
							_itemsSelectedArr[i]               = false;
						}
					}
					((ListViewItem)_items[itemNum]).Selected = true;
					_itemsSelectedArr[itemNum]                  = true;
				}
				else
				{
					// Dragging down clears rows from the pointer row to the end, then selects from
					// the pointer row back to the anchor; for example, anchor 5 and pointer 8
					// select rows 5 to 8.
					if (itemNum > _selectedItem)
					{
						for (int i = itemNum; i < _items.Count; i++)
						{
							if (i >= 0 && i < _items.Count)
							{
								((ListViewItem)_items[i]).Selected = false;
								_itemsSelectedArr[i]               = false;
							}
						}

						for (int i = itemNum; i >= _selectedItem; i--)
						{
							if (i >= 0 && i < _items.Count)
							{
								((ListViewItem)_items[i]).Selected = true;
								_itemsSelectedArr[i]               = true;
							}
						}
					}
					else
					{
						//itemNum < _selectedItem
                        ((ListViewItem)_items[itemNum]).Selected = true;
						_itemsSelectedArr[itemNum] = false;
						// Dragging up clears the rows above the pointer, then selects from the
						// pointer row to the anchor; rows below the anchor are left as they were.
						for (int i = itemNum-1; i >= 0; i--)
						{
							if (i >= 0 && i < _items.Count)
							{
								((ListViewItem)_items[i]).Selected = false;
								_itemsSelectedArr[i]               = false;
							}
						}

						for (int i = itemNum; i <= _selectedItem; i++)
						{
							if (i >= 0 && i < _items.Count)
							{
								((ListViewItem)_items[i]).Selected = true;
								_itemsSelectedArr[i]               = true;
							}
						}
					}

				}
				Invalidate();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// Ends the drag and any auto-scroll, and keeps the current selection.
			_selecting    = false;
			_selectTimer.Enabled = false;
			_scrollUp     = false;
			_scrollDown   = false;
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(_bitmap);
         
			// The scroll bar is shown once rows exceed the view and is not hidden again here.
			if (_items.Count > _viewableItems)
				_vScroll.Visible = true;
			for (int x = 0; x < _viewableItems && x < _items.Count; x++)
			{
				// Screen row x shows item x plus the scroll offset.
				int itemNum = x + _vScroll.Value;
				ListViewItem item = (ListViewItem)_items[x + _vScroll.Value];
				// The highlight width leaves out the border and, when it is visible, the scroll
				// bar.
				int selWidth = this.Width-6;
				if(_vScroll.Visible)
					selWidth -= _vScroll.Width-1;
				
				// Without columns, only the first sub-item is drawn across the row.
				if (this._columns.Count == 0)
				{
					if (_itemsSelectedArr != null && itemNum < _itemsSelectedArr.Length && _itemsSelectedArr[itemNum])
					{
						g.FillRectangle(new SolidBrush(Color.DarkBlue),new Rectangle(CLIENTLEFT,
							CLIENTTOP + (x * ITEMHEIGHT), selWidth, ITEMHEIGHT));
						g.DrawString(item.SubItems[0].Text, this.Font,new SolidBrush(Color.White), 
							new Rectangle(CLIENTLEFT, CLIENTTOP + (x * ITEMHEIGHT), this.Width - 8, ITEMHEIGHT)); 
					}
					else
					{
						g.DrawString(item.SubItems[0].Text,Font,new SolidBrush(ForeColor),
							new Rectangle(CLIENTLEFT, CLIENTTOP + (x * ITEMHEIGHT), this.Width - 8, ITEMHEIGHT));
					}
				} 
				else
				{
					int left = 0;  
					int colWidth = 0;
					if (_itemsSelectedArr != null && itemNum < _itemsSelectedArr.Length && _itemsSelectedArr[itemNum])
					{
						g.FillRectangle(new SolidBrush(Color.Navy), new Rectangle(CLIENTLEFT,
							CLIENTTOP + (x * ITEMHEIGHT), selWidth, ITEMHEIGHT));
					}
					// Each column entry is an int pixel width, and sub-item i is drawn at the sum
					// of the earlier widths, so widths {40, 60} put the second at CLIENTLEFT+40.
					// Each item needs at least as many sub-items as there are columns.
					for (int i = 0; i < _columns.Count; i++)
					{
						colWidth =(int)_columns[i];
                     
						if (_itemsSelectedArr != null && itemNum < _itemsSelectedArr.Length && _itemsSelectedArr[itemNum])
						{
							g.DrawString(item.SubItems[i].Text, Font, 
								new SolidBrush(Color.White), 
								new Rectangle(CLIENTLEFT + left, CLIENTTOP + (x * ITEMHEIGHT), colWidth, ITEMHEIGHT));
						}
						else
						{
							g.DrawString(item.SubItems[i].Text, Font, 
								new SolidBrush(ForeColor), 
								new Rectangle(CLIENTLEFT + left, CLIENTTOP + (x * ITEMHEIGHT), colWidth, ITEMHEIGHT));
						}
						left += colWidth;
					}
				}
			}
         
			// Copies the composed buffer to the screen in a single draw.
			e.Graphics.DrawImage(this._bitmap, 0,0);
			base.OnPaint(e);
			g.Dispose();
		}
      
		protected override void OnPaintBackground(PaintEventArgs e)
		{                    
			Graphics g = Graphics.FromImage(_bitmap);
                
			// Each paint starts from a cleared buffer, so OnPaint only has to draw rows on top of
			// it.
			g.Clear(this.BackColor);

			// A gray outer frame, a light gray inner frame and dark top and left lines together
			// draw a sunken border.
			g.DrawRectangle(new Pen(Color.Gray),
				new Rectangle(0, 0, Width - 1, Height - 2));

			g.DrawRectangle(new Pen(Color.LightGray),
				new Rectangle(1, 1, Width - 2, Height - 3));

			g.DrawLine(new Pen(Color.FromArgb(64, 64, 64)), 1, 1, 1, Height - 3);
			g.DrawLine(new Pen(Color.FromArgb(64, 64, 64)), 1, 1, Width - 2, 1);

			g.DrawImage(this._bitmap, 0,0);   
			g.Dispose();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);       
            
			_bitmap.Dispose();          
			// The buffer is rebuilt at the new size because OnPaint copies it whole at 0,0.
			_bitmap  = new System.Drawing.Bitmap(Width, Height);
         
			// Rows that fit: for example, Height 100, an adjusted 6 and ITEMHEIGHT 14 give 94/14 =
			// 6, and a page scroll moves that many rows.
			_viewableItems = (Height - LorvoRa.BaseGlobals.MultiAdjust(6,true,true)) / ITEMHEIGHT;
			this._vScroll.SmallChange = 1;
			this._vScroll.LargeChange = _viewableItems;
			_vScroll.Height = Height - LorvoRa.BaseGlobals.MultiAdjust(1,true,true);
			this._vScroll.Left = this.Width - this._vScroll.Width;
			this._vScroll.Top  = 0;

         
		}
		#endregion Protected Methods

		#region Private Methods: VScrollValueChanged, SelectTimerTick (2)
		private void VScrollValueChanged(object sender, System.EventArgs e)
		{
			// A position that would show past the last row is ignored, and no repaint happens.
			if (_vScroll.Value + (_viewableItems) > _items.Count)
			{
				return;
			}
			if (_selecting)
			{
				// Scrolling down extends the range to the new bottom visible row: with 6 visible
				// rows at scroll value 4 that is row 9, and rows above it are cleared before rows
				// 9 back to the anchor are selected.
				if (_scrollDown)
				{
					int itemNum = _viewableItems + _vScroll.Value - 1;
					((ListViewItem)_items[itemNum]).Selected = true;
					_itemsSelectedArr[itemNum]  = true;

					for (int i = itemNum - 1; i >= 0; i--)
					{
						if (i >= 0 && i < _items.Count)
						{
							((ListViewItem)_items[i]).Selected = false;
							_itemsSelectedArr[i]               = false;
						}
					}
					for (int i = itemNum; i >= _selectedItem; i--)
					{
						if (i >= 0 && i < _items.Count)
						{
							((ListViewItem)_items[i]).Selected = true;
							_itemsSelectedArr[i]               = true;
						}
					}
				}
				else if (_scrollUp)
				{
					// Scrolling up extends the range to the new top row: everything from it
					// downward is cleared, then that row through the anchor is selected.
					int itemNum = _vScroll.Value;

					for (int i = itemNum; i < _items.Count; i++)
					{
						if (i >= 0 && i < _items.Count)
						{
							((ListViewItem)_items[i]).Selected = false;
							_itemsSelectedArr[i]               = false;
						}
					}

					for (int i = itemNum; i <= _selectedItem; i++)
					{
						if (i >= 0 && i < _items.Count)
						{
							((ListViewItem)_items[i]).Selected = true;
							_itemsSelectedArr[i]               = true;
						}
					}
					((ListViewItem)_items[itemNum]).Selected = true;
					_itemsSelectedArr[itemNum]  = true;
				}
				         
			}
			Invalidate();
		}

		private void SelectTimerTick(object sender, System.EventArgs e)
		{
			// Auto-scroll stops once the drag ends or the bar reaches the limit in its direction.
			if (!_selecting || (_scrollDown && _vScroll.Value == _vScroll.Maximum ) || (_scrollUp && _vScroll.Value == _vScroll.Minimum ))
			{
				_selectTimer.Enabled = false;
				return;
			}
			       
			if (_scrollDown)
			{
				// Down scrolling stops at Maximum-(count-1), the last position that still fills
				// the view; with 20 rows and 6 visible, Maximum 19 gives 14, showing rows 14 to
				// 19.
				int count = _viewableItems;
				if (_items.Count < _viewableItems)
					count = _items.Count;

				if (_vScroll.Value < _vScroll.Maximum - (count-1))
					_vScroll.Value++;
				else
				{
					_selectTimer.Enabled = false;
					_vScroll.Value = _vScroll.Maximum-(count-1);
				}
			}
			else
				if (_scrollUp)
			{
				// Up scrolling steps one row at a time down to Minimum and then stops.
				if (_vScroll.Value > _vScroll.Minimum)
					_vScroll.Value--;
				else
				{
					_selectTimer.Enabled = false;
					_vScroll.Value = _vScroll.Minimum;
				}
			}
		}
		#endregion Private Methods
	}
}
