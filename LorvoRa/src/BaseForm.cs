using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;
using LorvoRa;
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;

namespace LorvoRa
{
	public class BaseForm : Form
	{
		[DllImport("coredll.dll")]

		protected static extern bool SipShowIM(int dwFlag);

		#region SIP API and structures
		[StructLayout(LayoutKind.Sequential)]
		public struct SIPINFO
		{
			public uint cbSize;
			public uint fdwFlags;
			public RECT rcVisibleDesktop;
			public RECT rcSipRect;
			public uint dwImDataSize;
			public IntPtr pvImData;
		}
		const int SW_HIDE = 0;
		const int SW_SHOW = 1;

		[DllImport("coredll.dll", SetLastError = true)]

		private static extern bool SipGetInfo(ref SIPINFO sip);

		[DllImport("coredll.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		[DllImport("coredll.dll", CharSet = CharSet.Auto)]
		private static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

		[DllImport("coredll.dll", CharSet = CharSet.Auto)]
		private static extern bool EnableWindow(IntPtr hwnd, bool enabled);

		[DllImport("aygshell.dll")]
		private static extern uint SHFullScreen(IntPtr hwndRequester, uint dwState);

		#endregion

		#region Local Member Variables
		private Graphics _g;
		protected Bitmap _bitmap;
		private int _width;
		private int _height;
		private Point _location;
		protected bool _closeMouseDown;
		private bool _dragable;
		protected bool _minimized;
		private bool _showTitleBar;
		protected bool _useCloseBtn;
		private Control _focus;
		public Form _originForm;
		protected Icon _iconCE;
		private Icon _closeWhiteIcon;
		private Icon _closeBlackIcon;
		private int _mouseMoveCnt;
		protected MainMenu _mainMenu;
		private Point _mousePoint;
		private string _title;
		protected BaseLabelCollection b;
		#endregion
		#region Public Properties
		public delegate void BaseFormPopupEvent(object sender);
		protected uint _screenModeMask;

		protected uint SHFS_SHOWTASKBAR, SHFS_HIDETASKBAR, SHFS_SHOWSIPBUTTON, SHFS_HIDESIPBUTTON, SHFS_SHOWSTARTICON, SHFS_HIDESTARTICON;

		private PopupForm _popupForm;
		public PopupForm BaseFormPopup { get { return _popupForm; } }
		public bool PopupVisible { get { return _popupForm.Visible; } set { _popupForm.Visible = value; } }
		public Point PopupLocation { get { return _popupForm.Location; } set { _popupForm.Location = value; } }
		/// <summary>
		/// The rectangle of the title bar
		/// </summary>
		public Rectangle TitleBarRect
		{
			get
			{
				return new Rectangle(0, 0, Width, BaseGlobals.ReferencePt.Y);
			}
		}
		/// <summary>
		/// The rectangle of the icon in the title bar
		/// </summary>
		public Rectangle IconRect
		{
			get
			{
				return BaseGlobals.Zoom(BaseGlobals.DpiAdjust(5, 5, 16, 16));
			}
		}
		/// <summary>
		/// The rectangle of the X (close) icon in the title bar
		/// </summary>
		public Rectangle XRect
		{
			get
			{
				Rectangle r = BaseGlobals.Zoom(BaseGlobals.DpiAdjust(Width-BaseGlobals.ReferencePt.X - 18, BaseGlobals.ReferencePt.X + 2, 16, 16));
				return r;
			}
		}
		/// <summary>
		/// Width of the Form
		/// </summary>
		public new int Width
		{
			set
			{
				_width = value;
				// _width keeps the logical value, while the real form size is scaled by DPI and
				// zoom. The offscreen bitmap is recreated only when the scaled width changes, and
				// the old one is disposed first.
				base.Width = BaseGlobals.Zoom(BaseGlobals.DpiAdjust(value));
				if (_bitmap == null || _bitmap.Width != base.Width)
				{
					if (_bitmap != null) _bitmap.Dispose();
					_bitmap = new Bitmap(base.Width, base.Height);
				}
			}
			get { return _width; }
		}
		/// <summary>
		/// Height of the Form
		/// </summary>
		public new int Height
		{
			set
			{
				_height = value;
				// Same as Width: logical height stored, scaled height applied, and the bitmap
				// rebuilt and the old one disposed only on a size change.
				base.Height = BaseGlobals.Zoom(BaseGlobals.DpiAdjust(value));
				if (_bitmap == null || _bitmap.Height != base.Height)
				{
					if (_bitmap != null) _bitmap.Dispose();
					_bitmap = new Bitmap(base.Width, base.Height);
				}
			}
			get { return _height; }
		}
		/// <summary>
		/// Size of the form
		/// </summary>
		public new Size Size
		{
			set
			{
				// Width is set before Height, so the bitmap may be rebuilt twice when both change.
				Width = value.Width;
				Height = value.Height;
			}
			get { return new Size(Width, Height); }
		}
		/// <summary>
		/// Size of the client area.
		/// </summary>
		public new Size ClientSize
		{
			get { return new Size(Width - BaseGlobals.ReferencePt.X * 2, Height - BaseGlobals.ReferencePt.X - BaseGlobals.ReferencePt.Y); }
		}

		public new Point Location
		{
			set
			{
				_location = value;
				// Windows adjustments
				if (BaseGlobals.FullFramework)		
				{
					// On the desktop the logical rectangle is kept centred on the scaled window:
					// the centre is computed from logical width/height, then the scaled window is
					// placed around it. On a device the form is always pinned at 0,0.
					Point centerpt = new Point(value.X + (_width / 2),value.Y + (_height / 2));					
					base.Location = new Point(centerpt.X - (base.Width/2),centerpt.Y - (base.Height/2));
				}
				else
					base.Location = new Point(0,0);
			}
			get { return _location; }
		}
		public new Point ActualLocation
		{
			set
			{
				base.Location=value;
				int x,y;
				Point p = base.Location;
				// Converts the on-screen position back to unscaled logical units by dividing out
				// zoom and DPI and rounding half up. Example: X=150 with zoom 1.0 and DPI 1.5
				// stores 100.
				x = (int)((float)p.X / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor) + .5);
				y = (int)((float)p.Y / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor) + .5);
				_location = new Point(x,y);
			}
			get { return base.Location; }
		}
		public new Rectangle ActualBounds
		{
			get
			{
				Rectangle rect = this.Bounds;
				rect.X=this.ActualLocation.X;
				rect.Y=this.ActualLocation.Y;
				return rect;
			}
		}
		public new Rectangle Bounds
		{			
			set 
			{
				Location=value.Location;
				Width=value.Width;
				Height=value.Height;
			}
			get 
			{
				Point pt = Location;
				return new Rectangle(pt.X,this.Location.Y,Width,Height);
			}
		}
		/// <summary>
		/// This property determines if the X (close) icon is visible in the title bar.
		/// </summary>
		public bool UseCloseBtn
		{
			set { _useCloseBtn = value; }
			get { return _useCloseBtn; }
		}
		public bool ShowTitleBar
		{
			set { _showTitleBar = value; }
			get { return _showTitleBar; }
		}
		public string Title
		{
			set { _title = value; }
			get { return _title; }
		}

