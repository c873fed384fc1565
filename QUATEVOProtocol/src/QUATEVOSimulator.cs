/*
 * Emulates a sensor. ProcessRequest answers protocol requests by header, using an in-memory
 * SS200SensorConfig that Start loads from the file named by the simulation name, or creates there.
 * Start sizes the per-channel timing arrays, starts a 200 ms mode timer and launches a background
 * thread. That thread replays a tracker log interval by interval, at the pace of the log's own
 * timestamps. For each interval it assigns trackers to 25 slots, publishes them to _trackers and
 * recomputes per-channel output words through ChannelAlertZoneOutput, which runs zone filters,
 * alert logic and a per-channel state machine. _trackersMutex guards the trackers and output words
 * that the XJ and XU handlers read, and Stop sets a flag and waits for the replay thread to end.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using System.Drawing;
using System.Reflection;

using WxCommunication;
using QUATEVOProtocol;
using System.Windows.Forms;

namespace QUATEVOProtocol
{
	/// <summary>
	/// One instance drives one virtual sensor. Start must succeed before most requests are handled,
	/// because nearly every handler reads _sensorConfig and the XJ handler locks _trackersMutex and
	/// copies _channelAlertZoneOutput, all of which Start creates.
	/// </summary>
	public class QUATEVOSimulator {

		// SS200 Sensor Configuration handler object
		private SS200SensorConfig	_sensorConfig;
	
		// SS200 Sensor Emulation Thread
		private string				_version			= "20070305";
		/// <summary>
		/// Holds the configuration file path: Start checks it with File.Exists, and SaveConfig
		/// writes the configuration back to it.
		/// </summary>
		private string				_simulationName;
		private ushort				_simulationId;
		private byte				_simulationSubnet;
		/// <summary>
		/// Set true only after Start has launched the replay thread, and set false by Stop once
		/// that thread has reported its end.
		/// </summary>
		private bool				_isRunning			= false;
		private string				_initString			= "";

		/// <summary>
		/// _logReplayThread runs StartLogReplayThread. _killLogReplayThread asks it to stop and is
		/// polled at each loop step. The thread sets _logReplayThreadKilled as its last act, so
		/// that Stop can wait for it.
		/// </summary>
		private Thread				_logReplayThread;
		private bool				_logReplayThreadKilled;
		private bool				_killLogReplayThread;
		/// <summary>
		/// Number of tracker slots published in _trackers and reported by the XU handlers;
		/// XU0Response sizes its reply from it.
		/// </summary>
		private const int			MAX_TRACKERS		= 25;		
		public static int			MAX_INTERVALS		= 1000;
		/// <summary>
		/// Slot table of the trackers being replayed, indexed by FileTracker.Index. A tracker keeps
		/// its slot for as long as the log reports its ID in consecutive intervals. The replay
		/// thread replaces or clears the table under _trackersMutex, and XU0Response copies it out.
		/// </summary>
		private FileTracker[]		_trackers;
		/// <summary>
		/// Guards _trackers and _channelAlertZoneOutput between the replay thread and request
		/// handling; both sides copy under the lock and then work on the copy.
		/// </summary>
		private Mutex				_trackersMutex;
		/// <summary>
		/// A System.Windows.Forms.Timer raises Tick through the message loop of the thread that
		/// created it, which is the thread that called Start.
		/// </summary>
		private System.Windows.Forms.Timer	_modeTimer;
		/// <summary>
		/// _modeCount counts 200 ms ticks spent in mode 0. _lastMode keeps the mode before the
		/// latest change, so that the SD handler can swap back to it.
		/// </summary>
		private int					_modeCount			= 0;
		private int					_lastMode			= 0;


		/// <summary>
		/// One output word per channel slot, as built by ChannelAlertZoneOutput. Bit 0 is the
		/// channel output, bit a*5+1 is alert a, and bit a*5+2+z is zone z of alert a. For example,
		/// alert 1, zone 2 is bit 9, value 512.
		/// </summary>
		private int[]				_channelAlertZoneOutput;
		/// <summary>
		/// States of the per-channel machine in ChannelAlertZoneOutput. ActiveOn means the input
		/// drives the output. LatchOn is entered by latched types when their latch input turns
		/// Inert. HoldOn keeps the output on after the input ends, while minimum duration or Extend
		/// requires it.
		/// </summary>
		private enum ChannelState 
		{
			Off,
			ActiveOn,
			LatchOn,
			HoldOn
		}
		/// <summary>
		/// Result of stateOfLatchedChannelInput for the latched channel types, which use alert 0 as
		/// their on input and alert 1 as their off input.
		/// </summary>
		private enum LatchInputState
		{
			On,
			Off,
			Inert
		}
		/// <summary>
		/// Current state per channel; ResetChannelOutput puts one back to Off when its
		/// configuration changes.
		/// </summary>
		private ChannelState[]		_channelStates;

		/// <summary>
		/// Each time reference is paired with a flag telling whether it holds a live start time,
		/// and its value is only compared while that flag is true. The delay reference starts on
		/// input onset, min duration when the output turns on, extend when HoldOn begins, and latch
		/// when LatchOn begins; the on and off alert references are stamped when those alerts rise.
		/// </summary>
		private DateTime[] _delayTimeReference;
		private bool[] _delayTimeReferenceValid;
		private DateTime[] _extendTimeReference;
		private bool[] _extendTimeReferenceValid;
		private DateTime[] _minDurationTimeReference;
		private bool[] _minDurationTimeReferenceValid;
		private DateTime[] _latchTimeReference;
		private bool[] _latchTimeReferenceValid;
		private DateTime[] _onAlertTimeReference;
		private bool[] _onAlertTimeReferenceValid;
		private DateTime[] _offAlertTimeReference;
		private bool[] _offAlertTimeReferenceValid;

		/// <summary>
		/// Now/Last pairs hold this cycle's and the previous cycle's results, so that
		/// ChannelAlertZoneOutput can detect rising and falling edges. The on/off pairs serve the
		/// latched types; the normal pair serves the delayActOnly, simple, priority and count
		/// types.
		/// </summary>
		private bool[] _onAlertNow;
		private bool[] _offAlertNow;
		private bool[] _onAlertLast;
		private bool[] _offAlertLast;

		private bool[] _normalChannelInputNow;
		private bool[] _normalChannelInputLast;
		/// <summary>
		/// Set by Start to the cause of a -1 return.
		/// </summary>
		public int _lastError = 0;	

		/// <summary>
		/// _countBuffer holds pending count pulses per channel: each is raised once per qualifying
		/// tracker and drained one per cycle. _prevChannelOutput keeps the last cycle's output
		/// words, whose bit 0 paces that draining.
		/// </summary>
		public int[] _countBuffer;
		public int[] _prevChannelOutput;

		/****************************************************************
		 * QUATEVOSimulator()
		 * @param name
		 *	
		 * Object reference initializations.
		 ***************************************************************/
		public QUATEVOSimulator(string name) {
			// Only the name and the two count arrays are set here; the timing arrays, mutex, timer
			// and configuration are created by Start. Eight entries match the eight output words
			// that ChannelAlertZoneOutput returns.
			_simulationName = name;
			_countBuffer	= new int[8];
			for (int c = 0; c < _countBuffer.Length; c++) {
				_countBuffer[c] = 0;
			}

			_prevChannelOutput	= new int[8];
			for (int c = 0; c < _prevChannelOutput.Length; c++) {
				_prevChannelOutput[c] = 0;
			}
		}

		#region Public Properties

		/****************************************************************
		 * IsRunning
		 * @return
		 *	
		 * Allows the user to determine if the SS200 emulation mode is operating or not.
		 ***************************************************************/
		public bool IsRunning {
			get {
				return _isRunning;
			}
		}

		public string SimulationName {
			get {
				return _simulationName;
			}
			set {
				_simulationName = value;
			}
		}

		public ushort SimulationId {
			get {
				return _simulationId;
			}
			set {
				_simulationId = value;
			}
		}

		public byte SimulationSubnet {
			get {
				return _simulationSubnet;
			}
			set {
				_simulationSubnet = value;
			}
		}

		public string InitString {
			set {
				_initString = value;
			}
		}

		public bool FullFramework {
			get {
				// On WinCE this reports false, and the replay thread then ends each interval's
				// wait 150 ms before the interval's gap is reached.
				if (Environment.OSVersion.Platform == PlatformID.WinCE) {
					return false;
				} else {
					return true;
				}
			}
		}

		#endregion // Public Properties
		/// <summary>
		/// Runs every 200 ms. While the mode is 0 it counts ticks; on the tick after the count
		/// reaches 400, about 80 seconds, it records mode 0 as the last mode and switches to mode
		/// 1. The counter is not cleared when the mode leaves 0 by other means, so a later return
		/// to 0 resumes from the old count.
		/// </summary>
		private void ModeTimerTick(Object sender, EventArgs e) {
			if (_sensorConfig._currentMode == 0) {
				if (_modeCount == 400) {
					_lastMode = _sensorConfig._currentMode;
					_sensorConfig._currentMode = 1;
					_modeCount = 0;
				} else {
					_modeCount++;
				}
			}
		}
		/****************************************************************
		 * Start()
		 * @return
		 * int
		 *	
		 * This function starts the SS200 emulation mode operating.  The
		 * function also starts a background thread that is used to replay 
		 * tracker data based on the operating parameters of the sensor.
		 ***************************************************************/
		public int Start(string name) {
			// Loads the configuration from name if that file exists, or creates a default one and
			// saves it there. On any failure it sets _lastError and returns -1 before the timer or
			// thread exists; otherwise it returns 1 with replay running.
			_simulationName				= name;
			// These two arrays are fixed at eight entries, while the timing arrays below follow
			// the channel count of the loaded configuration.
			_channelAlertZoneOutput		= new int[8];
			_channelStates				= new ChannelState[8];
			_trackersMutex				= new Mutex();

			// Create a new sensor configuration object.
			if (File.Exists(name)) {
				try {
					// Any exception while reading the file is reported as an invalid file. A file
					// that reads but is flagged as unsupported gives a separate version error.
					_sensorConfig = new SS200SensorConfig(name);
				} catch {
					_lastError = CommErrors.SS200_SIMULATE_INVALIDFILE;
					return -1;
				}
				if (!_sensorConfig._supportedVersion) {
					_lastError = (int) WxError.FILE_VERSION_NOT_SUPPORTED;
					return -1;
				}
			} else {
				// A missing file gets default settings, which are written to name at once; if that
				// write fails, Start aborts.
				_sensorConfig = new SS200SensorConfig();
				if (!SaveConfig()) {
					_lastError = CommErrors.SS200_SIMULATE_FILECREATION;
					return -1;
				}
			}
			// The file tells the edition of the virtual sensor, and so the firmware it reports, under
			// the names the Communication screen gives a new file.
			QUATEVODriver._sensorEdition = _sensorConfig._loadedVersion;
			QUATEVODriver._firmwareVersion = _sensorConfig._loadedVersion == "Extended" ? "SimulatorEx" : "Simulator";


			// The 200 ms interval sets the pace of ModeTimerTick, so 400 counted ticks make about
			// 80 seconds spent in mode 0.
			_modeTimer					= new System.Windows.Forms.Timer();
			_modeTimer.Interval			= 200;
			_modeTimer.Tick				+= new EventHandler(ModeTimerTick);
			_modeTimer.Enabled			= true;

			// Every timing reference starts invalid, so no delay, extend or latch timer counts
			// until ChannelAlertZoneOutput stamps a real start time.
			_delayTimeReference			= new DateTime[_sensorConfig._channels.Length];
			_delayTimeReferenceValid	= new bool[_sensorConfig._channels.Length];
			_extendTimeReference		= new DateTime[_sensorConfig._channels.Length];
			_extendTimeReferenceValid	= new bool[_sensorConfig._channels.Length];
			_minDurationTimeReference		= new DateTime[_sensorConfig._channels.Length];
			_minDurationTimeReferenceValid	= new bool[_sensorConfig._channels.Length];
			_latchTimeReference			= new DateTime[_sensorConfig._channels.Length];
			_latchTimeReferenceValid	= new bool[_sensorConfig._channels.Length];
			_onAlertTimeReference		= new DateTime[_sensorConfig._channels.Length];
			_onAlertTimeReferenceValid	= new bool[_sensorConfig._channels.Length];
			_offAlertTimeReference		= new DateTime[_sensorConfig._channels.Length];
			_offAlertTimeReferenceValid	= new bool[_sensorConfig._channels.Length];

			_onAlertNow					= new bool[_sensorConfig._channels.Length];
			_offAlertNow				= new bool[_sensorConfig._channels.Length];
			_onAlertLast				= new bool[_sensorConfig._channels.Length];
			_offAlertLast				= new bool[_sensorConfig._channels.Length];
			_normalChannelInputNow		= new bool[_sensorConfig._channels.Length];
			_normalChannelInputLast		= new bool[_sensorConfig._channels.Length];
			for (int i = 0; i < _extendTimeReference.Length; i++) {
				_delayTimeReference[i]					= DateTime.Now;
				_delayTimeReferenceValid[i]				= false;
				_extendTimeReference[i]					= DateTime.Now;
				_extendTimeReferenceValid[i]			= false;
				_minDurationTimeReference[i]			= DateTime.Now;
				_minDurationTimeReferenceValid[i]		= false;
				_latchTimeReference[i]					= DateTime.Now;
				_latchTimeReferenceValid[i]				= false;
				_offAlertTimeReference[i]				= DateTime.Now;
				_offAlertTimeReferenceValid[i]			= false;
				_onAlertTimeReference[i]				= DateTime.Now;
				_onAlertTimeReferenceValid[i]			= false;
				_onAlertNow[i]							= false;
				_offAlertNow[i]							= false;
				_onAlertLast[i]							= false;
				_offAlertLast[i]						= false;
				_normalChannelInputNow[i]				= false;
				_normalChannelInputLast[i]				= false;
			}

			// The flags are cleared before the thread starts, so a kill request left over from an
			// earlier Stop does not end the new thread at once.
			_logReplayThread		= new Thread(new ThreadStart(StartLogReplayThread));
			_logReplayThreadKilled	= false;
			_killLogReplayThread	= false;
			_logReplayThread.Start();
			_isRunning = true;
			return 1;
		}

		/****************************************************************
		 * (Thread) StartLogReplayThread()
		 *	
		 * This function will loop through a given tracker log file and 
		 * replay it using the saved relative timestamps.  This thread
		 * will be killed when the Stop() function is called.
		 ***************************************************************/

		private void StartLogReplayThread() {

			// Loops until _killLogReplayThread is set. It first finds a compatible header whose
			// traffic direction matches the configuration, then reads the log one interval at a
			// time, where an interval is a run of lines sharing one timestamp. activeTrackers
			// holds the interval being shown and readTrackers the next one, and the gap between
			// their timestamps sets how long the shown interval stays published. Any exception
			// ends the loop, after which the thread marks itself killed and closes the file.
			StreamReader trackerFile		= null;

			// A fresh array of MAX_TRACKERS slots, so the request handlers see no trackers until
			// the first interval is published.
			_trackers	= new FileTracker[MAX_TRACKERS];
			Hashtable activeTrackers		= new Hashtable(MAX_TRACKERS);
			Hashtable readTrackers			= new Hashtable(MAX_TRACKERS);

			// Holds up to 50 read-ahead lines fetched while waiting out an interval; these are
			// consumed before any new line is read from the file.
			ArrayList bufferStrings			= new ArrayList(50);

			bool		initTrackerLog		= true;
			FileTracker prevTracker			= null;
			bool		metricFormat		= false;
			string		trafficDirection	= "Toward";
			try {
				while (!_killLogReplayThread) {							
					if (initTrackerLog) {
						int headerOffset	= 12;
						prevTracker			= null;
						activeTrackers.Clear();
						readTrackers.Clear();
						bufferStrings.Clear();

						if (trackerFile != null) {
							trackerFile.Close();
							trackerFile = null;
						}

						if (File.Exists(_sensorConfig._trackerLogFile)) {
							// The configured log is read when it exists; otherwise the embedded
							// default tracker list is used. The file is reopened on every
							// initialisation pass, so replay restarts from its top.
							trackerFile = new StreamReader(_sensorConfig._trackerLogFile);
						} else {
							trackerFile = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("QUATEVOProtocol.SS200DefaultTrackers.txt"));
						}
						
						bool foundHeader	= false;
						string line			= trackerFile.ReadLine();
						while (line != null) {
							headerOffset	= 12;
							// A header line is split on '=' and ','. Field 1 must equal one of
							// QUATEVODriver._compatibleVersions, and field 2 gives the number of
							// header lines. The following line, split on '=', names the direction,
							// which must be Toward for configured direction 1 or Away for
							// direction 2.
							if (line.StartsWith("FileVersion")) {
								for (int i=0; i < QUATEVODriver._compatibleVersions.Length; i++) {
									// A malformed header line throws inside this try; the
									// exception is swallowed and the next compatible version is
									// tried.
									try {
										string[] temp  = line.Split('=', ',');
										if (temp[1] == QUATEVODriver._compatibleVersions[i]) {
											headerOffset = int.Parse(temp[2]);
											temp = trackerFile.ReadLine().Split('=');
											trafficDirection = temp[1];
											if ((trafficDirection == "Toward" && _sensorConfig._trafficDirection == 1) || (trafficDirection == "Away" && _sensorConfig._trafficDirection == 2)) {
												// The direction line already read counts as one of
												// the header lines.
												headerOffset--;
												foundHeader	= true;
												
												activeTrackers	= new Hashtable(MAX_TRACKERS);
												readTrackers	= new Hashtable(MAX_TRACKERS);
												break;
											}
										}
									}
									catch {}
								}
							}
							
							// The remaining header lines are skipped while watching for a "(ft)"
							// or "(m)" label, which sets the metricFormat flag passed to every
							// FileTracker. If neither label appears, the previous setting stays.
							if (foundHeader) {
								for (int h=0; h < headerOffset; h++) {
									string temp	= trackerFile.ReadLine();
									if (temp.IndexOf("(ft)") > 0) {
										metricFormat	= false;
                                    } else if (temp.IndexOf("(m)") > 0) {
										metricFormat	= true;
                                    }
                                }
								break;
							} else {
								line			= trackerFile.ReadLine();
							}
						}

						// If no usable header is found anywhere in the file, the thread waits one
						// second and the next pass reopens the file.
						initTrackerLog		= foundHeader ? false : true;
						if (initTrackerLog) {
							Thread.Sleep(1000);
							continue;
						}

						// Reads the first interval. The first tracker whose timestamp differs from
						// the previous one ends the interval; it is kept in prevTracker instead of
						// being added, and seeds the next interval.
						while (!initTrackerLog) {
							if (_killLogReplayThread) {
								break;
							}

							// Read all the active trackers during this interval
							FileTracker tracker = new FileTracker(
								trackerFile.ReadLine(),
								_sensorConfig._beamDirection,
								_sensorConfig._distanceToStopbar,
								metricFormat
								);
							if (prevTracker != null) {
								if (!tracker.Time.Equals(prevTracker.Time))
								{
									// Every tracker read from the log starts with Status 0x1b.
									// Trackers that keep a slot later take the published status
									// back instead.
									tracker.Status = 0x1b;
									prevTracker = tracker;
									break;
                                }
                            }

							tracker.Status	= 0x1b;
							prevTracker		= tracker;
							// Hashtable.Add throws on a repeated key, so an ID that appears twice
							// within one interval raises an exception, and the outer catch then
							// ends the thread.
							readTrackers.Add(prevTracker.ID, prevTracker);
						}
                    }

					// Shifts the window: the interval just read becomes the one to replay, and the
					// next interval starts with the tracker that closed it.
					if (!initTrackerLog) {
						activeTrackers	= readTrackers;
						readTrackers	= new Hashtable(MAX_TRACKERS);
						readTrackers.Add(prevTracker.ID, prevTracker);
					}

					// Taken before the next interval is read, so the check further down can tell
					// whether reading took longer than the interval's own gap.
					double currentTicks = Environment.TickCount;
					while (!initTrackerLog) {
						if (_killLogReplayThread) {
							break;
						}

						// Read all the active trackers during this interval
						string trackerString	= bufferStrings.Count == 0 ? trackerFile.ReadLine() : (string) bufferStrings[0];
						// Buffered read-ahead lines are used first, oldest first, which keeps the
						// file's order.
						if (bufferStrings.Count > 0) {
							bufferStrings.RemoveAt(0);
						}
						FileTracker tracker = new FileTracker(
							trackerString,
							_sensorConfig._beamDirection,
							_sensorConfig._distanceToStopbar,
							metricFormat
							);

						// An ID of -1 is treated as a non-tracker line. The file is scanned for
						// another compatible header and replay continues after it; failing that,
						// the log is restarted.
						if (tracker.ID == -1) {
							// Invalid header found, try to find another header, otherwise break from the loop
							//	  and start again
							try {
								while (trackerString != null) {
									if (trackerString.StartsWith("FileVersion")) {
										bool foundHeader	= false;
										int headerOffset	= 12;
										for (int i=0; i < QUATEVODriver._compatibleVersions.Length; i++) {
											// Unlike the first header search, an exception here
											// abandons the remaining versions for this line.
											try {
												string[] temp  = trackerString.Split('=', ',');
												if (temp[1] == QUATEVODriver._compatibleVersions[i]) {
													headerOffset = int.Parse(temp[2]);
													temp = trackerFile.ReadLine().Split('=');
													trafficDirection = temp[1];
													if ((trafficDirection == "Toward" && _sensorConfig._trafficDirection == 1) || (trafficDirection == "Away" && _sensorConfig._trafficDirection == 2)) {
														headerOffset--;
														foundHeader	= true;								
														activeTrackers	= new Hashtable(MAX_TRACKERS);
														readTrackers	= new Hashtable(MAX_TRACKERS);
														break;
													}
												}
											} catch { break; }
										}
										if (foundHeader) {
											for (int h=0; h < headerOffset; h++) {
												string temp	= trackerFile.ReadLine();
												if (temp.IndexOf("(ft)") > 0) {
													metricFormat	= false;
												} else if (temp.IndexOf("(m)") > 0) {
													metricFormat	= true;
												}
											}
											break;
										} else {
											trackerString	= trackerFile.ReadLine();
										}
									} else {
										trackerString		= trackerFile.ReadLine();
									}
								}
								// The line after a new header must give a tracker. If it also
								// gives ID -1, or anything above throws, initTrackerLog makes the
								// next pass reopen the file.
								tracker		= new FileTracker(
									trackerFile.ReadLine(),
									_sensorConfig._beamDirection,
									_sensorConfig._distanceToStopbar,
									metricFormat
									);
								if (tracker.ID == -1) {
									initTrackerLog = true;
									break;
								}
							} catch {
								initTrackerLog = true;
								break;
							}
						}

						// Uses the same interval rule as the first read: the first tracker with a
						// new timestamp stops collection and stays in prevTracker.
						tracker.Status = 0x1b;
						if (prevTracker != null) {
							if (!tracker.Time.Equals(prevTracker.Time)) {
								prevTracker	= tracker;
								break;
							}
						}
						prevTracker = tracker;
						readTrackers.Add(prevTracker.ID, prevTracker);
					}
					if (!initTrackerLog) {
						
						FileTracker replayTracker;

						// For each shown tracker whose ID is also in the next interval, the newer
						// record takes over its slot index and status. elapsedTime becomes the gap
						// between the two timestamps; when several IDs match, the last one
						// enumerated decides.
						IDictionaryEnumerator trackerEnum = activeTrackers.GetEnumerator();

						int		startMilliseconds		= System.Environment.TickCount;
						TimeSpan elapsedTime			= new TimeSpan( 0 );
						TimeSpan stallTimeNeeded		= new TimeSpan( 0 );

						long	replayTime				= 0;
						bool	seekingTrackerMatch		= false;

						// Determine the time span required for the next interval
						//
						while (trackerEnum.MoveNext()) {
							replayTracker		= (FileTracker) trackerEnum.Value;
							replayTime			= replayTracker.Time.Ticks;
							if (readTrackers.ContainsKey(replayTracker.ID)) {
								FileTracker realTracker		= (FileTracker) readTrackers[replayTracker.ID];
								long realTime				= realTracker.Time.Ticks;
								realTracker.Index			= replayTracker.Index;
								realTracker.Status			= replayTracker.Status;
								elapsedTime					= new TimeSpan(realTime - replayTime);
							}
						}

						// if zero milliseconds are found to have passed, the log file hasn't been carved most likely, and trackers have repeat ID numbers.
						// In this situation it is better to go ahead and seek out tracker matches and remove the time delay between tracker emulations.
						if (elapsedTime.TotalMilliseconds == 0) {
							// When no ID is shared, the gap is measured from the last shown
							// tracker's time to the last enumerated next-interval tracker's time.
							// seekingTrackerMatch then tells the stall loop to clear the published
							// trackers after 300 ms.
							trackerEnum = readTrackers.GetEnumerator();
							while (trackerEnum.MoveNext()) {
								long tempReplayTime						= ((FileTracker) trackerEnum.Value).Time.Ticks;
								elapsedTime								= new TimeSpan(tempReplayTime - replayTime);
								seekingTrackerMatch						= true;
							}
						}

						bool processingIncompleteLog	= false;
						// An interval is not published when its gap, including a negative gap, is
						// shorter than the time spent since currentTicks was taken; the loop moves
						// straight on. For example, a 3 ms gap after 5 ms of reading is skipped.
						if (currentTicks + elapsedTime.TotalMilliseconds < System.Environment.TickCount) {
							currentTicks	+= elapsedTime.TotalMilliseconds;
							processingIncompleteLog	= true;
						}

						if (!processingIncompleteLog) {


							currentTicks			+= elapsedTime.TotalMilliseconds;

							if (_killLogReplayThread) {
								break;
                            }

							// Replay all the trackers sent out during this interval
							//
							FileTracker[] currentTrackers	= new FileTracker[25];
							// Slots are rebuilt from scratch for every interval, so a tracker
							// absent from this interval disappears from _trackers; trackerBuffer
							// has one spare slot beyond the 25 it copies.
							FileTracker[] trackerBuffer		= new FileTracker[26];
							_trackersMutex.WaitOne();
							_trackers.CopyTo(trackerBuffer, 0);
							_trackersMutex.ReleaseMutex();

							// Change tracker index value to its current location
							trackerEnum = activeTrackers.GetEnumerator();
							// A continuing tracker keeps its slot and takes back the status and
							// per-channel pulse flags last published there, so a count channel
							// does not count the same tracker again.
							while (trackerEnum.MoveNext()) {
								FileTracker tracker	= (FileTracker) trackerEnum.Value;
								if (tracker.Index > -1) {
									if (trackerBuffer[tracker.Index] != null) {
										tracker.Status					= trackerBuffer[tracker.Index].Status;
										for (int i=0; i < tracker._channelPulseRecorded.Length; i++) {
											tracker._channelPulseRecorded[i]	= trackerBuffer[tracker.Index]._channelPulseRecorded[i];
										}
									}
									currentTrackers[tracker.Index]	= tracker;
                                }
                            }

							// Assign new tracker index value for new trackers
							trackerEnum = activeTrackers.GetEnumerator();
							// A new tracker gets the lowest free slot, or slot 0 when all 25 are
							// taken. Its pulse flags are cleared when the same ID also appears in
							// the next interval, whose record is given the same slot.
							while (trackerEnum.MoveNext()) {
								FileTracker tracker	= (FileTracker) trackerEnum.Value;
								if (tracker.Index == -1) {
									int selectedIndex	= 0;
									for (int i=0; i < currentTrackers.Length; i++) {
										if (currentTrackers[i] == null) {
											selectedIndex	= i;
											break;
                                        }
                                    }
									tracker.Index = selectedIndex;
									if (readTrackers.ContainsKey(tracker.ID)) {
										((FileTracker) readTrackers[tracker.ID]).Index	= selectedIndex;
										for (int i=0; i < (tracker._channelPulseRecorded).Length; i++) {
											tracker._channelPulseRecorded[i]	= 0;
                                        }

									}
									currentTrackers[selectedIndex]	= tracker;
								}
							}

							// Trackers and outputs are published only while the log's direction
							// matches the configured one, which an SM0 request can change during
							// replay. Otherwise the published slots are emptied and the output
							// words keep their last values.
							if ((trafficDirection == "Toward" && _sensorConfig._trafficDirection == 1) || (trafficDirection == "Away" && _sensorConfig._trafficDirection == 2)) {
								_trackersMutex.WaitOne();
								currentTrackers.CopyTo(_trackers, 0);

								_channelAlertZoneOutput = ChannelAlertZoneOutput(currentTrackers);
								_trackersMutex.ReleaseMutex();
							} else {
								_trackersMutex.WaitOne();
								_trackers = new FileTracker[MAX_TRACKERS];
								_trackersMutex.ReleaseMutex();
							}

							// The stall loop keeps this interval published until the elapsed time
							// plus sleepyAmount reaches the gap; for a 1000 ms gap on WinCE it
							// ends after about 850 ms. The first pass always sleeps 10 ms. Later
							// passes read ahead until 50 lines are buffered, then sleep in 10 ms
							// steps.
							int sleepyAmount			= 150;
							if (FullFramework) {
								sleepyAmount	= 0;
							}
							bool doneSeeking	= false;
							do {
								if (_killLogReplayThread) {
									break;
								} else if (doneSeeking && bufferStrings.Count < 50) {
									bufferStrings.Add(trackerFile.ReadLine());

								} else {
									Thread.Sleep(10); // for the synchronization....
								}
								stallTimeNeeded		= new TimeSpan(0,0,0,0, System.Environment.TickCount - startMilliseconds);
								doneSeeking			= true;
								// When the gap came from the fallback measurement, the published
								// trackers are cleared once after 300 ms, while the output words
								// stay as computed.
								if (seekingTrackerMatch && stallTimeNeeded.TotalMilliseconds >= 300) {
									_trackersMutex.WaitOne();
									_trackers = new FileTracker[MAX_TRACKERS];
									_trackersMutex.ReleaseMutex();

									seekingTrackerMatch	= false;
								}
							} while (stallTimeNeeded.TotalMilliseconds + sleepyAmount < elapsedTime.TotalMilliseconds);
						}
					}
				}
			} catch (Exception e)  {
				// Any exception stops the replay loop for good; only its message is read, and
				// nothing restarts the thread.
				string x	= e.Message;
			}

			// Stop may return as soon as it sees this flag, which is set before the file is
			// closed.
			_logReplayThreadKilled = true;
			if (trackerFile != null) {
				trackerFile.Close();
			}
		}

		/// <summary>
		/// Forces the channel's state machine to Off so that a reconfigured channel starts fresh;
		/// its timing references keep their values.
		/// </summary>
		private void ResetChannelOutput(int index) {
			_channelStates[index]	= ChannelState.Off;
		}
		/// <summary>
		/// Returns true when the channel has no Delay, or when the delay reference is valid and at
		/// least Delay seconds have passed since it; a Delay of 3 needs 3000 ms. With a Delay set
		/// and no valid reference, it returns false.
		/// </summary>
		private bool delayFullyCharged(SS200SensorConfig.Channel[] channels, int index) {
			bool aBool	= false;
			if (channels[index].Delay > 0) {
				if (_delayTimeReferenceValid[index]) {
					TimeSpan interval	= TimeSpan.FromTicks(_delayTimeReference[index].Ticks);
					TimeSpan endTime	= TimeSpan.FromTicks(DateTime.Now.Ticks);
					if (endTime.Subtract(interval).CompareTo(new TimeSpan(0, 0, 0, 0, (int)(channels[index].Delay*1000))) >= 0) {
						aBool			= true;
					}
				} else {
					aBool				= false;
				}
			} else {
				aBool					= true;
			}
			return aBool;
		}
		/// <summary>
		/// Returns true once _actuationMinDuation * 2.5 milliseconds have passed since the
		/// minimum-duration reference, for example 250 ms for a setting of 100. Returns false while
		/// no reference is valid.
		/// </summary>
		private bool isMinDurationSatisified(int index) {
			bool aBool					= false;
			if (_minDurationTimeReferenceValid[index]) {
				TimeSpan interval		= TimeSpan.FromTicks(_minDurationTimeReference[index].Ticks);
				TimeSpan endTime		= TimeSpan.FromTicks(DateTime.Now.Ticks);
				if (endTime.Subtract(interval).CompareTo(new TimeSpan(0, 0, 0, 0, (int)(_sensorConfig._actuationMinDuation*2.5))) >= 0) {
					aBool				= true;
				}
			} else {
				aBool					= false;
			}
			return aBool;
		}
		/// <summary>
		/// Decides the latched input from the current on and off alerts. On alone gives On once the
		/// delay is charged, and off alone gives Off. When both are set, the alert that rose later
		/// wins, with a tie going to on. Anything else, including on while the delay is still
		/// charging, gives Inert.
		/// </summary>
		private LatchInputState stateOfLatchedChannelInput(SS200SensorConfig.Channel[] channels, int index) {
			LatchInputState returnValue	= LatchInputState.Inert;
			if (_onAlertNow[index] && !_offAlertNow[index])
			{
				if (delayFullyCharged(channels, index))
				{
					returnValue			= LatchInputState.On;
				} else {
					returnValue			= LatchInputState.Inert;
				}
			} else if (_offAlertNow[index] && !_onAlertNow[index]) {
				returnValue				= LatchInputState.Off;
			} else if (_onAlertNow[index] && _offAlertNow[index]) {
				if (_onAlertTimeReferenceValid[index] && _offAlertTimeReferenceValid[index])
				{
					if (_onAlertTimeReference[index].Ticks >= _offAlertTimeReference[index].Ticks)
					{
						if (delayFullyCharged(channels, index))
						{
							returnValue	= LatchInputState.On;
						} else {
							returnValue				= LatchInputState.Inert;
						}
					} else {
						returnValue				= LatchInputState.Off;
					}
				} else {
					returnValue				= LatchInputState.Inert;
				}
			} else {
				returnValue					= LatchInputState.Inert;
			}
			return returnValue;
		}
		/// <summary>
		/// Recomputes one output word per enabled channel from the slotted trackers and advances
		/// each channel's state machine; the replay thread calls it under _trackersMutex once per
		/// published interval. Disabled channels get a zero word and keep their state. The words
		/// are also copied to _prevChannelOutput for the next call.
		/// </summary>
		private int[] ChannelAlertZoneOutput(FileTracker[] trackers) {
			int[] outputBuffer					= new int[8];

			SS200SensorConfig.Channel[] channels	= _sensorConfig._channels;
			for (int i = 0; i < channels.Length; i++)
			{
				if (channels[i].Enabled)
				{
					SS200SensorConfig.Alert[] alerts	= channels[i].Alerts;
					_normalChannelInputNow[i]		= false;
					for (int a = 0; a < alerts.Length; a++)
					{
						if (alerts[a].Enabled)
						{
							// AND logic starts true and OR logic starts false, so an AND alert
							// with no enabled zones reports true and an OR alert reports false.
							bool thisAlertStatus			= false;
							if (alerts[a].Logic == SS200SensorConfig.OutputLogic.and) {
								thisAlertStatus	= true;
							}

							bool[] zonesStatus		= new bool[4];
							SS200SensorConfig.Zone[] zones	= alerts[a].Zones;
							for (int z = 0; z < zones.Length; z++)
							{
								if (zones[z].Enabled)
								{
									int qualifiedCount	= 0;
									float speed			= 0;
									// Counts the trackers that qualify for this zone and sums
									// their speeds for the dynamic density check.
									for (int tracker = 0; tracker < trackers.Length; tracker++)
									{
										if (trackers[tracker] != null) {
											bool complies;
											// On count channels, a tracker adds one pending pulse
											// the first time it qualifies; its per-channel flag
											// then stops it from being counted again.
											if (channels[i].Type == SS200SensorConfig.ChannelType.count) {
												complies		= TrackerMeetsCountZoneFilters(
													zones,
													trackers[tracker],
													z
													);

												if (complies && trackers[tracker]._channelPulseRecorded[i] == 0) {
													trackers[tracker]._channelPulseRecorded[i] = 1;
													_countBuffer[i] ++;
												}
											} else {
												complies		= TrackerMeetsZoneFilters(
													zones,
													trackers[tracker],
													z
													);
											}
											/****** if the channel type is a priority channel **********/
											if (channels[i].Type == SS200SensorConfig.ChannelType.priority && z == 0) {
												if (a == 0)
												{
													if (trackers[tracker].DiscoveryRange  < zones[z].DiscoveryRange) {
														complies				= false;
													}
												} else if (a == 1) {
													if (trackers[tracker].DiscoveryRange >= alerts[0].Zone1.DiscoveryRange) {
														complies				= false;
													}
												}
											}
											/****************************************************************/
											/*********************  Priority Channel Combo *********************/
											if (channels[0].Type == SS200SensorConfig.ChannelType.priority &&(_sensorConfig._comboChannels & 1) == 1 && channels[i].Type == SS200SensorConfig.ChannelType.priority) {
												if (complies) {
													int furthestChannel					= _sensorConfig._sortedPriorityChannels[_sensorConfig._sortedPriorityChannels.Length - 1];
													bool furthestMatchesThisZone		= false;
													
													for (int k=_sensorConfig._sortedPriorityChannels.Length - 2; k >= 0; k--) {
														if (trackers[tracker].DiscoveryRange >= channels[_sensorConfig._sortedPriorityChannels[k]].Alert1.Zone1.DiscoveryRange) {
															furthestChannel			= _sensorConfig._sortedPriorityChannels[k];
															furthestMatchesThisZone	= true;
														}
													}

													if (a == 0) {
														if (furthestMatchesThisZone && furthestChannel != i) {
															complies		= false;
														}
													} 

													if (a == 1) {
														if (furthestMatchesThisZone) {
															complies		= false;
														}
													}
												}
											}

											if (complies) {
												qualifiedCount				+=1;
												speed						+= trackers[tracker].Speed;
											}
										}
									}
									// Required for Channel Output calculation
									if (channels[i].Type == SS200SensorConfig.ChannelType.count) {
										if (_countBuffer[i] > 0 && (_prevChannelOutput[i] & 0x1) == 0) {
											_countBuffer[i] --;
											zonesStatus[z]								= true;
											outputBuffer[i]						|= (int) Math.Pow(2, (a*5 + z + 2));
										}
									} else {
										// Dynamic density: the zone turns on when the qualifying
										// count reaches an expected car count derived from zone
										// length, capacity, scale factor, average speed and
										// headway. With no qualifying tracker, the zone stays off.
										if (zones[z].DynamicDensityEnabled) {
											int thresh			= Math.Abs(zones[z].FarRange - zones[z].NearRange) * 5;
											int expectedCarCount = 0;
											if (qualifiedCount > 0) {
												speed			= (int) (speed / qualifiedCount + 0.5f);
												// Example: near 10 and far 30 give thresh 100, and
												// capacity 50 with scale 10 give 100*0.5*1.0 = 50.
												// An average speed of 30 with headway 20 gives
												// (int)(30*1.4667*2.0) = 88. Then (50 + 44) / 88 = 1
												// expected car, so one qualifying tracker turns the
												// zone on.
												int tempValue	= (int)(thresh * (zones[z].DDCapacity / 100.0f) * (zones[z].DDScaleFactor/10.0f));
												int tempValue2	= (int)((speed * 1.4667f) * (zones[z].DDHeadway/10.0f));
												if (tempValue2 <= 0) {
													tempValue2	= 1;
												}
												tempValue		= tempValue + (tempValue2 >> 1);
												expectedCarCount		= tempValue / tempValue2;
												if (qualifiedCount >= expectedCarCount) {
													zonesStatus[z]									= true;
													outputBuffer[i]						|= (int) Math.Pow(2, (a*5 + z + 2));
												}
											}
										} else {
											// Otherwise the zone is on when the qualifying count
											// lies between MinQualifiedCount and MaxQualifiedCount
											// inclusive. The zone bit records this raw result,
											// before any inversion.
											if (qualifiedCount >= zones[z].MinQualifiedCount &&	qualifiedCount <= zones[z].MaxQualifiedCount) {
												zonesStatus[z]									= true;
												outputBuffer[i]						|= (int) Math.Pow(2, (a*5 + z + 2));
											}
										}
									}

									// Inversion only changes what the alert logic sees, not the
									// zone bit already written into the output word.
									if (alerts[a].ZonesInverted[z]) {
										zonesStatus[z] = !zonesStatus[z];
									}
									if (alerts[a].Logic == SS200SensorConfig.OutputLogic.and) {
										if (!zonesStatus[z])	{
											thisAlertStatus	= false;
										}
									} else if (alerts[a].Logic == SS200SensorConfig.OutputLogic.or) {
										if (zonesStatus[z]) {
											thisAlertStatus	= true;
										}
									}
								}
							}
							// For latched types, each enabled alert 0 (on) or alert 1 (off) shifts
							// its previous result into the Last copy and clears Now before the new
							// result is set below; this is how rising edges are found.
							if (channels[i].Type != SS200SensorConfig.ChannelType.delayActOnly &&
								channels[i].Type != SS200SensorConfig.ChannelType.simple &&
								channels[i].Type != SS200SensorConfig.ChannelType.priority &&
								channels[i].Type != SS200SensorConfig.ChannelType.count) {

								if (a == 0) {
									_onAlertLast[i]		= _onAlertNow[i];
									_onAlertNow[i]		= false;
								} else if (a == 1) {
									_offAlertLast[i]	= _offAlertNow[i];
									_offAlertNow[i]		= false;
								}
							}

							if (thisAlertStatus) {
								// Sets alert a's bit, a*5+1: alert 0 is bit 1 and alert 1 is bit
								// 6.
								outputBuffer[i]		|= (int) Math.Pow(2, (a*5 + 1));

								if (channels[i].Type == SS200SensorConfig.ChannelType.delayActOnly ||
									channels[i].Type == SS200SensorConfig.ChannelType.simple ||
									channels[i].Type == SS200SensorConfig.ChannelType.priority ||
									channels[i].Type == SS200SensorConfig.ChannelType.count) {

									// record normal FSM queuing here
									_normalChannelInputNow[i] = true;
									// The delay timer starts on the cycle the input first appears,
									// unless a delay reference is still valid.
									if (!(_normalChannelInputLast[i]) && !_delayTimeReferenceValid[i]) {
										_delayTimeReference[i]						= DateTime.Now;
										_delayTimeReferenceValid[i]					= true;
									}
									// end  - record normal FSM queuing here
								} else if (a == 0) {
									// For latched types, a rising on alert restarts both the on
									// reference and the delay, and a rising off alert stamps the
									// off reference; stateOfLatchedChannelInput compares the two.
									_onAlertNow[i]		= true;
									if (!_onAlertLast[i]) {
										_onAlertTimeReference[i]					= DateTime.Now;
										_onAlertTimeReferenceValid[i]				= true;
										_delayTimeReference[i] = DateTime.Now;
										_delayTimeReferenceValid[i] = true;
									}
								} else if (a == 1) {
									_offAlertNow[i]		= true;
									if (!_offAlertLast[i]) {
										_offAlertTimeReference[i]					= DateTime.Now;
										_offAlertTimeReferenceValid[i]				= true;
									}
								}
							}
						}
					}


					// record normal FSM dequeue opportunity here
					if (channels[i].Type == SS200SensorConfig.ChannelType.delayActOnly ||
						channels[i].Type == SS200SensorConfig.ChannelType.simple ||
						channels[i].Type == SS200SensorConfig.ChannelType.priority ||
						channels[i].Type == SS200SensorConfig.ChannelType.count) {
						// When the input falls, the delay reference is dropped so that the next
						// onset starts a fresh delay.
						if (!_normalChannelInputNow[i] && _normalChannelInputLast[i]) {
							_delayTimeReferenceValid[i] = false;
						}
						_normalChannelInputLast[i]	= _normalChannelInputNow[i];
					}
	
					// Computed for every type, but only the latched types' branches below act on
					// it.
					LatchInputState latchState								= stateOfLatchedChannelInput(channels, i);


					// A latch On input cancels any running extend timer.
					if (latchState == LatchInputState.On) {
						_extendTimeReferenceValid[i]							= false;
					}



					// Each case writes bit 0 of the word and may move the channel to another
					// state. The four plain types follow _normalChannelInputNow, and the other
					// types follow the latch state.
					switch (_channelStates[i])
					{
						// Off: the output turns on once the input is present and the delay is
						// charged (latch On for latched types), and the minimum-duration timer
						// starts.
						case ChannelState.Off:
							if (channels[i].Type == SS200SensorConfig.ChannelType.delayActOnly ||
								channels[i].Type == SS200SensorConfig.ChannelType.simple ||
								channels[i].Type == SS200SensorConfig.ChannelType.priority ||
								channels[i].Type == SS200SensorConfig.ChannelType.count) {

								if (_normalChannelInputNow[i]) {
									if (delayFullyCharged(channels, i)) {
										outputBuffer[i]									|= 0x1;
										_channelStates[i]								= ChannelState.ActiveOn;
										_minDurationTimeReference[i]					= DateTime.Now;
										_minDurationTimeReferenceValid[i]				= true;
									} else {
										outputBuffer[i]									&= ~0x1;
									}
								} else {
									outputBuffer[i]										&= ~0x1;
								}
							} else {
								if (latchState == LatchInputState.On) {
									outputBuffer[i]									|= 0x1;
									_channelStates[i]								= ChannelState.ActiveOn;
									_minDurationTimeReference[i]					= DateTime.Now;
									_minDurationTimeReferenceValid[i]				= true;
								} else if (latchState == LatchInputState.Off) {
									outputBuffer[i]									&= ~0x1;
								} else if (latchState == LatchInputState.Inert) {
									outputBuffer[i]									&= ~0x1;
								}
							}
							break;
						// ActiveOn: the output stays on while the input lasts. When the input
						// ends, the channel goes to HoldOn if Extend is set or the minimum
						// duration is unmet, otherwise to Off. Latched types go to LatchOn instead
						// when the latch input turns Inert.
						case ChannelState.ActiveOn:
							if (channels[i].Type == SS200SensorConfig.ChannelType.delayActOnly ||
								channels[i].Type == SS200SensorConfig.ChannelType.simple ||
								channels[i].Type == SS200SensorConfig.ChannelType.priority ||
								channels[i].Type == SS200SensorConfig.ChannelType.count) {

								if (_normalChannelInputNow[i]) {
									outputBuffer[i]										|= 0x1;
								} else if (channels[i].Extend > 0 || !isMinDurationSatisified(i)) {
									outputBuffer[i]										|= 0x1;
									_channelStates[i]									= ChannelState.HoldOn;
									_extendTimeReference[i]								= DateTime.Now;
									_extendTimeReferenceValid[i]						= true;
								} else {
									outputBuffer[i]										&= ~0x1;
									_channelStates[i]									= ChannelState.Off;
								}
							}else {
								if (latchState == LatchInputState.On) {
									outputBuffer[i]										|= 0x1;
								} else if (latchState == LatchInputState.Off) {
									if (channels[i].Extend > 0 || !isMinDurationSatisified(i)) {
										outputBuffer[i]									|= 0x1;
										_channelStates[i]								= ChannelState.HoldOn;
										_extendTimeReference[i]							= DateTime.Now;
										_extendTimeReferenceValid[i]					= true;
									} else {
										outputBuffer[i]									&= ~0x1;
										_channelStates[i]								= ChannelState.Off;
									}
								} else if (latchState == LatchInputState.Inert) {
									outputBuffer[i]										|= 0x1;
									_latchTimeReference[i]								= DateTime.Now;
									_latchTimeReferenceValid[i]							= true;
									_channelStates[i]									= ChannelState.LatchOn;
								}
							}
							break;
						// LatchOn: with MDEnabled, the channel leaves after MaxLatched*10 seconds
						// (60 s for a value of 6), making the same HoldOn-or-Off choice. Until
						// then it follows the latch input and stays on while that input is Inert.
						case ChannelState.LatchOn:
							bool noMaxDurationChecking								= false;
							if (channels[i].MDEnabled) {
								if (_latchTimeReferenceValid[i]) {
									TimeSpan latchInterval							= TimeSpan.FromTicks(_latchTimeReference[i].Ticks);
									TimeSpan endTime								= TimeSpan.FromTicks(DateTime.Now.Ticks);
									TimeSpan difference								= endTime.Subtract(latchInterval);
									if (difference.CompareTo(new TimeSpan(0, 0, 0, 0, channels[i].MaxLatched*10*1000)) >= 0) {
										if (channels[i].Extend > 0 || !isMinDurationSatisified(i)) {
											outputBuffer[i]								|= 0x1;
											_channelStates[i]							= ChannelState.HoldOn;
											_extendTimeReference[i]						= DateTime.Now;
											_extendTimeReferenceValid[i]				= true;
										} else {
											outputBuffer[i]								&= ~0x1;
											_channelStates[i]							= ChannelState.Off;
										}
									} else {
										noMaxDurationChecking						= true;
									}
								} else {
									noMaxDurationChecking							= true;
								}
							} else {
								noMaxDurationChecking								= true;
							}
							
							if (noMaxDurationChecking) {
								if (latchState == LatchInputState.On) {
									outputBuffer[i]										|= 0x1;
									_channelStates[i]									= ChannelState.ActiveOn;
								} else if (latchState == LatchInputState.Off) {
									if (channels[i].Extend > 0 || !isMinDurationSatisified(i))
									{
										outputBuffer[i]									|= 0x1;
										_channelStates[i]								= ChannelState.HoldOn;
										_extendTimeReference[i]							= DateTime.Now;
										_extendTimeReferenceValid[i]					= true;
									} else {
										outputBuffer[i]									&= ~0x1;
										_channelStates[i]								= ChannelState.Off;
									}
								} else if (latchState == LatchInputState.Inert) {
									outputBuffer[i]										|= 0x1;
								}
							}
							break;
						// HoldOn: a returning input with the delay charged, or a latch On, goes
						// back to ActiveOn with a new minimum-duration start. Otherwise the output
						// stays on until the minimum duration is met, and then until Extend
						// seconds have passed since HoldOn began.
						case ChannelState.HoldOn:
							bool noLatchStateChecking	= false;
							if (channels[i].Type == SS200SensorConfig.ChannelType.delayActOnly ||
								channels[i].Type == SS200SensorConfig.ChannelType.simple ||
								channels[i].Type == SS200SensorConfig.ChannelType.priority ||
								channels[i].Type == SS200SensorConfig.ChannelType.count) {

								if (_normalChannelInputNow[i]) {
									if (delayFullyCharged(channels, i)) {
										outputBuffer[i]									|= 0x1;
										_channelStates[i]								= ChannelState.ActiveOn;
										_minDurationTimeReference[i]					= DateTime.Now;
										_minDurationTimeReferenceValid[i]				= true;
									} else {
										noLatchStateChecking	= true;
									}
								} else {
									noLatchStateChecking	= true;
								}
							} else {
								if (latchState == LatchInputState.On) {
									outputBuffer[i]										|= 0x1;
									_channelStates[i]									= ChannelState.ActiveOn;
									_minDurationTimeReference[i]						= DateTime.Now;
									_minDurationTimeReferenceValid[i]					= true;
								} else if (latchState == LatchInputState.Off) {
									noLatchStateChecking	= true;
								} else if (latchState == LatchInputState.Inert) {
									noLatchStateChecking	= true;
								}
							}

							if (noLatchStateChecking) {
								if (!isMinDurationSatisified(i)) {
									outputBuffer[i]										|= 0x1;
								} else if (channels[i].Extend > 0)
								{
									// Without a valid extend reference, the channel goes straight
									// to Off.
									if (_extendTimeReferenceValid[i])
									{
										TimeSpan interval								= TimeSpan.FromTicks(_extendTimeReference[i].Ticks);
										TimeSpan endTime								= TimeSpan.FromTicks(DateTime.Now.Ticks);
										TimeSpan difference								= endTime.Subtract(interval);
										if (difference.CompareTo(new TimeSpan(0, 0, 0, 0, (int)(channels[i].Extend*1000))) >= 0)
										{
											outputBuffer[i]								&= ~0x1;
											_channelStates[i]							= ChannelState.Off;
										} else {
											outputBuffer[i]								|= 0x1;
										}
									} else {
										outputBuffer[i]									&= ~0x1;
										_channelStates[i]								= ChannelState.Off;
									}
								}
							}
							break;
					}
				}
			}

			//++ Priority Channel Combos
			if (channels[0].Type == SS200SensorConfig.ChannelType.priority && (_sensorConfig._comboChannels & 1) == 1) {
				for (int o=0; o < outputBuffer.Length; o++) {
					if ((outputBuffer[o] & 1) == 1) {
						outputBuffer[0] |= 1;
					}
				}
			}


			// Saved for the next call, where count channels check the previous cycle's bit 0.
			outputBuffer.CopyTo(_prevChannelOutput, 0);
			return outputBuffer;
		}
		/// <summary>
		/// Returns 32 when the tracker qualifies for the zones named by the request byte, else 0.
		/// Bits 0-2 pick the channel, bits 3-4 the alert and bits 5-6 the zone; for example, 0x2A
		/// is channel 2, alert 1, zone 1. Type 0 widens the search to alerts and zones 0-3, type 1
		/// to all four zones of the named alert, and any other type checks the single zone.
		/// </summary>
		private byte TrackerHighlight(FileTracker tracker, int type, byte reference) {

			
			int channel				= (reference & 7);
			int firstAlert			= (reference & 0x18) >> 3;
			int firstZone			= (reference & 0x60) >> 5;

			int lastAlert			= firstAlert + 1;
			int lastZone			= firstZone + 1;

			switch (type)
			{
				case 0: // Frame request
					firstAlert		= 0;
					firstZone		= 0;
					lastAlert		= 4;
					lastZone		= 4;
					break;
				case 1:	// channel request
					firstZone		= 0;
					lastZone		= 4;
					break;
				case 2:	// single zone request
					break;
			}
			SS200SensorConfig.Channel chan	= _sensorConfig._channels[channel];
			bool returnValue				= false;

			if (chan.Enabled) {
				for (int a=firstAlert; a < lastAlert; a++) {
					if (chan.Alerts[a].Enabled) {
						for (int z=firstZone; z < lastZone; z++) {
							returnValue	= TrackerMeetsZoneFilters(chan.Alerts[a].Zones, tracker, z);
							// Applies the same priority discovery rule as ChannelAlertZoneOutput
							// but without the combo rule; count channels are tested with the
							// ordinary zone filter here.
							if (chan.Type == SS200SensorConfig.ChannelType.priority && z == 0) {
								if (a == 0)
								{
									if (tracker.DiscoveryRange < chan.Alerts[a].Zone1.DiscoveryRange) {
										returnValue = false;
									}
								} else if (a == 1) {
									if (tracker.DiscoveryRange >= chan.Alerts[0].Zone1.DiscoveryRange) {
										returnValue = false;
									}
								}
							}

							// The first match ends both loops.
							if (returnValue) {
								break;
							}
						}
					}
					if (returnValue) {
						break;
					}
				}
			}


			return (byte) (returnValue ? 32 : 0 );
		}
		/// <summary>
		/// A zone passes a tracker when each enabled filter has it strictly inside its range, so
		/// values equal to a bound fail: MinSpeed 20 and MaxSpeed 40 pass only speeds above 20 and
		/// below 40. A zero speed gives an ETA of -1, which fails an enabled ETA filter unless
		/// MinETA is below -1.
		/// </summary>
		private bool CheckFilters(SS200SensorConfig.Zone zone, FileTracker tracker) {
			bool returnValue	= false;
			bool etaComplies	= false;
			bool speedComplies	= false;

			// The ETA is (distance + stopbar distance) / speed * 0.682, rounded to one decimal
			// place. For example, (400+40)/30*0.682 = 10.00, which gives 10.0. A speed of zero
			// gives no ETA, -1, like the tracker's own ETA.
			float tempETA		= tracker.Speed == 0 ? -1f : (int) ((((tracker.Distance + _sensorConfig._distanceToStopbar) / tracker.Speed) * 0.682f) * 10 + 0.5) / 10f;
			if (zone.ETAEnabled) {
				if (zone.MaxETA <= tempETA || zone.MinETA >= tempETA) {
					etaComplies	= false;
				} else {
					etaComplies	= true;
				}
			} else {
				etaComplies		= true;
			}

			if (zone.SpeedEnabled) {
				if (zone.MaxSpeed <= tracker.Speed || zone.MinSpeed >= tracker.Speed) {
					speedComplies	= false;
				} else {
					speedComplies	= true;
				}
			} else {
				speedComplies		= true;
			}

			if (speedComplies & etaComplies) {
				returnValue		= true;
			}

			return returnValue;
		}
		/// <summary>
		/// Speed-only form of CheckFilters with the same strict bounds; count zones ignore ETA.
		/// </summary>
		private bool CheckCountZoneFilters(SS200SensorConfig.Zone zone, FileTracker tracker) {
			bool returnValue	= false;

			bool speedComplies	= false;


			if (zone.SpeedEnabled) {
				if (zone.MaxSpeed <= tracker.Speed || zone.MinSpeed >= tracker.Speed) {
					speedComplies	= false;
				} else {
					speedComplies	= true;
				}
			} else {
				speedComplies		= true;
			}

			if (speedComplies) {
				returnValue		= true;
			}

			return returnValue;
		}

		/// <summary>
		/// Decides whether zone curZone claims the tracker. Up to three passes run over the enabled
		/// zones, and the first zone that both matches the pass and passes CheckFilters claims the
		/// tracker. A tracker therefore counts for at most one zone, and the method returns true
		/// only if that zone is curZone. A zone that matches geometrically but fails the filters
		/// does not stop the search.
		/// </summary>
		private bool TrackerMeetsZoneFilters(SS200SensorConfig.Zone[] zones, FileTracker tracker, int curZone) {

			bool returnValue		= false;
			bool zoneFound			= false;


			if (!zones[curZone].Enabled) {
				return returnValue;
			}
			// Direction 1: pass one tests the tracker point, Distance / 5, against each zone
			// rectangle. Pass two tests whether the span from that point to point + virtual length
			// / 5 holds a zone's full height. Pass three tests the point moved forward by the
			// virtual length.
			if (_sensorConfig._trafficDirection == 1) {
				// Check for trackers already inside the detectzone
				for (int i = 0; i < zones.Length; i++ ) {
					SS200SensorConfig.Zone zone		= zones[i];
					if (zone.Enabled) {
						int tempDist				= (int) (tracker.Distance / 5.0);
						if (zone.Rect.Contains(0, tempDist)) {
							zoneFound				= CheckFilters(zone, tracker);
							if (zoneFound) {
								if (i == curZone) {
									returnValue		= true;
								}
								break;
							}
						}
					}
				}

				if (!zoneFound) {
					for (int i = 0; i < zones.Length; i++ ) {
						SS200SensorConfig.Zone zone			= zones[i];
						if (zone.Enabled) {
							int tempDist					= (int) (tracker.Distance / 5.0);
							int virtLength					= (int) (_sensorConfig._virtualLength / 5.0);

							// Example: a Distance of 200 and virtual length of 20 give a span from
							// 40 to 44. It holds a zone only if the zone's rectangle starts at 40
							// or later and ends by 44.
							Rectangle trackerRect				= new Rectangle(0, tempDist, 5, virtLength);
							if (trackerRect.Contains(new Rectangle(2, zone.Rect.Y, 1, zone.Rect.Height))) {
								zoneFound						= CheckFilters(zone, tracker);
								if (zoneFound) {
									if (i == curZone) {
										returnValue				= true;
									}
									break;
								}
							}	
						}
					}
				}

				// Check for trackers about to enter the detect zone
				if (!zoneFound) {
					for (int i = 0; i < zones.Length; i++ ) {
						SS200SensorConfig.Zone zone		= zones[i];
						if (zone.Enabled) {
							int tempDist				= (int) (tracker.Distance / 5.0 + _sensorConfig._virtualLength / 5.0);
							if (zone.Rect.Contains(0, tempDist)) {
								zoneFound				= CheckFilters(zone, tracker);
								if (zoneFound) {
									if (i == curZone) {
										returnValue		= true;
									}
									break;
								}
							}	
						}
					}
				}
			} else { // Traffic is coming towards the sensor
				// Check for trackers already inside the detectzone
				for (int i = 0; i < zones.Length; i++ ) {
					// Other directions run the same three passes mirrored, with the span and the
					// shifted point lying below the tracker point instead of above it.
					SS200SensorConfig.Zone zone			= zones[i];
					if (zone.Enabled) {
						int tempDist					= (int) (tracker.Distance / 5.0);
						if (zone.Rect.Contains(0, tempDist)) {
							zoneFound					= CheckFilters(zone, tracker);
							if (zoneFound) {
								if (i == curZone) {
									returnValue			= true;
								}
								break;
							}
						}
					}
				}

				if (!zoneFound) {
					for (int i = 0; i < zones.Length; i++ ) {
						SS200SensorConfig.Zone zone			= zones[i];
						if (zone.Enabled) {
							int tempDist					= (int) (tracker.Distance / 5.0);
							int virtLength					= (int) (_sensorConfig._virtualLength / 5.0);

							// The span ends at the tracker point instead of starting there.
							int trackerStartY					= tempDist - virtLength;
							Rectangle trackerRect				= new Rectangle(0, trackerStartY, 5, virtLength);
							if (trackerRect.Contains(new Rectangle(2, zone.Rect.Y, 1, zone.Rect.Height))) {
								zoneFound						= CheckFilters(zone, tracker);
								if (zoneFound) {
									if (i == curZone) {
										returnValue				= true;
									}
									break;
								}
							}
						}
					}
				}

				// Check for trackers about to enter the detect zone
				if (!zoneFound) {
					for (int i = 0; i < zones.Length; i++ ) {
						SS200SensorConfig.Zone zone			= zones[i];
						if (zone.Enabled) {
							// Pass three moves the point back by the virtual length.
							int tempDist					= (int) (tracker.Distance / 5.0 - _sensorConfig._virtualLength / 5.0);
							if (zone.Rect.Contains(0, tempDist)) {
								zoneFound					= CheckFilters(zone, tracker);
								if (zoneFound) {
									if (i == curZone) {
										returnValue			= true;
									}
									break;
								}
							}	
						}
					}
				}
			}
			return returnValue;
		}
		/// <summary>
		/// Count-zone test that only zone index 0 can satisfy, returning true only when curZone is
		/// 0. For direction 1 the tracker needs a discovery point at or above the rectangle's Y and
		/// a current point at or below Y + Height; other directions swap the two bounds. With Y 40
		/// and Height 10, a tracker discovered at Distance 250 (point 50) and now at 225 (point 45)
		/// qualifies.
		/// </summary>
		private bool TrackerMeetsCountZoneFilters(SS200SensorConfig.Zone[] zones, FileTracker tracker, int curZone) {

			bool returnValue		= false;
			bool zoneFound			= false;


			if (!zones[curZone].Enabled) {
				return returnValue;
			}
			SS200SensorConfig.Zone zone			= zones[0];
			if (zone.Enabled) {
				int tempDist					= (int) (tracker.Distance / 5.0);
				int discoveryDist				= (int) (tracker.DiscoveryRange / 5.0);

				if (_sensorConfig._trafficDirection == 1) {
					// When the speed filter is enabled, the current point must also lie inside the
					// rectangle.
					if (discoveryDist >= zone.Rect.Y) {
						if (tempDist <= zone.Rect.Y + zone.Rect.Height) {
							if (zone.SpeedEnabled) {
								if (tempDist <= zone.Rect.Y + zone.Rect.Height && 
									tempDist >= zone.Rect.Y) {
									zoneFound	= CheckCountZoneFilters(zone, tracker);
								}
							} else {
								zoneFound		= true;
							}
							if (zoneFound) {
								if (curZone == 0) {
									returnValue		= true;
								}
							}
						}
					}
				} else {
					if (discoveryDist <= zone.Rect.Y + zone.Rect.Height) {
						if (tempDist >= zone.Rect.Y) {
							if (zone.SpeedEnabled) {
								if (tempDist <= zone.Rect.Y + zone.Rect.Height && 
									tempDist >= zone.Rect.Y) {
									zoneFound	= CheckCountZoneFilters(zone, tracker);
								}
							} else {
								zoneFound		= true;
							}
							if (zoneFound) {
								if (curZone == 0) {
									returnValue		= true;
								}
							}
						}
					}
				}
			}
			return returnValue;
		}

		/****************************************************************
		 * Stop()
		 * @return
		 * int
		 *	
		 * This function will cause the emulation and replay threads to
		 * be killed, and the internal emulation variables to be reset to 
		 * their default values.
		 ***************************************************************/
		public int Stop() {
			// kill internal emulation thread
			_modeTimer.Enabled			= false;
			// Stops the mode timer, asks the replay thread to finish and polls every 50 ms until
			// the thread reports itself killed. Start must have run first, because _modeTimer and
			// _logReplayThread are created there. The configuration is not saved here.
			_killLogReplayThread = true;
			while (!_logReplayThreadKilled && _logReplayThread != null) {
				Thread.Sleep(50);
			}
			_isRunning = false;
			return 1;
		}

		/****************************************************************
		 * ProcessRequest()
		 * @param request
		 * @param rxBuf
		 * @return 
		 * WxError
		 *	
		 * This function will take the request packet and fill a response
		 * packet with the simulated data for that request.
		 ***************************************************************/
		public WxError ProcessRequest(Z0Packet request, ref byte[] rxBuf) {
			// A null rxBuf gets no response. Headers that are not recognised succeed.
			if (rxBuf == null) {
				return WxError.UNAVAILABLE;
			}

			// Dispatches on the packet header. Get handlers fill the matching set message and
			// reply with its encoded payload, so replies use the set format. Set handlers decode
			// the request through the matching get message and change _sensorConfig in memory; SE
			// writes it to the file.
			switch (request.Header) {
				case "X5":
					return X5Response(request, ref rxBuf);
				case "XC":
					return XCResponse(request, ref rxBuf);
				case "S0":
					return S0Response(request, ref rxBuf);
				case "S1":
					return S1Response(request, ref rxBuf);
				case "S01":
					return S01Response(request, ref rxBuf);
				case "S11":
					return S11Response(request, ref rxBuf);
				case "S02":
					return S02Response(request, ref rxBuf);
				case "S12":
					return S12Response(request, ref rxBuf);
				case "S6":
					return S6Response(request, ref rxBuf);
				case "SA":
					return SAResponse(request, ref rxBuf);
				case "SD":
					return SDResponse(request, ref rxBuf);
				case "SE":
					return SEResponse(request, ref rxBuf);
				case "SH":
					return SHResponse(request, ref rxBuf);
				case "SM0":
					return SM0Response(request, ref rxBuf);
				case "SM1":
					return SM1Response(request, ref rxBuf);
				case "SM2":
					return SM2Response(request, ref rxBuf);
				case "SN0":
					return SN0Response(request, ref rxBuf);
				case "SN1":
					return SN1Response(request, ref rxBuf);
				case "SN2":
					return SN2Response(request, ref rxBuf);
				case "SP0":
					return SP0Response(request, ref rxBuf);
				case "SP1":
					return SP1Response(request, ref rxBuf);
				case "SQ0":
					return SQ0Response(request, ref rxBuf);
				case "SQ1":
					return SQ1Response(request, ref rxBuf);
				case "SR0":
					return SR0Response(request, ref rxBuf);
				case "SR1":
					return SR1Response(request, ref rxBuf);
				case "XJ":
					return XJResponse(request, ref rxBuf);
				case "XU0":
					return XU0Response(request, ref rxBuf, 0);
				case "XU1":
					return XU0Response(request, ref rxBuf, 1);
				case "XU2":
					return XU0Response(request, ref rxBuf, 2);
				case "XU3":
					return XU0Response(request, ref rxBuf, 3);

				// simulator specific commands being tested for possible inclusion in the actual driver
				case "D0Default":		// default the sensor
					return D0DefaultResponse(request, ref rxBuf);
				case "B0":
					return B0Response(request, ref rxBuf);

				// Commands with no effect on the virtual sensor (multidrop, simple protocol,
				// firewall, push, reset, upgrade) are acknowledged.
				default:
					FormatResult("Success", ref rxBuf, false);
					return WxError.NO_ERROR;
			}
		}
		/// <summary>
		/// Accepts only an empty payload and replies "Success".
		/// </summary>
		private WxError X5Response(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length == 0) {
				FormatResult("Success", ref rxBuf, false);
				return WxError.NO_ERROR;
			}
			return WxError.BAD_PACKET;
		}
		/// <summary>
		/// Accepts only an empty payload and always replies "0".
		/// </summary>
		private WxError XCResponse(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length == 0) {
				FormatResult("0", ref rxBuf, false);
				return WxError.NO_ERROR;
			}
			return WxError.BAD_PACKET;
		}
		/// <summary>
		/// Replies with the general settings encoded as an S1 set message.
		/// </summary>
		private WxError S0Response(Z0Packet request, ref byte[] rxBuf) {
			if (request.Payload.Length == 0) {
				S1_SetConfigSettingsMsg msg	= new S1_SetConfigSettingsMsg(null);
				msg.SerialNumber			= _sensorConfig._serialNum;
				msg.Description				= _sensorConfig._description;
				msg.Location				= _sensorConfig._location;
				msg.Orientation				= _sensorConfig._orientation;
				msg.MultiDropID				= _sensorConfig._multidropID;
				msg.RS232_BaudRate			= (SerialComm.Baud) _sensorConfig._rs232Baud;
				msg.RS485_BaudRate			= (SerialComm.Baud) _sensorConfig._rs485Baud;
				msg.SpeedTag				= _sensorConfig._triggerSpeedTag;
				FormatResult(msg.RequestPacket.Payload, ref rxBuf, true);
				return WxError.NO_ERROR;
			}
			return WxError.BAD_PACKET;
		}
		/// <summary>
		/// Decodes the request as an S0 reply and copies each field into the configuration; the
		/// payload length is not checked.
		/// </summary>
		private WxError S1Response(Z0Packet request, ref byte[] rxBuf) {
			S0_GetConfigSettingsMsg configMsg		= new S0_GetConfigSettingsMsg();
			configMsg.ResponsePacket				= request;
			_sensorConfig._serialNum				= configMsg.SerialNumber;
			_sensorConfig._description				= configMsg.Description;
			_sensorConfig._location					= configMsg.Location;
			_sensorConfig._orientation				= configMsg.Orientation;
			_sensorConfig._multidropID				= configMsg.MultiDropID;
			_sensorConfig._rs232Baud				= (int) configMsg.RS232_BaudRate;
			_sensorConfig._rs485Baud				= (int) configMsg.RS485_BaudRate;
			_sensorConfig._triggerSpeedTag			= configMsg.SpeedTag;
			FormatResult("Success", ref rxBuf, false);
			return WxError.NO_ERROR;
		}
		/// <summary>
		/// Replies with units, PGA and push settings in the S11 format.
		/// </summary>
		private WxError S01Response(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length == 0) {
				S11_SetConfigSettingsMsg msg	= new S11_SetConfigSettingsMsg(null);
				msg.Units						= _sensorConfig._units;
				msg.PGAControl					= _sensorConfig._pga;
				msg.PushSettingsControl			= _sensorConfig._pushSettings;
				FormatResult(msg.RequestPacket.Payload, ref rxBuf, true);
				return WxError.NO_ERROR;
			}
			return WxError.BAD_PACKET;
		}
		/// <summary>
		/// Stores units, PGA and push settings from a request decoded as an S01 reply.
		/// </summary>
		private WxError S11Response(Z0Packet request, ref byte[] rxBuf) {
			S01_GetConfigSettingsMsg configMsg			= new S01_GetConfigSettingsMsg();
			configMsg.ResponsePacket					= request;
			_sensorConfig._units						= configMsg.Units;
			_sensorConfig._pga							= configMsg.PGAControl;
			_sensorConfig._pushSettings					= configMsg.PushSettingsControl;
			FormatResult("Success", ref rxBuf, false);
			return WxError.NO_ERROR;
		}
		/// <summary>
		/// The discovery ranges reported for channels 1-3 are the alert 1, zone 1 ranges that the
		/// priority rules in ChannelAlertZoneOutput compare against.
		/// </summary>
		private WxError S02Response(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length == 0) {
				S12_SetConfigSettingsMsg msg	= new S12_SetConfigSettingsMsg(null);
				msg.DiscoveryRangeCh1			= _sensorConfig._channels[0].Alert1.Zone1.DiscoveryRange;
				msg.DiscoveryRangeCh2			= _sensorConfig._channels[1].Alert1.Zone1.DiscoveryRange;
				msg.DiscoveryRangeCh3			= _sensorConfig._channels[2].Alert1.Zone1.DiscoveryRange;
				msg.ComboChannel				= _sensorConfig._comboChannels;
				msg.RFChannel					= _sensorConfig._rfChannel;
				msg.RS232Delay					= _sensorConfig._rs232Delay;
				msg.RS485Delay					= _sensorConfig._rs485Delay;
				msg.SourceMode					= _sensorConfig._sourceMode;
				FormatResult(msg.RequestPacket.Payload, ref rxBuf, true);
				return WxError.NO_ERROR;
			}
			return WxError.BAD_PACKET;
		}
		/// <summary>
		/// Writes the three discovery ranges straight into alert 1, zone 1 of channels 1-3, along
		/// with combo, RF, delay and source settings.
		/// </summary>
		private WxError S12Response(Z0Packet request, ref byte[] rxBuf) {
			S02_GetConfigSettingsMsg msg			= new S02_GetConfigSettingsMsg();
			msg.ResponsePacket						= request;
			_sensorConfig._channels[0].Alert1.Zone1.DiscoveryRange	= msg.DiscoveryRangeCh1;
			_sensorConfig._channels[1].Alert1.Zone1.DiscoveryRange	= msg.DiscoveryRangeCh2;
			_sensorConfig._channels[2].Alert1.Zone1.DiscoveryRange	= msg.DiscoveryRangeCh3;
			_sensorConfig._comboChannels						= msg.ComboChannel;
			_sensorConfig._rfChannel							= msg.RFChannel;
			_sensorConfig._rs232Delay							= msg.RS232Delay;
			_sensorConfig._rs485Delay							= msg.RS485Delay;
			_sensorConfig._sourceMode							= msg.SourceMode;
			FormatResult("Success", ref rxBuf, false);

			return WxError.NO_ERROR;
		}
		/// <summary>
		/// Reports the current mode number as text, for example "1" after the mode timer has moved
		/// on from mode 0.
		/// </summary>
		private WxError S6Response(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length == 0) {
				FormatResult(_sensorConfig._currentMode.ToString(), ref rxBuf, false);
				return WxError.NO_ERROR;
			}
			return WxError.BAD_PACKET;
		}
		/// <summary>
		/// Reports a fixed version string built around _version.
		/// </summary>
		private WxError SAResponse(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length == 0) {
				FormatResult("DSP      Virtual:" + _version + " FPGA  n/a  ", ref rxBuf, false);
				return WxError.NO_ERROR;
			}
			return WxError.BAD_PACKET;
		}
		/// <summary>
		/// Takes a one-byte mode decoded through S6_GetModeMsg. A resume request while in mode 8
		/// swaps the current and last modes, returning to whatever preceded mode 8; any other
		/// request records the current mode as last and applies the new one. Entering mode 0 resets
		/// the motion thresholds, and ModeTimerTick later moves mode 0 on to 1.
		/// </summary>
		private WxError SDResponse(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length == 1) {
				S6_GetModeMsg mode	= new S6_GetModeMsg();
				mode.ResponsePacket	= request;
				if (mode.Mode == S6_GetModeMsg.SensorMode.auto_config_resume && _sensorConfig._currentMode == 8) {
					int temp		= _lastMode;
					_lastMode		= _sensorConfig._currentMode;
					_sensorConfig._currentMode = temp;  
				} else {
					_lastMode		= _sensorConfig._currentMode;
					_sensorConfig._currentMode = (int) mode.Mode;
				}

				if (_sensorConfig._currentMode == 0) {
					_sensorConfig.ResetMotionThresholds();
				}
				FormatResult("Success", ref rxBuf, false);
				return WxError.NO_ERROR;
			}
			return WxError.BAD_PACKET;
		}
		/// <summary>
		/// Writes the configuration to the simulation file; a failed save replies "Failure" with
		/// INVALID_SENSOR_STATE.
		/// </summary>
		private WxError SEResponse(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length == 0) {
				if (SaveConfig()) {
					FormatResult("Success", ref rxBuf, false);
					return WxError.NO_ERROR;
				} else {
					FormatResult("Failure", ref rxBuf, false);
					return WxError.INVALID_SENSOR_STATE;
				}
			}
			return WxError.BAD_PACKET;
		}
		/// <summary>
		/// Replies with the configured current port text.
		/// </summary>
		private WxError SHResponse(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length == 0) {
				FormatResult(_sensorConfig._currentPort, ref rxBuf, false);
				return WxError.NO_ERROR;
			}
			return WxError.BAD_PACKET;
		}
		/// <summary>
		/// Parses the algorithm parameters from a non-empty payload into the configuration. The
		/// replay thread reads direction, beam direction, stopbar distance and virtual length live,
		/// so changes to these take effect on its next reads.
		/// </summary>
		private WxError SM0Response(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length > 0) {
				SM0_SetADAlgorithmParametersMsg msg		= new SM0_SetADAlgorithmParametersMsg(request.Payload);
				_sensorConfig._trafficDirection			= msg.TrafficDirection;
				_sensorConfig._beamDirection			= msg.BeamDirection;
				_sensorConfig._distanceToStopbar		= msg.StopbarRange;
				_sensorConfig._sensorHeight				= msg.SensorHeight;
				_sensorConfig._sensorOffset				= msg.SensorOffset;
				_sensorConfig._virtualLength			= msg.VirtualLength;
				_sensorConfig._WWDITimer				= msg.WWDITimer;
				_sensorConfig._WWDIOnThreshold			= msg.WWDIOnThreshold;
				_sensorConfig._WWDIOffThreshold			= msg.WWDIOffThreshold;
				_sensorConfig._actuationMinDuation		= msg.ActuationMinDuration;
				_sensorConfig._actuationPushFrequency	= msg.ActuationPushFrequency;
				_sensorConfig._triggerSpeedChannel		= msg.TriggerSpeedChannel;
				_sensorConfig._trackerDiscoveryTime		= msg.TrackerDiscoveryTime;
				_sensorConfig._trackPointVitality		= msg.TrackPointVitality;
				_sensorConfig._trackerMatchProximity	= msg.TrackerMatchProximity;
				_sensorConfig._trackerMergeProximity	= msg.TrackerMergeProximity;
				_sensorConfig._trackerMinExtension		= msg.TrackerMinExtension;
				_sensorConfig._trackerMaxExtension		= msg.TrackerMaxExtension;
				_sensorConfig._trackerPassingSpeed		= msg.TrackerPassingSpeed;

				FormatResult("Success", ref rxBuf, false);
				return WxError.NO_ERROR;
			} else {
				FormatResult("Success", ref rxBuf, false);
				return WxError.BAD_PACKET;
			}
		}
		/// <summary>
		/// Stores thresholds 1 to 60 from a non-empty payload.
		/// </summary>
		private WxError SM1Response(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length > 0) {
				SM1_SetADMotionThresholdsMsg msg		= new SM1_SetADMotionThresholdsMsg(request.Payload);
				_sensorConfig._motionThresholds1		= msg.Thresholds1to60;

				FormatResult("Success", ref rxBuf, false);
				return WxError.NO_ERROR;
			} else {
				FormatResult("Success", ref rxBuf, false);
				return WxError.BAD_PACKET;
			}
		}
		/// <summary>
		/// Stores thresholds 61 to 120 from a non-empty payload.
		/// </summary>
		private WxError SM2Response(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length > 0) {
				SM2_SetADMotionThresholdsMsg msg		= new SM2_SetADMotionThresholdsMsg(request.Payload);
				_sensorConfig._motionThresholds2		= msg.Thresholds61to120;

				FormatResult("Success", ref rxBuf, false);
				return WxError.NO_ERROR;
			} else {
				FormatResult("Success", ref rxBuf, false);
				return WxError.BAD_PACKET;
			}
		}
		/// <summary>
		/// Returns the current parameters in the SM0 encoding, assigned directly to rxBuf.
		/// </summary>
		private WxError SN0Response(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length == 0) {
				SM0_SetADAlgorithmParametersMsg msg		= new SM0_SetADAlgorithmParametersMsg(null);
				msg.TrafficDirection					= _sensorConfig._trafficDirection;
				msg.BeamDirection						= _sensorConfig._beamDirection;
				msg.StopbarRange						= _sensorConfig._distanceToStopbar;
				msg.SensorHeight						= _sensorConfig._sensorHeight;
				msg.SensorOffset						= _sensorConfig._sensorOffset;
				msg.VirtualLength						= _sensorConfig._virtualLength;
				msg.WWDITimer							= _sensorConfig._WWDITimer;
				msg.WWDIOnThreshold						= _sensorConfig._WWDIOnThreshold;
				msg.WWDIOffThreshold					= _sensorConfig._WWDIOffThreshold;
				msg.ActuationMinDuration				= _sensorConfig._actuationMinDuation;
				msg.ActuationPushFrequency				= _sensorConfig._actuationPushFrequency;
				msg.TriggerSpeedChannel					= _sensorConfig._triggerSpeedChannel;
				msg.TrackerDiscoveryTime				= _sensorConfig._trackerDiscoveryTime;
				msg.TrackPointVitality					= _sensorConfig._trackPointVitality;
				msg.TrackerMatchProximity				= _sensorConfig._trackerMatchProximity;
				msg.TrackerMergeProximity				= _sensorConfig._trackerMergeProximity;
				msg.TrackerMinExtension					= _sensorConfig._trackerMinExtension;
				msg.TrackerMaxExtension					= _sensorConfig._trackerMaxExtension;
				msg.TrackerPassingSpeed					= _sensorConfig._trackerPassingSpeed;
				rxBuf									= msg.RequestPacket.Payload;

				return WxError.NO_ERROR;
			}
			return WxError.BAD_PACKET;
		}
		/// <summary>
		/// Returns thresholds 1 to 60 in the SM1 encoding.
		/// </summary>
		private WxError SN1Response(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length == 0) {
				SM1_SetADMotionThresholdsMsg msg	= new SM1_SetADMotionThresholdsMsg(null);
				msg.Thresholds1to60					= _sensorConfig._motionThresholds1;
				rxBuf								= msg.RequestPacket.Payload;

				return WxError.NO_ERROR;
			}
			return WxError.BAD_PACKET;
		}
		private WxError SN2Response(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length == 0) {
				SM2_SetADMotionThresholdsMsg msg	= new SM2_SetADMotionThresholdsMsg(null);
				msg.Thresholds61to120				= _sensorConfig._motionThresholds2;
				rxBuf								= msg.RequestPacket.Payload;

				return WxError.NO_ERROR;
			}
			return WxError.BAD_PACKET;
		}
		/// <summary>
		/// A 15-byte payload decoded as SP0 sets the one zone picked by the channel, alert and zone
		/// indexes it carries. Afterwards the channel's state machine is reset to Off and the
		/// priority channel order is re-sorted.
		/// </summary>
		private WxError SP0Response(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length == 15) {
				SP0_SetZoneConfigMsg msg						= new SP0_SetZoneConfigMsg();
				msg.RequestPacket								= request;
				SS200SensorConfig.Zone zone						= _sensorConfig._channels[msg.ChannelIndex].Alerts[msg.AlertIndex].Zones[msg.ZoneIndex];
				zone.Enabled									= msg.ZoneEnable;
				zone.NearRange									= msg.RangeMin;
				zone.FarRange									= msg.RangeMax;
				zone.SpeedEnabled								= msg.SpeedEnable;
				zone.MinSpeed									= msg.SpeedMin;
				zone.MaxSpeed									= msg.SpeedMax;
				zone.ETAEnabled									= msg.EtaEnable;
				zone.MinETA										= msg.EtaMin;
				zone.MaxETA										= msg.EtaMax;
				zone.DynamicDensityEnabled						= msg.DynamicDensityEnable;
				zone.DDHeadway									= msg.DDHeadway;
				zone.DDScaleFactor								= msg.DDScaleFactor;
				zone.DDCapacity									= msg.DDCapacity;
				zone.MinQualifiedCount							= msg.QCountMin;
				zone.MaxQualifiedCount							= msg.QCountMax;
				FormatResult("Success", ref rxBuf, false);

				ResetChannelOutput(msg.ChannelIndex);
				_sensorConfig.SortPriorityChannels();
	
				return WxError.NO_ERROR;
			}
			return WxError.BAD_PACKET;
		}
		/// <summary>
		/// The single request byte is placed first in an otherwise zeroed 15-byte response, so that
		/// SP1_GetZoneConfigMsg decodes the channel, alert and zone indexes from it. The reply is
		/// that zone in the SP0 format.
		/// </summary>
		private WxError SP1Response(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length == 1) {
				SP1_GetZoneConfigMsg configMsg					= new SP1_GetZoneConfigMsg(0,0,0);
				configMsg.ResponsePacket.Payload				= new byte[15];
				configMsg.ResponsePacket.Payload[0]				= request.Payload[0];
				SS200SensorConfig.Zone zone						= _sensorConfig._channels[configMsg.ChannelIndex].Alerts[configMsg.AlertIndex].Zones[configMsg.ZoneIndex];
				SP0_SetZoneConfigMsg msg						= new SP0_SetZoneConfigMsg();
				msg.ChannelIndex								= configMsg.ChannelIndex;
				msg.AlertIndex									= configMsg.AlertIndex;
				msg.ZoneIndex									= configMsg.ZoneIndex;
				msg.ZoneEnable									= zone.Enabled;
				msg.RangeMin									= zone.NearRange;
				msg.RangeMax									= zone.FarRange;
				msg.SpeedEnable									= zone.SpeedEnabled;
				msg.SpeedMin									= zone.MinSpeed;
				msg.SpeedMax									= zone.MaxSpeed;
				msg.EtaEnable									= zone.ETAEnabled;
				msg.EtaMin										= zone.MinETA;
				msg.EtaMax										= zone.MaxETA;
				msg.DynamicDensityEnable						= zone.DynamicDensityEnabled;
				msg.DDHeadway									= zone.DDHeadway;
				msg.DDScaleFactor								= zone.DDScaleFactor;
				msg.DDCapacity									= zone.DDCapacity;
				msg.QCountMin									= zone.MinQualifiedCount;
				msg.QCountMax									= zone.MaxQualifiedCount;
				rxBuf											= msg.RequestPacket.Payload;

				return WxError.NO_ERROR;
			}
			return WxError.BAD_PACKET;
		}
		/// <summary>
		/// A two-byte payload sets one alert's enable flag, AND/OR logic and per-zone inversion
		/// flags, then resets the channel and re-sorts the priority order.
		/// </summary>
		private WxError SQ0Response(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length == 2) {
				SQ0_SetAlertConfigMsg msg	= new SQ0_SetAlertConfigMsg();
				msg.RequestPacket			= request;
				SS200SensorConfig.Alert alert		= _sensorConfig._channels[msg.ChannelIndex].Alerts[msg.AlertIndex];
				alert.Enabled						= msg.AlertEnable;
				alert.Logic							= (SS200SensorConfig.OutputLogic) msg.ZoneLogic;
				alert.ZonesInverted[0]				= msg.InvertZone1;
				alert.ZonesInverted[1]				= msg.InvertZone2;
				alert.ZonesInverted[2]				= msg.InvertZone3;
				alert.ZonesInverted[3]				= msg.InvertZone4;
				ResetChannelOutput(msg.ChannelIndex);
				_sensorConfig.SortPriorityChannels();

				FormatResult("Success", ref rxBuf, false);
				return WxError.NO_ERROR;
			}
			return WxError.BAD_PACKET;
		}
		/// <summary>
		/// Decodes the alert indexes by placing the request byte in a two-byte response, then
		/// replies in the SQ0 format.
		/// </summary>
		private WxError SQ1Response(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length == 1) {
				SQ1_GetAlertConfigMsg msg	= new SQ1_GetAlertConfigMsg(0,0);
				msg.ResponsePacket.Payload	= new byte[2];
				msg.ResponsePacket.Payload[0]		= request.Payload[0];
				SS200SensorConfig.Alert alert		= _sensorConfig._channels[msg.ChannelIndex].Alerts[msg.AlertIndex];
				SQ0_SetAlertConfigMsg aMsg	= new SQ0_SetAlertConfigMsg();
				aMsg.ChannelIndex			= msg.ChannelIndex;
				aMsg.AlertIndex				= msg.AlertIndex;
				aMsg.AlertEnable			= alert.Enabled;
				aMsg.ZoneLogic				= (int) alert.Logic;	
				aMsg.InvertZone1			= alert.ZonesInverted[0];
				aMsg.InvertZone2			= alert.ZonesInverted[1];
				aMsg.InvertZone3			= alert.ZonesInverted[2];
				aMsg.InvertZone4			= alert.ZonesInverted[3];
				rxBuf						= aMsg.RequestPacket.Payload;
				return WxError.NO_ERROR;
			}
			return WxError.BAD_PACKET;
		}
		/// <summary>
		/// A 15-byte payload sets one channel's enable, name, type, delay, extend, max-latched and
		/// MD settings, then resets that channel and re-sorts the priority order.
		/// </summary>
		private WxError SR0Response(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length == 15) {
				SR0_SetChannelConfigMsg msg		= new SR0_SetChannelConfigMsg();
				msg.RequestPacket				= request;
				SS200SensorConfig.Channel chan	= _sensorConfig._channels[msg.ChannelIndex];
				chan.Enabled					= msg.ChannelEnable;
				chan.Name						= msg.ChannelName;
				chan.Type						= (SS200SensorConfig.ChannelType) msg.ChannelType;
				chan.Delay						= msg.Delay;
				chan.Extend						= msg.Extend;
				chan.MaxLatched					= msg.MaxLatched;
				chan.MDEnabled					= msg.MDEnable;

				ResetChannelOutput(msg.ChannelIndex);
				_sensorConfig.SortPriorityChannels();

				FormatResult("Success", ref rxBuf, false);
				return WxError.NO_ERROR;
			}
			return WxError.BAD_PACKET;
		}
		/// <summary>
		/// Decodes the channel index from the request byte and replies with that channel in the SR0
		/// format.
		/// </summary>
		private WxError SR1Response(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length == 1) {
				SR1_GetChannelConfigMsg configMsg		= new SR1_GetChannelConfigMsg(request.Payload[0]);
				configMsg.ResponsePacket.Payload		= new byte[15];
				configMsg.ResponsePacket.Payload[0]		= request.Payload[0];
				SS200SensorConfig.Channel chan			= _sensorConfig._channels[configMsg.ChannelIndex];
				SR0_SetChannelConfigMsg msg				= new SR0_SetChannelConfigMsg();
				msg.ChannelIndex						= configMsg.ChannelIndex;
				msg.ChannelEnable						= chan.Enabled;
				msg.ChannelName							= chan.Name;
				msg.ChannelType							= (int) chan.Type;
				msg.Delay								= chan.Delay;
				msg.Extend								= chan.Extend;
				msg.MaxLatched							= chan.MaxLatched;
				msg.MDEnable							= chan.MDEnabled;	
				rxBuf									= msg.RequestPacket.Payload;

				return WxError.NO_ERROR;
			}
			return WxError.BAD_PACKET;
		}
		/// <summary>
		/// Replies with three bytes: byte 0 is zero, and byte 1 has one bit per channel, with
		/// channel 0 in bit 0. Byte 2 holds the status of alerts 3 to 0 in bits 7 to 4, and zones 3
		/// to 0 of one alert in bits 3 to 0. The request byte picks the channel with bits 0-2 and
		/// the alert with bits 3-4.
		/// </summary>
		private WxError XJResponse(Z0Packet request, ref byte[] rxBuf) {
		
			if (request.Payload.Length == 1) {
				byte[] output			= new byte[3];


				int channelStatus1		= 0;
				int alertStatus			= 0;

				// The words are copied under _trackersMutex, the lock the replay thread holds
				// while replacing them.
				_trackersMutex.WaitOne();
				long[] alertStates		= new long[_channelAlertZoneOutput.Length];
				_channelAlertZoneOutput.CopyTo(alertStates,0);
				_trackersMutex.ReleaseMutex();

				// Example: channels 0 and 2 on give byte 1 = 5. For channel 2, alert 1, with alert
				// 1 on (bit 6) and its zone index 0 on (bit 7), byte 2 is 0x21.
				for (int i=alertStates.Length-1; i >= 0; i--) {
					channelStatus1		= (byte) ((channelStatus1 << 1) + (alertStates[i] & 0x1));
					if (i == (request.Payload[0] & 0x7)) {
						for (int j=3; j >= 0; j--) {
							alertStatus	<<= 1;
							if ((alertStates[i] & ((int) Math.Pow(2, j * 5 + 1))) > 0) {
								alertStatus	|= 0x1;
							}

						}
						int tempVal	= (request.Payload[0] & 0x18) >> 3;
						for (int j=3; j >= 0; j--) {
							alertStatus	<<= 1;
							if ((alertStates[i] & ((int) Math.Pow(2, tempVal * 5 + 2 + j))) > 0) {
								alertStatus	|= 0x1;
							}
						}					
					}
				}

				output[1]					= (byte) channelStatus1;
				output[2]					= (byte) alertStatus;
				rxBuf						= output;

				return WxError.NO_ERROR;
			}
			return WxError.BAD_PACKET;
		}
		/// <summary>
		/// Builds a 153-byte snapshot of the 25 slots plus the XJ status. Slot i uses bytes 3i to
		/// 3i+2 for status plus highlight, distance / 5 rounded, and speed. Byte 75 stays zero,
		/// bytes 76 and 77 carry the channel and alert bytes as in XJ, bytes 78+2i and 79+2i the
		/// ID's high and low bytes, and byte 128+i the discovery range / 5. Empty slots stay all
		/// zero.
		/// </summary>
		private WxError XU0Response(Z0Packet request, ref byte[] rxBuf, int type) {
			if (request.Payload.Length == 1) {
				// The copy is taken only when _trackers exists, so before the replay thread
				// creates it the reply carries no trackers.
				FileTracker[] _currentTrackers			= new FileTracker[MAX_TRACKERS];
				if (_trackers != null) {
					_trackersMutex.WaitOne();
					_trackers.CopyTo(_currentTrackers, 0);
					_trackersMutex.ReleaseMutex();
				}
				byte[] output					= new byte[(MAX_TRACKERS * 3) + MAX_TRACKERS*2 + MAX_TRACKERS + 3];

				for (int i=0; i < _currentTrackers.Length; i++) {
					int zoneOffset				= (i) * 3;
					int IDOffset				= MAX_TRACKERS * 3 + 3 + i*2;
					int discoveryOffset			= MAX_TRACKERS * 5 + 3 + i;

					if (_currentTrackers[i] != null) {
						// type is 0 for XU0 through 3 for XU3, and TrackerHighlight adds 32 when
						// the tracker meets the zones selected by the request byte.
						output[zoneOffset]			= (byte) (_currentTrackers[i].Status + TrackerHighlight(_currentTrackers[i], type, request.Payload[0]));
						double factor				= 5.0;
						// For example, a Distance of 212 gives (byte)(42.4 + 0.5) = 42.
						output[zoneOffset+1]		= (byte) (_currentTrackers[i].Distance / factor + 0.5);
						output[zoneOffset+2]		= (byte) (_currentTrackers[i].Speed);
						output[IDOffset]			= (byte) (_currentTrackers[i].ID >> 8);
						output[IDOffset+1]			= (byte) (_currentTrackers[i].ID);
						output[discoveryOffset]		= (byte) (_currentTrackers[i].DiscoveryRange / factor + 0.5);   								// Discovery Range
					}
				}

				int alertStatus					= 0;
				int channelStatus1				= 0;
				_trackersMutex.WaitOne();
				int[] alertStates				= new int[_channelAlertZoneOutput.Length];
				_channelAlertZoneOutput.CopyTo(alertStates,0);
				_trackersMutex.ReleaseMutex();
				for (int i=alertStates.Length-1; i >= 0; i--) {
					channelStatus1				= (byte) ((channelStatus1 << 1) + (alertStates[i] & 0x1));
					if (i == (request.Payload[0] & 0x7)) {
						for (int j=3; j >= 0; j--) {
							alertStatus	<<= 1;
							if ((alertStates[i] & ((int) Math.Pow(2, j * 5 + 1))) > 0) {
								alertStatus	++;
							}
						}
						int tempVal	= (request.Payload[0] & 0x18) >> 3;
						for (int j=3; j >= 0; j--) {
							alertStatus	<<= 1;
							if ((alertStates[i] & ((int) Math.Pow(2, tempVal * 5 + 2 + j))) > 0) {
								alertStatus	++;
							}
						}					
					}
				}

				output[MAX_TRACKERS * 3 + 1]	= (byte) channelStatus1;
				output[MAX_TRACKERS * 3 + 2]	= (byte) alertStatus;
				rxBuf							= output;


				// After each snapshot, every published tracker carrying status bit 0x2 has it
				// swapped for 0x4, turning 0x1b into 0x1d. The replay thread carries slot status
				// forward, so the change persists. The 50 ms sleep happens while the mutex is
				// held, and the replay thread waits for it.
				_trackersMutex.WaitOne();
				for (int i=0; _trackers != null && i < _trackers.Length; i++) {
					if (_trackers[i] != null && (_trackers[i].Status & 0x2) == 0x2) {
						_trackers[i].Status -= 2;
						_trackers[i].Status += 0x4;
					}
				}
				Thread.Sleep(50);
				_trackersMutex.ReleaseMutex();

				return WxError.NO_ERROR;
			}
			return WxError.BAD_PACKET;
		}
		/// <summary>
		/// Replaces the whole configuration with defaults and saves it. Channel states and timing
		/// references are left as they are, and the replay thread uses the new object from its next
		/// read of _sensorConfig.
		/// </summary>
		private WxError D0DefaultResponse(Z0Packet request, ref byte[] rxBuf) {

			_sensorConfig = new SS200SensorConfig();
			if (!SaveConfig()) {
				FormatResult("Failure", ref rxBuf, false);
				return WxError.INVALID_SENSOR_STATE;
			}
			FormatResult("Success", ref rxBuf, false);
			return WxError.NO_ERROR;
		}
		/// <summary>
		/// Replies with the multidrop ID as text, whatever the payload.
		/// </summary>
		private WxError B0Response(Z0Packet request, ref byte[] rxBuf) {
			FormatResult(_sensorConfig._multidropID, ref rxBuf, false);
			return WxError.NO_ERROR;
		}
		/// <summary>
		/// Returns false instead of throwing when saving to _simulationName fails.
		/// </summary>
		private bool SaveConfig() {
			try {
				return _sensorConfig.SaveConfigToFile(_simulationName);
			} catch {
				return false;
			}
		}
		/// <summary>
		/// Each character becomes one byte holding its low 8 bits, and the new array replaces rxBuf
		/// rather than filling it.
		/// </summary>
		private void FormatResult(string result, ref byte[] rxBuf, bool useChecksum) {
			rxBuf = new byte[result.Length];
			for (int i=0; i < result.Length; i++) {
				rxBuf[i]	= (byte) result[i];
			}
		}
		/// <summary>
		/// Hands back the payload array itself as the reply.
		/// </summary>
		private void FormatResult(byte[] payload, ref byte[] rxBuf, bool useChecksum) {
			rxBuf = payload;
		}

		/// <summary>
		/// Appends the uppercase hex sum of all bytes to the payload's characters; for the bytes of
		/// "AB", 65 + 66 = 131 gives "AB83".
		/// </summary>
		private string CalculateChecksum(byte[] payload) {
			long checksum	= 0;
			string returnVal= "";
			for (int i=0; i < payload.Length; i++) {
				checksum	+= payload[i];
				returnVal	+= ((char) payload[i]).ToString();
			}
			returnVal		+= checksum.ToString("X");
			return returnVal;
		}

	}
}
