/*
 * A WPF shape whose outline is rebuilt from two rectangle dependency properties each time its
 * geometry is read. Setting either property invalidates rendering, and the outer one also triggers
 * a new layout pass.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Integrador.View.CustomAdorner
{
    /// <summary>
    /// The crop mask of CroppingAdorner: it fills RectExterior except for the hole RectInterior.
    /// </summary>
    public class PuncturedRect : Shape
    {
        public static readonly DependencyProperty RectInteriorProperty = DependencyProperty.Register(
            nameof(RectInterior), typeof(Rect), typeof(PuncturedRect),
            new FrameworkPropertyMetadata(new Rect(), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Only the exterior affects measure and arrange, because the excluded shape can never
        /// reach beyond it.
        /// </summary>
        public static readonly DependencyProperty RectExteriorProperty = DependencyProperty.Register(
            nameof(RectExterior), typeof(Rect), typeof(PuncturedRect),
            new FrameworkPropertyMetadata(new Rect(), FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public Rect RectInterior
        {
            get { return (Rect)GetValue(RectInteriorProperty); }
            set { SetValue(RectInteriorProperty, value); }
        }

        public Rect RectExterior
        {
            get { return (Rect)GetValue(RectExteriorProperty); }
            set { SetValue(RectExteriorProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                // For example, exterior 0,0,100,100 minus interior 25,25,50,50 leaves a frame 25
                // wide. The zero-size default interior cuts nothing.
                return new CombinedGeometry(GeometryCombineMode.Exclude,
                    new RectangleGeometry(RectExterior), new RectangleGeometry(RectInterior));
            }
        }
    }
}
