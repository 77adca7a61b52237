using System;
using System.Linq;

namespace Zenriren.Basic
{
    /// <summary>
    /// A word in the parent's inStr covering StartPos up to but not including EndPos. Position is
    /// set by GetWords to the word's list index.
    /// </summary>
    public class StringManagerWord
    {
        public StringManager parent { get;set; }
        public int Position { get; set; }
        public String Text { get; set; }

        public int StartPos { get; set; }
        public int EndPos { get; set; }

        public char PrevBreakChar { get; set; }
        public char NextBreakChar { get; set; }

        public StringManagerWord(int _startPos, int _endPos,StringManager _parent)
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            this.parent = _parent;

            this.StartPos = _startPos;
            this.EndPos = _endPos;
            // Text is set only when the range is non-empty. A zero-length word keeps Text null, so
            // callers that read Text.Length or Text[0] will throw on it.
            if (StartPos < EndPos)
                Text = _parent.inStr.Substring(StartPos, EndPos - StartPos);
        }

        /// <summary>
        /// Returns true when every character is in parent.digitChars. This means "," or "+-" also
        /// counts as a number; an empty word, whose Text is null, is none.
        /// </summary>
        public bool IsZahl()
        {
            if (string.IsNullOrEmpty(Text)) return false;
            for (int i = 0; i < Text.Length; i++)
            {
                int b = Text[i];
                if (!parent.digitChars.Contains(b)) return false;
            }
            return true;
        }

    }
}
