/*
 * Orders notes by Content using an ordinal, case-sensitive comparison, so "B" sorts before "a".
 */
using System;
using System.Collections.Generic;

namespace BelroLia.Models
{
    internal class NoteComparer : IComparer<Note>
    {
        public int Compare(Note x, Note y)
        {
            return string.Compare(x.Content, y.Content, StringComparison.Ordinal);
        }
    }
}
