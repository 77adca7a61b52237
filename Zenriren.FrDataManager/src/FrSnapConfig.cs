/*
 * Settings for snapshot operations, stored as JSON in the snap database: the snap and target
 * database configs, the selected tables and columns, and a list of snapshot records. The
 * constructor sets ConfigSnapDb before Filename, because the Filename setter writes into
 * ConfigSnapDb.Database. Clone builds a fresh default object and copies values onto it.
 */
using Zenriren.Basic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenriren.FrData
{
    /// <summary>
    /// Config für Snap - Operationen, wird als json in der SnapDb gehalten
    /// </summary>
    public class FrSnapConfig
    {

        /// <summary>
        /// Checked by FrSnap's constructor; Create_NewSnapDb sets it to false after the tables are
        /// created.
        /// </summary>
        public bool IsNew { get; set; } // insert/create.. Wird False, wenn Publish und Create erfolgreich vorher durchgeführt ist.
        public string Description { get; set; }
        private string _Filename { get; set; }
        public string Filename
        {
            get
            {
                return _Filename;
            }
            set
            {
                var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

                _Filename = value;
                // Every assignment also sets the snap database file, so ConfigSnapDb must not be
                // null at that point.
                this.ConfigSnapDb.Database = _Filename; // Ist eher "polite" einfach so zu tun..
            }
        }
        public ConfigFrDb ConfigSnapDb { get; set; }
        public ConfigFrDb ConfigTargetDb { get; set; }
        public List<string> SelectedTable { get; set; }
        /// <summary>
        /// Maps a table name to a comma-separated list of column names. CheckConfig keeps primary
        /// keys plus these columns for the table.
        /// </summary>
        public Dictionary<string, string> SelectedColumns { get; set; }

        /// <summary>
        /// One record per snapshot. CheckConfig skips its check as soon as the list holds any
        /// record.
        /// </summary>
        public class Snapshot
        {
            public int Nr { get; set; }
            public DateTime Created { get; set; }
            public double DurationSec { get; set; }
            public int Changes { get; set; }
            public string Descr { get; set; }
            public bool HasError { get; set; }
        }

        public List<Snapshot> Snapshots { get; set; }

        public FrSnapConfig()
        {
            IsNew = true;
            Description = "";
            SelectedTable = new List<string>();
            SelectedColumns = new Dictionary<string, string>();
            Snapshots = new List<Snapshot>();
            // The target defaults to a new MySql config from FrDbmsManager.Rn, and the snap
            // database to SQLite named FrSnap.SnapDbName.
            ConfigTargetDb = FrDbmsManager.Rn.Get_ConfigNew(FrDbTypeEnum.MySql);
            ConfigSnapDb = new ConfigFrDb() { DbType = FrDbTypeEnum.Sqlite, Name = FrSnap.SnapDbName };
            Filename = "";
        }

        public void PublishSnapDb_WECH() // wir nehmen für den akt Config den Snap

        {

            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            logger.Debug("Publish SnapDb in FrSet");

            ExMan ex = new ExMan(false, true, false);

            // Registers ConfigSnapDb in FrSet.Rn: with itself as second argument when the name is
            // already registered, with null when it is not.
            if (FrSet.Rn.Contains(this.ConfigSnapDb.Name))
            {
                FrSet.Rn.Update(ConfigSnapDb, ConfigSnapDb, ex);
            }
            else
            {
                FrSet.Rn.Update(ConfigSnapDb, null, ex);
            }



        }

        /// <summary>
        /// Vollständige Kopie
        /// </summary>
        /// <returns></returns>
        public FrSnapConfig Clone()
        {
            // Starts from a default object, so ConfigSnapDb is the constructor's SQLite config and
            // gets its Database from the Filename assignment below.
            FrSnapConfig ret = new FrSnapConfig();
            ret.IsNew = this.IsNew;
            ret.Filename = this.Filename;
            ret.Description = this.Description;
            ret.ConfigTargetDb = this.ConfigTargetDb.Clone();
            // New lists are made, but list items are not copied: the Snapshot objects are shared
            // with the source, and the strings are immutable anyway.
            ret.SelectedTable = SelectedTable.ToArray().ToList();
            ret.Snapshots = Snapshots.ToArray().ToList();
            // Columns
            foreach (string key in this.SelectedColumns.Keys)
            {
                // Add throws on a duplicate key. The default object starts with an empty
                // dictionary, so every key copied from the source is new.
                ret.SelectedColumns.Add(key, SelectedColumns[key]);
            }

            return ret;

        }




    }
}
