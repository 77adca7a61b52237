/*
 * Holds a connection string as a map of lowercased keys to raw values, so single parts can be
 * read, set or replaced by name and the whole string rebuilt. Init splits the text on ';' and each
 * part on its first '='. Add and the indexer set or overwrite one key. Get() joins the map back
 * together and caches the result until Init or Add clears the cache. Info2 gives the same join,
 * limited to the keys listed in InfoFields.
 */
namespace Zenriren.FrData {
  using Zenriren.Basic;
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public class ConnectionStringManager {
    private SafeDictionary<string, string> Connection_Dict { get; set; }

    public String this[string key] {
      get { return this.Get(key); }
      set { this.Add(key, value); }
    }

    public Boolean Contains(string key) {
      // Keys are stored lowercased, so the lookup lowers the name too; a null name is passed on
      // unchanged.
      return Connection_Dict.ContainsKey(key == null ? key : key.ToLower());
    }

    public string ConnectionString {
      get { return this.Get(); }
      set { this.Init(value); }
    }

    private object mylock = new object();

    /// <summary>
    /// Cache for Get(). An empty string means "not built", so an empty map is rebuilt on every
    /// call.
    /// </summary>
    private string get_ConnectionString_cached = "";

    public HashSet<string> InfoFields = new HashSet<string>() {
      "data source",
      "initial catalog",
      "user id",
      "server",
      "database",
      "databasepath",
      "datasource",
      "dsn",
      "filedsn"
    };

    public ConnectionStringManager() {
      Connection_Dict = new SafeDictionary<string, string>();
    }

    public ConnectionStringManager(string _conn_string) {
      this.Init(_conn_string);
    }

    /// <summary>
    /// Example: "Data Source=srv;Password=a=b;" gives "data source" → "srv" and "password" → "a=b",
    /// plus an empty key with an empty value from the trailing ';'. A part with no '=' gets an
    /// empty value, and a null string throws at Split.
    /// </summary>
    public void Init(string _conn_string) {
      Connection_Dict = new SafeDictionary<string, string>();
      string[] keys = _conn_string.Split(';');
      foreach (string s in keys) {
        string[] keyanddata = s.Split(new char[] { '=' }, 2);
        string key = "";
        string data = "";
        key = keyanddata[0].ToLower();
        if (keyanddata.Length > 1) {
          data = keyanddata[1];
        }
        Connection_Dict.Add(key, data);
      }
      get_ConnectionString_cached = "";
    }

    public void Add(string key, string value) {
      key = key.ToLower();
      if (Connection_Dict.ContainsKey(key)) {
        Connection_Dict[key] = value;
      } else {
        Connection_Dict.Add(key, value);
      }
      get_ConnectionString_cached = "";
    }

    public string Get(string ConnectionSetting) {
      string csLower = ConnectionSetting.ToLower();
      if (Connection_Dict.ContainsKey(csLower)) {
        return Connection_Dict[csLower];
      }
      return "";
    }

    public string Get() {
      lock (mylock) {
        if (!String.IsNullOrEmpty(get_ConnectionString_cached)) return get_ConnectionString_cached;
        string res = "";
        foreach (string key in Connection_Dict.Keys) {
          // Skips the empty key that a trailing or doubled ';' leaves in the map.
          if (String.IsNullOrEmpty(key)) {
            continue;
          }
          if (res.Length > 0) res += ";";
          res += key + "=" + Connection_Dict[key];
        }
        get_ConnectionString_cached = res;
        return res;
      }
    }

    public string Info2() {
      lock (mylock) {
        string res = "";
        foreach (string key in Connection_Dict.Keys) {
          if (String.IsNullOrEmpty(key)) {
            continue;
          }
          if (InfoFields.Contains(key.ToLower())) {
            if (res.Length > 0) res += ";";
            res += key + "=" + Connection_Dict[key];
          }
        }
        return res;
      }
    }

    public override string ToString() {
      return Get();
    }
  }
}
