using MultiPresenter.Manager;

namespace MultiPresenter.Util
{
    static class IEUDeviceUtil
    {
        /// <summary>
        /// Address of the device's web page.
        /// </summary>
        public static string GetWebSharingUrl(string ipAddress)
        {
            // The port is read from preferences on each call, and the result always ends with a
            // slash after the port.
            return string.Format("http://{0}:{1}/", ipAddress, PreferenceManager.SharedPreference().HttpPort);
        }
    }
}
