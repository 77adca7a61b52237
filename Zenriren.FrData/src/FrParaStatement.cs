using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Zenriren.Basic;

namespace Zenriren.FrData {
	/// <summary>
	/// Beschreibt ein SqlParaStatement
	/// </summary>
	public class FrParaStatement {
		/// <summary>
		/// Der SQL-Text eines Queries
		/// </summary>
		public string Sqltext { get; set; }
		/// <summary>
		/// Liste der Parameter
		/// </summary>
		[TypeConverter(typeof(ExpandableObjectConverter))]
		public List<FrObject> Parameters { get; set; }
		/// <summary>
		/// Zähler für beim Erzeugen von AutoPara
		/// </summary>
		public int AutoPara_Counter { get; set; }
		public string ExpectedPrimaryKeyColumn { get; set; }
		/// <summary>
		/// Format der Parameter falls nichts explixit angegeben wird
		/// </summary>
		private string autoPara_Format = "@p{0}p";
		/// <summary>
		/// Gibt den nächsten freien Parameternamen zurück
		/// </summary>
		/// <returns></returns>
		public string AutoPara_GetNext() {
			// Counter advances past every generated name, including ones skipped because they
			// already exist, e.g. with @p0p taken, the first call returns @p1p and leaves the
			// counter at 2.
			string ret = string.Format(autoPara_Format, AutoPara_Counter);
			AutoPara_Counter++;
			while (Para_IndexOf(ret) != -1) {
				ret = string.Format(autoPara_Format, AutoPara_Counter);
				AutoPara_Counter++;
			}
			return ret;

		}
		/// <summary>
		/// Fügt der Sql-Zeichenfolge einen neuen Parameter hinzu
		/// </summary>
		/// <param name="ParaName"></param>
		/// <param name="Value"></param>
		public void Add_Para(string ParaName, object Value) {
			if (Parameters == null) Parameters = new List<FrObject>();
			// A wrapped FrObject is unpacked so the stored parameter holds the plain value, not a
			// nested FrObject.
			if (Value is FrObject) Value = ((FrObject)Value).Get_Value();
			Parameters.Add(new FrObject(ParaName, Value));
		}
		/// <summary>
		/// Gibt den Index des übergebenen Parameternamen zurück, -1 wenn nicht gefunden
		/// </summary>
		/// <param name="ParaName"></param>
		/// <returns></returns>
		public int Para_IndexOf(string ParaName) {
			if (Parameters == null) return -1;
			for (int i = 0; i < Parameters.Count; i++) {
				// Names are compared exactly and case-sensitively; the first match wins if
				// duplicates exist.
				if (Parameters[i].Name == ParaName) return i;
			}
			return -1;
		}
		/// <summary>
		/// Setzt den übergebenen Parameter auf den übergebenen Wert. Wenn nicht vorhanden, wird der Para neu angelegt
		/// </summary>
		/// <param name="ParaName"></param>
		/// <param name="Value"></param>
		public void Set_Para(string ParaName, object Value) {
			int index = Para_IndexOf(ParaName);
			if (index > -1) {
				// The entry is replaced by a new FrObject, so its type is re-derived from the new
				// value.
				Parameters[index] = new FrObject(ParaName, Value);
			} else {
				Add_Para(ParaName, Value);
			}
		}

