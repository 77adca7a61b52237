/*
 * Wraps one document row and does the file-system and workflow work around it: it builds the
 * storage name from a category path template, moves or copies the file under DoksDir, works out
 * which category steps are still open, and writes log entries. A row is either built from an inbox
 * file or taken as given. The instance methods change docRow only in memory and do not save it,
 * while doclog and openstep rows are inserted or deleted directly. File names pass from
 * FileNameBase (template and placeholders) through FileNameWithExt (extension and collision
 * suffix) into MoveTo and AutoCopyFile. Each doclog insert made through Create_DocLog also
 * regenerates the history PDF, which is rendered from the dochistory page and converted on a
 * background task.
 */
#region using
using Zenriren.Basic;
using Zenriren.FrData;
using Zenriren.Project;
using Zenriren.Web;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Text;
using log4net;
using System.Windows.Forms;
#endregion

namespace Zenriren.Project
{
    public class DocWorker
    {

        /// <summary>
        /// Leaves docRow null, so it has to be set before any instance method is called; every one
        /// of them reads or writes docRow.
        /// </summary>
        public DocWorker()
        {

        }
        // Create from File
        public DocWorker(FileInfo fi)
        {
            // Builds a new, unsaved row for a file found in the inbox; FilenameWithoutBasePath
            // throws if the file does not lie under InboxDir.
            this.docRow = DB.Rn.doc.Tabstruc.New_Row();

            docRow["docid"] = Guid.NewGuid();
            // Base name without the extension, e.g. "Invoice.PDF" gives "Invoice"; for a file with
            // no extension the whole name is kept.
            docRow["name"] = fi.Name.Substring(0, (fi.Name.Length - fi.Extension.Length) );
            // Drops the leading dot and lowercases, e.g. ".PDF" gives "pdf", and a file without
            // one gives ""; FileNameWithExt appends it again after a dot.
            docRow["ext"] = fi.Extension.TrimStart('.').ToLower();
            // Filename ist wichtig, ist auch finale Name im Ablage-System
            // Wird aus Instring herausgeschnitten, wichtig wegen NetBackup !!
            docRow["filename"] = FilenameWithoutBasePath(fi.FullName, Rn.cfgProj.InboxDir);
            docRow["created"] = DateTime.Now;
            // The file's last write time becomes the document date, which later feeds the {jahr},
            // {monat} and {tag} parts of the storage name.
            docRow["docdate"] = fi.LastWriteTime;
            // With the inbox category set, MoveTo looks for the source file in InboxDir instead of
            // DoksDir.
            docRow["catid"] = DB.Rn.cat.InboxCatId; // Muss !!! sein
        }
        public DocWorker(FrRow row)
        {
            this.docRow = row;
        }

        public FrRow docRow { get; set; }

