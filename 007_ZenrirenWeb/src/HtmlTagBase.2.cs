using System;
using System.Net;
using System.Text;
using System.Collections.Generic;

namespace Zenriren.Web {
	public interface IHtmlTag {
		string Get();
	}//IHtmlTag

#region HtmlTagBase Class
	/// <summary>
	/// Base for all tags. It renders the opening tag with attributes, then the raw content, then
	/// the child tags, then the closing tag.
	/// </summary>
	public class HtmlTagBase : IHtmlTag{

		public string TagName { get; set; }

		public List<IHtmlTag> SubHtmlTags { get; set; }

		protected HtmlTagBase() : base() {
			SubHtmlTags=new List<IHtmlTag>();
			Content=new StringBuilder();
		}
		/// <summary>
		/// TagName must not be null, because rendering reads its Length. An empty name renders only
		/// the content and children, with no tags around them.
		/// </summary>
		public void Init(string TagName) {
			this.TagName=TagName;
		}
		public void AddSubHtmlTag(IHtmlTag SubHtmlTag) {
			lock (SubHtmlTags) {
				this.SubHtmlTags.Add(SubHtmlTag);
			}
		}

		public StringBuilder Content { get; set; }
		/// <summary>
		/// Write-only. Each assignment appends the value's text, so assigning twice keeps both.
		/// </summary>
		public object ContentAdd {
			set {
				Content.Append(value);
			}
		}

		public Dictionary<String, String> Attributes { get; set; }
		/// <summary>
		/// Setting a key again replaces the earlier value. The dictionary is created on first use.
		/// </summary>
		public void Attr(String _Key, String _Value) {
			if (this.Attributes == null) {
				this.Attributes = new Dictionary<string,string>();
			}

			lock (Attributes) {

				if (Attributes.ContainsKey(_Key)) {
					this.Attributes[_Key] = _Value;
				} else {
					this.Attributes.Add(_Key, _Value);
				}

			}

		}
		public string Class {
			get { return Attr("class"); }
			set { Attr("class", value);}
		}
		public string src {
			get { return Attr("src"); }
			set { Attr("src",value); }
		}
		public object width {
			get { return Attr("width"); }
			set { Attr("width", Convert.ToString(value)); }
		}
		public object height {
			get { return Attr("height"); }
			set { Attr("height", Convert.ToString(value)); }
		}
		public string href {
			get { return Attr("href"); }
			set { Attr("href", value); }
		}
		/// <summary>
		/// The getter returns the stored href including the "javascript:" prefix and the trailing
		/// "; ".
		/// </summary>
		public string href_js {
			get { return Attr("href"); }
			set { Attr("href", "javascript:" + value + "; "); }
		}
		public string title {
			get { return Attr("title"); }
			set { Attr("title",value); }
		}

		public string GetAttribute(String _Key) {
			return Attr(_Key);
		}
		/// <summary>
		/// A missing attribute, or no attributes at all, reads as "".
		/// </summary>
		public string Attr(String _Key) {
			string retValue = "";
			if (this.Attributes != null) {
				if (Attributes.ContainsKey(_Key)) {
					retValue = Attributes[_Key];
				}
			}
			return retValue;
		}

		public string Get() {
			return ToString();
		}
		/// <summary>
		/// Attribute values are HTML-encoded but keys are not. Content is appended as raw markup
		/// without encoding. Children render through their own Get.
		/// </summary>
		public new String ToString() {
			StringBuilder retv = new StringBuilder();
			if (this.TagName.Length > 0) {
				retv.Append("<" + TagName);
				if (this.Attributes != null) {
					foreach ( KeyValuePair<String, String> kv in this.Attributes) {
						retv.Append(" " + kv.Key + "=\"" + WebUtility.HtmlEncode(kv.Value) + "\"");
					}//for
				}
				retv.Append(">");
			}
			int i;
			if (Content.Length > 0) {
				retv.Append(Content);
			}

			if (this.SubHtmlTags != null) {
				for (i = 0; i < SubHtmlTags.Count; i++) {
					retv.Append(SubHtmlTags[i].Get());
				}
			}
			if (this.TagName.Length > 0) {
				retv.Append("</" + TagName + ">");
			}
			return retv.ToString();
		}//Get

	}
#endregion

}//namespace
