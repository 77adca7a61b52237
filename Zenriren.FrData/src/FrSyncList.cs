/*
 * Builds key lists of a source and a target table and compares them for synchronisation.
 * List_CreateBy turns an FrResult into FrSyncListEntry items ordered by primary key, and sets
 * aside rows whose key was already seen. FrSyncList then binary-searches one list for each entry
 * of the other to find keys to insert, delete or update. Both lists must be sorted by primary key,
 * as List_CreateBy leaves them; otherwise BinarySearch gives wrong answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenriren.FrData
{
    /// <summary>
    /// Identity, ordering and hashing rest only on primarykey. lastmodified is used only by
    /// IsNewerThan, and the ext fields only carry data along.
    /// </summary>
    public class FrSyncListEntry : IComparable<FrSyncListEntry>, IEquatable<FrSyncListEntry>
    {
        public IComparable primarykey { get; set; }
        public IComparable lastmodified { get; set; }
        public object ext1 { get; set; }
        public object ext2 { get; set; }
        public object ext3 { get; set; }


        /// <summary>
        /// Get PrimaryKey as T Type
        /// </summary>
        public T Get_PrimaryKey<T>()
        {
            T erg;
            try
            {
                // If the key's runtime type is not exactly T (for instance an int key read as
                // long), or the key is null while T is a value type, the cast throws and the catch
                // returns FrVal.GetTypeDefault<T>().
                erg = (T)primarykey;
            }
            catch
            {
                erg = FrVal.GetTypeDefault<T>();
            }
            return erg;
        }
        /// <summary>
        /// Get lastModified attribute
        /// </summary>
        public T Get_LastModified<T>()
        {
            T erg;
            try
            {
                erg = (T)lastmodified;
            }
            catch
            {
                erg = FrVal.GetTypeDefault<T>();
            }
            return erg;
        }
        public FrSyncListEntry(IComparable _primaryKey):
            this(_primaryKey, null)
        {
        }
        public FrSyncListEntry(IComparable _primaryKey, IComparable _lastmodified)
        {
            primarykey = _primaryKey;
            // A null last-modified value leaves the property null, which IsNewerThan treats as
            // never newer.
            if (_lastmodified != null) lastmodified = _lastmodified;
        }
        public int CompareTo(FrSyncListEntry other)
        {
            return this.primarykey.CompareTo(other.primarykey);
        }
        public bool Equals(FrSyncListEntry other)
        {
            return this.primarykey.Equals(other.primarykey);
        }
        public override int GetHashCode()
        {
            return this.primarykey.GetHashCode();
        }
        /// <summary>
        /// Compares with the other entry's value through IComparable. For example, 5 against 3
        /// gives true, and 3 against 3 gives false.
        /// </summary>
        public bool IsNewerThan(FrSyncListEntry other)
        {
            if (this.lastmodified == null) return false;
            if (this.lastmodified.CompareTo(other.lastmodified) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public string ToString()
        {
            return primarykey.ToString();
        }
        public static List<FrSyncListEntry> List_CreateBy(FrResult fr, string priKeyColum, string lastModColumn, out List<FrSyncListEntry> doubKeyList)
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Zenriren.Basic.StopWatch sw = new Zenriren.Basic.StopWatch();
            log.DebugFormat("InitSyncList: {0} with PK:{1}, LM:{2}, Rows:{3}", fr.Tabstruc.TableName, priKeyColum, lastModColumn, fr.Rows.Count);
            List<FrSyncListEntry> erg = new List<FrSyncListEntry>();
            // The set holds the keys seen so far. A repeated key goes to doubKeyList, and the
            // first occurrence stays in the result. For example, keys 5, 3, 5 give [3, 5] with one
            // duplicate 5.
            HashSet<IComparable> erc = new HashSet<IComparable>();
            doubKeyList = new List<FrSyncListEntry>();
            for (int i = 0; i < fr.Rows.Count; i++)
            {
                IComparable primKey = (IComparable)fr.Rows[i][priKeyColum];
                IComparable lastMod = null;
                // Without a last-modified column, every entry keeps a null lastmodified, so
                // GetList_Update_NewerSourceThanTarget finds nothing for these entries.
                if (!string.IsNullOrEmpty(lastModColumn)) lastMod = (IComparable)fr.Rows[i][lastModColumn];
                FrSyncListEntry rec = new FrSyncListEntry(primKey, lastMod);
                if (!erc.Contains(primKey))
                {
                    erg.Add(rec);
                    erc.Add(primKey);
                }
                else
                {
                    doubKeyList.Add(rec);
                }
            }
            // Sorting by primary key is what makes the BinarySearch calls in FrSyncList valid.
            erg.Sort();
            if (doubKeyList.Count > 0) log.Warn("Double Key Error: " + doubKeyList.Count);
            log.Debug("Done after:" + sw.ToString());
            return erg;
        }
        /// <summary>
        /// Overload for callers that do not need the duplicates; they are still logged as a
        /// warning.
        /// </summary>
        public static List<FrSyncListEntry> List_CreateBy(FrResult fr, string priKeyColum, string lastModColumn)
        {
            List<FrSyncListEntry> doubKeyList = null;
            return List_CreateBy(fr, priKeyColum, lastModColumn, out doubKeyList);
        }
    }
    public class FrSyncList
    {

        public List<FrSyncListEntry> sourceList = null;
        public List<FrSyncListEntry> targetList = null;



        /// <summary>
        /// The lists are kept as given, not copied or sorted, so each one must already be ordered
        /// by primary key.
        /// </summary>
        public FrSyncList(List<FrSyncListEntry> _sourceList, List<FrSyncListEntry> _targetList)
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            log.Debug("Init new SyncList");
            sourceList = _sourceList;
            targetList = _targetList;
        }

        public List<FrSyncListEntry> GetList_Insert_SourceToTarget()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Zenriren.Basic.StopWatch sw = new Zenriren.Basic.StopWatch();
            log.DebugFormat("Start Create List, Source-Rows:{0}, Target-Rows:{1}.", sourceList.Count, targetList.Count );
            List<FrSyncListEntry> erg = new List<FrSyncListEntry>();
            for (int i=0;i < sourceList.Count; i++)
            {
                // A negative index means the key is not in the target. For example, source [1, 2,
                // 4] and target [2, 3] give 1 and 4 to insert.
                int ix = targetList.BinarySearch(sourceList[i]);
                if (ix < 0)
                {
                    erg.Add(sourceList[i]);
                }
            }
            log.DebugFormat("Insert Todos found: {0}, after: {1}", erg.Count, sw.ToString());
            log.DebugFormat("Insert Todos found: {0}, after: {1}", erg.Count, sw.ToString());
            return erg;
        }

        public List<FrSyncListEntry> GetList_Delete_NotInSource()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Zenriren.Basic.StopWatch sw = new Zenriren.Basic.StopWatch();
            log.DebugFormat("Start Create List, Source-Rows:{0}, Target-Rows:{1}.", sourceList.Count, targetList.Count);
            List<FrSyncListEntry> erg = new List<FrSyncListEntry>();
            for (int i = 0; i < targetList.Count; i++)
            {
                // The reverse direction: target keys missing from the source. With the lists
                // above, this gives 3.
                int ix = sourceList.BinarySearch(targetList[i]);
                if (ix < 0)
                {
                    erg.Add(targetList[i]);
                }
            }
            log.DebugFormat("Delete Todos found: {0}, after: {1}", erg.Count, sw.ToString());
            return erg;
        }
        public List<FrSyncListEntry> GetList_Update_ExistInSourceAndTarget()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Zenriren.Basic.StopWatch sw = new Zenriren.Basic.StopWatch();
            log.DebugFormat("Start Create List, Source-Rows:{0}, Target-Rows:{1}.", sourceList.Count, targetList.Count);
            List<FrSyncListEntry> erg = new List<FrSyncListEntry>();
            for (int i = 0; i < sourceList.Count; i++)
            {
                // Keys present on both sides, whatever their timestamps; with the lists above,
                // only 2.
                int ix = targetList.BinarySearch(sourceList[i]);
                if (ix >= 0)
                {
                    erg.Add(sourceList[i]);
                }
            }
            log.DebugFormat("Update Todos found: {0}, after: {1}", erg.Count, sw.ToString());
            return erg;
        }


        /// <summary>
        /// Creates an List for Update, where Source Lastmodified is newer than target
        /// </summary>
        public List<FrSyncListEntry> GetList_Update_NewerSourceThanTarget()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Zenriren.Basic.StopWatch sw = new Zenriren.Basic.StopWatch();
            log.DebugFormat("Start Create List, Source-Rows:{0}, Target-Rows:{1}.", sourceList.Count, targetList.Count);
            List<FrSyncListEntry> erg = new List<FrSyncListEntry>();
            for (int i = 0; i < sourceList.Count; i++)
            {
                int ix = targetList.BinarySearch(sourceList[i]);
                if (ix >= 0)
                {
                    // The source entry is included only when it has a last-modified value greater
                    // than the target's for the same key; for example, 7 against 5 qualifies.
                    if (sourceList[i].IsNewerThan(targetList[ix]))
                    {
                        erg.Add(sourceList[i]);
                    }
                }
            }
            log.DebugFormat("Update Todos found: {0}, after: {1}", erg.Count, sw.ToString());
            return erg;
        }

    }
}
