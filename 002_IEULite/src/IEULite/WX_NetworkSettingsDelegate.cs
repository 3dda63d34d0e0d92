/*
 * Callbacks raised when a network's IP address or SSID changes.
 */
namespace IEULite
{
	public delegate void WX_NetworkSettingsDelegateCall();

	public interface WX_NetworkSettingsDelegate
	{
		void didChangeIpAddress();
		void didChangeSSID();
	}
}
