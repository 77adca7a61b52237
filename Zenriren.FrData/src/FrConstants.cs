/*
 * Shared enumerations for the data layer: data-change actions with their pre/post stage and a
 * handler delegate, filter comparisons and logic joins, sort order, query and SQL command kinds,
 * database kinds, schema-difference kinds used by FrTabstrucCompare, and column and value types.
 */
namespace Zenriren.FrData {

  public enum FrAction {
    Create,
    Update,
    Delete
  }

  public delegate void FrActionEventHandler(object sender, FrActionEventArgs e);

  public enum FrActionStage {
    Pre,
    Post
  }

  public enum FrComp {
    Equal,
    In,
    NotEqual,
    LessThan,
    GreaterThan,
    IsNull,
    IsNotNull,
    StartsWith,
    Contains
  }

  public enum FrDbTypeEnum {
    Unknown,
    Mssql,
    Sqlite,
    Firebird,
    Csv,
    Odbc,
    Webservice,
    MySql
  }

  public enum FrLogi {
    And,
    Or
  }

  public enum FrOrderTyp {
    Asc,
    Desc
  }

  public enum FrQueryTyp {
    TableWizard,
    SqlSelect,
    ExecWithTableResult,
    ExecWithSkalarResult,
    NonResultQuery,
    unknown
  }

  public enum FrSqlCmdType {
    Select,
    Insert,
    Update,
    Delete,
    Empty
  }

  public enum FrTabstrucCompareDiffType {
    PrimaryKey_Missing,
    PrimaryKey_More,
    Column_Missing,
    Column_More,
    Column_Diff,
    Equal
  }

  public enum FrValueColumnType {
    Guid,
    String,
    Boolean,
    Byte,
    Int16,
    Int32,
    Int64,
    Double,
    Single,
    Decimal,
    Object,
    DateTime,
    UnknownType
  }

  /// <summary>
  /// Member order differs from FrValueColumnType: DateTime and Object swap places and Dbnull exists
  /// only here, so the same name can have a different underlying number in each enum.
  /// </summary>
  public enum FrValueType {
    Guid,
    String,
    Boolean,
    Byte,
    Int16,
    Int32,
    Int64,
    Double,
    Single,
    Decimal,
    DateTime,
    Object,
    Dbnull,
    UnknownType
  }
}
