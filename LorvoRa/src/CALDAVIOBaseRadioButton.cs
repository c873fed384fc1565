using System;
using System.Windows.Forms;
using System.Drawing;


namespace LorvoRa
{
    /// <summary>
    /// My instance of the radio button
    /// </summary>
    public class CALDAVIOBaseRadioButton : Control
    {

        /// <summary>
        /// This will set up the delegate for the event.
        /// </summary>
        /// <param name="e">The mouse event arguments.</param>
        /// <param name="uID">The unique id</param>
        public delegate void RadioButtonEvent(MouseEventArgs e, int uID);

        /// <summary>
        /// This will handle the mouse down event on the label.
        /// </summary>
        public event RadioButtonEvent LabelMouseDown;

        /// <summary>
        /// This will handle the mouse up event on the label.
        /// </summary>
        public event RadioButtonEvent LabelMouseUp;

        /// <summary>
        /// The event handler when radio is checked.
        /// </summary>
        public event RadioEventHandler CheckedChanged;

        /// <summary>
        /// This is a delegat for the event triggered when the Radio button is
        /// clickex, and the Radio button is checked.
        /// </summary>
        /// <param name="sender">The button that triggers it.</param>
        /// <param name="e">Unused EventArgs class</param>
        public delegate void RadioEventHandler(object sender, EventArgs e);

        // The bitmap to draw the control to.
        Bitmap _bitmap;

        // initial check setting.
        bool _checked = false;

        // The label for the button.
        CALDAVIOBaseLabel _label;

        /// <summary>
        /// This is my constructor that sets what I need.
        /// </summary>
        public CALDAVIOBaseRadioButton(int uID)
        {
            // Window colour is the default background, which is what OnPaint clears the bitmap to.
            BackColor = SystemColors.Window;
            ForeColor = SystemColors.ControlText;

            // Set the bitmap to some dimension that is working.
            _bitmap = new Bitmap(10, 10);

            // This is the event handler for when the radio button enabled changes.
            this.EnabledChanged += new EventHandler(this.CALDAVIOBaseRadioButtonEnabledChanged);

            // The label is drawn into the same back buffer as the circle and carries the id passed
            // with the mouse events.
            _label = new CALDAVIOBaseLabel();

            // Make the aligment so it works with the bitmap drawing of the radio button.
            _label.TextAlign = CALDAVIOBaseLabel.Alignment.TopLeft;

            _label.UID = uID;
        }


