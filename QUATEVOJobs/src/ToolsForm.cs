/*
 * Shows a four-tile tools menu that opens a backup/restore, beam alignment, serial terminal or
 * rack card form. Which tiles are usable depends on whether QUATEVOProtocol.QUATEVODriver is open:
 * when it is, only backup/restore and beam alignment work; when it is not, only the terminal and
 * rack card tiles do. Painting goes to an off-screen bitmap that OnPaintBackground creates and
 * OnPaint copies to the screen. A left press on a usable tile highlights it, and a release on the
 * same tile starts a one-shot timer. The timer tick resets the tile colors and calls RunFeature,
 * which closes the other child forms before showing the picked one.
 */
using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using LorvoRa;

namespace QUATEVOJobs
{
	/// <summary>
	/// Summary description for ToolsForm.
	/// </summary>
	public class ToolsForm : BaseGroupForm
	{
		private Button _closeBtn;
		
		private Font _font; // font used by the close button

		/// <summary>
		/// Each tool has an enabled and a disabled icon; OnPaint picks one of each pair from the
		/// driver state on every repaint.
		/// </summary>
		private Icon _restoreIcon, _restoreIconDisabled;
		private Icon _alignmentIcon, _alignmentIconDisabled;
		/// <summary>
		/// Index into GroupBoxes and GroupColors of the tile pressed, or -1 when the press missed
		/// every tile. It is set in OnMouseDown and then read by OnMouseUp, the timer tick,
		/// RunFeature and CloseOpenForms.
		/// </summary>
		private int _selection;
		private Timer _selectionTimer;

		private Icon _terminalIcon, _terminalIconDisabled;
		private Icon _rackCardIcon, _rackCardIconDisabled;

		/// <summary>
		/// Each child form is null until its tile is first run, and is set back to null by
		/// FormClosed or CloseAllForms so that the next pick builds a new one.
		/// </summary>
		private BackupRestoreForm _backupRestoreForm;
		private TerminalForm _terminalForm;
		private CustomAlignment _alignmentForm;
		private RackCardForm _rackCardForm;

		private CALDAVIOBaseLabel _tool1Lbl, _tool2Lbl, _tool3Lbl, _tool4Lbl;

