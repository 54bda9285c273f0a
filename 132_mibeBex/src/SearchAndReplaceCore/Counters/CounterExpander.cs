using System.Text.RegularExpressions;

namespace SearchAndReplaceCore.Counters
{
    // Finds counter placeholders (#CountN[:start[:step]], #CountC[:startLetter], see CounterPlaceholder)
    // in a replacement text and puts the counter value of a search result in their place. A placeholder
    // runs from '#' over its name and ':'-separated settings up to the first character that is not a
    // letter, digit or sign: "W-#CountN:01-A" holds "#CountN:01".
    public static class CounterExpander
    {
        private static readonly Regex PlaceholderRegex = new Regex(
            @"#(Count[NC](?::[+-]?\w*)*)(?!\w)",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        // replaces each placeholder with the value of the counter at the zero-based index;
        // an invalid placeholder stays as written
        public static string Expand(string toReplace, int index)
        {
            if (string.IsNullOrEmpty(toReplace))
                return toReplace;

            return PlaceholderRegex.Replace(toReplace, match =>
                CounterPlaceholder.TryParse(match.Groups[1].Value, out var placeholder)
                    ? placeholder.GetValue(index)
                    : match.Value);
        }

        // the first placeholder whose settings can't be parsed ("#CountN:1:0", "#CountC:AB"), or null
        public static string FindInvalidPlaceholder(string toReplace)
        {
            if (string.IsNullOrEmpty(toReplace))
                return null;

            foreach (Match match in PlaceholderRegex.Matches(toReplace))
            {
                if (!CounterPlaceholder.TryParse(match.Groups[1].Value, out _))
                    return match.Value;
            }

            return null;
        }
    }
}
