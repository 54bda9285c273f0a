/*
 * Searches breadth-first below a root element for the first FrameworkElement whose Name equals the
 * given name, so a shallower match wins over a deeper one.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DotNetKit.Windows.Media
{
    internal static class VisualTreeModule
    {
        public static FrameworkElement FindChild(DependencyObject obj, string childName)
        {
            // A null root returns null without searching.
            if (obj == null) return null;
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(obj);

            while (queue.Count > 0)
            {
                obj = queue.Dequeue();

                for (int i = 0, count = VisualTreeHelper.GetChildrenCount(obj); i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(obj, i);
                    var element = child as FrameworkElement;
                    // The root itself is never compared. Children that are not FrameworkElements
                    // are still queued, so their subtrees are searched too.
                    if (element != null &&
                        element.Name == childName)
                    {
                        return element;
                    }
                    queue.Enqueue(child);
                }
            }
            return null;
        }
    }
}
