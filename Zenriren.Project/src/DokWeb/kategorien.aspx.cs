/*
 * Shows the folder list page for users who hold the "cat" right. It loads a grid widget and a
 * client script, and embeds the edit page for the folder selected by the catid request value in a
 * middle frame. Actions named in PageAction run by reflection before Start, just as on the other
 * pages.
 */
using Zenriren.Basic;
using Zenriren.FrData;
using Zenriren.Web;
using System;
using System.Reflection;
using log4net;

namespace Zenriren.Project.DokWeb
{
    public class kategorien_aspx : PageFull
    {
        public kategorien_aspx(HttpRequestWrapper req, HttpResponseWrapper resp)
            :
            base(req, resp)
        {
        }

        #region Page Events ============================================================================================
        public override void Page_Load()
        {
            Webpage_Init();
            ProcessPageParameter();
            Start();
        }

        void Webpage_Init()
        {
            // catid is read before any action runs, so both actions and Start see the same value.
            catid = PvQv<Guid>("catid");
        }

        bool ProcessPageParameter()
        {
            if (PageAction.StartsWith("Action_"))
            {
                try
                {
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.GetMethod(PageAction).Invoke(this, new object[0]);
                }
                catch (Exception) { }
                return true;
            }
            return false;
        }
        #endregion Events

        public Guid catid
        { 
            get;
            set;
        }

        public override void Start()
        {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            headline.Text = "Ordner-Liste:";

            // Without the right, only the headline is set and no grid, scripts or frame are
            // rendered.
            if (!userRights.Allow("cat"))
            {
                return;
            }
            Add_JsWidgetHeader_Grid();

            headScripts.AddJsFile("/_scripts/kategorien.js");
            headScripts.Add_OnLoad("site.hideRightFrame()");


            StringAdd r = "";

            r += new WcButton("Neu", "NewRec()").Get();

            r += "<div class=\"col100 \"><div id=\"jqxgrid1\" ></div></div>";
 
            this.content.Text += r;

            // The edit page builds a new record when the id it receives equals Guid.Empty, and
            // otherwise loads that folder.
            midContentIFrame("kategorien_edit.aspx?id=" + catid.ToString());
        }

    }



}
