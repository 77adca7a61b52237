/*
 * Finds spans in Result that open with startTag and close with endTag, and replaces each span,
 * tags included, with new text. Get_Next searches from NextPosition, returns a Match holding the
 * start-tag index, the end-tag index and the text between them, and moves NextPosition past the
 * end tag. ReplaceMatch, which Match.Replace reaches through its parent, splices the new text into
 * Result and puts NextPosition right after it, so inserted text is not scanned again. Go_Start
 * restarts the scan at the beginning.
 */
using System;

namespace Zenriren.Basic
{
    public class StringMakroReplacer
    {



        
        public String Result { get; set; }

        public StringMakroReplacer(String _str)
            : this(_str, "<",">")
        {
            
        }
        public int NextPosition = 0;

        public String startTag = "<";
        public String endTag = "<";

        public bool dolog = false;


        public StringMakroReplacer(String _str, String _startTag, String _endTag)
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            Result = _str;
            startTag = _startTag;
            endTag = _endTag;
        }

        public void Go_Start()
        {
            NextPosition = 0;
        }

        public Match Get_Next()
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            if (dolog) logger.Debug("Search next '"+startTag+"' startingPos: " + NextPosition);
            
            // IndexOf throws when its start index is beyond the length, so this guard turns such a
            // position into a not-found Match.
            if(NextPosition > Result.Length){

                if (dolog) logger.Debug("No next Match, String end reached!");
                return new Match();
            }

            //search next startTag
            int firstStartPos = Result.IndexOf(startTag, NextPosition);

            if (firstStartPos < 0)
            {
                if (dolog) logger.Debug("No next Start-Match !");
                return new Match();
            }


            if (dolog) logger.Debug("Found next at:" + firstStartPos + ", search end...");

            //search next end
            int firstEndPos = Result.IndexOf(endTag, firstStartPos + startTag.Length);
            if (firstEndPos < 0)
            {
                if (dolog) logger.Debug("No next End-Match!");
                return new Match();
            }

            // Example: with Result "a<x>b", firstStartPos is 1 and firstEndPos is 3, so content is
            // "x" and NextPosition becomes 4.
            int contentStartPos = firstStartPos + startTag.Length;
            String content = Result.Substring(contentStartPos, firstEndPos - contentStartPos);

            Match ret = new Match(firstStartPos, firstEndPos, content);
            ret.parent = this;

            //jump the next start position
            NextPosition = firstEndPos + endTag.Length;

            return ret;
        }

        public void ReplaceMatch(Match match , String replaceString)
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


            // Positions come from the Match, so it must be taken from the current Result; a
            // replacement of another length shifts the text that older matches point to.
            String first = Result.Substring(0, match.start);

            int afterEndTag = match.end + endTag.Length;
            String last = Result.Substring(afterEndTag);

            if (dolog) logger.Debug("First: '" + first + "'");
            if (dolog) logger.Debug("Last: '" + last + "'");

            Result = first + replaceString + last;

            // Continuing the example, "YY" gives "a" + "YY" + "b" = "aYYb" and NextPosition 1 + 2
            // = 3.
            NextPosition = match.start + replaceString.Length;
        }


        public class Match
        {
            /// <summary>
            /// Found stays false for the parameterless constructor, which Get_Next returns when no
            /// complete tag pair is left.
            /// </summary>
            public bool Found = false;
            public int start = 0;
            public int end = 0;
            public String Content = "";

            public Match()
            {

            }


            public Match(int _start, int _end, String _content)
            {
                Found = true;
                start = _start;
                end = _end;
                Content = _content;
            }

            public StringMakroReplacer parent { get; set; }
            public void Replace(String replaceString)
            {
                parent.ReplaceMatch(this, replaceString);
            }
        }

    }



}
