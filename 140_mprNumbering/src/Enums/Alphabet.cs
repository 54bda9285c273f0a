namespace mprNumbering.Enums
{
    /// <summary>
    /// Алфавит буквенной нумерации
    /// </summary>
    public enum Alphabet
    {
        /// <summary>Латинский</summary>
        Latin,

        /// <summary>Кириллический</summary>
        Cyrillic,

        /// <summary>Пользовательский</summary>
        User,
    }
}
