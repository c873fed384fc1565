using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrabeRex;
using LorvoRa;
using QUATEVO;
using QUATEVOProtocol;
using Xunit;

namespace QUATEVOTests
{
	/// <summary>
	/// The program's start: Main, the splash and the homepage's job list.
	/// </summary>
	public class HomepageTests : IDisposable
	{
		private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
		private readonly string _store = Path.Combine(Path.GetTempPath(), "homepage-" + Guid.NewGuid().ToString("N"));
		private readonly string _before = Environment.GetEnvironmentVariable("WIN32STUB_REGISTRY");

		public HomepageTests()
		{
			Environment.SetEnvironmentVariable("WIN32STUB_REGISTRY", _store);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("WIN32STUB_REGISTRY", _before);
			File.Delete(_store);
		}

		private static object Field(object owner, string name)
		{
			return typeof(HomepageForm).GetField(name, Private).GetValue(owner);
		}

		/// <summary>
		/// Closes the homepage and stops its timer, which would otherwise tick on (and connect) in later tests.
		/// </summary>
		private static void Close(HomepageForm homepage)
		{
			homepage.Close();
			((Timer)Field(homepage, "_timer")).Dispose();
		}

		[Fact]
		public void PastTheSplashTheHomepageListsFiveJobsWithTheSensorJobsGreyWhileDisconnected()
		{
			BaseGlobals.InitBaseGlobals();
			Form parent = null;
			HomepageForm homepage = new HomepageForm(ref parent, new Point(0, 0), false, false, false);
			try
			{
				homepage.Show();
				typeof(HomepageForm).GetMethod("UpdateTimerTick", Private).Invoke(homepage, new object[] { null, EventArgs.Empty });

				Assert.False((bool)Field(homepage, "_doSplash"));
				Assert.Equal(CommStatus.Disconnected, QUATEVODriver._commInfoStruct._status);
				Assert.Equal(new[] { "Communication", "Sensor Settings", "Sensor Configuration", "Channels-Alerts-Zones", "Tools" },
					(string[])Field(homepage, "_jobStringsArr"));
				Assert.Equal(new[] { true, false, false, false, true }, ((BaseJob[])Field(homepage, "_jobsArr")).Select(j => j.Active));
			}
			finally
			{
				Close(homepage);
			}
		}

		[Fact]
		public void CommandLineArgumentsReachTheConnectionScreenThroughTheRegistryAndAskForAConnect()
		{
			bool connectNow = false;
			EventHandler idle = null;
			idle = delegate
			{
				Application.Idle -= idle;
				HomepageForm homepage = Application.OpenForms.OfType<HomepageForm>().First();
				connectNow = (bool)Field(homepage, "_connectNow");
				Close(homepage);
			};
			Application.Idle += idle;
			// Serial, multi-drop by ID 0042, port left as it is ("null"), 19200 baud.
			typeof(HomepageForm).GetMethod("Main", Private).Invoke(null, new object[] { new[] { "Serial", "UseID", "0042", "null", "19200" } });
			Assert.True(connectNow);

			// The screen stays undisposed: its status timer ticks on.
			Form parent = new Form();
			CommunicationForm screen = new CommunicationForm(ref parent, new Point(0, 0), false, false, false);
			Assert.Equal("19200 bps", screen._baudCombo.Text);
			Assert.Equal("0042", QUATEVODriver._commInfoStruct._deviceId);
			Assert.Equal("", new BaseRegistry(true).GetString(BaseRegistry.HKEY_CURRENT_USER, @"Software\OBDELIN\SSMAdvance\COMM\Serial", "Port"));
		}
	}
}
