/*
 * Runs the application's home screen. Main applies a saved zoom and command-line connection
 * settings to the registry, then runs a HomepageForm centred on the primary screen. The form shows
 * a splash image until the first timer tick, then paints job links from its BaseContent, a
 * connection shortcut icon and, on the full framework, a three-step zoom tool. A CommJob created
 * in the constructor raises refresh and shortcut events, which recompute which jobs are enabled
 * and repaint the icon. Mouse down records what was pressed, and mouse up acts on it by starting a
 * job, handling the shortcut by connection status or committing a zoom.
 */
using System;
using System.IO;
using QUATEVODriver = QUATEVOProtocol.QUATEVODriver;
using QUATEVOStrings = QUATEVOLanguage.QUATEVOStrings;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using LorvoRa;

namespace QUATEVO
{
	public class HomepageForm : BaseForm 
	{
		/// <summary>
		/// Splash picture, drawn only while _doSplash is true.
		/// </summary>
		private Bitmap _backgroundImage;					
		public BrabeRex.CommJob _commJob;			
		/// <summary>
		/// True from construction until the first timer tick; while it is set, painting shows the
		/// splash and mouse presses are ignored.
		/// </summary>
		private bool _doSplash;								
		private BaseContent _content;						
		/// <summary>
		/// Parallel arrays copied from _content by LoadHomepageContent. Index i of each array
		/// describes the same job row, and an empty label string marks an unused row.
		/// </summary>
		private string[] _jobStringsArr;					
		private Icon[] _jobIconsArr;						
		private Icon[] _jobIconsDisabledArr;				
		private BaseJob[] _jobsArr;							
		/// <summary>
		/// Target pressed in OnMouseDown and acted on in OnMouseUp: -1 for none, 0 and up for a job
		/// row, and 100 for the connection shortcut icon.
		/// </summary>
		private int _selection;								
		/// <summary>
		/// Hit area of the shortcut icon, recomputed on every DisplayJobs call.
		/// </summary>
		private Rectangle _shortcutBounds;					
		private ContextMenu _contextMenu;					
		private MenuItem _cmenuItem1;						
		private MenuItem _cmenuItem2;						
		private MenuItem _cmenuItem3;						
		private MenuItem _cmenuItem4;						
		private BrabeRex.CommStatusDlg _commStatusDlg; 
		/// <summary>
		/// Set while the shortcut icon or a job link is held down, so it paints in the highlight
		/// colour until release.
		/// </summary>
		private bool _shortcutMouseDown;					
		private bool _linkMouseDown;						
		private System.Windows.Forms.Timer _timer;						
		private BrabeRex.AboutVersionDlg _versionDlg;			
		private AboutDlgForm _aboutDlg;								
		/// <summary>
		/// Zoom step from 1 to 3 that has been pressed on the zoom tool but not yet committed, or
		/// -1 when no step is pending.
		/// </summary>
		private double _tmpZoom;								
		private Rectangle _zoomToolRect;						
		private CALDAVIOBaseLabel _versionLbl;							
		/// <summary>
		/// Requests one QuickStart of the comm job from the timer once the splash has ended.
		/// </summary>
		private bool _connectNow;

		//constructor
		public HomepageForm(ref Form parent, Point pos,
					bool startIcon, bool taskbar, bool sip) 
					: base(ref parent, pos, startIcon, taskbar, sip)
		{
			this.AutoScaleMode = AutoScaleMode.None;

			// Mask that HomepageLoad passes to ScreenMode to hide the start icon, the taskbar and
			// the input panel button.
			_screenModeMask = SHFS_HIDESTARTICON | SHFS_HIDETASKBAR | SHFS_HIDESIPBUTTON;
			this.Text = QUATEVOStrings.STR("Loading...");
			this.BackColor = SSMColors._FormBackground;

			// Takes the build label from whichever marker file opens in the working directory, and
			// the extended file wins when both exist. An empty label, left when neither opens,
			// makes RefreshContent derive the title suffix from the connected sensor instead.
			QUATEVODriver._manufactureBuild = "";
			try
			{
				StreamReader input = new StreamReader("Manufacture.extended.txt");
				QUATEVODriver._manufactureBuild = "Ext. Range";
				input.Close();
			}
			catch
			{
				try
				{
					StreamReader input = new StreamReader("Manufacture.standard.txt");
					QUATEVODriver._manufactureBuild = "Standard";
					input.Close();
				}
				catch
				{
					QUATEVODriver._manufactureBuild = "";
				}
			}

			//load the background image
			System.Reflection.Assembly assy = System.Reflection.Assembly.GetExecutingAssembly();
			_backgroundImage = new Bitmap(assy.GetManifestResourceStream("QUATEVO.quatevo_splash.bmp"));

			base.Icon = new Icon(assy.GetManifestResourceStream("QUATEVO.quatevo.ico"),16,16);
			_iconCE = new Icon(assy.GetManifestResourceStream("QUATEVO.quatevo.ico"),16,16);

			// Label drawn only over the splash image, in PaintBackground.
			_versionLbl = new CALDAVIOBaseLabel(new Rectangle(10,170,216,20), true);
			_versionLbl.Text = "Version 3.2.6";
			_versionLbl.TextAlign = CALDAVIOBaseLabel.Alignment.BottomCenter;
			_versionLbl.TextColor = Color.White;
			_versionLbl.TextFont = new Font("Tahoma", 11, FontStyle.Regular);
			base.AddLabel(_versionLbl);

			//initialization
			_doSplash = true;
			_shortcutMouseDown = false;
			_linkMouseDown = false;
			this.Load += new System.EventHandler(HomepageLoad);

			//load the homepage content for this form
			Form maybe = this;
			// The comm job must exist before the Homepage content is built, because the content
			// receives it by reference. Assigning HomepageContent also loads the job arrays that
			// painting reads.
			_commJob = new BrabeRex.CommJob(ref maybe);
			HomepageContent = new Homepage(ref maybe, ref _commJob);
			_commJob.Active = true;
			// RefreshJob re-evaluates job states and the title; UpdateShortcut repaints only the
			// status icon area.
			_commJob.RefreshJob += new BrabeRex.CommJob.HomepageMessage(RefreshContent);
			_commJob.UpdateShortcut += new BrabeRex.CommJob.UpdateShortcutEvent(UpdateShortcutIcon);

			if (!BaseGlobals.FullFramework)
			{
				//Hide the Taskbar
				base.HideTaskbar();
			}

			//create a timer (in order to display some graphics)
			_timer = new System.Windows.Forms.Timer();
			// The first tick, 2500 ms after construction, ends the splash; UpdateTimerTick then
			// switches the timer to 300 ms polling.
			_timer.Interval = 2500;
			_timer.Tick += new System.EventHandler(UpdateTimerTick); // Everytime timer ticks, UpdateTimerTick will be called
			_timer.Enabled = true;

			// Runs once now, so job enabled states and the title match the current connection
			// status before the first paint.
			RefreshContent("");
		}

