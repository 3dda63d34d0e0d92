/*
 * Presents the IEU_ITS and IEU_PJC shared objects to the UI as one singleton. Most properties read
 * live connection and capability values and fold them into MP_UI_STATE values. Commands go either
 * to the first connected projector or to a device the caller names, and the result of each send is
 * handed back to the caller. The manager is also the IEU_ITS delegate and passes itself to PJC and
 * device send calls, so ITS and PJC callbacks come back into the did… methods. Those methods turn
 * the callbacks into .NET events and UI refresh requests. A typical connection runs
 * ConnectToDevices, then didEndPrepareAllDevices, then connectToAllProjectors, and later
 * didDeviceResumed1st. Only ConnectionQuality and IsSingleConnectionAtStartTime are held here; all
 * other state lives in the shared ITS object.
 */
using System;
using System.Linq;
using IEULite;

namespace MultiPresenter.Manager
{
/// <summary>
/// Implements both delegate interfaces so one object receives connection callbacks and
/// projector-command results, and can turn either into the events declared below.
/// </summary>
public class MP_IEUManager:IEU_ITSDelegate, IEU_PJCDelegate
{
    /// <summary>
    /// Compared against IEU_PJCResult.errorId in didReceivePjcResult, where a value equal to
    /// PJC_TRUE counts as a successful command.
    /// </summary>
    private const int PJC_FALSE = 0;
    private const int PJC_TRUE = 1;
    // ------------Singleton--------------
    private static
        MP_IEUManager manager = new MP_IEUManager();
    
    /// <summary>
    /// Private, so the static field initializer creates the only instance, and the ITS delegate is
    /// registered once, when the class is first touched.
    /// </summary>
    private MP_IEUManager()
    {
            IEU_ITS.sharedITS().setDelegate(this);
    }

    /// <summary>
    /// Returns the same instance on every call; all UI code shares its events and its two stored
    /// properties.
    /// </summary>
    public static
        MP_IEUManager SharedManager()
    {
            return manager;
    }

    /// <summary>
    /// IsAvailable requires this to be false, so per-device controls are blocked while the PJC side
    /// is busy.
    /// </summary>
    public bool IsRunning
    {
            get { return IEU_PJC.sharedPJC().isRunning; }
    }

    /// <summary>
    /// True once at least one projector has finished connecting; most UI states report NONE until
    /// this holds.
    /// </summary>
    public bool IsConnected
    {
        get { return IEU_ITS.sharedITS().countOfConnectedProjectors > 0; }
    }
    /// <summary>
    /// Counts enabled rather than connected projectors, so it stays true during a connection
    /// attempt; didDevicesPowerOff and didInterrupted treat false as having lost every projector.
    /// </summary>
    public bool IsConnecting
    {
        get { return IEU_ITS.sharedITS().countOfEnabledProjectors > 0; }
    }

    public bool IsAvailableToPowerOff
    {
            get { return IEU_ITS.sharedITS().isAvailableToPowerOff; }
    }

    /// <summary>
    /// The mode is read from the first connected projector only; with no projector connected it is
    /// false rather than an error.
    /// </summary>
    public bool IsMultiConnected
    {
        get {
            if (IEU_ITS.sharedITS().connectedProjectors.Any())
            {
                return IEU_ITS.sharedITS().projectorAtIndex(0).isMultiConnection;
            }
            return false;
        }
    }

        /// <summary>
        /// Null when nothing is connected; the Send… methods below dereference it directly, so they
        /// expect at least one connected projector.
        /// </summary>
        public
           IEU_Device CurrentDevice
        {
               get {
                   IEU_Device  device = null;
                   if (IEU_ITS.sharedITS().connectedProjectors.Any())
                   {
                       device = IEU_ITS.sharedITS().projectorAtIndex(0);
                   }
                   
                   return device; 
               }
        }

    /// <summary>
    /// NONE means the control does not apply (no connection, or not multi-connected), DISABLE means
    /// it applies but the device refuses it, and OFF/ON give its current value.
    /// </summary>
    public enum
        MP_UI_STATE
    {
        NONE        = 0,   //　設定無し
        DISABLE     = 1,    //  不能
        OFF         = 2,
        ON          = 3,
    }

