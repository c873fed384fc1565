/*
 * Holds a local date and time to the millisecond, plus a tick count measured from midnight, 1
 * January 2000. Every constructor and setter goes through SetDateTime, which rebuilds the stored
 * DateTime and recomputes that tick offset together. Inputs can be the clock, a tick offset,
 * separate fields, a DateTime or an 8-byte packed record, optionally converted from UTC. The rest
 * formats the value, derives day and millisecond counts, compares by ticks and packs the value
 * back through Long.
 */
using System;

namespace LorvoRa.Time {
	public class Timestamp {
		/// <summary>
		/// SetDateTime sets _ticks to _dt.Ticks minus BaseTicks, so 2000-01-01 00:00:01 stores
		/// 10,000,000.
		/// </summary>
		private DateTime		_dt;
		private long			_ticks;
		/// <summary>
		/// Set only by the field-by-field constructors on bad input; those instances keep _dt at
		/// DateTime.MinValue and _ticks at 0.
		/// </summary>
		private bool			_invalidTime;

		public Timestamp() {
			DateTime	dt	= DateTime.Now;
			SetDateTime(dt);
		}

		/// <summary>
		/// SetDateTime drops sub-millisecond parts, so an offset of 15,000 ticks comes back as
		/// Ticks 10,000.
		/// </summary>
		public Timestamp(long ticksSince2000) {
			DateTime	dt	= new DateTime(BaseTicks + ticksSince2000);
			SetDateTime(dt);
		}

		public Timestamp(byte[] data) {
			SetDateTime(LoadDateTime(data));
		}

		/// <summary>
		/// The decoded DateTime has Unspecified kind, which ToLocalTime treats as UTC before
		/// shifting it to local time.
		/// </summary>
		public Timestamp(byte[] data, bool bInGMT) {
			DateTime	dt	= LoadDateTime(data);
			if (bInGMT) {
				dt = dt.ToLocalTime();
			}
			SetDateTime(dt);
		}

		public Timestamp(DateTime dt) {
			SetDateTime(dt);
		}

		/// <summary>
		/// A DateTime already of Local kind passes through ToLocalTime unchanged.
		/// </summary>
		public Timestamp(DateTime dt, bool bInGMT) {
			if (bInGMT) {
				dt = dt.ToLocalTime();
			}
			SetDateTime(dt);
		}

		public Timestamp(
			int	y,
			int	mo,
			int	d,
			int	h,
			int	m,
			int	s,
			int ms
			) {
			// Fields that DateTime rejects, such as month 13 or February 30, are caught and mark
			// the instance invalid instead of throwing.
			try {
				DateTime	dt	= new DateTime(y,mo,d,h,m,s,ms);
				SetDateTime(dt);
			} catch {
				_invalidTime = true;
			}
		}

		public Timestamp(
			int		y,
			int		mo,
			int		d,
			int		h,
			int		m,
			int		s,
			int		ms,
			bool	bInGMT
			) {
			try {
				DateTime	dt	= new DateTime(y,mo,d,h,m,s,ms);
				if (bInGMT) {
					dt = dt.ToLocalTime();
				}
				SetDateTime(dt);
			} catch {
				_invalidTime = true;
			}
		}

