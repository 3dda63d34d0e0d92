/*
 * Keeps one shared, in-memory tree of connection groups and connection items. The tree is stored
 * in IEU_Preferences as a binary blob that the native IEULiteSDKBase library builds and parses,
 * alongside a separate array of per-group search flags. All state is static and is reached through
 * the lazily created singleton, whose constructor loads the stored tree. The internal edit methods
 * change the tree and counters, set the editing flag and post delegate notifications through
 * IEULiteSDK.beginInvoke. Those notifications carry the group's position in the pre-order
 * flattened list. applyToEdit writes the edited tree back, and cancelToEdit reloads the stored
 * one.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;

namespace IEULite
{
	 
	public class IEU_ConnectionList
	{
#region CONST VARIABLES
		/// <summary>
		/// Only reported through isEditable; no method here consults it before allowing an edit.
		/// </summary>
		const bool		CONNECTIONLIST_EDITABLE				= true;
		/// <summary>
		/// The root is layer 0. addGroup only adds children under groups below layer 5, so the
		/// deepest group is layer 5, and parsing rejects layers above it.
		/// </summary>
		const int		CONNECTIONLIST_LAYER_MAX			= 5;
		/// <summary>
		/// Excludes the root group and is only enforced by addGroup; parsing stored data does not
		/// check it.
		/// </summary>
		const int		CONNECTIONLIST_GROUP_MAX			= 100;
		/// <summary>
		/// Only enforced by addConnection; parsing and moving connections do not check it.
		/// </summary>
		const int		CONNECTIONLIST_CONNECTION_MAX		= 2000;
		/// <summary>
		/// Preference keys for the serialized tree blob and for the separately stored array of
		/// per-group search flags.
		/// </summary>
		const string	CONNECTIONLIST_KEY_CONNECTIONLIST	= "connectionList.connectionList";
		const string	CONNECTIONLIST_KEY_ENABLEDSEARCH	= "connectionList.enabledSearch";
#endregion
#region STATIC OBJECTS
		/// <summary>
		/// Created on first call to sharedConnectionList with no locking, so concurrent first calls
		/// could each construct and load an instance.
		/// </summary>
		static IEU_ConnectionList			_instance = null;
		static IEU_ConnectionListDelegate	_connectionListDelegate = null;

		/// <summary>
		/// Kept in step by every add, remove and parse step rather than recounted from the tree, so
		/// each edit path must adjust it.
		/// </summary>
		static int							_countOfGroups = 0;			// exclude root group
		static int							_countOfConnections = 0;
		/// <summary>
		/// Set by every tree edit and cleared by loadConnectionList and saveConnectionList. While
		/// it is set, setEnabledSearch defers its save to the next full save.
		/// </summary>
		static bool							_bEditing = false;
		/// <summary>
		/// Replaced with a whole new group by initConnectionList or when parsing finds a root
		/// record; never edited in place to swap trees.
		/// </summary>
		static IEU_ConnectionGroup			_rootGroup = null;
#endregion

#region LOW-LEVEL SDK API
		/// <summary>
		/// The native API works on an opaque handle returned by the Create calls and released by
		/// Delete. String arguments are null-terminated UTF-8 buffers, and int results of 0 mean
		/// success where the code checks them.
		/// </summary>
		[DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern void IEU_ConnectionList_init();

		[DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern void IEU_ConnectionList_release();

		[DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		static unsafe extern void* IEU_ConnectionList_CreateConnectionListLowLevel(void* apvData, int aiLength);

		[DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		static unsafe extern void* IEU_ConnectionList_CreateEmptyConnectionListLowLevel();

		[DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		static unsafe extern int IEU_ConnectionList_DeleteConnectionListLowLevel(void* apvHandle);

		[DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		static unsafe extern int IEU_ConnectionList_AddGroupLowLevel(void* apvHandle, int aiLayer, sbyte* apcName);

		[DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		static unsafe extern int IEU_ConnectionList_AddConnectionLowLevel(void* apvHandle, sbyte* apcName, sbyte* apcIpAddrStr, sbyte* apcComment);

		[DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		static unsafe extern int IEU_ConnectionList_FinishEditingLowLevel(void* apvHandle);

		[DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		static unsafe extern void* IEU_ConnectionList_PointerOfConnectionListLowLevel(void* apvHandle);

		[DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		static unsafe extern int IEU_ConnectionList_SizeOfConnectionListLowLevel(void* apvHandle);

		[DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		static unsafe extern int IEU_ConnectionList_StartParseLowLevel(void* apvHandle);

		[DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		static unsafe extern int IEU_ConnectionList_FinishParseLowLevel(void* apvHandle);

		[DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		static unsafe extern int IEU_ConnectionList_GetTypeLowLevel(void* apvHandle);

		[DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		static unsafe extern int IEU_ConnectionList_GetLayerLowLevel(void* apvHandle);

		[DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
		static unsafe extern sbyte* IEU_ConnectionList_GetStringLowLevel(void* apvHandle, int aiStringType);
#endregion

		/// <summary>
		/// Private so that instances only come from sharedConnectionList; it immediately restores
		/// the stored tree and clears the editing flag.
		/// </summary>
		IEU_ConnectionList()
		{
			loadConnectionList();
		}

		#region public
		public static IEU_ConnectionList sharedConnectionList()
		{
			if (null != _instance) {
				return _instance;
			}
			return _instance = new IEU_ConnectionList();
		}

		/// <summary>
		/// Only forwards to the native init; the constructor does not call it.
		/// </summary>
		internal bool startup()
		{
			IEU_ConnectionList_init();
			return true;
		}

		internal bool cleanup()
		{
			IEU_ConnectionList_release();
			return true;
		}

		public void setDelegate(IEU_ConnectionListDelegate connectionListDelegate)
		{
			_connectionListDelegate = connectionListDelegate;
		}

		public int maxCountOfLayers {
			get { 
				return CONNECTIONLIST_LAYER_MAX;
			}
		}

		public int maxCountOfGroups {
			get { 
				return CONNECTIONLIST_GROUP_MAX;
			}
		}

		public int countOfGroups {
			get { 
				return _countOfGroups;
			}
		}

		public int maxCountOfConnections {
			get { 
				return CONNECTIONLIST_CONNECTION_MAX;
			}
		}

		public int countOfConnections {
			get { 
				return _countOfConnections;
			}
		}

		public bool isEditable {
			get {
				return CONNECTIONLIST_EDITABLE;
			}
		}

		public bool isEditing {
			get {
				return _bEditing;
			}
		}

		public IEU_ConnectionGroup rootGroup {
			get {
				return _rootGroup;
			}
		}

		/// <summary>
		/// Builds a fresh pre-order list on every read, with the root at index 0. These indexes are
		/// what delegates receive and what the saved search flags are matched against.
		/// </summary>
		public IEU_ConnectionGroup[] allConnectionGroups {
			get {
				List<IEU_ConnectionGroup> workConnectionGroups = new List<IEU_ConnectionGroup>();
				workConnectionGroups = recursiveConnectionGroups(workConnectionGroups, _rootGroup);
				return workConnectionGroups.ToArray();
			}
		}

		/// <summary>
		/// Serializes the current tree through the native library; returns null when native
		/// creation or finishing fails, or when the size comes back as 0.
		/// </summary>
		public byte[] exportData()
		{
			return connectionList();
		}

		/// <summary>
		/// On failure setConnectionList has already reset to an empty root, so loadConnectionList
		/// restores the stored tree. The whole-list notification is posted whether or not the
		/// import succeeded.
		/// </summary>
		public bool importData(byte[] dataBinary)
		{
			bool bSuccess = setConnectionList(dataBinary);
			if (bSuccess) {
				saveConnectionList();
			} else {
				loadConnectionList();
			}

			if (null != _connectionListDelegate) {
				DelegateCall delegateCall = new DelegateCall(_connectionListDelegate.didUpdateConnectionList);
				IEULiteSDK.sharedSDK().beginInvoke(delegateCall);
			}
			return bSuccess;
		}

		/// <summary>
		/// Persists pending edits only when some edit has set the editing flag; otherwise nothing
		/// is written and it returns false.
		/// </summary>
		public bool applyToEdit()
		{
			bool bSuccess = false;
			if (isEditing) {
				saveConnectionList();
				bSuccess = true;
			}
			return bSuccess;
		}

		/// <summary>
		/// Discards pending edits by reparsing the stored blob and reapplying the stored search
		/// flags, then notifies that the whole list changed.
		/// </summary>
		public bool cancelToEdit()
		{
			bool bSuccess = false;
			if (isEditing) {
				loadConnectionList();
				bSuccess = true;
				
				if (null != _connectionListDelegate) {
					DelegateCall delegateCall = new DelegateCall(_connectionListDelegate.didUpdateConnectionList);
					IEULiteSDK.sharedSDK().beginInvoke(delegateCall);
				}
			}
			return bSuccess;
		}
#endregion

#region internal
		/// <summary>
		/// The item's own parent group performs the removal; the counter, flag and notification
		/// only change when that removal reports success.
		/// </summary>
		internal bool removeConnection(IEU_ConnectionItem connectionItem)
		{
			bool		bSuccess = false;
			IEU_ConnectionGroup connectionGroup = connectionItem.parentConnectionGroup;
			if (bSuccess = connectionGroup.removeConnection(connectionItem)) {
				_countOfConnections--;
				setEditing();
				int indexOfAllConnectionGroups = this.indexOfAllConnectionGroups(connectionGroup);
				if (null != _connectionListDelegate) {
					DelegateCallWithIndexOfAllConnectionGroups delegateCall = new DelegateCallWithIndexOfAllConnectionGroups(_connectionListDelegate.didUpdateConnection);
					IEULiteSDK.sharedSDK().beginInvoke(delegateCall, indexOfAllConnectionGroups);
				}
			}
			return bSuccess;
		}

		/// <summary>
		/// The root can never be removed. The subtree is collected after detaching, which still
		/// works because the walk follows the detached group's own children. The group count drops
		/// by the subtree size including the group itself, e.g. a group with two child groups
		/// subtracts 3.
		/// </summary>
		internal bool removeGroup(IEU_ConnectionGroup connectionGroup)
		{
			bool		bSuccess = false;
			if (_rootGroup != connectionGroup) {
				List<IEU_ConnectionGroup> workConnectionGroups = new List<IEU_ConnectionGroup>();
				connectionGroup.parentConnectionGroup.removeGroupFromConnectionGroup(connectionGroup);
				workConnectionGroups = recursiveConnectionGroups(workConnectionGroups, connectionGroup);
				IEU_ConnectionItem[] allConnectionItems = connectionGroup.allConnectionItems;
				_countOfGroups		-= workConnectionGroups.Count;
				_countOfConnections	-= allConnectionItems.Length;
				setEditing();
				bSuccess = true;
				if (null != _connectionListDelegate) {
					DelegateCall delegateCall = new DelegateCall(_connectionListDelegate.didUpdateConnectionList);
					IEULiteSDK.sharedSDK().beginInvoke(delegateCall);
				}
			}
			return bSuccess;
		}

		internal void setEditing()
		{
			_bEditing = true;
		}
#endregion

#region private
		private delegate void DelegateCall();
		private delegate void DelegateCallWithIndexOfAllConnectionGroups(int indexOfAllConnectionGroups);

		/// <summary>
		/// Linear scan over a freshly built pre-order list, so each call walks the whole tree;
		/// returns -1 when the group is not in the tree.
		/// </summary>
		int indexOfAllConnectionGroups(IEU_ConnectionGroup connectionGroup)
		{
			int retIndex = -1;
			IEU_ConnectionGroup[] allConnectionGroups = this.allConnectionGroups;
			for (int i = 0; i < allConnectionGroups.Length; i++) {
				if (allConnectionGroups[i] == connectionGroup) {
					retIndex = i;
				}
			}
			return retIndex;
		}

		/// <summary>
		/// Adds the group before descending, giving pre-order. For example, a root with children A
		/// (holding A1) and B yields [root, A, A1, B]. The same list object is threaded through and
		/// returned.
		/// </summary>
		internal List<IEU_ConnectionGroup> recursiveConnectionGroups(List<IEU_ConnectionGroup> workConnectionGroups, IEU_ConnectionGroup connectionGroup)
		{
			IEU_ConnectionGroup[]	connectionGroups = connectionGroup.connectionGroups;
			workConnectionGroups.Add(connectionGroup);
			for (int i = 0; i < connectionGroups.Length; i++) {
				workConnectionGroups = recursiveConnectionGroups(workConnectionGroups, connectionGroups[i]);
			}
			return workConnectionGroups;
		}

		/// <summary>
		/// Group names must differ from every sibling under the same parent, compared with
		/// case-sensitive string Equals; the root has no siblings and is always valid.
		/// </summary>
		internal bool isValidName(string name, IEU_ConnectionGroup connectionGroup)
		{
			bool		bIsValid = true;
			if (_rootGroup != connectionGroup) {
				foreach (IEU_ConnectionGroup group in connectionGroup.parentConnectionGroup.connectionGroups) {
					if (group != connectionGroup) {
						if (group.name.Equals(name)) {
							bIsValid = false;
							break;
						}
					}
				}
			}
			return bIsValid;
		}

		/// <summary>
		/// Group names must be 1 to maxLengthOfName characters. Setting the current name returns
		/// false without notifying. Siblings are re-sorted before the index is computed, so the
		/// delegate gets the group's new position.
		/// </summary>
		internal bool setName(string name, IEU_ConnectionGroup connectionGroup)
		{
			bool		bSuccess = false;
			if (null != name && 0 < name.Length && name.Length <= IEU_ConnectionGroup.maxLengthOfName) {
				if (!name.Equals(connectionGroup.name)) {
					if (isValidName(name, connectionGroup)) {
						connectionGroup.changeName(name);
						if (connectionGroup != rootGroup) {
							connectionGroup.parentConnectionGroup.sortConnectionGroups();
						}
						setEditing();
						bSuccess = true;
						int indexOfAllConnectionGroups = this.indexOfAllConnectionGroups(connectionGroup);
						if (null != _connectionListDelegate) {
							DelegateCallWithIndexOfAllConnectionGroups delegateCall = new DelegateCallWithIndexOfAllConnectionGroups(_connectionListDelegate.didUpdateGroup);
							IEULiteSDK.sharedSDK().beginInvoke(delegateCall, indexOfAllConnectionGroups);
						}
					}
				}
			}
			return bSuccess;
		}

		/// <summary>
		/// Fails when the parent is already at the deepest layer or the group limit is reached. A
		/// null name is auto-numbered: "New Group", then "New Group(1)", "New Group(2)" and so on
		/// until the parent accepts one. An explicit name that the parent rejects fails.
		/// </summary>
		internal bool addGroup(string name, IEU_ConnectionGroup connectionGroup)
		{
			bool		bSuccess = connectionGroup.layer < CONNECTIONLIST_LAYER_MAX && countOfGroups < maxCountOfGroups;
			if (bSuccess) {
				if (null == name) {
					name = "New Group";
					int index = 1;
					while (!connectionGroup.isValidName(name)) {
						name = string.Format("New Group({0})", index);
						index++;
					}
				} else if (!connectionGroup.isValidName(name)) {
					bSuccess = false;
				}
				
				if (bSuccess) {
					IEU_ConnectionGroup newConnectionGroup = new IEU_ConnectionGroup(name, connectionGroup.layer + 1);
					connectionGroup.addGroupToConnectionGroup(newConnectionGroup);
					connectionGroup.sortConnectionGroups();
					
					_countOfGroups++;
					
					setEditing();
					
					// Looked up after sorting so the delegate gets the new group's final position
					// in the flattened list.
					int indexOfAllConnectionGroups = this.indexOfAllConnectionGroups(newConnectionGroup);
					if (null != _connectionListDelegate) {
						DelegateCallWithIndexOfAllConnectionGroups delegateCall = new DelegateCallWithIndexOfAllConnectionGroups(_connectionListDelegate.didAddGroup);
						IEULiteSDK.sharedSDK().beginInvoke(delegateCall, indexOfAllConnectionGroups);
					}
				}
			}
			return bSuccess;
		}

		/// <summary>
		/// Unlike group names, connection names may be empty and need not be unique; the parent's
		/// items are re-sorted after renaming.
		/// </summary>
		internal bool setName(string name, IEU_ConnectionItem connectionItem)
		{
			bool		bSuccess = false;
			if (null != name && name.Length <= IEU_ConnectionItem.maxLengthOfName) {
				if (!name.Equals(connectionItem.name)) {
					connectionItem.changeName(name);
					IEU_ConnectionGroup connectionGroup = connectionItem.parentConnectionGroup;
					connectionGroup.sortConnectionItems();
					setEditing();
					bSuccess = true;
					int indexOfAllConnectionGroups = this.indexOfAllConnectionGroups(connectionGroup);
					if (null != _connectionListDelegate) {
						DelegateCallWithIndexOfAllConnectionGroups delegateCall = new DelegateCallWithIndexOfAllConnectionGroups(_connectionListDelegate.didUpdateConnection);
						IEULiteSDK.sharedSDK().beginInvoke(delegateCall, indexOfAllConnectionGroups);
					}
				}
			}
			return bSuccess;
		}

		/// <summary>
		/// Only addresses accepted by IEU_ConnectionItem.isValidIpv4AddrStr are stored. Items are
		/// not re-sorted here, and an unchanged address returns false.
		/// </summary>
		internal bool setIpv4AddrStr(string ipv4AddrStr, IEU_ConnectionItem connectionItem)
		{
			bool		bSuccess = false;
			if (null != ipv4AddrStr && IEU_ConnectionItem.isValidIpv4AddrStr(ipv4AddrStr)) {
				if (!ipv4AddrStr.Equals(connectionItem.ipv4AddrStr)) {
					connectionItem.changeIpv4AddrStr(ipv4AddrStr);
					IEU_ConnectionGroup connectionGroup = connectionItem.parentConnectionGroup;
					setEditing();
					bSuccess = true;
					int indexOfAllConnectionGroups = this.indexOfAllConnectionGroups(connectionGroup);
					if (null != _connectionListDelegate) {
						DelegateCallWithIndexOfAllConnectionGroups delegateCall = new DelegateCallWithIndexOfAllConnectionGroups(_connectionListDelegate.didUpdateConnection);
						IEULiteSDK.sharedSDK().beginInvoke(delegateCall, indexOfAllConnectionGroups);
					}
				}
			}
			return bSuccess;
		}

		/// <summary>
		/// Empty comments are allowed. The notification reports the parent group's index, the same
		/// as other item edits.
		/// </summary>
		internal bool setComment(string comment, IEU_ConnectionItem connectionItem)
		{
			bool		bSuccess = false;
			if (null != comment && comment.Length <= IEU_ConnectionItem.maxLengthOfComment) {
				if (!comment.Equals(connectionItem.comment)) {
					connectionItem.changeComment(comment);
					IEU_ConnectionGroup connectionGroup = connectionItem.parentConnectionGroup;
					setEditing();
					bSuccess = true;
					int indexOfAllConnectionGroups = this.indexOfAllConnectionGroups(connectionGroup);
					if (null != _connectionListDelegate) {
						DelegateCallWithIndexOfAllConnectionGroups delegateCall = new DelegateCallWithIndexOfAllConnectionGroups(_connectionListDelegate.didUpdateConnection);
						IEULiteSDK.sharedSDK().beginInvoke(delegateCall, indexOfAllConnectionGroups);
					}
				}
			}
			return bSuccess;
		}

		/// <summary>
		/// name and comment are read for their Length without a null check, so callers must pass
		/// non-null strings. The check order ends with the total-connection limit.
		/// </summary>
		internal bool addConnection(string name, string ipv4AddrStr, string comment, IEU_ConnectionGroup connectionGroup)
		{
			bool		bSuccess = false;
			if (name.Length <= IEU_ConnectionItem.maxLengthOfName &&
				comment.Length <= IEU_ConnectionItem.maxLengthOfComment &&
				IEU_ConnectionItem.isValidIpv4AddrStr(ipv4AddrStr) &&
				countOfConnections < maxCountOfConnections) {
				IEU_ConnectionItem	newConnectionItem = new IEU_ConnectionItem(name, ipv4AddrStr, comment);
				connectionGroup.addConnectionToConnectionGroup(newConnectionItem);
				connectionGroup.sortConnectionItems();
				
				_countOfConnections++;
				
				setEditing();

				bSuccess = true;
				
				int indexOfAllConnectionGroups = this.indexOfAllConnectionGroups(connectionGroup);
				if (null != _connectionListDelegate) {
					DelegateCallWithIndexOfAllConnectionGroups delegateCall = new DelegateCallWithIndexOfAllConnectionGroups(_connectionListDelegate.didAddConnection);
					IEULiteSDK.sharedSDK().beginInvoke(delegateCall, indexOfAllConnectionGroups);
				}
			}
			return bSuccess;
		}

		/// <summary>
		/// Items whose removal from their current parent fails are skipped. The connection count is
		/// left unchanged because items only move. Only the destination group is re-sorted and
		/// reported to the delegate.
		/// </summary>
		internal bool moveConnections(IEU_ConnectionItem[] connectionItems, IEU_ConnectionGroup connectionGroup)
		{
			bool		bSuccess = false;
			int			cntOfMoved = 0;
			for (int i = 0; i < connectionItems.Length; i++) {
				IEU_ConnectionItem connectionItem = connectionItems[i];
				if (connectionItem.parentConnectionGroup.removeConnection(connectionItem)) {
					connectionGroup.addConnectionToConnectionGroup(connectionItem);
					cntOfMoved++;
				}
			}
			if (0 < cntOfMoved) {
				connectionGroup.sortConnectionItems();
				setEditing();
				bSuccess = true;
				int indexOfAllConnectionGroups = this.indexOfAllConnectionGroups(connectionGroup);
				if (null != _connectionListDelegate) {
					DelegateCallWithIndexOfAllConnectionGroups delegateCall = new DelegateCallWithIndexOfAllConnectionGroups(_connectionListDelegate.didUpdateConnection);
					IEULiteSDK.sharedSDK().beginInvoke(delegateCall, indexOfAllConnectionGroups);
				}
			}
			return bSuccess;
		}

		/// <summary>
		/// Returns true only if at least one group's flag actually changed. This does not mark the
		/// list as editing; outside editing it saves the flags at once, and during editing they are
		/// saved by the next saveConnectionList or reverted by a reload.
		/// </summary>
		internal bool setEnabledSearch(bool enabledSearch, bool recursive, IEU_ConnectionGroup connectionGroup)
		{
			bool		bSuccess = false;
			List<IEU_ConnectionGroup> workConnectionGroups = new List<IEU_ConnectionGroup>();
			if (recursive) {
				workConnectionGroups = recursiveConnectionGroups(workConnectionGroups, connectionGroup);
			} else {
				workConnectionGroups.Add(connectionGroup);
			}

			for (int i = 0; i < workConnectionGroups.Count; i++) {
				IEU_ConnectionGroup	workConnectionGroup = workConnectionGroups[i];
				if (workConnectionGroup.enabledSearch != enabledSearch) {
					workConnectionGroup.setEnabledSearch(enabledSearch);
					bSuccess = true;
				}
			}

			if (bSuccess) {
				if (!_bEditing) {
					saveEnabledSearch();
				}

				if (null != _connectionListDelegate) {
					DelegateCall delegateCall = new DelegateCall(_connectionListDelegate.didUpdateSearchConnection);
					IEULiteSDK.sharedSDK().beginInvoke(delegateCall);
				}
			}

			return bSuccess;
		}
#endregion
		
		#region private
		/// <summary>
		/// Resets to a bare root at layer 0 with zero counts; it does not touch the editing flag or
		/// persistent storage.
		/// </summary>
		void initConnectionList()
		{
			_countOfGroups		= 0;
			_countOfConnections	= 0;
			_rootGroup = new IEU_ConnectionGroup("(root)", 0);
		}

		/// <summary>
		/// Counts bytes up to the zero terminator, copies them and decodes as UTF-8. For example,
		/// bytes 41 42 00 give length 2 and "AB". The pointer must be non-null, which every caller
		/// checks first.
		/// </summary>
		unsafe string stringWithSByte(sbyte* sbyteString)
		{
			int		length = 0;
			for (int i = 0; sbyteString[i] != 0; i++) {
				length++;
			}
			byte[] buf = new byte[length];
			Marshal.Copy((IntPtr)sbyteString, buf, 0, length);
			return Encoding.UTF8.GetString(buf);
		}

		/// <summary>
		/// The managed bytes are copied into an unmanaged buffer that is freed on every path at the
		/// end. Parsing succeeds only when the type stream reaches TYPE_EMPTY; any bad record
		/// resets to an empty tree and returns false.
		/// </summary>
		unsafe bool setConnectionList(byte[] dataConnectionList)
		{
			bool		bSuccess = false;
			void*		vpConnectionList = null;
			IntPtr		lpDataConnectionList = Marshal.AllocCoTaskMem(dataConnectionList.Length);
			Marshal.Copy(dataConnectionList, 0, lpDataConnectionList, dataConnectionList.Length);
			if (null != (vpConnectionList = IEU_ConnectionList_CreateConnectionListLowLevel((void*)lpDataConnectionList, dataConnectionList.Length))) {
				bool							bContinue			= true;
				IEU_ConnectionGroup curConnectionGroup = null;
				if (0 == IEU_ConnectionList_StartParseLowLevel(vpConnectionList)) {
					while (bContinue) {
						int type = IEU_ConnectionList_GetTypeLowLevel(vpConnectionList);
						switch (type) {
						// The end of the record stream is the only place that reports success.
						case TYPE_EMPTY:
							bSuccess = true;
							bContinue = false;
							break;

						case TYPE_GROUP:
							{
								int		layer = IEU_ConnectionList_GetLayerLowLevel(vpConnectionList);
								sbyte*	psbName = IEU_ConnectionList_GetStringLowLevel(vpConnectionList, STRINGTYPE_NAME);

								if (null != psbName) {
									IEU_ConnectionGroup newConnectionGroup = new IEU_ConnectionGroup(stringWithSByte(psbName), layer);
									// The stream must start with a group reporting itself as root;
									// that group becomes the new tree and the counters restart
									// from zero.
									if (null == curConnectionGroup && newConnectionGroup.isRootGroup) {
										_countOfGroups = 0;
										_countOfConnections	= 0;
										_rootGroup = newConnectionGroup;
										curConnectionGroup = newConnectionGroup;
									} else if (null != curConnectionGroup && 0 < newConnectionGroup.layer && newConnectionGroup.layer <= curConnectionGroup.layer + 1 && newConnectionGroup.layer <= CONNECTIONLIST_LAYER_MAX) {
										// Climbs to the group one layer shallower than the new
										// one. For example, if the current group is at layer 3 and
										// the new group is at layer 2, it climbs twice to the
										// layer 1 group and attaches there.
										while (newConnectionGroup.layer != curConnectionGroup.layer + 1) {
											curConnectionGroup = curConnectionGroup.parentConnectionGroup;
										}
										curConnectionGroup.addGroupToConnectionGroup(newConnectionGroup);
										_countOfGroups ++;
										curConnectionGroup = newConnectionGroup;
									} else {
										initConnectionList();
										bContinue = false;
									}
								} else {
									initConnectionList();
									bContinue = false;
								}
							}
							break;

						case TYPE_CONNECTION:
							{
								sbyte* psbName		= IEU_ConnectionList_GetStringLowLevel(vpConnectionList, STRINGTYPE_NAME);
								sbyte* psbIPAddr	= IEU_ConnectionList_GetStringLowLevel(vpConnectionList, STRINGTYPE_IPADDRESS);
								sbyte* psbComment	= IEU_ConnectionList_GetStringLowLevel(vpConnectionList, STRINGTYPE_COMMENT);

								// A connection attaches to the most recently read group; a
								// connection before any group, or a missing string, aborts the
								// parse.
								if (null != curConnectionGroup && null != psbName && null != psbIPAddr && null != psbComment) {
									string					strName = stringWithSByte(psbName);
									string					strIpAddr = stringWithSByte(psbIPAddr);
									string					strComment = stringWithSByte(psbComment);
									IEU_ConnectionItem	newConnectionItem = new IEU_ConnectionItem(strName, strIpAddr, strComment);
									curConnectionGroup.addConnectionToConnectionGroup(newConnectionItem);
									_countOfConnections ++;
								} else {
									initConnectionList();
									bContinue = false;
								}
							}
							break;

						default:
							initConnectionList();
							bContinue = false;
							break;
						}
					}
					// Called whenever StartParse succeeded, including after an error aborted the
					// loop, before the handle is deleted.
					IEU_ConnectionList_FinishParseLowLevel(vpConnectionList);
				} else {
					initConnectionList();
				}
				IEU_ConnectionList_DeleteConnectionListLowLevel(vpConnectionList);
			} else {
				initConnectionList();
			}
			Marshal.FreeCoTaskMem(lpDataConnectionList);
			return bSuccess;
		}

		/// <summary>
		/// Writes groups in pre-order as layer plus name, each followed by its own items. This is
		/// the order setConnectionList relies on to rebuild nesting from layers alone. Each string
		/// goes into a temporary unmanaged buffer with a trailing zero that is freed right after
		/// the native call; the add calls' results are not checked.
		/// </summary>
		unsafe byte[] connectionList()
		{
			byte[]		retData = null;
			void*		vpConnectionList = null;
			if (null != (vpConnectionList = IEU_ConnectionList_CreateEmptyConnectionListLowLevel())) {
				IEU_ConnectionGroup[] allConnectionGroups = this.allConnectionGroups;
				foreach (IEU_ConnectionGroup connectionGroup in allConnectionGroups) {
					byte[]		dataOfGroupName = Encoding.UTF8.GetBytes(connectionGroup.name);
					IntPtr		lpDataOfGroupName = Marshal.AllocCoTaskMem(dataOfGroupName.Length + 1);
					Marshal.Copy(dataOfGroupName, 0, lpDataOfGroupName, dataOfGroupName.Length);
					((byte*)lpDataOfGroupName)[dataOfGroupName.Length] = 0;		// null-terminated character

					IEU_ConnectionList_AddGroupLowLevel(vpConnectionList, connectionGroup.layer, (sbyte*)lpDataOfGroupName);
					Marshal.FreeCoTaskMem(lpDataOfGroupName);
// Write connection object
					IEU_ConnectionItem[] allConnectionItems = connectionGroup.connectionItems;
					foreach (IEU_ConnectionItem connectionItem in allConnectionItems) {
						byte[]		dataOfConnectionName = Encoding.UTF8.GetBytes(connectionItem.name);
						IntPtr		lpDataOfConnectionName = Marshal.AllocCoTaskMem(dataOfConnectionName.Length + 1);
						Marshal.Copy(dataOfConnectionName, 0, lpDataOfConnectionName, dataOfConnectionName.Length);
						((byte*)lpDataOfConnectionName)[dataOfConnectionName.Length] = 0;		// null-terminated character

						byte[]		dataOfConnectionAddr = Encoding.UTF8.GetBytes(connectionItem.ipv4AddrStr);
						IntPtr		lpDataOfConnectionAddr = Marshal.AllocCoTaskMem(dataOfConnectionAddr.Length + 1);
						Marshal.Copy(dataOfConnectionAddr, 0, lpDataOfConnectionAddr, dataOfConnectionAddr.Length);
						((byte*)lpDataOfConnectionAddr)[dataOfConnectionAddr.Length] = 0;		// null-terminated character
						
						byte[]		dataOfConnectionComment = Encoding.UTF8.GetBytes(connectionItem.comment);
						IntPtr		lpDataOfConnectionComment = Marshal.AllocCoTaskMem(dataOfConnectionComment.Length + 1);
						Marshal.Copy(dataOfConnectionComment, 0, lpDataOfConnectionComment, dataOfConnectionComment.Length);
						((byte*)lpDataOfConnectionComment)[dataOfConnectionComment.Length] = 0;		// null-terminated character

						IEU_ConnectionList_AddConnectionLowLevel(vpConnectionList, (sbyte*)lpDataOfConnectionName, (sbyte*)lpDataOfConnectionAddr, (sbyte*)lpDataOfConnectionComment);
						Marshal.FreeCoTaskMem(lpDataOfConnectionName);
						Marshal.FreeCoTaskMem(lpDataOfConnectionAddr);
						Marshal.FreeCoTaskMem(lpDataOfConnectionComment);
					}
				}
				// Data is copied out only after the native list is finalized, and before the
				// handle is deleted.
				if (0 == IEU_ConnectionList_FinishEditingLowLevel(vpConnectionList)) {
					void*	p = IEU_ConnectionList_PointerOfConnectionListLowLevel(vpConnectionList);
					int		dataSize = IEU_ConnectionList_SizeOfConnectionListLowLevel(vpConnectionList);
					if (null != vpConnectionList && 0 < dataSize) {
						retData = new byte[dataSize];
						Marshal.Copy((IntPtr)p, retData, 0, dataSize);
					}
				}
				IEU_ConnectionList_DeleteConnectionListLowLevel(vpConnectionList);
			}
			return retData;
		}

		/// <summary>
		/// With nothing stored, an empty root tree is created and written back so later loads find
		/// data. The parse result is not checked; a failed parse leaves an empty root. Search flags
		/// are reapplied only after a stored tree is parsed.
		/// </summary>
		void loadConnectionList()
		{
			byte[]		dataConnectionList = new byte[0];
			dataConnectionList = IEU_Preferences.sharedPreferences().loadData(CONNECTIONLIST_KEY_CONNECTIONLIST, dataConnectionList);
			if (0 != dataConnectionList.Length) {
				setConnectionList(dataConnectionList);
				loadEnabledSearch();
			} else {
				initConnectionList();
				saveConnectionList();
			}
			_bEditing = false;
		}

		/// <summary>
		/// Saves the tree and the search flags together so their pre-order positions stay aligned,
		/// then clears the editing flag.
		/// </summary>
		void saveConnectionList()
		{
			byte[]		dataConnectionList = connectionList();
			IEU_Preferences.sharedPreferences().saveData(CONNECTIONLIST_KEY_CONNECTIONLIST, dataConnectionList);
			saveEnabledSearch();
			_bEditing = false;
		}

		/// <summary>
		/// Flags are matched by pre-order position, and they are applied only when the stored count
		/// equals the current group count; otherwise the groups keep their existing flags.
		/// </summary>
		void loadEnabledSearch()
		{
			byte[]		dataEnabledSearch = new byte[0];
			dataEnabledSearch = IEU_Preferences.sharedPreferences().loadData(CONNECTIONLIST_KEY_ENABLEDSEARCH, dataEnabledSearch);
			if (0 != dataEnabledSearch.Length) {
				IEU_ConnectionGroup[] allConnectionGroups = this.allConnectionGroups;
				bool[] enableSearchArr = (bool[])IEU_Preferences.sharedPreferences().binaryToObject(dataEnabledSearch);
				if (allConnectionGroups.Length == enableSearchArr.Length) {
					for (int i = 0; i < allConnectionGroups.Length; i++) {
						allConnectionGroups[i].setEnabledSearch(enableSearchArr[i]);
					}
				}
			}
		}

		/// <summary>
		/// Stores one bool per group in pre-order, as written by objectToBinary and read back by
		/// loadEnabledSearch.
		/// </summary>
		void saveEnabledSearch()
		{
			IEU_ConnectionGroup[] allConnectionGroups = this.allConnectionGroups;
			bool[] enableSearchArr = new bool[allConnectionGroups.Length];
			for (int i = 0; i < allConnectionGroups.Length; i++) {
				IEU_ConnectionGroup connectionGroup = allConnectionGroups[i];
				enableSearchArr[i] = connectionGroup.enabledSearch;
			}
			byte[] dataEnableSearch = IEU_Preferences.sharedPreferences().objectToBinary(enableSearchArr);
			IEU_Preferences.sharedPreferences().saveData(CONNECTIONLIST_KEY_ENABLEDSEARCH, dataEnableSearch);
		}

		/// <summary>
		/// Record kinds returned by IEU_ConnectionList_GetTypeLowLevel; any value other than 0, 1
		/// or 2 falls to the default branch and aborts the parse.
		/// </summary>
		const int	TYPE_ERROR = -1;
		const int	TYPE_EMPTY = 0;
		const int	TYPE_GROUP = 1;
		const int	TYPE_CONNECTION = 2;

		/// <summary>
		/// Selectors passed to IEU_ConnectionList_GetStringLowLevel to fetch the current record's
		/// name, address or comment.
		/// </summary>
		const int	STRINGTYPE_NAME = 0;
		const int	STRINGTYPE_IPADDRESS = 1;
		const int	STRINGTYPE_COMMENT = 2;
#endregion
	}
}
