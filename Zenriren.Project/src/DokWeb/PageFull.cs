/*
 * Builds a one-page HTML page on the HttpPage2 base and fills the master template with a menu and
 * three content slots. The constructor first stores the request and response, because the user
 * lookup reads the request's identity. It then calls Init, resolves the user id (which may create
 * a user record) and builds the menu, which reads rights derived from that id. Callers fill the
 * slots through the helper methods. Page_PreRender then copies them into contentDictionary. The
 * user id and the rights are each fetched once and cached in private properties.
 */
using System;
using Zenriren.Web;
using Zenriren.Basic;
using System.Windows.Forms;
using Zenriren.FrData;
using System.Collections.Concurrent;
using System.Reflection;

namespace Zenriren.Project.DokWeb
{
    public class PageFull : HttpPage2
    {
        /// <summary>
        /// midButton grows with each midButtonAdd call. midContent and rightContent are replaced by
        /// the iframe helpers. A non-empty midHeadline wraps midContent at pre-render.
        /// </summary>
        public PpLiteral midButton = new PpLiteral();
        public PpLiteral midContent = new PpLiteral();
        public PpLiteral midHeadline = new PpLiteral();
        public PpLiteral rightContent = new PpLiteral();

        public PageFull(HttpRequestWrapper _req, HttpResponseWrapper _resp)
        {
            RequestWrapper = _req;
            ResponseWrapper = _resp;
            Init();
            // Reading the property forces the user lookup, and any user creation, now; the value
            // itself is discarded.
            var auid = AuthUserId;
            master.MasterFileName = @"_styles\master2-onepage.html";
            // Must run after the request is set, because Get_Menu reads userRights, which depends
            // on AuthUserId and so on the request's identity.
            this.Init_Content();
        }

        #region "User Authentication"

        public string AuthUserName
        {
            get
            {
                String logon = "Unknown";
                // If the context, user or identity is missing, the exception is logged as a
                // warning and "Unknown" is returned instead.
                try
                {
                    logon = RequestWrapper.Context.User.Identity.Name;
                }
                catch(Exception e)
                {
                    var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                    log.Warn(NetBaseObjects.PpString(e));
                }
                return logon;
            }
        }

        /// <summary>
        /// Guid.Empty marks "not fetched yet".
        /// </summary>
        private Guid _AuthUserId { get; set; }

        public Guid AuthUserId
        {
            get
            {
                if (_AuthUserId == Guid.Empty)
                {
                    var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                    log.Debug("Fetch UserId");
                    var template = DB.Rn.user.Get_ByLogon(AuthUserName);
                    // IsNewRow means no stored user matches the logon name.
                    if(template.IsNewRow)
                    {
                        // Anlegen des Benutzers
                        if(Rn.dokCacheResult.AU)
                        {
                            log.Debug("Found new User:" + AuthUserName);
                            // Benutzer entdeckt und angelegt 
                            template["userid"] = Guid.NewGuid();
                            template["domainlogon"] = AuthUserName;
                            template["name"] = AuthUserName;
                            // The first user becomes admin: with AdminCount() returning 0 the flag
                            // is 1, and every later user gets 0.
                            template["isadmin"] = DB.Rn.user.AdminCount() == 0 ? 1 : 0;
                            var result = DB.Rn.user.cache.Create(template);
                            log.Debug("Created User: " + result.Message);
                            // Update User Menu cache
                            RM.Rn.ReInitalize();
                        }
                        else
                        {
                            // Unbekannter Benutzer
                            template["userid"] = Guid.Empty;
                            template["domainlogon"] = "#Unknown#";
                            template["name"] = "#Unknown#";
                        }
                    }

                    // For the unknown-user placeholder this stays Guid.Empty, so every later read
                    // repeats the database lookup.
                    _AuthUserId = template.Get<Guid>("userid");

                }
                return _AuthUserId;
            }
        }
        #endregion

