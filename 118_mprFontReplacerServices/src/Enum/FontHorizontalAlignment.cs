namespace mprFontReplacer.Enum
{
    /// <summary>
    /// Выравнивание текста по горизонтали
    /// </summary>
    public enum FontHorizontalAlignment
    {
        /// <summary>По левому краю</summary>
        Left,

        /// <summary>По центру</summary>
        Center,

        /// <summary>По правому краю</summary>
        Right
    }
}
