using System;

namespace Zenriren.Math
{
    /// <summary>
    /// Stand-in for the licence check, whose component is not part of this source. No licence can
    /// be issued or read here, so it always reports the program as unlicensed: IsRealInt fails,
    /// the gates AD and AU stay shut and Name carries the reason.
    /// </summary>
    public static class Parameter
    {
        const string Unlicensed = "Keine gültige Lizenz vorhanden.";

        static string licenceKey;
        static string dataPath;
        static int defaultValue;

        /// <summary>
        /// Result of the licence check for the current numbers of documents and users.
        /// </summary>
        public class DokCacheResult
        {
            public bool AD;
            public bool AU;
            public string Name;
        }

        public static void Init(string key, string path)
        {
            licenceKey = key;
            dataPath = path;
        }

        public static bool IsRealInt(int value, ref string err)
        {
            err = Unlicensed;
            return false;
        }

        public static void SetDefault(int value)
        {
            defaultValue = value;
        }

        public static void Refresh()
        {
            log4net.LogManager.GetLogger(typeof(Parameter)).Debug("Licence refresh: " + ToString());
        }

        public static DokCacheResult DokCheckCache(int docCount, int userCount)
        {
            return new DokCacheResult() { AD = false, AU = false, Name = Unlicensed };
        }

        public static new string ToString()
        {
            return "Nicht lizenziert. " + Unlicensed;
        }
    }
}
