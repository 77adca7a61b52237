/*
 * Provides a lock-guarded in-memory cache of objects keyed by id strings, a reflection-based text
 * dump of object graphs, a progress and rate tracker, and a per-key first-come-first-served lock.
 * ObjectCache keeps ObjectCacheItem entries in one List in insertion order; each public member
 * takes one lock and delegates to a _UNLOCK helper. Expired entries are removed lazily when read
 * and in bulk by ClearOld, and the list is capped by dropping entries from the front.
 * PerformanceCounter samples its counters on a 2-second timer, and PpLockValue hands a string key
 * from one waiting thread to the next through a shared queue of events. Apart from ObjectCache
 * using ObjectCacheItem, the classes do not call one another.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Collections;
using System.Reflection;
using log4net;
using System.Windows.Forms;


namespace Zenriren.Basic
{
    /// <summary>
    /// Lookups are linear scans by id, and index 0 is always the oldest insert still present. A
    /// _UNLOCK helper must only run while lockdown is held. Expired entries stay in the list until
    /// Get or Contains meets them, ClearOld sweeps them, or they are deleted or trimmed; GetList,
    /// GetFirst and GetLast skip them without removing them.
    /// </summary>
    public class ObjectCache
    {

        /// <summary>
        /// Searched through ObjectCacheItem.Equals, which compares ids only, so a throwaway item
        /// built from just an id can find, locate or remove the stored entry.
        /// </summary>
        private List<ObjectCacheItem> objectItems { get; set; }
        /// <summary>
        /// The parameterless constructor caps the cache at 2000 entries; the shared Rn instance is
        /// built this way.
        /// </summary>
        public ObjectCache() : this(2000) { }
        private object lockdown = new object();
        /// <summary>
        /// Enforced only at the end of each Add, so lowering it takes effect on the next Add; with
        /// 0, every Add leaves the list empty.
        /// </summary>
        public int CountMax = 0;
        /// <summary>
        /// DefaultCacheDurationInMinutes is used by Add(Guid, object) and Add(Guid, object, bool),
        /// and DefaultCacheForever only by Add(Guid, object); items built directly fall back to the
        /// item's own five minutes.
        /// </summary>
        public int DefaultCacheDurationInMinutes = 20;
        public bool DefaultCacheForever = false;
        /// <summary>
        /// Gates the Debug messages of Get, Add and the list header; Delete, ClearOld and the
        /// per-item list lines log regardless.
        /// </summary>
        public bool dolog = false;
        public ObjectCache(int _CountMax)
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            if (dolog) log.Debug("New Object Cache started.");
            objectItems = new List<ObjectCacheItem>();
            CountMax = _CountMax;
        }


        /// <summary>
        /// Forever items are always valid; others are valid only while cacheUntil lies strictly in
        /// the future. So an item whose cacheUntil equals now already counts as expired here,
        /// whereas ClearOld removes only items strictly past their time.
        /// </summary>
        private bool IsTimeValid(ObjectCacheItem ai)
        {
            if (ai.cacheForever)
            {
                return true;
            }
            else if (ai.cacheUntil <= DateTime.Now)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        // -------------- CONTAINER

        public bool Contains(Guid id)
        {
            bool res;
            lock (lockdown)
            {
                // Guid overloads look up id.ToString(), the lower-case hyphenated form the Guid
                // constructors of ObjectCacheItem store, so string and Guid keys for the same
                // value match.
                res = Contains_UNLOCK(id.ToString());

            }
            return res;
        }

        public bool Contains(string id)
        {
            bool res;
            lock (lockdown)
            {
                res = Contains_UNLOCK(id);
            }
            return res;
        }
        /// <summary>
        /// After the membership test this goes through Get_UNLOCK, so asking about an expired item
        /// also deletes it and answers false.
        /// </summary>
        private bool Contains_UNLOCK(string id)
        {
            if (!objectItems.Contains(new ObjectCacheItem(id)))
            {
                return false;
            }
            else
            {
                var ocItem = Get_UNLOCK(id);
                if (ocItem != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }




        // -------------- GET
        public ObjectCacheItem Get(Guid id)
        {
            ObjectCacheItem res;
            lock (lockdown)
            {
                res = Get_UNLOCK(id.ToString());
            }
            return res;

        }
        public ObjectCacheItem Get(string id)
        {
            ObjectCacheItem res;
            lock (lockdown)
            {
                res = Get_UNLOCK(id);
            }
            return res;

        }
        /// <summary>
        /// If the item has expired, it is removed from the list and null is returned.
        /// </summary>
        private ObjectCacheItem Get_UNLOCK(String id)
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                ObjectCacheItem res = null;
                // Add removes any entry with the same id before inserting, so at most one stored
                // item can match here.
                int pos = objectItems.IndexOf(new ObjectCacheItem(id));
           
                if (pos >= 0)
                {
                    res = objectItems[pos];
                    if (IsTimeValid(res))
                    {
                        if (dolog) log.Debug("ObjectCache found in Cache: " + id);
                    }
                    else
                    {
                        if (dolog) log.Debug("Object Found but Time-Invalid, Removing");
                        Delete_UNLOCK(id);
                        // Cleared after the delete so the caller sees the same null as for an id
                        // that was never stored.
                        res = null;
                    }
                }
                return res;
        }
        public ObjectCacheItem GetLast()
        {
            ObjectCacheItem res = null;
            lock (lockdown)
            {
                // Scans backwards from the newest entry and returns the first unexpired one; an
                // empty or all-expired list yields null, and nothing is removed.
                int i = objectItems.Count - 1;
                while (i >= 0 && res == null)
                {
                    if (IsTimeValid(objectItems[i]))
                    {
                        res = objectItems[i];
                    }
                    else
                    {
                        i--;
                    }
                }

                return res;
            }
        }
        public ObjectCacheItem GetFirst()
        {
            ObjectCacheItem res = null;
            lock (lockdown)
            {
                // Mirror of GetLast, scanning from the oldest end.
                int i = 0;
                while (i < objectItems.Count && res == null)
                {
                    if (IsTimeValid(objectItems[i]))
                    {
                        res = objectItems[i];
                    }
                    else
                    {
                        i++;
                    }
                }
            }
            return res;

        }


        public T GetObject<T>(Guid id) where T : new()
        {
            T res;
            lock (lockdown)
            {
                res = GetObject_UNLOCK<T>(id.ToString());
            }
            return res;
        }
        public T GetObject<T>(string id) where T : new()
        {
            T res;
            lock (lockdown)
            {
                res = GetObject_UNLOCK<T>(id);
            }
            return res;
        }

        private T GetObject_UNLOCK<T>(string id) where T : new()
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            // A missing, expired or wrongly typed entry yields this fresh new T() instead of null
            // or an exception, which is why T needs a parameterless constructor; only the error
            // log tells that default apart from a cached value.
            T result = new T();
            ObjectCacheItem oi = Get_UNLOCK(id);
            if (oi != null)
            {
                try
                {
                    // A plain cast: an unboxing or reference conversion, not a value conversion,
                    // so an int stored and read as long throws and lands in the catch.
                    result = (T)oi.obj;
                }
                catch
                {
                    log.Error("Req Type: " + typeof(T).Name + " / but is Type: " + oi.obj.GetType().Name);
                }
            }
            else
            {
                log.Error("Object not found: " + id.ToString());
            }

            return result;

        }

        public int CountAll
        {
            get
            {
                int i = 0;
                lock (lockdown)
                {
                    // Counts every stored entry, expired ones included, because no expiry check
                    // happens here.
                    i = CountAll_UNLOCK();
                }
                return i;

            }
        }

        private int CountAll_UNLOCK()
        {

            return objectItems.Count;
        }
        
        public List<ObjectCacheItem> GetList()
        {
            return GetList("");
        }
        public List<ObjectCacheItem> GetList(Guid StartAfterId)
        {
            // Guid.Empty maps to the empty string, which GetList_UNLOCK treats as starting from
            // the beginning.
            string id = (StartAfterId == Guid.Empty ? "" : StartAfterId.ToString());
            return GetList(id);
        }

        public List<ObjectCacheItem> GetList(String StartAfterId)
        {
            List<ObjectCacheItem> lo;
            lock (lockdown)
            {
                lo = GetList_UNLOCK(StartAfterId);
            }
            return lo;

        }

        /// <summary>
        /// Returns a new list with the unexpired items stored after StartAfterId, for paging in
        /// insertion order. Example: with A, B, C stored and B given, startPos becomes 2 and only C
        /// is returned; an unknown id starts at 0 and returns all three. The list is new, but it
        /// holds the same item objects as the cache.
        /// </summary>
        private List<ObjectCacheItem> GetList_UNLOCK(String StartAfterId)
        {

            int startPos = 0;
            List<ObjectCacheItem> list = new List<ObjectCacheItem>();

            // letzte Pos der Suchenden Item bekommen
            if (StartAfterId.Length > 0)
            {
                // find StartOfItem to Start Read All starting after this
                startPos = objectItems.IndexOf(new ObjectCacheItem(StartAfterId, true));
                // IndexOf matches on id alone, so the second constructor argument has no effect on
                // the search.
                if (startPos < 0)
                {
                    startPos = 0;
                }
                else
                {
                    startPos++;
                }

            }

            // von startPos bis letztem Item kopieren
            for (int i = startPos; i < objectItems.Count; i++)
            {
                if (IsTimeValid(objectItems[i]))
                {
                    list.Add(objectItems[i]);
                }
            }

            return list;
        }



        public bool Add(ObjectCacheItem item)
        {
            bool res;
            lock (lockdown)
            {
                res = Add_UNLOCK(item);
            }
            return res;
        }

        /// <summary>
        /// An item whose id is already stored replaces that entry and goes to the end, so re-adding
        /// makes it the newest for trimming and GetLast, with the passed item's own times. The
        /// result is always true.
        /// </summary>
        private bool Add_UNLOCK(ObjectCacheItem item)
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            if (objectItems.Contains(item))
            {
                objectItems.Remove(item);
                if (dolog) log.Debug("Add: Item allready exists, Remove First.");
            }


            // Trimming happens after the add, so the count stays at CountMax at most.
            objectItems.Add(item);
            ClearOversize();
            if (dolog) log.Debug("Item Added: " + item.id.ToString());

            return true;


        }
        public bool Add(Guid _id, object _obj)
        {
            return Add(new ObjectCacheItem(_id, _obj, DefaultCacheDurationInMinutes, DefaultCacheForever));
        }
        public bool Add(Guid _id, object _obj, int _cacheDurationInMinutes)
        {
            // This overload always clears cacheForever, even when DefaultCacheForever is set.
            return Add(new ObjectCacheItem(_id, _obj, _cacheDurationInMinutes,false));
        }
        public bool Add(Guid _id, object _obj, bool _cacheForever)
        {
            return Add(new ObjectCacheItem(_id, _obj, DefaultCacheDurationInMinutes, _cacheForever));
        }


        public bool Delete(Guid id)
        {
            bool res;
            lock (lockdown)
            {
                res = Delete_UNLOCK(id.ToString());
            }
            return res;
        }
        public bool Delete(string id)
        {
            bool res;
            lock (lockdown)
            {
                res = Delete_UNLOCK(id);
            }
            return res;
        }
        /// <summary>
        /// Returns true whether or not the id was found, so callers learn nothing from the result;
        /// a missing id is only logged. Contains followed by Remove scans the list twice.
        /// </summary>
        private bool Delete_UNLOCK(String id)
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            try
            {
                int past = 0;
                int prev = objectItems.Count;

                if (objectItems.Contains(new ObjectCacheItem(id)))
                {
                    objectItems.Remove(new ObjectCacheItem(id));
                    past = objectItems.Count;
                    log.Debug(string.Format("BGLOG ActItem Removed from Cache: Prev:{0}, Past: {1}, Guid: {2}", prev, past, id.ToString()));
                }
                else
                {
                    log.Debug(string.Format("BGLOG NOT FOUND Remove from Cache: Guid: {0}",  id.ToString()));
                }

            }
            catch (Exception ex)
            {
                log.Error(Func.GetExceptionText(ex, true));
            }
            return true;


        }


        public void ClearOld()
        {
            lock (lockdown)
            {
                ClearOld_UNLOCK();
            }
        }

        /// <summary>
        /// Ids are gathered first and deleted in a second loop, because removing inside the first
        /// loop would shift the indexes and skip the entry after each removal. Forever items are
        /// counted and reported as Closed in the log.
        /// </summary>
        private void ClearOld_UNLOCK()
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            int prev = objectItems.Count;
            int past = 0;
            int deleted = 0;
            int forever = 0;
            List<string> delList = new List<string>();
            for (int i = 0; i < objectItems.Count; i++)
            {
                if (objectItems[i].cacheForever)
                {
                    forever++;
                }
                else if (objectItems[i].cacheUntil < DateTime.Now)
                {
                    delList.Add(objectItems[i].id);
                }
                else
                {

                }
            }
            deleted = delList.Count;
            for (int i = 0; i < delList.Count; i++)
            {
                Delete_UNLOCK(delList[i]);
            }
            past = objectItems.Count;
            log.Debug(string.Format("objItems cleaned from Cache - Deleted:{2} Prev:{0}, Past: {1}, Closed:{3}", prev, past, deleted, forever));
        }
        /// <summary>
        /// Called only from Add_UNLOCK and relies on its lock. It drops entries from index 0, the
        /// oldest inserts, whether or not they have expired. Example: with CountMax 2000, adding a
        /// 2001st distinct id removes the first stored entry.
        /// </summary>
        private void ClearOversize()
        {

            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            if (objectItems.Count > CountMax)
            {
                log.Warn("Found more than " + CountMax + " items  in Cache ... Delete oldest...");
                while (objectItems.Count > CountMax)
                {
                    objectItems.Remove(objectItems[0]);
                }
            }
        }


        public void Log_ObjectList()
        {
            lock (lockdown)
            {
                Log_ObjectList_UNLOCK();
            }
        }

        /// <summary>
        /// Writes one Debug line per entry with its store time, expiry, forever flag, id and the
        /// stored object's type name.
        /// </summary>
        private void Log_ObjectList_UNLOCK()
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            if (dolog) log.Debug("ObjectCache - ItemList: " + objectItems.Count);

            for (int i = 0; i < objectItems.Count; i++)
            {
                ObjectCacheItem ai = objectItems[i];
                log.Debug(ai.cacheDate.ToLongTimeString() + " (" + ai.cacheUntil.ToLongTimeString() + "/" +  ai.cacheForever .ToString ()  + ") ==> [" + ai.id + "], " + ai.obj.GetType().Name);
            }

        }

        /// <summary>
        /// Shared process-wide instance with the default cap of 2000, created during the type's
        /// static initialization.
        /// </summary>
        public static ObjectCache Rn = new ObjectCache();

    }


    

    /// <summary>
    /// Identity is the id string alone: Equals and GetHashCode ignore obj and the times. This lets
    /// the cache find, replace and remove entries using items built from just an id. Equals(object)
    /// is not overridden, but List&lt;T&gt; uses the IEquatable&lt;T&gt; overload.
    /// </summary>
    public class ObjectCacheItem : IEquatable<ObjectCacheItem>
    {

        public string id { get; set; }
        public object obj { get; set; }
        public DateTime cacheUntil { get; set; }
        public DateTime cacheDate { get; set; }
        public bool cacheForever { get; set; }

        /// <summary>
        /// Default lifetime for constructors that take no duration. Constructors that take one
        /// assign it before calling Init, which reads it.
        /// </summary>
        private int CacheDurationInMinutes = 5;

        public ObjectCacheItem() { Init(); }
        public ObjectCacheItem(Guid id)
        {
            this.id = id.ToString();
            Init();
        }

        /// <summary>
        /// Skips Init, so cacheUntil and cacheDate keep default(DateTime). Such an item serves for
        /// id comparison; if stored, it would count as expired, since cacheForever is false.
        /// </summary>
        public ObjectCacheItem(Guid id, bool ForCompareOnlyWithoutCachDates)
        {
            this.id = id.ToString();
        }
        public ObjectCacheItem(Guid id, object _obj)
        {
            this.id = id.ToString();
            this.obj = _obj;
            Init();
        }
        public ObjectCacheItem(Guid id, object _obj, int _CacheDurationInMinutes)
        {
            this.id = id.ToString();
            this.obj = _obj;
            this.CacheDurationInMinutes = _CacheDurationInMinutes;
            Init();
        }
        public ObjectCacheItem(Guid id, object _obj, int _CacheDurationInMinutes, bool _CacheForever)
        {
            this.id = id.ToString ();
            this.obj = _obj;
            this.CacheDurationInMinutes = _CacheDurationInMinutes;
            this.cacheForever = _CacheForever;

            Init();
        }

        public ObjectCacheItem(String id)
        {
            this.id = id;
            Init();
        }
        public ObjectCacheItem(String id, object _obj)
        {
            this.id = id;
            this.obj = _obj;
            Init();
        }
        public ObjectCacheItem(String id, object _obj, int _CacheDurationInMinutes, bool _CacheForever)
        {
            this.id = id;
            this.obj = _obj;
            this.CacheDurationInMinutes = _CacheDurationInMinutes;
            this.cacheForever = _CacheForever;
            Init();
        }

        private void Init()
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            // Measured from construction time, not from when the item enters the cache. TimeSpan
            // normalizes minutes over 59, so 90 gives now plus one and a half hours.
            cacheUntil = DateTime.Now + new TimeSpan(0, CacheDurationInMinutes, 0);
            cacheDate = DateTime.Now;
        }

        #region IEquatable<ObjectCacheItem> Members

        public bool Equals(ObjectCacheItem other)
        {
            if (other == null) return false;
            // String == is ordinal and case-sensitive, so two spellings of one Guid that differ
            // only in letter case would not match.
            if (this.id == other.id)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Kept consistent with Equals, so hashed collections group items by id.
            return this.id.GetHashCode();
        }

        #endregion
    }

    /// <summary>
    /// Renders an object graph as indented text by reflection, with one line per value. The public
    /// fields maxDeep and maxCount bound the walk, which keeps self-referencing graphs from
    /// recursing forever. An instance can be reused, since Get_Values resets actCount on each run.
    /// </summary>
    public class ObjectAnalyser
    {

        public object obj { get; set; }
        public string Name { get; set; }

        public int maxDeep = 5;
        public int maxCount = 500;
        public int actCount = 0;

        public string nl = "\r\n";
        public string defIndent = "  ";

        public HashSet<string> doneHash = new HashSet<string>();


        /// <summary>
        /// Values of these types, like primitives and enums, are printed as one ToString value
        /// instead of being walked.
        /// </summary>
        Type[] primTypes = new Type[] { typeof(string), typeof(DateTime), typeof(StringBuilder), typeof(DBNull) };

        public ObjectAnalyser(object _obj)
        {
            obj = _obj;
            Name = _obj.GetType().Name;
        }
        public ObjectAnalyser(object _obj, string _Name)
        {
            this.obj = _obj;
            this.Name = _Name;
        }

        public string Get_Values()
        {

            // Starts the recursion at depth 0 with no indent and an empty parent key.
            actCount = 0;
            StringAdd sa = new StringAdd();

            sa += Get_Values(this.Name, this.obj, "", 0, "");
            return sa.ToString();
        }


   


        /// <summary>
        /// Returns the text for one value and its children. Each child gets deeper indent and depth
        /// + 1, and receives this value's key, name|type|ToString|hash, as parentNameType. The
        /// first branch returns nothing when the analyser's root Name equals that parent key.
        /// </summary>
        public StringAdd Get_Values(string name, object o, string indent, int deep, string parentNameType)
        {
            StringAdd sa = new StringAdd();
            string nameType = name + "|" + o.GetType () + "|" + o.ToString() + "|" + o.GetHashCode();

            if (Name == parentNameType)
            {
                return sa;
            }
            else if (deep > maxDeep)
            {
                // With maxDeep 5, depths 0 to 5 are printed, and a value at depth 6 prints a
                // single break line instead.
                sa += indent + name + " (" + o.GetType().Name + ") - MaxDeep: " + maxDeep + " Break.";
                return sa;

            }
            else if (actCount++ > maxCount)
            {
                // Every call that passes the depth check increments actCount before comparing.
                // With maxCount 500, calls 1 to 501 proceed and each later one prints a break
                // line.
                sa += indent + name + " (" + o.GetType().Name + ") - MaxCount: " + maxCount + " Break.";
                return sa;

            }
            else
            {


                var t = o.GetType();
                int linecount = 0;


                bool isprimitive = false;
                if (t.IsPrimitive) isprimitive = true;
                if (t.IsEnum) isprimitive = true;
                if (primTypes.Contains(t)) isprimitive = true;


                // The primitive test must come first, because string is IEnumerable and would
                // otherwise be listed one character at a time.
                if (isprimitive)
                {
                    sa += indent + name + " = '" + o.ToString() + "' (" + o.GetType().Name + ")";
                }
                else if (IsIEnumerable(o))
                {
                    sa += indent + name + " [IEnumerable:" + t.Name + "]" + nl;
                    // The header already ends with nl, so linecount starts at 0 and the first
                    // element gets no extra separator. Elements are named by their index, an
                    // element that throws appends its index and message, and an empty sequence
                    // prints NULL.
                    int index = 0;
                    foreach (var subo in ((IEnumerable)o))
                    {

                        try
                        {
                            if (linecount > 0) sa += nl;
                            sa += Get_Values(index.ToString(), subo, indent + defIndent, deep + 1,nameType);

                        }
                        catch (Exception ex)
                        {
                            sa += index.ToString() + ". " + ex.Message;
                        }
                        linecount++;
                        index++;
                    }
                    if (index == 0)
                    {
                        sa += indent + defIndent + "NULL";
                    }

                }
                else
                {
                    sa += indent + name + " (" + o.GetType().Name + ")";
                    // Counting the header as a line makes every following member start on a new
                    // line.
                    linecount++;
                    bool endline = true;

                    // GetProperties() without flags returns public instance and static properties;
                    // write-only ones are skipped. An indexed property throws on GetValue with no
                    // index arguments and is written as its name plus the exception message.
                    foreach (var prop in t.GetProperties())
                    {
                        if (prop.CanRead == false)
                        {
                            continue;
                        }
                        try
                        {
                            if (linecount > 0) sa += nl;
                            var value = prop.GetValue(o, null);
                            sa += Get_Values(prop.Name, value, indent + defIndent, deep + 1, nameType);


                        }
                        catch (Exception ex)
                        {
                            sa += prop.Name + ". " + ex.Message;
                        }
                        linecount++;
                    }
                    bool fieldsep = true;


                    // Public fields, instance and static, follow the properties with the same
                    // formatting.
                    foreach (var fld in t.GetFields())
                    {
                        try
                        {
                            if (linecount > 0) sa += nl;
                            var value = fld.GetValue(o);
                            sa += Get_Values(fld.Name, value, indent + defIndent, deep + 1, nameType);

                        }
                        catch (Exception ex)
                        {
                            sa += fld.Name + ". " + ex.Message;
                        }
                        linecount++;

                    }

                    return sa;

                }

            }
            return sa;

        }


        /// <summary>
        /// True for the exact type, the direct base type only (not further ancestors), a nested
        /// type with t's name, or an interface with t's name, both matched ignoring case. Matching
        /// is by simple name, so a same-named type from another namespace also counts.
        /// </summary>
        public static bool ImplementsType(object o, Type t)
        {
            Type ot = o.GetType();
            if (ot == t) return true;
            if (ot.BaseType == t) return true;
            if (ot.GetNestedType(t.Name, BindingFlags.IgnoreCase) != null) return true;
            if (ot.GetInterface(t.Name, true) != null) return true;
            return false;
        }
        /// <summary>
        /// Same name-based test as ImplementsType, fixed to IEnumerable; generic collections pass
        /// because they also implement the non-generic System.Collections.IEnumerable.
        /// </summary>
        public static bool IsIEnumerable(object o)
        {
            Type ot = o.GetType();
            if (ot.Name == "IEnumerable") return true;
            if (ot.BaseType.Name == "IEnumerable") return true;
            if (ot.GetNestedType("IEnumerable", BindingFlags.IgnoreCase) != null) return true;
            if (ot.GetInterface("IEnumerable", true) != null) return true;
            return false;
        }

        // -----------------STATICS
        public static string ValuesOf(object o)
        {
            // Uses the runtime type name as the root label.
            return ValuesOf(o, o.GetType().Name);
        }
        public static string ValuesOf(object o, string name)
        {
            ObjectAnalyser oa = new ObjectAnalyser(o, name);
            return oa.Get_Values();
        }

    }

    /// <summary>
    /// Tracks progress toward ProgressMax and estimates rates. The overall rate runs from
    /// ProcessStart, while the Round window gives a recent rate for TimeToFinish and is renewed by
    /// check. A thread-pool timer calls check every 2 seconds from construction until Dispose.
    /// Callers set ProgressMax and call Inc once per unit of work.
    /// </summary>
    public class PerformanceCounter : IDisposable
    {

        /// <summary>
        /// Numbers the default names Perf-0, Perf-1 and so on, across all instances.
        /// </summary>
        private static int nr = 0;

        public double ProgressPercent
        {
            get
            {
                // Example: 50 of 200 gives 25. The division is done in double, so a ProgressMax of
                // 0 yields infinity or NaN instead of an exception.
                return ((double)ProgressActual.Val / (double)ProgressMax.Val * 100);
            }
        }

        public double ProgresPerformance
        {
            get
            {
                lock (myLock)
                {
                    // Units per second since ProcessStart; for example, 300 units in 60 seconds
                    // gives 5.
                    return ((double)ProgressActual.Val) / (DateTime.Now - ProcessStart).TotalSeconds;
                }
            }
        }

        public double RoundPerformance
        {
            get
            {
                lock (myLock)
                {
                    return ((double)RoundActual.Val) / (DateTime.Now - RoundStart).TotalSeconds;
                }
            }
        }


        public TimeSpan TimeToFinish
        {
            get
            {
                try
                {
                    // Uses the recent Round rate, not the overall one. Example: ProgressMax 1000,
                    // ProgressActual 400 and 20 units per second give 30 seconds. A zero rate
                    // gives zero, and any exception, such as an out-of-range value for
                    // TimeSpan.FromSeconds, also gives a zero TimeSpan.
                    var perf = RoundPerformance;
                    var rest = ProgressMax.Val - ProgressActual.Val;
                    var seconds = perf == 0 ? 0 : rest / perf;
                    return TimeSpan.FromSeconds(seconds);
                }
                catch (Exception)
                {
                    return default(TimeSpan);
                }



            }
        }

        public String Name { get; set; }


        public PerformanceCounter() : this("Perf-" + nr++) { }

        private bool doLog = false;
        private object myLock = new object();

        public DateTime ProcessStart = DateTime.Now;

        public SafeCounter ProgressMax = new SafeCounter();
        public SafeCounter ProgressActual = new SafeCounter();

        public SafeCounter RoundActual = new SafeCounter();
        public DateTime RoundStart = DateTime.Now;

        /// <summary>
        /// Second window that runs alongside Round and replaces it in check.
        /// </summary>
        public SafeCounter Round2Actual = new SafeCounter();
        public DateTime Round2Start = DateTime.Now;


        private System.Threading.Timer checkTicker = null;
        private DateTime lastCheck = DateTime.Now;
        /// <summary>
        /// Lets check skip a call that arrives while another check is still running.
        /// </summary>
        private bool checkRunning = false; // für andere Threads

        public PerformanceCounter(String _Name)
        {
            Name = _Name;
            // The first tick comes after 2 seconds and then every 2 seconds; the callback gets a
            // null state.
            checkTicker = new System.Threading.Timer(check, null, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2));
        }


        public void Dispose()
        {
            // Stops further ticks; the counters and rates stay readable.
            checkTicker.Dispose();
        }

        public void check()
        {
            // Manual trigger, still subject to the 1.9-second spacing, so it does nothing right
            // after a timer tick.
            check(null);

        }
        public void check(object state)
        {

            if (checkRunning) return;
            // The gap is just under the timer period, so regular ticks pass while extra calls in
            // between are dropped.
            if ((DateTime.Now - lastCheck).TotalSeconds < 1.9) return;

            checkRunning = true;
            lastCheck = DateTime.Now;

            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            var dt = (DateTime.Now - RoundStart).TotalSeconds;
            var dt2 = (DateTime.Now - Round2Start).TotalSeconds;

            if (doLog) log.Debug(String.Format("{0} - Check, Perf:{1:N1}, Round-Perf:{2:N1}, Progress:{3:N2}", Name, ProgresPerformance, RoundPerformance, ProgressPercent));
            // Once Round is over 10 seconds old, it inherits Round2's start and count, so
            // RoundPerformance covers a recent stretch instead of the whole run. Example: if Round
            // began at 0 and Round2 at 4, the check at 12 moves Round to start at 4 with the units
            // counted since 4. Round2 restarts when Round is over 3 seconds old and Round2 began
            // no later than Round, which holds right after such a takeover.
            if (dt > 10)
            {
                if (doLog) log.Debug(Name + " - 10 Sek, nehme Round2 als Round");
                RoundStart = Round2Start;
                RoundActual.Set(Round2Actual.Val);
            }
            else if (dt > 3 && dt2 >= dt)
            {
                if (doLog) log.Debug(Name + " - Reinit Round2");
                Round2Start = DateTime.Now;
                Round2Actual.Reset();
            }
            checkRunning = false;
        }

        public void Inc()
        {
            // The three increments are separate calls, not one atomic step, so a reader between
            // them may see the counters differ by one.
            ProgressActual.Inc();
            Round2Actual.Inc();
            RoundActual.Inc();
        }

    }



    /// <summary>
    /// Process-wide named lock: threads passing the same string key run one at a time in arrival
    /// order, while different keys do not block each other. Every Lock needs a matching Release
    /// with the same key. Ownership is not tied to a thread, so a Release from any thread hands the
    /// key on, and a thread locking a key it already holds waits behind itself.
    /// </summary>
    public class PpLockValue
    {

        public static object ctorLock = new Object();
        private static PpLockValue _rn { get; set; }
        /// <summary>
        /// Creation is checked again under ctorLock, so only the first caller to take that lock
        /// builds the instance.
        /// </summary>
        public static PpLockValue Rn
        {
            get
            {
                if (_rn == null)
                {
                    lock (ctorLock)
                    { if (_rn == null) _rn = new PpLockValue(); }
                }
                return _rn;
            }

        }

        private object queueLock = new object();
        /// <summary>
        /// One entry per Lock call not yet released, across all keys, in arrival order. For each
        /// key, Running marks the holder and the other entries are waiting.
        /// </summary>
        private List<NamedEvent> lstQueue = new List<NamedEvent>();

        #region ConstDest

        private PpLockValue() { }

        #endregion


        /// <summary>
        /// Set when an entry joins an empty queue, and read for the log message when the queue
        /// empties again.
        /// </summary>
        private DateTime queueStart { get; set; }

        private NamedEvent Lock_GetNew_NOLOCK(string keyName)
        {
            if (lstQueue.Count == 0) queueStart = DateTime.Now;
            var tmp = new NamedEvent(keyName);
            lstQueue.Add(tmp);
            return tmp;
        }

        /// <summary>
        /// Returns the first entry with this key in the given state, or -1. With running false this
        /// is the longest-waiting entry, which makes the hand-over first come, first served.
        /// </summary>
        private int Lock_FirstIndexOf_NOLOCK(string keyName, bool running)
        {
            int res = -1;
            for (int i = 0; i < lstQueue.Count; i++)
            {
                var ev = lstQueue[i];
                if (ev.Name == keyName && ev.Running == running)
                {
                    res = i; break;
                }
            }
            return res;
        }

        /// <summary>
        /// This removes the running entry for the key and wakes the oldest waiter for the same key.
        /// It marks that waiter as Running when it is handed the lock. Releasing a key that holds no
        /// lock is just logged.
        /// </summary>
        private void Lock_SetDone_WITHLOCK(string keyName)
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            lock (queueLock)
            {
                // remove 1st Running
                int indexDone = Lock_FirstIndexOf_NOLOCK(keyName, true);
                if (indexDone == -1)
                {
                    if (dolog) log.Error("No Process Running for '" + keyName);
                }
                else
                {
                    lstQueue.RemoveAt(indexDone);
                }

                // set 1st not running
                int indexNext = Lock_FirstIndexOf_NOLOCK(keyName, false);
                if (indexNext == -1)
                {
                    if (dolog) log.Debug("No NEXT process");
                }
                else
                {
                    var doNext = lstQueue[indexNext];
                    // Running is set before the waiter wakes, so a Lock arriving in between sees
                    // the key as taken and queues behind it.
                    doNext.Running = true;
                    doNext.MyEvent.Set();
                }

                if (lstQueue.Count == 0)
                {
                    if (dolog) log.Debug("QUEUE DONE AFTER: " + NetBaseObjects.PpElapsedString(queueStart));
                }


            }


        }

        private int GetWaiting_WITHLOCK()
        {
            lock (queueLock)
            {
                // Counts every entry of every key, running ones included.
                return lstQueue.Count;
            }
        }


        public string GetInfo()
        {
            // Built entirely under queueLock, so the dump shows one consistent state.
            lock (queueLock)
            {
                string res = "";
                res += "QueueSize: " + lstQueue.Count + "\r\n";
                foreach (var item in lstQueue)
                {
                    res += "- " + item.Name + " (Run=" + item.Running.ToString() + ")\r\n";
                }
                return res;
            }
        }


        #region LOCK

        /// <summary>
        /// Shared by all callers. It gates only some messages; the waiting path in Lock logs
        /// unconditionally.
        /// </summary>
        private static bool dolog = false;

        public void Lock(string keyValue)
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            string h = "LOCK for Value '" + keyValue + "' ( " + System.Threading.Thread.CurrentThread.ManagedThreadId + ") : ";

            int runningIndex = 0;
            NamedEvent myPackage = null;

            lock (queueLock)
            {

                // Wir reihen uns ein in der Schlange in Art des Keys ein ....
                myPackage = Lock_GetNew_NOLOCK(keyValue);

                // The new entry is not Running yet, so this finds only another holder; with none,
                // the caller takes the key without waiting.
                runningIndex = Lock_FirstIndexOf_NOLOCK(keyValue, true);

                if (runningIndex == -1)
                {
                    //no other running on this key
                    myPackage.Running = true;
                    if (dolog) log.Debug(h + " SET LOCK !");
                    return;
                }
            }

            if (!myPackage.Running)
            {

                DateTime myWaitStart = DateTime.Now;

                log.Debug(h + " found existing Lock, waiting ...");

                // The wait happens outside queueLock so that Release can take that lock to hand
                // over. The event stays set afterwards, and each entry waits only once.
                myPackage.MyEvent.WaitOne();

                lock (queueLock)
                {
                    // Confirms that the hand-over chose this entry: the first Running entry for
                    // the key must be this same object, compared by reference.
                    if (lstQueue[Lock_FirstIndexOf_NOLOCK(keyValue, true)] != myPackage)
                    {
                        throw new Exception("UNLOCK, BUT STILL RUNNING");

                    }

                    log.Debug(h + " Free after elapsedTime: " + NetBaseObjects.PpElapsedString(myWaitStart));
                    myPackage.Running = true;
                    if (dolog) log.Debug(h + " SET LOCK !");
                }
            }


        }


        public void Release(string keyValue)
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            string h = "LOCK for Value '" + keyValue + "': ( " + System.Threading.Thread.CurrentThread.ManagedThreadId + ")";

            // The waiting count is read under a separate acquisition of queueLock before the
            // hand-over, so it may already be out of date when logged.
            if (dolog) log.Debug(h + " Released, rest waiting=" + GetWaiting_WITHLOCK());

            Lock_SetDone_WITHLOCK(keyValue);
        }

        public Boolean IsLocked(string keyValue)
        {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            string h = "IsLocked for Value '" + keyValue + "' ( " + System.Threading.Thread.CurrentThread.ManagedThreadId + ") : ";
            int runningIndex = 0;

            lock (queueLock)
            {
                // Reflects only the moment of the check; another thread can lock or release the
                // key as soon as queueLock is let go.
                runningIndex = Lock_FirstIndexOf_NOLOCK(keyValue, true);
            }
            return runningIndex > -1;
        }
        #endregion

        /// <summary>
        /// One queue entry. Its event starts unsignaled and is set once, when the entry is handed
        /// the key. Id is a fresh Guid, so entries with the same name still hash differently, and
        /// Equals is not overridden, so comparison stays by reference.
        /// </summary>
        public class NamedEvent
        {
            public string Name { get; set; }
            public System.Threading.ManualResetEvent MyEvent { get; set; }
            public Guid Id { get; set; }
            public bool Running { get; set; }

            public NamedEvent(string _Name)
            {
                this.Name = _Name;
                this.MyEvent = new System.Threading.ManualResetEvent(false);
                this.Id = Guid.NewGuid();
                this.Running = false;
            }

            public override int GetHashCode()
            {
                return Id.GetHashCode();
            }

        }


    }

}
