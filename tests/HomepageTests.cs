/*
 * Checks the program's start in two ways. The first test builds a HomepageForm directly, runs one
 * timer tick, and checks the splash state, the disconnected status, the job names and which jobs
 * are active. The second test invokes the private static Main with command-line arguments. A
 * one-shot Application.Idle handler reads _connectNow and closes the homepage so that Main
 * returns. A fresh CommunicationForm then shows the saved connection values. The Close helpers
 * reach the private timers through User.Get by reflection.
 */
using System;
using System.Drawing;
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
	public class HomepageTests : ProgramTest
	{
		/// <summary>
		/// Closes the homepage and stops its timer and its Communication screen's, which would
		/// otherwise tick on (and connect) in later tests.
		/// </summary>
		private static void Close(HomepageForm homepage)
		{
			homepage.Close();
			((Timer)User.Get(homepage, "_timer")).Dispose();
			// The Communication screen sits inside the homepage's _commJob, so its status timer
			// has to be stopped separately.
			Close((CommunicationForm)User.Get(homepage._commJob, "_commForm"));
		}

		private static void Close(CommunicationForm screen)
		{
			((Timer)User.Get(screen, "_statusTimer")).Dispose();
			screen.Dispose();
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
				// The tick is invoked by reflection with a null sender instead of waiting for the
				// timer, so the test runs one step deterministically.
				User.Call(homepage, "UpdateTimerTick", null, EventArgs.Empty);

				Assert.False((bool)User.Get(homepage, "_doSplash"));
				Assert.Equal(CommStatus.Disconnected, QUATEVODriver._commInfoStruct._status);
				Assert.Equal(new[] { "Communication", "Sensor Settings", "Sensor Configuration", "Channels-Alerts-Zones", "Tools" },
					(string[])User.Get(homepage, "_jobStringsArr"));
				// Communication and Tools are active, and the three sensor jobs stay inactive
				// while disconnected.
				Assert.Equal(new[] { true, false, false, false, true }, ((BaseJob[])User.Get(homepage, "_jobsArr")).Select(j => j.Active));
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
				// The handler unsubscribes first so that it runs only once, even though Idle fires
				// repeatedly.
				Application.Idle -= idle;
				HomepageForm homepage = Application.OpenForms.OfType<HomepageForm>().First();
				connectNow = (bool)User.Get(homepage, "_connectNow");
				// Closing the homepage ends Main's message loop, which lets the Invoke below
				// return.
				Close(homepage);
			};
			Application.Idle += idle;
			// Serial, multi-drop by ID 0042, port left as it is ("null"), 19200 baud.
			typeof(HomepageForm).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new[] { "Serial", "UseID", "0042", "null", "19200" } });
			Assert.True(connectNow);

			Form parent = new Form();
			CommunicationForm screen = new CommunicationForm(ref parent, new Point(0, 0), false, false, false);
			// The CommunicationForm built after Main shows the baud argument read back as "19200
			// bps".
			Assert.Equal("19200 bps", screen._baudCombo.Text);
			Assert.Equal("0042", QUATEVODriver._commInfoStruct._deviceId);
			// The "null" port argument leaves the stored Port value empty.
			Assert.Equal("", new BaseRegistry(true).GetString(BaseRegistry.HKEY_CURRENT_USER, @"Software\OBDELIN\SSMAdvance\COMM\Serial", "Port"));
			Close(screen);
		}
	}
}
