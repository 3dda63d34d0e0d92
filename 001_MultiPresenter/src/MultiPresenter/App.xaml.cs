using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using IEULite;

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
            mMutex = new Mutex(true, "MultiPresenter", out createdNew);
            if (!createdNew)
            {
                // 起動中のアプリに接続リストを渡して終了
                var file = Args.FirstOrDefault(t => t.EndsWith(".ncp"));
                if (file != null)
                {
                    using (var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                    using (var writer = new StreamWriter(pipe))
                    {
                        pipe.Connect(3000);
                        writer.Write(Path.GetFullPath(file));
                    }
                }
                Shutdown();
                return;
            }
        }

        public void ConnectToDevices(IEU_Device[] devices)
        {
            ConnectToDevicesAction(devices);
        }

        public void OnKeyDown(KeyEventArgs e)
        {
            AppKeyDown?.Invoke(this, e);
        }

        #region - UI Guide -
        public bool ShowUiGuideEventEnabled()
        {
            return ShowUIGuideEvent != null;
        }

        public void ShowUIGuideButtonClicked()
        {
            ShowUIGuideEvent?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
