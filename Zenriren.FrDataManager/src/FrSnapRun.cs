using System;
using System.Collections.Generic;
using System.Linq;
using Zenriren.Basic;
using Zenriren.FrData;
using System.Reflection;

namespace Zenriren.FrData
{
	/// <summary>
	/// Klasse für laufende / anstehende Snapshots resp. Änderungen
	/// </summary>
	public class FrSnapRun
	{
		public FrSnapConfig Config
		{
			get { return frSnap.SnapCfg; }
		}

		/// <summary>
		/// Zugriff auf das FrSnap-Objekt, dass für den jeweiligen Snap / Änderung verwendet wird. Kann 
		/// unterschiedlich von FrSnap.Instance sein!
		/// </summary>
		public FrSnap frSnap { get; set; }

		/// <summary>
		/// DB über die Ziel-Datenbank, die für den Snap verwendet wird. Kann über FrSet.Rn.GetDbByName(Config.ConfigTargetDb.Name) geholt werden
		/// </summary>
		public FrDb DbTar
		{
			get { return FrSet.Rn[Config.ConfigTargetDb.Name].Db; }
		}

		/// <summary>
		/// DB mit den SnapShots
		/// </summary>
		public FrDb DbSnap
		{
			get { return frSnap.DbSnap; }
		}

		/// <summary>
		/// Der aktuelle Snapshot
		/// </summary>
		public FrSnapConfig.Snapshot ActSnapshot { get; set; }

		/// <summary>
		/// Enthält den Xor-Wert des aktuell zu betrachtene Snapshot. Also den Merker, den die neuen Datensätze bekommen
		/// </summary>
		public int ActFlag
		{
			// XOR with 2 flips only the second bit of the snapshot number, e.g. Nr 1 gives 3, Nr 2
			// gives 0 and Nr 5 gives 7.
			get { return ActSnapshot.Nr ^ 2; }
		}

		/// <summary>
		/// Enthält die Informationen über den Fortschritt des Exports
		/// </summary>
		public PerformanceCounter perf { get; set; }

		public FrSnapRun(FrSnap _snap)
		{
			frSnap = _snap;
			perf = new PerformanceCounter("TakeSnap");
		}

		/// <summary>
		/// Übertrage den Inhalt der in der Konfiguration gewählten Tabellen aus der Ziel-Datenbank in die 
		/// Snap-DB
		/// </summary>
		public void Start()
		{
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			var dtS = DateTime.Now;
			try
			{
				//Gehe die Tabellen durch und summiere die Anzahl Records
				var sumRecordsToSnap = Get_TotalRecordCount();
				perf.ProgressMax.Set(sumRecordsToSnap);

				//Starte einen neuen SnapShot
				ActSnapshot = new FrSnapConfig.Snapshot();

				//Hole die ShaptshotNr - Wenn noch gar keine da sind, starte bei Nr 1
				if((Config.Snapshots == null) || (Config.Snapshots.Count == 0))
				{
					Config.Snapshots = new List<FrSnapConfig.Snapshot>();
					ActSnapshot.Nr = 1;
				}
				else
				{
					// The next number is the last listed snapshot plus one, so this relies on
					// Snapshots being kept in ascending order of Nr.
					ActSnapshot.Nr = Config.Snapshots[Config.Snapshots.Count - 1].Nr + 1;
				}
				ActSnapshot.Created = System.DateTime.Now;
				// The snapshot is registered before any table is copied, so a run that fails part
				// way still leaves an entry, with HasError set.
				Config.Snapshots.Add(ActSnapshot);

				foreach(string tabName in Config.SelectedTable)
				{
					log.Debug("Starting Snap for: " + tabName);
					SnapTable(tabName);
				}
				log.Debug("DONE!");

			}
			catch(Exception ex)
			{
				log.Error(ex.PpString());
				ActSnapshot.HasError = true;
			}
			// Dispose and the duration are reached on both the success and the error path, because
			// the catch block does not rethrow.
			perf.Dispose();
			ActSnapshot.DurationSec = Convert.ToInt32((DateTime.Now - dtS).TotalSeconds);
		}

