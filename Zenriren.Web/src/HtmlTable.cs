/*
 * Builds an HTML table out of HtmlTag objects: rows come from NewRow, which links each row back to
 * the table so that Row.Add can copy the table's fixed height and per-column pixel widths onto
 * each cell. When a cell is rendered, fixed sizes are applied by wrapping its content in an inner
 * div. Matrix lets cells be placed by row and column in any order, and FillTable then emits the
 * rows in index order, filling gaps with empty cells. ActAdd and ActNextRow append cells to a
 * current row. Get wraps the table in a horizontally scrolling div when a total width is known.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenriren.Basic;
using System.Web;
using log4net;
using System.Reflection;

namespace Zenriren.Web
{
    public class HtmlTable : HtmlTag
    {
        /// <summary>
        /// Each value becomes a CSS class on the row through Row.rowType.
        /// </summary>
        public enum RowType
        {
            Headline,
            OneColor,
            ChanginColor,
            FooterSummarize,
            InvisibleTable, // Structure
        }

        /// <summary>
        /// Total pixel width used by Get for the scrolling wrapper; zero means no wrapper.
        /// </summary>
        int _width;
        /// <summary>
        /// Next row number handed out by NewRow, which post-increments it; ChanginColor rows use it
        /// to alternate R0 and R1.
        /// </summary>
        public Int32 RowCounter;
        /// <summary>
        /// Widest row seen so far, counted the way Row.ColumnCounter counts; the string-array
        /// AddRow, headline, footer and AddRow(Row) update it.
        /// </summary>
        public Int32 MaxColumns;
        /// <summary>
        /// Copied onto cells by NewCell and Row.Add; a positive value makes Cell.Get wrap the
        /// content in a fixed-height div.
        /// </summary>
        public Int32 FixedHeigth;
        public RowType DefaultRowType = RowType.OneColor;
        bool dolog;
        public int[] FixedCellWidth
        {
            get { return _fixedCellWidth; }
            set
            {
                _fixedCellWidth = value;
                _width = 0;
                // Example: widths {100, 50} with padding 4 give 150 + 4*2*2 = 166.
                for (int i = 0; i < _fixedCellWidth.Length; i++)
                {
                    _width += _fixedCellWidth[i];
                }
                _width += PaddingDefinedInCss * 2 * _fixedCellWidth.Length; // because CSS is defined: padding: 2px; -> don't ask why -> the && is left on the usage
            }
        }
        private int[] _fixedCellWidth { get; set; }

        /// <summary>
        /// The width sum is computed in the FixedCellWidth setter, so changing this value
        /// afterwards does not update _width.
        /// </summary>
        public int PaddingDefinedInCss = 4; // defined in CSS file

        public HtmlTable()
        {
            base.Init("table");
            base.Class = "htmltable";
        }
        public HtmlTable(RowType defaulttype)
        {
            base.Init("table");
            base.Class = "htmltable";
            DefaultRowType = defaulttype;
        }
        /// <summary>
        /// Sets both the inline width and _width, so Get also adds the scrolling wrapper at the
        /// same width.
        /// </summary>
        public HtmlTable(int width)
        {
            base.Init("table");
            base.Class = "htmltable";
            style = "width:" + width + "px;";
            _width = width;
        }

        /// <summary>
        /// _width stays zero here, so Get adds no scrolling wrapper.
        /// </summary>
        public HtmlTable(string style)
        {
            base.Init("table");
            base.Class = "htmltable";
            HtmlStyle s = new HtmlStyle();
            s.CssAddString(style);
            base.Style = s;
        }
        public string Get()
        {
            if (_width > 0)
            {
                return "<div style=\"width:" + _width + "px;overflow-x:auto;\">" + base.ToString() + "</div>"; // because we want the user to have the possibility to scroll horizintally 
            }
            else
            {
                return base.ToString();
            }
        }
        public string ToString()
        {
            return Get();
        }
        public class Cell : HtmlTag, IHtmlTag
        {
            public enum CellAlign
            {
                left, right
            }
            bool dolog;
            public CellAlign cellAlign;
            /// <summary>
            /// Set by Row.Add from the table's column widths.
            /// </summary>
            public int FixedWidth;
            public Int32 FixedHeigth;
            public Cell()
            {
                Init("td");
            }
            public Cell(String tx)
            {
                Init("td");
                Content.Append(tx);
            }
            public Cell(String tx, String css)
            {
                Init("td");
                Content.Append(tx);
                base.Class = css;
            }
            public String Get()
            {
                var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

                if (dolog) log.Debug("Cell Length:" + Content.Length);
                // An empty cell with no child tags gets a non-breaking space, so the td is never
                // empty.
                if (Content.Length == 0 && SubHtmlTags == null) Content.Append("&nbsp;");

                if (cellAlign == CellAlign.right)
                {
                    // Each call to Get appends the class again, so rendering the same cell twice
                    // repeats "textright". Class tokens are joined with a space.
                    Class += (Class.Length > 0 ? " " : "") + "textright";
                }
                // Moves the text and any child tags into a new div carrying the size classes and
                // styles, then clears the cell. Example: height 20 and width 166 give class "fixy
                // fixx" and style "height:20px;width:166px;".
                if (FixedHeigth > 0 || FixedWidth > 0)
                {
                    HtmlTag div = new HtmlTag("div");
                    div.AddSubContentTag(Content.ToString());
                    Content = new StringBuilder();
                    if (SubHtmlTags != null)
                    {
                        foreach (IHtmlTag t in SubHtmlTags)
                        {
                            div.AddSubHtmlTag(t);
                        }
                    }
                    // Clearing the cell first leaves the div as its only child.
                    SubHtmlTags = null;

                    if (FixedHeigth > 0)
                    {
                        div.Class += (div.Class.Length > 0 ? " " : "") + "fixy";
                        div.style += "height:" + FixedHeigth + "px;";
                    }
                    if (FixedWidth > 0)
                    {
                        div.Class += (div.Class.Length > 0 ? " " : "") + "fixx";
                        div.style += "width:" + FixedWidth + "px;";
                    }
                    AddSubHtmlTag(div);
                }

                return base.Get();
            }
            public String ToString()
            {
                return Get();
            }
        }
        public class Row : HtmlTag, IHtmlTag
        {
            public Int32 RowCounter;
            public Int32 ColumnCounter;
            public HtmlTable baseTable;
            /// <summary>
            /// Write-only; the class is worked out at assignment. ChanginColor reads RowCounter at
            /// that moment, so the constructor sets the counter first, and row 3 gets "R1".
            /// </summary>
            public RowType rowType
            {
                set
                {
                    if (value == RowType.Headline)
                    {
                        Class = "headline";
                    }
                    else if (value == RowType.FooterSummarize)
                    {
                        Class = "footersummarize";
                    }
                    else if (value == RowType.OneColor)
                    {
                        Class = "R0";
                    }
                    else if (value == RowType.ChanginColor)
                    {
                        Class = "R" + (RowCounter % 2).ToString();
                    }
                    else if (value == RowType.InvisibleTable)
                    {
                        Class = "inv";
                    }
                }
            }

            public int[] FixedCellWidth { get; set; }
            public Row(RowType rowtype)
                : this(rowtype, 0)
            {

            }
            public Row(RowType rowtype, int _rowCounter)
            {
                Init("tr");
                RowCounter = _rowCounter;
                rowType = rowtype;
            }
            /// <summary>
            /// Has no baseTable, so Add applies no fixed sizes to its cells.
            /// </summary>
            public Row()
            {
                Init("tr");
                rowType = RowType.InvisibleTable;
            }
            public void Add(String CellContent)
            {
                Add(new Cell(CellContent));
            }
            /// <summary>
            /// Colspan is honoured for counting only when fixed widths cover the current column;
            /// otherwise ColumnCounter advances by one. Example: widths {100,50,80}, ColumnCounter
            /// 1, colspan "2" give fw = 50+80 = 130, and the counter becomes 3. A colspan that is
            /// not a number falls back to 1 through the empty catch.
            /// </summary>
            public void Add(Cell _cell)
            {
                int cellnr = 1;
                if (baseTable != null)
                {
                    if (baseTable.FixedHeigth > 0) _cell.FixedHeigth = baseTable.FixedHeigth;
                    if (baseTable.FixedCellWidth != null && baseTable.FixedCellWidth.Length > ColumnCounter)
                    {
                        if (_cell.colspan.Length > 0)
                        {
                            try
                            {
                                cellnr = Convert.ToInt32(_cell.colspan);
                            }
                            catch { }
                        }
                        int fw = 0;
                        for (int i = 0; i < cellnr; i++)
                        {
                            // Spans that reach past the last defined width add nothing for the
                            // missing columns.
                            if (ColumnCounter + i < baseTable.FixedCellWidth.Length)
                            {
                                fw += baseTable.FixedCellWidth[ColumnCounter + i];
                            }
                        }
                        _cell.FixedWidth = fw;
                        // The width goes both into the cell attribute and into FixedWidth, and
                        // FixedWidth triggers the inner div.
                        _cell.width = fw.ToString();
                    }
                }
                AddSubHtmlTag(_cell);
                ColumnCounter += cellnr;
            }
            public void Add(params String[] txcols)
            {
                for (int i = 0; i < txcols.Length; i++)
                {
                    Add(txcols[i]);
                }
            }
            public void Add(Cell[] cells)
            {
                for (int i = 0; i < cells.Length; i++)
                {
                    Add(cells[i]);
                }
            }
        }


        /// <summary>
        /// A sparse grid keyed by row index and then by column index, plus one Row object per row
        /// index; FillTable turns it into table rows.
        /// </summary>
        public class Matrix
        {

            public Dictionary<int, Dictionary<int, Cell>> rowColMaxtix;
            public Dictionary<int, Row> rowMatrix;
            public HtmlTable parentTable { get; set; }
            public int maxRows;
            public int maxCols;

            /// <summary>
            /// Cursor for Add(txt) and Add(Cell). Before any cell is placed past column 0, maxCols
            /// is 1, so cursor adds move straight down one cell per row.
            /// </summary>
            public int actRow;
            public int actCol;

            public void ActSet(int row, int col)
            {
                actRow = row;
                actCol = col;
            }
            public void ActNextCol()
            {
                actCol++;
                // Example: with maxCols 3 and actCol 2, the cursor moves to column 0 of the next
                // row.
                if (actCol >= maxCols) ActNextRow();
            }
            public void ActNextRow()
            {
                actRow++;
                actCol = 0;
            }
            /// <summary>
            /// Creates rows 0 to _maxRows-1 up front, so they are emitted even when empty.
            /// </summary>
            public Matrix(HtmlTable _tab, int _maxRows)
            {
                parentTable = _tab;
                rowColMaxtix = new Dictionary<int, Dictionary<int, Cell>>();
                rowMatrix = new Dictionary<int, Row>();
                maxRows = _maxRows;
                for (int i = 0; i < (_maxRows); i++)
                {
                    CheckRowCol(i, 0);
                }
            }
            /// <summary>
            /// Rows are created lazily through parentTable.NewRow, so a ChanginColor row's colour
            /// follows the order of creation, not its matrix index. maxRows and maxCols only grow.
            /// </summary>
            public void CheckRowCol(int row, int col)
            {
                if (!rowMatrix.ContainsKey(row))
                {
                    rowMatrix[row] = parentTable.NewRow();
                }
                if (!rowColMaxtix.ContainsKey(row))
                {
                    rowColMaxtix[row] = new Dictionary<int, Cell>();
                }

                int tmpMaxRows = row + 1;
                int tmpMaxCols = col + 1;
                if (tmpMaxRows > maxRows) maxRows = tmpMaxRows;
                if (tmpMaxCols > maxCols) maxCols = tmpMaxCols;
            }

            public void Add(string txt)
            {
                Add(actRow, actCol, txt);
                ActNextCol();
            }
            public void Add(Cell cell)
            {
                Add(actRow, actCol, cell);
                ActNextCol();
            }
            public void Add(int row, int col, String txt)
            {
                CheckRowCol(row, col);
                Cell c = parentTable.NewCell(txt);
                Add(row, col, c);
            }
            /// <summary>
            /// Takes two columns: the description at col and the rendered input at col+1.
            /// </summary>
            public void Add(int row, int col, HtmlForm.Field fld)
            {
                CheckRowCol(row, col);
                Add(row, col, fld.Descr);
                Add(row, col + 1, fld.InputTag.Get());
            }
            public void Add(int row, int col, Cell cell)
            {
                CheckRowCol(row, col);
                // Replaces any cell already stored at that position.
                rowColMaxtix[row][col] = cell;
            }

            /// <summary>
            /// Walks every position up to maxRows by maxCols, adds the stored cell or an empty one,
            /// then appends the row through AddRow so that MaxColumns is updated. A failing cell or
            /// row is logged and skipped.
            /// </summary>
            public void FillTable()
            {

                var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                try
                {
                    for (int row = 0; row < maxRows; row++)
                    {
                        try
                        {
                            for (int col = 0; col < maxCols; col++)
                            {
                                try
                                {
                                    if (rowColMaxtix[row].ContainsKey(col))
                                    {
                                        rowMatrix[row].Add(rowColMaxtix[row][col]);
                                        int i = 1;
                                        if (Int32.TryParse(rowColMaxtix[row][col].colspan, out i)) // out 2 sample
                                        {
                                            // Example: colspan "3" at column 1 sets col to 3, and
                                            // the loop continues at 4; any cell stored at columns
                                            // 2 or 3 is not emitted.
                                            if (i > 1)
                                            {
                                                col += i - 1;
                                            }
                                        }
                                    }
                                    else
                                    {

                                        rowMatrix[row].Add(parentTable.NewCell());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Error("ROW:" + row + "/" + col + ": " + Zenriren.Basic.Func.GetExceptionText(ex, true));
                                }
                            }

                            parentTable.AddRow(rowMatrix[row]);
                        }
                        catch (Exception ex)
                        {
                            log.Error("ROW:" + row + ": " + Zenriren.Basic.Func.GetExceptionText(ex, true));
                        }
                    }

                }
                catch (Exception ex)
                {
                    log.Error(Zenriren.Basic.Func.GetExceptionText(ex, true));
                }

            }
        }
        public HtmlTable.Cell NewCell(String tx)
        {
            var row = new Cell(tx);
            // The cell takes the table's class, "htmltable" by default.
            row.Class = Class;
            row.FixedHeigth = FixedHeigth;
            return row;
        }
        public HtmlTable.Cell NewCell()
        {
            return NewCell("");
        }
        public HtmlTable.Row NewRow()
        {
            // Post-increment, so the first row gets number 0.
            var row = new Row(DefaultRowType, RowCounter++);
            row.baseTable = this;
            return row;
        }
        public void AddRow(string[] txcols)
        {
            string[] csss = new string[txcols.Length];
            AddRow(txcols, csss);
        }
        /// <summary>
        /// csss must be at least as long as txcols; a null entry gives an empty class, replacing
        /// the table class that NewCell set.
        /// </summary>
        public void AddRow(string[] txcols, string[] csss)
        {
            Row myrow = this.NewRow();
            for (int i = 0; i < txcols.Length; i++)
            {
                string css = csss[i] == null ? "" : csss[i];
                var cell = NewCell(txcols[i]);
                cell.Class = css;
                myrow.Add(cell);
            }
            if (myrow.ColumnCounter > MaxColumns) MaxColumns = myrow.ColumnCounter;
            AddSubHtmlTag(myrow);
        }

        /// <summary>
        /// Unlike the string overloads, this does not change MaxColumns.
        /// </summary>
        public void AddRow(HtmlTable.Cell[] cells)
        {
            Row myrow = this.NewRow();
            for (int i = 0; i < cells.Length; i++)
            {
                myrow.Add(cells[i]);
            }

            AddSubHtmlTag(myrow);
        }

        public void AddRowHeadline(string[] txcols)
        {
            Row myrow = this.NewRow();
            // Reassigning rowType replaces the default class set by NewRow.
            myrow.rowType = RowType.Headline;
            for (int i = 0; i < txcols.Length; i++)
            {
                myrow.Add(txcols[i]);
            }
            if (myrow.ColumnCounter > MaxColumns) MaxColumns = myrow.ColumnCounter;
            AddSubHtmlTag(myrow);

        }
        public void AddRowFooterSummarize(string[] txcols)
        {
            Row myrow = this.NewRow();
            myrow.rowType = RowType.FooterSummarize;
            for (int i = 0; i < txcols.Length; i++)
            {
                myrow.Add(txcols[i]);
            }
            if (myrow.ColumnCounter > MaxColumns) MaxColumns = myrow.ColumnCounter;
            AddSubHtmlTag(myrow);
        }
        public void AddRow(Row myrow)
        {
            if (myrow.ColumnCounter > MaxColumns) MaxColumns = myrow.ColumnCounter;
            AddSubHtmlTag(myrow);
        }
        /// <summary>
        /// Current row for ActAdd; null means the next ActAdd starts a new row.
        /// </summary>
        public HtmlTable.Row actRow { get; set; }
        public void ActAdd(string tx)
        {
            if (actRow == null)
            {
                actRow = NewRow();
                // The row is added to the table while still empty, and later cells still show
                // because the same object is referenced; MaxColumns sees a ColumnCounter of 0
                // here.
                AddRow(actRow);
            }
            Cell c = NewCell(tx);
            actRow.Add(c);
        }
        public void ActAdd(params string[] txt)
        {
            foreach (var tx in txt)
            {
                ActAdd(tx);
            }
        }
        public void ActNextRow()
        {
            actRow = null;
        }
    }
}
