/*
 * Keeps an ordered list of key/value pairs that acts like a dictionary: the string-key members
 * find an entry by building a probe KeyValue from the key and using the list's own IndexOf. Adding
 * by key replaces the matching entry in place, so its position is kept, or appends a new one.
 * Lookups, the indexer and the constructors all go through this path.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zenriren.Basic
{
    public class KeyValueList : List<KeyValue>, IEnumerable<KeyValue>
    {
        public int IndexOf(string key)
        {
            return IndexOf(new KeyValue(key));
        }

        public bool Contains(string key)
        {
            return IndexOf(key) > -1;
        }

        public void Add(string key, Object value)
        {
            KeyValue myKV = new KeyValue(key, value);
            // Replacing at the found index keeps the entry's position in the list; only unmatched
            // keys are appended at the end.
            int i = IndexOf(key);
            if (i > -1)
            {
                this[i] = myKV;
            }
            else
            {
                Add(new KeyValue(key, value));
            }
        }

        public void Add(KeyValueList other)
        {
            // These calls go to List.Add(KeyValue), which appends without checking for a matching
            // key, so duplicate keys can be added.
            foreach (KeyValue kv in other)
                Add(kv);
        }

        public void Add(List<KeyValue> other)
        {
            foreach (KeyValue kv in other)
                Add(kv);
        }

        public bool Remove(string key)
        {
            return Remove(new KeyValue(key));
        }

        public Object Get(string key)
        {
            // A missing key gives index -1, and List's indexer throws ArgumentOutOfRangeException
            // rather than returning null.
            return this[IndexOf(key)].value;
        }

        public T Get<T>(string key)
        {
            return (T)Get(key);
        }

        public object this[string key]
        {
            get { return Get(key); }
            set { Add(key, value); }
        }

        public int IndexOfValue(object val)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].value.Equals(val))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Because this hides rather than overrides, calls through a List or object reference use
        /// the base ToString.
        /// </summary>
        public new string ToString()
        {
            string t = "";
            foreach (KeyValue kv in this)
            {
                t += kv.ToString() + "\r\n";
            }
            return t;
        }

        public string ToJson()
        {
            return Func.ToJson(this);
        }

        public static KeyValueList FromJson(string json)
        {
            Dictionary<string, object> d = fastJSON.JSON.Instance.ToObject<Dictionary<string, object>>(json);
            KeyValueList o = new KeyValueList();
            foreach (string key in d.Keys)
            {
                // Dictionary keys are distinct, so each key appends one entry in the dictionary's
                // enumeration order.
                o.Add(key, d[key]);
            }
            return o;
        }

        public KeyValueList() { }

        public KeyValueList(List<string> addList, bool sort)
        {
            // Each string becomes both key and value; a repeated string replaces the earlier
            // entry, so ["a","a"] gives one entry.
            foreach (string v in addList)
                this.Add(v, v);
            if (sort)
                this.Sort();
        }

        public KeyValueList(List<string> addListAndSort) : this(addListAndSort, true) { }

        public KeyValueList(string[] addList, bool sort)
        {
            foreach (string v in addList)
                this.Add(v, v);
            if (sort)
                this.Sort();
        }

        public KeyValueList(string[] addArrAndSort) : this(addArrAndSort, true) { }
    }
}
