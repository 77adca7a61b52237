/*
 * Wraps a NameValueCollection, either one passed in or one built here, and reads keys as strings,
 * numbers, booleans, Guids or arrays. The typed getters return the default when the collection is
 * null or the key is absent, and log a failed conversion at debug level before returning the
 * default. InitByKeyValueString and JoinAsKeyValue read and write a single-string form that uses
 * URI-escaped keys and values. ToJson and ToDict export the current pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using log4net;
using System.Reflection;
using Zenriren.Basic;
using System.Web;
using System.Text.RegularExpressions;

namespace Zenriren.Web
{
    public class HtmlDictionary // represents a QueryString
    {
        /// <summary>
        /// When built from a passed collection this is the same instance, so Add changes the
        /// caller's collection.
        /// </summary>
        public NameValueCollection Collection;
        public void Add(string Key, string Value)
        {
            // Replaces the value of an existing key through the indexer instead of adding to it; a
            // key that is not found by an exact, case-sensitive match goes through Collection.Add.
            if (!Collection.AllKeys.Contains(Key))
            {
                Collection.Add(Key, Value);
            }
            else
            {
                Collection[Key] = Value;
            }
        }
        public int Count
        {
            get { return Collection.Count; }
        }
        public string[] AllKeys
        {
            get { return Collection.AllKeys; }
        }
        public string Key(int Index)
        {
            // An index past the end returns an empty string instead of throwing.
            if (Index < Count)
            {
                return Collection.Keys[Index];
            }
            return "";
        }

        /// <summary>
        /// Field separator and key/value separator both use '|'; "a|1||b|2" splits into the fields
        /// "a|1" and "b|2". Keys and values are written URI-escaped, so they hold no '|', and an
        /// empty value ("a|||b|2") still splits after "a|".
        /// </summary>
        public string DelimitterFields = "||";
        public char DelimitterEqual = '|';
        public HtmlDictionary(NameValueCollection nv)
        {
            Collection = nv;
        }
        public HtmlDictionary()
        {
            Collection = new NameValueCollection();
        }

        public HtmlDictionary(Dictionary<string, string> d)
        {
            Collection = new NameValueCollection();
            foreach (var s in d.Keys)
            {
                Collection.Add(s, d[s]);
            }
        }
        public HtmlDictionary(string KeyValueSplittetBy, char _delimiterEqual, string _delimitterFields)
        {
            // The delimiters must be set before parsing, because InitByKeyValueString reads them.
            this.DelimitterEqual = _delimiterEqual;
            this.DelimitterFields = _delimitterFields;
            InitByKeyValueString(KeyValueSplittetBy);
        }
        public HtmlDictionary(string KeyValueSplittetBy)
        {
            InitByKeyValueString(KeyValueSplittetBy);
        }

        /// <summary>
        /// Replaces the collection. Example: "a%7Cb|1||c|2" gives key "a|b" with value "1" and key
        /// "c" with value "2". A repeated key is added again and ends up with several values.
        /// </summary>
        public void InitByKeyValueString(string KeyValueSplittetBy)
        {
            var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            Collection = new NameValueCollection();
            // An empty input yields one empty field, which has no second part and is logged as an
            // error instead of being added.
            // A field separator followed by one more separator char ends an empty value, so the
            // split takes the later one.
            string fieldSplit = Regex.Escape(DelimitterFields) + "(?!" + Regex.Escape(DelimitterEqual.ToString()) + ")";
            var keyvalues = Regex.Split(KeyValueSplittetBy, fieldSplit);
            log.Debug("Found Fields in KVString: " + keyvalues.Length);
            foreach (string kv in keyvalues)
            {
                try
                {
                    // In "a|b|c" only "a" and "b" are used; a field with no separator throws on
                    // fields[1] and is logged.
                    string[] fields = kv.Split(DelimitterEqual);
                    Collection.Add(Uri.UnescapeDataString(fields[0]), Uri.UnescapeDataString(fields[1]));
                }
                catch (Exception)
                {
                    log.Error("Error splitting key/Value for '" + kv + "'");
                }
            }

        }

        public bool Contains(string property)
        {
            if (Collection == null) return false;
            return Collection.AllKeys.Contains(property);
        }
        /// <summary>
        /// A key with several values comes back comma-joined, so values 1 and 2 read as "1,2".
        /// </summary>
        public string GetString(string property, string defaultValue)
        {
            if (Collection == null) return defaultValue;
            if (Collection.AllKeys.Contains(property))
            {
                return Collection[property].ToString();
            }
            else
            {
                return defaultValue;
            }
        }
        public bool GetBoolean(string property)
        {
            if (Collection == null) return false;


            if (Collection.AllKeys.Contains(property))
            {
                // Unlike the numeric getters this has no catch, so a value other than true or
                // false, in any letter case, throws to the caller.
                return Convert.ToBoolean(Collection[property]);
            }

            return false;
        }

        public string GetString(string property)
        {
            if (Collection == null) return "";
            if (Collection.AllKeys.Contains(property))
            {
                return Collection[property].ToString();
            }
            else
            {
                return "";
            }
        }

        public string GetString(int Index)
        {
            if (Collection == null) return "";
            if (Index < Count)
            {
                return Collection[Index].ToString();
            }
            else
            {
                return "";
            }
        }


        public int GetInt(string property, int defaultValue)
        {
            var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            if (Collection == null) return defaultValue;
            if (Collection.AllKeys.Contains(property))
            {
                try
                {
                    // Values that overflow or are not whole numbers, such as "1.5" or
                    // "3000000000", are caught and give the default.
                    return Convert.ToInt32(Collection[property].ToString());
                }
                catch
                {
                    log.Debug("Property '" + property + "' contains no Int32: '" + Collection[property].ToString() + "'");

                    return defaultValue;
                }
            }
            else
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// The default is an int, widened to Int64.
        /// </summary>
        public Int64 GetInt64(string property, int defaultValue)
        {
            var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            if (Collection == null) return defaultValue;
            if (Collection.AllKeys.Contains(property))
            {
                try
                {
                    return Convert.ToInt64(Collection[property].ToString());
                }
                catch
                {
                    log.Debug("Property '" + property + "' contains no Int64: '" + Collection[property].ToString() + "'");

                    return defaultValue;
                }
            }
            else
            {
                return defaultValue;
            }
        }

        public Double GetDouble(string property, double defaultValue)
        {
            var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            if (Collection == null) return defaultValue;

            if (Collection.AllKeys.Contains(property))
            {
                try
                {
                    // Query and form values use the dot as decimal point whatever the server's
                    // culture, so "1.5" is 1.5.
                    return Convert.ToDouble(Collection[property].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    log.Debug("Property '" + property + "' contains no Double: '" + Collection[property].ToString() + "'");
                    return defaultValue;
                }
            }
            else
            {
                return defaultValue;
            }
        }

        public Guid GetGuid(string property, Guid defaultValue)
        {
            if (Collection == null) return defaultValue;
            var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            if (Collection.AllKeys.Contains(property))
            {
                try
                {
                    // A string that is not a Guid is caught and gives defaultValue.
                    return new Guid(Collection[property].ToString());
                }
                catch
                {

                    log.Debug("Property '" + property + "' contains no Guid: '" + Collection[property].ToString() + "'");
                    return defaultValue;
                }
            }
            else
            {
                return defaultValue;
            }
        }
        public string[] GetStringArray(string property)
        {
            string[] retarr = new string[] { };
            if (Collection == null) return retarr;

            if (Collection.AllKeys.Contains(property))
            {
                // Splits the comma-joined value, so a single value "x,y" also yields two entries.
                retarr = Collection[property].ToString().Split(',');
                return retarr;
            }
            else
            {
                return retarr;
            }
        }
        public string[] GetStringArray(int Index)
        {
            string[] retarr = new string[] { };
            if (Collection == null) return retarr;

            if (Index < Count)
            {
                // GetValues keeps multiple values apart without splitting on commas.
                retarr = Collection.GetValues(Index);
                return retarr;
            }
            else
            {
                return retarr;
            }
        }

        public void LogValues()
        {
            for (int i = 0; i < Count; i++)
            {
                string[] vals = GetStringArray(i);
                string fvals = "'" + string.Join("', '", vals) + "'";
                var log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                log.Debug("Key: '" + Key(i) + "' = '" + fvals + "'");
            }
        }
        /// <summary>
        /// for key1, key2, key3 output:  'key1|val1||key2|val2||key3|val3'
        /// </summary>
        /// <returns></returns>
        public string JoinAsKeyValue()
        {
            // Writes the form InitByKeyValueString reads, using this instance's delimiters; an
            // empty collection gives an empty string.
            string var = "";
            foreach (string key in Collection)
            {
                if (var.Length > 0)
                {
                    var += DelimitterFields;
                }
                // Multi-valued keys are written comma-joined and escaped, e.g. key "a" with 1 and 2
                // gives "a|1%2C2", read back as "1,2".
                var += Uri.EscapeDataString(key) + DelimitterEqual.ToString() + Uri.EscapeDataString(GetString(key));
            }
            return var;
        }
        public HtmlKeyValuePair[] ToHtmlKeyValueArray()
        {
            List<HtmlKeyValuePair> l = new List<HtmlKeyValuePair>();
            foreach (string key in Collection.AllKeys)
            {
                // Multi-valued keys become one comma-joined val.
                var p = new HtmlKeyValuePair() { key = key, val = GetString(key) };
                l.Add(p);
            }
            return l.ToArray();
        }
        public string ToJson()
        {
            var op = new fastJSON.JSONParameters();
            // Pairs whose val is null have no val property in the output.
            op.SerializeNullValues = false;
            op.UseFastGuid = false;
            op.UseExtensions = false;
            op.UseUTCDateTime = false;



            // Produces an array of objects, each with a key and a val property.
            return fastJSON.JSON.Instance.ToJSON(ToHtmlKeyValueArray(), op);
        }
        public Dictionary<string, string> ToDict()
        {
            Dictionary<string, string> l = new Dictionary<string, string>();
            foreach (string key in Collection.AllKeys)
            {
                // Multi-valued keys are stored comma-joined.
                l[key] = GetString(key);
            }
            return l;
        }
    }
    public class HtmlKeyValuePair
    {
        public string key { get; set; }
        public string val { get; set; }
    }
}
