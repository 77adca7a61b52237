/*
 * Shows a boolean as two radio buttons, while a hidden input named Id carries the value that is
 * posted. RenderTag first rewrites Value to a canonical form and builds the radio table as text.
 * It then puts the table and the hidden input into a div that PostRender may wrap.
 */
using System;
using Zenriren.Basic;

namespace Zenriren.Web {
	public class WcControlYesNo : WcControl {
		public WcControlYesNo(string id, string value) {
			Id = id;
			Value = value;
			Init();
		}
		public enum BooleanValueEnum {
			numeric,
			truefalse
		}
		public BooleanValueEnum BooleanValueType = BooleanValueEnum.numeric;
		public string TrueText = "Ja";
		public string FalseText = "Nein";
		/// <summary>
		/// Only "true" in any case or "1" count as true; anything else, a null Value too, is false.
		/// </summary>
		public bool IsTrue() {
			if(Value != null && Value.ToLower() == "true") { return true; }
			if(Value == "1") { return true; }
			return false;
		}
		public void SetText(string _trueText, string _falseText) {
			TrueText = _trueText;
			FalseText = _falseText;
		}
		public override void Init() {
			controlTyp = WcControlTyp.YesNo;
			DataControlTag = new HtmlTag("input");
			DataControlTag.type = "hidden";
			DataControlTag.id = Id;
			DataControlTag.name = Id;
		}
		public override HtmlTag RenderTag() {
			if(BooleanValueType == BooleanValueEnum.numeric) {
				// Normalizes Value before anything uses it. With truefalse, "1" becomes "true";
				// with numeric, "TRUE" becomes "1" and anything unrecognized becomes "0".
				Value = IsTrue() ? "1" : "0";
			} else {
				Value = IsTrue() ? "true" : "false";
			}
			StringAdd htmlstr = "";
			// One tag object is reused for both radios, so its id, value and checked state are
			// reassigned for the second one. Both radios share the name Id + "_radio" and carry
			// the values 1 and 0, whatever BooleanValueType is.
			HtmlTag htag = new HtmlTag("input");
			htag.type = "radio";
			htag.onchange = "WC.YesNo_Click(this)";
			if(Disabled) {
				htag.Attr("disabled", "true");
				DataControlTag.Class += " WcReadonly";
			}
			string tabid = Id + "_tab";
			htmlstr += "<table id='" + tabid + "' class='WcControl_YesNo'>";
			htmlstr += "<tr>";
			// radio for true
			htag.id = Id + "_radio1";
			htag.name = Id + "_radio";
			htag.Value = "1";
			if(IsTrue()) { htag.Attr("checked", "checked"); } else { htag.Attr_Delete("checked"); }
			htmlstr += "<td>";
			htmlstr += htag.Get();
			htmlstr += "<label for='" + htag.id + "'>" + TrueText + "</label>";
			htmlstr += "</td>";
			// radio for false
			htag.id = Id + "_radio0";
			htag.name = Id + "_radio";
			htag.Value = "0";
			if(IsTrue()) { htag.Attr_Delete("checked"); } else { htag.Attr("checked", "checked"); }
			htmlstr += "<td>";
			htmlstr += htag.Get();
			htmlstr += "<label for='" + htag.id + "'>" + FalseText + "</label>";
			htmlstr += "</td>";
			htmlstr += "</tr></table>";
			// control-tag
			DataControlTag.Value = Value;
			// The boolean form is stored on the hidden tag next to its value, so it shows which
			// form that value uses.
			DataControlTag.Data("booleantype", BooleanValueType.ToString());
			HtmlTag divTag = new HtmlTag("div");
			divTag.id = Id + "_div";
			divTag.ContentAdd = htmlstr;
			divTag.AddSubHtmlTag(DataControlTag);
			BaseRender();
			return PostRender(divTag);
		}
	}
}
