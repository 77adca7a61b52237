using Zenriren.Basic;

namespace Zenriren.Web {
	public class WcControlTextarea : WcControl {
		public WcControlTextarea(string id, string value) {
			Id = id;
			Value = value;
			Init();
		}

		public override void Init() {
			controlTyp = WcControlTyp.Textarea;
			DataControlTag = new HtmlTag("textarea");
			DataControlTag.Class = _wcControlBaseClassDefault;
			DataControlTag.id = Id;
			DataControlTag.name = Id;
			DataControlTag.Style.height = "50px";
		}
		public override HtmlTag RenderTag() {
			// The content is added on each render, so rendering twice repeats the text. It is
			// encoded like the value attribute of the other controls.
			DataControlTag.ContentAdd = System.Net.WebUtility.HtmlEncode(Value);
			if(Disabled) {
				DataControlTag.Attr("readonly", "readonly");
				DataControlTag.Class += " WcReadonly";
			}
			BaseRender();
			return PostRender(FrameTag(DataControlTag));
		}
	}
}
