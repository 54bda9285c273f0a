using System.Collections.Generic;
using System.Linq;
using System.Text;
using ModPlusAPI;

namespace mprNumbering.Services
{
    /// <summary>
    /// Маска составного номера: части номера в фигурных скобках (их начальные значения - число или буквы), текст
    /// между ними переносится в номер как есть. Например, "{1}.{01}" или "{A}-{1}"
    /// </summary>
    public sealed class CompositeNumberMask
    {
        private CompositeNumberMask(IReadOnlyList<string> texts, IReadOnlyList<string> parts)
        {
            Texts = texts;
            Parts = parts;
        }

        /// <summary>
        /// Начальные значения частей номера по порядку
        /// </summary>
        public IReadOnlyList<string> Parts { get; }

        /// <summary>
        /// Текст перед каждой частью и после последней (на один больше, чем частей)
        /// </summary>
        public IReadOnlyList<string> Texts { get; }

        /// <summary>
        /// Номер из значений частей
        /// </summary>
        /// <param name="values">Значения частей по порядку</param>
        public string Format(IReadOnlyList<string> values)
        {
            var builder = new StringBuilder(Texts[0]);
            for (var i = 0; i < Parts.Count; i++)
                builder.Append(values[i]).Append(Texts[i + 1]);
            return builder.ToString();
        }

        /// <summary>
        /// Разбор маски. Маска неверна, если в ней нет частей, скобки не парные или вложенные, часть пустая или
        /// смешивает цифры и буквы
        /// </summary>
        /// <param name="mask">Маска</param>
        /// <param name="parsedMask">Разобранная маска или null</param>
        /// <param name="error">Причина, по которой маска неверна</param>
        public static bool TryParse(string mask, out CompositeNumberMask parsedMask, out string error)
        {
            parsedMask = null;
            error = Language.GetItem("e1");
            if (string.IsNullOrEmpty(mask))
                return false;

            var texts = new List<string>();
            var parts = new List<string>();
            var text = new StringBuilder();
            var part = (StringBuilder)null;
            foreach (var c in mask)
            {
                if (c == '{')
                {
                    if (part != null)
                        return false;
                    texts.Add(text.ToString());
                    text.Clear();
                    part = new StringBuilder();
                }
                else if (c == '}')
                {
                    if (part == null || !IsValidPart(part.ToString()))
                        return false;
                    parts.Add(part.ToString());
                    part = null;
                }
                else
                {
                    (part ?? text).Append(c);
                }
            }

            if (part != null || parts.Count == 0)
                return false;

            texts.Add(text.ToString());
            parsedMask = new CompositeNumberMask(texts, parts);
            error = string.Empty;
            return true;
        }

        /// <summary>
        /// Часть - число (цифры) или буквы
        /// </summary>
        public static bool IsNumericPart(string part) => part.All(char.IsDigit);

        private static bool IsValidPart(string part) =>
            part.Length > 0 && (IsNumericPart(part) || part.All(char.IsLetter));
    }
}
