using Landezo.WirelessHART_Ethernet_Configurator.Content.GatewayControl.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Landezo.WirelessHART_Ethernet_Configurator.Content.GatewayControl
{
    /// <summary>
    /// This control displays the Gateway configuration of a gateway
    /// Interaction logic for GatewayConfigControl.xaml
    /// </summary>
    public partial class GatewayConfigControl : UserControl
    {
        /// <summary>
        /// Occurs when [test communication on click].
        /// </summary>
        public event TestCommunicationEventHandler TestCommunicationOnClick;

        /// <summary>
        /// Initializes a new instance of the <see cref="GatewayConfigControl"/> class.
        /// </summary>
        public GatewayConfigControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// test communication button was clicked
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            //call subscribers for the event
            if (TestCommunicationOnClick != null)
            {
                // The sender is this control rather than the Button, and the click's routed args
                // are passed on unchanged. With no subscribers, a click does nothing.
                TestCommunicationOnClick(this, e);
            }
        }
    }
}
