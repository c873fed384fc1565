/*
 * Shows a menu form whose three buttons each open one sensor sub-form: installation details,
 * automatic radar setup and manual radar adjustment. The form also has a close button and a
 * flash-save square it paints itself. It keeps only one sub-form at a time: opening one disposes
 * the others and records the radar forms' ChangesMade into _changesMade, and FormClosed records
 * changes when a sub-form closes itself. Closing the menu runs CleanupForm, which offers to save
 * recorded changes to flash memory. A save sends SE_SaveToFlashMsg on a worker thread while a wait
 * dialog shows, and the UI thread then polls shared flags for the result.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using QUATEVOProtocol;
using LorvoRa;
using QUATEVOLanguage;

namespace QUATEVOJobs
{
	/// <summary>
	/// Menu form for configuring the sensor's installation and radar settings.
	/// </summary>
	public class SensorConfigForm : BaseGroupForm
	{
		/// <summary>
		/// The three menu buttons each open one sub-form; _closeBtn closes this form.
		/// </summary>
		private Button _positionBtn;
		private Button _autoCfgBtn;
		private Button _manualCfgBtn;
		private Button _closeBtn;

		/// <summary>
		/// The click handlers dispose the other sub-forms before showing theirs, so at most one of
		/// these is alive; a null field means that form is gone.
		/// </summary>
		private SensorPositionForm _positionForm;
		private AutoRadarCfgForm _autoCfgForm;
		private	ManualRadarCfgForm _manualCfgForm;

		//Flash variables
		private System.Drawing.Icon _flashIcon;
		private bool _flashPressed;
		/// <summary>
		/// Set when a closed or disposed sub-form reported ChangesMade; CleanupForm uses it to
		/// decide whether to offer a flash save, and a successful save clears it.
		/// </summary>
		private bool _changesMade;

		/// <summary>
		/// These fields are shared between SaveToFlash on the UI thread and SaveFlashThread: the
		/// worker writes _saveToFlashFailed first and then sets _saveThreadKilled, which
		/// SaveToFlash polls.
		/// </summary>
		private Thread _saveFlashThread;
		private bool _saveThreadKilled;
		private bool _saveToFlashFailed;

		public SensorConfigForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip)
			: base (ref parent, pos, startIcon, taskbar, sip)
		{			
			Assembly assembly = Assembly.GetExecutingAssembly();

			Stream icon = assembly.GetManifestResourceStream("QUATEVOJobs.SensorConfigJob.Graphics.config.ico");
			System.Drawing.Icon tempIcon = new System.Drawing.Icon(icon,32,32);
			Icon = tempIcon;

			// A fresh resource stream is opened for the small icon, so the second Icon reads the
			// data from the start.
			icon = assembly.GetManifestResourceStream("QUATEVOJobs.SensorConfigJob.Graphics.config.ico");
			IconCE = new System.Drawing.Icon(icon,16,16);

			icon = assembly.GetManifestResourceStream("QUATEVOJobs.graphics.flash.ico");
			_flashIcon = new System.Drawing.Icon(icon,20,22);
			_flashPressed = false;
			_changesMade = false;

            this.Text = QUATEVOStrings.STR("Sensor Configuration");
			ShowTitleBar = true;
			BackColor = SSMColors._FormBackground;
			DefaultColor = SSMColors._DefaultGroupBox;

			_positionBtn = new Button();
			_autoCfgBtn = new Button();
			_manualCfgBtn = new Button();
			_closeBtn = new Button();

			Font font = BaseGlobals.MultiAdjust(new Font ( "Tahoma", 8, FontStyle.Bold), true, true);

            _positionBtn.Text = QUATEVOStrings.STR("1.  Installation Details");
			_positionBtn.Font = font;
			_positionBtn.Bounds =  BaseGlobals.MultiAdjust(new Rectangle(15,18,(116+24),21),true,true,true);
			_positionBtn.BackColor = Color.LightGray;
			_positionBtn.Click += new EventHandler(PositionBtnClick);

            _autoCfgBtn.Text = QUATEVOStrings.STR("2.  Automatic Radar Configuration");
			_autoCfgBtn.Font = font;
			_autoCfgBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(15,113,(166+39),21),true,true,true);
			_autoCfgBtn.BackColor = Color.LightGray;
			_autoCfgBtn.Click += new EventHandler(AutoCfgBtnClick);

            _manualCfgBtn.Text = QUATEVOStrings.STR("3.  Manual Radar Adjustment");
			_manualCfgBtn.Font = font;
			_manualCfgBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(15,198,(144+39),21),true,true,true);
			_manualCfgBtn.BackColor = Color.LightGray;
			_manualCfgBtn.Click += new EventHandler(ManualCfgBtnClick);

            _closeBtn.Text = QUATEVOStrings.STR("Close");
			_closeBtn.Font = font;
			_closeBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(3,276,(45+9),17),true,true,true);
			_closeBtn.BackColor = Color.LightGray;
			_closeBtn.Click += new EventHandler(CloseBtnClick);

			Controls.Add(_positionBtn);
			Controls.Add(_autoCfgBtn);
			Controls.Add(_manualCfgBtn);
			Controls.Add(_closeBtn);


			// Each rectangle frames one button and its description. For example, the first spans y
			// 8 to 94 and holds the button at y 18 and the text drawn at y 46.
			GroupBoxes = new Rectangle[] 
			{
				new Rectangle(7,8,212+7,76+10),
				new Rectangle(7,103,212+7,76),
				new Rectangle(7,188,212+7,76)
			};

			Closing += new System.ComponentModel.CancelEventHandler(SensorConfigFormClosing);
		}

		/// <summary>
		/// Disposes any sub-forms still held before the base class releases this form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(_positionForm!=null)
				_positionForm.Dispose();

			if(_autoCfgForm!=null)
				_autoCfgForm.Dispose();

			if(_manualCfgForm!=null)
				_manualCfgForm.Dispose();

			base.Dispose (disposing);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Everything is drawn into _bitmap, which OnPaintBackground creates, and is then
			// copied to the screen with one DrawImage at the end.
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs p = new PaintEventArgs(g, e.ClipRectangle);
			base.OnPaint(p);

			Font font = new Font ( "Tahoma", 8, FontStyle.Regular);

            BaseGlobals.DrawString(g, QUATEVOStrings.STR("Input the sensor's location relative to\nthe stop bar, its height above the road,\nand which direction of traffic to monitor.\n"), font, Color.White, 13, 46, true);
            BaseGlobals.DrawString(g, QUATEVOStrings.STR("The sensor automatically configures itself\n to detect moving traffic on the roadway."), font, Color.White, 14, 142, true);
            BaseGlobals.DrawString(g, QUATEVOStrings.STR("In some cases it is helpful to manually\n adjust the sensor's radar configuration."), font, Color.White, 17, 228, true);

			//Flash memory save button
			Color c = BackColor;
			// While the flash square is held down it is filled cyan as press feedback; otherwise
			// it matches the form background.
			if(_flashPressed)
				c = Color.FromArgb(0,255,255);

			BaseGlobals.FillRectangle(g, c, 200, 266, 28, 28, true);
			BaseGlobals.DrawIcon(g, _flashIcon, 206, 269, true);

			e.Graphics.DrawImage(_bitmap, 0, 0);
			g.Dispose();
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// The bitmap is created once, at the form's size, on the first background paint, so it
			// exists before OnPaint draws into it.
			if(_bitmap == null)
				_bitmap = new Bitmap(base.Width , base.Height);

			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs p = new PaintEventArgs(g, e.ClipRectangle);
			base.OnPaintBackground(p);
			g.Dispose();
		}

		#region Mouse and Button Event Handlers

		/// <summary>
		/// Disposes the other sub-forms, keeping the manual form's ChangesMade, then creates the
		/// automatic form if there is none and shows it.
		/// </summary>
		void AutoCfgBtnClick(object sender, EventArgs e)
		{
			if(_positionForm!=null)
			{
				_positionForm.Dispose();
				_positionForm = null;
			}
			if(_manualCfgForm!=null)
			{
				if(_manualCfgForm.ChangesMade)
					_changesMade = true;
				_manualCfgForm.Dispose();
				_manualCfgForm = null;
			}
			// An existing form is reused and only brought to the front.
			if(_autoCfgForm == null)
			{
				Form parent = this;
				_autoCfgForm = new AutoRadarCfgForm(ref parent, ActualLocation, false, false, false);

				// A form that failed to load is disposed at once, so nothing appears. Otherwise
				// Closed is hooked so that FormClosed collects its changes and clears the field
				// when the user closes it directly.
				if(_autoCfgForm.LoadFailure)
				{
					_autoCfgForm.Dispose();
					_autoCfgForm = null;
				}
				else
					_autoCfgForm.Closed += new EventHandler(FormClosed);
			}

			if(_autoCfgForm != null)
				if(!_autoCfgForm.LoadFailure)
				{
					_autoCfgForm.Show();
					_autoCfgForm.BringToFront();
				}
		}

		private void PositionBtnClick(object sender, EventArgs e)
		{
			if(_autoCfgForm!=null)
			{
				if(_autoCfgForm.ChangesMade)
					_changesMade = true;
				_autoCfgForm.Dispose();
				_autoCfgForm = null;
			}
			if(_manualCfgForm!=null)
			{
				if(_manualCfgForm.ChangesMade)
					_changesMade = true;
				_manualCfgForm.Dispose();
				_manualCfgForm = null;
			}

			if(_positionForm == null)
			{
				Form parent = this;
				_positionForm = new SensorPositionForm(ref parent, ActualLocation, false, false, false);

				if(_positionForm.LoadFailure)
				{
					_positionForm.Dispose();
					_positionForm = null;
				}
				else
					_positionForm.Closed += new EventHandler(FormClosed);
			}

			if(_positionForm != null)
				if(!_positionForm.LoadFailure)
				{
					_positionForm.Show();
					_positionForm.BringToFront();
				}
		}

		private void ManualCfgBtnClick(object sender, EventArgs e)
		{
			if(_autoCfgForm!=null)
			{
				if(_autoCfgForm.ChangesMade)
					_changesMade = true;
				_autoCfgForm.Dispose();
				_autoCfgForm = null;
			}
			if(_positionForm!=null)
			{
				_positionForm.Dispose();
				_positionForm = null;
			}
			if(_manualCfgForm == null)
			{
				Form parent = this;
				_manualCfgForm = new ManualRadarCfgForm(ref parent, ActualLocation, false, false, false);

				if(_manualCfgForm.LoadFailure)
				{
					_manualCfgForm.Dispose();
					_manualCfgForm = null;
				}
				else
					_manualCfgForm.Closed += new EventHandler(FormClosed);
			}

			// Only a form that loaded can still be non-null here, so LoadFailure needs no second
			// check.
			if(_manualCfgForm != null)
			{
				_manualCfgForm.Show();
				_manualCfgForm.BringToFront();
			}
		}

		/// <summary>
		/// Disposes all sub-forms, collecting ChangesMade from both radar forms. If any change has
		/// been recorded, it then asks whether to write the changes to flash.
		/// </summary>
		void CleanupForm()
		{
			if(_autoCfgForm!=null)
			{
				if(_autoCfgForm.ChangesMade)
					_changesMade = true;
				_autoCfgForm.Dispose();
				_autoCfgForm = null;
			}
			if(_positionForm!=null)
			{
				_positionForm.Dispose();
				_positionForm = null;
			}
			if(_manualCfgForm!=null)
			{
				if(_manualCfgForm.ChangesMade)
					_changesMade = true;
				_manualCfgForm.Dispose();
				_manualCfgForm = null;
			}

			if( _changesMade )
			{
				MessageDlg dlg = new MessageDlg(QUATEVOStrings.STR("The changes you have made\nto the sensor are temporary.\n\nWould you like to save these\nchanges to the sensor's flash\nmemory so they are not lost\nin the event of power failure?"),
                    3, true, ActualBounds, 0, 190, 165);
                dlg.Text = QUATEVOStrings.STR("Save to flash?");
				dlg.Icon = IconCE;
				dlg.ShowDialog();
				if(dlg.DialogResult == DialogResult.Yes)
				{
					// Retries until the save succeeds. Answering No on the failure dialog returns
					// with _changesMade still true.
					while(!SaveToFlash())
					{
						MessageDlg dlg1 = new MessageDlg(QUATEVOStrings.STR("Failed to save changes to flash memory!"),
                            5, true, ActualBounds, 0, 180, 100);
                        dlg1.Text = QUATEVOStrings.STR("Save failed...");
						dlg1.Icon = IconCE;
						dlg1.ShowDialog();

						if(dlg1.DialogResult == DialogResult.No)
							return;

					}
					_changesMade = false;
				}

			}
		}

		private void CloseBtnClick(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// CleanupForm runs before base.OnClosing raises Closing, so by the time
		/// SensorConfigFormClosing runs the sub-form fields are normally already null.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			CleanupForm();
			base.OnClosing (e);
		}

		/// <summary>
		/// Matches the sender against each field, records that form's ChangesMade and drops the
		/// reference, so the next click creates a new form.
		/// </summary>
		private void FormClosed(object sender, EventArgs e)
		{
			if(sender == _autoCfgForm)
			{
				if(_autoCfgForm.ChangesMade)
					_changesMade = true;

				_autoCfgForm = null;
			}
			if(sender == _positionForm)
			{
				if(_positionForm.ChangesMade)
					_changesMade = true;

				_positionForm = null;
			}
			if(sender == _manualCfgForm)
			{
				if(_manualCfgForm.ChangesMade)
					_changesMade = true;

				_manualCfgForm = null;
			}
		}

		/// <summary>
		/// A second pass that disposes any sub-form still present when the Closing event fires.
		/// </summary>
		private void SensorConfigFormClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(_autoCfgForm!=null)
			{
				_autoCfgForm.Dispose();
				_autoCfgForm = null;
			}
			if(_positionForm!=null)
			{
				_positionForm.Dispose();
				_positionForm = null;
			}
			if(_manualCfgForm!=null)
			{
				_manualCfgForm.Dispose();
				_manualCfgForm = null;
			}

		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);

			if(e.Button == MouseButtons.Left)
			{
				// A left press inside the 28 by 28 flash square at (200, 267) marks it pressed.
				// Update repaints the square immediately instead of waiting for the message loop.
				if(BaseGlobals.MultiAdjust(200,267,28,28,true,true,true).Contains(new Point(e.X,e.Y)))
				{
					_flashPressed = true;
					Invalidate(BaseGlobals.MultiAdjust(new Rectangle(200,267,28,28),true,true,true));
					Update();
				}
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);

			// The pressed look is cleared on any release. Saving happens only if the left button
			// is released inside the square, so dragging out of it cancels the save.
			if(_flashPressed)
			{
				_flashPressed = false;
				Invalidate(BaseGlobals.MultiAdjust(new Rectangle(200,267,28,28),true,true,true));
				Update();

				if(e.Button == MouseButtons.Left)
				{
					if(BaseGlobals.MultiAdjust(200,267,28,28,true,true,true).Contains(new Point(e.X,e.Y)))
					{
						// This is the same retry loop as in CleanupForm: No on the failure dialog
						// gives up and leaves _changesMade as it was.
						while(!SaveToFlash())
						{
							MessageDlg dlg1 = new MessageDlg(QUATEVOStrings.STR("Failed to save changes to flash memory!"),
                                5, true, ActualBounds, 0, 180, 100);
                            dlg1.Text = QUATEVOStrings.STR("Save failed...");
							dlg1.Icon = IconCE;
							dlg1.ShowDialog();

							if(dlg1.DialogResult == DialogResult.No)
								return;

						}
						_changesMade = false;
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Starts the worker, shows the wait dialog modally, then polls every 50 ms until the
		/// worker sets _saveThreadKilled. It returns false when the worker reported failure.
		/// </summary>
		private bool SaveToFlash()
		{
			_saveFlashThread  = new Thread(new ThreadStart(SaveFlashThread));
			_saveThreadKilled = false;
			_saveFlashThread.Start();
            MessageDlg dlg = new MessageDlg(QUATEVOStrings.STR("Saving changes to flash\nmemory, please wait..."), 2, true, ActualBounds, 4000, 180, 80);
            dlg.Text = QUATEVOStrings.STR("Saving...");
			dlg.Icon = IconCE;
			dlg.ShowDialog();

			while(!_saveThreadKilled)
				Thread.Sleep(50);

			if(_saveToFlashFailed)
				return false;

			return true;

		}

		private void SaveFlashThread()
		{
			// Failure is assumed first, so the flag is cleared only when Communicate returns true.
			// _saveThreadKilled is set last, after the result is written.
			_saveToFlashFailed = true;
			SE_SaveToFlashMsg msg = new SE_SaveToFlashMsg();
			msg.AddedTimeout = 4000;
			if( msg.Communicate() ) _saveToFlashFailed = false;
			_saveThreadKilled = true;
		}
	}
}
