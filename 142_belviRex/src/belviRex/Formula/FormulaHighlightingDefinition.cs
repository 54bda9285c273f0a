/*
 * Builds an AvalonEdit syntax-highlighting definition for the formula editor: a fixed set of named
 * colors chosen by theme, plus one flat rule set of regex rules. The constructor fills the color
 * list first and then pulls the rules from the `GetRules` iterator, since every rule looks its
 * color up by name. At runtime, callers can add and remove per-field rules that color `<name>`
 * tokens. No nested or named rule sets exist, so all highlighting is single-pass regex matching
 * over each line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using Expression.Core;
using Expression.Core.Enums;
using ICSharpCode.AvalonEdit.Highlighting;

namespace belviRex.Formula
{
    /// <summary>
    /// Supplies AvalonEdit with colors and rules for formula text, including theme-dependent
    /// brushes and field rules that can change at runtime.
    /// </summary>
    internal class FormulaHighlightingDefinition : IHighlightingDefinition
    {
        /// <summary>
        /// `isDarkTheme` only picks between two brushes per color; "Text" and "Field" use the same
        /// brush in both themes.
        /// </summary>
        public FormulaHighlightingDefinition(bool isDarkTheme)
        {
            MainRuleSet = new HighlightingRuleSet();
            NamedHighlightingColors = new List<HighlightingColor>()
            {
                new HighlightingColor()
                {
                    Name = "Function",
                    FontWeight = FontWeights.Bold,
                    Foreground = isDarkTheme
                        ? new SimpleHighlightingBrush(Colors.DodgerBlue)
                        : new SimpleHighlightingBrush(Colors.Blue)
                },
                new HighlightingColor()
                {
                    Name = "SourceParameter",
                    Foreground = isDarkTheme
                        ? new SimpleHighlightingBrush(Colors.LightSeaGreen)
                        : new SimpleHighlightingBrush(Colors.Green)
                },
                new HighlightingColor()
                {
                    Name = "Text",
                    Foreground = new SimpleHighlightingBrush(Colors.DarkOrange)
                },
                new HighlightingColor()
                {
                    Name = "TargetParameter",
                    Foreground = isDarkTheme
                        ? new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#888888"))
                        : new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#7e7e7e"))
                },
                new HighlightingColor()
                {
                    Name = "ResultParameter",
                    FontWeight = FontWeights.Bold,
                    Foreground = isDarkTheme
                        ? new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#55824b"))
                        : new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#2e3b2b"))
                },
                new HighlightingColor()
                {
                    Name = "NumericBrackets",
                    FontWeight = FontWeights.Bold,
                    Foreground = isDarkTheme
                        ? new SimpleHighlightingBrush(Colors.Crimson)
                        : new SimpleHighlightingBrush(Colors.OrangeRed)
                },
                new HighlightingColor()
                {
                    Name = "Field",
                    FontWeight = FontWeights.Bold,
                    Foreground = new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#C246C7"))
                },
                new HighlightingColor()
                {
                    Name = "ProjectParameter",
                    Foreground = isDarkTheme
                        ? new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#F06292"))
                        : new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#C41E5C"))
                },
                new HighlightingColor()
                {
                    Name = "GlobalParameter",
                    Foreground = isDarkTheme
                        ? new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#E5B567"))
                        : new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#B8860B"))
                },
                new HighlightingColor()
                {
                    Name = "Backslash",
                    FontWeight = FontWeights.Bold,
                    Foreground = isDarkTheme
                        ? new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#22D3EE"))
                        : new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#00B8D4"))
                },
                new HighlightingColor()
                {
                    Name = "Comment",
                    FontStyle = FontStyles.Italic,
                    Foreground = isDarkTheme
                        ? new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#6A9955"))
                        : new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#5D8043"))
                },
                new HighlightingColor()
                {
                    Name = "Keyword",
                    FontWeight = FontWeights.Bold,
                    Foreground = isDarkTheme
                        ? new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#451A03"))
                        : new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#92400E")),
                    Background = isDarkTheme
                        ? new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#FCD34D"))
                        : new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#FEF3C7")),
                },
                new HighlightingColor()
                {
                    Name = "PrinterHeader",
                    FontWeight = FontWeights.Bold,
                },
            };

            // Must run after `NamedHighlightingColors` is assigned, because `GetRules` is a lazy
            // iterator and each rule calls `GetNamedColor` as it is produced.
            foreach (var rule in GetRules())
                MainRuleSet.Rules.Add(rule);
            
            // No extra definition properties are exposed; the dictionary stays empty.
            Properties = new Dictionary<string, string>();
        }

        public string Name => "ModPlusParametrizationFormula";
        
        public HighlightingRuleSet MainRuleSet { get; }

        public HighlightingRuleSet GetNamedRuleSet(string name)
        {
            // No named rule sets are defined, so every lookup yields null.
            return null;
        }

        public HighlightingColor GetNamedColor(string name)
        {
            // Uses `First`, so a name missing from the list throws `InvalidOperationException`
            // instead of returning null; names must match exactly, case included.
            return NamedHighlightingColors.First(c => c.Name == name);
        }

        public IEnumerable<HighlightingColor> NamedHighlightingColors { get; }

        public IDictionary<string, string> Properties { get; }

        public void AddFormulaField(string fieldName)
        {
            // Fields are identified by the exact pattern text "<name>", so adding the same name
            // twice adds only one rule; the name is escaped, so regex metacharacters in it are
            // matched literally.
            var pattern = $"<{Regex.Escape(fieldName)}>";
            // Compares against the regex source text, which is the same escaped pattern built
            // above.
            if (MainRuleSet.Rules.FirstOrDefault(f => f.Regex.ToString() == pattern) is null)
            {
                // Appended after all built-in rules, so when a built-in rule matches at the same
                // position, the built-in rule takes precedence.
                MainRuleSet.Rules.Add(
                    new HighlightingRule
                    {
                        Color = GetNamedColor("Field"),
                        Regex = new Regex(pattern)
                    });
            }
        }

        public void RemoveFormulaField(string fieldName)
        {
            // Rebuilds the same escaped pattern that `AddFormulaField` uses, so only the rule for
            // that exact name is found; an unknown name does nothing.
            var rule = MainRuleSet.Rules.FirstOrDefault(f => f.Regex.ToString() == $"<{Regex.Escape(fieldName)}>");
            if (rule is not null)
                MainRuleSet.Rules.Remove(rule);
        }

        /// <summary>
        /// Удаляет все добавленные к подсветке добавленные поля
        /// </summary>
        public void RemoveAddFiledRules()
        {
            // Every field rule holds this same `HighlightingColor` instance, and no built-in rule
            // uses it, so the built-in rules are never removed.
            var color = GetNamedColor("Field");
            // Walks backwards so `RemoveAt` only shifts rules that have already been checked.
            for (var i = MainRuleSet.Rules.Count - 1; i >= 0; i--)
            {
                if (MainRuleSet.Rules[i].Color.Equals(color) 
                    && MainRuleSet.Rules[i].Regex.ToString() is { } pattern
                    && pattern.StartsWith("<")
                    && pattern.EndsWith(">"))
                    MainRuleSet.Rules.RemoveAt(i);
            }
        }

        /// <summary>
        /// Rule order matters: in AvalonEdit, the earliest match on a line wins, and at the same
        /// start position the earlier rule in the list wins.
        /// </summary>
        private IEnumerable<HighlightingRule> GetRules()
        {
            // Only whole lines that begin with `//` are comments; a `//` after other text is not.
            yield return new HighlightingRule() // comments
            {
                Color = GetNamedColor("Comment"), Regex = new Regex(@"(?m)^//.*$")
            };
            // The lookbehind skips a brace that directly follows a backslash, so in `\{` only the
            // backslash is colored (by the Backslash rule) and the brace stays plain.
            yield return new HighlightingRule // { }
            {
                Color = GetNamedColor("NumericBrackets"), Regex = new Regex(@"(?<!\\){")
            };
            yield return new HighlightingRule
            {
                Color = GetNamedColor("NumericBrackets"), Regex = new Regex(@"(?<!\\)}")
            };
            yield return new HighlightingRule
            {
                Color = GetNamedColor("Backslash"), Regex = new Regex(@"\\")
            };
            // Parentheses share the Function color unless they are escaped with a backslash.
            yield return new HighlightingRule
            {
                Color = GetNamedColor("Function"), Regex = new Regex(@"(?<!\\)\)")
            };
            yield return new HighlightingRule
            {
                Color = GetNamedColor("Function"), Regex = new Regex(@"(?<!\\)\(")
            };
            // Anchored to the line start and placed before the plain `$[...]` rule. For example,
            // `$[A]>=` at the start of a line is colored whole as a result, with the `op` group
            // taking the longest operator listed first (`>=` before `>`). A `$[A]` elsewhere falls
            // through to the TargetParameter rule.
            yield return new HighlightingRule
            {
                Color = GetNamedColor("ResultParameter"), Regex = new Regex(@"^\$\[(.*?)\](?<op>!=\||!=|<>|>=|<=|!~|~|>|<|=\||=)")
            };
            yield return new HighlightingRule
            {
                Color = GetNamedColor("ResultParameter"), Regex = new Regex(@"^\@\[(.*?)\](?<op>!=\||!=|<>|>=|<=|!~|~|>|<|=\||=)")
            };

            // Присвоение результата в исходном формате
            foreach (string writeBackPattern in global::Expression.Core.Expression.Patterns.WriteBackAssignmentPatterns)
            {
                // Each write-back pattern comes from the expression library and is compiled
                // case-insensitively with the ResultParameter color.
                yield return new HighlightingRule
                {
                    Color = GetNamedColor("ResultParameter"), Regex = new Regex(writeBackPattern, RegexOptions.IgnoreCase)
                };
            }
            
            // The lazy `(.*?)` stops at the first `]`, so `@[a]+@[b]` yields two separate matches.
            yield return new HighlightingRule
            {
                Color = GetNamedColor("SourceParameter"), Regex = new Regex(@"\@\[(.*?)\]")
            };
            yield return new HighlightingRule
            {
                Color = GetNamedColor("TargetParameter"), Regex = new Regex(@"\$\[(.*?)\]")
            };
            yield return new HighlightingRule
            {
                Color = GetNamedColor("ProjectParameter"), Regex = new Regex(@"\#\[(.*?)\]")
            };
            yield return new HighlightingRule
            {
                Color = GetNamedColor("GlobalParameter"), Regex = new Regex(@"\%\[(.*?)\]")
            };
            // One rule per `ExpressionFunction` value, matching the enum name immediately followed
            // by `(`, case-insensitively. A space before the parenthesis breaks the match.
            foreach (var value in Enum.GetValues(typeof(ExpressionFunction)))
            {
                yield return new HighlightingRule
                {
                    Color = GetNamedColor("Function"), Regex = new Regex($@"{value}\(", RegexOptions.IgnoreCase)
                };
            }
            
            // Adds the same kind of rule for each alias name in `Interop.FunctionNameMapEntries`;
            // the name is inserted into the pattern as-is.
            foreach (var mapEntry in Interop.FunctionNameMapEntries)
            {
                yield return new HighlightingRule
                {
                    Color = this.GetNamedColor("Function"), Regex = new Regex($@"{mapEntry.Name}\(", RegexOptions.IgnoreCase)
                };
            }

            // A string literal runs from an unescaped `"` to the next unescaped `"`. For `"a\"b"`,
            // the escaped quote is skipped and the match covers all six characters.
            yield return new HighlightingRule
            {
                Color = GetNamedColor("Text"), Regex = new Regex("(?<!\\\\)\"(.*?)(?<!\\\\)\"")
            };
            // Word boundaries keep `SKIP_ELEMENT` from matching inside longer identifiers such as
            // `SKIP_ELEMENTS`.
            yield return new HighlightingRule
            {
                Color = GetNamedColor("Keyword"), Regex = new Regex(@"\b" + Regex.Escape("SKIP_ELEMENT") + @"\b"),
            };
            // Lines beginning with `-->` are only made bold; this color sets no foreground, so the
            // text keeps the default color.
            yield return new HighlightingRule
            {
                Color = GetNamedColor("PrinterHeader"), Regex = new Regex(@"(?m)^-->[^\r\n]*$"),
            };
        }
    }
}
