/*
 * Keeps session state in a process-wide cache instead of the ASP.NET session, keyed by a Guid that
 * each request carries as the field "sessionid". Init reads that id from the form or the query
 * string. InitData then copies the cached instance's fields, or starts a new session with a new
 * Guid when the id is missing or not cached. Save puts this instance into the cache and writes a
 * hidden sessionid input into ContentTargetForHiddenSid, so a form that includes it sends the id
 * back.
 */
namespace Zenriren.Web {
  using System;
  using System.Collections.Generic;
  using System.Text;
  using System.Web;
  using global::Zenriren.Basic;
  using LogManager = log4net.LogManager;

  public class SessionServerRam : ISessionServer {
    public string userid { get; set; }
    public int filialenid { get; set; }
    public Guid LastProcessId { get; set; }
    public MethodResult LastProcessResult { get; set; }
    public string queued_flashinfo { get; set; }
    public int ClickCounter { get; set; }
    public bool NewSession { get; set; }
    public Dictionary<string, string> KeyValueStore { get; set; }
    public Guid SessionId { get; set; }
    public StringBuilder ContentTargetForHiddenSid { get; set; }
    private HttpRequest httpRequest { get; set; }
    private HtmlDictionary PV { get; set; }
    private HtmlDictionary QV { get; set; }


    protected SessionServerRam() { }

    public SessionServerRam(HttpRequest _httpRequest, StringBuilder _contentTargetForHiddenSid) {
      Init(_httpRequest, _contentTargetForHiddenSid);
    }

    protected void Init(HttpRequest _httpRequest, StringBuilder _contentTargetForHiddenSid) {
      var log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
      httpRequest = _httpRequest;
      ContentTargetForHiddenSid = _contentTargetForHiddenSid;
      PV = new HtmlDictionary(httpRequest.Form);
      QV = new HtmlDictionary(httpRequest.QueryString);
      // The form value wins; the query string is the fallback and Guid.Empty the default. Example:
      // with no form field and ?sessionid=X in the URL, the id is X.
      SessionId = PV.GetGuid("sessionid", QV.GetGuid("sessionid", Guid.Empty));
      InitData();
    }
    /// <summary>
    /// Reloads state for a given id. When that id is not cached, it is replaced by a new one.
    /// </summary>
    public void InitData(Guid _SessionId) {
      SessionId = _SessionId;
      InitData();
    }

    protected void InitData() {
      var log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
      bool found = false;
      SessionServerRam ssa = null;
      if (SessionId != Guid.Empty) {
        if (SessionServerRamStore.objectCache.Contains(SessionId)) {
          // A failing lookup or cast is logged and treated as not found, so a new session starts.
          try {
            ssa = (SessionServerRam)SessionServerRamStore.objectCache.Get(SessionId).obj;
            found = true;
          }
          catch (Exception ex) {
            log.Error(Func.GetExceptionText(ex, true));
          }
        }
      }

      if (!found) {
        log.Debug("Starting new Session ...");

        // The missing or unknown id is not reused; a new one is drawn.
        SessionId = Guid.NewGuid();

        NewSession = true;
        userid = null;
        LastProcessId = Guid.Empty;
        ClickCounter = 0;
        LastProcessResult = new MethodResult();
        LastProcessResult.Errors = false;
        queued_flashinfo = "";
        KeyValueStore = new Dictionary<string, string>();
      }
      else {
        log.Debug("Found existing Session ...");
        NewSession = false;
        userid = ssa.userid;
        filialenid = ssa.filialenid;
        LastProcessId = ssa.LastProcessId;
        LastProcessResult = ssa.LastProcessResult;
        queued_flashinfo = ssa.queued_flashinfo;
        ClickCounter = ssa.ClickCounter;
        KeyValueStore = ssa.KeyValueStore;

      }
    }

    public void ToLog() {
      var log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
      log.Debug("SSa.userid:" + userid);
      log.Debug("SSa.clickcounter: " + ClickCounter);
      foreach (string key in KeyValueStore.Keys) { log.Debug("KeyValueStore Key='" + key + "' = '" + KeyValueStore[key] + "'"); }
    }

    public void Save() {
      // The hidden input reaches the page only if the content target is rendered after Save.
      SessionServerRamStore.objectCache.Add(SessionId, this);
      ContentTargetForHiddenSid.Append("<input type='hidden' name='sessionid' value='" + SessionId.ToString() + "'>");
    }

  }
}
