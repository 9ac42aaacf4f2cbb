/*
 * Cancels system DPI scaling for its child. Once loaded, it reads the device transform of its
 * presentation source and applies the inverse scale as a LayoutTransform, so content lays out in
 * physical pixels. For example, at 150% scaling M11 is 1.5, which gives a scale of about 0.667.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AbpiMdApp.DpiExtensions
{
    public class DpiDecorator : Decorator
    {
        public DpiDecorator()
        {
            Loaded += OnLoaded;
            Unloaded -= OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (e != null) e.Handled = true;

            var source = PresentationSource.FromVisual(this);

            // Without a presentation source, such as before the control is attached to a window,
            // no transform is applied.
            if (source != null && source.CompositionTarget != null)
            {
                var matrix = source.CompositionTarget.TransformToDevice;
                var scaleTransform = new ScaleTransform(1.0 / matrix.M11, 1.0 / matrix.M22);

                if (scaleTransform.CanFreeze)
                    scaleTransform.Freeze();

                LayoutTransform = scaleTransform;
            }
        }
    }
}
