using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;


namespace LorvoRa
{
    /// <summary>
    /// This class users the Graphics object to write text and draw boxes for the
    /// associated objects.
    /// </summary>
    public class CALDAVIOBaseLabel
    {

        /// <summary>
        /// A width of zero means no box is in effect, so the short-text path draws from _location
        /// instead of inside this rectangle.
        /// </summary>
        Rectangle _rect;
        Alignment _alignment;
        Font _font;
        Point _location;
        bool _wrap;
        bool _showRect;
        Color _color = Color.Black;
        Color _rectColor = Color.Black;
        Color _backColor;
        /// <summary>
        /// BackColor has no "unset" value of its own, so this flag decides whether OnDraw fills the
        /// box at all; once set it stays true.
        /// </summary>
        bool _backColorSet = false;
        LabelFor _lblFor;
        StringFormat _strFormat = new StringFormat();
        bool _showDots = true;
        bool _usedRefPt;
        /// <summary>
        /// Set during OnDraw when text had to be shortened, so Expandable reflects only the most
        /// recent paint.
        /// </summary>
        bool _addDots;
        string _text = "";
        int _uID;
        int _xAdjust;
        int _yAdjust;
        /// <summary>
        /// Never assigned here, so the Text setter appends nothing until something sets it; a
        /// non-null value would end up in every string stored.
        /// </summary>
        string _testText;

        /// <summary>
        /// Default no-argument constructor.
        /// </summary>
        public CALDAVIOBaseLabel()
        {
            _font = new Font("Tahoma", 8f, FontStyle.Bold);
        }

        /// <summary>
        /// This constructor takes the rectangle to build is for.
        /// </summary>
        /// <param name="rect">The rectangle passed in.</param>
        public CALDAVIOBaseLabel(Rectangle rect)
        {
            _rect = rect;
            _font = new Font("Tahoma", 8f, FontStyle.Bold);
        }

        /// <summary>
        /// This constructor takes a bool as to whether the label will wrap onto the
        /// next line or truncate off.
        /// </summary>
        /// <param name="rect">The rectangle passed in.</param>
        /// <param name="wrap">True to wrap the text.</param>
        public CALDAVIOBaseLabel(Rectangle rect, bool wrap)
        {
            _wrap = wrap;
            _rect = rect;
            _font = new Font("Tahoma", 8f, FontStyle.Bold);
        }

        /// <summary>
        /// This constructor takes a point to build it for.
        /// The text will built off that point if the rectangle is not in effect.
        /// </summary>
        /// <param name="location">The location passed in.</param>
        public CALDAVIOBaseLabel(Point location)
        {
            _location = location;
            _font = new Font("Tahoma", 8f, FontStyle.Bold);
        }

        /// <summary>
        /// The BackColor property of the CALDAVIOBaseLabel class.
        /// </summary>
        public Color BackColor
        {
            get { return _backColor; }
            set
            {
                _backColor = value;
                _backColorSet = true;
            }
        }

        /// <summary>
        /// Gets a bool that tells if the display shows the string with
        /// elipse (...) on the end.
        /// </summary>
        public bool Expandable
        {
            get { return _addDots; }
        }

        /// <summary>
        /// Gets or sets what the label is for.
        /// </summary>
        public LabelFor LabelForOjbect
        {
            get { return _lblFor; }
            set { _lblFor = value; }
        }

        /// <summary>
        /// The font of the text.
        /// </summary>
        public Font TextFont
        {
            get { return _font; }
            set { _font = value; }
        }

        /// <summary>
        /// The color of the text.
        /// </summary>
        public Color TextColor
        {
            get { return _color; }
            set { _color = value; }
        }

        /// <summary>
        /// gets or sets the text for the control.
        /// </summary>
        public string Text
        {
            get { return _text; }
            // The stored text is the given value with _testText appended, so reading Text back may
            // differ from what was set.
            set { _text = value + _testText; }
        }

