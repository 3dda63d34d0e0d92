/*
 * Lets the user choose among devices that share one PIN code. The constructor shows the PIN in a
 * caption and turns each device into a SelectDeviceListItem carrying its name, address,
 * resolution, search state and availability. The first selection change stores the chosen device
 * and closes with true.
 */
using IEULite;
using MultiPresenter.Properties;
using MultiPresenter.ViewModel.DisplayDeviceView.ConnectionSelect;
using System.Collections.Generic;
using System.Windows.Controls;

namespace MultiPresenter.View.Dialog
{
    /// <summary>
    /// Interaction logic for PINCodeConflictDialog.xaml
    /// </summary>
    public partial class PINCodeConflictDialog : CustomDialogBase
    {
        public IEU_Device SelectedDevice { get; private set; }

        public PINCodeConflictDialog(string pinCode, IEU_Device[] devices)
        {
            InitializeComponent();
            // Produces a caption such as "(label: 1234)", with the label text taken from the
            // resources.
            tbPINCode.Text = string.Format("({0}: {1})", MultiPresenter.Properties.Resources.IDS_INFO_PIN_CODE, pinCode);

            List<SelectDeviceListItem> items = new List<SelectDeviceListItem>();
            // A null array throws here; an empty one leaves the list empty.
            foreach (IEU_Device device in devices)
            {
                items.Add(new SelectDeviceListItem
                {
                    DeviceName = device.name,
                    IPAddress = device.ipV4AddrStr,
                    Resolution = device.strResolution,
                    Status = device.searchStateStr,
                    DeviceInfo = device,
                    IsAvailable = device.isAvailable()
                });
            }
            lbDevices.ItemsSource = items;
        }

        void ListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Any selection change closes the dialog, so a selection cleared to null still returns
            // true with SelectedDevice null.
            this.SelectedDevice = ((sender as ListBox)?.SelectedItem as SelectDeviceListItem)?.DeviceInfo;
            this.DialogResult = true;
        }
    }
}
