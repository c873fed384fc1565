/*
 * Draws a dialog-style panel by rendering its border, optional close box and title bar into an
 * off-screen bitmap in OnPaintBackground, which OnPaint then copies to the screen. A press inside
 * XRect arms the close box, and releasing inside it raises DlgBoxEventNotice with xClick and may
 * call Close. A press elsewhere starts a drag that either moves the control or is reported through
 * DragDlg, depending on DragAbility. Close notifies listeners and then disposes or hides the box
 * according to DisposeOnClose. Mouse down and up events are forwarded to the child label
 * collection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using LorvoRa.Time;
using Timer = LorvoRa.Time.Timer;

namespace LorvoRa
{
	public class BaseDlgBox : Control
	{
		#region Constructors
		
		/// <summary>
		/// The 50x50 bitmap is a placeholder that is replaced once Width or Height is set to a
		/// different size.
		/// </summary>
		public BaseDlgBox()
		{
			_dispose = true;
			ShowSIP(false);
			BackColor = Color.White;
			_useCloseBtn = true;
			_bitmap = new Bitmap(50, 50);
			_paintBackgroundFirst = true;
			_showTitleBar = false;
			
			_mouseDown = false;
			_mousePoint = new Point(0,0);
			_mouseMoveCnt = 0;
			_dragability = DragState.overridden;
			BorderAdjustments();

			_labels = new BaseLabelCollection(this);
			Controls.Add(_labels);
		}

		/// <summary>
		/// Starts a timer that hides the box when the interval expires (see TimerIntervalExpired).
		/// </summary>
		public BaseDlgBox(int interval)
		{
			_dispose = true;
			ShowSIP(false);
			BackColor = Color.White;
			_useCloseBtn = true;
			
			_timer = new Timer();
			_timer.IntervalExpired += new Timer.TimerEvent(TimerIntervalExpired);
			_timer.Interval = interval;
			_timer.Go();

			_mouseMoveCnt = 0;
			_dragability = DragState.overridden;
			BorderAdjustments();

			_labels = new BaseLabelCollection();
			Controls.Add(_labels);
		}
		#endregion

		#region Fields

		/// <summary>
		/// True from a press inside XRect until the next release, and selects the highlighted
		/// close-box colours while set.
		/// </summary>
		bool _closeMouseDown;
		bool _useCloseBtn;

		Timer _timer;
		
		public event DlgBoxEvent DlgBoxEventNotice;
		public event DlgBoxMouseEvent DragDlg;

		/// <summary>
		/// Off-screen drawing surface that is kept at the control's pixel size by the Width and
		/// Height setters.
		/// </summary>
		protected Bitmap _bitmap;
		/// <summary>
		/// When false, OnPaintBackground still renders into the bitmap but draws nothing to the
		/// screen, and only OnPaint copies it.
		/// </summary>
		bool _paintBackgroundFirst;
		bool _showTitleBar;
		/// <summary>
		/// Chooses between Dispose and Hide in Close.
		/// </summary>
		bool _dispose;

		string _title;

		protected BaseLabelCollection _labels;

		#endregion

		#region Properties

		public bool UseCloseBtn
		{
			get
			{
				return _useCloseBtn;
			}
			set
			{
				_useCloseBtn = value;
			}
		}

		#region DragAbility
			/// <summary>
			/// _mousePoint is the client-space press position. _mouseMoveCnt is not reset on press,
			/// and only every fifth qualifying move event is applied (counts 0 to 3 just
			/// increment).
			/// </summary>
			bool _mouseDown;
			Point _mousePoint;
			int _mouseMoveCnt;
			DragState _dragability;
		
			public DragState DragAbility
			{
				set
				{
					_dragability = value;
				}
				get
				{
					return _dragability;
				}
			}
		#endregion DragAbility
		#region Background Painting

			
			public bool PaintBackgroundFirst
			{
				set
				{
					_paintBackgroundFirst = value;
				}
				get
				{
					return _paintBackgroundFirst;
				}
			}
		#endregion Background Painting
		#region TitleBar
			
			public bool ShowTitleBar
			{
				set
				{
					_showTitleBar = value;
				}
				get
				{
					return _showTitleBar;
				}
			}
			
			public string Title
			{
				set
				{
					_title = value;
				}
				get
				{
					return _title;
				}
			}
		#endregion TitleBar
		#region Border

			DlgBorderStyle _border;
			Color _borderColor;

			#region Properties

			/// <summary>
			/// Re-runs BorderAdjustments, so standard forces the navy border colour and single
			/// turns the title bar off.
			/// </summary>
			public DlgBorderStyle BorderStyle
			{
				set
				{
					_border = value;
					BorderAdjustments();
				}
				get
				{
					return _border;
				}
			}

			public Color BorderColor
			{
				set
				{
					_borderColor = value;
				}
				get
				{
					return _borderColor;
				}
			}
			
			/// <summary>
			/// Forces a non-positive height up to 10 so the bitmap can be created. For example,
			/// Width=200 with Height 0 yields a 200x10 bitmap. The bitmap is reallocated, losing
			/// its drawing, only when its width differs.
			/// </summary>
			public new int Width
			{
				set
				{
					base.Width = value;
					if(base.Height <= 0) base.Height = 10;
					if(_bitmap == null || _bitmap.Width != value)
					{
						if(_bitmap != null) _bitmap.Dispose();
						_bitmap = new Bitmap(base.Width, base.Height);
					}
				}
				get
				{
					return base.Width;
				}
			}

			public new int Height
			{
				set
				{
					base.Height = value;
					if(_bitmap == null || _bitmap.Height != value)
					{
						if(_bitmap != null) _bitmap.Dispose();
						_bitmap = new Bitmap(base.Width, base.Height);
					}
				}
				get
				{
					return base.Height;
				}
			}

			/// <summary>
			/// Sets width before height, so the bitmap may be reallocated twice.
			/// </summary>
			public new Size Size
			{
				set
				{
					Width = value.Width;
					Height = value.Height;
				}
				get
				{
					return base.Size;
				}
			}
			#endregion
		#endregion Border

		public bool DisposeOnClose
		{
			get
			{
				return _dispose;
			}
			set
			{
				_dispose = value;
			}
		}


		#endregion

		/// <summary>
		/// Listener exceptions and Dispose or Hide failures are all swallowed. The close notice
		/// always goes out before the box disappears.
		/// </summary>
		public virtual void Close()
		{
			try
			{
				if(DlgBoxEventNotice != null)
				{
					try
					{
						DlgBoxEventNotice(this, DlgBoxResult.close);
					}
					catch{}
				}
				if(_dispose)
				{
					try
					{	
						Dispose();			
					}catch{}
				}
				else
				{
					try{Hide();}catch{}
				}
			}
			catch{}
		}

		#region OnResize

		/// <summary>
		/// Reapplying border rules here means that, for the standard style, any BorderColor set
		/// earlier is reset to navy on every resize.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			BorderAdjustments();
			base.OnResize (e);
		}
		#endregion OnResize

		#region Paint

		private void BorderAdjustments()
		{
			if(_border == DlgBorderStyle.standard)
			{
				_borderColor = Color.FromArgb(0,0,128);
			}
			else
			{
				if(_border == DlgBorderStyle.single)
				{
					_showTitleBar = false;
				}
			}
		}

		/// <summary>
		/// Works in logical units: the bitmap size is divided by ZoomFactor*DpiFactor, so a
		/// 480-pixel bitmap at a combined factor of 2 gives Width 240. These locals shadow the
		/// Width and Height properties. The whole bitmap is cleared and redrawn on each call.
		/// </summary>
		protected override void OnPaintBackground (PaintEventArgs e)
		{
			double dZoom = BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor;
			int Width = (int)((float)_bitmap.Width/dZoom);
			int Height = (int)((float)_bitmap.Height/dZoom);

			Graphics g = Graphics.FromImage(_bitmap);
			g.Clear(BackColor);

			// main border
			BaseGlobals.DrawRectangle(g, _borderColor, 0, 0, Width, Height, false);
			

			// embossed border
			if(_border == DlgBorderStyle.standard)
			{
				// Four nested rectangles, each inset one unit further, form the embossed edge
				// inside the main border.
				BaseGlobals.DrawRectangle(g, Color.FromArgb(128,128,128), 1, 1, Width-2, Height-2, false);
				BaseGlobals.DrawRectangle(g, Color.FromArgb(192,192,192), 2, 2, Width-4, Height-4, false);
				BaseGlobals.DrawRectangle(g, Color.FromArgb(250,247,175), 3, 3, Width-6, Height-6, false);
				BaseGlobals.DrawRectangle(g, Color.FromArgb(250,247,175), 4, 4, Width-8, Height-8, false);
			}

			// panel close button
			if(_useCloseBtn)
			{
				Color X, Y;
				X = Color.FromArgb(0,0,128);
				Y = Color.White;
				if(_closeMouseDown)
				{
					X = Color.Yellow;
					Y = Color.Black;
				}

				// The single style places a smaller close box tighter to the corner. Each diagonal
				// of the X is drawn as two adjacent lines, which makes it two units thick.
				if(_border == DlgBorderStyle.single)
				{
					BaseGlobals.FillRectangle(g, X, Width-12, 1, 11, 10, false);

					BaseGlobals.DrawLine(g, Y, Width-10, 3, Width-5, 8, false);
					BaseGlobals.DrawLine(g, Y, Width-9, 3, Width-4, 8, false);
					BaseGlobals.DrawLine(g, Y, Width-4, 3, Width-9, 8, false);
					BaseGlobals.DrawLine(g, Y, Width-5, 3, Width-10, 8, false);
				}
				else
				{
					BaseGlobals.FillRectangle(g, X, Width-17, 4, 13, 12, false);

					BaseGlobals.DrawLine(g, Y, Width-14, 7, Width-9, 12, false);
					BaseGlobals.DrawLine(g, Y, Width-13, 7, Width-8, 12, false);
					BaseGlobals.DrawLine(g, Y, Width-8, 7, Width-13, 12, false);
					BaseGlobals.DrawLine(g, Y, Width-9, 7, Width-14, 12, false);
				}
			}

			// panel title area
			if(_showTitleBar)
			{
				// Leaves 20 units at the right for the close box, and a 2-unit band underneath
				// closes off the title strip.
				BaseGlobals.FillRectangle(g, Color.FromArgb(255,255,170),3, 3, Width-20, 13, false);
				BaseGlobals.FillRectangle(g, Color.FromArgb(255,255,170), 3, 16, Width-6, 2, false);

				BaseGlobals.DrawString(g, _title, 8, Color.Black, 4, 3, false);
			}

			if(_paintBackgroundFirst)
			{
				e.Graphics.DrawImage(_bitmap, 0, 0);
			}

			g.Dispose();
		}

		/// <summary>
		/// Copies the bitmap unscaled at the origin.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.DrawImage(_bitmap, 0, 0);
		}
		#endregion Paint
		#region Close Box (in Paint)

		#region Properties

		/// <summary>
		/// The close box's hit area in client pixels: a 16x16 logical box, 4 units down (1 for
		/// single), scaled by BaseGlobals. X is then recomputed from the right edge, so the initial
		/// x value is overwritten.
		/// </summary>
		public Rectangle XRect
		{
			get
			{
				int adjust = 4;
				if(_border == DlgBorderStyle.single)
				{
					adjust = 1;
				}
				
				Rectangle r = BaseGlobals.Zoom(BaseGlobals.DpiAdjust(299, adjust, 16, 16));
				r.X = Width - r.Width - BaseGlobals.Zoom(BaseGlobals.DpiAdjust(adjust));

				return r;
			}
		}
	
		#endregion

		#endregion Close Box (in Paint)

		#region Mouse Events

		/// <summary>
		/// A press on XRect while the close button is disabled returns early, skipping base
		/// handling and label forwarding. A press on an enabled close box does not start a drag.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			Focus();
			BringToFront();
			ShowSIP(false);

			_closeMouseDown = false;
			if(XRect.Contains(e.X, e.Y))
			{
				if(!_useCloseBtn) return;
				_closeMouseDown = true;
				Invalidate(XRect);
				Update();
			}
			else 
			{
				_mouseDown = true;
				_mousePoint = new Point(e.X, e.Y);
			}

			base.OnMouseDown (e);
			_labels.LabelMouseDown(e, 0);
		}
		
		/// <summary>
		/// The sign-handling branches amount to e - _mousePoint. For example, a press at (10,10)
		/// and an applied move at (15,8) give X=5 and Y=-2.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if(_mouseDown && e.Button == MouseButtons.Left)
			{
				int X = 0, Y = 0;

				if(_mouseMoveCnt > 3)
				{
					_mouseMoveCnt = 0;

					if(e.X > _mousePoint.X)
					{
						X = e.X - _mousePoint.X;
					}
					else
						if(_mousePoint.X > e.X)
					{
						X = _mousePoint.X - e.X;
						X = -X;
					}

					if(e.Y > _mousePoint.Y)
					{
						Y = e.Y - _mousePoint.Y;
					}
					else
						if(_mousePoint.Y > e.Y)
					{
						Y = _mousePoint.Y - e.Y;
						Y = -Y;
					}

					// Overridden with a handler only reports the delta, and the box stays put.
					// Enabled moves it. Disabled, or overridden without a handler, does nothing.
					if(DragAbility == DragState.overridden && DragDlg != null)
					{
						DragDlg(this, X,Y);
					}
					else
					{
						if(DragAbility == DragState.enabled)
						{
							Left = Left + X;
							Top = Top + Y;
						}
					}
				}
				else
				{
					_mouseMoveCnt++;
				}
			}

			base.OnMouseMove (e);
			
		}
		
		/// <summary>
		/// Releasing inside XRect with a handler raises xClick and closes only off the full
		/// framework, so on the full framework the box stays unless the handler closes it. Without
		/// a handler it closes directly. Close then also sends a close notice, and the early
		/// returns skip label forwarding.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if(_closeMouseDown)
			{
				_closeMouseDown = false;
				Invalidate(XRect);
				Update();

				if(XRect.Contains(e.X, e.Y))
				{
					if(DlgBoxEventNotice != null)
					{
						DlgBoxEventNotice(this, DlgBoxResult.xClick);
						if(!BaseGlobals.FullFramework)
						{
							Close();
							return;
						}
					}
					else
					{
						base.OnMouseUp (e);
						Close();
						return;
					}
				}
			}
			else if(_mouseDown)
			{
				_mouseDown = false;
			}
			
			base.OnMouseUp (e);
			_labels.LabelMouseUp(e, 0);
		}
		#endregion Mouse Events

		#region SIP

		[DllImport("coredll.dll")]
		protected static extern bool SipShowIM(int dwFlag);

		/// <summary>
		/// Does nothing on the full framework. Otherwise it passes 1 to show the input panel or 0
		/// to hide it.
		/// </summary>
		public void ShowSIP(bool show)
		{
			if(!BaseGlobals.FullFramework)
			{
				if(show)
				{
					SipShowIM(1);
				}
				else
				{
					SipShowIM(0);
				}				
			}
		}

		#endregion

		#region Timer

		/// <summary>
		/// Stopping first makes the timer hide the box only once. Hide skips the close notice and
		/// disposal.
		/// </summary>
		private void TimerIntervalExpired()
		{
			_timer.Stop();
			Hide();
		}

		#endregion

		#region Labels

		protected void AddLabel(CALDAVIOBaseLabel label)
		{
			_labels.Add(label);
		}

		protected void RemoveAllLabels()
		{
			_labels.RemoveAll();
		}
		#endregion

		#region Delegates

		public delegate void DlgBoxEvent(object sender, DlgBoxResult result);
		public delegate void DlgBoxMouseEvent(object sender, int x, int y);

		#endregion

		#region Enums

		public enum DlgBorderStyle
		{
			standard,
			single
		}
		
		public enum DlgBoxResult
		{
			xClick,
			yesClick,
			noClick,
			close,
			ok,
			// The close box (X): PopupForm and the boxes' handlers read it as cancel.
			cancel = xClick,
			/// <summary>
			/// Aliases share values, so comparing against OK, Cancel, Close or CLOSED matches ok,
			/// xClick or close.
			/// </summary>
			OK = ok,
			Cancel = cancel,
			Close = close,
			CLOSED = close
		}

		public enum DragState
		{
			enabled,
			disabled,
			overridden,
			/// <summary>
			/// none and Off equal disabled, and Standard equals enabled.
			/// </summary>
			none = disabled,
			Off = disabled,
			Standard = enabled
		}

		/// <summary>
		/// MessageDlg styles by name; callers pass them cast to int.
		/// </summary>
		public enum DlgBoxType
		{
			OK = 4,
			YesNo = 3,
			/// <summary>
			/// Wait and Progress share a value, so they cannot be told apart once cast to int.
			/// </summary>
			Wait = 6,
			Progress = 6
		}
		#endregion
	}
}
