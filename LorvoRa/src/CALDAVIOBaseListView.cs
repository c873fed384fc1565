/*
 * Implements a custom-drawn WinForms list control that stores its data column by column: each
 * ColumnStruct owns an ArrayList of cell strings, and a row is the same index across those lists.
 * OnPaint builds each frame in the off-screen _bitmap by calling DrawColumns, DrawLockedColumn,
 * DrawHeader and DrawDraggingHeader in turn, then copies the invalidated part to the screen. On
 * each press, OnMouseDown classifies the point through MouseClick into the shared _lastClick.
 * OnMouseMove and OnMouseUp then read _lastClick to pan, resize a column, drag a header to a new
 * position, sort, or select a row and raise the click events. Two timers repeat header scroll
 * steps and turn a held header press into the column popup menu. The column layout can be written
 * to and read back from BaseRegistry keys.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa.Language;

namespace LorvoRa
{
	public class CALDAVIOBaseListView : Control	
	{
		/// <summary>
		/// A value type, so a copy taken out of _columns does not write back; the code changes
		/// columns through _columns[x] directly. Copies share the same _strings ArrayList, because
		/// only the reference is copied.
		/// </summary>
		public struct ColumnStruct
		{
			public bool _allowPopup;
			public bool _lockable;
			public bool _locked;
			public int _initialIndex;
			public ArrayList _strings;
			public bool _resizable;
			public bool _enabled;
			public bool _hasHeader;
			public bool _scrollable;
			public bool _selectable;
			public bool _sortable;
			public bool _rScrollPress;
			public bool _lScrollPress;
			public bool _resizePress;
			public bool _visible;
			public Color _color;
			/// <summary>
			/// Horizontal shift of the cell text inside the column. The arrow handlers keep it at 0
			/// or below, and a negative value moves the text left so its later part shows.
			/// </summary>
			public int _scrollPosition;
			/// <summary>
			/// Stored before MultiAdjust; every pixel calculation passes it through
			/// BaseGlobals.MultiAdjust first.
			/// </summary>
			public int _width;
			public string _title;

			/// <summary>
			/// Used for both constructors because the parameterless struct constructor would leave
			/// _strings null and every flag false.
			/// </summary>
			public ColumnStruct(string title)
			{
				_allowPopup = true;
				_lockable = false;
				_locked = false;
				_initialIndex = -1;
				_strings = new ArrayList();
				_resizable = true;
				_enabled = true;
				_hasHeader = true;
				_scrollable = true;
				_selectable = true;
				_sortable = true;
				_rScrollPress = false;
				_lScrollPress = false;
				_resizePress = false;
				_visible = true;
				_color = Color.White;
				_width = 50;
				_title = title;
				_scrollPosition = 0;
			}

			/// <summary>
			/// Same defaults as the title constructor, but with a caller-given width and the title
			/// looked up through BaseStrings.
			/// </summary>
			public ColumnStruct(int width)
			{
				_allowPopup = true;
				_lockable = false;
				_locked = false;
				_initialIndex = -1;
				_strings = new ArrayList();
				_resizable = true;
				_enabled = true;
				_hasHeader = true;
				_scrollable = true;
				_selectable = true;
				_sortable = true;
				_rScrollPress = false;
				_lScrollPress = false;
				_resizePress = false;
				_visible = true;
				_color = Color.White;
				_width = width;
				_title = BaseStrings.STR("Column");
				_scrollPosition = 0;
			}
		}

		public enum ClickType
		{
			/// <summary>
			/// MouseClick leaves a point with this type when it falls outside every visible column,
			/// or when it is below the header and _rowHeight is not positive.
			/// </summary>
			undefined,
			header,
			scrollLeft,
			scrollRight,
			resize,
			row,
			drag
		}

		/// <summary>
		/// Hit-test result for one point. A value of -1 in _column or _row means nothing was hit on
		/// that axis. _columnLeftX and _columnRightX are filled only by OnMouseDown for left header
		/// presses, and give the header's span at the start of a drag.
		/// </summary>
		public struct ClickStruct
		{
			public int _column;
			public int _columnLeftX;
			public int _columnRightX;
			public Point _point;
			public int _row;
			public ClickType _type;

			public ClickStruct(Point pt)
			{
				_point = pt;
				_column = -1;
				_columnLeftX = -1;
				_columnRightX = -1;
				_row = -1;
				_type = ClickType.undefined;
			}
		}

		/// <summary>
		/// column and row come from _lastClick. For the row events, details holds the non-empty
		/// text of the row's visible cells. For ContextMenuClick, row is the index of the clicked
		/// menu item and details holds that MenuItem.
		/// </summary>
		public delegate void ListViewClickEvent(object sender, int column, int row, ArrayList details);

		private ArrayList _rowBackColors;
		private ArrayList _rowForeColors;
		private ArrayList _disabledRowBackColors;
		private ArrayList _disabledRowForeColors;
		private ArrayList _initialColumnOrder;
		/// <summary>
		/// Filled by SortByColumn. Entry i is the row index the row at sorted position i had before
		/// the sort.
		/// </summary>
		private ArrayList _sortedRowOrder;

		/// <summary>
		/// Every frame is composed here and then copied to the screen. The Width and Height setters
		/// and the row methods resize it to follow the control and the row count.
		/// </summary>
		private Bitmap _bitmap;
		private Bitmap _draggingHeaderBitmap;
		/// <summary>
		/// Copy of the locked column 0 body, rebuilt by DrawColumns on each paint. DrawLockedColumn
		/// draws it at x 0, so the column stays in place while the other columns pan.
		/// </summary>
		private Bitmap _firstColumnBitmap;
		/// <summary>
		/// Header counterpart of _firstColumnBitmap. DrawHeader rebuilds it and OnPaint draws it at
		/// 0,0 over the panned headers.
		/// </summary>
		private Bitmap _firstColHeaderBitmap;

		/// <summary>
		/// A ContextMenuClick handler sets this to true to skip the built-in lock and show/hide
		/// handling in ContextMenuItemClick.
		/// </summary>
		private bool _clickHandled;
		private bool _allLocked;
		private bool _contextPopupEnabled;
		/// <summary>
		/// Becomes true once a press in the row area has moved more than 10 px on either axis.
		/// OnMouseUp then does not select a row.
		/// </summary>
		private bool _dragging;
		private bool _draggingHeader;
		private bool _headerMouseDown;
		private bool _listviewMouseDown;
		private bool _sortable;
		/// <summary>
		/// Records at the time of the press whether the right end of the columns was already inside
		/// the control. OnMouseMove uses it to decide whether a leftward pan snaps to the right
		/// edge.
		/// </summary>
		private bool _rightSideVisible;
		
		/// <summary>
		/// Cells equal to this string count as blank in SortByColumn: they are left out of the
		/// numeric test and moved to the end.
		/// </summary>
		private string _emptyFieldSortString;

		private ClickStruct _lastClick;
		private Color _hilightBackColor;
		private Color _hilightForeColor;
		private ColumnStruct[] _columns;
		private ContextMenu _popupMenu;
		// The caller's row menu; _popupMenu holds the column menu a header click builds.
		private ContextMenu _rowPopupMenu;
		private Font _rowFont;
		private Font _titleFont;

        private int _resizerWidth;
        private int _headerHeight;
        private int _headerMouseX;
        /// <summary>
        /// Distance from the left edge of the pressed header to the press point, so a dragged
        /// header stays at the same spot under the cursor.
        /// </summary>
        private int _headerClickXOffset;
        /// <summary>
        /// With _headerRightX, the on-screen horizontal span of the pressed header. It moves with
        /// the cursor while the header is dragged.
        /// </summary>
        private int _headerLeftX;
        private int _headerRightX;
        private int _listviewMouseX;
        private int _listviewMouseY;
        /// <summary>
        /// Horizontal and vertical pan of the content, kept at 0 or below. It is subtracted from
        /// mouse points to get content coordinates and added to x or y when drawing.
        /// </summary>
        private int _listviewXOffset;
        private int _listviewYOffset;
        /// <summary>
        /// Offsets at the moment of a row-area press. A pan adds the total mouse movement to these,
        /// so small steps do not build up error.
        /// </summary>
        private int _prevListviewXOffset;
        private int _prevListviewYOffset;
        private int _rowHeight;
		private int _rowHeightAdjustment;
        /// <summary>
        /// -1 means no row is selected.
        /// </summary>
        private int _rowSelected;
        private int _scrollArrowWidth;
        /// <summary>
        /// The press arguments that ClickHoldTimerTick uses again for the popup position and the
        /// closing OnMouseUp.
        /// </summary>
        private MouseEventArgs _clickHoldArgs;
        private Point _lastMouseDownPt;
        private Timer _scrollTimer;
        private Timer _clickHoldTimer;

		public event ListViewClickEvent RowClick;
		public event ListViewClickEvent RowSelectedChange;
		public event ListViewClickEvent SelectedRowClick;
		public event ListViewClickEvent ContextMenuClick;

		/// <summary>
		/// The fonts are set through their properties, so _rowHeight, _headerHeight and the arrow
		/// and resizer widths are measured during construction. The click-hold timer fires 1000 ms
		/// after a header press.
		/// </summary>
		public CALDAVIOBaseListView()
		{
			_bitmap = new Bitmap(10, 10);
			TitleFont = new Font("Tahoma", 8, FontStyle.Bold);
			RowFont = new Font("Tahoma", 8, FontStyle.Bold);
			_scrollTimer = new Timer();
			_scrollTimer.Tick += new EventHandler(ScrollTimerTick);
			_clickHoldTimer = new Timer();
			_clickHoldTimer.Interval = 1000;
			_clickHoldTimer.Tick += new EventHandler(ClickHoldTimerTick);
			_headerMouseX = 0;
			_headerClickXOffset = 0;
			_headerLeftX = 0;
			_headerRightX = 0;
			_listviewMouseDown = false;
			_listviewMouseX = 0;
			_listviewMouseY = 0;
			_listviewXOffset = _listviewYOffset = 0;
			_rowSelected = -1;
			_hilightBackColor = SystemColors.Highlight;
			_hilightForeColor = SystemColors.HighlightText;
			_initialColumnOrder = new ArrayList();
			_contextPopupEnabled = true;
			EnabledChanged += new EventHandler(ListViewEnabledChanged);
			_rowHeightAdjustment = 0;
		}

		/// <summary>
		/// Same setup as the default constructor, but it starts with a copy of the given columns.
		/// </summary>
		public CALDAVIOBaseListView(ColumnStruct[] columns)
		{
			Columns = columns;
			TitleFont = new Font("Tahoma", 8, FontStyle.Bold);
			RowFont = new Font("Tahoma", 8, FontStyle.Bold);
			_bitmap = new Bitmap(10, 10);
			_listviewXOffset = _listviewYOffset = 0;
			_initialColumnOrder = new ArrayList();
			_rowSelected = -1;
			_hilightBackColor = SystemColors.Highlight;
			_hilightForeColor = SystemColors.HighlightText;
			_scrollTimer = new Timer();
			_scrollTimer.Tick += new EventHandler(ScrollTimerTick);
			_clickHoldTimer = new Timer();
			_clickHoldTimer.Interval = 1000;
			_clickHoldTimer.Tick += new EventHandler(ClickHoldTimerTick);
			_contextPopupEnabled = true;
			EnabledChanged += new EventHandler(ListViewEnabledChanged);
		}

		public bool ClickHandled
		{
			get
			{
				return _clickHandled;
			}
			set
			{
				_clickHandled = value;
			}
		}

		/// <summary>
		/// The setter copies the elements into a new array, so swapping array slots later does not
		/// reach the caller's array. The cell lists stay shared with it, though. Null clears the
		/// columns; an empty array leaves the current columns in place.
		/// </summary>
		public ColumnStruct[] Columns
		{
			get
			{
				return _columns;
			}
			set
			{
				if (value == null)
				{
					_columns = value;
					return;
				}

				if (value.Length > 0)
				{
					_columns = new ColumnStruct[value.Length];
					for (int x=0; x<value.Length; x++)
					{
						_columns[x] = value[x];
					}
				}
			}
		}

		public bool ContextPopupEnabled
		{
			get
			{
				return _contextPopupEnabled;
			}
			set
			{
				_contextPopupEnabled = value;
			}
		}

		public string EmptyFieldSortString
		{
			get
			{
				return _emptyFieldSortString;
			}
			set
			{
				_emptyFieldSortString = value;
			}
		}

		/// <summary>
		/// Lock state is stored on column 0 itself, so it moves with that struct if columns are
		/// reordered. Unlocking drops the cached body bitmap so DrawLockedColumn stops drawing it.
		/// </summary>
		public bool FirstColumnLocked
		{
			get
			{
				if (_columns != null && _columns[0]._locked == true)
				{
					return true;
				}
				return false;
			}
			set
			{
				if (_columns != null)
				{
					_columns[0]._locked = value;
				}
				if (_columns[0]._locked == false)
				{
					_firstColumnBitmap = null;
				}
			}
		}

		/// <summary>
		/// Locking everything also turns off the header popup. Unlocking turns the popup back on,
		/// whatever ContextPopupEnabled held before.
		/// </summary>
		public bool AllColumnsLocked
		{
			get
			{
				return _allLocked;
			}
			set
			{
				_allLocked = value;
				_contextPopupEnabled = true;
				if (_allLocked == true)
				{
					_contextPopupEnabled = false;
				}
			}
		}

		/// <summary>
		/// Hides the base Width so the backing bitmap is replaced before the control resizes. Code
		/// that sets Width through a Control reference uses the base property instead and skips
		/// this.
		/// </summary>
		public new int Width
		{
			get
			{
				return base.Width;
			}
			set
			{
				if (_bitmap.Width != value)
					ReplaceBitmap(value, _bitmap.Height);

				base.Width = value;
			}
		}

		public new int Height
		{
			get
			{
				return base.Height;
			}
			set
			{
				if (_bitmap.Height != value)
					ReplaceBitmap(_bitmap.Width, value);

				base.Height = value;
			}
		}

		public int HeaderHeight
		{
			get
			{
				return _headerHeight;
			}
		}

		public int RowHeight
		{
			get
			{
				return _rowHeight;
			}
		}

		/// <summary>
		/// Setting this measures a fixed sample string in the row font, adds the MultiAdjust-ed
		/// adjustment, and stores the result as the new row height. It needs CreateGraphics, so the
		/// control must be able to create a handle.
		/// </summary>
		public int RowHeightAdjustment
		{
			get
			{
				return _rowHeightAdjustment;
			}
			set
			{
				_rowHeightAdjustment = value;
				Graphics g = CreateGraphics();
				_rowHeight = (int)(g.MeasureString("Wljpqgfy", _rowFont).Height + BaseGlobals.MultiAdjust(_rowHeightAdjustment, true, true));
				g.Dispose();
			}
		}
		
		/// <summary>
		/// Assigned as the control's ContextMenu by OnMouseUp once a row is selected, and cleared
		/// again on the next press.
		/// </summary>
		public ContextMenu PopupMenu
		{
			get
			{
				return _rowPopupMenu;
			}
			set
			{
				_rowPopupMenu = value;
			}
		}

		public Color HilightBackColor
		{
			get
			{
				return _hilightBackColor;
			}
			set
			{
				_hilightBackColor = value;
			}
		}

		public Color HilightForeColor
		{
			get
			{
				return _hilightForeColor;
			}
			set
			{
				_hilightForeColor = value;
			}
		}

		/// <summary>
		/// Built on first read with one white entry per current row. DrawColumns cycles through the
		/// list, so a shorter list repeats: with two colours, rows 0, 2, 4 get the first and rows
		/// 1, 3, 5 the second.
		/// </summary>
		public ArrayList RowBackColors
		{
			get
			{
				if (_rowBackColors == null)
				{
					_rowBackColors = new ArrayList();
					for(int x=0;x<NumRows;x++)
					{
						_rowBackColors.Add(Color.White);
					}
				}

				return _rowBackColors;
			}
			set
			{
				_rowBackColors = value;
			}
		}

		/// <summary>
		/// Built on first read like RowBackColors, and cycled the same way in DrawColumns.
		/// </summary>
		public ArrayList RowForeColors
		{
			get
			{
				if (_rowForeColors == null)
				{
					_rowForeColors = new ArrayList();
					for (int x = 0; x < NumRows; x++)
					{
						_rowForeColors.Add(SystemColors.WindowText);
					}
				}

				return _rowForeColors;
			}
			set
			{
				_rowForeColors = value;
			}
		}

		/// <summary>
		/// Used in place of RowBackColors only while the control is disabled. It has its own cycle
		/// counter in DrawColumns.
		/// </summary>
		public ArrayList DisabledRowBackColors
		{
			get
			{
				if (_disabledRowBackColors == null)
				{
					_disabledRowBackColors = new ArrayList();
					for (int x = 0; x < NumRows; x++)
					{
						_disabledRowBackColors.Add(SystemColors.ControlLight);
					}
				}

				return _disabledRowBackColors;
			}
			set
			{
				_disabledRowBackColors = value;
			}
		}

		public ArrayList DisabledRowForeColors
		{
			get
			{
				if (_disabledRowForeColors == null)
				{
					_disabledRowForeColors = new ArrayList();
					for (int x = 0; x < NumRows; x++)
					{
						_disabledRowForeColors.Add(SystemColors.GrayText);
					}
				}

				return _disabledRowForeColors;
			}
			set
			{
				_disabledRowForeColors = value;
			}
		}

		/// <summary>
		/// Routes through the hiding Width and Height setters so the bitmap follows the new size
		/// before the location is set.
		/// </summary>
		public new Rectangle Bounds
		{
			get
			{
				return base.Bounds;
			}
			set
			{
				Width = value.Width;
				Height = value.Height;
				this.Location = new Point(value.X, value.Y);
			}
		}

		/// <summary>
		/// Setting this does not repaint; callers need to call Refresh to show the change.
		/// </summary>
		public int RowSelected
		{
			get
			{
				return _rowSelected;
			}
			set
			{
				_rowSelected = value;
			}
		}

		/// <summary>
		/// A new font is taken only on first set or when its Size differs. A font of the same size
		/// but a different family or style is ignored, and _rowHeight is measured again only when a
		/// font is taken.
		/// </summary>
		public Font RowFont
		{
			get
			{
				return _rowFont;
			}
			set
			{
				if (_rowFont == null || _rowFont.Size != value.Size)
				{
					_rowFont = value;
					Graphics g = CreateGraphics();
					_rowHeight = (int)(g.MeasureString("Wljpqgfy", _rowFont).Height + BaseGlobals.MultiAdjust(_rowHeightAdjustment, true, true));
					g.Dispose();
				}
			}
		}

		public bool Sortable
		{
			get
			{
				return _sortable;
			}
			set
			{
				_sortable = value;
			}
		}

		/// <summary>
		/// Same size-only rule as RowFont. Besides the header height, it also sets the
		/// MultiAdjust-ed scroll arrow width (8) and resizer width (2 plus 2), which MouseClick and
		/// DrawHeader use for hit zones.
		/// </summary>
		public Font TitleFont
		{
			get
			{
				return _titleFont;
			}
			set
			{
				if (_titleFont == null || _titleFont.Size != value.Size)
				{
					_titleFont = value;
					Graphics g = CreateGraphics();
					_headerHeight = (int)g.MeasureString("Wljpqgfy", _titleFont).Height + BaseGlobals.MultiAdjust(2, true, true);
					_scrollArrowWidth = BaseGlobals.MultiAdjust(8, true, true);
					_resizerWidth = BaseGlobals.MultiAdjust(2, true, true) + 2;
					g.Dispose();
				}
			}
		}

		public int NumVisibleColumns
		{
			get
			{
				int visibleColumns = 0;

				if (_columns != null)
				{
					for (int x = 0; x < _columns.Length; x++)
					{
						if (_columns[x]._visible == true)
						{
							visibleColumns++;
						}
					}
				}

				return visibleColumns;
			}
		}

		/// <summary>
		/// Row count is the longest cell list among visible columns; hidden columns do not count,
		/// even if they hold more cells.
		/// </summary>
		public int NumRows
		{
			get
			{
				int maxRows = 0;

				if (_columns != null)
				{
					for (int x = 0; x < _columns.Length; x++)
					{
						if (_columns[x]._visible == true)
						{
							if (_columns[x]._strings.Count > maxRows)
							{
								maxRows = _columns[x]._strings.Count;
							}
						}
					}
				}

				return maxRows;
			}
		}

		/// <summary>
		/// row[i] is appended to column i. Extra values are dropped, and a short array leaves later
		/// columns one cell shorter. The bitmap then grows to rows times row height plus header,
		/// but never below the control height. For example, 20 rows of 15 px with a 17 px header
		/// need 317 px.
		/// </summary>
		public void AddRow(string[] row)
		{
            int Y;
			if (_columns != null && row != null)
			{
				for (Y = 0; Y < _columns.Length && Y < row.Length; Y++)
				{
					_columns[Y]._strings.Add(row[Y]);
				}
			}
			int height = NumRows * _rowHeight + _headerHeight;
			if (height < this.Height)
			{
				height = this.Height;
			}
			if (_bitmap.Height != height)
				ReplaceBitmap(_bitmap.Width, height);
		}

		/// <summary>
		/// Removing a row above the selection moves the selection up one. Removing the selected row
		/// itself keeps the same index, now showing the following row, or -1 if that index is past
		/// the end. When the view is scrolled down, it moves back by one row height, and never
		/// above 0.
		/// </summary>
		public void RemoveRow(int index)
		{
            int Y;
			if (NumRows > index)
			{
				for (Y = 0; Y < _columns.Length; Y++)
				{
					if (_columns[Y]._strings.Count > index)
					{
						_columns[Y]._strings.RemoveAt(index);
					}
				}

				if (index < _rowSelected)
				{
					_rowSelected--;
				}

				if (_rowSelected >= NumRows)
				{
					_rowSelected = -1;
				}
			}
			int height = NumRows * _rowHeight + _headerHeight;
			if (height < this.Height)
			{
				height = this.Height;
			}
			if (_listviewYOffset < 0)
			{
				_listviewYOffset += _rowHeight;

				//readjust the offset if the list is at the top
				if (_listviewYOffset > 0)
				{
					_listviewYOffset = 0;
				}
			}
			ReplaceBitmap(_bitmap.Width, height);
		}

		/// <summary>
		/// Swaps the backing bitmap for a new one of the given size and disposes the old one.
		/// </summary>
		private void ReplaceBitmap(int width, int height)
		{
			Bitmap oldBitmap = _bitmap;
			_bitmap = new Bitmap(width, height);
			oldBitmap.Dispose();
		}

		/// <summary>
		/// Cells are taken from every column long enough, hidden ones included. Shorter columns are
		/// skipped, so later values move to lower positions in the result. Returns null when index
		/// is not below NumRows.
		/// </summary>
		public ArrayList GetRow(int index)
		{
            int X;
			if (NumRows > index)
			{
				ArrayList row = new ArrayList();

				for (X = 0; X < _columns.Length; X++)
				{
					if (_columns[X]._strings.Count > index)
					{
						row.Add(_columns[X]._strings[index]);
					}
				}

				return row;
			}

			return null;
		}

        /// <summary>
        /// Inserts only into columns that already have more than index cells. When the list is
        /// empty, it falls back to AddRow and index is ignored. Because addToRowSelected is set
        /// whenever a row is selected, the selection index goes up by one on each insert that finds
        /// a selection.
        /// </summary>
        public void InsertRow(string[] row, int index)
        {
            int X;
            bool addToRowSelected = false;

            if (_rowSelected >= 0)
            {
                addToRowSelected = true;
            }

            if (_columns != null && row != null)
            {
                if (NumRows > 0)
                {
                    for (X = 0; X < _columns.Length && X < row.Length; X++)
                    {
                        if (_columns[X]._strings.Count > index)
                        {
                            _columns[X]._strings.Insert(index, row[X]);

                            if (index <= _rowSelected)
                            {
                                addToRowSelected = true;
                            }
                        }
                    }
                }
                else
                {
                    AddRow(row);
                }
            }

            if (addToRowSelected)
            {
                _rowSelected++;
            }

        }
        
		/// <summary>
		/// Builds an array one longer, copies the current columns into it and puts the new one
		/// last. For example, 3 columns give a 4-slot array with the new column at index 3, and a
		/// null or empty array gives a single slot. The bitmap is not resized here.
		/// </summary>
		public void AddColumn(ColumnStruct column)
		{
            ColumnStruct[] columns = new ColumnStruct[1];
            int I = 0;

            if (Columns != null)
            {
                I = Columns.Length;
                if (Columns.Length > 0)
                {
                    I++;
                    columns = Columns;
                }
                else
                {
                    I = 1;
                }
            }

            if (I <= 0)
            {
                I = 1;
            }
            
			_columns = new ColumnStruct[I];
			
			if (columns != null)
			{
                int J;

                for (J = 0; J < columns.Length && J < _columns.Length; J++)
				{
					_columns[J] = columns[J];
				}
			}

			_columns[I - 1] = column;
		}

		/// <summary>
		/// Columns and their settings stay; only the cell lists are emptied. The vertical scroll is
		/// reset but the horizontal pan is kept.
		/// </summary>
		public void ClearAll()
		{
			this.RowSelected = -1;
			_listviewYOffset = 0;
			for (int x = 0; x < _columns.Length; x++)
			{
				_columns[x]._strings.Clear();
			}
		}

		private void ListViewEnabledChanged(object sender, EventArgs e)
		{
			Refresh();
		}

		/// <summary>
		/// OnPaint covers the whole visible area by copying from _bitmap, so no background erase is
		/// done here.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			//Do nothing
		}

		/// <summary>
		/// The drawing order is the stacking order. DrawColumns clears the bitmap and draws the
		/// panned bodies, then the locked body goes over them, then the headers, then the dragged
		/// header. The locked header image is laid on last so it covers any header panned beneath
		/// it.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (Enabled == true)
			{
				BackColor = SystemColors.Window;
			}
			else
			{
				BackColor = SystemColors.Control;
			}

			// Resets the pan when it points past the full content width, for example after columns
			// were hidden or narrowed.
			if (Math.Abs(_listviewXOffset) > this.GetListViewWidth())
			{
				_listviewXOffset = 0;
			}
			DrawColumns(e.ClipRectangle);
			DrawLockedColumn(e.ClipRectangle);
			DrawHeader(e.ClipRectangle);
			DrawDraggingHeader(e.ClipRectangle);
			Graphics g = Graphics.FromImage(_bitmap);
			if (_draggingHeader && _draggingHeaderBitmap != null)
			{
				g.DrawImage(_draggingHeaderBitmap, _headerLeftX, 0);
			}
			if (_firstColHeaderBitmap != null && _firstColHeaderBitmap.Width > 1)
			{
				g.DrawImage(_firstColHeaderBitmap, 0, 0);
			}
			// The locked-column images are disposed after every frame; DrawColumns and DrawHeader
			// make new ones on the next paint.
			if (_firstColumnBitmap != null)
			{
				_firstColumnBitmap.Dispose();
			}
			if (_firstColHeaderBitmap != null)
			{
				_firstColHeaderBitmap.Dispose();
			}

            g.DrawRectangle(new Pen(Color.Black), new Rectangle(0, 0, Width-1, Height-1));
			// Only the clip rectangle is copied from the bitmap to the screen, at the same
			// position.
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			g.Dispose();
		}

		/// <summary>
		/// Each press classifies the point once through MouseClick. The result stays in _lastClick
		/// for OnMouseMove, OnMouseUp and the timers.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
			_lastMouseDownPt = new Point(e.X, e.Y);

			if (Enabled == false)
			{
				return;
			}

			Focus();

			// A row menu assigned by the last OnMouseUp is dropped on every press; OnMouseUp sets
			// it again when a row ends up selected.
			if (ContextMenu != null)
			{
				ContextMenu = null;
			}

			_lastClick = MouseClick(new Point(e.X, e.Y));

			if (_lastClick._type == ClickType.header)
			{
				if (_allLocked == true)
				{
					return;
				}
				if (e.Button == MouseButtons.Left)
				{
					_headerMouseDown = true;
					_headerMouseX = e.X;
					_headerLeftX = 0;
					// Header left edge is the sum of the widths of the visible columns before the
					// pressed one, passed through MultiAdjust, plus the pan. For example, visible
					// widths 50 and 80 before column 2 give MultiAdjust(130) + _listviewXOffset.
					for (int x = 0; x < _lastClick._column; x++)
					{
						if (_columns[x]._visible)
						{
							_headerLeftX += (int)_columns[x]._width;
						}
					}
					_headerLeftX = BaseGlobals.MultiAdjust(_headerLeftX, true, true) + _listviewXOffset;
					_headerRightX = _headerLeftX + BaseGlobals.MultiAdjust(_columns[_lastClick._column]._width, true, true); ;
					_headerClickXOffset = _headerMouseX - _headerLeftX;
					
					//set column left X and Right X
					_lastClick._columnLeftX = _headerLeftX;
					_lastClick._columnRightX = _headerRightX;

					// Only when FullFramework is false does a held header press start the
					// one-second timer that later opens the column menu.
					if (BaseGlobals.FullFramework == false)
					{
						_clickHoldTimer.Enabled = true;
						_clickHoldArgs = e;
					}

					Refresh();
					return;
				}
				else if (e.Button == MouseButtons.Right)
				{
					// A right press on a header builds and shows the column menu. It then calls
					// OnMouseUp directly to clear the press state instead of waiting for the
					// release.
					if (_contextPopupEnabled == true)
					{
						_popupMenu = new ContextMenu();
						this.PopupContextMenu();
						this.ContextMenu = _popupMenu;
						ContextMenu.Show(this, new Point(e.X, e.Y));
						this.ContextMenu = null;
					}
					this.OnMouseUp(e);
					return;
				}
			}
			else if (_lastClick._type == ClickType.resize)
			{
				_columns[_lastClick._column]._resizePress = true;
				Refresh();
				return;
			}
			else if (_lastClick._type == ClickType.row)
			{
				_listviewMouseDown = true;
				_listviewMouseX = e.X;
				_listviewMouseY = e.Y;
				_prevListviewXOffset = _listviewXOffset;
				_prevListviewYOffset = _listviewYOffset;

				// True when the right end of the content is already inside the control at the
				// press, with 1 px of slack.
				if (this.GetListViewWidth() + 1 + _listviewXOffset < this.Width)
				{
					_rightSideVisible = true;
				}
			}
			else if (_lastClick._type == ClickType.scrollLeft)
			{
				// Each press, and each later 100 ms tick of _scrollTimer, moves the text right by
				// MultiAdjust(3) toward 0. This continues until mouse up stops the timer.
				_columns[_lastClick._column]._lScrollPress = true;

				if (_columns[_lastClick._column]._scrollPosition < 0)
				{
					int offSet = _columns[_lastClick._column]._scrollPosition;
					offSet += BaseGlobals.MultiAdjust(3, true, true);
					if (offSet > 0)
					{
						offSet = 0;
					}
					_columns[_lastClick._column]._scrollPosition = offSet;
				}
				Refresh();

				_scrollTimer.Interval = 100;
				_scrollTimer.Enabled = true;
			}
			else if (_lastClick._type == ClickType.scrollRight)
			{
				// Moves the text left by MultiAdjust(3) per step. Nothing here sets a lower limit;
				// DrawHeader stops showing the right arrow once the text end is inside the column.
				_columns[_lastClick._column]._rScrollPress = true;
				int offSet = _columns[_lastClick._column]._scrollPosition;
				offSet -= BaseGlobals.MultiAdjust(3, true, true);
				if (offSet > 0)
				{
					offSet = 0;
				}
				_columns[_lastClick._column]._scrollPosition = offSet;
				Refresh();

				_scrollTimer.Interval = 100;
				_scrollTimer.Enabled = true;
			}
		}

		/// <summary>
		/// One handler covers header dragging, row-area panning and column resizing. It branches on
		/// the flags OnMouseDown set.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);

			Point pt = new Point(e.X, e.Y);
			if (Enabled == false)
			{
				return;
			}

			if (_headerMouseDown == true && _allLocked == false)
			{
				// Column 0 starts a header drag only when moved more than 10 px to the right and
				// not locked. Other columns start after 10 px of movement either way.
				if (_lastClick._column == 0)
				{
					if (e.X > _headerMouseX + 10 && _draggingHeader == false && this.FirstColumnLocked == false)
					{
						_draggingHeader = true;
					}
				}
				else if (e.X <= _headerMouseX - 10 || e.X >= _headerMouseX + 10)
				{
					if (_draggingHeader == false)
					{
						_draggingHeader = true;
					}
				}

				if (_draggingHeader == true && this.NumVisibleColumns == 2 && this.FirstColumnLocked == true)
				{
					//if the only two columns shown are the locked col and one other, then both can't be moved
					_draggingHeader = false;
				}

				if (_draggingHeader)
				{
					// The header keeps its width and follows the cursor at the same grab offset.
					int clickWidth = _headerRightX - _headerLeftX;
					_headerLeftX = e.X - _headerClickXOffset;
					_headerRightX = _headerLeftX + clickWidth;
					Refresh();
				}
			}

			if (_listviewMouseDown == true)
			{
				// Total content width in pixels, from the visible column widths passed through
				// MultiAdjust, used to limit horizontal panning.
				int realWidth = 0;
				for (int x = 0; x < _columns.Length; x++)
				{
					if (_columns[x]._visible)
					{
						realWidth += _columns[x]._width;
					}
				}
				realWidth = BaseGlobals.MultiAdjust(realWidth, true, true);
				int prevXOffset = _listviewXOffset;
				int prevYOffset = _listviewYOffset;
				int xoffset = (int)(e.X - _listviewMouseX);
				int yoffset = (int)(e.Y - _listviewMouseY);

				// Movement under 10 px on both axes is ignored. Once past that, _dragging stays
				// set and every later move pans.
				if (xoffset > 10 || yoffset > 10 ||
					xoffset < -10 || yoffset < -10 || _dragging == true)
				{
					_dragging = true;

					bool tooFar = false;
					// A leftward pan is stopped when the content fits, or when the move would
					// leave a gap past the right edge with a 5 px margin. If the right side was
					// hidden at the press, it snaps so the content ends 5 px inside. Example:
					// Width 300, realWidth 400, start offset 0, move -120: 400 - 120 + 5 = 285 <=
					// 300, so the offset becomes 300 - 400 - 5 = -105.
					if (realWidth <= this.Width ||
						(realWidth + _prevListviewXOffset + xoffset + 5) <= this.Width)
					{
						if (xoffset < 0)
						{
							if (_rightSideVisible == false)
							{
								_listviewXOffset = this.Width - realWidth - 5;
							}
							tooFar = true;
						}
					}

					// Also stops a leftward pan that would leave less than 10 px of content on
					// screen.
					if (xoffset < 0 && _prevListviewXOffset + xoffset < -realWidth + 10)
					{
						tooFar = true;
					}

					if (tooFar == false)
					{
						_listviewXOffset = (int)(_prevListviewXOffset + xoffset);
					}

					if (_listviewXOffset > 0)
					{
						_listviewXOffset = 0;
					}

					// An upward pan is limited so the list bottom does not rise above the control
					// bottom. yoffset is reduced so the final offset equals Height minus the list
					// height.
					if (yoffset < 0)
					{
						if (this.GetListViewHeight() + (_prevListviewYOffset + yoffset) < this.Height)
						{
							yoffset = this.Height - this.GetListViewHeight() - _prevListviewYOffset;
						}
					}
					_listviewYOffset = (int)(_prevListviewYOffset + yoffset);
					if (_listviewYOffset > 0)
					{
						_listviewYOffset = 0;
					}

					// With every column locked, horizontal panning is cancelled after each move.
					if (_allLocked == true)
					{
						_listviewXOffset = 0;
					}

					if (prevXOffset != _listviewXOffset || prevYOffset != _listviewYOffset)
					{
						Refresh();
					}
				}
			}
			else
			{
				// When not panning, the point is moved into content coordinates for the resize
				// code below.
				pt.X -= _listviewXOffset;
				pt.Y -= _listviewYOffset;
			}

			for (int x = 0; x < _columns.Length; x++)
			{
				if (_columns[x]._visible)
				{
					if (_columns[x]._resizePress == true && Enabled == true)
					{
						// The locked column is drawn at x 0 without the pan. Its point is
						// therefore turned back to screen coordinates, and resizing stops within 5
						// px of the control's right edge.
						if (x == 0 && this.FirstColumnLocked == true)
						{
							if (pt.X >= Width - BaseGlobals.MultiAdjust(5, true, true))
							{
								return;
							}
							pt.X += _listviewXOffset;
							pt.Y += _listviewYOffset;
						}
						int startX = 0;
						for (int y = 0; y < x; y++)
						{
							if (_columns[y]._visible)
							{
								startX += _columns[y]._width;
							}
						}
						int strWidth = LargestStringLength(_columns[x]._strings, _rowFont);
						startX = BaseGlobals.MultiAdjust(startX, true, true);
						int scrollWidth = BaseGlobals.MultiAdjust(2, true, true);
						// When column 0 is locked, other columns only resize while the pointer is
						// to the right of the locked column plus 3, the area it covers.
						if (this.FirstColumnLocked == true)
						{
							scrollWidth = BaseGlobals.MultiAdjust(_columns[0]._width + 3, true, true);
						}

						if (x == 0 || (pt.X > startX && e.X > scrollWidth))
						{
							// The new stored width is the pointer distance from the column start,
							// divided by ZoomFactor times DpiFactor, rounded, plus 1. Example: 99
							// px with a factor product of 1 gives 99.5, which becomes 99 and then
							// 100. Widths of 5 or less are refused.
							int width = (int)(((float)(pt.X - startX) / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor)) + 0.5);
							width++;
							if (width > 5)
							{
								// If the text is scrolled left and the column, at its width before
								// this change, already shows up to the end of the longest string,
								// the scroll position is set to width minus string width so the
								// text end lines up with the right edge.
								if (_columns[x]._scrollPosition < 0 && (BaseGlobals.MultiAdjust(_columns[x]._width, true, true) - _columns[x]._scrollPosition) >= strWidth)
								{
									_columns[x]._scrollPosition = BaseGlobals.MultiAdjust(_columns[x]._width, true, true) - strWidth;
								}
								_columns[x]._width = width;
								Refresh();
								return;
							}
						}
						else if (e.X < scrollWidth)
						{
							// When the pointer is over the locked column, the width is computed as
							// if the pointer sat at scrollWidth, so the column does not shrink
							// underneath it.
							int width = (int)(((float)(scrollWidth - startX) / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor)) + 0.5);
							width++;
							if (width > 5)
							{
								if (_columns[x]._scrollPosition < 0 && (BaseGlobals.MultiAdjust(_columns[x]._width, true, true) - _columns[x]._scrollPosition) >= strWidth)
								{
									_columns[x]._scrollPosition = BaseGlobals.MultiAdjust(_columns[x]._width, true, true) - strWidth;
								}
								_columns[x]._width = width;
								Refresh();
								return;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Release clears all press state and stops the scroll timer before anything else, so a
		/// disabled control still ends a drag cleanly.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			_headerMouseDown = false;
			_listviewMouseDown = false;
			_rightSideVisible = false;
			_listviewMouseX = 0;
			_listviewMouseY = 0;
			_scrollTimer.Enabled = false;

			if (Enabled == false)
			{
				_dragging = false;
				return;
			}

            ClickStruct newClick;

			// A sort needs a left release over the same sortable header that was pressed, with no
			// header drag in between.
			if (_lastClick._type == ClickType.header && _draggingHeader == false)
			{
				if (e.Button == MouseButtons.Left)
				{
					newClick = MouseClick(new Point(e.X, e.Y));
					if (newClick._column == _lastClick._column && newClick._type == ClickType.header &&
						e.X > 0 && e.Y > 0 && _columns[newClick._column]._sortable)
					{
						SortByColumn(newClick._column);
					}
				}
			}

			//perform the drag header actions
			if (_draggingHeader)
			{
				int dragPos = -1;
				
				//this is done to make sure part of the header is crossing another
				//column before it is dropped in the right place.
				if (_headerLeftX > _lastClick._columnRightX || _headerRightX < _lastClick._columnLeftX)
				{
					dragPos = GetNewDraggedColumnIndex();
				}

				// A drop inside the original span leaves dragPos at -1, and ReindexColumn ignores
				// -1, so nothing moves.
				if(dragPos != _lastClick._column)
				{
					ReindexColumn(_lastClick._column, dragPos);
				}
				_draggingHeader = false;
				_headerClickXOffset = 0;
				_headerLeftX = 0;
				_headerMouseX = 0;
				_headerRightX = 0;
			}

			// Selection happens only on a click that did not pan, in a column marked selectable.
			// The row index comes from the press, not the release.
			if (_dragging == false && _lastClick._type == ClickType.row && _columns[_lastClick._column]._selectable == true)
			{
				int prevSelected = _rowSelected;
				_rowSelected = _lastClick._row;
				ArrayList rowDetails = new ArrayList();
				for (int x = 0; x < _columns.Length; x++)
				{
					if (_columns[x]._visible)
					{
						string holder = "";
						if (_columns[x]._strings.Count > _rowSelected)
						{
							holder = (string)_columns[x]._strings[_rowSelected];
						}
						if (holder != "")
						{
							rowDetails.Add(holder);
						}
					}
				}

				//clear the rowselected if the row is empty
				if (rowDetails.Count == 0)
				{
					_rowSelected = -1;
				}

				// RowClick fires on every such click. RowSelectedChange fires when the index
				// changed, and SelectedRowClick fires when it did not, which includes -1 staying
				// -1.
				if (RowClick != null)
				{
					RowClick(this, _lastClick._column, _rowSelected, rowDetails);
				}

				if (prevSelected != _rowSelected)
				{
					if (RowSelectedChange != null)
					{
						RowSelectedChange(this, _lastClick._column, _rowSelected, rowDetails);
					}
				}

				if (prevSelected == _rowSelected)
				{
					if (SelectedRowClick != null)
					{
						SelectedRowClick(this, _lastClick._column, _rowSelected, rowDetails);
					}
				}

				if (_rowSelected >= 0)
				{
					ContextMenu = PopupMenu;
				}
			}
			_dragging = false;
			// Clears the first pressed arrow or resizer flag found among visible columns, since
			// one press sets at most one of them.
			for (int x = 0; x < _columns.Length; x++)
			{
				if (_columns[x]._visible)
				{
					if (_columns[x]._lScrollPress == true)
					{
						_columns[x]._lScrollPress = false;
						break;
					}
					else if (_columns[x]._rScrollPress == true)
					{
						_columns[x]._rScrollPress = false;
						break;
					}
					else if (_columns[x]._resizePress == true)
					{
						_columns[x]._resizePress = false;
						break;
					}
				}

			}
			Refresh();
		}

		/// <summary>
		/// Walks the visible columns, adding MultiAdjust-ed widths in content coordinates. The
		/// locked column 0 is tested against the raw screen x because it does not pan. movingX ends
		/// at the left edge of the hit column and w at its width.
		/// </summary>
		private ClickStruct MouseClick(Point pt)
		{
			ColumnStruct clickColumn = new ColumnStruct();
			ClickStruct clickStruct = new ClickStruct(pt);

			int xOffset = pt.X - _listviewXOffset;
			int yOffset = pt.Y - _listviewYOffset;
			int wrapXOffset = xOffset;
			int w = 0;
			int x = 0;
			int movingX = 0;
			for (int y = 0; y < _columns.Length; y++)
			{
				if (_columns[y]._visible)
				{
					w = BaseGlobals.MultiAdjust(_columns[y]._width, true, true);
					x += w;
					if (y == 0 && this.FirstColumnLocked == true && pt.X <= w)
					{
						wrapXOffset = pt.X;
						clickStruct._column = y;
						clickColumn = _columns[y];
						break;
					}
					else if (xOffset <= x)
					{
						clickStruct._column = y;
						clickColumn = _columns[y];
						break;
					}
					movingX += w;
				}
			}

			if (clickStruct._column > -1)
			{
				// The header band is tested with the screen y, because headers do not scroll
				// vertically.
				if (clickColumn._hasHeader == true && pt.Y < _headerHeight)
				{
					clickStruct._type = ClickType.header;
					// The left arrow zone covers the first arrow width of a header whose text is
					// scrolled left.
					if (clickColumn._scrollable == true &&
						clickColumn._scrollPosition < 0 &&
						xOffset <= movingX + _scrollArrowWidth)
					{
						clickStruct._type = ClickType.scrollLeft;
					}

					int strWidth = LargestStringLength(clickColumn._strings, _rowFont);
					int scrollPos = clickColumn._scrollPosition;

					if (clickStruct._type == ClickType.header)
					{
						int resizerWidth = 0;
						if (clickColumn._resizable == true)
						{
							resizerWidth = _resizerWidth;
						}

						// Zones at the right of a header, from right to left: resizer, then
						// scroll-right arrow. Example: movingX 100, w 80, arrow 8, resizer 4 gives
						// scrollX 168, a resize zone of 176 < x <= 180 and a scrollRight zone of
						// 168 < x <= 176.
						int scrollX = movingX + w - _scrollArrowWidth - resizerWidth;
						if (clickColumn._resizable == true)
						{
							// wrapXOffset equals pt.X for the locked column, or whenever there is
							// no pan, so that branch tests the screen x; the other branch tests
							// the content x.
							if (wrapXOffset == pt.X && wrapXOffset > scrollX + _scrollArrowWidth && wrapXOffset <= scrollX + _scrollArrowWidth + resizerWidth)
							{
								clickStruct._type = ClickType.resize;
							}
							else if (xOffset > scrollX + _scrollArrowWidth && xOffset <= scrollX + _scrollArrowWidth + resizerWidth)
							{
								clickStruct._type = ClickType.resize;
							}
						}

						if (strWidth + scrollPos > w && clickColumn._scrollable == true &&
							xOffset > scrollX && xOffset <= scrollX + _scrollArrowWidth)
						{
							clickStruct._type = ClickType.scrollRight;
						}
					}
				}
				else
				{
					int titleHeight = 0;
					if (clickColumn._hasHeader)
					{
						titleHeight += _headerHeight;
					}

					// Rows are found by stepping down one row height at a time from under the
					// header in content y. Example: header 17, row 15, y 40: 32 < 40 and 47 >= 40,
					// so row 1. Points below the data still get a row index.
					int row = 0;
					while (_rowHeight > 0)
					{
						titleHeight += _rowHeight;
						if (yOffset <= titleHeight)
						{
							clickStruct._type = ClickType.row;
							clickStruct._row = row;
							break;
						}
						row++;
					}
				}
			}

			return clickStruct;
		}

		/// <summary>
		/// Draws each visible header with its text area reduced by the resizer and any needed
		/// scroll arrows. The locked column 0 is drawn into its own bitmap at its own origin,
		/// without the pan; every other header goes onto _bitmap shifted by _listviewXOffset.
		/// </summary>
		private void DrawHeader(Rectangle clipRect)
		{
			if (_columns != null)
			{
				Graphics g = Graphics.FromImage(_bitmap);
				Color titleColor = SystemColors.ControlText;
				if (Enabled == false)
				{
					titleColor = SystemColors.GrayText;
				}

				int startX = 0;
				int buffer = BaseGlobals.MultiAdjust(2, true, true);
				int scrollMove = BaseGlobals.MultiAdjust(3, true, true);
				int buttonWidth = BaseGlobals.MultiAdjust(8, true, true);
				SizeF strSize = g.MeasureString("lgypqWGM", _titleFont);
				for (int X = 0; X < _columns.Length; X++)
				{
					if (_columns[X]._visible)
					{
						string title = "";
						int strWidth = LargestStringLength(_columns[X]._strings, _rowFont);
						int colWidth = BaseGlobals.MultiAdjust(_columns[X]._width, true, true);
						int resizePadding = 0;
						int buttonRotationPadding = 0;
						int scrollPosition = _columns[X]._scrollPosition;
						int leftStartX = 0;
						int textStartX = startX;
						int textEndX = startX + colWidth;
						int textWidth = textEndX - textStartX;
						int strStrlength = 0;
						bool useCap = false;

						Point[] leftPoints = new Point[3];
						Point[] rightPoints = new Point[3];
						Brush arrowBrush = new SolidBrush(Color.Black);
						Pen pen = new Pen(Color.White);

						Graphics backBuffer = null;
						bool useBackBuffer = false;
						if (X == 0)
						{
							if (FirstColumnLocked == true)
							{
								// Rebuilt on every paint one pixel taller than the header; OnPaint
								// disposes it after use.
								_firstColHeaderBitmap = new Bitmap(colWidth, _headerHeight + 1);
								backBuffer = Graphics.FromImage(_firstColHeaderBitmap);
								useBackBuffer = true;
							}
							else if (_firstColHeaderBitmap != null)
							{
								_firstColHeaderBitmap.Dispose();
								_firstColHeaderBitmap = null;
							}
						}

						if (useCap == false && _columns[X]._hasHeader == true)
						{
							title = _columns[X]._title;
							if (title != null && title.Length > 0)
							{
								strSize = g.MeasureString(title, _titleFont);
								strStrlength = (int)strSize.Width + 1;//add one to make sure it isn't rounded
							}

							if (_columns[X]._resizable == true && Enabled == true)
							{
								resizePadding = _resizerWidth;
								textEndX -= resizePadding;
							}

							// The arrows and resizer only appear while the control is enabled, so
							// a disabled header gives its whole width to the title.
							if (_columns[X]._scrollable == true && Enabled == true)
							{
								//normal strings are left-aligned, if the string is too long,
								//and there is a need to left scroll buttons
								if (scrollPosition < 0)
								{
									leftStartX = buttonWidth;
									textStartX += leftStartX;
								}

								//normal strings are left-aligned, if the string is too long,
								//set to make sure the right scroll button is shown
								if (strWidth + scrollPosition > colWidth)
								{
									buttonRotationPadding = buttonWidth;
									textEndX -= buttonRotationPadding;
								}


								//left-pointing arrow
								int midY = (int)((float)_headerHeight / 2.0f + 0.5f);
								int topY = midY - scrollMove;
								int bottomY = midY + scrollMove;
								if (useBackBuffer == true)
								{
									leftPoints = new Point[] {  new Point(startX + buffer,					midY),
															    new Point(startX + buffer + scrollMove,		topY),
															    new Point(startX + buffer + scrollMove,		bottomY) };

								
								  //right-pointing arrow
								  rightPoints = new Point[] {  new Point(textEndX + buffer + scrollMove,	midY),
															   new Point(textEndX + buffer,					topY),
															   new Point(textEndX + buffer,					bottomY) };
								}
								else
								{
									leftPoints = new Point[] {  new Point(startX + buffer + _listviewXOffset,					midY),
															    new Point(startX + buffer + scrollMove + _listviewXOffset,		topY),
															    new Point(startX + buffer + scrollMove + _listviewXOffset,		bottomY) };
								
								 
								  //right-pointing arrow
								  rightPoints = new Point[] {  new Point(textEndX + buffer + scrollMove + _listviewXOffset,	midY),
															   new Point(textEndX + buffer + _listviewXOffset,					topY),
															   new Point(textEndX + buffer + _listviewXOffset,					bottomY) };
								}
							}

							//column header background
							Color columnColor = SystemColors.Control;
							// The pressed header gets a fixed highlight fill, which switches to
							// ControlDark once the press becomes a drag.
							if (X == _lastClick._column && _lastClick._type == ClickType.header && _headerMouseDown == true)
							{
								columnColor = Color.FromArgb(255, 227, 145);

								//when the column header starts being dragged to another column, it turns SystemColors.ControlDark color
								if (_draggingHeader == true)
								{
									columnColor = SystemColors.ControlDark;
								}
							}

							if (useBackBuffer == true)
							{
								backBuffer.FillRectangle(new SolidBrush(columnColor),
									new Rectangle(0, 0, colWidth, _headerHeight));
							}
							else
							{
								g.FillRectangle(new SolidBrush(columnColor),
									new Rectangle(startX + _listviewXOffset, 0, colWidth, _headerHeight));
							}

							//outer rect (black outline)
							if (useBackBuffer == false)
							{
								g.DrawRectangle(new Pen(titleColor),
									new Rectangle(startX + _listviewXOffset, 0, colWidth, _headerHeight));
							}

							//arrows with scrolling
							pen = new Pen(titleColor);
							arrowBrush = new SolidBrush(titleColor);
							// The left arrow shows only when the column is wider than the arrow
							// plus the resizer. Otherwise its pressed flag is cleared, so
							// ScrollTimerTick stops stepping a column with no visible arrow.
							if (leftStartX > 0 && colWidth > leftStartX + resizePadding && Enabled == true)
							{
								if (_columns[X]._lScrollPress == true)
								{
									pen = new Pen(Color.White);
									arrowBrush = new SolidBrush(Color.White);
									if (useBackBuffer == true)
									{
										backBuffer.FillRectangle(new SolidBrush(Color.Black),
											new Rectangle(0, 0, leftStartX, _headerHeight));
									}
									else
									{
										g.FillRectangle(new SolidBrush(Color.Black),
											new Rectangle(startX + _listviewXOffset, 0, leftStartX, _headerHeight));
									}
								}
								if (useBackBuffer == true)
								{
									backBuffer.DrawPolygon(pen, leftPoints);
									backBuffer.FillPolygon(arrowBrush, leftPoints);
								}
								else
								{
									g.DrawPolygon(pen, leftPoints);
									g.FillPolygon(arrowBrush, leftPoints);
								}
							}
							else
							{
								_columns[X]._lScrollPress = false;
							}
							// Same rule for the right arrow: a column too narrow to show it also
							// loses its pressed flag.
							if (buttonRotationPadding > 0 && colWidth > leftStartX + buttonRotationPadding + resizePadding && Enabled == true)
							{
								pen = new Pen(Color.Black);
								arrowBrush = new SolidBrush(Color.Black);
								if (_columns[X]._rScrollPress == true && Enabled == true)
								{
									pen = new Pen(Color.White);
									arrowBrush = new SolidBrush(Color.White);
									if (useBackBuffer == true)
									{
										backBuffer.FillRectangle(new SolidBrush(Color.Black),
											new Rectangle(textEndX, 0, buttonRotationPadding, _headerHeight));
									}
									else
									{
										g.FillRectangle(new SolidBrush(Color.Black),
											new Rectangle(textEndX, 0, buttonRotationPadding, _headerHeight));
									}
								}
								if (useBackBuffer == true)
								{
									backBuffer.DrawPolygon(pen, rightPoints);
									backBuffer.FillPolygon(arrowBrush, rightPoints);
								}
								else
								{
									g.DrawPolygon(pen, rightPoints);
									g.FillPolygon(arrowBrush, rightPoints);
								}
							}
							else
							{
								_columns[X]._rScrollPress = false;
							}

							//resizer
							if (resizePadding > 0)
							{
								Color resizerColor = Color.White;
								if (_columns[X]._resizePress == true)
								{
									resizerColor = Color.FromArgb(128, 255, 255);
								}

								if (useBackBuffer == true)
								{
									backBuffer.FillRectangle(new SolidBrush(resizerColor),
										new Rectangle(textEndX + buttonRotationPadding, 0, resizePadding, _headerHeight - 1));
									pen = new Pen(titleColor);
									backBuffer.DrawLine(pen, textEndX + buttonRotationPadding, 0, textEndX + buttonRotationPadding, _headerHeight);
								}
								else
								{
									g.FillRectangle(new SolidBrush(resizerColor),
										new Rectangle(textEndX + buttonRotationPadding + _listviewXOffset, 0, resizePadding, _headerHeight - 1));
									pen = new Pen(titleColor);
									g.DrawLine(pen, textEndX + buttonRotationPadding + _listviewXOffset, 0, textEndX + buttonRotationPadding + _listviewXOffset, _headerHeight);
								}
							}
							// Measured after the arrows and resizer have taken their space.
							textWidth = textEndX - textStartX;

							//if the string width is bigger than the width of the column,
							//truncate the string and append the "..."
							if (strStrlength >= textWidth)
							{
								// Builds the shortened title by inserting title characters one at
								// a time before the ellipsis. It keeps the last version whose
								// measured width was still under the text width.
								title = "...";

								for (int z = 0; z < _columns[X]._title.Length; z++)
								{
									string nextChar = "";
									nextChar += _columns[X]._title[z];
									string prevTitle = title;
									title = title.Insert(z, nextChar);
									strStrlength = (int)g.MeasureString(title, _titleFont).Width;
									if (strStrlength >= textWidth)
									{
										title = prevTitle;
										break;
									}
								}
							}

							//get the text position based on the string width
							strSize = g.MeasureString(title, _titleFont);
							strStrlength = (int)strSize.Width;
							// Centres the title in the text area. For example, a 60 px area and a
							// 40 px string give an offset of 10; negative results become 0.
							int textPos = (int)(((float)textWidth - (float)strStrlength) / 2.0f);
							if (textPos < 0)
							{
								textPos = 0;
							}

							//only draw the title if it fits
							if (strStrlength <= textWidth)
							{
								int cOffset = 0;

								// When FullFramework is false, text is drawn 1 px further right
								// here and in the other draw methods.
								if (BaseGlobals.FullFramework == false)
								{
									cOffset = 1;
								}

								if (useBackBuffer == true)
								{
									backBuffer.DrawString(title, _titleFont, new SolidBrush(titleColor), textPos + cOffset, 1);
								}
								else
								{
									g.DrawString(title, _titleFont, new SolidBrush(titleColor), textStartX + textPos + cOffset + _listviewXOffset, 1);
								}
							}
						}

						if (useBackBuffer == true)
						{
							backBuffer.DrawRectangle(new Pen(titleColor), 0, 0, colWidth - 1, _headerHeight);
						}

						if (backBuffer != null)
						{
							backBuffer.Dispose();
						}

						startX += colWidth;
					}
				}
				
				g.Dispose();
			}
		}

		/// <summary>
		/// Clears the whole bitmap, then draws each visible column into its own bitmap. The bitmap
		/// is as wide as the column and as tall as the list below startY, so text shifted by
		/// _scrollPosition is cut at the column edge. Each column bitmap is then drawn at its x
		/// plus 1 plus the pan, and at startY, which includes the vertical scroll.
		/// </summary>
		private void DrawColumns(Rectangle clipRect)
		{
			if (_columns != null)
			{
				Pen pen = null;
				Brush brash = null;
				Graphics g = Graphics.FromImage(_bitmap);
				Color fdColor = SystemColors.WindowText;
				if (Enabled == true)
				{
					BackColor = SystemColors.Window;
				}
				else
				{
					BackColor = SystemColors.Control;
					fdColor = SystemColors.GrayText;
				}
				g.Clear(BackColor);

				int startX = 0;
				double outbarThickness = BaseGlobals.MultiAdjust(0.7, true, true);
				for (int X=0; X<_columns.Length; X++)
				{
					if (_columns[X]._visible)
					{
						int colWidth = BaseGlobals.MultiAdjust(_columns[X]._width, true, true);
						int startY = _headerHeight + _listviewYOffset;
						bool firstCol = false;
						Color colColor = Color.White;
						// A column with zero or negative MultiAdjust-ed width ends drawing for it
						// and every column after it.
						if (colWidth <= 0)
						{
							return;
						}

						Bitmap colBitMap = new Bitmap(colWidth, this.GetListViewHeight()-startY);
						Graphics g2 = Graphics.FromImage(colBitMap);

						if ((firstCol == true && X == 0) == false || (X == 0 && this.FirstColumnLocked == true))
						{
							if (this.Enabled == false)
							{
								fdColor = SystemColors.GrayText;
								colColor = SystemColors.ControlLight;
							}

							int topPadding = (int)outbarThickness; 

							// Starts the text one outline thickness above each row top; it then
							// steps down one row height per row.
							int newTopPadding = -topPadding;

							//column backgrounds
							g2.Clear(colColor);

							int rowClrCount = 0;
							int rowBackClrCount = 0;
							int disabledRowFgCount = 0;
							int disabledRowBgCount = 0;
							// Fore and back colours use separate counters that wrap at their list
							// lengths, so the two lists can have different lengths.
							for (int Y = 0; Y < NumRows; Y++)
							{
								if (rowClrCount >= RowForeColors.Count)
								{
									rowClrCount = 0;
								}
								if (rowBackClrCount >= RowBackColors.Count)
								{
									rowBackClrCount = 0;
								}
								Color rowColor = (Color)RowForeColors[rowClrCount];
								Color rowBackColor = (Color)RowBackColors[rowBackClrCount];
								rowClrCount++;
								rowBackClrCount++;

								if (Enabled == false)
								{
									if (disabledRowFgCount >= DisabledRowForeColors.Count)
									{
										disabledRowFgCount = 0;
									}
									if (disabledRowBgCount >= DisabledRowBackColors.Count)
									{
										disabledRowBgCount = 0;
									}
									rowColor = (Color)DisabledRowForeColors[disabledRowFgCount];
									rowBackColor = (Color)DisabledRowBackColors[disabledRowBgCount];
									disabledRowFgCount++;
									disabledRowBgCount++;
								}


								g2.FillRectangle(new SolidBrush(rowBackColor), new Rectangle(0, _rowHeight * Y, colWidth-1, _rowHeight));

								brash = new SolidBrush(rowColor);

								//selected rows
								if (Y == _rowSelected)
								{
									Color highlightColor = _hilightBackColor;
									if (Enabled == false)
									{
										highlightColor = SystemColors.ControlDark;
									}

									g2.FillRectangle(new SolidBrush(highlightColor), new Rectangle(0, _rowHeight * Y, colWidth-1, _rowHeight));
									brash = new SolidBrush(_hilightForeColor);
								}

								int cOffset = 0;

								if (BaseGlobals.FullFramework == false)
								{
									cOffset = 1;
								}

								if (Y < _columns[X]._strings.Count)
								{
									g2.DrawString((string)_columns[X]._strings[Y], _rowFont, brash,
										_columns[X]._scrollPosition + cOffset, newTopPadding);
								}

								newTopPadding += _rowHeight;
							}

							if (firstCol == false)
							{
								pen = new Pen(fdColor);
								g2.DrawLine(pen, colWidth-1, 0, colWidth-1, this.GetListViewHeight() - startY);

								//draw it to the base graphics
								g.DrawImage(colBitMap, startX + 1 + _listviewXOffset, startY);
							}

							//keep a copy of the locked column
							if (X == 0 && FirstColumnLocked == true)
							{
								// Copies the column body before its bitmap is disposed, so
								// DrawLockedColumn can draw it unpanned.
								_firstColumnBitmap = new Bitmap(colBitMap);
							}

							g2.Dispose();
							colBitMap.Dispose();
						}

						startX += colWidth;
					}
				}
				
				g.Dispose();
			}
		}

		/// <summary>
		/// Draws the locked body at x 0, ignoring the horizontal pan but keeping the vertical
		/// scroll so rows stay aligned.
		/// </summary>
		private void DrawLockedColumn(Rectangle clipRect)
		{
			if (FirstColumnLocked == true && _firstColumnBitmap != null && _firstColumnBitmap.Width > 1)
			{
				Graphics g = Graphics.FromImage(_bitmap);
				g.DrawImage(_firstColumnBitmap, 0, _headerHeight + _listviewYOffset);
				g.Dispose();
			}
		}

		/// <summary>
		/// Makes a fresh header image for the dragged column on every paint: always in the pressed
		/// fill, sized one pixel wider than the column, with no pan. OnPaint draws it at
		/// _headerLeftX.
		/// </summary>
		private void DrawDraggingHeader(Rectangle clipRect)
		{
			if (_draggingHeader == true && _columns != null)
			{
				ColumnStruct column = _columns[_lastClick._column];
				int width = BaseGlobals.MultiAdjust(column._width, true, true);
				_draggingHeaderBitmap = new Bitmap(width + 1, _headerHeight);
				Graphics g = Graphics.FromImage(_draggingHeaderBitmap);
				g.Clear(Color.Pink);

				Color titleColor = SystemColors.ControlText;
				if (Enabled == false)
				{
					titleColor = SystemColors.GrayText;
				}
				int startX = 0;
				int buffer = BaseGlobals.MultiAdjust(2, true, true);
				int scrollMove = BaseGlobals.MultiAdjust(3, true, true);
				int buttonWidth = BaseGlobals.MultiAdjust(8, true, true);
				SizeF strSize = g.MeasureString("lgypqWGM", _titleFont);

				string title = "";
				int strWidth = LargestStringLength(column._strings, _rowFont);
				int colWidth = BaseGlobals.MultiAdjust(column._width, true, true);
				int resizePadding = 0;
				int buttonRotationPadding = 0;
				int scrollPosition = column._scrollPosition;
				int leftStartX = 0;
				int textStartX = startX;
				int textEndX = startX + colWidth;
				int textWidth = textEndX - textStartX;
				int strStrlength = 0;

				Point[] leftPoints = new Point[3];
				Point[] rightPoints = new Point[3];
				Pen pen = new Pen(Color.White);

				if (column._hasHeader == true)
				{
					title = column._title;
					if (title != null && title.Length > 0)
					{
						strSize = g.MeasureString(title, _titleFont);
						strStrlength = (int)strSize.Width + 1;//add one to make sure it isn't rounded
					}

					if (column._resizable == true && Enabled == true)
					{
						resizePadding = _resizerWidth;
						textEndX -= resizePadding;
					}

					if (column._scrollable == true && Enabled == true)
					{
						//normal strings are left-aligned, if the string is too long,
						//and there is a need to left scroll buttons
						if (scrollPosition < 0)
						{
							leftStartX = buttonWidth;
							textStartX += leftStartX;
						}

						//normal strings are left-aligned, if the string is too long,
						//set to make sure the right scroll button is shown
						if (strWidth + scrollPosition > colWidth)
						{
							buttonRotationPadding = buttonWidth;
							textEndX -= buttonRotationPadding;
						}

						//left-pointing arrow
						int midY = (int)((float)_headerHeight / 2.0f + 0.5f);
						int topY = midY - scrollMove;
						int bottomY = midY + scrollMove;
						leftPoints = new Point[] {  new Point(startX + buffer,					midY),
													new Point(startX + buffer + scrollMove,		topY),
													new Point(startX + buffer + scrollMove,		bottomY) };

						
						//right-pointing arrow
						rightPoints = new Point[] {  new Point(textEndX + buffer + scrollMove,	midY),
													 new Point(textEndX + buffer,					topY),
													 new Point(textEndX + buffer,					bottomY) };
					}

					//column header background
					g.FillRectangle(new SolidBrush(Color.FromArgb(255, 227, 145)),
						new Rectangle(0, 0, colWidth, _headerHeight));

					//outer rect (black outline)
					g.DrawRectangle(new Pen(titleColor),
						new Rectangle(0, 0, colWidth, _headerHeight-1));

					//arrows with scrolling
					if (leftStartX > 0 && colWidth > leftStartX + resizePadding && Enabled == true)
					{
						g.DrawPolygon(new Pen(titleColor), leftPoints);
						g.FillPolygon(new SolidBrush(titleColor), leftPoints);
					}
					if (buttonRotationPadding > 0 && colWidth > leftStartX + buttonRotationPadding + resizePadding && Enabled == true)
					{
						g.DrawPolygon(new Pen(Color.Black), rightPoints);
						g.FillPolygon(new SolidBrush(Color.Black), rightPoints);
					}

					//resizer
					if (resizePadding > 0)
					{
						g.FillRectangle(new SolidBrush(Color.White),
							new Rectangle(textEndX + buttonRotationPadding, 0, resizePadding, _headerHeight));
						pen = new Pen(titleColor);
						g.DrawLine(pen, textEndX + buttonRotationPadding, 0, textEndX + buttonRotationPadding, _headerHeight);
					}
					textWidth = textEndX - textStartX;

					//if the string width is bigger than the width of the column,
					//truncate the string and append the "..."
					if (strStrlength >= textWidth)
					{
						// Same ellipsis shortening as DrawHeader, but for the single dragged
						// column.
						title = "...";

						for (int z = 0; z < column._title.Length; z++)
						{
							string nextChar = "";
							nextChar += column._title[z];
							string prevTitle = title;
							title = title.Insert(z, nextChar);
							strStrlength = (int)g.MeasureString(title, _titleFont).Width;
							if (strStrlength >= textWidth)
							{
								title = prevTitle;
								break;
							}
						}
					}

					//get the text position based on the string width
					strSize = g.MeasureString(title, _titleFont);
					strStrlength = (int)strSize.Width;
					int textPos = (int)(((float)textWidth - (float)strStrlength) / 2.0f);
					if (textPos < 0)
					{
						textPos = 0;
					}

					//only draw the title if it fits
					if (strStrlength <= textWidth)
					{
						int cOffset = 0;

						if (BaseGlobals.FullFramework == false)
						{
							cOffset = 1;
						}

						g.DrawString(title, _titleFont, new SolidBrush(titleColor), textStartX + textPos + cOffset, 1);
					}
				}
				
				g.Dispose();
			}
		}

		/// <summary>
		/// Height of header plus rows plus 1, but never below the control height or 1. DrawColumns
		/// uses it for column bitmap height, and OnMouseMove for the vertical pan limit.
		/// </summary>
		private int GetListViewHeight()
		{
			int newHeight = 0;

			if (_columns != null && _columns.Length > 0)
			{
				newHeight = this.NumRows * _rowHeight + 1 + _headerHeight;
			}

			if (newHeight < this.Height)
			{
				newHeight = this.Height;
			}

			if (newHeight < 1)
			{
				newHeight = 1;
			}

			return newHeight;
		}

		/// <summary>
		/// Sum of the MultiAdjust-ed widths of visible columns, never below 1.
		/// </summary>
		private int GetListViewWidth()
		{
			int newWidth = 0;

			if (_columns != null && _columns.Length > 0)
			{
				for (int x = 0; x < _columns.Length; x++)
				{
					if (_columns[x]._visible == true)
					{
						newWidth += BaseGlobals.MultiAdjust(_columns[x]._width, true, true);
					}
				}
			}

			if (newWidth < 1)
			{
				newWidth = 1;
			}

			return newWidth;
		}

		/// <summary>
		/// Returns the widest measured string, rounded to the nearest pixel; an empty list gives 0.
		/// A new Graphics is made on each call, and DrawHeader calls this once per visible column
		/// on every paint.
		/// </summary>
		private int LargestStringLength(ArrayList strings, Font font)
		{
			Graphics g = this.CreateGraphics();
			float max = 0;
			for (int x = 0; x < strings.Count; x++)
			{
				SizeF size = g.MeasureString((string)strings[x], font);
				if (size.Width > max)
				{
					max = size.Width;
				}
			}
			g.Dispose();

			return (int)(max + 0.5f);
		}

		/// <summary>
		/// Repeats the same step as OnMouseDown for every column whose arrow is still pressed,
		/// every 100 ms, until OnMouseUp disables the timer.
		/// </summary>
		private void ScrollTimerTick(object sender, EventArgs e)
		{
			bool refresh = false;

			if (this.Columns.Length > 0)
			{
				for (int x = 0; x < this.Columns.Length; x++)
				{
					if (_columns[x]._lScrollPress == true)
					{
						if (_columns[x]._scrollPosition < 0)
						{
							int offSet = _columns[x]._scrollPosition;
							offSet += BaseGlobals.MultiAdjust(3, true, true);
							if (offSet > 0)
							{
								offSet = 0;
							}
							_columns[x]._scrollPosition = offSet;
						}
						refresh = true;
					}
					else if (_columns[x]._rScrollPress == true)
					{
						int offSet = _columns[x]._scrollPosition;
						offSet -= BaseGlobals.MultiAdjust(3, true, true);
						if (offSet > 0)
						{
							offSet = 0;
						}
						_columns[x]._scrollPosition = offSet;
						refresh = true;
					}
				}
			}

			if (refresh == true)
			{
				Refresh();
			}
		}

		/// <summary>
		/// A one-shot timer: it disables itself first. If the header is still held and not being
		/// dragged, it shows the column menu at the press point and ends the press through
		/// OnMouseUp with the stored arguments.
		/// </summary>
		private void ClickHoldTimerTick(object sender, EventArgs e)
		{
			_clickHoldTimer.Enabled = false;
			if (_headerMouseDown == true && _draggingHeader == false)
			{
				_popupMenu = new ContextMenu();
				this.PopupContextMenu();
				this.ContextMenu = _popupMenu;
				ContextMenu.Show(this, new Point(_clickHoldArgs.X, _clickHoldArgs.Y));
				this.ContextMenu = null;
				this.OnMouseUp(_clickHoldArgs);
			}
		}

		public override void Refresh()
		{
			base.Refresh ();
		}

		private void HideColumn(int column)
		{
			//Not used
		}

		private void ToggleFirstColumnLock()
		{
			//Not used
		}

		private void ShowAllColumns()
		{
			//Not used
		}

		/// <summary>
		/// Sorts the clicked column in place and records the permutation in _sortedRowOrder, then
		/// reorders every other column to match. If a first ascending pass moves nothing, the
		/// column was already ascending and a second pass with reversed comparisons sorts it
		/// descending, so repeated clicks toggle the direction. Blank cells stay at the end in both
		/// directions.
		/// </summary>
		private void SortByColumn(int column)
		{	
			string prevCell = "";
			string nextCell = "";
			int tempRowPos = 0;
			int maxEntry = _columns[column]._strings.Count - 1;

			_sortedRowOrder = new ArrayList(maxEntry+1);
			for (int x=0; x<=maxEntry; x++)
			{
				_sortedRowOrder.Add(x);
			}

			//First, be sure all the columns have the same number of strings
			this.PadColumnStrings();

			//check whether every entry is a number
			bool allNumbers = true;
			// The numeric comparison is used only if every non-blank cell converts with
			// Convert.ToDecimal; one failure switches the whole column to string CompareTo.
			for (int x=0; x<=maxEntry; x++)
			{
				string nextString = (string)_columns[column]._strings[x];
				if (nextString.Equals(_emptyFieldSortString) == false)
				{
					try
					{
						Convert.ToDecimal(nextString);
					}
					catch (Exception e)
					{
						Console.Out.WriteLine(e.Message);
						allNumbers = false;
						break;
					}
				}
			}

			bool finished = false;
			int loopCount = 0;
			while (finished == false && loopCount < 2)
			{
				loopCount++;
				//sort through every row
				for (int x=0; x<=maxEntry; x++)
				{
					//Skip this entry if it would cause an exception in the inner loop.
					//This would likely be due to the other column not having as many rows.
					if (_columns[column]._strings[x] == null || _columns[column]._strings[x].GetType() != prevCell.GetType())
					{
						continue;
					}

					//use a point of reference to determine which strings should be kept above or below it
					prevCell = (string)_columns[column]._strings[x];
					tempRowPos = (int)_sortedRowOrder[x];
					//cycle through the the strings above x and compare to x
					for (int y=maxEntry; y>x; y--)
					{
						//Skip this entry if it would cause an exception in the inner loop.
						//This would likely be due to the other column not having as many rows.
						if (_columns[column]._strings[x] == null || _columns[column]._strings[x].GetType() != prevCell.GetType())
						{
							continue;
						}

						//use a point of reference to determine which strings should be kept above or below it
						nextCell = (string)_columns[column]._strings[y];

						int needToSwitch = 0;
						//only compare the strings if they aren't the same
						if (prevCell.Equals(nextCell) == false)
						{
							//cause the blank entires to be put at the end of list
							if (prevCell.Equals(_emptyFieldSortString))
							{
								needToSwitch = 1;
							}
							else if (nextCell.Equals(_emptyFieldSortString))
							{
								needToSwitch = -1;
							}
							else if (allNumbers)
							{
								decimal prevValue = Convert.ToDecimal(prevCell);
								decimal nextValue = Convert.ToDecimal(nextCell);
								if (prevValue < nextValue)
								{
									needToSwitch = -1;
									if (loopCount == 2 && finished == false)
									{
										needToSwitch = 1;
									}
								}
								if (prevValue > nextValue)
								{
									needToSwitch = 1;
									if (loopCount == 2 && finished == false)
									{
										needToSwitch = -1;
									}
								}
							}
							else
							{
								needToSwitch = prevCell.CompareTo(nextCell);
								if (loopCount == 2 && finished == false)
								{
									if (needToSwitch > 0)
									{
										needToSwitch = -1;
									}
									else if (needToSwitch < 0)
									{
										needToSwitch = 1;
									}
								}
							}
						}
						
						// Any forward move in the first pass marks the column as unsorted, so the
						// descending pass is skipped.
						if (loopCount == 1)
						{
							//if the strings needs to be moved up,
							//then don't sort by another column
							if (needToSwitch > 0)
							{
								finished = true;
							}
						}

						if (needToSwitch > 0 && x != y)
						{
							if (y == maxEntry)
							{
								_columns[column]._strings.Add(prevCell);
								_sortedRowOrder.Add(tempRowPos);
							}
							else
							{
								_columns[column]._strings.Insert(y+1, prevCell);
								_sortedRowOrder.Insert(y+1, tempRowPos);
							}

							_columns[column]._strings.RemoveAt(x);
							_sortedRowOrder.RemoveAt(x);
							x--;
							break;
						}
					}
				}
				if (finished == true)
				{
					break;
				}
			}

			//determine if the rows need to be sorted
			bool needToSortRows = false;
			// The order list is a permutation of 0..maxEntry, so looping over its values visits
			// every position.
			foreach (int i in _sortedRowOrder)
			{
				if ((int)_sortedRowOrder[i] != i)
				{
					needToSortRows = true;
					break;
				}
			}

			if (needToSortRows == true)
			{
				//Adjust the row selected, if a row is selected.
				if (_rowSelected >= 0)
				{
					// The selection follows its data: it moves to the position now holding its
					// original row.
					for (int x = 0; x < _sortedRowOrder.Count; x++)
					{
						if ((int)_sortedRowOrder[x] == _rowSelected)
						{
							_rowSelected = x;
							break;
						}
					}
				}

				//sort through every column
				for (int y = 0; y < _columns.Length; y++)
				{
					//don't modify the column that was already sorted
					if (y != column)
					{
						bool[] hasBeenSet = new bool[maxEntry + 1];
						bool alreadyUsed = false;
						int prevInt = 0;
						string prevString = "";
						string nextString = (string)_columns[y]._strings[0];
						while (alreadyUsed == false)
						{
							alreadyUsed = true;
							//cycle through the rows and switch strings
							for (int x = 0; x < _sortedRowOrder.Count; x++)
							{
								if ((int)_sortedRowOrder[x] == prevInt && hasBeenSet[x] == false)
								{
									prevString = (string)_columns[y]._strings[x];
									_columns[y]._strings[x] = nextString;
									prevInt = x;
									nextString = prevString;
									hasBeenSet[x] = true;
									alreadyUsed = false;
									break;
								}
							}

							//default condition for unsorted lists
							if (alreadyUsed == true)
							{
								// When a cycle closes, the next starting row is tried, wrapping to
								// 0. The loop ends only when every position has been set.
								prevInt++;
								if (prevInt >= _columns[y]._strings.Count)
								{
									prevInt = 0;
								}

								prevString = "";
								nextString = (string)_columns[y]._strings[prevInt];
							}

							//if any row in the hasBeenSet still has a false value,
							//then it hasn't been set yet, and this loop should
							//be set to run again.
							foreach (bool has in hasBeenSet)
							{
								if (has == false)
								{
									alreadyUsed = false;
									break;
								}
							}
						}	
					}
				}
			}
		}

		/// <summary>
		/// Marks each column's current slot in _initialIndex, then for each slot x swaps in the
		/// column whose marked slot is order[x]. Example: order 2,0,1 on A,B,C gives C,B,A, then
		/// C,A,B.
		/// </summary>
		private void ReorderColumns(ArrayList order)
		{
			//reorder the columns
			for (int x = 0; x < _columns.Length; x++)
			{
				_columns[x]._initialIndex = x;
			}

			for (int x = 0; x < order.Count; x++)
			{
				int index = (int)order[x];
				for (int y = 0; y < _columns.Length; y++)
				{
					if (_columns[y]._initialIndex == index)
					{
						ColumnStruct holder = _columns[y];
						_columns[y] = _columns[x];
						_columns[x] = holder;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Picks a target slot for a dropped header, or -1. Moving left, the target is the first
		/// visible column before the original whose right edge is at or right of the dragged
		/// header's right edge; slot 0 is refused while locked. Moving right, it is one past the
		/// last visible column whose right edge lies at or left of the dragged header's left edge,
		/// and it must be beyond the original.
		/// </summary>
		private int GetNewDraggedColumnIndex()
		{
			//return value
			int dragPos = -1;
			
			//if the switch was from right to left
			if (_headerRightX <= _lastClick._columnLeftX)
			{
				bool done = false;
				int xWidthTest = -1;
				for (int x = 0; x < _lastClick._column; x++)
				{
					if(_columns[x]._visible)
					{
						xWidthTest += _columns[x]._width;
						if (_headerRightX <= BaseGlobals.MultiAdjust(xWidthTest, true, true) + _listviewXOffset)
						{
							dragPos = x;
							done = true;
						}
					}
					if (dragPos >= _lastClick._column)
					{
						dragPos = -1;
						done = false;
					}
					if (dragPos == 0 && FirstColumnLocked)
					{
						dragPos = -1;
						done = false;
					}
					if (done)
					{
						break;
					}
				}
			}
			//if the switch was from left to right
			else if (_headerLeftX >= _lastClick._columnRightX)
			{
				int xWidthTest = -1;
				for (int x = 0; x < _columns.Length; x++)
				{
					if (_columns[x]._visible)
					{
						xWidthTest += _columns[x]._width;
						if (_headerLeftX < BaseGlobals.MultiAdjust(xWidthTest, true, true) + _listviewXOffset)
						{
							break;
						}
						dragPos = x + 1;
					}
				}
				if (dragPos <= _lastClick._column)
				{
					dragPos = -1;
				}
			}

			return dragPos;
		}

		/// <summary>
		/// Moves one column to newIndex and shifts the columns in between by one toward the gap.
		/// Example: moving 1 to 3 in A,B,C,D gives A,C,D,B. Out-of-range indexes, including -1, are
		/// ignored.
		/// </summary>
		private void ReindexColumn(int prevIndex, int newIndex)
		{
			if (prevIndex == newIndex || prevIndex < 0 || newIndex < 0 ||
				prevIndex > _columns.Length - 1 || newIndex > _columns.Length - 1)
			{
				return;
			}

			//get the column
			ColumnStruct dragging = _columns[prevIndex];

			//move the columns between the column where the drag started, to the left
			if (prevIndex < newIndex)
			{
				for (int x = prevIndex; x < _columns.Length && x < newIndex; x++)
				{
					_columns[x] = _columns[x + 1];
				}
				
				//put the column in its new location
				_columns[newIndex] = dragging;
			}
			//move the columns between the location where the drag started and the end of the array, to the right
			else
			{
				for (int x = prevIndex; x > 0 && x > newIndex; x--)
				{
					_columns[x] = _columns[x - 1];
				}

				
				//put the column in its new location
				_columns[newIndex] = dragging;
			}
		}

		/// <summary>
		/// Gives each column at least NumRows cells, appending empty strings. A null list is
		/// replaced first. Hidden columns are padded to the longest visible column too.
		/// </summary>
		private void PadColumnStrings()
		{
			for (int x = 0; x < _columns.Length; x++)
			{
				if (_columns[x]._strings == null)
				{
					_columns[x]._strings = new ArrayList(NumRows);
					for (int i = 0; i < NumRows; i++)
					{
						string str = "";
						_columns[x]._strings.Add(str);
					}
				}
				int len = (int)(NumRows - _columns[x]._strings.Count);
				for (int y = 0; y < len; y++)
				{
					string str = "";
					_columns[x]._strings.Add(str);
				}
			}
		}

		/// <summary>
		/// Item 0 is the lock toggle, and only when column 0 was clicked and not everything is
		/// locked. The other items are columns 1 onward that have a non-empty title and a positive
		/// width. ContextMenuItemClick maps the item index back to the column it was built from.
		/// </summary>
		private void PopupContextMenu()
		{
			_popupMenu.MenuItems.Clear();
			MenuItem popupItem = new MenuItem();

			// The lock item is offered only from column 0's header, so menu indexes after it are
			// one higher in that case.
			if (_lastClick._column == 0 && AllColumnsLocked == false)
			{
				popupItem.Text = "&Lock Column";
				popupItem.Enabled = true;
				popupItem.Click += new EventHandler(ContextMenuItemClick);
				if (FirstColumnLocked == true)
				{
					popupItem.Checked = true;
				}
				_popupMenu.MenuItems.Add(popupItem);

				popupItem = new MenuItem();
			}

			for (int x = 1; x < _columns.Length; x++)
			{
				popupItem = new MenuItem();

				// A column is listed only with a non-empty title and positive width. Column 0 is
				// never listed, so it cannot be hidden from this menu.
				if(_columns[x]._title != "" && _columns[x]._width > 0)
				{
					popupItem.Text = "&" + _columns[x]._title;
					popupItem.Enabled = true;
					popupItem.Click += new EventHandler(ContextMenuItemClick);
					if (_columns[x]._visible == true)
					{
						popupItem.Checked = true;
					}

					_popupMenu.MenuItems.Add(popupItem);
				}
			}
		}

		/// <summary>
		/// Maps the n-th listed column item back to its column by counting the columns
		/// PopupContextMenu would list. Example: columns 1 and 3 titled and column 2 untitled:
		/// index 1 returns 3. No match returns -1.
		/// </summary>
		private int MenuIndexToColumn(int index)
		{
			for (int x = 1; x < _columns.Length; x++)
			{
				if (_columns[x]._title != "" && _columns[x]._width > 0)
				{
					if (index == 0)
					{
						return x;
					}
					index--;
				}
			}
			return -1;
		}

		/// <summary>
		/// Finds the clicked item's position and offers it to ContextMenuClick first; the handler
		/// can set ClickHandled to stop the default action.
		/// </summary>
		private void ContextMenuItemClick(object sender, EventArgs e)	
		{
			int index = -1;
			bool setRefresh = false;

			_clickHandled = false;
			for (int x=0; x<_popupMenu.MenuItems.Count; x++)
			{
				if ((MenuItem)sender == _popupMenu.MenuItems[x])
				{
					index = x;
					break;
				}
			}

			if (ContextMenuClick != null)
			{
				ArrayList args = new ArrayList(1);
				args.Add((MenuItem)sender);
				this.ContextMenuClick(this, _lastClick._column, index, args);

				if (ClickHandled == true)
				{
					return;
				}
			}

			//lock or unlock first column
			if (_lastClick._column == 0 && index == 0 && AllColumnsLocked == false)
			{
				setRefresh = true;
				if (this.FirstColumnLocked == true)
				{
					this.FirstColumnLocked = false;
					_listviewXOffset = 0;
				}
				else
				{
					this.FirstColumnLocked = true;
				}
				index--;
			}
			else if (_lastClick._column == 0 && AllColumnsLocked == false)
			{
				index--;
			}
			// MenuIndexToColumn returns a column number; subtracting 1 and adding it back later
			// keeps -1 (no match) below the index >= 0 test.
			index = MenuIndexToColumn(index) - 1;

			if (index >= 0)
			{
				if (_columns[index + 1]._visible == true)
				{
					_columns[index + 1]._visible = false;
				}
				else
				{
					_columns[index + 1]._visible = true;
				}
				int tempWidth = 0;
				for (int x = 0; x < _columns.Length; x++)
				{
					if (_columns[x]._visible)
					{
						tempWidth += _columns[x]._width;
					}
				}
				tempWidth = BaseGlobals.MultiAdjust(tempWidth, true, true);
				// After hiding a column, the pan is reset if less than 10 px of content would be
				// left on screen.
				if (tempWidth + _listviewXOffset < 10)
				{
					 _listviewXOffset = 0;
				}
				setRefresh = true;
			}

			if (setRefresh == true)
			{
				Refresh();
			}
		}

		/// <summary>
		/// Restores a layout written by SaveListviewStateToRegistry. Saved entries are matched to
		/// current columns by title, and each match takes the saved width and visibility. Column
		/// order is restored only when every current column matched a saved title.
		/// </summary>
		public void RetrieveListviewStateFromRegistry(uint rootKey, string keyName)
		{
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			ArrayList headers = new ArrayList();
			ArrayList widths = new ArrayList();
			ArrayList visibles = new ArrayList();
			ArrayList orders = new ArrayList();
			string lock1 = "";
			string holder = "null";
			int intHolder = 0;
			string booleanHolder = "null";
			string keyPath = "";

			//get the locked field
			lock1 = reg.GetString(rootKey, keyName, "FirstColumnLocked");
			if (lock1 == "Locked")
				this.FirstColumnLocked = true;
			else
				this.FirstColumnLocked = false;

			//get the columns' xOffset
			_listviewXOffset = reg.GetInt(rootKey, keyName, "ListviewXOffset");
			// The pan is kept at 0 or below, like every other write to it.
			if (_listviewXOffset > 0)
			{
				_listviewXOffset = 0;
			}

			//get the visibility flag
			int vis = 0;
			// Reads C0Visible, C1Visible and so on until a read returns the empty string. Values
			// other than True and False are skipped but still move the counter on.
			while (booleanHolder != "")
			{
				keyPath = "C" + vis.ToString() + "Visible";
				booleanHolder = reg.GetString(rootKey, keyName, keyPath);

				if (booleanHolder == "True")
					visibles.Add(true);
				else if (booleanHolder == "False")
					visibles.Add(false);

				vis++;
			}

			//get the header values
			int y = 0;
			// Reads one header per visibility value found, so the two lists line up by saved
			// position.
			for (y = 0; y < visibles.Count; y++)
			{
				keyPath = "C" + y.ToString() + "Header";
				holder = reg.GetString(rootKey, keyName, keyPath);
				headers.Add(holder);
			}

			//get the column width values
			int wid = 0;
			// Width keys are read until GetInt returns a negative value.
			while (intHolder >= 0)
			{
				keyPath = "C" + wid.ToString() + "Width";
				intHolder = reg.GetInt(rootKey, keyName, keyPath);
				if (intHolder >= 0)
				{
					widths.Add(intHolder);
				}

				wid++;
			}
			
			//set the column widths and visibilities
			if (_columns != null && _columns.Length >= headers.Count && _columns.Length >= widths.Count && _columns.Length >= visibles.Count)
			{
				for (int x = 0; x < headers.Count; x++)
				{
					for (int z = 0; z < _columns.Length; z++)
					{
						if ((string)headers[x] == _columns[z]._title)
						{
							// orders[x] records the current slot of the column saved at position
							// x; ReorderColumns moves it back to x.
							orders.Add(z);
							_columns[z]._width = (int)widths[x];
							_columns[z]._visible = (bool)visibles[x];
							break;
						}
					}
				}
			}

			//reorder the columns, if need be
			if (orders.Count == _columns.Length)
			{
				this.ReorderColumns(orders);
			}
		}

		/// <summary>
		/// Writes each column's title, width and visibility under its current position, so position
		/// order is what RetrieveListviewStateFromRegistry restores.
		/// </summary>
		public void SaveListviewStateToRegistry(uint rootKey, string keyName)
		{
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);

			//save the locked flag
			if (this.FirstColumnLocked == true)
				reg.SetString(rootKey, keyName, "FirstColumnLocked", "Locked");
			else
				reg.SetString(rootKey, keyName, "FirstColumnLocked", "Unlocked");

			//save the columns' xOffset
			reg.SetInt(rootKey, keyName, "ListviewXOffset", _listviewXOffset);

			//save the column widths and visibilities
			string path = "";
			for (int x = 0; x < _columns.Length; x++)
			{
				//save the header values
				path = "C" + x.ToString() + "Header";
				reg.SetString(rootKey, keyName, path, _columns[x]._title);

				//save the column width values
				path = "C" + x.ToString() + "Width";
				reg.SetInt(rootKey, keyName, path, _columns[x]._width);

				//save the visibility flag
				path = "C" + x.ToString() + "Visible";
				if (_columns[x]._visible == true)
					reg.SetString(rootKey, keyName, path, "True");
				else
					reg.SetString(rootKey, keyName, path, "False");
			}
		}
	}
}
