using System;
using System.Collections.Generic;
using System.IO;
using LorvoRa;
using QUATEVOProtocol;

namespace QUATEVOTests
{
	/// <summary>
	/// A test of the program's classes: it gets a registry store and temporary files of its own, and
	/// at its end the driver is closed and what the jobs change in it and the zoom are put back.
	/// </summary>
	public abstract class ProgramTest : IDisposable
	{
		private readonly string _registry = Environment.GetEnvironmentVariable("WIN32STUB_REGISTRY");
		private readonly double _zoom = BaseGlobals.ZoomFactor;
		private readonly bool _backdoor = QUATEVODriver.BackdoorEnabled, _metric = QUATEVODriver.MetricUnits, _suspendPing = QUATEVODriver.SuspendPing;
		private readonly int _autoUpgrade = QUATEVODriver.AutoUpgrade;
		private readonly string _firmware = QUATEVODriver._firmwareVersion, _edition = QUATEVODriver._sensorEdition, _id = QUATEVODriver.MultidropID;
		private readonly SensorSetupInfo _setup = QUATEVODriver._sensorSetupInfo;
		private readonly object[] _channels = (object[])QUATEVODriver._channelCfg.Clone();
		private readonly int[] _ranges = (int[])QUATEVODriver._chDiscoveryRanges.Clone();

		/// <summary>
		/// The files that go at the test's end.
		/// </summary>
		protected readonly List<string> _files = new List<string>();

		protected ProgramTest()
		{
			Environment.SetEnvironmentVariable("WIN32STUB_REGISTRY", TempFile(""));
		}

		/// <summary>
		/// A new file name in the temporary folder, one of the files that go at the test's end.
		/// </summary>
		protected string TempFile(string extension)
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
			_files.Add(file);
			return file;
		}

		public virtual void Dispose()
		{
			QUATEVODriver.ClosePort();
			BaseGlobals.ZoomFactor = _zoom;
			QUATEVODriver.BackdoorEnabled = _backdoor;
			QUATEVODriver.MetricUnits = _metric;
			QUATEVODriver.SuspendPing = _suspendPing;
			QUATEVODriver.AutoUpgrade = _autoUpgrade;
			QUATEVODriver._firmwareVersion = _firmware;
			QUATEVODriver._sensorEdition = _edition;
			if (_id != null)
				QUATEVODriver.MultidropID = _id;
			QUATEVODriver._sensorSetupInfo = _setup;
			_channels.CopyTo(QUATEVODriver._channelCfg, 0);
			_ranges.CopyTo(QUATEVODriver._chDiscoveryRanges, 0);
			Environment.SetEnvironmentVariable("WIN32STUB_REGISTRY", _registry);
			foreach (string file in _files)
				File.Delete(file);
		}
	}
}
