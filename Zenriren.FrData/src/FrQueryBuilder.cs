using System;
using System.Collections.Generic;
using Zenriren.Basic;

namespace Zenriren.FrData {
	/// <summary>
	/// Klasse zum Bauen von Queries, 
	/// meistens mit Parametrisierter Sql-Erfassung
	/// Nach dem Bauen muss das Query mittels FrQuery.Execute ausgeführt werden.
	/// </summary>
	public class FrQueryBuilder {
		public FrQueryBuilder(FrDb _db) {
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			db = _db;
			log.Debug("Ctor for " + db.ToString());

		}

		protected bool dolog=false;
		public FrDb db { get; set; }

		/// <summary>
		/// Verwendet Tabelle als Statement
		/// </summary>
		/// <param name="TableName"></param>
		/// <returns></returns>
		public FrQuery Select_Table(string TableName) {
			FrTable table=db.Get_Table(TableName);
			return table.Get_BaseQuery();
		}
		/// <summary>
		/// Verwendet die in SqlSelectStatement übergebene Select-Anweisung
		/// </summary>
		/// <param name="SqlSelectStatement"></param>
		/// <returns></returns>
		public FrQuery Select_SqlSelectTable(string SqlSelectStatement) {
			FrQuery query = db.New_Query(FrQueryTyp.SqlSelect);
			query.SqlParts = db.New_SqlParts(SqlSelectStatement);
			return query;
		}
		/// <summary>
		/// Verwendet das übergebene ParametrizedStatement und gibt ein FrQuery-Objekt zurück
		/// </summary>
		/// <param name="Statement"></param>
		/// <returns></returns>
		public FrQuery Select_Exec(FrParaStatement Statement, FrQueryTyp Typ) {
			FrQuery query = db.New_Query(Typ);
			query.Statement = Statement;
			return query;
		}
		/// <summary>
		/// Erzeugt einen FrExec-Query, der am ende ein ExecuteScalar macht
		/// </summary>
		/// <param name="Statement"></param>
		/// <returns></returns>
		public FrQuery Select_ExecSkalar(FrParaStatement Statement) {
			return Select_Exec(Statement, FrQueryTyp.ExecWithSkalarResult);
		}
		/// <summary>
		/// Erzeugt einen FrExec-Query, der am ende ein ExecuteScalar macht
		/// </summary>
		/// <param name="SqlStatement"></param>
		/// <returns></returns>
		public FrQuery Select_ExecSkalar(string SqlStatement) {
			return Select_Exec(db.New_ParaStatement(SqlStatement), FrQueryTyp.ExecWithSkalarResult);
		}
		/// <summary>
		/// Erzeugt einen FrExec-Query, der am Ende ExecuteDataSet macht
		/// </summary>
		/// <param name="Statement"></param>
		/// <returns></returns>
		public FrQuery Select_ExecTable(FrParaStatement Statement, FrTabstruc tabstruc) {
			FrQuery query = Select_Exec(Statement, FrQueryTyp.ExecWithTableResult);
			query.Tabstruc = tabstruc;
			return query;
		}
		/// <summary>
		/// Erzeugt einen FrExec-Query, der am Ende ExecuteDataSet macht
		/// </summary>
		/// <param name="Statement"></param>
		/// <returns></returns>
		public FrQuery Select_ExecTable(FrParaStatement Statement) {
			return Select_Exec(Statement, FrQueryTyp.ExecWithTableResult);
		}
		/// <summary>
		/// Erzeugt ein FrQuery, ausgehend von einem Sql-Text, der am Ende ein ExecuteDataSet ausführt.
		/// </summary>
		/// <param name="SqlStatement"></param>
		/// <returns></returns>
		public FrQuery Select_ExecTable(string SqlStatement) {
			return Select_Exec(db.New_ParaStatement(SqlStatement), FrQueryTyp.ExecWithTableResult);
		}
		/// <summary>
		/// Erzeugt einen FrExec-Query, der am Ende ExecuteNonQuery macht
		/// </summary>
		/// <param name="Statement"></param>
		/// <returns></returns>
		public FrQuery Select_ExecNon(FrParaStatement Statement) {
			return Select_Exec(Statement, FrQueryTyp.NonResultQuery);
		}
		/// <summary>
		/// Erzeugt einen FrExec-Query, der am Ende ExecuteNonQuery macht
		/// </summary>
		/// <param name="SqlStatement"></param>
		/// <returns></returns>
		public FrQuery Select_ExecNon(string SqlStatement) {
			return Select_Exec(db.New_ParaStatement(SqlStatement), FrQueryTyp.NonResultQuery);
		}
		/// <summary>
		/// Erzeugt einen Insert-Query mit den dirty-Flags des Rows, 
		/// NULL-Wert des Rows, werden in den SQL für die ParaStatements eingefügt
		/// </summary>
		/// <param name="row"></param>
		/// <returns></returns>
		public FrQuery Insert(FrRow row) {
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			FrQuery query = new FrQuery(db, FrQueryTyp.NonResultQuery);
			FrSqlParts parts = new FrSqlParts();

			// Prüfen ob es sich nicht doch um ein BaseStructure-Row handelt, sonst zu diesem konvertieren
			// sicherstellen, dass die Daten im Row einem Baserow entsprechen
			row = Row2BaseStructure(row);
			
			// column and value lists
			var fieldlist = new List<string>();
			var valuelist = new List<string>();

			// set fieldlist and valuelist with valid columnlist and values
			for (int i = 0; i < row.Tabstruc.ColumnCount; i++) {
				
				// Wenn der Wert nicht manipuliert wurde, muss auch das Feld nicht im Insert auftauchen
				if (!row.IsDirtyArray[i]) continue;
                
				string colname = row.Tabstruc.GetColumnName(i);
				bool isAutoInc = row.Tabstruc.Columns[i].AutoIncrement;
				// Auto-increment columns are left out even when dirty, so the database assigns the
				// key.
				if (isAutoInc) continue;

				// add parameter to Statement, get new parano
				string valpara = query.Statement.AutoPara_GetNext();

				// add field and parameter name to lists
				fieldlist.Add(db.Esc(colname));
				valuelist.Add(valpara);

				// add parameter with value to statement object
				query.Statement.Add_Para(valpara, row.ItemArray[i]);


			}
			// Nothing to write: the query gets type unknown instead of an INSERT with an empty
			// column list.
			if (fieldlist.Count == 0) {
				// wenn kein auto-Increment-Feld vorhanden war und keine Felder dirty sind kommt dieser Casus zum tragen.
				query = new FrQuery(db, FrQueryTyp.unknown);
			} else {
				// next create SqlString
				parts.insert_2_intoTableName = parts.insert_2_intoTableName + db.Esc(row.Tabstruc.TableName);
				parts.insert_3_FieldList = parts.insert_3_FieldList + "(" + string.Join(", ", fieldlist.ToArray()) + ")";
				parts.insert_5_valuelist = parts.insert_5_valuelist + "(" + string.Join(", ", valuelist.ToArray()) + ")";
				query.Statement.Sqltext = parts.insert_Get();

			}

			return query;
		}
		/// <summary>
		/// Erzeugt einen Update-Query mit den dirty-Flags des Rows, 
		/// NULL-Wert des Rows, werden in den SQL für die ParaStatements eingefügt,
		/// WHERE ist anhand der PrimaryKeys erzeugt,
		/// im Erfolgsfall muss NonResult-Execution ausgeführt werden
		/// </summary>
		/// <param name="row"></param>
		/// <returns></returns>
		public FrQuery Update(FrRow row) {
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            FrQuery query = new FrQuery(db, FrQueryTyp.NonResultQuery);
			FrTabstruc tab = row.Tabstruc;
			// check min 1 primary key declared
			if (tab.PrimaryKeys.Length == 0) throw new Exception(string.Format("Table '{0}' has no PrimaryKeys, no Update allowed.", tab.TableName));

			FrSqlParts parts = new FrSqlParts();

			// Prüfen ob es sich nicht doch um ein BaseStructure-Row handelt, sonst zu diesem konvertieren
			// sicherstellen, dass die Daten im Row einem Baserow entsprechen
			row = Row2BaseStructure(row);

			var fieldlist = new List<string>();

			// set fieldlist and valuelist with valid columnlist and values
			for (int i = 0; i < row.Tabstruc.ColumnCount; i++) {
				
				// Wenn der Wert nicht manipuliert wurde, muss das Feld nicht im Update auftauchen
				if (!row.IsDirtyArray[i]) continue;
				
				string colname = row.Tabstruc.GetColumnName(i);

				// add parameter to Statement, get new parano
				string valpara = query.Statement.AutoPara_GetNext();

				// add field and parameter name to lists
				fieldlist.Add(db.Esc(colname) + "=" + valpara);

				// add parameter with value to statement object
				query.Statement.Add_Para(valpara, row.ItemArray[i]);
			}

			if (fieldlist.Count == 0) {
				log.Debug("Nothing in Update ...");
				// NO SQL needed
				query = new FrQuery(db, FrQueryTyp.unknown);
			} else {

				// next create SqlString
				parts.update_1b_TableName = db.Esc(row.Tabstruc.TableName);
				parts.update_3_FldAssign = string.Join(", ", fieldlist.ToArray());

				var where = WherePrimaryKey(row);
				// The WHERE parameters are merged into the SET statement, and any clashing names
				// are renamed in the returned WHERE text.
				string where2 = query.Statement.Migrate(where.Statement);
				parts.update_4_Where = " WHERE " + where2;
				query.Statement.Sqltext = parts.update_Get();
			}
			return query;

		}
        /// <summary>
        /// Erzeugt ein Insert- oder Update-Statement
        /// je nachdem, ob in Row.IsNewRow auf true ist
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
		public FrQuery InsertOrUpdate(FrRow row) {
			if (row.IsNewRow) {
                return Insert(row);
            } else {
                return Update(row);
            }
        }
		/// <summary>
		/// Erzeugt einen Delete-Query
		/// </summary>
		/// <param name="row"></param>
		/// <returns></returns>
		public FrQuery Delete(FrRow row) {
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

			FrQuery query = new FrQuery(db, FrQueryTyp.NonResultQuery); 
			FrTabstruc tab = row.Tabstruc;
			// check min 1 primary key declared
			if (tab.PrimaryKeys.Length == 0) throw new Exception(string.Format("Table '{0}' has no PrimaryKeys, no delete allowed.", tab.TableName));

			FrSqlParts parts = new FrSqlParts();

			// Prüfen ob es sich nicht doch um ein BaseStructure-Row handelt, sonst zu diesem konvertieren
			// sicherstellen, dass die Daten im Row einem Baserow entsprechen
			row = Row2BaseStructure(row);

			// create SqlString
			parts.delete_2_fromTableName = db.Esc(row.Tabstruc.TableName);

			var where = WherePrimaryKey(row);
			// The key parameters are merged in the same way as in Update, and the returned text
			// uses the final parameter names.
			string where2 =query.Statement.Migrate(where.Statement);
			parts.delete_3_where = " WHERE " + where2;
			query.Statement.Sqltext = parts.delete_Get();
			return query;

		}
		/// <summary>
		/// Table statt Row
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="PrimaryKey"></param>
		/// <returns></returns>
		public FrQuery Delete(string TableName, object PrimaryKey) {
			var tab = db.Get_Tabstruc(TableName);
			// This overload handles only single-column keys; composite keys need the FrObject[]
			// overload.
			if (tab.PrimaryKeys.Length != 1) throw new Exception("Table '" + TableName + "' doesn't have 1 Primary Key!");
			string pridName = tab.PriKey();
			return Delete(TableName, new FrObject(pridName, PrimaryKey));
		}
		/// <summary>
		/// Baut FrQuery-Objekt mit dem Status Delete, und Parameter-Statement
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="PrimaryKey"></param>
		/// <returns></returns>
		public FrQuery Delete(string TableName, FrObject PrimaryKey) {
			return Delete(TableName, new FrObject[] { PrimaryKey });
		}
		/// <summary>
		/// Setzt die übergebenen Key/Value-Paare in einem neuen Row und erzeugt daraus den Delete-Query
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="PrimaryKeys"></param>
		/// <returns></returns>
		public FrQuery Delete(string TableName,FrObject[] PrimaryKeys) {
			var tab = db.Get_Tabstruc(TableName);
			FrRow row = tab.New_Row();
			foreach (var key in PrimaryKeys) {
				// Only the given key columns are set; the row exists only to build the key
				// condition.
				row[key.Name] = key.Get_Value();
			}
			return Delete(row);
		}
		/// <summary>
		/// Prüft ob der übergebene Row gemäß Originalstruktur BaseStructure aufweist,
		/// falls nicht wird diese hergestellt und der Wert des übergebenden Rows synchronisiert
		/// ansonsten retour mit der übergebenen Row.
		/// </summary>
		/// <param name="row"></param>
		/// <returns></returns>
		public FrRow Row2BaseStructure(FrRow row) {
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			FrTabstruc tab = row.Tabstruc;

			// A base-structure row is returned as it is; any other row is copied into a new base
			// row.
			if (tab.Typ != FrQueryTyp.TableWizard) {
				if (dolog) log.Debug("Create BaseRow and copy Values to BaseRow!");
				FrRow row2 = row;
				tab = db.Get_Tabstruc(tab.TableName);
				row = tab.New_Row();

				row.IsNewRow = row2.IsNewRow;
				// Werte von Row2 in Row kopieren
				for (int i = 0; i < row2.ColumnCount; i++) {
					string name = row2.Tabstruc.GetColumnName(i);
					try {
						int no = tab.GetColumnIndex(name);
						// Columns missing from the base table are dropped without error.
						if (no > -1) {
							row.SetRaw(no, row2.GetRaw(i));
							// Dirty flags are copied with the values, so Insert and Update still
							// see which columns changed.
							row.IsDirtyArray[no] = row2.IsDirtyArray[i];
						}
					}
					catch (Exception ex) {
						log.Error("Error Field: " + name + "\r\n" + ex.PpString());

						// Throwing the caught exception again resets its stack trace.
						throw ex;
					}
				}
			}
			return row;

		}
		/// <summary>
		/// Erzeugt eine Where-Objekt, welches das übergebene Row anhand der Primary Keys definiert
		/// </summary>
		/// <param name="row"></param>
		/// <returns></returns>
		public FrWhere WherePrimaryKey(FrRow row) {
			var where = new FrWhere(db, FrLogi.And);
			foreach (string prim in row.Tabstruc.PrimaryKeys) {
				// A null key would give a WHERE clause that matches no row, so it is rejected.
				if (row.GetFrVal(prim).IsNull) throw new Exception("Primary Key '" + prim + "' is Null!");
				FrColumn prk = row.Tabstruc.GetColumn(prim);
				FrVal val = row.GetFrVal(prim);
				// The key value is converted back to the column's original data type before it is
				// used in the condition.
				object prim_new = val.Get(prk.OriginalDataType());
				where.Add(prim, prim_new);
			}
			return where;

		}
		public FrQuery Select_Count(string TableName) {
			// Only the table name is escaped here; the statement has no parameters.
			FrParaStatement statement = db.New_ParaStatement("SELECT COUNT(*) FROM " + db.Esc(TableName));
			return Select_ExecSkalar(statement);
		}
	}
}
