/*
 * Pairs a label with a WcControl and offers typed accessors that cast that control. Asking for the
 * wrong type throws InvalidCastException; WcData's options overload relies on ControlSelect.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Zenriren.Web;

namespace Zenriren.Web
{
    public class WcDataControl
    {

        public WcDataControl(string _label, WcControl _Ctl)
        {
            this.Label = _label;
            this.Control = _Ctl;
        }

        public String Label { get; set; }
        public WcControl Control { get; set; }

        public WcControlYesNo ControlYesNo {
            get { return  (WcControlYesNo)Control;}
        }

        public WcControlSelect ControlSelect
        {
            get { return (WcControlSelect)Control; }
        }

        public WcControlDateTime ControlDateTime {
            get { return (WcControlDateTime)Control; }
        }



    }

}
