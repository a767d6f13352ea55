using System;
using System.Collections.Generic;

namespace Landezo.WirelessHART_Ethernet_Common.Data
{
    /// <summary>
    /// A value received from the gateway with its validity and time stamp; it holds further items
    /// (a device's variables, the gateway's devices) that are invalidated with it.
    /// </summary>
    public class ValidationItem : IDisposable
    {
        public ValidationItem()
        {
            Items = new List<ValidationItem>();
        }

        public object Data { get; private set; }

        public bool IsValid { get; private set; }

        public DateTime TimeStamp { get; private set; }

        public List<ValidationItem> Items { get; private set; }

        /// <summary>
        /// Stores the data and marks it valid as of now.
        /// </summary>
        public virtual void SetValidationData(object data)
        {
            Data = data;
            IsValid = data != null;
            TimeStamp = DateTime.UtcNow;
        }

        /// <summary>
        /// Marks this item and every item it holds invalid; the last data stays for reading.
        /// </summary>
        public void Invalidate()
        {
            IsValid = false;
            foreach (var item in Items)
            {
                item.Invalidate();
            }
        }

        public void Dispose()
        {
            foreach (var item in Items)
            {
                item.Dispose();
            }
            Items.Clear();
        }
    }
}
