/*
 * Connects the picture-settings sliders to PictureSettingViewModel and places markers for the
 * default quality and frame rate on their canvases. When the slider is clicked or changed by
 * keyboard, ValueChanged writes the new value at once. During a thumb drag the intermediate values
 * are ignored, and the final value is written once on DragCompleted. mIsLoading blocks all writes
 * until Loaded has found the view model and placed the markers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MultiPresenter.Manager;
using MultiPresenter.ViewModel.SettingView;

namespace MultiPresenter.View.Setting
{
    /// <summary>
    /// PictureSettingView.xaml の相互作用ロジック
    /// </summary>
    public partial class PictureSettingView : UserControl
    {
        /// <summary>
        /// Stays true until Loaded finds a PictureSettingViewModel. If it never does, ChangeQuality
        /// and ChangeFrameRate never write anything.
        /// </summary>
        private bool mIsLoading = true;


        #region ●画質

        /// <summary>
        /// True between DragStarted and DragCompleted of the quality slider's thumb, so the value
        /// is not written on every tick of the drag.
        /// </summary>
        private bool qualityDragStarted;

        #endregion ●画質

        #region ●フレームレート

        private bool frameRateDragStarted;

        #endregion ●フレームレート


        #region ■初期化

        public PictureSettingView()
        {
            mIsLoading = true;
            InitializeComponent();

            Loaded += PictureSettingView_Loaded;

            
            var os = Environment.OSVersion;
            // Any OS version other than 6.1 collapses the panel, so it takes no layout space.
            if (!(os.Version.Major == 6 && os.Version.Minor == 1)) {
                //Windows 7以外

                panelWindows7Only.Visibility = Visibility.Collapsed;
            }
        }

        #endregion ■初期化


        private void PictureSettingView_Loaded(object sender, RoutedEventArgs e)
        {
            // 初期状態をセット
            var vm = this.DataContext as PictureSettingViewModel;
            // Returning here leaves mIsLoading true, so later slider changes are not written
            // either.
            if (vm == null)
                return;
            
            // Marker placement waits for Loaded because it scales by the canvases' ActualWidth,
            // which is zero before layout.
            this.SetDefaultImageQuality(vm.DefaultImageQuality);
            this.SetDefaultMaxCaptureRate(vm.DefaultMaxCaptureRate);


            mIsLoading = false;
        }


        private void SetDefaultImageQuality(int defaultImageQuality)
        {
            // The quality is divided by the slider's range as a double, so the result is a
            // fraction with no integer truncation. With range 0–100, quality 80 and a canvas 200
            // wide, the marker goes to 80/100*200 = 160.
            var left = defaultImageQuality / (ImageQualitySlider.Maximum - ImageQualitySlider.Minimum) * DefaultImageQualityCanvas.ActualWidth;
            Canvas.SetLeft(DefaultImageQualityPolygon, left);
        }

        private void SetDefaultMaxCaptureRate(int defaultMaxCaptureRate)
        {
            // Maps Minimum..Maximum linearly onto 0..ActualWidth. For example, with range 1–31,
            // rate 16 and a canvas 300 wide: (16-1)/30*300 = 150.
            var left = (defaultMaxCaptureRate - FrameRateSlider.Minimum) / (FrameRateSlider.Maximum - FrameRateSlider.Minimum) * DefaultFrameRateCanvas.ActualWidth;
            Canvas.SetLeft(DefaultFrameRatePolygon, left);
        }

        #region ●画質

        private void QualitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // While the thumb is being dragged, the value is written once by DragCompleted
            // instead.
            if (qualityDragStarted)
                return;

            this.ChangeQuality(e.NewValue);
        }

        private void QualitySlider_DragStarted(object sender, RoutedEventArgs e)
        {
            qualityDragStarted = true;
        }

        private void QualitySlider_DragCompleted(object sender, RoutedEventArgs e)
        {
            qualityDragStarted = false;
            var slider = sender as Slider;
            // Writes the value the thumb was released at, because the ValueChanged events during
            // the drag were skipped.
            this.ChangeQuality(slider.Value);
        }

        private void ChangeQuality(double quality)
        {
            if (mIsLoading)
                return;

            var pvm = this.DataContext as PictureSettingViewModel;
            if (pvm == null)
                return;

            // The cast truncates, so 72.9 becomes 72.
            pvm.ImageQuality = (int)quality;
        }

        #endregion ●画質


        #region ●フレームレート

        private void FrameRateSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (frameRateDragStarted)
                return;

            this.ChangeFrameRate(e.NewValue);
        }

        private void FrameRateSlider_DragStarted(object sender, RoutedEventArgs e)
        {
            frameRateDragStarted = true;
        }

        private void FrameRateSlider_DragCompleted(object sender, RoutedEventArgs e)
        {
            frameRateDragStarted = false;
            var slider = sender as Slider;
            this.ChangeFrameRate(slider.Value);
        }

        private void ChangeFrameRate(double frameRate)
        {
            if (mIsLoading)
                return;

            var pvm = this.DataContext as PictureSettingViewModel;
            if (pvm == null)
                return;

            // Same truncation as quality: 29.6 becomes 29.
            pvm.MaxFrameRate = (int)frameRate;
        }

        #endregion ●フレームレート

    }
}
