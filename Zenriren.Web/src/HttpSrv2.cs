/*
 * Serves HTTP requests through a System.Net.HttpListener. Start opens the listener on the
 * configured port and runs a background task that accepts each context and queues it on a
 * ThreadedObjectProcessor, which calls StartRequest. StartRequest wraps the context in an
 * HttpRequestWrapper, which parses the URL, query, POST body or one multipart upload. It then
 * hands the request to the HttpContentLoader, which picks a "proc" handler, a cached copy, a file
 * under wwwroot or a 404 page, and answers once through RespondSend; any exception is answered by
 * RespondError with an HTML page. HttpProcRouter maps script names to HttpPage2 subclasses found
 * in an assembly and runs their page steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.IO;
using Zenriren.Basic;
using log4net;

namespace Zenriren.Web
{
    /// <summary>
    /// Owns the listener, the accept loop and the worker pool, and offers the
    /// RespondSend/RespondError family that writes and closes a response; one instance is reachable
    /// as the static singleton Rn.
    /// </summary>
    public class HttpSrv2
    {
        /// <summary>
        /// Backing store of Rn; stays null until Rn is first read or assigned.
        /// </summary>
        private static HttpSrv2 _Rn { get; set; } // sollte nicht im Webserver selbst sein!
        /// <summary>
        /// Read only in Start: Ntlm and Basic set the listener's schemes, any other value leaves
        /// the listener's default in place.
        /// </summary>
        public HttpSrvAuthScheme AuthScheme;

        /// <summary>
        /// Created lazily with double-checked locking on rnLock, so concurrent first reads get the
        /// same instance; the setter replaces it without taking the lock.
        /// </summary>
        public static HttpSrv2 Rn
        {
            get
            {
                if (_Rn == null)
                {
                    lock (rnLock)
                    {
                        if (_Rn == null)
                            _Rn = new HttpSrv2();
                    }
                }
                return _Rn;
            }
            set { _Rn = value; }
        }

        /// <summary>
        /// Created fresh in each Start and set to null by Stop; it calls StartRequest for every
        /// queued context.
        /// </summary>
        ThreadedObjectProcessor threadedProcessor { get; set; }
        /// <summary>
        /// Condition of the accept loop; Stop clears it so the loop ends after its current
        /// GetContext call returns or throws.
        /// </summary>
        private bool _started = false;
        public bool Started { get { return _started; } }
        Task serverTask { get; set; }


        public System.Net.HttpListener listener { get; set; }

        public HttpContentLoader ContentLoader { get; set; }

        public  string HostName { get; set; }

        public string UrlHostName
        {
            get
            {
                string ret = "http://" + HostName;
                if (this.port != 80) ret += ":" + this.port;
                return ret;
            }
        }
        /// <summary>
        /// Same form as UrlHostName, but it uses the machine name rather than the settable
        /// HostName.
        /// </summary>
        public string UrlMaschineName
        {
            get
            {
                string ret = "http://" + Environment.MachineName;
                if (this.port != 80) ret += ":" + this.port;
                return ret;
            }
        }

        /// <summary>
        /// Used by GetRequestVarsAsHtml as the base for the absolute URL shown in the debug footer.
        /// </summary>
        public string UrlLocalHost
        {
            get
            {
                string ret = "http://localhost";
                if (this.port != 80) ret += ":" + this.port;
                return ret;
            }
        }


        /// <summary>
        /// Passed to the ThreadedObjectProcessor only when Start runs, so a later change takes
        /// effect on the next Start.
        /// </summary>
        public int maxThreads = 15;
        /// <summary>
        /// When true, RespondSend appends the request-variables footer to every HTML response,
        /// error pages included.
        /// </summary>
        public bool Debug_Footer_ReqVars = true;
        public bool AddUtf8Header = true;
        /// <summary>
        /// Used for the listener prefix and the three Url properties; changing it while running
        /// changes the URLs but not the listener until a restart.
        /// </summary>
        public int port = 5050;
        /// <summary>
        /// Static, so it switches the debug logging of every HttpRequestWrapper at once.
        /// </summary>
        public static bool dolog = false;

        /// <summary>
        /// The default loader gets an empty wwwroot, so Path.Combine leaves request paths relative
        /// to the process's current directory.
        /// </summary>
        public HttpSrv2()
        {
            ContentLoader = new HttpContentLoader(""); // standard
            HostName = Environment.MachineName;
        }

        /// <summary>
        /// A second Start on a running server first calls Stop, then builds a new listener,
        /// processor and accept task.
        /// </summary>
        public void Start(HttpContentLoader newloader)
        {
            ILog lg = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            
            if (_started)
            {
                lg.Warn("TCPSRV Server allready running, Try Stop. !");
                this.Stop();
            }

            lg.Debug("TCPSRV Webserver starting ...." + this.UrlHostName);

            // A null loader keeps the current one, which is how the parameterless Start works.
            if (newloader != null)
                this.ContentLoader = newloader;

            threadedProcessor = new ThreadedObjectProcessor(this.StartRequest, maxThreads);
            listener = new System.Net.HttpListener();
            // The "+" host makes the listener accept requests for any host name on this port.
            listener.Prefixes.Add("http://+:" + this.port + "/");
            listener.Start();
            lg.Debug("Activate Auth Scheme:" + this.AuthScheme.ToString());
             // The scheme is set on this server's own listener.
             if (this.AuthScheme == HttpSrvAuthScheme.Ntlm)
                listener.AuthenticationSchemes = System.Net.AuthenticationSchemes.Ntlm;
             else if (this.AuthScheme == HttpSrvAuthScheme.Basic)
                 listener.AuthenticationSchemes = System.Net.AuthenticationSchemes.Basic;
            // The task is only created here; the loop reads _started, so the flag must be true
            // before the task starts or the loop would end at once.
            serverTask = new Task(
                () =>
                {
                    try
                    {

                        while (_started)
                        {
                            try
                            {
                                // Blocks until a request arrives; after Stop the listener is
                                // stopped, so this call throws, the inner catch logs it and the
                                // loop sees _started false and ends.
                                System.Net.HttpListenerContext context = listener.GetContext();
                                // Hands the context to the worker pool, so the accept loop never
                                // waits on request processing.
                                threadedProcessor.AddObject(context);

                            }
                            catch (Exception ex)
                            {
                                lg.Error("TCPSRV ListenerException: " + ex.PpString());
                            }


                        }
                        lg.Debug("ServerTask EndWhile.");
                    }
                    catch (Exception ex)
                    {
                        lg.Error(ex.PpString());
                    }
                }
             );
             
            // Set before serverTask.Start so the first check of the while condition is true.
            _started = true;

             serverTask.Start();

        }
        public void Start() { Start(null); }

        /// <summary>
        /// Clears the flag first so the accept loop will not resume, then stops the listener, waits
        /// for the workers, and closes and releases everything. When called before any Start the
        /// listener is null, and the resulting exception is caught and logged here.
        /// </summary>
        public void Stop()
        {
            ILog lg = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            try
            {
                lg.Debug("TCPSRV Webserver stopping....");
                _started = false;

                // Stopping the listener also unblocks the pending GetContext in the accept task.
                listener.Stop(); // stopt angenommene requests
                lg.Debug("TCPSRV Wait for Threads");
                // Requests already queued are allowed to finish before the listener is closed.
                threadedProcessor.WaitUntilDone();
                
                threadedProcessor = null;
                listener.Close();
                listener = null;
                serverTask = null;
                lg.Debug("TCPSRV Stopped!");
            }
            catch (Exception ex)
            {
                lg.Error(ex.PpString());
            }


        }


        /// <summary>
        /// Worker entry point, called by the ThreadedObjectProcessor with an HttpListenerContext.
        /// The outer try covers the cast and the wrapper constructor, which can throw on an empty
        /// URL, on a rejected path from GetLocalPath or on bad multipart data; the inner try covers
        /// loader processing. Both paths log and then try to answer with an error page.
        /// </summary>
        void StartRequest(object _reqContext)
        {
            System.Net.HttpListenerContext reqcontext = null;
            // innerhalb thread try catch !
            ILog lg = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            try
            {
                reqcontext = (System.Net.HttpListenerContext)_reqContext;
                
                HttpRequestWrapper req = new HttpRequestWrapper(reqcontext, this);
                try
                {
                    // With no loader the exception goes to the catch below and becomes a 500 page.
                    if (this.ContentLoader != null)
                        ContentLoader.ProcessRequest(req);
                    else
                        throw new Exception(reqcontext.PpToShort() + " No Request Handler found");
                }
                catch (Exception ex)
                {
                    lg.Error(reqcontext.PpToShort() + " " + ex.PpString());
                    // RespondError can fail, for instance when the handler already closed the
                    // output stream, so that failure is ignored.
                    try
                    {
                        this.RespondError(req, ex);
                    }
                    catch {}
                }


            }
            catch (Exception ex)
            {
                lg.Error("TCPSRV ERROR before initalizing Request:\r\n" + ex.PpString());
                // The request still gets the error page, which also closes it.
                try
                {
                    // A bare wrapper carries just the context and server, which is what
                    // RespondSend and the debug footer need; its parsed fields stay empty.
                    this.RespondError(new HttpRequestWrapper() { Context = reqcontext, httpSrv = this }, ex);
                }
                catch {}
            }




            
        }


        /// <summary>
        /// Sample handler with the Action&lt;HttpRequestWrapper, HttpResponseWrapper&gt; shape, so
        /// it can be assigned to HttpContentLoader.processRequestProc; it fills resp and leaves
        /// sending to ProcessRequest.
        /// </summary>
        public static void ProcDefault(HttpRequestWrapper req, HttpResponseWrapper resp)
        {
            StringAdd resHtml = new StringAdd();
            resHtml += "<html><head><meta charset=\"utf-8\"/></head><body>";
            resHtml += "Proc ... "  + DateTime.Now.ToString() + "<br/>";
            resHtml += "<a href='index.html'>zurück</a>";
            resHtml += "</body></html>";
            resp.TextContent = resHtml;
       
        }



        /// <summary>
        /// Forwards straight to the loader, with no error handling of its own.
        /// </summary>
        public void processHttp_Default(HttpRequestWrapper req)
        {
            ILog lg = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            // Default-Handler
            ContentLoader.ProcessRequest(req);
        }

        // Allgemeine Routinen
        public void RespondSend(HttpRequestWrapper req, HttpResponseWrapper resp)
        {
            // Only a MIME type exactly equal to the registered "html" type gets the debug footer,
            // so other spellings skip it.
            if (resp.MimeType == HttpMime.Get_Mime("html").MimeType)
                resp.TextContent = PreDeliverManipulateHtml(resp.TextContent, req);

            if (resp.MimeType.StartsWith("text") || resp.MimeType.Contains("json"))
                req.Response.ContentEncoding = System.Text.Encoding.UTF8;

            byte[] respBuffer = resp.GetData();

             // Removing first keeps exactly one Server header even if one was already set.
             req.Response.Headers.Remove("Server");
            req.Response.AddHeader("Server", "PpHttpSrv2");
            req.Response.ContentType = resp.MimeType;
            // The length is set before writing, so the body goes out with a fixed Content-Length.
            req.Response.ContentLength64 = respBuffer.Length;
            req.Response.StatusCode = (int) resp.httpCode;
            req.Response.OutputStream.Write(respBuffer, 0, respBuffer.Length);
            
            // Closing the stream ends the response; any later send on the same request fails,
            // which StartRequest's error path absorbs.
            req.Response.OutputStream.Close();


        }

        // überladungen
        public void RespondSend(HttpRequestWrapper req, string textContent, string mimeType, HttpCode httpCode)
        {

            // Builds a text response with an explicit status code and sends it.
            RespondSend(req, new HttpResponseWrapper(textContent, mimeType, httpCode));

        }

        public void RespondSend(HttpRequestWrapper req, string textContent, string mimeType)
        {

            // Text response with status 200.
            RespondSend(req, new HttpResponseWrapper(textContent, mimeType, HttpCode.OK));

        }

        public void RespondSend(HttpRequestWrapper req, string htmlContent)
        {
            // HTML response with status 200, the most common case.
            RespondSend(req, new HttpResponseWrapper(htmlContent, HttpMime.Get_Mime("html").MimeType, HttpCode.OK));

        }


 

        /// <summary>
        /// errText is inserted into the page as given, so the caller decides on HTML encoding; the
        /// page is HTML, so the debug footer is also added.
        /// </summary>
        public void RespondError(HttpRequestWrapper req, string errText, HttpCode code)
        {
            HttpResponseWrapper _errResp = new HttpResponseWrapper(
                new StringAdd()
               + "<html><head><meta charset=\"utf-8\"/></head><body>"
               + "<h2>Server Error:</h2><br/>" + errText + "<br/><br/>"
               + "</body></html>", HttpMime.Get_Mime("html").MimeType, code);
            RespondSend(req, _errResp);
        }

        /// <summary>
        /// Converts the exception with PpString and Text2Html before inserting it.
        /// </summary>
        public void RespondError(HttpRequestWrapper req, Exception ex, HttpCode code)
        {
            RespondError(req, ex.PpString().Text2Html(), code);
        }
        /// <summary>
        /// Defaults to 500 Internal Server Error; used by StartRequest for every failure.
        /// </summary>
        public void RespondError(HttpRequestWrapper req, Exception ex)
        {
            RespondError(req, ex, HttpCode.Internal_Server_Error);
        }

        // binär
        public void RespondSend(HttpRequestWrapper req, byte[] data, string mimeType, HttpCode httpCode)
        {

            // Binary content goes through the same RespondSend as text, so headers and closing are
            // identical.
            HttpResponseWrapper rored = new HttpResponseWrapper(data, mimeType, httpCode);
            RespondSend(req,rored);

        }

        // binär-überladung
        public void RespondData(HttpRequestWrapper req, byte[] data, string mimeType)
        {
            // Binary response with status 200.
            RespondSend(req, data, mimeType, HttpCode.OK);

        }



        /// <summary>
        /// Inserts the debug footer before the closing body tag. Example: for
        /// "&lt;html&gt;&lt;body&gt;x&lt;/body&gt;&lt;/html&gt;" the tag is found
        /// case-insensitively at index 13, so the result is "&lt;html&gt;&lt;body&gt;x" + footer +
        /// "&lt;/body&gt;&lt;/html&gt;". When the tag is missing, or sits at index 0, the footer is
        /// appended at the end. Any failure leaves html unchanged, because html is only reassigned
        /// as the last step in the try.
        /// </summary>
        public static string PreDeliverManipulateHtml(string html, HttpRequestWrapper req)
        {
            ILog lg = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            if (req.httpSrv.Debug_Footer_ReqVars)
            {

                try
                {


                    lg.Debug(req.Context.PpToShort() + " ADDING DEBUG FOOTER");
                    string footer = "<hr size=1/>" + GetRequestVarsAsHtml(req);
                    int f = html.IndexOf("</body>", System.StringComparison.InvariantCultureIgnoreCase);

                    string bodyStart = html;
                    string bodyEnd = "";

                    if (f > 0)
                    {
                        bodyStart = html.Substring(0, f);
                        // The footer goes before the closing "</body>", which stays.
                        bodyEnd = html.Substring(f);
                    }

                    html = bodyStart + footer + bodyEnd;
                }
                catch { }
            }

            return html;
        }



        public static string GetRequestVarsAsHtml(HttpRequestWrapper req)
        {



            StringAdd out_str = new StringAdd();

            out_str += HtmlText(new Uri(new Uri(req.httpSrv.UrlLocalHost), req.Request_ScriptWithPara).ToString());
            out_str += "<br/><br>";

            // Each section is emitted only when its QueryPara holds at least one entry, so empty
            // query or POST data adds nothing.
            QueryPara qpara = new QueryPara(req.Request_ParaQuery);
            if (qpara.Para.Count > 0)
            {
                out_str += "<b>Request/Server QUERY:</b><br/>";
                foreach (string key in qpara.Keys())
                    out_str += HtmlText(key) + "='" + HtmlText(qpara[key]) + "'<br/>";
                out_str += "<br/>";
            }

            qpara = new QueryPara(req.Request_ParaPost);
            if (qpara.Para.Count > 0)
            {
                out_str += "<b>Request/Server POST:</b><br/>";
                foreach (string key in qpara.Keys())
                    out_str += HtmlText(key) + "='" + HtmlText(qpara[key]) + "'<br/>";
                out_str += "<br/>";
            }

            // Measured from req.Start, which the wrapper constructor sets before parsing, so
            // parsing time is included.
            out_str += "Server-Process-Time:" + (DateTime.Now - req.Start) + "<br/>";

            return out_str;
        }

        /// <summary>
        /// Convert.ToString turns null into an empty string, so null values encode to nothing
        /// instead of throwing.
        /// </summary>
        private static string HtmlText(object value)
        {
            return System.Net.WebUtility.HtmlEncode(Convert.ToString(value));
        }


        /// <summary>
        /// Static lock used only by the Rn getter.
        /// </summary>
        static Object rnLock = new Object();
    }



    /// <summary>
    /// Per-request view of an HttpListenerContext: it keeps the raw URL (changeable for rerouting),
    /// the parsed script, local path, extension, query and POST strings, and any multipart upload.
    /// </summary>
    public class HttpRequestWrapper
    {
        /// <summary>
        /// Reads the server's static flag, so all wrappers log or stay silent together.
        /// </summary>
        bool dolog { get { return HttpSrv2.dolog; } }
        public bool HasMultipartFormData = false;

        public HttpSrv2 httpSrv { get; set; }
        public HttpContentLoader Loader { get; set; }
        public System.Net.HttpListenerContext Context { get; set; }
        /// <summary>
        /// Request and Response both throw if Context is null, as on a bare wrapper built without
        /// one.
        /// </summary>
        public System.Net.HttpListenerRequest Request { get { return Context.Request; } }
        public System.Net.HttpListenerResponse Response { get { return Context.Response; } }

        private string _RawUrl { get; set; }
        /// <summary>
        /// Read lazily from the listener's RawUrl while empty; setting it to an empty string makes
        /// the next read fall back to the original URL again.
        /// </summary>
        public string RawUrl // ReRouting hierüber möglich!
        {
            get
            {
                if (string.IsNullOrEmpty(_RawUrl))
                    _RawUrl = Request.RawUrl;
                return _RawUrl;
            }
            set { _RawUrl = value; }
        }


        // zusätzliche Variablen
        public DateTime Start { get; set; }

        // angenommene Requests
        public string Request_ScriptWithPara = "";
        public string Request_Script = "";
        public string Request_FileExt = "";
        public string Request_LocalPath = "";

        /// <summary>
        /// Raw query text after "?", parsed later by QueryPara for the footer.
        /// </summary>
        public string Request_ParaQuery = "";
        /// <summary>
        /// Filled only for non-multipart bodies of 1 to 65534 bytes; larger or chunked bodies leave
        /// it empty.
        /// </summary>
        public string Request_ParaPost = "";
        
        /// <summary>
        /// Stays null until Translate_Multipart adds an upload.
        /// </summary>
        public List<UploadFile> Files { get; set; }

    
        /// <summary>
        /// Start is stamped first so the footer timing covers parsing; the loader is copied from
        /// the server, and Request_Translate may throw, which leaves construction to StartRequest's
        /// outer catch.
        /// </summary>
        public HttpRequestWrapper(System.Net.HttpListenerContext _context, HttpSrv2 _httpServer)
        {
            ILog lg = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            this.Start = DateTime.Now;
            this.Context = _context;
            httpSrv = _httpServer;
            this.Loader = _httpServer.ContentLoader;
            if (dolog) lg.Debug(Context.PpToShort() + " HttpReq2 Ctor --------------");
            Request_Translate();
        }

        /// <summary>
        /// Leaves every field at its default; used by StartRequest to send an error when parsing
        /// failed.
        /// </summary>
        public HttpRequestWrapper() { }  // für statisch init

        /// <summary>
        /// Derives all Request_* fields from RawUrl; ReRoute_To runs it again after the URL
        /// changes.
        /// </summary>
        private void Request_Translate()
        {
            ILog lg = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            // An empty URL fails here, which StartRequest logs and answers as an error before
            // initializing the request.
            if (string.IsNullOrEmpty(RawUrl)) throw new Exception("Empty Request");

            Request_ScriptWithPara = RawUrl;
            Request_Script = Request_ScriptWithPara.LeftOf("?");
            
            // Uses the server's current loader for path mapping, so its checks can throw here for
            // "..", ":" or doubled separators.
            Request_LocalPath = httpSrv.ContentLoader.GetLocalPath(Request_Script);
            Request_FileExt = HttpMime.Get_Extention(Request_LocalPath);
            Request_ParaQuery = Request_ScriptWithPara.RightOf("?");
            // A multipart body is read as a file upload; otherwise a small body is read as form
            // text.
            if (this.Request.ContentType != null && 
                this.Request.ContentType.Contains("multipart/form-data"))
            {
                Translate_Multipart();
            }
            else if (Request.ContentLength64 > 0 && Request.ContentLength64 < 65535) // POST-Data eingetroffen
                Request_ParaPost = new System.IO.StreamReader(Context.Request.InputStream).ReadToEnd();

            if (dolog) lg.Debug(Context.PpToShort() + " Req: " + Request_ScriptWithPara);
        }

        /// <summary>
        /// Reads the body in 1024-byte chunks and extracts only its first part. It finds the
        /// opening boundary, skips four lines (boundary, Content-Disposition, Content-Type, empty
        /// line), and copies bytes up to the next boundary into memory. The header text gives the
        /// file name and type, and the part becomes one UploadFile in Files.
        /// </summary>
        public void Translate_Multipart()
        {
            ILog lg = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            lg.Debug("Found ContentType: " + this.Request.ContentType);
            this.HasMultipartFormData = true;
            // Example: "multipart/form-data; boundary=abc" splits at ';' into " boundary=abc",
            // then at '=' into "abc", giving "--abc"; the boundary must be the second parameter.
            string boundaryStart = "--" + this.Request.ContentType.Split(';')[1].Split('=')[1];
            lg.Debug("Boundary: '" + boundaryStart + "'");
            // The request's declared encoding is used to turn the boundary into bytes for
            // matching.
            System.Text.Encoding enc = this.Request.ContentEncoding;
            byte[] boundaryBytes = enc.GetBytes(boundaryStart);
            int boundaryLen = boundaryBytes.Length;
            byte[] buffer1 = new byte[1024];
            int len = Context.Request.InputStream.Read(buffer1, 0, 1024);
            int startPos = -1;

            while (true)
            {
                // A read of zero bytes means the body ended before any boundary was seen.
                if (len == 0)
                    throw new Exception("Start Boundaray Not Found");
                startPos = ByteArray_IndexOf(buffer1, len, boundaryBytes);
                if (startPos >= 0)
                {
                    lg.Debug("Found Boundary!");
                    break;
                }
                else
                {
                    // Moves the last boundaryLen bytes to the front and reads fresh data behind
                    // them, so a boundary split across two reads can still match.
                    Array.Copy(buffer1, len - boundaryLen, buffer1, 0, boundaryLen);
                    len = Context.Request.InputStream.Read(buffer1, boundaryLen, 1024 - boundaryLen);             
                }
            }

            // Start Content-Lines einlesen, vor dem eigentlichen Binary-Content
            string headerLines = "";
            // Boundary, Content-Disposition, Content-Type and empty line
            for (int i = 0; i < 4; i++)
            {
                while (true)
                {
                    if (len == 0)
                        throw new Exception("Preamble not Found.");

                    // Searches the buffer for the next newline byte from the current position;
                    // stepping past it moves startPos to the start of the following line.
                    startPos = Array.IndexOf(buffer1, enc.GetBytes("\n")[0], startPos);
                    if (startPos >= 0)
                    {
                        startPos++;
                        break;
                    }

                    // When no newline is left in the buffer, its whole text is kept as header text
                    // and another chunk is read.
                    headerLines += System.Text.Encoding.Default.GetString(buffer1); // kann man später auswerten content-type etc.-Headers
                    len = Context.Request.InputStream.Read(buffer1, 0, 1024);
                }
            }
            // Appends everything from the buffer start to the end of the fourth line, decoded with
            // Encoding.Default; the content-disposition and content-type lines are parsed from
            // this below.
            headerLines += System.Text.Encoding.Default.GetString(buffer1, 0, startPos); // kann man später auswerten content-type etc.-Headers
            lg.Debug("Got ContentHeader: " + headerLines);

            // Start of Content is startPos, need to save rest into stream
            Array.Copy(buffer1, startPos, buffer1, 0, len - startPos);
            // Example: with 700 bytes read and the content starting at 180, the 520 content bytes
            // are moved to the front and len becomes 520.
            len = len - startPos;
            lg.Debug("Writing file to uploadpdf");

            // Collects the file bytes in memory until the closing boundary is found.
            BinaryWriter writer = new BinaryWriter(new MemoryStream());
           
            while (true)
            {
                // Searches only the first len bytes, so stale bytes after them are never matched.
                int endPos = ByteArray_IndexOf(buffer1, len, boundaryBytes);
                if (endPos >= 0)
                {
                    if (endPos > 0)
                        writer.Write(buffer1, 0  , endPos - 2); // zweimal newline raw, new-line raw ist raus.
                    break;
                    
                }
                else if (len <= boundaryLen)
                    throw new Exception("End Boundaray Not Found");
                else
                {
                    // Writes all but the last boundaryLen bytes and keeps those as overlap; the
                    // next len counts both the kept bytes and the new read.
                    writer.Write(buffer1, 0, len - boundaryLen);
                    Array.Copy(buffer1, len - boundaryLen, buffer1, 0, boundaryLen);
                    len = Context.Request.InputStream.Read(buffer1, boundaryLen, 1024 - boundaryLen) + boundaryLen;
                }
            }
            // Rewinds the memory stream so the whole upload can be read back as one array.
            writer.BaseStream.Position = 0;
            byte[] fileData = new BinaryReader(writer.BaseStream).ReadBytes((int) writer.BaseStream.Length);

            lg.Debug("FileSize: " + Func.HumanReadable(fileData.Length));

            UploadFile upload = new UploadFile();
            upload.Content = fileData;

            // Example: `form-data; name="f"; filename="a.pdf"` splits at "filename=" into
            // `"a.pdf"`, and the quotes become spaces that Trim removes. A content-disposition
            // line without "filename=" makes the index throw, which aborts the request.
            foreach (var line in headerLines.Split('\n'))
            {
                if (line.StartsWith("content-disposition", StringComparison.InvariantCultureIgnoreCase))
                {
                    upload.FileName = line.Split(new string[] { "filename=" }, StringSplitOptions.RemoveEmptyEntries)[1];
                    upload.FileName = upload.FileName.Replace("\"", " ").Trim();
                }
                // Example: "Content-Type: application/pdf" yields "application/pdf"; Trim also
                // drops the trailing CR.
                if (line.StartsWith("content-type", StringComparison.InvariantCultureIgnoreCase))
                    upload.ContentType = line.Split(':')[1].Trim();
            }
            lg.Debug(upload.ToString());
            // The list is created on first use; this method adds one upload per call.
            if (this.Files == null) this.Files = new List<UploadFile>();
            this.Files.Add(upload);
        }

        /// <summary>
        /// Naive search for a pattern in the first len bytes of buffer; returns the first match
        /// position or -1. Example: "xx--abc" with len 7 and pattern "--abc" checks positions 0 to
        /// 2 and returns 2; a len shorter than the pattern returns -1 at once.
        /// </summary>
        private static int ByteArray_IndexOf(byte[] buffer, int len, byte[] boundaryBytes)
        {
            for (int startPos = 0; startPos <= len - boundaryBytes.Length; startPos++)
            {
                bool match = true;
                for (int i = 0; i < boundaryBytes.Length && match; i++)
                    match = buffer[startPos + i] == boundaryBytes[i];
                if (match)
                {
                    return startPos;
                }
            }
            return -1;
        }

        /// <summary>
        /// Replacing RawUrl and re-parsing makes Request_Script, Request_LocalPath, Request_FileExt
        /// and the query reflect the new URL; ProcessRequest uses this to serve defaultDocument.
        /// </summary>
        public void ReRoute_To(string _rawUrl)
        {
            this.RawUrl = _rawUrl;
            Request_Translate();
        }

    }

    /// <summary>
    /// Holds either text or bytes plus the MIME type and status code; setting one kind of content
    /// clears the other, so the two never disagree.
    /// </summary>
    public class HttpResponseWrapper
    {
        private string _textContent { get; set; }
        /// <summary>
        /// Setting text drops any bytes, including bytes BinData encoded earlier from older text.
        /// </summary>
        public string TextContent { get { return _textContent; } set { _textContent = value; _binData = null; } }

        public byte[] _binData { get; set; }
        /// <summary>
        /// When only text is set, the first read encodes it as UTF-8 and keeps the bytes.
        /// </summary>
        public byte[] BinData { 
            get { 
                if (_binData == null && this._textContent != null) 
                    _binData = System.Text.Encoding.UTF8.GetBytes(_textContent);
                return _binData; 
            } 
            set { _binData = value; _textContent = null; }
        }
      
        public string MimeType { get; set; }
        public HttpCode httpCode { get; set; }

        /// <summary>
        /// An empty string counts as no data, matching the constructor, which stores no text for
        /// "".
        /// </summary>
        public bool HasData
        {
            get
            {
                if (_binData != null) return true;
                if (!string.IsNullOrEmpty(_textContent)) return true;
                return false;
            }
        }

        /// <summary>
        /// Prefers bytes; text is encoded as UTF-8 on each call without being stored, and null is
        /// returned when neither is set.
        /// </summary>
        public byte[] GetData()
        {
            if (_binData != null) return _binData;
            if (_textContent != null) return System.Text.Encoding.UTF8.GetBytes(_textContent);
            return null;


        }

        /// <summary>
        /// Null or empty text is not stored, so TextContent stays null and GetData returns null.
        /// </summary>
        public HttpResponseWrapper(string _HtmlText, string _mimeType, HttpCode _httpCode)
        {
            if (!string.IsNullOrEmpty(_HtmlText))
                this.TextContent = _HtmlText;
            this.MimeType = _mimeType;
            this.httpCode = _httpCode;
        }

        /// <summary>
        /// HTML, status 200, no content; ProcessRequest starts from this and fills in the rest.
        /// </summary>
        public HttpResponseWrapper()
            : this("", HttpMime.Get_Mime("html").MimeType, HttpCode.OK)
        {

        }
        /// <summary>
        /// Setting BinData clears any text.
        /// </summary>
        public HttpResponseWrapper(byte[] _binaryData, string _mimeType, HttpCode _httpCode)
        {
            this.BinData = _binaryData;
            this.MimeType = _mimeType;
            this.httpCode = _httpCode;
        }

    }


    /// <summary>
    /// Decides the content for a request: an optional pre-hook, rerouting of an empty script to
    /// defaultDocument, then a proc handler, the cache, a file under wwwroot or a 404 page. It also
    /// counts requests per script and caches selected files.
    /// </summary>
    public class HttpContentLoader
    {
        public string wwwroot { get; set; }
        /// <summary>
        /// When true, every file read is cached, not only names in ListTopFiles.
        /// </summary>
        public bool CacheAll = false;

        /// <summary>
        /// Runs first for every request, before the empty-script check, so it may change or reroute
        /// the request.
        /// </summary>
        public Action<HttpRequestWrapper> processRequestDefault { get; set; } // Vor der Abarbeitung
        /// <summary>
        /// Handles every request whose extension maps to the "proc" MIME type; HttpProcRouter.Route
        /// and ProcDefault have the matching shape.
        /// </summary>
        public Action<HttpRequestWrapper, HttpResponseWrapper> processRequestProc { get; set; }

        /// <summary>
        /// Leaves wwwroot null; Path.Combine throws on a null path, so a subclass must set wwwroot
        /// or override GetLocalPath.
        /// </summary>
        protected HttpContentLoader()
        {

        }

        /// <summary>
        /// Target of ReRoute_To for "" and "/"; it has no leading slash, like the "index.aspx"
        /// entry in ListTopFiles.
        /// </summary>
        public string defaultDocument = "index.aspx";

       /// <summary>
       /// Request counts per script name, written by countReq and read by countTop.
       /// </summary>
       public Dictionary<string, int> dictCountReq = new Dictionary<string, int>();
       /// <summary>
       /// False stops new entries from being added; entries already cached are still served by
       /// IsCached.
       /// </summary>
       public bool ActivateCache = true;

        public HttpContentLoader(string _wwwroot)
        {
          
            this.wwwroot = _wwwroot;


        }

        /// <summary>
        /// Maps a URL path to a file path under wwwroot. Names with "..", ":" or doubled separators
        /// throw, slashes are normalized to the platform separator, and one leading separator is
        /// removed. Example on Windows with wwwroot "C:\web": "/img/a.png" becomes "img\a.png" and
        /// then "C:\web\img\a.png".
        /// </summary>
        public virtual string GetLocalPath(string relFileOrScriptName)
        {
            string localpath = relFileOrScriptName;

            if (localpath.Contains("..")) throw new Exception("Error in Request-Url: '..'");
            if (localpath.Contains(":")) throw new Exception("Error in Request-Url: ':'");
            localpath = localpath.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
            if (localpath.Contains(new string(Path.DirectorySeparatorChar, 2))) throw new Exception("Error in Request-Url: '\\'");
            // Checked first, so after the one leading separator goes the path is never rooted.
            if (localpath.StartsWith(Path.DirectorySeparatorChar.ToString())) localpath = localpath.Substring(1);

            localpath = Path.Combine(this.wwwroot, localpath);
            return localpath;
        }

        /// <summary>
        /// headline and body are inserted as given, so callers encode untrusted parts, as the 404
        /// page does with the script name.
        /// </summary>
        public virtual string CreateDocument(string headline, string body)
        {


            string html =
              new StringAdd()
               + "<html><head><meta charset=\"utf-8\"/></head><body>"
               + string.Format("<h1>{0}</h1><br/>", headline)
               + body + "<br/>"
               + "<a href='index.html'>zurück</a>"
               + "</body></html>";
            return html;
        }

        /// <summary>
        /// With transferToLocalPath the name is mapped through GetLocalPath; otherwise it is used
        /// as a full path.
        /// </summary>
        public virtual string GetContent_Text(string fileName, bool transferToLocalPath)
        {
           
        
            string fullfile = fileName;
              if(transferToLocalPath)
                fullfile = GetLocalPath(fileName);
            return System.IO.File.ReadAllText(fullfile);
        }

        /// <summary>
        /// Treats the argument as an already mapped full path.
        /// </summary>
        public virtual string GetContent_Text(string fullFileName)
        {
            return GetContent_Text(fullFileName, false);
        }

        /// <summary>
        /// Reads the whole file into one array; the length is cast to int.
        /// </summary>
        public virtual byte[] GetContent_Bin(string fileName, bool transferToLocalPath)
        {
            string fullfile = fileName;
            if (transferToLocalPath)
                fullfile = GetLocalPath(fileName);

            FileStream fs = new FileStream(fullfile, FileMode.Open, FileAccess.Read);
            BinaryReader r = new BinaryReader(fs);
            byte[] data = r.ReadBytes((int)fs.Length);
            r.Close();
            fs.Close();

            return data;
        }


        /// <summary>
        /// Treats the argument as an already mapped full path.
        /// </summary>
        public virtual byte[] GetContent_Bin(string fullFileName)
        {
            return GetContent_Bin(fullFileName, false);
        }

        /// <summary>
        /// Without a handler the exception ends in StartRequest's 500 page.
        /// </summary>
        public virtual void GetContent_Proc(HttpRequestWrapper req, HttpResponseWrapper resp)
        {
            if (this.processRequestProc == null)
                throw new Exception("No Processor for " + req.Request_FileExt + " defined.");
            else
                this.processRequestProc(req, resp);
        }


        /// <summary>
        /// Order matters: hook, reroute, counting, then proc before cache before disk, and exactly
        /// one RespondSend at the end.
        /// </summary>
        public virtual void ProcessRequest(HttpRequestWrapper req)
        {
            
            ILog lg = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            if (this.processRequestDefault != null)
                this.processRequestDefault(req);

            // Covers both a bare host request and "/"; after rerouting, Request_Script and
            // Request_LocalPath refer to defaultDocument.
            if (string.IsNullOrEmpty(req.Request_Script) ||
                req.Request_Script == "/")
            {
                lg.Debug("Found Empty Script");
                req.ReRoute_To(this.defaultDocument);
            }

            HttpResponseWrapper resp = new HttpResponseWrapper();

            // Captured after any reroute; used as the key for both counting and caching.
            string request_script = req.Request_Script; // memo Speicher

            // localpath is filled in  Req.Translate

            HttpMime MimeType = HttpMime.Get_Mime(req.Request_FileExt);
            object respBin = null;

            // Counts every request, including proc calls and 404s.
            countReq(request_script);

            // Proc output is never cached, because this branch runs before the cache lookup.
            if (MimeType.MimeType == "proc") // Prozess-Aufruf
                this.GetContent_Proc(req, resp);
            else if (this.IsCached(request_script, out respBin))
            {
                // Only the MIME type changes; the status stays 200 from the default response.
                resp.MimeType = MimeType.MimeType;

                // The cast follows IsBinary, which matches how the entry was stored in the disk
                // branch below.
                if (MimeType.IsBinary)
                    resp.BinData = (byte[])respBin;
                else
                    resp.TextContent = (string)respBin;
            }
            else if (System.IO.File.Exists(req.Request_LocalPath) == false)
            {
                // A missing file gives a 404 HTML page with the encoded script name.
                resp.MimeType = "text/html";
                resp.httpCode = HttpCode.Not_Found;
                resp.TextContent = CreateDocument(HttpCode.Not_Found + " Not found. ",
                    "File not found: " + System.Net.WebUtility.HtmlEncode(req.Request_Script));

            }
            else
            {
                // The content read here is remembered so Cache can store it when the script
                // qualifies.
                resp.MimeType = MimeType.MimeType;

                if (MimeType.IsBinary == false)
                {
                    resp.TextContent = GetContent_Text(req.Request_LocalPath);
                    respBin = resp.TextContent;
                }
                else
                {
                    resp.BinData = GetContent_Bin(req.Request_LocalPath);
                    respBin = resp.BinData;
                }
                if (respBin != null)
                    Cache(request_script, respBin);
            }


            // The response is sent here for every branch, so proc handlers only fill resp.
            req.httpSrv.RespondSend(req, resp);

        }


        /// <summary>
        /// A new name is added with 0 and then incremented, so its first request counts as 1; any
        /// exception is ignored.
        /// </summary>
        public  void countReq(string scriptname)
        {
            try
            {
                if (!dictCountReq.ContainsKey(scriptname))
                    dictCountReq.Add(scriptname, 0);
                dictCountReq[scriptname]++;
            }
            catch { }
        }

        /// <summary>
        /// Lists up to topCount scripts by descending count in the same form as the ListTopFiles
        /// entries. Example: counts {"/a":5,"/b":3} with topCount 2 give "\"/a\", //  5" and
        /// "\"/b\", //  3", each ending in CR LF.
        /// </summary>
        public string countTop(int topCount)
        {
            string[] tops = dictCountReq.OrderByDescending((de) => de.Value).Select((de) => de.Key).ToArray();

            int idx = 0; string outstr = "";
            for (; idx < topCount && idx < tops.Length; idx++)
                outstr += "\"" + tops[idx] + "\", //  " + dictCountReq[tops[idx]] + "\r\n"; ;
            return outstr;
        }

        private HashSet<string> _ListTopFiles { get; set; }
        /// <summary>
        /// Built on first read; when CacheAll is false only these exact, case-sensitive script
        /// names are cached.
        /// </summary>
        public HashSet<string> ListTopFiles
        {
            get
            {
                if (this._ListTopFiles == null)
                {
                    this._ListTopFiles = new HashSet<string>()
                    {
                        "/_scripts/jquery-1.8.3.js","/_styles/PpWeb.css","/_scripts/jquery.json-2.4.min.js",
                        "/_scripts/PpBase.js","/_scripts/styles.js","/_styles/styles0.css","/_scripts/jquery-ui.min.js"
                        ,"/_scripts/jquery-ui.min.css","/webservice.aspx","/jqwidgets/styles/jqx.base.css", "/jqwidgets/jqx-all.js",
                        "/_scripts/WcControl.js", "index.aspx", "/jqwidgets/styles/jqx.metro.css"
                        ,"/_scripts/xrmgrid.js", "/docpreview.aspx","/docdetails.aspx","/_scripts/jquery.datetimepicker.css" // für Dochistory
                        ,"/_scripts/jquery.datetimepicker.full.js" // Methode
                        ,"/_scripts/docdetails.js",

                        "/jqwidgets/styles/images/loader.gif", // jq-window-close etc
                        "/jqwidgets/styles/images/metro-icon-left.png",
                        "/jqwidgets/styles/images/metro-icon-down.png",
                        "/jqwidgets/styles/images/metro-icon-right.png",
                        "/jqwidgets/styles/images/metro-icon-up.png",
                        "/jqwidgets/styles/images/sortdesc.png",
                        "/jqwidgets/styles/images/sortasc.png",
                        "/jqwidgets/styles/images/sortremove.png"
                    };
                }
                return this._ListTopFiles;
            }
        }

        /// <summary>
        /// Created on the first Cache call; until then IsCached reports every name as not cached.
        /// </summary>
        SafeDictionary<string, object> fileCache { get; set; }

        /// <summary>
        /// file is null whenever false is returned.
        /// </summary>
        public bool IsCached(string scriptName, out object file)
        {
            file = null; // out result always requiered
            
            if (fileCache == null)
                return false;

            if (fileCache.TryGetValue(scriptName, out file) == false)
                return false;

            ILog lg = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            lg.Debug("In Cache:" + scriptName);

            return true;
        }

        /// <summary>
        /// Adds only when caching is on and the name qualifies; the first stored value for a name
        /// is kept, and nothing here removes entries.
        /// </summary>
        public void Cache(string scriptName, object file)
        {
            if (!this.ActivateCache) return;

            if (!CacheAll && !ListTopFiles.Contains(scriptName)) return;

            if (fileCache == null)
                fileCache = new SafeDictionary<string, object>();

            if (fileCache.ContainsKey(scriptName)) return;


            fileCache.Add(scriptName, file);

            ILog lg = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            lg.Debug("Added Cache:" + scriptName);

        }
    }


    /// <summary>
    /// Maps script names to page classes by a naming convention and runs them; Route fits
    /// HttpContentLoader.processRequestProc.
    /// </summary>
    public class HttpProcRouter
    {
        public System.Reflection.Assembly WebSiteAssembly { get; set; }
        /// <summary>
        /// Filled once in the constructor; GetPage searches it in order.
        /// </summary>
        public List<Type> lstPageClasses { get; set; }

        /// <summary>
        /// An empty mustContainString means no name filter.
        /// </summary>
        public HttpProcRouter(System.Reflection.Assembly dllWithPageClasses, string mustContainString)
        {
            ILog lg = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            this.WebSiteAssembly = dllWithPageClasses;
            AnalyseAssembly(mustContainString);
        }
        public HttpProcRouter(System.Reflection.Assembly dllWithPageClasses) : this(dllWithPageClasses, "") { }


        /// <summary>
        /// Scans only exported types and keeps those whose Name contains the filter and that derive
        /// from HttpPage2 directly or one level deeper.
        /// </summary>
        private void AnalyseAssembly(string mustContainString)
        {
            ILog lg = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            this.lstPageClasses = new List<Type>();
            Type baseProcClass = typeof(HttpPage2);
            foreach (var type in this.WebSiteAssembly.GetExportedTypes())
            {
                bool _add = false;
                if (string.IsNullOrEmpty(mustContainString) || type.Name.IndexOf(mustContainString) != -1)
                {
                    if (type.BaseType == baseProcClass) // THIS IS  the type
                        _add = true;
                    else
                    {
                        // Accepts direct subclasses of HttpPage2 and subclasses one level deeper;
                        // an interface has no base type and is skipped.
                        if (type.BaseType != null && type.BaseType.BaseType == baseProcClass)
                            _add = true;
                        // Also accepts a type that has HttpPage2 itself among its nested types.
                        foreach (var innerType in type.GetNestedTypes())
                        {
                            if (innerType == baseProcClass)
                                _add = true;
                        }
                    }
                }
                if (_add)
                {
                    lg.Debug("Adding Page: " + type.Name);
                    lstPageClasses.Add(type);

                }
            }
        }

        /// <summary>
        /// Example: "/sub/page.aspx" becomes "sub/page.aspx", then "sub__page.aspx", then
        /// "sub__page_aspx"; a leading underscore left after that is removed, so "/_x.aspx" gives
        /// "x_aspx". Every dot becomes '_', and an empty name throws on the first character check.
        /// </summary>
        public string Script2Type(string _scriptName)
        {
            string cName = _scriptName;
            if (cName[0] == '/')
                cName = cName.Substring(1);
            cName = cName.Replace("/", "__");
            cName = cName.Replace(".", "_");
            if (cName[0] == '_')
                cName = cName.Substring(1);
            return cName;
        }

        /// <summary>
        /// Partly reverses Script2Type: double underscores become '/', the last '_' is handed to
        /// ReplaceAt with '.', and no leading slash is added back.
        /// </summary>
        public string Type2Script(Type type)
        {

            string script = type.Name;
            script = script.Replace("__", "/");
            script = script.ReplaceAt(script.LastIndexOf('_'), '.');
            if (script[0] == '_')
                script = script.Substring(1);


            return script;
        }

        /// <summary>
        /// Exact, case-sensitive match on the converted name; no match throws, which the request
        /// pipeline answers with a 500 page.
        /// </summary>
        public Type GetPage(string scriptName)
        {
            ILog lg = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            string classToFind = Script2Type(scriptName);
            foreach (Type t in this.lstPageClasses)
            {
                if (t.Name == classToFind)
                {
                    return t;
                }
            }
            throw new Exception("Not Found: " + classToFind);
        }

        public void Route(HttpRequestWrapper req, HttpResponseWrapper resp)
        {
            // The page type needs a public constructor taking the request and response wrappers;
            // the three page steps then run in this fixed order.
            HttpPage2 processObj = (HttpPage2)Activator.CreateInstance(GetPage(req.Request_Script), req, resp);
            processObj.Page_Load();
            processObj.Page_PreRender();
            processObj.Page_Render();
        }
    }





}
