/*
 * A service response carrying a grid configuration, its rows as name/value dictionaries, and names
 * for the grid, entity, id field and callback target. AddDataFields and AddColumn append to the
 * configuration's lists, creating a list only if it is null.
 */
namespace Zenriren.Web.JqxGrid {
  using global::Zenriren.Basic;
  using System.Collections.Generic;

  public class JqxGridData : ServiceResponse {
    public jqxGridConfig gridconfig { get; set; }
    public List<Dictionary<string, object>> griddata { get; set; }
    public string gridname { get; set; }
    public string entityname { get; set; }
    public string entityidfield { get; set; }
    public string callbacktarget { get; set; }

    public JqxGridData() {
      gridconfig = new jqxGridConfig();
    }

    public void AddDataFields(params string[] flds) {
      if (gridconfig.datafields == null) { gridconfig.datafields = new List<jqxDatafield>(); }
      foreach (string f in flds) { gridconfig.datafields.Add(new jqxDatafield { name = f }); }
    }

    public void AddColumn(string _text, string _datafield, int _width) {
      if (gridconfig.columns == null) { gridconfig.columns = new List<jqxColumn>(); }
      gridconfig.columns.Add(new jqxColumn { text = _text, datafield = _datafield, width = _width });
    }

  }
}