		public Icon IconCE
		{
			set { _iconCE = value; }
			get { return _iconCE; }
		}
		#endregion

		#region Event Overrides
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Draw
			Color active = SystemColors.ActiveCaption;
			if (ShowTitleBar)
			{
				BaseGlobals.FillRectangle(e.Graphics, SystemColors.ActiveCaption, this.TitleBarRect, false);
				// Ten lines, each 10 darker per channel, shade the bottom 10 pixels of the title
				// bar into a gradient above the separator.
				for (int i = 0; i < 10; i++)
				{
					// Byte subtraction wraps instead of going negative, so a wrapped result is
					// larger than the original channel; the check clamps it to 0. Example: R=40,
					// i=5 gives 40-50 wrapping to 246, which is >40, so red becomes 0.
					byte red = (byte)(active.R - (byte)(10 * i));
					if (red > active.R) red = 0;

					byte green = (byte)(active.G - (byte)(10 * i));
					if (green > active.G) green = 0;

					byte blue = (byte)(active.B - (byte)(10 * i));
					if (blue > active.B) blue = 0;

					BaseGlobals.DrawLine(e.Graphics, Color.FromArgb(red, green, blue), this.TitleBarRect.X, (TitleBarRect.Bottom - 10) + i, this.TitleBarRect.Right, (TitleBarRect.Bottom - 10) + i, false);
				}
				// draw the form title
				BaseGlobals.DrawString(e.Graphics, Text, 8, SystemColors.ActiveCaptionText, 24, 5, false);
			}
			BaseGlobals.DrawRectangle(e.Graphics, Color.LightGray, 0, 0, Width, Height, false);
			BaseGlobals.DrawRectangle(e.Graphics, Color.White, 1, 1, Width - 2, Height - 2, false);
			BaseGlobals.DrawRectangle(e.Graphics, Color.LightGray, 2, 2, Width - 4, Height - 4, false);
			if (ShowTitleBar)
			{
				// draw the separator                                        
				BaseGlobals.DrawLine(e.Graphics, Color.Gray, BaseGlobals.ReferencePt.X, BaseGlobals.ReferencePt.Y, Width - BaseGlobals.ReferencePt.X - 1, BaseGlobals.ReferencePt.Y, false);
			}
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			// Draw the Icon
			if (ShowTitleBar)
				BaseGlobals.DrawIcon(e.Graphics, _iconCE, 5, 5, false);

