/*
 * Builds the main documents page: a filter form, a grid container and frames for the preview and
 * the details. Webpage_Init builds actFilter from the request's folder and search values and can
 * default the folder to the inbox. Start then passes actFilter, inboxCatId and userid to client
 * script as JSON variables and loads index.js and docfilter.js. It renders the filter and the
 * grid, adds the Suche, Historie and Dokument buttons, and points docpreview.aspx and
 * docdetails.aspx at id. Every filter control calls docs_FilterSet(this) when it changes.
 */
using log4net;
using Zenriren.Basic;
using Zenriren.Math;
using Zenriren.Web;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zenriren.Project.DokWeb
{
	public class index_aspx : PageFull
	{
		public index_aspx(HttpRequestWrapper req, HttpResponseWrapper resp) : base(req, resp) { }

		// ### Local properties
		public Guid id { get; set; }
		public int hash { get; set; }

		public DokFilterClass actFilter { get; set; }

		// ###################################################
		public override void Page_Load()
		{
			Webpage_Init();
			ProcessPageParameter();
			Start();
		}


		private void Webpage_Init()
		{
			var currMethod = MethodBase.GetCurrentMethod();
			var _log = LogManager.GetLogger(currMethod.DeclaringType);
			_log.Debug("Start");

			actFilter = new DokFilterClass();
			actFilter.catid = this.PvQv<Guid>("actFilter_catid");
			actFilter.suche = this.PvQv<string>("actFilter_suche");
			// openstep is not read from the request and starts at 1 each time, which preselects
			// "Mit offenen Arbeitssschritten".
			actFilter.openstep = 1;

			// With no search text and no folder, users with the inbox right start in the inbox
			// folder; if search text is given, catid stays empty.
			if (string.IsNullOrEmpty(actFilter.suche) && actFilter.catid == Guid.Empty && userRights.Allow("inbox"))
				actFilter.catid = DB.Rn.cat.InboxCatId;


			id = this.PvQv_Repost<Guid>("id");
			hash = this.PvQv_Repost<int>("hash");

			// The authenticated user's id is made available to client script.
			headScripts.Add_JsonVar("userid", AuthUserId);
		}

		// #### Command Aktionen laden
		// PageAction ist abhaengig von den QueryValues, und wird hier ausgewerte
		private bool ProcessPageParameter()
		{
			if (this.PageAction.StartsWith("Action_"))
			{
				try
				{
					MethodInfo mi = MethodBase.GetCurrentMethod().ReflectedType.GetMethod(this.PageAction);
					mi.Invoke(this, new object[0] { });
				}
				catch (Exception ex)
				{
				}
				return true;
			}
			return false;
		}

		public string Get_Filter()
		{
			var currMethod = MethodBase.GetCurrentMethod();
			var _log = LogManager.GetLogger(currMethod.DeclaringType);
			_log.Debug("Init Filter");

			StringAdd sa = "";
			WcMatrix matrix = new WcMatrix();
			// Column 0, which holds the labels, gets a fixed width of 50.
			matrix.fixedColWidths = new Dictionary<int, int>() { { 0, 50 } };

			int y = 0;


			// ------------------------------------------------------
			var cat_dict = DB.Rn.cat.DropDict_View(this.userRights, Guid.Empty, true);

			var catid = new WcControlSelect("actFilter_catid", actFilter.catid.ToString(), cat_dict);
			catid.DataControlTag.onchange = "docs_FilterSet(this)";
			matrix.Add(y++, 0, "Ordner:", catid.ToString());


			// ------------------------------------------------------
			var openstep_dict1 = new Dictionary<string, string>() { { "0", "-" }, { "1", "Mit offenen Arbeitssschritten" }, { "2", "Meine offenen Arbeitsschritte" }, { "3", "Ohne offene Arbeitsschritte" } };

			var openstep = new WcControlSelect("actFilter_openstep", actFilter.openstep.ToString(), openstep_dict1);
			openstep.DataControlTag.onchange = "docs_FilterSet(this)";
			matrix.Add(y++, 0, "Offen", openstep.ToString());

			// ------------------------------------------------------
			var suche = new WcControlText("actFilter_suche", actFilter.suche);
			suche.DataControlTag.onchange = "docs_FilterSet(this)";
			matrix.Add(y++, 0, "Suche:", suche.ToString());



			return matrix.ToString();
		}

		// ###################################################

		public string Get_Doc_Grid()
		{
			var currMethod = MethodBase.GetCurrentMethod();
			var _log = LogManager.GetLogger(currMethod.DeclaringType);
			_log.Debug("Get Grid ...");

			StringAdd sa = "";
			sa += Get_Filter();

			// Only an empty container with id jqxgrid1 is emitted here; no rows are written on the
			// server.
			sa += "<div style='margin-top:10px;' id='jqxgrid1'></div>";

			return sa;

		}


		// ###################################################
		public override void Start()
		{
			StringAdd sa = "";

			Add_JsWidgetHeader_Grid();
			headScripts.AddJsFile("/_scripts/index.js");
			headScripts.AddJsFile("/_scripts/docfilter.js");
			headScripts.Add_JsonVar("actFilter", actFilter);
			headScripts.Add_JsonVar("inboxCatId", DB.Rn.cat.InboxCatId );

			midButtonAdd("javascript:Preview_Suche();", "Suche");
			midButtonAdd("javascript:Preview_Hist();", "Historie");
			midButtonAdd("javascript:Preview_Doc();", "Dokument");

			headline.Text = "Dokumente";
			// content is assigned here rather than appended, so this call sets the start of the
			// page body.
			content.Text = sa + Get_Doc_Grid();

			// Only id is passed to the two frames; hash is not included in either URL.
			midContentIFrame("docpreview.aspx?id=" + this.id);
			rightContentIFrame("docdetails.aspx?id=" + this.id);

			content.Text += "<div id='IndexSysInfo'>&nbsp;</div>";
		}
	}
}
