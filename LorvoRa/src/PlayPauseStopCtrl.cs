/*
 * Draws a three-segment play, pause and stop strip and turns clicks into a selection event. One
 * segment is lit at a time: green for play, yellow for pause and red for stop, with play lit at
 * start. A press over an unlit segment marks it blue. Releasing over that same segment lights it,
 * clears the other two and raises PlayPauseStopClicked with 0, 1 or 2, while releasing elsewhere
 * drops the blue. Each change is drawn by Invalidate and the next OnPaint.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace LorvoRa {
	/// <summary>
	/// Green, yellow and red are the lit colours of play, pause and stop; blue marks a pressed
	/// segment not yet released.
	/// </summary>
	public enum Highlight { none, green, blue, yellow, red }

	public class PlayPauseStopCtrl : Control {
		public PlayPauseStopCtrl() {
			Assembly	assembly = Assembly.GetExecutingAssembly();
			System.IO.Stream	stream = assembly.GetManifestResourceStream("LorvoRa.graphics.playPauseStop.ico");
		
			_icon = new Icon(stream);
			MouseDown +=new MouseEventHandler(PlayPauseStopMouseDown);
			MouseUp += new MouseEventHandler(PlayPauseStopMouseUp);
			_play = Highlight.green;
			_pause = Highlight.none;
			_stop = Highlight.none;
			// 42 by 13 fits the painted layout: play at x 0-12, pause at 15-27 and stop at 30-41,
			// with gaps at 13-14 and 28-29.
			Size = new Size(BaseGlobals.MultiAdjust(42, true, true), BaseGlobals.MultiAdjust(13, true, true));
		}
		Icon	_icon;
		Highlight	_play;
		Highlight	_pause;
		Highlight	_stop;

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint (e);

			Color	backgroundColor = BackColor;
			Color	lightRed		= Color.Red;
			Color	blue			= Color.Aqua;
			Color	green			= Color.FromArgb(0, 255, 0);
			Color	yellow			= Color.FromArgb(255, 255, 0);

			if (_play == Highlight.green) {
				BaseGlobals.FillRectangle(e.Graphics, green, 0, 0, 13, 13, false);
			}
			else if (_play == Highlight.blue) {
				BaseGlobals.FillRectangle(e.Graphics, blue, 0, 0, 13, 13, false);
			}
			else {
				BaseGlobals.FillRectangle(e.Graphics, backgroundColor, 0, 0, 13, 13, false);
			}

			if (_pause == Highlight.yellow) {
				BaseGlobals.FillRectangle(e.Graphics, yellow, 15, 0, 13, 13, false);
			}
			else if (_pause == Highlight.blue) {
				BaseGlobals.FillRectangle(e.Graphics, blue, 15, 0, 13, 13, false);
			}
			else {
				BaseGlobals.FillRectangle(e.Graphics, backgroundColor, 15, 0, 13, 13, false);
			}

			if (_stop == Highlight.red) {
				BaseGlobals.FillRectangle(e.Graphics, lightRed, 30, 0, 12, 13, false);
			}
			else if (_stop == Highlight.blue) {
				BaseGlobals.FillRectangle(e.Graphics, blue, 30, 0, 12, 13, false);
			}
			else {
				BaseGlobals.FillRectangle(e.Graphics, backgroundColor, 30, 0, 12, 13, false);
			}
			// The icon is drawn last so it lies over all three fills.
			BaseGlobals.DrawIcon(e.Graphics, _icon, 0, 0, false);
		}

		private void PlayPauseStopMouseDown(object sender, MouseEventArgs e) {
			// A press on the segment that is already lit matches no branch and returns without a
			// repaint.
			if (e.X <= BaseGlobals.MultiAdjust(13, true, true) && _play != Highlight.green) {
				_play = Highlight.blue;
			}
			else if (e.X >= BaseGlobals.MultiAdjust(14, true, true) && e.X <= BaseGlobals.MultiAdjust(28, true, true) && _pause != Highlight.yellow) {
				_pause = Highlight.blue;
			}
			else if (e.X >= BaseGlobals.MultiAdjust(29, true, true) && _stop != Highlight.red) {
				_stop = Highlight.blue;
			}
			else {
				return;
			}

			Invalidate();
		}

		private void PlayPauseStopMouseUp(object sender, MouseEventArgs e) {
			// A press on one segment released over another leaves the first one blue through these
			// checks; the sweep below clears it.
			if (e.X <= BaseGlobals.MultiAdjust(13, true, true)) {
				if (_play == Highlight.blue) {
					_play = Highlight.green;
					_pause = Highlight.none;
					_stop = Highlight.none;

					// fire play event
					if (PlayPauseStopClicked != null)
						PlayPauseStopClicked(0);
				}
				else if (_play != Highlight.green) {
					_play = Highlight.none;
				}
			}
			else if (e.X >= BaseGlobals.MultiAdjust(14, true, true) && e.X <= BaseGlobals.MultiAdjust(28, true, true)) {
				if (_pause == Highlight.blue) {
					_play = Highlight.none;
					_pause = Highlight.yellow;
					_stop = Highlight.none;

					// fire pause event
					if (PlayPauseStopClicked != null)
						PlayPauseStopClicked(1);
				}
				else if (_pause != Highlight.yellow) {
					_pause = Highlight.none;
				}
			}
			else if (e.X >= BaseGlobals.MultiAdjust(29, true, true)) {
				if (_stop == Highlight.blue) {
					_play = Highlight.none;
					_pause = Highlight.none;
					_stop = Highlight.red;

					// fire stop event
					if (PlayPauseStopClicked != null)
						PlayPauseStopClicked(2);
				}
				else if (_stop != Highlight.red) {
					_stop = Highlight.none;
				}
			}

			if (_play == Highlight.blue) {
				_play = Highlight.none;
			}
			if (_pause == Highlight.blue) {
				_pause = Highlight.none;
			}
			if (_stop == Highlight.blue) {
				_stop = Highlight.none;
			}

			Invalidate();
		}

		#region Events
		/// <summary>
		/// Raised only when the lit segment changes, after the fields are updated and before
		/// Invalidate.
		/// </summary>
		public event PlayPauseStopSelected PlayPauseStopClicked;
		#endregion

		public delegate void PlayPauseStopSelected(int result);
	}
}
