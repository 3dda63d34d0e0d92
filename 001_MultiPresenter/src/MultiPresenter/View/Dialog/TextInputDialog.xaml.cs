/*
 * Dialog that requests focus for its one text box and closes with DialogResult true from its
 * button.
 */
using System.Windows;

namespace MultiPresenter.View.Dialog
{
    /// <summary>
    /// Interaction logic for TextInputDialog.xaml
    /// </summary>
    public partial class TextInputDialog : CustomDialogBase
    {
        public TextInputDialog()
        {
            InitializeComponent();
            tbText.Focus();
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
