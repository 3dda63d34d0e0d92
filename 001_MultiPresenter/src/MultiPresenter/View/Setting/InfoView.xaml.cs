/*
 * Keeps the three buttons the same minimum width whenever any of their text blocks changes size.
 * It finds the widest text, measures the button that holds it, raises that width to at least 230,
 * and applies the result as MinWidth to all three buttons.
 */
using System.Windows;
using System.Windows.Controls;

namespace MultiPresenter.View.Setting
{
    /// <summary>
    /// InfoView.xaml の相互作用ロジック
    /// </summary>
    public partial class InfoView : UserControl
    {
        public InfoView()
        {
            InitializeComponent();

            // All three text blocks share one handler, so a change in the line count of any one of
            // them recomputes the common width.
            tbPrivacyPolicy.SizeChanged += btnContent_SizeChanged;
            tbLicense.SizeChanged += btnContent_SizeChanged;
            tbCheckLatestVersion.SizeChanged += btnContent_SizeChanged;

        }

        #region ●本文行数によってボタンの横幅が不揃いになるのを調整する
        /// <summary>
        /// ボタンの内容が変わったら同じサイズになるように指定する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var maxWidth = System.Math.Max(tbPrivacyPolicy.ActualWidth, System.Math.Max(tbLicense.ActualWidth, tbCheckLatestVersion.ActualWidth));

            var buttonWidth = 0.0;
            // Ties go to the first matching branch: with text widths 120, 150 and 150 for privacy
            // policy, license and latest-version, the latest-version button is measured, not the
            // license one.
            if (maxWidth == tbPrivacyPolicy.ActualWidth) {
                buttonWidth = btnPrivacyPolicy.ActualWidth;
            } else if (maxWidth == tbCheckLatestVersion.ActualWidth) {
                buttonWidth = btnCheckLatestVersion.ActualWidth;
            } else {
                buttonWidth = btnLicense.ActualWidth;
            }

            buttonWidth = System.Math.Max(230, buttonWidth);

            // MinWidth is set rather than Width, so a button can still grow past it. A button's
            // ActualWidth is normally at least its MinWidth, so the next run reads a width that
            // already includes this floor.
            btnPrivacyPolicy.MinWidth = buttonWidth;
            btnLicense.MinWidth = buttonWidth;
            btnCheckLatestVersion.MinWidth = buttonWidth;
        }


        #endregion ●本文行数によってボタンの横幅が不揃いになるのを調整する
    }
}
