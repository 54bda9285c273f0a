// Stand-in of AvalonEdit: the text editor control; it holds a TextDocument, hands its text back and
// keeps the caret, the selection, the options and the highlighting definition.
namespace ICSharpCode.AvalonEdit
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using ICSharpCode.AvalonEdit.Document;
    using ICSharpCode.AvalonEdit.Editing;
    using ICSharpCode.AvalonEdit.Highlighting;

    /// <summary>
    /// Text editor
    /// </summary>
    public class TextEditor : Control
    {
        public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register(
            nameof(Document), typeof(TextDocument), typeof(TextEditor),
            new PropertyMetadata(null, (d, e) => ((TextEditor)d).OnDocumentChanged((TextDocument)e.OldValue, (TextDocument)e.NewValue)));

        public static readonly DependencyProperty SyntaxHighlightingProperty = DependencyProperty.Register(
            nameof(SyntaxHighlighting), typeof(IHighlightingDefinition), typeof(TextEditor), new PropertyMetadata(null));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            nameof(IsReadOnly), typeof(bool), typeof(TextEditor), new PropertyMetadata(false));

        public TextEditor()
        {
            TextArea = new TextArea(this);
            Document = new TextDocument();
        }

        /// <summary>
        /// Raised when the text of the document changes
        /// </summary>
        public event EventHandler TextChanged;

        /// <summary>
        /// The document being edited
        /// </summary>
        public TextDocument Document
        {
            get => (TextDocument)GetValue(DocumentProperty);
            set => SetValue(DocumentProperty, value);
        }

        /// <summary>
        /// The text of the document
        /// </summary>
        public string Text
        {
            get => Document?.Text ?? string.Empty;
            set
            {
                if (Document == null)
                    Document = new TextDocument();
                Document.Text = value;
                CaretOffset = 0;
                TextArea.Select(0, 0);
            }
        }

        /// <summary>
        /// The editing area: caret, selection and view
        /// </summary>
        public TextArea TextArea { get; }

        /// <summary>
        /// Editor options
        /// </summary>
        public TextEditorOptions Options { get; } = new TextEditorOptions();

        /// <summary>
        /// Highlighting definition of the text
        /// </summary>
        public IHighlightingDefinition SyntaxHighlighting
        {
            get => (IHighlightingDefinition)GetValue(SyntaxHighlightingProperty);
            set => SetValue(SyntaxHighlightingProperty, value);
        }

        /// <summary>
        /// Whether the text can't be edited
        /// </summary>
        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        /// <summary>
        /// Whether long lines wrap at the editor's width
        /// </summary>
        public bool WordWrap { get; set; }

        /// <summary>
        /// Whether the line numbers are shown beside the text
        /// </summary>
        public bool ShowLineNumbers { get; set; }

        /// <summary>
        /// Offset of the caret
        /// </summary>
        public int CaretOffset
        {
            get => TextArea.Caret.Offset;
            set => TextArea.Caret.Offset = value;
        }

        /// <summary>
        /// The selected text; setting it replaces the selection and selects the new text
        /// </summary>
        public string SelectedText
        {
            get => TextArea.SelectionLength == 0 ? string.Empty : Document.GetText(TextArea.SelectionStart, TextArea.SelectionLength);
            set
            {
                var start = TextArea.SelectionStart;
                value ??= string.Empty;
                Document.Replace(start, TextArea.SelectionLength, value);
                TextArea.Select(start, value.Length);
                CaretOffset = start + value.Length;
            }
        }

        /// <summary>
        /// Start of the selection
        /// </summary>
        public int SelectionStart => TextArea.SelectionStart;

        /// <summary>
        /// Length of the selection
        /// </summary>
        public int SelectionLength => TextArea.SelectionLength;

        /// <summary>
        /// Selects a range of the text
        /// </summary>
        public void Select(int start, int length) => TextArea.Select(start, length);

        /// <summary>
        /// The line and column under a point relative to the editor, or null when the point is past the text
        /// </summary>
        public TextViewPosition? GetPositionFromPoint(Point point) => TextArea.TextView.GetPosition(point);

        private void OnDocumentChanged(TextDocument oldDocument, TextDocument newDocument)
        {
            if (oldDocument != null)
                oldDocument.TextChanged -= OnDocumentTextChanged;
            if (newDocument != null)
                newDocument.TextChanged += OnDocumentTextChanged;
            TextArea.OnDocumentChanged();
            if (oldDocument?.Text != newDocument?.Text)
                TextChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnDocumentTextChanged(object sender, EventArgs e)
        {
            TextArea.OnDocumentChanged();
            TextChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
