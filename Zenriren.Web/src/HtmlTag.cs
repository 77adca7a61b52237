/*
 * Builds HTML markup through HtmlTag and a set of nested helper classes, each of which calls the
 * base Init with a tag name (mostly "a") and fills content, attributes, child tags or an href_js
 * script in its constructor. Links and buttons get their client behaviour as JavaScript call
 * strings made by the static builders at the end of the class (GoScript, AjaxPostLoadScript,
 * AjaxPostLoadConfirmScript, AjDaPostLoad_Script), which pass their text arguments through JsStr
 * before quoting them. The Ajax helper classes keep their settings in properties and rebuild
 * href_js only when their own ToString or Get runs, so those properties can still be changed after
 * construction. Page builds a full html, head, body and form document on its first render.
 */
using System;
using System.Collections.Generic;
namespace Zenriren.Web {
	public class HtmlTag : HtmlTagBase,IHtmlTag {
		public HtmlTag() : base() {
			this.Init("");
		}
		public HtmlTag(string TagName) : base() {
			this.Init(TagName);
		}

		public HtmlTag(string TagName, string _Content) : base() {
			this.Init(TagName);
			this.Content.Append(_Content);
		}

		#region HtmlTagHelper
		/// <summary>
		/// Anchor with a plain href; the second constructor differs only by passing the href
		/// through AttachSessionToHref, so relative links carry the session id when the server is a
		/// SessionServerRam.
		/// </summary>
		public class A : HtmlTagBase,IHtmlTag {
			public A(string _Content, string _Href, string _Target, string _Title) : base() {
				this.Init("a");
				this.Content.Append(_Content);
				this.href=_Href;
				this.Attr("target",_Target);
				this.title=_Title;
			}

			public A(string _Content, string _Href, string _Target, string _Title,ISessionServer sss) : base() {
				this.Init("a");
				this.Content.Append(_Content);
				this.Attr("target",_Target);
				this.title=_Title;
				this.href=HtmlTag.AttachSessionToHref(_Href,sss);
			}
		}
		/// <summary>
		/// Anchor whose click behaviour is the caller's raw JavaScript in href_js; unlike the Go
		/// and Ajax helpers the script is used as given, not escaped.
		/// </summary>
		public class AJS : HtmlTagBase,IHtmlTag {
			public AJS(string _Content, string _Javascript, string _Target = "", string _Title = "") : base() {
				this.Init("a");
				this.Content.Append(_Content);
				this.href_js=_Javascript;
				this.Attr("target",_Target);
				this.title=_Title;
			}

		}
		/// <summary>
		/// Anchor whose href_js is a Go(...) call built once in the constructor by GoScript, so
		/// unlike the Ajax helpers the script is fixed at construction.
		/// </summary>
		public class AGo : HtmlTagBase,IHtmlTag {
			public AGo(string _Content, string targeturl, string pageaction, object pageactionparameter,string controllername, object openrecordid) : base() {
				this.Init("a");
				this.Content.Append(_Content);
				href_js=GoScript( targeturl,  pageaction,  pageactionparameter,  controllername,  openrecordid);

			}

			/// <summary>
			/// Short form: empty parameter, controller and record id, which GoScript renders as ''.
			/// </summary>
			public AGo(string _Content, string targeturl, string pageaction) : this(_Content, targeturl, pageaction, "", "", "") {
			}