        /// <summary>
        /// Gets or sets the text algnment for the label text.
        /// </summary>
        public Alignment TextAlign
        {
            get { return _alignment; }
            set
            {
                _alignment = value;
                // Only _strFormat is updated here; the wrap path reads _alignment directly through
                // GetLocation, so both must stay in step.
                switch (_alignment)
                {
                    case Alignment.TopLeft:
                        _strFormat.Alignment = StringAlignment.Near;
                        _strFormat.LineAlignment = StringAlignment.Near;
                        break;

                    case Alignment.TopCenter:
                        _strFormat.Alignment = StringAlignment.Center;
                        _strFormat.LineAlignment = StringAlignment.Near;
                        break;

                    case Alignment.TopRight:
                        _strFormat.Alignment = StringAlignment.Far;
                        _strFormat.LineAlignment = StringAlignment.Near;
                        break;

                    case Alignment.CenterLeft:
                        _strFormat.Alignment = StringAlignment.Near;
                        _strFormat.LineAlignment = StringAlignment.Center;
                        break;

                    case Alignment.CenterCenter:
                        _strFormat.Alignment = StringAlignment.Center;
                        _strFormat.LineAlignment = StringAlignment.Center;
                        break;

                    case Alignment.CenterRight:
                        _strFormat.Alignment = StringAlignment.Far;
                        _strFormat.LineAlignment = StringAlignment.Center;
                        break;

                    case Alignment.BottomLeft:
                        _strFormat.Alignment = StringAlignment.Near;
                        _strFormat.LineAlignment = StringAlignment.Far;
                        break;

                    case Alignment.BottomCenter:
                        _strFormat.Alignment = StringAlignment.Center;
                        _strFormat.LineAlignment = StringAlignment.Far;
                        break;

                    case Alignment.BottomRight:
                        _strFormat.Alignment = StringAlignment.Far;
                        _strFormat.LineAlignment = StringAlignment.Far;
                        break;
                }
            }
        }

        /// <summary>
        /// Gets or sets the location of the text object.
        /// </summary>
        public Point Location
        {
            get { return _location; }
            set { _location = value; }
        }

        /// <summary>
        /// Gets or sets the rectangle of the text.
        /// </summary>
        public Rectangle TextRect
        {
            get { return _rect; }
            set { _rect = value; }
        }

        /// <summary>
        /// Gets or sets a bool telling if the text is to wrap.
        /// </summary>
        public bool TextWrap
        {
            get { return _wrap; }
            set { _wrap = value; }
        }

        /// <summary>
        /// Gets or sets a bool to show the rectangle around the text.
        /// </summary>
        public bool ShowRect
        {
            get { return _showRect; }
            set { _showRect = value; }
        }

        /// <summary>
        /// Gets ot sets the color of the rectangle around the text.
        /// </summary>
        public Color RectColor
        {
            get { return _rectColor; }
            set { _rectColor = value; }
        }

        /// <summary>
        /// Gets or sets the show dot infront of the text.
        /// </summary>
        public bool ShowDots
        {
            get { return _showDots; }
            set { _showDots = value; }
        }

        /// <summary>
        /// Gets or sets the unique ID of the text.
        /// </summary>
        public int UID
        {
            get { return _uID; }
            set { _uID = value; }
        }

        /// <summary>
        /// Gets if the reference point was used on the last paint.
        /// </summary>
        public bool UsedRefPt
        {
            get { return _usedRefPt; }
        }

        /// <summary>
        /// Gets or sets the width of the text.
        /// </summary>
        public int Width
        {
            get { return _rect.Width; }
            set { _rect.Width = value; }
        }

        /// <summary>
        /// Gets or sets the X adjust value.
        /// </summary>
        public int XAdjust
        {
            get { return _xAdjust; }
            set { _xAdjust = value; }
        }

        /// <summary>
        /// Gets or sets the Y adjust value.
        /// </summary>
        public int YAdjust
        {
            get { return _yAdjust; }
            set { _yAdjust = value; }
        }


