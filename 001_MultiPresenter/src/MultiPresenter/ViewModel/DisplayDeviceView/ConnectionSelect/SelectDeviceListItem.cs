/*
 * Derives from DeviceListItem and adds nothing of its own. Its only member is an empty
 * parameterless constructor, so all behaviour comes from the base class.
 */
using IEULite;
using MultiPresenter.View.Dialog;
using MultiPresenter.Manager;
using System.Windows;
using MultiPresenter.Util;
using System.Drawing.Imaging;
using System.Windows.Interop;
using MultiPresenter.View;
using MultiPresenter.Properties;

namespace MultiPresenter.ViewModel.DisplayDeviceView.ConnectionSelect
{
    class SelectDeviceListItem : DeviceListItem
    {
        public SelectDeviceListItem()
        {
        }
    }
}