			/// <summary>
			/// Variant that sets a CSS class; controller and record id are passed as empty strings.
			/// </summary>
			public AGo(string _Content, string targeturl, string pageaction, object pageactionparameter,string cssClass) : base() {
				this.Init("a");
				this.Content.Append(_Content);
				href_js=GoScript( targeturl,  pageaction,  pageactionparameter,  "","");
				this.Class=cssClass;

			}



		}
		/// <summary>
		/// Width and height are set only by the first constructor; the one-argument form sets just
		/// src.
		/// </summary>
		public class Img : HtmlTagBase,IHtmlTag {
			public Img(string _src, int _width,int _heigth) : base() {
				this.Init("img");
				this.src=_src;
				this.width=_width;
				this.height=_heigth;
			}
			public Img(string _src) : base() {
				this.Init("img");
				this.src=_src;
			}

		}
		/// <summary>
		/// Anchor wrapping a single Img, with a Go call whose target url is empty; SubHtmlTags is
		/// replaced by a new list, so the image is its only entry.
		/// </summary>
		public class ImgGo : HtmlTagBase,IHtmlTag {
			public ImgGo(string imgSrc,string title,string pageaction, string pageactionparameter)
				: base() {
				this.Init("a");
				this.href_js=GoScript( "",  pageaction,  pageactionparameter,  "","");
				this.title=title;
				this.SubHtmlTags=new List<IHtmlTag>();
				this.SubHtmlTags.Add(new Img(imgSrc));
			}
		}
		/// <summary>
		/// Anchor with class "button" holding the given image tag followed, when Text is non-empty,
		/// by a span with the label; Text must not be null, since its Length is read.
		/// </summary>
		public class Btn : HtmlTagBase,IHtmlTag {
			public Btn(IHtmlTag ImgTag, string Text, string targeturl, string pageaction, string pageactionparameter, string controllername, object openrecordid) : base() {
				string v_href_js=  GoScript(  targeturl,  pageaction,  pageactionparameter,  controllername, openrecordid); 
				this.Init("a");
				this.AddSubHtmlTag(ImgTag);
				if(Text.Length>0) {
					HtmlTag ht=new HtmlTag("span");
					ht.Content.Append(Text);
					this.AddSubHtmlTag(ht);
				}
				this.href_js=v_href_js;
				this.Class="button";
			}
			/// <summary>
			/// Same layout, but href_js is the caller's JavaScript as given.
			/// </summary>
			public Btn(IHtmlTag ImgTag, string Text, string Javascript) : base() {
				
				this.Init("a");
				this.AddSubHtmlTag(ImgTag);
				if(Text.Length>0) {
					HtmlTag ht=new HtmlTag("span");
					ht.Content.Append(Text);
					this.AddSubHtmlTag(ht);
				}
				this.href_js=Javascript;
				this.Class="button";
			}

		}

		/// <summary>
		/// Div with a CSS class holding either text through ContentAdd or one child tag.
		/// </summary>
		public class Div : HtmlTagBase, IHtmlTag{
			public Div(string cssClass,string content) : base() {
				this.Init("div");
				this.Class=cssClass;
				this.ContentAdd=content;
			}
			public Div(string cssClass, IHtmlTag subHtml) : base() {
				this.Init("div");
				this.Class=cssClass;
				this.AddSubHtmlTag(subHtml);
			}
		}
		#region  Ajax
		/// <summary>
		/// The numbers reach the script through the AjaxPostLoadScript overloads that take a mode:
		/// Append as '1', Replace as '2'.
		/// </summary>
		public enum Ajax_Animation_Mode : int {  Append=1 ,Replace=2 }

		/// <summary>
		/// Button-style anchor (image, optional span label, class "button") whose Ajax call is kept
		/// in properties and turned into href_js only at render time.
		/// </summary>
		public class AjBtn : HtmlTagBase,IHtmlTag {

			public string AjLoadurl { get; set; }
			public string AjLoadtodiv { get; set; }
			public string AjAnimationdiv { get; set; }
			public HtmlTag.Ajax_Animation_Mode AjAnimationmode { get; set; }
			public string AjPageAction { get; set; }
			public string AjPageactionparameter { get; set; }
			public string AjControllername { get; set; }
			public object AjOpenrecordid { get; set; }

			/// <summary>
			/// Declared with new, so it hides rather than overrides: only calls on a variable of
			/// type AjBtn, or through Get, rebuild href_js, while a call through HtmlTagBase or
			/// object runs the base version with the href_js it already holds. The script comes
			/// from the six-argument AjaxPostLoadScript, an Ajax_PostLoadDiv_Ctl2 call; a null
			/// AjOpenrecordid throws there because its ToString is called.
			/// </summary>
			public new string ToString(){
				this.href_js=AjaxPostLoadScript(this.AjLoadurl, this.AjLoadtodiv,  this.AjPageAction, AjPageactionparameter, AjControllername, AjOpenrecordid);
				return base.ToString();
			}
			public string Get(){
				return ToString();
			}

