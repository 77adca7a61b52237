/*
 * Drives the document workflow from end to end against the HTTP server that Start configures.
 * Requests are posted as the page scripts post them, and the tests check the JSON answers, the
 * archived files, the database rows and the rendered pages. Post sends a form, Service posts to
 * the web service and parses its JSON, and Rc escapes a record for the "rc" field. FileDocument is
 * the common setup: it writes a PDF into the inbox, waits until the grid lists it and files it
 * with a fixed date, number and name, so the tests can predict archive paths. Several tests add a
 * group or restrict a folder or step, then check that rights are enforced.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using Zenriren.FrData;
using Zenriren.Project;

namespace DokMan.Tests
{
    /// <summary>
    /// The documents jobs through HTTP, as the pages' scripts call the server: inbox, filing,
    /// grid, filter, preview, editing, steps, notes and history.
    /// </summary>
    public partial class DokManTests
    {
        /// <summary>
        /// These minimal PDF header bytes are used both as the uploaded content and as the expected
        /// content of every preview and archived file, compared byte for byte.
        /// </summary>
        static readonly byte[] PdfBytes = Encoding.ASCII.GetBytes("%PDF-1.4\n%test\n");

        static string Post(ConfigProject cfg, string path, params string[] namesAndValues)
        {
            var form = new NameValueCollection();
            // The arguments come in pairs (name, value, name, value), so the array must have an
            // even length.
            for (int i = 0; i < namesAndValues.Length; i += 2) form.Add(namesAndValues[i], namesAndValues[i + 1]);
            using (var client = new WebClient())
            {
                // UploadValues sends a url-encoded form POST. A response with an error status
                // makes WebClient throw a WebException, which fails the test.
                return Encoding.UTF8.GetString(client.UploadValues("http://127.0.0.1:" + cfg.WebServerPort + path, form));
            }
        }

        static JObject Service(ConfigProject cfg, params string[] namesAndValues)
        {
            // Every command goes to the same web service URL. The answer is expected to be a JSON
            // object; the tests read "rescode", "message" and "data" from it.
            return JObject.Parse(Post(cfg, "/webservice.aspx", namesAndValues));
        }

        /// <summary>
        /// The record of the details form as the page sends it: URI-escaped JSON.
        /// </summary>
        static string Rc(object record)
        {
            // The anonymous object's property names become the JSON keys. Escaping turns
            // characters such as braces and quotes into %XX codes, so the JSON survives as a form
            // value.
            return Uri.EscapeDataString(JObject.FromObject(record).ToString());
        }

        static Guid Folder(string name)
        {
            // The folder id is read from the cached folder row found by name.
            return DB.Rn.cat.CacheGet(name).Get<Guid>("catid");
        }

        static Guid Step(string name)
        {
            // The step id is read from the first cached step row whose "name" matches.
            return DB.Rn.step.cache.Get_ByFldValFirst("name", name).Get<Guid>("stepid");
        }

        static JToken InboxRow(ConfigProject cfg, string fileName)
        {
            // Polls up to 100 times with a 50 ms pause after each miss, about 5 s in all, because
            // a file just written into the inbox directory may not be listed yet. It gives null if
            // the file never shows up.
            for (int i = 0; i < 100; i++, Thread.Sleep(50))
            {
                // The grid of the inbox folder lists the files waiting there, each with "filename"
                // and the "inboxhash" used to address it.
                var rows = Service(cfg, "cmd", "get_grid_docs", "catid", DB.Rn.cat.InboxCatId.ToString())["griddata"];
                var row = rows.FirstOrDefault(r => (string)r["filename"] == fileName);
                if (row != null) return row;
            }
            return null;
        }

        /// <summary>
        /// Puts a PDF into the inbox and files it ("Aufnehmen") into the folder; gives the new
        /// document's id.
        /// </summary>
        static Guid FileDocument(ConfigProject cfg, string folder, string partner)
        {
            // The name is always "scan.pdf". A second filing in the same test works because the
            // first filing has already moved the file out of the inbox.
            File.WriteAllBytes(Path.Combine(cfg.InboxDir, "scan.pdf"), PdfBytes);
            // The date "05.03.2026" is day.month.year. It yields the 5 March 2026 checked in D9
            // and the "20260305" prefix of the archive names.
            var answer = Service(cfg, "cmd", "doc_new", "hash", (string)InboxRow(cfg, "scan.pdf")["inboxhash"], "partnername", partner,
                "rc", Rc(new { docdate = "05.03.2026 00:00", docnr = "RE-1", catid = Folder(folder), name = "Strom" }));
            // The service's message becomes the assertion text, so a failed filing shows why.
            Assert.True("OK" == (string)answer["rescode"], (string)answer["message"]);
            return (Guid)answer["data"];
        }

        static List<string> OpenSteps(Guid docid)
        {
            // Each open-step row is mapped through its stepid to the step's name, so the tests can
            // compare readable lists.
            return DB.Rn.openstep.Get_ByDocid(docid).Select(o => DB.Rn.step.CacheGet(o.Get<Guid>("stepid")).Get<string>("name")).ToList();
        }

        static void WaitForFile(string path)
        {
            // Waits up to 600 × 50 ms, about 30 s, for files written in the background, such as
            // the history PDF.
            for (int i = 0; i < 600 && !File.Exists(path); i++) Thread.Sleep(50);
            Assert.True(File.Exists(path), path);
        }

        [Fact]
        public void D8_Inbox_Lists_Previews_Uploads_And_Deletes_Pdfs()
        {
            UiThread.Run(() =>
            {
                ConfigProject cfg = Start();
                File.WriteAllBytes(Path.Combine(cfg.InboxDir, "brief.pdf"), PdfBytes);
                string hash = (string)InboxRow(cfg, "brief.pdf")["inboxhash"];
                using (var client = new WebClient())
                {
                    // Preview by inbox hash returns the inbox file's bytes unchanged.
                    Assert.Equal(PdfBytes, client.DownloadData("http://127.0.0.1:" + cfg.WebServerPort + "/docpreview.aspx?hash=" + hash));

                    string upload = Path.Combine(TestDir.Create(), "neu.pdf");
                    File.WriteAllBytes(upload, PdfBytes);
                    // UploadFile sends a multipart POST. The file must arrive in the inbox under
                    // its own name, and the answer's "data" must equal the hash the grid shows for
                    // it.
                    var answer = JObject.Parse(Encoding.UTF8.GetString(client.UploadFile("http://127.0.0.1:" + cfg.WebServerPort + "/webservice_upload.aspx", upload)));
                    Assert.Equal(PdfBytes, File.ReadAllBytes(Path.Combine(cfg.InboxDir, "neu.pdf")));
                    Assert.Equal((string)answer["data"], (string)InboxRow(cfg, "neu.pdf")["inboxhash"]);
                    // without the right "inbox" (a group exists, so nobody is admin by default)
                    Save(cfg, "group", "", new { name = "Empfang" });
                    Assert.NotEqual(PdfBytes, client.DownloadData("http://127.0.0.1:" + cfg.WebServerPort + "/docpreview.aspx?hash=" + (string)answer["data"]));
                }

                // Deleting by hash must remove the file itself from the inbox directory.
                Assert.Equal("OK", (string)Service(cfg, "cmd", "get_inboxdelete", "hash", hash)["rescode"]);
                Assert.False(File.Exists(Path.Combine(cfg.InboxDir, "brief.pdf")));
                Assert.Contains("acceptedFiles = 'application/pdf,.pdf'", Get(cfg.WebServerPort, "/_scripts/docdetails.js"));   // the drop zone takes PDFs only
            });
        }

        [Fact]
        public void D9_Filing_Moves_The_File_By_The_Folder_Pattern_With_Partner_History_And_Steps()
        {
            UiThread.Run(() =>
            {
                ConfigProject cfg = Start();
                Guid docid = FileDocument(cfg, "Eingangsrechnungen", "Neue Firma");

                // The expected path is folder, year and then date, partner, number and name joined
                // by hyphens. The blank in "Neue Firma" becomes a hyphen as well: "Neue-Firma".
                string archived = Path.Combine(cfg.DoksDir, "Eingangsrechnungen", "2026", "20260305-Neue-Firma-RE-1-Strom.pdf");
                Assert.Equal(PdfBytes, File.ReadAllBytes(archived));
                Assert.False(File.Exists(Path.Combine(cfg.InboxDir, "scan.pdf")));
                FrRow doc = DB.Rn.doc.Get_Key(docid);
                Assert.Equal(DB.Rn.partner.CacheGet("Neue Firma").Get<Guid>("partnerid"), doc.Get<Guid>("partnerid"));
                Assert.Equal(new DateTime(2026, 3, 5), doc.Get<DateTime>("docdate"));
                // Filing writes exactly one history entry.
                Assert.Equal("Dokument aufgenommen in: Eingangsrechnungen", DB.Rn.doclog.Get_History(docid).Single().Get<string>("stepanswer"));
                Assert.Equal(new[] { "Rechnung sachlich geprüft" }, OpenSteps(docid));
                // The history PDF sits next to the document with "-history" added to its name. It
                // appears later than the filing answer, so the test waits for it.
                WaitForFile(Path.ChangeExtension(archived, null) + "-history.pdf");
            });
        }

        [Fact]
        public void D10_Documents_Page_Grid_By_Folder_Open_Steps_And_Search()
        {
            UiThread.Run(() =>
            {
                ConfigProject cfg = Start();
                Guid docid = FileDocument(cfg, "Eingangsrechnungen", "Stadtwerke");
                string page = Get(cfg.WebServerPort, "/index.aspx");
                Assert.Contains("/_scripts/index.js", page);
                Assert.Contains("id='jqxgrid1'", page);
                Assert.Contains("$('#id').val(), hash = $('#hash').val()", Get(cfg.WebServerPort, "/_scripts/index.js"));   // Historie/Dokument without a selected row

                // Counts how many grid rows carry this document's id for the given folder,
                // open-step and search values. An id appearing at most once makes the result 0 or
                // 1.
                Func<string, string, string, int> count = (catid, openstep, suche) => Service(cfg, "cmd", "get_grid_docs",
                    "catid", catid, "openstep", openstep, "suche", suche)["griddata"].Count(r => (Guid)r["docid"] == docid);
                string inFolder = Folder("Eingangsrechnungen").ToString();
                // In its folder the document is listed with openstep "1" and not with "3". In
                // another folder it is not listed at all.
                Assert.Equal(1, count(inFolder, "1", ""));
                Assert.Equal(0, count(inFolder, "3", ""));
                Assert.Equal(0, count(Folder("Korrespondenz").ToString(), "0", ""));
                // Guid.Empty as the folder, with a search text, searches across folders:
                // "Stadtwerke" finds the document and "Gaswerk" does not.
                Assert.Equal(1, count(Guid.Empty.ToString(), "0", "Stadtwerke"));
                Assert.Equal(0, count(Guid.Empty.ToString(), "0", "Gaswerk"));
                // A random user id gets the licence message in place of system information.
                Assert.Equal("Keine gültige Lizenz vorhanden.", (string)Service(cfg, "cmd", "get_sysinfo", "userid", Guid.NewGuid().ToString())["message"]);
                Assert.Equal("WRONGPARA", (string)Service(cfg, "cmd", "get_AuthUserId")["rescode"]);   // a property, no command
            });
        }

        [Fact]
        public void D11_Extended_Filter_Shows_The_Filter_And_Finds_By_Partner()
        {
            UiThread.Run(() =>
            {
                ConfigProject cfg = Start();
                Guid docid = FileDocument(cfg, "Korrespondenz", "Finanzamt");
                Guid finanzamt = DB.Rn.partner.CacheGet("Finanzamt").Get<Guid>("partnerid");
                // The filter travels as URI-escaped JSON in the query string. The page must show
                // that partner as the selected option and the search field filled with "Strom".
                string page = Get(cfg.WebServerPort, "/docfilter.aspx?filter=" + Uri.EscapeDataString("{\"partnerid\":\"" + finanzamt + "\",\"suche\":\"Strom\"}"));
                Assert.Contains("<Option Value=\"" + finanzamt + "\" selected >Finanzamt</Option>", page);
                Assert.Contains("id=\"actFilter_suche\" name=\"actFilter_suche\" onchange=\"docfilter_FilterSet(this)\" Value=\"Strom\"", page);

                // A partner filter alone returns this one document; another partner's filter
                // returns nothing.
                Assert.Equal(docid, (Guid)Service(cfg, "cmd", "get_grid_docs", "partnerid", finanzamt.ToString())["griddata"].Single()["docid"]);
                Assert.Empty(Service(cfg, "cmd", "get_grid_docs", "partnerid", DB.Rn.partner.CacheGet("Stadtwerke").Get<Guid>("partnerid").ToString())["griddata"]);

                // The document date is 05.03.2026, so a range ending on that day still contains
                // it; the end of the range counts as included.
                Assert.Single(Service(cfg, "cmd", "get_grid_docs", "datevon", "01.03.2026", "datebis", "05.03.2026")["griddata"]);
                Assert.Empty(Service(cfg, "cmd", "get_grid_docs", "datevon", "01.11.2026", "datebis", "30.11.2026")["griddata"]);
                Assert.Contains("id=\"actFilter_suche\" name=\"actFilter_suche\" onchange=\"docfilter_FilterSet(this)\" Value=\"\"", Get(cfg.WebServerPort, "/docfilter.aspx"));   // "Filter löschen"
            });
        }

        [Fact]
        public void D12_Preview_Of_An_Archived_Document()
        {
            UiThread.Run(() =>
            {
                ConfigProject cfg = Start();
                Guid docid = FileDocument(cfg, "Verträge", "Musterfirma GmbH");
                using (var client = new WebClient())
                {
                    // Preview by document id returns the archived bytes with a PDF content type.
                    Assert.Equal(PdfBytes, client.DownloadData("http://127.0.0.1:" + cfg.WebServerPort + "/docpreview.aspx?id=" + docid));
                    Assert.StartsWith("application/pdf", client.ResponseHeaders["Content-Type"]);
                    // a restricted folder, without its view right
                    Save(cfg, "cat", Folder("Verträge").ToString(), new { userights = 1 });
                    Save(cfg, "group", "", new { name = "Empfang" });
                    Assert.NotEqual(PdfBytes, client.DownloadData("http://127.0.0.1:" + cfg.WebServerPort + "/docpreview.aspx?id=" + docid));
                }
            });
        }

        [Fact]
        public void D13_Editing_Moves_And_Renames_The_File_By_The_New_Folder()
        {
            UiThread.Run(() =>
            {
                ConfigProject cfg = Start();
                Guid docid = FileDocument(cfg, "Eingangsrechnungen", "Stadtwerke");
                // The record carries the docid, which marks this as an update. It changes the
                // folder, number and name, while the partner stays the same.
                var answer = Service(cfg, "cmd", "doc_upd", "partnername", "Stadtwerke",
                    "rc", Rc(new { docid, docdate = "05.03.2026 00:00", docnr = "V-7", catid = Folder("Verträge"), name = "Vertrag" }));
                Assert.True("OK" == (string)answer["rescode"], (string)answer["message"]);

                // The new folder's pattern places the file in a partner subfolder with no year or
                // number: Verträge/Stadtwerke/20260305-Vertrag.pdf. The old file must be gone.
                Assert.True(File.Exists(Path.Combine(cfg.DoksDir, "Verträge", "Stadtwerke", "20260305-Vertrag.pdf")));
                Assert.False(File.Exists(Path.Combine(cfg.DoksDir, "Eingangsrechnungen", "2026", "20260305-Stadtwerke-RE-1-Strom.pdf")));
                Assert.Equal("V-7", DB.Rn.doc.Get_Key(docid).Get<string>("docnr"));
                Assert.Equal("Dokument verschoben nach: Verträge", DB.Rn.doclog.Get_History(docid).Last().Get<string>("stepanswer"));
                // The open steps are now those of the new folder; the old folder's steps are gone.
                Assert.Equal(new[] { "Vertrag unterschrieben" }, OpenSteps(docid));
            });
        }

        [Fact]
        public void D14_Step_Answers_Open_The_Next_Step_Copy_The_File_And_End_The_Folder()
        {
            UiThread.Run(() =>
            {
                ConfigProject cfg = Start();
                Guid docid = FileDocument(cfg, "Eingangsrechnungen", "Stadtwerke");

                // All open steps are deleted directly in the database. The recalculation posted
                // next must rebuild them from the folder's steps.
                DB.Rn.Db.Exe_NonQuery(new FrParaStatement("delete from openstep"));
                string recalculated = Post(cfg, "/docdetails.aspx", "id", docid.ToString(), "PageAction", "Action_RecalcSteps");
                Assert.Equal(new[] { "Rechnung sachlich geprüft" }, OpenSteps(docid));
                Assert.Contains("<div id='steps' class='col s12 tab-content'><label>Rechnung sachlich geprüft</label>", recalculated);

                // a restricted step, without its right, is not answered
                Save(cfg, "step", Step("Rechnung sachlich geprüft").ToString(), new { userights = 1 });
                // Save returns the new group's row under "data2", and its id is kept so the group
                // can be deleted again.
                string group = (string)Save(cfg, "group", "", new { name = "Empfang" })["data2"]["groupid"];
                // Step answers are posted as fields named "step" followed by the step id; the
                // value "1" is the answer.
                Post(cfg, "/docdetails.aspx", "id", docid.ToString(), "PageAction", "Action_SaveSteps", "step" + Step("Rechnung sachlich geprüft"), "1");
                Assert.Equal(new[] { "Rechnung sachlich geprüft" }, OpenSteps(docid));
                // Deleting the group lifts the restriction, so the same post now takes effect.
                Service(cfg, "cmd", "delete", "table", "group", "rcid", group);

                Post(cfg, "/docdetails.aspx", "id", docid.ToString(), "PageAction", "Action_SaveSteps", "step" + Step("Rechnung sachlich geprüft"), "1");
                // Answering "1" closes the checked step and opens the next one, "Rechnung
                // bezahlt".
                Assert.Equal(new[] { "Rechnung bezahlt" }, OpenSteps(docid));

                // a copy step after the answer already given: saving it copies the open document
                var created = Service(cfg, "cmd", "createupdate", "table", "step", "rcid", "", "rc", Rc(new
                {
                    catid = Folder("Eingangsrechnungen"), name = "Kopie Buchhaltung", steptyp = 5, stepoptions = "Buchhaltung/{jahr}/{partner}-{belegnr}",
                    prestepid = Step("Rechnung sachlich geprüft"), prestepanswer = "1", state = 0, userights = 0
                }));
                Assert.True("OK" == (string)created["rescode"], (string)created["message"]);
                Assert.Equal(PdfBytes, File.ReadAllBytes(Path.Combine(cfg.DoksDir, "Buchhaltung", "2026", "Stadtwerke-RE-1.pdf")));

                // Answering the last step leaves no open step. The page then reports the document
                // as done, and the history ends with the folder's completion entry.
                string page = Post(cfg, "/docdetails.aspx", "id", docid.ToString(), "PageAction", "Action_SaveSteps", "step" + Step("Rechnung bezahlt"), "1");
                Assert.Empty(OpenSteps(docid));
                Assert.Contains("Dokument ist als Erledigt markiert.", page);
                Assert.Equal("Arbeitsschritte in Kategorie 'Eingangsrechnungen' beendet.", DB.Rn.doclog.Get_History(docid).Last().Get<string>("stepanswer"));
            });
        }

        [Fact]
        public void D15_Notes_Storno_History_Page_And_History_Pdf()
        {
            UiThread.Run(() =>
            {
                ConfigProject cfg = Start();
                Guid docid = FileDocument(cfg, "Korrespondenz", "Finanzamt");
                // The history PDF from the filing is awaited and then deleted. The WaitForFile at
                // the end can then succeed only if the file is written again after the notes.
                string history = Path.Combine(cfg.DoksDir, "Korrespondenz", "2026", "20260305-Finanzamt-Strom-history.pdf");
                WaitForFile(history);
                File.Delete(history);

                Post(cfg, "/docdetails.aspx", "id", docid.ToString(), "PageAction", "Action_SaveNotiz", "newnotiz", "Termin vereinbart");
                // The note just saved is the last history entry; its id is what the cancel action
                // expects.
                Guid note = DB.Rn.doclog.Get_History(docid).Last().Get<Guid>("doclogid");
                Post(cfg, "/docdetails.aspx", "id", docid.ToString(), "PageAction", "Action_Storno", "PageActionParameter", note.ToString());
                string details = Post(cfg, "/docdetails.aspx", "id", docid.ToString(), "PageAction", "Action_SaveNotiz", "newnotiz", "<b>Frist</b>");
                // Markup in a note is HTML-escaped on the page rather than rendered.
                Assert.Contains("&lt;b&gt;Frist&lt;/b&gt;", details);   // shown as text

                Assert.Equal(1, DB.Rn.doclog.Get_Key(note).Get<int>("storniert"));
                // an entry of another document is not cancelled from this one
                Guid other = DB.Rn.doclog.Get_History(FileDocument(cfg, "Verträge", "Stadtwerke")).Single().Get<Guid>("doclogid");
                Post(cfg, "/docdetails.aspx", "id", docid.ToString(), "PageAction", "Action_Storno", "PageActionParameter", other.ToString());
                // Cancelling through this document with the other document's entry must leave
                // "storniert" at 0.
                Assert.Equal(0, DB.Rn.doclog.Get_Key(other).Get<int>("storniert"));
                string page = Get(cfg.WebServerPort, "/dochistory.aspx?id=" + docid);
                Assert.True(page.Contains("Termin vereinbart"), page);
                Assert.Contains("Storniert", page);
                Assert.Contains("wurde storniert", page);
                WaitForFile(history);
                using (var client = new WebClient())
                using (var button = new System.Drawing.Bitmap(new MemoryStream(client.DownloadData("http://127.0.0.1:" + cfg.WebServerPort + "/_images/btn_ok_24.png"))))
                    Assert.Equal(255, button.GetPixel(12, 12).A);   // the note's save button can be seen
            });
        }
    }
}
