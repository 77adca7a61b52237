/*
 * Lays out content in a grid of rows and columns and renders it as an HTML table. Add places
 * content at a row and column, optionally spanning several cells. It refuses overlaps, stores the
 * content in rowColMatrix and fills the other spanned positions with WcMatrixBelegt markers, while
 * CheckRowCol grows maxRows and maxCols. RenderHtmlMatrix then walks the grid, skips the marker
 * positions, builds one td for each remaining position with its colspan and rowspan, and sizes the
 * columns from fixedColWidths. A cursor (actRow, actCol) lets content be appended without explicit
 * positions.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;

using log4net;
using System.Reflection;
using Zenriren.Basic;

namespace Zenriren.Web
{
    public class WcMatrix
    {
        /// <summary>
        /// Maps a column index to a pixel width. Columns missing here, or with a value of zero or
        /// less, share the remaining percentage evenly.
        /// </summary>
        public Dictionary<int, int> fixedColWidths { get; set; }

        /// <summary>
        /// Maps a row index to a column index to content. A position holds plain content, a
        /// WcMatrixCell for the top-left of a span, a WcMatrixBelegt marker for the rest of a span,
        /// or null, which counts as free.
        /// </summary>
        public Dictionary<int, Dictionary<int, object>> rowColMatrix;
        /// <summary>
        /// Holds row tags by index; RenderHtmlMatrix reuses them and creates any that are missing.
        /// </summary>
        public Dictionary<int, HtmlTag> rowMatrix;

        public HtmlTag matrixTable { get; set; }

        public bool doLog;

        /// <summary>
        /// The bounds are one past the highest index used, so rendering covers rows 0 to maxRows-1
        /// even where nothing was added.
        /// </summary>
        public int maxRows;
        public int maxCols;
        public int actRow;
        public int actCol;

        private String _matrixTableBaseClassDefault = "WcMatrix";

        public String matrixTableBaseClass
        {
            get { return this.matrixTable.Class; }
            set { this.matrixTable.Class = value; }
        }

        public enum WcMatrixBelegt
        {
            Undefined = 0,      // Alleinstehendes Element
            Colspan = 1,        // colspan wurde im Command angegeben
            Rowspan = 2         // rowspan wurde im Command angegeben
        }

        public WcMatrix()
        {
            Init();
        }

        public void Init()
        {
            this.rowColMatrix = new Dictionary<int, Dictionary<int, object>>();
            this.rowMatrix = new Dictionary<int, HtmlTag>();
            this.fixedColWidths = new Dictionary<int, int>();
            this.matrixTable = new HtmlTag("table") ;
            // This must follow the table's creation, because the property writes straight into
            // matrixTable.Class.
            matrixTableBaseClass = _matrixTableBaseClassDefault;
    }

        public String TagIdPrefix = "mx";

        /// <summary>
        /// Only spanned content is wrapped in this class; RenderHtmlMatrix unwraps it to get the
        /// spans and an optional extra CSS class.
        /// </summary>
        public class WcMatrixCell
        {
            public WcMatrixCell(int _rowSpan, int _colSpan, object _contentObj)
            {
                this.rowSpan = _rowSpan;
                this.colSpan = _colSpan;
                this.contentObj = _contentObj;
            }
            public WcMatrixCell() : this(1,1 , null) { }
            public int rowSpan { get; set; }
            public int colSpan { get; set; }
            public String cssClass { get; set; }
            public object contentObj { get; set; }
        }


        public void CheckRowCol(int row, int col)
        {
            if (!rowMatrix.ContainsKey(row))
            {
                rowMatrix[row] = NewRow();
            }
            if (!rowColMatrix.ContainsKey(row))
            {
                rowColMatrix[row] = new Dictionary<int, object>();
            }

            // Converts indexes to counts: placing at row 2, column 5 raises maxRows to at least 3
            // and maxCols to at least 6.
            int RR = row + 1;
            int CC = col + 1;
            if (RR > maxRows)
            {
                maxRows = RR;
            }
            if (CC > maxCols)
            {
                maxCols = CC;
            }
        }


        public HtmlTag NewRow(int rowNr)
        {
            return new HtmlTag("tr");
        }


        public HtmlTag NewRow()
        {
            return NewRow(-1);
        }



        public HtmlTag NewCell()
        {
            return NewCell(-1);
        }


        public HtmlTag NewCell(int colNr)
        {
            return new HtmlTag("td");
        }


        public bool IsFree(int row, int col)
        {
            if (!rowColMatrix.ContainsKey(row)) { return true; }
            if (!rowColMatrix[row].ContainsKey(col)) { return true; }
            return rowColMatrix[row][col] == null;
        }


        public bool IsFree(int row, int col, int RowSpan, int ColSpan)
        {

            // Every position in the rowSpan by colSpan block starting at row, col must be free. A
            // span of 0 in either direction checks nothing and returns true.
            for (int i = 0; i < RowSpan; i++)
            {
                for (int k = 0; k < ColSpan; k++)
                {
                    if (!IsFree(row+i,col+k)){ return false; }
                    
                }
            }
            return true;
        }


        /// <summary>
        /// Returns true only when the position holds a WcMatrixBelegt marker, meaning a span
        /// starting elsewhere covers it and it must produce no td. The span's own top-left position
        /// holds a WcMatrixCell and returns false.
        /// </summary>
        public bool SpannedOverridden(int row, int col)
        {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            bool ret = false;

            string rowcol = row + "/" + col;

            if (!rowColMatrix.ContainsKey(row))
            {
                ret = false;
                if (doLog) { log.Debug("SpannedOverr - " + rowcol + " - No Row: False"); }
            }
            else if (!rowColMatrix[row].ContainsKey(col))
            {
                ret = false;
                if (doLog) { log.Debug("SpannedOverr - " + rowcol + " - No Col: False"); }
            }
            else if (rowColMatrix[row][col] == null)
            {
                ret = false;
                if (doLog) { log.Debug("SpannedOverr - " + rowcol + " - NULL: False"); }
            }
            else if (rowColMatrix[row][col] is WcMatrixBelegt)
            {
                ret = true;
                if (doLog) { log.Debug("SpannedOverr - " + rowcol + " - WCMATRIX-BELEGT: True"); }
            }
            else 
            {
                // Ordinary content leaves ret false; this branch only logs.
                if (doLog) { log.Debug("SpannedOverr - " + rowcol + " - Object: " + rowColMatrix[row][col].GetType().Name + ": " + ret.ToString()); }
            }

            return ret;

        }




        public void Add(int row, int col, string txt)
        {
            Add(row, col, 1, 1, txt);
        }

        /// <summary>
        /// A label in the cell at col and its control's html in the cell beside it.
        /// </summary>
        public void Add(int row, int col, string label, string html)
        {
            Add(row, col, 1, 1, "<label>" + label + "</label>");
            Add(row, col + 1, 1, 1, html);
        }

        public bool Add(int row, int col, int ctlRowSpan, int ctlColSpan, WcDataControl dataControl)
        {
            // The label's for attribute uses the control's Id. Only the result of placing the
            // control is returned; the label's result is dropped.
            Add(row, col, 1, 1, "<label for='" + dataControl.Control.Id + "'>" + dataControl.Label + "</label>");
            return Add(row, col + 1, ctlRowSpan, ctlColSpan, dataControl.Control.ToString());
        }

        public bool Add(int row, int col, WcDataControl dataControl)
        {
            return Add(row, col, 1, 1, dataControl);
        }


        public bool Add(int row, int col, int rowSpan,int colSpan, object contentObject)
        {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            // first Check if placement is free
            if (!IsFree(row, col, rowSpan, colSpan))
            {
                // On overlap, every still-free position in the requested block gets the text
                // "FILL-ERR", the occupied positions keep their content, and nothing is placed.
                for (int i = 0; i < rowSpan; i++)
                {
                    for (int k = 0; k < colSpan; k++)
                    {
                        if ( IsFree(row + i, col + k))
                        {
                            Add(row + i, col + k, 1, 1, "FILL-ERR");
                        }
                    }
                }

                return false;
            }


            WcMatrixBelegt _belegt = new WcMatrixBelegt();
            _belegt = WcMatrixBelegt.Undefined;
            // Rowspan wins over Colspan, so a 2 by 3 block stores Rowspan markers.
            // SpannedOverridden checks only that a marker is a WcMatrixBelegt, not its value.
            if (colSpan > 1) { _belegt = WcMatrixBelegt.Colspan; }
            if (rowSpan > 1) { _belegt = WcMatrixBelegt.Rowspan; }




            // the space is free: mark the spanned cells as occupied

            if (_belegt != WcMatrixBelegt.Undefined)
            {
                for (int i = 0; i < rowSpan; i++)
                {
                    for (int k = 0; k < colSpan; k++)
                    {
                        
                        // The top-left position is skipped here because it receives the content
                        // itself below.
                        if (!((i==0) && (k==0) ) )
                        {
                            CheckRowCol(row + i, col+k);
                            rowColMatrix[row + i][col + k] = _belegt;
                            if (doLog) { log.Debug("Als Belegt Markiert: " + (row + i) + "/" + (col + k)); }
                        }

                    }
                }
            }

            // Registers the top-left position; for a single cell, this is the only call that
            // creates the row and widens the bounds.
            CheckRowCol(row, col);
            if (_belegt != WcMatrixBelegt.Undefined)
            {
                // Spanned content is wrapped so rendering knows its size; single-cell content is
                // stored as given.
                WcMatrixCell c =  new WcMatrixCell (rowSpan, colSpan, contentObject);
                rowColMatrix[row][col] = c;
            }
            else
            {
                rowColMatrix[row][col] = contentObject;
            }


            return true;

        }


        public void Add(int row, int col, string[] txt)
        {
            for (int i = 0; i < txt.Length; i++)
            {
                Add(row, col + i, 1, 1, txt[i]);
            }
        }



        public void ActSet(int row, int col)
        {
            this.actRow = row;
            this.actCol = col;
        }

        public void ActNextCol()
        {
            actCol++;
            // For the cursor, maxCols is the row width. After the first Add(object) at 0,0,
            // maxCols is 1, so the cursor moves to the next row at once unless earlier placements
            // widened the grid.
            if (actCol >= maxCols)
            {
                ActNextRow();
            }
        }

        public void ActNextRow()
        {
            actRow++;
            actCol = 0;
        }


        /// <summary>
        /// The cursor advances even when the position was taken and Add returned false.
        /// </summary>
        public void Add(object contentObj)
        {
            Add(actRow, actCol, 1, 1, contentObj);
            ActNextCol();
        }



        public HtmlTag RenderHtmlMatrix()
        {

            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            try
            {
                // Clearing the table first lets the matrix be rendered more than once without
                // duplicating the colgroup and rows.
                if (matrixTable.SubHtmlTags != null) { matrixTable.SubHtmlTags.Clear(); }

                HtmlTag colgroup = new HtmlTag("colgroup");
                // Fixed Columns ?
                int cntFreeCol = maxCols;
                for (int c = 0; c<maxCols; c++)
                {
                    if (fixedColWidths.ContainsKey(c))
                    {
                        if (fixedColWidths[c] > 0)
                        {
                            cntFreeCol -= 1;
                        }
                    }
                }
                String FreeColWidth = "0%";
                if (cntFreeCol > 0)
                {
                    // This is integer division: 4 columns with one fixed width leave 3 free
                    // columns of "33%" each. If every column has a fixed width, the "0%" default
                    // is not assigned to any column.
                    FreeColWidth = (100 / cntFreeCol).ToString() + "%";
                }

                for (int c = 0; c < this.maxCols; c++)
                {
                    HtmlTag _col = new HtmlTag("col");

                    if (fixedColWidths.ContainsKey(c))
                    {
                        if (fixedColWidths[c] > 0)
                        {
                            _col.Style.width = fixedColWidths[c] + "px";       // Fixedwidth
                        }
                        else
                        {
                            _col.Style.width = FreeColWidth;                // FreeWidth
                        }
                    }
                    else
                    {
                            _col.Style.width = FreeColWidth;                // FreeWidth
                    }

                    colgroup.AddSubHtmlTag(_col);
                }
                matrixTable.AddSubHtmlTag(colgroup);



                for (int r = 0; r < this.maxRows; r++)
                {

                    try
                    {
                        HtmlTag tr;
                        if (!rowMatrix.TryGetValue(r, out tr))
                        {
                            tr = NewRow(r);
                            rowMatrix.Add(r, tr);
                        }
                        // On every render, existing rows are emptied and given ids such as
                        // "mxtr0", built from TagIdPrefix.
                        tr.ClearSubHtmlTag();
                        tr.id = TagIdPrefix + "tr" + r;

                        matrixTable.AddSubHtmlTag(tr);

                        for (int c = 0; c < this.maxCols; c++)
                        {

                            // Positions covered by another cell's span get no td, so the table
                            // relies on that cell's colspan and rowspan to fill them.
                            if (SpannedOverridden(r, c)) { continue; }
                            HtmlTag td = null;

                            try
                            {
                                if (!IsFree(r, c))
                                {
                                    if (doLog) { log.Debug("Content gefunden: R=" + r + ", C=" + c); }

                                    object obj = rowColMatrix[r][c];
                                    int rowSpan = 1;
                                    int colSpan = 1;
                                    String cssClass = "";
                                    if (obj is WcMatrixCell)
                                    {
                                        WcMatrixCell cell = (WcMatrixCell)obj;
                                        rowSpan = cell.rowSpan;
                                        colSpan = cell.colSpan;
                                        if (!string.IsNullOrEmpty(cell.cssClass)) { cssClass = cell.cssClass; }
                                        obj = cell.contentObj;
                                    }

                                    // An HtmlTag that is a td becomes the cell itself and keeps
                                    // its own attributes; anything else is wrapped in a new td
                                    // through ToString.
                                    if ((obj is HtmlTag) && ( ((HtmlTag) obj).tagName == "td" ))
                                    {
                                        td = (HtmlTag)obj;
                                    }
                                    else
                                    {
                                        td = NewCell(c);
                                        td.ContentAdd = obj.ToString();
                                    }

                                    if (colSpan > 1) { td.colspan = colSpan.ToString(); }
                                    if (rowSpan > 1) { td.rowspan = rowSpan.ToString(); }

                                    if (!string.IsNullOrEmpty(cssClass)) { td.Class = td.Class + " " + cssClass; }
                                }
                                else
                                {
                                    // nirvana
                                    td = NewCell(c);
                                    // Empty positions still get a td holding a non-breaking space,
                                    // so the row keeps its column structure.
                                    td.ContentAdd = "&nbsp;";
                                }

                                tr.AddSubHtmlTag(td);
                            }
                            catch (Exception ex)
                            {
                                // A failing cell is logged and left out of its row, while the
                                // other cells and rows still render.
                                log.Error("ROW:" + r + "/" + c + ": " + ex.GetExceptionText(true));
                            }

                        }

                    }
                    catch (Exception ex)
                    {
                        log.Error("ROW:" + r + ": " + ex.GetExceptionText(true));
                    }

                }

            }
            catch (Exception ex)
            {
                log.Error(ex.GetExceptionText(true));
            }

            // Even after an error, the table built so far is returned.
            return matrixTable;
            
        }

        public String ToString()
        {
            // Re-renders the matrix on each call and returns the table tag's Get() result.
            return RenderHtmlMatrix().Get();
        }

    }
}