        /// <summary>
        /// If any of the three presenter capabilities is present, the state is ON exactly when
        /// minimizing is possible. For example, maximize available and minimize not gives OFF; no
        /// capability at all gives DISABLE.
        /// </summary>
        public
            MP_UI_STATE   FullScreenState
        {
              get {
                if (IsConnected == false || IsMultiConnected == false)
                {
                    return MP_UI_STATE.NONE;
                }

                if (CurrentDevice.isAvailableToChangePresenter ||
                    CurrentDevice.isAvailableToMaximize ||
                    CurrentDevice.isAvailableToMinimize){
                
                    if (CurrentDevice.isAvailableToMinimize)
                    {
                        return MP_UI_STATE.ON;
                    }
                    else
                    {
                        return MP_UI_STATE.OFF;
                    }
                }
                else {
                    return MP_UI_STATE.DISABLE;
                }
             }
        }

        /// <summary>
        /// ON when either the interrupt or the full-screen control is usable, meaning that control
        /// reports ON or OFF rather than NONE or DISABLE; otherwise DISABLE.
        /// </summary>
        public MP_UI_STATE BecomePresenterState
        {
            get
            {
                if (IsConnected == false || IsMultiConnected == false)
                {
                    return MP_UI_STATE.NONE;
                }
                
                Boolean  isInterruptAvaiable,isFullScreenAvaiable;
                
                // InterruptState is only NONE when disconnected, but this getter has already
                // returned NONE for single connection, so here it is ON/OFF exactly when the
                // interrupt capability exists.
                isInterruptAvaiable   = (InterruptState == MP_UI_STATE.ON || InterruptState == MP_UI_STATE.OFF);
                isFullScreenAvaiable  = (FullScreenState == MP_UI_STATE.ON || FullScreenState == MP_UI_STATE.OFF);
                
                
                if (isInterruptAvaiable || isFullScreenAvaiable)
                {
                    return MP_UI_STATE.ON;
                }
                
                return MP_UI_STATE.DISABLE;
            }
        }

        /// <summary>
        /// Counts the array through LINQ and casts to uint; zero when nothing is connected.
        /// </summary>
        public
            uint CountOfConnectedDevices
        {
                  get { return (uint)IEU_ITS.sharedITS().connectedProjectors.Count(); }
        }

        /// <summary>
        /// Hands out the ITS array itself rather than a copy built here.
        /// </summary>
        public
            IEU_Device[] ConnectedDevices
        {
                 get      { return IEU_ITS.sharedITS().connectedProjectors; }
        }

        /// <summary>
        /// Availability comes from the first device, but the ON/OFF value comes from the ITS-wide
        /// mutePicture flag, not a per-device state.
        /// </summary>
        public
            MP_UI_STATE   MuteState
        {
            get {
                if (IsConnected == false || IsMultiConnected == false)
                {
                    return MP_UI_STATE.NONE;
                }

                if (CurrentDevice.isAvailableToMutePicture)
                {
                    if (IEU_ITS.sharedITS().mutePicture)
                    {
                        return MP_UI_STATE.ON;
                    }
                    return MP_UI_STATE.OFF;
                }
                else
                {
                    return MP_UI_STATE.DISABLE;
                }

            }
        }

        /// <summary>
        /// Unlike the other states, this needs only a connection. With a single connection the
        /// toggle is always offered (ON/OFF); with multi-connection it needs
        /// isAvailableToChangeEnabledInterrupt, else DISABLE.
        /// </summary>
        public
            MP_UI_STATE   InterruptState
        {
               get {
                   if (IsConnected == false)
                   {
                       return MP_UI_STATE.NONE;
                   }

                   
                   if (CurrentDevice.isAvailableToChangeEnabledInterrupt || IsMultiConnected == false)
                   {
                       if (IEU_ITS.sharedITS().enabledInterruptPresentation)
                       {
                           return MP_UI_STATE.ON;
                       }
                       return MP_UI_STATE.OFF;
                   }
                   else
                   {
                       return MP_UI_STATE.DISABLE;
                   }
             
               
               }
        }