		//public properties
		public BaseContent HomepageContent
		{
			// Every assignment reapplies the homepage colours and recopies the job arrays, which
			// is why RefreshContent reassigns the same object to pick up changed content.
			set 
			{
				_content = value;
				_content.DividerColor = SSMColors._HomepageDivider;
				_content.LinkColor = SSMColors._HomepageSelectionHighlight;
				LoadHomepageContent(_content);
			}
		}//end HomepageContent

		public bool ConnectNow
		{
			set { _connectNow = value; }
		}

		/// <summary>
		/// Rebuilds the menu on every right click. "Sensor Versions" is added only while the status
		/// is Connected, because it queries the sensor.
		/// </summary>
		private void PopupContextMenu()
		{
			//clear old menu items
			if (_aboutDlg != null)
			{
				// Any earlier about dialog is disposed before the menu is rebuilt, so _aboutDlg
				// holds at most the latest one.
				_aboutDlg.Dispose();
				_aboutDlg = null;
			}
			// Items are recreated each time, so the Sensor Versions entry follows the current
			// connection status.
			_contextMenu.MenuItems.Clear();

			_cmenuItem1 = new MenuItem();
			_cmenuItem1.Text = "&" + QUATEVOStrings.STR("About SSM Advance");
			_cmenuItem1.Enabled = true;
			_cmenuItem1.Click += new EventHandler(this.ContextMenuItem1Click);
			_contextMenu.MenuItems.Add(_cmenuItem1);

			_cmenuItem2 = new MenuItem();
			_cmenuItem2.Text = "&" + QUATEVOStrings.STR("SSM Advance Version");
			_cmenuItem2.Enabled = true;
			_cmenuItem2.Click += new EventHandler(this.ContextMenuItem2Click);
			_contextMenu.MenuItems.Add(_cmenuItem2);

			_cmenuItem3 = new MenuItem();
			_cmenuItem3.Text = "&" + QUATEVOStrings.STR("Component Versions");
			_cmenuItem3.Enabled = true;
			_cmenuItem3.Click += new EventHandler(this.ContextMenuItem3Click);
			_contextMenu.MenuItems.Add(_cmenuItem3);

			if (QUATEVODriver._commInfoStruct._status == QUATEVOProtocol.CommStatus.Connected)
			{
				_cmenuItem4 = new MenuItem();
				_cmenuItem4.Text = "&" + QUATEVOStrings.STR("Sensor Versions");
				_cmenuItem4.Enabled = true;
				_cmenuItem4.Click += new EventHandler(this.ContextMenuItem4Click);
				_contextMenu.MenuItems.Add(_cmenuItem4);
			}
		}//end PopupContextMenu

		/// <summary>
		/// Used before a zoom change: closes the about dialog, disposes any popup and quits every
		/// job in the content, so nothing stays laid out for the old size.
		/// </summary>
		private void CloseWindows()
		{
			//about box
			if (_aboutDlg != null)
				_aboutDlg.Close();

			if (BaseFormPopup != null)		//quit a popup
			{
				BaseFormPopup.Dispose();
			}

			for (int i = 0; i < _content.Jobs.Length; i++)
			{	//quit jobs
				_content.QuitJob(i);
			}
		}//end CloseWindows

		/// <summary>
		/// Clears the field after disposal, so the next shortcut release on a Connected or
		/// Connecting status creates a new popup.
		/// </summary>
		private void CloseCommStatusDlg()
		{
			if (_commStatusDlg != null)
			{
				_commStatusDlg.Close();
				_commStatusDlg.Dispose();
				_commStatusDlg = null;
			} 
		}//end CloseCommStatusDlg

		private void ContextMenuItem1Click(Object sender, EventArgs e) 
		{ //copyright info
			Form maybe = this;
			// On the compact framework the dialog is shown modally; on the full framework it is
			// modeless.
			_aboutDlg = new AboutDlgForm(ref maybe, this.ActualLocation, false, false, false);
			if (!BaseGlobals.FullFramework)
			   _aboutDlg.ShowDialog();
			else
			   _aboutDlg.Show();
		}//end ContextMenuItem1Click

		private void ContextMenuItem2Click(Object sender, EventArgs e) 
		{ 
			// Only one version dialog is kept, and any earlier one is disposed first. The other
			// version handlers and OnMouseDown follow the same pattern.
			if (_versionDlg != null)
			{
				_versionDlg.Dispose();
				_versionDlg = null;
			}

			//get QUATEVO build version
			string quatevoBuildVersion = GetJobVersion("QUATEVO","3");
			_versionDlg = new BrabeRex.AboutVersionDlg("\n " + quatevoBuildVersion,
				QUATEVOStrings.STR("QUATEVO Build Version"), 
				BaseGlobals.MultiAdjust(150, true, true), 
				BaseGlobals.MultiAdjust(80, true, true), this);
			CreatePopup(_versionDlg, QUATEVOStrings.STR("SSM Advance v3.2.6"), true);

		}//end ContextMenuItem2Click

