/*
 * One finding of a table-structure comparison: its kind, the column or key it concerns, and an
 * optional description that ToString adds in parentheses.
 */
namespace Zenriren.FrData {
  public class FrTabstrucCompareDiff {
    public FrTabstrucCompareDiffType DiffType { get; set; }
    public string ObjectName { get; set; } // Column name or primary key name
    public string Description { get; set; }

    public FrTabstrucCompareDiff() {
    }

    public FrTabstrucCompareDiff(FrTabstrucCompareDiffType _diffType, string _objectName) {
      DiffType = _diffType;
      ObjectName = _objectName;
      Description = "";
    }

    public override int GetHashCode() {
      // Example: Column_More and "age" hash the text "Column_Moreage".
      return (DiffType.ToString() + ObjectName).GetHashCode();
    }

    public override string ToString() {
      string s = DiffType.ToString();
      s += ": " + ObjectName;
      if (!string.IsNullOrEmpty(Description)) s += "(" + Description + ")";
      return s;
    }
  }
}
