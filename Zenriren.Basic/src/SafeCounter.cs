/*
 * Wraps an int counter whose changes all run under one lock, so several threads can count up and
 * down. A waiting thread can poll until the count drops to zero or below.
 */
using System.Threading;

namespace Zenriren.Basic {
    public class SafeCounter {

        private int i = 0;
        private object mylock = new object();

        public SafeCounter() {
        }

        public int Inc() {
            lock (mylock) {
                i++;
                return i;
            }
        }

        public int Dec() {
            lock (mylock) {
                i--;
                return i;
            }
        }

        public void Set(int val) {
            lock (mylock) {
                i = val;
            }
        }

        public int Add(int val) {
            lock (mylock) {
                i += val;
                return i;
            }
        }

        public int Val {
            get {
                return i;
            }
        }

        public override string ToString() {
            return Val.ToString();
        }

        public void Reset() {
            lock (mylock) {
                i = 0;
            }
        }

        /// <summary>
        /// Polls Val every 50 ms on the calling thread and returns once the count is zero or
        /// negative, for example after each worker that called Inc has also called Dec.
        /// </summary>
        public void WaitWhileGreaterThanZero() {
            while (Val > 0) {
                Thread.Sleep(50);
            }
        }
    }
}
