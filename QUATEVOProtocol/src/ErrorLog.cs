using System;

using LorvoRa.Time;

namespace QUATEVOProtocol
{
	/// <summary>
	/// Error Log Entry class
	/// </summary>
	public struct ErrorLogEntry
	{
		/// <summary>
		/// Public fields on a struct: copies handed out are independent, so editing one never
		/// changes the entry held in the log.
		/// </summary>
		public string _id;
		public int _code;
		public string  _description;
		public Timestamp _timestamp;
		
		// Constructor
		public ErrorLogEntry(int code, string id, string description, Timestamp stamp)
		{  
			_code = code;
			_id = id;
			_description = description;
			// A null stamp is replaced with a fresh Timestamp, so every stored entry has a time to
			// print.
			if (stamp == null)
				_timestamp = new Timestamp();
			else
				_timestamp = stamp;
		}
		public string EntryAsString()
		{
			// Column layout is fixed: code right-aligned in 5 characters, id in 3, so longer ids
			// or codes above 99999 push the description column out.
			return string.Format ("   {0}      {1, 5}     {2, 3}     {3}",
				_timestamp.TimestampString(),    // will display "LLL, mmm dd, yyyy - hh:mm:ss xm" 
				_code.ToString(),               // convert from int to string
				_id,
				_description);
		}
	}

	/// <summary>
	/// ErrorLog class definition
	/// </summary>
	public class ErrorLog
	{
		/// <summary>
		/// Capacity in entries. Once full, each add drops the oldest entry, so index 0 is always
		/// the oldest kept.
		/// </summary>
		private int _maxSz;           // max number of entries log can store before dropping oldest entry on new add
		private int _numEntries;      // current number of entries in the log
		private ErrorLogEntry[] _entryArr;

		// Constructor
		public ErrorLog(int maxEntries)  
		{
			// Any request outside 1..999 falls back to 255 entries, including 0 and negative
			// values.
			_maxSz = 255;
			if ((maxEntries > 0) && (maxEntries < 1000))   // you either want to max possible size, or some small number
				_maxSz = maxEntries;
			_numEntries = 0;
			_entryArr = new ErrorLogEntry[_maxSz];
		}

		#region Properties
		/// <summary>
		/// Resizing keeps the newest entries. Example: 10 entries and a new size of 4 keeps old
		/// indexes 6..9 as 0..3. With an empty log the setter does nothing, so the capacity stays
		/// unchanged.
		/// </summary>
		public int MaxLogSz
		{
			get{return _maxSz;}
			set
			{
				if (_numEntries > 0)
				{
					int j=0;
					ErrorLogEntry [] tmpEntryArr;					// temporary array to hold our current entries
					// Shrinking below the current count must drop from the front, because the
					// oldest entries sit at the lowest indexes.
					if (value < _numEntries)
					{
						tmpEntryArr = new ErrorLogEntry[value];	// make array big enough for the resize of max size
						// copy _entryArr to temp array (this will drop whichever entries are needed to resize _maxSz
						int i=0;
						// Start of the newest 'value' entries: 10 entries and value 4 gives 6.
						j = _numEntries - value;
						for (; j<_numEntries; j++)
							tmpEntryArr[i++] = _entryArr[j];
						_numEntries = value;
					}
					else
					{
						tmpEntryArr = new ErrorLogEntry[_numEntries];	// make array big enough for the resize of max size
						// copy _entryArr to temp array
						j=0;
						for (; j<_numEntries; j++)
							tmpEntryArr[j] = _entryArr[j];
					}
					// The backing array is sized to the new capacity, and _maxSz must match it or
					// AddEntry would index past its end.
					_entryArr = new ErrorLogEntry[value];
					_maxSz = value;
					// copy the kept entries back into the resized array
					j=0;
					for (; j<tmpEntryArr.Length; j++)
						_entryArr[j] = tmpEntryArr[j];
				}
			}
		}	

		public int NumEntries
		{
			get{return _numEntries;}
		}
		#endregion

