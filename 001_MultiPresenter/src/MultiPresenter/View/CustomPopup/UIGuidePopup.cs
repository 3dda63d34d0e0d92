/*
 * Guide popup that closes itself whenever its Unloaded event fires.
 */
namespace MultiPresenter.View.CustomPopup
{
    /// <summary>
    /// UI案内のポップアップ（配置先の画面が閉じられたら一緒に閉じる）
    /// </summary>
    public class UIGuidePopup : TopmostPopup
    {
        public UIGuidePopup()
        {
            Unloaded += (sender, e) => IsOpen = false;
        }
    }
}
