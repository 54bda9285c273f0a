// Stand-in of AvalonDock: the visual tree search that the add-ins use to find the docking controls.
namespace Xceed.Wpf.AvalonDock.Controls
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Visual tree helpers
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// All descendants of the element in the visual tree that are of type <typeparamref name="T"/>, depth first
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject depObj)
            where T : DependencyObject
        {
            if (depObj == null)
                yield break;
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);
                if (child is T found)
                    yield return found;
                foreach (var descendant in FindVisualChildren<T>(child))
                    yield return descendant;
            }
        }
    }
}
