namespace Landezo.WirelessHART_Ethernet_Configurator.Content.VariableControl.ViewModel
{
    /// <summary>
    /// Choices of the identification interval combobox.
    /// </summary>
    public class ViewModelEnum
    {
        public enum UnitOfTime
        {
            Minutes1,
            Stunde1
        }
    }

    /// <summary>
    /// One entry of the identification interval combobox: the value and its localized text.
    /// </summary>
    public class ComboBoxItemMinutes
    {
        public ViewModelEnum.UnitOfTime ValueUnitOfTimeEnum { get; set; }

        public string ValueUnitOfTimeString { get; set; }
    }
}
