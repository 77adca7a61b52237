/*
 * Builds HTML as a tree of elements and renders the tree to markup. Each element keeps a tag name,
 * an attribute dictionary, raw text content, an optional list of child elements, an HtmlStyle and
 * two flags, checked and selected. Init must run before any attribute call because it creates the
 * dictionary and the style object, and each constructor runs it. ToString renders the element's
 * content first and then each child's ToString, recursively. The named properties near the end are
 * shortcuts that write into the same attribute dictionary.
 */
using Zenriren.Basic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;

namespace Zenriren.Web
{
    public partial class HtmlTagBase : IHtmlTag
    {
        private string __tagName = "";
        public string tagName
        {
            get
            {
                return __tagName;
            }
            set
            {
                __tagName = value;
            }
        }
        
        private StringBuilder __Content = new StringBuilder();
        public StringBuilder Content
        {
            get
            {
                return __Content;
            }
            set
            {
                __Content = value;
            }
        }

        /// <summary>
        /// Write-only shortcut: each assignment appends to Content and keeps what was there, so
        /// ContentAdd="a"; ContentAdd="b" leaves "ab".
        /// </summary>
        public string ContentAdd
        {
            set
            {
                this.__Content.Append(value);
            }
        }

        private bool dolog = false; // bei true werden Protokolle in Tag.Select aufgegeben

        public StringBuilder ContentAfterSubHtmlTags = new StringBuilder(); // can be used by a derived class to add some html code after its content

        /// <summary>
        /// Maps attribute names to their string values. It is written out in ToString, and it is
        /// shared with the Attributes property and every named attribute property.
        /// </summary>
        protected Dictionary<string, string> AttrDict;
        /// <summary>
        /// Stays null until the first child or option is added. ToString treats null and empty the
        /// same way.
        /// </summary>
        public List<IHtmlTag> SubHtmlTags;

        public HtmlTagBase()
        {
            Init("");
        }

        public HtmlTagBase(string TagName)
        {
            Init(TagName);
        }

        /// <summary>
        /// Replaces the attribute dictionary and the style object on each call. If Init runs again,
        /// for example after base() has already run it, any attribute set before that call is lost.
        /// It does not touch Content or SubHtmlTags.
        /// </summary>
        public void Init(string TagName)
        {
            this.tagName = TagName;
            this.AttrDict = new Dictionary<string, string>();
            this.Style = new HtmlStyle();
        }

        /// <summary>
        /// Adds the attribute, or overwrites it if the name already exists, so the last value wins.
        /// The value is stored as its ToString() text, so a null value throws.
        /// </summary>
        public void Attr(string Attribute, object Value)
        {
            if (this.AttrDict.Keys.Contains<string>(Attribute))
            {
                this.AttrDict[Attribute] = Value.ToString();
            }
            else
            {
                this.AttrDict.Add(Attribute, Value.ToString());
            }
        }

        public void Attr_Delete(string Attribute)
        {
            if (this.AttrDict.Keys.Contains<string>(Attribute))
            {
                this.AttrDict.Remove(Attribute);
            }
        }

        /// <summary>
        /// Returns "" for an attribute that is not set, so a caller cannot tell "missing" from "set
        /// to empty".
        /// </summary>
        public string Attr_Get(string Attribute)
        {
            if (this.AttrDict.Keys.Contains<string>(Attribute))
            {
                return this.AttrDict[Attribute];
            }
            return "";
        }

        public object Attr_GetObj(string Attribute)
        {
            if (this.AttrDict.Keys.Contains<string>(Attribute))
            {
                return this.AttrDict[Attribute];
            }
            return "";
        }

        /// <summary>
        /// Adds the "data-" prefix to the name. For example Data("row", 5) stores data-row="5".
        /// </summary>
        public void Data(string DataAttribute, object Value)
        {
            string DataAtt = "data-" + DataAttribute;

            if (this.AttrDict.Keys.Contains<string>(DataAtt))
            {
                this.AttrDict[DataAtt] = Value.ToString();
            }
            else
            {
                this.AttrDict.Add(DataAtt, Value.ToString());
            }
        }

        /// <summary>
        /// Appends the children in array order through the single-tag overload.
        /// </summary>
        public void AddSubHtmlTag(IHtmlTag[] htmlTags)
        {
            foreach(IHtmlTag tg in htmlTags)
            {
                AddSubHtmlTag(tg);
            }
        }