		/// <summary>
		/// Zähler für die Parameteranpassung bei Migration von 2 Statements
		/// </summary>
		public int MigrationCounter = 0;
		public FrParaStatement() { }
		public FrParaStatement(string _SqlText) { Sqltext = _SqlText; }
		/// <summary>
		/// Erzeugt aus der Liste der FrObject eine KeyValueListe, 
		/// für statements die dies benötigen (z.B. Execute)
		/// </summary>
		/// <returns></returns>
		public KeyValueList Parameters_ToKeyValue() {
			var ret = new KeyValueList();
			if (Parameters != null) {
				foreach (var para in Parameters) {
					ret.Add(para.Name, para.Get_Value());
				}
			}
			return ret;
		}
        public void MigrateOtherNonQuery(FrParaStatement other) {
            // Statements are joined with a semicolon and line break, so several non-queries run as
            // one text.
            if (!string.IsNullOrEmpty(Sqltext)) Sqltext += ";\r\n";
            Sqltext += Migrate(other);
        }
		/// <summary>
		/// Migriert 2 ParaStatements, OtherStatement gibt den Other-Statement (beispielsweise Where-Statement wegen der Parameternamen-Migration)
		/// </summary>
		/// <param name="other"></param>
		/// <param name="otherStatement"></param>
        public void Migrate(FrParaStatement other, out string otherStatement) {
            log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            MigrationCounter++;
            otherStatement = other.Sqltext;
            if (Parameters == null) Parameters = new List<FrObject>();
            if (other.Parameters != null) {
                // Longest names are handled first so that a text replace of a short name such as
                // @p1p cannot alter a longer one such as @p10p.
                List<FrObject> paraList = other.Parameters.OrderByDescending(p => p.Name.Length).ToList();
                List<FrObject> newOthers = new List<FrObject>();

                foreach (var para in paraList) {
                    if (Para_IndexOf(para.Name) == -1) {
                        // Non-clashing parameters are added as the same instances, so both
                        // statements share them afterwards.
                        Parameters.Add(para);
                    } else {
                        // Renaming happens in two passes: first to temporary @tNt names, then to
                        // fresh auto names. This keeps a new name from matching an old one still
                        // waiting to be replaced.
                        string newParaName = "@t" + newOthers.Count + "t";
                        // Plain text replace, so the name is also replaced anywhere else it
                        // appears inside the other SQL text.
                        otherStatement = otherStatement.Replace(para.Name, newParaName);
                        // A copy carries the temporary name; the other statement keeps its own
                        // parameter as it is.
                        newOthers.Add(new FrObject(newParaName, para.Get_Value()));
                    }
                }
                foreach (var other_para in newOthers) {
                    string newParaName = AutoPara_GetNext();
                    Add_Para(newParaName, other_para.Get_Value());
                    otherStatement = otherStatement.Replace(other_para.Name, newParaName);
                }
                log.Debug("Ready.");
            }

        }
        public string Migrate(FrWhere where) {
            return Migrate(where.Statement);

        }
		/// <summary>
		/// Übernimmt die Parameter des Statements und fügt diese dem self-Statement an.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
        public string Migrate(FrParaStatement other) {
            string otherStatement;
            Migrate(other, out otherStatement);            
			return otherStatement;
		}
		/// <summary>
		/// Übernimmt die übergebenen Parameter; bei einer Parameter-Name-Kollision unter neuem Namen, der eigene SQL-Text bleibt
		/// </summary>
		/// <param name="Paras"></param>
		public void MigrateParameter(List<FrObject> Paras) {
			if (Paras != null) {
				foreach (var para in Paras) {
					// Names that are free are taken over unchanged; only clashing names are
					// renamed.
					if (Para_IndexOf(para.Name) == -1) {
						Add_Para(para.Name, para.Get_Value());
					} else {
						// This statement's own text keeps pointing at its own parameter; the
						// incoming one is added under a new name.
						string newParaName = AutoPara_GetNext();
						Add_Para(newParaName, para.Get_Value());
					}
				}
			}
		}
		public bool IsEmpty() {
			if (!string.IsNullOrEmpty(Sqltext)) return false;
			if (Parameters != null && Parameters.Count > 0) return false;
			return true;
		}
		/// <summary>
		/// Zeigt den Inhalt, Statement und Parameter
		/// </summary>
		/// <returns></returns>
		public new string ToString() {
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			string ret = "";
			try {
				ret += Sqltext + "\r\n";
				if (Parameters != null) {
					ret += "Parameters:" + Parameters.Count + "\r\n";
					foreach (var para in Parameters) {
						ret += para.ToString() + "\r\n";
					}
				} else {
					ret += "Parameters: Null\r\n";
				}
			} catch (Exception ex) {
				log.Error(ex.PpString());
			}
			return ret;
		}
		/// <summary>
		/// Erzeugt eine abgekapselte Kopie vom FrParaStatement
		/// </summary>
		/// <returns></returns>
		public FrParaStatement Clone() {
			// Copy through JSON, so only what survives serialisation is kept; the clone shares no
			// parameter objects with the original.
			var json = Func.ToJson(this);
			return Func.FromJson<FrParaStatement>(json);
		}
	}
}
