/*
 * Presents a configured adapter device as a tree item by reusing the device item's constructor, so
 * it joins the tree like a plain device.
 */
using Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway;

namespace Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl.ViewModel.TreeViewItems
{
    [System.Serializable]
    public class AdapterViewModel : DeviceViewModel
    {
        #region Constructor

        /// <summary>
        /// Takes the same parent item and device arguments as DeviceViewModel.
        /// </summary>
        public AdapterViewModel(TreeViewItemViewModel parentViewModel, ConfigDevice device)
            : base(parentViewModel, device)
        {

            ElementConfiguration = device;
        }

        #endregion // Constructor
    }
}
