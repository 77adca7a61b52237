/*
 * Drives the DokMan program end to end. Tests start it from fresh settings on a message-loop
 * thread through UiThread.Run, while DialogAnswers clicks through the folder, database and
 * settings prompts it raises and records their titles and texts. The started web server is then
 * checked over HTTP. The settings file on disk is read in the constructor and restored in Dispose,
 * so the machine's configuration is left as it was found. The tray tests instead compile a small
 * program against DokMan.exe with mcs, run it under mono, and read its exit code, its printed
 * dialog texts and the opened.txt written by shell scripts named like browser commands; the update
 * test also plays the update server behind a CONNECT proxy on a loopback port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zenriren.Basic;
using Zenriren.DokMan;
using Zenriren.FrData;
using Zenriren.Project;
using Zenriren.Project.DokWeb;
using Zenriren.Web;

namespace DokMan.Tests
{
    /// <summary>
    /// Answers the program's message boxes and settings dialog as a user would: a timer on the
    /// calling thread clicks Yes/OK (and may first change the settings). Records what was asked.
    /// </summary>
    sealed class DialogAnswers : IDisposable
    {
        /// <summary>
        /// Titles of settings dialogs, and "title: text" for message boxes, in the order they were
        /// answered; the third-time rule below counts repeats of the last entry in this list.
        /// </summary>
        public readonly List<string> Asked = new List<string>();
        /// <summary>
        /// A WinForms timer ticks on the thread that created it, so this object must be constructed
        /// on the thread whose dialogs it answers; a modal dialog's own message loop keeps
        /// dispatching the ticks while the dialog is open.
        /// </summary>
        readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer() { Interval = 100 };
        /// <summary>
        /// Optional hook that edits the ConfigProject shown in a settings dialog's PropertyGrid
        /// before OK is clicked; null leaves the settings as the dialog shows them.
        /// </summary>
        readonly Action<ConfigProject> editSettings;

        public DialogAnswers(Action<ConfigProject> editSettings = null)
        {
            this.editSettings = editSettings;
            // Answering starts at construction, so the object has to exist before the call that
            // shows the dialogs.
            timer.Tick += (s, e) => Answer();
            timer.Start();
        }

        /// <summary>
        /// A settings dialog is recognised by a PropertyGrid among the form's top-level controls, a
        /// message box by a type name containing "MessageBox"; any other form is skipped. For a
        /// message box the private field msgbox_text is read by reflection, and if that field is
        /// missing only the title and ": " are recorded.
        /// </summary>
        void Answer()
        {
            // The list is copied with ToList because clicking a button closes the form, which
            // changes Application.OpenForms during the loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !f.IsDisposed).ToList())
            {
                var grid = form.Controls.OfType<PropertyGrid>().FirstOrDefault();
                if (grid != null)
                {
                    Asked.Add(form.Text);
                    // SelectedObject is cast to ConfigProject, so a property-grid dialog showing
                    // another type would throw here.
                    if (editSettings != null) editSettings((ConfigProject)grid.SelectedObject);
                }
                else if (form.GetType().Name.Contains("MessageBox"))
                {
                    var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    Asked.Add(form.Text + ": " + (text == null ? "" : text.GetValue(form)));
                }
                else continue;
                // a question asked for the third time is declined, so a failing start ends
                if (Asked.Count(a => a == Asked.Last()) >= 3 && form.CancelButton != null) form.CancelButton.PerformClick();
                else form.AcceptButton.PerformClick();
            }
        }

        /// <summary>
        /// Keeps answering while waiting for a condition that another thread fulfils.
        /// </summary>
        public bool WaitFor(Func<bool> done, int seconds)
        {
            // Polls every 50 ms until the deadline, pumping messages with Application.DoEvents so
            // the answering timer keeps firing on this thread. Returns true as soon as done()
            // holds and false on timeout; done is only checked after a pump, so even an already
            // true condition costs one DoEvents.
            for (DateTime until = DateTime.Now.AddSeconds(seconds); DateTime.Now < until; Thread.Sleep(50))
            {
                Application.DoEvents();
                if (done()) return true;
            }
            return false;
        }

        public void Dispose()
        {
            // The timer belongs to the UI thread, so it is stopped and disposed there through
            // UiThread.Run rather than on whichever thread disposes this object.
            UiThread.Run(() =>
            {
                timer.Stop();
                timer.Dispose();
            });
        }
    }

    /// <summary>
    /// The program's windows live on one thread with a message loop, as in the tray program; the
    /// tests run their steps there.
    /// </summary>
    static class UiThread
    {
        /// <summary>
        /// Created by the first Invoker call and reused by every later Run; its window handle is
        /// what ties Invoke to the loop thread.
        /// </summary>
        static Control invoker;

        /// <summary>
        /// Starts a background STA thread that creates a control, signals the event and then runs
        /// Application.Run, a message loop without a main form that lasts as long as the process.
        /// The caller blocks on the event, so the control exists before it is returned.
        /// </summary>
        static Control Invoker()
        {
            if (invoker != null) return invoker;
            var ready = new ManualResetEvent(false);
            Control created = null;
            var thread = new Thread(() =>
            {
                created = new Control();
                // CreateControl forces the window handle; Invoke needs one to post to the loop
                // thread.
                created.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            // STA is required for WinForms controls and for dialogs such as the property grid.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            return invoker = created;
        }

        /// <summary>
        /// Runs steps synchronously on the loop thread. An exception thrown there is caught and
        /// rethrown on the caller through ExceptionDispatchInfo, which keeps its original stack
        /// trace, so xUnit reports a failed assertion inside the steps as a failure of the test.
        /// </summary>
        public static void Run(Action steps)
        {
            Exception failed = null;
            Invoker().Invoke((MethodInvoker)(() =>
            {
                try { steps(); }
                catch (Exception ex) { failed = ex; }
            }));
            if (failed != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failed).Throw();
        }
    }

    /// <summary>
    /// The program started from its settings, as Starter.Init does after loading them, in the
    /// German culture of its users. The settings file of this machine is kept and put back
    /// afterwards.
    /// </summary>
    public partial class DokManTests : IDisposable
    {
        /// <summary>
        /// Path of the program's settings file, which the program writes when it saves its settings
        /// during a test (D1 and D2 read it back).
        /// </summary>
        readonly string settingsFile = ConfigProject.Get_FileName();
        readonly string savedSettings;

        public DokManTests()
        {
            // Null records that no file existed, so Dispose deletes whatever the tests wrote
            // instead of restoring it.
            savedSettings = File.Exists(settingsFile) ? File.ReadAllText(settingsFile) : null;
            // The expected page and dialog texts are German, e.g. "Neues Directory" and "Nicht
            // lizenziert"; the default culture also applies to threads in the application domain
            // that set no culture of their own, such as the UI loop thread.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("de-DE");
            StubPath.Use();
            // Lets FrDbmsManager find its database drivers before the program opens its SQLite
            // databases.
            FrDbmsManager.Rn.CheckDlls();
        }

        public void Dispose()
        {
            // Runs on the UI thread, like the test steps that caused the file to be written.
            UiThread.Run(() =>
            {
                if (savedSettings != null) File.WriteAllText(settingsFile, savedSettings);
                else if (File.Exists(settingsFile)) File.Delete(settingsFile);
            });
        }

        static ConfigProject NewSettings()
        {
            // Each call uses a new test folder, so none of the three folders exists yet and the
            // program asks to create each of them and its database. A free port avoids clashing
            // with a server still bound from another test, and no authentication means requests
            // come in as the logon that Visitor registers.
            string root = TestDir.Create();
            return new ConfigProject()
            {
                InboxDir = Path.Combine(root, "InboxDir"),
                DoksDir = Path.Combine(root, "DoksDir"),
                DatabaseDir = Path.Combine(root, "DatabaseDir"),
                WebServerPort = WebTests.FreePort(),
                Authentifizierung = DokAuthScheme.Keine,
            };
        }

        /// <summary>
        /// Starts the program with fresh settings while DialogAnswers says Yes/OK to each question,
        /// fails the test if the start reports errors, and optionally copies the recorded questions
        /// into asked. Must be called on the UI thread, since the answering timer and the dialogs
        /// share it; with visitor true the request user is registered, which the page tests need.
        /// </summary>
        internal static ConfigProject Start(List<string> asked = null, bool visitor = true)
        {
            ConfigProject cfg = NewSettings();
            using (var answers = new DialogAnswers())
            {
                // The second argument false skips the settings dialog that D2 opens by passing
                // true.
                MethodResult r = Rn.StartWithConfig(cfg, false);
                Assert.False(r.Errors, r.Message);
                if (asked != null) asked.AddRange(answers.Asked);
            }
            if (visitor) Visitor();
            return cfg;
        }

        /// <summary>
        /// The logon of every request here (no Windows login under Mono). The pages register a new
        /// logon only while the licence allows new users (AU), which it never does here, so it is
        /// registered as they do behind that gate: a non-admin user named after the logon.
        /// </summary>
        static Guid Visitor()
        {
            // Get_ByLogon gives a new, unsaved row when no user has this logon, which IsNewRow
            // reports; if the current database already has the user, it is only read.
            FrRow user = DB.Rn.user.Get_ByLogon("Unknown");
            if (user.IsNewRow)
            {
                user["userid"] = Guid.NewGuid();
                user["domainlogon"] = "Unknown";
                user["name"] = "Unknown";
                user["isadmin"] = 0;
                DB.Rn.Db.QueryBuilder.Insert(user).Exe_NonQuery();
                // The user cache is reloaded so that lookups by logon through the cache find the
                // inserted row.
                DB.Rn.user.cache.Reload_Cache();
                RM.Rn.ReInitalize();
            }
            return user.Get<Guid>("userid");
        }

        static string Get(int port, string path)
        {
            // UTF-8 decoding keeps the German page texts intact; an error status or a refused
            // connection throws WebException, which D2 relies on for the old port.
            using (var client = new WebClient() { Encoding = Encoding.UTF8 })
            {
                return client.DownloadString("http://127.0.0.1:" + port + path);
            }
        }

        [Fact]
        public void D1_First_Start_Creates_Folders_Db_And_Serves_The_Start_Page()
        {
            UiThread.Run(() =>
            {
                var asked = new List<string>();
                ConfigProject cfg = Start(asked);
                // One "Neues Directory" question for each configured folder: InboxDir, DoksDir and
                // DatabaseDir.
                Assert.Equal(3, asked.Count(a => a.StartsWith("Neues Directory")));
                Assert.Contains(asked, a => a.StartsWith("Neue Datenbank"));
                Assert.True(Directory.Exists(cfg.InboxDir));

                string page = Get(cfg.WebServerPort, "/");
                Assert.Contains("<h5>Dokumente</h5>", page);
                Assert.Contains("/_scripts/jquery-1.8.3.js", page);
                Assert.Contains("jQuery JavaScript Library v1.8.3", Get(cfg.WebServerPort, "/_scripts/jquery-1.8.3.js"));
                // A new database starts with four folders, one of them named Eingangsrechnungen.
                Assert.Equal(4, DB.Rn.cat.Get_Count());
                Assert.Equal("Eingangsrechnungen", DB.Rn.cat.cache.Get_ByFldValFirst("name", "Eingangsrechnungen").Get<string>("name"));
                // The start also saved the settings: loading them from disk gives back the test's
                // port.
                Assert.Equal(cfg.WebServerPort, ConfigProject.Load(out MethodResult loaded).WebServerPort);
                Assert.True(DelayedCallMan.Rn.Contains("DbBackup"));
                Assert.True(new NethShHttp(cfg.WebServerPort).PortExists());
            });
        }

        [Fact]
        public void D2_Settings_Dialog_Moves_The_Server_To_Another_Port()
        {
            UiThread.Run(() =>
            {
                ConfigProject cfg = Start();
                int newPort = WebTests.FreePort();
                // The settings dialog is answered after its port is changed, so restarting with
                // the dialog moves the server from cfg's port to newPort.
                using (var answers = new DialogAnswers(c => c.WebServerPort = newPort))
                {
                    // Rn.cfgProj is the configuration the program runs with after Start; true
                    // makes the start show the settings dialog first.
                    Assert.False(Rn.StartWithConfig(Rn.cfgProj, true).Errors);
                    Assert.Contains("DokMan - Einstellungen", answers.Asked);
                }
                Assert.Contains("<h5>Dokumente</h5>", Get(newPort, "/index.aspx"));
                // The old port no longer accepts requests.
                Assert.Throws<WebException>(() => Get(cfg.WebServerPort, "/"));
                Assert.Equal(newPort, ConfigProject.Load(out MethodResult loaded).WebServerPort);
                Assert.False(new NethShHttp(cfg.WebServerPort).PortExists());
            });
        }

        [Fact]
        public void D21_Info_Page_Shows_Versions_Folders_Counts_And_Licence()
        {
            UiThread.Run(() =>
            {
                ConfigProject cfg = Start();
                string info = Get(cfg.WebServerPort, "/info.aspx");
                Assert.Contains(cfg.DoksDir, info);
                Assert.Contains("4 Ordner", info);
                // The version of the assembly that holds Rn.
                Assert.Contains(new VersionBase(typeof(Rn)).Version, info);
                Assert.Contains("Lizenz-Status", info);
                Assert.Contains("Nicht lizenziert", info);
                // only the page's Action_ methods are actions
                Assert.DoesNotContain("jqx-all.js", Post(cfg, "/info.aspx", "PageAction", "Add_JsWidgetHeader_Grid"));
            });
        }

        [Fact]
        public void D23_Content_From_Folder_And_Content_Db_Rebuilt_From_A_Folder()
        {
            UiThread.Run(() =>
            {
                ConfigProject cfg = Start();
                // A content folder with one stylesheet and one four-byte image, served from disk
                // first and then loaded into a content database.
                string www = TestDir.Create();
                Directory.CreateDirectory(Path.Combine(www, "_styles"));
                Directory.CreateDirectory(Path.Combine(www, "_images"));
                File.WriteAllText(Path.Combine(www, "_styles", "styles.css"), "body { color: green; }");
                File.WriteAllBytes(Path.Combine(www, "_images", "x.png"), new byte[] { 137, 80, 78, 71 });

                cfg.WwwDir = www;
                cfg.HttpContentFromDir = true;
                MyWeb.loaderFile = null;
                Assert.False(Rn.PublishConfigAndStartWebsrv(cfg).Errors);
                Assert.Equal("body { color: green; }", Get(cfg.WebServerPort, "/_styles/styles.css"));
                // A file outside the content folder; the requests below must not reach it.
                string secret = Path.Combine(TestDir.Create(), "geheim.txt");
                File.WriteAllText(secret, "geheim");
                foreach (string path in new[] { "/../geheim.txt", "/" + secret })   // a parent folder, a doubled slash
                {
                    // A raw socket sends the path exactly as written, since Uri would remove a
                    // ".." segment before a client library sends it.
                    using (var client = new System.Net.Sockets.TcpClient("127.0.0.1", cfg.WebServerPort))
                    {
                        byte[] request = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                        client.GetStream().Write(request, 0, request.Length);
                        // The 5-second receive timeout makes ReadLine throw instead of hanging if
                        // the server never answers.
                        client.ReceiveTimeout = 5000;
                        Assert.StartsWith("HTTP/1.1 500", new StreamReader(client.GetStream()).ReadLine());   // answered, not left waiting
                    }
                }

                // The content database configuration is swapped for a new SQLite file beside the
                // folder and put back in finally, so later tests use the original one.
                ConfigFrDb contentDb = DbWeb.Rn.DbCfg;
                try
                {
                    DbWeb.Rn.DbCfg = FrDbmsManager.Rn.Get_ConfigNew(FrDbTypeEnum.Sqlite);
                    DbWeb.Rn.DbCfg.Database = Path.Combine(www, "..", "Content-neu.db");
                    // Loads each file under the configured WwwDir into the scripts table, keyed by
                    // its path from the folder root with forward slashes; text is kept as text and
                    // the image's bytes as their base64 text.
                    DbWeb.Rn.Refresh_Scripts();
                    FrTable scripts = DbWeb.Rn.Db.Get_Table("scripts");
                    Assert.Equal(2, scripts.Get_Count());
                    Assert.Equal("body { color: green; }", scripts.Get_Key("/_styles/styles.css").Get<string>("content"));
                    Assert.Equal("iVBORw==", scripts.Get_Key("/_images/x.png").Get<string>("content"));

                    Assert.Equal("", MyPath.GetRelativePath(www, www));
                    // A name that occurs only in the folder's path and in no script key changes
                    // nothing, and null refreshes all scripts; both leave the two rows.
                    DbWeb.Rn.Refresh_Script("dokman-tests");   // in the folder's path, in no script name
                    DbWeb.Rn.Refresh_Script(null);   // every script
                    Assert.Equal(2, scripts.Get_Count());
                    // With a missing folder, Refresh_Scripts throws DirectoryNotFoundException and
                    // keeps the scripts already loaded.
                    Rn.cfgProj.WwwDir = Path.Combine(www, "fehlt");
                    Assert.Throws<DirectoryNotFoundException>(() => DbWeb.Rn.Refresh_Scripts());
                    Assert.Equal(2, scripts.Get_Count());   // the content stays
                }
                finally
                {
                    DbWeb.Rn.DbCfg = contentDb;
                }
            });
        }

        /// <summary>
        /// The tray program in a process of its own: builds DokMan's Starter (tray icon and menu),
        /// clicks one menu item, answers the questions that follow with Yes/OK and prints them,
        /// and keeps its windows going for a while. It ends with 3 unless the program ended it.
        /// </summary>
        const string TraySource = @"
using System; using System.Linq; using System.Net; using System.Reflection; using System.Windows.Forms;
static class Tray {
    [STAThread] static int Main(string[] args) {
        if (args.Length > 1) WebRequest.DefaultWebProxy = new WebProxy(args[1]);
        var starter = new Zenriren.DokMan.Starter();
        var timer = new Timer() { Interval = 100 };
        timer.Tick += (s, e) => {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().Name.Contains(""MessageBox"")).ToList()) {
                Console.WriteLine(f.Text + "": "" + f.GetType().GetField(""msgbox_text"", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                f.AcceptButton.PerformClick();
            }
        };
        timer.Start();
        var icon = (NotifyIcon)typeof(Zenriren.DokMan.Starter).GetField(""trayIcon"", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(starter);
        icon.ContextMenu.MenuItems.Cast<MenuItem>().Single(m => m.Text == args[0]).PerformClick();
        for (DateTime until = DateTime.Now.AddSeconds(10); DateTime.Now < until; System.Threading.Thread.Sleep(50)) Application.DoEvents();
        return 3;
    }
}";

        /// <summary>
        /// Runs the tray program, clicks the menu item; returns its exit code and output. PATH
        /// starts with a folder of browser stand-ins that record the url they get in opened.txt.
        /// </summary>
        static int Tray(string menuItem, string proxy, out string output, out string dir, string configHome = null)
        {
            // Writes the tray source and two shell scripts named xdg-open and chrome.exe into a
            // new folder, compiles with mcs against DokMan.exe from the test's base directory, and
            // runs the result under mono with that directory as MONO_PATH so DokMan.exe and its
            // libraries resolve. Run puts the folder first on PATH, so when the program launches a
            // browser it finds these scripts, which append the command and url to opened.txt.
            dir = TestDir.Create();
            string program = AppDomain.CurrentDomain.BaseDirectory;
            File.WriteAllText(Path.Combine(dir, "tray.cs"), TraySource);
            foreach (string name in new[] { "xdg-open", "chrome.exe" })
            {
                // Each script echoes its own name followed by its arguments; ">>" appends, so two
                // launches in one run would leave two lines.
                File.WriteAllText(Path.Combine(dir, name), "#!/bin/sh\necho \"" + name + " $*\" >> '" + Path.Combine(dir, "opened.txt") + "'\n");
            }
            // The scripts must be executable before the program can start them.
            Run("chmod", "+x xdg-open chrome.exe", dir, null);
            Assert.Equal(0, Run("mcs", "-out:tray.exe -r:\"" + Path.Combine(program, "DokMan.exe") + "\" -r:System.Windows.Forms.dll tray.cs", dir, null));
            // The proxy argument is empty in most tests; the tray program only sets a proxy when
            // it receives a second argument.
            return Run("mono", "tray.exe \"" + menuItem + "\" " + proxy, dir, program, out output, configHome);
        }

        static int Run(string program, string args, string dir, string monoPath)
        {
            string output;
            return Run(program, args, dir, monoPath, out output);
        }

        static int Run(string program, string args, string dir, string monoPath, out string output, string configHome = null)
        {
            // Starts without the shell so that standard output can be redirected.
            var psi = new ProcessStartInfo(program, args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true };
            // The folder comes first on PATH, so scripts written there win over system commands
            // with the same name.
            psi.EnvironmentVariables["PATH"] = dir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            if (monoPath != null) psi.EnvironmentVariables["MONO_PATH"] = monoPath;
            if (configHome != null) psi.EnvironmentVariables["XDG_CONFIG_HOME"] = configHome;   // the user's Mono certificate store
            using (Process p = Process.Start(psi))
            {
                // Output is read to the end before WaitForExit, so a full output pipe cannot block
                // the child while the test waits for it.
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        [Fact]
        public void D4_Tray_Opens_The_Web_Ui()
        {
            string output, dir;
            // The url the tray opens is built from the machine name and port 5050.
            string url = "http://" + Environment.MachineName + ":5050";
            // Exit code 3 means the program was still running when the tray program's 10-second
            // loop ended.
            Assert.Equal(3, Tray("Browse DokMan Default", "", out output, out dir));
            Assert.Equal("xdg-open " + url, File.ReadAllText(Path.Combine(dir, "opened.txt")).Trim());
            Assert.Equal(3, Tray("Browse DokMan Chrome", "", out output, out dir));
            Assert.Equal("chrome.exe " + url, File.ReadAllText(Path.Combine(dir, "opened.txt")).Trim());
        }

        [Fact]
        public void D6_Tray_Quits_The_Program()
        {
            string output, dir;
            // Exit code 0 instead of 3 shows that the menu item ended the process before the loop
            // finished.
            Assert.Equal(0, Tray("Beenden", "", out output, out dir));
        }

        [Fact]
        public void D5_Tray_Installs_The_Update_The_Feed_Lists()
        {
            // the update server: this machine, reached as the feed's host through a proxy setting
            // that tunnels (CONNECT) to TLS with a certificate for that host, which the tray's
            // certificate store trusts
            string certs = TestDir.Create();
            // A self-signed certificate for the feed's host, valid for two days.
            Assert.Equal(0, Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=updates.vendor.example"
                + " -addext subjectAltName=DNS:updates.vendor.example -keyout key.pem -out cert.pem", certs, null));
            // Exported with an empty password together with its key, so the X509Certificate2 below
            // can load both with "" for the TLS server.
            Assert.Equal(0, Run("openssl", "pkcs12 -export -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1"
                + " -inkey key.pem -in cert.pem -out cert.pfx", certs, null));
            string hash;
            // openssl prints the subject hash, which names the copy in the trust folder as hash.0.
            Run("openssl", "x509 -hash -noout -in cert.pem", certs, null, out hash);
            string trust = Path.Combine(certs, ".mono", "new-certs", "Trust");
            Directory.CreateDirectory(trust);
            File.Copy(Path.Combine(certs, "cert.pem"), Path.Combine(trust, hash.Trim() + ".0"));
            var certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(Path.Combine(certs, "cert.pfx"), "");

            // Port 0 lets the system pick a free loopback port, which is read back below for the
            // proxy url.
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var requested = new List<string>();
            // Each connection is one proxied request: the CONNECT line is read, the tunnel is
            // answered as established, then TLS runs on the same stream. The inner GET path gets
            // the feed XML when it ends in Dokman-Updater.xml and the update file's text
            // otherwise, so requested holds a CONNECT line and a path for each request.
            new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        using (var client = listener.AcceptTcpClient())
                        {
                            var stream = client.GetStream();
                            requested.Add(FirstLine(stream));
                            byte[] established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                            stream.Write(established, 0, established.Length);
                            using (var tls = new System.Net.Security.SslStream(stream))
                            {
                                tls.AuthenticateAsServer(certificate);
                                string path = FirstLine(tls).Split(' ')[1];
                                requested.Add(path);
                                byte[] body = Encoding.UTF8.GetBytes(path.EndsWith("Dokman-Updater.xml")
                                    ? "<Feed><Update file=\"update-test.txt\" url=\"update-test.txt\" /></Feed>"
                                    : "neue Version");
                                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                                tls.Write(head, 0, head.Length);
                                tls.Write(body, 0, body.Length);
                            }
                        }
                    }
                    catch (System.Net.Sockets.SocketException) { return; }   // stopped
                    catch (Exception) { }   // e.g. a plain request where TLS was expected
                }
            }) { IsBackground = true }.Start();
            try
            {
                string output, dir;
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                // XDG_CONFIG_HOME points at certs, so the Mono certificate store under .mono there
                // trusts the certificate created above.
                Assert.Equal(3, Tray("Auf Updates prüfen", "http://127.0.0.1:" + port, out output, out dir, certs));
                // The feed lists exactly one update, so the printed total is 1.
                Assert.Contains("(1 total)", output);
                Assert.Contains("Updates sind bereit zum installieren", output);
                Assert.Contains("Updates erfolgreich installiert.", output);
                Assert.Equal("neue Version", File.ReadAllText(Path.Combine(dir, "update-test.txt")));
                // The first request was a CONNECT to port 443, so the feed was fetched over HTTPS
                // through the proxy.
                Assert.Equal("CONNECT updates.vendor.example:443 HTTP/1.1", requested[0]);   // HTTPS
                Assert.EndsWith("/Dokman-Updater.xml", requested[1]);
                // After installing, the program opened a web page through xdg-open.
                Assert.StartsWith("xdg-open http://", File.ReadAllText(Path.Combine(dir, "opened.txt")));
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// The first line of a request's head, reading the head up to its empty line.
        /// </summary>
        static string FirstLine(Stream stream)
        {
            // The proxy client sends nothing after the CONNECT head until it gets the reply, so
            // this reader cannot buffer TLS bytes that SslStream would then miss.
            var reader = new StreamReader(stream, Encoding.ASCII);
            string first = reader.ReadLine();
            // Lines are read until an empty line ends the head; null at end of stream also ends
            // the loop.
            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
            return first;
        }
    }
}
