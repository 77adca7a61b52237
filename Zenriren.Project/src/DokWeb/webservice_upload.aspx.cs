/*
 * Saves files uploaded in a multipart request into the configured inbox folder and answers with a
 * JSON status. Page_Load runs upload, which fills the shared SR response, and Page_Render then
 * serializes SR as the reply body. AuthUserId resolves the logged-on name to a user row,
 * registering the user when the licence allows, and userRights loads rights for that id; both
 * cache their result per page instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Zenriren.Basic;
using Zenriren.FrData;
using Zenriren.Web;

namespace Zenriren.Project.DokWeb
{
    public class webservice_upload_aspx : HttpPage2
    {
        /// <summary>
        /// Filled by upload during Page_Load and read by Page_Render, so the render step always
        /// sends whatever status upload left here.
        /// </summary>
        public ServiceResponse SR = new ServiceResponse();

        public webservice_upload_aspx(HttpRequestWrapper req, HttpResponseWrapper resp)
            : base(req, resp)
        {
        }

        public string AuthUserName
        {
            get
            {
                string r = "Unknown";
                // If any link of the Context.User.Identity chain throws, for example when no user
                // is attached to the request, the warning is logged and "Unknown" is returned.
                try
                {
                    r = RequestWrapper.Context.User.Identity.Name;
                }
                catch (Exception ex) { log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType).Warn(ex.PpString()); }
                return r;
            }
        }

        private Guid _AuthUserId { get; set; }

        public Guid AuthUserId
        {
            get
            {
                // Guid.Empty marks "not yet resolved", so the lookup and a possible insert run at
                // most once per page instance once a real id is stored.
                if (_AuthUserId == Guid.Empty)
                {
                    var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    FrRow fur = DB.Rn.user.Get_ByLogon(AuthUserName);
                    // Registered only while the licence allows new users (AU), as in PageFull.
                    if (fur.IsNewRow && Rn.dokCacheResult.AU)
                    {
                        log.Debug("Found new User:" + AuthUserName);
                        fur["userid"] = Guid.NewGuid();
                        fur["domainlogon"] = AuthUserName;
                        fur["name"] = AuthUserName;
                        fur["isadmin"] = 0;
                        int cntIns = DB.Rn.Db.QueryBuilder.Insert(fur).Exe_NonQuery();
                        // Reloaded after the insert so the user cache reflects the new row.
                        DB.Rn.user.cache.Reload_Cache();
                        log.Debug("Created User: " + cntIns);
                    }
                    _AuthUserId = fur.Get<Guid>("userid");
                }
                return _AuthUserId;
            }
        }
        private UserRights _userRights { get; set; }
        public UserRights userRights
        {
            get
            {
                // Resolving rights reads AuthUserId, so the first access can also register a new
                // user.
                if (_userRights == null)
                { _userRights = RM.Rn.GetUserRights(AuthUserId); }
                return _userRights;
            }
        }

        public override void Page_Load()
        {
            upload();
        }

        public override void Page_Render()
        {
            // RESPONSE

            var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            ResponseWrapper.TextContent = SR.ToJson();
            log.Debug("----------------------------------------");
            log.Debug("Response:\r\n" + ResponseWrapper.TextContent);
            log.Debug("----------------------------------------");
            ResponseWrapper.MimeType = HttpMime.Get_Mime("json").MimeType;
        }

        public void upload()
        {
            var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try
            {
                log.Debug("HasMultipart: " + RequestWrapper.HasMultipartFormData);
                if (RequestWrapper.HasMultipartFormData && RequestWrapper.Files != null)
                {
                    log.Debug("Got Files: " + RequestWrapper.Files.Count);

                    foreach (UploadFile file in RequestWrapper.Files)
                    {
                        log.Debug("Saving: " + file);

                        // Path.GetFileName keeps only the last segment of the client name, e.g.
                        // "scans/a.pdf" becomes "a.pdf" inside InboxDir; FileMode.Create replaces
                        // an existing file of that name.
                        string newFileName = Path.Combine(Rn.cfgProj.InboxDir, Path.GetFileName(file.FileName));

                        FileStream fs = new FileStream(newFileName, FileMode.Create, FileAccess.ReadWrite);
                        fs.Write(file.Content, 0, file.Content.Length);
                        fs.Close();
                        // The hash is of the full path string; with several files SR.data ends
                        // holding the value for the last one written.
                        int hash = new FileInfo(newFileName).FullName.GetHashCode();
                        SR.data = hash;

                        log.Debug("Done.");
                    }

                }

                // Reached also when the request has no multipart data or no files; an exception in
                // any file skips the remaining files and reports ERROR instead.
                SR.Set(ServiceResponse.RespCode.OK, "Files Uploaded.");
            }
            catch (Exception ex)
            {
                log.Error(ex.PpString());
                SR.Set(ServiceResponse.RespCode.ERROR, ex.PpString());
            }
        }

    }
}
