using System;
using System.Drawing;
using System.Windows.Forms;
using QUATEVOStrings = QUATEVOLanguage.QUATEVOStrings;
using LorvoRa;

namespace QUATEVO
{
	/// <summary>
	/// Summary description for AboutDlgForm.
	/// </summary>
	public class AboutDlgForm : BaseForm
	{
		/// <summary>
		/// Hit centre for the close gesture in OnMouseDown; only the embedded constructor sets it,
		/// so with the other constructor it stays at (0,0).
		/// </summary>
		private Point _center;
		private Rectangle _title;

		public AboutDlgForm(ref Form parent, Point pos,
			bool startIcon, bool taskbar, bool sip)
			: base(ref parent, pos, startIcon, taskbar, sip)
		{}//end constructor

		protected Control OwnerForm
		{
			get{return _owner;}
		}

		//constructor for embedded controls
		public AboutDlgForm(int x, int y, Control owner) : base(x,y,owner)
		{
			// Both values are fixed layout numbers multiplied by DpiFactor, so at a factor of 1.5
			// the title box becomes 30,30,330,45 and the centre 150,150.
			_title = new Rectangle((int)(20*BaseGlobals.DpiFactor),(int)(20*BaseGlobals.DpiFactor),(int)(220 * BaseGlobals.DpiFactor),(int)(30 * BaseGlobals.DpiFactor));
			_center = new Point((int)(100 * BaseGlobals.DpiFactor), (int)(100 * BaseGlobals.DpiFactor));
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Font font = new Font("Tahoma",9.25f,FontStyle.Bold);
			Font font1 = new Font("Tahoma",7,FontStyle.Regular);

			Graphics g = e.Graphics;
			Rectangle r = e.ClipRectangle;
			// Widens the clip by 2 px on the left and right and moves its top 5 px up, so the
			// white fill also covers the pixels just around the invalidated area.
			r.X -= 2;
			r.Y -= 5;
			r.Width += 4;
			r.Height += 5;

			LorvoRa.BaseGlobals.FillRectangle(g, Color.White, r, false);
			LorvoRa.BaseGlobals.FillRectangle(g, SSMColors._HomepageSelectionHighlight, 
				new Rectangle(22,119,111,150), false);

			BaseGlobals.DrawString(g, QUATEVOStrings.STR("SmartSensor Matrix Advance"),
				font, Color.Black, BaseGlobals.MultiAdjust(190), BaseGlobals.MultiAdjust(15),true);
			BaseGlobals.DrawString(g, QUATEVOStrings.STR("Version ") + BaseGlobals._programVersion,
				font, Color.Black, BaseGlobals.MultiAdjust(170), BaseGlobals.MultiAdjust(35),true);
			BaseGlobals.DrawString(g, QUATEVOStrings.STR("Copyright © 2014, Obdelin, LLC"),
				font, Color.Black, BaseGlobals.MultiAdjust(197), BaseGlobals.MultiAdjust(81),true);
			Pen pen = new Pen(Color.Black);
			BaseGlobals.DrawLine(g, Color.Black, BaseGlobals.MultiAdjust(0), BaseGlobals.MultiAdjust(76),
				BaseGlobals.MultiAdjust(360), BaseGlobals.MultiAdjust(76),true);
			BaseGlobals.DrawLine(g, Color.Black, BaseGlobals.MultiAdjust(150), BaseGlobals.MultiAdjust(104),
				BaseGlobals.MultiAdjust(150), BaseGlobals.MultiAdjust(270),true);
			BaseGlobals.DrawString(g, QUATEVOStrings.STR("Obdelin, LLC"), font, Color.Black, BaseGlobals.MultiAdjust(25), BaseGlobals.MultiAdjust(127),true);
			BaseGlobals.DrawString(g, "100 Example Road", font1, Color.Black, BaseGlobals.MultiAdjust(25), BaseGlobals.MultiAdjust(138),true);
			BaseGlobals.DrawString(g, "Suite 1", font1, Color.Black, BaseGlobals.MultiAdjust(25), BaseGlobals.MultiAdjust(147),true);
			BaseGlobals.DrawString(g, QUATEVOStrings.STR("Springfield ST 00000"), font1, Color.Black, BaseGlobals.MultiAdjust(25), BaseGlobals.MultiAdjust(156),true);
			BaseGlobals.DrawString(g, QUATEVOStrings.STR("Phone: 555.010.0001"), font1, Color.Black, BaseGlobals.MultiAdjust(25), BaseGlobals.MultiAdjust(165),true);
			BaseGlobals.DrawString(g, QUATEVOStrings.STR("Fax: 555.010.0002"), font1, Color.Black, BaseGlobals.MultiAdjust(25), BaseGlobals.MultiAdjust(174),true);
			g.Dispose();
			return;
		}//end OnPaint

		protected override void  OnPaintBackground(PaintEventArgs e)
		{}//not used

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Closes when the squared distance from _center is below 50 times the integer zoom
			// factor. At zoom 1 a press at (105,103) gives 25+9=34, so the dialog closes; a press
			// at (110,100) gives 100, so it stays open.
			if (((e.X - _center.X) * (e.X - _center.X)) + ((e.Y - _center.Y) * (e.Y - _center.Y)) - (50 * (int)BaseGlobals.ZoomFactor) < 0)
				Close();
		}//end OnMouseDown
	}//end AboutDlgForm class
}//end QUATEVO namespace
