using IEULite;
using MultiPresenter.View.MemorizedDevice;
using MultiPresenter.View.Dialog;
using MultiPresenter.Model.Common;
using MultiPresenter.Manager;
using MultiPresenter.Model.MemorizedDevice;
using System.Windows;
using MultiPresenter.Util;
using System.Drawing.Imaging;
using System.Windows.Interop;
using MultiPresenter.View;
using MultiPresenter.Properties;
using IEULite.Common;

namespace MultiPresenter.ViewModel.DisplayDeviceView.ConnectionSelect
{
    class SelectDeviceListItem : DeviceListItem
    {
        public SelectDeviceListItem()
        {
        }
    }
}