        public void AddSubHtmlTag(IHtmlTag htmlTag)
        {
            if (this.SubHtmlTags == null)
            {
                this.SubHtmlTags = new List<IHtmlTag>();
            }

            this.SubHtmlTags.Add(htmlTag);
        }



        /// <summary>
        /// Option in Select:
        /// i.e. from db file
        /// </summary>
        /// <param name="DictkeyValue_Dictvalue_Descr"></param>
        /// <param name="Value"></param>
        public void AddOption(ArrayList DictkeyValue_Dictvalue_Descr, string Value)
        {
            // Each entry must be a DictionaryEntry with a string Key and a string Value. Any other
            // type throws InvalidCastException at the casts.
            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType); // logger log4net

            if (this.SubHtmlTags == null)
            {
                this.SubHtmlTags = new List<IHtmlTag>();
            }

            foreach (DictionaryEntry o in DictkeyValue_Dictvalue_Descr)
            {
                if (dolog)
                {
                    logger.Debug(this.name + "/" + this.id + ": " + o.Key + " == " + Value + " » " + ((string)o.Key == Value).ToString());
                }
                HtmlTag htm = new HtmlTag("Option");
                htm.Value = (string)o.Key;
                htm.Content.Append(WebUtility.HtmlEncode((string)o.Value));
                // Compares every entry, so if the list holds the same key twice, both options are
                // marked selected.
                if ((string)o.Key == Value)
                {
                    htm.Selected = true;
                }
                this.AddSubHtmlTag(htm);
            }
        }

        /// <summary>
        /// kv.key/kv.value
        /// </summary>
        /// <param name="KeyVisible_ValueValue"></param>
        /// <param name="Value"></param>
        public void AddOption(KeyValueList KeyVisible_ValueValue, string Value)
        {
            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType); // logger log4net

            if (this.SubHtmlTags == null)
            {
                this.SubHtmlTags = new List<IHtmlTag>();
            }

