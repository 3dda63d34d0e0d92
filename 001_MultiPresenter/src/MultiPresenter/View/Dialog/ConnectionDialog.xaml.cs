/*
 * A message dialog that can be kept open: while CanClose is false the Closing handler cancels
 * every close, including the one the base close button triggers by setting DialogResult, and
 * ShowCancel shows or collapses the cancel button.
 */
using System.ComponentModel;
using System.Windows;
using MultiPresenter.Util;
using MultiPresenter.Manager;

namespace MultiPresenter.View.Dialog
{
    /// <summary>
    /// Interaction logic for ConnectionDialog.xaml
    /// </summary>
    public partial class ConnectionDialog : CustomDialogBase
    {
        public ConnectionDialog()
        {
            InitializeComponent();
            // Defaults to closable with a visible cancel button, so callers only change these to
            // lock the dialog.
            CanClose = true;
            ShowCancel = true;
        }

        public string Message
        {
            set
            {
                tbMessage.Text = value;
            }
        }

        public bool ShowCancel
        {
            set
            {
                btnCancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool CanClose { get; set; }

        void CustomDialogBase_Closing(object sender, CancelEventArgs e)
        {
            if (!CanClose)
            {
                e.Cancel = true;
            }
        }
    }
}
