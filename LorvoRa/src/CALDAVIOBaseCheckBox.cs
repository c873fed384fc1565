/*
 * A check box control that paints itself off screen. Each paint clears a bitmap, draws the box,
 * draws a check shape when Checked, draws the text through an owned CALDAVIOBaseLabel, and then
 * copies the invalidated area to the screen. A click focuses the control, toggles Checked and
 * raises CheckStateChanged. Mouse down and mouse up raise LabelMouseDown and LabelMouseUp with the
 * UID given to the constructor. Width, Height and Bounds are hidden so that the backing bitmap
 * follows the control's size, and TextBounds places the label text to the right of the box.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace LorvoRa
{
	public class CALDAVIOBaseCheckBox : System.Windows.Forms.Control
	{
		#region Member Variables
		// bitmap is drawn to instead of screen (to avoid flickering/blinking when partially drawing)
		private System.Drawing.Bitmap _bitmap;
		/// <summary>
		/// Changed only through Checked, which repaints. OnPaint reads it to draw the check shape,
		/// and CheckState reads it too.
		/// </summary>
		private bool _checked;
		private CALDAVIOBaseLabel _label;//this really isn't used much anymore, other than to store user ids for label click events
		#endregion

		/// <summary>
		/// CheckStateChanged is raised only from OnClick, after the toggle.
		/// </summary>
		public delegate void CheckBoxEvent(object sender, EventArgs e);
		public event CheckBoxEvent CheckStateChanged;
		/// <summary>
		/// Label events carry the label's UID in place of a sender.
		/// </summary>
		public delegate void CheckBoxLabelEvent(MouseEventArgs e, int uID);
		public event CheckBoxLabelEvent LabelMouseDown;
		public event CheckBoxLabelEvent LabelMouseUp;

		#region Public Properties
		/// <summary>
		/// Setting the same value does nothing. A change repaints at once but does not raise
		/// CheckStateChanged; only a click raises that event.
		/// </summary>
		public bool Checked
		{
			get
			{
				return _checked;
			}
			set
			{
				if (_checked != value)
				{
					_checked = value;
					Refresh();
				}
			}
		}
		/// <summary>
		/// Read-only and limited to two states: Indeterminate is never returned.
		/// </summary>
		public System.Windows.Forms.CheckState CheckState
		{
			get
			{
				if (_checked)
					return System.Windows.Forms.CheckState.Checked;
				return System.Windows.Forms.CheckState.Unchecked;
			}
		}
		/// <summary>
		/// This hides Control.Width rather than overriding it, so the bitmap is resized only when
		/// the width is set through a reference typed as this class. A new, blank bitmap is made
		/// only when the width actually differs.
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
					_bitmap = new Bitmap(value, _bitmap.Height);
				base.Width = value;
			}
		}
		/// <summary>
		/// Same rule as Width: a new bitmap is made only when the height changes, and only through
		/// this class's property.
		/// </summary>
		public new int Height
		{
			get
			{
				return base.Height;
			}
			set
			{
				if (_bitmap.Height != value)
					_bitmap = new Bitmap(_bitmap.Width, value);
				base.Height = value;
			}
		}
		/// <summary>
		/// Goes through this class's Width and Height setters so the bitmap follows a Bounds
		/// assignment, then moves the control.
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
				this.Location = new System.Drawing.Point(value.X, value.Y);
			}
		}
		public CALDAVIOBaseLabel Label
		{
			get
			{
				return _label;
			}
		}
		/// <summary>
		/// Write-only. The text rectangle always starts 16 pixels in, past the box, and is 16
		/// pixels narrower than the value given. For example, a 100 by 20 value gives a text rect
		/// at (16, 0) of 84 by 20, while the value's X and Y go to the label's adjustments.
		/// </summary>
		public Rectangle TextBounds
		{
			set
			{
				_label.TextRect = new Rectangle(16, 0, value.Width-16, value.Height);
				_label.XAdjust = value.X;
				_label.YAdjust = value.Y;
			}
		}
		/// <summary>
		/// The text lives on the label rather than on the base Control, so it appears only through
		/// the label drawing in OnPaint.
		/// </summary>
		public override string Text
		{
			get
			{
				return _label.Text;
			}
			set
			{
				_label.Text = value;
			}
		}
		#endregion

		#region Constructor
		/// <summary>
		/// The bitmap starts at 13 by 13, so text past the box is cut off until Width or Height is
		/// set through this class. uID becomes the label's UID, which the label mouse events
		/// report.
		/// </summary>
		public CALDAVIOBaseCheckBox(int uID)
		{
			BackColor = System.Drawing.SystemColors.Window;
			ForeColor = System.Drawing.SystemColors.ControlText;
			_bitmap = new Bitmap(13, 13);
			_label = new CALDAVIOBaseLabel();
			_label.UID = uID;
		}
		#endregion

		/// <summary>
		/// Raised before base handling, so LabelMouseDown handlers run ahead of the standard
		/// MouseDown event.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (LabelMouseDown != null)
				LabelMouseDown(e, _label.UID);
			base.OnMouseDown (e);
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (LabelMouseUp != null)
				LabelMouseUp(e, _label.UID);
			base.OnMouseUp (e);
		}
		/// <summary>
		/// Toggles before raising CheckStateChanged, so handlers read the new state. The Checked
		/// setter triggers the repaint.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			Focus();
			Checked = !Checked;
			if (CheckStateChanged != null)
				CheckStateChanged(this, e);
			base.OnClick (e);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			//leave this here, it kills the flickering
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			// All drawing goes to the bitmap through this Graphics, which is disposed after the
			// final copy to the screen.
			Graphics mainGraphics = System.Drawing.Graphics.FromImage(_bitmap); //mainGraphics is now tied to the bitmap

			// The box fill colour: white while enabled and the control colour when disabled.
			Color BoxFill = Color.White;
			Color DarkGray = SystemColors.ControlDarkDark;
			Color Gray = SystemColors.ControlDark;
			Color LightGray = SystemColors.ControlLight;
			Color White = SystemColors.ControlLightLight;
			Color BlackText = SystemColors.ControlText;
			Color WhiteText = SystemColors.Control;


			// When the control is disabled, the box fill switches to the system control colour.
			if (!Enabled)
			{
				BoxFill = SystemColors.Control;
				BlackText = SystemColors.ControlDarkDark;
			}


			mainGraphics.Clear(this.BackColor); // everything else is drawn on top of this
		
			Pen pen1 = new Pen(BoxFill);
			Pen pen2 = new Pen(DarkGray);
			Pen pen3 = new Pen(Gray);
			Pen pen4 = new Pen(LightGray);
			Pen pen5 = new Pen(White);
			Pen pen6 = new Pen(BlackText);
			Pen pen7 = new Pen(WhiteText);

			Brush brush1 = new SolidBrush(BoxFill);
			Brush brush2 = new SolidBrush(DarkGray);
			Brush brush3 = new SolidBrush(Gray);
			Brush brush4 = new SolidBrush(LightGray);
			Brush brush5 = new SolidBrush(BlackText);
			Brush brush6 = new SolidBrush(WhiteText);

			// Box corners come from BaseGlobals.MultiAdjust applied to 0 and 12. DrawRectangle and
			// FillRectangle take a width and height, so the max values are passed as sizes
			// measured from the min corner.
			int bitmap_Xmin = BaseGlobals.MultiAdjust(0, true, true);
			int bitmap_Ymin = BaseGlobals.MultiAdjust(0, true, true);
			int bitmap_Xmax = BaseGlobals.MultiAdjust(12, true, true);
			int bitmap_Ymax = BaseGlobals.MultiAdjust(12, true, true);

			// With BaseGlobals.FullFramework, the box gets a fill, a grey outline with a darker
			// outline one pixel inside it, then lighter lines over the right and bottom edges.
			// Otherwise it gets a fill and a single dark outline.
			if (BaseGlobals.FullFramework)
			{
				mainGraphics.FillRectangle(brush1, bitmap_Xmin,bitmap_Ymin,bitmap_Xmax,bitmap_Ymax);
				mainGraphics.DrawRectangle(pen3, bitmap_Xmin,bitmap_Ymin,bitmap_Xmax,bitmap_Ymax);
				mainGraphics.DrawRectangle(pen2, bitmap_Xmin+1,bitmap_Ymin+1,bitmap_Xmax-1,bitmap_Ymax-1);

				// invert borders
				mainGraphics.DrawLine(pen4, bitmap_Xmax-1, bitmap_Ymin+1, bitmap_Xmax-1, bitmap_Ymax-1);
				mainGraphics.DrawLine(pen4, bitmap_Xmin+1, bitmap_Ymax-1, bitmap_Xmax-1, bitmap_Ymax-1);
				mainGraphics.DrawLine(pen5, bitmap_Xmax, bitmap_Ymin, bitmap_Xmax, bitmap_Ymax);
				mainGraphics.DrawLine(pen5, bitmap_Xmin, bitmap_Ymax, bitmap_Xmax, bitmap_Ymax);
			}
			else
			{
				mainGraphics.FillRectangle(brush1, bitmap_Xmin,bitmap_Ymin,bitmap_Xmax,bitmap_Ymax);
				mainGraphics.DrawRectangle(pen2, new Rectangle(bitmap_Xmin,bitmap_Ymin,bitmap_Xmax,bitmap_Ymax));
			}

			// The check shape is a fixed six-point polygon in coordinates that don't pass through
			// MultiAdjust. It is black when enabled and ControlDark grey when disabled.
			if (Checked)
			{
				Polygon p = new Polygon(new FPoint[] {new FPoint(3,4), 
															new FPoint(3,7), 
															new FPoint(5,10), 
															new FPoint(10,5), 
															new FPoint(10,2), 
															new FPoint(5,7)});
				Color c = System.Drawing.Color.Black;
				if(!Enabled) 
					c = Gray;
				BaseGlobals.FillPolygon(mainGraphics, c, p.FPoints, false); // X check mark
			}

			// Font, colour and alignment are copied to the label on every paint, so changes to
			// Font or ForeColor show on the next repaint. The label draws into the same bitmap, on
			// top of the box.
			_label.TextFont = Font;
			_label.TextColor = ForeColor;
			_label.TextAlign = CALDAVIOBaseLabel.Alignment.BottomLeft;
			_label.OnDraw(mainGraphics, false);

			// Copies only the clip rectangle of the bitmap to the same position on screen, so a
			// partial invalidation redraws just that part.
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, System.Drawing.GraphicsUnit.Pixel);
			mainGraphics.Dispose();
		}

	}
}