        /// <summary>
        /// The setter silently ignores names longer than 32 characters and names equal to the
        /// current one. A null value throws at the Length check.
        /// </summary>
        public String  UserName
        {
            get  { return IEU_ITS.sharedITS().userName; }
            set
            {

                // User wants to enter more than 32 characters
                if (value.Length > 32) return;
                // Error if on the same
                if (value == UserName) return;

                // set UserName & save
                IEU_ITS.sharedITS().setUserName(value);

                // User name notification
                if (IsConnected) {
                    // Once saved, the new name is pushed to each connected projector; send results
                    // are not checked.
                    foreach (var device in IEU_ITS.sharedITS().connectedProjectors)
                    {
                        device.send_UserName(value);
                    }
                   
                }
            }
        }

        /// <summary>
        /// Maps to the ITS initialMute setting; the getter and setter go straight to ITS without
        /// being cached here.
        /// </summary>
        public bool
            MuteAfterConnected
        {
                    get     { return IEU_ITS.sharedITS().initialMute; }
                    set    { IEU_ITS.sharedITS().setInitialMute(value); }
        }

        /// <summary>
        /// Set to 10 when a connection starts in didEndPrepareAllDevices, then overwritten by
        /// didChangedConnectionQuality; DidChangeConnectionQuality fires only on the latter.
        /// </summary>
        public
            int ConnectionQuality { get; set; }

        public
            IEU_ITS.CONNECTION_STATE   ConnectionState
        {
              get { return IEU_ITS.sharedITS().connectionState; }
        }
        
        public
            int   CountOfDisplayDevices
        {
                   get         { return IEU_ITS.sharedITS().countOfDisplayDevices; }
        }
        public
            string[]   DisplayDevices
        {
               get   { return IEU_ITS.sharedITS().displayDevices; }
            
        }
        /// <summary>
        /// The setter passes the index to ITS unchecked; any range handling is left to
        /// setDisplayDeviceAtIndex.
        /// </summary>
        public
            int   IndexOfSelectedDisplayDevice
        {
               get         { return IEU_ITS.sharedITS().indexOfSelectedDisplayDevice; }
               set    { IEU_ITS.sharedITS().setDisplayDeviceAtIndex(value); }
        }

    /// <summary>
    /// Written by didDeviceResumed1st: true when exactly one projector was connected at that
    /// moment.
    /// </summary>
    public bool IsSingleConnectionAtStartTime { get; set; }

        // -----------------UpdateAllUI------------------


        public event EventHandler NeedUpdateDevicesList;
        
        /// <summary>
        /// Returns when there are no subscribers; otherwise subscribers run synchronously on the
        /// calling thread. The other On… raisers below follow the same pattern.
        /// </summary>
        public
            void OnNeedUpdateDevicesList(){
            
                   if (NeedUpdateDevicesList == null) { return; }
                   NeedUpdateDevicesList(this, new EventArgs());
        }
      
        public event EventHandler NeedUpdateSourcesList;
        
        public
            void OnNeedUpdateSourcesList(){
             if (NeedUpdateSourcesList == null) { return; }
                   NeedUpdateSourcesList(this, new EventArgs());
        }

        public event EventHandler NeedUpdateSoundUI;
        public
            void OnNeedUpdateSoundUI(){
                if (NeedUpdateSoundUI == null) { return; }
                   NeedUpdateSoundUI(this, new EventArgs());
        }

        public event EventHandler NeedUpdateControlUI;
        public
            void OnNeedUpdateControlUI(){
                if (NeedUpdateControlUI == null) { return; }
                   NeedUpdateControlUI(this, new EventArgs());
        }

            public event EventHandler DidDisconnectFromAllProjectors;
            public
                void OnDidDisconnectFromAllProjectors()
            {
                   if (DidDisconnectFromAllProjectors == null) { return; }
                   DidDisconnectFromAllProjectors(this, new EventArgs());
            }
            /// <summary>
            /// Raises the four refresh events in a fixed order: devices, sources, sound, then
            /// control.
            /// </summary>
            public  void UpdateAllUI()
            {
                OnNeedUpdateDevicesList();
                OnNeedUpdateSourcesList();
                OnNeedUpdateSoundUI();
                OnNeedUpdateControlUI();
        }


