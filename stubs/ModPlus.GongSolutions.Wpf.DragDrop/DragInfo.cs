// Stand-in of GongSolutions DragDrop: the drag that a drag source starts.
#if GONG_ORIGINAL
namespace GongSolutions.Wpf.DragDrop
#else
namespace ModPlus.GongSolutions.Wpf.DragDrop
#endif
{
    using System.Collections;
    using System.Windows;

    /// <inheritdoc cref="IDragInfo"/>
    internal sealed class DragInfo : IDragInfo, IDropHintInfo
    {
        public DragInfo(UIElement visualSource, object sourceItem, IEnumerable sourceCollection, int sourceIndex, Point startPosition)
        {
            VisualSource = visualSource;
            SourceItem = sourceItem;
            SourceCollection = sourceCollection;
            SourceIndex = sourceIndex;
            StartPosition = startPosition;
        }

        public object Data => SourceItem;

        public UIElement VisualSource { get; }

        public object SourceItem { get; }

        public IEnumerable SourceCollection { get; }

        public int SourceIndex { get; }

        /// <summary>
        /// Where the button went down, relative to <see cref="VisualSource"/>
        /// </summary>
        public Point StartPosition { get; }

        IDragInfo IDropHintInfo.DragInfo => this;
    }
}
