/*
 * Hosts the device screen: a row of tab radio buttons decides whether a ConnectionView or a
 * DeviceControlView fills the content holder. The chosen tab's index is kept in
 * RuntimeStatusManager, so a new instance reopens on the same tab. The screen also forwards import
 * requests to the connection view, lets the main window be dragged from its border, and shows or
 * hides the UI guide button based on App.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MultiPresenter.Util.Extension;
using MultiPresenter.Manager;
using MultiPresenter.ViewModel.DisplayDeviceView;

namespace MultiPresenter.View.DisplayDevice
{
  /// <summary>
  /// DisplayDeviceView.xaml の相互作用ロジック
  /// </summary>
  public partial class DisplayDeviceView: UserControl
  {
    public DisplayDeviceView()
    {
      this.InitializeComponent();

      // Restores the saved tab. If the index is past the last button, the first tab is checked
      // instead. For example, a saved index of 3 with two tabs selects tab 0.
      int index = RuntimeStatusManager.SharedManager().TargetDeviceTabIndex;
      var buttons = this.panelTabs.Children.OfType<RadioButton>();
      if (index < buttons.Count())
      {
        buttons.ElementAt( index ).IsChecked = true;
      }
      else if (buttons.Any())
      {
        buttons.First().IsChecked = true;
      }
    }

    internal void UpdateShowUIGuideButtonState()
    {
      App app = (App)System.Windows.Application.Current;
      bool isEnabled = app.ShowUiGuideEventEnabled();
      this.BtnShowUIGuide.Visibility = isEnabled ? Visibility.Visible : Visibility.Collapsed;
    }

    private void RadioButton_Checked(object sender, RoutedEventArgs e)
    {
      RadioButton radioButton = sender as RadioButton;
      UserControl view;
      // Only ConnectionButton gets a ConnectionView; any other tab button gets a new
      // DeviceControlView. A fresh view is built on every check.
      if (sender == this.ConnectionButton)
      {
        view = new ConnectionView();
      }
      else
      {
        view = new DeviceControlView();
      }

      // ContentHolder.Children.Clear(); とすると、表示されなくなる
      // http://stackoverflow.com/questions/4057081/first-chance-argumentoutofrangeexception-in-presentationframework-dll
      this.Dispatcher.BeginInvoke( new Action( () =>
      {
        this.ContentHolder.Child = view;
      } ) );

      // 選択したタブを保存する
      if (this.panelTabs.Children.Contains( radioButton ))
      {
        RuntimeStatusManager.SharedManager().TargetDeviceTabIndex = this.panelTabs.Children.IndexOf( radioButton );
      }
    }

    internal void ShowConnectionView()
    {
      var buttons = this.panelTabs.Children.OfType<RadioButton>();
      if (buttons.Any())
      {
        buttons.First().IsChecked = true;
      }
    }

    internal void RequestImportConnectionList(string fileName)
    {
      // The request is dropped when the current child is not a ConnectionView, for example while a
      // device control tab is shown.
      ConnectionView view = this.ContentHolder.Child as ConnectionView;
      if (view == null)
      {
        return;
      }

      view.RequestImportConnectionList( fileName );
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

      // DragMove does not return until the mouse button is released, so the flag is set only for
      // the length of the drag. Afterwards the window is moved back inside the display area.
      mainWindow.IsOtherWindowDragging = true;
      mainWindow.DragMove();
      mainWindow.IsOtherWindowDragging = false;
      mainWindow.MoveIntoDisplayArea();
    }

    private void BtnShowUIGuide_Click(object sender, RoutedEventArgs e)
    {
      ((App)System.Windows.Application.Current).ShowUIGuideButtonClicked();
    }
  }
}
