/*
 * View model for the toolbar and menu, bound by a view that reads its enable flags and recent-file
 * items and calls its click handlers. Each menu flag property stores a bool and raises
 * PropertyChanged with its own name, so a bound control re-reads it. The recent-files path goes
 * from the LastOpenedFileList property to the computed LastOpenedFileListItems, and only the
 * second name is announced. The language handlers switch the Infralution CultureManager's UI
 * culture to a fixed culture name. The About handler opens a dialog.
 */
namespace Landezo.WirelessHART_Ethernet_Configurator.Toolbar.ToolbarControl.ViewModel
{
    using System.Globalization;
    using Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway;
    using EH.Opc.AboutBox;
    using Infralution.Localization.Wpf;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Windows;

    public class ToolbarViewModel : INotifyPropertyChanged
    {
        #region Private Variables
        /// <summary>
        /// Backing store for LastOpenedFileList and the only source of LastOpenedFileListItems; it
        /// stays null until assigned.
        /// </summary>
        private LastOpenedFileList lastOpenedFileList;
        /// <summary>
        /// Menu -> File -> Save
        /// </summary>
        private bool menuSaveIsEnabled;
        /// <summary>
        /// Menu -> Edit -> Paste
        /// </summary>
        private bool menuPasteIsEnabled;
        /// <summary>
        /// Menu -> Edit -> Add
        /// </summary>
        private bool menuAddIsEnabled;
        /// <summary>
        /// Menu -> Edit -> Cut
        /// </summary>
        private bool menuCutIsEnabled;
        /// <summary>
        /// Menu -> Edit -> Delete
        /// </summary>
        private bool menuDeleteIsEnabled;
        /// <summary>
        /// Menu -> Edit -> Copy
        /// </summary>
        private bool menuCopyIsEnabled;
        /// <summary>
        /// Menu -> File -> Recent
        /// </summary>
        private bool menuRecentIsEnabled;
        /// <summary>
        ///  Menu -> File -> Add -> Folder
        /// </summary>
        private bool menuAddFolderIsEnabled;
        /// <summary>
        ///  Menu -> Edit -> Add -> Device
        /// </summary>
        private bool menuAddDeviceIsEnabled;
        /// <summary>
        ///  Menu -> Edit -> Add -> Adapter
        /// </summary>
        private bool menuAddAdapterIsEnabled;
        #endregion

        public LastOpenedFileList LastOpenedFileList
        {
            get
            {
                return this.lastOpenedFileList;
            }
            set
            {
                // Assigning the same value again returns here, so no notification is raised.
                if (this.lastOpenedFileList == value)
                {
                    return;
                }

                this.lastOpenedFileList = value;
                // Announces the derived items property rather than LastOpenedFileList, because the
                // items are computed from this field on every read; no notification is ever raised
                // under the name LastOpenedFileList itself.
                this.RaisePropertyChanged("LastOpenedFileListItems");
            }
        }

        /// <summary>
        /// Has no backing field. Each get calls GetLastFileListSortedByDescending again, so it
        /// reflects the list's contents at the time of reading. It returns null while no list is
        /// assigned.
        /// </summary>
        public List<LastOpenedFile> LastOpenedFileListItems
        {
            get
            {
                if (this.LastOpenedFileList == null)
                {
                    return null;
                }

                return this.LastOpenedFileList.GetLastFileListSortedByDescending();
            }
        }

        #region Menu Properties

        /// <summary>
        /// Unlike LastOpenedFileList, this setter and the other menu flag setters raise
        /// PropertyChanged even when the new value equals the old one.
        /// </summary>
        public bool MenuPasteIsEnabled
        {
            get
            {
                return this.menuPasteIsEnabled;
            }

            set
            {
                this.menuPasteIsEnabled = value;
                // The string must match the property name exactly; a misspelled name raises an
                // event that no binding reacts to, so bound controls keep their old enabled state.
                this.RaisePropertyChanged("MenuPasteIsEnabled");
            }
        }

        public bool MenuAddIsEnabled
        {
            get
            {
                return this.menuAddIsEnabled;
            }

            set
            {
                this.menuAddIsEnabled = value;
                this.RaisePropertyChanged("MenuAddIsEnabled");
            }
        }

        public bool MenuAddFolderIsEnabled
        {
            get
            {
                return this.menuAddFolderIsEnabled;
            }

            set
            {
                this.menuAddFolderIsEnabled = value;
                this.RaisePropertyChanged("MenuAddFolderIsEnabled");
            }
        }

