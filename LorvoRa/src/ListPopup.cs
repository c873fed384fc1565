using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
 
namespace LorvoRa
{
    public class ListPopup : BaseDlgBox
    {
        private Point _referencePt = new Point();
        /// <summary>
        /// Width used when the constructor receives zero or a negative value.
        /// </summary>
        private int _WIDTH = 188;
        private int _OFFSET = 4;
 
        private ArrayList _list;
 
        public ListPopup(int width)
        {
            _referencePt = new Point();
            if (width > 0)
                Width = width;
            else
                Width = _WIDTH;
        }
 
        /// <summary>
        /// Sets the lines shown in the popup and resizes the popup to fit them.
        /// </summary>
        public ArrayList List
        {
            set
            {
                _list = value;
                // Each line takes 11 pixels, plus 4 × _OFFSET of padding; 3 lines give 49. The
                // list must not be null, since Count is read directly.
                Height = _list.Count * 11 + 4 * _OFFSET;
                Invalidate();
            }
        }
 
        /// <summary>
        /// Method called to draw the popup.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Draw the strings
            Graphics g;
            Font f;
            Brush b;
 
            g = Graphics.FromImage(_bitmap);
            f = BaseGlobals.MultiAdjust(Font, true, true);
            b = new SolidBrush(Color.Black);
            if (_list != null)
            {
                for (int i = 0; i < _list.Count; ++i)
                {
                    string s = _list[i].ToString();
                    // A colon at the very end leaves nothing for the second column, so only the
                    // label is drawn.
                    int index = s.IndexOf(":");
                    if (index > -1)
                    {
                        g.DrawString(s.Substring(0, index + 1), f, b, _OFFSET + 3, i * 11 + _OFFSET);
 
                        if (index + 1 < s.Length)
                        {
                            g.DrawString(s.Substring(index + 1), f, b, _OFFSET + 80, i * 11 + _OFFSET);
                        }
                    }
                    else
                    {
                        g.DrawString(s, f, b, _OFFSET + 3, i * 11 + _OFFSET);
                    }
                }
            }
            base.OnPaint(e);
            g.Dispose();
        }
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }
    }
}
