/*
 * Builds the root of the tree from the gateway configuration: it has no parent, starts expanded,
 * and fills its children from the gateway's elements.
 */
using Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway;
using System;

namespace Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl.ViewModel.TreeViewItems
{
    [System.Serializable]
    public class GatewayViewModel : TreeViewItemViewModel
    {
        #region Constructor

        public GatewayViewModel(ConfigGateway gateway)
            : base(null, true)
        {
            ElementConfiguration = gateway;
            IsExpanded = true;
        }
        /// <summary>
        /// Only this item type overrides LoadChildren, and the base receives true here rather than
        /// false.
        /// </summary>
        public override void LoadChildren()
        {
            AddTreeViewChildItems(ElementConfiguration.Elements);
        }
        #endregion // Constructor
    }
}
