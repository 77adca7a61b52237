/*
 * Compares two table structures and records what differs. It checks whether both exist, whether
 * their identifiers match ignoring case, and which primary keys and columns are present on one
 * side only or defined differently. The constructor resets all flags and runs Compare only when
 * both tables are given; IsEqual_All is true just when all four flags are. "More" findings name
 * what only the other table has, and "Missing" findings name what only this table has.
 */
namespace Zenriren.FrData {
  using Zenriren.Basic;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Reflection;

  public class FrTabstrucCompare {
    public FrTabstruc thisTab { get; set; }
    public FrTabstruc otherTab { get; set; }

    public bool IsEqual_All {
      get {
        if (!IsEqual_Exists) return false;
        if (!IsEqual_Col) return false;
        if (!IsEqual_DbTab) return false;
        if (!IsEqual_Pk) return false;
        return true;
      }
    }

    public bool IsEqual_Exists { get; set; }

    public bool IsEqual_DbTab { get; set; }

    public bool IsEqual_Pk { get; set; }

    public bool IsEqual_Col { get; set; }

    public List<FrTabstrucCompareDiff> Differences { get; set; }

    public FrTabstrucCompare(FrTabstruc _thisTab, FrTabstruc _otherTab) {
      log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      log.Debug(string.Format("Start Compare "));

      this.Differences = new List<FrTabstrucCompareDiff>();

      IsEqual_Col = false;
      IsEqual_DbTab = false;
      IsEqual_Pk = false;
      IsEqual_Exists = false;

      // A null table returns before Compare, leaving IsEqual_Exists false and Differences empty.
      if (_thisTab != null) this.thisTab = _thisTab;
      else return;

      if (_otherTab != null) {
        this.otherTab = _otherTab;
      } else return;
      IsEqual_Exists = true;

      // Errors while building this log message are ignored.
      try {
        log.Debug(string.Format("Start Compare '{0}' » '{1}'", thisTab.Ident(), otherTab.Ident()));
      } catch { }

      Compare();
    }

    /// <summary>
    /// Differences is not cleared and flags already set to true are not reset, so calling Compare
    /// again adds the same findings a second time.
    /// </summary>
    public void Compare() {
      if (thisTab.Ident().Equals(otherTab.Ident(), StringComparison.CurrentCultureIgnoreCase)) IsEqual_DbTab = true;
      // The other side's keys are trimmed and lowercased before lookup, and whatever is left in pk
      // afterwards exists only on this side. Example: this {"id","code"} and other {" ID "} remove
      // "id" and leave "code", giving one PrimaryKey_Missing.
      SafeStringList pk = new SafeStringList(thisTab.PrimaryKeys.ToList<string>());
      int pkDiffCount = 0;

      string pkLower;
      foreach (string s in otherTab.PrimaryKeys) {
        pkLower = s.Trim().ToLower();
        if (pk.Contains(pkLower)) {
          pk.Remove(pkLower);
        } else {
          pkDiffCount++;
          Differences.Add(new FrTabstrucCompareDiff(FrTabstrucCompareDiffType.PrimaryKey_More, s));
        }
      }
      foreach (string s in pk.Get()) {
        pkDiffCount++;
        Differences.Add(new FrTabstrucCompareDiff(FrTabstrucCompareDiffType.PrimaryKey_Missing, s));
      }
      if (pkDiffCount == 0) this.IsEqual_Pk = true;

      // Columns present on both sides are checked with FrColumn.Compare, and only results that are
      // not Equal are recorded.
      SafeStringList thisCol = new SafeStringList(thisTab.Columns.Select(c => c.ColumnName).ToList<string>());
      int colDiffCount = 0;

      foreach (FrColumn thatColumn in otherTab.Columns) {
        if (thisCol.Contains(thatColumn.ColumnName)) {
          thisCol.Remove(thatColumn.ColumnName);
          FrColumn thisColumn = thisTab.GetColumn(thatColumn.ColumnName);
          FrTabstrucCompareDiff diff = thisColumn.Compare(thatColumn);
          if (diff.DiffType != FrTabstrucCompareDiffType.Equal) {
            colDiffCount++;
            Differences.Add(diff);
          }
        } else {
          colDiffCount++;
          Differences.Add(new FrTabstrucCompareDiff(FrTabstrucCompareDiffType.Column_More, thatColumn.ColumnName));
        }
      }
      foreach (string s in thisCol.Get()) {
        colDiffCount++;
        Differences.Add(new FrTabstrucCompareDiff(FrTabstrucCompareDiffType.Column_Missing, s));
      }
      if (colDiffCount == 0) this.IsEqual_Col = true;
    }

    public string ToString() {
      string s = "";
      // Placeholder {4} puts Exists second in the text, though it is the last argument.
      s += String.Format("IsEqual - All:{0}, Exists:{4}, DbTab:{1}, PK:{2}, Col:{3}\r\n",
         this.IsEqual_All.ToString(),
       this.IsEqual_DbTab.ToString(),
       this.IsEqual_Pk.ToString(),
       this.IsEqual_Col.ToString(),
       IsEqual_Exists.ToString()
        );
      foreach (FrTabstrucCompareDiff diff in Differences) {
        s += diff.ToString() + "\r\n";
      }
      return s;
    }
  }
}
