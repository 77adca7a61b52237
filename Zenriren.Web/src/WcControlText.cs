/*
 * Renders a text input identified and named by Id, copying Value in on each render. When Disabled,
 * it becomes readonly with the WcReadonly class, and then it is framed and passed through
 * PostRender.
 */
using Zenriren.Basic;

namespace Zenriren.Web {
	public class WcControlText : WcControl {
		public WcControlText(string id, string value) {
			Id = id;
			Value = value;
			Init();
		}

		public override void Init() {
			controlTyp = WcControlTyp.Text;
			DataControlTag = new HtmlTag("input");
			DataControlTag.type = "text";
			DataControlTag.Class = _wcControlBaseClassDefault;
			DataControlTag.id = Id;
			DataControlTag.name = Id;
		}
		public override HtmlTag RenderTag() {
			DataControlTag.Value = Value;
			if(Disabled) {
				DataControlTag.Attr("readonly", "readonly");
				DataControlTag.Class += " WcReadonly";
			}
			BaseRender();
			return PostRender(FrameTag(DataControlTag));
		}
	}
}
