/*
 * Builds a collapsible block: a div with a fresh Guid id and two links that both call HtmlMoreFlip
 * with that id. One link is shown while the div is hidden, the other while it is shown. DefaultOn
 * sets all three initial display styles together. Get_Links and Get_Div render the links and the
 * div separately, so they can be placed apart.
 */
namespace Zenriren.Web {
  using System;
  using System.Text;

  public class HtmlMore {
    public HtmlTag Div { get; set; }
    public string DivId { get { return Div.id.ToString(); } set { Div.id = value; } }
    public HtmlTag LinkOn { get; set; }
    public HtmlTag LinkOff { get; set; }

    public string LinkOnContent { set { LinkOn.Content = new StringBuilder(value); } }
    public string LinkOffContent { set { LinkOff.Content = new StringBuilder(value); } }

    public string ContentAdd { set { Div.ContentAdd = value; } }

    public string Get_Links { get { return LinkOn.Get() + LinkOff.Get(); } }
    public string Get_Div { get { return Div.Get(); } }

    public bool DefaultOn {
      set {
        if (value) {
          Div.style = "Display:block;";
          LinkOn.style = "Display:none;";
          LinkOff.style = "Display:block;";
        }
        else {
          Div.style = "Display:none;";
          LinkOn.style = "Display:block;";
          LinkOff.style = "Display:none;";
        }
      }
    }

    public HtmlMore() {
      Div = new HtmlTag("div") { id = Guid.NewGuid(), style = "Display:none;" };
      LinkOn = new HtmlTag("a") { id = DivId + "on", href_js = "HtmlMoreFlip('" + DivId + "')", style = "Display:block;" };
      LinkOff = new HtmlTag("a") { id = DivId + "off", href_js = "HtmlMoreFlip('" + DivId + "')", style = "Display:none;" };

    }
  }
}
