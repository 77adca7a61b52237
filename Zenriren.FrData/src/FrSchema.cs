/*
 * Reads the tables and views of a database, with their columns, from its schema metadata at
 * construction, and then answers lookups by table name. The constructor opens a connection from
 * FrDb and converts the provider's Tables and Columns schema DataTables into FrResult rows. It
 * wraps those rows as FrSchemaTable and FrSchemaColumn and attaches each column to its table by
 * full name. Lookups go through tableSchemas, and Tables is a name array built from it on first
 * use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using Zenriren.Basic;
using System.Reflection;
using log4net;

namespace Zenriren.FrData {
    public class FrSchema {
        private FrDb db { get; set; }
        public FrDb Db() {
            return db;
        }
        public void Db(FrDb db){
            this.db = db;
        }

        /// <summary>
        /// Any failure is logged and swallowed, so a constructed schema may hold an empty or partly
        /// filled table list.
        /// </summary>
        public FrSchema(FrDb _Db) {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            StopWatch sw = new StopWatch();

            this.db = _Db;
            try {
                log.Debug("Reading Schema for:" + this.db.Name);
                this.tableSchemas = new List<FrSchemaTable>();
                using (DbConnection con = this.db.Connection()) {
                    con.Open();

                    //Get Tables
                    log.Debug("Start reading tables: " + sw.ToString());
                    DataTable dt = con.GetSchema("Tables");
                    FrResult res = this.db.ToFrData(dt);
                    for (int i = 0; i < res.Rows.Count; i++) {
                        try {
                            FrSchemaTable t = new FrSchemaTable(res.Rows[i]);
                            bool tableOk = false;

                            // Only rows whose type is table, base table or view, ignoring case,
                            // are kept. A row that fails is logged without stopping the loop.
                            if (t.TableType.Equals("table", StringComparison.CurrentCultureIgnoreCase)) tableOk = true;
                            if (t.TableType.Equals("base table", StringComparison.CurrentCultureIgnoreCase)) tableOk = true;
                            else if (t.TableType.Equals("view", StringComparison.CurrentCultureIgnoreCase)) tableOk = true;
                            if (tableOk) {
                                this.tableSchemas.Add(t);
                            }
                        } catch (Exception ex) {
                            log.Error(Func.GetExceptionText(ex, true));
                        }
                    }
                    //All tables loaded !!!

                    log.Debug("Start reading Cols: " + sw.ToString());
                    DataTable dt2 = con.GetSchema("Columns");
                    FrResult res2 = this.db.ToFrData(dt2);
                    // Placeholder with no FullName, so the first kept column always triggers a
                    // Find. After that, Find reruns only when the table changes.
                    FrSchemaTable lastTabSchema = new FrSchemaTable();
                    for (int i = 0; i < res2.Count; i++) {
                        FrSchemaColumn col = new FrSchemaColumn(res2.Rows[i]);

                        // Tables are matched on their full name, which carries the schema prefix
                        // just like FullTableName when schema names are enabled.
                        if (!this.tableSchemas.Exists(t => t.FullName == col.FullTableName())) {
                            continue;
                        }

                        if (col.FullTableName() != lastTabSchema.FullName) {
                            lastTabSchema = this.tableSchemas.Find(t => t.FullName == col.FullTableName());
                        }

                        lastTabSchema.Columns.Add(col); //append column to table
                    }

                    log.Debug("Cols, done ... start sorting");
                    // Tables are ordered by FullName through FrSchemaTable.CompareTo, then each
                    // table's columns by their own ordering.
                    this.tableSchemas.Sort();
                    foreach (FrSchemaTable tab in this.tableSchemas) {
                        tab.Columns.Sort();
                    }
                }
            } catch (Exception ex) {
                log.Error(NetBaseObjects.PpString(ex));
            }
            log.Debug("Done ..." + sw.ToString());
        }

        public List<FrSchemaTable> tableSchemas { get; set; }

        /// <summary>
        /// Matches the bare TableName while ignoring case, not FullName. With schema names on,
        /// tables of the same name in different schemas return the first one after sorting. Returns
        /// -1 when nothing matches or the list is null.
        /// </summary>
        public int IndexOf(string tableName) {
            if (this.tableSchemas == null) return -1;
            for (int i = 0; i < this.tableSchemas.Count; i++) {
                if (this.tableSchemas[i].TableName.Equals(tableName, StringComparison.CurrentCultureIgnoreCase)) return i;
            }
            return -1;
        }

        public FrSchemaTable this[string tableName] {
            get {
                // An unknown name gives -1 here, which makes the list indexer throw
                // ArgumentOutOfRangeException.
                return this.tableSchemas[this.IndexOf(tableName)];
            }
        }
        /// <summary>
        /// dasselbe als this[string]
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public FrSchemaTable Get(string tableName) {
            return this.tableSchemas[this.IndexOf(tableName)];
        }

        /// <summary>
        /// true, falls die Datenbank eine Tabelle hat, mit diesem Namen
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool Contains(string tableName) {
            // Uses a case-sensitive array Contains, unlike IndexOf, so this can be false for a
            // name the indexer finds.
            return this.Tables.Contains(tableName);
        }

        private string[] _tables { get; set; }
        public string[] Tables {
            get {
                // Built once and kept, so later changes to tableSchemas do not show here.
                if (this._tables == null) {
                    this._tables = this.tableSchemas.Select(t => t.TableName).ToArray();
                }
                return this._tables;
            }
        }
    }
}
