using Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Landezo.WirelessHART_Ethernet_Configurator.Content.IdentificationControl.ViewModel
{
    /// <summary>
    /// Viewmodel for the identification control
    /// </summary>
    public class IdentificationControlViewModel : ConfigControlViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// the icon that will be displayed in the control (default = Field_Device_wAntenna_32x32.ico)
        /// </summary>
        private string iconName = "Resources\\Icons\\Field_Device_wAntenna_32x32.ico";
        /// <summary>
        /// holds the reference to the device configuration
        /// </summary>
        private ConfigElement elementConfiguration;

        /// <summary>
        /// holds the reference to the gateway configuration
        /// </summary>
        private ConfigGateway gatewayConfig;

        /// <summary>
        /// occurs when a property has been changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// gets or sets the DTM device configuration.
        /// used for the identification control to display the device configuration
        /// in the appropriate controls
        /// </summary>
        /// <value>
        /// The DTM device configuration.
        /// </value>
        public ConfigElement ElementConfiguration
        {
            get
            {
                return this.elementConfiguration;
            }
            set
            {
                // Assigning the element that is already set returns early, so no notifications are
                // raised.
                if (this.elementConfiguration == value)
                {
                    return;
                }

                //if it is a folder hide the long tag configuration
                if (value != null && value.GetType() == typeof(ConfigFolder))
                {
                    IsLongTagVisible = false; ;
                }
                else
                {
                    IsLongTagVisible = true;
                }

                this.elementConfiguration = value;
                // This property hides the base class member, so the base one is set explicitly to
                // point at the same element.
                base.ElementConfiguration = value;

                //needed to update the outside configuration
                RaisePropertyChanged("DeviceName");
                RaisePropertyChanged("OpcName");
                // IsLongTagVisible is an auto-property and raises nothing itself. This call is
                // what refreshes its binding.
                RaisePropertyChanged("IsLongTagVisible");
                RaisePropertyChanged("GatewayConfig");
                RaisePropertyChanged("ElementConfiguration");
            }
        }

        /// <summary>
        /// Gets or sets the gateway configuration.
        /// </summary>
        /// <value>
        /// The gateway configuration.
        /// </value>
        public ConfigGateway GatewayConfig
        {
            get
            {
                return this.gatewayConfig;
            }
            set
            {
                if (this.gatewayConfig == value)
                {
                    return;
                }

                this.gatewayConfig = value;

                //needed to update the outside configuration
                RaisePropertyChanged("GatewayConfig");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is long tag visible].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is long tag visible]; otherwise, <c>false</c>.
        /// </value>
        public bool IsLongTagVisible { get; set; }

        /// <summary>
        /// gets or sets the device name
        /// </summary>
        [Required]
        public String DeviceName
        {
            get
            {
                // With no element selected, the fields show empty text. Under [Required], an empty
                // string counts as missing.
                if (elementConfiguration == null)
                {
                    return string.Empty;
                }

                return elementConfiguration.DeviceName;
            }
            set
            {
                if (elementConfiguration != null)
                {
                    elementConfiguration.DeviceName = value;
                }
            }
        }

        /// <summary>
        /// gets or sets the opc namen
        /// </summary>
        [Required]
        public String OpcName
        {
            get
            {
                if (elementConfiguration == null)
                {
                    return string.Empty;
                }

                return elementConfiguration.OpcName;
            }
            set
            {
                if (elementConfiguration != null)
                {
                    // The item id and previous OPC name are stored before the overwrite. Moving
                    // them below the assignment would store the new name as the old one.
                    OldTreeViewID = elementConfiguration.TreeItemId;
                    OldName = elementConfiguration.OpcName;
                    elementConfiguration.OpcName = value;
                    RaisePropertyChanged("OpcName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the icon.
        /// </summary>
        /// <value>
        /// The name of the icon.
        /// </value>
        public string IconName
        {
            get
            {
                return this.iconName;
            }
            set
            {
                this.iconName = value;
                RaisePropertyChanged("IconName");
            }
        }

        /// <summary>
        /// raises the property changed
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        public void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
