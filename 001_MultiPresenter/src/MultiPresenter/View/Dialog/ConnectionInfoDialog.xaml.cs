/*
 * Shows one device's connection details. Assigning Device copies the name and IPv4 address into
 * text blocks, then shows the PIN code, SSID and security key, each with its caption, only when
 * that value is non-empty. Assigning null leaves every field as it was.
 */
using IEULite;
using System.Windows;

namespace MultiPresenter.View.Dialog
{
    /// <summary>
    /// Interaction logic for ConnectionInfoDialog.xaml
    /// </summary>
    public partial class ConnectionInfoDialog : CustomDialogBase
    {
        /// <summary>
        /// Holds the last device assigned through the Device setter.
        /// </summary>
        private IEU_Device mDevice;

        public ConnectionInfoDialog()
        {
            InitializeComponent();
        }

        public IEU_Device Device
        {
            set
            {
                mDevice = value;
                if (mDevice != null) {
                    IEU_ConnectonInfo connInfo = mDevice.connectionInfo;
                    tbDeviceName.Text = connInfo.name;
                    tbIPAddress.Text = connInfo.ipV4AddrStr;

                    // PIN code
                    var visible = string.IsNullOrEmpty(connInfo.pinCode) ? Visibility.Collapsed : Visibility.Visible;
                    // Caption and value share one visibility, so an empty PIN hides both; for
                    // example pinCode "" gives Collapsed and "1234" gives Visible.
                    tbPinCodeTitle.Visibility = visible;
                    tbPinCode.Visibility = visible;
                    // The text is written even when hidden, so a later empty value also clears the
                    // old one.
                    tbPinCode.Text = connInfo.pinCode;

                    // SSID
                    visible = string.IsNullOrEmpty(connInfo.ssid) ? Visibility.Collapsed : Visibility.Visible;
                    // The same visibility rule as the PIN applies to the SSID.
                    tbSSIDTitle.Visibility = visible;
                    tbSSID.Visibility = visible;
                    tbSSID.Text = connInfo.ssid;

                    // Security Key
                    visible = string.IsNullOrEmpty(connInfo.securityKey) ? Visibility.Collapsed : Visibility.Visible;
                    // The security key follows the same rule.
                    tbSecurityKeyTitle.Visibility = visible;
                    tbSecurityKey.Visibility = visible;
                    tbSecurityKey.Text = connInfo.securityKey;
                }
            }
        }
    }
}
