/*
 * Wraps the native IEULiteSDKBase library as a single shared object that registers devices, sends
 * info requests and routes completions back to callers. startup reads the stored port, initialises
 * the library and registers one callback. Each request queues its caller's delegate, and each
 * completion takes the oldest queued one, so replies pair with requests in first-in, first-out
 * order. Devices are kept in a local list and tagged with their native handle under the PJC_HANDLE
 * attribute key, which IEU_PJCResult uses to match results back to devices.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;


namespace IEULite
{
    public class IEU_PJC
    {

        private const string PJC_KEY_PORT = "pjc.network.port";
        /// <summary>
        /// Port used when nothing is stored under PJC_KEY_PORT; setDefaultValue can replace the
        /// static copy below.
        /// </summary>
        private const int PJC_VAL_PORT = 7142;
        private enum Locale
        {
            PJC_LOCALE_ENGLISH,
            PJC_LOCALE_JAPANES,
            PJC_LOCALE_CHINESE
        }

        /// <summary>
        /// Shared default that loadPort falls back to; changing it affects only later loadPort
        /// calls, such as the next startup.
        /// </summary>
        private static int defaultValuePort = PJC_VAL_PORT;
        /// <summary>
        /// Set from preferences by startup; savePort writes preferences but does not update this
        /// field.
        /// </summary>
        private int _port = PJC_VAL_PORT;

        /// <summary>
        /// Attribute key under which each device stores its native handle; IEU_PJCResult reads it
        /// to find the device a result belongs to.
        /// </summary>
        internal static string PJC_HANDLE = "PJC_HANDLE";


        /// <summary>
        /// Delegates awaiting a completion, oldest first: enqueDelegate appends and dequeDelegate
        /// removes index 0.
        /// </summary>
        private List<IEU_PJCDelegate> _delegates;
        private List<IEU_Device> _devices;

        private IEU_PJC()
        {
			_delegates = new List<IEU_PJCDelegate>(10);
            _devices = new List<IEU_Device>(10);
        }

        // #1 外部I/F
        static IEU_PJC instance = null;
        /// <summary>
        /// Creates the instance on the first call; later calls return that same instance.
        /// </summary>
        public static IEU_PJC sharedPJC()
        {
            if(instance != null) {
                return instance;
            }
            return instance = new IEU_PJC();
        }

        // #2 起動
        public bool startup()
        {
            // The port is read before init, so setDefaultValue or savePort change the port in use
            // only if called before startup.
            _port = loadPort();

            IEU_PJC_init(_port);
            // Runs for each native completion: it converts the function id text, pairs the result
            // with the oldest queued delegate and dispatches it.
            notifyComplete = (handle, handlePJ, strFuncId, errorId, result) => {
				IEU_PJCResult.FuncId funcId = IEU_PJCResult.getFuncIdFromStrFuncId(strFuncId);
                IEU_PJCResult workResult = new IEU_PJCResult(dequeDelegate(), handle, handlePJ, funcId, errorId, result);
                workResult.notifyComplete();
            };
            // The delegate is held in the notifyComplete field so it stays referenced for as long
            // as native code may call through the function pointer.
            IEU_PJC_setCallback(notifyComplete);
            return true;
        }

        // #3 停止
        public bool cleanup()
        {
            // Releases the native library; registered devices and queued delegates stay in their
            // lists.
            IEU_PJC_release();
            return true;
        }

        // #4 実装
        bool state(string key, bool defValue)
        {
            return IEU_Preferences.sharedPreferences().loadData(key, defValue);
        }

        void setState(string key, bool value)
        {
            IEU_Preferences.sharedPreferences().saveData(key, value);
        }

        int state(string key, int defValue)
        {
            return IEU_Preferences.sharedPreferences().loadData(key, defValue);
        }

        void setState(string key, int value)
        {
            IEU_Preferences.sharedPreferences().saveData(key, value);
        }



        /// <summary>
        /// Frees the native result memory behind handle; IEU_PJCResult's finalizer calls this for
        /// its own handle.
        /// </summary>
        public unsafe void deleteResult(IntPtr handle)
        {
            IEU_PJC_deleteResultLowLevel((void*)handle);
        }

        #region Preferences

        void setPort(int port)
        {
            _port = port;
        }

        public int port
        {
            get { return _port; }
        }

        public int defaultPort
        {
            get { return defaultValuePort; }
        }

        public int loadPort()
        {
            // Returns the stored port, or defaultValuePort (7142 unless changed) when none is
            // saved.
            return state(PJC_KEY_PORT, defaultValuePort);
        }

        public bool savePort(int port)
        {
            setState(PJC_KEY_PORT, port);
            return true;
        }

        /// <summary>
        /// Accepts only the port key: for PJC_KEY_PORT it updates the shared default and returns
        /// true; any other key changes nothing and returns false.
        /// </summary>
        public static bool setDefaultValue(string key, int value)
        {
            bool result = false;
            if (PJC_KEY_PORT.Equals(key))
            {
                defaultValuePort = value;
                result = true;
            }
            return result;
        }
        #endregion

        #region Device

        public unsafe bool addDevice_IPv4(IEU_Device device)
        {
            bool result = false;

            // The native call returns a pointer-sized handle; zero means the device was not added,
            // so it is neither tagged nor listed.
            ulong handle = (ulong)IEU_PJC_addDevice_IPv4LowLevel(device.ipV4AddrStr);
            if (handle != 0UL)
            {
                device.setHandle(handle, PJC_HANDLE);
				_devices.Add(device);
                result = true;
            }
            return result;
        }

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern void* IEU_PJC_addDevice_IPv4LowLevel([MarshalAs(UnmanagedType.LPStr)] String ipAddress);


        public unsafe bool removeAllDevices()
        {
            bool result = false;
            int length = _devices.Count;
            // With no devices, the library is not called and the method returns false.
            if (0 < length)
            {
                // Unmanaged array of native handles, one pointer per device; for example, 3
                // devices take 24 bytes in a 64-bit process.
                IntPtr appvHandle = Marshal.AllocCoTaskMem(sizeof(void*) * length);

                void** ppvHandle = (void**)appvHandle;
                for (int i = 0; i < length; i++)
                {
                    IEU_Device device = _devices.ElementAt(i);
                    *(ppvHandle + i) = (void*)device.handle(PJC_HANDLE);
                }
                // A nonzero return counts as success; the array is freed right after, because only
                // this call reads it.
                result = (IEU_PJC_removeAllDevicesLowLevel(ppvHandle, length) != 0);
                Marshal.FreeCoTaskMem(appvHandle);
                // Iterates the snapshot array from devices, so removing from _devices inside the
                // loop does not disturb enumeration; every device is detached even when the native
                // call reports failure.
                foreach (IEU_Device device in devices)
                {
                    removeDevice_Handle(device);
                }
            }
            return result;
        }


        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern int IEU_PJC_removeAllDevicesLowLevel(void** appvHandle, int aiLength);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern int IEU_PJC_removeDeviceLowLevel(void* apvHandle);


        /// <summary>
        /// Registers a device whose native handle came from elsewhere; a zero handle is rejected
        /// and leaves the device untagged.
        /// </summary>
        internal bool addDevice_Handle(IEU_Device device, ulong handle)
        {
            bool result = false;
            if (handle != 0L)
            {
                device.setHandle(handle, PJC_HANDLE);
                _devices.Add(device);
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Only detaches locally: drops the handle attribute and the list entry without calling the
        /// library.
        /// </summary>
        internal void removeDevice_Handle(IEU_Device device)
        {
            device.removeAttribute(PJC_HANDLE);
            _devices.Remove(device);
        }

        /// <summary>
        /// Returns a fresh copy on every access, so callers can iterate it while the underlying
        /// list changes.
        /// </summary>
        public IEU_Device[] devices
        {
            get
            {
                int length = _devices.Count;
                IEU_Device[] devices = new IEU_Device[length];
                for (int i = 0; i < length; i++)
                {
                    devices[i] = _devices.ElementAt(i);
                }
                return devices;
            }
        }
        #endregion

        #region Communication
        public unsafe bool send_GetDevicesInfo(IEU_PJCDelegate pjcDelegate, IEU_Device[] devices)
        {
            bool result = false;

            // IEU_Device *devices[]
            int length = devices.Length;
            // Allocated even when devices is empty, and freed on every path before returning.
            IntPtr appvHandle = Marshal.AllocCoTaskMem(sizeof(void*) * length);

            void** ppvHandle = (void**)appvHandle;
            for (int i = 0; i < length; i++)
            {
                *(ppvHandle + i) = (void*)devices[i].handle(PJC_HANDLE);
            }

            // An empty device array skips the request and queues no delegate, so the result is
            // false.
            if (0 < length)
            {
                // isCallback is 1 when a delegate was queued and 0 for a null delegate, since
                // Convert.ToInt32 maps true and false to those values.
                int isCallback = (Convert.ToInt32(enqueDelegate(pjcDelegate)));
                result = (IEU_PJC_send_GetDevicesInfoLowLevel(isCallback, ppvHandle, length, getCurrentLanguage()) != 0);
            }
            Marshal.FreeCoTaskMem(appvHandle);
            return result;
        }

        #region low level call to library function
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IEU_PJC_init(int aiPort);
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IEU_PJC_release();



        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern int IEU_PJC_send_GetDevicesInfoLowLevel( int isCallback,  void** appvHandle, int aiLength,  [MarshalAs(UnmanagedType.LPStr)] String language);

        /// <summary>
        /// Shape of completion callbacks from the library; strFuncId carries the function name text
        /// that getFuncIdFromStrFuncId maps to FuncId.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void NotifyComplete(IntPtr handle, IntPtr handlePJ, String strFuncId, int errorId, int result);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IEU_PJC_setCallback([MarshalAs(UnmanagedType.FunctionPtr) ]NotifyComplete notifyComplete);
        NotifyComplete notifyComplete;



        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern void IEU_PJC_deleteResultLowLevel( void* apvHandle);
        #endregion

        #endregion


        /// <summary>
        /// True while at least one queued delegate still awaits its completion.
        /// </summary>
        public bool isRunning
        {
            get
            {
                if (0<_delegates.Count)
                {
                    return true;
                }
                return false;
            }
        }


        internal bool enqueDelegate(IEU_PJCDelegate workPjcDelegate)
        {
            bool result = false;
            if (workPjcDelegate != null )
            {
                _delegates.Add(workPjcDelegate);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Removes and returns the oldest delegate; on an empty queue ElementAt(0) throws, so each
        /// completion must follow a queued request.
        /// </summary>
        IEU_PJCDelegate dequeDelegate()
        {
            IEU_PJCDelegate workPjcDelegate = _delegates.ElementAt(0);
            _delegates.RemoveAt(0);
            return workPjcDelegate;
        }


        /// <summary>
        /// Maps the UI culture name by prefix to the language word sent to the library; for
        /// example, "ja-JP" gives JAPANESE and "zh-CN" gives CHINESE, while "zh-TW" or "fr-FR" fall
        /// back to ENGLISH.
        /// </summary>
        internal string getCurrentLanguage()
        {
            string lang = "ENGLISH";
            string currentLocale = System.Globalization.CultureInfo.CurrentUICulture.Name;
            if (currentLocale.StartsWith("en"))
            {
                lang = "ENGLISH";
            }
            else if (currentLocale.StartsWith("ja"))
            {
                lang = "JAPANESE";
            }
            else if (currentLocale.StartsWith("zh-Hans") || currentLocale.StartsWith("zh-CN") || currentLocale.StartsWith("zh-SG"))
            {
                lang = "CHINESE";
            }
            return lang;
        }
    }
}
