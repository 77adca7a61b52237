/*
 * Renders a text input for a date-time value with two icon images beside it. Each constructor
 * stores the id and value before calling Init, because Init copies the id into the input's id, its
 * name and the icon ids. RenderTag later writes the formatted value, the show flags and the
 * read-only state into that tag before the base render steps frame it.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Zenriren.Web
{
    public class WcControlDateTime : WcControl
    {
        public bool showDate = true;
        public bool showTime = true;

        public WcControlDateTime(string id, string value)
        {
            this.Id = id;
            this.Value = value;
            Init();
        }


        public WcControlDateTime(string id, DateTime valueDate)
        {
            this.Id = id;
            this.ValueDate = valueDate;
            Init();
        }

        public DateTime ValueDate { get; set; }

        public string Value
        {
            get { return ValueDate.ToString(); }
            set
            {
                DateTime d;
                // A string that does not parse leaves ValueDate as it was, which for a new control
                // is DateTime.MinValue, and RenderTag then renders an empty field.
                if (DateTime.TryParse(value, out d)) { ValueDate = d; }
            }
        }


        public override void Init()
        {
            this.controlTyp = WcControlTyp.DateTime;
            this.DataControlTag = new HtmlTag("input");
            this.DataControlTag.type = "text";
            this.DataControlTag.Class = _wcControlBaseClassDefault;
            this.DataControlTag.id = this.Id;
            this.DataControlTag.name = this.Id;
            string sCal = "<img id='" + this.Id + "_icon' src='../_images/cal-set2-16.png'>";
            sCal += "<img id='" + this.Id + "_iconDel' src='../_images/cal-del2-16.png'>";
            RightAdd(sCal, 32);
        }


        public override HtmlTag RenderTag()
        {

            if (ValueDate != DateTime.MinValue)
            {
                DataControlTag.Value = ValueDate.ToString("dd.MM.yyyy HH:mm");
            }
            else
            {
                DataControlTag.Value = "";
            }
            DataControlTag.Data("showdate", this.showDate.ToString());
            DataControlTag.Data("showtime", this.showTime.ToString());

            if (Disabled)
            {
                // The field is marked readonly rather than disabled, so the browser still submits
                // its value with the form.
                DataControlTag.Attr("readonly", "readonly");
                DataControlTag.Class += " WcReadonly";
            }

            BaseRender();
            return PostRender(FrameTag(DataControlTag));
        }

    }

}
