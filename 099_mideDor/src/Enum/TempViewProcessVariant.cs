namespace mideDor.Enum
{
    /// <summary>
    /// Как печатать вид во временном режиме (временно скрытые/изолированные элементы)
    /// </summary>
    public enum TempViewProcessVariant
    {
        /// <summary>
        /// Спросить пользователя
        /// </summary>
        AskUser,

        /// <summary>
        /// Отключить временный режим и печатать
        /// </summary>
        DisableTemporaryView,

        /// <summary>
        /// Печатать с временным режимом
        /// </summary>
        PrintWithTemporaryView
    }
}
