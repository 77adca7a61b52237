/*
 * Splits inStr into words: a word is a run of characters whose codes are neither control codes 0
 * to 31 nor in wordBreakingChars, and each word records its start offset and its exclusive end
 * offset. The character sets are built lazily on first access and cached per instance. The SQL
 * methods first drop the dot from the break set so that dotted names stay one word, and that
 * removal lasts for every later call on the same instance, plain GetWords included. On top of the
 * word list, the class picks out reserved words, the table names and aliases after FROM, and the
 * word just before a cursor position.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Zenriren.Basic
{
    public class StringManager
    {
        public String inStr { get; set; }
        public String outStr { get; set; }

        public StringManager(String inputString)
        {
            this.inStr = inputString;
        }

        public HashSet<int> unViewableChars
        {
            get {

                if (_unViewableChars == null)
                {
                    _unViewableChars = new HashSet<int>();
                    for (int i = 0; i < 32 ; i++ ) _unViewableChars.Add(i);
                }

                return _unViewableChars;
            }
        }
        HashSet<int> _unViewableChars { get; set; }

        /// <summary>
        /// Duplicate codes in the array collapse into a single set entry.
        /// </summary>
        public HashSet<int> wordBreakingChars
        {
            get
            {

                if (_wordBreakingChars == null)
                {
                    _wordBreakingChars = new HashSet<int>();
                    // http://www.google.com/search?q=list+of+visible+ascii+characters
                    int[] viewableChars = new int[] { 
                        32,160
                        ,47,92,124,126,194
                        ,44,46,40,41,60,62,123,125,91,93
                        ,42,43,38,58,59,61,63,34,39,96,194
                    };
                    foreach (int b in viewableChars) _wordBreakingChars.Add(b);
                }

                return _wordBreakingChars;
            }
        }
        HashSet<int> _wordBreakingChars { get; set; }

        public HashSet<int> digitChars
        {
            get
            {
                if (_digitChars == null)
                {
                    _digitChars = new HashSet<int>();
                    int[] viewableChars = new int[] { 
                        48,49,50,51,52,53,54,55,56,57
                        ,46,44,43,45                                                
                    };
                    foreach (int b in viewableChars) _digitChars.Add(b);
                }
                return _digitChars;
            }
        }
        HashSet<int> _digitChars { get; set; }

        public List<StringManagerWord> GetWords()
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            List<StringManagerWord> ret = new List<StringManagerWord>();

            

            // foundStart is -1 outside a word; otherwise it is the index where the current word
            // began. Example: in a six-character string with break characters at indices 2 and 3,
            // index 0 opens a word, index 2 closes it as 0 to 2, index 3 is skipped, and index 4
            // opens a word that the end of the loop closes as 4 to 6.
            int foundStart = -1;
            for (int i = 0; i < inStr.Length; i++)
            {                
            
                int charInt = (int)inStr[i];
                bool isUnviewable = (unViewableChars.Contains(charInt));
                bool isWordBreakChar = (wordBreakingChars.Contains(charInt));

                if (foundStart >= 0)
                {
                    //ende Wort gefunden
                    if (isUnviewable || isWordBreakChar)
                    {
                        ret.Add(new StringManagerWord(foundStart, i, this));
                        foundStart = -1;
                    }
                }
                else
                {
                    //noch nicht in Wort, start suchen
                    if (isUnviewable) continue;
                    else if (isWordBreakChar) continue;
                    else foundStart = i;
                }

            }

            //reststring noch vorhanden
            if (foundStart >= 0)
            {
                // A word that runs to the end of the string has no break character after it, so it
                // is closed here with inStr.Length as its end.
                ret.Add(new StringManagerWord(foundStart, inStr.Length, this));
            }


            //und index korrigieren   
            for (int i = 0; i < ret.Count; i++)
                ret[i].Position = i;

            return ret;
        }


        public List<StringManagerWord> GetWords_SQL()
        {

            //cobine 3'3 = 3,3
            wordBreakingChars.Remove(46);   //dot / Punkt
            // Because the dot is taken out of the set first, a name or a number that contains a
            // dot stays one word.
            return GetWords();
        }

        public HashSet<String> sqlReserved
        {
            get
            {
                if (_sqlReserved == null)
                {
                    _sqlReserved = new HashSet<string>(new String[] { "select","from","as","left","join","on","where","order","by"
                                                                        ,"and","or","inner"
                                                                        ,"trim","between"
                                                                        ,"isnull"
                                                                        
                    });
                }
                return _sqlReserved;
            }
        }
        HashSet<String> _sqlReserved { get; set; }


        public List<StringManagerWord> GetWords_SQL_Reserved()
        {
            List<StringManagerWord> all = GetWords_SQL();
            List<StringManagerWord> ret = new List<StringManagerWord>();
            foreach(StringManagerWord sw in all)
            {
                // Text is never null here, because GetWords only builds words whose start lies
                // below their end; ToLower makes the match ignore case.
                if(sqlReserved.Contains(sw.Text.ToLower()))
                    ret.Add(sw);
            }
            return ret;
        }

        public List<String> GetWords_SQL_RelTable(out Dictionary<String,String> tableAlias)
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            List<StringManagerWord> sqlWords = GetWords_SQL();

            tableAlias = new Dictionary<string, string>();

            List<String> ret = new List<string>();

            // inFrom is true from the first from up to the next where or order; a second from
            // inside that range falls through and is skipped as a reserved word.
            Boolean inFrom = false;
            // ignoreFollowing counts the words still to skip; on sets it to 2, so on and the two
            // words after it are dropped.
            int ignoreFollowing = 0;
            for (int i = 0; i < sqlWords.Count;i++)
            {
                if(ignoreFollowing > 0){
                    --ignoreFollowing;
                    continue;
                }

                StringManagerWord w = sqlWords[i];
                String word = w.Text.ToLower();
                if (inFrom == false && word.Equals("from"))
                {
                    inFrom = true;
                }
                else if (word.Equals("where") || word.Equals("order"))
                {
                    inFrom = false;
                }
                else
                {
                    if (inFrom)
                    {
                        if (word.Equals("on"))
                        {
                            ignoreFollowing = 2;
                            continue;
                        }

                        if (sqlReserved.Contains(word)) { continue; }
                        if (w.IsZahl()) { continue; }
                        if (w.Text[0] == '@') { continue; }
                        if (word.IndexOf('.') > -1) { continue;                         }
                        

                        // i is at least 1 here, because only an earlier word can set inFrom. When
                        // the previous word is as, the word two back is the table and this word
                        // its alias, stored as table to alias. Example: "from orders as o join
                        // items where" gives the list orders, items and the map entry orders to o.
                        if (sqlWords[i - 1].Text.Equals("as",StringComparison.CurrentCultureIgnoreCase))
                        {
                            tableAlias[sqlWords[i - 2].Text] = w.Text;                            
                        }
                        else
                        {
                            ret.Add(w.Text);
                        }
                    }
                }

            }
            // Tables that appear only as keys of the alias map are appended when they are not
            // already in the list.
            foreach (String a in tableAlias.Keys)
                if (!ret.Contains(a))
                    ret.Add(a);

            return ret;
        }

        //liefert die Zeile node !VOR! der aktuellen pos,
        //die pos wird als ende des tatsächlich eingegebenen angenommen

        public StringManagerWord GetLastSqlWord(int actPos)
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            // With the dot removed, a dotted name before the cursor comes back whole; as in the
            // SQL methods, the change holds for the rest of this instance.
            wordBreakingChars.Remove(46);
            try
            {
                //eine position frühere Zeichen anschauen
                actPos--;

                logger.Debug("Start Pos: " + actPos);
                // Without a separator the word starts at index 0. On an out-of-range error that is
                // logged, the result is the empty word from 0 to 0, whose Text stays null.
                for (int i = actPos ; i >= 0; i--)
                {
                    int charInt = inStr[i];

                    bool isUnviewable = (unViewableChars.Contains(charInt));
                    bool isWordBreakChar = (wordBreakingChars.Contains(charInt));

                    logger.Debug("Analyse '" + inStr[i] + "' > Unview:" + isUnviewable + ", wordBreak:" + isWordBreakChar);
                    if (isUnviewable || isWordBreakChar)
                    {
                        logger.Debug("Found Positions: " + (i + 1) + "-" + actPos);
                        // The end is exclusive, so the word runs from just after the break
                        // character up to the character before the cursor. Example: a cursor at 5
                        // in a string whose index 2 is a break character scans indices 4, 3 and 2
                        // and returns the word 3 to 5. A cursor directly after a break character
                        // gives start equal to end and a null Text.
                        StringManagerWord lastWord = new StringManagerWord(i + 1, actPos + 1, this);
                        logger.Debug("Found Last Word: '" + lastWord.Text + "'");
                        return lastWord;
                    }
                }
                return new StringManagerWord(0, actPos + 1, this);
            }
            catch (Exception ex)
            {
                logger.Error(NetBaseObjects.PpString(ex));
            }

            //""
            return new StringManagerWord(0, 0, this);

        }
    }
}