            /// <summary>
            /// Does nothing; the instance is fully set up by its constructor.
            /// </summary>
            public void Setup()
            {
            }

            /// <summary>
            /// An empty array returns false without contacting ITS; a null array throws. The
            /// outcome of the attempt arrives later through didEndPrepareAllDevices.
            /// </summary>
            public
                bool   ConnectToDevices  (IEU_Device[] devices){
            
                        if (devices.Any()) {
                                return IEU_ITS.sharedITS().prepareAllDevices(devices);
                        }
                        return false;
                }



            /// <summary>
            /// Stops image sending before disconnecting and only then clears the device list, so
            /// subscribers to the disconnect event and the UI refresh already see an empty list.
            /// Always returns true.
            /// </summary>
            public  
                bool DisconnectAllDevices()
            {
                    IEU_ITS.sharedITS().pauseAllSendingImage();
                    IEU_ITS.sharedITS().disconnectAllProjectors();
                    IEU_ITS.sharedITS().removeAllDevices();

                OnDidDisconnectFromAllProjectors();
                UpdateAllUI();
                 return true;
            }
        
            public  
                bool StopPrepareDevices()
            {
                 return IEU_ITS.sharedITS().stopPrepareDevices();
            }

            /// <summary>
            /// Asks for info on every known projector, not only connected ones; always returns
            /// true, whether or not the request was sent.
            /// </summary>
            public bool UpdateAllDevicesInfo() {
                IEU_PJC.sharedPJC().send_GetDevicesInfo(this, IEU_ITS.sharedITS().projectors);
                return true;
            }

            /// <summary>
            /// Mirrors FullScreenState: minimize takes priority, then maximize, and otherwise a
            /// plain presenter change.
            /// </summary>
            public
                bool   SendChangePresenter(){
                IEU_Device    device;
                Boolean       isSendOK = false;
                
                device = CurrentDevice;
                
                
                if (device.isAvailableToMinimize) {
                    isSendOK = device.send_RequestToMinimize();
                }else if(device.isAvailableToMaximize){
                    isSendOK = device.send_RequestToMaximize();
                }else{
                    isSendOK = device.send_RequestToChangePresenter();
                }

                return isSendOK;
                
                }

            /// <summary>
            /// Falls back to a plain presenter change when the first device cannot maximize.
            /// </summary>
            public
                bool  SendRequestToMaximize(){
                IEU_Device   device;
                Boolean      isSendOK;
                
                    device   = CurrentDevice;

                    if (device.isAvailableToMaximize)
                    {
                        isSendOK = device.send_RequestToMaximize();
                    }
                    else
                    {
                        isSendOK = device.send_RequestToChangePresenter();
                    }
                
                    return isSendOK;

                }

            /// <summary>
            /// Toggles from MuteState: ON sends false (unmute); OFF, DISABLE and NONE all send
            /// true.
            /// </summary>
            public
                bool   SendChangeMute(){
                    return CurrentDevice.send_MutePicture(!(MuteState == MP_UI_STATE.ON));
                }


            /// <summary>
            /// Always sends false to the first connected device, whatever the current mute state.
            /// </summary>
            public
                bool   SendResume(){
                    return  CurrentDevice.send_MutePicture(false);
            }


            /// <summary>
            /// Changes the ITS-wide interrupt flag rather than a single device; ON turns it off,
            /// and any other state turns it on.
            /// </summary>
            public
                bool   SendChangeInterruptPresentation(){
                return IEU_ITS.sharedITS().setEnabledInterruptPresentation(!(InterruptState == MP_UI_STATE.ON));

            }


            /// <summary>
            /// Matches on the IPv4 address string, so a separate IEU_Device instance with the same
            /// address counts as connected.
            /// </summary>
            public
                bool   IsConnectedToDevice(IEU_Device device)
            {
                    return IEU_ITS.sharedITS().connectedProjectors.Any(t => t.ipV4AddrStr == device.ipV4AddrStr); 
            }