			/// <summary>
			/// Short form: no animation div, Append mode, empty parameter and controller, record id
			/// 0.
			/// </summary>
			public AjBtn(IHtmlTag ImgTag, string _Content, string _LoadUrl, string _Loadtodiv, string pageaction) : this(ImgTag,  _Content,   _LoadUrl,   _Loadtodiv, "",Ajax_Animation_Mode.Append,  pageaction, "","",0){
			}
			public AjBtn(IHtmlTag ImgTag, string _Content, string _Loadurl, string _Loadtodiv, string _Animationdiv, Ajax_Animation_Mode _Aninmationmode, string pageaction, string pageactionparameter,string controllername, object openrecordid) : base() {
				this.Init("a");
				this.AddSubHtmlTag(ImgTag);
				// _Content must not be null; an empty string adds no span.
				if(_Content.Length>0) {
					HtmlTag ht=new HtmlTag("span");
					ht.Content.Append(_Content);
					this.AddSubHtmlTag(ht);
				}
				this.Class="button";
				AjLoadurl=_Loadurl;
				AjLoadtodiv=_Loadtodiv;
				AjAnimationdiv=_Animationdiv;
				AjAnimationmode=_Aninmationmode;
				AjPageAction=pageaction;
				AjPageactionparameter=pageactionparameter;
				AjControllername=controllername;
				AjOpenrecordid=openrecordid;
			}

		}

		/// <summary>
		/// Text-link counterpart of AjBtn: the same deferred Ajax_PostLoadDiv_Ctl2 script, but the
		/// label goes into Content and no class is set.
		/// </summary>
		public class AjLnk : HtmlTagBase,IHtmlTag{

			public string AjLoadurl { get; set; }
			public string AjLoadtodiv { get; set; }
			public string AjAnimationdiv{get;set;}
			public HtmlTag.Ajax_Animation_Mode AjAnimationmode{set;get;}
			public string AjPageAction { get; set; }
			public string AjPageactionparameter { get; set; }
			public string AjControllername { get; set; }
			public object AjOpenrecordid { get; set; }


			/// <summary>
			/// Hides the base ToString like AjBtn's; Convert.ToString returns these string
			/// properties unchanged, and JsStr later turns null into an empty string.
			/// </summary>
			public new string ToString(){
				this.href_js=AjaxPostLoadScript(this.AjLoadurl, this.AjLoadtodiv,  Convert.ToString(this.AjPageAction), Convert.ToString(AjPageactionparameter), Convert.ToString(AjControllername), AjOpenrecordid);
				return base.ToString() ;
			}

			public string Get(){
				return ToString();
			}

			/// <summary>
			/// Delegates to the main constructor with empty load url and target div, empty
			/// parameter and controller and record id 0.
			/// </summary>
			public AjLnk(string _Content, string _Animationdiv, string pageaction) : this(_Content,"","",pageaction,"","",0){
			}
			public AjLnk(string _Content, string _Loadurl, string _Loadtodiv, string pageaction) : this(_Content,_Loadurl,_Loadtodiv,pageaction,"","",0){
			}
			/// <summary>
			/// Resolves to the main constructor below with an empty controller and record id 0.
			/// </summary>
			public AjLnk(string _Content, string _Loadurl, string _Loadtodiv, string _Animationdiv, Ajax_Animation_Mode _Aninmationmode, string pageaction, string pageactionparameter) : this(_Content,_Loadurl,_Loadtodiv,pageaction, pageactionparameter,"", 0) {
			}
			public AjLnk(string _Content, string _Loadurl, string _Loadtodiv, string pageaction,  string pageactionparameter, string controllername, object openrecordid) : base() {
				this.Init("a");
				this.Content.Append(_Content);
				AjLoadurl=_Loadurl;
				AjLoadtodiv=_Loadtodiv;
				AjPageAction=pageaction;
				AjPageactionparameter=pageactionparameter;
				AjControllername=controllername;
				AjOpenrecordid=openrecordid;
			}

		}

		/// <summary>
		/// Link whose deferred script is Ajax_PostLoadDiv_Ctl_Confirm, with the confirm text placed
		/// before the same load settings AjLnk uses.
		/// </summary>
		public class AjLnkConfirm : HtmlTagBase,IHtmlTag{

			public string AjConfirm{get;set;}
			public string AjLoadurl { get; set; }
			public string AjLoadtodiv { get; set; }
			public string AjPageAction { get; set; }
			public string AjPageactionparameter { get; set; }
			public string AjControllername { get; set; }
			public object AjOpenrecordid { get; set; }


			/// <summary>
			/// Hides the base ToString as in AjLnk, so only calls typed as AjLnkConfirm, or through
			/// Get, refresh href_js.
			/// </summary>
			public new string ToString(){
				this.href_js=AjaxPostLoadConfirmScript(this.AjConfirm, this.AjLoadurl, this.AjLoadtodiv,  Convert.ToString(this.AjPageAction), Convert.ToString(AjPageactionparameter), Convert.ToString(AjControllername), AjOpenrecordid);
				return base.ToString() ;
			}

