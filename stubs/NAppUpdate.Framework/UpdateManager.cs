// Stand-in for the NAppUpdate.Framework updater, which no registry here serves: only the members
// DokMan's tray menu "Auf Updates prüfen" calls. It reads a feed over HTTP(S), counts the updates
// it lists, downloads them (prepare) and copies them into the program folder (apply).
//
// Feed format (XML), file names relative to the program folder, urls absolute or relative to the
// feed:
//   <Feed>
//     <Update file="DokMan.exe" url="DokMan.exe" />
//   </Feed>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using NAppUpdate.Framework.Common;
using NAppUpdate.Framework.Sources;

namespace NAppUpdate.Framework
{
    public class NAppUpdateException : Exception
    {
        public NAppUpdateException(string message, Exception inner) : base(message, inner) { }
    }

    public class UpdateManager
    {
        public enum UpdateProcessState { NotChecked, Checked, Prepared, AppliedSuccessfully }

        public static readonly UpdateManager Instance = new UpdateManager();

        public UpdateProcessState State { get; private set; }
        public object UpdateSource { get; set; }
        public int UpdatesAvailable { get { return updates.Count; } }

        class Update
        {
            public string File;
            public Uri Url;
            public string Prepared;
        }

        List<Update> updates = new List<Update>();
        string tempDir;

        public void CheckForUpdates()
        {
            SimpleWebSource source = (SimpleWebSource)UpdateSource;
            XDocument feed;
            try
            {
                using (WebClient client = new WebClient())
                {
                    feed = XDocument.Parse(client.DownloadString(source.FeedUrl));
                }
            }
            catch (Exception ex)
            {
                throw new NAppUpdateException("Update feed not readable: " + source.FeedUrl, ex);
            }
            updates = feed.Root.Elements("Update").Select(u => new Update()
            {
                File = (string)u.Attribute("file"),
                Url = new Uri(new Uri(source.FeedUrl), (string)u.Attribute("url")),
            }).ToList();
            State = UpdateProcessState.Checked;
        }

        /// <summary>
        /// Downloads every listed update into a temporary folder on a worker thread, then calls
        /// back; EndInvoke on the result throws what the download threw.
        /// </summary>
        public void BeginPrepareUpdates(AsyncCallback callback, object state)
        {
            UpdateProcessAsyncResult result = new UpdateProcessAsyncResult(state);
            new Thread(() =>
            {
                try
                {
                    tempDir = Path.Combine(Path.GetTempPath(), "updates-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(tempDir);
                    using (WebClient client = new WebClient())
                    {
                        foreach (Update u in updates)
                        {
                            u.Prepared = Path.Combine(tempDir, Path.GetFileName(u.File));
                            client.DownloadFile(u.Url, u.Prepared);
                        }
                    }
                    State = UpdateProcessState.Prepared;
                }
                catch (Exception ex)
                {
                    result.Error = ex;
                }
                result.Complete();
                if (callback != null) callback(result);
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Copies the prepared files into the program folder. The three flags of the caller's
        /// call are taken as given; this stand-in has no options.
        /// </summary>
        public void ApplyUpdates(bool a, bool b, bool c)
        {
            if (State != UpdateProcessState.Prepared) throw new InvalidOperationException("Updates are not prepared.");
            foreach (Update u in updates)
            {
                string target = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, u.File);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(u.Prepared, target, true);
            }
            State = UpdateProcessState.AppliedSuccessfully;
        }

        public void CleanUp()
        {
            if (tempDir != null && Directory.Exists(tempDir)) Directory.Delete(tempDir, true);
            tempDir = null;
            updates = new List<Update>();
            State = UpdateProcessState.NotChecked;
        }
    }
}

namespace NAppUpdate.Framework.Sources
{
    public class SimpleWebSource
    {
        public string FeedUrl { get; private set; }

        public SimpleWebSource(string feedUrl)
        {
            FeedUrl = feedUrl;
        }
    }
}

namespace NAppUpdate.Framework.Common
{
    public class UpdateProcessAsyncResult : IAsyncResult
    {
        readonly ManualResetEvent done = new ManualResetEvent(false);
        internal Exception Error;

        internal UpdateProcessAsyncResult(object state)
        {
            AsyncState = state;
        }

        internal void Complete()
        {
            IsCompleted = true;
            done.Set();
        }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return done; } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get; private set; }

        public void EndInvoke()
        {
            done.WaitOne();
            if (Error != null) throw Error;
        }
    }
}
