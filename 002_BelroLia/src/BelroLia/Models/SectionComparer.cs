/*
 * Orders sections by Name ordinally and case-sensitively, so "Z" comes before "a".
 */
using System;
using System.Collections.Generic;

namespace BelroLia.Models
{
    internal class SectionComparer : IComparer<Section>
    {
        public int Compare(Section x, Section y)
        {
            return string.Compare(x.Name, y.Name, StringComparison.Ordinal);
        }
    }
}
