using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace IEULite
{
    /// <summary>
    /// <para>IEU Wireless Network class.</para>
    /// <para>indicates the information of available network.</para>
    /// </summary>
    public class IEU_WirelessNetwork
    {


        /// <summary>
        /// EasyCon
        /// </summary>
        private bool _easyCon;
        /// <summary>
        /// StaticPIN
        /// </summary>
        private bool _staticPIN;
        /// <summary>
        /// ssid
        /// </summary>
        private string _ssid;
        /// <summary>
        /// Available Network
        /// </summary>
        private AvailableNetwork _availableNetwork;

        /// <summary>
        /// The NIC name is marshalled as a null-terminated ANSI string; the returned pointer needs
        /// an unsafe context to read.
        /// </summary>
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern char* checkSSIDLowLevel([MarshalAs(UnmanagedType.LPStr)] string nic);


        /// <summary>
        /// A null or empty SSID is stored as "", so the ssid property never returns null. A null
        /// wirelessNetwork throws here, on reading its ssid.
        /// </summary>
        private IEU_WirelessNetwork(AvailableNetwork wirelessNetwork, bool easyCon, bool staticPIN)
        {
            _availableNetwork = wirelessNetwork;
            if (string.IsNullOrEmpty(_availableNetwork.ssid)){
                _ssid = "";
            }
            else{
				_ssid = _availableNetwork.ssid;
            }
			_easyCon = easyCon;
			_staticPIN = staticPIN;
        }
		/// <summary>
		/// <para>IEU Wireless Network Constructor with AvailableNetwork.</para>
		/// <list type="IEU_WirelessNetwork">
		/// <item>
		///     <description>Constructor.</description>
		/// </item>
		/// </list>
		/// </summary>
		/// <param name="wirelessNetwork">instance of AvailableNetwork class.</param>
		/// <param name="easyCon">is EasyCon.</param>
		/// <param name="staticPIN">is StaticPIN.</param>
		/// <returns>Instance of IEU_WirelessNetwork.</returns>
		internal static IEU_WirelessNetwork IEU_WirelessNetworkWithAvailableNetwork(AvailableNetwork wirelessNetwork, bool easyCon, bool staticPIN)
        {
            return (new IEU_WirelessNetwork(wirelessNetwork, easyCon, staticPIN));
        }
        /// <summary>
        /// Same as the three-argument factory, with EasyCon and StaticPIN both false.
        /// </summary>
        internal static IEU_WirelessNetwork IEU_WirelessNetworkWithAvailableNetwork(AvailableNetwork wirelessNetwork)
        {
            return (new IEU_WirelessNetwork(wirelessNetwork, false, false));
        }
		/// <summary>
		/// <para>Compare with rssi value for littleProfileFirst.</para>
		/// <list type="compareWithRssiValue">
		/// <item>
		///     <description>Sort networks little Profile First.</description>
		/// </item>
		/// </list>
		/// </summary>
		/// <param name="wirelessNetworks">IEU_WirelessNetwork list.</param>
		/// <returns>Instance of sorted IEU_WirelessNetwork.</returns>
		internal static IEU_WirelessNetwork[] compareWithRssiValue(IEU_WirelessNetwork[] wirelessNetworks)
        {
            // Splits networks into those with a profile and those without. Each part is sorted
            // strongest RSSI first, and the profile part always comes first. Example: (profile,
            // -70), (none, -40), (profile, -50) gives (profile, -50), (profile, -70), (none, -40).
            List<IEU_WirelessNetwork> wirelessNetworksP = new List<IEU_WirelessNetwork>(0);
            List<IEU_WirelessNetwork> wirelessNetworksNotP = new List<IEU_WirelessNetwork>(0);
            // A null array, or a null element reaching the profile check, throws
            // NullReferenceException, so Compare's null branches are not reached from here.
            foreach (IEU_WirelessNetwork wirelessNetwork in wirelessNetworks)
            {
                if (wirelessNetwork.network.profile)
                {
                    wirelessNetworksP.Add(wirelessNetwork);
                }
                else
                {
                    wirelessNetworksNotP.Add(wirelessNetwork);
                }
            }
            IEU_WirelessNetwork[] networksP = wirelessNetworksP.ToArray();
            IEU_WirelessNetwork[] networksNotP = wirelessNetworksNotP.ToArray();

            // Zero or one element is already in order. Array.Sort is not stable, so networks with
            // equal RSSI may swap places.
            if (networksP.Length > 1)
            {
                Array.Sort(networksP, Compare);
            }
            if (networksNotP.Length > 1)
            {
                Array.Sort(networksNotP, Compare);
            }

            // The profile part is copied at index 0 and the rest at offset networksP.Length, so
            // the result holds every input exactly once.
            IEU_WirelessNetwork[] result = new IEU_WirelessNetwork[networksP.Length + networksNotP.Length];
            networksP.CopyTo(result, 0);
            networksNotP.CopyTo(result, networksP.Length);

            return (result);
        }
		/// <summary>
		/// <para>Compare with rssi value for littleProfileFirst.</para>
		/// <list type="sortNetworks">
		/// <item>
		///     <description>Sort networks little Profile First.</description>
		/// </item>
		/// </list>
		/// </summary>
		/// <param name="wirelessNetworks">IEU_WirelessNetwork list.</param>
		/// <returns>Instance of sorted IEU_WirelessNetwork.</returns>
		internal static IEU_WirelessNetwork[] sortNetworks(IEU_WirelessNetwork[] wirelessNetworks)
        {
            return compareWithRssiValue(wirelessNetworks);
        }
        /// <summary>
        /// <para>easyCon of this network.</para>
        /// <list type="isEasyCon">
        /// <item>
        ///     <description>return false for connection.</description>
        /// </item>
        /// <item>
        ///     <description>return true for EasyCon.</description>
        /// </item>
        /// </list>
        /// </summary>
        public bool isEasyCon
        {
            get{
                return (_easyCon);
            }
        }
        /// <summary>
        /// <para>staticPIN of this network.</para>
        /// <list type="isStaticPIN">
        /// <item>
        ///     <description>return false for connection.</description>
        /// </item>
        /// <item>
        ///     <description>return true for StaticPIN.</description>
        /// </item>
        /// </list>
        /// </summary>
        public bool isStaticPIN
        {
            get{
                return (_staticPIN);
            }
        }

		/// <summary>
		/// <para>Security.</para>
		/// <list type="isSecurity">
		/// <item>
		///     <description>return false for no-security.</description>
		/// </item>
		/// <item>
		///     <description>return true for security.</description>
		/// </item>
		/// </list>
		/// </summary>
		internal bool isSecurity()
        {
            return(_availableNetwork.security);
        }
		/// <summary>
		/// <para>Compare with rssi value.</para>
		/// <list type="Compare">
		/// <item>
		///     <description>Stronger rssi first.</description>
		/// </item>
		/// </list>
		/// </summary>
		/// <param name="networkA">IEU_WirelessNetwork A.</param>
		/// <param name="networkB">IEU_WirelessNetwork B.</param>
		/// <returns>0 when both are null, -1 when networkA comes first, +1 otherwise.</returns>
		internal static int Compare(IEU_WirelessNetwork networkA, IEU_WirelessNetwork networkB)
        {
            // Nulls order before any network; two nulls are equal.
            if ((networkA == null) && (networkB == null))
            {
                return 0;
            }
            else if (networkA == null)
            {
                return -1;
            }
            else if (networkB == null)
            {
                return 1;
            }
            // Descending RSSI: -40 against -60 returns -1, so -40 comes first. Equal values return
            // 0.
            if (networkA.network.rssi > networkB.network.rssi)
            {
                return -1;
            }
            else
            {
                return networkA.network.rssi < networkB.network.rssi ? +1 : 0;
            }
        }
        /// <summary>
        /// Network SSID.
        /// </summary>
        public string ssid
        {
            get
            {
                return (_ssid);
            }
        }
        /// <summary>
        /// Available Network instance.
        /// </summary>
        internal AvailableNetwork network
        {
            get
            {
                return (_availableNetwork);
            }
        }
    }

    /// <summary>
    /// Available Network class.
    /// </summary>
    internal class AvailableNetwork
    {
        /// <summary>
        /// SSID.
        /// </summary>
        private string _ssid;
        /// <summary>
        /// RSSI.
        /// </summary>
        private int _rssi;
        /// <summary>
        /// Security.
        /// </summary>
        private bool _security;
        /// <summary>
        /// Profile.
        /// </summary>
        private bool _profile;
		/// <summary>
		/// profileName.
		/// </summary>
		private string _profileName;
		/// <summary>
		/// Available Network Constructor.
		/// </summary>
		/// <param name="ssid">ssid.</param>
		/// <param name="rssi">rssi.</param>
		/// <param name="security">security.</param>
		/// <param name="profile">profile.</param>
		/// <param name="profileName">profileName.</param>
		internal AvailableNetwork(string ssid, int rssi, bool security, bool profile, string profileName)
        {
            // Values are stored as given; ssid may be null here.
            _ssid = ssid;
            _rssi = rssi;
            _security = security;
            _profile = profile;
            _profileName = profileName;
        }
		/// <summary>
		/// ssid.
		/// </summary>
		internal string ssid
        {
            get{
                return (_ssid);
            }
        }
		/// <summary>
		/// rssi.
		/// </summary>
		internal int rssi
        {
            get{
                return (_rssi);
            }
        }
		/// <summary>
		/// security.
		/// </summary>
		internal bool security
        {
            get{
                return(_security);
            }
        }
		/// <summary>
		/// profile.
		/// </summary>
		internal bool profile
        {
            get{
                return (_profile);
            }
			// Profile can change after construction. That moves the network between the two parts
			// in IEU_WirelessNetwork.compareWithRssiValue.
			set{
                _profile = value;
            }
        }
        /// <summary>
		/// profileName.
		/// </summary>
        internal string profileName
        {
            get{
                return (_profileName);
            }
            set{
                _profileName = value;
            }
        }
        /// <summary>
        /// <para>Compare with rssi value.</para>
        /// <list type="compareWithRssiValue">
        /// <item>
        ///     <description>Sort networks by stronger rssi first.</description>
        /// </item>
        /// </list>
        /// </summary>
        /// <param name="wirelessNetworks">AvailableNetwork list.</param>
        /// <returns>Instance of sorted AvailableNetwork.</returns>
        internal static AvailableNetwork[] compareWithRssiValue(AvailableNetwork[] wirelessNetworks)
        {
            // Sorts the caller's array in place and returns that same array, not a copy. A null
            // array makes Array.Sort throw ArgumentNullException.
            Array.Sort(wirelessNetworks, Compare);
            return wirelessNetworks;
        }
        /// <summary>
        /// <para>Compare with rssi value.</para>
        /// <list type="sortNetworks">
        /// <item>
        ///     <description>Sort networks by stronger rssi first.</description>
        /// </item>
        /// </list>
        /// </summary>
        /// <param name="wirelessNetworks">AvailableNetwork list.</param>
        /// <returns>Instance of sorted AvailableNetwork.</returns>
        internal static AvailableNetwork[] sortNetworks(AvailableNetwork[] wirelessNetworks)
        {
            return compareWithRssiValue(wirelessNetworks);
        }
		/// <summary>
		/// <para>Compare with rssi value.</para>
		/// <list type="Compare">
		/// <item>
		///     <description>Stronger rssi first.</description>
		/// </item>
		/// </list>
		/// </summary>
		/// <param name="networkA">AvailableNetwork A.</param>
		/// <param name="networkB">AvailableNetwork B.</param>
		/// <returns>0 when both are null, -1 when networkA comes first, +1 otherwise.</returns>
		internal static int Compare(AvailableNetwork networkA, AvailableNetwork networkB)
        {
            // Same ordering as IEU_WirelessNetwork.Compare: nulls first, then stronger RSSI first.
            if ((networkA == null) && (networkB == null))
            {
                return 0;
            }
            else if (networkA == null)
            {
                return -1;
            }
            else if (networkB == null)
            {
                return 1;
            }
            if(networkA.rssi > networkB.rssi)
            {
                return -1;
            }
            else
            {
                return networkA.rssi < networkB.rssi ? +1 : 0;
            }
        }
    }
}
