// The smallest host of the WebForms page base (Zenriren.Web.HtmlpageBase) for the library test:
// one page, its master, the content places the page base writes to, and a controller with a
// login and one action. The page serves the site's start (Default.aspx) and, needing a login
// there, its folder konto/; without a login konto/ sends the browser to the start ("../").
using System;
using System.Text;
using System.Web.UI;
using Zenriren.Basic;
using Zenriren.FrData;
using Zenriren.Web;

/// <summary>
/// One StringBuilder for each content place the page base writes to; the constructor calls Clear so
/// that none of them is null.
/// </summary>
public class Contentplaces : IContentplaces
{
    public StringBuilder HtmlHead { get; set; }
    public StringBuilder FlashInfo { get; set; }
    public StringBuilder MenuHead { get; set; }
    public StringBuilder Menu { get; set; }
    public StringBuilder MenuMain { get; set; }
    public StringBuilder MenuSub { get; set; }
    public StringBuilder MenuContext { get; set; }
    public StringBuilder Headline { get; set; }
    public StringBuilder Content { get; set; }
    public StringBuilder Context { get; set; }
    public StringBuilder Debug { get; set; }

    public Contentplaces() { Clear(); }

    /// <summary>
    /// Replaces every builder with a new one rather than emptying the old ones, so a builder handed
    /// out earlier keeps its text.
    /// </summary>
    public void Clear()
    {
        HtmlHead = new StringBuilder(); FlashInfo = new StringBuilder(); MenuHead = new StringBuilder();
        Menu = new StringBuilder(); MenuMain = new StringBuilder(); MenuSub = new StringBuilder();
        MenuContext = new StringBuilder(); Headline = new StringBuilder(); Content = new StringBuilder();
        Context = new StringBuilder(); Debug = new StringBuilder();
    }
}

public class SiteMaster : MasterPage, IMaster
{
    public ISymbols symbols { get; set; }
    public IContentplaces Places { get; private set; }

    public void SetContent(IContentplaces cb) { Places = cb; }
}

public class CountController : ControllerBase
{
    /// <summary>
    /// LastResult is set at construction, so the page can read its Message before any action has
    /// run.
    /// </summary>
    public CountController(ISessionRequest request) : base(request) { LastResult = new MethodResult(false); }

    public override void Login()
    {
        // Reads the posted "user" field; an empty or missing value returns without setting a user,
        // and the page base decides what to report.
        string user = ISSi.PV.GetString("user", "");
        if (user.Length == 0) return;
        ISSa.userid = user;
        ISSi.userid = new FrVal(user);
    }

    public override void Logout()
    {
        // Clears userid on ISSa and sets an empty FrVal on ISSi.
        ISSa.userid = null;
        ISSi.userid = new FrVal();
    }

    public void Count()
    {
        // The count is stored as a string in the key-value store and a missing key counts as 0, so
        // the first call stores "1" and reports "Gezählt: 1".
        int count = ISSa.KeyValueStore.ContainsKey("count") ? int.Parse(ISSa.KeyValueStore["count"]) : 0;
        ISSa.KeyValueStore["count"] = (count + 1).ToString();
        LastResult = new MethodResult(false, "Gezählt: " + (count + 1));
    }
}

public class DefaultPage : HtmlpageBase
{
    public override IController New_Contoller() { return new CountController(isessionRequest); }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        // New places on every load, made before PageBase_MyInit so the page base has somewhere to
        // write; only paths containing /konto/ require a login.
        contentplaces = new Contentplaces();
        AuthNeeded = Request.Path.Contains("/konto/");
        // When the init returns false, no content is added for this request.
        if (!PageBase_MyInit()) return;
        contentplaces.Headline.Append(AuthOk ? "Angemeldet: " + isessionServer.userid : "Nicht angemeldet");
        string count = isessionServer.KeyValueStore.ContainsKey("count") ? isessionServer.KeyValueStore["count"] : "0";
        var register = new HtmlRegister(contentplaces);
        register.NewTab("Konto");
        register.Add("<p id='count'>" + count + "</p>");
        // The controller may be null, so the result line is added only when one exists.
        if (controller != null) register.Add("<p id='result'>" + controller.LastResult.Message + "</p>");
        contentplaces.Content.Append(register.Get());
    }

    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        // PageBase_MyPreRender runs before the places are handed to the master, so the master
        // receives whatever prerender added.
        PageBase_MyPreRender();
        ((IMaster)Master).SetContent(contentplaces);
    }
}
