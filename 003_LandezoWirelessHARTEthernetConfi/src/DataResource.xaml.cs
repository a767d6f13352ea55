/*
 * WPF user control whose constructor only calls InitializeComponent, which builds the control's
 * content from its matching XAML markup.
 */
namespace Landezo.WirelessHART_Ethernet_Configurator
{
    using System.Windows.Controls;
    using System.Windows;

    /// <summary>
    /// Interaction logic for DataResource.xaml
    /// </summary>
    public partial class DataResource : UserControl
    {
        #region Ctor
        public DataResource()
        {
            this.InitializeComponent();
        }
        #endregion
    }
}
