/*
 * Parses the text of a counter placeholder into numeric or letter settings, then turns a
 * zero-based index into the matching counter value. TryParse is the only way to get an instance,
 * so every object carries settings that passed validation. GetValue builds numbers from the start,
 * step and zero padding, and hands letter counters to LetterCounter.
 */
using System;
using System.Globalization;

namespace SearchAndReplaceCore.Counters
{
    // Parses and computes a macro-substitution placeholder of the form
    //   #CountN[:startN[:step]]  or  #CountC[:startLetter]
    public sealed class CounterPlaceholder
    {
        private CounterPlaceholder()
        {
        }

        public CounterKind Kind { get; private set; }

        // numeric settings
        public int StartNumber { get; private set; } = 1;
        public int Step { get; private set; } = 1;
        /// <summary>
        /// Zero means no padding; otherwise it is the minimum digit count, taken from the start
        /// literal.
        /// </summary>
        public int Width { get; private set; }

        // letter settings
        public char StartLetter { get; private set; } = 'A';

        public static bool TryParse(string content, out CounterPlaceholder placeholder)
        {
            placeholder = null;
            if (string.IsNullOrEmpty(content))
                return false;

            var parts = content.Split(':');
            var name = parts[0].Trim();

            if (name.Equals("CountN", StringComparison.OrdinalIgnoreCase))
            {
                var p = new CounterPlaceholder { Kind = CounterKind.Numeric };
                if (parts.Length >= 2)
                {
                    var startLiteral = parts[1].Trim();
                    // An empty or non-integer start, as in "CountN::2", makes the whole
                    // placeholder invalid.
                    if (!int.TryParse(startLiteral, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var start))
                        return false;
                    p.StartNumber = start;
                    // explicit start literal defines zero padding (11 -> "11", 011 -> "011")
                    p.Width = GetWidth(startLiteral);
                }

                if (parts.Length >= 3)
                {
                    if (!int.TryParse(parts[2].Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var step) || step == 0)
                        return false;
                    p.Step = step;
                }

                // This is checked after the other parts are parsed, so "CountN:1:1:x" still fails
                // as a whole and leaves placeholder null.
                if (parts.Length > 3)
                    return false;

                placeholder = p;
                return true;
            }

            if (name.Equals("CountC", StringComparison.OrdinalIgnoreCase))
            {
                var p = new CounterPlaceholder { Kind = CounterKind.Letter };
                if (parts.Length >= 2)
                {
                    var startLiteral = parts[1].Trim();
                    // The start must be exactly one letter, and its alphabet and case choose the
                    // label alphabet in LetterCounter.
                    if (startLiteral.Length != 1 || !char.IsLetter(startLiteral[0]))
                        return false;
                    p.StartLetter = startLiteral[0];
                }

                if (parts.Length > 2)
                    return false;

                placeholder = p;
                return true;
            }

            return false;
        }

        public string GetValue(int index)
        {
            // The product is computed in long so that index times step cannot overflow int. For
            // example, "CountN:011:2" with index 3 gives 11 + 6 = 17, formatted as "017".
            return Kind == CounterKind.Numeric
                ? FormatNumber(StartNumber + (long)index * Step)
                : LetterCounter.ToLetters(index, StartLetter);
        }

        /// <summary>
        /// Only digits are counted, so a sign is ignored: "-01" also gives width 2.
        /// </summary>
        private static int GetWidth(string literal)
        {
            var digits = 0;
            foreach (var c in literal)
            {
                if (char.IsDigit(c))
                    digits++;
            }

            // "1" -> 0 (no padding); "01" -> 2; "011" -> 3
            return digits > 1 ? digits : 0;
        }

        private string FormatNumber(long value)
        {
            var negative = value < 0;
            var abs = Math.Abs(value).ToString(CultureInfo.InvariantCulture);
            // Padding is applied to the magnitude before the sign is restored, so width 3 and
            // value -7 give "-007". Longer values are never truncated.
            if (Width > 0 && abs.Length < Width)
                abs = abs.PadLeft(Width, '0');
            return negative ? "-" + abs : abs;
        }
    }
}