			if (UseCloseBtn)
			{
				int xpos = Width;
				if (_closeMouseDown)
					BaseGlobals.DrawIcon(e.Graphics, _closeWhiteIcon, xpos - 21, 5, false);
				else
					BaseGlobals.DrawIcon(e.Graphics, _closeBlackIcon, xpos - 21, 5, false);
			}
			// Windows next
			base.OnPaint(e);
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Focus moves to the 1x1 dummy control first so that any editing control loses focus,
			// which lets the SIP and focused text boxes react before the tap is handled.
			_focus.Focus();
			Point p = new Point(e.X, e.Y);

			// Check for the X (close) icon
			Rectangle r = this.XRect;
			// Tapping the close icon only arms it and redraws it highlighted; the form closes in
			// OnMouseUp, and only if the release is also inside XRect.
			if (r.Contains(p))
			{
				_closeMouseDown = true;
				Invalidate(this.XRect);
				Update();
				return;
			}

			// Check for the title bar icon
			Rectangle r2 = BaseGlobals.MultiAdjust(IconRect, true, true, false);
			if (r2.Contains(p))
			{
				// Tapping the title-bar icon reveals the taskbar and start icon; any other tap
				// below hides them again before further handling.
				ShowTaskbar();
				ScreenMode(SHFS_SHOWTASKBAR | SHFS_HIDESIPBUTTON | SHFS_SHOWSTARTICON);
				return;
			}
			HideTaskbar();
			ScreenMode(SHFS_HIDETASKBAR | SHFS_HIDESIPBUTTON | SHFS_HIDESTARTICON);
			// Check for the title bar - THIS IS THE DRAG CHECK - all non special cases come here
			if (BaseGlobals.FullFramework)
			{
				Rectangle r3 = BaseGlobals.MultiAdjust(TitleBarRect, true, true, false);
				if (r3.Contains(p))
				{
					_dragable = true;
					_mousePoint = new Point(e.X, e.Y);
					return;
				}
			}
			// Taps not consumed above are passed to the label collection.
			b.LabelMouseDown(e, 0);
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (_dragable)
			{
				if (e.Button == MouseButtons.Left)
				{
					int sumx = 0;
					int sumy = 0;
					// Only every fifth move event while dragging actually repositions the window;
					// the counter resets to 0 after each move, which cuts redraw work on slow
					// devices.
					if (_mouseMoveCnt > 3)
					{
						_mouseMoveCnt = 0;
						// Both branches reduce to sumx = e.X - _mousePoint.X, a signed offset; for
						// example press at 10 and now at 4 gives -6.
						if (e.X > _mousePoint.X)
							sumx = e.X - _mousePoint.X;
						else if (_mousePoint.X >= e.X)
						{
							sumx = _mousePoint.X - e.X;
							sumx = 0 - sumx;
						}
						if (e.Y > _mousePoint.Y)
							sumy = e.Y - _mousePoint.Y;
						else if (_mousePoint.Y >= e.Y)
						{
							sumy = _mousePoint.Y - e.Y;
							sumy = 0 - sumy;
						}
						// The delta is measured from the press point in client coordinates;
						// because the window itself moves, the same client-relative offset keeps
						// the title bar under the stylus.
						this.ActualLocation = new Point(Left + sumx, Top + sumy);
					}
					else
						_mouseMoveCnt++;
				}
			}
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			_dragable = false;
			Point p = new Point(e.X, e.Y);

