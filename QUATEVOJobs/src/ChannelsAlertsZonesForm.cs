/*
 * Runs a hub window with four buttons, each opening one child form (channel setup, verification,
 * output communication, templates) over one shared working copy of the channel configuration. That
 * copy comes from QUATEVODriver._channelCfg, or from a loading popup when the driver's first entry
 * is null. Opening a child first closes or disposes the other children, and each disposed child's
 * ChangesMade is folded into this form's own flag. On closing, CleanupForm collects any remaining
 * changes and offers to save them to sensor flash. The save runs on a worker thread while a wait
 * dialog is shown, and the flash icon at the bottom right starts the same save directly.
 */
using QUATEVOProtocol;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using QUATEVOLanguage;
using LorvoRa;

namespace QUATEVOJobs
{
	public class ChannelsAlertsZonesForm : BaseGroupForm
	{
		private Button _setupBtn;

		private Button _verifyBtn;

		private Button _outputBtn;

		private Button _templateBtn;

		private Button _closeBtn;

		/// <summary>
		/// Each child form field is null whenever that child is not open; handlers test for null
		/// before reusing, closing or disposing it.
		/// </summary>
		private SetupChannelsForm _setupChannelsForm;

		private VerifyChannelsForm _verifyChannelsForm;

		private OutputCommunicationForm _outputForm;

		private ChannelTemplatesForm _templatesForm;

		private Icon _flashIcon;

		/// <summary>
		/// True from a left press inside the flash area until the next mouse up; while true,
		/// OnPaint fills the icon's background cyan.
		/// </summary>
		private bool _flashPressed;

		/// <summary>
		/// Set when any child reports changes or UpdateSetupChannels detects a difference; cleared
		/// only after a successful flash save.
		/// </summary>
		private bool _changesMade;

		/// <summary>
		/// Set when the verify form closes with its Hyperlink flag, so the setup form opens at
		/// _hyperlinkLocation and closing that setup form reopens verification.
		/// </summary>
		private bool _doHyperlink;

		private Point _hyperlinkLocation;

		/// <summary>
		/// Working configuration, passed to child forms; the output and template forms receive it
		/// by ref and can replace the array.
		/// </summary>
		private Channel[] _channelCfg;

		private Thread _saveFlashThread;

		/// <summary>
		/// Set by the worker when it finishes, and polled by SaveToFlash to know when
		/// _saveToFlashFailed holds the worker's result.
		/// </summary>
		private bool _saveThreadKilled;

		private bool _saveToFlashFailed;

		/// <summary>
		/// When true the constructor returned before creating icons or controls, so Dispose skips
		/// the children and the caller must discard the form.
		/// </summary>
		private bool _loadFailure;

		public bool LoadFailure => _loadFailure;

