/*
 * Renders an administration info page with a menu, a system-information table, a one-time way to
 * make the current user an administrator, and an integrity check that runs in the background and
 * lists its findings with links that repair single entries. Page_Load first runs the action named
 * in PageAction, found by reflection, and then Start builds the menu. Start shows the system
 * information only when no action has written a middle headline. The integrity view reads the
 * static CheckInteg.LastRun and CheckInteg.Running. Its repair links carry the Id of an entry from
 * that last run.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Zenriren.Basic;
using Zenriren.Web;

namespace Zenriren.Project.DokWeb
{
    public class info_aspx : PageFull
    {
        public info_aspx(HttpRequestWrapper req, HttpResponseWrapper resp)
            :
            base(req, resp)
        {
        }

        #region Page Events //============================================================================================
        /// <summary>
        /// Order matters: the action runs before Start, so any text the action writes to
        /// midHeadline is already there when Start decides whether to show the default
        /// system-information view.
        /// </summary>
        public override void Page_Load()
        {
            Webpage_Init();
            ProcessPageParameter();
            Start();
        }

        void Webpage_Init()
        {
        }

        /// <summary>
        /// Looks up a public method on info_aspx whose name equals PageAction and calls it with no
        /// arguments, so only parameterless methods such as Action_SetAdmin or Action_Integ can be
        /// reached this way. The result only says whether the "Action_" prefix matched, not whether
        /// a method ran, and Page_Load does not use it.
        /// </summary>
        bool ProcessPageParameter()
        {
            if (this.PageAction.StartsWith("Action_"))
            {
                try
                {
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.GetMethod(this.PageAction).Invoke(this, new object[0]);
                }
                catch (Exception) { }
                return true;
            }
            return false;
        }
        #endregion Events

        public void Start_SystemInfo()
        {
            midHeadline.Text += "Systeminformationen:";

            StringAdd r = "";
            HtmlTable tab = new HtmlTable();
            try
            {
                tab.AddRow(new string[] { "Key: ", "Beschreibung" });
                tab.AddRow(new string[] { "URL: ", HttpSrv2.Rn.UrlMaschineName });
                tab.AddRow(new string[] { "User: ", AuthUserName });

                // When no administrator exists yet, a link appears that calls Action_SetAdmin for
                // the signed-in user. With one or more administrators, only the row count changes.
                int adm = DB.Rn.user.AdminCount();
                string admstr = adm.ToString();
                if (adm == 0)
                {
                    admstr += new HtmlTag.AGo("Aktuellen Benutzer als Admin festlegen", ssr.selfurl, "Action_SetAdmin", "", "").Get();
                    tab.AddRow(new string[] { "Kein Administrator: ", admstr });
                }
                // info_aspx's own type is passed to VersionBase, which supplies the version and
                // compilation date shown in the next row.
                VersionBase ver = new VersionBase(MethodBase.GetCurrentMethod().DeclaringType);
                tab.AddRow(new string[] { "DokMan Version: ", ver.Version + "<br/>" + ver.CompilationDateString });
                tab.AddRow(new string[] { "InboxDir: ", Rn.cfgProj.InboxDir });
                tab.AddRow(new string[] { "InboxState: ", Inbox.Rn.StateInfo });
                tab.AddRow(new string[] { "DoksDir: ", Rn.cfgProj.DoksDir });
                tab.AddRow(new string[] { "DatabaseDir: ", Rn.cfgProj.DatabaseDir });
                tab.AddRow(new string[] { "Database: ", DB.Rn.Db.Get_ServerVersion() });
                tab.AddRow(new string[] { "DatabaseContent: ", DB.Rn.doc.Get_Count().ToString() + " Dokumente, "
                                                            + DB.Rn.cat.Get_Count().ToString() + " Ordner, "
                                                            + DB.Rn.step.Get_Count().ToString() + " Schritte, "
                                                            + DB.Rn.user.Get_Count().ToString() + " Benutzer, "
                                                            + DB.Rn.doclog.Get_Count().ToString() + " History."
                                        });
                tab.AddRow(new string[] { "Lizenz-Status: ", Zenriren.Math.Parameter.ToString().Text2Html() });
            }
            catch (Exception e)
            {
                // Rows added before the exception stay in the table, so a failure in one data
                // source still shows everything gathered up to that point, followed by an ERROR
                // row.
                tab.AddRow(new string[] { "ERROR: ", NetBaseObjects.PpString(e, true) });
            }

            r += tab.Get();

            midContent.Text += r;
        }

        /// <summary>
        /// AdminCount is checked again when the action runs, so an old link cannot add a second
        /// administrator once one exists. The user cache and RM are reinitialised so the new rights
        /// take effect. The action writes no midHeadline, so Start still renders the system
        /// information below.
        /// </summary>
        public void Action_SetAdmin()
        {
            if (DB.Rn.user.AdminCount() == 0)
            {
                DB.Rn.user.MakeAdmin(this.AuthUserId);
                DB.Rn.user.cache.Reload_Cache();
                RM.Rn.ReInitalize();
            }
            // Queues a client-side Action call on the page's own URL, run when the browser
            // finishes loading.
            this.headScripts.Add_OnLoad(
                "Action(null, null, \"" + this.ssr.selfurl + "\");");
        }






        /// <summary>
        /// The first link has an empty action, which leads to the default system-information view
        /// in Start. The second link opens the integrity view.
        /// </summary>
        public void Set_Menu()
        {
            StringAdd r = "<p style='line-height:30px;'>";
            r += new HtmlTag.AGo("Systeminformationen", this.ssr.selfurl, "", "", "").Get() + "<br/>";
            r += new HtmlTag.AGo("Integritätsprüfung", this.ssr.selfurl, "Action_Integ", "", "").Get() + "<br/>";
            r += "</p>";
            content.Text = r;
        }


        /// <summary>
        /// While a check is running, the page shows only a notice. Otherwise it offers a start
        /// button and, if an earlier run exists, its results. The "ShowOk" button adds that
        /// parameter so that entries with status OK are listed too.
        /// </summary>
        public void Action_Integ()
        {
            midHeadline.Text += "Integritätsprüfung:";

            StringAdd r = "";
            try
            {
                if (CheckInteg.Running)
                {
                    r += "Prüfung läuft gerade, bitte Seite Aktualisieren";
                }
                else
                {
                    r += new WcButton("Neue Prüfung starten", ssr.selfurl, "Action_Integ_Start").Get();
                    if (CheckInteg.LastRun != null)
                    {
                        r += new WcButton("Mit Positiven Erg anzeigen", ssr.selfurl, "Action_Integ", "ShowOk").Get();
                        r += "<br/>";
                        r += Integ_GetResult();
                    }

                }
            }
            catch (Exception e)
            {
                r += NetBaseObjects.PpString(e).Text2Html();
            }

            midContent.Text += r;
        }

        /// <summary>
        /// The check runs on a background task and this request does not wait for it to finish. The
        /// results become visible later through CheckInteg.LastRun and CheckInteg.Running.
        /// </summary>
        public void Action_Integ_Start()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            log.Debug("Task wird gestartet ...");
            CheckInteg chk = new CheckInteg();
            new Task(() => { chk.Start(); })
                .Start();
            // Gives the task half a second to start before Action_Integ renders the current
            // status.
            Thread.Sleep(500);
            Action_Integ();
        }





        /// <summary>
        /// Relies on CheckInteg.LastRun being set, which Action_Integ checks before calling it.
        /// Summary rows come first, then one row per listed finding. For example, if showok is
        /// false, a run with three OK entries and one FileWithoutDb entry produces a single finding
        /// row, which carries a "Datei löschen" link.
        /// </summary>
        public string Integ_GetResult()
        {
            StringAdd r = "";

            CheckInteg chk = CheckInteg.LastRun;

            HtmlTable tab = new HtmlTable();
            tab.AddRow(new string[] { "Prüfung gestartet: ", chk.CheckStart.ToString() });
            tab.AddRow(new string[] { "Prüfung Dauer: ", chk.CheckDuration.ToString() });
            tab.AddRow(new string[] { "Gefundene Dateien: ", chk.FilesFound.ToString() });
            tab.AddRow(new string[] { "Dokumente in Datenbank: ", chk.DocsFound.ToString() });
            tab.AddRow(new string[] { "Dokumente geprüft, OK: ", chk.DocsOk.ToString() });
            tab.AddRow(new string[] { "Dateien ohne Zuordnung: ", chk.FilesFoundLeft.ToString() });
            tab.AddRow(new string[] { "&nbsp;", "&nbsp;" });

            // Only the "ShowOk" button in Action_Integ sets this parameter value.
            bool showok = PageActionParameter == "ShowOk";

            foreach (IntegError err in chk.ErrorFound)
            {
                if (showok || err.Error != CheckIntegError.OK)
                {
                    string errtxt = err.ToString();
                    if (err.Error == CheckIntegError.HistoryNotFound)
                    {
                        // The entry's Id travels as the action parameter, and
                        // Action_Integ_CreateHistory uses it to find the same entry again.
                        errtxt += "<br>" + new HtmlTag.AGo("History neu erstellen", ssr.selfurl, "Action_Integ_CreateHistory", err.Id, "", "").Get();
                    }
                    else if (err.Error == CheckIntegError.FileWithoutDb)
                    {
                        errtxt += "<br>" + new HtmlTag.AGo("Datei löschen", ssr.selfurl, "Action_Integ_DeleteFile", err.Id, "", "").Get();
                    }

                    tab.AddRow(new string[] { err.Error.ToString()+":", errtxt });
                }
            }

            r += tab.Get();
            return r;
        }

        /// <summary>
        /// The Id is parsed from PageActionParameter. A malformed value throws during parsing and
        /// ends up in the catch block, which shows the error. The Id is searched for only in the
        /// current LastRun, so once a newer run has replaced it, the page reports "nicht gefunden"
        /// instead.
        /// </summary>
        public void Action_Integ_CreateHistory()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try
            {
                Guid id = new Guid(PageActionParameter);

                IntegError err = null;
                for (int i = 0; i < CheckInteg.LastRun.ErrorFound.Count; i++)
                {
                    if (CheckInteg.LastRun.ErrorFound[i].Id == id)
                    {
                        err = CheckInteg.LastRun.ErrorFound[i];
                        break;
                    }
                }
                if (err == null)
                {
                    midContent.Text += "<b> Fehler " + id.ToString() + " nicht gefunden.</b><br><br>";
                    Action_Integ();
                    return;
                }

                DocWorker dw = new DocWorker(err.docRow);
                dw.ReCreate_HistoryPdf();
                // Only the in-memory entry changes status. Resolved is not OK, so the entry stays
                // in the default list with its new status.
                err.Error = CheckIntegError.Resolved;
            }
            catch (Exception e)
            {
                log.Error(NetBaseObjects.PpString(e));
                midContent.Text += NetBaseObjects.PpString(e).Text2Html() + "<br><br>";
            }
            // The integrity view is rendered again after success and after an error alike, so any
            // message appears above the refreshed list.
            Action_Integ();

        }

        /// <summary>
        /// Uses the same lookup as Action_Integ_CreateHistory. It also checks that the file still
        /// exists, so a file that is already gone gives a message instead of a delete attempt.
        /// </summary>
        public void Action_Integ_DeleteFile()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try
            {
                Guid id = new Guid(PageActionParameter);

                IntegError err = null;
                for (int i = 0; i < CheckInteg.LastRun.ErrorFound.Count; i++)
                {
                    if (CheckInteg.LastRun.ErrorFound[i].Id == id)
                    {
                        err = CheckInteg.LastRun.ErrorFound[i];
                        break;
                    }
                }
                if (err == null)
                {
                    midContent.Text += "<b> Fehler " + id.ToString() + " nicht gefunden.</b><br><br>";
                    Action_Integ();
                    return;
                }

                String fn = err.FullFileName;

                if (!System.IO.File.Exists(fn))
                {
                    midContent.Text += "<b> Fehler '" + fn + "' nicht gefunden.</b><br><br>";
                    Action_Integ();
                    return;
                }

                System.IO.File.Delete(fn);
                err.Error = CheckIntegError.Resolved;
            }
            catch (Exception e)
            {
                log.Error(NetBaseObjects.PpString(e));
                midContent.Text += NetBaseObjects.PpString(e).Text2Html() + "<br><br>";
            }
            Action_Integ();
        }







        /// <summary>
        /// The menu is always built. The system information appears only when midHeadline is still
        /// empty, meaning no integrity action has written its headline.
        /// </summary>
        public override void Start()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            headline.Text = "Info";
            Set_Menu();

            if (string.IsNullOrEmpty(midHeadline.Text))
            {
                Start_SystemInfo();
            }
        }

    }



}
