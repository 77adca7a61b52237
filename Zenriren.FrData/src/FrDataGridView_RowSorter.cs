/*
 * Orders grid rows by one named field, with descending order handled by swapping the two rows
 * before the same ascending comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Zenriren.Basic;

using System.Windows.Forms;
using System.ComponentModel;


namespace Zenriren.FrData
{
	public class FrDataGridView_RowSorter : IComparer<FrDataGridView_Row>
	{
		
		private string fldName {get; set;}
		private SortOrder sortOrder {get; set;}
		
		public FrDataGridView_RowSorter(string _fldName, ListSortDirection _sortOrder)
		{
			ILog log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			
			fldName=_fldName;
			// Ascending maps to Ascending and any other direction to Descending.
			sortOrder=( _sortOrder==ListSortDirection.Ascending ? SortOrder.Ascending : SortOrder.Descending);
			
			log.DebugFormat("New Sorter for '{0}' {1}", this.fldName, this.sortOrder.ToString());
		}
		
		public FrDataGridView_RowSorter(string _fldName, SortOrder _sortOrder)
		{
			ILog log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			
			fldName=_fldName;
			sortOrder=  _sortOrder; 
			
			log.DebugFormat("New Sorter for '{0}' {1}", this.fldName, this.sortOrder.ToString());

		}
		
		
		
		/// <summary>
		/// Rows lacking the field come first, then rows whose field is null, then the rest by
		/// FrVal.CompareTo; for descending the swap puts those groups last. Example: ascending over
		/// null, 3 and 1 yields null, 1, 3.
		/// </summary>
		public int Compare(FrDataGridView_Row a, FrDataGridView_Row b)
		{
			if (this.sortOrder==SortOrder.Descending)
			{
				FrDataGridView_Row dummy=a;
				a=b;
				b=dummy;
			}
			
			if (!a.row.Contains(fldName) 
			    && !b.row.Contains(fldName))
			{
				return 0;
			}
			else if (!a.row.Contains(fldName))
			{
				return -1;
			}
			else if (!b.row.Contains(fldName))
			{
				return 1;
			}
			
			else if (a.row.IsNull(fldName) && b.row.IsNull(fldName))
			{
				return 0;
			}
			else if (a.row.IsNull(fldName))
			{
				return -1;
			}
			else if (b.row.IsNull(fldName))
			{
				return 1;
			}
			else
			{
				
				return a.row.GetFrVal(fldName).CompareTo(b.row.GetFrVal(fldName));
			}
		}
	}
}
