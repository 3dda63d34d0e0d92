/*
 * Wraps the shared device-search and easy-connection objects of the IEULite library behind one
 * process-wide instance that the UI talks to. Start methods hand this object to the library as the
 * search delegate, and the constructor registers it as the easy-connection delegate, so every
 * library callback comes back here and is re-raised as a .NET event. The manager keeps only two
 * pieces of its own state: the list of devices the user has selected and a counter of searches
 * that have reported a start but not yet a finish. That counter drives IsSearching and the
 * DidFinishAllSearchDevices event. Everything else, such as found devices, favorites and history,
 * is read from and written to the library directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IEULite;
using MultiPresenter.Properties;

namespace MultiPresenter.Manager
{
    public class MP_SearchManager : IEU_SearchDevDelegate, IEU_EasyConnectionDelegate
    {
        /// <summary>
        /// Created eagerly when the type is first used, so the constructor runs, and the delegate
        /// is registered, before any caller can reach SharedManager.
        /// </summary>
        private static MP_SearchManager manager = new MP_SearchManager();

        /// <summary>
        /// Incremented in didStartSearchDevices and decremented in didFinishSearchDevices. A search
        /// that the library never reports as started is therefore not counted.
        /// </summary>
        private int mSearchCount = 0;
        /// <summary>
        /// Devices the user has picked. Entries are added and removed only by the Select and
        /// Unselect methods, and duplicates are never stored.
        /// </summary>
        private List<IEU_Device> mSelectedDevices;

        private MP_SearchManager()
        {
            mSelectedDevices = new List<IEU_Device>();
            // Registers for network-change callbacks once for the whole process. Search callbacks
            // are not registered here; each start call passes this instance instead.
            IEU_EasyConnection.sharedEasyConnection().setDelegate(this);
        }

        public static MP_SearchManager SharedManager()
        {
            return manager;
        }

        /// <summary>
        /// Only the selection is reset. The search counter and the library's found-device list are
        /// left as they are.
        /// </summary>
        public void RefreshSharedManager()
        {
            UnselectDeviceAll();
        }

        #region Status
        public bool IsUsingBroadcast
        {
            get
            {
                return IEU_SearchDev.sharedSearchDevice().isUsingBroadcast;
            }
        }

        public bool IsUsingConnectionList
        {
            get
            {
                return IEU_SearchDev.sharedSearchDevice().isUsingConnectionList;
            }
        }

        public bool IsSearching
        {
            get
            {
                // True while at least one started search has not reported its finish.
                return mSearchCount > 0;
            }
        }

        public int CurrentSignalLevel
        {
            get
            {
                return IEU_EasyConnection.sharedEasyConnection().currentSignalLevel;
            }
        }
        #endregion

        #region IEU_SearchDevDelegate
        public event EventHandler DidStartSearchDevices;

        private void OnDidStartSearchDevices()
        {
            // The handler is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot make the call hit null. The other On… raisers use
            // the same pattern.
            var handler = DidStartSearchDevices;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        public event EventHandler DidUpdateFoundDevices;

        private void OnDidUpdateFoundDevices()
        {
            var handler = DidUpdateFoundDevices;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        public event EventHandler DidFinishSearchDevices;

        private void OnDidFinishSearchDevices()
        {
            var handler = DidFinishSearchDevices;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        public event EventHandler DidFinishAllSearchDevices;

        private void OnDidFinishAllSearchDevices()
        {
            var handler = DidFinishAllSearchDevices;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        public event EventHandler DidChangeSelect;

        private void OnDidChangeSelect()
        {
            var handler = DidChangeSelect;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        public event EventHandler WillChangeNetwork;

        public void OnWillChangeNetwork()
        {
            var handler = WillChangeNetwork;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        public event EventHandler DidChangeNetwork;

        private void OnDidChangeNetwork()
        {
            var handler = DidChangeNetwork;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
        public delegate void FailToChangeNetworkEventHandler(object sender, FailToChangeNetworkEventArgs args);
        /// <summary>
        /// Carries the library's error code unchanged. GetConnectErrorMessage turns that code into
        /// user-facing text.
        /// </summary>
        public class FailToChangeNetworkEventArgs : EventArgs
        {
            private readonly string mErrorCode;
            public string ErrorCode
            {
                get { return this.mErrorCode; }
            }

            public FailToChangeNetworkEventArgs(string errorCode)
            {
                this.mErrorCode = errorCode;
            }
        }
        public event FailToChangeNetworkEventHandler DidFailToChangeNetwork;

        private void OnDidFailToChangeNetwork(string errorCode)
        {
            var handler = DidFailToChangeNetwork;
            if (handler != null)
            {
                handler(this, new FailToChangeNetworkEventArgs(errorCode));
            }
        }
        public delegate void CancelToChangeNetworkEventHandler(object sender, CancelToChangeNetworkEventArgs args);
        /// <summary>
        /// The Changed flag is passed through unchanged from didCancelToChangeNetwork.
        /// </summary>
        public class CancelToChangeNetworkEventArgs : EventArgs
        {
            private readonly bool mChanged;
            public bool Changed
            {
                get { return this.mChanged; }
            }

            public CancelToChangeNetworkEventArgs(bool changed)
            {
                this.mChanged = changed;
            }
        }
        public event CancelToChangeNetworkEventHandler DidCancelToChangeNetwork;

        private void OnDidCancelToChangeNetwork(bool changed)
        {
            var handler = DidCancelToChangeNetwork;
            if (handler != null)
            {
                handler(this, new CancelToChangeNetworkEventArgs(changed));
            }
        }
        public delegate void EventHandlerWithSSID(object sender, SSIDEventArgs args);
        /// <summary>
        /// Shared by RequestToEnterPassword and FailedToRecoverNetwork. For the latter, the SSID is
        /// the network the library reports as the original one.
        /// </summary>
        public class SSIDEventArgs : EventArgs
        {
            private readonly string mSSID;
            public string SSID
            {
                get { return this.mSSID; }
            }

            public SSIDEventArgs(string ssid)
            {
                this.mSSID = ssid;
            }
        }
        public event EventHandlerWithSSID RequestToEnterPassword;

        private void OnRequestToEnterPassword(string ssid)
        {
            var handler = RequestToEnterPassword;
            if (handler != null)
            {
                handler(this, new SSIDEventArgs(ssid));
            }
        }

        public event EventHandler WillRecoverNetwork;

        private void OnWillRecoverNetwork()
        {
            var handler = WillRecoverNetwork;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        public event EventHandler DidRecoverNetwork;

        private void OnDidRecoverNetwork()
        {
            var handler = DidRecoverNetwork;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        public event EventHandlerWithSSID FailedToRecoverNetwork;

        private void OnFailedToRecoverNetwork(string ssid)
        {
            var handler = FailedToRecoverNetwork;
            if (handler != null)
            {
                handler(this, new SSIDEventArgs(ssid));
            }
        }
        #endregion

        #region SearchDevice
        public IEU_Device[] FoundDevices
        {
            // Read fresh from the library on each access, so two reads can differ while a search
            // is still running.
            get { return IEU_SearchDev.sharedSearchDevice().foundDevices(); }
        }

        /// <summary>
        /// Always returns true. Searches that fail to start are not reported through the return
        /// value.
        /// </summary>
        public bool StartSelectSearch()
        {
            if (this.IsSearching)
            {
                this.StopSearchDevice();
            }

            // UnselectDeviceAll clears the selection without raising DidChangeSelect, so listeners
            // see the change only through later search events.
            UnselectDeviceAll();
            IEU_SearchDev.sharedSearchDevice().clearFoundDevices();

            // Favorite and history searches always run. Broadcast and connection-list searches run
            // only when the library flags enable them. With both flags on, four searches are
            // started, and if each reports a start the counter reaches 4.
            if (this.IsUsingBroadcast)
            {
                IEU_SearchDev.sharedSearchDevice().startSearchByBroadcast(this);
            }
            IEU_SearchDev.sharedSearchDevice().startSearchByFavoriteDevices(this);
            IEU_SearchDev.sharedSearchDevice().startSearchByHistoryDevices(this);
            if (this.IsUsingConnectionList)
            {
                IEU_SearchDev.sharedSearchDevice().startSearchByConnectionList(this);
            }

            return true;
        }

        /// <summary>
        /// Unlike StartSelectSearch, this neither stops a running search nor clears the selection.
        /// It only empties the found list before broadcasting.
        /// </summary>
        public bool StartSearchByBroadcast()
        {
            IEU_SearchDev.sharedSearchDevice().clearFoundDevices();
            IEU_SearchDev.sharedSearchDevice().startSearchByBroadcast(this);
            return true;
        }

        /// <summary>
        /// Does not clear the found list, so a unicast result is added to whatever devices are
        /// already present.
        /// </summary>
        public void StartSearchByUnicastWithAddress(string ipAddress)
        {
            IEU_SearchDev.sharedSearchDevice().startSearchByUnicast(ipAddress, this);
        }

        public bool StopSearchDevice()
        {
            IEU_SearchDev.sharedSearchDevice().stopSearchDevice();
            return true;
        }
        #endregion

        public bool IsValidIpAddress(string ipAddress)
        {
            return IEU_SearchDev.sharedSearchDevice().isValidIpAddress(ipAddress);
        }

        #region QuickDownLoad
        public IEU_Device[] FoundDevicesWithPIN(string pinCode)
        {
            return IEU_SearchDev.sharedSearchDevice().foundDevicesWithPIN(pinCode);
        }

        public bool ChangeNetworkWithPIN(string pinCode)
        {
            return IEU_EasyConnection.sharedEasyConnection().changeNetworkWithPIN(pinCode);
        }

        public bool CancelToChangeNetwork()
        {
            return IEU_EasyConnection.sharedEasyConnection().cancelToChangeNetwork();
        }

        public bool SetEasyConnectionPassword(string password)
        {
            return IEU_EasyConnection.sharedEasyConnection().setPassword(password);
        }
        #endregion

        #region SelectDevice
        public bool IsSelectedDevice(IEU_Device device)
        {
            return mSelectedDevices.Contains(device);
        }

        /// <summary>
        /// Adding an already-selected device is a no-op and raises no event, yet it still returns
        /// true.
        /// </summary>
        public bool SelectDevice(IEU_Device device)
        {
            if (!mSelectedDevices.Contains(device))
            {
                mSelectedDevices.Add(device);
                OnDidChangeSelect();
            }
            return true;
        }

        /// <summary>
        /// Returns false and raises nothing when the device was not selected. That lets callers
        /// tell a real removal from a no-op.
        /// </summary>
        public bool UnselectDevice(IEU_Device device)
        {
            if (mSelectedDevices.Contains(device))
            {
                mSelectedDevices.Remove(device);
                OnDidChangeSelect();
                return true;
            }
            return false;
        }

        public bool UnselectDeviceAll()
        {
            mSelectedDevices.Clear();
            return true;
        }
        #endregion

        #region FavoriteDevice
        public IEU_Device[] FoundDevicesWithFavorite
        {
            get { return IEU_SearchDev.sharedSearchDevice().foundDevicesWithFavorites(); }
        }

        /// <summary>
        /// Stops unconditionally, even when nothing is running. The result is the library's start
        /// result, unlike StartSelectSearch's fixed true.
        /// </summary>
        public bool StartFavoriteSearch()
        {
            this.StopSearchDevice();
            IEU_SearchDev.sharedSearchDevice().clearFoundDevices();
            return IEU_SearchDev.sharedSearchDevice().startSearchByFavoriteDevices(this);
        }

        public bool IsFavoriteDevice(IEU_Device device)
        {
            // Reads the flag straight from the device object. This class keeps no favorite list of
            // its own.
            return device.isFavorite;
        }

        public bool AddFavoriteDevice(IEU_Device device)
        {
            return device.addFavorite();
        }

        public bool RemoveFavoriteDevice(IEU_Device device)
        {
            return device.removeFavorite();
        }
        #endregion

        #region HistoryDevice
        public IEU_Device[] FoundDevicesWithHistory
        {
            get { return IEU_SearchDev.sharedSearchDevice().foundDevicesWithHistory(); }
        }

        /// <summary>
        /// Follows the same stop-clear-start order as StartFavoriteSearch, limited to history
        /// devices.
        /// </summary>
        public bool StartHistorySearch()
        {
            this.StopSearchDevice();
            IEU_SearchDev.sharedSearchDevice().clearFoundDevices();
            return IEU_SearchDev.sharedSearchDevice().startSearchByHistoryDevices(this);
        }

        public bool AddDevicesToHistory(IEU_Device[] devices)
        {
            return IEU_SearchDev.sharedSearchDevice().addDevicesToHistory(devices);
        }
        #endregion

        #region IEU_SearchDevDelegate

        public void didStartSearchDevices(IEU_SearchDev searchDev)
        {
            mSearchCount++;
            OnDidStartSearchDevices();
        }

        public void didUpdateSearchDevices(IEU_SearchDev searchDev)
        {
            // A null sender is ignored. The update flag is read from the shared search object, not
            // from the argument.
            if (searchDev == null)
            {
                return;
            }
            if (IEU_SearchDev.sharedSearchDevice().isUpdatedFoundDevices)
            {
                OnDidUpdateFoundDevices();
            }
        }

        public void didFinishSearchDevices(IEU_SearchDev searchDev)
        {
            // Clamped at zero so an unmatched finish cannot drive the counter negative. Example:
            // with 4 running, three finishes raise DidFinishSearchDevices three times; the fourth
            // raises it again and then DidFinishAllSearchDevices, because the counter is now 0.
            mSearchCount = Math.Max(0, mSearchCount - 1);
            OnDidFinishSearchDevices();

            if (!this.IsSearching)
            {
                OnDidFinishAllSearchDevices();
            }
        }
        #endregion

        #region IEU_EasyConnectionDelegate

        /// <summary>
        /// The easy-connection callbacks below forward one-to-one to the matching events, with no
        /// state change here.
        /// </summary>
        public void willChangeNetwork()
        {
            this.OnWillChangeNetwork();
        }

        public void didChangeNetwork()
        {
            this.OnDidChangeNetwork();
        }

        public void didFailToChangeNetwork(string errorCode)
        {
            this.OnDidFailToChangeNetwork(errorCode);
        }

        public void didCancelToChangeNetwork(bool changed)
        {
            this.OnDidCancelToChangeNetwork(changed);
        }

        public void requestToEnterPassword(string ssid)
        {
            this.OnRequestToEnterPassword(ssid);
        }

        public void willRecoverNetwork()
        {
            this.OnWillRecoverNetwork();
        }

        public void didRecoverNetwork()
        {
            this.OnDidRecoverNetwork();
        }

        public void didFailToRecoverNetwork(string originalSSID)
        {
            this.OnFailedToRecoverNetwork(originalSSID);
        }
        #endregion

        /// <summary>
        /// Always starts with the generic failed-connect text, formatted with the target-device
        /// name. It then appends a newline and one detail line for a recognized code. Unrecognized
        /// codes get the base text only.
        /// </summary>
        internal static string GetConnectErrorMessage(string errorCode)
        {
            var msg = String.Format(Properties.Resources.IDS_FAILED_CONNECT_MSG, Properties.Resources.IDS_DEVICE_TYPE_TARGET_DEVICE);
            if (errorCode == "EASY_CONNECTION_E_WIFI_SWITCH")
            {
                // No adapter takes precedence over a disabled one. If the adapter is both
                // available and enabled, nothing is appended for this code.
                bool available = IEU_EasyConnection.sharedEasyConnection().available;
                bool enable = IEU_EasyConnection.sharedEasyConnection().enabled;
                if (!available)
                {
                    msg += System.Environment.NewLine + Properties.Resources.IDS_NO_AVAILABLE_WIRELESS_NETWORK_ADAPTER_ERR_MSG;
                }
                else if (!enable)
                {
                    msg += System.Environment.NewLine + Properties.Resources.IDS_WIRELESS_NETWORK_ADAPTER_DESABLED_ERR_MSG;
                }
            }
            else if (errorCode == "EASY_CONNECTION_E_NOT_MATCH_PINCODE")
            {
                msg += System.Environment.NewLine + Properties.Resources.IDS_NOT_FIND_DEVICE_PIN_CODE_ERR_MSG;
            }
            else if (errorCode == "EASY_CONNECTION_E_NOT_FOUND_SSID")
            {
                msg += System.Environment.NewLine + Properties.Resources.IDS_WIRELESS_NETWORK_NOT_FIND_SMART_CONNECTION_ERR_MSG;
            }
            else if (errorCode == "EASY_CONNECTION_E_CANNOT_CHANGE_NETWORK")
            {
                msg += System.Environment.NewLine + Properties.Resources.IDS_WIRELESS_NETWORK_NOT_CHANGE_ERR_MSG;
            }
            else if (errorCode == "EASY_CONNECTION_E_NOT_DHCP_SETTINGS")
            {
                msg += System.Environment.NewLine + Properties.Resources.IDS_WIRELESS_NETWORK_NOT_DHCP_SETTINGS_ERR_MSG;
            }
            return msg;
        }
    }
}
