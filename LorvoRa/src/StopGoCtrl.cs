/*
 * Draws a fixed 19 by 17 pixel icon button that steps from none to go to stop on left clicks. The
 * State setter loads the matching icon from embedded resources and repaints. Mouse down tints the
 * background for the none and go states. Mouse up restores the color and advances State only when
 * the release point lies inside the control.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

namespace LorvoRa
{
	public enum StopGo { none, stop, go }

	public class StopGoCtrl : Control
	{
		public delegate void StopGoEvent(int result);
		private Icon _icon;
		private StopGo _state;
		private Color _backColor;

		public StopGoCtrl(Color backColor) : base()
		{
			this._state = StopGo.none;
			this._backColor = backColor;
			this.Width = 19;
			this.Height = 17;
			this.Visible = true;
			MouseDown += new MouseEventHandler(StopGoMouseDown);
			MouseUp += new MouseEventHandler(StopGoMouseUp);
		}//Constructor

		public StopGo State
		{
			get
			{
				return _state;
			}
			set
			{
				// Setting the current state again skips the resource load and repaint; setting
				// none keeps the previous icon, since no case handles it.
				if(value != _state)
				{
					_state = value;
					Assembly a = Assembly.GetExecutingAssembly();
					System.IO.Stream stream;
					switch(_state)
					{
						case StopGo.stop:
							stream = a.GetManifestResourceStream("LorvoRa.graphics.stop.ico");
							this._icon = new Icon(stream);
							Refresh();
							break;
						case StopGo.go:
							stream = a.GetManifestResourceStream("LorvoRa.graphics.go.ico");
							this._icon = new Icon(stream);
							Refresh();
							break;
					}
				}//If changed
			}//Set
		}//State

		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}//OnPaintBackground
		/// <summary>
		/// The size is reset on every paint, so any resizing by a parent is undone at the next
		/// repaint.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			this.Width = 19;
			this.Height = 17;
			e.Graphics.FillRectangle(new SolidBrush(_backColor), 0, 0, this.Width,
				this.Height);
			// Needs _icon, which only the State setter assigns, on a move to stop or go.
			e.Graphics.DrawIcon(this._icon, 0, 0);
		}//OnPaint
		
		private void StopGoMouseDown(object sender, MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
			{
				if(this._state == StopGo.none)
					_backColor = Color.FromArgb(0, 255, 255);
                if (this._state == StopGo.go)
					_backColor = Color.FromArgb(255, 255, 128);
                if (this._state == StopGo.none)
					_backColor = Color.Fuchsia;
				Refresh();
			}
		}//StopGoMouseDown
		private void StopGoMouseUp(object sender, MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
			{
				_backColor = this.BackColor;
				// A release counts as a click only inside the control's bounds; outside, the
				// control just repaints with the restored color. From stop, a click leaves the
				// state unchanged.
				if(e.X > 0 && e.X <= this.Width && e.Y > 0 && e.Y <= this.Height)
				{
					if(this._state == StopGo.none)
					{
						this.State = StopGo.go;
					}
					else if(this._state == StopGo.go)
					{
						this.State = StopGo.stop;
					}
				}//if within the button
				else Refresh();
			}
		}//StopGoMouseUp

	}//StopGoCtrl
}
