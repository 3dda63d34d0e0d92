/*
 * Text box that selects its whole text whenever it gains keyboard focus, whether by Tab or by
 * click.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace MultiPresenter.View.CustomControl
{
    /// <summary>
    /// フォーカスを得たら全文を選択するテキストボックス
    /// </summary>
    public class SelectAllOnFocusTextBox : TextBox
    {
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            SelectAll();
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // クリックでフォーカスを得る場合は選択を解除させない
            if (!IsKeyboardFocusWithin)
            {
                // Swallowing the first click stops the mouse from placing a caret and clearing the
                // selection that SelectAll just made.
                e.Handled = true;
                Focus();
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }
    }
}
