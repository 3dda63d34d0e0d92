/*
 * Declares the user32 functions for reading the cursor position, getting and setting a window's
 * placement, and changing a window's z-order. The structs mirror the native layouts field for
 * field in sequential order, so their field order and int sizes must stay as they are. HWND holds
 * the special insert-after handles that SetWindowPos takes in place of a real window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace MultiPresenter.Util
{
    /// <summary>
    /// user32 calls that WPF does not offer.
    /// </summary>
    static class Win32API
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public RECT(int left, int top, int right, int bottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
            }
        }

        public enum SW : int
        {
            SHOWNORMAL = 1,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            /// <summary>
            /// Win32 expects this to hold the struct's byte size, such as
            /// Marshal.SizeOf(typeof(WINDOWPLACEMENT)), before either placement call.
            /// </summary>
            public int length;
            public int flags;
            public SW showCmd;
            public POINT minPosition;
            public POINT maxPosition;
            public RECT normalPosition;
        }

        /// <summary>
        /// Flags combine with |; TopmostPopup passes NOMOVE, NOSIZE and NOACTIVATE so that only the
        /// z-order changes.
        /// </summary>
        [Flags]
        public enum SetWindowPosFlags : uint
        {
            SWP_NOSIZE = 0x0001,
            SWP_NOMOVE = 0x0002,
            SWP_NOACTIVATE = 0x0010,
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT lpPoint);

        [DllImport("user32.dll")]
        public static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);

        /// <summary>
        /// Cursor position in screen (device) pixels.
        /// </summary>
        public static Point GetCursorPosition()
        {
            POINT pt;
            // The coordinates are device pixels, not WPF units; divide by GetDpiScaleFactor to
            // convert.
            GetCursorPos(out pt);
            return new Point(pt.X, pt.Y);
        }
    }

    /// <summary>
    /// Special window handles for SetWindowPos.
    /// </summary>
    static class HWND
    {
        /// <summary>
        /// -1 and -2 are the Win32 HWND_TOPMOST and HWND_NOTOPMOST values, which SetWindowPos
        /// treats as z-order commands.
        /// </summary>
        public static readonly IntPtr TopMost = new IntPtr(-1);
        public static readonly IntPtr NoTopMost = new IntPtr(-2);
    }
}
