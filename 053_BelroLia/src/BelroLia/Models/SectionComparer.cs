using System;
using System.Collections.Generic;

namespace BelroLia.Models
{
    /// <summary>Comparer for <see cref="Section"/></summary>
    internal class SectionComparer : IComparer<Section>
    {
        /// <inheritdoc />
        public int Compare(Section x, Section y) => 
            string.Compare(x.Name, y.Name, StringComparison.Ordinal);
    }
}
