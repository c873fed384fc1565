/*
 * Shows an owner-drawn panel of the driver's connection state (status, device, port type and
 * speed, connected duration, failure count and rate) and opens the driver error log on request.
 * The constructor zeroes the driver's shared failure counters and caches the display strings, and
 * OnPaint draws them into the base class bitmap. Each RefreshStatusDlg call compares the cached
 * strings with the driver's current values, invalidates only the areas that changed and forces one
 * Update at the end. Clicking the underlined link writes the log to a file and opens it in Notepad
 * or a built-in viewer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Timers;
using LorvoRa;
using LorvoRa.Time;
using QUATEVOProtocol;
using QUATEVOLanguage;
using WxCommunication;

namespace BrabeRex
{
  public class CommStatusDlg : BaseDlgBox
  {
    /// <summary>
    /// Imports the C runtime _spawnl, whose argument list must end with a null entry;
    /// DisplayErrorLog uses it to start Notepad without waiting.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint="_spawnl")]
    private static extern int SpawnApp(int mode, string cmdname, string app, string arg1, string none);
    [DllImport("kernel32.dll", SetLastError=true)]
    private static extern int GetWindowsDirectory(
      StringBuilder sb,
      int maxSize
      );

    private Font _font;
    /// <summary>
    /// Cached copies of the shown values; RefreshStatusDlg compares them with the driver's values
    /// to choose which regions to invalidate.
    /// </summary>
    private string _deviceIdStr; 
    private string _speedStr;    
    private string _statusStr;
    private string _durationStr;
    /// <summary>
    /// Set when the left button went down on the View Error Log link, so only the matching mouse-up
    /// acts on it.
    /// </summary>
    private bool _viewLogDwn;
    private float _failRate;
    private int _failCnt;
    private FileViewerForm _fileViewerForm;

    public CommStatusDlg(int width, int height, Form parent) : base()
    {
      Title = QUATEVOStrings.STR("Connection Info");
      ShowTitleBar = true;

      // Opening the dialog resets the failure rate and count in the driver's shared info struct,
      // not only the local copies.
      _failRate = QUATEVODriver._commInfoStruct._failRate = 0;
      _failCnt = QUATEVODriver._commInfoStruct._failCnt = 0;
      _deviceIdStr = QUATEVODriver._commInfoStruct._deviceId;
      _speedStr = QUATEVODriver._commInfoStruct._speed;
      _statusStr = StatusString;    
      _durationStr = CalculateDuration();

      _font = new Font("Tahoma",8,FontStyle.Bold);

      Width = width;
      Height = height;
      _viewLogDwn = false;
      _fileViewerForm = null;
    }//constructor

    /// <summary>
    /// Maps the driver status to the shown text; any status not listed, such as Writing, shows as
    /// disconnected. RefreshStatusDlg compares against these exact strings, so changing the wording
    /// here must be matched there.
    /// </summary>
    public string StatusString
    {
      get { string str = "disconnected";
        switch(QUATEVODriver._commInfoStruct._status)
        { case CommStatus.Connected: str = "connected";
            break;
          case CommStatus.Connecting: str = "connecting";
            break;
          case CommStatus.Disconnected: str = "disconnected";
            break;
          case CommStatus.NoResponse: str = "no response";
            break;
        }
        return str;
      }
    }//StatusString

    protected override void OnPaint(PaintEventArgs e)
    {
      // Text is drawn into the base class _bitmap, and base.OnPaint is called only after every
      // string is in place.
      Graphics g = Graphics.FromImage(_bitmap);
      
      Color color = Color.Black;

      BaseGlobals.DrawString(g, QUATEVOStrings.STR("Status:  "), _font, color, 8, 23, false); 
      BaseGlobals.DrawString(g, _statusStr, _font, color, 70, 23, false);

      BaseGlobals.DrawString(g, QUATEVOStrings.STR("Device:  "), _font, color, 8, 38, false); 
      BaseGlobals.DrawString(g, _deviceIdStr, _font, color, 70, 38, false);

      BaseGlobals.DrawString(g, QUATEVOStrings.STR("Type:"), _font, color, 8, 53, false); 

      // Only the serial type shows the speed, in a smaller font beside the type label.
      if (QUATEVODriver.SettingsStruct._portType == CommType.Serial)
      {
        BaseGlobals.DrawString(g, QUATEVOStrings.STR("serial"), _font, color, 70, 53, false);
        BaseGlobals.DrawString(g, "(" + _speedStr + ")", new Font("Tahoma",7,FontStyle.Regular), color, 105, 55, false);
      }
      else if (QUATEVODriver.SettingsStruct._portType == CommType.Network)
      {
        BaseGlobals.DrawString(g, QUATEVOStrings.STR("tcp/ip"), _font, color, 70, 53, false);
      }
      else if (QUATEVODriver.SettingsStruct._portType == CommType.Virtual)
      {
        BaseGlobals.DrawString(g, QUATEVOStrings.STR("virtual"), _font, color, 70, 53, false);
      }

      BaseGlobals.DrawString(g, QUATEVOStrings.STR("Duration:  "), _font, color, 8, 68, false); 
      BaseGlobals.DrawString(g, _durationStr, _font, color, 70, 68, false); 
      //--------------------------------------------------------------------------------------
      BaseGlobals.DrawString(g, QUATEVOStrings.STR("Failures:...  "), _font, color, 8, 90, false); 
      // Count and rate are read from the driver, not from the cached fields; the P format shows a
      // rate of 0.05 as 5.00 % under usual culture settings.
      BaseGlobals.DrawString(g, QUATEVOStrings.STR("Count:  ") + QUATEVODriver._commInfoStruct._failCnt.ToString(), _font, color, 36, 105, false); 
      BaseGlobals.DrawString(g, QUATEVOStrings.STR("Rate:  ") + QUATEVODriver._commInfoStruct._failRate.ToString("P"), _font, color, 36, 120, false); 
      // This position must match the 80 by 15 hit rectangle tested in OnMouseDown and OnMouseUp.
      BaseGlobals.DrawString(g, QUATEVOStrings.STR("View Error Log "), new Font("Tahoma",8,FontStyle.Bold | FontStyle.Underline), color, 36, 135, false); 


      base.OnPaint (e);
      g.Dispose();
    }//OnPaint

    private string CalculateDuration()
    {
      // Without a connected timestamp the span stays zero and shows as 00:00:00.
      TimeSpan timeSpan = new TimeSpan(0);

      if(QUATEVODriver._commInfoStruct._connectedTimestamp != null)
      {
        Timestamp conTimestamp = QUATEVODriver._commInfoStruct._connectedTimestamp;
        Timestamp currTimestamp = new Timestamp();
        timeSpan = new TimeSpan(currTimestamp.Ticks - conTimestamp.Ticks);
      }

      // Only the hour, minute and second parts are formatted, two digits each, e.g. 1 h 5 min 9 s
      // gives 01:05:09.
      return String.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
    }

    public void RefreshStatusDlg()
    {
      bool doUpdate = false;
      int errorCnt = QUATEVODriver.Errors.ErrorCount;

      if(_failCnt != errorCnt)
      {
        _failCnt = QUATEVODriver._commInfoStruct._failCnt;
        // Each changed field invalidates only its own value area, passed through MultiAdjust, and
        // sets doUpdate so a single Update repaints them together.
        Invalidate(BaseGlobals.MultiAdjust(new Rectangle(75, 105, 60, 15), true, true, false));
        doUpdate = true;
      }

      if(_failRate != QUATEVODriver._commInfoStruct._failRate)
      {
        _failRate = QUATEVODriver._commInfoStruct._failRate;
        Invalidate(BaseGlobals.MultiAdjust(new Rectangle(69, 120, 60, 15), true, true, false));
        doUpdate = true;
      }

      string devID = QUATEVODriver._commInfoStruct._deviceId.ToString();
      devID = devID.PadLeft(4, '0');

      if(_deviceIdStr != QUATEVODriver.MultidropID)
      {
        _deviceIdStr = QUATEVODriver.MultidropID;
        Invalidate(BaseGlobals.MultiAdjust(new Rectangle(70, 38, (_deviceIdStr.Length * 10), 15), true, true, false));
        doUpdate = true;
      }

      // For a serial port the speed text is rebuilt from the baud setting on each call: any bps is
      // stripped and the translated bps suffix added after a space, so text 9600bps becomes 9600
      // bps, and the result is written back to the driver's shared info.
      if (QUATEVODriver.SettingsStruct._portType == CommType.Serial)
      {
        WxCommPort.WxCommSettingsStruct settingsStruct = QUATEVODriver.SettingsStruct;
        devID = settingsStruct._portBaud.ToString();
        devID = devID.Replace("bps", "");
        devID = devID + " " + QUATEVOStrings.STR("bps");
        QUATEVODriver._commInfoStruct._speed = devID;
      }

      if(_speedStr != QUATEVODriver._commInfoStruct._speed)
      {
        _speedStr = QUATEVODriver._commInfoStruct._speed;
        Invalidate(BaseGlobals.MultiAdjust(new Rectangle(70, 53, (_speedStr.Length * 10), 15), true, true, false));
        doUpdate = true;
      }


      if(_statusStr != StatusString)
      {
        _statusStr = StatusString;
        Invalidate(BaseGlobals.MultiAdjust(new Rectangle(70, 23, (_statusStr.Length * 10), 15), true, true, false));
        doUpdate = true;
      }
      
      // Duration is refreshed only while connected; the old and new HH:MM:SS strings are compared
      // character by character so only changed cells repaint.
      if(StatusString == "connected" && _durationStr != CalculateDuration())
      {
        string prevStr = _durationStr;
        _durationStr = CalculateDuration();
        for (int i=0; i<prevStr.Length && i<_durationStr.Length; i++)
        {
          if (prevStr[i] != _durationStr[i] )
          {
            // Each index is one character cell at y 68 starting from x 70: digits are 7 or 8 wide
            // and the colons at indexes 2 and 5 are 3 wide. Going from 00:01:59 to 00:02:00
            // changes indexes 4, 6 and 7, so three cells are invalidated.
            switch (i)
            {
              case 0:
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(70, 68, 8, 12), true, true, false));
                break;
              case 1:
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(77, 68, 8, 12), true, true, false));
                break;
              case 2:
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(84, 68, 3, 12), true, true, false));
                break;
              case 3:
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(87, 68, 8, 12), true, true, false));
                break;
              case 4:
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(94, 68, 8, 12), true, true, false));
                break;
              case 5:
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(101, 68, 3, 12), true, true, false));
                break;
              case 6:
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(104, 68, 8, 12), true, true, false));
                break;
              case 7:
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(111, 68, 16, 12), true, true, false));
                break;
              default:
                break;
            }
          }//if
        }//for
        doUpdate = true;
      }

      if(doUpdate)
        Update();
    }//RefreshStatusDlg

    protected override void OnMouseDown (MouseEventArgs e)
    {
      base.OnMouseDown (e);

      // if left button was pressed
      if (e.Button == MouseButtons.Left)
      {
        // Tests the same spot where OnPaint draws the link; the text is redrawn in yellow straight
        // onto the window as press feedback.
        if (BaseGlobals.MultiAdjust(36, 135, 80, 15, true, true, false).Contains(e.X, e.Y))
        {
          _viewLogDwn = true;
          Color color = Color.Yellow;
          BaseGlobals.DrawString(CreateGraphics(), QUATEVOStrings.STR("View Error Log"), new Font("Tahoma",8,FontStyle.Bold | FontStyle.Underline), color, 36, 135, false); 
        } 
      }

    }//OnMouseDown

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      
      // The link turns black again on any release after a press on it, but the log is built and
      // shown only if the left button is released still inside the link, so dragging off cancels.
      if (_viewLogDwn)
      {
        Color color = Color.Black;
        BaseGlobals.DrawString(CreateGraphics(), QUATEVOStrings.STR("View Error Log"), new Font("Tahoma",8,FontStyle.Bold | FontStyle.Underline), color, 36, 135, false); 
        // if left button was pressed
        if (e.Button == MouseButtons.Left)
        {
          if (BaseGlobals.MultiAdjust(36, 135, 80, 15, true, true, false).Contains(e.X, e.Y))
          {
            BuildErrorLog();
            DisplayErrorLog();
          }
        }
      }
      _viewLogDwn = false;
    }//OnMouseUp

    public void BuildErrorLog()
    {
      Timestamp conTimestamp = QUATEVODriver._commInfoStruct._connectedTimestamp;

      // Overwrites ss200errors.log in the current working directory, which DisplayErrorLog then
      // opens by the same relative name.
      StreamWriter outfile = new StreamWriter("ss200errors.log", false);
      outfile.WriteLine();
      outfile.WriteLine("--------------------------------------------------------------------------------------------------------------");
      outfile.WriteLine("   " + QUATEVOStrings.STR("YYYY-DD-MM HH:MM:SS:MMM") + "   /   " + QUATEVOStrings.STR("Code") + "  /   " + QUATEVOStrings.STR("ID") + "    /     " + QUATEVOStrings.STR("Explanation"));
      outfile.WriteLine("--------------------------------------------------------------------------------------------------------------");

      // Entries go out from the highest index down to 0; with no entries only the header is
      // written.
      int entryNum = QUATEVODriver.DriverErrorLog.NumEntries - 1;
      while ( entryNum >= 0)
      {
        string entry = QUATEVODriver.DriverErrorLog.GetEntry(entryNum);
        outfile.WriteLine(entry);
        entryNum --;
      }

      outfile.Close();
    }

    public void DisplayErrorLog()
    { 
      // When BaseGlobals.FullFramework is set, Notepad is started from the Windows directory and
      // not waited for; otherwise the log opens in a FileViewerForm with no parent.
      if (BaseGlobals.FullFramework)
      {
        StringBuilder windowsFolder = new StringBuilder(256);

        GetWindowsDirectory(windowsFolder, 256);
        //Note: _P_DETACH doesn't detach! Use _P_NOWAIT.
        const int _P_NOWAIT = 1;
        // cmdname is the full path, the next argument becomes argv[0], then the file name, and
        // null ends the list.
        SpawnApp(_P_NOWAIT, windowsFolder.ToString() + @"\Notepad.exe", @"Notepad.exe", "ss200errors.log", null);
      }
      else
      {
        Form parentform = null;
        _fileViewerForm = new FileViewerForm(ref parentform, new Point(0,0), false, false, false, "ss200errors.log");
        _fileViewerForm.Text = QUATEVOStrings.STR("Communication Error Log");
        _fileViewerForm.Show();
        _fileViewerForm.BringToFront();
      }
      
      
    }//DisplayErrorLog
  }//class
}//namespace
