using System;

namespace Zenriren.Basic
{
    /// <summary>
    /// Exception manager handed through long runs (FrSet, FrSnap): counts and logs the exceptions
    /// raised to it and tells the caller whether to stop.
    /// </summary>
    public class ExMan
    {
        public bool ThrowImmediately { get; set; }
        public bool LogExceptions { get; set; }

        /// <summary>
        /// Stop the current step after the first exception.
        /// </summary>
        public bool BreakSub { get; set; }

        /// <summary>
        /// Set once an exception asked the whole run to stop.
        /// </summary>
        public bool BreakRequested { get; set; }

        public int Count { get; set; }
        public string Message { get; set; }

        public ExMan(bool throwImmediately, bool logExceptions, bool breakSub)
        {
            ThrowImmediately = throwImmediately;
            LogExceptions = logExceptions;
            BreakSub = breakSub;
            Message = "";
        }

        /// <summary>
        /// Records the exception; returns true when the caller must stop.
        /// </summary>
        public bool Raise(Exception ex)
        {
            Count++;
            Message += (Message.Length > 0 ? "\r\n" : "") + ex.Message;
            if (LogExceptions)
            {
                log4net.LogManager.GetLogger(typeof(ExMan)).Error(ex.PpString(true));
            }
            if (ThrowImmediately) throw ex;
            if (BreakSub) BreakRequested = true;
            return BreakSub;
        }
    }
}
