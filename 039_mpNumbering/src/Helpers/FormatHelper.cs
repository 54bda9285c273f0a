/*
 * Turns a generated numbering value into the final text for an entity, following the shared
 * SettingsWindowViewModel.Instance.CurrentConfiguration. FormatWithLeadingAndTailingZeros pads the
 * value to the configured rank, using zeros for numbers or the alphabet's first letter otherwise,
 * and can then strip trailing fractional zeros. AppendSuffixPrefix wraps the result, and
 * AppendNumbering merges it with the entity's existing text. The remaining methods truncate start
 * numbers and count decimal places, returning -1 when the value is not a decimal number under
 * number-based numbering.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using Autodesk.AutoCAD.DatabaseServices;
using mpNumbering.Enum;
using mpNumbering.Model;

namespace mpNumbering.Helpers
{
    public class FormatHelper
    {
        /// <summary>
        /// Форматирование text нулями, если это требуется я выбранных настройках
        /// </summary>
        public static string FormatWithLeadingAndTailingZeros(string text)
        {
            var userConfiguration = SettingsWindowViewModel.Instance.CurrentConfiguration;
            string formattedText = text;
            if (userConfiguration.IsLeadingZerosNeeded)
            {
                // Zero padding needs number mode and a parsable value; anything else, including
                // unparsable text in number mode, is padded with letters.
                if (userConfiguration.NumberingMethod == NumberingMethod.Number
                    && AlphabetHelper.TryParseToDoubleWithCommaChange(formattedText, out double textNumber))
                {
                    formattedText = AddLeadingZerosToNumber(textNumber, text, userConfiguration.LeadingZerosRank);
                }
                else
                {
                    formattedText = AddLeadingZerosToAlphabet(formattedText, userConfiguration.LeadingZerosRank);
                }
            }

            // Suppression only touches numeric text that has a separator, so the zeros of an
            // integer such as 100 are kept. Zeros are trimmed before the separator: 12.500 becomes
            // 12.5, and 3.000 becomes 3.
            if (userConfiguration.IsTailingZeroSupressionNeeded
                && userConfiguration.NumberingMethod == NumberingMethod.Number
                && AlphabetHelper.TryParseToDoubleWithCommaChange(formattedText, out _)
                && (formattedText.Contains('.') || formattedText.Contains(',')))
            {
                formattedText = formattedText.TrimEnd('0');
                formattedText = formattedText.TrimEnd('.');
                formattedText = formattedText.TrimEnd(',');
            }

            return formattedText;
        }

        /// <summary>
        /// Pads the integer part of the original text to rank digits and keeps its sign and
        /// separator. For -7.5 at rank 3, the magnitude 7 has one digit, so two zeros give -007.5.
        /// A rank of 1 or less leaves the text alone.
        /// </summary>
        private static string AddLeadingZerosToNumber(double number, string text, int rank)
        {
            if (rank <= 1)
                return text;

            double truncNumber = Math.Abs(Math.Truncate(number));

            var newText = text.Replace("-", "");
            // Сделаем как будто положительное
            if (truncNumber.ToString(CultureInfo.InvariantCulture).Length < rank)
            {
                for (int i = 0; i < (rank - truncNumber.ToString(CultureInfo.InvariantCulture).Length); i++)
                {
                    newText = "0" + newText; // Вариант неверный 000.5, но нам этого и не нужно
                }
            }

            return number < 0 ? "-" + newText : newText;

        }

        /// <summary>
        /// Left-pads the text to rank characters with the alphabet's first letter, which acts as
        /// zero. With an alphabet starting at A, rank 3 turns C into AAC.
        /// </summary>
        private static string AddLeadingZerosToAlphabet(string text, int rank)
        {
            // Если префикс и так больше, чем в настройках
            if (text.Length > rank)
                return text;

            var userConfiguration = SettingsWindowViewModel.Instance.CurrentConfiguration;
            List<char> alphabet = AlphabetHelper.GetAlphabetForNumberingMethod(userConfiguration.NumberingMethod);

            // Если алфавит пуст.
            if (alphabet.Count == 0)
                return text;

            // Берём первую букву алфавита, как псевдо "ноль"
            char prefix = alphabet[0];
            prefix = userConfiguration.IsLowerCase ? Char.ToLower(prefix) : prefix;

            // Both arrays are reversed so that index 0 is the rightmost character. The text is
            // never longer than rank here, so every index it uses exists in generatedPrefix.
            char[] generatedPrefix = (new string(prefix, rank) ?? "").ToCharArray().Reverse().ToArray();
            char[] stringCharArray = text.ToCharArray().Reverse().ToArray();

            for (int i = 0; i < stringCharArray.Length; i++)
            {
                if (!generatedPrefix[i].Equals(stringCharArray[i]))
                    generatedPrefix[i] = stringCharArray[i];
            }

            generatedPrefix = generatedPrefix.Reverse().ToArray();
            return new string(generatedPrefix);
        }

        public static string AppendSuffixPrefix(string text)
        {
            var userConfiguration = SettingsWindowViewModel.Instance.CurrentConfiguration;
            text = userConfiguration.Prefix + text + userConfiguration.Suffix;
            return text;
        }

        /// <summary>
        /// A replacement method other than the three handled gives an empty string.
        /// </summary>
        public static string AppendNumbering(string numbering, string entityText)
        {
            var userConfiguration = SettingsWindowViewModel.Instance.CurrentConfiguration;
            string resultText = string.Empty;
            switch (userConfiguration.ReplacementMethod)
            {
                case ReplacementMethod.ReplaceAll:
                    resultText = numbering;
                    break;
                case ReplacementMethod.AppendToStart:
                    resultText = numbering + entityText;
                    break;
                case ReplacementMethod.AppendToEnd:
                    resultText = entityText + numbering;
                    break;
            }

            return resultText;
        }

        /// <summary>
        /// The int cast truncates toward zero, so 3.9 gives 3. A result of 0, as from 0.7, becomes
        /// 1 unless zeroToOne is false.
        /// </summary>
        public static double FormatNumber(double startNumber, bool zeroToOne = true)
        {
            int num = (int)startNumber;
            if (num == 0 && zeroToOne)
                num = 1;
            return num;
        }

        /// <summary>
        /// Counts the characters after the separator, so 12.345 gives 3. When both a point and a
        /// comma appear, the comma's position decides because it is checked last.
        /// </summary>
        public static int GetDecimalRank(string value)
        {
            const int notExist = -1;

            var userConfiguration = SettingsWindowViewModel.Instance.CurrentConfiguration;
            if (userConfiguration.NumberingMethod != NumberingMethod.Number
                || !AlphabetHelper.TryParseToDoubleWithCommaChange(value, out _))
                return notExist;

            if (!value.Contains('.') && !value.Contains(','))
                return notExist;

            int decimalCount = notExist;
            if (value.Contains('.'))
            {
                decimalCount = value.Length - 1 - value.IndexOf('.');
            }

            if (value.Contains(','))
            {
                decimalCount = value.Length - 1 - value.IndexOf(',');
            }

            return decimalCount;
        }

        /// <summary>
        /// Formats with up to 18 optional fraction digits in the current culture, which drops
        /// trailing zeros. 2.50 becomes 2.5 and gives 1, while a whole number has no separator and
        /// gives -1.
        /// </summary>
        public static int GetDecimalRank(double number)
        {
            const int notExist = -1;

            string value = number.ToString("0." + new string('#', 18));

            var userConfiguration = SettingsWindowViewModel.Instance.CurrentConfiguration;
            if (userConfiguration.NumberingMethod != NumberingMethod.Number
                || !AlphabetHelper.TryParseToDoubleWithCommaChange(value, out _))
                return notExist;

            if (!value.Contains('.') && !value.Contains(','))
                return notExist;

            int decimalCount = notExist;
            if (value.Contains('.'))
            {
                decimalCount = value.Length - 1 - value.IndexOf('.');
            }

            if (value.Contains(','))
            {
                decimalCount = value.Length - 1 - value.IndexOf(',');
            }

            return decimalCount;

        }
    }
}
