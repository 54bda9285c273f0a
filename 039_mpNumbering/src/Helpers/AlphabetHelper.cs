using System;
using System.Collections.Generic;
using System.Linq;
#if NANOCAD
using cs = solnoriaNumbering.Enum;
#else
using cs = mpNumbering.Enum;
#endif

#if NANOCAD
namespace solnoriaNumbering.Helpers
#else
namespace mpNumbering.Helpers
#endif
{
    public static class AlphabetHelper
    {
        private static readonly List<char> RussianAlphabet = [
            'А', 'Б', 'В', 'Г', 'Д', 'Е', 'Ё', 'Ж', 'З', 'И', 'Й', 'К', 'Л', 'М',
            'Н', 'О', 'П', 'Р', 'С', 'Т', 'У', 'Ф', 'Х', 'Ц', 'Ч', 'Ш', 'Щ', 'Ъ',
            'Ы', 'Ь', 'Э', 'Ю', 'Я'];

        private static readonly List<char> EnglishAlphabet = [
            'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N',
            'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z'];

        /// <summary>
        /// Reads the numbering method from the current configuration; only alphabet methods are
        /// converted to letters.
        /// </summary>
        public static string GetCurrentAlphabetNumber(int number)
        {
            var conf = SettingsWindowViewModel.Instance.CurrentConfiguration;
            // На всякий случай
            if (conf.NumberingMethod == cs.NumberingMethod.Number)
            {
                return number.ToString();
            }

            var alphabet = GetAlphabetForNumberingMethod(conf.NumberingMethod);

            return GetAlphabetEquivalent(number, alphabet);
        }

        /// <summary>
        /// Returns the shared static lists for Russian and English, so callers must not modify
        /// them. Number and None give an empty list.
        /// </summary>
        public static List<char> GetAlphabetForNumberingMethod(cs.NumberingMethod numberMethod)
        {
            var alphabet = new List<char>();

            switch (numberMethod)
            {
                // Русский алфавит
                case cs.NumberingMethod.AlphabetRus:
                    return RussianAlphabet;
                case cs.NumberingMethod.AlphabetEng:
                    return EnglishAlphabet;
                case cs.NumberingMethod.AlphabetCustom:
                    return SettingsWindowViewModel.Instance.CurrentConfiguration.GetCustomAlphabet();
            }

            return alphabet;
        }

        public static string GetLocalizationForNumberingMethod(cs.NumberingMethod numberMethod)
        {
            switch (numberMethod)
            {
                case cs.NumberingMethod.Number:
                    return ModPlusAPI.Language.GetItem("nummet1");
                case cs.NumberingMethod.AlphabetRus:
                    return ModPlusAPI.Language.GetItem("nummet2");
                case cs.NumberingMethod.AlphabetEng:
                    return ModPlusAPI.Language.GetItem("nummet3");
                case cs.NumberingMethod.AlphabetCustom:
                    return ModPlusAPI.Language.GetItem("nummet4");
                case cs.NumberingMethod.None:
                    return ModPlusAPI.Language.GetItem("nummet5");
            }

            return "";
        }

        /// <summary>
        /// Bijective base-N numbering with no zero digit. With 26 letters, 1 gives A, 26 gives Z,
        /// 27 gives AA and 28 gives AB. Zero gives an empty string, and negative numbers use their
        /// absolute value.
        /// </summary>
        public static string GetAlphabetEquivalent(int number, List<char> alphabet)
        {
            if (alphabet is null || alphabet.Count == 0)
            {
                return string.Empty;
            }

            var conf = SettingsWindowViewModel.Instance.CurrentConfiguration;
            // Math.Abs throws OverflowException for int.MinValue.
            number = Math.Abs(number);
            var result = string.Empty;

            while (number > 0)
            {
                // Shifting to zero-based before taking the remainder is what turns a multiple of N
                // into the last letter instead of a zero digit.
                number--;
                number = Math.Abs(number);
                var alphabetCount = alphabet.Count;

                var elementOfAlphabetNumber = number % alphabetCount;
                char elementOfAlphabetInString;
                if (elementOfAlphabetNumber >= alphabet.Count)
                {
                    elementOfAlphabetInString = alphabet[alphabet.Count - 1];
                }
                else if (elementOfAlphabetNumber < 0) // Сюда вообще не должны заходить
                {
                    elementOfAlphabetInString = alphabet[0];
                }
                else
                {
                    elementOfAlphabetInString = alphabet[elementOfAlphabetNumber];
                }

                // The alphabets are stored in upper case; lower case is applied per letter only on
                // output.
                if (conf.IsLowerCase)
                {
                    elementOfAlphabetInString = char.ToLower(elementOfAlphabetInString);
                }

                result = elementOfAlphabetInString + result;
                // Divides the already decremented value. For 27 with 26 letters: 26 % 26 picks A,
                // 26 / 26 = 1, and 1 gives a second A, so the result is AA.
                number /= alphabetCount;
            }

            return result;
        }

        /// <summary>
        /// A numeric string, with a comma or a point as the separator, is returned as its value.
        /// Anything else is read as letters of the configured alphabet, and gives 0 if it cannot be
        /// read.
        /// </summary>
        public static double ExtractValueFromString(string text)
        {
            if (TryParseToDoubleWithCommaChange(text, out var valueNumberFromString))
            {
                return valueNumberFromString;
            }

            return GetTextAsNumber(text);
        }

        public static bool TryParseToDoubleWithCommaChange(string text, out double result)
        {
            // Заменяем запятые на точки, чтобы использовать InvariantCulture
            text = text.Replace(',', '.');
            return double.TryParse(
                text,
                System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands,
                System.Globalization.CultureInfo.InvariantCulture,
                out result);
        }

        private static int GetTextAsNumber(string text)
        {
            var conf = SettingsWindowViewModel.Instance.CurrentConfiguration;
            var alphabet = GetAlphabetForNumberingMethod(conf.NumberingMethod);
            return GetNumericValueFromAlphabet(text, alphabet);
        }

        /// <summary>
        /// The inverse of GetAlphabetEquivalent: each letter counts its one-based position times N
        /// to the power of its place from the right. With 26 letters, "AB" gives 1*26 + 2 = 28.
        /// Case is ignored. Empty text, or text containing a character outside the alphabet, gives
        /// 0.
        /// </summary>
        public static int GetNumericValueFromAlphabet(string text, List<char> alphabet)
        {
            if (alphabet is null
                || alphabet.Count == 0
                || string.IsNullOrWhiteSpace(text))
            {
                return 0;
            }

            if (!IsStringCreateableByAlphabet(text, alphabet))
            {
                return 0;
            }

            var result = 0;

            // Текущий символ преобразуем в его численное значение

            // Текущее значение в числах = (Порядок символа в алфавите + 1) * алфавит.Count в степени N, где N = Длина строки - (i + 1)
            var chars = text.ToCharArray().ToList();
            var alphabetCount = alphabet.Count;
            for (var i = 0; i < chars.Count; i++)
            {
                var oneLowerChar = char.ToLower(chars[i]);
                var oneUpperChar = char.ToUpper(chars[i]);
                var index = chars.Count - (i + 1);
                // Math.Pow returns a double and the cast truncates it, so long strings overflow
                // int silently.
                var fixedValue = (int)Math.Pow(alphabetCount, index);
                // Checks the lower-case form first, so a custom alphabet that holds both cases of
                // a letter uses the position of the lower-case one.
                int charValue = alphabet.Contains(oneLowerChar)
                    ? alphabet.IndexOf(oneLowerChar) + 1
                    : alphabet.IndexOf(oneUpperChar) + 1;
                var currentValue = charValue * fixedValue;
                result += currentValue;
            }

            return result;
        }

        /// <summary>
        /// Order matters: a number wins over an alphabet, and Russian is tried before English
        /// before the custom alphabet. Text that fits only the custom alphabet still gives None,
        /// because GetEqualAlphabet recognises only the two built-in lists.
        /// </summary>
        public static cs.NumberingMethod FindAlphabetForString(string text)
        {
            if (SettingsWindowViewModel.Instance.CurrentConfiguration == null)
            {
                return cs.NumberingMethod.None;
            }

            if (string.IsNullOrEmpty(text))
            {
                return cs.NumberingMethod.None;
            }

            if (TryParseToDoubleWithCommaChange(text, out _))
            {
                return cs.NumberingMethod.Number;
            }

            // Обрабатываем список: если все буквы текста есть в алфавите, значит алфавит, который надо взять - найден
            var alphabets = GetAllAlphabets();
            foreach (var alphabet in alphabets)
            {
                if (IsStringCreateableByAlphabet(text, alphabet))
                {
                    return GetEqualAlphabet(alphabet);
                }
            }

            return cs.NumberingMethod.None;
        }

        private static cs.NumberingMethod GetEqualAlphabet(List<char> alphabetToFind)
        {
            // Compares contents, so a custom alphabet identical to a built-in one is reported as
            // that built-in method.
            if (alphabetToFind.SequenceEqual(RussianAlphabet))
            {
                return cs.NumberingMethod.AlphabetRus;
            }

            if (alphabetToFind.SequenceEqual(EnglishAlphabet))
            {
                return cs.NumberingMethod.AlphabetEng;
            }

            return cs.NumberingMethod.None;
        }

        private static List<List<char>> GetAllAlphabets()
        {
            var alphabets = new List<List<char>>();
            var customAlphabet = SettingsWindowViewModel.Instance.CurrentConfiguration.GetCustomAlphabet();
            alphabets.Add(RussianAlphabet);
            alphabets.Add(EnglishAlphabet);
            alphabets.Add(customAlphabet);
            return alphabets;
        }

        /// <summary>
        /// Проверка, состоит ли строка только из букв алфавита и нет ли других знаков. Регистр не учитывается
        /// </summary>
        /// <param name="text">Строка</param>
        /// <param name="alphabet">Алфавит</param>
        /// <returns></returns>
        public static bool IsStringCreateableByAlphabet(string text, List<char> alphabet)
        {
            if (alphabet is null || alphabet.Count == 0)
            {
                return false;
            }

            var chars = text.ToCharArray().ToList();
            foreach (var singleChar in chars)
            {
                // Both cases are tried, so the match ignores case for built-in and custom
                // alphabets alike. Empty text passes and returns true.
                if (!alphabet.Contains(char.ToUpper(singleChar))
                    && !alphabet.Contains(char.ToLower(singleChar)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Получить значение нумератора в буквально-числовом формате
        /// </summary>
        /// <param name="number">Нумератор</param>
        public static string GetNumberAsString(double number)
        {
            if (SettingsWindowViewModel.Instance.CurrentConfiguration.NumberingMethod == cs.NumberingMethod.Number)
            {
                return number.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            // The cast truncates any fractional part toward zero before the letter conversion.
            return GetCurrentAlphabetNumber((int)number);
        }
    }
}