        /// <summary>
        /// Renames the document's file to the name that rowNew calls for, inside DoksDir. The
        /// source path comes from docRow (InboxDir or DoksDir, chosen by category), and the target
        /// comes from FileNameWithExt(rowNew). Only rowNew["filename"] is updated, and saving
        /// rowNew is left to the caller; docRow keeps the old name. If anything fails before
        /// File.Move, the file stays where it was.
        /// </summary>
        public MethodResult MoveTo(FrRow rowNew)
        {
            ILog lg = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            lg.Debug("Start MoveTo Name: '" + rowNew.Get<string>("name")
                + "', cat:" + rowNew.Get<Guid>("catid").ToString());

            MethodResult rt = new MethodResult(false);
            try
            {
                // 1. DocNewFile
                // 2. OldFile, check inbox or not
                string baseDir = (docRow.Get<Guid>("catid") == DB.Rn.cat.InboxCatId)
                    ? Rn.cfgProj.InboxDir : Rn.cfgProj.DoksDir;
                lg.Debug("BaseDir: " + baseDir);

                string pathBase = Path.Combine(baseDir, docRow.Get<string>("filename"));
                lg.Debug("BaseFile: " + pathBase);
               

                // May get a -1, -2 suffix when the name is already taken in DoksDir. A null name
                // (no category path) makes Path.Combine throw, and the outer catch reports that as
                // an error.
                string sFileNameFuture = FileNameWithExt(rowNew);
                lg.Debug("NewFile: " + sFileNameFuture);
                string sPathFuture = Path.Combine(Rn.cfgProj.DoksDir, sFileNameFuture);

                // Wenn Filename das gleiche ist, dann nicht moven und fertig
                if (pathBase.Equals(sPathFuture, StringComparison.InvariantCultureIgnoreCase))
                {
                    lg.Debug("Filename bleibt der Gleiche !!");
                    rt.MessageInfo = "FileName identisch, kein Move";
                    return rt;
                }


                // Check File Existance
                if (!File.Exists(pathBase)) {
                    rt.MessageError = "Der Datei existiert nicht: " + pathBase;
                    lg.Error(rt.Message);
                    return rt;
                }
                // File.Move throws on an existing target, so a taken name is reported here and
                // nothing is moved.
                if (File.Exists(sPathFuture))
                {
                    rt.MessageError = "Der neue Dateiname existiert bereits: " + sPathFuture;
                    lg.Error(rt.Message);
                    return rt;
                }

                // Check if filename is valid
                try
                {
                    // Creating and then deleting an empty file at the target checks that the name
                    // is accepted before the real move. A directory created for this probe stays
                    // in place even if the probe or the move fails later.
                    FileInfo chk1 = new FileInfo(sPathFuture);
                    if (!chk1.Directory.Exists)
                    {
                        chk1.Directory.Create();
                    }
                    FileStream cre = chk1.Create();
                    cre.Close();
                    File.Delete(sPathFuture);
                }
                catch (Exception ec)
                {
                    lg.Error(NetBaseObjects.PpString(ec));
                    rt.MessageError = "Der Dateiname ist ungültig: " + sPathFuture + ", " + ec.Message;
                    return rt;
                }


                lg.Debug("Start Move to: " + sFileNameFuture);
                File.Move(pathBase, sPathFuture);
                // Set only after File.Move has succeeded. It has to come before the history lookup
                // below, because the new history name is derived from rowNew's filename.
                rowNew["filename"] = sFileNameFuture;

                // The history PDF follows the document: "a.pdf" goes with "a-history.pdf". It is
                // always looked for in DoksDir, even when the document came from the inbox.
                string fnPdfLast = Path.Combine(Rn.cfgProj.DoksDir, DocWorker.FileHistoryName(docRow));
                if (File.Exists(fnPdfLast))
                {
                    lg.Debug("Start Moving HistoryFile:" + fnPdfLast);
                    string fnPdfNew = Path.Combine(Rn.cfgProj.DoksDir, DocWorker.FileHistoryName(rowNew));

                    if (File.Exists(fnPdfNew))
                    {
                        // Any old history file at the new name is removed first, because File.Move
                        // does not overwrite.
                        File.Delete(fnPdfNew);
                    }
                    File.Move(fnPdfLast, fnPdfNew);
                }
                else
                {
                    lg.Debug("No HistoryFile Found: " + fnPdfLast);
                }

            }
            catch (Exception ex)
            {
                // Any other exception, including one thrown by File.Move, ends up here and is
                // returned as the error message.
                lg.Error(ex.PpString(true));
                rt.MessageError = ex.PpString();
            }

            return rt;
        }


        /// <summary>
        /// Resolves a partner by its trimmed name and puts its partnerid on docRow without saving
        /// it. A null or empty name returns at once and leaves docRow unchanged.
        /// </summary>
        public MethodResult CheckPartner(string partnerName, UserRights ur)
        {
            ILog lg = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            lg.Debug("Start check PartnerName");
            MethodResult rt = new MethodResult(false);
            if (string.IsNullOrEmpty(partnerName)) { return rt; }
            try
            {
                partnerName = partnerName.Trim();
                FrRow rPartner = DB.Rn.partner.CacheGet(partnerName);
                // A row flagged as new gets a fresh id and the name, and is created through the
                // cache, but only for users who hold the "partner" right; other users get an error
                // and docRow is not touched.
                if (rPartner.IsNewRow)
                {
                    if (ur.Allow("partner") == false)
                    {
                        rt.MessageError = "Bitte vorhandenen Partner auswählen. (Sie haben keine Zugriffsrechte zum Anlegen neuer Partner)";
                        return rt;
                    }

                    lg.Debug("Create new Partner: " + partnerName);
                    rPartner["partnerid"] = Guid.NewGuid();
                    rPartner["name"] = partnerName;
                    DB.Rn.partner.cache.Create(rPartner);
                }
                // docRow receives the id of either the partner that was found or the one just
                // created.
                docRow["partnerid"] = rPartner.Get<Guid>("partnerid");
            }
            catch (Exception ex)
            {
                lg.Error(ex.PpString(true));
                rt.MessageError = ex.PpString();
            }
            return rt;
        }

