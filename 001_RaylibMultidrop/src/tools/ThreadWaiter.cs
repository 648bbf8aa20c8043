using System;
using System.Threading;
using Raylib.Multidrop.engine;

namespace Raylib.Multidrop.tools
{
    /// <summary>
    /// Sleeps in steps of at most 100 ms, re-reading the stopwatch after each step, so an
    /// interrupted or short sleep does not end the wait early.
    /// </summary>
    public class ThreadWaiter
    {
        /// <summary>
        /// Issuing <see cref="System.Threading.Thread.Sleep(int)"/> in short steps until the given time has passed, ignoring exceptions
        /// </summary>
        /// <param name="waitTimeMilis"></param>
        public void Wait(int waitTimeMilis)
        {
            //waits until timepassed, using multiple sleeps, some cutting slack

            if (!stopWatch.IsRunning)
                stopWatch.Start();
            else
            {
                // Resets so that time left over from an earlier wait does not count toward this
                // one.
                stopWatch.Reset();
                stopWatch.Start();
            }
            int remainingTime = (int)(waitTimeMilis - stopWatch.ElapsedMilliseconds);
            while (remainingTime > 0)
            {
                try
                {
                    if (remainingTime > 100)
                        Thread.Sleep(100);
                    else
                        Thread.Sleep(remainingTime);
                }
                catch (Exception) { }
                // Restarts the stopwatch if anything has stopped it, so the loop cannot spin
                // forever on a frozen elapsed time.
                if (!stopWatch.IsRunning)
                    stopWatch.Start();
                remainingTime = (int)(waitTimeMilis - stopWatch.ElapsedMilliseconds);
            }
            stopWatch.Reset();
            stopWatch.Stop();
        }

        public ThreadWaiter()
        {
            stopWatch = new MicroStopWatch();
        }
        private MicroStopWatch stopWatch;

    }
}
