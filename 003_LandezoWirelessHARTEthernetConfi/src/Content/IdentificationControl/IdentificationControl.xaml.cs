using System.Windows.Controls;
using System.Windows.Data;
using Landezo.WirelessHART_Ethernet_Configurator.Content.IdentificationControl.ViewModel;

namespace Landezo.WirelessHART_Ethernet_Configurator.Content.IdentificationControl
{
    /// <summary>
    /// Shows the long tag and OPC name of the selected element; the OPC name is checked by
    /// IdentificationValidator against the element and its gateway.
    /// </summary>
    public partial class IdentificationControl : UserControl
    {
        public IdentificationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the element of viewModel and points the validator at it.
        /// </summary>
        public void Show(IdentificationControlViewModel viewModel)
        {
            DataContext = viewModel;
            var validator = (IdentificationValidator)BindingOperations.GetBinding(OpcNameBox, TextBox.TextProperty).ValidationRules[0];
            validator.ElementConfiguration = viewModel.ElementConfiguration;
            validator.GatewayConfig = viewModel.GatewayConfig;
        }
    }
}
