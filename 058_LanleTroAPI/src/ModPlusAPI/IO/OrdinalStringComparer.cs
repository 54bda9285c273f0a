namespace ModPlusAPI.IO
{
    using System.Collections.Generic;

    /// <summary>
    /// Сравнение строк по кодам символов, без учета культуры. Порядок одинаков на любой машине
    /// </summary>
    public class OrdinalStringComparer : IComparer<string>
    {
        /// <inheritdoc />
        public int Compare(string x, string y) => string.CompareOrdinal(x, y);
    }
}
