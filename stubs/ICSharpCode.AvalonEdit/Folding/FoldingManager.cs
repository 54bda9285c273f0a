// Stand-in of AvalonEdit: the foldings of a document; a folding that stays keeps its folded state.
namespace ICSharpCode.AvalonEdit.Folding
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ICSharpCode.AvalonEdit.Document;

    /// <summary>
    /// The foldings of a document
    /// </summary>
    public class FoldingManager
    {
        private List<FoldingSection> _foldings = new();

        public FoldingManager(TextDocument document)
        {
            Document = document ?? throw new ArgumentNullException(nameof(document));
        }

        public TextDocument Document { get; }

        /// <summary>
        /// All foldings, ordered by start offset
        /// </summary>
        public IEnumerable<FoldingSection> AllFoldings => _foldings;

        /// <summary>
        /// Puts the new foldings in place of the old ones. The new foldings must be ordered by start
        /// offset and lie within the document. Old foldings from <paramref name="firstErrorOffset"/>
        /// on are kept (that part of the text couldn't be parsed); -1 keeps none.
        /// </summary>
        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
        {
            if (newFoldings == null)
                throw new ArgumentNullException(nameof(newFoldings));
            var result = new List<FoldingSection>();
            var previousStart = 0;
            foreach (var folding in newFoldings)
            {
                if (folding.StartOffset < previousStart)
                    throw new ArgumentException("newFoldings must be sorted by start offset");
                if (folding.StartOffset < 0 || folding.EndOffset > Document.TextLength || folding.EndOffset < folding.StartOffset)
                    throw new ArgumentException("A folding lies outside the document");
                previousStart = folding.StartOffset;
                if (firstErrorOffset >= 0 && folding.StartOffset >= firstErrorOffset)
                    continue;
                var old = _foldings.FirstOrDefault(f => f.StartOffset == folding.StartOffset && f.EndOffset == folding.EndOffset);
                result.Add(new FoldingSection(folding.StartOffset, folding.EndOffset, folding.Name, old?.IsFolded ?? folding.DefaultClosed));
            }

            if (firstErrorOffset >= 0)
                result.AddRange(_foldings.Where(f => f.StartOffset >= firstErrorOffset && f.EndOffset <= Document.TextLength));
            _foldings = result.OrderBy(f => f.StartOffset).ToList();
        }
    }
}
