/*
 * Renders a test page on the one-column master that shows the router's page list, a request
 * counter, the user name and a link that measures time between clicks. Page_Load sets the master
 * file, runs the empty Webpage_Init, dispatches an optional action and calls Start. The link built
 * in Start carries the current time with the action name Action_Test. On the next request
 * Action_Test parses that time back and shows how long ago it was.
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
    public class test_aspx : PageFull
    {
       /// <summary>
       /// Static, so every test_aspx instance in the process shares and increments this one count.
       /// </summary>
       static public int clickCount = 0;

       public test_aspx(HttpRequestWrapper req, HttpResponseWrapper resp)
          : base(req, resp)
       {
       }


       /// <summary>
       /// Page-Start mit Programmierung
       /// </summary>
       public override void Page_Load()
       {
          // Uses the one-column master instead of the default one.
          this.master.MasterFileName = "_styles\\master-col1.html";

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
                // ReflectedType is test_aspx here, so the lookup covers only this class.
                Type pageType = System.Reflection.MethodBase.GetCurrentMethod().ReflectedType;
                System.Reflection.MethodInfo methInfo = pageType.GetMethod(this.PageAction, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly);
                // Of this class's methods only Action_Test passes: it is public, parameterless and
                // not an override.
                if (methInfo != null && methInfo.GetParameters().Length == 0 && methInfo.GetBaseDefinition().DeclaringType == pageType)
                   methInfo.Invoke(this,null);
             }   
             catch (Exception) {  } 
            
             // True whenever an action was named, even when nothing ran.
             return true;
          }

          return false;
       }


       public void Action_Test()
       {
          var log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

          log.Debug("Start");

          StringAdd text = new StringAdd("");


          DateTime oldDate;
          // On failure TryParse sets oldDate to DateTime.MinValue, so a missing or bad parameter
          // gives the time since year 1.
          DateTime.TryParse(this.PageActionParameter, out oldDate);
          // For a link made at 10:00:00 and clicked at 10:00:05 the span is 00:00:05.
          TimeSpan span = DateTime.Now - oldDate;

          text += "<b>Zeit seit letztem Click: " + span.ToString() + "</b>";
          text += "<br><br>";

          this.contentAfter.Text += text;
       }


       /// <summary>
       /// Teststart
       /// </summary>
       public override void Start()
       {
          var log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

          this.headline.Text = "<h1>PpTools21 " + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + ":</h1>";

          StringAdd text = new StringAdd("");

          text += "<b>Scripte im Router:</b><br>";
          text += Get_PageList("<br/>");
          text += "<br><br>";

          // Post-increment prints the value before adding one: the first request shows 0, the next
          // 1.
          text += "Abruf: " + clickCount++ + " => " + System.DateTime.Now.ToString();
          text += "<br><br>";
          text += "User: " + this.AuthUserName;
          text += "<br><br>";
          text += "<a href='/'>EmptyLink</a>";
          text += "<br><br>";

          // DateTime.Now.ToString() uses the current culture and drops fractions of a second,
          // matching the DateTime.TryParse in Action_Test.
          var link = new HtmlTag.AGo("Action_Test", ssr.selfurl, "Action_Test", DateTime.Now.ToString(), "", "");
          text += link.Get();

          this.content.Text += text;
       }


    }
}
