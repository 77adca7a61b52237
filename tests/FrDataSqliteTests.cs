/*
 * Exercises the FrData layer on SQLite database files made fresh for each test in new folders.
 * NewDb creates the database and a "kunden" table with a Guid key, a name, a long and a date
 * column through FrDbmsManager, and Insert adds rows through the query builder. The tests then
 * cover reading and querying rows, the cache, batched reading, driver lookup, the SQLite column
 * definitions, saving and loading FrSet definitions, snapshot comparison through an extra
 * registered driver, and a data grid that writes edits back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Zenriren.Basic;
using Zenriren.FrData;

namespace DokMan.Tests
{
    /// <summary>
    /// The data layer on SQLite files, with the driver found as the program finds it.
    /// </summary>
    public class FrDataSqliteTests
    {
        /// <summary>
        /// A new SQLite database through the plug-in manager, with a table "kunden".
        /// </summary>
        internal static FrDb NewDb(string name, out FrTabstruc kunden)
        {
            // CheckDlls runs first, so the SQLite helper is registered before Get_ConfigNew asks
            // for it.
            FrDbmsManager.Rn.CheckDlls();
            ConfigFrDb cfg = FrDbmsManager.Rn.Get_ConfigNew(FrDbTypeEnum.Sqlite);
            cfg.Name = name;
            cfg.Database = Path.Combine(TestDir.Create(), name + ".db");
            FrDb db = cfg.Create_FrDb();
            Assert.Equal(1, db.Exe_CreateDatabase());

            kunden = db.New_Tabstruc("kunden");
            // The Guid key becomes VARCHAR(36) NOT NULL in SQLite (see L17); the name column gets
            // a length of 100.
            kunden.Creator_AddColumn(new FrColumnSqLite("kundenid", typeof(Guid)) { IsPrimary = true });
            kunden.Creator_AddColumn(new FrColumnSqLite("name", 100));
            kunden.Creator_AddColumn(new FrColumnSqLite("umsatz", typeof(long)));
            kunden.Creator_AddColumn(new FrColumnSqLite("seit", typeof(DateTime)));
            // Creator_Finalize closes the column list before the table is created from it.
            kunden.Creator_Finalize();
            db.Exe_CreateTable(kunden);
            return db;
        }

        internal static FrRow Insert(FrDb db, FrTabstruc ts, string name, long umsatz)
        {
            FrRow row = ts.New_Row();
            row["kundenid"] = Guid.NewGuid();
            row["name"] = name;
            row["umsatz"] = umsatz;
            // A fixed date, so tests can compare it after reading the row back.
            row["seit"] = new DateTime(2020, 1, 2);
            Assert.Equal(1, db.QueryBuilder.Insert(row).Exe_NonQuery());
            return row;
        }

        [Fact]
        public void L10_Table_Rows_Queries_Schema_Cache()
        {
            FrTabstruc code;
            FrDb db = NewDb("l10", out code);
            FrRow meier = Insert(db, code, "Meier", 10);
            Insert(db, code, "Huber", 20);

            FrTable table = db.Get_Table("kunden");
            // The structure read back from the database file matches the one it was created from.
            Assert.True(new FrTabstrucCompare(code, table.Tabstruc).IsEqual_All);
            Assert.Contains("kunden", new FrSchema(db).Tables);

            // Get_Key looks up by primary key; IsNewRow tells a found row from the empty new row
            // returned when nothing matches, as checked after the delete below.
            FrRow found = table.Get_Key(meier.IdGuid);
            Assert.False(found.IsNewRow);
            Assert.Equal(new DateTime(2020, 1, 2), found.Get<DateTime>("seit"));
            // Meier's umsatz goes from 10 to 15, so the sum further down is 15 + 20 = 35.
            found["umsatz"] = 15;
            Assert.Equal(1, db.QueryBuilder.Update(found).Exe_NonQuery());

            FrQuery q = db.New_Query("select name, umsatz from kunden");
            // WhereInit starts an empty Where, which Add fills with column = value conditions.
            q.WhereInit();
            q.Where.Add("umsatz", 15);
            FrResult res = q.Exe();
            Assert.Equal("Meier", res.Rows.Get().Single().Get<string>("name"));
            FrQuery like = table.Get_BaseQuery();
            // FrComp.Contains matches "ube" inside "Huber" only.
            like.Filter.Add_Cond("name", FrComp.Contains, "ube");
            like.Filter.AddFilters(new FrFilter());   // no conditions yet
            Assert.Equal("Huber", like.Exe().Rows.Get().Single().Get<string>("name"));
            like.WhereInit();
            like.Where.Add("umsatz", 20);
            Assert.Single(like.Exe().Rows.Get());
            Assert.Equal(like.Get_Statement().Sqltext, like.Get_Statement().Sqltext);   // Where and Filter built again, not grown
            like.WhereInit();
            like.Filter = null;
            // A % after the field name makes a pattern condition on name; with TopCount 1 at most
            // one row comes back.
            like.Where.Add("name%", "Me");
            like.TopCount = 1;
            Assert.Equal("Meier", like.Exe().Rows.Get().Single().Get<string>("name"));
            Assert.Single(like.Exe().Rows.Get());   // LIMIT is set once, not appended again
            Assert.Equal(1, like.Exe_CountStatement());
            Assert.Equal(1, like.TopCount);   // the count keeps the query's limit
            Assert.Equal(1, q.Exe_CountStatement());   // with the query's Where
            FrQuery own = db.New_Query("select name from kunden where name = @p0p");
            own.Statement.Add_Para("@p0p", "Huber");
            own.WhereInit();
            own.Where.Add("name", "Meier");   // replaces the text's WHERE, with a parameter of the same name
            Assert.Equal("Meier", own.Exe().Rows.Get().Single().Get<string>("name"));
            // Select_ExecSkalar runs a single-value query: 15 + 20 = 35.
            Assert.Equal(35L, db.QueryBuilder.Select_ExecSkalar("select sum(umsatz) from kunden").Exe_QuerySkalar().Get<long>());
            Assert.Equal(2, table.Get_Count());

            // FrCache loads the rows of the base query; Get_ByFldValFirst is given the text "20"
            // for the long column.
            var cache = new FrCache("kunden", table.Get_BaseQuery());
            Assert.Equal(2, cache.Count);
            Assert.Equal("Huber", cache.Get_ByFldValFirst("umsatz", "20").Get<string>("name"));
            Assert.True(cache.Get_ByPk(Guid.NewGuid()).IsNewRow);
            FrRow neu = code.New_Row();
            neu.IdGuid = Guid.NewGuid();
            neu["name"] = "Schmid";
            // Create adds the row so that the cache finds it by key right away.
            cache.Create(neu);
            Assert.Equal("Schmid", cache.Get_ByPk(neu.IdGuid).Get<string>("name"));

            Assert.Equal(1, db.QueryBuilder.Delete(found).Exe_NonQuery());
            Assert.True(table.Get_Key(meier.IdGuid).IsNewRow);
            // A row from a count query belongs to no table, and building an UPDATE from it throws.
            Assert.Throws<Exception>(() => db.QueryBuilder.Update(db.New_Query("select count(*) as n from kunden").Exe().Rows[0]));
        }

        [Fact]
        public void L13_FrReader_Reads_In_Batches()
        {
            FrTabstruc ts;
            FrDb db = NewDb("l13", out ts);
            // Five rows with umsatz 0 to 4, read in that order.
            for (int i = 0; i < 5; i++) Insert(db, ts, "K" + i, i);
            var reader = new FrReader(db, new FrParaStatement("select name from kunden order by umsatz"));
            // The first batch of 2 gives K0 and K1, the next asks for 10 and gets the 3 left, and
            // a further call gets none.
            Assert.Equal(new[] { "K0", "K1" }, reader.Get_NextRows(2).Select(r => r.Get<string>("name")));
            Assert.Equal(3, reader.Get_NextRows(10).Count);
            Assert.Empty(reader.Get_NextRows(10));
        }

        [Fact]
        public void L14_FrDbmsManager_Finds_Drivers()
        {
            FrDbmsManager.Rn.CheckDlls();
            Assert.IsType<FrDbSqlite_Helper>(FrDbmsManager.Rn.Get_Helper(FrDbTypeEnum.Sqlite));
            Assert.Contains("Sqlite", FrDbmsManager.Rn.Get_DbmsSelectList().Select(kv => (string)kv.value));

            ConfigFrDb cfg = FrDbmsManager.Rn.Get_ConfigNew(FrDbTypeEnum.Sqlite);
            cfg.Database = Path.Combine(TestDir.Create(), "fehlt.db");
            // The named file does not exist, so the check fails with "existiert nicht", although
            // Create_FrDb still builds a driver object.
            MethodResult check = cfg.CheckConfig();
            Assert.True(check.Errors);
            Assert.Contains("existiert nicht", check.Message);
            Assert.IsType<FrDbSqlite>(cfg.Create_FrDb());
            // A ConfigFrDb with no type set gives the plain FrDb base type.
            Assert.Equal(typeof(FrDb), FrDbmsManager.Rn.Create_Db(new ConfigFrDb()).GetType());
            // No helper is registered for Csv, so the lookup throws.
            Assert.Throws<Exception>(() => FrDbmsManager.Rn.Get_Helper(FrDbTypeEnum.Csv));
        }

        [Fact]
        public void L17_Sqlite_Driver()
        {
            FrTabstruc ts;
            FrDb db = NewDb("l17", out ts);
            Assert.False(db.Test_Connection().Errors);
            Assert.Equal("kunden", db.Get_DbTables().Single().Name);
            Assert.StartsWith("3.", db.Get_ServerVersion());
            // The Guid key is stored as 36 characters, the length of its text form.
            Assert.Equal("[kundenid] VARCHAR(36) NOT NULL", db.Get_CreateColumn(ts.GetColumn("kundenid")));
            Assert.Equal("[umsatz] BIGINT", db.Get_CreateColumn(ts.GetColumn("umsatz")));

            ConfigFrDb cfg = FrDbmsManager.Rn.Get_ConfigNew(FrDbTypeEnum.Sqlite);
            // GetProperties gives the SQLite-specific view; SetProperties copies the path back and
            // sets the type to Sqlite again after it was made Unknown.
            var props = (ConfigFrDbProperties_Sqlite)cfg.GetProperties();
            props.Database = "/daten/x.db";
            cfg.DbType = FrDbTypeEnum.Unknown;
            cfg.SetProperties(props);
            Assert.Equal("/daten/x.db", cfg.Database);
            Assert.Equal(FrDbTypeEnum.Sqlite, cfg.DbType);

            Insert(db, ts, "A", 1);
            db.Exe_TruncateTable("kunden");
            Assert.Equal(0, db.Get_Table("kunden").Get_Count());
        }

        [Fact]
        public void L15_FrSet_Saves_And_Loads_Folder_And_Package()
        {
            FrTabstruc ts;
            FrDb db = NewDb("setdb", out ts);
            ConfigFrDb cfg = FrDbmsManager.Rn.Get_ConfigNew(FrDbTypeEnum.Sqlite);
            cfg.Name = "setdb";
            // The set's configuration points at the database file NewDb created.
            cfg.Database = db.Get_DatabaseName();

            var ex = new ExMan(false, true, false);
            var set = new FrSet();
            // ex collects the errors of the Update calls, so a count of 0 shows all three
            // succeeded.
            set.Update(cfg, null, ex);
            set.Update(db.Get_Table("kunden"), null, ex);
            var query = db.New_Query("select name from kunden");
            query.Name = "namen";
            set.Update(query, null, ex);
            Assert.Equal(0, ex.Count);

            string dir = TestDir.Create();
            // The three entries go into three files in the folder, and the package into one file.
            Assert.Equal(3, set.Write_ToDirectory("paket", dir, ex));
            Assert.Equal(1, set.Write_ToPackageFile("paket", dir, ex));
            Assert.True(File.Exists(Path.Combine(dir, "setdb-kunden-frtable.json")));
            var sync = new ConfigFrSync(new FrSync() { Name = "abgleich" });
            FrSetFile.Write(sync, dir, ex);
            Assert.True(File.Exists(Path.Combine(dir, "abgleich-frsync.json")));
            FrSetFile.Delete(sync, dir, ex);
            Assert.False(File.Exists(Path.Combine(dir, "abgleich-frsync.json")));
            Assert.Equal(0, ex.Count);

            // The set is loaded once from the package file and once from a folder holding only the
            // setdb files copied from dir; both must give the same three entries.
            foreach (string source in new[] { Path.Combine(dir, "paket-frpackage.json"), Path.Combine(TestDir.Create(), "x") })
            {
                if (!source.EndsWith(".json"))
                {
                    Directory.CreateDirectory(source);
                    foreach (var f in Directory.GetFiles(dir, "setdb*.json")) File.Copy(f, Path.Combine(source, Path.GetFileName(f)));
                }
                var loaded = new FrSet();
                Assert.Equal(3, loaded.Init(source, ex));
                Assert.Equal(0, ex.Count);
                Assert.Equal(cfg.Database, loaded["setdb"].Cfg.Database);
                Assert.Equal(ts.ColumnCount, loaded["setdb"]["kunden"].Tabstruc.ColumnCount);
                // A row inserted after loading is found by the loaded query, so it opens the same
                // database file; truncating afterwards gives the next pass an empty table again.
                Insert(db, ts, "Set", 1);
                Assert.Equal("Set", loaded["setdb"].Query["namen"].Exe().Rows[0].Get<string>("name"));
                db.Exe_TruncateTable("kunden");
            }
        }

        /// <summary>
        /// A caller's driver for the snapshot target type (MySql): here it opens SQLite files.
        /// </summary>
        class TargetDriver : IFrDb_Helper
        {
            public FrDbTypeEnum DbType() { return FrDbTypeEnum.MySql; }
            public MethodResult CheckConfig(IConfigFrDb cfg) { return new MethodResult(false); }
            public string Get_ConnectionInfo(IConfigFrDb cfg) { return cfg.Database; }
            public void Fill_Defaults(IConfigFrDb cfg) { cfg.DbType = FrDbTypeEnum.MySql; }
            /// <summary>
            /// Reports MySql but returns an FrDbSqlite, so a snapshot target configured with that
            /// type opens the SQLite file.
            /// </summary>
            public FrDb Create_FrDb(IConfigFrDb cfg) { return new FrDbSqlite(cfg); }
            public IConfigProperties Get_Properties(IConfigFrDb cfg) { return null; }
        }

        [Fact]
        public void L16_FrSnap_Lists_The_Change_Between_Snapshots()
        {
            FrTabstruc ts;
            FrDb target = NewDb("ziel", out ts);
            FrRow meier = Insert(target, ts, "Meier", 1);
            Insert(target, ts, "Huber", 2);
            // The driver is added only when MySql has no helper yet, since the manager is shared
            // by all tests in the process.
            if (!FrDbmsManager.Rn.dbHelper.ContainsKey(FrDbTypeEnum.MySql)) FrDbmsManager.Rn.AddDb(new TargetDriver());

            var snap = new FrSnap();
            snap.SnapCfg.ConfigTargetDb.Name = "ziel";
            snap.SnapCfg.ConfigTargetDb.Database = target.Get_DatabaseName();
            snap.SnapCfg.SelectedTable.Add("kunden");
            ConfigFrDb snapCfg;
            // The snapshots themselves go into a new SQLite file.
            Assert.False(snap.Create_NewSnapDb(Path.Combine(TestDir.Create(), "snap.db"), out snapCfg).Errors);
            List<string> msg;
            Assert.True(snap.CheckConfig(out msg), string.Join("; ", msg));
            Assert.False(snap.SaveConfig().Errors);

            // The first run records both rows and the second only Meier's rename, giving Changes
            // of 2 and then 1.
            new FrSnapRun(snap).Start();
            FrRow row = target.Get_Table("kunden").Get_Key(meier.IdGuid);
            row["name"] = "Meier-Neu";
            target.QueryBuilder.Update(row).Exe_NonQuery();
            new FrSnapRun(snap).Start();
            Assert.Equal(new[] { 2, 1 }, snap.SnapCfg.Snapshots.Select(s => s.Changes));

            var changes = new FrSnapChanges(snap, 2);
            changes.StartAnalyseChanges();
            FrSnapChange change = changes.dictTableChanges["kunden"].Single();
            Assert.Equal(FrSnapChangeType.Update, change.ChangeType);
            Assert.Equal("name : 'Meier' » Updated to »'Meier-Neu'", change.FieldChanges.Single().ToString());
        }

        [Fact]
        public void L12_FrDataGridView_Writes_Edits_Back()
        {
            FrTabstruc ts;
            FrDb db = NewDb("l12", out ts);
            FrRow meier = Insert(db, ts, "Meier", 1);
            Insert(db, ts, "Zander", 2);
            var gv = new FrDataGridView(db.Get_Table("kunden").Get_All());
            // Show_DefaultGridForm shows a form, so it is closed in finally even when an assertion
            // fails.
            Form form = gv.Show_DefaultGridForm();
            try
            {
                DataGridView grid = gv.dataGrid;
                Assert.Equal("Meier", grid.Rows[0].Cells["name"].Value);
                grid.Rows[0].Cells["name"].Value = "Maier";
                // The RowValidated handler is called directly for column 1, row 0; it saves the
                // edited row, after which the row is no longer dirty.
                gv.dataGrid_RowValidated(grid, new DataGridViewCellEventArgs(1, 0));
                Assert.Equal("Maier", db.Get_Table("kunden").Get_Key(meier.IdGuid).Get<string>("name"));
                Assert.False(gv.FrRowByIndex(0).IsDirty());

                grid.ClearSelection();
                grid.Rows[grid.NewRowIndex].Cells["name"].Selected = true;   // the empty new-row line
                Assert.Null(gv.SelectedFrRow);
                // A descending sort by name puts Zander first.
                grid.Sort(grid.Columns["name"], System.ComponentModel.ListSortDirection.Descending);
                Assert.Equal("Zander", grid.Rows[0].Cells["name"].Value);
                var sorted = (System.ComponentModel.IBindingList)grid.DataSource;   // what the grid reads to toggle
                Assert.Equal(System.ComponentModel.ListSortDirection.Descending, sorted.SortDirection);
                Assert.Equal("name", sorted.SortProperty.Name);

                // Dropping the table makes the next save of the row fail.
                db.Exe_NonQuery(new FrParaStatement("drop table kunden"));
                grid.Rows[0].Cells["name"].Value = "Mayer";
                gv.dataGrid_RowValidated(grid, new DataGridViewCellEventArgs(1, 0));
                Assert.NotEqual("", grid.Rows[0].ErrorText);   // the failed save shows on the row
            }
            finally
            {
                form.Close();
            }
        }
    }
}
