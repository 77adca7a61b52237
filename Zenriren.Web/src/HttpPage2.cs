/*
 * Builds an HTML page response from one request. The constructor stores the request and response
 * wrappers and calls Init, which parses query and post parameters into QV and PV, creates the
 * master template helper and session request, and reads PageAction and PageActionParameter.
 * Derived pages fill title, the PpLiteral slots and contentDictionary. Page_Render then gathers
 * these into a dictionary with Render_Content2Dict, lets the master fill its template and writes
 * the result as text/html.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenriren.Basic;
using Zenriren.FrData;


namespace Zenriren.Web
{
    public class HttpPage2
    {
        protected HttpRequestWrapper RequestWrapper { get; set; }
        protected HttpResponseWrapper ResponseWrapper { get; set; }

        public HtmlDictionary PV { get; set; }
        public HtmlDictionary QV { get; set; }

        /// <summary>
        /// Looks up the key in PV, passing the QV value as the fallback argument, and converts the
        /// result to T through FrVal.
        /// </summary>
        public T PvQv<T>(string key)
        {
            return new FrVal(PV.GetString(key, QV.GetString(key))).Get<T>();
        }
        /// <summary>
        /// Checks only whether the key exists in either dictionary, not what its value is.
        /// </summary>
        public bool PvQvContains(string key)
        {
            if (PV.Contains(key)) return true;
            return QV.Contains(key);
        }
        /// <summary>
        /// Does the same lookup as PvQv and also appends a hidden field with the key and its string
        /// value to contentBefore. The default template places contentBefore inside its post form,
        /// so the value is sent again on the next post.
        /// </summary>
        public T PvQv_Repost<T>(string key)
        {
            FrVal PvQv = new FrVal(PV.GetString(key, QV.GetString(key)));

            contentBefore.Text.Append(new WcControlHidden(key, PvQv.Get<string>()).ToString());
            return PvQv.Get<T>();
        }

        /// <summary>
        /// Created in Init from PV, QV and a dictionary that holds only SCRIPT_NAME.
        /// </summary>
        public SessionRequestBase ssr { get; set; }

        /// <summary>
        /// Filled in Init from the fields of the same names, which the default template writes as
        /// hidden inputs.
        /// </summary>
        public string PageAction { get; set; }
        public string PageActionParameter { get; set; }

        public string title = "";

        /// <summary>
        /// Each slot's Text is exported under the same name as its field in Render_Content2Dict.
        /// </summary>
        public PpLiteral flashinfo = new PpLiteral();
        public PpLiteral menu = new PpLiteral();
        public PpLiteral headline = new PpLiteral();
        public PpLiteral contentBefore = new PpLiteral();
        public PpLiteral content = new PpLiteral();
        public PpLiteral contentAfter = new PpLiteral();
        public PpLiteral footer = new PpLiteral();

        public PpLiteral head = new PpLiteral();

        /// <summary>
        /// Does not call Init, so the wrappers, master, PV, QV and contentDictionary stay null
        /// until they are set some other way.
        /// </summary>
        public HttpPage2() { }
        public HttpPage2(HttpRequestWrapper _req, HttpResponseWrapper _resp)
        {
            this.RequestWrapper = _req;
            this.ResponseWrapper = _resp;
            Init();
        }

        public virtual void Init()
        {
            this.master = new HttpPageMaster(RequestWrapper);
            this.headScripts = new HtmlHeadScripts();
            QueryPara pq = new QueryPara(this.RequestWrapper.Request_ParaQuery);
            this.QV = new HtmlDictionary(pq.Para);

            QueryPara pp = new QueryPara(this.RequestWrapper.Request_ParaPost);
            this.PV = new HtmlDictionary(pp.Para);

            HtmlDictionary dictSessionVar = new HtmlDictionary();
            dictSessionVar.Add("SCRIPT_NAME", RequestWrapper.Request_Script);
            
            // Must come after PV and QV are built, because it receives both.
            ssr = new SessionRequestBase(PV, QV, dictSessionVar, null, null);
            this.PageAction = PV.GetString("PageAction", QV.GetString("PageAction"));
            this.PageActionParameter = PV.GetString("PageActionParameter", QV.GetString("PageActionParameter"));

            // Render_Content2Dict iterates this dictionary, so it must not be null.
            this.contentDictionary = new Dictionary<string, string>();
        }


        public virtual void Page_Load()
        {

        }
        public virtual void Page_PreRender()
        {

        }
        public virtual void Page_Render()
        {
            Dictionary<string, string> MasterDictionary = Render_Content2Dict();
            string html = this.master.Get_HtmlTemplate();

            string render = this.master.Render(html, MasterDictionary);
            this.ResponseWrapper.MimeType = "text/html";
            this.ResponseWrapper.TextContent = render;
        }


        public virtual void Start()
        {

        }

        public HttpPageMaster master { get; set; }

        public HtmlHeadScripts headScripts { get; set; }




        public Dictionary<string, string> contentDictionary { get; set; }
        /// <summary>
        /// Existing slot values and extra entries are merged: a key already present is appended to,
        /// so content "A" plus contentDictionary["content"] = "B" gives "AB". New keys become extra
        /// macros for a custom template.
        /// </summary>
        public virtual Dictionary<string, string> Render_Content2Dict()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();

            d.Add("title", title.ToString());
            d.Add("flashinfo", flashinfo.Text);

            d.Add("menu", menu.Text);
            d.Add("headline", headline.Text);
            d.Add("content", content.Text);
            d.Add("contentBefore", contentBefore.Text);
            d.Add("contentAfter", contentAfter.Text);
            d.Add("footer", footer.Text);


            d.Add("head", head.Text);
            d.Add("headscripts", headScripts.ToString());

            foreach (var key in contentDictionary.Keys)
            { if (d.ContainsKey(key)) d[key] += contentDictionary[key]; else d.Add(key, contentDictionary[key]); }
            


            return d;
        }
    }


    /// <summary>
    /// Text starts as a new StringAdd, so callers can append to it without creating it first.
    /// </summary>
    public class PpLiteral
    {
        public StringAdd Text { get; set; }
        public PpLiteral()
        { this.Text = new StringAdd(); }

    }
}
