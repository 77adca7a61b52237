/*
 * Exercises the web layer end to end. The router finds the page class by its name, and an HTTP
 * server serves it together with static files and a multipart upload. Further tests cover the
 * HTML, form and grid builders, port reservation through netsh found on PATH, and a raw TCP echo
 * server. Every server gets a random free port from FreePort and is stopped in a finally block, so
 * a failed assertion does not leave its port bound. StubPath changes process-wide environment
 * variables, and the culture test swaps the thread culture and restores it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using Zenriren.Basic;
using Zenriren.FrData;
using Zenriren.Web;
using Zenriren.Web.JqxGrid;

namespace DokMan.Tests
{
    /// <summary>
    /// A page the router finds by its name: /hallo.aspx.
    /// </summary>
    public class hallo_aspx : HttpPage2
    {
        public hallo_aspx(HttpRequestWrapper req, HttpResponseWrapper resp) : base(req, resp) { }

        /// <summary>
        /// Sets the master template first, then appends to the headline. For ?name=Welt the test
        /// expects the headline to read "Hallo Welt".
        /// </summary>
        public override void Page_Load()
        {
            master.MasterFileName = "/_styles/hallo.html";
            headline.Text += "Hallo " + PvQv<string>("name");
            // Files is checked for null before looping. Each upload is appended as its file name
            // plus its bytes decoded as UTF-8, which the upload assertion reads back as "Datei
            // scan.pdf: %PDF-Inhalt".
            if (RequestWrapper.Files != null)
            {
                foreach (UploadFile f in RequestWrapper.Files)
                    content.Text += "Datei " + f.FileName + ": " + Encoding.UTF8.GetString(f.Content);
            }
        }
    }

    public class WebTests
    {
        /// <summary>
        /// Shared and static, so calls to FreePort made close together draw from one sequence
        /// instead of reseeding.
        /// </summary>
        static readonly Random random = new Random();

        /// <summary>
        /// A free port in the range the settings accept (80 to 32000).
        /// </summary>
        internal static int FreePort()
        {
            // Picks ports in 10000..31999, since the upper bound of Next is exclusive. A port
            // counts as free if a listener on all interfaces can start on it; otherwise the
            // SocketException is swallowed and another port is tried.
            while (true)
            {
                int port = random.Next(10000, 32000);
                try
                {
                    var l = new TcpListener(IPAddress.Any, port);
                    l.Start();
                    l.Stop();
                    return port;
                }
                catch (SocketException) { }
            }
        }

        [Fact]
        public void L18_HttpSrv2_Serves_Pages_Files_And_Uploads()
        {
            // The created directory is the web root. The _styles files give one static file and
            // the master template the page names.
            string www = TestDir.Create();
            Directory.CreateDirectory(Path.Combine(www, "_styles"));
            File.WriteAllText(Path.Combine(www, "_styles", "a.css"), "body { color: red; }");
            File.WriteAllText(Path.Combine(www, "_styles", "hallo.html"),
                "<html><head><style>.leer{}</style></head><body><div id='headline'>{headline}</div>{content}</body></html>");
            var loader = new HttpContentLoader(www);
            var router = new HttpProcRouter(typeof(WebTests).Assembly, "aspx");
            loader.processRequestProc = router.Route;
            var srv = new HttpSrv2() { port = FreePort() };
            srv.Start(loader);
            try
            {
                var http = new HttpClient() { BaseAddress = new Uri(srv.UrlLocalHost) };
                string page = http.GetStringAsync("/hallo.aspx?name=Welt").Result;
                Assert.Contains("<div id='headline'>Hallo Welt</div>", page);   // replaced past the empty {}
                Assert.Matches("<hr size=1/>.*</body></html>$", page.Replace("\n", ""));   // debug footer inside the body
                Assert.Equal("body { color: red; }", http.GetStringAsync("/_styles/a.css").Result);
                // A missing static file is expected to give 404, while an unknown .aspx page is
                // expected to give 500.
                Assert.Equal(HttpStatusCode.NotFound, http.GetAsync("/fehlt.css").Result.StatusCode);
                Assert.Equal(HttpStatusCode.InternalServerError, http.GetAsync("/fehlt.aspx").Result.StatusCode);

                // the body as a browser's drop zone sends it
                string boundary = "----WebKitFormBoundaryL18";
                var form = new StringContent("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"scan.pdf\"\r\n"
                    + "Content-Type: application/pdf\r\n\r\n%PDF-Inhalt\r\n--" + boundary + "--\r\n");
                // StringContent sets a text/plain content type. It is removed and replaced
                // unvalidated so the multipart header carries the exact boundary used in the body.
                form.Headers.Remove("Content-Type");
                form.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
                // Without this the client may send Expect: 100-continue and wait before sending
                // the body.
                http.DefaultRequestHeaders.ExpectContinue = false;
                string uploaded = http.PostAsync("/hallo.aspx", form).Result.Content.ReadAsStringAsync().Result;
                Assert.Contains("Datei scan.pdf: %PDF-Inhalt", uploaded);
            }
            finally
            {
                srv.Stop();
            }

            // Renders the master's own template without a running server. The flashinfo value must
            // appear in the output.
            var master = new HttpPageMaster(new HttpRequestWrapper());   // the built-in template
            Assert.Contains("Gespeichert.", master.Render(master.Get_HtmlTemplate(), new Dictionary<string, string>() { { "flashinfo", "Gespeichert." } }));

            var secured = new HttpSrv2() { port = FreePort(), AuthScheme = HttpSrvAuthScheme.Basic };   // not the Rn server
            secured.Start(loader);
            try
            {
                // The request sends no credentials, so Basic authentication must refuse it with
                // 401 even for a static file.
                Assert.Equal(HttpStatusCode.Unauthorized, new HttpClient().GetAsync(secured.UrlLocalHost + "/_styles/a.css").Result.StatusCode);
            }
            finally
            {
                secured.Stop();
            }
            // Loading page classes from an assembly that contains interfaces must still yield a
            // list.
            Assert.NotNull(new HttpProcRouter(typeof(IHtmlTag).Assembly).lstPageClasses);   // an assembly with interfaces

            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as decimal separator. Expecting "1.5" to parse as 1.5 checks that
            // GetDouble does not follow the thread culture.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var query = new HtmlDictionary(new System.Collections.Specialized.NameValueCollection() { { "betrag", "1.5" }, { "leer", "" }, { "wahl", "a|b" } });
                Assert.Equal(1.5, query.GetDouble("betrag", 0));
                // Round trip through JoinAsKeyValue. Key order, the empty value and the pipe
                // inside a value must all survive.
                var back = new HtmlDictionary(query.JoinAsKeyValue());
                Assert.Equal(new[] { "betrag", "leer", "wahl" }, back.Collection.AllKeys);
                Assert.Equal("a|b", back.GetString("wahl"));
                Assert.Equal("application/pdf", string.Format("{0}", HttpMime.Get_Mime("pdf")));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void L19_Html_And_Wc_Toolkit()
        {
            // Creator_Finalize closes the column definition before New_Row is used. kundenid is
            // never set on the row.
            var ts = new FrDb().New_Tabstruc("kunden");
            ts.Creator_AddColumn(new FrColumn("kundenid", typeof(Guid)) { IsPrimary = true });
            ts.Creator_AddColumn(new FrColumn("name", 100));
            ts.Creator_AddColumn(new FrColumn("notiz", 1000));
            ts.Creator_Finalize();
            FrRow row = ts.New_Row();
            // An ampersand and tags are stored so the assertions below can check HTML escaping in
            // inputs and textareas.
            row["name"] = "Meier & Co";
            row["notiz"] = "<b>fett</b>";

            var data = new WcData(row);
            var matrix = new WcMatrix();
            matrix.Add(0, 0, data.GetControl("name", "Name"));
            // The third argument makes the test expect a textarea, whose content is escaped as
            // &lt;b&gt;.
            matrix.Add(1, 0, data.GetControl("notiz", "Notiz", true));
            matrix.Add(2, 0, "Suche:", "<input id='s'/>");
            string html = matrix.ToString();
            Assert.Contains("<label for='wc_kunden_name'>Name</label>", html);
            Assert.Contains("Meier &amp; Co", html);
            Assert.Contains("<textarea", html);
            Assert.Contains("&lt;b&gt;fett&lt;/b&gt;</textarea>", html);
            Assert.Contains("<label>Suche:</label>", html);
            // The hidden primary-key field takes its id from the table name "kunden".
            Assert.Contains("id=\"wc_kunden\"", data.GetRowPrimaryKeyHidden().Get());
            string content = "";
            data.Add_RowPrimaryKeyHidden(ref content);
            Assert.Contains("id=\"wc_kunden\"", content);
            Assert.Equal("<p>x</p>", string.Format("{0}", new ContentBuilder("<p>x</p>")));
            Assert.Contains("Value=\"0\"", new WcControlYesNo("aktiv", null).RenderTag().Get());

            // With two columns each field uses a label cell and an input cell. That is why the
            // full-width row below is expected with colspan="4".
            var form = new HtmlForm() { columns = 2 };
            form.AddField(form.NewField("Name", "name", "Meier", HtmlForm.Field.Typ.text));
            form.AddField(form.NewField("Ort", "ort", "Bonn", HtmlForm.Field.Typ.text));
            form.AddField(form.NewField("Aktiv", "aktiv", "1", HtmlForm.Field.Typ.yesno));
            form.AddField_FullRow(form.NewField("Notiz", "notiz", "", HtmlForm.Field.Typ.textarea));
            string formHtml = form.Get();
            // the half-filled row is padded and closed before the full row
            Assert.Matches("&nbsp;</td></tr>\\s*<tr class=\"R0\" >\\s*<td class=\"WebForm\" colspan=\"4\" >Notiz:", formHtml);
            Assert.Contains("Value=\"0\" name=\"aktiv\" class=\"WebForm inputc2\" id=\"aktiv_0\"", formHtml);
            // A read-only select field must still render its value.
            Assert.Contains("Value=\"DE\"", new HtmlForm.Field("Land", "land", "DE", HtmlForm.Field.Typ.select) { ReadOnly = true }.Get());

            var tab = new HtmlTable();
            var head = new HtmlTable.Row(HtmlTable.RowType.Headline);
            head.Add("Datum", "Benutzer");
            tab.AddRow(head);
            tab.AddRow(new[] { "01.02.2024", "Anna" });
            string table = tab.Get();
            Assert.Contains("Benutzer", table);
            Assert.Contains("Anna", table);

            // The grid carries the row as a dictionary. In the JSON kundenid is null and the
            // ampersand stays unescaped, unlike in HTML.
            var grid = new JqxGridData() { gridname = "jqxgrid1", griddata = new List<Dictionary<string, object>>() { row.ToDict() } };
            grid.AddDataFields("name");
            grid.AddColumn("Name", "name", 200);
            grid.SetOk();
            string json = Func.ToJson(grid);
            Assert.Contains("\"rescode\":\"OK\"", json);
            Assert.Contains("\"selectionmode\":\"none\"", json);
            Assert.Contains("\"griddata\":[{\"kundenid\":null,\"name\":\"Meier & Co\"", json);
            Assert.Contains("\"text\":\"Name\"", json);
        }

        [Fact]
        public void L21_NethShHttp_Reserves_Ports_Through_Netsh()
        {
            // Must run before any NethShHttp call so netsh is resolved from the prepended
            // directory and writes to a fresh file.
            StubPath.Use();
            var acl = new NethShHttp(FreePort());
            // The second argument is a user name. The reservation for that user must exist on its
            // own port.
            var office = new NethShHttp(FreePort(), "buchhaltung");
            Assert.True(office.PortAdd());
            Assert.True(office.PortExists());
            Assert.True(acl.PortFree());
            Assert.True(acl.PortAdd());
            Assert.True(acl.PortExists());
            Assert.False(acl.PortFree());
            // Adding an already reserved port fails, and deleting it a second time fails as well.
            Assert.False(acl.PortAdd());
            // The same port queried for a different user is not reported as existing.
            Assert.False(new NethShHttp(acl.Port, "Administrator").PortExists());
            Assert.True(acl.PortDel());
            Assert.True(acl.PortFree());
            Assert.False(acl.PortDel());
            // Port 135 is expected to be reported as reserved without any netsh call on it.
            Assert.True(NethShHttp.IsReservedPort(135));
        }

        [Fact]
        public void L23_TcpSrv_Answers_On_Loopback()
        {
            int port = FreePort();
            // The handler replies with the whole request text and closes the socket. Closing ends
            // the stream, so the client's ReadToEnd returns.
            var srv = new TcpSrv(req => { req.ResponseSend("Echo: " + req.Request_RawString); req.socket.Close(); }, port);
            srv.Start();
            try
            {
                using (var client = new TcpClient("127.0.0.1", port))
                {
                    var stream = client.GetStream();
                    byte[] ping = Encoding.UTF8.GetBytes("ping");
                    stream.Write(ping, 0, ping.Length);
                    var reader = new StreamReader(stream);
                    Assert.Equal("Echo: ping", reader.ReadToEnd());
                }
                using (var client = new TcpClient("127.0.0.1", port))
                {
                    // 3000 bytes make the server assemble the request from several reads before
                    // replying.
                    string request = new string('x', 3000);   // longer than one read
                    client.GetStream().Write(Encoding.UTF8.GetBytes(request), 0, request.Length);
                    Assert.Equal("Echo: " + request, new StreamReader(client.GetStream()).ReadToEnd());
                }
                using (var silent = new TcpClient("127.0.0.1", port))   // connects, sends nothing: closed
                {
                    // A read timeout makes a missing close fail the test instead of hanging it. A
                    // read of 0 bytes means the server closed the connection.
                    silent.ReceiveTimeout = 5000;
                    Assert.Equal(0, silent.GetStream().Read(new byte[1], 0, 1));
                }
            }
            finally
            {
                srv.Stop();
            }
            // The same port is reused after Stop, so a stopped server must release its listener.
            srv.Start();   // listens again after Stop
            try
            {
                using (var client = new TcpClient("127.0.0.1", port))
                {
                    client.GetStream().Write(Encoding.UTF8.GetBytes("pong"), 0, 4);
                    Assert.Equal("Echo: pong", new StreamReader(client.GetStream()).ReadToEnd());
                }
            }
            finally
            {
                srv.Stop();
            }
        }
    }

    /// <summary>
    /// Puts stubs/bin (the netsh and cmd stand-ins) first on PATH and gives netsh its own store.
    /// </summary>
    static class StubPath
    {
        public static void Use()
        {
            // Goes four directory levels up from the test binaries to stubs/bin.
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "bin"));
            string path = Environment.GetEnvironmentVariable("PATH");
            // Prepends only once, so repeated calls across tests do not keep growing PATH.
            if (!path.StartsWith(stubs)) Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + path);
            // Each call points netsh at a file in a new test directory, so reservations from
            // earlier tests are not seen.
            Environment.SetEnvironmentVariable("NETSH_URLACL_FILE", Path.Combine(TestDir.Create(), "urlacl"));
        }
    }
}
