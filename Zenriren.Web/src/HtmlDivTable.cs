/*
 * Lays out content as rows of left-floated div columns inside one outer div. AddColumn floats each
 * child left and advances AktCol, which picks that column's pixel width from ColWidths. AddNewRow
 * appends a clearing div and resets AktCol, so each row is a run of AddColumn calls followed by
 * one AddNewRow.
 */
namespace Zenriren.Web {
  public class HtmlDivTable : HtmlTag {
    private int AktCol;

    public int[] ColWidths { get; set; }

    public HtmlDivTable() {
      Init("div");
      ColWidths = new int[] { };
    }
    public HtmlDivTable(int[] _ColWidths) {
      Init("div");
      ColWidths = _ColWidths;
    }

    public void Add(IHtmlTag[] divs) {
      AddSubHtmlTag(divs);
    }

    public void AddColumn(string text) {
      AddColumn(new HtmlTag("div") { ContentAdd = text });
    }

    public void AddColumn(IHtmlTag Div) {
      Div.Style.float_ = "left";
      // Columns past the end of ColWidths get no width. With the parameterless constructor
      // ColWidths is empty, so no column gets one.
      if (AktCol < ColWidths.Length) {
        Div.Style.width = ColWidths[AktCol] + "px";
      }
      AktCol++;
      AddSubHtmlTag(Div);
    }

    public void AddNewRow() {
      HtmlTag div = new HtmlTag("div");
      div.ContentAdd = "<img src='../_images/invisible.gif' width=1 height=1>";
      div.Style.width = "1px";
      div.Style.height = "1px";
      div.Style.float_ = "none";
      div.Style.clear = "left";
      AddSubHtmlTag(div);
      AktCol = 0;
    }

    public static IHtmlTag Get_InOneRow(params string[] cols) {
      HtmlDivTable div = new HtmlDivTable();
      foreach (var col in cols) { div.AddColumn(col); }
      div.AddNewRow();
      return div;
    }

    public static string Get_InOneRow_String(params string[] cols) {
      HtmlDivTable div = new HtmlDivTable();
      foreach (var col in cols) {
        div.AddColumn(col);
      }
      div.AddNewRow();
      return div.Get();
    }

  }
}
