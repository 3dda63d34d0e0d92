/*
 * Shows a QR code for the current Wi-Fi connection, rendered at the device's pixel density, and
 * holds the toggle for the "show QR after connection" preference. The code is produced once on
 * Loaded as a System.Drawing bitmap and converted into a WPF BitmapImage through an in-memory BMP.
 * Both check states of the toggle write the preference and save it at once.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using MultiPresenter.Manager;
using MultiPresenter.Util.Extension;
using IEULite;
using System.IO;
using MultiPresenter.View.DisplayDevice;
using System.Drawing.Imaging;

namespace MultiPresenter.View.QR
{
  /// <summary>
  /// QRCodeView.xaml の相互作用ロジック
  /// </summary>
  public partial class QRCodeView: UserControl
  {
    public QRCodeView()
    {
      this.InitializeComponent();

      // The initial state is set before the handlers are attached, so loading the stored value
      // does not trigger a save.
      this.btnDisplayQR.IsChecked = PreferenceManager.SharedPreference().ShowQRAfterConnection;
      this.btnDisplayQR.Checked += this.btnDisplayQR_Checked;
      this.btnDisplayQR.Unchecked += this.btnDisplayQR_Checked;

      this.Loaded += this.QRCodeView_Loaded;
    }

    private void QRCodeView_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        Point dpiScaleFactor = imgQR.GetDpiScaleFactor();

        IEU_EasyConnection easyConnection = IEU_EasyConnection.sharedEasyConnection();
        // Turns the layout width into pixels. For example, a width of 150 at a 1.5 scale asks for
        // a 225-pixel code. The width is truncated to an integer before scaling.
        double qrSize = (int)imgQR.Width * dpiScaleFactor.X;
        var qrBitmap = easyConnection.connectedWiFiQR( (int)qrSize );

        if (qrBitmap == null)
        {
          return;
        }

        var image = new BitmapImage();
        using (var stream = new System.IO.MemoryStream())
        {
          qrBitmap.Save( stream, ImageFormat.Bmp );
          qrBitmap.Dispose();
          stream.Position = 0;

          image.BeginInit();
          image.StreamSource = stream;
          // OnLoad decodes every pixel during EndInit, so the image stays valid after the using
          // block disposes the stream.
          image.CacheOption = BitmapCacheOption.OnLoad;
          image.EndInit();
        }

        imgQR.Source = image;

        // Converts the pixel size back to layout units, so 225 pixels at a 1.5 scale gives 150
        // again.
        imgQR.Width = image.PixelWidth / dpiScaleFactor.X;
        imgQR.Height = image.PixelHeight / dpiScaleFactor.X;
      }
      catch (Exception)
      {
      }
    }

    private void Border_PreviewMouseMove(object sender, MouseEventArgs e)
    {
      if (e.LeftButton != MouseButtonState.Pressed)
      {
        return;
      }

      MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
      if (mainWindow == null)
      {
        return;
      }

      mainWindow.IsOtherWindowDragging = true;
      mainWindow.DragMove();
      mainWindow.IsOtherWindowDragging = false;
      mainWindow.MoveIntoDisplayArea();
    }

    /// <summary>
    /// Handles both Checked and Unchecked; any state other than true is stored as false.
    /// </summary>
    private void btnDisplayQR_Checked(object sender, RoutedEventArgs e)
    {
      PreferenceManager.SharedPreference().ShowQRAfterConnection = this.btnDisplayQR.IsChecked == true;
      PreferenceManager.SharedPreference().Save();
    }
  }
}
