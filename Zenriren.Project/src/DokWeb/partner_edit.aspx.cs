/*
 * Renders the partner edit subframe: one Name field bound to a partner row plus Delete and Save
 * buttons. Page_Load reads the id, hands any Action_ request to a reflected method and then calls
 * Start, which builds the markup through Get_Edit.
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
  public class partner_edit_aspx: PageSubframe
  {
    public partner_edit_aspx(HttpRequestWrapper req, HttpResponseWrapper resp)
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
      id = PvQv<Guid>("id");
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

    public Guid id { get; set; }

    FrRow _row { get; set; }
    /// <summary>
    /// Cached after the first read; a Guid.Empty id gives a new row from the table structure,
    /// otherwise the row from Get_Key(id).
    /// </summary>
    public FrRow row
    {
      get
      {
        if (_row == null)
        {
          if (id == Guid.Empty)
          {
            _row = DB.Rn.partner.Tabstruc.New_Row();
          }
          else
          {
            _row = DB.Rn.partner.Get_Key(id);
          }
        }

        return _row;
      }
      set { _row = value; }
    }

    public string Get_Edit()
    {
      StringAdd s = "";

      WcMatrix m = new WcMatrix();
      m.fixedColWidths[0] = 160;
      int r = 0;

      WcData wcData = new WcData(row);
      wcData.Add_HeadRecordData(headScripts);

      // sorge dafür, dass die PrimaryKey HiddenFelder im Template-Form landen
      s += wcData.GetRowPrimaryKeyHidden().Get();

      m.Add(r++, 0, wcData.GetControl("name", "Name"));

      return s + m.ToString();
    }

    public override void Start()
    {
      log4net.ILog log =  log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
      // Without the partner right Start returns before scripts, headline or content are set.
      if (!userRights.Allow("partner")) return;

      headScripts.AddJsFile("/_scripts/WcControl.js");
      headScripts.AddJsFile("/_scripts/partner_edit.js");

      StringAdd s = "";

      headline.Text = "Partner-Details: ";
      
      s += "<br/>";
      s += Get_Edit();
      s += "<div class='MxFooterBtn'>";
      // Unlike the group, user and step edit pages, Delete is emitted here even when id is
      // Guid.Empty, that is for a new row.
      s += new WcButton("Löschen", "DeleteRecord()") { Class = "btn grey" }.Get();
      s += new WcButton("Speichern", "SaveRecord()").Get();
      s += "</div>";
      s += "<div id='flashalertbox'></div>";
      
      content.Text += s;
    }
    
  }
}
