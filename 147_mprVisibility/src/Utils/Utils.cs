namespace mprVisibility.Utils
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using ModPlusAPI.Mvvm;
    using mprVisibility.Models;

    /// <summary>
    /// Утилиты
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// Элементы дерева из значений привязки: элемент, который изменили (первое значение), и выделенные элементы
        /// (списки среди значений). Если измененный элемент выделен, его видимость переносится на видимые
        /// выделенные элементы и возвращаются все выделенные; иначе - только он. Без измененного элемента -
        /// выделенные элементы
        /// </summary>
        public static IEnumerable<BaseVisItem> GetAll(this MultiBindingValues values)
        {
            var selected = values.Values.OfType<IList>().SelectMany(l => l.OfType<BaseVisItem>()).ToList();
            if (!(values.Values.FirstOrDefault() is BaseVisItem item))
                return selected;
            if (!selected.Contains(item))
                return new List<BaseVisItem> { item };

            foreach (var other in selected.Where(i => i != item && i.IsVisible))
                other.IsVisibleOnCurrentView = item.IsVisibleOnCurrentView;
            return selected;
        }
    }
}
