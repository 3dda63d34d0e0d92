/*
 * Wraps a WinForms Screen so WPF code can find the monitor holding a window or point and read its
 * full and working-area bounds as WPF Rects, still in device pixels.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace MultiPresenter.Util
{
    /// <summary>
    /// A screen of the PC with its bounds in device pixels.
    /// </summary>
    public class WpfScreen
    {
        private readonly Screen mScreen;

        private WpfScreen(Screen screen)
        {
            mScreen = screen;
        }

        public static WpfScreen GetScreenFrom(Window window)
        {
            return new WpfScreen(Screen.FromHandle(new WindowInteropHelper(window).Handle));
        }

        public static WpfScreen GetScreenFrom(Point point)
        {
            // Fractions are truncated toward zero, so a point at 1919.7 is looked up as 1919.
            return new WpfScreen(Screen.FromPoint(new System.Drawing.Point((int)point.X, (int)point.Y)));
        }

        public Rect DeviceBounds
        {
            get { return ToRect(mScreen.Bounds); }
        }

        public Rect WorkingArea
        {
            // Unlike DeviceBounds, this excludes the taskbar and docked toolbars.
            get { return ToRect(mScreen.WorkingArea); }
        }

        private static Rect ToRect(System.Drawing.Rectangle rect)
        {
            return new Rect(rect.X, rect.Y, rect.Width, rect.Height);
        }
    }
}
