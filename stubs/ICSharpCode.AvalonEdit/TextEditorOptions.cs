// Stand-in of AvalonEdit: the options of an editor, kept as set.
namespace ICSharpCode.AvalonEdit
{
    /// <summary>
    /// Options of a <see cref="TextEditor"/>
    /// </summary>
    public class TextEditorOptions
    {
        public bool EnableTextDragDrop { get; set; } = true;

        public bool EnableRectangularSelection { get; set; } = true;

        public bool EnableEmailHyperlinks { get; set; } = true;

        public bool EnableHyperlinks { get; set; } = true;

        public int IndentationSize { get; set; } = 4;

        public bool ShowSpaces { get; set; }
    }
}