		private void ContextMenuItem3Click(Object sender, EventArgs e) 
		{ 
			//system component versions
			string versions;

			if (_versionDlg != null)
			{
				_versionDlg.Dispose();
				_versionDlg = null;
			}
			// Each component gets a heading line with its version on an indented line below it.
			// Components are loaded by assembly name, WxCommunication with prefix 1 and all the
			// others with 3.
			versions = "   WxCommunication:\n          " + GetJobVersion("WxCommunication","1") + "\n\n" +
				"   BrabeRex:\n          " + GetJobVersion("BrabeRex", "3") + "\n\n" +
				"   QUATEVOProtocol:\n          " + GetJobVersion("QUATEVOProtocol", "3") + "\n\n" +
				"   LorvoRa:\n          " + GetJobVersion("LorvoRa", "3") + "\n\n" +
				"   QUATEVOJobs:\n          " + GetJobVersion("QUATEVOJobs", "3");

			_versionDlg = new BrabeRex.AboutVersionDlg(versions,
				QUATEVOStrings.STR("Component Build Versions"), 
				BaseGlobals.MultiAdjust(175, true, true), 
				BaseGlobals.MultiAdjust(220, true, true), this);

			CreatePopup(_versionDlg, QUATEVOStrings.STR("Component Build Versions"),true);

		}//end ContextMenuItem3Click

		private void ContextMenuItem4Click(Object sender, EventArgs e) 
		{ 
			//sensor versions
			string versions = QUATEVOStrings.STR("Version data not available");
			
			if (_versionDlg != null)
			{
				_versionDlg.Dispose();
				_versionDlg = null;
			}

			// Communicate queries the sensor; if it returns false, the dialog shows the default
			// not-available text.
			QUATEVOProtocol.SA_ConfigReservedMsg cfgReserved = new QUATEVOProtocol.SA_ConfigReservedMsg();
			if (cfgReserved.Communicate() == true)
			{
				versions = QUATEVOStrings.STR("Hardware Type:") + "\n   ";

				// DSPType S or E picks the hardware name. For any other type, Virtual is shown
				// only when the DSP version starts with that word; otherwise the line under the
				// heading stays empty.
				if (cfgReserved.DSPType == "S") 
					versions += QUATEVOStrings.STR("SmartSensor Advance");
				else if (cfgReserved.DSPType == "E") 
					versions += QUATEVOStrings.STR("SmartSensor Advance\n   Extended Range");
				else if (cfgReserved.DSPVersion.StartsWith("Virtual")) 
					versions += QUATEVOStrings.STR("Virtual");

				versions += "\n\n" + QUATEVOStrings.STR("Digital Code Revision:") + "\n   " + 
					cfgReserved.DSPVersion + 
					"\n\n" + QUATEVOStrings.STR("FPGA Version:") + "  " + cfgReserved.FPGAVersion;

			}

			_versionDlg = new BrabeRex.AboutVersionDlg(versions,
				QUATEVOStrings.STR("Sensor Versions"), 
				BaseGlobals.MultiAdjust(150, true, true), 
				BaseGlobals.MultiAdjust(135, true, true), this);

			CreatePopup(_versionDlg, QUATEVOStrings.STR("Sensor Versions"),true);    

		}//end ContextMenuItem4Click

		protected void DisplayJobs(Graphics g)
		{
			Font font = SSMCommon._HomepageFont;
			int divX = 0;
			int divY = 0;
			// Each row is 31 units tall: the divider sits at the row top, the icon 2 units below
			// it and the label 9 units below it, 40 units in from the left.
			int divXLen = 233;
			int imgX = 2;
			int imgY = 2;
			int strX = 40;
			int strY = 9;
      
			//draw job labels
			for (int i = 0; i < _jobStringsArr.GetLength(0); i++)
			{
				// An empty label leaves a gap, but the offsets below still advance, so row
				// positions always match array indices as GetJobSelected expects.
				if (_jobStringsArr[i] != "")
				{
					BaseGlobals.DrawLine(g, _content.DividerColor, divX, divY, divXLen, divY, true);

					// An inactive job draws its disabled icon in the inactive colour; only an
					// active row that is being pressed uses the link colour.
					if (_jobsArr[i].Active)
					{
						BaseGlobals.DrawIcon(g, _jobIconsArr[i], imgX, imgY, true);
						if (_linkMouseDown && (_selection == i))
							BaseGlobals.DrawString(g, _jobStringsArr[i], font, _content.LinkColor, strX, strY, true);
						else
							BaseGlobals.DrawString(g, _jobStringsArr[i], font, _content.TextColor, strX, strY, true);
					}
					else
					{
						BaseGlobals.DrawIcon(g, _jobIconsDisabledArr[i], imgX, imgY, true);
						BaseGlobals.DrawString(g, _jobStringsArr[i], font, SSMColors._HomepageInactiveJob, strX, strY, true);
					}
				} 

				divY = divY + 31;
				imgY = imgY + 31;
				strY = strY + 31;
			}

            //draw the connection link
            if (_commJob.IsQuickConnectActive)
            {
                if (_shortcutMouseDown)
                    BaseGlobals.FillRectangle(g, SSMColors._HomepageSelectionHighlight, 214, 8, 17, 16, true);
                BaseGlobals.DrawIcon(g, _commJob.QuickConnectIcon, 212, 6, true);
            }
            else
                BaseGlobals.DrawIcon(g, QUATEVODriver._commInfoStruct._statusIcon, 212, 6, true);

			// Stored for the hit tests in OnMouseDown and OnMouseUp.
			_shortcutBounds = BaseGlobals.MultiAdjust(new Rectangle(214, 4, 20, 20),true,true,true);
		}//end DisplayJobs

		protected int GetJobSelected(Point p)
		{
			//determine which job has been selected
			int y = BaseGlobals.Zoom(BaseGlobals.DpiAdjust(22));
			int selected = BaseGlobals.Zoom(BaseGlobals.DpiAdjust(31));

			if (p.Y - y < 0)		//value less than 0
				return -1;

			int X_selection = (p.Y - y) / selected;
			if (X_selection >= 0 || X_selection <= 9)
			{
				// Returns the row only if it exists and has a label; empty slots and rows past the
				// end of the array give -1.
				if ((X_selection < _jobStringsArr.Length) && (_jobStringsArr[X_selection] != ""))	//find if there is a job for this slot
					return X_selection;
			}
			return -1;
		}//end GetJobSelected

		private void HomepageLoad(object sender, EventArgs e)
		{
			ScreenMode(_screenModeMask);	//screen mode
		}//end HomepageLoad

