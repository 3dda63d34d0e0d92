/*
 * Backs a device control screen. It mirrors the devices connected through the shared MP_IEUManager
 * into DeviceCollection, tracks one selected item, and exposes that device's sources, volume range
 * and capability-driven enable flags for binding. User actions arrive as commands or setters that
 * call a manager operation for SelectedDevice and refresh the UI state only when that call reports
 * success. Manager events, subscribed by LoadedCommand and removed by UnloadedCommand, trigger the
 * same four refresh methods: UpdateDeviceList, UpdateSourceList, UpdateSound and UpdateControl.
 * Collection edits and some property notifications are run through the Dispatcher passed to the
 * constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using MultiPresenter.Manager;
using MultiPresenter.ViewModel.DisplayDeviceView.DeviceControl;
using MultiPresenter.Util;
using IEULite;

namespace MultiPresenter.ViewModel.DisplayDeviceView
{
    class DeviceControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Dispatcher used to run collection edits and some change notifications; Dispatcher.Invoke
        /// is synchronous, so each caller waits until the work has run on that dispatcher's thread.
        /// </summary>
        Dispatcher mDispatcher;

        public DeviceControlViewModel(Dispatcher dispatcher)
        {
            DeviceCollection = new ObservableCollection<DeviceControlListItem>();
            SourceCollection = new ObservableCollection<String>();
            mDispatcher = dispatcher;
        }

        public ObservableCollection<DeviceControlListItem> DeviceCollection { get; set; }

        public ObservableCollection<String> SourceCollection { get; set; }

        /// <summary>
        /// Null whenever nothing is selected; every command and refresh method reads the device
        /// through this property rather than through SelectedItem.
        /// </summary>
        public IEU_Device SelectedDevice
        {
            get
            {
                if (SelectedItem == null)
                {
                    return null;
                }
                return SelectedItem.DeviceInfo;
            }
        }

        /// <summary>
        /// No setter raises this name, so bindings to SelectedDevice are refreshed only through
        /// their own means; the selection notification uses SelectedItemPropertyName.
        /// </summary>
        public const string SelectedDevicePropertyName = "SelectedDevice";

        public const string SelectedItemPropertyName = "SelectedItem";
        DeviceControlListItem _selectedItem = null;
        public DeviceControlListItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                if (_selectedItem == value)
                {
                    return;
                }
                _selectedItem = value;
                // The notification is marshalled through the dispatcher, while the three refreshes
                // below run on the calling thread and do their own marshalling where needed.
                mDispatcher.Invoke(new Action(() =>
                {
                    RaisePropertyChanged(SelectedItemPropertyName);
                }));

                // Order matters: the source list is rebuilt and synced to the new device first,
                // then volume values are copied, and then the enable flags are recomputed. With a
                // null value, UpdateSourceList empties the list and UpdateSound leaves the old
                // volume values in place.
                UpdateSourceList();
                UpdateSound();
                UpdateControl();
            }
        }

        /// <summary>
        /// Only the enable flags and visibility are refreshed after a successful change; Volume
        /// itself is updated only when UpdateSound runs, for example through the NeedUpdateSoundUI
        /// event.
        /// </summary>
        internal void ChangeVolume(int volume)
        {
            bool result = MP_IEUManager.SharedManager().ChangeVolume(volume, SelectedDevice);

            if (result)
            {
                UpdateControl();
            }
        }

        public const string SelectedSourcePropertyName = "SelectedSource";
        string _selectedSource = null;
        public string SelectedSource
        {
            get
            {
                return _selectedSource;
            }
            set
            {
                if (_selectedSource == value)
                {
                    return;
                }
                _selectedSource = value;
                mDispatcher.Invoke(new Action(() =>
                {
                    RaisePropertyChanged(SelectedSourcePropertyName);
                }));

                // Without a device the new value is stored and shown but no source change is sent.
                if (SelectedDevice == null)
                {
                    return;
                }

                // UpdateSourceList assigns the device's current source name here, and this check
                // keeps that sync from being sent back to the device as a new selection.
                if (SelectedDevice.selectedSourceName == value)
                {
                    return;
                }
                // The position in SourceCollection is used as the device's source index. This
                // relies on UpdateSourceList filling the collection in the same order as
                // SelectedDevice.sources. IndexOf returns -1 for a name that is not in the list.
                int sourceType = SelectedDevice.sourceTypeAtIndex(SourceCollection.IndexOf(value));

                bool result = MP_IEUManager.SharedManager().SelectSourceType(sourceType, SelectedDevice);

                if (result)
                {
                    UpdateControl();
                }
                else
                {
                    // After a failed switch, rebuilding the list resets SelectedSource to the
                    // device's actual source, so the view stops showing the rejected choice.
                    UpdateSourceList();
                }
            }
        }

        public const string IsControllablePropertyName = "IsControllable";
        bool _isControllable = false;
        /// <summary>
        /// True while the manager is not running, as computed in UpdateControl; it also gates the
        /// browse button.
        /// </summary>
        public bool IsControllable
        {
            get
            {
                return _isControllable;
            }
            set
            {
                if (_isControllable == value)
                {
                    return;
                }
                _isControllable = value;
                RaisePropertyChanged(IsControllablePropertyName);
            }
        }

        public const string IsSourceListEnabledPropertyName = "IsSourceListEnabled";
        bool _isSourceListEnabled = false;
        public bool IsSourceListEnabled
        {
            get
            {
                return _isSourceListEnabled;
            }
            set
            {
                if (_isSourceListEnabled == value)
                {
                    return;
                }
                _isSourceListEnabled = value;
                RaisePropertyChanged(IsSourceListEnabledPropertyName);
            }
        }

        public const string IsPictureControlEnabledPropertyName = "IsPictureControlEnabled";
        bool _isPictureControlEnabled = false;
        public bool IsPictureControlEnabled
        {
            get
            {
                return _isPictureControlEnabled;
            }
            set
            {
                if (_isPictureControlEnabled == value)
                {
                    return;
                }
                _isPictureControlEnabled = value;
                RaisePropertyChanged(IsPictureControlEnabledPropertyName);
            }
        }

        public const string IsSoundControlEnabledPropertyName = "IsSoundControlEnabled";
        bool _isSoundControlEnabled = false;
        public bool IsSoundControlEnabled
        {
            get
            {
                return _isSoundControlEnabled;
            }
            set
            {
                if (_isSoundControlEnabled == value)
                {
                    return;
                }
                _isSoundControlEnabled = value;
                RaisePropertyChanged(IsSoundControlEnabledPropertyName);
            }
        }

        public const string IsPowerOffEnabledPropertyName = "IsPowerOffEnabled";
        bool _isPowerOffEnabled = false;
        public bool IsPowerOffEnabled
        {
            get
            {
                return _isPowerOffEnabled;
            }
            set
            {
                if (_isPowerOffEnabled == value)
                {
                    return;
                }
                _isPowerOffEnabled = value;
                RaisePropertyChanged(IsPowerOffEnabledPropertyName);
            }
        }

        public const string IsBrowseServerEnabledPropertyName = "IsBrowseServerEnabled";
        bool _isBrowseServerEnabled = false;
        public bool IsBrowseServerEnabled
        {
            get
            {
                return _isBrowseServerEnabled;
            }
            set
            {
                if (_isBrowseServerEnabled == value)
                {
                    return;
                }
                _isBrowseServerEnabled = value;
                RaisePropertyChanged(IsBrowseServerEnabledPropertyName);
            }
        }

        public const string MinimumVolumePropertyName = "MinimumVolume";
        /// <summary>
        /// MinimumVolume, MaximumVolume and Volume are copied only from the selected device by
        /// UpdateSound. No clamping is done here, so Volume can briefly sit outside an old range
        /// while the three setters run one after another.
        /// </summary>
        int _minimumVolume;
        public int MinimumVolume
        {
            get
            {
                return _minimumVolume;
            }
            set
            {
                if (_minimumVolume == value)
                {
                    return;
                }
                _minimumVolume = value;

                mDispatcher.Invoke(new Action(() =>
                {
                    RaisePropertyChanged(MinimumVolumePropertyName);
                }));
            }
        }

        public const string MaximumVolumePropertyName = "MaximumVolume";
        int _maximumVolume;
        public int MaximumVolume
        {
            get
            {
                return _maximumVolume;
            }
            set
            {
                if (_maximumVolume == value)
                {
                    return;
                }
                _maximumVolume = value;

                mDispatcher.Invoke(new Action(() =>
                {
                    RaisePropertyChanged(MaximumVolumePropertyName);
                }));
            }
        }

        public const string VolumePropertyName = "Volume";
        int _volume;
        public int Volume
        {
            get
            {
                return _volume;
            }
            set
            {
                if(_volume == value)
                {
                    return;
                }
                _volume = value;

                mDispatcher.Invoke(new Action(() =>
                {
                    RaisePropertyChanged(VolumePropertyName);
                }));
            }
        }

        public const string ControlViewVisibilityPropertyName = "ControlViewVisibility";
        /// <summary>
        /// Starts at default(Visibility), which is Visible, and is toggled together with
        /// NoDeviceViewVisibility by UpdateControl.
        /// </summary>
        Visibility _controlViewVisibility;
        public Visibility ControlViewVisibility
        {
            get
            {
                return _controlViewVisibility;
            }
            set
            {
                if (_controlViewVisibility == value)
                {
                    return;
                }
                _controlViewVisibility = value;
                RaisePropertyChanged(ControlViewVisibilityPropertyName);
            }
        }

        public event EventHandler ReloadAnimationStart;

        public event EventHandler ReloadAnimationStop;

        /// <summary>
        /// Raises the start or stop event for the reload indicator; the null checks cover the case
        /// where the view has not subscribed. UpdateControl calls this on every refresh, so a
        /// handler can receive the same event several times in a row.
        /// </summary>
        void ReloadAnimation(bool start)
        {
            if (start)
            {
                if (ReloadAnimationStart != null)
                {
                    ReloadAnimationStart(this, EventArgs.Empty);
                }
            }
            else
            {
                if (ReloadAnimationStop != null)
                {
                    ReloadAnimationStop(this, EventArgs.Empty);
                }
            }
        }

        public const string NoDeviceViewVisibilityPropertyName = "NoDeviceViewVisibility";
        /// <summary>
        /// Starts hidden, so the control view shows until the first UpdateControl reports the
        /// connection state.
        /// </summary>
        Visibility _noDeviceViewVisibility =Visibility.Hidden;
        public Visibility NoDeviceViewVisibility
        {
            get
            {
                return _noDeviceViewVisibility;
            }
            set
            {
                if (_noDeviceViewVisibility == value)
                {
                    return;
                }
                _noDeviceViewVisibility = value;
                RaisePropertyChanged(NoDeviceViewVisibilityPropertyName);
            }
        }

        ICommand _loadedCommand;
        public ICommand LoadedCommand
        {
            get
            {
                // Created lazily on first access and cached, so the view always binds to the same
                // command instance.
                return _loadedCommand ?? (_loadedCommand = CreateCommand(ExecuteLoadedCommand));
            }
        }

        /// <summary>
        /// Subscribes to the manager events and then loads the full state. The device list comes
        /// first because it may pick a SelectedItem, which already runs the other three refreshes.
        /// The explicit calls cover a selection that did not change.
        /// </summary>
        void ExecuteLoadedCommand(object obj)
        {
            StartupObserver();

            UpdateDeviceList();
            UpdateSourceList();
            UpdateSound();
            UpdateControl();
        }

        ICommand _unloadedCommand;
        public ICommand UnloadedCommand
        {
            get
            {
                return _unloadedCommand ?? (_unloadedCommand = CreateCommand(ExecuteUnloadedCommand));
            }
        }

        /// <summary>
        /// Removes the handlers added on load. Events allow the same handler to be added twice, so
        /// every load must be matched by an unload or each manager event will trigger a double
        /// refresh.
        /// </summary>
        void ExecuteUnloadedCommand(object obj)
        {
            EndObserver();
        }

        ICommand _muteCommand;
        public ICommand MuteCommand
        {
            get
            {
                // Each device command below follows the same pattern: call one manager operation
                // for SelectedDevice, which may be null, and recompute the enable flags only when
                // the call returns true. A false result leaves the UI untouched.
                return _muteCommand ?? (_muteCommand = CreateCommand((_) =>
                {
                    bool result = MP_IEUManager.SharedManager().MutePicture(SelectedDevice);
                    if (result)
                    {
                        UpdateControl();
                    }
                }));
            }
        }

        ICommand _freezeCommand;
        public ICommand FreezeCommand
        {
            get
            {
                return _freezeCommand ?? (_freezeCommand = CreateCommand((_) =>
                {
                    bool result = MP_IEUManager.SharedManager().FreezePicture(SelectedDevice);
                    if (result)
                    {
                        UpdateControl();
                    }
                }));
            }
        }

        ICommand _resumeCommand;
        public ICommand ResumeCommand
        {
            get
            {
                return _resumeCommand ?? (_resumeCommand = CreateCommand((_) =>
                {
                    bool result = MP_IEUManager.SharedManager().ResumePicture(SelectedDevice);
                    if (result)
                    {
                        UpdateControl();
                    }
                }));
            }
        }

        ICommand _volumeDownCommand;
        public ICommand VolumeDownCommand
        {
            get
            {
                return _volumeDownCommand ?? (_volumeDownCommand = CreateCommand((_) =>
                {
                    bool result = MP_IEUManager.SharedManager().DecVolume(SelectedDevice);
                    if (result)
                    {
                        UpdateControl();
                    }
                }));
            }
        }

        ICommand _volumeUpCommand;
        public ICommand VolumeUpCommand
        {
            get
            {
                return _volumeUpCommand ?? (_volumeUpCommand = CreateCommand((_) =>
                {
                    bool result = MP_IEUManager.SharedManager().IncVolume(SelectedDevice);
                    if (result)
                    {
                        UpdateControl();
                    }
                }));
            }
        }

        ICommand _soundMuteCommand;
        public ICommand SoundMuteCommand
        {
            get
            {
                return _soundMuteCommand ?? (_soundMuteCommand = CreateCommand((_) =>
                {
                    bool result = MP_IEUManager.SharedManager().MuteSound(SelectedDevice);
                    if (result)
                    {
                        UpdateControl();
                    }
                }));
            }
        }

        ICommand _soundPlayCommand;
        public ICommand SoundPlayCommand
        {
            get
            {
                return _soundPlayCommand ?? (_soundPlayCommand = CreateCommand((_) =>
                {
                    bool result = MP_IEUManager.SharedManager().ResumeSound(SelectedDevice);
                    if (result)
                    {
                        UpdateControl();
                    }
                }));
            }
        }

        ICommand _powerOffCommand;
        public ICommand PowerOffCommand
        {
            get
            {
                return _powerOffCommand ?? (_powerOffCommand = CreateCommand((_) =>
                {
                    bool result = MP_IEUManager.SharedManager().PowerOff(SelectedDevice);
                    if (result)
                    {
                        UpdateControl();
                    }
                }));
            }
        }

        ICommand _disconnectCommand;
        public ICommand DisconnectCommand
        {
            get
            {
                return _disconnectCommand ?? (_disconnectCommand = CreateCommand((_) =>
                {
                    bool result = MP_IEUManager.SharedManager().Disconnect(SelectedDevice);
                    if (result)
                    {
                        UpdateControl();
                    }
                }));
            }
        }

        ICommand _browseCommand;
        public ICommand BrowseCommand
        {
            get
            {
                return _browseCommand ?? (_browseCommand = CreateCommand((_) =>
                {
                    // Browsing needs the device's IPv4 address, so nothing happens without a
                    // selection.
                    if (SelectedDevice == null)
                    {
                        return;
                    }
                    // Process.Start on a URL string opens it with the system's default handler; an
                    // empty or null URL from the helper is skipped so that no process is started.
                    string url = IEUDeviceUtil.GetWebSharingUrl(SelectedDevice.ipV4AddrStr);
                    if (!string.IsNullOrEmpty(url))
                    {
                        Process.Start(url);
                    }
                }));
            }
        }

        ICommand _reloadCommand;
        public ICommand ReloadCommand
        {
            get
            {
                return _reloadCommand ?? (_reloadCommand = CreateCommand((_) =>
                {
                    // Refreshes information for all devices, not just the selected one; the device
                    // and source lists are rebuilt only when the manager raises its update events.
                    bool result = MP_IEUManager.SharedManager().UpdateAllDevicesInfo();
                    if (result)
                    {
                        UpdateControl();
                    }
                }));
            }
        }

        /// <summary>
        /// Each handler here runs one of the refresh methods. It must be paired with EndObserver,
        /// which removes exactly the same six handlers.
        /// </summary>
        private void StartupObserver()
        {
            MP_IEUManager ieu = MP_IEUManager.SharedManager();

            ieu.DidDisconnectFromAllProjectors += Manager_DidDisconnectFromAllProjectors;
            ieu.DidDeviceChangedCaps += Manager_DidDeviceChangedCaps;
            ieu.NeedUpdateDevicesList += Manager_NeedUpdateDevicesList;
            ieu.NeedUpdateSourcesList += Manager_NeedUpdateSourcesList;
            ieu.NeedUpdateSoundUI += Manager_NeedUpdateSoundUI;
            ieu.NeedUpdateControlUI += Manager_NeedUpdateControlUI;
        }

        private void EndObserver()
        {
            MP_IEUManager ieu = MP_IEUManager.SharedManager();

            ieu.DidDisconnectFromAllProjectors -= Manager_DidDisconnectFromAllProjectors;
            ieu.DidDeviceChangedCaps -= Manager_DidDeviceChangedCaps;
            ieu.NeedUpdateDevicesList -= Manager_NeedUpdateDevicesList;
            ieu.NeedUpdateSourcesList -= Manager_NeedUpdateSourcesList;
            ieu.NeedUpdateSoundUI -= Manager_NeedUpdateSoundUI;
            ieu.NeedUpdateControlUI -= Manager_NeedUpdateControlUI;
        }

        private void UpdateDeviceList()
        {
            // The whole rebuild runs on the dispatcher thread because DeviceCollection is bound to
            // the view.
            mDispatcher.Invoke(new Action(() =>
            {
                MP_IEUManager ieu = MP_IEUManager.SharedManager();

                // The old position is remembered before Clear so the selection can be restored by
                // index later; IndexOf returns -1 when SelectedItem is null or no longer in the
                // list.
                int selectedIndex = DeviceCollection.IndexOf(SelectedItem);

                DeviceCollection.Clear();

                IEU_Device[] deviceList = ieu.ConnectedDevices;

                // A null device array leaves the list empty and the current selection unchanged.
                if (deviceList == null)
                {
                    return;
                }

                foreach (var dev in deviceList)
                {
                    // Reading deviceType is guarded; if it throws, the error is written to debug
                    // output and the row gets the enum's default value, cast to int.
                    IEU_DeviceType deviceType = default(IEU_DeviceType);
                    try
                    {
                        deviceType = dev.deviceType;
                    }
                    catch (Exception e)
                    {
                        Debug.Write(e);
                    }

                    DeviceCollection.Add(new DeviceControlListItem()
                    {
                        DeviceName = dev.name,
                        IPAddress = dev.ipV4AddrStr,
                        Resolution = dev.strResolution,
                        DeviceInfo = dev,
                        DeviceType = (int)deviceType
                    });
                }

                // While disconnected, the rows are shown but no selection is made.
                if (!ieu.IsConnected)
                {
                    return;
                }

                // An existing selection is left as it is, so a non-null SelectedItem still refers
                // to the row object from before the rebuild, not one of the new rows.
                if (SelectedDevice == null)
                {
                    // Restoring by index: with old index 2 and 5 new rows, row 2 is selected; with
                    // old index 2 and only 2 rows, 2 > 1, so the first row is used. An old index
                    // of -1 also falls back to the first row, and an empty list gives null.
                    if (selectedIndex < 0 || selectedIndex > DeviceCollection.Count - 1)
                    {
                        SelectedItem = DeviceCollection.FirstOrDefault();
                    }
                    else
                    {
                        SelectedItem = DeviceCollection.ElementAt(selectedIndex);
                    }
                }
            }));
        }

        private void UpdateSourceList()
        {
            mDispatcher.Invoke(new Action(() =>
            {
                // The list is emptied first, so a missing device or a device without source
                // selection leaves it empty.
                SourceCollection.Clear();

                if (SelectedDevice == null)
                {
                    return;
                }

                if (!SelectedDevice.isEnabledCapability(IEU_DeviceCapability.IEU_DevCap_Source_Select))
                {
                    return;
                }

                foreach (string name in SelectedDevice.sources)
                {
                    SourceCollection.Add(name);
                }

                // Syncs the selection to the device's active source. The SelectedSource setter
                // sees the device already on this name and sends nothing.
                SelectedSource = SelectedDevice.selectedSourceName;
            }));
        }

        private void UpdateSound()
        {
            // Without a device the previous volume values stay on screen.
            if (SelectedDevice == null)
            {
                return;
            }

            Volume = SelectedDevice.volume;
            MinimumVolume = SelectedDevice.minimumVolume;
            MaximumVolume = SelectedDevice.maximumVolume;
        }

        private void UpdateControl()
        {
            // The connection state decides which of the two views is visible. When disconnected,
            // the method returns early and the enable flags keep their last values.
            if (MP_IEUManager.SharedManager().IsConnected)
            {
                NoDeviceViewVisibility = Visibility.Hidden;
                ControlViewVisibility = Visibility.Visible;
            }
            else
            {
                NoDeviceViewVisibility = Visibility.Visible;
                ControlViewVisibility = Visibility.Hidden;
                return;
            }

            if (SelectedDevice == null)
            {
                return;
            }

            // "available" gates source, picture, sound and power controls, while browsing instead
            // needs the manager to be idle. Example: a device with web sharing while the manager
            // is running gives IsControllable false, IsBrowseServerEnabled false, and starts the
            // reload animation.
            bool available = MP_IEUManager.SharedManager().IsAvailable(SelectedDevice);
            bool controllable = !MP_IEUManager.SharedManager().IsRunning;

            bool sourceSelect = SelectedDevice.isEnabledCapability(IEU_DeviceCapability.IEU_DevCap_Source_Select);
            bool picCtrl = SelectedDevice.isEnabledCapability(IEU_DeviceCapability.IEU_DevCap_PIC_Control);
            bool audioCtrl = SelectedDevice.isEnabledCapability(IEU_DeviceCapability.IEU_DevCap_Audio_Control);
            bool powerCtrl = SelectedDevice.isEnabledCapability(IEU_DeviceCapability.IEU_DevCap_Power_Control);
            bool webSharing = SelectedDevice.isEnabledCapability(IEU_DeviceCapability.IEU_DevCap_Web_Sharing);

            IsControllable = controllable;

            IsSourceListEnabled = available && sourceSelect;
            IsPictureControlEnabled = available && picCtrl;
            IsSoundControlEnabled = available && audioCtrl;
            IsPowerOffEnabled = available && powerCtrl;
            IsBrowseServerEnabled = controllable && webSharing;

            // The animation runs exactly while controls are locked: running manager, so not
            // controllable, so start; idle manager, so stop.
            ReloadAnimation(!controllable);
        }
        
        #region Observer
        /// <summary>
        /// Shows the no-device view first, then clears the selection, which empties the source
        /// list. The device list is rebuilt with -1 as the remembered index, so if the manager
        /// still reports a connection, the first device is selected.
        /// </summary>
        private void Manager_DidDisconnectFromAllProjectors(object sender, System.EventArgs e)
        {
            UpdateControl();
            SelectedItem = null;
            UpdateDeviceList();
            UpdateSourceList();
        }

        private void Manager_DidDeviceChangedCaps(object sender, System.EventArgs e)
        {
            UpdateControl();
        }

        private void Manager_NeedUpdateDevicesList(object sender, System.EventArgs e)
        {
            UpdateDeviceList();
        }

        private void Manager_NeedUpdateSourcesList(object sender, System.EventArgs e)
        {
            UpdateSourceList();
        }

        private void Manager_NeedUpdateSoundUI(object sender, System.EventArgs e)
        {
            UpdateSound();
        }

        private void Manager_NeedUpdateControlUI(object sender, System.EventArgs e)
        {
            UpdateControl();
        }
        #endregion Observer
    }
}
