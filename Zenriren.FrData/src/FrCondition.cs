/*
 * Describes one comparison of a column against bound values and appends it, as parameterized SQL
 * text, to a FrParaStatement. AddToParaStatement picks the SQL form by Operator, escapes the
 * column name through the FrDb, takes a fresh name from the statement for each bound value and
 * registers the value under that name, so the text and the parameter list grow together. Each
 * instance carries a random Guid, which FrFilter uses to find, remove and insert conditions in its
 * tree. The nested EditProp wraps a condition for editing its column, operator and first
 * parameter, raising PropertiesChanged after each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;
using System.Reflection;

using Zenriren.Basic;


namespace Zenriren.FrData
{
	public class FrCondition
	{
		

		#region Properties
		public string ColumnName {get; set;}
		public FrComp Operator {get; set;}
		public FrObject[] Parameters {get; set;}
		
		/// <summary>
		/// Compares against the Guid generated when this instance was created; Clone builds through
		/// the parameterless constructor, so a clone never matches its source.
		/// </summary>
		public bool IdEquals(Guid _id)
		{
			return (this.id.Equals(_id));
		}
		public Guid Id()
		{
			return this.id;
		}
		
		private Guid id= Guid.NewGuid();
		#endregion


		#region Construcors
		public FrCondition() {}
		public FrCondition(string _columnName, FrComp _operator, object[] _parameter)
		{
			ColumnName=_columnName;
			Operator=_operator;
			// Each raw value is wrapped in its own FrObject; a null array makes Select throw
			// ArgumentNullException.
			Parameters=_parameter.Select(o => new FrObject(o)).ToArray();
		}
		#endregion

		#region AddToParaStatment
		/// <summary>
		/// Appends only the condition itself; the caller writes the surrounding parentheses and the
		/// And/Or joiner. Single-value operators throw when Parameters is null or holds other than
		/// one element, and any operator not handled below throws as not implemented.
		/// </summary>
		public void AddToParaStatement(FrParaStatement Statement, FrDb db)
		{
			ILog log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			
			if (Operator==FrComp.Equal)
			{
				if (Parameters==null || Parameters.Length!=1)
					throw new Exception(Operator.ToString() + " needs 1 Parameter");
				string name=Statement.AutoPara_GetNext();
				Statement.Sqltext+=db.Esc(ColumnName) + "="+name;
				Statement.Add_Para(name, Parameters[0]);
			}
			else if (Operator==FrComp.In)
			{
				if (Parameters==null || Parameters.Length==0)
					throw new Exception(Operator.ToString() + " needs Parameters");
				
				// For three parameters the text becomes column in (a, b, c), where a, b and c are
				// the three names taken in order, each bound to the matching value.
				Statement.Sqltext = Statement.Sqltext + db.Esc(ColumnName) + " in (";
				
				List<string> paras=new List<string>();
				foreach (FrObject para in Parameters)
				{
					string name=Statement.AutoPara_GetNext();
					paras.Add(name);
					Statement.Add_Para(name, para);
				}
				Statement.Sqltext+=string.Join(", ", paras.ToArray());
				
				
				Statement.Sqltext +=")";


			}
			
			else if (Operator==FrComp.GreaterThan)
			{
				if (Parameters==null || Parameters.Length!=1)
					throw new Exception(Operator.ToString() + " needs 1 Parameter");
				string name=Statement.AutoPara_GetNext();
				Statement.Sqltext+=db.Esc(ColumnName) + ">"+name;
				Statement.Add_Para(name, Parameters[0]);
			}
			
			else if (Operator==FrComp.LessThan)
			{
				if (Parameters==null || Parameters.Length!=1)
					throw new Exception(Operator.ToString() + " needs 1 Parameter");
				string name=Statement.AutoPara_GetNext();
				Statement.Sqltext+=db.Esc(ColumnName) + "<"+name;
				Statement.Add_Para(name, Parameters[0]);
			}
			
			else if (Operator==FrComp.NotEqual)
			{
				if (Parameters==null || Parameters.Length!=1)
					throw new Exception(Operator.ToString() + " needs 1 Parameter");
				string name=Statement.AutoPara_GetNext();
				Statement.Sqltext+=db.Esc(ColumnName) + "<>"+name;
				Statement.Add_Para(name, Parameters[0]);
			}
			
			else if (Operator==FrComp.IsNull)
			{
				string name=Statement.AutoPara_GetNext();
				Statement.Sqltext+=db.Esc(ColumnName) + " is null";
			}
			else if (Operator==FrComp.IsNotNull)
			{
				string name=Statement.AutoPara_GetNext();
				Statement.Sqltext+=db.Esc(ColumnName) + " is not null";
			}
			else if (Operator==FrComp.Contains)
			{
				if (Parameters==null || Parameters.Length!=1)
					throw new Exception(Operator.ToString() + " needs 1 Parameter");
				string name=Statement.AutoPara_GetNext();
				
				// The wildcard is placed on both sides of the bound value, so the value matches
				// anywhere in the column.
				Statement.Sqltext+=string.Format("{0} like {1}", db.Esc(ColumnName), name);
				// The wildcard is formatted together with Get_Value into one string, so the bound
				// parameter is always text, whatever the column type.
				Statement.Add_Para(name, string.Format("{0}{1}{0}", db.LikeWildCard, Parameters[0].Get_Value()));
			}
			
			else if (Operator==FrComp.StartsWith)
			{
				if (Parameters==null || Parameters.Length!=1)
					throw new Exception(Operator.ToString() + " needs 1 Parameter");
				string name=Statement.AutoPara_GetNext();
				// Wildcard only after the value, so the column must begin with the value.
				Statement.Sqltext+=string.Format("{0} like {1}", db.Esc(ColumnName), name);
				// Format index 1 is the value and index 0 the wildcard, which puts the value first
				// and the wildcard after it.
				Statement.Add_Para(name, string.Format("{1}{0}", db.LikeWildCard, Parameters[0].Get_Value()));
			}
			
			
			
			else
			{
				throw new Exception(Operator.ToString()+" not Implemented");
			}
			
		}
		#endregion

		#region public ToString()
		/// <summary>
		/// Builds one line such as Cond: 'name' StartsWith: 'x', 'y' from each parameter's
		/// ToString; if Parameters is null the loop throws, the error is logged and the text built
		/// so far is returned.
		/// </summary>
		public string ToString()
		{
			ILog log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			
			
			string Text="Cond: ";
			
			try
			{
				Text+=string.Format("'{0}' {1}: ", ColumnName, Operator.ToString());
				
				
				int counter=0;
				foreach (var para in Parameters)
				{
					if (counter++>0)
						Text+=", ";
					Text+="'" + para.ToString() + "'";
				}
			}
			catch (Exception ex)
			{
				log.Error(ex.PpString());
			}
			
			return Text;
		}

		/// <summary>
		/// Same layout without the Cond: prefix, using each parameter's ValueString;
		/// FrFilter.GetList shows this text.
		/// </summary>
		public string ToShortString()
		{
			ILog log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			
			
			string Text="";
			
			try
			{
				Text+=string.Format("'{0}' {1}: ", ColumnName, Operator.ToString());
				
				
				int counter=0;
				foreach (var para in Parameters)
				{
					if (counter++>0)
						Text+=", ";
					Text+="'" + para.ValueString + "'";
				}
			}
			catch (Exception ex)
			{
				log.Error(ex.PpString());
			}
			
			return Text;
		}
		
		
		/// <summary>
		/// Parameters are cloned element by element into a new array, a null Parameters stays null,
		/// and the clone gets its own new id.
		/// </summary>
		public FrCondition Clone()
		{
			var clone=new FrCondition(){ColumnName=this.ColumnName, Operator=this.Operator};
			
			if (this.Parameters!=null)
				clone.Parameters=this.Parameters.Select(o => o.Clone()).ToArray();
			
			return clone;
		}
		
		#endregion
		
		

		
		#region public classes

		
		
		
		
		public EditProp Get_EditProp(FrTabstruc struc)
		{
			return new EditProp(this, struc);
		}
		
		/// <summary>
		/// Edits go straight through to the wrapped condition, and only its first parameter is
		/// exposed.
		/// </summary>
		public class EditProp
		{
			#region Property Things
			private FrCondition cond {get;set;}
			private FrObject para1 {get; set;}
			private FrTabstruc struc {get; set;}
			
			
			public string ColumnName 
			{
				get {return cond.ColumnName;}
				// With a table structure, a known column also sets the parameter type from the
				// column's data type name, while an unknown one stores #? and falls back to
				// String. Because ParaType and Condition are both assigned before the final call,
				// one ColumnName change raises PropertiesChanged three times.
				set
				{
					ILog log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
					
					if (struc!=null)
					{
						log.Debug("Changing ColName ... with struc, start search");
						if (struc.ContainsColumn(value))
						{
							log.Debug("Col Found!");
							cond.ColumnName=value;
							
							Type targetType=struc.GetColumn(value).DataType(); 
							
							log.Debug("Set TargetType to " + targetType.Name);
							ParaType=FrVal.GetFrValueType(targetType.Name);
						}
						
						
						else
						{
							log.Debug("Col not found!");
							cond.ColumnName="#?";
							ParaType=FrValueType.String;
						}
					}
					else
					{
						log.Debug("Changing ColName ... without struc");
						cond.ColumnName=value;
						ParaType=FrValueType.String;
					}
					
					Condition=cond.Operator;
					
					propertiesChanged();
				}
			}

			public FrComp Condition
			{
				get {return cond.Operator;}
				set
				{
					cond.Operator=value;
					propertiesChanged();
				}
			}

			public string Parameter
			{
				get{return para1.ValueString;}
				set
				{
					para1.ValueString=value;
					propertiesChanged();
				}
			}

			public FrValueType ParaType
			{
				// The type is kept on the FrObject as the enum member's name and parsed back
				// through FrVal.GetFrValueType on each read.
				get {return FrVal.GetFrValueType(para1.ValueType);}
				set
				{
					para1.ValueType=value.ToString();
					propertiesChanged();
				}
			}
			
			#endregion
			
			#region event PropertiesChanged
			public event PpEventHandler PropertiesChanged;
			private void propertiesChanged()
			{
				if (PropertiesChanged!=null)
					PropertiesChanged(new EventArgs());
			
			}
			
			
			#endregion
			
			
			#region Constructor
			/// <summary>
			/// Guarantees a first parameter to edit: a null or empty Parameters array is replaced
			/// by a one-element array holding an FrObject of the empty string, which changes the
			/// wrapped condition itself.
			/// </summary>
			public EditProp(FrCondition _cond, FrTabstruc _struc)
			{
				this.struc=_struc;
				this.cond=_cond;
				if (this.cond.Parameters!=null && this.cond.Parameters.Length>0)
				{
					this.para1=this.cond.Parameters[0];
				}
				else
				{
					this.para1=new FrObject("");
					this.cond.Parameters=new FrObject[] {this.para1};
				}
			}
			#endregion
		}
		
		#endregion 
	}
}