		private bool ZoomSelected(Point p)
		{
			// The zoom tool exists only on the full framework, so on other platforms this always
			// reports no zoom.
			if(!BaseGlobals.FullFramework)
				return false;

			double selected = -1;

			if (_zoomToolRect.Contains(p))
			{
				// The tool is split at 18 and 38 scaled units from its left edge into steps 1, 2
				// and 3.
				if (p.X < _zoomToolRect.X + BaseGlobals.Zoom(BaseGlobals.DpiAdjust(18)))
					selected = 1;
				else if (p.X < _zoomToolRect.X + BaseGlobals.Zoom(BaseGlobals.DpiAdjust(38)))
					selected = 2;
				else
					selected = 3;

				//If this is the first selected zoom.
				if (_tmpZoom < 0)
				{
					// The first press inside the tool stores the step and counts as selected. A
					// later call, the release, counts only if it lands on the same step; otherwise
					// the pending step is cancelled and the tool repainted.
					_tmpZoom = selected;
					return true;
				}
				else
				{
					//Has the zoom changed?
					if (_tmpZoom != selected)
					{
						_tmpZoom = -1;
                        Invalidate(_zoomToolRect);
                        Update();
                        return false;
					}
					else
						return true;
				}
			}
			else
			{
				// Leaving the tool while a step is pending cancels it and repaints the tool
				// without the highlight.
				if (_tmpZoom > 0)
				{
					_tmpZoom = -1;
					Invalidate(_zoomToolRect);
					Update();
				}
				return false;
			}					
		}

		public void QuitJob(int job)
		{
			_content.QuitJob(job);
		}//end QuitJob

		//refresh the content (if it exists) belonging to this form
		private void RefreshContent(string msg)
		{
			// A job labelled Tools in the current language is always active, and the comm job
			// itself is left unchanged. Every other job is active unless the status is
			// Disconnected or NoResponse.
			for (int i = 0; i < _jobsArr.Length; i++)
			{
				if ((_jobsArr[i] != null) && (_jobsArr[i] != _commJob))
				{
					//tools are always available
					if (_jobStringsArr[i] == QUATEVOStrings.STR("Tools"))
						_jobsArr[i].Active = true;

					else if ((QUATEVODriver._commInfoStruct._status != QUATEVOProtocol.CommStatus.Disconnected)
						&& (QUATEVODriver._commInfoStruct._status != QUATEVOProtocol.CommStatus.NoResponse))
						_jobsArr[i].Active = true;
					else
						_jobsArr[i].Active = false;
				}
			}
			_content.UpdateContent();

			// With no marker-file label, ' (Ext. Range)' is appended when an Extended sensor is
			// open and the title lacks it; otherwise an existing suffix is cut off. The 13
			// characters removed are exactly that suffix.
			if(QUATEVODriver._manufactureBuild == "")
			{
				if (QUATEVODriver.IsOpen && QUATEVODriver._sensorEdition == "Extended" && !_content.Title.EndsWith("(Ext. Range)"))
				{
					//Add Ext. Range to SmartSensor version.
					_content.Title = _content.Title + " (Ext. Range)";
				}
				else if (_content.Title.EndsWith("(Ext. Range)"))
				{
					//Remove Ext. Range from SmartSensor version.
					_content.Title = _content.Title.Substring(0, _content.Title.Length - 13);
				}
			}
			else
			{
				// With a marker-file label, the label in parentheses is appended once; the
				// EndsWith checks stop it from being added again on later refreshes.
				if (!_content.Title.EndsWith("(Ext. Range)") && !_content.Title.EndsWith("(Standard)"))
					_content.Title += " (" + QUATEVODriver._manufactureBuild + ")";
			}

			//assign the new content
			HomepageContent = _content;

			Invalidate();
			Update();

		}//end RefreshContent

