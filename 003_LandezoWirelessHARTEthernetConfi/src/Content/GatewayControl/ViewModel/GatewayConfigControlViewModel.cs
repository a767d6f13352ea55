/*
 * Exposes a gateway configuration object's connection settings as bindable properties. Each
 * property reads from and writes to the held ConfigGateway and raises a change notification under
 * its own name. Assigning a new ConfigGateway also passes it to the base class property and raises
 * notifications for all six setting names, so bound views re-read every field at once. While no
 * configuration is held, getters return an empty string or 0 and setters do nothing.
 */
using Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway;

namespace Landezo.WirelessHART_Ethernet_Configurator.Content.GatewayControl.ViewModel
{
    public class GatewayConfigControlViewModel : ConfigControlViewModel
    {

        /// <summary>
        /// Backing field, written only by the ElementConfiguration setter so that the base class
        /// property stays on the same object.
        /// </summary>
        private ConfigGateway elementConfiguration;
        public ConfigGateway ElementConfiguration
        {
            get { return this.elementConfiguration; }
            set
            {
                // If the value compares equal to the held one, the setter returns early and raises
                // no notifications.
                if (this.elementConfiguration == value) return;
                this.elementConfiguration = value;
                // The property of the same name on ConfigControlViewModel is set as well, so code
                // working through the base type sees this same configuration.
                base.ElementConfiguration = value;
                // These strings must match the property names below; renaming a property without
                // updating its string here leaves the view showing stale values after a new
                // configuration is assigned.
                this.RaisePropertyChanged("IpAddress");
                this.RaisePropertyChanged("Port");
                this.RaisePropertyChanged("BusAddress");
                this.RaisePropertyChanged("CommunicationTimeout");
                this.RaisePropertyChanged("MaxTimeoutRetryValue");
                this.RaisePropertyChanged("ConnectGatewayInterval");
            }
        }

        [System.ComponentModel.DataAnnotations.Required()]
        public string IpAddress
        {
            get
            {
                // An empty string rather than null is returned while no configuration is held.
                if (this.ElementConfiguration == null) return string.Empty;
                return this.ElementConfiguration.IpAddress;
            }
            set
            {
                // Without a configuration the assignment is discarded and no notification is
                // raised, so a value entered before a configuration is assigned is lost.
                if (this.ElementConfiguration == null) return;
                this.ElementConfiguration.IpAddress = value;
                this.RaisePropertyChanged("IpAddress");
            }
        }

        [System.ComponentModel.DataAnnotations.Required()]
        public int Port
        {
            get
            {
                if (this.ElementConfiguration == null) return 0;
                return this.ElementConfiguration.Port;
            }
            set
            {
                if (this.ElementConfiguration == null) return;
                // The value is written straight onto the held ConfigGateway, so anything else
                // holding that instance sees the change.
                this.ElementConfiguration.Port = value;
                this.RaisePropertyChanged("Port");
            }
        }

        [System.ComponentModel.DataAnnotations.Required()]
        public int BusAddress
        {
            get
            {
                if (this.ElementConfiguration == null) return 0;
                return this.ElementConfiguration.BusAddress;
            }
            set
            {
                if (this.ElementConfiguration == null) return;
                this.ElementConfiguration.BusAddress = value;
                this.RaisePropertyChanged("BusAddress");
            }
        }

        [System.ComponentModel.DataAnnotations.Required()]
        public int CommunicationTimeout
        {
            get
            {
                if (this.ElementConfiguration == null) return 0;
                return this.ElementConfiguration.CommunicationTimeout;
            }
            set
            {
                if (this.ElementConfiguration == null) return;
                this.ElementConfiguration.CommunicationTimeout = value;
                this.RaisePropertyChanged("CommunicationTimeout");
            }
        }

        [System.ComponentModel.DataAnnotations.Required()]
        public int MaxTimeoutRetryValue
        {
            get
            {
                if (this.ElementConfiguration == null) return 0;
                return this.ElementConfiguration.MaxTimeoutRetryValue;
            }
            set
            {
                if (this.ElementConfiguration == null) return;
                this.ElementConfiguration.MaxTimeoutRetryValue = value;
                this.RaisePropertyChanged("MaxTimeoutRetryValue");
            }
        }

        [System.ComponentModel.DataAnnotations.Required()]
        public int ConnectGatewayInterval
        {
            get
            {
                // Every int setting reads as 0 while no configuration is held, which a view cannot
                // tell apart from a stored 0.
                if (this.ElementConfiguration == null) return 0;
                return this.ElementConfiguration.ConnectGatewayInterval;
            }
            set
            {
                if (this.ElementConfiguration == null) return;
                this.ElementConfiguration.ConnectGatewayInterval = value;
                this.RaisePropertyChanged("ConnectGatewayInterval");
            }
        }
    }
}
