/*
 * Reads the high-resolution counter and its frequency through the Kernel32 methods of the same
 * name, returning the out value and ignoring their bool result; ticks divided by frequency give
 * seconds, as FensaVik does when timing methods.
 */
using System.Runtime.InteropServices;

namespace WeltaLio
{
	public class PerfCount
	{
	    private static bool QueryPerformanceCounter(out long perfcount) { return Kernel32.QueryPerformanceCounter(out perfcount); }
	 
	    private static bool QueryPerformanceFrequency(out long freq) { return Kernel32.QueryPerformanceFrequency(out freq); }
	      
	    public static long QueryPerformanceCounter()
	    {
	    	long perfcount;
	    	QueryPerformanceCounter(out perfcount); 
	    	return perfcount;
	    }

	    public static long QueryPerformanceFrequency()
	    {
	    	long freq;
	    	QueryPerformanceFrequency(out freq);
	    	return freq;
	    }
	    
	}
}
