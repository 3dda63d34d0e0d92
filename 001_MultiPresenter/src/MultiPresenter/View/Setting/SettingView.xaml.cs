/*
 * Settings screen whose tabs are the RadioButton children of panelTabs. Checking a tab builds its
 * page with a new view model, swaps it into ContentHolder and stores the tab's position in
 * RuntimeStatusManager. The constructor reads that position back, so the screen reopens on the
 * last tab. Dragging the header border moves the main window and then keeps it within the display
 * area.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MultiPresenter.Manager;
using MultiPresenter.ViewModel.SettingView;

namespace MultiPresenter.View.Setting
{
    /// <summary>
    /// SettingView.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingView : UserControl
    {
        public SettingView()
        {
            InitializeComponent();

            // A stored index past the end, such as 5 with four tabs, falls back to the first tab.
            var index = RuntimeStatusManager.SharedManager().SettingTabIndex;
            var buttons = this.panelTabs.Children.OfType<RadioButton>();
            if (index < buttons.Count()) {
                buttons.ElementAt(index).IsChecked = true;
            } else if (buttons.Any()) {
                buttons.First().IsChecked = true;
            }
        }

        #region ●タブ
        
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            UserControl view;

            var radioButton = sender as RadioButton;
            // Any sender that is not the picture, sound or search button, including a
            // non-RadioButton sender, gets the info page.
            if (radioButton == this.PictureButton) {
                view = new PictureSettingView();
                view.DataContext = new PictureSettingViewModel();

            } else if (radioButton == this.SoundButton) {
                view = new SoundSettingView();
                view.DataContext = new SoundSettingViewModel();


            } else if (radioButton == this.SearchButton) {
                view = new SearchSettingView();
                view.DataContext = new SearchSettingViewModel();

            } else {
                view = new InfoView();
                view.DataContext = new InfoViewModel();

            }

            // The swap is queued on the dispatcher, so it runs after the current Checked handling,
            // and any constructor in progress, has finished.
            this.Dispatcher.BeginInvoke(new Action(() => 
            {
                this.ContentHolder.Child = view;
            }));


            // The index counts only RadioButton children, which matches how the constructor looks
            // it up.
            var buttons = this.panelTabs.Children.OfType<RadioButton>().ToList();
            if (buttons.Contains(radioButton)) {
                RuntimeStatusManager.SharedManager().SettingTabIndex = buttons.IndexOf(radioButton);
            }

        }

        #endregion ●タブ

        #region ●ウィンドウドラッグ関連

        private void Border_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            var mainWindow = Application.Current.MainWindow as MainWindow;
            if (mainWindow == null)
                return;

            mainWindow.IsOtherWindowDragging = true;
            // DragMove does not return until the mouse is released, so the flag stays set for the
            // whole move.
            mainWindow.DragMove();
            mainWindow.IsOtherWindowDragging = false;

            // Once the drag ends, the window is moved back into the display area.
            mainWindow.MoveIntoDisplayArea();
        }

        #endregion ●ウィンドウドラッグ関連
    }
}