        /// <summary>
        /// This method stores the use reference point, and draws the label.
        /// </summary>
        /// <param name="g">The graphics object to use.</param>
        /// <param name="useRefPt">True to use the reference point.</param>
        public void OnDraw(Graphics g, bool useRefPt)
        {
            // Work on a copy so the per-control nudges below never move the stored _rect.
            Rectangle r = _rect;
            _usedRefPt = useRefPt;
            // For some reason the LineAlignment = Center causes this issue.
            if (_lblFor == LabelFor.TextBox &&
                _strFormat.LineAlignment == StringAlignment.Center)
            {
                // Exact floating comparisons: only zoom factors of exactly 2.0 or 3.0 get the
                // upward nudge; any other zoom is drawn unshifted.
                if (BaseGlobals.ZoomFactor == 2.0)
                {
                    r = new Rectangle(r.Left, r.Top - 2, r.Width, r.Height);
                }
                else if (BaseGlobals.ZoomFactor == 3.0)
                {
                    r = new Rectangle(r.Left, r.Top - 2, r.Width, r.Height);
                }
            }
            else if (_lblFor == LabelFor.ComboBox &&
                _strFormat.LineAlignment == StringAlignment.Center)
            {
                // On the compact framework a combo box label is raised 2 pixels, and the zoom
                // nudge below adds to that, e.g. 2 + 3 = 5 pixels at zoom 3.0.
                if (!BaseGlobals.FullFramework)
                {
                    r = new Rectangle(r.Left, r.Top - 2, r.Width, r.Height);
                }
                  
                if (BaseGlobals.ZoomFactor == 2.0)
                {
                    r = new Rectangle(r.Left, r.Top - 2, r.Width, r.Height);
                }
                else if (BaseGlobals.ZoomFactor == 3.0)
                {
                    r = new Rectangle(r.Left, r.Top - 3, r.Width, r.Height);
                }
            }

            // Background and border are drawn before the empty-text check, so an empty label still
            // shows its box.
            if (_backColorSet)
            {
                BaseGlobals.FillRectangle(g, _backColor, r, useRefPt);
            }

            if (_showRect)
            {
                BaseGlobals.DrawRectangle(g, _rectColor, r, useRefPt);
            }
            // Returning here also leaves _addDots at its value from the previous paint.
            if (_text == "")
            {
                return;
            }
            // Wrapping is used when the text has a space after its first character, wrapping is on
            // and the text is too wide, or whenever the text has a newline, even with wrapping
            // off; && binds tighter than ||.
            SizeF size = g.MeasureString(_text, _font);
            // This is the test for a long string.
            if (_text.IndexOf(' ') > 0 && _wrap && size.Width > r.Width ||
                _text.IndexOf('\n') >= 0)
            {
                string txt = _text.Trim();
                // Each wrapped line is one character height tall; this value is set below once the
                // lines are built.
                int sizeFont = 0;
                ArrayList labels = new ArrayList();
                ArrayList locPts = new ArrayList();

                // This section is to build the text as it goes across the label.
                while (txt.Length > 0)
                {
                    string label = "";
                    int idx = txt.IndexOf(' ');
                    int nl = txt.IndexOf('\n');
                    // The length before this pass is kept so the check below can tell if no word
                    // fitted and the loop would otherwise never end.
                    int lenTxt = txt.Length;
                    string addTxt = txt;
                    // A space at index 0 is not a word break, so idx must be above 0 to split; a
                    // newline before the first space wins and is kept on the word.
                    if (idx > 0)
                    {
                        addTxt = txt.Substring(0, idx);
                    }
                    if (nl >= 0 && (idx < 0 || nl < idx))
                    {
                        addTxt = txt.Substring(0, nl + 1);
                    }

                    // Add the words to the label as long as they fit.
                    while (txt.Length > 0 &&
                        g.MeasureString(label + addTxt, _font).Width <= r.Width)
                    {
                        label += addTxt;
                        idx = txt.IndexOf(' ');
                        nl = txt.IndexOf('\n');
                        if (nl >= 0 && (idx < 0 || nl < idx))
                        {
                            txt = txt.Substring(nl + 1);
                        }
                        else if (idx > 0)
                        {
                            txt = txt.Substring(idx + 1);
                        }
                        else
                        {
                            txt = "";
                        }
                        idx = txt.IndexOf(' ');
                        nl = txt.IndexOf('\n');
                        // A newline before the next space, or with no space left, ends the word
                        // there and is kept on it.
                        if (nl >= 0 && (idx < 0 || nl < idx))
                        {
                            addTxt = " " + txt.Substring(0, nl + 1);
                        }
                        else if (idx > 0)
                        {
                            addTxt = " " + txt.Substring(0, idx);
                        }
                        else
                        {
                            addTxt = " " + txt;
                        }
                        // A word ending in a newline closes the line; the newline is dropped so it
                        // is not measured or drawn.
                        if (label.EndsWith("\n"))
                        {
                            label = label.TrimEnd('\n');
                            break;
                        }
                    }

                    // Now, we have our label string. Get its location, and
                    // add it to the Array List.
                    Point p = GetLocation(g.MeasureString(label, _font));
                    // An empty line means the first word alone was too wide; nothing is added and
                    // the length check below handles it.
                    if (label.Length > 0)
                    {
                        labels.Add(label);
                        locPts.Add(new Point(p.X, r.Y));
                    }
                    txt = txt.Trim();

                    // This test is to test if the line if even able to be built.
                    if (lenTxt == txt.Length)
                    {
                        string addStr = "";
                        _addDots = false;
                        if (_showDots)
                        {
                            addStr = "...";
                        }
                        // If even the dots do not fit, this trims until txt is empty and Substring
                        // then throws, so the box must be wider than "...".
                        while (g.MeasureString(txt + addStr, _font).Width > r.Width)
                        {
                            txt = txt.Substring(0, txt.Length - 1);
                            _addDots = true;
                        }
                        if (_addDots)
                        {
                            txt += addStr;
                        }
                        p = GetLocation(g.MeasureString(txt, _font));
                        labels.Add(txt);
                        locPts.Add(new Point(p.X, r.Y));
                        break;
                    }
                }

                // Get the size and using the size and height get the size of the
                // label.
                SizeF sizeTemp2 = g.MeasureString(_text.Substring(0, 1), _font);
                // Line height is taken from the first character of the untrimmed text, so the text
                // must not be empty, which the check above ensures.
                sizeFont = (int)sizeTemp2.Height;

                // If the CALDAVIOBaseLabel has too many lines, and the alingment is 
                // center, make it top.
                Alignment setAlign = _alignment;
                if (labels.Count * sizeFont > r.Height)
                {
                    if (_alignment == Alignment.CenterLeft ||
                        _alignment == Alignment.BottomLeft)
                    {
                        _alignment = Alignment.TopLeft;
                    }
                    else if (_alignment == Alignment.CenterCenter ||
                        _alignment == Alignment.BottomCenter)
                    {
                        _alignment = Alignment.TopCenter;
                    }
                    else if (_alignment == Alignment.CenterRight ||
                        _alignment == Alignment.BottomRight)
                    {
                        _alignment = Alignment.TopRight;
                    }
                }

                // This section gets the Y location of the lines, as they are in 
                // the list, and set them up in their values.
                for (int i = 0; i < labels.Count; i++)
                {
                    Point p = (Point)locPts[i];
                    int yLoc = p.Y;
                    if (_alignment == Alignment.TopLeft ||
                        _alignment == Alignment.TopCenter ||
                         _alignment == Alignment.TopRight)
                    {
                        yLoc += sizeFont * i;
                    }
                    else if (_alignment == Alignment.CenterLeft ||
                        _alignment == Alignment.CenterCenter ||
                        _alignment == Alignment.CenterRight)
                    {
                        // Integer division centres the block, e.g. height 40, 3 lines of 13: 20 -
                        // 39/2 = 20 - 19 = 1 pixel down from r.Y.
                        yLoc += r.Height / 2 - (labels.Count * sizeFont) / 2;
                        yLoc += sizeFont * i;
                    }
                    else if (_alignment == Alignment.BottomLeft ||
                        _alignment == Alignment.BottomCenter ||
                         _alignment == Alignment.BottomRight)
                    {
                        yLoc = r.Bottom - (labels.Count * sizeFont);
                        yLoc += sizeFont * i;
                    }

                    // Now actually draw the text to the Graphics object.
                    string str = (string)labels[i];
                    string addStr = "";
                    if (_showDots)
                    {
                        addStr = "...";
                    }
                    // If the next line would pass the bottom and more lines remain, this line is
                    // the last drawn: it gets dots and the loop stops.
                    if (yLoc + (sizeFont * 2) > r.Bottom && i + 1 < labels.Count)
                    {
                        _addDots = true;
                        while (g.MeasureString(str + addStr, _font).Width > r.Width)
                        {
                            str = str.Substring(0, str.Length - 1);
                        }
                        if (_addDots)
                        {
                            str += addStr;
                        }
                        Point pt = (Point)locPts[i];
                        int xLoc = pt.X;
                        // The shortened line is moved left one pixel at a time until its right
                        // edge lies inside the box.
                        while (g.MeasureString(str, _font).Width + xLoc > r.Right)
                        {
                            xLoc--;
                        }
                        BaseGlobals.DrawString(g, str, _font, _color, xLoc, yLoc, useRefPt);
                        break;
                    }
                    else
                    {
                        // Display the text.
                        BaseGlobals.DrawString(g, str, _font, _color, ((Point)locPts[i]).X, yLoc, useRefPt);
                    }
                }
                _alignment = setAlign;
            }
            else
            {
                // There was not enough text to wrap.
                if (_rect.Width == 0)
                {
                    // No box width means the text is drawn from _location, with no shortening and
                    // no dots.
                    int x = _location.X;
                    int y = _location.Y;

                    // On the compact framework near-aligned text starts 3 pixels in, matching the
                    // inset GetLocation uses for wrapped lines.
                    if (!BaseGlobals.FullFramework &&
                        _strFormat.Alignment == StringAlignment.Near)
                    {
                        x += 3;
                    }

                    BaseGlobals.DrawString(g, _text, _font, _color,
                        x, 
                        y, _strFormat, useRefPt);
                }
                else
                {
                    if (!BaseGlobals.FullFramework &&
                        _strFormat.Alignment == StringAlignment.Near)
                    {
                        r.X += 3;
                        r.Width -= 3;
                    }
                     else if (!BaseGlobals.FullFramework &&
                        _strFormat.Alignment == StringAlignment.Center)
                    {
                        r.X += 1 ;
                        r.Width -= 1;
                    }
                    string txt = _text;
                    SizeF size2 = g.MeasureString(txt, _font);
                    if (size2.Width > r.Width)
                    {
                        _addDots = false;
                        string addStr = "";
                        if (_showDots)
                        {
                            addStr = "...";
                        }
                        // At least one character is always removed, as this is reached only when
                        // the text is too wide; dots that never fit would cut txt to empty and
                        // make Substring throw.
                        while (true)
                        {
                            txt = txt.Substring(0, txt.Length - 1);
                            _addDots = true;
                            SizeF sizeTemp = g.MeasureString(txt + addStr, _font);
                            if (sizeTemp.Width <= r.Width)
                            {
                                break;
                            }
                        }
                        if (_addDots)
                        {
                            txt += addStr;
                        }
                    }
                    BaseGlobals.DrawString(g, txt, _font, _color, r, _strFormat, useRefPt);
                }
            }
        }

