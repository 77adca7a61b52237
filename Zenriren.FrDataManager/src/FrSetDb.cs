/*
 * Holds one named database entry of an FrSet: its config, the FrDb built from that config, and the
 * tables and queries registered under their names. Setting Cfg rebuilds the database through
 * FrDbmsManager.Rn and pushes it into every registered table and query. Reading Db builds the
 * database lazily when a config exists but no database does. Tables and queries added later
 * receive the current database in Add, and a query is frozen each time it gets a database. Helpers
 * return the registered names sorted and generate names not yet in use.
 */
using Zenriren.Basic;
using Zenriren.FrData;
using System;

namespace Zenriren.FrData
{
    /// <summary>
    /// Datenbank und alle ihren TAbellen und Queries
    /// </summary>
    public class FrSetDb
    {

        /// <summary>
        /// Back reference to the owning set, assigned by both constructors; this class does not
        /// read it.
        /// </summary>
        public FrSet parentSet { get; set; }
        private string _Name { get; set; }
        /// <summary>
        /// With a config present the config's name wins and _Name is ignored; without one, a null
        /// _Name is turned into an empty string, so the getter never returns null.
        /// </summary>
        public string Name { get { if (_cfg == null) { if (string.IsNullOrEmpty(_Name)) _Name = ""; return _Name; } else return _cfg.Name; } set { _Name = value; } }

        /// <summary>
        /// Counts the config and the database as one item each, plus every table and query.
        /// Example: config and database set, 3 tables, 2 queries gives 7. Reading Db here can build
        /// the database lazily as a side effect.
        /// </summary>
        public int Count
        {
            get
            {
                int ret = 0;
                if (Cfg != null) ret++;
                if (Db != null) ret++;
                ret = ret + Table.Count;
                ret = ret + Query.Count;
                return ret;
            }
        }

        /// <summary>
        /// Assigning Cfg runs its setter, which builds the database right away. The Table and Query
        /// fields are initialised before this body runs, so the child update finds empty
        /// dictionaries instead of null.
        /// </summary>
        public FrSetDb(ConfigFrDb __cfg, FrSet _parentSet)
        {
            this.Cfg = __cfg;
            this.parentSet = _parentSet;
        }

        /// <summary>
        /// Name-only entry: no config and no database, so Db stays null until a config or a
        /// database is assigned.
        /// </summary>
        public FrSetDb(string _name, FrSet _parentSet)
        {
            this.Name = _name;
            this.parentSet = _parentSet;
        }

        private ConfigFrDb _cfg { get; set; }
        /// <summary>
        /// Replacing the config always discards the old database and builds a new one from the new
        /// config. Assigning through the Db setter, not the field, pushes the new database into all
        /// tables and queries.
        /// </summary>
        public ConfigFrDb Cfg
        {
            get { return _cfg; }
            set
            {
                var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                logger.Debug("Neue Config wird gesetzt, DB gelöscht!");
                _cfg = value;
                _db = null;
                this.Db = FrDbmsManager.Rn.Create_Db(_cfg);
            }
        }

        private FrDb _db { get; set; }

        bool dolog = true;
        /// <summary>
        /// Lock object that serialises the child updates in SetDbInAllChilds.
        /// </summary>
        object lockdown = new object();


        /// <summary>
        /// Bei Abfrage: Wenn Cfg gefüllt und DB NULL, erstellen wir die DB und setzen sie an alle Childs
        /// </summary>
        public FrDb Db
        {
            get
            {
                // Builds only when a config exists. Without one a null database is returned and
                // nothing is created.
                if ((_db == null) && (Cfg != null))
                {
                    _db = FrDbmsManager.Rn.Create_Db(_cfg);
                    SetDbInAllChilds();
                }
                return _db;
            }
            set
            {
                // An assigned database, null included, replaces the current one and is pushed to
                // the children. SetDbInAllChilds returns early on null, so children keep their old
                // database in that case.
                _db = value;
                SetDbInAllChilds();
            }
        }

