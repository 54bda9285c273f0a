/*
 * Searches the visual tree below a start object, breadth-first, for the first FrameworkElement
 * whose Name equals the given name. It returns null when the start object is null or nothing
 * matches.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

// ReSharper disable once CheckNamespace
namespace DotNetKit.Windows.Media
{
    internal static class VisualTreeModule
    {
        public static FrameworkElement FindChild(DependencyObject obj, string childName)
        {
            if (obj == null) return null;
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(obj);
            while (queue.Count > 0)
            {
                obj = queue.Dequeue();
                // Only descendants are compared, never the start object. Children are checked in
                // level order, so a match nearer the start wins over a deeper one.
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    var child = VisualTreeHelper.GetChild(obj, i);
                    if (child is FrameworkElement fe && fe.Name == childName)
                    {
                        return fe;
                    }
                    queue.Enqueue(child);
                }
            }
            return null;
        }
    }
}
