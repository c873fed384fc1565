/*
 * Implements a device address book window: a combo box picks a book, a custom list view shows that
 * book's devices, and owner-drawn icons add, edit, remove, filter, import and export. Books live
 * in parallel lists indexed like the combo items. Index 0 is reserved for the "<< New Book >>"
 * entry, and selecting it opens a new-book dialog. A 30 ms timer loads the books from the
 * HKEY_CURRENT_USER registry after construction, and closing the form writes them back. Each
 * action opens an AddressDlg popup whose ButtonClicked handler applies the result to the current
 * book's Hashtable and to the list view. Choosing Select copies the chosen device's connection
 * fields into FormItem and closes with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

using BrabeRex;
using LorvoRa;

namespace BrabeRex
{
	public class AddressBookForm : BaseGroupForm
	{
		private SSMBaseButton _selectBtn;
		private SSMBaseButton _closeBtn;
		private ComboBox _bookCombo;
		private Timer _dataTimer;
		private CALDAVIOBaseListView _addressView;
		private Icon _filterBookIcon;
		private Icon _filterBookDisabledIcon;
		private Icon _removeBookIcon;
		private Icon _removeBookDisabledIcon;
		private Icon _importBookIcon;
		private Icon _exportBookIcon;
		private Icon _addSensorIcon;
		private Icon _addSensorDisabledIcon;
		private Icon _editSensorIcon;
		private Icon _editSensorDisabledIcon;
		private Icon _removeSensorIcon;
		private Icon _removeSensorDisabledIcon;
		/// <summary>
		/// Each _click flag is true only between a left mouse press on that icon and the following
		/// release, and while set it makes OnPaint draw the icon pressed.
		/// </summary>
		private bool _clickFilterBook;
		private bool _clickRemoveBook;
		private bool _clickImportBook;
		private bool _clickExportBook;
		private bool _clickAddSensor;
		private bool _clickEditSensor;
		private bool _clickRemoveSensor;
		/// <summary>
		/// The AddressDlg opened most recently; each opener closes the previous one through
		/// CloseAddressDlg before replacing it.
		/// </summary>
		private AddressDlg _addressDlg;
		/// <summary>
		/// Book names, parallel to the combo items: index 0 is the placeholder for "&lt;&lt; New
		/// Book &gt;&gt;", and index i holds the name of combo item i.
		/// </summary>
		private ArrayList _addressBookNames;
		/// <summary>
		/// Per-book contents with the same indexing: entry i is a Hashtable from Id_Tag to
		/// AddressBookItem for each real book, while entry 0 is an empty ArrayList placeholder.
		/// </summary>
		private ArrayList _addressBookInfo;

		/// <summary>
		/// Combo index to return to when a new-book dialog is cancelled or given a blank name.
		/// </summary>
		private int _prevSelection;

		/// <summary>
		/// Item supplied by the caller; Select overwrites its connection fields and NewBtnClick
		/// seeds new entries from it.
		/// </summary>
		private AddressBookItem _item;
		/// <summary>
		/// Connection type the view shows, or "All"; it is persisted as TypeFilter.
		/// </summary>
		private string _typeFilter;

		/// <summary>
		/// Port and baud lists handed by reference to each add and edit dialog.
		/// </summary>
		private ComboBox.ObjectCollection _comPorts;
		private ComboBox.ObjectCollection _baudRates;
		private string[] _connectionTypes;

		private ContextMenu _contextMenu;
		private MenuItem _cmenuEdit;
		private MenuItem _cmenuAdd;
		private MenuItem _cmenuRemove;
		/// <summary>
		/// Whether the last right-click in the view was on a row, which adds Edit and Remove to the
		/// menu.
		/// </summary>
		private bool _onItem;

		/// <summary>
		/// While true, AddressViewRowClick keeps Select disabled.
		/// </summary>
		private bool _connected;

		private Rectangle _filterBookBounds;
		private Rectangle _removeBookBounds;
		private Rectangle _importBookBounds;
		private Rectangle _exportBookBounds;
		private Rectangle _addSensorBounds;
		private Rectangle _removeSensorBounds;
		private Rectangle _editSensorBounds;

		/// <summary>
		/// Builds all controls and icon resources but leaves the book lists unset.
		/// RetrieveAddressBooks creates them on the first timer tick, so any member that indexes
		/// them needs that load to have run.
		/// </summary>
		public AddressBookForm(ref Form parent,
								AddressBookItem item,
								Point pos,
								bool startIcon,
								bool taskbar,
								bool sip) : base(ref parent, pos, startIcon, taskbar, sip)
		{
			// The bold 8-point font is shared by the combo and both buttons.
			Font smallFont = BaseGlobals.MultiAdjust("Tahoma", 8, FontStyle.Bold, true, true);

			Text = QUATEVOLanguage.QUATEVOStrings.STR("Address Book");

			_item = item;

			this.ShowTitleBar = true;

			// icons
			Assembly assembly = Assembly.GetExecutingAssembly();
			// Icons come from resources embedded in this assembly. The 16x16 ones are drawn by
			// OnPaint as toolbar buttons, and the filter, remove-book and sensor icons also have
			// disabled versions.
			Stream st = assembly.GetManifestResourceStream("BrabeRex.graphics.addrbk.ico");
			this.Icon = new Icon(st);

			st = assembly.GetManifestResourceStream("BrabeRex.graphics.AddressBook.ico");
			this.IconCE = new Icon(st, 16, 16);
			st = assembly.GetManifestResourceStream("BrabeRex.graphics.AddressBook.ico");
			Icon newSensorIcon = new Icon(st, 28, 28);

			st = assembly.GetManifestResourceStream("BrabeRex.graphics.RemoveAddressBook.ico");
			this._removeBookIcon = new Icon(st, 16, 16);

			st = assembly.GetManifestResourceStream("BrabeRex.graphics.RemoveAddressBookDisabled.ico");
			this._removeBookDisabledIcon = new Icon(st, 16, 16);

			st = assembly.GetManifestResourceStream("BrabeRex.graphics.ImportAddressBook.ico");
			this._importBookIcon = new Icon(st, 16, 16);

			st = assembly.GetManifestResourceStream("BrabeRex.graphics.ExportAddressBook.ico");
			this._exportBookIcon = new Icon(st, 16, 16);

			st = assembly.GetManifestResourceStream("BrabeRex.graphics.FilterAddressBook.ico");
			this._filterBookIcon = new Icon(st, 16, 16);

			st = assembly.GetManifestResourceStream("BrabeRex.graphics.FilterAddressBookDisabled.ico");
			this._filterBookDisabledIcon = new Icon(st, 16, 16);

			st = assembly.GetManifestResourceStream("BrabeRex.graphics.addSensor.ico");
			this._addSensorIcon = new Icon(st, 16, 16);

			st = assembly.GetManifestResourceStream("BrabeRex.graphics.addSensorDisabled.ico");
			this._addSensorDisabledIcon = new Icon(st, 16, 16);

			st = assembly.GetManifestResourceStream("BrabeRex.graphics.editSensor.ico");
			this._editSensorIcon = new Icon(st, 16, 16);

			st = assembly.GetManifestResourceStream("BrabeRex.graphics.editSensorDisabled.ico");
			this._editSensorDisabledIcon = new Icon(st, 16, 16);

			st = assembly.GetManifestResourceStream("BrabeRex.graphics.removeSensor.ico");
			this._removeSensorIcon = new Icon(st, 16, 16);

			st = assembly.GetManifestResourceStream("BrabeRex.graphics.removeSensorDisabled.ico");
			this._removeSensorDisabledIcon = new Icon(st, 16, 16);

			this.BackColor = SSMColors._FormBackground;

			_bookCombo = new ComboBox();
			_bookCombo.Font = smallFont;
			if (BaseGlobals.FullFramework)
				_bookCombo.Bounds = BaseGlobals.MultiAdjust(5, 8, 140, 17, true, true, true);
			else 
				_bookCombo.Bounds = BaseGlobals.MultiAdjust(4, 8, 140, 17, true, true, true);
			// SelectedIndexChanged does the work of switching books; MouseDown first records the
			// current index so a cancelled new-book dialog can restore it.
			_bookCombo.SelectedIndexChanged += new EventHandler(BookComboSelectedIndexChanged);
			_bookCombo.MouseDown += new MouseEventHandler(BookCombo_MouseDown);
			this.Controls.Add(_bookCombo);

			_addressView = new CALDAVIOBaseListView();
			_addressView.TitleFont = BaseGlobals.MultiAdjust( new Font("Tahoma", 7, FontStyle.Bold), true, true );
			_addressView.RowFont = BaseGlobals.MultiAdjust( new Font("Tahoma", 7, FontStyle.Bold), true, true );
			_addressView.RowBackColors.Add( Color.SeaShell );
			_addressView.RowBackColors.Add( Color.PowderBlue );
			_addressView.RowClick += new CALDAVIOBaseListView.ListViewClickEvent(AddressViewRowClick);

			// define the icon bounds
			_filterBookBounds = BaseGlobals.MultiAdjust(150, 10, 18, 18, true, true, true);
			// These rectangles are the hit areas OnMouseDown and OnMouseUp test. They use the same
			// logical positions OnPaint draws the icons at, for example 150,10 for the filter
			// icon.
			_removeBookBounds = BaseGlobals.MultiAdjust(170, 10, 18, 18, true, true, true);
			_importBookBounds = BaseGlobals.MultiAdjust(190, 10, 18, 18, true, true, true);
			_exportBookBounds = BaseGlobals.MultiAdjust(210, 10, 18, 18, true, true, true);
			_addSensorBounds  = BaseGlobals.MultiAdjust(5, 212, 18, 18, true, true, true);
			_removeSensorBounds = BaseGlobals.MultiAdjust(25, 212, 18, 18, true, true, true);
			_editSensorBounds = BaseGlobals.MultiAdjust(45, 212, 18, 18, true, true, true);


			int vert_space = 2;

			if (BaseGlobals.ZoomFactor > 1)
			{
				vert_space = BaseGlobals.MultiAdjust(2, true, true);
				int etch_v_space = BaseGlobals.MultiAdjust(3, true, true);
			}

			if (!BaseGlobals.FullFramework)
				vert_space += 8;

			int view_w = 228; // 16 pixels wider with the scrollbar
			int view_h = 172;

			_addressView.Bounds = BaseGlobals.MultiAdjust(2, 33, view_w, view_h, true, true, true);

			// AddAddressViewColumns puts the hidden ID column sixth, which is why rows are read at
			// index 5 elsewhere.
			AddAddressViewColumns();
			this.Controls.Add(_addressView);

			// Closing saves every book and the view layout; see FormClosed.
			this.Closed += new EventHandler(FormClosed);

			_selectBtn = new SSMBaseButton();
			_selectBtn.MaxWidth = BaseGlobals.MultiAdjust(100, true, true);
			_selectBtn.GrowDirection = SSMBaseButton.Grow.Right;
			_selectBtn.Text = QUATEVOLanguage.QUATEVOStrings.STR("Select");
			_selectBtn.Font = smallFont;
			_selectBtn.Bounds = BaseGlobals.MultiAdjust(50, 251, 64, 17, true, true, true);
			_selectBtn.BackColor = Color.LightGray;
			_selectBtn.Click += new EventHandler(SelectBtnClick);
			// Select stays disabled until AddressViewRowClick sees a selected row.
			_selectBtn.Enabled = false;

			_closeBtn = new SSMBaseButton();
			_closeBtn.MaxWidth = BaseGlobals.MultiAdjust(100, true, true);
			_closeBtn.GrowDirection = SSMBaseButton.Grow.Left;
			_closeBtn.Text = QUATEVOLanguage.QUATEVOStrings.STR("Close");
			_closeBtn.Font = smallFont;
			_closeBtn.Bounds = BaseGlobals.MultiAdjust(121, 251, 64, 17, true, true, true);
			_closeBtn.BackColor = Color.LightGray;
			_closeBtn.Click += new EventHandler(CloseBtnClick);

			this.Controls.Add(_selectBtn);
			this.Controls.Add(_closeBtn);

			// An empty filter is treated as "All" wherever the view is filled.
			_typeFilter = "";

			// The short timer defers loading the books until its first tick, after the constructor
			// has returned. DataTimerTick turns the timer off again and nothing in this class
			// turns it back on, so loading runs at most once.
			_dataTimer = new Timer();
			_dataTimer.Interval = 30;
			_dataTimer.Tick += new EventHandler(DataTimerTick);
			_dataTimer.Enabled = true;

			_clickFilterBook = false;
			_clickRemoveBook = false;
			_clickImportBook = false;
			_clickExportBook = false;
			_clickAddSensor = false;
			_clickEditSensor = false;
			_clickRemoveSensor = false;

			// The menu starts empty; ContextMenuPopup fills it each time it opens.
			_contextMenu = new System.Windows.Forms.ContextMenu();
			_contextMenu.Popup += new EventHandler(ContextMenuPopup);

			_onItem = false;

		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		public AddressBookItem FormItem
		{
			get { return _item; }
			set { _item = value; }
		}

		public ComboBox.ObjectCollection ComPorts
		{
			set { _comPorts = value; }
		}

		public ComboBox.ObjectCollection BaudRates
		{
			set { _baudRates = value; }
		}

		/// <summary>
		/// Copies the array element by element. A null or empty value is ignored, and the previous
		/// types stay.
		/// </summary>
		public string[] ConnectionTypes
		{
			set
			{
				if ((value != null) && (value.Length > 0))
				{
					_connectionTypes = new string[value.Length];

					for (int i = 0; i < _connectionTypes.Length; i++)
					{
						_connectionTypes[i] = value[i];
					}
				}
			}
		}

		/// <summary>
		/// Setting true immediately opens the add-device dialog through NewBtnClick, which can
		/// happen before the timer has loaded the books.
		/// </summary>
		public bool Connected
		{
			set
			{
				_connected = value;
				if (_connected)
					NewBtnClick();
			}
		}

		/// <summary>
		/// These setters write straight into FormItem, so they need a non-null item.
		/// </summary>
		public string Description
		{
			set { _item.Description = value; }
		}

		public string SerialNumber
		{
			set { _item.Serial = value; }
		}

		public string SensorID
		{
			set { _item.SensorID = value; }
		}

		/// <summary>
		/// This event is called when the AddressDlg is closed.
		/// </summary>
		/// <param name="sender">The AddressDlg instance that closed.</param>
		/// <param name="result">The dialog box result.</param>
		///
		private void AddressDlgAddButtonClicked(Object sender, bool result)
		{
			// The dialog reports OK as true; on cancel only the dialog and its popup are closed.
			if (result == true)
			{
				// A still-enabled timer means the books were never loaded, as when Connected
				// opened this dialog right after construction. Loading now and stopping the timer
				// keeps the tick from loading a second time.
				if (_dataTimer.Enabled)
				{
					_dataTimer.Enabled = false;
					RetrieveAddressBooks();
				}

				// get the item to add from the dialog
				AddressBookItem item = _addressDlg.Item;
				// The device goes into whichever book the combo shows. If its Id_Tag is already
				// taken, _idx is raised until the tag is unused, so each Hashtable key stays
				// unique.
				Hashtable bookInfo = (Hashtable)_addressBookInfo[_bookCombo.SelectedIndex];
				while (bookInfo.ContainsKey(item.Id_Tag))
					item._idx++;

				bookInfo.Add(item.Id_Tag, item);
				// The row is built with the "All" filter, so the new device is shown even when the
				// active type filter would hide it.
				AddItemToList(item.GetListItem(QUATEVOLanguage.QUATEVOStrings.STR("All")));

				_addressView.Refresh();
			}

			// Both the dialog and the popup hosting it from CreatePopup are closed, as in every
			// dialog handler here.
			_addressDlg.Close();
			this.BaseFormPopup.Close();
		}

		private void AddressDlgEditButtonClicked(Object sender, bool result)
		{
			if (result == true)
			{
				// get the current address, remove it, create a new item with
				// the new dialog settings, reinsert it.
				Hashtable bookInfo = (Hashtable)_addressBookInfo[_bookCombo.SelectedIndex];
				// The hidden sixth column holds the Id_Tag, which finds the stored item for the
				// selected row. The old entry is removed first so the edited one can reuse its
				// key.
				ArrayList rowItems = _addressView.GetRow(_addressView.RowSelected);
				AddressBookItem item = (AddressBookItem)bookInfo[(string)rowItems[5]];
				bookInfo.Remove(item.Id_Tag);

				// The edited item gets a unique key exactly like an added one.
				item = _addressDlg.Item;
				while (bookInfo.ContainsKey(item.Id_Tag))
					item._idx++;
				bookInfo.Add(item.Id_Tag, item);

				ListViewItem lvitem = item.GetListItem(QUATEVOLanguage.QUATEVOStrings.STR("All"));

				// The selected row is rewritten in place, column by column, matched by localized
				// title; subitem indices 0 to 5 follow the same mapping as AddItemToList. The loop
				// stops at whichever of the subitem and column counts is smaller.
				for (int i = 0; i < lvitem.SubItems.Count && i < _addressView.Columns.Length; i++)
				{
					if (_addressView.Columns[i]._title == QUATEVOLanguage.QUATEVOStrings.STR("Device ID"))
						_addressView.Columns[i]._strings[_addressView.RowSelected] = lvitem.SubItems[0].Text;
					else if (_addressView.Columns[i]._title == QUATEVOLanguage.QUATEVOStrings.STR("Description"))
						_addressView.Columns[i]._strings[_addressView.RowSelected] = lvitem.SubItems[1].Text;
					else if (_addressView.Columns[i]._title == QUATEVOLanguage.QUATEVOStrings.STR("Device"))
						_addressView.Columns[i]._strings[_addressView.RowSelected] = lvitem.SubItems[2].Text;
					else if (_addressView.Columns[i]._title == QUATEVOLanguage.QUATEVOStrings.STR("Connection"))
						_addressView.Columns[i]._strings[_addressView.RowSelected] = lvitem.SubItems[3].Text;
					else if (_addressView.Columns[i]._title == QUATEVOLanguage.QUATEVOStrings.STR("Serial #"))
						_addressView.Columns[i]._strings[_addressView.RowSelected] = lvitem.SubItems[4].Text;
					else if (_addressView.Columns[i]._title == "")
						_addressView.Columns[i]._strings[_addressView.RowSelected] = lvitem.SubItems[5].Text;
				}

				_addressView.Refresh();
			}

			_addressDlg.Close();
			this.BaseFormPopup.Close();
		}

		private void AddressDlgFilterButtonClicked(Object sender, bool result)
		{
			if (result == true)
			{
				// The dialog's choice replaces the view's filter, and the view is rebuilt from the
				// current book under that filter.
				_typeFilter = _addressDlg.Type;

				_addressView.ClearAll();
				UpdateAddressView();
				_addressView.Refresh();
			}

			_addressDlg.Close();
			this.BaseFormPopup.Close();
		}

		private void AddressDlgNewBookClicked(Object sender, bool result)
		{
			if (result == true)
			{
				// A name that is blank after trimming is treated like cancel.
				if (_addressDlg.Description.Trim().Length > 0)
				{
					// The name goes into the combo, the names list and a new empty Hashtable
					// together, keeping all three indexed alike. Selecting the new index then
					// triggers BookComboSelectedIndexChanged.
					int ind = _bookCombo.Items.Add(_addressDlg.Description);
					_addressBookNames.Add(_addressDlg.Description);
					_addressBookInfo.Add(new Hashtable());
					_bookCombo.SelectedIndex = ind;
					_addressView.ClearAll();
				}
				else
				{
					// Restoring the previous index also fires SelectedIndexChanged, so that book
					// is shown again.
					_bookCombo.SelectedIndex = _prevSelection;
				}
			}
			else
			{
				_bookCombo.SelectedIndex = _prevSelection;
			}

			_addressDlg.Close();
			this.BaseFormPopup.Close();
		}

		/// <summary>
		/// Disables its own timer before loading, so it runs once. It then restores the column
		/// layout that FormClosed saves.
		/// </summary>
		private void DataTimerTick(Object sender, System.EventArgs e)
		{
			_dataTimer.Enabled = false;
			Cursor.Current = Cursors.WaitCursor;
			RetrieveAddressBooks();
			_addressView.RetrieveListviewStateFromRegistry(0x80000001, "Software\\OBDELIN\\SS125\\AddressBook\\AddressView");

			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Left empty because OnPaint clears and paints the whole background into the off-screen
		/// bitmap, so a separate erase is not needed.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{

			// Everything is drawn into _bitmap first and copied to the screen with one DrawImage
			// at the end.
			Graphics gfx = Graphics.FromImage(_bitmap);
			PaintEventArgs pea = new PaintEventArgs(gfx, e.ClipRectangle);

			gfx.Clear(this.BackColor);

			// The base painting is redirected onto the bitmap's Graphics through a new
			// PaintEventArgs.
			base.OnPaintBackground(pea);
			base.OnPaint(pea);


			// With any book index of 0 or more, the book and add-sensor icons draw enabled; Remove
			// and Edit Sensor also need a selected row.
			if (_bookCombo.SelectedIndex >= 0)
			{
				//  Filter Book icon
				if (_clickFilterBook == true)
				{
					// A pressed icon is drawn sunken. The face is filled, the icon shifts one
					// pixel right and down, and the edges are black on the bottom and right and
					// white on the top and left.
					BaseGlobals.FillRectangle(gfx, DefaultColor, _filterBookBounds, false);
					BaseGlobals.DrawIcon(gfx, _filterBookIcon, 151, 11, true);
					BaseGlobals.DrawLine(gfx, Color.Black, 150, 26, 167, 26, true);
					BaseGlobals.DrawLine(gfx, Color.Black, 167, 10, 167, 26, true);
					BaseGlobals.DrawLine(gfx, Color.White, 150, 10, 167, 10, true);
					BaseGlobals.DrawLine(gfx, Color.White, 150, 10, 150, 26, true);
				}
				else
				{
					BaseGlobals.DrawIcon(gfx, _filterBookIcon, 150, 10, true);
				}

				//  Remove Book icon
				if (_clickRemoveBook == true)
				{
					BaseGlobals.FillRectangle(gfx, DefaultColor, _removeBookBounds, false);
					BaseGlobals.DrawIcon(gfx, _removeBookIcon, 171, 11, true);
					BaseGlobals.DrawLine(gfx, Color.Black, 170, 26, 187, 26, true);
					BaseGlobals.DrawLine(gfx, Color.Black, 187, 10, 187, 26, true);
					BaseGlobals.DrawLine(gfx, Color.White, 170, 10, 187, 10, true);
					BaseGlobals.DrawLine(gfx, Color.White, 170, 10, 170, 26, true);
				}
				else
				{
					BaseGlobals.DrawIcon(gfx, _removeBookIcon, 170, 10, true);
				}
				//  Add Sensor icon
				if (_clickAddSensor == true)
				{
					BaseGlobals.FillRectangle(gfx, DefaultColor, _addSensorBounds, false);
					BaseGlobals.DrawIcon(gfx, _addSensorIcon, 6, 213, true);
					BaseGlobals.DrawLine(gfx, Color.Black, 5, 228, 22, 228, true);
					BaseGlobals.DrawLine(gfx, Color.Black, 22, 212, 22, 228, true);
					BaseGlobals.DrawLine(gfx, Color.White, 5, 212, 22, 212, true);
					BaseGlobals.DrawLine(gfx, Color.White, 5, 212, 5, 228, true);
				}
				else
				{
					BaseGlobals.DrawIcon(gfx, _addSensorIcon, 5, 212, true);
				}

				//  Remove Sensor and Edit Sensor icons
				if (_addressView.RowSelected >= 0)
				{
					//  Remove Sensor
					if (_clickRemoveSensor == true)
					{
						BaseGlobals.FillRectangle(gfx, DefaultColor, _removeSensorBounds, false);
						BaseGlobals.DrawIcon(gfx, _removeSensorIcon, 26, 213, true);
						BaseGlobals.DrawLine(gfx, Color.Black, 25, 228, 42, 228, true);
						BaseGlobals.DrawLine(gfx, Color.Black, 42, 212, 42, 228, true);
						BaseGlobals.DrawLine(gfx, Color.White, 25, 212, 42, 212, true);
						BaseGlobals.DrawLine(gfx, Color.White, 25, 212, 25, 228, true);
						_clickRemoveSensor = true;
					}
					else
					{
						BaseGlobals.DrawIcon(gfx, _removeSensorIcon, 25, 212, true);
					}

					//  Edit Sensor
					if (_clickEditSensor == true)
					{
						BaseGlobals.FillRectangle(gfx, DefaultColor, _editSensorBounds, false);
						BaseGlobals.DrawIcon(gfx, _editSensorIcon, 46, 213, true);
						BaseGlobals.DrawLine(gfx, Color.Black, 45, 228, 62, 228, true);
						BaseGlobals.DrawLine(gfx, Color.Black, 62, 212, 62, 228, true);
						BaseGlobals.DrawLine(gfx, Color.White, 45, 212, 62, 212, true);
						BaseGlobals.DrawLine(gfx, Color.White, 45, 212, 45, 228, true);
					}
					else
					{
						BaseGlobals.DrawIcon(gfx, _editSensorIcon, 45, 212, true);
					}

				}
				else
				{
					BaseGlobals.DrawIcon(gfx, _removeSensorDisabledIcon, 25, 212, true);
					BaseGlobals.DrawIcon(gfx, _editSensorDisabledIcon, 45, 212, true);
				}

				// The list view is enabled only while a book index is selected.
				_addressView.Enabled = true;
			}
			else
			{
				BaseGlobals.DrawIcon(gfx, _filterBookDisabledIcon, 150, 10, true);
				BaseGlobals.DrawIcon(gfx, _addSensorDisabledIcon, 5, 212, true);
				BaseGlobals.DrawIcon(gfx, _removeBookDisabledIcon, 170, 10, true);
				BaseGlobals.DrawIcon(gfx, _removeSensorDisabledIcon, 25, 212, true);
				BaseGlobals.DrawIcon(gfx, _editSensorDisabledIcon, 45, 212, true);
				_addressView.Enabled = false;
			}
			//  Import Book icon

			if (_clickImportBook == true)
			{
				BaseGlobals.FillRectangle(gfx, DefaultColor, _importBookBounds, false);
				BaseGlobals.DrawIcon(gfx, _importBookIcon, 191, 11, true);
				BaseGlobals.DrawLine(gfx, Color.Black, 190, 26, 207, 26, true);
				BaseGlobals.DrawLine(gfx, Color.Black, 207, 10, 207, 26, true);
				BaseGlobals.DrawLine(gfx, Color.White, 190, 10, 207, 10, true);
				BaseGlobals.DrawLine(gfx, Color.White, 190, 10, 190, 26, true);
			}
			else
			{
				BaseGlobals.DrawIcon(gfx, _importBookIcon, 190, 10, true);
			}

			//  Export Book icon

			if (_clickExportBook == true)
			{
				BaseGlobals.FillRectangle(gfx, DefaultColor, _exportBookBounds, false);
				BaseGlobals.DrawIcon(gfx, _exportBookIcon, 211, 11, true);
				BaseGlobals.DrawLine(gfx, Color.Black, 210, 26, 227, 26, true);
				BaseGlobals.DrawLine(gfx, Color.Black, 227, 10, 227, 26, true);
				BaseGlobals.DrawLine(gfx, Color.White, 210, 10, 227, 10, true);
				BaseGlobals.DrawLine(gfx, Color.White, 210, 10, 210, 26, true);
			}
			else
			{
				BaseGlobals.DrawIcon(gfx, _exportBookIcon, 210, 10, true);
			}

			// The finished bitmap is copied to the screen. Only the Graphics made here is
			// disposed; the bitmap is kept for the next paint.
			e.Graphics.DrawImage(_bitmap, 0, 0);
			gfx.Dispose();
		}

		/// <summary>
		/// Column order defines row layout: Device ID, Description, Device, Connection, Serial #,
		/// then a zero-width hidden column with an empty title holding each row's Id_Tag.
		/// </summary>
		private void AddAddressViewColumns()
		{
			CALDAVIOBaseListView.ColumnStruct column;

			column = new CALDAVIOBaseListView.ColumnStruct(QUATEVOLanguage.QUATEVOStrings.STR("Device ID"));

			column._width = 43;
			_addressView.AddColumn(column);

			column = new CALDAVIOBaseListView.ColumnStruct(QUATEVOLanguage.QUATEVOStrings.STR("Description"));
			column._width = 66;
			_addressView.AddColumn(column);

			column = new CALDAVIOBaseListView.ColumnStruct(QUATEVOLanguage.QUATEVOStrings.STR("Device"));
			column._width = 43;
			_addressView.AddColumn(column);
			column = new CALDAVIOBaseListView.ColumnStruct(QUATEVOLanguage.QUATEVOStrings.STR("Connection"));
			column._width = 43;
			_addressView.AddColumn(column);
			column = new CALDAVIOBaseListView.ColumnStruct(QUATEVOLanguage.QUATEVOStrings.STR("Serial #"));
			column._width = 43;
			_addressView.AddColumn(column);


			// The empty title is how AddItemToList and the edit handler find this column.
			column = new CALDAVIOBaseListView.ColumnStruct("");
			column._width = 0;
			column._visible = false;
			_addressView.AddColumn(column);
		}

		/// <summary>
		/// The open dialog is closed before saving, and the books are written back before the view
		/// layout.
		/// </summary>
		private void FormClosed(Object sender, System.EventArgs e)
		{
			CloseAddressDlg();

			// save them to the registry
			StoreAddressBooks();
			_addressView.SaveListviewStateToRegistry(0x80000001, "Software\\OBDELIN\\SS125\\AddressBook\\AddressView");
		}

		/// <summary>
		/// A left press only marks an icon as pressed; the action runs on release in OnMouseUp. The
		/// first rectangle containing the point wins. Import needs nothing, Remove and Edit Sensor
		/// need a selected row, and the rest need a book index above 0.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// The form's context menu is cleared on every press; only AddressViewItemRightClick
			// sets it again.
			this.ContextMenu = null;
			base.OnMouseDown(e);

			if (e.Button == MouseButtons.Left)
			{
				if (_filterBookBounds.Contains(e.X, e.Y) && _bookCombo.SelectedIndex > 0)
				{
					_clickFilterBook = true;
					Invalidate(_filterBookBounds);
					return;
				}
				else if (_removeBookBounds.Contains(e.X, e.Y) && _bookCombo.SelectedIndex > 0)
				{
					_clickRemoveBook = true;
					Invalidate(_removeBookBounds);
					return;
				}
				else if (_importBookBounds.Contains(e.X, e.Y))
				{
					_clickImportBook = true;
					Invalidate(_importBookBounds);
					return;
				}
				else if (_exportBookBounds.Contains(e.X, e.Y) && _bookCombo.SelectedIndex > 0)
				{
					_clickExportBook = true;
					Invalidate(_exportBookBounds);
					return;
				}
				else if (_addSensorBounds.Contains(e.X, e.Y) && _bookCombo.SelectedIndex > 0)
				{
					_clickAddSensor = true;
					Invalidate(_addSensorBounds);
					return;
				}
				else if (_removeSensorBounds.Contains(e.X, e.Y) && _addressView.RowSelected > -1)
				{
					_clickRemoveSensor = true;
					Invalidate(_removeSensorBounds);
					return;
				}
				else if (_editSensorBounds.Contains(e.X, e.Y) && _addressView.RowSelected > -1)
				{
					_clickEditSensor = true;
					Invalidate(_editSensorBounds);
					return;
				}
			}
		}

		/// <summary>
		/// An action runs only if the button is released inside the icon it was pressed on. The
		/// flag is cleared and the icon repainted either way, so dragging off the icon cancels the
		/// action.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			if (e.Button == MouseButtons.Left)
			{
				if (_clickFilterBook)
				{
					if (_filterBookBounds.Contains(e.X, e.Y))
						FilterBook();
					_clickFilterBook = false;
					this.Invalidate(_filterBookBounds);
					return;
				}
				else if (_clickRemoveBook)
				{
					if (_removeBookBounds.Contains(e.X, e.Y))
						RemoveBook();
					_clickRemoveBook = false;
					this.Invalidate(_removeBookBounds);
					return;
				}
				else if (_clickImportBook)
				{
					if (_importBookBounds.Contains(e.X, e.Y))
						ImportBook();
					_clickImportBook = false;
					this.Invalidate(_importBookBounds);
					return;
				}
				else if (_clickExportBook)
				{
					if (_exportBookBounds.Contains(e.X, e.Y))
						ExportBook();
					_clickExportBook = false;
					this.Invalidate(_exportBookBounds);
					return;
				}
				else if (_clickAddSensor)
				{
					if (_addSensorBounds.Contains(e.X, e.Y))
						NewBtnClick();
					_clickAddSensor = false;
					this.Invalidate(_addSensorBounds);
					return;
				}
				else if (_clickRemoveSensor)
				{
					if (_removeSensorBounds.Contains(e.X, e.Y))
						RemoveBtnClick();
					_clickRemoveSensor = false;
					this.Invalidate(_removeSensorBounds);
					return;
				}
				else if (_clickEditSensor)
				{
					if (_editSensorBounds.Contains(e.X, e.Y))
						EditBtnClick();
					_clickEditSensor = false;
					this.Invalidate(_editSensorBounds);
					return;
				}
			}
		}

		private void CloseBtnClick(System.Object sender,	System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Copies the chosen entry's connection fields into the caller's item, then closes with OK
		/// for whoever showed this form.
		/// </summary>
		private void SelectBtnClick(System.Object sender,	System.EventArgs e)
		{
			if (_addressView.RowSelected > -1)
			{
				// Index 5 is the hidden Id_Tag column, the key into the current book's Hashtable.
				string id = (string)_addressView.GetRow(_addressView.RowSelected)[5];
				AddressBookItem item = (AddressBookItem)((Hashtable)
					_addressBookInfo[_bookCombo.SelectedIndex])[id];

				// fill one item in the "default" address book with the data
				// from our selected item
				_item.Device = item.Device;
				_item.Type = item.Type;
				_item.SensorID = item.SensorID;
				// The type is compared against localized names. Serial copies port and baud,
				// Internet copies address and port, and Modem copies the phone number; any other
				// type copies none of these.
				if ( _item.Type == QUATEVOLanguage.QUATEVOStrings.STR("Serial") )
				{
					_item.COM_Port = item.COM_Port;
					_item.Baud = item.Baud;
				}
				else if ( _item.Type == QUATEVOLanguage.QUATEVOStrings.STR("Internet") )
				{
					_item.IP_Address = item.IP_Address;
					_item.IP_Port = item.IP_Port;
				}
				else if ( _item.Type == QUATEVOLanguage.QUATEVOStrings.STR("Modem") )
				{
					_item.PhoneNumber = item.PhoneNumber;
				}

				DialogResult = DialogResult.OK;
				Close();
			}
		}

		/// <summary>
		/// Seeds the dialog with a new item built from _item's toString text, with PhoneNumber set
		/// separately, so the dialog edits a separate object rather than _item.
		/// </summary>
		private void NewBtnClick()
		{
			CloseAddressDlg();

			_addressDlg = new AddressDlg(AddressDlg.Style.new_address);
			_addressDlg.Location = BaseGlobals.MultiAdjust(7, 28, true, true, true);
			_addressDlg.ComPorts = _comPorts;
			_addressDlg.BaudRates = _baudRates;
			_addressDlg.ConnectionTypes = _connectionTypes;
			_addressDlg.ButtonClicked += new AddressDlg.OkCancelEvent(AddressDlgAddButtonClicked);
			AddressBookItem item = new AddressBookItem(_item.toString());
			item.PhoneNumber = _item.PhoneNumber;
			_addressDlg.Item = item;
			base.CreatePopup( _addressDlg, QUATEVOLanguage.QUATEVOStrings.STR( "Add New Device" ), true );
		}

		/// <summary>
		/// Opening the list popup is turned into an edit of the selected row.
		/// </summary>
		private void AddressViewShowListPopup(ListViewItem item, Point loc, bool show)
		{
			if (show)
				EditBtnClick();
		}

		/// <summary>
		/// Unlike the add dialog, the edit dialog gets the stored item object itself;
		/// AddressDlgEditButtonClicked later replaces that entry with the dialog's Item.
		/// </summary>
		private void EditBtnClick()
		{
			if (_addressView.RowSelected > -1)
			{
				// find this device
				Hashtable bookInfo = (Hashtable)_addressBookInfo[_bookCombo.SelectedIndex];
				ArrayList rowItems = _addressView.GetRow(_addressView.RowSelected);
				AddressBookItem item = (AddressBookItem)bookInfo[(string)rowItems[5]];

				CloseAddressDlg();

				_addressDlg = new AddressDlg(AddressDlg.Style.edit_address);
				_addressDlg.Bounds = BaseGlobals.MultiAdjust(7, 28, 220, 240, true, true, true);
				_addressDlg.ComPorts = _comPorts;
				_addressDlg.BaudRates = _baudRates;
				_addressDlg.ConnectionTypes = _connectionTypes;
				_addressDlg.Item = item;
				_addressDlg.ButtonClicked += new AddressDlg.OkCancelEvent(AddressDlgEditButtonClicked);
				base.CreatePopup( _addressDlg, QUATEVOLanguage.QUATEVOStrings.STR( "Edit Device" ), true );
			}
		}

		/// <summary>
		/// Removes the selected device by its hidden Id_Tag from both the book's Hashtable and the
		/// view. The change reaches the registry only when the form closes.
		/// </summary>
		private void RemoveBtnClick()
		{
			if (_addressView.RowSelected > -1)
			{
				Hashtable bookInfo = (Hashtable)_addressBookInfo[_bookCombo.SelectedIndex];
				ArrayList rowItems = _addressView.GetRow(_addressView.RowSelected);
				bookInfo.Remove( (string)rowItems[5] );
				_addressView.RemoveRow(_addressView.RowSelected);

				RefreshButtons();

				// After RemoveRow the view may have no selection left, and Select is then
				// disabled.
				if (_addressView.RowSelected < 0)
				{
					_selectBtn.Enabled = false;
				}

			}

			_addressView.Refresh();
		}

		/// <summary>
		/// Opens the filter dialog preset with the current filter, showing an empty filter as
		/// "All".
		/// </summary>
		private void FilterBook()
		{
			CloseAddressDlg();

			_addressDlg = new AddressDlg(AddressDlg.Style.filter_book);
			_addressDlg.Location = BaseGlobals.MultiAdjust(28, 25, true, true, true);
			_addressDlg.ConnectionTypes = _connectionTypes;
			if (_typeFilter == "") _typeFilter = QUATEVOLanguage.QUATEVOStrings.STR("All");
			_addressDlg.Type = _typeFilter;
			_addressDlg.ButtonClicked += new AddressDlg.OkCancelEvent(AddressDlgFilterButtonClicked);
			base.CreatePopup( _addressDlg, QUATEVOLanguage.QUATEVOStrings.STR( "Filter Address Book" ), true );
		}

		/// <summary>
		/// After a Yes, the book's registry key is deleted at once, and its slot is removed from
		/// the names, contents and combo lists together so their indices stay aligned.
		/// </summary>
		private void RemoveBook()
		{
			MessageDlg msgDlg = new MessageDlg( QUATEVOLanguage.QUATEVOStrings.STR("The selected address book will be deleted. Continue?"),
				3, true, ActualBounds);
			msgDlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Continue?");
			msgDlg.Icon = this.Icon;

			if ( msgDlg.ShowDialog() == DialogResult.Yes )
			{
				_addressView.ClearAll();
				_addressView.Refresh();
				int ind = _bookCombo.SelectedIndex;
				BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
				reg.DeleteKey(0x80000001, "Software\\OBDELIN\\SSMAdvance\\AddressBooks\\" + (string)_addressBookNames[ind]);
				_addressBookInfo.RemoveAt(ind);
				_addressBookNames.RemoveAt(ind);
				_bookCombo.Items.RemoveAt(ind);
				// Index 1 is the first real book; with only the placeholder left, the selection is
				// not set here.
				if (_bookCombo.Items.Count > 1) _bookCombo.SelectedIndex = 1;
				RefreshButtons();
			}
		}

		/// <summary>
		/// Reads an .abf file holding one AddressBookItem string per line, the same format
		/// ExportBook writes and the registry stores. The lines go into a new book or, after
		/// confirmation, into the same-named book they replace.
		/// </summary>
		private void ImportBook()
		{
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			Form parentForm = this;
			OpenSaveDialog fileDlg = new OpenSaveDialog(
				ref parentForm,
				this.ActualLocation,
				true,
				true,
				false,
				QUATEVOLanguage.QUATEVOStrings.STR("Address Book Files (*.abf)|*.abf"));
			fileDlg.Title = QUATEVOLanguage.QUATEVOStrings.STR("Import Address Book");

			// The file dialog is preset with the folder remembered from the last import.
			string lastPath = reg.GetString(0x80000001, "Software\\OBDELIN\\SSMAdvance\\AddressBooks", "LastImportLocation");
			fileDlg.FileName = lastPath;

			if (fileDlg.ShowDialog() == DialogResult.OK)
			{
				string fileName = fileDlg.FileName;
				// Splits the chosen path into folder and bare name. For example,
				// "C:\books\Field.abf" gives lastPath "C:\books\" and book name "Field". The name
				// must contain a dot after the last separator, or Substring throws.
				int pathEnd = fileName.LastIndexOf(Path.DirectorySeparatorChar) + 1;
				lastPath = fileName.Substring(0, pathEnd);
				int nameStart = pathEnd;
				int nameEnd = fileName.LastIndexOf(".") - nameStart;
				fileName = fileName.Substring(nameStart, nameEnd);
				reg.SetString(0x80000001, "Software\\OBDELIN\\SSMAdvance\\AddressBooks", "LastImportLocation", lastPath);

				// search combobox items for the name already existing
				bool bookAlreadyExists = false;
				int replaceIndex = -1;
				// Names are compared exactly against every combo item, placeholder included.
				// Declining the replace prompt returns before any list changes.
				for (int i = 0; i < _bookCombo.Items.Count; i++)
				{
					if ( ((string)_bookCombo.Items[i]).Equals(fileName) )
					{
						MessageDlg msgDlg = new MessageDlg( QUATEVOLanguage.QUATEVOStrings.STR("Replace the existing address book named: ") + fileName,
							3, true, ActualBounds);
						msgDlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Replace?");
						msgDlg.Icon = this.Icon;

						if ( msgDlg.ShowDialog() != DialogResult.Yes )
						{
							return;
						}
						else
						{
							bookAlreadyExists = true;
							replaceIndex = i;
							break;
						}
					}
				}
				// clear an address book and tell combo that we're still using it
				Hashtable addressBook = null;
				if (bookAlreadyExists)
				{
					addressBook = (Hashtable)_addressBookInfo[replaceIndex];
				}
				else
				{
					addressBook = new Hashtable();
					_addressBookInfo.Add(addressBook);
					_addressBookNames.Add(fileName);
					replaceIndex = _bookCombo.Items.Add(fileName);
				}

				StreamReader sr;
				try
				{
					// A new book is already added before the file is opened, so a failed open
					// leaves it empty. A replaced book is cleared only once the file is open.
					sr = new StreamReader(fileDlg.FileName);
					if (bookAlreadyExists) addressBook.Clear();
				}
				catch
				{
					MessageDlg msgDlg = new MessageDlg( QUATEVOLanguage.QUATEVOStrings.STR("Unable to open address book!"),
						4, true, ActualBounds);
					msgDlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Cannot open!");
					msgDlg.Icon = this.Icon;
					msgDlg.ShowDialog();
					return;
				}

				string line;
				while ((line = sr.ReadLine()) != null)
				{
					// A duplicate Id_Tag in the file is made unique by raising _idx, as when
					// loading from the registry.
					AddressBookItem item = new AddressBookItem(line);
					while (addressBook.ContainsKey(item.Id_Tag)) item._idx++;
					addressBook.Add(item.Id_Tag, item);
				}
				sr.Close();
				// Selecting the imported book fills the view through
				// BookComboSelectedIndexChanged, which is called directly if already selected.
				if (_bookCombo.SelectedIndex == replaceIndex)
					BookComboSelectedIndexChanged(_bookCombo, EventArgs.Empty);
				else
					_bookCombo.SelectedIndex = replaceIndex;
			}
		}

		/// <summary>
		/// Writes the selected book as one toString line per entry. Books at index 0, or no
		/// selection, get a prompt instead.
		/// </summary>
		private void ExportBook()
		{
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			// Don't even bother if there's no data in the list; don't export the top
			// line anyway.
			if ( _bookCombo.SelectedIndex < 1 )
			{
				MessageDlg msgDlg = new MessageDlg( QUATEVOLanguage.QUATEVOStrings.STR("Select Book"),
					1, true, ActualBounds);
				msgDlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Select...");
				msgDlg.Icon = this.Icon;
				msgDlg.ShowDialog();
				return;
			}
			Form parentForm = this;
			OpenSaveDialog fileDlg = new OpenSaveDialog(
				ref parentForm,
				this.ActualLocation,
				true,
				true,
				false,
				QUATEVOLanguage.QUATEVOStrings.STR("Address Book Files (*.abf)|*.abf"));
			fileDlg.FileName = (string)_bookCombo.Items[_bookCombo.SelectedIndex] + ".abf";
			fileDlg.Title = QUATEVOLanguage.QUATEVOStrings.STR("Export Address Book");

			string lastPath = reg.GetString(0x80000001, "Software\\OBDELIN\\SSMAdvance\\AddressBooks", "LastExportLocation");
			fileDlg.FileName = lastPath;

			if (fileDlg.ShowDialog() == DialogResult.OK)
			{
				StreamWriter sw;
				try
				{
					sw = new StreamWriter(fileDlg.FileName, false);
				}
				catch
				{
					MessageDlg msgDlg = new MessageDlg( QUATEVOLanguage.QUATEVOStrings.STR("Unable to open address book!"),
						4, true, ActualBounds);
					msgDlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Cannot open!");
					msgDlg.Icon = this.Icon;
					msgDlg.ShowDialog();
					return;
				}

				// Hashtable enumeration order is not defined, so the lines may come out in any
				// order.
				foreach (DictionaryEntry entry in (Hashtable)_addressBookInfo[_bookCombo.SelectedIndex])
				{
					AddressBookItem item = (AddressBookItem)entry.Value;
					sw.WriteLine(item.toString());
				}
				sw.Close();
				// Unlike the import location, the stored export folder has no trailing separator.
				lastPath = fileDlg.FileName.Substring(0,fileDlg.FileName.LastIndexOf(Path.DirectorySeparatorChar));
				reg.SetString(0x80000001, "Software\\OBDELIN\\SSMAdvance\\AddressBooks", "LastExportLocation", lastPath);
			}
		}

		/// <summary>
		/// Select is enabled only when a row is selected and no connection is active. The icon
		/// areas are repainted so Remove and Edit Sensor follow the selection.
		/// </summary>
		private void AddressViewRowClick(object sender, int column, int row, ArrayList details)
		{
			if ((_addressView.RowSelected > -1) && !_connected)
			{
				_selectBtn.Enabled = true;
				_selectBtn.Refresh();
			}
			else
			{
				_selectBtn.Enabled = false;
				_selectBtn.Refresh();
			}
			RefreshButtons();
		}

		/// <summary>
		/// Writes the full state under the AddressBooks key: ActiveBook, TypeFilter, and a BookN
		/// value naming combo item N for each N from 1. Under a subkey per book it writes one
		/// entryN value per device, numbered from 0.
		/// </summary>
		private void StoreAddressBooks()
		{
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			reg.SetInt(0x80000001, "Software\\OBDELIN\\SSMAdvance\\AddressBooks", "ActiveBook", _bookCombo.SelectedIndex);
			reg.SetString(0x80000001, "Software\\OBDELIN\\SSMAdvance\\AddressBooks", "TypeFilter", _typeFilter);

			// store address books under books that act like "folders"
			// for lack of a better idea
			int bookNum = 0;
			// Starting at 1 skips the placeholder, so BookN and combo index N share a number,
			// which RetrieveAddressBooks relies on when it restores ActiveBook.
			for (int i = 1; i < _bookCombo.Items.Count; i++)
			{
				reg.SetString(0x80000001, "Software\\OBDELIN\\SSMAdvance\\AddressBooks", "Book" + i.ToString(),
					(string)_bookCombo.Items[i]);

				// itemNum counts the entries written, so after the loop it names the first slot to
				// clear.
				int itemNum = 0;
				foreach (DictionaryEntry entry in (Hashtable)_addressBookInfo[i])
				{
					// put them all on the HKEY_CURRENT_USER registry root
					string val = ((AddressBookItem)entry.Value).toString();
					reg.SetString(0x80000001, "Software\\OBDELIN\\SSMAdvance\\AddressBooks\\" + (string)_bookCombo.Items[i],
						"entry" + itemNum.ToString(), val);
					itemNum++;
				}

				// delete any leftover entries from previous writes
				while (reg.DeleteValue(0x80000001, "Software\\OBDELIN\\SSMAdvance\\AddressBooks\\" +
					(string)_bookCombo.Items[i], "entry" + itemNum.ToString()) == 0)
				{
					// For example, a book stored with 5 entries that now holds 3 writes entry0 to
					// entry2. It then deletes entry3 and entry4, and stops when deleting entry5
					// does not return 0.
					itemNum++;
				}

				bookNum = i;
			}

			// bookNum is the last book index written, or 0 when only the placeholder exists. With
			// two books, deletion starts at Book3; with none, it starts at Book1 and removes every
			// stored name.
			bookNum++;
			while (reg.DeleteValue(0x80000001, "Software\\OBDELIN\\SSMAdvance\\AddressBooks", "Book" + bookNum.ToString()) ==
				 0)
			{
				bookNum++;
			}
		}

		/// <summary>
		/// Builds the three parallel lists, placing a placeholder at index 0 of each before reading
		/// Book1, Book2 and so on. The combo items are appended, not cleared, so this must run only
		/// once per form.
		/// </summary>
		private void RetrieveAddressBooks()
		{
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			_addressBookNames = new ArrayList();
			_addressBookNames.Add(QUATEVOLanguage.QUATEVOStrings.STR("New"));

			_bookCombo.Items.Add( QUATEVOLanguage.QUATEVOStrings.STR("<< New Book >>") );
			_addressBookInfo = new ArrayList();
			_addressBookInfo.Add(new ArrayList());

			// get type filter
			_typeFilter = reg.GetString(0x80000001, "Software\\OBDELIN\\SSMAdvance\\AddressBooks", "TypeFilter");
			// A missing value, or any filter other than the localized Serial, Modem or Internet,
			// falls back to "All".
			if (_typeFilter == null) _typeFilter = QUATEVOLanguage.QUATEVOStrings.STR("All");
			if ( ( _typeFilter != QUATEVOLanguage.QUATEVOStrings.STR("Serial") ) &&
				 ( _typeFilter != QUATEVOLanguage.QUATEVOStrings.STR("Modem") ) &&
				 ( _typeFilter != QUATEVOLanguage.QUATEVOStrings.STR("Internet") ) )
					_typeFilter = QUATEVOLanguage.QUATEVOStrings.STR("All");

			// get books
			int bookNum = 0;
			while(true)
			{
				bookNum++;
				string bookName = reg.GetString(0x80000001, "Software\\OBDELIN\\SSMAdvance\\AddressBooks", "Book" +
					 bookNum.ToString());

				// The first name read as an empty string ends the list, so book numbers must run
				// unbroken from 1, as StoreAddressBooks writes them.
				if (bookName.Equals("")) break;

				_bookCombo.Items.Add( bookName );
				_addressBookNames.Add( bookName );

				// get the Hashtable for this book
				RetrieveAddressBookInfo(bookName);
			}

			// get the active book number, that way when this form is added
			// a new entry the new entry book will be selected instead of
			// the "default" book
			int activeBook = reg.GetInt(0x80000001, "Software\\OBDELIN\\SSMAdvance\\AddressBooks", "ActiveBook");
			// Setting the index fires BookComboSelectedIndexChanged, which fills the view, and
			// _prevSelection is set so a cancelled new-book dialog returns here. A stored value of
			// 0 or less leaves no book selected.
			if (activeBook > 0)
			{
				_bookCombo.SelectedIndex = activeBook;
				_prevSelection = activeBook;
			}

			// With only the placeholder present, a "Default Book" is created and selected.
			if (_bookCombo.Items.Count == 1)
				CreateDefaultBook();

			_addressView.Refresh();
			RefreshButtons();
		}

		/// <summary>
		/// Appends this book's Hashtable to _addressBookInfo, so it must be called in the same
		/// order the names are added to the combo.
		/// </summary>
		private void RetrieveAddressBookInfo(string bookName)
		{
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			Hashtable addressBook = new Hashtable();
			_addressBookInfo.Add(addressBook);

			int entryNum = 0;
			while(true)
			{
				string entry = reg.GetString(0x80000001, "Software\\OBDELIN\\SSMAdvance\\AddressBooks\\" + bookName,
				 "entry" + entryNum.ToString());

				// entry0, entry1 and so on are read until the first empty string, so a gap in the
				// numbering hides the later entries.
				if (entry.Equals(""))
					break;

				// A duplicate Id_Tag is made unique by raising _idx until the key is free.
				AddressBookItem item = new AddressBookItem(entry);
				while (addressBook.ContainsKey(item.Id_Tag)) item._idx++;
				addressBook.Add(item.Id_Tag, item);
				entryNum ++;
			}
		}

		/// <summary>
		/// Index 0 opens the new-book dialog instead of showing a book; its OK and Cancel paths set
		/// the index again, which calls this method once more. Any real book clears and refills the
		/// view, and -1 does neither.
		/// </summary>
		private void BookComboSelectedIndexChanged(Object sender, System.EventArgs e)
		{
			if (_bookCombo.SelectedIndex == 0)
			{
				CloseAddressDlg();

				_addressDlg = new AddressDlg(AddressDlg.Style.new_book);
				_addressDlg.Location = BaseGlobals.MultiAdjust(30, 25, true, true, true);
				_addressDlg.ButtonClicked += new AddressDlg.OkCancelEvent(AddressDlgNewBookClicked);
				_addressDlg.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(AddressDlgDlgBoxEventNotice);
				base.CreatePopup( _addressDlg, QUATEVOLanguage.QUATEVOStrings.STR("Serial Connection"), true );
			}
			else if (_bookCombo.SelectedIndex > 0)
			{
				_addressView.ClearAll();
				UpdateAddressView();
			}

			RefreshButtons();
			// Every switch drops the row selection, so Edit and Remove Sensor draw disabled for
			// the new book.
			_addressView.RowSelected = -1;
			_addressView.Refresh();
		}

		/// <summary>
		/// Builds a row for each entry of the selected book, passing the type filter to
		/// GetListItem; a null result adds no row in AddItemToList.
		/// </summary>
		private void UpdateAddressView()
		{
			foreach (DictionaryEntry entry in (Hashtable)_addressBookInfo[_bookCombo.SelectedIndex])
			{
				AddressBookItem item = (AddressBookItem)entry.Value;
				if (_typeFilter == "") _typeFilter = QUATEVOLanguage.QUATEVOStrings.STR("All");
				ListViewItem lvitem = item.GetListItem(_typeFilter);
				AddItemToList(lvitem);
			}
		}

		/// <summary>
		/// Maps the item's six subitems into column positions by title, so the row follows the
		/// view's column order. A null item adds nothing.
		/// </summary>
		private void AddItemToList(ListViewItem lvi_item)
		{
			if (lvi_item != null)
			{
				string[] strItem = new string[_addressView.Columns.Length];

				for (int i = 0; i < strItem.Length; i++)
				{
					if (_addressView.Columns[i]._title == QUATEVOLanguage.QUATEVOStrings.STR("Device ID"))
						strItem[i] = lvi_item.SubItems[0].Text;
					else if (_addressView.Columns[i]._title == QUATEVOLanguage.QUATEVOStrings.STR("Description"))
						strItem[i] = lvi_item.SubItems[1].Text;
					else if (_addressView.Columns[i]._title == QUATEVOLanguage.QUATEVOStrings.STR("Device"))
						strItem[i] = lvi_item.SubItems[2].Text;
					else if (_addressView.Columns[i]._title == QUATEVOLanguage.QUATEVOStrings.STR("Connection"))
						strItem[i] = lvi_item.SubItems[3].Text;
					else if (_addressView.Columns[i]._title == QUATEVOLanguage.QUATEVOStrings.STR("Serial #"))
						strItem[i] = lvi_item.SubItems[4].Text;
					else if (_addressView.Columns[i]._title == "")
						strItem[i] = lvi_item.SubItems[5].Text;	// ID
				}

				_addressView.AddRow(strItem);
			}
		}

		/// <summary>
		/// Records the index shown when the combo is pressed, which a cancelled or blank new book
		/// returns to.
		/// </summary>
		private void BookCombo_MouseDown(Object sender, MouseEventArgs e)
		{
			_prevSelection = _bookCombo.SelectedIndex;
		}

		/// <summary>
		/// Rebuilds the menu each time it opens. Add is always present, and Edit and Remove appear
		/// only when _onItem is set; each item calls the same method as the matching icon.
		/// </summary>
		private void ContextMenuPopup(object sender, EventArgs e)
		{
			_contextMenu.MenuItems.Clear();

			_cmenuAdd = new MenuItem();
			_cmenuAdd.Text = "&" + QUATEVOLanguage.QUATEVOStrings.STR("Add");
			_cmenuAdd.Enabled = true;
			_cmenuAdd.Click += new EventHandler(ContextMenuAddClick);
			_contextMenu.MenuItems.Add(_cmenuAdd);
			if (_onItem)
			{
				_cmenuEdit = new MenuItem();
				_cmenuEdit.Text = "&" + QUATEVOLanguage.QUATEVOStrings.STR("Edit");
				_cmenuEdit.Enabled = true;
				_cmenuEdit.Click += new EventHandler(ContextMenuEditClick);
				_contextMenu.MenuItems.Add(_cmenuEdit);
				_cmenuRemove = new MenuItem();
				_cmenuRemove.Text = "&" + QUATEVOLanguage.QUATEVOStrings.STR("Remove");
				_cmenuRemove.Enabled = true;
				_cmenuRemove.Click += new EventHandler(ContextMenuRemoveClick);
				_contextMenu.MenuItems.Add(_cmenuRemove);
			}
		}

		private void ContextMenuEditClick(object sender, System.EventArgs e)
		{
			EditBtnClick();
		}

		private void ContextMenuAddClick(object sender, System.EventArgs e)
		{
			NewBtnClick();
		}

		private void ContextMenuRemoveClick(object sender, System.EventArgs e)
		{
			RemoveBtnClick();
		}

		/// <summary>
		/// Attaches the menu to the form and builds its items for this click right away.
		/// </summary>
		private void AddressViewItemRightClick(ListViewItem item, Point loc, bool onItem)
		{
			ContextMenu = _contextMenu;
			_onItem = onItem;
			ContextMenuPopup(_addressView, null);
		}

		/// <summary>
		/// Invalidates the areas around the book icons along the top and the sensor icons at the
		/// bottom, so OnPaint redraws their enabled and pressed states.
		/// </summary>
		private void RefreshButtons()
		{
			Invalidate(BaseGlobals.MultiAdjust(150, 10, 80, 20, true, true, true));
			Invalidate(BaseGlobals.MultiAdjust(8, 206, 60, 20, true, true, true));
		}

		/// <summary>
		/// Adds a "Default Book" to all three lists at the next index and selects it, which
		/// refreshes the view through SelectedIndexChanged.
		/// </summary>
		public void CreateDefaultBook()
		{
			int ind = _bookCombo.Items.Add( QUATEVOLanguage.QUATEVOStrings.STR( "Default Book" ) );
			_addressBookNames.Add(QUATEVOLanguage.QUATEVOStrings.STR("Default Book"));
			_addressBookInfo.Add(new Hashtable());
			_bookCombo.SelectedIndex = ind;
		}

		/// <summary>
		/// Closes the last dialog along with its popup. Every opener calls this first, so only one
		/// AddressDlg is shown at a time.
		/// </summary>
		private void CloseAddressDlg()
		{
			if (_addressDlg != null)
			{
				_addressDlg.Close();
				this.BaseFormPopup.Close();
			}
		}

		private void AddressDlgDlgBoxEventNotice(object sender, BaseDlgBox.DlgBoxResult result)
		{
			// Check for a cancel clicked from the new book dialog, and
			// set the book dropdown back to the previous selection.
			if ((result == BaseDlgBox.DlgBoxResult.Cancel) && (((AddressDlg)sender).DlgStyle == AddressDlg.Style.new_book))
			{
				_bookCombo.SelectedIndex = _prevSelection;
			}
		}
	}

}
