/*
 * Connects the latency slider to a SoundSettingViewModel found in DataContext. It marks the
 * default latency on a canvas and pushes slider values to LatencyValue, holding back intermediate
 * values during a drag. Nothing is written until Loaded has found the view model.
 */
using System.Windows;
using System.Windows.Controls;
using MultiPresenter.ViewModel.SettingView;

namespace MultiPresenter.View.Setting
{
  /// <summary>
  /// SoundSettingView.xaml の相互作用ロジック
  /// </summary>
  public partial class SoundSettingView: UserControl
  {
    /// <summary>
    /// Stays true until Loaded finds a SoundSettingViewModel. If none is found, ChangeLatency never
    /// writes anything.
    /// </summary>
    private bool mIsLoading;

    private bool dragStarted = false;

    public SoundSettingView()
    {
      this.mIsLoading = true;

      this.InitializeComponent();

      this.Loaded += this.SoundSettingView_Loaded;
    }

    void SoundSettingView_Loaded(object sender, RoutedEventArgs e)
    {
      SoundSettingViewModel viewModel = this.DataContext as SoundSettingViewModel;
      if (viewModel == null)
      {
        return;
      }

      // デフォルト値の位置に設定する
      double x = ( viewModel.DefaultAudioLatency - LatencySlider.Minimum ) / ( LatencySlider.Maximum - LatencySlider.Minimum ) * DefaultLatencyCanvas.ActualWidth;
      Canvas.SetLeft( DefaultLatencyPolygon, x );

      this.mIsLoading = false;
    }

    private void LatencySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      if (dragStarted)
      {
        return;
      }
      this.ChangeLatency( e.NewValue );
    }

    private void LatencySlider_DragStarted(object sender, RoutedEventArgs e)
    {
      dragStarted = true;
    }

    private void LatencySlider_DragCompleted(object sender, RoutedEventArgs e)
    {
      dragStarted = false;
      this.ChangeLatency( ( (Slider)sender ).Value );
    }

    private void ChangeLatency(double latency)
    {
      if (this.mIsLoading)
      {
        return;
      }

      SoundSettingViewModel viewModel = this.DataContext as SoundSettingViewModel;
      if (viewModel == null)
      {
        return;
      }

      // The fraction is truncated to an integer.
      viewModel.LatencyValue = (int)latency;
    }
  }
}
