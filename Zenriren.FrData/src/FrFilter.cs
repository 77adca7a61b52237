/*
 * Holds a tree of conditions and nested filters, joined by one And/Or operator per level, and
 * turns it into a parenthesized, parameterized SQL where clause. ToWhereClause writes each
 * condition through FrCondition.AddToParaStatement and recurses into sub-filters, passing their
 * statements to Migrate. Every filter and condition carries a Guid; the lookup, remove and insert
 * methods walk the tree depth-first by it, and GetList uses it as the key of each display line.
 * Equality, hashing and ordering use only that id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;
using System.Reflection;

using Zenriren.Basic;


namespace Zenriren.FrData
{
	public class FrFilter : IEquatable<FrFilter>, IComparable<FrFilter>
	{
		#region Properties
		/// <summary>
		/// Joins the items of this level only; each sub-filter uses its own AndOr.
		/// </summary>
		public FrLogi AndOr {get;set;}
		
		
		public bool IdEquals(Guid _id)
		{
			return (this.id.Equals(_id));
		}
		public Guid Id()
		{
			return this.id;
		}
		#endregion

		#region Conditions
		public List<FrCondition> Conditions {get;set;}
		
		/// <summary>
		/// Each Add_Cond overload creates the list on first use; the overload without a value
		/// passes an empty array, as IsNull and IsNotNull need.
		/// </summary>
		public void Add_Cond(FrCondition cond)
		{
			if (Conditions==null)
				Conditions=new List<FrCondition>();
			Conditions.Add(cond);
		}
		
		public void Add_Cond(string _columnName, FrComp _operator, object[] _parameter)
		{
			if (Conditions==null)
				Conditions=new List<FrCondition>();
			Conditions.Add(new FrCondition(_columnName, _operator, _parameter));
		}
		
		public void Add_Cond(string _columnName, FrComp _operator, object _parameter)
		{
			if (Conditions==null)
				Conditions=new List<FrCondition>();
			Conditions.Add(new FrCondition(_columnName, _operator, new object[] {_parameter}));
		}
		
		public void Add_Cond(string _columnName, FrComp _operator)
		{
			if (Conditions==null)
				Conditions=new List<FrCondition>();
			Conditions.Add(new FrCondition(_columnName, _operator, new object[]{}));
		}
		
		public void Add_Cond(string _columnName, FrComp _operator, List<object> _parameter)
		{
			if (Conditions==null)
				Conditions=new List<FrCondition>();
			Conditions.Add(new FrCondition(_columnName, _operator, _parameter.ToArray()));
		}
		#endregion
		
		#region Privates
        private Guid id = Guid.NewGuid();
        /// <summary>
        /// Numbers filters during GetList; reset by each parameterless GetList call and advanced on
        /// the instance that started it.
        /// </summary>
        private int FilterCounter=0;
		#endregion

		#region Filters
		public List<FrFilter> Filters {get; set;}

		public void AddFilters(FrFilter _filter)
		{
			if (Filters==null)
				Filters=new List<FrFilter>();
			Filters.Add(_filter);
		}
		#endregion





		#region Constructoren
		/// <summary>
		/// Gates the debug logging in the constructors and ToWhereClause.
		/// </summary>
		protected bool dolog=false;
		
		public FrFilter ()
		{
			ILog log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			if (dolog) log.Debug ("Ctor.");
			
			AndOr=FrLogi.And;
		}
		
		public FrFilter (FrLogi _andOr)
		{
			ILog log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			if (dolog) log.Debug ("Ctor.");
			
			AndOr=_andOr;
		}
		#endregion
		
		
		
		#region ToWhereClause
		/// <summary>
		/// An empty filter returns an empty Sqltext rather than (), which lets a parent skip it.
		/// For conditions on a and b under And the text is ((a=x)And (b=y)), x and y being the
		/// generated names; sub-filters follow the conditions, each in its own parentheses and
		/// joined with the same AndOr.
		/// </summary>
		public FrParaStatement ToWhereClause(FrDb db)
		{
			ILog log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			if (dolog) log.Debug("ToWhereClause ...");
			
        	FrParaStatement Statement=new FrParaStatement();
        	Statement.Sqltext="";
        	
        	
        	//wenn > 0 dann füge AndOr bei Add von Conditions/Filters hinzu
        	int WrittenElementsCounter=0;
        	
			//Wenn Conditions in diesem Filter existieren
			if (Conditions!=null && Conditions.Count>0)
        	{
				if (dolog) log.Debug("Adding Conditions ..." + Conditions.Count);
				
        		//Füge alle Conditions hinzu ...
				foreach (FrCondition cond in Conditions)
        		{
        			// The counter is shared by conditions and sub-filters, so the joiner precedes
        			// every item except the first of either kind.
        			if (WrittenElementsCounter++>0)
        				Statement.Sqltext+= AndOr.ToString() + " ";
        			
        			Statement.Sqltext+="(";

        			cond.AddToParaStatement(Statement, db);
        			
			    	Statement.Sqltext+=")";
        		}
        	}

        	
        	//Wenn Filter innerhalb dieses Filters existieren
        	if (Filters!=null && Filters.Count>0)
        	{
				if (dolog) log.Debug ("Adding Filter ..." + Filters.Count);
        		
        		//Füge alle SubFilter hinzu
	        	foreach (FrFilter filter in Filters)
	        	{
					//Rekursion holt Statement für die Conditions des SubFilters
	        		FrParaStatement subFilterStatement=filter.ToWhereClause(db);
	        		// A sub-filter without conditions writes nothing, not "()".
	        		if (subFilterStatement.Sqltext.Length==0) continue;

	        		//Falls auch Conditions hinzugefügt wurden
	        		//und das aktuelle Filter nicht das erste ist
	        		//muss AND/OR eingefügt werden ..
	        		if (WrittenElementsCounter++>0)
	        			Statement.Sqltext+= AndOr.ToString()+" ";

	        		Statement.Sqltext+="(";
	        		// The sub-filter's statement is handed to Migrate and the text it returns is
	        		// appended inside this level's parentheses.
	        		Statement.Sqltext+=Statement.Migrate(subFilterStatement);
	        		Statement.Sqltext+=")";
	        		
	        	}
        	}
        	
        	
			if (WrittenElementsCounter>0)
			{
				// The outer parentheses keep this level's grouping intact when a parent joins it
				// with a different operator.
				Statement.Sqltext ="("+Statement.Sqltext+")";
				if (dolog) log.Debug("Result sql: " + Statement.Sqltext);
			}
        	return Statement;
		}
		#endregion

		#region IsEmpty
		/// <summary>
		/// A filter whose sub-filters are all empty still counts as not empty here, though
		/// ToWhereClause writes nothing for it.
		/// </summary>
		public bool IsEmpty()
		{
			if (Conditions!=null && Conditions.Count>0)
				return false;
			else if (Filters!=null && Filters.Count>0)
				return false;
			else
				return true;
		}
		#endregion

		#region ToString()
		public string ToString()
		{
			return ToString(this, "");
		}
		
		/// <summary>
		/// Produces an indented multi-line dump; each nested filter is written through its own
		/// ToString with four more spaces, and errors are logged, returning the partial text.
		/// </summary>
		public string ToString(FrFilter filter, string indent)
		{
			ILog log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			string result="";
			try
			{
				
				result=indent+"Filter: (\r\n";
				
				string subIndent=indent+"  ";
				
				//Lets stand for Counter in Or-Konditions where a 
				//"Or" like 1=1 Or 2=2 hast only the second Number statment to Write
				//the first "Or" isn written ... So at the first times, just
				//the Number Statements are written, from the second one, the 
				//'and' and 'or' statements are added..
				int counter=0;
				
				//Content of Filter Conditions
				if (filter.Conditions!=null && filter.Conditions.Count>0)
				{
					foreach (var cond in filter.Conditions)
					{
						result+=subIndent;
						if (counter++>0)
							result+= AndOr.ToString() + " ";

						result+=cond.ToString() + "\r\n";
					}
						
				}
				
				//Content of Filter subFilters
				if (filter.Filters!=null && filter.Filters.Count>0)
				{
					foreach (var f in filter.Filters)
					{
						if (counter++>0)
							result+=subIndent + AndOr.ToString() + " ";
						
						result+=f.ToString(f, subIndent+"  ");
						
						
						
						
					}
				}
				
				result=result + indent + ")\r\n";
				
			}
			catch(Exception ex)
			{
				log.Error(ex.PpString());
			}
			return result;
		}
		#endregion
		
		
		#region Clone()
		/// <summary>
		/// Deep copy of conditions and sub-filters; every node in the copy gets a new id, so ids
		/// from the original do not match anything in the clone.
		/// </summary>
		public FrFilter Clone()
		{
			var clone=new FrFilter();
			clone.AndOr=this.AndOr;
			if (this.Conditions!=null)
				clone.Conditions=this.Conditions.Select(c => c.Clone()).ToList();
			
			if (this.Filters!=null)
				clone.Filters=this.Filters.Select(f => f.Clone()).ToList();
			
			return clone;
		}
		#endregion
		
		#region GetById
		/// <summary>
		/// Checks this filter, then its own conditions, then each sub-filter in order, returning
		/// the first FrFilter or FrCondition with the id, or null.
		/// </summary>
		public object GetById(Guid id)
		{
        	if (IdEquals(id))
			{
				return this;
			}


			if (Conditions!=null)
			{
				foreach (var c in Conditions)
				{
					if (c.IdEquals(id))
					{
						return c;
					}
				}
			}
			

			if (Filters!=null)
			{
				foreach (var f in Filters)
	        	{

					var found=f.GetById(id);
					
					
					if (found!=null)
					{
						return found;
					}
	        	}
			}
			
			return null;
		}
		
		
		/// <summary>
		/// Like GetById, but a matching condition yields the filter that holds it, so the result is
		/// a FrFilter or null.
		/// </summary>
		public object GetFilterById(Guid id)
		{
        	if (IdEquals(id))
			{
				return this;
			}
			
		

			if (Conditions!=null)
			{
				foreach (var c in Conditions)
				{
					if (c.IdEquals(id))
					{
						return this;
					}
				}
			}
			

			if (Filters!=null)
			{
				foreach (var f in Filters)
	        	{

					var found=f.GetFilterById(id);
					
					
					if (found!=null)
					{
						return found;
					}
	        	}
			}
			
			return null;
		}
		#endregion
		
		
		#region GetParentById
        /// <summary>
        /// The root's own id returns the root itself; otherwise the result is the filter holding a
        /// matching condition, or the filter whose Filters list holds a matching sub-filter.
        /// </summary>
        public FrFilter GetParentById(Guid id)
        {
        	ILog log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        	log.Debug("Get Parent start for " + id.ToString());
        
        	if (this.id.Equals(id))
			{
				log.Debug("Parent is Master obj... Returning");
				return this;
			}
			else
			{
				log.Debug("Start Search...");
				FrFilter result= GetParentById(id, this);
				log.Debug("Back with id: " + (result!=null ? result.id.ToString() : "null"));
				return result;
			}
        }
        
        
        private FrFilter GetParentById(Guid id, FrFilter parent)
        {
        	
        	
        	ILog log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        	log.Debug("Start for " + id.ToString());

        	
        	
        	// Reached for a matching sub-filter: its caller passed itself as parent, so the
        	// containing filter is returned.
        	if (IdEquals(id))
        	{
        		return parent;
        	}
        	if (Conditions!=null)
        	{
				log.Debug("Start searching Conditions of " + id.ToString());
        		
    			foreach (var c in Conditions)
        		{
					if (c.IdEquals(id))
					{
						return this;
					}
        		}
        	}
        	if (Filters!=null)
        	{
				log.Debug("Start search Filter of " + id.ToString());
				
				foreach (var f in Filters)
        		{
					var result=f.GetParentById(id, this);
					
					if (result!=null)
					{
						log.Debug("Found id in Subfilter " + result.id.ToString());
						return result;
					}
        		}
        	}
        	
        	log.Debug("Nothing found ... return null");
        	return null;
        }
        #endregion
        
        #region RemoveById
        /// <summary>
        /// Looks the id up twice, once for the node and once for its parent. The root's id gives
        /// the root as parent, whose Filters do not contain the root, so nothing is removed; an
        /// unknown id returns quietly.
        /// </summary>
        public void RemoveById(Guid id)
        {
        	ILog log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        	
        	var obj=GetById(id);
        	var parent=GetParentById(id);
			
        	if (parent==null)
        	{
        		log.Debug("parent id not found ... no remove");
        		return;
        	}
        	
			if (obj is FrFilter)
			{

				int index=-1;
				if (parent.Filters!=null)
				{
					for (int i=0; i<parent.Filters.Count; i++)
					{
						// Scanning continues after a match, so the last entry with the id is the
						// one removed.
						if (parent.Filters[i].id.Equals(id))
							index=i;
					}
				}
				
				if (index>-1)
				{
					log.Debug("Found Filter ... Remove");
					parent.Filters.RemoveAt(index);
				}
				else
				{
					log.Debug("Filter not found");
				}
			}
			else if (obj is FrCondition)
			{
				int index=-1;
				if (parent.Conditions!=null)
				{
					for (int i=0; i<parent.Conditions.Count; i++)
					{
						if (parent.Conditions[i].Id().Equals(id))
							index=i;
					}
				}
				if (index>-1)
				{
					log.Debug("Found Cond ... Remove");
					parent.Conditions.RemoveAt(index);
				}
				else
				{
					log.Debug("COnd. not found..");
				}
			}
        }
        #endregion
        
        #region InsertById
        /// <summary>
        /// The object is appended at the end of the parent's Conditions or Filters, not placed at
        /// the id's position. For a condition id that parent is its holding filter, for a
        /// sub-filter id the filter above it, and for the root id the root.
        /// </summary>
        public void InsertAtId(Guid id, object obj)
        {
        	ILog log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        	FrFilter parent=GetParentById(id);
        	
        	if (parent==null)
        	{
        		log.Debug("Parent not found:" + id.ToString());
        	}
        	else if (obj is FrCondition)
			{
				parent.Add_Cond((FrCondition)obj);
			}
			else if (obj is FrFilter)
			{
				parent.AddFilters((FrFilter)obj);
			}
			else
			{
				log.Debug("Insert Obj is no Filter/Con.");
			}
        }
        #endregion
        
        #region GetList
        /// <summary>
        /// Resets FilterCounter so filters are numbered from 1 in depth-first order on each call.
        /// </summary>
        public KeyValueList GetList()
		{
        	ILog log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        	log.Debug("Start Get List:" + this.id.ToString());
			KeyValueList lst=new KeyValueList();
			
			FilterCounter=0;
			GetList(lst, "", this);
			log.Debug("Done.");
			return lst;	
		}
		
		/// <summary>
		/// Adds a Filter n: line with the filter's And/Or, one line per condition from
		/// ToShortString indented by one more dash, then recurses into sub-filters; each line
		/// carries the id of what it shows. Recursion runs on this instance, so one counter numbers
		/// the whole tree: a root with one sub-filter lists Filter 1, its conditions, then -Filter
		/// 2.
		/// </summary>
		public void GetList(KeyValueList lst, string indent, FrFilter filter)
        {
        	ILog log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        	log.Debug("Running for Filter: " + filter.id);
        	
        	string result="";
			try
			{
				FilterCounter++;
				
				result=indent+"Filter " + FilterCounter + ": " + filter.AndOr.ToString() ;
				lst.Add(result, filter.id);
				
				string subIndent=indent + "-";
				
				
				//Content of Filter Conditions
				int counter=0;
				if (filter.Conditions!=null && filter.Conditions.Count>0)
				{
					foreach (var cond in filter.Conditions)
					{
						result=subIndent;

						result+=cond.ToShortString();
						
						lst.Add(result, cond.Id());
						
					}
						
				}
				
				//Content of Filter Filters
				if (filter.Filters!=null && filter.Filters.Count>0)
				{
					foreach (var f in filter.Filters)
					{
						GetList(lst, subIndent, f);
					}
				}
				
			}
			catch(Exception ex)
			{
				log.Error(ex.PpString());
			}
		
        }
        #endregion
        
        


		/// <summary>
		/// Hash, Equals and CompareTo use only the id, so filters with identical content but
		/// different ids are never equal.
		/// </summary>
		public override int GetHashCode()
		{
			return id.GetHashCode();
		}
		
		
		
		public bool Equals(FrFilter other)
		{
			return id.Equals(other.id);
		}

		public int CompareTo(FrFilter other)
		{
			return this.id.CompareTo(other.id);
		}
		

		public EditProp Get_EditProp()
		{
			return new EditProp(this);
		}
		
		/// <summary>
		/// Exposes only the And/Or choice; setting FilterType writes straight into the wrapped
		/// filter.
		/// </summary>
		public class EditProp
		{
			#region Property Things
			private FrFilter filter {get;set;}
			
			/// <summary>
			/// Art des Filterelementes ("UND"/"ODER")
			/// </summary>
			public FrLogi FilterType
			{
				get {return filter.AndOr;}
				set {filter.AndOr=value;}
			}
			
			#endregion
			
			
			#region Constructor
			public EditProp(FrFilter _filter)
			{
				filter=_filter;
			}
			#endregion
	
		}
		
	}
}
