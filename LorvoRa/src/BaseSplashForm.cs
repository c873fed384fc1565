/*
 * Shows a borderless 240 by 320 splash form whose background is a bitmap loaded from the embedded
 * resource the caller names. A Windows Forms timer started in the constructor disposes the form
 * after the given interval in milliseconds. On the compact framework the form sits at the origin
 * and on load asks the shell to hide the taskbar, input panel button and start icon. On the full
 * framework it is placed at the given position.
 */
#region Using directives

using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;


#endregion

namespace LorvoRa
{
  /// <summary>
  /// Splash Form.
  /// </summary>
  public class BaseSplashForm : Form
  {
    // defines borders that indicate screen mode
    [DllImport("aygshell.dll")]
    static extern uint SHFullScreen(IntPtr hwndRequester, uint dwState);   

    #region Declarations
    protected Graphics _g;
    protected Icon _iconCE = null;
    /// <summary>
    /// Flags for SHFullScreen, combined into _screenModeMask in the constructor.
    /// </summary>
    uint SHFS_HIDETASKBAR = 2;
    uint SHFS_HIDESIPBUTTON = 8;
    uint SHFS_HIDESTARTICON = 32;
    uint _screenModeMask;

    private Image _backgroundImage;
    private Timer _timer;
    #endregion

    private void BaseFormPaint(object sender, PaintEventArgs e)
    {
      e.Graphics.DrawImage(_backgroundImage, 0, 0);
    }

    public BaseSplashForm(Point pos, string streamString, int interval)
      : base()
    {
      _screenModeMask = SHFS_HIDESTARTICON | SHFS_HIDETASKBAR | SHFS_HIDESIPBUTTON;  // border removal mask

      FormBorderStyle = FormBorderStyle.None;
      ControlBox = false;
      ClientSize = new Size(240, 320);
      BackColor = Color.FromArgb(25, 45, 61);
      Assembly assem = Assembly.GetExecutingAssembly();
      _backgroundImage = new Bitmap(assem.GetManifestResourceStream(streamString));
      Icon = new Icon(assem.GetManifestResourceStream("LorvoRa.graphics.ssmce.ico"));
      _iconCE = new Icon(assem.GetManifestResourceStream("LorvoRa.graphics.ssmceT.ico"), 16, 16);
      MaximizeBox = false;
      MinimizeBox = false;
      Paint += new PaintEventHandler(BaseFormPaint);
      _timer = new Timer();
      _timer.Tick += new EventHandler(TimerTick);
      _timer.Interval = interval;
      _timer.Enabled = true;
      _g = CreateGraphics();
      if (BaseGlobals.FullFramework)
      {
        Location = pos;
      }
      else
      {
        Location = new Point(0, 0);
      }
    }
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }
    protected override void OnLoad(EventArgs e)
    {     
      ScreenMode(_screenModeMask);
      base.OnLoad(e);
    }
    protected void ScreenMode(uint mask)
    {
      if (!BaseGlobals.FullFramework)
      {
        // Handle to the window this windows message request
        Capture = true;
        // Briefly capturing the mouse makes this form the capture window, so GetCapture returns
        // its handle for SHFullScreen.
        IntPtr handle = GetCapture();
        Capture = false;
        SHFullScreen(handle, mask);
      }
    }
    private void TimerTick(object sender, EventArgs e)
    {
      // The first tick disposes the form, which ends the splash.
      Dispose(true);
    }
    [DllImport("coredll.dll")]
    public static extern IntPtr GetCapture();


  }
  
}
