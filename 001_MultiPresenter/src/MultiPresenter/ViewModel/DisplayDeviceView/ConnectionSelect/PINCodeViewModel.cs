/*
 * Drives a four-digit PIN entry screen that connects to display devices found by the shared
 * MP_SearchManager. Keypad presses build PINCode and copy each digit into the bindable PINDigit
 * properties. The fourth digit leads to CheckPinCode, either at once or after the running search
 * finishes. With no match and easy connection in use, it asks the manager to switch networks
 * behind a modal ConnectionDialog, which event handlers close through CloseConnectionDialog.
 * ShowConnectionDialog then resumes to show an error, ask for a security key, connect, or cancel.
 * Loaded subscribes the handlers and Unloaded removes them, and the m-prefixed flags carry state
 * between them.
 */
using System;
using System.Linq;
using IEULite;
using MultiPresenter.View.Dialog;
using MultiPresenter.View;
using MultiPresenter.View.DisplayDevice.ConnectionSelect;
using System.Windows;
using System.Windows.Input;
using MultiPresenter.Manager;
using MultiPresenter.Util;
using MultiPresenter.Properties;

namespace MultiPresenter.ViewModel.DisplayDeviceView.ConnectionSelect
{
    class PINCodeViewModel : ViewModelBase, IPINCodeView
    {
        #region variables
        /// <summary>
        /// True between WillChangeNetwork and the matching success, failure or cancel event.
        /// CancelPINCodeConnect reads it to choose between cancelling the network change and simply
        /// clearing the PIN and searching again.
        /// </summary>
        private bool mIsChangingNetwork = false;
        /// <summary>
        /// Set by the cancel paths and reset only when a full PIN is entered. While it is true,
        /// several manager handlers skip their work, and a newly opened ConnectionDialog shows the
        /// cancelling message and cannot be closed.
        /// </summary>
        private bool mIsConnectCanceled = false;
        /// <summary>
        /// Set once CheckPinCode asks for a network change, so a ConnectionDialog opened afterwards
        /// shows the Wi-Fi setting message instead of the searching one.
        /// </summary>
        private bool mIsChangedConnect = false;
        /// <summary>
        /// True from the fourth digit until ClearPINCode. Found-device updates are acted on only
        /// while it is true, and IP address changes restart the search only while it is false.
        /// </summary>
        private bool mIsPINCodeInputEnd = false;
        /// <summary>
        /// Error code from a failed network change. It is kept until ShowConnectionDialog resumes
        /// after its dialog closes, shows the matching message and clears it.
        /// </summary>
        private string mConnectErrorCode = null;
        /// <summary>
        /// SSID that needs a security key. A null SSID from the event is stored as an empty string,
        /// which ShowConnectionDialog's IsNullOrEmpty check treats the same as no request.
        /// </summary>
        private string mNeedEnterPasswordSSID = null;
        /// <summary>
        /// Non-null only while ShowConnectionDialog is waiting in ShowDialog. CloseConnectionDialog
        /// and the code after ShowDialog both set it back to null, and ShowConnectionDialog refuses
        /// to open a second dialog while it is set.
        /// </summary>
        private ConnectionDialog mConnectionDialog = null;
        /// <summary>
        /// When true, ShowConnectionDialog shows no dialog and instead connects to the devices
        /// matching PINCode.
        /// </summary>
        private bool mStartConnect = false;
        #endregion

        #region construct
        public PINCodeViewModel()
        {
        }
        #endregion

        #region properties
        /// <summary>
        /// Holds the entered digits as a string of at most four characters. It raises no change
        /// notification, so the view sees it only through the four PINDigit properties.
        /// </summary>
        public string PINCode { get; set; }

        public const string PINDigit1PropertyName = "PINDigit1";
        private string _pinDigit1;
        public string PINDigit1
        {
            get
            {
                return _pinDigit1;
            }

            set
            {
                // Equal values return early, so bindings get no redundant PropertyChanged. The
                // other three digit properties follow the same pattern.
                if (_pinDigit1 == value)
                {
                    return;
                }

                _pinDigit1 = value;
                RaisePropertyChanged(PINDigit1PropertyName);
            }
        }

