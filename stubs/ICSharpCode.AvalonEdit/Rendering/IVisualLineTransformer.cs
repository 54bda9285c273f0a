// Stand-in of AvalonEdit: something that changes the look of the parts of a shown line.
namespace ICSharpCode.AvalonEdit.Rendering
{
    using System.Collections.Generic;
    using ICSharpCode.AvalonEdit.Document;

    /// <summary>
    /// Changes the look of a shown line
    /// </summary>
    public interface IVisualLineTransformer
    {
        /// <summary>
        /// Adds to <paramref name="elements"/> the coloured parts of <paramref name="line"/>
        /// </summary>
        void Transform(ITextRunConstructionContext context, DocumentLine line, IList<VisualLineElement> elements);
    }
}
