/*
 * Builds tabbed markup. Add appends text to the current tab, NewTab closes that tab and names the
 * next, and Get closes the last tab and wraps all menu links and content divs. Each stored tab
 * takes the next TabCounter number, shared by its menu link id, its content div id and its
 * htmlregister_show call. The constructor adds the tab script to the page head unless
 * "HtmlRegister.js" already appears there.
 */
namespace Zenriren.Web {
  using System;
  using LogManager = log4net.LogManager;

  public class HtmlRegister {
    private int TabCounter;

    private string Content = "";
    private string TabMenu = "";
    private string ActTabMenu = "";
    private string ActTabContent = "";

    public HtmlRegister(IContentplaces contentplaces) {
      if(contentplaces.HtmlHead.ToString().IndexOf("HtmlRegister.js") < 0) {
        contentplaces.HtmlHead.Append(new HtmlTag("script") { src = "../_scripts/HtmlRegister.js", type = "text/javascript" }.Get());
      }
    }

    public void Add(string NewContent) {
      ActTabContent += NewContent;
    }
    public void NewTab(string MenuText) {
      LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType).Debug("New Tab:" + MenuText);
      AddActualTab();
      ActTabMenu = MenuText;
    }

    private void AddActualTab() {
      var log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

      // A tab lacking text or label is dropped without using a number, so text added before the
      // first NewTab is discarded.
      if (ActTabContent.Length == 0 || ActTabMenu.Length == 0) {
        log.Debug("Skipping Tab: " + TabCounter);
      }
      else {
        log.Debug("Adding Tab: " + TabCounter);
        string aClass = "htmlregister_menu";

        TabMenu += "<a id=\"id_htmlregister_menu_" + TabCounter + "\" href=\"javascript:htmlregister_show('" + TabCounter + "');\" class=\"" + aClass + "\">" + ActTabMenu + "</a>";

        string str = "";
        str += "<div id=\"id_htmlregister_content_" + (TabCounter) + "\" class='htmlregister_content'>";
        str += ActTabContent;
        str += "</div>";

        Content += str;
        TabCounter++;
      }

      ActTabContent = "";
      ActTabMenu = "";
    }
    public string Get() {
      var log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
      // Get flushes the pending tab, so it has to come after the last Add.
      AddActualTab();
      string rv = "";
      rv += "\r\n<div id='dv_htmlregisterstage'>\r\n";
      rv += "\r\n<div id='dv_htmlregister_menues'>\r\n";
      rv += TabMenu;
      rv += "\r\n</div>\r\n";
      rv += "<div id='dv_htmlregister_contents'>\r\n";
      rv += Content;
      rv += "\r\n</div>";
      rv += "\r\n</div>\r\n";
      log.Debug("Tabcounter: " + TabCounter);
      return rv;
    }

  }
}
