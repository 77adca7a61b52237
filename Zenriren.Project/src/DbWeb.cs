/*
 * Manages the SQLite database of web content through the shared instance DbWeb.Rn. The connection
 * is a lazy chain: DbFileName gives DbCfg, and DbCfg gives Db. Setting an earlier link clears the
 * later cached ones, so the next access rebuilds them. CheckDatabase creates each table in
 * tableList that is missing and logs any that differ from the expected layout. Refresh_Scripts and
 * Refresh_Script first run that check, then scan the folder in the project config's WwwDir and
 * write every file, or the matching files, as rows.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing.Design;
using System.IO;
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
        #region Global Static Data

        /// <summary>
        /// Für thread-safety.
        /// </summary>
        private static object ctorLock = new object();

        /// <summary>
        /// Statischer! Singleton-Konstruktor.
        /// Einmalige Instanz für alle.
        /// Einmaliges abfragen aller Attribute.
        /// </summary>
        private static DbWeb _Rn { get; set; }

        /// <summary>
        /// This is double-checked locking. The outer test avoids taking the lock once the instance
        /// exists.
        /// </summary>
        public static DbWeb Rn
        {
            get
            {
                if (_Rn == null)
                {
                    lock (ctorLock)
                    {
                        // Two threads can both pass the outer test. Re-testing inside the lock
                        // makes only the first one construct the instance.
                        if (_Rn == null)
                            _Rn = new DbWeb();
                    }
                }
                return _Rn;
            }
        }
        #endregion

	/// <summary>
	/// The constructor is public, so instances separate from Rn can exist.
	/// </summary>
	public DbWeb()
		{}

		#region DB-Connection
		public string _DbFileName { get; set; }
		public string DbFileName
		{
			// ex: C:\End\App1\webDb.db
			set
			{
				// Clearing the cached config and connection makes the next Db access open the new
				// file.
				_DbFileName = value;
				_DbCfg = null;
				_Db = null;
			}
			get
			{
				// Only null falls back to "Content.db". An empty string is kept as is.
				if (_DbFileName == null)
				{
					_DbFileName = "Content.db";
				}
				return _DbFileName;
			}
		}


		public ConfigFrDb _DbCfg { get; set; }
		public ConfigFrDb DbCfg
		{
			get
			{
				if (_DbCfg == null)
				{
					_DbCfg = FrDbmsManager.Rn.Get_ConfigNew(FrDbTypeEnum.Sqlite);
					// A relative name resolves against the program folder, e.g.
					// AppPath\Content.db. A rooted name such as C:\End\App1\webDb.db is returned
					// unchanged by Path.Combine.
					_DbCfg.Database = Path.Combine(Zenriren.Project.Rn.AppPath, DbFileName);
				}

				return _DbCfg;
			}
			set
			{
				// A config assigned here is kept as is; only the connection is dropped so it gets
				// rebuilt from the new config.
				_DbCfg = value;
				_Db = null;
			}
		}

		private FrDb _Db { get; set; }
		public FrDb Db
		{
			get
			{
				if (_Db == null)
				{
					_Db = this.DbCfg.Create_FrDb();
				}

				return _Db;
			}
			set
			{
				// Assigning Db directly leaves DbCfg unchanged, so the two can point to different
				// databases.
				_Db = value;
			}
		}
		#endregion

		#region Dev
		public string wwwDevRoot
		{
			get
			{
				// This reads the current project config's WwwDir, which the refresh methods scan.
				return Zenriren.Project.Rn.cfgProj.WwwDir;
			}
		}
		#endregion

		#region Prüfung und Erzeugen Tabellen
		public FrTabstruc DefaultTableStructrue(string tabName)
		{
			FrTabstruc st = null;
            // Only "scripts" has a known layout. Any other name throws, and CheckDatabase turns
            // that into an error result.
            if (tabName == "scripts")
			{
				// scriptname:	Primärschlüssel
				// content :  Text bzw. Base64

				// erstelle allgemeine struktur
                st = new FrTabstruc(Db, tabName);

				// The key is scriptname: at most 500 characters, not null. The content column
				// holds plain text or Base64.
				st.Creator_AddColumn(new FrColumnSqLite("scriptname", 500) { AllowDBNull = false, IsPrimary = true });
				st.Creator_AddColumn(new FrColumnSqLite("content", typeof( string) ));

				st.PriKey("scriptname");
				st.Creator_Finalize();

			}
			else {
				throw new Exception("No Default Structure for: '" + tabName + "'");
			}
			return st;
		}

		public MethodResult CheckDatabase()
		{
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			MethodResult r = new MethodResult(false);
			try
			{
				log.Debug("Test Connection");
				// A failed connection test is returned as is, before any schema is read.
				MethodResult conOk = Db.Test_Connection();
				if (conOk.Errors == true)
				{
					return conOk;
				}

				log.Debug("Read Db-Table-Schema");

				FrSchema schema = new FrSchema(Db);
                foreach (string tabName in tableList)
				{
					log.Debug("Check Table: " + tabName);
					// The expected layout is built before the existence check because both
					// branches need it.
					FrTabstruc sT = DefaultTableStructrue(tabName);

					if (schema.Contains(tabName) == false)
					{
						log.Debug("Table not exists: " + tabName + ", create");
						Db.Exe_CreateTable(sT);
						continue;
					}
					else {
						FrTabstruc dT = Db.Get_Tabstruc(tabName);
						FrTabstrucCompare stc = new FrTabstrucCompare(sT, dT);
						if (stc.IsEqual_All == false)
						{
							// Differences are only logged. An existing table is never altered or
							// recreated.
							log.Warn("Table Differences for '" + tabName + "':" + "\r\n" + stc.ToString());
						}
					}
				}

				r.MessageInfo = "ok";
			}
			catch (Exception exCheck)
			{
				// The error text is appended after any message already present, and the result is
				// flagged as an error.
				if (r.Message.Length > 0) r.Message += ", ";
				r.Message += "ERR: " + exCheck.PpString();
				r.Errors = true;
			}
			return r;
		}
		#endregion

		#region Datenbank-Aktualisierung mit Dateien
		public void Refresh_Scripts()
		{
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			DateTime start = DateTime.Now;

			log.Debug("Start Refresh Script-Database.");

			MethodResult r = this.CheckDatabase();
			log.Debug(r.ToString());
			// A failed check is only logged. The method returns without touching the table.
			if (r.Errors)
			{
				return;
			}

			string wwwroot = wwwDevRoot;
			// scan all scripts; a missing folder throws here, before anything is deleted

			string[] files = System.IO.Directory.GetFiles(wwwroot, "*.*", SearchOption.AllDirectories);

			// All rows are removed, then each file is inserted one by one. No transaction wraps
			// this, so an exception during the inserts leaves only the rows written so far.
			int deleted = Rn.Db.Exe_NonQuery("delete from scripts");
			log.Debug("Deleted old Content:" + deleted);

			log.Debug("Found new ContentDocuments: " + files.Length);
			int cntIns = 0;

			long tBin = 0;
			long tasci = 0;
			foreach (string lpath in files)
			{
				// The script name is the path relative to wwwroot, with forward slashes and a
				// leading slash, e.g. /css/site.css.
				WebScript ws = new WebScript(lpath, wwwroot );
				log.Debug("Read Script: " + ws.ScriptName);

				// tBin sums the raw sizes. tasci sums the stored lengths, which are Base64 text
				// for binary files.
				tBin += ws.BinSize();
				tasci += ws.TotalSize();

				// read and insert Script
				FrRow tmpRow = ws.ToRow();
				cntIns += Db.QueryBuilder.Insert(tmpRow).Exe_NonQuery();
			}

			log.Debug("Inserted Files: " + cntIns + ", BinSize:" + tBin.HumanReadable() + ", Base64Size:" + tasci.HumanReadable());
			log.Debug("Time: " + start.PpElapsedString());
		}

		/// <summary>
		/// Partial refresh: deletes rows whose name contains scriptname anywhere and re-inserts
		/// the files whose script name contains it, case-insensitively.
		/// </summary>
		public void Refresh_Script(string scriptname)
		{
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			DateTime start = DateTime.Now;

			log.Debug("Start Refresh Script-Database.");

			MethodResult r = this.CheckDatabase();
			log.Debug(r.ToString());
			if (r.Errors)
			{
				return;
			}

			// Single quotes are doubled so the name can sit inside the SQL string literal below.
			string safeName = (scriptname ?? "").Replace("'", "''");
			string wwwroot = wwwDevRoot;
			// scan all scripts; a missing folder throws here, before anything is deleted

			string[] files = System.IO.Directory.GetFiles(wwwroot, "*.*", SearchOption.AllDirectories);

			// SQLite's LIKE ignores ASCII case by default. This matches the case-insensitive
			// filter on the files below.
			int deleted = Rn.Db.Exe_NonQuery("delete from scripts where scriptname LIKE '%"+safeName+"%'");
			log.Debug("Deleted old Content for '"+scriptname+"':" + deleted);

			log.Debug("Found new ContentDocuments: " + files.Length);
			int cntIns = 0;

			long tBin = 0;
			long tasci = 0;
			foreach (string lpath in files)
			{
				// Matches the stored script name, as the delete above does, so exactly the deleted
				// rows come back; no name matches every file.
				WebScript ws = new WebScript(lpath, wwwroot);
				// For example, "css" matches /css/site.css and /Styles.CSS. A null or empty name
				// matches every file, and LIKE '%%' deletes every row.
				if (ws.ScriptName.ToLowerInvariant().Contains((scriptname ?? "").ToLowerInvariant()))
				{
					log.Debug("Found Script: " + lpath );

					tBin += ws.BinSize();
					tasci += ws.TotalSize();

					// read and insert Script
					FrRow tmpRow = ws.ToRow();
					cntIns += Db.QueryBuilder.Insert(tmpRow).Exe_NonQuery();
				}
				else {
					log.Debug("Skipped " + lpath);
				}
			}

			log.Debug("Inserted Files: " + cntIns + ", BinSize:" + tBin.HumanReadable() + ", Base64Size:" + tasci.HumanReadable());
			log.Debug("Time: " + start.PpElapsedString());
		}

#endregion
	}
}
