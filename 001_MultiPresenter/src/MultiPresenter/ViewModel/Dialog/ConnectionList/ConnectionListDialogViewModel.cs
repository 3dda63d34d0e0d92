/*
 * Presents the shared IEU_ConnectionList in a dialog. RootGroups, a one-element array, feeds a
 * tree; the selected group supplies Connections; and commands add or remove groups and connections
 * in the selected group, or in the root when none is selected. Edits go into the shared list:
 * SaveCommand commits them with applyToEdit, and CancelEdit discards them, which also happens
 * whenever the tab index goes back to 0. After a structural change, UpdateGroups clears both
 * selections and raises RootGroups so the bound tree reloads. Failed adds, imports and exports are
 * reported as ErrorMessage text taken from resources.
 */
using System;
using System.IO;
using System.Windows.Input;
using IEULite;
using MultiPresenter.Properties;

namespace MultiPresenter.ViewModel.Dialog.ConnectionList
{
    /// <summary>
    /// The connection list (IEU_ConnectionList): groups searched or not, their connections,
    /// editing, and import/export of .ncp files.
    /// </summary>
    public class ConnectionListDialogViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Fetched again on every access, so the view model works on whatever list the SDK
        /// currently returns as shared.
        /// </summary>
        private IEU_ConnectionList ConnectionList
        {
            get { return IEU_ConnectionList.sharedConnectionList(); }
        }

        public const string RootGroupsPropertyName = "RootGroups";
        public IEU_ConnectionGroup[] RootGroups
        {
            // Builds a new one-element array around rootGroup on each read, giving a tree control
            // a single root item. Raising RootGroupsPropertyName makes the binding fetch a fresh
            // array.
            get { return new IEU_ConnectionGroup[] { ConnectionList.rootGroup }; }
        }

        public const string ConnectionsPropertyName = "Connections";
        public IEU_ConnectionItem[] Connections
        {
            // When no group is selected, the list gets an empty array instead of null.
            get { return SelectedGroup == null ? new IEU_ConnectionItem[0] : SelectedGroup.connectionItems; }
        }

        private IEU_ConnectionGroup _selectedGroup = null;
        public IEU_ConnectionGroup SelectedGroup
        {
            get { return _selectedGroup; }
            set
            {
                _selectedGroup = value;
                // Raises Connections rather than SelectedGroup, because the connection list is the
                // view that depends on this choice.
                RaisePropertyChanged(ConnectionsPropertyName);
            }
        }

        /// <summary>
        /// DeleteCommand uses this before SelectedGroup when both are set.
        /// </summary>
        public IEU_ConnectionItem SelectedConnection { get; set; }

        /// <summary>
        /// NewName, NewIPAddress and NewComment are read by the add commands and left unchanged
        /// afterwards.
        /// </summary>
        public string NewName { get; set; }

        public string NewIPAddress { get; set; }

        public string NewComment { get; set; }

