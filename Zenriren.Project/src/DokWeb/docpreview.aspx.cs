/*
 * Sends a stored document or inbox file back as raw bytes for previewing. Page_Load reads id and
 * hash from the request, runs any requested Action_ method, then Start chooses the source: a
 * nonzero hash loads an inbox file, otherwise a non-empty id loads a document whose filename lies
 * under the documents directory. Each loader checks the user's rights, reads the whole file into
 * binaryContent and sets a PDF mime type. Page_Render then sends those bytes in place of the page;
 * if no bytes were loaded, the normal page is rendered with any error text.
 */
using log4net;
using Zenriren.Basic;
using Zenriren.FrData;
using Zenriren.Web;
using System;
using System.IO;
using System.Reflection;

namespace Zenriren.Project.DokWeb
{
	/*
	 -- Document Preview - Datei ausgeben
	=====================================================================
	*/
	public class docpreview_aspx : PageSubframe
	{
		public docpreview_aspx(HttpRequestWrapper req, HttpResponseWrapper resp) : base(req, resp) { }


		// ###################################################

		// ### Local properties
		public byte[] binaryContent { get; set; }
		public string mimeType { get; set; }
		public Guid id { get; set; }
		public int hash { get; set; }

		FrRow _row { get; set; }
		/// <summary>
		/// Loaded lazily from the cat table on first access: an empty id gives a new blank row,
		/// otherwise the row keyed by id.
		/// </summary>
		public FrRow row
		{
			get
			{
				if (_row == null)
				{
					if (id == Guid.Empty) _row = DB.Rn.cat.Tabstruc.New_Row();
					else _row = DB.Rn.cat.Get_Key(id);
				}
				return _row;
			}
			set
			{
				_row = value;
			}
		}
		// ##################################################
		public override void Page_Load()
		{
			// Webpage_Init must run first so that id and hash are set before Start picks a source.
			Webpage_Init();
			ProcessPageParameter();
			Start();
		}


		private void Webpage_Init()
		{
			id = this.PvQv<Guid>("id");
			hash = this.PvQv<int>("hash");

		}

		// #### Command Aktionen laden
		// PageAction ist abhaengig von den QueryValues, und wird hier ausgewerte
		private bool ProcessPageParameter()
		{
			// A PageAction such as "Action_X" is looked up by reflection as a public method of
			// this class with that exact name and called with no arguments; true means an action
			// was requested.
			if (this.PageAction.StartsWith("Action_"))
			{
				try
				{
					MethodInfo mi = MethodBase.GetCurrentMethod().ReflectedType.GetMethod(this.PageAction);
					mi.Invoke(this, new object[0] { });
				}
				catch (Exception ex)
				{
				}
				return true;
			}
			return false;
		}


		// ###################################################
		public override void Page_Render()
		{
			// binaryContent is set only after a loader has read a file, so a rights refusal, a
			// missing id and hash, or an error all fall through to the normal page.
			if (binaryContent != null)
			{
				this.ResponseWrapper.BinData = binaryContent;
				this.ResponseWrapper.MimeType = mimeType;
				return;
			}
			base.Page_Render();
		}
		// ###################################################
		public string Get_InboxFile()
		{
			StringAdd sa = "";
			try
			{
				// The inbox right, as for the inbox folder in the lists.
				if (!userRights.Allow("inbox")) return sa;
				// The inbox entry is found by its hash and turned into a FileInfo that gives the
				// path and length.
				var fi = Inbox.Rn.inboxFiles.Get_ByHash(hash).ToFileInfo();
				byte[] docByte = null;
				FileStream fs = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				BinaryReader br = new BinaryReader(fs);
				Int64 numBytes = fi.Length;
				// The whole file is read into memory in one call, using the length taken from the
				// FileInfo.
				docByte = br.ReadBytes((Int32)numBytes);
				fs.Close();

				binaryContent = docByte;
				// The mime type is always PDF, whatever the file holds.
				mimeType = HttpMime.Get_Mime("pdf").MimeType;
			}
			catch (System.Exception ex)
			{
				sa += ex.PpString();
			}
			return sa;

		}
		public string Get_File()
		{
			StringAdd sa = "";
			try
			{
				var drow = DB.Rn.doc.Get_Key(id);
				// The folder's view right, as in the document grid.
				if (drow.IsNewRow || !userRights.AllowView(drow)) return sa;

				// The row's filename column is joined onto the configured documents directory.
				var fi = new System.IO.FileInfo(System.IO.Path.Combine(Rn.cfgProj.DoksDir, drow.Get<string>("filename")));

				byte[] docByte = null;
				FileStream fs = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				BinaryReader br = new BinaryReader(fs);
				Int64 numBytes = fi.Length;
				docByte = br.ReadBytes((Int32)numBytes);
				fs.Close();

				binaryContent = docByte;
				mimeType = HttpMime.Get_Mime("pdf").MimeType;
			}
			catch (System.Exception ex)
			{
				sa += ex.PpString();
			}
			return sa;

		}
		// ###################################################
		public override void Start()
		{
			var currMethod = MethodBase.GetCurrentMethod();
			var _log = LogManager.GetLogger(currMethod.DeclaringType);
			StringAdd sa = "";
			try
			{
				// hash wins over id: with hash=5 and an id also given, the inbox file is served.
				if (hash != 0)
				{
					sa += Get_InboxFile();
				}
				else if (id != Guid.Empty)
				{
					sa += Get_File();
				}
			}
			catch (System.Exception ex)
			{
				// Both loaders catch their own errors, so this branch only sees exceptions thrown
				// outside them.
				sa += "<b>Fehler bei Preview: id=" + id.ToString() + ", hash=" + hash.ToString() + "</b><br><br>";
				sa += Func.Text2Html(ex.PpString());

				_log.Error(ex.PpString());

				

			}
			content.Text += sa;

		}

	}
}
