/*
 * Table-level access built on one FrTabstruc. Name, database name, query kind and the FrDb link
 * are all read from and written to that structure, so FrTable objects built on the same FrTabstruc
 * share them. Every read starts from Get_BaseQuery, a table-wizard query with an empty filter. A
 * condition or a whole filter is added to it before it runs, and the single-row variants cap it at
 * one row. Counting instead sends plain SQL with the escaped table name.
 */
namespace Zenriren.FrData {
  using System;
  using System.Linq;

  public class FrTable : IComparable<FrTable>, IEquatable<FrTable> {
    public String Name {
      get { return Tabstruc.TableName; }
      set { Tabstruc.TableName = value; }
    }

    public String DatabaseName {
      get { return Tabstruc.DatabaseName; }
      set { Tabstruc.DatabaseName = value; }
    }

    public String Description { get; set; }

    public FrParaStatement Statement { get; set; }

    public FrTabstruc Tabstruc { get; set; }

    public FrQueryTyp Typ {
      get { return Tabstruc.Typ; }
      set { Tabstruc.Typ = value; }
    }

    private FrDb db {
      get { return Tabstruc.Db(); }
      set { Tabstruc.Db(value); }
    }

    public void Db(FrDb _db) {
      this.db = _db;
    }

    public FrDb Db() {
      return db;
    }

    public string Ident() {
      return Tabstruc.Ident();
    }

    #region "Constructors"

    public FrTable() {
      this.Tabstruc = new FrTabstruc();
    }

    public FrTable(FrDb __db) {
      this.Tabstruc = new FrTabstruc();
      this.db = __db;
    }

    /// <summary>
    /// Keeps the passed structure object itself, so changes made through either reference show in
    /// both.
    /// </summary>
    public FrTable(FrTabstruc __Tabstruc) {
      this.Tabstruc = __Tabstruc;
    }

    #endregion "Constructors"

    public FrQuery Get_BaseQuery() {
      FrQuery q = db.New_Query(FrQueryTyp.TableWizard);
      q.TableName = Name;
      q.Name = Name;

      q.Tabstruc = Tabstruc;

      q.WhereInit();
      q.Filter = new FrFilter();
      return q;
    }

    /// <summary>
    /// Lets the table-wizard query generate its statement, then carries that statement into a plain
    /// SQL select query under the same name.
    /// </summary>
    public FrQuery Get_BaseSqlSelect() {
      FrQuery q_base = Get_BaseQuery();
      FrQuery q = db.New_Query(FrQueryTyp.SqlSelect);
      q.Name = q_base.Name;
      q.Statement = q_base.Get_Statement();
      return q;
    }

    public FrResult Get_All() {
      FrQuery q = Get_BaseQuery();
      return q.Exe_QueryTable();
    }

    private FrRow Get_1stRow(FrQuery qry) {
      qry.TopCount = 1; // Limit number to 1
      FrResult rs = qry.Exe_QueryTable();
      if (rs.Rows == null || rs.Rows.Count == 0) {
        // No match returns a new blank row from the structure, never null, so callers cannot use a
        // null test to detect "not found".
        return Tabstruc.New_Row(); // empty Dummy
      } else {
        return rs.Rows[0];
      }
    }

    public Int32 Get_Count() {
      FrQuery q = db.New_Query(FrQueryTyp.ExecWithSkalarResult);
      q.Statement.Sqltext = "Select count(*) from " + db.Esc(Name);
      return q.Exe_QuerySkalar().Get<Int32>();
    }

    public FrResult Get_MatchValue(string columnName, object matchValue) {
      FrQuery q = Get_BaseQuery();

      // Converts the value to the column's original data type before it is put into the filter.
      matchValue = Tabstruc.ConvertValueFor(columnName, matchValue);

      q.Filter.Add_Cond(columnName, FrComp.Equal, matchValue);
      return q.Exe_QueryTable();
    }

    public FrRow Get_MatchValue1st(string columnName, object matchValue) {
      FrQuery q = Get_BaseQuery();

      matchValue = Tabstruc.ConvertValueFor(columnName, matchValue);

      q.Filter.Add_Cond(columnName, FrComp.Equal, matchValue);
      return Get_1stRow(q);
    }

    public FrRow Get_Key(object primaryKeyValue) {
      // PriKey() is non-empty only when the structure has exactly one primary key column.
      return Get_MatchValue1st(Tabstruc.PriKey(), primaryKeyValue);
    }

    public FrResult Get_Filter(FrFilter filter) {
      FrQuery q = Get_BaseQuery();
      q.Filter = filter;
      return q.Exe_QueryTable();
    }

    public FrRow Get_Filter1st(FrFilter filter) {
      FrQuery q = Get_BaseQuery();
      q.Filter = filter;
      return Get_1stRow(q);
    }

    public bool Equals(FrTable other) {
      if (other == null) return false;
      // The ordinal comparison returns first, so names that differ only in case count as unequal,
      // even though the hash code lowercases the name.
      if (this.Name != other.Name) return false;
      return this.Name.Equals(other.Name, StringComparison.InvariantCultureIgnoreCase);
    }

    public override int GetHashCode() {
      return Name.ToLower().GetHashCode();
    }

    public int CompareTo(object other) {
      throw new Exception("Not Implemented");
    }

    public int CompareTo(FrTable other) {
      if (other == null) return -1;
      return this.Name.CompareTo(other.Name);
    }
  }
}
