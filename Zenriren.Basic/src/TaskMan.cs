/*
 * Runs actions on a fixed pool of workers and keeps counts of their progress. Each TaskManWorker
 * holds a chain of continuations, so the actions given to one worker run one after another while
 * different workers run side by side. TaskMan.AddTask hands an action to the first worker with
 * fewer than two open actions, and sleeps while pumping Windows Forms messages when no worker is
 * free. Each action reports its start and its end to the shared TaskWatcher, whose counters feed a
 * progress log that a timer writes every two seconds. TaskExampleParallel drives a TaskWatcher
 * directly through Parallel.For.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using  System.Threading.Tasks;
using System.Collections.Concurrent;

namespace Zenriren.Basic
{
    public class TaskManWorker : IDisposable
    {

        public bool actionDone {get;set;}
        /// <summary>
        /// A worker accepts a new action while at most one is running or queued on it, so each
        /// worker holds two at most; with three workers, six actions can be outstanding before
        /// AddTask starts waiting.
        /// </summary>
        public bool continueOk
        {
            get
            {                
                return (openTasks.Val < 2);
            }
        }

        public String Name { get; set; }
        TaskMan parMT { get; set; }

        /// <summary>
        /// Tail of this worker's chain; each Start replaces it with a continuation of the previous
        /// tail, and that is what makes the actions run in order.
        /// </summary>
        Task workerTask { get; set; }

        /// <summary>
        /// The count is raised before the continuation is chained so that a concurrent continueOk
        /// check already sees this action. An action that throws is logged and counted as finished
        /// with error.
        /// </summary>
        public void Start(Action<object> _workerAction,object _workerParameter)
        {
            actionDone = false;
            
            
            this.openTasks.Inc();

            // ContinueWith with default options runs even when the previous task faulted, and the
            // body catches the action's exceptions itself, so a failing action does not stop the
            // ones after it on this worker.
            workerTask = workerTask.ContinueWith((prevTask) =>
            {
                log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


                // The watcher counts the action as running only from this point, not while it
                // waits in the chain.
                parMT.tWatcher.TaskIsStarted();
                try
                {
                    _workerAction.Invoke(_workerParameter);
                    parMT.tWatcher.TaskIsFinishedOk();
                }
                catch (Exception ex)
                {
                    logger.Error("Error in Task:\r\n" + Func.GetExceptionText(ex,true));
                    parMT.tWatcher.TaskIsFinishedErr();
                }

                this.openTasks.Dec();
                if (parMT.doLog) logger.Debug("Task done...");

                actionDone = true;
            });
        }


        public SafeCounter openTasks = new SafeCounter();


        public TaskManWorker(TaskMan _parentMT)
        {
            parMT = _parentMT;
            // A trivial starting task gives the first Start something to chain onto.
            workerTask = Task.Factory.StartNew(() =>
            {
                log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                if (parMT.doLog) logger.Debug("Worker Initalized...");
            });
            actionDone = true;
        }

        public void Dispose()
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            if (parMT.doLog) logger.Debug("Dispose");
            // Task.Dispose throws for a task that has not completed, so this must come after the
            // chain has finished.
            workerTask.Dispose();
            workerTask = null;
        }
    }

    public class TaskMan : IDisposable
    {
        /// <summary>
        /// Number of workers that Init creates; it is not changed after construction.
        /// </summary>
        private int MaxTasks { get; set; }
        private int WaitMsTaskFinish { get; set; }

        public bool doLog = false;
        


        public TaskMan(int _maxTasks)
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            logger.Debug("Ctor with max Tasks: " + _maxTasks);

            MaxTasks = _maxTasks;
            // Poll interval in milliseconds for AddTask and WaitForFinish.
            WaitMsTaskFinish = 50;
            Init();
        }


        private void Init()
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            for (int i = 0; i < MaxTasks; i++)
            {
                TaskManWorker tw = new TaskManWorker(this);
                lstWorker.Add(tw);
            }
        }


        List<TaskManWorker> lstWorker = new List<TaskManWorker>();
        private object myLock = new object();

        public TaskWatcher tWatcher = new TaskWatcher();
        //function bool:: has Free tasks?
        public bool HasFreeTasks()
        {

            // This is the lock that AddTask holds when it calls here; Monitor locks are
            // re-entrant, so that call does not block itself.
            lock (myLock)
            {
                for (int i = 0; i < lstWorker.Count; i++)
                {
                    if (lstWorker[i].continueOk) return true;
                }
                return false;
            }
        }

        public bool HasRunningTasks()
        {
            // Counts only actions inside their body; actions queued behind them on a worker are
            // left out.
            return tWatcher.runningTask.Val > 0;
        }

        public bool AddTask(Action<object> _workerAction, object _workerParameter)
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            bool ret = false;

            try
            {

                lock (myLock)
                {
                    // Up to ten passes. Open counts only fall outside the lock, so a worker that
                    // is free after the wait is still free in the loop below.
                    int trys = 10;
                    while (!ret && trys > 0)
                    {                        
                        trys--;

                        while (!HasFreeTasks())
                        {
                            System.Threading.Thread.Sleep(WaitMsTaskFinish);
                            // DoEvents processes pending window messages so that a calling UI
                            // thread keeps responding; the lock stays held meanwhile.
                            System.Windows.Forms.Application.DoEvents();
                        }

                        for (int i = 0; i < lstWorker.Count; i++)
                        {
                            if (lstWorker[i].continueOk)
                            {
                                if (doLog) logger.Debug("Found free Task, Start on Worker:" + i);
                                lstWorker[i].Start(_workerAction, _workerParameter);
                                ret = true;
                                break;
                            }
                        }
                    }

                    if (!ret) logger.Warn("No Free Task found.");
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and the method returns false.
                logger.Error(Func.GetExceptionText(ex, true));
            }

            return ret;
        }


        public void WaitForFinish()
        {
            // Actions queued on a worker are not running yet; wait until every worker is empty.
            while (lstWorker.Exists(w => w.openTasks.Val > 0))
            {
                System.Threading.Thread.Sleep(WaitMsTaskFinish);
                System.Windows.Forms.Application.DoEvents();
            }
            tWatcher.WaitForFinish();
        }


        public void Dispose()
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            logThreadInfo();

            if (doLog) logger.Debug("Dispose.");

            foreach (TaskManWorker tw in lstWorker)
            {
                try
                {
                    tw.Dispose();
                }
                catch (Exception ex)
                {
                    logger.Error(Func.GetExceptionText(ex, true));
                }
            }
            // After this the manager cannot be used again.
            lstWorker = null;
            tWatcher.Dispose();
        }


        public void logThreadInfo()
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            logger.Debug(tWatcher.ToString());
        }
    }

    public class TaskWatcher : IDisposable
    {
        /// <summary>
        /// Called with finishedOk's value each time logThreadInfo runs.
        /// </summary>
        public Action<int> delegateReportFinished { get; set; }

        public Action<TaskWatcher> delegateReportProgress { get; set; }

        public SafeCounter runningTask = new SafeCounter();
        public SafeCounter overallStartedTask = new SafeCounter();
        public SafeCounter finishedOk = new SafeCounter();
        public SafeCounter finishedErr = new SafeCounter();
        public SafeCounter freeCounter1 = new SafeCounter();
        public SafeCounter freeCounter2 = new SafeCounter();
        public SafeCounter maxTasks = new SafeCounter();

        public PerformanceCounter perf = new PerformanceCounter();


        StopWatch sWatch = new StopWatch();






        public TaskWatcher()
        {            
            // The timer first fires two seconds after construction and then every two seconds on a
            // thread-pool thread, calling checkThreads.
            checkThreadsTicker = new System.Threading.Timer(checkThreads, null, TimeSpan.FromSeconds(2.0), TimeSpan.FromSeconds(2.0));
        }





        public void TaskIsFinishedOk()
        {
            // The peak is sampled before the decrement so that the finishing action still counts
            // toward maxTasks.
            if (runningTask.Val > maxTasks.Val) maxTasks.Set(runningTask.Val);
            runningTask.Dec();
            finishedOk.Inc();
        }

        public void TaskIsFinishedErr()
        {
            if (runningTask.Val > maxTasks.Val) maxTasks.Set(runningTask.Val);
            runningTask.Dec();
            finishedErr.Inc();
        }

        public void TaskIsStarted()
        {
            runningTask.Inc();
            overallStartedTask.Inc();
            if (runningTask.Val > maxTasks.Val) maxTasks.Set(runningTask.Val);
        }

        public bool HasRunningTasks()
        {
            return runningTask.Val > 0;
        }


        public void WaitForFinish()
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            logThreadInfo();
            logger.Debug("Waiting for Finish of all Tasks...");
            // Only actions counted as running are awaited; the 20 ms poll with DoEvents keeps a UI
            // thread pumping.
            while (HasRunningTasks())
            {
                System.Threading.Thread.Sleep(20);
                System.Windows.Forms.Application.DoEvents();
            }
            logThreadInfo();
            logger.Debug("All Tasks finished after:"+sWatch.ToString());

            
        }

        public void Dispose()
        {
            // ToString locks on sWatch, so it cannot run after this.
            checkThreadsTicker.Dispose();
            perf.Dispose();
            sWatch = null;
        }

        //overview of open tasks and performance monitoring
        System.Threading.Timer checkThreadsTicker = null;
        public void checkThreads(object state = null)
        {
            if (HasRunningTasks())
            {
                logThreadInfo();
            }
        }
        public void logThreadInfo()
        {
           log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);



            // Each callback runs on its own task, so a slow handler does not hold up the timer or
            // the waiting thread; the two may run in either order.
            if (delegateReportFinished != null) Task.Factory.StartNew(() =>
            {
                delegateReportFinished(finishedOk.Val);
            });


            if (delegateReportProgress != null) Task.Factory.StartNew(() =>
            {
                delegateReportProgress(this);
            });
            logger.Debug(ToString());
        }

        public String ToString()
        {
            Double perfVal =0;
            lock (sWatch)
            {
                // Throughput is finished-ok actions per elapsed second; for example 100 actions
                // after 40 seconds gives 2.50, with the decimal separator of the current culture.
                perfVal = finishedOk.Val / sWatch.Elapsed().TotalSeconds;
            }
           
            String strRet = String.Format("Tasks Running: {0}, Max: {1}, Startet:{2}, OK:{3}, Err:{4}, Perf:{5}/sek",
                                runningTask.Val
                                , maxTasks.Val
                                , overallStartedTask.Val
                                , finishedOk.Val
                                , finishedErr.Val
                                , perfVal.ToString("N2")
                    );

            // Every call resets the peak to the current running count, so Max covers only the time
            // since the previous ToString, including the timer's periodic logs.
            maxTasks.Set(runningTask.Val);//reset
            return strRet;
        }


    }


    //to test TaskWatcher
    public class TaskExampleParallel
    {
        public Action<int> delegateReportFinished { get; set; }

        public void Start1()
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            TaskWatcher twatcher = new TaskWatcher();
            if(delegateReportFinished != null) twatcher.delegateReportFinished = delegateReportFinished;

            // Parallel.For returns only after all 300 iterations of 200 ms each have ended, so the
            // wait afterwards mostly just logs the final counts and the time.
            Parallel.For(0, iterations, (nr) =>
            {
                MyFunc_Para para = new MyFunc_Para { nr = nr, tw = twatcher };
                MyFunc(para);
            });

            twatcher.WaitForFinish();
            twatcher.Dispose();
        }

        public void Start2()
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            TaskWatcher twatcher = new TaskWatcher();

            // Same workload as Start1, with the watcher calls inline in the loop body rather than
            // in MyFunc.
            Parallel.For(0, iterations, (nr) =>
            {
                twatcher.TaskIsStarted();
                log4net.ILog logger2 = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                logger2.Debug("started " + nr);
                System.Threading.Thread.Sleep(waitms);
                logger2.Debug("done " + nr);
                twatcher.TaskIsFinishedOk();
            });

            twatcher.WaitForFinish();
            twatcher.Dispose();
        }


        public void Start3()
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            TaskWatcher twatcher = new TaskWatcher();
            SafeCounter ix = new SafeCounter();
            // The logged number comes from ix.Inc() rather than from the loop index nix.
            Parallel.For(0, iterations, (nix) =>
            {
                twatcher.TaskIsStarted();
                log4net.ILog logger2 = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                int nr = ix.Inc();
                logger2.Debug("started " + nr);
                System.Threading.Thread.Sleep(waitms);
                logger2.Debug("done " + nr);
                twatcher.TaskIsFinishedOk();
            });

            twatcher.WaitForFinish();
            twatcher.Dispose();
        }

        public class MyFunc_Para
        {
            public int nr { get; set; }
            public TaskWatcher tw { get; set; }
        }

        /// <summary>
        /// The argument must be a MyFunc_Para; any other type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public void MyFunc(object o)
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            MyFunc_Para p = (MyFunc_Para)o;
            p.tw.TaskIsStarted();
            logger.Debug("started " + p.nr);
            System.Threading.Thread.Sleep(waitms);
            logger.Debug("done " + p.nr);
            p.tw.TaskIsFinishedOk();
        }


        /// <summary>
        /// Workload for the three Start methods: 300 iterations of 200 ms each.
        /// </summary>
        int iterations = 300;
        int waitms = 200;



    }




}
