/*
 * Serves HTTP requests from the database's scripts table instead of from disk. GetLocalPath turns
 * a request name into the stored key form. The two GetContent methods fetch a row's text or bytes
 * through DbWeb.Rn. ProcessRequest hands "proc" types to GetContent_Proc. For everything else it
 * answers from the cache or from the database and caches what it loaded, or sends an HTML 404 page
 * when no row exists.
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
	public class HttpDbLoader : HttpContentLoader
	{
		public HttpDbLoader()
		{
		}

		public override string GetLocalPath(string relFileOrScriptName)
		{
			string fileName = relFileOrScriptName;
			// ".." and ":" are rejected before any rewriting.
			if (fileName.Contains("..")) throw new Exception("Error in Request-Url: '..'");
			if (fileName.Contains(":")) throw new Exception("Error in Request-Url: ':'");
			// For example, css\site.css becomes /css\site.css, then /css/site.css after the
			// replace below, which matches the stored key form.
			if (!fileName.StartsWith("/")) fileName = "/" + fileName; //Wird ergänzt im Load-Prozeß
			fileName = fileName.Replace("\\", "/");
			if (fileName.Contains(@"\\")) throw new Exception("Error in Request-Url: '\\'");
			return fileName;
		}

		public override string GetContent_Text(string fileName, bool transferToLocalPath)
		{
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			string ln = transferToLocalPath ? this.GetLocalPath(fileName) : fileName;
			log.Debug("DB-FetchText: " + ln);

			// Get_Script returns null when no row matches, so an unknown name makes this call
			// throw.
			return DbWeb.Rn.scripts.Get_Script(ln).GetText();
		}

		public override byte[] GetContent_Bin(string fileName, bool transferToLocalPath)
		{
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			string ln = transferToLocalPath ? this.GetLocalPath(fileName) : fileName;
			log.Debug("DB-FetchBin: " + ln);

			return DbWeb.Rn.scripts.Get_Script(ln).GetBin();
		}


		//*****************************************************************
		// Load 
		//*****************************************************************
		public override void ProcessRequest(HttpRequestWrapper req)
		{
			var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

			// The optional default hook runs before any routing.
			if (processRequestDefault != null) processRequestDefault(req);

			// An empty script or a bare "/" is rerouted to defaultDocument before Request_Script
			// is read again below.
			if ((String.IsNullOrEmpty(req.Request_Script)) || (req.Request_Script == @"/"))
			{
				log.Debug("Found Empty Script");
				req.ReRoute_To(defaultDocument);
			}

			HttpResponseWrapper res = new HttpResponseWrapper();
			string reqRoute = req.Request_Script;
			var mime = HttpMime.Get_Mime(req.Request_FileExt);

			countReq(reqRoute);
			// The "proc" type skips both the cache and the database.
			if (mime.MimeType == "proc")
			{
				// Spezialbehandlung für proc*-Aufrufe.
				GetContent_Proc(req, res);
			} else {
				// Normales Laden einer HTTP-Seite.
				object cachedContents = null;
				// The cache is keyed by Request_Script, but the database lookup uses
				// Request_LocalPath.
				if (IsCached(reqRoute, out cachedContents))
				{
					// Content liegt im Cache vor
					res.MimeType = mime.MimeType;
					// The cached object is cast according to the current MIME type's binary flag.
					if (mime.IsBinary)
						res.BinData = (byte[])cachedContents;
					else
						res.TextContent = (string)cachedContents;
				}
				else {
					WebScript webScript;
					webScript = DbWeb.Rn.scripts.Get_Script(req.Request_LocalPath); // bei '/' => '/index.html'
					if (webScript == null)
					{
						log.Error("DB-NotFound: " + req.Request_LocalPath);
						res.MimeType = "text/html";
						res.httpCode = HttpCode.Not_Found;
						res.TextContent = CreateDocument(HttpCode.Not_Found + " Not found. " ,
							"File not found: " + req.Request_Script);
					} else {
						//Cache ist leer - etwas aus der Datenbank laden
						log.Debug("DB-Deliver: " + req.Request_LocalPath);
						res.MimeType = mime.MimeType;
						if (!mime.IsBinary)
						{
							// Text
							res.TextContent = webScript.GetText();
							cachedContents = res.TextContent;
						}
						else {
							// Binär
							res.BinData = webScript.GetBin();
							cachedContents = res.BinData;
						}
					}

					// Eintragen im Haupt-Cache
					if (cachedContents != null)
					{
						// Only successful loads get here with content, so a not-found answer is
						// never cached.
						Cache(reqRoute, cachedContents);
					}

				}
			}

			// Every branch ends here and sends the response.
			req.httpSrv.RespondSend(req, res);

		}
	}
}
