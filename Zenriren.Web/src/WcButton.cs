/*
 * Builds an anchor tag styled as a button whose href_js holds either the given JavaScript or a
 * script from HtmlTag.GoScript. The implicit conversion lets a button be used directly as its HTML
 * string.
 */
namespace Zenriren.Web {
	public class WcButton : HtmlTagBase {
		public WcButton(string label, string javascript) {
			BtnInit(label);
			href_js = javascript;
		}
		public WcButton(string label, string targeturl, string pageAction) {
			BtnInit(label);
			href_js = HtmlTag.GoScript(targeturl, pageAction, "", "", "");
		}
		public WcButton(string label, string targeturl, string pageAction, string pageActionPara) {
			BtnInit(label);
			href_js = HtmlTag.GoScript(targeturl, pageAction, pageActionPara, "", "");
		}
		/// <summary>
		/// This constructor does nothing, so the derived constructors call BtnInit themselves and
		/// it runs once per button.
		/// </summary>
		protected WcButton() { }
		protected virtual void BtnInit(string label) {
			Init("a");
			Class = "btn orange";
			Content.Append(label);
		}
		public static implicit operator string(WcButton b) { return b.ToString(); }
	}
	public class WcButtonForControl : WcButton {
		public WcButtonForControl(string label, string javascript) {
			BtnInit(label);
			href_js = javascript;
		}
		public WcButtonForControl(string label, string targeturl, string pageAction) {
			BtnInit(label);
			href_js = HtmlTag.GoScript(targeturl, pageAction, "", "", "");
		}
		protected override void BtnInit(string label) {
			Init("a");
			Class = "WcButtonCtl";
			Content.Append(label);
		}
	}
}
