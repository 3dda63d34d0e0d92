/*
 * Represents one display device as a dictionary of named attributes, plus typed accessors and
 * wrappers around a native library. Device facts such as name, addresses, resolution, search
 * status, capabilities, PIN data and LAN type are stored as boxed objects under string keys
 * through setAttribute and attribute, and the typed properties cast them back. Two native handles
 * are stored as UInt64 attributes under keys from IEU_ITS and IEU_PJC and must be set with
 * setHandle before any handle-based member is used. Each such member casts its handle to a pointer
 * and passes it to an imported cdecl function; the ITS group reads session state and sends session
 * requests, and the PJC group sends projector-control requests. PJC requests first register the
 * caller's delegate with the shared IEU_PJC object and pass whether that worked as a callback
 * flag. Search-related members combine the stored attributes with the shared IEU_SearchDev and
 * IEU_EasyConnection objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Net.Sockets;

namespace IEULite
{
    // IEU_Device class manage a Display unit's attributes.
    public class IEU_Device
    {
        /// <summary>
        /// Session states that the itsState property reports. The trailing numbers are the implicit
        /// enum values, starting at 0. A native state string becomes a member other than
        /// ITS_STATE_UNKNOWN only if getStateFromStrState has an exact branch for it.
        /// </summary>
        public enum ITS_State
        {
            ITS_STATE_UNKNOWN,               // 0
            ITS_STATE_DISABLED,              // 1
            ITS_STATE_DISCONNECTED,          // 2
            ITS_STATE_RECONNECTING,          // 3
            ITS_STATE_ZERO,                  // 4
            ITS_STATE_WAIT_INFO,             // 5
            ITS_STATE_WAIT_RUN,              // 6
            ITS_STATE_REDY_RUN,              // 7
            ITS_STATE_WAIT_PJ_READY,         // 8
            ITS_STATE_REDY_PJ_READY,         // 9
            ITS_STATE_CONNECTING,            // 10
            ITS_STATE_CONNECTED_TOP,         // 11
            ITS_STATE_SUSPENDED,             // 12
            ITS_STATE_TRANSFER,              // 13
            ITS_STATE_CONNECTED_BTM,         // 14
        };

        /// <summary>
        /// Holds every attribute of the device. The typed getters unbox with a fixed type, so a
        /// value must be stored with exactly that type. For example, RESO_HOR must hold an int, and
        /// a boxed long there makes horResolution throw InvalidCastException.
        /// </summary>
        private Dictionary<string, object> dicAttributes;

        /// <summary>
        /// Creates a device with no attributes. Every typed getter that unboxes a value type
        /// (isSelected, horResolution, searchState, handle) throws until its key is set.
        /// </summary>
        public IEU_Device()
        {
            dicAttributes = new Dictionary<string, object>();
        }

        /// <summary>
        /// Concatenating an empty dictionary with the argument and calling ToDictionary gives this
        /// device its own dictionary holding the same keys and values. Later adds or removes on the
        /// caller's dictionary do not reach this device, but reference-type values such as a byte[]
        /// PIN are still shared. A null argument makes Concat throw ArgumentNullException.
        /// </summary>
        public IEU_Device(Dictionary<string, object> dicAttributes)
        {
            this.dicAttributes = new Dictionary<string, object>();
            this.dicAttributes = this.dicAttributes.Concat(dicAttributes).ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Fills the basic attributes through the private setters. setResolution also derives
        /// RESO_STR from the width and height. SELECTED and the search attributes are not set here.
        /// </summary>
        public IEU_Device(string name, string strIpAddr, string strIpMask, string strMacAddr, int width, int height)
        {
            dicAttributes = new Dictionary<string, object>();
            setName(name);
            setIpAddr(strIpAddr);
            setIpMask(strIpMask);
            setMacAddr(strMacAddr);
            setResolution(width, height);
        }

        /// <summary>
        /// These keys are private, so code outside the class reaches them only through the typed
        /// properties, or through setAttribute and attribute called with the same literal string.
        /// </summary>
        private const string NAME = "NAME";                    // Set or Get device name
        private const string IPV4ADDR_STR = "IPV4ADDR_STR";    // Set or Get IP adress, Sample "192.168.0.103"
        private const string IPV4MASK_STR = "IPV4MASK_STR";    // Set or Get IP MASK, Sample "255.255.255.0"
        private const string MACADDR_STR = "MACADDR_STR";      // Mac address, Sample "12:34:56:78:90:ab"
        private const string RESO_HOR = "RESO_HOR";            // Set or Get horizontal resolution.
        private const string RESO_VER = "RESO_VER";            // Set or Get vertical resolution.
        private const string RESO_STR = "RESO_STR";            // Set or Get resolution, Sample "800x600"
        private const string SELECTED = "SELECTED";            // If device is selected then true.

        //* Device Attributes */
        internal const string SRH_STATUS = "SRH_STATUS";
        /// <summary>
        /// Keys that search code in this assembly fills in. The getters below expect these stored
        /// types: SRH_STATUS int, SRH_STATUS_STR string, SRH_LAST_CONNECTED_DATE DateTime, SRH_CAPS
        /// UInt32, SRH_DEVTYPE IEU_DeviceType, SRH_LANTYPE uint, SRH_SECURE_PIN byte[] and
        /// SRH_PIN_CODE string.
        /// </summary>
        internal const string SRH_STATUS_STR = "SRH_STATUS_STR";
        internal const string SRH_COMPLETED = "SRH_COPLETED";
        internal const string SRH_LAST_CONNECTED_DATE = "SRH_LAST_CONNECTED_DATE";
        internal const string SRH_ENC_PRIO = "SRH_ENC_PRIO";
        internal const string SRH_CAPS = "SRH_CAPS";
        internal const string SRH_DEVTYPE = "SRH_DEVTYPE";
        internal const string SRH_LANTYPE = "SRH_LANTYPE";
        internal const string SRH_SECURE_PIN = "SRH_SECURE_PIN";
        internal const string SRH_PIN_CODE = "SRH_PIN_CODE";

        /// <summary>
        /// LAN type codes that connectionInfo reads from SRH_LANTYPE. Every wireless kind carries
        /// the 0x80 bit plus a small offset: INFRA is 0x81, SIMPLEAP 0x82, SMARTCONN_ONETIME 0x83
        /// and SMARTCONN_STATIC 0x84. That shared bit lets connectionInfo test for wireless before
        /// it switches on the exact value.
        /// </summary>
        private const int SRCH_LANTYPE_UNKNOWN =    0;
        private const int SRCH_LANTYPE_WIRED =      1;
        private const int SRCH_LANTYPE_WIRELESS =   0x80;
        private const int SRCH_LANTYPE_INFRA =      (SRCH_LANTYPE_WIRELESS + 1);
        private const int SRCH_LANTYPE_SIMPLEAP =   (SRCH_LANTYPE_WIRELESS + 2);
        private const int SRCH_LANTYPE_SMARTCONN_ONETIME = (SRCH_LANTYPE_WIRELESS + 3);
        private const int SRCH_LANTYPE_SMARTCONN_STATIC = (SRCH_LANTYPE_WIRELESS + 4);

        #region DLL functions
        /// <summary>
        /// Imports from the native SDK library, all with the cdecl convention. The ITS group takes
        /// the session handle as an untyped pointer. Their int results are read by the wrappers as
        /// false when 0 and true otherwise.
        /// </summary>
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern IntPtr IEU_ITS_stateLowLevel(void* byteHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_horViewLowLevel(void* byteHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_verViewLowLevel(void* byteHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_isMultiConnectionLowLevel(void* byteHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_isAvailableToChangePresenterLowLevel(void* byteHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_isAvailableToMaximizeLowLevel(void* byteHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_isAvailableToMinimizeLowLevel(void* byteHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_isAvailableToControlProjectorLowLevel(void* byteHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_isAvailableToScrollLowLevel(void* byteHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_isAvailableToSetViewModeLowLevel(void* byteHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_isAvailableToSetPosLowLevel(void* byteHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_isAvailableToMutePictureLowLevel(void* byteHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_isAvailableToChangeEnabledInterruptLowLevel(void* byteHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_isAvailableToSendAudioLowLevel(void* byteHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_isAvailableToShowConnectionInfoLowLevel(void* byteHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_isAvailableToHideConnectionInfoLowLevel(void* byteHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_send_RequestToChangePresenterLowLevel(void* byteHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_send_RequestToMaximizeLowLevel(void* byteHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_send_RequestToMinimizeLowLevel(void* byteHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_send_MutePictureLowLevel(void* byteHandle, int mute);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_send_EnabledAudioLowLevel(void* byteHandle, int enableAudio);

        /// <summary>
        /// The name goes in as a raw pointer rather than a marshalled string, so send_UserName
        /// builds a null-terminated UTF-8 buffer itself and frees it after the call.
        /// </summary>
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_send_UserNameLowLevel(void* byteHandle, sbyte* pUserName);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_send_ShowConnectionInfoLowLevel(void* byteHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_send_HideConnectionInfoLowLevel(void* byteHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_ITS_disconnectProjectorLowLevel(void* byteHandle);

        // IEUprojectorControl
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern sbyte* IEU_PJC_deviceNameLowLevel(void* apvHandle);

        /// <summary>
        /// From here on the PJC imports take the projector-control handle. Most send functions also
        /// take isCallback, which is 1 when a delegate was queued on the shared IEU_PJC. The
        /// language string is marshalled as a null-terminated ANSI string.
        /// </summary>
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_send_GetDeviceInfoLowLevel(int isCallback, void* apvHandle, [MarshalAs(UnmanagedType.LPStr)] string language);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_send_GetBasicInfoLowLevel(int isCallback, void* apvHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_send_SelectSourceLowLevel(int isCallback, void* apvHandle, int aiSourceType);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_countOfSourcesLowLevel(void* apvHandle);

        /// <summary>
        /// The name functions return pointers to native, null-terminated byte strings.
        /// stringWithSByte copies them into managed strings, and this class never frees them.
        /// </summary>
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern sbyte* IEU_PJC_sourceNameAtIndexLowLevel(void* apvHandle, int aiIndex);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_sourceTypeAtIndexLowLevel(void* apvHandle, int aiIndex);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_selectedSourceTypeLowLevel(void* apvHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_indexOfSelectedSourceLowLevel(void* apvHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern sbyte* IEU_PJC_selectedSourceNameLowLevel(void* apvHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_send_MutePictureLowLevel(int isCallback, void* apvHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_send_FreezePictureLowLevel(int isCallback, void* apvHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_send_ResumePictureLowLevel(int isCallback, void* apvHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_send_GetResolutionLowLevel(int isCallback, void* apvHandle);

        /// <summary>
        /// The synchronous resolution query writes width and height through the two int pointers.
        /// Its int result tells whether the values are valid.
        /// </summary>
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_send_GetResolutionSyncLowLevel(void* apvHandle, int* apiWidth, int* apiHeight);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_send_MuteSoundLowLevel(int isCallback, void* apvHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_send_ResumeSoundLowLevel(int isCallback, void* apvHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_send_GetVolumeLowLevel(int isCallback, void* apvHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_send_SetVolumeLowLevel(int isCallback, void* apvHandle, int aiVolume);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_send_IncVolumeLowLevel(int isCallback, void* apvHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_send_DecVolumeLowLevel(int isCallback, void* apvHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_volumeLowLevel(void* apvHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_maximumVolumeLowLevel(void* apvHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_minimumVolumeLowLevel(void* apvHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_send_PowerOnLowLevel(int isCallback, void* apvHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_send_PowerOffLowLevel(int isCallback, void* apvHandle);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_PJC_send_PowerOffSyncLowLevel(void* apvHandle);

        /// <summary>
        /// Takes no handle: the availability check works only from the stored search status and a
        /// PIN flag, both supplied by isAvailable.
        /// </summary>
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int IEU_SearchDev_isAvailableLowLevel(int status, int isPinCode);

        /// <summary>
        /// Compares a numeric PIN with the secure PIN bytes. Those bytes are passed as a pointer
        /// plus a length, because isEqualToPIN copies them into unmanaged memory first.
        /// </summary>
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int IEU_SearchDev_isEqualToPINLowLevel(void* securePIN, int length, UInt32 pinCode);

        #endregion

        /// <summary>
        /// Returns null when NAME was never stored, because attribute yields null and casting null
        /// to string is allowed.
        /// </summary>
        public string name
        {
            get
            {
                return (string)attribute(NAME);
            }
        }

        public string ipV4MaskStr
        {
            get
            {
                return (string)attribute(IPV4MASK_STR);
            }
        }

        public string ipV4AddrStr
        {
            get
            {
                return (string)attribute(IPV4ADDR_STR);
            }
        }

        public string macAddress
        {
            get
            {
                return (string)attribute(MACADDR_STR);
            }
        }

        /// <summary>
        /// Unboxes to bool, so SELECTED must have been stored as a bool before this is read. A
        /// missing key throws NullReferenceException, and none of the constructors here sets it.
        /// </summary>
        public bool isSelected
        {
            get
            {
                return (bool)attribute(SELECTED);
            }
        }

        /// <summary>
        /// RESO_HOR and RESO_VER are written by setResolution as int. Any other stored type fails
        /// the unboxing cast.
        /// </summary>
        public int horResolution
        {
            get
            {
                return (int)attribute(RESO_HOR);
            }
        }

        public int verResolution
        {
            get
            {
                return (int)attribute(RESO_VER);
            }
        }

        /// <summary>
        /// Holds "WxH" text such as "1024x768", or an empty string when either dimension is zero.
        /// </summary>
        public string strResolution
        {
            get
            {
                return (string)attribute(RESO_STR);
            }
        }

        /// <summary>
        /// Replaces any existing entry by removing it first, so repeated calls with the same key
        /// overwrite and never throw on duplicates. The value comes first and the key second, which
        /// is the reverse of dictionary order. A null key throws ArgumentNullException.
        /// </summary>
        public void setAttribute(object objValue, string key)
        {
            if (dicAttributes.ContainsKey(key))
            {
                dicAttributes.Remove(key);
            }

            dicAttributes.Add(key, objValue);
        }

        /// <summary>
        /// TryGetValue sets outObject to null when the key is absent, so a missing attribute reads
        /// as null rather than throwing. The unboxing getters then fail on that null.
        /// </summary>
        public object attribute(string key)
        {
            object outObject = null;
            dicAttributes.TryGetValue(key, out outObject);
            return outObject;
        }

        /// <summary>
        /// Native handles are kept as boxed UInt64 so that handle can unbox them. Storing an int or
        /// a long here makes handle throw InvalidCastException.
        /// </summary>
        internal void setHandle(UInt64 value, string key)
        {
            setAttribute(value, key);
        }

        /// <summary>
        /// Unboxes the stored handle. A key that was never set gives null and the cast throws
        /// NullReferenceException, so setHandle must run before any ITS or PJC member is used.
        /// </summary>
        internal UInt64 handle(string key)
        {
            return (UInt64)attribute(key);
        }

        /// <summary>
        /// Returns Dictionary.Remove's result boxed as object: true when the key existed, false
        /// when it did not.
        /// </summary>
        public object removeAttribute(string key)
        {
            return dicAttributes.Remove(key);
        }

        /// <summary>
        /// Compares only the MAC strings, using ordinal, case-sensitive string equality. For
        /// example, "12:34:56:78:90:ab" and "12:34:56:78:90:AB" are not equal. Both devices need a
        /// stored MAC address.
        /// </summary>
        public bool equals(IEU_Device device)
        {
            return macAddress.Equals(device.macAddress);
        }

        internal void setName(string name)
        {
            setAttribute(name, NAME);
        }

        private void setIpAddr(string strIpAddr)
        {
            setAttribute(strIpAddr, IPV4ADDR_STR);
        }

        private void setIpMask(string strIpMask)
        {
            setAttribute(strIpMask, IPV4MASK_STR);
        }

        private void setMacAddr(string strMacAddr)
        {
            setAttribute(strMacAddr, MACADDR_STR);
        }

        /// <summary>
        /// Always stores both dimensions, then derives the text form. For example, 800 and 600 give
        /// "800x600", while 0 and 600 give "". Either zero dimension yields the empty string.
        /// </summary>
        private void setResolution(int width, int height)
        {
            setAttribute(width, RESO_HOR);
            setAttribute(height, RESO_VER);
            if ((width != 0) && (height != 0))
            {
                setAttribute(String.Format("{0}x{1}", width, height), RESO_STR);
            }
            else
            {
                setAttribute("", RESO_STR);
            }
        }

        /// <summary>
        /// Reads the session handle stored under IEU_ITS.ITS_HANDLE. Every ITS member below casts
        /// it to a pointer on each call rather than caching it.
        /// </summary>
        private UInt64 itsHandle
        {
            get
            {
                return handle(IEU_ITS.ITS_HANDLE);
            }
        }

        /// <summary>
        /// Asks the native side for the state as an ANSI string, copies it into a managed string
        /// with PtrToStringAnsi, and maps it to the enum. The native memory is not released here.
        /// </summary>
        public unsafe ITS_State itsState
        {
            get
            {
                string strState = null;
                {
                    void* byteHandle = (void*)itsHandle;
                    strState = Marshal.PtrToStringAnsi(IEU_ITS_stateLowLevel(byteHandle));
                }

                return getStateFromStrState(strState);
            }
        }

        /// <summary>
        /// Uses exact, case-sensitive matches on the member names. For example,
        /// "ITS_STATE_SUSPENDED" gives ITS_STATE_SUSPENDED (12), while "its_state_suspended" or any
        /// unlisted text falls through to ITS_STATE_UNKNOWN.
        /// </summary>
        internal ITS_State getStateFromStrState(string strState)
        {
            ITS_State its_state = ITS_State.ITS_STATE_UNKNOWN;
            if (strState.Equals("ITS_STATE_DISABLED"))
            {
                its_state = ITS_State.ITS_STATE_DISABLED;
            }
            else if (strState.Equals("ITS_STATE_DISCONNECTED"))
            {
                its_state = ITS_State.ITS_STATE_DISCONNECTED;
            }
            else if (strState.Equals("ITS_STATE_RECONNECTING"))
            {
                its_state = ITS_State.ITS_STATE_RECONNECTING;
            }
            else if (strState.Equals("ITS_STATE_WAIT_INFO"))
            {
                its_state = ITS_State.ITS_STATE_WAIT_INFO;
            }
            else if (strState.Equals("ITS_STATE_WAIT_RUN"))
            {
                its_state = ITS_State.ITS_STATE_WAIT_RUN;
            }
            else if (strState.Equals("ITS_STATE_REDY_RUN"))
            {
                its_state = ITS_State.ITS_STATE_REDY_RUN;
            }
            else if (strState.Equals("ITS_STATE_CONNECTING"))
            {
                its_state = ITS_State.ITS_STATE_CONNECTING;
            }
            else if (strState.Equals("ITS_STATE_CONNECTED_TOP"))
            {
                its_state = ITS_State.ITS_STATE_CONNECTED_TOP;
            }
            else if (strState.Equals("ITS_STATE_SUSPENDED"))
            {
                its_state = ITS_State.ITS_STATE_SUSPENDED;
            }
            else if (strState.Equals("ITS_STATE_TRANSFER"))
            {
                its_state = ITS_State.ITS_STATE_TRANSFER;
            }
            else if (strState.Equals("ITS_STATE_CONNECTED_BTM"))
            {
                its_state = ITS_State.ITS_STATE_CONNECTED_BTM;
            }

            return its_state;
        }

        /// <summary>
        /// Passes the native view width through unchanged. verView does the same for the height.
        /// </summary>
        public unsafe int horView
        {
            get
            {
                void* byteHandle = (void*)itsHandle;
                return IEU_ITS_horViewLowLevel(byteHandle);
            }
        }

        public unsafe int verView
        {
            get
            {
                void* byteHandle = (void*)itsHandle;
                return IEU_ITS_verViewLowLevel(byteHandle);
            }
        }

        /// <summary>
        /// The native result is an int flag, and any nonzero value means true. For example, both 1
        /// and -1 give true.
        /// </summary>
        public unsafe bool isMultiConnection
        {
            get
            {
                void* byteHandle = (void*)itsHandle;
                if (IEU_ITS_isMultiConnectionLowLevel(byteHandle) == 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// This and the following isAvailableTo properties share one pattern: fetch the ITS handle,
        /// call the matching native query, and return false only for 0. They only report a flag and
        /// send nothing.
        /// </summary>
        public unsafe bool isAvailableToChangePresenter
        {
            get
            {
                void* byteHandle = (void*)itsHandle;
                if (IEU_ITS_isAvailableToChangePresenterLowLevel(byteHandle) == 0)
                {
                    return false;
                }

                return true;
            }
        }

        public unsafe bool isAvailableToMaximize
        {
            get
            {
                void* byteHandle = (void*)itsHandle;
                if (IEU_ITS_isAvailableToMaximizeLowLevel(byteHandle) == 0)
                {
                    return false;
                }

                return true;
            }
        }

        public unsafe bool isAvailableToMinimize
        {
            get
            {
                void* byteHandle = (void*)itsHandle;
                if (IEU_ITS_isAvailableToMinimizeLowLevel(byteHandle) == 0)
                {
                    return false;
                }

                return true;
            }
        }

        public unsafe bool isAvailableToControlProjector
        {
            get
            {
                void* byteHandle = (void*)itsHandle;
                if (IEU_ITS_isAvailableToControlProjectorLowLevel(byteHandle) == 0)
                {
                    return false;
                }

                return true;
            }
        }

        public unsafe bool isAvailableToScroll
        {
            get
            {
                void* byteHandle = (void*)itsHandle;
                if (IEU_ITS_isAvailableToScrollLowLevel(byteHandle) == 0)
                {
                    return false;
                }

                return true;
            }
        }

        public unsafe bool isAvailableToSetViewMode
        {
            get
            {
                void* byteHandle = (void*)itsHandle;
                if (IEU_ITS_isAvailableToSetViewModeLowLevel(byteHandle) == 0)
                {
                    return false;
                }

                return true;
            }
        }

        public unsafe bool isAvailableToSetPos
        {
            get
            {
                void* byteHandle = (void*)itsHandle;
                if (IEU_ITS_isAvailableToSetPosLowLevel(byteHandle) == 0)
                {
                    return false;
                }

                return true;
            }
        }

        public unsafe bool isAvailableToMutePicture
        {
            get
            {
                void* byteHandle = (void*)itsHandle;
                if (IEU_ITS_isAvailableToMutePictureLowLevel(byteHandle) == 0)
                {
                    return false;
                }

                return true;
            }
        }

        public unsafe bool isAvailableToChangeEnabledInterrupt
        {
            get
            {
                void* byteHandle = (void*)itsHandle;
                if (IEU_ITS_isAvailableToChangeEnabledInterruptLowLevel(byteHandle) == 0)
                {
                    return false;
                }

                return true;
            }
        }

        public unsafe bool isAvailableToSendAudio
        {
            get
            {
                void* byteHandle = (void*)itsHandle;
                if (IEU_ITS_isAvailableToSendAudioLowLevel(byteHandle) == 0)
                {
                    return false;
                }

                return true;
            }
        }

        public unsafe bool isAvailableToShowConnectionInfo
        {
            get
            {
                void* byteHandle = (void*)itsHandle;
                if (IEU_ITS_isAvailableToShowConnectionInfoLowLevel(byteHandle) == 0)
                {
                    return false;
                }

                return true;
            }
        }

        public unsafe bool isAvailableToHideConnectionInfo
        {
            get
            {
                void* byteHandle = (void*)itsHandle;
                if (IEU_ITS_isAvailableToHideConnectionInfoLowLevel(byteHandle) == 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Sends the request without consulting isAvailableToChangePresenter. The result says only
        /// whether the native call returned nonzero. The maximize and minimize requests below
        /// follow the same pattern.
        /// </summary>
        public unsafe bool send_RequestToChangePresenter()
        {
            void* byteHandle = (void*)itsHandle;
            if (IEU_ITS_send_RequestToChangePresenterLowLevel(byteHandle) == 0)
            {
                return false;
            }

            return true;
        }

        public unsafe bool send_RequestToMaximize()
        {
            void* byteHandle = (void*)itsHandle;
            if (IEU_ITS_send_RequestToMaximizeLowLevel(byteHandle) == 0)
            {
                return false;
            }

            return true;
        }

        public unsafe bool send_RequestToMinimize()
        {
            void* byteHandle = (void*)itsHandle;
            if (IEU_ITS_send_RequestToMinimizeLowLevel(byteHandle) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// This overload uses the ITS session handle. The bool is passed as 1 or 0. The overload
        /// that takes an IEU_PJCDelegate goes through the PJC handle and the delegate queue
        /// instead.
        /// </summary>
        public unsafe bool send_MutePicture(bool mute)
        {
            void* byteHandle = (void*)itsHandle;
            int source = (mute) ? 1 : 0;
            if (IEU_ITS_send_MutePictureLowLevel(byteHandle, source) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Passes the bool to the native session call as 1 for enable and 0 for disable.
        /// </summary>
        public unsafe bool send_EnabledAudio(bool enableAudio)
        {
            void* byteHandle = (void*)itsHandle;
            int source = (enableAudio) ? 1 : 0;
            if (IEU_ITS_send_EnabledAudioLowLevel(byteHandle, source) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a null-terminated UTF-8 copy of the name for the native call. The buffer is sized
        /// from the encoded byte count, not the character count. For example, "abc" needs 3 bytes
        /// plus the terminator, 4 in all, and each "é" adds 2 bytes. A null name makes GetBytes
        /// throw ArgumentNullException.
        /// </summary>
        public unsafe bool send_UserName(string userName)
        {
            void* byteHandle = (void*)itsHandle;

            byte[] str = Encoding.UTF8.GetBytes(userName);
            IntPtr pUserName = Marshal.AllocCoTaskMem(str.Length + 1);
            Marshal.Copy(str, 0, pUserName, str.Length);
            ((byte*)pUserName)[str.Length] = 0;

            int ret = IEU_ITS_send_UserNameLowLevel(byteHandle, (sbyte*)pUserName);

            // The buffer is freed right after the native call returns, so the native side must not
            // keep the pointer.
            Marshal.FreeCoTaskMem(pUserName);

            return (ret == 0) ? false : true;
        }

        public unsafe bool send_ShowConnectionInfo()
        {
            void* byteHandle = (void*)itsHandle;
            if (IEU_ITS_send_ShowConnectionInfoLowLevel(byteHandle) == 0)
            {
                return false;
            }

            return true;
        }

        public unsafe bool send_HideConnectionInfo()
        {
            void* byteHandle = (void*)itsHandle;
            if (IEU_ITS_send_HideConnectionInfoLowLevel(byteHandle) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the native disconnect call returns nonzero. No stored attribute
        /// is changed here.
        /// </summary>
        public unsafe bool disconnectProjector()
        {
            void* byteHandle = (void*)itsHandle;
            if (IEU_ITS_disconnectProjectorLowLevel(byteHandle) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the projector's own name through the PJC handle. This is separate from the NAME
        /// attribute held in the dictionary.
        /// </summary>
        internal unsafe string deviceName
        {
            get
            {
                void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);

                sbyte* name = IEU_PJC_deviceNameLowLevel(byteHandle);

                return stringWithSByte(name);
            }
        }

        /// <summary>
        /// Registers the delegate with the shared IEU_PJC before sending, then tells the native
        /// call through isCallback whether it was queued. The request is still sent when queuing
        /// fails, with isCallback set to 0. The language comes from the shared IEU_PJC object.
        /// </summary>
        public unsafe bool send_GetDeviceInfo(IEU_PJCDelegate pjcDelegate)
        {
            void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);

            bool isEnqueueDelegate = IEU_PJC.sharedPJC().enqueDelegate(pjcDelegate);
            int isCallback = (isEnqueueDelegate) ? 1 : 0;

            if (IEU_PJC_send_GetDeviceInfoLowLevel(isCallback, byteHandle, IEU_PJC.sharedPJC().getCurrentLanguage()) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same queue-then-send pattern as send_GetDeviceInfo, without a language argument. The
        /// return value only says whether the native send call returned nonzero.
        /// </summary>
        public unsafe bool send_GetBasicInfo(IEU_PJCDelegate pjcDelegate)
        {
            void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);

            bool isEnqueueDelegate = IEU_PJC.sharedPJC().enqueDelegate(pjcDelegate);
            int isCallback = (isEnqueueDelegate) ? 1 : 0;

            if (IEU_PJC_send_GetBasicInfoLowLevel(isCallback, byteHandle) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The sourceType value goes to the native call unchanged. Valid values come from
        /// sourceTypeAtIndex and selectedSourceType.
        /// </summary>
        public unsafe bool send_SelectSource(IEU_PJCDelegate pjcDelegate, int sourceType)
        {
            void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);

            bool isEnqueueDelegate = IEU_PJC.sharedPJC().enqueDelegate(pjcDelegate);
            int isCallback = (isEnqueueDelegate) ? 1 : 0;

            if (IEU_PJC_send_SelectSourceLowLevel(isCallback, byteHandle, sourceType) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks the native side each time it is read. Nothing is cached, so the count can change
        /// between calls.
        /// </summary>
        public unsafe int countOfSources
        {
            get
            {
                void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);
                return IEU_PJC_countOfSourcesLowLevel(byteHandle);
            }
        }

        /// <summary>
        /// Reads the count once, then fetches each name by index into an array of that size. A
        /// count of 0 gives an empty array, not null.
        /// </summary>
        public unsafe string[] sources
        {
            get
            {
                int countOfSources = this.countOfSources;
                string[] srcs = new string[countOfSources];

                {
                    void* pjcHandle = (void*)handle(IEU_PJC.PJC_HANDLE);
                    for (int i = 0; i < countOfSources; i++)
                    {
                        sbyte* val = IEU_PJC_sourceNameAtIndexLowLevel(pjcHandle, i);
                        srcs[i] = stringWithSByte(val);
                    }
                }

                return srcs;
            }
        }

        /// <summary>
        /// Checks the index against a fresh countOfSources before calling native code. For example,
        /// with 3 sources, index 2 returns a name, while 3 or -1 return null without any native
        /// call.
        /// </summary>
        public unsafe string sourceNameAtIndex(int index)
        {
            int countOfSources = this.countOfSources;

            string name = null;
            if (0 <= index && index < countOfSources)
            {
                void* pjcHandle = (void*)handle(IEU_PJC.PJC_HANDLE);
                sbyte* val = IEU_PJC_sourceNameAtIndexLowLevel(pjcHandle, index);
                name = stringWithSByte(val);
            }
            return name;
        }

        /// <summary>
        /// Returns 0 for an index outside 0..count-1. A real type of 0 looks the same, so callers
        /// who need to tell them apart should check the index against countOfSources first.
        /// </summary>
        public unsafe int sourceTypeAtIndex(int index)
        {
            int countOfSources = this.countOfSources;

            int srcType = 0;
            if (0 <= index && index < countOfSources)
            {
                void* pjcHandle = (void*)handle(IEU_PJC.PJC_HANDLE);
                srcType = IEU_PJC_sourceTypeAtIndexLowLevel(pjcHandle, index);
            }
            return srcType;
        }

        public unsafe int selectedSourceType
        {
            get
            {
                void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);
                return IEU_PJC_selectedSourceTypeLowLevel(byteHandle);
            }
        }

        /// <summary>
        /// Passes through whatever index the native side reports. This value is not checked against
        /// countOfSources.
        /// </summary>
        public unsafe int indexOfSelectedSource
        {
            get
            {
                void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);
                return IEU_PJC_indexOfSelectedSourceLowLevel(byteHandle);
            }
        }

        /// <summary>
        /// Unlike sources and sourceNameAtIndex, this checks the native pointer and returns null
        /// when none is given, instead of converting it.
        /// </summary>
        public unsafe string selectedSourceName
        {
            get
            {
                string name = null;
                void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);
                sbyte* nameOfSelectedSource = IEU_PJC_selectedSourceNameLowLevel(byteHandle);
                if (null != nameOfSelectedSource)
                {
                    name = stringWithSByte(nameOfSelectedSource);
                }

                return name;
            }
        }

        /// <summary>
        /// This overload goes through the PJC handle and the delegate queue. The bool overload
        /// above uses the ITS session instead.
        /// </summary>
        public unsafe bool send_MutePicture(IEU_PJCDelegate pjcDelegate)
        {
            void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);

            bool isEnqueueDelegate = IEU_PJC.sharedPJC().enqueDelegate(pjcDelegate);
            int isCallback = (isEnqueueDelegate) ? 1 : 0;

            if (IEU_PJC_send_MutePictureLowLevel(isCallback, byteHandle) == 0)
            {
                return false;
            }

            return true;
        }

        public unsafe bool send_FreezePicture(IEU_PJCDelegate pjcDelegate)
        {
            void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);

            bool isEnqueueDelegate = IEU_PJC.sharedPJC().enqueDelegate(pjcDelegate);
            int isCallback = (isEnqueueDelegate) ? 1 : 0;

            if (IEU_PJC_send_FreezePictureLowLevel(isCallback, byteHandle) == 0)
            {
                return false;
            }

            return true;
        }

        public unsafe bool send_ResumePicture(IEU_PJCDelegate pjcDelegate)
        {
            void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);

            bool isEnqueueDelegate = IEU_PJC.sharedPJC().enqueDelegate(pjcDelegate);
            int isCallback = (isEnqueueDelegate) ? 1 : 0;

            if (IEU_PJC_send_ResumePictureLowLevel(isCallback, byteHandle) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// This is the asynchronous form of the query; any reply arrives through the queued
        /// delegate. send_GetResolutionSync blocks and returns the values directly.
        /// </summary>
        public unsafe bool send_GetResolution(IEU_PJCDelegate pjcDelegate)
        {
            void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);

            bool isEnqueueDelegate = IEU_PJC.sharedPJC().enqueDelegate(pjcDelegate);
            int isCallback = (isEnqueueDelegate) ? 1 : 0;

            if (IEU_PJC_send_GetResolutionLowLevel(isCallback, byteHandle) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every read makes a synchronous native query, despite being a property. When the call
        /// returns 0 the result is a 0x0 resolution, and the values the native code may have
        /// written are ignored.
        /// </summary>
        public unsafe IEU_Resolution send_GetResolutionSync
        {
            get
            {
                IEU_Resolution resolution = new IEU_Resolution(0, 0);
                Int32 hor, ver;

                void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);
                if (IEU_PJC_send_GetResolutionSyncLowLevel(byteHandle, &hor, &ver) != 0)
                {
                    resolution = new IEU_Resolution(hor, ver);
                }

                return resolution;
            }
        }

        public unsafe bool send_MuteSound(IEU_PJCDelegate pjcDelegate)
        {
            void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);

            bool isEnqueueDelegate = IEU_PJC.sharedPJC().enqueDelegate(pjcDelegate);
            int isCallback = (isEnqueueDelegate) ? 1 : 0;

            if (IEU_PJC_send_MuteSoundLowLevel(isCallback, byteHandle) == 0)
            {
                return false;
            }

            return true;
        }

        public unsafe bool send_ResumeSound(IEU_PJCDelegate pjcDelegate)
        {
            void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);

            bool isEnqueueDelegate = IEU_PJC.sharedPJC().enqueDelegate(pjcDelegate);
            int isCallback = (isEnqueueDelegate) ? 1 : 0;

            if (IEU_PJC_send_ResumeSoundLowLevel(isCallback, byteHandle) == 0)
            {
                return false;
            }

            return true;
        }

        public unsafe bool send_GetVolume(IEU_PJCDelegate pjcDelegate)
        {
            void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);

            bool isEnqueueDelegate = IEU_PJC.sharedPJC().enqueDelegate(pjcDelegate);
            int isCallback = (isEnqueueDelegate) ? 1 : 0;

            if (IEU_PJC_send_GetVolumeLowLevel(isCallback, byteHandle) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The volume goes to the native call as given, with no check against minimumVolume or
        /// maximumVolume.
        /// </summary>
        public unsafe bool send_SetVolume(IEU_PJCDelegate pjcDelegate, int volume)
        {
            void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);

            bool isEnqueueDelegate = IEU_PJC.sharedPJC().enqueDelegate(pjcDelegate);
            int isCallback = (isEnqueueDelegate) ? 1 : 0;

            if (IEU_PJC_send_SetVolumeLowLevel(isCallback, byteHandle, volume) == 0)
            {
                return false;
            }

            return true;
        }

        public unsafe bool send_IncVolume(IEU_PJCDelegate pjcDelegate)
        {
            void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);

            bool isEnqueueDelegate = IEU_PJC.sharedPJC().enqueDelegate(pjcDelegate);
            int isCallback = (isEnqueueDelegate) ? 1 : 0;

            if (IEU_PJC_send_IncVolumeLowLevel(isCallback, byteHandle) == 0)
            {
                return false;
            }

            return true;
        }

        public unsafe bool send_DecVolume(IEU_PJCDelegate pjcDelegate)
        {
            void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);

            bool isEnqueueDelegate = IEU_PJC.sharedPJC().enqueDelegate(pjcDelegate);
            int isCallback = (isEnqueueDelegate) ? 1 : 0;

            if (IEU_PJC_send_DecVolumeLowLevel(isCallback, byteHandle) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the current volume from the native side on each access. volume, maximumVolume and
        /// minimumVolume each make their own call.
        /// </summary>
        public unsafe int volume
        {
            get
            {
                void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);
                return IEU_PJC_volumeLowLevel(byteHandle);
            }
        }

        public unsafe int maximumVolume
        {
            get
            {
                void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);
                return IEU_PJC_maximumVolumeLowLevel(byteHandle);
            }
        }

        public unsafe int minimumVolume
        {
            get
            {
                void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);
                return IEU_PJC_minimumVolumeLowLevel(byteHandle);
            }
        }

        public unsafe bool send_PowerOn(IEU_PJCDelegate pjcDelegate)
        {
            void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);

            bool isEnqueueDelegate = IEU_PJC.sharedPJC().enqueDelegate(pjcDelegate);
            int isCallback = (isEnqueueDelegate) ? 1 : 0;

            if (IEU_PJC_send_PowerOnLowLevel(isCallback, byteHandle) == 0)
            {
                return false;
            }

            return true;
        }

        public unsafe bool send_PowerOff(IEU_PJCDelegate pjcDelegate)
        {
            void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);

            bool isEnqueueDelegate = IEU_PJC.sharedPJC().enqueDelegate(pjcDelegate);
            int isCallback = (isEnqueueDelegate) ? 1 : 0;

            if (IEU_PJC_send_PowerOffLowLevel(isCallback, byteHandle) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The overload without a delegate uses the synchronous native power-off, so nothing is
        /// queued on IEU_PJC.
        /// </summary>
        public unsafe bool send_PowerOff()
        {
            void* byteHandle = (void*)handle(IEU_PJC.PJC_HANDLE);
            if (IEU_PJC_send_PowerOffSyncLowLevel(byteHandle) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Scans forward to the first zero byte to find the length, copies that many bytes, and
        /// decodes them as UTF-8. For example, bytes 0x41 0x42 0x00 give a count of 2 and the
        /// string "AB". The pointer must be non-null and zero-terminated.
        /// </summary>
        private unsafe string stringWithSByte(sbyte* sbyteString)
        {
            int count = 0;
            while (sbyteString[count] != 0)
            {
                count++;
            }

            byte[] arrayByte = new byte[count];
            Marshal.Copy((IntPtr)sbyteString, arrayByte, 0, count);
            return UTF8Encoding.UTF8.GetString(arrayByte);
        }

        /// <summary>
        /// Copies only name, IP address, mask, MAC and resolution, recomputing RESO_STR through the
        /// constructor. It then resets search status to 0 and "". Handles, capabilities, PIN data,
        /// LAN type and any other attributes are not carried over.
        /// </summary>
        internal static IEU_Device basicDeviceWithDevice(IEU_Device device)
        {
            IEU_Device basicDevice = new IEU_Device(device.name, device.ipV4AddrStr, device.ipV4MaskStr, device.macAddress, device.horResolution, device.verResolution);
            basicDevice.setAttribute(0, SRH_STATUS);
            basicDevice.setAttribute("", SRH_STATUS_STR);
            return basicDevice;
        }

        /// <summary>
        /// Unboxes SRH_STATUS as int, so the search code must store an int there.
        /// basicDeviceWithDevice stores 0.
        /// </summary>
        public int searchState
        {
            get
            {
                return (int)attribute(SRH_STATUS);
            }
        }

        public string searchStateStr
        {
            get
            {
                return (string)attribute(SRH_STATUS_STR);
            }
        }

        /// <summary>
        /// Combines the stored search status with isAvailablePIN, passed as 1 or 0, and lets native
        /// code decide. Only a return of 0 means not available.
        /// </summary>
        public bool isAvailable()
        {
            int state = searchState;
            int isPINCodeIntValue = (isAvailablePIN) ? 1 : 0;
            if (IEU_SearchDev_isAvailableLowLevel(state, isPINCodeIntValue) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks the shared IEU_SearchDev object about this device. Nothing in this object records
        /// favorite status; addFavorite and removeFavorite also go through that shared object.
        /// </summary>
        public bool isFavorite
        {
            get
            {
                return IEU_SearchDev.sharedSearchDevice().isFavoriteDevice(this);
            }
        }

        public bool addFavorite()
        {
            return IEU_SearchDev.sharedSearchDevice().addFavoriteDevice(this);
        }

        public bool removeFavorite()
        {
            return IEU_SearchDev.sharedSearchDevice().removeFavoriteDevice(this);
        }

        /// <summary>
        /// Returns DateTime.MinValue when no date was stored, so callers can test against MinValue
        /// instead of catching exceptions.
        /// </summary>
        public DateTime lastConnectedDate
        {
            get
            {
                object obj = attribute(SRH_LAST_CONNECTED_DATE);
                if (obj != null)
                {
                    return (DateTime)obj;
                }

                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Falls back to IEU_DeviceType.UNKOWN when SRH_DEVTYPE is absent. A stored value must be a
        /// boxed IEU_DeviceType.
        /// </summary>
        public IEU_DeviceType deviceType
        {
            get
            {
                object obj = attribute(SRH_DEVTYPE);
                if (obj != null)
                {
                    return (IEU_DeviceType)obj;
                }

                return IEU_DeviceType.UNKOWN;
            }
        }

        /// <summary>
        /// Capability values are tested as 1-based bit positions: bit (value - 1) of SRH_CAPS. For
        /// example, a capability with value 3 tests mask 1 &lt;&lt; 2 = 0x4, so stored caps of 0x6
        /// give true and 0x3 give false. Missing SRH_CAPS counts as 0, so every test is false.
        /// </summary>
        public bool isEnabledCapability(IEU_DeviceCapability deviceCapability)
        {
            object obj = attribute(SRH_CAPS);
            UInt32 capabilities = 0;
            if (obj != null)
            {
                capabilities = (UInt32)obj;
            }

            if ((capabilities & (UInt32)(1 << ((int)deviceCapability - 1))) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stricter than equals: both MAC and name must match exactly, using ordinal,
        /// case-sensitive comparison.
        /// </summary>
        internal bool equalsDevice(IEU_Device device)
        {
            return macAddress.Equals(device.macAddress) && name.Equals(device.name);
        }

        /// <summary>
        /// Matches when both the MAC and the IPv4 address strings are identical, so the same MAC at
        /// a new address counts as a different entry.
        /// </summary>
        internal bool equalDeviceWithMACandIPAddress(IEU_Device device)
        {
            return macAddress.Equals(device.macAddress) && ipV4AddrStr.Equals(device.ipV4AddrStr);
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, or null when SRH_SECURE_PIN is absent.
        /// </summary>
        internal byte[] securePIN
        {
            get
            {
                return (byte[])attribute(SRH_SECURE_PIN);
            }
        }

        /// <summary>
        /// True only when secure PIN bytes are present and the PIN_AUTHENTICATION capability bit is
        /// set. Either one alone gives false.
        /// </summary>
        public bool isAvailablePIN
        {
            get
            {
                bool ret = false;
                byte[] secure = securePIN;
                if (secure != null && isEnabledCapability(IEU_DeviceCapability.PIN_AUTHENTICATION))
                {
                    ret = true;
                }

                return ret;
            }
        }

        /// <summary>
        /// Parses the text as an unsigned 32-bit number. For example, "0042" becomes 42, while
        /// "-1", "abc" or an empty string give false without any native call. The secure bytes are
        /// copied into unmanaged memory for the comparison and freed afterwards. On a match, the
        /// original text, leading zeros included, is stored under SRH_PIN_CODE for connectionInfo
        /// to use.
        /// </summary>
        public unsafe bool isEqualToPIN(string pinCode)
        {
            bool ret = false;
            byte[] secure = securePIN;
            UInt32 input;
            if (secure != null && UInt32.TryParse(pinCode, out input))
            {
                IntPtr pSecure = Marshal.AllocCoTaskMem(secure.Length);
                Marshal.Copy(secure, 0, pSecure, secure.Length);

                ret = (IEU_SearchDev_isEqualToPINLowLevel((void*)pSecure, secure.Length, input) == 0) ? false : true;
                if (ret)
                {
                    setAttribute(pinCode, SRH_PIN_CODE);
                }

                Marshal.FreeCoTaskMem(pSecure);
            }

            return ret;
        }

        /// <summary>
        /// SRH_LANTYPE must hold a boxed uint, and a missing key makes the unboxing throw. The
        /// wired value 1 skips all wireless handling. Any value without the 0x80 bit, such as 0,
        /// also leaves ssid and password null.
        /// </summary>
        public IEU_ConnectonInfo connectionInfo
        {
            get
            {
                uint lanType = (uint)attribute(SRH_LANTYPE);
                string pinCode = (string)attribute(SRH_PIN_CODE);

                string ssid = null, password = null;
                if (SRCH_LANTYPE_WIRED != lanType)
                {
                    // Traced example: 0x83 & 0x80 gives 0x80, so the switch runs and selects
                    // SMARTCONN_ONETIME. INFRA (0x81) passes this test but has an empty case, so
                    // its ssid and password stay null.
                    if (SRCH_LANTYPE_WIRELESS == (lanType & SRCH_LANTYPE_WIRELESS))
                    {
                        switch (lanType)
                        {
                            case SRCH_LANTYPE_INFRA:
                                break;

                            case SRCH_LANTYPE_SIMPLEAP:
                                ssid = IEU_EasyConnection.sharedEasyConnection().currentSSID;
                                break;

                            case SRCH_LANTYPE_SMARTCONN_ONETIME:
                                {
                                    ssid = IEU_EasyConnection.sharedEasyConnection().currentSSID;

                                    int pin;
                                    // The one-time key is derived from the current SSID and the
                                    // verified PIN. A buffer of 36 characters is passed along with
                                    // its size. The password is set only when the stored PIN
                                    // parses as an int and the native call returns nonzero.
                                    StringBuilder securityKey = new StringBuilder(36);
                                    if (int.TryParse(pinCode, out pin) && IEU_EasyConnection.createSecurityKeyForDynamicPINLowLevel(securityKey, 36, ssid, pin) != 0)
                                    {
                                        password = securityKey.ToString();
                                    }
                                }
                                break;

                            case SRCH_LANTYPE_SMARTCONN_STATIC:
                                ssid = IEU_EasyConnection.sharedEasyConnection().currentSSID;
                                // The static mode reports the literal eight asterisks as the
                                // password, not a value derived from the PIN.
                                password = "********";
                                break;
                        }
                    }
                }

                // pinCode is null unless isEqualToPIN succeeded earlier. ssid and password are
                // null for wired, infra and unrecognised LAN types.
                return new IEU_ConnectonInfo(name, ipV4AddrStr, pinCode, ssid, password);

            }    // get connectionInfo()
        }

    }    // End class IEU_Device

}    // End namespace
