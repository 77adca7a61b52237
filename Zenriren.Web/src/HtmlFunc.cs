/*
 * Tells whether a URL points to the current request's script by comparing only the last two
 * '/'-separated segments of Url and of SCRIPT_NAME, case-sensitively.
 */
using System;
using System.Text;
using System.Reflection;
using System.Security;
using log4net;

namespace Zenriren.Web
{
    public static class   HtmlFunc
    {
        #region according to SCRIPT_NAME  
        /// <summary>
        /// Vergleicht eine eingegbane URI mit dem Script_Name des Request
        /// </summary>
        public static bool CheckUrlActive(
            string Url,
            ISessionRequest ssr)
        {

            ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
            bool found = false;

            string SN = ssr.SV.GetString("SCRIPT_NAME");

            string[] parts = Url.Split(new char[] { '/' });
            string[] parts2 = SN.Split(new char[] { '/' });
            // Fewer than two segments gives false, e.g. for "list.aspx". "/app/admin/list.aspx"
            // matches a SCRIPT_NAME of "/admin/list.aspx", because both end in admin and
            // list.aspx.
            if (parts.Length < 2 || parts2.Length < 2)
            {
                return found;
            }

            if (
                (parts[parts.Length - 1] == parts2[parts2.Length - 1])
              && (parts[parts.Length - 2] == parts2[parts2.Length - 2]))
            {
                found = true;
            }
            return found;
        }
        #endregion
    }
}
