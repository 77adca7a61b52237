using System;

namespace Zenriren.Basic
{
    /// <summary>
    /// Timing helper for log lines: time since it was made, and since the last ToLog.
    /// </summary>
    public class StopWatch
    {
        readonly DateTime start = DateTime.Now;
        DateTime last = DateTime.Now;

        public TimeSpan Elapsed()
        {
            return DateTime.Now - start;
        }

        public void ToLog(string label)
        {
            DateTime now = DateTime.Now;
            log4net.LogManager.GetLogger(typeof(StopWatch)).Debug(label + ": " + ToString() + " (+" + (now - last).TotalMilliseconds.ToString("0") + " ms)");
            last = now;
        }

        public override string ToString()
        {
            return Elapsed().TotalSeconds.ToString("0.000") + " s";
        }
    }
}
