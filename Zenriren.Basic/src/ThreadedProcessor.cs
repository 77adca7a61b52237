/*
 * Spreads objects over a fixed set of worker threads that each run the same Process action.
 * AddObject counts the object as open and puts it on a shared input queue; a monitor task moves
 * each input to the next worker's queue in round-robin order, and each worker thread takes from
 * its own queue and calls Process on one object at a time. Each queue is paired with a semaphore
 * released once per item, so a waiting thread wakes when there is something to take. With
 * withoutThreading set, no threads start and AddObject calls Process on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Collections.Concurrent;
using System.Threading;
using System.Net;
using System.Threading.Tasks;


namespace Zenriren.Basic
{
    /// <summary>
    /// Worker Threads, Handle die Objekte
    /// </summary>
    public class ThreadedObjectQueue
    {
        protected Semaphore sem;
        protected ConcurrentQueue<object> objectQueue;

        public int QueueCount
        {
            get
            {
                return objectQueue.Count;
            }
        }
        public ThreadedObjectQueue()
        {
            // Starts at zero, so WaitOne blocks until the first Release.
            sem = new Semaphore(0, int.MaxValue);
            objectQueue = new ConcurrentQueue<object>();
        }
        public void Enqueue(object context)
        {
            objectQueue.Enqueue(context);
            sem.Release();
        }

        /// <summary>
        /// Releases without adding an item; the woken thread finds the queue empty and goes back to
        /// checking its loop condition.
        /// </summary>
        public void ReleaseOne()
        {
            sem.Release();
        }

        public void WaitOne()
        {
            sem.WaitOne();
        }


        public bool TryDequeue(out object context)
        {
            return objectQueue.TryDequeue(out context);
        }

    }


    public class ThreadedObjectProcessor
    {

        /// <summary>
        /// Must match threadPool.Count: StartThreads creates this many queues and the monitor's
        /// modulus uses it, so it is set before StartThreads and not changed afterwards.
        /// </summary>
        public int MAX_WORKER_THREADS = 20;        
        protected ConcurrentQueue<object> inQueue;
        protected Semaphore semInQueue;
        protected List<ThreadedObjectQueue> threadPool;        
        /// <summary>
        /// The monitor and worker loops read this only between items, after a semaphore wait
        /// returns.
        /// </summary>
        protected bool run = true;
        protected SafeCounter openObjects = new SafeCounter();

        public PerformanceCounter perf { get; set; }

        public bool withoutThreading = false;

        public ThreadedObjectProcessor(Action<object> processAction)
            : this(processAction,false)
        {

        }

        public ThreadedObjectProcessor(Action<object> processAction,bool _withoutThreading)
        {
            threadPool = new List<ThreadedObjectQueue>();
            inQueue = new ConcurrentQueue<object>();

            semInQueue = new Semaphore(0, int.MaxValue);
            perf = new PerformanceCounter();

            Process = processAction;
            withoutThreading = _withoutThreading;

            // Without threading, neither the workers nor the monitor exist, and the queues and
            // semaphores stay unused.
            if (!withoutThreading)
            {
                StartThreads();
                MonitorInQueue();
            }

        }

        public ThreadedObjectProcessor(Action<object> processAction, int maxWorkThreads)
        {
            threadPool = new List<ThreadedObjectQueue>();
            inQueue = new ConcurrentQueue<object>();

            semInQueue = new Semaphore(0, int.MaxValue);
            perf = new PerformanceCounter();

            Process = processAction;
            MAX_WORKER_THREADS = maxWorkThreads;
            withoutThreading = false;

            if (!withoutThreading)
            {
                StartThreads();
                MonitorInQueue();
            }

        }

        protected void MonitorInQueue()
        {
           Task MonInQueuTask =  new Task(()=>
           {
               log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
               logger.Debug("Montioring started...");
               int index = 0;
               while (run)
               {
                   semInQueue.WaitOne();
                   object context;
                   if (inQueue.TryDequeue(out context))
                   {
                       threadPool[index].Enqueue(context);
                       // Example with 20 workers: items go to queues 0 through 19, then the 21st
                       // goes back to queue 0, whatever each worker's load.
                       index = (index + 1) % MAX_WORKER_THREADS;
                       perf.ProgressMax.Inc();
                   }
               }
               logger.Debug("Montioring stoped.");
           });
           MonInQueuTask.Start();
        }


        public void WaitUntilDone1()
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            // countRunning counts only queued items, so this loop can end while the last objects
            // are still inside Process; the worker threads are not woken.
            for (int ic = countRunning(); ic > 0; ic = countRunning())
            {
                
                //jetzt gönnen wier uns ne schöne pause
                logger.Debug("Waiting ... open procs: " + ic);
                Thread.Sleep(100);
            }
            run = false;
        }

        /// <summary>
        /// Waits until every queue is empty, then stops the loops. Each worker thread gets one
        /// extra release so that it wakes from WaitOne, sees run set to false, and exits. An item
        /// counts as open from AddObject until its Process has returned. The monitor task is not
        /// released.
        /// </summary>
        public void WaitUntilDone()
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            logger.Debug("Wait Until Done - Start: " + countRunning());
            while(openRunning())
            {
                logger.Debug("Waiting ... open procs: " + countRunning());
                Thread.Sleep(100);
            }
            run = false;

            foreach (ThreadedObjectQueue t in threadPool)
            {
                t.ReleaseOne();
            }
            // Both references are dropped, so openRunning, countRunning and AddObject cannot be
            // used after this call.
            threadPool = null;
            inQueue = null;
        }

        public bool openRunning()
        {
            // openObjects covers the item being processed, which no queue holds any longer.
            if (openObjects.Val > 0) return true;
            if (inQueue.Count > 0) return true;
            for (int index = 0; index < threadPool.Count; index++)
            {
                if (threadPool[index].QueueCount > 0) return true;                
            }
            return false;
        }

        public int countRunning()
        {
            int ret = 0;
            ret += inQueue.Count;
            for (int index = 0; index < threadPool.Count; index++)
            {
                ret += threadPool[index].QueueCount;
            }
            return ret;
        }


        public void AddObject(object context)
        {
            if (withoutThreading)
            {
                // On this path, exceptions from Process reach the caller, and openObjects is not
                // touched.
                Process(context);
                return;
            }


            log4net.ILog logger = null;
            if (context is Socket)
            {
                logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            }
            else if (context is HttpListenerContext)
            {
                logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);                
            }


            // Counting before enqueuing means the object is already open when a worker can see it,
            // so a fast finish cannot decrement first.
            openObjects.Inc();
            inQueue.Enqueue(context);
            semInQueue.Release();
        }


        protected void StartThreads()
        {

            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            DateTime dtStart = DateTime.Now;
            for (int i = 0; i < MAX_WORKER_THREADS; i++)
            {
                Thread t = new Thread(ProcessObjectThread);
                // Background threads do not keep the process alive if run is never cleared.
                t.IsBackground = true;
                ThreadedObjectQueue objProcessor = new ThreadedObjectQueue();
                threadPool.Add(objProcessor);
                // Each thread receives its own queue as the start parameter, and the queue is
                // already in threadPool, so the monitor can reach it by index.
                t.Start(objProcessor);
            }
            logger.Debug("Threads started after:"+NetBaseObjects.PpElapsed(dtStart));
        }

        protected void ProcessObjectThread(object state)
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);



            ThreadedObjectQueue objProcessor = (ThreadedObjectQueue)state;
            while (run)
            {
                objProcessor.WaitOne();
                object context;
                if (objProcessor.TryDequeue(out context))
                {
                    // An item whose Process throws is logged; the thread goes on with the next.
                    try
                    {
                        Process(context);
                        perf.Inc();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(NetBaseObjects.PpString(ex));
                    }
                    // Decremented after Process whether it succeeded or threw, so WaitUntilDone
                    // does not wait forever on failed items.
                    openObjects.Dec();
                }

            }
            logger.Debug("ProcessObjectThread Stopped:" + Thread.CurrentThread.ManagedThreadId);
        }



        //#############   Function-Query-Processing  #############
        public Action<object> Process { get; set; }


    }
}
