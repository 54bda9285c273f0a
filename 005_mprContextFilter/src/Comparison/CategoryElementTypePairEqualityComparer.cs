using System.Collections.Generic;
using mprContextFilter.Models;

namespace mprContextFilter.Comparison
{
    /// <summary>
    /// Равенство пар категории и системного имени типа: одна категория (или обе без категории) и одно имя типа
    /// </summary>
    public class CategoryElementTypePairEqualityComparer : IEqualityComparer<CategoryElementTypePair>
    {
        /// <inheritdoc />
        public bool Equals(CategoryElementTypePair x, CategoryElementTypePair y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x is null || y is null)
                return false;
            return Equals(x.Category.Id, y.Category.Id) && x.SystemTypeName == y.SystemTypeName;
        }

        /// <inheritdoc />
        public int GetHashCode(CategoryElementTypePair obj)
        {
            return ((obj.Category.Id?.GetHashCode() ?? 0) * 397) ^ (obj.SystemTypeName?.GetHashCode() ?? 0);
        }
    }
}
