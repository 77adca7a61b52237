/*
 * Builds an HTML form as a table whose cells come in description/input pairs, one pair per field.
 * Columns counts cells per row and colcounter counts every cell added so far; AddFieldCells fills
 * ActualRow and adds it to the table whenever colcounter reaches a multiple of Columns. Full-row
 * fields and sub-lines first call CloseOpenRows, which pads a half-filled row with blank cells,
 * and Get does the same before rendering. The nested Field class turns one value into input markup
 * according to its Typ.
 */
namespace Zenriren.Web {
  using global::Zenriren.Basic;
  using LogManager = log4net.LogManager;

  public class HtmlForm {
    #region Public Const
    /// <summary>
    /// Field.Get puts this string in place of a non-empty password value, so the real password is
    /// not written into the page.
    /// </summary>
    public static string NoChangePasswordString = "#emptypass#~";
    #endregion

    #region Members

    protected bool DoLog = true;
    /// <summary>
    /// Cells per row, two per field. The columns property exposes fields per row: setting columns
    /// to 3 makes Columns 6, and the default of 2 means one field per row.
    /// </summary>
    protected int Columns = 2;
    public int columns { get { return Columns / 2; } set { Columns = value * 2; } }

    #endregion

    #region Properties

    public HtmlTable FormTable { get; set; }
    /// <summary>
    /// Running total of cells across all rows, never reset. Only its remainder modulo Columns
    /// matters for where the current row ends.
    /// </summary>
    private int colcounter;
    private string InvisibleImg = "../_images/invisible.gif";

    /// <summary>
    /// Row being filled. It starts null and is created on first use by AddFieldCells, CloseOpenRows
    /// or AddField_SubLine.
    /// </summary>
    public HtmlTable.Row ActualRow { get; set; }

    #endregion

    #region Main Webform

    public HtmlForm() {
      InitClear();
    }

    protected void InitClear() {
      FormTable = new HtmlTable();
      FormTable.Class = "WebForm";
    }

    public Field NewField(string descr, string name, string value, Field.Typ fieldtype) {
      return new Field(descr, name, value, fieldtype);
    }

    public Field NewField(string descr, string name, string value, bool _checked) {
      return new Field(descr, name, value, _checked);
    }

    public Field NewField(string descr, string name, string value, System.Collections.ArrayList selectoptions) {
      return new Field(descr, name, value, selectoptions);
    }

    public Field NewField(string name, string value) {
      return new Field(name, value);
    }

    /// <summary>
    /// Hidden fields go straight into the table content, without cells and without touching
    /// colcounter. Empty fields take up both cells of a pair with blank content. All other fields
    /// get a "Descr:" cell and an input cell, and the input class gains " inputc" plus columns (for
    /// example "inputc2" for two fields per row) before Get renders it.
    /// </summary>
    public void AddField(Field field) {
      if (field.FieldType == Field.Typ.hidden) {
        FormTable.Content.Append(field.Get());
        return;
      }

      if (field.FieldType == Field.Typ.empty) {
        var cellx = new HtmlTable.Cell();
        AddFieldCells(new HtmlTable.Cell[] { cellx, cellx });
        return;
      }

      var cell1 = FormTable.NewCell(field.Descr + ":");
      HtmlTag inputtag = field.InputTag;
      inputtag.Class = inputtag.Class + " inputc" + columns;
      HtmlTable.Cell cell2 = FormTable.NewCell(field.Get());
      AddFieldCells(new HtmlTable.Cell[] { cell1, cell2 });
    }



