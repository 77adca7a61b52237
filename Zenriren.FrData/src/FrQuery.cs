/*
 * Describes one database query, turns it into an FrParaStatement for the FrDb it is bound to, and
 * runs it as a non-query, table or scalar call. Typ picks the route. TableWizard builds the SQL
 * through FrSqlParts from TableName, Tabstruc, Columns, TopCount, OrderBy, Where and Filter.
 * SqlSelect returns the typed statement unchanged unless such modifiers are set, and the Exec and
 * non-result types pass the statement through. Get_CountStatement reuses the same build and swaps
 * the field list for count(*). FreezeState keeps a JSON clone, and each Exe_* call passes that
 * clone with this query to ObjectCopyProperties once the database call returns.
 */
using Zenriren.Basic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Zenriren.FrData
{
  public class FrQuery
  {
    #region Properties

    /// <summary>
    /// Snapshot made by FreezeState; it is null until then, and while it is null
    /// ResetIfFrozenExists does nothing.
    /// </summary>
    FrQuery _frozen { get; set; }

    string _name { get; set; }
    public string Name
    {
      get { return _name; }
      set { _name = Zenriren.Basic.Func.StrClean(value); }
    }
    public string Description { get; set; }
    public FrQueryTyp Typ { get; set; }
    public string TableName { get; set; }
    public List<string> Columns { get; set; }

    /// <summary>
    /// Fills Columns with the plain column names from Tabstruc, but only when the list is null or
    /// empty; an existing selection is kept, and a null Tabstruc leaves everything as it is.
    /// Get_Statement_SqlParts fills the same list with escaped names instead when it finds it
    /// empty.
    /// </summary>
    public void InitalizeAllColumns()
    {
      if (Tabstruc == null) return;
      if (Columns == null || Columns.Count == 0) Columns = Tabstruc.Columns.Select(c => c.ColumnName).ToList();
    }
    /// <summary>
    /// Sets Columns back to null when it holds as many entries as Tabstruc has columns, so a full
    /// selection counts as no selection; only the count is compared, not the names.
    /// </summary>
    public void ReleaseAllColumns()
    {
      if (Columns == null || Columns.Count == 0) return;
      if (Tabstruc == null) return;
      if (Columns.Count == Tabstruc.Columns.Length) Columns = null;
    }

    /// <summary>
    /// Zero means unset; any non-zero TopStart or TopCount makes StatementModsSet true, which sends
    /// a SqlSelect query through the SqlParts build.
    /// </summary>
    public int TopStart { get; set; }
    public int TopCount { get; set; }

    public List<FrOrderBy> OrderBy { get; set; }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public FrFilter Filter { get; set; }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public FrWhere Where { get; set; }

    /// <summary>
    /// Replaces any existing Where with a new one built on the current db and the given logical
    /// operator; the overload below uses FrLogi.And.
    /// </summary>
    public void WhereInit(FrLogi orAnd)
    {
      Where = new FrWhere(db, orAnd);
    }
    public void WhereInit()
    {
      Where = new FrWhere(db, FrLogi.And);
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public FrTabstruc Tabstruc { get; set; }

    FrParaStatement _Statement { get; set; }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public FrParaStatement Statement
    {
      get { return _Statement; }
      // Assigning a statement first runs ClearQuery(false), which drops Tabstruc, Columns, the Top
      // values, Filter, Where and SqlParts, so modifiers must be set after the statement, not
      // before.
      set { ClearQuery(false); _Statement = value; }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public FrSqlParts SqlParts { get; set; }

    string _DatabaseName { get; set; }
    public string DatabaseName
    {
      // A bound db wins: its Name is returned, and the stored value is used only while db is null.
      get
      {
        // Gestion by Db
        if (db != null)
        {
          return db.Name;
        }
        else
        {
          return _DatabaseName;
        }
      }
      set { _DatabaseName = value; }
    }

    FrDb db { get; set; }
    public void Db(FrDb _frdb)
    {
      db = _frdb;
    }
    public FrDb Db() { return db; }


    /// <summary>
    /// Gates the Debug calls in the statement and execution methods; FreezeState, the count query
    /// and the count error path log regardless.
    /// </summary>
    protected bool dolog = false;
    #endregion

    //=======================================================
    #region Konstruktors / Clean

    public FrQuery()
    {
      Typ = FrQueryTyp.unknown;
    }
    /// <summary>
    /// Only types listed in FrQueryTyp_InitParaStats get an empty FrParaStatement; TableWizard and
    /// unknown start without one, and TableWizard builds its statement on demand.
    /// </summary>
    public FrQuery(FrDb _db, FrQueryTyp _typ)
    {
      db = _db;
      Typ = _typ;
      if (FrQueryTyp_InitParaStats.Contains(Typ))
      {
        Statement = new FrParaStatement();
      }
      else
      {
        // Statement muss angegeben werden !!!
      }
    }


    /// <summary>
    /// Classifies by the trimmed text: a case-insensitive leading "select" makes it SqlSelect and
    /// anything else NonResultQuery, so a text starting with another keyword cannot go through
    /// Exe_QueryTable when built with this constructor.
    /// </summary>
    public FrQuery(FrDb _db, string _sqlStatement)
    {
      db = _db;
      _sqlStatement = _sqlStatement.Trim();
      Statement = new FrParaStatement();
      Statement.Sqltext = _sqlStatement;
      if (_sqlStatement.StartsWith("select", StringComparison.CurrentCultureIgnoreCase))
      {
        Typ = FrQueryTyp.SqlSelect;
      }
      else
      {
        Typ = FrQueryTyp.NonResultQuery;
      }
    }

    /// <summary>
    /// Same as above, but the caller fixes Typ; this is needed for the Exec types, whose text need
    /// not start with select.
    /// </summary>
    public FrQuery(FrDb _db, string _sqlStatement, FrQueryTyp _typ)
    {
      db = _db;
      _sqlStatement = _sqlStatement.Trim();
      Statement = new FrParaStatement();
      Statement.Sqltext = _sqlStatement;
      Typ = _typ;
    }

    /// <summary>
    /// Resets every modifier while Name, Typ, TableName, OrderBy and db are kept; only true also
    /// drops the statement.
    /// </summary>
    public void ClearQuery(bool ClearAlsoStatement)
    {
      Tabstruc = null;
      Columns = null;
      TopStart = 0;
      TopCount = 0;
      Filter = null;
      Where = null;
      SqlParts = null;
      if (ClearAlsoStatement) _Statement = null;
    }

    public void ClearQuery()
    {
      ClearQuery(true);
    }

    /// <summary>
    /// OrderBy and Columns are not counted, so a SqlSelect query with only OrderBy set is returned
    /// unchanged.
    /// </summary>
    public bool StatementModsSet()
    {
      if (TopStart != 0) return true;
      else if (TopCount != 0) return true;
      else if (Filter != null) return true;
      else if (Where != null) return true;
      else return false;
    }


    #endregion

    //=======================================================
    #region Get Statement


    public FrParaStatement Get_Statement()
    {
      var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      if (dolog) log.Debug("Get_Statement: '" + Typ.ToString());
      FrParaStatement res = null;

      // Any Typ not handled below, including unknown, ends in the "Not Impl." exception.
      if (Typ == FrQueryTyp.TableWizard)
        res = Get_Statement_SqlParts();
      else if (Typ == FrQueryTyp.SqlSelect)
      {
        if (StatementModsSet())
        {
          // The typed text is parsed into new SqlParts on every call, and its parameters are set
          // aside and merged into the rebuilt statement. A WHERE parsed from the text is
          // overwritten whenever Where or Filter yields a clause.
          SqlParts = new FrSqlParts(Statement.Sqltext);
          var pars = Statement.Parameters;
          res = Get_Statement_SqlParts();
          res.MigrateParameter(pars);
        }
        else
        {
          res = Statement;
        }
      }
      else if (Typ == FrQueryTyp.ExecWithSkalarResult)
        res = Get_Statement_Exec();
      else if (Typ == FrQueryTyp.ExecWithTableResult)
        res = Get_Statement_Exec();
      else if (Typ == FrQueryTyp.NonResultQuery)
        res = Get_Statement_Exec();
      //--------
      else
        throw new Exception("Not Impl.");
      // Result
      if (dolog) log.Debug("Result Statement:\r\n" + res.ToString());
      return res;
    }

    private FrParaStatement Get_Statement_SqlParts()
    {
      var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      FrParaStatement res = new FrParaStatement();
      // Without prepared parts the FROM target is the escaped TableName; parts prepared by the
      // SqlSelect route keep their parsed FROM.
      if (SqlParts == null)
      {
        SqlParts = new FrSqlParts();
        SqlParts.Select_4b_FromTable = db.Esc(TableName);
      }
      // Cloumns (Fields)
      if (Tabstruc != null)
      {
        // The escaped names are stored back into Columns, so later calls reuse them and
        // ReleaseAllColumns can reset them.
        if (Columns == null || Columns.Count == 0)
        {
          // liste noch nicht vorhanden => pupulate from Tabledef
          Columns = Tabstruc.Columns.Select(cl => db.Esc(cl.ColumnName)).ToList();
        }
        // Example: Columns a and b give Select_3_Flds "a, b"; without Tabstruc the field list
        // stays as parsed, or unset for fresh parts.
        SqlParts.Select_3_Flds = String.Join(", ", Columns.ToArray());
      }
      // TopCount
      if (TopCount > 0)
      {
        // How the limit is written into the parts is left to db.AddTopCount.
        db.AddTopCount(TopCount, SqlParts);
      }
      // OrderBy
      if (OrderBy != null && OrderBy.Count > 0)
      {
        // Each entry becomes the escaped column, a space and the enum name of OrderDir, joined by
        // commas; this replaces any ORDER BY parsed from the text.
        var ordBy = OrderBy.Select(or => db.Esc(or.ColumnName) + " " + or.OrderDir.ToString()).ToArray();
        SqlParts.Select_6_OrderBy = " ORDER BY " + String.Join(", ", ordBy);
      }
      // Where
      FrParaStatement where = null;
      // Where.Statement is used by reference; the AND merge below builds a new statement, so the
      // one owned by Where stays as it is when the statement is built again.
      if (Where != null && !Where.IsEmpty()) where = Where.Statement;
      //Filter
      if (Filter != null && !Filter.IsEmpty())
      {
        var filterStatement = Filter.ToWhereClause(db);
        if (!filterStatement.IsEmpty())
        {
          if (where == null)
          {
            where = filterStatement;
          }
          else
          {
            FrParaStatement both = new FrParaStatement();
            // Both clauses are wrapped in parentheses so an OR inside either part cannot bind
            // across the AND; the text of each side is whatever both.Migrate returns for it.
            both.Sqltext = "(" + both.Migrate(where) + ") AND (" + both.Migrate(filterStatement) + ")";
            where = both;
          }
        }
      }
      if (where != null && !where.IsEmpty())
      {
        SqlParts.Select_5_Where = " WHERE " + where.Sqltext;
        // The parameters of the final where clause are copied into the result so the placeholders
        // in its text can be bound.
        res.MigrateParameter(where.Parameters);
      }
      // Select_Get is called directly, so the result is always a SELECT whatever the parts would
      // report as Typ.
      res.Sqltext = SqlParts.Select_Get();
      return res;
    }

    private FrParaStatement Get_Statement_Exec()
    {
      // for already directly typed Statements for Exec, just return the original.
      return Statement;
    }

    #endregion

    //=======================================================
    #region Get Count-Statement
    public FrParaStatement Get_CountStatement()
    {
      var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      if (dolog) log.Debug("Get_Statement: '" + Typ.ToString());
      // TopCount is set aside while the count is built and restored below, so the query keeps
      // its limit for the next Get_Statement call.
      int topCount = TopCount;
      TopCount = 0; // Limit wird für Count normalerweise nicht verwendet
      FrParaStatement adqStat = null;

      // Take the base statement, then modify its SqlParts to extract only a count(*)
      // and migrate the parameters into the new statement

      if (Typ == FrQueryTyp.TableWizard)
      {
        adqStat = Get_Statement_SqlParts();
      }
      else if (Typ == FrQueryTyp.SqlSelect)
      {
        // Built like the query itself, so Where and Filter set on a SqlSelect query are in the
        // count. For types other than TableWizard and SqlSelect, adqStat stays null and the next
        // line throws.
        adqStat = Get_Statement();
      }
      TopCount = topCount;

      //Modify for select count(*)

      var sqlPrt = new FrSqlParts(adqStat.Sqltext);
      sqlPrt.Select_3_Flds = "count(*)";
      sqlPrt.Select_6_OrderBy = "";
      sqlPrt.Select_7_AfterOrder = "";
      var result = new FrParaStatement(sqlPrt.Get_Sql());
      var pars = adqStat.Parameters;
      result.MigrateParameter(pars);
      return result;
    }
    #endregion

    //=======================================================
    #region Exe Non-Query1
    public int Exe_CountStatement()
    {
      var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      log.Debug("Count Query");
      // Any failure while building, executing or converting to int is logged and reported as -1,
      // so callers must treat -1 as an error, not as a count.
      try
      {
        var frval = new FrVal(db.Exe_Skalar(Get_CountStatement()));
        return frval.Get<int>();
      }
      catch (Exception ex)
      {
        log.Error("Error Count: \r\n" + ex.PpString());
        return -1;
      }
    }
    #endregion

    //=======================================================
    #region Migration
    int _MigrationNonQuery_Counter { get; set; }

    public int MigrationNonQuery_Counter()
    {
      return _MigrationNonQuery_Counter;
    }

    public void MigrateNonQuery(FrQuery other)
    {
      var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

      // Migrate the Counter
      int counter = _MigrationNonQuery_Counter++;
      if (dolog) log.Debug("Migrate other Statement: " + counter);
      // Needs a Statement on both queries, so only queries that got one from a constructor or the
      // setter can take part.
      Statement.MigrateOtherNonQuery(other.Statement);
    }

    #endregion


    //=======================================================
    #region Execute_NonQuery
    public int Exe_NonQuery()
    {
      var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      if (dolog) log.Debug("Start Execute_NonQuery");
      // Only NonResultQuery is accepted; ResetIfFrozenExists runs after the database call returns,
      // not when it throws.
      if (Typ != FrQueryTyp.NonResultQuery)
      {
        throw new Exception(String.Format("Statementtype '{0}' not valid for Execute_NonQuery().", Typ.ToString()));
      }
      var res = db.Exe_NonQuery(Get_Statement());
      ResetIfFrozenExists();
      return res;
    }
    #endregion

    //=======================================================
    #region Execute-Query                   
    public FrResult Exe_QueryTable()
    {
      var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      if (dolog) log.Debug("Start Execute_QueryTable");
      // TableWizard, SqlSelect and ExecWithTableResult are accepted; every other type throws
      // before anything is built.
      if (!FrQueryTyp_TableResult.Contains(Typ))
      {
        throw new Exception(String.Format("Statementtype '{0}' not valid for Execute_QueryTable().", Typ.ToString()));
      }
      var res = db.Exe_Table(Get_Statement());
      ResetIfFrozenExists();
      return res;
    }
    #endregion

    //=======================================================
    #region Execute-Skalar
    public FrVal Exe_QuerySkalar()
    {
      var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      if (dolog) log.Debug("Start Execute_QueryTable");
      if (Typ != FrQueryTyp.ExecWithSkalarResult)
      {
        throw new Exception(String.Format("Statementtype '{0}' not valid for Execute_QuerySkalar().", Typ.ToString()));
      }
      var o = db.Exe_Skalar(Get_Statement());
      var v = new FrVal(o);
      ResetIfFrozenExists();
      return v;
    }
    #endregion

    //=======================================================
    #region Execute_Generic
    public T Exe<T>()
    {
      var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

      // T selects the execution route, and Typ must fit that route or the called method throws;
      // the cast through Object boxes the result so it can be returned as T.
      if (typeof(T) == typeof(Int32))
      {
        var o = this.Exe_NonQuery();
        return (T)(Object)o;
      }
      else if (typeof(T) == typeof(FrResult))
      {
        var o = this.Exe_QueryTable();
        return (T)(Object)o;
      }
      else if (typeof(T) == typeof(FrVal))
      {
        var o = this.Exe_QuerySkalar();
        return (T)(Object)o;
      }
      else
      {
        throw new Exception("Type T not allowed, use: Int32 (NonQuery), FrTable (Query), FrValue (Skalar) ");
      }
    }
    #endregion

    //=======================================================
    #region Query('XyTab') -- better identical to Exe_QueryTable
    /// <summary>
    /// Executerequest using QueryTable and return the result
    /// Currently use: use Exe_QueryTable by now for new coding
    /// </summary>
    /// <returns></returns>

    public FrResult Exe()
    {
      return Exe_QueryTable();
    }
    #endregion

    //=======================================================

    #region CustomAccessors
    public static FrQueryTyp[] FrQueryTyp_TableResult
    {
      get
      {
        // A new array is built on each read, so a caller changing the returned array does not
        // change the sets.
        return new FrQueryTyp[] { FrQueryTyp.TableWizard, FrQueryTyp.SqlSelect, FrQueryTyp.ExecWithTableResult };
      }
    }
    public static FrQueryTyp[] FrQueryTyp_InitParaStats
    {
      get
      {
        return new FrQueryTyp[] { FrQueryTyp.SqlSelect, FrQueryTyp.ExecWithSkalarResult, FrQueryTyp.ExecWithTableResult, FrQueryTyp.NonResultQuery };
      }
    }

    string _Ident
    {
      get
      {
        // Example: DatabaseName main and Name orders give "main.orders"; with no database name, or
        // an empty one, only Name is returned.
        string res = "";
        if (DatabaseName != null) res += DatabaseName;
        if (res.Length > 0) res += ".";
        res += Name;
        return res;
      }
    }
    public string Ident()
    {
      return _Ident;
    }

    public FrQuery Clone()
    {
      // The copy comes from a JSON round trip and gets db attached explicitly afterwards, so
      // original and copy share the same FrDb.
      string json = Zenriren.Basic.Func.ToJson(this);
      var o = Zenriren.Basic.Func.FromJson<FrQuery>(json);
      o.Db(db);
      return o;
    }

    public void FreezeState()
    {
      var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      // Calling this again replaces the earlier snapshot with the current state.
      _frozen = Clone();
      log.Debug("FrQuery Frozen-Backup created: " + Name);
    }

    public void ResetIfFrozenExists()
    {
      var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      if (_frozen == null)
      {
      }
      else
      {
        // Passes the snapshot and this query to ObjectCopyProperties; _frozen itself stays set, so
        // the same snapshot is handed over after every later execution.
        Zenriren.Basic.Func.ObjectCopyProperties(_frozen, this);
      }
    }

    #endregion
  }

}
