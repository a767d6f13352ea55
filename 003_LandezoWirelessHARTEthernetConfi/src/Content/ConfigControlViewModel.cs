using System.ComponentModel;
using Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway;

namespace Landezo.WirelessHART_Ethernet_Configurator.Content
{
    /// <summary>
    /// Base of the content view models: the element shown, and its tree id and OPC name before the
    /// last rename, so that its children can follow.
    /// </summary>
    public class ConfigControlViewModel : INotifyPropertyChanged
    {
        public ConfigElement ElementConfiguration { get; set; }

        public string OldTreeViewID { get; set; }

        public string OldName { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
