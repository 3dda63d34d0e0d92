/*
 * Dialog for viewing and editing connection lists. It binds to its view model, passes the tree
 * selection to it, and runs the open and save file dialogs that import and export .ncp files. Any
 * edit in progress is cancelled when the dialog closes.
 */
using System.Linq;
using System.Windows;
using IEULite;
using Microsoft.Win32;
using MultiPresenter.ViewModel.Dialog.ConnectionList;

namespace MultiPresenter.View.Dialog.ConnectionList
{
    /// <summary>
    /// Interaction logic for ConnectionListDialog.xaml
    /// </summary>
    public partial class ConnectionListDialog : CustomDialogBase
    {
        /// <summary>
        /// One filter serves both file dialogs; Export also sets DefaultExt, so a name typed
        /// without an extension gets .ncp.
        /// </summary>
        const string FileFilter = "Connection list (*.ncp)|*.ncp";

        readonly ConnectionListDialogViewModel mViewModel = new ConnectionListDialogViewModel();

        public ConnectionListDialog(string fileName)
        {
            InitializeComponent();
            DataContext = mViewModel;
            Closing += (s, e) => mViewModel.CancelEdit();
            if (fileName != null)
            {
                // A non-null file name makes the dialog start on the edit tab with that list
                // imported; null skips both.
                mViewModel.EditTabSelectedCommand.Execute(null);
                mViewModel.ImportConnectionList(fileName);
            }
        }

        internal void CloseAllOwnedWindow()
        {
            // ToList copies the collection first, because closing a window removes it from
            // OwnedWindows during the loop.
            foreach (Window window in OwnedWindows.OfType<Window>().ToList())
            {
                window.Close();
            }
        }

        void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            mViewModel.SelectedGroup = e.NewValue as IEU_ConnectionGroup;
        }

        void Import_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = FileFilter };
            if (dialog.ShowDialog(this) == true)
            {
                mViewModel.ImportConnectionList(dialog.FileName);
            }
        }

        void Export_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog { Filter = FileFilter, DefaultExt = ".ncp" };
            if (dialog.ShowDialog(this) == true)
            {
                mViewModel.ExportConnectionList(dialog.FileName);
            }
        }
    }
}
