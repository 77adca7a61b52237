/*
 * Builds a parameterised WHERE text in an FrParaStatement, with each condition in parentheses and
 * joined by NextAndOr. Field-name conditions get an automatic parameter name and an escaped field
 * from the attached FrDb, which the parameterless constructor leaves unset. Another FrWhere can be
 * merged in, and Clone copies through JSON and attaches the same database again.
 */
namespace Zenriren.FrData {
  using Zenriren.Basic;
  using System;

  public class FrWhere {
    public FrParaStatement Statement { get; set; }

    private FrDb db { get; set; }

    public FrDb Db() {
      return db;
    }

    public void Db(FrDb _db) {
      this.db = _db;
    }

    public FrLogi NextAndOr = FrLogi.And;

    public FrWhere() {
      this.Statement = new FrParaStatement();
    }

    public FrWhere(FrDb _db) {
      this.Statement = new FrParaStatement();
      this.db = _db;
    }

    public FrWhere(FrDb _db, FrLogi AndOr) {
      this.Statement = new FrParaStatement();
      this.db = _db;
      this.NextAndOr = AndOr;
    }

    public void Add(string whereStr, string paraName, object paraValue) {
      // Only a null Sqltext counts as empty; any other text, even an empty one, gets the connector
      // first. Example with And: "a=1" then "b=2" gives "(a=1) And (b=2)".
      if (Statement.Sqltext == null) {
        Statement.Sqltext = "";
      } else {
        Statement.Sqltext += " " + NextAndOr.ToString() + " ";
      }
      Statement.Sqltext += "(" + whereStr + ")";

      // With no parameter name, the text is added as is and no parameter is bound.
      if (!string.IsNullOrEmpty(paraName)) Statement.Add_Para(paraName, paraValue);
    }

    /// <summary>
    /// A leading or trailing '%' on the field name makes a LIKE with the wildcard added to the
    /// bound value. Example: "%Name" gives Name like @p with the value '%' + value. An empty name
    /// throws.
    /// </summary>
    public void Add(string FieldName, object paraValue) {
      string autoPara = Statement.AutoPara_GetNext();
      string onlyFieldName = FieldName;
      if (onlyFieldName[0] == '%' || onlyFieldName[onlyFieldName.Length - 1] == '%') {
        if (onlyFieldName[0] == '%') {
          onlyFieldName = onlyFieldName.Substring(1, onlyFieldName.Length - 1);
          // The wildcard added to the value is db.LikeWildCard, so it follows the database, while
          // the marker on the field name is always '%'.
          paraValue = db.LikeWildCard + "" + paraValue;
        }
        if (onlyFieldName[onlyFieldName.Length - 1] == '%') {
          onlyFieldName = onlyFieldName.Substring(0, onlyFieldName.Length - 1);
          paraValue = paraValue + "" + db.LikeWildCard;
        }
        string wStr = String.Format("{0} like {1}", db.Esc(onlyFieldName), autoPara);
        Add(wStr, autoPara, paraValue);
      } else {
        string wStr = string.Format("{0}={1}", db.Esc(onlyFieldName), autoPara);
        Add(wStr, autoPara, paraValue);
      }
    }

    public void Add(string whereStr) {
      Add(whereStr, null, null);
    }

    public void Add(FrLogi AndOr, FrWhere other) {
      if (string.IsNullOrEmpty(other.Statement.Sqltext)) return;
      string m;
      Statement.Migrate(other.Statement, out m);
      if (string.IsNullOrEmpty(Statement.Sqltext)) {
        Statement.Sqltext = m;
      } else {
        // The two parts are joined with the AndOr argument, not NextAndOr, and the text m that
        // Migrate returns for the other statement is what gets added.
        Statement.Sqltext = "( " + Statement.Sqltext + " ) " + AndOr.ToString() + " (" + m + " )";
      }
    }

    public bool IsEmpty() {
      return Statement.IsEmpty();
    }

    public string ToString() {
      return Statement.ToString();
    }

    public FrWhere Clone() {
      string json = Func.ToJson(this);
      FrWhere ft = Func.FromJson<FrWhere>(json);
      ft.Db(db);
      return ft;
    }
  }
}
