/*
 * Shows a borderless window captioned "Save failed..." that offers Ignore, Retry and Cancel.
 * SaveCfgDlg is a Form centered over a given rectangle, and it hosts a SaveCfgMsg panel at its
 * origin. The panel shows the message and the three buttons and reports the pressed one as a
 * string through ButtonClicked. SaveCfgDlg turns that string into a DialogResult, keeps it for the
 * Result property and closes itself. A DlgBoxEventNotice from the panel takes the Cancel path.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using QUATEVOLanguage;

namespace QUATEVOJobs
{
	public class SaveCfgDlg : Form
	{
		private SaveCfgMsg			_msgDlg;
		private Graphics			_g;
		private Button				_noBtn;
		private DialogResult		_result;

		/// <summary>
		/// Centers the window over pRect, scaling the parent size with MultiAdjust but not its
		/// origin. If MultiAdjust left values unchanged, a 240 by 320 rectangle at 0,0 would give a
		/// Location of 120-96=24 and 160-51=109.
		/// </summary>
		public SaveCfgDlg(string text, Rectangle pRect)
		{
			_g						= this.CreateGraphics();
			_g.Dispose();
			this.ControlBox = false;
			this.BackColor				= Color.White;
			FormBorderStyle				= FormBorderStyle.None;
			Width						= BaseGlobals.MultiAdjust(192, true, true);
			Height						= BaseGlobals.MultiAdjust(103, true, true);
			int pW						= BaseGlobals.MultiAdjust(pRect.Width, true, true);
			int pH						= BaseGlobals.MultiAdjust(pRect.Height, true, true);

			Location					= new Point(pRect.X + pW/2 - Width /2,
													pRect.Y + pH/2 - Height/2);

			_msgDlg					= new SaveCfgMsg(text);
			// The panel's own dialog-box event is routed to the Cancel path.
			_msgDlg.DlgBoxEventNotice	+= new BaseDlgBox.DlgBoxEvent(SaveDlgMsgEventNotice);
			_noBtn						= new Button();
			_noBtn.Visible				= false;
			Controls.Add(_noBtn);

			_msgDlg.Location			= new Point(0,0);
			_msgDlg.ButtonClicked		+= new SaveCfgMsg.ButtonClickedEvent(MsgDlgButtonClicked);
			Controls.Add(_msgDlg);
			_msgDlg.BringToFront();

			Font plainTextFont		= new Font("Tahoma", 8.5f, FontStyle.Bold);
			Text						= QUATEVOStrings.STR("Save failed...");//#ML56
		}


		/// <summary>
		/// Holds the choice after the window closes; it stays DialogResult.None if no recognized
		/// string arrived.
		/// </summary>
		public DialogResult Result
		{
			get 
			{
				return _result; 
			}
		}


		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
		}


		/// <summary>
		/// Maps the panel's string to a DialogResult; an unknown string leaves the result
		/// unchanged, but the window still closes.
		/// </summary>
		private void MsgDlgButtonClicked(Object sender, string result)
		{
			if (result == "ignore")
				_result = DialogResult.Ignore;
			else if (result == "cancel")
				_result = DialogResult.Cancel;
			else if (result == "retry")
				_result = DialogResult.Retry;
			Close();
		}

		private void SaveDlgMsgEventNotice(Object sender, BaseDlgBox.DlgBoxResult result)
		{
			MsgDlgButtonClicked(null, "cancel");
		}
	}

	public class SaveCfgMsg : BaseDlgBox
	{
		private Button				_cancelBtn;
		private Button				_retryBtn;
		private Button				_ignoreBtn;
		private Label				_text;
		
		// for messaging back to SaveCfgDlg
		public delegate void ButtonClickedEvent(Object sender, string result);
		/// <summary>
		/// Carries "ignore", "retry" or "cancel" to the host window.
		/// </summary>
		public event ButtonClickedEvent ButtonClicked;

		/// <summary>
		/// Places the message label across the top and three equal buttons along the bottom,
		/// Ignore, Retry and Cancel from left to right, with every rectangle scaled by MultiAdjust.
		/// </summary>
		public SaveCfgMsg(string text)
		{
			Width					= BaseGlobals.MultiAdjust(192, true, true);
			Height					= BaseGlobals.MultiAdjust(103, true, true);
			Font plainTextFont			= BaseGlobals.MultiAdjust(new Font("Tahoma", 8.5f, FontStyle.Bold), true, true);

            _text = new Label
            {
                Font = plainTextFont,
                Text = text,
                Bounds = BaseGlobals.MultiAdjust(new Rectangle(10, 20, 170, 50), true, true, false),
                TextAlign = ContentAlignment.TopCenter
            };
            Controls.Add(_text);

			_retryBtn				= new Button();
			_retryBtn.Font			= plainTextFont;
			_retryBtn.Bounds		= BaseGlobals.MultiAdjust(new Rectangle(69, 70, 55, 18), true, true, false);
			_retryBtn.Click			+= new EventHandler(ButtonClick);
			_retryBtn.Text			= QUATEVOStrings.STR("Retry");//#ML57
			_retryBtn.BackColor		= Color.LightGray;
			Controls.Add(_retryBtn);

			_cancelBtn				= new Button();
			_cancelBtn.Font			= plainTextFont;
			_cancelBtn.Bounds		= BaseGlobals.MultiAdjust(new Rectangle(129, 70, 55, 18), true, true, false);
			_cancelBtn.Click		+= new EventHandler(ButtonClick);
			_cancelBtn.Text			= QUATEVOStrings.STR("Cancel");//#ML58
			_cancelBtn.BackColor	= Color.LightGray;
			Controls.Add(_cancelBtn);

			_ignoreBtn				= new Button();
			_ignoreBtn.Font			= plainTextFont;
			_ignoreBtn.Bounds		= BaseGlobals.MultiAdjust(new Rectangle(9, 70, 55, 18), true, true, false);
			_ignoreBtn.Click		+= new EventHandler(ButtonClick);
			_ignoreBtn.Text			= QUATEVOStrings.STR("Ignore");//#ML59
			_ignoreBtn.BackColor	= Color.LightGray;
			Controls.Add(_ignoreBtn);
		}

		/// <summary>
		/// Identifies the button by reference; any other sender yields an empty string, which
		/// SaveCfgDlg does not map.
		/// </summary>
		private void ButtonClick(Object sender, EventArgs e)
		{
			string result			= "";
			if (sender == _cancelBtn)
				result				= "cancel";
			else if (sender == _ignoreBtn)
				result				= "ignore";
			else if (sender == _retryBtn)
				result				= "retry";

			if (ButtonClicked != null)
				ButtonClicked(sender, result);
		}

		#region overrides

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			Graphics g				= Graphics.FromImage(_bitmap);

			base.OnPaintBackground(e);

			g.Dispose();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g				= Graphics.FromImage(_bitmap);

			base.OnPaint(e);

			g.Dispose();
		}

		#endregion

	} // end class SaveCfgMsg

}	// end namespace QUATEVOJobs
