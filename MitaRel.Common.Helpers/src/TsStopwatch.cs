using System.Diagnostics;

namespace MitaRel.Common.Helpers
{
    /// <summary>
    /// The library's own stopwatch type; StartNew returns it instead of a plain Stopwatch.
    /// </summary>
    public class TsStopwatch : Stopwatch
    {
        public static new TsStopwatch StartNew()
        {
            var stopwatch = new TsStopwatch();
            stopwatch.Start();
            return stopwatch;
        }
    }
}
