/*
 * Renders the edit subframe for one user group: a name form, Delete and Save buttons and, for a
 * stored group, a yes/no switch per right. Page_Load reads the id, hands any Action_ request to a
 * reflected method and then builds the page in Start. Start uses the lazily cached row through
 * Get_Edit, and Get_Rights adds the nnupdate script variable next to the rights switches.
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
  public class group_edit_aspx: PageSubframe
  {
    public group_edit_aspx(HttpRequestWrapper req, HttpResponseWrapper resp)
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

    /// <summary>
    /// A PageAction starting with Action_ is taken as the name of a public parameterless method on
    /// this page's type, found by reflection and invoked on this instance. The return value only
    /// tells whether the prefix matched, not whether the call ran.
    /// </summary>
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
    /// Loaded on first read and kept in _row: a Guid.Empty id yields a new row from the table
    /// structure, any other id the row from Get_Key(id). Changing id after the first read does not
    /// reload it.
    /// </summary>
    public FrRow row
    {
      get
      {
        if (_row == null)
        {
          if (id == Guid.Empty)
          {
            _row = DB.Rn.group.Tabstruc.New_Row();
          }
          else
          {
            _row = DB.Rn.group.Get_Key(id);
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

      return s + m.ToString();
    }

    public string Get_Rights()
    {
      log4net.ILog log =  log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

      // Describes the link table groupright, keyed by groupid = id, with rightkey values; it
      // reaches the client as the JSON variable nnupdate.
      websrv_nnupdate objNnupdate = new websrv_nnupdate("groupright", "groupid", id, "rightkey");
      headScripts.Add_JsonVar("nnupdate", objNnupdate);

      StringAdd ret = "";

      ret += "<h5>Zugriffsrechte der Gruppe</h5>";

      WcMatrix m;
      m = new WcMatrix();
      m.fixedColWidths[0] = 500;
      int r = 0;

      foreach(string key in RM.Rn.RightKeyName.Keys)
      {
        // Each switch id is nn_ plus the right key, and its start value is the string form of
        // GroupHasRight, so True or False.
        string idKey = "nn_" + key;
        bool b = RM.Rn.GroupHasRight(id, key);
        WcControlYesNo c = new WcControlYesNo(idKey, b.ToString());
        WcDataControl dc = new WcDataControl(RM.Rn.RightKeyName[key], c);
        m.Add(r++, 0, dc);
      }
      ret += m.ToString();

      // form-footer
      ret += "<div class='MxFooterBtn'>";
      ret += new WcButton("Rechte Speichern", "SaveNnUpdate()").Get();
      ret += "</div>";

      return ret;
    }

    public override void Start()
    {
      log4net.ILog log =  log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
      if (!userRights.Allow("user")) return;

      headScripts.AddJsFile("/_scripts/WcControl.js");
      headScripts.AddJsFile("/_scripts/group_edit.js");

      StringAdd s = "";

      if (id == Guid.Empty)
      {
        headline.Text = "Neue Benutzergruppe anlegen:";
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

      // Rights are only listed when id is set; a new group gets just the name form and buttons.
      if (id != Guid.Empty)
        s += Get_Rights();

      content.Text += s;
    }
    
  }
}