        public const string PINDigit2PropertyName = "PINDigit2";
        private string _pinDigit2;
        public string PINDigit2
        {
            get
            {
                return _pinDigit2;
            }

            set
            {
                if (_pinDigit2 == value)
                {
                    return;
                }

                _pinDigit2 = value;
                RaisePropertyChanged(PINDigit2PropertyName);
            }
        }

        public const string PINDigit3PropertyName = "PINDigit3";
        private string _pinDigit3;
        public string PINDigit3
        {
            get
            {
                return _pinDigit3;
            }

            set
            {
                if (_pinDigit3 == value)
                {
                    return;
                }

                _pinDigit3 = value;
                RaisePropertyChanged(PINDigit3PropertyName);
            }
        }

        public const string PINDigit4PropertyName = "PINDigit4";
        private string _pinDigit4;
        public string PINDigit4
        {
            get
            {
                return _pinDigit4;
            }

            set
            {
                if (_pinDigit4 == value)
                {
                    return;
                }

                _pinDigit4 = value;
                RaisePropertyChanged(PINDigit4PropertyName);
            }
        }
        #endregion

        #region observer
        /**
         * This method will register observer when the current page is shown.
         */
        private void StartupObserver()
        {
            // The manager is shared, so every handler added here must be removed in EndObserver.
            // Otherwise the manager keeps this view model alive and its handlers keep firing after
            // the page is hidden.
            MP_SearchManager manager = MP_SearchManager.SharedManager();

            manager.DidStartSearchDevices += Manager_DidStartSearchDevices;
            manager.DidUpdateFoundDevices += Manager_DidUpdateFoundDevices;
            manager.DidFinishSearchDevices += Manager_DidFinishSearchDevices;
            manager.DidFinishAllSearchDevices += Manager_DidFinishAllSearchDevices;
            manager.WillChangeNetwork += Manager_WillChangeNetwork;
            manager.DidChangeNetwork += Manager_DidChangeNetwork;
            manager.DidFailToChangeNetwork += Manager_DidFailToChangeNetwork;
            manager.DidCancelToChangeNetwork += Manager_DidCancelToChangeNetwork;
            manager.RequestToEnterPassword += Manager_RequestToEnterPassword;
            manager.WillRecoverNetwork += Manager_WillRecoverNetwork;
            manager.DidRecoverNetwork += Manager_DidRecoverNetwork;
            manager.FailedToRecoverNetwork += Manager_FailedToRecoverNetwork;
        }

        /**
         * This method will unregister observeer when the current page is hidden.
         */
        private void EndObserver()
        {
            MP_SearchManager manager = MP_SearchManager.SharedManager();

            manager.DidStartSearchDevices -= Manager_DidStartSearchDevices;
            manager.DidUpdateFoundDevices -= Manager_DidUpdateFoundDevices;
            manager.DidFinishSearchDevices -= Manager_DidFinishSearchDevices;
            manager.DidFinishAllSearchDevices -= Manager_DidFinishAllSearchDevices;
            manager.WillChangeNetwork -= Manager_WillChangeNetwork;
            manager.DidChangeNetwork -= Manager_DidChangeNetwork;
            manager.DidFailToChangeNetwork -= Manager_DidFailToChangeNetwork;
            manager.DidCancelToChangeNetwork -= Manager_DidCancelToChangeNetwork;
            manager.RequestToEnterPassword -= Manager_RequestToEnterPassword;
            manager.WillRecoverNetwork -= Manager_WillRecoverNetwork;
            manager.DidRecoverNetwork -= Manager_DidRecoverNetwork;
            manager.FailedToRecoverNetwork -= Manager_FailedToRecoverNetwork;
        }
        #endregion

        #region commands
        /**
         * Command when Key Pressed.
         */
        private ICommand _keyPadPressedCommand = null;
        public ICommand KeyPadPressedCommand
        {
            get
            {
                // Created on first read and reused after that. The parameter is cast with as, so a
                // non-string parameter arrives as null, which KeyPadPressed treats as a delete
                // key.
                return _keyPadPressedCommand ??
                    (_keyPadPressedCommand = CreateCommand(key =>
                    {
                        KeyPadPressed(key as string);
                    }));
            }
        }
        #endregion

        #region event handlers
        /**
         * Event handler when start search device.
         */
        void Manager_DidStartSearchDevices(object sender, EventArgs e)
        {
        }

