/*
 * A controller runs by name, handles login and logout, and keeps its last result.
 */
using Zenriren.Basic;
using Zenriren.Web;

public interface IController {
    ISessionRequest ISSi { get; set; }
    ISessionServer ISSa { get; set; }
    void Run(string ControllerName);
    MethodResult LastResult { get; set; }
    void Login();
    void Logout();
}
