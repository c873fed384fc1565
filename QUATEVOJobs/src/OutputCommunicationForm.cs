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
	/// The port, duration and frequency the sensor uses to transmit its output: the 'X','A' push
	/// entry of the config settings (S01/S11), whose port and enabled flag SettingsForm keeps
	/// hidden, and the actuation minimum duration and push frequency (SN0/SM0), shown as the raw
	/// values the sensor holds.
	/// </summary>
	public class OutputCommunicationForm : BaseGroupForm
	{
		private OKUndoCancel _buttons;
		private CheckBox _pushCheckbox;
		private ComboBox _portCombo;
		private IncDecBox _durationBox;
		private IncDecBox _frequencyBox;
		private S01_GetConfigSettingsMsg _config1Msg;
		private SN0_GetADAlgorithmParametersMsg _parametersMsg;
		// Slot of the 'X','A' push entry; -1 when the sensor has none, and the port stays off.
		private int _pushIndex;
		private bool _loadFailure;
		private bool _changesMade;

		public OutputCommunicationForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip, ref Channel[] channels)
			: base(ref parent, pos, startIcon, taskbar, sip)
		{
			Assembly a = Assembly.GetExecutingAssembly();
			Stream icon = a.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.channels.ico");
			Icon = new Icon(icon, 32, 32);
			icon = a.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.channels.ico");
			IconCE = new Icon(icon, 16, 16);

			Text = QUATEVOStrings.STR("Set Up Output Communication");
			ShowTitleBar = true;
			GroupBoxes = new Rectangle[2] { new Rectangle(11, 9, 212, 70), new Rectangle(11, 89, 212, 100) };

			Font font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), true, true);
			_pushCheckbox = new CheckBox();
			_pushCheckbox.Text = QUATEVOStrings.STR("Enabled");
			_pushCheckbox.Font = font;
			_pushCheckbox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(20, 40, 80, 21), true, true, true);
			Controls.Add(_pushCheckbox);

			_portCombo = new ComboBox();
			_portCombo.Font = font;
			_portCombo.Bounds = BaseGlobals.MultiAdjust(new Rectangle(130, 40, 80, 21), true, true, true);
			_portCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			_portCombo.Items.Add(QUATEVOStrings.STR("Port 1"));
			_portCombo.Items.Add(QUATEVOStrings.STR("Port 2"));
			Controls.Add(_portCombo);

			// Both values are four hex digits in the sensor, so 0 to 65535.
			_durationBox = new IncDecBox("65535");
			_durationBox.Location = BaseGlobals.MultiAdjust(new Point(140, 115), true, true, true);
			Controls.Add(_durationBox);
			_frequencyBox = new IncDecBox("65535");
			_frequencyBox.Location = BaseGlobals.MultiAdjust(new Point(140, 155), true, true, true);
			Controls.Add(_frequencyBox);

			_buttons = new OKUndoCancel(new Point(24, 275), this);
			_buttons.OKUndoCancelClick += new OKUndoCancel.OKUndoCancelEvent(OKUndoCancelClick);

			Cursor.Current = Cursors.WaitCursor;
			_config1Msg = new S01_GetConfigSettingsMsg();
			_parametersMsg = new SN0_GetADAlgorithmParametersMsg();
			if (!_config1Msg.Communicate() || !_parametersMsg.Communicate())
			{
				_loadFailure = true;
				Cursor.Current = Cursors.Default;
				MessageDlg md = new MessageDlg(QUATEVOStrings.STR("Failed to retrieve output communication settings!"), MessageDlg.Button.OK, true, ActualBounds);
				md.Text = QUATEVOStrings.STR("Query failed...");
				md.Icon = IconCE;
				md.ShowDialog();
				return;
			}
			Cursor.Current = Cursors.Default;
			UndoChanges();
		}

		public bool LoadFailure
		{
			get { return _loadFailure; }
		}

		/// <summary>
		/// True once a change has been written to the sensor; the hub then offers to save to flash.
		/// </summary>
		public bool ChangesMade
		{
			get { return _changesMade; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs ee = new PaintEventArgs(g, e.ClipRectangle);
			g.Clear(BackColor);
			base.OnPaintBackground(ee);
			base.OnPaint(ee);

			Font font = new Font("Tahoma", 8, FontStyle.Bold);
			BaseGlobals.DrawString(g, QUATEVOStrings.STR("Transmit output on:"), font, Color.White, 20, 16, true);
			BaseGlobals.DrawString(g, QUATEVOStrings.STR("Output duration and frequency:"), font, Color.White, 20, 96, true);
			BaseGlobals.DrawString(g, QUATEVOStrings.STR("Min. duration:"), font, Color.White, 20, 118, true);
			BaseGlobals.DrawString(g, QUATEVOStrings.STR("Push frequency:"), font, Color.White, 20, 158, true);

			e.Graphics.DrawImage(_bitmap, 0, 0);
			g.Dispose();
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (_bitmap == null)
			{
				_bitmap = new Bitmap(Width, Height);
			}
			Graphics g = Graphics.FromImage(_bitmap);
			base.OnPaintBackground(new PaintEventArgs(g, e.ClipRectangle));
			g.Dispose();
		}

		/// <summary>
		/// Port 1 and Port 2 are the combo's items; any other port shows no selection.
		/// </summary>
		private static int PortIndex(PushSettings.PushPort port)
		{
			if (port == PushSettings.PushPort.port1)
				return 0;
			if (port == PushSettings.PushPort.port2)
				return 1;
			return -1;
		}

		/// <summary>
		/// Shows the values last read from the sensor.
		/// </summary>
		private void UndoChanges()
		{
			PushSettings[] push = _config1Msg.PushSettingsControl;
			_pushIndex = -1;
			for (int i = 0; i < push.Length; i++)
			{
				if (push[i] != null && push[i].MessageType == 'X' && push[i].MessageIndex == 'A')
					_pushIndex = i;
			}
			_pushCheckbox.Enabled = _portCombo.Enabled = _pushIndex >= 0;
			if (_pushIndex >= 0)
			{
				_pushCheckbox.Checked = push[_pushIndex].Enabled;
				_portCombo.SelectedIndex = PortIndex(push[_pushIndex].OutputPort);
			}
			_durationBox.InputString = _parametersMsg.ActuationMinDuration.ToString().PadLeft(5, '0');
			_frequencyBox.InputString = _parametersMsg.ActuationPushFrequency.ToString().PadLeft(5, '0');
		}

		private bool PushChanged()
		{
			if (_pushIndex < 0)
				return false;
			PushSettings push = _config1Msg.PushSettingsControl[_pushIndex];
			return push.Enabled != _pushCheckbox.Checked || PortIndex(push.OutputPort) != _portCombo.SelectedIndex;
		}

		private bool ParametersChanged()
		{
			return _parametersMsg.ActuationMinDuration != _durationBox.FieldValues[0] ||
				_parametersMsg.ActuationPushFrequency != _frequencyBox.FieldValues[0];
		}

		/// <summary>
		/// Each set message is built from the payload last read, so only these fields change, and
		/// the read is repeated after a write so that the form compares with what the sensor holds.
		/// </summary>
		private bool SaveChanges()
		{
			if (PushChanged())
			{
				S11_SetConfigSettingsMsg s11 = new S11_SetConfigSettingsMsg(_config1Msg.ResponsePacket.Payload);
				PushSettings[] push = s11.PushSettingsControl;
				push[_pushIndex].Enabled = _pushCheckbox.Checked;
				if (_portCombo.SelectedIndex >= 0)
					push[_pushIndex].OutputPort = _portCombo.SelectedIndex == 0 ? PushSettings.PushPort.port1 : PushSettings.PushPort.port2;
				s11.PushSettingsControl = push;
				if (!s11.Communicate() || !_config1Msg.Communicate())
					return false;
				_changesMade = true;
			}
			if (ParametersChanged())
			{
				SM0_SetADAlgorithmParametersMsg sm0 = new SM0_SetADAlgorithmParametersMsg(_parametersMsg.ResponsePacket.Payload);
				sm0.ActuationMinDuration = _durationBox.FieldValues[0];
				sm0.ActuationPushFrequency = _frequencyBox.FieldValues[0];
				if (!sm0.Communicate() || !_parametersMsg.Communicate())
					return false;
				_changesMade = true;
			}
			return true;
		}

		/// <summary>
		/// OK writes what changed and closes, retrying while the user asks; Cancel closes, asking
		/// first when there are unsaved edits; Undo shows the sensor's values again.
		/// </summary>
		private void OKUndoCancelClick(OKUndoCancel.OKUndoCancelResult result)
		{
			if (result == OKUndoCancel.OKUndoCancelResult.Undo)
			{
				UndoChanges();
				return;
			}
			if (result == OKUndoCancel.OKUndoCancelResult.OK)
			{
				Cursor.Current = Cursors.WaitCursor;
				while (!SaveChanges())
				{
					Cursor.Current = Cursors.Default;
					MessageDlg md = new MessageDlg(QUATEVOStrings.STR("Failed to save changes!"), MessageDlg.Button.Retry, true, ActualBounds);
					md.Text = QUATEVOStrings.STR("Save failed...");
					md.Icon = IconCE;
					md.ShowDialog();
					if (!md.Result)
						return;
					Cursor.Current = Cursors.WaitCursor;
				}
				Cursor.Current = Cursors.Default;
			}
			else if (PushChanged() || ParametersChanged())
			{
				MessageDlg md = new MessageDlg(QUATEVOStrings.STR("Close without saving changes?"), MessageDlg.Button.YesNo, true, ActualBounds);
				md.Text = QUATEVOStrings.STR("Close?");
				md.Icon = IconCE;
				md.ShowDialog();
				if (!md.Result)
					return;
			}
			Close();
		}
	}
}
