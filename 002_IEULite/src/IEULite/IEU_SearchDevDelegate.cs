/*
 * Callbacks for the start, update and finish of a device search, each taking an IEU_SearchDev,
 * plus a DelegateCall delegate type with the same signature.
 */
namespace IEULite
{
    public delegate void DelegateCall(IEU_SearchDev searchDev);

    public interface IEU_SearchDevDelegate
    {
        void didStartSearchDevices(IEU_SearchDev searchDev);
        void didUpdateSearchDevices(IEU_SearchDev searchDev);
        void didFinishSearchDevices(IEU_SearchDev searchDev);
    }
}
