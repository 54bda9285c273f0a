// Stand-in of AvalonEdit: what a line transformer sees while a line is built.
namespace ICSharpCode.AvalonEdit.Rendering
{
    using ICSharpCode.AvalonEdit.Document;

    /// <summary>
    /// The context in which a line is built
    /// </summary>
    public interface ITextRunConstructionContext
    {
        /// <summary>
        /// The document the line belongs to
        /// </summary>
        TextDocument Document { get; }
    }
}
