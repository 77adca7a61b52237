/*
 * Keeps session data in the ASP.NET session under the key "SessionBase". When nothing is stored
 * there, the constructor starts fresh values and sets NewSession; otherwise it copies every field
 * from the stored instance. Save stores this instance under that key, so changes made during a
 * request reach the next one only after Save.
 */
namespace Zenriren.Web {
  using System;
  using System.Collections.Generic;
  using global::Zenriren.Basic;
  using LogManager = log4net.LogManager;

  public class SessionServerAsp : ISessionServer {
    protected System.Web.SessionState.HttpSessionState pagesession;

    public string userid { get; set; }
    public Guid LastProcessId { get; set; }
    public MethodResult LastProcessResult { get; set; }
    public string queued_flashinfo { get; set; }
    public int ClickCounter { get; set; }
    public bool NewSession { get; set; }
    public Dictionary<string, string> KeyValueStore { get; set; }


    protected SessionServerAsp() { }

    public SessionServerAsp(System.Web.SessionState.HttpSessionState session) {
      pagesession = session;
      Init();
    }


    protected void Init() {
      var log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

      if (pagesession["SessionBase"] == null) {
        log.Debug("Starting new Session ...");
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
        // A value of another type under this key makes the cast throw InvalidCastException.
        SessionServerAsp ssa = (SessionServerAsp)pagesession["SessionBase"];
        userid = ssa.userid;
        LastProcessId = ssa.LastProcessId;
        LastProcessResult = ssa.LastProcessResult;
        queued_flashinfo = ssa.queued_flashinfo;
        ClickCounter = ssa.ClickCounter;
        // The dictionary is the stored object itself, so changes to its entries reach the stored
        // instance even before Save.
        KeyValueStore = ssa.KeyValueStore;

      }
    }

    public void ToLog() {
      var log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
      log.Debug("SSa.userid:" + userid);
      log.Debug("SSa.clickcounter: " + ClickCounter);
      // Logs every stored key and value at debug level.
      foreach (string key in KeyValueStore.Keys) { log.Debug("KeyValueStore Key='" + key + "' = '" + KeyValueStore[key] + "'"); }
    }

    public void Save() {
      pagesession["SessionBase"] = this;
    }
  }
}
