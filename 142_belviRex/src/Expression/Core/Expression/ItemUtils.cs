/*
 * String helpers for separator-delimited item lists. GetItems splits and trims each item, giving
 * an empty array for empty input and a single item when the separator is empty.
 */
using System;

namespace Expression.Core.Expression
{
    internal static class ItemUtils
    {
        public static string[] GetItems(this string value, string separator)
        {
            if (string.IsNullOrEmpty(value))
                return Array.Empty<string>();

            var items = string.IsNullOrEmpty(separator)
                ? new[] { value }
                : value.Split(new[] { separator }, StringSplitOptions.None);

            for (var i = 0; i < items.Length; i++)
                items[i] = items[i].Trim();

            return items;
        }

        /// <summary>
        /// Returns the index of the first item that contains the trimmed search text, ignoring
        /// case, or -1. Searching "door" in ["Wall", "Front Door"] gives 1.
        /// </summary>
        public static int IndexOfItem(this string[] items, string searchValue)
        {
            searchValue = searchValue.Trim();
            for (var i = 0; i < items.Length; i++)
            {
                if (items[i].IndexOf(searchValue, StringComparison.OrdinalIgnoreCase) >= 0)
                    return i;
            }

            return -1;
        }
    }
}