		/// <summary>
		/// Only the count is reset; the old entries stay in the array until overwritten, and
		/// readers never see them because every read is bounded by _numEntries.
		/// </summary>
		public void ClearErrorLog()
		{
			_numEntries = 0;
		}
		/// <summary>
		/// While filling, entries are appended in order. Once full, all entries shift down one
		/// slot, dropping index 0, and the new entry goes last. This is O(n) per add at capacity.
		/// </summary>
		public void AddEntry(ErrorLogEntry entry)
		{
			if (_numEntries >= _maxSz)
			{
				// Clamps the count back to capacity before the shift.
				_numEntries = _maxSz;
				// move newest to top of stack
				int i;
				for(i=0; i<_numEntries - 1; i++)
					_entryArr[i] = _entryArr[i+1];
				_entryArr[_numEntries - 1] = entry;
			}
			else
			{
				_entryArr[_numEntries] = entry;
				_numEntries++;
			}
		}
		public void AddEntry(int code, 			// error code
							 string id, 		// error description as recognizable abbrev
							 string description, // full text description of error
							 Timestamp stamp)    // if null, then will be timestamped based on object construction
		{
			ErrorLogEntry newEntry = 
				new ErrorLogEntry(code, id, description, stamp);
			AddEntry(newEntry);
		}
		/// <summary>
		/// Out-of-range indexes return an empty string rather than throwing.
		/// </summary>
		public string GetEntry(int index)
		{
			if ((index >=0) && (index < _numEntries))
				return _entryArr[index].EntryAsString();
			return "";
		}
		/// <summary>
		/// Bounds are inclusive and may be given in either order. Any bound outside
		/// 0.._numEntries-1 returns null, so an empty log always yields null.
		/// </summary>
		public string[] GetRangeOfEntries(int first, int last)
		{
			if (first >=0 && last >=0 && first < _numEntries && last < _numEntries)
			{
				// make sure first is less than last
				if (first > last)
				{
					int tmp = first;
					first = last;
					last = tmp;
				}

				// Inclusive count: first 2 and last 5 give 4 entries.
				int retSz = last - first + 1;
				// create ret array of proper size
				string[] parsedEntries = new string[retSz];
				// populate the return array with entries from first to last (inclusive of first and last)
				for (int i=0; i< retSz; i++)
					parsedEntries[i] = _entryArr[first+i].EntryAsString();
				return parsedEntries;
			}
			return null;
		}
		/// <summary>
		/// GetAllEntries
		/// </summary>
		/// <returns>string[] - returns array of Error Entries</returns>
		public string [] GetAllEntries()
		{
			// An empty log returns null, not an empty array; callers must check for it.
			if (_numEntries > 0)
			{
				// create ret array of proper size
				string[] parsedEntries = new string[_numEntries];
				// populate the return array with all entries
				for (int i=0; i<_numEntries; i++)
					parsedEntries[i] = _entryArr[i].EntryAsString();
				return parsedEntries;
			}
			return null;
		}
	}

	/// <summary>
	/// Holds the most recent communication error code and a running count, both set by callers. The
	/// constants below group codes by range: 400-506 SS200, 1000-1028 data link, 1100-1108
	/// simulation, 1400-1588 SSRC.
	/// </summary>
	public class CommErrors
	{
		private int _lastErrorCode;
		private int _errorCount;

		#region Error code defns
		public const int SUCCESS						= 0;	

		// Errors reported by the SS200 Protocol
		public const int SS200_CONNECTION_ESTABLISHED	= 400;
		public const int SS200_INVALID_COMM_SETTINGS	= 500;
		public const int SS200_INVALID_CMDEXEC_INPUT	= 501;
		public const int SS200_INVALID_CMDEXEC_OUTPUT	= 502;
		public const int SS200_INVALID_MESSAGE_RESULT   = 503;
		public const int SS200_INVALID_PACKET_HEADER    = 504;
		public const int SS200_INVALID_PACKET_PAYLOAD	= 505;
		public const int SS200_RESPONSE_OUT_OF_SYNC     = 506;	// wxError - returned packet was not appropriate response

		// Errors reported by the DataLinkLayer
		public const int WXERR_SERIALPORT_CLOSED		= 1000;
		public const int WXERR_RXBUFFER_TOOSMALL		= 1001;
		public const int WXERR_SERIALPORT_TIMEOUT		= 1002;
		public const int WXERR_BUFFER_DATA_OVERWRITE	= 1003;
		public const int WXERR_NO_RESPONSE				= 1004;
		public const int WXERR_PARTIAL_HEADER			= 1005;
		public const int WXERR_UNEXPECTED_HEADER		= 1006;
		public const int WXERR_CHECKSUM_ERROR			= 1007;
		public const int WXERR_PARTIAL_PAYLOAD			= 1008;
		public const int WXERR_PAYLOAD_ERROR			= 1009;
		public const int WXERR_RECONNECT_FAILURE		= 1010;
		public const int WXERR_REDETECT_FAILURE			= 1011;
		public const int WXERR_UPLOAD_FAILURE			= 1012;
		public const int WXERR_COMMAND_INIT_FAILURE		= 1013;
		public const int WXERR_COMMAND_NOT_PUSHED		= 1014;
		public const int WXERR_FAILURE					= 1015;
		public const int WXERR_INVALID					= 1016;
		public const int WXERR_PROTECTED_ERROR			= 1017;
		public const int WXERR_NETWORKPORT_CLOSED		= 1018;
		public const int WXERR_NETWORKPORT_TIMEOUT		= 1019;
		public const int WXERR_MODEMPORT_CLOSED			= 1020;
		public const int WXERR_MODEMPORT_TIMEOUT		= 1021;
		public const int WXERR_MODEM_NOT_FOUND			= 1022;
		public const int WXERR_MODEMPORT_NO_CARRIER		= 1023;
		public const int WXERR_MODEMPORT_NO_DIALTONE	= 1024;
		public const int WXERR_MODEMPORT_UNKNOWN		= 1025;
		public const int WXERR_MODEMPORT_NODATA			= 1026;
		public const int WXERR_NETWORKPORT_ERROR		= 1027;
		public const int WXERR_SERIALPORT_UNAVAILABLE	= 1028;
	
