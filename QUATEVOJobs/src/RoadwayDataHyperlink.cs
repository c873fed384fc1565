/*
 * Draws a small clickable label naming a channel, alert and zone, and reports those three numbers
 * when it is clicked. Each number is a zero-based index where -1 means none, and the label shows
 * them one-based, such as "Ch3-A2-Z1". Callers should set ChannelNumber, then AlertNumber, then
 * ZoneNumber, because each setter reads the ones before it. UpdateHyperlink repaints only once
 * some setter has changed a stored value. Painting goes through an off-screen bitmap. A left press
 * turns the label cyan, and a left release inside the control raises HyperlinkToSetup.
 */
using QUATEVOProtocol;
using LorvoRa;
using System.Drawing;
using System.Windows.Forms;
using QUATEVOLanguage;
using System.Globalization;
namespace QUATEVOJobs
{
    public class RoadwayDataHyperlink : System.Windows.Forms.Control
    {
        /// <summary>
        /// Handlers receive the values returned by the three getters, so any of them may be -1.
        /// </summary>
        public delegate void RoadwayDataHyperlinkEvent(int channel, int alert, int zone);
        /// <summary>
        /// Event raised when the hyperlink is pressed.
        /// </summary>
        public event RoadwayDataHyperlinkEvent HyperlinkToSetup;

        /// <summary>
        /// Zero-based channel index, with -1 meaning no channel is selected.
        /// </summary>
        private int _channelNumber;
        private int _alertNumber;
        private int _zoneNumber;
        /// <summary>
        /// Set by a left mouse press and cleared on release; while it is set, OnPaint draws in cyan
        /// instead of white.
        /// </summary>
        private bool _hyperlinkPressed;
        /// <summary>
        /// Off-screen buffer sized from the scaled Width and Height at construction; OnPaint
        /// redraws it in full each time before copying it to the screen.
        /// </summary>
        private Bitmap _bitmap;
        /// <summary>
        /// Set whenever a setter changes a stored number; UpdateHyperlink checks it.
        /// </summary>
        private bool _update;
        /// <summary>
        /// Unscaled design size of 66 by 19, used to center the text and draw the border, while
        /// Width and Height hold the MultiAdjust-scaled size.
        /// </summary>
        private int _normalWidth;
        private int _normalHeight;