        /// <summary>
        /// gets the location based on the SizeF passed in.
        /// </summary>
        /// <param name="size">The size passed in.</param>
        /// <returns>Returns the point of the lication.</returns>
        private Point GetLocation(SizeF size)
        {
            // The 4 extra pixels widen the area used for centre and right alignment; on the
            // compact framework 3 pixels come off each side, so the net width is _rect.Width - 2.
            Rectangle r = new Rectangle(_rect.Left, _rect.Top, _rect.Width + 4, _rect.Height);
            if (!BaseGlobals.FullFramework)
            {
                r = new Rectangle(r.Left + 3, r.Top, r.Width - 6, r.Height);
            }
            int x = r.X;
            int y = r.Y;
            if (_alignment == Alignment.TopLeft ||
                _alignment == Alignment.CenterLeft ||
                _alignment == Alignment.BottomLeft)
            {
                x = r.X;
            }
            else if (_alignment == Alignment.TopCenter ||
                _alignment == Alignment.CenterCenter ||
                _alignment == Alignment.BottomCenter)
            {
                int xCenter = r.X + r.Width / 2;
                // Adding 0.5 before the cast rounds to the nearest pixel, e.g. centre 50, text
                // width 21: 50 - 10.5 + 0.5 = 40.
                x = (int)(xCenter - (size.Width / 2f) + 0.5);
            }
            else if (_alignment == Alignment.TopRight ||
                _alignment == Alignment.CenterRight ||
                _alignment == Alignment.BottomRight)
            {
                x = r.Right - (int)(size.Width + 0.8);
            }

            if (_alignment == Alignment.TopLeft ||
                _alignment == Alignment.TopCenter ||
                _alignment == Alignment.TopRight)
            {
                y = r.Y;
            }
            else if (_alignment == Alignment.CenterLeft ||
                _alignment == Alignment.CenterCenter ||
                _alignment == Alignment.CenterRight)
            {
                // Vertical placement uses _rect, not the widened r; wrapped lines take only the X
                // from this point.
                y += (int)(_rect.Height / 2 - (size.Height / 2));
            }
            else if(_alignment == Alignment.BottomLeft ||
                _alignment == Alignment.BottomCenter ||
                _alignment == Alignment.BottomRight)
            {
                y = (int)(_rect.Bottom - size.Height + 0.5);
            }

            return new Point(x, y);
        }

