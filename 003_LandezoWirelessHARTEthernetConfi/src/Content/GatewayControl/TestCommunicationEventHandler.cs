using System.Windows;

namespace Landezo.WirelessHART_Ethernet_Configurator.Content.GatewayControl{
/// <summary>
/// Represents the method that will handle change in test communication button.
/// </summary>
/// <param name="sender">The source of the event.</param>
/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
public delegate void TestCommunicationEventHandler(object sender, RoutedEventArgs e);
}
