/*
 * Shows one dialog in four styles chosen at construction: adding or editing an address-book device
 * entry, naming a new address book, or filtering the book by connection type. The constructor
 * creates only the controls that its style uses, so the other fields stay null, and members such
 * as Type, Item, ComPorts and OnPaint expect the style that built their controls. In the address
 * styles the connection-type combo decides which group is visible (serial port and baud, internet
 * address and port, or phone number), and OnPaint draws the labels that match that group onto the
 * background bitmap. ConnectionTypes must fill the type list before Type or Item is set, because
 * both fall back to index 0, and ComPorts and BaudRates should come before Item so that stored
 * values match existing entries. Pressing OK checks the sensor ID, and then either button stores
 * the outcome and raises ButtonClicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using QUATEVOProtocol;
using LorvoRa;
using QUATEVOLanguage;

namespace BrabeRex {
   public class AddressDlg : BaseDlgBox {
   
   	//
   	// Event Handler Support
   	//
      public delegate void OkCancelEvent(object sender, bool result);
   	/// <summary>
   	/// Raised by OkCancelBtnClick with the clicked button as sender and true only for an accepted
   	/// OK, and by MessageDlgEventNotice with false when a message dialog is cancelled.
   	/// </summary>
   	public event OkCancelEvent ButtonClicked;

   	private SSMBaseButton _okButton;
   	private SSMBaseButton _cancelButton;
   	private ComboBox _typeCombo;
   	private IncDecBox _sensorId;
   	private CALDAVIOBaseTextBox _serialNum;
   	private CALDAVIOBaseTextBox _description;
   	private ComboBox _comCombo;
   	private ComboBox _baudCombo;
   	private CALDAVIOBaseTextBox _ipBox;
   	private IncDecBox _portBox;
   	private CALDAVIOBaseTextBox _phoneText;
   	/// <summary>
   	/// Holds the entry given to the Item setter; the Item getter writes the current control values
   	/// into it and returns it.
   	/// </summary>
   	private AddressBookItem _item;
   	/// <summary>
   	/// False from construction until OK passes the sensor-ID check; a Cancel click sets it back to
   	/// false.
   	/// </summary>
   	private bool _result;
   	/// <summary>
   	/// new_address and edit_address build the full device form; new_book builds only a name box,
   	/// and filter_book builds only the type selector.
   	/// </summary>
   	public enum Style { new_book, new_address, edit_address, filter_book };
   	
   	private Style _dlgStyle;
   	
   	private CALDAVIOBaseLabel _typeLbl;
   	private CALDAVIOBaseLabel _idLbl;
   	private CALDAVIOBaseLabel _serialNumLbl;
   	private CALDAVIOBaseLabel _descriptionLbl;
   	private CALDAVIOBaseLabel _portLbl;
   	private CALDAVIOBaseLabel _baudLbl;
   	private CALDAVIOBaseLabel _phoneNumLbl;
   	private CALDAVIOBaseLabel _ipAddressLbl;
   	private CALDAVIOBaseLabel _ipPortLbl;

      /// <summary>
      /// Sizes are passed through BaseGlobals.MultiAdjust before use, and the new_book and
      /// filter_book styles shrink the dialog again inside the switch.
      /// </summary>
      public AddressDlg(Style style) {
         DragAbility = DragState.none;
         this.Width   = BaseGlobals.MultiAdjust(220, true, true);
         this.Height  = BaseGlobals.MultiAdjust(240, true, true);
         
         Font rgFont   = BaseGlobals.MultiAdjust("Tahoma", 8, FontStyle.Bold, true, true);
         Font rgFont2  = new Font("Tahoma", 8, FontStyle.Bold);
         // Filter dialogs are 170 wide instead of 220, so their buttons get a smaller maximum
         // width (75 instead of 98 before adjustment).
         int sizeToUse = BaseGlobals.MultiAdjust(98, true, true);
         if(style == Style.filter_book) {
         	sizeToUse = BaseGlobals.MultiAdjust(75, true, true);
         }
         	
         _okButton = new SSMBaseButton();
         _okButton.MaxWidth = sizeToUse;
			_okButton.GrowDirection = SSMBaseButton.Grow.right;
   	   _okButton.Text = QUATEVOStrings.STR("OK");
   	   _okButton.Font  = rgFont;
   	   _okButton.BackColor = Color.LightGray;
         _okButton.Click += new EventHandler(OkCancelBtnClick);
   
         _cancelButton = new SSMBaseButton();
         _cancelButton.MaxWidth = sizeToUse;
			_cancelButton.GrowDirection = SSMBaseButton.Grow.left;
   	   _cancelButton.Text = QUATEVOStrings.STR("Cancel");
   	   _cancelButton.Font  = rgFont;
   	   _cancelButton.BackColor = Color.LightGray;
         _cancelButton.Click += new EventHandler(OkCancelBtnClick);
         
         // Only the controls for the chosen style are created here; later members that touch
         // controls from another style would find them null.
         switch(style) {
         	case Style.new_address:
         	case Style.edit_address:
         	
         		//type selector
         		_typeCombo = new ComboBox();
         		_typeCombo.Bounds = BaseGlobals.MultiAdjust(95, 24, 100, 20, true, true, false);
               _typeCombo.Font   = rgFont;
         		_typeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
         		// Only the address styles attach this handler, because it changes the serial,
         		// internet and phone controls, which exist only in those styles.
         		_typeCombo.SelectedIndexChanged += new EventHandler(this.TypeCombo_SelectedIndexChanged);
         		Controls.Add(_typeCombo);
               // The labels are not added to Controls; they are drawn by OnPaint, and
               // TypeCombo_SelectedIndexChanged registers them with AddLabel.
               _typeLbl = new CALDAVIOBaseLabel(new Rectangle(3, 28, 91, 14));
               _typeLbl.TextFont   = rgFont2;
               _typeLbl.TextColor  = Color.Black;
               _typeLbl.Text = QUATEVOStrings.STR("Connection") + ":";
               _typeLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.combobox;
               _typeLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
         		
         		//sensor-id input box
         		_sensorId = new IncDecBox("9999");
         		_sensorId.Bounds = BaseGlobals.MultiAdjust(95, 49, 86, 20, true, true, false);
         		_sensorId.Font = rgFont;
         		_sensorId.DisplaySIP = true;
         		_sensorId.BackColor = Color.White;
         		_sensorId.Magnify();
         		Controls.Add(_sensorId);
               _idLbl = new CALDAVIOBaseLabel(new Rectangle(3, 52, 91, 14));
               _idLbl.TextFont   = rgFont2;
               _idLbl.TextColor  = Color.Black;
               _idLbl.Text = QUATEVOStrings.STR("Sensor ID") + ":";
               _idLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.edit;
               _idLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
         
         		//serial number text box
         		_serialNum = new CALDAVIOBaseTextBox();
         		_serialNum.MaxLength = 16;
         		_serialNum.Bounds = BaseGlobals.MultiAdjust(95, 74, 115, 17, true, true, false);
               _serialNum.Font = rgFont;
         		Controls.Add(_serialNum);
               _serialNumLbl = new CALDAVIOBaseLabel(new Rectangle(3, 78, 91, 14));
               _serialNumLbl.TextFont   = rgFont2;
               _serialNumLbl.TextColor  = Color.Black;
               _serialNumLbl.Text = QUATEVOStrings.STR("Serial Number") + ":";
               _serialNumLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.textbox;
               _serialNumLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
         
         		//description text box
         		_description = new CALDAVIOBaseTextBox();
         		_description.MaxLength = 100;
         		_description.Bounds = BaseGlobals.MultiAdjust(95, 99, 115, 17, true, true, false);
               _description.Font = rgFont;
         		Controls.Add(_description);
               _descriptionLbl = new CALDAVIOBaseLabel(new Rectangle(3, 103, 91, 14));
               _descriptionLbl.TextFont   = rgFont2;
               _descriptionLbl.TextColor  = Color.Black;
               _descriptionLbl.Text = QUATEVOStrings.STR("Description") + ":";
               _descriptionLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.textbox;
               _descriptionLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
         		
         		//com port selector
         		_comCombo = new ComboBox();
         		// The serial, internet and modem controls overlap: the COM combo and the IP box
         		// both sit at y 124, and the baud combo and the port box at y 149. They all start
         		// hidden, and the type handler shows one group at a time.
         		_comCombo.Bounds = BaseGlobals.MultiAdjust(95, 124, 100, 20, true, true, false);
               _comCombo.Font   = rgFont;
         		_comCombo.DropDownStyle = ComboBoxStyle.DropDownList;
         		_comCombo.Visible = false;
         		Controls.Add(_comCombo);
               _portLbl = new CALDAVIOBaseLabel(new Rectangle(3, 128, 91, 14));
               _portLbl.TextFont   = rgFont2;
               _portLbl.TextColor  = Color.Black;
               _portLbl.Text = QUATEVOStrings.STR("COM Port") + ":";
               _portLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.combobox;
               _portLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
         
         		//baud rate selector
         		_baudCombo = new ComboBox();
         		_baudCombo.Bounds = BaseGlobals.MultiAdjust(95, 149, 100, 20, true, true, false);
               _baudCombo.Font   = rgFont;
         		_baudCombo.DropDownStyle = ComboBoxStyle.DropDownList;
         		_baudCombo.Visible = false;
         		Controls.Add(_baudCombo);
               _baudLbl = new CALDAVIOBaseLabel(new Rectangle(3, 153, 91, 14));
               _baudLbl.TextFont   = rgFont2;
               _baudLbl.TextColor  = Color.Black;
               _baudLbl.Text = QUATEVOStrings.STR("Baud Rate") + ":";
               _baudLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.combobox;
               _baudLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
         	
         		//ip text input box
         		_ipBox = new CALDAVIOBaseTextBox();
         		_ipBox.Bounds = BaseGlobals.MultiAdjust(95, 124, 117, 20, true, true, false);
               _ipBox.Font   = rgFont;
         		_ipBox.Text = "";
         		_ipBox.Visible = false;
         		Controls.Add(_ipBox);
               _ipAddressLbl = new CALDAVIOBaseLabel(new Rectangle(3, 127, 91, 14));
               _ipAddressLbl.TextFont   = rgFont2;
               _ipAddressLbl.TextColor  = Color.Black;
               _ipAddressLbl.Text = QUATEVOStrings.STR("Address") + ":";
               _ipAddressLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.textbox;
               _ipAddressLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
         
         		//port input box
         		_portBox = new IncDecBox("65535");
         		_portBox.Bounds = BaseGlobals.MultiAdjust(95, 149, 100, 20, true, true, false);
               _portBox.Font   = rgFont;
         		// Default port shown for internet entries; the Item setter replaces it only when
         		// the item's IP_Port is non-null.
         		_portBox.InputString = "10001";
         		_portBox.Visible = false;
         		_portBox.DisplaySIP = true;
         		_portBox.BackColor = Color.White;
         		Controls.Add(_portBox);
               _ipPortLbl = new CALDAVIOBaseLabel(new Rectangle(3, 152, 91, 14));
               _ipPortLbl.TextFont   = rgFont2;
               _ipPortLbl.TextColor  = Color.Black;
               _ipPortLbl.Text = QUATEVOStrings.STR("Port") + ":";
               _ipPortLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.edit;
               _ipPortLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
         		
         		//phone text input box
         		_phoneText = new CALDAVIOBaseTextBox();
         		_phoneText.Bounds = BaseGlobals.MultiAdjust(10, 144, 195, 20, true, true, false);
               _phoneText.Font   = rgFont;
         		_phoneText.Visible = false;
               _phoneText.DisplaySIP = true;
         		Controls.Add(_phoneText);
               _phoneNumLbl = new CALDAVIOBaseLabel(new Rectangle(8, 127, 91, 14));
               _phoneNumLbl.TextFont   = rgFont2;
               _phoneNumLbl.TextColor  = Color.Black;
               _phoneNumLbl.Text = QUATEVOStrings.STR("Phone #") + ":";
               _phoneNumLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.textbox;
               _phoneNumLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
         		
         		//button layout
         		_okButton.Bounds = BaseGlobals.MultiAdjust(41,212,64,17, true, true, false);
         		_cancelButton.Bounds = BaseGlobals.MultiAdjust(115,212,64,17, true, true, false);
         				
         		// Gives the sensor ID box focus first.
         		_sensorId.Focus();
         		
         		break;
         	case Style.new_book:
         		this.Width   = BaseGlobals.MultiAdjust(220, true, true);
         		this.Height  = BaseGlobals.MultiAdjust(100, true, true);
         		
         		//filename text box
         		_description = new CALDAVIOBaseTextBox();
         		_description.Bounds = BaseGlobals.MultiAdjust(8, 38, 120, 17, true, true, false);
         		_description.MaxLength = 30;
               _description.Font = rgFont;
               // Keeps the OK button tied to whether the name holds any non-blank text; see
               // Description_TextChanged.
               _description.TextChanged += new EventHandler(this.Description_TextChanged);
         		Controls.Add(_description);
               
               _descriptionLbl = new CALDAVIOBaseLabel(new Rectangle(8, 24, 170, 14));
               _descriptionLbl.TextFont   = rgFont2;
               _descriptionLbl.TextColor  = Color.Black;
               _descriptionLbl.Text = QUATEVOStrings.STR("Name:");
               _descriptionLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.textbox;
               _descriptionLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
               // This style never runs the type handler, so its one label is registered here.
               this.AddLabel(_descriptionLbl);
               
         		//button layout
         		_okButton.Bounds     = BaseGlobals.MultiAdjust(41,75,64,17, true, true, false);
         		_cancelButton.Bounds = BaseGlobals.MultiAdjust(115,75,64,17, true, true, false);
         		
         		break;
         	case Style.filter_book:
         		this.Width   = BaseGlobals.MultiAdjust(170, true, true);
         		this.Height  = BaseGlobals.MultiAdjust(100, true, true);
         		
         		//filter-by selector
         		_typeCombo = new ComboBox();
         		_typeCombo.Bounds = BaseGlobals.MultiAdjust(26, 49, 120, 20, true, true, false);
               _typeCombo.Font   = rgFont;
         		_typeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
         		// Because "All" is the first entry, the index-0 fallback in the Type setter
         		// selects "All" in this style.
         		_typeCombo.Items.Add(QUATEVOStrings.STR("All"));
         		Controls.Add(_typeCombo);
               _typeLbl = new CALDAVIOBaseLabel(new Rectangle(3, 34, 162, 14));
               _typeLbl.TextFont   = rgFont2;
               _typeLbl.TextColor  = Color.Black;
               _typeLbl.Text = QUATEVOStrings.STR("Show Connection Types:");
               _typeLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.combobox;
               _typeLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleCenter;
               this.AddLabel(_typeLbl);
         
         		//button layout
         		_okButton.Bounds = BaseGlobals.MultiAdjust(16,75,64,17, true, true, false);
         		_cancelButton.Bounds = BaseGlobals.MultiAdjust(90,75,64,17, true, true, false);
         		break;
         }
			
			// The buttons are added after the style-specific controls, whatever the style, with
			// the bounds set in the switch.
			Controls.Add(_okButton);
		   Controls.Add(_cancelButton);
      	
      	_result = false;
      	// OnPaint and OnPaintBackground switch on this stored style.
      	_dlgStyle = style;
      }

		/// <summary>
		/// Reports only a cancel result from a message dialog to listeners, always as false; other
		/// results are ignored.
		/// </summary>
		private void MessageDlgEventNotice(object sender, BaseDlgBox.DlgBoxResult result) {
			if(result ==  BaseDlgBox.DlgBoxResult.cancel) {
				ButtonClicked(this, false);
			}
		}
		
		public bool Result {
			get { return _result; }
		}
		
		public string Description {
			get {
				return _description.Text;
			}
			set {
				_description.Text = value;
			}
		}
		
		/// <summary>
		/// Reads the shown text of the type combo. Setting selects the matching entry, or index 0
		/// when there is no match. For example, with entries "All" and "Serial", setting "Modem"
		/// selects "All".
		/// </summary>
		public string Type {
			get {
				return _typeCombo.Text;
			}
			set {
				if(_typeCombo.Items.Contains((object)value)) {
      			_typeCombo.SelectedIndex = _typeCombo.Items.IndexOf((object)value);
      		} else {
      			_typeCombo.SelectedIndex = 0;
      		}
			}
		}
		
		/// <summary>
		/// Fixed device name, the same value the Item getter writes into the entry.
		/// </summary>
		public string Device {
			get {
				return "SS200";
			}
		}
		
		/// <summary>
		/// Appends each entry except the localized "AutoDetect" text, so the user must choose a
		/// concrete port. Entries are cast to string, and each set adds to the list, so setting it
		/// twice gives duplicate entries.
		/// </summary>
		public ComboBox.ObjectCollection ComPorts {
			set {
         	if(value != null) {
         		for(int i=0; i < value.Count; i++) {
         			if(((string)value[i]) != QUATEVOStrings.STR("AutoDetect")) {
         				_comCombo.Items.Add(value[i]);
         			}
         		}
      		}
      	}
		}
		
		/// <summary>
		/// Filled the same way as ComPorts: "AutoDetect" is dropped, and each set appends.
		/// </summary>
		public ComboBox.ObjectCollection BaudRates {
			set {
         	if(value != null) {
         		for(int i=0; i < value.Count; i++) {
         			if(((string)value[i]) != QUATEVOStrings.STR("AutoDetect")) {
         				_baudCombo.Items.Add(value[i]);
         			}
         		}
      		}
      	}
		}
		
		/// <summary>
		/// Skips entries equal to the literal "Simulator"; every other name is appended, after
		/// "All" in the filter style.
		/// </summary>
		public string[] ConnectionTypes {
			set {
		   	if(value != null) {
		   		for(int i=0; i < value.Length; i++) {
		   			if(value[i] != "Simulator") {
		   				_typeCombo.Items.Add(value[i]);
		   			}
		   		}
		   	}
		  	}
		}
		
		/// <summary>
		/// Getting copies every control into the stored entry: the port comes from the IncDecBox
		/// InputString, the sensor ID from its Text, and the phone number is trimmed. This needs
		/// the controls of the address styles and an entry stored by the setter first.
		/// </summary>
		public AddressBookItem Item {
			get {
				_item.SensorID   = _sensorId.Text;
				_item.Device     = "SS200";
				_item.Type       = _typeCombo.Text;
				_item.Description = _description.Text;
				_item.Serial      = _serialNum.Text;
				_item.IP_Address  = _ipBox.Text;
				_item.IP_Port     = _portBox.InputString;
				_item.COM_Port    = _comCombo.Text;
				_item.Baud        = _baudCombo.Text;
				_item.PhoneNumber = _phoneText.Text.Trim();
				
				return _item;
			}
			set {
				_item = value;
				// Selecting the type index raises SelectedIndexChanged in the address styles,
				// which shows the matching control group and labels before the fields below are
				// filled.
				if(_typeCombo.Items.Contains((object)_item.Type)) {
      			_typeCombo.SelectedIndex = _typeCombo.Items.IndexOf((object)_item.Type);
      		} else {
      			_typeCombo.SelectedIndex = 0;
      		}
      		
				_description.Text = _item.Description;
				_serialNum.Text   = _item.Serial;
				// Null fields leave the control as it was, so the default port 10001 and an empty
				// address survive an item that has no internet data.
				if(_item.IP_Address != null) {
					_ipBox.Text = _item.IP_Address;
				}
				if(_item.IP_Port != null) {
					_portBox.InputString = _item.IP_Port;
				}
				if(_item.COM_Port != null) {
					// A saved port missing from the list is appended and selected, so it is not
					// lost. For example, "COM7" absent from the list is added at the end, and Add
					// returns the index that becomes selected.
					if(_comCombo.Items.Contains((object)_item.COM_Port)) {
	      			_comCombo.SelectedIndex = _comCombo.Items.IndexOf((object)_item.COM_Port);
	      		} else {
	      			int index = _comCombo.Items.Add((object)_item.COM_Port);
	      			_comCombo.SelectedIndex = index;
	      		}
				}
				if(_item.Baud != null) {
					// Same keep-or-append rule as the COM port, so an unlisted saved baud rate
					// stays selected.
					if(_baudCombo.Items.Contains((object)_item.Baud)) {
	      			_baudCombo.SelectedIndex = _baudCombo.Items.IndexOf((object)_item.Baud);
	      		} else {
	      			int index = _baudCombo.Items.Add((object)_item.Baud);
	      			_baudCombo.SelectedIndex = index;
	      		}
				}
				if(_item.SensorID != null) {
					_sensorId.Text = _item.SensorID;
				}
				if(_item.PhoneNumber != null) {
					_phoneText.Text = _item.PhoneNumber;
				}
			}
		}
		
		public Style DlgStyle {
			get {
				return _dlgStyle;
			}
		}
		
		/// <summary>
      /// Handle a Paint event.
      /// This method is overridden to provide painting of
      /// the form when needed.
      /// </summary>
      /// <remarks>
      /// This method creates a graphics instance using the background
      /// bitmap.  By doing so, all drawing is actually done on the background
      /// bitmap instead of on the screen itself.  A new paint event is created
      /// using this graphics instance.  By passing the new paint event to
      /// OnPaintBackground() and to base.OnPaint(), the bitmap will be the
      /// destination of any painting operation.  Once drawing is complete,
      /// the graphic instance is used to draw the background bitmap to
      /// the screen.
      /// </remarks>
      /// <param name="e">The paint event descriptor.</param>
      protected override void OnPaint(PaintEventArgs e) {
         Graphics g   = Graphics.FromImage(_bitmap);
         Color    c   = Color.Black;
         PaintEventArgs pea = new PaintEventArgs(g, e.ClipRectangle);
         
			OnPaintBackground(pea);
      	base.OnPaint(pea);

        	Font rgFont   = new Font("Tahoma", 8, FontStyle.Bold);
				// Draws the labels on the bitmap according to the style. The address styles always
				// draw the four common labels, plus the group that matches the combo text, using
				// the same comparisons as TypeCombo_SelectedIndexChanged.
				switch(_dlgStyle) {
					case Style.new_address:
						_typeLbl.OnDraw(g,false);
                  _idLbl.OnDraw(g,false);
                  _serialNumLbl.OnDraw(g,false);
                  _descriptionLbl.OnDraw(g,false);
                  if(_typeCombo.Text == QUATEVOStrings.STR("Serial")) {
                     _portLbl.OnDraw(g,false);
                     _baudLbl.OnDraw(g,false);
                  } else if(_typeCombo.Text == QUATEVOStrings.STR("Internet")) {
                     _ipAddressLbl.OnDraw(g,false);
                     _ipPortLbl.OnDraw(g,false);
                  } else if(_typeCombo.Text == QUATEVOStrings.STR("Modem")) {
                     _phoneNumLbl.OnDraw(g,false);
                  }
						break;
					case Style.edit_address:
						_typeLbl.OnDraw(g,false);
                  _idLbl.OnDraw(g,false);
                  _serialNumLbl.OnDraw(g,false);
                  _descriptionLbl.OnDraw(g,false);
                  if(_typeCombo.Text == QUATEVOStrings.STR("Serial")) {
                     _portLbl.OnDraw(g,false);
                     _baudLbl.OnDraw(g,false);
                  } else if(_typeCombo.Text == QUATEVOStrings.STR("Internet")) {
                     _ipAddressLbl.OnDraw(g,false);
                     _ipPortLbl.OnDraw(g,false);
                  } else if(_typeCombo.Text == QUATEVOStrings.STR("Modem")) {
                     _phoneNumLbl.OnDraw(g,false);
                  }
						break;
					case Style.new_book:
						_descriptionLbl.OnDraw(g,false);
						break;
					case Style.filter_book:
						_typeLbl.OnDraw(g,false);
						break;
				}
			
			
      	// Copies the finished bitmap to the screen in one step, after all label drawing.
      	e.Graphics.DrawImage(_bitmap, 0, 0);
      	g.Dispose();
      }
      
      /// <summary>
      /// Sets the title bar text for the style before the base paints the background, so the base
      /// paint uses the current title.
      /// </summary>
      protected override void OnPaintBackground(PaintEventArgs e) {
		   ShowTitleBar = true;
		   switch(_dlgStyle) {
				case Style.new_address:
					Title = QUATEVOStrings.STR("Add New Device");
					break;
				case Style.edit_address:
					Title = QUATEVOStrings.STR("Edit Device");
					break;
				case Style.new_book:
					Title = QUATEVOStrings.STR("New Address Book");
					break;
				case Style.filter_book:
					Title = QUATEVOStrings.STR("Filter Address Book");
					break;
			}
			
			base.OnPaintBackground(e);
		}
		
		private void OkCancelBtnClick(Object sender, EventArgs e) {
			if(sender == _okButton) {
			
			   // The null check covers new_book and filter_book, which never create the sensor
			   // box. A zero in its first field blocks OK: a message is shown, and the method
			   // returns without setting the result or raising ButtonClicked.
			   if((_sensorId!=null)&&(_sensorId.Visible)&&(_sensorId.FieldValues[0] == 0)) {
			      // Parent bounds are divided by zoom times DPI and rounded by adding 0.5 before
			      // truncating. For example, width 480 with zoom 1 and DPI factor 2 gives 240.5,
			      // which becomes 240. Parent must be a PopupForm for these casts to succeed.
			      int width  = (int)((float)((PopupForm)Parent).Bounds.Width/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor)+0.5);
      	      int height = (int)((float)((PopupForm)Parent).Bounds.Height/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor)+0.5);
      	      MessageDlg dlg = new MessageDlg(QUATEVOStrings.STR("ID must be greater than 0"), 4, true, new Rectangle(((PopupForm)Parent).Bounds.X, ((PopupForm)Parent).Bounds.Y, width, height));
               dlg.Text = QUATEVOStrings.STR("ID must be greater than 0");
               dlg.Icon = ((PopupForm)Parent).Icon;
               dlg.ShowDialog();
			      return;
			   }
				_result = true;
			} else {
				_result = false;
			}
	
			// Raised for both buttons with the clicked button as sender; listeners tell OK from
			// Cancel by the bool.
			if(ButtonClicked != null) {
			   ButtonClicked(sender, _result);
			}
		}
		
		/// <summary>
		/// Applies only to new_book: whitespace-only names such as "  " trim to empty and disable
		/// OK.
		/// </summary>
		private void Description_TextChanged(Object sender, EventArgs e) {
			if(_dlgStyle == Style.new_book) {
				if( _description.Text.Trim().Equals("")) {
					_okButton.Enabled = false;
				} else {
					_okButton.Enabled = true;
				}
			}
		}
   	
   	/// <summary>
   	/// Hides all three groups and rebuilds the label list from scratch, so labels from the previous
   	/// type do not stay. The four common labels come first, then the labels for the chosen type. A
   	/// type that matches none of the three strings leaves only the common fields.
   	/// </summary>
   	private void TypeCombo_SelectedIndexChanged(Object sender, EventArgs e) {
   		_comCombo.Visible   = false;
			_baudCombo.Visible  = false;
			_portBox.Visible    = false;
			_ipBox.Visible      = false;
			_phoneText.Visible  = false;
			_labels.RemoveAll();
			AddLabel(_typeLbl);
      	AddLabel(_idLbl);
      	AddLabel(_serialNumLbl);
      	AddLabel(_descriptionLbl);
   		if(_typeCombo.Text == QUATEVOStrings.STR("Serial")) {
   			_comCombo.Visible  = true;
				_baudCombo.Visible = true;
      		AddLabel(_portLbl);
            AddLabel(_baudLbl);
      		
   		} else if(_typeCombo.Text == QUATEVOStrings.STR("Internet")) {
   			_portBox.Visible = true;
				_ipBox.Visible   = true;
      		AddLabel(_ipPortLbl);
            AddLabel(_ipAddressLbl);
   		} else if(_typeCombo.Text == QUATEVOStrings.STR("Modem")) {
        		_phoneText.Visible = true;
        		AddLabel(_phoneNumLbl);
        	}
   		// Repaints at once so OnPaint draws the label set that matches the new type.
   		this.Refresh();
   	}
   }
}
