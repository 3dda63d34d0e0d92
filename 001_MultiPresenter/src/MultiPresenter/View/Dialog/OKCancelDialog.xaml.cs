/*
 * A configurable confirm dialog. Setters fill in the message and button captions and show or hide
 * the cancel, neutral and checkbox parts; each button stores one of three outcomes in Result
 * before closing. Because neutral and cancel both set DialogResult false, callers must read Result
 * to tell them apart.
 */
using System.Windows;
using System.Windows.Input;
using MultiPresenter.Util;
using MultiPresenter.Manager;

namespace MultiPresenter.View.Dialog
{
    /// <summary>
    /// Interaction logic for OKCancelDialog.xaml
    /// </summary>
    public partial class OKCancelDialog : CustomDialogBase
    {
        public OKCancelDialog()
        {
            InitializeComponent();
            // Checkbox and neutral button start hidden, and the cancel button keeps its XAML
            // visibility until ShowCancel is set.
            ShowCheckMessage = false;
            ShowNeutral = false;
            // Starts as Cancel, so a close through the base close button reads as a cancel.
            Result = eResult.Cancel;
        }

        public enum eResult
        {
            Ok,
            Cancel,
            Neutral
        }

        /// <summary>
        /// Return sets only DialogResult true and leaves Result at its current value.
        /// </summary>
        void tbSecurityKey_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                DialogResult = true;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Result = eResult.Ok;
            this.DialogResult = true;
        }

        private void Neutral_Click(object sender, RoutedEventArgs e)
        {
            Result = eResult.Neutral;
            this.DialogResult = false;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Result = eResult.Cancel;
            this.DialogResult = false;
        }

        public string Message
        {
            set
            {
                tbMessage.Text = value;
            }
        }

        public string OKText
        {
            set
            {
                this.btnOk.Content = value;
            }
        }

        public string NeutralText
        {
            set
            {
                this.btnNeutral.Content = value;
            }
        }

        public bool ShowCancel
        {
            set
            {
                btnCancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool ShowNeutral
        {
            set
            {
                btnNeutral.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool ShowCheckMessage
        {
            set
            {
                panelCheckMessage.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string CheckMessage
        {
            set
            {
                tbCheckMessage.Content = value;
            }
        }

        public bool IsCheckMessageChecked
        {
            get
            {
                // IsChecked is a nullable bool, so .Value throws if the box ever holds the
                // indeterminate state.
                return tbCheckMessage.IsChecked.Value;
            }
        }

        /// <summary>
        /// Only the three button handlers change it after construction.
        /// </summary>
        public eResult Result { get; private set; }
    }
}
