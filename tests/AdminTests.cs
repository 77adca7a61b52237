/*
 * Drives the administration jobs against a started program over HTTP. Each test runs inside
 * UiThread.Run and gets its configuration from Start. It then calls the service with name/value
 * pairs through Service and the pages through Get and Post. The outcome is checked both in the
 * JSON answers (rescode, data, data2, griddata) and through DB.Rn and RM.Rn. Save and NnUpdate
 * wrap the two write commands: createupdate for one record and nnupdate for a link table. Folders,
 * steps, partners, users, groups and rights are created, changed and deleted, and the integrity
 * check and the developer pages come last.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using Zenriren.FrData;
using Zenriren.Project;

namespace DokMan.Tests
{
    /// <summary>
    /// The administration jobs through HTTP, as the edit pages' scripts call the server.
    /// </summary>
    public partial class DokManTests
    {
        /// <summary>
        /// The record goes through Rc as one value. An empty rcid creates a record, whose new key
        /// the tests read from data2 under the table's key name, for example data2.catid. A given
        /// rcid changes that record.
        /// </summary>
        static JObject Save(ConfigProject cfg, string table, string rcid, object record)
        {
            return Service(cfg, "cmd", "createupdate", "table", table, "rcid", rcid, "rc", Rc(record));
        }

        /// <summary>
        /// Sends all the fkvalues for one pkvalue. The tests rely on this setting the whole list:
        /// in D20, passing only partner for a group removes its folder rights. Only the rescode is
        /// returned.
        /// </summary>
        static string NnUpdate(ConfigProject cfg, string table, string pkfield, Guid pkvalue, string fkfield, params string[] fkvalues)
        {
            return (string)Service(cfg, "cmd", "nnupdate", "nnupdate", Rc(new { table, pkfield, pkvalue, fkfield, fkvalues }))["rescode"];
        }

        [Fact]
        public void D16_Folders_Created_Changed_Previewed_And_Deleted()
        {
            UiThread.Run(() =>
            {
                ConfigProject cfg = Start();
                Assert.Contains("/_scripts/kategorien.js", Get(cfg.WebServerPort, "/kategorien.aspx"));
                // The path is a template: {jahr}, {partner} and {belegnr} are placeholders that
                // get_fnpreview fills in below.
                var created = Save(cfg, "cat", "", new { name = "Steuer", path = "Steuer/{jahr}/{partner}-{belegnr}", userights = 0 });
                Assert.Equal("OK", (string)created["rescode"]);
                string catid = (string)created["data2"]["catid"];
                Assert.Contains("Steuer", Service(cfg, "cmd", "get_grid_cat")["griddata"].Select(r => (string)r["name"]));

                // Only the name is sent for the existing id, and the cached row must show the new
                // name at once.
                Assert.Equal("OK", (string)Save(cfg, "cat", catid, new { name = "Steuern" })["rescode"]);
                Assert.Equal("Steuern", DB.Rn.cat.CacheGet(new Guid(catid)).Get<string>("name"));
                Assert.Contains("id=\"wc_cat_userights_radio1\"", Get(cfg.WebServerPort, "/kategorien_edit.aspx?id=" + catid));   // "Zugriff einschränken": Ja/Nein
                // The preview puts the current year in for {jahr} and appends .pdf. The partner
                // and number in the expected string are the server's sample values.
                Assert.Equal("Steuer/" + DateTime.Now.Year + "/MusterfirmaGmbH-4711.pdf",
                    (string)Service(cfg, "cmd", "get_fnpreview", "path", "Steuer/{jahr}/{partner}-{belegnr}")["data"]);

                Assert.Equal("OK", (string)Service(cfg, "cmd", "delete", "table", "cat", "rcid", catid)["rescode"]);
                // After deletion Get_Key still gives a row, but a new one, which shows the record
                // is gone. A second delete of the same id then answers ERROR.
                Assert.True(DB.Rn.cat.Get_Key(catid).IsNewRow);
                Assert.Equal("ERROR", (string)Service(cfg, "cmd", "delete", "table", "cat", "rcid", catid)["rescode"]);

                FileDocument(cfg, "Verträge", "Stadtwerke");
                // A folder that holds a filed document refuses deletion with a message naming the
                // count, and its row stays.
                var used = Service(cfg, "cmd", "delete", "table", "cat", "rcid", Folder("Verträge").ToString());
                Assert.Contains("Löschen nicht möglich, es sind 1 Dokumente", (string)used["message"]);
                Assert.False(DB.Rn.cat.Get_Key(Folder("Verträge")).IsNewRow);
            });
        }

        [Fact]
        public void D17_Steps_Of_A_Folder_With_Answers_Tree_And_State()
        {
            UiThread.Run(() =>
            {
                ConfigProject cfg = Start();
                string catid = Folder("Korrespondenz").ToString();
                Assert.Contains("id=\"catid\"", Get(cfg.WebServerPort, "/step.aspx?catid=" + catid));
                // steptyp 3 with semicolon-separated stepoptions gives a step with answers.
                // prestepid and prestepanswer hang it under the answer Erforderlich of the step
                // Antwort.
                var created = Save(cfg, "step", "", new { catid, name = "Ampel", steptyp = 3, stepoptions = "Rot;Gelb;Grün", prestepid = Step("Antwort"), prestepanswer = "Erforderlich", state = 0 });
                Assert.Equal("OK", (string)created["rescode"]);
                string stepid = (string)created["data2"]["stepid"];

                // The answer combo also holds a "-" entry, which is dropped before the three
                // answers are compared in order.
                var answers = (JObject)Service(cfg, "cmd", "get_combo_stepanswer", "stepid", stepid)["data"];
                Assert.Equal(new[] { "Rot", "Gelb", "Grün" }, answers.Properties().Select(p => (string)p.Value).Where(v => v != "-"));
                // The pattern needs a line break followed by four or more "&nbsp; " pairs before
                // the name.
                Assert.Matches("<br/>(&nbsp; ){4,}Ampel", (string)Service(cfg, "cmd", "get_steppreview", "catid", catid)["data"]);   // indented under its answer
                Assert.Contains("Ampel", Service(cfg, "cmd", "get_grid_step", "catid", catid)["griddata"].Select(r => (string)r["name"]));

                // Setting state to 1 takes the step out of the folder's step grid.
                Assert.Equal("OK", (string)Service(cfg, "cmd", "setstate", "table", "step", "rcid", stepid, "state", "1")["rescode"]);
                Assert.DoesNotContain("Ampel", Service(cfg, "cmd", "get_grid_step", "catid", catid)["griddata"].Select(r => (string)r["name"]));

                // deleting a step recalculates the open steps of its folder's documents
                Guid docid = FileDocument(cfg, "Eingangsrechnungen", "Stadtwerke");
                Assert.Equal("OK", (string)Service(cfg, "cmd", "delete", "table", "step", "rcid", Step("Rechnung sachlich geprüft").ToString())["rescode"]);
                Assert.Empty(OpenSteps(docid));

                // a tree deeper than seven steps
                string prestep = Step("Antwort").ToString();
                // Each new step uses the previous one as prestepid, so eight levels hang below
                // Antwort. The preview must still reach the last one, Stufe7.
                for (int i = 0; i < 8; i++)
                    prestep = (string)Save(cfg, "step", "", new { catid, name = "Stufe" + i, steptyp = 1, prestepid = prestep, prestepanswer = "", state = 0 })["data2"]["stepid"];
                Assert.Contains("Stufe7", (string)Service(cfg, "cmd", "get_steppreview", "catid", catid)["data"]);
            });
        }

        [Fact]
        public void D18_Partners_Created_Renamed_And_Deleted()
        {
            UiThread.Run(() =>
            {
                ConfigProject cfg = Start();
                Assert.Contains("/_scripts/partner_edit.js", Get(cfg.WebServerPort, "/partner_edit.aspx?id="));
                string id = (string)Save(cfg, "partner", "", new { name = "Steuerbüro Klein" })["data2"]["partnerid"];
                Assert.Contains("Steuerbüro Klein", Service(cfg, "cmd", "get_combo_partner")["data"].Select(p => (string)p["name"]));

                Assert.Equal("OK", (string)Save(cfg, "partner", id, new { name = "Steuerbüro Groß" })["rescode"]);
                // Looking the new name up in the cache gives the same id, so the rename kept the
                // key.
                Assert.Equal(new Guid(id), DB.Rn.partner.CacheGet("Steuerbüro Groß").Get<Guid>("partnerid"));

                Assert.Equal("OK", (string)Service(cfg, "cmd", "delete", "table", "partner", "rcid", id)["rescode"]);
                // A deleted partner leaves the grid.
                Assert.DoesNotContain(id, Service(cfg, "cmd", "get_grid_partner")["griddata"].Select(p => (string)p["partnerid"]));
            });
        }

        [Fact]
        public void D19_Users_Registered_On_First_Visit_First_Admin_And_Groups()
        {
            UiThread.Run(() =>
            {
                ConfigProject cfg = Start(null, false);
                // the licence allows no new users (AU), so visits of edit pages and the service
                // register nobody; the test registers the visitor behind that gate
                Get(cfg.WebServerPort, "/partner_edit.aspx?id=");
                Service(cfg, "cmd", "get_grid_user");
                // The page visit and the service call above left the user table empty. Visitor
                // adds the caller, who is not an admin.
                Assert.Equal(0, DB.Rn.user.Get_Count());
                Guid me = Visitor();
                Assert.Equal(1, DB.Rn.user.Get_Count());
                Assert.Equal(0, DB.Rn.user.CacheGet(me).Get<int>("isadmin"));

                // The link is offered on the info page before Action_SetAdmin and is gone after
                // it, once the visitor has isadmin 1.
                Assert.Contains("Aktuellen Benutzer als Admin festlegen", Get(cfg.WebServerPort, "/info.aspx"));
                Post(cfg, "/info.aspx", "PageAction", "Action_SetAdmin");
                Assert.Equal(1, DB.Rn.user.CacheGet(me).Get<int>("isadmin"));
                Assert.DoesNotContain("Aktuellen Benutzer als Admin festlegen", Get(cfg.WebServerPort, "/info.aspx"));

                string anna = (string)Save(cfg, "user", "", new { name = "Anna Berg", domainlogon = "BUERO\\anna", isadmin = 0 })["data2"]["userid"];
                // The grid holds two users: the visitor and Anna.
                Assert.Equal(2, Service(cfg, "cmd", "get_grid_user")["griddata"].Count());
                Guid group = new Guid((string)Save(cfg, "group", "", new { name = "Buchhaltung" })["data2"]["groupid"]);
                // The user page carries an element named nn_ plus the new group's id, one for the
                // group to tick.
                Assert.Contains("nn_" + group, Get(cfg.WebServerPort, "/user_edit.aspx?id=" + anna));
                Assert.Equal("OK", NnUpdate(cfg, "groupuser", "userid", new Guid(anna), "groupid", group.ToString()));
                // The link written by nnupdate shows up in RM.Rn.Group2User right after the call.
                Assert.True(RM.Rn.Group2User.Contains(group, new Guid(anna)));
            });
        }

        [Fact]
        public void D20_A_Right_Taken_From_A_Group_Leaves_Menu_And_Grid()
        {
            UiThread.Run(() =>
            {
                ConfigProject cfg = Start();
                Guid docid = FileDocument(cfg, "Eingangsrechnungen", "Stadtwerke");
                Guid me = Visitor();
                Guid folder = Folder("Eingangsrechnungen");
                // Setting userights to 1 restricts the folder, so its documents show only with the
                // matching cat_view_ right.
                Save(cfg, "cat", folder.ToString(), new { userights = 1 });
                Guid group = new Guid((string)Save(cfg, "group", "", new { name = "Buchhaltung" })["data2"]["groupid"]);
                NnUpdate(cfg, "groupuser", "userid", me, "groupid", group.ToString());

                // seesFolders looks for the folder page link in the main menu. seesDocument looks
                // for the filed document in the folder's grid.
                Func<bool> seesFolders = () => Get(cfg.WebServerPort, "/index.aspx").Contains("/kategorien.aspx");
                Func<bool> seesDocument = () => Service(cfg, "cmd", "get_grid_docs", "catid", folder.ToString())["griddata"].Any(r => (Guid)r["docid"] == docid);
                // Grants both the general right cat and the view right of this folder.
                NnUpdate(cfg, "groupright", "groupid", group, "rightkey", "cat", "cat_view_" + folder);
                Assert.True(seesFolders());
                Assert.True(seesDocument());

                // The list now holds only partner, so both the menu link and the document
                // disappear.
                NnUpdate(cfg, "groupright", "groupid", group, "rightkey", "partner");
                Assert.False(seesFolders());
                Assert.False(seesDocument());

                // a deleted group's grants give its members no rights
                NnUpdate(cfg, "groupright", "groupid", group, "rightkey", "cat");
                // A second group is made first. As D24 notes, once any group exists nobody is
                // admin by default, so deleting Buchhaltung cannot hand the visitor every right
                // back.
                Save(cfg, "group", "", new { name = "Empfang" });
                Assert.True(seesFolders());
                Assert.Equal("OK", (string)Service(cfg, "cmd", "delete", "table", "group", "rcid", group.ToString())["rescode"]);
                Assert.False(seesFolders());
            });
        }

        [Fact]
        public void D22_Integrity_Check_Finds_A_Removed_File_And_Repairs_The_History()
        {
            UiThread.Run(() =>
            {
                ConfigProject cfg = Start();
                FileDocument(cfg, "Korrespondenz", "Finanzamt");
                string history = Path.Combine(cfg.DoksDir, "Korrespondenz", "2026", "20260305-Finanzamt-Strom-history.pdf");
                WaitForFile(history);
                File.Delete(history);

                Post(cfg, "/info.aspx", "PageAction", "Action_Integ_Start");
                string result = "";
                // Polls up to 100 times, 50 ms apart (about five seconds), until the page reports
                // that the check has started.
                for (int i = 0; i < 100 && !result.Contains("Prüfung gestartet"); i++, Thread.Sleep(50))
                    result = Post(cfg, "/info.aspx", "PageAction", "Action_Integ");
                Assert.Contains("History nicht gefunden", result);
                // The id of the damaged document is cut from the HTML-escaped script call of the
                // repair link in the result page.
                string id = Regex.Match(result, "Action_Integ_CreateHistory&#39;, &#39;([0-9a-f-]+)").Groups[1].Value;

                Assert.Contains("Resolved", Post(cfg, "/info.aspx", "PageAction", "Action_Integ_CreateHistory", "PageActionParameter", id));
                WaitForFile(history);

                // a run that fails (the documents folder is gone) does not block the next one
                Rn.cfgProj.DoksDir = Path.Combine(cfg.DoksDir, "fehlt");
                // Start must throw on the missing folder, yet Running must be false afterwards, so
                // a later run is not blocked.
                Assert.ThrowsAny<Exception>(() => new Zenriren.Project.DokWeb.CheckInteg().Start());
                Assert.False(Zenriren.Project.DokWeb.CheckInteg.Running);
            });
        }

        [Fact]
        public void D24_Developer_Test_Pages()
        {
            UiThread.Run(() =>
            {
                ConfigProject cfg = Start();
                string[] testDbs = { "C:\\UserSharedProjects\\SampleClient\\1611-MocTest\\_Db-MocTest.db" };   // the pages' and the grid service's file
                try
                {
                    foreach (string file in testDbs)
                    {
                        // Each file gets a protokoll table with one row, which the developer pages
                        // and get_prot_grid read back.
                        ConfigFrDb config = FrDbmsManager.Rn.Get_ConfigNew(FrDbTypeEnum.Sqlite);
                        config.Database = file;
                        FrDb db = config.Create_FrDb();
                        db.Exe_NonQuery(new FrParaStatement("create table protokoll (protokollid varchar(36) primary key, username nvarchar(100), lastip nvarchar(50), counter bigint, datum datetime, lastdatum datetime)"));
                        db.Exe_NonQuery(new FrParaStatement("insert into protokoll values ('p1', 'anna', '10.0.0.5', 3, '2026-12-01 08:00:00', '2026-12-12 17:30:00')"));
                    }

                    Assert.Contains("TestButton()", Get(cfg.WebServerPort, "/seite1.aspx"));
                    // test_cmd echoes the sent value inside a fixed German sentence.
                    Assert.Equal("Gesendete Value ist: Anna Berg", (string)Service(cfg, "cmd", "test_cmd", "val", "Anna Berg")["data"]);
                    Assert.Contains("&#39;anna&#39;", Get(cfg.WebServerPort, "/seite_prot.aspx"));
                    Assert.Contains("/_scripts/seite_prot2.js", Get(cfg.WebServerPort, "/seite_prot2.aspx"));
                    Assert.Equal("10.0.0.5", (string)Service(cfg, "cmd", "get_prot_grid")["griddata"].Single()["lastip"]);
                    // without the right "user" (a group exists, so nobody is admin by default)
                    Save(cfg, "group", "", new { name = "Empfang" });
                    // With a group present, the visitor lacks the right user: the page leaves out
                    // the row and the service answers AUTH.
                    Assert.DoesNotContain("anna", Get(cfg.WebServerPort, "/seite_prot.aspx"));
                    Assert.Equal("AUTH", (string)Service(cfg, "cmd", "get_prot_grid")["rescode"]);
                    Assert.Contains("test/index.aspx", Get(cfg.WebServerPort, "/test.aspx"));
                    Assert.Contains("test__index_aspx", Get(cfg.WebServerPort, "/test/index.aspx"));
                }
                finally
                {
                    // Runs even when an assertion fails, so the next run can create the table in a
                    // fresh file again.
                    foreach (string file in testDbs) File.Delete(file);
                }
            });
        }
    }
}
