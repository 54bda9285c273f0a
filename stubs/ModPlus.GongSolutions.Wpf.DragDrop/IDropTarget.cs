// Stand-in of GongSolutions DragDrop: a handler of drags over a drop target.
#if GONG_ORIGINAL
namespace GongSolutions.Wpf.DragDrop
#else
namespace ModPlus.GongSolutions.Wpf.DragDrop
#endif
{
    /// <summary>
    /// Handles drags over a drop target
    /// </summary>
    public interface IDropTarget
    {
#if !GONG_ORIGINAL
        /// <summary>
        /// A drag has come over the target
        /// </summary>
        void DropHint(IDropHintInfo dropHintInfo);

        /// <summary>
        /// A drag has entered the target
        /// </summary>
        void DragEnter(IDropInfo dropInfo);

        /// <summary>
        /// A drag has left the target
        /// </summary>
        void DragLeave(IDropInfo dropInfo);
#endif

        /// <summary>
        /// A drag moves over the target: set <see cref="IDropInfo.Effects"/> and <see cref="IDropInfo.DropTargetAdorner"/>
        /// </summary>
        void DragOver(IDropInfo dropInfo);

        /// <summary>
        /// The data is dropped on the target
        /// </summary>
        void Drop(IDropInfo dropInfo);
    }
}
