/*
 * Shows a dialog of five settings checkboxes, all checked at first, plus OK and Cancel buttons. A
 * caller can use Categories to uncheck and lock any category that is not available, then
 * subscribes to EventNotice. When OK or Cancel is clicked, the matching result is raised through
 * EventNotice, and the caller reads the user's choice back from Categories as a five-element
 * array. Mouse events on the checkbox labels are forwarded to the base dialog's shared label
 * handler.
 */
namespace QUATEVOJobs
{
	using QUATEVOProtocol;
	using WxCommunication;
	using System.Drawing;
	using System.Windows.Forms;
	using System;
	using LorvoRa;
	using BaseGlobals = LorvoRa.BaseGlobals;
	using QUATEVOLanguage;

	public class BackupRestorePopup: BaseDlgBox
	{
		private CALDAVIOBaseCheckBox _channelsCheck;
		private CALDAVIOBaseCheckBox _generalCheck;
		private CALDAVIOBaseCheckBox _positionCheck;
		private CALDAVIOBaseCheckBox _radarCheck;
		private CALDAVIOBaseCheckBox _clickCheck;

		private System.Windows.Forms.Button _okBtn;
		private System.Windows.Forms.Button _cancelBtn;
		private string _type;

		public BackupRestorePopup(string type)
		{
			// The whole phrase, including the type string, is passed to the translation lookup as
			// one key, so each type value needs its own translated entry.
			Title = QUATEVOStrings.STR("Select Settings to " + type);
			ShowTitleBar = true;
			_type = type;
			// Buttons use the adjusted font, while the checkboxes below use the unadjusted one.
			Font adjustedFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), true, true);
			Font font = new Font("Tahoma", 8, FontStyle.Bold);