        /// <summary>
        /// Copies the document file within DoksDir to a second name built from the step's
        /// "stepoptions" path template, using the same existence checks and probe as MoveTo. docRow
        /// is not changed, and the copy is a separate file that MoveTo does not move along.
        /// </summary>
        public MethodResult AutoCopyFile(FrRow rowStep)
        {
            ILog lg = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            // PathCombine with a single part only normalizes separators and strips the outer ones,
            // e.g. "/Export\{jahr}/" becomes "Export\{jahr}" on Windows before it is used as the
            // template.
            string sFilenameFinal = DocWorker.PathCombine(rowStep.Get<string>("stepoptions"));
            lg.Debug("Start AutoCopy Name: '" + docRow.Get<string>("name")
                + "' » " + sFilenameFinal);

            MethodResult rt = new MethodResult(false);
            try
            {

                // Unlike MoveTo, the source is always looked for in DoksDir, whatever the
                // category.
                string pathBase = DocWorker.PathCombine(Rn.cfgProj.DoksDir, docRow.Get<string>("filename"));
                lg.Debug("BaseFile: " + pathBase);


                // The suffix check compares against docRow's own filename. A template that
                // produces exactly the current name therefore skips probing, and then fails the
                // existence check below because the target is the source file itself.
                string sFileNameFuture = FileNameWithExt(docRow, null, sFilenameFinal);
                sFileNameFuture = DocWorker.PathCombine(Rn.cfgProj.DoksDir, sFileNameFuture);
                lg.Debug("NewFile: " + sFileNameFuture);

                // Check File Existance
                if (!File.Exists(pathBase))
                {
                    rt.MessageError = "Der Datei existiert nicht: " + pathBase;
                    lg.Error(rt.Message);
                    return rt;
                }
                if (File.Exists(sFileNameFuture))
                {
                    rt.MessageError = "Der neue Dateiname existiert bereits: " + sFileNameFuture;
                    lg.Error(rt.Message);
                    return rt;
                }

                // Check if filename is valid
                try
                {
                    FileInfo chk1 = new FileInfo(sFileNameFuture);
                    if (!chk1.Directory.Exists)
                    {
                        chk1.Directory.Create();
                    }
                    FileStream cre = chk1.Create();
                    cre.Close();
                    File.Delete(sFileNameFuture);
                }
                catch (Exception ec)
                {
                    lg.Error(NetBaseObjects.PpString(ec));
                    rt.MessageError = "Der Dateiname ist ungültig: " + sFileNameFuture + ", " + ec.Message;
                    return rt;
                }


                lg.Debug("Start copy to: " + sFileNameFuture);
                // No overwrite; the target was confirmed free just above.
                File.Copy(pathBase, sFileNameFuture);


            }
            catch (Exception ex)
            {
                lg.Error(ex.PpString(true));
                rt.MessageError = ex.PpString();
            }

            return rt;
        }


