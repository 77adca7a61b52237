/*
 * Base page that turns posted form and query values into dictionaries, wraps the ASP.NET session
 * and runs the controller actions named in the posted CtlAction values. Each rendered form carries
 * a fresh CtlProcessId, and a post whose id matches the session's LastProcessId is treated as a
 * resubmit: its stored result is replayed rather than run again. Login and Logout actions run
 * before the authentication check, and a page that needs a user redirects when none is set. At
 * pre-render, queued flash text is moved into the page, the click counter and session are saved,
 * and captured log text goes into the debug area. Derived pages plug in through New_Contoller,
 * Init_Sessions and three empty virtual hooks.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Zenriren.Basic;
using Zenriren.FrData;
using log4net;
using System.Reflection;

namespace Zenriren.Web
{
    /// <summary>
    /// This is the page base class. PageBase_MyInit must run before PageBase_MyPreRender, because
    /// it creates PV, QV and the session objects that the later method uses.
    /// </summary>
    public class HtmlpageBase : System.Web.UI.Page
    {

        /// <summary>
        /// In-memory log capture whose text PageBase_MyPreRender appends to contentplaces.Debug,
        /// then stops and clears.
        /// </summary>
        protected Basic.Log4MemoryAppender loggingStore;

        /// <summary>
        /// Nothing in this class assigns this; it must be non-null before Init_Sessions passes it
        /// on and before PageBase_MyPreRender appends to it.
        /// </summary>
        protected Zenriren.Web.IContentplaces contentplaces;

        /// <summary>
        /// PV wraps the posted form and QV the query string; PageBase_MyInit looks each value up in
        /// PV first and falls back to QV.
        /// </summary>
        protected Zenriren.Web.HtmlDictionary PV, QV;

        protected Zenriren.Basic.StopWatch watch;

        /// <summary>
        /// The session server carries state across requests: user id, LastProcessId,
        /// LastProcessResult, queued flash text and the click counter.
        /// </summary>
        protected Zenriren.Web.ISessionServer isessionServer;
        protected Zenriren.Web.ISessionRequest isessionRequest;

        /// <summary>
        /// When true and no user id is set after Login handling, PageBase_MyInit redirects, or
        /// sends an Ajax redirect text, and returns false.
        /// </summary>
        protected bool AuthNeeded;
        /// <summary>
        /// Set just before Response.Redirect so PageBase_MyPreRender skips its flash and save
        /// steps.
        /// </summary>
        protected bool RedirectActive;

        /// <summary>
        /// This requires isessionRequest, which is set in Init_Sessions.
        /// </summary>
        protected bool AuthOk { get { return ! isessionRequest.userid.IsNull; } }

        /// <summary>
        /// Created lazily through New_Contoller only when an action needs it or a result must be
        /// replayed; one instance serves both action loops.
        /// </summary>
        protected IController controller;
        /// <summary>
        /// True when the posted CtlProcessId equals the session's LastProcessId, meaning the same
        /// rendered form was submitted again.
        /// </summary>
        protected bool controllerProcessedTwice = false;

        protected String AjaxAction = "";
        protected String PageAction = "";
        protected String PageActionParameter = "";

        /// <summary>
        /// Stays Guid.Empty when neither the form nor the query string has OpenRecordId.
        /// </summary>
        protected Guid OpenRecordId = Guid.Empty;   // Id of Record to open



        public HtmlpageBase() : base()
        {
            if (loggingStore == null) { loggingStore = new Zenriren.Basic.Log4MemoryAppender();  }

            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            // Created in the constructor so the timings logged at the end of init and pre-render
            // count from page construction.
            watch = new StopWatch();
            log.Debug("Start HtmlPage .ctor: " + watch.ToString());
        }

        protected void Page_PreInit(object sender, EventArgs e)
        {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }

        protected void Page_Init(object sender, EventArgs e)
        {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }





        /// <summary>
        /// Reads PV and QV, so it must run after PageBase_MyInit fills them; server variables are
        /// wrapped in a fresh dictionary.
        /// </summary>
        protected virtual void Init_Sessions()
        {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            log.Debug("Init-Sessions by PageBaseTemplate - ASP + Intern");

            isessionServer = new SessionServerAsp(this.Page.Session);


            isessionRequest = new SessionRequestBase(PV,
                QV,
                new HtmlDictionary(Request.ServerVariables),
                isessionServer,
                contentplaces);

            log.Debug("Init-Sessions by PageBaseTemplate - Ready !");

        }


        /// <summary>
        /// The controller is built on isessionRequest, so this must be called after Init_Sessions.
        /// </summary>
        public virtual IController New_Contoller()
        {
            return new ControllerBase(isessionRequest);
        }


        /// <summary>
        /// Returns false only when a user is required and missing, after the response has been
        /// redirected or ended; otherwise true.
        /// </summary>
        public Boolean PageBase_MyInit()
        {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            this.PV = new HtmlDictionary(Request.Form);
            this.QV = new HtmlDictionary(Request.QueryString);

            Init_Sessions();

            ((IMaster) this.Master).symbols = isessionRequest.isymbols;

            log.Debug("URL: " + isessionRequest.selfurl);

            // The user id is copied from the session into the request object on every call, so
            // Login and Logout actions can change it.
            isessionRequest.userid = new FrVal(isessionServer.userid);
            if (isessionRequest.userid.Get<string>().Length == 0)
            {
                log.Debug("AUTH-OK-UserId: " + isessionRequest.userid.ToString());
            }
            else
            {
                log.Debug("AUTH-FAIL: Nothing.");
            }

            // Example: form PageAction=save with query PageAction=view gives "save"; with neither,
            // the default "" is used.
            this.PageAction = PV.GetString("PageAction", QV.GetString("PageAction", ""));
            this.PageActionParameter = PV.GetString("PageActionParameter", QV.GetString("PageActionParameter", ""));
            this.AjaxAction = PV.GetString("AjaxAction", QV.GetString("AjaxAction", ""));
            this.OpenRecordId = PV.GetGuid("OpenRecordId", QV.GetGuid("OpenRecordId", Guid.Empty));

            /******************CONTROLLER CALL *********************************/
            Guid newProcessId = Guid.NewGuid();
            // Each render embeds a new id. If a form carrying id N1 is posted, N1 becomes
            // LastProcessId; posting that same form again sends N1 again, matches, and is handled
            // as a resubmit.
            isessionRequest.icontentplaces.Content.Append("<input type=hidden name='CtlProcessId' value='" + newProcessId.ToString() + "'>");
            // This defaults to a new Guid, so a post without CtlProcessId never matches
            // LastProcessId and is always processed.
            Guid actualReqProcessId = Guid.NewGuid();
            if (PV.Contains("CtlProcessId"))
            {
                // If reading the posted id throws, the exception is swallowed and the fresh Guid
                // is kept, so the post is processed as new.
                try
                {
                    actualReqProcessId = PV.GetGuid("CtlProcessId", actualReqProcessId);
                }
                catch { }
            }
            log.Debug("Actual RequestedProcessId: " + actualReqProcessId.ToString());

            this.controllerProcessedTwice = false;
            if (actualReqProcessId == isessionServer.LastProcessId)
            {
                controllerProcessedTwice = true;
                log.Warn("Controller for this ProcesId allready Processed ... skipping.");
            }
            else
            {
                // Before actions run, the stored result is reset to failure with an empty message;
                // it stays that way if no controller is created.
                isessionServer.LastProcessResult = new MethodResult(false, "");
                isessionServer.LastProcessId = actualReqProcessId;
                log.Debug("Controller first run ... LastProcessID is set to Requested - OK.");
            }


            // Login and Logout run on every post, resubmits included, and before the
            // authentication check, so a login form can satisfy AuthNeeded in the same request.
            if (PV.Contains("CtlAction"))
            {

                if (this.controller == null) { this.controller = New_Contoller(); }

                // Process Login and Logout first
                foreach (String act in PV.GetStringArray("CtlAction"))
                {
                    if (act.Length > 0)
                    {
                        if (act == "Login")
                        {
                            // Do:
                            controller.Run(act);
                            // After:
                            log.Debug("SSi.Userid.isempty: " + isessionRequest.userid.ToString() + " /ID: " + isessionRequest.userid.ToString());
                            // The success flash is shown only when the controller's Login action
                            // left a user id set.
                            if (! isessionRequest.userid.IsNull)
                            {
                                isessionRequest.Flashinfo("Anmeldung erfolgreich.", FlashinfoTyp.OK);
                            }
                            isessionServer.ToLog();
                        }
                        else if (act == "Logout")
                        {
                            // Do 
                            controller.Run(act);
                            // After 
                            isessionRequest.Flashinfo("'Logout' erfolgreich.", FlashinfoTyp.OK);
                            isessionServer.ToLog();
                        }
                    }
                }
                log.Debug("---------");
            }

            // Ajax requests cannot follow an HTTP redirect. They receive a "redirect:" text body
            // instead, which the client is expected to act on.
            if (this.AuthNeeded && isessionRequest.userid.IsNull)
            {
                log.Debug("Auth is needed && Userid is Empty !");
                // An empty AjaxAction marks a normal page request, which gets a real HTTP redirect
                // to the parent path.
                if (AjaxAction.Length == 0)
                {
                    log.Debug("Redirect Start!");

                    isessionRequest.Flashinfo("Für diese Seite ist eine Anmeldung erforderlich.", FlashinfoTyp.Info);

                    // RedirectActive makes PageBase_MyPreRender return early, so the session, with
                    // the queued flash, is saved here before the redirect.
                    isessionServer.Save();
                    RedirectActive = true;
                    // The flash queued above is stored in the saved session, so the target page
                    // can show it.
                    Response.Redirect("../");
                }
                else
                {
                    log.Debug("Redirect Active // Ajax Request ... Forwarding via Ajax");

                    String to = "../";

                    Response.Clear();
                    Response.Buffer = true;
                    Response.ContentType = "text/html";
                    Response.Charset = "UTF-8";
                    this.EnableViewState = false;
                    Response.Output.Write("redirect:" + to);
                    // Response.End stops the request here; the client receives only the body
                    // "redirect:../".
                    Response.End();
                }

                return false;
            }


            // The other actions run only on a first submit, and their result is stored in the
            // session so a resubmit can replay it.
            if (!controllerProcessedTwice)
            {
                if (PV.Contains("CtlAction"))
                {

                    if (this.controller == null) { this.controller = New_Contoller(); }

                    // The remaining actions run only on a first submit, in the order posted, with
                    // Login and Logout excluded since they already ran.
                    foreach (String act in PV.GetStringArray("CtlAction"))
                    {
                        if ((act.Length > 0) && (act != "Login") && (act != "Logout"))
                        {
                            controller.Run(act);
                        }
                    }
                    log.Debug("---------");
                }
                if (controller != null)
                {
                    isessionServer.LastProcessResult = controller.LastResult;
                }
            }
            else
            {
                if (this.controller == null) { this.controller = New_Contoller(); }
                // On a resubmit the controller is handed the stored result instead of running
                // again, so the page shows the same outcome as the first submit.
                controller.LastResult = this.isessionServer.LastProcessResult;
                log.Warn("Resending last ControllerResult!");
            }
            //******************END CONTROLLER CALLER ************/

            PageBase_InitDataEnvironment();

            // Both hooks run after every controller action, so data loading and after-init code
            // see the actions' effects.
            PageBase_AfterInit();

            log.Debug("---------------------------- PageBaseInit-ENDE: " + watch.ToString());

            return true;
        }



        protected void PageBase_MyPreRender()
        {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            watch.ToLog("------------PreRender:");

            // The hook runs even when a redirect is pending, because the RedirectActive check
            // comes after it.
            PageBase_BeforePreRender();

            if (RedirectActive) 
            {
                return;
            }


            /***************  QUEUE etc. *********************/
            if (isessionServer.queued_flashinfo != null)
            {
                // The queued flash text is moved into the page and then cleared, so it is shown
                // once.
                contentplaces.FlashInfo.Append(isessionServer.queued_flashinfo);
                isessionServer.queued_flashinfo = null;
            }

            /*****************SAVE ************************************/
            log.Debug("SESSION WIRD GESCHRIEBEN:");
            // ClickCounter is incremented just before Save so that each rendered request is
            // counted once.
            this.isessionServer.ClickCounter++;
            this.isessionServer.Save();

            log.Debug("*************************** PageBase PreRender Ende:" + watch.ToString());

            try
            {
                // Captured log text is converted with line breaks as br tags; any failure here is
                // ignored so rendering continues.
                contentplaces.Debug.Append(loggingStore.GetMemoryAppender(Log4MemoryAppender.GetMemoryAppenderNewLine.nl2br));
                loggingStore.StopMemoryAppender();
                loggingStore.Clear();
            }
            catch { }
        }




        /// <summary>
        /// Save path for Ajax requests: it counts the click, logs the session and saves it, without
        /// appending flash text or debug output.
        /// </summary>
        protected void PageBase_AjaxEnd()
        {

            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            watch.ToLog("------------AjaxEnd:");

            log.Debug("SESSION WIRD GESCHRIEBEN:");
            this.isessionServer.ClickCounter++;
            this.isessionServer.ToLog();

            this.isessionServer.Save();

            watch.ToLog("------------- PageBase PreRender Ende.");

        }






        /// <summary>
        /// Empty defaults; derived pages override only the stages they need.
        /// </summary>
        public virtual void PageBase_BeforePreRender()
        {

        }

        public virtual void PageBase_InitDataEnvironment()
        {
        }


        public virtual void PageBase_AfterInit()
        {
        }



    }


    public static class Program
    {

        private static void StartLog4Net()
        {
        }

        /// <summary>
        /// Built once from the Program type when the class is first used.
        /// </summary>
        public static VersionBase version = new VersionBase (MethodInfo.GetCurrentMethod().DeclaringType);
    }


}
