/*
 * Callbacks for switching to an easy-connection network and restoring the previous one: before,
 * after, failure with an error code, cancellation, and a password request for an SSID.
 */
namespace IEULite
{
	public interface IEU_EasyConnectionDelegate
	{
		void willChangeNetwork();
		void didChangeNetwork();
		void didFailToChangeNetwork(string errorCode);
		void didCancelToChangeNetwork(bool result);
		void requestToEnterPassword(string ssid);
		void willRecoverNetwork();
		void didRecoverNetwork();
		void didFailToRecoverNetwork(string errorCode);
	}
}
