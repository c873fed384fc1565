/*
 * Wraps one CommunicationForm as a homepage job. The constructor loads the job's icons from
 * embedded resources and builds the form unshown at the origin, and StartJob or QuickStart later
 * show it at a given point. Status changes reported by the form through CommEvent become homepage
 * text and are passed to listeners through RefreshJob and NewContent. Every close of the form is
 * cancelled and turned into a hide, so one form instance is reused, and SystemExit sends shutdown
 * messages before closing the driver port.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using LorvoRa;
using LorvoRa.Time;
using QUATEVOProtocol;
using QUATEVOLanguage;
using WxCommunication;
using System.Timers;

namespace BrabeRex
{
  public class CommJob : BaseJob
  {
    public delegate void HomepageMessage(string msg);
    public event HomepageMessage  RefreshJob;
    public delegate void NewHomepageContent(string device);
    public event NewHomepageContent NewContent;
    public delegate void UpdateShortcutEvent();
    public event UpdateShortcutEvent UpdateShortcut;

    public Point CommFormLocation
    {
      get { return _commForm.ActualLocation; }
      set { _commForm.ActualLocation = value; }
    }

    /// <summary>
    /// Reads the driver's shared status, not this job's _prevStatus; any status other than
    /// Disconnected, Connecting included, gives false.
    /// </summary>
    public bool IsQuickConnectActive
    {
      get { if(QUATEVODriver._commInfoStruct._status == CommStatus.Disconnected)
            { return true; }
            return false;
          }
    } //IsQuickConnectActive


    public Icon QuickConnectIcon
    {
      get { return _quickConIcon; }
    }

    public bool IsCommFormVisible
    {
      get { return _commForm.Visible; }
    }

    private CommunicationForm _commForm;
    private Icon _quickConIcon;
    /// <summary>
    /// Status from the previous CommEvent; HandleCommEvent uses it to decide whether a new
    /// Connected status closes the form.
    /// </summary>
    private CommStatus _prevStatus;

    public CommJob( ref Form parent ) : base( ref parent )
    {
      Assembly assem = Assembly.GetExecutingAssembly();
      Stream stm = assem.GetManifestResourceStream("BrabeRex.graphics.CommJob.ico");
      Icon recorderIcon = new Icon(stm, 28,28);
      _homepageString = QUATEVOStrings.STR("Communication");
      _homepageIcon = recorderIcon;

      stm = assem.GetManifestResourceStream("BrabeRex.graphics.CommJobDisabled.ico");
      _homepageIconDisabled = new Icon(stm, 28,28);

      stm = assem.GetManifestResourceStream("BrabeRex.graphics.QuickConnect.ico");
      _quickConIcon = new Icon(stm, 16,16);      

      // Built here at (0,0) without being shown; the null checks in StartJob and QuickStart
      // rebuild it only if the field has been cleared.
      _commForm = new CommunicationForm(ref parent, new Point(0,0), false, false, false);
      _commForm.CommEvent += new CommunicationForm.CommunicationEvent(HandleCommEvent);
      _commForm.Closing += new CancelEventHandler(CommFormClosing);

      _prevStatus = CommStatus.Disconnected;
      QUATEVODriver.CancelUpload = false;
    }//constructor


    public override int StartJob(Point pos)
    {
      if (_commForm == null)
      {
        _commForm = new CommunicationForm(ref _parent, pos, false, false, false);
        _commForm.CommEvent += new CommunicationForm.CommunicationEvent(HandleCommEvent);
        _commForm.Closing += new CancelEventHandler(CommFormClosing);
      }
      else
      {
        _commForm.ActualLocation = pos;
      }

      _commForm.Text = QUATEVOStrings.STR("Communication");
      _commForm.Show();
      _commForm.UpdateSettings();
      _commForm.BringToFront();

      return 1;
    }//StartJob

    public int QuickStart(Point pos)
    {
      if (_commForm == null)
      {
        _commForm = new CommunicationForm(ref _parent, pos, false, false, false);
        _commForm.CommEvent += new CommunicationForm.CommunicationEvent(HandleCommEvent);
        _commForm.Closing += new CancelEventHandler(CommFormClosing);
      }
      else if (!IsCommFormVisible)
      {
        // A form that is already visible keeps its position; only a hidden form is moved to pos
        // and shown.
        _commForm.ActualLocation = pos;
        _commForm.Show();
      }
      _commForm.Text = QUATEVOStrings.STR("Communication");
      _commForm.BringToFront();
      _commForm.Refresh();

      // Runs the form's connect handler directly, as if its connect button were pressed, with no
      // event args.
      _commForm.ConnectBtnClick(this, null);
      return 1;
    }//QuickStart

    public override void QuitJob()
    {
      // CommFormClosing cancels every close, so this only hides the form and does not dispose it.
      if (_commForm != null)
        _commForm.Close();
    }//QuitJob

    public void BringCommFormToFront()
    {
      if (_commForm != null)
        _commForm.BringToFront();
    }

    private void CommFormClosing(object sender, CancelEventArgs e)
    {
      // Cancelling keeps the form alive so StartJob and QuickStart can show it again without
      // rebuilding it.
      e.Cancel = true;
      _commForm.Hide();
      UpdateStatusIcon(_commForm.CommState);
    }

    private void HandleCommEvent(string device, CommStatus status)
    {
      Cursor.Current = Cursors.Default;
      switch(status)
      {
        case CommStatus.Disconnected: 
          _homepageString = QUATEVOStrings.STR("Communication");
          if (NewContent != null)
            NewContent( "None" );
          if (RefreshJob != null)
            RefreshJob("disconnected");
          break;

        case CommStatus.Connecting: 
          _homepageString = QUATEVOStrings.STR("Communication...connecting");
          if (RefreshJob != null)
            RefreshJob("connecting");
          break;

        case CommStatus.Connected: 
          _homepageString = QUATEVOStrings.STR("Communication");
          if (NewContent != null)
            NewContent(device);
          if (RefreshJob != null)
            RefreshJob("connected");
          // Closes, and through CommFormClosing hides, the form only on a direct jump from
          // Disconnected or Writing to Connected; after Disconnected, Connecting, Connected the
          // form stays visible.
          if ( _prevStatus == CommStatus.Disconnected ||
               _prevStatus == CommStatus.Writing )
            _commForm.Close();
          break;

        case CommStatus.NoResponse:
          _homepageString = QUATEVOStrings.STR("Communication");
          if (RefreshJob != null)
            RefreshJob("no response");
          break;
      }
      
      // Recorded for every status, including Writing, which the switch otherwise ignores.
      _prevStatus = status;
    }//HandleCommEvent

    private void UpdateStatusIcon(CommStatus status)
    {
      // The status argument is not read; listeners are only told to refresh the shortcut.
      if(UpdateShortcut != null)
        UpdateShortcut();
    }//UpdateStatusIcon
    
    public void SystemExit() 
    {
		try 
		{
	      // The two messages go out only while the link is Connected or Writing, the second set to
	      // ignore a timeout. Any exception from sending, closing the port or stopping the monitor
	      // is swallowed, so the remaining steps are skipped but the caller carries on.
	      if ( QUATEVODriver._commInfoStruct._status == CommStatus.Connected || QUATEVODriver._commInfoStruct._status == CommStatus.Writing )
          {
            S8_EnableFirewallMsg msg8 = new S8_EnableFirewallMsg();
            msg8.Communicate();
            X7_StartPushMsg msgX7 = new X7_StartPushMsg();
            msgX7.IgnoreTimeout = true;
            msgX7.Communicate();
          }
		  QUATEVODriver.ClosePort();
		  _commForm.StopMonitor();
		} 
		catch 
		{
		}

    }//SystemExit

    public void ResizeCommForm()
    {
      _commForm.Width = 240;
      _commForm.Height = 320;

      // Runs after the fixed 240 by 320 size is applied, so the layout uses the new bounds.
      _commForm.LayoutControls();
    }//ResizeCommForm



  }//class
}//namespace
