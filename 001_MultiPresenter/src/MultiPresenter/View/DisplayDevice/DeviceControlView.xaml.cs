/*
 * Drives the device control tab: it builds its own DeviceControlViewModel and keeps the volume
 * slider and the view model's Volume in step in both directions. During a slider drag, value
 * changes are held back and the final value is sent once on release. Reload animation events from
 * the view model are posted to the view's dispatcher before the storyboard is touched.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MultiPresenter.ViewModel.DisplayDeviceView;
using MultiPresenter.Util.Extension;
using System.ComponentModel;

namespace MultiPresenter.View.DisplayDevice
{
  /// <summary>
  /// DeviceControlView.xaml の相互作用ロジック
  /// </summary>
  public partial class DeviceControlView: UserControl
  {
    private DeviceControlViewModel mViewModel;

    private Storyboard mReloadAnimation;

    public DeviceControlView()
    {
      this.mViewModel = new DeviceControlViewModel( this.Dispatcher );
      this.DataContext = this.mViewModel;
      this.InitializeComponent();
      this.mReloadAnimation = this.Resources["ReloadAnimation"] as Storyboard;


      this.Loaded += this.DeviceView_Loaded;
      this.Unloaded += this.DeviceView_Unloaded;

      this.mViewModel.ReloadAnimationStart += this.MViewModel_ReloadAnimationStart;
      this.mViewModel.ReloadAnimationStop += this.MViewModel_ReloadAnimationStop;

      // 画面側の値と合わせる
      this.mViewModel.PropertyChanged += MViewModel_PropertyChanged;
    }

    void DeviceView_Loaded(object sender, RoutedEventArgs e)
    {
      this.mViewModel.LoadedCommand.Execute( null );

      // Refreshes the guide button on the enclosing DisplayDeviceView once this tab's content is
      // loaded.
      this.FindAncestor<DisplayDeviceView>().UpdateShowUIGuideButtonState();
    }

    void DeviceView_Unloaded(object sender, RoutedEventArgs e)
    {
      this.mViewModel.UnloadedCommand.Execute( null );
    }
    void MViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == DeviceControlViewModel.VolumePropertyName)
      {
        this.VolumeSlider.Value = this.mViewModel.Volume;
      }
    }

    #region DragStarted
    /// <summary>
    /// True between DragStarted and DragCompleted. While it is set, intermediate slider values are
    /// not sent.
    /// </summary>
    private bool dragStarted = false;

    private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      if (dragStarted)
      {
        return;
      }

      // ここで音量を実機に反映する。
      if (this.mViewModel.Volume == e.NewValue)
      {
        return;
      }

      this.ChangeVolume( e.NewValue );
    }

    private void Slider_DragStarted(object sender, RoutedEventArgs e)
    {
      dragStarted = true;
    }

    private void Slider_DragCompleted(object sender, RoutedEventArgs e)
    {
      dragStarted = false;
      // Sends the slider's final position once, because every change during the drag was ignored.
      this.ChangeVolume( ( (Slider)sender ).Value );
    }

    private void ChangeVolume(double volume)
    {
      var viewModel = DataContext as DeviceControlViewModel;
      if (viewModel == null)
      {
        return;
      }

      // The fraction is truncated, so a slider value of 42.7 sends 42.
      viewModel.ChangeVolume( (int)volume );
    }
    #endregion

    /// <summary>
    /// Keeps the newly selected item visible; a cleared selection is ignored.
    /// </summary>
    private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var list = sender as System.Windows.Controls.ListBox;
      if (list == null || list.SelectedItem == null)
      {
        return;
      }

      list.ScrollIntoView( list.SelectedItem );
    }

    void MViewModel_ReloadAnimationStart(object sender, EventArgs e)
    {
      // Runs the storyboard call on this view's dispatcher instead of on whichever thread raised
      // the event.
      DispatcherExtension.BeginInvoke( this.Dispatcher, new Action( () =>
      {
        if (this.mReloadAnimation != null)
        {
          this.mReloadAnimation.Begin( this.btnReload, true );
        }
      } ) );
    }

    void MViewModel_ReloadAnimationStop(object sender, EventArgs e)
    {
      DispatcherExtension.BeginInvoke( this.Dispatcher, new Action( () =>
      {
        if (this.mReloadAnimation != null)
        {
          this.mReloadAnimation.Stop( this.btnReload );
        }
      } ) );
    }
  }
}
