/*
 * Pivots values keyed by a row label and a column name into an HtmlTable. AddColumn, AddCell and
 * FillBy fill three dictionaries: headers, inferred column types, and cells per row label.
 * Get_Table then reads these into tab, writing a header row and then one row per row label. A
 * column's inferred type decides whether its header and cells are right-aligned. Get_Table adds
 * rows to the same tab created in the constructor, so each call appends to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenriren.Web
{
    /// <summary>
    /// Table with dynamic number of columns
    /// is filled by
    /// AddColumn(string.Format("Col{0}", ++colNr + 1), caption);
    /// AddCell(caption, string.Format("Col{0}", colNr + 1), val);
    /// dctColHeader
    /// dctColType
    /// dctCellValues 
    /// </summary>
    public class TableMatrix
    {
        public string firstRowFirstHeader{ get; set; }
        public Dictionary<string, string> dctColHeader = new Dictionary<string, string>();
        public Dictionary<string, Type> dctColType = new Dictionary<string, Type>();
        public string lastRowAddClass { get; set; }
        public Dictionary<string, System.Collections.Generic.Dictionary<string, object>> dctCellValues
            = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>
        /// These sets drive GetCellType: a string made only of digits is int, and digits mixed with
        /// separator characters make it double.
        /// </summary>
        public HashSet<char> nums = new HashSet<char>() { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
        public HashSet<char> decs = new HashSet<char>() { ',', '.', '€', '%', '-', ' '};

        public TableMatrix(string _firstRowFirstHeader)
        {
            firstRowFirstHeader = _firstRowFirstHeader;
            tab = new HtmlTable(HtmlTable.RowType.ChanginColor);
        }

        public void AddColumn(string colName, string ColHeader)
        {
            if (dctColHeader.ContainsKey(colName))
            {
                // Re-adding a column only replaces its caption and keeps its original position
                // among the keys.
                dctColHeader[colName] = ColHeader; // überschreiben
                return;
            }
            dctColHeader.Add(colName, ColHeader);
        }

        public void AddCell(string firstRowValue, string colName, object cellContent)
        {
            if (!dctColHeader.ContainsKey(colName))
            {
                // A column named only through AddCell uses its name as the header caption.
                AddColumn(colName, colName);
            }
            if (!dctColType.ContainsKey(colName))
            {
                // The column type is taken from the cell added most recently, so a column's
                // alignment follows the last value written to it.
                dctColType.Add(colName, GetCellType(cellContent));
            }
            else
            {
                dctColType[colName] = GetCellType(cellContent);
            }
            
            Dictionary<string, object> dctCell;
            if (!dctCellValues.TryGetValue(firstRowValue, out dctCell))
            {
                dctCell = new Dictionary<string, object>();
                dctCellValues.Add(firstRowValue, dctCell);
            }
            // Writing the same row label and column again replaces the earlier value.
            dctCell[colName] = cellContent;
        }

        public HtmlTable tab { get; set; }

        /// <summary>
        /// returns the filled html table
        /// </summary>
        /// <returns></returns>
        public IHtmlTag Get_Table()
        {
            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType); // logger log4net

            HtmlTable.Row row = new HtmlTable.Row(HtmlTable.RowType.Headline);
            // The top-left header cell shows firstRowFirstHeader, above the column of row labels.
            row.Add(firstRowFirstHeader);
            foreach (var colName in dctColHeader.Keys)
            {
                HtmlTable.Cell c = new HtmlTable.Cell(dctColHeader[colName]);
                if (dctColType.ContainsKey(colName))
                {
                    if ((dctColType[colName] == typeof(decimal))
                        || (dctColType[colName] == typeof(double))
                        || (dctColType[colName] == typeof(int)))
                    {
                        c.cellAlign = HtmlTable.Cell.CellAlign.right;
                    }
                }
                row.Add(c);
            }
            tab.AddRow(row);
            var lstColNames = dctColHeader.Keys.ToList();
            int rows = dctCellValues.Count;
            int actRow = 1;
            foreach (var kv in dctCellValues.Keys)
            {
                HtmlTable.Row r = tab.NewRow();
                // The check uses actRow before it is incremented, so only the last data row gets
                // lastRowAddClass. The later " c" class uses the incremented value, so the first
                // data row is tagged "c2".
                if (actRow++ == rows && !string.IsNullOrEmpty(lastRowAddClass))
                {
                    r.Class += " " + lastRowAddClass;
                }
                r.Class += " c" + actRow.ToString();
                r.Add(kv);
                foreach (var colName in lstColNames)
                {
                    if (dctCellValues[kv].ContainsKey(colName))
                    {
                        var rawContent = dctCellValues[kv][colName];
                        HtmlTable.Cell contentCell = new HtmlTable.Cell();
                        // Null becomes "-", a double is shown with two decimals, an int with group
                        // separators and no decimals, and anything else, including decimal,
                        // through ToString. The N formats depend on the current culture.
                        if (rawContent == null)
                        {
                            contentCell.ContentAdd = "-";
                        }
                        else if (rawContent is double)
                        {
                            contentCell.ContentAdd = ((double)rawContent).ToString("N2");
                        }
                        else if (rawContent is int) // int ohne Komma
                        {
                            contentCell.ContentAdd = ((int)rawContent).ToString("N0"); 
                        }
                        else
                        {
                            contentCell.ContentAdd = rawContent.ToString();
                        }

                        if (dctColType.ContainsKey(colName))
                        {
                            // A string such as "12" is inferred as int and so right-aligned, but
                            // it is still printed as the raw string.
                            if ((dctColType[colName] == typeof(decimal))
                                || (dctColType[colName] == typeof(double))
                                || (dctColType[colName] == typeof(int)))
                            {
                                contentCell.cellAlign = HtmlTable.Cell.CellAlign.right;
                            }
                        }

                        r.Add(contentCell); // als Zahl formatieren
                    }
                    else
                    {
                        // A row with no value for this column gets a non-breaking space, so every
                        // row keeps the same number of cells.
                        r.Add("&nbsp;");
                    }
                }
                tab.AddRow(r);
            }
            return tab;
        }


        public Type GetCellType(object o)
        {
            // Null is treated as text. Non-string values keep their runtime type, and only strings
            // are inspected character by character.
            if(o == null)
            {
                return typeof(string);
            }
            Type retype = o.GetType();
            if (retype != typeof(string))
            {
                return retype;
            }
            string v = (string)o;
            Type t = typeof(int);
            // Examples: "12" stays int, "1.234,50" and "-" become double, and "12a" becomes string
            // at the 'a'. An empty string has no characters to check, so it is int.
            foreach (var c in v)
            {
                if (!nums.Contains(c))
                {
                    if (decs.Contains(c))
                    {
                        t = typeof(double);
                        continue;
                    }
                    t = typeof(string);
                    break;
                }
            }
            return t;
        }

        /// <summary>
        /// Gets the Props from a list of Items and fills one row per item and one column per property.
        /// </summary>
        /// <param name="lst"></param>
        /// <param name="keyProp"></param>
        /// <param name="startRowNr"></param>
        public void FillBy(List<object> lst, string keyProp, int startRowNr)
        {
            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType); // logger 

            if (lst == null || lst.Count == 0)
            {
                return;
            }

            // Properties are read from the first item's type only. For an item of another type,
            // GetValue throws and that cell is logged and skipped.
            var props = lst[0].GetType().GetProperties();
            PropertyInfo pkeyProp = null;
            if (!string.IsNullOrEmpty(keyProp))
            {
                pkeyProp = lst[0].GetType().GetProperty(keyProp);
            }
            if (pkeyProp != null)
            {
                logger.Debug(string.Format("Using '{0}' as keyProperty", pkeyProp.Name));
            }
            else
            {
                logger.Debug(string.Format("Using counter als keyProperty"));
            }

            foreach (var pr in props)
            {
                logger.Debug(string.Format("Found Prop: '{0}'", pr.Name));
            }

            int rwNr = startRowNr;
            foreach (var r in lst)
            {
                // Without a usable key property, the row label is a counter starting at
                // startRowNr. The counter still advances for every item even when a key is used.
                string rowVal = rwNr.ToString();
                if (pkeyProp != null)
                {
                    // If reading the key fails or gives null, the counter label is kept. Items
                    // with equal keys merge into one row, with later values replacing earlier
                    // ones.
                    try
                    {
                        var v = pkeyProp.GetValue(r, null);
                        if (v != null)
                        {
                            rowVal = v.ToString(); // Row to show like 'this is the key'
                        }
                    }
                    catch
                    {

                    }
                }

                foreach (var p in props)
                {
                    try
                    {
                        // The key property becomes the row label rather than a column.
                        if (pkeyProp != null && p.Name == pkeyProp.Name)
                        {
                            continue; // the keys are used as rows!
                        }
                        var pv = p.GetValue(r, null);
                        // Null property values add no cell, so they show as a non-breaking space
                        // instead of "-".
                        if (pv == null)
                        {
                            continue;
                        }
                        AddCell(rowVal, p.Name, pv);
                    }
                    catch (Exception ex)
                    {
                        logger.Debug(rwNr.ToString() + " " + p.Name + ": " + ex.Message);
                    }
                }
                rwNr++;
            }
        }
    }
}
