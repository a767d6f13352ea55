/*
 * Queue whose Enqueue and bool-returning Dequeue lock on SyncRoot, with Enqueue also signalling
 * the given AutoResetEvent to wake a waiting consumer. Dequeue returns false with a null element
 * on an empty queue instead of throwing.
 */
using System.Collections.Generic;
using System.Collections;
using System.Threading;

namespace Landezo.WirelessHART_Ethernet_Common.Data
{
    /// <summary>
    /// Synchronized queue with called new Dequeue returning bool.
    /// </summary>
    public class ExtendedQueue : Queue
    {
        public ExtendedQueue(AutoResetEvent autoResetEvent)
        {
            AutoResetEvent = autoResetEvent;
        }

        private AutoResetEvent AutoResetEvent { get; set; }

        /// <summary>
        /// Adds an object to the end of the System.Collections.Queue.
        /// </summary>
        public override void Enqueue(object obj)
        {
            lock (this.SyncRoot)
            {
                base.Enqueue(obj);
                // A null event is allowed; the queue then works without signalling.
                if (AutoResetEvent != null)
                {
                    // An AutoResetEvent merges several Sets made before a wait into one wake-up,
                    // so a consumer should drain the queue.
                    AutoResetEvent.Set();
                }
            }
        }

        public bool Dequeue(out object element)
        {
            lock (this.SyncRoot)
            {
                if (Count > 0)
                {
                    element = base.Dequeue();
                    return true;
                }
                else
                {
                    element = null;
                    return false;
                }
            }
        }
    }
}
