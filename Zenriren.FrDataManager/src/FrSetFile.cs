/*
 * Maps one configuration object (database, table, query, sync or package) to a JSON file in a
 * working directory, and back. Going from object to file, the constructor derives the file type,
 * names and file name. Going from file to object, the file name is parsed back into type, database
 * name and name, and the file is loaded when the name parses. The file name has the form
 * "{Name}-frdb.json", "{Name}-frsync.json" or "{Name}-frpackage.json", or
 * "{DbName}-{Name}-frtable.json" or "{DbName}-{Name}-frquery.json". Static helpers wrap
 * construction plus Write or Delete and hand every exception to an ExMan.
 */
using Zenriren.Basic;
using System;
using System.IO;
using System.Reflection;


namespace Zenriren.FrData
{
    public class FrSetFile
    {

        #region Statics



        /// <summary>
        ///  Delete FileInfo
        /// </summary>
        /// <param name="_fileInfo"></param>
        /// <param name="exMan"></param>
        public static void Delete(FileInfo _fileInfo, ExMan exMan)
        {
            // Construction parses the name and loads the file if it parses, so a file that exists
            // is read before it is deleted. Any exception from that, or from the delete, goes to
            // exMan instead of the caller.
            try
            {
                FrSetFile _file = new FrSetFile(_fileInfo);
                _file.Delete();
            }
            catch (Exception _e)
            {
                exMan.Raise(_e);
            }
        }

        public static void Delete(object obj, string WorkingDir, ExMan exMan)
        {

            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            try
            {
                // A null obj also reaches the else branch, where obj.GetType() throws; that
                // exception then lands in exMan.Raise.
                ConfigBase cfg = Obj2Config(obj);
                if (cfg != null)
                {
                    FrSetFile _file = new FrSetFile(cfg, WorkingDir);
                    _file.Delete();
                }
                else
                {
                    logger.Error("Can't Delete unknown Obj: " + obj.GetType());
                }
            }
            catch (Exception _e)
            {
                exMan.Raise(_e);
            }
        }


        /// <summary>
        /// Builds the file name from type, database name and name alone, so no existing config
        /// object is needed to remove its file.
        /// </summary>
        public static void Delete(string _WorkingDir, FileType _fileType, string _dbName, string _name, ExMan exMan)
        {
            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            try
            {
                FrSetFile _file = new FrSetFile(_WorkingDir, _fileType, _dbName, _name);
                _file.Delete();
            }
            catch (Exception _e)
            {
                exMan.Raise(_e);
            }
        }

        /// <summary>
        /// Live FrTable and FrQuery objects are wrapped in new config objects before saving.
        /// Objects that are already configs are saved as they are.
        /// </summary>
        public static void Write(object obj, string WorkingDir, ExMan exMan)
        {

            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            try
            {

                ConfigBase cfg = Obj2Config(obj);
                if (cfg != null)
                {
                    FrSetFile file = new FrSetFile(cfg, WorkingDir);
                    file.Write();
                }
                else
                {
                    logger.Error("Can't Write unknown Obj: " + obj.GetType());
                }
            }
            catch (Exception _e)
            {
                exMan.Raise(_e);
            }
        }

        /// <summary>
        /// Returns null for any type not listed, so callers log an error instead of writing or
        /// deleting. FrTable and FrQuery produce new config wrappers; the other types are cast and
        /// returned unchanged.
        /// </summary>
        public static ConfigBase Obj2Config(object obj)
        {
            ConfigBase cfg = null;
            if (obj is FrTable) cfg = new ConfigFrTable((FrTable)obj);
            else if (obj is ConfigFrTable) cfg = (ConfigFrTable)obj;
            else if (obj is FrQuery) cfg = new ConfigFrQuery((FrQuery)obj);
            else if (obj is ConfigFrQuery) cfg = (ConfigFrQuery)obj;
            else if (obj is ConfigFrDb) cfg = (ConfigFrDb)obj;
            else if (obj is ConfigFrSync) cfg = (ConfigFrSync)obj;
            else if (obj is ConfigFrPackage) cfg = (ConfigFrPackage)obj;
            return cfg;

        }



        #endregion

        #region Properties

        /// <summary>
        /// Die akt. Setting
        /// </summary>
        public bool OK = false;
        /// <summary>
        /// Directory holding the file. It is the full path in the save constructor and the file's
        /// directory when the object is built from a FileInfo.
        /// </summary>
        public string WorkingDir { get; set; }
        public string FileName { get; set; }
        public FileInfo fileInfo { get; set; }
        public FileType fileType { get; set; }
        public string Name { get; set; } // Table- oder Querynamen
        public string DbName { get; set; }
        public ConfigBase cfgObj { get; set; }
        /// <summary>
        /// Set only by Load or Write, so ObjectSubType below needs one of them to have run first.
        /// </summary>
        public ConfigFile cxf { get; set; }

        public string ObjectSubType { get { return cxf.ObjectSubType; } }

        public bool dolog = true;

        /// <summary>
        /// Load Constructor
        /// </summary>
        /// <param name="fileInfo"></param>
        public FrSetFile(FileInfo _fileInfo)
        {
            // Parses the name and loads the file when the name parses and the file exists.
            New_ByFile(_fileInfo);
        }

