/*
 * Describes a grid query: an FrQuery, whether rows may be counted, display settings for each
 * column keyed by colName, and a callback that can add filters to the query.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zenriren.Basic;

namespace Zenriren.FrData
{
    public class FrDataGridQuery
    {
        public FrQuery qry { get; set; }
        public bool allowCount { get; set; }
        public Dictionary<string, GridColumn> dctColumns { get; set; }
        public FrDataGridQuery()
        { }
        public void AddColumn(GridColumn col)
        {
            // The dictionary is created on the first add. Dictionary.Add throws ArgumentException
            // when a column with the same colName is added twice.
            if (dctColumns == null) dctColumns = new Dictionary<string, GridColumn>();
            dctColumns.Add(col.colName, col);
        }
        public void AddColumn(string colName)
        {
            AddColumn(new GridColumn(colName));
        }
        public Action<FrQuery> AddFilter_Delegate { get; set; }
    }
    public class GridColumn
    {
        public string colName { get; set; }
        public string dispName { get; set; }
        public int width { get; set; }
        public bool alignRight { get; set; }
        public bool allowSort { get; set; }
        public GridColumn()
        { }
        /// <summary>
        /// Fills defaults: the display name is the column name, width 100, left aligned, sortable.
        /// The parameterless constructor leaves width 0 and allowSort false.
        /// </summary>
        public GridColumn(string colName)
        {
            this.colName = colName;
            this.dispName = colName;
            this.width = 100;
            this.alignRight = false;
            this.allowSort = true;
        }
    }
}
