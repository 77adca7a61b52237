/*
 * Exercises the general helpers of Zenriren.Basic, one area per test: string collections that
 * ignore case and blanks, an atomic counter, a key/value list with a JSON round trip, an expiring
 * capped cache, the delayed-call scheduler, a worker pool, a queue processor, per-key locks,
 * string tools, an in-memory log appender and a config file that can upgrade. Most tests build
 * their own objects. The delayed calls and the per-key locks are reached through their shared Rn
 * instances, so state carries over between tests, and the tests in DokMan.Tests each need their
 * own place on the thread pool. TestDir gives the config test a fresh empty directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;
using Zenriren.Basic;

// The program's parts keep their state in singletons (Rn), so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DokMan.Tests
{
    public class BasicTests
    {
        [Fact]
        public void L1_SafeCollections_And_KeyValueList()
        {
            var dict = new SafeStringDictionary<int>();
            dict.Add("Name", 1);
            // The key was added as "Name" but is found as " NAME ", so lookup ignores both case
            // and surrounding blanks.
            Assert.Equal(1, dict[" NAME "]);
            Assert.True(dict.ContainsKey("name"));
            foreach (string key in dict.Keys) dict.Remove(key);   // the keys are a copy
            Assert.False(dict.ContainsKey("name"));
            // The generic SafeDictionary gets the same remove-while-enumerating loop; this part
            // passes only if the loop does not throw.
            var safe = new SafeDictionary<string, int>();
            safe["a"] = 1;
            foreach (string key in safe.Keys) safe.Remove(key);

            var list = new SafeStringList(new[] { "a", "A", "b" });
            // "a" and "A" fold into one entry, so three inputs give a Count of 2.
            Assert.Equal(2, list.Count);

            var counter = new SafeCounter();
            var threads = new List<Thread>();
            for (int t = 0; t < 4; t++)
            {
                // Four threads each call Inc 1000 times. The total reaches 4000 only if no
                // increment is lost when calls race.
                var th = new Thread(() => { for (int i = 0; i < 1000; i++) counter.Inc(); });
                threads.Add(th);
                th.Start();
            }
            // Every thread is joined before Val is read; otherwise the count could still be rising
            // when it is compared.
            threads.ForEach(th => th.Join());
            Assert.Equal(4000, counter.Val);

            var kvl = KeyValueList.FromJson("{\"b\":\"zwei\",\"a\":\"eins\"}");
            Assert.Equal("eins", kvl.Get<string>("a"));
            // "a" already exists with "eins". The Count stays at 2 afterwards, so Add replaces the
            // value of an existing key rather than adding a second entry.
            kvl.Add("a", "one");
            Assert.Equal(2, kvl.Count);
            // ToJson writes each entry as an object with "key" and "value" fields, not as a plain
            // JSON object keyed by name.
            Assert.Contains("\"key\":\"a\",\"value\":\"one\"", kvl.ToJson());
        }

        [Fact]
        public void L2_ObjectCache_Expires_And_Caps()
        {
            var cache = new ObjectCache(2);
            Guid a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid();
            cache.Add(a, "A");
            // A lifetime of 0 has already run out by the next call, so Contains reports false and
            // Get gives null instead of the entry.
            cache.Add(b, "B", 0);
            Assert.Equal("A", cache.Get(a).obj);
            Assert.False(cache.Contains(b));   // expired: gone
            Assert.Null(cache.Get(b));
            cache.Add(b, "B");
            cache.Add(c, "C");
            cache.Add(Guid.NewGuid(), "D");  // trims the oldest after adding
            // With a cap of 2, four live entries (a, b, c, D) were added. Two remain: a, the first
            // added, is dropped and c survives.
            Assert.Equal(2, cache.CountAll);
            Assert.Null(cache.Get(a));
            Assert.Equal("C", cache.Get(c).obj);
        }

        [Fact]
        public void L3_DelayedCall_Runs_When_Its_Time_Has_Come()
        {
            // the timer runs on the thread pool, where the servers of earlier tests may still have
            // blocking work queued (Mono adds a pool thread about every half second)
            var poolFree = new ManualResetEventSlim();
            ThreadPool.QueueUserWorkItem(o => poolFree.Set());
            Assert.True(poolFree.Wait(60000));
            var ran = new ManualResetEventSlim();
            // The call is due 400 ms from now. For the first 200 ms it must not have run, and
            // after that it gets up to 5 s more.
            DateTime at = DateTime.Now.AddMilliseconds(400);
            DateTime ranAt = DateTime.MinValue;
            DelayedCallMan.Rn.Add(at, () => { ranAt = DateTime.Now; ran.Set(); }, "L3Test");
            Assert.True(DelayedCallMan.Rn.Contains("L3Test"));
            Assert.False(ran.Wait(200));
            Assert.True(ran.Wait(5000));
            // The run may come up to 20 ms early. A run 15 ms before the due time passes; one 25
            // ms before fails.
            Assert.True(ranAt >= at.AddMilliseconds(-20));

            // a call further off than a timer can wait (about 24.8 days), the only one pending
            DelayedCallMan.Rn.Remove("L3Test");
            // Any call named DbBackup left by earlier use of the shared instance is removed, so
            // L3Later is alone in the queue when the timer is set.
            DelayedCallMan.Rn.Remove("DbBackup");
            // 30 days is more than Int32.MaxValue milliseconds, which is about 24.8 days.
            // SetNextTimer must handle such a delay without throwing and must keep the entry
            // registered.
            DelayedCallMan.Rn.Add(TimeSpan.FromDays(30), () => { }, "L3Later", "");
            DelayedCallMan.Rn.SetNextTimer();
            Assert.True(DelayedCallMan.Rn.Contains("L3Later"));
            // The entry is removed so that later tests using the shared scheduler do not find it
            // pending.
            DelayedCallMan.Rn.Remove("L3Later");
        }

        [Fact]
        public void L4_TaskMan_Runs_On_Its_Workers()
        {
            var running = new SafeCounter();
            int maxSeen = 0, done = 0;
            // TaskMan is built with 2. The final range check on maxSeen shows that no more than
            // two tasks ran at once.
            using (var tm = new TaskMan(2))
            {
                for (int i = 0; i < 6; i++)
                {
                    Assert.True(tm.AddTask(o =>
                    {
                        // Inc returns the count after incrementing, which is the number of tasks
                        // running at this moment.
                        int now = running.Inc();
                        // Workers update maxSeen concurrently, so the read-compare-write is done
                        // under a lock.
                        lock (this) { maxSeen = Math.Max(maxSeen, now); }
                        Thread.Sleep(50);
                        running.Dec();
                        Interlocked.Increment(ref done);
                    }, i));
                }
                // This task throws. It must be counted as an error without stopping the six
                // others.
                Assert.True(tm.AddTask(o => { throw new InvalidOperationException("L4"); }, null));
                tm.WaitForFinish();   // also waits for the actions queued on a worker
                Assert.Equal(6, done);
                Assert.Equal(6, tm.tWatcher.finishedOk.Val);
                Assert.Equal(1, tm.tWatcher.finishedErr.Val);
                // The counters add up: 6 tasks finished without error plus 1 with an error gives 7
                // started.
                Assert.Equal(7, tm.tWatcher.overallStartedTask.Val);
            }
            Assert.InRange(maxSeen, 1, 2);
        }

        [Fact]
        public void L5_ThreadedObjectProcessor_Processes_Queue()
        {
            var seen = new SafeList<int>();
            // Each item sleeps 150 ms. Item 6 throws before it is recorded, so the items 0 to 6
            // leave exactly 6 entries in seen.
            var proc = new ThreadedObjectProcessor(o => { Thread.Sleep(150); if ((int)o == 6) throw new InvalidOperationException("L5"); seen.Add((int)o); }, 3);
            for (int i = 0; i <= 6; i++) proc.AddObject(i);
            proc.WaitUntilDone();   // also waits for the items still in Process; one that throws is logged
            Assert.Equal(6, seen.Count);
        }

        [Fact]
        public void L6_PpLockValue_ObjectAnalyser()
        {
            PpLockValue.Rn.Lock("L6");
            Assert.True(PpLockValue.Rn.IsLocked("L6"));
            bool second = false;
            // The second thread asks for the same key. It should block in Lock until the main
            // thread releases the key, and only then set second.
            var th = new Thread(() => { PpLockValue.Rn.Lock("L6"); second = true; PpLockValue.Rn.Release("L6"); });
            th.Start();
            // 200 ms gives the thread time to reach Lock; second is still false at that point,
            // which shows that Lock waited.
            Thread.Sleep(200);
            Assert.False(second);
            PpLockValue.Rn.Release("L6");
            // The join is bounded at 5 s so that a thread that never gets the lock fails the
            // assertion instead of hanging the run.
            th.Join(5000);
            Assert.True(second);
            Assert.False(PpLockValue.Rn.IsLocked("L6"));

            // Many callers on one key: one holder at a time, nothing throws, the queue ends empty.
            int holders = 0, maxHolders = 0;
            var errors = new SafeList<Exception>();
            var workers = new List<Thread>();
            for (int t = 0; t < 8; t++)
            {
                var w = new Thread(() =>
                {
                    try
                    {
                        for (int i = 0; i < 1000; i++)
                        {
                            PpLockValue.Rn.Lock("k");
                            // holders counts the threads between Lock and Release. If the lock
                            // admits one holder at a time, it never goes above 1, so maxHolders
                            // ends at exactly 1.
                            int now = Interlocked.Increment(ref holders);
                            if (now > maxHolders) maxHolders = now;
                            Interlocked.Decrement(ref holders);
                            PpLockValue.Rn.Release("k");
                        }
                    }
                    catch (Exception ex) { errors.Add(ex); }
                });
                workers.Add(w);
                w.Start();
            }
            // Each worker gets at most 60 s to finish its 1000 rounds; a deadlock fails here.
            workers.ForEach(w => Assert.True(w.Join(60000)));
            Assert.Equal(0, errors.Count);
            Assert.Equal(1, maxHolders);
            // Once every Release has been paired with its Lock, GetInfo must report an empty
            // queue.
            Assert.StartsWith("QueueSize: 0", PpLockValue.Rn.GetInfo());

            // The dump of a KeyValue must show both its key and its value as text.
            string dump = new ObjectAnalyser(new KeyValue("farbe", "blau")).Get_Values();
            Assert.Contains("farbe", dump);
            Assert.Contains("blau", dump);
        }

        [Fact]
        public void L7_Strings()
        {
            StringAdd sa = "a";
            // The implicit conversion from "a" and += with an int and then a string append text:
            // "a" + 1 + "b" gives "a1b".
            sa += 1;
            sa += "b";
            Assert.Equal("a1b", (string)sa);

            var rep = new StringMakroReplacer("Hallo {name}, {x}", "{", "}");
            // Get_Next walks the text between "{" and "}" until Found is false. Only the macro
            // "name" is replaced, so "{x}" stays as it is.
            for (var m = rep.Get_Next(); m.Found; m = rep.Get_Next())
            {
                if (m.Content == "name") m.Replace("{Welt}");
            }
            Assert.Equal("Hallo {Welt}, {x}", rep.Result);

            Dictionary<string, string> alias;
            // Tables come back in the order of the FROM list. The alias map holds only tables that
            // have one: Kunde → k; Auftrag has none.
            var tables = new StringManager("select * from Kunde as k, Auftrag where k.id = 1").GetWords_SQL_RelTable(out alias);
            Assert.Equal(new[] { "Kunde", "Auftrag" }, tables.ToArray());
            Assert.Equal("k", alias["Kunde"]);
            // Position 5 is the end of "kunde", so the whole word is returned.
            Assert.Equal("kunde", new StringManager("kunde").GetLastSqlWord(5).Text);
            Assert.False(new StringManager("kunde ").GetLastSqlWord(6).IsZahl());   // the empty word after the blank
        }

        [Fact]
        public void L8_Log4MemoryAppender_Captures_Log()
        {
            var mem = new Log4MemoryAppender(false);
            log4net.LogManager.GetLogger("L8").Warn("Achtung <b>");
            // With nl2br each line break becomes "<br/>". The message's "<b>" is kept as written,
            // as the next check shows.
            string html = mem.GetMemoryAppender(Log4MemoryAppender.GetMemoryAppenderNewLine.nl2br);
            mem.StopMemoryAppender();
            Assert.Contains("[WARN] L8", html);
            Assert.Contains("Achtung <b><br/>", html);
            // A new appender that has captured nothing returns an empty string.
            Assert.Equal("", new Log4MemoryAppender().GetMemoryAppender(Log4MemoryAppender.GetMemoryAppenderNewLine.nl2br));
        }

        [Fact]
        public void L9_ConfigFile_Saves_Loads_And_Upgrades()
        {
            string dir = TestDir.Create();
            string fn = Path.Combine(dir, "cfg.xml");
            var cfg = new ConfigExample() { ConfAgDir = "/daten" };
            // The first file holds the current format, so loading it neither upgrades it and it
            // counts as correctly loaded.
            Assert.True(new ConfigFile(fn, false, false).Save(cfg));
            var loaded = new ConfigFile(fn, true, false).Get<ConfigExample>();
            Assert.Equal("/daten", loaded.ConfAgDir);
            Assert.False(loaded.IsConfigUpgraded);
            Assert.True(loaded.IsCorrectLoaded);

            string old = Path.Combine(dir, "old.json");
            // This is an older config type, with ConfigDir in place of ConfAgDir. Reading it as
            // ConfigExample must carry "/alt" over into ConfAgDir and set IsConfigUpgraded.
            new ConfigFile(old, false, false).Save(new ConfigExample_1_0() { ConfigDir = "/alt" });
            var upgraded = new ConfigFile(old, true, false).Get<ConfigExample>();
            Assert.Equal("/alt", upgraded.ConfAgDir);
            Assert.True(upgraded.IsConfigUpgraded);
        }
    }

    static class TestDir
    {
        public static string Create()
        {
            // A GUID in "N" form (32 hex digits, no hyphens) under the temp folder gives each call
            // its own new directory, so tests never share files.
            string dir = Path.Combine(Path.GetTempPath(), "dokman-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
