namespace mprFontReplacer.Enum
{
    /// <summary>
    /// Выравнивание текста по вертикали
    /// </summary>
    public enum FontVerticalAlignment
    {
        /// <summary>Сверху</summary>
        Top,

        /// <summary>По середине</summary>
        Middle,

        /// <summary>Снизу</summary>
        Bottom
    }
}
