// Stand-in of AvalonEdit: a highlighting rule, the colour given to the matches of a regular expression.
namespace ICSharpCode.AvalonEdit.Highlighting
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// A highlighting rule
    /// </summary>
    public class HighlightingRule
    {
        public Regex Regex { get; set; }

        public HighlightingColor Color { get; set; }
    }
}
