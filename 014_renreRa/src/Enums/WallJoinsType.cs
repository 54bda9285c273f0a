namespace renreRa.Enums
{
    /// <summary>
    /// Тип соединения отделочных стен в углах
    /// </summary>
    public enum WallJoinsType
    {
        /// <summary>Не соединять</summary>
        None,

        /// <summary>Встык</summary>
        Butt,
    }
}
