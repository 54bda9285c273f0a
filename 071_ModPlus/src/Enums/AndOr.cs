namespace ModPlus.Enums
{
    /// <summary>
    /// Как сочетаются условия по типам и условия по атрибутам фильтра
    /// </summary>
    public enum AndOr
    {
        /// <summary>
        /// Должны выполняться и те, и другие
        /// </summary>
        And,

        /// <summary>
        /// Достаточно одних из них
        /// </summary>
        Or
    }
}
