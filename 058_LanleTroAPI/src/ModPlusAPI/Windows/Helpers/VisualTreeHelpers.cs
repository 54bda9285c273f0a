namespace ModPlusAPI.Windows.Helpers
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Поиск элементов в визуальном дереве
    /// </summary>
    public static class VisualTreeHelpers
    {
        /// <summary>
        /// Ближайший родитель заданного типа или null
        /// </summary>
        /// <param name="child">Элемент, от которого начинается поиск</param>
        public static T TryFindParent<T>(this DependencyObject child)
            where T : DependencyObject
        {
            var parent = GetParent(child);
            while (parent != null)
            {
                if (parent is T found)
                    return found;
                parent = GetParent(parent);
            }

            return null;
        }

        /// <summary>
        /// Все дочерние элементы заданного типа на любой глубине
        /// </summary>
        /// <param name="parent">Элемент, в котором ищутся дочерние</param>
        public static IEnumerable<T> FindChildren<T>(this DependencyObject parent)
            where T : DependencyObject
        {
            if (parent == null)
                yield break;

            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    yield return found;
                foreach (var nested in FindChildren<T>(child))
                    yield return nested;
            }
        }

        /// <summary>
        /// Elements outside the visual tree (content elements) are walked through their logical
        /// parent.
        /// </summary>
        private static DependencyObject GetParent(DependencyObject child)
        {
            if (child == null)
                return null;
            if (child is Visual || child is System.Windows.Media.Media3D.Visual3D)
                return VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child);
            return LogicalTreeHelper.GetParent(child);
        }
    }
}
