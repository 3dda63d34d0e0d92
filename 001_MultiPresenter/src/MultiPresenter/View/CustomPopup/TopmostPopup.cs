/*
 * Popup whose topmost state can be switched: the IsTopmost flag is stored and pushed to the
 * popup's native window with SetWindowPos whenever it changes or the popup opens.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using MultiPresenter.Util;

namespace MultiPresenter.View.CustomPopup
{
    /// <summary>
    /// 最前面に表示するかを切り替えられるポップアップ（Popupは常に最前面で開くため）
    /// </summary>
    public class TopmostPopup : Popup
    {
        private bool mIsTopmost = true;
        public bool IsTopmost
        {
            get { return mIsTopmost; }
            set
            {
                mIsTopmost = value;
                UpdateTopmost();
            }
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            // This is applied again on open because a value set while the popup was closed had no
            // window to apply to.
            UpdateTopmost();
        }

        private void UpdateTopmost()
        {
            var source = Child == null ? null : PresentationSource.FromVisual(Child) as HwndSource;
            // With no child or no HwndSource the popup isn't shown, so the flag is kept for the
            // next open.
            if (source == null)
            {
                return;
            }
            Win32API.SetWindowPos(
                source.Handle,
                mIsTopmost ? HWND.TopMost : HWND.NoTopMost,
                0,
                0,
                0,
                0,
                Win32API.SetWindowPosFlags.SWP_NOMOVE |
                Win32API.SetWindowPosFlags.SWP_NOSIZE |
                Win32API.SetWindowPosFlags.SWP_NOACTIVATE);
        }
    }
}