            /// <summary>
            /// Example: connected, PJC idle and single-connection gives true for any device; in
            /// multi-connection the device must also allow projector control.
            /// </summary>
            public
                bool   IsAvailable(IEU_Device device)
            {
                    return (IsConnected &&
                            IEU_PJC.sharedPJC().isRunning == false &&
                            (IsMultiConnected == false || device.isAvailableToControlProjector));
            }
        
            //		- デバイスにソース変更を送信
            public
                bool  SelectSourceType(int sourceType, IEU_Device device)
            {
                // A null device or one not connected (by address) returns false without sending
                // anything.
                if (device == null) return false;

                if (IsConnectedToDevice(device))
                {

                    return device.send_SelectSource(this, sourceType);
                }
                else
                {
                    return false;
                }
            }


            /// <summary>
            /// The per-device commands from here on share one guard: null returns false, a device
            /// not connected by address returns false, and otherwise the device's send result is
            /// returned.
            /// </summary>
            public
                bool   MutePicture(IEU_Device device){
                    if (device == null) { return false; }
                if (IsConnectedToDevice(device))
                {
                    return device.send_MutePicture(this);
                }
                return false;
            }

            public
                bool   FreezePicture(IEU_Device device){
                    if (device == null) { return false; }
                if (IsConnectedToDevice(device))
                {
                    return device.send_FreezePicture(this);
                }
                    
                    return false;

                    
            }


            public
                bool   ResumePicture(IEU_Device device){
                    if (device == null) { return false; }
                if (IsConnectedToDevice(device))
                {
                    return device.send_ResumePicture(this);
                }
                return false;
            }


        


            /// <summary>
            /// The volume step is decided by the device; this method only forwards the request.
            /// </summary>
            public
                bool   IncVolume(IEU_Device device){
                    if (device == null) { return false; }
                if (IsConnectedToDevice(device))
                {
                    return device.send_IncVolume(this);
                }
                return false;
            }


            public
                bool   DecVolume(IEU_Device device){
                    if (device == null) { return false; }
                if (IsConnectedToDevice(device))
                {
                    return device.send_DecVolume(this);
                }
                return false;
            }

            /// <summary>
            /// The volume value is forwarded without any range check here.
            /// </summary>
            public
                bool   ChangeVolume(int volume, IEU_Device device){
                    if (device == null) { return false; }
                if (IsConnectedToDevice(device))
                {
                    return device.send_SetVolume(this, volume);
                }
                return false;
            }

            public
                bool   MuteSound(IEU_Device device){
                    if (device == null) { return false; }
                if (IsConnectedToDevice(device))
                {
                    return device.send_MuteSound(this);
                }

                return false;
            }

            public
                bool   ResumeSound(IEU_Device device){
                    if (device == null) { return false; }
                if (IsConnectedToDevice(device))
                {
                    return device.send_ResumeSound(this);
                }

                return false;
            }

            /// <summary>
            /// Sends a power-off command; the loss of the device is reported later through
            /// didDevicesPowerOff.
            /// </summary>
            public
                bool   PowerOff(IEU_Device device){
                    if (device == null) { return false; }
                if (IsConnectedToDevice(device))
                {
                    return device.send_PowerOff(this);
                }

                return false;
            }

            /// <summary>
            /// Unlike the commands above, this calls disconnectProjector directly and does not pass
            /// the manager.
            /// </summary>
            public
                bool   Disconnect(IEU_Device device){
                    if (device == null) { return false; }
                if (IsConnectedToDevice(device))
                {
                    return device.disconnectProjector();
                }

                return false;
            }

            /// <summary>
            /// Raised by didEndPrepareAllDevices for failed prepare statuses.
            /// </summary>
            public
                event ConnectionFailedEventHandler DidConnectionFailed;
            public
                void OnDidConnectionFailed(int errorCode, IEU_Device[] devices)
            {
                   if (DidConnectionFailed == null) { return; }
                   // The error code is the ITS_PrepareStatus value cast to int, and the devices
                   // are all known projectors, not only the ones that failed.
                   DidConnectionFailed(this,new ConnectionFailedEventArgs(errorCode,devices));
            }
            public class ConnectionFailedEventArgs : EventArgs
            {
                private readonly int mErrorCode;
                    public int ErrorCode { get { return mErrorCode; } }
                private readonly IEU_Device[] mDevices;
                    public IEU_Device[] Devices { get { return mDevices; } }

