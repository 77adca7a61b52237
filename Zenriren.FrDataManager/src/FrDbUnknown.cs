/*
 * Implements the FrDb database class for a DBMS whose type is Unknown. It cannot connect or query:
 * every capability flag is switched off, and the connection, adapter, command, parameter, database
 * listing and creation members throw. It still produces SQL text, adding TOP clauses and building
 * CREATE TABLE statements column by column through Get_CreateColumn.
 */
using System;
using System.Collections.Generic;
using Zenriren.Basic;
using System.Data.Common;

namespace Zenriren.FrData
{
    public class FrDbUnknown : FrDb
    {

        /// <summary>
        /// Every constructor assigns connectionStringManager before calling Init, because Init
        /// writes to its InfoFields.
        /// </summary>
        public FrDbUnknown()
        {
            connectionStringManager = new ConnectionStringManager();
            Init();
        }

        public FrDbUnknown(string _ConnectionString)
        {
            connectionStringManager = new ConnectionStringManager(_ConnectionString);
            Init();
        }
        public FrDbUnknown(ConnectionStringManager _cs)
        {
            connectionStringManager = _cs;
            Init();
        }
        /// <summary>
        /// Takes only Name, Description and the identifier from the config; its connection settings
        /// are not read. On a ConfigFrDb, reading _cfg.Id() generates and stores a Guid if none was
        /// set, so config and database end up sharing it.
        /// </summary>
        public FrDbUnknown(IConfigFrDb _cfg)
        {
            connectionStringManager = new ConnectionStringManager();
            Name = _cfg.Name;
            Description = _cfg.Description;
            Id(_cfg.Id());
            Init();
        }

        protected void Init()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            // Registers the "data source" key in InfoFields before the base initialisation runs.
            connectionStringManager.InfoFields.Add("data source");
            
            // Every capability is off, so callers that consult these flags won't attempt database
            // or table listing, version reading or the data-common objects.
            _DbCapabilities = new FrDbCap();
            _DbCapabilities.CanListDatabases = false;
            _DbCapabilities.CanListTables = false;
            _DbCapabilities.CanReadVersion = false;
            _DbCapabilities.UseDataCommonObjects = false;

            // Base initialisation runs last, after the capabilities object exists.
            base.Init();
        }

        public override FrDbTypeEnum Get_DbmsTyp()
        {
            return FrDbTypeEnum.Unknown;
        }

        public override string Get_DatabaseName()
        {
            // E.g. Name "Sales" gives "Unknown Sales".
            return "Unknown " + Name;
        }

        public override List<FrDbTable> Get_DbTables()
        {
            throw new Exception("not implemented.");
        }

        /// <summary>
        /// dbmsSpecific: get array with databases
        /// </summary>
        /// <returns></returns>
        public override string[] Get_Databases()
        {
            Exception ex = new Exception("Not Implemented.");
            throw (ex);
        }
        public override DbConnection Connection()
        {
            throw new Exception("Not Implemented.");
        }
        public override DbDataAdapter DataAdapter(string SqlString, DbConnection Connection)
        {
            throw new Exception("Not Implemented.");
        }
        /// <summary>
        /// Create DataAdapter from DbCommand
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public override DbDataAdapter DataAdapter(DbCommand command)
        {
            throw new Exception("Not Implemented.");
        }
        public override DbCommand Command(string SqlString, DbConnection Connection)
        {
            throw new Exception("Not Implemented.");
        }
        public override DbParameter Parameter(string Name, object value)
        {
            throw new Exception("Not Implemented.");
        }
        /// <summary>
        /// Square brackets quote identifiers, as in SQL Server syntax.
        /// </summary>
        public override char[] EscSymbols { get { return new char[] { '[', ']' }; } }
        public override char LikeWildCard { get { return '%'; } }
        /// <summary>
        /// A TopCount of zero leaves the SQL unchanged; any other value, e.g. 10, sets
        /// Select_2_BeforeFlds to " TOP 10 " so the limit sits before the field list.
        /// </summary>
        public override void AddTopCount(int TopCount, FrSqlParts SqlParts)
        {
            if (TopCount == 0)
                return;

            SqlParts.Select_2_BeforeFlds = " TOP " + TopCount + " ";
        }

        public override int Exe_CreateDatabase()
        {
            Exception ex = new Exception("Not Implemented.");
            throw (ex);
        }

        /// <summary>
        /// Puts one indented column definition per line, with commas between them and none after
        /// the last, e.g. two columns give "CREATE TABLE &lt;name&gt;(\r\n  a,\r\n  b\r\n);". A
        /// structure with no columns yields an empty parenthesised body, and an unsupported column
        /// type aborts the whole statement through Get_CreateColumn's exception.
        /// </summary>
        public override string Get_CreateTable(FrTabstruc ts)
        {
            string sqltxt = "";

            // create table
            sqltxt = "CREATE TABLE ";
            sqltxt += Esc(ts.TableName);
            sqltxt += "(\r\n";
            for (int i = 0; i < ts.ColumnCount; i++)
            {
                FrColumn col = ts.Columns[i];
                sqltxt += "  " + Get_CreateColumn(col);
                if (i < (ts.ColumnCount - 1))
                {
                    sqltxt += ",\r\n";
                }
            }
            sqltxt += "\r\n);";

            return sqltxt;
        }

        /// <summary>
        /// Maps the column's CLR type to an SQL type: bool and Byte both become TINYINT, double and
        /// float both FLOAT, decimal always DECIMAL(18,4), and strings NVARCHAR sized by MaxLength.
        /// NOT NULL is appended before PRIMARY KEY, e.g. a non-null primary string of length 50
        /// gives "&lt;name&gt; NVARCHAR(50) NOT NULL PRIMARY KEY". Any other type throws.
        /// </summary>
        public override string Get_CreateColumn(FrColumn col)
        {
            string sqlcol = Esc(col.ColumnName);
            if (col.DataType() == typeof(System.Guid))
            {
                sqlcol += " UNIQUEIDENTIFIER";
            }
            else if (col.DataType() == typeof(string))
            {
                sqlcol += " NVARCHAR(" + col.MaxLength + ")";
            }
            else if (col.DataType() == typeof(bool))
            {
                sqlcol += " TINYINT";
            }
            else if (col.DataType() == typeof(Byte))
            {
                sqlcol += " TINYINT";
            }
            else if (col.DataType() == typeof(Int16))
            {
                sqlcol += " SMALLINT";
            }
            else if (col.DataType() == typeof(Int32))
            {
                sqlcol += " INT";
            }
            else if (col.DataType() == typeof(Int64))
            {
                sqlcol += " BIGINT";
            }
            else if (col.DataType() == typeof(double))
            {
                sqlcol += " FLOAT";
            }
            else if (col.DataType() == typeof(float))
            {
                sqlcol += " FLOAT";
            }
            else if (col.DataType() == typeof(decimal))
            {
                sqlcol += " DECIMAL(18,4)";
            }
            else if (col.DataType() == typeof(DateTime))
            {
                sqlcol += " DATETIME";
            }
            else
            {
                throw new Exception("Datatype '" + col.DataType().ToString() + "' not allowed for create.");
            }
            if (col.AllowDBNull == false)
            {
                sqlcol += " NOT NULL";
            }
            if (col.IsPrimary == true)
            {
                sqlcol += " PRIMARY KEY";
            }
            return sqlcol;
        }

    }
}
