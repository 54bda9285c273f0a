// Stand-in of AvalonEdit: the view of an editor's text; it keeps the line transformers, maps a point
// to a line and column by measuring the text, and runs the transformers over a line.
namespace ICSharpCode.AvalonEdit.Rendering
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Media;
    using ICSharpCode.AvalonEdit.Document;

    /// <summary>
    /// The view that shows the text
    /// </summary>
    public class TextView : FrameworkElement
    {
        private readonly TextEditor _editor;
        private readonly ObservableCollection<IVisualLineTransformer> _lineTransformers = new();

        internal TextView(TextEditor editor)
        {
            _editor = editor;
            _lineTransformers.CollectionChanged += (_, _) => OnVisualLinesChanged();
        }

        /// <summary>
        /// Raised when the shown lines have to be built anew (the text or the transformers changed)
        /// </summary>
        public event EventHandler VisualLinesChanged;

        /// <summary>
        /// Raised when the view scrolls (the stand-in shows the whole text and never scrolls)
        /// </summary>
        public event EventHandler ScrollOffsetChanged;

        /// <summary>
        /// The document shown
        /// </summary>
        public TextDocument Document => _editor.Document;

        /// <summary>
        /// Transformers that colour the shown lines
        /// </summary>
        public IList<IVisualLineTransformer> LineTransformers => _lineTransformers;

        /// <summary>
        /// The coloured parts of a line, as the line transformers make them
        /// </summary>
        public IList<VisualLineElement> GetVisualLineElements(DocumentLine line)
        {
            var elements = new List<VisualLineElement>();
            var context = new TextRunConstructionContext(Document);
            foreach (var transformer in _lineTransformers)
                transformer.Transform(context, line, elements);
            return elements;
        }

        /// <summary>
        /// The line and column under a point relative to the editor, or null when the point is past the text
        /// </summary>
        internal TextViewPosition? GetPosition(Point point)
        {
            var document = Document;
            if (document == null || point.X < 0 || point.Y < 0)
                return null;
            var typeface = new Typeface(_editor.FontFamily, _editor.FontStyle, _editor.FontWeight, _editor.FontStretch);
            var lineHeight = _editor.FontSize * _editor.FontFamily.LineSpacing;
            var lineNumber = (int)(point.Y / lineHeight) + 1;
            if (lineNumber > document.LineCount)
                return null;
            var line = document.GetLineByNumber(lineNumber);
            var text = document.GetText(line);
            for (var column = 1; column <= text.Length; column++)
            {
                var width = new FormattedText(
                    text.Substring(0, column), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    typeface, _editor.FontSize, Brushes.Black, 1.0).WidthIncludingTrailingWhitespace;
                if (point.X < width)
                    return new TextViewPosition(lineNumber, column);
            }

            return null;
        }

        internal void OnDocumentChanged() => OnVisualLinesChanged();

        private void OnVisualLinesChanged() => VisualLinesChanged?.Invoke(this, EventArgs.Empty);

        private sealed class TextRunConstructionContext : ITextRunConstructionContext
        {
            public TextRunConstructionContext(TextDocument document)
            {
                Document = document;
            }

            public TextDocument Document { get; }
        }
    }
}
