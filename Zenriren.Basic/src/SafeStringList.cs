/*
 * Holds a set of strings behind one lock, treating spellings that differ only in case or
 * surrounding spaces as one item. A dictionary keyed by the trimmed lowercase form keeps the first
 * spelling added as its value, and later duplicates are skipped without notice.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenriren.Basic {

    public class SafeStringList : IDisposable {

        private object lockdown = new object();
        /// <summary>
        /// The key is the trimmed lowercase form, and the value is the spelling that was added
        /// first.
        /// </summary>
        private Dictionary<string, string> _dict = new Dictionary<string, string>();

        public SafeStringList() {
        }

        public SafeStringList(List<string> initList) {
            lock (lockdown) {
                AddArray_LOCKED(initList.ToArray());
            }
        }

        public SafeStringList(string[] initArr) {
            lock (lockdown) {
                AddArray_LOCKED(initArr);
            }
        }

        private void AddArray_LOCKED(string[] arr) {
            foreach (string item in arr) {
                Add_LOCKED(item);
            }
        }

        /// <summary>
        /// Keeps the first spelling, so adding "Apple" and then " apple" leaves one entry, "Apple".
        /// </summary>
        private void Add_LOCKED(string s) {
            string lowerKey = s.Trim().ToLower();
            if (!_dict.ContainsKey(lowerKey)) {
                _dict.Add(lowerKey, s);
            }
        }

        /// <summary>
        /// Returns the item at position ix in the dictionary's enumeration order, which IndexOf
        /// counts the same way.
        /// </summary>
        public string this[int ix] {
            get {
                lock (lockdown) {
                    return _dict.ElementAt(ix).Value;
                }
            }
        }

        public void Remove(string s) {
            lock (lockdown) {
                string lowerKey = s.Trim().ToLower();
                if (_dict.ContainsKey(lowerKey)) _dict.Remove(lowerKey);
            }
        }

        public bool Contains(string s) {
            lock (lockdown) {
                string lowerKey = s.Trim().ToLower();
                return _dict.ContainsKey(lowerKey);
            }
        }

        /// <summary>
        /// Returns a new list of the stored spellings.
        /// </summary>
        public List<string> Get() {
            lock (lockdown) {
                return _dict.Values.ToList();
            }
        }

        /// <summary>
        /// Walks the keys, counting until the trimmed lowercase form matches, and returns -1 if
        /// none does. The result lines up with the indexer.
        /// </summary>
        public int IndexOf(string s) {
            lock (lockdown) {
                string lowerKey = s.Trim().ToLower();
                int index = 0;
                foreach (string key in _dict.Keys) {
                    if (key == lowerKey) return index;
                    index++;
                }
                return -1;
            }
        }

        public void Add(string s) {
            lock (lockdown) {
                Add_LOCKED(s);
            }
        }

        public void AddRange(List<string> list) {
            lock (lockdown) {
                AddArray_LOCKED(list.ToArray());
            }
        }

        public int Count {
            get {
                lock (lockdown) {
                    return _dict.Count;
                }
            }
        }

        public void Dispose() {
            _dict = null;
        }
    }
}
