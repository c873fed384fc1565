/*
 * Shows one message line inside a BaseDlgBox, word-wrapped and centred, above up to two buttons
 * chosen by a style number from 0 to 7. OnPaintBackground runs the same wrapping pass as OnPaint
 * but draws nothing. It only counts lines, and it enlarges _bitmap, this control and its parent
 * when the text would reach the buttons. OnPaint then draws each line into _bitmap. ResetButtons
 * sets button labels, visibility, sizes and positions, and it runs again on every resize and style
 * change. A button click and a dialog Close both end in ButtonClicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa.Language;
using System.Runtime.CompilerServices;

namespace LorvoRa
{
	public class MessageCtrl : BaseDlgBox
	{

		/// <summary>
		/// Carries true only when _yesBtn was clicked; every other path reports false.
		/// </summary>
		public delegate void OkCancelEvent(object sender, bool result);


		/// <summary>
		/// Selects the button set in ResetButtons; the Style setter keeps it within 0 to 7.
		/// </summary>
		private int _style;
		/// <summary>
		/// Only element 0 is read when painting, so further entries set through Message are not
		/// drawn.
		/// </summary>
		private string[] _text;
		private  CALDAVIOBaseLabel _label;
		private SSMBaseButton _yesBtn;
		private SSMBaseButton _noBtn;
		/// <summary>
		/// Set by YesNoBtnClick on each click; a dialog Close leaves it unchanged.
		/// </summary>
		private bool _result;
		private Font _font;
		private bool _wrap;

		public event OkCancelEvent ButtonClicked;

		/// <summary>
		/// Width is set before the buttons exist, so a resize at that point can reach ResetButtons
		/// with null buttons, which is why ResetButtons returns early then. The explicit
		/// ResetButtons call below lays them out once both exist.
		/// </summary>
		public MessageCtrl(string text, int style, bool wrap) : base()
		{
			_style = style;
			_text = new string[1];
			_text[0] = text;
			_wrap = wrap;
			Width = 146;
			Height = 104;
			_font = BaseGlobals.MultiAdjust("Tahoma",8,FontStyle.Bold,true,true);

			_yesBtn = new SSMBaseButton();
			_yesBtn.Click += new System.EventHandler(this.YesNoBtnClick);
			_yesBtn.Font = _font;
			_yesBtn.BackColor = SystemColors.Control;

			_noBtn = new SSMBaseButton();
			_noBtn.Click += new System.EventHandler(this.YesNoBtnClick);
			_noBtn.Font = _font;
			_noBtn.BackColor = SystemColors.Control;

			ResetButtons();
			_result = false;

			DlgBoxEventNotice += new DlgBoxEvent(MessageDlgEventNotice);
		}

		/// <summary>
		/// Setting the current value does nothing. Otherwise the value is clamped, so 9 becomes 7
		/// and -1 becomes 0. The buttons are then rebuilt, and only the fixed 122x52 rectangle at
		/// (10,14) is repainted.
		/// </summary>
		public int Style
		{
			get { return _style;}
			set 
			{ 
				if (value == _style) 
					return;
		
				_style = value;
				if (_style>7)
					_style = 7;
				if (_style <0)
					_style = 0;
	
				ResetButtons();
				Invalidate(new Rectangle(10,14,122,52));
			}
		}

		public bool Result { get {return _result;} }

		public string[] Message
		{
			get { return _text; }
			set { _text = value; }
		}


		public bool Wrap
		{
			get { return _wrap; }
			set { _wrap = value; }
		}

		/// <summary>
		/// Style 4 shows only _noBtn, labelled OK, so focus goes there; the cursor is set back to
		/// the default arrow.
		/// </summary>
		public void Activated()
		{
			if(_style == 4)
				_noBtn.Focus();

			Cursor.Current = Cursors.Default;
		}


		/// <summary>
		/// A Close from the dialog base reports false with this control as sender, while
		/// YesNoBtnClick passes the clicked button as sender.
		/// </summary>
		private void MessageDlgEventNotice(object sender, DlgBoxResult result)
		{
			if(result == DlgBoxResult.Close)
			{
				if (ButtonClicked!=null)
					ButtonClicked(this, false);
			}
		}

		/// <summary>
		/// Sizes itself to the parent, then repeats OnPaint's wrapping pass only to count lines, so
		/// the bitmap can be enlarged before anything is drawn. The wrap limit is the bitmap width
		/// minus 14, e.g. 132 for a 146-wide bitmap.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e) 
		{
			if (Width !=Parent.Width)
				Width = Parent.Width;

			if (Height != Parent.Height)
				Height = Parent.Height;

			Graphics g = Graphics.FromImage(_bitmap);

			Brush brush = new SolidBrush(Color.Black);
			SizeF size = new SizeF(0,0);
			int textX=0,tmpLines = 0;
			// Top of the first text line is 24, or 12 for style 7; each further line sits 15
			// lower, so lines land at 24, 39, 54 and so on.
			int lineOne = 24;
			if(_style == 7)
				lineOne = 12;

			string text = _text[0];
			// word wrap
			size = g.MeasureString(text, _font);
			// Width of the whole unwrapped text. If the remainder still measures the same after a
			// pass, nothing was taken off, and the outer loop stops.
			float maxCharLength = size.Width;
			while(size.Width > _bitmap.Width-14)
			{
		
				string tmpStr="",tryStr;
				size.Width =0;
				// Takes one word at a time from the front of text, with its trailing space.
				// IndexOf plus 1 gives that length, or 0 when no space is left, in which case the
				// whole rest is tried. A word moves onto tmpStr only if the joined, trimmed line
				// still fits; the first word that does not fit ends the line.
				while(size.Width < _bitmap.Width-14)
				{
					int len = text.IndexOf(" ")+1;
					if(len == 0)
					{
						tryStr = text;
					}
					else
					{
						tryStr = text.Substring(0,len);
					}
					size = g.MeasureString((tmpStr + tryStr).Trim(), _font); 
					if(size.Width <= _bitmap.Width-14)
					{
						tmpStr += tryStr;
						text = text.Substring(len);
					}
					else
					{
						if(maxCharLength == size.Width)
						{
							break;
						}
					}
				}

				size = g.MeasureString(tmpStr.Trim(), _font);
				textX = (_bitmap.Width- (int)size.Width)/2;

				// Counts newlines inside the finished line, only those past index 0, and then adds
				// one for the line itself, so tmpLines gives the row of the next line.
				for( size = g.MeasureString(text.Trim(), _font); tmpStr.IndexOf("\n") > 0 ; tmpStr = tmpStr.Substring(tmpStr.IndexOf("\n")+1))
					tmpLines++;

				tmpLines++;
		
				// Stops when the rest is a single word that is still too wide, since it cannot be
				// split any further.
				if(size.Width > _bitmap.Width-14 && text.IndexOf(" ") < 0)
					break;
				if(maxCharLength == size.Width)
					break;
			}
			// If measuring the remainder throws, the method returns before the height check and
			// before base.OnPaintBackground.
			try
			{
				size = g.MeasureString(text.Trim(), _font);
			}	
			catch(Exception ex)
			{
				return;
			}
			textX = (_bitmap.Width- (int)size.Width)/2;
			text = text.Trim();

			for(; text.IndexOf("\n") > 0 ; text = text.Substring(text.IndexOf("\n")+1))
				tmpLines++;

			// Styles 6 and 7 never grow the bitmap. For the others, e.g. with lineOne 24 and
			// tmpLines 5, the text needs 24 + 6*15 = 114. If that reaches the space above the
			// visible buttons (bitmap height minus 26 and the button height), the bitmap is
			// rebuilt 114 + 45 = 159 high.
			if(_style != 6 && _style != 7)
			{

				if(lineOne + (tmpLines+1)*15 >= _bitmap.Height - (_yesBtn.Visible?(26+_yesBtn.Height):0))
				{

					_bitmap = new Bitmap(_bitmap.Width,lineOne + (tmpLines+1)*15+45);
					// The parent and this control take the new bitmap height at once, so the buttons
					// move below the text.
					Parent.Height =  _bitmap.Height ;
					Height = _bitmap.Height;
					ResetButtons();
				}
			}
			
			base.OnPaintBackground(e);

			g.Dispose();
	  }

		/// <summary>
		/// Repeats the wrapping pass of OnPaintBackground, but draws each finished line into
		/// _bitmap. Each line is centred on the bitmap width and shifted right by the integer part
		/// of ZoomFactor times 4, e.g. 4 for a zoom of 1.5. The row offset goes through MultiAdjust
		/// before drawing.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) 
		{
			Graphics g = Graphics.FromImage(_bitmap);
			Brush brush = new SolidBrush(Color.Black);
			SizeF size = new SizeF(0,0);
			int textX=0,tmpLines = 0;
			int lineOne = 24;
			if(_style == 7)
				lineOne = 12;

			string text = _text[0];
			// word wrap
			size = g.MeasureString(text, _font);
			float maxCharLength = size.Width;
			while(size.Width > _bitmap.Width-14)
			{
		
				string tmpStr="",tryStr;
				size.Width =0;
				while(size.Width < _bitmap.Width-14)
				{
					int len = text.IndexOf(" ")+1;
					if(len == 0)
					{
						tryStr = text;
					}
					else
					{
						tryStr = text.Substring(0,len);
					}
					size = g.MeasureString((tmpStr + tryStr).Trim(), _font); 
					if(size.Width <= _bitmap.Width-14)
					{
						tmpStr += tryStr;
						text = text.Substring(len);
					}
					else
					{
						if(maxCharLength == size.Width)
						{
							break;
						}
					}
				}

				size = g.MeasureString(tmpStr.Trim(), _font);
				textX = (_bitmap.Width- (int)size.Width)/2+ (int)BaseGlobals.ZoomFactor*4;
				g.DrawString(tmpStr.Trim(), _font, brush, (float)textX, (float)BaseGlobals.MultiAdjust(lineOne+tmpLines*15,true,true));
				size = g.MeasureString(text.Trim(), _font);

				for(;tmpStr.IndexOf("\n") > 0 ; tmpStr = tmpStr.Substring(tmpStr.IndexOf("\n")+1))
					tmpLines++;

				tmpLines++;
		
				if(size.Width > _bitmap.Width-14 && text.IndexOf(" ") < 0)
					break;
				if(maxCharLength == size.Width)
					break;
			}
			try
			{
				size = g.MeasureString(text.Trim(), _font);
			}	
			catch(Exception ex)
			{
				return;
			}
			// The last remainder is drawn on the row after all wrapped lines, with the same
			// centring and shift.
			textX = (_bitmap.Width- (int)size.Width)/2+ (int)BaseGlobals.ZoomFactor*4;

			g.DrawString(text.Trim(), _font, brush, (float)textX, (float)BaseGlobals.MultiAdjust(lineOne+tmpLines*15,true,true));

			for(; text.IndexOf("\n") > 0 ; text = text.Substring(text.IndexOf("\n")+1))
				tmpLines++;

			base.OnPaint(e);
			g.Dispose();
		}


		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			ResetButtons();
		}

		/// <summary>
		/// Both buttons first get a scaled 34x18 box on a row 32 scaled units above the bottom
		/// edge. Each style then sets labels, visibility, width and how far and in which direction
		/// a button may grow.
		/// </summary>
		private void ResetButtons()
		{
			if(_yesBtn == null || _noBtn == null)
				return;

			int left = BaseGlobals.MultiAdjust(5,true,true);
			int top = Height - BaseGlobals.MultiAdjust(32,true,true);
			int height = BaseGlobals.MultiAdjust(18,true,true);
			int width = BaseGlobals.MultiAdjust(34,true,true);

			_yesBtn.Bounds = new Rectangle(left,top,width,height);
			_noBtn.Bounds = new Rectangle(left,top,width,height);

			// Half the width less 20, e.g. 63 for a width of 146, caps how far each button of a
			// pair may grow.
			int buttonWidth = (Width-20)/2;

			switch(_style)
			{
				case 0:
					_yesBtn.Text = LorvoRa.Language.BaseStrings.STR("OK");
					_noBtn.Text = LorvoRa.Language.BaseStrings.STR("Cancel");

					_noBtn.Width = BaseGlobals.MultiAdjust(55,true,true);
					_yesBtn.Width = BaseGlobals.MultiAdjust(55,true,true);
					_yesBtn.Visible = true;
					_noBtn.Visible = true;
					_yesBtn.MaxWidth = BaseGlobals.MultiAdjust(buttonWidth,true,true);
					_yesBtn.GrowDirection = SSMBaseButton.Grow.left;
					_noBtn.MaxWidth = BaseGlobals.MultiAdjust(buttonWidth,true,true);
					_noBtn.GrowDirection = SSMBaseButton.Grow.right;
					break;

				case 1:
					_yesBtn.Text = LorvoRa.Language.BaseStrings.STR("OK");
					_yesBtn.Visible = true;
					_noBtn.Visible = true;
					_yesBtn.MaxWidth = BaseGlobals.MultiAdjust(buttonWidth,true,true);
					_yesBtn.GrowDirection = SSMBaseButton.Grow.left;
					_noBtn.MaxWidth = BaseGlobals.MultiAdjust(buttonWidth,true,true);
					_noBtn.GrowDirection = SSMBaseButton.Grow.right;
					break;

				case 2:
					_yesBtn.Visible = false;
					_noBtn.Visible = false;
					break;

				case 3:
					_yesBtn.Text = LorvoRa.Language.BaseStrings.STR("Yes");
					_noBtn.Text = LorvoRa.Language.BaseStrings.STR("No");
					_yesBtn.Visible = true;
					_noBtn.Visible = true;
					_yesBtn.MaxWidth = BaseGlobals.MultiAdjust(buttonWidth,true,true);
					_yesBtn.GrowDirection = SSMBaseButton.Grow.left;
					_noBtn.MaxWidth = BaseGlobals.MultiAdjust(buttonWidth,true,true);
					_noBtn.GrowDirection = SSMBaseButton.Grow.right;
					break;

				// A single OK on _noBtn, so clicking it reports false; it may grow to nearly the
				// full width.
				case 4:
					_noBtn.Text = LorvoRa.Language.BaseStrings.STR("OK");
					_yesBtn.Visible = false;
					_noBtn.Visible = true;
					_noBtn.MaxWidth = BaseGlobals.MultiAdjust(Width-10,true,true);
					_noBtn.GrowDirection = SSMBaseButton.Grow.right;
					break;
				case 5:
					_yesBtn.Text = LorvoRa.Language.BaseStrings.STR("Retry");
					_noBtn.Text = LorvoRa.Language.BaseStrings.STR("Cancel");

					_noBtn.Width = BaseGlobals.MultiAdjust(55,true,true);
					_yesBtn.Width = BaseGlobals.MultiAdjust(55,true,true);
					_yesBtn.Visible = true;
					_noBtn.Visible = true;
					_yesBtn.MaxWidth = BaseGlobals.MultiAdjust(buttonWidth,true,true);
					_yesBtn.GrowDirection = SSMBaseButton.Grow.left;
					_noBtn.MaxWidth = BaseGlobals.MultiAdjust(buttonWidth,true,true);
					_noBtn.GrowDirection = SSMBaseButton.Grow.right;
					break;
				case 6:
					_yesBtn.Visible = false;
					_noBtn.Visible = false;
					break;
				case 7:
					_noBtn.Text = LorvoRa.Language.BaseStrings.STR("Cancel");
					
					_noBtn.Width = BaseGlobals.MultiAdjust(55,true,true);
					_yesBtn.Visible = false;
					_noBtn.Visible = true;
					_noBtn.MaxWidth = BaseGlobals.MultiAdjust(Width-10,true,true);
					_noBtn.GrowDirection = SSMBaseButton.Grow.right;
					break;

			}
			
			// Single-button styles centre _noBtn. Pairs sit on either side of the centre with a
			// scaled gap of 5 each way. With width 146, unscaled factors and a 55-wide yes button,
			// yes starts at 73 - 60 = 13 and no starts at 78.
			if(_style == 4 || _style == 7)
			{
				_noBtn.Left = (Width)/2-(_noBtn.Width)/2;
			}
			else
			{
				_yesBtn.Left = Width/2 - (_yesBtn.Width+BaseGlobals.MultiAdjust(5,true,true));
				_noBtn.Left  = Width/2 + BaseGlobals.MultiAdjust(5,true,true);
			}

			// Hidden buttons are taken out of Controls and shown ones are added, so the child
			// controls match the style.
			if(_noBtn.Visible == false)
				Controls.Remove(_noBtn);
			else
				Controls.Add(_noBtn);

			if(_yesBtn.Visible == false)
				Controls.Remove(_yesBtn);
			else
				Controls.Add(_yesBtn);
	
				
		}




		/// <summary>
		/// Only a click on _yesBtn makes Result true; the clicked button itself is passed on as
		/// sender.
		/// </summary>
		private void YesNoBtnClick(object sender, EventArgs e)
		{
			if(sender == (object) _yesBtn)
				_result = true;
			else
				_result = false;
			if (ButtonClicked!=null)
				ButtonClicked(sender, _result);
		}

	

	  
	}
}