		/// <summary>
		/// See the documentations for BaseForm for an explanation of these parameters
		/// </summary>
		public ToolsForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip)
			: base(ref parent, pos, startIcon, taskbar, sip)
		{
			// set this form name
			Text = QUATEVOLanguage.QUATEVOStrings.STR("Tools");

			// show the titlebar
			ShowTitleBar = true;

			// set group color and background color
			DefaultColor = SSMColors._DefaultGroupBox;
			BackColor = SSMColors._FormBackground;

			// set icon
			Assembly a = Assembly.GetExecutingAssembly();
			
			// These are fixed manifest resource names; GetManifestResourceStream returns null when
			// a name is not embedded in the assembly.
			Stream s = a.GetManifestResourceStream("QUATEVOJobs.ToolsJob.Graphics.tools.ico");
			Icon icon = new Icon(s, 32, 32);
			Icon = icon;

			s = a.GetManifestResourceStream("QUATEVOJobs.ToolsJob.Graphics.tools.ico");
			IconCE = new Icon(s, 16, 16);

			// load our icons
			s = a.GetManifestResourceStream("QUATEVOJobs.ToolsJob.Graphics.backup_restore.ico");
			// The tool icons are loaded at 64x32 and drawn at fixed offsets inside their tiles by
			// OnPaint.
			_restoreIcon = new Icon(s, 64, 32);
			s = a.GetManifestResourceStream("QUATEVOJobs.ToolsJob.Graphics.backup_restore_disabled.ico");
			_restoreIconDisabled = new Icon(s, 64, 32);

			s = a.GetManifestResourceStream("QUATEVOJobs.ToolsJob.Graphics.beam_alignment.ico");
			_alignmentIcon = new Icon(s, 64, 32);
			s = a.GetManifestResourceStream("QUATEVOJobs.ToolsJob.Graphics.beam_alignment_disabled.ico");
			_alignmentIconDisabled = new Icon(s, 64, 32);

			s = a.GetManifestResourceStream("QUATEVOJobs.ToolsJob.Graphics.serialTerminal.ico");
			_terminalIcon = new Icon(s, 64, 32);
			s = a.GetManifestResourceStream("QUATEVOJobs.ToolsJob.Graphics.serialTerminal_disabled.ico");
			_terminalIconDisabled = new Icon(s, 64, 32);

			s = a.GetManifestResourceStream("QUATEVOJobs.ToolsJob.Graphics.manualOutput.ico");
			_rackCardIcon = new Icon(s, 64, 32);
			s = a.GetManifestResourceStream("QUATEVOJobs.ToolsJob.Graphics.manualOutput_disabled.ico");
			_rackCardIconDisabled = new Icon(s, 64, 32);

			// load font
			_font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), true, true);

			// create Close button
			_closeBtn = new Button();
			_closeBtn.Text = QUATEVOLanguage.QUATEVOStrings.STR("Close");
			_closeBtn.Font = _font;
			// The close button's bounds go through MultiAdjust, while the labels below are given
			// unadjusted layout rectangles.
			_closeBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(3, 276, 54, 17), true, true, true);
			_closeBtn.BackColor = Color.LightGray;
			_closeBtn.Click += new EventHandler(CloseBtnClick);
			Controls.Add(_closeBtn);

			// create size dependent classes
			Font f = new Font("Tahoma", 8f, FontStyle.Bold);
			// Label numbers do not match tile indices. Tile 0 (x 7, y 22) holds tool1, tile 1 (x
			// 7, y 96) holds tool3, tile 2 (x 120, y 22) holds tool2 and tile 3 (x 120, y 96)
			// holds tool4. Each label sits along the bottom of its tile; for example, tile 0 spans
			// y 22–82 and its label spans y 65–79.
			_tool1Lbl = new CALDAVIOBaseLabel(new Rectangle(7, 65, 106, 14), false);
			_tool1Lbl.TextFont = f;
			_tool1Lbl.TextColor = Color.LightGray;
			_tool1Lbl.Text = QUATEVOLanguage.QUATEVOStrings.STR("Backup/Restore");
			_tool1Lbl.TextAlign = CALDAVIOBaseLabel.Alignment.Center;
			AddLabel(_tool1Lbl);

			_tool2Lbl = new CALDAVIOBaseLabel(new Rectangle(120, 65, 106, 14), false);
			_tool2Lbl.TextFont = f;
			_tool2Lbl.TextColor = Color.LightGray;
			_tool2Lbl.Text = QUATEVOLanguage.QUATEVOStrings.STR("Beam Alignment");
			_tool2Lbl.TextAlign = CALDAVIOBaseLabel.Alignment.Center;
			AddLabel(_tool2Lbl);

			_tool3Lbl = new CALDAVIOBaseLabel(new Rectangle(7, 139, 106, 14), false);
			_tool3Lbl.TextFont = f;
			_tool3Lbl.TextColor = Color.LightGray;
			_tool3Lbl.Text = QUATEVOLanguage.QUATEVOStrings.STR("Serial Terminal");
			_tool3Lbl.TextAlign = CALDAVIOBaseLabel.Alignment.Center;
			AddLabel(_tool3Lbl);

			_tool4Lbl = new CALDAVIOBaseLabel(new Rectangle(120, 139, 106, 14), false);
			_tool4Lbl.TextFont = f;
			_tool4Lbl.TextColor = Color.LightGray;
			_tool4Lbl.Text = QUATEVOLanguage.QUATEVOStrings.STR("Rack Card Tools");
			_tool4Lbl.TextAlign = CALDAVIOBaseLabel.Alignment.Center;
			AddLabel(_tool4Lbl);
			// create group boxes
			GroupBoxes = new Rectangle[4] { new Rectangle(7, 22, 106, 60),
											new Rectangle(7, 96, 106, 60),
											new Rectangle(120, 22, 106, 60),
											new Rectangle(120, 96, 106, 60)};

			// create timer
			_selectionTimer = new Timer();
			// The timer delays running a tool by 100 ms after a release, so the highlight repaint
			// happens first. SelectionTimerTick turns the timer off again, so each release fires
			// it only once.
			_selectionTimer.Interval = 100;
			_selectionTimer.Enabled = false;
			_selectionTimer.Tick += new EventHandler(SelectionTimerTick);
		}

		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Child forms are released before the base dispose runs. OnClosing has usually already
			// nulled the fields, so this call then does nothing.
			CloseAllForms();
			base.Dispose(disposing);
		}

		#region Drawing and event handling

		/// <summary>
		/// See the documentation for BaseForm.OnPaintBackground for an explanation
		/// of this function.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// load background
			if (_bitmap == null)
			{
				// The bitmap is created once, at the form's size on the first paint. OnPaint draws
				// into it and depends on it already existing.
				_bitmap = new Bitmap(Width, Height);
			}

			// get graphics
			Graphics g = Graphics.FromImage(_bitmap);
			// The base layer is pointed at the bitmap's Graphics rather than the screen, so the
			// background is composed off-screen.
			PaintEventArgs pe = new PaintEventArgs(g, e.ClipRectangle);

			// handle base layer
			base.OnPaintBackground(pe);

			// clean up
			g.Dispose();
		}

		/// <summary>
		/// See the documentation for BaseForm.OnPaint for an explanation of this function.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// set color depending on driver
			if (!QUATEVOProtocol.QUATEVODriver.IsOpen)
			{
				// With the driver closed, tiles 0 and 2 are greyed out. Tiles 1 and 3 are reset to
				// DefaultColor only if they were grey, so a gold press highlight on them survives
				// this repaint. The else branch mirrors this with the roles swapped.
				GroupColors[0] = SSMColors._DisabledGroupBox;
				GroupColors[2] = SSMColors._DisabledGroupBox;
				if (GroupColors[1] == SSMColors._DisabledGroupBox)
					GroupColors[1] = DefaultColor;
				if (GroupColors[3] == SSMColors._DisabledGroupBox)
					GroupColors[3] = DefaultColor;
			}
			else
			{
				GroupColors[1] = SSMColors._DisabledGroupBox;
				GroupColors[3] = SSMColors._DisabledGroupBox;
				if (GroupColors[0] == SSMColors._DisabledGroupBox)
					GroupColors[0] = DefaultColor;
				if (GroupColors[2] == SSMColors._DisabledGroupBox)
					GroupColors[2] = DefaultColor;
			}

			// get graphics
			Graphics g = Graphics.FromImage(_bitmap);
			// The base group and button drawing also goes into the bitmap through this wrapper,
			// after the clear below.
			PaintEventArgs pe = new PaintEventArgs(g, e.ClipRectangle);

			// clear background
			g.Clear(BackColor);

			// draw groups and buttons
			base.OnPaint(pe);

			// setup icons and labels depending on driver
			if (!QUATEVOProtocol.QUATEVODriver.IsOpen)
			{
				// The icon positions match the tiles: (28,29) is in tile 0, (141,29) in tile 2,
				// (28,103) in tile 1 and (141,103) in tile 3.
				BaseGlobals.DrawIcon(g, _restoreIconDisabled, 28, 29, true);
				BaseGlobals.DrawIcon(g, _alignmentIconDisabled, 141, 29, true);
				BaseGlobals.DrawIcon(g, _rackCardIcon, 141, 103, true);
				BaseGlobals.DrawIcon(g, _terminalIcon, 28, 103, true);
				// Label colors are set again on each paint because they follow the driver state,
				// which can change between repaints.
				_tool1Lbl.TextColor = SSMColors._DisabledGroupBoxText;
				_tool1Lbl.OnDraw(g, true);
				_tool2Lbl.TextColor = SSMColors._DisabledGroupBoxText;
				_tool2Lbl.OnDraw(g, true);
				_tool3Lbl.TextColor = Color.White;
				_tool3Lbl.OnDraw(g, true);
				_tool4Lbl.TextColor = Color.White;
				_tool4Lbl.OnDraw(g, true);
			}
			else
			{
				BaseGlobals.DrawIcon(g, _restoreIcon, 28, 29, true);
				BaseGlobals.DrawIcon(g, _alignmentIcon, 141, 29, true);
				BaseGlobals.DrawIcon(g, _rackCardIconDisabled, 141, 103, true);
				BaseGlobals.DrawIcon(g, _terminalIconDisabled, 28, 103, true);
				_tool1Lbl.TextColor = Color.White;
				_tool1Lbl.OnDraw(g, true);
				_tool2Lbl.TextColor = Color.White;
				_tool2Lbl.OnDraw(g, true);
				_tool3Lbl.TextColor = SSMColors._DisabledGroupBoxText;
				_tool3Lbl.OnDraw(g, true);
				_tool4Lbl.TextColor = SSMColors._DisabledGroupBoxText;
				_tool4Lbl.OnDraw(g, true);
			}

			// blit out to screen
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y,
									e.ClipRectangle, GraphicsUnit.Pixel);

			// clean up
			g.Dispose();
		}

		/// <summary>
		/// Handle focus changes
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Only the left button selects tiles; other buttons go straight to the base handler.
			if (e.Button == MouseButtons.Left)
			{
				// get our selection
				_selection = GetSelection(e.X, e.Y);

				// if the group box select is disabled, just let base handle it
				if (_selection < 0
					|| ((_selection == 0 || _selection == 2) && !QUATEVOProtocol.QUATEVODriver.IsOpen)
					|| ((_selection == 3 || _selection == 1) && QUATEVOProtocol.QUATEVODriver.IsOpen))
				{
					// Presses on empty space or on a tile disabled for the current driver state
					// are not highlighted, but the base class still receives them.
					base.OnMouseDown(e);
					return;
				}

				// change the group box color
				GroupColors[_selection] = SSMColors._ObdelinGold;
				Rectangle gb = GroupBoxes[_selection];
				Invalidate(BaseGlobals.MultiAdjust(new Rectangle(gb.X, gb.Y, gb.Width, gb.Height),
					true, true, true));
				Update();
			}

			// need to let base handle it still, so that the button can respond
			base.OnMouseDown(e);
		}

		/// <summary>
		/// Handle focus changes
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			// The enable test repeats the one in OnMouseDown using the stored _selection, because
			// the driver state may have changed between press and release.
			if (e.Button == MouseButtons.Left)
			{
				// if the group box select is disabled, just let base handle it
				if (_selection < 0
					|| ((_selection == 0 || _selection == 2) && !QUATEVOProtocol.QUATEVODriver.IsOpen)
					|| ((_selection == 3 || _selection == 1) && QUATEVOProtocol.QUATEVODriver.IsOpen))
				{
					base.OnMouseUp(e);
					return;
				}

				// The tool runs only when the release lands on the same tile as the press.
				// Releasing elsewhere cancels the pick by restoring the tile's default color.
				if (GetSelection(e.X, e.Y) == _selection)
					_selectionTimer.Enabled = true;
				else
				{
					GroupColors[_selection] = DefaultColor;
					Invalidate(BaseGlobals.MultiAdjust(new Rectangle(
						GroupBoxes[_selection].X, GroupBoxes[_selection].Y,
						GroupBoxes[_selection].Width, GroupBoxes[_selection].Height), true, true, true));
					Update();
				}
			}

			base.OnMouseUp(e);
		}

		#endregion

		#region Helper functions

		/// <summary>
		/// Close functionality
		/// </summary>
		private void CloseBtnClick(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Figure out which groupbox was selected
		/// </summary>
		private int GetSelection(int x, int y)
		{
			Rectangle mg;
			// Boxes are checked in array order and the first hit wins. Edges are inclusive: tile 1
			// spans x 7–113 and y 96–156 before MultiAdjust, so a point at (50,120) in that
			// unscaled layout gives 1. A point outside every box gives -1.
			for (int i = 0; i < GroupBoxes.Length; i++)
			{
                mg = BaseGlobals.MultiAdjust(GroupBoxes[i], true, true, true);

				if ( x >= mg.X && x <= mg.X + mg.Width
					&& y >= mg.Y && y <= mg.Y + mg.Height )
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Function called when we have clicked on a groupbox. Handles redrawing the
		/// background, and then runs the selected tool
		/// </summary>
		private void SelectionTimerTick(object sender, EventArgs e)
		{
			// The timer is turned off first so that this tick runs only once per release.
			_selectionTimer.Enabled = false;

			// reset the other groupboxes
			for (int i = 0; i < GroupBoxes.Length; i++)
			{
				// Every other tile whose color differs from DefaultColor is reset. This includes
				// tiles greyed out for the driver state; OnPaint greys them out again on the next
				// repaint.
				if (GroupColors[i] != DefaultColor &&  i != _selection)
				{
					Rectangle mg = BaseGlobals.MultiAdjust(GroupBoxes[i], true, true, true);

					GroupColors[i] = DefaultColor;
					Invalidate(new Rectangle(mg.X, mg.Y, mg.Width, mg.Height));
				}
			}

			// set the selected group box permanently
			GroupColors[_selection] = SSMColors._DefaultGroupBox;
			// The picked tile is set back to the plain group color rather than staying gold.
			// Update forces the repaint before RunFeature opens a child form over this one.
			Rectangle gb = BaseGlobals.MultiAdjust(GroupBoxes[_selection], true, true, true);
			Invalidate(new Rectangle(gb.X, gb.Y, gb.Width, gb.Height));

			Update();

			// execute the selection
			RunFeature();
		}


		/// <summary>
		/// Run the selected feature
		/// </summary>
		private void RunFeature()
		{
			// Other tools' forms are closed first, so only the picked tool's form stays open. Its
			// FormClosed handler nulls each closed field.
			CloseOpenForms();
			switch (_selection)
			{
				case 0:
					// The form is built only when it does not exist yet; otherwise the existing
					// instance is shown and brought to the front again. Any _selection outside 0–3
					// matches no case and opens nothing.
					if (_backupRestoreForm == null)
					{
                        Form parent = this;
						_backupRestoreForm = new BackupRestoreForm(ref parent, ActualLocation, false, false, false);
						// Subscribing to Closed lets FormClosed null this field when the user
						// closes the child, so the next pick creates a fresh form.
						_backupRestoreForm.Closed += new EventHandler(FormClosed);
					}
					_backupRestoreForm.Show();
					_backupRestoreForm.BringToFront();
					break;
				case 1:
					if (_terminalForm == null)
					{
                        Form parent = this;
						_terminalForm = new TerminalForm(ref parent, ActualLocation, false, false, false);
						_terminalForm.Closed += new EventHandler(FormClosed);
					}
					_terminalForm.Show();
					_terminalForm.BringToFront();
					break;
				case 2:
					if (_alignmentForm == null)
					{
                        Form parent = this;
						_alignmentForm = new CustomAlignment(ref parent, ActualLocation, false, false, false);
						_alignmentForm.Closed += new EventHandler(FormClosed);
					}
					_alignmentForm.Show();
					_alignmentForm.BringToFront();
					break;
				case 3:
					if (_rackCardForm == null)
					{
                        Form parent = this;
						_rackCardForm = new RackCardForm(ref parent, ActualLocation, false, false, false);
						_rackCardForm.Closed += new EventHandler(FormClosed);
					}
					_rackCardForm.Show();
					_rackCardForm.BringToFront();
					break;
			}
		}

		/// <summary>
		/// Close any open forms
		/// </summary>
		private void CloseOpenForms()
		{
			// The form belonging to the current _selection is left alone so that RunFeature can
			// show it again without rebuilding it.
			if (_selection != 0 && _backupRestoreForm != null)
				_backupRestoreForm.Close();

			if (_selection != 2 && _alignmentForm != null)
				_alignmentForm.Close();

			if (_selection != 1 && _terminalForm != null)
				_terminalForm.Close();

			if (_selection != 3 && _rackCardForm != null)
				_rackCardForm.Close();
		}

		/// <summary>
		/// Close/dispose of all open forms
		/// </summary>
		private void CloseAllForms()
		{
			// Each existing child is released and its field nulled. This runs both when the form
			// closes and when it is disposed.
			if (_backupRestoreForm != null)
			{
				_backupRestoreForm.Dispose();
				_backupRestoreForm = null;
			}
			if (_alignmentForm != null)
			{
				_alignmentForm.Dispose();
				_alignmentForm = null;
			}
			if (_terminalForm != null)
			{
				_terminalForm.Dispose();
				_terminalForm = null;
			}
			if (_rackCardForm != null)
			{
				_rackCardForm.Close();
				_rackCardForm = null;
			}
		}

		/// <summary>
		/// Handle form closures
		/// </summary>
		private void FormClosed(object sender, EventArgs e)
		{
			// The sender is matched by reference against each field, and only the matching field
			// is cleared. A sender that matches none of them is ignored.
			if (sender == _backupRestoreForm)
				_backupRestoreForm = null;
			else if (sender == _terminalForm)
				_terminalForm = null;
			else if (sender == _alignmentForm)
				_alignmentForm = null;
			else if (sender == _rackCardForm)
				_rackCardForm = null;
		}

		/// <summary>
		/// Peform any cleanup necessary while closing
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// Child forms are released before the base closing logic runs.
			CloseAllForms();
			base.OnClosing (e);
		}

		#endregion
	}
}
