using System;
using System.Collections.Generic;
using Zenriren.FrData;
using Zenriren.Basic;

namespace Zenriren.Web {
    /// <summary>
    /// Schnittstelle um auf Daten des Servers zuzugreifen.
    /// Diese Daten können auch temporär sein zB.:
    ///   errCounter
    ///   foundRecordCount
    ///   queued_flashinfo
    /// </summary>
    public interface ISessionServer {
        /// <summary>
        /// Holds state that outlives a single request, next to short-lived values such as
        /// queued_flashinfo.
        /// </summary>
        string userid { get; set; }
        Guid LastProcessId { get; set; }
        MethodResult LastProcessResult { get; set; }
        string queued_flashinfo { get; set; }
        int ClickCounter { get; set; }
        Dictionary<string, string> KeyValueStore { get; set; }
        void ToLog();

        /// <summary>
        /// Writes the session state back. Call it after changing any of the members above.
        /// </summary>
        void Save();
        bool NewSession { get; set; }
    }
}
