/*
 * Builds anchor tags and JavaScript call strings for the page functions Go and Go_ConfirmDelete.
 * Each call passes five arguments that are JavaScript-escaped and single-quoted. Link and button
 * helpers wrap that call in a javascript: href or a plain URL, and the button variants put an
 * image tag and a span-wrapped label inside an anchor with class "button".
 */
using System.Linq;
using System.Web;
using Zenriren.Basic;
using Zenriren.FrData;

namespace Zenriren.Web
{
    public class TagHelper2
    {
        ISessionRequest SSi;
        public TagHelper2()
        {
        }

        public TagHelper2(ISessionRequest _SSi)
        {
            SSi = _SSi;
        }
        /// <summary>
        /// Object arguments go through ToString. Example: GoScript("save", 5, "list.aspx", "", 12)
        /// gives "Go('save', '5', 'list.aspx','','12')".
        /// </summary>
        public string GoScript(string pageaction, object pageactionparameter, string targeturl, string controllername, object openrecordid)
        {
            return string.Format("Go('{0}', '{1}', '{2}','{3}','{4}')", HttpUtility.JavaScriptStringEncode(pageaction), HttpUtility.JavaScriptStringEncode(pageactionparameter.ToString()), HttpUtility.JavaScriptStringEncode(targeturl), HttpUtility.JavaScriptStringEncode(controllername), HttpUtility.JavaScriptStringEncode(openrecordid.ToString()));
        }
        public string GoHOpenRec(string title, string targeturl, object openrecordid)
        {
            // Opens a record with an empty action, action parameter and controller name.
            HtmlTag.AJS a = new HtmlTag.AJS(title, this.GoScript("", "", targeturl, "", openrecordid), "", "");
            return a.Get();
        }
        public string GoHref(string title, string pageaction, object pageactionparameter, string targeturl, string controllername, object openrecordid)
        {
            HtmlTag.AJS a = new HtmlTag.AJS(title, this.GoScript(pageaction, pageactionparameter, targeturl, controllername, openrecordid), "", "");
            
            return a.Get();
        }
        public string GoScript_ConfirmDelete(string pageaction, object pageactionparameter, string targeturl, string controllername, object openrecordid)
        {
            return string.Format("Go_ConfirmDelete('{0}', '{1}', '{2}','{3}','{4}')", HttpUtility.JavaScriptStringEncode(pageaction), HttpUtility.JavaScriptStringEncode(pageactionparameter.ToString()), HttpUtility.JavaScriptStringEncode(targeturl), HttpUtility.JavaScriptStringEncode(controllername), HttpUtility.JavaScriptStringEncode(openrecordid.ToString()));
        }

        public HtmlTag tagA(string Href, string Text)
        {
            HtmlTag a = new HtmlTag("a");
            a.href = Href;
            a.Content.Append(Text);
            return a;
        }
        public HtmlTag tagAGo(string Text, string pageaction, object pageactionparameter, string targeturl, string controllername, object openrecordid)
        {
            string javaskript = this.GoScript(pageaction, pageactionparameter, targeturl, controllername, openrecordid);
            // A trailing semicolon is added and the whole call becomes a javascript: URL.
            return tagA("javascript:" + javaskript + ";", Text);
        }

        public HtmlTag aButton(string Url, IHtmlTag ImgTag, string Text)
        {
            HtmlTag span = new HtmlTag("span");
            span.Content.Append(Text);
            // Text is appended as written into the span and follows the image markup.
            HtmlTag a = this.tagA(Url, ImgTag.ToString() + span.ToString());
            a.Class = "button";
            return a;
        }

        public HtmlTag aButtonGo(IHtmlTag ImgTag, string Text, string pageaction, string pageactionparameter, string targeturl, string controllername, object openrecordid)
        {
            HtmlTag span = new HtmlTag("span");
            span.Content.Append(Text);
            string javaskript = this.GoScript(pageaction, pageactionparameter, targeturl, controllername, openrecordid);
            HtmlTag a = this.tagA("javascript:" + javaskript + ";", ImgTag.ToString() + span.ToString());
            a.Class = "button";
            return a;
        }
        public IHtmlTag aButtonSubmit(string Url, IHtmlTag ImgTag, string Text)
        {
            HtmlTag span = new HtmlTag("span");
            span.Content.Append(Text);
            // Changes the caller's tag into an image input, which submits its form when clicked.
            ImgTag.tagName = "input";
            ImgTag.type = "image";
            ImgTag.Value = "Submit";
            return new HtmlTag.A(ImgTag.Get() + span.Get(), Url, "", "") { Class = "button" };
        }
    }
}