			// Check for the X (close) icon
			if (_closeMouseDown)
			{
				_closeMouseDown = false;
				Invalidate(this.XRect);
				Update();
				Rectangle r = this.XRect;
				if (r.Contains(p))
				{
					this.Close();
					return;
				}
			}
			else
				b.LabelMouseUp(e, 0);
		}
		protected override void OnLoad(EventArgs e)
		{
			// Create the offscreen bitmap
			if (_bitmap == null)
				_bitmap = new Bitmap((int)((float)ClientRectangle.Width / BaseGlobals.ZoomFactor + .5), (int)((float)ClientRectangle.Width / BaseGlobals.ZoomFactor + .5));
			// The screen mode is reapplied on load and on every activation because other windows
			// can change the taskbar and SIP state while this form is in the background.
			ScreenMode(_screenModeMask);
			base.OnLoad(e);
		}
		protected override void OnActivated(EventArgs e)
		{
			ScreenMode(_screenModeMask);
			base.OnActivated(e);
		}
		protected override void OnGotFocus(EventArgs e)
		{
			// Windows first
			base.OnGotFocus(e);
		}
		protected override void OnLostFocus(EventArgs e)
		{
			// Windows first
			base.OnLostFocus(e);
		}
		protected override void OnClosed(EventArgs e)
		{
			// Windows first
			base.OnClosed(e);
		}
		/// <summary>
		/// Determines if the SIP (keyboard) in on the screen.
		/// </summary>
		public bool IsSIPVisible()
		{
			if (!BaseGlobals.FullFramework)
			{
				SIPINFO sipInfo = new SIPINFO();         // SIP info structure
				// cbSize must hold the struct size before SipGetInfo is called; the other fields
				// start at zero.
				sipInfo.cbSize = (uint)(Marshal.SizeOf(sipInfo));
				sipInfo.dwImDataSize = 0;
				sipInfo.pvImData = System.IntPtr.Zero;
				sipInfo.rcSipRect.left = 0;
				sipInfo.rcSipRect.top = 0;
				sipInfo.rcSipRect.right = 0;
				sipInfo.rcSipRect.bottom = 0;
				sipInfo.rcVisibleDesktop.left = 0;
				sipInfo.rcVisibleDesktop.top = 0;
				sipInfo.rcVisibleDesktop.right = 0;
				sipInfo.rcVisibleDesktop.bottom = 0;
				sipInfo.fdwFlags = 0;
				Marshal.GetLastWin32Error();
				SipGetInfo(ref sipInfo);
				Marshal.GetLastWin32Error();
				// A visible SIP is reported for flag values 1, 3 and 5; any other value, including
				// 0 when the call fails, counts as hidden. On the desktop this always returns
				// false.
				if (sipInfo.fdwFlags == 1 || sipInfo.fdwFlags == 3 || sipInfo.fdwFlags == 5)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Show or hide the SIP (keyboard)
		/// </summary>
		public void ShowSIP(bool show)
		{
			if (!BaseGlobals.FullFramework)
			{
				if (show)
				{
					SipShowIM(SW_SHOW);
				}
				else
				{
					SipShowIM(SW_HIDE);
				}
			}
		}
		/// <summary>
		/// Windows Mobile 5 functions for hiding taskbar and buttons.
		/// </summary>
		protected void ScreenMode(uint mask)
		{
			if (!BaseGlobals.FullFramework)
			{
				// Briefly taking mouse capture and reading GetCapture yields this window's native
				// handle for SHFullScreen.
				Capture = true;
				IntPtr handle = GetCapture();
				Capture = false;
				SHFullScreen(handle, mask);
			}
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// Draw a string. Adjust for the extra 3 pixels on SSMCE.
		/// </summary>
		public void DrawString(Graphics g, string str, Font font, Color color, float x, float y)
		{
			// Adjust
			x += BaseGlobals.ReferencePt.X;
			y += BaseGlobals.ReferencePt.Y;
			// Draw
			Brush b = new SolidBrush(color);
			g.DrawString(str, font, b, x, y);
			b.Dispose();
		}
		/// <summary>
		/// Draw a line. Adjust for the extra 3 pixels on SSMCE.
		/// </summary>
		public void DrawLine(Graphics g, Color color, int xstart, int ystart, int xend, int yend)
		{
			//Adjust
			xstart += BaseGlobals.ReferencePt.X;
			xend += BaseGlobals.ReferencePt.X;
			ystart += BaseGlobals.ReferencePt.Y;
			yend += BaseGlobals.ReferencePt.Y;
			// Draw
			Pen p = new Pen(color);
			g.DrawLine(p, xstart, ystart, xend, yend);
			p.Dispose();
		}
		public void DrawIcon(Graphics g, Icon icon, int x, int y)
		{
			//Adjust
			x += BaseGlobals.ReferencePt.X;
			y += BaseGlobals.ReferencePt.Y;
			g.DrawIcon(icon, x, y);
		}
		public void DrawImage(Graphics g, Image image, int x, int y)
		{
			//Adjust
			x += BaseGlobals.ReferencePt.X;
			y += BaseGlobals.ReferencePt.Y;
			g.DrawImage(image, x, y);
		}
		public void DrawRectangle(Graphics g, Color color, int x, int y, int w, int h)
		{
			//Adjust
			x += BaseGlobals.ReferencePt.X;
			y += BaseGlobals.ReferencePt.Y;
			//Draw
			Pen p = new Pen(color);
			g.DrawRectangle(p, x, y, w, h);
			p.Dispose();
		}
		public void DrawPolygon(Graphics g, Color color, Point[] points)
		{
			//Adjust
			for (int i = 0; i < points.Length; i++)
			{
				int x = points[i].X + BaseGlobals.ReferencePt.X;
				int y = points[i].Y + BaseGlobals.ReferencePt.Y;
				points[i] = new Point(x, y);
			}
			// Draw
			Pen p = new Pen(color);
			g.DrawPolygon(p, points);
			p.Dispose();
		}
		public void FillRectangle(Graphics g, Color color, int x, int y, int w, int h)
		{
			//Adjust
			x += BaseGlobals.ReferencePt.X;
			y += BaseGlobals.ReferencePt.Y;
			//Draw
			Brush b = new SolidBrush(color);
			g.FillRectangle(b, x, y, w, h);
			b.Dispose();
		}
		public void FillPolygon(Graphics g, Color color, Point[] points)
		{
			//Adjust
			for (int i = 0; i < points.Length; i++)
			{
				int x = points[i].X + BaseGlobals.ReferencePt.X;
				int y = points[i].Y + BaseGlobals.ReferencePt.Y;
				points[i].X = x;
				points[i].Y = y;
			}
			// Draw
			Brush b = new SolidBrush(color);
			g.FillPolygon(b, points);
			b.Dispose();
		}
		/// <summary>
		/// These convert between form coordinates and coordinates offset by ReferencePt; the two
		/// directions are exact inverses.
		/// </summary>
		public Point PtToSSMCEClient(Point p)
		{
			p.X = p.X - BaseGlobals.ReferencePt.X;
			p.Y = p.Y - BaseGlobals.ReferencePt.Y;
			return p;
		}
		public void PtToSSMCEClient(ref int x, ref int y)
		{
			x = x - BaseGlobals.ReferencePt.X;
			y = y - BaseGlobals.ReferencePt.Y;
		}
		public Point SSMCEClientToPt(Point p)
		{
			p.X = p.X + BaseGlobals.ReferencePt.X;
			p.Y = p.Y + BaseGlobals.ReferencePt.Y;
			return p;
		}
		public void SSMCEClientToPt(ref int x, ref int y)
		{
			x = x + BaseGlobals.ReferencePt.X;
			y = y + BaseGlobals.ReferencePt.Y;
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// When an earlier handler has already cancelled the close, the origin form is not
			// shown again.
			if (e.Cancel) return;
			// The form that opened this one is shown and brought forward again when this one
			// closes.
			if (_originForm != null)
			{
				_originForm.Show();
				_originForm.BringToFront();
			}
			// Windows first
			base.OnClosing(e);
		}

		/// <summary>
		/// Creates an owner-drawn, modless popup window using a BaseDlgBox as its content.
		/// The Icon for the new form will be the same as the current form.
		/// The new form will appear in the center of the current form.
		/// BaseDlgBox on BaseForm BaseForms do not accept Controls and Components dragged
		/// and dropped onto them in the Design mode in Visual Studio .NET.
		/// They need to be added programmatically.
		/// The modal form will appear sizable, but will snap back to the proper size.
		/// </summary>
		public void CreatePopup(	BaseDlgBox dlg, string title, bool isModal	)
		{
			// Only one popup exists per form; any previous one is disposed before a new one is
			// created.
			if (_popupForm != null)
			{
				_popupForm.Dispose();
				_popupForm = null;
			}
			// The dialog is kept alive past the popup closing so the caller can still read its
			// contents.
			dlg.DisposeOnClose = false;
			_popupForm = new PopupForm(	dlg, this	);
			_popupForm.Icon = base.Icon;
			_popupForm.Text = title;
			if (isModal)
			{
				// ShowDialog blocks until the popup closes; BringToFront then runs on a popup that
				// is already closed.
				_popupForm.ShowDialog();
			}
			else
			{
				_popupForm.Show();
			}
			_popupForm.BringToFront();
		}
		/// <summary>
		/// Creates an owner-drawn, modless popup window using a BaseDlgBox as its content.
		/// The new form will appear in the center of the current form.
		/// BaseDlgBox on BaseForm BaseForms do not accept Controls and Components dragged
		/// and dropped onto them in the Design mode in Visual Studio .NET.
		/// They need to be added programmatically.
		/// The modal form will appear sizable, but will snap back to the proper size.
		/// </summary>
		public void CreatePopup(	BaseDlgBox dlg, string title, Icon icon, bool isModal	)
		{
			if (_popupForm != null)
			{
				_popupForm.Dispose();
				_popupForm = null;
			}			
			_popupForm = new PopupForm(	dlg,this	);
			_popupForm.Icon = icon;
			_popupForm.Text = title;
			dlg.DisposeOnClose = false;
			if (isModal)
			{
				_popupForm.ShowDialog();
			}
			else
			{
				_popupForm.Show();
			}
			_popupForm.BringToFront();
		}

		public void ShowTaskbar()
		{
			if (!BaseGlobals.FullFramework)
			{
				// The taskbar is shown or hidden only when BaseGlobals.TaskbarVisible is set, and
				// only on a device.
				if (BaseGlobals.TaskbarVisible)
				{
					IntPtr hTaskbar = FindWindow("HHTaskBar","");
					ShowWindow(hTaskbar,SW_SHOW);
					EnableWindow(hTaskbar,true);
				}
			}
		}
		public void HideTaskbar()
		{
			if (!BaseGlobals.FullFramework)
			{
				if (BaseGlobals.TaskbarVisible)
				{
					IntPtr hTaskbar = FindWindow("HHTaskBar","");
					ShowWindow(hTaskbar,SW_HIDE);
					EnableWindow(hTaskbar,false);
				}
			}
		}
		[DllImport("coredll.dll")]
		public static extern IntPtr GetCapture();
		#endregion

		#region Constructors
		public BaseForm(ref Form form, Point pos, bool startIcon, bool taskbar, bool sip)
		{
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;

			_originForm = form;

			// A 1x1 control at the origin gives taps a focus target that is not an input control.
			_focus = new Control();
			_focus.Bounds = new Rectangle(0, 0, 1, 1);
			_focus.BackColor = Color.LightGray;
			Controls.Add(_focus);
			ShowSIP(false);
			// Screen masks
			SHFS_SHOWTASKBAR = 0x1;
			SHFS_HIDETASKBAR = 0x2;
			SHFS_SHOWSIPBUTTON = 0x4;
			SHFS_HIDESIPBUTTON = 0x8;
			SHFS_SHOWSTARTICON = 0x10;
			SHFS_HIDESTARTICON = 0x20;

			// Setting certain flags is broken (in ssmce on windows) on SHFullScreen apparently
			//
			// SHFS_SHOWSTARTICON causes the SSMCE window to lose focus
			// SHFS_HIDESTARTICON causes the hour glass cursor and no response to mouse/stylus input
			// SHFS_SHOWSIPBUTTON causes the SIP button [keyboard icon] to appear (old top clock [now start menu apparently] still active)
			// SHFS_SHOWSIPBUTTON causes (if off keypad) to draw SIP button on top of top clock [why would this ever work]
			// SHFS_SHOWSIPBUTTON does nothing (if on keypad) for SIP button (old top clock [now start menu apparently] still active)
			// SHFS_SHOWTASKBAR causes the SSMCE window to lose focus
			// SHFS_SHOWTASKBAR causes the entire taskbar to appear
			// SHFS_SHOWTASKBAR causes (if off keypad) to draw taskbar smaller than taskbar on top of top clock

			// This taskbar thing does not work
			taskbar = false;

			// The mask always holds exactly one show-or-hide flag for the start icon, the taskbar
			// and the SIP button, so adding the values is the same as OR-ing them.
			_screenModeMask = 0;

			if (startIcon)
				_screenModeMask += SHFS_SHOWSTARTICON;
			else
				_screenModeMask += SHFS_HIDESTARTICON;

			if (taskbar)
				_screenModeMask += SHFS_SHOWTASKBAR;
			else
				_screenModeMask += SHFS_HIDETASKBAR;

			// If not Framework (meaning Device) AND the SIP button is requested
			if (sip == true && !BaseGlobals.FullFramework)
			{
				// On a device the SIP button needs a menu bar, so a MainMenu is created when the
				// button is requested.
				if (_mainMenu == null) _mainMenu = new MainMenu();
				_screenModeMask += SHFS_SHOWSIPBUTTON;
			}
			else
				_screenModeMask += SHFS_HIDESIPBUTTON;

			_minimized = false;
			_closeMouseDown = false;
			_useCloseBtn = true;
			_showTitleBar = false;
			_dragable = false;
			_mouseMoveCnt = 0;
			_mousePoint = new Point(0, 0);

			ControlBox = false;
			FormBorderStyle = FormBorderStyle.None;
			// The default size is 240x320 logical units, scaled by the Size setter.
			this.Size = new Size(240, 320);
			MaximizeBox = false;
			MinimizeBox = false;
			this.BackColor = SSMColors._FormBackground;
			Text = "Loading...";
			ShowSIP(false);

			Assembly asm = Assembly.GetExecutingAssembly();
			// Resource names are the assembly namespace plus the folder path; renaming the files
			// or folders makes GetManifestResourceStream return null.
			this.Icon = new Icon(asm.GetManifestResourceStream("LorvoRa.graphics.ssmce.ico"));

			string[] names = asm.GetManifestResourceNames();
			_iconCE = new Icon(asm.GetManifestResourceStream("LorvoRa.graphics.ssmceT.ico"), 16, 16);
			_closeWhiteIcon = new Icon(asm.GetManifestResourceStream("LorvoRa.graphics.closeWhite.ico"), 16, 16);
			_closeBlackIcon = new Icon(asm.GetManifestResourceStream("LorvoRa.graphics.closeBlack.ico"), 16, 16);

			_g = CreateGraphics();
			// On the desktop the window is placed at the given physical position; on a device it
			// always sits at 0,0.
			if (BaseGlobals.FullFramework)
				this.ActualLocation = pos;
			else
				this.Location = new Point(0, 0);
			b = new BaseLabelCollection();
			Controls.Add(b);
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		protected void AddLabel(CALDAVIOBaseLabel label)
		{
			b.Add(label);
		}

		protected void RemoveAllLabels()
		{
			b.RemoveAll();
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}
	}
}
