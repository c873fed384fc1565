/*
 * A list control that wraps a CustomList and a HeaderControl and re-raises the list's popup,
 * click, right-click and selection events as its own. Most options are held in fields and pushed
 * to the header and list only by CompleteInitialization. That method runs on the first paint that
 * finds at least one column, so columns and options must be set before the control first paints.
 * When a registry path is given, lock state and column widths are loaded during that setup and
 * saved under HKEY_CURRENT_USER on Dispose, but only if the control was painted.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
	public class ListCtrl : System.Windows.Forms.Control
	{
		public delegate void ListPopupEvent(System.Windows.Forms.ListViewItem item, Point loc, bool show);
		public delegate void ListEvent(object sender, System.EventArgs e);		
		public event ListPopupEvent ShowListPopup;
		public event ListPopupEvent ItemRightClick;
		public event ListEvent SelectedIndexChanged;
		public event ListPopupEvent ItemClick;

		public enum colSizing
		{
			header,
			data,
			user
		} //header means column width is set to size of header; data means column width is set to size of largest
		// string in all cells; user means that the user has controlled the column width (probably by dragging a divider)

		private const int DRAW_OFFSET = 4;
		/// <summary>
		/// The Win32 predefined handle value for HKEY_CURRENT_USER, passed to every BaseRegistry
		/// call.
		/// </summary>
		private const uint HKEY_CURRENT_USER = 0x80000001;

		#region Member Variables
		/// <summary>
		/// Null until CompleteInitialization creates it.
		/// </summary>
		protected HeaderControl _header;
		private System.Drawing.Font _headerFont = null;
		protected CustomList _custList;
		private bool _lockColumn = false;
		private bool _sorting = false;
		private bool _userToggleLock = false;
		private bool _horizontalScroll = false;
		private bool _expandingColumns = false;
		private System.Windows.Forms.ColumnHeaderStyle _headerStyle = System.Windows.Forms.ColumnHeaderStyle.Clickable;
		private colSizing _columnSizing = colSizing.header;
		/// <summary>
		/// The lock state read from the registry. It is applied to the list and header at the end
		/// of CompleteInitialization, overriding LockColumn, and only when a registry path is set.
		/// </summary>
		private bool _lockedColumnRegistrySetting = true;
		/// <summary>
		/// The registry subkey for saved settings. Empty means nothing is loaded or saved. It is
		/// cleared after a save, so a later save returns at once.
		/// </summary>
		private string _registrySettings = "";
		/// <summary>
		/// Set on every paint. Dispose saves settings only when this is true, so a control that was
		/// never shown writes nothing.
		/// </summary>
		private bool _painted = false;
		/// <summary>
		/// The row count stored by SetRowCount and used by InitRows to build empty rows.
		/// </summary>
		private int _rowCount = 0;
		#endregion

		#region Public Properties
		public System.Windows.Forms.ImageList Image_List
		{
			set
			{
				_custList.ImageList = value;
			}
		}
		public int ImageColumn
		{
			get
			{
				return _custList.ImageColumn;
			}
			set
			{
				_custList.ImageColumn = value;
			}
		}
		public System.Drawing.Font HeaderFont
		{
			get
			{
				return _headerFont;
			}
			set
			{
				_headerFont = value;
			}
		}
		public ListCtrl.colSizing ColumnSizing
		{
			get
			{
				return _columnSizing;
			}
			set
			{
				_columnSizing = value;
			}
		}
		public System.Windows.Forms.ColumnHeaderStyle HeaderStyle
		{
			get
			{
				return _headerStyle;
			}
			set
			{
				_headerStyle = value;
			}
		}
		public System.Windows.Forms.ListView.ColumnHeaderCollection Columns
		{
			get
			{
				return _custList.Columns;
			}
		}
		public System.Drawing.Color RowColorEven
		{
			get
			{
				return _custList.RowColorEven;
			}
			set
			{
				_custList.RowColorEven = value;
			}
		}
		public System.Drawing.Color RowColorOdd
		{
			get
			{
				return _custList.RowColorOdd;
			}
			set
			{
				_custList.RowColorOdd = value;
			}
		}
		public System.Collections.ArrayList Items
		{
			get
			{
				return _custList.Items;
			}
		}
		/// <summary>
		/// LockColumn, UserToggleLock, ExpandingColumns, HeaderStyle and HeaderFont are copied to
		/// the header only inside CompleteInitialization, so changes made after setup don't reach
		/// it.
		/// </summary>
		public bool LockColumn
		{
			get
			{
				return _lockColumn;
			}
			set
			{
				_lockColumn = value;
			}
		}
		public bool UserToggleLock
		{
			get
			{
				return _userToggleLock;
			}
			set
			{
				_userToggleLock = value;
			}
		}
		public bool ShowColumnLines
		{
			get
			{
				return _custList.ShowColumnLines;
			}
			set
			{
				_custList.ShowColumnLines = value;
			}
		}
		public bool ExpandingColumns
		{
			get
			{
				return _expandingColumns;
			}
			set
			{
				_expandingColumns = value;
			}
		}
		public bool ShowRowLines
		{
			get
			{
				return _custList.ShowRowLines;
			}
			set
			{
				_custList.ShowRowLines = value;
			}
		}
		/// <summary>
		/// Unlike most options, Sorting is also pushed to the header once it exists. It adds 20
		/// pixels per column under header sizing, and the header's sorting icon width is taken off
		/// each saved width.
		/// </summary>
		public bool Sorting
		{
			get
			{
				return _sorting;
			}
			set
			{
				_sorting = value;
				if (_header != null)
				{
					_header.Sorting = _sorting;
				}
			}
		}
		/// <summary>
		/// Turning this on also routes the list's horizontal scroll position to the header through
		/// custList_HScroll.
		/// </summary>
		public bool ShowHorizontalScrollbar
		{
			get
			{
				return _horizontalScroll;
			}
			set
			{
				_horizontalScroll = value;
				if (_horizontalScroll)
				{
					_custList.ShowHScrollbar = true;
					_custList.HorizontalScroll += new CustomList.CustomListEvent(custList_HScroll);
				}
				else
					_custList.ShowHScrollbar = false;
			}
		}
		/// <summary>
		/// The font is passed to the list. The header takes base.Font only during setup, and only
		/// when HeaderFont is null.
		/// </summary>
		public override System.Drawing.Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				base.Font = value;
				_custList.Font = base.Font;
			}
		}

		public int ItemHeight
		{
			get
			{
				return _custList.ItemHeight;
			}
			set
			{
				_custList.ItemHeight = value;
			}
		}

		public bool SubSplitColumn
		{
			get
			{
				return _custList.SubSplitColumn;
			}
			set
			{
				_custList.SubSplitColumn = value;
			}
		}
		public int SubSplitWidth
		{
			get
			{
				return _custList.SubSplitWidth;
			}
			set
			{
				_custList.SubSplitWidth = value;
			}
		}
		public int POPUPTIMER_TICKS
		{//how long a mouse click has to hold before we show the popup
			get
			{
				return _custList.POPUPTIMER_TICKS;
			}
			set
			{
				_custList.POPUPTIMER_TICKS = value;
			}
		}

		public int SelectedIndex
		{
			get
			{
				return _custList.SelectedIndex;
			}
			set
			{
				_custList.SelectedIndex = value;
			}
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Each constructor creates the CustomList and subscribes the four forwarding handlers. The
		/// list is not added as a child until CompleteInitialization.
		/// </summary>
		public ListCtrl()
		{
			_custList = new CustomList();
			_custList.ShowListPopup += new CustomList.CustomListPopupEvent(CustList_ShowPopup);
			_custList.ItemRightClick += new CustomList.CustomListPopupEvent(CustList_ItemRightClick);
			_custList.SelectedIndexChanged += new EventHandler(CustList_SelectedIndexChanged);
			_custList.ItemClick += new CustomList.CustomListPopupEvent(CustList_ItemClick);
		}

		//wrapper for the normal constructor
		public ListCtrl(bool useSS125)
		{
			_custList = new CustomList();
			_custList.ShowListPopup += new CustomList.CustomListPopupEvent(CustList_ShowPopup);
			_custList.ItemRightClick += new CustomList.CustomListPopupEvent(CustList_ItemRightClick);
			_custList.SelectedIndexChanged += new EventHandler(CustList_SelectedIndexChanged);
			_custList.ItemClick += new CustomList.CustomListPopupEvent(CustList_ItemClick);
			// useSS125 applies a preset: a locked, toggleable first column, column lines without
			// row lines, a horizontal scrollbar, expanding columns and alternating row colours.
			if (useSS125)
			{
				LockColumn = true;
				UserToggleLock = true;
				ShowColumnLines = true;
				ShowRowLines = false;
				ShowHorizontalScrollbar = true;
				ExpandingColumns = true;
				RowColorEven = Color.SeaShell;
				RowColorOdd = Color.FromArgb(200,208,254);
			}		
		}

		/// <summary>
		/// Same preset as above, but the registry path is stored first so settings load during
		/// setup and save on Dispose.
		/// </summary>
		public ListCtrl(bool useSS125, string registry)
		{
			_registrySettings = registry;
			_custList = new CustomList();
			_custList.ShowListPopup += new CustomList.CustomListPopupEvent(CustList_ShowPopup);
			_custList.ItemRightClick += new CustomList.CustomListPopupEvent(CustList_ItemRightClick);
			_custList.SelectedIndexChanged += new EventHandler(CustList_SelectedIndexChanged);
			_custList.ItemClick += new CustomList.CustomListPopupEvent(CustList_ItemClick);
			if (useSS125)
			{
				LockColumn = true;
				UserToggleLock = true;
				ShowColumnLines = true;
				ShowRowLines = false;
				ShowHorizontalScrollbar = true;
				ExpandingColumns = true;
				RowColorEven = Color.SeaShell;
				RowColorOdd = Color.FromArgb(200,208,254);
			}		
		}
		#endregion

		#region Public Functions
		/// <summary>
		/// Stores the count for InitRows and returns the count the list reports back, which can
		/// differ from the request.
		/// </summary>
		public int SetRowCount(int count)
		{
			_rowCount = count;
			int trueCount = _custList.SetRowCount(count);
			return trueCount;
		}
		#endregion

		#region Private Functions
		/// <summary>
		/// The forwarders re-raise the list's events unchanged. With no subscribers, the event is
		/// dropped.
		/// </summary>
		public void CustList_ShowPopup(System.Windows.Forms.ListViewItem item, Point loc, bool show)
		{
			if (ShowListPopup != null)
				ShowListPopup(item, loc, show);
		}
		public void CustList_ItemRightClick(System.Windows.Forms.ListViewItem item, Point loc, bool show)
		{
			if (ItemRightClick != null)
				ItemRightClick(item, loc, show);
		}
		public void CustList_ItemClick(System.Windows.Forms.ListViewItem item, Point loc, bool show)
		{
			if (ItemClick != null)
				ItemClick(item, loc, show);
		}

		/// <summary>
		/// Re-raised with this control as the sender instead of the inner list.
		/// </summary>
		private void CustList_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (SelectedIndexChanged != null)
				SelectedIndexChanged(this, e);
		}

		/// <summary>
		/// Returns without doing anything when there are no columns. That leaves _header null, so
		/// OnPaint retries on the next paint.
		/// </summary>
		protected virtual void CompleteInitialization()
		{
			if (Columns.Count <= 0)
				return;

			_header = new HeaderControl();
			_header.Sorting = Sorting;
			_header.UserToggleLock = _userToggleLock;
			_header.EnableExpand = _expandingColumns;
			ListCtrlRegistrySettings(false); //loads registry settings and saves them in case ListCtrlRegistrySettings is called externally

			if (_headerFont != null)
				_header.Font = _headerFont;
			else
				_header.Font = base.Font;

			//adjust column widths as appropriate
			Graphics g = base.CreateGraphics();
			// The registry load above runs before this loop. If it found a saved first-column
			// width, it set ColumnSizing to user, so both branches are skipped and the loaded
			// widths stay.
			for (int i = 0; i < Columns.Count; ++i)
			{
				if (_columnSizing == colSizing.header)
				{	// size columns to size of header text
					// Header sizing example: header text measuring 50 pixels gives 60, 80 with
					// sorting, and 90 for column 0 with toggle lock as well.
					Columns[i].Width = (int)g.MeasureString(Columns[i].Text, BaseGlobals.MultiAdjust(_header.Font, true, true)).Width+10;
					if (_sorting) // adjust column widths for sorting icons
						Columns[i].Width += 20;
					if (_userToggleLock && i == 0) // adjust column 0 for toggle lock icon
						Columns[i].Width += 10;
				}
				else
					if (_columnSizing == colSizing.data)
				{	// size column to size of largest string in a cell
					int maxLen;
					int tempLen;
					// Data sizing takes the widest of the header text and each item's Text, each
					// plus 6. For example, a header of 40 and items of 30 and 75 give 81.
					SizeF size = g.MeasureString(Columns[i].Text, BaseGlobals.MultiAdjust(Font, true, true));
					maxLen = (int)size.Width+6;
					
					for (int j = 0; j < Items.Count; ++j)
					{
						tempLen = (int)g.MeasureString(((System.Windows.Forms.ListViewItem)Items[j]).Text, BaseGlobals.MultiAdjust(Font, true, true)).Width+6;
						if (maxLen < tempLen)
							maxLen = tempLen;
					}
					Columns[i].Width = maxLen;
				}
			}

			// Taken from the sized first column before the header attaches, then replaced by the
			// header's locked width once Attach has run.
			_custList.LockedColumnWidth = Columns[0].Width;

			_custList.Location = new Point(0, 0);
			_custList.Width = base.Width;
			_custList.Height = base.Height;
			_custList.LockColumn = _lockColumn;
			_header.LockColumn = _lockColumn;

			// The list must be a child before Attach is called. The header's LockedColumnWidth is
			// read only after Attach, and the header is added last.
			base.Controls.Add(_custList);
			_header.Attach(_custList, _headerStyle);

			if (_lockColumn)
				_custList.Columns[0].Width = _header.LockedColumnWidth;

			_custList.LockedColumnWidth = _header.LockedColumnWidth;

			base.Controls.Add(_header);

			_header.ColumnLocked += new HeaderControl.ColumnChangeEvent(header_ColumnLocked);
			_header.ColumnResized += new HeaderControl.ColumnChangeEvent(header_ColumnResized);
			_header.ColumnSorted += new HeaderControl.ColumnChangeEvent(header_ColumnSorted);
			_header.ColumnSizing += new HeaderControl.ColumnChangeEvent(header_ColumnSizing);

			if (!_registrySettings.Equals("")) //delayed from being set in ListCtrlRegistrySettings because I didn't know custList
			{//existed
				_custList.LockColumn = _lockedColumnRegistrySetting;
				_header.LockColumn = _lockedColumnRegistrySetting;
			}

			g.Dispose();
		}

		/// <summary>
		/// Saves before base disposal, while the columns and header are still in place. It is
		/// skipped if the control never painted, because the header the save reads is only built
		/// during paint.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (_painted)
				ListCtrlRegistrySettings(true); //save registry settings
			base.Dispose (disposing);
		}

		/// <summary>
		/// Lazy setup: the first paint with columns builds the header and adds both children.
		/// _painted is set even when setup returned early.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			if (_header == null)
				CompleteInitialization();
			_painted = true;
			base.OnPaint (e);
		}

		/// <summary>
		/// Re-applies the list's current horizontal extent to its scrollbars, then refreshes the
		/// list and header.
		/// </summary>
		public void AdjustScrollbars()
		{
			_custList.AdjustScrollbars(_custList.HorizontalExtent);
			Refresh();
		}

		public void header_ColumnLocked(ColumnEventArgs e)
		{
			_custList.ColumnLocked(e);
		}
		public void header_ColumnResized(ColumnEventArgs e)
		{
			_custList.ColumnResized(e);
		}
		public void header_ColumnSorted(ColumnEventArgs e)
		{
			_custList.ColumnSorted(e);
		}
		/// <summary>
		/// Dragging in the header only hands the expand location to the list and marks it as
		/// expanding.
		/// </summary>
		public void header_ColumnSizing(ColumnEventArgs e)
		{
			_custList.ExpandLocation = e.ExpandLocation;
			_custList.ColumnExpanding = true;
		}

		/// <summary>
		/// Keeps the header's offset in step with the list's horizontal scroll position.
		/// </summary>
		public void custList_HScroll(int scrollPos)
		{
			_header.HorizontalScroll(scrollPos);
		}

		private void ListCtrlRegistrySettings(bool save)
		{//if I ever figure out how to handle the column sizes, I'll need to load them here too, and they'll be added
		// as type colSizing.user so that they don't get overwritten after load
			if (_registrySettings.Equals(""))
				return;
			// Registry access goes through BaseRegistry, which is told whether the full framework
			// is in use.
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			if (save)
			{
				string lck;
				lck = _custList.LockColumn ? "true" : "false"; //just resaving old values if locked column because column width is changed
				reg.SetString(HKEY_CURRENT_USER, _registrySettings, "LaneColumnLocked", lck);
				// Saved widths have the header's toggle-lock width taken off the first column when
				// locked, and the sorting icon width taken off every column when sorting.
				// Columns[0] itself is narrowed, not a copy.
				if (_lockColumn)
					Columns[0].Width -= _header._TOGGLELOCKWIDTH; // remove toggle column for clean registered width settings
				for (int i = 0; i < Columns.Count; ++i)
				{
					int tempWidth = (int)Columns[i].Width;
					if (_sorting)
						tempWidth -= _header._SORTINGICONWIDTH;
					// Keys are LaneColumnWidth followed by the column index, such as
					// LaneColumnWidth0 and LaneColumnWidth1.
					reg.SetInt(HKEY_CURRENT_USER, _registrySettings, "LaneColumnWidth" + i, tempWidth);
				}
				// Clearing the path makes any later save return at the top.
				_registrySettings = "";
			} else
			{//load
				string lck = reg.GetString(HKEY_CURRENT_USER, _registrySettings, "LaneColumnLocked");
				// Any stored value other than exactly "false" counts as locked.
				_lockedColumnRegistrySetting = lck.Equals("false") ? false : true;
				int val = reg.GetInt(HKEY_CURRENT_USER, _registrySettings, "LaneColumnWidth0");
				// Negative values leave the current width in place. A usable first-column width
				// switches sizing to user, so CompleteInitialization won't resize over it.
				Columns[0].Width = (val > -1) ? val : Columns[0].Width;
				if (val > -1)
					ColumnSizing = colSizing.user;
				// The remaining columns load the same way but don't change ColumnSizing.
				for (int i = 1; i < Columns.Count; ++i)
				{
					val = reg.GetInt(HKEY_CURRENT_USER, _registrySettings, "LaneColumnWidth" + i);
					Columns[i].Width = (val > -1) ? val : Columns[i].Width;
				}
			}
		}



		/// <summary>
		/// Only a single column under data sizing is resized here: the widest text plus 6, plus 20
		/// more. For example, a widest of 100 pixels gives 126, which also becomes the header's
		/// SingleColumnWidth once the header exists.
		/// </summary>
		public override void Refresh()
		{
			Graphics mainGraphics = this.CreateGraphics();
			if (Columns.Count == 1)
			{
				for (int i = 0; i < Columns.Count; ++i)
				{
					if(_columnSizing == colSizing.data)
					{	// size column to size of largest string in a cell
						int maxLen;
						int tempLen;
						SizeF size = mainGraphics.MeasureString(Columns[i].Text, BaseGlobals.MultiAdjust(Font, true, true));
						maxLen = (int)size.Width+6;
					
						for (int j = 0; j < Items.Count; ++j)
						{
							tempLen = (int)mainGraphics.MeasureString(((System.Windows.Forms.ListViewItem)Items[j]).Text, BaseGlobals.MultiAdjust(Font, true, true)).Width+6;
							if (maxLen < tempLen)
								maxLen = tempLen;
						}
						maxLen += 20;
						Columns[i].Width = maxLen;
		
						if (_header != null)
							_header.SingleColumnWidth = maxLen; //mainWidth in the header control is not set automatically in the header
						// control - if there is only one column, then that column should take up the full width of the header.  This gets
						// adjusted later due to the scrollbars in the custom list

					}

				}
			}
			mainGraphics.Dispose();
			base.Refresh ();
			// The children refresh after the base control: the list first, then the header if
			// setup has run.
			if (_custList != null)
			{
				_custList.Refresh();
			}
			if (_header != null)
			{
				_header.Refresh();
			}

		}
        
		//create rows and init them for multi-rack setup
		public void InitRows()
		{
			// Rebuilds the items as _rowCount empty rows. Without a prior SetRowCount, the list
			// ends up empty.
			Items.Clear();
			for (int i = 0, c = _rowCount; i < c; ++i)
			{
				System.Windows.Forms.ListViewItem item = new ListViewItem("");
				Items.Add(item);
			}
		}

		#endregion

		/// <summary>
		/// Does nothing on an empty list. An out-of-range index scrolls to SelectedIndex instead,
		/// for example index 7 with 5 items.
		/// </summary>
		public void EnsureVisible(int index)
		{
			//Scrolls the lane list control so that an item is visible
			if(_custList.Items.Count > 0)
			{
				if(index >= 0 && index < _custList.Items.Count)
					_custList.EnsureVisible(index);
				else
					_custList.EnsureVisible(SelectedIndex);
			}
		}		
	}
}
