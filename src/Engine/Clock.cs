/*
 * Reads a native high-resolution counter through platform invoke when the device offers one, and
 * otherwise falls back to the millisecond tick count. The static constructor fixes the frequency
 * once, and TimeCount and GetElapsedTime both branch on it. A start value taken from TimeCount is
 * therefore always in the units GetElapsedTime divides by.
 */
using System;
using System.Runtime.InteropServices;

namespace Cavemen.Engine {
  /// <summary>
  /// This class keeps track of time (and periodically updates its FPS rate)
  /// </summary>
  public sealed class Clock {
    #region -- Static members

    // Static members: Retains state

    // High Performance Timer's Frequency
    // Note: Value is computed/set only once!
    static private long frequency;

    [DllImport("coredll.dll")]
    static extern private int QueryPerformanceCounter(ref long perfCounter);

    [DllImport("coredll.dll")]
    static extern private int QueryPerformanceFrequency(ref long frequency);

    /// <summary>
    /// [Read Only] Gets frequency in ticks per second of the HPT
    /// </summary>
    static public long Frequency {
      get { return Clock.frequency; }
    }

    /// <summary>
    /// [Read Only] Gets number of ticks since startup.
    /// If High Performance Timer isn't available, the value is what
    /// the System.Environment.TickCount returns.
    /// </summary>
    static public long TimeCount {
      get {
        // If High Performance Timer isn't supported return the tick count
        if(frequency == 0) { return System.Environment.TickCount; }

        // Else use the High Performance Timer
        long count = 0;
        // A zero return after a nonzero frequency means the counter failed. It is treated as an
        // error rather than quietly mixing units with the tick-count fallback.
        if(QueryPerformanceCounter(ref count) == 0) {
          throw new System.InvalidOperationException("Clock.TimeCount: QueryPerformanceCounter(..) returned 0 even though frequency != 0");
        }
        return count;
      }
    }


    
    // Static CTor: Initializes the HPT count frequency
    static Clock() {
      // Get the frequency of the High Performance Timer
      if(QueryPerformanceFrequency(ref frequency) == 0) {
        // HF timer isn't supported
        frequency = 0;
      }
    }

    /// <summary>
    /// Static method that returns elapsed time in seconds (with precision) since the 'start' was taken.
    /// users need to store the value in a temporary and throw it into this function to access the elapsed
    /// time from the last time the 'start' was taken.
    /// </summary>
    /// <param name="start">the time to use as a starting point</param>
    /// <returns>time in seconds since start or 0.0, whatever is greater.</returns>
    static public double GetElapsedTime(long start) {
      // Example: with a frequency of 3,000,000 and 1,500,000 counts since start, the result is 0.5
      // s. Without the counter, 500 ms of tick count gives the same 0.5 s.
      double elapsedTime;

      // Do we have High Performance Timer? 
      if(frequency == 0) {
        // Then use the tick count (milliseconds)
        elapsedTime = (TimeCount - start) / 1000.0;
      } else {
        // Otherwise, use TimeCount (treat it as count and HPT ticks)
        elapsedTime = (double)(TimeCount - start)/(double)frequency;
      }

      // Safeguard against negative values, since 'start' could have been set
      // by a previous thread
      if(elapsedTime < 0.0) { return 0.0; }

      return elapsedTime;
    }

    #endregion

  }

}
