/*
 * Code-behind for the device list. When its DataContext becomes a SelectDeviceListViewModel, load
 * and unload run that view model's commands; for the NormalSelect list type, loading also shows
 * the select-device guide and subscribes to the app's guide requests. A guide request scrolls to
 * the first item, then shows the guide with true instead of false.
 */
using MultiPresenter.ViewModel.DisplayDeviceView.ConnectionSelect;
using MultiPresenter.View.CustomPopup;
using MultiPresenter.View.CustomControl;
using MultiPresenter.Util.Extension;
using System;
using System.Windows;
using System.Windows.Controls;
using IEU_Device = IEULite.IEU_Device;

namespace MultiPresenter.View.DisplayDevice.ConnectionSelect
{
    /// <summary>
    /// Interaction logic for DeviceListView.xaml
    /// </summary>
    public partial class DeviceListView : System.Windows.Controls.UserControl
    {
        public DeviceListView()
        {
            InitializeComponent();
            DataContextChanged += DeviceListView_DataContextChanged;
        }

        private void DeviceListView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = DataContext as SelectDeviceListViewModel;
            if (vm != null)
            {
                // The lambdas capture the view model present at this change, and each DataContext
                // change adds another Loaded and Unloaded pair.
                this.Loaded += (s, arg) =>
                {
                    vm.LoadedCommand.Execute(this);
                    if (vm.ListType == SelectDeviceListViewModel.eListType.NormalSelect)
                    {
                        ((App)App.Current).ShowUIGuide(App.GuideType.SELECT_DEVICE, false);
                        ((App)App.Current).ShowUIGuideEvent += App_ShowUIGuideEvent;
                    }
                    // Not null-checked, so this view must sit inside a DisplayDeviceView.
                    this.FindAncestor<DisplayDeviceView>().UpdateShowUIGuideButtonState();
                };
                // Unloading removes the app subscription so the app stops calling into this view.
                this.Unloaded += (s, arg) =>
                {
                    vm.UnloadedCommand.Execute(this);
                    ((App)App.Current).ShowUIGuideEvent -= App_ShowUIGuideEvent;
                };
            }
        }

        private void App_ShowUIGuideEvent(object sender, EventArgs e)
        {
            // Guards the empty list, where Items[0] would throw.
            if (listBox.Items.Count > 0)
            {
                listBox.ScrollIntoView(listBox.Items[0]);
            }
            ((App)App.Current).ShowUIGuide(App.GuideType.SELECT_DEVICE, true);
        }

        /// <summary>
        /// Passes a file name to the view model for import; with no view model set, the request is
        /// dropped.
        /// </summary>
        internal void RequestImportConnectionList(string fileName)
        {
            SelectDeviceListViewModel vm = this.DataContext as SelectDeviceListViewModel;
            if (vm == null)
            {
                return;
            }
            vm.RequestImportConnectionList(fileName);
        }
    }
}
