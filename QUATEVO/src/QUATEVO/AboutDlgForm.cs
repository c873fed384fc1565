using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using QUATEVOLanguage;
using QUATEVOProtocol;
using LorvoRa;
using BrabeRex;

namespace QUATEVO
{
	public class AboutDlgForm : BaseForm
	{
		private ContextMenu _contextMenu;
		private MenuItem _cmenuItem1;
		private AdvancedSetupPasswordForm _advancedSetupForm;
		private Bitmap _background;
		private CALDAVIOBaseLabel _copyrightLbl;
		private CALDAVIOBaseLabel _versionLbl;
		
		public AboutDlgForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip) : base(ref parent, pos, startIcon, taskbar, sip)
		{
			base.Text = (QUATEVOStrings.STR("About SSM Advance v3.2.6"));
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			Stream manifestResourceStream = executingAssembly.GetManifestResourceStream("QUATEVO.quatevo_about.bmp");
			_background = new Bitmap(manifestResourceStream);
			base.ShowTitleBar = true;
			base.Icon = new Icon(executingAssembly.GetManifestResourceStream("QUATEVO.quatevo.ico"), 16, 16);
			
			_iconCE = new Icon(executingAssembly.GetManifestResourceStream("QUATEVO.quatevo.ico"), 16, 16);
			
			_versionLbl = new CALDAVIOBaseLabel(SSMCommon._AboutVersionRect, true);
			_versionLbl.Text = "Version 3.2.6"
			;
			_versionLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleCenter;
			_versionLbl.TextColor = Color.White;
			_versionLbl.TextFont = SSMCommon._AboutVersionFont;
			_copyrightLbl = new CALDAVIOBaseLabel(SSMCommon._AboutCopyrightRect, true);
			_copyrightLbl.Text = "Copyright 2008-2016. \nAll rights reserved.";
			_copyrightLbl.TextAlign = CALDAVIOBaseLabel.Alignment.TopLeft;
			_copyrightLbl.TextColor = Color.White;
			_copyrightLbl.TextFont = SSMCommon._AboutCopyrightFont;
			base.AddLabel(_versionLbl);
			base.AddLabel(_copyrightLbl);
			Font font = new Font("Tahoma", 8f, FontStyle.Bold);
		}

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#endregion

		#region Event handlers

		protected override void OnPaint(PaintEventArgs e)
		{
			// Composes the whole frame in the off-screen _bitmap, then copies only the clip
			// rectangle to the screen. The order matters: base painting comes first, the
			// background image is drawn over it, and the two labels go last so their white text
			// sits on top of the image.
			Graphics graphics = Graphics.FromImage(_bitmap);
			PaintEventArgs e2 = new PaintEventArgs(graphics, e.ClipRectangle);
			graphics.Clear(BackColor);
			base.OnPaintBackground(e2);
			base.OnPaint(e2);
			BaseGlobals.DrawImage(graphics, _background, 0, 0, true);
			_versionLbl.OnDraw(graphics, false);
			_copyrightLbl.OnDraw(graphics, false);
			graphics.Dispose();
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
		}

		/// <summary>
		/// Left empty so the default background erase does not run, since OnPaint already covers
		/// the clip area from _bitmap.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		private void AdvancedSetupFormClosed(object sender, EventArgs e)
		{
			Close();
		}

		private void FormClosed(object sender, EventArgs e)
		{
		}

		private void PopupContextMenu()
		{
			// A password form left from an earlier use of the menu is disposed before the menu is
			// rebuilt.
			if (_advancedSetupForm != null)
			{
				_advancedSetupForm.Dispose();
				_advancedSetupForm = null;
			}
			_contextMenu.MenuItems.Clear();
			_cmenuItem1 = new MenuItem();
			_cmenuItem1.Text = (QUATEVOStrings.STR("Enable Advanced Sensor Setup"));
			// The item's text follows the current flag, so it offers to disable when setup is
			// already enabled.
			if (QUATEVODriver.BackdoorEnabled)
			{
				_cmenuItem1.Text = (QUATEVOStrings.STR("Disable Advanced Sensor Setup"));
			}
			_cmenuItem1.Enabled = true;
			_cmenuItem1.Click += ContextMenuItem1Click;
			_contextMenu.MenuItems.Add(_cmenuItem1);
		}

		private void ContextMenuItem1Click(object sender, EventArgs e)
		{
			if (QUATEVODriver.BackdoorEnabled)
			{
				QUATEVODriver.BackdoorEnabled = false;
				Close();
			}
			else
			{
				Form parent = this;
				_advancedSetupForm = new AdvancedSetupPasswordForm(ref parent, base.ActualLocation, false, false, false);
				// Whenever the password form closes, this screen closes too, through
				// AdvancedSetupFormClosed.
				_advancedSetupForm.Closed += AdvancedSetupFormClosed;
				_advancedSetupForm.Show();
				_advancedSetupForm.BringToFront();
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			bool flag = false;
			// On the full framework the menu opens on right-click only. On other platforms it
			// opens on any button press below y = 20, so y = 25 opens it and y = 10 does not.
			if (BaseGlobals.FullFramework)
			{
				if (e.Button == MouseButtons.Right)
				{
					flag = true;
				}
			}
			else if (e.Y > 20)
			{
				flag = true;
			}
			if (flag)
			{
				_contextMenu = new ContextMenu();
				PopupContextMenu();
				// A fresh ContextMenu is made on each press, attached only for the Show call, and
				// detached again afterwards.
				ContextMenu = _contextMenu;
				ContextMenu.Show(this, new Point(e.X, e.Y));
				ContextMenu = null;
			}
		}

		#endregion
	}
}
