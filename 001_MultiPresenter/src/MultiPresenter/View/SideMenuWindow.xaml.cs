/*
 * Small always-on-top menu window that sticks to the left or right edge of the screen under the
 * cursor. During a drag, a WM_MOVING hook rewrites the proposed rectangle so the window hugs the
 * nearer edge, and it rotates the content 180 degrees on the right side. LocationChanged realigns
 * the window after other moves. A 100 ms timer keeps reasserting topmost. The window is owned by a
 * hidden 1×1 tool window that closes with it, and its button shows MainWindow again.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MultiPresenter.Manager;
using MultiPresenter.Util;
using MultiPresenter.Util.Extension;

namespace MultiPresenter.View
{
    /// <summary>
    /// SideMenuWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SideMenuWindow : Window
    {
        private bool mSnapToLeft;
        /// <summary>
        /// Rotates ContentGrid by 180 degrees when the window sits on the right edge and by 0 on
        /// the left; the setter always replaces the transform, even when the value is unchanged.
        /// </summary>
        public bool SnapToLeft {
            get { return this.mSnapToLeft; }
            set {
                this.mSnapToLeft = value;
                this.ContentGrid.RenderTransform = new RotateTransform(value ? 0 : 180);
            }
        }

        /// <summary>
        /// Created and started in SourceInitialized, then stopped and cleared in Closed.
        /// </summary>
        private DispatcherTimer mTimer;

        public SideMenuWindow()
        {
            InitializeComponent();

            // Hooking the window procedure needs the native handle, which exists only from
            // SourceInitialized onward.
            SourceInitialized += (sender, args) => {
                HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);

                mTimer = new DispatcherTimer();
                mTimer.Tick += Timer_Tick;
                mTimer.Interval = TimeSpan.FromMilliseconds(100.0);
                mTimer.Start();

                var sb = this.Resources["ZoomAnimation"] as Storyboard;
                sb.Begin(this.Ripple, true);
            };
            
            // WPF refuses an owner window that has never been shown, so this window is shown once
            // and then hidden. The 1×1 size, the -100,-100 position and ShowInTaskbar false keep
            // that brief show from being seen.
            var w = new Window() {
                Top = -100,
                Left = -100,
                Width = 1,
                Height = 1,
                WindowStyle = WindowStyle.ToolWindow,
                ShowInTaskbar = false,
            };
            w.Show();
            Owner = w;
            w.Hide();

            Closed += (sender, args) => {
                mTimer.Stop();
                mTimer = null;
                // Closes the hidden owner along with this window.
                Owner?.Close();
            };
        }

        public MainWindow MainWindow { get; internal set; }


        // MARK: - Event Handler
        const int WM_MOVING = 0x0216;

        
        /// <summary>
        /// Window's WndProc.
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_MOVING) {
                // The side is chosen from the cursor position rather than the window position, so
                // the window flips as soon as the pointer crosses the middle of the screen.
                var pos = Win32API.GetCursorPosition();
                var screen = WpfScreen.GetScreenFrom(pos);
                var scaleFactor = this.GetDpiScaleFactor();

                // For example, on a screen with Left 1920 and Width 1920 the midpoint is 2880, so
                // a cursor at X 2500 snaps left.
                var newIsSnapToLeft = pos.X < (screen.DeviceBounds.Left + screen.DeviceBounds.Width / 2.0);
                var isSnapToLeftChanged = this.SnapToLeft != newIsSnapToLeft;
                this.SnapToLeft = newIsSnapToLeft;

                // Width is in device-independent units and the RECT is in pixels: a width of 80 at
                // scale 1.5 gives 120 pixels.
                var requestedWidth = (Width * scaleFactor.X);

                // Only Left and Right are replaced, so the window can still move freely up and
                // down the edge.
                var rect = (Win32API.RECT)Marshal.PtrToStructure(lParam, typeof(Win32API.RECT));
                if (SnapToLeft) {
                    rect.Left = (int)screen.DeviceBounds.Left;
                    rect.Right = (int)(screen.DeviceBounds.Left + requestedWidth);
                } else {
                    rect.Left = (int)(screen.DeviceBounds.Right - requestedWidth);
                    rect.Right = (int)screen.DeviceBounds.Right;
                }
                Marshal.StructureToPtr(rect, lParam, true);

                // Only when the side flips, the grid is hidden for 60 ms and then shown again.
                if (isSnapToLeftChanged) {
                    ContentGrid.Visibility = Visibility.Hidden;
                    this.Dispatcher.DelayInvokeMillis(60, () =>
                    {
                        ContentGrid.Visibility = Visibility.Visible;
                    });
                }
            }

            // handled is left false, so WPF still processes every message itself.
            return IntPtr.Zero;
        }
        
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Runs every 100 ms; SWP_NOMOVE and SWP_NOSIZE make SetWindowPos ignore the zero
            // coordinates and sizes, so only the z-order changes.
            this.SetTopMost();
        }
        private void SetTopMost()
        {
            Win32API.SetWindowPos(
                new WindowInteropHelper(this).Handle,
                HWND.TopMost,
                0,
                0,
                0,
                0,
                Win32API.SetWindowPosFlags.SWP_NOMOVE |
                Win32API.SetWindowPosFlags.SWP_NOSIZE);
        }

        public bool IsOtherWindowDragging { get; set; }
        /// <summary>
        /// Set while this window's own DragMove runs, which stops a nested drag and makes
        /// LocationChanged skip realigning while the WM_MOVING hook handles snapping.
        /// </summary>
        public bool IsMainWindowDragging { get; set; }

        /// <summary>
        /// Both are recorded on left-button down and read on mouse move to decide when a drag
        /// begins.
        /// </summary>
        private Point mStartDragPoint;
        private FrameworkElement mouseDownElement;
        private void Window_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            var p = e.GetPosition(null);
            var diff = p - this.mStartDragPoint;
            // A drag begins only after the pointer moves past the system drag threshold, so small
            // movements during a click do not move the window.
            if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance) {

                // Releases the pressed element's mouse capture so that DragMove can take the
                // mouse.
                mouseDownElement?.ReleaseMouseCapture();

                if (e.LeftButton == MouseButtonState.Pressed) {
                    if (this.IsMainWindowDragging)
                        return;
                    this.IsMainWindowDragging = true;
                    this.DragMove();
                    this.IsMainWindowDragging = false;
                }
            }
        }
        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseDownElement = e.Source as FrameworkElement;
            this.mStartDragPoint = e.GetPosition(null);
        }
        
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            MainWindow?.ShowFromSideMenu();
        }

        /// <summary>
        /// Realigns Left to the current snap side after moves that are not this window's own drag.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            if (IsMainWindowDragging) {
                return;
            }
            if (IsLoaded == false) {
                return;
            }

            try {
                // Exceptions from the screen lookup or PointToScreen are ignored, and the window
                // keeps its position.
                var screen = WpfScreen.GetScreenFrom(PointToScreen(new Point()));
                var scaleFactor = this.GetDpiScaleFactor();

                var leftLeft = screen.DeviceBounds.Left / scaleFactor.X;
                var leftRight = screen.DeviceBounds.Right / scaleFactor.X;

                // Setting Left raises LocationChanged again; that second call finds the exact
                // match and stops. For example, with a right bound of 1920 at scale 1.25 and Width
                // 80, Left becomes 1536 - 80 = 1456.
                if (SnapToLeft && Left != leftLeft) {
                    Left = screen.DeviceBounds.Left / scaleFactor.X;
                } else if (!SnapToLeft && Left != leftRight - Width) {
                    Left = screen.DeviceBounds.Right / scaleFactor.X - Width;
                }
            }
            catch (Exception) {
            }
        }
    }
}
