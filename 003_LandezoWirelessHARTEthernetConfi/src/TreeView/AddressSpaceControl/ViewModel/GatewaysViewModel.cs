/*
 * Keeps the tree of gateway view models that the address-space tree view binds to. SetGatewayData
 * rebuilds the tree from one ConfigGateway, then selects and expands the item that matches the
 * element in the given config control. SetGatewayName relies on that tree already existing: it
 * updates the root name and searches the descendants for the selected element.
 */
using Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway;
using Landezo.WirelessHART_Ethernet_Configurator.Content;
using Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl.ViewModel.TreeViewItems;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl.ViewModel {
[Serializable]
public class GatewaysViewModel : AddressSpaceViewModel {
/// <summary>
/// Holds one gateway view model, rebuilt on each SetGatewayData call; it is built separately from
/// the instances placed in Gateways.
/// </summary>
private Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl.ViewModel.TreeViewItems.GatewayViewModel[] rootGateway;
private ObservableCollection<Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl.ViewModel.TreeViewItems.GatewayViewModel> gateways;

/// <summary>
/// The setter raises a change notification, so replacing the collection refreshes any binding.
/// </summary>
public ObservableCollection<Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl.ViewModel.TreeViewItems.GatewayViewModel> Gateways
{
  get {
    return gateways;
  }
  set {
    gateways = value;
    RaisePropertyChanged("Gateways");
  }
}

public GatewaysViewModel ()
  : base()
{
}

/// <summary>
/// Gateways must already hold an item, as SetGatewayData leaves it, or indexing item zero throws.
/// The root name is copied only when the gateway's OpcName equals the selected element's
/// TreeItemId.
/// </summary>
public void SetGatewayName (Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway.ConfigGateway gateway, ConfigControlViewModel configControlViewModel)
{
  if ((gateway.OpcName == configControlViewModel.ElementConfiguration.TreeItemId)) {
    Gateways [0].OpcName = gateway.OpcName;
  }
  SetChildrenName(Gateways [0].Children, configControlViewModel);
}

/// <summary>
/// Searches depth-first and returns true at the first child whose TreeItemId matches, which stops
/// the whole search. It only recurses into children that have children of their own.
/// </summary>
private bool SetChildrenName (IEnumerable<Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl.ViewModel.TreeViewItems.TreeViewItemViewModel> children, ConfigControlViewModel configControlViewModel)
{
  foreach (var child in children) {
    if ((child.ElementConfiguration.TreeItemId == configControlViewModel.ElementConfiguration.TreeItemId)) {
      child.OpcName = child.OpcName;
      return true;
    }
    else if (((child.Children.Count > 0) && SetChildrenName(child.Children, configControlViewModel))) {
      return true;
    }
  }
  return false;
}

public void SetGatewayData (Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway.ConfigGateway gateway, ConfigControlViewModel configControlViewModel)
{
  // The single gateway is wrapped in a one-element array so the same per-element code builds both
  // rootGateway and Gateways.
  Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway.ConfigGateway[] tempList = new Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway.ConfigGateway[1] {
  gateway};
  rootGateway = new Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl.ViewModel.TreeViewItems.GatewayViewModel[1];
  for (int i = 0; (i < tempList.Length); i ++) {
    rootGateway [i] = new Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl.ViewModel.TreeViewItems.GatewayViewModel(tempList [i]);
  }
  // The old collection is emptied and then nulled before the new one is assigned; each assignment
  // raises a notification.
  if ((Gateways != null)) {
    Gateways.Clear();
    Gateways = null;
  }
  Gateways = new System.Collections.ObjectModel.ObservableCollection<Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl.ViewModel.TreeViewItems.GatewayViewModel>(tempList.Select(g => new Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl.ViewModel.TreeViewItems.GatewayViewModel(g)).ToList());
  // With a null config control nothing is selected or expanded.
  if ((configControlViewModel != null)) {
    foreach (var deviceVm in Gateways) {
      if (SelectTreeViewItem(deviceVm.Children, configControlViewModel)) {
        deviceVm.IsExpanded = true;
      }
      // Without a matching child the gateway item is selected.
      else {
        deviceVm.IsSelected = true;
      }
    }
  }
}

private static bool SelectTreeViewItem (IEnumerable<Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl.ViewModel.TreeViewItems.TreeViewItemViewModel> treeViewItemViewModels, ConfigControlViewModel configControlViewModel)
{
  foreach (var treeViewItemVm in treeViewItemViewModels) {
    if (((treeViewItemVm.ElementConfiguration.TreeItemId == configControlViewModel.ElementConfiguration.TreeItemId) 
          && (treeViewItemVm.ElementConfiguration.OpcName == configControlViewModel.ElementConfiguration.OpcName))) {
      treeViewItemVm.IsSelected = true;
      treeViewItemVm.IsExpanded = true;
      return true;
    }
    else if (treeViewItemVm.IsSelected) {
      treeViewItemVm.IsSelected = false;
    }
    if (SelectTreeViewItem(treeViewItemVm.Children, configControlViewModel)) {
      treeViewItemVm.IsExpanded = true;
      return true;
    }
  }
  return false;
}
}
}
