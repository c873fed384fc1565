/*
 * Combines a ComboBox with a borderless text box, held inside a plain white container control, so
 * the drop-down supplies choices while the text box shows and edits the text. Choosing an item
 * raises SelectedIndexChanged, then copies the combo's text into the text box and clears the
 * combo's own text. Typing in the text box raises DisplayedTextChanged, and focus on the combo
 * raises ComboBoxFocused. OnResize lays the container over the combo's area but leaves a strip on
 * the right uncovered, so that part of the combo stays visible and clickable.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LorvoRa
{
	/// <summary>
	/// Summary description for CALDAVIOBaseComboBox.
	/// </summary>
	public class CALDAVIOBaseComboBox : Control
	{
		public delegate void CALDAVIOBaseComboEvent(object sender, EventArgs e);

		public event CALDAVIOBaseComboEvent SelectedIndexChanged;
		public event CALDAVIOBaseComboEvent DisplayedTextChanged;
		public event CALDAVIOBaseComboEvent ComboBoxFocused;
		private ComboBox _comboBox;
		private CALDAVIOBaseTextBox _textBox;
		private Control _newControl;
		private bool _enabled;

		[DllImport("coredll.dll")]
		protected static extern bool SipShowIM(int dwFlag);

		public CALDAVIOBaseComboBox()
		{
			// Only the text box takes tab focus; the combo and the container both have TabStop
			// off.
			_comboBox=new ComboBox();
			_comboBox.SelectedIndexChanged+=new EventHandler(MySelectedIndexChanged);
			_comboBox.TabStop=false;
			_comboBox.GotFocus+=new EventHandler(ComboBoxGotFocus);
			// The combo is added before the container, and OnResize brings the container to the
			// front, so the text box is drawn over the combo.
			this.Controls.Add(_comboBox);

			_textBox=new CALDAVIOBaseTextBox();
			_textBox.TextChanged+=new EventHandler(MyTextChanged);
			_textBox.TabStop=true;

			_newControl=new Control();
			_textBox.BackColor=Color.White;
			_newControl.Controls.Add(_textBox);
			TabStop=false;
			this.Controls.Add(_newControl);
            _textBox.BringToFront();
           
			_newControl.TabStop=false;
			_newControl.BackColor=Color.White;
            
            this.BackColor = Color.White;

			this.Font=new Font("Tahoma",8,FontStyle.Bold);
			
			_enabled=true;
			
			_textBox.BringToFront();
		}
        public override Font Font
        {
            get
            {
                return (base.Font);
            }
            set
            {
                // Both inner controls get the same font, and the whole control takes the combo's
                // height, scaled from 20 through MultiAdjust.
                base.Font = value;
                _textBox.Font = value;
                _comboBox.Font = value;
                _comboBox.Height = BaseGlobals.MultiAdjust(20, true, true);
                _textBox.BorderStyle = BorderStyle.None;
                this.Height = _comboBox.Height;
            }
        }
		public bool ReadOnly
		{
			get
			{
				return(_textBox.ReadOnly);
			}
			set
			{
				_textBox.ReadOnly=value;
			}
		}
		public override string Text
		{
			get
			{
				return(_textBox.Text);
			}
			set
			{
				_textBox.Text=value;
			}
		}
		/// <summary>
		/// Stores the flag and passes it to both inner controls; the base Control.Enabled of this
		/// control is not changed here.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return(_enabled);
			}
			set
			{
				_enabled=value;
				_comboBox.Enabled=value;
				_textBox.Enabled=value;
			}
		}
		public ComboBox.ObjectCollection Items
		{
			get
			{
				return(_comboBox.Items);
			}
		}
		public int SelectedIndex
		{
			get
			{
				return(_comboBox.SelectedIndex);
			}
			set
			{
				// A value set while the list is empty is dropped, not passed to the combo.
				if(_comboBox.Items.Count > 0)
				{
					_comboBox.SelectedIndex=value;
				}
			}
		}
		public void AddItem(string itemText)
		{
			_comboBox.Items.Add(itemText);
		}
		

		private void ComboBoxGotFocus(object sender,EventArgs e)
		{
			if(ComboBoxFocused!=null)
			{
				ComboBoxFocused(sender,e);
			}
		}
		
		public string GetItemText(object index)
		{
			return(_comboBox.GetItemText(index));
		}

		protected override void OnResize( EventArgs e ) 
		{
			// Text box bounds are relative to the container, so the text box sits 2 pixels further
			// in than the container. Example at DpiFactor 1 on the full framework, Width 100,
			// Height 20: the edge is 23, the container is 77x16 at (2,2), and the text box is
			// 73x16 at (2,2) inside it. Without the full framework the edge is 17.
			_comboBox.Bounds=new Rectangle(0,0,Width,_comboBox.Height);
			int cbToEditPad=2;
			int editPad=2;
   			int screenWEdge=(int)(23*BaseGlobals.DpiFactor+0.5);
               if (!BaseGlobals.FullFramework)
               {
                    screenWEdge = (int)(17 * BaseGlobals.DpiFactor + 0.5);
               }

			int h=4;
			_newControl.Bounds=new Rectangle(cbToEditPad,editPad,(Width-screenWEdge),(Height-h));
			_textBox.Bounds=new Rectangle(cbToEditPad,editPad,Width-screenWEdge-4,_newControl.Height);
			_newControl.BringToFront();
		}
		public void ScrollToEnd()
		{
			_textBox.SelectionStart=_textBox.Text.Length;
			_textBox.ScrollToCaret();
		}
		private void MyTextChanged(object sender,EventArgs e)
		{
			if(DisplayedTextChanged !=null)
			{
				DisplayedTextChanged(sender,e);
			}
		}
		private void MySelectedIndexChanged(object sender,EventArgs e)
		{
			
			// Handlers run before the text box is updated, so they still see the previous
			// displayed text.
			if(this.SelectedIndexChanged!=null)
			{
				SelectedIndexChanged(sender,e);
			}
			_textBox.Text=_comboBox.Text;
			// Clearing the combo text leaves the chosen item shown only in the text box above it.
			_comboBox.Text="";
		}
	}
}
