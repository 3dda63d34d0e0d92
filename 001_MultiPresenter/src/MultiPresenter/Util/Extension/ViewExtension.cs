using System.Windows;
using System.Windows.Media;

namespace MultiPresenter.Util.Extension
{
    public static class ViewExtension
    {
        /// <summary>
        /// Device pixels per WPF unit of the screen the visual is shown on.
        /// </summary>
        public static Point GetDpiScaleFactor(this Visual visual)
        {
            var source = PresentationSource.FromVisual(visual);
            if (source == null || source.CompositionTarget == null)
            {
                return new Point(1.0, 1.0);
            }
            var matrix = source.CompositionTarget.TransformToDevice;
            return new Point(matrix.M11, matrix.M22);
        }

        /// <summary>
        /// The element itself or the nearest element above it in the visual tree that is a T.
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
            {
                element = VisualTreeHelper.GetParent(element);
            }
            return element as T;
        }
    }
}
