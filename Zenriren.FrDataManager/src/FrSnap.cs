/*
 * Coordinates a snapshot database, a SQLite file published under the fixed name SnapDb, and a
 * target database. Both are published into the shared FrSet.Rn registry from the settings held in
 * FrSnapConfig. Creating a snap database builds the tables config, tab and data. SaveConfig stores
 * the whole settings object as JSON in the baseconfig row of config, and LoadDb reads it back,
 * replaces FrSet.Rn and publishes again. CheckConfig reads each selected target table's structure,
 * filters its columns and stores the result as JSON in tab. The Db and Cfg properties look up
 * FrSet.Rn on every access, so they always reflect what is published at that moment.
 */
using Zenriren.Basic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Zenriren.FrData
{
    /// <summary>
    /// Facade für Snap - Verwaltungen
    /// </summary>

    public class FrSnap
    {
        public FrSnapConfig SnapCfg { get; set; }

        /// <summary>
        /// Fixed registry name. FrSnapConfig's constructor and Create_NewSnapDb both give the snap
        /// database config this name, which is how DbSnap and DbSnapCfg find it.
        /// </summary>
        public static string SnapDbName { get { return "SnapDb"; } }
        /// <summary>
        /// The target is looked up under whatever name its config carries, so renaming
        /// ConfigTargetDb changes which FrSet.Rn entry DbTar reads.
        /// </summary>
        public string TarDbName { get { return SnapCfg.ConfigTargetDb.Name; } }
        public bool IsNew { get { return SnapCfg.IsNew; } }



        public ConfigFrDb DbSnapCfg
        {
            get
            {
                return FrSet.Rn[SnapDbName].Cfg;
            }
        }

        public ConfigFrDb DbTarCfg
        {
            get
            {
                return FrSet.Rn[TarDbName].Cfg;
            }
        }

        /// <summary>
        /// Goes through FrSetDb.Db, so it builds the database lazily if only a config is
        /// registered.
        /// </summary>
        public FrDb DbSnap
        {
            get
            {
                return FrSet.Rn[SnapDbName].Db;
            }
        }

        public FrDb DbTar
        {
            get
            {
                return FrSet.Rn[TarDbName].Db;
            }
        }

        /// <summary>
        /// Starts with a default config whose IsNew is true; nothing is published.
        /// </summary>
        public FrSnap()
        {
            SnapCfg = new FrSnapConfig();
        }

        public FrSnap(FrSnapConfig _cfg)
        {
            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            SnapCfg = _cfg;
            // A config that already passed creation is published at once, so DbSnap and DbTar work
            // straight after construction. A new config waits until Create_NewSnapDb publishes it.
            if (!_cfg.IsNew)
            {
                logger.Debug("New FrSnap - Publish Config");
                Publish_DbToFrSet();
            }
            else
            {
                logger.Debug("New FrSnap - IsNew = true - NO Publish Config");
            }
        }

        public MethodResult LoadDb(string loadFileName)
        {
            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            MethodResult ret = new MethodResult(false);

            try
            {
                // A throwaway SQLite config pointing at the chosen file, used only to read the
                // stored settings. The published snap database comes from the loaded settings
                // instead.
                ConfigFrDb cfg = FrDbmsManager.Rn.Get_ConfigNew(FrDbTypeEnum.Sqlite);
                cfg.Database = loadFileName;

                FrDb db = cfg.Create_FrDb();

                // Returns the connection test result directly when it reports errors, so
                // connection failures keep their own messages.
                ret = db.Test_Connection();
                if (ret.Errors) return ret;

                // Open Main-Table
                FrRow r = db.Get_Table("config").Get_Key("baseconfig");
                // Get_Key hands back a new row when the key is missing, so IsNewRow means the file
                // has no stored settings.
                if (r.IsNewRow)
                {
                    logger.Debug("No Config found !?!");
                    ret.MessageError = "Error in Snap-Db-File: config.baseconfig not found.";
                    return ret;
                }

                // The JSON stored by SaveConfig becomes the current settings.
                FrSnapConfig _cfg = r.Get<string>("json").FromJson<FrSnapConfig>();
                this.SnapCfg = _cfg;

                logger.Debug("Loaded !");
                ret.MessageInfo = "OK";
                // The global registry is replaced by an empty set before publishing, so databases
                // registered earlier are no longer reachable through FrSet.Rn.
                FrSet.Rn = new FrSet();
                Publish_DbToFrSet();
            }
            catch (Exception ex)
            {
                // Any exception, including a malformed JSON value, is returned as an error message
                // instead of being thrown.
                ret.MessageError = ex.PpString();
            }

            return ret;

        }


    /// <summary>
    /// Load / Reload etc. Publish wird von außen aufgerufen und nur transient bereitgestellt
    /// </summary>
    public void Publish_DbToFrSet()
    {

        var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        // The ExMan instance is passed to every Update call in this method.
        ExMan ex = new ExMan(false, true, false);

            logger.Debug("Checking akt SnapDb: " + SnapDbName + " - " + this.SnapCfg.ConfigSnapDb.Database);
            // Three cases for each database: absent means publish with null as second argument;
            // present with a config that Equals reports different means update with the new config
            // as second argument; present and equal means nothing is done.
            if (FrSet.Rn.Contains(SnapDbName))
            {
                if (!FrSet.Rn[SnapDbName].Cfg.Equals(SnapCfg.ConfigSnapDb))
                {
                    logger.Debug("RePublish SnapDb in Memory");
                    FrSet.Rn.Update(SnapCfg.ConfigSnapDb, SnapCfg.ConfigSnapDb, ex);
                }
            }
            else
            {
                logger.Debug("Publish New SnapDb in Memory");
                FrSet.Rn.Update(SnapCfg.ConfigSnapDb, null, ex);
            }

            logger.Debug("Checking akt TargetDb: " + TarDbName + " - " + this.SnapCfg.ConfigTargetDb.Database);
            if (FrSet.Rn.Contains(TarDbName))
            {
                if (!FrSet.Rn[TarDbName].Cfg.Equals(SnapCfg.ConfigTargetDb))
                {
                    logger.Debug("RePublish TargetDb in Memory");
                    FrSet.Rn.Update(SnapCfg.ConfigTargetDb, SnapCfg.ConfigTargetDb, ex);
                }
            }
            else
            {
                logger.Debug("Publish New TargetDb in Memory");
                FrSet.Rn.Update(SnapCfg.ConfigTargetDb, null, ex);
            }
        }

        /// <summary>
        /// newSnapConfig is filled with a fresh SQLite config before the checks, so callers receive
        /// a config even on failure. Name and file are only set on it when the checks pass.
        /// </summary>
        public MethodResult Create_NewSnapDb(string targetFileName, out ConfigFrDb newSnapConfig)
        {

            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            newSnapConfig = FrDbmsManager.Rn.Get_ConfigNew(FrDbTypeEnum.Sqlite);

            MethodResult ret = new MethodResult(false);

            logger.Debug("Start Create SnapDb:" + targetFileName);

            // An empty file name and an existing file both stop before anything is created, so an
            // existing snap file is never overwritten here.
            if (string.IsNullOrEmpty(targetFileName))
            {
                ret.MessageError = "Snap-Db-Filename not configured";
                return ret;
            }
            if (File.Exists(targetFileName))
            {
                ret.MessageError = "Snap-Db-File already exists";
                return ret;
            }

            newSnapConfig.Name = SnapDbName;
            newSnapConfig.Database = targetFileName;
            // The settings point at the new file before the database exists, so after a later
            // failure SnapCfg already refers to that file.
            this.SnapCfg.ConfigSnapDb = newSnapConfig;
            FrDb newSnapDb = newSnapConfig.Create_FrDb();



            logger.Debug("SnapDb, Create Tabel To: " + newSnapDb.Get_DatabaseName());

            // Create Empty Snap-Db
            try
            {
                int i = newSnapDb.Exe_CreateDatabase();
                // A result of 0 from Exe_CreateDatabase counts as failure.
                if (i == 0)
                {
                    ret.MessageError = "Snap-Db Create Error.";
                    return ret;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.PpString());
                ret.MessageError = "Snap-Db Create Error: " + ex.PpString();
                return ret;
            }


            // Create Table simple
            logger.Debug("Creating Table 'config'");
            // config stores the settings JSON under the key id, and SaveConfig and LoadDb use the
            // single row "baseconfig".
            FrTabstruc tabstruc = newSnapDb.New_Tabstruc("config");
            tabstruc.Creator_AddColumn(new FrColumn("id", typeof(string)) { AllowDBNull = false, MaxLength = 10, IsPrimary = true });
            tabstruc.Creator_AddColumn(new FrColumn("json", typeof(string)) { AllowDBNull = true, MaxLength = 10000 });
            tabstruc.Creator_Finalize();
            newSnapDb.Exe_CreateTable(tabstruc);

            logger.Debug("Creating Table 'tab'");
            // tab holds one filtered table structure as JSON per table name; CheckConfig fills it.
            tabstruc = newSnapDb.New_Tabstruc("tab");
            tabstruc.Creator_AddColumn(new FrColumn("tablename", typeof(string)) { AllowDBNull = false, MaxLength = 200, IsPrimary = true });
            tabstruc.Creator_AddColumn(new FrColumn("tablestruc", typeof(string)) { MaxLength = 0 }); // 0 = MAX
            tabstruc.Creator_Finalize();
            newSnapDb.Exe_CreateTable(tabstruc);

            logger.Debug("Creating Table 'data'");
            // data has a composite primary key of table name, row key and validfrom, so the same
            // row can appear once for each validfrom value.
            tabstruc = newSnapDb.New_Tabstruc("data");
            tabstruc.Creator_AddColumn(new FrColumn("tablename", typeof(string)) { AllowDBNull = false, MaxLength = 200, IsPrimary = true });
            tabstruc.Creator_AddColumn(new FrColumn("pk", typeof(string)) { AllowDBNull = false, MaxLength = 800, IsPrimary = true });
            tabstruc.Creator_AddColumn(new FrColumn("validfrom", typeof(int)) { AllowDBNull = false, IsPrimary = true });
            tabstruc.Creator_AddColumn(new FrColumn("validuntil", typeof(int)) { AllowDBNull = true });
            tabstruc.Creator_AddColumn(new FrColumn("data", typeof(string)) { AllowDBNull = true, MaxLength = 0 }); // 0 = MAX
            tabstruc.Creator_Finalize();
            newSnapDb.Exe_CreateTable(tabstruc);

            // IsNew is cleared only after all three tables were created. Table creation errors are
            // not caught here and reach the caller.
            SnapCfg.IsNew = false;

            // Publishes the new snap database and the target, so DbSnap and DbTar resolve after
            // this call.
            Publish_DbToFrSet();

            return ret;

        }


        public MethodResult SaveConfig()
        {

            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            MethodResult ret = new MethodResult(false);
            try
            {
                logger.Debug("Save Config to SnapDb: " + DbSnap.Get_DatabaseName());

                logger.Debug("Save Config to SnapFile: " + SnapCfg.ConfigSnapDb.Database);

                // Upsert: Get_Key returns the existing row or a new one, and only a new row needs
                // its key set.
                FrRow r = DbSnap.Get_Table("config").Get_Key("baseconfig");
                if (r.IsNewRow)
                {
                    r.Set("id", "baseconfig");
                }

                // The whole settings object is serialised, including snapshots and the selected
                // tables and columns.
                string json = SnapCfg.ToJson();
                logger.Debug("Saving Json: " + json);

                r.Set("json", json);


                int aff = 0;

                // IsNewRow is tested again after the Set calls, so setting values does not change
                // whether an insert or an update is sent.
                if (r.IsNewRow)
                {
                    aff = DbSnap.QueryBuilder.Insert(r).Exe_NonQuery();
                }
                else
                {
                    aff = DbSnap.QueryBuilder.Update(r).Exe_NonQuery();

                }
                // The affected row count is only logged, and a count of 0 is still reported as
                // saved.
                logger.Debug("Save - Aff: " + aff);
                ret.MessageInfo = "Config Saved.";
            }
            catch (Exception ex)
            {
                ret.MessageError = ex.PpString();
            }

            return ret;
        }





        /// <summary>
        /// Checkt die Config in der DataDb
        /// Computet für jede Tabelle die Tabstruc
        /// </summary>
        public bool CheckConfig(out List<string> Msg)
        {

            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            bool _o = true;
            Msg = new List<string>();

            // Once snapshots exist the stored structures are left alone: the method returns true
            // and Msg stays empty.
            if ((SnapCfg.Snapshots != null) && (SnapCfg.Snapshots.Count > 0))
            {
                logger.Debug("Snaps existing - skip Check!");
                return _o;
            }

            try
            {
                FrRow r;
                DateTime start = DateTime.Now;

                // Dropen aller Shadowtables
                DbSnap.Exe_TruncateTable("tab");

                List<string> tablist = new List<string>();

                logger.Debug("------------ START CHECK CONFIG:");
                foreach (string tname in SnapCfg.SelectedTable)
                {
                    logger.DebugFormat("Table Check: {0} ", tname);

                    FrTable t = DbTar.Get_Table(tname);

                    // Tables without a primary key are reported and left out of the new
                    // SelectedTable list.
                    if (t.Tabstruc.PrimaryKeyCount == 0)
                    {
                        Msg.Add(string.Format("Table '{0}' has no PrimaryKey, dropped.", tname));
                    }
                    else
                    {

                        // Read minimal 1 dataset to get the real types from the fucking designed drivers like the super designd sqlite
                        // und a couple of other or self made imported drivers ... whatfor?!?!?
                        try
                        {
                            logger.Debug("Base Select first Row");
                            FrQuery q = t.Get_BaseSqlSelect();
                            // One row is enough to resolve the column types before the structure
                            // is read below.
                            q.TopCount = 1;
                            q.Exe_QueryTable();
                        }
                        catch (Exception ex)
                        {
                            Msg.Add(string.Format("Table '{0}' read error: {1}.", tname, ex.PpString()));
                            logger.Error(ex.PpString());
                            // A table that cannot be read is reported and also left out of the new
                            // selection.
                            continue; // cont with next table
                        }

                        FrTabstruc ct = DbTar.New_Tabstruc(tname);
                        // remove unsupported columns
                        List<FrColumn> newcols = new List<FrColumn>();

                        List<string> selectedCols = null;

                        if (this.SnapCfg.SelectedColumns.ContainsKey(tname))
                        {
                            // The list is split on commas without trimming, so names have to match
                            // the column names exactly, spaces included.
                            selectedCols = this.SnapCfg.SelectedColumns[tname].Split(',').ToList();
                        }

                        foreach (FrColumn fc in t.Tabstruc.Columns)
                        {

                            // Columns whose type maps to UnknownType are left out and reported,
                            // even when they are selected.
                            if (fc.DataType() == typeof(UnknownType))
                            {
                                Msg.Add(string.Format("Column {0}.{1} Type:{2} is unsupported - will be ignored.", tname, fc.ColumnName, fc.OriginalDataTypeName));
                                continue;
                            }

                            // keep this column?
                            bool include = true;

                            // Primary key columns are always kept. Other columns are filtered only
                            // when the table has an entry in SelectedColumns. Example: the entry
                            // "name,ort" on columns id (key), name, ort, plz keeps id, name and
                            // ort.
                            if ((selectedCols != null) && (!fc.IsPrimary) && (!selectedCols.Contains(fc.ColumnName)))
                            {
                                include = false;
                            }

                            if (include) newcols.Add(fc);

                        }
                        ct.Columns = newcols.ToArray();
                        // Must run after Columns is replaced so the structure matches the filtered
                        // columns before it is serialised.
                        ct.InitalizeAfterColumnSettings();
                        // The row comes from the tab table's structure, which Create_NewSnapDb
                        // gave the columns tablename and tablestruc.
                        r = DbSnap.Get_Table("tab").Tabstruc.New_Row();
                        r["tablename"] = tname;
                        r["tablestruc"] = ct.ToJson();
                        DbSnap.QueryBuilder.Insert(r).Exe_NonQuery();

                        logger.DebugFormat("Table {0}, Structure stored done.", tname);

                        tablist.Add(tname);
                    }
                }

                // Keeps only the tables whose structure was stored, so tables dropped above also
                // leave the settings. After an outer exception this line is skipped and the old
                // selection stays.
                this.SnapCfg.SelectedTable = tablist;

            }
            catch (Exception ex)
            {
                logger.Error(ex.PpString());
                Msg.Add(ex.PpString());
                // Only an outer exception makes the result false. Tables that were skipped add
                // messages but the result stays true.
                _o = false;
            }

            return _o;

        }




    }
}
