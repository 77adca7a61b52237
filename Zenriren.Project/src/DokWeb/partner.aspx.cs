/*
 * Shows the partner list page: a New button, an empty grid container jqxgrid1 and a subframe
 * holding the partner edit form. The grid widget header and partner.js go into the head scripts;
 * the page keeps no record state of its own.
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
  public class partner_aspx: PageFull
  {
    public static int clickCount;

    public partner_aspx(HttpRequestWrapper req, HttpResponseWrapper resp)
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

    public override void Start()
    {
      log4net.ILog log =  log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

      // The headline is set before the rights check, so it still shows when the partner right is
      // missing and the rest of the page is skipped.
      headline.Text = "Partner-Liste:";
      if (!userRights.Allow("partner")) return;

      Add_JsWidgetHeader_Grid();
      headScripts.AddJsFile("/_scripts/partner.js");      
      
      StringAdd s = "";
      s += new WcButton("Neu",  "NewRec()").Get();
      s += "<div class=\"col100 \"><div id=\"jqxgrid1\" ></div></div>";
      content.Text += s;
      
      // form einblenden
      midContentIFrame("partner_edit.aspx?catid=" +Guid.Empty);
    }
    
  }
}
