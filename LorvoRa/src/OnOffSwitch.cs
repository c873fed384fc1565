/*
 * Draws a two-state switch control, flips its state on every mouse press, and reports the change
 * and the label mouse events to subscribers. All painting goes through an off-screen bitmap:
 * OnPaint draws the knob as hard-coded pixel strokes plus a caption into _bitmap, then copies the
 * invalidated part to the screen. The _switchedOn field is shared by the SwitchState property, the
 * mouse-down handler and OnPaint, and every path that changes it calls Refresh so the picture
 * follows the state. The caption is drawn nine times, as eight black copies around one white copy,
 * which gives the white text a dark outline.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
namespace LorvoRa
{
	/// <summary>
	/// Contains functionality for two-state switches
	/// </summary>
	public class OnOffSwitch : Control
	{

		/// <summary>
		/// Delegate for SwitchedOn and SwitchedOff events
		/// </summary>
		public delegate void SwitchEvent();

		/// <summary>
		/// Delegate for events with an extra parameter
		/// </summary>
		/// <param name="e">MouseEventArgs</param>
		/// <param name="uID">Int representation of label name associated with switch.</param>
		public delegate void SwitchLabelEvent(MouseEventArgs e, int uID);

		/// <summary>
		/// Switch has been switched on
		/// </summary>
		public event SwitchEvent SwitchedOn;

		/// <summary>
		/// Switch has been switched off
		/// </summary>
		public event SwitchEvent SwitchedOff;

		/// <summary>
		/// Label mouse down.
		/// </summary>
		public event SwitchLabelEvent LabelMouseDown;

		/// <summary>
		/// Label mouse up.
		/// </summary>
		public event SwitchLabelEvent LabelMouseUp;

		/// <summary>
		/// A value indicating whether this widget is switched on
		/// </summary>
		private bool _switchedOn;

		/// <summary>
		/// The bitmap used to paint the widget
		/// </summary>
		private Bitmap _bitmap;

		/// <summary>
		/// The eight outline labels sit one pixel from the white label's origin (17,4), one in each
		/// direction: (18,5), (16,3), (18,3), (16,5), (18,4), (17,5), (17,3) and (16,4). Because
		/// they are drawn in black before the white label, they frame its text with a one-pixel
		/// border.
		/// </summary>
		private CALDAVIOBaseLabel _textLbl1;
		private CALDAVIOBaseLabel _textLbl2;
		private CALDAVIOBaseLabel _textLbl3;
		private CALDAVIOBaseLabel _textLbl4;
		private CALDAVIOBaseLabel _textLbl5;
		private CALDAVIOBaseLabel _textLbl6;
		private CALDAVIOBaseLabel _textLbl7;
		private CALDAVIOBaseLabel _textLbl8;
		/// <summary>
		/// Only this label carries the switch's UID. It is the one exposed through the Label
		/// property, the one TextBounds repositions, and the source of the ID passed to
		/// LabelMouseDown and LabelMouseUp.
		/// </summary>
		private CALDAVIOBaseLabel _textLblWhite;
		
		/// <summary>
		/// The uID is stored on the white label only and is handed back unchanged in both label
		/// mouse events. All nine labels share a single Font instance.
		/// </summary>
		public OnOffSwitch(int uID)
		{
			// Set default values
			_switchedOn = false;
			Visible = true;
			// The control size and the back-buffer bitmap are built from the same MultiAdjust
			// arguments. OnPaint copies the clip rectangle out of the bitmap at the same
			// coordinates, so the buffer has to cover the control's area.
			Size = new System.Drawing.Size(
                BaseGlobals.MultiAdjust(46, true, true),
                BaseGlobals.MultiAdjust(19, true, true));

			// Create bitmap at default size, standard format
			_bitmap = new Bitmap(
				BaseGlobals.MultiAdjust(46, true, true),
                BaseGlobals.MultiAdjust(19, true, true));

			// Add event handlers
			MouseDown += new System.Windows.Forms.MouseEventHandler(SwitchMouseDown);
			// Create labels
			Font font = new Font("Tahoma", 8, System.Drawing.FontStyle.Bold);
            // The label rectangles use raw pixel values, not values passed through MultiAdjust,
            // matching the unadjusted coordinates OnPaint uses for the knob strokes. The width of
            // 28 is replaced later if TextBounds is assigned.
            _textLbl1 = new CALDAVIOBaseLabel(new System.Drawing.Rectangle(18, 5, 28, 13), false);
			_textLbl1.TextFont = font;
			_textLbl1.TextColor = Color.Black;
			_textLbl2 = new CALDAVIOBaseLabel(new System.Drawing.Rectangle(16, 3, 28, 13), false);
			_textLbl2.TextFont = font;
			_textLbl2.TextColor = Color.Black;
			_textLbl3 = new CALDAVIOBaseLabel(new System.Drawing.Rectangle(18, 3, 28, 13), false);
			_textLbl3.TextFont = font;
			_textLbl3.TextColor = Color.Black;
			_textLbl4 = new CALDAVIOBaseLabel(new System.Drawing.Rectangle(16, 5, 28, 13), false);
			_textLbl4.TextFont = font;
			_textLbl4.TextColor = Color.Black;
			_textLbl5 = new CALDAVIOBaseLabel(new System.Drawing.Rectangle(18, 4, 28, 13), false);
			_textLbl5.TextFont = font;
			_textLbl5.TextColor = Color.Black;
			_textLbl6 = new CALDAVIOBaseLabel(new System.Drawing.Rectangle(17, 5, 28, 13), false);
			_textLbl6.TextFont = font;
			_textLbl6.TextColor = Color.Black;
			_textLbl7 = new CALDAVIOBaseLabel(new System.Drawing.Rectangle(17, 3, 28, 13), false);
			_textLbl7.TextFont = font;
			_textLbl7.TextColor = Color.Black;
			_textLbl8 = new CALDAVIOBaseLabel(new System.Drawing.Rectangle(16, 4, 28, 13), false);
			_textLbl8.TextFont = font;
			_textLbl8.TextColor = Color.Black;
			_textLblWhite = new CALDAVIOBaseLabel(new System.Drawing.Rectangle(17, 4, 28, 13), false);
			_textLblWhite.TextFont = font;
			_textLblWhite.TextColor = Color.White;
			// Giving the UID to the white label alone is enough, since both event-raising methods
			// read _textLblWhite.UID.
			_textLblWhite.UID = uID;
			}

		/// <summary>
		/// Gets a value indicating whether the widget is switched on / off
		/// </summary>
		public bool SwitchState
		{
			// Reads the cached field directly. It reflects both programmatic changes and toggles
			// made by mouse presses.
			get { return _switchedOn; }
			// Assigning the current value returns early, so no repaint happens. A real change
			// updates the field and calls Refresh. It never raises SwitchedOn or SwitchedOff: only
			// a mouse press does that, so code that sets the state itself must react on its own.
			set {
				if (value == _switchedOn) {
					return;
				}
				// Set new switch value.
				if (value == true) {
					_switchedOn = true;
				} else {
					_switchedOn = false;
				}
				Refresh();
			}
		}

		/// <summary>
		/// Gets the bounds of the switch
		/// </summary>
		new public Rectangle Bounds
		{
			// This property hides Control.Bounds with new, so it only runs when called through an
			// OnOffSwitch reference. Setting Size, or setting Bounds through a Control-typed
			// reference, keeps the existing bitmap.
			get { return base.Bounds; }
			// Only this setter reallocates the back buffer to the new width and height, keeping
			// the bitmap the same size as the control area that OnPaint copies from.
			set
			{
				base.Bounds = value;
				// Adjust size
				base.Size = new Size(value.Width, value.Height);
				// Re-initialize bitmap memory
				_bitmap = new Bitmap(value.Width, value.Height);
			}
		}

		/// <summary>
		/// Get white label.
		/// </summary>
		public CALDAVIOBaseLabel Label { get { return _textLblWhite; } }

		/// <summary>
		/// Sets the bounds of the text label, relative to the switch
		/// </summary>
		public Rectangle TextBounds
		{
			// This property is write-only. The caption area starts 17 pixels in from the left
			// edge, so 17 is taken off the given width. For example, a value of Width 60 and
			// Height 20 gives the white label a rectangle of (17,4,43,16), and each outline label
			// a width of 43.
			set
			{
				// A value.Width below 17 produces a negative width here, and that value goes to
				// every label.
				int width = value.Width - 17;
                // Only the white label gets a new rectangle and the X and Y adjustments. The eight
                // outline labels keep the positions, heights and adjust values set in the
                // constructor, and only their widths change.
                _textLblWhite.TextRect = new System.Drawing.Rectangle(17,4, value.Width-17, value.Height-4);	// Create relative bounds based on width/height
				_textLblWhite.XAdjust = value.X;
				_textLblWhite.YAdjust = value.Y;
				_textLbl1.Width = width;
				_textLbl2.Width = width;
				_textLbl3.Width = width;
				_textLbl4.Width = width;
				_textLbl5.Width = width;
				_textLbl6.Width = width;
				_textLbl7.Width = width;
				_textLbl8.Width = width;
			}
		}

		/// <summary>
		/// Handle paint event
		/// </summary>
		/// <param name="e">PaintEventArgs containing information about the paint event</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Get graphics surface of the bitmap
			Graphics graphics = Graphics.FromImage(_bitmap);
			// Wraps the bitmap's Graphics in new paint args, so OnPaintBackground draws into the
			// buffer and not onto the screen. The original clip rectangle is reused.
			PaintEventArgs bitmapEvent = new PaintEventArgs(graphics, e.ClipRectangle);

			// Clear the surface
			graphics.Clear(this.BackColor);
			// Paint the background
			base.OnPaintBackground(bitmapEvent);

			// Define colors.
			Color _outlineCol = Color.Black;
			// The fixed colour order of every stroke below is outline, then gray, then light gray,
			// then contour. Only the outline and contour colours depend on Enabled. The gray and
			// light-gray fills are the same in both states.
			Color _whiteContour = Color.White;
			if (Enabled == false) {
				// A disabled switch swaps black and white for the two SSMColors grays, which dims
				// the outline and highlight while keeping the shape.
				_outlineCol = SSMColors._Obdelin80Gray;
				_whiteContour = SSMColors._Obdelin20Gray;
			}
			// The on image stays within columns 1 to 15 and rows 1 to 16. Each DrawLine paints one
			// short horizontal or vertical run, and later strokes overwrite earlier ones. The
			// solid outline silhouette therefore comes first and the shading is laid over it.
			if (_switchedOn == true) {
				// Draw left stud.
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(1, 3), new FPoint(1, 5)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(2, 2), new FPoint(2, 6)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(3, 1), new FPoint(3, 7)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(3, 9), new FPoint(3, 12)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(4, 1), new FPoint(4, 14)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(5, 1), new FPoint(5, 15)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(6, 2), new FPoint(6, 15)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(7, 3), new FPoint(7, 16)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(8, 4), new FPoint(8, 16)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(9, 4), new FPoint(9, 16)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(10, 4), new FPoint(10, 16)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(11, 4), new FPoint(11, 16)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(12, 4), new FPoint(12, 16)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(13, 5), new FPoint(13, 15)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(14, 6), new FPoint(14, 14)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(15, 7), new FPoint(15, 13)), true, true, false);
				
				// Draw gray inner parts.
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(5, 10), new FPoint(5, 11)), true, true, false);			
				// The gray runs mark the shaded side of the knob. They are painted inside the
				// outline silhouette drawn just above, so they have to come after it.
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(4, 12), new FPoint(6, 12)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(6, 13), new FPoint(7, 13)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(8, 14), new FPoint(13, 14)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(7, 15), new FPoint(12, 15)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(11, 13), new FPoint(14, 13)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(12, 12), new FPoint(14, 12)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(11, 7), new FPoint(14, 7)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(12, 5), new FPoint(12, 8)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(10, 6), new FPoint(12, 6)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(10, 8), new FPoint(10, 11)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(10, 10), new FPoint(11, 10)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(9, 7), new FPoint(9, 11)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(8, 6), new FPoint(8, 11)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(7, 4), new FPoint(7, 10)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(6, 8), new FPoint(6, 9)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(5, 7), new FPoint(5, 8)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(4, 5), new FPoint(4, 7)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(3, 2), new FPoint(3, 6)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(2, 3), new FPoint(2, 5)), true, true, false);			
				
				// Draw light gray inner parts.
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(11, 5), new FPoint(11, 6)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(13, 6), new FPoint(13, 7)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(12, 7), new FPoint(13, 7)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(13, 11), new FPoint(14, 11)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(12, 13), new FPoint(12, 14)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(11, 14), new FPoint(12, 14)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(8, 15), new FPoint(10, 15)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(6, 14), new FPoint(7, 14)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(5, 12), new FPoint(5, 13)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(4, 9), new FPoint(4, 11)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(4, 2), new FPoint(4, 4)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(5, 2), new FPoint(5, 6)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(6, 3), new FPoint(6, 7)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(7, 5), new FPoint(7, 9)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(8, 7), new FPoint(8, 10)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(9, 8), new FPoint(9, 11)), true, true, false);			
				
				// Draw white outline inner parts.
				BaseGlobals.DrawLine(graphics, _whiteContour, new Line(new FPoint(5, 3), new FPoint(5, 5)), true, true, false);			
				BaseGlobals.DrawLine(graphics, _whiteContour, new Line(new FPoint(6, 4), new FPoint(6, 6)), true, true, false);			
				BaseGlobals.DrawLine(graphics, _whiteContour, new Line(new FPoint(7, 6), new FPoint(7, 7)), true, true, false);			
				BaseGlobals.DrawLine(graphics, _whiteContour, new Line(new FPoint(8, 8), new FPoint(8, 9)), true, true, false);			
				// The next light-gray strokes deliberately repaint pixels already set here. For
				// example, this run sets (8,9) to the contour colour, and the stroke two lines
				// below turns (8,9) light gray again. Likewise (13,8) from the run above is
				// repainted by the column-13 stroke.
				BaseGlobals.DrawLine(graphics, _whiteContour, new Line(new FPoint(8, 9), new FPoint(9, 9)), true, true, false);			
				BaseGlobals.DrawLine(graphics, _whiteContour, new Line(new FPoint(9, 5), new FPoint(10, 5)), true, true, false);			
				BaseGlobals.DrawLine(graphics, _whiteContour, new Line(new FPoint(11, 6), new FPoint(12, 6)), true, true, false);			
				BaseGlobals.DrawLine(graphics, _whiteContour, new Line(new FPoint(13, 7), new FPoint(13, 8)), true, true, false);			
				BaseGlobals.DrawLine(graphics, _whiteContour, new Line(new FPoint(14, 8), new FPoint(14, 10)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(8, 9), new FPoint(8, 10)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(13, 8), new FPoint(13, 13)), true, true, false);

				// Write "on"
				_textLbl1.Text = _textLbl2.Text = _textLbl3.Text = _textLbl4.Text = _textLbl5.Text = _textLbl6.Text = _textLbl7.Text = _textLbl8.Text = _textLblWhite.Text = Language.BaseStrings.STR("On");
				// Draw order matters: the eight outline copies go first and the white label last,
				// so the white text ends up on top of its dark border.
				_textLbl1.OnDraw(graphics, false);
				_textLbl2.OnDraw(graphics, false);
				_textLbl3.OnDraw(graphics, false);
				_textLbl4.OnDraw(graphics, false);
				_textLbl5.OnDraw(graphics, false);
				_textLbl6.OnDraw(graphics, false);
				_textLbl7.OnDraw(graphics, false);
				_textLbl8.OnDraw(graphics, false);
				_textLblWhite.OnDraw(graphics, false);				

			}
			else {
				// Draw left stud.
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(0, 14), new FPoint(0, 16)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(1, 13), new FPoint(1, 17)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(2, 12), new FPoint(2, 18)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(3, 8), new FPoint(3, 18)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(4, 6), new FPoint(4, 18)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(5, 5), new FPoint(5, 17)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(6, 4), new FPoint(6, 16)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(7, 4), new FPoint(7, 16)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(8, 4), new FPoint(8, 16)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(9, 4), new FPoint(9, 16)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(10, 4), new FPoint(10, 16)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(11, 4), new FPoint(11, 16)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(12, 4), new FPoint(12, 16)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(13, 5), new FPoint(13, 15)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(14, 6), new FPoint(14, 14)), true, true, false);
				BaseGlobals.DrawLine(graphics, _outlineCol, new Line(new FPoint(15, 7), new FPoint(15, 13)), true, true, false);
				
				// Draw gray inner parts.
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(6, 5), new FPoint(12, 5)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(5, 6), new FPoint(10, 6)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(5, 7), new FPoint(7, 7)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(11, 7), new FPoint(14, 7)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(4, 8), new FPoint(6, 8)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(4, 10), new FPoint(5, 10)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(12, 8), new FPoint(14, 8)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(9, 11), new FPoint(10, 11)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(3, 12), new FPoint(9, 12)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(12, 12), new FPoint(14, 12)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(11, 13), new FPoint(14, 13)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(7, 13), new FPoint(8, 13)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(6, 14), new FPoint(7, 14)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(9, 14), new FPoint(13, 14)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(11, 15), new FPoint(12, 15)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(4, 15), new FPoint(6, 15)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(1, 16), new FPoint(5, 16)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.Gray, new Line(new FPoint(2, 17), new FPoint(4, 17)), true, true, false);			
				
				// Draw light gray inner parts.
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(7, 5), new FPoint(11, 5)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(6, 6), new FPoint(7, 6)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(11, 6), new FPoint(13, 6)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(5, 7), new FPoint(6, 7)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(5, 7), new FPoint(5, 9)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(4, 9), new FPoint(4, 10)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(12, 6), new FPoint(12, 7)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(13, 11), new FPoint(14, 11)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(12, 13), new FPoint(12, 14)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(11, 14), new FPoint(12, 14)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(8, 15), new FPoint(10, 15)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(7, 10), new FPoint(10, 10)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(5, 11), new FPoint(9, 11)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(4, 12), new FPoint(8, 12)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(2, 13), new FPoint(6, 13)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(1, 14), new FPoint(5, 14)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(1, 15), new FPoint(3, 15)), true, true, false);			
				
				// Draw white outline inner parts.
				BaseGlobals.DrawLine(graphics, _whiteContour, new Line(new FPoint(8, 5), new FPoint(10, 5)), true, true, false);			
				BaseGlobals.DrawLine(graphics, _whiteContour, new Line(new FPoint(14, 8), new FPoint(14, 10)), true, true, false);			
				BaseGlobals.DrawLine(graphics, _whiteContour, new Line(new FPoint(2, 14), new FPoint(4, 14)), true, true, false);			
				BaseGlobals.DrawLine(graphics, _whiteContour, new Line(new FPoint(3, 13), new FPoint(5, 13)), true, true, false);			
				BaseGlobals.DrawLine(graphics, _whiteContour, new Line(new FPoint(5, 12), new FPoint(6, 12)), true, true, false);			
				BaseGlobals.DrawLine(graphics, _whiteContour, new Line(new FPoint(6, 11), new FPoint(7, 11)), true, true, false);			
				BaseGlobals.DrawLine(graphics, _whiteContour, new Line(new FPoint(9, 9), new FPoint(9, 10)), true, true, false);			
				// The light-gray stroke three lines below repaints (9,10), which this run set to
				// the contour colour. In the same way, its last two strokes repaint (13,8) and
				// (11,6), which were set by the contour runs just before.
				BaseGlobals.DrawLine(graphics, _whiteContour, new Line(new FPoint(8, 10), new FPoint(9, 10)), true, true, false);			
				BaseGlobals.DrawLine(graphics, _whiteContour, new Line(new FPoint(13, 7), new FPoint(13, 8)), true, true, false);			
				BaseGlobals.DrawLine(graphics, _whiteContour, new Line(new FPoint(11, 6), new FPoint(12, 6)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(9, 10), new FPoint(10, 10)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(13, 8), new FPoint(13, 13)), true, true, false);			
				BaseGlobals.DrawLine(graphics, Color.LightGray, new Line(new FPoint(11, 5), new FPoint(11, 6)), true, true, false);			

				// Write "off"
				_textLbl1.Text = _textLbl2.Text = _textLbl3.Text = _textLbl4.Text = _textLbl5.Text = _textLbl6.Text = _textLbl7.Text = _textLbl8.Text = _textLblWhite.Text = Language.BaseStrings.STR("Off");
				// The colours chosen here stay on the labels after this paint. A later paint in
				// the on state uses them too, because that branch does not set TextColor.
				if (Enabled == false) {
					_textLbl1.TextColor = _textLbl2.TextColor = _textLbl3.TextColor = _textLbl4.TextColor = _textLbl5.TextColor = _textLbl6.TextColor = _textLbl7.TextColor = _textLbl8.TextColor = SSMColors._Obdelin80Gray;
					_textLblWhite.TextColor = SSMColors._Obdelin20Gray;
				}
				else {
					_textLbl1.TextColor = _textLbl2.TextColor = _textLbl3.TextColor = _textLbl4.TextColor = _textLbl5.TextColor = _textLbl6.TextColor = _textLbl7.TextColor = _textLbl8.TextColor = Color.Black;
					_textLblWhite.TextColor = Color.White;
				}
				// Same drawing order as the on branch: the eight black or dark-gray copies first,
				// then the white or light label on top.
				_textLbl1.OnDraw(graphics, false);
				_textLbl2.OnDraw(graphics, false);
				_textLbl3.OnDraw(graphics, false);
				_textLbl4.OnDraw(graphics, false);
				_textLbl5.OnDraw(graphics, false);
				_textLbl6.OnDraw(graphics, false);
				_textLbl7.OnDraw(graphics, false);
				_textLbl8.OnDraw(graphics, false);
				_textLblWhite.OnDraw(graphics, false);
			}

			// Draw the backbuffer on the widget
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			// Only the temporary Graphics is disposed. _bitmap is kept and drawn into again on the
			// next paint.
			graphics.Dispose();
		}

		/// <summary>
		/// Handle switch mouse down
		/// </summary>
		/// <param name="sender">Sender element</param>
		/// <param name="e">MouseEventArgs containing all relevant event parameters</param>
		void SwitchMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Toggle and refresh switch
			if (_switchedOn == true) {
				// Any mouse button toggles the switch. The field changes and Refresh repaints
				// before the matching event fires, so a handler that reads SwitchState sees the
				// new value on an updated control. Exactly one of SwitchedOn or SwitchedOff is
				// raised per press, and only when it has subscribers.
				_switchedOn = false;
				Refresh();
				// Check for event
				if (SwitchedOff != null)
					SwitchedOff();
			}
			else {
				// This mirrors the branch above. The field is set and repainted first, then
				// SwitchedOn is raised.
				_switchedOn = true;
				Refresh();
				// Check for event
				if (SwitchedOn != null)
					SwitchedOn();
			}
			// Check for event.
			if (null != LabelMouseDown) {
				// LabelMouseDown fires on every press after the toggle and its event, whichever
				// way the state went, and carries the white label's UID.
				LabelMouseDown(e, _textLblWhite.UID);
			}
		}

		/// <summary>
		/// Releasing the mouse does not change the state. Only the press toggles it.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			// base.OnMouseUp runs first so ordinary MouseUp subscribers are notified before
			// LabelMouseUp fires.
			base.OnMouseUp(e);

			// Check for event.
			if (null != LabelMouseUp) {
				// Passes the same UID as LabelMouseDown, so one subscriber can pair a press with
				// its release for the same switch.
				LabelMouseUp(e, _textLblWhite.UID);
			}
		}


	}
}
