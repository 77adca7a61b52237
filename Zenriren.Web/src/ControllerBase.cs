using System;
using System.Reflection;
using log4net;
using Zenriren.Basic;
using Zenriren.Web;
using Zenriren.FrData;

/// <summary>
/// Diese Klasse ist die Basisklasse für Controller
/// </summary>


public class ControllerBase : IController
{
	/// <summary>
	/// Fachliches Sessionobjekt des clientseitigem Requests
	/// </summary>
	public ISessionRequest ISSi { get; set; }
	/// <summary>
	/// Fachliches serverseitiges Sessionobjekt
	/// </summary>
	public ISessionServer ISSa { get; set; }
	/// <summary>
	/// Zuletzt ausgeführtes Ergebnis
	/// </summary>
	public MethodResult LastResult { get; set; }
	/// <summary>
	/// Default KON
	/// </summary>	
	protected ControllerBase()
	{ }
	/// <summary>
	/// Baukasten Konstruktor
	/// </summary>
	/// <param name="_SSi">Sessionobjekt des aufrufenden Requests</param>
	public ControllerBase(ISessionRequest _SSi)
	{
		ISSi = _SSi;
		// Requires a non-null request session; the server session is taken from it once here, so
		// later changes to the request's server session are not seen.
		ISSa = _SSi.isessionServer;
	}    
    /// <summary>
    /// Führt die Actionmethode aus
    /// </summary>
    public virtual void Run(string ControllerName)
    {
        ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		ISSi.watch.ToLog("----------ControllerAction Requested: '" + ControllerName + "'");
        // Looks up a public instance method by exact, case-sensitive name on the runtime type, so
        // actions defined in subclasses are found; a method with parameters fails at Invoke
        // because an empty argument array is passed.
        MethodInfo method = GetType().GetMethod(ControllerName);
        if (method == null)
        {
            // An unknown action is only logged at debug level and the end marker is still written,
            // so callers get no error.
            log.Debug("ControllerAction NOT FOUND: '" + ControllerName + "'");
        }
        else
        {
            method.Invoke(this, new Object[] { });
        }
		ISSi.watch.ToLog("----------ControllerEnde: '" + ControllerName + "'");
    }
    public virtual void Login()
    {
        ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        log.Debug("Login");
        // LastResult must be set before this runs, otherwise this line throws.
        LastResult.MessageInfo = "Login nicht erfolgt.";
    }
    public virtual void Logout()
    {
        ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        log.Debug("LOGGING OUT!");
        LastResult.MessageInfo = "Logout erfolgreich.";
    }

}