			// The number passed to each checkbox constructor (1 to 5) is its own; each label
			// handler receives a uID and passes it on to _labels unchanged.
			_generalCheck = new CALDAVIOBaseCheckBox(1);
			_generalCheck.Text = QUATEVOStrings.STR("(1)General Settings");
			// Bounds go through MultiAdjust, but TextBounds keeps the raw coordinates; each later
			// checkbox repeats this pattern 20 units further down.
			_generalCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(10, 20, 170, 14), true, true, false);
			_generalCheck.TextBounds = new Rectangle(10, 20, 170, 14);
			_generalCheck.LabelMouseDown += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseDown);
			_generalCheck.LabelMouseUp += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseUp);
			_generalCheck.Checked = true;
			_generalCheck.Font = font;

			_positionCheck = new CALDAVIOBaseCheckBox(2);
			_positionCheck.Text = QUATEVOStrings.STR("(2)Sensor Position");
			_positionCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(10, 40, 170, 14), true, true, false);
			_positionCheck.TextBounds = new Rectangle(10, 40, 170, 14);
			_positionCheck.LabelMouseDown += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseDown);
			_positionCheck.LabelMouseUp += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseUp);
			_positionCheck.Checked = true;
			_positionCheck.Font = font;

			_radarCheck = new CALDAVIOBaseCheckBox(3);
			_radarCheck.Text = QUATEVOStrings.STR("(3)Radar Configuration");
			_radarCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(10, 60, 170, 14), true, true, false);
			_radarCheck.TextBounds = new Rectangle(10, 60, 170, 14);
			_radarCheck.LabelMouseDown += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseDown);
			_radarCheck.LabelMouseUp += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseUp);
			_radarCheck.Checked = true;
			_radarCheck.Font = font;

			_channelsCheck = new CALDAVIOBaseCheckBox(4);
			_channelsCheck.Text = QUATEVOStrings.STR("(4)Channel Configuration");
			_channelsCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(10, 80, 170, 14), true, true, false);
			_channelsCheck.TextBounds = new Rectangle(10, 80, 170, 14);
			_channelsCheck.LabelMouseDown += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseDown);
			_channelsCheck.LabelMouseUp += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseUp);
			_channelsCheck.Checked = true;
			_channelsCheck.Font = font;

			_clickCheck = new CALDAVIOBaseCheckBox(5);
			_clickCheck.Text = QUATEVOStrings.STR("(5)Click! Messaging");
			_clickCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(10, 100, 170, 14), true, true, false);
			_clickCheck.TextBounds = new Rectangle(10, 100, 170, 14);
			_clickCheck.LabelMouseDown += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseDown);
			_clickCheck.LabelMouseUp += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseUp);
			_clickCheck.Checked = true;
			_clickCheck.Font = font;

			_okBtn = new System.Windows.Forms.Button();
			_okBtn.Text = QUATEVOStrings.STR("OK");
			_okBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(30, 125, 54, 17), true, true, false);
			_okBtn.Click += new EventHandler(OkButtonClick);
			_okBtn.BackColor = Color.LightGray;
			_okBtn.Font = adjustedFont;

			_cancelBtn = new System.Windows.Forms.Button();
			_cancelBtn.Text = QUATEVOStrings.STR("Cancel");
			_cancelBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(118, 125, 54, 17), true, true, false);
			_cancelBtn.Click += new EventHandler(CancelButtonClick);
			_cancelBtn.BackColor = Color.LightGray;
			_cancelBtn.Font = adjustedFont;

			Controls.Add(_generalCheck);
			Controls.Add(_positionCheck);
			Controls.Add(_radarCheck);
			Controls.Add(_channelsCheck);
			Controls.Add(_clickCheck);
			Controls.Add(_okBtn);
			Controls.Add(_cancelBtn);

			// Each checkbox's label is also registered with the base dialog; the label mouse
			// handlers wired above forward to that shared _labels handler.
			AddLabel (_generalCheck.Label);
			AddLabel (_positionCheck.Label);
			AddLabel (_radarCheck.Label);
			AddLabel (_channelsCheck.Label);
			AddLabel (_clickCheck.Label);

			Width = 200;
			Height = 150;
		}
		/// <summary>
		/// Index order is fixed: 0 general, 1 position, 2 radar, 3 channels, 4 click. For example,
		/// if only radar and click are ticked, the getter returns {false, false, true, false,
		/// true}.
		/// </summary>
		public bool[] Categories
		{
			get
			{
				bool[] cats = new bool[5];
				if(_generalCheck.Checked)
					cats[0] = true;
				if(_positionCheck.Checked)
					cats[1] = true;
				if(_radarCheck.Checked)
					cats[2] = true;
				if(_channelsCheck.Checked)
					cats[3] = true;
				if(_clickCheck.Checked)
					cats[4] = true;
				return cats;
			}
			// Only false entries have an effect: they uncheck and disable that box. True entries
			// leave the box as it is and never re-enable it. The array must hold at least five
			// elements, otherwise indexing throws.
			set
			{
				if(value[0] == false)
				{
					_generalCheck.Checked = false;
					_generalCheck.Enabled = false;

				}
				if(value[1] == false)
				{
					_positionCheck.Checked = false;
					_positionCheck.Enabled = false;

				}
				if(value[2] == false)
				{
					_radarCheck.Checked = false;
					_radarCheck.Enabled = false;

				}
				if(value[3] == false)
				{
					_channelsCheck.Checked = false;
					_channelsCheck.Enabled = false;

				}
				if(value[4] == false)
				{
					_clickCheck.Checked = false;
					_clickCheck.Enabled = false;

				}

			}
		}
		/// <summary>
		/// Both buttons report only through this event. With no subscriber, clicking OK or Cancel
		/// does nothing.
		/// </summary>
		public event PopupEvent EventNotice = null;
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground (e);
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			if(EventNotice != null)
				EventNotice(this, BaseDlgBox.DlgBoxResult.OK);
		}

		/// <summary>
		/// Returns the string given to the constructor, so a subscriber can read it back from the
		/// sender.
		/// </summary>
		public string Type
		{
			get {return _type;}
		}
		private void CancelButtonClick(object sender, EventArgs e)
		{
			if(EventNotice != null)
				EventNotice(this, BaseDlgBox.DlgBoxResult.Cancel);
		}
		public delegate void PopupEvent(object sender, BaseDlgBox.DlgBoxResult result);
		/// <summary>
		/// Only the uID from the checkbox event is passed on, so _labels has to tell the labels
		/// apart by that number.
		/// </summary>
		private void LabelMouseDown(MouseEventArgs e, int uID)
		{
			_labels.LabelMouseDown(e, uID);
		}

		private void LabelMouseUp(MouseEventArgs e, int uID)
		{
			_labels.LabelMouseUp(e, uID);
		}
	}
}
