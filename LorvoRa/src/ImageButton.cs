/*
 * Draws a centred bitmap and/or icon onto an offscreen bitmap, copies it to the screen, and tints
 * the background while pressed. Width, Height, Location, Size and Bounds keep unscaled logical
 * values and pass them through BaseGlobals.MultiAdjust to the real control. ActualLocation and
 * ActualBounds work the other way: they take real pixels and divide by ZoomFactor*DpiFactor to get
 * the logical values back. Every width or height change reallocates the offscreen bitmap at the
 * real size.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
	/// <summary>
	/// Summary description for ImageButton.
	/// </summary>
	public class ImageButton : Control
	{
		private Bitmap _bitmap,_image;
		private Icon _icon;
		private int _width,_height,_imageWidth,_imageHeight;
		private Point _location;
		private bool _pressed;

		public ImageButton(Bitmap bmp,int width,int height)
		{
			_pressed=false;
			_image=bmp;
			// Replaced at once by the Width and Height setters below, which build the bitmap at
			// the scaled size.
			_bitmap=new Bitmap(width,height);
			_imageWidth=bmp.Width;
			_imageHeight=bmp.Height;
			this.Width=width;
			this.Height=height;
		}
		public ImageButton(Icon icon,int width,int height)
		{
			_pressed=false;
			_icon=icon;
			_bitmap=new Bitmap(width,height);
			_imageWidth=icon.Width;
			_imageHeight=icon.Height;
			this.Width=width;
			this.Height=height;
		}
		public Icon ChangeIcon
		{
			set{_icon=value;Invalidate();}
		}
		public Bitmap ChangeBitmap
		{
			set{_image=value;Invalidate();}
		}
		public new int Width
		{
			set
			{
				_width=value;
				base.Width=BaseGlobals.MultiAdjust(value,true,true);
				// Width is set before Height in the constructor, so Height may still be 0 here;
				// both are clamped to 10 so that new Bitmap never gets a zero size.
				if(base.Width <= 0)
				{
					base.Width=10;
				}
				if(base.Height <= 0)
				{
					base.Height=10;
				}
				_bitmap=new Bitmap(base.Width,base.Height);
			}
			get
			{
				return(_width);
			}
		}
		public new int Height
		{
			set
			{
				_height=value;
                base.Height = BaseGlobals.MultiAdjust(value, true, true);
				if(base.Width <= 0)
				{
					base.Width=10;
				}
				if(base.Height <= 0)
				{
					base.Height=10;
				}
				_bitmap=new Bitmap(base.Width,base.Height);

			}
			get
			{
				return(_height);
			}
		}
		public new Size Size
		{
			get
			{
				Size size=new Size(Width,Height);
				return(size);
			}
			set
			{
				Width=value.Width;
				Height=value.Height;

			}
		}
		public Size ClientSize
		{
			get
			{
				// Built from the logical Width and Height, less the ReferencePt offsets.
				Size size=new Size(Width-BaseGlobals.ReferencePt.X*2,Height-BaseGlobals.ReferencePt.X-BaseGlobals.ReferencePt.Y);
				return(size);
			}
		}
		public new Point Location
		{
			get
			{
				return(_location);
			}
			set
			{
				_location = value;
				base.Location=BaseGlobals.MultiAdjust(value,true,true,false);
			}
		}
		public Point ActualLocation
		{
			get
			{
				return(base.Location);
			}
			set
			{
				base.Location=value;
				// Integer truncation: at ZoomFactor 1 and DpiFactor 2, an X of 101 gives a logical
				// X of 50.
				_location=new Point((int)(value.X/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor)),(int)(value.Y/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor)));
			}

		}
		public new Rectangle ActualBounds
		{
			get
			{
				return(base.Bounds);
			}
			set
			{
				base.Bounds=value;
				_location=new Point((int)(value.X/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor)),(int)(value.Y/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor)));
				_width=(int)(value.Width/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor));
				_height=(int)(value.Height/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor));
			}

		}
		public new Rectangle Bounds
		{
			get
			{

				Point p=this.Location;
				// Returns logical, unscaled values, not the control's real pixel bounds.
				Rectangle r=new Rectangle(p.X,this.Location.Y,this.Width,this.Height);
				return(r);
			}
			set
			{
				this.Location=value.Location;
				this.Width=value.Width;
				this.Height=value.Height;
			}

		}
		/// <summary>
		/// Left empty so the base background erase is skipped; OnPaint fills the whole area from
		/// the offscreen bitmap.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g=Graphics.FromImage(_bitmap);

			Color bkcolour=SystemColors.Control;

			if(_pressed)
			{
				bkcolour=Color.FromArgb(128,255,255);
			}

			g.Clear(bkcolour);
			if(_image != null)
			{
				// Centring uses the logical Width and Height. Example: Width 40 and a 16-pixel
				// image give x = 12.
				int x=(Width-_image.Width)/2;
				int y=(Height-_image.Height)/2;
				BaseGlobals.DrawImage(g,_image,x,y,false);
			}
			if(_icon != null)
			{
				int x=(Width-_icon.Width)/2;
				int y=(Height-_icon.Height)/2;
				BaseGlobals.DrawIcon(g,_icon,x,y,false);
			}
			e.Graphics.DrawImage(_bitmap,0,0);
			g.Dispose();
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			_pressed=true;
			base.OnMouseDown (e);
			Invalidate();
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			_pressed=false;
			// Refresh repaints at once, so the unpressed colour shows before MouseUp handlers run.
			this.Refresh();
			base.OnMouseUp (e);
		}
	}
}
