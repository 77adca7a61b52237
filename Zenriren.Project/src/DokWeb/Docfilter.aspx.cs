/*
 * Renders the document filter form inside a subframe. The current filter arrives as URL-escaped
 * JSON in the "filter" query value and is turned into a DokFilterClass, and each of its fields is
 * shown as a select or text control. Page_Load runs in a fixed order: Webpage_Init must set
 * actFilter before Start reads it, and ProcessPageParameter can run an Action_ method in between.
 * Start registers docfilter.js and publishes actFilter as a JSON script variable, then Get_Filter
 * builds the form. Every control's change handler and both buttons call client functions named
 * docfilter_..., so the control ids tie the server markup to the client script.
 */
using Zenriren.Basic;
using Zenriren.FrData;
using Zenriren.Math;
using Zenriren.Web;
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using log4net;
using System.Reflection;

namespace Zenriren.Project.DokWeb
{
    //**********************************************************
    //
    // docfilter.aspx - Dokumentenfilter
    //
    //
    public class docfilter_aspx : PageSubframe
    {
        public docfilter_aspx(HttpRequestWrapper req,HttpResponseWrapper resp):base(req,resp)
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
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            // The query value is unescaped first so that FromJson receives plain JSON text.
            string filterjson = Uri.UnescapeDataString(PvQv<string>("filter"));
            log.Debug("FILTER: " + filterjson);
            try
            {
                // Without ?filter ("Filter löschen") there is nothing to read: an empty filter.
                actFilter = Func.FromJson<DokFilterClass>(filterjson) ?? new DokFilterClass();
            }
            catch (Exception err)
            {
                // A malformed filter is logged and replaced by an empty one, so the page still
                // renders instead of failing.
                log.Error(err.PpString());
                actFilter = new DokFilterClass();
            }
        }
        // Abarbeiten der für diese Seite gültigen Aufrufparameter
        private bool ProcessPageParameter()
        {
            // Only action names with the Action_ prefix are dispatched; any other PageAction
            // leaves the page in plain display mode and returns false.
            if (PageAction.StartsWith("Action_"))
            {
                try
                {
                    // Looks the name up as a public method on the page class and invokes it with
                    // no arguments, so a handler must be public, parameterless and named with the
                    // Action_ prefix.
                    MethodBase.GetCurrentMethod().ReflectedType.GetMethod(PageAction).Invoke(this, new object[] { });
                }
                catch (TargetInvocationException err)
                {
                    ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    // Errors thrown inside the handler arrive wrapped in
                    // TargetInvocationException. Both branches show the message as an error flash
                    // and log the full text, so a failing action does not abort the page.
                    flashinfo.Text += ssr.Flashinfo_Create(err.Message, FlashinfoTyp.Error);
                    log.Error(err.PpString());
                }
                catch (Exception err)
                {
                    ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    flashinfo.Text += ssr.Flashinfo_Create(err.Message, FlashinfoTyp.Error);
                    log.Error(err.PpString());
                }
                // True means an Action_ name was dispatched, whether or not it succeeded.
                return true;
            }
            return false;
        }