        /// <summary>
        /// A null value triggers a reload from RM.Rn on the next read; the setter lets a caller
        /// replace or clear the cached rights.
        /// </summary>
        private UserRights _userRights { get; set; }
        public UserRights userRights
        {
            get
            {
                if(_userRights == null)
                {
                    var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                    log.Debug("Initalizle User-Rights");
                    _userRights = RM.Rn.GetUserRights(AuthUserId);
                }
                return _userRights;
            }
            set
            {
                _userRights = value;
            }
        }

        public void midButtonAdd(String jref, String title)
        {
            // Each call appends one anchor plus a non-breaking space, so buttons appear in call
            // order. jref and title are inserted as given.
            midButton.Text += "<a class='btn orange' href='" + jref + "'><i class='material-icons right'>arrow_drop_down</i>" + title + "</a>&nbsp;";
        }

        public void midContentIFrame(string src)
        {
            midContent.Text = "<iframe id='imid' frameBorder='0' src='" + src + "'></iframe>";
        }

        public void rightContentIFrame(string src)
        {
            rightContent.Text = "<iframe id='iright' frameBorder='0' src='" + src + "'></iframe>";
        }

        public override void Page_PreRender()
        {
            contentDictionary.Add(@"midButton", midButton.Text.ToString());
            // This wrap has to happen before midContent is added to the dictionary below. With an
            // empty headline, midContent passes through unchanged.
            if (midHeadline.Text.sb.Length > 0)
            {
                midContent.Text = @"
                    <div class='section'>
                        <h4>" + midHeadline.Text + @"</h4>
                        <div class='divider'></div>
                        <div class='section'>
                            " + midContent.Text + @"
                        </div>
                    </div>";
            }
            contentDictionary.Add(@"midContent", midContent.Text.ToString());
            contentDictionary.Add(@"rightContent", rightContent.Text.ToString());
        }

        public string Get_PageList(string seperatorHmtl)
        {
            StringAdd o = "";
            foreach(Type t in MyWeb.router.lstPageClasses)
            {
                string theUrl = MyWeb.router.Type2Script(t);
                // The URL serves as both the link text and the target. The separator follows every
                // link, including the last, and an empty page list yields "".
                o += new HtmlTag.AGo(theUrl, theUrl, "").Get();
                o += seperatorHmtl;
            }
            return o;
        }

        public string Get_Menu()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            log.Debug("Adding Menu");

            StringAdd o = "";
            // The Dokumente and Info entries are always shown; the others depend on the rights
            // checked below.
            o += "<li class='clearfix'>" + new HtmlTag.AGo("Dokumente", "/index.aspx", "").Get() + "</li>";
            // The first userRights access here loads the rights for the current user.
            if (userRights.Allow("cat"))
            {
                o += "<li>" + new HtmlTag.AGo("Ordner", "/kategorien.aspx", "").Get() + "</li>";
            }
            if (userRights.Allow("partner"))
            {
                o += "<li>" + new HtmlTag.AGo("Partner", "/partner.aspx", "").Get() + "</li>";
            }
            // A single "user" right unlocks both the user and the group administration links.
            if (userRights.Allow("user"))
            {
                o += "<li>" + new HtmlTag.AGo("Benutzerverwaltung", @"/user.aspx", "").Get() + "</li>";
                o += "<li>" + new HtmlTag.AGo("Benutzergruppen", @"/group.aspx", "").Get() + "</li>";
            }
            o += "<li>" + new HtmlTag.AGo("Info", @"/info.aspx", "").Get() + "</li>";
            return o;
        }

        public void Init_Content()
        {
            this.menu.Text = this.Get_Menu();
        }

        public void Add_JsWidgetHeader_Grid()
        {
            string code = @"
    <link rel=""stylesheet"" href=""/_lib/jqwidgets/styles/jqx.base.css"" type=""text/css"" />
    <script type=""text/javascript"" src=""/_lib/jqwidgets/jqx-all.js""></script> 
    <link href=""/_lib/jqwidgets/styles/jqx.metro.css"" rel=""stylesheet"" />
    <script src=""/_scripts/xrmgrid.js"" type=""text/javascript""></script>
";
            // Appends the jqwidgets styles, its script and xrmgrid.js to the head; calling this
            // twice adds them twice.
            head.Text += code;
        }
    }
}