		private void SaveZoomToRegistry()
		{
			// The zoom factor is truncated to an integer before it is stored; Main reads it back
			// and accepts only 1 to 3.
			int Zoom = (int)BaseGlobals.ZoomFactor;
			//setup registry
			BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
			registry.SetInt(0x80000001 /*HKEY_CURRENT_USER*/, @"Software\OBDELIN\SSMAdvance\Homepage\","Zoom", Zoom);
		}

		public int StartJob(int job, Point pos)
		{
			// Quits every job before starting the chosen one, so starting a job always ends all
			// the others first.
			for (int i = 0; i < _content.Jobs.Length; i++)
			{	//quit jobs
				_content.QuitJob(i);
			}
			return _content.StartJob(job, pos);
		}//end StartJob

		//called after the splash screen is displayed for a few seconds
		private void UpdateTimerTick(Object sender, EventArgs args)
		{
			// The first tick ends the splash: the timer is stopped while the homepage initialises,
			// then restarted at 300 ms for status polling.
			if(_doSplash)
			{	//remove the splash screen
				_timer.Enabled = false;
				_timer.Interval = 300;
				_doSplash = false;
				InitializeHomepage();
				_timer.Enabled = true;
			}
			else if(_connectNow)
			{
				// Cleared first so the quick start runs only once. Because of the else, it runs on
				// the tick after the splash ends, not on the same tick.
				_connectNow = false;
				_commJob.QuickStart(this.ActualLocation);
			}

			//if we need to restart then close
			if (QUATEVODriver.AutoUpgrade == 3)
				this.Close();

			//if there is an open comm status dlog, update it
			if (_commStatusDlg != null && _commStatusDlg.Visible == true)
				_commStatusDlg.RefreshStatusDlg();

			// Repaints only the status icon area when the driver flags new info. This is skipped
			// while the shortcut is held, so its pressed look stays.
			if (!_shortcutMouseDown) //refresh link
			{
				if (QUATEVODriver._commInfoStruct._newInfo)
				{
					QUATEVODriver._commInfoStruct._newInfo = false;
                    Invalidate(BaseGlobals.MultiAdjust(new Rectangle(212, 6, 20, 20), true, true, true));
                    Update();
				}
			}

            return;
		}//end UpdateTimerTick

		//get version of a component
		private string GetJobVersion(string job, string primary)
		{
			// Loads the named assembly and parses its full name. After the comma split, the '
			// Version=' part keeps its leading space, which is why 9 characters are removed. If no
			// such part is found, version stays 'none', so major becomes 'none' and the other
			// parts stay '?'.
			System.Reflection.Assembly currentAssy = System.Reflection.Assembly.Load(job);
			string version = "none", major = "?", minor = "?", date="?", time="?";

			string[] asm = currentAssy.FullName.Split(',');
			int i,len=asm.Length;

			for(i=0; i<len; i++)
			{
				if (asm[i].LastIndexOf("Version=") >= 0)
				{
					version = asm[i];
					version = version.Remove(0,9);
					break;
				}
			}

			if(version.Length > 0)
				asm = version.Split('.');

			len = asm.Length;
			if(len > 0)
				major = asm[0];

			if(len > 1)
				minor = asm[1];

			// The third part is read as a day count from the base date in the code, then shown as
			// month-day-years since that base year, with no zero padding.
			if(len > 2)
			{
				date = asm[2];
				if(date.Length > 0)
				{
					int d = Convert.ToInt32(date,10);
					DateTime baseDate = new DateTime(2000,1,1,0,0,0,0);
					TimeSpan offset = new TimeSpan(d,0,0,0,0);
					DateTime sum = baseDate.Add(offset);
					date = sum.Month.ToString()+"-"+sum.Day.ToString()+"-"+(sum.Year-baseDate.Year).ToString();
				}
			}
			// The fourth part counts two-second steps since midnight: 1800 becomes 3600 seconds
			// and prints as 1:0:0.
			if(len > 3)
			{
				time = asm[3];
				if(time.Length > 0)
				{
					int t = Convert.ToInt32(time,10);
					t = t * 2;
					TimeSpan offset = new TimeSpan(0,0,0,t,0);
					DateTime baseDate = new DateTime(2000,1,1,0,0,0,0);
					baseDate = baseDate.Add(offset);
					time = baseDate.Hour.ToString()+":"+baseDate.Minute.ToString()+":"+baseDate.Second.ToString();
				}
			}
			// Result shape is primary.major.minor followed by date and time; for example, primary
			// '3' with Version=1.2.x.y gives '3.1.2 ' and then the date and time.
			return version = primary + "." + major + "." + minor + " " + date + " " + time;
		}//end GetJobVersion

		private void UpdateShortcutIcon()
		{
			// Called through the comm job's UpdateShortcut event; clearing the new-info flag stops
			// the timer from repainting the same change again.
			QUATEVODriver._commInfoStruct._newInfo = false;
            Invalidate(BaseGlobals.MultiAdjust(new Rectangle(212, 6, 20, 20), true, true, true));
            Update();
		}


		private void InitializeHomepage()
		{
			// The zoom tool's hit rectangle and pending step are set up only on the full
			// framework, where the tool is drawn.
			if (BaseGlobals.FullFramework)	//Zoom
			{
				//Zoom tool
				_zoomToolRect = BaseGlobals.Zoom(BaseGlobals.DpiAdjust(10,290,66,21));
				_tmpZoom = -1;
			}

			this.Refresh();
			_shortcutMouseDown = false;
		}

		private void RelocateHomepage()
		{

			// Keeps the form centred while it grows or shrinks by moving it half the size
			// difference, then clamps it 20 px inside the primary screen. For example, if the
			// current scaled width is 240 and the new one is 480, X moves left by 120.
			if (_tmpZoom != BaseGlobals.ZoomFactor)
			{
				Point location = new Point(this.ActualLocation.X,this.ActualLocation.Y);
				int zoomPositionX = BaseGlobals.Zoom(BaseGlobals.DpiAdjust(this.Width));
				int zoomPositionY = BaseGlobals.Zoom(BaseGlobals.DpiAdjust(this.Height));

				int newZoomPositionX = (int)(this.Width * BaseGlobals.DpiFactor * _tmpZoom + .5);
				int newZoomPositionY = (int)(this.Height * BaseGlobals.DpiFactor * _tmpZoom + .5);

				location.X += (zoomPositionX - newZoomPositionX) / 2;
				location.Y += (zoomPositionY - newZoomPositionY) / 2;

				//Display area.
				Rectangle workingArea = Screen.PrimaryScreen.Bounds;

				if (location.X < 20)
					location.X = 20;
				if (location.X + newZoomPositionX > workingArea.Right - 20)
					location.X = workingArea.Right - 20 - newZoomPositionX;
				if (location.Y < 20)
					location.Y = 20;
				if (location.Y + newZoomPositionY > workingArea.Bottom - 20)
					location.Y =  workingArea.Bottom - 20 - newZoomPositionY;

				this.ActualLocation = location;
				// The comm form's location is updated so it follows the homepage.
				_commJob.CommFormLocation =  this.ActualLocation;

			}
		}

		/// <summary>
		/// Must run after RelocateHomepage, which reads _tmpZoom. This commits that step to
		/// ZoomFactor, rescales the zoom tool rectangle, sets the form to its 240x320 base size and
		/// clears the pending step.
		/// </summary>
		private void ResizeHomepage()
		{
			BaseGlobals.ZoomFactor = _tmpZoom;
			_zoomToolRect = BaseGlobals.Zoom(BaseGlobals.DpiAdjust(10,290,66,21));

			this.Width = 240;
			this.Height = 320;

			_commJob.ResizeCommForm();

			_tmpZoom = -1;
		}

		/// <summary>
		/// Compares the 240x320 base size, scaled by DPI and _tmpZoom, with the primary screen
		/// bounds.
		/// </summary>
		private bool ValidateZoom(double zoom)
		{
			//Display area.
			Rectangle workingArea = Screen.PrimaryScreen.Bounds;
			int zoomPositionX = (int)(240 * BaseGlobals.DpiFactor * _tmpZoom);
			int zoomPositionY = (int)(320 * BaseGlobals.DpiFactor * _tmpZoom);

			if (workingArea.Width < zoomPositionX)
				return false;
			if (workingArea.Height < zoomPositionY)
				return false;

			return true;			
		}

		protected void LoadHomepageContent(BaseContent content)
		{
			// Copies the title, the colour and the four parallel job arrays from the content;
			// painting and hit testing read only these copies.
			this.Text = _content.Title;
			this.BackColor = _content.BackColor;
			_jobStringsArr = _content.JobStrings;
			_jobIconsArr = _content.JobIcons;
			_jobIconsDisabledArr = _content.JobIconsDisabled;
			_jobsArr = _content.Jobs;

		}//end LoadHomepageContent

		//main method
		static void Main(string[] args)
		{
			//Zoom
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			Rectangle wa = Screen.PrimaryScreen.Bounds;
			// A stored zoom is applied only if it is 1 to 3 and the scaled 240x320 window fits the
			// primary screen; otherwise ZoomFactor keeps its default.
			int zoomFactor = reg.GetInt(0x80000001 /*HKEY_CURRENT_USER*/,"Software\\OBDELIN\\SSMAdvance\\Homepage","Zoom");
			if ((zoomFactor > 0) && (zoomFactor <= 3))
			{
				int zoomPositionX = (int)(240 * BaseGlobals.DpiFactor * zoomFactor);
				int zoomPositionY = (int)(320 * BaseGlobals.DpiFactor * zoomFactor);

				if ((wa.Width >= zoomPositionX) && (wa.Height >= zoomPositionY))
					BaseGlobals.ZoomFactor = zoomFactor;
			}
			
			int startPosX;
			int startPosY;

			//if command line arguments are passed
			if(args != null)
			{
				string name;
				string group;
				
				// Positional arguments are 0 connection type, 1 sensor config and 2 device ID,
				// followed by per-type settings. A literal 'null' skips a position, and each named
				// value is written as a string under HKEY_CURRENT_USER.
				for(int i = 0; i < args.Length; i++)
				{
					if(args[i] != "null")
					{
						switch(i)
						{
								//Connection Type
							case 0:  
								name = "ConnectionType";
								group = @"Software\OBDELIN\SSMAdvance\COMM";
								break;
							case 1:
								name = "SensorConfig";
								group = @"Software\OBDELIN\SSMAdvance\COMM";
								break;
							case 2:
								name = "DeviceID";
								group = @"Software\OBDELIN\SSMAdvance\COMM";
								break;
							default:
								name = "";
								group = "";
								break;
						}

						// For Serial, positions 3 to 11 are port, baud (stored with ' bps'
						// appended), added delay, buffer size, data bits, flow control, parity and
						// stop bits. The last one is an AutoUpgrade flag that sets the driver flag
						// instead of being stored.
						if ((args[0] == "Serial") && (i >= 3) && (i < 12))
						{
							group = @"Software\OBDELIN\SSMAdvance\COMM\Serial";
							switch(i)
							{
									//Serial Port #
								case 3: 
									name = "Port";
									break;
									//Baud Rate
								case 4:
									name = "Baud";
									args[i] = args[i] + " bps";
									break;
									//Added Delay
								case 5:
									name = "AddedDelay";
									break;
									//Maximum rx Buffer Size
								case 6:
									name = "BufferSize";
									break;
									//Data Bits
								case 7:
									name = "DataBits";
									break;
									//Flow Control
								case 8:
									name = "FlowControl";
									break;
									//Parity
								case 9:
									name = "Parity";
									break;
									//Stop Bits
								case 10:
									name = "StopBits";
									break;
									//AutoUpgrade
								case 11:
									name = "";
									if (args[i].Contains("AutoUpgrade"))
									    QUATEVODriver.AutoUpgrade = 1;
									break;
								default:
									break;
							}
						}
						// For Internet, positions 3 to 7 are IP address, port number, added delay,
						// buffer size and the AutoUpgrade flag.
						if ((args[0] == "Internet") && (i >= 3)  && (i <= 7))
						{
							group = @"Software\OBDELIN\SSMAdvance\COMM\Network";
							switch(i)
							{
									//Device IP Address
								case 3: 
									name = "IPAddress";
									break;
									//Device Port Number
								case 4:
									name = "PortNumber";
									break;
									//Added Delay
								case 5:
									name = "AddedDelay";
									break;
									//Maximum rx Buffer Size
								case 6:
									name = "BufferSize";
									break;
									//AutoUpgrade
								case 7:
									name = "";
									if (args[i].Contains("AutoUpgrade"))
										 QUATEVODriver.AutoUpgrade = 1;
									break;
								default:
									break;
							}
						}

						// Positions beyond the known ones for the chosen type keep an empty name,
						// so they are skipped.
						if (name != "" && group != "")
						{
							reg.SetString(0x80000001 /*HKEY_CURRENT_USER*/, group, name, args[i]);
						}
					}
				}
			}
			
			// Centres the window: 120 and 160 are half of the 240x320 base size, multiplied by the
			// integer zoom factor.
			startPosX = wa.Width / 2 - (120 * (int)BaseGlobals.ZoomFactor);
			startPosY = wa.Height / 2 - (160 * (int)BaseGlobals.ZoomFactor);

			BaseGlobals.InitBaseGlobals();
			Form parent = null;

			HomepageForm homepage = new HomepageForm(ref parent, 
				new Point(startPosX, startPosY), 
				false, false, false);
			// Any argument at all requests an automatic connect once the splash ends.
			if (args != null && args.Length > 0)
			{
				homepage.ConnectNow = true;
			}
			
			// If Run throws, the taskbar is restored and the comm connections are shut down before
			// the form is disposed.
			try
			{
				Application.Run(homepage);
				if (!BaseGlobals.FullFramework)
				{
					//show the taskbar if its hidden
					homepage.ShowTaskbar();
				}
			}
			catch (Exception)
			{ 
				if (!BaseGlobals.FullFramework)
				{
					//show the taskbar if its hidden
					homepage.ShowTaskbar();
				}
				//close connections
				homepage._commJob.SystemExit();
				homepage.Dispose();
			}
		}//end Main

		//paint the background
		private void PaintBackground(PaintEventArgs e)
		{
			Graphics g;
			Rectangle outRect;
			outRect = e.ClipRectangle;
			// Grows the clip by 5 px on every side, so the edges of the redrawn region are fully
			// covered.
			outRect.X -= 5;
			outRect.Y -= 5;
			outRect.Width += 10;
			outRect.Height += 10;
			e = new PaintEventArgs(e.Graphics, outRect);

			if(_doSplash)
			{	//paint the splash screen
				// The splash hides the title bar and close button; the homepage view turns them
				// back on.
				ShowTitleBar = false;
				UseCloseBtn = false;
				g = Graphics.FromImage(_backgroundImage);
				g.Dispose();
				BaseGlobals.DrawImage(e.Graphics, _backgroundImage, 0, 0, false);
				_versionLbl.OnDraw(e.Graphics, false);
			}
			else
			{	//paint the homepage
				ShowTitleBar = true;
				UseCloseBtn = true;
				e.Graphics.Clear(this.BackColor);
				BaseGlobals.DrawImage(e.Graphics, SSMColors._background, 0, 0, true);
			}
			base.OnPaintBackground(e);
		}//end PaintBackground

		//paint the form
		protected override void OnPaint(PaintEventArgs e)
		{
			//Set up for Double buffering.
			Graphics g = Graphics.FromImage(_bitmap);
			// Everything is drawn into the base class's _bitmap first, and only the clip rectangle
			// is copied to the screen. A partial Invalidate therefore redraws just that region.
			PaintEventArgs pe = new PaintEventArgs( g, e.ClipRectangle);

			PaintBackground(pe);			//restores the background image
			base.OnPaint(pe);				//get things ready to draw
			// Job links and the zoom tool appear only after the splash.
			if (!_doSplash)
			{
				DisplayJobs(g);			//draw the job links
				DisplayZoomTool(g);
			}

			e.Graphics.DrawImage(_bitmap,e.ClipRectangle.X,e.ClipRectangle.Y,e.ClipRectangle,GraphicsUnit.Pixel);

			g.Dispose();
		}//end OnPaint

		protected void DisplayZoomTool(Graphics g)
		{
		    if(BaseGlobals.FullFramework)
			{
				// Drawn at fixed base coordinates. The small, medium and large squares stand for
				// steps 1, 2 and 3, and each is filled as selected for either the current zoom or
				// a pending press.
				Rectangle rectZoom = new Rectangle(10,290,66,21);	//bounding box
				Rectangle rectSmall = new Rectangle(19,297,7,7);
				Rectangle rectMedium = new Rectangle(34,295,11,11);
				Rectangle rectLarge = new Rectangle(54,293,15,15);

				BaseGlobals.FillRectangle(g, SSMColors._HomepageZoomControlFill, rectZoom, false);
				BaseGlobals.DrawRectangle(g, SSMColors._HomepageZoomControlBorder, rectZoom, false);
				if (BaseGlobals.ZoomFactor == 1 || _tmpZoom == 1)
				{
					BaseGlobals.FillRectangle(g, SSMColors._HomepageZoomControlSelectedFill, rectSmall, false);
					BaseGlobals.DrawRectangle(g, SSMColors._HomepageZoomControlSelectedBorder, rectSmall, false);
				}
				else
				{
					BaseGlobals.FillRectangle(g, SSMColors._HomepageZoomControlUnselectedFill, rectSmall, false);
					BaseGlobals.DrawRectangle(g, SSMColors._HomepageZoomControlUnselectedBorder, rectSmall, false);
				}

				if (BaseGlobals.ZoomFactor == 2 || _tmpZoom == 2)
				{
					BaseGlobals.FillRectangle(g, SSMColors._HomepageZoomControlSelectedFill, rectMedium, false);
					BaseGlobals.DrawRectangle(g, SSMColors._HomepageZoomControlSelectedBorder, rectMedium, false);
				}
				else
				{
					BaseGlobals.FillRectangle(g, SSMColors._HomepageZoomControlUnselectedFill, rectMedium, false);
					BaseGlobals.DrawRectangle(g, SSMColors._HomepageZoomControlUnselectedBorder, rectMedium, false);
				}

				if (BaseGlobals.ZoomFactor == 3 || _tmpZoom == 3)
				{
					BaseGlobals.FillRectangle(g, SSMColors._HomepageZoomControlSelectedFill, rectLarge, false);
					BaseGlobals.DrawRectangle(g, SSMColors._HomepageZoomControlSelectedBorder, rectLarge, false);
				}
				else
				{
					BaseGlobals.FillRectangle(g, SSMColors._HomepageZoomControlUnselectedFill, rectLarge, false);
					BaseGlobals.DrawRectangle(g, SSMColors._HomepageZoomControlUnselectedBorder, rectLarge, false);
				}
			}
		}//end DisplayZoomTool

		/// <summary>
		/// The background is painted inside OnPaint through PaintBackground, into the off-screen
		/// bitmap.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{ } //not used

		//mouse down event
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if(_doSplash) 
				return;

			Point currentPt = new Point(e.X,e.Y);

			// A left press on the zoom tool only records the pending step and repaints the tool.
			if ((e.Button == MouseButtons.Left) && ZoomSelected(currentPt)) //Zoom
			{
				Invalidate(_zoomToolRect);
				return;
			}

			// Any other press dismisses an open version dialog.
			if (_versionDlg != null)  //version of components
			{
				Controls.Remove(_versionDlg);
				((BrabeRex.AboutVersionDlg)_versionDlg).Dispose();
				_versionDlg = null;
			}
			_selection = GetJobSelected(currentPt);

			bool canRightClick = true;	//default value
			// A left press on an active job row is handled here and suppresses the menu; a press
			// on an inactive row clears the selection.
			if((_selection >= 0) && (_selection <= 9) 
				&& (e.Button == MouseButtons.Left))
			{
				if (!_jobsArr[_selection].Active) //check & see if the job is running
				{
					_selection = -1;
				}
				else
				{
					canRightClick = false;
					int mX = e.X;
					int mY = e.Y;
					// Within that branch, a press that also falls inside the shortcut bounds is
					// marked with selection 100 instead of the row.
					if (_shortcutBounds.Contains(mX, mY))
					{	//user clicked the shortcut icon
						_selection = 100;
						_shortcutMouseDown = true;
                        Invalidate(BaseGlobals.MultiAdjust(new Rectangle(210, 4, 21, 21), true, true, true));
					}
					else 
					{																									//user clicked a job link
						_linkMouseDown = true;
						// Repaints only the pressed row's label area: 40 in, 9 + row*31 down, 175
						// by 16.
						Invalidate(BaseGlobals.MultiAdjust(new Rectangle(40, 9 + (_selection * 31), 175, 16), true, true, true));
					}
                    Update();
				}
			}
			if (canRightClick)
			{
				canRightClick = false;
				// On the full framework the menu opens on a right click. On other platforms it
				// opens on any press below y=20 that was not taken by a job link.
				if (BaseGlobals.FullFramework && e.Button == MouseButtons.Right)
					canRightClick = true;
				else if (!BaseGlobals.FullFramework && e.Y > 20)
					canRightClick = true;
				if (canRightClick)
				{
					// A new menu is built for each press and detached again after Show, so the
					// form keeps no standing context menu.
					_contextMenu = new ContextMenu();
					PopupContextMenu();
					this.ContextMenu = _contextMenu;
					this.ContextMenu.Show(this, new Point(e.X, e.Y));
					this.ContextMenu = null;
				}
			}
			base.OnMouseDown(e);
		}//end OnMouseDown

