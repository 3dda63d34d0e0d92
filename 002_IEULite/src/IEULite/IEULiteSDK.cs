/*
 * Loads a native library from a folder matching the process bitness, asks it whether the running
 * executable may use the SDK, and if so starts a fixed sequence of shared component singletons;
 * cleanup stops them and releases the native library. One shared instance remembers either a
 * Windows Forms form or a WPF window and marshals delegates onto that UI thread for other
 * components. The unlock key is read during startup, so it has to be set before startup.
 * Connection items and groups form a tree whose public mutators go through the shared connection
 * list, while the internal change, add and remove methods only alter local state.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Windows.Interop;

namespace IEULite
{
    public class IEULiteSDK
    {
        /// <summary>
        /// SetDllDirectory changes the path Windows searches for later native loads, so it must run
        /// before the first call into IEULiteSDKBase.dll for those imports to resolve from the
        /// chosen folder.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);
        
        /// <summary>
        /// Read once from the executing assembly's metadata when the type initializes.
        /// </summary>
        private static readonly string VERSION = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        /// <summary>
        /// Passed to IEULiteSDK_isEnable during startup; changing it after startup has no effect on
        /// an SDK that is already running.
        /// </summary>
        private static string _key = ""; // Default key
        /// <summary>
        /// Created eagerly, and the constructor is protected, so sharedSDK always hands back this
        /// one object.
        /// </summary>
        private static IEULiteSDK instance = new IEULiteSDK();
        /// <summary>
        /// Set before the enable check runs, so after a failed check later startup calls return
        /// false without retrying, and cleanup still runs its stop sequence.
        /// </summary>
        private bool bStartup;
        /// <summary>
        /// Only the field for the overload that was used gets set; the invoke helpers try the form
        /// first and otherwise use the window.
        /// </summary>
        private System.Windows.Forms.Form formMain;
        private System.Windows.Window windowMain;

        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void IEULiteSDK_init();
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void IEULiteSDK_release();
        /// <summary>
        /// Strings are marshalled as ANSI; a nonzero result is treated as enabled.
        /// </summary>
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IEULiteSDK_isEnable([MarshalAs(UnmanagedType.LPStr)]String name, [MarshalAs(UnmanagedType.LPStr)]String key);
        
        public static string version
        {
            get {
                return VERSION;
            }
        }
        
        public static IEULiteSDK sharedSDK()
        {
            return IEULiteSDK.instance;
        }
        
        /// <summary>
        /// Only the five listed keys are forwarded, three to ITS and two to device search; any
        /// other key is ignored without an error.
        /// </summary>
        public static void setDefalutValue(string key, bool value)
        {
            if ("its.enabledInterrupt".Equals(key)
             || "its.enableMultiConnection".Equals(key)
             || "its.initialMute".Equals(key))
            {
                IEU_ITS.setDefaultValue(key, value);
            }
            else if ("search.network.useBroadcast".Equals(key)
             || "search.network.searchPrevProjector".Equals(key))
            {
                IEU_SearchDev.setDefaultValue(key, value);
            }
        }

        /// <summary>
        /// Only the port key is accepted, and it goes to device search; other keys are ignored.
        /// </summary>
        public static void setDefalutValue(string key, int value)
        {
            if ("search.network.port".Equals(key))
            {
                IEU_SearchDev.setDefaultValue(key, value);
            }
        }

        public static void setUnlockKey(string key)
        {
            _key = key;
        }

        public static void setRegistrySubkey(string registrySubKey)
        {
            IEU_Preferences.setRegistrySubkey(registrySubKey);
        }
        
        protected IEULiteSDK()
        {
        }

        /// <summary>
        /// Derives the folder from the entry executable's location: a process with 8-byte pointers,
        /// meaning 64-bit, uses the x64 subfolder, and any other uses x86. For an executable in
        /// folder D, a 64-bit run gives D\x64.
        /// </summary>
        private void setDllDirectry()
        {
            string dllDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            if(8 == IntPtr.Size)
            {
                dllDir = dllDir + "\\x64";
            }
            else
            {
                dllDir = dllDir + "\\x86";
            }
            
            SetDllDirectory(dllDir);
        }

        /// <summary>
        /// Order matters: the DLL directory is set before the first native call, init runs before
        /// the enable check, and components start only after the check passes. Preferences and the
        /// connection list start before the components that follow them.
        /// </summary>
        private bool startup()
        {
            setDllDirectry();
            IEULiteSDK_init();
            
            // The file name includes its extension, for example app.exe, and is what the native
            // check receives.
            string processName = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            int ret = IEULiteSDK_isEnable(processName, _key);
            if(0 != ret)
            {
                IEU_Preferences.sharedPreferences().startup();
                IEU_ConnectionList.sharedConnectionList().startup();
                IEU_EasyConnection.sharedEasyConnection().startup();
                IEU_SearchDev.sharedSearchDevice().startup();
                IEU_PJC.sharedPJC().startup();
                IEU_ITS.sharedITS().startup();
                
                // Removed again in cleanup; while subscribed, each display change makes ITS
                // recompute its screen attributes.
                SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
                
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Repeated calls while started return false without replacing the stored form.
        /// </summary>
        public bool startup(System.Windows.Forms.Form form)
        {
            bool ret = false;
            
            if(!bStartup)
            {
                bStartup = true;
                formMain = form;
                
                ret = startup();
            }
            
            return ret;
        }
        
        public bool startup(System.Windows.Window window)
        {
            bool ret = false;
            
            if(!bStartup)
            {
                bStartup = true;
                windowMain = window;

                ret = startup();
            }
            
            return ret;
        }
        
        /// <summary>
        /// Unsubscribes first so display changes stop reaching ITS while components shut down, then
        /// stops the components and releases the native library last. Returns true whether or not
        /// anything was started.
        /// </summary>
        public bool cleanup()
        {
            if(bStartup)
            {
                // A fresh delegate still removes the earlier subscription because delegate
                // equality compares target and method.
                SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
                
                IEU_Preferences.sharedPreferences().cleanup();
                IEU_SearchDev.sharedSearchDevice().cleanup();
                IEU_PJC.sharedPJC().cleanup();
                IEU_ITS.sharedITS().cleanup();
                IEU_EasyConnection.sharedEasyConnection().cleanup();
                
                IEULiteSDK_release();

                bStartup = false;
            }
            
            return true;
        }
        
        /// <summary>
        /// Blocks until the delegate has run on the UI thread and returns its result. If startup
        /// was never called, both fields are null and the window branch throws a
        /// NullReferenceException.
        /// </summary>
        internal Object invoke(Delegate method, params Object[] args)
        {
            if(formMain != null)
            {
                return formMain.Invoke(method, args);
            }
            else
            {
                return windowMain.Dispatcher.Invoke(method, args);
            }
        }

        /// <summary>
        /// Returns right away: the form branch gives an IAsyncResult and the WPF branch gives a
        /// DispatcherOperation, so callers receive different types depending on the UI framework.
        /// </summary>
        internal Object beginInvoke(Delegate method, params Object[] args)
        {
            if (formMain != null)
            {
                return formMain.BeginInvoke(method, args);
            }
            else
            {
                return windowMain.Dispatcher.BeginInvoke(method, args);
            }
        }

        internal Object invoke(Delegate method)
        {
            if (formMain != null)
            {
                return formMain.Invoke(method);
            }
            else
            {
                // Dispatcher.Invoke needs an argument array here, so an empty one stands for no
                // arguments.
                return windowMain.Dispatcher.Invoke(method, new Object[0]);
            }
        }

        internal Object beginInvoke(Delegate method)
        {
            if (formMain != null)
            {
                return formMain.BeginInvoke(method);
            }
            else
            {
                return windowMain.Dispatcher.BeginInvoke(method, new Object[0]);
            }
        }

        /// <summary>
        /// Raised by SystemEvents, which may call it on a thread other than the UI thread.
        /// </summary>
        void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            IEU_ITS.sharedITS().changeScreenAttributes();
        }
    }
    
    
    /// <summary>
    /// A leaf of the connection tree; the public set methods return whatever the shared connection
    /// list reports, while the internal change methods only overwrite the field.
    /// </summary>
    public class IEU_ConnectionItem
    {
        /// <summary>
        /// The limits are only exposed here; nothing in this class checks names or comments against
        /// them.
        /// </summary>
        public static int maxLengthOfName
        {
            get { return NAME_MAX; }
        }
        public static bool isValidIpv4AddrStr(string ipv4AddrStr)
        {
            return IEU_SearchDev.sharedSearchDevice().isValidIpAddress(ipv4AddrStr);
        }
        public static int maxLengthOfComment
        {
            get { return COMMENT_MAX; }
        }

        private const int NAME_MAX = 32;
        private const int COMMENT_MAX = 32;

        private IEU_ConnectionGroup _parentConnectionGroup;
        private string _name;
        private string _ipv4AddrStr;
        private string _comment;

        /// <summary>
        /// Starts with no parent; the parent is set only when a group adds the item.
        /// </summary>
        internal IEU_ConnectionItem(string name, string ipv4AddrStr, string comment)
        {
            _parentConnectionGroup = null;
            _name = name;
            _ipv4AddrStr = ipv4AddrStr;
            _comment = comment;
        }

        internal void setParentConnectionGroup(IEU_ConnectionGroup parentConnectionGroup)
        {
            _parentConnectionGroup = parentConnectionGroup;
        }
        public IEU_ConnectionGroup parentConnectionGroup
        {
            get { return _parentConnectionGroup; }
        }

        /// <summary>
        /// Taken from the parent group, so an item that has not been added to a group throws a
        /// NullReferenceException here.
        /// </summary>
        public bool enabledSearch
        {
            get { return parentConnectionGroup.enabledSearch; }
        }
        
        public string name
        {
            get { return _name; }
        }
        internal void changeName(string name)
        {
            _name = name;
        }
        public bool setName(string name)
        {
            return IEU_ConnectionList.sharedConnectionList().setName(name, this);
        }

        public string ipv4AddrStr
        {
            get { return _ipv4AddrStr; }
        }
        internal void changeIpv4AddrStr(string ipv4AddrStr)
        {
            _ipv4AddrStr = ipv4AddrStr;
        }
        public bool setIpv4AddrStr(string ipv4AddrStr)
        {
            return IEU_ConnectionList.sharedConnectionList().setIpv4AddrStr(ipv4AddrStr, this);
        }

        public string comment
        {
            get { return _comment; }
        }
        internal void changeComment(string comment)
        {
            _comment = comment;
        }
        public bool setComment(string comment)
        {
            return IEU_ConnectionList.sharedConnectionList().setComment(comment, this);
        }

        public bool removeConnection()
        {
            return IEU_ConnectionList.sharedConnectionList().removeConnection(this);
        }
    }

    /// <summary>
    /// A tree node holding child groups and connection items, and also the comparer that sorts both
    /// kinds of child by name.
    /// </summary>
    public class IEU_ConnectionGroup : IComparer<IEU_ConnectionGroup>, IComparer<IEU_ConnectionItem>
    {
        public static int maxLengthOfName
        {
            get { return NAME_MAX; }
        }
        
        /// <summary>
        /// Layer zero marks the root group, which isRootGroup tests.
        /// </summary>
        internal const int LAYER_ROOT = 0;
        private const int NAME_MAX = 64;
        
        private int _layer;
        private IEU_ConnectionGroup _parentConnectionGroup;
        private List<IEU_ConnectionGroup> _connectionGroups;
        private List<IEU_ConnectionItem> _connectionItems;
        private bool _enabledSearch;
        private string _name;

        internal IEU_ConnectionGroup(string name, int layer)
        {
            _layer = layer;
            _parentConnectionGroup = null;
            _connectionGroups = new List<IEU_ConnectionGroup>();
            _connectionItems = new List<IEU_ConnectionItem>();
            // New groups start with search enabled.
            _enabledSearch = true;
            _name = name;
        }
        
        public int layer
        {
            get {
                return _layer;
            }
        }
        internal bool isRootGroup
        {
            get { 
                if(_layer == LAYER_ROOT)
                {
                    return true;
                }
                return false;
            }
        }
        internal void changeName(string name)
        {
            _name = name;
        }
        public bool setName(string name)
        {
            return IEU_ConnectionList.sharedConnectionList().setName(name, this);
        }
        public string name
        {
            get { return _name; }
        }
        
        internal void setParentConnectionGroup(IEU_ConnectionGroup parentConnectionGroup)
        {
            _parentConnectionGroup = parentConnectionGroup;
        }
        public IEU_ConnectionGroup parentConnectionGroup
        {
            get { return _parentConnectionGroup; }
        }
        
        /// <summary>
        /// Returns a copy, so callers cannot change the group's internal list through it.
        /// </summary>
        public IEU_ConnectionGroup[] connectionGroups
        {
            get { return _connectionGroups.ToArray(); }
        }
        public IEU_ConnectionItem[] connectionItems
        {
            get { return _connectionItems.ToArray(); }
        }
        /// <summary>
        /// Asks the connection list for the groups it collects starting from this group, then
        /// concatenates each group's direct items in the order the groups were returned.
        /// </summary>
        public IEU_ConnectionItem[] allConnectionItems
        {
            get {
                List<IEU_ConnectionGroup> recursiveConnectionGroups = new List<IEU_ConnectionGroup>();
                List<IEU_ConnectionItem> allConnectionItems = new List<IEU_ConnectionItem>();
                recursiveConnectionGroups = IEU_ConnectionList.sharedConnectionList().recursiveConnectionGroups(recursiveConnectionGroups, this);
                for(int i = 0; i < recursiveConnectionGroups.Count; i++)
                {
                    IEU_ConnectionGroup connectionGroup = recursiveConnectionGroups[i];
                    allConnectionItems.AddRange(connectionGroup.connectionItems);
                }
                return allConnectionItems.ToArray();
            }
        }
        /// <summary>
        /// Checks only direct child group names, with case-sensitive ordinal Equals, and ignores
        /// item names. With children A and B, the name a is valid and A is not.
        /// </summary>
        internal bool isValidName(string name)
        {
            bool ret = true;
            for(int i = 0; i < _connectionGroups.Count; i++)
            {
                if(_connectionGroups[i].name.Equals(name))
                {
                    ret = false;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Replaces the list with a new, sorted list instead of sorting the old one in place.
        /// </summary>
        internal void sortConnectionGroups()
        {
            IEU_ConnectionGroup[] connectionGroups = sortConnectionGroupsWithName(_connectionGroups.ToArray());
            _connectionGroups = connectionGroups.ToList<IEU_ConnectionGroup>();
        }
        internal void sortConnectionItems()
        {
            IEU_ConnectionItem[] connectionItems = sortConnectionItemsWithName(_connectionItems.ToArray());
            _connectionItems = connectionItems.ToList<IEU_ConnectionItem>();
        }

        /// <summary>
        /// Sets the parent before appending; it neither checks for duplicates nor removes the group
        /// from a previous parent.
        /// </summary>
        internal void addGroupToConnectionGroup(IEU_ConnectionGroup newConnectionGroup)
        {
            newConnectionGroup.setParentConnectionGroup(this);
            _connectionGroups.Add(newConnectionGroup);
        }
        public bool addGroup(string name)
        {
            return IEU_ConnectionList.sharedConnectionList().addGroup(name, this);
        }
        /// <summary>
        /// Removes only the first occurrence that is the same object, and returns false when the
        /// group is not a child. The removed group keeps its parent reference.
        /// </summary>
        internal bool removeGroupFromConnectionGroup(IEU_ConnectionGroup connectionGroup)
        {
            bool ret = false;
            
            for(int i = 0; i < _connectionGroups.Count; i++)
            {
                if(connectionGroup == _connectionGroups[i])
                {
                    _connectionGroups.RemoveAt(i);
                    ret = true;
                    break;
                }
            }
            
            return ret;
        }
        public bool removeGroup()
        {
            return IEU_ConnectionList.sharedConnectionList().removeGroup(this);
        }

        internal void addConnectionToConnectionGroup(IEU_ConnectionItem newConnectionItem)
        {
            newConnectionItem.setParentConnectionGroup(this);
            _connectionItems.Add(newConnectionItem);
        }
        public bool addConnection(string name, string ipv4AddrStr, string comment)
        {
            return IEU_ConnectionList.sharedConnectionList().addConnection(name, ipv4AddrStr, comment, this);
        }
        public bool moveConnections(IEU_ConnectionItem[] connectionItems)
        {
            return IEU_ConnectionList.sharedConnectionList().moveConnections(connectionItems, this);
        }
        /// <summary>
        /// Wraps the single item in a one-element array so the move shares the batch path.
        /// </summary>
        public bool moveConnection(IEU_ConnectionItem connectionItem)
        {
            IEU_ConnectionItem[] connectionItems = new IEU_ConnectionItem[1];
            connectionItems[0] = connectionItem;
            return moveConnections(connectionItems);
        }
        internal void setEnabledSearch(bool enabledSearch)
        {
            _enabledSearch = enabledSearch;
        }
        public bool enabledSearch
        {
            get { return _enabledSearch; }
        }
        public bool setEnabledSearch(bool enabledSearch, bool recursive)
        {
            return IEU_ConnectionList.sharedConnectionList().setEnabledSearch(enabledSearch, recursive, this);
        }
        /// <summary>
        /// Matches by reference and removes at most one entry; the item's parent field is left
        /// unchanged.
        /// </summary>
        internal bool removeConnection(IEU_ConnectionItem connectionItem)
        {
            bool ret = false;
            for(int i = 0; i < _connectionItems.Count; i++)
            {
                if(connectionItem == _connectionItems[i])
                {
                    _connectionItems.RemoveAt(i);
                    ret = true;
                    break;
                }
            }
            return ret;
        }
        /// <summary>
        /// Null sorts before any group and two nulls compare equal; other pairs use
        /// culture-sensitive String.Compare on names, so a comes before B even though uppercase
        /// letters come first in ordinal order.
        /// </summary>
        public int Compare(IEU_ConnectionGroup connectionGroupA, IEU_ConnectionGroup connectionGroupB)
        {
            if(connectionGroupA == null && connectionGroupB == null)
            {
                return 0;
            }
            else if(connectionGroupA == null)
            {
                return -1;
            }
            else if(connectionGroupB == null)
            {
                return 1;
            }
            else
            {
                return String.Compare(connectionGroupA.name, connectionGroupB.name);
            }
        }
        /// <summary>
        /// Sorts the passed array in place and returns the same array; Array.Sort is not stable, so
        /// groups with equal names may swap places.
        /// </summary>
        internal IEU_ConnectionGroup[] sortConnectionGroupsWithName(IEU_ConnectionGroup[] connectionGroups) {
            Array.Sort<IEU_ConnectionGroup>(connectionGroups, this);
            return connectionGroups;
        }
        /// <summary>
        /// Uses the same null and name ordering as the group comparer, applied to connection items.
        /// </summary>
        public int Compare(IEU_ConnectionItem connectionItemA, IEU_ConnectionItem connectionItemB)
        {
            if(connectionItemA == null && connectionItemB == null)
            {
                return 0;
            }
            else if(connectionItemA == null)
            {
                return -1;
            }
            else if(connectionItemB == null)
            {
                return 1;
            }
            else
            {
                return String.Compare(connectionItemA.name, connectionItemB.name);
            }
        }
        internal IEU_ConnectionItem[] sortConnectionItemsWithName(IEU_ConnectionItem[] connectionItems) {
            Array.Sort<IEU_ConnectionItem>(connectionItems, this);
            return connectionItems;
        }
    }
}
