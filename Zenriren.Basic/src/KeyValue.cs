using System;

namespace Zenriren.Basic
{
    /// <summary>
    /// Entry of a KeyValueList; two entries are equal when their keys are, and they sort by key.
    /// </summary>
    public class KeyValue : IEquatable<KeyValue>, IComparable<KeyValue>
    {
        public string key;
        public object value;

        public KeyValue(string key) : this(key, null) { }

        public KeyValue(string key, object value)
        {
            this.key = key;
            this.value = value;
        }

        public bool Equals(KeyValue other)
        {
            return other != null && string.Equals(key, other.key);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as KeyValue);
        }

        public override int GetHashCode()
        {
            return key == null ? 0 : key.GetHashCode();
        }

        public int CompareTo(KeyValue other)
        {
            return string.Compare(key, other.key, StringComparison.CurrentCulture);
        }

        public override string ToString()
        {
            return key + ": " + value;
        }
    }

    /// <summary>
    /// Option entry: a key and the text shown for it.
    /// </summary>
    public class KeyDescr
    {
        public IComparable Key;
        public string Descr;
    }

    public class KeyDescrList : System.Collections.Generic.List<KeyDescr>
    {
    }
}
