/*
 * Renders the edit subframe for one user: name, login and administrator fields, Delete and Save
 * buttons and, for a stored user, yes/no switches for group membership. Page_Load reads the id,
 * hands any Action_ request to a reflected method and calls Start. Start builds the form through
 * Get_Edit and the group list through Get_Groups; both read the lazily cached row or the id, and
 * Get_Groups adds the nnupdate script variable.
 */
using System;
using System.Linq;
using System.Data;

using System.Data.SqlClient;
using System.Reflection;

using Zenriren;
using Zenriren.FrData;
using Zenriren.Web;
using Zenriren.Basic;

namespace Zenriren.Project.DokWeb
{
  public class user_edit_aspx: PageSubframe
  {
    public user_edit_aspx(HttpRequestWrapper req, HttpResponseWrapper resp)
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
    /// The first read decides: a Guid.Empty id gives a new row, otherwise the row from Get_Key(id);
    /// the result is kept in _row.
    /// </summary>
    public FrRow row
    {
      get
      {
        if (_row == null)
        {
          if (id == Guid.Empty)
          {
            _row = DB.Rn.user.Tabstruc.New_Row();
          }
          else
          {
            _row = DB.Rn.user.Get_Key(id);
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

      s += wcData.GetRowPrimaryKeyHidden().Get();

      m.Add(r++, 0, wcData.GetControl("name", "Name"));
      m.Add(r++, 0, wcData.GetControl("domainlogon", "Login"));

      // True only for the one remaining admin: isadmin 1 with AdminCount 1 gives true, while
      // isadmin 1 with AdminCount 2, or isadmin 0, gives false. The flag is the fourth GetControl
      // argument of the isadmin switch.
      bool isLastAdmin = row.Get<int>("isadmin") == 1 && DB.Rn.user.AdminCount() == 1;
      WcDataControl wcCtrl = wcData.GetControl("isadmin", "Administrator", WcControlTyp.YesNo, isLastAdmin);
      m.Add(r++, 0, wcCtrl);

      return s + m.ToString();
    }

    public string Get_Groups()
    {
      log4net.ILog log =  log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

      // Link table groupuser, keyed by userid = id, with groupid values; it is sent to the client
      // as the JSON variable nnupdate.
      websrv_nnupdate objNnupdate = new websrv_nnupdate("groupuser", "userid", id, "groupid");
      headScripts.Add_JsonVar("nnupdate", objNnupdate);

      StringAdd ret = "";

      ret += "<h5>Benutzergruppen - Zuordnung</h5>";

      WcMatrix m;
      m = new WcMatrix();
      m.fixedColWidths[0] = 160;
      int r = 0;

      // Groups are listed sorted by name; OrderBy leaves the source sequence from Rows_GetClone as
      // it is.
      foreach (FrRow rGroup in DB.Rn.group.cache.Rows_GetClone().OrderBy(g=>g.Get<string>("name")).ToList())
      {
        // The switch id is nn_ plus the groupid, and the start value is True or False from
        // Group2User.Contains(groupid, id).
        string idKey = "nn_" + rGroup.Get<Guid>("groupid").ToString();
        bool b = RM.Rn.Group2User.Contains(rGroup.Get<Guid>("groupid"), id);
        WcControlYesNo c = new WcControlYesNo(idKey, b.ToString());
        WcDataControl dc = new WcDataControl(rGroup.Get<string>("name"), c);
        m.Add(r++, 0, dc);
      }
      ret += m.ToString();

      // form-footer
      ret += "<div class='MxFooterBtn'>";
      ret += new WcButton("Gruppen Speichern", "SaveNnUpdate()").Get();
      ret += "</div>";

      return ret;
    }

    public override void Start()
    {
      log4net.ILog log =  log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
      if (!userRights.Allow("user")) return;

      headScripts.AddJsFile("/_scripts/WcControl.js");
      headScripts.AddJsFile("/_scripts/user_edit.js");

      StringAdd s = "";

      if (id == Guid.Empty)
      {
        headline.Text = "Neuen Benutzer anlegen:";
      }
      else
      {
        headline.Text = row.Get<string>("name") + ":";
      }

      s += Get_Edit();
      s += "<div class='MxFooterBtn'>";

      if (id != Guid.Empty)
      {
        s += new WcButton("Löschen", "DeleteRecord()") { Class = "btn grey" }.Get();
      }
      s += new WcButton("Speichern", "SaveRecord()").Get();
      s += "</div>";
      s += "<div id='flashalertbox'></div>";

      // Group membership is shown only for a stored user, since Get_Groups keys the links by id.
      if (id != Guid.Empty)
        s += Get_Groups();
      
      content.Text += s;
    }
    
  }
}
