/*
 * A lazily created, shared database object is built from the project's database configuration and
 * drives the whole data layer. It defines the expected structure of the ten tables in tableList,
 * creates missing tables and columns, seeds category, step and partner rows from JSON files, and
 * keeps a rolling file backup on a six-hour schedule. Typed table wrappers, created on first use,
 * read their structure from the live database and keep row caches for drop-down lists and lookups.
 * Create, update and delete go through Execute, which runs ExecutePlugin before and after the
 * write. That hook can veto a category delete, reloads caches and rights after changes, and
 * recalculates open steps after step changes. Call TableStrucTest before touching any wrapper,
 * because each wrapper constructor reads its table from the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenriren.Basic;
using Zenriren.FrData;
using Zenriren.Web;
using System.Reflection;
using System.IO;
using Zenriren.Project.DokWeb;
using log4net;

namespace Zenriren.Project
{
	public partial class DB
	{
		/// <summary>
		/// Backing store for the shared instance; it is also written by the Rn setter, which swaps
		/// the instance for all later callers.
		/// </summary>
		private static DB _Rn { get; set; }
		/// <summary>
		/// Double-checked locking: the outer null test skips the lock once the instance exists, and
		/// the inner test stops two racing threads from each building an instance.
		/// </summary>
		public static DB Rn
		{
			get
			{
				if (_Rn == null)
					lock (ctorLock)
						if (_Rn == null)
							_Rn = new DB(Zenriren.Project.Rn.cfgProj.GetDbConfig());
				return _Rn;
			}
			set { _Rn = value; }
		}
		/// <summary>
		/// Order matters: index 0 ("doc") is the table DatabaseExists probes, and TableStrucTest
		/// walks this order. Every name must have a branch in Get_DefaultTabStuc, or TableStrucTest
		/// throws at that table.
		/// </summary>
		public string[] tableList = new string[] { "doc", "cat", "partner", "step", "openstep", "doclog", "user", "group", "groupuser", "groupright" };

		private static object ctorLock = new object();


		/// <summary>
		/// Going through the DbCfg setter also clears _Db, so the connection is built lazily from
		/// this config. Subscribing ExecutePlugin makes ExecuteEvent non-null, which is what lets
		/// Execute run its Pre and Post stages.
		/// </summary>
		public DB(ConfigFrDb cfg)
		{
			DbCfg = cfg;
			ExecuteEvent += ExecutePlugin;
		}

		#region Nested Queries

		/// <summary>Get_Nested_Queries
		/// Bildet einen Dictionary von allen FrTable- und FrQuery-Properties als Query
		/// </summary>
		public Dictionary<string, FrQuery> Get_Nested_Queries()
		{
			// Reflects over DB's public properties and keeps those typed FrTable or FrQuery, or
			// derived from one of them by exactly one level; FrTable_cat and its siblings qualify
			// through their base FrTable. Values are read from the shared instance Rn, not from
			// this, so reading them creates every wrapper there. Keys are property names.
			ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

			Dictionary<string, FrQuery> result = new Dictionary<string, FrQuery>();
			PropertyInfo[] propertyInfos = typeof(DB).GetProperties();
			Type[] findTypes = { typeof(FrTable), typeof(FrQuery) };
			foreach (PropertyInfo pi in propertyInfos)
			{
				Type ttype = null; // findType of property
				// A direct type match is tested first, then the immediate base type; deeper
				// inheritance chains are not found.
				if (findTypes.Contains(pi.PropertyType))
				{
					ttype = pi.PropertyType;
				}
				else if (pi.PropertyType.BaseType != null & findTypes.Contains(pi.PropertyType.BaseType))
				{
					ttype = pi.PropertyType.BaseType;
				}

				if (ttype != null)
				{
					FrQuery cq = null;
					if (ttype == typeof(FrTable))
					{
						// Table properties contribute their base query, query properties
						// contribute themselves, and a null query is skipped below.
						cq = ((FrTable)pi.GetValue(Rn, null)).Get_BaseQuery();
					}
					else if (ttype == typeof(FrQuery))
					{
						cq = (FrQuery)pi.GetValue(Rn, null);
					}

					if (cq != null)
					{
						result.Add(pi.Name, cq);
					}
				}
			}

			return result;
		}

		#endregion

		#region Db-Properties

		/// <summary>
		/// A null config falls back to the project's database configuration on the next read of
		/// DbCfg.
		/// </summary>
		public ConfigFrDb _DbCfg { get; set; }
		public ConfigFrDb DbCfg
		{
			get
			{
				if (_DbCfg == null) _DbCfg = Zenriren.Project.Rn.cfgProj.GetDbConfig();
				return _DbCfg;
			}
			set
			{
				// Clearing _Db makes the next Db read build a connection from the new config.
				// Wrappers already created keep the FrDb they were given.
				_DbCfg = value;
				_Db = null;
			}
		}

		/// <summary>
		/// Built on the first read of Db from DbCfg and kept until DbCfg or Db is assigned.
		/// </summary>
		private FrDb _Db { get; set; }
		public FrDb Db
		{
			get
			{
				if (_Db == null)
					_Db = DbCfg.Create_FrDb();

				return _Db;
			}
			set { _Db = value; }
		}

		#endregion

		#region Struktur und Basismanagement

		/// <summary>
		/// Returns a new structure bound to Db for one table name, finished with Creator_Finalize.
		/// Single-key tables use tableName + "id" as a Guid primary key, so "cat" gets "catid".
		/// groupuser and groupright use two-column keys. Numeric arguments such as 200 are text
		/// column sizes. Any other name throws.
		/// </summary>
		public FrTabstruc Get_DefaultTabStuc(string tabName)
		{
			FrTabstruc result = null;
			if (tabName == "cat")
			{
				result = new FrTabstruc(Db, tabName);
				result.Creator_AddColumn(new FrColumnSqLite(tabName + "id", typeof(Guid)) { IsPrimary = true }); // Primary Key Column
				result.Creator_AddColumn(new FrColumnSqLite("name", 200));
				result.Creator_AddColumn(new FrColumnSqLite("path", 200));
				result.Creator_AddColumn(new FrColumnSqLite("created", typeof(DateTime)));
				result.Creator_AddColumn(new FrColumnSqLite("userights", typeof(long)));
				result.Creator_Finalize();
			}
			else if (tabName == "doc")
			{
				result = new FrTabstruc(Db, tabName);
				result.Creator_AddColumn(new FrColumnSqLite(tabName + "id", typeof(Guid)) { IsPrimary = true }); // Primary Key Column
				result.Creator_AddColumn(new FrColumnSqLite("name", 200));
				result.Creator_AddColumn(new FrColumnSqLite("filename", 600));
				result.Creator_AddColumn(new FrColumnSqLite("ext", 10));
				result.Creator_AddColumn(new FrColumnSqLite("docdate", typeof(DateTime)));
				result.Creator_AddColumn(new FrColumnSqLite("docnr", 50));
				result.Creator_AddColumn(new FrColumnSqLite("created", typeof(DateTime)));
				result.Creator_AddColumn(new FrColumnSqLite("catid", typeof(Guid)));
				result.Creator_AddColumn(new FrColumnSqLite("partnerid", typeof(Guid)));
				result.Creator_Finalize();
			}
			else if (tabName == "partner")
			{
				result = new FrTabstruc(Db, tabName);
				result.Creator_AddColumn(new FrColumnSqLite(tabName + "id", typeof(Guid)) { IsPrimary = true }); // Primary Key Column
				result.Creator_AddColumn(new FrColumnSqLite("name", 200));
				result.Creator_Finalize();
			}
			else if (tabName == "step")
			{
				result = new FrTabstruc(Db, tabName);
				//											  TableName+ID									stepid
				result.Creator_AddColumn(new FrColumnSqLite(tabName + "id", typeof(Guid)) { IsPrimary = true }); // Primary Key Column
				result.Creator_AddColumn(new FrColumnSqLite("catid", typeof(Guid)));
				result.Creator_AddColumn(new FrColumnSqLite("name", 1000));
				result.Creator_AddColumn(new FrColumnSqLite("steptyp", typeof(long)));
				result.Creator_AddColumn(new FrColumnSqLite("stepoptions", 500));
				result.Creator_AddColumn(new FrColumnSqLite("prestepid", typeof(Guid)));
				result.Creator_AddColumn(new FrColumnSqLite("prestepanswer", 100));
				// New steps start at state 0. Cache_StepsOfCat, Get_OpenStepOfDoc and
				// Get_StepsDictByCat only return steps in state 0.
				result.Creator_AddColumn(new FrColumnSqLite("state", typeof(long)) { DefaultValue = 0 });
				result.Creator_AddColumn(new FrColumnSqLite("userights", typeof(long)));
				result.Creator_Finalize();
			}
			else if (tabName == "openstep")
			{
				result = new FrTabstruc(Db, tabName);
				result.Creator_AddColumn(new FrColumnSqLite(tabName + "id", typeof(Guid)) { IsPrimary = true }); // Primary Key Column
				result.Creator_AddColumn(new FrColumnSqLite("stepid", typeof(Guid)));
				result.Creator_AddColumn(new FrColumnSqLite("docid", typeof(Guid)));
				result.Creator_Finalize();
			}
			else if (tabName == "doclog")
			{
				result = new FrTabstruc(Db, tabName);
				result.Creator_AddColumn(new FrColumnSqLite(tabName + "id", typeof(Guid)) { IsPrimary = true }); // Primary Key Column
				result.Creator_AddColumn(new FrColumnSqLite("docid", typeof(Guid)));
				result.Creator_AddColumn(new FrColumnSqLite("stepid", typeof(Guid)));
				result.Creator_AddColumn(new FrColumnSqLite("stepanswer", 1000));
				result.Creator_AddColumn(new FrColumnSqLite("created", typeof(DateTime)));
				result.Creator_AddColumn(new FrColumnSqLite("userid", typeof(Guid)));
				result.Creator_AddColumn(new FrColumnSqLite("storniert", typeof(long)));
				result.Creator_Finalize();
			}
			else if (tabName == "user")
			{
				result = new FrTabstruc(Db, tabName);
				result.Creator_AddColumn(new FrColumnSqLite(tabName + "id", typeof(Guid)) { IsPrimary = true }); // Primary Key Column
				result.Creator_AddColumn(new FrColumnSqLite("domainlogon", 500));
				result.Creator_AddColumn(new FrColumnSqLite("name", 500));
				result.Creator_AddColumn(new FrColumnSqLite("isadmin", typeof(long)));
				result.Creator_Finalize();
			}
			else if (tabName == "group")
			{
				result = new FrTabstruc(Db, tabName);
				result.Creator_AddColumn(new FrColumnSqLite(tabName + "id", typeof(Guid)) { IsPrimary = true }); // Primary Key Column
				result.Creator_AddColumn(new FrColumnSqLite("name", 500));
				result.Creator_Finalize();
			}
			else if (tabName == "groupuser")
			{
				result = new FrTabstruc(Db, tabName);
				// Composite key: one row per group and user pair.
				result.Creator_AddColumn(new FrColumnSqLite("groupid", typeof(Guid)) { IsPrimary = true });
				result.Creator_AddColumn(new FrColumnSqLite("userid", typeof(Guid)) { IsPrimary = true });
				result.Creator_Finalize();
			}
			else if (tabName == "groupright")
			{
				result = new FrTabstruc(Db, tabName);
				result.Creator_AddColumn(new FrColumnSqLite("groupid", typeof(Guid)) { IsPrimary = true });
				// Composite key of group and right key, with the right key declared not null.
				result.Creator_AddColumn(new FrColumnSqLite("rightkey", 500) { AllowDBNull = false, IsPrimary = true });
				result.Creator_Finalize();
			}
			else
			{
				throw new Exception("No Default Structure for: '" + tabName + "'");
			}
			return result;
		}

		/// <summary>
		/// A failed connection test is returned unchanged. Otherwise the first table in tableList
		/// is read, and its name is compared case-insensitively to confirm it exists. Exceptions
		/// are appended to Message, and Errors is set.
		/// </summary>
		public MethodResult DatabaseExists()
		{
			ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
			MethodResult result = new MethodResult(false);

			try
			{
				log.Debug("Test Connection");
				MethodResult mr = Db.Test_Connection();
				if (mr.Errors) return mr;

				string testTableName = tableList[0];
				log.Debug("Read Db-Table: " + testTableName);
				FrTable table = Db.Get_Table(testTableName);
				if (table != null && table.Name.Equals(testTableName, StringComparison.InvariantCultureIgnoreCase))
				{
					result.MessageInfo = "Datenbank existiert, Table " + testTableName + " vorhanden.";
				}
				else
				{
					result.MessageError = "Datenbank-Tabelle " + testTableName + " existiert nicht.";
				}
			}
			catch (Exception ex)
			{
				// Keeps any earlier message and separates the exception text with ", ".
				if (result.Message.Length > 0) result.Message += ", ";
				result.Message += "ERR: " + ex.PpString();
				result.Errors = true;
			}

			return result;
		}

		/// <summary>
		/// Test about Structure of Table
		/// </summary>
		public MethodResult TableStrucTest()
		{
			// Brings the live schema in line with Get_DefaultTabStuc, table by table. An absent
			// table is created; a missing column is added with ALTER TABLE; an extra column in the
			// database is only logged. Any other difference type aborts with an exception that
			// lands in the catch. Tables handled before the failing one stay changed, and "ok" is
			// not set.
			ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
			MethodResult result = new MethodResult(false);

			try
			{
				log.Debug("Test Connection");
				MethodResult mr = Db.Test_Connection();
				if (mr.Errors) return mr;

				log.Debug("Read Db-Table-Schema");

				// The schema is read once before the loop; tables created inside the loop have
				// names distinct from those still to be checked.
				FrSchema dbSchema = new FrSchema(Db);

				// CreateTable
				foreach (string tableName in tableList)
				{
					log.Debug("Check Table: " + tableName);
					// get TabStruc
					FrTabstruc tabStruc = Get_DefaultTabStuc(tableName);

					// Beginne mit dem Vergleich
					if (!dbSchema.Contains(tableName))
					{
						log.Debug("Table not exists: " + tableName + ", create");
						Db.Exe_CreateTable(tabStruc);
					}
					else
					{
						FrTabstruc dbTabStruc = Db.Get_Tabstruc(tableName);

						FrTabstrucCompare compare = new FrTabstrucCompare(tabStruc, dbTabStruc);
						bool hasError = false;
						// All differences are handled before the error check, so missing columns
						// are still added to a table that also has other differences.
						foreach (var diff in compare.Differences)
						{
							// Neu hinzugekommene Felder in DB nachziehen
							if (diff.DiffType == FrTabstrucCompareDiffType.Column_Missing)
							{
								log.Debug("CREATE COLUMN: " + tableName + "." + diff.ObjectName);
								Db.Exe_AlterTable_AddColumn(tabStruc, diff.ObjectName);
							}
							else if (diff.DiffType == FrTabstrucCompareDiffType.Column_More)
							{
								log.Debug("Überflüssige Column: " + tableName + "." + diff.ObjectName);
							}
							else
							{
								hasError = true;
							}
						}
						// The logged comparison text is the detail a maintainer needs, since the
						// thrown message only names the table.
						if (hasError)
						{
							log.Warn("Table Differences for '" + tableName + "':\r\n" + compare.ToString());
							throw new Exception("Table diff for '" + tableName + "'");
						}
					}
				}

				result.MessageInfo = "ok";
			}
			catch (Exception ex)
			{
				if (result.Message.Length > 0) result.Message += ", ";
				result.Message += "ERR: " + ex.PpString();
				result.Errors = true;
			}

			return result;
		}

		/// <summary>
		/// Seeds only when cat and step together hold zero rows. With 3 cats and 0 steps, the count
		/// is 3 and the method returns at once, so partners are not seeded either. Reading cat and
		/// step creates those wrappers, so the tables must already exist. The JSON rows use each
		/// table's live structure and are inserted one by one.
		/// </summary>
		public MethodResult DefaultDbContentInsert(ConfigProject c)
		{
			ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
			MethodResult result = new MethodResult(false);

			// Check Need
			int countCatStep = cat.Get_Count() + step.Get_Count();
			// An early return hands back the fresh MethodResult(false) with no message.
			if (countCatStep > 0)
			{
				log.Debug("OK, Cat+Step count=" + countCatStep);
				return result;
			}
			else
			{
				log.Debug("NOK, Start Create ...  Cat+Step count=" + countCatStep);
			}

			int affected = 0;
			try
			{
				// The seed data comes from where the web content of these settings comes from.
				HttpContentLoader loader = c.HttpContentFromDir ? new HttpContentLoader(c.WwwDir) : MyWeb.loaderDb;

				// Create Cats
				string path = "/_data/cat.json";
				string catjson = loader.GetContent_Text(path, true);
				log.Debug(path + " - JsonSize:" + Func.HumanReadable(catjson.Length));
				// The serialized text is mapped onto the live cat structure before the rows are
				// inserted.
				FrResult resCats = new FrResultSerialized(cat.Tabstruc, catjson).ToResult(Db);
				foreach (var row in resCats.Rows.Get())
				{
					// Category rows get the current time, replacing any created value in the JSON.
					// Step and partner rows are inserted as read.
					row["created"] = DateTime.Now;
					Db.QueryBuilder.Insert(row).Exe_NonQuery();
					affected++;
				}

				// Create Steps
				string stepPath = "/_data/step.json";
				string stepjson = loader.GetContent_Text(stepPath, true);
				log.Debug(stepPath + " - JsonSize:" + Func.HumanReadable(stepjson.Length));
				FrResult resSteps = new FrResultSerialized(step.Tabstruc, stepjson).ToResult(Db);
				foreach (var row in resSteps.Rows.Get())
				{
					Db.QueryBuilder.Insert(row).Exe_NonQuery();
					affected++;
				}

				// Create Partners
				string partnerPath = "/_data/partner.json";
				string partnerjson = loader.GetContent_Text(partnerPath, true);
				log.Debug(partnerPath + " - JsonSize:" + Func.HumanReadable(partnerjson.Length));
				FrResult resPartners = new FrResultSerialized(partner.Tabstruc, partnerjson).ToResult(Db);
				foreach (var row in resPartners.Rows.Get())
				{
					Db.QueryBuilder.Insert(row).Exe_NonQuery();
					affected++;
				}
			}
			catch (Exception ex)
			{
				result.MessageError = ex.PpString();
				log.Error(ex.PpString());
			}

			log.Debug("Fertig");
			return result;
		}

		#endregion

		#region Backup

		/// <summary>
		/// Lists the existing auto-backups newest first, copies the live database file when the
		/// newest is older than six hours, trims old backups, then reschedules itself. Example: at
		/// 14:30 the cut-off is 08:30. A newest backup from 09:00 means no copy; one from 08:00
		/// means a copy.
		/// </summary>
		public void CheckDbBackup()
		{
			ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
			try
			{
				log.Debug("AutoBackup Start");
				string fileName = "DokMan-Autobackup-";
				DirectoryInfo di = new DirectoryInfo(Zenriren.Project.Rn.cfgProj.DatabaseDir);
				// Only the file name is compared, so a live database whose name fits the backup
				// pattern is neither counted nor deleted.
				FileInfo usingDb = new FileInfo(DbCfg.Database);
				DateTime checkdate = DateTime.Now.AddHours(-6);
				FileInfo[] fis = di.GetFiles(fileName + "*.db");
				// Ordnen nach Lastwrite und nur nicht DbFiles nehmen
				fis = fis.Where(f => f.Name != usingDb.Name).OrderByDescending(f => f.LastWriteTime).ToArray();

				log.Debug("Gefundene Backups: " + fis.Length);
				// No backup at all also triggers a copy.
				if (fis.Length == 0 || fis[0].LastWriteTime < checkdate)
				{
					if (fis.Length > 0) log.Debug("Letzte Backup zu alt: " + fis[0].Name + " von: " + fis[0].LastWriteTime.ToString());
					log.Debug("Erstelle Backup:");
					try
					{
						// The name has minute resolution, e.g. DokMan-Autobackup-240115-1430.db. A
						// second backup in the same minute fails in File.Copy, because Copy does
						// not overwrite; that failure is logged, and the cleanup and the next run
						// below still follow.
						string newDbFile = DocWorker.PathCombine(new string[] { Zenriren.Project.Rn.cfgProj.DatabaseDir, fileName + DateTime.Now.ToString("yyMMdd-HHmm") + ".db" });
						File.Copy(DbCfg.Database, newDbFile);
					}
					catch (Exception ex)
					{
						log.Error(ex.PpString());
						log.Debug("Backup-Abgebrochen");
					}
				}
				// clear, more than 10
				if (fis.Length > 10)
				{
					// The list was taken before the new copy was made. With 12 found, indices 10
					// and 11 are deleted, and 11 remain with the new copy. A failed delete is
					// logged, and the loop continues.
					for (int i = 10; i < fis.Length; i++)
					{
						log.Debug("Lösche altes Backup: " + fis[i].Name);
						try
						{
							fis[i].Delete();
						}
						catch (Exception ex)
						{
							log.Error(ex.PpString());
						}
					}
				}

				log.Debug("Fertig");

				// set Next Run
				DateTime nextRun = DateTime.Now;
				// Truncates to the full hour before adding six. A run at 14:30 schedules 20:00.
				nextRun = new DateTime(nextRun.Year, nextRun.Month, nextRun.Day, nextRun.Hour, 0, 0);
				nextRun = nextRun.AddHours(6);

				DelayedCall dc = new DelayedCall(nextRun, Rn.CheckDbBackup, "DbBackup");
				// Removing by the name "DbBackup" before adding keeps a single pending backup
				// call. The callback targets the shared instance Rn.
				DelayedCallMan.Rn.Remove(dc.Name);
				DelayedCallMan.Rn.Add(dc);
			}
			catch (Exception ex)
			{
				log.Error(ex.PpString());
			}

		}
		#endregion

		#region Dictionary-Caching von Tabellen

		/// <summary>
		/// Each wrapper property below creates its wrapper on first read against the current Db and
		/// keeps it for the life of this DB. A later change of Db does not rebuild wrappers that
		/// already exist.
		/// </summary>
		private FrTable_cat _cat { get; set; }
		public FrTable_cat cat
		{
			get
			{
				if (_cat == null) _cat = new FrTable_cat(Db);
				return _cat;
			}
		}

		private FrTable_partner _partner { get; set; }
		public FrTable_partner partner
		{
			get
			{
				if (_partner == null) _partner = new FrTable_partner(Db);
				return _partner;
			}
		}

		private FrTable_doc _doc { get; set; }
		public FrTable_doc doc
		{
			get
			{
				if (_doc == null) _doc = new FrTable_doc(Db);
				return _doc;
			}
		}

		private FrTable_step _step { get; set; }
		public FrTable_step step
		{
			get
			{
				if (_step == null) _step = new FrTable_step(Db);
				return _step;
			}
		}

		private FrTable_doclog _doclog { get; set; }
		public FrTable_doclog doclog
		{
			get
			{
				if (_doclog == null) _doclog = new FrTable_doclog(Db);
				return _doclog;
			}
		}

		private FrTable_openstep _openstep { get; set; }
		public FrTable_openstep openstep
		{
			get
			{
				if (_openstep == null) _openstep = new FrTable_openstep(Db);
				return _openstep;
			}
		}

		private FrTable_user _user { get; set; }
		public FrTable_user user
		{
			get
			{
				if (_user == null) _user = new FrTable_user(Db);
				return _user;
			}
		}
		private FrTable_group _group { get; set; }
		public FrTable_group group
		{
			get
			{
				if (_group == null) _group = new FrTable_group(Db);
				return _group;
			}
		}
		private FrTable_groupuser _groupuser { get; set; }
		public FrTable_groupuser groupuser
		{
			get
			{
				if (_groupuser == null) _groupuser = new FrTable_groupuser(Db);
				return _groupuser;
			}
		}
		private FrTable_groupright _groupright { get; set; }
		public FrTable_groupright groupright
		{
			get
			{
				if (_groupright == null) _groupright = new FrTable_groupright(Db);
				return _groupright;
			}
		}

		/// <summary>
		/// The constructor reads the cat table from the database and takes its structure, so the
		/// table must exist when the wrapper is first used.
		/// </summary>
		public class FrTable_cat : FrTable
		{
			public FrDb db { get; set; }
			/// <summary>
			/// A fixed id that the drop-down builders add as the "Posteingang" entry, alongside the
			/// real category rows.
			/// </summary>
			public Guid InboxCatId = new Guid("4B6E7327-1003-4034-BFCC-D7D443D98D0A");
			public FrTable_cat(FrDb _db)
			{
				db = _db;
				Name = "cat";
				FrTable schemaTable = db.Get_Table(Name);
				Tabstruc = schemaTable.Tabstruc;
				Typ = FrQueryTyp.TableWizard;
			}
			/// <summary>
			/// Filled from the table's base query on first use. It stays until Reload_Cache, which
			/// ExecutePlugin calls after any cat write made through Execute.
			/// </summary>
			FrCache _cache { get; set; }
			public FrCache cache
			{
				get
				{
					if (_cache == null) _cache = new FrCache(Name, this.Get_BaseQuery());
					return _cache;
				}
			}
			public FrRow CacheGet(Guid catid)
			{
				return this.cache.Get_ByPk(catid);
			}

			public FrRow CacheGet(string Name)
			{
				return this.cache.Get_ByFldValFirst("name", Name);
			}

			/// <summary>
			/// Rows are cloned before sorting, so the cache order is untouched. The result holds
			/// the empty Guid as "-", then the inbox entry if requested, then categories by name. A
			/// category whose id equals Guid.Empty or InboxCatId would make Add throw on the
			/// duplicate key.
			/// </summary>
			public Dictionary<string, string> DropDict(bool withInbox)
			{
				Dictionary<string, string> result = new Dictionary<string, string>();
				List<FrRow> all = cache.Rows_GetClone().OrderBy(r => r.Get<string>("name")).ToList();
				
				result.Add(Guid.Empty.ToString(), "-");

				if (withInbox)
				{
					result.Add(this.InboxCatId.ToString(), "Posteingang");
				}
				foreach (var row in all)
				{
					result.Add(row.Get<Guid>("catid").ToString(), row.Get<string>("name"));
				}

				return result;
			}


			/// <summary>
			/// The "inbox" right adds the inbox entry. A category is listed only when ur allows
			/// "cat_view_" followed by its catid text.
			/// </summary>
			public Dictionary<string, string> DropDict_View(UserRights ur, Guid withCatId, bool withEmpty)
			{

				Dictionary<string, string> result = new Dictionary<string, string>();
				List<FrRow> all = cache.Rows_GetClone().OrderBy(r => r.Get<string>("name")).ToList();
				if (withEmpty) result.Add(Guid.Empty.ToString(), "-");
				if (ur.Allow("inbox")) result.Add(this.InboxCatId.ToString(), "Posteingang");
				foreach (var row in all)
				{
					if (ur.Allow("cat_view_" + row.Get<string>("catid")))
					{
						result.Add(row.Get<Guid>("catid").ToString(), row.Get<string>("name"));
					}
				}
				return result;
			}

			/// <summary>
			/// The currently assigned category withCatId is listed even without the "cat_assign_"
			/// right, so an existing assignment stays selectable. No inbox entry is added here.
			/// </summary>
			public Dictionary<string, string> DropDict_Assign(UserRights ur, Guid withCatId, bool withEmpty)
			{

				Dictionary<string, string> result = new Dictionary<string, string>();
				List<FrRow> all = cache.Rows_GetClone().OrderBy(r => r.Get<string>("name")).ToList();
				if (withEmpty) result.Add(Guid.Empty.ToString(), "-");

				foreach (var row in all)
				{
					if ((row.Get<Guid>("catid") == withCatId) ||
						ur.Allow("cat_assign_" + row.Get<string>("catid")))
					{
						result.Add(row.Get<Guid>("catid").ToString(), row.Get<string>("name"));
					}
				}
				return result;
			}

		}

		public class FrTable_partner : FrTable
		{
			public FrDb db { get; set; }
			public FrTable_partner(FrDb _db)
			{
				db = _db;
				Name = "partner";
				FrTable schemaTable = db.Get_Table(Name);
				Tabstruc = schemaTable.Tabstruc;
				Typ = FrQueryTyp.TableWizard;
			}
			FrCache _cache { get; set; }
			public FrCache cache
			{
				get
				{
					if (_cache == null) _cache = new FrCache(this.Name, this.Get_BaseQuery());
					return _cache;
				}
			}
			public FrRow CacheGet(Guid partnerid)
			{
				return this.cache.Get_ByPk(partnerid);
			}

			/// <summary>
			/// The search trims the name and compares it case-insensitively against the name
			/// column, found by index, and returns the first match. When nothing matches, it
			/// returns a new empty row rather than null. A null name throws at Trim.
			/// </summary>
			public FrRow CacheGet(string Name)
			{
				// Name im Cache suchen
				var all = this.cache.Rows_GetClone();
				Name = Name.Trim();
				int NameColIndex = Tabstruc.GetColumnIndex("name");
				for (int i = 0; i < cache.Count; i++)
				{
					if (all[i].Get<string>(NameColIndex).Equals(Name, StringComparison.InvariantCultureIgnoreCase))
					{
						var result = all[i];
						all = null;
						return result;
					}
				}
				all = null;

				// nicht gefunden - leere Zeile
				return Tabstruc.New_Row();
			}

			/// <summary>
			/// Reads all partner rows from the database on each call instead of using the cache.
			/// Entries are sorted by name after the "-" entry.
			/// </summary>
			public Dictionary<string, string> DropDict()
			{
				Dictionary<string, string> result = new Dictionary<string, string>();
				List<FrRow> all = this.Get_All().Rows.Get().OrderBy(r => r.Get<string>("name")).ToList();

				// Guid leer - dummy
				result.Add(Guid.Empty.ToString(), "-");
				foreach (var row in all)
				{
					result.Add(row.Get<Guid>("partnerid").ToString(), row.Get<string>("name"));
				}

				return result;
			}
		}


		public class FrTable_doc : FrTable
		{
			public FrDb db { get; set; }
			/// <summary>
			/// Like the other wrappers, the structure comes from the live doc table.
			/// </summary>
			public FrTable_doc(FrDb _db)
			{
				db = _db;
				Name = "doc";
				FrTable schemaTable = db.Get_Table(Name);
				Tabstruc = schemaTable.Tabstruc;
				Typ = FrQueryTyp.TableWizard;
			}

			/// <summary>
			/// Returns the category's documents that have at least one openstep row. The left join
			/// combined with "o.docid is not null" drops documents without one, and opencount is
			/// the number of openstep rows per document.
			/// </summary>
			public List<FrRow> Get_DocsWithOpenSteps(Guid catid)
			{
				FrQuery q = db.New_Query(
					@"select 
	                    d.docid, d.name, d.filename, d.ext,
	                    d.created, d.catid, d.partnerid, d.docnr,
	                    count(o.stepid) as opencount

                    from doc d
                    left join openstep o on o.docid = d.docid
                    where d.catid=@catid
	                    and o.docid is not null
                    group by
                        d.docid, d.name, d.filename, d.ext,
                        d.created, d.catid, d.partnerid, d.docnr");
				// The Guid is converted to the catid column's stored form through the shared
				// instance's doc structure.
				q.Statement.Add_Para("@catid", DB.Rn.doc.Tabstruc.ConvertValueFor("catid", catid));
				return q.Exe().Rows.Get();
			}

			public List<FrRow> Get_DocsNotClosed(Guid catid)
			{
				FrQuery q = db.New_Query(
					@"select 
                        d.docid, d.name, d.filename, d.ext,
                        d.created, d.catid, d.partnerid, d.docnr, d.docdate, o.doclogid

                    from doc d
                    left join doclog o on o.docid = d.docid and o.stepid=@catid
                    where d.catid=@catid
                    and o.doclogid is null");
				q.Statement.Add_Para("@catid", DB.Rn.doc.Tabstruc.ConvertValueFor("catid", catid));
				return q.Exe().Rows.Get();
			}
		}

		public class FrTable_step : FrTable
		{
			public FrDb db { get; set; }
			public FrTable_step(FrDb _db)
			{
				db = _db;
				Name = "step";
				FrTable schemaTable = db.Get_Table(Name);
				Tabstruc = schemaTable.Tabstruc;
				Typ = FrQueryTyp.TableWizard;
			}
			FrCache _cache { get; set; }
			public FrCache cache
			{
				get
				{
					if (_cache == null) _cache = new FrCache(Name, this.Get_BaseQuery());
					return _cache;
				}
			}
			public FrRow CacheGet(Guid stepid)
			{
				return this.cache.Get_ByPk(stepid);
			}
			/// <summary>
			/// Reads the cached step rows and keeps those of the category with state 0, in cache
			/// order.
			/// </summary>
			public List<FrRow> Cache_StepsOfCat(Guid catid)
			{
				var all = cache.Rows_GetClone();
				List<FrRow> result = new List<FrRow>();
				foreach (FrRow row in all)
				{
					if (row.Get<Guid>("catid") != catid) continue;;if (row.Get<int>("state") != 0) continue;
					result.Add(row);
				}
				return result;
			}		

			/// <summary>
			/// The state=0 test sits in the join, and the where clause needs a matching openstep
			/// row. Together they return only state-0 steps that have an openstep row for the
			/// document.
			/// </summary>
			public List<FrRow> Get_OpenStepOfDoc(Guid docid)
			{
				FrQuery q = db.New_Query(
@"select 
	s.stepid, s.catid, s.name, 
	s.steptyp, s.stepoptions, s.prestepid, 
	s.prestepanswer, s.userights 
from step s
left join openstep o on s.stepid = o.stepid and s.state=0
where o.docid=@docid
");
				q.Statement.Add_Para("@docid", DB.Rn.openstep.Tabstruc.ConvertValueFor("docid", docid));
				return q.Exe().Rows.Get();
			}

			/// <summary>
			/// Built once per wrapper. Keys are steptyp values as text, from "1" to "5".
			/// </summary>
			Dictionary<string, string> StepTypDict { get; set; }
			public Dictionary<string, string> Get_StepTypDict()
			{
				if (StepTypDict == null)
				{					
					StepTypDict = new Dictionary<string, string>()
					{
						{"1", "Erledigt"},
						{"2", "Ja/Nein"},
						{"3", "Freie Optionsliste"},
						{"4", "Freitext"},
						{"5", "Automatische Datei-Kopie"},
					};
				}
				return StepTypDict;
			}

			/// <summary>
			/// Active steps of the category, without the step itself. A step therefore cannot
			/// appear in its own list.
			/// </summary>
			public Dictionary<string, string> Get_OtherStepsDict(Guid parentcatid, Guid thisStepId, bool withEmpty)
			{
				var allSteps = Cache_StepsOfCat(parentcatid);
				Dictionary<string, string> result = new Dictionary<string, string>();
				if (withEmpty) result.Add(Guid.Empty.ToString(), "-");

				foreach (var row in allSteps)
				{
					if (row.Get<Guid>("stepid") == thisStepId) continue;
					result.Add(row.Get<Guid>("stepid").ToString(), row.Get<string>("name"));
				}

				return result;
			}

			/// <summary>
			/// The step is loaded from the database through Get_Key, not from the cache. Type 1
			/// gives "Erledigt", type 2 gives Ja or Nein as "1" or "0", and type 3 gives the
			/// semicolon-separated options. Every other type yields only the "-" entry under the
			/// empty key.
			/// </summary>
			public Dictionary<string, string> Get_StepAnswers(Guid stepid)
			{
				var row = this.Get_Key(stepid);
				int steptyp = row.Get<int>("steptyp");
				Dictionary<string, string> result = new Dictionary<string, string>();
				result.Add("", "-");
				if (steptyp == 1)
				{
					result.Add("1", "Erledigt");
				}
				else if (steptyp == 2)
				{
					result.Add("1", "Ja");
					result.Add("0", "Nein");
				}
				else if (steptyp == 3)
				{
					// Options are trimmed, and repeats are skipped. "Ja; Nein;Ja;;" gives "", "Ja"
					// and "Nein", because the empty option collides with the existing "" key.
					string[] options = row.Get<string>("stepoptions").Split(';');
					foreach (var ow in options)
					{
						string o = ow.Trim();
						if (!result.ContainsKey(o)) result.Add(o, o);
					}
				}
				return result;
			}


			/// <summary>Get_StepsDictByCat
			/// wie DropDict, enthält aber Catname+': '+Stepname
			/// </summary>
			public Dictionary<string, string> Get_StepsDictByCat(bool withEmpty, UserRights ur)
			{
				// Steps without an existing category and steps with a state other than 0 are
				// dropped, and rows come ordered by category name, then step name. Each row must
				// pass ur.AllowStep. On an exception the entries added so far are returned, and
				// the error is logged.
				ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
				Dictionary<string, string> result = new Dictionary<string, string>();

				try
				{
					string str = @"select c.catid, c.name as catname, s.stepid, s.name as stepname
                    from step s
                    left join cat c on s.catid = c.catid 
                    where c.catid is not null and s.state=0
                    order by c.name, s.name";
					FrResult res = db.New_Query(str).Exe();

					// Guid leer - dummy
					if (withEmpty) result.Add(Guid.Empty.ToString(), "-");
					foreach (var row in res.Rows.Get())
					{
						if (!ur.AllowStep(row)) continue;;  // Check Right
						result.Add(row.Get<Guid>("stepid").ToString(), row.Get<string>("catname")+": " + row.Get<string>("stepname"));
					}
				}
				catch (Exception ex)
				{
					log.Error(ex.PpString());
				}

				return result;
			}

		}

		public class FrTable_doclog : FrTable
		{
			public FrDb db { get; set; }
			public FrTable_doclog(FrDb _db)
			{
				db = _db;
				Name = "doclog";
				FrTable schemaTable = db.Get_Table(Name);
				Tabstruc = schemaTable.Tabstruc;
				Typ = FrQueryTyp.TableWizard;
			}

			/// <summary>
			/// Only entries with storniert = 0 count. The first entry for each stepid is kept, and
			/// the query has no ORDER BY, so with several entries for one step the database's row
			/// order decides which answer wins.
			/// </summary>
			public Dictionary<Guid, string> Get_DoneSteps(Guid docId)
			{
				FrQuery q = db.New_Query(
					@"select doclogid, stepid, stepanswer, storniert
from doclog
where docid = @docid and storniert=0;");
				q.Statement.Add_Para("@docid", this.Tabstruc.ConvertValueFor("docid", docId));
				FrResult r = q.Exe();
				Dictionary<Guid, string> result = new Dictionary<Guid, string>();
				for (int i = 0; i < r.Count; i++)
				{
					if (!result.ContainsKey(r.Rows[i].Get<Guid>("stepid")))
					{
						result.Add(r.Rows[i].Get<Guid>("stepid"), r.Rows[i].Get<string>("stepanswer"));
					}
				}

				return result;
			}


			/// <summary>
			/// Includes cancelled entries, ordered by created. Left joins leave the step, category
			/// or user names null when the referenced row is missing.
			/// </summary>
			public List<FrRow> Get_History(Guid docId)
			{
				FrQuery q = db.New_Query(
					@"select 
	d.doclogid, d.docid, d.stepid, 
	d.stepanswer, d.created, d.userid, d.storniert,
	s.name as stepname, s.steptyp, c.name as catname,
	u.name as username
from doclog d
left join step s on s.stepid = d.stepid
left join cat c on s.catid = c.catid
left join user u on d.userid=u.userid
where d.docid=@docid
order by d.created

");
				q.Statement.Add_Para("@docid", this.Tabstruc.ConvertValueFor("docid", docId));
				FrResult res = q.Exe();

				return res.Rows.Get();
			}

			/// <summary>
			/// Returns the row only when exactly one entry matches. Otherwise it returns an empty
			/// row built from the query's structure, which includes the joined name columns.
			/// </summary>
			public FrRow Get_HistoryEntry(Guid docLogId)
			{
				FrQuery q = db.New_Query(
					@"select 
	d.doclogid, d.docid, d.stepid, 
	d.stepanswer, d.created, d.userid, d.storniert,
	s.name as stepname, s.steptyp, c.name as catname,
	u.name as username
from doclog d
left join step s on s.stepid = d.stepid
left join cat c on s.catid = c.catid
left join user u on d.userid=u.userid
where d.doclogid=@doclogid
");
				q.Statement.Add_Para("@doclogid", this.Tabstruc.ConvertValueFor("doclogid", docLogId));
				FrResult res = q.Exe();
				if (res.Count == 1)
				{
					return res.Rows[0];
				}
				return res.Tabstruc.New_Row();
			}

		}

		public class FrTable_openstep : FrTable
		{
			public FrDb db { get; set; }
			public FrTable_openstep(FrDb _db)
			{
				db = _db;
				Name = "openstep";
				FrTable schemaTable = db.Get_Table(Name);
				Tabstruc = schemaTable.Tabstruc;
				Typ = FrQueryTyp.TableWizard;
			}

			/// <summary>
			/// Builds on a fresh base query with a single docid condition and reads from the
			/// database on each call.
			/// </summary>
			public List<FrRow> Get_ByDocid(Guid docid)
			{
				FrQuery q = this.Get_BaseQuery();
				q.WhereInit();
				q.Where.Add("docid", this.Tabstruc.ConvertValueFor("docid", docid));
				FrResult res = q.Exe();
				return res.Rows.Get();
			}
		}

		public class FrTable_user : FrTable
		{
			public FrDb db { get; set; }
			public FrTable_user(FrDb _db)
			{
				db = _db;
				Name = "user";
				FrTable schemaTable = db.Get_Table(Name);
				Tabstruc = schemaTable.Tabstruc;
				Typ = FrQueryTyp.TableWizard;
			}

			FrCache _cache { get; set; }
			public FrCache cache
			{
				get
				{
					if (_cache == null) _cache = new FrCache(Name, this.Get_BaseQuery());
					return _cache;
				}
			}
			public FrRow CacheGet(Guid userid)
			{
				return this.cache.Get_ByPk(userid);
			}

			/// <summary>
			/// Looks up the first cached user whose domainlogon equals the given value.
			/// </summary>
			public FrRow Get_ByLogon(string LogOnName)
			{
				return this.cache.Get_ByFldValFirst("domainlogon", LogOnName); 
			}

			/// <summary>
			/// Loads every admin row and counts them in memory.
			/// </summary>
			public int AdminCount()
			{
				FrQuery q = this.Get_BaseQuery();
				q.WhereInit();
				q.Where.Add("isadmin", 1);
				return q.Exe().Rows.Count;
			}

			/// <summary>
			/// Writes straight through QueryBuilder, not Execute. No plugin stage runs, so the user
			/// cache and rights are not reloaded by this call.
			/// </summary>
			public void MakeAdmin(Guid userid)
			{
				ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

				FrRow r = this.Get_Key(userid.ToString());
				r["isadmin"] = 1;
				int affected = DB.Rn.Db.QueryBuilder.Update(r).Exe_NonQuery();
				log.Debug("User ist jetzt admin: " + userid.ToString() + ", Aff=" + affected);
			}
		}

		public class FrTable_group : FrTable
		{
			public FrDb db { get; set; }
			public FrTable_group(FrDb _db)
			{
				db = _db;
				Name = "group";
				FrTable schemaTable = db.Get_Table(Name);
				Tabstruc = schemaTable.Tabstruc;
				Typ = FrQueryTyp.TableWizard;
			}

			FrCache _cache { get; set; }
			public FrCache cache
			{
				get
				{
					if (_cache == null) _cache = new FrCache(Name, this.Get_BaseQuery());
					return _cache;
				}
			}
			public FrRow CacheGet(Guid groupid)
			{
				return this.cache.Get_ByPk(groupid);
			}
		}
		public class FrTable_groupuser : FrTable
		{
			public FrDb db { get; set; }
			public FrTable_groupuser(FrDb _db)
			{
				db = _db;
				Name = "groupuser";
				FrTable schemaTable = db.Get_Table(Name);
				Tabstruc = schemaTable.Tabstruc;
				Typ = FrQueryTyp.TableWizard;
			}

			FrCache _cache { get; set; }
			public FrCache cache
			{
				get
				{
					if (_cache == null) _cache = new FrCache(Name, this.Get_BaseQuery());
					return _cache;
				}
			}
			public FrRow CacheGet(Guid groupuserid)
			{
				return this.cache.Get_ByPk(groupuserid);
			}
		}
		public class FrTable_groupright : FrTable
		{
			public FrDb db { get; set; }
			public FrTable_groupright(FrDb _db)
			{
				db = _db;
				Name = "groupright";
				FrTable schemaTable = db.Get_Table(Name);
				Tabstruc = schemaTable.Tabstruc;
				Typ = FrQueryTyp.TableWizard;
			}

			FrCache _cache { get; set; }
			public FrCache cache
			{
				get
				{
					if (_cache == null) _cache = new FrCache(Name, this.Get_BaseQuery());
					return _cache;
				}
			}
			public FrRow CacheGet(Guid grouprightid)
			{
				return this.cache.Get_ByPk(grouprightid);
			}
		}


		#endregion

		#region "Ausführen" und Plugins

		/// <summary>
		/// Execute only checks whether this has subscribers before running its Pre and Post stages.
		/// </summary>
		public event FrActionEventHandler ExecuteEvent;

		/// <summary>
		/// The Pre stage can veto the write, which is then thrown as an exception before anything
		/// is written. Only Create, Update and Delete write; any other action returns 0 but still
		/// runs Post. Pre and Post share one args object, so values set in Pre, such as rowOrg,
		/// reach Post. The result is the affected row count.
		/// </summary>
		public int Execute(FrAction action, FrRow row, Guid userid)
		{
			ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
			FrActionEventArgs args = new FrActionEventArgs(row.Tabstruc.TableName, action, FrActionStage.Pre, userid);
			args.rowChanges = row;
			// PrimaryKey
			if (row.Tabstruc.PrimaryKeyCount == 1 && row.Id != null)
			{
				args.PrimaryKey = row.Id;
			}
			if (ExecuteEvent != null)
			{
				log.Debug("Execute Plugin-Pre");
				ExecutePlugin(this, args);
				if (args.Cancel) throw new Exception(args.CancelMessage);
			}

			int result = 0;
			if (action == FrAction.Create)
			{
				result = this.Db.QueryBuilder.Insert(row).Exe_NonQuery();
			}
			else if (action == FrAction.Update)
			{
				result = this.Db.QueryBuilder.Update(row).Exe_NonQuery();
			}
			else if (action == FrAction.Delete)
			{
				result = this.Db.QueryBuilder.Delete(row).Exe_NonQuery();
			}
			args.Stage = FrActionStage.Post;
			if (ExecuteEvent != null)
			{
				log.Debug("Execute Plugin-Post");
				ExecutePlugin(this, args);
			}

			return result;
		}

		/// <summary>
		/// Deletes by primary key through the full Execute path, so the plugin's checks and cache
		/// reloads apply. Tables with two key columns, such as groupuser and groupright, throw
		/// here.
		/// </summary>
		public int Execute(string TableName, object PrimaryKey, Guid userid)
		{
			FrTabstruc ts = this.Db.Get_Tabstruc(TableName);
			FrRow r = ts.New_Row();
			if (ts.PrimaryKeys.Length != 1) throw new Exception("Table '" + TableName + "' doesn't have 1 Primary Key!");
			r[ts.PriKey()] = PrimaryKey;

			return this.Execute(FrAction.Delete, r, userid);
		}

		/// <summary>
		/// Holds the data rules attached to Execute. Refuses to delete a category that still has
		/// documents, keeps the pre-change step row, reloads the matching cache after writes, and
		/// recalculates the open steps of a changed step's category. doc, doclog and openstep
		/// writes trigger no reload.
		/// </summary>
		public void ExecutePlugin(object sender, FrActionEventArgs args)
		{
			ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
			log.Debug("DokDb Plugin for: " + args.TableName + ":" + args.Action.ToString() + "." + args.Stage);

			if (args.TableName == "cat" && args.Stage == FrActionStage.Pre && args.Action == FrAction.Delete)
			{
				// Counts the documents that reference the category. Any count above zero cancels
				// the delete, and the message reports that count.
				FrResult r = Rn.doc.Get_MatchValue("catid", FrVal.ConvertTo(args.PrimaryKey, typeof(Guid)));
				if (r.Count > 0)
				{
					args.Cancel = true;
					args.CancelMessage = string.Format("Löschen nicht möglich, es sind {0} Dokumente dieser Kategorie zugeordnet.", r.Count);
					return;
				}
			}
			// The step's row is kept before the change, so the Post stage below still knows the
			// folder of a deleted step.
			if (args.TableName == "step" && args.Stage == FrActionStage.Pre)
				args.rowOrg = step.CacheGet(args.rowChanges.Get<Guid>("stepid"));
			if (args.Stage == FrActionStage.Post)
			{
				if (args.TableName == "cat")
				{
					// Rights are reinitialized after category, step, user, group and membership
					// changes, but not after partner changes.
					cat.cache.Reload_Cache();
					RM.Rn.ReInitalize();;
				}
				else if (args.TableName == "partner") partner.cache.Reload_Cache();
				else if (args.TableName == "step")
				{
					step.cache.Reload_Cache();
					RM.Rn.ReInitalize();
				}
				else if (args.TableName == "user")
				{
					user.cache.Reload_Cache();
					RM.Rn.ReInitalize();
				}
				else if (args.TableName == "group")
				{
					group.cache.Reload_Cache();
					RM.Rn.ReInitalize();
				}
				else if (args.TableName == "groupright")
				{
					groupright.cache.Reload_Cache();
					RM.Rn.ReInitalize();
				}
				else if (args.TableName == "groupuser")
				{
					groupuser.cache.Reload_Cache();
					RM.Rn.ReInitalize();
				}
			}
			// Runs after the cache block above, so step.CacheGet reads the reloaded step cache; a
			// newly created step is found there. After a step delete the row is gone from the
			// reloaded cache, so its folder comes from the row kept in the Pre stage. The single &
			// evaluates both sides, which is harmless here because both are plain comparisons.
			if (args.Stage == FrActionStage.Post & args.TableName == "step")
			{
				FrRow stepRow = args.Action == FrAction.Delete ? args.rowOrg : step.CacheGet(args.rowChanges.Get<Guid>("stepid"));
				Guid catid = stepRow.Get<Guid>("catid");
				log.Debug("StepUpdate ... Recalc all Docs in " + catid.ToString());
				DocFunc df = new DocFunc();
				// The category comes from the step row, so moving a step to another category
				// recalculates only the category it now belongs to.
				df.RecalcOpenStepsCat(catid, (Guid)args.ActiveUserId, true);
				log.Debug("Done!");
			}
		}

		#endregion
	}
}
