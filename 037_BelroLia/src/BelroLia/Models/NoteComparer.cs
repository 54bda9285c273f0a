/*
 * Orders notes by Content with ordinal comparison, so "B" sorts before "a".
 */
using System;
using System.Collections.Generic;

namespace BelroLia.Models
{
    internal class NoteComparer : IComparer<Note>
    {
        public int Compare(Note? x, Note? y) => string.Compare(x.Content, y.Content, StringComparison.Ordinal);
    }
}
