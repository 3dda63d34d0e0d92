/*
 * Runs the main toolbar window of the presenter app. It starts the SDK and the device manager,
 * listens to their connection and network events, and turns those events into button states,
 * status icons, progress dialogs and reconnection prompts. A connection runs through
 * ConnectToDevices or ReconnectToDevices, which block in a modal ConnectionDialog until a manager
 * event closes it by setting DialogResult. A lost device or a failed connection leads to
 * ShowReconnectConfirmDialog, whose state is held in mIsReconnection, mIsConnectCanceled,
 * mReconnectProjectors and mReconnectionDialog and cleared by ResetReconnection. Setting toggles
 * open one FollowablePopup at a time beside their button, and while connected the window can fall
 * back to a side menu when it loses activation. Handlers are attached in Loaded and detached in
 * Closing, and devices are disconnected before the SDK is cleaned up in Closed.
 */
using MultiPresenter.Manager;
using MultiPresenter.Util;
using MultiPresenter.Util.Extension;
using MultiPresenter.View.CustomPopup;
using MultiPresenter.View.DisplayDevice;
using MultiPresenter.View.Setting;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using IEULite;
using System.ComponentModel;

namespace MultiPresenter.View
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        #region - Members and Properties -
        /// <summary>ホバーされたトグルボタンのマウス移動時判定用座標</summary>
        private Point mStartDragPoint;
        /// <summary>接続ポップアップ</summary>
        public CustomPopup.FollowablePopup ContentPopup;

        /// <summary>以前の接続状態</summary>
        private bool mIsConnected = false;
        /// <summary>
        /// Set at the end of MainWindow_Loaded. Until then, toggling btnMain refreshes the panel
        /// without animation, because UpdateOpenCloseButton receives this flag.
        /// </summary>
        private bool mIsLoadedWindow = false;
        /// <summary>
        /// True while a failed or lost connection is being retried through the reconnect prompt. It
        /// makes Manager_DidConnectionFailed offer another reconnect instead of the plain failure
        /// dialog. ResetReconnection clears it.
        /// </summary>
        private bool mIsReconnection = false;
        /// <summary>
        /// Set when the user cancels the network-switch dialog in ShowReconnectConfirmDialog.
        /// MainWindow_DidFailToChangeNetwork then shows no error prompt.
        /// </summary>
        private bool mIsConnectCanceled = false;
        /// <summary>
        /// True from the reconnectNetwork call until the network change fails or its cancellation
        /// ends. It decides whether cancelling the reconnection dialog must also cancel the network
        /// change. ResetReconnection does not touch it.
        /// </summary>
        private bool mIsReconnectingToNetwork = false;

        /// <summary>
        /// Non-null only while an update check is running; the worker's completion handler sets it
        /// back to null. ImportConnectionList does nothing while it is set, and Closing cancels it.
        /// </summary>
        private BackgroundWorker mUpdateCheckWorker;
        /// <summary>
        /// Created in Loaded with a 5-second interval but not started there. It only ticks between
        /// StartObservingInConnecting and StopObservingInConnecting, when it refreshes the signal
        /// icon.
        /// </summary>
        private DispatcherTimer mSignalCheckTimer;

        /// <summary>
        /// Element that received the last left-button press. Window_PreviewMouseMove releases its
        /// mouse capture before calling DragMove.
        /// </summary>
        private FrameworkElement mouseDownElement;

        /// <summary>
        /// Modal progress dialog of the current connect attempt, or null when none is running.
        /// Manager events update its Message and end it by setting DialogResult to true, and each
        /// of those handlers checks for null first.
        /// </summary>
        private View.Dialog.ConnectionDialog mConnectionDialog;
        /// <summary>
        /// Dialog shown while the network is switched back, or while that switch is being
        /// cancelled. It is closed from the network event handlers by setting DialogResult.
        /// </summary>
        private View.Dialog.ConnectionDialog mReconnectionDialog;
        /// <summary>
        /// Device types of the current or last attempt, one entry per device. It selects the device
        /// word in failure and disconnect messages, and only a one-entry array narrows that word.
        /// </summary>
        private IEU_DeviceType[] mConnectingDeviceTypeArray;
        /// <summary>
        /// Devices to reconnect to after a failure or loss. When it is non-null and non-empty, a
        /// reconnection is pending: the network event handlers act on it, and ImportConnectionList
        /// backs off while a modal is open.
        /// </summary>
        private IEU_Device[] mReconnectProjectors;
        #endregion

        #region - Lifecycle -
        /// <summary>
        /// Configures the SDK with its setters before startup, and calls startup before the
        /// manager's Setup and before InitializeComponent. Finally it hands ConnectToDevices to the
        /// App, so other views can start a connection through this window.
        /// </summary>
        public MainWindow()
        {
            IEULiteSDK.setUnlockKey("YOUR-UNLOCK-KEY");      // ★開発者★UNLOCK-KEYはライセンスを受けた後に設定し利用して下さい。
            IEULiteSDK.setRegistrySubkey("Software\\NorlaLin\\MultiPresenter");
            IEULiteSDK.setDefalutValue("its.enableMultiConnection", true);

            // The SDK is started with this window as its argument, before any XAML element exists.
            IEULiteSDK.sharedSDK().startup(this);

            MP_IEUManager.SharedManager().Setup();

            InitializeComponent();

            // Registers this window as the application's main window, so the many
            // Application.Current.MainWindow focus calls in this class reach it.
            Application.Current.MainWindow = this;

            // The topmost setting read here is also copied to each content popup in OpenPopup and
            // to the guide popup in ShowUIGuide.
            Topmost = PreferenceManager.SharedPreference().WindowAlwaysOnTop;

            Loaded += MainWindow_Loaded;
            Closing += MainWindow_Closing;
            Closed += MainWindow_Closed;

            // プロジェクターに接続
            ((App)Application.Current).ConnectToDevicesAction = ConnectToDevices;
        }


        /// <summary>
        /// Tears down in this order: the side menu closes and saves its position, every device is
        /// disconnected, the Wi-Fi is restored if an easy connection is active, the SDK is cleaned
        /// up, and the application shuts down.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            CloseSideMenu();

            // ITSをシャットダウン
            MP_IEUManager.SharedManager().DisconnectAllDevices();
            IEU_EasyConnection easyConnection = IEU_EasyConnection.sharedEasyConnection();
            // WiFi自動切替後に起動したEasy接続中にYMMを終了する場合は、事前にWiFiを元に戻す必要がある
            if (easyConnection.isEasyConnection)
            {
                // The network is restored while the SDK is still running, because cleanup comes
                // after this call.
                easyConnection.recoverNetwork();
            }
            IEULiteSDK.sharedSDK().cleanup();

            // Ends the application even if other windows are still open.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Detaches every manager and search-manager handler attached in MainWindow_Loaded, so
        /// events raised during shutdown no longer reach this window. It then stops a running
        /// update check and saves the window position.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            MP_IEUManager manager = MP_IEUManager.SharedManager();
            manager.DidStartConnectionToAllProjectors -= MainWindow_DidStartConnectionToAllProjectors;
            manager.DidDeviceResumed1st -= MainWindow_DidDeviceResumed1st;
            manager.DidDisconnectFromAllProjectors -= Manager_DidDisconnectFromAllProjectors;
            manager.DidDeviceChangedCaps -= Manager_DidDeviceChangedCaps;
            manager.NeedUpdateControlUI -= Manager_NeedUpdateControlUI;
            manager.NeedUpdateDevicesList -= Manager_NeedUpdateDevicesList;
            manager.DidConnectionFailed -= Manager_DidConnectionFailed;
            manager.DidLostAllDevices -= Manager_DidLostAllDevices;
            manager.DidPowerOnDevices -= Manager_DidPowerOnDevices;
            manager.DidAllDevicesRunningAll -= Manager_DidAllDevicesRunningAll;
            manager.DidEndPrepareAllDevices -= Manager_DidEndPrepareAllDevices;
            manager.DidChangeConnectionQuality -= Manager_DidChangeConnectionQuality;
            manager.DidChangeDisplay -= Manager_DidChangeDisplay;

            MP_SearchManager.SharedManager().DidChangeNetwork -= MainWindow_DidChangeNetwork;
            MP_SearchManager.SharedManager().DidFailToChangeNetwork -= MainWindow_DidFailToChangeNetwork;
            MP_SearchManager.SharedManager().DidCancelToChangeNetwork -= MainWindow_DidCancelToChangeNetwork;

            // With the field null, any late status event leaves the progress dialog untouched,
            // because every handler checks for null.
            mConnectionDialog = null;
            if (mUpdateCheckWorker != null && mUpdateCheckWorker.IsBusy)
            {
                // CancelAsync only requests a stop. DoWork checks CancellationPending after
                // GetLatestVersion returns, so the result is dropped and the completion handler
                // returns before any dialog.
                mUpdateCheckWorker.CancelAsync();
            }

            // 終了時に位置情報を保存
            Win32API.WINDOWPLACEMENT placement;
            // Win32 keeps the restored rectangle in the normal position, so the saved point stays
            // correct even while the window is minimized behind the side menu.
            Win32API.GetWindowPlacement(new WindowInteropHelper(this).Handle, out placement);
            // Only the top-left corner is saved. OnSourceInitialized rebuilds the rectangle from
            // this point and the current size.
            PreferenceManager.SharedPreference().WindowPosition = new Point(placement.normalPosition.Left, placement.normalPosition.Top);
            PreferenceManager.SharedPreference().Save();
        }

        /// <summary>
        /// Attaches the manager handlers, clears reconnection state and opens the main panel. Work
        /// that needs measured layout or a visible window (adapter check, connect popup, file
        /// import or update check) is queued on the dispatcher.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // イベントハンドラ設定
            MP_IEUManager manager = MP_IEUManager.SharedManager();
            manager.DidStartConnectionToAllProjectors += MainWindow_DidStartConnectionToAllProjectors;
            manager.DidDeviceResumed1st += MainWindow_DidDeviceResumed1st;
            manager.DidDisconnectFromAllProjectors += Manager_DidDisconnectFromAllProjectors;
            manager.DidDeviceChangedCaps += Manager_DidDeviceChangedCaps;
            manager.NeedUpdateControlUI += Manager_NeedUpdateControlUI;
            manager.NeedUpdateDevicesList += Manager_NeedUpdateDevicesList;
            manager.DidConnectionFailed += Manager_DidConnectionFailed;
            manager.DidLostAllDevices += Manager_DidLostAllDevices;
            manager.DidPowerOnDevices += Manager_DidPowerOnDevices;
            manager.DidAllDevicesRunningAll += Manager_DidAllDevicesRunningAll;
            manager.DidEndPrepareAllDevices += Manager_DidEndPrepareAllDevices;
            manager.DidChangeConnectionQuality += Manager_DidChangeConnectionQuality;
            manager.DidChangeDisplay += Manager_DidChangeDisplay;

            MP_SearchManager.SharedManager().DidChangeNetwork += MainWindow_DidChangeNetwork;
            MP_SearchManager.SharedManager().DidFailToChangeNetwork += MainWindow_DidFailToChangeNetwork;
            MP_SearchManager.SharedManager().DidCancelToChangeNetwork += MainWindow_DidCancelToChangeNetwork;

            // Starts from a clean reconnection state.
            ResetReconnection();

            // Checking btnMain raises btnMain_CheckChanged. mIsLoadedWindow is still false, so the
            // panel is not animated.
            btnMain.IsChecked = true;

            // Queued so it runs after the current layout pass, when panelSettingButtons has a
            // measured ActualHeight.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // Fixes the outer container to the measured height of the button panel.
                // UpdateOpenCloseButton animates this outer height.
                panelSettingButtonsOuter.Height = panelSettingButtons.ActualHeight;

                // With no network port at all, the only choice is a quit-only dialog. Close then
                // triggers MainWindow_Closed, which shuts the application down.
                if (!IEULite.WX_NetworkPorts.sharedNetworkPorts().allPorts.Any())
                {
                    // Main Windowにフォーカスを取りにきている
                    if (Application.Current.MainWindow != null)
                    {
                        Application.Current.MainWindow.Focus();
                    }
                    new View.Dialog.OKCancelDialog
                    {
                        Message = MultiPresenter.Properties.Resources.IDS_NO_AVAILABLE_NETWORK_ADAPTER_MSG,
                        ShowCancel = false,
                        OKText = MultiPresenter.Properties.Resources.IDS_APP_MENU_QUIT,
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    }.ShowDialog();

                    Close();
                    return;
                }

                // Checking btnConnect opens the device popup through btnConnect_CheckChanged.
                btnConnect.IsChecked = true;

                // アプリ起動時に同時起動されたか
                var file = ((App)Application.Current).Args.Where(t => t.EndsWith(".ncp")).FirstOrDefault();
                // Only the first argument ending in .ncp is used. When one is given, the import
                // replaces the update check, since ImportConnectionList returns early while an
                // update worker exists.
                if (file != null)
                {
                    // 同時起動時は他の処理を無視して接続リストを開く
                    ImportConnectionList(file);
                }
                else
                {
                    // チェックしたらtrueが返ってくるので1回だけチェック
                    CheckLatestVersionIfNeeds();
                }
            }));

            // False means no animation: the panel keeps its current layout.
            UpdateOpenCloseButton(false);
            UpdateToggleButton();

            mIsLoadedWindow = true;

            // The timer is created here but only started by StartObservingInConnecting after a
            // device resumes.
            mSignalCheckTimer = new DispatcherTimer();
            mSignalCheckTimer.Interval = TimeSpan.FromSeconds(5);
            mSignalCheckTimer.Tick += SignalCheckTimer_Tick;

            // The guide popup uses the same left/right placement callback as the content popups.
            PopupPresenter.Placement = PlacementMode.Custom;
            PopupPresenter.CustomPopupPlacementCallback = PopupPlacementHorizontalCenter;

            // 表示設定が未確定な時は QR を表示させないされないように変更
            if (!PreferenceManager.SharedPreference().IsShowedUIGuide(App.GuideType.MENU))
            {
                PreferenceManager.SharedPreference().ShowQRAfterConnection = false;
            }
        }

        /// <summary>
        /// Returns true when a check was started. If no check date has been saved, it checks
        /// regardless of the preference. Otherwise it checks only when the CheckLatestVersion
        /// preference is on and the last check was not in the current year and month. For example,
        /// a check saved in the current month returns false even with the preference on, while one
        /// saved in any earlier month checks again.
        /// </summary>
        private bool CheckLatestVersionIfNeeds()
        {
            DateTime lastUpdateCheckDate = PreferenceManager.SharedPreference().LastUpdateCheckDate;
            // MinValue is the default when no check date has ever been saved.
            if (lastUpdateCheckDate == DateTime.MinValue)
            {
                // とりあえずチェック
                CheckLatestVersion();
                return true;
            }

            bool doCheck = PreferenceManager.SharedPreference().CheckLatestVersion;

            // 今月チェック済み
            if ((lastUpdateCheckDate.Year == DateTime.Now.Year) &&
                (lastUpdateCheckDate.Month == DateTime.Now.Month))
                doCheck = false;

            if (!doCheck)
            {
                return false;
            }

            CheckLatestVersion();
            return true;
        }

        /// <summary>
        /// Fetches the latest version on a BackgroundWorker thread. Because the worker is created
        /// on the UI thread, RunWorkerCompleted runs back on it and can show a dialog. The check
        /// date is saved only when a version was obtained, so a failed lookup is retried on the
        /// next start.
        /// </summary>
        private void CheckLatestVersion()
        {
            mUpdateCheckWorker = new BackgroundWorker();
            mUpdateCheckWorker.WorkerSupportsCancellation = true;
            mUpdateCheckWorker.DoWork += (s, e) =>
            {
                Version latestVersion = UpdateCheckManager.GetLatestVersion();
                // Honours a cancel requested by MainWindow_Closing once the lookup has returned.
                if (mUpdateCheckWorker != null && mUpdateCheckWorker.CancellationPending)
                {
                    e.Cancel = true;
                }
                else
                {
                    e.Result = latestVersion;
                }
            };
            mUpdateCheckWorker.RunWorkerCompleted += (s, e) =>
            {
                // Cleared first, whatever the outcome, so ImportConnectionList is allowed again.
                mUpdateCheckWorker = null;

                if (e.Cancelled)
                {
                    return;
                }

                Version latestVersion = e.Result as Version;
                // No version means nothing is saved, so the monthly rule in
                // CheckLatestVersionIfNeeds still asks again next time.
                if (latestVersion == null)
                {
                    return;
                }

                PreferenceManager.SharedPreference().LastUpdateCheckDate = DateTime.Now;
                PreferenceManager.SharedPreference().Save();

                Version myVersion = Assembly.GetExecutingAssembly().GetName().Version;
                if (latestVersion > myVersion)
                {
                    // Main Windowにフォーカスを取りにきている
                    if (Application.Current.MainWindow != null)
                    {
                        Application.Current.MainWindow.Focus();
                    }
                    var dialog = BuildMessageDialog(MultiPresenter.Properties.Resources.IDS_APP_LATEST_VERSION_MSG, false, MultiPresenter.Properties.Resources.IDS_VERSION_CHECK_BROWSE);
                    // True means the user chose the browse button; anything else leaves the dialog
                    // without action.
                    if (dialog.ShowDialog().Value)
                    {
                        // ブラウザを起動
                        System.Diagnostics.Process.Start(MultiPresenter.Properties.Resources.IDS_OFFICIAL_WEBSITE_URL);
                    }
                }
            };
            mUpdateCheckWorker.RunWorkerAsync();
        }
        #endregion

        #region - WndProc needs method -
        /// <summary>WndProc調停クラスから呼ばれるメソッド</summary>
        /// <param name="message">受信した文字列</param>
        internal void MessageReceived(string message)
        {
            // The received string is treated as a connection list file path and takes the same
            // route as a file passed at launch.
            ImportConnectionList(message);
        }
        #endregion

        #region - Private methods -
        /// <summary>
        /// Opens a connection list file in the device view. It does nothing while an update check
        /// runs or a connection is up. If a modal is open, it backs off for a connect or reconnect
        /// in progress, hands the file to an open connection list dialog, or closes the other owned
        /// dialogs. It then checks the extension, opens the connect popup and asks the view to
        /// import.
        /// </summary>
        private void ImportConnectionList(string fileName)
        {
            if (mUpdateCheckWorker != null)
            {
                return;
            }

            if (MP_IEUManager.SharedManager().IsConnected) return;

            // 接続ダイアログを消す
            if (ComponentDispatcher.IsThreadModal)
            {
                var owned = OwnedWindows;
                if (owned.OfType<View.Dialog.ConnectionDialog>().Any()) return;
                // A pending reconnection keeps its dialogs, so the import is dropped.
                if (mReconnectProjectors?.Any() == true) return;

                var connectionList = owned.OfType<View.Dialog.ConnectionList.ConnectionListDialog>().FirstOrDefault();
                if (connectionList != null)
                {
                    // 開いているシャドウも閉じる（ImportConnectionList を通ると別のダイアログで開くので）
                    connectionList.CloseAllOwnedWindow();

                    var vm = connectionList.DataContext as ViewModel.Dialog.ConnectionList.ConnectionListDialogViewModel;
                    if (vm != null)
                    {
                        // 編集タブに強制的に変更して取り込み
                        vm.EditTabSelectedCommand.Execute(null);
                        // The file goes to the open dialog's view model after switching it to the
                        // edit tab, instead of opening a second dialog.
                        vm.ImportConnectionList(fileName);
                        return; // ダイアログが消えても DisplayDeviceView は存在しているので以降は処理しない
                    }
                }
                // Closing each owned dialog ends its ShowDialog call, so the import starts from a
                // window with no modal open.
                foreach (var w in owned)
                {
                    (w as Window)?.Close();
                }
            }

            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            // EndsWith here is a case-sensitive, culture-sensitive compare, so a name ending in
            // .NCP is not accepted.
            if (!fileName.EndsWith(".ncp"))
            {
                return;
            }

            // 接続リスト表示
            if (btnConnect.IsChecked == false)
            {
                btnConnect.IsChecked = true;
            }

            // Looks for the DisplayDeviceView inside the PopupOuter that btnConnect_CheckChanged
            // placed in ContentPopup. If it is absent, the import stops.
            DisplayDeviceView view = (ContentPopup.Child as PopupOuter).Placeholder.Children.OfType<DisplayDeviceView>().FirstOrDefault();
            if (view == null)
            {
                return;
            }

            view.ShowConnectionView();

            // Queued so the connection view switched in by ShowConnectionView exists and is laid
            // out before the import request.
            Dispatcher.BeginInvoke(new Action(() => { view.RequestImportConnectionList(fileName); }));
        }
        #endregion

        #region - MP_IEUManager Event Handlers -
        /// <summary>
        /// Progress text: start of connection and DidAllDevicesRunningAll both show "connecting",
        /// and DidPowerOnDevices shows "preparing".
        /// </summary>
        private void MainWindow_DidStartConnectionToAllProjectors(object sender, EventArgs e)
        {
            if (mConnectionDialog != null)
            {
                mConnectionDialog.Message = MultiPresenter.Properties.Resources.IDS_CONNECT_STATUS_CONNECTING;
            }
        }

        /// <summary>
        /// The first resumed device means the connection is up. Setting DialogResult makes
        /// ShowDialog in ConnectToDevices return true without StopPrepareDevices. It also closes
        /// popups and toggles, keeps the PC awake, starts signal polling and ends any reconnection.
        /// </summary>
        private void MainWindow_DidDeviceResumed1st(object sender, EventArgs e)
        {
            if (mConnectionDialog != null)
            {
                mConnectionDialog.DialogResult = true;
            }
            ClosePopupIfOpen();
            UncheckAllSettingButtons();

            StartObservingInConnecting();

            ResetReconnection();
        }

        /// <summary>
        /// Reverses the connect handler: the popup closes, toggles are unchecked, signal polling
        /// stops and sleep is allowed again.
        /// </summary>
        private void Manager_DidDisconnectFromAllProjectors(object sender, EventArgs e)
        {
            ClosePopupIfOpen();
            UncheckAllSettingButtons();

            StopObservingInConnecting();
        }

        /// <summary>
        /// Capability changes only affect the toolbar while connected.
        /// </summary>
        private void Manager_DidDeviceChangedCaps(object sender, EventArgs e)
        {
            if (MP_IEUManager.SharedManager().IsConnected)
            {
                UpdateToggleButton(); // アイコンチェンジ
            }
        }

        /// <summary>
        /// UpdateWindow runs first, so UpdateMenuContent sees the QR button visibility that
        /// UpdateToggleButton has just set.
        /// </summary>
        private void Manager_NeedUpdateControlUI(object sender, EventArgs e)
        {
            UpdateWindow(); // 画像切替
            UpdateMenuContent(); // メニュー切替
        }

        /// <summary>
        /// Keeps the last non-empty list of device types. An empty list leaves the previous types
        /// in place, so messages shown after the devices vanish still name the right type.
        /// </summary>
        private void Manager_NeedUpdateDevicesList(object sender, EventArgs e)
        {
            var devices = MP_IEUManager.SharedManager().ConnectedDevices;
            if (devices == null)
            {
                return;
            }

            var typeArray = devices.Select(t => t.deviceType).ToArray();

            if (typeArray.Any())
            {
                mConnectingDeviceTypeArray = typeArray;
            }
        }

        /// <summary>
        /// Queued on the dispatcher, so the failure dialog opens after the current event handling
        /// returns.
        /// </summary>
        private void Manager_DidConnectionFailed(object sender, MP_IEUManager.ConnectionFailedEventArgs args)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var typeString = MultiPresenter.Properties.Resources.IDS_DEVICE_TYPE_TARGET_DEVICE;

                // A partial failure always uses the "some target devices" word and the plain
                // failure dialog, even during a reconnection.
                var notFoundSome = args.ErrorCode == (int)IEU_ITS.ITS_PrepareStatus.ITS_PREPARE_STATUS_ALT_SOME_FAILED;
                if (notFoundSome)
                {
                    typeString = MultiPresenter.Properties.Resources.IDS_DEVICE_TYPE_SOME_TARGET_DEVICES;
                }
                else if (mConnectingDeviceTypeArray != null &&
                    mConnectingDeviceTypeArray.Length == 1)
                {
                    // The device word is narrowed only when exactly one type is recorded. Two
                    // projectors give a two-entry array, so the generic word is used even though
                    // both are the same type.
                    switch (mConnectingDeviceTypeArray.First())
                    {
                        case IEU_DeviceType.IEU_TYPE_PROJECTOR:
                            typeString = MultiPresenter.Properties.Resources.IDS_DEVICE_TYPE_PROJECTOR;
                            break;
                        case IEU_DeviceType.IEU_TYPE_MONITOR:
                            typeString = MultiPresenter.Properties.Resources.IDS_DEVICE_TYPE_MONITOR;
                            break;
                        case IEU_DeviceType.IEU_TYPE_PC_BOX:
                            typeString = MultiPresenter.Properties.Resources.IDS_DEVICE_TYPE_STICK;
                            break;
                        default:
                            typeString = MultiPresenter.Properties.Resources.IDS_DEVICE_TYPE_TARGET_DEVICE;
                            break;
                    }
                }

                // Main Windowにフォーカスを取りにきている
                if (Application.Current.MainWindow != null)
                {
                    Application.Current.MainWindow.Focus();
                }
                String message;
                // During a reconnection, the failed devices are stored and the user is asked
                // again, so the retry can repeat as long as the user agrees.
                if (this.mIsReconnection && !notFoundSome)
                {
                    this.mReconnectProjectors = args.Devices;
                    message = MultiPresenter.Properties.Resources.IDS_RECONNECTION_FAILED_MSG + Environment.NewLine
                        + Environment.NewLine + MultiPresenter.Properties.Resources.IDS_CONRIFM_NETWORK_SETTINGS_MSG;
                    ShowReconnectConfirmDialog(message);
                }
                else
                {
                    // 検索タイムアウトの場合は失敗ダイアログ
                    message = string.Format(MultiPresenter.Properties.Resources.IDS_FAILED_CONNECT_MSG, typeString);
                    // Plain failure: an OK-only dialog centered on the open popup.
                    BuildMessageDialog(message, true, null, false).ShowDialog();
                }
            }));
        }

        /// <summary>
        /// Offers a reconnection for any loss except a power-off. The lost devices are stored for
        /// ReconnectToDevices or the network handlers.
        /// </summary>
        private void Manager_DidLostAllDevices(object sender, MP_IEUManager.LostAllDevicesEventArgs args)
        {
            if (args.ReasonPowerOff)
            {
                return; // ユーザーが手動でOffにした場合は再接続確認は出さない
            }
            // 通信に失敗してきた場合、再接続ダイアログ表示
            string typeString = MultiPresenter.Properties.Resources.IDS_DEVICE_TYPE_TARGET_DEVICE;
            if (mConnectingDeviceTypeArray != null && mConnectingDeviceTypeArray.Length == 1)
            {
                switch (mConnectingDeviceTypeArray.First())
                {
                    case IEU_DeviceType.IEU_TYPE_PROJECTOR:
                        typeString = MultiPresenter.Properties.Resources.IDS_DEVICE_TYPE_PROJECTOR;
                        break;
                    case IEU_DeviceType.IEU_TYPE_MONITOR:
                        typeString = MultiPresenter.Properties.Resources.IDS_DEVICE_TYPE_MONITOR;
                        break;
                    case IEU_DeviceType.IEU_TYPE_PC_BOX:
                        typeString = MultiPresenter.Properties.Resources.IDS_DEVICE_TYPE_STICK;
                        break;
                    default:
                        typeString = MultiPresenter.Properties.Resources.IDS_DEVICE_TYPE_TARGET_DEVICE;
                        break;
                }
            }

            this.mReconnectProjectors = args.Devices;
            // The {0} placeholder of the disconnect message receives the device word, and the
            // confirm question follows after a blank line.
            string message = String.Format(MultiPresenter.Properties.Resources.IDS_DISCONNECTED_DEVICE_MSG + Environment.NewLine + Environment.NewLine
                + MultiPresenter.Properties.Resources.IDS_CONFIRM_RECONNECT_MSG, typeString);
            ShowReconnectConfirmDialog(message);
        }

        /// <summary>
        /// Asks whether to reconnect. If the user agrees and the easy connection can switch the
        /// network back, a modal "setting Wi-Fi" dialog waits while reconnectNetwork runs.
        /// MainWindow_DidChangeNetwork closes it and reconnects. If the user cancels it, the change
        /// is cancelled and a "cancelling" dialog that cannot be dismissed waits for
        /// MainWindow_DidCancelToChangeNetwork. Without a network switch it reconnects at once.
        /// Declining cancels the network restore and resets the state.
        /// </summary>
        private void ShowReconnectConfirmDialog(string message)
        {
            // Main Windowにフォーカスを取りにきている
            if (Application.Current.MainWindow != null)
            {
                // Activate before Focus brings this window forward, so the prompt it owns is seen.
                Application.Current.MainWindow.Activate();
                Application.Current.MainWindow.Focus();
            }
            var dialog = BuildMessageDialog(message, false, MultiPresenter.Properties.Resources.IDS_RECONNECT);
            dialog.ShowDialog();
            // Only an explicit OK counts as consent; every other way of closing the dialog takes
            // the decline branch.
            if (dialog.Result == Dialog.OKCancelDialog.eResult.Ok)
            {
                this.mIsReconnection = true;
                if (IEU_EasyConnection.sharedEasyConnection().isAvailableToReconnectNetwork)
                {
                    // Main Windowにフォーカスを取りにきている
                    if (Application.Current.MainWindow != null)
                    {
                        Application.Current.MainWindow.Focus();
                    }
                    this.mReconnectionDialog = new View.Dialog.ConnectionDialog();
                    this.mReconnectionDialog.Owner = this;
                    this.mReconnectionDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    this.mReconnectionDialog.ShowInTaskbar = false;
                    this.mReconnectionDialog.Message = MultiPresenter.Properties.Resources.IDS_CONNECT_STATUS_SETTING_WIFI;
                    // The flag is raised before reconnectNetwork, so the fail handler can clear it
                    // if the change fails.
                    this.mIsReconnectingToNetwork = true;
                    // The switch runs asynchronously. The ShowDialog below blocks until a network
                    // event handler sets DialogResult.
                    IEU_EasyConnection.sharedEasyConnection().reconnectNetwork();
                    // False means the user cancelled. True means MainWindow_DidChangeNetwork or
                    // MainWindow_DidFailToChangeNetwork closed the dialog.
                    if (!this.mReconnectionDialog.ShowDialog().Value)
                    {
                        this.mIsConnectCanceled = true;
                        // Only a network change that is still in progress has to be cancelled. The
                        // fail handler clears this flag when the change has already failed.
                        if (this.mIsReconnectingToNetwork)
                        {
                            IEU_EasyConnection.sharedEasyConnection().cancelToChangeNetwork();

                            // Main Windowにフォーカスを取りにきている
                            if (Application.Current.MainWindow != null)
                            {
                                Application.Current.MainWindow.Focus();
                            }
                            this.mReconnectionDialog = new View.Dialog.ConnectionDialog();
                            this.mReconnectionDialog.Owner = this;
                            this.mReconnectionDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            this.mReconnectionDialog.ShowInTaskbar = false;
                            this.mReconnectionDialog.Message = MultiPresenter.Properties.Resources.IDS_CONNECT_STATUS_CANCELLING;
                            // With CanClose false and no cancel button, the user cannot dismiss
                            // this dialog. MainWindow_DidCancelToChangeNetwork sets CanClose back
                            // to true and closes it.
                            this.mReconnectionDialog.CanClose = false;
                            this.mReconnectionDialog.ShowCancel = false;
                            this.mReconnectionDialog.ShowDialog();
                        }
                    }
                }
                else
                {
                    // No network switch is needed, so the stored devices are reconnected at once.
                    ReconnectToDevices(this.mReconnectProjectors);
                }
            }
            else
            {
                // Declining also tells the easy connection not to restore the network, then drops
                // all reconnection state.
                IEU_EasyConnection.sharedEasyConnection().cancelToReconnectNetwork();

                this.ResetReconnection();
            }
        }

        /// <summary>
        /// Clears every reconnection field except mIsReconnectingToNetwork, which only the network
        /// code paths change.
        /// </summary>
        private void ResetReconnection()
        {
            this.mIsReconnection = false;
            this.mIsConnectCanceled = false;
            this.mReconnectProjectors = null;
            this.mReconnectionDialog = null;
        }

        private void Manager_DidPowerOnDevices(object sender, EventArgs e)
        {
            if (mConnectionDialog != null)
            {
                mConnectionDialog.Message = MultiPresenter.Properties.Resources.IDS_CONNECT_STATUS_PREPARING;
            }
        }

        private void Manager_DidAllDevicesRunningAll(object sender, EventArgs e)
        {
            if (mConnectionDialog != null)
            {
                mConnectionDialog.Message = MultiPresenter.Properties.Resources.IDS_CONNECT_STATUS_CONNECTING;
            }
        }

        /// <summary>
        /// The end of preparation closes the progress dialog as a success, the same way
        /// DidDeviceResumed1st does.
        /// </summary>
        private void Manager_DidEndPrepareAllDevices(object sender, EventArgs e)
        {
            if (mConnectionDialog != null)
            {
                mConnectionDialog.DialogResult = true;
            }
        }

        /// <summary>
        /// Quality changes only affect the signal icon and its tooltip, not the other buttons.
        /// </summary>
        private void Manager_DidChangeConnectionQuality(object sender, EventArgs e)
        {
            UpdateConnectionIconAndTooltip();
        }

        /// <summary>
        /// A display switch changes the display indicator, which is only shown while connected.
        /// </summary>
        private void Manager_DidChangeDisplay(object sender, EventArgs e)
        {
            if (MP_IEUManager.SharedManager().IsConnected)
            {
                UpdateToggleButton(); // アイコンチェンジ
            }
        }

        /// <summary>
        /// Acts only when a reconnection is pending. It closes the Wi-Fi dialog with true, so
        /// ShowDialog in ShowReconnectConfirmDialog returns without cancelling, and then reconnects
        /// to the stored devices.
        /// </summary>
        private void MainWindow_DidChangeNetwork(object sender, EventArgs e)
        {
            if (this.mReconnectProjectors == null || !this.mReconnectProjectors.Any())
            {
                return;
            }

            // Easy接続では通知後はダイアログが自動で消えないので、必要なら閉じる
            if (this.mReconnectionDialog != null)
            {
                this.mReconnectionDialog.DialogResult = true;
            }

            // スキャンした後に更に再スキャンが動いているかもしれないので、ディスパッチキューに登録
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The device array is read when the queued action runs, not when the event
                // arrives.
                ReconnectToDevices(this.mReconnectProjectors);
            }));
        }

        /// <summary>
        /// Ignored when no reconnection is pending or the user cancelled. Otherwise it closes the
        /// Wi-Fi dialog as a success and prompts again with the text for the error code.
        /// </summary>
        private void MainWindow_DidFailToChangeNetwork(object sender, MP_SearchManager.FailToChangeNetworkEventArgs args)
        {
            if (this.mReconnectProjectors == null || !this.mReconnectProjectors.Any())
            {
                return;
            }

            // 戻るボタンの場合はメッセージ出さない
            if (this.mIsConnectCanceled)
            {
                return;
            }

            // Cleared before the dialog closes, so the change is not treated as still in progress.
            this.mIsReconnectingToNetwork = false;
            if (this.mReconnectionDialog != null)
            {
                this.mReconnectionDialog.DialogResult = true;
            }

            // Queued so the new prompt opens after this handler returns.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                string message = MP_SearchManager.GetConnectErrorMessage(args.ErrorCode) + Environment.NewLine + Environment.NewLine + MultiPresenter.Properties.Resources.IDS_CONFIRM_RECONNECT_MSG;
                ShowReconnectConfirmDialog(message);
            }));
        }

        /// <summary>
        /// Ends the "cancelling" dialog, setting CanClose first because the dialog refuses to close
        /// without it, and then clears all reconnection state.
        /// </summary>
        private void MainWindow_DidCancelToChangeNetwork(object sender, MP_SearchManager.CancelToChangeNetworkEventArgs args)
        {
            // ダイアログを閉じられずに残っている状態から、再接続していた場合は解凍する
            if (this.mReconnectionDialog != null)
            {
                this.mIsReconnectingToNetwork = false;
                this.mReconnectionDialog.CanClose = true;
                this.mReconnectionDialog.DialogResult = true;
            }
            ResetReconnection();
        }
        #endregion

        #region - Private -
        /// <summary>
        /// Maps each MP_UI_STATE of the manager onto a toolbar button. Every button is first made
        /// visible and enabled; ON and OFF then choose its style and tooltip, DISABLE disables it,
        /// and any other state collapses it. It also sets the split, info, signal, display and QR
        /// indicators.
        /// </summary>
        private void UpdateToggleButton()
        {
            var manager = MP_IEUManager.SharedManager();

            btnBecomePresenter.Visibility = Visibility.Visible;
            btnBecomePresenter.IsEnabled = true;
            // NONE collapses the presenter button; DISABLE keeps it visible but disabled.
            if (manager.BecomePresenterState == MP_IEUManager.MP_UI_STATE.DISABLE)
            {
                btnBecomePresenter.IsEnabled = false;
            }
            else if (manager.BecomePresenterState == MP_IEUManager.MP_UI_STATE.NONE)
            {
                btnBecomePresenter.Visibility = Visibility.Collapsed;
            }

            btnFullScreen.Visibility = Visibility.Visible;
            btnFullScreen.IsEnabled = true;
            imageUnalterable.Visibility = Visibility.Hidden;
            // ON shows the "split screen" style, because clicking then leaves full screen. OFF
            // shows the "full screen" style. imageUnalterable appears only in the DISABLE case.
            if (manager.FullScreenState == MP_IEUManager.MP_UI_STATE.ON)
            {
                btnFullScreen.ToolTip = MultiPresenter.Properties.Resources.IDS_APP_MENU_SPLIT_SCREEN;
                btnFullScreen.Style = Resources["Menu_MinimizeButton"] as Style;
            }
            else if (manager.FullScreenState == MP_IEUManager.MP_UI_STATE.OFF)
            {
                btnFullScreen.ToolTip = MultiPresenter.Properties.Resources.IDS_APP_MENU_FULL_SCREEN;
                btnFullScreen.Style = Resources["Menu_MaximizeButton"] as Style;
            }
            else if (manager.FullScreenState == MP_IEUManager.MP_UI_STATE.DISABLE)
            {
                btnFullScreen.IsEnabled = false;
                imageUnalterable.Visibility = Visibility.Visible;
            }
            else
            {
                btnFullScreen.Visibility = Visibility.Collapsed;
            }

            // スプリットアイコンは、接続直後のフルスクリーンの状態は分からないので、
            // UI_STATEに関係させず、接続時の起動数に基づいて表示するようにした
            imageSplit.Visibility = Visibility.Hidden;
            // Depends only on IsMultiConnected, not on the full-screen state.
            if (manager.IsMultiConnected)
            {
                imageSplit.Visibility = Visibility.Visible;
            }

            btnMuteScreen.Visibility = Visibility.Visible;
            btnMuteScreen.IsEnabled = true;
            // ON (muted) shows the resume style, OFF shows the mute style, DISABLE disables it,
            // and every other state collapses the button.
            if (manager.MuteState == MP_IEUManager.MP_UI_STATE.ON)
            {
                btnMuteScreen.ToolTip = MultiPresenter.Properties.Resources.IDS_APP_MENU_RESUME;
                btnMuteScreen.Style = Resources["Menu_StartButton"] as Style;
            }
            else if (manager.MuteState == MP_IEUManager.MP_UI_STATE.OFF)
            {
                btnMuteScreen.ToolTip = MultiPresenter.Properties.Resources.IDS_APP_MENU_MUTE;
                btnMuteScreen.Style = Resources["Menu_StopButton"] as Style;
            }
            else if (manager.MuteState == MP_IEUManager.MP_UI_STATE.DISABLE)
            {
                btnMuteScreen.IsEnabled = false;
            }
            else
            {
                // デバイスの状態に関わらず，最大化中にミュートは動作しないので，非表示にする，デバイスごとの分岐は必要なくなった
                if (manager.IsConnected && !manager.IsMultiConnected)
                {
                    btnMuteScreen.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // そもそもソフトウェアの仕様や選択したデバイスの例外で出さない場合
                    btnMuteScreen.Visibility = Visibility.Collapsed;
                }
            }

            btnLockScreen.Visibility = Visibility.Visible;
            btnLockScreen.IsEnabled = true;
            imageConnect.Visibility = Visibility.Visible;
            imageConnect.IsEnabled = true;
            // The connect image follows the interrupt state: ON shows the plain connected image,
            // OFF shows the locked variant, DISABLE shows the plain one, and any other state shows
            // the disconnected image with the lock button collapsed.
            if (manager.InterruptState == MP_IEUManager.MP_UI_STATE.ON)
            {
                btnLockScreen.ToolTip = MultiPresenter.Properties.Resources.IDS_APP_MENU_LOCK_SCREEN;
                btnLockScreen.Style = Resources["Menu_LockButton"] as Style;
                imageConnect.Style = Resources["MainMenuImageConnect"] as Style;
            }
            else if (manager.InterruptState == MP_IEUManager.MP_UI_STATE.OFF)
            {
                btnLockScreen.ToolTip = MultiPresenter.Properties.Resources.IDS_APP_MENU_UNLOCK_SCREEN;
                btnLockScreen.Style = Resources["Menu_UnlockButton"] as Style;
                imageConnect.Style = Resources["MainMenuImageConnectLock"] as Style;
            }
            else if (manager.InterruptState == MP_IEUManager.MP_UI_STATE.DISABLE)
            {
                btnLockScreen.IsEnabled = false;
                imageConnect.Style = Resources["MainMenuImageConnect"] as Style;
            }
            else
            {
                btnLockScreen.Visibility = Visibility.Collapsed;
                imageConnect.Style = Resources["MainMenuImageDisconnect"] as Style;
            }

            // 接続情報表示ボタン
            btnShowInfo.Visibility = Visibility.Collapsed;
            btnShowInfo.ToolTip = "";

            // 複数接続する場合は、ビューアの表示状態は同期しないので、単体接続の場合のみ表示する
            if (manager.ConnectedDevices != null && manager.ConnectedDevices.Count() == 1)
            {
                var device = manager.ConnectedDevices.First();
                var isVisible = device.isEnabledCapability(IEU_DeviceCapability.IEU_CAPABILITY_GET_CONNECTION_INFO);
                btnShowInfo.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                if (device.isAvailableToShowConnectionInfo)
                {
                    btnShowInfo.IsEnabled = true;
                    btnShowInfo.Style = Resources["Menu_ShowInfoButton"] as Style;
                    btnShowInfo.ToolTip = MultiPresenter.Properties.Resources.IDS_APP_MENU_CONNECTION_INFO_SHOW;
                }
                else if (device.isAvailableToHideConnectionInfo)
                {
                    btnShowInfo.IsEnabled = true;
                    btnShowInfo.Style = Resources["Menu_HideInfoButton"] as Style;
                    btnShowInfo.ToolTip = MultiPresenter.Properties.Resources.IDS_APP_MENU_CONNECTION_INFO_HIDE;
                }
                else
                {
                    btnShowInfo.IsEnabled = false;
                }
            }

            // The signal icon and tooltip are refreshed along with the buttons.
            UpdateConnectionIconAndTooltip();

            // 画面切替状態
            imageSourceDisplay.Visibility = Visibility.Collapsed;

            if (manager.IsConnected)
            {
                // Shown only when connected with more than one display device. Only indexes 0 and
                // 1 have images, so for example index 2 of 3 displays leaves the indicator
                // collapsed.
                if (manager.CountOfDisplayDevices > 1)
                {
                    var index = manager.IndexOfSelectedDisplayDevice;
                    if (index == 0)
                    {
                        imageSourceDisplay.Visibility = Visibility.Visible;
                        imageSourceDisplay.Style = Resources["MainMenuImageDisplay1"] as Style;
                    }
                    else if (index == 1)
                    {
                        imageSourceDisplay.Visibility = Visibility.Visible;
                        imageSourceDisplay.Style = Resources["MainMenuImageDisplay2"] as Style;
                    }
                }
            }

            // QRコード
            btnQRCode.Visibility = Visibility.Collapsed;
            // Shown only when connected and a Wi-Fi QR can currently be produced.
            if (manager.IsConnected && WifiQrAvailable())
            {
                btnQRCode.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Tells whether a Wi-Fi QR is available by calling connectedWiFiQR(50) and testing for a
        /// non-null result. Any exception is treated as "not available".
        /// </summary>
        private bool WifiQrAvailable()
        {
            try
            {
                // The null-conditional call yields null when sharedEasyConnection returns null, so
                // the method returns false.
                return IEU_EasyConnection.sharedEasyConnection()?.connectedWiFiQR(50) != null;
            }
            catch (Exception)
            {
                // Wizard Easy 接続しか利用できないので、不具合が出た場合は QR 非表示とする
            }
            return false;
        }

        /// <summary>
        /// Shows the link icon and tooltip only when connected and not in
        /// single-connection-at-start mode. A quality below 5 picks the "terable" style and the
        /// "bad" text. Wireless signal levels map to bands: below 25 gives 0, 25 to 49 gives 1, 50
        /// to 74 gives 2, and 75 or more gives 3. For example, level 60 with quality 4 gives
        /// MainMenuImageWirelessterable2.
        /// </summary>
        private void UpdateConnectionIconAndTooltip()
        {
            var manager = MP_IEUManager.SharedManager();
            if (manager.IsConnected && !manager.IsSingleConnectionAtStartTime)
            {
                var hasQualityError = (manager.ConnectionQuality < 5);
                int signalLevel = MP_SearchManager.SharedManager().CurrentSignalLevel;
                // Connection states not listed here leave the icon as it was.
                switch (manager.ConnectionState)
                {
                    case IEU_ITS.CONNECTION_STATE.ITS_CONNECTION_STATE_DISCONNECTED:
                        imageSignalLevel.Visibility = Visibility.Collapsed;
                        break;
                    case IEU_ITS.CONNECTION_STATE.ITS_CONNECTION_STATE_WIRED:
                        imageSignalLevel.Visibility = Visibility.Visible;
                        imageSignalLevel.Style = Resources[hasQualityError ? "MainMenuImageWiredTerable" : "MainMenuImageWired"] as Style;
                        break;
                    case IEU_ITS.CONNECTION_STATE.ITS_CONNECTION_STATE_WIRELESS:
                        string styleKey;
                        if (signalLevel < 25)
                        {
                            styleKey = hasQualityError ? "MainMenuImageWirelessterable0" : "MainMenuImageWireless0";
                        }
                        else if (signalLevel < 50)
                        {
                            styleKey = hasQualityError ? "MainMenuImageWirelessterable1" : "MainMenuImageWireless1";
                        }
                        else if (signalLevel < 75)
                        {
                            styleKey = hasQualityError ? "MainMenuImageWirelessterable2" : "MainMenuImageWireless2";
                        }
                        else
                        {
                            styleKey = hasQualityError ? "MainMenuImageWirelessterable3" : "MainMenuImageWireless3";
                        }
                        imageSignalLevel.Visibility = Visibility.Visible;
                        imageSignalLevel.Style = Resources[styleKey] as Style;
                        break;
                }

                // ツールチップ
                if (manager.IsConnected)
                {
                    string text = "";
                    if (manager.ConnectionState == IEU_ITS.CONNECTION_STATE.ITS_CONNECTION_STATE_WIRELESS)
                    {
                        // The signal percentage is shown only for wireless connections. The
                        // quality line follows on its own line.
                        text += String.Format(MultiPresenter.Properties.Resources.IDS_RADIO_STRENGTH + " : {0}%\r\n", signalLevel);
                    }

                    // Exactly 5 counts as good, the same bound that hasQualityError uses.
                    string quality = 5 <= manager.ConnectionQuality
                        ? MultiPresenter.Properties.Resources.IDS_COMMUNICATION_STATE_GOOD
                        : MultiPresenter.Properties.Resources.IDS_COMMUNICATION_STATE_BAD;
                    text += String.Format(MultiPresenter.Properties.Resources.IDS_COMMUNICATION_STATE + " : {0}", quality);
                    btnMain.ToolTip = text;
                }
            }
            else
            {
                // Outside a connection both the icon and the tooltip are removed.
                imageSignalLevel.Visibility = Visibility.Collapsed;
                btnMain.ToolTip = null;
            }
        }

        /// <summary>
        /// Refreshes the panel without animation and then the button states.
        /// </summary>
        private void UpdateWindow()
        {
            UpdateOpenCloseButton(false);
            UpdateToggleButton();
        }

        /// <summary>
        /// Does nothing unless asked to animate. Otherwise it staggers the visible buttons 50 ms
        /// apart, each fading and sliding by its own height, top-down when opening and reversed
        /// when closing. The outer height is animated over the whole span. For example, four
        /// visible buttons end at 200 ms, and the outer height runs from 0 to its full height over
        /// those 200 ms.
        /// </summary>
        private void UpdateOpenCloseButton(bool doAnimation)
        {
            bool isOpen = btnMain.IsChecked.Value;
            if (!doAnimation)
            {
                return;
            }

            // 表示状態の設定ボタン取得
            var buttons = panelSettingButtons.Children.OfType<FrameworkElement>()
                .Where(c => c.Visibility == Visibility.Visible);
            // Reversing makes closing start from the bottom button.
            buttons = isOpen ? buttons : buttons.Reverse();

            // 遅延Key
            var current = TimeSpan.FromMilliseconds(0);

            var storyboard = new Storyboard();
            foreach (var button in buttons)
            {
                // フェードアニメーション
                var keyTime = TimeSpan.FromMilliseconds(50);
                var startFrom = isOpen ? 0d : 1d;
                var endTo = isOpen ? 1d : 0d;

                var da = new DoubleAnimationUsingKeyFrames();
                da.KeyFrames.Add(new LinearDoubleKeyFrame { KeyTime = TimeSpan.FromMilliseconds(0), Value = startFrom });
                // Holds the start value until this button's slot begins, so each button waits its
                // turn.
                da.KeyFrames.Add(new LinearDoubleKeyFrame { KeyTime = current, Value = startFrom });
                da.KeyFrames.Add(new LinearDoubleKeyFrame { KeyTime = current + keyTime, Value = endTo });
                Storyboard.SetTarget(da, button);
                Storyboard.SetTargetProperty(da, new PropertyPath(UIElement.OpacityProperty));
                // A fresh TranslateTransform gives the slide animation its RenderTransform Y
                // property to target.
                button.RenderTransform = new TranslateTransform();

                // Slideアニメーション
                var ma = new DoubleAnimationUsingKeyFrames();
                var startY = isOpen ? -button.ActualHeight : 0;
                var endY = isOpen ? 0 : -button.ActualHeight;
                ma.KeyFrames.Add(new LinearDoubleKeyFrame { KeyTime = TimeSpan.FromMilliseconds(0), Value = startY });
                ma.KeyFrames.Add(new LinearDoubleKeyFrame { KeyTime = current, Value = startY });
                ma.KeyFrames.Add(new LinearDoubleKeyFrame { KeyTime = current + keyTime, Value = endY });
                Storyboard.SetTarget(ma, button);
                Storyboard.SetTargetProperty(ma, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));

                storyboard.Children.Add(da);
                storyboard.Children.Add(ma);
                current += keyTime;
            }

            // The panel is made visible before the storyboard so the buttons can be seen while
            // closing. Completed applies the final visibility.
            panelSettingButtons.Visibility = Visibility.Visible;

            var outerHeight = panelSettingButtons.ActualHeight;

            // ボタン表示エリア
            var ha = new DoubleAnimationUsingKeyFrames();
            ha.KeyFrames.Add(new LinearDoubleKeyFrame { KeyTime = TimeSpan.FromMilliseconds(0), Value = isOpen ? 0 : outerHeight });
            ha.KeyFrames.Add(new LinearDoubleKeyFrame { KeyTime = current, Value = isOpen ? outerHeight : 0 });
            Storyboard.SetTarget(ha, panelSettingButtonsOuter);
            Storyboard.SetTargetProperty(ha, new PropertyPath(HeightProperty));
            storyboard.Children.Add(ha);

            // Needed because FillBehavior.Stop drops the animated values when the storyboard ends,
            // so the final visibility and height are written here.
            storyboard.Completed += (_, __) =>
            {
                panelSettingButtons.Visibility = isOpen ? Visibility.Visible : Visibility.Collapsed;
                panelSettingButtonsOuter.Height = isOpen ? panelSettingButtons.ActualHeight : 0;
            };
            storyboard.FillBehavior = FillBehavior.Stop;
            storyboard.Begin();
        }

        /// <summary>
        /// Acts only when IsConnected differs from the last value seen, so repeated calls in the
        /// same state do nothing. On connect it may open the QR popup, and it shows the menu guide
        /// only when the presenter button is ON; in every other case the guide is hidden.
        /// </summary>
        private void UpdateMenuContent()
        {
            var manager = MP_IEUManager.SharedManager();

            var isConnected = manager.IsConnected;
            if (mIsConnected == isConnected)
            {
                return;
            }
            mIsConnected = isConnected;

            // ShowQRCodeIfAvailable relies on the QR button visibility that UpdateToggleButton set
            // just before, in Manager_NeedUpdateControlUI.
            if (mIsConnected && PreferenceManager.SharedPreference().ShowQRAfterConnection)
            {
                ShowQRCodeIfAvailable();
            }

            if (mIsConnected &&
                MP_IEUManager.SharedManager().BecomePresenterState == MP_IEUManager.MP_UI_STATE.ON)
            {
                // 案内表示
                ((App)Application.Current).ShowUIGuide(App.GuideType.MENU, false);
            }
            else
            {
                // 案内非表示
                ((App)Application.Current).HideUIGuide();
            }
        }

        /// <summary>
        /// Keeps the PC awake and starts signal polling for the time of a connection.
        /// StopObservingInConnecting reverses both.
        /// </summary>
        private void StartObservingInConnecting()
        {
            WX_Sleep.sharedSleep().forbidSleeping();
            mSignalCheckTimer.Start();
        }

        /// <summary>
        /// Refreshes the signal icon every 5 seconds. It skips ticks while this or another window
        /// is being dragged, and in single-connection-at-start mode.
        /// </summary>
        private void SignalCheckTimer_Tick(object sender, EventArgs e)
        {
            if (IsOtherWindowDragging || IsMainWindowDragging)
            {
                return;
            }
            if (MP_IEUManager.SharedManager().IsSingleConnectionAtStartTime)
            {
                return;
            }

            UpdateConnectionIconAndTooltip();
        }

        private void StopObservingInConnecting()
        {
            mSignalCheckTimer.Stop();
            WX_Sleep.sharedSleep().permitSleeping();
        }
        #endregion

        #region - Menu events -
        /// <summary>
        /// 他のWindowがドラッグ中状態か
        /// </summary>
        public bool IsOtherWindowDragging { get; set; } = false;

        /// <summary>自分自身がドラッグ中の状態かを表す</summary>
        public bool IsMainWindowDragging { get; set; } = false;

        /// <summary>
        /// ウィンドウ内でマウスが移動した場合の処理
        /// </summary>
        /// <param name="sender">イベントセンダー</param>
        /// <param name="e">イベントデータ</param>
        private void Window_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The window cannot be dragged while the UI guide is shown.
            if (UIGuideVisible()) return;

            // ドラッグ開始    
            Point ptEnd = e.GetPosition(null);
            // A drag starts only when the left button is held and the pointer has moved past the
            // system drag distance from the mouse-down point on either axis.
            if (e.LeftButton == MouseButtonState.Pressed &&
                (Math.Abs(ptEnd.X - mStartDragPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(ptEnd.Y - mStartDragPoint.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                // 別の座標で判定される可能性があるので、確実に開放にする
                if (mouseDownElement != null)
                {
                    mouseDownElement.ReleaseMouseCapture();
                }

                // 左ボタン押下が継続中か？
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // DragMove blocks until the button is released. The flag stops a nested drag
                    // and makes the timer skip refreshes meanwhile.
                    if (IsMainWindowDragging)
                    {
                        return;
                    }
                    IsMainWindowDragging = true;
                    DragMove();
                    IsMainWindowDragging = false;
                    // After the drag, the window is pulled back inside its screen.
                    MoveIntoDisplayArea();
                }
            }
        }

        /// <summary>
        /// Windowコントロールでマウスの左ボタンが押下された場合の処理
        /// </summary>
        /// <param name="sender">イベントセンダー</param>
        /// <param name="e">イベントデータ</param>
        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseDownElement = e.Source as FrameworkElement;

            // マウスの左ボタンが押下された座標（スクリーン座標系）を保持
            mStartDragPoint = e.GetPosition(null);

            // 各UIのマウス左クリック処理
            ((App)Application.Current).Element_MouseLeftButtonDown(sender, e);
        }

        /// <summary>
        /// Unchecking the setting toggles closes any popup through their handlers. The panel then
        /// opens or closes, animated once the window has loaded.
        /// </summary>
        private void btnMain_CheckChanged(object sender, RoutedEventArgs e)
        {
            UncheckAllSettingButtons();
            UpdateOpenCloseButton(mIsLoadedWindow);
        }

        /// <summary>
        /// Shared pattern of the setting toggles. Unchecking closes the popup. Checking unchecks
        /// the other toggles, whose handlers close their popup, and then opens a new popup, so only
        /// one popup is open at a time.
        /// </summary>
        private void btnConnect_CheckChanged(object sender, RoutedEventArgs e)
        {
            var current = sender as ToggleButton;
            if (current == null) return;

            if (current.IsChecked == false)
            {
                ClosePopupIfOpen();
                return;
            }

            // 他のトグルボタンはチェックを外す
            foreach (var button in panelSettingButtons.Children.OfType<ToggleButton>())
            {
                if (button != current)
                    button.IsChecked = false;
            }

            OpenPopup(current, new DisplayDeviceView());
        }

        /// <summary>
        /// Asks before quitting. The power-off checkbox is offered only when connected and
        /// power-off is available. If it is ticked, power-off is sent to each connected device with
        /// the POWEROFF capability before the window closes.
        /// </summary>
        private void btnQuit_Click(object sender, RoutedEventArgs e)
        {
            var manager = MP_IEUManager.SharedManager();

            // 終了確認
            var hasPowerOff = manager.IsConnected && manager.IsAvailableToPowerOff;

            // Main Windowにフォーカスを取りにきている
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.Focus();
            }

            var dialog = new View.Dialog.OKCancelDialog();
            dialog.Message = MultiPresenter.Properties.Resources.IDS_APP_QUIT_MSG;
            dialog.OKText = MultiPresenter.Properties.Resources.IDS_APP_MENU_QUIT;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            dialog.Owner = this;
            dialog.ShowInTaskbar = false;
            if (hasPowerOff)
            {
                dialog.ShowCheckMessage = true;
                dialog.CheckMessage = MultiPresenter.Properties.Resources.IDS_APP_DEVICE_TURN_OFF_MSG;
            }
            if (dialog.ShowDialog().Value)
            {
                if (dialog.IsCheckMessageChecked)
                {
                    foreach (var device in manager.ConnectedDevices)
                    {
                        if (device.isEnabledCapability(IEU_DeviceCapability.POWEROFF))
                        {
                            device.send_PowerOff();
                        }
                    }
                }
                Close();
            }
        }

        /// <summary>
        /// Sends resume only while muted and maximize only while not full screen, so clicking again
        /// does not toggle either back.
        /// </summary>
        private void BecomePresenterButton_Click(object sender, RoutedEventArgs e)
        {
            if (MP_IEUManager.SharedManager().MuteState == MP_IEUManager.MP_UI_STATE.ON)
            {
                MP_IEUManager.SharedManager().SendResume();
            }
            if (MP_IEUManager.SharedManager().FullScreenState == MP_IEUManager.MP_UI_STATE.OFF)
            {
                MP_IEUManager.SharedManager().SendRequestToMaximize();
            }
            UpdateToggleButton();
        }

        /// <summary>
        /// Keeps PopupTarget level with the button that opened the popup. The offset from btnMain
        /// is measured in device pixels and divided by the DPI scale; for example, 300 px at 150%
        /// gives a margin of 200. A button below the screen's bottom edge is clamped to that edge.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            if (btnMain.IsChecked.Value && ContentPopup != null && ContentPopup.OriginalTarget != null)
            {
                var target = ContentPopup.OriginalTarget;
                double targetConvertPositionY = target.PointToScreen(new Point()).Y;
                // PointToScreen and DeviceBounds both use device pixels, so they are compared
                // directly.
                if (targetConvertPositionY > WpfScreen.GetScreenFrom(this).DeviceBounds.Bottom)
                {
                    Point margin = this.PointFromScreen(new Point(target.PointToScreen(new Point()).X,
                        WpfScreen.GetScreenFrom(this).DeviceBounds.Bottom));
                    PopupTarget.Margin = new Thickness(0, margin.Y, 0, 0);
                }
                else
                {
                    var targetY = target.PointToScreen(new Point()).Y;
                    var btnMainY = btnMain.PointToScreen(new Point()).Y;
                    var size = targetY - btnMainY;
                    PopupTarget.Margin = new Thickness(0, size / ViewExtension.GetDpiScaleFactor(this).Y, 0, 0);
                }
            }
            else
            {
                // With no popup, or the main toggle off, the target goes back to the top.
                PopupTarget.Margin = new Thickness();
            }
        }

        /// <summary>
        /// Clamps the window inside its screen. Top and left are set to at least 0, and the right
        /// and bottom edges are held within the screen bounds converted to DIPs. For example, a
        /// right bound of 3840 px at scale 2.0 gives 1920, so a window at Left 1800 that is 200
        /// wide moves to Left 1720.
        /// </summary>
        public void MoveIntoDisplayArea()
        {
            double top = Top;
            double bottom = Top + ActualHeight;
            double left = Left;
            double right = Left + ActualWidth;

            if (top < 0)
            {
                Top = 0;
            }
            if (left < 0)
            {
                Left = 0;
            }
            WpfScreen screen = WpfScreen.GetScreenFrom(this);

            double maxRightPosition = screen.DeviceBounds.Right / ViewExtension.GetDpiScaleFactor(this).X;
            double maxBottomPosition = screen.DeviceBounds.Bottom / ViewExtension.GetDpiScaleFactor(this).Y;

            if (bottom > maxBottomPosition)
            {
                Top = maxBottomPosition - ActualHeight;
            }
            if (right > maxRightPosition)
            {
                Left = maxRightPosition - ActualWidth;
            }

            // Raises LocationChanged 1 ms later, so Window_LocationChanged realigns the popup
            // target after the move.
            this.Dispatcher.DelayInvokeMillis(1, () => { OnLocationChanged(null); });
        }

        /// <summary>
        /// Wraps the content in a PopupOuter, closes any old popup and the guide, offsets
        /// PopupTarget to the target's height below btnMain, and opens a FollowablePopup placed
        /// beside that target.
        /// </summary>
        private void OpenPopup(UIElement target, UserControl content)
        {
            PopupOuter popup = new PopupOuter();
            popup.Placeholder.Children.Add(content);

            ClosePopupIfOpen();

            // UI案内もこの場合は閉じておく
            ((App)Application.Current).HideUIGuide();

            var targetY = target.PointToScreen(new Point()).Y;
            var btnMainY = btnMain.PointToScreen(new Point()).Y;
            var size = targetY - btnMainY;
            PopupTarget.Margin = new Thickness(0, size / ViewExtension.GetDpiScaleFactor(this).Y, 0, 0);

            ContentPopup = new FollowablePopup();
            ContentPopup.Child = popup;
            ContentPopup.StaysOpen = true;
            // OriginalTarget is kept so Window_LocationChanged can recompute the margin when the
            // window moves.
            ContentPopup.OriginalTarget = target;
            ContentPopup.PlacementTarget = PopupTarget;
            ContentPopup.Placement = PlacementMode.Custom;
            ContentPopup.CustomPopupPlacementCallback = PopupPlacementHorizontalCenter;
            ContentPopup.AllowsTransparency = true;
            ContentPopup.IsOpen = true;
            // The popup takes the window's topmost setting.
            ContentPopup.IsTopmost = this.Topmost;
            this.Activate();
        }

        /// <summary>
        /// Offers two placements: to the right of the target, then to the left, both vertically
        /// centered on it. WPF uses the next one if the first does not fit on screen. For example,
        /// a popup 200 high beside a 40-high target gets y = -100 + 20 = -80.
        /// </summary>
        private CustomPopupPlacement[] PopupPlacementHorizontalCenter(Size popupSize, Size targetSize, Point offset)
        {
            return new CustomPopupPlacement[] {
                new CustomPopupPlacement(new Point(targetSize.Width, -popupSize.Height / 2 + targetSize.Height / 2), PopupPrimaryAxis.Horizontal),
                new CustomPopupPlacement(new Point(-popupSize.Width, -popupSize.Height / 2 + targetSize.Height / 2), PopupPrimaryAxis.Horizontal),
            };
        }

        /// <summary>
        /// Returns the screen center of the popup content in DIPs, or null when there is no popup.
        /// Dialogs use it to center themselves on the popup.
        /// </summary>
        public Point? GetPopupCenter()
        {

            if (ContentPopup == null) return null;
            UIElement content = ContentPopup.Child;
            Point point = content.PointToScreen(new Point(content.RenderSize.Width / 2, content.RenderSize.Height / 2));
            point.X /= ViewExtension.GetDpiScaleFactor(this).X;
            point.Y /= ViewExtension.GetDpiScaleFactor(this).Y;
            return point;
        }

        /// <summary>
        /// Each unchecked toggle runs its own handler, which closes the popup.
        /// </summary>
        private void UncheckAllSettingButtons()
        {
            foreach (var button in panelSettingButtons.Children.OfType<ToggleButton>())
            {
                button.IsChecked = false;
            }
        }

        /// <summary>
        /// Does nothing when no popup is open. Otherwise it also resets the target margin.
        /// </summary>
        private void ClosePopupIfOpen()
        {
            if (ContentPopup != null)
            {
                ContentPopup.IsOpen = false;
                ContentPopup = null;
                PopupTarget.Margin = new Thickness();
            }
        }

        /// <summary>
        /// Each command button sends its request, unchecks the toggles and refreshes the buttons
        /// from the manager's current state.
        /// </summary>
        private void btnFullScreen_Checked(object sender, RoutedEventArgs e)
        {
            MP_IEUManager.SharedManager().SendChangePresenter();
            UncheckAllSettingButtons();
            UpdateToggleButton();
        }

        private void btnMuteScreen_Checked(object sender, RoutedEventArgs e)
        {
            MP_IEUManager.SharedManager().SendChangeMute();
            UncheckAllSettingButtons();
            UpdateToggleButton();
        }

        private void btnLockScreen_Checked(object sender, RoutedEventArgs e)
        {
            MP_IEUManager.SharedManager().SendChangeInterruptPresentation();
            UncheckAllSettingButtons();
            UpdateToggleButton();
        }

        /// <summary>
        /// Sends show or hide according to what the single device allows. With several devices it
        /// only resets the toggles.
        /// </summary>
        private void btnShowInfo_Click(object sender, RoutedEventArgs e)
        {
            // 単体接続でなければ未考慮
            if (MP_IEUManager.SharedManager().ConnectedDevices != null && MP_IEUManager.SharedManager().ConnectedDevices.Count() == 1)
            {
                var device = MP_IEUManager.SharedManager().ConnectedDevices.First();
                if (device.isAvailableToShowConnectionInfo)
                {
                    device.send_ShowConnectionInfo();
                }
                else if (device.isAvailableToHideConnectionInfo)
                {
                    device.send_HideConnectionInfo();
                }
            }
            UncheckAllSettingButtons();
            UpdateToggleButton();
        }

        /// <summary>
        /// Same toggle pattern. Only the exact Ctrl+Alt+Shift combination opens the port settings
        /// dialog instead of the popup, and the toggle is unchecked first.
        /// </summary>
        private void btnOption_CheckChanged(object sender, RoutedEventArgs e)
        {
            var current = sender as ToggleButton;
            if (current == null) return;

            if (current.IsChecked == false)
            {
                ClosePopupIfOpen();
                return;
            }

            // 他のトグルボタンはチェックを外す
            foreach (var button in panelSettingButtons.Children.OfType<ToggleButton>())
            {
                if (button != current)
                    button.IsChecked = false;
            }

            // Ctrl+Alt+Shiftキー押下時はポート設定ダイアログを開く
            if (Keyboard.Modifiers == (ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift))
            {
                current.IsChecked = false;
                // Main Windowにフォーカスを取りにきている
                if (Application.Current.MainWindow != null)
                {
                    Application.Current.MainWindow.Focus();
                }
                new View.Dialog.Settings.PortSettingDialog()
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ShowInTaskbar = false,
                }.ShowDialog();
                return;
            }

            OpenPopup(current, new SettingView());
        }

        /// <summary>
        /// Same toggle pattern, opening the QR code view.
        /// </summary>
        private void btnQRCode_CheckChanged(object sender, RoutedEventArgs e)
        {
            var current = sender as ToggleButton;
            if (current == null)
            {
                return;
            }

            if (current.IsChecked == false)
            {
                ClosePopupIfOpen();
                return;
            }

            // 他のトグルボタンはチェックを外す
            foreach (var button in panelSettingButtons.Children.OfType<ToggleButton>())
            {
                if (button != current)
                    button.IsChecked = false;
            }

            OpenPopup(current, new View.QR.QRCodeView());
        }

        /// <summary>
        /// Opens the QR popup only if the button is visible and a QR can still be produced.
        /// Checking the button opens it through btnQRCode_CheckChanged.
        /// </summary>
        private void ShowQRCodeIfAvailable()
        {
            if (btnQRCode.Visibility != Visibility.Visible)
            {
                return;
            }

            if (WifiQrAvailable())
            {
                btnQRCode.IsChecked = true;
            }
        }
        #endregion

        #region - Public methods -
        /// <summary>
        /// Key handling is passed on to the App.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            ((App)Application.Current).OnKeyDown(e);
        }

        /// <summary>
        /// Starts the connection, records the device types, and blocks in the progress dialog. A
        /// manager event ends it with true; a user cancel returns false and stops device
        /// preparation. The field is cleared when the dialog closes.
        /// </summary>
        public void ConnectToDevices(IEU_Device[] devices)
        {
            MP_IEUManager.SharedManager().ConnectToDevices(devices);
            mConnectingDeviceTypeArray = devices.Select(t => t.deviceType).ToArray();

            // Main Windowにフォーカスを取りにきている
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.Focus();
            }
            mConnectionDialog = new View.Dialog.ConnectionDialog();
            // Centered on the open popup, if there is one.
            mConnectionDialog.Center = GetPopupCenter();
            mConnectionDialog.Owner = this;
            mConnectionDialog.ShowInTaskbar = false;
            // Only an explicit false counts as a cancel.
            if (mConnectionDialog.ShowDialog() == false)
            {
                // ユーザー操作（キャンセル）によって，処理が中断された場合は，初期化
                MP_IEUManager.SharedManager().StopPrepareDevices();
            }
            mConnectionDialog = null;
        }


        /// <summary>
        /// Same flow as ConnectToDevices, but the dialog is centered on the screen instead of the
        /// popup.
        /// </summary>
        public void ReconnectToDevices(IEU_Device[] devices)
        {
            MP_IEUManager.SharedManager().ConnectToDevices(devices);
            mConnectingDeviceTypeArray = devices.Select(t => t.deviceType).ToArray();

            // Main Windowにフォーカスを取りにきている
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.Focus();
            }
            mConnectionDialog = new View.Dialog.ConnectionDialog();
            mConnectionDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            mConnectionDialog.Owner = this;
            mConnectionDialog.ShowInTaskbar = false;
            if (mConnectionDialog.ShowDialog() == false)
            {
                // ユーザー操作（キャンセル）によって，処理が中断された場合は，初期化
                MP_IEUManager.SharedManager().StopPrepareDevices();
            }
            mConnectionDialog = null;
        }

        #endregion

        #region - Overriden methods -
        /// <summary>
        /// Restores the saved position with SetWindowPlacement before the window is shown. With no
        /// saved position, it uses a point 100 DIPs from the primary screen's right edge and top,
        /// converted to device pixels. For example, width 1920, window 300 and scale 1.5 give left
        /// 1520 × 1.5 = 2280 and top 150.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var pos = PreferenceManager.SharedPreference().WindowPosition;

            Win32API.WINDOWPLACEMENT placement = default(Win32API.WINDOWPLACEMENT);
            // Win32 requires length to hold the structure size.
            placement.length = Marshal.SizeOf(typeof(Win32API.WINDOWPLACEMENT));
            placement.flags = 0;
            placement.showCmd = Win32API.SW.SHOWNORMAL;

            if (pos == null)
            {
                double left = SystemParameters.FullPrimaryScreenWidth - ActualWidth - 100;
                pos = new Point(left * ViewExtension.GetDpiScaleFactor(this).X, 100 * ViewExtension.GetDpiScaleFactor(this).Y);
            }

            placement.normalPosition = new Win32API.RECT(
                    (int)pos.Value.X,
                    (int)pos.Value.Y,
                    (int)(pos.Value.X + ActualWidth),
                    (int)(pos.Value.Y + ActualHeight));
            Win32API.SetWindowPlacement(new WindowInteropHelper(this).Handle, ref placement);
        }

        /// <summary>
        /// Activation cancels a pending deactivation, closes the side menu and restores the window.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            mDeactivating = false;

            // アクティブになったら閉じるサイドメニュー
            CloseSideMenu();
            WindowState = WindowState.Normal;
        }

        /// <summary>
        /// On losing activation, a check is queued. It gives up if a modal is open, the window has
        /// no presentation source, the window is active again, or Activated has cleared the flag.
        /// When not always-on-top and connected, it shows the side menu and minimizes the window,
        /// unless the window was reactivated meanwhile.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // ウインドウがアクティブでなくなったら閉じるサイドメニュー
            if (mDeactivating)
            {
                return;
            }

            // Set once, so repeated deactivations queue only one pending check.
            mDeactivating = true;
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (ComponentDispatcher.IsThreadModal)
                {
                    // モーダルが存在している場合は移行を遅延する（最後に開いたモーダルをアクティベートすると、一番上にもってくるため）
                    mDeactivating = false;
                    return;
                }
                if (PresentationSource.FromVisual(this) == null)
                {
                    mDeactivating = false;
                    return;
                }
                if (this.IsActive)
                {
                    mDeactivating = false;
                    return;
                }
                if (!mDeactivating)
                {
                    return;
                }
                // 常時最前面オフに時、サイドメニューに移行
                if (!PreferenceManager.SharedPreference().WindowAlwaysOnTop && MP_IEUManager.SharedManager().IsConnected)
                {
                    ShowSideMenu();
                    // 見失い対策
                    if (!mDeactivating)
                    {
                        return;
                    }
                    if (this.IsActive)
                    {
                        mDeactivating = false;
                        return;
                    }
                    this.WindowState = WindowState.Minimized;
                    mDeactivating = false;
                }
            }));
        }

        /// <summary>
        /// Opens a new topmost side menu, closing any old one. Its vertical center is the saved
        /// ratio of the working-area height, and a ratio outside 0 to 1 falls back to 0.5. It snaps
        /// to the left or right screen edge. For example, a working height of 1080 at scale 1,
        /// ratio 0.25 and a menu 200 high give Top 270 - 100 = 170.
        /// </summary>
        private void ShowSideMenu()
        {
            // サイドメニューが開いていたら閉じる（古いのが表示されたりしないため）
            CloseSideMenu();
            // UI案内も閉じる
            ((App)Application.Current).HideUIGuide();
            // 画面情報
#pragma warning disable IDE0001 // 簡素化できる名前
            var screen = MultiPresenter.Util.WpfScreen.GetScreenFrom(this.PointToScreen(new System.Windows.Point(0, 0)));
#pragma warning restore IDE0001 // 簡素化できる名前
            var dpiScale = ViewExtension.GetDpiScaleFactor(this);
            // サイドメニュー表示
            var ratio = PreferenceManager.SharedPreference().SideMenuVerticalPosition;
            var snapLeft = PreferenceManager.SharedPreference().SideMenuSnapToLeft;
            sideMenuWindow = new SideMenuWindow();
            sideMenuWindow.Topmost = true;
            sideMenuWindow.MainWindow = this;
            sideMenuWindow.SnapToLeft = snapLeft;
            if (ratio < 0 || ratio > 1)
            {
                ratio = 0.5;
            }
            sideMenuWindow.Top = screen.WorkingArea.Height / dpiScale.Y * ratio - sideMenuWindow.Height / 2;
            if (snapLeft)
            {
                sideMenuWindow.Left = screen.DeviceBounds.Left / dpiScale.X;
            }
            else
            {
                sideMenuWindow.Left = (screen.DeviceBounds.Right / dpiScale.X) - sideMenuWindow.Width;
            }
            sideMenuWindow.Show();
        }

        /// <summary>
        /// Saves the side menu's center ratio and side, then closes it. A null presentation source
        /// means the window is already closed. Exceptions are ignored, and the field is always
        /// cleared.
        /// </summary>
        private void CloseSideMenu()
        {
            if (sideMenuWindow == null || PresentationSource.FromVisual(sideMenuWindow) == null)
            {
                return;
            }
            try
            {
                // サイドメニュー位置を保存
                var screenPos = sideMenuWindow.PointToScreen(new Point(0, 0));
                var dpiScale = ViewExtension.GetDpiScaleFactor(this);
                var screen = WpfScreen.GetScreenFrom(screenPos);
                // Inverse of the placement in ShowSideMenu: Top 170, Height 200 and working height
                // 1080 give (170 + 100) / 1080 = 0.25.
                var ratio = (sideMenuWindow.Top + (sideMenuWindow.Height / 2)) / (screen.WorkingArea.Height / dpiScale.Y);
                PreferenceManager.SharedPreference().SideMenuVerticalPosition = ratio;
                PreferenceManager.SharedPreference().SideMenuSnapToLeft = sideMenuWindow.SnapToLeft;
                // 閉じる
                sideMenuWindow.Close();
            }
            catch (Exception) { }   // 落ちても問題なさそうなので握りつぶす
            sideMenuWindow = null;
        }

        /// <summary>
        /// Saves the side menu's position using the screen under the mouse, then restores the main
        /// window 100 ms later. Window_Activated closes the side menu.
        /// </summary>
        internal void ShowFromSideMenu()
        {
            // サイドメニューの座標を保存
            if (sideMenuWindow == null)
            {
                return;
            }
            var mouseDownPos = sideMenuWindow.PointToScreen(Mouse.GetPosition(sideMenuWindow));
            var dpiScale = ViewExtension.GetDpiScaleFactor(this);
            var screen = WpfScreen.GetScreenFrom(mouseDownPos);
            var ratio = (sideMenuWindow.Top + (sideMenuWindow.Height / 2)) / (screen.WorkingArea.Height / dpiScale.Y);
            PreferenceManager.SharedPreference().SideMenuVerticalPosition = ratio;
            PreferenceManager.SharedPreference().SideMenuSnapToLeft = sideMenuWindow.SnapToLeft;
            // メインウインドウを元に戻す
            Dispatcher.DelayInvokeMillis(100, () => { WindowState = WindowState.Normal; });
        }
        #endregion

        /// <summary>
        /// Copies the panel's new height to the outer container once the dispatcher gets to it.
        /// While the outer height is still 0, during startup, nothing is done.
        /// </summary>
        private void panelSettingButtons_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // stackpanelのサイズ初期化の中でこの処理で引っかかるので、初期化時は無視する
            if (panelSettingButtonsOuter.ActualHeight == 0)
            {
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                panelSettingButtonsOuter.Height = e.NewSize.Height;
            }));
        }

        /// <summary>
        /// Builds an owned dialog, not yet shown, centered on the popup or the screen. A null
        /// okText keeps the dialog's default caption. The caller calls ShowDialog.
        /// </summary>
        private View.Dialog.OKCancelDialog BuildMessageDialog(
            string message,
            bool showPopupCenter,
            string okText = null,
            bool showCancel = true)
        {
            var dialog = new View.Dialog.OKCancelDialog();
            dialog.Message = message;
            dialog.Owner = this;
            dialog.ShowInTaskbar = false;
            dialog.ShowCancel = showCancel;
            if (okText != null)
            {
                dialog.OKText = okText;
            }
            if (showPopupCenter)
            {
                dialog.Center = GetPopupCenter();
            }
            else
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            return dialog;
        }

        #region - UI Guide -
        /// <summary>
        /// Shows the guide panel. The guide popup opens only if the last connection state seen by
        /// UpdateMenuContent is connected and the presenter button is visible. It then updates the
        /// dimmers.
        /// </summary>
        internal void ShowUIGuide()
        {
            var displayed = btnBecomePresenter.Visibility == Visibility.Visible;
            UIGuidePanel.Visibility = Visibility.Visible;
            PopupPresenter.IsTopmost = this.Topmost;
            PopupPresenter.IsOpen = mIsConnected && displayed;
            UpdateUIGuideDimmerIfNeeds();
        }

        internal void HideUIGuide()
        {
            PopupPresenter.IsOpen = false;
            UIGuidePanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Closing and reopening an open popup makes WPF compute its placement again.
        /// </summary>
        private void UpdateUIGuidePopupPositionIfNeeds()
        {
            if (PopupPresenter.IsOpen)
            {
                PopupPresenter.IsOpen = false;
                PopupPresenter.IsOpen = true;
            }
            UpdateUIGuideDimmerIfNeeds();
        }

        /// <summary>
        /// While the guide is shown, each dimmer copies its button's visibility, and otherwise it
        /// is collapsed. The presenter dimmer is the exception: it is Hidden when connected with
        /// the button visible, and collapsed in every other case.
        /// </summary>
        private void UpdateUIGuideDimmerIfNeeds()
        {
            bool guideDisplayed = UIGuideVisible();
            Visibility hiddenVisibility = Visibility.Collapsed;

            var isConnected = MP_IEUManager.SharedManager().IsConnected;
            var visible = btnBecomePresenter.Visibility == Visibility.Visible;

            DimmerStatus.Visibility = guideDisplayed ? btnMain.Visibility : hiddenVisibility;

            DimmerBecomePresenter.Visibility = guideDisplayed
                ? isConnected
                    ? visible
                        ? Visibility.Hidden
                        : hiddenVisibility
                    : hiddenVisibility
                : hiddenVisibility;

            DimmerDisplay.Visibility = guideDisplayed ? btnConnect.Visibility : hiddenVisibility;
            DimmerMaximize.Visibility = guideDisplayed ? btnFullScreen.Visibility : hiddenVisibility;
            DimmerPause.Visibility = guideDisplayed ? btnMuteScreen.Visibility : hiddenVisibility;
            DimmerLock.Visibility = guideDisplayed ? btnLockScreen.Visibility : hiddenVisibility;
            DimmerInfo.Visibility = guideDisplayed ? btnShowInfo.Visibility : hiddenVisibility;
            DimmerSettings.Visibility = guideDisplayed ? btnOption.Visibility : hiddenVisibility;
            DimmerQR.Visibility = guideDisplayed ? btnQRCode.Visibility : hiddenVisibility;
            DimmerQuit.Visibility = guideDisplayed ? btnQuit.Visibility : hiddenVisibility;
        }

        private bool UIGuideVisible()
        {
            return UIGuidePanel.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// A size change of the guide panel moves the guide popup and updates the dimmers.
        /// </summary>
        private void UIGuidePanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateUIGuidePopupPositionIfNeeds();
        }
        #endregion

        #region - Other -
        /// <summary>
        /// True between Window_Deactivated and its queued check. Window_Activated clears it to
        /// cancel the move to the side menu.
        /// </summary>
        private bool mDeactivating = false;
        /// <summary>
        /// The side menu currently shown, or null.
        /// </summary>
        private SideMenuWindow sideMenuWindow;
        #endregion
    }
}
