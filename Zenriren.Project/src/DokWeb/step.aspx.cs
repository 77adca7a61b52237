/*
 * Shows the work steps of one category: a heading with the category name, New and back buttons, an
 * empty grid container and a subframe with the step edit form. The category id is read once in
 * Webpage_Init and feeds both the name lookup and the subframe URL.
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
  public class step_aspx: PageFull
  {
    public step_aspx(HttpRequestWrapper req, HttpResponseWrapper resp)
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
      parentCatId = PvQv_Repost<Guid>("catid");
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

    public Guid parentCatId { get; set; }

    FrRow _rowCat { get; set; }
    /// <summary>
    /// Loaded once from Get_Key(parentCatId) on first use, which on this page is the name in the
    /// heading.
    /// </summary>
    public FrRow rowCat
    {
      get
      {
        if (_rowCat == null)
        {
          _rowCat = DB.Rn.cat.Get_Key(parentCatId);
        }

        return _rowCat;
      }
      set { _rowCat = value; }
    }
    
    public override void Start()
    {
      log4net.ILog log =  log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
      if (!userRights.Allow("cat")) return;

      Add_JsWidgetHeader_Grid();
      headScripts.AddJsFile("/_scripts/step.js");

      StringAdd s = "";
      headline.Text = "Arbeitsschritte";

      s += "<b> für: " + rowCat.Get<string>("name") + "</b><br><br>";

      s += new WcButton("Neu", "NewRec()").Get();
      s += new WcButton("zurück zur Kategorie", "ShowCat()").Get();
      s += "<div class=\"col100 \"><div id=\"jqxgrid1\" ></div></div>";
      content.Text += s;

      // form einblenden
      midContentIFrame("step_edit.aspx?stepid="+Guid.Empty+"&catid=" + parentCatId.ToString());

      headScripts.Add_OnLoad("site.hideRightFrame()");

    }


  }
}
