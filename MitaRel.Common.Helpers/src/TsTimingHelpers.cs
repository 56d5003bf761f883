/*
 * Throttles repeated work with a stopwatch kept by the caller. An action runs when the stopwatch
 * is null or at least the given interval has elapsed, and the stopwatch is then created or
 * restarted before the action runs. Each helper comes as a pair of overloads, one for Stopwatch
 * and one for TsStopwatch, with the same logic.
 */
using System;
using System.Diagnostics;
 



namespace MitaRel.Common.Helpers
{
    public static class TsTimingHelpers
    {
        public static void StopwatchRestart(ref Stopwatch stopWatch)
        {
            if (stopWatch == null)
            {
                stopWatch = Stopwatch.StartNew();
            }
            else
            {
                stopWatch.Restart();
            }
        }

        public static void StopwatchRestart(ref TsStopwatch stopWatch)
        {
            if (stopWatch == null)
            {
                stopWatch = TsStopwatch.StartNew();
            }
            else
            {
                stopWatch.Restart();
            }
        }

        /// <summary>
        /// A null stopwatch means the operation has never run, so it is due at once.
        /// </summary>
        public static bool ShouldPerformPeriodicOperation(Stopwatch stopWatch, long intervalMilisec)
        {
            if (stopWatch == null)
                return true;

            if (stopWatch != null &&  stopWatch.ElapsedMilliseconds >=  intervalMilisec)
                return true;

            return false;
        }

        public static bool ShouldPerformPeriodicOperation(TsStopwatch stopWatch, long intervalMilisec)
        {
            if (stopWatch == null)
                return true;

            if (stopWatch != null && stopWatch.ElapsedMilliseconds >= intervalMilisec)
                return true;

            return false;
        }

        /// <summary>
        /// The restart comes before the action, so the interval is counted from the start of the
        /// last run even if the action throws; an interval of 0 makes every call run it.
        /// </summary>
        public static void ConditionalPeriodicOperation_UpdateStopWatch(ref Stopwatch stopWatch, long intervalMilisec, Action action)
        {
            if (ShouldPerformPeriodicOperation(stopWatch, intervalMilisec))
            {
                StopwatchRestart(ref stopWatch);

                action();
            }
        }

        public static void ConditionalPeriodicOperation_UpdateStopWatch(ref TsStopwatch stopWatch, long intervalMilisec, Action action)
        {
            if (ShouldPerformPeriodicOperation(stopWatch, intervalMilisec))
            {
                StopwatchRestart(ref stopWatch);

                action();
            }
        }


    }
}
