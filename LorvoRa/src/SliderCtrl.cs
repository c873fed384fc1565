/*
 * Draws a horizontal slider: a ProgressCtrl image as the track, a triangular marker, and optional
 * number labels. Each paint draws everything into a bitmap that is then copied to the screen. The
 * position is held twice, as _progress.Percentage and as the pixel point _markerPt. The Percentage
 * setter derives the point from the percentage, and the MarkerPt setter derives the percentage
 * from the point. A left press on the marker starts a drag, each move clamps x, stops at the
 * limits and raises SliderMoved, and release ends the drag. Track widths stay unscaled inside
 * _progress and pass through MultiAdjust whenever they become pixels.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Drawing.Imaging;


namespace LorvoRa
{
	#region "SliderCtrl"

	/// <summary>
	/// Slider control with optional value markers
	/// </summary>
	public class SliderCtrl : Control
	{
		// members
		private ProgressCtrl _progress;
		/// <summary>
		/// Scaled pixel position of the marker's apex; both setters force its Y to Height/2 plus
		/// the scaled 7.
		/// </summary>
		private Point _markerPt;
		private int[] _valsArr;
		private int _markers;
		private bool _mouseDown;
		/// <summary>
		/// Pointer positions recorded when the value first reaches LowerLimit or UpperLimit; with
		/// _minMarker and _maxMarker they keep a drag from moving further past that limit.
		/// </summary>
		private Point _minMarkerPt, _maxMarkerPt;
		private bool _minMarker, _maxMarker;
		/// <summary>
		/// False until the first Percentage set, so that first set always positions the marker,
		/// even when the value equals the current one.
		/// </summary>
		private bool _initialized;

		// events
		public delegate void SliderEvent(int percentage);
		public event SliderEvent SliderMoved;

		#region "Constructors"

		public SliderCtrl(int[] markerVals, int markers) : base()
		{
			Width= BaseGlobals.MultiAdjust(100, true, true);

			_progress= new ProgressCtrl();
			// The track is 16 scaled pixels narrower than the control and is stored unscaled by
			// dividing by ZoomFactor times DpiFactor.
			_progress.Width= (int) ((Width - BaseGlobals.MultiAdjust(16, true, true))/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor));
			_progress.Height= 15;
			_progress.ColorChoice= ProgressCtrl.BarColor.blue;
			_progress.Percentage= 0;
			_progress.BackColor= Color.White;

			BackColor= Color.White;

			_initialized= false;

			_valsArr= markerVals;
			_markers= markers;
			_mouseDown= false;
			_minMarkerPt= new Point(0,0);
			_maxMarkerPt= new Point(Bounds.Width, 0); 
			_minMarker= false;
			_maxMarker= false;
		}
		#endregion

		#region "Properties"

		/// <summary>
		/// Hides Control.Bounds so that setting it also resizes the track to keep the 16-pixel
		/// margin; setting Width on its own leaves the track as it was.
		/// </summary>
		public new System.Drawing.Rectangle Bounds
		{
			get
			{
				Point pt= Location;

				return new Rectangle(pt.X, Location.Y, Width, Height);
			}
			set
			{
				Location= new Point(value.X, value.Y);

				Width= value.Width;
				Height= value.Height;

				_progress.Width=(int) ((Width -BaseGlobals.MultiAdjust(16, true, true))/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor));
				_progress.Height= 15;
			}
		}

		public int Percentage
		{
			get
			{
				return _progress.Percentage;
			}
			set
			{
				if(_progress.Percentage != value || !_initialized)
				{
					int EIGHT= BaseGlobals.MultiAdjust(7, true, true);
					int TEN= BaseGlobals.MultiAdjust(10, true, true);
					int ELEVEN= BaseGlobals.MultiAdjust(12, true, true);

					_initialized= true;

					// valid range [0-100]
					_progress.Percentage= value;

					// With 50 percent, a scaled track of 84 and EIGHT at 7, x is 50*84/100 + 7 =
					// 49.
					_markerPt= new Point(_progress.Percentage*BaseGlobals.MultiAdjust(_progress.Width, true, true)/100 + EIGHT, Height/2 + EIGHT);

					Invalidate(new Rectangle(0, _markerPt.Y - ELEVEN, Width, _markerPt.Y + TEN));

					Update();
				}
			}
		}

		public int UpperLimit
		{
			get
			{
				return _progress.UpperLimit;
			}
			set
			{
				_progress.UpperLimit= value;
			}
		}

		public int LowerLimit
		{
			get
			{
				return _progress.LowerLimit;
			}
			set
			{
				_progress.LowerLimit= value;
			}
		}

		public Point MarkerPt
		{
			get
			{
				return _markerPt;
			}
			set
			{
				int EIGHT= BaseGlobals.MultiAdjust(7, true, true);
				int TEN= BaseGlobals.MultiAdjust(10, true, true);
				int ELEVEN= BaseGlobals.MultiAdjust(12, true, true);

				_markerPt= value;
				// Y is forced back to the marker row, so only the x of the given point counts.
				_markerPt.Y= Height/2 + EIGHT;

				// convert into percentage
				_progress.Percentage= ((_markerPt.X - EIGHT)*100)/BaseGlobals.MultiAdjust(_progress.Width, true, true);
				
				Invalidate(new Rectangle(0, _markerPt.Y - ELEVEN, Width, TEN));
				Update();
			}
		}

		#endregion // Properties

		#region "Overridden Methods"

		protected override void OnPaintBackground(PaintEventArgs e) 
		{
			// do not allow background to get painted
			// we're doing it all in OnPaint
		}

		protected override void OnPaint(PaintEventArgs e) 
		{
			// Drawing into an off-screen bitmap one scaled pixel larger than the control lets the
			// screen receive a single DrawImage call.
			Bitmap bmp= new Bitmap(Width + BaseGlobals.MultiAdjust(1, true, true) , Height + BaseGlobals.MultiAdjust(1, true, true));
			Graphics myGraphics = Graphics.FromImage(bmp);
			myGraphics.Clear(Color.White);

			int marginAdjust= BaseGlobals.MultiAdjust(10, true, true);
			int margin;

			// if min height is greater than twice the preferred margin, then
			// adjust the margin accordingly to make it look nice
			if(Height > BaseGlobals.MultiAdjust(33, true, true)) // margin*2 + sliderHeight= height
			{
				// figure out by a simple equation
				marginAdjust= (Height - BaseGlobals.MultiAdjust(33, true, true))/2;
			}

			// Converted back to unscaled units, like the x of 8 the bar is drawn at. At a factor
			// of 1, a Height of 53 gives (53 - 33)/2 = 10, and any Height up to 33 keeps 10.
			margin= (int) (marginAdjust/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor));

			// draw slider bar
			Bitmap bar = _progress.AsImage;
			BaseGlobals.DrawImage(myGraphics, bar, 8, margin, false);
			bar.Dispose();

			// draw the marker
			DrawMarker(myGraphics);

			// draw values
			int adjVal = BaseGlobals.MultiAdjust(-1, true, true);
			// From here margin is the offset for copying the bitmap: one scaled pixel up and left,
			// or none on the full framework.
			margin = adjVal;

			if (BaseGlobals.FullFramework)
			{
				margin = 0;
				adjVal = 0;
			}

			DrawVals(myGraphics);

			e.Graphics.DrawImage(bmp, adjVal, margin);

			myGraphics.Dispose();
			bmp.Dispose();
		}

		protected override void OnMouseDown(MouseEventArgs e) 
		{
			if(e.Button == MouseButtons.Left)
			{
				int EIGHT= BaseGlobals.MultiAdjust(8, true, true);
				int TEN= BaseGlobals.MultiAdjust(10, true, true);
				int SIXTEEN= BaseGlobals.MultiAdjust(16, true, true);

				// The hit box spans the scaled 8 on each side of the apex and the scaled 10 below
				// it, covering the drawn triangle.
				if(e.X >= (_markerPt.X - EIGHT) && e.X <= (_markerPt.X + EIGHT) &&
					e.Y >= _markerPt.Y && e.Y <= (_markerPt.Y + TEN))
				{
					// Only sets the drag flag and repaints; DrawMarker then uses the highlight
					// colours.
					_mouseDown= true;

					Invalidate(new Rectangle(_markerPt.X - EIGHT, _markerPt.Y, SIXTEEN, SIXTEEN));
					Update();
				}
			}
		}

		protected override void OnMouseMove(MouseEventArgs e) 
		{
			if(e.Button == MouseButtons.Left && _mouseDown)
			{
				int xPt;
				int yPt;
				int EIGHT= BaseGlobals.MultiAdjust(8, true, true);
				int TEN= BaseGlobals.MultiAdjust(10, true, true);
				int ELEVEN= BaseGlobals.MultiAdjust(12, true, true);

				xPt= e.X;
				yPt= e.Y;

				// Clamped so the apex stays at least the scaled 8 inside each edge.
				if(xPt < EIGHT)
					xPt= EIGHT;

				if(xPt > (Width - EIGHT))
					xPt= Width - EIGHT;

				// Uses the percentage from before this move. The first pointer x seen at
				// LowerLimit is kept, and while the value stays there, moves further left are
				// dropped; UpperLimit below works the same way to the right.
				if(_progress.Percentage == _progress.LowerLimit)
				{
					if(!_minMarker)
					{
						// user just reached the lower limit, so save the point
						_minMarker= true;
						_minMarkerPt= new Point(xPt, yPt);
					}
				}
				else
					_minMarker= false;

				if(_minMarker && _minMarkerPt.X > xPt)
					return;

				if(_progress.Percentage == _progress.UpperLimit)
				{
					if(!_maxMarker)
					{
						// user just reached the upper limit, so save the point
						_maxMarker= true;
						_maxMarkerPt= new Point(xPt, yPt);
					}
				}
				else
					_maxMarker= false;

				if(_maxMarker && _maxMarkerPt.X < xPt)
					return;

				// Goes through the MarkerPt setter, which recomputes the percentage that
				// SliderMoved then reports.
				MarkerPt= new Point(xPt, yPt);

				Invalidate(new Rectangle(0, _markerPt.Y - ELEVEN, Width, _markerPt.Y + TEN));
				Update();

				// notify event listener
				if(SliderMoved != null)
					SliderMoved(_progress.Percentage);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e) 
		{
			if(_mouseDown) 
			{
				int TEN= BaseGlobals.MultiAdjust(10, true, true);
				int TWENTY= BaseGlobals.MultiAdjust(20, true, true);

				_mouseDown= false;

				// Repaints the marker area so the marker returns to its normal colours.
				Invalidate(new Rectangle(_markerPt.X - TEN, _markerPt.Y, TWENTY, TEN));
				Update();
			}
		}

		#endregion // Overridden Methods

		#region "Helpers"

		private void DrawMarker(Graphics g)
		{
			Color fillColor= Color.Blue;
			Color lineColor= Color.FromArgb(13, 134,255);
			Color dotColor= Color.FromArgb(0, 255, 255);

			// highlight color
			if(_mouseDown) 
			{
				fillColor= Color.FromArgb(216, 173, 86);
				lineColor= Color.FromArgb(242, 210, 85);
				dotColor= Color.FromArgb(255, 255, 0);
			}

			// The marker point is in scaled pixels; dividing returns it to the unscaled units the
			// drawing calls below are given.
			int x= (int) (_markerPt.X/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor));
			int y= (int) (_markerPt.Y/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor));

			// draw marker
			FPoint[] ptsArr;
			// A triangle 16 wide and 8 tall, with its apex at the marker point and pointing up.
			ptsArr= new FPoint[]{new FPoint(x,y), 
								 new FPoint(x-8,y+8), 
								 new FPoint(x+8,y+8)};

			// outer rim
			BaseGlobals.FillPolygon(g, fillColor, ptsArr, false);
			BaseGlobals.DrawPolygon(g, Color.Black, ptsArr, false); // border

			// outline
			ptsArr= new FPoint[]{new FPoint(x, y+2), 
								 new FPoint(x-4,y+6), 
								 new FPoint(x+4,y+6)};
					  
			BaseGlobals.DrawPolygon(g, lineColor, ptsArr, false); // border

			// third tone
			BaseGlobals.DrawLine(g, Color.White, x-1, y+3, x-3, y+5, false);
			BaseGlobals.DrawLine(g, Color.White, x, y+3, x-2, y+5, false);

			// dot
			BaseGlobals.DrawLine(g, dotColor, x-1, y+5, x+2, y+5, false);
			BaseGlobals.DrawLine(g, dotColor, x, y+4, x+1, y+4, false);
		}

		private void DrawVals(Graphics g)
		{
			Font smallFont;

			// have any markers
			if(_markers > 0)
			{
				smallFont= new Font("Tahoma", 7, FontStyle.Regular);

				// no vals array
				if(_valsArr == null || _valsArr.Length < 2)
					return;

				int valsNum= _valsArr.Length;

				// Spacing is the integer quotient of the unscaled track width by the number of
				// gaps. A track of 84 with 5 values gives 21, so labels center on x 8, 29, 50, 71
				// and 92, and ticks sit halfway between them at 18, 39, 60 and 81.
				int markerInt= (int) (_progress.Width/(valsNum-1) + 0.5f);

				for(int i= 0; i < valsNum; ++i)
				{
					string valStr= _valsArr[i].ToString();

					int x= markerInt*i + 8;

					// subtract exact text width
					x-= (int) (g.MeasureString(valStr, smallFont).Width/2f + 0.5f);

					// Labels start one unit above the top, or at 0 on the full framework, and the
					// ticks run from 4 to 8 below that.
					int yyy = -1;
					if(BaseGlobals.FullFramework)
					{
						yyy = 0;
					}

					BaseGlobals.DrawString(g, valStr, smallFont, Color.Black, x + 1, yyy, false);

					// draw marker
					if(i < valsNum - 1)
					{
						x= markerInt*i + 8 + markerInt/2;
						BaseGlobals.DrawLine(g, Color.Black, x, yyy + 4, x, yyy + 8, false);
					}
				}
			}
		}

		#endregion // Helpers
	}

	#endregion

}
