/*
 * Settings for one database connection: its kind, a full connection string or the server,
 * database, port, charset and credential parts, column and string separator characters, split and
 * trim switches, an ODBC type, and a factory that builds the FrDb from them.
 */
namespace Zenriren.FrData {
  using Zenriren.Basic;
  using System;

  public interface IConfigFrDb : IConfig {
    String Name { get; set; }

    String Description { get; set; }

    Guid Id();

    void Id(Guid id);

    FrDbTypeEnum DbType { get; set; }

    String ConnectionString { get; set; }

    String Server { get; set; }

    String Database { get; set; }

    bool IntegradedSecurity { get; set; }

    String User { get; set; }

    String Password { get; set; }

    String CharSet { get; set; }

    /// <summary>
    /// Tcp-Port
    /// </summary>
    String Port { get; set; }

    Char SeparatorColumns { get; set; }

    Char SeparatorString { get; set; }

    bool UseDetailedSplit { get; set; }

    bool AutoTrim { get; set; }

    String OdbcTyp { get; set; }

    FrDb Create_FrDb();
  }
}
