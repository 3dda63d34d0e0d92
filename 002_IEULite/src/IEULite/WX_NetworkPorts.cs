/*
 * Wraps the network functions of the native IEULiteSDKBase.dll to list network adapters and to
 * pass IP address change notifications on to a delegate. Each listing property asks the library
 * for a handle to a snapshot and reads a count. It then copies every field of each entry into
 * managed WX_NetworkPort objects and frees the handle. Observation works through the single shared
 * instance: startObservingWithDelegate registers a callback with the library, and static flags
 * decide, each time the callback fires, whether the delegate is invoked. stopObserving clears the
 * delegate and unregisters.
 */
using System;
using System.Runtime.InteropServices;

namespace IEULite
{
    /// <summary>
    /// Read-only snapshot of one adapter; its strings are managed copies, so they stay valid after
    /// the native handle is freed.
    /// </summary>
    public class WX_NetworkPort
    {
        internal WX_NetworkPort( string description, string adapterName, string IpAddress, string subNetMask, string type )
        {
            _description = description;
            _adapterName = adapterName;
            _ipAddress = IpAddress;
            _subNetMask = subNetMask;
            _type = type;
        }

        private string _description;
        public string description { get { return _description; } private set { _description = value; } }

        private string _adapterName;
        public string adapterName { get { return _adapterName; } private set { _adapterName = value; } }

        private string _ipAddress;
        public string ipAddress { get { return _ipAddress; } private set { _ipAddress = value; } }

        private string _subNetMask;
        public string subNetMask { get { return _subNetMask; } private set { _subNetMask = value; } }

        private string _type;
        public string type { get { return _type; } private set { _type = value; } }
    }

