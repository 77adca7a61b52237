/*
 * Adapts the generic FrDb database layer to SQLite. Each constructor fills a
 * ConnectionStringManager and then calls Init, which registers the data-source key and the
 * capability flags before the base setup. Connections, commands, adapters and parameters are built
 * as SQLite ADO.NET objects from that connection string, and the execute overrides all take one
 * shared lock before delegating to the base class. The table list is read from sqlite_master and
 * kept in the base structure cache, and CREATE TABLE text is assembled column by column by mapping
 * .NET types to SQLite type names.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Reflection;

using log4net;
using Zenriren.Basic;

namespace Zenriren.FrData
{
	public class FrDbSqlite : FrDb
	{
		/// <summary>
		/// The Exe_ overrides below all lock on this, so on one instance only one of them runs its
		/// base call at a time; it is public, so outside code can take the same lock.
		/// </summary>
		public object sqLock = new object();

		public FrDbSqlite()
		{
			connectionStringManager = new ConnectionStringManager();
			Init();
		}

		public FrDbSqlite(string _ConnectionString)
		{
			connectionStringManager = new ConnectionStringManager(_ConnectionString);
			Init();
		}

		public FrDbSqlite(ConnectionStringManager _cs)
		{
			connectionStringManager = _cs;
			Init();
		}

		/// <summary>
		/// Only the config's Database path goes into the connection string, under "Datasource"; the
		/// config's Server and ConnectionString are not read here.
		/// </summary>
		public FrDbSqlite(IConfigFrDb _cfg)
		{
			connectionStringManager = new ConnectionStringManager();
			connectionStringManager.Add("Datasource", _cfg.Database);
			Name = _cfg.Name;
			Description = _cfg.Description;
			Id(_cfg.Id());
			Init();
		}

		/// <summary>
		/// Must run after connectionStringManager is assigned, because it registers "Datasource" on
		/// it; base.Init is called only after the capabilities are set.
		/// </summary>
		private void Init()
		{
			ILog logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

			connectionStringManager.InfoFields.Add("Datasource");
			// CanListDatabases is false, which matches Get_Databases throwing.
			_DbCapabilities = new FrDbCap
			{
				CanListDatabases =false, 
				CanListTables=true, 
				CanReadVersion =true,
				UseDataCommonObjects=true
			};

			base.Init();
		}

		public override FrDbTypeEnum Get_DbmsTyp()
		{
			return FrDbTypeEnum.Sqlite;
		}


		/// <summary>
		/// Returns the data-source path, or the placeholder "NoDatabaseConnected" when that entry
		/// is missing or empty.
		/// </summary>
		public override string Get_DatabaseName()
		{
			string res = connectionStringManager.Get("datasource");
			if (string.IsNullOrEmpty(res))
			{
				res = "NoDatabaseConnected";
			}
			return res;
		}

		public override List<FrDbTable> Get_DbTables()
		{
			ILog logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

			// The cache is filled on the first call or whenever it is empty, so a database with no
			// tables rereads sqlite_master on every call.
			if (StructureCache_DbTable == null || StructureCache_DbTable.Count == 0)
			{
				logger.Debug("Reading Tables from Database...");
				// sqlite_master also lists indexes and triggers; the type filter keeps only tables
				// and views.
				FrParaStatement Statement = New_ParaStatement("select name, type from sqlite_master where type in('table', 'view')");
				FrResult FrT = Exe_Table(Statement);
				StructureCache_DbTable = new SafeStringDictionary<FrDbTable>();
				for (int i = 0; i < FrT.Count; i++)
				{
					FrRow FrR = FrT.Rows[i];
					bool is_view = false;
					// A row of type "view" marks the entry as a view; any other type, here
					// "table", leaves it false.
					if(FrR.Get<string>("type")=="view") {
						is_view = true;
					}
					FrDbTable NewDbTable = new FrDbTable(FrR.Get<string>("name"), is_view);
					StructureCache_DbTable.Add(NewDbTable.Name, NewDbTable);
				}
			}
			else
			{
				logger.Debug("Got Table-List cached...");
			}
			return StructureCache_DbTable.GetValueList();
		}

		public override string[] Get_Databases()
		{
			throw new Exception("Not Implemented.");
		}

		// Connection ###########################
		public override DbConnection Connection()
		{
			ILog logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

			if (dolog) { logger.Debug("Neue " + Get_DbmsName() + "-Connection wird aufgebaut"); }
			// This placeholder is replaced inside the try; the connection that is returned has not
			// been opened.
			SQLiteConnection conn = new SQLiteConnection();

			try
			{
				conn = new  SQLiteConnection(connectionStringManager.Get());
			}
			catch (Exception ex)
			{
				logger.Error(Func.GetExceptionText(ex, true));
				// Construction errors, for example from a malformed connection string, are logged
				// and rethrown with the DBMS type in the message.
				throw new Exception(Get_DbmsTyp().ToString() + " Connect Error", ex);
			}
			return conn;
		}

		// DataAdapter ####################################

		public override DbDataAdapter DataAdapter(string SqlString, DbConnection Connection)
		{
			// The string-based adapter and Command increment Command_Counter; the command-based
			// adapter overload does not.
			Command_Counter ++;
			// The cast throws if a connection of another provider is passed in.
			return new SQLiteDataAdapter(SqlString, (SQLiteConnection) Connection);
		}

		public override DbDataAdapter DataAdapter(DbCommand command)
		{
			return new SQLiteDataAdapter((SQLiteCommand)command);
		}

		// Command
		public override DbCommand Command(String SqlString, DbConnection Connection)
		{
			Command_Counter ++;
			return new SQLiteCommand(SqlString, (SQLiteConnection) Connection);
		}

		public override DbParameter Parameter(string Name, object value)
		{
			return new SQLiteParameter(Name, value);
		}

		public override char[] EscSymbols
		{
			// Identifiers are quoted with square brackets, a form SQLite accepts.
			get { return new char[] { '[', ']' }; }
		}

		public override char LikeWildCard
		{
			get { return '%'; }
		}
			
			
		// Statement *****************************************
		public override void AddTopCount(int TopCount, FrSqlParts SqlParts)
		{
			if (TopCount == 0)
			{
				return;
			}
		
			// Set after ORDER BY, e.g. TopCount 10 gives " LIMIT 10 "; zero means no limit
			// and adds nothing.
			SqlParts.Select_7_AfterOrder = " LIMIT " + TopCount + " ";
		}

		/// <summary>
		/// Holding sqLock serializes writes and queries issued through this instance.
		/// </summary>
		public override int Exe_NonQuery(string ExecuteSQL, KeyValueList ParameterSql, int Timeout, CommandType cmdType)
		{
			lock (sqLock)
			{
				return base.Exe_NonQuery(ExecuteSQL, ParameterSql, Timeout, cmdType);
			}
		}
		public override DataTable Exe_GetAdoSchema(FrParaStatement Statement)
		{
			lock (sqLock)
			{
				return base.Exe_GetAdoSchema(Statement);
			}
		}

		public override int Exe_Proc(string ExecuteSQL, KeyValueList ParameterSql, int TimeOut)
		{
			lock (sqLock)
			{
				return base.Exe_Proc(ExecuteSQL, ParameterSql, TimeOut);
			}
		}

		public override DataTable Exe_QueryAdo(string ExecuteSQL, KeyValueList ParameterSql, int TimeOut)
		{
			lock (sqLock)
			{
				return base.Exe_QueryAdo(ExecuteSQL, ParameterSql, TimeOut);
			}
		}

		public override object Exe_Skalar(string ExecuteSQL, KeyValueList ParameterSql, int TimeOut)
		{
			lock (sqLock)
			{
				return base.Exe_Skalar(ExecuteSQL, ParameterSql, TimeOut);
			}
		}


		
		// Create Database #######################################

		public override int Exe_CreateDatabase()
		{
			ILog logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

			// A separate manager is parsed from the current string just to read the file path out
			// of it.
			ConnectionStringManager csm = new ConnectionStringManager(connectionStringManager.Get());
			string fn = csm.Get("datasource");

			logger.Debug("Try to Create Database: '" + fn + "'");		
			logger.Debug("Connection String: " + csm.Get());
			
			int Result = 0;
			try
			{
				// Creates an empty database file at the path. The result is then 1 if the
				// connection test reports no errors and 0 otherwise.
				SQLiteConnection.CreateFile(fn);
				if (!Test_Connection().Errors)
				{
					Result = 1;
				}
			}
			catch (Exception ex)
			{
				logger.Error(Func.GetExceptionText(ex, true));
				throw new Exception(Get_DbmsName() + " Create Database Error.", ex);
			}
			// This is logged even when Result stays 0.
			logger.Debug("Database created!");
			return Result;
		}

		public override int  Exe_TruncateTable(string tableName)
		{
			// The DELETE row count is what gets returned. The VACUUM that follows reclaims file
			// space, and its own count is discarded.
			int res = Exe_NonQuery("DELETE FROM " + Esc(tableName));
			Exe_NonQuery("VACUUM");
			return res;
		}

		/// <summary>
		/// Example: columns Id (Int32, primary) and Name (string, max 50) give one line per column
		/// joined by ",\r\n", then ", PRIMARY KEY(Id)" and the closing ");". The names inside
		/// PRIMARY KEY are not passed through Esc.
		/// </summary>
		public override string Get_CreateTable(FrTabstruc ts)
		{
			string s = "CREATE TABLE ";

			s += Esc(ts.TableName);
			s += "(\r\n";

			string primaryCols = "";
			for (int i = 0; i < ts.ColumnCount; i++)
			{
				FrColumn col = ts.Columns[i];
				s += "  " + Get_CreateColumn(col) ;
				if (i < ts.ColumnCount - 1)
				{
					s = s + ",\r\n";
				}

				if (col.IsPrimary)
				{
					if (primaryCols.Length > 0)
					{
						primaryCols = primaryCols + ", ";
					}
					primaryCols = primaryCols + col.ColumnName;
				}
			}

			if (primaryCols.Length > 0)
			{
				s = s + ", PRIMARY KEY(" + primaryCols + ") \r\n";	
			}

			s = s + "\r\n)";
			s += ";";
			return s;
		}

		/// <summary>
		/// Guid is stored as VARCHAR(36), which FrColumnSqLite reads back as Guid. bool and byte
		/// both become TINYINT, double and float both become FLOAT, and any unlisted type throws.
		/// </summary>
		public override string Get_CreateColumn(FrColumn col)
		{
			string s = Esc(col.ColumnName);

			if (col.DataType() == typeof(Guid))
			{
				s = s + " VARCHAR(36)";
			}
			else if (col.DataType() == typeof(string))
			{
				if (col.MaxLength > 0)
				{
					s = s + " NVARCHAR(" + col.MaxLength + ")";
				}
				else
				{
					s = s + " TEXT";
				}
			}
			else if (col.DataType() == typeof(bool))
			{
				s = s + " TINYINT";
			}
			else if (col.DataType() == typeof(byte))
			{
				s = s + " TINYINT";
			}
			else if (col.DataType() == typeof(Int16))
			{
				s = s + " SMALLINT";
			}
			else if (col.DataType() == typeof(Int32))
			{
				s = s + " INT";
			}
			else if (col.DataType() == typeof(Int64))
			{
				s = s + " BIGINT";
			}
			else if (col.DataType() == typeof(Double))
			{
				s = s + " FLOAT";
			}
			else if (col.DataType() == typeof(float))
			{
				s = s + " FLOAT";
			}
			else if (col.DataType() == typeof(decimal))
			{
				s = s + " DECIMAL(18,4)";
			}
			else if (col.DataType() == typeof(DateTime))
			{
				s = s + " DATETIME";
			}
			else
			{
				throw new Exception("Datatype '" + col.DataType().ToString() + "' not allowed for create.");
			}

			// Primary key columns get NOT NULL even when AllowDBNull is true.
			if (col.AllowDBNull == false || col.IsPrimary == true)
			{
				s = s + " NOT NULL";
			}
			if (col.DefaultValue != null)
			{
				s = s + " DEFAULT ";
				// Numeric defaults are written as they are; everything else is single-quoted with
				// inner quotes doubled, so it's becomes 'it''s'.
				if (FrVal.IsNumericType(col.DataType()))
				{
					s = s + col.DefaultValue.ToString();
				}
				else
				{
					s = s + "'" + col.DefaultValue.ToString().Replace("'", "''") + "'";
				}
			}

			return s;
		}


		/// <summary>
		/// Wrapping the DataColumn in FrColumnSqLite applies the 36-character-string-to-Guid rule.
		/// </summary>
		public override FrColumn New_Column(DataColumn dc)
		{
			return new FrColumnSqLite(dc);
		}
		
	} // ende class FrDbSqlite


} // end namespace
