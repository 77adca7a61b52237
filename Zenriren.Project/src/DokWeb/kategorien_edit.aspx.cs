/*
 * Renders the edit form for a single folder record inside a subframe. The record is loaded once
 * per request: a new row when the id is Guid.Empty, otherwise the row with that key. Get_Edit
 * turns its fields into labelled controls laid out in a matrix. Start adds the edit scripts, the
 * headline and the footer buttons. Delete and step editing are offered only for an existing
 * record. Users without the "cat" right get an empty page.
 */
using Zenriren.Basic;
using Zenriren.FrData;
using Zenriren.Web;
using System;
using System.Reflection;
using log4net;

namespace Zenriren.Project.DokWeb
{
    public class kategorien_edit_aspx : PageSubframe
    {
        public kategorien_edit_aspx(HttpRequestWrapper req, HttpResponseWrapper resp)
            :
            base(req, resp)
        {
        }

        #region Page Events ============================================================================================
        public override void Page_Load()
        {
            Webpage_Init();
            ProcessPageParameter();
            Start();
        }

        void Webpage_Init()
        {
            // The id is read before any action runs, so the row getter and any action see the same
            // key.
            id = PvQv<Guid>("id");
        }

        bool ProcessPageParameter()
        {
            if (PageAction.StartsWith("Action_"))
            {
                try
                {
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.GetMethod(PageAction).Invoke(this, new object[0]);
                }
                catch (Exception) { }
                return true;
            }
            return false;
        }
        #endregion Events

        public Guid id
        {
            get;
            set;
        }

        FrRow _row
        {
            get;
            set;
        }

        /// <summary>
        /// The row is loaded on first access and kept for the rest of the request, so Start and
        /// Get_Edit share one row object. A new row gets its creation time set here. No other field
        /// is filled in.
        /// </summary>
        public FrRow row
        {
            get
            {
                if (_row == null)
                {
                    if (id == Guid.Empty)
                    {
                        _row = DB.Rn.cat.Tabstruc.New_Row();
                        _row["created"] = DateTime.Now;
                    }
                    else
                        _row = DB.Rn.cat.Get_Key(id);
                }
                return _row;
            }
            set
            {
                _row = value;
            }
        }

        public string Get_Edit()
        {
            StringAdd r = "";

            var m = new WcMatrix();

            // Column 0 gets a fixed width of 160.
            m.fixedColWidths[0] = 160;

            // Each GetControl call takes the next matrix row, so the fields appear top to bottom
            // in the order they are added, rows 0 to 3.
            int rowindex = 0;

            var dat = new WcData(this.row);
            dat.Add_HeadRecordData(this.headScripts);
            // The row's primary key is written as a hidden control ahead of the matrix.
            r += dat.GetRowPrimaryKeyHidden().Get();

            m.Add(rowindex++, 0, dat.GetControl("name", "Name"));
            m.Add(rowindex++, 0, dat.GetControl("path", "Pfad"));
            m.Add(rowindex++, 0, dat.GetControl("created", "Erstellt am", WcControlTyp.Text, true));
            m.Add(rowindex++, 0, dat.GetControl("userights", "Zugriff einschränken", WcControlTyp.CheckBox));

            // After the form come two fixed paragraphs: a preview path in the element with id
            // fnpreview, and an example path listing the available variables.
            return r + m.ToString()
                + "<h5>Vorschau-Pfad:</h5>"
                + "<p id='fnpreview'>\\ER-{jahr}\\{partner}\\{partner}-{monat}-{belegnr}-{zusatz}</p>"
                + "<h5>Beispiel-Pfad (mit verfügbaren Variablen):</h5>"
                + "<p>\\ER-{jahr}\\{partner}\\{partner}-{jahr}{monat}{tag}-{belegnr}-{zusatz}</p>";
        }





        public override void Start()
        {
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            if (!userRights.Allow("cat"))
            {
                return;
            }

            headScripts.AddJsFile("/_scripts/WcControl.js");
            headScripts.AddJsFile("/_scripts/kategorien_edit.js");

            StringAdd r = "";

            // For an existing record, reading the name here is what triggers the row load.
            if (id == Guid.Empty)
                headline.Text = "Neuen Ordner anlegen:";
            else
                headline.Text = row.Get<String>("name") + ":";

            r += Get_Edit();

            r += "<div class='MxFooterBtn'>";
            // A new record has nothing to delete and no steps yet, so those two buttons appear
            // only when an id is given.
            if (id != Guid.Empty)
                r += new WcButton("Löschen", "DeleteRecord()") { Class = "btn grey" }.Get();
            r += new WcButton("Speichern", "SaveRecord()").Get();

            if (id != Guid.Empty)
            {
                r += "<br>";
                r += new WcButton("Arbeitsschritte bearbeiten", "ShowSteps()").Get();
            }
            r += "</div>";

            r += "<div id='flashalertbox'></div>";

            this.content.Text += r;
        }


    }



}