        #region Parameter Property
        /// <summary>
        /// The current filter. It is not null once Webpage_Init completes, and Get_Filter rewrites
        /// its date fields in place when it normalizes them.
        /// </summary>
        public DokFilterClass actFilter { get; set; }
        #endregion
        #region Subpages
        public string Get_Filter()
        {
            StringAdd ret = "";

            WcMatrix filter = new WcMatrix();
            // The matrix is a label/control grid; column 0 holds the labels and is fixed at 160.
            filter.fixedColWidths[0] = 160;
            // Each irow++ gives the next control its own row, so rows appear in the order the
            // controls are added.
            int irow = 0;
            
            Dictionary<string, string> catdict = DB.Rn.cat.DropDict_View(userRights, Guid.Empty, true);
            // Adds a Guid.Empty entry labelled for all folders, so a filter with an empty catid
            // selects it. The indexer overwrites an existing entry instead of throwing.
            catdict[Guid.Empty.ToString()] = "Alle Ordner";
            // Control ids follow the pattern actFilter_<field>, matching the filter's property
            // names, and the preselected value is the field's string form.
            WcControlSelect catid=new WcControlSelect("actFilter_catid", actFilter.catid.ToString(), catdict);
            catid.DataControlTag.onchange = "docfilter_FilterSet(this)";
            filter.Add(irow++, 0, "Ordner", catid.ToString());
           
            WcControlSelect stepid = new WcControlSelect("actFilter_stepid", actFilter.stepid.ToString(), DB.Rn.step.Get_StepsDictByCat(true,userRights));
            stepid.DataControlTag.onchange = "docfilter_FilterSet(this)";
            filter.Add(irow++, 0, "Nächster Arbeitsschritt", stepid.ToString());
            // Fixed choices for openstep: the keys 0 to 3 are the values stored in the filter,
            // with 0 shown as '-'.
            Dictionary<string, string> dictopen = new Dictionary<string, string>() { { "0", "-" }, { "1", "Mit offenen Arbeitssschritten" }, { "2", "Meine offenen Arbeitsschritte" }, { "3", "Ohne offene Arbeitsschritte" } };
            WcControlSelect openstep = new WcControlSelect("actFilter_openstep", actFilter.openstep.ToString(), dictopen);
            openstep.DataControlTag.onchange = "docfilter_FilterSet(this)";
            filter.Add(irow++, 0, "Offen", openstep.ToString());
            WcControlSelect partnerid = new WcControlSelect("actFilter_partnerid", actFilter.partnerid.ToString(), DB.Rn.partner.DropDict());
            partnerid.DataControlTag.onchange = "docfilter_FilterSet(this)";
            filter.Add(irow++, 0, "Partner", partnerid.ToString());
            WcControlText suche = new WcControlText("actFilter_suche", actFilter.suche);
            suche.DataControlTag.onchange = "docfilter_FilterSet(this)";
            filter.Add(irow++, 0, "Suche", suche.ToString());
            DateTime td;
            // A date that parses is rewritten in the server culture's short date form. Anything
            // else, such as 'abc' or an empty string, becomes empty, so the text box shows either
            // a formatted date or nothing.
            if (DateTime.TryParse(actFilter.datevon, out td))
            {
                actFilter.datevon = td.ToShortDateString();
            }
            else
            {
                actFilter.datevon = "";
            }
            if (DateTime.TryParse(actFilter.datebis, out td))
            {
                actFilter.datebis = td.ToShortDateString();
            }
            else
            {
                actFilter.datebis = "";
            }
            WcControlText datevon = new WcControlText("actFilter_datevon", actFilter.datevon);
            datevon.DataControlTag.onchange = "docfilter_FilterSet(this)";
            filter.Add(irow++, 0, "Belegdatum ab", datevon.ToString());
            WcControlText datebis = new WcControlText("actFilter_datebis", actFilter.datebis);
            datebis.DataControlTag.onchange = "docfilter_FilterSet(this)";
            filter.Add(irow++, 0, "Belegdatum bis", datebis.ToString());

            // Attaches a datepicker to both date boxes on load; it writes day.month.year with a
            // four-digit year.
            headScripts.Add_OnLoad("$('#actFilter_datevon').datepicker({dateFormat: 'dd.mm.yy'});");
            headScripts.Add_OnLoad("$('#actFilter_datebis').datepicker({dateFormat: 'dd.mm.yy'});");
            ret += filter.ToString();

            // Buttons:
            ret += "<div class='MxFooterBtn'>";
            // Neither button submits anything from the server side; each only calls its client
            // function.
            ret+=new WcButton("Filter löschen", "docfilter_Clear()") { Class = "btn grey" }.ToString();
            ret+=new WcButton("Suche starten", "docfilter_Search()").ToString();
            ret += "</div>";

            return ret;
        }
        #endregion
        public override void Start()
        {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            StringAdd page = "";
            headScripts.AddJsFile("/_scripts/docfilter.js");
            // The script and the actFilter JSON variable are registered before the form is built,
            // so they are in place for the onchange handlers the form references.
            headScripts.Add_JsonVar("actFilter", actFilter);
            headline.Text = "Filter:";
            page += Get_Filter();
            // Appends to content, so anything already placed there stays.
            content.Text += page;

        }
    }
}