		//mouse up event
		protected override void OnMouseUp(MouseEventArgs e)
		{
			Point currentPt = new Point(e.X, e.Y);

			// A release that completes a zoom press on a step other than the current one has two
			// outcomes. If the window would not fit, a 3-second warning is shown. Otherwise the
			// form is hidden, moved, resized, shown and the new factor saved. Relocate must come
			// before Resize, because Resize clears _tmpZoom.
			if ((e.Button == MouseButtons.Left) && ZoomSelected(currentPt) && (_tmpZoom != BaseGlobals.ZoomFactor)) //Zoom
			{
				if (!ValidateZoom(_tmpZoom))
				{
					_tmpZoom = -1;
					Invalidate(_zoomToolRect);
					Update();

					//too big
					Rectangle parent = new Rectangle(ActualLocation.X,ActualLocation.Y,Width,Height);
					new MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Magnification too large for current screen resolution."),
						6 /*warning icon*/,true,
						parent,3000,170,80)
					{
						Text = QUATEVOStrings.STR("Cannot magnify"),
						Icon = this.Icon
					}.ShowDialog();
				}
				else
				{
					// Jobs and popups are closed first, so nothing remains sized for the old zoom.
					CloseWindows();
					Hide();

					RelocateHomepage();
					ResizeHomepage();

					BringToFront();
					Show();

					SaveZoomToRegistry();
					return;
				}
			}