        /**
         * Event handler when update found device.
         */
        void Manager_DidUpdateFoundDevices(object sender, EventArgs e)
        {
            //無線接続先のネットワークをスキャン中は処理しない
            if (!mIsPINCodeInputEnd)
            {
                // Before the fourth digit, or after ClearPINCode, found-device updates are
                // ignored.
                return;
            }
            //デバイス一覧にPINコードと一致したデバイスが表示されたら検索を終了する
            IEU_Device[] foundDevices = MP_SearchManager.SharedManager().FoundDevicesWithPIN(this.PINCode);
            if (foundDevices.Any())
            {
                // One matching device is enough to stop the search early, without waiting for it
                // to run to its end.
                MP_SearchManager.SharedManager().StopSearchDevice();
            }
        }

        /**
         * Event handler when end search device.
         */
        void Manager_DidFinishSearchDevices(object sender, EventArgs e)
        {
        }

        /**
        * Event handler when end search device.
        */
        void Manager_DidFinishAllSearchDevices(object sender, EventArgs e)
        {
            //検索終了のタイミングでキャンセルチェック
            if (mIsConnectCanceled)
            {
                // Closing as cancelled sets DialogResult to false. ShowConnectionDialog, resuming
                // after ShowDialog, then sees result false and runs CancelPINCodeConnect, and no
                // PIN check follows.
                CloseConnectionDialog(true);
                return;
            }
            // This runs the PIN check that InputPINCodeDidEnd put off while a search was running.
            CheckPinCode();
        }

        /**
         * Event handler when before change network.
         */
        void Manager_WillChangeNetwork(object sender, EventArgs e)
        {
            mIsChangingNetwork = true;
        }

        /**
        * Event handler when change network.
        */
        void Manager_DidChangeNetwork(object sender, EventArgs e)
        {
            mIsChangingNetwork = false;
            //ネットワークの検索のメッセージを設定
            if (mConnectionDialog != null && mIsConnectCanceled == false)
            {
                // The check keeps the cancelling message in place once the user has cancelled.
                mConnectionDialog.Message = Resources.IDS_CONNECT_STATUS_SEARCHING;
            }
            //ネットワークを変更時は、ネットワークのブロードキャストの検索を開始する
            MP_SearchManager.SharedManager().StartSearchByBroadcast();
        }

        /**
        * Event handler when failed to change network.
        */
        void Manager_DidFailToChangeNetwork(object sender, MP_SearchManager.FailToChangeNetworkEventArgs args)
        {
            //キャンセルした場合は処理しない。
            if (mIsConnectCanceled == false)
            {
                // Stored before closing so ShowConnectionDialog can show the error after its
                // ShowDialog returns. The flag is cleared so a later cancel does not try to cancel
                // a change that has already ended.
                mConnectErrorCode = args.ErrorCode;
                mIsChangingNetwork = false;
                //ネットワークを変更できなかった場合はダイアログを閉じる
                CloseConnectionDialog(true);
            }
        }

        /**
        * Event handler when cancel change network.
        */
        void Manager_DidCancelToChangeNetwork(object sender, MP_SearchManager.CancelToChangeNetworkEventArgs args)
        {
            // If the switch had already happened, the previous network is restored and the dialog
            // stays open; DidRecoverNetwork or FailedToRecoverNetwork close it.
            mIsChangingNetwork = false;
            //ネットワークを変更していた場合は接続先のネットワークに変更している最中は処理しない
            if (args.Changed)
            {
                //接続先に変更出来た場合は前のネットワークに戻す
                IEU_EasyConnection.sharedEasyConnection().recoverNetwork();
            }
            else
            {
                // The switch never happened, so nothing needs restoring and the cancel ends here.
                mIsConnectCanceled = true;
                //接続ダイアログを閉じる
                CloseConnectionDialog(true);
                //PINコードをクリア
                CancelPINCodeConnect();
            }
        }

        /**
        * Event handler when request entry password.
        */
        void Manager_RequestToEnterPassword(object sender, MP_SearchManager.SSIDEventArgs args)
        {
            //キャンセルされていた場合は処理しない
            if (mIsConnectCanceled)
            {
                return;
            }
            // Stored before closing with canceled false, which sets DialogResult to true.
            // ShowConnectionDialog then resumes into its security key branch instead of
            // cancelling.
            mNeedEnterPasswordSSID = args.SSID == null ? "" : args.SSID;
            //保存済みパスワードを使用するネットワークを変更できず、
            //パスワードを保存していないネットワークの場合はセキュリティキー入力する必要がある。
            CloseConnectionDialog(false);
        }