        /// <summary>
        /// Set where the text label is showing for.
        /// </summary>
        public enum LabelFor
        {
            /// <summary>
            /// The text is off a general object.
            /// </summary>
            General,

            /// <summary>
            /// The text is for the CALDAVIOBaseTextBox object.
            /// </summary>
            TextBox,

            /// <summary>
            /// The text is for the increment/decrement box.
            /// </summary>
            IncDecBox,

            /// <summary>
            /// The text is for the CALDAVIOBaseComboBox object.
            /// </summary>
            ComboBox,

            combobox = ComboBox,
            TypeObject = ComboBox,
            textbox = TextBox,
            edit = TextBox,
            FieldZero = TextBox,
            Field1 = TextBox
        } ;

        /// <summary>
        /// The enums for the alignment options for the text.
        /// </summary>
        public enum Alignment
        {
            /// <summary> Top left alignment. </summary>
            TopLeft, 
            /// <summary> Top center alignment. </summary>
            TopCenter, 
            /// <summary> Top right alignment. </summary>
            TopRight, 
            /// <summary> Center left alignment. </summary>
            CenterLeft, 
            /// <summary> Center right alignment. </summary>
            CenterRight, 
            /// <summary> Center center alignment. </summary>
            CenterCenter, 
            /// <summary> Bottom left alignment. </summary>
            BottomLeft, 
            /// <summary> Bottom center alignment. </summary>
            BottomCenter, 
            /// <summary> Bottom right alignment. </summary>
            BottomRight,
            MiddleLeft = CenterLeft,
            MiddleCenter = CenterCenter,
            MiddleRight = CenterRight,
            Center = CenterCenter,
            Right = CenterRight
        };
    }
}
