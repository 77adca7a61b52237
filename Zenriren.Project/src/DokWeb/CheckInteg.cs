/*
 * Compares the document files on disk with the document rows in the database and records one
 * IntegError per finding. Start lists every file under the configured document root into a set of
 * full paths. It then walks the database rows and removes each file and history file that a row
 * accounts for. Files still left in the set are reported as unassigned, unless they lie under a
 * prefix that Get_CopyPathStart collects from the step cache, or are Thumbs.db. The static Running
 * flag blocks overlapping runs, and LastRun holds the instance of the last run that completed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Zenriren;
using Zenriren.Basic;
using Zenriren.FrData;

namespace Zenriren.Project.DokWeb
    {
    public class CheckInteg
        {
        #region Members

        #region LastRun + Running
        /// <summary>
        /// Set only at the end of a run that reaches completion, so a run that throws leaves the
        /// previous result in place.
        /// </summary>
        public static CheckInteg LastRun { get; set; }

        private static bool _running { get; set; }
        public static bool Running
            {
            get { return _running; }
            }
        #endregion

        public int FilesFound { get; set; }
        public int DocsFound { get; set; }
        public int DocsOk { get; set; }
        /// <summary>
        /// Reassigned at the end of Start to the count actually reported, which excludes skipped
        /// copy-path files and Thumbs.db.
        /// </summary>
        public int FilesFoundLeft { get; set; }

        public HashSet<string> FilesWithoutDoc { get; set; }
        /// <summary>
        /// Holds every outcome, including OK entries, not only failures.
        /// </summary>
        public List<IntegError> ErrorFound { get; set; }

        public DateTime CheckStart { get; set; }
        public TimeSpan CheckDuration { get; set; }
        #endregion

        #region Constructor
        public CheckInteg()
            {
            }
        #endregion

        #region public Methods
        public void Start()  // Erste Version arbeitet Singlethreaded
            {
            var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            log.Debug("Start");
            // A second call while a run is active returns at once and leaves this instance's
            // results unset.
            if (_running) return;
            _running = true;
            try
                {
                this.CheckStart = DateTime.Now;
                var deni0 = new DirectoryInfo(Rn.cfgProj.DoksDir);
                var deni = deni0.GetFiles("*", SearchOption.AllDirectories);
                this.FilesFound = deni.Length;
                log.Debug("Files in DokRoot:" + this.FilesFound);

                var dr = DB.Rn.doc.Get_All();
                this.DocsFound = dr.Count;
                log.Debug("Docs in Database: " + this.DocsFound);

                // The set starts with all files and is consumed as rows match, so what remains
                // afterwards is the unreferenced files; lookups are exact string matches, so the
                // combined path must be spelled exactly like FileInfo.FullName.
                this.FilesWithoutDoc = new HashSet<string>(deni.Select(f => f.FullName).ToArray());
                this.ErrorFound = new List<IntegError>();
                this.DocsOk = 0;

                for (int i = 0; i < dr.Count; i++)
                    {
                    log.Debug("Check " + i + "/" + this.DocsFound);

                    var row = dr.Rows[i];
                    string sOkText = "";
                    try
                        {
                        // Main  Test
                        var fi = DocWorker.PathCombine(Rn.cfgProj.DoksDir, row.Get<string>("filename"));
                        // If two rows name the same file, the first removes it from the set and
                        // the second is reported as FileNotFound.
                        if (!this.FilesWithoutDoc.Contains(fi))
                            {
                            this.ErrorFound.Add(new IntegError(CheckIntegError.FileNotFound, "Keine Dokument zu Datenbankeintrag", row));
                            continue;
                            }
                        // Main Test OK
                        this.FilesWithoutDoc.Remove(fi);
                        sOkText += "Dokument OK (DB+File), ";

                        // History Test
                        var fih = DocWorker.PathCombine(Rn.cfgProj.DoksDir, DocWorker.FileHistoryName(row));
                        if (!this.FilesWithoutDoc.Contains(fih))
                            {
                            // The text keeps the earlier prefix, giving "Dokument OK (DB+File),
                            // History nicht gefunden" for a row whose main file exists but whose
                            // history does not.
                            sOkText +=  "History nicht gefunden";
                            this.ErrorFound.Add(new IntegError(CheckIntegError.HistoryNotFound, sOkText, row));
                            continue;
                            }
                        // History Test OK
                        this.FilesWithoutDoc.Remove(fih);
                        sOkText += "History OK (DB+File)";

                        // Only rows with both the file and the history reach this line, and each
                        // is counted once in DocsOk.
                        this.ErrorFound.Add(new IntegError(CheckIntegError.OK, sOkText, row));
                        this.DocsOk++; ;
                        }
                    catch(Exception ex)
                        {
                        // A failure on one row is recorded against that row, and the loop
                        // continues with the next one.
                        this.ErrorFound.Add(new IntegError(CheckIntegError.Exception, NetBaseObjects.PpString(ex, false), row));
                        }

                    }

                // Sorting makes the unassigned-file entries appear in path order.
                var sepin = this.FilesWithoutDoc.OrderBy(f => f).ToList();
           
                this.FilesFoundLeft   = sepin.Count;
                log.Debug("Found left Files: " + this.FilesFoundLeft);

                var copyPath = Get_CopyPathStart();
                int iFilesFoundLeft = 0;
                foreach (string file in sepin)
                    {
                    string filen = DocWorker.FilenameWithoutBasePath(file, Rn.cfgProj.DoksDir);

                    log.Debug("Check fn:" + filen);
                    bool bGood = true;
                    foreach (string sCpDir in copyPath)
                        {
                        // The prefix test runs on the path relative to the document root, so any
                        // file below a copy-step folder is ignored.
                        if(filen.StartsWith(sCpDir))
                            {
                            bGood = false;
                            }
                        }
                    if (filen.EndsWith("Thumbs.db")) bGood = false;

                    if (bGood)
                        {
                        this.ErrorFound.Add(new IntegError(CheckIntegError.FileWithoutDb, "Datei ohne Zuordnung in der Datenbank", file));
                        iFilesFoundLeft++;
                        }
                    }

                this.FilesFoundLeft = iFilesFoundLeft;
                this.CheckDuration = NetBaseObjects.PpElapsed(this.CheckStart);

                log.Debug("Fertig!");
                LastRun = this;
                }
            finally
                {
                // Cleared also when the run throws, so a later Start can run again.
                _running = false;
                }
            }

        /// <summary>
        /// Collects relative folder prefixes from the cached step rows with steptyp 5. For example,
        /// the option "\Archiv{x}" is cut at "{" to "\Archiv" and then loses its leading backslash,
        /// which gives "Archiv".
        /// </summary>
        public List<string> Get_CopyPathStart()
            {
            var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            List<string> liCtp = new List<string>();
            var fr = DB.Rn.step.cache.Rows_GetClone();
            foreach(FrRow row in fr)
                {
                if (row.Get<int>("steptyp") == 5)
                    {
                    string sStepOption = row.Get<string>("stepoptions");
                    int iPos = sStepOption.IndexOf("{");
                    if(iPos > -1 )
                        {
                        sStepOption = sStepOption.Substring(0, iPos);
                        }
                    if(sStepOption.StartsWith("\\"))
                        {
                        sStepOption = sStepOption.Substring(1);
                        }
                    // Results of two characters or fewer, including the empty string, are dropped
                    // and so never act as a prefix.
                    if(sStepOption.Length > 2)
                        {
                        liCtp.Add(sStepOption);
                        log.Debug("Found CopyPatz:" + sStepOption);
                        }
                    
                    }
                }
            return liCtp;
            }
        #endregion
        }
    }
