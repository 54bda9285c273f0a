// Stand-in of AvalonEdit: the editing area of an editor, with its caret, selection and text view.
namespace ICSharpCode.AvalonEdit.Editing
{
    using System;
    using System.Windows.Controls;
    using ICSharpCode.AvalonEdit.Document;
    using ICSharpCode.AvalonEdit.Rendering;

    /// <summary>
    /// The editing area
    /// </summary>
    public class TextArea : Control
    {
        private readonly TextEditor _editor;

        internal TextArea(TextEditor editor)
        {
            _editor = editor;
            Caret = new Caret(this);
            TextView = new TextView(editor);
        }

        /// <summary>
        /// Raised when the selection changes
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// The document being edited
        /// </summary>
        public TextDocument Document => _editor.Document;

        /// <summary>
        /// The caret
        /// </summary>
        public Caret Caret { get; }

        /// <summary>
        /// The view that shows the text
        /// </summary>
        public TextView TextView { get; }

        /// <summary>
        /// Start of the selection
        /// </summary>
        public int SelectionStart { get; private set; }

        /// <summary>
        /// Length of the selection
        /// </summary>
        public int SelectionLength { get; private set; }

        /// <summary>
        /// Selects a range of the text, kept within the document
        /// </summary>
        public void Select(int start, int length)
        {
            var textLength = Document?.TextLength ?? 0;
            start = Math.Max(0, Math.Min(start, textLength));
            length = Math.Max(0, Math.Min(length, textLength - start));
            if (start == SelectionStart && length == SelectionLength)
                return;
            SelectionStart = start;
            SelectionLength = length;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps the caret and the selection within a changed document
        /// </summary>
        internal void OnDocumentChanged()
        {
            Select(SelectionStart, SelectionLength);
            Caret.Offset = Caret.Offset;
            TextView.OnDocumentChanged();
        }
    }
}
