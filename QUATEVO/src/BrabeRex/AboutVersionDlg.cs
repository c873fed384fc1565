/*
 * Shows a caller-supplied message as bold black text in a titled dialog whose size the caller
 * sets, placed centrally relative to the parent form.
 */
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;
using LorvoRa;

namespace BrabeRex
{
	public class AboutVersionDlg : BaseDlgBox
	{
		private new Font _font;
		private string _message;
		
		public AboutVersionDlg(string message, string title, int width, int height, Form parent)
		{
			_font = new Font("Tahoma", 8f, FontStyle.Bold);
			_message = message;
			base.Title = title;
			base.ShowTitleBar = true;
			base.Width = width;
			base.Height = height;
			// Uses only the parent's Width and Height for centring. For example, a 240x320 parent
			// and a 200x100 dialog give (20, 110).
			base.Location = new Point(parent.Width / 2 - base.Width / 2, parent.Height / 2 - base.Height / 2);
		}

		#region Event handlers

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics graphics = Graphics.FromImage(_bitmap);
			Color black = Color.Black;
			BaseGlobals.DrawString(graphics, _message, _font, black, 8, 23, false);
			base.OnPaint(e);
			graphics.Dispose();
		}

		#endregion
	}
}
