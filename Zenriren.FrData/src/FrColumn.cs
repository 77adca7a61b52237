namespace Zenriren.FrData {
  using System;

  /// <summary>
  /// Definition of one column: name, .NET data type, length, nullability, key and default. A
  /// driver may remember the type the database reports (the original type) when it differs, as
  /// SQLite does for a Guid stored as a 36-character string.
  /// </summary>
  public class FrColumn {
    public string ColumnName { get; set; }

    protected Type _DataType;
    protected Type _OriginalDataType;

    public int MaxLength { get; set; }
    public int OriginalMaxLength { get; set; }
    public bool AllowDBNull { get; set; }
    public bool AutoIncrement { get; set; }
    public object DefaultValue { get; set; }
    public int Ordinal { get; set; }
    public bool IsPrimary { get; set; }

    public FrColumn() {
      MaxLength = -1;
      AllowDBNull = true;
    }

    public FrColumn(string name, Type type) : this() {
      ColumnName = name;
      _DataType = FrVal.GetValueType(type);
    }

    public FrColumn(string name, int maxVarCharLength) : this(name, typeof(string)) {
      MaxLength = maxVarCharLength;
    }

    public Type DataType() {
      return _DataType;
    }

    /// <summary>
    /// The data type by name, so that a structure keeps it through JSON.
    /// </summary>
    public string DataTypeName {
      get { return _DataType == null ? null : _DataType.FullName; }
      set { _DataType = value == null ? null : Type.GetType(value); }
    }

    /// <summary>
    /// The type the database reports; the data type where the driver noted none.
    /// </summary>
    public string OriginalDataTypeName {
      get { return (_OriginalDataType ?? _DataType) == null ? null : (_OriginalDataType ?? _DataType).FullName; }
      set { _OriginalDataType = value == null ? null : Type.GetType(value); }
    }

    public FrValueType OriginalDataType() {
      return FrVal.GetFrValueType(_OriginalDataType ?? _DataType);
    }

    /// <summary>
    /// Lower-case name without the quote characters of the SQL dialects, for lookups.
    /// </summary>
    public string ColumnNameClean() {
      return ColumnName.Trim().Trim('[', ']', '"', '`').ToLower();
    }

    /// <summary>
    /// Equal when data type and length agree (a length of 0 or less means unbounded); otherwise
    /// Column_Diff with the differences in Description.
    /// </summary>
    public FrTabstrucCompareDiff Compare(FrColumn other) {
      var diff = new FrTabstrucCompareDiff(FrTabstrucCompareDiffType.Equal, ColumnName);
      if (DataType() != other.DataType()) {
        diff.Description += "Type " + DataType() + " <> " + other.DataType() + " ";
      }
      if (System.Math.Max(MaxLength, 0) != System.Math.Max(other.MaxLength, 0)) {
        diff.Description += "Length " + MaxLength + " <> " + other.MaxLength + " ";
      }
      if (diff.Description.Length > 0) {
        diff.DiffType = FrTabstrucCompareDiffType.Column_Diff;
        diff.Description = diff.Description.Trim();
      }
      return diff;
    }

    public override bool Equals(object obj) {
      FrColumn other = obj as FrColumn;
      return other != null && ColumnNameClean() == other.ColumnNameClean() && Compare(other).DiffType == FrTabstrucCompareDiffType.Equal;
    }

    public override int GetHashCode() {
      return ColumnNameClean().GetHashCode();
    }

    public override string ToString() {
      string s = ColumnName + " " + (DataType() == null ? "?" : DataType().Name);
      if (MaxLength > 0) s += "(" + MaxLength + ")";
      if (IsPrimary) s += " PK";
      return s;
    }
  }
}