        public FrSetFile(string FullFileName)
        {
            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            try
            {
                // For a missing file nothing is set, OK stays false and no exception is raised.
                // Errors while parsing or loading are logged, not rethrown.
                if (File.Exists(FullFileName))
                {
                    FileInfo _fileInfo = new FileInfo(FullFileName);
                    New_ByFile(_fileInfo);

                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.PpString(true));
            }

        }

        public FrSetFile(string _WorkingDir, string filename) : this(Path.Combine(_WorkingDir, filename))
        {

        }

        /// <summary>
        /// Used for deletes: FileName is built from the given parts and nothing is loaded. An
        /// unknown file type leaves FileName unset.
        /// </summary>
        public FrSetFile(string _WorkingDir, FileType _fileType, string _dbName, string _name)
        {

            this.WorkingDir = _WorkingDir;
            this.fileType = _fileType;
            DbName = _dbName;
            Name = _name;
            Create_FileName();

        }



        /// <summary>
        /// Save Constructor
        /// Aus der Typ-Info als Muss wird der Dateinamen erstellt.
        /// </summary>
        /// <param name="_cfg"></param>
        public FrSetFile(ConfigBase _cfg, string _WorkingDir)
        {

            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            this.cfgObj = _cfg;
            // DirectoryInfo turns a relative working directory into a full path, so the file name
            // built later is independent of the current directory.
            DirectoryInfo _di = new DirectoryInfo(_WorkingDir);
            this.WorkingDir = _di.FullName;

            // Table and query configs take the database name from the wrapped object. Database,
            // package and sync configs take their own name, and package and sync get an empty
            // database name because their file names have no database part. For any other config
            // type fileType stays at its default, unknown.
            if (_cfg is ConfigFrDb)
            {
                ConfigFrDb cfg = (ConfigFrDb)_cfg;
                Name = cfg.Name;
                DbName = cfg.Name;
                fileType = FileType.ConfigFrDb;
            }
            else if (_cfg is ConfigFrTable)
            {
                ConfigFrTable cfg = (ConfigFrTable)_cfg;
                Name = cfg.table.Name;
                DbName = cfg.table.DatabaseName;
                fileType = FileType.ConfigFrTable;
            }
            else if (_cfg is ConfigFrQuery)
            {
                ConfigFrQuery cfg = (ConfigFrQuery)_cfg;
                Name = cfg.query.Name;
                DbName = cfg.query.DatabaseName;
                fileType = FileType.ConfigFrQuery;
            }
            else if (_cfg is ConfigFrPackage)
            {
                ConfigFrPackage cfg = (ConfigFrPackage)_cfg;
                Name = cfg.Name;
                DbName = "";
                fileType = FileType.ConfigFrPackage;
            }
            else if (_cfg is ConfigFrSync)
            {
                ConfigFrSync cfg = (ConfigFrSync)_cfg;
                Name = cfg.frSync.Name;
                DbName = "";
                fileType = FileType.ConfigFrSync;
            }

            Create_FileName();

        }


        public void Load()
        {
            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


            // FileName comes from Analyse_FileName or Create_FileName; WorkingDir and FileName
            // must both be set before calling.
            string fn = Path.Combine(WorkingDir, FileName);
            bool log = false;
            cxf = new ConfigFile(fn, true, log);
            if (dolog) logger.Debug("Loaded ... " + ObjectSubType);
        }

        public void Write()
        {
            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            string fn = Path.Combine(WorkingDir, FileName);
            bool log = false;
            // The config file is opened with false as second argument here, against true in Load,
            // and then receives the whole cfgObj.
            cxf = new ConfigFile(fn, false, log);
            cxf.Save(cfgObj);
            if (dolog) logger.Debug("Written: " + ToString());
        }

        public void Delete()
        {

            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            string fn = Path.Combine(WorkingDir, FileName);
            // File.Delete raises no error when the file is already gone, so deleting twice is
            // harmless.
            File.Delete(fn);
            if (dolog) logger.Debug("Deleted: " + ToString());
        }


        /// <summary>
        /// FileInfo wurde geladen, muss ausgewertet werden.
        /// </summary>
        /// <param name="_fileInfo"></param>
        private void New_ByFile(FileInfo _fileInfo)
        {
            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            this.fileInfo = _fileInfo;
            if (dolog) logger.DebugFormat("New By File: '{0}'", fileInfo.Name);

            // Set to true before any check. The actual existence test is fileInfo.Exists just
            // below.
            this.FileExists = true;
            this.FileName = fileInfo.Name;
            this.WorkingDir = fileInfo.DirectoryName;

            // Must run before Load: it sets OK, fileType and the names, and Load is skipped unless
            // OK is true.
            Analyse_FileName();

            if (OK && fileInfo.Exists)
            {
                Load();
            }

            if (dolog) logger.Debug(this.ToString());

        }

        #region FileName

