/*
 * Runs the connection panel. It swaps the shown content between a PIN code view and device lists
 * (normal, favorite, history, or a device-info list while connected), and keeps the connect
 * button's state and title in step with the shared manager and the list's selection. It also
 * forwards reload-animation events from the current list view model. LoadedCommand must run first:
 * it picks the tab, starts network-port observing with this object as delegate and subscribes to
 * display changes. UnloadedCommand undoes those steps. State is shared through the MP_IEUManager,
 * PreferenceManager and WX_NetworkPorts singletons.
 */
using IEULite;
using MultiPresenter.Manager;
using MultiPresenter.Properties;
using MultiPresenter.View;
using MultiPresenter.View.Dialog;
using MultiPresenter.View.DisplayDevice.ConnectionSelect;
using MultiPresenter.ViewModel.DisplayDeviceView.ConnectionSelect;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MultiPresenter.ViewModel.DisplayDeviceView
{
    public class ConnectionViewModel : ViewModelBase, WX_NetworkSettingsDelegate
    {
        /// <summary>
        /// Raised by ReloadAnimation when the current SelectDeviceListViewModel raises its own
        /// ReloadAnimationStart or ReloadAnimationStop, so the view can listen here instead of on
        /// each list view model it replaces.
        /// </summary>
        public event EventHandler ReloadAnimationStart;
        public event EventHandler ReloadAnimationStop;

        /// <summary>
        /// The dispatcher is kept only to pass into each SelectDeviceListViewModel built later.
        /// UpdateSourceList runs here so SourceList and SelectedSourceIndex match the manager
        /// before any binding reads them.
        /// </summary>
        public ConnectionViewModel(Dispatcher dispatcher)
        {
            mDispatcher = dispatcher;
            UpdateSourceList();
        }

        #region Properties

        public const string ContentViewPropertyName = "ContentView";
        private UserControl _contentView = null;
        public UserControl ContentView
        {
            get
            {
                return _contentView;
            }

            set
            {
                if (_contentView == value)
                {
                    return;
                }

                _contentView = value;
                RaisePropertyChanged(ContentViewPropertyName);
            }
        }

        public const string UserNamePropertyName = "UserName";

        /// <summary>
        /// Holds no local copy: the value lives on the shared manager, so edits made elsewhere show
        /// on the next read, but only writes through this setter raise a change notification.
        /// </summary>
        public string UserName
        {
            get { return MP_IEUManager.SharedManager().UserName; }
            set
            {
                MP_IEUManager.SharedManager().UserName = value;
                RaisePropertyChanged(UserNamePropertyName);
            }
        }

        /// <summary>
        /// Passes straight through to the shared manager and raises no change notification.
        /// </summary>
        public bool MuteAfterConnected
        {
            get { return MP_IEUManager.SharedManager().MuteAfterConnected; }
            set { MP_IEUManager.SharedManager().MuteAfterConnected = value; }
        }

        public const string IsMultiSelectModePropertyName = "IsMultiSelectMode";
        private bool _isMultiSelectMode = false;
        public bool IsMultiSelectMode
        {
            get
            {
                return _isMultiSelectMode;
            }

            set
            {
                if (_isMultiSelectMode == value)
                {
                    return;
                }

                _isMultiSelectMode = value;
                RaisePropertyChanged(IsMultiSelectModePropertyName);
            }
        }

        public const string MultipleSelectPropertyName = "MultipleSelect";

        /// <summary>
        /// Has no backing field: it reads and writes the current list view model, so it is false
        /// whenever the content is the PIN view or empty. UpdateControl raises its change
        /// notification because swapping the content view changes the value without passing through
        /// this setter.
        /// </summary>
        public bool MultipleSelect
        {
            get
            {
                SelectDeviceListViewModel vm = ContentView?.DataContext as SelectDeviceListViewModel;
                if (vm == null)
                {
                    return false;
                }

                return vm.MultipleSelect;
            }

            set
            {
                SelectDeviceListViewModel vm = ContentView?.DataContext as SelectDeviceListViewModel;
                if (vm == null)
                {
                    return;
                }

                // Compares against the getter, which reads the same list view model, so setting
                // the value it already has neither writes nor notifies.
                if (MultipleSelect == value)
                {
                    return;
                }

                vm.MultipleSelect = value;
                RaisePropertyChanged(MultipleSelectPropertyName);
            }
        }

        public const string IsSelectDeviceViewPropertyName = "IsSelectDeviceView";
        private bool _isSelectDeviceView = false;
        public bool IsSelectDeviceView
        {
            get
            {
                return _isSelectDeviceView;
            }

            set
            {
                if (_isSelectDeviceView == value)
                {
                    return;
                }

                _isSelectDeviceView = value;
                RaisePropertyChanged(IsSelectDeviceViewPropertyName);
            }
        }

        public const string ConnectButtonTitlePropertyName = "ConnectButtonTitle";
        private string _connectButtonTitle = "Connect";
        public string ConnectButtonTitle
        {
            get
            {
                return _connectButtonTitle;
            }

            set
            {
                if (_connectButtonTitle == value)
                {
                    return;
                }

                _connectButtonTitle = value;
                RaisePropertyChanged(ConnectButtonTitlePropertyName);
            }
        }

        public const string ConnectButtonIsEnabledPropertyName = "ConnectButtonIsEnabled";

        private bool _connectButtonIsEnabled = false;

        public bool ConnectButtonIsEnabled
        {
            get
            {
                return _connectButtonIsEnabled;
            }

            set
            {
                if (_connectButtonIsEnabled == value)
                {
                    return;
                }

                _connectButtonIsEnabled = value;
                RaisePropertyChanged(ConnectButtonIsEnabledPropertyName);
            }
        }

        public const string PINCodeButtonSelectedPropertyName = "PINCodeButtonSelected";
        private bool _pinCodeButtonSelected = false;
        public bool PINCodeButtonSelected
        {
            get
            {
                return _pinCodeButtonSelected;
            }

            // The four tab properties are mutually exclusive. Setting one true builds a fresh
            // view, swaps it in, sets the other three false and persists the tab index (0 PIN, 1
            // select, 2 favorite, 3 history). Setting false only raises the notification. Nothing
            // recurses, because the others are only ever set false.
            set
            {
                if (_pinCodeButtonSelected == value)
                {
                    return;
                }

                _pinCodeButtonSelected = value;
                RaisePropertyChanged(PINCodeButtonSelectedPropertyName);

                if (value == true)
                {
                    PINCodeView pinCodeView = new PINCodeView();
                    pinCodeView.Margin = new Thickness(0, 5, 0, 15);
                    pinCodeView.DataContext = new PINCodeViewModel();

                    ChangeContentViewTo(pinCodeView);
                    // Runs after ChangeContentViewTo, so the other tabs' notifications fire while
                    // the new view is already in place.
                    SelectButtonSelected = false;
                    FavoriteButtonSelected = false;
                    HistoryButtonSelected = false;

                    // ChangeContentViewTo does not attach to a PINCodeViewModel, so this is what
                    // brings the button and observing state in line for the PIN view.
                    UpdateControl();

                    // Read back by the switch in ExecuteLoadedCommand to reopen this tab on the
                    // next load.
                    PreferenceManager.SharedPreference().ConnectionTabIndex = 0;
                    PreferenceManager.SharedPreference().Save();
                }
            }
        }

        public const string SelectButtonSelectedPropertyName = "SelectButtonSelected";
        private bool _selectButtonSelected = false;
        public bool SelectButtonSelected
        {
            get
            {
                return _selectButtonSelected;
            }

            set
            {
                if (_selectButtonSelected == value)
                {
                    return;
                }

                _selectButtonSelected = value;
                RaisePropertyChanged(SelectButtonSelectedPropertyName);

                if (value == true)
                {
                    DeviceListView deviceListView = new DeviceListView();
                    // A new list view model is built on every selection, so an earlier list's
                    // selection state is not carried over.
                    deviceListView.DataContext = new SelectDeviceListViewModel(mDispatcher, SelectDeviceListViewModel.eListType.NormalSelect);

                    ChangeContentViewTo(deviceListView);
                    PINCodeButtonSelected = false;
                    FavoriteButtonSelected = false;
                    HistoryButtonSelected = false;

                    UpdateControl();

                    PreferenceManager.SharedPreference().ConnectionTabIndex = 1;
                    PreferenceManager.SharedPreference().Save();
                }
            }
        }

        public const string FavoriteButtonSelectedPropertyName = "FavoriteButtonSelected";
        private bool _favoriteButtonSelected = false;
        public bool FavoriteButtonSelected
        {
            get
            {
                return _favoriteButtonSelected;
            }

            set
            {
                if (_favoriteButtonSelected == value)
                {
                    return;
                }

                _favoriteButtonSelected = value;
                RaisePropertyChanged(FavoriteButtonSelectedPropertyName);

                if (value == true)
                {
                    DeviceListView deviceListView = new DeviceListView();
                    deviceListView.DataContext = new SelectDeviceListViewModel(mDispatcher, SelectDeviceListViewModel.eListType.Favorite);
                    ChangeContentViewTo(deviceListView);

                    PINCodeButtonSelected = false;
                    SelectButtonSelected = false;
                    HistoryButtonSelected = false;

                    UpdateControl();

                    PreferenceManager.SharedPreference().ConnectionTabIndex = 2;
                    PreferenceManager.SharedPreference().Save();
                }
            }
        }

        public const string HistoryButtonSelectedPropertyName = "HistoryButtonSelected";
        private bool _historyButtonSelected = false;
        public bool HistoryButtonSelected
        {
            get
            {
                return _historyButtonSelected;
            }

            set
            {
                if (_historyButtonSelected == value)
                {
                    return;
                }

                _historyButtonSelected = value;
                RaisePropertyChanged(HistoryButtonSelectedPropertyName);

                if (value == true)
                {
                    DeviceListView deviceListView = new DeviceListView();
                    deviceListView.DataContext = new SelectDeviceListViewModel(mDispatcher, SelectDeviceListViewModel.eListType.History);
                    ChangeContentViewTo(deviceListView);

                    PINCodeButtonSelected = false;
                    SelectButtonSelected = false;
                    FavoriteButtonSelected = false;

                    UpdateControl();

                    PreferenceManager.SharedPreference().ConnectionTabIndex = 3;
                    PreferenceManager.SharedPreference().Save();
                }
            }
        }

        public const string IsConnectedPropertyName = "IsConnected";
        private bool _isConnected;
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                if (_isConnected == value)
                {
                    return;
                }

                _isConnected = value;
                RaisePropertyChanged(IsConnectedPropertyName);
            }
        }

        public const string SourceListPropertyName = "SourceList";
        /// <summary>
        /// Each read returns a new list copied from the manager. There is no setter;
        /// UpdateSourceList raises the notification when the displays change.
        /// </summary>
        public List<string> SourceList
        {
            get { return MP_IEUManager.SharedManager().DisplayDevices.ToList(); }
        }

        public const string SelectedSourceIndexPropertyName = "SelectedSourceIndex";
        private int mSelectedSourceIndex = 0;
        public int SelectedSourceIndex
        {
            get { return mSelectedSourceIndex; }
            // The value is stored and announced before the checks, so a negative index from the
            // binding (no selection) stays local but never reaches the manager.
            set
            {
                mSelectedSourceIndex = value;
                RaisePropertyChanged(SelectedSourceIndexPropertyName);

                // index가 0보다 작을 때 대처
                if (value < 0)
                {
                    return;
                }

                // Skips the write-back when the manager already has this index, as when
                // UpdateSourceList assigns the manager's own value.
                if (value == MP_IEUManager.SharedManager().IndexOfSelectedDisplayDevice)
                {
                    return;
                }

                MP_IEUManager.SharedManager().IndexOfSelectedDisplayDevice = value;
            }
        }

        private readonly Dispatcher mDispatcher;
        /// <summary>
        /// True from ExecuteLoadedCommand until ExecuteUnloadedCommand. It gates the enable and
        /// disable calls in UpdateControl and makes teardown run once per load.
        /// </summary>
        private bool mNetworkPortsObserverStarted = false;
        public const string SecondaryDisplayAvailablePropertyName = "SecondaryDisplayAvailable";
        public bool SecondaryDisplayAvailable
        {
            // True with two or more display devices.
            get { return MP_IEUManager.SharedManager().CountOfDisplayDevices > 1; }
        }

        #endregion

        #region Command

        private void ReloadAnimation(bool start)
        {
            if (start)
            {
                ReloadAnimationStart?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                ReloadAnimationStop?.Invoke(this, EventArgs.Empty);
            }
        }

        private ICommand _loadedCommand;
        public ICommand LoadedCommand
        {
            get
            {
                return _loadedCommand
                    ?? (_loadedCommand = CreateCommand(ExecuteLoadedCommand, null));
            }
        }

        /// <summary>
        /// When already connected it shows only the device-info list. Otherwise it restores the
        /// persisted tab; an index outside 0 to 3 selects no tab and leaves the content unchanged.
        /// </summary>
        private void ExecuteLoadedCommand(object obj)
        {
            if (MP_IEUManager.SharedManager().IsConnected)
            {
                IsConnected = true;

                DeviceListView deviceListView = new DeviceListView();
                deviceListView.DataContext = new SelectDeviceListViewModel(mDispatcher, SelectDeviceListViewModel.eListType.DeviceInfo);
                ChangeContentViewTo(deviceListView);
            }
            else
            {
                IsConnected = false;
                // The backing fields are cleared directly, without notification, so the tab setter
                // below sees a change from false to true and rebuilds its view. This holds even if
                // that tab was selected before an earlier unload.
                _pinCodeButtonSelected = _selectButtonSelected = _favoriteButtonSelected = _historyButtonSelected = false;

                switch (PreferenceManager.SharedPreference().ConnectionTabIndex)
                {
                    case 0: PINCodeButtonSelected = true; break;
                    case 1: SelectButtonSelected = true; break;
                    case 2: FavoriteButtonSelected = true; break;
                    case 3: HistoryButtonSelected = true; break;
                }
            }

            WX_NetworkPorts.sharedNetworkPorts().disableObserving();
            // This object receives the delegate callbacks below. UpdateControl at the end then
            // enables or disables observing according to the connection state.
            WX_NetworkPorts.sharedNetworkPorts().startObservingWithDelegate(this);
            mNetworkPortsObserverStarted = true;

            // Paired with the removal in ExecuteUnloadedCommand, which runs only while the
            // observer flag set just above is true.
            MP_IEUManager.SharedManager().DidChangeDisplay += ConnectionViewModel_DidChangeDisplay;

            UpdateControl();
        }

        private ICommand _unloadedCommand;
        public ICommand UnloadedCommand
        {
            get
            {
                return _unloadedCommand
                    ?? (_unloadedCommand = CreateCommand(ExecuteUnloadedCommand, null));
            }
        }

        private void ExecuteUnloadedCommand(object obj)
        {
            // Detaches from the current list view model first, so it no longer drives
            // UpdateControl or the animation events after unload.
            RemoveConnectionInfoChangedHandler();

            if (mNetworkPortsObserverStarted)
            {
                WX_NetworkPorts.sharedNetworkPorts().stopObserving();
                mNetworkPortsObserverStarted = false;

                MP_IEUManager.SharedManager().DidChangeDisplay -= ConnectionViewModel_DidChangeDisplay;
            }
        }

        private ICommand _startSearchCommand;
        public ICommand StartSearchCommand
        {
            get
            {
                return _startSearchCommand
                    ?? (_startSearchCommand = CreateCommand(ExecuteStartSearchCommand, null));
            }
        }

        /// <summary>
        /// Forwards to the current list view model. With the PIN view shown there is none, and
        /// nothing happens.
        /// </summary>
        private void ExecuteStartSearchCommand(object obj)
        {
            (ContentView?.DataContext as SelectDeviceListViewModel)?.StartSearchCommand.Execute(obj);
        }

        private ICommand _editUserNameCommand;
        public ICommand EditUserNameCommand
        {
            get
            {
                // Focuses the main window and opens a dialog prefilled with the current name.
                // UserName is written, and so saved on the manager, only when the dialog returns
                // true.
                return _editUserNameCommand
                    ?? (_editUserNameCommand = CreateCommand(delegate (object o)
                    {
                        if (Application.Current.MainWindow != null)
                        {
                            Application.Current.MainWindow.Focus();
                        }

                        TextInputDialog dlg = new TextInputDialog();
                        dlg.tbText.Text = UserName;
                        MainWindow mainWin = Application.Current.MainWindow as MainWindow;
                        dlg.Owner = mainWin;
                        dlg.Center = mainWin.GetPopupCenter();

                        if (dlg.ShowDialog().Value)
                        {
                            UserName = dlg.tbText.Text;
                        }
                    }, null));
            }
        }

        private ICommand _connectCommand;
        public ICommand ConnectCommand
        {
            get
            {
                return _connectCommand
                    ?? (_connectCommand = CreateCommand(ExecuteConnectCommand, null));
            }
        }

        /// <summary>
        /// One button serves both ways: while connected it disconnects every device. Otherwise it
        /// asks the current device list to connect its selection, and does nothing when the PIN
        /// view is shown.
        /// </summary>
        private void ExecuteConnectCommand(object obj)
        {
            if (MP_IEUManager.SharedManager().IsConnected)
            {
                MP_IEUManager.SharedManager().DisconnectAllDevices();
            }
            else
            {
                if (ContentView is DeviceListView && ContentView.DataContext is SelectDeviceListViewModel)
                {
                    (ContentView.DataContext as SelectDeviceListViewModel).ConnectToDevices();
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The handlers are removed from the old content's view model before the swap. Without
        /// that, a replaced list could keep updating this panel and firing animations.
        /// </summary>
        private void ChangeContentViewTo(UserControl contentView)
        {
            RemoveConnectionInfoChangedHandler();

            ContentView = contentView;

            if (ContentView != null)
            {
                SelectDeviceListViewModel viewModel = contentView.DataContext as SelectDeviceListViewModel;
                if (viewModel != null)
                {
                    viewModel.ConnectionInfoChanged += Vm_ConnectionInfoChanged;
                    viewModel.ReloadAnimationStart += Vm_ReloadAnimationStart;
                    viewModel.ReloadAnimationStop += Vm_ReloadAnimationStop;

                    // A new list starts with the button disabled until the caller's UpdateControl
                    // computes its real state from the selection.
                    ConnectButtonIsEnabled = false;
                }
            }
        }

        private void RemoveConnectionInfoChangedHandler()
        {
            if (ContentView != null)
            {
                SelectDeviceListViewModel viewModel = ContentView.DataContext as SelectDeviceListViewModel;
                if (viewModel != null)
                {
                    viewModel.ConnectionInfoChanged -= Vm_ConnectionInfoChanged;
                    viewModel.ReloadAnimationStart -= Vm_ReloadAnimationStart;
                    viewModel.ReloadAnimationStop -= Vm_ReloadAnimationStop;
                }
            }
        }

        private void Vm_ConnectionInfoChanged(object sender, EventArgs e)
        {
            UpdateControl();
        }

        private void Vm_ReloadAnimationStart(object sender, EventArgs e)
        {
            ReloadAnimation(true);
        }

        private void Vm_ReloadAnimationStop(object sender, EventArgs e)
        {
            ReloadAnimation(false);
        }
        
        /// <summary>
        /// Derives the button state from the connection and the selection. Connected: enabled,
        /// titled disconnect-all. Not connected in multi-select with 3 devices selected: enabled,
        /// titled with the connect caption followed by "(3)". With 0 selected it is disabled; with
        /// 1 it has no count. Not connected and not multi-select leaves both unchanged.
        /// </summary>
        private void UpdateControl()
        {
            IsMultiSelectMode = GetIsMultiSelectionMode();
            int deviceCount = GetSelectedDeviceCount();

            if (MP_IEUManager.SharedManager().IsConnected == true)
            {
                ConnectButtonIsEnabled = true;
                ConnectButtonTitle = Resources.IDS_CONNECTION_DISCONNECT_ALL;
            }
            else
            {
                if (IsMultiSelectMode == true)
                {
                    if (deviceCount <= 0)
                    {
                        ConnectButtonIsEnabled = false;
                        ConnectButtonTitle = Resources.IDS_TARGET_DEVICE_CONNECT_CAP;
                    }
                    else
                    {
                        if (deviceCount == 1)
                        {
                            ConnectButtonIsEnabled = true;
                            ConnectButtonTitle = Resources.IDS_TARGET_DEVICE_CONNECT_CAP;
                        }
                        else
                        {
                            ConnectButtonIsEnabled = true;
                            ConnectButtonTitle = Resources.IDS_TARGET_DEVICE_CONNECT_CAP + "(" + deviceCount + ")";
                        }
                    }
                }
            }

            IsSelectDeviceView = GetIsMultiSelectableView();
            // Raised unconditionally because MultipleSelect is computed from the child view model,
            // which may have just been replaced.
            RaisePropertyChanged(MultipleSelectPropertyName);

            // Port observing is paused while connected and resumed otherwise, but only between
            // load and unload.
            if (MP_IEUManager.SharedManager().IsConnected == true)
            {
                if (mNetworkPortsObserverStarted == true)
                {
                    WX_NetworkPorts.sharedNetworkPorts().disableObserving();
                }
            }
            else
            {
                if (mNetworkPortsObserverStarted == true)
                {
                    WX_NetworkPorts.sharedNetworkPorts().enableObserving();
                }
            }
        }

        /// <summary>
        /// Collects the DeviceInfo of every selected DeviceListItem in the current list. It returns
        /// an empty array when the content is not a device list or has no list view model.
        /// </summary>
        private IEU_Device[] GetSelectedDevices()
        {
            DeviceListView deviceListView = ContentView as DeviceListView;
            if (deviceListView != null)
            {
                SelectDeviceListViewModel viewModel = deviceListView.DataContext as SelectDeviceListViewModel;
                if (viewModel != null)
                {
                    return viewModel.ListItems.OfType<DeviceListItem>().Where(item => item.IsSelected).Select(item => item.DeviceInfo).ToArray<IEU_Device>();
                }
            }

            return new IEU_Device[0];
        }

        private int GetSelectedDeviceCount()
        {
            return GetSelectedDevices().Count();
        }

        private bool GetIsMultiSelectionMode()
        {
            DeviceListView deviceListView = ContentView as DeviceListView;
            if (deviceListView != null)
            {
                SelectDeviceListViewModel viewModel = deviceListView.DataContext as SelectDeviceListViewModel;
                if (viewModel != null)
                {
                    return viewModel.MultipleSelect;
                }
            }

            return false;
        }

        /// <summary>
        /// True only for the select, favorite and history lists; false for the device-info list and
        /// the PIN view.
        /// </summary>
        private bool GetIsMultiSelectableView()
        {
            DeviceListView deviceListView = ContentView as DeviceListView;
            if (deviceListView != null)
            {
                SelectDeviceListViewModel viewModel = deviceListView.DataContext as SelectDeviceListViewModel;
                if (viewModel != null)
                {
                    return viewModel.ListType != SelectDeviceListViewModel.eListType.DeviceInfo;
                }
            }

            return false;
        }

        #endregion

        #region IEUManager Event

        /// <summary>
        /// Subscribed only between load and unload; refreshes the display source choices when the
        /// manager reports a display change.
        /// </summary>
        private void ConnectionViewModel_DidChangeDisplay(object sender, EventArgs e)
        {
            UpdateSourceList();
        }

        #endregion

        #region SourceList Control

        /// <summary>
        /// Both notifications are raised before the index is synced. The setter then finds the
        /// manager's index equal and writes nothing back.
        /// </summary>
        private void UpdateSourceList()
        {
            RaisePropertyChanged(SourceListPropertyName);
            RaisePropertyChanged(SecondaryDisplayAvailablePropertyName);

            SelectedSourceIndex = MP_IEUManager.SharedManager().IndexOfSelectedDisplayDevice;
        }

        #endregion

        #region Import, Export

        /// <summary>
        /// Switches to the normal select tab first. If it was already selected the setter returns
        /// early and the existing list is used. The import is skipped when the content is not a
        /// DeviceListView.
        /// </summary>
        internal void RequestImportConnectionList(string fileName)
        {
            SelectButtonSelected = true;
            DeviceListView deviceListView = ContentView as DeviceListView;
            if (deviceListView == null)
            {
                return;
            }

            deviceListView.RequestImportConnectionList(fileName);
        }

        #endregion

        #region WX_NetworkSettingsDelegate

        public void didChangeSSID()
        {
            // Nothing to do.
        }

        /// <summary>
        /// Ignored while connected. On the PIN tab the change goes to its view model; on any other
        /// tab the current list searches again.
        /// </summary>
        public void didChangeIpAddress()
        {
            if (MP_IEUManager.SharedManager().IsConnected == true)
            {
                return;
            }

            if (PINCodeButtonSelected == true)
            {
                (ContentView?.DataContext as PINCodeViewModel)?.didChangeIpAddress();
            }
            else
            {
                StartSearchCommand.Execute(null);
            }
        }

        #endregion
    }
}
