/*
 * Runs a JSON command endpoint. Page_Load reads the 'cmd' parameter, and ProcessPageParameter
 * invokes, with no arguments, the public non-virtual non-special instance method declared on this
 * class that has exactly that name. The commands write their outcome into the shared SR field.
 * Some call Set or SetOk on it; the grid commands replace it with a JqxGridData built for a
 * jqxGrid. Page_Render then serializes SR to JSON as the response body. Commands that need the
 * caller go through AuthUserId and userRights, which are resolved lazily once per page instance
 * and may insert a user row the first time a logon is seen.
 */
using log4net;
using Zenriren.Basic;
using Zenriren.FrData;
using Zenriren.Web;
using Zenriren.Web.JqxGrid;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Zenriren.Project.DokWeb {
    public class webservice_aspx : HttpPage2 {
        /// <summary>
        /// Response state shared by dispatch and render. ProcessPageParameter primes it with an
        /// error, the invoked command overwrites it or swaps in a new instance, and Page_Render
        /// serializes whatever instance it references when it runs.
        /// </summary>
        public ServiceResponse SR = new ServiceResponse();
        public static int tester;

        #region Authorization

        /// <summary>
        /// Returns "Unknown" when any step of the Context.User.Identity chain throws (for example a
        /// null member along it), after logging a warning; a null Name itself is returned
        /// unchanged.
        /// </summary>
        public string AuthUserName {
            get {
                string rc = "Unknown";
                try {
                    rc = RequestWrapper.Context.User.Identity.Name;
                }
                catch(Exception e) {
                    LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType).Warn(NetBaseObjects.PpString(e));
                }
                return rc;
            }
        }
        /// <summary>
        /// Guid.Empty doubles as "not resolved yet", so a lookup whose row yields an empty userid
        /// is repeated on every read of AuthUserId.
        /// </summary>
        private Guid _AuthUserId { get; set; }
        /// <summary>
        /// Resolves the caller's user row by logon name on first read. If Get_ByLogon returns a
        /// new, unsaved row and the condition holds, the row is inserted as a non-admin user with a
        /// fresh Guid before its id is read. If the condition fails, the id is read from the
        /// unsaved row as returned, with no insert.
        /// </summary>
        public Guid AuthUserId {
            get {
                if(_AuthUserId == Guid.Empty) {
                    var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    
                    var userRow = DB.Rn.user.Get_ByLogon(AuthUserName);
                    // Registered only while the licence allows new users (AU), as in PageFull.
                    if(userRow.IsNewRow && Rn.dokCacheResult.AU) {
                        log.Debug("Found new User:" + AuthUserName);
                        userRow["userid"] = Guid.NewGuid();
                        userRow["domainlogon"] = AuthUserName;
                        userRow["name"] = AuthUserName;
                        userRow["isadmin"] = 0;
                        var recscreated = DB.Rn.Db.QueryBuilder.Insert(userRow).Exe_NonQuery();
                        // The user cache is reloaded right after the insert so that cached user
                        // lookups within this and later requests include the new row.
                        DB.Rn.user.cache.Reload_Cache();
                        log.Debug("Created User: " + recscreated);
                    }
                    _AuthUserId = userRow.Get<Guid>("userid");
                }

                return _AuthUserId;
            }
        }
        private UserRights _userRights { get; set; }
        public UserRights userRights {
            get {
                // Reading userRights resolves AuthUserId first, so the first rights check of a
                // request can also trigger the user lookup and auto-registration.
                if(_userRights == null) {
                    _userRights = RM.Rn.GetUserRights(AuthUserId);
                }
                return _userRights;
            }
        }

        #endregion

        #region Construktor

        public webservice_aspx(HttpRequestWrapper req, HttpResponseWrapper resp) : base(req, resp) {
        }

        /// <summary>
        /// Page_Load only dispatches; the JSON body is produced from SR in Page_Render, so a
        /// command has to leave its result in SR before it returns.
        /// </summary>
        public override void Page_Load() {
            string cmd = PvQv<string>("cmd");
            ProcessPageParameter(cmd);
        }

        private bool ProcessPageParameter(string cmd) {            
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            // Priming with an error means a command that returns without touching SR is reported
            // as ERROR "Unknown Call".
            SR.Set(ServiceResponse.RespCode.ERROR, "Unknown Call");
            // An empty command name skips the lookup and returns false with WRONGPARA. A non-empty
            // name returns true whether the method was missing, ran, or threw.
            if(cmd.Length > 0) {
                try {
                    // Lookup is by exact, case-sensitive name among public instance methods
                    // declared on this class; DeclaredOnly excludes inherited members. An
                    // overloaded name makes GetMethod throw AmbiguousMatchException, which the
                    // general catch below turns into an EXCEPTION response.
                    MethodInfo mi = MethodBase.GetCurrentMethod().ReflectedType.GetMethod(cmd, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    log.Debug("Start: " + cmd);
                    // Commands are the service's own methods; overrides such as Page_Load and
                    // property getters are not.
                    if(mi != null && !mi.IsVirtual && !mi.IsSpecialName) {
                        // Invoked with an empty argument array, so a command must be parameterless
                        // and fetch its own input through PvQv. A public method with parameters
                        // would throw TargetParameterCountException here and end in the general
                        // catch.
                        mi.Invoke(this, new object[] { });
                        log.Debug("Done: " + mi.Name);
                    }
                    else {
                        SR.Set(ServiceResponse.RespCode.WRONGPARA, "Command not found '" + cmd + "'");
                    }
                }
                catch(TargetInvocationException te) {
                    // Exceptions raised inside the invoked method arrive wrapped in
                    // TargetInvocationException. The commands below catch their own errors into
                    // SR, so this handler sees only what escapes their try blocks.
                    SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(te));
                }
                catch(Exception e) {
                    SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
                }
                return true;
            }

            SR.Set(ServiceResponse.RespCode.WRONGPARA, "Command not recognized");
            return false;
        }


        public override void Page_Render() {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            // Serializes SR as it stands once dispatch is done; the same JSON text is then written
            // to the debug log between separator lines.
            ResponseWrapper.TextContent = Func.ToJson(SR);
            log.Debug("----------------------------------------");
            log.Debug("Response:\r\n" + ResponseWrapper.TextContent);
            log.Debug("----------------------------------------");
            // The content type comes from HttpMime's entry for "json", so clients receive the JSON
            // MIME type rather than plain text.
            ResponseWrapper.MimeType = HttpMime.Get_Mime("json").MimeType;
        }

        #endregion

        /// <summary>
        /// Echo command: puts the 'val' parameter into a fixed message in SR.data and reports OK,
        /// which exercises dispatch and parameter reading end to end.
        /// </summary>
        public void test_cmd() {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try {
                string v = PvQv<string>("val");
                SR.data = "Gesendete Value ist: " + v;
                SR.SetOk();
            }
            catch(Exception e) {
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
            }
        }

        #region get_grids

        /// <summary>
        /// Builds a read-only grid over the protokoll table, gated by the "user" right. Unlike the
        /// other grid commands, it opens its own SQLite database from a fixed file path instead of
        /// using the DB.Rn.Db connection.
        /// </summary>
        public void get_prot_grid() {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try {
                // The rights check runs before any database work, and a denied caller gets AUTH
                // with no data. Evaluating userRights may itself insert the caller's user row.
                if(!userRights.Allow("user")) {
                    SR.Set(ServiceResponse.RespCode.AUTH, "Sie haben keine Zugriffsrechte");
                    return;
                }
                // A fresh SQLite configuration is pointed at this file, and a separate database
                // object is created just for this one query.
                string settingsDb = @"C:\UserSharedProjects\SampleClient\1611-MocTest\_Db-MocTest.db";
                var cfg = FrDbmsManager.Rn.Get_ConfigNew(FrDbTypeEnum.Sqlite);
                cfg.Database = settingsDb;
                var db = cfg.Create_FrDb();
                var qry = db.New_Query("Select * from protokoll");
                var rs = qry.Exe();

                JqxGridData jgd = new JqxGridData();
                // FrResultSerialized turns the result set into row data for griddata; the
                // datafield names declared below are the keys the grid binds against.
                FrResultSerialized ffs = new FrResultSerialized(rs);
                jgd.griddata = ffs.Rows;

                jgd.gridname = "Protokoll - Test";
                jgd.entityname = "protokoll";
                // The id field is derived from the entity name: "protokoll" + "id" gives
                // "protokollid", which is also the first declared datafield and the first column.
                jgd.entityidfield = jgd.entityname + "id";
                // PV is asked first and QV supplies the default, so a posted callbacktarget wins
                // over one in the query string; the empty string is the last fallback.
                jgd.callbacktarget = PV.GetString("callbacktarget", QV.GetString("callbacktarget", ""));

                // Datafields start from a fresh list here; AddDataFields and the explicit Add
                // calls below append to it in order.
                jgd.gridconfig.datafields = new List<jqxDatafield>();
                jgd.AddDataFields("protokollid", "username", "lastip", "counter");
                // The two date fields are declared separately with type "date" and a dd.MM.yy
                // HH:mm format, matching the cellsformat of their columns below.
                jgd.gridconfig.datafields.Add(new jqxDatafield() { name = "datum", type = "date", format = "dd.MM.yy HH:mm" });
                jgd.gridconfig.datafields.Add(new jqxDatafield() { name = "lastdatum", type = "date", format = "dd.MM.yy HH:mm" });

                jgd.AddColumn("Id", "protokollid", 200);
                jgd.AddColumn("Benutzer", "username", 100);
                jgd.AddColumn("Letzte IP", "lastip", 100);
                jgd.AddColumn("Anzahl", "counter", 100);
                jgd.gridconfig.columns.Add(new jqxColumn() { text = "Datum", datafield = "datum", cellsformat = "dd.MM.yy HH:mm", width = 130 });
                jgd.gridconfig.columns.Add(new jqxColumn() { text = "Letzter", datafield = "lastdatum", cellsformat = "dd.MM.yy HH:mm", width = 130 });

                // Shared grid settings: 95% width, full height, single-row selection, read-only,
                // resizable and sortable columns. Every grid command in this file repeats this
                // same block.
                jgd.gridconfig.width = "95%";
                jgd.gridconfig.height = "100%";
                jgd.gridconfig.selectionmode = jqxGridConfig.eSelectionmode.singlerow;
                jgd.gridconfig.editable = false;
                jgd.gridconfig.columnsresize = true;
                jgd.gridconfig.sortable = true;

                // SetOk is called on the grid object before it replaces SR, so the OK status
                // travels with the new response instance; the primed instance is dropped.
                jgd.SetOk();
                SR = jgd;
            }
            catch(Exception e) {
                // On failure the assignment above never ran, so SR is still the primed instance,
                // and its "Unknown Call" message is overwritten with the exception text.
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
            }
        }

        /// <summary>
        /// Lists all categories ordered by name, with no rights check. Only the name column is
        /// shown, while catid stays in the row data as the entity id field.
        /// </summary>
        public void get_grid_cat() {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try {
                string sql = "select catid, name from cat order by name";
                var rs = DB.Rn.Db.New_Query(sql).Exe();

                JqxGridData jgd = new JqxGridData();
                FrResultSerialized ffs = new FrResultSerialized(rs);
                jgd.griddata = ffs.Rows;

                jgd.gridname = "Kategorien";
                jgd.entityname = "cat";
                // "cat" + "id" yields "catid", the same key declared as the first datafield.
                jgd.entityidfield = jgd.entityname + "id";
                jgd.callbacktarget = PV.GetString("callbacktarget", QV.GetString("callbacktarget", ""));

                jgd.gridconfig.datafields = new List<jqxDatafield>();
                jgd.AddDataFields("catid", "name");

                jgd.AddColumn("Kategorie", "name", 350);

                jgd.gridconfig.width = "95%";
                jgd.gridconfig.height = "100%";
                jgd.gridconfig.selectionmode = jqxGridConfig.eSelectionmode.singlerow;
                jgd.gridconfig.editable = false;
                jgd.gridconfig.columnsresize = true;
                jgd.gridconfig.sortable = true;

                jgd.SetOk();
                SR = jgd;
            }
            catch(Exception e) {
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
            }
        }

        /// <summary>
        /// Lists the steps of the category given by 'catid'. Only rows whose state column is 0
        /// appear, and setstate is the command that writes that column.
        /// </summary>
        public void get_grid_step() {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try {
                var catId = PvQv<Guid>("catid");
                log.Debug("Start Grid für Steps, Cat: " + catId.ToString());
                var qry = DB.Rn.Db.New_Query("select stepid, name from step where catid=@id and state=0 order by name");
                // The Guid goes through the step table's ConvertValueFor for the catid column
                // before binding. The document queries below convert every Guid and date the same
                // way, through the matching table.
                qry.Statement.Add_Para("@id", DB.Rn.step.Tabstruc.ConvertValueFor("catid", catId));
                log.Debug(qry.Statement.ToString());
                var rs = qry.Exe();

                JqxGridData jgd = new JqxGridData();
                FrResultSerialized ffs = new FrResultSerialized(rs);
                jgd.griddata = ffs.Rows;

                jgd.gridname = "Step";
                jgd.entityname = "step";
                jgd.entityidfield = jgd.entityname + "id";
                jgd.callbacktarget = PV.GetString("callbacktarget", QV.GetString("callbacktarget", ""));

                jgd.gridconfig.datafields = new List<jqxDatafield>();
                jgd.AddDataFields("stepid", "name");

                jgd.AddColumn("Name", "name", 350);

                jgd.gridconfig.width = "95%";
                jgd.gridconfig.height = "100%";
                jgd.gridconfig.selectionmode = jqxGridConfig.eSelectionmode.singlerow;
                jgd.gridconfig.editable = false;
                jgd.gridconfig.columnsresize = true;
                jgd.gridconfig.sortable = true;

                jgd.SetOk();
                SR = jgd;
            }
            catch(Exception e) {
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
            }
        }

        /// <summary>
        /// suche - Freitextsuche oder null
        /// catid - Kategorie oder null
        /// openstep - null = kein Filter, 1 = Mit Step (Open oder Closed), 2 = Mit offenem Step, 3 = Ohne Step (Natürlich auch ohne Offenen).
        /// partnerid - null = alle, Sonst nur diesen
        /// 
        /// </summary>
        public void get_grid_docs_ALT() {
            // Document grid that groups each document with the count of its joined openstep rows
            // and filters on that count. The inbox category is served from the inbox file list
            // instead of the database.
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            try {
                JqxGridData jgd = new JqxGridData();

                var catId = PvQv<Guid>("catid");
                var openStep = PvQv<int>("openstep");
                var partnerId = PvQv<Guid>("partnerid");
                var stepId = PvQv<Guid>("stepid");
                var suche = PvQv<string>("suche");
                var dateVon = PvQv<DateTime>("datevon");
                var dateBis = PvQv<DateTime>("datebis");

                // For the inbox category the rows come straight from the inbox file list; the SQL
                // filters and the userRights check below are not applied to them.
                if(catId == DB.Rn.cat.InboxCatId) {

                    jgd.griddata = Inbox.Rn.inboxFiles.Get_DokDict();

                }
                else {
                    // The statement is built from five parts. Optional WHERE conditions are
                    // appended to part 3, and a HAVING clause is prefixed to part 5, which keeps
                    // the clauses in valid SQL order.
                    string selectPart1 = @"select d.docid, d.name, d.filename, d.ext, 
	                        d.created, d.catid, d.partnerid, d.docdate,
	                        count(o.stepid) as opencount";
                    string selectPart2 = @"from doc d
                            left join openstep o on o.docid = d.docid";
                    // The always-true condition lets every optional filter start with " and "
                    // regardless of which ones are present.
                    string selectPart3 = @"where (1==1)";
                    string selectPart4 = @"group by 
	                        d.docid, d.name, d.filename, d.ext, 
	                        d.created, d.catid, d.partnerid, d.docdate";
                    string selectPart5 = @"order by d.created asc";

                    var para = DB.Rn.Db.New_ParaStatement("select");
                    if(catId != Guid.Empty) {
                        selectPart3 += " and catid=@catid";
                        para.Add_Para("@catid", DB.Rn.doc.Tabstruc.ConvertValueFor("catid", catId));
                    }
                    // openstep 1 keeps documents with at least one openstep row, and 3 keeps those
                    // with none. Any other value adds no HAVING clause. Prefixing part 5 places
                    // HAVING between GROUP BY and ORDER BY.
                    if(openStep == 1) {
                        selectPart5 = " having opencount > 0 " + selectPart5;
                    }
                    else if(openStep == 3) {
                        selectPart5 = " having opencount = 0 " + selectPart5;
                    }
                    // The search text is wrapped in % on whichever side lacks it: "abc" becomes
                    // "%abc%", "%abc" becomes "%abc%", and "%" stays "%".
                    if(!string.IsNullOrEmpty(suche)) {
                        string sz = suche;
                        if(!sz.StartsWith("%")) {
                            sz = "%" + sz;
                        }
                        if(!sz.EndsWith("%")) {
                            sz += "%";
                        }
                        selectPart3 += " and d.name like @suche";
                        para.Add_Para("@suche", sz);
                    }
                    // Because this sits in WHERE, documents with no openstep row drop out (their
                    // o.stepid is null), and opencount then counts only rows of this step.
                    if(stepId != System.Guid.Empty) {
                        selectPart3 += " and o.stepid=@ostepid";
                        para.Add_Para("@ostepid", DB.Rn.step.Tabstruc.ConvertValueFor("stepid", stepId));
                    }
                    if(partnerId != System.Guid.Empty) {
                        selectPart3 += " and partnerid=@pid";
                        para.Add_Para("@pid", DB.Rn.doc.Tabstruc.ConvertValueFor("partnerid", partnerId));
                    }
                    // Parts are joined with single spaces, and each parameter added above belongs
                    // to the placeholder appended alongside it in part 3.
                    para.Sqltext = selectPart1 + " " + selectPart2 + " " + selectPart3 + " " + selectPart4 + " " + selectPart5;
                    log.Debug("-----------");
                    log.Debug(para.ToString());
                    log.Debug("-----------");


                    List<FrRow> recs = new System.Collections.Generic.List<FrRow>();
                    // A failing query is only logged and leaves recs empty, so the grid is still
                    // returned with OK status and no rows.
                    try {
                        recs = DB.Rn.Db.Exe_Table(para).Rows.Get();
                    }
                    catch(Exception e) {
                        log.Error(NetBaseObjects.PpString(e));
                    }

                    DocList docs = new DocList();

                    foreach(var rec in recs) {
                        // Each grouped row is kept only if userRights.AllowView accepts it; GROUP
                        // BY on docid already gives one row per document, so no deduplication is
                        // needed here.
                        if(userRights.AllowView(rec)) {
                            docs.Add(new DocEntry(rec));
                        }
                    }

                    jgd.griddata = docs.Get_DokDict();
                }

                jgd.gridname = "Inbox";
                jgd.entityname = "doc";
                jgd.entityidfield = "docid";
                jgd.callbacktarget = PV.GetString("callbacktarget", QV.GetString("callbacktarget", ""));

                jgd.gridconfig.datafields = new List<jqxDatafield>();
                jgd.AddDataFields("docid", "inboxhash", "filename", "catid");
                jgd.gridconfig.datafields.Add(new jqxDatafield() { name = "created", type = "date", format = "dd.MM.yy HH:mm" });

                jgd.AddColumn("Name", "filename", 250);
                jgd.gridconfig.columns.Add(new jqxColumn() { text = "Datum", datafield = "created", cellsformat = "dd.MM.yy HH:mm", width = 100 });

                jgd.gridconfig.width = "95%";
                jgd.gridconfig.height = "100%";
                jgd.gridconfig.selectionmode = jqxGridConfig.eSelectionmode.singlerow;
                jgd.gridconfig.editable = false;
                jgd.gridconfig.columnsresize = true;
                jgd.gridconfig.sortable = true;

                jgd.SetOk();
                SR = jgd;
            }
            catch(Exception e) {
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
            }
        }

        /// <summary>
        /// suche - Freitextsuche oder null
        /// catid - Kategorie oder null
        /// openstep - null = kein Filter, 1 = Mit Step (Open oder Closed), 2 = Mit offenem Step, 3 = Ohne Step (Natürlich auch ohne Offenen).
        /// partnerid - null = alle, Sonst nur diesen
        /// 
        /// </summary>
        public void get_grid_docs() {
            // Document grid with the same filters as above plus a docdate range. It joins openstep
            // without grouping, so a document yields one row per open step, and duplicates are
            // removed in code after the rights check.
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            try {
                JqxGridData jgd = new JqxGridData();

                var catId = PvQv<Guid>("catid");
                var openStep = PvQv<int>("openstep");
                var partnerId = PvQv<Guid>("partnerid");
                var stepId = PvQv<Guid>("stepid");
                var suche = PvQv<string>("suche");
                var dateVon = PvQv<DateTime>("datevon");
                var dateBis = PvQv<DateTime>("datebis");

                if(catId == DB.Rn.cat.InboxCatId) {
                    log.Debug("Fetch inbox ...");
                    jgd.griddata = Inbox.Rn.inboxFiles.Get_DokDict();

                }
                else {
                    // Selecting o.stepid instead of a count keeps one row per document and open
                    // step; a document without any open step gets a single row with a null stepid.
                    string selectPart1 = @"select d.docid, d.name, d.filename, d.ext, 
	                        d.created, d.catid, d.partnerid, d.docdate,
	                        o.stepid";
                    string selectPart2 = @"from doc d
                            left join openstep o on o.docid = d.docid";
                    string selectPart3 = @"where (1==1)";
                    string selectPart5 = @"order by d.created asc";

                    var para = DB.Rn.Db.New_ParaStatement("select");
                    if(catId != Guid.Empty) {
                        selectPart3 += " and catid=@catid";
                        para.Add_Para("@catid", DB.Rn.doc.Tabstruc.ConvertValueFor("catid", catId));
                    }
                    // openstep 1 and 2 both require a joined step row at SQL level, and 2
                    // additionally switches the rights check below to AllowStep. 3 keeps only
                    // documents without any openstep row.
                    if(openStep == 1 || openStep == 2) {
                        selectPart3 += " and (o.stepid is not null)";
                    }
                    else if(openStep == 3) {
                        selectPart3 += " and (o.stepid is null)";
                    }

                    if(!string.IsNullOrEmpty(suche)) {
                        string sz = suche;
                        if(!sz.StartsWith("%")) {
                            sz = "%" + sz;
                        }
                        if(!sz.EndsWith("%")) {
                            sz += "%";
                        }
                        // The same wrapped pattern is matched against both the display name and
                        // the file name, so either one can hit.
                        selectPart3 += " and (d.name like @suche or d.filename like @suche)";
                        para.Add_Para("@suche", sz);
                    }
                    if(stepId != System.Guid.Empty) {
                        selectPart3 += " and o.stepid=@ostepid";
                        para.Add_Para("@ostepid", DB.Rn.step.Tabstruc.ConvertValueFor("stepid", stepId));
                    }
                    if(partnerId != System.Guid.Empty) {
                        selectPart3 += " and partnerid=@pid";
                        para.Add_Para("@pid", DB.Rn.doc.Tabstruc.ConvertValueFor("partnerid", partnerId));
                    }
                    // A date equal to DateTime.MinValue adds no condition; each bound works on its
                    // own, so either can be given alone.
                    if(dateVon != DateTime.MinValue) {
                        selectPart3 += " and d.docdate >= @datevon";
                        // Whole days are covered: datevon is cut to midnight, and datebis becomes
                        // midnight of the following day with a strict less-than. So day D at 14:00
                        // to day E at 09:00 selects docdate from D 00:00 up to, but not including,
                        // E+1 00:00.
                        para.Add_Para("@datevon", DB.Rn.doc.Tabstruc.ConvertValueFor("docdate", dateVon.Date));
                    }
                    if(dateBis != DateTime.MinValue) {
                        selectPart3 += " and d.docdate < @datebis";
                        para.Add_Para("@datebis", DB.Rn.doc.Tabstruc.ConvertValueFor("docdate", dateBis.Date.AddDays(1)));
                    }
                    para.Sqltext = selectPart1 + " " + selectPart2 + " " + selectPart3 + " " + selectPart5;
                    log.Debug("----------- SQL Doc Select");
                    log.Debug(para.ToString());
                    log.Debug("----------- Start Execute");

                    List<FrRow> recs = new System.Collections.Generic.List<FrRow>();
                    try {
                        recs = DB.Rn.Db.Exe_Table(para).Rows.Get();
                    }
                    catch(Exception e) {
                        log.Error(NetBaseObjects.PpString(e));
                    }

                    DocList docs = new DocList();
                    // Holds the docids already added. Of several rows for one document, only the
                    // first that passes the rights check is kept; a rejected row does not mark its
                    // id, so a later row of the same document still gets its own check.
                    HashSet<Guid> seen = new HashSet<Guid>();
                    log.Debug("Pass Rights");
                    foreach(var rec in recs) {
                        if(!seen.Contains(rec.Get<Guid>("docid"))) {
                            // With openstep 2 each row carries one open step's stepid, so a
                            // document is listed if AllowStep accepts any of its steps; all other
                            // modes use AllowView.
                            if(openStep == 2) {
                                if(!userRights.AllowStep(rec)) {
                                    continue;
                                }
                            }
                            else if(!userRights.AllowView(rec)) {
                                continue;
                            }
                            docs.Add(new DocEntry(rec));
                            seen.Add(rec.Get<Guid>("docid"));
                        }
                    }
                    jgd.griddata = docs.Get_DokDict();
                    log.Debug("Rights done.");
                }

                // Both branches share this grid setup. The declared datafields are docid,
                // inboxhash, filename, catid and created, of which only filename and created are
                // shown as columns.
                jgd.gridname = "Inbox";
                jgd.entityname = "doc";
                jgd.entityidfield = "docid";
                jgd.callbacktarget = PV.GetString("callbacktarget", QV.GetString("callbacktarget", ""));

                jgd.gridconfig.datafields = new List<jqxDatafield>();
                jgd.AddDataFields("docid", "inboxhash", "filename", "catid");
                jgd.gridconfig.datafields.Add(new jqxDatafield() { name = "created", type = "date", format = "dd.MM.yy HH:mm" });

                jgd.AddColumn("Name", "filename", 250);
                jgd.gridconfig.columns.Add(new jqxColumn() { text = "Datum", datafield = "created", cellsformat = "dd.MM.yy HH:mm", width = 100 });

                jgd.gridconfig.width = "95%";
                jgd.gridconfig.height = "100%";
                jgd.gridconfig.selectionmode = jqxGridConfig.eSelectionmode.singlerow;
                jgd.gridconfig.editable = false;
                jgd.gridconfig.columnsresize = true;
                jgd.gridconfig.sortable = true;

                jgd.SetOk();
                SR = jgd;

                log.Debug("All done !");

            }
            catch(Exception e) {
                // The log gets PpString with true as its second argument, while the response
                // carries the one-argument form.
                log.Error(NetBaseObjects.PpString(e, true));
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
            }
        }

        public void get_grid_partner() {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try {
                string sql = "select partnerid, name from partner order by name";
                var rs = DB.Rn.Db.New_Query(sql).Exe();


                JqxGridData jgd = new JqxGridData();
                FrResultSerialized ffs = new FrResultSerialized(rs);
                jgd.griddata = ffs.Rows;

                jgd.gridname = "Partner";
                jgd.entityname = "partner";
                jgd.entityidfield = jgd.entityname + "id";
                jgd.callbacktarget = PV.GetString("callbacktarget", QV.GetString("callbacktarget", ""));

                jgd.gridconfig.datafields = new List<jqxDatafield>();
                jgd.AddDataFields("partnerid", "name");

                jgd.AddColumn("Partner", "name", 250);
                jgd.gridconfig.width = "95%";
                jgd.gridconfig.height = "100%";
                jgd.gridconfig.selectionmode = jqxGridConfig.eSelectionmode.singlerow;
                jgd.gridconfig.editable = false;
                jgd.gridconfig.columnsresize = true;
                jgd.gridconfig.sortable = true;

                jgd.SetOk();
                SR = jgd;
            }
            catch(Exception e) {
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
            }
        }

        public void get_grid_user() {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try {
                // The table name is bracketed, as is [group] in get_grid_group, so it is read as
                // an identifier rather than a keyword.
                string sql = "select userid, name, domainlogon from [user] order by name";
                var rs = DB.Rn.Db.New_Query(sql).Exe();

                JqxGridData jgd = new JqxGridData();
                FrResultSerialized ffs = new FrResultSerialized(rs);
                jgd.griddata = ffs.Rows;

                jgd.gridname = "Benutzer";
                jgd.entityname = "user";
                jgd.entityidfield = jgd.entityname + "id";
                jgd.callbacktarget = PV.GetString("callbacktarget", QV.GetString("callbacktarget", ""));

                jgd.gridconfig.datafields = new List<jqxDatafield>();
                jgd.AddDataFields("userid", "name", "domainlogon");

                jgd.AddColumn("Name", "name", 120);
                jgd.AddColumn("Login", "domainlogon", 200);

                jgd.gridconfig.width = "95%";
                jgd.gridconfig.height = "100%";
                jgd.gridconfig.selectionmode = jqxGridConfig.eSelectionmode.singlerow;
                jgd.gridconfig.editable = false;
                jgd.gridconfig.columnsresize = true;
                jgd.gridconfig.sortable = true;

                jgd.SetOk();
                SR = jgd;
            }
            catch(Exception e) {
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
            }
        }

        public void get_grid_group() {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try {
                string sql = "select groupid, name from [group] order by name";
                var rs = DB.Rn.Db.New_Query(sql).Exe();

                JqxGridData jgd = new JqxGridData();
                FrResultSerialized ffs = new FrResultSerialized(rs);
                jgd.griddata = ffs.Rows;

                jgd.gridname = "Gruppen";
                jgd.entityname = "group";
                jgd.entityidfield = jgd.entityname + "id";
                jgd.callbacktarget = PV.GetString("callbacktarget", QV.GetString("callbacktarget", ""));

                jgd.gridconfig.datafields = new List<jqxDatafield>();
                jgd.AddDataFields("groupid", "name");

                jgd.AddColumn("Name", "name", 250);

                jgd.gridconfig.width = "95%";
                jgd.gridconfig.height = "100%";
                jgd.gridconfig.selectionmode = jqxGridConfig.eSelectionmode.singlerow;
                jgd.gridconfig.editable = false;
                jgd.gridconfig.columnsresize = true;
                jgd.gridconfig.sortable = true;

                jgd.SetOk();
                SR = jgd;
            }
            catch(Exception e) {
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
            }
        }

        #endregion

        #region get_combo


        /// <summary>
        /// Returns all partners ordered by name as serialized rows in SR.data, without the grid
        /// wrapper or a rights check.
        /// </summary>
        public void get_combo_partner() {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try {
                string sql = "select partnerid, name from partner order by name";
                var rs = DB.Rn.Db.New_Query(sql).Exe();
                var rss = new FrResultSerialized(rs);

                SR.data = rss.Rows;
                SR.SetOk("Combo ...");
            }
            catch(Exception e) {
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
            }

        }

        /// <summary>
        /// Passes the 'stepid' parameter unchanged to Get_StepAnswers and returns its result as
        /// data.
        /// </summary>
        public void get_combo_stepanswer() {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try {
                var stepid = PvQv<Guid>("stepid");

                var dict = DB.Rn.step.Get_StepAnswers(stepid);

                SR.data = dict;
                SR.SetOk("Antworten ...");
            }
            catch(Exception e) {
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
            }

        }


        #endregion

        /// <summary>
        /// Status check in three steps. An empty userid gets AUTH with the fixed message. Otherwise
        /// a non-empty Rn.dokCacheResult.Name is returned as the AUTH message. Only when that name
        /// is empty does the call succeed, with empty data.
        /// </summary>
        public void get_sysinfo() {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try {
                var userid = PvQv<Guid>("userid");

                if( userid == Guid.Empty) {
                    SR.Set(ServiceResponse.RespCode.AUTH, "Sie haben keine Zugriffsrechte");
                }
                else if(!string.IsNullOrEmpty(Rn.dokCacheResult.Name)) {
                    SR.Set(ServiceResponse.RespCode.AUTH, Rn.dokCacheResult.Name);
                }
                else {
                    SR.SetOk("Ok.");
                    SR.data = "";
                }
            }
            catch(Exception e) {
                log.Error(NetBaseObjects.PpString(e));
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
            }

        }

        /// <summary>
        /// Returns the file name that DocWorker.FileNameWithExt produces. With a 'path' parameter
        /// it uses a fixed sample doc row and sample partner name with that pattern. Otherwise it
        /// fills a new doc row from the JSON in 'rc' and uses the 'partnername' parameter.
        /// </summary>
        public void get_fnpreview() {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            try {
                var p = PvQv<string>("path");
                var pn = PvQv<string>("partnername");
                // The JSON arrives percent-encoded and is unescaped before parsing; this runs
                // before the branch, so it happens even when 'path' is present.
                var jrc = Uri.UnescapeDataString(PvQv<string>("rc"));

                if(PvQvContains("path")) {
                    FrRow row = DB.Rn.doc.Tabstruc.New_Row();
                    row["name"] = "Kopie";
                    row["filename"] = "ungültig.pdf";
                    row["docdate"] = DateTime.Now;
                    row["docnr"] = "4711";
                    row["ext"] = "pdf";
                    row["created"] = DateTime.Now;

                    var fnp = DocWorker.FileNameWithExt(row, "MusterfirmaGmbH", p);
                    // An empty result is still reported through SetOk, with a "Failure" message
                    // and the row's own filename as data; only a thrown exception produces an
                    // EXCEPTION code.
                    if(string.IsNullOrEmpty(fnp)) {
                        SR.SetOk("FN-Preview Failure");
                        SR.data = row.Get<string>("filename");
                    }
                    else {
                        SR.SetOk("FN-Preview created");
                        SR.data = fnp;
                    }
                }
                else {
                    // post...
                    var dict = Func.FromJson<Dictionary<string, object>>(jrc);

                    var row = DB.Rn.doc.Tabstruc.New_Row();
                    // Every key of the JSON object is copied into the row, the primary key
                    // included, unlike doc_new and doc_upd, which skip it.
                    foreach (var k in dict.Keys) {
                        row[k] = dict[k];
                    }

                    var fnp = DocWorker.FileNameWithExt(row, pn);

                    if (string.IsNullOrEmpty(fnp)) {
                        SR.SetOk("FN-Preview Failure");
                        SR.data = row.Get<string>("filename");
                    }
                    else {
                        SR.SetOk("FN-Preview created");
                        SR.data = fnp;
                    }


                }
            }
            catch(Exception e) {
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
            }
        }

        /// <summary>
        /// Builds the step info for a category, takes its text form via ToString(0), converts that
        /// text to HTML with Func.Text2Html, and returns it as data.
        /// </summary>
        public void get_steppreview() {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            try {
                var catid = PvQv<Guid>("catid");

                StepInfo si = StepInfo.GetStepInfo(catid);

                SR.data = Func.Text2Html(si.ToString(0));
                SR.SetOk("ok");
            }
            catch(Exception e) {
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
            }
        }


        /// <summary>
        /// Deletes the inbox file found by its integer hash. Any failure while locating or deleting
        /// the file is logged and returned as an EXCEPTION response.
        /// </summary>
        public void get_inboxdelete() {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            try {
                var hash = PvQv<int>("hash");
                var fi = Inbox.Rn.inboxFiles.Get_ByHash(hash).ToFileInfo();
                fi.Delete();
                SR.SetOk("Dokument gelöscht");
            }
            catch(Exception e) {
                log.Error(NetBaseObjects.PpString(e));
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
            }
        }

        /// <summary>
        /// Only logs the request headers and the first 200 characters of the posted body. It never
        /// sets SR on success, so the response still carries the primed "Unknown Call" error.
        /// </summary>
        public void upload() {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            try {
                log.Debug("----------Upload - HEADER:");
                foreach (var k in RequestWrapper.Context.Request.Headers.Keys) {
                    var headerValue = RequestWrapper.Context.Request.Headers[k as string];
                    // Authorization and Cookie values, matched case-insensitively, are replaced by
                    // *** before logging; every other header is logged as sent.
                    if ("Authorization".Equals(k as string, StringComparison.OrdinalIgnoreCase) || "Cookie".Equals(k as string, StringComparison.OrdinalIgnoreCase)) {
                        headerValue = "***";
                    }
                    log.Debug(k + " » " + headerValue);
                }
                log.Debug("---------BODY:");
                // Math.Min keeps Substring within range for short bodies: a 50-character body logs
                // all 50 characters, and a 1000-character body logs the first 200.
                log.Debug(RequestWrapper.Request_ParaPost.Substring(0, System.Math.Min(200, RequestWrapper.Request_ParaPost.Length)));
 
            }
            catch (Exception e) {
                log.Error(NetBaseObjects.PpString(e));
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
            }
        }


        /// <summary>
        /// Takes an inbox file into the document store. The file named by 'hash' gets two
        /// DocWorkers: one is the source, the other the target that receives the client's fields.
        /// Then, in order, the partner is checked, the file moved, the row created, a log entry
        /// written, and open steps recalculated.
        /// </summary>
        public void doc_new() {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try {
                var hash = PvQv<int>("hash");
                var partnerName = PvQv<string>("partnername");
                var jrc = Uri.UnescapeDataString(PvQv<string>("rc"));

                var fi = Inbox.Rn.inboxFiles.Get_ByHash(hash).ToFileInfo();
                log.Debug("Aufnahme von: " + fi.FullName);
                DocWorker inbox = new DocWorker(fi);
                // Both workers start from the same file: inbox keeps the untouched row as the move
                // source, and to carries the edited row that describes the destination.
                DocWorker to = new DocWorker(fi);

                var dict = Func.FromJson<Dictionary<string, object>>(jrc);

                var pkTest = inbox.docRow.Clone();

                foreach(var k in dict.Keys) {
                    // The primary key sent by the client is skipped, so the target row keeps its
                    // own key.
                    if(k == DB.Rn.doc.Tabstruc.PriKey()) continue;
                    to.docRow[k] = dict[k];
                }

                // The partner check runs before the file move; if it fails, its MethodResult is
                // copied into SR and nothing has been moved or written yet.
                MethodResult mrp = to.CheckPartner(partnerName, userRights);
                if(mrp.Errors) {
                    SR.Set(mrp);
                    return;
                }

                // The move runs before the database insert, so a failing move leaves no doc row
                // behind and its MethodResult becomes the response.
                MethodResult mr = inbox.MoveTo(to.docRow);

                if(mr.Errors) {
                    SR.Set(mr);
                    return;
                }

                DB.Rn.Execute(FrAction.Create, to.docRow, AuthUserId);
                SR.SetOk("Aufgenommen als: " + to.docRow.Get<string>("filename"));
                SR.data = to.docRow.Get<Guid>("docid");
                // The category name for the log text is read from the cat cache by the new row's
                // catid; the insert has already succeeded at this point.
                var catName = DB.Rn.cat.CacheGet(to.docRow.Get<Guid>("catid")).Get<string>("name");
                to.Create_DocLog(Guid.Empty, "Dokument aufgenommen in: " + catName, AuthUserId);

                // Open steps are recalculated last, once the row exists and the intake log entry
                // is written.
                to.RecalcOpenSteps(AuthUserId, true);

            }
            catch(Exception e) {
                log.Error(NetBaseObjects.PpString(e));
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
            }
        }


        /// <summary>
        /// Updates a stored document. It loads the document by the docid inside the 'rc' JSON,
        /// applies the JSON fields to a clone, checks the partner, moves the file to match the
        /// edited row, saves, and logs a category change.
        /// </summary>
        public void doc_upd() {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try {
                var partnerName = PvQv<string>("partnername");
                var jrc = Uri.UnescapeDataString(PvQv<string>("rc"));

                var jdict = Func.FromJson<Dictionary<string, object>>(jrc);
                // docid must be present in the JSON as a string. A missing key throws
                // KeyNotFoundException, and a non-string value fails the cast; both end as an
                // EXCEPTION response.
                var docId = new Guid((string)jdict["docid"]);

                var source = DB.Rn.doc.Get_Key(docId);
                var sourceCatId = source.Get<Guid>("catid");

                DocWorker inbox = new DocWorker(source);
                log.Debug("Update von: " + source.Get<string>("filename"));

                // The clone becomes the edited target while source keeps the stored values, so
                // MoveTo is given the original row and the edited row.
                var pkTest = source.Clone();

                DocWorker to = new DocWorker(pkTest);

                foreach(var k in jdict.Keys) {
                    if(k == DB.Rn.doc.Tabstruc.PriKey()) continue;
                    to.docRow[k] = jdict[k];
                }

                // Read from the clone after the JSON was applied, so cat is the new category; the
                // comparison below logs a move only when it differs from the stored one.
                var cat = pkTest.Get<Guid>("catid");

                MethodResult mrp = to.CheckPartner(partnerName, userRights);
                if(mrp.Errors) {
                    SR.Set(mrp);
                    return;
                }

                MethodResult mr = inbox.MoveTo(to.docRow);

                if(mr.Errors) {
                    SR.Set(mr);
                    return;
                }

                DB.Rn.Execute(FrAction.Update, to.docRow, AuthUserId);

                if(cat != sourceCatId) {
                    var catName = DB.Rn.cat.CacheGet(to.docRow.Get<Guid>("catid")).Get<string>("name");
                    to.Create_DocLog(Guid.Empty, "Dokument verschoben nach: " + catName, AuthUserId);
                }

                to.RecalcOpenSteps(AuthUserId, true);

                SR.SetOk("Update zu: " + to.docRow.Get<string>("filename"));
                SR.data = docId;
            }
            catch(Exception e) {
                log.Error(NetBaseObjects.PpString(e));
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
            }

        }

        /// <summary>
        /// Generic save for any table named by 'table'. It fetches the row for 'rcid', copies the
        /// JSON fields except the primary key, then inserts or updates depending on IsNewRow, and
        /// returns the reloaded row.
        /// </summary>
        public void createupdate() {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try {
                string tablename = PvQv<string>("table");
                string rcid = PvQv<string>("rcid");
                string jrc = Uri.UnescapeDataString(PvQv<string>("rc"));

                var table = DB.Rn.Db.Get_Table(tablename);
                log.Debug("Got Table: " + table.Tabstruc.TableName);

                var row = table.Get_Key(rcid);

                log.Debug("SourceRow: " + row.ToJsonData());

                log.Debug("JsonRec: " + jrc);

                var dict = Func.FromJson<Dictionary<string, object>>(jrc);
                
                foreach(var k in dict.Keys) {
                    // The key from the JSON is never applied, so an update always targets the row
                    // fetched by rcid, and an insert always gets the Guid assigned below.
                    if(k == table.Tabstruc.PriKey()) continue;

                    log.Debug("Set '" + k + "' = '" + dict[k] + "'");
                    row[k] = dict[k];
                }
                
                int rc_exe = 0;

                // A new row gets a fresh Guid key, and rcid is replaced with its string form so
                // the read-back below finds the inserted row.
                if(row.IsNewRow) {
                    Guid nid = Guid.NewGuid();
                    row[table.Tabstruc.PriKey()] = nid;

                    SR.data = "insert";
                    log.Debug("Execute Insert");
                    rc_exe = DB.Rn.Execute(FrAction.Create, row, AuthUserId);
                    rcid = nid.ToString();
                }
                else {
                    SR.data = "update";
                    log.Debug("Execute Update");
                    rc_exe = DB.Rn.Execute(FrAction.Update, row, AuthUserId);
                }
                // Success requires exactly one affected row. The row is then read again by rcid
                // and returned in data2, while data names the action: "insert" or "update".
                if(rc_exe == 1) {
                    var xrow = table.Get_Key(rcid);
                    SR.data2 = xrow.ToDict();
                    SR.SetOk("Aktualisierung durchgeführt");
                }
                else {
                    SR.Set(ServiceResponse.RespCode.ERROR, "Aktualisierungen konnten nicht gespeichert werden.");
                }
            }
            catch(Exception e) {
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
            }
        }

        /// <summary>
        /// Deletes the row 'rcid' from the table named by 'table', using the Execute overload that
        /// takes a table name and key; exactly one affected row counts as success.
        /// </summary>
        public void delete() {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try {
                string tablename = PvQv<string>("table");
                string rcid = PvQv<string>("rcid");
                var table = DB.Rn.Db.Get_Table(tablename);

                if(tablename == "cat") {
                    var rows = DB.Rn.doc.Get_MatchValue("catid", rcid);
                }

                // data and data2 are set before execution, so an error response also echoes the
                // action and the key.
                SR.data = "delete";
                SR.data2 = rcid;
                log.Debug("Execute Delete");
                if(DB.Rn.Execute(tablename, rcid, AuthUserId) == 1) {
                    SR.SetOk("Datensatz gelöscht.");
                }
                else {
                    SR.Set(ServiceResponse.RespCode.ERROR, "Aktualisierungen konnten nicht gespeichert werden.");
                }
            }
            catch(Exception e) {
                // Unlike most commands here, the exception is rendered with PpString's second
                // argument set to false.
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e, false));
            }
        }

        /// <summary>
        /// Loads one row by key, writes the given integer into its state column, and saves it as an
        /// update; exactly one affected row is reported as success.
        /// </summary>
        public void setstate() {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try {
                string tablename = PvQv<string>("table");
                string rcid = PvQv<string>("rcid");
                int state = PvQv<int>("state");

                // Set before the row is loaded, so even a failing lookup returns "setstate" and
                // the key alongside the exception.
                SR.data = "setstate";
                SR.data2 = rcid;
                var table = DB.Rn.Db.Get_Table(tablename);
                var rec = table.Get_Key(rcid);
                rec["state"] = state;

                log.Debug("Execute SetState:" + state);
                if(DB.Rn.Execute(FrAction.Update, rec, AuthUserId) == 1) {
                    SR.SetOk("Datensatz Status gesetzt: " + state);
                }
                else {
                    SR.Set(ServiceResponse.RespCode.ERROR, "Aktualisierungen konnten nicht gespeichert werden.");
                }
            }
            catch(Exception e) {
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
            }
        }

        /// <summary>
        /// Replaces all link rows of one key in a many-to-many table: it deletes every row whose
        /// pkfield equals pkvalue, then inserts one row per entry of fkvalues. The table and column
        /// names come from the request and are formatted into SQL; the values are bound as
        /// parameters.
        /// </summary>
        public void nnupdate() {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try {
                websrv_nnupdate nnupdate = Func.FromJson<websrv_nnupdate>(Uri.UnescapeDataString(PvQv<string>("nnupdate")));

                log.Debug("NnUpdate: " + nnupdate.table + ", PK:" + nnupdate.pkfield + "=" + nnupdate.pkvalue + ", FK:" + nnupdate.fkfield);

                // The table and both column names must pass IsSqlName before being put into the
                // SQL text; if any fails, nothing is deleted or inserted.
                if(!IsSqlName(nnupdate.table) || !IsSqlName(nnupdate.pkfield) || !IsSqlName(nnupdate.fkfield)) {
                    SR.Set(ServiceResponse.RespCode.ERROR, "Invalid table or field name");
                    return;
                }

                // The delete runs first, so an empty fkvalues list just removes every link for the
                // key, and a non-empty list leaves the key linked to the submitted values.
                FrParaStatement pse = new FrParaStatement(string.Format("delete from [{0}] where {1}=@p", nnupdate.table, nnupdate.pkfield));
                pse.Add_Para("@p", nnupdate.pkvalue.ToString());
                var recsdel = DB.Rn.Db.Exe_NonQuery(pse);
                int recsins = 0;
                // Each insert runs as its own statement, and the affected counts are summed for
                // the message; two values usually give "Neue gesetzt: 2".
                foreach(var fkvalue in nnupdate.fkvalues) {
                    FrParaStatement ps = new FrParaStatement(string.Format("insert into [{0}]([{1}], [{2}]) values (@p0, @p1)", 
                            nnupdate.table, 
                            nnupdate.pkfield, 
                            nnupdate.fkfield));
                    ps.Add_Para("@p0", nnupdate.pkvalue.ToString());
                    ps.Add_Para("@p1", fkvalue);
                    recsins += DB.Rn.Db.Exe_NonQuery(ps);
                }

                // RM.Rn.ReInitalize is called after changes to groupuser or groupright; any other
                // table skips it.
                if(nnupdate.table == "groupuser") {
                    RM.Rn.ReInitalize();
                }

                if(nnupdate.table == "groupright") {
                    RM.Rn.ReInitalize();
                }

                SR.SetOk("Neue gesetzt: " + recsins + ", vorherige gelöscht: " + recsdel);
            }
            catch(Exception e) {
                log.Error(NetBaseObjects.PpString(e));
                SR.Set(ServiceResponse.RespCode.EXCEPTION, NetBaseObjects.PpString(e));
            }
        }

        /// <summary>
        /// Accepts an ASCII letter or underscore followed by letters, digits or underscores.
        /// "groupuser" and "_x1" pass; "1abc", "a-b", "a b", an empty string and null fail.
        /// </summary>
        private static bool IsSqlName(string name) {
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^[A-Za-z_][A-Za-z0-9_]*$");
        }

    }
}
