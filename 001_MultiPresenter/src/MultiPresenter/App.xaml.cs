/*
 * Lets only one copy of the program run, using a named mutex. A second launch sends the full path
 * of its first .ncp argument through a named pipe to the running copy, then shuts down. The first
 * copy keeps a pipe server in a loop and hands each path it receives to the main window. The
 * application object also links the windows: ConnectToDevices calls a delegate that is assigned
 * from outside, key presses come back out as AppKeyDown, and the UI-guide methods open or close
 * popups on the connection view inside the main window's content popup. A guide is shown only if
 * its "already shown" flag in the preferences is unset, and that flag is saved before the popups
 * open.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using IEULite;
using MultiPresenter.Manager;
using MultiPresenter.View;
using MultiPresenter.View.CustomPopup;
using MultiPresenter.View.DisplayDevice;

namespace MultiPresenter
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>UI案内の種類</summary>
        public enum GuideType
        {
            /// <summary>
            /// Each value has its own "shown" flag in the preferences. MENU is shown by the main
            /// window, PIN_CODE and SELECT_DEVICE by popups on the connection view, and ShowUIGuide
            /// skips IP_ADDRESS entirely.
            /// </summary>
            SELECT_DEVICE,
            PIN_CODE,
            IP_ADDRESS,
            MENU,
        }

        /// <summary>起動中のアプリへ接続リストを渡すパイプ名</summary>
        private const string PipeName = "MultiPresenter.ConnectionList";

        /// <summary>二重起動防止</summary>
        private Mutex mMutex;

        /// <summary>コマンドライン引数</summary>
        public string[] Args { get; private set; }

        /// <summary>デバイスへの接続処理（MainWindowが設定する）</summary>
        public Action<IEU_Device[]> ConnectToDevicesAction { get; set; }

        /// <summary>MainWindowで押されたキー</summary>
        public event KeyEventHandler AppKeyDown;

        /// <summary>UI案内ボタンが押された</summary>
        public event EventHandler ShowUIGuideEvent;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Args = e.Args;

            bool createdNew;
            // Asks to own the mutex named "MultiPresenter" from the start; createdNew comes back
            // false when another process already holds it. Keeping the mutex in a field keeps it
            // alive for the whole run.
            mMutex = new Mutex(true, "MultiPresenter", out createdNew);
            if (!createdNew)
            {
                // 起動中のアプリに接続リストを渡して終了
                var file = Args.FirstOrDefault(t => t.EndsWith(".ncp"));
                // Without an .ncp argument the second copy just exits and sends nothing.
                if (file != null)
                {
                    using (var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                    using (var writer = new StreamWriter(pipe))
                    {
                        // Waits up to 3000 ms for the running copy's pipe server. The full path is
                        // sent because the receiving process resolves relative paths against its
                        // own working directory.
                        pipe.Connect(3000);
                        // The writer is disposed first at the end of the using block, which
                        // flushes the text into the pipe before the pipe closes.
                        writer.Write(Path.GetFullPath(file));
                    }
                }
                // Returning here means this copy starts neither a pipe server nor the splash
                // window.
                Shutdown();
                return;
            }
            // Not awaited: the method runs up to its first await, and each later step resumes on
            // the UI thread when a client connects.
            ReceiveConnectionLists();

            new SplashWindow().Show();
        }

        /// <summary>後から起動されたアプリの接続リストをMainWindowに渡す</summary>
        private async void ReceiveConnectionLists()
        {
            while (true)
            {
                // Allows one server instance. A new stream is created for each message, because
                // each stream serves one connection and is then disposed.
                using (var pipe = new NamedPipeServerStream(PipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    // FromAsync turns the Begin/End wait into a task, so the UI thread is not
                    // blocked while no second copy has connected.
                    await Task.Factory.FromAsync(pipe.BeginWaitForConnection, pipe.EndWaitForConnection, null);
                    // Reads until the client closes its end, so the whole path arrives as one
                    // string. It is passed on only if MainWindow is a View.MainWindow.
                    string fileName = await new StreamReader(pipe).ReadToEndAsync();
                    (MainWindow as View.MainWindow)?.MessageReceived(fileName);
                }
            }
        }

        public void ConnectToDevices(IEU_Device[] devices)
        {
            // ConnectToDevicesAction has to be assigned before this is called.
            ConnectToDevicesAction(devices);
        }

        public void OnKeyDown(KeyEventArgs e)
        {
            AppKeyDown?.Invoke(this, e);
        }

        /// <summary>各UIのマウス左クリック処理（UI案内を閉じる）</summary>
        public void Element_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideUIGuide();
        }

        #region - UI Guide -
        public bool ShowUiGuideEventEnabled()
        {
            // True when at least one handler is subscribed to ShowUIGuideEvent.
            return ShowUIGuideEvent != null;
        }

        public void ShowUIGuideButtonClicked()
        {
            ShowUIGuideEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>UI案内を表示する（未表示または強制の場合）</summary>
        public void ShowUIGuide(GuideType guideType, bool force)
        {
            // force only skips the "already shown" check. IP_ADDRESS still returns without doing
            // anything.
            var preference = PreferenceManager.SharedPreference();
            // IPアドレスの案内はダイアログ自身が表示して記録する
            if (guideType == GuideType.IP_ADDRESS || (!force && preference.IsShowedUIGuide(guideType)))
            {
                return;
            }
            var mainWindow = MainWindow as View.MainWindow;
            if (mainWindow == null)
            {
                return;
            }
            var view = FindConnectionView(mainWindow);
            // Only MENU can be shown without a connection view. For the other types, returning
            // here leaves the flag unset, so the guide can still appear later.
            if (guideType != GuideType.MENU && view == null)
            {
                return;
            }
            // The flag is stored and saved before anything is shown.
            preference.SetShowedUIGuide(guideType, true);
            preference.Save();

            if (guideType == GuideType.MENU)
            {
                mainWindow.ShowUIGuide();
                return;
            }
            // For PIN_CODE, both PIN popups open and both select-device popups close;
            // SELECT_DEVICE does the reverse. So only one pair is open at a time.
            var pinCode = guideType == GuideType.PIN_CODE;
            view.popupPinCode1.IsOpen = pinCode;
            view.popupPinCode2.IsOpen = pinCode;
            view.popupSelectDevice1.IsOpen = !pinCode;
            view.popupSelectDevice2.IsOpen = !pinCode;
        }

        public void HideUIGuide()
        {
            var mainWindow = MainWindow as View.MainWindow;
            if (mainWindow == null)
            {
                return;
            }
            // The main window's guide is closed even when no connection view is found.
            mainWindow.HideUIGuide();

            var view = FindConnectionView(mainWindow);
            if (view == null)
            {
                return;
            }
            view.popupPinCode1.IsOpen = false;
            view.popupPinCode2.IsOpen = false;
            view.popupSelectDevice1.IsOpen = false;
            view.popupSelectDevice2.IsOpen = false;
        }

        /// <summary>接続ポップアップに表示中のConnectionView</summary>
        private ConnectionView FindConnectionView(View.MainWindow mainWindow)
        {
            // Follows ContentPopup → PopupOuter → the first DisplayDeviceView in Placeholder → a
            // ConnectionView in its ContentHolder. If the popup, the PopupOuter, the
            // DisplayDeviceView or the ConnectionView is missing, the result is null.
            var view = (mainWindow.ContentPopup?.Child as PopupOuter)?.Placeholder.Children.OfType<DisplayDeviceView>().FirstOrDefault();
            return view?.ContentHolder.Child as ConnectionView;
        }
        #endregion
    }
}
