using System.Collections.Generic;
using System.Linq;


namespace Zenriren.Basic
{
    /// <summary>
    /// Thread-safe wrapper around a Dictionary.
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    public class SafeDictionary<TKey, TValue>
    {
        /// <summary>
        /// Every member takes this lock, so single operations on the dictionary do not overlap.
        /// </summary>
        private object lockdown = new object();
        private Dictionary<TKey, TValue> _Dictionary = new Dictionary<TKey, TValue>();

        ///Constructor
        public SafeDictionary() { }

        ///Constructor
        public SafeDictionary(Dictionary<TKey, TValue> newDict)
        {
            lock (lockdown)
            {
                _Dictionary = newDict;
            }
        }

        ///gets a value based upon a key
        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (lockdown)
            {
                return _Dictionary.TryGetValue(key, out value);
            }
        }


        ///<summary> Gets or sets the value associated with the specified key.</summary>
        ///<param name="key">Key of type TKey that is used to retrieve a value</param>
        public TValue this[TKey key]
        {
            get
            {
                lock (lockdown)
                {
                    return _Dictionary[key];
                }
            }
            set
            {
                lock (lockdown)
                {
                    _Dictionary[key] = value;
                }
            }
        }

        ///<summary>Returns the keys of a copy taken under the lock</summary>
        /// <remarks>Use this method if you need to iterate through the keys</remarks>
        public Dictionary<TKey, TValue>.KeyCollection Keys
        {
            get
            {
                lock (lockdown)
                {
                    return new Dictionary<TKey, TValue>(_Dictionary).Keys;
                }
            }
        }

        ///<summary>Removes a key and the value assoicated from a dictionary</summary>
        ///<param name="key">Key of type TKey that is used to remove an object</param>
        public void Remove(TKey key)
        {
            lock (lockdown)
            {
                if (_Dictionary.ContainsKey(key))
                {
                    _Dictionary.Remove(key);
                }
            }
        }

        ///<summary>Determins whether a Key exists in a dictionary</summary>
        ///<returns>A bool value based upon whether the key exists.</returns>
        ///<param name="key">Key of type TKey that is used verify existence</param>
        public bool ContainsKey(TKey key)
        {
            lock (lockdown)
            {
                return _Dictionary.ContainsKey(key);
            }
        }

        ///<summary>Returns the current dictionary as a generic dictionary type</summary>
        ///<returns>A dictionary of pair key-value</returns>
        public Dictionary<TKey, TValue> Get()
        {
            lock (lockdown)
            {
                return new Dictionary<TKey, TValue>(_Dictionary);
            }
        }

        public List<TValue> GetValueList()
        {
            lock (lockdown)
            {
                return _Dictionary.Values.ToList();
            }
        }

        public TValue[] GetValueArray()
        {
            lock (lockdown)
            {
                return _Dictionary.Values.ToArray();
            }
        }

        ///<summary>Adds a new pair of key-value</summary>
        ///<param name="key">Key of type TKey</param>
        ///<param name="value">Value of type TValue</param>
        public void Add(TKey key, TValue value)
        {
            lock (lockdown)
            {
                _Dictionary[key] = value;
            }
        }

        public int Count
        {
            get
            {
                lock (lockdown)
                {
                    return _Dictionary.Count;
                }
            }
        }

    }

}
