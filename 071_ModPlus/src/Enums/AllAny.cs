namespace ModPlus.Enums
{
    /// <summary>
    /// Сколько условий по атрибутам должно выполняться
    /// </summary>
    public enum AllAny
    {
        /// <summary>
        /// Все
        /// </summary>
        All,

        /// <summary>
        /// Хотя бы одно
        /// </summary>
        Any
    }
}
