/*
 * Hosts a WinForms WebBrowser whose pages talk back to the application through links. Links built
 * with the "go:" scheme are caught in Navigating, parsed into a QueryPara and passed to the
 * LinkAction delegate, and whatever the delegate returns is written back into the browser as HTML
 * by ProcessActionResult. The static IsBrowserFake flag is shared by every instance, set by
 * whichever constructor ran last, and decides whether the link helpers emit "go:" links or
 * "index.proc?" links.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using log4net;

namespace Zenriren.Web
{
    public partial class BrowseUiControl : UserControl
    {
        public BrowseUiControl()
        {
            IsBrowserFake = true;
            InitializeComponent();
        }

        public BrowseUiControl(LinkAction linkAction)
        {
            this.linkActionDelegate = linkAction;
            IsBrowserFake = true;
            InitializeComponent();
        }

        /// <summary>
        /// Switches the shared flag to false, so the static link helpers build "index.proc?" links
        /// for every instance from now on.
        /// </summary>
        public BrowseUiControl(HttpSrv2 _httpSrv)
        {
            IsBrowserFake = false;
            InitializeComponent();
        }

        private LinkAction linkActionDelegate { get; set; }

        /// <summary>
        /// Static, so one constructor call changes link generation for all controls in the process.
        /// </summary>
        public static bool IsBrowserFake { get; set; }

        /// <summary>
        /// Normalerweise setzt der WebServer den Userctrl.SetContent
        /// Aber bei einer Url (z.B. Ajax-Call) bleibt das Navigate nicht aus.
        /// Die Normale Arbeitsweise mit Kontensteuerung wird dadurch nicht umgangen.
        /// </summary>
        /// <param name="htmlContent"></param>
        public void SetContent(string htmlContent)
        {
            this.webBrowser.DocumentText = htmlContent;
        }

        public void SetUrl(string url)
        {
            // new Uri throws UriFormatException for relative or malformed strings.
            SetUrl(new Uri(url));
        }

        public void SetUrl(Uri uri)
        {
            this.webBrowser.Url = uri;
        }

        public static string Get_LinkAction(string text, QueryPara para)
        {
            if (IsBrowserFake)
            {
                // For para text "id=5" this yields href "go:id=5"; Navigating strips the first
                // three characters and gets "id=5".
                return string.Format("<a href='go:{0}'>{1}</a>", para.ToString(), text);
            }
            else
            {
                return string.Format("<a href='index.proc?{0}'>{1}</a>", para.ToString(), text);
            }
        }

        public static HtmlTag Get_LinkTag(string text, QueryPara para)
        {
            var tag = new HtmlTag("a");
            if (IsBrowserFake)
            {
                // Unlike Get_LinkAction this inserts "?", so "id=5" becomes "go:?id=5" and
                // Navigating passes "?id=5" to QueryPara.
                tag.href = "go:?" + para.ToString();
                tag.ContentAdd = text;
                return tag;
            }
            else
            {
                tag.href = "index.proc?" + para.ToString();
                tag.ContentAdd = text;
                return tag;
            }
        }

        private void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            var log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
            var url = e.Url.ToString();
            log.Debug("Lnk: " + url);
            if (url.StartsWith("go:"))
            {
                var para2 = new QueryPara(url.Substring(3));
                ProcessPara(para2);
                // Cancelling keeps the browser from loading the go: URL; the page content comes
                // from ProcessPara instead.
                e.Cancel = true;
            }
            else
            {
                log.Debug("Normal-Url: " + e.Url.ToString());
            }
        }

        /// <summary>
        /// With no delegate, or a null result, the displayed content stays as it is.
        /// </summary>
        public void ProcessPara(QueryPara para)
        {
            var log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
            object result = null;
            if (this.linkActionDelegate == null)
            {
                log.Debug("No linkActionDelegate!");
            }
            else
            {
                result = this.linkActionDelegate(para);
            }
            if (result != null)
            {
                ProcessActionResult(result);
            }
        }

        /// <summary>
        /// Runs the delegate with an empty QueryPara.
        /// </summary>
        public void ProcessPara()
        {
            ProcessPara(new QueryPara());
        }

        public void ProcessActionResult(object res)
        {
            var log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
            // Checked again here because callers can invoke this method directly, not only through
            // ProcessPara.
            if ( res == null)
            {
                log.Debug("null Result - cancel");
                return;
            }
            if (res is string)
            {
                log.Debug("Result = String -> Set Content");
                this.SetContent((string)res);
                return;
            }
            if (res is BrowseUiPage)
            {
                log.Debug("Result = BrowseUiPage -> Set Content");
                BrowseUiPage page = (BrowseUiPage)res;
                // A page with CancelNavi set leaves the current content unchanged.
                if (!page.CancelNavi)
                {
                    this.SetContent(page.ToString());
                    return;
                }
                return;
            }
            else if (res is HtmlTag)
            {
                log.Debug("Result = HtmlTab-> Set Content");
                this.SetContent(((HtmlTag)res).ToString());
                return;
            }
            //Fallback:
            log.Debug("Result = " + res.GetType().Name + " Try .ToString()");
            // Any other type is rendered as its ToString() text.
            this.SetContent(res.ToString());
        }

        private void webBrowser_ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e)
        {
        }

        private void webBrowser_FileDownload(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The returned object may be a string, BrowseUiPage, HtmlTag, any other object or null,
        /// each handled by ProcessActionResult.
        /// </summary>
        public delegate object LinkAction(QueryPara para);
    }
}
