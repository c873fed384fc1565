using System.Collections;
using System.Threading;

namespace QUATEVOJobs
{
	/// <summary>
	/// Background worker that sends _msg once or repeatedly, holding SSXDriver._commMutex around
	/// port use, and exposes the last response to polling callers.
	/// </summary>
	public class FetchSensorData
	{
		// Types of fetches
		public enum FetchType
		{
			single = 0,
			interval
		};

		// - private representation
		private SSXMsg		_msg;
		private Thread		_dataThread;
		/// <summary>
		/// These flags are shared between threads without locks or volatile.
		/// </summary>
		private bool		_dataThreadStopped;
		private bool		_killDataThread;
		private int			_interval;
		private FetchType	_fetchType;

		private Packet			_lastPacket;
		private bool			_msgResult;
		private bool			_newResults;

		private bool			_multiPart;
		private int				_numPacketIndex;
		private ArrayList		_dataList;
		private ArrayList		_lastDataList;

		private bool			_indexed;
		private int				_indexCount;

		private bool			_paused;

		// This variable needs to be set to be able to stop this thread.
		public bool KillDataThread
		{
			set
			{
				_killDataThread = value;
				// Blocks the caller until the worker loop exits, which can take up to one full
				// _interval plus an exchange.
				while(!_dataThreadStopped)
				{
					Thread.Sleep(30);
				}
			}
		}

		// Use this if you don't want to wait forever for a large _interval between
		// requests and just need to kill the thread...most likely for a dtor
		public bool ExitDataThread
		{
			set
			{
				_killDataThread = value;
			}
		}

		public bool MessageResult
		{
			get{return _msgResult;}
		}

		public bool Pause
		{
			set
			{
				_paused = value;
			}		
		}

		public Packet ResponsePacket
		{
			get
			{
				_newResults = false;
				return _lastPacket;
			}
		}

		public ArrayList DataList
		{
			get{ return _lastDataList; }
		}

		// Ctor
		public FetchSensorData(SSXMsg msg, FetchType type, int interval)
		{
			// assign arguments
			_msg = msg;
			_fetchType = type;
			_interval = interval;

			// Create and launch worker thread
			_dataThread = new Thread(new ThreadStart(FetchDataThread));
			_dataThread.Start();
		}

		// Use this constructor if you want to retreive trending or any
		// other indexed data.
		public FetchSensorData(SSXMsg msg, FetchType type, int indexCnt, int interval)
		{
			// assign arguments
			_msg = msg;
			_fetchType = type;
			_interval = interval;
			_indexed = true;
			_indexCount = indexCnt;

			// Create and launch worker thread
			_dataThread = new Thread(new ThreadStart(FetchDataThread));
			_dataThread.Start();
		}

		// MultiPacket constructor
		public FetchSensorData(SSXMsg msg, FetchType type, int interval, bool multiPart, int numPacketIndex)
		{
			// assign arguments
			_msg = msg;
			_fetchType = type;
			_interval = interval;
			_multiPart = multiPart;
			_numPacketIndex = numPacketIndex;

			// Create and launch worker thread
			_dataThread = new Thread(new ThreadStart(FetchDataThread));
			_dataThread.Start();
		}

		// dtor
		~FetchSensorData()
		{
			if(!_dataThreadStopped)
				_killDataThread = true;
		}

		// Keep thread waiting for a Msg request
		private void FetchDataThread()
		{
			_dataList = new ArrayList();

			while(!_dataThreadStopped)
			{
				if(_killDataThread) break;
				if(!_paused)
				{
					//send the message back and wait for response

					if(_indexed)
					{
						for(int i = 0; i < _indexCount; i++)
						{
							if(_killDataThread) break;
							// In indexed mode the sub ID is set to each index in turn, 0 to
							// _indexCount - 1, and every response is collected.
							_msg.RequestPacket.Payload.MsgSubID = (byte)(i);
							SSXDriver._commMutex.WaitOne();
							_msgResult = _msg.Communicate();
							SSXDriver._commMutex.ReleaseMutex();
							_dataList.Add(_msg.ResponsePacket);

							Thread.Sleep(20);
						}
						Thread.Sleep(10);
					}
					else // non-indexed
					{
						// Message Mode
						_msg.Mode = SSXMsg.MsgMode.normal;

						// do we need a port lock
						if(_multiPart)
						{
							// Multi-part mode takes the port lock itself so no other exchange can
							// slip in between the packets of one reply.
							_msg.UseMutex = false;
							SSXDriver._commMutex.WaitOne();
						}

						// read the response
						_msgResult = _msg.Communicate();
						// Data[_numPacketIndex] holds the packet count, so the data length must
						// be greater than the index.
						if(_multiPart && _msgResult && _msg.ResponsePacket.Payload.Data != null && _msg.ResponsePacket.Payload.Data.Length > _numPacketIndex)
						{
							_dataList.Add(_msg.ResponsePacket);

							// recv packet mode
							_msg.Mode = SSXMsg.MsgMode.recv;

							// Loop through all packets
							for(int j = 1; j < _msg.ResponsePacket.Payload.Data[_numPacketIndex]; j++)
							{
								if(_killDataThread) break;
								_msgResult = _msg.Communicate();
								if(_killDataThread || !_msgResult) break;
								_dataList.Add(_msg.ResponsePacket);
							}

							_msg.Mode = SSXMsg.MsgMode.normal;
						}
						else if(_multiPart)
						{
							_msgResult = false;
						}
						else if(_msgResult)
						{
							_dataList.Add(_msg.ResponsePacket);
						}

						// release lock
						if(!_msg.UseMutex)
							SSXDriver._commMutex.ReleaseMutex();
					}

					// Swaps lists so readers of DataList see one complete set while the next one
					// is filled.
					_lastDataList = _dataList;
					_dataList = new ArrayList();
					
					_lastPacket = _msg.ResponsePacket;

					// Kill thread if single mode
					if(_fetchType == FetchType.single)
						_dataThreadStopped = true;

					// results are valid no matter what
					_newResults = true;

					// check interval
					if(_killDataThread) break;
					if(_interval <= 0 && !_indexed) 
						Thread.Sleep(10);
				}
				else
				{
					// check interval
					if(_interval <= 0)
						Thread.Sleep(10);
				}

				// wait for _interval seconds
				int rem = _interval;
				while(rem > 0)
				{
					// check kill flag
					if(_killDataThread) break;

					int sleepInterval = 100;
					if(rem<sleepInterval)
						sleepInterval = rem;

					rem-=sleepInterval;

					// sleep
					Thread.Sleep(sleepInterval);
				}
			}

			_dataThreadStopped = true;
		}

		// polling function to check the status of the request
		// will be true if the a new request is pending from previous fetch
		// type is single as _dataThreadStopped == true, it will send a
		// request.
		public bool ResultsReady()
		{
			// check for pending request or stopped thread
			if(_dataThreadStopped)
			{
				_newResults = false;
				return true;
			}
			else if(_newResults)
			{
				_newResults = false;
				return true;
			}
			else
			{
				_newResults = false;
				if(_fetchType == FetchType.single)
				{
					// Single mode blocks here until the one fetch finishes.
					while(!_dataThreadStopped)
					{
						Thread.Sleep(100);
						if(_dataThreadStopped)
							break;
					}

					// results are valid no matter what
					return true;
				}
			}

			return false;
		}
	}
}
