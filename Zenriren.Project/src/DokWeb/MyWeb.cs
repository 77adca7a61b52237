/*
 * Lazily creates the shared HTTP objects: one router built from this assembly with the "aspx"
 * extension, plus a file loader and a database loader that both pass requests to that router's
 * Route method. Each getter builds its object on first read and keeps it in a static field, and a
 * setter can replace it.
 */
using System.Reflection;
using Zenriren.Web;
using Zenriren.Project;
using Zenriren.Project.DokWeb;

namespace Zenriren.Project.DokWeb
{
	// Application Startup

	public static class MyWeb
	{

		private static HttpProcRouter _router { get; set; }
		public static HttpProcRouter router
		{
			get
			{
				if (null == _router)
				{
					_router = new HttpProcRouter(MethodBase.GetCurrentMethod().DeclaringType.Assembly, "aspx");
				}
				return _router;
			}
			set { _router = value; }
		}

		public static HttpContentLoader _loaderFile { get; set; }
		public static HttpContentLoader loaderFile
		{
			get
			{
				if (_loaderFile == null)
				{
					// This goes through the property setter into _loaderFile, so the next lines
					// configure that same instance.
					loaderFile = new HttpContentLoader(DbWeb.Rn.wwwDevRoot);
					_loaderFile.processRequestProc = router.Route;
					_loaderFile.defaultDocument = "index.aspx";
					_loaderFile.ActivateCache = false;
				}
				return _loaderFile;
			}
			set { _loaderFile = value; }
		}

		public static HttpDbLoader _loaderDb { get; set; }
		public static HttpDbLoader loaderDb
		{
			get
			{
				if (null == _loaderDb)
				{
					_loaderDb = new HttpDbLoader();
					_loaderDb.processRequestProc = router.Route;

					_loaderDb.defaultDocument = "index.aspx";
				}
				return _loaderDb;
			}
			set { _loaderDb = value; }
		}


	}

}
