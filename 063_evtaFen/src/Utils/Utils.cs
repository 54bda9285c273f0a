using evtaFen.Enum;

namespace evtaFen.Utils
{
    /// <summary>
    /// Утилиты перечня слоев
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Буквы русского алфавита для перечней (без ё, з, й, о, ч, ъ, ы, ь, как в перечнях по ГОСТ)
        /// </summary>
        private const string RusAlphabet = "абвгдежиклмнпрстуфхцшщэюя";

        private const string EngAlphabet = "abcdefghijklmnopqrstuvwxyz";

        /// <summary>
        /// Номер пункта перечня по его индексу (с нуля): 0 - "1", "а" или "a"; после последней буквы - две буквы
        /// ("аа", "аб"...)
        /// </summary>
        /// <param name="index">Индекс пункта</param>
        /// <param name="listNumberFormat">Формат номера</param>
        public static string GetNumber(int index, ListNumberFormat listNumberFormat)
        {
            return listNumberFormat switch
            {
                ListNumberFormat.Number => (index + 1).ToString(),
                ListNumberFormat.RusAlphabetUpperCase => Letters(index, RusAlphabet).ToUpperInvariant(),
                ListNumberFormat.RusAlphabetLowerCase => Letters(index, RusAlphabet),
                ListNumberFormat.EngAlphabetUpperCase => Letters(index, EngAlphabet).ToUpperInvariant(),
                ListNumberFormat.EngAlphabetLowerCase => Letters(index, EngAlphabet),
                _ => string.Empty
            };
        }

        private static string Letters(int index, string alphabet)
        {
            var result = string.Empty;
            for (var i = index + 1; i > 0; i = (i - 1) / alphabet.Length)
                result = alphabet[(i - 1) % alphabet.Length] + result;
            return result;
        }
    }
}
