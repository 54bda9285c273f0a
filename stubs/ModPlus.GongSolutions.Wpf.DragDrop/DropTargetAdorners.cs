// Stand-in of GongSolutions DragDrop: the adorners a drop target can show (an insertion line or a highlight).
#if GONG_ORIGINAL
namespace GongSolutions.Wpf.DragDrop
#else
namespace ModPlus.GongSolutions.Wpf.DragDrop
#endif
{
    using System;

    /// <summary>
    /// Adorners for <see cref="IDropInfo.DropTargetAdorner"/>
    /// </summary>
    public static class DropTargetAdorners
    {
        /// <summary>
        /// Draws a rectangle around the target item
        /// </summary>
        public static Type Highlight => typeof(DropTargetHighlightAdorner);

        /// <summary>
        /// Draws a line where the data would be inserted
        /// </summary>
        public static Type Insert => typeof(DropTargetInsertionAdorner);
    }
}
