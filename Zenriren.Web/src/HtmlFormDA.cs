/*
 * Subclass of HtmlForm that adds nothing beyond calling the base constructor.
 */
using Zenriren.Basic;
using System.Windows.Forms;

namespace Zenriren.Web
{
    public class HtmlFormDA : HtmlForm
    {
        public HtmlFormDA() : base()
        {

        }
    }
}
