namespace Zenriren.FrData {
  using System.Collections.Generic;
  using Zenriren.Basic;

  /// <summary>
  /// All rows of a table held in memory, read by its base query on first use and again on
  /// Reload_Cache. A lookup that finds nothing returns a new empty row of the table (IsNewRow).
  /// </summary>
  public class FrCache {
    public string Name { get; set; }
    readonly FrQuery baseQuery;
    SafeList<FrRow> rows;
    readonly object loadLock = new object();

    public FrCache(string name, FrQuery baseQuery) {
      Name = name;
      this.baseQuery = baseQuery;
    }

    SafeList<FrRow> Rows {
      get {
        lock (loadLock) {
          if (rows == null) Reload_Cache();
          return rows;
        }
      }
    }

    public int Count {
      get { return Rows.Count; }
    }

    public void Reload_Cache() {
      lock (loadLock) {
        log4net.LogManager.GetLogger(typeof(FrCache)).Debug("Reload Cache: " + Name);
        rows = baseQuery.Exe_QueryTable().Rows;
      }
    }

    public List<FrRow> Rows_GetClone() {
      return Rows.Get();
    }

    /// <summary>
    /// Inserts the row into the table and reloads the cache.
    /// </summary>
    public MethodResult Create(FrRow row) {
      MethodResult res = new MethodResult(false);
      int affected = baseQuery.Db().QueryBuilder.Insert(row).Exe_NonQuery();
      res.MessageInfo = "Created in " + Name + ": " + affected;
      Reload_Cache();
      return res;
    }

    public FrRow Get_ByPk(object pk) {
      return Get_ByFldValFirst(baseQuery.Tabstruc.PriKey(), pk);
    }

    /// <summary>
    /// First row whose column equals the value, both taken as the column's data type.
    /// </summary>
    public FrRow Get_ByFldValFirst(string column, object value) {
      FrTabstruc ts = baseQuery.Tabstruc;
      System.Type type = ts.GetColumn(column).DataType();
      object search = new FrVal(value).Get(type);
      foreach (FrRow row in Rows.Get()) {
        if (object.Equals(row.GetFrVal(column).Get(type), search)) return row;
      }
      return ts.New_Row();
    }
  }
}