        /**
         * Event handler when before recover network.
         */
        void Manager_WillRecoverNetwork(object sender, EventArgs e)
        {
        }

        /**
         * Event handler when recover network.
         */
        void Manager_DidRecoverNetwork(object sender, EventArgs e)
        {
            // Same end as a cancel without a network switch: mark cancelled, close the dialog,
            // clear the PIN and search again.
            mIsConnectCanceled = true;
            //ネットワークを変更し終わったタイミングでネットワーク変更ダイアログを閉じる
            CloseConnectionDialog(true);
            //PINコードをクリア
            CancelPINCodeConnect();
        }

        /**
         * Event handler when failed to recover network.
         */
        void Manager_FailedToRecoverNetwork(object sender, MP_SearchManager.SSIDEventArgs args)
        {
            mIsConnectCanceled = true;
            //ネットワークを変更し終わったタイミングでネットワーク変更ダイアログを閉じる
            CloseConnectionDialog(true);
            //PINコードをクリア
            CancelPINCodeConnect();
            // Focus returns to the main window before the modal error message, which names the
            // SSID that could not be restored.
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.Focus();
            }
            ShowMessageDialog(String.Format(Resources.IDS_NOT_RESTORED_NETWORK_ERR_MSG, args.SSID));
        }
        #endregion
        #region functions
        /**
         * Endtry Key Pressed
         * @param num pressed number key
         */
        private void NumKeyPressed(int num)
        {
            // Builds PINCode one digit at a time. Presses beyond the fourth digit are dropped, but
            // InputPINCodeDidEnd is still reached again. For example, with 1234 entered, pressing
            // 5 leaves 1234 and repeats the completion step.
            if (String.IsNullOrEmpty(this.PINCode))
            {
                PINCode = num.ToString();
            }
            else
            {
                if(PINCode.Length < 4)
                {
                    PINCode += num.ToString();
                }
            }
            UpdatePinDigit();
            if(PINCode.Length == 4)
            {
                InputPINCodeDidEnd();
            }
        }

        /**
         * Check Pincode.
         */
        private void CheckPinCode()
        {
            //入力したPINコードのチェック
            if (this.PINCode == null || PINCode.Length < 4)
            {
                // An incomplete PIN is never checked, for example when the user cleared digits
                // while a search was running.
                return;
            }
            //入力したPINコードでデバイス一覧を検索する
            IEU_Device[] foundDevices = MP_SearchManager.SharedManager().FoundDevicesWithPIN(this.PINCode);
            //入力したPINコードに一致するデバイスがない場合はネットワークを変更する
            if (foundDevices.Count() == 0)
            {
                // With no match, easy connection decides the path: either switch to the network
                // tied to the PIN, or report that no device matches and reset.
                if (IEU_EasyConnection.sharedEasyConnection().isUsingEasyCon)
                {
                    //検索設定をEasyConnect接続に設定
                    MP_SearchManager.SharedManager().ChangeNetworkWithPIN(this.PINCode);
                    // Set after the request so that a dialog opened next shows the Wi-Fi setting
                    // message. An already open dialog gets the same message directly.
                    mIsChangedConnect = true;
                    if (mConnectionDialog != null)
                    {
                        mConnectionDialog.Message = Resources.IDS_CONNECT_STATUS_SETTING_WIFI;
                    }
                    // Blocks in ShowDialog until a manager handler closes the dialog. It returns
                    // at once if a dialog is already open, as when this runs from
                    // DidFinishAllSearchDevices after InputPINCodeDidEnd opened one.
                    ShowConnectionDialog();
                }
                else
                {
                    // Any open progress dialog is closed as not cancelled, so its waiting
                    // ShowConnectionDialog does not also run the cancel step; the cancel happens
                    // here instead.
                    CloseConnectionDialog(false);
                    ShowMessageDialog(MP_SearchManager.GetConnectErrorMessage("EASY_CONNECTION_E_NOT_MATCH_PINCODE"));
                    CancelPINCodeConnect();
                }
            }
            else
            {
                //2台以上に一致したら確認ダイアログを出す
                if (foundDevices.Count() > 1)
                {
                    // Several devices share the PIN. The progress dialog is closed, the user picks
                    // one device in a modal conflict dialog, and the PIN is cleared whether or not
                    // a device was chosen.
                    CloseConnectionDialog(false);
                    MainWindow window = Application.Current.MainWindow as MainWindow;
                    PINCodeConflictDialog dialog = new PINCodeConflictDialog(PINCode, foundDevices);
                    dialog.Owner = window;
                    dialog.Center = window.GetPopupCenter();
                    dialog.ShowInTaskbar = false;
                    dialog.ShowDialog();
                    if(dialog.SelectedDevice != null)
                    {
                        (Application.Current as App).ConnectToDevices(new IEU_Device[]{dialog.SelectedDevice});
                    }
                    ClearPINCode();
                }
                else
                {
                    //無線接続対象のデバイスを見つけた場合は、見つけたデバイスで接続する
                    this.mStartConnect = true;
                    if (mConnectionDialog != null)
                    {
                        CloseConnectionDialog(false);
                    }
                    else
                    {
                        ShowConnectionDialog();
                    }
                }
            }
        }

