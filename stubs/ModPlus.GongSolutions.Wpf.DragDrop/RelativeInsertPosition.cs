// Stand-in of GongSolutions DragDrop: where a drop lands relative to the item under the pointer.
#if GONG_ORIGINAL
namespace GongSolutions.Wpf.DragDrop
#else
namespace ModPlus.GongSolutions.Wpf.DragDrop
#endif
{
    using System;

    /// <summary>
    /// Where a drop lands relative to the target item
    /// </summary>
    [Flags]
    public enum RelativeInsertPosition
    {
        None = 0,
        BeforeTargetItem = 1,
        AfterTargetItem = 2,
        TargetItemCenter = 4
    }
}
