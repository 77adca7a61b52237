/*
 * Per-request session contract holding three HtmlDictionary collections, page content buffers,
 * symbols, a stopwatch and the linked server session; Flashinfo takes a message plus one
 * FlashinfoTyp severity.
 */
using Zenriren.FrData;
using Zenriren.Basic;

namespace Zenriren.Web {
    public interface ISessionRequest {
        HtmlDictionary PV { get; set; }
        HtmlDictionary QV { get; set; }
        HtmlDictionary SV { get; set; }
        IContentplaces icontentplaces { get; set; }
        ISymbols isymbols { get; set; }
        StopWatch watch { get; set; }
        string selfurl { get; }
        void Clear();
        ISessionServer isessionServer { get; set; }
        int DA_Counter { get; set; }
        FrVal userid { get; set; }
        void Flashinfo( string Message, FlashinfoTyp FlashTyp );
    }
}
