/*
 * Builds a demo page with a small form matrix and a save button, plus an optional action message.
 * Page_Load runs the empty Webpage_Init, dispatches an action named in the request and then Start.
 * Start registers seite1.js and appends the output of Get_ExampleMatrix to content. Action output
 * such as Action_Read goes to contentAfter, so it stays apart from that content.
 */
using System;

using Zenriren.Basic;
using Zenriren.Math;
using Zenriren.Web;


using Zenriren.FrData;


namespace Zenriren.Project.DokWeb
{
    /// <summary>
    /// Summary description for Projekt.
    /// </summary>
    public class seite1_aspx : PageFull
    {
       static public int clickCount = 0;

       public seite1_aspx(HttpRequestWrapper req, HttpResponseWrapper resp)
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
                // For this private method ReflectedType is seite1_aspx, keeping the search on this
                // class.
                Type pageType = System.Reflection.MethodBase.GetCurrentMethod().ReflectedType;
                // Only public instance methods written in this class are found, by case-sensitive
                // name.
                System.Reflection.MethodInfo methInfo = pageType.GetMethod(this.PageAction, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly);
                // Action_Read and Get_ExampleMatrix both qualify, being public, parameterless and
                // declared here; for Get_ExampleMatrix the returned HTML is discarded. Overrides
                // like Start are excluded.
                if (methInfo != null && methInfo.GetParameters().Length == 0 && methInfo.GetBaseDefinition().DeclaringType == pageType)
                   methInfo.Invoke(this,null);
             }   
             catch (Exception) {  } 
            
             // Any exception from lookup or invocation has been swallowed, so true only reports
             // that an action name was present.
             return true;
          }

          return false;
       }


       /// <summary>
       /// Runs when the request names Action_Read as the action, before Start.
       /// </summary>
       public void Action_Read()
       {
          var log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

          log.Debug("Start");

          StringAdd text = new StringAdd("");


          text += "<h4>ACTION TEST - EXECUTE ...</h4>";
          text += "<br><br>";

          // Appended to contentAfter, not content.
          this.contentAfter.Text += text;
       }


       /// <summary>
       /// Beispiel für Matrix.
       /// </summary>
       /// <returns></returns>
       public string Get_ExampleMatrix()
       {
          // The matrix places controls at the positions given in the Add calls below.
          var matrix = new WcMatrix();

          // Breite
          matrix.matrixTable.Style.CssSet("width", "500px");

          // Text control with id mc_1 and "test" as second argument.
          var form = new WcControlText("mc_1", "test");
          // Pairs the label "Name" with the control above.
          var col = new WcDataControl("Name", form);
          // Placed at (0, 0); the second field below goes to (1, 0).
          matrix.Add(0, 0, col);

          var form2 = new WcControlText("mc_2", "test");
          var col2 = new WcDataControl("Nachname", form2);
          matrix.Add(1, 0, col2);

          var text = new StringAdd("");

          text += matrix.ToString();

          // The second argument, TestButton(), is script code the button invokes, so TestButton
          // must exist in a script loaded on the page.
          var btSave = new WcButton("Speichern", "TestButton()");

          text += btSave.Get();
          // Empty div with id ajContent after the button.
          text += "<div id='ajContent'></div>";

          return text;
       }


       /// <summary>
       /// Teststart
       /// </summary>
       public override void Start()
       {
          var log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

          this.headline.Text = "<h1>PpTools21 " + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + ":</h1>";


          // Registered before the content is built, independent of the action dispatch.
          this.headScripts.AddJsFile("/_scripts/seite1.js");


          StringAdd text = new StringAdd("");

          text += "Seite -1";

          // Matrix, button and empty ajContent div follow the "Seite -1" text.
          text += Get_ExampleMatrix();

          this.content.Text += text;
       }


    }
}