		/// <summary>
		/// Ermittelt die Anzahl der zu betrachtende Datensätze
		/// </summary>
		/// <returns></returns>
		private int Get_TotalRecordCount()
		{
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			int sumRecordsToSnap = 0;
			try
			{
				log.Debug("Anzahl Tabellen: " + Config.SelectedTable.Count);
				var started = System.DateTime.Now;
				foreach(string tabName in Config.SelectedTable)
				{
					// One count query per selected table; the sum only sets the progress maximum
					// and does not limit how many rows are read.
					var anzR = DbTar.QueryBuilder.Select_Count(tabName).Exe_QuerySkalar();
					log.DebugFormat("Table {0} = {1}", tabName, anzR.Get<int>());
					sumRecordsToSnap += anzR.Get<int>();
				}
				log.DebugFormat("Init done, All Record-Count: {0}, After:{1}", sumRecordsToSnap,
					started.PpElapsedString());

			}
			catch(Exception ex)
			{
				// On a failed count the partial sum is returned, so the progress bar can end up
				// with a maximum that is too low.
				log.Error(ex.PpString());
			}
			return sumRecordsToSnap;

		}

		/// <summary>
		/// Beginne den Snap für die angegebene Tabelle
		/// </summary>
		/// <param name="tabName"></param>
		public void SnapTable(string tabName)
		{
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

			//Ermitteln, welche Tabellenstruktur in der Snap verwendet wird. Die kann leicht abweichen
			var tabStruc = FrTabstruc.FromJson(DbSnap.Get_Table("tab").Get_Key(tabName).Get<string>("tablestruc"));

			var tabSrc = DbTar.New_Table();
			tabSrc.Tabstruc = tabStruc;

			//Hole die Synclist der bereits gespeicherten Datensätze für diese Tabelle. Aus dieser Liste 
			//entfernen wir die Datensätze, die wir nicht mehr brauche, am Ende den rest als gelöschte Datensätze klassifizieren
			var storedSyncList = Get_StoredSyncList(tabName);
			log.Debug("Found stored records: " + storedSyncList.Count);

			log.Debug("Start Reader");
			//Erstelle einen Reader-Stmt, der im Fortschrittsbalken die Anzahl Datensätze erfasst
			var stmtSrc = tabSrc.Get_BaseSqlSelect().Get_Statement();
			FrReader Rdr = new FrReader(DbTar, stmtSrc);

			bool FoundSourceRecord = true;
			int countRecord = 0;
			while(FoundSourceRecord)
			{
				//Hole die Daten aus der Source-DB
				var SourceRows = Rdr.Get_NextRows(500);
				if(SourceRows.Count == 0)
				{
					FoundSourceRecord = false;
				}
				else
				{
					//Gehe die Records einzeln durch
					foreach(FrRow r in SourceRows)
					{
						//Hole den Snap aus den Zeilen. Der ist immer zum vergleichen
						var dat = r.ToJsonData();

						//Ermittle den PK der Zeile
						string pk = Get_TargetPk(tabStruc, r);

						//Sauberer neuer Datensatz
						bool addNewRecord = false;

						//Prüfe in der Synclist, ob der Datensatz bereits vorhanden ist
						var seStor = new FrSyncListEntry(pk);
						// A non-negative index means a currently valid stored row with the same
						// composite key exists.
						var y = storedSyncList.BinarySearch(seStor);
						if(y > -1)
						{
							//ext2 enthält die Flag, dass der Datensatz auch noch in der DB ist
							storedSyncList[y].ext2 = 1;

							//Hole den Datensatz aus der Snap, damit wir vergleichen können
							var rowSnap = Get_StoredRow(tabName, storedSyncList[y]);

							//Wenn der Datensatz bereits in der Datenbank ist, prüfe, ob es Unterschiede gibt oder ob wir
							//den Datensatz schon gesichert haben
							if(!rowSnap.Get<string>("data").Equals(dat))
							{
								//Markiere den Datensatz als abgelaufen mit der verhergehenden Nummer
								rowSnap.Set("validuntil", ActSnapshot.Nr - 1);
								DbSnap.QueryBuilder.Update(rowSnap).Exe_NonQuery();

								//Und es handelt sich um einen neuen Datensatz
								addNewRecord = true;
							}

							//Datensatz in der Source-DB wurde noch nicht verzeichendt. Also ist es ein neuer Datensatz
						}
						else
						{
							addNewRecord = true;
						}

						if(addNewRecord)
						{
							//Erstelle neuen save Datensatz
							var saveRow = DbSnap.Get_Table("data").Tabstruc.New_Row();

							saveRow["tablename"] = tabStruc.TableName;
							saveRow["pk"] = pk;
							saveRow["validfrom"] = this.ActSnapshot.Nr;
							saveRow["data"] = dat;

							DbSnap.QueryBuilder.Insert(saveRow).Exe_NonQuery();
							// Changes counts each inserted version, and deleted rows are added to
							// it below; an update only adds one because the close-off is not
							// counted.
							ActSnapshot.Changes++;
						}

						countRecord++;
						perf.Inc();
					}
				}
			}

			//Damit wissen wir, welche Datensätze in der Snap noch als aktiv gelistet sind, obwohl der Datensatz
			//in der Datenbank gelöscht ist - Diese Datensätze werden in der Snap-Datenbank ebenso als abgelaufen markiert
			foreach(var fe in storedSyncList)
			{
				// A null ext2 means the stored row was not seen in the source this run, so it is
				// treated as deleted.
				if(fe.ext2 == null)
				{
					var rowSnap = Get_StoredRow(tabName, fe);
					rowSnap.Set("validuntil", ActSnapshot.Nr - 1);
					DbSnap.QueryBuilder.Update(rowSnap).Exe_NonQuery();
					ActSnapshot.Changes++;
				}
			}

			log.Debug("DONE - With TargetRows: " + countRecord);
		}