        /// <summary>
        /// The checked property of the CALDAVIOBaseRadioButton class.
        /// </summary>
        public bool Checked
        {
            get { return _checked; }
            set
            {
                // Check to make sure this is a change.
                if (_checked != value)
                {
                    _checked = value;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// This is the width property of the CALDAVIOBaseRadioButton class.
        /// </summary>
        public new int Width
        {
            get { return base.Width; }
            set
            {
                // make sure that the width is different, and change the bitmap if it is.
                if (_bitmap.Width != value)
                {
                    // Each resize replaces the bitmap without disposing the old one, and keeps the
                    // other dimension.
                    _bitmap = new Bitmap(value, _bitmap.Height);
                }
                base.Width = value;
            }
        }

        /// <summary>
        /// This is the height property of the CALDAVIOBaseRadioButton class.
        /// </summary>
        public new int Height
        {
            get { return base.Height; }
            set
            {
                // make sure that the height is different, and change the bitmap if it is.
                if (_bitmap.Height != value)
                {
                    _bitmap = new Bitmap(_bitmap.Width, value);
                }
                base.Height = value;
            }
        }

        /// <summary>
        /// This is the bounds property of the CALDAVIOBaseRadioButton class.
        /// </summary>
        public new Rectangle Bounds
        {
            get { return base.Bounds; }
            set
            {
                // Set the dimensions.
                Width = value.Width;
                Height = value.Height;
                base.Location = new Point(value.X, value.Y);
            }
        }

        /// <summary>
        /// The TextBounds property of the CALDAVIOBaseRadioButton class.
        /// </summary>
        public Rectangle TextBounds
        {
            set
            {
                // This is set up so that the text is next to the button.
                _label.TextRect = new Rectangle(13, 1, 
                    value.Width - 13, 
                    value.Height - 2);
                _label.XAdjust = value.X;
                _label.YAdjust = value.Y;
            }
        }

        /// <summary>
        /// The label in the control.
        /// </summary>
        public CALDAVIOBaseLabel Label
        {
            get { return _label; }
        }


        /// <summary>
        /// This event handler is called when the RadioButton is enabled or disabled.
        /// </summary>
        /// <param name="sender">Our instance of the RadioButton.</param>
        /// <param name="e">Unused EventAtgs object.</param>
        private void CALDAVIOBaseRadioButtonEnabledChanged(object sender, EventArgs e)
        {
            // Since everything is done in the painting, refresh the CALDAVIOBaseRadioButton.
            Refresh();
        }

        /// <summary>
        /// Overridded method that handles the mouse down event on the 
        /// RadioButton label.
        /// </summary>
        /// <param name="e">The MouseEvenArgs class.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (LabelMouseDown != null)
            {
                // raise the event and pass the arguments.
                LabelMouseDown(e, _label.UID);
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Overridded method that handles the mouse up event on the 
        /// RadioButton label.
        /// </summary>
        /// <param name="e">The MouseEvenArgs class.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (LabelMouseUp != null)
            {
                // raise the event passing in the arguments including UID.
                LabelMouseUp(e, _label.UID);
            }
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Override this so that when the RadioButton is clicked, it gets the focus
        /// and is checked.
        /// </summary>
        /// <param name="e">The EventAgrs class.</param>
        protected override void OnClick(EventArgs e)
        {
            // The check is set before the base raises Click, and CheckedChanged fires after, on
            // every click, even when the button was already checked.
            this.Focus();
            Checked = true;
            base.OnClick(e);
            if (CheckedChanged != null)
            {
                CheckedChanged(this, e);
            }
        }

        /// <summary>
        /// Override the OnPaintBackground so that nothing is painted here.
        /// </summary>
        /// <param name="e">The PaintEventArgs class.</param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// Droaw object to a bitmap, and then to the screen.
        /// </summary>
        /// <param name="e">The PaintEventArgs class. </param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Create the objects we are going to use.
            Graphics bitGr = Graphics.FromImage(_bitmap);
            // A second bitmap the same size holds the raised ring that is shifted and copied onto
            // the button on the full framework.
            Bitmap gBmp = new Bitmap(_bitmap.Width, _bitmap.Height);
            Graphics g = Graphics.FromImage(gBmp);
            
            // Colorss used.
            Color color1 = Color.White;
            Color color2 = SystemColors.ControlDarkDark;
            Color color3 = SystemColors.ControlDark;
            Color color4 = SystemColors.ControlLightLight;
            Color color5 = SystemColors.ControlText;
            Color color6 = SystemColors.Control;
            if (!Enabled)
            {
                color1 = SystemColors.Control;
                color5 = SystemColors.ControlDarkDark;
            }

            // Clear the bitmap.
            bitGr.Clear(BackColor);

            Pen penColor1 = new Pen(color1);
            Pen penColor2 = new Pen(color2);
            Pen penColor3 = new Pen(color3);
            Pen penColor4 = new Pen(color4);
            Pen penColor5 = new Pen(color5);
            Pen penColor6 = new Pen(color6);
            Brush brushColor1 = new SolidBrush(color1);
            Brush brushColor2 = new SolidBrush(color2);
            Brush brushColor3 = new SolidBrush(color3);
            Brush brushColor4 = new SolidBrush(color4);
            Brush brushColor5 = new SolidBrush(color5);
            Brush brushColor6 = new SolidBrush(color6);
            // All circle sizes go through MultiAdjust so they scale with the display; raw numbers
            // are in unzoomed pixels.
            int x = BaseGlobals.MultiAdjust(0, true, true);
            int y = BaseGlobals.MultiAdjust(1, true, true);
            int width = BaseGlobals.MultiAdjust(11, true, true);
            int height = BaseGlobals.MultiAdjust(11, true, true);

            if (!BaseGlobals.FullFramework)
            {
                // Draw object to the bitmap.
                bitGr.DrawEllipse(penColor2, new Rectangle(0, y, width, height));
                bitGr.FillEllipse(brushColor2, new Rectangle(0, y, width, height));
                bitGr.FillEllipse(brushColor1, new Rectangle(1, y + 1, width - 2, height - 2));
            }
            else
            {
                // Draw object to the bitmap.
                bitGr.DrawEllipse(penColor3, x, y, width, height);
                bitGr.FillEllipse(brushColor3, x, y, width, height);
                bitGr.DrawEllipse(penColor2, x + 1, y + 1, width - 2, height - 2);
                bitGr.FillEllipse(brushColor2, x + 1, y + 1, width - 2, height - 2);
                bitGr.DrawEllipse(penColor1, x + 2, y + 2, width - 4, height - 4);
                bitGr.FillEllipse(brushColor1, x + 2, y + 2, width - 4, height - 4);

                // This section is to make buttons display on Pocket PC's the same.
                // There was a problem with these RadioButtons being off from a bitmap.
                int i = 4;
                int i2 = 2;
                if (BaseGlobals.ZoomFactor == 1f)
                {
                    i = 4;
                    i2 = 3;
                }
                // leaves out the adjust testing for the multiadjust due to
                // it changing the RadioButtons.
                i = BaseGlobals.MultiAdjust(i, true, true);
                i2 = BaseGlobals.MultiAdjust(i2, true, true);
                // Draw to the graphics object.
                g.DrawEllipse(penColor4, x - i, y - i2, width, height);
                g.FillEllipse(brushColor4, x - i, y - i2, width, height);
                g.DrawEllipse(penColor6, x + 1 - i, y + 1 - i2, width - 2, height - 2);
                g.FillEllipse(brushColor6, x + 1 - i, y + 1 - i2, width - 2, height - 2);
                g.DrawEllipse(penColor1, x + 2 - i, y + 2 - i2, width - 4, height - 4);
                g.FillEllipse(brushColor1, x + 2 - i, y + 2 - i2, width - 4, height - 4);
                
                // Dispose of the graphics object.
                g.Dispose();
                // Draw the image to the bitmap.
                bitGr.DrawImage(gBmp, i, i2);
                if (BaseGlobals.ZoomFactor == 1f)
                {
                    // Fixed pixel touch-ups for zoom 1 only; they are not scaled like the rest of
                    // the circle.
                    bitGr.DrawLine(penColor3, 9, 2, 10, 3);
                    bitGr.DrawLine(penColor2, 8, 3, 9, 4);
                    bitGr.DrawLine(penColor2, 3, 10, 4, 11);
                    bitGr.DrawLine(penColor4, 4, 12, 3, 11);
                }
            }

            // Test to see if the RadioButton is checked.
            if (Checked)
            {
                x = BaseGlobals.MultiAdjust(4, true, true);
                y = BaseGlobals.MultiAdjust(5, true, true);
                width = BaseGlobals.MultiAdjust(3, true, true);
                height = BaseGlobals.MultiAdjust(3, true, true);
                // Draw the new circle in the middle of the RadioButton circle when 
                // checked.
                bitGr.DrawEllipse(penColor5, x, y, width, height);
                bitGr.FillEllipse(brushColor5, x, y, width, height);
            }

            // Draw the RadioButton label.
            _label.Text = Text;
            _label.TextColor = ForeColor;
            _label.TextFont = Font;
            _label.OnDraw(bitGr, false);


            // Then draw the bitmap. It has to do it this way so that it does
            // not have the flash.
            e.Graphics.DrawImage(_bitmap, 
                e.ClipRectangle.X, e.ClipRectangle.Y,
                e.ClipRectangle, GraphicsUnit.Pixel);
            
            // Dispose of the bitmapped graphics object.
            bitGr.Dispose();
            gBmp.Dispose();
        }
    }
}
