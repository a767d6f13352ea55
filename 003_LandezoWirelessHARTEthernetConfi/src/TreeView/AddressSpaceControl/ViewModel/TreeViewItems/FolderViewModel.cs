/*
 * Presents one configuration folder as a tree item under its parent item, passing false to the
 * base constructor and keeping the folder as its configuration.
 */
using Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway;

namespace Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl.ViewModel.TreeViewItems
{
    [System.Serializable]
    public class FolderViewModel : TreeViewItemViewModel
    {
        #region Constructor

        public FolderViewModel(TreeViewItemViewModel parentViewModel, ConfigFolder folder)
            : base(parentViewModel, false)
        {
            ElementConfiguration = folder;
        }

        #endregion // Constructor
    }
}