			public string Get(){
				return ToString();
			}

			public AjLnkConfirm(string _Content, string ConfirmText, string _Loadurl, string _Loadtodiv, string pageaction,  string pageactionparameter, string controllername, object openrecordid) : base() {
				this.Init("a");
				this.Content.Append(_Content);
				AjLoadurl=_Loadurl;
				AjLoadtodiv=_Loadtodiv;
				AjConfirm=ConfirmText;
				AjPageAction=pageaction;
				AjPageactionparameter=pageactionparameter;
				AjControllername=controllername;
				AjOpenrecordid=openrecordid;
			}

		}

		#endregion
		#region Ajax Striped Query
		/// <summary>
		/// Link whose deferred script is an Ajax_DaPostLoad_Ctl call that also passes the element
		/// itself and the AjDa0 value.
		/// </summary>
		public class AjDaPostLoad : HtmlTagBase, IHtmlTag {
            public string AjLoadurl { get; set; }
            public string AjDa0 { get; set; }
            public string AjPageAction { get; set; }
            public string AjPageactionparameter { get; set; }
            public string AjControllername { get; set; }
            public object AjOpenrecordid { get; set; }
            /// <summary>
            /// Uses the six-argument AjDaPostLoad_Script and hides the base ToString like the other
            /// Ajax helpers.
            /// </summary>
            public new string ToString() {
                this.href_js = AjDaPostLoad_Script(this.AjLoadurl, this.AjDa0, Convert.ToString(this.AjPageAction), Convert.ToString(AjPageactionparameter), Convert.ToString(AjControllername), AjOpenrecordid);
                return base.ToString();
            }

            public string Get() {
                return ToString();
            }

            /// <summary>
            /// Chains through the three-argument constructor, ending with empty url and action,
            /// AjDa0 set to "DA0", empty parameter and controller and record id 0.
            /// </summary>
            public AjDaPostLoad(string _Content) : this(_Content, "", "") {
            }
            public AjDaPostLoad(string _Content, string _Loadurl, string pageaction) : this(_Content, _Loadurl, "DA0", pageaction, "", "",0) {
            }
			public AjDaPostLoad(string _Content, string _Loadurl, string _da0, string pageaction, string pageactionparameter, string controllername, object openrecordid)
				: base() {
				this.Init("a");
				this.Content.Append(_Content);
				AjDa0=_da0;
				AjLoadurl=_Loadurl;
				AjPageAction=pageaction;
				AjPageactionparameter=pageactionparameter;
				AjControllername=controllername;
				AjOpenrecordid=openrecordid;
            }

		}
		#endregion

		#endregion


		#region Page Class
		/// <summary>
		/// Full document tag: the constructor creates head, title, style, script, body and a post
		/// form with an empty action as separate objects, and chainTags links them into one tree
		/// only on first render, so callers fill tagTitle, the style and script contents and the
		/// three body buffers before that.
		/// </summary>
		public class Page  : HtmlTagBase,IHtmlTag {
			public HtmlTag tagHead { get; set; }
			public HtmlTag tagTitle { get; set; }
			public HtmlTag tagScriptStyle { get; set; }
			public HtmlTag tagScriptJavascript { get; set; }
			public HtmlTag tagBody { get; set; }
			public HtmlTag tagForm { get; set; }
			public Zenriren.Basic.StringAdd bodyHead { get; set; }
			public Zenriren.Basic.StringAdd bodyContent { get; set; }
			public Zenriren.Basic.StringAdd bodyFooter { get; set; }

			public Page() : base() {
				this.Init("html");
				this.Attr("xmlns","http://www.w3.org/1999/xhtml");
				tagHead=new HtmlTag("head");
				tagTitle=new HtmlTag("title");
				tagScriptStyle=new HtmlTag("style");
				tagScriptStyle.Attr("type","text/css");
				tagScriptJavascript=new HtmlTag("script");
				tagScriptJavascript.Attr("type","text/javascript");
				tagBody=new HtmlTag("body");
				tagForm=new HtmlTag("form");
				tagForm.Attr("action","");
				tagForm.Attr("method","post");
				bodyHead=new Basic.StringAdd();
				bodyContent=new Basic.StringAdd();
				bodyFooter=new Basic.StringAdd();
			}

