/*
 * Backs one device list screen in one of four modes, fixed at construction, which picks the search
 * to start and the kind of row built for each device. The Loaded command refreshes the search
 * manager, subscribes to its events, starts a search and fills the list; Unloaded stops the search
 * and unsubscribes. Search events from the managers rebuild the rows, drive a reload animation and
 * raise ConnectionInfoChanged. Picking a row goes through SelectedItem, which defers the work to
 * the dispatcher and then either shows device info, toggles a multi-selection, connects after an
 * optional PIN check, or opens an IP or connection-list search dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

using System.Collections.ObjectModel;

using MultiPresenter.Manager;
using IEULite;
using MultiPresenter.View.Dialog;
using MultiPresenter.View;
using MultiPresenter.View.Dialog.ConnectionList;

namespace MultiPresenter.ViewModel.DisplayDeviceView.ConnectionSelect
{
    public class SelectDeviceListViewModel : ViewModelBase
    {
        /// <summary>
        /// Dispatcher of the owning view, used to run selection handling later and to raise the
        /// animation events on that thread from search-manager callbacks.
        /// </summary>
        readonly Dispatcher mDispatcher;
        /// <summary>
        /// Chooses which search SearchDevices starts and which row type UpdateDeviceList builds;
        /// DeviceInfo starts no search and lists the connected devices instead.
        /// </summary>
        public enum eListType
        {
            NormalSelect = 0,
            Favorite,
            History,
            DeviceInfo,
        }
        public SelectDeviceListViewModel(Dispatcher dispatcher, eListType listType)
            : base()
        {
            mDispatcher = dispatcher;
            ListItems = new ObservableCollection<Object>();
            ListType = listType;
        }
        public eListType ListType { get; private set; }
        /// <summary>
        /// Holds DeviceListItem rows plus, in NormalSelect mode, two plain strings that act as
        /// search-action rows and are matched by text in SelectedItem.
        /// </summary>
        public ObservableCollection<Object> ListItems { get; set; }

        public const string MultipleSelectPropertyName = "MultipleSelect";
        private bool _multipleSelect = false;
        /// <summary>
        /// Switching multi-select off clears every selected DeviceListItem so no hidden selection
        /// is left for ConnectToDevices, and it raises ConnectionInfoChanged in either direction.
        /// </summary>
        public bool MultipleSelect
        {
            get { return _multipleSelect; }
            set
            {
                if (_multipleSelect == value) return;
                _multipleSelect = value;

                RaisePropertyChanged(MultipleSelectPropertyName);

                if (!value && ListItems != null)
                {
                    foreach (var item in ListItems.OfType<DeviceListItem>().Where(t => t.IsSelected))
                    {
                        item.IsSelected = false;
                    }
                }
                ConnectionInfoChange();
            }
        }
        public const string SelectedItemPropertyName = "SelectedItem";
        private Object _selectedItem = null;
        public Object SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                // The early return also ends the nested call made when the deferred action below
                // sets SelectedItem back to null.
                if (_selectedItem == value)
                {
                    return;
                }

                _selectedItem = value;
                RaisePropertyChanged(SelectedItemPropertyName);
                // Clearing the selection raises the change but does nothing else.
                if (value == null) return;
                // The work is queued rather than run inline, so the list control finishes applying
                // the selection before the value is reset and any modal dialog opens. The reset to
                // null lets the same row be picked again.
                mDispatcher.BeginInvoke(new Action(() =>
                {
                    SelectedItem = null;
                    if (value is DeviceListItem)
                    {
                        DeviceListItem item = value as DeviceListItem;
                        // Device-info rows only show details; availability and selection do not
                        // apply to them.
                        if (ListType == eListType.DeviceInfo)
                        {
                            if (Application.Current.MainWindow != null) { Application.Current.MainWindow.Focus(); }
                            ConnectionInfoDialog dialog = new ConnectionInfoDialog();
                            dialog.Device = item.DeviceInfo;
                            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
                            Point? centerPosition = mainWindow.GetPopupCenter();
                            dialog.Owner = mainWindow;
                            dialog.Center = centerPosition;
                            dialog.ShowInTaskbar = false;
                            dialog.ShowDialog();
                        }
                        else if (item.IsAvailable)
                        {
                            if (MultipleSelect)
                            {
                                if (!item.IsSelected)
                                {
                                    IEnumerable<DeviceListItem> selectedDevices = ListItems.OfType<DeviceListItem>().Where(t => t.IsSelected);
                                    // A device is added only while fewer than the maximum are
                                    // selected; with a maximum of 4 and 4 already selected, the
                                    // pick is ignored and nothing is shown.
                                    int maxCount = IEU_ITS.sharedITS().maxCountOfProjectors;
                                    if (selectedDevices.Count() < maxCount)
                                    {
                                        // The row is marked selected only after the PIN check
                                        // passes or is not needed; a cancelled PIN dialog leaves
                                        // the row unselected.
                                        CheckAvailablePINWithDevice(item.DeviceInfo, matched: () => {
                                            item.IsSelected = true;
                                            ConnectionInfoChange();
                                        }, canceled: () => {
                                        });
                                    }
                                }
                                else
                                {
                                    // Picking a selected row again unselects it, with no PIN
                                    // check.
                                    item.IsSelected = false;
                                    ConnectionInfoChange();
                                }
                            }
                            else
                            {
                                // In single-select mode a pick connects right away to that one
                                // device, once any PIN is confirmed.
                                CheckAvailablePINWithDevice(item.DeviceInfo, matched: () =>
                                {
                                    (Application.Current as App).ConnectToDevices(new IEU_Device[] { item.DeviceInfo });
                                },
                                canceled: () => 
                                {
                                });
                            }
                        }
                    }
                    else if (value is string)
                    {
                        string itemString = value as string;
                        // These texts must match the strings UpdateDeviceList adds, since the rows
                        // are told apart only by comparing them.
                        if (itemString == "Search by IP Address")
                        {
                            if (Application.Current.MainWindow != null) { Application.Current.MainWindow.Focus(); }
                            IPAddressInputDialog dialog = new IPAddressInputDialog();
                            // The dialog is pre-filled with the last address entered, and whatever
                            // is confirmed is stored back even if it is not a valid address.
                            dialog.tbAddress.Text = RuntimeStatusManager.SharedManager().SearchingIPAddress;
                            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
                            Point? centerPosition = mainWindow.GetPopupCenter();
                            dialog.Center = centerPosition;
                            dialog.Owner = mainWindow;
                            dialog.ShowInTaskbar = false;

                            (Application.Current as App).ShowUIGuide(App.GuideType.IP_ADDRESS, false);

                            // The UI guide is shown while the dialog is open and hidden after it
                            // closes, whichever way it is closed. A unicast search starts only
                            // when the address passes IsValidIpAddress.
                            if (dialog.ShowDialog().Value == true) // SearchByIpAddress
                            {
                                string ipAddress = dialog.tbAddress.Text;
                                RuntimeStatusManager.SharedManager().SearchingIPAddress = ipAddress;
                                if (MP_SearchManager.SharedManager().IsValidIpAddress(ipAddress))
                                {
                                    MP_SearchManager.SharedManager().StartSearchByUnicastWithAddress(ipAddress);
                                }
                            }

                            (Application.Current as App).HideUIGuide();
                        }
                        else if (itemString == "Search by the Connection List")
                        {
                            OpenConnectionListDialog();
                        }
                    }
                }));
            }
        }
        /// <summary>
        /// Stops the running search while the modal connection-list dialog is open, then starts a
        /// new search and rebuilds the list after it closes. A non-null fileName is passed to the
        /// dialog, as RequestImportConnectionList does.
        /// </summary>
        void OpenConnectionListDialog(string fileName = null)
        {
            MP_SearchManager.SharedManager().StopSearchDevice();
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.Focus();
            }
            MainWindow mainWindow = (Application.Current.MainWindow as MainWindow);
            ConnectionListDialog dialog = new ConnectionListDialog(fileName);
            dialog.Owner = mainWindow;
            dialog.Center = mainWindow.GetPopupCenter();
            dialog.ShowDialog();
            ExecuteStartSearchCommand(null);
        }
        /// <summary>
        /// Calls matched at once when the device has no PIN; otherwise it shows a modal PIN dialog
        /// and calls matched only when the dialog returns true, and canceled in every other case.
        /// </summary>
        void CheckAvailablePINWithDevice(IEU_Device device, Action matched, Action canceled)
        {
            if (device.isAvailablePIN == false)
            {
                matched();
                return;
            }
            if (Application.Current.MainWindow != null) { Application.Current.MainWindow.Focus(); }
            PINCodeDialog pinDialog = new PINCodeDialog(device);
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            pinDialog.Center = mainWindow.GetPopupCenter();
            pinDialog.Owner = mainWindow;
            pinDialog.ShowInTaskbar = false;
            if (pinDialog.ShowDialog().Value == true)
            {
                matched();
            }
            else
            {
                canceled();
            }
        }
        #region LoadedCommand
		private ICommand _loadedCommand;

		public ICommand LoadedCommand
		{
			get
			{
				// Created on first access and reused after that.
				return _loadedCommand ?? (_loadedCommand = CreateCommand(ExecuteLoadedCommand));
			}
		}
        /// <summary>
        /// Handlers are subscribed before the search starts, so the start and update events of this
        /// search reach this list.
        /// </summary>
        private void ExecuteLoadedCommand(object obj)
        {
            MP_SearchManager.SharedManager().RefreshSharedManager();
			StartupObserver();
            SearchDevices();
            UpdateDeviceList();
        }
        #endregion
        #region UnLoadedCommand
		private ICommand _unloadedCommand;

		public ICommand UnloadedCommand
		{
			get
			{
				return _unloadedCommand ?? (_unloadedCommand = CreateCommand(ExecuteUnloadedCommand));
			}
		}
        /// <summary>
        /// Reverses ExecuteLoadedCommand, so a later Loaded does not subscribe the handlers a
        /// second time.
        /// </summary>
        private void ExecuteUnloadedCommand(object obj)
        {
            MP_SearchManager.SharedManager().StopSearchDevice();
			EndObserver();
        }
        #endregion

        #region StartSearchCommand
		private ICommand _startSearchCommand;

		public ICommand StartSearchCommand
		{
			get
			{
				return _startSearchCommand ?? (_startSearchCommand = CreateCommand(ExecuteStartSearchCommand));
			}
		}
        /// <summary>
        /// Also used to restart the search after the connection-list dialog closes and after a
        /// connection failure.
        /// </summary>
        private void ExecuteStartSearchCommand(object obj)
        {
            SearchDevices();
            UpdateDeviceList();
        }
        #endregion


        /// <summary>
        /// Every handler added here must be removed in EndObserver; a handler left subscribed would
        /// keep this view model attached to the shared managers.
        /// </summary>
        void StartupObserver()
        {
            MP_IEUManager.SharedManager().DidConnectionFailed += Manager_DidConnectionFailed;

			MP_SearchManager manager = MP_SearchManager.SharedManager();
            manager.DidStartSearchDevices += Manager_DidStartSearchDevices;
            manager.DidUpdateFoundDevices += Manager_DidUpdateFoundDevices;
            manager.DidFinishSearchDevices += Manager_DidFinishSearchDevices;
            manager.DidFinishAllSearchDevices += Manager_DidFinishAllSearchDevices;
        }
        
        void EndObserver()
        {
            MP_IEUManager.SharedManager().DidConnectionFailed -= Manager_DidConnectionFailed;

            MP_SearchManager manager = MP_SearchManager.SharedManager();
            manager.DidStartSearchDevices -= Manager_DidStartSearchDevices;
            manager.DidUpdateFoundDevices -= Manager_DidUpdateFoundDevices;
            manager.DidFinishSearchDevices -= Manager_DidFinishSearchDevices;
            manager.DidFinishAllSearchDevices -= Manager_DidFinishAllSearchDevices;
        }

        /// <summary>
        /// The DeviceInfo mode has no branch here and starts no search.
        /// </summary>
        private void SearchDevices()
        {
            ListItems.Clear();
            if (ListType == eListType.NormalSelect)
            {
                MP_SearchManager.SharedManager().StartSelectSearch();
            }
            else if (ListType == eListType.Favorite)
            {
                MP_SearchManager.SharedManager().StartFavoriteSearch();
            }
            else if (ListType == eListType.History)
            {
                MP_SearchManager.SharedManager().StartHistorySearch();
            }
        }

		/// <summary>
		/// Rebuilds every row from the managers' current device lists; selection and favorite marks
		/// are read back from the search manager rather than kept from the old rows.
		/// </summary>
		private void UpdateDeviceList()
		{
			ListItems.Clear();
            if (ListType == eListType.NormalSelect)
            {
                ListItems.Add("Search by IP Address");
                ListItems.Add("Search by the Connection List");
            }

			MP_SearchManager manager = MP_SearchManager.SharedManager();
            if (ListType == eListType.NormalSelect)
            {
                foreach (IEU_Device device in manager.FoundDevices)
				{
                    ListItems.Add(new SelectDeviceListItem()
                    {
                        DeviceName = device.name,
                        IPAddress = device.ipV4AddrStr,
                        Resolution = device.strResolution,
                        Status = device.searchStateStr,
                        DeviceInfo = device,

                        IsAvailable = device.isAvailable(),
                        IsSelected = manager.IsSelectedDevice(device),
                    });
				}
            }
            else if (ListType == eListType.Favorite)
            {
                foreach (IEU_Device device in manager.FoundDevicesWithFavorite)
                {
                    ListItems.Add(new FavoriteListItem()
                    {
                        DeviceName = device.name,
                        IPAddress = device.ipV4AddrStr,
                        Resolution = device.strResolution,
                        Status = device.searchStateStr,
                        DeviceInfo = device,

                        IsFavorite = manager.IsFavoriteDevice(device),

                        IsAvailable = device.isAvailable(),
                        IsSelected = manager.IsSelectedDevice(device),
                    });
                }
            }
            else if (ListType == eListType.History)
            {
                foreach (IEU_Device device in manager.FoundDevicesWithHistory)
                {
                    // A device last connected today shows only its time, such as 09:05; any
                    // earlier connection shows the year, month and day instead.
                    string dateFormat = device.lastConnectedDate.Date == DateTime.Now.Date ? "HH:mm" : "yyyy/MM/dd";
                    ListItems.Add(new HistoryListItem()
                    {
                        DeviceName = device.name,
                        IPAddress = device.ipV4AddrStr,
                        Resolution = device.strResolution,
                        Status = device.searchStateStr,
                        DeviceInfo = device,

                        LastConnectionDate = device.lastConnectedDate.ToString(dateFormat),

                        IsAvailable = device.isAvailable(),
                        IsSelected = manager.IsSelectedDevice(device),
                    });
                }
            }
            else if (ListType == eListType.DeviceInfo)
            {
                foreach (IEU_Device device in MP_IEUManager.SharedManager().ConnectedDevices)
                {
                    // If reading deviceType throws, the row falls back to the default enum value,
                    // which is then stored as an int.
                    IEU_DeviceType devicetype = default(IEU_DeviceType);
                    try
                    {
                        devicetype = device.deviceType;
                    }
                    catch(Exception)
                    {
                    }

                    ListItems.Add(new DeviceInfoListItem()
                    {
                        DeviceName = device.name,
                        IPAddress = device.ipV4AddrStr,
                        Resolution = device.strResolution,

                        DeviceInfo = device,
                        IsFavorite = manager.IsFavoriteDevice(device),

                        DeviceType = (int)devicetype
                    });
                }
            }
		}

        
        /// <summary>
        /// Opens the connection-list dialog with the given file, with the same stop-and-restart of
        /// the search as the menu row.
        /// </summary>
        internal void RequestImportConnectionList(string fileName)
        {
            OpenConnectionListDialog(fileName);
        }

        public event EventHandler ReloadAnimationStart;
        public event EventHandler ReloadAnimationStop;
        /// <summary>
        /// Raises start or stop, so the view can run or end its reload animation; nothing happens
        /// when no handler is attached.
        /// </summary>
        void ReloadAnimation(bool start)
        {
            if (start)
            {
                if (ReloadAnimationStart != null)
                    ReloadAnimationStart(this, EventArgs.Empty);
            }
            else
            {
                if (ReloadAnimationStop != null)
                    ReloadAnimationStop(this, EventArgs.Empty);
            }
        }
        public event EventHandler ConnectionInfoChanged;
        /// <summary>
        /// Tells listeners that the selection or the device rows changed.
        /// </summary>
        void ConnectionInfoChange()
        {
            if (ConnectionInfoChanged != null) ConnectionInfoChanged(this, EventArgs.Empty);
        }
        /// <summary>
        /// Collects the devices of all selected rows and connects them in one call; with none
        /// selected, nothing is done.
        /// </summary>
        internal void ConnectToDevices()
        {
            IEU_Device[] devices = ListItems.OfType<DeviceListItem>().Where(item => item.IsSelected).Select(item => { return item.DeviceInfo; }).ToArray(); ;
            if (devices.Count() > 0)
            {
                (Application.Current as App).ConnectToDevices(devices);
            }
        }

        /// <summary>
        /// The animation starts when a search begins and stops only when every search has finished,
        /// not at each partial finish.
        /// </summary>
        void Manager_DidStartSearchDevices(object sender, EventArgs e)
        {
            mDispatcher.Invoke(new Action(() => {
                ReloadAnimation(true);
            }));
        }
        /// <summary>
        /// Unlike the animation handlers, this rebuilds the list on the thread that raises the
        /// event, without going through the dispatcher.
        /// </summary>
        void Manager_DidUpdateFoundDevices(object sender, EventArgs e)
        {
            UpdateDeviceList();
            ConnectionInfoChange();
        }
        void Manager_DidFinishSearchDevices(object sender, EventArgs e)
        {
        }
        void Manager_DidFinishAllSearchDevices(object sender, EventArgs e)
        {
            mDispatcher.Invoke(new Action(() => {
                ReloadAnimation(false);
            }));
        }
        /// <summary>
        /// A failed connection restarts the search and rebuilds the list, so device states are read
        /// again.
        /// </summary>
        void Manager_DidConnectionFailed(object sender, MP_IEUManager.ConnectionFailedEventArgs args)
        {
            ExecuteStartSearchCommand(null);
        }
    }
}
