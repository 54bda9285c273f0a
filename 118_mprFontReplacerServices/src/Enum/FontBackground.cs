namespace mprFontReplacer.Enum
{
    /// <summary>
    /// Фон текста
    /// </summary>
    public enum FontBackground
    {
        /// <summary>Непрозрачный</summary>
        Opaque,

        /// <summary>Прозрачный</summary>
        Transparent
    }
}
