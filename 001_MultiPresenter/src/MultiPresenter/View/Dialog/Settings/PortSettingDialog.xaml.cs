/*
 * Edits the device-search and PJC ports. It loads the saved values into the text boxes and, on
 * confirm, saves both and closes with DialogResult true.
 */
using System.Windows;
using IEULite;

namespace MultiPresenter.View.Dialog.Settings
{
    /// <summary>
    /// SDKの検索ポートと機器制御(PJC)ポートの設定（次回起動時から有効）
    /// </summary>
    public partial class PortSettingDialog : CustomDialogBase
    {
        public PortSettingDialog()
        {
            InitializeComponent();
            tbSearchPort.Text = IEU_SearchDev.sharedSearchDevice().loadPort().ToString();
            tbPJCPort.Text = IEU_PJC.sharedPJC().loadPort().ToString();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ushort searchPort, pjcPort;
            // Only 1 to 65535 passes: ushort.TryParse rejects text, negatives and values above
            // 65535, and zero is refused. The bad field gets focus and nothing is saved.
            if (!ushort.TryParse(tbSearchPort.Text, out searchPort) || searchPort == 0)
            {
                tbSearchPort.Focus();
                return;
            }
            if (!ushort.TryParse(tbPJCPort.Text, out pjcPort) || pjcPort == 0)
            {
                tbPJCPort.Focus();
                return;
            }
            IEU_SearchDev.sharedSearchDevice().savePort(searchPort);
            IEU_PJC.sharedPJC().savePort(pjcPort);
            DialogResult = true;
        }
    }
}