    public class WX_NetworkPorts
    {
		/// <summary>
		/// StdCall signature of the callback the native library calls on an address change; it
		/// takes and returns nothing.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate void NotifyChangeIpAddress(); 
		/// <summary>
		/// Holds the callback passed to native code, keeping the delegate reachable so it is not
		/// garbage-collected while the library may still call it through its function pointer.
		/// </summary>
		private NotifyChangeIpAddress notifyChangeIpAddress;
        /// <summary>
        /// The imports below use Cdecl and raw pointers. Their char* results are read as ANSI
        /// strings, and the index runs from 0 to count minus one of the same handle.
        /// </summary>
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void*WX_NetworkPorts_createAllNicInfoLowLevel(); 
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void*WX_NetworkPorts_createEnabledNicInfoLowLevel(); 
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void WX_NetworkPorts_deleteAllNicInfoLowLevel(void* handleNicsInfo); 
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe char* WX_NetworkPorts_getDescriptionFromNicsInfoLowLevel(void* handleNicsInfo, int aiIndex); 
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe char* WX_NetworkPorts_getAdapterNameFromNicsInfoLowLevel(void* handleNicsInfo, int aiIndex); 
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe char* WX_NetworkPorts_getIpAddressFromNicsInfoLowLevel(void* handleNicsInfo, int aiIndex); 
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe char* WX_NetworkPorts_getSubNetMaskFromNicsInfoLowLevel(void* handleNicsInfo, int aiIndex); 
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int WX_NetworkPorts_countOfNicsInfoLowLevel(void* handleNicsInfo); 
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe char* WX_NetworkPorts_getTypeFromNicsInfoLowLevel(void* handleNicsInfo, int aiIndex);
		[DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int WX_NetworkPorts_createNotifyAddrChangeLowLevel([MarshalAs(UnmanagedType.FunctionPtr)] NotifyChangeIpAddress notifyChangeIpAddress);
		[DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int WX_NetworkPorts_deleteNotifyAddrChangeLowLevel();

        /// <summary>
        /// Eagerly created singleton; the private constructor leaves sharedNetworkPorts as the only
        /// way to get an instance.
        /// </summary>
        static WX_NetworkPorts instance = new WX_NetworkPorts();
        private WX_NetworkPorts() {
        }
        public static WX_NetworkPorts sharedNetworkPorts() {
            return instance;
        }

        #region WX_NetworkSettings protocol

        /// <summary>
        /// Lists the adapters returned by the native enabled-NIC query, building a new array on
        /// every read. When the handle is null, or the count is 0 or negative, an empty array is
        /// returned and nothing is freed.
        /// </summary>
        public WX_NetworkPort[] ports { 
            get
            {  
                WX_NetworkPort[] ports = new WX_NetworkPort[0];

                unsafe
                {
                    void* handleNicsInfo;
                    if (IntPtr.Zero != (IntPtr)(handleNicsInfo = WX_NetworkPorts_createEnabledNicInfoLowLevel()))
                    {
                        int count = WX_NetworkPorts_countOfNicsInfoLowLevel(handleNicsInfo);
                        if (count > 0)
                        {
                            ports = new WX_NetworkPort[count];
                            for (int i = 0; i < count; i++)
                            {
                                // PtrToStringAnsi copies the text into a managed string, which is
                                // why the handle can be freed afterwards. A null native pointer
                                // gives a null property value.
                                string description = Marshal.PtrToStringAnsi((IntPtr)WX_NetworkPorts_getDescriptionFromNicsInfoLowLevel(handleNicsInfo, i));
                                string adapterName = Marshal.PtrToStringAnsi((IntPtr)WX_NetworkPorts_getAdapterNameFromNicsInfoLowLevel(handleNicsInfo, i));
                                string IpAddress = Marshal.PtrToStringAnsi((IntPtr)WX_NetworkPorts_getIpAddressFromNicsInfoLowLevel(handleNicsInfo, i));
                                string subNetMask = Marshal.PtrToStringAnsi((IntPtr)WX_NetworkPorts_getSubNetMaskFromNicsInfoLowLevel(handleNicsInfo, i));
                                string type = Marshal.PtrToStringAnsi((IntPtr)WX_NetworkPorts_getTypeFromNicsInfoLowLevel(handleNicsInfo, i));

                                ports[i] = new WX_NetworkPort(description, adapterName, IpAddress, subNetMask, type);
                            }
                        }
                        // Frees the snapshot only after every entry has been copied, since all the
                        // getters read from it.
                        WX_NetworkPorts_deleteAllNicInfoLowLevel(handleNicsInfo);
                    }
                }

                return ports;
            }
        }
        /// <summary>
        /// Differs from ports only in the native create call, which asks for all NICs instead of
        /// only enabled ones; empty and null handling are the same.
        /// </summary>
        public WX_NetworkPort[] allPorts { 
            get
            {  
                WX_NetworkPort[] ports = new WX_NetworkPort[0];
                unsafe
                {
                    void* handleNicsInfo;
                    if (IntPtr.Zero != (IntPtr)(handleNicsInfo = WX_NetworkPorts_createAllNicInfoLowLevel()))
                    {
                        int count = WX_NetworkPorts_countOfNicsInfoLowLevel(handleNicsInfo);
                        if (count > 0)
                        {
                            ports = new WX_NetworkPort[count];
                            for (int i = 0; i < count; i++)
                            {
                                string description = Marshal.PtrToStringAnsi((IntPtr)WX_NetworkPorts_getDescriptionFromNicsInfoLowLevel(handleNicsInfo, i));
                                string adapterName = Marshal.PtrToStringAnsi((IntPtr)WX_NetworkPorts_getAdapterNameFromNicsInfoLowLevel(handleNicsInfo, i));
                                string IpAddress = Marshal.PtrToStringAnsi((IntPtr)WX_NetworkPorts_getIpAddressFromNicsInfoLowLevel(handleNicsInfo, i));
                                string subNetMask = Marshal.PtrToStringAnsi((IntPtr)WX_NetworkPorts_getSubNetMaskFromNicsInfoLowLevel(handleNicsInfo, i));
                                string type = Marshal.PtrToStringAnsi((IntPtr)WX_NetworkPorts_getTypeFromNicsInfoLowLevel(handleNicsInfo, i));

                                ports[i] = new WX_NetworkPort(description, adapterName, IpAddress, subNetMask, type);
                            }
                        }
                        WX_NetworkPorts_deleteAllNicInfoLowLevel(handleNicsInfo);
                    }
                }

                return ports;
            }
        }

		/// <summary>
		/// Static gate that the callback checks each time it fires; it is true by default, so
		/// notifications flow as soon as observing starts.
		/// </summary>
		static bool isObserving = true;

		static string currentSSID = null;
        
        public void enableObserving() {
            isObserving = true;
		}
        /// <summary>
        /// Suppresses delegate calls without unregistering the native callback, and also resets
        /// currentSSID to null. enableObserving turns the gate back on but leaves currentSSID as it
        /// is.
        /// </summary>
        public void disableObserving() {
            isObserving = false;
			currentSSID = null;
		}

		/// <summary>
		/// Static, so the delegate set most recently is the one the callback uses.
		/// </summary>
		static WX_NetworkSettingsDelegate networkSettingsDelegate = null;

		/// <summary>
		/// Replaces the stored delegate and callback, then registers the callback, returning true
		/// when the native registration returns nonzero. The lambda reads the static fields when it
		/// runs, not when it is built, so a later disableObserving or stopObserving takes effect on
		/// the next notification.
		/// </summary>
		public bool startObservingWithDelegate(WX_NetworkSettingsDelegate networkSettingsDelegate) {
            WX_NetworkPorts.networkSettingsDelegate = networkSettingsDelegate;

            notifyChangeIpAddress = () =>
            {
                if (isObserving && WX_NetworkPorts.networkSettingsDelegate != null) {
					// didChangeIpAddress is not called here; it is wrapped in a
					// WX_NetworkSettingsDelegateCall and handed to the shared SDK's beginInvoke.
					WX_NetworkSettingsDelegateCall call = new WX_NetworkSettingsDelegateCall(WX_NetworkPorts.networkSettingsDelegate.didChangeIpAddress);
					IEULiteSDK.sharedSDK().beginInvoke(call);
				}
            };

			return WX_NetworkPorts_createNotifyAddrChangeLowLevel(notifyChangeIpAddress) != 0;
		}

		/// <summary>
		/// Clears the delegate before unregistering, so a callback arriving in between finds null
		/// and does nothing. It returns true whatever the native call reports.
		/// </summary>
		public bool stopObserving() {
            networkSettingsDelegate = null;
            WX_NetworkPorts_deleteNotifyAddrChangeLowLevel();

			return true;
		}

        #endregion
    }
}
