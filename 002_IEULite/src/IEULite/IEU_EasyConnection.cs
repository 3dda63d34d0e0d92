/*
 * Wraps a native WLAN library to read the state of the wireless interface at index 0, scan visible
 * networks, and move the machine onto a network chosen by a PIN, then later restore the network it
 * left. The public change, reconnect and recover calls each start a background thread and return
 * at once. Progress and results come back through the registered delegate, queued with the SDK's
 * beginInvoke. The threads share static state guarded by one lock object: the network in use
 * before the first change, the last successful network and PIN, the cancel flags, and a password
 * handed in from the UI. startup must run before any scan-based method, because it creates the two
 * network lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Drawing;
using System.Linq;

namespace IEULite
{
    public class IEU_EasyConnection
    {
	
		/// <summary>
		/// Preferences key for the "use easy connection" switch; isUsingEasyCon loads it, passing
		/// the default below.
		/// </summary>
		internal const string EASYCON_KEY_USE_EASYCON = "easyCon.useEasyCon";
		private const bool EASYCON_VAL_USE_EASYCON = true;
		
		/// <summary>
		/// Compared by exact match with the string from getBssTypeLowLevel: "Infrastructure" and
		/// "Adhoc" pick a list in updateNetworkList, and every other value, "Other" included, is
		/// dropped.
		/// </summary>
		private	const string BSS_TYPE_INFRA	= "Infrastructure";
		private	const string BSS_TYPE_ADHOC	= "Adhoc";
		private	const string BSS_TYPE_OTHER	= "Other";
		
		private const int EasyConnection_PASSWORD_RETRY	      = 3;
		/// <summary>
		/// The wait loops run while timeout &gt;= 0 and subtract the interval each pass, so 5000 ms
		/// at 200 ms gives 26 checks (5000, 4800, … 0) before giving up.
		/// </summary>
		private	const int EasyConnection_CHECK_SSID_INTERVAL	  = 200;	// msec
		private	const int EasyConnection_CHECK_SSID_TIMEOUT	  = 5000;	// msec
		/// <summary>
		/// With the same loop shape, 10000 ms at 200 ms gives 51 checks for a DHCP-assigned IPv4
		/// address.
		/// </summary>
		private	const int EasyConnection_CHECK_IPADDRESS_INTERVAL = 200;	// msec
		private	const int EasyConnection_CHECK_IPADDRESS_TIMEOUT  = 10000;	// msec
		/// <summary>
		/// Polling period of requestPasswordWithSSID; that wait has no timeout, and only a password
		/// or a cancel ends it.
		/// </summary>
		private	const int EasyConnection_CHECK_PASSWORD_INTERVAL  = 1000;	// msec
		/// <summary>
		/// Capacity of every StringBuilder handed to the native getters, and the size passed with
		/// it, for SSIDs and for derived keys.
		/// </summary>
		private	const int EasyConnection_SSID_MAX_LENGTH		   = 36;
		
		private static bool defaultValueUseEasyCon = EASYCON_VAL_USE_EASYCON;
		
		/// <summary>
		/// Frees the GDI bitmap handle from connectedWiFiQRLowLevel once Image.FromHbitmap has
		/// built its own managed Bitmap from it.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);
		
        /// <summary>
        /// Returns a handle to an interface snapshot, zero on failure; it must be released with
        /// deleteWlanInterfacesInfoLowLevel after all reads through it.
        /// </summary>
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe IntPtr createWlanInterfacesInfoLowLevel();		
		
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void deleteWlanInterfacesInfoLowLevel(IntPtr handleWlanInterfacesInfo);
		
        /// <summary>
        /// Snapshot of the networks visible to the interface with the given GUID; released with
        /// deleteWlanAvailableNetworksInfoLowLevel.
        /// </summary>
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe IntPtr createWlanAvailableNetworksInfoLowLevel(ref Guid interfaceGUID, int index);
		
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void deleteWlanAvailableNetworksInfoLowLevel(IntPtr handleWlanAvailableNetworksInfo);
        
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int countOfWlanInterfacesInfoLowLevel(IntPtr handleWlanInterfacesInfo);
 
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int countOfWlanAvailableNetworksInfoLowLevel(IntPtr handleWlanAvailableNetworksInfo);
		
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe Guid getGUIDLowLevel(IntPtr handleWlanInterfacesInfo, int index);
 
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int getRadioStateLowLevel(IntPtr handleWlanInterfacesInfoo, int index);

		[DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe int isWlanInterfaceAvailableLowLevel(IntPtr handleWlanInterfacesInfoo, int index);		
		
        /// <summary>
        /// Writes the current SSID as ANSI text into the caller's buffer, limited to the given
        /// size.
        /// </summary>
        [DllImport("IEULiteSDKBase.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern unsafe int 
				   getCurrentSSIDLowLevel(IntPtr handleWlanInterfacesInfo, int index, [Out] [MarshalAs(UnmanagedType.LPStr)] StringBuilder stringBuilder, int size);
		
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe IntPtr getCurrentProfileNameLowLevel(IntPtr handleWlanInterfacesInfo, int index);
		
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int getCurrentSignalLevelLowLevel(IntPtr handleWlanInterfacesInfo, int index);

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int isConnectedStateLowLevel(IntPtr handleWlanInterfacesInfo, int index);
		
        [DllImport("IEULiteSDKBase.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern unsafe int 
		           getSSIDLowLevel(IntPtr handleWlanAvailableNetworksInfo, int index, [Out] [MarshalAs(UnmanagedType.LPStr)] StringBuilder stringBuilder, int size);
        
        /// <summary>
        /// Returns an ANSI string pointer that the caller only reads with PtrToStringAnsi and does
        /// not free.
        /// </summary>
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe sbyte* getBssTypeLowLevel(IntPtr handleWlanAvailableNetworksInfo, int index);
        
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int getRSSILowLevel(IntPtr handleWlanAvailableNetworksInfo, int index);
        
        [DllImport("IEULiteSDKBase.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int isSecurityEnabledLowLevel(IntPtr handleWlanAvailableNetworksInfo, int index);
        
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int hasProfileLowLevel(IntPtr handleWlanAvailableNetworksInfo, int index);
        
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe IntPtr getProfileNameLowLevel(IntPtr handleWlanAvailableNetworksInfo, int index);
       
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int isConnectableLowLevel(IntPtr handleWlanAvailableNetworksInfo, int index);
        
        /// <summary>
        /// Nonzero return means the connect request succeeded; profile and isStatic are passed as 0
        /// or 1.
        /// </summary>
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int wlanConnectLowLevel(ref Guid guid, [MarshalAs(UnmanagedType.LPWStr)] string ssid, [MarshalAs(UnmanagedType.LPWStr)]  string password, int profile, [MarshalAs(UnmanagedType.LPWStr)] string profileName, int isStatic);
        
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int wlanDisconnectLowLevel(ref Guid guid);
        
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int recoverNetworkLowLevel(ref Guid guid, [MarshalAs(UnmanagedType.LPWStr)] string ssid, [MarshalAs(UnmanagedType.LPWStr)] string profileName);
        
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int powerOffLowLevel(ref Guid guid);
        
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int powerOnLowLevel(ref Guid guid);
		
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int deleteProfileLowLevel(ref Guid guid, [MarshalAs(UnmanagedType.LPWStr)] string profileName);
		
        /// <summary>
        /// Returns the name of an SSID classification that callers compare with the EC_SSID_TYPE_*
        /// strings.
        /// </summary>
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe sbyte* checkSSIDLowLevel([MarshalAs(UnmanagedType.LPStr)] string nic);
		
        /// <summary>
        /// Nonzero when the PIN fits the given static SSID.
        /// </summary>
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int isMatchPINOfStaticSSIDLowLevel([MarshalAs(UnmanagedType.LPStr)] string ssid, int pinCode);
		
        /// <summary>
        /// Writes a key derived from SSID and PIN into the buffer; nonzero return means a key was
        /// produced.
        /// </summary>
        [DllImport("IEULiteSDKBase.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int createSecurityKeyForDynamicPINLowLevel([Out] [MarshalAs(UnmanagedType.LPStr)] StringBuilder stringBuilder, int size, [MarshalAs(UnmanagedType.LPStr)] string ssid, int pinCode);

        /// <summary>
        /// Returns a bitmap handle, or zero when no image was made.
        /// </summary>
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr connectedWiFiQRLowLevel(int size, [MarshalAs(UnmanagedType.LPStr)] string ssid, uint pinCode);
        
        /// <summary>
        /// Refreshed by every updateWlanInterface call and passed by ref to every native connect,
        /// disconnect, power and profile call.
        /// </summary>
        private Guid _interfaceGUID;

        /// <summary>
        /// Static lists rebuilt by each updateNetworkList call and read by the network-building
        /// methods.
        /// </summary>
        private static List<AvailableNetwork> listInfra;	// list of SSIDs as Floating Network
		private static List<AvailableNetwork> listAdhoc;	// list of SSIDs as Ad-hoc Network.
		
		private bool _available;						// This WiFi Module is exist.
		private bool _enabled;							// This WiFi interface is setting.
		private bool _powerSupplied = true;				// This WiFi power is "On".
		private string _currentSSID;						// current SSID of using network
		private string _currentProfileName;				// current SSID profileName of using network
		private bool _connectedState;					// connected state of using network
		private int _currentSignalLevel;					// signal level of using network

		/// <summary>
		/// Single instance handed out by sharedEasyConnection.
		/// </summary>
		private  static IEU_EasyConnection instance = null;
		private static IEU_EasyConnectionDelegate easyConnectionDelegate = null;
		private static bool _easyCon = false;
		/// <summary>
		/// _cancel is set by cancelToChangeNetwork and consumed by isCanceledToChangeNetwork, which
		/// folds it into _canceled; only changeNetworkWithPIN and reconnectNetwork reset both.
		/// </summary>
		private static bool _cancel = false;
		private static bool _canceled = false;		// a cancel was taken since the change started
		/// <summary>
		/// Network in use before the first change, recorded once while empty and cleared by
		/// recoverNetworkWithThread.
		/// </summary>
		private static string _ssidOrg = null;
		private static string _profileNameOrg = null;
		/// <summary>
		/// Last network and PIN that connected successfully, reused by reconnectNetwork and
		/// forgotten by cancelToReconnectNetwork.
		/// </summary>
		private static string pinCodePrev = null;
		private static IEU_WirelessNetwork wirelessNetworkPrev = null;
		private static string _errorStatus = null;
		/// <summary>
		/// Hand-off slot between setPassword on the caller's thread and the polling loop in
		/// requestPasswordWithSSID, read and written under lockObject.
		/// </summary>
		private static string _password = null;
		private static object lockObject = new object();

		/// <summary>
		/// Typed delegates so the delegate's methods can be passed to beginInvoke with matching
		/// arguments.
		/// </summary>
		private delegate void DelegateCall();
		private delegate void DelegateCallWithErrorStatus(string errorCode);
		private delegate void DelegateCallWithSSID(string ssid);
		private delegate void DelegateCallWithStatus(bool status);

		/// <summary>
		/// Private so the instance is only obtained through sharedEasyConnection.
		/// </summary>
		IEU_EasyConnection()
		{
		}
		
		/// <summary>
		/// Creates the instance on the first call and returns the same one afterwards.
		/// </summary>
		public static IEU_EasyConnection sharedEasyConnection()
		{
			if (instance != null) {
				return instance;
			}
			return instance = new IEU_EasyConnection();
		}

        /// <summary>
        /// Refreshes interface state and creates the empty network lists; returns true in every
        /// case.
        /// </summary>
        public bool startup()
        {
            init();
            return true;
        }
		
		/// <summary>
		/// get information of WiFi interface from Operating System
		/// </summary>
        private unsafe void updateWlanInterface()
		{
			// Serialises use of the native handle and the field writes, so a property getter and a
			// worker thread never interleave their reads.
			lock (lockObject) {
				IntPtr handleWlanInterfacesInfo ;
				// A zero handle only clears _available; the other fields keep the values from the
				// last successful read.
				if( (handleWlanInterfacesInfo = createWlanInterfacesInfoLowLevel() )!= IntPtr.Zero){
					int count = countOfWlanInterfacesInfoLowLevel(handleWlanInterfacesInfo);	// number of WiFi interfaces
					// True only when the native layer reports at least one interface.
					_enabled = count>0 ? true:false;			// There is one at least

					if( getRadioStateLowLevel(handleWlanInterfacesInfo, 0) != 0 && count >= 0){	// WiFI interface is "On"
						_available = true;
					}else{
						_available = false;
					}
					// Radio state 0 means off; any other value means powered.
					_powerSupplied = (getRadioStateLowLevel(handleWlanInterfacesInfo, 0)== 0 ? false:true);
					StringBuilder ssidBuilder = new StringBuilder(EasyConnection_SSID_MAX_LENGTH);
					getCurrentSSIDLowLevel(handleWlanInterfacesInfo, 0, ssidBuilder, EasyConnection_SSID_MAX_LENGTH);
					_currentSSID = ssidBuilder.ToString();
					// The profile name comes back as a UTF-16 pointer, unlike the ANSI SSID above.
					_currentProfileName = Marshal.PtrToStringUni(getCurrentProfileNameLowLevel(handleWlanInterfacesInfo, 0));
					_interfaceGUID = getGUIDLowLevel(handleWlanInterfacesInfo, 0);
					// This replaces the value set from the radio state above, so availability ends
					// up resting on the native availability flag and the GUID check that follows.
					_available = (isWlanInterfaceAvailableLowLevel(handleWlanInterfacesInfo, 0)==0?false:true);
					// An empty GUID marks the interface unusable even when the native layer
					// reports it available.
					if(Guid.Empty == _interfaceGUID){	// invalid Interface GUID
						_available = false;
					}
					_connectedState = (isConnectedStateLowLevel(handleWlanInterfacesInfo, 0)==0?false:true);
					_currentSignalLevel = getCurrentSignalLevelLowLevel(handleWlanInterfacesInfo, 0);
					
					deleteWlanInterfacesInfoLowLevel(handleWlanInterfacesInfo);
				}else{
					_available = false;
				}
			}
        }
		
		/// <summary>
		/// update WiFi interface and 2 lists of Networks
		/// </summary>
		private void init()
		{
			updateWlanInterface();
			
			// Every method that reads or clears these lists depends on them existing, which is why
			// startup must come first.
			listInfra = new List<AvailableNetwork>(0);
			listAdhoc = new List<AvailableNetwork>(0);
		}
		
        /// <summary>
        /// Empties the lists and drops the delegate, after which each notification is skipped by
        /// its null check; returns true in every case.
        /// </summary>
        public bool cleanup()
        {
			listInfra.Clear();
			listAdhoc.Clear();
			
			easyConnectionDelegate = null;
			
			return true;
        }
		
		/// <summary>
		/// request candidates from WLAN(Operating System)
		/// </summary>
		/// <returns>
		/// true
		/// </returns>
		private unsafe bool updateNetworkList()
		{
			lock (lockObject) {
				IntPtr handleWlanAvailableNetworksInfo;

				// Cleared before the query, so if the native call fails both lists stay empty.
				listInfra.Clear();	// reset lists of Networks
				listAdhoc.Clear();
				if ((handleWlanAvailableNetworksInfo = createWlanAvailableNetworksInfoLowLevel(ref _interfaceGUID, 0)) != IntPtr.Zero) {
					int count = countOfWlanAvailableNetworksInfoLowLevel(handleWlanAvailableNetworksInfo);	// number of Networks which OS found

					for (int i = 0; i < count; i++) {									// loop for all found Networks
						StringBuilder ssidBuilder = new StringBuilder(EasyConnection_SSID_MAX_LENGTH);
						getSSIDLowLevel(handleWlanAvailableNetworksInfo, i, ssidBuilder, EasyConnection_SSID_MAX_LENGTH);
						string ssid = ssidBuilder.ToString();
                        string bss = Marshal.PtrToStringAnsi((IntPtr)getBssTypeLowLevel(handleWlanAvailableNetworksInfo, i));
                        
                        int rssi = getRSSILowLevel(handleWlanAvailableNetworksInfo, i);
						bool security = (isSecurityEnabledLowLevel(handleWlanAvailableNetworksInfo, i) == 0 ? false : true);
						bool profile = (hasProfileLowLevel(handleWlanAvailableNetworksInfo, i) == 0 ? false : true);
						string profileName = Marshal.PtrToStringUni(getProfileNameLowLevel(handleWlanAvailableNetworksInfo, i));

						AvailableNetwork network = new AvailableNetwork(ssid, rssi, security, profile, profileName);
						// Infrastructure entries are added without a duplicate check, so one SSID
						// seen through several access points can appear more than once in
						// listInfra.
						switch (bss) {	// Select WLAN(operating System)-SSID's type
						case BSS_TYPE_INFRA:	// Infrastrincture Mode, Available-SSID as Floating Network
							listInfra.Add(network);
							break;
						case BSS_TYPE_ADHOC:	// Ad-hoc Mode, Available-SSID as Extend Network(NetWare)
							int j;
							// Ad hoc entries are deduplicated by SSID; the first one seen is kept
							// and later ones are dropped.
							for (j = 0; j < listAdhoc.Count; j++) {		// loop for existing SSIDs in the list of Available-SSIDs
								if (ssid.Equals(listAdhoc[j].ssid)) {		// duplicated? -> don't add
									break;
								}
							}
							if (j == listAdhoc.Count) {				// match no SSIDs -> Add new
								listAdhoc.Add(network);
							}
							break;
						default:
							break;
						}
					}					
					deleteWlanAvailableNetworksInfoLowLevel(handleWlanAvailableNetworksInfo);
				}
			}
			return true;
		}
		
		/// <summary>
		/// Every getter below calls updateWlanInterface first, so each read makes fresh native
		/// calls under the lock rather than returning a cached value.
		/// </summary>
		public bool available {
			get {
				updateWlanInterface();
				return _available; // Uses WiFi model?
			}
		}
		
		public bool enabled {
			get {
				updateWlanInterface();
				return _enabled; // The WiFi is valid?
			}
		}
		public bool powerSupplied {
			get {
				updateWlanInterface();
				return _powerSupplied; // The power of WiFi is available?
			}
		}
		public string currentSSID {
			get {
				updateWlanInterface();
				return _currentSSID; // The SSID of this WiFi is available?
			}
		}
		private string currentProfileName {
			get {
				updateWlanInterface();
				return _currentProfileName; 	// The ProfileName of this WiFi is available?
			}
		}

		/// <summary>
		/// Refreshes the interface state but returns the saved original SSID, not the current one.
		/// </summary>
		private string originalSSID()
		{
			updateWlanInterface();
			return _ssidOrg;
		}
		private string errorStatus()
		{
			return _errorStatus;
		}
		/// <summary>
		/// Refreshes the GUID first so the power call targets the current interface; a nonzero
		/// native result maps to true.
		/// </summary>
		public bool powerOn()
		{
			updateWlanInterface();
			return (powerOnLowLevel(ref _interfaceGUID) == 0 ? false : true); // turn power "On"
		}
		
		public bool powerOff()
		{
			updateWlanInterface();
			return (powerOffLowLevel(ref _interfaceGUID) == 0 ? false : true);	// turn power "off"
		}
		private bool connectedState {
			get {
				updateWlanInterface();
				return _connectedState;
			}
		}
		public int currentSignalLevel {
			get {
				updateWlanInterface();
				return _currentSignalLevel;
			}
		}
		/// <summary>
		/// Builds a QR image from the SSID and PIN of the first connected projector. Returns null
		/// when there is no projector, when either value is empty, or when the native call gives no
		/// handle. A PIN that is not a number makes uint.Parse throw.
		/// </summary>
		public Bitmap connectedWiFiQR(int size)
		{
			Bitmap bits = null;
			IEU_Device[] projectors = IEU_ITS.sharedITS().connectedProjectors;
			if (projectors.Length > 0) {
				IEU_ConnectonInfo cinfo = projectors[0].connectionInfo;
				if (!string.IsNullOrEmpty(cinfo.ssid) && !string.IsNullOrEmpty(cinfo.pinCode)) {
					IntPtr qrBmp = connectedWiFiQRLowLevel(size, cinfo.ssid, uint.Parse(cinfo.pinCode));
					if (qrBmp != IntPtr.Zero) {
						bits = System.Drawing.Image.FromHbitmap(qrBmp);
						DeleteObject(qrBmp);
					}
				}
			}
			return bits;
		}
		
		/// <summary>
		/// Classifies the SSID natively and builds a wireless network with two flags: both dynamic
		/// types give (true, false), static gives (true, true), and any other type gives (false,
		/// false). A null SSID yields null, which every caller skips.
		/// </summary>
		private unsafe IEU_WirelessNetwork wirelessNetworkWithAvailableNetwork(AvailableNetwork availablenetwork)
		{
			IEU_WirelessNetwork wirelessNetwork = null;
			if(availablenetwork.ssid != null){
				string ssidType = Marshal.PtrToStringAnsi((IntPtr)checkSSIDLowLevel(availablenetwork.ssid));
				if (ssidType.Equals("EC_SSID_TYPE_DYNAMIC_SIMPLE")){
					wirelessNetwork = IEU_WirelessNetwork.IEU_WirelessNetworkWithAvailableNetwork(availablenetwork, true, false);
				}
				else if (ssidType.Equals("EC_SSID_TYPE_DYNAMIC_ONETIME")){
					wirelessNetwork = IEU_WirelessNetwork.IEU_WirelessNetworkWithAvailableNetwork(availablenetwork, true, false);
				}
				else if (ssidType.Equals("EC_SSID_TYPE_STATIC")){
					wirelessNetwork = IEU_WirelessNetwork.IEU_WirelessNetworkWithAvailableNetwork(availablenetwork, true, true);
				}else{
					wirelessNetwork = IEU_WirelessNetwork.IEU_WirelessNetworkWithAvailableNetwork(availablenetwork, false, false);
				}
			}
			return wirelessNetwork;
		}
		/// <summary>
		/// Infrastructure entries first, then ad hoc, taken from the last scan; no new scan is made
		/// here.
		/// </summary>
		private IEU_WirelessNetwork[]  allNetworks()
		{
			List<IEU_WirelessNetwork> networks = infraNetworks().ToList();
			networks.AddRange(adhocNetworks().ToList());
			return networks.ToArray();
		}
		private IEU_WirelessNetwork[] adhocNetworks()
		{
			List<IEU_WirelessNetwork> networks = new List<IEU_WirelessNetwork>(0);
			foreach(AvailableNetwork availablenetwork in listAdhoc){
				IEU_WirelessNetwork wirelessNetwork = wirelessNetworkWithAvailableNetwork(availablenetwork);
				if(wirelessNetwork != null){
					networks.Add(wirelessNetwork);
				}
			}
			return networks.ToArray();
		}
		private IEU_WirelessNetwork[] infraNetworks()
		{
			List<IEU_WirelessNetwork> networks = new List<IEU_WirelessNetwork>(0);
			foreach(AvailableNetwork availablenetwork in listInfra){
				IEU_WirelessNetwork wirelessNetwork = wirelessNetworkWithAvailableNetwork(availablenetwork);
				if(wirelessNetwork != null){
					networks.Add(wirelessNetwork);
				}
			}
			return networks.ToArray();
		}
		/// <summary>
		/// Only the infrastructure list is used. Entries whose isEasyCon is true are kept and put
		/// in the order sortNetworks gives, which is the order the change thread tries them.
		/// </summary>
		private IEU_WirelessNetwork[]  easyConNetworks()
		{
			List<IEU_WirelessNetwork> networks = new List<IEU_WirelessNetwork>();
			foreach(AvailableNetwork availablenetwork in listInfra){
				IEU_WirelessNetwork wirelessNetwork = wirelessNetworkWithAvailableNetwork(availablenetwork);
				if(wirelessNetwork != null){
					if(wirelessNetwork.isEasyCon){
						networks.Add(wirelessNetwork);
					}
				}
			}
			return IEU_WirelessNetwork.sortNetworks(networks.ToArray());
		}
		/// <summary>
		/// Matches the refreshed current SSID against the last scanned networks. The loop does not
		/// stop early, so with duplicate SSIDs the last match wins. The result is null when nothing
		/// matches, including when no scan has run since startup.
		/// </summary>
		public IEU_WirelessNetwork connectedWirelessNetwork {
			get {
				IEU_WirelessNetwork wirelessNetwork = null;
				IEU_WirelessNetwork[] wirelessNetworks = this.allNetworks();
				string ssid = currentSSID;
				foreach(IEU_WirelessNetwork wirelessNetwork2 in wirelessNetworks){
					if(ssid.Equals(wirelessNetwork2.ssid)){
						wirelessNetwork = wirelessNetwork2;
					}
				}
				return wirelessNetwork;
			}
		}
		/// <summary>
		/// Failures are only queued when a delegate is set; otherwise they are dropped without
		/// notice.
		/// </summary>
		private void NotifyFailToChangeWithErrorStatus(string errorStatus)
		{
			if (easyConnectionDelegate != null )
			{
				DelegateCallWithErrorStatus delegateCall = easyConnectionDelegate.didFailToChangeNetwork;
				IEULiteSDK.sharedSDK().beginInvoke(delegateCall, errorStatus);
			}
		}
		/// <summary>
		/// The SSID that could not be restored is what the delegate receives as its argument.
		/// </summary>
		private void NotifyFailToRecoverWithErrorStatus(string ssid)
		{
			if (easyConnectionDelegate != null )
			{
				DelegateCallWithErrorStatus delegateCall = easyConnectionDelegate.didFailToRecoverNetwork;
				IEULiteSDK.sharedSDK().beginInvoke(delegateCall, ssid);
			}
		}
		/// <summary>
		/// Returns true once the current SSID equals the target, or, when the target is empty, as
		/// soon as any SSID is present. With 5000 ms this checks at most 26 times, about 5 seconds
		/// in all. A consumed cancel or running out of time returns false.
		/// </summary>
		private bool waitChangingSSIDWithTimeout(string ssid, int timeout)
		{
			for(; timeout >= 0; timeout -= EasyConnection_CHECK_SSID_INTERVAL){
				if(isCanceledToChangeNetwork()){
					break;	// Doing calcel operation for connecting wireless network
				}
				string currentSsid = currentSSID;
				if(!string.IsNullOrEmpty(ssid) && !string.IsNullOrEmpty(currentSsid) && ssid.Equals(currentSsid)){
					return true;
				}
				else if(string.IsNullOrEmpty(ssid) && !string.IsNullOrEmpty(currentSsid))	// No ssid to wait for: any SSID
				{
					return true;
				}
				Thread.Sleep(EasyConnection_CHECK_SSID_INTERVAL);
			}
			return false;
		}
		/// <summary>
		/// Succeeds when an up Wi-Fi adapter whose Id parses as a GUID equal to _interfaceGUID has
		/// an IPv4 address and at least one DHCP server. Adapters whose Id is not a GUID throw
		/// FormatException and are skipped.
		/// </summary>
		private bool waitAssignIpAddressWithTimeout(int timeout)
		{
			for(; timeout >= 0; timeout -= EasyConnection_CHECK_IPADDRESS_INTERVAL){
				if(isCanceledToChangeNetwork()){
					break;	// Doing calcel operation for connecting wireless network
				}
				if(NetworkInterface.GetAllNetworkInterfaces().Length > 0){
					foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces()) {
						if(adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 && adapter.OperationalStatus == OperationalStatus.Up){
							foreach (UnicastIPAddressInformation ip in adapter.GetIPProperties().UnicastAddresses){
								if (ip.Address.AddressFamily == AddressFamily.InterNetwork && (adapter.GetIPProperties().DhcpServerAddresses.Count > 0)){
									try{
										Guid guid = new Guid(adapter.Id);
										if(guid.Equals(_interfaceGUID)){	// get an IP address using DHCP server
											return true;
										}
									}catch (FormatException){
										// Not success conversion
									}
								}
							}
						}
					}
				}
				Thread.Sleep(EasyConnection_CHECK_IPADDRESS_INTERVAL);
			}
			return false;
		}
		/// <summary>
		/// Reads and clears _cancel under the lock and ORs it into _canceled. One
		/// cancelToChangeNetwork call therefore makes exactly one check return true and fires
		/// didCancelToChangeNetwork once, passing _easyCon. Later checks return false, which is why
		/// the change loops also test _canceled.
		/// </summary>
		private bool isCanceledToChangeNetwork()
		{
			bool cancel;
			lock (lockObject) {
				cancel = _cancel;
				_cancel = false;
				_canceled |= cancel;
			}
			if (cancel && easyConnectionDelegate != null)
			{
				DelegateCallWithStatus delegateCall = easyConnectionDelegate.didCancelToChangeNetwork;
				IEULiteSDK.sharedSDK().beginInvoke(delegateCall, _easyCon);
			}
			return cancel;
		}
		/// <summary>
		/// A null password asks the native layer to connect without one; profile and static flags
		/// go across as 0 or 1.
		/// </summary>
		private bool joinInfraNetwork(AvailableNetwork availablenetwork, string password, bool isStatic)
		{
			int profile = availablenetwork.profile ? 1 : 0;
			int 		isstatic = isStatic ? 1 : 0;
			return (wlanConnectLowLevel( ref _interfaceGUID,  availablenetwork.ssid, password, profile, availablenetwork.profileName, isstatic) == 0 ? false : true);
		}
		/// <summary>
		/// Clears any earlier password, asks the delegate for one, then polls every second until
		/// setPassword supplies one or a cancel arrives. With no delegate it returns null at once,
		/// which callers treat like a cancel.
		/// </summary>
		private string requestPasswordWithSSID(string ssid)
		{
			string password = null;
			_password = null;
			if (easyConnectionDelegate != null) {
				DelegateCallWithSSID delegateCall = easyConnectionDelegate.requestToEnterPassword;
				IEULiteSDK.sharedSDK().beginInvoke(delegateCall, ssid);
				
				while(true){
					Thread.Sleep(EasyConnection_CHECK_PASSWORD_INTERVAL);
					if (isCanceledToChangeNetwork()) {	// Did you try to stop during input password?
						return null;
					}
					lock (lockObject) {
						if (_password != null) {	// The password is given from Application UI
							password = _password;
							break;
						}
					}
				}
			}
			return password;
		}
		/// <summary>
		/// For a secured network it first tries the saved profile without a password. If that fails
		/// and isCheckPassword is set, the profile is deleted and the user is asked for a password,
		/// repeating until a connect succeeds or a cancel arrives. With isCheckPassword false, only
		/// the profile attempt is made. Open networks connect directly. After a connect, the result
		/// is true only if the SSID changes and a DHCP address arrives in time.
		/// </summary>
		private bool changeNetworkWithStaticPIN(IEU_WirelessNetwork wirelessNetwork, string pinCode, bool isCheckPassword)
		{
			AvailableNetwork availableNetwork = wirelessNetwork.network;
			bool connected = false;
			if (wirelessNetwork.isSecurity()) {
				while(true){
					if(wirelessNetwork.network.profile){
						connected = joinInfraNetwork(availableNetwork, null, true);
						// With password checking off, one profile attempt is all that is made,
						// whatever its result.
						if(connected || !isCheckPassword){	// succeed in connecting
							break;
						}
						deleteProfileLowLevel(ref _interfaceGUID, wirelessNetwork.network.profileName);
					}
					if(isCheckPassword){
						if ((_password = requestPasswordWithSSID(wirelessNetwork.ssid)) == null) {	// cancel succeed
							break;
						}
						connected = joinInfraNetwork(availableNetwork, _password, true);
						if(connected){	// succeed in connecting
							break;
						}
						// A failed password attempt removes the profile named after the SSID
						// before the loop prompts again.
						deleteProfileLowLevel(ref _interfaceGUID, wirelessNetwork.network.ssid);
					}else{
						break;
					}
				}
			}else{
				connected = joinInfraNetwork(availableNetwork, null, true);
			}

			// Set before the outcome is checked, so a later recoverNetwork takes the restore path
			// after any attempt that reached this point.
			_easyCon = true;
			if (connected) {
				if (waitChangingSSIDWithTimeout(wirelessNetwork.ssid, EasyConnection_CHECK_SSID_TIMEOUT)) {	// changed SSID!
					if (!waitAssignIpAddressWithTimeout(EasyConnection_CHECK_IPADDRESS_TIMEOUT)) {			// timeout getting IP address
						connected = false;	// timeout!
					}
				} else {
					connected = false;	// timeout!
				}
			}
			return connected;
		}
		/// <summary>
		/// Derives the network key from the SSID and PIN. int.Parse throws for a PIN that is not a
		/// number. If no key can be derived, it returns false without connecting. Cancels are
		/// checked just before and just after the connect call. Success also requires the SSID
		/// change and a DHCP address within their timeouts.
		/// </summary>
		private bool changeNetworkWithDynamicPIN( IEU_WirelessNetwork wirelessNetwork, string pinCode)
		{
			bool connected = false;
			
			StringBuilder keyBuilder = new StringBuilder(EasyConnection_SSID_MAX_LENGTH);
			if (createSecurityKeyForDynamicPINLowLevel(keyBuilder, EasyConnection_SSID_MAX_LENGTH, wirelessNetwork.ssid, int.Parse(pinCode)) != 0) {
				string key = keyBuilder.ToString();
				if (isCanceledToChangeNetwork()) {
					return false;
				}
				connected = joinInfraNetwork(wirelessNetwork.network, key, false);
				_easyCon = true;
				if (isCanceledToChangeNetwork()) {
					return false;
				}
				if (connected) {
					if (waitChangingSSIDWithTimeout(wirelessNetwork.ssid, EasyConnection_CHECK_SSID_TIMEOUT)) {
						if (!waitAssignIpAddressWithTimeout(EasyConnection_CHECK_IPADDRESS_TIMEOUT)) {
							connected = false;	// timeout!
						}
					} else {
						connected = false;	// timeout!
					}
				}
			}
			return connected;
		}
		/// <summary>
		/// Worker body for changeNetworkWithPIN. It returns true in every case; success, failure
		/// and cancel are reported only through the delegate. Order: announce, check for a cancel,
		/// record the original network, check power and DHCP, scan, try static-PIN networks, try
		/// dynamic-PIN networks, then delete the profiles of failed attempts.
		/// </summary>
		private bool changeNetworkWithThread(string pinCode)
		{
			DelegateCall delegateCall;
			List<IEU_WirelessNetwork> profiles = new List<IEU_WirelessNetwork>();
			if (easyConnectionDelegate != null) {
				delegateCall = easyConnectionDelegate.willChangeNetwork;
				IEULiteSDK.sharedSDK().beginInvoke(delegateCall);
			}
			if (isCanceledToChangeNetwork()) {
				return true;
			}
			lock (lockObject) {
				// Uses the fields from the last updateWlanInterface call without refreshing. They
				// are only recorded while _ssidOrg is empty, so repeated changes keep the very
				// first network for recovery.
				string ssid = _currentSSID;		// Current SSID of using WiFi interface
				string profileName = _currentProfileName;			// Current profileName of using WiFi interface
				if(string.IsNullOrEmpty(_ssidOrg) && !string.IsNullOrEmpty(ssid)){
					_ssidOrg = string.Copy(ssid);
					_profileNameOrg = string.Copy(profileName);
				}
			}
			if (powerSupplied) {
				
				// DHCP is required because success is judged by waiting for a DHCP-assigned
				// address.
				if(!isDHCPSetting){
					NotifyFailToChangeWithErrorStatus("EASY_CONNECTION_E_NOT_DHCP_SETTINGS");
					return true;
				}
				updateNetworkList();
				IEU_WirelessNetwork[]  networks = easyConNetworks();
				if (isCanceledToChangeNetwork()) {
					return true;
				}
				if (networks.Count() > 0) {
					// The static pass runs first. The first static network whose SSID matches the
					// PIN ends the method whether or not the connection succeeds, so dynamic
					// networks are not tried after it.
					for(int i = 0; i < networks.Count(); i++){			// scan all EasyCon-SSIDs using static PIN
						IEU_WirelessNetwork wirelessNetwork = networks[i];
						if (wirelessNetwork.isStaticPIN){
							if (isMatchPINOfStaticSSIDLowLevel(wirelessNetwork.ssid, int.Parse(pinCode)) != 0) { // scan static PIN
								if (changeNetworkWithStaticPIN(wirelessNetwork, pinCode, true)) { // try to connect this SSID.
									if (easyConnectionDelegate != null) {
										delegateCall = easyConnectionDelegate.didChangeNetwork;
										IEULiteSDK.sharedSDK().beginInvoke(delegateCall);
									}
									lock (lockObject) {
										// Records the network and PIN for reconnectNetwork; if the
										// interface now reports a profile name, the network is
										// marked as owning that profile so a reconnect uses it.
										wirelessNetworkPrev = wirelessNetwork;
										string profileName = currentProfileName;
										if(!string.IsNullOrEmpty(profileName)){	// make new profile
											wirelessNetworkPrev.network.profile = true;
											wirelessNetworkPrev.network.profileName = profileName;
										}
										pinCodePrev = pinCode;
									}
								}else{
									// On failure the profile is deleted by its name if the network
									// had one, otherwise by SSID.
									if(wirelessNetwork.network.profile){
										deleteProfileLowLevel(ref _interfaceGUID, wirelessNetwork.network.profileName);
									}else{
										deleteProfileLowLevel(ref _interfaceGUID, wirelessNetwork.network.ssid);
									}
								}
								return true;
							}
						}
					}
					// Tries each dynamic network in sorted order until one connects, and skips the
					// rest once a cancel has been seen.
					for(int i = 0; i < networks.Count(); i++){			// scan all EasyCon-SSIDs using dynamic PIN
						IEU_WirelessNetwork wirelessNetwork = networks[i];
						if (!wirelessNetwork.isStaticPIN && !_canceled){
							if (changeNetworkWithDynamicPIN(wirelessNetwork, pinCode)) { // try to connect this SSID.
								// After a success, profiles left by earlier failed attempts in
								// this pass are deleted by SSID.
								if(profiles.Count > 0){
									foreach (IEU_WirelessNetwork wirelessNetwork2 in profiles){			// delete profiles of tried networks
										deleteProfileLowLevel(ref _interfaceGUID,wirelessNetwork2.network.ssid);
									}
								}
								if (easyConnectionDelegate != null) {
									delegateCall = easyConnectionDelegate.didChangeNetwork;
									IEULiteSDK.sharedSDK().beginInvoke(delegateCall);
								}
								lock (lockObject) {
									wirelessNetworkPrev = wirelessNetwork;
									string profileName = currentProfileName;
									if(!string.IsNullOrEmpty(profileName)){	// make new profile
										wirelessNetworkPrev.network.profile = true;
										wirelessNetworkPrev.network.profileName = profileName;
									}
									pinCodePrev = pinCode;
								}
								
								return true;
							}
							// Each network tried in this pass is remembered so its profile can be
							// deleted at the end.
							if(wirelessNetwork.network.profile){
								if(!wirelessNetwork.isStaticPIN){
									profiles.Add(wirelessNetwork);
								}
							}else{
								profiles.Add(wirelessNetwork);
							}
						}
					}
					// not connect yet.
					if(!_cancel && !_canceled){
						// Not reported when a cancel is pending or was already seen, since that
						// case has its own notification.
						NotifyFailToChangeWithErrorStatus("EASY_CONNECTION_E_NOT_MATCH_PINCODE");
					}
				}else{
					NotifyFailToChangeWithErrorStatus("EASY_CONNECTION_E_NOT_FOUND_SSID");
				}
			}else{
				NotifyFailToChangeWithErrorStatus("EASY_CONNECTION_E_WIFI_SWITCH");
			}

			// Deletes by profile name when the scan reported a saved profile, otherwise by SSID;
			// this includes profiles that existed before the attempt.
			if(profiles.Count > 0){
				foreach (IEU_WirelessNetwork wirelessNetwork in profiles){			// delete profiles of tried networks
					if(wirelessNetwork.network.profile){
							deleteProfileLowLevel(ref _interfaceGUID, wirelessNetwork.network.profileName);
					}else{
						deleteProfileLowLevel(ref _interfaceGUID, wirelessNetwork.network.ssid);
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Stored statically, so it applies to every caller of the shared instance.
		/// </summary>
		public void setDelegate(IEU_EasyConnectionDelegate easyConnectionDelegate)
		{
			IEU_EasyConnection.easyConnectionDelegate = easyConnectionDelegate;
		}
		/// <summary>
		/// Resets both cancel flags and the password, starts the worker thread and returns true at
		/// once. A PIN that is not a number throws on the worker thread when the int.Parse calls
		/// are reached.
		/// </summary>
		public bool changeNetworkWithPIN(string pinCode)
		{
			_cancel = _canceled = false;
			_password = null;
			Thread thread = new Thread(() => changeNetworkWithThread(pinCode));
			thread.Start();
			return true;
		}
		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			_cancel = true;
		}
		/// <summary>
		/// Only raises the flag; the worker notices it at its next cancel check.
		/// </summary>
		public bool cancelToChangeNetwork()
		{
			lock (lockObject) {
				_cancel = true;
			}
			return true;
		}
		/// <summary>
		/// If an original network was recorded: after an easy connection, the profile of a current
		/// dynamic-type SSID is deleted and the native layer is asked to return to the original
		/// profile. The thread then waits for the original SSID and reports didRecoverNetwork or
		/// didFailToRecoverNetwork, and the record is cleared. With nothing recorded it just
		/// reports success.
		/// </summary>
		private unsafe bool recoverNetworkWithThread()
		{
			lock (lockObject) {
				if (easyConnectionDelegate != null) {
					DelegateCall delegateCall = easyConnectionDelegate.willRecoverNetwork;
					IEULiteSDK.sharedSDK().beginInvoke(delegateCall);
				}
			}
			if(_ssidOrg != null){
				if(_easyCon){
					if(!string.IsNullOrEmpty(currentSSID)){
						string ssidType = Marshal.PtrToStringAnsi((IntPtr)checkSSIDLowLevel(currentSSID));
						if (ssidType.Equals("EC_SSID_TYPE_DYNAMIC_SIMPLE") || ssidType.Equals("EC_SSID_TYPE_DYNAMIC_ONETIME")){
							deleteProfileLowLevel(ref _interfaceGUID, currentSSID);
						}
					}
					if(!string.IsNullOrEmpty(_profileNameOrg)){
						recoverNetworkLowLevel(ref _interfaceGUID, _ssidOrg, _profileNameOrg);
					}
				}
				_easyCon = false;
				// This wait also consumes a pending cancel, in which case recovery is reported as
				// failed.
				if(waitChangingSSIDWithTimeout(_ssidOrg, EasyConnection_CHECK_SSID_TIMEOUT)){	// changed SSID!
					string ssid = currentSSID;
					if(!string.IsNullOrEmpty(ssid)&&ssid.Equals(_ssidOrg)){
						if (easyConnectionDelegate != null) {
							DelegateCall delegateCall = easyConnectionDelegate.didRecoverNetwork;
							IEULiteSDK.sharedSDK().beginInvoke(delegateCall);
						}
					}else {
						NotifyFailToRecoverWithErrorStatus(_ssidOrg);
					}
				}else {
					NotifyFailToRecoverWithErrorStatus(_ssidOrg);
				}
				_ssidOrg = null;
				_profileNameOrg = null;
			}else{
				_easyCon = false;
				if (easyConnectionDelegate != null) {
					DelegateCall delegateCall = easyConnectionDelegate.didRecoverNetwork;
					IEULiteSDK.sharedSDK().beginInvoke(delegateCall);
				}
			}
			return true;
		}
		/// <summary>
		/// True only when the Wi-Fi adapter matching _interfaceGUID has IPv4 properties with DHCP
		/// enabled; no matching adapter gives false.
		/// </summary>
		private bool isDHCPSetting{
			get{
				if(NetworkInterface.GetAllNetworkInterfaces().Length > 0){
					foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces()) {
						if(adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211){
							try{
								Guid guid = new Guid(adapter.Id);
								if(guid.Equals(_interfaceGUID)){			// found this OS's WiFi
									IPv4InterfaceProperties ip4Properties = adapter.GetIPProperties().GetIPv4Properties();
									if(ip4Properties != null){
										return (ip4Properties.IsDhcpEnabled);		// return IP setting of this OS
									}
								}
							}catch (FormatException){
							}
						}
					}
				}
				return false;
			}
		}
		/// <summary>
		/// Starts the recovery thread and returns true at once.
		/// </summary>
		public bool recoverNetwork()
		{
			Thread thread = new Thread(() => recoverNetworkWithThread());
			thread.Start();
			return true;
		}
		/// <summary>
		/// Passwords shorter than 8 characters are rejected and clear the slot, so the polling loop
		/// keeps waiting for another entry.
		/// </summary>
		public bool setPassword(string password)
		{
			lock (lockObject) {
				if(password.Length < 8){
					_password = null;
					return false;
				}
				_password = password;
				return true;
			}
		}
		/// <summary>
		/// True from the moment a change attempt reaches its connect step until a recovery runs.
		/// </summary>
		public bool isEasyConnection

		{
			get {
				return _easyCon; // Use known SSID?
			}
		}
		/// <summary>
		/// Copies exactly length bytes and decodes them as UTF-8, with no stop at a terminator.
		/// </summary>
		private unsafe string stringWithSByte(sbyte* sbyteString, int length)
		{
			byte[] bytes = new byte[length];
			Marshal.Copy((IntPtr)sbyteString, bytes, 0, length);
			return Encoding.UTF8.GetString(bytes);
		}

		/// <summary>
		/// Thin wrappers over the shared preferences store for boolean settings.
		/// </summary>
		private bool state(string key, bool defValue)
		{
			return IEU_Preferences.sharedPreferences().loadData(key, defValue);
		}
		private void setState(string key, bool value)
		{
			IEU_Preferences.sharedPreferences().saveData(key, value);
		}
		public bool isUsingEasyCon
		{
			get {
				return state(EASYCON_KEY_USE_EASYCON, defaultValueUseEasyCon);
			}
		}
		public void setUsingEasyCon(bool value)
		{
			setState(EASYCON_KEY_USE_EASYCON, value);
		}
		/// <summary>
		/// True only when both a previous network and its PIN are recorded.
		/// </summary>
		public bool isAvailableToReconnectNetwork
		{
			get {
				bool result = false;
				lock (lockObject) {
					if(wirelessNetworkPrev != null && pinCodePrev != null){
						result = true;
					}
				}
				return result;
			}
		}
		 /// <summary>
		 /// Reuses the recorded network without scanning; a null pinCode takes the recorded PIN. A
		 /// static network gets one profile-only attempt with no password prompt; a dynamic one has
		 /// its key derived again. After a failure, that network's profile is deleted. It returns
		 /// true in every case.
		 /// </summary>
		 private bool reconnectNetworkWithThread(string pinCode)
		{
			IEU_WirelessNetwork wirelessNetwork;
			lock (lockObject) {
				wirelessNetwork = wirelessNetworkPrev;
				if(pinCode == null){
					pinCode = pinCodePrev;
				}
			}
			if (easyConnectionDelegate != null) {
				DelegateCall delegateCall = easyConnectionDelegate.willChangeNetwork;
				IEULiteSDK.sharedSDK().beginInvoke(delegateCall);
			}

			if (isCanceledToChangeNetwork()) {
				return true;
			}

			if (powerSupplied && wirelessNetwork != null && pinCode != null ) {
				if (wirelessNetwork.isStaticPIN) {
					if (isMatchPINOfStaticSSIDLowLevel(wirelessNetwork.ssid, int.Parse(pinCode)) != 0) {
						if (changeNetworkWithStaticPIN(wirelessNetwork, pinCode, false)) {
							if (easyConnectionDelegate != null) {
								DelegateCall delegateCall = easyConnectionDelegate.didChangeNetwork;
								IEULiteSDK.sharedSDK().beginInvoke(delegateCall);
							}
						}else{
							if(!_cancel && !_canceled){
								NotifyFailToChangeWithErrorStatus("EASY_CONNECTION_E_NOT_FOUND_SSID");
							}
						}
						return true;
					}
					// Execution then continues to the check below, which can also report
					// EASY_CONNECTION_E_NOT_FOUND_SSID.
					NotifyFailToChangeWithErrorStatus("EASY_CONNECTION_E_NOT_MATCH_PINCODE");
				} else if (changeNetworkWithDynamicPIN(wirelessNetwork, pinCode)) {
					if (easyConnectionDelegate != null) {
						DelegateCall delegateCall = easyConnectionDelegate.didChangeNetwork;
						IEULiteSDK.sharedSDK().beginInvoke(delegateCall);
					}
					return true;
				}
				if(!_cancel && !_canceled){
					NotifyFailToChangeWithErrorStatus("EASY_CONNECTION_E_NOT_FOUND_SSID");
				}
			}else{
				NotifyFailToChangeWithErrorStatus("EASY_CONNECTION_E_WIFI_SWITCH");
			}
			// Nothing was recorded, so there is no profile to delete.
			if(wirelessNetwork == null){
				return true;
			}
			if(wirelessNetwork.network.profile){
				deleteProfileLowLevel(ref _interfaceGUID, wirelessNetwork.network.profileName);
			}else{
				deleteProfileLowLevel(ref _interfaceGUID, wirelessNetwork.network.ssid);
			}
			return true;
		}
		
		/// <summary>
		/// Returns false without starting a thread when nothing is recorded. Unlike
		/// changeNetworkWithPIN, it leaves _password as it is.
		/// </summary>
		public bool reconnectNetwork()
		{
			bool result = false;
			if(isAvailableToReconnectNetwork){
				_cancel = _canceled = false;
				Thread thread = new Thread(() => reconnectNetworkWithThread(null));
				thread.Start();
				result = true;
			}
			return result;
		}
		
		/// <summary>
		/// Forgets the recorded network and PIN; a reconnect thread already running is not stopped.
		/// </summary>
		public bool cancelToReconnectNetwork()
		{
			lock (lockObject) {
				wirelessNetworkPrev = null;
				pinCodePrev = null;
			}
			return true;
		}
	
	}
}