    /// <summary>
    /// Closing the open row first makes the field start on a fresh row. A non-empty description
    /// gets its own row spanning all Columns. The input then gets the next row, also spanning all
    /// Columns, with the class inputc1.
    /// </summary>
    public void AddField_FullRow(Field field) {
      CloseOpenRows();

      if (field.FieldType == Field.Typ.hidden) {
        FormTable.Content.Append(field.Get());
        return;
      }

      if (field.Descr.Length > 0) {
        HtmlTable.Cell celldescr = FormTable.NewCell(field.Descr + ":");
        celldescr.colspan = Columns.ToString();
        ActualRow.Add(celldescr);
        FormTable.AddRow(ActualRow);
        ActualRow = FormTable.NewRow();
      }

      field.InputTag.Class += " inputc1";
      HtmlTable.Cell cell2 = FormTable.NewCell(field.Get());
      cell2.colspan = Columns.ToString();
      ActualRow.Add(cell2);
      FormTable.AddRow(ActualRow);
      ActualRow = FormTable.NewRow();
      // Adding a whole row's worth of cells keeps colcounter % Columns unchanged, so later
      // AddField pairs still line up.
      colcounter += Columns;
    }
    /// <summary>
    /// Adds a separator row spanning all Columns with the class sublinehr or subline. Empty text
    /// gets a spacer image so the cell keeps some height. With WithLine, a second row holding only
    /// a spacer image follows.
    /// </summary>
    public void AddField_SubLine(string Subline, bool WithLine) {
      if (ActualRow == null) { ActualRow = FormTable.NewRow(); }
      CloseOpenRows();

      var cell2 = FormTable.NewCell(Subline);
      cell2.Class = WithLine ? "sublinehr" : "subline";
      if (Subline.Length == 0) { cell2.Content.Append("<img src='" + InvisibleImg + "' heigth=3 width=1>"); }
      cell2.colspan = Columns.ToString();
      ActualRow.Add(cell2);
      FormTable.AddRow(ActualRow);
      ActualRow = FormTable.NewRow();

      if (WithLine) {
        var cell3 = new HtmlTable.Cell("<img src='" + InvisibleImg + "' heigth=3 width=1>");
        cell3.colspan = (Columns * 2).ToString();
        ActualRow.Add(cell3);
        FormTable.AddRow(ActualRow);
        ActualRow = FormTable.NewRow();
      }

      colcounter += Columns;
    }
    /// <summary>
    /// Every cell raises colcounter by one, and the row is added only after the whole batch, if the
    /// total is then a multiple of Columns. Example with Columns 4: the first field brings
    /// colcounter to 2 and the row stays open; the second brings it to 4 and the row is added.
    /// </summary>
    public void AddFieldCells(HtmlTable.Cell[] cells) {
      if (ActualRow == null) { ActualRow = FormTable.NewRow(); }
      foreach (var _cell in cells) {
        ActualRow.Add(_cell);
        colcounter++;
      }
      if ((colcounter % Columns) == 0) {
        FormTable.AddRow(ActualRow);
        ActualRow = FormTable.NewRow();
      }
    }

    /// <summary>
    /// An empty row, with neither content nor child tags, is left open and nothing is added.
    /// Otherwise the missing cells are filled with blank ones. With Columns 4 and colcounter 6 the
    /// remainder is 2, so two blanks are added, colcounter becomes 8 and the row is added to the
    /// table.
    /// </summary>
    public void CloseOpenRows() {
      if (ActualRow == null) { ActualRow = FormTable.NewRow(); }
      if (ActualRow.Content.Length == 0 && (ActualRow.SubHtmlTags == null || ActualRow.SubHtmlTags.Count == 0)) { return; }

      var rest = colcounter % Columns;

      if (rest > 0) {
        for (int i = 0; i < Columns - rest; i++) {
          var cellx = FormTable.NewCell("");
          ActualRow.Add(cellx);
          colcounter++;
        }
      }
      FormTable.AddRow(ActualRow);
      ActualRow = FormTable.NewRow();
    }



    /// <summary>
    /// Closing first makes a half-filled last row appear in the output.
    /// </summary>
    public string Get() {
      CloseOpenRows();
      return FormTable.Get();
    }

    #endregion

    #region Class Field

    public class Field {
      #region Boolian

      private bool dolog;
      public string Descr { get; set; }
      private Typ _fieldType { get; set; }
      /// <summary>
      /// Setting the type also creates InputTag if needed and sets its tag name and type attribute,
      /// which is why every constructor assigns FieldType before touching InputTag. text_readonly
      /// becomes a hidden input; Get adds the visible box.
      /// </summary>
      public Typ FieldType {
        get { return _fieldType; }
        set {
          _fieldType = value;
          if (InputTag == null) { InputTag = new HtmlTag(); }
          switch (value) {
            case Typ.checkbox_boolean:
              InputTag.tagName = "input";
              InputTag.type = "checkbox";
              break;
            case Typ.checkbox_value:
              InputTag.tagName = "input";
              InputTag.type = "checkbox";
              break;
            case Typ.content_in_value:
              InputTag.tagName = "span";
              break;
            case Typ.empty:
              InputTag.tagName = "span";
              break;
            case Typ.hidden:
              InputTag.tagName = "input";
              InputTag.type = "hidden";
              break;
            case Typ.password:
              InputTag.tagName = "input";
              InputTag.type = "password";
              break;
            case Typ.select:
              InputTag.tagName = "select";
              break;
            case Typ.text:
              InputTag.tagName = "input";
              InputTag.type = "text";
              break;
            case Typ.text_readonly:
              InputTag.tagName = "input";
              InputTag.type = "hidden";
              break;
            case Typ.textarea:
              InputTag.tagName = "textarea";
              break;
            case Typ.yesno:
              InputTag.tagName = "input";
              InputTag.type = "radio";
              break;
          }
        }
      }
      public HtmlTag InputTag { get; set; }
      public bool ReadOnly { get; set; }
      /// <summary>
      /// Key/label pairs as DictionaryEntry items. The read-only render uses them to show the label
      /// for the current key.
      /// </summary>
      private System.Collections.ArrayList SelectOptions { get; set; }

