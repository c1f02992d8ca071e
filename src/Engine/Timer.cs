/*
 * Measures time since Reset, and the span between successive GetElapsedTime calls, both read from
 * Clock.TimeCount.
 */
namespace Cavemen.Engine {
    public class Timer {
        long lastTickCount;
        long baseTickCount;

        public Timer() {
            Reset();
        }

        public void Reset() {
            lastTickCount = Clock.TimeCount;
            baseTickCount = lastTickCount;
        }

        public float GetTime() {
            return (Clock.TimeCount - baseTickCount)*0.001f;
        }

        public double GetElapsedTime() {
            // Each call moves the stored tick forward, so the first call measures from Reset.
            var tick = lastTickCount;
            lastTickCount = Clock.TimeCount;
            return Clock.GetElapsedTime(tick);
        }
    }
}
