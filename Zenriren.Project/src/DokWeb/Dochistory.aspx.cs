/*
 * Shows the history of one document. The id comes from the request, the document row supplies the
 * file name and date for a heading, and Get_Historie renders the log entries for that id as a
 * table of date, user and action. Page_Load sets id, may run an Action_ method, then calls Start
 * to render; with an empty id only a notice is shown. The action column is assembled from several
 * log fields, and every string taken from the database passes through the Html helper before it is
 * written into the page.
 */
using Zenriren.Basic;
using Zenriren.FrData;
using Zenriren.Math;
using Zenriren.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using log4net;
using System.Reflection;

namespace Zenriren.Project.DokWeb
{
    //**********************************************************
    //
    // dochistory.aspx - Dokumentenhistorie
    //
    //
    public class dochistory_aspx : PageSubframe
    {
        public dochistory_aspx(HttpRequestWrapper req,HttpResponseWrapper resp):base(req,resp)
        {
        }
        public override void Page_Load()
        {
            Webpage_Init();
            ProcessPageParameter();
            Start();
        }
        private void Webpage_Init()
        {
            // Guid.Empty means no document is selected; Start checks this before touching row or
            // the history.
            id = PvQv_Repost<Guid>("id");
        }
        // Abarbeiten der für diese Seite gültigen Aufrufparameter
        private bool ProcessPageParameter()
        {
            if (PageAction.StartsWith("Action_"))
            {
                try
                {
                    // Dispatches to a public parameterless Action_ method by name; failures become
                    // an error flash plus a log entry rather than an exception.
                    MethodBase.GetCurrentMethod().ReflectedType.GetMethod(PageAction).Invoke(this, new object[] { });
                }
                catch (TargetInvocationException err)
                {
                    ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    flashinfo.Text += ssr.Flashinfo_Create(err.Message, FlashinfoTyp.Error);
                    log.Error(err.PpString());
                }
                catch (Exception err)
                {
                    ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    flashinfo.Text += ssr.Flashinfo_Create(err.Message, FlashinfoTyp.Error);
                    log.Error(err.PpString());
                }
                return true;
            }
            return false;
        }

        #region Parameter Property
        public Guid id { get; set; }
        #endregion
        #region Rows
        /// <summary>
        /// Cache for row. The first get loads it, and later gets return the same object until the
        /// setter replaces it.
        /// </summary>
        private FrRow _row;
        public FrRow row
        {
            get
            {
                if (_row == null)
                {
                    // An empty id yields a fresh row built from the table structure instead of a
                    // lookup.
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
        #endregion
        #region Subpages
        public string Get_Historie()
        {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            headline.Text = "Historie";
            StringAdd ret = "";
            try
            {
                // One entry per logged action for this document, in the order Get_History returns
                // them.
                List<FrRow> rows = DB.Rn.doclog.Get_History(id);
                log.Debug("History Count: " + rows.Count);
                HtmlTable tab = new HtmlTable();
                HtmlTable.Row hrow = new HtmlTable.Row(HtmlTable.RowType.Headline);
                hrow.Add("Datum", "Benutzer", "Aktion");
                tab.AddRow(hrow);
                foreach (FrRow r in rows)
                {
                    HtmlTable.Row hr = tab.NewRow();
                    // The date uses the server culture's default DateTime format.
                    hr.Add(r.Get<DateTime>("created").ToString());
                    hr.Add(Html(r.Get<string>("username")));
                    StringAdd col3 = "";
                    // A storniert value of 1 puts a red marker before the action text.
                    if (r.Get<int>("storniert") == 1)
                    {
                        col3 += " <span style='color:red;'>Storniert:</span><br>";
                    }
                    // Step details are shown only when stepid is both non-null and not Guid.Empty;
                    // otherwise the raw stepanswer is the whole action text.
                    if (r.IsNotNull("stepid") && r.Get<Guid>("stepid") != Guid.Empty)
                    {
                        col3+=Html(r.Get<string>("catname")) + " - ";
                        col3 += Html(r.Get<string>("stepname")) + ": <br/>";
                        // For any step type other than 4, the stored answer is a key into the
                        // step's answer list. It is replaced by its label when found and shown raw
                        // when not; for example, a stored 'x' with answers {'x': 'Label'} shows
                        // 'Label'. For type 4 the answer is always shown raw. The answer list is
                        // fetched once per such row.
                        if (r.Get<int>("steptyp") != 4)
                        {
                            Dictionary<string, string> answers = DB.Rn.step.Get_StepAnswers(r.Get<Guid>("stepid"));
                            if (answers.ContainsKey(r.Get<string>("stepanswer")))
                            {
                                col3 += Html(answers[r.Get<string>("stepanswer")]);
                            }
                            else
                            {
                                col3 += Html(r.Get<string>("stepanswer"));
                            }
                        }
                        else
                        {
                            col3 += Html(r.Get<string>("stepanswer"));
                        }
                    }
                    else
                    {
                        col3 += Html(r.Get<string>("stepanswer"));
                    }
                        
                    hr.Add(col3);
                    tab.AddRow(hr);
                }
                ret += tab.Get();
            }
            catch (Exception err)
            {
                // On any failure the page shows the error text instead of the table, and the error
                // is logged.
                ret += err.PpString().Text2Html();
                log.Error(err.PpString());
            }
            
            return ret;
        }
        private static string Html(string s)
        {
            // HTML-encodes text so that characters such as < and & from the database appear
            // literally instead of forming markup.
            return System.Web.HttpUtility.HtmlEncode(s);
        }
        #endregion
        public override void Start()
        {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            StringAdd page = "";
            // Only a selected document reads row, so the lazy getter never creates an empty new
            // row here.
            if (id != Guid.Empty)
            {
                page += "<h4>" + Html(row.Get<string>("filename")) + "</h4>";
                page += "Datei-Datum: " + row.Get<DateTime>("created").ToString();
                page += "<br><br>";
                page += Get_Historie();
            }
            else
            {
                page += "Kein Dokument ausgewählt";
            }
            content.Text += page;

        }
    }
}