		/// <summary>
		/// Holt die Synclist der aktuell gültigen Datensätze. Allerdings ohne die Daten des Datensatzes,
		/// siehe daher auch Get_StoredRow
		/// </summary>
		/// <param name="tabName"></param>
		/// <returns></returns>
		public List<FrSyncListEntry> Get_StoredSyncList(string tabName)
		{
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

			// Only pk and validfrom are loaded to keep the list small, and Get_StoredRow uses them
			// to fetch the full row when needed.
			var Q = DbSnap.New_Query("select pk, validfrom from data");
			Q.WhereInit();
			Q.Where.NextAndOr = FrLogi.And;
			Q.Where.Add("tablename", tabName);
			Q.Where.Add("validuntil is null");      //Hier rufen wir nur die aktuellen gültigen ab

			var TabRes = Q.Exe_QueryTable();
			log.Debug("Existing Rows: " + TabRes.Count);

			var lstFe = new List<FrSyncListEntry>();
			for(int i = 0; i < TabRes.Count; i++)
			{
				var r = TabRes.Rows[i];
				var fe = new FrSyncListEntry(r.Get<string>("pk"));
				// ext1 keeps validfrom so that Get_StoredRow can pick the exact stored version.
				fe.ext1 = r.Get<int>("validfrom");
				lstFe.Add(fe);
			}
			lstFe.Sort();
			return lstFe;
		}

		/// <summary>
		/// Holt aus der Datenbank die Zeile.
		/// </summary>
		/// <param name="tabName"></param>
		/// <param name="fe"></param>
		/// <returns></returns>
		public FrRow Get_StoredRow(string tabName, FrSyncListEntry fe)
		{
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

			var Q = DbSnap.New_Query("select tablename, pk, validfrom, validuntil, data from data");
			Q.WhereInit();
			Q.Where.NextAndOr = FrLogi.And;
			Q.Where.Add("tablename", tabName);
			Q.Where.Add("pk", (string)fe.primarykey);
			Q.Where.Add("validfrom", (int)fe.ext1);

			var TabRes = Q.Exe_QueryTable();
			if(TabRes.Count > 0)
			{
				return TabRes.Rows[0];
			}
			// When no stored version matches, an empty row is returned instead of null.
			return new FrRow();
		}

		/// <summary>
		/// Builds the key from the primary key columns in structure order, each serialised and
		/// joined with "|", e.g. keys 7 and "A" give "7|A" (as serialised by FrVal). A table
		/// without primary keys gives an empty string.
		/// </summary>
		public string Get_TargetPk(FrTabstruc tabStruc, FrRow row)
		{
			string PK = "";
			for(int idx = 0; idx < tabStruc.PrimaryKeys.Length; idx++)
			{
				if(PK.Length > 0)
				{
					PK += "|";
				}
				PK += FrVal.SerializeToString(row.GetRaw(tabStruc.PrimaryKeys[idx]));
			}
			return PK;
		}


	} //End class
}
