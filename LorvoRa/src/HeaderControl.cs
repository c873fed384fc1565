using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
	/// <summary>
	/// HeaderControl replaces Windows column headers that include ASCII fonts.
	/// </summary>
	public class HeaderControl : Control 
	{
		#region Class Variables and Events
		/// <summary>
		/// One point per corner of the sort arrow triangle, refilled by PrepareArrowpoints before
		/// every draw.
		/// </summary>
		internal FPoint[] _arrowPoints = new FPoint[3];
		Size	 _dropArrowSize = new Size(BaseGlobals.MultiAdjust(7, true, true), BaseGlobals.MultiAdjust(4, true, true));
		Point _mouseDown = new Point(0,0);
		public int _TOGGLELOCKWIDTH = BaseGlobals.MultiAdjust(10, true, true);
		public int _SORTINGICONWIDTH = BaseGlobals.MultiAdjust(20, true, true);
		public int HEADER_HEIGHT = BaseGlobals.MultiAdjust(14, true, true);
		
		/// <summary>
		/// Base our delegate on the ColumnEventArgs class
		/// </summary>
		/// <param name="eventArgs">Provides the event handler with parameters.  In the case of
		/// the HeaderControl column events, the column index and column width are provided.</param>
		public delegate void ColumnChangeEvent(ColumnEventArgs eventArgs);
		public event ColumnChangeEvent ColumnResized;
		public event ColumnChangeEvent ColumnSorted;
		public event ColumnChangeEvent ColumnLocked;
		public event ColumnChangeEvent ColumnSizing;
		#endregion

		#region Constructor
		/// <summary>
		/// HeaderControl is used to display headers in places other than the
		/// column header.  Contains its own font size and color.
		/// </summary>
		public HeaderControl() 
		{
			_backColor = SystemColors.Control;
			_foreColor = SystemColors.ControlText;
			_borderPen = new Pen(Color.Black);
			_altBorderPen = new Pen(Color.White);
			_textBrush = _foreColor;
			_headerList = new ArrayList();
			// Starts at the scaled minimum height; setting Font can only raise it from here.
			this.Height = this.HEADER_HEIGHT;

			_arrowPoints[0] = new FPoint();
			_arrowPoints[1] = new FPoint();
			_arrowPoints[2] = new FPoint();
		}
		#endregion
		
		#region Properties

		/// <summary>
		/// Access the underlying column width(set only)
		/// </summary>
		public int SingleColumnWidth
		{
			// Assumes Attach has already filled the list, otherwise index 0 throws.
			set
			{
				((Header)_headerList[0]).Width = value;
			}
		}
		/// <summary>
		/// Set/Get the informatin on whether or not the column is locked into place.
		/// </summary>
		public bool LockColumn
		{
			get
			{
				return _lockColumn;
			}
			set
			{
				// The toggle control only exists after Attach with UserToggleLock set, so it may
				// still be null here.
				_lockColumn = value;
				if(_onOffLock != null)
					_onOffLock.LockState = _lockColumn;
			}
		}
		/// <summary>
		/// Get/Set the locked column width, needed to prevent crazy openjob behavior.  This is _ONLY_ used
		/// on column 0.
		/// </summary>
		public int LockedColumnWidth
		{
			get
			{
				return _lockedColumnWidth;
			}
			set
			{
				_lockedColumnWidth = value;
			}
		}
		/// <summary>
		/// Set/Get the flag to allow the user to toggle the column lock, only works for column 0.
		/// </summary>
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
		/// <summary>
		/// Set/Get flag to allow the columns to be expanded.
		/// </summary>
		public bool EnableExpand
		{
			get
			{
				return _enableExpand;
			}
			set
			{
				_enableExpand = value;
			}
		}
		/// <summary>
		/// Set/Get the header component background color.  Only called when
		/// component is initialized.
		/// </summary>
		public Color BackColor
		{
			get
			{
				return _backColor;
			}
			set
			{
				_backColor = value;
			}
		}
		/// <summary>
		/// Set/Get the header component text color. Only called when component is
		/// initialized.
		/// </summary>
		public Color ForeColor
		{
			get
			{
				return _foreColor;
			}
			set
			{
				if(_foreColor != value)
				{
					_foreColor = value;
					_textBrush = _foreColor;
				}
			}
		}
		/// <summary>
		/// Set/Get the flag for a sortable header.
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
			}
		}
		/// <summary>
		/// Set/Get the font for the header.  Maintains Windows lineheight to avoid overlays with
		/// regular columnheaders.
		/// </summary>
		public override Font Font
		{
			get{return base.Font;}
			set
			{
				base.Font = value;

                System.Drawing.Graphics gr = this.CreateGraphics();

                // Height grows to fit one line of the scaled font plus two pixels, but never
                // shrinks below the current height.
                this.Height = System.Math.Max((int)gr.MeasureString("A", BaseGlobals.MultiAdjust(this.Font, true, true)).Height + 2, this.Height);
				gr.Dispose();
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Setup the headercontrol with the appropriate header titles and column widths
		/// </summary>
		/// <param name="listView">Use the CustomListView to attach the Header control to</param>
		/// <param name="style">Use the ColumnHeaderStyle to determine whether to show the underlying
		/// headers in the customlistview</param>
		public void Attach(CustomList listView, ColumnHeaderStyle style)
		{
			// Headers are rebuilt from the list view every call; the order matches
			// listView.Columns.
			_headerList.Clear();
			int totalWidth = 0;
			int count = 0;
			foreach(ColumnHeader colHeader in listView.Columns)
			{
				Header header = new Header(colHeader.Text);
				header.Width = colHeader.Width;

				if(_sorting)
				{
					// The list column is widened as well so both stay aligned after room is added
					// for the arrow.
					colHeader.Width += _SORTINGICONWIDTH;
					header.Width += _SORTINGICONWIDTH;
				}
				// A single column always fills the whole list width, overriding the sort padding
				// added above.
				if(listView.Columns.Count == 1)
				{
					header.Width = listView.Width;
					colHeader.Width = listView.Width;
				}
				totalWidth += colHeader.Width;

				this._headerList.Add(header);
				count++;
			}

			// Needs at least one column, since column 0 gets extra width for the lock toggle. A
			// new toggle control is added on each Attach.
			if(_userToggleLock)
			{
				((Header)_headerList[0]).Width += _TOGGLELOCKWIDTH;
				listView.Columns[0].Width = ((Header)_headerList[0]).Width;
				_onOffLock = new OnOffLock(_lockColumn);
				_onOffLock.LockOff += new OnOffLock.LockEvent(onOffLock_LockOff);
				_onOffLock.LockOn += new OnOffLock.LockEvent(onOffLock_LockOn);
				this.Controls.Add(_onOffLock);
			}
			if(_lockColumn)
				_lockedColumnWidth = ((Header)_headerList[0]).Width;
			if(style != ColumnHeaderStyle.None)
			{
				// The list is moved under the strip with one pixel of overlap, so the borders
				// meet.
				listView.Top = this.Height - 1;
				listView.Height -= this.Height - 1;
			}

			//Set the dimensions for the component
			this.Width = listView.Width;
			this.Left = listView.Left;
			this.Top = 0;

			//Create an offscreen component for double buffering
			_bitmapOff = new Bitmap(this.Width, this.Height);
			_gxOff = Graphics.FromImage(_bitmapOff);
		}
		#endregion

		#region Local Variables
		private Color	_textBrush;
		private Pen		_borderPen;
		private Pen		_altBorderPen;
		private Color	_backColor;
		private Color	_foreColor;
		private ArrayList _headerList;

		//used for offscreen double buffering
		private Graphics _gxOff;
		private Bitmap _bitmapOff;

		private bool _sorting = false;
		private bool _enableExpand = false;
		private bool _expanding = false;
		private int _expandLoc = 0;
		private bool _lockColumn = false;
		private int _lockedColumnWidth = 0;
		private bool _userToggleLock = false;
		private OnOffLock _onOffLock;
		private int _hScrollPos = 0;
		#endregion

		#region Overridden Methods
		/// <summary>
		/// Paint the self-drawn headers, but determine if the underlying headers are hidden or
		/// not.
		/// </summary>
		/// <param name="e">Use the Winform PaintEventArgs for parameter.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics gr = _gxOff;
			gr.Clear(_backColor);

			Rectangle textBounds = Rectangle.Empty;
			Rectangle lockedTextBounds = Rectangle.Empty;


			int locX = 0;
			int displayLoc;
			string lockedString = "";
			for(int i = 0 ; i < _headerList.Count ; i++)
			{
				displayLoc = locX;
				// A locked column 0 stays put while the others move with the horizontal scroll.
				if(i != 0 || _lockColumn == false)
					displayLoc -= this._hScrollPos;
				int margin = BaseGlobals.MultiAdjust(4, true, true); //Each column gets a left/right margin
				Header curHeader = (Header)_headerList[i];
				// The room left for text is the scaled width minus the margin, the lock toggle and
				// the sort icon. For example, width 100 at factor 1 with both enabled gives
				// 100-4-10-20 = 66.
				int colWidth = BaseGlobals.MultiAdjust(curHeader.Width, true, true) - margin;
				if(i == 0 && this._userToggleLock == true)
					colWidth = colWidth - this._TOGGLELOCKWIDTH;
				if(_sorting == true)
					colWidth = colWidth - _SORTINGICONWIDTH;
				string vStr = AdjustViewableText(curHeader.Text, colWidth, gr);

				//Calculate the size for the rectangle based on the string(drawn later)
				SizeF stringSize = gr.MeasureString(vStr, BaseGlobals.MultiAdjust(Font, true, true));
				int cWidth = curHeader.Width;
				// This takes off a fixed 20 for the arrow, not the scaled _SORTINGICONWIDTH.
				if(_sorting == true)
					cWidth -= 20;

				int vOffset = (int) (this.Height - stringSize.Height);
				// Outside the full framework the vertical offset is fixed, so the text sits at
				// -6/2+1 = -2.
				if(!BaseGlobals.FullFramework)
					vOffset = -6;

				//Determine alignment.
				switch(curHeader.TextAlign)
				{
					case HorizontalAlignment.Center:
						textBounds = new Rectangle((int)(cWidth - stringSize.Width)/2 + displayLoc, vOffset/2 + 1,
							(int)stringSize.Width, (int)stringSize.Height);
						break;
					case HorizontalAlignment.Left:
						textBounds = new Rectangle(displayLoc + 4, vOffset/2+1, 
							cWidth - margin, (int)stringSize.Height);
						break;
					case HorizontalAlignment.Right:
						textBounds = new Rectangle(((int)(cWidth - stringSize.Width) + displayLoc),
							vOffset/2 + 1, (int)stringSize.Width, (int)stringSize.Height);
						break;
				}
				if(curHeader.Pushed)
				{
					// A pushed header draws its text one pixel down and right, which gives a
					// pressed look.
					textBounds.X += 1;
					textBounds.Y += 1;
				}
				// Column 0's text and bounds are kept so they can be redrawn over any scrolled
				// columns.
				if(i == 0)
				{
					lockedString = vStr;
					lockedTextBounds = textBounds;
				}
				//Draw the text string onto the screen
                BaseGlobals.DrawString(gr, vStr, this.Font, _textBrush, textBounds.X, textBounds.Y, false);
				//Draw the borders
				BaseGlobals.DrawLine(gr, _borderPen.Color, displayLoc + curHeader.Width, 0, displayLoc + curHeader.Width, this.Height, false);
				if(this._enableExpand == true)
					BaseGlobals.DrawLine(gr, _borderPen.Color, displayLoc + curHeader.Width - 1, 0, displayLoc + curHeader.Width - 1, this.Height, false);

				if(this._expanding == true)
					gr.DrawLine(new System.Drawing.Pen(_altBorderPen.Color, BaseGlobals.MultiAdjust(1, true, true)), this._expandLoc, 0, this._expandLoc, this.Height);

				if(_sorting == true && curHeader.Width >= _SORTINGICONWIDTH)
				{
					if(curHeader._ascending == true)
						PrepareArrowpoints(displayLoc + textBounds.Width + 20, false);
					else
						PrepareArrowpoints(displayLoc + textBounds.Width + 20, true);

					Point[] pts = new Point[] {_arrowPoints[0].Point, _arrowPoints[1].Point, _arrowPoints[2].Point};
					gr.FillPolygon(new SolidBrush(_textBrush), pts);
				}
				locX += BaseGlobals.MultiAdjust(curHeader.Width, true, true);
			}

			// When scrolled, column 0 is blanked and drawn again last, so the other headers slide
			// underneath it.
			if(_lockColumn == true && _hScrollPos > 0)
			{
                BaseGlobals.FillRectangle(gr, this._backColor, new Rectangle(0, 0, ((Header)this._headerList[0]).Width - 1, this.Height), false);
				//Draw the text string onto the screen
                BaseGlobals.DrawString(gr, lockedString, this.Font, _textBrush, lockedTextBounds.X, lockedTextBounds.Y, false);
				if(this._sorting == true)
				{
					int xPos = lockedTextBounds.Width + 20;
					if(!this._lockColumn)
						xPos -= this._hScrollPos;

					if(((Header)_headerList[0])._ascending == true)
						PrepareArrowpoints(xPos, false);
					else
						PrepareArrowpoints(xPos, true);
					BaseGlobals.FillPolygon(gr, _textBrush, this._arrowPoints, false);
				}
			}
			// The lock toggle follows column 0's text bounds; it stays fixed when locked and
			// scrolls when unlocked.
			if(this._userToggleLock == true)
			{
				int xPos = lockedTextBounds.Width;
				if(this._sorting == true)
					xPos -= 3;
				else
					xPos -= _TOGGLELOCKWIDTH;
				if(_lockColumn == false)
					xPos -= _hScrollPos;

				this._onOffLock.Location = new Point(xPos, lockedTextBounds.Top + 2);
				this._onOffLock.BackColor = this._backColor;
			}
			this.DrawBorder(gr);
			// Everything is drawn offscreen first and then copied in one step, which avoids
			// flicker.
			e.Graphics.DrawImage(_bitmapOff, 0, 0);
		}//OnPaint

		/// <summary>
		/// Set pushed header and set capture to check click
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
			_mouseDown.X = e.X;
			_mouseDown.Y = e.Y;

			int x = 0;
			// Hit testing uses the same scrolled origin as painting; a locked column 0 stays
			// unshifted.
			x -= this._hScrollPos;
			for(int i = 0 ; i < _headerList.Count ; i++)
			{
				Header curHeader = (Header)_headerList[i];
				int colWidth = BaseGlobals.MultiAdjust(curHeader.Width, true, true);
				int left = (i == 0 && this._lockColumn) ? 0 : x;
				Rectangle r = new Rectangle(left, this.Top, colWidth, this.Height);

				if(r.Contains(e.X, e.Y))
				{
					// A 3-pixel band at each edge acts as the resize handle. A left-edge hit
					// resizes the previous column.
					Rectangle leftRegion = new Rectangle(left, this.Top, 3, this.Height);
					Rectangle rightRegion = new Rectangle(left + colWidth - 3, this.Top, 3, this.Height);

					if(this._enableExpand == true && leftRegion.Contains(e.X, e.Y) && i != 0)
					{
						// When column 0 is locked, neither its right edge nor column 1's left edge
						// will start a resize.
						if(i != 1 || this._lockColumn == false)
						{
							_expanding = true;
							_expandLoc = e.X;
							((Header)_headerList[i-1]).Expanding = true;
							Invalidate();
							return;
						}
					}
					if(this._enableExpand == true && rightRegion.Contains(e.X, e.Y))
					{
						if(i != 0 || this._lockColumn == false)
						{
							_expanding = true;
							_expandLoc = e.X;
							curHeader.Expanding = true;
							Invalidate();
							return;
						}
					}
					//Column is pushed and the component is invalidated
					curHeader.Pushed = true;
					Invalidate();
					return;
				}
				else curHeader.Pushed = false;
				x += colWidth;
			}
		}//MouseDown

		/// <summary>
		/// Perform the appropriate actions on the header
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			int x = 0;
			x -=(int)this._hScrollPos;
			for(int i = 0 ; i < _headerList.Count ; i++)
			{
				Header curHeader = (Header)_headerList[i];
				if(curHeader.Expanding == true)
				{
					curHeader.Expanding = false;
					this.Invalidate();
					if(_mouseDown.X != e.X)
					{
						// The drag position is turned back to unscaled width from this column's
						// left edge, with a floor of 5 pixels.
						curHeader.Width = (int)((_expandLoc - x)/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor));
                        if (curHeader.Width < 5)
                            curHeader.Width = 5;
                    }

                    ColumnEventArgs eventArgs = new ColumnEventArgs(i, curHeader.Width);
					// This throws if nothing has subscribed to ColumnResized. The same applies to
					// ColumnSizing, ColumnLocked and ColumnSorted.
					this.ColumnResized(eventArgs);
				}

				if(curHeader.Pushed == true)
				{
					curHeader.Pushed = false;
					Invalidate();
					if(this._sorting == true)
						this.SortingHeader(i);
					// Returning here skips the reset below, so _expanding stays set after a click.
					return;
				}
				x += BaseGlobals.MultiAdjust(curHeader.Width, true, true);
			}

			this._expanding = false;
			this._expandLoc = 0;
		}//MouseUP

		/// <summary>
		/// Handle column sizing by setting cursor and dragging the column header
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);
			int x = 0;
			x -= this._hScrollPos;
			bool expanding = false;
			
			for(int i = 0 ; i < _headerList.Count ; i++)
			{
				Header curHeader = (Header)_headerList[i];
				if(_expanding)
				{
					_expandLoc = e.X;
					if(curHeader.Expanding)
					{
						// The drag cannot go past the column's own left edge; it is clamped one
						// pixel to the right.
						if(e.X <= x)
						{
							_expandLoc = x + 1;
							Invalidate();
							return;
						}
						expanding = true;
					}
					// Once the expanding column is found, every later loop pass raises
					// ColumnSizing again.
					if(expanding)
					{
						Invalidate();
			
						//This needed because the window may be zoomed, and the zoom value is
                        //multiplied to every pixel location changed within the BaseGlobals.DrawX functions.
                        //We want to divide it out just this once.
						ColumnEventArgs eventArgs = new ColumnEventArgs();
                        // The location is divided by the zoom and DPI factors so handlers get
                        // unscaled coordinates.
                        eventArgs.ExpandLocation = (int)(_expandLoc / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
						this.ColumnSizing(eventArgs);
					}
				}

				x += BaseGlobals.MultiAdjust(curHeader.Width, true, true);
			}
		}//OnMouseMove

		/// <summary>
		/// Paint no background; all drawing is done in OnPaint.
		/// </summary>
		/// <param name="e">PaintEventArgs from Winforms</param>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		#endregion

		#region Miscellaneous Handlers
		/// <summary>
		/// When the lock state is turned to lock state, we must send an event to the underlying
		/// component to only acknowledge the drag changes on the expand to the header.
		/// </summary>
		public void onOffLock_LockOn()
		{
			this._lockColumn = true;
			ColumnEventArgs eventArgs = new ColumnEventArgs(0, ((Header)this._headerList[0]).Width);
			eventArgs.ColumnLocked = true;
			this.ColumnLocked(eventArgs);
			Invalidate();
		}
		/// <summary>
		/// When the lock state is turned to release state, we must send an event to the underlying
		/// component to acknowledge the drag changes on the expand to the header.
		/// </summary>
		public void onOffLock_LockOff()
		{
			this._lockColumn = false;
			ColumnEventArgs eventArgs = new ColumnEventArgs(0, ((Header)this._headerList[0]).Width);
			this.ColumnLocked(eventArgs);
			Invalidate();
		}

		/// <summary>
		/// Call when horizontal scroll effects the viewable portion of the underlying list(the displayed
		/// offscreen portion of the list).
		/// </summary>
		public void HorizontalScroll(int scrollPos)
		{
			this._hScrollPos = scrollPos;
			Invalidate();
		}
		#endregion
		#region Local Functions

		/// <summary>
		/// The outline rectangle is divided by the scale because DrawRectangle scales it back up.
		/// </summary>
		private void DrawBorder(Graphics gr)
		{
			Rectangle clientRect = this.ClientRectangle;
			//This needed because the window may be zoomed, and the zoom value is
			//multiplied to every pixel location changed within the BaseGlobals.DrawX functions.
			//We want to divide it out just this once.
            clientRect.Width = (int)(clientRect.Width / (BaseGlobals.DpiFactor * BaseGlobals.ZoomFactor));
            clientRect.Height = (int)(clientRect.Height / (BaseGlobals.DpiFactor * BaseGlobals.ZoomFactor));
            
            BaseGlobals.DrawRectangle(gr, this._borderPen.Color, clientRect, false);
		}

		/// <summary>
		/// Toggle the sort on the column
		/// </summary>
		private void SortingHeader(int column)
		{
			Header head = (Header) _headerList[column];
			
			//Perform intial sorting
			head._ascending = !head._ascending;//Ascending is the initial sort
			ColumnEventArgs  eventArgs = new ColumnEventArgs(column, head.Width);
            eventArgs.SortAscending = head._ascending;			
			ColumnSorted(eventArgs);
		}

		/// <summary>
		/// Draws the image for the arrowhead for sorting columns on the header.  The arrow
		/// is drawn downward for a descending sort, or upward for an ascending sort.
		/// </summary>
		/// <param name="xPos">Position along x axis to draw the arrow.</param>
		/// <param name="arrowDown">Determines whether to draw the arrow down(true) or up(false).</param>
		private void PrepareArrowpoints(int xPos, bool arrowDown)
		{
			int offset = BaseGlobals.MultiAdjust(1, true, true);
			int frontOffset = BaseGlobals.MultiAdjust(2, true, true);

			if(arrowDown)
			{
				// Both arrow shapes sit 4 pixels plus the arrow width to the left of xPos, and are
				// centred vertically around half the scaled font size.
				this._arrowPoints[0].X = xPos - _dropArrowSize.Width - (4);
				this._arrowPoints[0].Y = (this.Height - _dropArrowSize.Height + offset) / 2
					+ (int)BaseGlobals.MultiAdjust(this.Font, true, true).Size / 2 - frontOffset;
				
				this._arrowPoints[1].X = this._arrowPoints[0].X + _dropArrowSize.Width;
				this._arrowPoints[1].Y = this._arrowPoints[0].Y;
				
				this._arrowPoints[2].X = this._arrowPoints[0].X + this._dropArrowSize.Width/2;
				this._arrowPoints[2].Y = this._arrowPoints[0].Y + this._dropArrowSize.Height;
			}//Descending arrow
			else
			{
				this._arrowPoints[0].X = xPos - _dropArrowSize.Width - (4);
				this._arrowPoints[0].Y = (this.Height - _dropArrowSize.Height + offset) / 2
					+ (int)BaseGlobals.MultiAdjust(this.Font, true, true).Size / 2 + frontOffset;
				
				this._arrowPoints[1].X = this._arrowPoints[0].X + _dropArrowSize.Width + frontOffset;
				this._arrowPoints[1].Y = this._arrowPoints[0].Y;
				
				this._arrowPoints[2].X = this._arrowPoints[0].X + this._dropArrowSize.Width/2 + offset;
				// The up arrow's tip is above its base, so the Y offset is subtracted.
				this._arrowPoints[2].Y = this._arrowPoints[0].Y - _dropArrowSize.Height - offset;
			}//Ascending arrow
		}

		/// <summary>
		/// Adjust the text string for display in headers, determining needed ellipses
		/// and string size.
		/// </summary>
		/// <param name="text">The text to be displayed in the header.</param>
		/// <param name="width">The width of the header in pixels.</param>
		/// <param name="g">Graphics object to use for getting string width</param>
		/// <returns>Returns the text formatted to fit in the header.  Ellipses are added
		/// to indicate overflowed text.</returns>
		private string AdjustViewableText(string text, int width, Graphics g)
		{
			if(text.Length == 0)
				return text;

	
			int len;
			SizeF size = g.MeasureString(text, BaseGlobals.MultiAdjust(this.Font, true, true));
			len = (int)size.Width;

			//Find logical text width based on text contents
			while(len >= width)
			{
				if(text.EndsWith("..."))
					text = text.Substring(0, text.Length - 4) + "...";
				else if(text.Length <= 4)
					text = text.Substring(0, 1) + "...";
				else
					text = text.Substring(0, text.Length - 3) + "...";
				//Change size of text for next string size setting
				len = (int)g.MeasureString(text, BaseGlobals.MultiAdjust(this.Font, true, true)).Width;
				if(text.Length <= 4)
					break;
			}
			return text;
		}
		#endregion
	}//HeaderControl
}//LorvoRa
