/*
 * Renders an HTML select element whose options come from a string dictionary. The constructors
 * store the id, the value and any options before Init builds the select tag from the id. RenderTag
 * fills in the options together with the current Value, adds the disabled state and hands the tag
 * to the base render steps.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Zenriren.Web
{
    public class WcControlSelect : WcControl
    {
        public Dictionary<string, string> OptionList { get; set; }

        public WcControlSelect(string id, string value)
            : this(id, value, null)
        {
        }

        public WcControlSelect(string id, string value, Dictionary<string, string> dct)
        {
            this.Id = id;
            this.Value = value;

            if (dct != null)
            {
                this.OptionList = dct;
            }

            Init();
        }


        public override void Init()
        {
            this.controlTyp = WcControlTyp.Text;
            this.DataControlTag = new HtmlTag("select");
            this.DataControlTag.Class = _wcControlBaseClassDefault;
            this.DataControlTag.id = this.Id;
            this.DataControlTag.name = this.Id;
        }


        public override HtmlTag RenderTag()
        {
            if (OptionList == null)
            {
                // With no OptionList, a single placeholder entry whose key and text are both "No
                // Options" is rendered, so the select still has an entry.
                DataControlTag.AddOption(new Dictionary<string, string> { {"No Options","No Options"} }, this.Value);
            }
            else
            {
                DataControlTag.AddOption(this.OptionList, this.Value);
            }

            if (Disabled)
            {
                DataControlTag.Attr("disabled", "true");
                DataControlTag.Class += " WcReadonly";
            }


            BaseRender();
            return PostRender(FrameTag(DataControlTag));
        }



    }

}
