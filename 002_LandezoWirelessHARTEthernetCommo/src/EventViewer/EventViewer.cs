/*
 * Logs event messages and throttles the copies sent to the Windows event log. Each message id in
 * the static dictionary has a format text and the time it last reached the event log. SendMessage
 * formats the text with the caller's args and logs it as an error. It also writes the text to the
 * event log, but only when more than an hour has passed since the last such write for that id.
 */
using System;
using System.Collections.Generic;
using Landezo.WirelessHART_Ethernet_Common.Enumerations;
using Landezo.WirelessHART_Ethernet_Common.Resources;
using EH.OpcDa.Common.Logging;

namespace Landezo.WirelessHART_Ethernet_Common.EventViewer
{
    public static class EventViewer
    {
        internal class Data
        {
            public DateTime DateTime
            {
                get;
                set;
            }

            public string Text
            {
                get;
                set;
            }
        }
        private static readonly Dictionary<WindowsMessageIds, Data> Collection;

        static EventViewer()
        {
            // Starting two hours back lets the first message of each id pass the one-hour check at
            // once.
            DateTime dateTime = DateTime.Now - TimeSpan.FromHours(2);

            Collection = new Dictionary<WindowsMessageIds, Data>
            {
                {WindowsMessageIds.BusAddressError, new Data{DateTime = dateTime, Text = Strings.BusAddressError}},
                {WindowsMessageIds.CommunicationError, new Data{DateTime = dateTime, Text = Strings.CommunicationError}},
                {WindowsMessageIds.CorruptedConfiguration, new Data{DateTime = dateTime, Text = Strings.CorruptedConfiguration}},
                {WindowsMessageIds.LongTagError, new Data{DateTime = dateTime, Text = Strings.LongTagError}},
                {WindowsMessageIds.MissingConfiguration, new Data{DateTime = dateTime, Text = Strings.MissingConfiguration}},
                {WindowsMessageIds.NetworkParameterError, new Data{DateTime = dateTime, Text = Strings.NetworkParameterError}},
                {WindowsMessageIds.OrderCodeError, new Data{DateTime = dateTime, Text = Strings.OrderCodeError}}
            };
        }


        public static void SendMessage(WindowsMessageIds windowsMessageId,
                                        params object[] args)
        {

            // Unknown ids do nothing. Any exception, such as a format text that needs more args
            // than were given, is swallowed here.
            try
            {
                Data data;
                if(Collection.TryGetValue(windowsMessageId, out data))
                {
                    string text = string.Format(Collection[windowsMessageId].Text, args);
                    Log.Error(typeof (EventViewer).FullName, text);

                    DateTime now = DateTime.Now;
                    // Example: a message written to the event log at time t is only logged if
                    // repeated 30 minutes later. A repeat 61 minutes after t is written again and
                    // resets the stored time.
                    if (now - TimeSpan.FromHours(1) > data.DateTime)
                    {
                        Collection[windowsMessageId].DateTime = now;
                        Log.WinEventError(null, text);
                    }


                }
            }
            catch (Exception)
            {
            }
        }
    }
}
