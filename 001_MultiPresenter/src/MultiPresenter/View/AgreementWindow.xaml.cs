/*
 * Shows the license agreement in the language of the UI culture and gates entry to the main window
 * on the user's acceptance. Agreeing stores and saves the acceptance flag, opens MainWindow and
 * closes this window. Any other way of closing, including the disagree button, shuts the
 * application down. The mShutdownOnClose flag links these paths: the Closed handler consults it,
 * so it must be cleared before Close is called on the agree path. The license text is loaded as
 * RTF from an application resource chosen by culture prefix, with English as the fallback.
 */
using System;
using System.Threading;
using System.IO;
using System.Windows.Resources;
using System.Windows;
using MultiPresenter.Manager;

namespace MultiPresenter.View
{
    /// <summary>
    /// AgreementWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AgreementWindow : Window
    {
        /// <summary>
        /// Starts true so that closing by the title bar or the disagree button ends the
        /// application.
        /// </summary>
        private bool mShutdownOnClose = true;

        public AgreementWindow()
        {
            InitializeComponent();
            this.Loaded += AgreementWindow_Loaded;
            this.Closed += AgreementWindow_Closed;
        }

        private void AgreementWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Centering runs in Loaded because ActualWidth and ActualHeight are zero until layout
            // has measured the window.
            this.Left = SystemParameters.PrimaryScreenWidth / 2.0 - this.ActualWidth / 2.0;
            this.Top = SystemParameters.PrimaryScreenHeight / 2.0 - this.ActualHeight / 2.0;

            SetEulaText();
        }

        private void AgreementWindow_Closed(object sender, EventArgs e)
        {
            if (mShutdownOnClose)
            {
                Application.Current.Shutdown();
            }
        }

        private void DisagreeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The setting is saved before MainWindow opens, so acceptance is already on disk if the
        /// app stops later.
        /// </summary>
        private void AgreeButton_Click(object sender, RoutedEventArgs e)
        {
            PreferenceManager.SharedPreference().UserAcceptedToEula = true;
            PreferenceManager.SharedPreference().Save();
            new MainWindow().Show();
            // Cleared after MainWindow is shown and before Close, because Closed fires inside
            // Close and would otherwise shut the application down.
            mShutdownOnClose = false;
            Close();
        }

        private void SetEulaText()
        {
            var resource = Application.GetResourceStream(new Uri("/Eula/" + this.GetEulaFileName(), UriKind.Relative));
            // Loads the RTF into the control's current selection, replacing its content. The
            // stream is disposed only after the load finishes.
            EulaTextBlock.Selection.Load(resource.Stream, System.Windows.DataFormats.Rtf);
            resource.Stream.Dispose();
        }

        /// <summary>
        /// Matches on the start of the culture name. Example: "fr-CA" gives
        /// "fr_eulaMultiPresenterD.rtf", and every "zh" culture maps to the zh-Hans file. Cultures
        /// not listed fall back to the English file.
        /// </summary>
        private string GetEulaFileName()
        {
            var cultureInfo = Thread.CurrentThread.CurrentUICulture;
            var language = "en";
            if (cultureInfo.Name.StartsWith("de"))
            {
                language = "de";
            }
            else if (cultureInfo.Name.StartsWith("es"))
            {
                language = "es";
            }
            else if (cultureInfo.Name.StartsWith("fr"))
            {
                language = "fr";
            }
            else if (cultureInfo.Name.StartsWith("it"))
            {
                language = "it";
            }
            else if (cultureInfo.Name.StartsWith("ja"))
            {
                language = "ja";
            }
            else if (cultureInfo.Name.StartsWith("ko"))
            {
                language = "ko";
            }
            else if (cultureInfo.Name.StartsWith("pt"))
            {
                language = "pt";
            }
            else if (cultureInfo.Name.StartsWith("ru"))
            {
                language = "ru";
            }
            else if (cultureInfo.Name.StartsWith("sv"))
            {
                language = "sv";
            }
            else if (cultureInfo.Name.StartsWith("zh"))
            {
                language = "zh-Hans";
            }

            return language + "_eulaMultiPresenterD.rtf";
        }
    }
}
