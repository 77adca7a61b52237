/*
 * Holds configuration objects for database connections, tables, queries and syncs, and routes
 * database-specific work to per-DBMS helpers. ConfigFrPackage collects items through Add, which
 * sorts them by runtime type into one list per kind. Add unwraps the ConfigFrTable, ConfigFrQuery
 * and ConfigFrSync wrappers into the object they carry. ConfigFrDb stores connection settings and
 * forwards checking, connection info, property editing and database creation to FrDbmsManager.Rn,
 * which picks a helper by DbType. The ObjectType, ObjectSubType and Version properties of these
 * classes are computed and ignore assignments, except ObjectSubType on ConfigFrDb.
 */
using System;
using Zenriren.Basic;
using System.Collections.Generic;

namespace Zenriren.FrData
{
    /// <summary>
    /// Package with tables & queries with references
    /// </summary>
    public class ConfigFrPackage : ConfigBase, IConfig
    {
        /// <summary>
        /// Reports the declaring class name through reflection; the empty setter discards any
        /// assigned value.
        /// </summary>
        public string ObjectType
        {
            get
            {
                return System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
            }
            set { }
        }
        /// <summary>
        /// Returns the same class name as ObjectType, not a separate sub-type.
        /// </summary>
        public string ObjectSubType
        {
            get
            {
                return System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
            }
            set { }
        }
        /// <summary>
        /// Fixed at "1"; assigning to it has no effect.
        /// </summary>
        public string Version
        {
            get
            {
                return "1";
            }
            set { }
        }

        public string Name { get; set; }
        /// <summary>
        /// Number of items accepted by Add across all four lists; both constructors start it at
        /// zero.
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// These lists stay null until Add receives the first item of their kind, so code reading
        /// them directly must allow for null.
        /// </summary>
        public List<ConfigFrDb> frDb { get; set; }
        public List<FrTable> frTable { get; set; }
        public List<FrQuery> frQuery { get; set; }
        public List<FrSync> frSync { get; set; }

        public ConfigFrPackage()
        {
            Count = 0;
        }
        public ConfigFrPackage(string _Name)
        {
            Name = _Name;
            Count = 0;
        }

        /// <summary>
        /// Dispatches on the runtime type of obj: each recognised type lazily creates its list,
        /// appends, increments Count and returns at once, so only one branch runs per call. Wrapper
        /// configs contribute only their inner object, e.g. Add(new ConfigFrTable(t)) puts t into
        /// frTable and the wrapper itself is not kept. Any other type throws; a null obj matches no
        /// branch and fails on obj.GetType() with a NullReferenceException.
        /// </summary>
        public void Add(object obj)
        {
            log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            if (obj is ConfigFrDb)
            {
                if (frDb == null)
                    frDb = new List<ConfigFrDb>();
                frDb.Add((ConfigFrDb)obj);
                Count++;
                return;
            }

            if (obj is FrTable)
            {
                if (frTable == null)
                    frTable = new List<FrTable>();
                frTable.Add((FrTable)obj);
                Count++;
                return;
            }
            if (obj is ConfigFrTable)
            {
                if (frTable == null)
                    frTable = new List<FrTable>();
                frTable.Add(((ConfigFrTable)obj).table);
                Count++;
                return;
            }

            if (obj is FrQuery)
            {
                if (frQuery == null)
                    frQuery = new List<FrQuery>();
                frQuery.Add((FrQuery)obj);
                Count++;
                return;
            }
            if (obj is ConfigFrQuery)
            {
                if (frQuery == null)
                    frQuery = new List<FrQuery>();
                frQuery.Add(((ConfigFrQuery)obj).query);
                Count++;
                return;
            }

            if (obj is FrSync)
            {
                if (frSync == null)
                    frSync = new List<FrSync>();
                frSync.Add((FrSync)obj);
                Count++;
                return;
            }
            if (obj is ConfigFrSync)
            {
                if (frSync == null)
                    frSync = new List<FrSync>();
                frSync.Add(((ConfigFrSync)obj).frSync);
                Count++;
                return;
            }
            // else:
            throw new Exception("Unknown Type: "+obj.GetType().Name );
        }


