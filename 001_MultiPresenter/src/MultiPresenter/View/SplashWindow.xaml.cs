/*
 * Splash screen that centers itself on the primary screen and shows the assembly version. After
 * three seconds it opens MainWindow if the user has accepted the EULA, or AgreementWindow if not,
 * and then closes itself.
 */
using System.Windows;
using System.Windows.Threading;
using MultiPresenter.Manager;
using MultiPresenter.Properties;

namespace MultiPresenter.View
{
    /// <summary>
    /// SplashWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();

            this.Loaded += SplashWindow_Loaded;
        }

        private void SplashWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.SetVersionText();

            // Uses ActualWidth and ActualHeight, which are known once Loaded fires. For example, a
            // 600-wide splash on a 1920-wide primary screen gets Left = 960 - 300 = 660.
            Left = SystemParameters.PrimaryScreenWidth / 2 - this.ActualWidth / 2;
            Top = SystemParameters.PrimaryScreenHeight / 2 - this.ActualHeight / 2;

            // One-shot timer: the first Tick stops it.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = System.TimeSpan.FromSeconds(3);
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        private void SetVersionText()
        {
            var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // Only Major, Minor and Build are shown; Revision is left out.
            this.tbVersion.Text = string.Format(MultiPresenter.Properties.Resources.IDS_APP_VERSION_CAP + " {0}.{1}.{2}", ver.Major, ver.Minor, ver.Build);
        }

        private void Timer_Tick(object sender, System.EventArgs e)
        {
            DispatcherTimer t = sender as DispatcherTimer;
            if (t == null) {
                return;
            }

            // Stopping first means the tick cannot fire again while the next window is opening.
            t.Stop();


            // 利用規約の同意状態を確認
            if (PreferenceManager.SharedPreference().UserAcceptedToEula) {
                new MainWindow().Show();
            } else {
                new AgreementWindow().Show();
            }

            // The next window is shown before this one closes, so an application window stays open
            // throughout, which matters under WPF's default OnLastWindowClose shutdown mode.
            this.Close();
        }
    }
}
