/*
 * Shows an FrResult in a WinForms DataGridView and writes the user's edits back to the database.
 * Each FrRow is wrapped in an FrDataGridView_Row, which reports the result's columns as its
 * properties through ICustomTypeDescriptor. FrDataGridView_List exposes the same descriptors
 * through ITypedList, creates new rows and sorts in place. Bind_DataGrid attaches the list and
 * hooks RowValidated and UserDeletingRow. Those handlers build INSERT, UPDATE or DELETE statements
 * with FrQueryBuilder when SendUpdatesToDb is set. Bind_DataGrid must run before the row lookups,
 * the selection properties or the handlers, because all of them read the dataGrid field it sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;
using System.Linq;
using Zenriren.Basic;



namespace Zenriren.FrData
{
    public class FrDataGridView
    {
        public FrResult frResult { get; set; }
        public FrTabstruc frTabstruc { get; set; }
        /// <summary>
        /// Holds one descriptor per Tabstruc column, in column order. The list (through ITypedList)
        /// and every row (through ICustomTypeDescriptor) return this same collection, so all of
        /// them report identical columns.
        /// </summary>
        public PropertyDescriptorCollection columns { get; set; }
        /// <summary>
        /// This is the same List instance that dataSource wraps. BindingList wraps the list it is
        /// given rather than copying it, so rows added or sorted through the grid show up here as
        /// well.
        /// </summary>
        public List<FrDataGridView_Row> rows { get; set; }
        public FrDataGridView_List dataSource { get; set; }
        /// <summary>
        /// When false, the handlers still run and grid edits change only the in-memory FrRows;
        /// nothing is sent to the database.
        /// </summary>
        public bool SendUpdatesToDb { get; set; }

        public FrDataGridView(FrResult _frResult)
        {
            frResult = _frResult;
            frTabstruc = frResult.Tabstruc;
            List<PropertyDescriptor> props = new List<PropertyDescriptor>();
            foreach (FrColumn col in frTabstruc.Columns) props.Add(new FrDataGridView_ColumnDescriptor(col));
            columns = new PropertyDescriptorCollection(props.ToArray());
            // Takes a snapshot of the result's rows at construction; rows added to frResult later
            // are not wrapped.
            rows = _frResult.Rows.Get().Select(r => new FrDataGridView_Row(r, this)).ToList();
            dataSource = new FrDataGridView_List(this, rows);
            dataSource.AllowNew = true;
            SendUpdatesToDb = true;
        }
        /// <summary>
        /// Builds a 700x500 form with a grid that fills it and a title showing the row count. The
        /// form is opened non-modally, so this returns at once with the form still open.
        /// </summary>
        public Form Show_DefaultGridForm()
        {
            Form erg = new Form()
            {
                Text = "FrDataGrid - Result: " + frResult.Count,
                Width = 700,
                Height = 500
            };
            DataGridView newGrid = new DataGridView()
            {
                Dock = DockStyle.Fill,
                Name = "grid"
            };
            erg.Controls.Add(newGrid);

            Initalize_DataGrid(newGrid);

            erg.Show();
            return erg;

        }
        public DataGridView dataGrid { get; set; }

        /// <summary>
        /// Sets the options for a data-grid, and also binds to DatGrid
        /// </summary>
        public void Initalize_DataGrid(DataGridView _dataGrid)
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            log.Debug("Initalizing DataGrid: " + _dataGrid.Name);

            // Binding comes first because it assigns the dataGrid field that the following lines
            // use.
            Bind_DataGrid(_dataGrid);

            dataGrid.AllowUserToAddRows = true;
            dataGrid.AllowUserToDeleteRows = true;
            dataGrid.AutoGenerateColumns = true;

            // Automatic sort mode makes a header click call the list's ApplySortCore through
            // IBindingList, which sorts the shared rows in place.
            foreach (DataGridViewColumn col in dataGrid.Columns)
            {
                col.SortMode = DataGridViewColumnSortMode.Automatic;
            }
        }

        /// <summary>
        /// Binds by assigning the Data_Source to the Datagrid
        /// </summary>
        public void Bind_DataGrid(DataGridView _dataGrid)
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            log.Debug("Initalizing DataGrid: " + _dataGrid.Name);
            dataGrid = _dataGrid;

            // Each call adds the handlers once more. UnBind_DataGrid removes one subscription of
            // each and leaves DataSource attached.
            dataGrid.DataSource = dataSource;
            dataGrid.RowValidated += dataGrid_RowValidated;
            dataGrid.UserDeletingRow += dataGrid_UserDeletingRow;

        }
        /// <summary>
        /// Unbind to database feedback
        /// </summary>
        public void UnBind_DataGrid()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            log.Debug("UNBINDING GRID !!!");
            // Afterwards, edits and deletes in the grid affect only the wrapped FrRows in memory.
            dataGrid.RowValidated -= dataGrid_RowValidated;
            dataGrid.UserDeletingRow -= dataGrid_UserDeletingRow;
        }
        /// <summary>
        /// Handles deleting a row, via user delete-key f.e.
        /// </summary>
        public void dataGrid_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try
            {
                // The bound item is the wrapper created by the list, and its row property is the
                // underlying FrRow.
                FrDataGridView_Row dataRow = (FrDataGridView_Row)e.Row.DataBoundItem;
                FrRow c = dataRow.row;
                log.Debug("User Deleting Row...");
                // The database DELETE is attempted only for tables that have a primary key.
                // Without one the row just leaves the grid. Because e.Cancel is never set, the
                // grid removes the row even when the delete throws; the exception is only logged.
                if (c.Tabstruc.HasPrimaryKey)
                {
                    log.Debug("Deleting: " + c.Id.ToString());
                    if (SendUpdatesToDb) Delete_FrRow(c);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.PpString());
            }
        }
        public void dataGrid_RowValidated(object sender, DataGridViewCellEventArgs e)
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            log.Debug("RowValidated für: " + frTabstruc.TableName);
            try
            {
                // Returns null for the empty new-row line, which has no bound item, so validating
                // that line does nothing.
                FrRow c = FrRowByIndex(e.RowIndex);
                if (c != null && c.IsDirty())
                {
                    string rowId = "RowIx:" + e.RowIndex;
                    if (c.Tabstruc.HasPrimaryKey) rowId = c.Id.ToString();
                    log.Debug("Validated: " + rowId + " IsNew:" + c.IsNewRow.ToString() + " IsDirty:" + c.IsDirty().ToString()
                        + " Cols: " + String.Join(", ", c.Get_DirtyColumns()));
                    // Only a new row with a single-column Guid key gets a value here. Composite
                    // keys and keys of other types are left as the user entered them.
                    if (c.IsNewRow && c.Tabstruc.PrimaryKeyCount == 1)
                    {
                        log.Debug("NewRow - PrimaryKey Check");
                        if (c.Tabstruc.GetColumn(c.Tabstruc.PriKey()).DataType() == typeof(Guid))
                        {
                            if (c.IdGuid == Guid.Empty) c.IdGuid = Guid.NewGuid();
                            log.Debug("New Guid inserted !");
                            // Repaints the row so that the freshly generated key becomes visible
                            // in its cell.
                            dataGrid.InvalidateRow(e.RowIndex);
                        }
                        else
                        {
                            log.Debug("Kein Guid !");
                        }
                    }
                    // A successful write clears any error text left on the row by an earlier
                    // failed attempt.
                    if (SendUpdatesToDb)
                    {
                        Update_FrRow(c);
                        dataGrid.Rows[e.RowIndex].ErrorText = "";
                    }

                }
            }
            catch (Exception ex)
            {
                log.Error(ex.PpString());
                // The row shows the failure; it stays dirty and is sent again on its next
                // validation.
                if (e.RowIndex >= 0 && e.RowIndex < dataGrid.Rows.Count) dataGrid.Rows[e.RowIndex].ErrorText = ex.Message;
            }
        }
        /// <summary>
        /// Chooses INSERT for rows still marked new and UPDATE otherwise. The FrQueryBuilder is
        /// tied to the result's database.
        /// </summary>
        public MethodResult Update_FrRow(FrRow row)
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            MethodResult erg = new MethodResult(false);

            FrQueryBuilder qb = new FrQueryBuilder(frResult.db);
            FrQuery qry = null;
            if (row.IsNewRow)
            {
                qry = qb.Insert(row);
            }
            else
            {
                qry = qb.Update(row);
            }
            log.Debug(Zenriren.Basic.Func.ToJson(qry));
            int ret = qry.Exe_NonQuery();
            log.Debug("Affected Rows: " + ret);
            // Only when exactly one row is affected is the row marked clean and existing, so its
            // next edit becomes an UPDATE. For example, if ret is 0 after an insert, IsNewRow
            // stays true and the next validation tries the INSERT again.
            if (ret == 1)
            {
                row.ClearDirty();
                row.IsNewRow = false;
            }
            return erg;
        }
        private MethodResult Delete_FrRow (FrRow row)
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            MethodResult erg = new MethodResult(false);

            FrQueryBuilder qb = new FrQueryBuilder(frResult.db);
            // The affected-row count is not checked, and the wrapper is not removed here; the grid
            // removes it itself.
            FrQuery qry = qb.Delete(row);
            log.Debug(Zenriren.Basic.Func.ToJson(qry));
            qry.Exe_NonQuery();
            return erg;
        }
        /// <summary>
        /// True when exactly one full row is selected or when any cell is selected. False before a
        /// grid is bound.
        /// </summary>
        public bool isRowSelected
        {
            get
            {
                if (dataGrid == null) return false;
                if (dataGrid.SelectedRows != null)
                {
                    if (dataGrid.SelectedRows.Count == 1)
                    {
                        return true;
                    }
                }
                if (dataGrid.SelectedCells != null)
                {
                    if (dataGrid.SelectedCells.Count > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public FrRow SelectedFrRow
        {
            get
            {
                if (!isRowSelected) return null;
                DataGridViewRow selectedGridRow = null;
                if (dataGrid.SelectedRows != null)
                {
                    if (dataGrid.SelectedRows.Count == 1)
                    {
                        selectedGridRow = dataGrid.SelectedRows[0];
                    }
                }

                // When cells are selected, the row of the first selected cell replaces any
                // full-row selection found above.
                if (dataGrid.SelectedCells != null)
                {
                    if (dataGrid.SelectedCells.Count > 0)
                    {
                        var cell = dataGrid.Rows[dataGrid.SelectedCells[0].RowIndex];

                        selectedGridRow = dataGrid.Rows[cell.Index];
                    }
                }

                if (selectedGridRow == null) return null;
                // The empty new-row line at the bottom has no bound item.
                FrDataGridView_Row dataRow = (FrDataGridView_Row)selectedGridRow.DataBoundItem;
                return dataRow == null ? null : dataRow.row;
            }
        }
        public FrRow FrRowByIndex(int ix)
        {
            FrDataGridView_Row erg = RowByIndex(ix);
            if (erg != null) return erg.row;
            return null;
        }
        /// <summary>
        /// The index is checked against the grid's rows, so out-of-range indexes return null
        /// instead of throwing.
        /// </summary>
        public FrDataGridView_Row RowByIndex(int ix)
        {
            if (ix < 0) return null;
            if (ix >= dataGrid.Rows.Count) return null;
            return (FrDataGridView_Row)dataGrid.Rows[ix].DataBoundItem;
        }
    }

    /// <summary>
    /// ITypedList makes the grid take its columns from parent.columns instead of reflecting over
    /// FrDataGridView_Row.
    /// </summary>
    public class FrDataGridView_List : BindingList<FrDataGridView_Row>, IBindingList, IList, ICollection, IEnumerable, ITypedList
    {
        /// <summary>
        /// Supplies the shared column descriptors and the FrResult from which new rows are created.
        /// </summary>
        public FrDataGridView parent { get; set; }

        /// <summary>
        /// Sort state returned through the Core properties below; the grid reads it to show the
        /// sort glyph and to pick the direction for the next header click.
        /// </summary>
        private bool isSorted;
        private ListSortDirection sortDirection;
        private PropertyDescriptor sortProperty;

        public FrDataGridView_List(FrDataGridView _parent, IList<FrDataGridView_Row> rows)
            : base(rows)
        {
            parent = _parent;
            // This handler only logs; every add, remove, edit and reset of the list passes through
            // it.
            this.ListChanged += new ListChangedEventHandler(FrResultDataView_ListChanged);
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
        }

        void FrResultDataView_ListChanged(object sender, ListChangedEventArgs e)
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            log.Debug("List Changed: " + e.ListChangedType.ToString() + " > " + e.NewIndex + "/" + e.OldIndex);
        }

        /// <summary>
        /// Called when the user starts typing in the grid's new-row line. The result creates a
        /// fresh FrRow, and adding its wrapper here also puts it into parent.rows, which is the
        /// same list.
        /// </summary>
        protected override object AddNewCore()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            log.Debug("AddNewCore ... called");
            FrRow newFrRow = parent.frResult.New_Row();
            FrDataGridView_Row a = new FrDataGridView_Row(newFrRow, parent);
            this.Add(a);
            return a;
        }

        /// <summary>
        /// Lets the grid build its columns from the descriptors without an instance of the row
        /// type.
        /// </summary>
        PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return parent.columns;
        }

        string ITypedList.GetListName(PropertyDescriptor[] listAccessors)
        {
            return null;
        }
        /// <summary>
        /// Matches names case-insensitively under the current culture, so "name" finds a column
        /// "Name". An unknown name throws instead of returning null.
        /// </summary>
        public PropertyDescriptor GetPropDescriptor(string fldName)
        {
            foreach (PropertyDescriptor col in parent.columns)
            {
                if (col.Name.Equals(fldName, StringComparison.CurrentCultureIgnoreCase)) return col;
            }
            throw new Exception("PropertyDescriptor not found:'" + fldName + "'");
        }
        /// <summary>
        /// Sorts by field name from code, without a header click; the sort state ends up the same
        /// as after a click.
        /// </summary>
        public void Sort(string _fldName, ListSortDirection _direction)
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            PropertyDescriptor prop = GetPropDescriptor(_fldName);
            log.Debug("Sort: " + prop.Name);
            this.sortProperty = prop;
            this.sortDirection = _direction;
            ApplySortCore(prop, _direction);
            this.isSorted = true;
        }

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            log.Debug("ApplySortCore: " + prop.Name + ", Direction:" + direction.ToString());
            // This cast works only because Items is the List<FrDataGridView_Row> passed to the
            // constructor. The sort happens in place on that list.
            List<FrDataGridView_Row> itemsList = (List<FrDataGridView_Row>)this.Items;
            // The order comes from FrDataGridView_RowSorter, which is built with the column name
            // and direction.
            itemsList.Sort(new FrDataGridView_RowSorter(prop.Name, direction));
            // Kept for the grid, which reads them to toggle the next header click, and told to
            // show the new order.
            this.sortProperty = prop;
            this.sortDirection = direction;
            this.isSorted = true;
            // A Reset event makes a bound grid reread every row in the new order.
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override bool SupportsSortingCore
        {
            get { return true; }
        }

        protected override bool IsSortedCore
        {
            get { return isSorted; }
        }

        protected override ListSortDirection SortDirectionCore
        {
            get { return sortDirection; }
        }
        protected override PropertyDescriptor SortPropertyCore
        {
            get { return sortProperty; }
        }

        /// <summary>
        /// Clears the sort column and sets the direction back to ascending.
        /// </summary>
        protected override void RemoveSortCore()
        {
            this.sortDirection = ListSortDirection.Ascending;
            this.sortProperty = null;
        }
    }
    /// <summary>
    /// Wraps one FrRow for binding. Every property query returns parent.columns, so each row
    /// exposes the result's columns instead of its own CLR properties. Attributes, events and
    /// converters are reported as empty or null.
    /// </summary>
    public class FrDataGridView_Row : ICustomTypeDescriptor, IEditableObject
    {
        public FrRow row { get; set; }
        public FrDataGridView parent { get; set; }
        public FrDataGridView_Row(FrRow _row, FrDataGridView _parent)
        {
            row = _row;
            parent = _parent;
        }
        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            return AttributeCollection.Empty;
        }
        string ICustomTypeDescriptor.GetClassName()
        {
            return typeof(FrDataGridView_Row).FullName;
        }
        string ICustomTypeDescriptor.GetComponentName()
        {
            return typeof(FrDataGridView_Row).Name;
        }
        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return null;
        }
        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return null;
        }
        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return null;
        }
        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return null;
        }
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return EventDescriptorCollection.Empty;
        }
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return EventDescriptorCollection.Empty;
        }
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            return parent.columns;
        }
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return parent.columns;
        }
        /// <summary>
        /// Hands the wrapper itself to the column descriptors as the component whose value is read
        /// or written.
        /// </summary>
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }
        /// <summary>
        /// The IEditableObject methods only fetch a logger. Edits are not buffered here, and
        /// CancelEdit restores nothing.
        /// </summary>
        public void EndEdit()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }
        public void CancelEdit()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }
        public void BeginEdit()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }
    }
}
