/*
 * Defines the contract that backs the PIN entry view, and the view that drives it. On load the
 * view subscribes to the app-wide AppKeyDown event and calls Loaded on its DataContext when that
 * implements IPINCodeView; on unload it undoes both. While loaded, digit keys from the main row or
 * numeric keypad, C and Backspace become key strings passed to KeyPadPressed. Any other key, or a
 * DataContext without the interface, is ignored.
 */
using MultiPresenter.Util.Extension;
using MultiPresenter.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MultiPresenter.View.DisplayDevice.ConnectionSelect
{
    /// <summary>
    /// Implemented by the view model set as the PINCodeView's DataContext, which receives its
    /// lifecycle calls and every key string.
    /// </summary>
    public interface IPINCodeView
    {
        /// <summary>
        /// View load callback
        /// </summary>
        void Loaded();

        /// <summary>
        /// View unload callback
        /// </summary>
        void Unloaded();

        /// <summary>
        /// Key pad button pressed.
        /// </summary>
        /// <param name="key">Pressed button key string</param>
        void KeyPadPressed(string key);
    }


    /// <summary>
    /// Interaction logic for PINCodeView.xaml
    /// </summary>
    public partial class PINCodeView : System.Windows.Controls.UserControl
    {
        public PINCodeView()
        {
            InitializeComponent();
            Loaded += PINCodeView_Loaded;
            Unloaded += PINCodeView_Unloaded;
        }

        /// <summary>
        /// Shows or collapses the header panel above the PIN entry.
        /// </summary>
        public bool ShowPINCodeHeader
        {
            set
            {
                panelPinCodeHeader.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        private void PINCodeView_Loaded(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            if (app != null)
            {
                // The app event holds a reference to this view until Unloaded removes the handler.
                app.AppKeyDown += new KeyEventHandler(App_AppKeyDown);
            }
            IPINCodeView ipcView = this.DataContext as IPINCodeView;
            if (ipcView != null)
            {
                ipcView.Loaded();
                // Show guide button
                this.FindAncestor<DisplayDeviceView>()?.UpdateShowUIGuideButtonState();
            }
        }

        private void PINCodeView_Unloaded(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            if (app != null)
            {
                app.AppKeyDown -= App_AppKeyDown;
            }
            IPINCodeView ipcView = this.DataContext as IPINCodeView;
            if (ipcView != null)
            {
                ipcView.Unloaded();
            }
        }

        /// <summary>
        /// The DataContext is read again on each key, so a replaced view model gets the keys that
        /// follow.
        /// </summary>
        private void App_AppKeyDown(object sender, KeyEventArgs e)
        {
            var ipcView = this.DataContext as IPINCodeView;
            if (ipcView == null)
            {
                return;
            }
            // e.Handled is never set, so every key still reaches the app's other handlers.
            switch (e.Key)
            {
                // Main-row and numeric-keypad digits map to the same string; for example NumPad7
                // and D7 both send "7".
                case Key.D0:
                case Key.NumPad0:
                    ipcView.KeyPadPressed("0");
                    break;
                case Key.D1:
                case Key.NumPad1:
                    ipcView.KeyPadPressed("1");
                    break;
                case Key.D2:
                case Key.NumPad2:
                    ipcView.KeyPadPressed("2");
                    break;
                case Key.D3:
                case Key.NumPad3:
                    ipcView.KeyPadPressed("3");
                    break;
                case Key.D4:
                case Key.NumPad4:
                    ipcView.KeyPadPressed("4");
                    break;
                case Key.D5:
                case Key.NumPad5:
                    ipcView.KeyPadPressed("5");
                    break;
                case Key.D6:
                case Key.NumPad6:
                    ipcView.KeyPadPressed("6");
                    break;
                case Key.D7:
                case Key.NumPad7:
                    ipcView.KeyPadPressed("7");
                    break;
                case Key.D8:
                case Key.NumPad8:
                    ipcView.KeyPadPressed("8");
                    break;
                case Key.D9:
                case Key.NumPad9:
                    ipcView.KeyPadPressed("9");
                    break;
                // Only the C key sends a letter; other letter keys fall through and are ignored.
                case Key.C:
                    ipcView.KeyPadPressed("C");
                    break;
                // Backspace sends the left-arrow character "←" rather than a control code.
                case Key.Back:
                    ipcView.KeyPadPressed("←");
                    break;
            }
        }
    }
}
