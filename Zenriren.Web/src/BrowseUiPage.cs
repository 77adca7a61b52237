/*
 * Builds an HTML page on top of HtmlTag.Page for a browser front end. The constructor injects
 * optional CSS, a JavaScript helper and a UTF-8 meta tag, and sets the page form to GET with
 * action "go:". Link and LinkTag overloads turn text plus QueryPara parameters into anchors
 * through BrowseUiControl. GetPaging and SearchBox compose such links into navigation bars, and
 * the Add methods append formatted HTML to bodyContent, so content is assembled by calling them in
 * display order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Zenriren.Basic;

namespace Zenriren.Web
{
    /// <summary>
    /// HTML Grundstuktur mit brosweruntersützenden Methoden
    /// </summary>
    public class BrowseUiPage : HtmlTag.Page, IHtmlTag
    {

        public bool CancelNavi;
        public bool RealWebserver;

        #region Styles
        /// <summary>
        /// The search and button classes defined here are the ones SearchBox and GetPaging emit,
        /// e.g. class='button' on every paging link.
        /// </summary>
        public string Get_Styles()
        {
            return @"
body, html { font-family: Calibri, Tahoma; font-size:13px; color:#333; }
h1 { font-size:14px; padding: 2px 0px 5px 0px; margin: 0px; }
h2 { font-size:13px; padding: 2px 0px 5px 0px; margin: 0px; }
a, a:visited, a:hover, a:active { color:#333; }
input.search { 
	padding: 0px 2px 0px 2px; width: 80px; border: 1px solid #666; 
	font-family: Tahoma; font-size:12px; color:#333;
	background-color:#f0f0f0; margin: 0px 2px 0px 2px;
}

a.button { 
	border: 1px solid #666; background-color:#eaeaea;
	padding: 1px 4px 1px 4px; margin: 2px 2px 2px 2px;
	text-decoration: none; border-radius: 2px;
}
table.htmltable {
    padding:0px; border-collapse:collapse;
    font-size:12px; margin: 3px 0px 3px 0px;
}
table.htmltable td {
    padding: 1px 3px 1px 3px; margin:0px;
    border:solid 1px #c0c0c0; vertical-align: top;
}
table.htmltable td.left {
    text-align:right;
}
table.htmltable tr.headline {
    background-color:#D0D0D0; font-weight:bolder;
}
.textright  { text-align:right; }
";
        }
        #endregion

        #region HTML-Script
        public string Get_Script()
        {
            // submitFld reads a field of the first form, appends it to baseQueryString with ? or &
            // depending on whether a query already exists, and navigates there. For example, field
            // search = "a b" with base "list?x=1" gives "list?x=1&search=a%20b".
            return @"
    function submitFld(fld, baseQueryString) {
        var val = document.forms[0][fld].value;
        var url = baseQueryString;
        if (url.indexOf('?') > -1) {
            url += '&';
        } else {
            url += '?';
        }
        url += fld + '=' + encodeURI(val);
        window.location.href = url;
    }
           
";
        }
        #endregion

        #region CONS
        public BrowseUiPage() : this(false)
        { }
        public BrowseUiPage(bool withoutStyles)
        {
            // withoutStyles true skips only the CSS; the script, the charset meta tag and the form
            // attributes are always set.
            if (!withoutStyles)
            {
                this.tagScriptStyle.ContentAdd = Get_Styles();
            }
            this.tagHead.AddSubContentTag("<meta charset=\"UTF-8\"/>");
            this.tagScriptJavascript.ContentAdd = Get_Script();
            // With GET, submitted form fields end up in the query string of the "go:" action URL.
            this.tagForm.Attr("method", "get");
 			this.tagForm.Attr("action", "go:");
        }
        #endregion

        #region Html-Element-Creation
        /// <summary>
        /// Returns einen Link als String
        /// </summary>
        /// <param name="text">Linktext, Text inmerhab des a-tag</param>
        /// <param name="paraKey">Querystring parameter (single-key = String)</param>
        /// <param name="paraVal">Querystring parameter (single-val = String)</param>
        public string Link(string text, string paraKey, string paraVal)
        {
            return BrowseUiControl.Get_LinkAction(text, new QueryPara(paraKey, paraVal));
        }
        /// <summary>
        /// Retruns einen Link als String
        /// </summary>
        /// <param name="text">Linktext, Text innerhal des a-tag</param>
        /// <param name="para">Querystring parameter Objekt QueryPara</param>
        public string Link(string text, QueryPara para)
        {
            return BrowseUiControl.Get_LinkAction(text, para);
        }


        /// <summary>
        /// gibt einen html-String des Links
        /// </summary>
        public string Link(string text, QueryPara para, string paraKey, object paraVal)
        {
            // Add writes into the QueryPara passed in, so the caller's object keeps the extra
            // parameter; pass a Clone() when the same QueryPara is reused for several links.
            para.Add(paraKey, paraVal.ToString());
            return BrowseUiControl.Get_LinkAction(text, para);
        }

        /// <summary>
        /// javascript: wird vorangesetzt mit " oder '
        /// </summary>
        /// <param name="text">Linktext des a-Tag</param>
        /// <param name="javaScript">Javascript ohne javascript: Syntax</param>
        public string Link(string text, string javaScript)
        {
            string sep = "'";
            // The quote around the href is chosen to differ from quotes inside the script.
            // alert('x') yields href="javascript:alert('x')"; otherwise single quotes are used.
            if (javaScript.Contains(sep)) { sep = "\""; }
            return "<a href=" + sep + "javascript:" + javaScript + sep + ">" + text + "</a>";
        }

        /// <summary>
        /// Rückgabe eines Links als Html-String.
        /// </summary>
        /// <param name="text">Linktext</param>
        public string Link(string text)
        {
            return BrowseUiControl.Get_LinkAction(text, new QueryPara());
        }

        public HtmlTag LinkTag(string text, QueryPara para)
        {
            return BrowseUiControl.Get_LinkTag(text, para);
        }

        public HtmlTag LinkTag(string text, string cssClass, QueryPara para)
        {
            HtmlTag link = BrowseUiControl.Get_LinkTag(text, para);
            link.Class = cssClass;
            return link;
        }

        public HtmlTag LinkTag(string text, string cssClass, QueryPara para, string paraKey, object paraVal)
        {
            // The indexer sets paraKey on the passed QueryPara. GetPaging passes a fresh Clone()
            // for each call, so its four links carry different page offsets.
            para[paraKey] = paraVal.ToString();
            HtmlTag link = BrowseUiControl.Get_LinkTag(text, para);
            link.Class = cssClass;
            return link;
        }


        /// <summary>
        /// HTML-Zeilenumbruch
        /// </summary>
        public string BR { get { return "<br/>"; } }
        /// <summary>
        /// Anhängen eines Zeilenumbruchs
        /// </summary>
        public string Br(string tx) { return tx + "<br/>"; }
        /// <summary>
        /// anhängen zwei Zeilenumbrüch
        /// </summary>
        public string Br2(string tx) { return tx + "<br/><br/>"; }
        /// <summary>
        /// Erzeugt einen HTML-Fett-Text
        /// </summary>
        public string B(string tx)
        {
            return new HtmlTag("b", tx).Get();
        }
        /// <summary>
        /// HTML-Paragraph
        /// </summary>
        public string P(string tx) { return new HtmlTag("p", tx).Get(); }
        /// <summary>
        /// HTML- Überschrift 1
        /// </summary>
        public string H1(string tx) { return new HtmlTag("h1", tx).Get(); }
        /// <summary>
        /// HTML-Überschrift 2
        /// </summary>
        public string H2(string tx) { return new HtmlTag("h2", tx).Get(); }
        #endregion

        /// <summary>
        /// gibt einen Pagingtext zurück
        /// </summary>
        public string GetPaging(QueryPara para, string pageIxFld, int pageSize, int maxRec)
        {
            // curPage is a record offset, not a page number: it starts at 0 and moves in steps of
            // pageSize. A missing parameter means the first page.
            int curPage = 0;
            if (para.Contains(pageIxFld))
            {
                curPage = para.Get<int>(pageIxFld);
            }
            // With pageSize 10, maxRec 35 and curPage 20, prevPage is 10 and nextPage is 30. At
            // curPage 5, prevPage clamps to 0; at curPage 30, nextPage stays 30 instead of 40.
            int prevPage = curPage < pageSize ? 0 : curPage - pageSize;
            // (35 - 1) / 10 * 10 = 30 is the offset of the last page. pageSize must be positive: 0
            // throws DivideByZeroException once maxRec > 0. maxRec 0 gives a last offset of 0.
            int lastPageSeiteStart = maxRec > 0 ? ((maxRec - 1) / pageSize) * pageSize : 0;
            int nextPage = (curPage + pageSize) > lastPageSeiteStart ? lastPageSeiteStart : curPage + pageSize;

            // Each link gets its own Clone(), so the offset set by LinkTag does not leak into the
            // other links or into the caller's para.
            StringAdd pagingLinks = "" +
                LinkTag("«", "button", para.Clone(), pageIxFld, 0).Get() +
                LinkTag("<", "button", para.Clone(), pageIxFld, prevPage).Get() +
                LinkTag(">", "button", para.Clone(), pageIxFld, nextPage).Get() +
                LinkTag("»", "button", para.Clone(), pageIxFld, lastPageSeiteStart).Get()
                + " &nbsp;";
            // Positions are shown one-based: curPage 30, pageSize 10 and maxRec 35 give 31-35/35
            // after capping, and maxRec 0 gives 1-0/0. N0 adds the current culture's group
            // separators.
            int curStart = curPage + 1;
            int curEnde = curStart + pageSize - 1;
            if (curEnde > maxRec) curEnde = maxRec;
            string txPages =
                curStart.ToString("N0") + "-" +
                curEnde.ToString("N0") + "/" +
                maxRec.ToString("N0");
            return pagingLinks + txPages + BR;
        }





        public string SearchBox(string title, QueryPara basepara)
        {
            StringAdd str = "";
            string searchValue = "";
            // Rebuilding from the query string gives a separate object, so removing "search" below
            // leaves basepara unchanged.
            QueryPara searchPara = new QueryPara(basepara.ToQueryString());
            if (searchPara.Contains("search"))
            {
                searchValue = searchPara["search"];
                searchPara.Para.Remove("search");
            }
            string basePara = searchPara.ToQueryString();

            // HtmlAttributeEncode keeps quotes or angle brackets in the current search text from
            // ending the value attribute early.
            str += title + @"<input class='search' name='search' id='search' type='text' value='"
                + HttpUtility.HtmlAttributeEncode(searchValue) + "'>";

            HtmlTag linkLeer = this.LinkTag("", searchPara);


            // Go runs submitFld with the href of a link built without search as its base, so the
            // typed text is appended as a fresh search parameter. The doubled quotes in the
            // verbatim string become literal quotes in the JavaScript.
            str += string.Format(@"<a class='button' href='javascript:submitFld(""search"", ""{0}"");'>Go</a>", linkLeer.href);


            // X links to the same parameters minus search, which clears the current search.
            HtmlTag link = this.LinkTag("X", searchPara);
            link.Class = "button";
            str += link.Get() + "<br/>";


            return str;
        }

        #region „ContentBuilder“-Methods
        /// <summary>
        /// Each method appends to bodyContent in call order; nothing is escaped, so htmlTx must
        /// already be HTML.
        /// </summary>
        public void Add(string htmlTx) { bodyContent += htmlTx; }
        public void AddBr(string htmlTx) { bodyContent += Br(htmlTx); }
        public void AddBr2(string htmlTx) { bodyContent += Br2(htmlTx); }
        public void AddBold(string htmlTx) { bodyContent += B(htmlTx); }
        public void AddBoldBr(string htmlTx) { bodyContent += Br(B(htmlTx)); }
        public void AddLink(string text, string paraKey, string paraVal) { bodyContent += Link(text, paraKey, paraVal); }
        public void AddLink(string text, QueryPara para) { bodyContent += Link(text, para); }
        public void AddLinkBr(string text, string paraKey, string paraVal) { bodyContent += Br(Link(text, paraKey, paraVal)); }
        public void AddLinkBr(string text, QueryPara para) { bodyContent += Br(Link(text, para)); }
        public void AddLinkBr(string text) { bodyContent += Br(Link(text)); }
        public void AddBr() { Add(BR); }
        #endregion
    }


}