        /**
         * exec when input PIN code did complete.
         */
        private void InputPINCodeDidEnd()
        {
            // Flags from a previous attempt are reset before anything else.
            mIsConnectCanceled = false;
            mIsChangedConnect = false;
            // A dialog that is still open means an earlier attempt is in progress, so no new check
            // starts.
            if (mConnectionDialog != null)
            {
                return;
            }
            mStartConnect = false;
            // From here on, found-device updates are acted on.
            mIsPINCodeInputEnd = true;

            //検索中でない場合はPINコードチェック
            if (MP_SearchManager.SharedManager().IsSearching == false)
            {
                // Without a running search the check happens now. Otherwise the dialog below shows
                // progress, and DidFinishAllSearchDevices runs the check later.
                CheckPinCode();
            }
            else
            {
                //検索中の場合は検索終了後にPINコードチェック
                ShowConnectionDialog();
            }
        }

        /**
         * Show connection dialog.
         */
        private void ShowConnectionDialog()
        {
            // Only one connection dialog exists at a time, so a second call returns without
            // waiting.
            if (mConnectionDialog != null)
            {
                return;
            }

            MainWindow window = Application.Current.MainWindow as MainWindow;
            System.Windows.Point? center = window.GetPopupCenter();

            // Defaults to true so the path that skips the dialog never reaches the cancel step at
            // the end.
            bool? result = true;
            //接続開始（アプリケーションの終了を含む）の場合は接続状態ダイアログは出さない
            if (!mStartConnect)
            {
                if (Application.Current.MainWindow != null)
                {
                    Application.Current.MainWindow.Focus();
                }
                mConnectionDialog = new ConnectionDialog();
                mConnectionDialog.Owner = window;
                mConnectionDialog.Center = center;
                mConnectionDialog.ShowInTaskbar = false;
                //キャンセルしている場合はキャンセルヘルプメッセージにしてダイアログを閉じれないように設定
                if (mIsConnectCanceled)
                {
                    // While cancelling, the user can neither close nor cancel the dialog.
                    // CloseConnectionDialog, which sets CanClose first, is what ends it.
                    mConnectionDialog.Message = Resources.IDS_CONNECT_STATUS_CANCELLING;
                    mConnectionDialog.CanClose = false;
                    mConnectionDialog.ShowCancel = false;
                }
                else
                {
                    if (mIsChangedConnect)
                    {
                        mConnectionDialog.Message = Resources.IDS_CONNECT_STATUS_SETTING_WIFI;
                    }
                    else
                    {
                        mConnectionDialog.Message = Resources.IDS_CONNECT_STATUS_SEARCHING;
                    }
                }
                // ShowDialog blocks in a nested message loop. Manager events handled meanwhile end
                // it through CloseConnectionDialog, which sets the result to false for a cancel
                // and true otherwise.
                result = mConnectionDialog.ShowDialog();
            }

            mConnectionDialog = null;
            // After the dialog closes, the outcomes are checked in this order: a network change
            // error, then a security key request, then a pending connection.
            if (!String.IsNullOrEmpty(mConnectErrorCode))
            {
                string message = MP_SearchManager.GetConnectErrorMessage(mConnectErrorCode);
                if (Application.Current.MainWindow != null)
                {
                    Application.Current.MainWindow.Focus();
                }
                ShowMessageDialog(message);
                mConnectErrorCode = null;
            }
            else
            {
                if (!String.IsNullOrEmpty(mNeedEnterPasswordSSID))
                {
                    if (Application.Current.MainWindow != null)
                    {
                        Application.Current.MainWindow.Focus();
                    }
                    //ネットワークを変更でき、保存済みパスワードを使用できない場合はセキュリティキー入力画面を出す
                    SecurityKeyInputDialog dialog = new SecurityKeyInputDialog();
                    dialog.Owner = window;
                    dialog.Center = center;
                    dialog.ShowInTaskbar = false;
                    dialog.SSID = mNeedEnterPasswordSSID;
                    // The nullable result is cast to bool, and a false result restores the
                    // previous state instead of continuing.
                    bool securityKeyResult = (bool)dialog.ShowDialog();
                    mNeedEnterPasswordSSID = null;
                    //キャンセルした場合はWi-Fi設定を元に戻し、検索状態に戻してスキャンする。
                    if (!securityKeyResult)
                    {
                        // The early return skips the final result check, so CancelPINCodeConnect
                        // runs only once on this path.
                        CancelPINCodeConnect();
                        return;
                    }
                    else
                    {
                        // The key goes to the manager, and then this method calls itself to show
                        // the progress dialog again. The Wi-Fi setting message appears because
                        // mIsChangedConnect is set.
                        MP_SearchManager.SharedManager().SetEasyConnectionPassword(dialog.SecurityKey);
                        //ネットワーク変更中・変更済みのダイアログを表示
                        ShowConnectionDialog();
                    }
                }
                else
                {
                    //アプリケーション終了時は処理しない
                    if (mStartConnect)
                    {
                        //スキャンで見つけたデバイスと切り替え先のWifi設定でEasyConnectionした後でも、
                        //既に取得してあるデバイスを取得しなおす。
                        //スキャンが終了していなければ、ここではデバイスは見つからない
                        IEU_Device[] foundDevices = MP_SearchManager.SharedManager().FoundDevicesWithPIN(this.PINCode);
                        (Application.Current as App).ConnectToDevices(foundDevices);
                    }
                }
            }

            // A dialog closed with a false result, whether by the user or by
            // CloseConnectionDialog(true), cancels the attempt.
            if (result == false)
            {
                CancelPINCodeConnect();
            }
        }

