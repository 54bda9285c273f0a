// Stand-in of AvalonEdit: the caret of an editor, an offset kept within the document.
namespace ICSharpCode.AvalonEdit.Editing
{
    using System;

    /// <summary>
    /// The caret
    /// </summary>
    public sealed class Caret
    {
        private readonly TextArea _textArea;
        private int _offset;

        internal Caret(TextArea textArea)
        {
            _textArea = textArea;
        }

        /// <summary>
        /// Raised when the caret moves
        /// </summary>
        public event EventHandler PositionChanged;

        /// <summary>
        /// Offset of the caret in the document
        /// </summary>
        public int Offset
        {
            get => _offset;
            set
            {
                var offset = Math.Max(0, Math.Min(value, _textArea.Document?.TextLength ?? 0));
                if (offset == _offset)
                    return;
                _offset = offset;
                PositionChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
