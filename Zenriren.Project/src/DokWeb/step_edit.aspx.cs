/*
 * Renders the edit subframe for one work step of a category: the step fields, a hidden category
 * field, Delete and Save buttons and a text preview of the category's steps. Webpage_Init reads id
 * and catid and publishes catid as a script variable before Start runs. Start then builds the form
 * through Get_Edit, whose row is loaded lazily. For a new row Get_Edit queues on-load calls that
 * fill in the category and step type on the client.
 */
using System;
using System.Collections.Generic;

using System.Data.SqlClient;
using System.Reflection;

using Zenriren;
using Zenriren.FrData;
using Zenriren.Web;
using Zenriren.Basic;

namespace Zenriren.Project.DokWeb
{
  public class step_edit_aspx: PageSubframe
  {
    public step_edit_aspx(HttpRequestWrapper req, HttpResponseWrapper resp)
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

      // catid comes through PvQv_Repost and serves as a script variable, as the filter for the
      // pre-step list and as the key for the preview.
      catid = PvQv_Repost<Guid>("catid");
      headScripts.Add_JsonVar("catid", catid);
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

    public Guid catid { get; set; }
    public Guid id { get; set; }

    FrRow _row { get; set; }
    public FrRow row
    {
      get
      {
        if (_row == null)
        {
          if (id == Guid.Empty)
          {
            _row = DB.Rn.step.Tabstruc.New_Row();
          }
          else
          {
            _row = DB.Rn.step.Get_Key(id);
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
      m.fixedColWidths[0] = 120;
      int r = 0;

      WcData wcData = new WcData(row);
      wcData.Add_HeadRecordData(headScripts);

      s += wcData.GetRowPrimaryKeyHidden().Get();

      // The hidden category field is marked as a data control and holds the row's catid; for a new
      // row it is set on load from the request catid further down.
      WcControl wcCatId = new WcControlHidden("wc_step_catid", row.Get<Guid>("catid").ToString());
      wcCatId.IsDataControl = true;
      s += wcCatId.RenderTag().Get();
            
      m.Add(r++, 0, wcData.GetControl("name", "Name"));

      m.Add(r++, 0, wcData.GetControl("steptyp", "Typ", DB.Rn.step.Get_StepTypDict()));
      m.Add(r++, 0, wcData.GetControl("stepoptions", "Optionen"));

      // Pre-step choices come from the other steps of catid, with the current row's stepid passed
      // in.
      m.Add(r++, 0, wcData.GetControl("prestepid", "Nur nach Schritt", DB.Rn.step.Get_OtherStepsDict(catid, row.Get<Guid>("stepid"), true)));
      // The answer list starts with a single empty entry.
      m.Add(r++, 0, wcData.GetControl("prestepanswer", "- Antwort", new Dictionary<string, string> { {"", "" }}));

      m.Add(r++, 0, wcData.GetControl("userights", "Zugriff einschränken", WcControlTyp.YesNo));


      if (row.IsNewRow)
      {
        // These WC.FieldSet calls run on client load and are only queued for new rows, setting the
        // category and a step type of 1.
        headScripts.Add_OnLoad("WC.FieldSet('wc_step_catid', '"+ catid +"');");
        headScripts.Add_OnLoad("WC.FieldSet('wc_step_steptyp', 1);");
      }

      // Two hidden info blocks follow the matrix: option hints with a sample semicolon list, and a
      // path template with placeholders in braces.
      return s + m.ToString() 
          + "<div id='info_option3' style='display:none;'>"
          +   "<h5>Antwort-Optionen, Semikolon getrennt:</h5>"
          +   "<p>Rot;Gelb;Grün</p>"
          +  "</div>"
          + "<div id='info_option5' style='display:none;'>"
          +   "<h5>Vorschau-Pfad:</h5>"
          +   "<p id='fnpreview'>\\Stb-ER-{jahr}-{monat}\\{partner}-{belegnr}-{zusatz}</p>"
          +  "<h5>Beispiel-Pfad (mit verfügbaren Variablen):</h5>"
          +  "<p>\\Stb-ER-{jahr}-{monat}\\{partner}-{belegnr}-{zusatz}</p>"
          +  "</div>"          
          ;
    }

    public override void Start()
    {
      log4net.ILog log =  log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
      if (!userRights.Allow("cat")) return;

      headScripts.AddJsFile("/_scripts/WcControl.js");
      headScripts.AddJsFile("/_scripts/step_edit.js");

      if (id == Guid.Empty)
      {
        headline.Text = "Neuen Arbeitsschritt anlegen:";
      }
      else
      {
        headline.Text = row.Get<string>("name");
      }

      StringAdd s = "";

      s += Get_Edit();
      s += "<div class='MxFooterBtn'>";

      if(id != Guid.Empty)
      {
        s += new WcButton("Löschen", "DeleteRecord()") { Class = "btn grey" }.Get();
      }

      s += new WcButton("Speichern", "SaveRecord()").Get();
      s += "</div>";
      s += "<div id='flashalertbox'></div>";

      s += "<h5>Schritt-Vorschau:</h5>";
      s += "<div id='steppreview'>";
      // The preview comes from StepInfo for catid and is turned from text into HTML by Text2Html.
      StepInfo step = StepInfo.GetStepInfo(catid);
      s += Func.Text2Html(step.ToString(0));
      s += "</div>";

      content.Text += s;
    }
    
  }
}
