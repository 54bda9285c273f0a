// Stand-in of GongSolutions DragDrop: what a drop target is told when a drag comes over it, to hint that it takes drops.
#if GONG_ORIGINAL
namespace GongSolutions.Wpf.DragDrop
#else
namespace ModPlus.GongSolutions.Wpf.DragDrop
#endif
{
    /// <summary>
    /// A drag that a drop target may hint about
    /// </summary>
    public interface IDropHintInfo
    {
        /// <summary>
        /// The drag
        /// </summary>
        IDragInfo DragInfo { get; }
    }
}
