/*
 * Supplies the page template and fills its brace placeholders. Get_HtmlTemplate loads the file
 * named by MasterFileName through the request's loader. If no name is set or the loaded text is
 * empty, it builds a built-in form layout. Render adds globalhead and empty defaults for the
 * standard keys to the caller's dictionary, then replaces each {key} in the template.
 */
using System;
using System.Collections.Generic;
using Zenriren.Basic;

namespace Zenriren.Web
{
    public class HttpPageMaster
    {
        public HttpRequestWrapper req { get; set; }
        public HttpPageMaster(HttpRequestWrapper _req)
        {
            req = _req;
        }

        /// <summary>
        /// Choose which stylesheet and script tags AddGobalMakros puts into globalhead.
        /// </summary>
        public bool withStylesCss = true;
        public bool withJquery = true;
        public bool withJsPpBase = true;


        string _MasterFileName{get; set;}
        /// <summary>
        /// A non-empty name clears all three flags. Setting it back to empty does not restore them,
        /// so flags wanted with a custom template must be set after the name.
        /// </summary>
        public string MasterFileName 
        {
            get { return _MasterFileName; }
            set
            {
                _MasterFileName = value;
                if (!string.IsNullOrEmpty(value))
                {
                    withStylesCss = false;
                    withJquery = false;
                    withJsPpBase = false;
                }
            }
        }




        public string Get_HtmlTemplate()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            string ret = "";

            if (!string.IsNullOrEmpty(MasterFileName))
            {
                ret = req.Loader.GetContent_Text(MasterFileName, true);
                log.Debug("Use MasterTemplate, Size: " + ret.Length.ToString("N0"));   
            }

            // Also covers a template file that loads as empty text.
            if (string.IsNullOrEmpty(ret))
            {
                ret += "<!DOCTYPE html>\r\n";
                ret += "<html>\r\n<head>\r\n";
                ret += "    <title>{title}</title>\r\n";
                ret += "	<meta charset=\"utf-8\" />\r\n";

                ret += "    {globalhead}{head}\r\n";
                ret += "    {headscripts}\r\n";
                ret += "</head>\r\n<body>\r\n";

                // An empty action posts back to the current URL, and the two hidden fields below
                // are read back by Init on that post.
                ret += "    <form name='form0' method='post' action=''>\r\n";
                
                ret += "    <input type='hidden' name='PageAction' value='' />\r\n";
                ret += "    <input type='hidden' name='PageActionParameter' value='' />\r\n";
                ret += "    <div id='menu'>{menu}</div>\r\n";
                ret += "    <div id='flashinfo'>{flashinfo}</div>\r\n";
                ret += "    <div id='headline'>{headline}</div>\r\n";
                ret += "    <div id='contentBefore'>{contentBefore}</div>\r\n";
                ret += "    <div id='content'>{content}</div>\r\n";
                ret += "    <div id='contentAfter'>{contentAfter}</div>\r\n";
                ret += "    <div id='footer'>{footer}</div>\r\n";
                ret += "    </form>\r\n";


                ret += "</body>\r\n</html>";
            }

            return ret;
        }

        /// <summary>
        /// Modifies the caller's dictionary. Dictionary.Add throws if "globalhead" is already
        /// present, so a page's contentDictionary must not use that key.
        /// </summary>
        public void AddGobalMakros(Dictionary<string, string> dct)
        {
            StringAdd globalhead = "";
            if (this.withStylesCss) globalhead += "<link href=\"/_styles/styles.css\" rel=\"stylesheet\"/>\r\n";
            if (this.withJquery) globalhead += "<script src=\"/_scripts/jquery-1.8.3.js\" type=\"text/javascript\"></script>\r\n";
            if (this.withJsPpBase) globalhead += "<script src=\"/_scripts/Zenriren.Base.js\" type=\"text/javascript\"></script>\r\n";
            dct.Add("globalhead", globalhead);

            string[] keys = new string[] { "title", "head", "headscripts",
                "menu", "flashinfo", "headline", "contentBefore", "content", "contentAfter", "footer" };

            // Fills missing standard keys with empty strings so those placeholders are removed
            // rather than left in the output.
            foreach (var keyItem in keys) { if (!dct.ContainsKey(keyItem)) dct.Add(keyItem, ""); }
        }




        public string Render(string html, Dictionary<string, string> dct)
        {
            AddGobalMakros(dct);

            // Placeholders are delimited by single braces, matching the form used in the default
            // template.
            StringMakroReplacer smr = new StringMakroReplacer(html, "{", "}");

            bool IsNext = true;
            while (IsNext)
            {
                StringMakroReplacer.Match m = smr.Get_Next();
                // The loop ends when no further match is found; an empty "{}" and a placeholder
                // with no key in the dictionary are left as they are.
                if (!m.Found) IsNext = false;
                else
                {
                    // m.Content is the text between the braces, used as the dictionary key.
                    if (dct.ContainsKey(m.Content))
                        m.Replace(dct[m.Content]);
                }
            }
            return smr.Result;
        }

    }
}
