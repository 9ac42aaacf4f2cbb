using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AbpiMdApp
{
    /// <summary>
    /// Represents a border that clips its UIElement child
    /// </summary>
    public class ClippedBorder : Border
    {
        #region Private Members
        /// <summary>
        /// A single geometry is updated in place on every render instead of being allocated each
        /// time.
        /// </summary>
        private readonly RectangleGeometry ClipRect = new RectangleGeometry();
        /// <summary>
        /// The child's own local Clip value, saved on attach so it can be put back when the child
        /// is replaced.
        /// </summary>
        private object oldClip;
        #endregion

        #region Protected Members

        /// <summary>
        /// Applies a clipping region to its Child before rendering
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            //Apply the clip
            OnApplyChildClip();

            //Continue rendering
            base.OnRender(dc);
        }

        /// <summary>
        /// Applies a clipping region to the child
        /// </summary>
        protected virtual void OnApplyChildClip()
        {
            //If there is no child then no clipping
            if (Child is not null)
            {
                //Use RenderSize because it is rounded to 17 digits vs. 15 for Border.Width/Height
                this.ClipRect.RadiusX = this.ClipRect.RadiusY = System.Math.Max(0, CornerRadius.TopLeft);
                // The clip covers the child's own area, in the child's coordinates. The top-left
                // radius is used for all four corners: CornerRadius 8 gives a clip rounded by 8 everywhere.
                this.ClipRect.Rect = new Rect(this.Child.RenderSize);
                // This replaces any Clip the child had. The saved value is restored only through
                // the Child setter.
                this.Child.Clip = this.ClipRect;
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The UIElement to Clip
        /// </summary>

        public override UIElement Child
        {
            get => base.Child;
            set
            {
                if (Child != value)
                {
                    if (Child is not null)
                    {
                        // The outgoing child gets back the Clip value that was saved when it was
                        // attached.
                        Child.SetValue(ClipProperty, this.oldClip);
                    }

                    if(value is not null)
                    {
                        // Read before base.Child is assigned, while the new child still holds its
                        // own Clip.
                        this.oldClip = value.ReadLocalValue(ClipProperty);
                    }
                    else
                    {
                        this.oldClip = null;
                    }

                    base.Child = value;
                }
            }
        }

        #endregion
    }
}
