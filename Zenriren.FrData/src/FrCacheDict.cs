/*
 * Keeps named FrCache objects together with a busy flag for each name, all guarded by one lock
 * object. ContainsKey claims the flag for a name and waits while another caller holds it. Unlock,
 * Add or either indexer accessor releases the flag again. A caller that gets through ContainsKey
 * must therefore end with one of these, or every later ContainsKey for that name waits forever.
 */
using System.Collections.Generic;
using System.Reflection;
using log4net;

namespace Zenriren.FrData {
    public class FrCacheDict {
        public object myLock = new object();
        public Dictionary<string, bool> cacheLocks = new Dictionary<string, bool>();
        public Dictionary<string, FrCache> cacheDict = new Dictionary<string, FrCache>();

        public bool ContainsKey(string name) {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            // Polls every 50 ms outside the lock so that the holder can release the flag. A name
            // never seen before counts as free.
            while (true) {
                // The flag is read and claimed in one step under myLock, so only one caller at a
                // time gets the name.
                lock (myLock) {
                    if (!cacheLocks.ContainsKey(name) || !cacheLocks[name]) {
                        cacheLocks[name] = true;
                        return cacheDict.ContainsKey(name);
                    }
                }
                log.Debug("Cache '" + name + "' other-locked ... wait 50ms");
                System.Threading.Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Checks presence without claiming or waiting for the busy flag.
        /// </summary>
        public bool ContainsKeyWithoutLock(string name) {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            lock (myLock) {
                return cacheDict.ContainsKey(name);
            }
        }

        public void Unlock(string name) {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            lock (myLock) {
                cacheLocks[name]=false;
            }
        }

        public void Add(string name, FrCache cache) {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            lock (myLock) {
                cacheDict[name] = cache;
                cacheLocks[name] = false;
            }
        }

        /// <summary>
        /// Both accessors clear the busy flag first. The getter throws if the name was never added,
        /// but the flag is still cleared.
        /// </summary>
        public FrCache this[string name] {
            get {
                ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                lock (myLock) {
                    cacheLocks[name] = false;
                    return cacheDict[name];
                }
            }
            set {
                ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                lock (myLock) {
                    cacheLocks[name] = false;
                    cacheDict[name] = value;
                }
            }
        }
    }
}
