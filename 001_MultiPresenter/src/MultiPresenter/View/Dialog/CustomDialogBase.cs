/*
 * Base window for the app's dialogs. It takes its frame from a style keyed by its own type, wires
 * the template's close, guide and title-bar parts, and can recenter itself on a point the caller
 * sets before it loads.
 */
using System.Windows;
using System.Windows.Controls;

namespace MultiPresenter.View.Dialog
{
    public class CustomDialogBase : Window
    {
        public CustomDialogBase()
        {
            CanMove = true;
            Loaded += CustomDialogBase_Loaded;
            // 枠はApp.xamlのスタイル
            SetResourceReference(StyleProperty, typeof(CustomDialogBase));
        }

        /// <summary>
        /// The template must contain parts named btnClose, btnUIGuide and panelTitle; a missing
        /// part gives null and a NullReferenceException here.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ((Button)GetTemplateChild("btnClose")).Click += (sender, e) => OnClose();
            ((Button)GetTemplateChild("btnUIGuide")).Click += (sender, e) => ((App)Application.Current).ShowUIGuideButtonClicked();
            ((FrameworkElement)GetTemplateChild("panelTitle")).MouseLeftButtonDown += (sender, e) =>
            {
                // Title-bar dragging moves the window only while CanMove is true.
                if (CanMove)
                {
                    DragMove();
                }
            };
        }

        void CustomDialogBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs after layout, so the actual size is known; for example a Center of (800,600)
            // with a 400x200 window gives Left 600 and Top 500.
            if (mCenterPoint != null)
            {
                this.Left = mCenterPoint.Value.X - this.ActualWidth / 2;
                this.Top = mCenterPoint.Value.Y - this.ActualHeight / 2;
            }
        }

        void OnClose()
        {
            // Setting DialogResult closes a dialog opened with ShowDialog; WPF throws if the
            // window was not shown modally.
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
