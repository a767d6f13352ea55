/*
 * Picks the next command request to send from two round-robin lists: requests of the cached group
 * and requests of the delayed group. FindNext goes once through the cached list and then
 * alternates between the lists. Next checks the pick against the device and CommBusinessLogic, and
 * returns null when it may not go now. TrySetLastRequestDelayed and TrySetLastRequestCached move
 * the entry last chosen to the other list, so they rely on the stored indices still pointing at
 * it.
 */
using System.Collections.Generic;
using Landezo.WirelessHART_Ethernet_Common.Communication.BO.StateMachines;
using Landezo.WirelessHART_Ethernet_Common.Data;
using EH.OpcDa.Common.Logging;

namespace Landezo.WirelessHART_Ethernet_Common.Communication.BO
{
    internal class RequestScheduler
    {
        private readonly CommBusinessLogic commBusinessLogic;
        /// <summary>
        /// Entries leave a list only by moving to the other one; Reset clears indices and flags but
        /// keeps both lists.
        /// </summary>
        private readonly List<CommandRequestData> cachedCommands = new List<CommandRequestData>();
        private readonly List<CommandRequestData> delayedCommands = new List<CommandRequestData>();

        public RequestScheduler(CommBusinessLogic commBusinessLogic)
        {
            this.commBusinessLogic = commBusinessLogic;
            Reset();
        }

        private CommBusinessLogic CommBusinessLogic { get { return commBusinessLogic; } }

        private List<CommandRequestData> CachedCommands { get { return cachedCommands; } }

        private List<CommandRequestData> DelayedCommands { get { return delayedCommands; } }

        /// <summary>
        /// Index of the entry last returned from each list; -1 means none yet, so the next
        /// increment lands on 0.
        /// </summary>
        private int LastCachedIndex { get; set; }

        private int LastDelayedIndex { get; set; }

        /// <summary>
        /// Reset sets this to Delayed so that, with both lists filled, FindNext starts on the
        /// cached list.
        /// </summary>
        private RequestType LastRequestType { get; set; }

        private bool FirstScanCompleted { get; set; }

        public void AddRequest(CommandRequestData request)
        {
            if (request != null)
            {
                CachedCommands.Add(request);
            }
        }

        public void Reset()
        {
            LastCachedIndex = -1;
            LastDelayedIndex = -1;
            LastRequestType = RequestType.Delayed;
            FirstScanCompleted = false;
        }

        public CommandRequestData Next()
        {
            RequestType requestType;
            // FindNext advances the indices even when a later check rejects the request and null
            // is returned, so a rejected request waits for its next turn in the rotation.
            var request = FindNext(out requestType);

            if (request == null)
            {
                return null;
            }

            if (!request.Device.IsValid)
            {
                return null;
            }

            if (!CommBusinessLogic.RequestShouldBeSent(request))
            {
                return null;
            }

            if (CommBusinessLogic.IsUnderBurstConfiguration(request.Device))
            {
                return null;
            }

            bool isOnline;
            if (!request.Device.RequestCanBeSent(request, out isOnline))
            {
                return null;
            }

            // Only a delayed-group request for a device not reported online needs a free DR
            // buffer; TryAddDRBuffer is tried last, after every other check has passed.
            if (requestType == RequestType.Delayed && !isOnline && !CommBusinessLogic.TryAddDRBuffer())
            {
                Log.Debug(this, string.Format("Request cannot be sent because there are no free DR buffers: device: {0}, command: {1}", request.Device.DeviceIdentification.LongTag, request.Command));
                return null;
            }
            return request;
        }

        public void TrySetLastRequestDelayed(CommandRequestData request)
        {
            request.UnderDelayResponse = true;
            if (LastRequestType == RequestType.Cache)
            {
                // move it to delayed table
                var r = CachedCommands[LastCachedIndex];
                // The entry at LastCachedIndex is moved, not the argument, so this must follow the
                // Next call that chose it with no other FindNext in between.
                CachedCommands.RemoveAt(LastCachedIndex);
                DelayedCommands.Add(r);
                // Decrementing keeps the rotation in step because the following entry has shifted
                // into the freed slot. Example: removing index 2 of five sets the index to 1, so
                // the next pick is index 2, the former index 3.
                LastCachedIndex -= 1;
                Log.Debug(this, string.Format("A request changed type from cached to delayed: {0}", request));
                Log.Debug(this, string.Format("Current request types counts: cached {0}, delayed {1}", CachedCommands.Count, DelayedCommands.Count));
            }
        }

        public void TrySetLastRequestCached(CommandRequestData request)
        {
            request.UnderDelayResponse = false;

            if (LastRequestType == RequestType.Delayed)
            {
                // We are sending a request of the delayed group. Move it to cached table because the response has arrived
                var req = delayedCommands[LastDelayedIndex];
                DelayedCommands.RemoveAt(LastDelayedIndex);
                CachedCommands.Add(req);
                // Same adjustment as for the cached list; at index 0 it becomes -1 and the next
                // pick starts at 0.
                LastDelayedIndex -= 1;
                Log.Debug(this, string.Format("A request changed type from delayed to cached: {0}", request));
                Log.Debug(this, string.Format("Current request types counts: cached {0}, delayed {1}", CachedCommands.Count, DelayedCommands.Count));
            }
        }

        private CommandRequestData FindNext(out RequestType requestType)
        {
            requestType = RequestType.Cache; // default value that changes when a delayed response is selected.

            if (CachedCommands.Count == 0 && DelayedCommands.Count == 0)
            {
                return null;
            }
            else if (DelayedCommands.Count == 0)
            {
                LastRequestType = RequestType.Cache;
                LastCachedIndex = (LastCachedIndex + 1) % CachedCommands.Count;
                requestType = RequestType.Cache;
                return CachedCommands[LastCachedIndex];
            }
            else if (CachedCommands.Count == 0)
            {
                LastRequestType = RequestType.Delayed;
                LastDelayedIndex = (LastDelayedIndex + 1) % DelayedCommands.Count;
                requestType = RequestType.Delayed;
                return DelayedCommands[LastDelayedIndex];
            }
            else if ((!FirstScanCompleted && LastCachedIndex < CachedCommands.Count - 1) || LastRequestType == RequestType.Delayed)
            {
                LastRequestType = RequestType.Cache;
                LastCachedIndex = (LastCachedIndex + 1) % CachedCommands.Count;
                requestType = RequestType.Cache;
                if (LastCachedIndex == CachedCommands.Count - 1)
                {
                    FirstScanCompleted = true;
                }
                return CachedCommands[LastCachedIndex];
            }
            else
            {
                LastRequestType = RequestType.Delayed;
                LastDelayedIndex = (LastDelayedIndex + 1) % DelayedCommands.Count;
                requestType = RequestType.Delayed;
                return DelayedCommands[LastDelayedIndex];
            }
        }
    }
}