        /// <summary>
        /// Returns a new list, empty when no database was added, so callers can iterate without a
        /// null check, and adding to or removing from the returned list leaves frDb unchanged.
        /// </summary>
        public List<ConfigFrDb> Get_ConfigFrDb()
        {
            List<ConfigFrDb> res = new List<ConfigFrDb>();

            if (frDb != null)
            {
                res.AddRange(frDb);
            }

            return res;
        }
    }


    /// <summary>
    /// Database Config
    /// </summary>
    public class ConfigFrDb : ConfigBase, IConfig, IConfigFrDb
    {
        /// <summary>
        /// Database connection settings; behaviour that depends on the DBMS is delegated through
        /// FrDbmsManager.Rn based on DbType.
        /// </summary>
        public string ObjectType
        {
            get
            {
                return System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
            }
            set { }
        }
        /// <summary>
        /// Unlike the other config classes, ObjectSubType here is a plain stored property.
        /// </summary>
        public string ObjectSubType { get; set; }
        public string Version
        {
            get
            {
                return "1";
            }
            set { }
        }

        #region properties

        private string _name { get; set; }
        /// <summary>
        /// Databasename; store removes all not allowed characters
        /// </summary>
        public string Name { get { return _name; } set { _name = Zenriren.Basic.Func.StrClean(value); } }
        public string Description { get; set; }
        /// <summary>
        /// Guid.Empty marks an identifier that has not been assigned yet.
        /// </summary>
        private Guid _id { get; set; }
        /// <summary>
        /// Generates the identifier lazily: the first call on an unset instance creates a new Guid
        /// and stores it, so later calls return the same value. Reading the identifier can
        /// therefore change state.
        /// </summary>
        public Guid Id()
        {
            if (_id == System.Guid.Empty)
                _id = Guid.NewGuid();
            return _id;
        }
        /// <summary>
        /// Overwrites the identifier; passing Guid.Empty makes the next Id() call generate a fresh
        /// one.
        /// </summary>
        public void Id(Guid id)
        {
            _id = id;
        }
        /// <summary>
        /// Type of DBMS
        /// </summary>
        public FrDbTypeEnum DbType { get; set; }
        /// <summary>
        /// Connectionstring
        /// </summary>
        public string ConnectionString { get; set; }
        /// <summary>
        /// DBMS Server
        /// </summary>
        public string Server { get; set; }
        /// <summary>
        /// Database on server
        /// </summary>
        public string Database { get; set; }
        /// <summary>
        /// WindowsSecurity for Credentials
        /// </summary>
        public bool IntegradedSecurity { get; set; }
        /// <summary>
        /// Databaseuser
        /// </summary>
        public string User { get; set; }
        /// <summary>
        /// Password Databaseuser
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// used CharacterSet, eg. for mySql
        /// </summary>
        public string CharSet { get; set; }
        /// <summary>
        /// Port to server
        /// </summary>
        public string Port { get; set; }
        /// <summary>
        /// Sepeartor between columns (for csv)
        /// </summary>
        public char SeparatorColumns { get; set; }
        /// <summary>
        /// Sepeartor around strings (for csv)
        /// </summary>
        public char SeparatorString { get; set; }
        /// <summary>
        /// Use detailed split to check the separators
        /// </summary>
        public bool UseDetailedSplit { get; set; }
        /// <summary>
        /// trim spaces from string?
        /// </summary>
        public bool AutoTrim { get; set; }
        /// <summary>
        /// Dll for odbc dbms
        /// </summary>
        public string OdbcTyp { get; set; }

        #endregion

        public ConfigFrDb()
        {
            // Unknown makes FrDbmsManager take its built-in paths instead of looking up a helper,
            // except in Get_FrDbHelper.
            DbType = FrDbTypeEnum.Unknown;
        }
        public ConfigFrDb(string dbTypeName)
        {
            // Builds a preset for a DBMS given by name: the name is mapped to a FrDbTypeEnum,
            // FrDbmsManager creates a new config passed through that helper's defaults, and its
            // properties are copied onto this instance. For any type other than Unknown this
            // throws if no helper is registered.
            Func.ObjectCopyProperties(FrDbmsManager.Rn.Get_ConfigNew(FrDbType.GetTypeByName(dbTypeName)), this);
        }

