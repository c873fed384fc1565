using System;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.InteropServices;

namespace LorvoRa
{
    /// <summary>
    /// Borderless window that hosts a BaseDlgBox at its origin and closes when the box closes,
    /// cancels or is disposed.
    /// </summary>
    public class PopupForm : Form
	{
		public BaseDlgBox _control;
		Graphics _g;
		Form _parent;
		public struct SIPINFO 
		{
			public uint cbSize;
			public uint fdwFlags;
			public RECT rcVisibleDesktop;
			public RECT rcSipRect;
			public uint dwImDataSize;
			public IntPtr pvImData;
		}

		[DllImport("aygshell.dll")]
		private static extern uint SHFullScreen (IntPtr hwndRequester, uint dwState);
		[DllImport("coredll.dll")]
		public static extern IntPtr GetCapture();
		[DllImport("coredll.dll")]
		protected static extern bool SipShowIM(int dwFlag);

		protected uint SHFS_HIDETASKBAR;
 		protected uint SHFS_HIDESIPBUTTON;
		protected uint SHFS_HIDESTARTICON;

	    public PopupForm(BaseDlgBox dialog, BaseForm parent)
		{
    		// Creating graphics forces the window handle to exist before the properties below are
    		// set.
    		_g = this.CreateGraphics();
			_g.Dispose();
			//
			//unncessary attributes for popup keyboard windows
			ControlBox = false;
			BackColor = Color.White;
       		FormBorderStyle = FormBorderStyle.None;
			MaximizeBox = false;
			MinimizeBox = false;
			Assembly a = Assembly.GetExecutingAssembly();
			Icon = new Icon(a.GetManifestResourceStream("LorvoRa.graphics.ssmce.ico"));
			Width = dialog.Width;
			
			Height = dialog.Height;
			
	        // Centred on the parent's zoomed and DPI-adjusted size; e.g. parent 240 wide, dialog
	        // 200 gives X offset 20.
	        Location = new Point(parent.ActualLocation.X + (BaseGlobals.Zoom(BaseGlobals.DpiAdjust(parent.Width)) - Width) / 2,
				parent.ActualLocation.Y + (BaseGlobals.Zoom(BaseGlobals.DpiAdjust(parent.Height)) - Height) / 2);
			_parent = parent;
			_control = dialog;
			_control.Location = new Point(0, 0);
			// The popup window itself moves on drag instead of the box inside it.
			_control.DragAbility = BaseDlgBox.DragState.overridden;

			//attempt to parse results from the keyboard
			_control.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(DlgBoxEventNotice);
			
			//if the control is disposed -- send via delegate to closing the pop-up
			_control.Disposed += new EventHandler(ControlDisposed);
			_control.DragDlg += new BaseDlgBox.DlgBoxMouseEvent(DragDialog);			
			Controls.Add(_control);

			// Hide the start icon, taskbar and SIP button; the flags do not overlap, so adding
			// them gives 0x2A.
			SHFS_HIDETASKBAR   = 0x0002;
 			SHFS_HIDESIPBUTTON = 0x0008;
			SHFS_HIDESTARTICON = 0x0020;
			uint dwMask = 0;

			dwMask += SHFS_HIDESTARTICON;
			dwMask += SHFS_HIDETASKBAR;
			dwMask += SHFS_HIDESIPBUTTON;
			// Only the constructor with a parent applies the screen mode at once; both apply it on
			// each activation.
			ScreenMode(dwMask);
			Activated += new EventHandler(BaseDlgBoxActivated);
		}

		public PopupForm(BaseDlgBox dialog)
		{
    		_g = this.CreateGraphics();
			_g.Dispose();
			//
			//unncessary attributes for popup keyboard windows
			ControlBox = false;
			BackColor = Color.White;
       		FormBorderStyle = FormBorderStyle.None;

			Assembly a = Assembly.GetExecutingAssembly();
			Icon = new Icon(a.GetManifestResourceStream("LorvoRa.graphics.ssmce.ico"));
			Width = dialog.Width;
			
			Height = dialog.Height;
			
			_control = dialog;
			_control.Location = new Point(0, 0);
			_control.DragAbility = BaseDlgBox.DragState.overridden;

			//attempt to parse results from the keyboard
			_control.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(DlgBoxEventNotice);
			_control.DragDlg += new BaseDlgBox.DlgBoxMouseEvent(DragDialog);
			//if the control is disposed -- send via delegate to closing the pop-up
			_control.Disposed += new EventHandler(ControlDisposed);
			Controls.Add(_control);
			Activated += new EventHandler(BaseDlgBoxActivated);
		}
		
		/// <summary>
		/// Shows or hides the SIP depending on the value of local display variable.
		/// </summary>	
		public void ShowSIP(bool show)
		{
			if (BaseGlobals.FullFramework == false)
			{
				if (show == true)
					SipShowIM(1);
				else
					SipShowIM(0);
			}
		}

		/// <summary>
		/// Hid shows the top navigation bar and SIP button if the flags exist.
		/// </summary>	
		protected void ScreenMode(uint mask)
		{
			if (BaseGlobals.FullFramework == false)
			{
				// Capturing the mouse briefly is how the window handle is read through GetCapture
				// for SHFullScreen.
				this.Capture = true;
				IntPtr hwnd = GetCapture();
				this.Capture = false;
				SHFullScreen(hwnd, mask); 
			}
		}

		/// <summary>
		/// Hides the SIP button and top navigation bar.
		/// </summary>	
		private void BaseDlgBoxActivated(object sender, EventArgs e)
		{
			//Hides Keyboard if displayed from another form
			ShowSIP(false);
			//Hides SSMLed Specifc Buttons 
			SHFS_HIDETASKBAR   = 0x0002;
			SHFS_HIDESIPBUTTON = 0x0008;
			SHFS_HIDESTARTICON = 0x0020;
			uint dwMask = 0;
			dwMask += SHFS_HIDESTARTICON;
			dwMask += SHFS_HIDETASKBAR;
			dwMask += SHFS_HIDESIPBUTTON;
			ScreenMode(dwMask);
		}

		private void DlgBoxEventNotice(object sender, BaseDlgBox.DlgBoxResult result)
		{
			// Cancel and close both end the popup; other results are left to the box's own
			// handlers.
			if (sender == (object)_control)
			{
				//two exit conditions (intentional)...
				if (result == BaseDlgBox.DlgBoxResult.cancel || result == BaseDlgBox.DlgBoxResult.close)
				{
					// The parent is raised before closing so it, not another window, comes to the
					// front.
					if (_parent != null)
						_parent.BringToFront();
					Close();
				}
			}
		}
		protected override void Dispose(bool disposing)
		{
			// A modal popup disposed from its own handlers is closed first: Mono leaves the other
			// windows disabled when ShowDialog ends without a close.
			if (disposing && Modal && !IsDisposed)
				Close();
			base.Dispose(disposing);
		}
		private void ControlDisposed(object sender, EventArgs e)
		{
			// Closing a popup whose window is gone disposes it, which disposes the box again (Mono);
			// once it is disposing, it is not closed again.
			if (!Disposing && !IsDisposed)
				this.Close();
		}
		private void DragDialog(object sender, int x, int y)
		{
			// The box reports drag deltas, which move the whole popup.
			Left += x;
			Top += y;
		}
	}
}
