/*
 * Keeps an in-memory list of document entries, each identified by its filename. DocList builds its
 * operations on SafeList's _lst and lockdown: the lookup and change methods take lockdown and then
 * call the _LOCKONLY helpers, which must only run while the lock is held. A DocEntry is filled
 * either from an inbox file (inboxhash taken from the full path's hash code, fullpath set) or from
 * a database row (inboxhash 0, fullpath empty). ToFileInfo uses that hash to decide between
 * InboxDir and DoksDir.
 */
#region using
using Zenriren.Basic;
using Zenriren.FrData;
using Zenriren.Project;
using Zenriren.Web;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using System.Windows.Forms;
#endregion

namespace Zenriren.Project
{
    public class DocList : SafeList<DocEntry>
    {
        public int IndexOf(DocEntry fi)
        {
            lock (lockdown)
            {
                return IndexOf_LOCKONLY(fi);
            }
        }
        /// <summary>
        /// The caller must hold lockdown. Matches on filename with ordinal string equality only and
        /// returns -1 for a null or empty list.
        /// </summary>
        private int IndexOf_LOCKONLY(DocEntry fi)
        {
            int ret = -1;
            if (_lst == null || _lst.Count == 0) { return ret; }
            for (int i = 0; i < _lst.Count; i++)
            {
                if (_lst[i].filename == fi.filename) { ret = i; break; }
            }
            return ret;
        }

        public bool Contains(DocEntry fi)
        {
            lock (lockdown)
            {
                return IndexOf_LOCKONLY(fi) > -1;
            }
        }
        public void Remove(DocEntry fi)
        {
            lock (lockdown)
            {
                int pos = IndexOf_LOCKONLY(fi);
                if ( pos > -1) { _lst.RemoveAt(pos); }
            }
        }
        /// <summary>
        /// An entry with the same filename is replaced rather than duplicated, and the new entry is
        /// appended at the end of the list.
        /// </summary>
        public void Add(DocEntry fi)
        {
            lock (lockdown)
            {
                int pos = IndexOf_LOCKONLY(fi);
                if (pos > -1) { _lst.RemoveAt(pos); }
                _lst.Add(fi);
            }
        }
        public void Add(FileInfo fi)
        {
            this.Add(new DocEntry(fi));
        }


        // Get as dict for ajax output, keyed by the file name, which is unique in the list
        public Dictionary<string, DateTime> Get_Filename_Created()
        {
            List<DocEntry> sorted = this.Get().OrderBy(fi => fi.name).ToList();
            Dictionary<string, DateTime> ret = new Dictionary<string, DateTime>();
            foreach(DocEntry d in sorted)
            {
                ret.Add(d.filename, d.created);
            }
            return ret;
        }

        // Get as dict for ajax output
        public List<DocEntry> Get_DokList()
        {
            return this.Get().OrderBy(fi => fi.filename).ToList();
        }
        public List<Dictionary<string,object>> Get_DokDict()
        {
            List<Dictionary<string, object>> ret = new List<Dictionary<string, object>>();
            foreach(DocEntry de in this.Get_DokList())
            {
                ret.Add(de.ToDict());
            }
            return ret;
        }
        /// <summary>
        /// Returns the first entry whose name, filename or fullpath equals the argument, so an
        /// inbox entry can be found by its bare file name or by its full path.
        /// </summary>
        private int IndexOf_LOCKONLY(string fileOrFullName)
        {
            int ret = -1;
            if (_lst == null || _lst.Count == 0) { return ret; }
            for (int i = 0; i < _lst.Count; i++)
            {
                if (    _lst[i].name == fileOrFullName
                    || _lst[i].filename == fileOrFullName
                    || _lst[i].fullpath == fileOrFullName)
                { ret = i; break; }
            }
            return ret;
        }
        public DocEntry Get_ByFilename(string fileOrFullName)
        {
            lock (lockdown)
            {
                int pos = IndexOf_LOCKONLY(fileOrFullName);
                if ( pos > -1)
                {
                    return _lst[pos];
                }
                return null;
            }
        }

