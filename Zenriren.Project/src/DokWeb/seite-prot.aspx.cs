/*
 * Shows the entries of the protokoll table from a fixed SQLite file as an HTML table. Page_Load
 * runs the empty Webpage_Init, dispatches an optional action and calls Start. Start sets the
 * headline, stops unless the user has the "user" right, and otherwise appends Get_ProtListe's
 * output. Get_ProtListe opens a fresh FrDb through GetProtDb and prints the server version and
 * table names before the query result.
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
    public class seite_prot_aspx : PageFull
    {
       static public int clickCount = 0;

       public seite_prot_aspx(HttpRequestWrapper req, HttpResponseWrapper resp)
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
                // ReflectedType here is seite_prot_aspx, so only this class is searched.
                Type pageType = System.Reflection.MethodBase.GetCurrentMethod().ReflectedType;
                // Finds a public instance method of the requested name that is declared in this
                // class itself.
                System.Reflection.MethodInfo methInfo = pageType.GetMethod(this.PageAction, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly);
                // GetProtDb and Get_ProtListe are public, parameterless and declared here, so both
                // pass this filter; Invoke discards their return value. Start and Page_Load are
                // excluded as overrides.
                if (methInfo != null && methInfo.GetParameters().Length == 0 && methInfo.GetBaseDefinition().DeclaringType == pageType)
                   methInfo.Invoke(this,null);
             }   
             catch (Exception) {  } 
            
             // Exceptions from the lookup or from the invoked method, which Invoke wraps, are
             // caught above, so true only means an action name was present.
             return true;
          }

          return false;
       }


       /// <summary>
       /// Each call builds a new SQLite configuration through FrDbmsManager.Rn and creates a new
       /// FrDb from it.
       /// </summary>
       public FrDb GetProtDb()
       {
          string webAppFile = "C:\\UserSharedProjects\\SampleClient\\1611-MocTest\\_Db-MocTest.db";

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

          // Server version first, then a line break.
          text += frDb.Get_ServerVersion() + "<br/>";

          // Existiert Tabelle?
          text += string.Join("<br/>", frDb.Get_DbTables().Select(t=>t.Name).ToArray());

          // Reads every column and row of protokoll.
          FrResult frResult = frDb.New_Query("Select * from protokoll").Exe();

          // The plain-text table from Fr_ShowTableComplete is turned into HTML before being
          // appended.
          return text + Func.Text2Html(FrFunc.Fr_ShowTableComplete(frResult));
       }


       /// <summary>
       /// Teststart
       /// </summary>
       public override void Start()
       {
          var log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

          // The headline is set before the rights check, so a refused user still sees it.
          this.headline.Text = "<h1>PpTools21 " + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + ":</h1>";
          // The protocol lists user logons and addresses, like the user pages.
          if (!userRights.Allow("user")) return;

          StringAdd text = new StringAdd("");

          // Liste
          text += "Seite -Prot";
          // Runs only after the rights check has passed.
          text += this.Get_ProtListe();


          this.content.Text += text;
       }
    }
}
