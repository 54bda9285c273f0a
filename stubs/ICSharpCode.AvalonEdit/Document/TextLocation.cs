// Stand-in of AvalonEdit: a place in a document given by line and column, both counted from 1.
namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// Line and column of a place in a document (both start at 1)
    /// </summary>
    public readonly struct TextLocation
    {
        public TextLocation(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public int Line { get; }

        public int Column { get; }

        public override string ToString() => $"(Line {Line}, Col {Column})";
    }
}
