/*
 * Draws a roadway control that, while an area is selected, overlays horizontal guide lines and
 * localized auto-configuration status messages on the base drawing. Callers assign
 * AreaSelectedStrings, whose setter stores the array and invalidates the selected area, so the
 * next OnPaint draws the messages it selects. OnPaint renders the base control and the overlay
 * into an off-screen bitmap, then copies the bitmap to the screen in one step.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using QUATEVOProtocol;
using LorvoRa;
using QUATEVOLanguage;
using WxCommunication;

namespace QUATEVOJobs
{	public class AutoRoadwayCtrl : QUATEVOJobs.RoadwayCtrl
	{	private int[] _areaSelectedStrings;


		public AutoRoadwayCtrl(int distance, bool wideFormat, double pixels) : base(distance, wideFormat, pixels)
		{	return;
		}

		public int[] AreaSelectedStrings
		{	set
			{	_areaSelectedStrings = value;
				// The invalidated rectangle is grown by one pixel above and one below, so edge
				// pixels of the area are repainted too.
				Rectangle rect = this.AreaSelected;
				rect.Y--;
				rect.Height += 2;
				Invalidate(BaseGlobals.MultiAdjust(rect, true, true, false));
				return;
			}
		}

		
		protected override void OnPaint(PaintEventArgs e)
		{	Bitmap img;
			Graphics g;
			PaintEventArgs e2;
			Font font;
			Color color1;

			// With no selected area the base painting goes straight to the screen and no overlay
			// is drawn.
			if (this.AreaSelected.Width == 0)
			{	base.OnPaint(e);
				return;
			}
			
			img = new Bitmap(this.Width, this.Height);
			g = Graphics.FromImage(img);
			// The base control paints into the bitmap, with the whole control as the clip
			// rectangle, rather than onto the screen.
			e2 = new PaintEventArgs(g, new Rectangle(0, 0, this.Width, this.Height));

			base.OnPaint(e2);

			BaseGlobals.DrawLine(g, Color.Gray, 0, 43, this.Width, 43, false);
			BaseGlobals.DrawLine(g, Color.Gray, 0, 137, this.Width, 137, false);
			BaseGlobals.DrawLine(g, Color.FromArgb(255, 255, 128), 0, 44, this.Width, 44, false);
			BaseGlobals.DrawLine(g, Color.FromArgb(255, 255, 128), 0, 136, this.Width, 136, false);
                
			font = new Font("Tahoma", 9.0F, FontStyle.Bold);
			color1 = Color.Black;
			// Only an array whose code and length match draws text: code 2 needs seven elements,
			// codes 1, 3, 4 and 5 need five, and anything else draws nothing. For example, {1, 10,
			// 50, 10, 65} draws two lines, using (10, 50) and (10, 65).
			if (_areaSelectedStrings != null)
			{	if (_areaSelectedStrings.Length == 5 && _areaSelectedStrings[0] == 1)
				{	BaseGlobals.DrawString(g, QUATEVOStrings.STR("Press PLAY to begin the"), font, color1, 
					    _areaSelectedStrings[1], _areaSelectedStrings[2], false);
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("auto-configuration process..."), font, color1, 
					    _areaSelectedStrings[3], _areaSelectedStrings[4], false);
				}
				if (_areaSelectedStrings.Length == 7 && _areaSelectedStrings[0] == 2)
				{	BaseGlobals.DrawString(g, QUATEVOStrings.STR("This sensor has been configured."), font, color1, 
					    _areaSelectedStrings[1], _areaSelectedStrings[2], false);
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("Press PLAY to restart the"), font, color1, 
					    _areaSelectedStrings[3], _areaSelectedStrings[4], false);
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("auto-configuration process..."), font, color1, 
					    _areaSelectedStrings[5], _areaSelectedStrings[6], false);
				}
				if (_areaSelectedStrings.Length == 5 && _areaSelectedStrings[0] == 3)
				{	BaseGlobals.DrawString(g, QUATEVOStrings.STR("Step 2 - Adjusting Thresholds"), font, color1, 
					    _areaSelectedStrings[1], _areaSelectedStrings[2], false);
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("Press STOP to save configuration"), font, color1, 
					    _areaSelectedStrings[3], _areaSelectedStrings[4], false);
				}
				if (_areaSelectedStrings.Length == 5 && _areaSelectedStrings[0] == 4)
				{	BaseGlobals.DrawString(g, QUATEVOStrings.STR("Step 1 - Initializing Thresholds"), font, color1, 
					    _areaSelectedStrings[1], _areaSelectedStrings[2], false);
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("Allow 4 minutes..."), font, color1, 
					    _areaSelectedStrings[3], _areaSelectedStrings[4], false);
				}
				if (_areaSelectedStrings.Length == 5 && _areaSelectedStrings[0] == 5)
				{	BaseGlobals.DrawString(g, QUATEVOStrings.STR("Auto-configuration is paused."), font, color1, 
					    _areaSelectedStrings[1], _areaSelectedStrings[2], false);
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("Press play to resume..."), font, color1, 
					    _areaSelectedStrings[3], _areaSelectedStrings[4], false);
				}
			}

			// The graphics, bitmap and font are created anew on each paint and disposed here after
			// the copy.
			e.Graphics.DrawImage(img, 0, 0);
			g.Dispose();
			img.Dispose();
			font.Dispose();
		}
	}
}
