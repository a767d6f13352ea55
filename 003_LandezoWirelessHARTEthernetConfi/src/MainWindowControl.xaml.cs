/*
 * Runs the configurator's main window and connects the menu, the address-space tree and the
 * content panels to one DataManager, whose configuration holds a gateway and a flat list of
 * elements. Every structural edit follows one path: the handler changes Gateway.Elements, Changed
 * marks the configuration modified, and Show rebuilds the whole tree from the gateway. Select runs
 * on each change of the tree's selection; it chooses the visible panels and resets every menu's
 * enabled flag on the toolbar view model. Hierarchy exists only in the dotted TreeItemId strings,
 * so add, paste and drag-move all work by giving ids a new parent prefix. The selected field is
 * the node that the add, delete, cut, copy and paste handlers act on, and clipboard with
 * clipboardIsCut carries a subtree from cut or copy to paste.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway;
using Landezo.WirelessHART_Ethernet_Common.Data;
using Landezo.WirelessHART_Ethernet_Common.Services.Implementation;
using Landezo.WirelessHART_Ethernet_Configurator.Content;
using Landezo.WirelessHART_Ethernet_Configurator.Content.GatewayControl.ViewModel;
using Landezo.WirelessHART_Ethernet_Configurator.Content.IdentificationControl.ViewModel;
using Landezo.WirelessHART_Ethernet_Configurator.Content.VariableControl.ViewModel;
using Landezo.WirelessHART_Ethernet_Configurator.Toolbar.ToolbarControl.ViewModel;
using Landezo.WirelessHART_Ethernet_Configurator.Toolbox;
using Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl.ViewModel;
using Landezo.WirelessHART_Ethernet_Configurator.TreeView.AddressSpaceControl.ViewModel.TreeViewItems;
using Microsoft.Win32;

namespace Landezo.WirelessHART_Ethernet_Configurator
{
    /// <summary>
    /// The main window: menu, address-space tree and the content of the selected element. It edits
    /// the configuration that DataManager loads and saves.
    /// </summary>
    public partial class MainWindowControl : Window
    {
        private const int MaxRecentFiles = 10;
        /// <summary>
        /// The constructor sets DefaultPluginDataPath to the application's base directory, so
        /// RecentFilesPath places this list beside the executable.
        /// </summary>
        private const string RecentFilesName = "LastOpenedFiles.xml";

        private readonly DataManager dataManager = new DataManager();
        private readonly ToolbarViewModel toolbar = new ToolbarViewModel();
        private readonly IdentificationControlViewModel identification = new IdentificationControlViewModel();
        private readonly VariableViewModel variables = new VariableViewModel();
        /// <summary>
        /// Unlike the fields above, these two view models are not created here; the constructor
        /// takes them from controls built by InitializeComponent.
        /// </summary>
        private readonly GatewaysViewModel tree;
        private readonly GatewayConfigControlViewModel gatewayForm;
        /// <summary>
        /// Node whose element the add, delete, cut, copy and paste handlers use, without a null
        /// check; Select enables delete, cut and copy only when an element other than the gateway
        /// is selected.
        /// </summary>
        private TreeViewItemViewModel selected;
        /// <summary>
        /// Null until the first cut or copy, which keeps Paste disabled in Select.
        /// </summary>
        private List<ConfigElement> clipboard;
        /// <summary>
        /// True only between a cut and the next paste: the cut objects are then placed themselves,
        /// while a copy is cloned again on every paste.
        /// </summary>
        private bool clipboardIsCut;

        public MainWindowControl()
        {
            // Must run first, because the next lines read AddressSpace and GatewayConfig, which it
            // creates.
            InitializeComponent();
            tree = AddressSpace.GatewaysViewModel;
            gatewayForm = (GatewayConfigControlViewModel)GatewayConfig.Resources["GatewayConfigViewModel"];
            MainMenu.DataContext = toolbar;
            Variables.DataContext = variables;
            variables.Initialize(this);

            MenuAbout.Click += toolbar.HandleAbout;
            MenuEnglish.Click += toolbar.HandleEnglish;
            MenuFrench.Click += toolbar.HandleFrench;
            MenuGerman.Click += toolbar.HandleGerman;
            MenuSpanish.Click += toolbar.HandleSpanish;
            MenuItalian.Click += toolbar.HandleItalian;
            MenuJapanese.Click += toolbar.HandleJapanese;
            MenuChinese.Click += toolbar.HandleChinese;
            // The Add submenu item gets only the enabled binding (null click); its child items
            // carry the handlers.
            Join(AddressSpace.MenuItemAdd, "MenuAddIsEnabled", null);
            Join(AddressSpace.MenuItemAddFolder, "MenuAddFolderIsEnabled", AddFolder_Click);
            Join(AddressSpace.MenuItemAddDevice, "MenuAddDeviceIsEnabled", AddDevice_Click);
            Join(AddressSpace.MenuItemAddAdapter, "MenuAddAdapterIsEnabled", AddAdapter_Click);
            Join(AddressSpace.MenuItemDeleteDevice, "MenuDeleteIsEnabled", Delete_Click);
            Join(AddressSpace.MenuItemCutDevice, "MenuCutIsEnabled", Cut_Click);
            Join(AddressSpace.MenuItemCopyDevice, "MenuCopyIsEnabled", Copy_Click);
            Join(AddressSpace.MenuItemPasteDevice, "MenuPasteIsEnabled", Paste_Click);

            // A null or foreign NewValue becomes null through the as-cast, and Select then hides
            // all panels and disables the editing items.
            AddressSpace.TreeView.SelectedItemChanged += (s, e) => Select(e.NewValue as TreeViewItemViewModel);
            tree.ItemDropped += Move;
            identification.PropertyChanged += (s, e) => { if (e.PropertyName == "OpcName") Rename(); };
            GatewayConfig.TestCommunicationOnClick += TestCommunication;

            // Set before the next line, because RecentFilesPath combines this folder with the
            // recent-file name.
            dataManager.DefaultPluginDataPath = AppDomain.CurrentDomain.BaseDirectory;
            toolbar.LastOpenedFileList = new LastOpenedFileList(MaxRecentFiles, RecentFilesPath);
            toolbar.MenuRecentIsEnabled = toolbar.LastOpenedFileListItems.Count > 0;
            // A null or empty path makes Load read the default configuration and suppress the
            // error message if that fails.
            Load(toolbar.LastOpenedFileList.GetLastFilePath());
        }

        /// <summary>
        /// Read on every use rather than kept, because Load assigns a new GatewayConfiguration when
        /// loading fails.
        /// </summary>
        private ConfigGateway Gateway
        {
            get { return dataManager.GatewayConfiguration.Gateway; }
        }

        private string RecentFilesPath
        {
            get { return Path.Combine(dataManager.DefaultPluginDataPath, RecentFilesName); }
        }

        /// <summary>
        /// Binding IsEnabled to a named toolbar property lets Select turn menu items on and off by
        /// setting flags alone; click may be null.
        /// </summary>
        private void Join(MenuItem item, string enabledFlag, RoutedEventHandler click)
        {
            item.SetBinding(IsEnabledProperty, new Binding(enabledFlag) { Source = toolbar });
            if (click != null) item.Click += click;
        }

        #region File

        /// <summary>
        /// Loads the file, or the default configuration of the data folder; a new configuration
        /// when neither can be read, and then false and Save disabled.
        /// </summary>
        private bool Load(string path)
        {
            var loaded = true;
            try
            {
                // Without a path the DataManager's own default is loaded.
                if (string.IsNullOrEmpty(path)) dataManager.Load();
                else dataManager.Load(path);
            }
            catch (Exception ex)
            {
                // A failure is reported only for a file the user chose; at startup the window
                // opens silently on a new configuration.
                if (!string.IsNullOrEmpty(path)) MessageBox.Show(this, ex.Message, "Open");
                dataManager.GatewayConfiguration = new GatewayConfiguration();
                dataManager.NewGatewayConfiguration();
                loaded = false;
            }
            // Save stays disabled after a failed load or when no file folder is known, leaving
            // Save As as the way to give the configuration a file.
            toolbar.MenuSaveIsEnabled = loaded && dataManager.CurrentConfigurationFileFolder != null;
            // The tree is rebuilt whether loading succeeded or not.
            Show(Gateway);
            return loaded;
        }

        private void Remember(string path)
        {
            // The list is written back to disk immediately, so the Recent menu survives a crash.
            toolbar.LastOpenedFileList.AddFile(path);
            toolbar.LastOpenedFileList.Save(RecentFilesPath);
            // Raised by hand so the Recent menu re-reads the list.
            toolbar.RaisePropertyChanged("LastOpenedFileListItems");
            toolbar.MenuRecentIsEnabled = true;
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            dataManager.NewGatewayConfiguration();
            // A new configuration has no file yet, so only Save As can write it.
            toolbar.MenuSaveIsEnabled = false;
            Show(Gateway);
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Gateway configuration (*.xml)|*.xml" };
            if (dialog.ShowDialog(this) == true)
            {
                // Only a file that loaded is added to the recent list.
                if (Load(dialog.FileName)) Remember(dialog.FileName);
            }
        }

        /// <summary>
        /// A menu is its own focus scope: the text box still holding the window's focus has not yet
        /// written its value (bound on LostFocus) when Save or Save As runs.
        /// </summary>
        private void CommitFocusedEdit()
        {
            (FocusManager.GetFocusedElement(this) as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Must come before saving, or the value still being typed would be left out of the
            // file.
            CommitFocusedEdit();
            dataManager.Save();
            // Moves the saved file to the top of the recent list.
            Remember(dataManager.CurrentConfigurationFilePath);
        }

        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            CommitFocusedEdit();
            // The dialog proposes the current file's name.
            var dialog = new SaveFileDialog { Filter = "Gateway configuration (*.xml)|*.xml", FileName = dataManager.CurrentConfigurationFile };
            if (dialog.ShowDialog(this) == true)
            {
                dataManager.SaveAs(dialog.FileName);
                // After Save As the configuration has a file, so Save can write to it from now on.
                toolbar.MenuSaveIsEnabled = true;
                Remember(dialog.FileName);
            }
        }

        private void Recent_Click(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the clicked entry, whose DataContext is the LastOpenedFile it was
            // generated for; a click on anything else gives null and is ignored.
            var file = (e.OriginalSource as MenuItem)?.DataContext as LastOpenedFile;
            if (file != null)
            {
                if (Load(file.Path)) Remember(file.Path);
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        #region Tree and content

        /// <summary>
        /// Rebuilds the tree from the configuration and selects the element.
        /// </summary>
        private void Show(ConfigElement element)
        {
            tree.SetGatewayData(Gateway, new ConfigControlViewModel { ElementConfiguration = element });
        }

        private void Changed(ConfigElement element)
        {
            // Every edit of the element list passes here, so the modified flag is set before the
            // tree is redrawn.
            dataManager.GatewayConfiguration.Modify = true;
            Show(element);
        }

        /// <summary>
        /// The gateway form for the gateway, the identification for every element, the commands for
        /// devices and adapters.
        /// </summary>
        private void Select(TreeViewItemViewModel node)
        {
            selected = node;
            // No node means no element, which hides all three panels below.
            var element = node == null ? null : node.ElementConfiguration;
            var gateway = element as ConfigGateway;
            var device = element as ConfigDevice;
            GatewayConfig.Visibility = gateway != null ? Visibility.Visible : Visibility.Collapsed;
            Identification.Visibility = element != null ? Visibility.Visible : Visibility.Collapsed;
            // The variables panel serves devices and adapters but never the gateway, which this
            // check excludes even if it is also a ConfigDevice.
            Variables.Visibility = device != null && gateway == null ? Visibility.Visible : Visibility.Collapsed;
            if (gateway != null) gatewayForm.ElementConfiguration = gateway;
            if (element != null)
            {
                identification.GatewayConfig = Gateway;
                identification.ElementConfiguration = element;
                Identification.Show(identification);
            }
            if (device != null && gateway == null) variables.ElementConfiguration = device;

            // Folders and adapters can only go under the gateway or a folder; selecting a device,
            // for example, disables both.
            toolbar.MenuAddFolderIsEnabled = toolbar.MenuAddAdapterIsEnabled = element is ConfigGateway || element is ConfigFolder;
            toolbar.MenuAddDeviceIsEnabled = ElementsHelper.CanHold(element, new ConfigDevice());
            toolbar.MenuAddIsEnabled = toolbar.MenuAddDeviceIsEnabled;
            // The gateway itself can never be deleted, cut or copied.
            toolbar.MenuDeleteIsEnabled = toolbar.MenuCutIsEnabled = toolbar.MenuCopyIsEnabled = element != null && gateway == null;
            // Paste is judged by the clipboard's root element, as TopOf picks it, against the
            // selected element.
            toolbar.MenuPasteIsEnabled = clipboard != null && ElementsHelper.CanHold(element, TopOf(clipboard));
        }

        /// <summary>
        /// A renamed element's tree id, and those of the elements below it, follow the new OPC name.
        /// Showing another element raises OpcName too; only an edit has set OldTreeViewID.
        /// </summary>
        private void Rename()
        {
            var element = identification.ElementConfiguration;
            var oldId = identification.OldTreeViewID;
            // A null old id means the notification came from showing an element, not from an edit.
            if (oldId == null) return;
            // Cleared first, so the OpcName notification raised when the tree re-displays the
            // element does not rename it a second time.
            identification.OldTreeViewID = null;
            // A gateway's id is its bare OPC name; any other id is the parent part of the old id,
            // a dot and the new name, the form AddTreeViewChildItems matches. If ParentId gives
            // "GW.F1" for "GW.F1.Dev", renaming to Pump yields "GW.F1.Pump".
            var newId = element is ConfigGateway ? element.OpcName : ElementsHelper.ParentId(oldId) + "." + element.OpcName;
            // The gateway is appended to the element list so that renaming the gateway changes its
            // own id as well.
            ElementsHelper.ChangeTreeItemId(oldId, newId, Gateway.Elements.Concat(new ConfigElement[] { Gateway }));
            dataManager.GatewayConfiguration.Modify = true;
            // Unlike Changed, this does not call Show.
            tree.SetGatewayName(Gateway, identification);
        }

        private static ConfigElement TopOf(List<ConfigElement> elements)
        {
            // The shortest id is the subtree's root, since each child's id extends its parent's
            // with a dot and a name: of "GW.F" and "GW.F.D" it returns "GW.F". OrderBy is stable,
            // so among equal lengths the first in list order wins; an empty list makes First
            // throw.
            return elements.OrderBy(e => e.TreeItemId.Length).First();
        }

        /// <summary>
        /// Puts the elements below the parent under a name no sibling holds.
        /// </summary>
        private void Place(List<ConfigElement> elements, string parentId)
        {
            var top = TopOf(elements);
            var oldId = top.TreeItemId;
            // Every caller passes elements that are not in Gateway.Elements at this point (new
            // ones, removed ones or clones), so they are not compared with themselves.
            top.OpcName = ElementsHelper.UniqueName(top.OpcName, parentId, Gateway.Elements);
            // Only the passed elements are re-based: moving "GW.F1.Dev" under "GW.F2" turns the
            // root's id into "GW.F2.Dev", or into a variant name if a sibling there already holds
            // "Dev".
            ElementsHelper.ChangeTreeItemId(oldId, parentId + "." + top.OpcName, elements);
            // Added only after renaming, so the new ids are in place when the tree is rebuilt.
            Gateway.Elements.AddRange(elements);
        }

        private void Add(ConfigElement element, string name)
        {
            var device = element as ConfigDevice;
            if (device != null)
            {
                // A counter of 0 stands for none free; the element is then dropped without being
                // added.
                device.Counter = ElementsHelper.FreeCounter(Gateway);
                if (device.Counter == 0)
                {
                    MessageBox.Show(this, "All 255 device counters are in use.", "Add");
                    return;
                }
                // Only devices and adapters get default commands; folders have none.
                device.Commandos = ConfigDevice.DefaultCommandos();
            }
            element.OpcName = element.DeviceName = name;
            // This provisional id is the bare name, which Place re-bases under the selected
            // element: "Device" under "GW" becomes "GW.Device", or a variant if that name is taken
            // there.
            element.TreeItemId = name;
            Place(new List<ConfigElement> { element }, selected.ElementConfiguration.TreeItemId);
            Changed(element);
        }

        private void AddFolder_Click(object sender, RoutedEventArgs e)
        {
            Add(new ConfigFolder(), "Folder");
        }

        private void AddDevice_Click(object sender, RoutedEventArgs e)
        {
            Add(new ConfigDevice(), "Device");
        }

        private void AddAdapter_Click(object sender, RoutedEventArgs e)
        {
            Add(new ConfigDevice { IsAdapter = true }, "Adapter");
        }

        private List<ConfigElement> RemoveSelected()
        {
            // The selected element and everything below it are taken out of the gateway list and
            // returned, so Cut and Move can place them again.
            var elements = ElementsHelper.Subtree(selected.ElementConfiguration.TreeItemId, Gateway.Elements);
            Gateway.Elements.RemoveAll(elements.Contains);
            return elements;
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelected();
            // The gateway is shown because the deleted element no longer exists.
            Changed(Gateway);
        }

        private void Cut_Click(object sender, RoutedEventArgs e)
        {
            // The elements leave the configuration at once and live only in clipboard until
            // pasted.
            clipboard = RemoveSelected();
            clipboardIsCut = true;
            Changed(Gateway);
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            clipboard = ElementsHelper.Clone(ElementsHelper.Subtree(selected.ElementConfiguration.TreeItemId, Gateway.Elements));
            clipboardIsCut = false;
            // Copying leaves the configuration unchanged, so there is no Changed; Select re-runs
            // only to enable Paste.
            Select(selected);
        }

        /// <summary>
        /// Cut elements keep their counters unless another element has taken one since; copies get
        /// free ones.
        /// </summary>
        private void Paste_Click(object sender, RoutedEventArgs e)
        {
            // A cut subtree is pasted as itself; a copied one is cloned, so the clipboard stays
            // intact for later pastes.
            var elements = clipboardIsCut ? clipboard : ElementsHelper.Clone(clipboard);
            var used = ElementsHelper.UsedCounters(Gateway);
            // A 0 counter marks devices that need a new one: every copy, and cut devices whose
            // counter another element took meanwhile, for example a cut device with counter 5
            // after a newly added device received 5.
            foreach (var device in elements.OfType<ConfigDevice>().Where(d => !clipboardIsCut || used.Contains(d.Counter)))
            {
                device.Counter = 0;
            }
            Place(elements, selected.ElementConfiguration.TreeItemId);
            // Runs after Place, so the pasted elements are already in Gateway.Elements when
            // FreeCounter inspects the gateway.
            foreach (var device in elements.OfType<ConfigDevice>().Where(d => d.Counter == 0))
            {
                device.Counter = ElementsHelper.FreeCounter(Gateway);
            }
            // The clipboard now holds a clone and is in copy mode, so a second paste makes another
            // copy instead of placing the same objects twice.
            clipboard = ElementsHelper.Clone(elements);
            clipboardIsCut = false;
            Changed(TopOf(elements));
        }

        private void Move(TreeViewItemViewModel source, TreeViewItemViewModel target)
        {
            // Setting selected makes RemoveSelected take the dragged subtree; selected stays on
            // the source afterwards.
            selected = source;
            var elements = RemoveSelected();
            Place(elements, target.ElementConfiguration.TreeItemId);
            Changed(source.ElementConfiguration);
        }

        #endregion

        /// <summary>
        /// Runs the online test with the form's values off the UI thread and shows its result.
        /// </summary>
        private void TestCommunication(object sender, RoutedEventArgs e)
        {
            // Uses the form's current values, which need not be saved yet, and the gateway's
            // device name from the configuration.
            var parameters = new GatewayCommunicationParameters(gatewayForm.IpAddress, gatewayForm.Port, gatewayForm.CommunicationTimeout,
                (byte)gatewayForm.BusAddress, Gateway.DeviceName, true);
            Cursor = Cursors.Wait;
            // Execute runs on the thread pool; the continuation is scheduled on the UI
            // synchronization context, because it resets the cursor and opens a dialog. No
            // cancellation is possible.
            Task.Run(() => new ServiceOnlineTest().Execute(parameters, CancellationToken.None)).ContinueWith(t =>
            {
                Cursor = null;
                // A failure shows the innermost exception's message; otherwise the result is shown
                // as the average response time in milliseconds.
                MessageBox.Show(this, t.IsFaulted ? t.Exception.GetBaseException().Message : string.Format("Communication OK. Average response time: {0} ms.", t.Result), "Test Communication");
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
