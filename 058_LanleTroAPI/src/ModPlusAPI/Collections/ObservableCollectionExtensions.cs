using System;
using System.Collections.ObjectModel;

namespace ModPlusAPI.Collections
{
    /// <summary>
    /// Extension methods for the <see cref="ObservableCollection{T}"/>
    /// </summary>
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Inserts a new item into the collection considering the ascending
        /// order of the provided <see langword="key-selector"/>.
        /// </summary>
        /// <typeparam name="T"> The type of items stored within the collection.</typeparam>
        /// <typeparam name="TKey">The type of the key used for ordering items.</typeparam>
        /// <param name="collection">The collection to insert the item into.</param>
        /// <param name="item">The item to be inserted into the collection.</param>
        /// <param name="keySelector">A function that extracts a sorting key from an item.</param>
        public static void InsertSorted<T, TKey>(
            this ObservableCollection<T> collection,
            T item,
            Func<T, TKey> keySelector)
            where TKey : IComparable<TKey>
        {
            if (collection is null)
                throw new ArgumentNullException(nameof(collection));

            if (keySelector is null)
                throw new ArgumentNullException(nameof(keySelector));

            // The key is computed once for the new item but recomputed for each existing item on
            // every call.
            var key = keySelector(item);

            // Linear scan assumes the collection is already sorted by the same key; otherwise the
            // item just goes before the first larger key found.
            for (var i = 0; i < collection.Count; i++)
            {
                // Strictly greater keeps equal keys in insertion order: with keys 1, 3, 3, 5 and a
                // new 3, the item lands at index 3, after the existing 3s.
                if (keySelector(collection[i]).CompareTo(key) > 0)
                {
                    collection.Insert(i, item);
                    return;
                }
            }

            // Empty collection, or no larger key, means the item is appended at the end.
            collection.Add(item);
        }
    }
}
