/*
 * Provides two helpers: inserting into an already sorted observable collection while keeping its
 * order, and reducing a string to characters that XML 1.0 allows.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Xml;

namespace BelroLia
{
    internal static class Utils
    {
        internal static void AddSorted<T>(this ObservableCollection<T> collection, T item, IComparer<T> comparer)
        {
            var list = new List<T>(collection);
            // The collection must already be sorted by this comparer. A miss returns the
            // complement of the insertion point: for items "a","c" and new "b" the search gives
            // -2, and ~(-2) = 1 puts "b" between them.
            int index = list.BinarySearch(item, comparer);
            if (index < 0)
                index = ~index;
            collection.Insert(index, item);
        }
        
        internal static string SanitizeForXml(string? text)
        {
            // Null or empty input comes back unchanged.
            if (string.IsNullOrEmpty(text))
                return text;

            var sb = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                var ch = text[i];
                // Vertical tab and form feed are not legal XML 1.0 characters, so they become line
                // breaks instead of vanishing.
                if (ch == '\v' || ch == '\f')
                {
                    sb.Append('\n');
                    continue;
                }

                // A high surrogate followed by a low one is kept only if XmlConvert accepts the
                // pair (low character passed first); either way both halves are consumed. Lone
                // surrogates fail IsXmlChar below and are dropped.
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
