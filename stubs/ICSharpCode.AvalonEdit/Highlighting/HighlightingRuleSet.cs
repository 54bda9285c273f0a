// Stand-in of AvalonEdit: a set of highlighting rules.
namespace ICSharpCode.AvalonEdit.Highlighting
{
    using System.Collections.Generic;

    /// <summary>
    /// A set of highlighting rules
    /// </summary>
    public class HighlightingRuleSet
    {
        public string Name { get; set; }

        public IList<HighlightingRule> Rules { get; } = new List<HighlightingRule>();
    }
}
