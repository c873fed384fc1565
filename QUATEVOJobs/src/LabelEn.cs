using System.Windows.Forms;
using System.Drawing;

namespace QUATEVOJobs
{
    /// <summary>
    /// A label that registers the MouseEnter and MouseLeave events.
    /// </summary>
    public class LabelEn : Label
    {
        bool _fullFramework;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public LabelEn(bool fullframework)
        {
            _fullFramework = fullframework;
        }

        /// <summary>
        /// Event fired when the label is drawn.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            //adjust for compact framework lack of gdi+ support
            int adj = 0;
            // Shifts the text one pixel left when not on the full framework.
            if (!_fullFramework)
            {
                adj = -1;
            }

            // Draws the text with no background fill and always in black, whatever ForeColor is
            // set.
            e.Graphics.DrawString(Text, Font, new SolidBrush(Color.Black), new Rectangle(adj, 0, Width, Height));
        }

    }
}
