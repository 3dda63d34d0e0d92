/*
 * Popup that follows its window: while open, it listens to the window's LocationChanged event and
 * nudges HorizontalOffset so that WPF repositions it. The handler is attached in OnOpened and
 * removed in OnClosed.
 */
using System;
using System.Windows;

namespace MultiPresenter.View.CustomPopup
{
    /// <summary>
    /// 配置先のウィンドウが移動したら付いていくポップアップ
    /// </summary>
    public class FollowablePopup : TopmostPopup
    {
        /// <summary>ポップアップを開いたボタン（配置先はMainWindowが位置を合わせる）</summary>
        public UIElement OriginalTarget { get; set; }

        private Window mWindow;

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            mWindow = Window.GetWindow(PlacementTarget);
            mWindow.LocationChanged += Window_LocationChanged;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            mWindow.LocationChanged -= Window_LocationChanged;
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // 位置の再計算を促す
            var offset = HorizontalOffset;
            // Setting a different value and then restoring it forces a placement update; setting
            // the same value would raise no change.
            HorizontalOffset = offset + 1;
            HorizontalOffset = offset;
        }
    }
}