			if (_shortcutMouseDown)
			{
				_shortcutMouseDown = false;
                Invalidate(BaseGlobals.MultiAdjust(new Rectangle(210, 4, 23, 23), true, true, true));
                Update();
            }
			_shortcutMouseDown = false;
			if (_linkMouseDown)
			{
				// The 200 ms pause keeps the link highlight visible before it is cleared.
				Thread.Sleep(200);
				_linkMouseDown = false;
				Invalidate(BaseGlobals.MultiAdjust(new Rectangle(40, 9 + (_selection * 31), 175, 16), true, true, true));
				Update();
			}
			// Releases with no row or shortcut pending go only to the base handler.
			if (((_selection < 0) || (_selection > 9)) && (_selection != 100))
			{
				base.OnMouseUp(e);
				return;
			}

			if(e.Button == MouseButtons.Left)
			{
				bool usepos = false;

				int mX = e.X;
				int mY = e.Y;
				int selection = GetJobSelected(new Point(mX, mY));

				Graphics g = CreateGraphics();
				// The job starts only if the release lands on the same row as the press; the icon
				// is redrawn directly on the screen graphics.
				if(selection == _selection)
				{
					if(_commJob.IsQuickConnectActive)
						BaseGlobals.DrawIcon(g, _commJob.QuickConnectIcon, 212, 6, true);
					else
						BaseGlobals.DrawIcon(g, QUATEVODriver._commInfoStruct._statusIcon, 212, 6, true);
					usepos = true;
			}

			if(_shortcutBounds.Contains(mX,mY) && (_selection == 100))
			{ //unhide or start the comm job
				// Any open connection info popup is closed first, so for Connected or Connecting
				// the switch always creates a fresh one.
				if (_commStatusDlg != null)
					CloseCommStatusDlg();
				// The shortcut action depends on the status. Disconnected starts a quick connect. NoResponse
				// restarts the comm job. Connected or Connecting opens the connection info popup once.
				switch(QUATEVODriver._commInfoStruct._status) {
					case (QUATEVOProtocol.CommStatus.Disconnected):				//no client selected?
						_commJob.QuickStart(ActualLocation);
						_selection = -1;
						break;
					case (QUATEVOProtocol.CommStatus.NoResponse):				//offline?
						_commJob.QuitJob();
						_commJob.QuickStart(ActualLocation);
						BringToFront();
						_selection = -1;
						break;
					case (QUATEVOProtocol.CommStatus.Connected):				//online?
						if (_commStatusDlg == null)
						{
							_commStatusDlg = new BrabeRex.CommStatusDlg(BaseGlobals.MultiAdjust(169, true, true), BaseGlobals.MultiAdjust(169, true, true), this);

							_commStatusDlg.Location = BaseGlobals.MultiAdjust(33, 27,true,true,true);

							CreatePopup(_commStatusDlg, QUATEVOStrings.STR("Connection Info"), true);
						}
						break;
					case (QUATEVOProtocol.CommStatus.Connecting):			//server job running already?
						if (_commStatusDlg == null)
						{
							_commStatusDlg = new BrabeRex.CommStatusDlg(BaseGlobals.MultiAdjust(169, true, true), BaseGlobals.MultiAdjust(169, true, true), this);

							_commStatusDlg.Location = BaseGlobals.MultiAdjust(33, 27,true,true,true);

							CreatePopup(_commStatusDlg, QUATEVOStrings.STR("Connection Info"), true);
						}
						break;
				}
				return;
			}
			// A shortcut press released outside its bounds only restores the icon and cancels the
			// selection.
			if(_selection == 100)
			{	//quick connect shortcut icon
				if(_commJob.IsQuickConnectActive)
					BaseGlobals.DrawIcon(g, _commJob.QuickConnectIcon, 212, 6, true);
				else if((QUATEVODriver._commInfoStruct._status != QUATEVOProtocol.CommStatus.Disconnected) 
					 && (QUATEVODriver._commInfoStruct._status != QUATEVOProtocol.CommStatus.NoResponse))
				{
					BaseGlobals.DrawIcon(g, QUATEVODriver._commInfoStruct._statusIcon, 212, 6, true);
				}
				
				_selection = -1;
				return;
			}

			if (usepos == true)
			{
				// StartJob quits all jobs before starting this one.
				StartJob(_selection, ActualLocation);
			}

			g.Dispose();
			}
			// Cleared after each release that reaches here, so the next press starts fresh.
			_selection = -1;
		}//end OnMouseUp

		/// <summary>
		/// Shuts the comm job down before the base class closes the form, just as Main's exception
		/// path does.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			//close connections
			_commJob.SystemExit();
			base.OnClosing(e);
		}//end OnClosing
	}//end HomepageForm class
}//end QUATEVO namespace
