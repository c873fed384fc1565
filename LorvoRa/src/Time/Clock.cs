/*
 * Tracks a time of day as a start point plus a Ticker's elapsed count. The start is either the
 * current time or a given hour, minute and second, with out-of-range parts replaced by the current
 * ones. Each Current property recomputes from the start and the ticker on every read.
 */
using System;

namespace LorvoRa.Time
{
	public class Clock
	{
		Ticker _ticker;
		int _hour;
		int _minute;
		int _second;
		int _millisecond;

		public Clock()
		{
			_ticker = new Ticker();
			DateTime current = System.DateTime.Now;
			_hour = current.Hour; 
			_minute = current.Minute;
			_second = current.Second; 
			_millisecond = (int)_ticker.MillisecondTicks;
		}

		/// <summary>
		/// For example, Clock(25, 10, 70) starts at the current hour, minute 10 and the current
		/// second.
		/// </summary>
		public Clock(int h, int m, int s)
		{
			_ticker = new Ticker();
			DateTime current = System.DateTime.Now;
			_hour = h; 
			if ((_hour < 0) || (_hour >= 24)) _hour = current.Hour; 
			_minute = m; 
			if ((_minute < 0) || (_minute >= 60)) _minute = current.Minute;
			_second = s; 
			if ((_second < 0) || (_second >= 60)) _second = current.Second; 
			_millisecond = (int)_ticker.MillisecondTicks;
		}

		public int CurrentHour
		{
			get
			{
				// For example, a start of 23:59:30 plus 45 ticker seconds gives 86415 seconds,
				// which is hour 24, wrapped to 0.
				long time = _hour * 3600 + _minute * 60 + _second + _ticker.SecondTicks;
				long hour = 0;
				hour = time / 3600;	
				// Wrapped into the range 0-23, including an exact 24 and 48 hours or more.
				if (hour >= 24)
					hour %= 24;
				return (int) hour;
			}
		}

		public int CurrentMinute
		{
			get
			{
				// Whole hours are removed before dividing by 60, which leaves a minute from 0 to
				// 59.
				long time = _hour * 3600 + _minute * 60 + _second + _ticker.SecondTicks;
				long hour = 0;
				long minute = 0;
				hour = time / 3600;	
				time = time - hour * 3600;
				minute = time / 60;	
				return (int) minute;
			}
		}

		public int CurrentSecond
		{
			get
			{
				long time = _hour * 3600 + _minute * 60 + _second + _ticker.SecondTicks;
				long hour = 0;
				long minute = 0;
				hour = time / 3600;	
				time = time - hour * 3600;
				minute = time / 60;	
				time = time - minute * 60;
				return (int) time;
			}
		}

		public int CurrentMillisecond
		{
			get // return millisecond since last second [0-999]
			{
				// The same breakdown done in milliseconds. What remains below one whole second is
				// returned.
				long time = _hour * 60 * 60 * 1000 + _minute * 60 * 1000 + _second * 1000 + _ticker.MillisecondTicks;
				long hour =  time/(60 * 60 * 1000);
				time -= hour * 60 * 60 * 1000;
				long minute = time / (60 * 1000);
				time -= minute * 60 * 1000;
				long second = time / 1000;
				time -= second * 1000;
				return (int)time;
			}
		}
	}
}
