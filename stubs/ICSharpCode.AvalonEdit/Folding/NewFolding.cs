// Stand-in of AvalonEdit: a folding to be put into a FoldingManager.
namespace ICSharpCode.AvalonEdit.Folding
{
    /// <summary>
    /// A new folding
    /// </summary>
    public class NewFolding
    {
        public NewFolding()
        {
        }

        public NewFolding(int start, int end)
        {
            StartOffset = start;
            EndOffset = end;
        }

        public int StartOffset { get; set; }

        public int EndOffset { get; set; }

        /// <summary>
        /// Text shown in place of the folded range
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Whether the folding starts folded
        /// </summary>
        public bool DefaultClosed { get; set; }
    }
}
