/*
 * Presents one configured device as a tree item under its parent item, passing false to the base
 * constructor and keeping the device as its configuration.
 */
using Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway;

namespace Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl.ViewModel.TreeViewItems
{
    [System.Serializable]
    public class DeviceViewModel : TreeViewItemViewModel
    {
        #region Constructor

        public DeviceViewModel(TreeViewItemViewModel parentViewModel, ConfigDevice device)
            : base(parentViewModel, false)
        {
            ElementConfiguration = device;
        }
        #endregion // Constructor
    }
}