        /// <summary>
        /// Identifiziert den Namen und Typ, speichert in internen Eigenschaften
        /// </summary>
        /// <returns></returns>
        private bool Analyse_FileName()
        {

            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


            // Reset first, so every early return below leaves the object marked as not OK.
            this.OK = false;

            string fn = FileName;
            string prefix;
            string ext;

            // Punkt suchen
            int trennpos = fn.LastIndexOf('.');
            if (trennpos < 0) return false;
            // Everything after the last dot is dropped unchecked, so any extension is accepted,
            // not only json.
            prefix = fn.Substring(0, trennpos);


            trennpos = prefix.LastIndexOf('-');
            if (trennpos < 0) return false; // noch nicht alle gefunden
            // The type tag after the last hyphen is compared in lower case. Example:
            // "Shop-Kunden-frtable.json" gives the tag "frtable" and leaves the prefix
            // "Shop-Kunden".
            ext = prefix.Substring(trennpos + 1).ToLower();
            prefix = prefix.Substring(0, trennpos);


            if (ext == "frdb")
            {
                // For a database file the prefix is both the name and the database name. Hyphens
                // in it stay part of the name because only the last hyphen was split off.
                DbName = prefix;
                Name = prefix;
            }
            else if (ext == "frpackage")
            {
                DbName = "";
                Name = prefix;
            }
            else if (ext == "frsync")
            {
                DbName = "";
                Name = prefix;
            }
            else // Tabelle- oder Query
            {

                // The first hyphen separates database and object name, so hyphens after it stay in
                // Name. Example: "Shop-Kunden-alt" gives DbName "Shop" and Name "Kunden-alt". A
                // tag that is not table or query also lands here, and is rejected below.
                trennpos = prefix.IndexOf('-');
                if (trennpos < 0) return false; // noch nicht alle gefunden
                DbName = prefix.Substring(0, trennpos);
                Name = prefix.Substring(trennpos + 1);
            }

            // Reihenfolge Shot.Long - extensions
            if (ext == "frdb") fileType = FileType.ConfigFrDb;
            else if (ext == "frtable") fileType = FileType.ConfigFrTable;
            else if (ext == "frquery") fileType = FileType.ConfigFrQuery;
            else if (ext == "frsync") fileType = FileType.ConfigFrSync;
            else if (ext == "frpackage") fileType = FileType.ConfigFrPackage;
            else return false;

            // alles Ok.
            OK = true;
            // OK is true only when the name held a dot, a type hyphen, a database hyphen where
            // required, and a known type tag.
            return true;

        }

        /// <summary>
        /// Erstellt den Filenamen aus den Typinfo und die Extension
        /// </summary>
        private void Create_FileName()
        {


            // Save side of the naming scheme; Analyse_FileName has to parse these exact patterns
            // back. The extension is always json.
            string ext = "json";

            if (fileType == FileType.ConfigFrDb)
            {
                // Example: a database named "Shop" gives "Shop-frdb.json".
                FileName = string.Format("{0}-frdb.{1}", Name, ext);
            }
            else if (fileType == FileType.ConfigFrTable)
            {
                // Example: table "Kunden" in database "Shop" gives "Shop-Kunden-frtable.json".
                FileName = string.Format("{0}-{1}-frtable.{2}", DbName, Name, ext);
            }
            else if (fileType == FileType.ConfigFrQuery)
            {
                FileName = string.Format("{0}-{1}-frquery.{2}", DbName, Name, ext);
            }
            else if (fileType == FileType.ConfigFrSync)
            {
                FileName = string.Format("{0}-frsync.{1}", Name, ext);
            }
            else if (fileType == FileType.ConfigFrPackage)
            {
                FileName = string.Format("{0}-frpackage.{1}", Name, ext);
            }
            else
            {
                // An unknown file type leaves FileName unchanged, which is null when nothing set
                // it before.
                return;
            }

        }

        #endregion

        /// <summary>
        /// unknown comes first, so it is the default value of a fileType that was never assigned.
        /// </summary>
        public enum FileType
        {
            unknown, ConfigFrDb, ConfigFrTable, ConfigFrQuery, ConfigFrSync, ConfigFrPackage
        }



        /// <summary>
        /// Database, name and file name are added only when non-empty. Type, config presence and OK
        /// are always included, and Write and Delete put this text in their debug logs.
        /// </summary>
        public string ToString()
        {
            string ret = "FrFile - ";


            if (!string.IsNullOrEmpty(DbName)) ret = ret + string.Format("DB:'{0}'", DbName);
            if (!string.IsNullOrEmpty(Name)) ret = ret + string.Format(", Name:'{0}'", Name);
            ret = ret + string.Format(", Typ:'{0}'", fileType.ToString());
            ret = ret + ", Obj: " + ((cfgObj == null) ? "NULL" : "Ok.");
            ret = ret + string.Format(", Ok:'{0}'", OK.ToString());
            if (!string.IsNullOrEmpty(FileName)) ret = ret + string.Format(", Fn:'{0}'", FileName);
            return ret;
        }


        public override int GetHashCode()
        {
            // The hash follows the file name, so two instances for the same file hash alike.
            // FileName must be set before this is called.
            return this.FileName.GetHashCode();
        }

        public bool FileExists;




        #endregion

    }
}
