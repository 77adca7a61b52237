/*
 * Keeps a list of the PDF files in the project's inbox directory in step with the disk. One shared
 * instance, reached through Rn, is rebuilt whenever the configured InboxDir changes. Building it
 * scans the directory once into inboxFiles and then starts a FileSystemWatcher whose events add or
 * remove entries in that list. The constructor, the scan and the event handlers log exceptions
 * instead of throwing them.
 */
using log4net;
using Zenriren.Basic;
using System;
using System.IO;
using System.Reflection;

namespace Zenriren.Project
{
    public class Inbox
    {
        private static object ctorLock = new object();
        private static Inbox _Rn;
        public static Inbox Rn { get {
             // Double-checked lock: the outer test skips locking once built, the inner one stops
             // two threads that both saw it missing from each creating an instance. An InboxDir
             // changed in the settings gets a new instance with its own watcher.
             if (_Rn == null || _Rn.dir != Project.Rn.cfgProj.InboxDir) { lock (ctorLock) { if (_Rn == null || _Rn.dir != Project.Rn.cfgProj.InboxDir) {
                 // The old watcher is disposed before it is replaced so that it stops raising
                 // events for the previous directory.
                 if (_Rn != null && _Rn.watcher != null) { _Rn.watcher.Dispose(); }
                 _Rn = new Inbox(); } } } return _Rn; } }
        /// <summary>
        /// Records the InboxDir that was in force at construction; Rn compares it with the current
        /// setting to decide whether to rebuild.
        /// </summary>
        private readonly string dir = Project.Rn.cfgProj.InboxDir;

        private string InitResult { get; set; } 
        /// <summary>
        /// With three PDFs found this reads "Inbox geöffnet - New Files: 3"; for a missing
        /// directory it shows the error text and a count of 0, since inboxFiles starts empty.
        /// </summary>
        public string StateInfo { get { return InitResult + " - New Files: " + this.inboxFiles.Count; } }
        private FileSystemWatcher watcher { get; set; }
        public DocList inboxFiles = new DocList();

        public Inbox()
        {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            try
            {
                // On this early return watcher stays null, which is why Rn checks for a null
                // watcher before disposing it.
                if (!Directory.Exists(Project.Rn.cfgProj.InboxDir))
                {
                    InitResult = "Inbox-Directory not exists: " + Project.Rn.cfgProj.InboxDir;
                    return;
                }
                InitResult = "Inbox geöffnet";
                // The scan runs before the watcher is created, and events are raised only once
                // EnableRaisingEvents is set.
                this.InitAllFiles();

                watcher = new FileSystemWatcher(Project.Rn.cfgProj.InboxDir, "*.pdf");
                
                // LastWrite produces Changed events for content writes; FileName produces Created,
                // Deleted and Renamed events.
                watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName;

                watcher.Created += new FileSystemEventHandler(OnChangeCreate);
                watcher.Changed += new FileSystemEventHandler(OnChangeCreate);
                watcher.Deleted += new FileSystemEventHandler(OnChangeCreate);
                watcher.Renamed += new RenamedEventHandler(OnRename);

                watcher.EnableRaisingEvents = true;
            }
            catch (Exception ex) { log.Error(NetBaseObjects.PpString(ex)); }
        }

        public void InitAllFiles()
        {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            try
            {
                DirectoryInfo di = new DirectoryInfo(Project.Rn.cfgProj.InboxDir);
                FileInfo[] Files = di.GetFiles("*.pdf");
                // A fresh DocList replaces the old one, so a repeated call rebuilds the list from
                // disk rather than appending to it; if GetFiles throws, the previous list is kept.
                this.inboxFiles = new DocList();
                foreach (FileInfo file in Files) { this.inboxFiles.Add(file); }
                log.Debug("Added Files: " + this.inboxFiles.Count);
            }
            catch (Exception ex) { log.Error(NetBaseObjects.PpString(ex)); }
        }

        /// <summary>
        /// Opens the file for exclusive read/write access; success means no other handle holds it,
        /// so the method returns false. Any IOException leaves the result true, and other exception
        /// types propagate to the caller.
        /// </summary>
        public bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;
            bool IsLocked = true;

            try
            {
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                IsLocked = false;
            }
            catch (IOException)
            {
                //IOException = The file is unavailable because it is:
                // - still being written to
                // - or being processed by another thread
                // - or does not exist (has already been processed)
            }
            finally
            {
                // Closes the probe stream at once so the check itself does not keep the file open.
                if (stream != null) stream.Close();
            }
            return IsLocked;
        }

        public void OnChangeCreate(object src, FileSystemEventArgs args)
        {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            try
            {
                // Created and Changed both go through Add, so the effect of several Changed events
                // for one file depends on DocList.Add.
                if (args.ChangeType == WatcherChangeTypes.Deleted)
                {
                    log.Debug("Remove: " + args.FullPath);
                    inboxFiles.Remove_ByFilename(args.FullPath);
                }
                else
                {
                    log.Debug(args.ChangeType.ToString() + ": " + args.FullPath);
                    inboxFiles.Add(new FileInfo(args.FullPath));
                }
            }
            catch (Exception ex) { log.Error(NetBaseObjects.PpString(ex)); }
        }

        /// <summary>
        /// Handles a rename as removing the old full path and adding the new one.
        /// </summary>
        private void OnRename(object sender, RenamedEventArgs e)
        {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            try
            {
                log.Debug("Rename(Remove): " + e.OldFullPath);
                inboxFiles.Remove_ByFilename(e.OldFullPath);
                log.Debug("Rename(Add): " + e.FullPath);
                inboxFiles.Add(new FileInfo(e.FullPath));
            }
            catch (Exception ex) { log.Error(NetBaseObjects.PpString(ex)); }
        }
    }
}
