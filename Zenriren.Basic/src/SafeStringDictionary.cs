/*
 * Keeps a dictionary behind one lock and lets callers look up keys regardless of case and
 * surrounding spaces. A second map, from each trimmed lowercase key to the spelling actually
 * stored, translates every incoming key before it reaches the main dictionary. That way reads,
 * writes and removals for any spelling land on one entry. Keys and values are handed out as copies
 * taken under the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace Zenriren.Basic {

    public class SafeStringDictionary<TValue> {

        private object lockdown = new object();
        private Dictionary<string, TValue> _Dictionary = new Dictionary<string, TValue>();
        /// <summary>
        /// Maps each trimmed lowercase form to the spelling stored in _Dictionary, and both maps
        /// must change together.
        /// </summary>
        private Dictionary<string, string> lowerKeys = new Dictionary<string, string>();
        private bool updateLowerKeyDictNeeded = true;

        public SafeStringDictionary() {
        }

        /// <summary>
        /// Uses the given dictionary itself as storage, not a copy, and builds the lowercase map
        /// from its keys.
        /// </summary>
        public SafeStringDictionary(Dictionary<string, TValue> newDict) {
            lock (lockdown) {
                _Dictionary = newDict;
                updateLowerKeyDict_LOCKED();
            }
        }

        /// <summary>
        /// Rebuilds lowerKeys from scratch once, and the flag turns later calls into no-ops. Two
        /// stored keys that are equal after trimming and lowercasing, such as "A" and "a ", make
        /// Dictionary.Add throw here.
        /// </summary>
        private void updateLowerKeyDict_LOCKED() {
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            if (!updateLowerKeyDictNeeded) return;
            updateLowerKeyDictNeeded = false;
            log.Debug("-------------SAFE DICT: Create KeyDict with LowerKeys:" + _Dictionary.Count);
            lowerKeys = new Dictionary<string, string>();
            foreach (string dictKey in _Dictionary.Keys) {
                lowerKeys.Add(dictKey.Trim().ToLower(), dictKey);
            }
        }

        /// <summary>
        /// Returns the stored spelling when its trimmed lowercase form is known, and otherwise
        /// returns the key unchanged. For example, with "Name" stored, " NAME" resolves to "Name".
        /// A null key passes through as null.
        /// </summary>
        private string getKey_LOCKED(string key) {
            if (key == null) return key;
            string result = key;
            string lowerKey = result.Trim().ToLower();
            if (lowerKeys.ContainsKey(lowerKey)) {
                result = lowerKeys[lowerKey];
            }
            return result;
        }

        /// <summary>
        /// Records a spelling only if its lowercase form is new, so the first spelling used stays
        /// the stored one.
        /// </summary>
        private void addKey_LOCKED(string key) {
            string lowerKey = key.Trim().ToLower();
            if (!lowerKeys.ContainsKey(lowerKey)) {
                lowerKeys[lowerKey] = key;
            }
        }

        public bool TryGetValue(string key, out TValue value) {
            lock (lockdown) {
                return _Dictionary.TryGetValue(getKey_LOCKED(key), out value);
            }
        }

        public TValue this[string key] {
            get {
                lock (lockdown) {
                    return _Dictionary[getKey_LOCKED(key)];
                }
            }
            // Resolves the key first, so setting " name " after "Name" replaces the value under
            // "Name" instead of adding a second entry.
            set {
                lock (lockdown) {
                    _Dictionary[getKey_LOCKED(key)] = value;
                    addKey_LOCKED(key);
                }
            }
        }

        /// <summary>
        /// Returns the keys of a copy taken under the lock, so callers can enumerate them freely.
        /// </summary>
        public Dictionary<string, TValue>.KeyCollection Keys {
            get {
                lock (lockdown) {
                    return new Dictionary<string, TValue>(_Dictionary).Keys;
                }
            }
        }

        /// <summary>
        /// Drops both the value and its lowercase mapping, and a missing key is ignored.
        /// </summary>
        public void Remove(string key) {
            lock (lockdown) {
                string realKey = getKey_LOCKED(key);
                if (_Dictionary.ContainsKey(realKey)) _Dictionary.Remove(realKey);
                if (lowerKeys.ContainsKey(realKey.Trim().ToLower())) lowerKeys.Remove(realKey.Trim().ToLower());
            }
        }

        public bool ContainsKey(string key) {
            lock (lockdown) {
                string realKey = getKey_LOCKED(key);
                return _Dictionary.ContainsKey(realKey);
            }
        }

        public Dictionary<string, TValue> Get() {
            lock (lockdown) {
                return new Dictionary<string, TValue>(_Dictionary);
            }
        }

        public List<TValue> GetValueList() {
            lock (lockdown) {
                return _Dictionary.Values.ToList();
            }
        }

        public TValue[] GetValueArray() {
            lock (lockdown) {
                return _Dictionary.Values.ToArray();
            }
        }

        /// <summary>
        /// Returns false and leaves the value alone when ReplaceExisting is false and the key
        /// already exists in any case or spacing. Otherwise it stores the value and returns true.
        /// </summary>
        public bool Add(string key, TValue value, bool ReplaceExisting) {
            // The check and the set are one step under the lock (which the two calls take again).
            lock (lockdown) {
                if (!ReplaceExisting && ContainsKey(key)) {
                    return false;
                }
                this[key] = value;
                return true;
            }
        }

        public void Add(string key, TValue value) {
            Add(key, value, true);
        }

        public int Count {
            get {
                lock (lockdown) {
                    return _Dictionary.Count;
                }
            }
        }
    }
}
