/*
 * Keeps inline CSS declarations as a name-to-value dictionary, fills it from a "prop:value;"
 * string or from typed property setters, and writes it back in the same format. CssSet is the
 * single write path, used by the string parser and by every typed property. CssGet and Get both
 * treat an empty value as unset.
 */
using System;
using System.Collections.Generic;

namespace Zenriren.Web
{
    public class HtmlStyle
    {
        /// <summary>
        /// Keys are stored exactly as given, so "width" and " width" are separate entries.
        /// </summary>
        public Dictionary<string, string> Styles { get; set; }

        public HtmlStyle()
        {
            StyleInit();
        }

        public HtmlStyle(string cssString)
        {
            StyleInit();
            // The dictionary must exist before parsing, so StyleInit runs first.
            CssAddString(cssString);
        }

        private void StyleInit()
        {
            Styles = new Dictionary<string, string>();
        }

        /// <summary>
        /// add a cssString in format (prop1:value; prop2:value2;)
        /// An existing property is replaced
        /// </summary>
        /// <param name="cssString"></param>
        public void CssAddString(string cssString)
        {
            var logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType); // logger log4net
            foreach(string cpair in cssString.Split(';'))
            {
                string[] vpair = cpair.Split(':');
                if (vpair.Length == 2)
                {
                    CssSet(vpair[0], vpair[1]); // is replaced if existing
                }
            }
        }

        public bool HasStyles
        {
            get {
                // Entries with empty values still count, so this can be true while Get returns "".
                if (Styles.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public bool CssIsSet(string cssOption)
        {
            // An existing key whose value is empty counts as not set.
            if (Styles.ContainsKey(cssOption) && Styles[cssOption].Length > 0)
            {
                return true;
            }
            return false; // not existing
        }

        public void CssSet(string cssOption, string Value)
        {
            if(!Styles.ContainsKey(cssOption))
            {
                Styles.Add(cssOption, Value);
                return;
            }
            Styles[cssOption] = Value;
        }

        /// <summary>
        /// Returns "" both when the key is missing and when its value is empty, so callers cannot
        /// tell the two apart.
        /// </summary>
        public string CssGet(string cssOption)
        {
            if (CssIsSet(cssOption))
            {
                return Styles[cssOption];
            }
            return "";
        }

        public string Get()
        {
            string outp = "";
            foreach (var k in Styles.Keys)
            {
                // Empty values are left out, so setting a typed property to "" hides that
                // declaration from the output.
                if (Styles[k].Length > 0)
                {
                    outp += k + ":" + Styles[k] + ";";
                }
            }
            return outp;
        }

        public string ToString()
        {
            return Get();
        }

        /// <summary>
        /// Each property maps a C#-legal name to the CSS name, for example font_size to "font-size"
        /// and float_ to "float".
        /// </summary>
        public string width { get { return this.CssGet("width"); } set { this.CssSet("width", value); } }
        public string height { get { return this.CssGet("height"); } set { this.CssSet("height", value); } }
        public string margin { get { return this.CssGet("margin"); } set { this.CssSet("margin", value); } }
        public string padding { get { return this.CssGet("padding"); } set { this.CssSet("padding", value); } }
        public string font_size { get { return this.CssGet("font-size"); } set { this.CssSet("font-size", value); } }
        public string text_align { get { return this.CssGet("text-align"); } set { this.CssSet("text-align", value); } }
        public string font_family { get { return this.CssGet("font-family"); } set { this.CssSet("font-family", value); } }
        public string background_color { get { return this.CssGet("background-color"); } set { this.CssSet("background-color", value); } }
        public string color { get { return this.CssGet("color"); } set { this.CssSet("color", value); } }
        public string line_height { get { return this.CssGet("line-height"); } set { this.CssSet("line-height", value); } }
        public string border { get { return this.CssGet("border"); } set { this.CssSet("border", value); } }
        public string text_decoration { get { return this.CssGet("text-decoration"); } set { this.CssSet("text-decoration", value); } }
        public string float_ { get { return this.CssGet("float"); } set { this.CssSet("float", value); } }
        public string clear { get { return this.CssGet("clear"); } set { this.CssSet("clear", value); } }
    }
}
