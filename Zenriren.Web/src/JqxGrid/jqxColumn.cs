/*
 * Describes one grid column: header text, bound data field, width, and its filter, editing,
 * pinning, grouping and rendering options. Each filter enum offers one value.
 */
namespace Zenriren.Web.JqxGrid {
  public class jqxColumn {
    public string text { get; set; }
    public string datafield { get; set; }
    public int width { get; set; }
    public eFiltertype filtertype { get; set; }
    public eFiltercondition filtercondition { get; set; }
    public bool editable { get; set; }
    public bool pinned { get; set; }
    public string columngroup { get; set; }
    public string cellsrenderer { get; set; }
    public string validation { get; set; }
    public string renderer { get; set; }
    public string cellsformat { get; set; }
    public enum eFiltertype { textbox }
    public enum eFiltercondition { contains }
  }
}
