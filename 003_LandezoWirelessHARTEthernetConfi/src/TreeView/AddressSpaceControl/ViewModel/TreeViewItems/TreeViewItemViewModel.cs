/*
 * Models one node of the WPF address-space tree, wrapping a ConfigElement and reporting selection
 * and expansion through PropertyChanged. AddTreeViewChildItems builds nodes top-down by matching
 * tree ids in a flat element list. A lazily loading node starts with a shared placeholder child
 * instead, which is swapped for LoadChildren's nodes the first time IsExpanded is set.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway;

namespace Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl.ViewModel.TreeViewItems
{
    /// <summary>
    /// A node of the address-space tree. A node that loads lazily holds a placeholder child until it
    /// is first expanded, then LoadChildren fills it.
    /// </summary>
    [System.Serializable]
    public class TreeViewItemViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// One shared instance, recognised by reference; it has no parent, no element and a null
        /// Children.
        /// </summary>
        private static readonly TreeViewItemViewModel Placeholder = new TreeViewItemViewModel();

        private bool isExpanded;
        private bool isSelected;

        private TreeViewItemViewModel()
        {
        }

        public TreeViewItemViewModel(TreeViewItemViewModel parent, bool lazyLoadChildren)
        {
            Parent = parent;
            Children = new ObservableCollection<TreeViewItemViewModel>();
            // The placeholder makes the tree show an expander before any real child exists.
            if (lazyLoadChildren)
            {
                Children.Add(Placeholder);
            }
        }

        /// <summary>
        /// Keeps subscribers, such as bound views, out of the serialized node.
        /// </summary>
        [field: System.NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public TreeViewItemViewModel Parent { get; private set; }

        public ConfigElement ElementConfiguration { get; set; }

        public ObservableCollection<TreeViewItemViewModel> Children { get; private set; }

        public string OpcName
        {
            // Nodes without an element, such as the placeholder, show an empty name; the setter
            // needs an element and throws without one.
            get { return ElementConfiguration == null ? string.Empty : ElementConfiguration.OpcName; }
            set
            {
                ElementConfiguration.OpcName = value;
                RaisePropertyChanged("OpcName");
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value) return;
                isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded != value)
                {
                    isExpanded = value;
                    RaisePropertyChanged("IsExpanded");
                }
                // Runs even when the value did not change: expanding a node expands every
                // ancestor, so a deep node becomes visible.
                if (isExpanded && Parent != null)
                {
                    Parent.IsExpanded = true;
                }
                // Checked on every set, including false, but it fires only once, because the
                // placeholder is gone afterwards.
                if (Children.Count == 1 && Children[0] == Placeholder)
                {
                    Children.Remove(Placeholder);
                    LoadChildren();
                }
            }
        }

        /// <summary>
        /// The base loads nothing, so a lazy node of a class that does not override this ends up
        /// childless.
        /// </summary>
        public virtual void LoadChildren()
        {
        }

        /// <summary>
        /// Adds a node for each element whose tree id is this node's tree id, a dot and its OPC name,
        /// and the nodes below it.
        /// </summary>
        public void AddTreeViewChildItems(IEnumerable<ConfigElement> elements)
        {
            if (elements == null) return;
            foreach (var element in elements)
            {
                // Direct children only: under "GW", "GW.F1" with OPC name F1 matches, while
                // "GW.F1.D" does not, since "GW.D" differs from its id.
                if (element.TreeItemId != ElementConfiguration.TreeItemId + "." + element.OpcName) continue;
                TreeViewItemViewModel child;
                var device = element as ConfigDevice;
                if (device == null)
                {
                    // Any element that is neither a device nor a folder makes this cast throw.
                    child = new FolderViewModel(this, (ConfigFolder)element);
                }
                else if (device.IsAdapter)
                {
                    child = new AdapterViewModel(this, device);
                }
                else
                {
                    child = new DeviceViewModel(this, device);
                }
                Children.Add(child);
                // The whole list is passed down, so the child's subtree is built depth first.
                child.AddTreeViewChildItems(elements);
            }
        }

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