		public bool ChangesMade
		{
			get
			{
				if (_changesMade)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Loads the configuration before anything else; on failure it returns at once with
		/// LoadFailure set, leaving the form without icons or buttons.
		/// </summary>
		public ChannelsAlertsZonesForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip)
			: base(ref parent, pos, startIcon, taskbar, sip)
		{
			_loadFailure = false;
			if (!FetchChannelConfig())
			{
				_loadFailure = true;
				return;
			}
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			Stream manifestResourceStream = executingAssembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.channels.ico");
			Icon icon = new Icon(manifestResourceStream, 32, 32);
			base.Icon = icon;
			// The resource is fetched again so the 16x16 icon reads from a new stream rather than
			// the one already consumed above.
			manifestResourceStream = executingAssembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.channels.ico");
			base.IconCE = new Icon(manifestResourceStream, 16, 16);
			_changesMade = false;
			manifestResourceStream = executingAssembly.GetManifestResourceStream("QUATEVOJobs.graphics.flash.ico");
			_flashIcon = new Icon(manifestResourceStream, 20, 20);
			_flashPressed = false;
			base.Text = QUATEVOStrings.STR("Channels-Alerts-Zones");
			base.ShowTitleBar = true;
			_setupBtn = new Button();
			_verifyBtn = new Button();
			_outputBtn = new Button();
			_templateBtn = new Button();
			_closeBtn = new Button();
			Font font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), true, true);
			_setupBtn.Text = QUATEVOStrings.STR("Set Up Channels-Alerts-Zones");
			_setupBtn.Font = font;
			// The buttons sit at y 12, 79, 146 and 213, five pixels inside the group boxes below,
			// which start at y 7, 74, 141 and 208.
			_setupBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(15, 12, 199, 21), true, true, true);
			_setupBtn.BackColor = Color.LightGray;
			_setupBtn.Click += SetupBtnClick;
			_verifyBtn.Text = QUATEVOStrings.STR("Verify Channels-Alerts-Zones");
			_verifyBtn.Font = font;
			_verifyBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(15, 79, 199, 21), true, true, true);
			_verifyBtn.BackColor = Color.LightGray;
			_verifyBtn.Click += VerifyBtnClick;
			_outputBtn.Text = QUATEVOStrings.STR("Set Up Output Communication");
			_outputBtn.Font = font;
			_outputBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(15, 146, 186, 21), true, true, true);
			_outputBtn.BackColor = Color.LightGray;
			_outputBtn.Click += OutputBtnClick;
			_templateBtn.Text = QUATEVOStrings.STR("Import/Create a Template");
			_templateBtn.Font = font;
			_templateBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(15, 213, 186, 21), true, true, true);
			_templateBtn.BackColor = Color.LightGray;
			_templateBtn.Click += TemplateBtnClick;
			_closeBtn.Text = QUATEVOStrings.STR("Close");
			_closeBtn.Font = font;
			_closeBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(3, 276, 54, 17), true, true, true);
			_closeBtn.BackColor = Color.LightGray;
			_closeBtn.Click += CloseBtnClick;
			base.Controls.Add(_setupBtn);
			base.Controls.Add(_verifyBtn);
			base.Controls.Add(_outputBtn);
			base.Controls.Add(_templateBtn);
			base.Controls.Add(_closeBtn);
			// Four frames 67 pixels apart, one around each button and its description text drawn
			// in OnPaint.
			GroupBoxes = new Rectangle[4]
			{
				new Rectangle(7, 7, 219, 60),
				new Rectangle(7, 74, 219, 60),
				new Rectangle(7, 141, 219, 60),
				new Rectangle(7, 208, 219, 60)
			};
			// Disposes remaining children; OnClosing runs CleanupForm before base.OnClosing raises
			// this event, so it usually finds every child already null.
			base.Closing += SensorConfigFormClosing;
			_doHyperlink = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (!_loadFailure)
			{
				_setupChannelsForm?.Dispose();
				_verifyChannelsForm?.Dispose();
				_outputForm?.Dispose();
				_templatesForm?.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Draws into _bitmap, created in OnPaintBackground, and copies the finished image to the
		/// screen in one step.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics graphics = Graphics.FromImage(_bitmap);
			PaintEventArgs paintEvent = new PaintEventArgs(graphics, e.ClipRectangle);
			base.OnPaint(paintEvent);
			Font font = new Font("Tahoma", 8f, FontStyle.Regular);
			BaseGlobals.DrawString(graphics, QUATEVOStrings.STR("Set up the alerts, zones, and fields of each\n channel to generate the desired outputs.\n"), font, Color.White, 11, 36, true);
			BaseGlobals.DrawString(graphics, QUATEVOStrings.STR("Verify channel setup using a roadway\n display with LED output sidebars."), font, Color.White, 22, 103, true);
			BaseGlobals.DrawString(graphics, QUATEVOStrings.STR("Select the port, duration, and frequency\n the sensor uses to transmit ouput."), font, Color.White, 14, 170, true);
			BaseGlobals.DrawString(graphics, QUATEVOStrings.STR("Import a channel template from a file\n or save the current channel to a file."), font, Color.White, 24, 236, true);
			Color backColor = BackColor;
			if (_flashPressed)
			{
				backColor = Color.FromArgb(0, 255, 255);
			}
			// The 25x25 square behind the flash icon is redrawn each paint, so releasing the mouse
			// restores the normal background.
			BaseGlobals.FillRectangle(graphics, backColor, 200, 269, 25, 25, true);
			BaseGlobals.DrawIcon(graphics, _flashIcon, 206, 271, true);
			e.Graphics.DrawImage(_bitmap, 0, 0);
			graphics.Dispose();
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (_bitmap == null)
			{
				_bitmap = new Bitmap(base.Width, base.Height);
			}
			Graphics graphics = Graphics.FromImage(_bitmap);
			PaintEventArgs paintEvent = new PaintEventArgs(graphics, e.ClipRectangle);
			base.OnPaintBackground(paintEvent);
			graphics.Dispose();
		}

		/// <summary>
		/// Verification needs the sensor in OFF_LINE_CONFIG mode, asking to stop auto-configuration
		/// if needed. It then closes the other children, merging their change flags, and shows a
		/// reused or new verify form.
		/// </summary>
		private void VerifyBtnClick(object sender, EventArgs e)
		{
			bool flag = false;
			// Loops until the sensor reports OFF_LINE_CONFIG mode. A failed query asks Retry?
			// and loops again only on Yes; any other answer, or declining to stop
			// auto-configuration, returns.
			while (!flag)
			{
				S6_GetModeMsg s6_GetModeMsg = new S6_GetModeMsg();
				if (s6_GetModeMsg.Communicate())
				{
					if (s6_GetModeMsg.Mode == S6_GetModeMsg.SensorMode.OFF_LINE_CONFIG)
					{
						flag = true;
						continue;
					}
					Cursor.Current = Cursors.Default;
					MessageDlg messageDlg = new MessageDlg(QUATEVOStrings.STR("For verification of\nChannels-Alerts-Zones\nthe auto-configuration\nprocess must be stopped.\n\n Stop auto-configuration?"), 3, true, ActualBounds, 0, 190, 165)
					{
						Icon = IconCE,
						Text = QUATEVOStrings.STR("Stop auto-configuration?")
					};
					messageDlg.ShowDialog();
					if (messageDlg.DialogResult == DialogResult.Yes)
					{
						// Switches the sensor to offline configuration; on failure it reports the
						// error and the continue re-queries the mode from the top.
						SD_SetModeMsg sD_SetModeMsg = new SD_SetModeMsg();
						sD_SetModeMsg.Mode = SD_SetModeMsg.SensorMode.OFF_LINE_CONFIG;
						if (!sD_SetModeMsg.Communicate())
						{
							Cursor.Current = Cursors.Default;
							Cursor.Current = Cursors.Default;
							MessageDlg messageDlg2 = new MessageDlg(QUATEVOStrings.STR("Failed to stop auto-configuration process!"), 4, true, ActualBounds, 0, 175, 100)
							{
								Text = QUATEVOStrings.STR("Set mode failed..."),
								Icon = IconCE
							};
							messageDlg2.ShowDialog();
							continue;
						}
						flag = true;
					}
					else
					{
						return;
					}
				}
				else
				{
					Cursor.Current = Cursors.Default;
					Cursor.Current = Cursors.Default;
					MessageDlg messageDlg3 = new MessageDlg(QUATEVOStrings.STR("Failed to query current\nconfiguration status!\n\nRetry?"), 3, true, ActualBounds, 0, 190, 130)
					{
						Text = QUATEVOStrings.STR("Query failed..."),
						Icon = IconCE
					};
					messageDlg3.ShowDialog();
					if (messageDlg3.DialogResult != DialogResult.Yes)
					{
						return;
					}
				}
			}
			if (_setupChannelsForm != null)
			{
				if (_setupChannelsForm.ChangesMade)
				{
					_changesMade = true;
				}
				_setupChannelsForm.Dispose();
				_setupChannelsForm = null;
			}
			if (_templatesForm != null)
			{
				if (_templatesForm.ChangesMade)
				{
					_changesMade = true;
				}
				_templatesForm.Dispose();
				_templatesForm = null;
			}
			if (_outputForm != null)
			{
				if (_outputForm.ChangesMade)
				{
					_changesMade = true;
				}
				_outputForm.Dispose();
				_outputForm = null;
			}
			// A new verify form opens at _hyperlinkLocation when it is reached through the setup
			// form's hyperlink hand-off, otherwise over this form.
			if (_verifyChannelsForm == null)
			{
				Form parent = this;
				Point pos = ActualLocation;
				if (_doHyperlink)
				{
					pos = _hyperlinkLocation;
				}
				_verifyChannelsForm = new VerifyChannelsForm(_channelCfg, ref parent, pos, false, false, false);
				_verifyChannelsForm.Closed += FormClosed;
			}
			_verifyChannelsForm.Show();
			_verifyChannelsForm.BringToFront();
		}

		/// <summary>
		/// Opens or reuses the setup form after closing every other child. The verify form's
		/// location is kept for a later hand-off.
		/// </summary>
		private void SetupBtnClick(object sender, EventArgs e)
		{
			if (_verifyChannelsForm != null)
			{
				_hyperlinkLocation = _verifyChannelsForm.Location;
				// Close rather than Dispose, so the Closed event reaches FormClosed, which clears
				// _verifyChannelsForm.
				_verifyChannelsForm.Close();
			}
			if (_outputForm != null)
			{
				if (_outputForm.ChangesMade)
				{
					_changesMade = true;
				}
				_outputForm.Dispose();
				_outputForm = null;
			}
			if (_templatesForm != null)
			{
				if (_templatesForm.ChangesMade)
				{
					_changesMade = true;
				}
				_templatesForm.Dispose();
				_templatesForm = null;
			}
			if (_setupChannelsForm == null)
			{
				Form parent = this;
				Point pos = ActualLocation;
				if (_doHyperlink)
				{
					pos = _hyperlinkLocation;
				}
				_setupChannelsForm = new SetupChannelsForm(_channelCfg, ref parent, pos, false, false, false);
				_setupChannelsForm.Closed += FormClosed;
				// UpdateChannels lets the setup form push its edited channels back through
				// UpdateSetupChannels while it stays open.
				_setupChannelsForm.UpdateChannels += UpdateSetupChannels;
			}
			_setupChannelsForm.Show();
			_setupChannelsForm.BringToFront();
		}

		/// <summary>
		/// Opens the output communication form after disposing the others; the verify form is
		/// disposed without reading any change flag.
		/// </summary>
		private void OutputBtnClick(object sender, EventArgs e)
		{
			if (_verifyChannelsForm != null)
			{
				_verifyChannelsForm.Dispose();
				_verifyChannelsForm = null;
			}
			if (_setupChannelsForm != null)
			{
				if (_setupChannelsForm.ChangesMade)
				{
					_changesMade = true;
				}
				_setupChannelsForm.Dispose();
				_setupChannelsForm = null;
			}
			if (_templatesForm != null)
			{
				if (_templatesForm.ChangesMade)
				{
					_changesMade = true;
				}
				_templatesForm.Dispose();
				_templatesForm = null;
			}
			if (_outputForm == null)
			{
				Form parent = this;
				_outputForm = new OutputCommunicationForm(ref parent, ActualLocation, false, false, false, ref _channelCfg);
				// An output form that failed to load is discarded and nothing is shown; the next
				// click tries to create it again.
				if (_outputForm.LoadFailure)
				{
					_outputForm.Dispose();
					_outputForm = null;
				}
				else
				{
					_outputForm.Closed += FormClosed;
				}
			}
			if (_outputForm != null)
			{
				_outputForm.Show();
				_outputForm.BringToFront();
			}
		}

		/// <summary>
		/// Opens or reuses the template form after disposing the other children, merging the setup
		/// and output change flags first.
		/// </summary>
		private void TemplateBtnClick(object sender, EventArgs e)
		{
			if (_verifyChannelsForm != null)
			{
				_verifyChannelsForm.Dispose();
				_verifyChannelsForm = null;
			}
			if (_setupChannelsForm != null)
			{
				if (_setupChannelsForm.ChangesMade)
				{
					_changesMade = true;
				}
				_setupChannelsForm.Dispose();
				_setupChannelsForm = null;
			}
			if (_outputForm != null)
			{
				if (_outputForm.ChangesMade)
				{
					_changesMade = true;
				}
				_outputForm.Dispose();
				_outputForm = null;
			}
			if (_templatesForm == null)
			{
				Form parent = this;
				// The template form gets the configuration by ref and can replace it; FormClosed
				// copies it back to QUATEVODriver when it reports changes.
				_templatesForm = new ChannelTemplatesForm(ref parent, ActualLocation, false, false, false, ref _channelCfg);
				_templatesForm.Closed += FormClosed;
			}
			_templatesForm.Show();
			_templatesForm.BringToFront();
		}

		private void CloseBtnClick(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Disposes every child while merging its change flag. If anything changed, it asks whether
		/// to save to flash and retries until the save succeeds or the user declines.
		/// </summary>
		private void CleanupForm()
		{
			if (_verifyChannelsForm != null)
			{
				_verifyChannelsForm.Dispose();
				_verifyChannelsForm = null;
			}
			if (_setupChannelsForm != null)
			{
				if (_setupChannelsForm.ChangesMade)
				{
					_changesMade = true;
				}
				_setupChannelsForm.Dispose();
				_setupChannelsForm = null;
			}
			if (_outputForm != null)
			{
				if (_outputForm.ChangesMade)
				{
					_changesMade = true;
				}
				_outputForm.Dispose();
				_outputForm = null;
			}
			if (_templatesForm != null)
			{
				if (_templatesForm.ChangesMade)
				{
					_changesMade = true;
				}
				_templatesForm.Dispose();
				_templatesForm = null;
			}
			if (!ChangesMade)
			{
				return;
			}
			MessageDlg messageDlg = new MessageDlg(QUATEVOStrings.STR("The changes you have made\nto the sensor are temporary.\n\nWould you like to save these\nchanges to the sensor's flash\nmemory so they are not lost\nin the event of power failure?"), 3, true, ActualBounds, 0, 190, 165)
			{
				Icon = IconCE,
				Text = QUATEVOStrings.STR("Save to flash?")
			};
			messageDlg.ShowDialog();
			if (messageDlg.DialogResult != DialogResult.Yes)
			{
				return;
			}
			MessageDlg messageDlg2;
			while (true)
			{
				if (SaveToFlash())
				{
					_changesMade = false;
					break;
				}
				messageDlg2 = new MessageDlg(QUATEVOStrings.STR("Failed to save changes to flash memory!"), 5, true, ActualBounds, 0, 180, 100)
				{
					Icon = IconCE,
					Text = QUATEVOStrings.STR("Save failed...")
				};
				messageDlg2.ShowDialog();
				// Only a No answer ends the retry loop; any other result of the failure dialog
				// runs SaveToFlash again.
				if (messageDlg2.DialogResult == DialogResult.No)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Starts the worker, shows a wait dialog given 4000 as its timeout, then polls every 50 ms
		/// until the worker sets _saveThreadKilled.
		/// </summary>
		private bool SaveToFlash()
		{
			_saveFlashThread = new Thread(SaveFlashThread);
			// Reset before Start so a worker that finishes quickly cannot have its completion flag
			// overwritten afterwards.
			_saveThreadKilled = false;
			_saveFlashThread.Start();
			MessageDlg messageDlg = new MessageDlg(QUATEVOStrings.STR("Saving changes to flash\nmemory, please wait..."), 2, true, ActualBounds, 4000, 180, 80)
			{
				Icon = IconCE,
				Text = QUATEVOStrings.STR("Saving...")
			};
			messageDlg.ShowDialog();
			while (!_saveThreadKilled)
			{
				Thread.Sleep(50);
			}
			if (_saveToFlashFailed)
			{
				return false;
			}
			return true;
		}

		private void SaveFlashThread()
		{
			// Assumes failure until Communicate succeeds, so any early exit of the message still
			// reports a failed save.
			_saveToFlashFailed = true;
			SE_SaveToFlashMsg sE_SaveToFlashMsg = new SE_SaveToFlashMsg();
			sE_SaveToFlashMsg.AddedTimeout = 4000;
			if (sE_SaveToFlashMsg.Communicate())
			{
				_saveToFlashFailed = false;
			}
			_saveThreadKilled = true;
		}

		/// <summary>
		/// Handles the Closed event of whichever child raised it, matching the sender against each
		/// field and merging its change flag where it has one.
		/// </summary>
		private void FormClosed(object sender, EventArgs e)
		{
			if (sender == _verifyChannelsForm)
			{
				if (_verifyChannelsForm.Hyperlink)
				{
					_hyperlinkLocation = _verifyChannelsForm.ActualLocation;
					// Cleared before SetupBtnClick so that call does not try to close this verify
					// form a second time.
					_verifyChannelsForm = null;
					_doHyperlink = true;
					SetupBtnClick(null, null);
				}
				else
				{
					_doHyperlink = false;
					_verifyChannelsForm = null;
				}
			}
			if (sender == _setupChannelsForm)
			{
				if (_setupChannelsForm.ChangesMade)
				{
					_changesMade = true;
				}
				// The setup form's position is saved so a hand-off back to verification opens
				// there. _doHyperlink is still true during VerifyBtnClick, so verify uses this
				// location, and the flag is cleared only afterwards.
				_hyperlinkLocation = _setupChannelsForm.ActualLocation;
				_setupChannelsForm = null;
				if (_doHyperlink)
				{
					VerifyBtnClick(null, null);
					_doHyperlink = false;
				}
			}
			if (sender == _outputForm)
			{
				if (_outputForm.ChangesMade)
				{
					_changesMade = true;
				}
				_outputForm = null;
			}
			if (sender != _templatesForm)
			{
				return;
			}
			if (_templatesForm.ChangesMade)
			{
				QUATEVODriver._channelCfg = _channelCfg;
				_changesMade = true;
			}
			_templatesForm = null;
		}

		/// <summary>
		/// Disposes open children without merging their change flags; the flags are gathered
		/// earlier by CleanupForm.
		/// </summary>
		private void SensorConfigFormClosing(object sender, CancelEventArgs e)
		{
			if (_verifyChannelsForm != null)
			{
				_verifyChannelsForm.Dispose();
				_verifyChannelsForm = null;
			}
			if (_setupChannelsForm != null)
			{
				_setupChannelsForm.Dispose();
				_setupChannelsForm = null;
			}
			if (_outputForm != null)
			{
				_outputForm.Dispose();
				_outputForm = null;
			}
			if (_templatesForm != null)
			{
				_templatesForm.Dispose();
				_templatesForm = null;
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// The hit area 204,270 to 228,294 lies over the flash icon drawn at 206,271; a press
			// there repaints immediately to show the highlight.
			if (e.Button == MouseButtons.Left && BaseGlobals.MultiAdjust(new Rectangle(204, 270, 24, 24), true, true, true).Contains(new Point(e.X, e.Y)))
			{
				_flashPressed = true;
				Invalidate(BaseGlobals.MultiAdjust(new Rectangle(204, 270, 24, 24), true, true, true));
				Update();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (!_flashPressed)
			{
				return;
			}
			// The highlight is cleared on any release, but the save only runs when the left button
			// is released still inside the flash area.
			_flashPressed = false;
			Invalidate(BaseGlobals.MultiAdjust(new Rectangle(204, 270, 24, 24), true, true, true));
			Update();
			if (e.Button != MouseButtons.Left || !BaseGlobals.MultiAdjust(new Rectangle(204, 270, 24, 24), true, true, true).Contains(new Point(e.X, e.Y)))
			{
				return;
			}
			// Unlike CleanupForm, no confirmation is asked and the save runs even when nothing
			// changed; a No on the failure dialog stops retrying.
			MessageDlg messageDlg;
			while (true)
			{
				if (SaveToFlash())
				{
					_changesMade = false;
					break;
				}
				messageDlg = new MessageDlg(QUATEVOStrings.STR("Failed to save changes to flash memory!"), 5, true, ActualBounds, 0, 180, 100)
				{
					Icon = IconCE,
					Text = QUATEVOStrings.STR("Save failed...")
				};
				messageDlg.ShowDialog();
				if (messageDlg.DialogResult == DialogResult.No)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Returns false only when the loading dialog reports failure. When the driver already
		/// holds a configuration (first entry non-null), it casts each entry into a new Channel
		/// array of the same length.
		/// </summary>
		private bool FetchChannelConfig()
		{
			if (((object[])QUATEVODriver._channelCfg)[0] != null)
			{
				_channelCfg = new Channel[((object[])QUATEVODriver._channelCfg).Length];
				for (int i = 0; i < _channelCfg.Length; i++)
				{
					_channelCfg[i] = (Channel)((object[])QUATEVODriver._channelCfg)[i];
				}
				return true;
			}
			LoadCfgDlg loadCfgDlg = new LoadCfgDlg();
			loadCfgDlg.DlgClosed += StatusDlgClosed;
			CreatePopup(loadCfgDlg, QUATEVOStrings.STR("Loading..."), true);
			// The popup is closed here as well as in StatusDlgClosed, before the dialog's result
			// is read.
			BaseFormPopup.Close();
			if (!loadCfgDlg.DlgResult)
			{
				return false;
			}
			_channelCfg = loadCfgDlg.ChannelCfg;
			return true;
		}

		private void StatusDlgClosed(object sender, int result)
		{
			BaseFormPopup.Close();
		}

		/// <summary>
		/// Takes the setup form's channels and compares each with the driver's previous entry, up
		/// to the shorter of the two lengths. Any true flag from Compare marks changes, before the
		/// driver's configuration is replaced. With 3 edited channels and 2 stored ones, only
		/// indexes 0 and 1 are compared.
		/// </summary>
		private void UpdateSetupChannels()
		{
			_channelCfg = _setupChannelsForm.Channels;
			for (int i = 0; i < _channelCfg.Length && i < ((object[])QUATEVODriver._channelCfg).Length; i++)
			{
				bool[] array = _channelCfg[i].Compare((Channel)((object[])QUATEVODriver._channelCfg)[i]);
				foreach (bool flag in array)
				{
					if (flag)
					{
						_changesMade = true;
					}
				}
			}
			QUATEVODriver._channelCfg = _channelCfg;
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Runs the cleanup and save prompt first, so base.OnClosing raises Closing only after
			// changes have been collected.
			CleanupForm();
			base.OnClosing(e);
		}
	}
}
