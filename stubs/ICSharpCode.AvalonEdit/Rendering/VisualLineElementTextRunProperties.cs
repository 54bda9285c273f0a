// Stand-in of AvalonEdit: the brushes a part of a line is drawn with.
namespace ICSharpCode.AvalonEdit.Rendering
{
    using System.Windows.Media;

    /// <summary>
    /// How the text of a part of a line is drawn
    /// </summary>
    public class VisualLineElementTextRunProperties
    {
        public Brush ForegroundBrush { get; private set; }

        public Brush BackgroundBrush { get; private set; }

        public void SetForegroundBrush(Brush foregroundBrush) => ForegroundBrush = foregroundBrush;

        public void SetBackgroundBrush(Brush backgroundBrush) => BackgroundBrush = backgroundBrush;
    }
}
