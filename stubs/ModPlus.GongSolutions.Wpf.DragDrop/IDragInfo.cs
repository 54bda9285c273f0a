// Stand-in of GongSolutions DragDrop: what is being dragged and where from.
#if GONG_ORIGINAL
namespace GongSolutions.Wpf.DragDrop
#else
namespace ModPlus.GongSolutions.Wpf.DragDrop
#endif
{
    using System.Collections;
    using System.Windows;

    /// <summary>
    /// A drag in progress
    /// </summary>
    public interface IDragInfo
    {
        /// <summary>
        /// The dragged data (the dragged item)
        /// </summary>
        object Data { get; }

        /// <summary>
        /// The control the drag started from
        /// </summary>
        UIElement VisualSource { get; }

        /// <summary>
        /// The dragged item
        /// </summary>
        object SourceItem { get; }

        /// <summary>
        /// The collection that holds the dragged item
        /// </summary>
        IEnumerable SourceCollection { get; }

        /// <summary>
        /// Index of the dragged item in its collection
        /// </summary>
        int SourceIndex { get; }
    }
}
