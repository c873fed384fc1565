using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BrabeRex;
using LorvoRa;
using QUATEVOProtocol;
using StandIns;
using WxCommunication;
using Xunit;

namespace QUATEVOTests
{
	/// <summary>
	/// Connecting from the Communication screen as its Connect button does, with the settings the
	/// screen reads from the registry.
	/// </summary>
	public class CommunicationTests : IDisposable
	{
		private const string COMM = "Software\\OBDELIN\\SSMAdvance\\COMM";
		private readonly string _store = Path.Combine(Path.GetTempPath(), "comm-" + Guid.NewGuid().ToString("N"));
		private readonly string _before = Environment.GetEnvironmentVariable("WIN32STUB_REGISTRY");

		public CommunicationTests()
		{
			Environment.SetEnvironmentVariable("WIN32STUB_REGISTRY", _store);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("WIN32STUB_REGISTRY", _before);
			File.Delete(_store);
		}

		private static string VirtualSensorFile(string serialNumber)
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".vsf");
			SS200SensorConfig config = new SS200SensorConfig();
			config._serialNum = serialNumber;
			config.SaveConfigToFile(file);
			return file;
		}

		private static CommunicationForm _screen;

		/// <summary>
		/// The one Communication screen, shown again with the settings read anew, as CommJob does.
		/// </summary>
		private static CommunicationForm OpenScreen(string connectionType, string key, string name, string value)
		{
			BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
			registry.SetString(BaseRegistry.HKEY_CURRENT_USER, COMM, "ConnectionType", connectionType);
			registry.SetString(BaseRegistry.HKEY_CURRENT_USER, COMM, "SensorConfig", "Isolated");
			registry.SetString(BaseRegistry.HKEY_CURRENT_USER, key, name, value);
			if (_screen == null || _screen.IsDisposed)
			{
				Form parent = new Form();
				_screen = new CommunicationForm(ref parent, new System.Drawing.Point(0, 0), false, false, false);
				// CommJob builds it at start; its status timer sets the status icon before it shows.
				for (int i = 0; i < 40 && QUATEVODriver._commInfoStruct._statusIcon == null; i++)
				{
					Application.DoEvents();
					Thread.Sleep(20);
				}
			}
			_screen.Show();
			_screen.UpdateSettings();
			return _screen;
		}

		/// <summary>
		/// Runs the screen's messages until the connection settles in a state other than Connecting.
		/// </summary>
		private static void Settle(CommunicationForm form)
		{
			for (DateTime end = DateTime.Now.AddSeconds(40); form.CommState == CommStatus.Connecting && DateTime.Now < end; )
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		[Fact]
		public void VirtualSensorFileConnectsGivesItsSerialNumberAndDisconnects()
		{
			string file = VirtualSensorFile("VIRT-0001");
			CommunicationForm form = OpenScreen("Simulator", "Software\\OBDELIN\\SSMAdvance\\Simulator", "RecentSimulation", file);
			try
			{
				form.ConnectBtnClick(null, EventArgs.Empty);
				Assert.Equal(CommStatus.Connected, form.CommState);
				Assert.Equal("VIRT-0001", QUATEVODriver.Serial.Trim());

				form.ConnectBtnClick(null, EventArgs.Empty);
				Assert.Equal(CommStatus.Disconnected, form.CommState);
				Assert.False(QUATEVODriver.IsOpen);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void InternetConnectsToTheSensorBehindALocalTcpPort()
		{
			string file = VirtualSensorFile("NET-0002");
			SensorStandIn sensor = new SensorStandIn(file, 0, false);
			new BaseRegistry(BaseGlobals.FullFramework).SetString(BaseRegistry.HKEY_CURRENT_USER, COMM + "\\Network", "PortNumber", sensor.Port.ToString());
			CommunicationForm form = OpenScreen("Internet", COMM + "\\Network", "IPAddress", "127.0.0.1");
			try
			{
				form.ConnectBtnClick(null, EventArgs.Empty);
				Settle(form);
				Assert.Equal(CommStatus.Connected, form.CommState);
				Assert.Equal("NET-0002", QUATEVODriver.Serial.Trim());
				Assert.Equal(CommType.Network, QUATEVODriver.SettingsStruct._portType);
			}
			finally
			{
				if (form.CommState != CommStatus.Disconnected)
					form.ConnectBtnClick(null, EventArgs.Empty);
				File.Delete(file);
			}
		}

		[Fact]
		public void InternetWithoutAnAddressIsRefused()
		{
			CommunicationForm form = OpenScreen("Internet", COMM + "\\Network", "IPAddress", "");
			form.ConnectBtnClick(null, EventArgs.Empty);
			Settle(form);
			Assert.Equal(CommStatus.Disconnected, form.CommState);
			Assert.Equal((int)WxError.NETWORKPORT_ERROR, QUATEVODriver.LastError);
			Assert.False(QUATEVODriver.IsOpen);
		}
	}
}