		// errors seen during simulation (1100 - 1199)
		public const int SS200_SIMULATE_REPLAYINVALID	= 1100;	
		public const int SS200_SIMULATE_STOREFILE		= 1101;
		public const int SS200_SIMULATE_NOLANES_DEFINED	= 1102;
		public const int SS200_SIMULATE_NORESPONSE		= 1103;	// can ask a question on a channel that was not defined
		public const int SS200_SIMULATE_WRONGVERSION	= 1104;
		public const int SS200_SIMULATE_INVALIDFILE		= 1105;
		public const int SS200_SIMULATE_WRONGID			= 1106; // trying to connect with incorrect sensor subnet or id
		public const int SS200_SIMULATE_FILECREATION	= 1107;	// Unable to create the simulation file
		public const int SS200_SIMULATE_FILEINUSE		= 1108;	// Selected Simulation file is being used by
																// another process/application
		// Errors reported by the SSRC Protocol
		public const int SSRC_CONNECTION_ESTABLISHED	= 1400;
		public const int SSRC_GENERAL_FAILURE			= 1401;
		public const int SSRC_INVALID_COMM_SETTINGS		= 1500;
		public const int SSRC_INVALID_ENTRY_PT_INPUT	= 1501;
		public const int SSRC_INVALID_ENTRY_PT_OUTPUT	= 1502;
		public const int SSRC_INVALID_MESSAGE_RESULT	= 1503;
		public const int SSRC_INVALID_PACKET_HEADER		= 1504;
		public const int SSRC_INVALID_PACKET_PAYLOAD	= 1505;
		public const int SSRC_RESPONSE_OUT_OF_SYNC		= 1506;

		/// <summary>
		/// These three codes sit apart from the 15xx sequence but are still matched by
		/// ErrorToString.
		/// </summary>
		public const int SSRC_PROTOCOL_INDEX_NOT_FOUND	= 1566; // payload possibly too short ...
		public const int SSRC_PROTOCOL_TYPE_NOT_FOUND	= 1577; 
		public const int SSRC_PROTOCOL_TYPE_INDEX_MISPLACED_AND_PAYLOAD_TOO_SHORT = 1588;

		
		#endregion
		public CommErrors()
		{
			_lastErrorCode = SUCCESS;
			_errorCount = 0;
		}

		#region Properties
		public int LastError
		{
			get{return _lastErrorCode;}
			set{_lastErrorCode = value;}
		}

		public string LastErrorString
		{
			get {return ErrorToString(_lastErrorCode);}
		}

		public int ErrorCount
		{
			get {return _errorCount;}
			set{_errorCount = value;}
		}
		#endregion

