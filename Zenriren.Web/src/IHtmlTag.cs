/*
 * Declares the members an HTML element builder exposes: a tag name, generic attribute access
 * through Attr, Attr_Get and Attr_Delete, body text, child tags, an HtmlStyle, and typed
 * properties for common attributes. Rendering is through Get and ToString.
 */
using System;
using System.Text;

namespace Zenriren.Web {
    public partial interface IHtmlTag {
        string tagName { get; set; }
        void Attr( string Attribute, object Value );
        void Attr_Delete( string Attribute );
        string Attr_Get( string Attribute );
        StringBuilder Content { get; set; }
        /// <summary>
        /// Write-only: callers can add text but must read it back through Content.
        /// </summary>
        string ContentAdd { set; }
        string ToString();
        string Get();
        /// <summary>
        /// Style is typed as HtmlStyle, while the lower-case style property is typed as object.
        /// </summary>
        HtmlStyle Style { get; set; }
        void AddSubHtmlTag( IHtmlTag htmlTag );
        void ClearSubHtmlTag();
        void AddOption( System.Collections.ArrayList DictkeyValue_Dictvalue_Descr, string Value );
        void AddSubContentTag( string Content );

        string align { get; set; }
        /// <summary>
        /// Some attributes are typed object and others string, so callers can pass numbers to alt,
        /// border, height, id, maxlength and width without converting them.
        /// </summary>
        object alt { get; set; }
        object border { get; set; }
        string Class { get; set; }
        string cols { get; set; }
        string colspan { get; set; }
        string cellpadding { get; set; }
        string cellspacing { get; set; }
        string href { get; set; }
        object height { get; set; }
        string href_js { get; set; }
        object id { get; set; }
        string name { get; set; }
        object maxlength { get; set; }
        string onchange { get; set; }
        string onclick { get; set; }
        string onkeydown { get; set; }

        string rows { get; set; }
        string rowspan { get; set; }
        string src { get; set; }
        object style { get; set; }
        string title { get; set; }
        string type { get; set; }
        string Value { get; set; }
        string valign { get; set; }
        object width { get; set; }
        bool Checked { get; set; }
        bool Selected { get; set; }
    }
}