        public const string ErrorMessagePropertyName = "ErrorMessage";
        private string _errorMessage = null;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(ErrorMessagePropertyName);
            }
        }

        public const string SelectedTabIndexPropertyName = "SelectedTabIndex";
        private int _selectedTabIndex = 0;
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                // Reselecting the same tab does nothing, so choosing tab 0 again does not trigger
                // another CancelEdit.
                if (_selectedTabIndex == value)
                {
                    return;
                }

                _selectedTabIndex = value;
                RaisePropertyChanged(SelectedTabIndexPropertyName);

                // 検索タブに戻ったら保存していない編集を取り消す
                if (value == 0)
                {
                    CancelEdit();
                }
            }
        }

        #endregion

        #region Command

        private ICommand _editTabSelectedCommand;
        public ICommand EditTabSelectedCommand
        {
            get
            {
                // Each command is created on its first read and the same instance is reused after
                // that.
                return _editTabSelectedCommand
                    ?? (_editTabSelectedCommand = CreateCommand(o => SelectedTabIndex = 1));
            }
        }

        private ICommand _toggleSearchCommand;
        public ICommand ToggleSearchCommand
        {
            get
            {
                return _toggleSearchCommand
                    ?? (_toggleSearchCommand = CreateCommand(o =>
                    {
                        // The command parameter has to be the IEU_ConnectionGroup of the clicked
                        // row for this cast to succeed.
                        IEU_ConnectionGroup group = (IEU_ConnectionGroup)o;
                        group.setEnabledSearch(!group.enabledSearch, false);
                    }));
            }
        }

        private ICommand _addGroupCommand;
        public ICommand AddGroupCommand
        {
            get
            {
                return _addGroupCommand
                    ?? (_addGroupCommand = CreateCommand(o =>
                    {
                        IEU_ConnectionGroup group = SelectedGroup ?? ConnectionList.rootGroup;
                        // An empty name is passed as null. Any false result from addGroup is shown
                        // with the "name exists" message, and the tree is not refreshed in that
                        // case.
                        if (group.addGroup(String.IsNullOrEmpty(NewName) ? null : NewName))
                        {
                            UpdateGroups();
                        }
                        else
                        {
                            ErrorMessage = Resources.IDS_CONNECTION_LIST_GROUP_NAME_EXISTED_MSG;
                        }
                    }));
            }
        }

        private ICommand _addConnectionCommand;
        public ICommand AddConnectionCommand
        {
            get
            {
                return _addConnectionCommand
                    ?? (_addConnectionCommand = CreateCommand(o =>
                    {
                        IEU_ConnectionGroup group = SelectedGroup ?? ConnectionList.rootGroup;
                        // Null inputs are passed as empty strings. A successful add sets
                        // ErrorMessage to null, clearing any earlier error, and Connections is
                        // raised whether or not the add succeeded.
                        bool added = group.addConnection(NewName ?? "", NewIPAddress ?? "", NewComment ?? "");
                        ErrorMessage = added ? null : Resources.IDS_INCORRECT_IP_ADDRESS_MSG;
                        RaisePropertyChanged(ConnectionsPropertyName);
                    }));
            }
        }

        private ICommand _deleteCommand;
        public ICommand DeleteCommand
        {
            get
            {
                return _deleteCommand
                    ?? (_deleteCommand = CreateCommand(o =>
                    {
                        // A selected connection is removed first. The group is removed only when
                        // no connection is selected and removeGroup returns true. Removing a group
                        // rebuilds the tree; removing a connection only refreshes the list.
                        if (SelectedConnection != null)
                        {
                            SelectedConnection.removeConnection();
                            SelectedConnection = null;
                            RaisePropertyChanged(ConnectionsPropertyName);
                        }
                        else if (SelectedGroup != null && SelectedGroup.removeGroup())
                        {
                            UpdateGroups();
                        }
                    }));
            }
        }

        private ICommand _saveCommand;
        public ICommand SaveCommand
        {
            get
            {
                return _saveCommand
                    ?? (_saveCommand = CreateCommand(o => ConnectionList.applyToEdit()));
            }
        }

        #endregion

        #region Import, Export

        public void ImportConnectionList(string fileName)
        {
            bool imported = false;
            try
            {
                // Any exception from reading the file or from importData counts as a failed
                // import.
                imported = ConnectionList.importData(File.ReadAllBytes(fileName));
            }
            catch (Exception)
            {
            }
            // Runs whether or not the import worked, so the tree shows whatever the list now
            // holds.
            UpdateGroups();
            ErrorMessage = imported ? null : Resources.IDS_FAILED_IMPORT_CONNECTION_LIST_ERR_MSG;
        }

        public void ExportConnectionList(string fileName)
        {
            bool exported = false;
            try
            {
                File.WriteAllBytes(fileName, ConnectionList.exportData());
                // Set only after the whole write has finished, so a failure partway through is
                // reported as an error.
                exported = true;
            }
            catch (Exception)
            {
            }
            ErrorMessage = exported ? null : Resources.IDS_FAILED_EXPORT_CONNECTION_LIST_ERR_MSG;
        }

        #endregion

        public void CancelEdit()
        {
            // The tree is reloaded only when cancelToEdit returns true.
            if (ConnectionList.cancelToEdit())
            {
                UpdateGroups();
            }
        }

        private void UpdateGroups()
        {
            // Clearing SelectedGroup raises Connections, and then RootGroups makes the tree
            // rebind.
            SelectedConnection = null;
            SelectedGroup = null;
            RaisePropertyChanged(RootGroupsPropertyName);
        }
    }
}
