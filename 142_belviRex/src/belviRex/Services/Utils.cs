namespace belviRex.Services
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using Autodesk.Revit.DB;
    using ModPlusAPI;

    /// <summary>
    /// Вспомогательные методы плагина
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// "Да" в значениях параметров Да/Нет
        /// </summary>
        public static string Yes => Language.GetCommonItem("yes");

        /// <summary>
        /// "Нет" в значениях параметров Да/Нет
        /// </summary>
        public static string No => Language.GetCommonItem("no");

        /// <summary>
        /// Идентификатор элемента, различающий элементы основного документа и связанных файлов
        /// </summary>
        /// <param name="element">Элемент</param>
        public static string GetSpecialId(this Element element)
        {
            var document = element.Document;
            return $"{document?.PathName ?? string.Empty}|{document?.Title ?? string.Empty}|{element.Id}";
        }

        /// <summary>
        /// Добавляет значение, если ключа еще нет
        /// </summary>
        public static void TryAdd<TKey, TValue>(IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (!dictionary.ContainsKey(key))
                dictionary.Add(key, value);
        }

        /// <summary>
        /// Культура для записи чисел с разделителем из общих настроек
        /// </summary>
        public static CultureInfo GetCultureInfo() =>
            global::Expression.Core.Expression.Utils.GetCultureInfo(
                Interop.CommonSettings?.NumberSeparator ?? default);

        /// <summary>
        /// Строка с первой буквой в верхнем регистре
        /// </summary>
        public static string GetWithFirstLetterUpper(this string value) =>
            string.IsNullOrEmpty(value) ? value : char.ToUpper(value[0]) + value.Substring(1);

        /// <summary>
        /// Копирует текст в буфер обмена
        /// </summary>
        public static void CopyToClipboard(string text) => Clipboard.SetText(text ?? string.Empty);
    }
}
