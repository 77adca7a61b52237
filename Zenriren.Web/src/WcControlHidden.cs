/*
 * Renders a hidden input whose id and name are Id and whose value is Value at render time. Unlike
 * the text controls, it is not wrapped in a frame div.
 */
using Zenriren.Basic;

namespace Zenriren.Web {
	public class WcControlHidden : WcControl {
		public WcControlHidden(string id, string value) {
			Id = id;
			Value = value;
			Init();
		}

		public override void Init() {
			controlTyp = WcControlTyp.Hidden;
			DataControlTag = new HtmlTag("input");
			DataControlTag.Class = _wcControlBaseClassDefault;
			DataControlTag.type = "hidden";
			DataControlTag.id = Id;
			DataControlTag.name = Id;
		}
		public override HtmlTag RenderTag() {
			DataControlTag.Value = Value;
			BaseRender();
			return PostRender(DataControlTag);
		}
	}
}
