/*
 * Holds one table or view read from schema metadata, with its columns, and identifies it by a full
 * name. Equality, hash code and ordering all use FullName, so sorting and comparisons agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenriren.FrData {
    public class FrSchemaTable : IComparable<FrSchemaTable>, IEquatable<FrSchemaTable> {

        public string TableSchema { get; set; }
        public string TableName { get; set; }
        public string FullName { get; set; }
        public string TableType { get; set; }
        public string Remarks { get; set; }

        public List<FrSchemaColumn> Columns { get; set; }

        public FrSchemaTable() {
        }
        public FrSchemaTable(FrRow row) {
            // Either spelling of the schema column is accepted. If a row has both, table_schem
            // wins.
            if (row.Contains("table_schema"))
                this.TableSchema = row.Get<string>("table_schema");
            if (row.Contains("table_schem"))
                this.TableSchema = row.Get<string>("table_schem");

            if (row.Contains("table_name"))
                this.TableName = row.Get<string>("table_name");

            if (row.Contains("table_type"))
                this.TableType = row.Get<string>("table_type");

            if (row.Contains("remarks"))
                this.Remarks = row.Get<string>("remarks");


            string full = "";
            // With schema names on, schema dbo and table Users give dbo.Users, and an empty schema
            // gives just Users. With them off, the full name is the bare table name.
            if (row.Tabstruc.Db().UseTableSchemaName) {
                full = this.TableSchema;
                if (full.Length > 0) full += ".";
            }
            full += this.TableName;


            this.FullName = full;

            this.Columns = new List<FrSchemaColumn>();
        }

        public override int GetHashCode() {
            return this.FullName.GetHashCode();
        }

        public int CompareTo(FrSchemaTable other) {
            return this.FullName.CompareTo(other.FullName);
        }

        public bool Equals(FrSchemaTable other) {
            return this.FullName.Equals(other.FullName);
        }

        /// <summary>
        /// Gives for example "dbo.Users (BASE TABLE, remarks)". If there are columns, a CRLF
        /// follows, then each column's text, each ending in CRLF.
        /// </summary>
        public string ToString() {
            string txt = this.FullName + " (" + this.TableType;
            if (!string.IsNullOrEmpty(this.Remarks)) txt += ", " + this.Remarks;
            txt += ")";
            if (this.Columns.Count > 0) txt += "\r\n";
            foreach (FrSchemaColumn col in this.Columns) {
                txt += col.ToString();
                txt += "\r\n";
            }

            return txt;
        }

    }
}
