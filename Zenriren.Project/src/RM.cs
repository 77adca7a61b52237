/*
 * Keeps an in-memory rights model built from group-user links, group grants and a catalogue of
 * right keys, and answers per-user permission questions from it. A single shared RM instance loads
 * everything in ReInitalize, and the data stays as loaded until ReInitalize runs again. UserRights
 * captures one user's granted keys and evaluates checks against the catalogue, with admins passing
 * every check. nnList and nnEntry store the group-user pairs as (groupid, userid) and search them
 * linearly.
 */
using log4net;
using Zenriren.Basic;
using Zenriren.FrData;
using Zenriren.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace Zenriren.Project
{
    public class RM
    {
        static object initLock = new object();
        static RM _rn { get; set; } 
        /// <summary>
        /// The instance is created on first access while initLock is held, so concurrent first
        /// callers share one instance; its constructor loads all data.
        /// </summary>
        public static RM Rn { get { lock (initLock) { if (_rn == null) { lock (initLock) { _rn = new RM(); } } return _rn; } } }
        private RM()
        {
            ReInitalize();
        }
        public void ReInitalize()
        {
            ILog l = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
            l.Debug("Initalizing Rights-Management");

            // Every link row becomes an entry with id1 = groupid and id2 = userid, as set in
            // nnEntry(FrRow).
            List<FrRow> grouserows = DB.Rn.groupuser.Get_All().Rows.Get();
            l.Debug("GroupUser: " + grouserows.Count);

            Group2User = new nnList();
            foreach (var r in grouserows)
                Group2User.Add(new nnEntry(r));

            // The catalogue must exist before grants are read, because it filters them below.
            RightKeyName = Create_Right_List();

            List<FrRow> grouprightrows = DB.Rn.groupright.Get_All().Rows.Get();
            l.Debug("GroupRights: " + grouprightrows.Count);
            GroupRights = new Dictionary<Guid, HashSet<string>>();
            // Sicherstellen, dass alle Gruppen einen Eintrag haben
            foreach (var r in DB.Rn.group.cache.Rows_GetClone())
                GroupRights.Add(r.Get<Guid>("groupid"), new HashSet<string>());

            foreach (var r in grouprightrows)
            {
                // Grants whose key is not in the catalogue are ignored, for example a grant for a
                // deleted folder, and so are grants of a group that no longer exists.
                if(RightKeyName.ContainsKey(r.Get<string>("rightkey")))
                {
                    if(GroupRights.ContainsKey(r.Get<Guid>("groupid")))
                        GroupRights[r.Get<Guid>("groupid")].Add(r.Get<string>("rightkey"));

                }
            }
        }
        public nnList Group2User { get; set; }
        public Dictionary<string,string> RightKeyName { get; set; }
        public Dictionary<Guid,HashSet<string>> GroupRights { get; set; }

        /// <summary>
        /// Builds the catalogue from right key to display text: five fixed keys, then, per folder
        /// sorted by name, three keys when its userights is 1 and one key per step of that folder
        /// whose userights is 1. For a folder with catid X, the keys are cat_view_X, cat_assign_X
        /// and cat_step_X. Dictionary.Add throws if a key appears twice.
        /// </summary>
        public Dictionary<string, string> Create_Right_List()
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            ret.Add("user", "Benutzer- und Gruppenverwaltung");
            ret.Add("cat", "Ordner und Schritte bearbeiten");
            ret.Add("partner", "Partner bearbeiten");
            ret.Add("docedit", "Dokumente bearbeiten");
            ret.Add("inbox", "Posteingang sehen/bearbeiten");

            foreach (var r in DB.Rn.cat.cache.Rows_GetClone().OrderBy(r => r.Get<string>("name")).ToList())
            {
                string rid = r.Get<string>("catid");
                string name = r.Get<string>("name");
                if (r.Get<int>("userights") == 1)
                {
                    ret.Add("cat_view_" + rid, "Ordner '" + name + "': Anzeigen");
                    ret.Add("cat_assign_" + rid, "Ordner '" + name + "': Dokumente aufnehmen");
                    ret.Add("cat_step_" + rid, "Ordner '" + name + "': Arbeitsschritte ausführen");
                }
                foreach (var s in DB.Rn.step.Cache_StepsOfCat(r.Get<Guid>("catid")).OrderBy(s => s.Get<string>("name")).ToList())
                {
                    if (s.Get<int>("userights") == 1)
                    {
                        string ss = s.Get<string>("stepid");
                        string sname = s.Get<string>("name");
                        ret.Add("step_" + ss, "Ordner '" + name + "', Schritt '" + sname + "' durchfürhen");
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// An unknown group has no rights.
        /// </summary>
        public bool GroupHasRight(Guid groupId,string rightKey)
        {
            HashSet<string> hs;
            if(GroupRights.TryGetValue(groupId, out hs))
            {
                return hs.Contains(rightKey);
            }
            return false;
        }
        public bool UserHasRight(Guid userId,string rightKey)
        {
            // Admin
            if (DB.Rn.user.CacheGet(userId).Get<int>("isadmin") == 1) return true;
            // User
            // Durchgehe die Gruppen
            var guilist = Group2User.GetId1(userId);
            foreach (Guid g in guilist)
                if (GroupHasRight(g, rightKey))
                    return true;
            return false;
        }
        /// <summary>
        /// Unions the grant sets of all the user's groups without consulting the admin flag;
        /// GetUserRights decides when admins get the full catalogue instead.
        /// </summary>
        public HashSet<string> GetUserRights_List(Guid userId)
        {
            HashSet <string> ret = new HashSet<string>();
            var guilist = Group2User.GetId1(userId);
            foreach (Guid g in guilist)
            {
                HashSet<string> hs;
                if(GroupRights.TryGetValue(g, out hs))
                {
                    foreach (var s in hs)
                        ret.Add(s);
                }
            }
            return ret;
        }
        public UserRights GetUserRights(Guid userId)
        {
            // The empty user id yields an empty, non-admin object, which Allow and the other
            // checks deny.
            if (userId == Guid.Empty) return new UserRights(userId, new HashSet<string>(), 0);
            int isadmin = DB.Rn.user.CacheGet(userId).Get<int>("isadmin");
            // With no groups cached, every user is treated as admin and receives the full
            // catalogue.
            if (DB.Rn.group.cache.Count == 0) isadmin = 1;  // Absolutes Startup-Problem!

            HashSet<string> rightlist;
            if (isadmin>0)
                rightlist = new HashSet<string>(RightKeyName.Keys.ToArray());
            else
                rightlist = GetUserRights_List(userId);
            return new UserRights(userId, rightlist,isadmin);
        }
    }
    public class UserRights
    {
        public Guid userid { get; set; }
        public HashSet<string> userrights { get; set; }
        public bool isAdmin { get; set; }
        public UserRights(Guid _userid, HashSet<string> rights, int isAdmin)
        {
            userid = _userid;
            userrights = rights;
            this.isAdmin = isAdmin > 0;
        }
        /// <summary>
        /// Only catalogued keys need a grant; any other key is allowed for a non-empty user. For
        /// example, when a folder's userights is not 1, its cat_view_ key is not catalogued, so
        /// Allow returns true for it.
        /// </summary>
        public bool Allow(string rightKey)
        {
            if (isAdmin) return true;
            if (userid == Guid.Empty) return false;
            if (RM.Rn.RightKeyName.ContainsKey(rightKey))
                return userrights.Contains(rightKey);
            else
                return true;
        }
        public bool AllowView(FrRow row)
        {
            if (isAdmin) return true;
            if (userid == Guid.Empty) return false;
            // Only document rows are checked, through the view right of the row's folder; rows of
            // any other table are denied to non-admins.
            if (row.Tabstruc.TableName == "doc")
            {
                return Allow("cat_view_" + row.Get<string>("catid"));
            }
            return false;
        }
        public bool AllowStep(FrRow stepRow)
        {
            if (isAdmin) return true;
            if (userid == Guid.Empty) return false;
            // Both keys must pass. Because uncatalogued keys pass, a step whose userights is not
            // 1, in a folder whose userights is 1, needs only the folder's cat_step key, and the
            // reverse holds too.
            return Allow("cat_step_" + stepRow.Get<string>("catid")) &&
                   Allow("step_" + stepRow.Get<string>("stepid"));
        }
    }

    /// <summary>
    /// An unordered list of pairs; every query walks all entries.
    /// </summary>
    public class nnList: List<nnEntry>
    {
        public bool Contains(Guid id1, Guid id2)
        {
            // List.Contains uses nnEntry.Equals here, so a pair matches only when both ids are
            // equal.
            return this.Contains(new nnEntry() { id1 = id1, id2 = id2 });
        }
        public List<Guid> GetId2(Guid searchId1)
        {
            List<Guid> ret = new List<Guid>();
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].id1 == searchId1)
                    ret.Add(this[i].id2);
            }
            return ret;
        }
        public List<Guid> GetId1(Guid searchId2)
        {
            List<Guid> ret = new List<Guid>();
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].id2 == searchId2)
                    ret.Add(this[i].id1);
            }
            return ret;
        }
    }
    public class nnEntry : IComparable<nnEntry>,IEquatable<nnEntry>
    {
        public Guid id1 { get; set; }
        public Guid id2 { get; set; }
        public nnEntry() { }
        public nnEntry(Guid _id1,Guid _id2)
        {
            id1 = _id1;
            id2 = _id2;
        }
        /// <summary>
        /// Only groupuser rows are accepted; any other table throws.
        /// </summary>
        public nnEntry(FrRow row)
        {
            if(row.Tabstruc.TableName=="groupuser")
            {
                id1 = row.Get<Guid>("groupid");
                id2 = row.Get<Guid>("userid");
            }
            else
                throw new Exception("Tablename unknown:" + row.Tabstruc.TableName);
        }
        public override int GetHashCode()
        {
            // Equal pairs produce the same concatenated string and therefore the same hash, which
            // keeps the hash consistent with Equals.
            return (id1.ToString()+id2.ToString()).GetHashCode();
        }
        /// <summary>
        /// Orders by id1, then by id2 on a tie.
        /// </summary>
        public int CompareTo(nnEntry other)
        {
            int c = this.id1.CompareTo(other.id1);
            if (c == 0) c = this.id2.CompareTo(other.id2);
            return c;
        }
        public bool Equals(nnEntry other)
        {
            return (this.id1.Equals(other.id1) && this.id2.Equals(other.id2));
        }
        
    }

}
