/*
 * Dialog asking for a network security key: SSID fills the prompt text, SecurityKey reads the
 * password box, and the button closes it with DialogResult true.
 */
using System.Windows;

namespace MultiPresenter.View.Dialog
{
    /// <summary>
    /// Interaction logic for SecurityKeyInputDialog.xaml
    /// </summary>
    public partial class SecurityKeyInputDialog : CustomDialogBase
    {
        public SecurityKeyInputDialog()
        {
            InitializeComponent();
            pbSecurityKey.Focus();
        }

        public string SSID
        {
            // Write-only: the SSID is only formatted into the message and is not stored.
            set
            {
                tbMessage.Text = string.Format(Properties.Resources.IDS_CONNECTION_ENTER_SECURITY_KEY_FOR_SSID, value);
            }
        }

        public string SecurityKey
        {
            get
            {
                return pbSecurityKey.Password;
            }
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
