// Stand-in of GongSolutions DragDrop: the drop handler used when a target has none; it moves the
// dragged item within its list or copies it into another list.
#if GONG_ORIGINAL
namespace GongSolutions.Wpf.DragDrop
#else
namespace ModPlus.GongSolutions.Wpf.DragDrop
#endif
{
    using System.Collections;
    using System.Windows;

    /// <summary>
    /// Moves or copies the dragged item into the target list
    /// </summary>
    public class DefaultDropHandler : IDropTarget
    {
#if !GONG_ORIGINAL
        /// <inheritdoc />
        public virtual void DropHint(IDropHintInfo dropHintInfo)
        {
        }

        /// <inheritdoc />
        public virtual void DragEnter(IDropInfo dropInfo)
        {
        }

        /// <inheritdoc />
        public virtual void DragLeave(IDropInfo dropInfo)
        {
        }
#endif

        /// <inheritdoc />
        public virtual void DragOver(IDropInfo dropInfo)
        {
            if (!CanAcceptData(dropInfo))
                return;
            dropInfo.Effects = IsSameList(dropInfo) ? DragDropEffects.Move : DragDropEffects.Copy;
            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
        }

        /// <inheritdoc />
        public virtual void Drop(IDropInfo dropInfo)
        {
            if (!CanAcceptData(dropInfo))
                return;
            var target = (IList)dropInfo.TargetCollection;
            var insertIndex = dropInfo.InsertIndex;
            if (IsSameList(dropInfo))
            {
                var sourceIndex = target.IndexOf(dropInfo.Data);
                if (sourceIndex < 0)
                    return;
                target.RemoveAt(sourceIndex);
                if (sourceIndex < insertIndex)
                    insertIndex--;
            }

            target.Insert(System.Math.Max(0, System.Math.Min(insertIndex, target.Count)), dropInfo.Data);
        }

        /// <summary>
        /// The data can go into the target list: the list can take items and the data is not dropped on itself
        /// </summary>
        protected static bool CanAcceptData(IDropInfo dropInfo)
        {
            return dropInfo?.Data != null
                   && !ReferenceEquals(dropInfo.Data, dropInfo.TargetItem)
                   && dropInfo.TargetCollection is IList { IsReadOnly: false, IsFixedSize: false };
        }

        private static bool IsSameList(IDropInfo dropInfo) =>
            dropInfo.DragInfo != null && ReferenceEquals(dropInfo.DragInfo.SourceCollection, dropInfo.TargetCollection);
    }
}
