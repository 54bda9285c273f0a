// Stand-in of GongSolutions DragDrop: visual tree searches.
#if GONG_ORIGINAL
namespace GongSolutions.Wpf.DragDrop.Utilities
#else
namespace ModPlus.GongSolutions.Wpf.DragDrop.Utilities
#endif
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Visual tree searches
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// All descendants of the element in the visual tree that are of type <typeparamref name="T"/>, depth first
        /// </summary>
        public static IEnumerable<T> GetVisualDescendents<T>(this DependencyObject d)
            where T : DependencyObject
        {
            if (d == null)
                yield break;
            var count = VisualTreeHelper.GetChildrenCount(d);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(d, i);
                if (child is T found)
                    yield return found;
                foreach (var descendant in child.GetVisualDescendents<T>())
                    yield return descendant;
            }
        }
    }
}
