namespace SearchAndReplaceCore
{
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Диапазон найденной части строки. Результат поиска (<see cref="ReplacementStrategies.IFindAndReplacementStrategy.IsMatch"/>)
    /// - исходное значение, в котором каждая найденная часть заключена в метки начала и конца;
    /// диапазоны отсчитываются в исходном значении, без меток
    /// </summary>
    public class StringRange
    {
        /// <summary>
        /// Метка начала найденной части
        /// </summary>
        internal const string FoundPartStart = "|~S~|";

        /// <summary>
        /// Метка конца найденной части
        /// </summary>
        internal const string FoundPartEnd = "|~E~|";

        /// <summary>
        /// Диапазон
        /// </summary>
        /// <param name="start">Начало</param>
        /// <param name="length">Длина</param>
        public StringRange(int start, int length)
        {
            Start = start;
            Length = length;
        }

        /// <summary>
        /// Начало
        /// </summary>
        public int Start { get; }

        /// <summary>
        /// Длина
        /// </summary>
        public int Length { get; }

        /// <summary>
        /// Позиция за концом диапазона
        /// </summary>
        public int End => Start + Length;

        /// <summary>
        /// Диапазоны пересекаются. Пустой диапазон пересекается с диапазоном, начинающимся там же
        /// </summary>
        public bool IsIntersecting(StringRange other) =>
            Start == other.Start || (Start < other.End && other.Start < End);

        /// <summary>
        /// Диапазоны найденных частей в результате поиска
        /// </summary>
        /// <param name="searchResultValue">Результат поиска (значение с метками найденных частей)</param>
        public static List<StringRange> GetFoundPartsPositions(string searchResultValue)
        {
            var ranges = new List<StringRange>();
            if (string.IsNullOrEmpty(searchResultValue))
                return ranges;

            var position = 0;
            var start = -1;
            for (var i = 0; i < searchResultValue.Length;)
            {
                if (string.CompareOrdinal(searchResultValue, i, FoundPartStart, 0, FoundPartStart.Length) == 0)
                {
                    start = position;
                    i += FoundPartStart.Length;
                }
                else if (string.CompareOrdinal(searchResultValue, i, FoundPartEnd, 0, FoundPartEnd.Length) == 0)
                {
                    if (start >= 0)
                        ranges.Add(new StringRange(start, position - start));
                    start = -1;
                    i += FoundPartEnd.Length;
                }
                else
                {
                    position++;
                    i++;
                }
            }

            return ranges;
        }

        /// <summary>
        /// Исходное значение результата поиска (без меток)
        /// </summary>
        public static string GetOriginalValue(string searchResultValue) =>
            searchResultValue?.Replace(FoundPartStart, string.Empty).Replace(FoundPartEnd, string.Empty);

        /// <summary>
        /// Значение с метками найденных частей
        /// </summary>
        public static string Mark(string value, IEnumerable<StringRange> ranges)
        {
            var builder = new StringBuilder();
            var position = 0;
            foreach (var range in ranges)
            {
                builder.Append(value, position, range.Start - position)
                    .Append(FoundPartStart)
                    .Append(value, range.Start, range.Length)
                    .Append(FoundPartEnd);
                position = range.End;
            }

            return builder.Append(value, position, value.Length - position).ToString();
        }
    }
}
