namespace Zenriren.FrData {
  /// <summary>
  /// A table or view as the database lists it.
  /// </summary>
  public class FrDbTable {
    public string Name;
    public bool IsView;

    public FrDbTable(string name, bool isView) {
      Name = name;
      IsView = isView;
    }
  }

  /// <summary>
  /// What a driver can do.
  /// </summary>
  public class FrDbCap {
    public bool CanListDatabases;
    public bool CanListTables;
    public bool CanReadVersion;
    public bool UseDataCommonObjects;
  }
}