			/// <summary>
			/// Set by the first chainTags call so repeated ToString or Get calls don't add the
			/// children a second time.
			/// </summary>
			private bool chain_Done = false;
			/// <summary>
			/// Because this runs once, changes after the first render are partly lost: style or
			/// script content added later is dropped if that tag was empty at the time, and the
			/// body buffers are converted to strings here, so later appends to them are not seen.
			/// </summary>
			public void chainTags() {
				if(chain_Done) {
					return;
				} else {
					chain_Done=true;
				}
				this.AddSubHtmlTag(tagHead);
				tagHead.AddSubHtmlTag(this.tagTitle);
				// Empty style and script tags are left out of head entirely.
				if(tagScriptStyle.Content.Length>0) {
					tagHead.AddSubHtmlTag(this.tagScriptStyle);
				}
				if(tagScriptJavascript.Content.Length>0) {
					tagHead.AddSubHtmlTag(this.tagScriptJavascript);
				}
				this.AddSubHtmlTag(tagBody);
				// An empty title is filled with "-" so the title element is never rendered empty.
				if(tagTitle.Content.Length==0) {
					tagTitle.ContentAdd="-";
				}
				tagBody.AddSubHtmlTag(tagForm);
				// Each StringAdd is converted explicitly to string and handed to the form in head,
				// content, footer order.
				tagForm.ContentAdd=(string)bodyHead;
				tagForm.ContentAdd=(string)bodyContent;
				tagForm.ContentAdd=(string)bodyFooter;
			}

			/// <summary>
			/// Hides the base ToString and prefixes the HTML5 doctype and a CRLF; Get returns the
			/// same markup without the doctype.
			/// </summary>
			public new string ToString() {
				chainTags();
				String ret = base.ToString();
				return "<!DOCTYPE html>\r\n" + ret;
			}

			public string Get() {
				chainTags();
				return base.ToString();
			}


		}
		#endregion
	public static string AttachSessionToHref(string _Href, ISessionServer sss) {
				bool b = false;
				if (!_Href.StartsWith("http://") && !_Href.StartsWith("https://") && !_Href.StartsWith("javascript:") && _Href.IndexOf("sessionid") < 1)
			{
				b = true;
			}
				string sessionid = "";
				if (b && sss is SessionServerRam)
			{
				sessionid = ((SessionServerRam)sss).SessionId.ToString();
			}
				else
			{
				// Clearing b leaves a qualifying link unchanged when the server is not a
				// SessionServerRam.
				b = false;
			}
				if (b)
			{
				// Any "?", also one at position 0 such as "?page=2", means a query is there, so "&"
				// is appended.
				if (_Href.IndexOf("?") >= 0)
				{
					_Href += "&";
				}
				else
				{
					_Href += "?";
				}
				_Href = _Href + "sessionid=" + sessionid;
			}
				return _Href;
		}
	/// <summary>
	/// Escapes a value for a single-quoted JavaScript string in the generated scripts; null or
	/// empty gives "". The backslash is doubled first, because doing it later would double the
	/// backslashes the other replacements add. Quotes and CR/LF get backslash escapes and &lt; &gt;
	/// become \x3C \x3E, so a value like &lt;/script&gt; never appears literally; it's becomes
	/// it\'s.
	/// </summary>
	private static string JsStr(string value) {
			if (String.IsNullOrEmpty(value)) {
				return "";
			}
			return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("<", "\\x3C").Replace(">", "\\x3E");
		}
	/// <summary>
	/// Sends an empty animation div, mode 1 (Append) and an empty parameter. Example:
	/// ("list.aspx","main","save") gives Ajax_PostLoadDiv_Ctl('list.aspx', 'main', '','1','save',
	/// '').
	/// </summary>
	public static string AjaxPostLoadScript(string loadurl, string loadtodiv, string pageaction) {
						return String.Format("Ajax_PostLoadDiv_Ctl('{0}', '{1}', '{2}','{3}','{4}', '{5}')", JsStr(loadurl), JsStr(loadtodiv), "", 1, JsStr(pageaction), "");
		}

		public static string AjaxPostLoadScript(string loadurl, string loadtodiv, string animationdiv, string pageaction) {
						return String.Format("Ajax_PostLoadDiv_Ctl('{0}', '{1}', '{2}','{3}','{4}', '{5}')", JsStr(loadurl), JsStr(loadtodiv), JsStr(animationdiv), 1, JsStr(pageaction), "" );
		}

