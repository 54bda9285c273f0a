// Stand-in of AvalonEdit: a line transformer that colours ranges of each document line.
namespace ICSharpCode.AvalonEdit.Rendering
{
    using System;
    using System.Collections.Generic;
    using ICSharpCode.AvalonEdit.Document;

    /// <summary>
    /// Colours parts of document lines
    /// </summary>
    public abstract class DocumentColorizingTransformer : IVisualLineTransformer
    {
        private IList<VisualLineElement> _elements;

        /// <summary>
        /// The context of the line being coloured
        /// </summary>
        protected ITextRunConstructionContext CurrentContext { get; private set; }

        /// <inheritdoc />
        public void Transform(ITextRunConstructionContext context, DocumentLine line, IList<VisualLineElement> elements)
        {
            CurrentContext = context;
            _elements = elements;
            try
            {
                ColorizeLine(line);
            }
            finally
            {
                CurrentContext = null;
                _elements = null;
            }
        }

        /// <summary>
        /// Colours the parts of a line with <see cref="ChangeLinePart"/>
        /// </summary>
        protected abstract void ColorizeLine(DocumentLine line);

        /// <summary>
        /// Adds the part from <paramref name="startOffset"/> to <paramref name="endOffset"/> and lets
        /// <paramref name="action"/> set how it is drawn
        /// </summary>
        protected void ChangeLinePart(int startOffset, int endOffset, Action<VisualLineElement> action)
        {
            if (_elements == null)
                throw new InvalidOperationException("ChangeLinePart may be called only while a line is coloured");
            if (endOffset <= startOffset)
                return;
            var element = new VisualLineElement(startOffset, endOffset - startOffset);
            action(element);
            _elements.Add(element);
        }
    }
}
