namespace galraRio.Enums
{
    /// <summary>
    /// Положение остатка при разрезании на части точной высоты
    /// </summary>
    public enum RemainderOffset
    {
        /// <summary>Остаток вверху</summary>
        ToTop,

        /// <summary>Остаток в середине</summary>
        ToMiddle,

        /// <summary>Остаток внизу</summary>
        ToBottom
    }
}
