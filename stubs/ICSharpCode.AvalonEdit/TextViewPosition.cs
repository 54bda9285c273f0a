// Stand-in of AvalonEdit: a place in the editor's view, given by line and column.
namespace ICSharpCode.AvalonEdit
{
    using ICSharpCode.AvalonEdit.Document;

    /// <summary>
    /// A position in the text view
    /// </summary>
    public readonly struct TextViewPosition
    {
        public TextViewPosition(int line, int column)
        {
            Location = new TextLocation(line, column);
        }

        public TextLocation Location { get; }

        public int Line => Location.Line;

        public int Column => Location.Column;
    }
}