		/// <summary>
		/// Reads the first 8 bytes as one big-endian 64-bit value and splits it by shifts: year
		/// from bit 41, month from 37, day from 32, hour from 22, minute from 16, second from 10,
		/// and a 10-bit fraction below. Fewer than 8 bytes yield the current time. A zero year,
		/// month or day, or a combination DateTime rejects, yields the fixed 1999-01-02 value.
		/// </summary>
		private DateTime LoadDateTime(byte[] data) {
			DateTime	dt;
			if (data.Length >= 8) {
				long	timestamp = data[0];
				timestamp = (timestamp << 8) | data[1];
				timestamp = (timestamp << 8) | data[2];
				timestamp = (timestamp << 8) | data[3];
				timestamp = (timestamp << 8) | data[4];
				timestamp = (timestamp << 8) | data[5];
				timestamp = (timestamp << 8) | data[6];
				timestamp = (timestamp << 8) | data[7];

				long	YEAR_MASK	= 9005000231485440;
				long	MONTH_MASK	= 2061584302080;
				long	DAY_MASK	= 133143986176;
				long	HOUR_MASK	= 130023424;
				long	MINUTE_MASK	= 4128768;
				long	SECOND_MASK	= 64512;
				long	MILL_MASK	= 1023;

				int		y			= (int)((timestamp & YEAR_MASK) >> 41);
				int		mo			= (int)((timestamp & MONTH_MASK) >> 37);
				int		d			= (int)((timestamp & DAY_MASK) >> 32);
				int		h			= (int)((timestamp & HOUR_MASK) >> 22);
				int		m			= (int)((timestamp & MINUTE_MASK) >> 16);
				int		s			= (int)((timestamp & SECOND_MASK) >> 10);
				int		ms			= (int)(timestamp & MILL_MASK);

				// Change milliseconds
				float	msTemp		= ms;
				// The 10-bit raw field counts 1024ths of a second, so a raw 512 becomes 500 ms
				// and the result never exceeds 999.
				ms = (int)((msTemp / 1024f) * 1000f);

				if (y > 0 && mo > 0 && d > 0) {
					try {
						dt = new DateTime(y,mo,d,h,m,s,ms);
					} catch {
						dt = new DateTime(1999,1,2,0,0,0,0);
					}
				}
				else {
					dt = new DateTime(1999,1,2,0,0,0,0);
				}
			}
			else {
				dt = DateTime.Now;
			}

			return dt;
		}

		public bool IsTimeValid {
			get { return !_invalidTime; }
		}

		public long BaseTicks {
			// Parsed on each access; the string means 1 January 2000 in both month-first and
			// day-first cultures, with no time zone attached.
			get { return DateTime.Parse("1/1/2000 00:00:00").Ticks;	}
		}

		/// <summary>
		/// Uses the same bit positions LoadDateTime reads, and the bare shift by 5 leaves bits
		/// 27-31 zero between day and hour. Milliseconds go in as 0-999, not as 1024ths, and the
		/// setter reads them back unscaled, so Long round-trips.
		/// </summary>
		public long Long {
			get {
				long	val  = _dt.Year;
				val = ( val << 4 ) + ( ( 0x0F ) & _dt.Month );
				val = ( val << 5 ) + ( ( 0x1F ) & _dt.Day );
				val <<= 5;
				val = ( val << 5 ) + ( ( 0x1F ) & _dt.Hour );
				val = ( val << 6 ) + ( ( 0x3F ) & _dt.Minute );
				val = ( val << 6 ) + ( ( 0x3F ) & _dt.Second );
				val = ( val << 10 ) + ( ( 0x3FF ) & _dt.Millisecond ) ;

				return val;
			}

			// Throws, rather than flagging the instance invalid, when the unpacked fields are not
			// a real date, such as month 0.
			set {
				long	value_	= value;
				int		y		= (int)((value_ & 9005000231485440 ) >> 41);
				int		mo		= (int)((value_ & 2061584302080 ) >> 37);
				int		d		= (int)((value_ & 133143986176  ) >> 32);
				int		h		= (int)((value_ & 130023424 )	  >> 22);
				int		m		= (int)((value_ & 4128768 )		  >> 16);
				int		s		= (int)((value_ & 64512 )		  >> 10);
				int		ms		= (int)((value_ & 1023 ));

				DateTime	dt	= new DateTime(y,mo,d,h,m,s,ms);
				SetDateTime(dt);
			}
		}

		public int Year {
			get { return _dt.Year; }
		}
		public int Month {
			get { return _dt.Month; }
		}
		public int Day {
			get { return _dt.Day; }
		}
		public int Hour {
			get { return _dt.Hour; }
		}
		public int Minute {
			get { return _dt.Minute; }
		}
		public int Second {
			get { return _dt.Second; }
			// Rebuilds the time through SetDateTime, so _ticks is updated too. A value outside
			// 0-59 throws.
			set {
				int		y = _dt.Year;
				int		m = _dt.Month;
				int		d = _dt.Day;
				int		h = _dt.Hour;
				int		min = _dt.Minute;
				int		s = value;
				int		ms = Millisecond;

				SetDateTime(new DateTime( y, m, d, h, min, s, ms ));
			}
		}
		public int Millisecond {
			get	{ return _dt.Millisecond; }
		}