                    public ConnectionFailedEventArgs(int errorCode,IEU_Device[] devices){
                        mErrorCode = errorCode;
                        mDevices = devices;
                    }
            }
            public
                delegate  void ConnectionFailedEventHandler(object sender, ConnectionFailedEventArgs args);

            /// <summary>
            /// Raised from didLostAllDevices after the list has been cleared, carrying the
            /// projectors captured beforehand.
            /// </summary>
            public
                event LostAllDevicesEventHandler DidLostAllDevices;
            public
                void OnDidLostAllDevices(IEU_Device[] devices,Boolean reasonPowerOff)
            {
                   // ReasonPowerOff is true only when the loss came through didDevicesPowerOff.
                   if (DidLostAllDevices == null) { return; }
                   DidLostAllDevices(this,new LostAllDevicesEventArgs(devices,reasonPowerOff));
            }
            public class LostAllDevicesEventArgs : EventArgs
            {
                private readonly IEU_Device[] mDevices;
                    public IEU_Device[] Devices { get { return mDevices; } }
                private readonly bool mReasonPowerOff;
                    public bool ReasonPowerOff { get { return mReasonPowerOff; } }

                    public LostAllDevicesEventArgs(IEU_Device[] devices,bool reasonPowerOff){
                        mDevices = devices;
                        mReasonPowerOff = reasonPowerOff;
                    }
            }
            public
                delegate  void LostAllDevicesEventHandler(object sender, LostAllDevicesEventArgs args);

            public
                event EventHandler DidPowerOnDevices;
            public
                void OnDidPowerOnDevices()
            {
                   if (DidPowerOnDevices == null) { return; }
                   DidPowerOnDevices(this,new EventArgs());
            }

            /// <summary>
            /// Raised only after a successful prepare when connectToAllProjectors also succeeds.
            /// </summary>
            public
                event EventHandler DidStartConnectionToAllProjectors;
            public
                void OnDidStartConnectionToAllProjectors()
            {
                if(DidStartConnectionToAllProjectors == null){return;}
                DidStartConnectionToAllProjectors(this,new EventArgs());
            }

            /// <summary>
            /// Subscribers see IsSingleConnectionAtStartTime already updated when this fires.
            /// </summary>
            public
                event EventHandler DidDeviceResumed1st;
            public
                void OnDidDeviceResumed1st()
            {
                if (DidDeviceResumed1st == null) { return; }
                DidDeviceResumed1st(this, new EventArgs());
            }

            public
                event EventHandler DidDeviceChangedCaps;
            public
                void OnDidDeviceChangedCaps()
            {
                if (DidDeviceChangedCaps == null) { return; }
                DidDeviceChangedCaps(this, new EventArgs());
            }

            public
                event EventHandler DidAllDevicesRunningAll;
            public
                void OnDidAllDevicesRunningAll()
            {
                if (DidAllDevicesRunningAll == null) { return; }
                DidAllDevicesRunningAll(this, new EventArgs());
            }

            public
                event EventHandler DidEndPrepareAllDevices;
            public
                void OnDidEndPrepareAllDevices()
            {
                if (DidEndPrepareAllDevices == null) { return; }
                DidEndPrepareAllDevices(this, new EventArgs());
            }

            public
                event EventHandler DidChangeConnectionQuality;
            public
                void OnDidChangeConnectionQuality()
            {
                if (DidChangeConnectionQuality == null) { return; }
                DidChangeConnectionQuality(this, new EventArgs());
            }

            public
                event EventHandler DidChangeDisplay;
            public
                void OnDidChangeDisplay()
            {
                if (DidChangeDisplay == null) { return; }
                DidChangeDisplay(this, new EventArgs());
            }

