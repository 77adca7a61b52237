namespace Zenriren.FrData {
  using System.Collections.Generic;
  using Zenriren.Basic;

  /// <summary>
  /// Result of a query: its structure, its rows and the database it came from.
  /// </summary>
  public class FrResult {
    public FrTabstruc Tabstruc { get; set; }
    public SafeList<FrRow> Rows = new SafeList<FrRow>();
    public FrDb db { get; set; }

    public int Count {
      get { return Rows.Count; }
    }

    public FrRow New_Row() {
      return Tabstruc.New_Row();
    }
  }

  /// <summary>
  /// JSON form of a result: its rows as column/value dictionaries. ToResult reads them back into
  /// new rows of a known structure, every given value set (and so marked for an insert).
  /// </summary>
  public class FrResultSerialized {
    public List<Dictionary<string, object>> Rows { get; set; }

    public FrResultSerialized() {
      Rows = new List<Dictionary<string, object>>();
    }

    public FrResultSerialized(FrResult result) : this() {
      foreach (FrRow row in result.Rows.Get()) {
        Rows.Add(row.ToDict());
      }
    }

    FrTabstruc tabstruc;

    public FrResultSerialized(FrTabstruc ts, string json) {
      tabstruc = ts;
      Rows = Func.FromJson<FrResultSerialized>(json).Rows;
    }

    public FrResult ToResult(FrDb db) {
      var res = new FrResult() { Tabstruc = tabstruc, db = db };
      foreach (var values in Rows) {
        res.Rows.Add(new FrRow(tabstruc, values));
      }
      return res;
    }
  }
}
