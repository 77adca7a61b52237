/*
 * Describes how one table row differs between two snapshot rows in user-readable text. Set rowPre
 * and/or rowPost first, then call AnalyseChanges. It picks Create, Delete, Update or Unknown from
 * which of the two rows is null. It then fills TableName, PrimaryKeyInfo and FieldChanges with
 * per-column old and new text from GetRowValueString. Each FrSnapFieldChange keeps its parent so
 * that ToString can format its line by the parent's ChangeType.
 */
using System.Collections.Generic;
using Zenriren.FrData;
using Zenriren.Basic;
using System.Reflection;

namespace Zenriren.FrData
{
	/// <summary>
	/// Class von diese eingesetzt zum Vergleich eines Deltas (Table)
	/// </summary>
	public class FrSnapChange
	{
		public FrSnapChangeType ChangeType { get; set; }
		
		/// <summary>
		/// Name der veränderten Tabelle
		/// </summary>
		public string TableName { get; set; }

		/// <summary>
		/// Hinweiszeile über die verändert Zeile, wird z. B ausgegeben im Meldungsfenster
		/// </summary>
		public string PrimaryKeyInfo { get; set; }

		public FrRow rowPre { get; set; }
		public FrRow rowPost { get; set; }
		public List<FrSnapFieldChange> FieldChanges { get; set; }

		public void AnalyseChanges()
		{
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

			// The list is replaced on every call, so repeated calls don't accumulate entries. When
			// both rows are null, it stays empty and TableName and PrimaryKeyInfo keep whatever
			// they held before.
			this.FieldChanges = new List<FrSnapFieldChange>();
			if((rowPre == null) && (rowPost != null))
			{
				//Create
				this.ChangeType = FrSnapChangeType.Create;
				PrimaryKeyInfo = GetPkInfo(rowPost);

				var ts = rowPost.Tabstruc;
				TableName = ts.TableName;
				for(int i = 0; i < ts.ColumnCount; i++)
				{
					// A created row lists every column with an empty previous value.
					FieldChanges.Add(new FrSnapFieldChange(this, ts.Columns[i].ColumnName, 
						"", GetRowValueString(rowPost, i)));
				}
			}
			else if((rowPre != null) && (rowPost == null))
			{
				//Delete
				this.ChangeType = FrSnapChangeType.Delete;
				PrimaryKeyInfo = GetPkInfo(rowPre);

				var ts = rowPre.Tabstruc;
				TableName = ts.TableName;
				for(int i = 0; i < ts.ColumnCount; i++)
				{

					FieldChanges.Add(new FrSnapFieldChange(this, ts.Columns[i].ColumnName, 
						GetRowValueString(rowPre, i), ""));
				}
			}
			else if((rowPre != null) && (rowPost != null))
			{
				//Update
				this.ChangeType = FrSnapChangeType.Update;
				PrimaryKeyInfo = GetPkInfo(rowPre);

				// Columns are walked by position in rowPre's structure. If rowPost has fewer
				// columns, the extra indexes yield "#NA" for it and so show up as changes.
				var ts = rowPre.Tabstruc;
				TableName = ts.TableName;
				for(int i = 0; i < ts.ColumnCount; i++)
				{
					string preVal = GetRowValueString(rowPre, i);
					string postVal = GetRowValueString(rowPost, i);

					// Only columns whose text differs are recorded. Two nulls both give "#NULL"
					// and are skipped, while null against an empty string counts as a change.
					if(preVal != postVal)
					{
						FieldChanges.Add(new FrSnapFieldChange(this, ts.Columns[i].ColumnName, preVal, postVal));
					}
				}
			}
			else
			{
				this.ChangeType = FrSnapChangeType.Unknown;
			}
		}
		public string GetPkInfo(FrRow row)
		{
			string s = "";
			// Example: keys Id and Nr with values 7 and 2 give "Id: 7, Nr: 2". A table without
			// primary keys falls through to the fallback text.
			for(int i = 0; i < row.Tabstruc.PrimaryKeys.Length; i++)
			{
				if(s.Length > 0)
				{
					s += ", ";
				}
				var fld = row.Tabstruc.PrimaryKeys[i];
				s += fld + ": " + row.GetFrVal(fld).ToString();
			}
			if(s.Length == 0)
			{
				s = "Unknown PrimaryKey";
			}
			return s;
		}

		public string GetRowValueString(FrRow row, string fld)
		{
			var i = row.GetColumnIndex(fld);
			return GetRowValueString(row, i);
		}
		public string GetRowValueString(FrRow row, int fld)
		{
			string s = "";
			// An index outside the row gives "#NA" instead of throwing.
			if(fld >= row.ColumnCount || fld < 0)
			{
				s = "#NA";
			}
			else
			{
				if (row.IsNull(fld))
				{
					s = "#NULL";
				}
				else
				{
					if (row.Tabstruc.GetColumn(fld).DataType() == typeof(double))
					{
						s = "";
					}
					s = row.GetFrVal(fld).ToString();
				}
			}
			return s;
		}

	} // End Class

	/// <summary>
	/// Class = ein geändertes Feld (Information für den Benutzer)
	/// </summary>
	public class FrSnapFieldChange
	{
		public string FieldName { get; set; }
		public string PreValue { get; set; }
		public string PostValue { get; set; }
		FrSnapChange parent { get; set; }

		public FrSnapFieldChange(FrSnapChange _parent, string _fldName, string _pre, string _post)
		{
			parent = _parent;
			FieldName = _fldName;
			PreValue = _pre;
			PostValue = _post;
		}
		public override string ToString()
		{
			string s = FieldName;
			// Any type other than Create or Update, including Unknown, is formatted as a deletion.
			if(parent.ChangeType == FrSnapChangeType.Create)
			{
				s += " = '" + this.PostValue + "'";
			}
			else if(parent.ChangeType == FrSnapChangeType.Update)
			{
				s += " : '" + this.PreValue + "' » Updated to »'" + this.PostValue + "'";
			}
			else
			{
				s += " : '" + this.PreValue + "' » Deleted";
			}
			return s;
		}
	}

	/// <summary>
	/// Typen einer geänderten Datenzeile
	/// </summary>
	public enum FrSnapChangeType
	{
		Unknown = 0,
		Create = 1,
		Update = 2,
		Delete = 3
	}

}