		/// <summary>
		/// Converts an error code to a string
		/// </summary>
		/// <param name="error">Integer representation of error</param>
		/// <returns>string</returns>
		public string ErrorToString(int error)
		{
			string returnVal = "";
			// Codes without a case fall to the default text. This includes 501, 502 and 1103, even
			// though constants exist for them.
			switch (error)
			{
				case 0:	returnVal = "Success";
					break;
				case 400:	returnVal = "***SS200 CONNECTION ESTABLISHED***";
					break;
				case 500:	returnVal = "SS200 ERROR: Invalid SerSettings Object";
					break;
				case 503:	returnVal = "SS200 ERROR: Invalid Message Result";
					break;
				case 504:	returnVal = "SS200 ERROR: Invalid Packet Header";
					break;
				case 505:	returnVal = "SS200 ERROR: Invalid Packet Payload";
					break;
				case 506:   returnVal = "SS200 ERROR: Response packet out of sync with Request";
					break;
				case 1000:	returnVal = "WXERROR: Serial Port Closed";
					break;
				case 1001:	returnVal = "WXERROR: Rx Buffer too small";
					break;
				case 1002:	returnVal = "WXERROR: Serial Port Timeout";
					break;
				case 1003:	returnVal = "WXERROR: Buffered data overwritten";
					break;
				case 1004:	returnVal = "WXERROR: No response";
					break;
				case 1005:	returnVal = "WXERROR: Partial Header";
					break;
				case 1006:	returnVal = "WXERROR: Unexpected Header";
					break;
				case 1007:	returnVal = "WXERROR: Checksum error";
					break;
				case 1008:	returnVal = "WXERROR: Partial Payload";
					break;
				case 1009:	returnVal = "WXERROR: Payload Error";
					break;
				case 1010:	returnVal = "WXERROR: Reconnect Failure";
					break;
				case 1011:	returnVal = "WXERROR: Rededect Failure";
					break;
				case 1012:	returnVal = "WXERROR: Upload Failure";
					break;
				case 1013:	returnVal = "WXERROR: Command Init Failure";
					break;
				case 1014:	returnVal = "WXERROR: Command Not Pushed";
					break;
				case 1015:	returnVal = "WXERROR: Failure";
					break;
				case 1016:	returnVal = "WXERROR: Invalid command or operation";
					break;
				case 1017:	returnVal = "WXERROR: Protected command or operation";
					break;
				case 1018:	returnVal = "WXERROR: Network port is closed";
					break;
				case 1019:	returnVal = "WXERROR: Network port timeout";
					break;
				case 1020:	returnVal = "WXERROR: Modem port is closed";
					break;
				case 1021:	returnVal = "WXERROR: Modem port timeout";
					break;
				case 1022:	returnVal = "WXERROR: Modem not found";
					break;
				case 1023:	returnVal = "WXERROR: Modem, No Carrier";
					break;
				case 1024:	returnVal = "WXERROR: Modem, No Dial Tone";
					break;
				case 1025:	returnVal = "WXERROR: Modem, Unknown Error";
					break;
				case 1026:	returnVal = "WXERROR: Modem, No Data";
					break;
				case 1027:  returnVal = "WXERROR: Network port error";
					break;
				case 1028:	returnVal = "WXERROR: Serial Port Unavailable";
					break;

				// SSRC Errors
				case 1400:	returnVal = "***SSRC CONNECTION ESTABLISHED***";
					break;
				case 1401:	returnVal = "SSRC ERROR: General Failure";
					break;
				case 1500:	returnVal = "SSRC ERROR: Invalid SerSettings Object";
					break;
				case 1501:	returnVal = "SSRC ERROR: Invalid Entry Point input";
					break;
				case 1502:	returnVal = "SSRC ERROR: Invalid Entry Point output";
					break;
				case 1503:	returnVal = "SSRC ERROR: Invalid Message Result";
					break;
				case 1504:	returnVal = "SSRC ERROR: Invalid Packet Header";
					break;
				case 1505:	returnVal = "SSRC ERROR: Invalid Packet Payload";
					break;
				case 1506:   returnVal = "SSRC ERROR: Response packet out of sync with Request";
					break;
				case 1566:   returnVal = "Packet missing Protocol Index";
					break;
				case 1577:   returnVal = "Packet missing Protocol Type";
					break;
				case 1588:   returnVal = "Protocol Type & Index misplaced & payload too short.";
					break;
				case SS200_SIMULATE_REPLAYINVALID:
					returnVal = "Replay not available in simulation mode";
					break;
				case SS200_SIMULATE_STOREFILE: // 1101
					returnVal = "Failed to save simulation data to file";
					break;
				case SS200_SIMULATE_NOLANES_DEFINED: // 1102
					returnVal = "There are no defined lanes";
					break;
				case SS200_SIMULATE_WRONGVERSION: // 1104
					returnVal = "Selected Simulation file is not supported. Select/Create new simulation file.";
					break;
				case SS200_SIMULATE_INVALIDFILE: // 1105
					returnVal = "Not a valid simulation file";
					break;
				case SS200_SIMULATE_WRONGID: // 1106
					returnVal = "Trying to connect with incorrect sensor subnet or id";
					break;
				case SS200_SIMULATE_FILECREATION: // 1107
					returnVal = "Unable to create simulation file. Make sure directory is writable";
					break;
				case SS200_SIMULATE_FILEINUSE: // 1108
					returnVal = "Simulation file being used by another process.";
					break;
				// 9999 has no named constant but is still mapped to its own text.
				case 9999:
					returnVal = "No Response from Sensor";
					break;
				default:	returnVal = "Undefined Error code.";
					break;
			}
			return QUATEVOLanguage.QUATEVOStrings.STR(returnVal);
		}
	}
}
