/*
 * Represents one web file as a name plus stored content: text is kept verbatim, binary data as
 * Base64. It is built either from a database row or from a file under the web root. ToRow turns it
 * back into a row for the scripts table. The extension and MIME type are derived lazily from
 * ScriptName, and they decide between the text and binary paths.
 */
using System;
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
	public class WebScript
	{
		#region Variablen
		public string ScriptName { get; set; }
		public string Content { get; set; }
		#endregion

		#region Derived Props
		private string _Extention { get; set; }
		public string Extention {
			get
			{
				// An empty extension is not kept, so it is looked up again on each access.
				if (string.IsNullOrEmpty(_Extention))
				{
					_Extention = HttpMime.Get_Extention(ScriptName);
				}

				return _Extention;
			}
		}

		private HttpMime _Mime {get;set;}
		public HttpMime Mime
		{
			get
			{
				if (_Mime == null)
				{
					_Mime = HttpMime.Get_Mime(this.Extention);
				}
				return _Mime;
			}
		}
		#endregion


		#region Binary
		private byte[] _bin { get;set; }

		/// <summary>
		///  Fetches Binary Bytes from Base64
		/// </summary>
		/// <returns></returns>
		public byte[] GetBin()
		{
			if (_bin == null)
			{
				// The Base64 text is decoded once and kept. The file constructor fills _bin
				// directly.
				_bin = Convert.FromBase64String(Content);
			}
			return _bin;
		}

		/// <summary>
		/// Fetch normal string
		/// </summary>
		/// <returns></returns>
		public string GetText()
		{
			return Content;
		}

		public int BinSize()
		{
			// For example, a 3-byte image is stored as 4 Base64 characters, so BinSize is 3 and
			// TotalSize is 4. For text, both are the character count.
			if ( Mime.IsBinary ) {
				return this.GetBin().Length;
			}
			return this.Content.Length;
		}

		public int TotalSize()
		{
			return this.Content.Length;
		}

		#endregion

		#region Constructor
		public WebScript(FrRow row)
		{
			ScriptName = row.Get<string>("scriptname");
			Content = row.Get<string>("content");
		}


		public WebScript(string fullLocalPath, string wwwroot)
		{
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

			ScriptName =  MyPath.GetRelativePath(fullLocalPath, wwwroot);
			ScriptName = ScriptName.Replace("\\", "/");
			// An empty relative name throws here.
			if (ScriptName[0] != '/')
			{
				ScriptName = "/" + ScriptName;
			}
			log.Debug("Read Script: " + ScriptName);

			// Mime depends on ScriptName, so the name must be set before this test.
			if (Mime.IsBinary)
			{
				FileStream fs = new FileStream(fullLocalPath, FileMode.Open, FileAccess.Read);
				BinaryReader br = new BinaryReader(fs);
				_bin = br.ReadBytes((int)fs.Length);
				br.Close();
				fs.Close();
				Content = System.Convert.ToBase64String(_bin);

			} else {
				Content = System.IO.File.ReadAllText(fullLocalPath);
			}
		}
		#endregion

		public FrRow ToRow()
		{
			// The row uses the table layout of the shared DbWeb.Rn, whatever database this object
			// was read from.
			FrRow nRow = DbWeb.Rn.scripts.Tabstruc.New_Row();
			nRow["scriptname"] = this.ScriptName;
			nRow["content"] = this.Content;
			return nRow;
		}
	}
}