      public enum Typ {
        text = 0,
        password = 1,
        select = 2,
        yesno = 3,
        textarea = 4,
        hidden = 5,
        empty = 6,
        text_readonly = 7,
        content_in_value = 8,
        checkbox_value = 9,
        checkbox_boolean = 10
      }

      #endregion

      #region Constructors
      public Field(string descr, string id, string name, string value, Typ fieldtype) {
        Descr = descr;
        FieldType = fieldtype;
        InputTag.Value = value;
        InputTag.name = name;
        InputTag.id = id;
        Init();
      }
      public Field(string descr, string name, string value, Typ fieldtype) {
        Descr = descr;
        FieldType = fieldtype;
        InputTag.Value = value;
        InputTag.name = name;
        Init();
      }
      public Field(string descr, string name, string value, bool _checked) {
        Descr = descr;
        FieldType = Typ.checkbox_value;
        InputTag.Value = value;
        InputTag.name = name;
        InputTag.Checked = _checked;
        Init();
      }

      public Field(string descr, string name, string value, System.Collections.ArrayList selectoptions) {
        Descr = descr;
        FieldType = Typ.select;
        InputTag.Value = value;
        InputTag.name = name;
        SelectOptions = selectoptions;
        InputTag.AddOption(selectoptions, value);
        Init();
      }

      public Field(string descr, string name, string value, KeyValueList keyValueList) {
        Descr = descr;
        FieldType = Typ.select;

        InputTag.Value = value;
        InputTag.name = name;
        var pars = new System.Collections.ArrayList();
        // Values are cast to string, so a non-string value throws InvalidCastException. The result
        // has the ArrayList form that the read-only lookup in Get expects.
        foreach (KeyValue kvi in keyValueList) { pars.Add(new System.Collections.DictionaryEntry(kvi.key, (string)kvi.value)); }
        SelectOptions = pars;
        InputTag.AddOption(keyValueList, value);

        Init();
      }



      public Field(string name, string value) {
        Descr = "";
        FieldType = Typ.hidden;
        InputTag.Value = value;
        InputTag.name = name;
        Init();
      }

      public Field() {
        Descr = "";
        FieldType = Typ.empty;
        Init();
      }

      public Field(string descr, string name, string value, Typ fieldtype, string cssclass) {
        Descr = descr;
        FieldType = fieldtype;
        InputTag.Value = value;
        InputTag.name = name;
        Init();
        // The class is set after Init because Init overwrites Class with WebForm.
        InputTag.Class = cssclass;
      }

      #endregion

      #region Methods
      public void Init() {
        if (InputTag == null) { InputTag = new HtmlTag(); }
        InputTag.Class = "WebForm";
        InputTag.id = InputTag.name;
      }

