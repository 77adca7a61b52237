/*
 * Describes one table's layout: its columns, primary key names, query kind, and the FrDb used to
 * make rows and values. After Columns is set, InitalizeAfterColumnSettings must run to rebuild the
 * lowercase name cache, ColumnCount and the single-key shortcut; column lookups and PriKey() read
 * these. Columns can be built step by step with Creator_AddColumn and Creator_Finalize, which
 * numbers them and runs that step. Copies and JSON loading go through serialisation, then attach a
 * database and rerun the step.
 */
namespace Zenriren.FrData {
  using Zenriren.Basic;
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Linq;
  using System.Xml.Serialization;

  [XmlRoot("FrTabstruc")]
  public class FrTabstruc : IComparable<FrTabstruc>, IEquatable<FrTabstruc> {
    public string TableName { get; set; }

    private string _DatabaseName { get; set; }

    public string DatabaseName {
      get {
        // The attached database's name, when there is one, wins over the stored value.
        if (db != null) return db.Name;
        else return _DatabaseName;
      }
      set { _DatabaseName = value; }
    }

    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public FrColumn[] Columns { get; set; }

    public string[] PrimaryKeys { get; set; }
    public int ColumnCount { get; set; }

    public FrQueryTyp Typ { get; set; }

    private FrDb db { get; set; }

    public void Db(FrDb _frdb) {
      db = _frdb;
    }

    public FrDb Db() {
      return db;
    }

    public FrTabstruc() {
    }

    public FrTabstruc(FrDb _frDb, string _tableName) {
      db = _frDb;
      TableName = _tableName;
    }

    public FrTabstruc(FrDb _frDb, DataTable dataTable) {
      db = _frDb;
      TableName = dataTable.TableName;
      Typ = FrQueryTyp.SqlSelect;

      PrimaryKeys = dataTable.PrimaryKey.Select(e => e.ColumnName.ToLower()).ToArray();
      foreach (DataColumn dc in dataTable.Columns) {
        Creator_AddColumn(db.New_Column(dc));
      }
      Creator_Finalize();

      // Runs after Creator_Finalize because GetColumn needs the name cache that Creator_Finalize
      // builds. The final call then keeps PrimaryKeys as already set.
      foreach (string pk in PrimaryKeys) {
        GetColumn(pk).IsPrimary = true;
      }
      InitalizeAfterColumnSettings();
    }

    public void InitalizeAfterColumnSettings() {
      if (Columns == null) throw new Exception("No Columns set!");
      List<string> _cn = new List<string>();
      List<string> _pk = new List<string>();
      for (int i = 0; i < Columns.Length; i++) {
        _cn.Add(Columns[i].ColumnNameClean());
        if (Columns[i].IsPrimary) _pk.Add(Columns[i].ColumnName);
      }
      _ColumnNames = _cn.ToArray();
      ColumnCount = Columns.Length;

      // Key names are taken from IsPrimary columns only when no keys were set; an existing list is
      // kept even if it disagrees with the flags.
      if (PrimaryKeys == null || PrimaryKeys.Length == 0) {
        if (_pk.Count > 0) PrimaryKeys = _pk.ToArray();
        else PrimaryKeys = new string[] { };
      }
      // Example: keys {"id"} give "id"; no keys, or {"a","b"}, give an empty string, which is what
      // PriKey() then returns.
      _PrimaryKey = PrimaryKeys.Length == 1 ? PrimaryKeys[0] : "";
    }

    public void InitalizeNewTabstruc() {
      PrimaryKeys = new string[] { };
      Columns = new FrColumn[] { };

      InitalizeAfterColumnSettings();
    }

    private string _PrimaryKey { get; set; }
    private string[] _ColumnNames { get; set; }

    public bool ContainsColumn(string _columnName) {
      return (GetColumnIndex(_columnName) >= 0);
    }

    public int GetColumnIndex(string _columnName) {
      // A null name throws here. The search matches only cache entries equal to the lowercased
      // name, and returns -1 when none does.
      string _columnNameLower = _columnName.ToLower();
      for (int i = 0; i < ColumnCount; i++) {
        if (_ColumnNames[i].Equals(_columnNameLower)) return i;
      }
      return -1;
    }

    public string GetColumnName(int ix) {
      return Columns[ix].ColumnName;
    }

    public FrColumn GetColumn(string _columnName) {
      // An unknown name yields index -1, so this throws IndexOutOfRangeException instead of
      // returning null.
      return Columns[GetColumnIndex(_columnName)];
    }

