/*
 * Checks that a tracker log written by the Verify sidebar can be used by the simulator. The test
 * sets up beam direction and stop-bar distance in the driver, then logs one tracker through
 * VerificationSidebar. It finds the new TrackerLog file, points a .vsf at it, and runs
 * SimulatorOptionsForm's private ValidTrackerLogFile check. Finally it parses the log's last line
 * back into a FileTracker.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrabeRex;
using LorvoRa;
using QUATEVOJobs;
using QUATEVOProtocol;
using Xunit;

namespace QUATEVOTests
{
	/// <summary>
	/// Verify Channels-Alerts-Zones: the tracker log of the left sidebar.
	/// </summary>
	public class VerifyTests : ProgramTest
	{
		[Fact]
		public void TrackerLogIsAcceptedBySimulatorOptionsAndReplaysTheTracker()
		{
			QUATEVODriver._sensorSetupInfo = new SensorSetupInfo();
			QUATEVODriver._sensorSetupInfo._beamDirection = SensorSetupInfo.BeamDirection.up;
			QUATEVODriver._sensorSetupInfo._distanceToStopBar = 40;
			Tracker tracker = new Tracker(0x1b, 40, 35);	// 200 ft from the sensor
			tracker.ID = 7;
			Channel[] channels = new Channel[8];
			VerificationSidebar left = new VerificationSidebar(ref channels, 3, new string[] { "Scale", "Logging", null });
			string dir = BaseGlobals.CurrentDirectory;
			// Existing TrackerLog files are snapshotted first, so only this test's output is
			// picked up and deleted.
			string[] before = Directory.GetFiles(dir, "TrackerLog*");
			left.LoggingOn = true;
			left.LogTrackerData(new Tracker[] { tracker });
			left.LoggingOn = false;
			string[] written = Directory.GetFiles(dir, "TrackerLog*").Except(before).ToArray();
			_files.AddRange(written);
			// Single fails unless exactly one new .txt log was written.
			string log = written.Single(f => f.EndsWith(".txt"));
			string vsf = TempFile(".vsf");
			File.WriteAllText(vsf, "Simulator.TrackerLogFile=" + log + "\n");
			Form parent = new Form();
			SimulatorOptionsForm options = new SimulatorOptionsForm(ref parent, Point.Empty, false, false, false, vsf);
			// A rejected file stops in a message box, hence the time limit.
			Task<object> check = Task.Run(() => User.Call(options, "ValidTrackerLogFile"));
			Assert.True(check.Wait(10000) && (bool)check.Result);

			// The last line is parsed with the same up beam and stop-bar distance of 40 set above,
			// so distance and ID must round-trip.
			FileTracker replayed = new FileTracker(File.ReadAllLines(log).Last(), SensorSetupInfo.BeamDirection.up, 40, false);
			Assert.Equal(7, replayed.ID);
			Assert.Equal(200f, replayed.Distance);
		}
	}
}
