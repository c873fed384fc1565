using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrabeRex;
using LorvoRa;
using QUATEVOProtocol;
using StandIns;
using WxCommunication;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace QUATEVOTests
{
	/// <summary>
	/// Connecting from the Communication screen as its Connect button does, with the settings the
	/// screen reads from the registry.
	/// </summary>
	public class CommunicationTests : ProgramTest
	{
		/// <summary>
		/// Registry key under HKEY_CURRENT_USER that holds the screen's settings; its Network,
		/// Serial and Modem subkeys keep each line's own values.
		/// </summary>
		private const string COMM = "Software\\OBDELIN\\SSMAdvance\\COMM";
		private readonly List<SensorStandIn> _sensors = new List<SensorStandIn>();
		/// <summary>
		/// The one screen a test uses; OpenScreen reuses it until it is disposed, so popups and the
		/// advanced form persist between calls.
		/// </summary>
		private CommunicationForm _screen;

		/// <summary>
		/// The order matters: the screen disconnects while it still exists, and base.Dispose runs
		/// last because it closes the driver's port and restores the driver's state.
		/// </summary>
		public override void Dispose()
		{
			if (_screen != null)
			{
				// The button toggles, as the first test shows, so it is only pressed when the
				// screen is not already disconnected; on a disconnected screen it would start a
				// connection.
				if (_screen.CommState != CommStatus.Disconnected)
					_screen.ConnectBtnClick(null, EventArgs.Empty);
				((Timer)User.Get(_screen, "_statusTimer")).Dispose();
				((Form)User.Get(_screen, "_advancedSettingsForm"))?.Dispose();
				_screen.Dispose();
			}
			// The stand-ins' sensors stop (their ports stay open, with no one calling).
			foreach (SensorStandIn sensor in _sensors)
				((QUATEVOSimulator)User.Get(sensor, "_sensor")).Stop();
			// Clearing the mapping keeps a later test from reaching this test's pseudo-terminal as
			// COM9.
			Environment.SetEnvironmentVariable("WXCOMM_COM9", null);
			base.Dispose();
		}

		/// <summary>
		/// Writes a default sensor config with the given serial number and multidrop ID to a new
		/// temporary .vsf; the base class deletes that file.
		/// </summary>
		private string VirtualSensorFile(string serialNumber, string id = "0000")
		{
			string file = TempFile(".vsf");
			SS200SensorConfig config = new SS200SensorConfig();
			config._serialNum = serialNumber;
			config._multidropID = id;
			config.SaveConfigToFile(file);
			return file;
		}

		/// <summary>
		/// A sensor of that serial number and ID on a line: behind a free local TCP port, dialled
		/// first when a modem, and on COM9 when a pseudo-terminal is linked to it.
		/// </summary>
		private SensorStandIn Sensor(string serialNumber, string id = "0000", bool modem = false, bool com9 = false)
		{
			SensorStandIn sensor = new SensorStandIn(VirtualSensorFile(serialNumber, id), 0, modem);
			_sensors.Add(sensor);
			new BaseRegistry(BaseGlobals.FullFramework).SetString(BaseRegistry.HKEY_CURRENT_USER, COMM + "\\Network", "PortNumber", sensor.Port.ToString());
			if (com9)
				Environment.SetEnvironmentVariable("WXCOMM_COM9", sensor.LinkPseudoTerminal());
			return sensor;
		}

		/// <summary>
		/// The test's Communication screen, shown again with the settings read anew, as CommJob does.
		/// </summary>
		private CommunicationForm OpenScreen(string connectionType, string key, string name, string value, string sensorConfig = "Isolated")
		{
			// Three writes are made before UpdateSettings: line type, sensor config and one
			// setting the caller names; OnTheInternet, for example, writes Internet, Isolated and
			// Network\IPAddress=127.0.0.1.
			BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
			registry.SetString(BaseRegistry.HKEY_CURRENT_USER, COMM, "ConnectionType", connectionType);
			registry.SetString(BaseRegistry.HKEY_CURRENT_USER, COMM, "SensorConfig", sensorConfig);
			registry.SetString(BaseRegistry.HKEY_CURRENT_USER, key, name, value);
			// A new screen is built only once per test, or after it has been disposed.
			if (_screen == null || _screen.IsDisposed)
			{
				Form parent = new Form();
				_screen = new CommunicationForm(ref parent, new System.Drawing.Point(0, 0), false, false, false);
				// CommJob builds it at start; its status timer sets the status icon before it shows.
				User.Until(() => QUATEVODriver._commInfoStruct._statusIcon != null);
			}
			_screen.Show();
			// Runs after the registry writes above, so it reads the values this call has just set.
			_screen.UpdateSettings();
			// Its tabs, once drawn, set the line's type.
			_screen.Refresh();
			return _screen;
		}

		private CommunicationForm OnTheInternet(string sensorConfig = "Isolated")
		{
			return OpenScreen("Internet", COMM + "\\Network", "IPAddress", "127.0.0.1", sensorConfig);
		}

		/// <summary>
		/// Runs the screen's messages until the connection settles in a state other than Connecting.
		/// </summary>
		private static void Settle(CommunicationForm form)
		{
			// Connecting can finish asynchronously, so any assertion on the outcome must wait for
			// this.
			User.Until(() => form.CommState != CommStatus.Connecting);
		}

		private static void Connected(CommunicationForm form, string serialNumber, CommType type)
		{
			Assert.Equal(CommStatus.Connected, form.CommState);
			// The driver's serial is trimmed so that padding around it does not fail the
			// comparison.
			Assert.Equal(serialNumber, QUATEVODriver.Serial.Trim());
			Assert.Equal(type, QUATEVODriver.SettingsStruct._portType);
		}

		/// <summary>
		/// Connect, as its button, answering each message box Yes (OK); gives their texts.
		/// </summary>
		private static List<string> Connect(CommunicationForm form)
		{
			// Every message box is answered Yes and its text collected, and Settle then waits for
			// the attempt to finish.
			List<string> said = User.Answering(true, () => form.ConnectBtnClick(null, EventArgs.Empty));
			Settle(form);
			return said;
		}

		/// <summary>
		/// Connect, as its button, where it fails: the screen ends disconnected; gives the last
		/// status its connection popup showed.
		/// </summary>
		private static object FailingConnect(CommunicationForm form, string popup)
		{
			// The popup is taken from the screen's field while the attempt is running; the
			// _statusStr read from it after settling is the last status it showed.
			form.ConnectBtnClick(null, EventArgs.Empty);
			object shown = User.Get(form, popup);
			Settle(form);
			Assert.Equal(CommStatus.Disconnected, form.CommState);
			return User.Get(shown, "_statusStr");
		}

		[Fact]
		public void VirtualSensorFileConnectsGivesItsSerialNumberShowsTheConnectionAndDisconnects()
		{
			// No Settle is needed here: the virtual line is already connected when the click
			// returns.
			CommunicationForm form = OpenScreen("Simulator", "Software\\OBDELIN\\SSMAdvance\\Simulator", "RecentSimulation", VirtualSensorFile("VIRT-0001"));
			form.ConnectBtnClick(null, EventArgs.Empty);
			Connected(form, "VIRT-0001", CommType.Virtual);

			// The shortcut icon opens the connection info; the log is written as the error log
			// icon writes it before it calls for Notepad.
			CommStatusDlg info = null;
			// The tapped area is the shortcut icon. The handler keeps the popup's CommStatusDlg
			// and closes the popup so that the tap returns.
			User.Operating(f => { if (f is PopupForm) { info = (CommStatusDlg)((PopupForm)f)._control; f.Close(); } }, () => User.Tap(form, new Rectangle(210, 272, 20, 22)));
			Assert.Equal("connected", User.Get(info, "_statusStr"));
			// BuildErrorLog writes to the working folder, so the file is registered for deletion
			// at the end of the test.
			_files.Add("ss200errors.log");
			info.BuildErrorLog();
			Assert.Contains("CONNECTION ESTABLISHED", File.ReadAllText("ss200errors.log"));

			// A second click on the connected screen disconnects it and closes the driver.
			form.ConnectBtnClick(null, EventArgs.Empty);
			Assert.Equal(CommStatus.Disconnected, form.CommState);
			Assert.False(QUATEVODriver.IsOpen);
		}

		[Fact]
		public void ConnectionInfoWhileDisconnectedSaysSoAndOpensNothing()
		{
			CommunicationForm form = OnTheInternet();
			// The same icon tapped while disconnected shows a single message box and opens no
			// dialog.
			Assert.Equal(new[] { "You are disconnected" }, User.Answering(true, () => User.Tap(form, new Rectangle(210, 272, 20, 22))));
			Assert.Null(User.Get(form, "_commStatusDlg"));
		}

		[Fact]
		public void MissingVirtualSensorFileIsMadeExtendedOnAskingThenConnects()
		{
			// Only a name is made here; the file itself does not exist yet.
			string file = TempFile(".vsf");
			CommunicationForm form = OpenScreen("Simulator", "Software\\OBDELIN\\SSMAdvance\\Simulator", "RecentSimulation", file);
			List<string> said = Connect(form);
			// The first message is the prompt. Answering Yes creates the file as an extended
			// simulator, and the connection then goes ahead.
			Assert.Equal("File does not exist. Open new file?", said[0]);
			Assert.Contains("FirmwareVersion=SimulatorEx", File.ReadAllLines(file));
			Assert.Equal(CommStatus.Connected, form.CommState);
		}

		[Fact]
		public void VirtualSensorWithoutAFileIsRefused()
		{
			// An empty RecentSimulation path is refused with a message box, before anything is
			// opened.
			CommunicationForm form = OpenScreen("Simulator", "Software\\OBDELIN\\SSMAdvance\\Simulator", "RecentSimulation", "");
			Assert.Equal(new[] { "Please provide a virtual sensor file." }, Connect(form));
			Assert.Equal(CommStatus.Disconnected, form.CommState);
		}

		[Fact]
		public void SimulatorOptionsKeepATrackerLogInTheFileAndRefuseOneWithoutItsHeader()
		{
			string vsf = VirtualSensorFile("VIRT-0004");
			string bad = TempFile(".txt"), log = TempFile(".txt");
			// Without the header lines that the second file carries, this file should be refused.
			File.WriteAllText(bad, "no header\n");
			File.WriteAllText(log, "----------\n\nSerial Number\nLocation\nDescription\n\n----------\n\n\n----------\n");
			CommunicationForm form = OpenScreen("Simulator", "Software\\OBDELIN\\SSMAdvance\\Simulator", "RecentSimulation", vsf);
			// Counted first, so the assertions show that the file gains no line while its last
			// line becomes the tracker setting.
			int lines = File.ReadAllLines(vsf).Length;
			string title = null;
			// Options... (its file): a file without a tracker log header, then one with it.
			List<string> said = User.Answering(true, () => User.Call(form, "AdvancedBtnClick", null, EventArgs.Empty), delegate (Form f)
			{
				// Each path is set and OK is pressed: the bad file brings one message, answered
				// Yes, and the dialog stays open; the log file is then accepted.
				if (f is SimulatorOptionsForm)
					foreach (string file in new[] { bad, log })
					{
						title = f.Text;
						((BrowseCtrl)User.Get(f, "_fileBrowser")).FilePath = file;
						User.Click(f, "_okBtn");
					}
			});
			Assert.Equal("Options... (" + Path.GetFileName(vsf) + ")", title);
			Assert.Equal(new[] { "Invalid tracker file!" }, said);
			Assert.Equal(lines, File.ReadAllLines(vsf).Length);
			Assert.Equal("Simulator.TrackerLogFile=" + log, File.ReadAllLines(vsf).Last());
		}

		[Fact]
		public void SerialConnectsOverAPseudoTerminalToTheSensor()
		{
			Sensor("SER-0005", com9: true);
			// Only the baud rate is set in the registry; the port comes from the combo below.
			CommunicationForm form = OpenScreen("Serial", COMM + "\\Serial", "Baud", "AutoDetect");
			((Control)User.Get(form, "_portCombo")).Text = "COM9";
			Connect(form);
			Connected(form, "SER-0005", CommType.Serial);
		}

		[Fact]
		public void SerialPortNotNamedComIsRefused()
		{
			CommunicationForm form = OpenScreen("Serial", COMM + "\\Serial", "Baud", "AutoDetect");
			((Control)User.Get(form, "_portCombo")).Text = "ttyS0";
			Assert.Equal(new[] { "Invalid COM port!" }, Connect(form));
			Assert.Equal(CommStatus.Disconnected, form.CommState);
			Assert.False(QUATEVODriver.IsOpen);
		}

		[Fact]
		public void InternetConnectsToTheSensorBehindALocalTcpPortWhoseFirmwareTheCheckAccepts()
		{
			Sensor("NET-0002");
			CommunicationForm form = OnTheInternet();
			// With nothing to install, an upgrade asked for on the command line is done.
			QUATEVODriver.AutoUpgrade = 1;
			Connect(form);
			Connected(form, "NET-0002", CommType.Network);
			// The value 1 set before connecting has become 3, which is the driver's value once the
			// upgrade is done.
			Assert.Equal(3, QUATEVODriver.AutoUpgrade);
		}

		[Fact]
		public void InternetWithoutAnAddressIsRefused()
		{
			CommunicationForm form = OpenScreen("Internet", COMM + "\\Network", "IPAddress", "");
			// No message box is expected; the failure shows only in the driver's LastError.
			form.ConnectBtnClick(null, EventArgs.Empty);
			Settle(form);
			Assert.Equal(CommStatus.Disconnected, form.CommState);
			Assert.Equal((int)WxError.NETWORKPORT_ERROR, QUATEVODriver.LastError);
			Assert.False(QUATEVODriver.IsOpen);
		}

		[Fact]
		public void MultidropByIdConnectsToTheSensorOfThatId()
		{
			Sensor("MD-0006", "0042");
			// DeviceID must be written before OnTheInternet, whose UpdateSettings reads it, and
			// "UseID" makes the line address the sensor by that ID.
			new BaseRegistry(BaseGlobals.FullFramework).SetString(BaseRegistry.HKEY_CURRENT_USER, COMM, "DeviceID", "0042");
			CommunicationForm form = OnTheInternet("UseID");
			Connect(form);
			Connected(form, "MD-0006", CommType.Network);
			Assert.Equal(TargetNetwork.Multidrop, QUATEVODriver.SettingsStruct._targetNet);
		}

		[Fact]
		public void MultidropByAnIdNoSensorHasFailsToConnect()
		{
			Sensor("MD-0010", "0042");
			new BaseRegistry(BaseGlobals.FullFramework).SetString(BaseRegistry.HKEY_CURRENT_USER, COMM, "DeviceID", "0041");
			CommunicationForm form = OnTheInternet("UseID");
			Assert.Equal("Connection failed!", FailingConnect(form, "_internetPopup"));
			Assert.False(QUATEVODriver.IsOpen);
		}

		[Fact]
		public void MultidropAutoDetectListsTheSensorsAndConnectsToThePickedOneButNotToNone()
		{
			Sensor("MD-0007", "0043");
			CommunicationForm form = OnTheInternet("AutoDetect");
			List<string> said = User.Answering(true, () => form.ConnectBtnClick(null, EventArgs.Empty), delegate (Form f)
			{
				if (f is PopupForm)
				{
					AutoDiscoveryDlg found = (AutoDiscoveryDlg)((PopupForm)f)._control;
					ListView list = (ListView)User.Get(found, "_sensorList");
					User.Click(found, "_okButton");
					User.Until(() => list.Items.Count > 0);
					list.Items[0].Selected = true;
					User.Click(found, "_okButton");
				}
			});
			Settle(form);
			Assert.Equal(new[] { "Select a sensor" }, said);
			Connected(form, "MD-0007", CommType.Network);
			// The screen is enabled again once the discovery dialog has closed.
			Assert.True(form.Enabled);
			Assert.Equal("0043", QUATEVODriver.MultidropID);
		}

		[Fact]
		public void ModemDialsTheSensorOnAPseudoTerminalAndConnects()
		{
			Sensor("MDM-0008", modem: true, com9: true);
			CommunicationForm form = OpenScreen("Modem", COMM + "\\Modem", "PhoneNumber", "5551234");
			((Control)User.Get(form, "_phonePortCombo")).Text = "COM9";
			Connect(form);
			Connected(form, "MDM-0008", CommType.Modem);
		}

		[Fact]
		public void ModemOnAPortThatIsNotThereSaysSo()
		{
			CommunicationForm form = OpenScreen("Modem", COMM + "\\Modem", "PhoneNumber", "5551234");
			((Control)User.Get(form, "_phonePortCombo")).Text = "COM98";
			Assert.Equal("Port: COM98 not available", FailingConnect(form, "_modemPopup"));
		}

		/// <summary>
		/// The Internet line's advanced settings, from its button, with 2500 ms typed as the added delay.
		/// </summary>
		private SerialSettingsForm AdvancedWithADelayTyped()
		{
			// OnTheInternet sets _screen, and the button stores the new form in the screen's
			// _advancedSettingsForm.
			User.Call(OnTheInternet(), "AdvancedBtnClick", null, EventArgs.Empty);
			SerialSettingsForm advanced = (SerialSettingsForm)User.Get(_screen, "_advancedSettingsForm");
			((IncDecBox)User.Get(advanced, "_delayTextBoxNetwork")).InputString = "2500";
			return advanced;
		}

		[Fact]
		public void AdvancedSettingsOkAreKeptAndUsedForTheirOwnLineOnly()
		{
			SerialSettingsForm advanced = AdvancedWithADelayTyped();
			CommunicationForm form = _screen;
			// OK hides the form and saves AddedDelay under Network, which GetCommFormSettings then
			// reads back as the 2500 ms receive timeout.
			User.Call(advanced, "ButtonsClick", OKUndoCancel.OKUndoCancelResult.OK);
			Assert.False(advanced.Visible);
			Assert.Equal("2500", new BaseRegistry(BaseGlobals.FullFramework).GetString(BaseRegistry.HKEY_CURRENT_USER, COMM + "\\Network", "AddedDelay"));
			Assert.True(form.GetCommFormSettings());
			Assert.Equal(2500, ((WxCommPort.WxCommSettingsStruct)User.Get(form, "_settings"))._rxUserTimeout);

			// The serial line keeps its own settings.
			new BaseRegistry(BaseGlobals.FullFramework).SetString(BaseRegistry.HKEY_CURRENT_USER, COMM + "\\Serial", "Parity", "Even");
			// Parity is written only to the Serial subkey, so reading Even after the switch shows
			// that the settings come from the line now chosen.
			User.Call(form, "ChangeConnectionType", "Serial");
			Assert.True(form.GetCommFormSettings());
			Assert.Equal(SerialComm.Parity.Even, ((WxCommPort.WxCommSettingsStruct)User.Get(form, "_settings"))._portParity);
		}

		[Fact]
		public void AdvancedModemCommandPickedFromTheListIsAddedToTheInitString()
		{
			SerialSettingsForm advanced = AdvancedWithADelayTyped();
			((ComboBox)User.Get(advanced, "_listedCommands")).SelectedIndex = 2;	// Verbose Off (V0)
			// The picked command is added to the init string shown in the text box.
			Assert.Equal("AT V0", ((TextBox)User.Get(advanced, "_initStringText")).Text);
		}

		[Fact]
		public void AdvancedSettingsChangedAndClosedAskFirstAndStayOnNo()
		{
			SerialSettingsForm advanced = AdvancedWithADelayTyped();
			// Answering No keeps the form open with the typed 2500. The registry still has no
			// AddedDelay, which GetString returns as an empty string.
			Assert.Equal(new[] { "Close without saving changes?" }, User.Answering(false, advanced.Close));
			Assert.True(advanced.Visible);
			Assert.Equal(2500, advanced.AddedDelay);
			Assert.Equal("", new BaseRegistry(BaseGlobals.FullFramework).GetString(BaseRegistry.HKEY_CURRENT_USER, COMM + "\\Network", "AddedDelay"));
		}

		/// <summary>
		/// The address book, from its icon, once it has loaded its books.
		/// </summary>
		private static AddressBookForm AddressBook(CommunicationForm form)
		{
			// The tapped area is the address book icon. The helper waits until the book combo
			// holds more than one item, which shows that the books have loaded.
			User.Tap(form, new Rectangle(29, 271, 35, 23));
			AddressBookForm book = (AddressBookForm)User.Get(form, "_addressBookForm");
			User.Until(() => ((ComboBox)User.Get(book, "_bookCombo")).Items.Count > 1);
			return book;
		}

		/// <summary>
		/// Does what opens an address book dialog, fills it, presses OK, and Cancel when a message
		/// box answered that; gives the messages' texts.
		/// </summary>
		private static List<string> InAddressDlg(Action<AddressDlg> fill, Action action)
		{
			// The same list is given to Answering and read by the handler. Once any message has
			// been shown, each dialog is cancelled after its OK, including those opened later in
			// the same call.
			List<string> said = new List<string>();
			return User.Answering(true, action, delegate (Form f)
			{
				if (f is PopupForm && ((PopupForm)f)._control is AddressDlg)
				{
					fill((AddressDlg)((PopupForm)f)._control);
					User.Click(((PopupForm)f)._control, "_okButton");
					if (said.Count > 0)
						User.Click(((PopupForm)f)._control, "_cancelButton");
				}
			}, said);
		}

		private static void Id(AddressDlg dlg, string id)
		{
			((IncDecBox)User.Get(dlg, "_sensorId")).InputString = id;
		}

		private static CALDAVIOBaseListView Entries(AddressBookForm book, string id)
		{
			CALDAVIOBaseListView entries = (CALDAVIOBaseListView)User.Get(book, "_addressView");
			// Selects the first row whose first column equals the ID; when no row matches,
			// FirstOrDefault gives row 0.
			entries.RowSelected = Enumerable.Range(0, entries.NumRows).FirstOrDefault(i => (string)entries.GetRow(i)[0] == id);
			return entries;
		}

		[Fact]
		public void AddressBookKeepsANewBooksEntriesAndThePickedOneConnects()
		{
			Sensor("AB-0009", "0044");
			CommunicationForm form = OnTheInternet();
			AddressBookForm book = AddressBook(form);
			ComboBox books = (ComboBox)User.Get(book, "_bookCombo");
			// Choosing the combo's first entry opens a dialog for a new book, here named Field, as
			// books.Text confirms further on.
			InAddressDlg(d => d.Description = "Field", () => books.SelectedIndex = 0);
			InAddressDlg(d => { Id(d, "0044"); d.Description = "North"; }, () => User.Call(book, "NewBtnClick"));
			InAddressDlg(d => { Id(d, "0045"); d.Description = "South"; }, () => User.Call(book, "NewBtnClick"));
			// 0045 is removed and 0044 edited, so exactly one row is left, now described as North
			// Gate.
			Entries(book, "0045");
			User.Call(book, "RemoveBtnClick");
			Entries(book, "0044");
			InAddressDlg(d => d.Description = "North Gate", () => User.Call(book, "EditBtnClick"));
			CALDAVIOBaseListView entries = Entries(book, "0044");
			Assert.Equal("Field", books.Text);
			Assert.Equal(1, entries.NumRows);
			Assert.Equal("North Gate", entries.GetRow(0)[1]);

			// Picked, it sets the screen for that sensor, which then connects to it.
			User.Call(book, "SelectBtnClick", null, EventArgs.Empty);
			Assert.Equal("Field", new BaseRegistry(BaseGlobals.FullFramework).GetString(BaseRegistry.HKEY_CURRENT_USER, "Software\\OBDELIN\\SSMAdvance\\AddressBooks", "Book2"));
			Connect(form);
			Connected(form, "AB-0009", CommType.Network);
			Assert.Equal("0044", QUATEVODriver.MultidropID);
		}

		[Fact]
		public void AddressEntryWithSensorIdZeroIsRefused()
		{
			AddressBookForm book = AddressBook(OnTheInternet());
			// A sensor ID of 0000 brings the message. The dialog is then cancelled and no row is
			// added.
			Assert.Equal(new[] { "ID must be greater than 0" }, InAddressDlg(d => Id(d, "0000"), () => User.Call(book, "NewBtnClick")));
			Assert.Equal(0, Entries(book, "0000").NumRows);
			book.Close();
		}

		[Fact]
		public void AddressBookExportedToAFileImportsAsABookOfTheFilesName()
		{
			AddressBookForm book = AddressBook(OnTheInternet());
			InAddressDlg(d => { Id(d, "0046"); d.Description = "East"; }, () => User.Call(book, "NewBtnClick"));
			string file = TempFile(".abf");
			// Each file dialog is given the file's path.
			Action<Form> pick = delegate (Form f)
			{
				if (f is OpenSaveDialog)
				{
					((OpenSaveDialog)f).FileName = file;
					User.Click(f, "_okBtn");
				}
			};
			// The book is exported to the file and then imported back from it, giving a book named
			// after the file.
			User.Operating(pick, () => { User.Call(book, "ExportBook"); User.Call(book, "ImportBook"); });
			ComboBox books = (ComboBox)User.Get(book, "_bookCombo");
			Assert.Equal(Path.GetFileNameWithoutExtension(file), books.Text);
			Assert.Equal("East", Entries(book, "0046").GetRow(0)[1]);

			// Imported again over the book shown, it shows the file's rows.
			File.WriteAllText(file, File.ReadAllText(file).Replace("East", "West"));
			User.Answering(true, () => User.Call(book, "ImportBook"), pick);
			Assert.Equal("West", Entries(book, "0046").GetRow(0)[1]);

			// A file that can't be opened leaves the book it would replace as it was.
			File.Delete(file);
			Assert.Equal("Unable to open address book!", User.Answering(true, () => User.Call(book, "ImportBook"), pick).Last());
			Assert.Single((Hashtable)((ArrayList)User.Get(book, "_addressBookInfo"))[books.SelectedIndex]);
			book.Close();
		}

		[Fact]
		public void AddressBookColumnMenuOnTheFirstHeaderHidesThePickedColumn()
		{
			AddressBookForm book = AddressBook(OnTheInternet());
			CALDAVIOBaseListView view = (CALDAVIOBaseListView)User.Get(book, "_addressView");
			// A right-click on the "Device ID" header builds the column menu [Lock Column,
			// Description, Device, Connection, Serial #], and the user picks Description.
			CALDAVIOBaseListView.ClickStruct click = (CALDAVIOBaseListView.ClickStruct)User.Get(view, "_lastClick");
			// These lines set up the state a right-click on header 0 leaves behind: the clicked
			// column is 0 and the menu is a new, empty one that PopupContextMenu fills.
			click._column = 0;
			User.Set(view, "_lastClick", click);
			User.Set(view, "_popupMenu", new ContextMenu());
			User.Call(view, "PopupContextMenu");
			((ContextMenu)User.Get(view, "_popupMenu")).MenuItems[1].PerformClick();
			Assert.False(view.Columns[1]._visible);
			Assert.True(view.Columns[2]._visible);

			// A row menu its caller gives is the row's context menu once a row is clicked.
			InAddressDlg(d => Id(d, "0047"), () => User.Call(book, "NewBtnClick"));
			ContextMenu rowMenu = new ContextMenu();
			view.PopupMenu = rowMenu;
			// x is 10, and y is the header height plus half a row height, the middle of the first
			// row; with a 20-pixel header and a 16-pixel row, y is 28.
			User.Tap(view, 10, (int)User.Get(view, "_headerHeight") + (int)User.Get(view, "_rowHeight") / 2);
			Assert.Same(rowMenu, view.ContextMenu);
			book.Close();
		}
	}
}
