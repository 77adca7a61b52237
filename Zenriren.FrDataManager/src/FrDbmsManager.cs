/*
 * Keeps one shared registry that maps each FrDbTypeEnum to the IFrDb_Helper implementing it, and
 * routes config work to that helper. CheckDlls fills the registry by scanning assemblies already
 * loaded, then Zenriren.FrData*.dll files in the application folder and the sibling
 * Zenriren.FrDataLibs folder, creating one instance of each exported helper type. It also hooks
 * assembly resolution so failed loads are retried from that library folder. Lookups treat Unknown
 * specially and otherwise throw when no helper is registered, so CheckDlls or AddDb has to run
 * first.
 */
using System;
using System.Collections.Generic;
using Zenriren.Basic;
using System.Reflection;
using System.IO;

namespace Zenriren.FrData
{
    /// <summary>
    /// singleton, for fill of dbmsSelect and get methods for dbms
    /// to maintain the many Dbms
    /// works with IFrDb_Helper
    /// </summary>
    public class FrDbmsManager
    {
        /// <summary>
        /// Rn = static Instance of Singleton-Class
        /// Use FrDbmsManager.Rn.Method() to use it
        /// </summary>
        public static FrDbmsManager Rn = new FrDbmsManager();

#region properties
        public string AppPath { get; set; }
        public string FrDllPath { get; set; }
        public Dictionary<FrDbTypeEnum, IFrDb_Helper> dbHelper { get; set; }
        /// <summary>
        /// Helper class names already instantiated, used to skip a type seen again through another
        /// load of its assembly.
        /// </summary>
        public Dictionary<string, FrDbTypeEnum> dbDllTypes { get; set; }
#endregion

        /// <summary>
        /// Derives the folders from the executing assembly's location: for an assembly at
        /// /app/bin/X.dll, AppPath becomes /app/bin and FrDllPath /app/Zenriren.FrDataLibs.
        /// </summary>
        private FrDbmsManager()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            log.Debug("Ctor.");

            dbHelper = new Dictionary<FrDbTypeEnum, IFrDb_Helper>();
            dbDllTypes = new Dictionary<string, FrDbTypeEnum>();

            AppPath = new Uri(Assembly.GetExecutingAssembly().CodeBase).AbsolutePath;
            // CodeBase is a URI whose path is percent-encoded, so escaped characters such as
            // spaces are decoded here.
            AppPath = Uri.UnescapeDataString(AppPath);
            DirectoryInfo dirAppPath = new DirectoryInfo(AppPath);
            // The DirectoryInfo points at the assembly file itself, so its Parent is the folder
            // holding it.
            AppPath = dirAppPath.Parent.FullName; // bin
            FrDllPath = System.IO.Path.Combine(dirAppPath.Parent.Parent.FullName, "Zenriren.FrDataLibs");
            log.Debug("Done.");
        }

        /// <summary>
        /// Registers a helper by hand; a second helper for the same DbType makes Dictionary.Add
        /// throw an ArgumentException.
        /// </summary>
        public void AddDb(IFrDb_Helper helper)
        {
            dbHelper.Add(helper.DbType(), helper);
        }

        #region dll-handling
        /// <summary>
        /// Check all Dlls
        /// </summary>
        public void CheckDlls()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            // Load all dll in dir (current dir + all in app before Dbms
            checkLoadedDll();
            checkDirDll(AppPath);
            checkDirDll(FrDllPath);

