/*
 * Code-behind for the popup frame control, whose layout is defined in XAML.
 */
using System.Windows.Controls;

namespace MultiPresenter.View.CustomPopup
{
    /// <summary>
    /// ポップアップの外枠（中身はPlaceholderに入れる）
    /// </summary>
    public partial class PopupOuter : UserControl
    {
        public PopupOuter()
        {
            InitializeComponent();
        }
    }
}
