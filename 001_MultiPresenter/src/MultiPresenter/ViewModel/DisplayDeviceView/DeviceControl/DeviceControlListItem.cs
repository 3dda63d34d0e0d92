/*
 * A device list row for the control screen that adds a numeric device type.
 */
using MultiPresenter.ViewModel.DisplayDeviceView.ConnectionSelect;

namespace MultiPresenter.ViewModel.DisplayDeviceView.DeviceControl
{
    class DeviceControlListItem : DeviceListItem
    {
        public int DeviceType { get; set; }
    }
}
