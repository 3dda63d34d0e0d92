using System.Windows;

namespace MultiPresenter.View.Dialog
{
    public class CustomDialogBase : Window
    {
        public CustomDialogBase()
        {
            CanMove = true;
            Loaded += CustomDialogBase_Loaded;
        }

        void CustomDialogBase_Loaded(object sender, RoutedEventArgs e)
        {
            if (mCenterPoint != null)
            {
                this.Left = mCenterPoint.Value.X - this.ActualWidth / 2;
                this.Top = mCenterPoint.Value.Y - this.ActualHeight / 2;
            }
        }

        void OnClose()
        {
            this.DialogResult = false;
        }

        private System.Windows.Point? mCenterPoint;
        public System.Windows.Point? Center
        {
            set
            {
                mCenterPoint = value;
            }
        }

        public bool CanMove { get; set; }
    }
}