        /// <summary>
        /// Works out which steps of the document's category are still open from the done-step log,
        /// can run automatic copy steps, and then brings the openstep table in line with the
        /// result. With execAutosteps, when no steps are left, the category id itself is logged as
        /// done; later calls see that entry and treat the category as finished with no steps. The
        /// returned message counts the open steps before automatic ones were removed.
        /// </summary>
        public MethodResult RecalcOpenSteps(Guid userid, bool execAutosteps)
        {
            ILog lg = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            MethodResult rt = new MethodResult(false);
            try
            {
                Guid catid = docRow.Get<Guid>("catid");
                Guid docid = docRow.Get<Guid>("docid");
                bool bCatDokEnd = false;

                // 1. Read DoneSteps
                Dictionary<Guid, string> dicDoneSteps = DB.Rn.doclog.Get_DoneSteps(docid);
                lg.Debug("Done Steps: " + dicDoneSteps.Count.ToString());

                // The map is used as step id to logged answer. An entry under the category id
                // itself means the category end was booked earlier, so no step is opened again.
                if (dicDoneSteps.ContainsKey(catid))
                {
                    bCatDokEnd = true;
                }

                // 2. Get Catsteps
                List<FrRow> lstStepsOfCat = (bCatDokEnd==true)
                        ? new List<FrRow>()
                        : DB.Rn.step.Cache_StepsOfCat(catid);
                lg.Debug("Cat Steps: " + lstStepsOfCat.Count.ToString());

                // 3. Loop CatSteps
                List<Guid> lstOpenSteps = new List<Guid>();
                foreach (FrRow rStep in lstStepsOfCat)
                {
                    Guid stepid = rStep.Get<Guid>("stepid");
                    if (dicDoneSteps.ContainsKey(stepid))
                    {
                        lg.Debug("Step alredy done: " + stepid.ToString());
                        continue; // Schritt bereits abgeschlossen
                    }

                    // Preanswer check
                    if (rStep.IsNotNull("prestepid") 
                        && rStep.Get<Guid>("prestepid") != Guid.Empty)
                    {
                        // A step with a prestep is open only if that prestep is done and either no
                        // answer is required or the logged answer matches, ignoring case. E.g.
                        // with prestepanswer "ja", a logged "Ja" opens the step, while "nein" or a
                        // prestep without a log entry skips it.
                        bool prestepOK = false;
                        if (dicDoneSteps.ContainsKey(rStep.Get<Guid>("prestepid")))
                        {
                            string preanswer = rStep.Get<string>("prestepanswer");
                            if (!string.IsNullOrEmpty(preanswer))
                            {
                                string gotAnswer = dicDoneSteps[rStep.Get<Guid>("prestepid")];
                                if(preanswer.Equals(gotAnswer, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    lg.Debug("PreAnswer erfüllt für " + stepid.ToString());
                                    prestepOK = true;
                                }
                                else
                                {
                                    lg.Debug("Falsche Preanswer für " + stepid.ToString());
                                }
                            }
                            else
                            {
                                lg.Debug("keine vorhanden Preanswer für " + stepid.ToString());
                                prestepOK = true;
                            }
                        }
                        else
                        { // Prestep wurde noch nicht abgeschlossen
                            lg.Debug("Preanswer noch nicht beantwortet für " + stepid.ToString());

                        }

                        if (prestepOK == false)
                        { // Zweig ist nicht mehr möglich
                            continue;
                        }
                    }

                    lstOpenSteps.Add(stepid);
                    lg.Debug("Step Added to Open: "+ stepid);
                }

                // Counted before automatic steps run, so the final message still includes them.
                int iCountOpenSteps = lstOpenSteps.Count;
                lg.Debug("Count Open Steps: " + iCountOpenSteps.ToString());

                if (execAutosteps)
                {
                    // Iterates over a copy because executed steps are removed from lstOpenSteps
                    // inside the loop.
                    foreach (Guid stepid in lstOpenSteps.ToList())
                    {
                        // The id was taken from lstStepsOfCat, so the lookup is expected to return
                        // that row at index 0.
                        FrRow rFound = lstStepsOfCat.Get_ByFldVal("stepid", DB.Rn.step.Tabstruc.ConvertValueFor("stepid", stepid))[0];
                        if (rFound.Get<int>("steptyp") == 5) // Autocopy Filesystem
                        {
                            // The step is logged with the copy's message whether the copy
                            // succeeded or failed, and it leaves the open list either way. Each
                            // log entry also regenerates the history PDF.
                            MethodResult rExec = AutoCopyFile(rFound);

                            Create_DocLog(stepid, rExec.Message, userid);
                            lstOpenSteps.Remove(stepid);

                        }
                    }

                    // Cat-DokEnd && AutosExecuted = Cat-End
                    if (lstOpenSteps.Count == 0 && bCatDokEnd == false)
                    {
                        // Reached only with execAutosteps. The category id is logged as the step
                        // so that the ContainsKey(catid) test above finds it next time.
                        lg.Debug("Cat-DokEnd gefunden, buche Ende ein!");
                        FrRow rCat = DB.Rn.cat.CacheGet(catid);
                        Create_DocLog(catid, "Arbeitsschritte in Kategorie '" 
                            + rCat.Get<string>("name") + "' beendet." , userid);
                        bCatDokEnd = true;
                    }
                }
                

                // 4. Delete from Open
                foreach (FrRow rOpened in DB.Rn.openstep.Get_ByDocid(docid))
                {
                    Guid stepid = rOpened.Get<Guid>("stepid");
                    // Rows for steps that are still open stay, and their ids are taken off the
                    // list so they are not inserted again; all other rows are deleted. A second
                    // row for the same step is deleted too, because the first match already
                    // removed the id.
                    if (lstOpenSteps.Contains(rOpened.Get<Guid>("stepid")))
                    {
                        lg.Debug("Step ist bereits in Open: " + stepid.ToString());
                        lstOpenSteps.Remove(stepid);
                        continue;
                    }
                    int del = DB.Rn.Db.QueryBuilder.
                        Delete(rOpened).Exe_NonQuery();

                    lg.Debug("Step ist aktuell nicht open, delete="+del+": " + stepid.ToString());
                }

                // 5. Write On Open
                foreach (Guid stepid in lstOpenSteps)
                {
                    // Whatever remains in lstOpenSteps has no row yet and gets one with a fresh
                    // id.
                    FrRow newOpen = DB.Rn.openstep.Tabstruc.New_Row();
                    newOpen["openstepid"] = Guid.NewGuid();
                    newOpen["docid"] = docid;
                    newOpen["stepid"] = stepid;
                    int inserted = DB.Rn.Db.QueryBuilder.Insert(newOpen).Exe_NonQuery();

                    lg.Debug("Step hinzugefügt, insert="+inserted+": " + stepid.ToString());
                }

                rt.MessageInfo = "Ok, OpenSteps: " + iCountOpenSteps;
            }
            catch(Exception ex)
            {
                rt.MessageError = ex.PpString();
                lg.Error(ex.PpString(true));
            }

            return rt;
        }


        /// <summary>
        /// Inserts one doclog row for the document with storniert 0, then rebuilds the history PDF.
        /// Guid.Empty as stepid leaves the stepid column unset. Errors are only logged, so the
        /// caller cannot tell whether the entry was written.
        /// </summary>
        public void Create_DocLog(Guid stepid, string stepanswer, Guid userid)
        {
            ILog lg = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            try
            {
                FrRow newLog = DB.Rn.doclog.Tabstruc.New_Row();
                newLog["doclogid"] = Guid.NewGuid();
                newLog["docid"] = docRow.Get<Guid>("docid");
                if(stepid != Guid.Empty)
                    newLog["stepid"] = stepid;
                newLog["stepanswer"] = stepanswer;
                newLog["created"] = DateTime.Now;
                newLog["userid"] = userid;
                newLog["storniert"] = 0;
                int ins = DB.Rn.Db.QueryBuilder.Insert(newLog).Exe_NonQuery();
                lg.Debug("Created DocLog: " + ins);

                // Runs only after the insert succeeded, because an exception in the insert jumps
                // past it.
                ReCreate_HistoryPdf();
            }
            catch (Exception ex)
            {
                lg.Error(ex.PpString());
            }
        }

        /// <summary>
        /// Replaces the document's history PDF in DoksDir. The old file is deleted, the dochistory
        /// page is rendered in-process for this docid into an HTML file with a random GUID name,
        /// and wkhtmltopdf converts it on a background task that then deletes the HTML file. The
        /// method returns as soon as the task has started, so the PDF may not exist yet. The
        /// conversion result is only logged inside the task, and exceptions raised before the task
        /// starts reach the caller.
        /// </summary>
        public void ReCreate_HistoryPdf()
        {
            ILog lg = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


            lg.Debug("ReCreate_HistoryPdf Start...");

            Guid docid = docRow.Get<Guid>("docid");

            // Delete Old File
            string fnPdf = DocWorker.FileHistoryName(docRow);
            fnPdf = Path.Combine(Rn.cfgProj.DoksDir, fnPdf);
            // Deleted before rendering, so if rendering or conversion fails there is no history
            // PDF at all rather than an outdated one.
            if (File.Exists(fnPdf))
            {
                lg.Debug("Old History Deleted");
                File.Delete(fnPdf);
            }
            lg.Debug("History File: " + fnPdf);

            // Create HTML-Code in Local Memory
            HttpRequestWrapper req = new HttpRequestWrapper();
            req.Request_Script = "dochistory.aspx";
            req.Request_ParaQuery = "id=" + docid.ToString();
            req.Loader = HttpSrv2.Rn.ContentLoader;
            HttpResponseWrapper wrap = new HttpResponseWrapper();

            DokWeb.dochistory_aspx doc = new DokWeb.dochistory_aspx(req,wrap);
            doc.Page_Load(); // Das ausgeben dauert ca 0.5 Sek !!!

            const string takeFromStyle = "\r\n" +
"body  { font-family: Arial; font-size:14px; }\r\n" +
"html, body { height: 100%; width:100%; margin:0px; padding:0px; }\r\n" +
"\r\n" +
"h1 { font-size:20px; font-weight:bold; margin-bottom: 2px; }\r\n" +
"h2 { font-size:18px; font-weight:bold; margin-bottom: 2px;  }\r\n" +
"p { margin-top: 2px; margin-bottom:2px; }\r\n" +
"\r\n" +
"table.htmltable {\r\n" +
"    padding:0px;\r\n" +
"    border-collapse:collapse;\r\n" +
"    font-size:11px;\r\n" +
"    /* margin:0px;*/\r\n" +
"    margin-bottom:10px;\r\n" +
"    margin-top:5px;\r\n" +
"    /* width:680px; */\r\n" +
"}\r\n" +
"table.htmltable td {\r\n" +
"    padding:4px;\r\n" +
"    margin:0px;\r\n" +
"    border-bottom:solid 1px #c0c0c0;\r\n" +
"    color:#202020;\r\n" +
"}\r\n" +
"table.htmltable td.left {\r\n" +
"    text-align:right;\r\n" +
"}\r\n" +
"table.htmltable td.left80 {\r\n" +
"    text-align:right;\r\n" +
"    width:70px;\r\n" +
"}\r\n" +
"table.htmltable tr.R0 {\r\n" +
"    background-color:#ffffff;   \r\n" +
"}\r\n" +
"table.htmltable tr.R1 {\r\n" +
"    background-color:#f6f6f6;   \r\n" +
"}\r\n" +
"table.htmltable tr.headline {\r\n" +
"    background-color:#D0D0D0;\r\n" +
"    font-weight:bolder;\r\n" +
"}\r\n" +
"table.htmltable tr.headline td {\r\n" +
"    color:#505050;\r\n" +
"}\r\n" +
"\r\n" +
"table.htmltable tr.footersummarize  {\r\n" +
"    background-color:#ffffff;\r\n" +
"    /*font-weight:bolder;*/\r\n" +
"    border-top:solid 2px #bbb;\r\n" +
"    border-bottom:solid 2px #fff;\r\n" +
"}\r\n" +
"table.htmltable tr.FooterSummarize td {\r\n" +
"    border-top:solid 2px #bbb;\r\n" +
"    color:#000;\r\n" +
"}\r\n" +
"/* ********* INV */\r\n" +
"table.htmltable tr.inv td {\r\n" +
"    border:none;\r\n" +
"}\r\n";
            // Appended after Page_Load and before Page_Render, so the style block is part of the
            // rendered HTML that is written to disk and converted.
            doc.head.Text = doc.head.Text +
                "\r\n<style type=\"text/css\">\r\n" + takeFromStyle + "\r\n</style>\r\n";
            doc.Page_Render(); // Für den PDF-Convert wird die HTML-Seite erstellt/gerendert !
            lg.Debug("Page is rendered");


            // Entweder store das pdf im Memory, koennte einmaliger Hack und etwas akward sein..
            // Plan B: Fake File im Dokumente ablegen
            string fnTemp = Guid.NewGuid().ToString();
            string fnHtml = Path.Combine(Rn.cfgProj.DoksDir, fnTemp + ".html");
            
            lg.Debug("Write to File:" + fnHtml);
            // wrap.TextContent holds the output of Page_Render. The file stays in DoksDir only
            // until the task deletes it.
            Func.String2File(fnHtml, wrap.TextContent);

            // The converter executable is looked for in the wkt folder under the application path.
            string wkPath = Path.Combine(Rn.AppPath, "wkt", "wkhtmltopdf.exe");

            // 1. Write PDFs as History !!
            lg.Debug("Delegate Task!");
            // The task is neither awaited nor stored, so an exception thrown inside it is never
            // seen by this method.
            Task tsk = new Task(() =>
                {
                    bool result = Func.Html2Pdf(wkPath, fnHtml, fnPdf);
                    
                    lg.Debug("File PDF: "+fnPdf);
                    lg.Debug("Result: " + result);
                    if (File.Exists(fnHtml))
                    {
                        File.Delete(fnHtml);
                    }
                    return;
                });
            tsk.Start();
        }




        /// <summary>
        /// Cuts basePath and the one separator after it off fn, e.g. fn "C:\Inbox\sub\a.pdf" with
        /// basePath "C:\Inbox" gives "sub\a.pdf". basePath is expected without a trailing
        /// separator, because one extra character is always skipped for it.
        /// </summary>
        public static string FilenameWithoutBasePath(string fn, string basePath) 
        {
            if (!fn.StartsWith(basePath)) { throw new Exception("Fn doesnt have basepath"); }
            int lenBasedir = basePath.Length + 1; // Without the "\"
            return fn.Substring(lenBasedir, fn.Length - lenBasedir);
        }
        /// <summary>
        /// Prepares a single value (document number, name or partner) for use inside a file name by
        /// handing allowed ranges, single symbols and a replacement map to Func.StrClean. The map
        /// pairs backslash, slash, dot and space with '-'. Null or empty input returns "" before
        /// any of this.
        /// </summary>
        public static string StrClean_FnPart(string inTx)
        {
            if (string.IsNullOrEmpty(inTx)) { return ""; }

            // Allow following ASCII_CODES:
            HashSet<int> symListSingle = new HashSet<int>() {
                (int)'(',(int)')',(int)'+',(int)'-',// Sonderzeichen
                (int)'~',(int)'_',                // Sonderzeichen 2
            };
            Dictionary<int, int> plainList = new Dictionary<int, int>
            {
                { 48, 57 },{ 65, 90},{ 97, 122},{ 128, 175 }
                ,{ (int)'À',(int)'ÿ' }
            };
            Dictionary<int, int> replList = new Dictionary<int, int>
            {
                { (int)'\\',(int)'-'},{(int)'/',(int)'-'},{(int)'.',(int)'-'},{(int)' ',(int)'-'}
            };

            return Func.StrClean(inTx, plainList, symListSingle, replList, "");
        }

        /// <summary>
        /// Unlike StrClean_FnPart, backslash and braces are kept so folder levels and {0}-style
        /// placeholders survive; "/" turns into the folder separator.
        /// </summary>
        public static string StrClean_PathMatch(string inTx)
        {
            if (string.IsNullOrEmpty(inTx)) { return ""; }

            // Allow following ASCII_CODES:
            HashSet<int> symListSingle = new HashSet<int>() {
                (int)'(',(int)')',(int)'+',(int)'-',// Sonderzeichen
                (int)'~',(int)'_',                // Sonderzeichen 2
                (int)'\\',(int)'{',(int)'}',
            };
            Dictionary<int, int> plainList = new Dictionary<int, int>
            {
                { 48, 57 },{ 65, 90},{ 97, 122},{ 128, 175 }
                ,{ (int)'À',(int)'ÿ' }
            };
            // Maps '/' to the platform separator, so templates written with '/' produce subfolders
            // on any system; space is mapped to '-'.
            Dictionary<int, int> replList = new Dictionary<int, int>
            {
                { (int)'/',(int)Path.DirectorySeparatorChar},{ (int)' ',(int)'-'}
            };

            return Func.StrClean(inTx, plainList, symListSingle, replList, "");
        }


        /// <summary>
        /// Builds the storage path without extension from a template, either the one passed in or
        /// the category's "path" column. Returns null when no template is configured or the
        /// formatted result is empty.
        /// </summary>
        public static string FileNameBase(FrRow newRow, string partner, string pathMatch)
        {
            ILog lg = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            Guid catid = newRow.Get<Guid>("catid");
            if (string.IsNullOrEmpty(pathMatch))
            {
                FrRow rfoundCat = DB.Rn.cat.CacheGet(catid);
                pathMatch = rfoundCat.Get<string>("path");
                if(string.IsNullOrEmpty(pathMatch))
                {
                    lg.Error("Kategorie Pfad ist nicht konfiguriert");
                    return null;
                }
            }

            // " {jahr}/{monat}/{partner}-{belegnr}-{zusatz}";
            pathMatch = pathMatch.Replace("{jahr}", "{0}").Replace("{monat}", "{1}")
                .Replace("{partner}", "{2}").Replace("{belegnr}", "{3}")
                .Replace("{zusatz}", "{4}").Replace("{tag}", "{5}");
            
            // CLEAN
            pathMatch = DocWorker.StrClean_PathMatch(pathMatch); // Clean non Ascii, retach

            // jahr is always four digits and monat and tag two, e.g. year 7 gives "0007" and month
            // 3 gives "03".
            string jahr = newRow.Get<DateTime>("docdate").Year.ToString("D4");
            string monat = newRow.Get<DateTime>("docdate").Month.ToString("D2");
            string tag = newRow.Get<DateTime>("docdate").Day.ToString("D2");

            // A missing docnr becomes "" through the default, which leaves a "--" in the name for
            // the collapse further down.
            string belegnr = DocWorker.StrClean_FnPart(newRow.GetString("docnr", ""));
            string zusatz = DocWorker.StrClean_FnPart(newRow.GetString("name"));

            // 4. partner
            if (string.IsNullOrEmpty(partner) && newRow.IsNotNull("partnerid") &&
                    newRow.Get<Guid>("partnerid") != Guid.Empty)
            {
                // A partner passed in takes precedence. Otherwise the name is looked up from
                // partnerid, and with neither the partner part stays empty.
                FrRow foundPartner = DB.Rn.partner.CacheGet(newRow.Get<Guid>("partnerid"));
                partner = foundPartner.Get<string>("name");
            }
            partner = DocWorker.StrClean_FnPart(partner);

            // E.g. "{jahr}/{monat}/{partner}-{belegnr}-{zusatz}" on Windows becomes
            // "{0}\{1}\{2}-{3}-{4}". With partner "Partner1", an empty belegnr and zusatz "Scan",
            // it formats to "J\M\Partner1--Scan", where J and M are the year and month, and the
            // steps below turn that into "J\M\Partner1-Scan". An unknown placeholder such as {foo}
            // stays in braces and makes string.Format throw FormatException.
            string fnFinal  =
                string.Format(pathMatch, jahr, monat, partner, belegnr, zusatz, tag);

            if (string.IsNullOrEmpty(fnFinal)) { lg.Error("Datei-Name ist leer!"); return null; }

            // Bugfix
            if (fnFinal.StartsWith(Path.DirectorySeparatorChar.ToString())) { 
                // Drops one leading separator so the result stays relative; Path.Combine would
                // otherwise discard DoksDir for a rooted second part.
                fnFinal = fnFinal.Substring(1);
            }
            fnFinal = fnFinal.Replace("--", "-"); // Clean if not present
            // A single Replace pass collapses pairs only, so "---" still leaves "--". The dash
            // trimming looks only at the two ends of the whole string, so a dash right after a
            // folder separator stays.
            if (fnFinal.StartsWith("-")) { fnFinal = fnFinal.Substring(1); }
            if (fnFinal.EndsWith("-")) { fnFinal = fnFinal.Substring(0, fnFinal.Length - 1); }

            fnFinal = Func.StrCleanFn(fnFinal);

            return fnFinal;
        }


        public static string FileNameBase(FrRow newRow, string partner)
        {
            return FileNameBase(newRow, partner, null);
        }

        /// <summary>
        /// Appends the row's ext. When that name differs from the row's current filename, it picks
        /// the first free name in DoksDir by adding -1, -2 and so on; e.g. with "a.pdf" and
        /// "a-1.pdf" taken, the result is "a-2.pdf". The current name is exempt because the
        /// document's own file would otherwise count as taken. A null or empty base name is
        /// returned as it is, and the row's filename must be non-null for the comparison.
        /// </summary>
        public static string FileNameWithExt(FrRow newRow, string partner, string pathMatch = null)
        {
            string fnBase = DocWorker.FileNameBase(newRow, partner, pathMatch);
            if (string.IsNullOrEmpty(fnBase)) { return fnBase; }

            string fnFinal = fnBase + "." + newRow.Get<string>("ext");

            // Check last used Filename
            int c = 1;
            if (!newRow.Get<string>("filename").Equals(fnFinal, StringComparison.CurrentCultureIgnoreCase))
            { 
                while (System.IO.File.Exists(
                      DocWorker.PathCombine(Rn.cfgProj.DoksDir, fnFinal)))
                {
                    fnFinal = fnBase + "-" + (c++).ToString() + "." + newRow.Get<string>("ext");
                    // The counter is checked after it is increased, so suffixes -1 to -49 are
                    // probed, and the exception fires as soon as "-50" is reached, before that
                    // name is checked.
                    if (c > 50) { throw new Exception("No FileName found"); }
                }
            }

            return fnFinal;
        }


        public static string FileNameWithExt(FrRow newRow)
        {
            return DocWorker.FileNameWithExt(newRow, null, null);
        }



        /// <summary>
        /// Maps a stored file name to its history PDF, e.g. "J\a.pdf" gives "J\a-history.pdf". The
        /// cut is made at the last dot, and a filename without any dot makes Substring throw.
        /// </summary>
        public static string FileHistoryName(FrRow newRow)
        {
            string fnFinal = newRow.Get<string>("filename");
            fnFinal = fnFinal.Substring(0, fnFinal.LastIndexOf('.'));
            fnFinal = fnFinal + "-history.pdf";
            return fnFinal;
        }


        /// <summary>
        /// Joins with single separators after cleaning each part, e.g. ("C:\Doks\", "/2014/a.pdf")
        /// gives "C:\Doks\2014\a.pdf" on Windows; a path rooted at "/" stays rooted on Unix.
        /// </summary>
        public static string PathCombine(params string[] partsOfPath)
        {
            string path = "";
            foreach (string part in partsOfPath)
            {
                // Only the first part can be rooted. Every later part gets a separator in front
                // and loses its own leading one in PathClean.
                if (path.Length > 0) { path += Path.DirectorySeparatorChar; }
                else if (Path.DirectorySeparatorChar == '/' && part.StartsWith("/")) { path = "/"; } // rooted on Unix
                path += PathClean(part);
            }
            return path;
        }

        public static string PathClean(string pathPart)
        {
            // One pass of replacing a doubled separator collapses only pairs, so three still leave
            // two.
            char sep = Path.DirectorySeparatorChar;
            string clean = pathPart.Replace('/', sep).Replace('\\', sep);
            clean = clean.Replace(new string(sep, 2), sep.ToString());
            // Empty input makes clean[0] throw IndexOutOfRangeException. Because the leading
            // separator is stripped here, PathCombine has to restore the root on Unix.
            if (clean[0] == sep) { clean = clean.Substring(1); }
            if (clean.Length > 0 && clean[clean.Length - 1] == sep) { clean = clean.Substring(0, clean.Length - 1); }
            return clean;
        }
    }
}
