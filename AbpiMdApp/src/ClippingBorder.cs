using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AbpiMdApp
{
    /// <summary>
    /// Represents a border that clips the ElementToClip UIElement
    /// </summary>

    public class ClippingBorder : Border
    {
        #region Private Members
        /// <summary>
        /// A single geometry is reused and updated in place on every render.
        /// </summary>
        private readonly RectangleGeometry ClipRect = new RectangleGeometry();
        /// <summary>
        /// ElementToClip's own local Clip value, restored when another element takes its place.
        /// </summary>
        private object oldClip;

        #endregion

        #region Overrides
        /// <summary>
        /// Applies a clipping region to the ElementToClip before rendering
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            //Apply the clip
            OnApplyChildClip();

            //Continue rendering
            base.OnRender(dc);
        }
        #endregion

        #region "Public Dependency Properties"
        /// <summary>
        /// Element to clip
        /// </summary>
        public UIElement ElementToClip
        {
            // The save and restore logic runs in ElementToClipChanged, so it also runs when XAML,
            // bindings and direct SetValue calls write the dependency property.
            get => (UIElement)GetValue(ElementToClipProperty);
            set => SetValue(ElementToClipProperty, value);
        }

        private static void ElementToClipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ClippingBorder border = (ClippingBorder)d;
            if (e.OldValue is UIElement oldElement)
            {
                oldElement.SetValue(ClipProperty, border.oldClip);
            }

            if (e.NewValue is UIElement value)
            {
                border.oldClip = value.ReadLocalValue(ClipProperty);
            }
            else
            {
                border.oldClip = null;
            }
        }

        /// <summary>
        /// Registered without render metadata, so a new value takes effect on the next OnRender.
        /// </summary>
        public static readonly DependencyProperty ElementToClipProperty = DependencyProperty.Register("ElementToClip", typeof(UIElement), typeof(ClippingBorder), new PropertyMetadata(null, ElementToClipChanged));
        #endregion

        #region "Protected Methods"

        /// <summary>
        /// Applies a clipping region to the ElementToClip
        /// </summary>

        protected virtual void OnApplyChildClip()
        {
            var e = ElementToClip;
            if (e != null)
            {
                //Use RenderSize because it is rounded to 17 digits vs. 15 for Border.Width/Height
                this.ClipRect.RadiusX = this.ClipRect.RadiusY = System.Math.Max(0, CornerRadius.TopLeft - BorderThickness.Left * 0.5);
                // The rect is the element's own area, in the element's coordinates.
                this.ClipRect.Rect = new Rect(e.RenderSize);
                e.Clip = this.ClipRect;
            }
        }
        #endregion


    }
}
