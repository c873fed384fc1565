/*
 * Shows one line of status text in a double-bordered box, painted through a private bitmap sized
 * to the control. Width, Height and Bounds are shadowed so each size change made through them also
 * resizes that bitmap, and MessageFont sets Height from the font's measured text height. Text
 * comes either directly from Message or from the Messages list entry picked by StatusIndex.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
	public class StatusView : Control
	{
		public enum ClickType
		{
			undefined=0,
			header,
			scrollLeft,
			scrollRight,
			drag,
			row
		}
		private Bitmap _bitmap;
		private Font _messageFont;
		private string _message;
		private ArrayList _messages;
		private int _statusIndex;
		public StatusView()
		{
			_bitmap = new Bitmap(10,10);
			// Setting the font here also sets Height, which resizes the starting bitmap.
			MessageFont=new Font("Tahoma",8.0f,FontStyle.Bold);
		}
		
		public StatusView(string message)
		{
			_bitmap = new Bitmap(10,10);
			MessageFont=new Font("Tahoma",8.0f,FontStyle.Bold);
			_message=message;
    }
		public new int Width
		{
			get{return base.Width;}
			set
			{
				if(_bitmap.Width !=value)
				{
					_bitmap = new Bitmap(value,_bitmap.Height);
				}

				base.Width=value;
			}
		}
		public new int Height
		{
			get{return base.Height;}
			set

			{
				if (_bitmap.Height !=value)
					_bitmap=new Bitmap(_bitmap.Width,value);

				base.Height=value;
			}
		}
		public new Rectangle Bounds
		{
			get
			{
				return base.Bounds;
			}
			set
			{	
				Width=value.Width;
				Height=value.Height;
				base.Location=new Point(value.X,value.Y);
			}
		}
		public Font MessageFont 
		{
			get { return _messageFont; }
			set
			{
				// A new font is taken only when none is set yet or its size differs, so a font of
				// the same size but another style is ignored. The height is the measured height of
				// a sample string plus 4.5 pixels of padding.
				if (_messageFont == null || _messageFont.Size!=value.Size) {
					_messageFont = value;
					Graphics g=CreateGraphics();
					Height=(int)(g.MeasureString("Wljpqgfy",_messageFont).Height+4.5f);
				}
			}
		}
		public string Message
		{
			get
			{
				// A null message reads back as a single space, so painting always has a string to
				// draw.
				if (_message == null)
				{
					_message = " ";
				}
				return _message;
			}
			set
			{
				if(_message==null)
				{
					_message=" ";
				}
				if(_message != value)
				{
					_message=value;
					this.Refresh();
				}
			}
		}
		public ArrayList Messages
		{
			get
			{
				if(_messages == null)
				{
					_messages = new ArrayList();
				}
				return _messages;
			}
			set
			{
				_messages = value;
			}

		}
		public int StatusIndex
		{
			get{return _statusIndex;}
			set
			{
				// Indexes past the end of Messages are ignored; a negative index is stored but
				// leaves the current message unchanged.
				if(value>Messages.Count-1)
					return;
				if(_statusIndex != value)
				{
					_statusIndex=value;
					if(_statusIndex>=0)
					{
						_message=(string)Messages[_statusIndex];
						this.Refresh();
					}
				}
			}
		}
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics gr = Graphics.FromImage(_bitmap);
			PaintEventArgs p = new PaintEventArgs(gr,e.ClipRectangle);
			if(Enabled)
				this.BackColor = SystemColors.Window;
			Pen p1 = new Pen(SystemColors.ControlText);
			Pen p2 = new Pen(SystemColors.ControlDark);
			Brush t1 = new SolidBrush(SystemColors.ControlText);

			if(!Enabled)
			{
					BackColor=SystemColors.Control;
					p1=new Pen(SystemColors.ControlDarkDark);
					p2=new Pen(SystemColors.ControlDark);
					t1=new SolidBrush(SystemColors.ControlDarkDark);
			}
			gr.Clear(BackColor);
			gr.DrawRectangle(p1,new Rectangle(0,0,Width-1,Height-1));
			gr.DrawRectangle(p2,new Rectangle(1,1,Width-3,Height-3));
			gr.DrawString(Message,_messageFont,t1,3.0f,2.0f);

			// Only the invalidated part of the bitmap is copied, to the same position on screen.
			e.Graphics.DrawImage(_bitmap,e.ClipRectangle.X,e.ClipRectangle.Y,e.ClipRectangle,GraphicsUnit.Pixel);
			gr.Dispose();

		}
	}
}
