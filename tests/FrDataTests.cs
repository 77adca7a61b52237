/*
 * Tests the data layer without a database: conversions in FrVal, parameter renaming between
 * statements, table structures and their JSON round trip, rows that track dirty columns, results
 * built from serialized JSON, structure comparison and sync planning. A shared helper builds a
 * fresh four-column customer structure that several tests fill, clone or compare against. Every
 * structure built here gets its columns first and is then finalized before rows or comparisons use
 * it. The sync test builds key/date results, turns them into entry lists and checks which keys
 * land in the insert, delete and update lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zenriren.FrData;

namespace DokMan.Tests
{
    /// <summary>
    /// The data layer without a database: values, structures, rows, sync planning.
    /// </summary>
    public class FrDataTests
    {
        /// <summary>
        /// Builds a new structure on every call, so a test can change its copy without affecting
        /// another; the Guid column is the only primary key, which PriKey and row.Id rely on
        /// further down.
        /// </summary>
        static FrTabstruc Kunden()
        {
            var ts = new FrDb().New_Tabstruc("kunden");
            ts.Creator_AddColumn(new FrColumn("kundenid", typeof(Guid)) { IsPrimary = true, AllowDBNull = false });
            ts.Creator_AddColumn(new FrColumn("name", 100));
            ts.Creator_AddColumn(new FrColumn("umsatz", typeof(decimal)));
            ts.Creator_AddColumn(new FrColumn("seit", typeof(DateTime)));
            ts.Creator_Finalize();
            return ts;
        }

        [Fact]
        public void L10_FrVal_Converts()
        {
            Guid g = Guid.NewGuid();
            Assert.Equal(42, new FrVal("42").Get<int>());
            Assert.Equal(42L, new FrVal(42).Get(FrValueType.Int64));
            Assert.Equal(g, new FrVal(g.ToString()).Get<Guid>());
            Assert.Equal(g.ToString(), new FrVal(g).Get(FrValueType.String));
            // DBNull reads as the type's default, here Guid.Empty, rather than throwing.
            Assert.Equal(Guid.Empty, new FrVal(DBNull.Value).Get<Guid>());
            Assert.True(new FrVal(null).IsNull);
            // An ISO date string parses to midnight of that day.
            Assert.Equal(new DateTime(2024, 3, 5), new FrVal("2024-03-05").Get<DateTime>());
            Assert.True(new FrVal(1).Get<bool>());
            Assert.False(new FrVal((byte)0).Get<bool>());
            // Values beyond the Int32 range parse, and both '.' and ',' are accepted as decimal
            // separator: "3000000000,5" gives 3000000000.5.
            Assert.Equal(5000000000L, FrVal.String2Int64("5000000000"));
            Assert.Equal(3000000000.50m, FrVal.String2Decimal("3000000000.50"));
            Assert.Equal(3000000000.5, FrVal.String2Double("3000000000,5"));
            Assert.Equal(0.12345678901m, FrVal.String2Decimal("0,12345678901"));   // ten and more fraction digits
            // The double is compared to 12 decimal places, because binary floating point cannot
            // hold the decimal fraction exactly.
            Assert.Equal(0.12345678901, FrVal.String2Double("0.12345678901"), 12);

            var text = new FrVal("abc");
            // "abc" is not numeric, so the default passed to the call comes back.
            Assert.Equal(5, text.ToNumeric(5));
            Assert.Equal(7, text.ToNumeric(7));   // a failed conversion gives each call its default
            var date = new FrVal(new DateTime(2024, 3, 5));
            // The second argument is a .NET date format string; the first is passed empty in both
            // calls.
            Assert.Equal("2024", date.ToString("", "yyyy"));
            Assert.Equal("05.03", date.ToString("", "dd.MM"));
            // Two null values count as equal and hash alike, so the set below keeps only one of
            // them.
            Assert.True(new FrVal(null).Equals(new FrVal(null)));
            Assert.False(new FrVal(1).Equals(null));
            Assert.Single(new HashSet<FrVal>() { new FrVal(null), new FrVal(null) });
            // A string containing '=' survives serialization and deserialization unchanged.
            Assert.Equal("a=b", FrVal.DeserializeFromString(FrVal.SerializeToString("a=b")));

            var own = new FrParaStatement("x=@p0p");
            own.Add_Para("@p0p", 1);
            var other = new FrParaStatement("y=@p0p");
            other.Add_Para("@p0p", 2);
            // Both statements use the name @p0p, so migrating the other statement into own renames
            // its parameter to the next index: "y=@p0p" comes back as "y=@p1p", and the two
            // parameters no longer clash.
            Assert.Equal("y=@p1p", own.Migrate(other));
            Assert.Equal("@p0p", other.Parameters.Single().Name);   // the other statement stays usable
        }

        [Fact]
        public void L10_FrTabstruc_Json_RoundTrip()
        {
            var ts = Kunden();
            var back = FrTabstruc.FromJson(ts.ToJson());
            Assert.True(ts.Equals(back));
            Assert.Equal("kundenid", back.PriKey());
            Assert.Equal("kundenid", ts.Clone().PriKey());
            Assert.True(ts.Clone().ContainsColumn("umsatz"));
            // Column lookup ignores case, since "UMSATZ" finds "umsatz", and the decimal type
            // survives the JSON round trip.
            Assert.Equal(typeof(decimal), back.GetColumn("UMSATZ").DataType());
            Assert.Equal(100, back.GetColumn("name").MaxLength);
            // Equals compares column lengths, so changing name from 100 to 50 makes the two
            // structures unequal.
            back.Columns[1] = new FrColumn("name", 50);
            Assert.False(ts.Equals(back));
        }

        [Fact]
        public void L10_FrRow_Values_And_Dirty_Flags()
        {
            var ts = Kunden();
            FrRow row = ts.New_Row();
            Assert.True(row.IsNewRow);
            Assert.False(row.IsDirty());
            Guid g = Guid.NewGuid();
            row.Id = g;
            row["umsatz"] = "12.5";
            // Setting Id writes the primary key column kundenid, so both writes are listed as
            // dirty.
            Assert.Equal(new[] { "kundenid", "umsatz" }, row.Get_DirtyColumns());
            Assert.Equal(g, row.IdGuid);
            // The string "12.5" assigned to the decimal column reads back as 12.5m.
            Assert.Equal(12.5m, row.Get<decimal>("umsatz"));
            Assert.True(row.IsNull("name"));
            // A column that was never set stays null, and GetString then returns the given
            // default.
            Assert.Equal("-", row.GetString("name", "-"));
            // Writing to an unknown column name throws a plain Exception.
            Assert.Throws<Exception>(() => row["fehlt"] = 1);

            var copy = row.Clone();
            // Clearing the original's flags leaves the clone dirty, so Clone copies the flags
            // rather than sharing them.
            row.ClearDirty();
            Assert.True(copy.IsDirty());
            Assert.Equal(g, new FrRow(ts, row.ToDict()).IdGuid);
        }

        [Fact]
        public void L10_FrResultSerialized_Builds_Rows_To_Insert()
        {
            var ts = Kunden();
            // The second JSON row has no key and a field the structure does not know; the result
            // still holds both rows.
            var res = new FrResultSerialized(ts, "{\"Rows\":[{\"kundenid\":\"" + Guid.NewGuid() + "\",\"name\":\"Meier\"},{\"name\":\"Huber\",\"unbekannt\":1}]}").ToResult(new FrDb());
            Assert.Equal(2, res.Count);
            // Each column given in the JSON is marked dirty, so the rows are ready to be written
            // as new rows.
            Assert.Equal(new[] { "kundenid", "name" }, res.Rows[0].Get_DirtyColumns());
            Assert.Equal("Huber", res.Rows[1].Get<string>("name"));
            Assert.Equal("Meier", new FrResultSerialized(res).Rows[0]["name"]);
        }

        [Fact]
        public void L10_FrTabstrucCompare_Finds_Differences()
        {
            var code = Kunden();
            var db = new FrDb().New_Tabstruc("kunden");
            db.Creator_AddColumn(new FrColumn("kundenid", typeof(Guid)) { IsPrimary = true });
            db.Creator_AddColumn(new FrColumn("name", 200));
            db.Creator_AddColumn(new FrColumn("seit", typeof(DateTime)));
            db.Creator_AddColumn(new FrColumn("alt", typeof(int)));
            db.Creator_Finalize();

            // The structure from code comes first and the database's second: name differs in
            // length (100 against 200), alt exists only in the database (Column_More), and umsatz
            // only in code (Column_Missing).
            var cmp = new FrTabstrucCompare(code, db);
            var diffs = cmp.Differences.ToDictionary(d => d.ObjectName, d => d.DiffType);
            Assert.Equal(FrTabstrucCompareDiffType.Column_Diff, diffs["name"]);
            Assert.Equal(FrTabstrucCompareDiffType.Column_More, diffs["alt"]);
            Assert.Equal(FrTabstrucCompareDiffType.Column_Missing, diffs["umsatz"]);
            Assert.Equal(3, diffs.Count);
            // A difference formats as its type, a colon and the column name.
            Assert.StartsWith("Column_Diff: name", string.Format("{0}", cmp.Differences.First(d => d.ObjectName == "name")));
            var connection = new ConnectionStringManager("Data Source=x.db");
            Assert.Equal(connection.Get(), string.Format("{0}", connection));
            // The primary keys still match even though other columns differ.
            Assert.True(cmp.IsEqual_Pk);
            Assert.True(new FrTabstrucCompare(code, Kunden()).IsEqual_All);
        }

        [Fact]
        public void L11_FrSyncList_Plans_Insert_Update_Delete()
        {
            // The arguments alternate key and date; each pair becomes one row of an int key and a
            // change date.
            FrResult Rows(params object[] keyAndDate)
            {
                var ts = new FrDb().New_Tabstruc("t");
                ts.Creator_AddColumn(new FrColumn("id", typeof(int)) { IsPrimary = true });
                ts.Creator_AddColumn(new FrColumn("geaendert", typeof(DateTime)));
                ts.Creator_Finalize();
                var res = new FrResult() { Tabstruc = ts };
                for (int i = 0; i < keyAndDate.Length; i += 2)
                {
                    var r = ts.New_Row();
                    r["id"] = keyAndDate[i];
                    r["geaendert"] = keyAndDate[i + 1];
                    res.Rows.Add(r);
                }
                return res;
            }
            DateTime old = new DateTime(2020, 1, 1), neu = new DateTime(2021, 1, 1);
            List<FrSyncListEntry> doubles;
            // Source holds key 3 twice, first with neu and then with old; the repeat goes into
            // doubles, which therefore has one entry.
            var source = FrSyncListEntry.List_CreateBy(Rows(3, neu, 1, old, 2, old, 3, old), "id", "geaendert", out doubles);
            var target = FrSyncListEntry.List_CreateBy(Rows(2, old, 3, old, 4, old), "id", "geaendert");
            Assert.Single(doubles);

            var sync = new FrSyncList(source, target);
            // Key 1 is only in source, so it is inserted; 4 is only in target, so it is deleted; 2
            // and 3 are in both. Only 3 counts as newer, because the entry kept for it carries neu
            // against the target's old.
            Assert.Equal(new object[] { 1 }, sync.GetList_Insert_SourceToTarget().Select(e => (object)e.primarykey));
            Assert.Equal(new object[] { 4 }, sync.GetList_Delete_NotInSource().Select(e => (object)e.primarykey));
            Assert.Equal(new object[] { 2, 3 }, sync.GetList_Update_ExistInSourceAndTarget().Select(e => (object)e.primarykey));
            Assert.Equal(new object[] { 3 }, sync.GetList_Update_NewerSourceThanTarget().Select(e => (object)e.primarykey));
        }
    }
}
