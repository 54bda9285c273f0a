// Stand-in of AvalonEdit: a syntax highlighting definition (rules and named colours).
namespace ICSharpCode.AvalonEdit.Highlighting
{
    using System.Collections.Generic;

    /// <summary>
    /// A syntax highlighting definition
    /// </summary>
    public interface IHighlightingDefinition
    {
        string Name { get; }

        HighlightingRuleSet MainRuleSet { get; }

        HighlightingRuleSet GetNamedRuleSet(string name);

        HighlightingColor GetNamedColor(string name);

        IEnumerable<HighlightingColor> NamedHighlightingColors { get; }

        IDictionary<string, string> Properties { get; }
    }
}