            /// <summary>
            /// The ITS callbacks from here on return true in every case; most just re-raise a
            /// matching event.
            /// </summary>
            public bool
                didAllDevicesRunningAll(bool status)
            {
                OnDidAllDevicesRunningAll();
                return true;
            }
            public bool
                didCapsChanged(int pjIndex)
            {
                OnDidDeviceChangedCaps();
                return true;
            }
            /// <summary>
            /// DidDisconnectFromAllProjectors fires only when the last connected projector has
            /// gone, but the UI refreshes on every disconnect.
            /// </summary>
            public bool
                didDeviceDisconnected(int pjIndex)
            {
                if (IsConnected == false)
                {
                    OnDidDisconnectFromAllProjectors();
                }
                UpdateAllUI();
                return true;
            }
            /// <summary>
            /// These callbacks take no action and just return true.
            /// </summary>
            public bool
                didDeviceDisconnectedAll(int pjIndex)
            {
                return true;
            }
            public bool
                didDeviceJoined(int pjIndex)
            {
                return true;
            }
            public bool
                didDeviceResumed(int pjIndex)
            {
                return true;
            }
            /// <summary>
            /// Order matters: the connected set is saved to search history, the single-connection
            /// flag is set, and device info is requested before the event fires. For example, one
            /// connected projector sets IsSingleConnectionAtStartTime to true.
            /// </summary>
            public bool
                didDeviceResumed1st(int pjIndex)
            {
                IEU_Device[] sets = IEU_ITS.sharedITS().connectedProjectors;
                
                
                IEU_SearchDev.sharedSearchDevice().addDevicesToHistory(sets);
                
                IsSingleConnectionAtStartTime = sets.Count() == 1;

                UpdateAllDevicesInfo();
                OnDidDeviceResumed1st();
         
                return true;
            }

            /// <summary>
            /// When no projector is still enabled, this is handled as losing everything with
            /// ReasonPowerOff true; that path already refreshes the UI, so the UI refreshes twice
            /// then.
            /// </summary>
            public bool
                didDevicesPowerOff(int pjIndex)
            {
                if (IsConnecting == false)
                {
                    didLostAllDevices(pjIndex,/*PowerOff = */true);
                }
                UpdateAllUI();
                return true;
            }
            public bool
                didDeviceSuspended(int pjIndex)
            {
                
                return true;
            }
            public bool
                didDisplayChanged(int pjIndex)
            {
                OnDidChangeDisplay();
                return true;
            }
            /// <summary>
            /// DidEndPrepareAllDevices fires first for every status. Error statuses then raise
            /// DidConnectionFailed and stop. Cancelled stops silently. ALT_SOME_FAILED reports a
            /// failure and still connects the remaining projectors through the success branch. Any
            /// status not listed does nothing more.
            /// </summary>
            public bool
                didEndPrepareAllDevices(IEU_ITS.ITS_PrepareStatus prepareStatus)
            {
                OnDidEndPrepareAllDevices();
                IEU_Device[] sets = IEU_ITS.sharedITS().projectors;
                switch (prepareStatus) {
                    case IEU_ITS.ITS_PrepareStatus.ITS_PREPARE_STATUS_ERR_NOT_READY_CONNECTING:
                            OnDidConnectionFailed((int)(prepareStatus),sets);
                            goto default;
                    case IEU_ITS.ITS_PrepareStatus.ITS_PREPARE_STATUS_ERR_CANNOT_CONNECT:
                            OnDidConnectionFailed((int)(prepareStatus),sets);
                            goto default;
                    case IEU_ITS.ITS_PrepareStatus.ITS_PREPARE_STATUS_ERR_USB_STANDBY:
                            OnDidConnectionFailed((int)(prepareStatus),sets);
                            goto default;
                    case IEU_ITS.ITS_PrepareStatus.ITS_PREPARE_STATUS_REQUIRE_PASSWORD:
                            OnDidConnectionFailed((int)(prepareStatus),sets);
                            goto default;
                    case IEU_ITS.ITS_PrepareStatus.ITS_PREPARE_STATUS_CANCELLED_CONNECTING:
                            goto default;
                    
                      case    IEU_ITS.ITS_PrepareStatus.ITS_PREPARE_STATUS_ALT_SOME_FAILED:
                            OnDidConnectionFailed((int)(prepareStatus),sets);
                            goto case IEU_ITS.ITS_PrepareStatus.ITS_PREPARE_STATUS_SUCCESS;
                    case IEU_ITS.ITS_PrepareStatus.ITS_PREPARE_STATUS_FATAL:
                            OnDidConnectionFailed((int)(prepareStatus),sets);
                            goto default;
                    
                    case IEU_ITS.ITS_PrepareStatus.ITS_PREPARE_STATUS_SUCCESS:
                        // If connecting fails to start, neither the quality reset nor the start
                        // event happens.
                        if (IEU_ITS.sharedITS().connectToAllProjectors()){
                            ConnectionQuality = 10;
                            OnDidStartConnectionToAllProjectors();
                        }
                        break;
                   default:
                        break;
				
				}
                
                return true;
            }
            /// <summary>
            /// Like didDevicesPowerOff, this uses IsConnecting to decide whether everything is
            /// gone, but it clears devices directly and raises no DidLostAllDevices event.
            /// </summary>
            public bool
                didInterrupted(bool status)
            {
                if (IsConnecting == false)
                {
                    IEU_ITS.sharedITS().removeAllDevices();
                    OnDidDisconnectFromAllProjectors();
                }
                UpdateAllUI();
                
                return true;
            }
            /// <summary>
            /// A loss reported by ITS is not a power-off, so ReasonPowerOff is false.
            /// </summary>
            public bool
            didLostAllDevices(int pjIndex)
            {
                return didLostAllDevices(pjIndex,false);
            }
            
            
            /// <summary>
            /// The projector list is captured before removeAllDevices so the event can still report
            /// which devices were lost. The disconnect event and UI refresh run before
            /// DidLostAllDevices.
            /// </summary>
            public  bool
                didLostAllDevices(int pjIndex,Boolean reasonPowerOff)
            {
                IEU_Device[] lostDevices = IEU_ITS.sharedITS().projectors;
                
                IEU_ITS.sharedITS().removeAllDevices();
                OnDidDisconnectFromAllProjectors();
                UpdateAllUI();
                
                OnDidLostAllDevices(lostDevices,reasonPowerOff);
            
                return true;
            
            }
            
