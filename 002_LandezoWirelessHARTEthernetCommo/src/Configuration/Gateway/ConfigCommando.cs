/*
 * Holds one configured gateway command as a byte ID, an active flag, a sampling interval and the
 * request bytes, serializable and observable by bindings. Each setter stores its value first and
 * then raises PropertyChanged with the property's own name, so a listener reading the property
 * sees the new value. No setter compares old and new values, so assigning an equal value still
 * raises the event.
 */
namespace Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway
{
    #region Using
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    #endregion

    /// <summary>
    /// Class defines a configured gateway command
    /// </summary>
    [Serializable]
    public class ConfigCommando : INotifyPropertyChanged
    {
        #region PropertyChanged
        /// <summary>
        /// Event raised when value changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises event on property change
        /// </summary>
        /// <param name="propertyName"></param>
        public void RaisePropertyChanged(string propertyName)
        {
            //To prevent NullRefException
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Properties
        /// <summary>
        /// Any byte from 0 to 255 is accepted; nothing checks it for uniqueness.
        /// </summary>
        public byte ID
        {
            get { return this.id; }
            set
            {
                this.id = value;
                this.RaisePropertyChanged("ID");
            }
        }

        public bool IsActive
        {
            get { return this.isActive; }
            set
            {
                this.isActive = value;
                this.RaisePropertyChanged("IsActive");
            }
        }

        /// <summary>
        /// No range check, so zero or negative values are stored as given.
        /// </summary>
        public int SamplingInterval
        {
            get { return this.samplingInterval; }
            set
            {
                this.samplingInterval = value;
                this.RaisePropertyChanged("SamplingInterval");
            }
        }

        public ObservableCollection<byte> RequestData
        {
            get { return this.requestData; }
            set
            {
                // Replacing the collection raises RequestData, but adding or removing bytes inside
                // it raises only the collection's own CollectionChanged, not this event.
                this.requestData = value;
                this.RaisePropertyChanged("RequestData");
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Create a new instance
        /// </summary>
        public ConfigCommando()
        {
            this.id = 0;
            this.isActive = false;
            // RequestData stays null until a collection is assigned, so readers must handle null.
            this.requestData = null;
            this.samplingInterval = 0;
        }
        #endregion

        #region Fields
        private byte id;
        private bool isActive;
        private int samplingInterval;
        private ObservableCollection<byte> requestData;
        #endregion
    }
}
