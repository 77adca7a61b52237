/*
 * Collects stylesheet links, script-file tags, inline JavaScript snippets and on-ready code for a
 * page head, and renders them as one string. Calls may come in any order. ToString always emits
 * the link and script-file tags first, then one script block holding the inline snippets, followed
 * by a single $(document).ready handler with every on-load snippet in the order it was added.
 */
using System;
using System.Web;

namespace Zenriren.Web
{
    public class HtmlHeadScripts
    {
        String javaScript = "";
        String cssLoadScripts = ""; // Css load Script 
        String OnLoad = "";      // javaScript OnLoad ($(document).ready..)

        /// <summary>
        /// Inline snippets come before the ready handler, so variables written by Add_JsonVar exist
        /// by the time on-load code runs.
        /// </summary>
        public String JavaScriptForHead { get { return "<script type=\"text/javascript\">\r\n" + javaScript + OnLoadScript + "\r\n</script>"; } }

        public String OnLoadScript
        {
            get
            {
                // With no on-load code, no empty ready handler is emitted.
                if (OnLoad.Length > 0) { return "\r\n$(document).ready(function() { \r\n" + OnLoad + "  }); "; }
                return "";
            }
        }


        /// <summary>
        /// Declared without override, so it runs only when called through an HtmlHeadScripts
        /// reference, not through object.
        /// </summary>
        public String ToString()
        {
            return cssLoadScripts + JavaScriptForHead;

        }
        public void AddCss(String FullPath)
        {
            cssLoadScripts += "<link rel=\"stylesheet\" href=\"" + FullPath + "\" type=\"text/css\" /> \r\n";
        }
        public void AddJsFile(String FullPath)
        {
            // Script files share the buffer with stylesheet links, so both kinds of tag come out
            // in call order ahead of the inline block.
            cssLoadScripts += "<script src=\"" + FullPath + "\"></script> \r\n";
        }

        /// <summary>
        /// $("#myId")....
        /// </summary>
        /// 
        public void Add(String _JavaScriptCode)
        {
            javaScript += "\r\n" + _JavaScriptCode;
        }


        public void Add_DatePickerActivate(String DatePickerId)
        {
            String Options = "showOn: 'button', buttonImage: '../_images/calendar_dropdown.gif', buttonImageOnly: true";
            Add_DatePickerActivate(DatePickerId, Options);
        }


        public void Add_DatePickerActivate(String DatePickerId, String Options)
        {
            // The id is escaped for a JavaScript string, but Options is pasted as written into the
            // body of the options object literal.
            Add("$(function() { $( '#" + HttpUtility.JavaScriptStringEncode(DatePickerId) + "' ).datepicker({ " + Options + " });  });");
        }


        public void Add_OnLoadRedirect(String RedirectUrl)
        {
            // JavaScriptStringEncode escapes quotes and backslashes, so the URL stays inside the
            // single-quoted literal.
            Add_OnLoad("window.location.href='" + HttpUtility.JavaScriptStringEncode(RedirectUrl) + "'; ");
        }
        public void Add_OnLoadOpen(String OpenUrl)
        {
            Add_OnLoad(" window.open('" + HttpUtility.JavaScriptStringEncode(OpenUrl) + "', 'NewMail', ''); ");
        }

        public void Add_OnLoad(String JScript)
        {
            OnLoad += JScript + "\r\n";
        }

        public void Add_JsonVar(String VariableName, Object ObjectToJson)
        {
            var op = new fastJSON.JSONParameters();
            op.UseOptimizedDatasetSchema = false;
            op.UseExtensions = false;
            op.UseFastGuid = false;
            op.UseUTCDateTime = false;

            // With UseExtensions off no type metadata is written, so the page gets a plain JSON
            // literal assigned to the variable.
            var j = fastJSON.JSON.Instance.ToJSON(ObjectToJson, op);
            Add("var " + VariableName + " = " + j + ";\r\n");
        }

    }

}