        public RoadwayDataHyperlink()
        {
            // Member variables.
            Width = BaseGlobals.MultiAdjust(66);
            Height = BaseGlobals.MultiAdjust(19);
            _normalWidth = 66;
            _normalHeight = 19;

            _channelNumber = -1;
            _alertNumber = -1;
            _zoneNumber = -1;
            _hyperlinkPressed = false;
            // Created after Width and Height are assigned so the buffer matches the scaled control
            // size.
            _bitmap = new Bitmap(Width, Height);
            _update = false;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public int ChannelNumber
        {
            get
            {
                // An out-of-range stored value is written back as -1, so every read yields -1 or a
                // valid index.
                if (_channelNumber < -1 || _channelNumber > 7)
                    _channelNumber = -1;
                return _channelNumber;
            }
            set
            {
                int newChannelNumber = value;

                // Any negative input counts as -1 in the change check, so setting -5 while already
                // at -1 does not flag an update.
                if (newChannelNumber < 0)
                    newChannelNumber = -1;
                if (newChannelNumber > 8)
                    newChannelNumber = 8;

                if (newChannelNumber != _channelNumber)
                {
                    _channelNumber = value;
                    _update = true;
                }
            }
        }

        public int AlertNumber
        {
            get
            {
                if (_alertNumber < -1 || _alertNumber > 3)
                    _alertNumber = -1;
                return _alertNumber;
            }
            set
            {
                int newAlertNumber = value;

                // An alert is meaningful only under a channel, so without one it is forced to -1.
                if(ChannelNumber < 0)
                    newAlertNumber = -1;
                if(newAlertNumber > 4)
                    newAlertNumber = 4;

                if (newAlertNumber != _alertNumber)
                {
                    _alertNumber = newAlertNumber;
                    _update = true;
                }
            }
        }

        public int ZoneNumber
        {
            get
            {
                if (_zoneNumber < -1 || _zoneNumber > 3)
                    _zoneNumber = -1;
                return _zoneNumber;
            }
            set
            {
                int newZoneNumber = value;

                // A zone needs both a channel and an alert; if either is -1, the zone becomes -1.
                if(ChannelNumber < 0 || AlertNumber < 0)
                    newZoneNumber = -1;
                if(newZoneNumber > 3)
                    newZoneNumber = 3;

                if (newZoneNumber != _zoneNumber)
                {
                    _zoneNumber = newZoneNumber;
                    _update = true;
                }
            }
        }

        /// <summary>
        /// Left empty so the base class does not erase the background; OnPaint covers the whole
        /// surface itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Given the very frequency this event is raised, I've
            // decided to disable it entirely and draw directly to
            // the screen.
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics grfx = Graphics.FromImage(_bitmap);

            grfx.Clear(Color.Black);

            string label = QUATEVOStrings.STR("Channels");

            int channelNumber = ChannelNumber;

            if (channelNumber >= 0)
            {
                // Converts to one-based for display, so stored channel 2 shows as "Ch3".
                channelNumber++;

                label = QUATEVOStrings.STR("Ch") + channelNumber.ToString(CultureInfo.InvariantCulture);

                int alertNumber = AlertNumber;
                if (alertNumber >= 0)
                {
                    alertNumber++;

                    // With a zone, tight "-" separators keep the three parts within the width, as
                    // in "Ch3-A2-Z1". Without one, spaced separators are used, as in "Ch3 - A2".
                    if (_zoneNumber >= 0)
                    {
                        label += "-" + QUATEVOStrings.STR("A") + alertNumber.ToString(CultureInfo.InvariantCulture);

                        int zoneNumber = ZoneNumber;
                        if (zoneNumber >= 0)
                        {
                            zoneNumber++;
                            label += "-" + QUATEVOStrings.STR("Z") + zoneNumber.ToString(CultureInfo.InvariantCulture);
                        }
                    }
                    else
                        label += " - " + QUATEVOStrings.STR("A") + alertNumber.ToString(CultureInfo.InvariantCulture);
                }
            }

            if (label.Length > 0)
            {
                Font labelFont = new Font("Tahoma", 8, FontStyle.Bold);

                int txtWidth = (int)grfx.MeasureString(label, labelFont).Width;
                // Centers within the unscaled width; a 40-pixel label gives a left edge of (66 -
                // 40) / 2 = 13.
                int txtLeft = (_normalWidth - txtWidth) / 2;
                int txtTop = 2;

                if (_hyperlinkPressed)
                {
                    BaseGlobals.DrawString(grfx, label, labelFont, Color.FromArgb(0, 255, 255),
                        txtLeft, txtTop, false);
                    // Underline 12 pixels below the text top, inset 2 pixels on the left and 3 on
                    // the right.
                    BaseGlobals.DrawLine(grfx, Color.FromArgb(0, 255, 255),
                        txtLeft + 2, txtTop + 12, txtLeft + txtWidth - 3, txtTop + 12, false);
                    BaseGlobals.DrawRectangle(grfx, Color.FromArgb(0, 255, 255),
                        0, 0, _normalWidth, _normalHeight, false);
                }
                else
                {
                    BaseGlobals.DrawString(grfx, label, labelFont, Color.White,
                        txtLeft, txtTop, false);
                    BaseGlobals.DrawLine(grfx, Color.White,
                        txtLeft + 2, txtTop + 12, txtLeft + txtWidth - 3, txtTop + 12, false);
                    BaseGlobals.DrawRectangle(grfx, Color.White,
                        0, 0, _normalWidth, _normalHeight, false);
                }
            }

            // The buffer is copied at 0,0 after the screen is cleared.
            e.Graphics.Clear(Color.Black);
            e.Graphics.DrawImage(_bitmap, 0, 0);

            grfx.Dispose();
        }

        protected override void OnMouseDown(MouseEventArgs mea)
        {
            if (mea.Button == MouseButtons.Left)
            {
                _hyperlinkPressed = true;
                Invalidate();
            }
            base.OnMouseDown(mea);
        }

        protected override void OnMouseUp(MouseEventArgs mea)
        {
            // Only a release that follows a left press counts.
            if (mea.Button == MouseButtons.Left && _hyperlinkPressed)
            {
                _hyperlinkPressed = false;
                Invalidate();

                // The event fires only if the release lands within the control's bounds, edges
                // included, so dragging off before releasing cancels the click. The pressed color
                // is cleared either way.
                if (mea.X >= 0 && mea.X <= Width &&
                    mea.Y >= 0 && mea.Y <= Height && HyperlinkToSetup != null)
                    HyperlinkToSetup(ChannelNumber, AlertNumber, ZoneNumber);
            }
            base.OnMouseUp(mea);
        }

        public void UpdateHyperlink()
        {
            if (_update)
                Refresh();
        }
    }
}
