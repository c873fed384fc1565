/*
 * Draws a framed box with a caption placed across its top edge; an owned CALDAVIOBaseLabel renders
 * the caption. The font, text colour, text and rectangle setters copy each new value into that
 * label. OnDraw paints an outer and an inner rectangle, measures the caption, sizes and fills a
 * backing strip behind it, and then lets the label draw on top.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
	/// <summary>
	/// Summary description for CALDAVIOBaseGroupBox.
	/// </summary>
	public class CALDAVIOBaseGroupBox
	{
		/// <summary>
		/// Filled one pixel inside the outer rectangle, which leaves a one-pixel outline in
		/// _outsideColor.
		/// </summary>
		private Color _insideColor = Color.White;
        private Color _outsideColor = SSMColors._DefaultGroupBox;

        private Rectangle   _rect;
        private string      _text;

        private Font        _font;
        private Color       _textColor;
        private Color       _textBackColor;

        private CALDAVIOBaseLabel    _textLbl;

        #region Constructor and Destructor
        // Constructor and Destructor
        public CALDAVIOBaseGroupBox()
        {
            _font = new Font("Tahoma",8,FontStyle.Bold);

            _textLbl = new CALDAVIOBaseLabel();
            _textLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterLeft;
            _textLbl.TextFont = _font;
        }
        /// <summary>
        /// The parameterless constructor leaves _rect and _textBackColor at their defaults, so they
        /// need setting before OnDraw.
        /// </summary>
        public CALDAVIOBaseGroupBox( Rectangle rect, Color textBackColor )
        {
            _rect = rect;
            _textBackColor = textBackColor;

            _font = new Font("Tahoma",8,FontStyle.Bold);

            _textLbl = new CALDAVIOBaseLabel();
            _textLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterLeft;
            _textLbl.TextFont = _font;
        }
        #endregion

        #region Public Properties

        // Public Properties
        public CALDAVIOBaseLabel Label
        {
            get { return _textLbl; }
        }

        public Font TextFont
        {
            get { return _font; }
            set { _font = value; _textLbl.TextFont = _font; }
        }
        public Color TextColor
        {
            get { return _textColor; }
            set { _textColor = value; _textLbl.TextColor = _textColor; }
        }
        public string Text
        {
            get { return _text; }
            set { _text = value; _textLbl.Text = _text; }
        }
        public Rectangle Rect
        {
            get { return _rect; }
            // OnDraw replaces the label's rectangle with the caption rectangle it computes, so
            // this value lasts only until the next draw.
            set { _rect = value; _textLbl.TextRect = _rect; }
        }
        public Color RectInsideColor
        {
            get { return _insideColor; }
            set { _insideColor = value; }
        }
        public Color RectOutsideColor
        {
            get { return _outsideColor; }
            set { _outsideColor = value; }
        }
        public Color TextBackColor
        {
            get { return _textBackColor; }
            set { _textBackColor = value; }
        }

        public void OnDraw(Graphics g, bool useRefPt )
        {
            BaseGlobals.DrawRectangle( g, _outsideColor, _rect, useRefPt );
            // Inset by one pixel on each side: a 100x40 rectangle gives a 98x38 inner one at
            // Left+1, Top+1.
            BaseGlobals.DrawRectangle( g, _insideColor, new Rectangle( _rect.Left+1, _rect.Top+1, _rect.Width-2, _rect.Height-2 ), useRefPt );

            SizeF size = g.MeasureString( _text, _font );

            // Centres the caption on the top edge: text 14 high with Top 50 gives y = 50 - 8 = 42.
            // The FullFramework branch moves it one pixel lower.
            int y = _rect.Top - (int)(size.Height / 2 + 1);
            if( BaseGlobals.FullFramework )
                y++;

            Rectangle tRect = new Rectangle( _rect.Left + 4, y, _rect.Width - 8, (int)size.Height + 1 ); 
            _textLbl.TextRect = tRect;

            // Strip width is the measured width divided by DpiFactor, plus 2. It covers the frame
            // line behind the caption.
            BaseGlobals.FillRectangle( g, _textBackColor, 
				new Rectangle( tRect.Left, tRect.Top, (int)(size.Width / BaseGlobals.DpiFactor)+2, (int)size.Height ), useRefPt );

            // Drawn last so the text lies over the strip.
            _textLbl.OnDraw( g, useRefPt );
        }
        #endregion
	}
}
