/*
 * Hosts the connection tab, binding itself to a ConnectionViewModel that it creates with its own
 * dispatcher. The view model runs the lifecycle through LoadedCommand and UnloadedCommand and
 * signals the reload button animation through two events. The view answers those events by
 * starting or stopping a storyboard. Each time the view loads, it gives four popups fixed custom
 * placement callbacks. An import request from outside is passed straight to the view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MultiPresenter.Util.Extension;
using MultiPresenter.ViewModel.DisplayDeviceView;
using System.Windows.Controls.Primitives;

namespace MultiPresenter.View.DisplayDevice
{
  /// <summary>
  /// ConnectionView.xaml の相互作用ロジック
  /// </summary>
  public partial class ConnectionView: UserControl
  {
    ConnectionViewModel mViewModel;

    Storyboard mReloadAnimation;

    public ConnectionView()
    {
      // The view model is created and set as DataContext before InitializeComponent, so bindings
      // made while the XAML loads already resolve against it.
      this.mViewModel = new ConnectionViewModel( this.Dispatcher );
      this.DataContext = this.mViewModel;
      this.InitializeComponent();
      // The resource lookup yields null if the key is missing or is not a Storyboard, which is why
      // both animation handlers check for null.
      this.mReloadAnimation = this.Resources["ReloadAnimation"] as Storyboard;

      this.Loaded += this.ConnectionView_Loaded;
      this.Unloaded += this.ConnectionView_Unloaded;

      this.mViewModel.ReloadAnimationStart += this.MViewModel_ReloadAnimationStart;
      this.mViewModel.ReloadAnimationStop += this.MViewModel_ReloadAnimationStop;
    }

    void ConnectionView_Loaded(object sender, RoutedEventArgs e)
    {
      this.mViewModel.LoadedCommand.Execute(null);

      // Placement and callbacks are set again on every Loaded, not only once, so each reload of
      // the view reapplies the same layout rules.
      popupPinCode1.Placement = PlacementMode.Custom;
      popupPinCode2.Placement = PlacementMode.Custom;
      popupSelectDevice1.Placement = PlacementMode.Custom;
      popupSelectDevice2.Placement = PlacementMode.Custom;

      popupPinCode1.CustomPopupPlacementCallback = this.PopupPlacementPinCodeSideCenter;
      popupPinCode2.CustomPopupPlacementCallback = this.PopupPlacementBelowCenter;
      popupSelectDevice1.CustomPopupPlacementCallback = this.PopupPlacementIPSearchSideCenter;
      popupSelectDevice2.CustomPopupPlacementCallback = this.PopupPlacementBelowCenter;
    }

    void ConnectionView_Unloaded(object sender, RoutedEventArgs e)
    {
      this.mViewModel.UnloadedCommand.Execute( null );
    }

    void MViewModel_ReloadAnimationStart(object sender, System.EventArgs e)
    {
      if (this.mReloadAnimation != null)
      {
        // Passing true makes the storyboard controllable, which the Stop call in the stop handler
        // requires to halt it on the same button.
        this.mReloadAnimation.Begin( this.btnReload, true );
      }
    }

    void MViewModel_ReloadAnimationStop(object sender, System.EventArgs e)
    {
      if (this.mReloadAnimation != null)
      {
        this.mReloadAnimation.Stop( this.btnReload );
      }
    }

    #region クライアントアプリからリスト追加要求
    /// <summary>
    /// Returns quietly if the view model is absent; otherwise the file name goes to the view model
    /// unchanged.
    /// </summary>
    internal void RequestImportConnectionList(string fileName)
    {
      if (this.mViewModel == null)
      {
        return;
      }

      this.mViewModel.RequestImportConnectionList( fileName );
    }

    #endregion

    #region PopupPlacementCallback

    /// <summary>
    /// WPF tries the entries in order and uses the second only when the first does not fit on
    /// screen; offsets are relative to the target's top-left. For a 200x80 popup under a 100x30
    /// target, the first entry is (-50, 30), centred below, and the fallback is (-50, -80), centred
    /// above.
    /// </summary>
    CustomPopupPlacement[] PopupPlacementBelowCenter(Size popupSize, Size targetSize, Point offset)  // below
    {
      return new CustomPopupPlacement[2]
      {
          new CustomPopupPlacement( new Point(- popupSize.Width / 2.0 + targetSize.Width / 2.0, targetSize.Height), PopupPrimaryAxis.Vertical ),
          new CustomPopupPlacement( new Point(- popupSize.Width / 2.0 + targetSize.Width / 2.0, - popupSize.Height), PopupPrimaryAxis.Vertical ),  // above
      };
    }

    /// <summary>
    /// The same two centred positions as the below variant, but trying above first and below
    /// second.
    /// </summary>
    CustomPopupPlacement[] PopupPlacementAboveCenter(Size popupSize, Size targetSize, Point offset)  // above
    {
      return new CustomPopupPlacement[2]
      {
        new CustomPopupPlacement(new Point(- popupSize.Width / 2.0 + targetSize.Width / 2.0, - popupSize.Height), PopupPrimaryAxis.Vertical),
        new CustomPopupPlacement(new Point(- popupSize.Width / 2.0 + targetSize.Width / 2.0, targetSize.Height), PopupPrimaryAxis.Vertical),  // below
      };
    }

    /// <summary>
    /// Puts the popup beside the target with fixed pixel offsets. For a 200x80 popup and a 100x30
    /// target, the right-hand entry is x = 50 + 80 = 130 and y = -40 + 15 + 37 = 12. The left-hand
    /// fallback is x = -200 + 50 - 80 = -230 at the same y.
    /// </summary>
    CustomPopupPlacement[] PopupPlacementPinCodeSideCenter(Size popupSize, Size targetSize, Point offset)  // side pin code
    {
      return new CustomPopupPlacement[2]
      {
        new CustomPopupPlacement(new Point(targetSize.Width / 2.0 + 80, - popupSize.Height / 2.0 + targetSize.Height / 2.0 + 37), PopupPrimaryAxis.Horizontal),
        new CustomPopupPlacement(new Point(- popupSize.Width + targetSize.Width / 2.0 - 80, - popupSize.Height / 2.0 + targetSize.Height / 2.0 + 37), PopupPrimaryAxis.Horizontal)
      };
    }

    /// <summary>
    /// Puts the popup flush against the target's right edge, or else its left edge, vertically
    /// centred plus a fixed 4-pixel shift.
    /// </summary>
    CustomPopupPlacement[] PopupPlacementIPSearchSideCenter(Size popupSize, Size targetSize, Point offset)  // side search end thin
    {
      return new CustomPopupPlacement[2]
      {
        new CustomPopupPlacement(new Point(targetSize.Width, - popupSize.Height / 2.0 + targetSize.Height / 2.0 + 4), PopupPrimaryAxis.Horizontal),
        new CustomPopupPlacement(new Point(- popupSize.Width, - popupSize.Height / 2.0 + targetSize.Height / 2.0 + 4), PopupPrimaryAxis.Horizontal)
      };
    }
    #endregion
  }
}