      /// <summary>
      /// An empty name yields a bold italic error text instead of an input. A ReadOnly field
      /// renders a visible text box with the readonly attribute, named "ReadOnly_" plus the name,
      /// followed by the original input as a hidden field. The value therefore still posts under
      /// the original name.
      /// </summary>
      public string Get() {
        var log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        string rv = "";
        if (InputTag.name == "") { return CtErr("Name darf nicht leer sein"); }
        InputTag.id = InputTag.name;
        if (ReadOnly) {
          if (dolog) { log.Debug("READ ONLY FIELD..."); }
          string value = (string)InputTag.Value;
          bool founded = false;
          if (FieldType == Typ.select && SelectOptions != null) {
            if (dolog) { log.Debug("ReadOnly Select ... searching value '" + InputTag.Value + "' in " + SelectOptions.Count + " Select Entries ..."); }
            // The last option whose key equals the value wins; with no match, the raw value is
            // shown. Example: options ("1","Red") and value "1" show "Red" while the hidden input
            // still carries "1".
            foreach (System.Collections.DictionaryEntry kvi in SelectOptions) { if ((string)kvi.Key == InputTag.Value) { value = (string)kvi.Value; founded = true; } }
            if (dolog) { log.Debug("Found: " + founded); }
          }
          HtmlTag inputtagx = new HtmlTag("input") { type = "text" };
          inputtagx.Attr("readonly", "readonly");
          inputtagx.Value = value;
          inputtagx.width = InputTag.width;
          inputtagx.name = "ReadOnly_" + InputTag.name;
          inputtagx.id = inputtagx.name;
          inputtagx.Class = InputTag.Class + "_readonly";

          FieldType = Typ.hidden;
          InputTag.ClearSubHtmlTag();
          rv = inputtagx.ToString() + InputTag.ToString();
          return rv;
        }

        // Eigner Content (Value) und Class (width etc.)
        if (FieldType == Typ.content_in_value || FieldType == Typ.textarea) {
          InputTag.Content.Append(InputTag.Value);
          InputTag.Attr_Delete("Value");
        }


        // spezialfunktionen
        else if (FieldType == Typ.password) {
          if (InputTag.Value.Length > 0) {
            InputTag.Value = NoChangePasswordString;
          }
        }
        else if (FieldType == Typ.text_readonly) {
          HtmlTag inputtagx = new HtmlTag("input") { type = "text" };
          inputtagx.Attr("readonly", "readonly");
          inputtagx.Value = InputTag.Value;
          inputtagx.width = InputTag.width;
          inputtagx.name = "ReadOnly_" + InputTag.name;
          inputtagx.id = inputtagx.name;
          inputtagx.Class = InputTag.Class + "_readonly";
          InputTag.Class = "";
          if (InputTag.Value == "") {
            rv = inputtagx.ToString() + InputTag.ToString();
          }
          else {
            rv = inputtagx.ToString() + InputTag.ToString();
          }
          return rv;
        }
        else if (FieldType == Typ.checkbox_boolean) {
          bool _bool = false;
          // "1", "True" and "true" count as checked; anything else counts as unchecked. The
          // checkbox is written twice with value 1 and the same name: first visible, with an
          // onchange calling Checkbox_Boolean_Flip, then hidden via display:none with the opposite
          // checked state.
          if (InputTag.Value == "1" || InputTag.Value == "True" || InputTag.Value == "true") { _bool = true; }
          InputTag.onchange = "Checkbox_Boolean_Flip('" + InputTag.name + "')";
          InputTag.Value = "1";
          if (_bool) { InputTag.Checked = true; }
          rv += InputTag.ToString();
          InputTag.Checked = !_bool;
          
          InputTag.style = "display:none;";
          rv += InputTag.ToString();
          return rv;
        }
        // RADIO REALISIERUNG
        else if (FieldType == Typ.yesno) {
          log.Debug("RADIO Yes/No: Value=" + InputTag.Value);
          // Renders the input twice as a Ja/Nein radio pair with the values 1 and 0; exactly one is
          // checked. The shared name makes them one group.
          bool _bool = false;
          if (InputTag.Value == "1" || InputTag.Value == "True" || InputTag.Value == "true") { _bool = true; }
          HtmlTable htmlTable = new HtmlTable(HtmlTable.RowType.InvisibleTable) { Class = "inv" };
          HtmlTable.Row row = htmlTable.NewRow();
          InputTag.Checked = _bool;
          InputTag.Value = "1";
          row.Add(InputTag.ToString());
          row.Add("Ja ");
          InputTag.Checked = !_bool;
          InputTag.Value = "0";
          // The second radio gets the id suffix _0 so the two ids differ.
          InputTag.id = InputTag.name + "_0";
          row.Add(InputTag.ToString());
          row.Add("Nein ");
          htmlTable.AddRow(row);

          rv = htmlTable.Get();
          return rv;
        }

        rv += InputTag.ToString();
        return rv;
      }

      private string CtErr(string tx) {
        return "<b><i>" + tx + "</i></b>";
      }
      #endregion
    }


    #endregion





  }
}
