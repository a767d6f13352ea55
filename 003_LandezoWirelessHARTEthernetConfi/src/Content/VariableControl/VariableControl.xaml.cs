using System.Windows.Controls;

namespace Landezo.WirelessHART_Ethernet_Configurator.Content.VariableControl
{
    /// <summary>
    /// Shows the polling commands of a device or adapter; its DataContext is a VariableViewModel.
    /// </summary>
    public partial class VariableControl : UserControl
    {
        public VariableControl()
        {
            InitializeComponent();
        }
    }
}
