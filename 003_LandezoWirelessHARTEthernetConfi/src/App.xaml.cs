using System.Windows;

namespace Landezo.WirelessHART_Ethernet_Configurator
{
    /// <summary>
    /// Starts the configurator with its main window.
    /// </summary>
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            new MainWindowControl().Show();
        }
    }
}