		public long Ticks {
			get { return _ticks; }
		}

		/// <summary>
		/// Integer division truncates: 25,999 ticks gives 2.
		/// </summary>
		public long TicksAsMilliseconds {
			get { return _ticks / 10000L; }
		}

		/// <summary>
		/// Example: 2004-03-01 gives 4*365 + 1 + 59 + 1 + 1 = 1522.
		/// </summary>
		public int DaysSince2000 {
			// leap counts the leap days in years 2000 to y-1 by the 4/100/400 rule (2000 gives 0,
			// 2001 gives 1), plus the current year's when past February. The day is added
			// unshifted, so 2000-01-01 yields 1.
			get {
				int		y		= _dt.Year;
				int		leap	= ((y-1)/4 - 499) - ((y-1)/100 - 19) + ((y-1)/400 - 4);
				if (_dt.Month > 2 && DateTime.IsLeapYear(y)) {
					leap++;
				}
				return ((y-2000)*365) + leap + (DaysToMonthConstant(_dt.Month)) + _dt.Day;
			}
		}
		public int MillisecondsToday {
			get {
				// Example: 01:02:03.004 gives (3600 + 120 + 3) * 1000 + 4 = 3,723,004.
				return (( _dt.Hour * 3600 ) + ( _dt.Minute * 60 ) + _dt.Second ) * 1000 + _dt.Millisecond;
			}
		}

		public string TimestampString() {
			return string.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}:{6:000}", Year, Month, Day, Hour, Minute, Second, Millisecond);
		}

		public enum Fields {
			yr,
			mo,
			day,
			hr,
			min,
			sec,
			ms,
			undefined
		}

		/// <summary>
		/// The separator after each entry depends on the next one: '-' before a date field, ' '
		/// from a date to a time field, ':' between time fields, and nothing after the last. { yr,
		/// mo, day, hr, min } on 2004-03-01 10:05 gives 2004-03-01 10:05.
		/// </summary>
		public string TimestampString(Fields[] fields) {
			string	s = "";

			for (int i = 0; i < fields.Length; i++) {
				string	conn = "";
				Fields	curr = Fields.undefined;
				Fields	next = Fields.undefined;
				curr = fields[i];
				if (i < fields.Length-1) {
					next = fields[i+1];
				}

				if (next == Fields.day || next == Fields.mo || next == Fields.yr) {
					conn = "-";
				}
				else if (curr == Fields.day || curr == Fields.mo || curr == Fields.yr) {
					if (next == Fields.hr || next == Fields.min || next == Fields.sec || next == Fields.ms) {
						conn = " ";
					}
				}
				else if (next == Fields.hr || next == Fields.min || next == Fields.sec || next == Fields.ms) {
					conn = ":";
				}

				switch (fields[i]) {
					case Fields.yr:
						s += string.Format("{0:0000}", Year);
						break;
					case Fields.mo:
						s += string.Format("{0:00}", Month);
						break;
					case Fields.day:
						s += string.Format("{0:00}", Day);
						break;
					case Fields.hr:
						s += string.Format("{0:00}", Hour);
						break;
					case Fields.min:
						s += string.Format("{0:00}", Minute);
						break;
					case Fields.sec:
						s += string.Format("{0:00}", Second);
						break;
					case Fields.ms:
						s += string.Format("{0:000}", Millisecond);
						break;
				}

				s	+= conn;
			}

			return s;
		}

		public string TimeString(bool military, bool showMilliseconds) {
			int hour = Hour;
			// Only hours 13-23 fold, so midnight prints as 00 and noon as 12, with no AM/PM
			// marker.
			if (!military && (Hour > 12)) {
				hour = Hour - 12;
			}

			string	time;

			time = string.Format("{0:00}:{1:00}:{2:00}", hour, Minute, Second);

			if (showMilliseconds) {
				time += string.Format(":{0:000}", Millisecond);
			}

			return time;
		}

