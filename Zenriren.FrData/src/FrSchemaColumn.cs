/*
 * Describes one table column as read from a database schema row: its name, type, size,
 * nullability, remarks, position and owning table. The row-based constructor takes each field from
 * whichever of several alternative schema column names the row contains, and builds the table name
 * with or without the schema depending on the database setting. Equality, hashing and ordering use
 * only ColumnName.
 */
using System;


namespace Zenriren.FrData
{
    public class FrSchemaColumn:IComparable<FrSchemaColumn>, IEquatable<FrSchemaColumn>
    {
        public string ColumnName { get; set; }
        public string TypeName { get; set; }
        public int Size { get; set; }
        public string AllowNull { get; set; }
        public string Remarks { get; set; }
        public int Ordinal { get; set; }
        private string _fullTableName { get; set; }
        public string FullTableName()
        {
            return _fullTableName;
        }
        public void FullTableName(string tabName)
        {
            _fullTableName = tabName;
        }
        public FrSchemaColumn()
        {

        }
        public FrSchemaColumn(FrRow row)
        {
            // Each field is set only when the row has that column. Fields that are absent keep
            // their defaults: null strings and 0 numbers.
            if (row.Contains("column_name")) ColumnName = row.Get<string>("column_name");
            if (row.Contains("type_name")) TypeName = row.Get<string>("type_name");
            else if (row.Contains("data_type")) TypeName = row.Get<string>("data_type");
            if (row.Contains("column_size")) Size = row.Get<int>("column_size");
            // When both size columns are present, CHARACTER_MAXIMUM_LENGTH wins because it is read
            // last.
            if (row.Contains("CHARACTER_MAXIMUM_LENGTH")) Size = row.Get<int>("CHARACTER_MAXIMUM_LENGTH");
            if (row.Contains("is_nullable")) AllowNull = row.Get<string>("is_nullable");
            if (row.Contains("remarks")) Remarks = row.Get<string>("remarks");
            if (row.Contains("ORDINAL_POSITION")) Ordinal = row.Get<int>("ordinal_position");
            string schema = ""; string tabname = "";
            if (row.Contains("table_schema")) schema = row.Get<string>("table_schema");
            // When both columns are present, table_schem overrides table_schema.
            if (row.Contains("table_schem")) schema = row.Get<string>("table_schem");
            if (row.Contains("table_name")) tabname = row.Get<string>("table_name");
            if (schema.Equals("sqlite_default_schema", StringComparison.CurrentCultureIgnoreCase)) schema = "";
            string fullName = "";
            // For example, schema "dbo" and table "Orders" give "dbo.Orders" when
            // UseTableSchemaName is set and "Orders" otherwise. The SQLite default schema is
            // treated as no schema.
            if (row.Tabstruc.Db().UseTableSchemaName)
            {
                fullName = schema; if (fullName.Length > 0) fullName += ".";
            }
            fullName += tabname;
            _fullTableName = fullName;
        }
        /// <summary>
        /// Only the name counts, so columns with the same name in different tables are equal.
        /// Ordering uses culture-sensitive string comparison, while Equals compares exactly.
        /// </summary>
        public override int GetHashCode()
        {
            return ColumnName.GetHashCode();
        }
        public int CompareTo(FrSchemaColumn other)
        {
            return this.ColumnName.CompareTo(other.ColumnName);
        }
        public bool Equals(FrSchemaColumn other)
        {
            return this.ColumnName.Equals(other.ColumnName);
        }
        public string ToString()
        {
            return ColumnName + " (" + TypeName + " " + Size + ")";
        }
    }
}
