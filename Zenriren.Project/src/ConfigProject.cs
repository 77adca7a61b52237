/*
 * Holds the project settings that a property grid edits (data folders, web server port, host name,
 * sign-in scheme) and keeps them in an XML config file. Load and Save both use the path from
 * Get_FileName. Before reading, Load copies a config shipped beside the program into that path if
 * no file is there yet. If reading fails, Load returns a default-built instance and an error
 * message instead of throwing. GetDbConfig builds a new SQLite connection config pointing into
 * DatabaseDir.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using Zenriren.Basic;
using Zenriren.Math;
using Zenriren.Web;
using Zenriren.FrData;
using System.Transactions;


namespace Zenriren.Project
{
	public class ConfigProject : ConfigBase, IConfig
	{
		[Browsable(false)]
		public string ObjectType
		{
			get
			{
				// GetCurrentMethod here is the getter itself, so DeclaringType is always
				// ConfigProject, even on a subclass. The empty setter lets a serializer assign the
				// property without changing what it reports.
				return System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name;
			}
			set { }
		}

		[Browsable(false)]
		public string ObjectSubType { get; set; }

		[Browsable(false)]
		public string Version
		{
			// The version is fixed at "1". The setter discards any value read from a file.
			get { return "1"; }
			set { }
		}

		/// <summary>
		/// This editor shows a modal folder picker in the property grid. If the dialog is
		/// cancelled, EditValue returns the incoming value unchanged. A value that is not a string
		/// fails the cast below.
		/// </summary>
		public class FolderLocationEditor : UITypeEditor
		{
			public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
			{
				return UITypeEditorEditStyle.Modal;
			}

			public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
			{
				using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
				{
					folderBrowserDialog.SelectedPath = (string)value;
					folderBrowserDialog.ShowNewFolderButton = true;
					if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						value = folderBrowserDialog.SelectedPath;
					}

					return value;
				}
			}
		}

		#region Folders
		[Editor(typeof(FolderLocationEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string InboxDir { get; set; }

		[Editor(typeof(FolderLocationEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string DoksDir { get; set; }

		[Editor(typeof(FolderLocationEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string DatabaseDir { get; set; }

		#endregion

		#region Web
		public int WebServerPort { get; set; }
		public string WebHostname {get;set;}
		public DokAuthScheme Authentifizierung { get; set; }
		[Browsable(false)]
		public string WwwDir { get; set; }
		[Browsable(false)]
		public bool HttpContentFromDir {get;set;}
		#endregion

		#region ctor
		public ConfigProject()
			: base()
		{
			// These are the defaults. Load returns them, with the folders below, whenever the file
			// cannot be read.
			WebServerPort = 5050;
			Authentifizierung = DokAuthScheme.WindowsAnmeldung;
			WebHostname = Environment.MachineName;
			HttpContentFromDir = false;

			// WwwDir is set only on a machine named "devhost" (any letter case). Everywhere else
			// it stays null until a loaded file supplies it.
			if ( Environment.MachineName.Equals("devhost", StringComparison.CurrentCultureIgnoreCase)) {
				WwwDir = Path.Combine(Rn.AppPath, "..", "..", "Zenriren.wwwroot");
			}

			this.DoksDir = DocWorker.PathCombine(Rn.DataPath, "DoksDir");
			this.InboxDir = DocWorker.PathCombine(Rn.DataPath, "InboxDir");
			this.DatabaseDir = DocWorker.PathCombine(Rn.DataPath, "DatabaseDir");
		}
		#endregion
		#region Zugriff
		/// <summary>
		/// On "devhost" running from a path containing "Zenriren.Tools21", the file is read two
		/// levels above the app folder; everywhere else it lives in the data folder.
		/// </summary>
		public static string Get_FileName()
		{
			string fileName = "Config.DokMan.xml";
			if ( Environment.MachineName.Equals("devhost", StringComparison.InvariantCultureIgnoreCase) &&
				Rn.AppPath.Contains("Zenriren.Tools21") )
			{
				// Path.Combine does not resolve "..", so the result keeps the segments, e.g.
				// AppPath\..\..\Config.DokMan.xml.
				fileName = Path.Combine(Rn.AppPath, "..", "..", fileName);
			} else {
				fileName = Path.Combine(Rn.DataPath, fileName);
			}

			return fileName;
		}

		/// <summary>
		/// This is the same file name, but in the program folder. Load copies it from here.
		/// </summary>
		public static string Get_FileName_PreRelease()
		{
			string fileName = "Config.DokMan.xml";
			fileName = Path.Combine(Rn.AppPath, fileName);
			return fileName;
		}
		
		public static ConfigProject Load( out MethodResult r)
		{
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			r = new MethodResult(false);

			string PreFileName = Get_FileName_PreRelease();
			string fileName = Get_FileName();

			// The copy happens only when the shipped file exists and the target does not, so an
			// existing config is never overwritten. DataPath is created first because File.Copy
			// cannot create folders.
			if ( File.Exists( PreFileName) ) {
				if (File.Exists(fileName) == false)
				{
					if (Directory.Exists(Rn.DataPath) == false)
					{
						Directory.CreateDirectory(Rn.DataPath);
					}
					File.Copy(PreFileName, fileName);
				}
			}

			ConfigProject cfg = null;
			try
			{
				log.Debug("Try Load Config:'" + fileName + "'");
				cfg = new ConfigFile(fileName, true, true).Get<ConfigProject>();
				r.MessageInfo = "Loading Config Ok.";
			}
			catch (Exception ex)
			{
				// Any read or parse error falls back to a new default instance. The caller always
				// gets a non-null object and must check r for the failure.
				log.Error("Errror Loading Config: " + ex.PpString());
				cfg = new ConfigProject();
				r.MessageError = "Config Load Error.";
			}

			return cfg;
		}
		
		public MethodResult Save()
		{
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			MethodResult r = new MethodResult(false);
			try
			{
				string fileName = Get_FileName();
				log.Debug("Try Save Config:'" + fileName + "'");

				// A false return from Save and a thrown exception give different error messages.
				if (new ConfigFile(fileName, false, true).Save(this) == true)
				{
					r.MessageInfo = "Save Config ok.";
				}
				else
				{
					r.MessageError = "Save Error.";
				}
			}
			catch (Exception ex)
			{
				log.Error("Errror Save Config: " + ex.PpString());
				r.MessageError = "Config Save Error.";
			}

			return r;
		}
		#endregion

		public ConfigProject Clone()
		{
			// The copy is rebuilt from JSON, so it carries only what the JSON round trip keeps.
			string serializedThis = this.ToJson();
			return serializedThis.FromJson<ConfigProject>();
		}


		#region Database
		public ConfigFrDb GetDbConfig(string DbFileName)
		{
			// Each call creates a fresh config. For example, GetDbConfig() gives
			// DatabaseDir\DokMan.db.
			var dbCfg = FrDbmsManager.Rn.Get_ConfigNew(FrDbTypeEnum.Sqlite);
			dbCfg.Database = Path.Combine(this.DatabaseDir, DbFileName);
			return dbCfg;
		}

		public ConfigFrDb GetDbConfig()
		{
			return this.GetDbConfig("DokMan.db");
		}

		#endregion
	}
}
