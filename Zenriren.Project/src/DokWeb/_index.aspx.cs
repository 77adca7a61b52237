/*
 * Renders the start page of the test pages on the standard master template. Page_Load sets the
 * master file, runs the empty Webpage_Init, dispatches an optional action and then calls Start. An
 * action such as Action_Read therefore writes into contentAfter before Start fills the headline
 * and content. Dispatch uses reflection over this class's own public methods, so no mapping table
 * is kept.
 */
using System;

using Zenriren.Basic;
using Zenriren.Math;
using Zenriren.Web;


using Zenriren.FrData;


namespace Zenriren.Project.DokWeb
{
    /// <summary>
    /// Startseite der Testseiten
    /// </summary>
    public class test__index_aspx : HttpPage2
    {
       static public int clickCount = 0;

       public test__index_aspx(HttpRequestWrapper req, HttpResponseWrapper resp)
          : base(req, resp)
       {
       }


       /// <summary>
       /// Page-Start mit Programmierung
       /// </summary>
       public override void Page_Load()
       {
          // Set first, before the action dispatch or Start runs.
          this.master.MasterFileName = "_styles\\master-standard.html";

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
       /// <returns></returns>
       private bool ProcessPageParameter()
       {
          // Aktion: ?wa=aktion
          if (this.PageAction.Length > 0)
          {
             // Aktion auf diese Houdpage bestimmen und aufrufen
             try {  
                // ReflectedType of this private method is this page class, so the lookup only
                // searches test__index_aspx.
                Type pageType = System.Reflection.MethodBase.GetCurrentMethod().ReflectedType;
                // Public, Instance and DeclaredOnly restrict the search to public instance methods
                // written in this class, not inherited ones. The name match is case-sensitive.
                System.Reflection.MethodInfo methInfo = pageType.GetMethod(this.PageAction, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly);
                // Only parameterless methods qualify, and overrides like Start or Page_Load drop
                // out because their base definition lies in a base class; this leaves Action_Read,
                // so ?wa=Action_Read runs it.
                if (methInfo != null && methInfo.GetParameters().Length == 0 && methInfo.GetBaseDefinition().DeclaringType == pageType)
                   methInfo.Invoke(this,null);
             }   
             catch (Exception) {  } 
            
             // True whenever an action name was given, even if no method matched or the call
             // threw.
             return true;
          }

          return false;
       }


       public void Action_Read()
       {
          // The logger is named after this class via the declaring type.
          var log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

          log.Debug("Start");

          StringAdd text = new StringAdd("");


          text += "<h4>ACTION TEST - EXECUTE ...</h4>";
          text += "<br><br>";

          // Goes to contentAfter, apart from the content that Start writes afterwards.
          this.contentAfter.Text += text;
       }


       /// <summary>
       /// Teststart
       /// </summary>
       public override void Start()
       {
          var log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

          // For this class the result is "<h1>PpTools21 test__index_aspx:</h1>".
          this.headline.Text = "<h1>PpTools21 " + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + ":</h1>";

          StringAdd text = new StringAdd("");

          text += "TEST / Seite -1";

          this.content.Text += text;
       }


    }
}
