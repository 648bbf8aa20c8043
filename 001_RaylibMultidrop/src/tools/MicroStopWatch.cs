/*
 * A Stopwatch that reports elapsed microseconds as ticks times nanoseconds-per-tick divided by
 * 1000. At a 10 MHz frequency, 50 ticks give 5 µs.
 */
using System.Diagnostics;

namespace Raylib.Multidrop.tools
{
    public class MicroStopWatch : Stopwatch
    {
        private double nanosPerTick;

        public MicroStopWatch()
        {
            nanosPerTick = 1000000000d / Stopwatch.Frequency;
        }

        public double ElapsedMicroseconds
        {
            get { return ElapsedTicks * nanosPerTick / 1000d; }
        }
    }
}
