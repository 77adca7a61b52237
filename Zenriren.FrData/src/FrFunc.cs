/*
 * Builds plain-text dumps of tables for debugging and offers two small string helpers. The dump
 * methods come in two parallel sets: one for ADO DataTable and DataRow, and one for FrResult,
 * FrTabstruc and FrRow. A complete dump is a structure block, then a header line, then one line
 * per row. Every line ends in CRLF and cells are separated by "| ". Split2ByWord cuts a string
 * once at a word. TrimStringFields trims the string cells of rows in place, and its single-row and
 * result overloads hand their rows to the list overload.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Zenriren.Basic;

namespace Zenriren.FrData
{
    public class FrFunc
    {

        #region ADO-Data-Debug
        /// <summary>
        /// The output has two blocks: the column description, then the header line followed by the
        /// numbered rows.
        /// </summary>
        public static string Ado_ShowTableComplete(DataTable dt)
        {
            string Result = "";
            Result += Ado_ShowStructure(dt);
            Result += Ado_ShowDataRows(dt);
            return Result;
        }

        public static string Ado_ShowStructure(DataTable dt)
        {
            // The logger is written to only when the table is null.
            var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            if (dt == null)
            {
                log.Debug("Datenstruktur konnte nicht gelesen werden");
                return "";
            }
            else
            {
                string Result = "";
                // Each column gives one line, for example "Name String (50) NOT NULL 1" for a
                // non-key string column of length 50 that takes no nulls and sits at ordinal 1.
                Result += "TABLENAME: '" + dt.TableName + "'\r\n";
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    DataColumn dc = dt.Columns[i];
                    string s = dc.ColumnName;
                    s += " " + dc.DataType.Name;
                    // Length is shown for every string column, even when MaxLength is -1 (no
                    // limit).
                    if (dc.MaxLength > 0 || dc.DataType == typeof(string))
                    { s += " (" + dc.MaxLength + ")"; }
                    if (dc.DefaultValue.ToString() != "")
                    { s += " Default('" + dc.DefaultValue.ToString() + "')"; }
                    s += (dc.AllowDBNull) ? " NULL" : " NOT NULL";
                    if (dc.Unique)
                    { s += " UNIQUE"; }
                    foreach (DataColumn dc2 in dt.PrimaryKey)
                    {
                        // Compares references, because a column is in the key only when it is the
                        // same DataColumn object.
                        if (dc2 == dc) s += " PrimaryKey";
                    }
                    // The ordinal is appended last and gives the column's 0-based position in the
                    // table.
                    s += " " + dc.Ordinal;
                    Result += s + "\r\n";
                }
                // Only the number of key columns is printed. Their names appear as the PrimaryKey
                // marks on the column lines.
                Result += "PrimaryKeys: " + dt.PrimaryKey.Length + "\r\n";
                return Result;
            }
        }

        public static string Ado_ShowDataRows(DataTable dt)
        {
            var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            string Result = "";
            // The header line already ends in CRLF, and so does each row line from
            // Ado_ShowDataRow, so no line breaks are added here.
            Result += Ado_ShowDataHeader(dt);
            // Show Data-Rows
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Each row gets its 0-based index as a prefix. The header line has no matching
                // index column.
                Result += i.ToString() + "|" + Ado_ShowDataRow(dt.Rows[i]);
            }
            return Result;
        }

        public static string Ado_ShowDataHeader(DataTable dt)
        {
            var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            string Result = "";
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                // The separator comes before every column except the first, so columns A, B and C
                // give "A| B| C".
                if (i > 0) Result += "| ";
                Result += dt.Columns[i].ColumnName;
            }
            Result += "\r\n";
            return Result;
        }

        public static string Ado_ShowDataRow(DataRow dr)
        {
            var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            DataTable dt = dr.Table;
            string Result = "";
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (i > 0) Result += "| ";
                // A DBNull cell prints as an empty string, so null values show up as nothing
                // between the separators.
                Result += dr[i].ToString();
            }
            Result += "\r\n";
            return Result;
        }
        #endregion


        #region FrData-Debug
        /// <summary>
        /// Unlike the ADO dump, the row lines carry no index prefix, and each value is wrapped in
        /// quotes by Fr_ShowRow.
        /// </summary>
        public static string Fr_ShowTableComplete(FrResult fd)
        {
            string Result = "";
            Result += Fr_ShowStructure(fd.Tabstruc);
            Result += Fr_ShowRowHeader(fd.Tabstruc);
            // Show Data-Rows
            for (int i = 0; i < fd.Rows.Count; i++)
            {
                Result += Fr_ShowRow(fd.Rows[i]);
            }
            return Result;
        }

        public static string Fr_ShowStructure(FrTabstruc ts)
        {
            var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            if (ts == null)
            {
                log.Debug("Datenstruktur konnte nicht gelesen werden");
                return "";
            }
            else
            {
                string Result = "";
                Result += "TABLENAME: '" + ts.TableName + "'\r\n";
                for (int i = 0; i < ts.ColumnCount; i++)
                {
                    FrColumn dc = ts.Columns[i];
                    string s = dc.ColumnName;
                    // The type comes from a DataType() method call here, not from a property as in
                    // the ADO version.
                    s += " " + dc.DataType().Name;
                    if (dc.MaxLength > 0 || dc.DataType() == typeof(string))
                    { s += " (" + dc.MaxLength + ")"; }
                    // A null default is skipped here, unlike in the ADO version, where DBNull
                    // prints as empty.
                    if (dc.DefaultValue != null && dc.DefaultValue.ToString() != "")
                    { s += " Default('" + dc.DefaultValue.ToString() + "')"; }
                    s += (dc.AllowDBNull) ? " NULL" : " NOT NULL";
                    // Key membership is decided by comparing the column name with each key name as
                    // a string, using ordinal, case-sensitive equality. No UNIQUE flag or ordinal
                    // is printed for these columns.
                    foreach (String s2 in ts.PrimaryKeys)
                    {
                        if (s2 == dc.ColumnName) s += " PrimaryKey";
                    }
                    Result += s + "\r\n";
                }
                Result += "PrimaryKeys: " + ts.PrimaryKeys.Length + "\r\n";
                return Result;
            }
        }

        public static string Fr_ShowRowHeader(FrTabstruc ts)
        {
            var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            string Result = "";
            for (int i = 0; i < ts.ColumnCount; i++)
            {
                if (i > 0) Result += "| ";
                Result += ts.Columns[i].ColumnName;
            }
            Result += "\r\n";
            return Result;
        }

        /// <summary>
        /// Lets a caller pass the whole result; only its structure is used.
        /// </summary>
        public static string Fr_ShowRowHeader(FrResult tab)
        {
            return Fr_ShowRowHeader(tab.Tabstruc);
        }

        public static string Fr_ShowRow(FrRow row)
        {
            var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            // The column count comes from the row's own structure, not from any list the row
            // belongs to.
            FrTabstruc ts = row.Tabstruc;
            string Result = "";
            for (int i = 0; i < ts.ColumnCount; i++)
            {
                if (i > 0) Result += "| ";
                // Quotes show leading and trailing blanks in the values.
                Result += "'" + row.Get<string>(i) + "'";
            }
            Result += "\r\n";
            return Result;
        }

        public static string Fr_ShowRow(List<FrRow> rows)
        {
            // Appends each row's line in list order.
            StringAdd result = "";
            foreach (FrRow r in rows)
                result += Fr_ShowRow(r);
            return result;
        }

        #endregion


        /// <summary>
        /// Splits at the first occurrence of the word.
        /// </summary>
        public static string[] Split2ByWord(string str, string word)
        {
            return Split2ByWord(str, word, false);
        }

        /// <summary>
        /// Splits once, with case ignored, at the first or last match. Both parts are trimmed and
        /// the word itself is dropped. With no match, the result is a one-element array holding the
        /// input. For example ("a where b", " where ") gives ["a","b"].
        /// </summary>
        public static string[] Split2ByWord(string str, string word, bool LastOccurance)
        {
            int idx;
            if (LastOccurance)
            {
                idx = str.LastIndexOf(word, StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                idx = str.IndexOf(word, StringComparison.OrdinalIgnoreCase);
            }
            if (idx < 0) return new string[] { str };
            string[] res = new string[2];
            res[0] = str.Substring(0, idx).Trim();
            // The second part starts right after the matched word. For "a where b" and " where ",
            // idx is 1 and i is 1 + 7 = 8, so res[1] is Substring(8, 1), which is "b".
            int i = idx + word.Length;
            res[1] = str.Substring(i, str.Length - i).Trim();
            return res;
        }



        public static void TrimStringFields(FrResult res)
        {
            // The trimming is done on the result's rows in place. Nothing is returned.
            TrimStringFields(res.Rows);
        }

        public static void TrimStringFields(SafeList<FrRow> Rows)
        {
            var strIndexes = new List<int>();
            // Returning here on an empty list avoids reading Rows[0] below.
            if (Rows.Count == 0) return;
            // The string columns are taken from the first row's structure, so all rows must share
            // it.
            FrTabstruc Tabstruc = Rows[0].Tabstruc;
            // find Stringfields
            for (int i = 0; i < Tabstruc.Columns.Length; i++)
            {
                // The string-column indexes are collected once and reused for every row.
                if (Tabstruc.Columns[i].DataType() == typeof(string)) strIndexes.Add(i);
            }
            // Trim all string-fields
            for (int ir = 0; ir < Rows.Count; ir++)
            {
                for (int i = 0; i < strIndexes.Count; i++)
                {
                    int idx = strIndexes[i];
                    // Null cells are skipped. Any other value in a string column is cast to
                    // string.
                    if (!Rows[ir].IsNull(idx))
                    {
                        // The trimmed value is written back into the same cell, so callers see the
                        // change through their own row references.
                        Rows[ir][idx] = ((string)Rows[ir][idx]).Trim();
                    }
                }
            }
        }

        public static void TrimStringFields(FrRow row)
        {
            // Wraps the row in a one-element list so that the list overload does the work, with
            // the row's own structure deciding which columns are trimmed.
            SafeList<FrRow> rows = new SafeList<FrRow>();
            rows.Add(row);
            TrimStringFields(rows);
        }


    }
}
