using Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl
{
    /// <summary>
    /// The AddressSpaceControl is representing the tree view inside the application
    /// Interaction logic for AddressSpaceControl.xaml
    /// </summary>
    public partial class AddressSpaceControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddressSpaceControl"/> class.
        /// </summary>
        public AddressSpaceControl()
        {
            // InitializeComponent also fills the GatewaysViewModel field from the named resource.
            // The Grid uses the same resource as its DataContext, so the handlers below and the
            // bindings share one view model instance.
            InitializeComponent();
        }

        /// <summary>
        /// The view model declared as the named resource of the control.
        /// </summary>
        internal GatewaysViewModel GatewaysViewModel
        {
            get { return (GatewaysViewModel)Resources["GatewaysViewModel"]; }
        }

        /// <summary>
        /// Handles the DragOver event of the treeView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
        private void treeView_DragOver(object sender, DragEventArgs e)
        {
            // These handlers are attached through the TreeViewItem container style, so sender is
            // the item under the pointer, not the TreeView. Drag events bubble, so an item's
            // parent items get the same event unless it is marked handled.
            GatewaysViewModel.HandleTreeViewDragOver(sender, e);
        }

        /// <summary>
        /// Handles the MouseMove event of the treeView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void treeView_MouseMove(object sender, MouseEventArgs e)
        {
            // This fires on every pointer move over an item, even with no button pressed.
            GatewaysViewModel.HandleTreeViewMouseMove(sender, e);
        }

        /// <summary>
        /// Handles the Drop event of the treeView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
        private void treeView_Drop(object sender, DragEventArgs e)
        {
            GatewaysViewModel.HandleTreeViewDrop(sender, e);
        }
    }
}
