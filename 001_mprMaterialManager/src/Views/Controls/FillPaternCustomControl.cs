/*
 * Draws a preview of a fill pattern: nothing for a missing or empty pattern, a filled rectangle
 * for a solid one, and otherwise one family of parallel lines per fill grid, clipped to the
 * element. Changing any of its three dependency properties (pattern, scale, colour) redraws it.
 * Grid lengths are multiplied by Scale times 304.8 to turn them into pixels.
 */
namespace mprMaterialManager.Views.Controls
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using mprMaterialManager.Models;

    /// <summary>
    /// Образец штриховки: линии сеток штриховки (или сплошная заливка) цветом <see cref="Color"/> в
    /// масштабе <see cref="Scale"/> (пикселей на миллиметр)
    /// </summary>
    public class FillPaternCustomControl : FrameworkElement
    {
        /// <summary>
        /// Штриховка
        /// </summary>
        public static readonly DependencyProperty FillPatternProperty = DependencyProperty.Register(
            nameof(FillPattern),
            typeof(FillPatternElementWrapper),
            typeof(FillPaternCustomControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Масштаб
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register(
            nameof(Scale),
            typeof(double),
            typeof(FillPaternCustomControl),
            new FrameworkPropertyMetadata(Utils.Command.PatternScale, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Цвет
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            nameof(Color),
            typeof(Color),
            typeof(FillPaternCustomControl),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Scale is in pixels per millimetre, so Scale times this gives pixels per foot: at Scale
        /// 1.0 a length of 1 becomes 304.8 px.
        /// </summary>
        private const double MmInFoot = 304.8;

        /// <summary>
        /// Штриховка
        /// </summary>
        public FillPatternElementWrapper FillPattern
        {
            get => (FillPatternElementWrapper)GetValue(FillPatternProperty);
            set => SetValue(FillPatternProperty, value);
        }

        /// <summary>
        /// Масштаб
        /// </summary>
        public double Scale
        {
            get => (double)GetValue(ScaleProperty);
            set => SetValue(ScaleProperty, value);
        }

        /// <summary>
        /// Цвет
        /// </summary>
        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        /// <inheritdoc />
        protected override void OnRender(DrawingContext drawingContext)
        {
            var rect = new Rect(RenderSize);
            // The transparent fill makes the whole area hit-testable, including when nothing else
            // is drawn.
            drawingContext.DrawRectangle(Brushes.Transparent, null, rect);
            var pattern = FillPattern;
            if (pattern == null || pattern.IsEmpty)
                return;
            var brush = new SolidColorBrush(Color);
            if (pattern.IsSolid)
            {
                drawingContext.DrawRectangle(brush, null, rect);
                return;
            }

            // Lines run twice the diagonal past their centre, so the clip keeps them inside the
            // element; the matching Pop closes the method.
            drawingContext.PushClip(new RectangleGeometry(rect));
            var scale = Scale * MmInFoot;
            // The diagonal is the longest span a line can need to cross, e.g. about 111.8 px for a
            // 100 x 50 element.
            var reach = Math.Sqrt((rect.Width * rect.Width) + (rect.Height * rect.Height));
            foreach (var grid in pattern.FillGrids)
            {
                var spacing = Math.Abs(grid.Offset) * scale;
                // Lines closer than one pixel are skipped: an offset of 0.001 at scale 304.8 gives
                // 0.3 px.
                if (spacing < 1)
                    continue;

                // Lines go along the grid's angle through its origin, one every offset; the dashes are its
                // segments, shifted along the line by the grid's shift from one line to the next.
                var direction = new Vector(Math.Cos(grid.Angle), -Math.Sin(grid.Angle));
                var normal = new Vector(-direction.Y, direction.X);
                // V is flipped because WPF's y axis grows downward, as the negated sine in the
                // direction does for the angle.
                var origin = new Point(grid.Origin.U * scale, rect.Height - (grid.Origin.V * scale));
                var pen = new Pen(brush, 1);
                var segments = grid.GetSegments().Select(s => s * scale).ToList();
                // The count adds the origin's distance from the top-left corner, so lines on both
                // sides of the origin cover the area: diagonal 111.8, origin at (0,0) and spacing
                // 10 give 12 lines each way.
                var count = (int)Math.Ceiling((reach + (origin - new Point()).Length) / spacing);
                for (var i = -count; i <= count; i++)
                {
                    var linePen = pen;
                    if (segments.Count > 0)
                    {
                        // Pen thickness 1 makes dash lengths pixels; with shift 2 px, period 10
                        // and i = 3 the dash offset is -6.
                        linePen = new Pen(brush, 1)
                        {
                            DashStyle = new DashStyle(segments, -((i * grid.Shift * scale) % segments.Sum()))
                        };
                    }

                    var center = origin + (normal * spacing * i);
                    drawingContext.DrawLine(linePen, center - (direction * reach * 2), center + (direction * reach * 2));
                }
            }

            drawingContext.Pop();
        }
    }
}
