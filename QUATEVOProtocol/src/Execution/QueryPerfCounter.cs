/*
 * Measures elapsed time with the Windows high-resolution performance counter, calling coredll.dll
 * when running on Windows CE and kernel32 otherwise. The constructor reads the counter frequency
 * once and throws Win32Exception if that read fails. Start and Stop each store and return a raw
 * counter value. Duration then converts their difference, so call Start, then Stop, then Duration.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace QUATEVOProtocol.Execution
{
	public class QueryPerfCounter
	{
		private long start;
		private long stop;
		private long frequency;

		[DllImport("KERNEL32",EntryPoint="QueryPerformanceCounter")]
		private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

		[DllImport("Kernel32.dll",EntryPoint="QueryPerformanceFrequency")]
		private static extern bool QueryPerformanceFrequency(out long lpFrequency);

		[DllImport("coredll.dll",EntryPoint="QueryPerformanceCounter")]
		private static extern bool QueryPerformanceCounterCE(out long lpPerformanceCount);

		[DllImport("coredll.dll",EntryPoint="QueryPerformanceFrequency")]
		private static extern bool QueryPerformanceFrequencyCE(out long lpFrequency);

		/// <summary>
		/// Scales seconds (ticks divided by frequency) to nanoseconds.
		/// </summary>
		private decimal multiplier = 1000000000;

		public QueryPerfCounter()
		{
			if(Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				if(!QueryPerformanceFrequencyCE(out frequency))
				{
					throw new Win32Exception(); 
				}
			}
			else
			{
				if(!QueryPerformanceFrequency(out frequency)) 
				{
					throw new Win32Exception(); 
				}
			}
		}

		public long Start()
		{
			if(Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				QueryPerformanceCounterCE(out start);
			}
			else
			{
				QueryPerformanceCounter(out start);
			}
			return start;
		}

		public long Stop()
		{
			if(Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				QueryPerformanceCounterCE(out stop);
			}
			else
			{
				QueryPerformanceCounter(out stop);
			}
			return stop;
		}

		public double Duration(int iterations)
		{
			// Example: with stop minus start of 3000 ticks, a frequency of 3,000,000 and 10
			// iterations, this gives 1,000,000 ns in total and 100,000 ns per iteration; zero
			// iterations yields Infinity or NaN, not an exception.
			return (((stop - start)* (double) multiplier) / frequency) / iterations;
		}

	}
}
