/*
 * Shows a text message in a borderless white form that holds a single MessageCtrl. The control is
 * sized from a default of 152 by 114, or from caller values, passed through
 * BaseGlobals.MultiAdjust, and the form copies that size. The control draws the message and
 * handles the buttons. The form listens to the control's events and turns them into a
 * DialogResult, a ButtonClicked event, a move or Close. The positioned constructors center the
 * form on a given rectangle, and the longest one can also close it after a set time.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;

namespace LorvoRa
{
	// /////////////////////////////
	//
	// MessageDlg
	//
	// /////////////////////////////
	public class MessageDlg : Form 
	{
		private System.Windows.Forms.Button _noBtn;
		private MessageCtrl _control;
		/// <summary>
		/// Created only when a positive time to live is given, so it stays null otherwise;
		/// TimerTick is its only user.
		/// </summary>
		private Timer _timer;
	
		public delegate void OkCancelEvent(object sender, bool result);
		public event OkCancelEvent ButtonClicked;

		Graphics _g;

		/// <summary>
		/// Initializes a new instance of MessageDlg.
		/// </summary>
		public MessageDlg(string text, int style, bool wrap) : base() 
		{
			_g= base.CreateGraphics();
			_g.Dispose();

			int width= 152;
			int height= 114;

			// no control box on dlg 
			ControlBox= false;

			// white BG
			BackColor= Color.White;
	
			// no dlg border
			FormBorderStyle= FormBorderStyle.None;
		
			// no maxmin box
			MaximizeBox= false;
			MinimizeBox= false;

			// load up the icon
			Assembly mAssembly = Assembly.GetExecutingAssembly();
			this.Icon = new Icon(mAssembly.GetManifestResourceStream("LorvoRa.graphics.ssmce.ico"));

			// The int style picks the button set by the codes listed above the style name enums
			// below; wrap is handed to the control unchanged.
			_control= new MessageCtrl(text, style, wrap);

			_noBtn= new System.Windows.Forms.Button();
			_noBtn.Visible= false;

			_control.Location= new Point(0, 0);
			// Sizes are given before scaling and scaled here; the form then copies the scaled
			// size, so the control at (0, 0) fills it exactly.
			_control.Width= BaseGlobals.MultiAdjust(width, true, true);
			_control.Height= BaseGlobals.MultiAdjust(height, true, true);
			
			// drag overridden so no dragging
			_control.DragAbility= BaseDlgBox.DragState.overridden;

			// Button presses reach YesNoBtnClick, which sets DialogResult before raising this
			// form's own ButtonClicked.
			_control.ButtonClicked += new MessageCtrl.OkCancelEvent(YesNoBtnClick);
			// listen for dlg box events
			_control.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(DlgBoxEventNotice);

			// Only this constructor closes the form when the control is disposed.
			_control.Disposed += new EventHandler(this.DlgDisposed);

			_control.DragDlg += new BaseDlgBox.DlgBoxMouseEvent(DragDialog);

			Controls.Add(_control);

			Width= _control.Width;
			Height= _control.Height;
			Text= "Message Window";

			// notify dlg when it gets activated
			Activated += new System.EventHandler(MessageDlgActivated);
		}

		public MessageDlg(string text, int style, bool wrap, Rectangle pRect) : base() 
		{
			_g= base.CreateGraphics();
			_g.Dispose();

			int width= 152;
			int height= 114;

			// no control box on dlg 
			ControlBox= false;

			// white BG
			BackColor= Color.White;
	
			// no dlg border
			FormBorderStyle= FormBorderStyle.None;
		
			// load up the icon
			Assembly mAssembly = Assembly.GetExecutingAssembly();
			this.Icon = new Icon(mAssembly.GetManifestResourceStream("LorvoRa.graphics.ssmce.ico"));

			_control= new MessageCtrl(text, style, wrap);

			_noBtn= new System.Windows.Forms.Button();
			_noBtn.Visible= false;
			Controls.Add(_noBtn);

			_control.Location= new Point(0, 0);
			_control.Width= BaseGlobals.MultiAdjust(width, true, true);
			_control.Height= BaseGlobals.MultiAdjust(height, true, true);
			
			// drag overridden so no dragging
			_control.DragAbility= BaseDlgBox.DragState.overridden;

			_control.ButtonClicked += new MessageCtrl.OkCancelEvent(YesNoBtnClick);
			// listen for dlg box events
			_control.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(DlgBoxEventNotice);

			_control.DragDlg += new BaseDlgBox.DlgBoxMouseEvent(DragDialog);

			Controls.Add(_control);

			Width= _control.Width;
			Height= _control.Height;

			// Half the caller's rectangle is scaled while its origin is not, and then half the
			// already scaled form size is subtracted to center the form. If MultiAdjust left
			// values unchanged, a 240 by 320 rectangle at (0, 0) and a 152 by 114 form would give
			// (120 - 76, 160 - 57) = (44, 103).
			Point locPt= BaseGlobals.MultiAdjust(pRect.Width/2, pRect.Height/2, true, true, false);

			locPt.X= pRect.X + locPt.X - Width/2;
			locPt.Y= pRect.Y + locPt.Y - Height/2;

			Location= locPt;

			Text= "Message Window";

			// notify dlg when it gets activated
			Activated += new System.EventHandler(MessageDlgActivated);
		}

		public MessageDlg(string text, int style, bool wrap, Rectangle pRect, int timeToLive, int width, int height) : base() 
		{
			_g= base.CreateGraphics();
			_g.Dispose();

			// A zero width or height falls back to the 152 by 114 defaults of the other
			// constructors; any other value is used as given.
			if(width == 0)
				width= 152;

			if(height == 0)
				height= 114;

			// no control box on dlg 
			ControlBox= false;

			// white BG
			BackColor= Color.White;
	
			// no dlg border
			FormBorderStyle= FormBorderStyle.None;
		
			// load up the icon
			Assembly mAssembly = Assembly.GetExecutingAssembly();
			this.Icon = new Icon(mAssembly.GetManifestResourceStream("LorvoRa.graphics.ssmce.ico"));

			_control= new MessageCtrl(text, style, wrap);
			_control.UseCloseBtn= false;

			_noBtn= new System.Windows.Forms.Button();
			_noBtn.Visible= false;
			Controls.Add(_noBtn);

			_control.Location= new Point(0, 0);
			_control.Width= BaseGlobals.MultiAdjust(width, true, true);
			_control.Height= BaseGlobals.MultiAdjust(height, true, true);
			
			// drag overridden so no dragging
			_control.DragAbility= BaseDlgBox.DragState.overridden;

			_control.ButtonClicked += new MessageCtrl.OkCancelEvent(YesNoBtnClick);
			// listen for dlg box events
			_control.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(DlgBoxEventNotice);

			_control.DragDlg += new BaseDlgBox.DlgBoxMouseEvent(DragDialog);

			Controls.Add(_control);

			Width= _control.Width;
			Height= _control.Height;

			Point locPt= BaseGlobals.MultiAdjust(pRect.Width/2, pRect.Height/2, true, true, false);

			locPt.X= pRect.X + locPt.X - Width/2;
			locPt.Y= pRect.Y + locPt.Y - Height/2;

			Location= locPt;

			// timeToLive is in milliseconds, as Timer.Interval is; zero or below creates no timer,
			// and the form stays until it is closed another way.
			if(timeToLive > 0)
			{
				_timer = new Timer();

				_timer.Interval = timeToLive;
				_timer.Tick += new EventHandler(this.TimerTick);
				_timer.Enabled = true;
			}

			Text= "Message Window";

			// notify dlg when it gets activated
			Activated += new System.EventHandler(MessageDlgActivated);
		}

		/// <summary>
		/// The same dialogs with the style given by one of the names below.
		/// </summary>
		public MessageDlg(string text, Enum style, bool wrap)
			: this(text, Convert.ToInt32(style), wrap) {}
		/// <summary>
		/// Convert.ToInt32 turns the enum member into its underlying number, so MessageType.Query
		/// becomes style 3, the same as Button.YesNo.
		/// </summary>
		public MessageDlg(string text, Enum style, bool wrap, Rectangle pRect)
			: this(text, Convert.ToInt32(style), wrap, pRect) {}
		public MessageDlg(string text, Enum style, bool wrap, Rectangle pRect, int timeToLive, int width, int height)
			: this(text, Convert.ToInt32(style), wrap, pRect, timeToLive, width, height) {}

		#region "Properties"

		/// <summary>
		/// Style, Message, Wrap and UseCloseButton read and write the control directly, and Result
		/// only reads it; the form keeps no copy of any of them.
		/// </summary>
		public int Style
		{
			get
			{
				return _control.Style;
			}
			set
			{
				_control.Style= value;
			}
		}

		public bool Result
		{
			get
			{
				return _control.Result;
			}
		}

		public string[] Message
		{
			get
			{
				return _control.Message;
			}
			set
			{
				_control.Message= value;
			}
		}

		public bool Wrap
		{
			get
			{
				return _control.Wrap;
			}
			set
			{
				_control.Wrap= value;
			}
		}

		public bool UseCloseButton
		{
			get
			{
				return _control.UseCloseBtn;
			}
			set
			{
				_control.UseCloseBtn= value;
			}
		}

		#endregion // Properties

		#region "Event Handlers"

		private void MessageDlgActivated(object sender, EventArgs e)
		{
			_control.Activated();
		}

		private void DlgDisposed(object sender, EventArgs e)
		{
			Close();
		}

		#endregion

		#region " Overridden Methods "

		protected override void OnPaint(PaintEventArgs e) 
		{
			base.OnPaint(e); // this will paint all controls
		}

		#endregion // Overridden Methods

		#region "Events"

		private void TimerTick(object sender, EventArgs e)
		{
			// Disabled first so the tick cannot repeat while Close runs; the timer therefore fires
			// at most once.
			_timer.Enabled= false;
			// shoot this dlg
			Close();
		}

		private void YesNoBtnClick(object sender, bool result)
		{
			// Any false result gives DialogResult.No, not only a No press; setting DialogResult
			// also closes the form when it was shown with ShowDialog.
			if(result)
				DialogResult= DialogResult.Yes;
			else
				DialogResult= DialogResult.No;

			// notify container
			if(ButtonClicked != null)
				ButtonClicked(this, result);
		}

		private void DlgBoxEventNotice(object sender, BaseDlgBox.DlgBoxResult result)
		{
			// Only an ok result from this form's own control closes it; other results and other
			// senders are ignored.
			if(sender == _control && result == BaseDlgBox.DlgBoxResult.ok)
			{
				Close();
			}
		}

		private void DragDialog(object sender, int x, int y)
		{
			// x and y are offsets reported by the control, so the form moves by them rather than
			// to them.
			Left= Left + x;
			Top= Top + y;
		}

		#endregion // Events

		#region "Style names"
		// Style codes (MessageCtrl): 0 OK/Cancel, 1 OK, 2 no buttons, 3 Yes/No, 4 single OK,
		// 5 Retry/Cancel, 6 no buttons at a fixed size, 7 Cancel only.
		public enum MessageType { Confirm = 0, Warning = 0, Query = 3, Error = 4 }
		/// <summary>
		/// Several names share a code, so MessageType.Confirm and Warning both give style 0, and
		/// DlgType.okay equals Mode.OK.
		/// </summary>
		public enum MessageDlgType { RESULT_OK = 4, YES_NO = 3, RESULT_RETRY_CANCEL = 5, CHECKING_OPTION = 6 }
		public enum Mode { OK = 4 }
		public enum Button { OK = 4, Close = 4, YesNo = 3, Retry = 5 }
		public enum Buttons { YesNo = 3 }
		public enum DlgType { OKCANCEL = 0, okay = 4 }
		#endregion
	}

	public enum MessageDlgButtons { YesNo = 3, mdbOk = 4 }
}