        public bool MenuAddDeviceIsEnabled
        {
            get
            {
                return this.menuAddDeviceIsEnabled;
            }

            set
            {
                this.menuAddDeviceIsEnabled = value;
                this.RaisePropertyChanged("MenuAddDeviceIsEnabled");
            }
        }

        public bool MenuAddAdapterIsEnabled
        {
            get
            {
                return this.menuAddAdapterIsEnabled;
            }

            set
            {
                this.menuAddAdapterIsEnabled = value;
                this.RaisePropertyChanged("MenuAddAdapterIsEnabled");
            }
        }

        public bool MenuCutIsEnabled
        {
            get
            {
                return this.menuCutIsEnabled;
            }

            set
            {
                this.menuCutIsEnabled = value;
                this.RaisePropertyChanged("MenuCutIsEnabled");
            }
        }

        public bool MenuDeleteIsEnabled
        {
            get
            {
                return this.menuDeleteIsEnabled;
            }

            set
            {
                this.menuDeleteIsEnabled = value;
                this.RaisePropertyChanged("MenuDeleteIsEnabled");
            }
        }

        public bool MenuCopyIsEnabled
        {
            get
            {
                return this.menuCopyIsEnabled;
            }

            set
            {
                this.menuCopyIsEnabled = value;
                this.RaisePropertyChanged("MenuCopyIsEnabled");
            }
        }

        public bool MenuSaveIsEnabled
        {
            // Same pattern as the flags above, written in a compact form.
            get { return this.menuSaveIsEnabled; }
            set
            {
                this.menuSaveIsEnabled = value;
                this.RaisePropertyChanged("MenuSaveIsEnabled");
            }
        }

        public bool MenuRecentIsEnabled
        {
            get { return this.menuRecentIsEnabled; }
            set
            {
                this.menuRecentIsEnabled = value;
                this.RaisePropertyChanged("MenuRecentIsEnabled");
            }
        }
        #endregion

        /// <summary>
        /// Has the (object, RoutedEventArgs) shape of a routed event handler, so it can be attached
        /// to a menu item's Click. Each call creates a new AboutBox and shows it through
        /// ShowDialog.
        /// </summary>
        public void HandleAbout(object sender, RoutedEventArgs args)
        {
            var aboutBox = new AboutBox();
            aboutBox.ShowDialog();
        }

        /// <summary>
        /// Compares by culture name and assigns only on a difference. If UICulture.Name is "en-US",
        /// nothing happens. If it is "de-DE", a new en-US CultureInfo is assigned. The other
        /// language handlers follow the same rule with their own names.
        /// </summary>
        public void HandleEnglish(object sender, RoutedEventArgs args)
        {
            if (CultureManager.UICulture.Name != "en-US")
            {
                CultureInfo culture = new CultureInfo("en-US");
                CultureManager.UICulture = culture;
            }
        }

        public void HandleFrench(object sender, RoutedEventArgs args)
        {
            if (CultureManager.UICulture.Name != "fr-FR")
            {
                CultureInfo culture = new CultureInfo("fr-FR");
                CultureManager.UICulture = culture;
            }
        }

        public void HandleGerman(object sender, RoutedEventArgs args)
        {
            if (CultureManager.UICulture.Name != "de-DE")
            {
                CultureInfo culture = new CultureInfo("de-DE");
                CultureManager.UICulture = culture;
            }
        }

        public void HandleSpanish(object sender, RoutedEventArgs args)
        {
            if (CultureManager.UICulture.Name != "es-ES")
            {
                CultureInfo culture = new CultureInfo("es-ES");
                CultureManager.UICulture = culture;
            }
        }

        public void HandleItalian(object sender, RoutedEventArgs args)
        {
            if (CultureManager.UICulture.Name != "it-IT")
            {
                var culture = new CultureInfo("it-IT");
                CultureManager.UICulture = culture;
            }
        }

        public void HandleJapanese(object sender, RoutedEventArgs args)
        {
            if (CultureManager.UICulture.Name != "ja-JP")
            {
                var culture = new CultureInfo("ja-JP");
                CultureManager.UICulture = culture;
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one uses a culture name with no region part, and the
        /// comparison uses that same string.
        /// </summary>
        public void HandleChinese(object sender, RoutedEventArgs args)
        {
            if (CultureManager.UICulture.Name != "zh-CHS")
            {
                var culture = new CultureInfo("zh-CHS");
                CultureManager.UICulture = culture;
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised only through RaisePropertyChanged, which every setter in this class calls.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so code outside the class can also announce a change under any name. With no
        /// subscribers it does nothing. The sender is this view model, and the args carry only the
        /// given name.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged Members
    }
}
