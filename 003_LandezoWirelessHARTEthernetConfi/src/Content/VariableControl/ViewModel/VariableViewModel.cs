/*
 * Exposes one configured device's command settings to a bound view. Each CmdN and CmdNActive
 * property reads the first command in ElementConfiguration.Commandos with ID N and writes every
 * command with that ID. While no configuration or command list is present, these properties fall
 * back to 0, false or an empty string. Request data for commands 9 and 33 travels as
 * semicolon-separated decimal bytes, built by GetRequestData and parsed back by SetRequestData.
 * MinutesEnum maps command 0's sampling interval to a one-minute or one-hour choice, and writes
 * the chosen interval to commands 0, 12, 13 and 20.
 */
using Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;

namespace Landezo.WirelessHART_Ethernet_Configurator.Content.VariableControl.ViewModel
{
    /// <summary>
    /// Replacing ElementConfiguration is the one step that refreshes every bound value at once; the
    /// individual setters only touch the commands they match.
    /// </summary>
    public class VariableViewModel : ConfigControlViewModel
    {
        /// <summary>
        /// Used only to read the combobox labels from its Resources. [NonSerialized] keeps it out
        /// of formatter-based serialization of this view model.
        /// </summary>
        [NonSerialized]
        private MainWindowControl mainWindowControl;
        /// <summary>
        /// Local copy of the device. The ElementConfiguration setter keeps it in step with the base
        /// class's ElementConfiguration.
        /// </summary>
        private ConfigDevice elementConfiguration;
        /// <summary>
        /// Leaves mainWindowControl null, so no time-unit list exists until Initialize is called.
        /// </summary>
        public VariableViewModel()
        {
        }

