using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
	/// <summary>
	/// Form that paints coloured boxes, each with an optional heading tab straddling its top edge,
	/// into a back buffer.
	/// </summary>
	public class BaseGroupForm:BaseForm
	{
		/// <summary>
		/// Array of rectagles that will be boxed on the form.
		/// </summary>			
		Rectangle []_rectsArr;
		Color []_fillColorArr;
		string []_headingsArr;
		Color _defaultColor;
		/// <summary>
		/// Labels that contain the labels for the graph rectangles.
		/// </summary>			
		CALDAVIOBaseLabel[] _labels;
		
		public BaseGroupForm(ref Form parent, Point pos, bool startIcon,
			bool taskbar, bool sip): base (ref parent, pos, startIcon, taskbar, sip)											 
		{
			DefaultColor = SSMColors._DefaultGroupBox;
		}
		
		protected override void Dispose( bool disposing )
		{
			base.Dispose(disposing);
		}
	
		/// <summary>
		/// Adds the rectangles that will be displayed on the form.
		/// </summary>	
		public Rectangle[] GroupBoxes
		{
			get
			{
				return _rectsArr;
			}	
			set
			{
				// Setting the boxes resets every fill colour to DefaultColor, so set GroupColors
				// after GroupBoxes or the colours are lost. Null here throws on Length.
				_rectsArr = value;
				_fillColorArr = new Color[_rectsArr.Length];
				for (int i=0; i<_rectsArr.Length; i++)
				{
					// DefaultColor is read at this moment; changing it later does not recolour
					// boxes already set.
					_fillColorArr[i] = DefaultColor;
				}
			}
		}

		/// <summary>
		/// Accepts an array of headings and adds them to the corresponding rectangle so that the
		/// array of headings can be dispayed at the same time as the form.
		/// </summary>	
		public string[] GroupHeadings
		{
			get
			{
				return _headingsArr;
			}
			set
			{
				_headingsArr = value;
				// Each set adds a new set of labels through AddLabel; earlier labels are not
				// removed here.
				_labels = new CALDAVIOBaseLabel[value.Length];
				for (int i=0; i<_headingsArr.Length; i++)
				{
					_labels[i] = new CALDAVIOBaseLabel();
					_labels[i].Text = _headingsArr[i];
					_labels[i].TextColor = Color.Black;
					_labels[i].TextAlign = CALDAVIOBaseLabel.Alignment.CenterCenter;
					_labels[i].ShowRect = true;
					AddLabel(_labels[i]);
				}
			}
		}

		/// <summary>
		/// Accepts an array of colors and assignes them to the corresponding rectangle so that the
		/// array of colors can be dispayed when the form displays the rectangle.
		/// </summary>	
		public Color[] GroupColors
		{
			get
			{
				return _fillColorArr;
			}
			set
			{
				// The array is kept as given; OnPaint indexes it per box, so it needs at least as
				// many entries as GroupBoxes.
				_fillColorArr = value;
			}
		}

		public Color DefaultColor
		{
			get{return _defaultColor;}
			set{_defaultColor = value;}
		}
		/// <summary>
		/// Draws the background like the BaseForm only when the rectangles have not been set;
		/// otherwise the background is drawn in OnPaint.
		/// </summary>	
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Skipped when boxes exist because OnPaint clears and draws the whole background into
			// the buffer itself.
			if (_rectsArr == null)
			{
				base.OnPaintBackground(e);
			}
		}

		/// <summary>
		/// Draws the different rectangles and corresponding lables. If the rectangles have not
		/// been set the it simply draws the background graphics like the BaseForm before it.
		/// </summary>	
		protected override void OnPaint(PaintEventArgs e)
		{
			// Everything is drawn into _bitmap first, then only the clip rectangle is copied to
			// the screen.
			if (_rectsArr != null)
			{
				Graphics bitGraphics = Graphics.FromImage(_bitmap);
				PaintEventArgs localPea = new PaintEventArgs(bitGraphics, e.ClipRectangle);
				bitGraphics.Clear(this.BackColor);
				
				base.OnPaintBackground(localPea);
				base.OnPaint(localPea);

				Color color = Color.White;
				Font font = new Font("Tahoma", 8f, FontStyle.Bold);

				for (int i=0; i<_rectsArr.Length; i++)
				{
					Color fillColor = _fillColorArr[i];
					int offset=0;
					// Heading tabs are one pixel taller when not on the full framework.
					if (BaseGlobals.FullFramework == false)
						//CE
						offset=1;
					else
						//desktop
 						offset=0;
					BaseGlobals.FillRectangle(bitGraphics, fillColor, _rectsArr[i].X, _rectsArr[i].Y,
						_rectsArr[i].Width, _rectsArr[i].Height, true);
					BaseGlobals.DrawRectangle(bitGraphics, color, _rectsArr[i].X, _rectsArr[i].Y,
						_rectsArr[i].Width, _rectsArr[i].Height, true);
					if (_labels != null)
					{
						if (i < _labels.Length)
						{
							SizeF lengthInfo = bitGraphics.MeasureString(_labels[i].Text, font);
							// Text width is scaled back by DpiFactor and padded by 9; e.g. 60 px
							// measured at factor 2 gives 39.
							int width = (int)(lengthInfo.Width / BaseGlobals.DpiFactor) + 9;
							// Tab starts 4 px inside the box; if it would pass the right edge it
							// is cut to end 2 px short of it.
							if (_rectsArr[i].X + 4 + width > _rectsArr[i].Right)
							{
								width = _rectsArr[i].Right - (_rectsArr[i].X + 4) - 2;
							}
							// Y - 8 centres the 15 px tab across the box's top line.
							_labels[i].TextRect = new Rectangle(_rectsArr[i].X + 4, _rectsArr[i].Y - 8, width, 15+offset);
							_labels[i].TextFont = font;
							_labels[i].RectColor = fillColor;
							_labels[i].BackColor = color;
							if (_labels.Length - 1 >= i)
								_labels[i].OnDraw(bitGraphics, true);
						}
					}
				}

				//Copies the clipped region of the back buffer onto the screen.
				e.Graphics.DrawImage((System.Drawing.Image)_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
				bitGraphics.Dispose();
			}
			else
			{
				base.OnPaint(e);
			}
		}
	}
}