            log.Debug("Adding AddHandler for NotFound.");
            // From here on, loads the runtime cannot satisfy are retried from FrDllPath.
            AppDomain.CurrentDomain.AssemblyResolve += checkResolveHandler;

        }
        /// <summary>
        /// Checking all Dll already loaded
        /// </summary>
        private void checkLoadedDll()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            log.Debug("Check all Loaded Dll: ");
            foreach (Assembly ass in AppDomain.CurrentDomain.GetAssemblies())
            {
                checkDll_For_FrData(ass);
            }

            log.Debug("Done, dbHelperDict:");
            foreach (FrDbTypeEnum dbType in dbHelper.Keys)
            {
                log.Debug(dbHelper[dbType].GetType().Name);
            }
        }
        /// <summary>
        /// Loads each file matching Zenriren.FrData*.dll; a file that fails to load or scan is
        /// logged and skipped, and a missing or unreadable folder is logged without stopping
        /// CheckDlls.
        /// </summary>
        private void checkDirDll(string dir)
        {
            log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            try
            {
                DirectoryInfo d = new DirectoryInfo(dir);
                FileInfo[] Files = d.GetFiles("Zenriren.FrData*.dll");
                foreach (FileInfo file in Files)
                {
                    try
                    {
                        Assembly ass;
                        ass = Assembly.LoadFile(file.FullName);
                        checkDll_For_FrData(ass);
                    }
                    catch (Exception ex) // in case of compile or runtime error (eg. missing sub-dll)
                    {
                        log.Error("Error '" + file.Name + "': " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(Func.GetExceptionText(ex,true));
            }
        }

        /// <summary>
        /// Resolves a failed load by simple assembly name: the text before the first comma plus
        /// ".dll" is looked for in FrDllPath only, and returning null lets the load fail as usual.
        /// </summary>
        private Assembly checkResolveHandler(object sender, ResolveEventArgs args)
        {
            log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            // frn = Zenriren.FrDataMssql,Version=6743.29040.0.0,Culture=neutral,PublicKeyToken=null
            string frn = args.Name.Split(',')[0]; // Zenriren.FrDataMssql
            string dllName = frn + ".dll"; // Zenriren.FrDataMssql.dll
            string assemblyPath = Path.Combine(FrDllPath, dllName);
            if (File.Exists(assemblyPath))
            {
                log.Debug("found ... try to load");
                return Assembly.LoadFrom(assemblyPath);
            }
            return null;
        }

        /// <summary>
        /// Check all components of dll (as assembly) fo IFrDataXxx
        /// </summary>
        /// <param name="ass"></param>
        private void checkDll_For_FrData(Assembly ass)
        {
            log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


            // Compares only the simple name, the part of FullName before the first comma.
            string frName = ass.FullName.Split(',')[0];
            if (frName.StartsWith("Zenriren.FrData") && frName.Length > 9)
            {
                Type[] t = ass.GetExportedTypes();
                foreach (Type ty in t)
                {
                    Type[] tia = ty.GetInterfaces();                                        // alle Interfaces abfragen
                    foreach (Type i in tia)
                    {
                        // A type qualifies when IFrDb_Helper is among all interfaces GetInterfaces
                        // returns, inherited ones included, and its class name is not yet
                        // recorded.
                        if (i == typeof(IFrDb_Helper) && !dbDllTypes.ContainsKey(ty.Name))                     // braucht Interface IFrDbHelper
                        {
                            log.Debug("dbHelper adding: " + ty.Name);
                            // Activator needs a public parameterless constructor. If another
                            // helper already holds the same DbType, dbHelper.Add throws;
                            // checkDirDll logs that, while from checkLoadedDll it propagates out
                            // of CheckDlls.
                            IFrDb_Helper o = (IFrDb_Helper)Activator.CreateInstance(ty);    // instanciate
                            FrDbTypeEnum dbm = o.DbType();
                            dbDllTypes.Add(ty.Name, dbm);
                            dbHelper.Add(dbm, o);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Get Dictionary of loaded DbmsHelpers, to be used by SelecList in CntlConfigFrDb
        /// </summary>
        /// <returns></returns>
        public KeyValueList Get_DbmsSelectList()
        {
            // Unknown is always listed first, then one entry per registered helper in dictionary
            // order, each pairing the display name with the enum name.
            KeyValueList check = new KeyValueList();
            check.Add(FrDbType.DbTypeNames[FrDbTypeEnum.Unknown], FrDbTypeEnum.Unknown.ToString());

            foreach (FrDbTypeEnum dm in dbHelper.Keys)
            {
                check.Add(FrDbType.DbTypeNames[dm],dm.ToString());
            }
            return check;
        }

        /// <summary>
        /// Get DbmsHelper instanciate for given DbType
        /// </summary>
        /// <param name="dbType"></param>
        /// <returns></returns>
        public IFrDb_Helper Get_Helper(FrDbTypeEnum dbType)
        {
            // Throws for any type without a registered helper, Unknown included unless a helper
            // for it was registered.
            if (dbHelper.ContainsKey(dbType))
            {
                return dbHelper[dbType];
            }
            else
            {
                throw new Exception("DbType not implemented: " + dbType.ToString());
            }
        }

        public FrDb Create_Db(IConfigFrDb cfg)
        {
            // Unknown gets a plain FrDb without consulting any helper.
            if (cfg.DbType == FrDbTypeEnum.Unknown)
            {
                return new FrDb();
            }
            else
            {
                return Get_Helper(cfg.DbType).Create_FrDb(cfg);
            }
        }

        public MethodResult ConfigCheck(ConfigFrDb cfg)
        {
            // Unknown counts as a valid configuration here instead of reaching a helper.
            if (cfg.DbType == FrDbTypeEnum.Unknown)
            {
                return new MethodResult(true, "Unknown DbType");
            }
            else
            {
                return Get_Helper(cfg.DbType).CheckConfig(cfg);
            }
        }
        public string Get_ConnectionInfo(ConfigFrDb cfg)
        {
            if (cfg.DbType == FrDbTypeEnum.Unknown)
            {
                return "Unknown DbType";
            }
            else
            {
                return Get_Helper(cfg.DbType).Get_ConnectionInfo(cfg);
            }
        }
        public ConfigFrDb Get_ConfigNew(FrDbTypeEnum dbType)
        {
            // For a registered type, returns a fresh config passed through the helper's
            // Fill_Defaults; for Unknown, an empty config whose DbType is Unknown.
            if (dbType == FrDbTypeEnum.Unknown)
            {
                return new ConfigFrDb();
            }
            else
            {
                IFrDb_Helper helper = Get_Helper(dbType);
                ConfigFrDb cfg = new ConfigFrDb();
                helper.Fill_Defaults(cfg);
                return cfg;
            }
        }

        public IConfigProperties Get_ConfigProperties(ConfigFrDb cfg)
        {
            // Null for Unknown, so callers must check before using the result.
            if (cfg.DbType == FrDbTypeEnum.Unknown)
            {
                return null;
            }
            else
            {
                return Get_Helper(cfg.DbType).Get_Properties(cfg);
            }
        }

    }
}
