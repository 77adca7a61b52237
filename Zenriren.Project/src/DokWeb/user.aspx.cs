/*
 * Shows the user list page: a New button, an empty grid container and a subframe with the user
 * edit form, with the right frame hidden on load. The userid request value is passed to the
 * subframe as its id, so a given user opens that record and Guid.Empty opens the new-user form.
 */
using System;

using System.Data.SqlClient;
using System.Reflection;

using Zenriren;
using Zenriren.FrData;
using Zenriren.Web;
using Zenriren.Basic;

namespace Zenriren.Project.DokWeb
{
  public class user_aspx: PageFull
  {
    public user_aspx(HttpRequestWrapper req, HttpResponseWrapper resp)
      : base(req, resp)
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
      userid = PvQv<Guid>("userid");
    }

    private bool ProcessPageParameter()
    {
      if (PageAction.StartsWith("Action_"))
      {
        try
        {
          System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.GetMethod(PageAction).Invoke(this, new object[] { });
        }
        catch (Exception)
        {
        }
        return true;
      }
      return false;
    }

    public Guid userid { get; set; }

    public override void Start()
    {
      log4net.ILog log =  log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

      // The headline is set before the rights check and stays when the user right is missing.
      headline.Text = "Benutzer";
      if (!userRights.Allow("user")) return;

      Add_JsWidgetHeader_Grid();
      headScripts.AddJsFile("/_scripts/user.js");
      headScripts.Add_OnLoad("site.hideRightFrame()");

      StringAdd s = "";
      s += new WcButton("Neu", "NewRec()").Get();
      s += "<div class=\"col100 \"><div id=\"jqxgrid1\" ></div></div>";
      content.Text += s;

      midContentIFrame("user_edit.aspx?id=" + userid.ToString());
    }
    
  }
}
