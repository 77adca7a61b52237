using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing.Design;
using System.Reflection;
using Zenriren.Basic;
using Zenriren.Math;
using Zenriren.Web;
using Zenriren.FrData;
using System.Transactions;


namespace Zenriren.Project
{
	public partial class DbWeb
	{
		/// <summary>
		/// Tables that CheckDatabase verifies or creates; each name needs a branch in
		/// DefaultTableStructrue or the check throws.
		/// </summary>
		public string[] tableList = {"scripts" // Fn: WebScript.ToRow
									};

		/// <summary>
		/// Query wrapper over the "scripts" table; its structure is read from the database at
		/// construction, so the table must already exist.
		/// </summary>
		public class FrTable_scripts : FrTable
		{
			public FrDb db { get; set; }

			public FrTable_scripts(FrDb _db)
			{
				db = _db;
				this.Name = "scripts";
				var tabDef = db.Get_Table(this.Name);
				Tabstruc = tabDef.Tabstruc;
				Typ = FrQueryTyp.SqlSelect;
			}

			/// <summary>
			/// Lese aus der Datenbank ein bestimmtes Script anhand seines Namens.
			/// Der Datenbankzugriff erfolgt direkt.
			/// </summary>
			/// <param name="scriptName"></param>
			/// <returns></returns>
			public FrRow Get_RowByScriptname(string scriptName)
			{
				var q = Get_BaseQuery();
				q.WhereInit();
				q.Where.Add("scriptname", scriptName);

				FrResult r = q.Exe();
				// Zero or several matches both count as not found; an empty new row is returned
				// instead of null.
				if (r.Count != 1)
				{
					var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
					log.Debug("WebDB not found: '" + scriptName + "'");
					return this.Tabstruc.New_Row(); // Neue Zeile
				}

				return r.Rows[0];
			}

			/// <summary>
			/// Lese aus der Datenbank ein bestimmtes Script anhand seines Namens.
			/// Der Datenbankzugriff erfolgt direkt.
			/// </summary>
			/// <param name="scriptName"></param>
			/// <returns></returns>
			public WebScript Get_Script(string scriptName)
			{
				FrRow row = this.Get_RowByScriptname(scriptName);
				// IsNewRow marks the not-found placeholder, which turns into null here; callers
				// must handle null.
				if ( !row.IsNewRow)
					return new WebScript(row);
				return null;
			}
		}

		private FrTable_scripts _scripts { get; set; }
		public FrTable_scripts scripts
		{
			get
			{
				// Built lazily on first use against the current Db; it is not rebuilt if Db is
				// later replaced.
				if (_scripts == null)
					_scripts = new FrTable_scripts(Db);
				return _scripts;
			}
		}
	}
}
