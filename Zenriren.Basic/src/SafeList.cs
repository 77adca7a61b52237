/*
 * Wraps a List behind one lock, so each single operation on it runs alone across threads. Get
 * hands out a fresh copy of the contents, so callers can enumerate it while other threads change
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenriren.Basic {

    public class SafeList<TValue> : IDisposable {

        protected object lockdown = new object();
        protected List<TValue> _lst = new List<TValue>();

        public SafeList() {
        }

        /// <summary>
        /// Copies the given items in, so later changes to initList do not reach this list.
        /// </summary>
        public SafeList(List<TValue> initList) {
            lock (lockdown) {
                _lst.AddRange(initList);
            }
        }

        public TValue this[int ix] {
            get {
                lock (lockdown) {
                    return _lst[ix];
                }
            }
            set {
                lock (lockdown) {
                    _lst[ix] = value;
                }
            }
        }

        /// <summary>
        /// Removes only the first equal item, and a missing item is ignored instead of reported.
        /// </summary>
        public void Remove(TValue val) {
            lock (lockdown) {
                if (_lst.Contains(val)) _lst.Remove(val);
            }
        }

        public void RemoveAt(int ix) {
            lock (lockdown) {
                _lst.RemoveAt(ix);
            }
        }

        public bool Contains(TValue val) {
            lock (lockdown) {
                return _lst.Contains(val);
            }
        }

        /// <summary>
        /// Copies the items into a new list, so the caller's list stays stable while other threads
        /// add or remove items.
        /// </summary>
        public List<TValue> Get() {
            lock (lockdown) {
                return _lst.ToArray().ToList();
            }
        }

        public int IndexOf(TValue value) {
            lock (lockdown) {
                return _lst.IndexOf(value);
            }
        }

        /// <summary>
        /// Sorts in place with the default comparer of TValue.
        /// </summary>
        public void Sort() {
            lock (lockdown) {
                _lst.Sort();
            }
        }

        public void Add(TValue value) {
            lock (lockdown) {
                _lst.Add(value);
            }
        }

        public void AddRange(List<TValue> list) {
            lock (lockdown) {
                _lst.AddRange(list);
            }
        }

        public int Count {
            get {
                lock (lockdown) {
                    return _lst.Count;
                }
            }
        }

        public void Dispose() {
            _lst = null;
        }
    }
}
