/*
 * Schedules actions to run at given times through one process-wide manager. DelayedCall holds an
 * action, its due time, an optional name and identifying class, and a Guid that alone defines
 * equality. DelayedCallMan keeps the pending calls in a SafeList and a single one-shot
 * System.Timers.Timer armed for the earliest due time. When the timer fires, ExecuteScheduled
 * starts every due call as a Task, removes it and calls SetNextTimer to arm the timer for what
 * remains. The done flags, NextExecution and the running flag are shared between Add, the Remove
 * methods and the timer thread.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using log4net.Config;

namespace Zenriren.Basic
{
    /// <summary>
    /// Sorting uses ExecuteTime, while equality and hash code use Id only, so two calls with the
    /// same time and action remain distinct entries.
    /// </summary>
    public class DelayedCall : IComparable<DelayedCall>, IEquatable<DelayedCall>
    {
        #region gettersest
        public DateTime ExecuteTime { get; set; }
        public Action Call { get; set; }
        public string IdentClass { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A new Guid per instance, the identity used by Equals and GetHashCode.
        /// </summary>
        public Guid Id { get; set; }

       // da die executescheduled in einen neuen thread gesetzt wird, it hier das kennzeichen wenner schon ausgeführt wird.
        public bool done { get; set; }

        #endregion

        public DelayedCall(DateTime exeTime, Action call, string name, string identclass)
        {
            ExecuteTime = exeTime;
            Call = call;
            IdentClass = identclass;
            Name = name;
            Id = Guid.NewGuid();
            done = false;
        }
        public DelayedCall(DateTime exeTime, Action call, string name)
            : this(exeTime, call, name, "")
        {
        }
        public DelayedCall(DateTime exeTime, Action call)
            : this(exeTime, call, "", "")
        {
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// An earlier ExecuteTime sorts first; SetNextTimer relies on this to find the next call at
        /// index 0.
        /// </summary>
        public int CompareTo(DelayedCall other)
        {
            return ExecuteTime.CompareTo(other.ExecuteTime);
        }

        public bool Equals(DelayedCall other)
        {
            return Id.Equals(other.Id);
        }

        public string ToString()
        {
            return (ExecuteTime.ToString("yyMMdd-HHmmss") + " " + Call.Method.Name + ", " + IdentClass + "." + Name);
        }
    }

    public class DelayedCallMan
    {
        #region SafeLIstDelayedCall
        /// <summary>
        /// Pending calls; an entry is removed once it is started or cancelled.
        /// </summary>
        private SafeList<DelayedCall> lstCalls = new SafeList<DelayedCall>();

        public int Count
        {
            get { return lstCalls.Count; }
        }
        #endregion
        #region Singleton
       
        private static DelayedCallMan _rn { get;  set; }
        static object rnLock = new object();
        /// <summary>
        /// Creates the single instance on first use; the second null check inside the lock stops
        /// two threads that both saw null from creating two managers.
        /// </summary>
        public static DelayedCallMan Rn
        {
            get
            {
                if (_rn == null)
                {
                    lock (rnLock)
                    {
                        if (_rn == null) _rn = new DelayedCallMan();

                    }

                }

                return _rn;
            }
        }
        #endregion
        #region ManagementZeitverzögerung




        private DelayedCallMan()
        {
            // MaxValue means no timer is armed, so the first call added is always earlier and arms
            // one.
            NextExecution = DateTime.MaxValue;
        }

        public static void Reset()
        {
        }

        public void Add(DelayedCall dc)
        {
            ILog lg = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

            // The timer is re-armed only when the new call is earlier than the pending one. Later
            // calls are picked up when ExecuteScheduled runs SetNextTimer again. Adding and the
            // check share SetNextTimer's lock, so a re-arm running at the same time either sees
            // the new call or has set the NextExecution that the check reads.
            lock (setNextTimerLock)
            {
                lstCalls.Add(dc);
                if (dc.ExecuteTime < NextExecution)
                {
                    SetNextTimer();
                }
            }

        }

        public DelayedCall Add(DateTime exeTime, Action call, string name, string identclass)
        {
            DelayedCall dc = new DelayedCall(exeTime, call, name, identclass);
            Add(dc);
            return dc;
        }
        public DelayedCall Add(DateTime exeTime, Action call, string name)
        {
            DelayedCall dc = new DelayedCall(exeTime, call, name, "");
            Add(dc);
            return dc;
        }
        public DelayedCall Add(DateTime exeTime, Action call)
        {
            DelayedCall dc = new DelayedCall(exeTime, call, "", "");
            Add(dc);
            return dc;
        }
        public DelayedCall Add(TimeSpan fromNow, Action call, string name, string identclass)
        {
            // The due time is relative to now; for example, a five-minute TimeSpan added at
            // 12:00:00 gives 12:05:00.
            DateTime exeTime = DateTime.Now + fromNow;
            return Add(exeTime, call, name, identclass);
        }

        /// <summary>
        /// Marks each matching call done before removing it, so ExecuteScheduled, which checks done
        /// before starting a call, will not start it. Returns the number of calls with exactly that
        /// name, or zero when none match.
        /// </summary>
        public int Remove(string name)
        {
            List<DelayedCall> tmp = lstCalls.Get();
            int removeCount = 0;
            foreach (DelayedCall c in tmp)
            {
                if (c.Name.Equals(name))
                {
                    removeCount++;
                    c.done = true;
                    lstCalls.Remove(c);
                }
            }
            return removeCount;
        }
        /// <summary>
        /// Like Remove(name) but matches IdentClass, cancelling every call registered under one
        /// identifier.
        /// </summary>
        public int RemoveIdent(string ident)
        {
            List<DelayedCall> tmp = lstCalls.Get();
            int removeCount = 0;
            foreach (DelayedCall c in tmp)
            {
                if (c.IdentClass.Equals(ident))
                {
                    removeCount++;
                    c.done = true;
                    lstCalls.Remove(c);
                }
            }
            return removeCount;
        }
        /// <summary>
        /// Cancels only the calls that match both name and IdentClass.
        /// </summary>
        public int Remove(string name, string ident)
        {
            List<DelayedCall> tmp = lstCalls.Get();
            int removeCount = 0;
            foreach (DelayedCall c in tmp)
            {
                if (c.Name.Equals(name))
                {
                    if (c.IdentClass.Equals(ident))
                    {
                        removeCount++;
                        c.done = true;
                        lstCalls.Remove(c);
                    }
                }

            }
            return removeCount;
        }
        /// <summary>
        /// Removes this one call without setting its done flag.
        /// </summary>
        public void Remove(DelayedCall dc)
        {
            lstCalls.Remove(dc);
        }

        

        /// <summary>
        /// Exact, case-sensitive name match via string.Equals; the overload below also requires
        /// IdentClass to match.
        /// </summary>
        public bool Contains(string name)
        {
            List<DelayedCall> tmp = lstCalls.Get();
            foreach (DelayedCall c in tmp)
            {
                if (c.Name.Equals(name))
                {
                    return true;
                }
            }
            return false;
        }
        public bool Contains(string name, string ident)
        {
            List<DelayedCall> tmp = lstCalls.Get();
            foreach (DelayedCall c in tmp)
            {
                if (c.Name.Equals(name))
                {
                    if (c.IdentClass.Equals(ident))
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        #endregion
        #region internal Methods

        public void SetNextTimer()
        {
            ILog lg = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

            // The lock spans the snapshot, NextExecution and the timer replacement, so a thread
            // holding an older list cannot replace the timer a later Add armed for an earlier call.
            lock (setNextTimerLock)
            {
                List<DelayedCall> l = lstCalls.Get();
                // Sorting by ExecuteTime puts the earliest call at index 0.
                l.Sort();

                if (l.Count > 0)
                {
                    // first Record keine kopie
                    DelayedCall youngestDc = l[0];
                    lg.Debug("Next Execution Time: " + youngestDc.ExecuteTime.ToString());

                    // Example: a call due 1.5 seconds from now gives rt = 1500, which becomes the
                    // timer Interval.
                    TimeSpan ts = youngestDc.ExecuteTime - DateTime.Now;
                    double rt = ts.TotalMilliseconds;
                    // An overdue call gets 10 ms, because a timer Interval must be greater than
                    // zero; a call further off than a timer can wait (about 24.8 days) is checked
                    // again then.
                    if (rt < 0) rt = 10;
                    if (rt > int.MaxValue) rt = int.MaxValue;

                    // Recorded under the lock so that Add can compare a new call's time against
                    // it.
                    NextExecution = youngestDc.ExecuteTime;
                    try
                    {
                        // The previous timer is stopped and disposed before a new one replaces it,
                        // so its older due time no longer fires.
                        if (myTimer != null)
                        {
                            myTimer.Stop();
                            myTimer.Dispose();
                        }
                    }
                    catch (Exception ed)
                    {
                        lg.Error(ed.PpString());
                    }
                    myTimer = new System.Timers.Timer();
                    // One-shot timer: it fires once, and ExecuteScheduled arms the next one by
                    // calling SetNextTimer.
                    myTimer.AutoReset = false;
                    myTimer.Interval = rt;

                    myTimer.Elapsed += (o, e) =>
                    {

                        ExecuteScheduled();

                    };


                    myTimer.Start();
                    // im elapsed muss jeweils bei leerlauf oder durchgriff anschliessend
                    // wenn was neues in der queue ist wird automatisch settimer aufgerufen
                }
                else
                {
                    lg.Debug("No Delayed Calls, No Timer!");
                    // With no pending calls, MaxValue makes the next Add arm a timer.
                    NextExecution = DateTime.MaxValue;
                }
            }
        }


        private DateTime NextExecution { get; set; }
        private object setNextTimerLock = new object();
        private System.Timers.Timer myTimer { get;   set; }
        private bool ExecuteScedRunning = false;
        

        /// <summary>
        /// Runs on the timer's thread each time the one-shot timer elapses.
        /// </summary>
        public void ExecuteScheduled()
        {
            // A second pass returns at once without re-arming; the running pass calls SetNextTimer
            // when it finishes. The check and the set are one step under the lock, so two timer
            // callbacks cannot both start a pass.
            lock (setNextTimerLock)
            {
                if (ExecuteScedRunning) return;
                ExecuteScedRunning = true;
            }
            ILog lg = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

            try
            {
                lg.Debug("ExecuteScheduled start");

                List<DelayedCall> l = lstCalls.Get();
                foreach (DelayedCall dc in l)
                {
                    // Calls not yet due stay in the list for the next timer.
                    if (dc.ExecuteTime <= DateTime.Now)
                    {
                        if (!dc.done)
                        {
                            try
                            {
                                    lg.Debug("Start DC: "+dc.ToString());
                                    // The action runs as a separate Task that is not awaited, so
                                    // exceptions thrown by the action itself do not reach the
                                    // catch below; that catch covers only creating and starting
                                    // the task.
                                    var task1 = new Task(dc.Call);
                                    task1.Start();
                                    // The call is marked done and removed right after starting, so
                                    // it starts only once.
                                    dc.done = true;
                                    lstCalls.Remove(dc);
                            }
                            catch (Exception eb)
                            {
                                lg.Error(eb.ToString());
                            }
                        }
                        else lstCalls.Remove(dc);

                    }
                    else
                    {
                        // break no more old executions necessary
                    }
                }
            }
            catch (Exception ea)
            {
                lg.Error(ea.PpString());
            }
            // The flag is cleared before re-arming, so the pass started by the next timer is not
            // turned away.
            ExecuteScedRunning = false;
            SetNextTimer();
            // process threadaper danach einen neuen timer starten
        }

        /// <summary>
        /// Lists the count, then one line per pending call in DelayedCall.ToString form.
        /// </summary>
        public string ToString()
        {
            StringAdd s = "DelayedCall-Count: " + lstCalls.Count + "\r\n";
            List<DelayedCall> tmp = lstCalls.Get();
            foreach (DelayedCall c in tmp)
            {
                s += c.ToString() + "\r\n";
            }
            return s;
        }


        #endregion


    }




}
