using System;
using System.Collections.Generic;

namespace BelroLia.Models
{
    /// <summary>Comparer for <see cref="Note"/></summary>
    internal class NoteComparer : IComparer<Note>
    {
        /// <inheritdoc />
        public int Compare(Note x, Note y) => 
            string.Compare(x.Content, y.Content, StringComparison.Ordinal);
    }
}