        public virtual string Get_DbmsName()
        {
            // Looks up the display name for DbType in FrDbType.DbTypeNames.
            return FrDbType.DbTypeNames[DbType];
        }

        /// <summary>
        /// Copies this instance's properties onto a fresh ConfigFrDb and returns it.
        /// </summary>
        public ConfigFrDb Clone()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            ConfigFrDb r = new ConfigFrDb();
            log.Debug("New Instance of cfg: " + r.GetType().Name);
            Func.ObjectCopyProperties(this, r);
            return r;
        }

        public bool Equals(ConfigFrDb other)
        {
            // Equality is decided by comparing properties, not by reference.
            return Func.ObjectEqualProperties(this, other);
        }

        /// <summary>
        /// Unknown DbType yields a successful result with the text "Unknown DbType"; other types go
        /// to their helper's CheckConfig.
        /// </summary>
        public override MethodResult CheckConfig()
        {
            return FrDbmsManager.Rn.ConfigCheck(this);
        }
        public string Get_ConnectionInfo()
        {
            return FrDbmsManager.Rn.Get_ConnectionInfo(this);
        }
        /// <summary>
        /// Returns null when DbType is Unknown, so callers editing properties must handle that.
        /// </summary>
        public override IConfigProperties GetProperties()
        {
            return FrDbmsManager.Rn.Get_ConfigProperties(this);
        }
        public override void SetProperties(IConfigProperties confProp)
        {
            // The properties object writes its values back into this config.
            confProp.ToConfig(this);
        }
        /// <summary>
        /// For Unknown this returns a plain FrDb; otherwise the registered helper builds the
        /// DBMS-specific instance.
        /// </summary>
        public FrDb Create_FrDb()
        {
            return FrDbmsManager.Rn.Create_Db(this);
        }
        public IFrDb_Helper Get_FrDbHelper()
        {
            // Unlike the members above, this has no Unknown shortcut and throws when no helper is
            // registered for DbType.
            return FrDbmsManager.Rn.Get_Helper(DbType);
        }
    }

    /// <summary>
    /// Query Config
    /// </summary>
    public class ConfigFrQuery : ConfigBase, IConfig
    {
        public string ObjectType
        {
            get
            {
                return System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
            }
            set { }
        }
        public string ObjectSubType
        {
            get
            {
                return System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
            }
            set { }
        }
        public string Version
        {
            get
            {
                return "1";
            }
            set { }
        }
        /// <summary>
        /// Wrapped query; ConfigFrPackage.Add stores only this object in its frQuery list.
        /// </summary>
        public FrQuery query { get; set; }
        public ConfigFrQuery()
        {
        }
        public ConfigFrQuery(FrQuery qry)
        {
            query = qry;
        }
    }

    /// <summary>
    /// Sync Config
    /// </summary>
    public class ConfigFrSync : ConfigBase, IConfig
    {
        public string ObjectType
        {
            get
            {
                return System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
            }
            set { }
        }
        public string ObjectSubType
        {
            get
            {
                return System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
            }
            set { }
        }
        public string Version
        {
            get
            {
                return "1";
            }
            set { }
        }

        /// <summary>
        /// Wrapped sync; ConfigFrPackage.Add stores only this object in its frSync list.
        /// </summary>
        public FrSync frSync { get; set; }
        public ConfigFrSync()
        {
        }
        public ConfigFrSync(FrSync sync)
        {
            frSync = sync;
        }
    }

    /// <summary>
    /// Table Config
    /// </summary>
    public class ConfigFrTable : ConfigBase, IConfig
    {
        public string ObjectType
        {
            get
            {
                return System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
            }
            set { }
        }
        public string ObjectSubType
        {
            get
            {
                return System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
            }
            set { }
        }
        public string Version
        {
            get
            {
                return "1";
            }
            set { }
        }

        /// <summary>
        /// Wrapped table; ConfigFrPackage.Add stores only this object in its frTable list.
        /// </summary>
        public FrTable table { get; set; }
        public ConfigFrTable()
        {
        }
        public ConfigFrTable(FrTable tab)
        {
            table = tab;
        }
    }
}
