/*
 * Wraps a StringBuilder so text can be built with + and passed wherever a string is expected,
 * converting both ways implicitly.
 */
using System.Linq;
using System.Text;

namespace Zenriren.Basic
{
    public class StringAdd
    {
        public StringBuilder sb { get; set; }//main function to hold data

        public StringAdd()
        {
            sb = new StringBuilder();
        }
        public StringAdd(string s)
        {
            sb = new StringBuilder(s);
        }

        public override string ToString()
        {
            return sb.ToString();
        }

        public void Append(object o)
        {
            sb.Append(o);
        }

        //implicit returns
        public static StringAdd operator +(StringAdd sb, object o) 
        {
            // Appends to the left operand's own builder and returns that same instance, so writing
            // a + x also changes a.
            sb.Append(o);
            return sb;
        }

        public static implicit operator string (StringAdd ab)
        {
            return ab.ToString();
        }

        public static implicit operator StringAdd(string s)
        {
            return new StringAdd(s);
        }
    }
}
