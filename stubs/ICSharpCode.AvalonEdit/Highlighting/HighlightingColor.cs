// Stand-in of AvalonEdit: a named look of highlighted text (brushes and font).
namespace ICSharpCode.AvalonEdit.Highlighting
{
    using System.Windows;

    /// <summary>
    /// How highlighted text looks
    /// </summary>
    public class HighlightingColor
    {
        public string Name { get; set; }

        public FontWeight? FontWeight { get; set; }

        public FontStyle? FontStyle { get; set; }

        public HighlightingBrush Foreground { get; set; }

        public HighlightingBrush Background { get; set; }
    }
}
