/*
 * Sends a PIN that matches no served device and checks that the failure event arrives. It then
 * asks for recovery, waits for that event, and checks how error codes map to messages.
 */
using System;
using System.IO;
using System.Linq;
using IEULite;
using MultiPresenter.Manager;
using MultiPresenter.Properties;
using Xunit;

namespace MultiPresenter.Tests
{
    public class EasyConnectionTests
    {
        // A PIN no device has goes to easy connection: it fails with the code this machine's Wi-Fi gives,
        // each code has its own message, and recovery (nothing changed) reports through its events.
        [Fact]
        public void PinWithoutDeviceReportsTheFailureAndItsMessage()
        {
            TestHost.Start("easyConnection");
            var manager = MP_SearchManager.SharedManager();
            string errorCode = null;
            bool recovered = false;
            // The handlers are kept in locals so that the same instances can be unsubscribed from
            // the shared manager afterwards.
            MP_SearchManager.FailToChangeNetworkEventHandler failed = (sender, e) => errorCode = e.ErrorCode;
            EventHandler recover = (sender, e) => recovered = true;
            manager.DidFailToChangeNetwork += failed;
            manager.DidRecoverNetwork += recover;

            // true only means the request was started; the outcome arrives later as an event, so
            // the test polls with WaitFor.
            Assert.True(manager.ChangeNetworkWithPIN("0042"));
            Assert.True(TestHost.WaitFor(() => errorCode != null));
            IEU_EasyConnection.sharedEasyConnection().recoverNetwork();
            Assert.True(TestHost.WaitFor(() => recovered));
            // Unsubscribes so that these handlers do not run during later tests that use the same
            // manager.
            manager.DidFailToChangeNetwork -= failed;
            manager.DidRecoverNetwork -= recover;

            // A network interface with a "wireless" subdirectory under /sys/class/net is a Wi-Fi
            // adapter. The expected code is checked only when no such adapter exists.
            if (!Directory.GetDirectories("/sys/class/net").Any(nic => Directory.Exists(Path.Combine(nic, "wireless"))))
            {
                Assert.Equal("EASY_CONNECTION_E_WIFI_SWITCH", errorCode);
                // EndsWith allows the full message to have text before the adapter message.
                Assert.EndsWith(Resources.IDS_NO_AVAILABLE_WIRELESS_NETWORK_ADAPTER_ERR_MSG, MP_SearchManager.GetConnectErrorMessage(errorCode));
            }
            var codes = new[] { "EASY_CONNECTION_E_WIFI_SWITCH", "EASY_CONNECTION_E_NOT_MATCH_PINCODE", "EASY_CONNECTION_E_NOT_FOUND_SSID",
                "EASY_CONNECTION_E_CANNOT_CHANGE_NETWORK", "EASY_CONNECTION_E_NOT_DHCP_SETTINGS" };
            // The five codes have to produce five different messages.
            Assert.Equal(codes.Length, codes.Select(MP_SearchManager.GetConnectErrorMessage).Distinct().Count());
        }
    }
}
