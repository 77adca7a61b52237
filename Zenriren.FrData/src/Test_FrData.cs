/*
 * Runs manual checks that print their results through tx: one builds a filter tree and prints it
 * before and after XML and JSON round trips, another does the same for a list of FrObject values
 * of different types. tx forwards each text to the _tx callback when one is set and otherwise
 * writes it to the debug log. Get_StrucKunden builds a table structure on the lazily created Db.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using log4net;
using System.Reflection;

using Zenriren.Basic;

namespace Zenriren.FrData
{
	public class Test_FrData
	{
		#region FrFilter_XmlJsonTest
		public void FrFilter_XmlJsonTest()
		{
			tx("------------Filter.ToString()");
			// An And filter with two equality conditions holding an Or sub-filter of two
			// StartsWith conditions, so the printed tree has two levels.
			FrFilter filter=new FrFilter(FrLogi.And);
			filter.Add_Cond("kundenid", FrComp.Equal, Guid.NewGuid());
			filter.Add_Cond("aktiv", FrComp.Equal, 0);
			
			FrFilter filter1=new FrFilter(FrLogi.Or);
			filter1.Add_Cond("name", FrComp.StartsWith, "peter");
			filter1.Add_Cond("plz", FrComp.StartsWith, "49");
			
			filter.AddFilters(filter1);
			
			tx(filter.ToString());

			tx("------------Filter.Xml()");
			// The deserialized filters are printed beside the original for comparison by eye;
			// nothing is asserted.
			var xml=filter.ToXml_UTF8();
			tx(xml);
			tx("------------Filter.DeserializeXml()");
			FrFilter filter2=xml.FromXml_UTF8<FrFilter>();
			tx(filter2.ToString());

			tx("------------Filter.Json()");
			string json=filter.ToJson();
			tx(json);
			tx("------------Filter.DeserializeJson()");
			FrFilter filter3=json.FromJson<FrFilter>();
			tx(filter3.ToString());
		}
		#endregion 
		
		
		#region public FrObject_TestList()
		public void FrObject_TestList_XmlJson()
		{
			// Any exception in the round trips is printed through tx with GetExceptionText instead
			// of propagating.
			try
			{
				
				List<FrObject> mylist=new List<FrObject>();
				// Guid, text with non-ASCII letters and DateTime values exercise different value
				// types in both formats.
				mylist.Add(new FrObject("p1", Guid.NewGuid()));
				mylist.Add(new FrObject("p2", "Greta Sörensén"));
				mylist.Add(new FrObject("p3", DateTime.Now));
				
				
				
				
				
				
				tx("------- Liste: ");
				string s=string.Join("\r\n", mylist.Select(e => e.ToString()).ToArray());
				tx(s);
				
				
				
				
				
				tx("------- JSON: ");
				string json=mylist.ToJson();
				tx(json);
				
				tx("------- FROMJSON: ");
				List<FrObject> mylist1=json.FromJson<List<FrObject>>();
				string s2=string.Join("\r\n", mylist1.Select(e => e.ToString()).ToArray());
				
				tx(s2);
				

				
				tx("------- XML: ");
				string xml=mylist.ToXml_UTF8();
				tx(xml);
				tx("------- FromXml: ");
				List<FrObject> mylist2=xml.FromXml_UTF8<List<FrObject>>();
				string s1=string.Join("\r\n", mylist2.Select(e => e.ToString()).ToArray());
				tx(s1);
			}
			catch (Exception ex)
			{
				tx(ex.GetExceptionText(true));
			}
		}
		#endregion 
		
		
		#region PP_TX
		
		public Action<string> _tx {get; set;}
		
		public void tx(string text)
        {
			ILog log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			
			if (this._tx!=null)
			{
				this._tx(text);
			}
			else
			{
				log.Debug("TEXT:" + text);
			}
        }
		#endregion
		
		#region IConfigFrDb
		public IConfigFrDb cfgDb {get;set;}

		/// <summary>
		/// Property für ConfigDatenbank
		/// </summary>
		public FrDb _db {get; set;}
		public FrDb Db
		{
			get 
			{ 
				// Created on first read when none is assigned, so Get_StrucKunden always has a
				// FrDb to work on.
				if (_db==null)
					_db=new FrDb();
				return _db;}
			set {_db=value;}
		}
		#endregion
		
		#region public FrTabstruc Kunden()
		public FrTabstruc Get_StrucKunden()
		{
			
			FrTabstruc struc=Db.New_Tabstruc("Kunden");
			
			
			
			// Columns are added after the type is set and before Creator_Finalize, the last step
			// before the structure is returned; the key column is a non-null Guid.
			struc.Typ=FrQueryTyp.TableWizard;
			struc.Creator_AddColumn(new FrColumn("kundenid", typeof(Guid)){IsPrimary=true, AllowDBNull=false});
			struc.Creator_AddColumn(new FrColumn("name", 50){AllowDBNull=false});
			struc.Creator_AddColumn(new FrColumn("ort", 50));
			struc.Creator_AddColumn(new FrColumn("Notiz", 2000));
			
			struc.Creator_AddColumn(new FrColumn("deciumsatz", typeof(decimal)));
			struc.Creator_AddColumn(new FrColumn("doubumsatz", typeof(double)));
			struc.Creator_AddColumn(new FrColumn("singumsatz", typeof(Single)));
			
			struc.Creator_AddColumn(new FrColumn("gruppe8", typeof(byte)));
			struc.Creator_AddColumn(new FrColumn("gruppe16", typeof(short)));
			struc.Creator_AddColumn(new FrColumn("gruppe32", typeof(Int32)));
			struc.Creator_AddColumn(new FrColumn("gruppe64", typeof(Int64)));

			struc.Creator_AddColumn(new FrColumn("updated", typeof(DateTime)));
			struc.Creator_Finalize();
			return struc;
		}
		#endregion
		
		
		#region public FrWhere_Test()
		
		public void FrWhere_Test()
		{
			throw new Exception("not impo");
		}
		#endregion
	}
}
