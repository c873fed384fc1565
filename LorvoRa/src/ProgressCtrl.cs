/*
 * Draws a bevelled horizontal progress bar whose filled length follows Percentage, in a green or
 * blue palette chosen by ColorChoice. OnPaint and AsImage both render through DrawProgress onto a
 * fresh bitmap cleared to gray, so the screen and the exported image look the same. The limits
 * only clamp incoming values; the fill itself always scales against 100.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
	/// <summary>
	/// A progress bar control drawn in green or blue.
	/// </summary>
	public class ProgressCtrl : Control
	{
		public enum BarColor
		{
			green=0,
			blue=1
		}
		private int _percentage;
		private BarColor _colorChoice;
		private int _lowerLimit;
		private int _upperLimit;
		/// <summary>
		/// Creates an instance of the ProgressCtrl class.
		/// </summary>
		public ProgressCtrl()
		{
			
			_percentage=0;
			_colorChoice=BarColor.green;
			Size=new Size(100,5);
			BackColor=Color.White;
			_lowerLimit=0;
			_upperLimit=100;
		}

		/// <summary>
		///    Gets/Sets the position within the ProgressCtrl.
		/// </summary>
		public int Percentage
		{
			get
			{
				return _percentage;
			}
			set
			{
				// The stored value is clamped to LowerLimit..UpperLimit; changing the limits later
				// does not re-clamp it, and setting it does not repaint the control.
				_percentage=value;
				if(_percentage<_lowerLimit)
					_percentage=_lowerLimit;
				if(_percentage>_upperLimit)
					_percentage=_upperLimit;
			}
		}

		public int LowerLimit
		{
			get
			{
				return _lowerLimit;
			}
			set
			{
				_lowerLimit=value;
			}
		}

		public int UpperLimit
		{
			get
			{
				return _upperLimit;
			}
			set
			{
				_upperLimit=value;
			}
		}
		
		/// <summary>
		/// get/set the color of the progress bar
		/// </summary>
		public BarColor ColorChoice
		{
			get
			{
				return _colorChoice;
			}
			set
			{
				_colorChoice=value;
			}

		}

		/// <summary>
		/// Builds a new bitmap on each read; it is not disposed here, so the reader owns it.
		/// </summary>
		public Bitmap AsImage
		{
			get
			{
				Bitmap b = new Bitmap(Width,Height);
				Graphics g = Graphics.FromImage(b);
				g.Clear(Color.FromArgb(192,192,192));
				DrawProgress(g);
				g.Dispose();
				return b;

			}
		}

		/// <summary>
		/// Left empty so the background is not erased before OnPaint covers the whole area, which
		/// avoids flicker.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			//do nothing
		}

		// implement the draw method
		protected override void OnPaint(PaintEventArgs e)
		{
			Bitmap b = new Bitmap(Width,Height);
			Graphics g=Graphics.FromImage(b);
			g.Clear(Color.FromArgb(192,192,192));
			DrawProgress(g);
			e.Graphics.DrawImage(b,0,0);
			g.Dispose();
			b.Dispose();
		}

		private void DrawProgress(Graphics g)
		{
			// Painting resizes the control itself: width at least 50 and height fixed at 15, which
			// the line offsets below (rows 0 to 14) rely on.
			if(Width < 50)
				Width=50;
			Size=new Size(Width,15);
			// The fill is that percentage of the full width; for example, 30 on a 200-pixel bar
			// gives 60 pixels, and 1 on a 100-pixel bar gives 1, which is raised to 4 below.
			float fTemp=((float)_percentage/100)*this.Width;
			int filled = ((int)fTemp);

			if(filled<4)
			{
				//min size the ind can be
				filled=4;
			}

			Brush wb = new SolidBrush(Color.White);
			Brush tb = new SolidBrush(Color.FromArgb(1,48,154));
			Brush bb= new SolidBrush(Color.Black);
			Brush EMPTY_P_COLOR = new SolidBrush(Color.FromArgb(192,192,192));
			Pen	p = new Pen(Color.FromArgb(67,117,66));
			Pen p2=new Pen(Color.FromArgb(69,171,54));
			Pen p3=new Pen(Color.FromArgb(78,194,61));
			Pen p4=new Pen(Color.FromArgb(0,255,0));
			


			// Green reloads the same colors as the defaults above, and blue swaps in the blue
			// palette.
			switch(ColorChoice)
			{
				case BarColor.green:
					p.Dispose(); p2.Dispose(); p3.Dispose(); p4.Dispose();
					p=new Pen(Color.FromArgb(67,117,66));
					p2=new Pen(Color.FromArgb(69,171,54));
					p3=new Pen(Color.FromArgb(78,194,61));
					p4=new Pen(Color.FromArgb(0,255,0));
					break;
				case BarColor.blue:
					p.Dispose(); p2.Dispose(); p3.Dispose(); p4.Dispose();
					p=new Pen(Color.FromArgb(0,0,128));			
					p2=new Pen(Color.FromArgb(0,0,255));
					p3=new Pen(Color.FromArgb(13,134,255));
					p4=new Pen(Color.FromArgb(0,255,255));
					break;
			}

			Pen so = new Pen(Color.FromArgb(128,128,128));
			Pen sg = new Pen(Color.FromArgb(192,192,192));
			Pen sw = new Pen(Color.White);
			Pen sb = new Pen(Color.Black);
			
			// The unfilled part, from filled to the right edge, is painted gray. Rows 2 to 12 of
			// the fill are then drawn as horizontal lines in graded shades to give a rounded look,
			// stopping a few pixels short of filled where the dark edge lines go.
			g.FillRectangle(EMPTY_P_COLOR,filled,2,Width-filled-1,11);
			g.DrawLine(sw,2,2,2,12);
			g.DrawLine(sw,3,2,3,12);
			g.DrawLine(sw,4,2,4,12);

			g.DrawLine(sb,0,0,0,14);
			g.DrawLine(sw,1,1,1,13);
			g.DrawLine(sb,1,0,Width-1,0);
			g.DrawLine(sb,Width-1,0,Width-1,14);
			g.DrawLine(sw,2,1,Width-2,1);

			g.DrawLine(p,3,2,filled-2,2);
			g.DrawLine(p2,2,3,filled-3,3);
			g.DrawLine(p3,1,4,filled-4,4);
			g.DrawLine(p4,1,5,filled-4,5);
			g.DrawLine(sw,1,6,filled-4,6);
			g.DrawLine(p4,1,7,filled-4,7);
			g.DrawLine(sg,1,8,filled-4,8);
			g.DrawLine(p3,1,9,filled-4,9);
			g.DrawLine(p2,1,10,filled-4,10);
			g.DrawLine(p,2,11,filled-3,11);
			g.DrawLine(sb,3,12,filled-2,12);
			if(filled>0)
			{
				g.DrawLine(so,filled-3,4,filled-3,10);
				g.DrawLine(so,filled-2,3,filled-2,11);
				g.DrawLine(sb,filled-1,2,filled-1,12);
			}
			g.DrawLine(sw,2,13,Width-2,13);
			g.DrawLine(sb,1,14,Width-1,14);
			wb.Dispose(); tb.Dispose(); bb.Dispose(); EMPTY_P_COLOR.Dispose();
			p.Dispose(); p2.Dispose(); p3.Dispose(); p4.Dispose();
			so.Dispose(); sg.Dispose(); sw.Dispose(); sb.Dispose();
		}
	}
}