            // The roles are swapped compared with the other overloads: kv.key is the visible text
            // and kv.value becomes the option value.
            foreach (KeyValue kv in KeyVisible_ValueValue)
            {
                if (dolog)
                {
                    logger.Debug(this.name + "/" + this.id + ": " + kv.value + " == " + Value + " » " + ((string)kv.value == Value).ToString());
                }

                HtmlTag htm = new HtmlTag("Option");
                htm.Value = (string)kv.value;
                htm.Content.Append(WebUtility.HtmlEncode(kv.key));
                if ((string)kv.value == Value)
                {
                    htm.Selected = true;
                }
                this.AddSubHtmlTag(htm);
            }
        }

        /// <summary>
        /// Option in Select:
        /// i.e. from database with Key+Descr
        /// </summary>
        /// <param name="dctKeyDescr"></param>
        public void AddOption(Dictionary<string, string> dctKeyDescr, string Value)
        {
            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType); // logger log4net

            if (this.SubHtmlTags == null)
            {
                this.SubHtmlTags = new List<IHtmlTag>();
            }

            // Options follow the dictionary's key enumeration order. Keys are unique, so at most
            // one option can match Value.
            foreach (string key in dctKeyDescr.Keys)
            {
                HtmlTag htm = new HtmlTag("Option");
                htm.Value = key;
                htm.Content.Append(WebUtility.HtmlEncode(dctKeyDescr[key]));
                if (key == Value)
                {
                    htm.Selected = true;
                }
                this.AddSubHtmlTag(htm);
            }
        }

        /// <summary>
        /// i.e. from DataLayer.dctHarr
        /// </summary>
        /// <param name="opt"></param>
        /// <param name="selectedKey"></param>
        public void AddOption(KeyDescrList opt, IComparable selectedKey)
        {
            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType); // logger log4net

            if (this.SubHtmlTags == null)
            {
                this.SubHtmlTags = new List<IHtmlTag>();
            }

            // Keys are compared by their ToString text, so an int key 5 and a selectedKey of "5"
            // match. A null selectedKey throws.
            foreach (KeyDescr kd in opt)
            {
                HtmlTag htm = new HtmlTag("Option");
                htm.Value = kd.Key.ToString();
                htm.Content.Append(WebUtility.HtmlEncode(kd.Descr));
                if (kd.Key.ToString() == selectedKey.ToString())
                {
                    htm.Selected = true;
                }
                this.AddSubHtmlTag(htm);
            }
        }

        /// <summary>
        /// Swaps in a new empty list instead of clearing the old one, so any other holder of the
        /// previous list keeps its children.
        /// </summary>
        public void ClearSubHtmlTag()
        {
            this.SubHtmlTags = new List<IHtmlTag>();
        }

        /// <summary>
        /// Wraps the text in a "text" pseudo-element. ToString renders that element as bare content
        /// with no tag around it.
        /// </summary>
        public void AddSubContentTag(string Content)
        {
            HtmlTagBase h = new HtmlTagBase("text");
            h.Content.Append(Content);
            this.AddSubHtmlTag(h);
        }

        /// <summary>
        /// Renders this element and all of its children. Text content is not encoded, but attribute
        /// values are. An element with no content and no children becomes a self-closing tag.
        /// </summary>
        public string ToString()
        {
            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType); // logger log4net

            // A "text" element renders only its raw content and skips its attributes and children.
            if (this.tagName == "text")
            {
                return this.Content.ToString();
            }

            StringBuilder atts = new StringBuilder();

            // Moves the collected styles into the "style" attribute and drops the style object.
            // Later renders then reuse that attribute. Styles set afterwards through the style
            // property start in a new HtmlStyle and replace the attribute on the next render.
            if ((this.Style != null) && (this.Style.HasStyles))
            {
                this.Attr("style", this.Style.Get());
                this.Style = null; // deaktivieren, statt dessen style im Attr Liste nutzen!!!!!!!
            }

            foreach (string s in this.AttrDict.Keys)
            {
                // Only the value is HTML-encoded, not the name. For example, title a"b renders as
                // title="a&amp;quot;b" and is read back as a"b. Every attribute is followed by one
                // space.
                atts.Append(s + "=\"" + WebUtility.HtmlEncode(this.AttrDict[s]) + "\" ");
            }

            // Checked and selected are written as bare words after the dictionary attributes, with
            // no value.
            if (this._Checked)
            {
                atts.Append("checked ");
            }

            if (this._selected)
            {
                atts.Append("selected ");
            }

            
            StringBuilder subContent = new StringBuilder();
            // Own Content comes before the children. Setting both gives text followed by the child
            // markup.
            subContent.Append(this.Content);
            if ((this.SubHtmlTags != null) && (this.SubHtmlTags.Count > 0))
            {
                for (int i = 0; i < this.SubHtmlTags.Count; i++)
                {
                    subContent.Append(this.SubHtmlTags[i].ToString());
                }
            }
            
            string[] noSelfContainedTags = { "script", "textarea" };
            // The tag name is compared in lower case. An empty Script or textarea still gets a
            // closing tag, and other empty elements close themselves. For example, a span with no
            // attributes renders "\r\n<span />" when empty, and "\r\n<span >x</span>" when it
            // holds x.
            if ((subContent.Length > 0) || (noSelfContainedTags.Contains(this.tagName.ToLower())))
            {
                return "\r\n<" + this.tagName + " " + atts + ">" + subContent + "</" + this.tagName + ">";
            }
            return "\r\n<" + this.tagName + " " + atts + "/>"; // self contained tag
        }

        public string Get()
        {
            return this.ToString();
        }

        #region from HtmlTagBase.2: TagName, Attributes, Attr(key) and GetAttribute
        /// <summary>
        /// Alias for tagName.
        /// </summary>
        public string TagName { get { return tagName; } set { tagName = value; } }

        /// <summary>
        /// Returns the dictionary itself, not a copy, so edits through it change the rendered
        /// attributes. Setting it to null makes Attr(key) return "", while Attr_Get and ToString
        /// then need a dictionary again.
        /// </summary>
        public Dictionary<String, String> Attributes { get { return AttrDict; } set { AttrDict = value; } }

        /// <summary>
        /// Same lookup as Attr(key).
        /// </summary>
        public string GetAttribute(String _Key) {
            return Attr(_Key);
        }
        /// <summary>
        /// A missing attribute, or no attributes at all, reads as "".
        /// </summary>
        public string Attr(String _Key) {
            string retValue = "";
            if (this.Attributes != null) {
                if (Attributes.ContainsKey(_Key)) {
                    retValue = Attributes[_Key];
                }
            }
            return retValue;
        }
        #endregion

        /// <summary>
        /// Replaces every double quote with a single quote, so the script can sit inside a
        /// double-quoted attribute. For example, alert("hi") becomes alert('hi').
        /// </summary>
        protected string norm_javascript(string js)
        {
            return js.Replace('"', '\'');
        }

        public string align { get { return this.Attr_Get("align"); } set { this.Attr("align", value); } }
        public object alt { get { return this.Attr_GetObj("alt"); } set { this.Attr("alt", value.ToString()); } }
        public object border { get { return this.Attr_GetObj("border"); } set { this.Attr("border", value.ToString()); } }
        public string Class { get { return this.Attr_Get("class"); } set { this.Attr("class", value.ToString()); } }
        public string cols { get { return this.Attr_Get("cols"); } set { this.Attr("cols", value); } }
        public string colspan { get { return this.Attr_Get("colspan"); } set { this.Attr("colspan", value); } }
        public string cellpadding { get { return this.Attr_Get("cellpadding"); } set { this.Attr("cellpadding", value); } }
        public string cellspacing { get { return this.Attr_Get("cellspacing"); } set { this.Attr("cellspacing", value); } }
        /// <summary>
        /// The href also passes through norm_javascript, so any double quote in a URL becomes a
        /// single quote.
        /// </summary>
        public string href { get { return this.Attr_Get("href"); } set { this.Attr("href", this.norm_javascript(value)); } }
        public object height { get { return this.Attr_Get("height"); } set { this.Attr("height", value.ToString()); } }
        /// <summary>
        /// Wraps the script as a javascript URL. For example, Go('a') is stored as
        /// javascript:Go('a'); and the getter returns that whole href.
        /// </summary>
        public string href_js { get { return this.Attr_Get("href"); } set { this.Attr("href", "javascript:" + this.norm_javascript(value) + ";"); } }
        public object id { get { return this.Attr_Get("id"); } set { this.Attr("id", value.ToString()); } }
        public string name { get { return this.Attr_Get("name"); } set { this.Attr("name", value.ToString()); } }
        public object maxlength { get { return this.Attr_GetObj("maxlength"); } set { this.Attr("maxlength", value.ToString()); } }
        public string onchange { get { return this.Attr_Get("onchange"); } set { this.Attr("onchange", norm_javascript(value)); } }
        public string onclick { get { return this.Attr_Get("onclick"); } set { this.Attr("onclick", norm_javascript(value)); } }
        public string onkeydown { get { return this.Attr_Get("onkeydown"); } set { this.Attr("onkeydown", norm_javascript(value)); } }
        public string rows { get { return this.Attr_Get("rows"); } set { this.Attr("rows", value); } }
        public string rowspan { get { return this.Attr_Get("rowspan"); } set { this.Attr("rowspan", value); } }
        public string src { get { return this.Attr_Get("src"); } set { this.Attr("src", value); } }
        public string title { get { return this.Attr_Get("title"); } set { this.Attr("title", value); } }
        public string type { get { return this.Attr_Get("type"); } set { this.Attr("type", value); } }
        /// <summary>
        /// Stored under the key "Value" with a capital V, so it renders as Value="...".
        /// Attr_Get("value") does not find it.
        /// </summary>
        public string Value { get { return this.Attr_Get("Value"); } set { this.Attr("Value", value); } }
        public string valign { get { return this.Attr_Get("valign"); } set { this.Attr("valign", value); } }
        public object width { get { return this.Attr_Get("width"); } set { this.Attr("width", value.ToString()); } }

        /// <summary>
        /// Flags are kept outside the attribute dictionary and read only by ToString.
        /// </summary>
        protected bool _Checked;
        public bool Checked
        {
            get
            {
                return this._Checked;
            }
            set
            {
                this._Checked = value;
            }
        }

        protected bool _selected;
        public bool Selected
        {
            get
            {
                return this._selected;
            }
            set
            {
                this._selected = value;
            }
        }

        /// <summary>
        /// can be used like  any other attribute: Style.width=60;
        /// </summary>
        public HtmlStyle Style { get; set; }

        /// <summary>
        /// can be used the same way as tags like width, title etc;
        /// attr["style"] is set before in function Get();
        /// </summary>
        public object style { get { return this.Style.Get(); } 
            // Appends the CSS text to the style object. If ToString has already dropped the style
            // object, a new one is created first.
            set 
            {
                if (this.Style == null)
                {
                    this.Style = new HtmlStyle();
                }
                this.Style.CssAddString(value.ToString()); 
            }
        }
    }
}