    public FrColumn GetColumn(int ix) {
      return Columns[ix];
    }

    public string PriKey() {
      return _PrimaryKey;
    }

    public string PriKey(string _PrimaryColumnName) {
      // Replaces any composite key with this one column; the IsPrimary flags on the columns are
      // left unchanged.
      PrimaryKeys = new string[] { _PrimaryColumnName };
      _PrimaryKey = _PrimaryColumnName;
      return _PrimaryColumnName;
    }

    public int PrimaryKeyCount {
      get {
        if (PrimaryKeys == null) return 0;
        return PrimaryKeys.Length;
      }
    }

    public bool HasPrimaryKey {
      get {
        return (PrimaryKeyCount > 0);
      }
    }

    public FrRow New_Row() {
      return db.New_Row(this);
    }

    public FrRow New_Row(object[] itemArray) {
      return db.New_Row(this, itemArray);
    }

    public FrVal New_Val() {
      return db.New_Val();
    }

    public FrVal New_Val(object o) {
      return db.New_Val(o);
    }

    public object ConvertValueFor(string columnName, object newValue) {
      FrValueType ft = GetColumn(columnName).OriginalDataType();
      return new FrVal(newValue).Get(ft);
    }

    public string ToJson() {
      return Func.ToJson(this);
    }

    public static FrTabstruc FromJson(string json) {
      FrTabstruc ts = fastJSON.JSON.Instance.ToObject<FrTabstruc>(json);
      // Attaches a new default FrDb, not the database the JSON came from, before the name cache is
      // rebuilt.
      ts.Db(new FrDb());
      ts.InitalizeAfterColumnSettings();
      return ts;
    }

    private string _Ident {
      get {
        string sql = "";
        // Example: database "shop" and table "orders" give "shop.orders"; with no database name,
        // or an empty one, only the table name remains.
        if (DatabaseName != null) sql += DatabaseName;
        if (sql.Length > 0) sql += ".";
        sql += TableName;
        return sql;
      }
    }

    public string Ident() {
      return _Ident;
    }

    public override string ToString() {
      string s = _Ident + "\r\n";
      for (int i = 0; i < ColumnCount; i++) {
        s += "- " + Columns[i].ToString() + "\r\n";
      }
      s += "PrimaryKeys (" + PrimaryKeys.Length + "): " + String.Join(", ", PrimaryKeys) + "\r\n";
      return s;
    }

    public void Dispose() {
      TableName = null;
      db = null;
      Columns = null;
      PrimaryKeys = null;
      _ColumnNames = null;
    }

    /// <summary>
    /// Deep copy through a JSON round trip; the database link and the name cache are not
    /// serialised, so the same object is attached again and the cache rebuilt.
    /// </summary>
    public FrTabstruc Clone() {
      string json = Func.ToJson(this);
      FrTabstruc sc = Func.FromJson<FrTabstruc>(json);
      sc.Db(Db());
      sc.InitalizeAfterColumnSettings();
      return sc;
    }

    private List<FrColumn> Creator_Cols { get; set; }
    private int Creator_Ordinal = 0;

    public void Creator_AddColumn(FrColumn col) {
      // The list is created on the first column, so Creator_Finalize needs at least one prior call
      // here.
      if (Creator_Cols == null) Creator_Cols = new List<FrColumn>();

      col.Ordinal = Creator_Ordinal++;
      Creator_Cols.Add(col);
    }

    public void Creator_Finalize() {
      /*
       *   Migrate all new columns to the official Columns array 
       */
      Columns = Creator_Cols.ToArray();
      InitalizeAfterColumnSettings();
      // Resetting the counter and the list lets a later round start numbering at 0 again.
      Creator_Ordinal = 0;
      Creator_Cols = null;
    }

    public override int GetHashCode() {
      return _Ident.GetHashCode();
    }

    public int CompareTo(FrTabstruc other) {
      return _Ident.CompareTo(other._Ident);
    }

    public bool Equals(FrTabstruc other) {
      // Compares only the columns, pairwise and in order; table name, database and keys play no
      // part, while the hash code and CompareTo use the identifier.
      if (Columns.Length != other.Columns.Length) return false;
      for (int i = 0; i < Columns.Length; i++) {
        if (!Columns[i].Equals(other.Columns[i])) return false;
      }
      return true;
    }
  }
}
