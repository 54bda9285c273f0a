/*
 * Helpers for the notes code: one keeps an observable collection ordered as items are inserted,
 * the other strips text of characters that XML cannot hold.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Xml;

namespace BelroLia
{
    internal static class Utils
    {
        /// <summary>
        /// Precondition: the collection is already sorted by the same comparer. It is copied into a
        /// List to use BinarySearch, where a miss returns the bitwise complement of the insertion
        /// point. Example: ["a","c"] plus "b" gives -2, and ~(-2) = 1, so "b" goes between them.
        /// </summary>
        internal static void AddSorted<T>(this ObservableCollection<T> collection, T item, IComparer<T> comparer)
        {
            var list = new List<T>(collection);
            var index = list.BinarySearch(item, comparer);
            
            if (index < 0) 
                index = ~index;
            
            collection.Insert(index, item);
        }

        /// <summary>
        /// Null or empty input comes back unchanged. Otherwise vertical tab and form feed become
        /// "\n", valid surrogate pairs are kept, and any other character survives only if
        /// XmlConvert accepts it. For example, "a\vb" becomes "a\nb".
        /// </summary>
        internal static string SanitizeForXml(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;

            var builder = new StringBuilder(text.Length);
            int i = 0;

            while (i < text.Length)
            {
                char c = text[i];
                bool highSurr = char.IsHighSurrogate(c);
                bool lowSurr = false;
                if (highSurr && i + 1 < text.Length)
                    lowSurr = char.IsLowSurrogate(text[i + 1]);

                // \v (VT) and \f (FF) -> "\n"
                if (c == '\v' || c == '\f')
                {
                    builder.Append('\n');
                }
                else if (highSurr && lowSurr)
                {
                    // preserve surrogate pair when valid
                    if (XmlConvert.IsXmlSurrogatePair(text[i + 1], c))
                    {
                        builder.Append(c);
                        builder.Append(text[i + 1]);
                    }
                    // else drop invalid pair (skip both chars)
                    i++;
                }
                else if (XmlConvert.IsXmlChar(c))
                {
                    builder.Append(c);
                }
                // else drop unsupported char (e.g. lone surrogates)

                i++;
            }

            return builder.ToString();
        }
    }
}
