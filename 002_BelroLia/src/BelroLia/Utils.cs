/*
 * Provides helpers for inserting into an observable collection while keeping its order, and for
 * stripping characters that XML cannot carry.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Xml;

namespace BelroLia
{
    internal static class Utils
    {
        /// <summary>
        /// Assumes the collection is already sorted by this comparer. A BinarySearch miss returns
        /// the complement of the insertion point, so adding b to [a, c] gives -2, which turns back
        /// into index 1.
        /// </summary>
        internal static void AddSorted<T>(this ObservableCollection<T> collection, T item, IComparer<T> comparer)
        {
            var l = new List<T>(collection);
            var index = l.BinarySearch(item, comparer);
            if (index < 0)
                index = ~index;
            collection.Insert(index, item);
        }

        /// <summary>
        /// Null or empty text is returned unchanged. Vertical tab and form feed become newlines,
        /// valid surrogate pairs are kept, and lone surrogates or other non-XML characters are
        /// dropped. For example, "a", vertical tab, "b" becomes "a", newline, "b".
        /// </summary>
        internal static string SanitizeForXml(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var sb = new StringBuilder(text.Length);

            for (var i = 0; i < text.Length; i++)
            {
                var ch = text[i];

                if (ch == '\v' || ch == '\f')
                {
                    sb.Append('\n');
                    continue;
                }

                if (char.IsHighSurrogate(ch) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    if (XmlConvert.IsXmlSurrogatePair(text[i + 1], ch))
                    {
                        sb.Append(ch);
                        sb.Append(text[i + 1]);
                    }

                    i++;
                    continue;
                }

                if (XmlConvert.IsXmlChar(ch))
                    sb.Append(ch);
            }

            return sb.ToString();
        }
    }
}
