/*
 * Extension methods over lists of FrRow that pull out primary-key values or filter rows by one
 * field. Each one takes the table structure from the first row and resolves column positions
 * through it, so all rows in a list are expected to share that structure.
 */
using System;
using System.Collections.Generic;

namespace Zenriren.FrData {
    public static class Extentions {
        /// <summary>
        /// Returns the raw key of each row in list order. An empty list returns empty before the
        /// key check, and a structure with more or fewer than one key column throws.
        /// </summary>
        public static List<object> ToPrimaryKeyList(this List<FrRow> lstFrRow) {
            List<object> lstRes = new List<object>();
            if (lstFrRow.Count == 0) return lstRes;
            FrTabstruc tab = lstFrRow[0].Tabstruc;
            if (tab.PrimaryKeyCount != 1) throw new Exception("Tabstruc has not 1 PrimaryKey");
            int pkIdx = tab.GetColumnIndex(tab.PrimaryKeys[0]);
            for (int i = 0; i < lstFrRow.Count; i++) {
                lstRes.Add(lstFrRow[i].GetRaw(pkIdx));
            }
            return lstRes;
        }

        public static List<FrRow> Get_ByFldVal(this List<FrRow> rows, string fldName, object searchVal)
        {
            List<FrRow> lstRes = new List<FrRow>();
            if (rows == null) return lstRes;
            if (rows.Count == 0) return lstRes;
            int fldIdx = rows[0].Tabstruc.GetColumnIndex(fldName);
            for (int i = 0; i < rows.Count; i++) {
                // Uses the stored value's Equals, so a boxed int 5 does not match a long 5.
                if (rows[i][fldIdx].Equals(searchVal)) {
                    lstRes.Add(rows[i]);
                }
            }
            return lstRes;
        }

        /// <summary>
        /// Same as ToPrimaryKeyList, but duplicate keys collapse into one entry.
        /// </summary>
        public static HashSet<object> ToPrimaryKeyHash(this List<FrRow> lstFrRow) {
            HashSet<object> lstRes = new HashSet<object>();
            if (lstFrRow.Count == 0) return lstRes ;
            FrTabstruc tab = lstFrRow[0].Tabstruc;
            if (tab.PrimaryKeyCount != 1) throw new Exception("Tabstruc has not 1 PrimaryKey");
            int pkIdx = tab.GetColumnIndex(tab.PrimaryKeys[0]);
            for (int i = 0; i < lstFrRow.Count; i++) {
                lstRes.Add(lstFrRow[i].GetRaw(pkIdx));
            }
            return lstRes;
        }
    }
}
