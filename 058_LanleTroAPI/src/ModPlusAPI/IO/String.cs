namespace ModPlusAPI.IO
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Работа со строками
    /// </summary>
    public static class String
    {
        /// <summary>
        /// Прочитать число из строки, в которой дробная часть отделена точкой или запятой, независимо от
        /// языка системы
        /// </summary>
        /// <param name="str">Строка</param>
        /// <param name="value">Число</param>
        public static bool TryToDouble(this string str, out double value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(str))
                return false;
            return double.TryParse(str.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Прочитать первое число в строке: текст до и после него пропускается ("abc-1,5 м" - -1.5),
        /// дробная часть отделена точкой или запятой
        /// </summary>
        /// <param name="str">Строка</param>
        /// <param name="value">Число</param>
        public static bool TryGetNumericValue(this string str, out double value)
        {
            value = 0;
            var match = string.IsNullOrEmpty(str) ? null : Regex.Match(str, @"-?\d+(?:[.,]\d+)?");
            return match is { Success: true } && match.Value.TryToDouble(out value);
        }

        /// <summary>
        /// Показать текст в блокноте: текст записывается в файл во временной папке и открывается
        /// </summary>
        /// <param name="text">Текст</param>
        /// <param name="fileName">Имя файла без пути; если не задано - случайное</param>
        public static void ShowTextWithNotepad(this string text, string fileName = null)
        {
            var name = string.IsNullOrEmpty(fileName) ? Guid.NewGuid() + ".txt" : fileName;
            var path = Path.Combine(Constants.TemporaryDirectory, name);
            File.WriteAllText(path, text ?? string.Empty);
            Process.Start("notepad.exe", "\"" + path + "\"");
        }
    }
}