        /**
         * Show message dialog.
         * @param message message
         */
        private void ShowMessageDialog(string message)
        {
            // Shows a modal message with one button, centred on the main window.
            MainWindow window = Application.Current.MainWindow as MainWindow;
            OKCancelDialog dialog = new OKCancelDialog();
            dialog.Owner = window;
            dialog.Center = window.GetPopupCenter();
            dialog.ShowCancel = false;
            dialog.ShowInTaskbar = false;
            dialog.Message = message;
            dialog.ShowDialog();
        }

        /**
         * Close connection dialog.
         * @param canceled closed by cancel
         */
        private void CloseConnectionDialog(bool canceled)
        {
            if (mConnectionDialog == null)
            {
                return;
            }
            // CanClose is set first because the cancelling state sets it to false. Setting
            // DialogResult ends the modal ShowDialog, and canceled true gives a false result,
            // which ShowConnectionDialog treats as a cancel.
            mConnectionDialog.CanClose = true;
            mConnectionDialog.DialogResult = !canceled;
            // The field is cleared now, so handlers that run before ShowDialog returns see no open
            // dialog.
            mConnectionDialog = null;
        }

        /**
         * Clear PIN code.
         */
        private void ClearPINCode()
        {
            // Resetting the flag means found-device updates are ignored again until the next full
            // PIN is entered.
            this.mIsPINCodeInputEnd = false;
            this.PINCode = "";
            UpdatePinDigit();
        }

        /**
         * PINコードから1文字消す。
         */
        private void DeletePINCode()
        {
            if (String.IsNullOrEmpty(PINCode))
            {
                return;
            }
            // Drops the last digit, so 123 becomes 12. An empty or null PINCode is left as it is.
            PINCode = PINCode.Substring(0, PINCode.Length - 1);
            UpdatePinDigit();
        }

