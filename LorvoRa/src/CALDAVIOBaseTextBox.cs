using System;
using System.Windows.Forms;
using System.Drawing;


namespace LorvoRa
{
    /// <summary>
    /// Description of CALDAVIOBaseTextBox.
    /// </summary>
    public class CALDAVIOBaseTextBox : TextBox
    {
        /// <summary>
        /// coredll.dll exists only on Windows CE; ShowSip calls this only on that platform, so
        /// desktop runs never load it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("coredll.dll")]
        protected static extern
        bool SipShowIM(int dwFlag);

        /// <summary>
        /// This sets up the class, and sets up the read onlyy and sip properties.
        /// </summary>
        public CALDAVIOBaseTextBox()
        {
            ReadOnly = false;
            _readOnly = false;
            // Hides the on-screen keyboard when a box is created, while _readOnly is still false.
            ShowSip(false);
        }

        bool _displaySIP = false;
        
        /// <summary>
        /// The DisplaySIP property of the CALDAVIOBaseTextBox class.
        /// </summary>
        public bool DisplaySIP
        {
            get
            {
                return _displaySIP;
            }
            set
            {
                _displaySIP = value;
            }

        }

        /// <summary>
        /// The font property of the CALDAVIOBaseTextBox class.
        /// </summary>
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
            }

        }
        
        bool _readOnly = false;
        /// <summary>
        /// The ReadOnly property of the CALDAVIOBaseTextBox class.
        /// </summary>
        public new bool ReadOnly
        {
            get
            {
                return _readOnly;
            }
            set
            {
                // The base stays editable; typing is blocked in the key handlers instead.
                base.ReadOnly = false;  // keep the base editable; key input is blocked instead.
                _readOnly = value;
            }
        }

        /// <summary>
        /// Overriden method exposing the OnGotFocus event of the CALDAVIOBaseTextBox.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            ShowSip(true);
        }

        /// <summary>
        /// Overriden method exposing the OnLostFocus event of the CALDAVIOBaseTextBox.
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            ShowSip(false);
        }

        /// <summary>
        /// This method is called from the OnGotFocus and OnLostFocus event to
        /// make sure the SubmitInput panel shows or hides itself.
        /// </summary>
        /// <param name="show">Boolean to wether to show or hide.</param>
        public void ShowSip(bool show)
        {
            // A read-only box never shows or hides the keyboard, so one left open by another
            // control stays open.
            if (!_readOnly)
            {
                if (Environment.OSVersion.Platform == PlatformID.WinCE)  // means must be a mobile device
                {
                    if (show)
                    {
                        // Show SIP = 1.
                        SipShowIM(1);
                    }
                    else
                    {
                        // Hide SIP = 0.
                        SipShowIM(0);
                    }
                }
            }
        }


        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Marking the key handled and not calling the base blocks typing while the box still
            // takes focus.
            if (_readOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (_readOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnKeyPress(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (_readOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnKeyUp(e);
        }
   }
}
