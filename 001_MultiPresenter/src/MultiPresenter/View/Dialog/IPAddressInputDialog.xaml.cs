/*
 * Asks for an IP address and closes with DialogResult true only when MP_SearchManager accepts the
 * text, whether from Return in the box or the button; otherwise an error line shows until the text
 * changes. It also runs a guide popup: on load it opens unless preferences record it as seen, and
 * any key press, left click or window move hides it and marks it seen. While loaded it listens for
 * the app's ShowUIGuideEvent to reopen the guide, and the popup prefers a place below its target,
 * else above.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MultiPresenter.Manager;
using MultiPresenter.Util;
using MultiPresenter.Util.Extension;

namespace MultiPresenter.View.Dialog
{
    /// <summary>
    /// Interaction logic for IPAddressInputDialog.xaml
    /// </summary>
    public partial class IPAddressInputDialog : CustomDialogBase
    {
        public IPAddressInputDialog()
        {
            InitializeComponent();
            // Hidden rather than Collapsed keeps the error line's space, so showing it later does
            // not resize the layout.
            this.tbErrorMessage.Visibility = Visibility.Hidden;
            tbAddress.Focus();
            Loaded += IPAddressInputDialog_Loaded;
            Unloaded += IPAddressInputDialog_Unloaded;
            PreviewMouseLeftButtonDown += IPAddressInputDialog_MouseLeftButtonDown;
            PreviewKeyDown += IPAddressInputDialog_PreviewKeyDown;
            // WPF takes the placements from this callback in order.
            PopupUIGuide.CustomPopupPlacementCallback = PopupPlacementBelowCenter;
        }

        /// <summary>
        /// Preview events fire before any child handles the key, so every key press closes the
        /// guide.
        /// </summary>
        private void IPAddressInputDialog_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            HideUIGuide();
        }

        private void IPAddressInputDialog_LocationChanged(object sender, EventArgs e)
        {
            HideUIGuide();
        }

        private void IPAddressInputDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Shows the guide on first use only; HideUIGuide writes the flag this reads.
            if (!PreferenceManager.SharedPreference().IsShowedUIGuide(App.GuideType.IP_ADDRESS))
            {
                ShowUIGuide();
            }
            // If no ancestor window or no btnUIGuide part is found, the button keeps its template
            // visibility.
            var parent = this.FindAncestor<Window>();
            var btn = parent?.Template.FindName("btnUIGuide", parent) as Button;
            if (btn != null)
            {
                btn.Visibility = Visibility.Visible;
            }
            ((App)App.Current).ShowUIGuideEvent += App_ShowUIGuideEvent;
        }

        private void ShowUIGuide()
        {
            PopupUIGuide.IsOpen = true;
            // Window moves are watched only once the popup has opened, so that dragging the dialog
            // dismisses it.
            LocationChanged += IPAddressInputDialog_LocationChanged;
        }

        private void IPAddressInputDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            ((App)App.Current).ShowUIGuideEvent -= App_ShowUIGuideEvent;
        }

        private void App_ShowUIGuideEvent(object sender, EventArgs e)
        {
            ((App)App.Current).ShowUIGuide(App.GuideType.IP_ADDRESS, true);
            // The app-level call is made with true before the local popup reopens.
            ShowUIGuide();
        }

        void IPAddressInputDialog_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideUIGuide();
        }

        void HideUIGuide()
        {
            PopupUIGuide.IsOpen = false;
            // Any hide counts as seen, even a key press while the popup was already closed.
            PreferenceManager.SharedPreference().SetShowedUIGuide(App.GuideType.IP_ADDRESS, true);
            ((App)App.Current).HideUIGuide();
        }

        void tbAddress_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Return))
            {
                CheckIPAddress();
            }
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            CheckIPAddress();
        }

        void CheckIPAddress()
        {
            var manager = MP_SearchManager.SharedManager();
            // Validation rules live entirely in MP_SearchManager.IsValidIpAddress.
            if (manager.IsValidIpAddress(tbAddress.Text))
            {
                this.tbErrorMessage.Visibility = Visibility.Hidden;
                // Closes the modal dialog with true; the caller reads tbAddress for the value.
                base.DialogResult = true;
            }
            else
            {
                this.tbErrorMessage.Visibility = Visibility.Visible;
                // Focus goes back to the box so the user can correct the text at once.
                tbAddress.Focus();
            }
        }

        void tbAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.tbErrorMessage.Visibility = Visibility.Hidden;
        }

        CustomPopupPlacement[] PopupPlacementBelowCenter(Size popupSize, Size targetSize, Point offset)
        {
            // Both placements center the popup horizontally on the target: with a popup width of
            // 200 and a target width of 100, x is -50. The first puts it at the target's bottom
            // edge (y = target height), and the second, used when the first does not fit, puts it
            // above (y = -popup height).
            return new CustomPopupPlacement[]
            {
                new CustomPopupPlacement(new Point(-popupSize.Width / 2 + targetSize.Width / 2, targetSize.Height), PopupPrimaryAxis.Vertical),
                new CustomPopupPlacement(new Point(-popupSize.Width / 2 + targetSize.Width / 2, -popupSize.Height), PopupPrimaryAxis.Vertical)
            };
        }
    }
}