        /**
         * PINコードの各桁の表示を更新する。
         */
        private void UpdatePinDigit()
        {

            // All four are cleared first so a shorter PIN leaves the trailing boxes empty. For 12,
            // PINDigit1 is 1 and PINDigit2 is 2, while the other two stay null.
            PINDigit1 = null;
            PINDigit2 = null;
            PINDigit3 = null;
            PINDigit4 = null;

            if (String.IsNullOrEmpty(PINCode))
            {
                return;
            }
            if (PINCode.Length > 0)
            {
                PINDigit1 = PINCode.Substring(0, 1);
            }
            if (PINCode.Length > 1)
            {
                PINDigit2 = PINCode.Substring(1, 1);
            }
            if (PINCode.Length > 2)
            {
                PINDigit3 = PINCode.Substring(2, 1);
            }
            if (PINCode.Length > 3)
            {
                PINDigit4 = PINCode.Substring(3, 1);
            }
        }

        /**
         * PINコードで接続するのをキャンセルした場合
         */
        private void CancelPINCodeConnect()
        {
            // Marked cancelled first, so handlers fired by the cancel request skip their normal
            // work. A network change in progress is cancelled and the dialog waits for it to end;
            // otherwise the PIN is cleared and the search restarts.
            mIsConnectCanceled = true;
            //ネットワーク変更中の場合はネットワークの変更をキャンセルして、
            //復元した後にウインドウを閉じる。
            if (mIsChangingNetwork)
            {
                //キャンセルして前のネットワークに戻し
                MP_SearchManager.SharedManager().CancelToChangeNetwork();
                //ネットワーク変更中のダイアログを表示
                ShowConnectionDialog();
            }
            else
            {
                //PINコードのクリア
                ClearPINCode();
                //デバイス検索を再開
                MP_SearchManager.SharedManager().StartSelectSearch();
            }
        }
        #endregion

        #region public events
        /**
         * Loaded.
         */
        public void Loaded()
        {
            // Handlers are attached before the search starts, so no early search event is missed.
            // The PIN code guide is shown, and the app's ShowUIGuideEvent later shows it again
            // with true; Unloaded removes that handler.
            StartupObserver();
            MP_SearchManager.SharedManager().StartSelectSearch();
            App app = Application.Current as App;
            app.ShowUIGuide(App.GuideType.PIN_CODE, false);
            app.ShowUIGuideEvent += App_ShowUIGuideEvent;
        }

        /**
         * Show UI guide.
         * @param sender sender
         * @param e eventargs
         */
        void App_ShowUIGuideEvent(object sender, EventArgs e)
        {
            (Application.Current as App).ShowUIGuide(App.GuideType.PIN_CODE, true);
        }

        /**
         * UnLoaded.
         */
        public void Unloaded()
        {
            // Any open dialog is closed as not cancelled, which keeps the waiting
            // ShowConnectionDialog from running its cancel step, before the handlers are detached.
            CloseConnectionDialog(false);
            EndObserver();
            (Application.Current as App).ShowUIGuideEvent -= App_ShowUIGuideEvent;
        }

        #region public methods

        /**
         * Key Pressed.
         * @param keyString key string
         */
        public void KeyPadPressed(string keyString)
        {
            int intKey;
            // Numeric keys add a digit and C clears the whole PIN. Any other string, including
            // null, deletes the last digit.
            if (Int32.TryParse(keyString, out intKey))
            {
                NumKeyPressed(intKey);
            }
            else
            {
                if (keyString == "C")
                {
                    ClearPINCode();
                }
                else
                {
                    DeletePINCode();
                }
            }
        }

        /**
         * did change ip address
         */
        internal void didChangeIpAddress()
        {
            //PINコード入力完了している場合は処理しない
            if (mIsPINCodeInputEnd)
            {
                // Once a full PIN has been entered, the running connection attempt is left alone;
                // otherwise the search restarts on the new address.
                return;
            }
            //ネットワークの変更が検知したらデバイス検索を再開する
            MP_SearchManager.SharedManager().StartSelectSearch();
        }
        #endregion
        #endregion
    }
}
