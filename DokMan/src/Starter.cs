/*
 * Runs a tray-only Windows Forms program that permits one instance per machine. Main patches and
 * loads the logging configuration, takes a global mutex, and runs a hidden Starter form. The
 * form's Load event calls Init, which checks DLLs and the database driver, loads the project
 * configuration and opens the browser on the local web host. The tray menu handlers then share the
 * tray icon, the UpdateManager singleton and the static state reached through Rn and Parameter.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;

using System.Drawing;
using System.Diagnostics;

using Zenriren.Basic;
using Zenriren.Web;

using Zenriren.Math;

using Zenriren.Project;

using NAppUpdate.Framework;

namespace Zenriren.DokMan
{
    public class Starter : Form
    {
        /// <summary>
        /// Name of the machine-wide mutex that allows a single running instance.
        /// </summary>
        public static string appGuid = "2B61F59D-0B40-4A49-8B03-4A3A13596775";

        // ---------------------------------------------------------------

        private NotifyIcon trayIcon;
        /// <summary>
        /// Built by Init_Context_Menu in the constructor before being attached to trayIcon.
        /// </summary>
        private ContextMenu trayMenu;

        private System.ComponentModel.IContainer components = null;

        [STAThread]
        public static void Main()
        {

            // The placeholder is replaced with the data path and the file is written back, so the
            // rewrite happens only on the first start. This must happen before logging is
            // configured below, which reads the same file.
            string fn = DocWorker.PathCombine(Rn.AppPath, "DokMan.log4net.config");
            string tx = fn.File2String();

            if (tx.IndexOf("{MelririoAppData}") > -1)
            {
                tx = tx.Replace("{MelririoAppData}", Rn.DataPath);
                fn.String2File(tx);
            }

            // Logger instances obtained before this call would not use the configuration from the
            // file.
            Func.Log4_TakeMyConfig("DokMan.log4net.config");

            log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Logger.Debug("Main try start ...");

            // The "Global\" prefix makes the name visible across all sessions on the machine, not
            // just the current one.
            using (Mutex mutex = new Mutex(false, "Global\\" + appGuid))
            {
                // A zero timeout makes this a non-blocking check: if another process holds the
                // mutex, this one ends at once.
                if (mutex.WaitOne(0, false) == false)
                {
                    Logger.Debug("Main Cancel .. Mutex");
                    return;
                }

                Logger.Debug("---------------------------------------- DokMan.Start");
                try
                {
                    // Blocks until the message loop ends. Context_Exit ends the process through
                    // Environment.Exit instead, and the OS then releases the mutex.
                    Application.Run(new Starter());
                }
                catch (Exception ex)
                {
                    Logger.Error(Func.GetExceptionText(ex, true));
                }
            }
        }

        // -----------------
        // Program Constructor/Destructor

        public Starter()
        {
            log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Logger.Debug("Starter");

            // The tray icon is created before InitializeComponent. The form itself stays hidden
            // (see Starter_Load), so the tray icon is the only visible UI.
            Form_Progress.Tx("Vorbereitung Programmstart");

            trayIcon = new NotifyIcon();
            trayIcon.Text = Assembly.GetEntryAssembly().GetName().Name;

            System.Resources.ResourceManager resManager = new System.Resources.ResourceManager("Pp.DokMan.Properties.Resources", this.GetType().Assembly);
            // Loads the icon from the embedded resources under this fixed resource base name.
            trayIcon.Icon = (Icon)resManager.GetObject("DokMan_180219");

            Init_Context_Menu();
            trayIcon.ContextMenu = trayMenu;

            trayIcon.Visible = true;

            // Wires Starter_Load to the Load event, which Application.Run triggers when it shows
            // the form.
            InitializeComponent();
        }

        private void Starter_Load(object sender, EventArgs e)
        {
            log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Logger.Debug("OnLoad");

            // Hides the form that Application.Run just showed. Init then runs on the UI thread
            // during Load.
            Visible = false;
            ShowInTaskbar = false;

            Init();
        }

        protected override void Dispose(bool isDisposing)
        {
            log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Logger.Debug("Dispose");

            if (isDisposing)
            {
                // Disposing the NotifyIcon removes it from the notification area.
                trayIcon.Dispose();
            }

            base.Dispose(isDisposing);
        }

        // --------------------------------------------------------

        /// <summary>
        /// Programm Init
        /// </summary>
        public void Init()
        {
            log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Logger.Debug("Program Init Start...");

            Form_Progress.Tx("Prüfe DLL");

            // The DLL search path is set to the application path before CheckDlls runs.
            Zenriren.FrData.FrDbmsManager.Rn.FrDllPath = Zenriren.FrData.FrDbmsManager.Rn.AppPath;
            Zenriren.FrData.FrDbmsManager.Rn.CheckDlls();

            Form_Progress.Tx("Prüfe Datenbanktreiber");

            MethodResult mrTest = DbWeb.Rn.Db.Test_Connection();
            // Set to -1 when the message does not name the SQLite interop DLL. Only an error that
            // names it leads to the runtime-library hint.
            int intcheck = mrTest.Message.IndexOf("SQLite.Interop.dll");
            if (mrTest.Errors && intcheck > -1)
            {
                Form_Progress.Tx("Fehlende Runtim-Library");
                string errTxt = "Fehler bei der Datenbankinitialisierung, wahrscheinlich fehlt:\r\n";
                errTxt += "VC++ Redistributable 2010.\r\n";
                errTxt += "\r\n";
                errTxt += "Bitte installieren Sie die vcredist_x64.exe bzw. vcredist_x86.exe\r\n";
                errTxt += "aus dem DokMan Verzeichnis.";
                TopMsgBox.Show("Fehlende Runtim-Library", errTxt);
                // Environment.Exit inside Context_Exit ends the process, so nothing below runs in
                // this case.
                Context_Exit(null, null);
            }

            Logger.Debug("Loading Config");
            Form_Progress.Tx("Prüfe Configuration");

            MethodResult mr;
            string errSimple = null;
            
            // Arguments are evaluated left to right. Load therefore fills mr through its out
            // parameter before mr.Errors is read. StartWithConfig's own result then replaces mr.
            mr = Rn.StartWithConfig(ConfigProject.Load(out mr), mr.Errors);

            if (mr.Errors)
            {
                Logger.Error("StartConfig Error - Programm Stop");
                Context_Exit(null, null);
            }

            Logger.Debug("Init Success.");

            // Initialised with a key string and the data path. This happens after the
            // configuration step, which has already ended the process if it failed.
            Parameter.Init("LICENSE_PARAMETER_KEY", Rn.DataPath);
            if (Parameter.IsRealInt(intcheck, ref errSimple) == false)
            {
                Form_Progress.Tx(errSimple);
            }

            Form_Progress.Tx("DokMan erfolgreich gestartet.");
            // Lets the user close the progress display only after every startup step has passed.
            Form_Progress.EnableClose(true);

            // The user's domain name is compared in lower case. When it contains this marker,
            // Chrome is opened; otherwise the default browser is used.
            if (Environment.UserDomainName.ToLower().Contains("melririo"))
            {
                Context_StartBrowser_Chrome(null, null);
            }
            else
            {
                Context_StartBrowser(null, null);
            }
        }

        public void Init_Context_Menu()
        {
            trayMenu = new ContextMenu();
            // Items appear in the order they are added. Each item passes its click to the matching
            // Context_ handler.
            trayMenu.MenuItems.Add("Einstellungen", new EventHandler(Context_Einstellungen));
            trayMenu.MenuItems.Add("Lizenz", new EventHandler(Context_Lizenz));
            trayMenu.MenuItems.Add("Browse DokMan Default", new EventHandler(Context_StartBrowser));
            trayMenu.MenuItems.Add("Browse DokMan Chrome", new EventHandler(Context_StartBrowser_Chrome));
            trayMenu.MenuItems.Add("Auf Updates prüfen", new EventHandler(Context_Update));
            trayMenu.MenuItems.Add("Beenden", new EventHandler(Context_Exit));
        }

        public void Context_Exit(object sender, EventArgs e)
        {
            log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Logger.Debug("Context Edit");

            // Disposes the form, which also removes the tray icon, before the process is ended.
            this.Dispose(true);

            Environment.Exit(0);
        }

        public void Context_Info(object sender, EventArgs e)
        {
            log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Logger.Debug("Context Info");

            MessageBox.Show("Hallo, es ist " + DateTime.Now.ToString());
        }

        public void Context_StartBrowser(object sender, EventArgs e)
        {
            log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Logger.Debug("Context Start Browser");

            // Mono's shell execute cannot open a URL on Linux, so there it goes to xdg-open.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start("xdg-open", HttpSrv2.Rn.UrlHostName);
            else
                Process.Start(HttpSrv2.Rn.UrlHostName);
        }

        public void Context_StartBrowser_Chrome(object sender, EventArgs e)
        {
            log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Logger.Debug("Context Start Browser Chrome");

            // Needs chrome.exe to be resolvable by the shell; otherwise Process.Start throws.
            Process.Start("chrome.exe", HttpSrv2.Rn.UrlHostName);
        }

        public void Context_Einstellungen(object sender, EventArgs e)
        {
            log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Logger.Debug("Context Einstellungen");

            // The same call Init makes, using the configuration stored under Rn.cfgProj and
            // passing true as the flag that Init takes from the load errors.
            Rn.StartWithConfig(Rn.cfgProj, true);
        }

        /// <summary>
        /// Prüft den Update Server
        /// </summary>
        public void Context_Update(object sender, EventArgs e)
        {
            log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Logger.Debug("Update");

            // initialization
            var updateManager = UpdateManager.Instance;

            // UpdateManager is a process-wide singleton. Once a check has started, its state is no
            // longer NotChecked, so a second click only reports the state and does not reconfigure
            // the source.
            if (updateManager.State != UpdateManager.UpdateProcessState.NotChecked)
            {
                MessageBox.Show("Update process has already initialized; current state: " + updateManager.State);
                return;
            }

            // The update feed is read from this fixed web source.
            updateManager.UpdateSource = new NAppUpdate.Framework.Sources.SimpleWebSource(
                "https://updates.vendor.example/upd/82C22515-5E80-4A14-B5BB-8F9260B8275F/Dokman-Updater.xml");

            // check for updates
            try
            {
                updateManager.CheckForUpdates();
            }
            catch (NAppUpdateException)
            {
                // NAppUpdate's own exceptions end the check silently. Any other exception is shown
                // in full.
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return;
            }

            // if no updates available, print a log message and return
            if (updateManager.UpdatesAvailable == 0)
            {
                MessageBox.Show("Your software is up to date");
                // CleanUp is called on every path that abandons the process, so the next check can
                // start from a fresh state.
                updateManager.CleanUp();
            }
            else
            {
                // otherwise, prepare the updates for installation

                if (MessageBox.Show(string.Format("Updates are available to your software ({0} total). Do you want to download and prepare them now? You can always do this at a later time.", updateManager.UpdatesAvailable), "Software updates available", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    // Preparation runs asynchronously. OnPrepareUpdatesCompleted is called when it
                    // finishes, and Context_Update returns at once.
                    updateManager.BeginPrepareUpdates(OnPrepareUpdatesCompleted, null);
                }
                else
                {
                    updateManager.CleanUp();
                }
            }

        }

        /// <summary>
        /// Completion callback for BeginPrepareUpdates. It asks for confirmation and then applies
        /// the prepared updates.
        /// </summary>
        private void OnPrepareUpdatesCompleted(IAsyncResult asyncResult)
        {
        
            // EndInvoke rethrows any error raised during preparation, which the catch below
            // reports.
            try
            {
                ((NAppUpdate.Framework.Common.UpdateProcessAsyncResult)asyncResult).EndInvoke();
            }
            catch (Exception ex) // sink
            {
                MessageBox.Show(string.Format("Update vorbereitungen fehlgeschlagen. Bitte Feed prüfen und erneut versuchen.{0}{1}", Environment.NewLine, ex));
                UpdateManager.Instance.CleanUp();
                return;
            }

            var updateManager = UpdateManager.Instance;
            // Declining here discards the prepared updates rather than keeping them for later.
            if (MessageBox.Show("Updates sind bereit zum installieren. Jetzt installieren?", "Software Udates bereit", MessageBoxButtons.YesNo) != System.Windows.Forms.DialogResult.Yes)
            {
                // abort process and clean up
                UpdateManager.Instance.CleanUp();
                return;
            }

            try
            {
                // After a successful install, the success message is shown and the browser is
                // opened on the local host.
                updateManager.ApplyUpdates(true, true, true);
                MessageBox.Show("Updates erfolgreich installiert.");
                
                Context_StartBrowser(null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Fehler während der Installation der Update. {0}{1}", Environment.NewLine, ex));
                UpdateManager.Instance.CleanUp();
            }
        }

        public void Context_Lizenz(object sender, EventArgs e)
        {
            log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Logger.Debug("Start");

            if (DateTime.Now.Millisecond > 0)
            {
                // The branch depends on the millisecond part of the current time, so the else
                // branch runs only when it is exactly 0.
                Parameter.SetDefault(439);
            }
            else
            {
                Context_StartBrowser(null, null);
            }

            Logger.Debug("Fertig");

            // Both refresh calls run whichever branch was taken above.
            Parameter.Refresh();
            Rn.RefreshDokCache(true);
        }

        /// <summary>
        /// Designer layout for the hidden form. Its only behaviour is to hook Starter_Load to the
        /// Load event.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Starter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "Starter";
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.Starter_Load);
            this.ResumeLayout(false);

        }
    }
}
