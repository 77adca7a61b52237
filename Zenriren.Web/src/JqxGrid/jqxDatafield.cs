/*
 * Describes one grid data field: name, mapping, type and format.
 */
namespace Zenriren.Web.JqxGrid {

  public class jqxDatafield {
    public string name { get; set; }
    public string map { get; set; }
    public string type { get; set; }
    public string format { get; set; }
  }
}
