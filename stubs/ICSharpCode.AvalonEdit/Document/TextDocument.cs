// Stand-in of AvalonEdit: the text of an editor; it holds what is put in it, hands it back and
// splits it into lines.
namespace ICSharpCode.AvalonEdit.Document
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The text of an editor
    /// </summary>
    public class TextDocument
    {
        private string _text;
        private List<DocumentLine> _lines;

        public TextDocument()
            : this(string.Empty)
        {
        }

        public TextDocument(string initialText)
        {
            _text = initialText ?? string.Empty;
        }

        /// <summary>
        /// Raised after the text has changed
        /// </summary>
        public event EventHandler TextChanged;

        /// <summary>
        /// The whole text
        /// </summary>
        public string Text
        {
            get => _text;
            set => SetText(value ?? string.Empty);
        }

        /// <summary>
        /// Length of the text
        /// </summary>
        public int TextLength => _text.Length;

        /// <summary>
        /// The lines of the text
        /// </summary>
        public IReadOnlyList<DocumentLine> Lines => _lines ??= SplitLines(_text);

        /// <summary>
        /// Number of lines
        /// </summary>
        public int LineCount => Lines.Count;

        public char GetCharAt(int offset) => _text[offset];

        public string GetText(int offset, int length) => _text.Substring(offset, length);

        public string GetText(ISegment segment) => GetText(segment.Offset, segment.Length);

        public DocumentLine GetLineByNumber(int number)
        {
            if (number < 1 || number > LineCount)
                throw new ArgumentOutOfRangeException(nameof(number), number, "Value must be between 1 and " + LineCount);
            return Lines[number - 1];
        }

        public DocumentLine GetLineByOffset(int offset)
        {
            if (offset < 0 || offset > TextLength)
                throw new ArgumentOutOfRangeException(nameof(offset), offset, "Value must be between 0 and " + TextLength);
            return Lines.Last(l => l.Offset <= offset);
        }

        /// <summary>
        /// Offset of a line and column; a column past the end of the line gives the line's end
        /// </summary>
        public int GetOffset(int line, int column)
        {
            var documentLine = GetLineByNumber(Math.Max(1, Math.Min(line, LineCount)));
            return documentLine.Offset + Math.Max(0, Math.Min(column - 1, documentLine.Length));
        }

        public int GetOffset(TextLocation location) => GetOffset(location.Line, location.Column);

        public TextLocation GetLocation(int offset)
        {
            var line = GetLineByOffset(offset);
            return new TextLocation(line.LineNumber, offset - line.Offset + 1);
        }

        public void Insert(int offset, string text) => Replace(offset, 0, text);

        public void Remove(int offset, int length) => Replace(offset, length, string.Empty);

        public void Replace(int offset, int length, string text)
        {
            if (offset < 0 || length < 0 || offset + length > TextLength)
                throw new ArgumentOutOfRangeException(nameof(offset));
            SetText(_text.Substring(0, offset) + (text ?? string.Empty) + _text.Substring(offset + length));
        }

        private void SetText(string text)
        {
            if (text == _text)
                return;
            _text = text;
            _lines = null;
            TextChanged?.Invoke(this, EventArgs.Empty);
        }

        private static List<DocumentLine> SplitLines(string text)
        {
            var lines = new List<DocumentLine>();
            var start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] != '\r' && text[i] != '\n')
                    continue;
                var delimiter = text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n' ? 2 : 1;
                lines.Add(new DocumentLine(lines.Count + 1, start, i - start, delimiter));
                i += delimiter - 1;
                start = i + 1;
            }

            lines.Add(new DocumentLine(lines.Count + 1, start, text.Length - start, 0));
            return lines;
        }
    }
}
