/*
 * Maps each database type enum value to a display name and parses enum values back from their
 * member names.
 */
using System;
using System.Collections.Generic;

using log4net;

using Zenriren.Basic;


namespace Zenriren.FrData
{
	public class FrDbType
	{
		private static Dictionary<FrDbTypeEnum, string> _DbTypeNames {get; set;} 
		
		public static Dictionary<FrDbTypeEnum, string> DbTypeNames
		{
			get
			{
				// The table is built on first read and reused afterwards.
				if (_DbTypeNames==null)
				{
					_DbTypeNames=new Dictionary<FrDbTypeEnum, string>()
					{
						{FrDbTypeEnum.Unknown, "Unknown Database"},
						{FrDbTypeEnum.Mssql, "Microsoft Sql-Server"},
						{FrDbTypeEnum.Sqlite, "SQLite Database"},
						{FrDbTypeEnum.Firebird, "Firebird"},
						{FrDbTypeEnum.Csv, "CSV-File"},
						{FrDbTypeEnum.Odbc, "ODBC"},
						{FrDbTypeEnum.Webservice, "Fr-Webservice"},
						{FrDbTypeEnum.MySql, "MySQL"}
					};
				}
				return _DbTypeNames;
			}
		}
		
		
		public static FrDbTypeEnum GetTypeByName(string typeName)
		{
			// Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
			// not a member.
			return (FrDbTypeEnum)Enum.Parse(typeof(FrDbTypeEnum), typeName);
		}
		
		
	}
}
