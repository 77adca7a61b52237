/*
 * Base class for form controls. A subclass constructor sets Id and Value and calls Init, which
 * creates DataControlTag. RenderTag then fills the tag, calls BaseRender for data attributes, may
 * wrap the result in a frame div through FrameTag, and passes it through PostRender. Init and
 * RenderTag throw in this base, so a control must override both before ToString or the table
 * helpers can render it.
 */
using System;
using Zenriren.Basic;

namespace Zenriren.Web {
	/// <summary>
	/// Generic control to display data and map to form. Control-type can be set to diplay only or editable
	/// </summary>
	public class WcControl {
		protected string _wcControlBaseClassDefault = "WcControl browser-default";
		public WcControlTyp controlTyp {
			get;
			set;
		}
		public HtmlTag DataControlTag {
			get;
			set;
		}
		public string Id {
			get;
			set;
		}
		public string Value {
			get;
			set;
		}
		public string OnChangeScript_NotImpemented {
			get;
			set;
		}
		public bool Disabled;
		public bool IsDataControl;
		public bool RenderWithoutFrame;

		public WcControl() {}
		public virtual void Init() {
			throw new Exception("Not Implemented");
		}
		#region "RightAdd - to a tag"
		HtmlTag RightAdd_Tag {
			get;
			set;
		}
		string RightAdd_String {
			get;
			set;
		}
		int RightAdd_PixelWidth;
		/// <summary>
		/// PostRender adds the right-hand column only when the width is nonzero. A tag set here
		/// takes precedence over any string.
		/// </summary>
		public void RightAdd(HtmlTag rightTag, int pixWidth) {
			RightAdd_Tag = rightTag; RightAdd_PixelWidth = pixWidth;
		}
		public void RightAdd(string rightStr, int pixWidth = 40) { 
			RightAdd_String = rightStr;
			RightAdd_PixelWidth = pixWidth;
		}
		/// <summary>
		/// With a width of 40, the control sits in a table cell beside a 40px cell that holds the
		/// extra content. RenderWithoutFrame or a width of 0 returns the input unchanged.
		/// </summary>
		protected HtmlTag PostRender(HtmlTag renderResult) {
			if (RenderWithoutFrame) { return renderResult; }
			if(RightAdd_PixelWidth == 0) { return renderResult; }
			HtmlTag tabWithRightTag = new HtmlTag("table");
			tabWithRightTag.Class = "WcControl_Split";
			tabWithRightTag.AddSubContentTag(
				"<colgroup><col width='100%'/><col width='" + RightAdd_PixelWidth + "px'/></colgroup><tr><td>"
				+ renderResult.ToString() + "</td><td>"
				+ (RightAdd_Tag != null ? RightAdd_Tag.Get() : RightAdd_String)
				+ "</td></tr>");
			return tabWithRightTag;
		}
		#endregion
		public virtual HtmlTag RenderTag() {
			throw new Exception("Not Implemented");
		}
		/// <summary>
		/// Only data controls get the data values dirty=0 and the controltype name.
		/// </summary>
		protected void BaseRender() {
			if(IsDataControl) {
				DataControlTag.Data("dirty", "0");
				DataControlTag.Data("controltype", controlTyp.ToString());
			}
		}
		public HtmlTag FrameTag(HtmlTag tag) {
			if(RenderWithoutFrame) { return tag; }
			HtmlTag div = new HtmlTag("div");
			div.Class = "WcControlFrame";
			// The frame id follows the data tag, so a control with id "name" gets a frame with id
			// "name_Frame".
			div.id = DataControlTag.id + "_Frame";
			div.AddSubHtmlTag(tag);
			return div;
		}
		public string ToString() {
			return RenderTag().Get();
		}
		public string Get_WithDescr(string descr) {
			return Zenriren.Web.HtmlDivTable.Get_InOneRow_String(new string[] { descr, ToString() });
		}
		#region "HTML-auf-Tabellen-Level"
		#endregion
		public string Get_InTabWithDescr(string descr, int rightSpace) {
			string rightAdd = "";
			// A positive rightSpace adds a cell holding an invisible image of that pixel width.
			// The one-argument overload uses 10.
			if(rightSpace > 0) { rightAdd = "<td><img src='../_images/invisible.gif' width='" + rightSpace + "'></td>"; }
			return "<table border=0><tr><td>" + descr + "</td><td>" + ToString() + "</td>" + rightAdd + "</tr></table>";
		}
		public string Get_InTabWithDescr(string descr) { return Get_InTabWithDescr(descr, 10); }
	}
}
