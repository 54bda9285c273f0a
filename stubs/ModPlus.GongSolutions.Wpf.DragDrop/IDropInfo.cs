// Stand-in of GongSolutions DragDrop: what a drop target is told about a drag over it, and what it answers.
#if GONG_ORIGINAL
namespace GongSolutions.Wpf.DragDrop
#else
namespace ModPlus.GongSolutions.Wpf.DragDrop
#endif
{
    using System;
    using System.Collections;
    using System.Windows;

    /// <summary>
    /// A drag over a drop target
    /// </summary>
    public interface IDropInfo
    {
        /// <summary>
        /// The dragged data
        /// </summary>
        object Data { get; }

        /// <summary>
        /// The drag, when it started from a drag source of this library
        /// </summary>
        IDragInfo DragInfo { get; }

        /// <summary>
        /// The control under the pointer
        /// </summary>
        UIElement VisualTarget { get; }

        /// <summary>
        /// The item under the pointer, or null
        /// </summary>
        object TargetItem { get; }

        /// <summary>
        /// The collection the data would be dropped into
        /// </summary>
        IEnumerable TargetCollection { get; }

        /// <summary>
        /// Index in <see cref="TargetCollection"/> where the data would be inserted
        /// </summary>
        int InsertIndex { get; }

        /// <summary>
        /// Where the drop lands relative to <see cref="TargetItem"/>
        /// </summary>
        RelativeInsertPosition InsertPosition { get; }

        /// <summary>
        /// Type of the adorner shown over the target (see <see cref="DropTargetAdorners"/>), or null for none
        /// </summary>
        Type DropTargetAdorner { get; set; }

        /// <summary>
        /// The effect the drop would have
        /// </summary>
        DragDropEffects Effects { get; set; }
    }
}
