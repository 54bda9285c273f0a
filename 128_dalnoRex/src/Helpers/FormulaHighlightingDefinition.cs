namespace dalnoRex.Helpers;

using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Highlighting;
using Models;

/// <summary>
/// Highlighting definitions for formula
/// </summary>
public class FormulaHighlightingDefinition : IHighlightingDefinition
{
    /// <summary>
    /// Each operator is a single character, and GetRules puts a backslash in front of it to make a
    /// literal match.
    /// </summary>
    private readonly string[] _operators = { "+", "-", "*", "/", "^", ">", "<" };

    /// <summary>
    /// Initializes a new instance of the <see cref="FormulaHighlightingDefinition"/> class.<inheritdoc cref="IHighlightingDefinition"/>
    /// </summary>
    /// <param name="parameters">List of parameters</param>
    /// <param name="isDarkTheme">Is dark theme now?</param>
    public FormulaHighlightingDefinition(List<FormulaEditParameter> parameters, bool isDarkTheme)
    {
        // This list is read later in the constructor by GetRules, so it must be assigned before
        // the rules are built.
        Parameters = parameters;
        MainRuleSet = new HighlightingRuleSet();
        // The colours must exist before the rule loop, because every rule looks up its colour by
        // name through GetNamedColor.
        NamedHighlightingColors = new List<HighlightingColor>
        {
            new HighlightingColor
            {
                Name = "Function",
                FontWeight = FontWeights.Bold,
                Foreground = isDarkTheme
                    ? new SimpleHighlightingBrush(Colors.DodgerBlue)
                    : new SimpleHighlightingBrush(Colors.Blue)
            },
            new HighlightingColor
            {
                Name = "Operator",
                FontWeight = FontWeights.Bold,
                Foreground = isDarkTheme
                    ? new SimpleHighlightingBrush(Colors.Crimson)
                    : new SimpleHighlightingBrush(Colors.OrangeRed)
            },
            new HighlightingColor
            {
                Name = "Parameter",
                Foreground = isDarkTheme
                    ? new SimpleHighlightingBrush(Colors.LightSeaGreen)
                    : new SimpleHighlightingBrush(Colors.Green)
            },
            new HighlightingColor
            {
                Name = "Text",
                Foreground = new SimpleHighlightingBrush(Colors.DarkOrange)
            }
        };

        // GetRules runs lazily, so enumerating it here is the point where the regexes are compiled
        // and the colours are resolved.
        foreach (var rule in GetRules())
        {
            MainRuleSet.Rules.Add(rule);
        }

        Properties = new Dictionary<string, string>();
    }

    /// <summary>
    /// Functions
    /// </summary>
    public string[] Functions { get; } =
    {
        "log", "sqrt", "sin", "cos", "tan", "asin", "acos", "atan", "exp", "abs", "pi",
        "round", "roundup", "rounddown", "if", "and", "or", "not", "size_lookup"
    };

    /// <summary>
    /// Gets or sets collection of parameters
    /// </summary>
    public List<FormulaEditParameter> Parameters { get; }

    /// <summary>
    /// Gets the name of the highlighting
    /// </summary>
    public string Name => "ModPlusParametersFormula";

    /// <summary>
    /// Gets the main rule set
    /// </summary>
    public HighlightingRuleSet MainRuleSet { get; }

    /// <summary>
    /// Gets the named rule set by name
    /// </summary>
    /// <param name="name">Name of rule set</param>
    public HighlightingRuleSet GetNamedRuleSet(string name)
    {
        // This definition has no named rule sets, so null is returned for every name.
        return null;
    }

    /// <summary>
    /// Gets the coloring by name
    /// </summary>
    /// <param name="name">Name of coloring</param>
    public HighlightingColor GetNamedColor(string name)
    {
        // First throws if the name is not one of the four defined here: Function, Operator,
        // Parameter or Text.
        return NamedHighlightingColors.First(c => c.Name == name);
    }

    /// <summary>
    /// Named highlighting colors
    /// </summary>
    public IEnumerable<HighlightingColor> NamedHighlightingColors { get; }

    /// <summary>
    /// Gets or sets custom attributes of definition
    /// </summary>
    public IDictionary<string, string> Properties { get; }

    private IEnumerable<HighlightingRule> GetRules()
    {
        foreach (var op in _operators)
        {
            // Escaping with a backslash turns operators such as "+", "*", "^" and "/" into literal
            // matches. IgnoreCase has no effect on these characters.
            yield return new HighlightingRule
            {
                Color = GetNamedColor("Operator"),
                Regex = new Regex("\\" + op, RegexOptions.IgnoreCase)
            };
        }

        yield return new HighlightingRule
        {
            Color = GetNamedColor("Function"),
            Regex = new Regex("\\)")
        };

        yield return new HighlightingRule
        {
            Color = GetNamedColor("Function"),
            Regex = new Regex("\\(")
        };

        foreach (var function in Functions)
        {
            // The function name is matched together with its opening bracket, so a bare "pi" or a
            // parameter that contains "sin" stays unhighlighted unless it is followed by "(".
            yield return new HighlightingRule
            {
                Color = GetNamedColor("Function"),
                Regex = new Regex(function + "\\(", RegexOptions.IgnoreCase)
            };
        }

        // This matches the shortest quoted run, so "a" & "b" becomes two strings. A quote that has
        // a backslash before it does not open or close a string.
        yield return new HighlightingRule
        {
            Color = GetNamedColor("Text"),
            Regex = new Regex("(?<!\\\\)\"(.*?)(?<!\\\\)\"")
        };

        // Longer names come first, so a parameter such as "Width2" gets its rule ahead of "Width".
        // Without this order, the shorter name could claim part of the longer one.
        foreach (var parameter in Parameters.OrderByDescending(p => p.Name.Length))
        {
            yield return new HighlightingRule
            {
                Color = GetNamedColor("Parameter"),
                Regex = new Regex(Regex.Escape(parameter.Name ?? ""))
            };
        }
    }
}
