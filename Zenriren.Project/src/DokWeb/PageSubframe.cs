/*
 * Sets up a page inside an iframe master layout and resolves the signed-in user in steps: the name
 * from the request context, the id from a lookup by that name, then the rights from the id. Each
 * result is kept in a backing field once found.
 */
using System;
using Zenriren.Basic;
using Zenriren.Web;
using System.Reflection;

namespace Zenriren.Project.DokWeb
{
	public class PageSubframe : HttpPage2
	{
		public PageSubframe(HttpRequestWrapper _req, HttpResponseWrapper _resp)
			: base()
		{
			RequestWrapper = _req;
			ResponseWrapper = _resp;

			// Init() must run before master and headline are touched.
			Init();

			master.MasterFileName = "_styles\\master2-iframe.html";
			headline.Text = "&nbsp;";
		}

		public String AuthUserName
		{
			get
			{
				String authUserName = "Unknown";
				// If any link in the context chain throws, for example when no user is set, a
				// warning is logged and "Unknown" is returned.
				try
				{
					authUserName = this.RequestWrapper.Context.User.Identity.Name;
				}
				catch (Exception e)
				{
					var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
					log.Warn(NetBaseObjects.PpString(e));
				}
				return authUserName;
			}
		}

		Guid _AuthUserId { get; set; }
		public Guid AuthUserId
		{
			get
			{
				// Only an empty id starts the lookup, so while no row gets created the query runs
				// again on every read.
				if (_AuthUserId == Guid.Empty)
				{
					var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
					FrData.FrRow _user = DB.Rn.user.Get_ByLogon(AuthUserName);

					// A logon with no stored row is registered on first visit as a non-admin whose
					// name equals the logon, only while the licence allows new users (AU), as in
					// PageFull; otherwise the id stays empty.
					if (_user.IsNewRow == true && Rn.dokCacheResult.AU)
					{
						log.Debug("Found new User:" + AuthUserName);
						_user["userid"] = Guid.NewGuid();
						_user["domainlogon"] = AuthUserName;
						_user["name"] = AuthUserName;
						_user["isadmin"] = 0;
						int c = DB.Rn.Db.QueryBuilder.Insert(_user).Exe_NonQuery();
						// Reloads the user cache so later lookups see the inserted row.
						DB.Rn.user.cache.Reload_Cache();
						log.Debug("Created User: " + c);
					}
					_AuthUserId = _user.Get<Guid>("userid");
				}
				return _AuthUserId;
			}
		}

		UserRights _userRights { get; set; }
		public UserRights userRights
		{
			get
			{
				if (_userRights == null)
				{
					_userRights = RM.Rn.GetUserRights(AuthUserId);
				}
				return _userRights;
			}
		}


		public void Add_JsWidgetHeader_Grid()
		{
			String script = @"
    <link rel=""stylesheet"" href=""/_lib/jqwidgets/styles/jqx.base.css"" type=""text/css"" />
    <script type=""text/javascript"" src=""/_lib/jqwidgets/jqx-all.js""></script> 
";
			// Appends to the head text, so each call adds the links again.
			head.Text += script;
		}
	}
}
