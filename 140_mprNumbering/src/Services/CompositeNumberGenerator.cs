/*
 * Builds composite numbers from a mask whose parts behave like the wheels of a counter. TryCreate
 * parses the mask and pairs each mask part, by position, with its settings to make a PartCounter,
 * which holds start, step and limit as ordinal values. GetValues keeps one ordinal per part,
 * formats the current state through the mask, and then advances the parts from right to left. The
 * last part always changes with every number. A part set to change after the next part's limit
 * moves only when the part to its right has just passed its limit and restarted.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ModPlusAPI;
using mprNumbering.Enums;
using mprNumbering.Models;

namespace mprNumbering.Services
{
    /// <summary>
    /// Генератор составных номеров по маске: как счетчик - последняя часть меняется с каждым номером на свой шаг, а
    /// часть с правилом <see cref="PartChangeMode.AfterNextPartLimit"/> - когда следующая за ней часть превысит свой
    /// лимит и начнется заново
    /// </summary>
    public sealed class CompositeNumberGenerator
    {
        private readonly CompositeNumberMask _mask;
        /// <summary>
        /// One counter per mask part, in mask order; GetValues indexes its state array by the same
        /// positions.
        /// </summary>
        private readonly List<PartCounter> _counters;

        private CompositeNumberGenerator(CompositeNumberMask mask, List<PartCounter> counters)
        {
            _mask = mask;
            _counters = counters;
        }

        /// <summary>
        /// Создание генератора
        /// </summary>
        /// <param name="mask">Маска номера</param>
        /// <param name="parts">Настройки частей номера по порядку частей маски</param>
        /// <param name="alphabet">Буквы алфавита для буквенных частей</param>
        /// <param name="generator">Генератор или null</param>
        /// <param name="error">Причина, по которой генератор не создан</param>
        public static bool TryCreate(
            string mask,
            IEnumerable<NumberPart> parts,
            string alphabet,
            out CompositeNumberGenerator generator,
            out string error)
        {
            generator = null;
            if (!CompositeNumberMask.TryParse(mask, out var parsedMask, out error))
                return false;

            // Null settings count as none, and mask parts beyond the given settings get a default
            // NumberPart, so every mask part still gets a counter.
            var partList = parts?.ToList() ?? new List<NumberPart>();
            var counters = new List<PartCounter>();
            for (var i = 0; i < parsedMask.Parts.Count; i++)
            {
                var numberPart = i < partList.Count ? partList[i] : new NumberPart();
                // The last part is forced to EachNumber; otherwise no part could start a carry and
                // every number would be the same.
                var isLast = i == parsedMask.Parts.Count - 1;
                if (!PartCounter.TryCreate(
                        parsedMask.Parts[i],
                        numberPart,
                        isLast ? PartChangeMode.EachNumber : numberPart.ChangeMode,
                        alphabet,
                        out var counter))
                {
                    // The message receives the 1-based part position, so the first part is
                    // reported as 1.
                    error = string.Format(Language.GetItem("e2"), i + 1);
                    return false;
                }

                counters.Add(counter);
            }

            generator = new CompositeNumberGenerator(parsedMask, counters);
            error = string.Empty;
            return true;
        }

        /// <summary>
        /// Первые <paramref name="count"/> номеров
        /// </summary>
        public List<string> GetValues(int count)
        {
            // The state is rebuilt from the starts on every call, so each call returns the
            // sequence from its first number.
            var state = _counters.Select(c => c.Start).ToArray();
            var values = new List<string>(count);
            for (var n = 0; n < count; n++)
            {
                values.Add(_mask.Format(state.Select((v, i) => _counters[i].Format(v)).ToList()));

                // Следующий номер: части справа налево; часть после лимита следующей меняется только если та
                // начала заново
                var nextWrapped = false;
                // Example with two parts, where the left part waits for the next limit and the
                // right part has start 1, step 1 and limit 3: the states are (1,1), (1,2), (1,3),
                // then the right part reaches 4 > 3, resets to 1 and wraps, and the left part
                // moves, giving (2,1).
                for (var i = _counters.Count - 1; i >= 0; i--)
                {
                    var counter = _counters[i];
                    var wrapped = false;
                    if (counter.ChangeMode == PartChangeMode.EachNumber || nextWrapped)
                    {
                        state[i] += counter.Step;
                        // A part without a limit never wraps, so any part to its left that waits
                        // for its limit stays at its start forever.
                        if (counter.Limit.HasValue && state[i] > counter.Limit.Value)
                        {
                            state[i] = counter.Start;
                            wrapped = true;
                        }
                    }

                    // wrapped is set only when this part both changed and passed its limit, so a
                    // carry moves one part to the left at a time and stops at the first part that
                    // doesn't wrap.
                    nextWrapped = wrapped;
                }
            }

            return values;
        }

        /// <summary>
        /// Часть номера: начало, шаг и лимит в порядковых значениях (для букв - номер в алфавитной
        /// последовательности)
        /// </summary>
        private sealed class PartCounter
        {
            private string _letters;
            private bool _isLower;
            private int _width;

            public long Start { get; private set; }

            public long Step { get; private set; }

            public long? Limit { get; private set; }

            public PartChangeMode ChangeMode { get; private set; }

            public static bool TryCreate(
                string startValue, NumberPart numberPart, PartChangeMode changeMode, string alphabet, out PartCounter counter)
            {
                counter = new PartCounter { Step = numberPart.Step, ChangeMode = changeMode };
                if (CompositeNumberMask.IsNumericPart(startValue))
                {
                    // The width is taken from the start text and restored by PadLeft, so start
                    // "007" gives "008" and so on; values longer than the width are not cut.
                    counter._width = startValue.Length;
                    counter.Start = long.Parse(startValue, CultureInfo.InvariantCulture);
                    if (!string.IsNullOrWhiteSpace(numberPart.Limit))
                    {
                        // NumberStyles.None accepts digits only, so after trimming, "-5", "+5" or
                        // "1 000" make the part invalid.
                        if (!long.TryParse(numberPart.Limit.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var limit))
                            return false;
                        counter.Limit = limit;
                    }
                }
                else
                {
                    var upper = startValue.ToUpperInvariant();
                    // Letters are checked in upper case, and every letter of the start must occur
                    // in the alphabet; an empty alphabet rejects every letter part.
                    if (string.IsNullOrEmpty(alphabet) || upper.Any(c => alphabet.IndexOf(c) < 0))
                        return false;
                    counter._letters = alphabet;
                    // Output is lower case only when every letter of the start is lower case: "ab"
                    // stays lower, while "Ab" is produced in upper case.
                    counter._isLower = startValue.All(char.IsLower);
                    counter.Start = AlphabetUtils.ToIndex(upper, alphabet);
                    if (!string.IsNullOrWhiteSpace(numberPart.Limit))
                    {
                        // The letter limit is compared case-insensitively, in the same upper case
                        // as the start.
                        var limit = numberPart.Limit.Trim().ToUpperInvariant();
                        if (limit.Any(c => alphabet.IndexOf(c) < 0))
                            return false;
                        counter.Limit = AlphabetUtils.ToIndex(limit, alphabet);
                    }
                }

                // A limit below the start makes the part invalid, for numbers and letters alike.
                return !counter.Limit.HasValue || counter.Limit.Value >= counter.Start;
            }

            public string Format(long value) =>
                _letters == null
                    ? value.ToString(CultureInfo.InvariantCulture).PadLeft(_width, '0')
                    : _isLower
                        ? AlphabetUtils.ToValue(value, _letters).ToLowerInvariant()
                        : AlphabetUtils.ToValue(value, _letters);
        }
    }
}
