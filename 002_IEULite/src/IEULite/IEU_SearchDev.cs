/*
 * Drives network device discovery through a native library and keeps the managed lists that
 * discovery feeds. A caller gets the single instance from sharedSearchDevice and calls startup
 * once to register the managed callbacks with the native side. It then starts a broadcast,
 * unicast, range, favorites, history or connection-list search, passing the listener that receives
 * start, update and finish events; stopSearchDevice ends the search and drops that listener. Each
 * native find callback turns the reported values into an IEU_Device, skips devices already found
 * with the same MAC and IP, refreshes any stored favorite or history copy and appends new ones to
 * the shared found list. Favorites, history and search options are persisted through
 * IEU_Preferences, and the native side pulls stored addresses back out through count and index
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Linq;
using System.Globalization;

namespace IEULite
{
    //! 장치 검색 기능을 담당하는 클래스
    public class IEU_SearchDev : IComparer<IEU_Device>
    {
        #region Storage key of setting

        //! 장치를 탐색하는 포트를 셋팅하는 타입에 대한 키값
        internal const string SEARCH_KEY_PORT = "search.network.port";
        //! [SEARCH_KEY_PORT] 에 기본값
        private const int SEARCH_VAL_PORT = 5320;

        //! 장치를 신호 방식을 활성화 하는 타입에 대한 키값
        internal const string SEARCH_KEY_USE_BROADCAST = "search.network.useBroadcast";
        //! [SEARCH_KEY_USE_BROADCAST] 에 기본값
        private const bool SEARCH_VAL_USE_BROADCAST = true;

        //! 장치를 검색하는 방법에 "최종 사용 프로젝터" 포함 여부
        internal const string SEARCH_KEY_SEARCH_PREV_PROJECTOR = "search.network.searchPrevProjector";
        //! [SEARCH_KEY_SEARCH_PREV_PROJECTOR] 에 기본값
        private const bool SEARCH_VAL_SEARCH_PREV_PROJECTOR = true;

        //! 선택된 랜카드에 대한 키값
        private const string SEARCH_KEY_SELECTED_NIC = "search.network.selectedNic";

        //! 장치를 접속 목록 기호 방식을 활성화 하는 타입에 대한 키값
        internal const string SEARCH_KEY_USE_CONNECTION_LIST = "search.network.useConnectionList";
        //! [SEARCH_KEY_USE_CONNECTION_LIST] 에 기본값
        private const bool SEARCH_VAL_USE_CONNECTION_LIST = true;

        //! 신호 방식이 아닌 장치 선택에 있어서 장치에 호출에 사용되는 IP 어드레스
        private const string SEARCH_KEY_SELECTED_DEVICES = "search.network.selectedDevices";
        //! [SEARCH_KEY_SELECTED_DEVICES]에서 사용되는 값자체에 형태
        private const string SEARCH_VAL_SELECTED_DEVICES = "0";
        //! [SEARCH_KEY_SELECTED_DEVICES]에서 사용되는 값자체에 형태에서 사용되는 문자
        private const string SEARCH_VAL_SELECTED_DEVICES_SEPARATOR = ";";

        //! 즐겨찾기에 저장된 장치에 대한 키 값
        private const string SEARCH_KEY_FAVORITE_DEVICES = "search.favoriteDevices";
        //! 이력기능에 저장된 장치에 대한 키 값
        private const string SEARCH_KEY_HISTORY_DEVICES = "search.historyDevices";
        //! 마지막 접속된 장치 보관함에 저장할 최대 장치 갯수
        private const int SEARCH_HISTORY_MAX = 10;
        #endregion

        #region Callback method & Delegate method

        //! low레벨에 검색에 의해 발견된 장치들
        private static List<IEU_Device> _foundDevices;
        /// <summary>
        /// Favorites and history are static and loaded from preferences by the constructor, so the
        /// instance methods and every native callback read the same lists; the native side reads
        /// them by index through the count and address callbacks.
        /// </summary>
        private static List<IEU_Device> _favoriteDevices;
        /// <summary>
        /// History is kept newest first by last-connected date and trimmed to SEARCH_HISTORY_MAX
        /// entries whenever addDevicesToHistory adds to it.
        /// </summary>
        private static List<IEU_Device> _historyDevices;

        //! 네이티브 라이브러리에 등록되는 콜백 델리게이트
        private NotifyStartSearchDevices notifyStartSearchDevice;
        /// <summary>
        /// Each delegate handed to the native library is kept in an instance field so it stays
        /// reachable while native code holds its function pointer; a delegate reclaimed by the
        /// garbage collector would leave the native side with a dangling callback.
        /// </summary>
        private NotifyFindSearchDevices notifyFindSearchDevices;
        /// <summary>
        /// Used for favorites searches: reports a device only when it matches a stored favorite.
        /// </summary>
        private NotifyFindSearchDevices notifyFindSearchDevicesWithFavorites;
        /// <summary>
        /// Used for history searches: reports a device only when it matches a stored history entry.
        /// </summary>
        private NotifyFindSearchDevices notifyFindSearchDevicesWithHistory;
        private NotifyFinishSearcheDevices notifyFinishSearcheDevices;
        /// <summary>
        /// The count and index callbacks let the native search pull addresses from the managed
        /// favorites, history and connection-list cache; each index the native side passes must be
        /// below the count it just received.
        /// </summary>
        private GetCountOfFavorites getCountOfFavorites;
        private GetIpAddressAtIndexOfFavorites getIpAddressAtIndexOfFavorites;
        private GetCountOfHistory getCountOfHistory;
        private GetIpAddressAtIndexOfHistory getIpAddressAtIndexOfHistory;
        private GetCountOfConnectionList getCountOfConnectionList;
        /// <summary>
        /// Reads the address cache that startSearchByConnectionList fills, not the live connection
        /// list.
        /// </summary>
        private GetIpAddressAtIndexOfConnectionList getIpAddressAtIndexOfConnectionList;

        //! 장치 찾기 시작에 대한 델리게이트
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void NotifyStartSearchDevices();

        //! 장치가 발견되었을 경우의 델리게이트
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate void NotifyFindSearchDevices(
            string name,
            string strIpAddr,
            string strIpMask,
            string strMacAddr,
            int width,
            int height,
            int status,
            string strStatus,
            byte* apucEncPrio,
            int numEncPrio,
            uint caps,
            uint devType,
            uint lanType,
            byte* apucPINCode,
            uint pinLength);

        //! 장치 찾기 완료에 대한 델리게이트
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void NotifyFinishSearcheDevices();

        //! 즐겨찾기에 저장된 장치 갯수를 요청한 델리게이트
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int GetCountOfFavorites();

        //! 즐겨찾기에 저장된 장치 IP 어드레스를 요청한 델리게이트
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate String GetIpAddressAtIndexOfFavorites(int index);

        //! 이력에 저장된 장치 갯수를 요청한 델리게이트
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int GetCountOfHistory();

        //! 이력에 저장된 장치 IP 어드레스를 요청한 델리게이트
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate String GetIpAddressAtIndexOfHistory(int index);

        //! 접속목록에 저장된 장치 갯수를 요청한 델리게이트
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int GetCountOfConnectionList();

        //! 접속목록에 저장된 장치 IP 어드레스를 요청한 델리게이트
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate String GetIpAddressAtIndexOfConnectionList(int index);

        #endregion

        #region Low level function for P/Invoke

        //! 초기화
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IEU_SearchDev_init();

        //! 리소스 해제
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IEU_SearchDev_release();

        //! 콜백 설정
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IEU_SearchDev_setCallback(
            [MarshalAs(UnmanagedType.FunctionPtr)] NotifyStartSearchDevices notifyStartSearchDevices,
            [MarshalAs(UnmanagedType.FunctionPtr)] NotifyFindSearchDevices notifyFindSearchDevices,
            [MarshalAs(UnmanagedType.FunctionPtr)] NotifyFindSearchDevices notifyFindSearchDevicesWithFavorites,
            [MarshalAs(UnmanagedType.FunctionPtr)] NotifyFindSearchDevices notifyFindSearchDevicesWithHistory,
            [MarshalAs(UnmanagedType.FunctionPtr)] NotifyFinishSearcheDevices notifyFinishSearcheDevices,
            [MarshalAs(UnmanagedType.FunctionPtr)] GetCountOfFavorites getCountOfFavorites,
            [MarshalAs(UnmanagedType.FunctionPtr)] GetIpAddressAtIndexOfFavorites getIpAddressAtIndexOfFavorites,
            [MarshalAs(UnmanagedType.FunctionPtr)] GetCountOfHistory getCountOfHistory,
            [MarshalAs(UnmanagedType.FunctionPtr)] GetIpAddressAtIndexOfHistory getIpAddressAtIndexOfHistory,
            [MarshalAs(UnmanagedType.FunctionPtr)] GetCountOfConnectionList getCountOfConnectionList,
            [MarshalAs(UnmanagedType.FunctionPtr)] GetIpAddressAtIndexOfConnectionList getIpAddressAtIndexOfConnectionList);

        //! 브로드캐스팅 검색을 시작하는 함수
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int IEU_SearchDev_startSearchByBroadCastLowLevel([MarshalAs(UnmanagedType.LPStr)] string nic, int port);

        //! 유니캐스트 검색을 시작하는 함수
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int IEU_SearchDev_startSearchByUniCastLowLevel([MarshalAs(UnmanagedType.LPStr)] string nic, [MarshalAs(UnmanagedType.LPStr)] string ipAddress, int port);

        //! 즐겨찾기에 저장된 장치를 통하여 검색을 시작하는 함수
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int IEU_SearchDev_startSearchByFavoriteDevicesLowLevel([MarshalAs(UnmanagedType.LPStr)] string nic, int port);

        //! 이력기능에 저장된 장치를 통해서 검색을 시작하는 함수
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int IEU_SearchDev_startSearchByHistoryDevicesLowLevel([MarshalAs(UnmanagedType.LPStr)] string nic, int port);

        //! 접속목록에 저장된 장치를 통해서 검색을 시작하는 함수
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int IEU_SearchDev_startSearchByConnectionListLowLevel([MarshalAs(UnmanagedType.LPStr)] string nic, int port);

        //! 입력된 IP 범위값을 이용하는 유니 케스트 검색을 시작하는 함수
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int IEU_SearchDev_startSearchByRangeLowLevel([MarshalAs(UnmanagedType.LPStr)] string nic, [MarshalAs(UnmanagedType.LPStr)] string startIp, [MarshalAs(UnmanagedType.LPStr)] string endIp, int port);

        //! 브로드캐스트가 사용되지 않는 장치를 선별하는 함수
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int IEU_SearchDev_startSearchBySelecedDevicesLowLevel([MarshalAs(UnmanagedType.LPStr)] string nic, [MarshalAs(UnmanagedType.LPStr)]string[] arrayIpAddress, int port);

        //! 장치 검색을 중지하는 함수
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int IEU_SearchDev_stopSearchDeviceLowLevel();

        #endregion

        #region Default value

        //! [SEARCH_KEY_PORT]에 기본 포트값
        private static int defaultValuePort = SEARCH_VAL_PORT;
        //! [SEARCH_KEY_USE_BROADCAST]에 기본으로 설정할 신호방식 사용 여부
        private static bool defaultValueUseBroadcast = SEARCH_VAL_USE_BROADCAST;
        //! [SEARCH_KEY_SEARCH_PREV_PROJECTOR]에 기본값으로 설정할 최종 사용 프로젝터 검색에 대한 결과값
        private static bool defaultValueSearchPrevProjector = SEARCH_VAL_SEARCH_PREV_PROJECTOR;
        //! [SEARCH_KEY_USE_CONNECTION_LIST]에 기본으로 설정할 접속 목록 사용 여부
        private static bool defaultValueUseConnectionList = SEARCH_VAL_USE_CONNECTION_LIST;

        /// <summary>
        /// Overrides a fallback used when a key has no stored value. Only the broadcast and
        /// previous-projector keys are matched; any other key, the connection-list key included,
        /// changes nothing and returns false. Calling it before the first sharedSearchDevice call
        /// matters, because the constructor writes the stored-or-fallback value back to
        /// preferences, after which the stored value wins.
        /// </summary>
        public static bool setDefaultValue(string key, bool value)
        {
            bool r = false;
            // Equals is called on the constant, so a null key simply fails the match instead of
            // throwing.
            if (SEARCH_KEY_USE_BROADCAST .Equals(key)) {
                IEU_SearchDev.defaultValueUseBroadcast = value;
                r = true;
            } else if (SEARCH_KEY_SEARCH_PREV_PROJECTOR.Equals(key)) {
                IEU_SearchDev.defaultValueSearchPrevProjector = value;
                r = true;
            }

            return r;
        }

        /// <summary>
        /// Integer counterpart: only the port key is recognised and returns true. An instance that
        /// already exists keeps its _port until startup reloads the stored value.
        /// </summary>
        public static bool setDefaultValue(string key, int value)
        {
            bool r = false;
            if (SEARCH_KEY_PORT.Equals(key)) {
                IEU_SearchDev.defaultValuePort = value;
                r = true;
            }

            return r;
        }
        #endregion

        #region Inner variable

        //! 싱글톤 처리를 위한 인스턴스 변수
        private static IEU_SearchDev instance = null;

        //! 발견된 장치 갯수
        private static int _prevCountOfFoundDevices = 0;

        //! 장치 검색 레벨 사이에서 이벤트를 전달하기 위한 델리게이트
        private static IEU_SearchDevDelegate searchDevDelegate = null;

        //! 장치 검색에 사용되는 IP 어드레스를 접속 목록에 있는 IP 어드레스와 비교하기 위해서 캐싱해 잠시 저장하는 변수
        private static String[] _cacheIpAddress = null;
        /// <summary>
        /// Port passed to every search call. It starts from the fallback, is replaced by the stored
        /// value in startup, and the port setter changes it without saving it.
        /// </summary>
        private int _port = defaultValuePort;
        #endregion

        #region for BCL?
        
        //! 생성자
        private IEU_SearchDev()
        {
            // Init setting
            savePort(state(SEARCH_KEY_PORT, defaultValuePort));
            // Each option is read with its fallback and written straight back, so after
            // construction every option key exists in preferences and later changes to the
            // fallbacks no longer affect these options.
            setUsingBroadcast(state(SEARCH_KEY_USE_BROADCAST, defaultValueUseBroadcast));
            setSearchingPrevProjector(state(SEARCH_KEY_SEARCH_PREV_PROJECTOR, defaultValueSearchPrevProjector));
            setUsingConnectionList(state(SEARCH_KEY_USE_CONNECTION_LIST, defaultValueUseConnectionList));

            // The capacity is only a starting size. The found list has no cap and is emptied only
            // by clearFoundDevices.
            _foundDevices = new List<IEU_Device>(SEARCH_HISTORY_MAX);

            // Favorite device and History device　
            _favoriteDevices = new List<IEU_Device>(0);
            // The list must exist before loading, because loading appends to it.
            loadFavoriteDevices();
            _historyDevices = new List<IEU_Device>(0);
            loadHistoryDevices();

            // Starts empty, so the connection-list count callback reports zero until
            // startSearchByConnectionList fills it.
            _cacheIpAddress = new String[0];
        }
        
        //! 싱글톤 초기화 함수
        static public IEU_SearchDev sharedSearchDevice()
        {
            // Returns the existing instance or builds it on first use; building it reads and
            // rewrites the stored options and loads favorites and history.
            if (null != instance) {
                return instance;
            }
            return instance = new IEU_SearchDev();
        }

        /// <summary>
        /// Completes an asynchronous delegate invocation. The state object passed when the call
        /// began must be the DelegateCall itself, otherwise the cast throws.
        /// </summary>
        private void DelegateCallEnd(IAsyncResult parameter)
        {
            DelegateCall call = (DelegateCall)parameter.AsyncState;
            call.EndInvoke(parameter);
        }

        //! 초기화
        unsafe public bool startup()
        { 
            // Init setting
            _port = loadPort();
            
            // The native library is initialised before callbacks are registered, and only startup
            // registers them, so it must run before any search. Each event wrapper passes this
            // instance to the listener through IEULiteSDK.beginInvoke.
            IEU_SearchDev_init();

            // The listener is read when the event fires, not when startup runs, so it is whichever
            // listener the latest start call stored.
            notifyStartSearchDevice = new NotifyStartSearchDevices(() =>
            {
                DelegateCall call = new DelegateCall(searchDevDelegate.didStartSearchDevices);
                IEULiteSDK.sharedSDK().beginInvoke(call, new object[] { this });
            });

            //! Devie Search.
            //! @{
            notifyFindSearchDevices = new NotifyFindSearchDevices((name, strIpAddr, strIpMask,strMacAddr, width, height, status, strStatus, apucEncPrio, numEncPrio, caps, devType, lanType, apucPINCode, pinLength) =>
            {
                // Builds a device from the reported fields and stores the raw status and a
                // localised status string as attributes before the extra native data is copied.
                IEU_Device dev = new IEU_Device(name, strIpAddr, strIpMask, strMacAddr, width, height);
                dev.setAttribute(status, "SRH_STATUS");
                dev.setAttribute(new LocaleStatus().localeStatus(strStatus), "SRH_STATUS_STR");
                setAdditionalAttributes(dev, apucEncPrio, numEncPrio, caps, devType, lanType, apucPINCode, pinLength);

                // Linear search for an already found device with the same MAC and IP. index equals
                // Count when nothing matches; for example, with three found devices and no match
                // it ends at 3, which marks the device as new.
                int index = 0;
                for( ; index < _foundDevices.Count() ; index++ ) {
                    if( true == _foundDevices[index].equalDeviceWithMACandIPAddress(dev) )
                    {
                        break;
                    }
                }

                // Only new devices refresh favorites and history, get appended and trigger an
                // update event. A repeat report of a known device is dropped, so the found list
                // keeps the status from its first report.
                if( index == _foundDevices.Count() ) {
                    // Refreshing before appending keeps the stored copies in step with what the
                    // listener sees; each update saves only when the device is available and
                    // already stored.
                    updateFavoriteDevice(dev);
                    updateHistoryDevice(dev);

                     _foundDevices.Add(dev);

                    DelegateCall call = new DelegateCall(searchDevDelegate.didUpdateSearchDevices);
                    IEULiteSDK.sharedSDK().beginInvoke(call, new object[] { this });
                }
            });

            // Same flow as the general find callback, but a device is considered only when it
            // equals a stored favorite; any other device is ignored and never reaches the found
            // list.
            notifyFindSearchDevicesWithFavorites = new NotifyFindSearchDevices((name, strIpAddr, strIpMask,strMacAddr, width, height, status, strStatus, apucEncPrio, numEncPrio, caps, devType, lanType, apucPINCode, pinLength) =>
            {
                IEU_Device dev = new IEU_Device(name, strIpAddr, strIpMask, strMacAddr, width, height);
                dev.setAttribute(status, "SRH_STATUS");
                dev.setAttribute(new LocaleStatus().localeStatus(strStatus), "SRH_STATUS_STR");
                setAdditionalAttributes(dev, apucEncPrio, numEncPrio, caps, devType, lanType, apucPINCode, pinLength);

                if (true == isFavoriteDevice(dev))
                {
                    int index = 0;
                    for (; index < _foundDevices.Count(); index++)
                    {
                        if (true == _foundDevices[index].equalDeviceWithMACandIPAddress(dev))
                        {
                            break;
                        }
                    }

                    if (index == _foundDevices.Count())
                    {
                        updateFavoriteDevice(dev);
                        updateHistoryDevice(dev);

                        _foundDevices.Add(dev);

                        DelegateCall call = new DelegateCall(searchDevDelegate.didUpdateSearchDevices);
                        IEULiteSDK.sharedSDK().beginInvoke(call, new object[] { this });
                    }
                }
            });

            // Same flow again, filtered by the history list instead of favorites.
            notifyFindSearchDevicesWithHistory = new NotifyFindSearchDevices((name, strIpAddr, strIpMask,strMacAddr, width, height, status, strStatus, apucEncPrio, numEncPrio, caps, devType, lanType, apucPINCode, pinLength) =>
            {
                IEU_Device dev = new IEU_Device(name, strIpAddr, strIpMask, strMacAddr, width, height);
                dev.setAttribute(status, "SRH_STATUS");
                dev.setAttribute(new LocaleStatus().localeStatus(strStatus), "SRH_STATUS_STR");
                setAdditionalAttributes(dev, apucEncPrio, numEncPrio, caps, devType, lanType, apucPINCode, pinLength);

                if (true == isHistoryDevice(dev))
                {
                    int index = 0;
                    for (; index < _foundDevices.Count(); index++)
                    {
                        if (true == _foundDevices[index].equalDeviceWithMACandIPAddress(dev))
                        {
                            break;
                        }
                    }

                    if (index == _foundDevices.Count())
                    {
                        updateFavoriteDevice(dev);
                        updateHistoryDevice(dev);

                        _foundDevices.Add(dev);

                        DelegateCall call = new DelegateCall(searchDevDelegate.didUpdateSearchDevices);
                        IEULiteSDK.sharedSDK().beginInvoke(call, new object[] { this });
                    }
                }
            });

            // The finish event is forwarded in the same way and leaves the found list as it is, so
            // callers read results through foundDevices.
            notifyFinishSearcheDevices = new NotifyFinishSearcheDevices(() =>
            {
                DelegateCall call = new DelegateCall(searchDevDelegate.didFinishSearchDevices);
                IEULiteSDK.sharedSDK().beginInvoke(call, new object[] { this });
            });
            //! @}


            // Favorite device callback implementation
            getCountOfFavorites = new GetCountOfFavorites(() =>
            {
                // Reads the live static list, so favorites added or removed between searches are
                // visible on the next native request.
                return _favoriteDevices.Count;
            });

            getIpAddressAtIndexOfFavorites = new GetIpAddressAtIndexOfFavorites((index) =>
            {
                // Only the IPv4 address string is handed back to the native side, not the rest of
                // the stored device.
                return _favoriteDevices[index].ipV4AddrStr;
            });

            // History device callback implementation
            getCountOfHistory = new GetCountOfHistory(() =>
            {
                return _historyDevices.Count;
            });

            // History lookups mirror the favorites pair, reading the live history list in its
            // newest-first order.
            getIpAddressAtIndexOfHistory = new GetIpAddressAtIndexOfHistory((index) =>
            {
                return _historyDevices[index].ipV4AddrStr;
            });

            //ConnectionList callback implementation
            getCountOfConnectionList = new GetCountOfConnectionList(() =>
            {
                // Reports the addresses cached by the last startSearchByConnectionList call, so
                // edits to the connection list after a search starts are not seen until the next
                // start.
                return _cacheIpAddress.Length;
            });

            getIpAddressAtIndexOfConnectionList = new GetIpAddressAtIndexOfConnectionList((index) =>
            {
                return _cacheIpAddress[index];
            });

            // The eleven function pointers are matched by position, so the argument order must
            // match the native parameter order exactly.
            IEU_SearchDev_setCallback(notifyStartSearchDevice, 
                notifyFindSearchDevices, 
                notifyFindSearchDevicesWithFavorites,
                notifyFindSearchDevicesWithHistory,
                notifyFinishSearcheDevices,
                getCountOfFavorites,
                getIpAddressAtIndexOfFavorites,
                getCountOfHistory,
                getIpAddressAtIndexOfHistory,
                getCountOfConnectionList,
                getIpAddressAtIndexOfConnectionList);

            // Always returns true; the native init and registration calls return no status.
            return true;
        }

        //! 리소수 해제
        public bool cleanup()
        {
            // Releases native resources and always returns true; the managed lists and stored
            // options are left untouched.
            IEU_SearchDev_release();
            return true;
        }

        unsafe void setAdditionalAttributes(IEU_Device device, byte* apucEncPrio, int numEncPrio, uint caps, uint devType, uint lanType, byte* apucPINCode, uint pinLength)
        {
            // The raw value is cast to IEU_DeviceType without a range check, so an unknown native
            // value is stored as an unnamed enum value.
            IEU_DeviceType tmpDevType = (IEU_DeviceType)devType;

            // Encoder priorities are copied byte by byte so the device holds a managed array
            // rather than a pointer into native memory. For example, numEncPrio 3 copies the bytes
            // at offsets 0, 1 and 2, and zero gives an empty array.
            byte[] prio = new byte[numEncPrio];
            for (int index = 0; index < numEncPrio; index++)
            {
                prio[index] = apucEncPrio[index];
            }
            device.setAttribute(prio, "SRH_ENC_PRIO");
            device.setAttribute(caps, "SRH_CAPS");
            device.setAttribute(tmpDevType, "SRH_DEVTYPE");
            device.setAttribute(lanType, "SRH_LANTYPE");

            // The PIN attribute is set only when native code passes a non-null pointer, so devices
            // without one carry no SRH_SECURE_PIN attribute at all; when present, pinLength bytes
            // are copied.
            if (null != apucPINCode)
            {
                byte[] pinCode = new byte[pinLength];
                for (int index = 0; index < pinLength; index++)
                {
                    pinCode[index] = apucPINCode[index];
                }
                device.setAttribute(pinCode, "SRH_SECURE_PIN");
            }
        }
        #endregion

        #region PREF. SAVE & LOAD

        //! get state
        private bool state(string key, bool defValue)
        {
            // Thin wrapper over the shared preferences store, passing defValue as the fallback for
            // a missing key.
            return IEU_Preferences.sharedPreferences().loadData(key, defValue);
        }

        //! set state
        private void setState(string key, bool value)
        {
            // Writes straight to preferences; there is no managed cache of option values.
            IEU_Preferences.sharedPreferences().saveData(key, value);
        }

        //! get state
        private int state(string key, int defValue)
        {
            return IEU_Preferences.sharedPreferences().loadData(key, defValue);
        }

        //! set state
        private void setState(string key, int value)
        {
            IEU_Preferences.sharedPreferences().saveData(key, value);
        }
        #endregion

        #region Devices & Found devices
        /// <summary>
        /// Compares the current count with the count recorded by the last foundDevices call.
        /// Example: foundDevices returns 3 devices and records 3; a fourth device arrives and this
        /// becomes true until foundDevices is called again.
        /// </summary>
        public bool isUpdatedFoundDevices
        {
            get
            {
                if (_prevCountOfFoundDevices != _foundDevices.Count)
                {
                    return true;
                }
                return false;
            }
        }

        //! 검색된 장치 객체(IEU_Device class) 배열을 반환하는 method
        public IEU_Device[] foundDevices()
        {
            // Copies into a new array so callers cannot change the list itself, though the device
            // objects are shared with the found list.
            int numOfDevices = _foundDevices.Count;
            IEU_Device[] devices = new IEU_Device[numOfDevices];
            // Recording the count here is what resets isUpdatedFoundDevices.
            _prevCountOfFoundDevices = numOfDevices;

            for (int index = 0; index < numOfDevices; index++) {
                devices[index] = _foundDevices[index];
            }
            return devices; 
        }

        //! PIN CODE와 매칭
        internal bool isMatchDeviceWithPIN(IEU_Device device, String pinCode)
        {
            // Matching is left entirely to IEU_Device.isEqualToPIN.
            return device.isEqualToPIN(pinCode);
        }

        /// <summary>
        /// Returns the found devices whose PIN matches, in found-list order; with no found devices
        /// or no match the result is an empty array, never null. Unlike foundDevices, it does not
        /// record the count, so isUpdatedFoundDevices is unaffected.
        /// </summary>
        public IEU_Device[] foundDevicesWithPIN(String pinCode)
        {
            int numOfDevices = _foundDevices.Count;
            IEU_Device[] devices = new IEU_Device[0];

            if ( 0 < numOfDevices) {
                List<IEU_Device> filteredDevice = new List<IEU_Device>(0);

                for (int index = 0; index < numOfDevices; index++) {
                    IEU_Device device = _foundDevices[index];
                    if (isMatchDeviceWithPIN(device, pinCode)) {
                        filteredDevice.Add(device);
                    }
                }
                devices = filteredDevice.ToArray();
            }
            return devices; 
        }

        //! 검색된 장치 목록을 초기화하는 함수
        public bool clearFoundDevices()
        {
            // Stopping before clearing ends the running search and clears the listener. The stop
            // call's result is ignored, and this always returns true.
            stopSearchDevice();
            _foundDevices.Clear();
            _prevCountOfFoundDevices = 0;
            return true;
        }
        #endregion

        #region Search method
        //! 브로드캐스팅을 통하여 특정 네트워크 카라도의 검색을 시작할 때 호출되는 함수
        public bool startSearchByBroadcastWithNIC(string nic, IEU_SearchDevDelegate searchDevDelegate)
        {
            // The listener is stored before the native call, so it replaces the previous one even
            // when starting fails. Returns false only when the native start returns 0.
            IEU_SearchDev.searchDevDelegate = searchDevDelegate;
            if (0 == IEU_SearchDev_startSearchByBroadCastLowLevel(nic, _port))
            {
                return false;
            }
            return true;
        }

        //! 유니캐스팅을 통하여 특정 네트워크 카드의 검색을 시작할 때 호출되는 함수
        public bool startSearchByUnicastWithNIC(string nic, string ipAddress, IEU_SearchDevDelegate searchDevDelegate)
        {
            // Unicast to one address on the named NIC, with the same listener and return rules as
            // the broadcast variant.
            IEU_SearchDev.searchDevDelegate = searchDevDelegate;
            if (0 == IEU_SearchDev_startSearchByUniCastLowLevel(nic, ipAddress, _port))
            {
                return false;
            }
            return true;
        }

        //! 입력된 IP 값의 범위를 통하여 특정 네트워크 카라도의 검색을 시작할 때 호출되는 함수
        public bool startSearchByRangeWithNIC(string nic, string startIp, string endIp, IEU_SearchDevDelegate searchDevDelegate)
        {
            // Range search between startIp and endIp on the named NIC, with the same listener and
            // return rules.
            IEU_SearchDev.searchDevDelegate = searchDevDelegate;
            if (0 == IEU_SearchDev_startSearchByRangeLowLevel(nic, startIp, endIp, _port))
            {
                return false;
            }
            return true;
        }

        //! 브로드캐스팅을 통해서 장치 찾기 시작
        public bool startSearchByBroadcast(IEU_SearchDevDelegate searchDevDelegate)
        {
            // Starts a broadcast on every network port, one native call per adapter name.
            // Individual results are ignored, and true is returned even when there are no ports.
            IEU_SearchDev.searchDevDelegate = searchDevDelegate;
           
            foreach (WX_NetworkPort port in WX_NetworkPorts.sharedNetworkPorts().ports)
            {
                IEU_SearchDev_startSearchByBroadCastLowLevel(port.adapterName, _port);
            }

            return true;
        }

        //! 유니캐스팅을 통해서 장치 찾기 시작
        public bool startSearchByUnicast(String ipAddress, IEU_SearchDevDelegate searchDevDelegate)
        {
            IEU_SearchDev.searchDevDelegate = searchDevDelegate;

            // Only the first port from WX_NetworkPorts is used; with no ports nothing is started,
            // but true is still returned.
            WX_NetworkPort[] ports = WX_NetworkPorts.sharedNetworkPorts().ports;

            if (0 != ports.Length)
            {
                IEU_SearchDev_startSearchByUniCastLowLevel(ports[0].adapterName, ipAddress, _port);
            }
            
            return true;
        }

        //! 장치목록을 통해서 장치 찾기 시작
        public bool startSearchByFavoriteDevices(IEU_SearchDevDelegate searchDevDelegate)
        {
            // The native search reads the favorites through the count and address callbacks
            // registered in startup, so only the adapter and port are passed here.
            IEU_SearchDev.searchDevDelegate = searchDevDelegate;            
            WX_NetworkPort[] ports = WX_NetworkPorts.sharedNetworkPorts().ports;

            if (0 != ports.Length) {
                IEU_SearchDev_startSearchByFavoriteDevicesLowLevel(ports[0].adapterName, _port);
            }
            return true;
        }

        //! 이력(최근 연결 목록)을 통해서 장치 찾기 시작
        public bool startSearchByHistoryDevices(IEU_SearchDevDelegate searchDevDelegate)
        {
            // Same as the favorites start, but the native side reads the history list through its
            // callbacks.
            IEU_SearchDev.searchDevDelegate = searchDevDelegate;
            WX_NetworkPort[] ports = WX_NetworkPorts.sharedNetworkPorts().ports;
            if (0 != ports.Length) {
                IEU_SearchDev_startSearchByHistoryDevicesLowLevel(ports[0].adapterName, _port);
            }
            return true;
        }

        //! 접속목록에 저장된 IP 어드레스 배열 반환
        private String[] arrayOfIpAddressFromConnectionList()
        {
            // Collects addresses from enabled groups only, using the dictionary as a seen-set to
            // drop repeats while keeping first-seen order. Example: groups holding A, B and B, C
            // give A, B, C; a disabled group adds nothing.
            List<String> ipAddressArray = new List<String>();
            Dictionary<String, String> cacheDict = new Dictionary<String, String>();

            foreach (IEU_ConnectionGroup group in IEU_ConnectionList.sharedConnectionList().allConnectionGroups)
            {
                if (group.enabledSearch)
                {
                    foreach (IEU_ConnectionItem item in group.connectionItems)
                    {
                        if (!cacheDict.ContainsKey(item.ipv4AddrStr))
                        {
                            cacheDict.Add(item.ipv4AddrStr, item.ipv4AddrStr);
                            ipAddressArray.Add(item.ipv4AddrStr);
                        }
                    }
                }
            }
            return ipAddressArray.ToArray();
        }

        //! 접속목록을 통해서 장치 찾기 시작
        public bool startSearchByConnectionList(IEU_SearchDevDelegate searchDevDelegate)
        {
            IEU_SearchDev.searchDevDelegate = searchDevDelegate;
            WX_NetworkPort[] ports = WX_NetworkPorts.sharedNetworkPorts().ports;

            if (0 != ports.Length)
            {
                // The cache must be filled before the native start, because the native search asks
                // for the count and addresses through the connection-list callbacks. With no
                // ports, the previous cache stays.
                _cacheIpAddress = arrayOfIpAddressFromConnectionList();
                IEU_SearchDev_startSearchByConnectionListLowLevel(ports[0].adapterName, _port);
            }

            return true;
        }

        //! 장치 찾기 종료
        public bool stopSearchDevice()
        {
            // Maps the native result to true when it is non-zero. The listener is cleared whatever
            // the result, so a new start call must supply one again.
            int ret = IEU_SearchDev_stopSearchDeviceLowLevel() == 0 ? 0 : 1;
            IEU_SearchDev.searchDevDelegate = null;
            return (0 != ret ? true : false);
        }
        #endregion

        #region Check utilities
        //! 입력된 IP 주소값의 유효성을 확인하는 함수
        public bool isValidIpAddress(string nic, string ipAddress)
        {
            bool ret = true;
            bool isValid = true;
            int[] ipAddr = new int[4];

            String[] strArray = ipAddress.Split(new String[] { "." }, StringSplitOptions.None);
            if (4 == strArray.Length)
            {
                for (int index = 0; index < strArray.Length; index++)
                {
                    // The digits-only check rejects empty parts, signs and spaces before parsing,
                    // so a part such as -1 never reaches TryParse.
                    Match match = Regex.Match(strArray[index], "^[0-9]+$");
                    if (false == match.Success)
                    {
                        isValid = false;
                        break;
                    }

                    // TryParse still fails on digit runs too long for Int32, for example ten
                    // nines, which marks the address invalid.
                    if (false == Int32.TryParse(strArray[index], out ipAddr[index]))
                    {
                        isValid = false;
                        break;
                    }
                    // After the digit check a part cannot be negative, so in practice only values
                    // above 255 fail here.
                    if (ipAddr[index] < 0 || 255 < ipAddr[index])
                    {
                        isValid = false;
                        break;
                    }
                }
            }
            else
            {
                isValid = false;
            }

            if( false == isValid )
            {
                ret = false;
            }
            else 
            {
                // Formatting the parsed integers drops leading zeros, so the comparisons below
                // work on the canonical form.
                String validIpAddr = String.Format( CultureInfo.CurrentUICulture, "{0}.{1}.{2}.{3}", ipAddr[0], ipAddr[1], ipAddr[2], ipAddr[3]);

                if (true == validIpAddr.Equals(ipAddressFromNic(nic)) ||
                    true == validIpAddr.Equals("0.0.0.0") ||
                    true == validIpAddr.Equals("255.255.255.255") ||
                    true == validIpAddr.Equals("127.0.0.1"))
                {
                    ret = false;
                }
            }
            return ret;
        }

        //! 입력된 IP 주소값의 유효성을 확인하는 함수
        public bool isValidIpAddress(string ipAddress)
        {
            // Same parsing and reserved-address checks, but instead of one NIC it rejects the
            // address of any local port, each looked up through that port's description.
            bool ret = true;
            bool isValid = true;
            int[] ipAddr = new int[4];

            String[] strArray = ipAddress.Split(new String[] { "." }, StringSplitOptions.None);
            if (4 == strArray.Length)
            {
                for (int index = 0; index < strArray.Length; index++)
                {
                    Match match = Regex.Match(strArray[index], "^[0-9]+$");
                    if (false == match.Success)
                    {
                        isValid = false;
                        break;
                    }

                    if (false == Int32.TryParse(strArray[index], out ipAddr[index]))
                    {
                        isValid = false;
                        break;
                    }
                    if (ipAddr[index] < 0 || 255 < ipAddr[index])
                    {
                        isValid = false;
                        break;
                    }
                }
            }
            else
            {
                isValid = false;
            }

            if (false == isValid)
            {
                ret = false;
            }
            else
            {
                String validIpAddr = String.Format(CultureInfo.CurrentUICulture, "{0}.{1}.{2}.{3}", ipAddr[0], ipAddr[1], ipAddr[2], ipAddr[3]);

                if (true == validIpAddr.Equals("0.0.0.0") ||
                    true == validIpAddr.Equals("255.255.255.255") ||
                    true == validIpAddr.Equals("127.0.0.1"))
                {
                    ret = false;
                }
                else
                {                
                    // Stops at the first local port whose address equals the input.
                    foreach (var port in WX_NetworkPorts.sharedNetworkPorts().ports)
                    {
                        if (true == validIpAddr.Equals(ipAddressFromNic(port.description))) {
                            ret = false;
                            break;
                        }
                    }
                }
            }
            return ret;
        }

        //! active된 네트웍 카드가 있는지 확인하는 함수
        public bool isValidNic()
        {
            bool ret = false;
            foreach (var port in WX_NetworkPorts.sharedNetworkPorts().ports)
            {
                // false == true == x evaluates as (false == true) == x, which is false == x, so
                // the test passes when the port's address is not 0.0.0.0.
                if (false == true == ipAddressFromNic(port.description).Equals("0.0.0.0"))
                {
                    ret = true;
                    break;
                }
            }

            // This check runs in every case, so it can make the result true even when no port has
            // an address.
            if (true == IEU_EasyConnection.sharedEasyConnection().available)
            {
                ret = true;
            }
            return ret;
        }
        #endregion

        #region Search port setting
        //! 입력받은 통신 포트의 기본값 반환 함수
        public int defaultPort { get { return IEU_SearchDev.defaultValuePort; } }

        //! 저장된 통신 포트 타입을 반환하는 함수
        public int loadPort()
        {
            // Reads the stored port, falling back to the configured default; it does not change
            // _port.
            return state(SEARCH_KEY_PORT, defaultValuePort);
        }
        //! 입력받은 통신 포트 타입을 저장하는 함수
        public bool savePort(int port)
        {
            // Saves only; the port in use changes on the next startup or through the port
            // property.
            setState(SEARCH_KEY_PORT, port);
            return true;
        }

        //! 입력된 포트를 설정
        public int port { 
            // Changes the port for later search calls without saving it.
            set { 
                _port = value; 
            }
            get {
                return _port;
            }
        }
        #endregion

        #region Select device
        //! (public api) 신호 방식 사용이 비활성된 경우에 선택된 장치 반환한다.
        public IEU_Device[] selectedDevices()
        {
            // The stored value has the form count;ip;ip..., and the leading count is skipped by
            // starting from the second part. Example: 2;A;B splits into three parts and yields two
            // devices for A and B, while the fallback 0 yields an empty array.
            string[] strArray = IEU_Preferences.sharedPreferences().loadData(SEARCH_KEY_SELECTED_DEVICES,
                SEARCH_VAL_SELECTED_DEVICES).Split(SEARCH_VAL_SELECTED_DEVICES_SEPARATOR.ToCharArray());
            // The array length comes from the number of parts, not from the stored count. An empty
            // stored string still gives one part and therefore zero devices.
            IEU_Device[] devices = new IEU_Device[strArray.Length - 1];
            for (int index = 0; index < (strArray.Length - 1); index++) {
                // Only the address comes from storage; name, mask, MAC and size are fixed values,
                // so these devices carry none of the data a search reports.
                devices[index] = new IEU_Device( "selectedDevices", strArray[index+1], "255.255.255.0", "00:00:00:00:00:00", 1280, 800);
            }
            return devices;
        }

        //! 신호 방식 사용이 비활성된 경우에 선택된 장치를 등록
        public void setSelectedDevices(List<IEU_Device> selectedDevices)
        {
            // Writes the count followed by each address, the form selectedDevices parses. A null
            // list saves nothing, and an empty list saves 0.
            string str = null;
            if(null != selectedDevices) {
                str = selectedDevices.Count.ToString();
                for( int index = 0 ; index < selectedDevices.Count ; index++ ) {
                    IEU_Device device = selectedDevices[index];
                    str = String.Concat( str, SEARCH_VAL_SELECTED_DEVICES_SEPARATOR, device.ipV4AddrStr);
                }
                IEU_Preferences.sharedPreferences().saveData(SEARCH_KEY_SELECTED_DEVICES, str);
            }
        }

        //! 선택된 단일 장치 설정
        public void setSelectedDevice(IEU_Device device)
        {
            // Replaces the whole stored selection with this single device; null leaves the stored
            // selection as it was.
            if( null != device ) {
                List<IEU_Device> selectedDevices = new List<IEU_Device>();
                selectedDevices.Add(device);
                setSelectedDevices(selectedDevices);
            }
        }
        #endregion
        
        #region search option
        //! 장치 찾기시 신호 방식 사용 여부 확인하는 함수
        public bool usingBroadcast()
        {
            // Options are read from preferences on every call, so a value saved elsewhere shows up
            // immediately.
            return state(SEARCH_KEY_USE_BROADCAST, defaultValueUseBroadcast);
        }

        //! 장치 찾기시 신호 방식 사용 여부 확인하는 함수
        public bool isUsingBroadcast
        {
            // Same key and fallback as usingBroadcast, exposed as a property.
            get
            {
                return state(SEARCH_KEY_USE_BROADCAST, defaultValueUseBroadcast);
            }
        }

        //! 장치 찾기시 접속 목록 방식 사용 여부 확인하는 함수
        public bool isUsingConnectionList
        {
            get
            {
                return state(SEARCH_KEY_USE_CONNECTION_LIST, defaultValueUseConnectionList);
            }
        }

        //! 장치 찾기시 최종 사용 프로젝터 포함 여부 확인하는 함수
        public bool searchingPrevProjector()
        {
            return state(SEARCH_KEY_SEARCH_PREV_PROJECTOR, defaultValueSearchPrevProjector);
        }

        //! 장치 찾기시 신호 방식 사용 여부를 설정하는 함수
        public void setUsingBroadcast(bool value)
        {
            // Each setter saves immediately and neither starts nor stops a search.
            setState(SEARCH_KEY_USE_BROADCAST, value);
        }
        //! 장치 찾기시 최종 사용 프로젝터 포함 여부를 설정하는 함수
        public void setSearchingPrevProjector(bool value)
        {
            setState(SEARCH_KEY_SEARCH_PREV_PROJECTOR, value);
        }
        //! 장치 찾기시 접속 목록 방식 포함 여부를 설정하는 함수
        public void setUsingConnectionList(bool value)
        {
            setState(SEARCH_KEY_USE_CONNECTION_LIST, value);
        }
        #endregion

        #region Network port

        private static String convertIpAddressToString(int ipAddress)
        {
            return String.Format(CultureInfo.CurrentUICulture, "{0}.{1}.{2}.{3}", (ipAddress & 0xFF), (ipAddress >> 8 & 0xFF), (ipAddress >> 16 & 0xFF), (ipAddress >> 24 & 0xFF));
        }

        public string ipAddressFromNic(string nic)
        {
            string ipAddress = "0.0.0.0";
            foreach (WX_NetworkPort port in WX_NetworkPorts.sharedNetworkPorts().ports)
            {
                if (true == nic.Equals(port.description))
                {
                    ipAddress = port.ipAddress;
                }

            }

            return ipAddress;
        }

        /// <summary>
        /// Unlike ipAddressFromNic, this matches on adapter name; it also returns the last match
        /// and falls back to 0.0.0.0.
        /// </summary>
        public string subNetMaskFromNic(string nic)
        {
            string subNetMask = "0.0.0.0";
            foreach (WX_NetworkPort port in WX_NetworkPorts.sharedNetworkPorts().ports)
            {
                if (true == nic.Equals(port.adapterName))
                {
                    subNetMask = port.subNetMask;
                }

            }
            return subNetMask;
        }
        #endregion

        #region Favorite list
        /// <summary>
        /// Favorites are stored as a serialized IEU_DeviceSerializable array. The empty-array
        /// fallback means nothing was stored; otherwise each wrapper is unwrapped to its device.
        /// </summary>
        private void loadFavoriteDevices()
        {
            byte[] binary = new byte[0];
            binary = IEU_Preferences.sharedPreferences().loadData(SEARCH_KEY_FAVORITE_DEVICES, binary);
            if (binary.Length != 0)
            {
                IEU_DeviceSerializable[] deviceSerializableArray = (IEU_DeviceSerializable[])IEU_Preferences.sharedPreferences().binaryToObject(binary);
                foreach (IEU_DeviceSerializable deviceSerializable in deviceSerializableArray)
                {
                    _favoriteDevices.Add(deviceSerializable.device);
                }
            }
        }

        /// <summary>
        /// Wraps every favorite and rewrites the whole stored array, so each change to the list
        /// costs a full save.
        /// </summary>
        private void saveFavoriteDevices()
        {
            IEU_DeviceSerializable[] deviceSerializableArray = new IEU_DeviceSerializable[_favoriteDevices.Count];
            for (int index = 0; index < _favoriteDevices.Count; index++)
            {
                deviceSerializableArray[index] = new IEU_DeviceSerializable(_favoriteDevices[index]);
            }

            byte[] binary = IEU_Preferences.sharedPreferences().objectToBinary(deviceSerializableArray);
            IEU_Preferences.sharedPreferences().saveData(SEARCH_KEY_FAVORITE_DEVICES, binary);
        }

		/// <summary>
		/// Stores a basic copy of the device. An equal favorite is replaced in place so its
		/// position is kept; otherwise the copy is appended. Example: with favorites X and Y,
		/// adding an equal Y gives X and the new Y, while adding Z gives X, Y, Z. Always saves and
		/// returns true.
		/// </summary>
		internal bool addFavoriteDevice (IEU_Device device){
			IEU_Device favoriteDevice = IEU_Device.basicDeviceWithDevice (device);
			
			int index = 0;
			for (; index < _favoriteDevices.Count; index++) {
				if (_favoriteDevices [index].equalsDevice (favoriteDevice)) {
					_favoriteDevices.RemoveAt (index);
					_favoriteDevices.Insert (index, favoriteDevice);
					break;
				}
			}
			
			if (index == _favoriteDevices.Count) {
				_favoriteDevices.Add (favoriteDevice);
			}
			
			saveFavoriteDevices ();
			return true;
		}
        
        /// <summary>
        /// Called from the find callbacks. Only an available device that equals an existing
        /// favorite refreshes it, in place and with a save; unknown devices are never added here.
        /// Always returns true.
        /// </summary>
        internal bool updateFavoriteDevice(IEU_Device device)
        {
            if (device.isAvailable())
            {
                for (int index = 0; index < _favoriteDevices.Count; index++)
                {
                    if (true == _favoriteDevices[index].equalsDevice(device))
                    {
                        IEU_Device target = IEU_Device.basicDeviceWithDevice(device);
                        _favoriteDevices.RemoveAt(index);
                        _favoriteDevices.Insert(index, target);

                        saveFavoriteDevices();
                        break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Removes the first equal favorite and saves, returning true; returns false without saving
        /// when nothing matches.
        /// </summary>
        internal bool removeFavoriteDevice(IEU_Device device)
        {
            bool ret = false;

            for (int index = 0; index < _favoriteDevices.Count; index++)
            {
                if ( true == _favoriteDevices[index].equalsDevice(device) )
                {
                    _favoriteDevices.RemoveAt(index);
                    saveFavoriteDevices();
                    ret = true;
                    break;
                }
            }

            return ret;
        }
        /// <summary>
        /// Uses equalsDevice, the same comparison the favorites find callback filters with.
        /// </summary>
        internal bool isFavoriteDevice(IEU_Device device)
        {
            bool ret = false;

            for (int index = 0; index < _favoriteDevices.Count; index++)
            {
                if ( true == _favoriteDevices[index].equalsDevice(device) )
                {
                    ret = true;
                    break;
                }
            }

            return ret;
        }
        /// <summary>
        /// Returns the first found device equal to the given one, or null. It compares with
        /// equalsDevice, not the MAC-and-IP check that guards additions to the found list.
        /// </summary>
        internal IEU_Device matchedDeviceWithFoundDevices(IEU_Device device)
        {
            IEU_Device target = null;

            for (int index = 0; index < _foundDevices.Count; index++)
            {
                if ( true == _foundDevices[index].equalsDevice(device) ) 
                {
                    target = _foundDevices[index];
                    break;
                }
            }

            return target;
        }

        /// <summary>
        /// One slot per favorite, in favorite order: the live found device when one matches,
        /// otherwise the stored copy. The result therefore has the favorites' length and never
        /// contains null.
        /// </summary>
        public IEU_Device[] foundDevicesWithFavorites()
        {
            IEU_Device[] target = new IEU_Device[_favoriteDevices.Count()];

            for (int indexFavorite = 0; indexFavorite < _favoriteDevices.Count; indexFavorite++)
            {
                IEU_Device device = matchedDeviceWithFoundDevices(_favoriteDevices[indexFavorite]);
                if (null == device)
                {
                    target[indexFavorite] = _favoriteDevices[indexFavorite];
                }
                else
                {
                    target[indexFavorite] = device;
                }
            }

            return target;
        }
        #endregion

        #region History list
        /// <summary>
        /// Loads history the same way as favorites, keeping the stored order, which saving always
        /// leaves newest first.
        /// </summary>
        private void loadHistoryDevices()
        {
            byte[] binary = new byte[0];
            binary = IEU_Preferences.sharedPreferences().loadData(SEARCH_KEY_HISTORY_DEVICES, binary);
            if (binary.Length != 0)
            {
                IEU_DeviceSerializable[] deviceSerializableArray = (IEU_DeviceSerializable[])IEU_Preferences.sharedPreferences().binaryToObject(binary);
                foreach (IEU_DeviceSerializable deviceSerializable in deviceSerializableArray)
                {
                    _historyDevices.Add(deviceSerializable.device);
                }
            }
        }

        /// <summary>
        /// Rewrites the whole stored history array on every call.
        /// </summary>
        private void saveHistoryDevices()
        {
            IEU_DeviceSerializable[] deviceSerializableArray = new IEU_DeviceSerializable[_historyDevices.Count];
            for (int index = 0; index < _historyDevices.Count; index++)
            {
                deviceSerializableArray[index] = new IEU_DeviceSerializable(_historyDevices[index]);
            }

            byte[] binary = IEU_Preferences.sharedPreferences().objectToBinary(deviceSerializableArray);
            IEU_Preferences.sharedPreferences().saveData(SEARCH_KEY_HISTORY_DEVICES, binary);

        }

		/// <summary>
		/// For each device, a basic copy stamped with the current time replaces an equal entry or
		/// is appended. The list is then sorted newest first, trimmed to SEARCH_HISTORY_MAX and
		/// saved, once per device inside the loop. Example: with ten entries, adding a new device
		/// gives eleven, sorting moves it to the front and the oldest is dropped.
		/// </summary>
		public bool addDevicesToHistory(IEU_Device[] devices){

			for (int i = 0; i < devices.Length; i++) {
				IEU_Device history = IEU_Device.basicDeviceWithDevice (devices[i]);
				
				int index = 0;
				// The fresh timestamp is what places this device at the front after sorting.
				history.setAttribute (DateTime.Now, "SRH_LAST_CONNECTED_DATE");
				for (; index < _historyDevices.Count; index++) {
					if (_historyDevices [index].equalsDevice (history)) {
						_historyDevices.RemoveAt (index);
						_historyDevices.Insert (index, history);
						break;
					}
				}
				
				if (index == _historyDevices.Count) {
					_historyDevices.Add (history);
				}
				
				
				// Array.Sort is not stable, so entries with equal dates may change their relative
				// order.
				IEU_Device[] sortedDevices = _historyDevices.ToArray();
				sortedDevices = sortDevicesWithLastConnectionDate(sortedDevices);
				_historyDevices = sortedDevices.ToList();
				
				// The list is sorted newest first, so removing from the end drops the oldest
				// entries.
				while (_historyDevices.Count > SEARCH_HISTORY_MAX) {
					_historyDevices.RemoveAt (_historyDevices.Count - 1);
				}
				
				saveHistoryDevices ();
			}
			return true;
		}

        /// <summary>
        /// Refreshes an available, already stored history entry with a basic copy but keeps the old
        /// entry's last-connected date, so discovery never changes history order.
        /// </summary>
        internal bool updateHistoryDevice(IEU_Device device)
        {
            if (device.isAvailable())
            {
                for (int index = 0; index < _historyDevices.Count; index++)
                {
                    if (true == _historyDevices[index].equalsDevice(device))
                    {
                        IEU_Device target = IEU_Device.basicDeviceWithDevice(device);
                        // Without this carry-over the refreshed entry would lose its date and sort
                        // differently on the next addDevicesToHistory.
                        target.setAttribute(_historyDevices[index].lastConnectedDate, "SRH_LAST_CONNECTED_DATE");

                        _historyDevices.RemoveAt(index);
                        _historyDevices.Insert(index, target);

                        saveHistoryDevices();
                        break;
                    }
                }

            }

            return true;
        }
    
        internal bool isHistoryDevice(IEU_Device device)
        {
            bool ret = false;

            for (int index = 0; index < _historyDevices.Count; index++)
            {
                if ( true == _historyDevices[index].equalsDevice(device) )
                {
                    ret = true;
                    break;
                }
            }

            return ret;
        }
        /// <summary>
        /// Works like foundDevicesWithFavorites, except that a matched found device also gets the
        /// history entry's last-connected date written onto it, which changes the shared found-list
        /// object too.
        /// </summary>
        public IEU_Device[] foundDevicesWithHistory()
        {
            IEU_Device[] target = new IEU_Device[_historyDevices.Count()];

            for (int indexHistory = 0; indexHistory < _historyDevices.Count; indexHistory++)
            {
                IEU_Device device = matchedDeviceWithFoundDevices(_historyDevices[indexHistory]);
                if (null == device)
                {
                    target[indexHistory] = _historyDevices[indexHistory];
                }
                else
                {
                    device.setAttribute(_historyDevices[indexHistory].lastConnectedDate, "SRH_LAST_CONNECTED_DATE");
                    target[indexHistory] = device;
                }
            }

            return target;
        }

        #endregion

        #region Sort
        //! IComparer interface delegate method
        public int Compare(IEU_Device deviceA, IEU_Device deviceB)
        {
            // Orders devices newest first: a device connected later than the other gives -1 so it
            // sorts earlier, the reverse gives 1, and equal dates give 0. A null device sorts
            // before any non-null one, and two nulls compare equal.
            int result;

            if( null == deviceA && null == deviceB ) {
                result = 0;
            }
            else if (null == deviceA) {
                result = -1;
            }
            else if (null == deviceB) {
                result = 1;
            }
            else {

                if( deviceA.lastConnectedDate > deviceB.lastConnectedDate ) {
                    result = -1;
                }
                else {
                    result = deviceA.lastConnectedDate < deviceB.lastConnectedDate ? 1 : 0;
                }
            }

            return result;
        }
        //! 장치 배열을 정렬 (DESC : 최근 접속을 앞으로 배치)
        internal IEU_Device[] sortDevicesWithLastConnectionDate(IEU_Device[] devices)
        {
            // Sorts the given array in place with this instance as the comparer and returns the
            // same array.
            Array.Sort(devices, this);
            return devices;
        }
        #endregion
    }
}
