// Stand-in of AvalonEdit: a range of a document's text.
namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// A range of text: its start offset, length and end offset
    /// </summary>
    public interface ISegment
    {
        int Offset { get; }

        int Length { get; }

        int EndOffset { get; }
    }
}
