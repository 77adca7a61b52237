/*
 * Sets up a page that shows the protocol through a client-side grid rather than server-rendered
 * HTML. Page_Load runs the empty Webpage_Init, an optional reflection-based action and then Start.
 * Start loads the grid widget header and seite_prot2.js, then emits an empty div with id jqxgrid1
 * for them. GetProtDb and Get_ProtListe build the same SQLite-based HTML listing as on seite-prot,
 * but Start does not call them.
 */
using System;
using System.Linq;

using Zenriren.Basic;
using Zenriren.Math;
using Zenriren.Web;


using Zenriren.FrData;


namespace Zenriren.Project.DokWeb
{
    /// <summary>
    /// Summary description for Projekt.
    /// </summary>
    public class seite_prot2_aspx : PageFull
    {
       static public int clickCount = 0;

       public seite_prot2_aspx(HttpRequestWrapper req, HttpResponseWrapper resp)
          : base(req, resp)
       {
       }


       /// <summary>
       /// Page-Start mit Programmierung
       /// </summary>
       public override void Page_Load()
       {
          // Basisklasse
          this.Webpage_Init();

          // Parameter auswerten
          this.ProcessPageParameter();

          // .....
          this.Start();
       }


       /// <summary>
       /// Webseiten-Anpassung: Datenspeicher ...
       /// </summary>
       private void Webpage_Init()
       {
       }


       /// <summary>
       /// Parameterabfrage
       /// </summary>
       private bool ProcessPageParameter()
       {
          // Aktion: ?wa=aktion
          if (this.PageAction.Length > 0)
          {
             // Aktion auf diese Houdpage bestimmen und aufrufen
             try {  
                // ReflectedType of this private method is seite_prot2_aspx, which fixes the search
                // to this class.
                Type pageType = System.Reflection.MethodBase.GetCurrentMethod().ReflectedType;
                // DeclaredOnly keeps methods inherited from PageFull out of the search.
                System.Reflection.MethodInfo methInfo = pageType.GetMethod(this.PageAction, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly);
                // Parameterless public methods declared here qualify, among them GetProtDb and
                // Get_ProtListe. Overrides are rejected because their base definition sits in a
                // base class.
                if (methInfo != null && methInfo.GetParameters().Length == 0 && methInfo.GetBaseDefinition().DeclaringType == pageType)
                   methInfo.Invoke(this,null);
             }   
             catch (Exception) {  } 
            
             // Returns true for any non-empty action, matched or not.
             return true;
          }

          return false;
       }


       public FrDb GetProtDb()
       {
          // Absolute path of the SQLite file assigned below as the database.
          string webAppFile = "C:\\UserSharedProjects\\SampleClient\\1611-MocTest\\_Db-MocTest.db";

          // A fresh configuration per call, so every FrDb returned is a new object.
          ConfigFrDb config = FrDbmsManager.Rn.Get_ConfigNew(FrDbTypeEnum.Sqlite);
          config.Database = webAppFile;
          return config.Create_FrDb();
       }

       /// <summary>
       /// Proj-Liste
       /// </summary>
       /// <returns>Ergebnis Tabelle als HTML Table</returns>
       public string Get_ProtListe()
       {
          var log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

          StringAdd text = new StringAdd("");
          FrDb frDb= GetProtDb();

          // Version text ends with <br/> so the table names begin on a new line.
          text += frDb.Get_ServerVersion() + "<br/>";

          // Existiert Tabelle?
          text += string.Join("<br/>", frDb.Get_DbTables().Select(t=>t.Name).ToArray());

          FrResult frResult = frDb.New_Query("Select * from protokoll").Exe();

          // Converts the plain-text table into HTML and appends it after the version and names.
          return text + Func.Text2Html(FrFunc.Fr_ShowTableComplete(frResult));
       }


       public override void Start()
       {
          var log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

          // For this class the result is "<h1>PpTools21 seite_prot2_aspx:</h1>".
          this.headline.Text = "<h1>PpTools21 " + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + ":</h1>";

          // Grid header scripts are added before the page script so seite_prot2.js follows them in
          // the head.
          this.Add_JsWidgetHeader_Grid();
          headScripts.AddJsFile("/_scripts/seite_prot2.js");

          StringAdd text = new StringAdd("");

          // Liste
          text += "Seite-Prot2";
          // Empty container with the id jqxgrid1; this page writes no rows into it.
          text += "<div id=\"jqxgrid1\"></div>";

          this.content.Text += text;
       }
    }
}
