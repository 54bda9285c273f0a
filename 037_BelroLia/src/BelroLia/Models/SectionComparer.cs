/*
 * Orders sections by Name with ordinal comparison, so uppercase letters sort before lowercase.
 */
using System;
using System.Collections.Generic;

namespace BelroLia.Models
{
    internal class SectionComparer : IComparer<Section>
    {
        public int Compare(Section? x, Section? y) => string.Compare(x.Name, y.Name, StringComparison.Ordinal);
    }
}
