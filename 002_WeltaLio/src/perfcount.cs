using System.Runtime.InteropServices;

namespace WeltaLio
{
	/// <summary>
	/// Thin wrappers over the Win32 high-resolution counter. The returned booleans are ignored.
	/// Elapsed seconds are ticks divided by the frequency.
	/// </summary>
	public class PerfCount
	{
	    [DllImport("Kernel32.dll")]
	    private static extern bool QueryPerformanceCounter(out long perfcount);
	 
	    [DllImport("Kernel32.dll")]
	    private static extern bool QueryPerformanceFrequency(out long freq); 
	      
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
