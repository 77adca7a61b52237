/*
 * Provides the SQLite pieces around FrDbSqlite. A column type maps ADO.NET column metadata onto
 * FrColumn and treats 36-character strings as Guids. A helper checks a config, describes it and
 * creates FrDbSqlite instances from it. A property-grid object exposes only the database path and
 * offers a file chooser for it; values move from the config into it through FillByConfig and back
 * through ToConfig, which forces the type to Sqlite.
 */
using System;
using System.Data;
using System.Drawing.Design;
using System.Data.Common;
using System.Data.SQLite;
using System.Windows.Forms;
using System.ComponentModel;

using log4net;
using Zenriren.Basic;

namespace Zenriren.FrData 
{
	public class FrColumnSqLite : FrColumn
	{
		public FrColumnSqLite()
		{
		}

		/// <summary>
		/// Any string column with MaxLength 36 is read as Guid, mirroring the VARCHAR(36) of
		/// Get_CreateColumn; the original type and length are kept in the Original fields. An
		/// ordinary text column of length 36 is converted too.
		/// </summary>
		public FrColumnSqLite(DataColumn dc)
		{
			ColumnName = dc.ColumnName;
			_DataType = FrVal.GetValueType(dc.DataType);
			MaxLength = dc.MaxLength;
			_OriginalDataType = dc.DataType;
			OriginalMaxLength = dc.MaxLength;
			AllowDBNull = dc.AllowDBNull;
			AutoIncrement = dc.AutoIncrement;
			DefaultValue = dc.DefaultValue;
			Ordinal = dc.Ordinal;
			if (_DataType == typeof(string) && MaxLength == 36)
			{
				_DataType = typeof(Guid);
				MaxLength = -1;
			}
		}

		public FrColumnSqLite(string _columnName, Type _type, bool _allowDbNull)
		{
			ColumnName = _columnName;
			_DataType = _type;
			AllowDBNull = _allowDbNull;
			MaxLength = -1;
			// For Guid columns, string with length 36 is recorded as the original storage form.
			if (_DataType == typeof(Guid))
			{
				_OriginalDataType = typeof(string);
				OriginalMaxLength = 36;
			}
		}

		public FrColumnSqLite(string _columnName, Type _type) : 
				this(_columnName, _type, true)
		{
		}

		/// <summary>
		/// A length of 0 or less makes Get_CreateColumn emit TEXT instead of NVARCHAR.
		/// </summary>
		public FrColumnSqLite(string _columnName, int _maxVarCharLength)
		{
			ColumnName = _columnName;
			_DataType = typeof(string);
			MaxLength = _maxVarCharLength;
			AllowDBNull = true;
		}
	} // ende class FrColumnSqLite

	public class FrDbSqlite_Helper : IFrDb_Helper	
	{

		public FrDbTypeEnum DbType()
		{
			return FrDbTypeEnum.Sqlite;
		}

		/// <summary>
		/// Checks run in order: empty path, missing file, then a real connection test; the first
		/// two return early with a single error line. The file must already exist, so a database
		/// that has not been created yet fails this check.
		/// </summary>
		public MethodResult CheckConfig(IConfigFrDb cfg)
		{
			MethodResult res = new MethodResult(false);
			res.Message = cfg.Name;

			if (string.IsNullOrEmpty(cfg.Database))
			{
				res.Errors = true;
				res.Add("- Fehler: Kein Datenbank-Pfad angegeben.");
				return res;
			}
			
			if (!System.IO.File.Exists(cfg.Database))
			{
				res.Errors = true;
				res.Add("- Fehler: Datenbank Datei existiert nicht.");
				return res;
			}

			if (!res.Errors)
			{
				MethodResult tmp = cfg.Create_FrDb().Test_Connection();
				if (tmp.Errors)
				{
					res.Errors = true;
					res.Add("- Fehler: beim Öffnen der Datenbank:" + tmp.Message);
				}
				else
				{
					res.Add(tmp.Message);
				}
			}
			if (!res.Errors)
			{
				res.Add("- Ok.");
			}
			return res;
		}

		public string Get_ConnectionInfo(IConfigFrDb cfg)
		{
			string res = cfg.DbType.ToString() + ", ";
			// Server is empty for SQLite configs once Fill_Defaults has run.
			res += "Server:" + cfg.Server + ", Database:" + cfg.Database  ;	
			return res;		
		}
		
		public void Fill_Defaults(IConfigFrDb cfg)
		{
			cfg.DbType = FrDbTypeEnum.Sqlite;
			cfg.Server = string.Empty;
			cfg.Database = string.Empty;
			cfg.ConnectionString = string.Empty;
		}

		public FrDb Create_FrDb(IConfigFrDb cfg)
		{
			return new FrDbSqlite(cfg);
		}

		public IConfigProperties Get_Properties(IConfigFrDb cfg)
		{
			ConfigFrDbProperties_Sqlite p = new ConfigFrDbProperties_Sqlite();
			p.FillByConfig(cfg);
			return p;
		}
				
	} // ende class FrDbSqlite_Helper

	public class ConfigFrDbProperties_Sqlite : IConfigProperties
	{
		[Browsable(false)]
		public string Title { get {return "Sqlite Datenbank"; } }

		[DisplayName("Datenbank wählen")]
		[EditorAttribute(typeof(FileLocationEditor), typeof(UITypeEditor))]
		public string Database { get; set; }

		public void FillByConfig(IConfig sourceCfg)
		{
			Func.ObjectCopyProperties(sourceCfg, this);
		}

		// fill a Config with Properties
		public void ToConfig(IConfig targetCfg)
		{
			IConfigFrDb cfg = (IConfigFrDb) targetCfg;
			Func.ObjectCopyProperties(this, cfg);
			// DbType is set after the property copy, so it always ends up Sqlite.
			cfg.DbType = FrDbTypeEnum.Sqlite;
		}

		public class FileLocationEditor: UITypeEditor
		{
			public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
			{
				return UITypeEditorEditStyle.Modal;
			}

			public override object EditValue(ITypeDescriptorContext context,	IServiceProvider provider, object value)
			{
				// A save dialog with CheckFileExists and every prompt switched off lets the user
				// pick an existing file or name a new one; on cancel the previous value is
				// returned unchanged.
				using (SaveFileDialog fileDlg = new SaveFileDialog())
				{
					fileDlg.CreatePrompt = false;
					fileDlg.CheckFileExists = false;
					fileDlg.OverwritePrompt = false;
					fileDlg.Title = "Choose existing or new dbfile";
					fileDlg.DefaultExt = ".db";
					fileDlg.Filter = "SQLite *.db|*.db|All Files *.*|*.*";
					fileDlg.FileName = (string) value;

					if (fileDlg.ShowDialog() == DialogResult.OK)
						return fileDlg.FileName;
				}
				return value;
			}
		} // ende class FileLocationEditor
	} // ende class ConfigFrDbProperties_Sqlite


	
} // end namespace
