/*
 * Control for the search settings tab; its constructor only loads the XAML layout.
 */
using System.Windows.Controls;
using MultiPresenter.Manager;

namespace MultiPresenter.View.Setting
{
    /// <summary>
    /// SearchSettingView.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchSettingView : UserControl
    {
        public SearchSettingView()
        {
            InitializeComponent();
        }
    }
}
