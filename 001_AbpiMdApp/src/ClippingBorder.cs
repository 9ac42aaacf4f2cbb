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
            // The save and restore logic runs only when this CLR property is set from code. XAML,
            // bindings and direct SetValue calls write the dependency property without it.
            get => (UIElement)GetValue(ElementToClipProperty);
            set
            {
                if(ElementToClip != value)
                {
                    if (ElementToClip is not null)
                    {
                        ElementToClip.SetValue(ClipProperty, this.oldClip);
                    }

                    if (value is not null)
                    {
                        this.oldClip = value.ReadLocalValue(ClipProperty);
                    }
                    else
                    {
                        this.oldClip = null;
                    }

                    SetValue(ElementToClipProperty, value);
                }
                
            }
        }

        /// <summary>
        /// Registered without render metadata, so a new value takes effect on the next OnRender.
        /// </summary>
        public static readonly DependencyProperty ElementToClipProperty = DependencyProperty.Register("ElementToClip", typeof(UIElement), typeof(ClippingBorder));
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
                // The rect starts at the element's own origin with the border's size, so it lines
                // up only when the element sits at the border's top-left corner.
                this.ClipRect.Rect = new Rect(this.RenderSize);
                e.Clip = this.ClipRect;
            }
        }
        #endregion


    }
}
