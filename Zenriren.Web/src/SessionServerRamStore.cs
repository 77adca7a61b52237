/*
 * Lazily creates one static cache shared by all RAM sessions. It is built with 5000, a 480-minute
 * default duration and DefaultCacheForever off. The setter can replace it.
 */
namespace Zenriren.Web {
  using global::Zenriren.Basic;

  public class SessionServerRamStore {
    private static ObjectCache _objectCache { get; set; }
    public static ObjectCache objectCache {
      get {
        if(_objectCache == null) {
          _objectCache = new ObjectCache(5000);
          _objectCache.DefaultCacheDurationInMinutes = 480;
          _objectCache.DefaultCacheForever = false;
        }
        return _objectCache;
      }
      set {
        _objectCache = value;
      }
    }
  }
}
