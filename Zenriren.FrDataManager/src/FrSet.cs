/*
 * Holds an in-memory set of database settings, keyed by name to an FrSetDb that carries that
 * database's tables and queries, plus per-database sync definitions, and moves them between this
 * cache and JSON files on disk. Init picks package or directory mode from the path and clears the
 * set. It then fills Dbs along the chain ScanWorkingDir or a single FrSetFile, then
 * Load_ToPackage, then Add_Package. ToPackage and the Write_To methods run the reverse path from
 * cache to files. Update keeps cache and disk in step for one changed object by deleting old
 * files, swapping the object in Dbs, writing the new one and raising a typed event, with Mode,
 * WorkingDir and PackageName deciding what is written where. Caught errors go to an ExMan, and a
 * true result from its Raise makes loops return early with what they have so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using log4net;
using Zenriren;
using Zenriren.Basic;
using Zenriren.FrData;

namespace Zenriren.FrData
{
    /// <summary>
    /// Instances can be used on their own, but the static members Set1, Db1 and Db only ever read
    /// the shared Rn instance.
    /// </summary>
    public class FrSet
    {
        /// <summary>
        /// Process-wide instance created with the parameterless constructor, so it starts empty in
        /// memory mode until Init or an Add method fills it.
        /// </summary>
        public static FrSet Rn = new FrSet();
        /// <summary>
        /// package means one package file holds everything and directory means one JSON file per
        /// object in WorkingDir; Update_WriteToDisk writes only in these two modes, and
        /// Update_CleanUpDisk deletes only in directory mode.
        /// </summary>
        public enum ModeType { package, directory, memory, none };
        /// <summary>
        /// Gates most Debug and Warn logging here; the event raisers, error logs and some Debug
        /// calls in Clear and the update path log regardless of it.
        /// </summary>
        public bool dolog = true;
        public ModeType Mode = ModeType.memory; // standard = memory
        /// <summary>
        /// Returns the FrSetDb under the first key that Rn.Dbs enumerates; there is no empty check
        /// here, and First throws InvalidOperationException when Rn holds no databases.
        /// </summary>
        public static FrSetDb Set1
        {
            get
            {
                var keys = Rn.Dbs.Keys.Select(e => e).ToList();
                return Rn.Dbs[keys.First()];
            }
        }
        /// <summary>
        /// Same first-key lookup as Set1, but returns that entry's Db object instead of the FrSetDb
        /// itself.
        /// </summary>
        public static FrDb Db1
        {
            get
            {
                var keys = Rn.Dbs.Keys.Select(e => e).ToList();
                return Rn.Dbs[keys.First()].Db;
            }
        }
        /// <summary>
        /// Looks the name up in the shared Rn, not in any instance the caller may hold.
        /// </summary>
        public static FrDb Db(string dbName)
        {
            return Rn.Dbs[dbName].Db;
        }

        /// <summary>
        /// Clear also raises FrSet_Updated, but no handler can be attached yet during construction,
        /// so only its logging runs; Dbs and Syncs are already set by their field initializers.
        /// </summary>
        public FrSet() { Mode = ModeType.memory; Clear(); }
        /// <summary>
        /// WorkingDir and Mode set here are only defaults: Init overwrites both for an existing
        /// file or directory, and for any other path WorkingDir is set again to the assembly folder
        /// while Mode stays package.
        /// </summary>
        public FrSet(string _pathOrFile, ExMan exMan)
        {
            WorkingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Mode = ModeType.package; Init(_pathOrFile, exMan);
        }
        public string WorkingDir { get; set; }
        public string PackageName { get; set; }
        /// <summary>
        /// Key is the database name; Add_Package and Update_PublishInMemory create entries by name
        /// when a table or query names a database not yet present.
        /// </summary>
        public SafeStringDictionary<FrSetDb> Dbs = new SafeStringDictionary<FrSetDb>(); //Database-Settings
        /// <summary>
        /// Outer key is a database name; Count and ToPackage read it here and Clear replaces it
        /// with an empty dictionary.
        /// </summary>
        public SafeStringDictionary<SafeStringDictionary<FrSync>> Syncs = new SafeStringDictionary<SafeStringDictionary<FrSync>>(); //Sync-Definitions per db 
     
        //Settings 
        public bool SetModeOk
        {
            // Mode none is accepted outright; every other mode needs a WorkingDir, and package
            // mode also needs a PackageName, because the parameterless Write_ToDirectory and
            // Write_ToPackageFile take both from these properties.
            get
            {
                if (Mode == ModeType.none) return true;
                if (string.IsNullOrEmpty(WorkingDir)) return false;
                if (Mode == ModeType.package && string.IsNullOrEmpty(PackageName)) return false;
                return true;
            }
        }
        /// <summary>
        /// Adds one per database plus that FrSetDb's own Count, then the number of keys in Syncs.
        /// Example: two databases whose Count is 3 and 5 and one Syncs key give 1+3+1+5+1 = 11.
        /// </summary>
        public int Count
        {
            get
            {
                Int32 c = 0;
                foreach (string key in Dbs.Keys)
                {
                    c++;
                    c += Dbs[key].Count;
                }
                c += Syncs.Count;
                return c;
            }
        }
        /// <summary>
        /// Switches to directory mode, clears the set (disposing each cached Db), then loads every
        /// usable JSON file in the folder with ReplaceExisting true; returns the count from
        /// Add_WorkingDir, which is 0 when the ExMan asks to break between stages.
        /// </summary>
        public int Init_ByWorkingDir(string _WorkingDir, ExMan exMan)
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            Mode = ModeType.directory;
            WorkingDir = _WorkingDir;
            PackageName = "";
            Mode = ModeType.directory;
            Clear();
            return Add_WorkingDir(WorkingDir, true, exMan); //alleFiles im Directory
        }
        /// <summary>
        /// Mode becomes package before the file is checked; if the file is not OK and Raise returns
        /// true, 0 is returned with nothing cleared, otherwise loading goes on. WorkingDir and
        /// PackageName come from the file, so the parameterless Write_ToPackageFile later uses that
        /// folder and name.
        /// </summary>
        public int Init_ByPackage(string _fullFileName, ExMan exMan)
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            Mode = ModeType.package;
            var fm = new FrSetFile(_fullFileName);
            if (!fm.OK)
                if (exMan.Raise(new Exception("Package File not 'ok'."))) return 0;

            Clear();
            Mode = ModeType.package;
            WorkingDir = fm.fileInfo.DirectoryName;
            PackageName = fm.Name;
            return Add_File(fm, true, exMan);
        }
        /// <summary>
        /// An existing file is tried before a directory. When the path is neither, nothing is
        /// loaded and 0 is returned. The reason is stored in exMan.Message rather than passed to
        /// Raise, WorkingDir falls back to the assembly folder, and Mode and the cached Dbs are
        /// left as they were.
        /// </summary>
        public int Init(string _pathOrFile, ExMan exMan)
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            Int32 c = 0;

            if (File.Exists(_pathOrFile))
            {
                if (dolog) log.Debug("Start process Packagefile: " + _pathOrFile);
                c = Init_ByPackage(_pathOrFile, exMan);
            }
            else if (Directory.Exists(_pathOrFile))
            {
                if (dolog) log.Debug("Start process Directory: " + _pathOrFile);
                c = Init_ByWorkingDir(_pathOrFile, exMan);
            }
            else
            {
                c = 0;
                exMan.Message = "Path is no file and no Directory";
                WorkingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }

            return c;
        }
        //Disk > Cache
        public bool Contains(string dbName) { return Dbs.ContainsKey(dbName); }

        /// <summary>
        /// Plain lookup on Dbs by name with no extra handling of a missing key.
        /// </summary>
        public FrSetDb this[string dbName]
        {
            get { return Dbs[dbName]; }
        }
        // first FrSetDb
        public FrSetDb Dbs1
        {

            // Unlike the static Set1, returns null for a null or empty Dbs instead of calling
            // First on an empty list.
            get
            {
                if (Dbs == null) return null;
                if (Dbs.Count == 0) return null;
                var keys = Dbs.Keys.Select(e => e).ToList();
                var first = keys.First();
                return Dbs[first];
            }
        }

        /// <summary>
        /// Each database name is used as both key and value, sorted with List.Sort's default string
        /// comparison before being added.
        /// </summary>
        public KeyValueList Dbs_List()
        {
            var l = new KeyValueList();
            var names = Dbs.Keys.ToList();
            names.Sort();
            foreach (var it in names)
            {
                l.Add(it, it);
            }
            return l;
        }

        /// <summary>
        /// Tries the plain name first, then appends 1, 2, ... until no cached database has that
        /// name. Example: with 'Main' and 'Main1' present, 'Main' and 'Main1' are rejected and
        /// 'Main2' is returned. Only Dbs is checked, not files on disk.
        /// </summary>
        public string Db_GetFreeName(string testName)
        {
            var i = 1;
            var n = testName;
            var ok = Contains(n);
            while (ok)
            {
                n = testName + (i++);
                ok = Contains(n);
            }
            return n;
        }
        /// <summary>
        /// Disposes every cached Db, then replaces both dictionaries with new empty ones, so a
        /// caller still holding the old Dbs or Syncs keeps the old content; a failure while
        /// disposing one entry is logged and the loop moves on. FrSet_Updated is raised afterwards.
        /// </summary>
        public void Clear()
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            if (dolog) log.Debug("Clearing FrSet...");

            if (Dbs != null)
                foreach (var c in Dbs.Keys)
                {
                    try
                    {
                        log.Debug("... Dispose Db: " + Dbs[c].Db.Name);
                        if (Dbs[c].Db != null)
                            Dbs[c].Db.Dispose();
                    }
                    catch (Exception ex)
                    {
                        log.Error(Func.GetExceptionText(ex, true));
                    }
                }
            // Replaced only after the loop, so the dictionary being enumerated is not changed
            // while its entries are disposed.
            Dbs = new SafeStringDictionary<FrSetDb>();
            Syncs = new SafeStringDictionary<SafeStringDictionary<FrSync>>();
            FrSet_Updated_Raise();

            if (dolog) log.Debug("Clearing FrSet done.");
        }

        /// <summary>
        /// Reads only the top folder's *.json files and wraps each in an FrSetFile. A file that is
        /// not OK, or whose FrSetFile constructor throws, is passed to Raise, and a true result
        /// stops the scan and returns the files gathered so far.
        /// </summary>
        public List<FrSetFile> ScanWorkingDir(string _WorkingDir, ExMan manEx)
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            var WD = new DirectoryInfo(_WorkingDir);
            var fs = WD.GetFiles("*.json");
            var fms = new List<FrSetFile>();
            if (dolog) log.DebugFormat("WorkingDir:'{0}', reading Files...", _WorkingDir);
            foreach (var f in fs)
            {
                try
                {
                    var fm = new FrSetFile(f.FullName);
                    if (fm.OK)
                    {
                        fms.Add(fm);
                        if (dolog) log.Debug("... " + f.Name);
                    }
                    else
                    {
                        // Thrown only to reach the catch below, so non-OK files go through the
                        // same Raise path as real failures; Source carries the file path.
                        throw new Exception("FrSetFile not 'OK'") {  Source=f.FullName};
                    }
                }
                catch (Exception ex)
                {
                    if (manEx.Raise(ex)) return fms;
                }
            }
            if (dolog) log.Debug("Found usable files: " + fms.Count);
            return fms;
        }

        /// <summary>
        /// Load from disk to cache
        /// </summary>
        /// <returns></returns>
        public ConfigFrPackage Load_ToPackage(List<FrSetFile> fmList, ExMan manEx)
        {
            // Sorts each OK file into the package by its fileType, reading the object through
            // fm.cxf.Get<T>; files that are not OK are skipped with a warning, and unsupported
            // types only log a warning.
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            var pck = new ConfigFrPackage();
            try
            {
                foreach (var fm in fmList)
                {
                    if (fm.OK)
                        try
                        {
                            switch (fm.fileType)
                            {
                                case FrSetFile.FileType.ConfigFrDb:
                                    var c = fm.cxf.Get<ConfigFrDb>();
                                    pck.Add(c);
                                    break;
                                case FrSetFile.FileType.ConfigFrTable:
                                    var t = fm.cxf.Get<ConfigFrTable>();
                                    pck.Add(t);
                                    break;
                                case FrSetFile.FileType.ConfigFrQuery:
                                    var q = fm.cxf.Get<ConfigFrQuery>();
                                    pck.Add(q);
                                    break;
                                case FrSetFile.FileType.ConfigFrSync:
                                    var s = fm.cxf.Get<ConfigFrSync>();
                                    pck.Add(s);
                                    break;
                                case FrSetFile.FileType.ConfigFrPackage:
                                    // A package file replaces everything gathered so far, so it is
                                    // accepted only as the sole file in the list. Example: a
                                    // folder holding a ConfigFrDb file and a package file makes
                                    // this throw into the per-file catch, and if Raise returns
                                    // false the loop goes on without the package.
                                    if (fmList.Count > 1) throw new Exception(string.Format("Package in WorkingDir '{0}' found - leads to inconsistent results, use import.", fm.FileName));
                                    pck = fm.cxf.Get<ConfigFrPackage>();
                                    break;
                                default:
                                    log.WarnFormat("Load unsupportet Format '{0}' for '{1}'.", fm.fileType.ToString(), fm.Name);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Per-file failure; a true Raise returns the partly filled package,
                            // not null.
                            if (manEx.Raise(ex))
                                return pck; // Cancel on Error
                        }
                    else if (dolog) log.WarnFormat("Load skipped '{0}', Fm.OK =false.", fm.Name);
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-file try, such as a null fmList, with the same
                // early return on a true Raise.
                if (manEx.Raise(ex))
                    return pck; // Cancel on Error
            }
            if (dolog) log.DebugFormat("Loaded {0} files from File to Package.", pck.Count);
            return pck;
        }

        public ConfigFrPackage Load_ToPackage(FrSetFile fm, ExMan manEx)
        {
            // A one-item list is the only case where a package-type file passes the count check in
            // the list overload.
            return Load_ToPackage(new List<FrSetFile>() { fm }, manEx);
        }

        public ConfigFrPackage Load_ToPackage(string fullFileName, ExMan manEx)
        {
            // Unlike the list overload, the Raise result is not used here: a non-OK file or any
            // thrown error gives an empty ConfigFrPackage.
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            try
            {
                var fm = new FrSetFile(fullFileName);
                if (fm.OK)
                    return Load_ToPackage(fm, manEx);
                throw new Exception("File not 'ok'.");
            }
            catch (Exception ex)
            {
                manEx.Raise(ex);
            }
            return new ConfigFrPackage();
        }
        /// <summary>
        /// Set-Settings
        /// </summary>
        public int Add_Package(ConfigFrPackage pck, Boolean ReplaceExisting, ExMan manEx)
        {
            // Adds items in a fixed order: database configs, then tables, then queries, so that a
            // table's or query's DatabaseName usually finds an existing FrSetDb, and a missing one
            // is created by name with a warning. The returned count covers only items whose Add
            // returned true; a true Raise returns the count reached so far.
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            int c = 0;
            int cSkipped = 0;
            if (dolog) log.Debug("Adding Db to Set:");
            foreach (var it in pck.Get_ConfigFrDb())
            {
                try
                {
                    var fs = new FrSetDb(it, this);
                    if (Dbs.Add(fs.Name, fs, ReplaceExisting) ) c++; else cSkipped++;
                }
                catch (Exception ex)
                {
                    if (manEx.Raise(ex))
                        return c; // Cancel on Error
                }
            }
            if (dolog) log.Debug("Adding FrTab to Cache:");
            if (pck.frTable != null)
                foreach (var ft in pck.frTable)
                {
                    try
                    {
                        // Runs before the table is stored, so it also runs for a table whose Add
                        // then returns false.
                        ft.Tabstruc.InitalizeAfterColumnSettings();
                        if (!Dbs.ContainsKey(ft.DatabaseName))
                        {
                            log.Warn("Für Table '" + ft.Name + "' nicht vorh. Db '" + ft.DatabaseName + "' angelegt.");
                            // Placeholder FrSetDb built from the name alone, so the table has a
                            // home even when its database config is absent from the package.
                            Dbs.Add(ft.DatabaseName, new FrSetDb(ft.DatabaseName, this));
                        }
                        if (Dbs[ft.DatabaseName].Add(ft, ReplaceExisting) ) c++; else cSkipped++;
                    }
                    catch (Exception ex)
                    {
                        if (manEx.Raise(ex))
                            return c; // Cancel on Error
                    }
                }
            if (dolog) log.Debug("Adding FrQuery to Cache:");
            if (pck.frQuery != null)
                foreach (var fq in pck.frQuery)
                {
                    try
                    {
                        if (!Dbs.ContainsKey(fq.DatabaseName))
                        {
                            log.Warn("Für Query '" + fq.Name + "' nicht vorh. Db '" + fq.DatabaseName + "' angelegt.");
                            Dbs.Add(fq.DatabaseName, new FrSetDb(fq.DatabaseName, this));
                        }
                        if( Dbs[fq.DatabaseName].Add(fq, ReplaceExisting)) c++; else cSkipped++;
                    }
                    catch (Exception ex)
                    {
                        if (manEx.Raise(ex))
                            return c; // Cancel on Error
                    }
                }
            if (dolog) log.Debug("Adding FrSync to Cache:");
            if (pck.frSync != null)
                foreach (var o in pck.frSync)
                {
                    try
                    {
                        throw new Exception("FrSync not implemented!");
                    }
                    catch (Exception ex)
                    {
                        if (manEx.Raise(ex))
                            return c; // Cancel on Error
                    }
                }
            // Early returns above on a true Raise skip this event, so subscribers are notified
            // only after a full pass.
            if (FrSet_Updated != null)
                FrSet_Updated_Raise();
            return c;
        }

        /// <summary>
        /// Between stages it returns 0 when manEx.Count is above zero and BreakSub is set, so a
        /// partly scanned or partly loaded set is not added; otherwise it returns Add_Package's
        /// count.
        /// </summary>
        public int Add_WorkingDir(string _WorkingDir, Boolean ReplaceExisting, ExMan manEx)
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            var fms = ScanWorkingDir(_WorkingDir, manEx);
            if (manEx.Count > 0 && manEx.BreakSub) return 0;
            var pck = Load_ToPackage(fms, manEx);
            if (manEx.Count > 0 && manEx.BreakSub) return 0;
            return Add_Package(pck, ReplaceExisting, manEx);
        }
        /// <summary>
        /// Same break check as Add_WorkingDir, applied once after loading the single file.
        /// </summary>
        public int Add_File(FrSetFile fm, Boolean ReplaceExisting, ExMan manEx)
        {
            var pck = Load_ToPackage(fm, manEx);
            if (manEx.Count > 0 && manEx.BreakSub) return 0;
            return Add_Package(pck, ReplaceExisting, manEx);
        }
        /// <summary>
        /// The FrSetFile is not checked here; the list overload of Load_ToPackage skips it with a
        /// warning if it is not OK.
        /// </summary>
        public int Add_File(string _fullFilePack, Boolean ReplaceExisting, ExMan manEx)
        {
            var fm = new FrSetFile(_fullFilePack);
            return Add_File(fm, ReplaceExisting, manEx);
        }
        //Cache > Disk
        public ConfigFrPackage ToPackage(string packageName, ExMan manEx)
        {
            // Reverses the load. For each database it adds the config when present, then every
            // table and query, then adds each per-database sync dictionary. A failure partway is
            // raised and the partly filled package is still returned.
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            var pck = new ConfigFrPackage(packageName);
            try
            {
                foreach (var db in Dbs.Keys)
                {
                    var dm = Dbs[db];
                    if (dm.Cfg != null) pck.Add(dm.Cfg);
                    foreach (var t in dm.Table.Keys)
                        pck.Add(dm.Table[t]);
                    foreach (var q in dm.Query.Keys)
                        pck.Add(dm.Query[q]);
                }
                foreach (var it in Syncs.Keys)
                    pck.Add(Syncs[it]);
            }
            catch (Exception ex)
            {
                manEx.Raise(ex);
            }
            return pck;
        }
        /// <summary>
        /// Writes one file per object rather than one package file, into a directory that must
        /// already exist; counter increases after each Write call returns, and a throw stops the
        /// loops and returns the count reached.
        /// </summary>
        public int Write_ToDirectory(string packageName, string _WorkingDir, ExMan manEx)
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            var counter = 0;
            try
            {
                var pck = ToPackage(packageName, manEx);

                if (!Directory.Exists(_WorkingDir))
                    throw new Exception("Target-Dir does not exists: '" + _WorkingDir + "'.");

                //Write to Files
                foreach (var cdb in pck.Get_ConfigFrDb())
                {
                    FrSetFile.Write(cdb, _WorkingDir, manEx);
                    counter++;
                }
                if (pck.frTable != null)
                    foreach (var tab in pck.frTable)
                    {
                        FrSetFile.Write(tab, _WorkingDir, manEx);
                        counter++;
                    }
                if (pck.frQuery != null)
                    foreach (var q in pck.frQuery)
                    {
                        FrSetFile.Write(q, _WorkingDir, manEx);
                        counter++;
                    }
                if (pck.frSync != null)
                    foreach (var o in pck.frSync)
                    {
                        FrSetFile.Write(o, _WorkingDir, manEx);
                        counter++;
                    }
            }
            catch (Exception ex)
            {
                manEx.Raise(ex);
            }
            return counter;
        }
        /// <summary>
        /// Uses the current PackageName and WorkingDir; after the parameterless constructor both
        /// are null, which SetModeOk reports as not ready in non-none modes.
        /// </summary>
        public int Write_ToDirectory(ExMan manEx)
        {
            return Write_ToDirectory(PackageName, WorkingDir, manEx);
        }
        /// <summary>
        /// Returns true once FrSetFile.Write returns without throwing, whatever that call may have
        /// reported to manEx on its own.
        /// </summary>
        public bool Write_ToFile(object obj, string _WorkingDir, ExMan manEx)
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            var b = false;
            try
            {
                FrSetFile.Write(obj, _WorkingDir, manEx);
                b = true;
            }
            catch (Exception ex)
            {
                manEx.Raise(ex);
            }
            return b;
        }
        /// <summary>
        /// Writes the whole set as one package file; returns 1 once the write call returns and 0
        /// when building the package, the directory check or the write throws.
        /// </summary>
        public int Write_ToPackageFile(string packageName, string _WorkingDir, ExMan manEx)
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            var counter = 0;
            try
            {
                var pck = ToPackage(packageName, manEx);

                if (!Directory.Exists(_WorkingDir))
                    throw new Exception("Target-Dir does not exists: '" + _WorkingDir + "'.");

                //Write to Files
                FrSetFile.Write(pck, _WorkingDir, manEx);
                counter++;
            }
            catch (Exception ex)
            {
                manEx.Raise(ex);
            }
            return counter;
        }
        public int Write_ToPackageFile(ExMan manEx)
        {
            return Write_ToPackageFile(PackageName, WorkingDir, manEx);
        }

        /// <summary>
        /// Update der FR_SET und der Files
        /// </summary>
        #region "UpdateDisk"
        //FIRE EVENTS
        public event Action FrSet_Updated;
        /// <summary>
        /// Action-based events carry no sender. Each raiser logs at Debug whatever dolog is, then
        /// calls subscribers synchronously on the calling thread, so an exception from a handler
        /// propagates to the caller, for example out of Clear.
        /// </summary>
        public void FrSet_Updated_Raise()
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            log.Debug("Raise Event: FrSet_Updated_Raise");

            if (FrSet_Updated != null)
                FrSet_Updated();
        }

        public event Action<string> FrSet_FrDb_Updated;
        /// <summary>
        /// Update passes the config's Name here, taken from oOld when one is given.
        /// </summary>
        public void FrSet_FrDb_Updated_Raise(string dbName)
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            log.Debug("Raise Event: FrSet_FrDb_Updated");

            if (FrSet_FrDb_Updated != null)
                FrSet_FrDb_Updated(dbName);
        }

        public event Action<string, string> FrSet_FrQuery_Updated;
        /// <summary>
        /// Update passes the owning database's Name obtained through the query's Db() call.
        /// </summary>
        public void FrSet_FrQuery_Updated_Raise(string dbName, string frQueryName)
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            log.Debug("Raise Event: FrSet_FrQuery_Updated");

            if (FrSet_FrQuery_Updated != null)
                FrSet_FrQuery_Updated(dbName, frQueryName);
        }
        public event Action<string, string> FrSet_FrTable_Updated;
        /// <summary>
        /// Update passes the owning database's Name obtained through the table's Db() call.
        /// </summary>
        public void FrSet_FrTable_Updated_Raise(string dbName, string frTableName)
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            log.Debug("Raise Event: FrSet_FrTable_Updated");

            if (FrSet_FrTable_Updated != null)
                FrSet_FrTable_Updated(dbName, frTableName);
        }

        //WRITE TO DISK
        /// <summary>
        /// Updates all Files in Cache and Disk
        /// </summary>
        /// <param name="oNew">The new object to store</param>
        /// <param name="oOld">The vor objekt</param>
        public void Update(object oNew, object oOld, ExMan exMan)
        {
            // Order matters: old files are deleted while Dbs still holds the old object's
            // children, then Dbs is swapped, then the new object is written, which in directory
            // mode walks the new FrSetDb's tables and queries. oOld null means add and oNew null
            // means delete. BreakRequested is checked after the first two steps and stops the
            // rest, including the event.
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            try
            {
                var obj = oOld == null ? oNew : oOld;
                if (obj == null) { log.Error("Old+New = Null -> cancel!"); return; }
                log.Debug("Update von: " + obj.GetType().Name);
                Update_CleanUpDisk(oOld, exMan);
                if (exMan.BreakRequested) return;
                Update_PublishInMemory(oNew, oOld, exMan);
                if (exMan.BreakRequested) return;
                Update_WriteToDisk(oNew, exMan);

                // The event follows oOld when one is given, so renaming a config from 'A' to 'B'
                // raises FrSet_FrDb_Updated with 'A'.
                if (obj is ConfigFrDb)
                {
                    var t = (ConfigFrDb)obj;
                    FrSet_FrDb_Updated_Raise(t.Name);
                }
                else
                    if (obj is FrTable)
                    {
                        var t = (FrTable)obj;
                        FrSet_FrTable_Updated_Raise(t.Db().Name, t.Name);
                    }
                    else
                        if (obj is FrQuery)
                        {
                            var t = (FrQuery)obj;
                            FrSet_FrQuery_Updated_Raise(t.Db().Name, t.Name);
                        }
                        else log.Warn("Kein Event vorhanden für Typ:" + obj.GetType().Name);
            }
            catch (Exception ex)
            {
                exMan.Raise(ex);
            }
        }
        /// <summary>
        /// Cleaned up alle Files im Diskspace
        /// </summary>
        /// <param name="oOld">Das alte zu löschende Object</param>
        public void Update_CleanUpDisk(object oOld, ExMan exMan)
        {
            // Only directory mode keeps per-object files, so other modes return at once; package
            // mode is rewritten whole by Update_WriteToDisk. Deleting a ConfigFrDb also deletes
            // the files of every table and query cached under its name, since Update_WriteToDisk
            // writes them again for the new config.
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            if (Mode != ModeType.directory) return;
            if (oOld == null) return;
            try
            {
                // Unsupported types reach the throw at the end and then go through the catch to
                // exMan like any other failure.
                if (oOld is ConfigFrDb)
                {
                    var cdb = (ConfigFrDb)oOld;
                    if (dolog) log.Debug("CleanUp Config: " + cdb.Name);
                    FrSetFile.Delete(cdb, WorkingDir, exMan);
                    if (Dbs.ContainsKey(cdb.Name))
                    {
                        var dbm = Dbs[cdb.Name];
                        foreach (var k in dbm.Table.Keys)
                        {
                            if (dolog) log.Debug("CleanUp FrTable: " + k);
                            FrSetFile.Delete(dbm.Table[k], WorkingDir, exMan);
                        }
                        foreach (var k in dbm.Query.Keys)
                        {
                            if (dolog) log.Debug("CleanUp FrQuery: " + k);
                            FrSetFile.Delete(dbm.Query[k], WorkingDir, exMan);
                        }
                    }
                }
                else
                    if (oOld is FrTable)
                    {
                        if (dolog) log.Debug("CleanUp FrTable: " + ((FrTable)oOld).Name);
                        FrSetFile.Delete(oOld, WorkingDir, exMan);
                    }
                    else
                        if (oOld is FrQuery)
                        {
                            if (dolog) log.Debug("CleanUp FrQuery: " + ((FrQuery)oOld).Name);
                            FrSetFile.Delete(oOld, WorkingDir, exMan);
                        }
                        else
                            throw new Exception("CleanUp not Implemented for:" + oOld.GetType().Name);
            }
            catch (Exception ex)
            {
                exMan.Raise(ex);
            }
        }
        /// <summary>
        /// Publish to Memory
        /// </summary>
        /// <param name="oNew">New Object != null</param>
        /// <param name="oOld">Old Object / null on ADD</param>
        public void Update_PublishInMemory(object oNew, object oOld, ExMan exMan)
        {
            // For a ConfigFrDb the old FrSetDb is removed and, when a new config follows, reused
            // with only Cfg swapped, so its tables and queries survive a rename. Example: renaming
            // 'A' to 'B' removes key 'A' and adds the same FrSetDb under 'B'. If oOld is null, has
            // an empty name or is not cached, a fresh FrSetDb is built from oNew.
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            try
            {
                var obj = oOld == null ? oNew : oOld;
                if (obj == null) { log.Error("Old+New = Null -> cancel!"); return; }

                if (obj is ConfigFrDb)
                {
                    FrSetDb dbm = null;
                    // An empty or unknown old name is treated like an add: nothing is removed and
                    // dbm stays null.
                    if (oOld != null && !string.IsNullOrEmpty(((ConfigFrDb)oOld).Name) && Dbs.ContainsKey(((ConfigFrDb)oOld).Name))
                    {
                        var cdb = (ConfigFrDb)oOld;
                        dbm = Dbs[cdb.Name];
                        Dbs.Remove(cdb.Name);
                        if (dolog) log.Debug("Removed old Config:" + cdb.Name);
                    }
                    if (oNew != null)
                    {
                        var cdb = (ConfigFrDb)oNew;
                        if (dbm == null)
                            dbm = new FrSetDb(cdb, this);
                        else
                            dbm.Cfg = cdb; //keep the old Fr-objects
                        if (dolog) log.Debug("Publish New Config: " + cdb.Name);
                        Dbs.Add(cdb.Name, dbm);
                    }
                }
                else
                    if (obj is FrTable)
                    {
                        // Removal uses the old object's DatabaseName and Name, and adding uses the
                        // new one's, so a table moved to another database leaves the first and
                        // joins the second, which is created if missing.
                        if (oOld != null)
                        {
                            var ft = (FrTable)oOld;
                            if (dolog) log.Debug("Removed old FrTable:" + ft.Name);
                            Dbs[ft.DatabaseName].Table.Remove(ft.Name);
                        }
                        if (oNew != null)
                        {
                            var ft = (FrTable)oNew;
                            if (dolog) log.Debug("Publish New FrTable: " + ft.Name);
                            if (!Dbs.ContainsKey(ft.DatabaseName))
                                Dbs.Add(ft.DatabaseName, new FrSetDb(ft.DatabaseName, this));
                            // Single-argument Add, unlike the Add_Package path that passes
                            // ReplaceExisting.
                            Dbs[ft.DatabaseName].Add(ft);
                        }
                    }
                    else
                        if (obj is FrQuery)
                        {
                            if (oOld != null)
                            {
                                var fq = (FrQuery)oOld;
                                if (dolog) log.Debug("Removed old FrQuery:" + fq.Name);
                                Dbs[fq.DatabaseName].Query.Remove(fq.Name);
                            }
                            if (oNew != null)
                            {
                                var fq = (FrQuery)oNew;
                                if (dolog) log.Debug("Publish New FrQuery: " + fq.Name);
                                if (!Dbs.ContainsKey(fq.DatabaseName))
                                    Dbs.Add(fq.DatabaseName, new FrSetDb(fq.DatabaseName, this));
                                Dbs[fq.DatabaseName].Add(fq);
                            }
                        }
                        else
                            throw new Exception("Publish not Implemented for:" + obj.GetType().Name);
            }
            catch (Exception ex)
            {
                exMan.Raise(ex);
            }
        }
        /// <summary>
        /// Write new Items to Disk
        /// </summary>
        /// <param name="oNew">The new object to store</param>
        public void Update_WriteToDisk(object oNew, ExMan exMan)
        {
            // In package mode the whole set is rewritten even when oNew is null, so deletions also
            // reach the package file; in directory mode only the new object is written.
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            try
            {
                if (Mode == ModeType.package)
                {
                    log.Debug("Write Package ...");
                    Write_ToPackageFile(exMan);
                }
                else
                    if (Mode == ModeType.directory)
                    {
                        // A null oNew is a delete; Update_CleanUpDisk has already removed the old
                        // file, so there is nothing left to write.
                        if (oNew == null) return; //no write to disk
                        log.Debug("Write new to Directory ...");
                        // A config write also rewrites every cached table and query of that
                        // database, matching the cleanup that deleted their files before the swap.
                        if (oNew is ConfigFrDb)
                        {
                            var cdb = (ConfigFrDb)oNew;
                            if (dolog) log.Debug("Write Config: " + cdb.Name);
                            FrSetFile.Write(cdb, WorkingDir, exMan);
                            if (Dbs.ContainsKey(cdb.Name))
                            {
                                var dbm = Dbs[cdb.Name];
                                foreach (var k in dbm.Table.Keys)
                                {
                                    if (dolog) log.Debug("Write FrTable: " + k);
                                    FrSetFile.Write(dbm.Table[k], WorkingDir, exMan);
                                }
                                foreach (var k in dbm.Query.Keys)
                                {
                                    if (dolog) log.Debug("Write FrQuery: " + k);
                                    FrSetFile.Write(dbm.Query[k], WorkingDir, exMan);
                                }
                            }
                        }
                        else
                            if (oNew is FrTable)
                            {
                                if (dolog) log.Debug("Write FrTable: " + ((FrTable)oNew).Name);
                                FrSetFile.Write(oNew, WorkingDir, exMan);
                            }
                            else
                                if (oNew is FrQuery)
                                {
                                    if (dolog) log.Debug("Write FrQuery: " + ((FrQuery)oNew).Name);
                                    FrSetFile.Write(oNew, WorkingDir, exMan);
                                }
                                else
                                    throw new Exception("Write not Implemented for:" + oNew.GetType().Name);
                    }
                    else
                        log.Debug("Skip Write for mode: " + Mode.ToString());
            }
            catch (Exception ex)
            {
                exMan.Raise(ex);
            }
        }

        #endregion
    }
}