        /// <summary>
        /// A miss only logs a warning; nothing is thrown.
        /// </summary>
        public void Remove_ByFilename(string fileOrFullName)
        {
            ILog lg = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            lock (lockdown)
            {
                int pos = IndexOf_LOCKONLY(fileOrFullName);
                if (pos > -1) 
                { 
                    lg.Debug("Remove, found, Delete: "+fileOrFullName);
                    _lst.RemoveAt(pos); 
                    return;
                }
                lg.Warn("Remove, NOTFOUND, Delete: " + fileOrFullName);
            }
        }

        /// <summary>
        /// Entries built from database rows carry inboxhash 0, so a lookup with 0 returns the first
        /// of those rather than an inbox file.
        /// </summary>
        public DocEntry Get_ByHash(int inboxHash)
        {
            lock (lockdown)
            {
                if (_lst == null || _lst.Count == 0) { return null; }
                for (int i = 0; i < _lst.Count; i++)
                {
                    if (_lst[i].inboxhash == inboxHash) 
                    { 
                        return _lst[i]; 
                    }
                }
                return null;
            }
        }

    }








    /// <summary>
    /// Equality, ordering and the hash code use filename alone, so two entries for the same file
    /// are equal even when their docid differs.
    /// </summary>
    public class DocEntry : IComparable<DocEntry>, IEquatable<DocEntry>
    {
        // All needed informations for the inbox document
        public Guid docid { get; set; }
        public int inboxhash { get; set; } // 0 := not in inbox
        public string name { get; set; }
        public string filename { get; set; }
        public string fullpath { get; set; }
        public DateTime created { get; set; }
        public Guid catid { get; set; }

        //File-info to DocEntry
        public DocEntry() { }
        public DocEntry(FileInfo fi)
        {
            this.docid = Guid.NewGuid();
            // The full path's hash marks the entry as an inbox file, and ToFileInfo relies on it
            // being nonzero.
            this.inboxhash = fi.FullName.GetHashCode();
            this.name = fi.Name;
            this.filename = fi.Name;
            this.fullpath = fi.FullName;
            this.created = fi.LastWriteTime;
            this.catid = Guid.Empty;
        }
        public DocEntry(FrRow r)
        {
            this.docid = r.Get<Guid>("docid");
            // Rows from the database count as filed in DoksDir: hash 0 and no full path.
            this.inboxhash = 0;
            this.name = r.Get<string>("name");
            this.filename = r.Get<string>("filename");
            this.fullpath = "";
            this.created = r.Get<DateTime>("docdate");
            this.catid = r.Get<Guid>("catid");
        }

        public Dictionary<string,object> ToDict()
        {
            Dictionary<string, object> ret = new Dictionary<string, object>();
            // Adds one key per public property, here the seven above with their current values,
            // e.g. "inboxhash" with 0 for a database entry.
            foreach(PropertyInfo pi in this.GetType().GetProperties())
            {
                ret.Add(pi.Name, pi.GetValue(this));
            }
            return ret;
        }
        public FileInfo ToFileInfo()
        {
            // Sollte die Datei noch neu und physisch nicht im DOKS Ordner liegen,
            // dann im Inbox suchen, sonst im DOKS
            string fnPath;
            if (this.inboxhash != 0)
            {
                // In both branches filename is taken as relative to the chosen folder.
                fnPath = DocWorker.PathCombine(Rn.cfgProj.InboxDir, this.filename);
            }
            else
            {
                fnPath = DocWorker.PathCombine(Rn.cfgProj.DoksDir, this.filename);
            }
            return new FileInfo(fnPath);
        }

        public override int GetHashCode()
        {
            return this.filename.GetHashCode();
        }
        public int CompareTo(DocEntry other)
        {
            return this.filename.CompareTo(other.filename);
        }
        public bool Equals(DocEntry other)
        {
            return this.filename.Equals(other.filename);
        }
    }
}
