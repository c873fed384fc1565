/*
 * Reads the Win32 high-resolution performance counter, through coredll, or through kernel32 when
 * BaseGlobals.FullFramework is set. It reports elapsed counts relative to a stored baseline. The
 * constructor records the current count as that baseline, and CurrentTicks subtracts it.
 * SecondTicks and MillisecondTicks divide that difference by the counter frequency, which is
 * queried again on every read.
 */
using System.Runtime.InteropServices;

namespace LorvoRa.Time
{
	/// <summary>
	/// Summary description for Ticker.
	/// </summary>
    public class Ticker
    {
		protected long _baselineTicks;

		[DllImport("coredll.dll", EntryPoint = "QueryPerformanceFrequency", SetLastError = true)]
		private static extern int CEQueryPerformanceFrequency(ref long lpFrequency);
		[DllImport("coredll.dll", EntryPoint = "QueryPerformanceCounter", SetLastError = true)]
		private static extern int CEQueryPerformanceCounter(ref long lpPerformanceCount);
		[DllImport("kernel32.dll", EntryPoint = "QueryPerformanceFrequency", SetLastError = true)]
		private static extern int QueryPerformanceFrequency(ref long lpFrequency);
		[DllImport("kernel32.dll", EntryPoint = "QueryPerformanceCounter", SetLastError = true)]
		private static extern int QueryPerformanceCounter(ref long lpPerformanceCount);


        public Ticker()
		{
			ResetBaseline(false);
		}
        public long ActualTicks
        {
            get
            {
               // Use the CE or full framework counter
			   long ticks = 0;
               // The call's return value is ignored; if the query fails, ticks stays 0.
               if(BaseGlobals.FullFramework)
               {
                   QueryPerformanceCounter(ref ticks);
               }
               else
               {
                   CEQueryPerformanceCounter(ref ticks);
               }
               return(ticks);
            }
        }
		public long CurrentTicks
		{
			get
			{
				return(ActualTicks-_baselineTicks);
			}
		}
		public long SecondTicks
		{
			get
			{
                // Use the CE or full framework frequency
				long ticks = 0;
                if(BaseGlobals.FullFramework)
                {
                    QueryPerformanceFrequency(ref ticks);
                }
                else
                {
                    CEQueryPerformanceFrequency(ref ticks);
                }
                // Integer division truncates to whole seconds. If the frequency query leaves ticks
                // at 0, this throws DivideByZeroException.
                return(CurrentTicks/ticks);
			}
		}
		public long MillisecondTicks
		{
			get
			{
                // Use the CE or full framework frequency
				long ticks = 0;
                if(BaseGlobals.FullFramework)
                {
                    QueryPerformanceFrequency(ref ticks);
                }
                else
                {
                    CEQueryPerformanceFrequency(ref ticks);
                }
                // Multiplying before dividing keeps millisecond precision. Example: frequency
                // 3,579,545 and CurrentTicks 7,159,090 give 2000.
                return(CurrentTicks*1000/ticks);
			}
		}
		public long TickerBaseline
		{
			get
			{
				return(_baselineTicks);
			}
		}
        public void ResetBaseline(bool useSystemCounter)
        {
            // true makes the readings relative to the counter's own zero rather than to the
            // current time.
            if (useSystemCounter == true)
            {
                _baselineTicks = 0;
            }
            else
            {
                _baselineTicks = ActualTicks;
            }
        }
    }
}
