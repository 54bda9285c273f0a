// Stand-in of GongSolutions DragDrop: the adorners drawn over a drop target while a drag is over it.
#if GONG_ORIGINAL
namespace GongSolutions.Wpf.DragDrop
#else
namespace ModPlus.GongSolutions.Wpf.DragDrop
#endif
{
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;

    /// <summary>
    /// An adorner over a drop target
    /// </summary>
    public abstract class DropTargetAdorner : Adorner
    {
        private static readonly Pen AdornerPen = CreatePen();

        internal DropTargetAdorner(UIElement adornedElement, DropInfo dropInfo)
            : base(adornedElement)
        {
            DropInfo = dropInfo;
            IsHitTestVisible = false;
        }

        internal DropInfo DropInfo { get; }

        protected static Pen Pen => AdornerPen;

        /// <summary>
        /// Bounds of the target item container relative to the adorned element, or empty
        /// </summary>
        protected Rect GetTargetBounds()
        {
            var container = DropInfo.TargetContainer;
            if (container == null || !container.IsDescendantOf(AdornedElement))
                return Rect.Empty;
            return container.TransformToAncestor(AdornedElement).TransformBounds(new Rect(container.RenderSize));
        }

        private static Pen CreatePen()
        {
            var pen = new Pen(SystemColors.HighlightBrush, 2);
            pen.Freeze();
            return pen;
        }
    }

    /// <summary>
    /// A rectangle around the target item
    /// </summary>
    public sealed class DropTargetHighlightAdorner : DropTargetAdorner
    {
        internal DropTargetHighlightAdorner(UIElement adornedElement, DropInfo dropInfo)
            : base(adornedElement, dropInfo)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var bounds = GetTargetBounds();
            if (!bounds.IsEmpty)
                drawingContext.DrawRectangle(null, Pen, bounds);
        }
    }

    /// <summary>
    /// A line where the data would be inserted
    /// </summary>
    public sealed class DropTargetInsertionAdorner : DropTargetAdorner
    {
        internal DropTargetInsertionAdorner(UIElement adornedElement, DropInfo dropInfo)
            : base(adornedElement, dropInfo)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var bounds = GetTargetBounds();
            double y;
            if (bounds.IsEmpty)
                y = AdornedElement.RenderSize.Height;
            else
                y = DropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem) ? bounds.Bottom : bounds.Top;
            var left = bounds.IsEmpty ? 0 : bounds.Left;
            var right = bounds.IsEmpty ? AdornedElement.RenderSize.Width : bounds.Right;
            drawingContext.DrawLine(Pen, new Point(left, y), new Point(right, y));
        }
    }
}
