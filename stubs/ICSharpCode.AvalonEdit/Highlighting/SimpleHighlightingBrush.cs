// Stand-in of AvalonEdit: a highlighting brush of one colour.
namespace ICSharpCode.AvalonEdit.Highlighting
{
    using System.Windows.Media;

    /// <summary>
    /// A brush of one colour
    /// </summary>
    public sealed class SimpleHighlightingBrush : HighlightingBrush
    {
        private readonly SolidColorBrush _brush;

        public SimpleHighlightingBrush(Color color)
        {
            _brush = new SolidColorBrush(color);
            _brush.Freeze();
        }

        public override Brush GetBrush() => _brush;

        public override string ToString() => _brush.ToString();
    }
}
