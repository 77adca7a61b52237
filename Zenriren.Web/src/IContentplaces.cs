/*
 * Declares shared enums for flash-message kinds, HTTP status codes and server authentication
 * schemes, plus an interface that exposes one replaceable StringBuilder for each named page
 * region.
 */
using System.Text;

namespace Zenriren.Web {
    /// <summary>
    /// No values are assigned, so the members run from 0 for Info to 4 for Error.
    /// </summary>
    public enum FlashinfoTyp {
        Info,
        OK,
        Wichtig,
        Warnung,
        Error
    }

    /// <summary>
    /// Each member carries its HTTP status number, so (int)HttpCode.Not_Found is 404, while a cast
    /// from an int outside this list still compiles but matches no name.
    /// </summary>
    public enum HttpCode {
        Continue = 100,
        OK = 200,
        No_Content = 204,
        Moved_permanently = 301,
        Not_Modified = 304,
        Bad_Request = 400,
        Unauthorized = 401,
        Forbidden = 403,
        Not_Found = 404,
        Method_Not_Allowed = 405,
        Request_Time_out = 408,
        Internal_Server_Error = 500,
        Not_Implemented = 501,
        Service_Unavailable = 503
    }

    public enum HttpSrvAuthScheme {
        None,
        Basic,
        Ntlm
    }

    public interface IContentplaces {
        StringBuilder HtmlHead { get; set; }
        StringBuilder FlashInfo { get; set; }
        StringBuilder MenuHead { get; set; }
        StringBuilder Menu { get; set; }
        StringBuilder MenuMain { get; set; }
        StringBuilder MenuSub { get; set; }
        StringBuilder MenuContext { get; set; }
        StringBuilder Headline { get; set; }
        StringBuilder Content { get; set; }
        StringBuilder Context { get; set; }
        StringBuilder Debug { get; set; }
        void Clear();
    }
}
