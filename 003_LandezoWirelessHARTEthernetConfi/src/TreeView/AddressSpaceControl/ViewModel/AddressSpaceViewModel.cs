using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Landezo.WirelessHART_Ethernet_Configurator.Toolbox;
using Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl.ViewModel.TreeViewItems;

namespace Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl.ViewModel
{
    /// <summary>
    /// Base of the tree's view model: property notification and dragging a folder, device or
    /// adapter onto the node that is to hold it. The move itself is left to ItemDropped.
    /// </summary>
    [Serializable]
    public class AddressSpaceViewModel : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised with the dragged node and the node it was dropped on.
        /// </summary>
        [field: NonSerialized]
        public event Action<TreeViewItemViewModel, TreeViewItemViewModel> ItemDropped;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// True when target can hold source (ElementsHelper.CanHold) and is not below it.
        /// </summary>
        public static bool CanHold(TreeViewItemViewModel target, TreeViewItemViewModel source)
        {
            if (target == null || source == null) return false;
            for (var node = target; node != null; node = node.Parent)
            {
                if (node == source) return false;
            }
            return ElementsHelper.CanHold(target.ElementConfiguration, source.ElementConfiguration);
        }

        public void HandleTreeViewMouseMove(object sender, MouseEventArgs e)
        {
            var item = sender as TreeViewItem;
            if (item == null || e.LeftButton != MouseButtonState.Pressed || !item.IsSelected) return;
            var node = item.DataContext as TreeViewItemViewModel;
            if (node == null || node is GatewayViewModel) return;
            e.Handled = true;
            DragDrop.DoDragDrop(item, new DataObject(typeof(TreeViewItemViewModel), node), DragDropEffects.Move);
        }

        public void HandleTreeViewDragOver(object sender, DragEventArgs e)
        {
            var target = (sender as FrameworkElement)?.DataContext as TreeViewItemViewModel;
            var source = e.Data.GetData(typeof(TreeViewItemViewModel)) as TreeViewItemViewModel;
            e.Effects = CanHold(target, source) ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        public void HandleTreeViewDrop(object sender, DragEventArgs e)
        {
            var target = (sender as FrameworkElement)?.DataContext as TreeViewItemViewModel;
            var source = e.Data.GetData(typeof(TreeViewItemViewModel)) as TreeViewItemViewModel;
            e.Handled = true;
            if (CanHold(target, source) && source.Parent != target && ItemDropped != null)
            {
                ItemDropped(source, target);
            }
        }
    }
}
