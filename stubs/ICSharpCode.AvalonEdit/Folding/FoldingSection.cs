// Stand-in of AvalonEdit: a folding held by a FoldingManager, folded or not.
namespace ICSharpCode.AvalonEdit.Folding
{
    /// <summary>
    /// A folding of a document
    /// </summary>
    public sealed class FoldingSection
    {
        internal FoldingSection(int startOffset, int endOffset, string title, bool isFolded)
        {
            StartOffset = startOffset;
            EndOffset = endOffset;
            Title = title;
            IsFolded = isFolded;
        }

        public int StartOffset { get; }

        public int EndOffset { get; }

        public string Title { get; }

        public bool IsFolded { get; set; }
    }
}