        /// <summary>
        /// Afterburner
        /// </summary>
        public void SetDbInAllChilds()
        {
            lock (lockdown)
            {

                var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

                // Nothing to distribute yet. This happens, for example, when Db is set to null or
                // the entry was built from a name only.
                if (_db == null)
                {
                    logger.Warn("Kein Childupdate, weil keine Db-Instanz vorhanden!");
                    return;
                }

                foreach (string key in Table.Keys)
                {
                    logger.Debug("Updateing DB in Table:" + key);
                    Table[key].Db(_db);
                }
                foreach (string key in Query.Keys)
                {
                    logger.Debug("Updateing DB in Query:" + key);
                    Query[key].Db(_db);
                    // Each query is frozen after it receives the new database, in the same way Add
                    // handles queries.
                    Query[key].FreezeState();
                }

            }
        }

        /// <summary>
        /// Registered tables keyed by table name. Add uses the object's own Name as the key.
        /// </summary>
        public SafeStringDictionary<FrTable> Table = new SafeStringDictionary<FrTable>();
        public SafeStringDictionary<FrQuery> Query = new SafeStringDictionary<FrQuery>();

        /// <summary>
        /// Dispatches on the runtime type. A table gets the current database and is stored under
        /// its Name. A query also gets the database and is then frozen before it is stored. Reading
        /// Db here can build the database lazily. The result comes from the dictionary's Add, and
        /// any other object type returns false without being stored.
        /// </summary>
        public bool Add(object _TableOrQuery, bool ReplaceExisting)
        {

            if (_TableOrQuery is FrTable)
            {
                FrTable _table = (FrTable)_TableOrQuery;
                if (Db != null) _table.Db(Db);
                return Table.Add(_table.Name, _table, ReplaceExisting);
            }


            if (_TableOrQuery is FrQuery)
            {
                FrQuery _query = (FrQuery)_TableOrQuery;
                if (Db != null) _query.Db(Db);
                _query.FreezeState();
                return Query.Add(_query.Name, _query, ReplaceExisting);
            }


            return false;
        }

        /// <summary>
        /// Always replaces an existing entry of the same name, and the success flag is discarded.
        /// </summary>
        public void Add(object _TableOrQuery)
        {
            this.Add(_TableOrQuery, true);
        }

        /// <summary>
        /// Indexes tables only; queries are reached through the Query dictionary.
        /// </summary>
        public FrTable this[string _tableName]
        {
            get
            {
                return Table[_tableName];
            }
        }




        /// <summary>
        /// Liste der vorhanden Tabellennamen
        /// </summary>
        /// <returns></returns>
        public KeyValueList Table_GetList()
        {
            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            // Key and value of each pair are both the table name, and the list is sorted before it
            // is returned.
            KeyValueList ret = new KeyValueList();
            foreach (string key in Table.Keys)
            {
                ret.Add(key, key);
            }
            ret.Sort();

            return ret;
        }

        /// <summary>
        /// Freien unbenutzten Tabellenname generieren
        /// </summary>
        /// <param name="tabname"></param>
        /// <returns></returns>
        public string Table_GetFreeName(string tabname)
        {

            // The counter starts at 1, so the bare name is never returned even when it is free.
            // Example: with "Kunde1" and "Kunde2" taken, "Kunde" gives "Kunde3".
            int i = 1;
            bool ok = true;

            string newname = "";

            while (ok)
            {
                // The post-increment makes each pass test the next number. The loop ends at the
                // first name ContainsKey reports as absent.
                newname = tabname + (i++);
                ok = Table.ContainsKey(newname);
            }

            return newname;
        }


        /// <summary>
        /// Liste der vorhanden Querynamen
        /// </summary>
        /// <returns></returns>
        public KeyValueList Query_GetList()
        {
            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            KeyValueList ret = new KeyValueList();
            foreach (string key in Query.Keys)
            {
                ret.Add(key, key);
            }
            ret.Sort();

            return ret;
        }

        /// <summary>
        /// Freien unbenutzten Querynamen generieren
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string Query_GetFreeName(string name)
        {

            // Same numbering scheme as Table_GetFreeName, checked against the query names.
            // Example: "q" with only "q1" taken gives "q2".
            int i = 1;
            bool ok = true;

            string newname = "";

            while (ok)
            {
                newname = name + (i++);
                ok = Query.ContainsKey(newname);
            }

            return newname;
        }


    }
}