		/// <summary>
		/// Month names come from Language.BaseStrings.STR and the day is not padded, giving text
		/// like March 1, 2004.
		/// </summary>
		public string MonthDayYearString() {
			string date = "";

			int month = Month;
			switch (month) {
				case 1:
					date = Language.BaseStrings.STR("January");
					break;
				case 2:
					date = Language.BaseStrings.STR("February");
					break;
				case 3:
					date = Language.BaseStrings.STR("March");
					break;
				case 4:
					date = Language.BaseStrings.STR("April");
					break;
				case 5:
					date = Language.BaseStrings.STR("May");
					break;
				case 6:
					date = Language.BaseStrings.STR("June");
					break;
				case 7:
					date = Language.BaseStrings.STR("July");
					break;
				case 8:
					date = Language.BaseStrings.STR("August");
					break;
				case 9:
					date = Language.BaseStrings.STR("September");
					break;
				case 10:
					date = Language.BaseStrings.STR("October");
					break;
				case 11:
					date = Language.BaseStrings.STR("November");
					break;
				case 12:
					date = Language.BaseStrings.STR("December");
					break;
			}

			date += " ";
			date += Day;
			date += ", ";
			date += Year;

			return date;
		}

		public string DayMoYearString() {
			string date;

			date = Day + " ";

			int month = Month;
			switch (month) {
				case 1:
					date += Language.BaseStrings.STR("Jan");
					break;
				case 2:
					date += Language.BaseStrings.STR("Feb");
					break;
				case 3:
					date += Language.BaseStrings.STR("Mar");
					break;
				case 4:
					date += Language.BaseStrings.STR("Apr");
					break;
				case 5:
					date += Language.BaseStrings.STR("May");
					break;
				case 6:
					date += Language.BaseStrings.STR("Jun");
					break;
				case 7:
					date += Language.BaseStrings.STR("Jul");
					break;
				case 8:
					date += Language.BaseStrings.STR("Aug");
					break;
				case 9:
					date += Language.BaseStrings.STR("Sep");
					break;
				case 10:
					date += Language.BaseStrings.STR("Oct");
					break;
				case 11:
					date += Language.BaseStrings.STR("Nov");
					break;
				case 12:
					date += Language.BaseStrings.STR("Dec");
					break;
			}

			date += " ";
			date += Year;

			return date;
		}

		public string MMDDYYYY(char delimeter) {
			return string.Format("{1:00}{0}{2:00}{0}{3:0000}",
				delimeter,
				Month,
				Day,
				Year);
		}

		public string YYYYMMDD(char delimeter) {
			return string.Format("{1:0000}{0}{2:00}{0}{3:00}",
				delimeter,
				Year,
				Month,
				Day);
		}

		/// <summary>
		/// Rebuilding from the fields drops sub-millisecond ticks and leaves Kind Unspecified.
		/// </summary>
		public void SetDateTime(DateTime dt) {
			_dt = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
			_ticks = _dt.Ticks-BaseTicks;
		}

		/// <summary>
		/// Days before each month in a non-leap year; DaysSince2000 adds the leap day. Months
		/// outside 1-12 give -1.
		/// </summary>
		private int DaysToMonthConstant(int month) {
			int	days = -1;

			if (month >= 1 && month <= 12) {
				switch (month) {
					case 1:
						days = 0;
						break;
					case 2:
						days = 31;
						break;
					case 3:
						days = 59;
						break;
					case 4:
						days = 90;
						break;
					case 5:
						days = 120;
						break;
					case 6:
						days = 151;
						break;
					case 7:
						days = 181;
						break;
					case 8:
						days = 212;
						break;
					case 9:
						days = 243;
						break;
					case 10:
						days = 273;
						break;
					case 11:
						days = 304;
						break;
					case 12:
						days = 334;
						break;
				}
			}

			return days;
		}

		/// <summary>
		/// Compares tick offsets only: -1 when the argument is earlier than this instance, 1 when
		/// later.
		/// </summary>
		public int CompareTimestamp(Timestamp timestamp) {
			if (timestamp.Ticks < _ticks)
				return -1;
			if (timestamp.Ticks > _ticks)
				return 1;
			return 0;
		}

		/// <summary>
		/// The rebuilt DateTime is Unspecified, which ToUniversalTime treats as local. The result
		/// stores the UTC fields with ticks measured from 2000 again.
		/// </summary>
		public Timestamp ToUniversalTime() {
			DateTime	dt			= new DateTime(Year, Month, Day, Hour, Minute, Second, Millisecond);
			Timestamp	timestamp	= new Timestamp(dt.ToUniversalTime());
			return timestamp;
		}
	}
}
