using System;
using System.IO;
using System.Collections;
using LorvoRa;
using QUATEVOLanguage;

namespace QUATEVOProtocol
{
	/// <summary>
	/// Reads or writes a key=value settings file and writes vehicle-detection and channel-count
	/// logs. One instance serves one access mode, chosen when it is built.
	/// </summary>
	public class LoadSaveLog
	{
		private StreamReader _fileReader;
		private StreamWriter _fileWriter;
		private Hashtable _fileHash;
		// Set even when no file is open, so values set then are dropped and SaveFile returns false.
		private ArrayList _fileList = new ArrayList();
		private int[] _prevCounts;

		///Constructor: Initializes file and file handles for both
		///reading and writing. 
		///@param filename Name of the file.
		///@param access Access method (read, write, append).
		public LoadSaveLog(string filename, string access)
		{
			// Any failure while opening is rethrown as a plain Exception carrying only the
			// message, so the original exception type is not passed on.
			try
			{
				// An empty filename leaves every handle and _prevCounts null. The getters then
				// return defaults, SaveFile returns false and the print methods do nothing.
				if (filename != "")
				{
					// Any access string other than read, write or append opens nothing, but
					// _prevCounts is still allocated below.
					if (access == "read") 
					{ 
						_fileReader = new StreamReader(filename); 
						// The whole file is parsed into _fileHash here, and the reader is closed
						// before the constructor returns.
						ReadFile();   
					}
					else if (access == "write") 	
					{ 
						// false truncates any existing file. The append branch below passes true
						// to keep it.
						_fileWriter = new StreamWriter(filename, false); 
						// Set lines are only buffered here. Nothing reaches disk until SaveFile.
						_fileList = new ArrayList();	  
					}
					else if (access == "append") 
					{ 
						_fileWriter = new StreamWriter(filename, true); 
						_fileList = new ArrayList();  
					}

					// This holds one slot per channel count. PrintCountsOnlyToLog indexes it with
					// counts.Length, so counts must have at most 8 entries.
					_prevCounts = new int[8];
					for (int i=0;i<8;i++)
					{
						_prevCounts[i] = 0;
					}
				}
			}
			catch(Exception e)
			{
				throw new Exception( e.Message ); 
			}
		}

