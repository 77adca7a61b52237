/*
 * Renders the document detail frame and runs the page actions posted to it. Page_Load reads the
 * document id and inbox hash. It then dispatches any PageAction beginning with "Action_" by
 * reflection to a public method of this class. Only after that does it call Start, so an action's
 * database writes show up in the HTML built afterwards. Start chooses between an inbox file form,
 * the full tabbed view of a stored document, or the bare upload zone. The row, open steps, done
 * flag and disabled flag are computed lazily and cached per request, and actions set openSteps to
 * null so the step list is read again after they change it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using Zenriren.Basic;
using Zenriren.FrData;
using Zenriren.Web;
using Zenriren.Math;

namespace Zenriren.Project.DokWeb
{
    public class docdetails_aspx : PageSubframe
    {
        /// <summary>
        /// Set by Webpage_Init from the id and the open steps: 1 with no document, 0 when steps are
        /// open, 2 when none are. Action_RecalcSteps sets it to 0 again.
        /// </summary>
        public int showPage = 1;

        public docdetails_aspx(HttpRequestWrapper req, HttpResponseWrapper resp) : base(req, resp) { }

        public override void Page_Load()
        {
            master.MasterFileName = "_styles\\master2fn-iframe.html";

            // The order matters: actions need id and hash from Webpage_Init, and Start must run
            // after the action so it renders the updated state.
            Webpage_Init();
            ProcessPageParameter();
            Start();
        }

        private void Webpage_Init()
        {
            id   = PvQv_Repost<Guid>("id");
            hash = PvQv_Repost<int>("hash");


            // Reading openSteps here triggers its lazy load, which needs id set first; with id
            // equal to Guid.Empty no lookup happens and the list is empty.
            if (id == Guid.Empty)
            {
                showPage = 1;
            }
            else
            {
                if (openSteps.Count > 0)
                {
                    showPage = 0;
                }
                else
                {
                    showPage = 2;
                }
            }
        }


        /// <summary>
        /// Calls the public method whose name equals PageAction, for example "Action_SaveSteps",
        /// through reflection on this page's type with no arguments. Exceptions thrown inside the
        /// action arrive wrapped in TargetInvocationException. An unknown name makes GetMethod
        /// return null, so Invoke throws and the general catch handles it. In both cases the
        /// message is added as an error flash and the full exception is logged. Returns true
        /// whenever the prefix matched, even when the action failed.
        /// </summary>
        private bool ProcessPageParameter()
        {
            if (PageAction.StartsWith("Action_"))
            {
                try
                {
                    MethodInfo mj = MethodBase.GetCurrentMethod().ReflectedType.GetMethod(PageAction);

                    mj.Invoke(this, new object[0]);
                }
                catch (TargetInvocationException tie)
                {
                    log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    flashinfo.Text += ssr.Flashinfo_Create(tie.Message, Web.FlashinfoTyp.Error);
                    log.Error(NetBaseObjects.PpString(tie));
                }
                catch (Exception ex)
                {
                    log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    flashinfo.Text += ssr.Flashinfo_Create(ex.Message, Web.FlashinfoTyp.Error);
                    log.Error(NetBaseObjects.PpString(ex));
                }
                return true;
            }
            return false;
        }

        public Guid id { get; set; }

        public int hash { get; set; }


        FrRow _row { get; set; }

        /// <summary>
        /// Lazy document row: a blank row from the table structure when no id is given, otherwise
        /// the stored row for id, read once per request unless the setter replaces it.
        /// </summary>
        public FrRow row
        {
            get
            {
                if (_row == null)
                {
                    if (id == Guid.Empty)
                    {
                        _row = DB.Rn.doc.Tabstruc.New_Row();
                    }
                    else
                    {
                        _row = DB.Rn.doc.Get_Key(id);
                    }
                }
                return _row;
            }
            set
            {
                _row = value;
            }
        }


        List<FrRow> _openSteps { get; set; }

        /// <summary>
        /// Lazy list of the document's open workflow steps, empty without an id. Actions assign
        /// null after changing steps so the next read queries the database again.
        /// </summary>
        public List<FrRow> openSteps
        {
            get
            {
                if (_openSteps == null)
                {
                    if (id == Guid.Empty)
                    {
                        _openSteps = new List<FrRow>();
                    }
                    else
                    {
                        _openSteps = DB.Rn.step.Get_OpenStepOfDoc(id);
                    }
                }
                return _openSteps;
            }
            set
            {
                _openSteps = value;
            }
        }



        bool? _docDone { get; set; }

        public bool docDone
        {
            get
            {
                if (_docDone == null)
                {
                    if (row.IsNewRow)
                    {
                        _docDone = false;
                    }
                    

                    // The result is true when the dictionary returned by Get_DoneSteps for the
                    // row's docid has the row's catid as a key; it is cached in _docDone after the
                    // first read.
                    if(DB.Rn.doclog.Get_DoneSteps(row.Get<Guid>("docid")).ContainsKey(row.Get<Guid>("catid")))
                    {
                        _docDone = true;
                    }
                    else
                    {
                        _docDone = false;
                    }
                   
                }
                return (bool) _docDone;
            }
        }


        bool? _docDisabeld { get; set; }

        /// <summary>
        /// Header fields are read-only when the document is done or the user lacks the "docedit"
        /// right. For example, a document that is not done, viewed without that right, gives true.
        /// </summary>
        public bool docDisabeld
        {
            get 
            {
                if(_docDisabeld == null)
                {
                    _docDisabeld = docDone;

                    if (!userRights.Allow("docedit"))
                    {
                        _docDisabeld = true;
                    }

                }
                return (bool)_docDisabeld;
            }
        }


        /// <summary>
        /// Builds the header edit form for docRow: hidden primary key and partner id first, then a
        /// matrix with one row each for date, number, partner, folder and name. mPos is the matrix
        /// row and advances after each filled row; the partner row uses it twice, label in column 0
        /// and text in column 1, before moving on. Date, number and partner follow docDisabeld,
        /// while folder and name are locked only by a missing "docedit" right, so they stay
        /// editable on a done document.
        /// </summary>
        public string Get_BaseEdit(FrRow docRow)
        { 
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            StringAdd o = "";

           

            //WebControl Kopfdaten
            WcMatrix Matrix1 = new WcMatrix();
            // Fixes the label column at 110.
            Matrix1.fixedColWidths[0] = 110;
            int mPos = 0;

            
            WcData wcRecord = new WcData(docRow);
            // Registers the record's data with the page head scripts before any control of it is
            // created.
            wcRecord.Add_HeadRecordData(headScripts);


            //docdate
            WcDataControl dateControl = (WcDataControl)wcRecord.GetControl("docdate", "Beleg-Datum", docDisabeld);
            dateControl.ControlDateTime.showTime = false;
            Matrix1.Add(mPos++, 0, dateControl);

            //docnr
            Matrix1.Add(mPos++, 0, wcRecord.GetControl("docnr", "Beleg-Nr", docDisabeld));

            
            //partner
            o += wcRecord.GetRowPrimaryKeyHidden().Get();
            // The partner id travels as a hidden field named with the wc_doc_ prefix and flagged
            // as data, so it is posted with the record while only the partner name is shown.
            WcControl partnerHidden = new WcControlHidden("wc_doc_partnerid", docRow.Get<Guid>("partnerid").ToString());
            partnerHidden.IsDataControl = true;
            o += partnerHidden.RenderTag().Get();

            Matrix1.Add(mPos, 0, "<label>Partner</label>");
            String partnerName = "";
            
            // The name is looked up only for a set, non-empty partner id; otherwise the text box
            // stays empty.
            if (docRow.IsNotNull("partnerid") && docRow.Get<Guid>("partnerid") != Guid.Empty)
            {
                partnerName = DB.Rn.partner.Get_Key(docRow.Get<Guid>("partnerid")).Get<string>("name");
            }
            Matrix1.Add(mPos++, 1, (new WcControlText("partnername", partnerName) { Disabled = docDisabeld }).RenderTag().Get());
            
            


            //catid
            bool disableCat = !userRights.Allow("docedit");
            bool docIsNew = docRow.IsNewRow;
            // The folder choices come from DropDict_Assign, given the user's rights, the current
            // catid and whether the row is new.
            Matrix1.Add(mPos++, 0, wcRecord.GetControl("catid", "Ordner", DB.Rn.cat.DropDict_Assign(userRights, docRow.Get<Guid>("catid"), docIsNew), disableCat));

            //name
            Matrix1.Add(mPos++, 0, wcRecord.GetControl("name", "Namenszusatz", disableCat));

            return o + Matrix1.ToString();
        }



        /// <summary>
        /// Shows an inbox file identified by hash as a new document. DocWorker analyses the file,
        /// and its filename, extension, name and date are copied into a fresh row that feeds
        /// Get_BaseEdit. The headline first reads "Neues Dokument" and is then replaced by the file
        /// name. The inboxhash script variable carries the file hash to the client, and the
        /// take-over button appears only when Rn.dokCacheResult.AD is true.
        /// </summary>
        public string Get_Details_Inbox()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            StringAdd o = "";

            headline.Text = "Neues Dokument";

            //activeFileList
            FileInfo fileInfo = Inbox.Rn.inboxFiles.Get_ByHash(hash).ToFileInfo();
            headline.Text = fileInfo.Name;

            o += "<h5>Neues Dokument</h5>";


            //Datei prüfen
            DocWorker dw = new DocWorker(fileInfo);
            FrRow prefill = DB.Rn.doc.Tabstruc.New_Row();
            prefill["filename"] = dw.docRow.Get<string>("filename");
            prefill["ext"] = dw.docRow.Get<string>("ext");
            prefill["name"] = dw.docRow.Get<string>("name");
            // The date goes into the row as short date text, formatted by the current culture.
            prefill["docdate"] = dw.docRow.Get<DateTime>("docdate").ToShortDateString();
            
            o += Get_BaseEdit(prefill);


            //Script Einfügen um das Löschen und ehrgänzen zu übernehmen
            headScripts.Add_JsonVar("inboxhash", hash);

            //Footerbuttons
            o += "<div class='MxFooterBtn'>";
            o += new WcButton("Löschen", "DeleteFromInbox()") { Class = "btn grey" }.Get();
            
            if (Rn.dokCacheResult.AD)
            {
                o += new WcButton("Aufnehmen", "SaveNew()").Get();
            }
            o += "</div>";


            return o;
        }


        /// <summary>
        /// Static drop zone whose form targets webservice_upload.aspx; Start adds the dropzone.js
        /// script for it.
        /// </summary>
        public string Get_Upload()
        {
            return "" +
                "<div id='dvDrop'>\r\n" +
                "  <form action='webservice_upload.aspx' class='dropzone' >\r\n" +
                "    <div class='dz-message needsclick'>\r\n" +
                "        Zum Hochladen eines neuen PDF:" + "<br> \r\n" + 
                "        Datei hierher ablegen!"+
                "</div>\r\n" +                    
                "  </form>\r\n" +
                "</div>";
        }

        public void AddFieldSet(string fldName, string value)
        {
            // Queues a client-side WC.FieldSet call on page load for the control named wc_doc_
            // plus fldName, the same naming the hidden partner field uses; value is placed between
            // single quotes as given.
            headScripts.Add_OnLoad("WC.FieldSet('wc_doc_" + fldName+"', '"+value+"');" ); ;
        }


        /// <summary>
        /// Edit tab for a stored document. It sets inboxhash to 0, where the inbox form passes the
        /// file hash, and offers a save button that calls SaveRecord on the client.
        /// </summary>
        public string Get_Details_Doc()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            StringAdd o = "";
      
            o += Get_BaseEdit(row);


            headScripts.Add_JsonVar("inboxhash", 0);
            
            //Footer Info
            o += "<div class='MxFooterBtn'>" + new WcButton("Speichern", "SaveRecord()").Get() + "</div>";
            
            return o;
        }

        /// <summary>
        /// Lists each open step with an input: a dropdown of stored answers for step types 1 to 3,
        /// a text box for type 4, and a marker for any other type. Inputs are named "step" plus the
        /// step id, the format Action_SaveSteps parses back. Steps the user has no right to get a
        /// note and no input. The save button appears only when at least one step is open.
        /// </summary>
        public string Get_Schritte()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            StringAdd o = "";

            List<FrRow> openStepsList = this.openSteps;
            int[] allStepsInputTyp = { 1, 2, 3 };

            foreach (FrRow step in openStepsList)
            {
                o += "<label>"+step.Get<string>("name")+"</label>";
                o += "<br>";

                if (userRights.AllowStep(step))
                {
                    if (allStepsInputTyp.Contains(step.Get<int>("steptyp")))
                    {
                        //Antwortschritt
                        Dictionary<string, string> answerDict = DB.Rn.step.Get_StepAnswers(step.Get<Guid>("stepid"));

                        WcControl answerInput = new WcControlSelect("step" + step.Get<Guid>("stepid"), "", answerDict);
                        o += answerInput.ToString();
                    }
                    else if (step.Get<int>("steptyp") == 4)
                    {
                        //Textschritt
                        WcControl answerInput = new WcControlText("step" + step.Get<Guid>("stepid"), "");
                        o += answerInput.ToString();
                    }
                    else
                    {
                        //unbekannter Schritt
                        o += "<b>Unbekannt: " + step.Get<string>("name") + ", Typ:" + step.Get<int>("steptyp") + "</b>";
                    }
                }
                else
                {
                    o += "- von anderem Benutzer durchzuführen -";
                }
                o += "<br/><br/>";
            }

            if (openStepsList.Count > 0)
            {
                o += "<div class='MxFooterBtn'>";
                // The button targets this page with Action_SaveSteps, the name
                // ProcessPageParameter resolves to the save method.
                o += new WcButton("Speichern", ssr.selfurl, "Action_SaveSteps").ToString();
                o += "</div>";
            }
            else
            {
                o += "<h5>Keine offenen Arbeitsschritte</h5>";
            }

            // The done note is shown whether or not steps are still open.
            if (docDone)
            {
                o+= "<br/><br/>" +
                    "<b>Dokument ist als Erledigt markiert.</b>";
            }

            return o;
        }

        /// <summary>
        /// Renders the document's log entries: timestamp, user, and either a cancel link or a red
        /// cancelled mark when storniert is 1. Entries with a step show folder and step name. Their
        /// stored answer is translated to its label through the step's answer dictionary, falling
        /// back to the raw value. Text steps of type 4 and entries without a step, such as notes,
        /// print the raw value. Answers are HTML-encoded. Any failure is logged and its text
        /// appended to the page in place of the rest of the history.
        /// </summary>
        public string Get_Historie()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            StringAdd o = "";

            try
            {
                List<FrRow> histRowList = DB.Rn.doclog.Get_History(id);
                log.Debug("History Count: " + histRowList.Count);

                foreach (FrRow hRow in histRowList)
                {
                    // The link calls the client function Storno with this entry's doclogid.
                    String hRowStorno = new Web.HtmlTag.AJS("<img src='_images/delete_16-2.png'>", "Storno('" + hRow.Get<Guid>("doclogid").ToString()+"')").Get();

                    o += "<b>" + hRow.Get<DateTime>("created").ToString()+"</b><br>";
                    o += "(" + hRow.Get<string>("username") + "):";
                    if (hRow.Get<int>("storniert") == 1)
                    {
                        o += " <span style='color:red;'>Storniert!</span>";
                    }
                    else
                    {
                        o += hRowStorno;
                    }
                    o += "<br/>";

                    if (hRow.IsNotNull("stepid") && hRow.Get<Guid>("stepid") != Guid.Empty)
                    {
                        o += hRow.Get<string>("catname") + " - ";
                        o += hRow.Get<string>("stepname") + ": <br/>";

                        if (hRow.Get<int>("steptyp") != 4)
                        {
                            Dictionary<string, string> antworten = DB.Rn.step.Get_StepAnswers(hRow.Get<Guid>("stepid"));
                            if (antworten.ContainsKey(hRow.Get<string>("stepanswer"))) {
                                o += System.Web.HttpUtility.HtmlEncode(antworten[hRow.Get<string>("stepanswer")]);
                            }
                            else
                            {
                                o += System.Web.HttpUtility.HtmlEncode(hRow.Get<string>("stepanswer"));
                            }
                        }
                        else
                        {
                            o += System.Web.HttpUtility.HtmlEncode(hRow.Get<string>("stepanswer"));
                        }
                    }
                    else
                    {
                        o += System.Web.HttpUtility.HtmlEncode(hRow.Get<string>("stepanswer"));
                    }
                    o += "<br/><br/>";
                }

             
            }
            catch (Exception ex)
            {
                o += Zenriren.Basic.Func.Text2Html( NetBaseObjects.PpString(ex));
                log.Error(NetBaseObjects.PpString(ex));
            }

            return o;
        }


        /// <summary>
        /// Footer with a note field whose OK link posts Action_SaveNotiz, and a function dropdown
        /// whose option keys are action names. The empty key is the neutral "-" choice, and
        /// ExecFooterFunc runs on change.
        /// </summary>
        public string Get_FooterFunc()
        {
            StringAdd o = "";

            o += "<br/>";
            WcMatrix Matrix1 = new WcMatrix();
            // Gives this matrix's tag ids the func prefix, apart from the header form's matrix.
            Matrix1.TagIdPrefix = "func";
            Matrix1.fixedColWidths[0] = 100;

            int mPos = 0;
            WcControlText newNotiz = new WcControlText("newnotiz", "");
            String btnAddNotiz = new Web.HtmlTag.AGo("<img src='_images/btn_ok_24.png'>", ssr.selfurl, "Action_SaveNotiz").Get();
            newNotiz.RightAdd(btnAddNotiz);


            Matrix1.Add(mPos, 0, "<label>Neue Notiz:</label>");
            Matrix1.Add(mPos, 1, newNotiz.ToString()); mPos++;
            
            
            
            Dictionary<string, string> funcDict = new Dictionary<string, string>();
            funcDict.Add("", "-");
            funcDict.Add("Action_RecalcSteps", "Arbeitsschritte aktualisieren");
           

            WcControlSelect wcFuncDrop = new WcControlSelect("footerfunc", "", funcDict);
            wcFuncDrop.DataControlTag.onchange = "ExecFooterFunc()";


            Matrix1.Add(mPos, 0, "<label>Funktion:</label>");
            Matrix1.Add(mPos, 1, wcFuncDrop.ToString()); mPos++;

           

            o += Matrix1.ToString();

            return o;
        }


        /// <summary>
        /// Full view of a stored document: three tabs, steps (active at first), edit and history,
        /// each filled by its builder, followed by the footer functions.
        /// </summary>
        public string Get_Complete()
        {
            StringAdd o = "";

            headline.Text = row.Get<string>("filename");

            o += "<br>";

            o += "<ul class='tabs tabs-fixed-width'>\r\n" +
                "                <li class='tab col s3'><a class='active' href='#steps'>Schritte</a></li>\r\n" +
                "                <li class='tab col s3'><a href='#edit'>Bearbeiten</a></li>\r\n" +
                "                <li class='tab col s3'><a href='#history'>Historie</a></li>\r\n" +
                "                </ul>";


            o += "<div id='steps' class='col s12 tab-content'>" + Get_Schritte() + "</div>";
            o += "<div id='edit' class='col s12 tab-content'>" + Get_Details_Doc() + "</div>";
            o += "<div id='history' class='col s12 tab-content'>" + Get_Historie() + "</div>";


            o += Get_FooterFunc();
            return o;
        }


        #region Actions

        /// <summary>
        /// Recomputes the open steps through DocWorker for the current user, then clears the cache
        /// so Start lists the new steps.
        /// </summary>
        public void Action_RecalcSteps()
        {
            DocWorker dw = new DocWorker(row);
            dw.RecalcOpenSteps(AuthUserId,true);
            openSteps = null;

            showPage = 0;
        }

        /// <summary>
        /// Saves each posted step answer. Keys starting with "step" carry the step id after those
        /// four characters, so "step" followed by a Guid gives that Guid. Empty answers are
        /// skipped, and each saved answer becomes a log entry. A key whose rest is not a Guid
        /// throws and ends the loop, leaving earlier entries saved. Open steps are recalculated
        /// only when at least one answer was stored.
        /// </summary>
        public void Action_SaveSteps()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            DocWorker dw = new DocWorker(row); 
            int CountSave = 0;

            foreach (string key in PV.AllKeys)
            {
                if (key.StartsWith("step"))
                {
                    log.Debug("Found: " + key + "=" + PV.GetString(key));

                    string stepAnswer = PV.GetString(key);

                    if (!string.IsNullOrEmpty(stepAnswer))
                    {
                        Guid stepId = new Guid(key.Substring(4));
                        // Only steps this user may answer, the check Get_Schritte shows them by.
                        if (!userRights.AllowStep(DB.Rn.step.CacheGet(stepId))) continue;

                        dw.Create_DocLog(stepId, stepAnswer, AuthUserId);
                        CountSave++;
                    }
                }
            }

            if (CountSave > 0)
            {
                //alle Schritte offen?
                dw.RecalcOpenSteps(AuthUserId, true);
                openSteps = null;
            }
        }

        /// <summary>
        /// Stores a non-empty note as a log entry with Guid.Empty as step, which Get_Historie shows
        /// as raw text.
        /// </summary>
        public void Action_SaveNotiz()
        {           
            string newNotiz = PvQv<string>("newnotiz");

            if (!string.IsNullOrEmpty(newNotiz))
            {
                DocWorker dw = new DocWorker(row);
                dw.Create_DocLog(Guid.Empty, newNotiz, AuthUserId);
                openSteps = null;
            }
        }

        /// <summary>
        /// Cancels the log entry whose id arrives in PageActionParameter: the row is flagged
        /// storniert = 1 and updated, then a note naming the entry's date, folder and step is
        /// logged. A failure while writing that note is only logged, so the open steps are still
        /// recalculated. Any other failure, such as a parameter that is not a Guid, is logged here
        /// and never reaches the error flash of ProcessPageParameter.
        /// </summary>
        public void Action_Storno()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            log.Debug("Action STorno");
         
            try
            {
                Guid doclogid = new Guid(PageActionParameter);
                FrRow doclogRow = DB.Rn.doclog.Get_Key(doclogid);
                // Only entries of the shown document, for a user who may see it.
                if (doclogRow.Get<Guid>("docid") != id || !userRights.AllowView(row)) return;
                doclogRow["storniert"] = 1;
                DB.Rn.Db.QueryBuilder.Update(doclogRow).Exe_NonQuery();

                DocWorker dw = new DocWorker(row);

                try
                {
                    FrRow doclogHistoryRow = DB.Rn.doclog.Get_HistoryEntry(doclogid);
                    string entrystring = "Eintrag vom " + doclogHistoryRow.Get<DateTime>("created").ToString() + ", " + doclogHistoryRow.Get<string>("catname") + " - " + doclogHistoryRow.Get<string>("stepname") + ": wurde storniert";
                    dw.Create_DocLog(Guid.Empty, entrystring, AuthUserId);
                }
                catch (Exception exx) {
                    log.Error(NetBaseObjects.PpString(exx));
                }
                dw.RecalcOpenSteps(AuthUserId, true);
                openSteps = null;
                
            }
            catch (Exception ex)
            {
                log.Error(NetBaseObjects.PpString(ex));
            }
        }


        #endregion


        /// <summary>
        /// Adds the grid, date picker, control, page and upload scripts, then picks the content. A
        /// non-zero hash shows the inbox form above the upload zone and wins over an id. A set id
        /// shows the tabbed document view, and neither shows the upload zone alone.
        /// </summary>
        public override void Start()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            StringAdd o = "";
            
            Add_JsWidgetHeader_Grid();
            
            headScripts.AddJsFile("/_scripts/jquery.datetimepicker.full.js");
            headScripts.AddCss("/_scripts/jquery.datetimepicker.css");

            headScripts.AddJsFile("/_scripts/WcControl.js");
            headScripts.AddJsFile("/_scripts/docdetails.js");

            headScripts.AddJsFile("/_scripts/dropzone.js");
	   

            if (hash != 0)
            {
                o += Get_Details_Inbox();
                o += Get_Upload();
            }
            else if (id != Guid.Empty)
            {
                o += Get_Complete();
            }
            else {
                o += Get_Upload();
            }



            // Appended, so text already in content is kept.
            content.Text += o;
            

        }
    }
}