            public
                bool
                didPowerOnDevices(bool status)
            {
                OnDidPowerOnDevices();
                return true;
            }
            /// <summary>
            /// Stores the new value before raising the event, so handlers read the updated
            /// ConnectionQuality.
            /// </summary>
            public
                bool
                didChangedConnectionQuality(int quality)
            {
                ConnectionQuality = quality;
                OnDidChangeConnectionQuality();
                return true;
            }

            public
                bool
                didViewChanged(int pjIndex)
            {
                return true;
            }

            /// <summary>
            /// Only results whose errorId equals PJC_TRUE refresh the sound, source or device
            /// views. The control UI refreshes for every result, successful or not. For example, a
            /// successful SET_VOLUME refreshes sound then control, while a failed one refreshes
            /// control only.
            /// </summary>
            public  bool
                didReceivePjcResult(IEU_PJCResult result)
            {
                if (result.errorId == PJC_TRUE) {
                switch (result.functionId)
                {
                      case IEU_PJCResult.FuncId.PJC_FNC_SET_VOLUME:
                    case IEU_PJCResult.FuncId.PJC_FNC_INC_VOLUME:
                    case IEU_PJCResult.FuncId.PJC_FNC_DEC_VOLUME:
                    case IEU_PJCResult.FuncId.PJC_FNC_MUTE_SOUND:
                    case IEU_PJCResult.FuncId.PJC_FNC_RESUME_SOUND:
                    case IEU_PJCResult.FuncId.PJC_FNC_GET_VOLUME:
                        OnNeedUpdateSoundUI();
                        break;
                    case IEU_PJCResult.FuncId.PJC_FNC_CHG_SRC:
                        OnNeedUpdateSourcesList();
                        break;
                    // Full-info results can change device names, sources and volume, so all three
                    // views refresh.
                    case IEU_PJCResult.FuncId.PJC_FNC_GET_ALL_INFO_MULTI:
                    case IEU_PJCResult.FuncId.PJC_FNC_GET_ALL_INFO_ALL_PJ:
                        OnNeedUpdateDevicesList();
                        OnNeedUpdateSourcesList();
                        OnNeedUpdateSoundUI();
                        break;
					default:
                        break;
                    }
                }
                OnNeedUpdateControlUI();
     
                return true;
            }
}
}
