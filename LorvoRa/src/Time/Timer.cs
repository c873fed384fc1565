/*
 * Measures elapsed running time across start and stop spans. While running, it polls on a
 * background thread and raises IntervalExpired each time the set interval has passed. Go creates a
 * fresh polling thread for each start, Stop folds the current span into the accumulated total, and
 * Reset clears the total. One mutex guards the flags, interval and thread reference shared between
 * caller threads and the polling thread.
 */
using System.Threading;

namespace LorvoRa.Time
{
	/// <summary>
	/// Stopwatch that keeps elapsed time and raises an event at a set interval.
	/// </summary>
	public class Timer
	{
		public delegate void TimerEvent();
		public event TimerEvent IntervalExpired;

		private Ticker				_ticker;
		private long                _elapsedTime;
		private bool				_running;
		private int					_interval;

		/// <summary>
		/// Tick count at which IntervalExpired last fired within the current run; Go sets it back
		/// to 0.
		/// </summary>
		private long				_lastInterval;

		private Mutex					_mutex;
		private System.Threading.Thread	_thread;
		private bool					_stop;

		public Timer()
		{
			_interval = 0;
			_running = false;
			_elapsedTime = 0;
			_stop = true;
			_thread		= new System.Threading.Thread(new ThreadStart(TimerThread));
			_mutex = new Mutex();
		}
		public bool Running
		{
			get
			{
				return _running;
			}
		}
		public int Interval
		{
			get
			{
				return _interval;
			}
			set
			{
				_mutex.WaitOne();
				_interval = value;
				_mutex.ReleaseMutex();
			}
		}
		public int CurrentHour
		{
			get
			{
				if(_ticker != null)
				{
					// The total is the accumulated time plus the live span while running; for
					// example, 7,200,000 ms gives hour 2.
					long updatedTime = _elapsedTime;
					if(_running)
						updatedTime += _ticker.MillisecondTicks;
					int hour = (int)(updatedTime/3600000);
					return hour;
				}
				else return 0;
			}
		}
		public int CurrentMinute
		{
			get
			{
				if(_ticker != null)
				{
					long updatedTime = _elapsedTime;
					if(_running)
						updatedTime += _ticker.MillisecondTicks;
					int hour = (int)(updatedTime/3600000);
					updatedTime -= hour * 3600000;
					int minute = (int)(updatedTime/60000);
					return minute;
				}
				else return 0;
			}
		}
		public int CurrentSecond
		{
			get
			{
				if(_ticker != null)
				{
					long updatedTime = _elapsedTime;
					if(_running)
						updatedTime += _ticker.MillisecondTicks;
					int hour = (int)(updatedTime/3600000);
					updatedTime -= hour * 3600000;
					int minute = (int)(updatedTime/60000);
					updatedTime -= minute * 60000;
					int second = (int)(updatedTime/1000);
					return second;
				}
				else return 0;
			}
		}
		public int CurrentMillisecond
		{
			get
			{
				if(_ticker != null)
				{
					long updatedTime = _elapsedTime;
					if(_running)
						updatedTime += _ticker.MillisecondTicks;
					// Example: 3,725,450 ms gives hour 1, leaving 125,450; then minute 2, leaving
					// 5,450; then second 5 and millisecond 450.
					int hour = (int)(updatedTime/3600000);
					updatedTime -= hour * 3600000;
					int minute = (int)(updatedTime/60000);
					updatedTime -= minute * 60000;
					int second = (int)(updatedTime/1000);
					int millisecond = (int)updatedTime - (second * 1000);
					return millisecond;
				}
				else return 0;
			}
		}

		private void TimerThread()
		{
			while(true)
			{
				// Checks the interval about every 10 ms until Stop sets _stop or Go starts a newer
				// polling thread. IntervalExpired is
				// raised on this thread while the mutex is held.
				_mutex.WaitOne();
				if(_stop || _thread != System.Threading.Thread.CurrentThread)
				{
					_mutex.ReleaseMutex();
					return;
				}

				CheckInterval();
				_mutex.ReleaseMutex();
				// Sleeping after the mutex is released lets Go, Stop and the Interval setter
				// acquire it between checks.
				System.Threading.Thread.Sleep(10);
			}
		}
		public void Go()
		{
			_mutex.WaitOne();
			if(_ticker == null)
			{
				_ticker = new Ticker();
			}
			else if(_running)
			{
				_mutex.ReleaseMutex();
				return;
			}
			
			_thread		= new System.Threading.Thread(new ThreadStart(TimerThread));

			_ticker.ResetBaseline(false);
			_lastInterval = 0;
			_running = true;
			_stop = false;
			
			_mutex.ReleaseMutex();
			_thread.Start();
		}
		public void Stop()
		{
			_mutex.WaitOne();
			if(_ticker != null && _running)
				_elapsedTime += _ticker.MillisecondTicks;

			_running = false;
			_stop = true;

			_mutex.ReleaseMutex();
		}
		private void CheckInterval()
		{
			// An interval of 0 or below disables the event. With interval 500, the first event
			// fires once ticks reach 500. If that check sees 503, the next event needs 1003, so a
			// late check shifts later events rather than catching up.
			if(_interval > 0 && (_ticker.MillisecondTicks >= _lastInterval + _interval))
			{
				_lastInterval = _ticker.MillisecondTicks;
				if(IntervalExpired != null)
					IntervalExpired();
			}
		}
		/// <summary>
		/// Discards accumulated time and replaces the ticker; because _running becomes false, the
		/// Current properties read 0 until Go is called again.
		/// </summary>
		public void Reset()
		{
			_mutex.WaitOne();
			_elapsedTime = 0;
			_ticker = new Ticker();
			_running = false;
			_mutex.ReleaseMutex();
		}
	}
}
