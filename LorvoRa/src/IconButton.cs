/*
 * An owner-drawn button that paints the current icon and the current string, each one only if it
 * exists. Each click can step those indexes, and a timer can step one of them. Mouse down inside
 * the bounds sets a pressed flag and repaints in highlight colours. Mouse up inside advances
 * whichever index kinds have cycling enabled, repaints and raises ButtonClick. A release outside
 * raises ButtonClickAbort. OnPaint draws into a private bitmap and copies the invalidated region
 * to the screen, and the Width and Height setters rebuild that bitmap whenever the size changes.
 * Timer cycling walks either a start-to-end range or a list of indexes supplied by the caller.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
	/// <summary>
	/// Summary description for IconButton.
	/// </summary>
	public class IconButton : Control
	{
        // Delegate
        public delegate void ButtonEvent(object sender);
        /// <summary>
        /// Chooses how CycleTimerTick moves on: range steps between StartIndex and EndIndex, array
        /// follows CycleIndexArr, and none leaves the index alone.
        /// </summary>
        public enum CycleType {none, array, range};

		#region Private Members

        /// <summary>
        /// Off-screen buffer sized to the control. Everything is drawn here first and then copied
        /// to the screen.
        /// </summary>
        private Bitmap _bitmap;
		
        /// <summary>
        /// _mouseDown is true from a press inside the control until the next release, and it
        /// switches OnPaint to the highlight colours.
        /// </summary>
        private bool _cycleIcons, _cycleStrings, _mouseDown, _useIcons, _useStrings, _showBorder, _handleMouseClick;
        /// <summary>
        /// Wanted timer state. The tick handler stops the timer while it works and then restarts it
        /// from this flag.
        /// </summary>
        private bool _cycleTimerEnabled;

        private Color _stringsColor, _borderColor, _highlightBorderColor, _highlightColor;

        private CycleType _cycleMethod;
		private Font _stringsFont;
		private Icon _icon;
		private Icon[] _icons;
		/// <summary>
		/// _startIndex and _endIndex start at -1 and bound range cycling; _iconIndex and
		/// _stringIndex are the current positions.
		/// </summary>
		private int _iconIndex, _stringIndex, _startIndex, _endIndex;
        private int[] _cycleIndexArr;
        /// <summary>
        /// Position in _cycleIndexArr. It starts at 0 and each tick increments it before use, so
        /// the first tick uses element 1, or element 0 when the array has one entry.
        /// </summary>
        private int _cycleArrIndex;
		
        /// <summary>
        /// Logical, unscaled location; base.Location holds the zoomed, DPI-adjusted position.
        /// </summary>
        private Point _location;

        private string _string;

		private string[] _strings;

        private Timer _cycleTimer;

        #endregion

        // Events
        public event ButtonEvent ButtonClick;
        public event ButtonEvent ButtonClickAbort;

        #region Constructor and Destructor

        /// <summary>
        /// Both arrays are copied, so later changes to the caller's arrays do not reach the button.
        /// A null or empty array leaves the field null.
        /// </summary>
        public IconButton( Icon[] icons, string[] strings )
        {
            TabStop = false;

            //
            // Icons
            //
            _icons = null;
            if( icons != null && icons.Length > 0 )
            {
                _icons = new Icon[ icons.Length ];
                for( int i=0 ; i<icons.Length ; i++ )
                {
                    _icons[i] = icons[i];
                }
            }
            //
            // Strings
            //
            _strings = null;
            if( strings != null && strings.Length > 0 )
            {
                _strings = new string[ strings.Length ];
                for( int i=0 ; i<strings.Length ; i++ )
                {
                    _strings[i] = strings[i];
                }
            }

            // The index setters check against the arrays just copied, so each index becomes 0, or
            // -1 when its array is null.
            UseIcons = true;
            IconIndex = 0;
            StringIndex = 0;

            _cycleIcons = false;
            _cycleStrings = false;

            _stringsFont = new Font("Tahoma", 8, FontStyle.Bold);
            _stringsColor = Color.Black;

            // The bitmap is created before Width and Height are assigned, because their setters
            // read _bitmap's size.
            int whWidth = BaseGlobals.MultiAdjust(22, true, true);

            _bitmap = new Bitmap(whWidth, whWidth);
            Width = Height = whWidth;

            _mouseDown = false;

            BackColor = Color.FromArgb(225,223,217);
            _borderColor = Color.FromArgb(128,128,128);
            _highlightColor = Color.LightBlue;
            _highlightBorderColor = Color.DarkBlue;
            
            _showBorder = true;
            _handleMouseClick = true;

			_startIndex = -1;
			_endIndex = -1;

            // Starts stopped with a 500 ms interval; setting CycleTimerEnabled starts it.
            _cycleTimer = new Timer();
            _cycleTimer.Interval = 500;
            _cycleTimer.Enabled = false;
            _cycleTimer.Tick += new EventHandler(CycleTimerTick);
        }

        #endregion

        #region Public Properties

        //------------------------------------------------------------------------
        // Public Properties
        //------------------------------------------------------------------------
        #region Public Properties

        public new int Width
        {
            get { return base.Width; }
            set
            {
				// Make sure the new bitmap is created with the Width and Height
				// remembering that Bitmaps are fixed size and retaining the previous
				// Height.
				if (_bitmap.Width != value)
					_bitmap = new Bitmap(value, _bitmap.Height);

                base.Width = value;
            }
        }

        public new int Height
        {
            get { return base.Height; }
            set
            {
				// Make sure the new bitmap is created with the Width and Height
				// remembering that Bitmaps are fixed size and retaining the previous
				// Width.
				if (_bitmap.Height != value)
					_bitmap = new Bitmap(_bitmap.Width, value);

                base.Height = value;
            }
        }

        public new Rectangle Bounds
        {
            get { return base.Bounds; }
            set
            {
                // Width and Height go through the overriding setters so the bitmap follows the new
                // size. The position is set directly, skipping the zoom and DPI mapping that
                // Location applies.
                Width = value.Width;
                Height = value.Height;
                base.Location = new Point(value.X, value.Y);
            }
        }

        public new Size Size
        {
            get { return new Size(Width, Height); }
            set
            {
                Width = value.Width;
                Height = value.Height;
            }
        }

        //
        // Icons
        //
        public Icon CurrentIcon
        {
            get { return _icon; }
        }

        //
        // Strings
        //
        public string CurrentString
        {
            get { return _string; }
        }

        //
        // Cycling
        //
        public bool CycleIcons
        {
            get { return _cycleIcons; }
            set { _cycleIcons = value; }
        }

        public bool CycleStrings
        {
            get { return _cycleStrings; }
            set { _cycleStrings = value; }
        }

        public CycleType CycleMethod
        {
            get { return _cycleMethod; }
            set { _cycleMethod = value; }
        }

        /// <summary>
        /// Returns -1 when there are no icons, and 0 if the stored index is past the end.
        /// </summary>
        public int IconIndex
        {
            get 
            { 
                if( _icons==null || _icons.Length < 1 )
                    return -1;

                if( _iconIndex < _icons.Length )
                    return _iconIndex;
                
                return 0;
            }
            set
            {
                if( _icons!=null && _icons.Length > 0 )
                {
                    // A value at or past the count wraps to 0, so IconIndex++ on the last icon
                    // returns to the first: with 3 icons, 2+1 = 3 is stored as 0. Negative values
                    // pass this test and are stored, and OnPaint then draws no icon.
                    if( value < _icons.Length )
                    {
                        _iconIndex = value;
                        Refresh();
                    }
                    else
                    {
                        _iconIndex = 0;
                        Refresh();
                    }
                }
                else
                {
                    _iconIndex = -1;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Stores the caller's array itself, unlike the constructor, and leaves _iconIndex as it
        /// was.
        /// </summary>
        public Icon[] Icons
        {
            get { return _icons; }
            set
            {
                _icons = value;
            }
        }

        public new Point Location
        {
            get { return _location; }
            set 
            { 
                _location = value;
                // The logical point is passed through DpiAdjust and then Zoom before the control
                // is placed.
                base.Location = BaseGlobals.Zoom( BaseGlobals.DpiAdjust( value ) );
            }
        }

        /// <summary>
        /// Reads and writes the on-screen position directly, without the scaling Location applies.
        /// </summary>
        public Point ActualLocation
        {
            get { return base.Location; }
            set { base.Location = value; }
        }

        public string[] Strings
        {
            get { return _strings; }
            set
            {
                _strings = value;
            }
        }

        public Color StringsColor
        {
            get { return _stringsColor; }
            set { _stringsColor = value; }
        }

        public Font StringsFont
        {
            get { return _stringsFont; }
            set { _stringsFont = value; }
        }

        /// <summary>
        /// Same wrap rule as IconIndex, but with no repaint. OnMouseUp refreshes after changing it.
        /// </summary>
        public int StringIndex
        {
            get
            {
                if( _strings==null || _strings.Length < 1 )
                    return -1;

                if( _stringIndex < _strings.Length )
                    return _stringIndex;
                
                return 0;
            }
            set
            {
                if( _strings!=null && _strings.Length > 0 )
                {
                    if( value < _strings.Length )
                    {
                        _stringIndex = value;
                    }
                    else
                    {
                        _stringIndex=0;
                    }
                }
                else
                {
                    _stringIndex = -1;
                }
            }
        }

        /// <summary>
        /// UseIcons and UseStrings always hold opposite values. They only choose which index the
        /// timer steps; OnPaint draws both kinds when both are present.
        /// </summary>
        public bool UseIcons
        {
            get { return _useIcons; }
            set 
            { 
                _useIcons=value;
                _useStrings = !_useIcons;
            }
        }

        public bool UseStrings
        {
            get { return _useStrings; }
            set 
            { 
                _useStrings = value;
                _useIcons = !_useStrings;
            }
        }

        public Color HighlightColor
        {
            get { return _highlightColor; }
            set { _highlightColor = value; }
        }

        public Color HighlightBorderColor
        {
            get { return _highlightBorderColor; }
            set { _highlightBorderColor = value; }
        }

        public Color BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; }
        }

	    public bool ShowBorder
        {
            get { return _showBorder; }
            set { _showBorder = value; Refresh(); }
        }

		/// <summary>
		/// Also moves the current icon index to the start and repaints, so range cycling begins
		/// there. The string index is not moved.
		/// </summary>
		public int StartIndex
		{
			get { return _startIndex; }
			set { _startIndex = _iconIndex = value; Refresh(); }
		}

		public int EndIndex
		{
			get { return _endIndex; }
			// Upper bound for range cycling; setting it does not repaint.
			set { _endIndex = value; }
		}

        public bool HandleMouseClick
        {
            get { return _handleMouseClick; }
            set { _handleMouseClick = value; }
        }

        public int CycleInterval
        {
            get { return _cycleTimer.Interval; }
            set { _cycleTimer.Interval = value; }
        }

        public bool CycleTimerEnabled
        {
            get { return _cycleTimerEnabled; }
            // Sets both the remembered flag and the live timer, so the tick handler restarts the
            // timer only while this is true.
            set { _cycleTimerEnabled = _cycleTimer.Enabled = value; }
        }

        /// <summary>
        /// Copies any array that is not null. Null is ignored and the previous array stays.
        /// </summary>
        public int[] CycleIndexArr
        {
            get { return _cycleIndexArr; }
            set
            {
                if( value != null )
                {
                    _cycleIndexArr = new int[ value.Length ];
                    for( int i=0 ; i<value.Length ; i++ )
                    {
                        _cycleIndexArr[i] = value[i];
                    }
                }
            }
        }
        #endregion
        #endregion
        #region Protected
        #region OnMouseDown
		/// <summary>
		/// A press counts only inside the control, and the bounds test includes Width and Height
		/// themselves.
		/// </summary>
		protected override void OnMouseDown( MouseEventArgs e )
		{
            if( _handleMouseClick )
            {
                _mouseDown = false;

                if( e.X >=0 && e.X <= base.Width && e.Y >=0 && e.Y <= base.Height )
                {
                    _mouseDown = true;
                    Refresh();
                }
            }

            // Called either way, so MouseDown listeners still get the event when HandleMouseClick
            // is false.
            base.OnMouseDown (e);
		}
#endregion

        #region OnMouseUp
		protected override void OnMouseUp( MouseEventArgs e )
		{
            try
            {
                // Acts only on a release that follows a counted press. Otherwise the event just
                // goes on to the base.
                if( _handleMouseClick && _mouseDown )
                {
                    _mouseDown = false;

                    if( e.X >=0 && e.X <= base.Width && e.Y >=0 && e.Y <= base.Height )
                    {
                        // Icon and string indexes step independently, each through its own
                        // wrapping setter.
                        if( _cycleIcons )
                        {
                            IconIndex++;
                        }
                        if( _cycleStrings )
                        {
                            StringIndex++;
                        }

                        Refresh();

                        // Raised after the repaint, so handlers already see the advanced index and
                        // CurrentIcon.
                        if( ButtonClick != null )
                        {
                            ButtonClick( this );
                        }
                    }
                    else
                    {
                        // Repaints without the highlight, because _mouseDown was cleared above.
                        Refresh();
                        if( ButtonClickAbort != null )
                        {
                            ButtonClickAbort( this );
                        }
                    }
                }
                // Inside the try, so an exception from a click handler skips this call and is
                // dropped by the catch.
                base.OnMouseUp (e);
            }
            catch{}
		}
		#endregion

        #region OnPaintBackground
        /// <summary>
        /// Left empty so the background is not erased before OnPaint, which fills the whole bitmap
        /// itself.
        /// </summary>
        protected override void OnPaintBackground( PaintEventArgs e )
		{
		}
		#endregion

        #region OnPaint
        protected override void OnPaint( PaintEventArgs e )
        {                
            // Drawing goes to the bitmap first and reaches the screen in a single copy, so partial
            // drawing never shows.
            Graphics gOffScreen = Graphics.FromImage( _bitmap );

            if( _mouseDown && HandleMouseClick )
            {
                gOffScreen.FillRectangle( new SolidBrush( HighlightColor ),0,0,Width,Height);
                if( ShowBorder )
                    gOffScreen.DrawRectangle( new Pen( HighlightBorderColor ),0,0,Width-1,Height-1);
            }
            else
            {
                gOffScreen.FillRectangle( new SolidBrush( BackColor ),0,0,Width,Height);
                if( ShowBorder )
                    gOffScreen.DrawRectangle( new Pen( Color.FromArgb(128,128,128) ),0,0,Width-1,Height-1);
            }

            // w and h are the control size in unscaled units: Width 44 with ZoomFactor 1 and
            // DpiFactor 2 gives 44/2 + 0.5, which truncates to 22. The icon and text offsets below
            // are measured against these sizes.
            int w = (int)((float)Width / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor) + 0.5);
            int h = (int)((float)Height / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor)  + 0.5);
            int x = 0;
            int y = 0;
            if( _icons!=null && _icons.Length > 0 && _iconIndex >=0 )
            {
                // Updates CurrentIcon. Example: w 22 with a 16-wide icon gives x = 3; an icon at
                // least w wide stays at x = 0.
                _icon = _icons[ _iconIndex ];
                if( _icon.Width < w )
                    x = (w - _icon.Width) / 2;
                if( _icon.Height < h )
                    y = (h - _icon.Height) / 2;

                BaseGlobals.DrawIcon( gOffScreen, _icon, x, y, false );
            }

            if( _strings!=null && _strings.Length > 0 && _stringIndex >=0 
                && _stringIndex < _strings.Length )
            {
                // Example: a measured width of 13.6 rounds to zw 14, and with w 22 that gives x =
                // (8 / 2.0 + 0.5), truncated to 4. Text at least h high is drawn at y = -1.
                _string = _strings[ _stringIndex ];
                x = 0;
                SizeF size = gOffScreen.MeasureString( _string, _stringsFont );
                int zw = (int)(size.Width+0.5);
                int zh = (int)(size.Height+0.5);
                if( zw < w )
                    x = (int)( (w - zw) / 2.0f + 0.5 );
                y = -1;
                if( zh < h )
                    y = (int)( (h - zh) / 2.0f + 0.5 );

                BaseGlobals.DrawString( gOffScreen, _string, _stringsFont.Size, _stringsColor, x, y, false );
            }

            // Copies only the invalidated region, taking the same rectangle from the bitmap that
            // it covers on the control.
            e.Graphics.DrawImage( _bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, 
                e.ClipRectangle, GraphicsUnit.Pixel );
        
            gOffScreen.Dispose();
        }
        #endregion
		#endregion
        #region Private

        // For timed cycling
        //
        private void CycleTimerTick(object sender, EventArgs e)
        {
            // Stopped during the step and restarted at the end from _cycleTimerEnabled. With
            // CycleType.none the method returns early, so the timer stays stopped after that tick.
            _cycleTimer.Enabled = false;

            if( _useIcons )
            {            
                if( _cycleMethod == CycleType.range )
                {
                    // Example: with start 2 and end 4, index 4 becomes 5, which is past the end,
                    // so it returns to 2. An index below the start, such as the initial -1, jumps
                    // straight to the start.
                    _iconIndex++;
                    if( _iconIndex > _endIndex || _iconIndex < _startIndex )
                        _iconIndex = _startIndex;
                }
                else if( _cycleMethod == CycleType.array )
                {
                    _cycleArrIndex++;
                    // Needs CycleIndexArr to be set before the first tick. With three entries the
                    // position goes 1, 2, 0, 1 and so on.
                    if( _cycleArrIndex >= _cycleIndexArr.Length )
                    {
                        _cycleArrIndex = 0;
                    }
                    // The array entry is used as the icon index as it is, with no check against
                    // the icon count.
                    _iconIndex = _cycleIndexArr[ _cycleArrIndex ];
                }
                else if( _cycleMethod == CycleType.none )
                {
                    return;
                }

                Refresh();
            }
            else if( _useStrings )
            {
                if( _cycleMethod == CycleType.range )
                {
                    // Same range rule for strings; OnPaint draws the string only while the index
                    // is below the string count.
                    _stringIndex++;

                    if( _stringIndex > _endIndex || _stringIndex < _startIndex )
                        _stringIndex = _startIndex;
                }
                else if( _cycleMethod == CycleType.array )
                {
                    _cycleArrIndex++;
                    if( _cycleArrIndex >= _cycleIndexArr.Length )
                    {
                        _cycleArrIndex = 0;
                    }
                    _stringIndex = _cycleIndexArr[ _cycleArrIndex ];
                }
                else if( _cycleMethod == CycleType.none )
                {
                    return;
                }

                Refresh();
            }

            // Restarts the timer only if the caller still wants cycling.
            _cycleTimer.Enabled = _cycleTimerEnabled;
        }

        #endregion
    }
}
