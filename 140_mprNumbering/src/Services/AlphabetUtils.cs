using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ModPlusAPI;
using mprNumbering.Enums;

namespace mprNumbering.Services
{
    /// <summary>
    /// Буквенная нумерация: последовательности букв алфавита как в заголовках столбцов таблиц
    /// (A, B, ..., Z, AA, AB, ...)
    /// </summary>
    public static class AlphabetUtils
    {
        private const string LatinLetters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string CyrillicLetters = "АБВГДЕЖЗИКЛМНОПРСТУФХЦЧШЩЭЮЯ";

        /// <summary>
        /// Алфавит новой конфигурации: кириллический для языков СНГ, иначе латинский
        /// </summary>
        public static Alphabet GetInitAlphabet() => Language.IsCIS() ? Alphabet.Cyrillic : Alphabet.Latin;

        /// <summary>
        /// Отображаемое имя алфавита: первые буквы или имя пользовательского алфавита
        /// </summary>
        public static string GetAlphabetDisplayName(this Alphabet alphabet)
        {
            return alphabet == Alphabet.User
                ? Language.GetItem("h40")
                : string.Join(", ", GetAlphabet(alphabet, string.Empty).Take(3)) + ", ...";
        }

        /// <summary>
        /// Буквы алфавита по порядку (пользовательский - буквы строки пользователя без повторов)
        /// </summary>
        /// <param name="alphabet">Алфавит</param>
        /// <param name="userAlphabet">Пользовательский алфавит</param>
        public static string GetAlphabet(Alphabet alphabet, string userAlphabet)
        {
            return alphabet switch
            {
                Alphabet.Latin => LatinLetters,
                Alphabet.Cyrillic => CyrillicLetters,
                _ => new string((userAlphabet ?? string.Empty).Where(char.IsLetter).Select(char.ToUpperInvariant).Distinct().ToArray())
            };
        }

        /// <summary>
        /// Значение может быть началом буквенной нумерации в алфавите (только его буквы, в любом регистре)
        /// </summary>
        public static bool IsValidValue(string value, Alphabet alphabet, string userAlphabet)
        {
            var letters = GetAlphabet(alphabet, userAlphabet);
            return !string.IsNullOrEmpty(value) && letters.Length > 0 &&
                   value.All(c => letters.IndexOf(char.ToUpperInvariant(c)) >= 0);
        }

        /// <summary>
        /// <paramref name="count"/> значений последовательности, начиная со <paramref name="startValue"/>.
        /// Регистр значений - как у начального значения
        /// </summary>
        /// <param name="startValue">Начальное значение</param>
        /// <param name="count">Количество значений</param>
        /// <param name="alphabet">Алфавит</param>
        /// <param name="userAlphabet">Пользовательский алфавит</param>
        public static List<string> GetValues(string startValue, int count, Alphabet alphabet, string userAlphabet)
        {
            var letters = GetAlphabet(alphabet, userAlphabet);
            if (!IsValidValue(startValue, alphabet, userAlphabet))
                throw new ArgumentException($"\"{startValue}\" is not a value of the alphabet {letters}", nameof(startValue));

            var isLower = startValue.All(char.IsLower);
            var index = ToIndex(startValue.ToUpperInvariant(), letters);
            var values = new List<string>(count);
            for (var i = 0; i < count; i++)
            {
                var value = ToValue(index + i, letters);
                values.Add(isLower ? value.ToLowerInvariant() : value);
            }

            return values;
        }

        /// <summary>
        /// Номер значения в последовательности (A - 1, Z - 26, AA - 27 для латинского алфавита)
        /// </summary>
        public static long ToIndex(string value, string letters)
        {
            long index = 0;
            foreach (var c in value)
                index = index * letters.Length + letters.IndexOf(c) + 1;
            return index;
        }

        /// <summary>
        /// Значение по номеру в последовательности
        /// </summary>
        public static string ToValue(long index, string letters)
        {
            var builder = new StringBuilder();
            while (index > 0)
            {
                index--;
                builder.Insert(0, letters[(int)(index % letters.Length)]);
                index /= letters.Length;
            }

            return builder.ToString();
        }
    }
}
