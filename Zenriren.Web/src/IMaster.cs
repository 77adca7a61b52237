namespace Zenriren.Web {
    /// <summary>
    /// MasterKlasse:
    /// ermöglicht alle Platzhaltertypen an die MasterKlasse zu übergeben
    /// In der MasterKlasse werden die Typen weiter verarbeitet.
    /// 
    /// </summary>
    public interface IMaster {
        /// <summary>
        /// Receives the filled page regions so the master layout can render them.
        /// </summary>
        void SetContent( IContentplaces cb );
        ISymbols symbols {get;set;}
    }
}
