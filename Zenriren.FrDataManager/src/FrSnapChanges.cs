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
	public class FrSnapChanges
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
		/// Enthält die Änderungen der einzelnen Tabellen
		/// </summary>
		public Dictionary<string, List<FrSnapChange>> dictTableChanges = new Dictionary<string, List<FrSnapChange>>();

		public FrSnapChanges(FrSnap _snap, int NrToAnalyse)
		{
			frSnap = _snap;

			//Finde den Snapshot in den Config-Daten
			foreach(var snap1 in frSnap.SnapCfg.Snapshots)
			{
				if(snap1.Nr == NrToAnalyse)
				{
					ActSnapshot = snap1;
				}
			}
		}

		public void dictTableChangesAdd(FrSnapChange change)
		{
			// The change is analysed before it is stored, because TableName is only set by
			// AnalyseChanges and it is used as the dictionary key.
			change.AnalyseChanges();

			if(!dictTableChanges.ContainsKey(change.TableName))
			{
				dictTableChanges.Add(change.TableName, new List<FrSnapChange>());
			}
			dictTableChanges[change.TableName].Add(change);
		}

		/// <summary>
		/// Ermittle die vorhandenen Änderungen
		/// </summary>
		/// <param name="perf">Hat den PerformanceCounter-Progresszähler zur Ausgabe der Anzahl Datensätze</param>
		public void StartAnalyseChanges(PerformanceCounter perf)
		{
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			int n = 0;
			try
			{
				var rdrSnaps = Get_StoredRowsReader();
				FrSnapChange thisC = null;
				string stTableName = "";
				string stPrimaryKey = "";

				while(true)
				{
					var dbSnaps = rdrSnaps.Get_NextRows(1000);
					if(dbSnaps.Count == 0)
					{
						break;
					}
					else
					{
						foreach(var dbSnap in dbSnaps)
						{
							var tName = dbSnap.Get<string>("tablename");
							var vF = dbSnap.Get<int>("validfrom");
							var pk = dbSnap.Get<string>("pk");
							var ds = Func.FromJson<Dictionary<string, object>>(dbSnap.Get<string>("data"));
							var row = new FrRow(Get_Tabstruc(tName).Tabstruc, ds);

							// Grouping relies on the reader order by tablename, pk and validfrom;
							// a change in key ends the previous group.
							if(tName != stTableName || pk != stPrimaryKey)
							{
								if(thisC != null)
								{
									dictTableChangesAdd(thisC);
								}
								thisC = new FrSnapChange();

								stTableName = tName;
								stPrimaryKey = pk;
							}

							// A row starting in this snapshot is the post state, and any other row
							// returned is one closed in the previous snapshot, so it is the pre
							// state.
							if(vF == ActSnapshot.Nr)
							{
								thisC.rowPost = row;
							}
							else
							{
								thisC.rowPre = row;
							}
							perf.Inc();
						}
					}
					n += dbSnaps.Count;
				}
				if(thisC != null)
				{
					dictTableChangesAdd(thisC);
				}
				log.Debug("DONE!");
			}
			catch(Exception ex)
			{
				// Errors are only logged, so dictTableChanges can be left partly filled.
				log.Error(ex.PpString());
			}
		}

		public void StartAnalyseChanges()
		{
			StartAnalyseChanges(new PerformanceCounter());
		}

		/// <summary>
		/// Holt die Zeilen, die in der Snap-Datenbank geändert werden (alle Zeilen eines Snaps, wurden beim
		/// entsprechendem Snap neu angelegt. vor und Nachher sehen.
		/// </summary>
		/// <returns></returns>
		public FrReader Get_StoredRowsReader()
		{
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

			// Returns versions created in this snapshot or closed at the one before, e.g. for Nr 5
			// that is validfrom = 5 or validuntil = 4.
			var Q = DbSnap.New_Query("select tablename, pk, validfrom, validuntil, data from data order by tablename, pk, validfrom");
			Q.WhereInit();
			Q.Where.NextAndOr = FrLogi.Or;
			Q.Where.Add("validfrom", ActSnapshot.Nr);
			Q.Where.Add("validuntil", ActSnapshot.Nr - 1);

			var stmt = Q.Get_Statement();
			return new FrReader(this.DbSnap, stmt);
		}

		/// <summary>
		/// One FrTable per table name is cached so the structure JSON is parsed only once per table
		/// during an analysis.
		/// </summary>
		Dictionary<string, FrTable> tabCache = new Dictionary<string, FrTable>();
		public FrTable Get_Tabstruc(string tabName)
		{
			if(tabCache.ContainsKey(tabName))
			{
				return tabCache[tabName];
			}
			else
			{
				var tabstruc = FrTabstruc.FromJson(DbSnap.Get_Table("tab").Get_Key(tabName).Get<string>("tablestruc"));

				var tabSrc = DbTar.New_Table();
				tabSrc.Tabstruc = tabstruc;
				tabCache.Add(tabName, tabSrc);
				return tabSrc;
			}
		}
	} //End class
}
