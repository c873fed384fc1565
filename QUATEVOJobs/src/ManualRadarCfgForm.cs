using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using LorvoRa;

using QUATEVOLanguage;
using QUATEVOProtocol;

namespace QUATEVOJobs
{
	/// <summary>
	/// Step 3 of the sensor configuration: the per-bin motion (sensitivity) thresholds, bins 1 to 60
	/// read with SN1 and 61 to 120 with SN2, edited in SensitivityPopup and written with SM1/SM2,
	/// and the PGA gain of the config settings (S01), edited in PGAPopup and written with S11. Each
	/// change is written when its popup closes with OK; the form shows the thresholds as bars.
	/// </summary>
	public class ManualRadarCfgForm : BaseForm
	{
		private const int NUM_BINS = 120;
		private const int BINS_PER_MSG = 60;

		private Button _sensitivityBtn;
		private Button _pgaBtn;
		private Button _closeBtn;
		private S01_GetConfigSettingsMsg _pgaMsg;
		private SN1_GetADMotionThresholdsMsg _thresholds1Msg;
		private SN2_GetADMotionThresholdsMsg _thresholds2Msg;
		private int[] _thresholds;
		private bool _loadFailure;
		private bool _changesMade;

		public ManualRadarCfgForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip)
			: base(ref parent, pos, startIcon, taskbar, sip)
		{
			Assembly a = Assembly.GetExecutingAssembly();
			Stream stream = a.GetManifestResourceStream("QUATEVOJobs.SensorConfigJob.Graphics.config.ico");
			Icon = new Icon(stream, 32, 32);
			stream = a.GetManifestResourceStream("QUATEVOJobs.SensorConfigJob.Graphics.config.ico");
			IconCE = new Icon(stream, 16, 16);
			Text = QUATEVOStrings.STR("3. Manual Radar Adjustment");
			ShowTitleBar = true;

			Font font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8.0F, FontStyle.Bold), true, true);
			_pgaBtn = new Button();
			_pgaBtn.Text = QUATEVOStrings.STR("Edit PGA");
			_pgaBtn.Font = font;
			_pgaBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(130, 8, 95, 17), true, true, true);
			_pgaBtn.BackColor = Color.LightGray;
			_pgaBtn.Click += new EventHandler(PGABtnClick);
			Controls.Add(_pgaBtn);

			_sensitivityBtn = new Button();
			_sensitivityBtn.Text = QUATEVOStrings.STR("Edit Sensitivity Thresholds");
			_sensitivityBtn.Font = font;
			_sensitivityBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(30, 245, 175, 17), true, true, true);
			_sensitivityBtn.BackColor = Color.LightGray;
			_sensitivityBtn.Click += new EventHandler(SensitivityBtnClick);
			Controls.Add(_sensitivityBtn);

			_closeBtn = new Button();
			_closeBtn.Text = QUATEVOStrings.STR("Close");
			_closeBtn.Font = font;
			_closeBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(3, 276, 54, 17), true, true, true);
			_closeBtn.BackColor = Color.LightGray;
			_closeBtn.Click += new EventHandler(CloseBtnClick);
			Controls.Add(_closeBtn);
			BackColor = Color.FromArgb(213, 196, 98);

			Cursor.Current = Cursors.WaitCursor;
			_pgaMsg = new S01_GetConfigSettingsMsg();
			_thresholds1Msg = new SN1_GetADMotionThresholdsMsg();
			_thresholds2Msg = new SN2_GetADMotionThresholdsMsg();
			_loadFailure = !_pgaMsg.Communicate() || !_thresholds1Msg.Communicate() || !_thresholds2Msg.Communicate();
			Cursor.Current = Cursors.Default;
			if (_loadFailure)
			{
				MessageDlg md = new MessageDlg(QUATEVOStrings.STR("Failed to retrieve radar configuration!"), MessageDlg.Button.OK, true, ActualBounds);
				md.Text = QUATEVOStrings.STR("Query failed...");
				md.Icon = IconCE;
				md.ShowDialog();
				return;
			}
			LoadThresholds();
		}

		public bool LoadFailure
		{
			get { return _loadFailure; }
		}

		/// <summary>
		/// True once a change has been written to the sensor; SensorConfigForm then offers to save
		/// to flash.
		/// </summary>
		public bool ChangesMade
		{
			get { return _changesMade; }
		}

		/// <summary>
		/// Takes the thresholds from the last read responses, bin 1 at index 0.
		/// </summary>
		private void LoadThresholds()
		{
			_thresholds = new int[NUM_BINS];
			_thresholds1Msg.Thresholds1to60.CopyTo(_thresholds, 0);
			_thresholds2Msg.Thresholds61to120.CopyTo(_thresholds, BINS_PER_MSG);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (_bitmap == null)
				_bitmap = new Bitmap(Width, Height);
			Graphics g = Graphics.FromImage(_bitmap);
			base.OnPaintBackground(new PaintEventArgs(g, e.ClipRectangle));
			g.Dispose();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(_bitmap);
			BaseGlobals.FillRectangle(g, BackColor, 0, 0, (237 - BaseGlobals.ReferencePt.X), (291 - BaseGlobals.ReferencePt.Y), true);
			base.OnPaint(new PaintEventArgs(g, e.ClipRectangle));

			if (!_loadFailure)
			{
				Font font = new Font("Tahoma", 8.0F, FontStyle.Bold);
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("PGA gain:") + " " + _pgaMsg.PGAControl.ToString(), font, Color.Black, 8, 10, true);
				BaseGlobals.DrawString(g, QUATEVOStrings.STR("Sensitivity threshold per bin:"), font, Color.Black, 8, 35, true);

				// One bar per bin, bin 1 on the left, scaled to the highest threshold.
				int max = 1;
				foreach (int t in _thresholds)
					max = Math.Max(max, t);
				BaseGlobals.FillRectangle(g, Color.White, 8, 52, 218, 185, true);
				for (int i = 0; i < NUM_BINS; i++)
				{
					int x = 10 + (i * 214) / NUM_BINS;
					BaseGlobals.DrawLine(g, Color.Blue, x, 235, x, 235 - (int)((long)_thresholds[i] * 180 / max), true);
				}
				BaseGlobals.DrawString(g, max.ToString(), new Font("Tahoma", 7.0F, FontStyle.Regular), Color.Black, 11, 54, true);
			}

			e.Graphics.DrawImage(_bitmap, 0, 0);
			g.Dispose();
		}

		private void CloseBtnClick(object sender, EventArgs e)
		{
			Close();
		}

		private void PopupClosed()
		{
			BaseFormPopup.Close();
		}

		/// <summary>
		/// The popup edits _thresholds in place on OK; a write that fails and is not retried
		/// takes the values back from the last read.
		/// </summary>
		private void SensitivityBtnClick(object sender, EventArgs e)
		{
			SensitivityPopup popup = new SensitivityPopup(0, NUM_BINS - 1, _thresholds, QUATEVODriver.MetricUnits);
			popup.PopupClosed += new SensitivityPopup.SensitivityPopupEvent(PopupClosed);
			CreatePopup(popup, QUATEVOStrings.STR("Edit Sensitivity Thresholds"), true);
			bool changed = popup._okClicked && popup.PopupChanged;
			popup.Dispose();
			if (changed)
			{
				if (!WriteChanges(WriteThresholds))
					LoadThresholds();
				Invalidate();
			}
		}

		private void PGABtnClick(object sender, EventArgs e)
		{
			PGAPopup popup = new PGAPopup();
			popup.PGAGain = _pgaMsg.PGAControl;
			popup.PopupClosed += new PGAPopup.PGAPopupEvent(PopupClosed);
			CreatePopup(popup, QUATEVOStrings.STR("Edit PGA"), true);
			if (popup.PopupChanged)
			{
				int gain = popup.PGAGain;
				WriteChanges(delegate ()
				{
					S11_SetConfigSettingsMsg s11 = new S11_SetConfigSettingsMsg(_pgaMsg.ResponsePacket.Payload);
					s11.PGAControl = gain;
					return s11.Communicate() && _pgaMsg.Communicate();
				});
				Invalidate();
			}
			popup.Dispose();
		}

		/// <summary>
		/// Each set message is built from the payload last read, so only the thresholds change;
		/// the reads are repeated so that the form keeps what the sensor holds.
		/// </summary>
		private bool WriteThresholds()
		{
			int[] first = new int[BINS_PER_MSG];
			int[] second = new int[BINS_PER_MSG];
			Array.Copy(_thresholds, 0, first, 0, BINS_PER_MSG);
			Array.Copy(_thresholds, BINS_PER_MSG, second, 0, BINS_PER_MSG);
			SM1_SetADMotionThresholdsMsg sm1 = new SM1_SetADMotionThresholdsMsg(_thresholds1Msg.ResponsePacket.Payload);
			sm1.Thresholds1to60 = first;
			SM2_SetADMotionThresholdsMsg sm2 = new SM2_SetADMotionThresholdsMsg(_thresholds2Msg.ResponsePacket.Payload);
			sm2.Thresholds61to120 = second;
			return sm1.Communicate() && sm2.Communicate() && _thresholds1Msg.Communicate() && _thresholds2Msg.Communicate();
		}

		/// <summary>
		/// Runs the write until it succeeds or the user declines a retry.
		/// </summary>
		private bool WriteChanges(Func<bool> write)
		{
			while (true)
			{
				Cursor.Current = Cursors.WaitCursor;
				bool ok = write();
				Cursor.Current = Cursors.Default;
				if (ok)
				{
					_changesMade = true;
					return true;
				}
				MessageDlg md = new MessageDlg(QUATEVOStrings.STR("Failed to save changes!"), MessageDlg.Button.Retry, true, ActualBounds);
				md.Text = QUATEVOStrings.STR("Save failed...");
				md.Icon = IconCE;
				md.ShowDialog();
				if (!md.Result)
					return false;
			}
		}
	}
}
