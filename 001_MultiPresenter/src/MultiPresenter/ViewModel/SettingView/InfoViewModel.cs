/*
 * Backs the information panel. It shows the version, stores the update-check preference, opens web
 * pages, and shows the license text and update-check results in an OKCancelDialog owned by the
 * main window. The update check compares the fetched version with the executing assembly's
 * version.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using MultiPresenter.Manager;
using MultiPresenter.Properties;
using MultiPresenter.View;
using MultiPresenter.View.Dialog;

namespace MultiPresenter.ViewModel.SettingView
{
    class InfoViewModel : ViewModelBase
    {
        public string Version
        {
            get { return Resources.IDS_APP_VERSION_CAP + " " + Assembly.GetExecutingAssembly().GetName().Version.ToString(3); }
        }

        public bool CheckLatestVersion
        {
            get { return PreferenceManager.SharedPreference().CheckLatestVersion; }
            set
            {
                // Each change is saved right away.
                PreferenceManager.SharedPreference().CheckLatestVersion = value;
                PreferenceManager.SharedPreference().Save();
            }
        }

        private ICommand _privacyPolicyCommand;
        public ICommand PrivacyPolicyCommand
        {
            get
            {
                // Process.Start with a URL opens it through the shell's default handler.
                return _privacyPolicyCommand
                    ?? (_privacyPolicyCommand = CreateCommand(o => Process.Start(Resources.IDS_PRIVACY_POLICY_WEBSITE_URL)));
            }
        }

        private ICommand _licenseCommand;
        public ICommand LicenseCommand
        {
            get
            {
                return _licenseCommand
                    ?? (_licenseCommand = CreateCommand(o => ShowMessage(Resources.IDS_ABOUT_LIBJPEG_HEADER_MSG + Environment.NewLine + Resources.IDS_ABOUT_LIBJPEG_MSG, null)));
            }
        }

        private ICommand _checkLatestVersionCommand;
        public ICommand CheckLatestVersionCommand
        {
            get
            {
                return _checkLatestVersionCommand
                    ?? (_checkLatestVersionCommand = CreateCommand(o =>
                    {
                        Version latestVersion = UpdateCheckManager.GetLatestVersion();
                        if (latestVersion == null)
                        {
                            ShowMessage(Resources.IDS_FAILED_CHECK_LATEST_VER_ERR_MSG, null);
                        }
                        else if (latestVersion <= Assembly.GetExecutingAssembly().GetName().Version)
                        {
                            ShowMessage(Resources.IDS_CHECK_LATEST_VERSION_LATEST_MSG, null);
                        }
                        else if (ShowMessage(Resources.IDS_APP_LATEST_VERSION_MSG, Resources.IDS_VERSION_CHECK_BROWSE))
                        {
                            Process.Start(Resources.IDS_OFFICIAL_WEBSITE_URL);
                        }
                    }));
            }
        }

        private bool ShowMessage(string message, string okText)
        {
            MainWindow window = Application.Current.MainWindow as MainWindow;
            OKCancelDialog dialog = new OKCancelDialog();
            dialog.Owner = window;
            // The dialog is placed at the centre point given by the main window.
            dialog.Center = window.GetPopupCenter();
            dialog.ShowInTaskbar = false;
            dialog.Message = message;
            // With no okText, only the OK button is shown with its default text. With okText,
            // Cancel is shown as well and OK is relabelled. The method returns true only when the
            // dialog result is true.
            dialog.ShowCancel = okText != null;
            if (okText != null)
            {
                dialog.OKText = okText;
            }
            return dialog.ShowDialog() == true;
        }
    }
}
