/*
 * Callback shapes for IEU_ITS. There are four delegate types, one for each kind of argument:
 * prepare status, bool, device index and quality. The interface has one bool-returning method per
 * event, and each takes exactly one of those argument kinds. A method fits the delegate with the
 * same argument; for example, didDeviceJoined matches ITS_DelegateCallWithPjIndex and
 * didChangedConnectionQuality matches ITS_DelegateCallWithQuality.
 */
namespace IEULite
{
    public delegate bool ITS_DelegateCallWithPrepareStatus ( IEU_ITS.ITS_PrepareStatus status );
    public delegate bool ITS_DelegateCallWithStatus ( bool status );
    public delegate bool ITS_DelegateCallWithPjIndex ( int pjIndex );
    public delegate bool ITS_DelegateCallWithQuality ( int quality );

    public interface IEU_ITSDelegate
    {
        bool didEndPrepareAllDevices ( IEU_ITS.ITS_PrepareStatus status );
        bool didInterrupted ( bool status );
        bool didPowerOnDevices ( bool status );
        bool didAllDevicesRunningAll ( bool status );
        bool didDevicesPowerOff ( int pjIndex );
        bool didDeviceJoined ( int pjIndex );
        bool didDeviceSuspended ( int pjIndex );
        bool didDeviceResumed ( int pjIndex );
        bool didDeviceResumed1st ( int pjIndex );
        bool didDeviceDisconnected ( int pjIndex );
        bool didDeviceDisconnectedAll ( int pjIndex );
        bool didLostAllDevices ( int pjIndex );
        bool didDisplayChanged ( int pjIndex );
        bool didViewChanged ( int pjIndex );
        bool didCapsChanged ( int pjIndex );
        bool didChangedConnectionQuality ( int quality );
    }
}
