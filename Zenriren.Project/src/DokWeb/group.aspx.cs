/*
 * Renders the group administration page. groupid comes from the request and any Action_ method is
 * run. Start then always sets the headline. Only users with the "user" right also get the grid
 * scripts, a "Neu" button that calls NewRec(), an empty jqxgrid1 container and a middle frame
 * showing group_edit.aspx for groupid.
 */
using Zenriren.Basic;
using Zenriren.Math;
using Zenriren.Web;
using System;
using System.Reflection;
using log4net;

namespace Zenriren.Project.DokWeb
{
	/*
	 -- Gruppen Verwaltung ... 
	=====================================================================
	*/
	public class group_aspx : PageFull
	{
		public group_aspx(HttpRequestWrapper req, HttpResponseWrapper resp) : base(req, resp) { }

		// ### Local properties
		public Guid groupid { get; set; }


		// ###################################################
		public override void Page_Load()
		{
			Webpage_Init();
			ProcessPageParameter();
			Start();
		}


		private void Webpage_Init()
		{
			groupid = this.PvQv<Guid>("groupid");

		}

		// #### Command Aktionen laden
		// PageAction ist abhaengig von den QueryValues, und wird hier ausgewerte
		private bool ProcessPageParameter()
		{
			if (this.PageAction.StartsWith("Action_"))
			{
				try
				{
					// A PageAction starting with "Action_" names a public method of this class,
					// which is found by reflection and called without arguments.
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

		// ##################################################

		// ###################################################
		public override void Start()
		{
			var currMethod = MethodBase.GetCurrentMethod();
			var _log = LogManager.GetLogger(currMethod.DeclaringType);

			headline.Text = "Gruppen";

			// Without the "user" right the page shows only the headline: no button, grid or edit
			// frame.
			if (!userRights.Allow("user")) return;


			Add_JsWidgetHeader_Grid();
			headScripts.AddJsFile("/_scripts/group.js");
			headScripts.Add_OnLoad("site.hideRightFrame()");


			StringAdd sa = "";

			// ### form buttons
			sa += new WcButton("Neu", "NewRec()").Get();

			//Create a jqxGrid
			sa += "<div class=\"col100 \"><div id=\"jqxgrid1\" ></div></div>";

			content.Text += sa;

			// groupid is passed on as read, so an empty Guid reaches the edit page when none was
			// read.
			midContentIFrame("group_edit.aspx?id=" + groupid.ToString());


		}

	}
}
