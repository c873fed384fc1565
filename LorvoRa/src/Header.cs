/*
 * Holds per-column header state and the arguments passed with column events. Header keeps a
 * column's text, width and alignment, plus internal flags that the header control sets during
 * mouse handling: pushed, resizing and sort direction. ColumnEventArgs carries a column index,
 * width, lock flag, resize position and sort direction to event handlers.
 */
using System.Windows.Forms;

namespace LorvoRa
{
	public class Header
	{
		#region Local Variables
		private string	_text;
		/// <summary>
		/// Starts false; the header control inverts it on each sort click, so the first sort
		/// requested is ascending.
		/// </summary>
		internal bool _ascending;
		private	int		_width;
		private HorizontalAlignment	_textAlign;
		internal bool Pushed;
		internal bool Expanding;
		
		#endregion
		
		#region Constructor
		/// <summary>
		/// Create the header column with text.  For SSMCP column, assume ascending
		/// and left alignment
		/// </summary>
		/// <param name="text">Text shown in the header.</param>
		public Header(string text) 
		{
			_text = text;
			_ascending = false;
			_textAlign = HorizontalAlignment.Left;
		}
		#endregion

		#region Accessors
		public HorizontalAlignment TextAlign
		{
			get
			{
				return _textAlign;
			}
			set
			{
				_textAlign = value;
			}
		}
		/// <summary>
		/// Stays 0 until a caller sets it, since the constructor takes no width.
		/// </summary>
		public int Width
		{
			get
			{
				return _width;
			}
			set
			{
				_width = value;
			}
		}
		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				_text = value;
			}
		}
		#endregion

		//accessors would be easier, but performance sensitive

	}//Header
	public class ColumnEventArgs
	{
		private int _column;
		private int _width;
		private bool _lock;
		private int _expandLocation;
		private bool _sortAscending;

		#region Accessors
		public int ColumnIndex
		{
			get
			{
				return _column;
			}
			set
			{
				_column = value;
			}
		}
		public int ColumnWidth
		{
			get
			{
				return _width;
			}
			set
			{
				_width = value;
			}
		}
		public bool ColumnLocked
		{
			get
			{
				return _lock;
			}
			set
			{
				_lock = value;
			}
		}
		public int ExpandLocation
		{
			get
			{
				return _expandLocation;
			}
			set
			{
				_expandLocation = value;
			}
		}
		public bool SortAscending
		{
			get
			{
				return _sortAscending;
			}
			set
			{
				_sortAscending = value;
			}
		}
		#endregion

		public ColumnEventArgs()
		{
			_column = 0;
			_width = 0;
			_lock = false;
			_expandLocation = 0;
			_sortAscending = false;
		}
		/// <summary>
		/// Fields not set here keep their defaults: unlocked, expand location 0 and descending.
		/// </summary>
		public ColumnEventArgs(int column, int width)
		{
			_column = column;
			_width = width;
		}
	}
}
