/*
 * Asks for a password and, when it matches, sets QUATEVODriver.BackdoorEnabled to true and closes.
 * The masked text box and the two buttons are placed through BaseGlobals.MultiAdjust, while the
 * framed prompt is painted by hand into the off-screen _bitmap. OK, Cancel and the Enter key all
 * go through BtnClick, and only a wrong password keeps the form open.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using QUATEVOLanguage;
using QUATEVOProtocol;
using LorvoRa;

namespace QUATEVO
{
	public class AdvancedSetupPasswordForm : BaseForm
	{
		private TextBox _passwordText;
		private Button _okBtn;
		private Button _cancelBtn;
		private bool _firstTime;
		
		public AdvancedSetupPasswordForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip) : base(ref parent, pos, startIcon, taskbar, sip)
		{
			base.Text = (QUATEVOStrings.STR("SSM Password"));
			base.ShowTitleBar = true;
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			base.Icon = new Icon(executingAssembly.GetManifestResourceStream("QUATEVO.quatevo.ico"));
			
			_iconCE = new Icon(executingAssembly.GetManifestResourceStream("QUATEVO.quatevo.ico"), 16, 16);
			_passwordText = new CALDAVIOBaseTextBox();
			_passwordText.Bounds = BaseGlobals.MultiAdjust(new Rectangle(60, 144, 115, 20), true, true, false);
			_passwordText.Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Regular), true, true);
			_passwordText.KeyPress += PasswordTextKeyPress;
			_passwordText.PasswordChar = '*';
			Controls.Add(_passwordText);
			Font font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), true, true);
			_okBtn = new Button();
			_okBtn.Text = (QUATEVOStrings.STR("OK"));
			_okBtn.Font = font;
			_okBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(50, 172, 64, 17), true, true, false);
			_okBtn.BackColor = Color.LightGray;
			_okBtn.Click += BtnClick;
			Controls.Add(_okBtn);
			_cancelBtn = new Button();
			_cancelBtn.Text = (QUATEVOStrings.STR("Cancel"));
			_cancelBtn.Font = font;
			_cancelBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(120, 172, 64, 17), true, true, false);
			_cancelBtn.BackColor = Color.LightGray;
			_cancelBtn.Click += BtnClick;
			Controls.Add(_cancelBtn);
		}

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#endregion

		#region Event handlers

		protected override void OnActivated(EventArgs e)
		{
			// Makes the next OnPaint move focus to the password box once more, in addition to the
			// focus set here.
			_firstTime = true;
			base.OnActivated(e);
			_passwordText.Focus();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics graphics = Graphics.FromImage(_bitmap);
			PaintEventArgs e2 = new PaintEventArgs(graphics, e.ClipRectangle);
			graphics.Clear(BackColor);
			base.OnPaintBackground(e2);
			base.OnPaint(e2);
			Font font = new Font("Tahoma", 8f, FontStyle.Regular);
			Font font2 = new Font("Tahoma", 8f, FontStyle.Bold);
			// Three nested fills draw a frame: white 200x120 at (17, 80), then navy inset by 2
			// pixels, then white inset by 2 more. This leaves a 2-pixel white edge and a 2-pixel
			// navy border around a 192x112 white panel.
			BaseGlobals.FillRectangle(graphics, Color.White, new Rectangle(17, 80, 200, 120), false);
			BaseGlobals.FillRectangle(graphics, Color.Navy, new Rectangle(19, 82, 196, 116), false);
			BaseGlobals.FillRectangle(graphics, Color.White, new Rectangle(21, 84, 192, 112), false);
			BaseGlobals.DrawString(graphics, QUATEVOStrings.STR("Advanced Sensor Setup"), font2, Color.Black, 49, 95, false);
			BaseGlobals.DrawString(graphics, QUATEVOStrings.STR("Enter Password"), font, Color.Black, 78, 130, false);
			if (_firstTime)
			{
				_firstTime = false;
				_passwordText.Focus();
			}
			// Only the clip rectangle of _bitmap is copied to the screen.
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			graphics.Dispose();
		}

		private void FormClosed(object sender, EventArgs e)
		{
		}

		private void BtnClick(object sender, EventArgs e)
		{
			if (sender == _okBtn)
			{
				// A match shows a confirmation, sets the flag, then falls through to Close.
				if (_passwordText.Text == "<ADVANCED_SETUP_PASSWORD>")
				{
					new MessageDlg(QUATEVOStrings.STR("Advanced setup enabled!"), 6, false, base.ActualBounds, 2000, 175, 65)
					{
						Text = (QUATEVOStrings.STR("Accepted...")),
						Icon = base.IconCE
					}.ShowDialog();
					QUATEVODriver.BackdoorEnabled = true;
				}
				else
				{
					new MessageDlg(QUATEVOStrings.STR("Invalid password!"), 6, false, base.ActualBounds, 2000, 145, 65)
					{
						Text = (QUATEVOStrings.STR("Invalid...")),
						Icon = base.IconCE
					}.ShowDialog();
					// Returning here keeps the form open so the user can retry. Cancel skips both
					// branches and closes without touching the flag.
					return;
				}
			}
			Close();
		}

		private void PasswordTextKeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter acts like OK by passing _okBtn as the sender. The null event args are never
			// read by BtnClick.
			if (e.KeyChar == '\r')
			{
				BtnClick(_okBtn, null);
			}
		}

		#endregion
	}
}
