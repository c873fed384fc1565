/*
 * Label that draws its own text in black through BaseGlobals.DrawString instead of the default
 * label painting, so ForeColor has no effect on it.
 */
using System.Drawing;
using System.Windows.Forms;
using QUATEVOJobs;
using QUATEVOLanguage;
using QUATEVOProtocol;
using LorvoRa;

namespace QUATEVOJobs
{
    public class LabelINF : System.Windows.Forms.Label 
    {
        private bool _fullFramework;
        public LabelINF(bool fullframework)
        {
            this._fullFramework = fullframework;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The horizontal offset passed to DrawString is -1 when the constructor flag is true
            // and -2 otherwise; the vertical offset is always 0.
            int subtractThis = -1;
            if(!this._fullFramework)
            {
                subtractThis = -2;
            }
            BaseGlobals.DrawString(e.Graphics,
                this.Text,
                this.Font,
                System.Drawing.Color.Black,
                subtractThis,
                0, false);
        }
    }
}
