/*
 * Holds one request's state: post, query and server variables, the session server, content places,
 * user id, a counter and a stopwatch. The public constructor resets the counter, user id, symbols
 * and stopwatch through Clear before storing its arguments. Flashinfo renders a message as a p
 * element with the id Flashinfo and the type name as class. It then appends that markup to the
 * session's queued_flashinfo, so messages pile up there.
 */
namespace Zenriren.Web {
  using global::Zenriren.Basic;
  using global::Zenriren.FrData;

  public class SessionRequestBase : ISessionRequest {
    public FrVal userid { get; set; }
    public int DA_Counter { get; set; }
    public HtmlDictionary PV { get; set; }
    public HtmlDictionary QV { get; set; }
    public HtmlDictionary SV { get; set; }
    public ISessionServer isessionServer { get; set; }
    public IContentplaces icontentplaces { get; set; }
    public ISymbols isymbols { get; set; }
    public StopWatch watch { get; set; }

    public string selfurl { get { return SV.GetString("SCRIPT_NAME"); } }


    protected SessionRequestBase() { }

    public SessionRequestBase(HtmlDictionary PostVar, HtmlDictionary QueryVar, HtmlDictionary ServerVar, ISessionServer ssa, IContentplaces Contentbase) {
      Clear();
      PV = PostVar;
      QV = QueryVar;
      SV = ServerVar;
      icontentplaces = Contentbase;
      isessionServer = ssa;
    }

    public void Clear() {
      userid = new FrVal();
      DA_Counter = 0;
      isymbols = null;
      watch = new StopWatch();
    }

    public void Flashinfo(string Message, FlashinfoTyp FlashTyp) {
      isessionServer.queued_flashinfo += Flashinfo_Create(Message, FlashTyp);
    }

    public string Flashinfo_Create(string Message, FlashinfoTyp FlashTyp) {
      var tag = new HtmlTag("p") { Class = FlashTyp.ToString(), id = "Flashinfo" };
      tag.Content.Append(Message);
      return tag.Get();
    }
  }
}
