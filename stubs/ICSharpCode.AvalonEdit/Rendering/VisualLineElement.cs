// Stand-in of AvalonEdit: a part of a shown line, with the brushes it is drawn with.
namespace ICSharpCode.AvalonEdit.Rendering
{
    /// <summary>
    /// A part of a shown line
    /// </summary>
    public class VisualLineElement
    {
        public VisualLineElement(int offset, int length)
        {
            Offset = offset;
            Length = length;
        }

        /// <summary>
        /// Document offset of the part's start
        /// </summary>
        public int Offset { get; }

        /// <summary>
        /// Length of the part
        /// </summary>
        public int Length { get; }

        /// <summary>
        /// How the part's text is drawn
        /// </summary>
        public VisualLineElementTextRunProperties TextRunProperties { get; } = new VisualLineElementTextRunProperties();
    }
}
