/*
 * Tests session keeping, the WebForms page base and the WinForms browser panel. RAM sessions are
 * found again by an id written into a hidden field and sent back as a query parameter, while ASP
 * sessions live in an HttpSessionState built in memory. The page-base test starts a separate Mono
 * process that hosts the example site and drives it over HTTP with one cookie jar. It checks
 * redirect, login, a counted action, a resent form and logout in that order, since each step
 * depends on the session the previous one left. The browser-panel test raises a navigation through
 * reflection and checks the registry value for browser emulation.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using Zenriren.Web;

namespace DokMan.Tests
{
    /// <summary>
    /// Sessions, the WebForms page base in Mono's ASP.NET host, and the WinForms browser panel.
    /// </summary>
    public class WebHostTests
    {
        [Fact]
        public void L20_Ram_Session_Is_Kept_Across_Requests_By_Its_Hidden_Id()
        {
            var hiddenField = new StringBuilder();
            // An empty query carries no session id, so a new session starts; the builder receives
            // the hidden field with the id.
            var first = new SessionServerRam(new HttpRequest("", "http://localhost/a.aspx", ""), hiddenField);
            Assert.True(first.NewSession);
            first.userid = "anna";
            first.filialenid = 7;
            first.KeyValueStore["filter"] = "offen";
            first.ClickCounter++;
            first.Save();
            // The id is read back from the hidden field that Save wrote into the builder.
            string sessionid = Regex.Match(hiddenField.ToString(), "name='sessionid' value='([0-9a-f-]+)'").Groups[1].Value;

            // Sending the id back as a query parameter finds the same session, with every saved
            // field, including the counter at 1.
            var next = new SessionServerRam(new HttpRequest("", "http://localhost/a.aspx", "sessionid=" + sessionid), new StringBuilder());
            Assert.False(next.NewSession);
            Assert.Equal("anna", next.userid);
            Assert.Equal(7, next.filialenid);
            Assert.Equal("offen", next.KeyValueStore["filter"]);
            Assert.Equal(1, next.ClickCounter);
            // The href already has a query, so the session id is appended with '&'.
            Assert.Equal("?seite=2&sessionid=" + sessionid, HtmlTag.AttachSessionToHref("?seite=2", next));
            Assert.Equal("https://example.org/", HtmlTag.AttachSessionToHref("https://example.org/", next));   // not to other sites

            // An unknown id does not fail; it gives a new session with no user.
            var unknown = new SessionServerRam(new HttpRequest("", "http://localhost/a.aspx", "sessionid=" + Guid.NewGuid()), new StringBuilder());
            Assert.True(unknown.NewSession);
            Assert.Null(unknown.userid);
        }

        /// <summary>
        /// Builds a request context and attaches an in-process session container with the given id
        /// and a 20-minute timeout, so SessionServerAsp gets a real HttpSessionState without a web
        /// server.
        /// </summary>
        static HttpSessionState AspNetSession(string id)
        {
            var context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer(id, new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            return context.Session;
        }

        [Fact]
        public void L20_Asp_Session_Is_Kept_In_The_AspNet_Session()
        {
            HttpSessionState session = AspNetSession("s1");
            var first = new SessionServerAsp(session);
            Assert.True(first.NewSession);
            first.userid = "anna";
            first.ClickCounter = 4;
            first.Save();

            // A second object over the same session reads what the first saved, while session s2
            // starts new.
            var next = new SessionServerAsp(session);
            Assert.False(next.NewSession);
            Assert.Equal("anna", next.userid);
            Assert.Equal(4, next.ClickCounter);
            Assert.True(new SessionServerAsp(AspNetSession("s2")).NewSession);
        }

        /// <summary>
        /// The example site (tests/WebFormsSite) with the libraries in its bin folder, served on
        /// loopback by the ASP.NET host stand-in (stubs/AspNetHost). One session: cookies are
        /// kept, redirects not followed.
        /// </summary>
        sealed class AspNetHost : IDisposable
        {
            readonly Process host;
            readonly CookieContainer cookies = new CookieContainer();
            /// <summary>
            /// The port is chosen once per host, so every request goes to the same process.
            /// </summary>
            readonly int port = WebTests.FreePort();

            public AspNetHost()
            {
                string site = TestDir.Create();
                string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebFormsSite");
                foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    // Substring drops the source folder and its separator, keeping each file's
                    // relative path inside the site.
                    string target = Path.Combine(site, file.Substring(source.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                Directory.CreateDirectory(Path.Combine(site, "bin"));
                foreach (string file in new[] { "AspNetHost.exe", "Zenriren.Web.dll", "Zenriren.Basic.dll", "Zenriren.FrData.dll", "log4net.dll", "Newtonsoft.Json.dll", "fastJSON.dll" })
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(site, "bin", file));
                // The host runs under mono with the port and site folder as arguments; its output
                // is redirected.
                host = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(site, "bin", "AspNetHost.exe") + "\" " + port + " \"" + site + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
            }

            public HttpWebResponse Send(string path, string form = null)
            {
                // Retries every 100 ms only while no response arrived, up to 300 tries (about 30
                // s); after that, or when the server answered with an error status, the exception
                // propagates.
                for (int i = 0; ; i++)
                {
                    var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + path);
                    request.CookieContainer = cookies;
                    // Redirects are not followed, so a test can see the 302 status and its
                    // Location header.
                    request.AllowAutoRedirect = false;
                    try
                    {
                        if (form != null)
                        {
                            request.Method = "POST";
                            request.ContentType = "application/x-www-form-urlencoded";
                            byte[] body = Encoding.UTF8.GetBytes(form);
                            using (Stream s = request.GetRequestStream()) s.Write(body, 0, body.Length);
                        }
                        return (HttpWebResponse)request.GetResponse();
                    }
                    catch (WebException e) when (e.Response == null && i < 300)
                    {
                        Thread.Sleep(100);  // the host is still starting
                    }
                }
            }

            public string Page(string path, string form = null)
            {
                using (var response = Send(path, form))
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    // Page requires status 200, so a redirect or an error fails the test there.
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    return reader.ReadToEnd();
                }
            }

            public void Dispose()
            {
                // Kills the host only if it is still running.
                if (!host.HasExited) host.Kill();
            }
        }

        [Fact]
        public void L22_WebForms_Page_Base_Login_Controller_Action_Double_Submit_And_Redirect()
        {
            using (var host = new AspNetHost())
            {
                using (var response = host.Send("/konto/Default.aspx"))
                {
                    // Without a login, the konto folder redirects to "/".
                    Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                    Assert.Equal("/", response.Headers["Location"]);
                }
                Assert.Contains("Für diese Seite ist eine Anmeldung erforderlich.", host.Page("/Default.aspx"));

                // Posting the Login action with a user logs in, and the cookie keeps the session
                // for the next request to konto.
                string page = host.Page("/Default.aspx", "CtlAction=Login&user=anna");
                Assert.Contains("Anmeldung erfolgreich.", page);
                page = host.Page("/konto/Default.aspx");
                Assert.Contains("Angemeldet: anna", page);

                // Reads the process id from the page's hidden field; each form post carries the id
                // of the page it came from.
                Func<string, string> processId = html => Regex.Match(html, "name='CtlProcessId' value='([0-9a-f-]+)'").Groups[1].Value;
                string form = "CtlAction=Count&CtlProcessId=" + processId(page);
                page = host.Page("/konto/Default.aspx", form);
                Assert.Contains("<p id='count'>1</p>", page);
                // Resending the same process id leaves the count at 1 and shows the stored result
                // again.
                page = host.Page("/konto/Default.aspx", form);   // sent twice: not counted again, its result resent
                Assert.Contains("<p id='count'>1</p>", page);
                Assert.Contains("<p id='result'>Gezählt: 1</p>", page);
                Assert.Contains("<a id=\"id_htmlregister_menu_0\" href=", page);
                // A fresh process id taken from the latest page counts again, giving 2.
                Assert.Contains("<p id='count'>2</p>", host.Page("/konto/Default.aspx", "CtlAction=Count&CtlProcessId=" + processId(page)));

                // After logout the start page shows no user, and konto redirects again.
                page = host.Page("/Default.aspx", "CtlAction=Logout");
                Assert.Contains("'Logout' erfolgreich.", page);
                Assert.Contains("Nicht angemeldet", page);
                using (var response = host.Send("/konto/Default.aspx"))
                    Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            }
        }

        [Fact]
        public void L24_Browser_Panel_Go_Links_Reach_The_Link_Action_And_Ie_Emulation_Is_Stored()
        {
            UiThread.Run(() =>
            {
                QueryPara clicked = null;
                // The callback records the parameters of the clicked link and returns an empty
                // page.
                var control = new BrowseUiControl(para => { clicked = para; return new BrowseUiPage(); });
                var page = new BrowseUiPage();
                page.AddLinkBr("Weiter", "seite", "2");
                Assert.Contains("<a href='go:seite=2'>Weiter</a><br/>", page.ToString());

                // Mono's WebBrowser has no engine to load the page here; the navigation that the
                // click on the link starts is raised on the control's browser instead.
                WebBrowser browser = control.Controls.OfType<WebBrowser>().Single();
                var navigating = new WebBrowserNavigatingEventArgs(new Uri("go:seite=2"), "");
                // OnNavigating is protected, so it is invoked through reflection; the control's
                // handler passes seite=2 from the go: link to the callback and cancels the
                // navigation.
                typeof(WebBrowser).GetMethod("OnNavigating", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(browser, new object[] { navigating });
                Assert.Equal("2", clicked["seite"]);
                Assert.True(navigating.Cancel);

                const string emulationKey = "SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION";
                var ie = new BrowseCheckIe("DokMan.Tests.exe");
                // The key is deleted first so that the first check meets a missing key; false
                // means no exception if it is already absent.
                Registry.LocalMachine.DeleteSubKeyTree(emulationKey, false);
                using (var answers = new DialogAnswers())
                {
                    ie.CheckBrowserType();   // no key: the error message, with real line breaks
                    // DialogAnswers records each message shown; the text must contain real line
                    // breaks, not escaped ones.
                    Assert.DoesNotContain("\\r\\n", answers.Asked.Single());
                }
                Registry.LocalMachine.CreateSubKey(emulationKey).Dispose();  // made by IE's setup on Windows
                try
                {
                    using (var answers = new DialogAnswers())
                    {
                        ie.CheckBrowserType();
                        // With the key present, the check writes a value named after the
                        // executable.
                        Assert.NotNull(Registry.LocalMachine.OpenSubKey(emulationKey).GetValue("DokMan.Tests.exe"));
                        ie.SetIeEmluation(11000);
                        Assert.Contains(": Die Internetbrowsereinstellungen wurden erfolgreich gesetzt.", answers.Asked);
                    }
                    Assert.Equal(11000, ie.GetIeEmluation());
                }
                finally
                {
                    // Removes the value even when an assertion fails, so later runs start without
                    // it; false means no exception if it is missing.
                    Registry.LocalMachine.OpenSubKey(emulationKey, true).DeleteValue("DokMan.Tests.exe", false);
                }
            });
        }
    }
}
