namespace Zenriren.Web.JqxGrid {
  using System.Collections.Generic;

  /// <summary>
  /// Grid options in jqxGrid's naming. The on* properties hold script text for the event handlers.
  /// </summary>
  public class jqxGridConfig {
    public string onCellselect { get; set; }
    public string onCellvaluechanged { get; set; }
    public string onCellbeginedit { get; set; }
    public string onCellendedit { get; set; }
    public string onColumnclick { get; set; }
    public string onRowselect { get; set; }

    public List<jqxDatafield> datafields { get; set; }

    public List<jqxColumn> columns { get; set; }
    public List<jqxGroup> groups { get; set; }
    public string width { get; set; }
    public string height { get; set; }
    public int columnsheight { get; set; }
    public bool columnsresize { get; set; }
    public bool filterable { get; set; }
    public bool showfilterrow { get; set; }
    public bool enabletooltips { get; set; }
    public bool sortable { get; set; }
    public string sortcolumn { get; set; }
    public string sortdirection { get; set; }//asc
    public eEditmode editmode { get; set; }
    public bool editable { get; set; }
    public string theme { get; set; }
    public eSelectionmode selectionmode { get; set; }

    /// <summary>
    /// Member names match jqxGrid's selectionmode values, so they must not be renamed.
    /// </summary>
    public enum eSelectionmode { none, singlerow, multiplerows, multiplerowsextended, singlecell, multiplecells, multiplecellsextended, multiplecellsadvanced, checkbox }
    public enum eEditmode {
      /// <summary>
      /// selects the cell only. Editing of the selected cell can be done by clicking/dblclick on it.
      /// </summary>
      click,
      /// <summary>
      /// Selects the cell only. Editing has to be done by pressing the F2 key.
      /// </summary>
      selectedcell,
      /// <summary>
      /// Selects the whole row.If editing mode is selectedrow, then interacting with a widget is possible by dblclick event only.
      /// </summary>
      selectedrow,
      /// <summary>
      /// Selects the cell, but edites by dblclick
      /// </summary>
      dblclick,
      /// <summary>
      /// widget has to be "open" implementation
      /// </summary>
      programmatic
    }

    /// <summary>
    /// Lists start empty, so the Add helpers' null checks matter only if a caller sets a list to
    /// null.
    /// </summary>
    public jqxGridConfig() {
      datafields = new List<jqxDatafield>();
      columns = new List<jqxColumn>();
      editable = false;
      columnsheight = 28;
      columnsresize = false;
    }

  }
}
