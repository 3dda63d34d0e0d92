/*
 * Wraps the native image-transfer functions of IEULiteSDKBase.dll in a lazily created singleton
 * that keeps a managed list of target devices alongside the native device set. Callers get the
 * instance from sharedITS and may set persisted defaults with setDefaultValue. They then register
 * a listener with setDelegate and call startup, which initializes the native side, reapplies
 * stored settings and registers sixteen callbacks that forward native events to the listener
 * through IEULiteSDK.beginInvoke. prepareDevice and prepareAllDevices rebuild the device set,
 * registering each device with both this class and IEU_PJC; connect, pause and disconnect calls
 * then act on that set. Most other members are thin getters and setters that turn a zero native
 * result into false, and some settings are also mirrored in IEU_Preferences.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;

namespace IEULite
{
    /// <summary>
    /// Only the private constructor creates instances, so sharedITS is the single way in. The
    /// listener and the default-value fields are static and shared by every caller.
    /// </summary>
    public class IEU_ITS
    {
        // provide external
        public const String ITS_KEY_ENABLED_INTERRUPT = "its.enabledInterrupt";
        private const Boolean ITS_VAL_ENABLED_INTERRUPT = true;

        /// <summary>
        /// The public key strings serve two roles. setDefaultValue accepts them to choose which
        /// fallback to change, and state, setState and isState use the same strings as
        /// IEU_Preferences keys, so changing a string changes where the stored value is looked up.
        /// </summary>
        public const String ITS_KEY_ENABLE_MULTICONNECTION = "its.enableMultiConnection";
        private const Boolean ITS_VAL_ENABLE_MULTICONNECTION = false;

        /// <summary>
        /// Unlike the other two keys, setting the initial-mute value sends nothing to the native
        /// layer. The stored value is read later by startup and by connectToAllProjectors.
        /// </summary>
        public const String ITS_KEY_INITIAL_MUTE = "its.initialMute";
        private const Boolean ITS_VAL_INITIAL_MUTE = false;

        // provide internal
        internal const String ITS_KEY_USERNAME = "its.userName";

        #region declaration of delegate
        /// <summary>
        /// Each delegate type below describes one native callback slot, and the lambdas built in
        /// startup all return true to the native caller. The Int32 or Boolean argument is passed on
        /// to the listener unchanged.
        /// </summary>
        [UnmanagedFunctionPointer ( CallingConvention.StdCall )]
        public delegate Boolean NotifyChangedCaps ( Int32 status );

        [UnmanagedFunctionPointer ( CallingConvention.StdCall )]
        public delegate Boolean NotifyChangedState ( Int32 quality );

        [UnmanagedFunctionPointer ( CallingConvention.StdCall )]
        public delegate Boolean NotifyChangedView ( Int32 status );

        [UnmanagedFunctionPointer ( CallingConvention.StdCall )]
        public delegate Boolean NotifyDidLostAllTarget ( Int32 status );

        [UnmanagedFunctionPointer ( CallingConvention.StdCall )]
        public delegate Boolean NotifyDisconnected ( Int32 status );

        [UnmanagedFunctionPointer ( CallingConvention.StdCall )]
        public delegate Boolean NotifyDisconnectedAll ( Int32 status );

        [UnmanagedFunctionPointer ( CallingConvention.StdCall )]
        public delegate Boolean NotifyDisplayChanged ( Int32 status );

        /// <summary>
        /// The status text arrives as an ANSI char pointer and is marshaled into a managed string.
        /// getPrepareStatusFromStrPrepareStatus then maps it to ITS_PrepareStatus.
        /// </summary>
        [UnmanagedFunctionPointer ( CallingConvention.StdCall )]
        public delegate Boolean NotifyEndPrepareDevices ( [MarshalAs ( UnmanagedType.LPStr )]String strPrepareStatus );

        /// <summary>
        /// NotifyInterruptedProjector, NotifyPowerOnProjector and NotifyRunningAllProjector carry a
        /// Boolean and are forwarded through ITS_DelegateCallWithStatus rather than through the
        /// index-based delegate.
        /// </summary>
        [UnmanagedFunctionPointer ( CallingConvention.StdCall )]
        public delegate Boolean NotifyInterruptedProjector ( Boolean status );

        [UnmanagedFunctionPointer ( CallingConvention.StdCall )]
        public delegate Boolean NotifyJoined ( Int32 status );

        [UnmanagedFunctionPointer ( CallingConvention.StdCall )]
        public delegate Boolean NotifyPowerOffProjector ( Int32 status );

        [UnmanagedFunctionPointer ( CallingConvention.StdCall )]
        public delegate Boolean NotifyPowerOnProjector ( Boolean status );

        [UnmanagedFunctionPointer ( CallingConvention.StdCall )]
        public delegate Boolean NotifyResumed ( Int32 status );

        [UnmanagedFunctionPointer ( CallingConvention.StdCall )]
        public delegate Boolean NotifyResumed1st ( Int32 status );

        [UnmanagedFunctionPointer ( CallingConvention.StdCall )]
        public delegate Boolean NotifyRunningAllProjector ( Boolean status );

        [UnmanagedFunctionPointer ( CallingConvention.StdCall )]
        public delegate Boolean NotifySuspended ( Int32 status );
        #endregion


        #region static method for DLL
        /// <summary>
        /// Every entry point lives in IEULiteSDKBase.dll with the Cdecl convention. The wrappers
        /// below treat a zero Int32 result as failure and any other value as success, or as the
        /// answer itself.
        /// </summary>
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern void IEU_ITS_init ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern void IEU_ITS_release ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_prepareAllDevicesLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_stopPrepareProjectorsLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_removeAllDevicesLowLevel ();
        /// <summary>
        /// Returns an opaque native handle for the added device. addDevice_IPv4 treats a null
        /// pointer as rejection and otherwise converts the pointer to UInt64 to store it on the
        /// device.
        /// </summary>
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private unsafe static extern void* IEU_ITS_addDevice_IPv4LowLevel ( [MarshalAs ( UnmanagedType.LPStr )]String ipAddress, Int32 horResolution, Int32 verResolution );
        /// <summary>
        /// Given the handle from IEU_ITS_addDevice_IPv4LowLevel, yields the matching handle that
        /// IEU_PJC uses for the same device.
        /// </summary>
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private unsafe static extern void* IEU_ITS_pjcHandleFromITSLowLowLevel ( void* ulByteHandle );
        /// <summary>
        /// The sixteen function pointers are positional. The argument order in startup must match
        /// this parameter list exactly, or each native event would reach the wrong listener method.
        /// </summary>
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern void IEU_ITS_setCallback ( [MarshalAs ( UnmanagedType.FunctionPtr )]NotifyEndPrepareDevices notifyEndPrepareDevices,
                                                         [MarshalAs ( UnmanagedType.FunctionPtr )]NotifyInterruptedProjector notifyInterruptedProjector,
                                                         [MarshalAs ( UnmanagedType.FunctionPtr )] NotifyPowerOnProjector NotifyPowerOnProjector,
                                                         [MarshalAs ( UnmanagedType.FunctionPtr )]NotifyRunningAllProjector notifyRunningAllProjector,
                                                         [MarshalAs ( UnmanagedType.FunctionPtr )]NotifyPowerOffProjector notifyPowerOffProjector,
                                                         [MarshalAs ( UnmanagedType.FunctionPtr )]NotifyJoined notifyJoined,
                                                         [MarshalAs ( UnmanagedType.FunctionPtr )]NotifySuspended notifySuspended,
                                                         [MarshalAs ( UnmanagedType.FunctionPtr )]NotifyResumed notifyResumed,
                                                         [MarshalAs ( UnmanagedType.FunctionPtr )]NotifyResumed1st notifyResumed1st,
                                                         [MarshalAs ( UnmanagedType.FunctionPtr )]NotifyDisconnected notifyDisconnected,
                                                         [MarshalAs ( UnmanagedType.FunctionPtr )]NotifyDisconnectedAll notifyDisconnectedAll,
                                                         [MarshalAs ( UnmanagedType.FunctionPtr )]NotifyDidLostAllTarget notifyDidLostAllTarget,
                                                         [MarshalAs ( UnmanagedType.FunctionPtr )]NotifyDisplayChanged notifyDisplayChanged,
                                                         [MarshalAs ( UnmanagedType.FunctionPtr )]NotifyChangedView notifyChangedView,
                                                         [MarshalAs ( UnmanagedType.FunctionPtr )]NotifyChangedCaps notifyChangedCaps,
                                                         [MarshalAs ( UnmanagedType.FunctionPtr )]NotifyChangedState notifyChangedState );
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_setMaxCaptureRateLowLevel ( Int32 rate );
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_sendImageLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_defaultScalingUpLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_scalingUpLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_setScalingUpLowLevel ( Int32 scalingUp );
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_setEnabledInterruptPresentationLowLevel ( Int32 mode );
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_getMutePictureLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_setMutePictureLowLevel ( Int32 mute );
        /// <summary>
        /// Takes a raw pointer rather than a marshaled string, so setUserName can pass UTF-8 bytes
        /// that it built and terminated itself.
        /// </summary>
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private unsafe static extern Int32 IEU_ITS_setUserNameLowLevel ( SByte* pUserName );
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_setEnabledMultiConnectionLowLevel ( Int32 multiConnection );
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_enabledMultiConnectionLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_setPasswordLowLevel ( [MarshalAs ( UnmanagedType.LPStr )]String password );
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_pauseAllSendingImageLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_disconnectAllProjectorsLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_changeScreenAttributesLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_maxCountOfProjectorsLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_countOfProjectorsLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_countOfEnabledProjectorsLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_countOfConnectedProjectorsLowLevel ();
        /// <summary>
        /// The state is passed by enum member name, as produced by ToString in
        /// countOfProjectorsWithState.
        /// </summary>
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_countOfProjectorsWithStateLowLevel ( [MarshalAs ( UnmanagedType.LPStr )]String strState );
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_imageQualityLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_defaultImageQualityLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_setImageQualityLowLevel ( Int32 quality );
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_maxCaptureRateLowLevel ();

        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_maxCaptureRateDefaultLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_connectToAllProjectorsLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_forceUpdateImageLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_defaultEnabledAudio ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_enabledAudio ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_setEnabledAudio ( Int32 enabledAudio );
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_maxAudioLatencyLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_minAudioLatencyLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_defaultAudioLatencyLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_audioLatencyLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_setAudioLatencyLowLevel ( Int32 latency );
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_countOfAudioDevicesLowLevel ();
        /// <summary>
        /// Fills the caller's pointer with the address of the name and returns its length.
        /// audioDevices treats that length as a byte count of UTF-16 text.
        /// </summary>
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private unsafe static extern Int32 IEU_ITS_getDeviceNameAtIndexLowLevel ( SByte** audioDeviceName, Int32 index );
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_indexOfSelectedAudioDevice ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_setAudioDeviceAtIndex ( Int32 index );
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_defaultCaptureWindowsAero ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_captureWindowsAero ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_setCaptureWindowsAero ( Int32 enabledAero );
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_defaultCaptureLayeredWindow ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_captureLayeredWindow ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_setCaptureLayeredWindow ( Int32 enabledLayer );
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_defaultPortLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_loadPortLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_savePortLowLevel ( Int32 port );
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern void IEU_ITS_setPortLowLevel ( Int32 port );
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_savePreferences ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_countOfDisplayDevicesLowLevel ();
        /// <summary>
        /// Returns a pointer to ANSI text, which displayDevices converts with
        /// Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern IntPtr IEU_ITS_getDisplayDeviceNameAtIndexLowLevel ( Int32 index );
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_indexOfSelectedDisplayDeviceLowLevel ();
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_setDisplayDeviceAtIndexLowLevel ( Int32 index );
        /// <summary>
        /// Writes width and height through the two pointers. The resolution property fills both
        /// before the call.
        /// </summary>
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private unsafe static extern void IEU_ITS_resolutionLowLevel ( Int32* width, Int32* height );

        /// <summary>
        /// Expects a caller-owned buffer of at least ITS_HWADDR_LEN bytes and returns non-zero when
        /// it has filled it.
        /// </summary>
        [DllImport ( "IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl )]
        private static extern Int32 IEU_ITS_hardwareAddressLowLevel ( IntPtr hwAddr );

        #endregion


        // singleton instance
        static IEU_ITS instance = null;
        /// <summary>
        /// Managed mirror of the devices added to the native set through addDevice_IPv4, in
        /// insertion order. projectorAtIndex indexes into this list, and removeAllDevices empties
        /// it together with the native set.
        /// </summary>
        private List<IEU_Device> _projectors;

        /// <summary>
        /// Six bytes, the length of a 48-bit hardware address as read by connectionState.
        /// </summary>
        private const Int32 ITS_HWADDR_LEN = 6;

        // callbacks kept alive while registered in the native library
        private NotifyEndPrepareDevices notifyEndPrepareDevices;
        private NotifyInterruptedProjector notifyInterruptedProjector;
        private NotifyPowerOnProjector notifyPowerOnProjector;
        private NotifyRunningAllProjector notifyRunningAllProjector;
        private NotifyPowerOffProjector notifyPowerOffProjector;
        private NotifyJoined notifyJoined;
        private NotifySuspended notifySuspended;
        private NotifyResumed notifyResumed;
        private NotifyResumed1st notifyResumed1st;
        private NotifyDisconnected notifyDisconnected;
        private NotifyDisconnectedAll notifyDisconnectedAll;
        private NotifyDidLostAllTarget notifyDidLostAllTarget;
        private NotifyDisplayChanged notifyDisplayChanged;
        private NotifyChangedView notifyChangedView;
        private NotifyChangedCaps notifyChangedCaps;
        private NotifyChangedState notifyChangedState;

        /// <summary>
        /// Fallbacks passed to the preference reads when startup and the getters look up the three
        /// public keys. setDefaultValue replaces them, so it has to run before startup to affect
        /// the values applied there.
        /// </summary>
        static Boolean defaultValueEnabledInterrupt = true;
        static Boolean defaultValueMultiConnection = false;
        static Boolean defaultValueInitialMute = false;

        // マクロ宣言
        internal static String ITS_HANDLE = "ITS_HANDLE";

        // connection state that the device was connected to
        public enum CONNECTION_STATE : Int32
        {
            // ネットワークに未接続
            ITS_CONNECTION_STATE_DISCONNECTED = 0,
            // 有線LANで接続
            ITS_CONNECTION_STATE_WIRED = 1,
            // 無線LANで接続
            ITS_CONNECTION_STATE_WIRELESS = 2
        }


        // status when end the prepare process of each PJ
        public enum ITS_PrepareStatus : Int32
        {
            // 接続準備中です。PCとプロジェクターを有線LANケーブルで接続しているかご確認ください。
            ITS_PREPARE_STATUS_ERR_NOT_READY_CONNECTING = 0,
            // 接続できません。登録したプロジェクターのIPアドレスをご確認ください。
            ITS_PREPARE_STATUS_ERR_CANNOT_CONNECT = 1,
            // 接続できません。（Miracastアダプターは、スタンバイ状態です。）
            // 有線LANで接続できない場合は、無線LANで接続してください。
            ITS_PREPARE_STATUS_ERR_USB_STANDBY = 2,
            // 有線LANの接続準備をキャンセルしました。
            ITS_PREPARE_STATUS_CANCELLED_CONNECTING = 3,
            // 接続に成功しましたが、一部のプロジェクターへの接続に失敗しました。
            // 接続失敗したプロジェクター名: プロジェクター名[,プロジェクター名, ...]
            ITS_PREPARE_STATUS_ALT_SOME_FAILED = 4,
            // パスワードをご入力してください。
            ITS_PREPARE_STATUS_REQUIRE_PASSWORD = 5,
            // 接続できません。
            ITS_PREPARE_STATUS_FATAL = 6,
            //成功の場合
            ITS_PREPARE_STATUS_SUCCESS = 7
        }



        // 表示停止の禁止設定の既定値を設定する。
        public static Boolean setDefaultValue ( String key, Boolean value )
        {
            // Keys are compared with ordinal, case-sensitive String.Equals. An unknown or null key
            // leaves every default unchanged and returns false. For example,
            // setDefaultValue(ITS_KEY_INITIAL_MUTE, true) changes the fallback that initialMute,
            // and through it connectToAllProjectors, passes to the preference read.
            Boolean ret = false;
            if ( ITS_KEY_ENABLED_INTERRUPT.Equals ( key ) ) {
                defaultValueEnabledInterrupt = value; ret = true;
            } else if ( ITS_KEY_ENABLE_MULTICONNECTION.Equals ( key ) ) {
                defaultValueMultiConnection = value; ret = true;
            } else if ( ITS_KEY_INITIAL_MUTE.Equals ( key ) ) {
                defaultValueInitialMute = value; ret = true;
            }
            return ( ret );
        }

        // シングルトンコンストラクション
        private IEU_ITS ()
        {
            // The capacity of ten only sizes the list at creation. No managed check caps how many
            // devices are added.
            _projectors = new List<IEU_Device> ( 10 );
        }

        // シングルトンのインスタンスを返却する。
        public static IEU_ITS sharedITS ()
        {
            // Created on the first call and returned unchanged afterwards, so the device list and
            // the callback fields live for the rest of the process.
            if ( instance != null ) {
                return instance;
            } else {
                return ( instance = new IEU_ITS () );
            }
        }

        //call a delegate and End invoke
        private void DelegateCallEnd ( IAsyncResult parameter )
        {
            // Shaped as an AsyncCallback. AsyncState must be the ITS_DelegateCallWithPrepareStatus
            // instance that was begun, and EndInvoke completes that call, rethrowing any exception
            // the target raised. Any other AsyncState type makes the cast throw
            // InvalidCastException.
            ITS_DelegateCallWithPrepareStatus method = ( ITS_DelegateCallWithPrepareStatus ) parameter.AsyncState;
            method.EndInvoke ( parameter );
        }


        /// <summary>
        /// Static, so one listener serves the whole process. Each forwarding lambda reads it when
        /// an event arrives, so setDelegate may be called before or after startup, and a null
        /// listener drops events.
        /// </summary>
        private static IEU_ITSDelegate itsDelegate = null;


        // システムの初期化を行います。
        public bool startup ()
        {
            // Native initialization must come first, because the settings applied next go straight
            // to the native library. Each stored value is read, falling back to the static
            // defaults, and passed to its setter; for interrupt and multi-connection the setter
            // also writes it back to preferences. The initial-mute value only reaches
            // setMutePicture. The user name comes from the userName property, so when no name was
            // saved the login name is both sent and stored.
            IEU_ITS_init ();

            // 表示停止時に落ち着いたイメージを表示させるかどうかを指定する
            // (set the field wanting to send busy image when interrupting to display the image from the terminal)
            setEnabledInterruptPresentation ( state ( ITS_KEY_ENABLED_INTERRUPT, defaultValueEnabledInterrupt ) );

            // 複数端末の投影を許可するかどうかを指定する
            // (set whether the field want to enable multi-connection)
            setEnabledMultiConnection ( state ( ITS_KEY_ENABLE_MULTICONNECTION, defaultValueMultiConnection ) );

            // 送信モードを指定する
            setMutePicture ( state ( ITS_KEY_INITIAL_MUTE, defaultValueInitialMute ) );

            // ユーザー名を設定する
            setUserName ( userName );

            // Every forwarding lambda follows the same pattern: check the static listener, wrap
            // the matching listener method in the right ITS_DelegateCall delegate, and hand it
            // with its argument array to IEULiteSDK.beginInvoke instead of calling it directly.
            // Here the raw status text is first mapped to ITS_PrepareStatus, so an unrecognised
            // string reaches the listener as ITS_PREPARE_STATUS_FATAL.
            notifyEndPrepareDevices = ( String strPrepareStatus ) => {
                if ( IEU_ITS.itsDelegate != null )
                {
                    ITS_DelegateCallWithPrepareStatus method = new ITS_DelegateCallWithPrepareStatus ( IEU_ITS.itsDelegate.didEndPrepareAllDevices );
                    IEULiteSDK.sharedSDK ().beginInvoke ( method, new object[]
                    {
                        getPrepareStatusFromStrPrepareStatus ( strPrepareStatus ),
                    } );
                }
                // Returning true acknowledges the callback to the native side whether or not a
                // listener was set; every lambda below does the same.
                return ( true );
            };


            // The Boolean from the native side is boxed into the argument array and reaches
            // didInterrupted unchanged.
            notifyInterruptedProjector = ( Boolean status ) =>
            {
                if ( IEU_ITS.itsDelegate != null )
                {
                    ITS_DelegateCallWithStatus method = new ITS_DelegateCallWithStatus ( IEU_ITS.itsDelegate.didInterrupted );
                    IEULiteSDK.sharedSDK ().beginInvoke ( method, new object[]
                    {
                        status
                    } );
                }
                return ( true );
            };


            // The same Boolean forwarding, targeting didPowerOnDevices through the status delegate
            // type.
            notifyPowerOnProjector = ( Boolean status ) =>
            {
                if ( IEU_ITS.itsDelegate != null )
                {
                    ITS_DelegateCallWithStatus method = new ITS_DelegateCallWithStatus ( IEU_ITS.itsDelegate.didPowerOnDevices );
                    IEULiteSDK.sharedSDK ().beginInvoke ( method, new object[]
                    {
                        status
                    } );
                }
                return ( true );
            };


            notifyRunningAllProjector = ( Boolean status ) =>
            {
                if ( IEU_ITS.itsDelegate != null )
                {
                    ITS_DelegateCallWithStatus method = new ITS_DelegateCallWithStatus ( IEU_ITS.itsDelegate.didAllDevicesRunningAll );
                    IEULiteSDK.sharedSDK ().beginInvoke ( method, new object[]
                    {
                        status
                    } );
                }
                return ( true );
            };

            // From here on, the Int32 argument goes to the listener through
            // ITS_DelegateCallWithPjIndex as an index value, although the native delegate types
            // name it status. This code does not look the value up in _projectors.
            notifyPowerOffProjector = ( Int32 index ) =>
            {
                if ( IEU_ITS.itsDelegate != null ) {
                    ITS_DelegateCallWithPjIndex method = new ITS_DelegateCallWithPjIndex ( IEU_ITS.itsDelegate.didDevicesPowerOff );
                    IEULiteSDK.sharedSDK ().beginInvoke ( method, new object[]
                    {
                        index
                    } );
                }
                return ( true );
            };

            notifyJoined = ( Int32 index ) => {
                if ( IEU_ITS.itsDelegate != null ) {
                    ITS_DelegateCallWithPjIndex method = new ITS_DelegateCallWithPjIndex ( IEU_ITS.itsDelegate.didDeviceJoined );
                    IEULiteSDK.sharedSDK ().beginInvoke ( method, new object[]
                    {
                        index
                    } );
                }
                return ( true );
            };

            notifySuspended = ( Int32 index ) => {
                if ( IEU_ITS.itsDelegate != null ) {
                    ITS_DelegateCallWithPjIndex method = new ITS_DelegateCallWithPjIndex ( IEU_ITS.itsDelegate.didDeviceSuspended );
                    IEULiteSDK.sharedSDK ().beginInvoke ( method, new object[]
                    {
                        index
                    } );
                }
                return ( true );
            };

            notifyResumed = ( Int32 index ) => {
                if ( IEU_ITS.itsDelegate != null ) {
                    ITS_DelegateCallWithPjIndex method = new ITS_DelegateCallWithPjIndex ( IEU_ITS.itsDelegate.didDeviceResumed );
                    IEULiteSDK.sharedSDK ().beginInvoke ( method, new object[]
                    {
                        index
                    } );
                }
                return ( true );
            };

            // A native slot of its own, kept apart from notifyResumed, so the listener receives
            // the two resume events on different methods.
            notifyResumed1st = ( Int32 index ) => {
                if ( IEU_ITS.itsDelegate != null ) {
                    ITS_DelegateCallWithPjIndex method = new ITS_DelegateCallWithPjIndex ( IEU_ITS.itsDelegate.didDeviceResumed1st );
                    IEULiteSDK.sharedSDK ().beginInvoke ( method, new object[]
                    {
                        index
                    } );
                }
                return ( true );
            };


            notifyDisconnected = ( Int32 index ) =>
            {
                if ( IEU_ITS.itsDelegate != null ) {
                    ITS_DelegateCallWithPjIndex method = new ITS_DelegateCallWithPjIndex ( IEU_ITS.itsDelegate.didDeviceDisconnected );
                    IEULiteSDK.sharedSDK ().beginInvoke ( method, new object[]
                    {
                        index
                    } );
                }
                return ( true );
            };

            // Uses the same index delegate type as the single-device disconnect, but targets
            // didDeviceDisconnectedAll.
            notifyDisconnectedAll = ( Int32 index ) =>
            {
                if ( IEU_ITS.itsDelegate != null ) {
                    ITS_DelegateCallWithPjIndex method = new ITS_DelegateCallWithPjIndex ( IEU_ITS.itsDelegate.didDeviceDisconnectedAll );
                    IEULiteSDK.sharedSDK ().beginInvoke ( method, new object[]
                    {
                        index
                    } );
                }
                return ( true );
            };

            notifyDidLostAllTarget = ( Int32 index ) =>
            {
                if ( IEU_ITS.itsDelegate != null ) {
                    ITS_DelegateCallWithPjIndex method = new ITS_DelegateCallWithPjIndex ( IEU_ITS.itsDelegate.didLostAllDevices );
                    IEULiteSDK.sharedSDK ().beginInvoke ( method, new object[]
                    {
                        index
                    } );
                }
                return ( true );
            };

            notifyDisplayChanged = ( Int32 index ) =>
            {
                if ( IEU_ITS.itsDelegate != null ) {
                    ITS_DelegateCallWithPjIndex method = new ITS_DelegateCallWithPjIndex ( IEU_ITS.itsDelegate.didDisplayChanged );
                    IEULiteSDK.sharedSDK ().beginInvoke ( method, new object[]
                    {
                        index
                    } );
                }
                return ( true );
            };

            notifyChangedView = ( Int32 index ) =>
            {
                if ( IEU_ITS.itsDelegate != null ) {
                    ITS_DelegateCallWithPjIndex method = new ITS_DelegateCallWithPjIndex ( IEU_ITS.itsDelegate.didViewChanged );
                    IEULiteSDK.sharedSDK ().beginInvoke ( method, new object[]
                    {
                        index
                    } );
                }
                return ( true );
            };

            notifyChangedCaps = ( Int32 index ) =>
            {
                if ( IEU_ITS.itsDelegate != null ) {
                    ITS_DelegateCallWithPjIndex method = new ITS_DelegateCallWithPjIndex ( IEU_ITS.itsDelegate.didCapsChanged );
                    IEULiteSDK.sharedSDK ().beginInvoke ( method, new object[]
                    {
                        index
                    } );
                }
                return ( true );
            };

            // The only callback that uses ITS_DelegateCallWithQuality. Its Int32 reaches
            // didChangedConnectionQuality as a quality value rather than an index.
            notifyChangedState = ( Int32 quality ) =>
            {
                if ( IEU_ITS.itsDelegate != null ) {
                    ITS_DelegateCallWithQuality method = new ITS_DelegateCallWithQuality ( IEU_ITS.itsDelegate.didChangedConnectionQuality );
                    IEULiteSDK.sharedSDK ().beginInvoke ( method, new object[]
                    {
                        quality
                    } );
                }
                return ( true );
            };

            // register the callbacks in the native library
            IEU_ITS_setCallback ( notifyEndPrepareDevices,
                                  notifyInterruptedProjector,
                                  notifyPowerOnProjector,
                                  notifyRunningAllProjector,
                                  notifyPowerOffProjector,
                                  notifyJoined,
                                  notifySuspended,
                                  notifyResumed,
                                  notifyResumed1st,
                                  notifyDisconnected,
                                  notifyDisconnectedAll,
                                  notifyDidLostAllTarget,
                                  notifyDisplayChanged,
                                  notifyChangedView,
                                  notifyChangedCaps,
                                  notifyChangedState );

            // Always returns true, since neither native initialization nor callback registration
            // reports a result here. The delegate fields assigned above must stay referenced as
            // long as the native side can call them, because a collected delegate leaves a
            // dangling function pointer.
            return ( true );
        }


        // システムの切了処理を行います。アプリケーション終了前にこの関数を呼び出して下さい。
        public bool cleanup ()
        {
            // Only the native release runs. The managed device list, the listener and the callback
            // fields are left as they are, and the result is always true.
            IEU_ITS_release ();

            return ( true );
        }


        // internal method to use state values set by persistence (key-value)
        private bool state ( String key, Boolean defValue )
        {
            // Reads go through the IEU_Preferences singleton, with defValue as the fallback
            // argument. startup and the getters pass the static defaultValue fields here.
            return ( IEU_Preferences.sharedPreferences ().loadData ( key, defValue ) );
        }

        // internal method to store state value set by persistence (key-value)
        private void setState ( String key, Boolean value )
        {
            // Writes through to IEU_Preferences at once. Setters call this before the native call,
            // so the stored value changes even when the native call then fails.
            IEU_Preferences.sharedPreferences ().saveData ( key, value );
        }

        // internal method to evaluate state values set by persistence (key-value)
        private bool isState ( String key, Boolean defValue )
        {
            // Returns exactly what state returns; the property getters call this one.
            return ( state ( key, defValue ) );
        }

        // internal method to store string values set by persistence (key-value)
        private void setString ( String key, String value )
        {
            // String counterpart of setState; in this class only setUserName calls it.
            IEU_Preferences.sharedPreferences ().saveData ( key, value );
        }

        // internal method to read string values set by persistence (key-value)
        private String getString ( String key, String defValue )
        {
            // String counterpart of state; in this class only the userName getter calls it, with
            // the login name as fallback.
            return ( IEU_Preferences.sharedPreferences ().loadData ( key, defValue ) );
        }

        // Store IPv4 info to dispatch as the receiver of IP Address
        private unsafe bool addDevice_IPv4 ( IEU_Device device )
        {
            Boolean ret = false;
            // The native call receives the device's IPv4 text and resolution. A null pointer
            // result means the device was not added, and nothing is recorded.
            void* handle = IEU_ITS_addDevice_IPv4LowLevel ( device.ipV4AddrStr, device.horResolution, device.verResolution );
            UInt64 itsHandle = ( UInt64 ) handle;
            if ( 0 != itsHandle )
            {
                // The handle is stored on the device under ITS_HANDLE, so removeAllDevices can
                // strip it again later.
                device.setHandle ( itsHandle, IEU_ITS.ITS_HANDLE );
                UInt64 pjcHandle = ( UInt64 ) IEU_ITS_pjcHandleFromITSLowLowLevel ( handle );
                // The method's result is the outcome of the PJC registration. The device still
                // joins _projectors whenever the native handle was non-null, even if that
                // registration returns false.
                ret = IEU_PJC.sharedPJC ().addDevice_Handle ( device, pjcHandle );
                _projectors.Add ( device );
            }
            return ( ret );
        }

        // Prepare the transfer of image
        public bool prepareDevice ( IEU_Device device )
        {
            // Replaces the whole device set: earlier devices are dropped from both the native set
            // and IEU_PJC before the single device is added. The add result is not checked, so the
            // prepare call runs either way, and only a zero native prepare result yields false.
            removeAllDevices ();
            addDevice_IPv4 ( device );
            if ( 0 == IEU_ITS_prepareAllDevicesLowLevel () ) {
                return ( false );
            }
            return ( true );
        }

        // Prepare the transfer of image to all registered PJC device
        public bool prepareAllDevices ( IEU_Device[] devices )
        {
            // The same replacement as prepareDevice, but for every device in the array. Array
            // order becomes the order of _projectors, and an empty array leads to a prepare call
            // on an empty set.
            removeAllDevices ();
            foreach ( IEU_Device device in devices) {
                addDevice_IPv4 ( device );
            }
            if ( 0 == IEU_ITS_prepareAllDevicesLowLevel () ) {
                return ( false );
            }
            return ( true );
        }


        // 全デバイスへの画像転送位の初期化処理を中止します。
        public bool stopPrepareProjectors ()
        {
            if ( 0 == IEU_ITS_stopPrepareProjectorsLowLevel () ) {
                return ( false );
            }
            return ( true );
        }


        // 全デバイスへの画像転送位の初期化処理を中止します。
        public bool stopPrepareDevices ()
        {
            // Calls the same native stop function as stopPrepareProjectors and returns the same
            // result.
            if ( 0 == IEU_ITS_stopPrepareProjectorsLowLevel () ) {
                return ( false );
            }
            return ( true );
        }


        // 画像転送のレスポンス情報に対するdelegateを設定する。
        public void setDelegate ( IEU_ITSDelegate itsDelegate )
        {
            // Replaces any earlier listener. Events already handed to beginInvoke keep the
            // listener instance their delegate was bound to.
            IEU_ITS.itsDelegate = itsDelegate;
        }


        // Delete the transfer of image
        public bool removeAllDevices ()
        {
            // Each tracked device loses its ITS_HANDLE attribute and its IEU_PJC registration
            // before the list is cleared, so the same device objects can be added again later.
            for ( int iCount = 0; iCount < _projectors.Count (); iCount++ ) {
                IEU_Device device = _projectors.ElementAt ( iCount );
                device.removeAttribute ( IEU_ITS.ITS_HANDLE );
                IEU_PJC.sharedPJC ().removeDevice_Handle ( device );
            }
            // The managed list is emptied whatever the native result is; false reports only the
            // native call.
            _projectors.Clear ();
            if ( 0 == IEU_ITS_removeAllDevicesLowLevel () ) {
                return ( false );
            }
            return ( true );
        }


        // 表示停止時に落ち着いたイメージを表示させるかどうかを指定する
        public bool setEnabledInterruptPresentation ( Boolean mode )
        {
            // The mode is saved first, so enabledInterruptPresentation reflects it even if the
            // native call returns zero. true is sent as 1 and false as 0.
            setState ( ITS_KEY_ENABLED_INTERRUPT, mode );
            Int32 enabledInterruptPresentation = mode ? 1 : 0;
            if ( 0 == IEU_ITS_setEnabledInterruptPresentationLowLevel ( enabledInterruptPresentation ) ) {
                return ( false );
            }
            return ( true );
        }

        // 表示停止時の落ち着いたイメージの表示を指定する
        public bool enabledInterruptPresentation {
            get {
                // Reads the stored preference, not the native setting, so it shows the value last
                // saved through setEnabledInterruptPresentation, or the default.
                return ( isState ( ITS_KEY_ENABLED_INTERRUPT, defaultValueEnabledInterrupt ) );
            }
        }


        // ミュートの指定
        private void setMutePicture ( Boolean mute )
        {
            // Private, and the native result is ignored. Callers change muting through
            // setInitialMute, which takes effect at the next connectToAllProjectors.
            IEU_ITS_setMutePictureLowLevel ( mute?1:0 );
        }

        public Boolean mutePicture {
            get {
                // Unlike initialMute, this asks the native side for the current mute state. Any
                // non-zero value counts as muted.
                if ( 0 == IEU_ITS_getMutePictureLowLevel () ) {
                    return ( false );
                }
                return ( true );
            }
        }


        // 送信時の最初のイメージが無色か黒が設定する
        public bool setInitialMute ( Boolean mute )
        {
            // Only stores the preference and always returns true. Nothing reaches the native side
            // until startup or connectToAllProjectors reads the value.
            setState ( ITS_KEY_INITIAL_MUTE, mute );
            return ( true );
        }

        public bool initialMute {
            get {
                return ( isState ( ITS_KEY_INITIAL_MUTE, defaultValueInitialMute ) );
            }
        }


        // ユーザー名の指定
        public unsafe void setUserName ( String userName )
        {
            setString ( ITS_KEY_USERNAME, userName );
            // The native call needs a NUL-terminated UTF-8 string, so the buffer is one byte
            // longer than the encoded text. For example, "abc" encodes to 3 bytes, and the 0 is
            // written at index 3 of a 4-byte block; a character such as é takes two bytes.
            Byte[] bytes = Encoding.UTF8.GetBytes ( userName );
            IntPtr p = Marshal.AllocCoTaskMem ( bytes.Length + 1 );
            Marshal.Copy ( bytes, 0, p, bytes.Length );
            ( ( byte* ) p )[bytes.Length] = 0;
            IEU_ITS_setUserNameLowLevel ( ( SByte* ) p );
            // The block is freed right after the call, so the native side must have copied the
            // text if it needs it later. FreeCoTaskMem matches the AllocCoTaskMem above.
            Marshal.FreeCoTaskMem ( p );
        }

        public String userName {
            get {
                // When no name was stored, the fallback is the login name from
                // Environment.UserName, which startup then stores through setUserName.
                return ( getString ( ITS_KEY_USERNAME, Environment.UserName ) );
            }
        }


        // 複数端末の投影を許可するかどうかを指定する
        public bool setEnabledMultiConnection ( Boolean MC )
        {
            // Persisted before the native call, as in setEnabledInterruptPresentation. The getter
            // below reads the preference, not the native state.
            setState ( ITS_KEY_ENABLE_MULTICONNECTION, MC );
            Int32 multiConnection = MC ? 1 : 0;
            if ( 0 == IEU_ITS_setEnabledMultiConnectionLowLevel ( multiConnection ) ) {
                return ( false );
            }
            return ( true );
        }

        public Boolean enabledMultiConnection {
            get {
                return ( isState ( ITS_KEY_ENABLE_MULTICONNECTION, defaultValueMultiConnection ) );
            }
        }


        // パスワードの設定
        public void setPassword ( String password )
        {
            // Sent as an ANSI string and not stored. The native result is dropped, so callers get
            // no success signal.
            IEU_ITS_setPasswordLowLevel ( password );
        }



        // 接続処理を始める
        // 転送準備状態の機器と送信状態の機器をすべて接続状態にします
        // 転送準備完了状態と送信中状態の機器に作用します。
        public bool connectToAllProjectors ()
        {
            // The stored initial-mute choice is sent to the native side just before connecting. A
            // change made with setInitialMute therefore applies at the next connect, not at once.
            setMutePicture ( initialMute );
            if ( 0 == IEU_ITS_connectToAllProjectorsLowLevel () ) {
                return ( false );
            }
            return ( true );
        }


        // スクリーン送信をポーズする
        // 転送準備完了の機器の作用、送信状態の機器を一時停止します。
        public bool pauseAllSendingImage ()
        {
            if ( 0 == IEU_ITS_pauseAllSendingImageLowLevel () ) {
                return ( false );
            }
            return ( true );
        }


        // スクリーン送信を中止する
        // 全接続キャンセルと、転送準備、送信停止
        public bool disconnectAllProjectors ()
        {
            // 無条件にOFF指定
            IEU_EasyConnection.sharedEasyConnection ().cancelToReconnectNetwork ();
            // 送信終了準備から送信終了する
            if ( 0 == IEU_ITS_disconnectAllProjectorsLowLevel () ) {
                // EasyConnection reconnection has already been cancelled at this point, so a
                // failed native disconnect still leaves automatic reconnection off.
                return ( false );
            }
            return ( true );
        }


        // 機器情報更新を行う
        public bool changeScreenAttributes ()
        {
            if ( 0 == IEU_ITS_changeScreenAttributesLowLevel () ) {
                return ( false );
            }
            return ( true );
        }


        // 使用できる機器の最大数を返す
        public int maxCountOfProjectors {
            get {
                return IEU_ITS_maxCountOfProjectorsLowLevel ();
            }
        }

        // 現在、ハンドル変数引数用に生成している機器の数を返す
        public int countOfProjectors {
            get {
                // These counts come straight from the native side. They can differ from the length
                // of projectors, which counts only the managed list.
                return IEU_ITS_countOfProjectorsLowLevel ();
            }
        }

        // 現在有効制御状態にある機器の台数
        public int countOfEnabledProjectors {
            get {
                return IEU_ITS_countOfEnabledProjectorsLowLevel();
            }
        }

        // 現在送信鮮明状態にある機器の台数
        public int countOfConnectedProjectors {
            get {
                return IEU_ITS_countOfConnectedProjectorsLowLevel();
            }
        }

        // 引数stateの状態にある機器の台数を返す
        public int countOfProjectorsWithState ( IEU_Device.ITS_State state )
        {
            // ToString gives the member name, so ITS_STATE_CONNECTED_TOP is sent as
            // "ITS_STATE_CONNECTED_TOP". A value with no named member would be sent as its number
            // text.
            return IEU_ITS_countOfProjectorsWithStateLowLevel ( state.ToString() );
        }


        // registered devices
        public IEU_Device[] projectors {
            get
            {
                // Returns null, not an empty array, when no device is registered. Otherwise it
                // returns a new array copy of the list whose elements are the same device objects.
                IEU_Device[] result = null;
                int count = _projectors.Count ();
                if ( 0 < count ) {
                    result = new IEU_Device[count];
                    for ( int iCount = 0; iCount < count; iCount++ )
                    {
                        result[iCount] = _projectors.ElementAt ( iCount );
                    }
                }
                return ( result );
            }
        }

        // connected devices
        public IEU_Device[] connectedProjectors {
            get
            {
                int count = _projectors.Count ();
                // Starts as an empty array, so this getter never returns null, unlike projectors.
                IEU_Device[] result = new IEU_Device[0];
                if ( 0 < count ) {
                    List<IEU_Device> list = new List<IEU_Device> ( 0 );
                    for ( int iCount = 0; iCount < count; iCount++ )
                    {
                        IEU_Device device = _projectors.ElementAt ( iCount );
                        IEU_Device.ITS_State state = device.itsState;

                        // CompareTo on an enum compares underlying values, and both tests are
                        // strict. A device counts as connected only when its state lies between
                        // ITS_STATE_CONNECTED_TOP and ITS_STATE_CONNECTED_BTM, with the two
                        // markers themselves excluded. itsState is the value cached on the device
                        // object, not a fresh native query.
                        if ( 0 < state.CompareTo ( IEU_Device.ITS_State.ITS_STATE_CONNECTED_TOP ) && 0 > state.CompareTo ( IEU_Device.ITS_State.ITS_STATE_CONNECTED_BTM ) ) {
                            list.Add ( device );
                        }
                    }
                    result = list.ToArray ();
                }

                return ( result );
            }
        }


        // Refer the device with index
        public IEU_Device projectorAtIndex ( int index )
        {
            // An index at or past the end of the list returns null instead of throwing.
            if (index < _projectors.Count) {
                return ( _projectors [index] );
            }
            return ( null );
        }


        // Acquire the current state of device
        public IEU_Device.ITS_State stateOfProjectorAtIndex ( int index )
        {
            // Reads the state stored on the managed device object at that list position.
            return projectorAtIndex ( index ).itsState;
        }



        // Acquire the quality of image
        public int imageQuality {
            get {
                return IEU_ITS_imageQualityLowLevel ();
            }
        }

        // Acquire the default quality of image
        public int defaultImageQuality {
            get {
                return IEU_ITS_defaultImageQualityLowLevel ();
            }
        }

        // Store the quality of image
        public bool setImageQuality ( int quality )
        {
            if ( 0 == IEU_ITS_setImageQualityLowLevel ( quality ) ) {
                return ( false );
            }
            return ( true );
        }

        // Acquire the max fps
        public int maxCaptureRate {
            get {
                return IEU_ITS_maxCaptureRateLowLevel ();
            }
        }

        // Acquire the default fps
        public int maxCaptureRateDefault {
            get {
                return IEU_ITS_maxCaptureRateDefaultLowLevel ();
            }
        }

        // Store the max fps
        public bool setMaxCaptureRate ( int rate )
        {
            if ( 0 == IEU_ITS_setMaxCaptureRateLowLevel ( rate ) ) {
                return ( false );
            }
            return ( true );
        }

        // 画像の再送を要求する
        public bool sendImage ()
        {
            if ( 0 == IEU_ITS_sendImageLowLevel () ) {
                return ( false );
            }
            return ( true );
        }


        // Acquire the default scaling up flag
        public bool defaultScalingUp ()
        {
            // Any non-zero native value maps to true, as in the other Boolean getters in this
            // class.
            if ( 0 == IEU_ITS_defaultScalingUpLowLevel ()) {
                return ( false );
            }
            return ( true );
        }

        // Acquire the scaling up flag
        public bool scalingUp ()
        {
            if ( 0 == IEU_ITS_scalingUpLowLevel () ) {
                return ( false );
            }
            return ( true );
        }

        // Store the scaling up flag
        public bool setScalingUp ( bool scalingUp )
        {
            // Booleans go to the native side as 1 or 0, the same conversion every Boolean setter
            // here uses.
            Int32 val = ( scalingUp ? 1 : 0 );
            if ( 0 == IEU_ITS_setScalingUpLowLevel ( val ) ) {
                return ( false );
            }
            return ( true );
        }

        // whether a connected device can be powered off
        public Boolean isAvailableToPowerOff {
            get {
                // Acquire the list of connected device
                IEU_Device[] connectedDevices = connectedProjectors;
                // return bool
                Boolean ret  = false;
                // over 1 connected device count
                if ( 0 < connectedDevices.Length ) {
                    // single device connected with multi connection
                    if ( 1 == connectedDevices.Length && connectedDevices[0].isMultiConnection ) {
                        // With exactly one connected device in multi-connection mode, powering off
                        // also needs isAvailableToControlProjector. For example, a lone
                        // multi-connection device that has POWEROFF but lacks control rights
                        // yields false.
                        if ( connectedDevices[0].isAvailableToControlProjector && connectedDevices[0].isEnabledCapability ( IEU_DeviceCapability.POWEROFF ) ) {
                            ret = true;
                        }
                    }
                    else {
                        // any device able to power off
                        for ( int iCount = 0; iCount < connectedDevices.Length; iCount++ ) {
                            // In every other case, one capable device is enough for true; for
                            // example, with two connected devices where only the second supports
                            // POWEROFF, the loop stops at the second. With no connected device the
                            // result stays false.
                            if ( connectedDevices[iCount].isEnabledCapability ( IEU_DeviceCapability.POWEROFF ) ) {
                                ret = true;
                                break;
                            }
                        }
                    }
                }
                return ( ret );
            }
        }


        // 画像の強制再描画を行う
        public bool forceUpdateImage ()
        {
            if ( 0 == IEU_ITS_forceUpdateImageLowLevel () ) {
                return ( false );
            }
            return ( true );
        }


        // Acquire the default audio
        public bool defaultEnabledAudio {
            get {
                if ( 0 == IEU_ITS_defaultEnabledAudio () ) {
                    return ( false );
                }
                return ( true );
            }
        }

        // Acquire the audio
        public bool enabledAudio {
            get {
                if ( 0 == IEU_ITS_enabledAudio () ) {
                    return ( false );
                }
                return ( true );
            }
        }

        // Store the audio
        public bool setEnabledAudio ( bool enabledAudio )
        {
            Int32 val = ( enabledAudio ? 1 : 0 );
            if ( 0 == IEU_ITS_setEnabledAudio ( val ) ) {
                return ( false );
            }
            return ( true );
        }

        // Acquire the max audio latency
        public Int32 maxAudioLatency {
            get {
                // The latency limits and the default are read live from the native side.
                // setAudioLatency passes its argument through without comparing it to them.
                return IEU_ITS_maxAudioLatencyLowLevel ();
            }
        }

        // Acquire the min audio latency
        public Int32 minAudioLatency {
            get {
                return IEU_ITS_minAudioLatencyLowLevel ();
            }
        }

        // Acquire the default audio latency
        public Int32 defaultAudioLatency {
            get {
                return IEU_ITS_defaultAudioLatencyLowLevel ();
            }
        }

        // Acquire the audio latency
        public Int32 audioLatency {
            get {
                return IEU_ITS_audioLatencyLowLevel ();
            }
        }

        // Store the audio Latency
        public bool setAudioLatency ( Int32 latency )
        {
            if ( 0 == IEU_ITS_setAudioLatencyLowLevel ( latency ) ) {
                return ( false );
            }
            return ( true );
        }

        // Acquire the device count
        public Int32 countOfAudioDevices {
            get {
                return IEU_ITS_countOfAudioDevicesLowLevel ();
            }
        }

        // Acquire the device name
        public unsafe String[] audioDevices {
            get {
                // The native count is read once, and it sizes the array with one slot per index
                // from 0 to count minus 1.
                Int32 count = IEU_ITS_countOfAudioDevicesLowLevel ();
                String[] result = new String[count];
                for (int iCount = 0; iCount < count; iCount ++) {
                    SByte* currentName;
                    // The returned length is used as a byte count, because the String constructor
                    // that takes an Encoding measures in bytes. A 5-character name must therefore
                    // come back with length 10. The native pointer is not freed here.
                    Int32 nameLength = IEU_ITS_getDeviceNameAtIndexLowLevel ( &currentName, iCount );
                    result[iCount] = new String ( currentName, 0, nameLength, Encoding.Unicode );                                        
                }
                return ( result );
            }
        }


        // Providing the current value of audio device index
        public Int32 indexOfSelectedAudioDevice {
            get {
                return IEU_ITS_indexOfSelectedAudioDevice ();
            }
        }


        // Store the audio device index
        public bool setAudioDeviceAtIndex ( Int32 index )
        {
            if ( 0 == IEU_ITS_setAudioDeviceAtIndex ( index ) ) {
                return ( false );
            }
            return ( true );
        }

        // Identifier which is returned by Acquire the default flag of aero
        public bool defaultCaptureWindowsAero {
            get {
                if ( 0 == IEU_ITS_defaultCaptureWindowsAero ()) {
                    return ( false );
                }
                return ( true );
            }
        }

        // Identifier which is returned by Acquire the flag status of aero
        public bool captureWindowsAero {
            // Aero capture and layered-window capture each come as a trio of default, current and
            // setter. All of them turn any non-zero native value into true.
            get {
                if ( 0 == IEU_ITS_captureWindowsAero () ) {
                    return ( false );
                }
                return ( true );
            }
        }

        // Identifier to paint when aero is a valid
        public bool setCaptureWindowsAero ( bool enabledAero )
        {
            Int32 val = ( enabledAero ? 1 : 0 );
            if ( 0 == IEU_ITS_setCaptureWindowsAero ( val ) ) {
                return ( false );
            }
            return ( true );
        }

        // Identifier which is returned by default status is to capture the layered window.
        public bool defaultCaptureLayeredWindow {
            get {
                if ( 0 == IEU_ITS_defaultCaptureLayeredWindow () ) {
                    return ( false );
                }
                return ( true );
            }
        }

        //  Identifier which is returned by Acquire whether the layered window to capture or not to capture.
        public bool captureLayeredWindow {
            get {
                if ( 0 == IEU_ITS_captureLayeredWindow () ) {
                    return ( false );
                }
                return ( true );
            }
        }

        // set whether the captured image of layered window or not.
        public bool setCaptureLayeredWindow ( bool enabledLayer )
        {
            Int32 val = ( enabledLayer ? 1 : 0 );
            if ( 0 == IEU_ITS_setCaptureLayeredWindow ( val ) ) {
                return ( false );
            }
            return ( true );
        }

        // Identifier which is returned by Acquire the default value of port no
        public Int32 defaultPort {
            get {
                return IEU_ITS_defaultPortLowLevel ();
            }
        }

        // Acquire the port no
        public Int32 loadPort ()
        {
            // Returns the port the native side has stored, as distinct from defaultPort, which
            // reports its built-in value.
            return IEU_ITS_loadPortLowLevel ();
        }

        // Store the port no
        public bool savePort ( Int32 port )
        {
            if ( 0 == IEU_ITS_savePortLowLevel ( port ) ) {
                return ( false );
            }
            return ( true );
        }

        // set the port no
        private void setPort ( Int32 port )
        {
            // Private. The native call returns nothing, so no result can be reported.
            IEU_ITS_setPortLowLevel ( port );
        }


        // Store the setting value
        public bool savePreferences ()
        {
            // Asks the native side to save its own settings. Values kept by setState and setString
            // go to IEU_Preferences and are not part of this call.
            if ( 0 == IEU_ITS_savePreferences () ) {
                return ( false );
            }
            return ( true );
        }

        // Acquire the count of Display Devices
        public Int32 countOfDisplayDevices {
            get {
                return IEU_ITS_countOfDisplayDevicesLowLevel ();
            }
        }

        // Providing the display device name array
        public String[] displayDevices {
            get {
                // The array has one slot per native index, so positions match
                // indexOfSelectedDisplayDevice and setDisplayDeviceAtIndex.
                Int32 count = IEU_ITS_countOfDisplayDevicesLowLevel ();
                String[] result = new String[count];
                String returnedValue = null;
                for ( int iCount = 0; iCount < count; iCount++ ) {
                    returnedValue = Marshal.PtrToStringAnsi ( IEU_ITS_getDisplayDeviceNameAtIndexLowLevel ( iCount ) );

                    // Only the exact names "Primary" and "Secondary" are translated, through
                    // LocaleDisplayDeviceName and the two resource keys. Any other name leaves a
                    // null slot rather than shrinking the array.
                    if ( returnedValue.Equals ( "Primary" ) ) {
                        result[iCount] = new LocaleDisplayDeviceName ().localeDisplayDeviceName ( "DISPLAY_DEVICE_NAME_PRIMARY" );

                    }
                    else if ( returnedValue.Equals ( "Secondary" ) ) {
                        result[iCount] = new LocaleDisplayDeviceName ().localeDisplayDeviceName ( "DISPLAY_DEVICE_NAME_SECONDARY" );
                    }
                    else {
                        result[iCount] = null;
                    }                    
                }
                return ( result );
            }
        }

        // Providing the current value of display device index
        public Int32 indexOfSelectedDisplayDevice {
            get {
                return IEU_ITS_indexOfSelectedDisplayDeviceLowLevel ();
            }
        }

        // Store the display device index
        public bool setDisplayDeviceAtIndex ( Int32 index )
        {
            if ( 0 == IEU_ITS_setDisplayDeviceAtIndexLowLevel ( index ) ) {
                return ( false );
            }
            return ( true );
        }


        // return the resolution of current display
        public unsafe IEU_Resolution resolution {
            get {
                IEU_Resolution result = new IEU_Resolution ( 0, 0 );
                // Filled with 1024 by 768 before the pointers are passed, so these values come
                // back if the native call leaves them untouched. The 0 by 0 result above is always
                // replaced.
                Int32 width = 1024;
                Int32 height = 768;
                IEU_ITS_resolutionLowLevel ( &width, &height );
                result = new IEU_Resolution ( width, height );
                return ( result );
            }
        }

        internal ITS_PrepareStatus getPrepareStatusFromStrPrepareStatus ( String strPrepareStatus )
        {
            // Starts at FATAL, so any string not matched below maps to FATAL, including
            // "ITS_PREPARE_STATUS_FATAL" itself and unknown text. Matching is exact and
            // case-sensitive on the member names; for example, "ITS_PREPARE_STATUS_SUCCESS" yields
            // ITS_PREPARE_STATUS_SUCCESS, value 7.
            ITS_PrepareStatus prepareStatus = ITS_PrepareStatus.ITS_PREPARE_STATUS_FATAL;

            if ( strPrepareStatus.Equals ( "ITS_PREPARE_STATUS_ERR_NOT_READY_CONNECTING" ) ) {
                prepareStatus = ITS_PrepareStatus.ITS_PREPARE_STATUS_ERR_NOT_READY_CONNECTING;
            }
            else if ( strPrepareStatus.Equals ( "ITS_PREPARE_STATUS_ERR_CANNOT_CONNECT" ) ) {
                prepareStatus = ITS_PrepareStatus.ITS_PREPARE_STATUS_ERR_CANNOT_CONNECT;
            }
            else if ( strPrepareStatus.Equals ( "ITS_PREPARE_STATUS_ERR_USB_STANDBY" ) ) {
                prepareStatus = ITS_PrepareStatus.ITS_PREPARE_STATUS_ERR_USB_STANDBY;
            }
            else if ( strPrepareStatus.Equals ( "ITS_PREPARE_STATUS_CANCELLED_CONNECTING" ) ) {
                prepareStatus = ITS_PrepareStatus.ITS_PREPARE_STATUS_CANCELLED_CONNECTING;
            }
            else if ( strPrepareStatus.Equals ( "ITS_PREPARE_STATUS_ALT_SOME_FAILED" ) ) {
                prepareStatus = ITS_PrepareStatus.ITS_PREPARE_STATUS_ALT_SOME_FAILED;
            }
            else if ( strPrepareStatus.Equals ( "ITS_PREPARE_STATUS_REQUIRE_PASSWORD" ) ) {
                prepareStatus = ITS_PrepareStatus.ITS_PREPARE_STATUS_REQUIRE_PASSWORD;
            }
            else if ( strPrepareStatus.Equals ( "ITS_PREPARE_STATUS_SUCCESS" ) ) {
                prepareStatus = ITS_PrepareStatus.ITS_PREPARE_STATUS_SUCCESS;
            }

            return prepareStatus;
        }


        // Acquire the inqury status of network connection
        public CONNECTION_STATE connectionState {
            get {
                // Defaults to DISCONNECTED, which is also the answer when the native side cannot
                // report the default hardware address.
                CONNECTION_STATE connectionState = CONNECTION_STATE.ITS_CONNECTION_STATE_DISCONNECTED;

                // Get the hardware address of default (in layer 2)
                byte[] defaultHwAddr = new byte[ITS_HWADDR_LEN];
                // Six unmanaged bytes for the native side to fill. Each path below frees them with
                // FreeHGlobal: one after the copy, the other in the failure branch.
                IntPtr hwAddrPointer = Marshal.AllocHGlobal ( Marshal.SizeOf ( typeof ( byte ) ) * ITS_HWADDR_LEN );
                if ( IEU_ITS_hardwareAddressLowLevel ( hwAddrPointer ) != 0 ) {
                    // Convert to byte array from intPtr
                    Marshal.Copy ( hwAddrPointer, defaultHwAddr, 0, ITS_HWADDR_LEN );
                    // Freed as soon as the bytes are copied, before the interface scan that can
                    // return early.
                    Marshal.FreeHGlobal ( hwAddrPointer );

                    // Convert to string from byte[] without "-"
                    String strDefaultHwAddr = BitConverter.ToString ( defaultHwAddr ).Replace ( "-", string.Empty );

                    NetworkInterface[] networkInterfaces = new NetworkInterface[0];
                    // BitConverter writes uppercase hex pairs joined by dashes. Removing the
                    // dashes gives twelve uppercase hex digits, the same format
                    // PhysicalAddress.ToString produces, so the two strings can be compared
                    // directly.
                    networkInterfaces = NetworkInterface.GetAllNetworkInterfaces ();
                    if ( networkInterfaces.Length != 0 ) {
                        foreach ( NetworkInterface iface in networkInterfaces ) {
                            // Only Wi-Fi interfaces that are up are compared. The first one whose
                            // address equals the default address makes the result WIRELESS.
                            if ( iface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 && iface.OperationalStatus == OperationalStatus.Up ) {
                                // Check hardware address one
                                string strIfaceHwAddr = iface.GetPhysicalAddress ().ToString ();
                                if ( strDefaultHwAddr.Equals ( strIfaceHwAddr ) ) {
                                    return connectionState = CONNECTION_STATE.ITS_CONNECTION_STATE_WIRELESS;
                                }
                            }
                        }
                        // If interfaces exist but no up wireless interface matches, the result is
                        // WIRED, even though no wired adapter is checked. With no interfaces at
                        // all, the result stays DISCONNECTED.
                        connectionState = CONNECTION_STATE.ITS_CONNECTION_STATE_WIRED;
                    }
                }
                else {
                    Marshal.FreeHGlobal ( hwAddrPointer );
                }

                return connectionState;
            }
        }


    }

}