        public ConfigDevice ElementConfiguration
        {
            get
            {
                return this.elementConfiguration;
            }
            set
            {
                // Assigning the same instance again does nothing, so no notifications are raised
                // for it.
                if (this.elementConfiguration != value)
                {
                    // Runs before the new device is stored, which is harmless: it rebuilds the
                    // time-unit list from resources and reads no device data.
                    this.InitializeCombobox();
                    this.elementConfiguration = value;
                    base.ElementConfiguration = value;
                    // Notifies each dependent name so bound controls re-read all values from the
                    // new device in one pass.
                    this.RaisePropertyChanged("DeviceIdentification");
                    this.RaisePropertyChanged("LongTag");
                    this.RaisePropertyChanged("IsAdapter");
                    this.RaisePropertyChanged("Cmd0Active");
                    this.RaisePropertyChanged("Cmd1");
                    this.RaisePropertyChanged("Cmd1Active");
                    this.RaisePropertyChanged("Cmd2");
                    this.RaisePropertyChanged("Cmd2Active");
                    this.RaisePropertyChanged("Cmd3");
                    this.RaisePropertyChanged("Cmd3Active");
                    this.RaisePropertyChanged("Cmd9");
                    this.RaisePropertyChanged("Cmd9Active");
                    this.RaisePropertyChanged("Cmd9RequestData");
                    this.RaisePropertyChanged("Cmd33");
                    this.RaisePropertyChanged("Cmd33Active");
                    this.RaisePropertyChanged("Cmd33RequestData");
                    this.RaisePropertyChanged("Cmd48");
                    this.RaisePropertyChanged("Cmd48Active");
                    this.RaisePropertyChanged("MinutesEnum");
                }
            }
        }
        public bool Cmd0Active
        {
            // Reads IsActive of the first command with ID 0, or false when there is no such
            // command. There is no Cmd0 interval property because MinutesEnum owns command 0's
            // interval.
            get { return (this.ElementConfiguration == null) || (this.ElementConfiguration.Commandos == null) ? false : this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 0).Select(commandos => commandos.IsActive).FirstOrDefault(); }
            set
            {
                // Sets every command with ID 0 whose flag differs. The notification below is
                // raised even when nothing was written or no configuration is loaded.
                if (this.ElementConfiguration != null)
                    if (this.ElementConfiguration.Commandos != null)
                        foreach (var c in this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 0).Where(commandos => commandos.IsActive != value))
                            c.IsActive = value;
                this.RaisePropertyChanged("Cmd0Active");

            }
        }
        /// <summary>
        /// The getter returns the first ID 1 command's interval, or 0 when the configuration, list
        /// or command is missing. A stored 0 therefore looks the same as a missing command.
        /// </summary>
        [Required]
        public int Cmd1
        {
            get { return (this.ElementConfiguration == null) || (this.ElementConfiguration.Commandos == null) ? 0 : this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 1).Select(commandos => commandos.SamplingInterval).FirstOrDefault(); }
            set
            {
                // Writes all commands with ID 1, so duplicates of that ID stay equal. With no
                // match the value is dropped, and the getter still returns 0 after the
                // notification.
                if (this.ElementConfiguration != null)
                    if (this.ElementConfiguration.Commandos != null)
                        foreach (var c in this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 1).Where(commandos => commandos.SamplingInterval != value))
                            c.SamplingInterval = value;
                this.RaisePropertyChanged("Cmd1");
            }
        }
        public bool Cmd1Active
        {
            get { return (this.ElementConfiguration == null) || (this.ElementConfiguration.Commandos == null) ? false : this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 1).Select(commandos => commandos.IsActive).FirstOrDefault(); }
            set
            {
                // Same write-all rule as Cmd0Active, applied to command 1's flag.
                if (this.ElementConfiguration != null)
                    if (this.ElementConfiguration.Commandos != null)
                        foreach (var c in this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 1).Where(commandos => commandos.IsActive != value))
                            c.IsActive = value;
                this.RaisePropertyChanged("Cmd1Active");

            }
        }
        /// <summary>
        /// Same read-first, write-all pattern as Cmd1, for command 2.
        /// </summary>
        [Required]
        public int Cmd2
        {
            get { return (this.ElementConfiguration == null) || (this.ElementConfiguration.Commandos == null) ? 0 : this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 2).Select(commandos => commandos.SamplingInterval).FirstOrDefault(); }
            set
            {
                if (this.ElementConfiguration != null)
                    if (this.ElementConfiguration.Commandos != null)
                        foreach (var c in this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 2).Where(commandos => commandos.SamplingInterval != value))
                            c.SamplingInterval = value;
                this.RaisePropertyChanged("Cmd2");
            }
        }
        public bool Cmd2Active
        {
            get { return (this.ElementConfiguration == null) || (this.ElementConfiguration.Commandos == null) ? false : this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 2).Select(commandos => commandos.IsActive).FirstOrDefault(); }
            set
            {
                if (this.ElementConfiguration != null)
                    if (this.ElementConfiguration.Commandos != null)
                        foreach (var c in this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 2).Where(commandos => commandos.IsActive != value))
                            c.IsActive = value;
                this.RaisePropertyChanged("Cmd2Active");

            }
        }
        /// <summary>
        /// Same read-first, write-all pattern as Cmd1, for command 3.
        /// </summary>
        [Required]
        public int Cmd3
        {
            get { return (this.ElementConfiguration == null) || (this.ElementConfiguration.Commandos == null) ? 0 : this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 3).Select(commandos => commandos.SamplingInterval).FirstOrDefault(); }
            set
            {
                if (this.ElementConfiguration != null)
                    if (this.ElementConfiguration.Commandos != null)
                        foreach (var c in this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 3).Where(commandos => commandos.SamplingInterval != value))
                            c.SamplingInterval = value;
                this.RaisePropertyChanged("Cmd3");
            }
        }
        public bool Cmd3Active
        {
            get { return (this.ElementConfiguration == null) || (this.ElementConfiguration.Commandos == null) ? false : this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 3).Select(commandos => commandos.IsActive).FirstOrDefault(); }
            set
            {
                if (this.ElementConfiguration != null)
                    if (this.ElementConfiguration.Commandos != null)
                        foreach (var c in this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 3).Where(commandos => commandos.IsActive != value))
                            c.IsActive = value;
                this.RaisePropertyChanged("Cmd3Active");

            }
        }
        /// <summary>
        /// Same read-first, write-all pattern as Cmd1, for command 9.
        /// </summary>
        [Required]
        public int Cmd9
        {
            get { return (this.ElementConfiguration == null) || (this.ElementConfiguration.Commandos == null) ? 0 : this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 9).Select(commandos => commandos.SamplingInterval).FirstOrDefault(); }
            set
            {
                if (this.ElementConfiguration != null)
                    if (this.ElementConfiguration.Commandos != null)
                        foreach (var c in this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 9).Where(commandos => commandos.SamplingInterval != value))
                            c.SamplingInterval = value;
                this.RaisePropertyChanged("Cmd9");
            }
        }
        public bool Cmd9Active
        {
            get { return (this.ElementConfiguration == null) || (this.ElementConfiguration.Commandos == null) ? false : this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 9).Select(commandos => commandos.IsActive).FirstOrDefault(); }
            set
            {
                if (this.ElementConfiguration != null)
                    if (this.ElementConfiguration.Commandos != null)
                        foreach (var c in this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 9).Where(commandos => commandos.IsActive != value))
                            c.IsActive = value;
                this.RaisePropertyChanged("Cmd9Active");

            }
        }
        /// <summary>
        /// Text form of command 9's request bytes; bytes 1, 2 and 255 read as "1;2;255;", and the
        /// trailing ';' comes from GetRequestData.
        /// </summary>
        [Required]
        public string Cmd9RequestData
        {
            get { return (this.ElementConfiguration == null) || (this.ElementConfiguration.Commandos == null) ? string.Empty : this.GetRequestData(9); }
            set
            {
                if (this.ElementConfiguration != null)
                    if (this.ElementConfiguration.Commandos != null)
                    {
                        // Splitting "1;2;255;" gives "1", "2", "255" and an empty token, and
                        // SetRequestData drops the empty one, so the bytes round-trip. The
                        // notification is raised only when a command list exists.
                        this.SetRequestData(value.Split(';'), 9);
                        this.RaisePropertyChanged("Cmd9RequestData");
                    }
            }
        }
        /// <summary>
        /// Same read-first, write-all pattern as Cmd1, for command 33.
        /// </summary>
        [Required]
        public int Cmd33
        {
            get { return (this.ElementConfiguration == null) || (this.ElementConfiguration.Commandos == null) ? 0 : this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 33).Select(commandos => commandos.SamplingInterval).FirstOrDefault(); }
            set
            {
                if (this.ElementConfiguration != null)
                    if (this.ElementConfiguration.Commandos != null)
                        foreach (var c in this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 33).Where(commandos => commandos.SamplingInterval != value))
                            c.SamplingInterval = value;
                this.RaisePropertyChanged("Cmd33");
            }
        }
        public bool Cmd33Active
        {
            get { return (this.ElementConfiguration == null) || (this.ElementConfiguration.Commandos == null) ? false : this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 33).Select(commandos => commandos.IsActive).FirstOrDefault(); }
            set
            {
                if (this.ElementConfiguration != null)
                    if (this.ElementConfiguration.Commandos != null)
                        foreach (var c in this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 33).Where(commandos => commandos.IsActive != value))
                            c.IsActive = value;
                this.RaisePropertyChanged("Cmd33Active");

            }
        }
        /// <summary>
        /// Same text format and round-trip as Cmd9RequestData, for command 33's request bytes.
        /// </summary>
        [Required]
        public string Cmd33RequestData
        {
            get { return (this.ElementConfiguration == null) || (this.ElementConfiguration.Commandos == null) ? string.Empty : this.GetRequestData(33); }
            set
            {
                if (this.ElementConfiguration != null)
                    if (this.ElementConfiguration.Commandos != null)
                    {
                        this.SetRequestData(value.Split(';'), 33);
                        this.RaisePropertyChanged("Cmd33RequestData");
                    }
            }
        }
        /// <summary>
        /// Same read-first, write-all pattern as Cmd1, for command 48.
        /// </summary>
        [Required]
        public int Cmd48
        {
            get { return (this.ElementConfiguration == null) || (this.ElementConfiguration.Commandos == null) ? 0 : this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 48).Select(commandos => commandos.SamplingInterval).FirstOrDefault(); }
            set
            {
                if (this.ElementConfiguration != null)
                    if (this.ElementConfiguration.Commandos != null)
                        foreach (var c in this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 48).Where(commandos => commandos.SamplingInterval != value))
                            c.SamplingInterval = value;
                this.RaisePropertyChanged("Cmd48");
            }
        }
        public bool Cmd48Active
        {
            get { return (this.ElementConfiguration == null) || (this.ElementConfiguration.Commandos == null) ? false : this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 48).Select(commandos => commandos.IsActive).FirstOrDefault(); }
            set
            {
                if (this.ElementConfiguration != null)
                    if (this.ElementConfiguration.Commandos != null)
                        foreach (var c in this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 48).Where(commandos => commandos.IsActive != value))
                            c.IsActive = value;
                this.RaisePropertyChanged("Cmd48Active");

            }
        }
        /// <summary>
        /// Stays null until InitializeCombobox runs with a main window control. Each run assigns a
        /// new list rather than editing the existing one.
        /// </summary>
        public List<ComboBoxItemMinutes> UnitOfTimeListEnum { get; set; }
        public ViewModelEnum ViewModelEnum { get; set; }
        /// <summary>
        /// Holds the last unit read or set. The MinutesEnum getter overwrites it on every read, so
        /// the setter compares against the value the view last saw.
        /// </summary>
        private ViewModelEnum.UnitOfTime unitOfTimeEnum = ViewModelEnum.UnitOfTime.Minutes1;
        public ViewModelEnum.UnitOfTime MinutesEnum
        {
            get
            {
                // Reads command 0's interval: 60000 maps to Minutes1 and 3600000 (60 × 60000) to
                // Stunde1. Any other value, including 0 from a missing command, shows as Minutes1
                // without changing the stored interval.
                int value = this.GetDeviceIdentification();
                switch (value)
                {
                    case 60000:
                        unitOfTimeEnum = ViewModelEnum.UnitOfTime.Minutes1;
                        break;
                    case 3600000:
                        unitOfTimeEnum = ViewModelEnum.UnitOfTime.Stunde1;
                        break;
                    default:
                        unitOfTimeEnum = ViewModelEnum.UnitOfTime.Minutes1;
                        break;
                }

                return unitOfTimeEnum;

            }
            set
            {
                // Skips when the unit matches the cached one; because the getter refreshes the
                // cache, picking the displayed unit again writes nothing.
                if (unitOfTimeEnum != value)
                {
                    unitOfTimeEnum = value;
                    int deviceIdentification;
                    // Inverse of the getter's mapping: Minutes1 writes 60000 and Stunde1 writes
                    // 3600000, and any other enum value falls back to 60000.
                    switch (unitOfTimeEnum)
                    {
                        case ViewModelEnum.UnitOfTime.Minutes1:
                            deviceIdentification = 60000;
                            break;
                        case ViewModelEnum.UnitOfTime.Stunde1:
                            deviceIdentification = 3600000;
                            break;
                        default:
                            deviceIdentification = 60000;
                            break;
                    }
                    this.SetDeviceIdentification(deviceIdentification);
                    this.RaisePropertyChanged("MinutesEnum");
                }
            }
        }
        /// <summary>
        /// Stores the control whose resources hold the combobox labels and builds the list at once.
        /// If ElementConfiguration was set first, this call is the one that fills the list.
        /// </summary>
        public void Initialize(MainWindowControl mainControl)
        {
            this.mainWindowControl = mainControl;
            this.InitializeCombobox();
        }

        private void InitializeCombobox()
        {
            // Without a main window control the list is left as it was, which may be null.
            if (this.mainWindowControl != null)
            {
                // Builds the Minutes1 and Stunde1 entries from resource keys ComboboxValue1Minutes
                // and ComboboxValue1Hour; these are the only units MinutesEnum maps to intervals.
                this.UnitOfTimeListEnum = new List<ComboBoxItemMinutes>()
                {
                    new ComboBoxItemMinutes() { ValueUnitOfTimeEnum = ViewModelEnum.UnitOfTime.Minutes1, ValueUnitOfTimeString = this.mainWindowControl.Resources["ComboboxValue1Minutes"].ToString() },
                    new ComboBoxItemMinutes() { ValueUnitOfTimeEnum = ViewModelEnum.UnitOfTime.Stunde1, ValueUnitOfTimeString = this.mainWindowControl.Resources["ComboboxValue1Hour"].ToString() },
                };
                // A new list instance was assigned, so this notification is what makes the view
                // pick it up.
                this.RaisePropertyChanged("UnitOfTimeListEnum");
            }
        }

        /// <summary>
        /// Returns 60000 when no configuration or list exists, matching the Minutes1 default, but 0
        /// when the list has no command with ID 0.
        /// </summary>
        private int GetDeviceIdentification()
        {
            return (this.ElementConfiguration == null) || (this.ElementConfiguration.Commandos == null) ? 60000 : this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 0).Select(commandos => commandos.SamplingInterval).FirstOrDefault();
        }

        /// <summary>
        /// Applies one chosen interval to commands 0, 12, 13 and 20 together.
        /// </summary>
        private void SetDeviceIdentification(int deviceIdentification)
        {
            if (this.ElementConfiguration != null)
                if (this.ElementConfiguration.Commandos != null)
                    foreach (var c in this.ElementConfiguration.Commandos.Where(commandos => commandos.ID == 0 || commandos.ID == 12 || commandos.ID == 13 || commandos.ID == 20).Where(commandos => commandos.SamplingInterval != deviceIdentification))
                    {
                        c.SamplingInterval = deviceIdentification;
                        c.IsActive = true;
                    }
        }

        /// <summary>
        /// The caller must ensure ElementConfiguration and its Commandos are non-null; both
        /// request-data getters check this before calling.
        /// </summary>
        private string GetRequestData(int comando)
        {
            string requestData = string.Empty;

            // Takes the first command with the ID. With no match, data is null and the result is
            // an empty string.
            ObservableCollection<byte> data = this.ElementConfiguration.Commandos.Where(c => c.ID == comando).Select(c => c.RequestData).FirstOrDefault();

            if (data != null)
            {
                // Each byte becomes its invariant-culture decimal text followed by ';', so bytes
                // 10 and 0 give "10;0;".
                var array = data.ToArray();
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].ToString(CultureInfo.InvariantCulture).Length > 0)
                    {
                        requestData += array[i].ToString(CultureInfo.InvariantCulture) + ";";
                    }
                }
            }

            return requestData;
        }

        /// <summary>
        /// Replaces, rather than merges, the request bytes of every command with the ID. With no
        /// match nothing changes and no notification is raised.
        /// </summary>
        private void SetRequestData(string[] valueString, int comando)
        {
            foreach (var c in this.ElementConfiguration.Commandos.Where(c => c.ID == comando))
            {
                // Clearing first means an input with no valid token leaves an empty byte list.
                c.RequestData.Clear();

                for (int i = 0; i < valueString.Length; i++)
                {
                    byte validate;
                    // A token that fails to parse, such as the empty token after a trailing ';' or
                    // a number outside 0-255, is skipped. Valid tokens are still added in their
                    // original order.
                    if (byte.TryParse(valueString[i].ToString(CultureInfo.InvariantCulture), out validate) && (c.RequestData.Count <= i))
                    {
                        // Parses the trimmed token. byte.TryParse above already accepts
                        // surrounding whitespace under its default number style, so a token such
                        // as " 7" passes both calls.
                        c.RequestData.Add(byte.Parse(valueString[i].Trim()));
                    }
                }

                // Raised once per matching command under the name RequestData; the CmdNRequestData
                // setters then raise their own property name.
                this.RaisePropertyChanged("RequestData");
            }
        }
    }
}
