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
        public readonly List<string> Asked = new List<string>();
        readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer() { Interval = 100 };
        readonly Action<ConfigProject> editSettings;

        public DialogAnswers(Action<ConfigProject> editSettings = null)
        {
            this.editSettings = editSettings;
            timer.Tick += (s, e) => Answer();
            timer.Start();
        }

        void Answer()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !f.IsDisposed).ToList())
            {
                var grid = form.Controls.OfType<PropertyGrid>().FirstOrDefault();
                if (grid != null)
                {
                    Asked.Add(form.Text);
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
            for (DateTime until = DateTime.Now.AddSeconds(seconds); DateTime.Now < until; Thread.Sleep(50))
            {
                Application.DoEvents();
                if (done()) return true;
            }
            return false;
        }

        public void Dispose()
        {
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
        static Control invoker;

        static Control Invoker()
        {
            if (invoker != null) return invoker;
            var ready = new ManualResetEvent(false);
            Control created = null;
            var thread = new Thread(() =>
            {
                created = new Control();
                created.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            return invoker = created;
        }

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
        readonly string settingsFile = ConfigProject.Get_FileName();
        readonly string savedSettings;

        public DokManTests()
        {
            savedSettings = File.Exists(settingsFile) ? File.ReadAllText(settingsFile) : null;
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("de-DE");
            StubPath.Use();
            FrDbmsManager.Rn.CheckDlls();
        }

        public void Dispose()
        {
            UiThread.Run(() =>
            {
                if (savedSettings != null) File.WriteAllText(settingsFile, savedSettings);
                else if (File.Exists(settingsFile)) File.Delete(settingsFile);
            });
        }

        static ConfigProject NewSettings()
        {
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

        internal static ConfigProject Start(List<string> asked = null)
        {
            ConfigProject cfg = NewSettings();
            using (var answers = new DialogAnswers())
            {
                MethodResult r = Rn.StartWithConfig(cfg, false);
                Assert.False(r.Errors, r.Message);
                if (asked != null) asked.AddRange(answers.Asked);
            }
            return cfg;
        }

        static string Get(int port, string path)
        {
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
                Assert.Equal(3, asked.Count(a => a.StartsWith("Neues Directory")));
                Assert.Contains(asked, a => a.StartsWith("Neue Datenbank"));
                Assert.True(Directory.Exists(cfg.InboxDir));

                string page = Get(cfg.WebServerPort, "/");
                Assert.Contains("<h5>Dokumente</h5>", page);
                Assert.Contains("/_scripts/jquery-1.8.3.js", page);
                Assert.Contains("jQuery JavaScript Library v1.8.3", Get(cfg.WebServerPort, "/_scripts/jquery-1.8.3.js"));
                Assert.Equal(4, DB.Rn.cat.Get_Count());
                Assert.Equal("Eingangsrechnungen", DB.Rn.cat.cache.Get_ByFldValFirst("name", "Eingangsrechnungen").Get<string>("name"));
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
                using (var answers = new DialogAnswers(c => c.WebServerPort = newPort))
                {
                    Assert.False(Rn.StartWithConfig(Rn.cfgProj, true).Errors);
                    Assert.Contains("DokMan - Einstellungen", answers.Asked);
                }
                Assert.Contains("<h5>Dokumente</h5>", Get(newPort, "/index.aspx"));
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
                Assert.Contains(new VersionBase(typeof(Rn)).Version, info);
                Assert.Contains("Lizenz-Status", info);
                Assert.Contains("Nicht lizenziert", info);
            });
        }

        [Fact]
        public void D23_Content_From_Folder_And_Content_Db_Rebuilt_From_A_Folder()
        {
            UiThread.Run(() =>
            {
                ConfigProject cfg = Start();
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
                using (var client = new System.Net.Sockets.TcpClient("127.0.0.1", cfg.WebServerPort))
                {
                    byte[] request = Encoding.ASCII.GetBytes("GET /../geheim.txt HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                    client.GetStream().Write(request, 0, request.Length);
                    client.ReceiveTimeout = 5000;
                    Assert.StartsWith("HTTP/1.1 500", new StreamReader(client.GetStream()).ReadLine());   // answered, not left waiting
                }

                ConfigFrDb contentDb = DbWeb.Rn.DbCfg;
                try
                {
                    DbWeb.Rn.DbCfg = FrDbmsManager.Rn.Get_ConfigNew(FrDbTypeEnum.Sqlite);
                    DbWeb.Rn.DbCfg.Database = Path.Combine(www, "..", "Content-neu.db");
                    DbWeb.Rn.Refresh_Scripts();
                    FrTable scripts = DbWeb.Rn.Db.Get_Table("scripts");
                    Assert.Equal(2, scripts.Get_Count());
                    Assert.Equal("body { color: green; }", scripts.Get_Key("/_styles/styles.css").Get<string>("content"));
                    Assert.Equal("iVBORw==", scripts.Get_Key("/_images/x.png").Get<string>("content"));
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
        static int Tray(string menuItem, string proxy, out string output, out string dir)
        {
            dir = TestDir.Create();
            string program = AppDomain.CurrentDomain.BaseDirectory;
            File.WriteAllText(Path.Combine(dir, "tray.cs"), TraySource);
            foreach (string name in new[] { "xdg-open", "chrome.exe" })
            {
                File.WriteAllText(Path.Combine(dir, name), "#!/bin/sh\necho \"" + name + " $*\" >> '" + Path.Combine(dir, "opened.txt") + "'\n");
            }
            Run("chmod", "+x xdg-open chrome.exe", dir, null);
            Assert.Equal(0, Run("mcs", "-out:tray.exe -r:\"" + Path.Combine(program, "DokMan.exe") + "\" -r:System.Windows.Forms.dll tray.cs", dir, null));
            return Run("mono", "tray.exe \"" + menuItem + "\" " + proxy, dir, program, out output);
        }

        static int Run(string program, string args, string dir, string monoPath)
        {
            string output;
            return Run(program, args, dir, monoPath, out output);
        }

        static int Run(string program, string args, string dir, string monoPath, out string output)
        {
            var psi = new ProcessStartInfo(program, args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true };
            psi.EnvironmentVariables["PATH"] = dir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            if (monoPath != null) psi.EnvironmentVariables["MONO_PATH"] = monoPath;
            using (Process p = Process.Start(psi))
            {
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        [Fact]
        public void D4_Tray_Opens_The_Web_Ui()
        {
            string output, dir;
            string url = "http://" + Environment.MachineName + ":5050";
            Assert.Equal(3, Tray("Browse DokMan Default", "", out output, out dir));
            Assert.Equal("xdg-open " + url, File.ReadAllText(Path.Combine(dir, "opened.txt")).Trim());
            Assert.Equal(3, Tray("Browse DokMan Chrome", "", out output, out dir));
            Assert.Equal("chrome.exe " + url, File.ReadAllText(Path.Combine(dir, "opened.txt")).Trim());
        }

        [Fact]
        public void D6_Tray_Quits_The_Program()
        {
            string output, dir;
            Assert.Equal(0, Tray("Beenden", "", out output, out dir));
        }

        [Fact]
        public void D5_Tray_Installs_The_Update_The_Feed_Lists()
        {
            // the update server: this machine, reached as the feed's host through a proxy setting
            var listener = new HttpListener();
            int port = WebTests.FreePort();
            listener.Prefixes.Add("http://+:" + port + "/");
            listener.Start();
            var requested = new List<string>();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch (HttpListenerException) { return; }
                    requested.Add(ctx.Request.Url.ToString());
                    string body = ctx.Request.Url.AbsolutePath.EndsWith("Dokman-Updater.xml")
                        ? "<Feed><Update file=\"update-test.txt\" url=\"update-test.txt\" /></Feed>"
                        : "neue Version";
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    ctx.Response.OutputStream.Write(data, 0, data.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
            try
            {
                string output, dir;
                Assert.Equal(3, Tray("Auf Updates prüfen", "http://127.0.0.1:" + port, out output, out dir));
                Assert.Contains("(1 total)", output);
                Assert.Contains("Updates sind bereit zum installieren", output);
                Assert.Contains("Updates erfolgreich installiert.", output);
                Assert.Equal("neue Version", File.ReadAllText(Path.Combine(dir, "update-test.txt")));
                Assert.StartsWith("http://updates.vendor.example", requested[0]);
                Assert.EndsWith("/Dokman-Updater.xml", requested[0]);
                Assert.StartsWith("xdg-open http://", File.ReadAllText(Path.Combine(dir, "opened.txt")));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
