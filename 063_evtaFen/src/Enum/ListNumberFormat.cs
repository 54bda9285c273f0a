namespace evtaFen.Enum
{
    /// <summary>
    /// Формат номера пункта перечня слоев
    /// </summary>
    public enum ListNumberFormat
    {
        /// <summary>Без номера</summary>
        None,

        /// <summary>1, 2, 3</summary>
        Number,

        /// <summary>А, Б, В</summary>
        RusAlphabetUpperCase,

        /// <summary>а, б, в</summary>
        RusAlphabetLowerCase,

        /// <summary>A, B, C</summary>
        EngAlphabetUpperCase,

        /// <summary>a, b, c</summary>
        EngAlphabetLowerCase
    }
}