		/// <summary>
		/// The mode is emitted as its number in quotes, '1' or '2'.
		/// </summary>
		public static string AjaxPostLoadScript(string loadurl, string loadtodiv, string animationdiv, HtmlTag.Ajax_Animation_Mode animationmode, string pageaction) {
						return String.Format("Ajax_PostLoadDiv_Ctl('{0}', '{1}', '{2}','{3}','{4}', '{5}')", JsStr(loadurl), JsStr(loadtodiv), JsStr(animationdiv), (int)animationmode, JsStr(pageaction), "");
		}

		public static string AjaxPostLoadScript(string loadurl, string loadtodiv, string animationdiv, HtmlTag.Ajax_Animation_Mode animationmode, string pageaction, string pageactionparameter) {
						return String.Format("Ajax_PostLoadDiv_Ctl('{0}', '{1}', '{2}','{3}','{4}', '{5}')", JsStr(loadurl), JsStr(loadtodiv), JsStr(animationdiv), (int)animationmode, JsStr(pageaction), JsStr(pageactionparameter));
		}

		/// <summary>
		/// The overload AjBtn and AjLnk use: it calls Ajax_PostLoadDiv_Ctl2 with no animation
		/// arguments, and openrecordid must not be null because its ToString is called.
		/// </summary>
		public static string AjaxPostLoadScript(string loadurl, string loadtodiv, string pageaction, string pageactionparameter, string controllername, object openrecordid) {
						return String.Format("Ajax_PostLoadDiv_Ctl2('{0}', '{1}', '{2}','{3}','{4}', '{5}')", JsStr(loadurl), JsStr(loadtodiv), JsStr(pageaction), JsStr(pageactionparameter), JsStr(controllername), JsStr(openrecordid.ToString()));
		}
	/// <summary>
	/// The same six settings as the Ctl2 overload, preceded by the escaped confirm text; a null
	/// openrecordid throws here too.
	/// </summary>
	public static string AjaxPostLoadConfirmScript(string confirmtext, string loadurl, string loadtodiv, string pageaction, string pageactionparameter, string controllername, object openrecordid) {
						return String.Format("Ajax_PostLoadDiv_Ctl_Confirm('{0}', '{1}', '{2}','{3}','{4}', '{5}', '{6}')", JsStr(confirmtext), JsStr(loadurl), JsStr(loadtodiv), JsStr(pageaction), JsStr(pageactionparameter), JsStr(controllername), JsStr(openrecordid.ToString()));
		}

	/// <summary>
	/// jscode comes first, unescaped, followed by "; " and the Go call, so the caller's code runs
	/// before Go.
	/// </summary>
	public static string GoScriptWrapper(string targeturl, string pageaction, object pageactionparameter, string controllername, object openrecordid, string jscode) {return jscode + "; " + GoScript(targeturl, pageaction, pageactionparameter, controllername, openrecordid);}
	/// <summary>
	/// Emits arguments in a different order from its parameters: action, parameter, target url,
	/// controller, record id. pageactionparameter and openrecordid are converted with ToString, so
	/// neither may be null. Example: ("edit.aspx","open",5,"ctl",12) gives Go('open', '5',
	/// 'edit.aspx','ctl','12').
	/// </summary>
	public static string GoScript(string targeturl, string pageaction, object pageactionparameter, string controllername, object openrecordid){return String.Format("Go('{0}', '{1}', '{2}','{3}','{4}')", JsStr(pageaction), JsStr(pageactionparameter.ToString()), JsStr(targeturl), JsStr(controllername), JsStr(openrecordid.ToString()));}

		/// <summary>
		/// Passes the literal 'DA0' right after this, then url, action, parameter, controller and
		/// record id.
		/// </summary>
		public static string AjDaPostLoad_Script(string loadurl, string pageaction, string pageactionparameter, string controllername, object openrecordid) {
						return String.Format("Ajax_DaPostLoad_Ctl(this,'DA0', '{0}', '{1}', '{2}','{3}','{4}')", JsStr(loadurl), JsStr(pageaction), JsStr(pageactionparameter), JsStr(controllername), JsStr(openrecordid.ToString()));
		}

		/// <summary>
		/// Here the url comes right after this and the da0 value follows it, then action,
		/// parameter, controller and record id.
		/// </summary>
		public static string AjDaPostLoad_Script(string loadurl, string da0, string pageaction, string pageactionparameter, string controllername, object openrecordid) {
						return String.Format("Ajax_DaPostLoad_Ctl(this,'{0}', '{1}', '{2}','{3}','{4}','{5}')", JsStr(loadurl), JsStr(da0), JsStr(pageaction), JsStr(pageactionparameter), JsStr(controllername), JsStr(openrecordid.ToString()));
		}

	}//class
}//namespace
