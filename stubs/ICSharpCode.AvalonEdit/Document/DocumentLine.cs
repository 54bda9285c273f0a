// Stand-in of AvalonEdit: one line of a document, as the range of its text without the line break.
namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// A line of a <see cref="TextDocument"/>
    /// </summary>
    public sealed class DocumentLine : ISegment
    {
        internal DocumentLine(int lineNumber, int offset, int length, int delimiterLength)
        {
            LineNumber = lineNumber;
            Offset = offset;
            Length = length;
            DelimiterLength = delimiterLength;
        }

        /// <summary>
        /// Number of the line, starting at 1
        /// </summary>
        public int LineNumber { get; }

        /// <summary>
        /// Offset of the line's first character
        /// </summary>
        public int Offset { get; }

        /// <summary>
        /// Length of the line without its line break
        /// </summary>
        public int Length { get; }

        /// <summary>
        /// Offset right after the line's last character (before its line break)
        /// </summary>
        public int EndOffset => Offset + Length;

        /// <summary>
        /// Length of the line break that ends the line (0 for the last line)
        /// </summary>
        public int DelimiterLength { get; }

        /// <summary>
        /// Length of the line with its line break
        /// </summary>
        public int TotalLength => Length + DelimiterLength;
    }
}
