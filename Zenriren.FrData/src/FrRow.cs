namespace Zenriren.FrData {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Zenriren.Basic;

  /// <summary>
  /// One row of a table structure: the stored values, a changed flag per column and whether the
  /// row is new (not read from the database). A value set by column is stored converted to the
  /// column's original type, the way the database keeps it (a Guid as text on SQLite); Get
  /// converts it to the type asked for.
  /// </summary>
  public class FrRow {
    public FrTabstruc Tabstruc { get; set; }
    public bool IsNewRow { get; set; }
    public object[] ItemArray { get; set; }
    public bool[] IsDirtyArray { get; set; }

    public FrRow() {
      ItemArray = new object[0];
      IsDirtyArray = new bool[0];
      IsNewRow = true;
    }

    public FrRow(FrTabstruc ts, object[] values) {
      Tabstruc = ts;
      ItemArray = values;
      IsDirtyArray = new bool[ts.ColumnCount];
      IsNewRow = true;
    }

    public FrRow(FrTabstruc ts, Dictionary<string, object> values) : this(ts, Enumerable.Repeat<object>(DBNull.Value, ts.ColumnCount).ToArray()) {
      foreach (var kv in values) {
        if (ts.ContainsColumn(kv.Key)) this[kv.Key] = kv.Value;
      }
    }

    public int ColumnCount {
      get { return ItemArray.Length; }
    }

    public bool Contains(string column) {
      return Tabstruc != null && Tabstruc.ContainsColumn(column);
    }

    public int GetColumnIndex(string column) {
      return Tabstruc.GetColumnIndex(column);
    }

    int IndexOrThrow(string column) {
      int ix = Tabstruc.GetColumnIndex(column);
      if (ix < 0) throw new Exception("Column '" + column + "' not in '" + Tabstruc.TableName + "'");
      return ix;
    }

    public object this[int columnIndex] {
      get { return ItemArray[columnIndex]; }
      set {
        ItemArray[columnIndex] = ToStored(columnIndex, value);
        IsDirtyArray[columnIndex] = true;
      }
    }

    public object this[string column] {
      get { return this[IndexOrThrow(column)]; }
      set { this[IndexOrThrow(column)] = value; }
    }

    public void Set(string column, object value) {
      this[column] = value;
    }

    /// <summary>
    /// Null stays DBNull; other values are converted to the column's original type where FrVal
    /// can convert to it.
    /// </summary>
    object ToStored(int columnIndex, object value) {
      if (value is FrVal) value = ((FrVal)value).Value;
      if (value == null || value is DBNull) return DBNull.Value;
      FrValueType target = Tabstruc.GetColumn(columnIndex).OriginalDataType();
      if (target == FrValueType.Object || target == FrValueType.UnknownType || target == FrValueType.Dbnull) return value;
      return new FrVal(value).Get(target);
    }

    public object GetRaw(int columnIndex) {
      return ItemArray[columnIndex];
    }

    public object GetRaw(string column) {
      return ItemArray[IndexOrThrow(column)];
    }

    public void SetRaw(int columnIndex, object value) {
      ItemArray[columnIndex] = value;
    }

    public T Get<T>(string column) {
      return new FrVal(GetRaw(column)).Get<T>();
    }

    public T Get<T>(int columnIndex) {
      return new FrVal(GetRaw(columnIndex)).Get<T>();
    }

    public FrVal GetFrVal(string column) {
      return new FrVal(GetRaw(column));
    }

    public FrVal GetFrVal(int columnIndex) {
      return new FrVal(GetRaw(columnIndex));
    }

    public string GetString(string column, string defaultValue) {
      return GetFrVal(column).ToString(defaultValue);
    }

    public string GetString(string column) {
      return Get<string>(column);
    }

    public bool IsNull(int columnIndex) {
      return GetFrVal(columnIndex).IsNull;
    }

    public bool IsNull(string column) {
      return GetFrVal(column).IsNull;
    }

    public bool IsNotNull(string column) {
      return !IsNull(column);
    }

    public bool IsDirty() {
      return IsDirtyArray.Contains(true);
    }

    public void ClearDirty() {
      IsDirtyArray = new bool[ColumnCount];
    }

    public List<string> Get_DirtyColumns() {
      var res = new List<string>();
      for (int i = 0; i < ColumnCount; i++) {
        if (IsDirtyArray[i]) res.Add(Tabstruc.GetColumnName(i));
      }
      return res;
    }

    /// <summary>
    /// The value of the single primary key column, null when the structure has none.
    /// </summary>
    public object Id {
      get { return string.IsNullOrEmpty(Tabstruc.PriKey()) ? null : GetRaw(Tabstruc.PriKey()); }
      set { this[Tabstruc.PriKey()] = value; }
    }

    public Guid IdGuid {
      get { return new FrVal(Id).Get<Guid>(); }
      set { Id = value; }
    }

    public FrRow Clone() {
      return new FrRow(Tabstruc, (object[])ItemArray.Clone()) {
        IsNewRow = IsNewRow,
        IsDirtyArray = (bool[])IsDirtyArray.Clone()
      };
    }

    public Dictionary<string, object> ToDict() {
      var dict = new Dictionary<string, object>();
      for (int i = 0; i < ColumnCount; i++) {
        dict[Tabstruc.GetColumnName(i)] = ItemArray[i] is DBNull ? null : ItemArray[i];
      }
      return dict;
    }

    public string ToJsonData() {
      return Func.ToJson(ToDict());
    }
  }
}
