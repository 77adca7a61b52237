/*
 * Accumulates HTML text in a single StringBuilder through Append overloads, helpers for p and br
 * tags, and + operators. Operators with a ContentBuilder on the left append into that builder and
 * return it, so cb + "x" changes cb itself. string + builder instead yields a new string.
 */
using System.Linq;
using System.Text;

namespace Zenriren.Web
{
    public class ContentBuilder
    {
        System.Text.StringBuilder s;
        #region public props
        /// <summary>
        /// Assigning c appends rather than replaces, so c = "a"; c = "b"; leaves "ab".
        /// </summary>
        public string c { get { return s.ToString(); } set { s.Append(value); } }
        #endregion

        #region Construktors
        public ContentBuilder()
        {
            s = new StringBuilder();
        }
        public ContentBuilder(string Text)
        {
            s = new StringBuilder();
            s.Append(Text);
        }
        #endregion
        #region Methoden

        public void p(string c)
        {
            Append("<p>");
            Append(c);
            Append("</p>");
        }

        /// <summary>
        /// A count of 0 or less appends nothing; br(2) appends two &lt;br/&gt;.
        /// </summary>
        public void br(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Append("<br/>");
            }
        }
        public void br()
        {
            this.br(1);
        }
        #endregion

        #region statische Methoden
        public static ContentBuilder operator +(ContentBuilder cb, string s)
        {
            cb.Append(s);
            return cb;
        }
        public static ContentBuilder operator +(ContentBuilder cb, StringBuilder s)
        {
            cb.Append(s);
            return cb;
        }
        public static ContentBuilder operator +(ContentBuilder cb, IHtmlTag ihtml)
        {
            cb.Append(ihtml.Get());
            return cb;
        }

        public static ContentBuilder operator +(ContentBuilder cb, ContentBuilder c2)
        {
            // The right builder's content is copied into the left one; c2 itself stays unchanged.
            cb.s.Append(c2.s);
            return cb;
        }
        public static string operator +(string s, ContentBuilder cb)
        {
            s += cb.ToString();
            return s;
        }
        public static StringBuilder operator +(StringBuilder sb, ContentBuilder cb)
        {
            sb.Append(cb.s);
            return sb;
        }
        #endregion


        /// <summary>
        /// Overload resolution picks the most specific Append, e.g. a string argument uses
        /// Append(string). Every overload throws NullReferenceException for a null argument.
        /// </summary>
        public void Append(object obj)
        {
            s.Append(obj.ToString());
        }
        public void Append(HtmlTag obj)
        {
            s.Append(obj.ToString());
        }
        public void Append(HtmlTagBase obj)
        {
            s.Append(obj.ToString());
        }
        public void Append(IHtmlTag obj)
        {
            s.Append(obj.ToString());
        }
        public void Append(string obj)
        {
            s.Append(obj.ToString());
        }
        public void Append(ContentBuilder obj)
        {
            s.Append(obj.s);
        }
        /// <summary>
        /// Overrides object.ToString, so formatting a builder through an object reference also
        /// gives its content.
        /// </summary>
        public override string ToString()
        {
            return s.ToString();
        }
    }
}
