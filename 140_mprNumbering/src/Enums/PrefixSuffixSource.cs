namespace mprNumbering.Enums
{
    /// <summary>
    /// Источник префикса и суффикса
    /// </summary>
    public enum PrefixSuffixSource
    {
        /// <summary>Строка</summary>
        String,

        /// <summary>Значение параметра элемента</summary>
        Parameter,
    }
}
