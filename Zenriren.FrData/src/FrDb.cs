namespace Zenriren.FrData {
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Data.Common;
  using System.Linq;
  using Zenriren.Basic;

  /// <summary>
  /// Database access. A driver (FrDbSqlite, FrDbUnknown) overrides the virtual members that speak
  /// its ADO.NET provider and SQL dialect; this class does the provider-neutral work over them:
  /// running statements with parameters, reading results into FrResult, the schema of a table,
  /// CREATE and ALTER TABLE, and the factories for queries, rows and values. A plain FrDb stands
  /// for an unknown database: everything that needs a driver throws.
  /// </summary>
  public class FrDb : IDisposable {
    protected ConnectionStringManager connectionStringManager;
    protected FrDbCap _DbCapabilities;
    protected SafeStringDictionary<FrDbTable> StructureCache_DbTable;
    protected bool dolog = false;
    protected int Command_Counter;

    public string Name { get; set; }
    public string Description { get; set; }
    public bool UseTableSchemaName { get; set; }

    /// <summary>
    /// Command timeout in seconds for the statements run through FrParaStatement.
    /// </summary>
    public int Timeout = 60;

    Guid _id;
    public void Id(Guid id) {
      _id = id;
    }

    public FrDb() {
      connectionStringManager = new ConnectionStringManager();
      _DbCapabilities = new FrDbCap();
      Init();
    }

    protected void Init() {
      StructureCache_DbTable = new SafeStringDictionary<FrDbTable>();
    }

    public void Dispose() {
      StructureCache_DbTable = null;
    }

    public override string ToString() {
      return Get_DbmsName() + " " + Name + " (" + connectionStringManager.Info2() + ")";
    }

    #region driver specific

    static Exception NotImplemented() {
      return new Exception("Not Implemented.");
    }

    public virtual FrDbTypeEnum Get_DbmsTyp() {
      return FrDbTypeEnum.Unknown;
    }

    public string Get_DbmsName() {
      return Get_DbmsTyp().ToString();
    }

    public virtual string Get_DatabaseName() {
      return Name;
    }

    public virtual List<FrDbTable> Get_DbTables() {
      throw NotImplemented();
    }

    public virtual string[] Get_Databases() {
      throw NotImplemented();
    }

    public virtual DbConnection Connection() {
      throw NotImplemented();
    }

    public virtual DbDataAdapter DataAdapter(string sql, DbConnection conn) {
      throw NotImplemented();
    }

    public virtual DbDataAdapter DataAdapter(DbCommand cmd) {
      throw NotImplemented();
    }

    public virtual DbCommand Command(string sql, DbConnection conn) {
      throw NotImplemented();
    }

    public virtual DbParameter Parameter(string name, object value) {
      throw NotImplemented();
    }

    public virtual char[] EscSymbols {
      get { return new char[] { '[', ']' }; }
    }

    public virtual char LikeWildCard {
      get { return '%'; }
    }

    public virtual void AddTopCount(int top, FrSqlParts parts) {
      throw NotImplemented();
    }

    public virtual int Exe_CreateDatabase() {
      throw NotImplemented();
    }

    public virtual string Get_CreateTable(FrTabstruc ts) {
      throw NotImplemented();
    }

    public virtual string Get_CreateColumn(FrColumn col) {
      throw NotImplemented();
    }

    /// <summary>
    /// A column of the driver's kind from an ADO.NET column; here a plain FrColumn.
    /// </summary>
    public virtual FrColumn New_Column(DataColumn dc) {
      return new FrColumn(dc.ColumnName, dc.DataType) {
        MaxLength = dc.MaxLength,
        AllowDBNull = dc.AllowDBNull,
        AutoIncrement = dc.AutoIncrement,
        Ordinal = dc.Ordinal
      };
    }

    public virtual int Exe_TruncateTable(string table) {
      return Exe_NonQuery("TRUNCATE TABLE " + Esc(table));
    }

    #endregion

    #region execute

    public DbCommand Exe_CommandAddPara(DbCommand cmd, KeyValueList parameters) {
      if (parameters != null) {
        foreach (KeyValue kv in parameters) {
          cmd.Parameters.Add(Parameter(kv.key, kv.value ?? DBNull.Value));
        }
      }
      return cmd;
    }

    /// <summary>
    /// Opens a connection, prepares the command with its parameters, runs the action on it and
    /// closes the connection again.
    /// </summary>
    T Run<T>(string sql, KeyValueList parameters, int timeout, CommandType cmdType, Func<DbCommand, T> action) {
      if (dolog) log4net.LogManager.GetLogger(typeof(FrDb)).Debug(Name + ": " + sql);
      using (DbConnection conn = Connection()) {
        DbCommand cmd = Exe_CommandAddPara(Command(sql, conn), parameters);
        cmd.CommandTimeout = timeout;
        cmd.CommandType = cmdType;
        conn.Open();
        return action(cmd);
      }
    }

    public virtual int Exe_NonQuery(string sql, KeyValueList ParameterSql, int Timeout, CommandType cmdType) {
      return Run(sql, ParameterSql, Timeout, cmdType, cmd => cmd.ExecuteNonQuery());
    }

    public int Exe_NonQuery(string sql) {
      return Exe_NonQuery(sql, null, Timeout, CommandType.Text);
    }

    public int Exe_NonQuery(FrParaStatement statement) {
      return Exe_NonQuery(statement.Sqltext, statement.Parameters_ToKeyValue(), Timeout, CommandType.Text);
    }

    public virtual int Exe_Proc(string sql, KeyValueList p, int timeout) {
      return Run(sql, p, timeout, CommandType.StoredProcedure, cmd => cmd.ExecuteNonQuery());
    }

    public virtual object Exe_Skalar(string sql, KeyValueList p, int timeout) {
      return Run(sql, p, timeout, CommandType.Text, cmd => cmd.ExecuteScalar());
    }

    public object Exe_Skalar(FrParaStatement statement) {
      return Exe_Skalar(statement.Sqltext, statement.Parameters_ToKeyValue(), Timeout);
    }

    /// <summary>
    /// The rows of a query. The table is named after the base table of its first column, so that
    /// rows of a plain table query can be written back and the rows of a join count as rows of
    /// its first table. The keys of the joined tables are not enforced: an outer join gives rows
    /// with an empty key.
    /// </summary>
    public virtual DataTable Exe_QueryAdo(string sql, KeyValueList p, int timeout) {
      return Run(sql, p, timeout, CommandType.Text, cmd => {
        using (DbDataReader reader = cmd.ExecuteReader()) {
          DataTable dt = new DataTable(BaseTableName(reader.GetSchemaTable()));
          new DataSet() { EnforceConstraints = false }.Tables.Add(dt);
          dt.Load(reader);
          return dt;
        }
      });
    }

    /// <summary>
    /// The structure of a query's result, with its keys, without reading rows.
    /// </summary>
    public virtual DataTable Exe_GetAdoSchema(FrParaStatement statement) {
      return Run(statement.Sqltext, statement.Parameters_ToKeyValue(), Timeout, CommandType.Text, cmd => {
        using (DbDataReader reader = cmd.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo)) {
          DataTable schema = reader.GetSchemaTable();
          DataTable dt = new DataTable(BaseTableName(schema));
          dt.Load(reader);
          dt.PrimaryKey = schema.Rows.Cast<DataRow>()
            .Where(r => r["IsKey"] is bool && (bool)r["IsKey"] && !(r["IsHidden"] is bool && (bool)r["IsHidden"]))
            .Select(r => dt.Columns[(string)r["ColumnName"]]).Where(c => c != null).ToArray();
          return dt;
        }
      });
    }

    static string BaseTableName(DataTable schema) {
      if (schema == null || schema.Rows.Count == 0 || !schema.Columns.Contains("BaseTableName")) return "";
      return schema.Rows[0]["BaseTableName"] as string ?? "";
    }

    public FrResult Exe_Table(FrParaStatement statement) {
      return ToFrData(Exe_QueryAdo(statement.Sqltext, statement.Parameters_ToKeyValue(), Timeout));
    }

    /// <summary>
    /// An ADO.NET table as FrResult; its rows count as read from the database.
    /// </summary>
    public FrResult ToFrData(DataTable dt) {
      var res = new FrResult() { db = this, Tabstruc = new FrTabstruc(this, dt) };
      foreach (DataRow dr in dt.Rows) {
        res.Rows.Add(new FrRow(res.Tabstruc, dr.ItemArray) { IsNewRow = false });
      }
      return res;
    }

    public MethodResult Test_Connection() {
      MethodResult res = new MethodResult(false);
      try {
        using (DbConnection conn = Connection()) {
          conn.Open();
          res.MessageInfo = "Verbindung ok: " + Get_DbmsName() + " " + Get_DatabaseName();
        }
      } catch (Exception ex) {
        res.MessageError = "Verbindungsfehler " + Get_DbmsName() + " " + Get_DatabaseName() + ": " + ex.PpString();
      }
      return res;
    }

    public string Get_ServerVersion() {
      using (DbConnection conn = Connection()) {
        conn.Open();
        return conn.ServerVersion;
      }
    }

    #endregion

    #region structure

    public string Esc(string identifier) {
      return EscSymbols[0] + identifier + EscSymbols[1];
    }

    /// <summary>
    /// The structure of a table as the database holds it; throws when there is no such table.
    /// </summary>
    public FrTabstruc Get_Tabstruc(string name) {
      DataTable dt = Exe_GetAdoSchema(New_ParaStatement("SELECT * FROM " + Esc(name)));
      FrTabstruc ts = new FrTabstruc(this, dt);
      ts.TableName = name;
      ts.Typ = FrQueryTyp.TableWizard;
      return ts;
    }

    public FrTable Get_Table(string name) {
      return new FrTable(Get_Tabstruc(name));
    }

    public int Exe_CreateTable(FrTabstruc ts) {
      int res = Exe_NonQuery(Get_CreateTable(ts));
      StructureCache_DbTable = new SafeStringDictionary<FrDbTable>();
      return res;
    }

    public int Exe_AlterTable_AddColumn(FrTabstruc ts, string columnName) {
      return Exe_NonQuery("ALTER TABLE " + Esc(ts.TableName) + " ADD " + Get_CreateColumn(ts.GetColumn(columnName)));
    }

    #endregion

    #region factories

    public FrQueryBuilder QueryBuilder {
      get { return new FrQueryBuilder(this); }
    }

    public FrParaStatement New_ParaStatement(string sql) {
      return new FrParaStatement(sql);
    }

    public FrQuery New_Query(FrQueryTyp typ) {
      return new FrQuery(this, typ);
    }

    public FrQuery New_Query(string sql) {
      return new FrQuery(this, sql);
    }

    public FrSqlParts New_SqlParts(string sql) {
      return new FrSqlParts(sql);
    }

    public FrTable New_Table() {
      return new FrTable(this);
    }

    public FrTabstruc New_Tabstruc(string tableName) {
      return new FrTabstruc(this, tableName);
    }

    public FrRow New_Row(FrTabstruc ts) {
      return new FrRow(ts, Enumerable.Repeat<object>(DBNull.Value, ts.ColumnCount).ToArray());
    }

    public FrRow New_Row(FrTabstruc ts, object[] items) {
      return new FrRow(ts, items);
    }

    public FrVal New_Val() {
      return new FrVal();
    }

    public FrVal New_Val(object o) {
      return new FrVal(o);
    }

    #endregion
  }
}