		/// <summary>
		/// Is full .NET framework
		/// </summary>
		public bool FullFramework
		{
			// Only Windows CE counts as not full framework. The log printers use this to adjust
			// timestamps there.
			get
			{
				if(Environment.OSVersion.Platform == PlatformID.WinCE)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Open the file and read it.
		/// </summary>
		private void ReadFile()
		{
			_fileHash = new Hashtable();
			// This loop ends only on end of file. A failed line reports an error and moves on to
			// the next line.
			while (1 == 1)
			{
				try
				{
					string line = _fileReader.ReadLine();

					if (line == null) break;
					// Only the text between the first and second '=' is kept as the value. A line
					// with no '=' fails on tokens[1], and a key seen twice fails on Add; both show
					// the error dialog.
					string[] tokens = line.Split('=');
					_fileHash.Add(tokens[0], tokens[1]);
				}
				catch(Exception e)
				{
					MessageDlg dlg = new MessageDlg(QUATEVOStrings.STR("Error Reading File: ") + e.Message, MessageDlgButtons.mdbOk, true);
					dlg.ShowDialog();
				}
			}
			_fileReader.Close();
		}

		/// <summary>
		/// Get boolean data from reader.
		/// </summary>
		/// <param name="key">		Tag in log file</param>
		/// <param name="category">	Indicates category in log file</param>
		/// <returns>Boolean result</returns>
		public bool GetBoolData(string key, ref bool category)
		{
			// A missing key also clears category, as an empty data string does. Any value other
			// than exactly "true", including "True", reads as false.
			string data = GetStringData(key, ref category);
			if (data == "true") return true;
			else if (data == "")
			{
				category = false;
			}
			return (false);
		}

		/// <summary>
		/// Get string data from reader
		/// </summary>
		/// <param name="key">		Tag in log file</param>
		/// <param name="category">	Indicates category in log file</param>
		/// <returns>String result</returns>
		public string GetStringData(string key, ref bool category)
		{
			// category is only ever cleared here, never set to true. Callers can set it to true
			// and then read several keys to learn whether any was missing.
			if ((_fileHash != null) && (_fileHash.ContainsKey(key)))
			{
				return ((string)_fileHash[key]);
			}
			else 
			{
				category = false;
				return ("");
			}
		}

		/// <summary>
		/// Get string data from reader
		/// </summary>
		/// <param name="key">		Tag in log file</param>
		/// <param name="defaultValue">Default integer result, 
		///                       if file read fails</param>
		/// <param name="category">	Indicates category in log file</param>
		/// <returns>int result</returns>
		public int GetStringData(string key, int defaultValue, ref bool category)
		{
			string data = GetStringData(key, ref category);
			// A missing key returns the default and clears category. A value that fails to parse
			// also returns the default, but leaves category unchanged.
			if (data == "") 
			{
				category = false; 
				return (defaultValue);
			}
			else
			{
				try 
				{
					// Parsed with the current culture, as is the float overload below.
					return ((Int32.Parse(data)));
				} 
				catch
				{
				}
			}
			return (defaultValue);
		}

		/// <summary>
		/// Get string data from reader
		/// </summary>
		/// <param name="key">		Tag in log file</param>
		/// <param name="defaultValue">Default integer result, 
		///                       if file read fails</param>
		/// <param name="category">	Indicates category in log file</param>
		/// <returns>float result</returns>
		public float GetStringData(string key, float defaultValue, ref bool category)
		{
			string data = GetStringData(key, ref category);
			if (data == "") 
			{
				category = false; 
				return (defaultValue);
			}
			else
			{
				try 
				{
					return ((float.Parse(data)));
				} 
				catch
				{
				}
			}
			return (defaultValue);
		}

		/// <summary>
		/// Set string data.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="data"></param>
		public void SetStringData(string key, string data)
		{
			// Key and value are joined with '=' and no escaping. A value that contains '=' reads
			// back cut off at that character.
			_fileList.Add(key + "=" + data);
		}

		/// <summary>
		/// Set bool data.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="data"></param>
		public void SetStringData(string key, bool data)
		{
			string boolValue = "false";
			if (data) boolValue = "true";
			_fileList.Add(key + "=" + boolValue);
		}

		/// <summary>
		/// Write the data to the log file.
		/// </summary>
		public bool SaveFile()
		{
			// This returns false when the file was opened for read or with an empty name. After
			// one save the writer is null, so later saves and prints do nothing.
			if (_fileWriter != null)
			{
				for (int i=0;i<_fileList.Count;i++)
				{
					_fileWriter.WriteLine((string)_fileList[i]);
				}
				_fileWriter.Close();
				_fileWriter = null;
				return true;
			}
			return false;
		}


		/// <summary>
		/// Print the current status maintained by QUATEVODriver and Execution objects
		/// to the log.  Called in each communication cycle.
		/// </summary>
		public void PrintTrackersToLog(Tracker[] trackers)
		{
			// Each tracker writes one fixed-width row under the column header from
			// PrintHeaderToLog. Null entries are skipped.
			for (int i=0; i<trackers.Length; i++)
			{
				if (_fileWriter != null)
				{
					if (trackers[i] != null)
					{
						DateTime dt = DateTime.Now;
						if (!FullFramework)
						{
							TimeSpan ts = new TimeSpan(Environment.TickCount * TimeSpan.TicksPerMillisecond);
							dt = dt.AddMilliseconds(ts.Milliseconds);
						}
						_fileWriter.Write(dt.ToString("  yyyy-MM-dd   HH:mm:ss.fff"));
						_fileWriter.Write(trackers[i].ID.ToString().PadLeft(6, ' '));

						// Speeds are logged in mph and converted to kph when metric is on. The
						// value is right-aligned in 8 columns.
						string str = trackers[i].Speed.ToString();
						str = FormatSpeedUnits(str);
						str = str.PadLeft(8, ' ');
						_fileWriter.Write(str);

						float flt = trackers[i].DistanceToStopbar;
						str = flt.ToString();
						str = FormatLengthUnits(str);
						str = str.PadLeft(9, ' ');
						_fileWriter.Write(str);

						str = trackers[i].DiscoveryRange.ToString();
						str = FormatLengthUnits(str);
						str = str.PadLeft(9, ' ');
						_fileWriter.WriteLine(str);
					}
				}
			}
		}

		/// <summary>
		/// Print Event Mode SSMAIDS counts to the log
		/// </summary>
		/// <param name="counts"></param>
		public void PrintCountsOnlyToLog(int[] counts)
		{
			// A row is written only when at least one count differs from the last row written.
			// Identical consecutive samples are left out.
			int printOut = 0;
			if (_fileWriter != null) 
			{
				for (int i=0;i<counts.Length;i++)
				{
					if (counts[i] != _prevCounts[i]) 
					{
						printOut = 1;
						// _prevCounts is updated while scanning, so the next call compares against
						// these values.
						_prevCounts[i] = counts[i];
					}
				}
				if (printOut.Equals(1)) 
				{
					DateTime dt = DateTime.Now;
					if (!FullFramework)
					{
						TimeSpan ts = new TimeSpan(Environment.TickCount * TimeSpan.TicksPerMillisecond);
						dt = dt.AddMilliseconds(ts.Milliseconds);
					}
					// The leading '*' sets count rows apart from the space-prefixed tracker rows.
					_fileWriter.Write(dt.ToString("* yyyy-MM-dd   HH:mm:ss.fff"));

					int idx;
					// Every count but the last is written without a line end. The last one closes
					// the row.
					for(idx = 0; idx < counts.Length -1; idx++)
					{	
						_fileWriter.Write((counts[idx]).ToString().PadLeft(6, ' '));
					}

					_fileWriter.WriteLine((counts[idx]).ToString().PadLeft(6, ' '));;
				}
			}
		}
	
		/// <summary>
		/// Convert feet to meters, if in metric mode. Don't print a label.
		/// </summary>
		/// <param name="ft_str"></param>
		/// <returns></returns>
		public string FormatLengthUnits(string ft_str)
		{
			if (QUATEVODriver.MetricUnits)
			{
				// Converts feet to metres at 0.3048 and rounds to one decimal with a period
				// separator whatever the culture, so 100 ft gives "30.5". The input is parsed with
				// the current culture.
				double m = (Convert.ToDouble(ft_str) * 0.3048);
				System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US", false);
				System.Globalization.NumberFormatInfo nfi = ci.NumberFormat;
				nfi.NumberDecimalDigits = 1;
				return (Math.Round(m, 1).ToString("F", nfi));
			}
			else
			{
				return ft_str;
			}
		}

		/// <summary>
		/// Convert mph to kph, if in metric mode.
		/// </summary>
		/// <param name="mph_str"></param>
		/// <returns></returns>
		public string FormatSpeedUnits(string mph_str)
		{
			if (QUATEVODriver.MetricUnits)
			{
				// Converts mph to kph at 1.609344 and rounds to a whole number, so 30 mph gives
				// "48".
				return (Math.Round((Convert.ToDouble(mph_str) * 1.609344),0).ToString());
			}
			else
			{
				return mph_str;
			}
		}

		/// <summary>
		/// Print init stuff to log.
		/// </summary>
		public void PrintHeaderToLog(string logFile)
		{
			if (_fileWriter != null)
			{
				// Resetting here makes the first count row after a new header always print.
				for (int i=0; i<8; i++)
				{
					_prevCounts[i] = 0;
				}
				_fileWriter.WriteLine();
				_fileWriter.WriteLine();

				_fileWriter.WriteLine("FileVersion=" + QUATEVODriver._protocolVersion + ", " + 
					"12");

				if (QUATEVODriver._sensorSetupInfo._trafficDirection == SensorSetupInfo.TrafficDirection.approaching)
				{
					_fileWriter.WriteLine("Traffic=Toward");
				}
				else
				{
					_fileWriter.WriteLine("Traffic=Away");
				}

				// Files ending in _Pulse.txt get the eight-channel count header. All others get
				// the tracker column header.
				if (!logFile.EndsWith("_Pulse.txt"))
				{
					_fileWriter.WriteLine("FirmwareVersion=" + QUATEVODriver._firmwareVersion);
					_fileWriter.WriteLine("-------------------------------------------------------------");
					_fileWriter.WriteLine();
					_fileWriter.Write("        Serial Number:       ");
					_fileWriter.WriteLine(QUATEVODriver.Serial);
					_fileWriter.Write("        Location:            ");
					_fileWriter.WriteLine(QUATEVODriver.Location);
					_fileWriter.Write("        Description:         ");
					_fileWriter.WriteLine(QUATEVODriver.Description);
					_fileWriter.WriteLine();
					_fileWriter.WriteLine("-------------------------------------------------------------");
					_fileWriter.WriteLine("     DATE          TIME       ID    SPEED   DISTANCE  DISCOVERY");
					if (QUATEVODriver.MetricUnits)
					{
						_fileWriter.WriteLine(" (yyyy-mm-dd) (hh:mm:ss.ms)   (#)   (kph)      (m)    RANGE(m)");
					}
					else
					{
						_fileWriter.WriteLine(" (yyyy-mm-dd) (hh:mm:ss.ms)   (#)   (mph)     (ft)    RANGE(ft)");
					}
					_fileWriter.WriteLine("-------------------------------------------------------------");
				}
				else
				{
					_fileWriter.WriteLine("FirmwareVersion=" + QUATEVODriver._firmwareVersion);
					_fileWriter.WriteLine("---------------------------------------------------------------------------");
					_fileWriter.WriteLine();
					_fileWriter.Write("        Serial Number:       ");
					_fileWriter.WriteLine(QUATEVODriver.Serial);
					_fileWriter.Write("        Location:            ");
					_fileWriter.WriteLine(QUATEVODriver.Location);
					_fileWriter.Write("        Description:         ");
					_fileWriter.WriteLine(QUATEVODriver.Description);
					_fileWriter.WriteLine();
					_fileWriter.WriteLine("---------------------------------------------------------------------------");
					_fileWriter.WriteLine("     DATE          TIME       ");
					_fileWriter.WriteLine(" (yyyy-mm-dd) (hh:mm:ss.ms)   CH1   CH2   CH3   CH4   CH5   CH6   CH7   CH8");
					_fileWriter.WriteLine("---------------------------------------------------------------------------");
				}
			}
		}

	}
}
