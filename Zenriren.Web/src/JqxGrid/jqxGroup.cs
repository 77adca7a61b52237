/*
 * Describes a grid column group by its name, display text and alignment.
 */
namespace Zenriren.Web.JqxGrid {
    public class jqxGroup {
        public string text { get; set; }
        public eAlign align { get; set; }
        public string name { get; set; }

        /// <summary>
        /// center is the only member, so a new jqxGroup's align starts as center.
        /// </summary>
        public enum eAlign {
            center
        }
    }
}
