// Stand-in of AvalonEdit: a brush of highlighted text.
namespace ICSharpCode.AvalonEdit.Highlighting
{
    using System.Windows.Media;

    /// <summary>
    /// A brush of highlighted text
    /// </summary>
    public abstract class HighlightingBrush
    {
        public abstract Brush GetBrush();
    }
}
